/// <summary>
/// Which effect a JuiceSlaveLogic is currently running. NONE when the slave is free.
/// The AT_* kinds drive animated tiles (play in order, resume, stop).
/// </summary>
public enum TWEEN_KIND
{
    NONE,
    SHAKE_TWEEN,
    COLOR_FLASH_TWEEN,
    RAINBOW_FLASH_TWEEN,
    DEPREC_BURST_LIGHT_TWEEN,
    SPARK_LIGHT_TWEEN,
    BURST_LIGHT_TWEEN_2,
    ROTATE_BACK_FORTH_TWEEN,
    GIS_DELAY,
    ALPHA_TILE_TWEEN,
    LERP_TWEEN,
    LERP_TWEEN_LIGHT,
    SCALE_SINE_TWEEN,
    MOVE_TWEEN,
    SCALE_SHIFT,
    ROTATE_TWEEN,
    LOCAL_DISPLACEMENT_TWEEN,
    LINGERING_SMOKE,
    LINGERING_PARTICLES,
    BURN_EFFECT,
    AT_play_in_order,
    AT_resume,
    AT_stop
}
