/// <summary>
/// KoboldLogic's animator states; the ordinal is the value set on the animator's GL.anim parameter.
/// </summary>
public enum P1_ANIM_KOBOLD
{
    IDLE,
    HURT,
    WARNUP,
    SHOOT_PREP,
    THROW,
    RETREAT,
    SHOOT_SIDE,
    SHOOT_ANGLED,
    SHOOT_DOWN,
    SHOOT_UP,
    SHOOT_STRAIGHT_DOWN,
    PUTAWAY
}

/// <summary>
/// Ids KoboldLogic hands to the item generator. Carcass ids are negative, like the literals the
/// other enemies pass to CreateCarcass; -72 is the one no other enemy uses.
/// </summary>
public enum P1_ANIM_LOCAL
{
    CARCASS_KOBOLD = -72
}
