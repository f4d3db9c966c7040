/// <summary>
/// Indices into SpriteLib.puzzle_sprites for the hit switch faces (HitSwitchLogic). Ints, because
/// the same arrays are indexed with int literals elsewhere.
/// </summary>
public static class SPRITE_ENUM
{
    public const int HITSWITCH_OFF = 5;
    public const int HITSWITCH_FAR__OFF = 6;
    public const int HITSWITCH_FAR__ON = 7;
    public const int HITSWITCH_SHALLOW__OFF = 10;
    public const int HITSWITCH_SHALLOW__ON = 11;
    public const int HITSWITCH_TIME__OFF = 12;
    public const int HIDDEN_FAR_CRYSTAL_OFF = 17;
    public const int HITSWITCH_SHALLOW_CRYSTAL_OFF = 18;
    public const int HITSWITCH_SUPER_OFF_CRYSTAL_OFF = 22;
    public const int HITSWITCH_SUPER_OFF_CRYSTAL_ON = 23;
}
