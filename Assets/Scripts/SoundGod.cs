/// <summary>
/// Common sfx ids named for enemy reactions (ints, as SoundGenerator takes them).
/// </summary>
public static class SoundGod
{
    public static class COMMON_SFX
    {
        public const int alert_exclam = 45;
        public const int fainting_or_slide = 46;
    }
}
