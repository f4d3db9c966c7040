/// <summary>
/// Shared constants. CommonSfxEnum holds common sfx ids (ints, as SoundGenerator takes them).
/// </summary>
public static class CONST
{
    public static class CommonSfxEnum
    {
        public const int PUZZLE_SWITCH = 32;
        public const int TICK = 33;
        public const int TOCK = 35;
    }
}
