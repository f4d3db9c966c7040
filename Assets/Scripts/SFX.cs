/// <summary>
/// Common sfx ids used by the cooking interface (ints, as SoundGenerator takes them).
/// </summary>
public static class SFX
{
    public static class COMMON
    {
        public const int Cook_UI4 = 36;
        public const int Cook_UI5 = 37;
    }

    public static class COMMON2
    {
        public const int Play_Cooking_Stop = 40;
        public const int Cooking_Success = 41;
        public const int Cooking_Failure = 42;
        public const int Play_UI_Success = 43;
        public const int Play_UI_Fail = 44;
    }
}
