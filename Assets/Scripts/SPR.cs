/// <summary>
/// Sprite indices used by the cooking interface. TRINKET indexes SpriteLib.puzzle_sprites and HUD_SPR
/// indexes SpriteLib.hud_sprites; COOK5 and DIR_MARKER_COOK5 each start a run of counter sprites
/// that callers offset by the number of buttons left.
/// </summary>
public static class SPR
{
    public static class TRINKET
    {
        public const int DPAD_U_A = 24;
        public const int DPAD_D_F = 25;
        public const int DPAD_L_F = 26;
        public const int DPAD_R_F = 27;
    }

    public static class HUD_SPR
    {
        public const int COOK5 = 19;            // 19 to 25
        public const int DIR_MARKER_COOK5 = 26; // 26 to 32
    }
}
