using UnityEngine;
using Rewired;
using UnityEngine.UI;

/// <summary>
/// Values count up from 0 in declaration order, so inserting a command before the end renumbers
/// every later one. An unset field reads as TWEEN_SHAKE_ZERO.
/// </summary>
public enum GALE_CMD
{
    TWEEN_SHAKE_ZERO,
    TWEEN_SWEAT_DROPS,
    RESET,
    SET_GALE_MODE,
    SLOW_DESCENT,
    FACE_LEFT,
    FACE_RIGHT,
    LIFT_CONNECTION_BROKE,
    LIFT_BOX_HIGH_ENUF,
    LIFT_CARRY_SUCCESSFUL,
    LIFT_DROPPING_PT1,
    LIFT_DROPPING_PT2,
    TOUCH_WATER,
    EXITED_WATER,
    SET_LIGHT_MAX_LVL,
    EXTINGUISH_LIGHT,
    EXTINGUISH_LIGHT_SILENT,
    GALE_KAIN,
    GALE_ALL_BRIGHT,
    PERFORM_COOKING,
    COOKING_SUCCESS,
    COOKING_FAIL,
    INTERRUPT_QUIT_COOKING,
    REELING_FISH,
    PUT_AWAY_FISH_ROD,
    CAUGHT_FISH,
    FISH_WON_MINIGAME,
    FISHING_DEPLETED_STAMINA,
    INTERRUPT_QUIT_FISHING,
    OPEN_REMOTE_CONTROLS_NO_GRAV,
    EXIT_REMOTE_CONTROLS,
    EXIT_REMOTE_CONTROLS_WITH_JUMP,
    MOVE_TO_SPEAK_WITH_NPC,
    RESPECT_BOW,
    PLAY_IDLE,
    COWERING,
    PANSELO_SONG_RESET,
    WOBBLE,
    FULL_RECOVERY,
    SPA_RECOVERY,
    APPLY_ATK_BUFF,
    STATUS_BUFF_RESETS,
    TELEPORT_1,
    TELEPORT_2,
    DISPLAY_ITEM,
    STOP_DISPLAY_ITEM,
    SET_GALE_VY,
    SET_GALE_VX,
    UNSTICK_ENEMY_COLLISIONS,
    SHOCK_WAVE_STUN,
    COMBOED_EATENED,
    UNCOMBOED_SPAT_OUT,
    KO_CUTSCENE_FLOOR_INVINCIBLE,
    KO_FROM_TELEPORT,
    FALL_OFF_SCREEN_DMG,
    MASH_A_SWALLOWED_1,
    MASH_A_SWALLOWED_2,
    PREVENT_DOOR_UP_SPAM,
    TOGGLE_GOD_MODE,
    ACCESS_MESSAGE,
    ACCESS_ATK_STAMINA,
    ACCESS_ENERGY,
    ACCESS_INSTANT_EAT,
    ACCESS_COOKING_HALF,
    ACCESS_FISHING_NORM,
    ACCESS_COMBO_GUARD,
    ACCESS_BUBBLE_TILT,
    ACCESS_SCREEN_SHAKE,
    ACCESS_NO_DMG_DEGRADE,
    ACCESS_TYPE_B_CHARGE,
    HALF_HEAL,
    RESET_SPRITE
}

/// <summary>
/// DEFAULT is 0, so it is also the value of an unassigned mode.
/// </summary>
public enum GALE_MODE
{
    DEFAULT,
    MAP_MODE,
    TINY,
    SWIMMING,
    SLEEPING,
    SLEEPING_LIGHT,
    SLEEPING_LIGHT_STATUE,
    DISABLED
}

public enum GALE_OBJ_REQ
{
    GAME_OBJ,               //returns the whole player game object 
    HURTBOX_GAME_OBJ,       //returns the game object of the player's damage collider
    P1_JAVELIN_TOOL,        //returns the javelin along with javelinComp
    ITEM_SPRITE             //returns spriteComp for the current item, could be outer mantle (cloak) or ground grass etc.
};

/// <summary>
/// Yes/no questions other scripts ask the player through QueryStatus. The ACCESS_* ones report
/// abilities granted by equipment.
/// </summary>
public enum GALE_QUERY_STATUS
{
    ON_GROUND,
    IN_PAIN,
    IS_ALIVE,
    IS_TIED_UP,
    IS_COOKING,
    IS_EATING,
    IS_SLEEPING,
    IS_FISHING,
    IS_FISHING_FIGHTING,
    IS_PLAYING_OCARINA,
    IS_CARRYING_LIFTABLE,
    LURE_IS_FREE,
    OUT_OF_STAMINA,
    NEARLY_OUT_OF_STAMINA,
    IS_COMBO_DEVOURED,
    IN_WATER,
    STANDING_ON_OWP,
    CAN_SHOW_INTERACT_SIGNS,
    IN_MAP_MODE,
    IS_GOD_MODE,
    ACCESS_INSTANT_EAT,
    ACCESS_ATTACK_STAMINA,
    ACCESS_COMBO_GUARD,
    ACCESS_COOKING_HALF,
    ACCESS_FISHING_NORM,
    ACCESS_BUBBLE_TILT,
    ACCESS_SCREEN_SHAKE,
    ACCESS_MESSAGE,
    ACCESS_ENERGY,
    ACCESS_TYPE_B_CHARGE,
    ACCESS_NO_DMG_DEGRADE
}

/// <summary>
/// Numbers other scripts read from the player through QueryFloat.
/// </summary>
public enum GALE_QUERY_FLOAT
{
    STANDING_HEIGHT,
    VX,
    VY
}

/// <summary>
/// How the player reacts after landing on an IGaleJumpable (InformGaleOfJumpRxn).
/// </summary>
public enum GALE_JUMP_RXN
{
    NOTHING,
    BOUNCE_FREE,
    BOUNCE_FREE_LIMITED,
    BOUNCE_REPELLED,
    RECEIVE_INJURY
}

/// <summary>
/// Numbered 0 to 9 in declaration order.
/// </summary>
public enum GALE_PALETTE_GROUP
{
    ARMOR,
    BAT,
    HAIR,
    SKIN,
    SLINGSHOT,
    SPEAR,
    FISHING_ROD,
    COOK_WARE,
    CROSSBOW,
    LAMP,
};

/// <summary>
/// Each slot from 1 to 31 has an explicit number used only once, so reordering these lines keeps
/// every value. A new entry needs an unused number. Zero, the default of this enum, names no slot.
/// </summary>
public enum GALE_PALETTLE_INDEX
{
    HAIR = 30,
    EYE = 29,

    SKIN_LIGHT = 18,
    SKIN_DARK = 12,
    ARMOR_LIGHT = 16,
    ARMOR_DARK = 13,
    BAT_LIGHT = 15,
    BAT_DARK = 14,
    DRINKING = 23,
    BENTO_BOX_LIGHT = 7,
    BENTO_BOX_DARK = 31,

    COOK_LIGHT = 3,
    COOK_DARK = 2,

    SLING_MAIN = 8,
    SLING_STRING = 26,
    SLING_BANDS = 24,

    LAMP_SHADE_1 = 4,
    LAMP_SHADE_2 = 5,
    LAMP_SHADE_3 = 1,

    BOW_RETICULE = 25,

    BOW_BASE = 10,
    BOW_CURVE = 9,

    ROD_MAIN = 11,

    ROD_BANDS = 17,

    LURE_BASE = 6,
    LURE_OUTLINE = 19,
    LURE_HOOK = 28,

    EXTRA_A = 20,
    EXTRA_B = 21,
    EXTRA_C = 22,

    PANTS_COLOR = 27
}
