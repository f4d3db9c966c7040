/// <summary>
/// BowKnightLogic's animator states; the ordinal is the value set on the animator's GL.anim parameter.
/// </summary>
public enum KANIM
{
    IDLE,
    RUN,
    JUMP_UP,
    JUMP_DOWN,
    LAND_FROM_JUMP,
    HURT,
    ALERTED,
    IDLE_AGGRO,
    RUN_AGGRO,
    JUMP_AGGRO_UP,
    JUMP_AGGRO_DOWN,
    RELOAD,
    SHOOT_CROSS,
    SHOOT_CROSS_POST,
    SHOOT_DIAG,
    SHOOT_DIAG2,
    SHOOT_UP,
    SHOOT_DOWN,
    SHOVE_ANTICIP
}
