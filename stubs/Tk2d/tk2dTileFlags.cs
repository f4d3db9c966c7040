// Stand-in for 2D Toolkit's tile flags (tk2dTileFlags): per-tile flip and quarter-turn bits.
[System.Flags]
public enum tk2dTileFlags
{
	None = 0,
	FlipX = 1,
	FlipY = 2,
	Rot90 = 4
}
