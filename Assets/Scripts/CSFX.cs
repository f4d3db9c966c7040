/// <summary>
/// Common sfx ids (the int ids SoundGenerator.PlayCommonSfx/PlayGlobalCommonSfx take) named after
/// their sounds. GL.E_PlayFootstepSfx returns the id it played, so a caller can compare it with these.
/// </summary>
public static class CSFX
{
    public const int CY_XS_BLOCK_BUMP_C = 11;  // footstep on a surface that blocks walking
    public const int AIRPLANE_3 = 14;
    public const int HAPPY_HIT_B = 16;
    public const int NES_UNA_SELECT = 17;
    public const int PNTCXXSFX_THUD_B = 22;
    public const int SPOT_LIGHT = 25;
    public const int TITLE_TWINKLE_B = 26;
    public const int XS_SPARKLE_SECRET = 30;
    public const int XS_TITLE_HARP_A = 31;
}
