/*
 * Drives a level-exit door. InitializeFunnelStart gives each profile its sprite frames, sounds,
 * hitbox, walk-in point and entrance method, and reads the door's open state from the save file.
 * Interact then opens the door, unlocks it, refuses with a locked reaction, or, once the door is
 * open, runs _EnterDoor. _EnterDoor takes control of the player character, starts PT2.LoadLevel,
 * and chains LeanTween moves and delayed calls through the _pt1/_pt2 methods so the character
 * walks into the doorway while the next level loads. Trigger callbacks show the interaction
 * prompt, or for touch triggers load the level at once. Awake must run before
 * InitializeFunnelStart, which uses the cached sprite, animator, collider and transform.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class FunnelStart : MonoBehaviour, IMessageInterface
{
    //VARS//
    public Transform _transform;
    /// <summary>
    /// Transform of the child sprite. Profiles offset it, and locked reactions wobble its scale.
    /// </summary>
    Transform _graphic_transform;
    BoxCollider2D _bc;
    SpriteRenderer _sprite;
    Animator _animator;

    /// <summary>
    /// Chosen once in InitializeFunnelStart. It also steers trigger handling, whether the level
    /// load fades in, and which locked reaction plays.
    /// </summary>
    DOOR_PROFILE _profile;//what is the door's purpose

    /// <summary>
    /// Set per profile. _EnterDoor branches on it, and NONE and MAP_ENTRY_ANIM both end in the
    /// map-node animation.
    /// </summary>
    GALES_ENTRANCE_METHOD _entrance_method;//what animation should we play for Gale
    string _level_name_to_open;//the level we're going to, for where we stand
    /// <summary>
    /// Passed straight to PT2.LoadLevel along with _level_name_to_open.
    /// </summary>
    int _level_end_id;//for the end point of this place
    /// <summary>
    /// Left at zero by Awake, so a profile that falls to the default case keeps the world origin
    /// unless add_off_y or override_center_pt changes it.
    /// </summary>
    Vector3 _center_point;//where gale walks while playing the graphics to walk into the doorway
    string _summon_text_ptr;//map name to say when approaching
    /// <summary>
    /// Read from the save file or a QL expression, but several profiles force it to true. It
    /// decides Interact's branch and whether the opened or closed frame is shown.
    /// </summary>
    bool _is_open;//single use doors
    /// <summary>
    /// Save key built from the level name and position when no opened_ql is given. It is null when
    /// the open state comes from a QL expression, and then an unlocked door's opening is not
    /// written back.
    /// </summary>
    string _object_code;//evaluate whether or not we have to open this or not
    /// <summary>
    /// Null means the door has no lock: IsLocked is false and Interact opens the door outright.
    /// </summary>
    string _ql_to_open_lock;//locked doors qls
    string _unlocked_GIS;//locked doors unlock
    /// <summary>
    /// -1 means no open animation; OPENING and UNLOCK_AND_OPEN then return without doing anything.
    /// </summary>
    int _graphic_anim_id;//if this needs an animation, which id to use
    /// <summary>
    /// -1 makes _GraphicAction skip the sprite swap. The setter takes the opened frame before the
    /// closed one.
    /// </summary>
    int _graphic_closed_frame_index;//if this is just a single frame change
    int _graphic_opened_frame_index;
    /// <summary>
    /// Seconds the door stays on the ignore layer after opening starts, before
    /// _FinishedOpenAnimation restores it.
    /// </summary>
    float _duration_of_open_anim;
    string _sfx_locked;
    string _sfx_opening_lock;
    string _sfx_opening;
    /// <summary>
    /// _transition_time, _pan_amount and _half_pan_only are only passed through to PT2.LoadLevel.
    /// </summary>
    float _transition_time;
    Vector3 _pan_amount;
    bool _half_pan_only;

    /// <summary>
    /// Handle from the positional sound started on event 2, kept so that event 3 can stop that same
    /// sound.
    /// </summary>
    int _sfx_index;

    /// <summary>
    /// Requests handled by _GraphicAction. CLOSED and OPENED set a static frame, OPENING and
    /// UNLOCK_AND_OPEN run the animator, and LOCKED plays the refusal reaction.
    /// </summary>
    enum DOOR_ACTION
    {
        CLOSED,
        OPENED,
        OPENING,
        LOCKED,
        UNLOCK_AND_OPEN
    }

    /// <summary>
    /// Public because callers pass it to InitializeFunnelStart. Each value there selects a fixed
    /// set of frames, sounds, box size and entrance method.
    /// </summary>
    public enum DOOR_PROFILE
    {
        MAP_NODE,//hitbox with name, copies map_labels style, will always be an entrance!
        TOUCH_TRIGGER,//touching the hitbox is basically like opening a door, used just for a good two-room fade effect
        NONE_BACK,
        NONE_FRONT,
        PANSELO_BACK,
        CABIN_BACK,
        ATAI_BACK,
        CLOTH_BACK,
        ANURI_BACK,
        BANDIT_BACK,
        TRIAL_BACK,
        FORTRESS_BACK,
        SCIENCE_BACK,
        TRAIN_BACK,
        TRAIN_OLD_BACK,
        JAIL_BACK,
        JAIL_BACK_NO_LOCK,
        JAIL_FRONT_NO_LOCK,
        FAE_DOOR_BACK,
        FAE_DOOR_FRONT,
        FAE_DOOR_LEFTSIDE,
        FAE_DOOR_RIGHTSIDE,
        NEW_DAEA_BACK,
        BARN_DOOR,
        BARN_DOOR_DOUBLE,
        BARN_DOOR_SINGLE,
        SPHERE_BACK,
        TELEPORTER
    }

    /// <summary>
    /// Read in _EnterDoor and the animation steps to choose how the player character reaches the
    /// doorway.
    /// </summary>
    enum GALES_ENTRANCE_METHOD
    {
        NONE,
        MAP_ENTRY_ANIM,
        RUN_TO_BACK,
        RUN_TO_FRONT,
        ENTER_FROM_LEFT_SIDE,
        ENTER_FROM_RIGHT_SIDE,
        DROP_DOWN_HATCH,
        HOVER_WARP
    }

    //FUNCTIONS//

    void Awake()
    {
        // These references must be cached before InitializeFunnelStart runs, because it uses every
        // one of them.
        _transform = transform;

        // Expects a child SpriteRenderer whose GameObject also carries the Animator; its Transform
        // becomes the graphic transform.
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _animator = _sprite.GetComponent<Animator>();
        _graphic_transform = _sprite.GetComponent<Transform>();
        _bc = GetComponent<BoxCollider2D>();
        tag = "door";

        _center_point = Vector3.zero;

        // A child SpriteEventScript is required; without one, this line throws a
        // NullReferenceException.
        GetComponentInChildren<SpriteEventScript>().client = this;
    }

    /// <summary>
    /// Must run after Awake, and the order of steps matters. The profile switch sets graphics, box,
    /// walk point and entrance method. Then add_off_y shifts the walk point, sort_format_string
    /// adjusts rendering, and override_center_pt replaces the walk point outright, discarding
    /// add_off_y. Next skirt_owp reshapes the box, and finally the sprite shows its opened or
    /// closed frame.
    /// </summary>
    public void InitializeFunnelStart(DOOR_PROFILE profile, float suggested_width, float suggested_height, string lvl_to_open, int lvl_end_id, string opened_ql, string ql_to_open_lock, string unlocked_GIS, float transition_time, Vector3 pan_amount, bool half_pan_only, float add_off_y, string sort_format_string, string color_string, string summon_text_ptr = null, string override_center_pt = null, bool always_starts_closed = false, bool skirt_owp = false)
    {
        // Starts on the interactive layer. Opening moves the door to the ignore layer for a while,
        // and _FinishedOpenAnimation puts it back.
        gameObject.layer = GL.num_layer_INTERACTIVE;

        _profile = profile;
        _level_name_to_open = lvl_to_open;
        _level_end_id = lvl_end_id;
        _summon_text_ptr = summon_text_ptr;
        _ql_to_open_lock = ql_to_open_lock;
        _unlocked_GIS = unlocked_GIS;
        _transition_time = transition_time;
        _pan_amount = pan_amount;
        _half_pan_only = half_pan_only;

        // There are two sources of open state. With no QL expression, the save file is checked for
        // this door's own key; otherwise the expression is evaluated and no key is kept.
        if (opened_ql == null)
        {
            // Example: level "town" with the door at (3, -2) gives the key "towndoor3_-2".
            _object_code = LevelBuildLogic.level_name + "door" + _transform.position.x + "_" + _transform.position.y;
            _is_open = PT2.save_file.OC_Exists(_object_code);

            // always_starts_closed ignores the saved state but keeps the key, so opening the door
            // still writes it.
            if (always_starts_closed)
            {
                _is_open = false;
            }
        }
        else
        {
            _object_code = null;
            _is_open = PT2.save_file.QL_EvaluateExpression(opened_ql);
        }

        // Half the standing height, used to lift the walk point above the bottom edge of the box.
        float standing_height = PT2.gale_script.QueryFloat(GALE_QUERY_FLOAT.STANDING_HEIGHT) / 2f;

        // The graphics-less profiles (MAP_NODE, TOUCH_TRIGGER, NONE_*, TELEPORTER) size their box
        // from suggested_width and suggested_height. The others use fixed boxes, and most of them
        // still use suggested_height to place the walk point.
        switch (profile)
        {
            case DOOR_PROFILE.MAP_NODE:
                // No sprite and -1 for every frame id, so _GraphicAction never swaps a frame or
                // starts the animator. The door is forced open, so Interact goes straight to
                // _EnterDoor whatever the save says.
                _SetGraphicAndSfxAttributes(false, false, Vector3.zero, 0f, -1, -1, -1, color_string, 1, true);
                _SetBox(suggested_width, suggested_height);
                _is_open = true;
                _entrance_method = GALES_ENTRANCE_METHOD.MAP_ENTRY_ANIM;
                break;
            case DOOR_PROFILE.TOUCH_TRIGGER:
                _SetGraphicAndSfxAttributes(false, false, Vector3.zero, 0f, -1, -1, -1, color_string, 1, true);
                _SetBox(suggested_width, suggested_height);
                _is_open = true;
                _entrance_method = GALES_ENTRANCE_METHOD.NONE;
                break;
            case DOOR_PROFILE.NONE_BACK:
                _SetGraphicAndSfxAttributes(false, false, Vector3.zero, 0f, -1, -1, -1, color_string, 1, true);
                _SetBox(suggested_width, suggested_height);
                // The walk point sits at the box bottom plus half the standing height. With the
                // door at y 5, suggested_height 2 and a standing height of 1.5, y = 5 - 1 + 0.75 =
                // 4.75.
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _is_open = true;
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.NONE_FRONT:
                _SetGraphicAndSfxAttributes(false, false, Vector3.zero, 0f, -1, -1, -1, color_string, 1, true);
                _SetBox(suggested_width, suggested_height);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _is_open = true;
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_FRONT;
                break;
            case DOOR_PROFILE.TELEPORTER:
                _SetGraphicAndSfxAttributes(false, false, Vector3.zero, 0f, -1, -1, -1, color_string, 1, true);
                _SetBox(suggested_width, suggested_height);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _is_open = true;
                _entrance_method = GALES_ENTRANCE_METHOD.HOVER_WARP;
                break;

            case DOOR_PROFILE.PANSELO_BACK:
                // Argument order: graphics on, not flipped, sprite offset, open duration,
                // animation id, opened frame, closed frame, color, alpha, behind flag, then the
                // open, locked and unlock sounds.
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 1, 0), 0.25f, 9, 13, 12, color_string, 1, true, "p1_door_open", "p1_door_locked", "p1_door_unlock");
                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.CABIN_BACK:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 0, 0), 0.65f, 22, 37, 36, color_string, 1, true, "p1_door_open", "p1_door_locked", "p1_door_unlock");
                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.BARN_DOOR:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 0, 0), 0.25f, 18, 27, 26, color_string, 1, true, "p1_door_open", "p1_door_locked", "p1_door_unlock");
                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;

            case DOOR_PROFILE.BARN_DOOR_SINGLE:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 0, 0), 0.25f, 20, 31, 30, color_string, 1, true, "door_slide", "p1_door_locked", "p1_door_unlock");
                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;

            case DOOR_PROFILE.BARN_DOOR_DOUBLE:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 0, 0), 0.25f, 19, 29, 28, color_string, 1, true, "door_slide", "p1_door_locked", "p1_door_unlock");
                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;

            case DOOR_PROFILE.BANDIT_BACK:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 1.1875f, 0), 0.25f, 11, 17, 16, color_string, 1, true, "p1_door_open", "p1_door_locked", "p1_door_unlock");
                // A 1 by 2 box shifted down 0.5, so it spans from 1.5 below the door's position to
                // 0.5 above it.
                _SetBox(1f, 2f, 0, -0.5f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.ATAI_BACK:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 1f, 0), 0.25f, 10, 15, 14, color_string, 1, true, "p1_door_open", "p1_door_locked", "p1_door_unlock");
                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.CLOTH_BACK:
                // Cloth and trial doors have no locked or unlock sound, so LOCKED is silent and
                // UNLOCK_AND_OPEN opens without a sound.
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 1.3125f, 0), 0.25f, 6, 7, 6, color_string, 1, true, "p1_door_cloth_open", null, null);
                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.TRIAL_BACK:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 0.25f, 0), 0.25f, 12, 19, 18, color_string, 1, true, "p1_door_cloth_open", null, null);
                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.FORTRESS_BACK:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 1f, 0), 0.25f, 13, 21, 20, color_string, 1, true, "p1_door_open", "p1_door_locked", "p1_door_unlock");
                _SetBox(1f, 2f, 0, -0.5f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.ANURI_BACK:
                // Opening lasts 3.5 seconds here, so this door stays off the interactive layer for
                // that long.
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 0.5f, 0), 3.5f, 7, 11, 10, color_string, 1, true, "p1_slotting_gem", "p1_door_locked_scifi", "p1_slotting_gem");
                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.SCIENCE_BACK:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 0.5f, 0), 0.25f, 17, 25, 24, color_string, 1, true, "science_door_open", "computer_denied", "jail_door_unlock");
                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.TRAIN_BACK:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 0.5f, 0), 0.25f, 21, 35, 34, color_string, 1, true, "science_door_open", "computer_denied", "jail_door_unlock");
                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.TRAIN_OLD_BACK:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 0.5f, 0), 0.25f, 23, 39, 38, color_string, 1, true, "science_door_open", "computer_denied", "jail_door_unlock");
                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.SPHERE_BACK:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 1.5f, 0), 0.5f, 24, 41, 40, color_string, 1, true, "science_door_open", "computer_denied", "jail_door_unlock");
                // A short 1 by 0.5 box; the walk point still comes from suggested_height.
                _SetBox(1, 0.5f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.JAIL_BACK:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 0f, 0), 0.65f, 14, 23, 22, color_string, 1, true, "jail_door_open", "computer_denied", "jail_door_unlock");
                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.JAIL_FRONT_NO_LOCK:
            case DOOR_PROFILE.JAIL_BACK_NO_LOCK:
                // Both jail variants share one animation and the same frames. The front variant
                // sits lower, is drawn at alpha 0.8 in front of the player (sorting order 70), and
                // is entered facing the front.
                if (profile == DOOR_PROFILE.JAIL_BACK_NO_LOCK)
                {
                    _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 0f, 0), 0.25f, 16, 33, 32, color_string, 1, true, "jail_door_open", "computer_denied", "jail_door_unlock");
                    _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                }
                else
                {
                    _SetGraphicAndSfxAttributes(true, false, new Vector3(0, -0.5f, 0), 0.25f, 16, 33, 32, color_string, 0.8f, false, "jail_door_open", "computer_denied", "jail_door_unlock");
                    _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_FRONT;
                }

                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                break;

            case DOOR_PROFILE.FAE_DOOR_BACK:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 1, 0), 0.25f, 1, 3, 2, color_string, 1, true, "p1_door_open", "p1_door_locked", "p1_door_unlock");
                _SetBox(1f, 2f);
                // Fae front and back doors use the door's own position as the walk point instead
                // of the standing-height formula.
                _center_point = _transform.position;
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            case DOOR_PROFILE.FAE_DOOR_FRONT:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, 1f, 0), 0.25f, 1, 3, 2, color_string, 0.4f, false, "p1_door_open", "p1_door_locked", "p1_door_unlock");
                _SetBox(1, 2f);
                _center_point = _transform.position;
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_FRONT;
                break;
            case DOOR_PROFILE.FAE_DOOR_RIGHTSIDE:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, -0.25f, 0), 0.25f, 4, 1, 0, color_string, 1, true, "p1_door_open", "p1_door_locked", "p1_door_unlock");
                // A narrow box pushed 1.25 to the side. The left-side profile flips the whole
                // object, which mirrors this offset, and its walk point sits 1.35 to the left
                // instead of the right.
                _SetBox(0.5f, 2f, 1.25f, -0.25f);
                _center_point = new Vector3(_transform.position.x + 1.35f, _transform.position.y - 0.4f);
                _entrance_method = GALES_ENTRANCE_METHOD.ENTER_FROM_RIGHT_SIDE;
                break;
            case DOOR_PROFILE.FAE_DOOR_LEFTSIDE:
                _SetGraphicAndSfxAttributes(true, true, new Vector3(0, -0.25f, 0), 0.25f, 4, 1, 0, color_string, 1, true, "p1_door_open", "p1_door_locked", "p1_door_unlock");
                _SetBox(0.5f, 2f, 1.25f, -0.25f);
                _center_point = new Vector3(_transform.position.x - 1.35f, _transform.position.y - 0.4f);
                _entrance_method = GALES_ENTRANCE_METHOD.ENTER_FROM_LEFT_SIDE;
                break;

            case DOOR_PROFILE.NEW_DAEA_BACK:
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0, -0.0325f, 0), 0.25f, 5, 9, 8, color_string, 1, true, "p1_door_open", "p1_door_locked", "p1_door_unlock");
                _SetBox(1, 2f);
                _center_point = new Vector3(_transform.position.x, _transform.position.y - suggested_height / 2f + standing_height);
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
                break;
            default:
                break;
        }

        if (add_off_y != 0)
        {
            // Nudges the walk point vertically; for example, 0.25 turns 4.75 into 5.0.
            _center_point = new Vector3(_center_point.x, _center_point.y + add_off_y, _center_point.z);
        }

        if (sort_format_string != null)
        {
            // Runs after the profile has set sortingOrder to 30 or 70.
            GL.ResolveSpriteRenderOrder(_sprite, sort_format_string);
        }

        if (override_center_pt != null)
        {
            // Replaces the walk point entirely, so any add_off_y shift applied above is lost.
            _center_point = PT2.GIS_ParseVec(override_center_pt);
        }

        if (skirt_owp)
        {
            // Keeps the width and makes a box 0.5 high with offset -0.75. For a box 2 high centred
            // on the door, that is the strip from 1 to 0.5 below the position.
            _SetBox(_bc.size.x, 0.5f, 0, -0.75f);
        }

        // Shows the resting frame and disables the animator; graphics-less profiles return early
        // because their frame is -1.
        _GraphicAction(_is_open ? DOOR_ACTION.OPENED : DOOR_ACTION.CLOSED);
    }

    //locked is here so that it applies to interact and button prompt
    public bool IsLocked()
    {
        // True only for a closed door that has a lock expression; an open door never reports
        // locked, even if it has one.
        return (!_is_open && _ql_to_open_lock != null);
    }

    /// <summary>
    /// There are three outcomes. An open door is entered. A closed door without a lock opens. A
    /// locked door opens only if its QL expression now holds, and otherwise plays the refusal.
    /// Opening does not enter the door; a later Interact does that.
    /// </summary>
    public void Interact()
    {
        if (_is_open)
        {
            //someone's here, so we have to do this transition manually
            _EnterDoor();
        }
        else if (_ql_to_open_lock == null)
        {
            // The flag is set before the animation, so any later Interact enters the door instead
            // of opening it again.
            _is_open = true;
            _GraphicAction(DOOR_ACTION.OPENING);

            // The opening is saved only when the door has its own save key; QL-driven doors return
            // without writing.
            if (_object_code != null)
            {
                PT2.save_file.OC_Write(_object_code);
            }
            else
            {
                return;
            }
        }
        else
        {
            if (PT2.save_file.QL_EvaluateExpression(_ql_to_open_lock))
            {
                _is_open = true;
                // Writes the save key and runs the unlock GIS command at the door's position in
                // one call, before the unlock animation starts.
                PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _unlocked_GIS, _transform.position);
                _GraphicAction(DOOR_ACTION.UNLOCK_AND_OPEN);
            }
            else
            {
                _GraphicAction(DOOR_ACTION.LOCKED);
            }
        }
    }

    void _EnterDoor()
    {
        // Puts the player character under scripted control for the whole entrance sequence.
        PT2.gale_script.SendGaleCommand(GALE_CMD.OPEN_REMOTE_CONTROLS_NO_GRAV, 0f);//gale just barges in through doors, nothing can stop him!

        if (_entrance_method == GALES_ENTRANCE_METHOD.HOVER_WARP)
        {
            // Teleporters put off LoadLevel until _AnimateGale_Teleport_pt2, 2.35 seconds later.
            _AnimateGale_Teleport_pt1();
            return;
        }

        // Only map nodes ask for a fade-in.
        bool should_fadein = _profile == DOOR_PROFILE.MAP_NODE;

        // The level load starts first, and the walk animation that follows plays during the
        // transition.
        PT2.LoadLevel(_level_name_to_open, _level_end_id, _pan_amount, should_fadein, _transition_time, _half_pan_only);
        PT2.map_name.FadeOutName();

        if (_entrance_method == GALES_ENTRANCE_METHOD.RUN_TO_BACK || _entrance_method == GALES_ENTRANCE_METHOD.RUN_TO_FRONT)
        {
            _AnimateGale_FrontOrBackDoor_pt1();
        }
        else if (_entrance_method == GALES_ENTRANCE_METHOD.ENTER_FROM_LEFT_SIDE || _entrance_method == GALES_ENTRANCE_METHOD.ENTER_FROM_RIGHT_SIDE || _entrance_method == GALES_ENTRANCE_METHOD.DROP_DOWN_HATCH)
        {
            _AnimateGale_SideOrHatchDoor_pt1();
        }
        else
        {
            // NONE and MAP_ENTRY_ANIM both land here.
            _AnimateGale_MapNode_pt1();
        }
    }

    /// <summary>
    /// Runs straight to _center_point at 3.5 units per second over the 2D distance, then calls pt2
    /// when the move ends. A distance of 7 gives a 2 second run.
    /// </summary>
    void _AnimateGale_SideOrHatchDoor_pt1()
    {
        Transform gale_transform = PT2.gale_script.GetTransform();

        Vector3 start_pos = gale_transform.position;

        float dist = Vector2.Distance(_center_point, start_pos);

        // Faces left when starting to the right of the target, otherwise faces right.
        gale_transform.localScale = (start_pos.x > _center_point.x) ? GL.flipped_x : Vector3.one;

        float speed = Mathf.Abs(dist / 3.5f);

        PT2.gale_interacter.iscript.SA_Animate("run", 1f);

        // The delayed call and the move share one duration, so pt2 fires as the character arrives.
        LeanTween.delayedCall(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), speed, _AnimateGale_SideOrHatchDoor_pt2);

        LeanTween.move(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), _center_point, speed);
    }

    void _AnimateGale_SideOrHatchDoor_pt2()
    {
        // Side doors then switch to the side-run animation facing into the door: left-side doors
        // face right and right-side doors face left. DROP_DOWN_HATCH gets only the sound.
        PT2.sound_g.PlayGlobalCommonSfx(10, 1, 1, 2);

        if (_entrance_method == GALES_ENTRANCE_METHOD.ENTER_FROM_LEFT_SIDE)
        {
            PT2.gale_interacter.iscript.SA_Animate("run_side", 1f);
            PT2.gale_script.GetTransform().localScale = Vector3.one;
        }
        else if (_entrance_method == GALES_ENTRANCE_METHOD.ENTER_FROM_RIGHT_SIDE)
        {
            PT2.gale_interacter.iscript.SA_Animate("run_side", 1f);
            PT2.gale_script.GetTransform().localScale = GL.flipped_x;
        }
    }

    /// <summary>
    /// Unlike the other paths, this does not move the character; the level load started in
    /// _EnterDoor carries the transition.
    /// </summary>
    void _AnimateGale_MapNode_pt1()
    {
        PT2.map_name.FadeOutName();
        PT2.sound_g.PlayGlobalCommonSfx(10, 1, 1, 2);
        PT2.gale_interacter.iscript.SA_Animate("map_walk_down", 1f);
    }

    /// <summary>
    /// The first leg moves only horizontally and keeps the starting y; pt2 then finishes the move
    /// to the full walk point.
    /// </summary>
    void _AnimateGale_FrontOrBackDoor_pt1()
    {
        Transform gale_transform = PT2.gale_script.GetTransform();

        Vector3 start_pos = gale_transform.position;

        float x_dist = _center_point.x - start_pos.x;

        gale_transform.localScale = (x_dist > 0) ? Vector3.one : GL.flipped_x;

        // Example: a walk point at x 10 and the character at x 3 give x_dist 7, facing right, and
        // a 2 second run. At x_dist 0 the duration is 0 and pt2 follows at once.
        float speed = Mathf.Abs(x_dist / 3.5f);

        PT2.gale_interacter.iscript.SA_Animate("run", 1f);

        Vector2 end_pos = new Vector2(_center_point.x, start_pos.y);

        LeanTween.delayedCall(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), speed, _AnimateGale_FrontOrBackDoor_pt2);

        LeanTween.move(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), end_pos, speed);
    }

    /// <summary>
    /// Timeline: the character moves to the pad centre over 1 second, and pt2 fires at 2.35
    /// seconds, where TELEPORT_2 is sent and the level load starts.
    /// </summary>
    void _AnimateGale_Teleport_pt1()
    {
        PT2.sound_g.PlayGlobalUncommonSfx("computer_access", 1f, 1f, 2);
        PT2.sound_g.PlayGlobalUncommonSfx("teleport", 1f, 1f, 2);
        PT2.gale_script.SendGaleCommand(GALE_CMD.TELEPORT_1, 0f);
        PT2.juicer.J_LingeringParticles(_center_point, 1.5f, 1.5f, 5f);
        PT2.gale_interacter.iscript.SA_Animate("fall", 1f);

        if (PT2.director.name_transform_map.ContainsKey("teleporter_anim"))
        {
            // Moves the director's "teleporter_anim" object, if there is one, 0.53125 above the
            // pad.
            PT2.director.name_transform_map["teleporter_anim"].transform.position = new Vector2(_center_point.x, _center_point.y + 0.53125f);
        }

        Vector2 end_pos = new Vector2(_center_point.x, _center_point.y);

        LeanTween.move(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), end_pos, 1);
        LeanTween.delayedCall(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), 2.35f, _AnimateGale_Teleport_pt2);

        PT2.juicer.J_SparkLight(GL.C_HexToColor("a863db"), end_pos, 3, 5, 5f, 3, -2f);
    }

    void _AnimateGale_Teleport_pt2()
    {
        PT2.gale_script.SendGaleCommand(GALE_CMD.TELEPORT_2, 0f);

        PT2.juicer.J_SparkLight(GL.C_HexToColor("bd8cbf"), PT2.gale_script.GetTransform().position, 0.5f, 4, 5f, 12, -2f);
        PT2.LoadLevel(_level_name_to_open, _level_end_id, _pan_amount, false, _transition_time, _half_pan_only);
        PT2.map_name.FadeOutName();
    }

    void _AnimateGale_FrontOrBackDoor_pt2()
    {
        Transform gale_transform = PT2.gale_script.GetTransform();

        Vector3 start_pos = gale_transform.position;

        // Duration is one second per unit of vertical gap, with a floor of 0.75. A gap of 0.5
        // gives 0.75 s, and a gap of 2 gives 2 s.
        float y_dist = Mathf.Abs(_center_point.y - gale_transform.position.y);

        float speed = y_dist / 1f;
        if (speed < 3 / 4f) { speed = 3 / 4f; }//base speed on time is 0.75f

        PT2.sound_g.PlayGlobalCommonSfx(10, 1, 1, 2);

        // Only RUN_TO_BACK and RUN_TO_FRONT reach this method, so the else branch is RUN_TO_FRONT.
        if (_entrance_method == GALES_ENTRANCE_METHOD.RUN_TO_BACK)
        {
            PT2.gale_interacter.iscript.SA_Animate("run_back", 1f);
        }
        else
        {
            PT2.gale_interacter.iscript.SA_Animate("run_front", 1f);
        }

        LeanTween.move(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), _center_point, speed);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        //door scripts will always only interact with the collision monitor's trigger
        if (other.gameObject.layer != GL.num_layer_INTERACTER) { return; }

        if (_profile == DOOR_PROFILE.TOUCH_TRIGGER)
        {
            // Touch triggers load the level on contact with a player-tagged collider, with no
            // fade-in, and skip the interaction prompt.
            if (other.gameObject.tag == GL.tag_player)
            {
                PT2.gale_interacter.iscript.SA_Animate("idle", 1f);
                PT2.gale_script.SendGaleCommand(GALE_CMD.OPEN_REMOTE_CONTROLS_NO_GRAV, 0f);//gale just barges in through doors, nothing can stop him!
                PT2.LoadLevel(_level_name_to_open, _level_end_id, _pan_amount, false, _transition_time, _half_pan_only);
            }
        }
        else if (_profile == DOOR_PROFILE.MAP_NODE)
        {
            // Map nodes show the translated name looked up by _summon_text_ptr at the door's
            // position, then offer the prompt like any other door.
            PT2.map_name.FadeInName(DB.TRANSLATE_map[_summon_text_ptr], _transform.position, true);
            PT2.gale_interacter.ScanForInteractSigns(_bc);
        }
        else
        {
            PT2.gale_interacter.ScanForInteractSigns(_bc);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.layer != GL.num_layer_INTERACTER) { return; }


        if (_profile == DOOR_PROFILE.MAP_NODE)
        {
            PT2.map_name.FadeOutName();
        }

        // Clears the prompt for every profile, including touch triggers that never set one.
        PT2.gale_interacter.ScanForInteractSigns(null);
    }

    /// <summary>
    /// Copies one profile's visual and sound settings into fields. Callers pass the opened frame
    /// before the closed one, matching the parameter order.
    /// </summary>
    void _SetGraphicAndSfxAttributes(bool uses_graphics, bool flipped_graphic, Vector3 graphic_offset, float animation_duration, int graphic_animation_id, int graphic_opened_frame, int graphic_closed_frame, string color_string, float alpha = 1, bool rendered_behind_gale = true, string sfx_open = null, string sfx_locked = null, string sfx_open_lock = null)
    {
        _sprite.enabled = uses_graphics;
        // Flips the whole door object, collider included, for mirrored profiles.
        _transform.localScale = flipped_graphic ? GL.flipped_x : Vector3.one;
        _graphic_transform.localPosition = graphic_offset;
        _duration_of_open_anim = animation_duration;
        _graphic_anim_id = graphic_animation_id;
        _graphic_closed_frame_index = graphic_closed_frame;
        _graphic_opened_frame_index = graphic_opened_frame;

        if (color_string == null)
        {
            _sprite.color = new Color(1, 1, 1, alpha);
        }
        else
        {
            // Alpha is scaled into a byte: 1 gives 255 and 0.4 gives 102.
            _sprite.color = GL.C_HexToColor(color_string,(byte)(255 * alpha));
        }

        // 30 when drawn behind the player, 70 when drawn in front.
        _sprite.sortingOrder = rendered_behind_gale ? 30 : 70;

        _sfx_opening = sfx_open;
        _sfx_locked = sfx_locked;
        _sfx_opening_lock = sfx_open_lock;
    }

    /// <summary>
    /// Size and offset are in the object's local space, so a flipped object mirrors the offset.
    /// </summary>
    void _SetBox(float size_x, float size_y, float offset_x = 0f, float offset_y = 0f)
    {
        _bc.size = new Vector2(size_x, size_y);
        _bc.offset = new Vector2(offset_x, offset_y);
    }

    void _GraphicAction(DOOR_ACTION door_action)
    {
        // The animator runs only for OPENING and UNLOCK_AND_OPEN, so every other request freezes
        // it. The exception is LOCKED for the Anuri and jail profiles, which turn it back on
        // below.
        _animator.enabled = (door_action == DOOR_ACTION.OPENING || door_action == DOOR_ACTION.UNLOCK_AND_OPEN);

        if (door_action == DOOR_ACTION.CLOSED)
        {
            if (_graphic_closed_frame_index == -1) { return; }

            _sprite.sprite = PT2.sprite_lib.door_sprites[_graphic_closed_frame_index];
        }
        else if (door_action == DOOR_ACTION.OPENED)
        {
            if (_graphic_opened_frame_index == -1) { return; }

            _sprite.sprite = PT2.sprite_lib.door_sprites[_graphic_opened_frame_index];
        }
        else if (door_action == DOOR_ACTION.OPENING)
        {
            if (_graphic_anim_id == -1) { return; }

            if (_sfx_opening != null)
            {
                // A common sound plays alongside the profile's own open sound, and only when the
                // profile has one.
                PT2.sound_g.PlayGlobalCommonSfx(96, 1, 1, 2);
                PT2.sound_g.PlayGlobalUncommonSfx(_sfx_opening, 1, 1, 2);
            }

            _animator.SetInteger(GL.anim, _graphic_anim_id);

            // The door leaves the interactive layer for _duration_of_open_anim seconds, then
            // _FinishedOpenAnimation restores it.
            gameObject.layer = GL.num_layer_IGNORE;
            LeanTween.SafeDelayedCall(_duration_of_open_anim, _FinishedOpenAnimation);
        }
        else if (door_action == DOOR_ACTION.LOCKED)
        {
            if (_sfx_locked != null)
            {
                PT2.sound_g.PlayGlobalUncommonSfx(_sfx_locked, 1, 1, 2);
            }
        }
        else if (door_action == DOOR_ACTION.UNLOCK_AND_OPEN)
        {
            if (_graphic_anim_id == -1) { return; }

            if (_sfx_opening_lock != null)
            {
                PT2.sound_g.PlayGlobalUncommonSfx(_sfx_opening_lock, 1, 1, 2);
            }

            _animator.SetInteger(GL.anim, _graphic_anim_id);

            gameObject.layer = GL.num_layer_IGNORE;
            LeanTween.SafeDelayedCall(_duration_of_open_anim, _FinishedOpenAnimation);
        }

        // Second pass for LOCKED. The listed profiles wobble the graphic's scale, Cabin with a
        // smaller wobble, and the Anuri and jail doors restart the animator on a fixed state id.
        // Other profiles get only the locked sound.
        if (door_action == DOOR_ACTION.LOCKED)
        {
            switch (_profile)
            {
                case DOOR_PROFILE.PANSELO_BACK:
                case DOOR_PROFILE.ATAI_BACK:
                case DOOR_PROFILE.FORTRESS_BACK:
                case DOOR_PROFILE.FAE_DOOR_BACK:
                case DOOR_PROFILE.FAE_DOOR_FRONT:
                case DOOR_PROFILE.NEW_DAEA_BACK:
                case DOOR_PROFILE.BARN_DOOR:
                case DOOR_PROFILE.BARN_DOOR_DOUBLE:
                case DOOR_PROFILE.BARN_DOOR_SINGLE:
                    PT2.juicer.J_ScaleSineWobbleAdvanced(_graphic_transform, Vector3.one, 0.2f, 0.1f, 1, 1, true);
                    break;
                case DOOR_PROFILE.CABIN_BACK:
                    PT2.juicer.J_ScaleSineWobbleAdvanced(_graphic_transform, Vector3.one, 0.2f, 0.075f, 1, 0, true);
                    break;

                case DOOR_PROFILE.ANURI_BACK:
                    _animator.enabled = true;
                    // Restarting from normalized time 0 replays the refusal on every attempt.
                    _animator.ForceStateNormalizedTime(0f);
                    _animator.SetInteger(GL.anim, 8);
                    break;

                case DOOR_PROFILE.JAIL_BACK:
                case DOOR_PROFILE.JAIL_BACK_NO_LOCK:
                case DOOR_PROFILE.JAIL_FRONT_NO_LOCK:
                    _animator.enabled = true;
                    _animator.ForceStateNormalizedTime(0f);
                    _animator.SetInteger(GL.anim, 15);
                    break;
                default:
                    break;
            }
        }
    }

    void _FinishedOpenAnimation()
    {
        // Returns the door to the interactive layer once the open animation's time has passed.
        gameObject.layer = GL.num_layer_INTERACTIVE;
    }

    public void InformStringEvent(string message)
    {
        // An "open" message runs Interact; any other string is ignored.
        if (message == "open")
        {
            Interact();
        }
    }

    public void InformEvent(int event_id)
    {
        // Event 1 plays the gate sound. Event 2 starts a positional sound and stores its handle,
        // and event 3 plays another sound and stops that stored one, so event 3 must follow event
        // 2.
        if (event_id == 1)
        {
            PT2.sound_g.PlayGlobalUncommonSfx("p1_anuri_gate_opening", 1, 1, 2);
        }
        else if (event_id == 2)
        {
            _sfx_index = PT2.sound_g.PlayCommonSfx(9, _transform.position, 1, 0, 1, 0);
        }
        else if (event_id == 3)
        {
            PT2.sound_g.PlayGlobalCommonSfx(7, 1, 1, 2);
            PT2.sound_g.StopSfx(_sfx_index);
        }
    }
}
