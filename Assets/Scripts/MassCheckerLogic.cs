/*
 * Turns one game object into one of several trigger devices: a laser line or block, a one-shot
 * trip wire, a flag, or a pressure or battery switch. A public Initialize* method resets the
 * shared visuals and fixes the detection shape in _collision_detect_pt_A and
 * _collision_detect_pt_B. It then points StateFn at the matching _STATE_* routine, which
 * FixedUpdate calls every physics tick. The state routines poll Physics2D with a line or area
 * query and use _currently_depressed so they act only when the state changes. On a change they
 * call _Trigger, which runs the GIS command, writes the object code for one-shot devices and
 * broadcasts FLIP_ON, FLIP_OFF or RECYCLE to the linked puzzle id.
 */
using UnityEngine;
using System;

public class MassCheckerLogic : MonoBehaviour
{
    /// <summary>
    /// Chooses the detection shape and the animator values. InitializeWeightSwitch maps
    /// graphic_profile 0 to 4 onto the five weight-switch members, with 3 giving battery and 4
    /// giving geo, which is not their order here.
    /// </summary>
    enum PROFILE
    {
        P1_REGULAR_WT_SWITCH,
        P1_BANDIT_WT_SWITCH,
        P1_SCIENCE_WT_SWITCH,
        P1_GEO_WT_SWITCH,
        P1_BATTERY_WT_SWITCH,
        P1_TRIPWIRE,
        P1_LASER_LINE,
        P1_LASER_BLOCK,
        P1_FLAG,

        P2_DOME_SWITCH
    }

    private PROFILE _profile                 = PROFILE.P1_REGULAR_WT_SWITCH;
    /// <summary>
    /// -1 means no linked puzzle; _Trigger only broadcasts when this differs from -1.
    /// </summary>
    private int _puzzle_id                   = -1;
    private Animator _anim                   = null;
    private SpriteRenderer _sprite           = null;
    private Transform _transform             = null;
    private Transform _graphic_transform     = null;
    private string _gis_cmd                  = null;
    private string _object_code             = null;
    /// <summary>
    /// For lines these are the two endpoints. For laser blocks and weight switches they are
    /// opposite corners of the area passed to OverlapArea. The flag uses a vertical segment 2 units
    /// long.
    /// </summary>
    private Vector2 _collision_detect_pt_A   = Vector2.zero;
    private Vector2 _collision_detect_pt_B   = Vector2.zero;
    /// <summary>
    /// The routine FixedUpdate runs each tick. Setting it to null stops all polling, as one-shot
    /// devices and the flag do after firing.
    /// </summary>
    private Action StateFn                   = null;
    /// <summary>
    /// When true the device reacts once: lasers and the trip wire recycle the object, switches lock
    /// in the pressed state, and _Trigger writes the object code.
    /// </summary>
    private bool _fire_once                  = false;
    private bool __FAST_TRIGGER              = false;
    /// <summary>
    /// Last detected state, so each _STATE_* routine triggers only on the change from free to
    /// pressed or back.
    /// </summary>
    private bool _currently_depressed        = false;
    /// <summary>
    /// Inverts the sense of a switch: pressing calls _Trigger(false) and releasing calls
    /// _Trigger(true).
    /// </summary>
    private bool _reverse_switch             = false;
    /// <summary>
    /// Phase in radians of the sine that pulses sprite alpha, wrapped by subtracting 2π whenever it
    /// passes 2π.
    /// </summary>
    private float _wait_time                 = 0f;
    /// <summary>
    /// Tick counter, used for laser on/off timing or for spacing flag particles.
    /// </summary>
    private int _misc_counter                = 0;
    /// <summary>
    /// Laser visible and hidden durations in FixedUpdate ticks; an on time of 0 keeps the laser
    /// always on.
    /// </summary>
    private int _laser_turn_on_time          = 0;
    private int _laser_turn_off_time         = 0;
    private bool _is_block                   = false;

    private void Awake()
    {
        // Caches components. It expects an Animator on a child whose object also carries the
        // SpriteRenderer, so _sprite.transform and _graphic_transform are the same transform.
        _transform          = transform;
        _anim               = GetComponentInChildren<Animator>();
        _sprite             = _anim.GetComponent<SpriteRenderer>();
        _graphic_transform  = _anim.transform;
    }

    public void InitializeLaserBlock(float laser_width, float laser_height, int puzzle_id, string instruction,
                                     string gis_cmd, string object_code, bool trigger_once)
    {
        // Resets the scale to one first; the scale set below then overrides it.
        _InitReset();

        _profile = PROFILE.P1_LASER_BLOCK;

        // Corners of a rectangle centred on the object: width 4 and height 2 at (10, 5) give A =
        // (8, 6) and B = (12, 4).
        var half_width      = 0.5f * laser_width;
        var half_height     = 0.5f * laser_height;
        _collision_detect_pt_A  = new Vector2(_transform.position.x - half_width, _transform.position.y + half_height);
        _collision_detect_pt_B  = new Vector2(_transform.position.x + half_width, _transform.position.y - half_height);
        _transform.localScale               = new Vector3(laser_width, laser_height, 1f);

        _InitCommons_LaserAttributes(puzzle_id, instruction, gis_cmd, object_code, trigger_once, is_block:true);
        _anim.SetInteger(GL.anim, 3);
        GL.ResolveSpriteRenderOrder(_sprite, "game_objects,52");
    }

    public void InitializeLaserLine(string poly_points, int puzzle_id, string instruction, string gis_cmd,
                                    string object_code, bool trigger_once)
    {
        _InitReset();

        _profile = PROFILE.P1_LASER_LINE;

        _SetLineMassCheckerAtts(poly_points, line_thickness:2f);

        _InitCommons_LaserAttributes(puzzle_id, instruction, gis_cmd, object_code, trigger_once, is_block:false);
        GL.ResolveSpriteRenderOrder(_sprite, "game_objects,52");
        _anim.SetInteger(GL.anim, 2);
    }

    private void _STATE_Laser()
    {
        // Blinking mode, used only when an intervals instruction gave a nonzero on time. The
        // counter counts ticks in the current phase. With intervals,0,50,25 the laser shows for 50
        // ticks, hides for 25, and repeats.
        if (_laser_turn_on_time != 0)
        {
            _misc_counter++;

            if (_sprite.enabled)
            {
                if (_misc_counter >= _laser_turn_on_time)
                {
                    _misc_counter  = 0;
                    _sprite.enabled = false;
                }
            }
            else
            {
                if (_misc_counter >= _laser_turn_off_time)
                {
                    _misc_counter   = 0;
                    // Showing the laser again clears the pressed state without calling _Trigger,
                    // so if the player is still inside, the next detection triggers again.
                    _currently_depressed    = false;
                    _sprite.enabled  = true;
                }
            }
        }

        // A hidden laser detects nothing and keeps its last color.
        if (_sprite.enabled == false)
        {
            return;
        }

        // touched stays true while no player collider is found. A player hit sets it false, and
        // the rest of the method treats false as the alarm state.
        bool touched    = true;

        // Line lasers test the segment A–B; blocks test the rectangle with A and B as corners.
        if (_profile == PROFILE.P1_LASER_LINE)
        {
            var hit = Physics2D.Linecast(_collision_detect_pt_A, _collision_detect_pt_B, GL.mask_PLAYER);
            if (hit)
            {
                touched = false;
            }
        }
        else
        {
            var hit = Physics2D.OverlapArea(_collision_detect_pt_A, _collision_detect_pt_B, GL.mask_PLAYER);
            if (hit)
            {
                touched = false;
            }
        }

        // One-shot lasers skip the edge logic. They flash, scale up to twice their size, and hand
        // off to _FireOnceLaserTriggered once the scale tween ends: after 0.1 s with fast_trigger,
        // otherwise after 0.3 s.
        if (!touched && _fire_once)
        {
            PT2.sound_g.PlayUncommonSfx("p1_laser_alarm_fireonce", _transform.position, 1f, 0.2f,
                                        GL.M_RandomPitch(1f, 0.1f), 0f);
            PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.clear, Color.red, 0.2f, 2, LeanTweenType.linear);
            PT2.juicer.J_ColorLerp(_sprite, false, Color.red, Color.clear, 0.1f, 0.2f, LeanTweenType.linear, null, false, 1f);

            if (__FAST_TRIGGER)
            {
                LeanTween.scale(gameObject, 2f*_transform.localScale, 0.1f);
                LeanTween.SafeDelayedCall(0.1f, _FireOnceLaserTriggered);
            }
            else
            {
                LeanTween.scale(gameObject, 2f*_transform.localScale, 0.1f).setDelay(0.2f);
                LeanTween.SafeDelayedCall(0.3f, _FireOnceLaserTriggered);
            }

            // Stops polling so this alarm sequence starts only once.
            StateFn = null;
            return;
        }

        const float TWO_PI      = 2f * Mathf.PI;
        // The phase advances at 2.5 radians per second when clear and 10 when alarmed. At 10 a
        // full cycle takes about 0.63 s, and each wrap while alarmed replays the alarm loop sound.
        if (touched)
        {
            _wait_time += 2.5f * Time.deltaTime;
        }
        else
        {
            _wait_time += 10f * Time.deltaTime;
        }

        if (_wait_time > TWO_PI)
        {
            if (touched == false)
            {
                PT2.sound_g.PlayGlobalUncommonSfx("p1_laser_alarm_loop", 1f, 2f);
            }

            _wait_time   -= TWO_PI;
        }

        // Blocks pulse between 0.4 and 0.7 of full color; lines pulse between 0.6 and 0.9.
        float percent;
        if (_is_block)
        {
            percent  = 0.55f + (0.15f * Mathf.Sin(_wait_time));
        }
        else
        {
            percent  = 0.75f + (0.15f * Mathf.Sin(_wait_time));
        }

        // Lerping from Color.clear scales both RGB and alpha by percent: cyan when clear, red when
        // alarmed.
        _sprite.color = Color.Lerp(Color.clear, touched ? Color.cyan: Color.red, percent);

        // A clear tick after an alarm calls _Trigger(false) once. The first alarm tick calls
        // _Trigger(true), plays the touch sound and restarts the pulse from phase 0.
        if (touched)
        {
            if (_currently_depressed == false)
            {
                return;
            }
            _currently_depressed = false;

            _Trigger(triggered:false);
        }
        else
        {
            if (_currently_depressed)
            {
                return;
            }
            _currently_depressed = true;

            _Trigger(triggered:true);
            PT2.sound_g.PlayUncommonSfx("p1_laser_alarm_touched", _transform.position, 1f, 0.2f,
                                        GL.M_RandomPitch(1f, 0.1f), 0f);
            _wait_time    = 0f;
        }
    }

    /// <summary>
    /// Pulses the sprite cyan between 0.45 and 0.75 of full color at 2 radians per second, using
    /// the same wrapping phase as _STATE_Laser.
    /// </summary>
    private void _LasersPulsateColor()
    {
        const float TWO_PI  = 2f * Mathf.PI;

        _wait_time += 2f*Time.deltaTime;
        if (_wait_time > TWO_PI)
        {
            _wait_time  -= TWO_PI;
        }

        float percent   = 0.6f + (0.15f * Mathf.Sin(_wait_time));
        _sprite.color    = Color.Lerp(Color.clear, Color.cyan, percent);
    }

    private void _FireOnceLaserTriggered()
    {
        // Five spawns at fractions 0, 0.25, 0.5, 0.75 and 1 along A–B; for a block they run corner
        // to corner.
        for (int i = 0; i < 5; ++i)
        {
            var pos = Vector3.Lerp(_collision_detect_pt_A, _collision_detect_pt_B, i/4f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, pos, 3,
                                            GL.M_GetRandomVec2(0.5f, false), DIRECTION.NONE, "de5055", false);
        }
        
        // With _fire_once set, _Trigger writes the object code and broadcasts to the linked puzzle
        // before the object is recycled.
        _Trigger(triggered:true);
        gameObject.Recycle();
    }

    /// <summary>
    /// The flag's only action is running gis_cmd once when something on the player mask crosses its
    /// vertical segment. It never calls _Trigger, so the puzzle id is unused.
    /// </summary>
    public void InitializeFlag(string gis_cmd)
    {
        _InitReset();

        _profile = PROFILE.P1_FLAG;

        _gis_cmd                    = gis_cmd;
        _object_code               = null;
        _anim.SetInteger(GL.anim, 4);
        // Moves the sprite down 0.875 relative to the object; _InitReset puts it back to zero for
        // other profiles.
        _sprite.transform.localPosition = new Vector3(0f,-0.875f);
        GL.ResolveSpriteRenderOrder(_sprite, "bg_tiles,52");
        _collision_detect_pt_A      = new Vector2(_transform.position.x, _transform.position.y + 1f);
        _collision_detect_pt_B      = new Vector2(_transform.position.x, _transform.position.y - 1f);

        // Random.Range with int arguments excludes 10, giving a start of 0 to 9 so separate flags
        // emit particles out of step.
        _misc_counter                = UnityEngine.Random.Range(0, 10);

        StateFn                     = _STATE_Flag;
    }

    private void _STATE_Flag()
    {
        // Reacts to the first collider on the player mask; only a collider on the player layer
        // also sends the shake command.
        var hit = Physics2D.Linecast(_collision_detect_pt_A, _collision_detect_pt_B, GL.mask_PLAYER);
        if (hit)
        {
            if (hit.collider.gameObject.layer == GL.num_layer_PLAYER)
            {
                PT2.gale_script.SendGaleCommand(GALE_CMD.TWEEN_SHAKE_ZERO, 0f);
            }

            PT2.juicer.J_RotateSineWobble(_sprite.transform, 1f, 15f, 3, false, LeanTweenType.linear, null, 0f);
            _anim.SetInteger(GL.anim, 5);
            PT2.sound_g.PlayGlobalUncommonSfx("flag_touch", 1f, 1f, 2);

            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                            new Vector3(_transform.position.x + 0.5f,
                                                        _transform.position.y + 0.5f),
                                            1, Vector2.one, DIRECTION.UP, "ffffff", false);

            PT2.GIS_ProcessInstructions(_gis_cmd, _transform.position);

            // Stops future ticks, but the particle counter below still runs on this tick.
            StateFn = null;
        }

        // One particle every 11 ticks: the counter climbs to 11, passes the test, and resets to 0.
        _misc_counter++;
        if (_misc_counter > 10)
        {
            _misc_counter = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE,
                                            new Vector3(_transform.position.x + UnityEngine.Random.value,
                                                        _transform.position.y + UnityEngine.Random.value),
                                            0, Vector2.zero, DIRECTION.RIGHT, null, false);
        }
    }

    /// <summary>
    /// Trip wires are always one-shot. Their line is one unit thick and they test a wider layer
    /// mask than lasers.
    /// </summary>
    public void InitializeTripWire(string poly_points, int puzzle_id, string gis_cmd, string object_code)
    {
        _InitReset();

        _profile = PROFILE.P1_TRIPWIRE;

        _SetLineMassCheckerAtts(poly_points, line_thickness:1f);

        _puzzle_id  = puzzle_id;
        _gis_cmd   = gis_cmd;
        _object_code = object_code;

        _fire_once = true;

        _anim.SetInteger(GL.anim, 2);
        _sprite.color = GL.C_HexToColor("ffffff", 80);
        GL.ResolveSpriteRenderOrder(_sprite, "game_objects,52");

        StateFn = _STATE_TripWire;
    }

    private void _STATE_TripWire()
    {
        var hit = Physics2D.Linecast(_collision_detect_pt_A, _collision_detect_pt_B, GL.mask_PLAYER_LIFT_ENEMY_HITBOX);
        if (hit == true)
        {
            // Linecast reports only the first collider, so an ignored collider on the line ends
            // the check for this tick.
            if (hit.collider.tag == GL.tag_ignore)
            {
                return;
            }

            if (hit.collider.gameObject.layer == GL.num_layer_PLAYER)
            {
                PT2.gale_script.SendGaleCommand(GALE_CMD.TWEEN_SHAKE_ZERO, 0f);
            }
            PT2.sound_g.PlayCommonSfx(217, _transform.position, 1f, 0.2f,
                                           GL.M_RandomPitch(1f, 0.1f), 0f);

            PT2.juicer.J_ShakeZero(_sprite.transform, 0.2f, 0.015625f, LeanTweenType.linear, null);

            var highlight = GL.C_HexToColor("ffffff", 100);
            _sprite.color = highlight;
            PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.clear, highlight, 0.2f, 2, LeanTweenType.linear);

            // Polling stops at once; _FireOnceTripWireTriggered runs after 0.2 s, the same length
            // as the flash.
            StateFn     = null;
            LeanTween.SafeDelayedCall(0.2f, _FireOnceTripWireTriggered);
        }
    }

    private void _FireOnceTripWireTriggered()
    {
        for (int i = 0; i < 5; ++i)
        {
            var pos = Vector3.Lerp(_collision_detect_pt_A, _collision_detect_pt_B, i/4f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, pos, -1,
                                            0.5f*Vector2.one, DIRECTION.NONE, null, false);
        }

        // The rotation direction is picked at random, each way with about even odds.
        PT2.camera_control.ActionRotate(0.125f, 1.5f, 1f, UnityEngine.Random.value > 0.5f);
        _Trigger(triggered:true);
        gameObject.Recycle();
    }

    /// <summary>
    /// Builds a pressure or battery switch. The initial pressed state comes from ql_condition.
    /// One-shot switches without a condition start pressed when OC_ShouldISpawn returns false for
    /// object_code. Because the state routines return early for a pressed one-shot switch, such a
    /// switch stays inert.
    /// </summary>
    public void InitializeWeightSwitch(int graphic_profile, int puzzle_id, string gis_cmd, string instruction,
                                       string ql_condition, string object_code, bool trigger_once, DIRECTION dir,
                                       string custom_sort_orders)
    {
        _InitReset();

        switch (graphic_profile)
        {
            case 0: _profile   = PROFILE.P1_REGULAR_WT_SWITCH;  break;
            case 1: _profile   = PROFILE.P1_BANDIT_WT_SWITCH;   break;
            case 2: _profile   = PROFILE.P1_SCIENCE_WT_SWITCH;  break;
            case 3: _profile   = PROFILE.P1_BATTERY_WT_SWITCH;  break;
            case 4: _profile   = PROFILE.P1_GEO_WT_SWITCH;      break;
            default:
                // Any other graphic_profile throws before any state is set.
                throw new Exception ("Unrecognized 'graphic_profile' requested of weight switch!");
        }

        _fire_once             = trigger_once;

        _reverse_switch        = false;

        // A null instruction means a plain switch. "reverse" inverts the trigger sense, and
        // "flipped" turns only the graphic by 180 degrees, leaving the detection area unchanged.
        // Anything else throws.
        if (instruction != null)
        {
            if (instruction == "reverse")
            {
                _reverse_switch     = true;
            }
            else if (instruction == "flipped")
            {
                _graphic_transform.localEulerAngles = new Vector3(0f, 0f, 180f);
            }
            else
            {
                throw new Exception("Unrecognized 'instruction' requested of weight switch. Culprit: "+ instruction);
            }
        }

        if (!_fire_once)
        {
            _currently_depressed = PT2.save_file.QL_EvaluateExpression(ql_condition);
        }
        else
        {
            if (!String.IsNullOrEmpty(ql_condition))
            {
                _currently_depressed = PT2.save_file.QL_EvaluateExpression(ql_condition);
            }
            else
            {
                _currently_depressed = !PT2.save_file.OC_ShouldISpawn(object_code, null);
            }
        }

        _puzzle_id     = puzzle_id;
        _gis_cmd       = gis_cmd;
        _object_code   = object_code;

        // Runs last because it reads _profile, _fire_once and _currently_depressed to pick the
        // opening animation.
        _SetWeightSwitchProfile(dir, custom_sort_orders);
    }

    /// <summary>
    /// Moves the switch down half a unit, shows the animation for the initial state, sets the
    /// detection area and StateFn, and applies custom_sort_orders or a per-profile default. Plate
    /// switches detect in a strip 0.875 wide and 0.0625 tall; the battery switch uses a box 0.3
    /// wide and 0.5 tall.
    /// </summary>
    private void _SetWeightSwitchProfile(DIRECTION dir, string custom_sort_orders=null)
    {
        switch (_profile)
        {
            case PROFILE.P1_REGULAR_WT_SWITCH:
            {
                _transform.position      = _transform.position - 0.5f*Vector3.up;
                _anim.SetInteger(GL.anim, (_currently_depressed ? 1 : 0));

                _collision_detect_pt_A        = new Vector2(_transform.position.x - 0.4375f,
                                                           _transform.position.y + 0.0625f);
                _collision_detect_pt_B        = new Vector2(_transform.position.x + 0.4375f,
                                                           _transform.position.y);
                StateFn                 = _STATE_WeightSwitch;
                GL.ResolveSpriteRenderOrder(_sprite, custom_sort_orders == null ? "fg_tiles,52" : custom_sort_orders);
                break;
            }
            case PROFILE.P1_SCIENCE_WT_SWITCH:
            {
                _transform.position      = _transform.position - 0.5f*Vector3.up;
                _anim.SetInteger(GL.anim, (_currently_depressed ? 9 : 8));

                _collision_detect_pt_A        = new Vector2(_transform.position.x - 0.4375f,
                                                           _transform.position.y + 0.0625f);
                _collision_detect_pt_B        = new Vector2(_transform.position.x + 0.4375f,
                                                           _transform.position.y);
                StateFn                 = _STATE_WeightSwitch;
                GL.ResolveSpriteRenderOrder(_sprite, custom_sort_orders == null ? "fg_tiles,52" : custom_sort_orders);
                break;
            }
            case PROFILE.P1_BANDIT_WT_SWITCH:
            {
                _transform.position      = _transform.position - 0.5f*Vector3.up;
                _anim.SetInteger(GL.anim, (_currently_depressed ? 7 : 6));

                _collision_detect_pt_A        = new Vector2(_transform.position.x - 0.4375f,
                                                           _transform.position.y + 0.0625f);
                _collision_detect_pt_B        = new Vector2(_transform.position.x + 0.4375f,
                                                           _transform.position.y);
                StateFn                 = _STATE_WeightSwitch;
                GL.ResolveSpriteRenderOrder(_sprite, custom_sort_orders == null ? "fg_tiles,52" : custom_sort_orders);
                break;
            }
            case PROFILE.P1_GEO_WT_SWITCH:
            {
                _transform.position      = _transform.position - 0.5f*Vector3.up;
                _anim.SetInteger(GL.anim, (_currently_depressed ? 15 : 14));

                _collision_detect_pt_A        = new Vector2(_transform.position.x - 0.4375f,
                                                           _transform.position.y + 0.0625f);
                _collision_detect_pt_B        = new Vector2(_transform.position.x + 0.4375f,
                                                           _transform.position.y);
                StateFn                 = _STATE_WeightSwitch;
                GL.ResolveSpriteRenderOrder(_sprite, custom_sort_orders == null ? "bg_tiles,48" : custom_sort_orders);
                break;
            }
            case PROFILE.P1_BATTERY_WT_SWITCH:
            {
                _transform.position  = _transform.position - 0.5f*Vector3.up;
                // One-shot battery switches use animator values 12 and 13; repeatable ones use 10
                // and 11.
                if (_fire_once)
                {
                    _anim.SetInteger(GL.anim, (_currently_depressed ? 13 : 12));
                }
                else
                {
                    _anim.SetInteger(GL.anim, (_currently_depressed ? 11 : 10));
                }

                _collision_detect_pt_A    = new Vector2(_transform.position.x - 0.15f,
                                                       _transform.position.y + 0.5f);
                _collision_detect_pt_B    = new Vector2(_transform.position.x + 0.15f,
                                                       _transform.position.y);
                StateFn                 = _STATE_BatterySwitch;
                // Facing LEFT mirrors the whole object on x; other directions set the scale to
                // one.
                _transform.localScale    = dir == DIRECTION.LEFT ? GL.flipped_x : Vector3.one;
                GL.ResolveSpriteRenderOrder(_sprite, custom_sort_orders == null ? "bg_tiles,30" : custom_sort_orders);
                break;
            }
            default:
                throw new Exception ("Unimplemented Weight Switch Profile requested!");
        }
    }

    /// <summary>
    /// Sets the animator value for the new state. Callers update _currently_depressed first, so the
    /// field read by the bandit and battery cases matches depressed. The battery case also emits
    /// spark rays one unit up, then wobbles on press or shakes on release.
    /// </summary>
    private void _PlayAnimation(bool depressed)
    {
        switch (_profile)
        {
            case PROFILE.P1_REGULAR_WT_SWITCH:
            {
                _anim.SetInteger(GL.anim, depressed ? 1 : 0);
                break;
            }
            case PROFILE.P1_SCIENCE_WT_SWITCH:
            {
                _anim.SetInteger(GL.anim, depressed ? 9 : 8);
                break;
            }
            case PROFILE.P1_GEO_WT_SWITCH:
            {
                _anim.SetInteger(GL.anim, depressed ? 15 : 14);
                break;
            }
            case PROFILE.P1_BANDIT_WT_SWITCH:
            {
                _anim.SetInteger(GL.anim, _currently_depressed ? 7 : 6);
                break;
            }
            case PROFILE.P1_BATTERY_WT_SWITCH:
            {
                if (_fire_once)
                {
                    _anim.SetInteger(GL.anim, _currently_depressed ? 13 : 12);
                }
                else
                {
                    _anim.SetInteger(GL.anim, _currently_depressed ? 11 : 10);
                }
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS,
                                                new Vector3(_transform.position.x, _transform.position.y + 1f),
                                                0, Vector2.zero, DIRECTION.UP, GL.cyan_color, false);

                if (depressed)
                {
                    PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.25f, 0.1f, 1, 1, true,
                                                         LeanTweenType.linear, null, 0f, 0f);
                }
                else
                {
                    PT2.juicer.J_ShakeZero(_sprite.transform, 0.2f, 0.03125f, LeanTweenType.linear, null);
                }
                break;
            }
            default:
                throw new Exception ("Unimplemented Animation requested of Weight Switch!");
        }
    }

    private void _STATE_WeightSwitch()
    {
        // A one-shot switch that is already pressed, in this session or from saved state, never
        // polls again.
        if (_fire_once && _currently_depressed)
        {
            return;
        }

        // Any collider on the mask holds the switch down; the branches below act only when the
        // pressed state changes.
        var hit = Physics2D.OverlapArea(_collision_detect_pt_A, _collision_detect_pt_B, GL.mask_PLAYER_ENEMY_LIFTABLE);
        if (hit)
        {
            if (_currently_depressed)
            {
                return;
            }
            _currently_depressed = true;

            _PlayAnimation(depressed:true);

            // Press sounds play only after more than one second has passed since
            // LevelBuildLogic.time_level_loaded, so switches pressed in the first second stay
            // silent.
            if ((Time.time - LevelBuildLogic.time_level_loaded) > 1f)
            {
                if (_fire_once)
                {
                    PT2.camera_control.ActionShake(0.125f, 0.03125f, 2, 0, false);
                    PT2.sound_g.PlayUncommonSfx("weight_switch_pressed_forever", _transform.position, 1f, 0.2f,
                                                GL.M_RandomPitch(1f, 0.1f), 0f);
                }
                else
                {
                    PT2.sound_g.PlayUncommonSfx("weight_switch_pressed", _transform.position, 1f, 0.4f,
                                                GL.M_RandomPitch(1f, 0.1f), 0f);
                }
            }

            // Normal switches report a press as triggered; reverse switches report it as released.
            _Trigger(triggered:_reverse_switch == false);
        }
        else // if nothing depresses the switch
        {
            if (!_currently_depressed)
            {
                return;
            }
            _currently_depressed = false;
            _PlayAnimation(depressed:false);

            PT2.sound_g.PlayUncommonSfx("weight_switch_unpressed", _transform.position, 1f, 0.4f,
                                        GL.M_RandomPitch(1f, 0.1f), 0f);

            // On release, only reverse switches call _Trigger(true).
            _Trigger(triggered:_reverse_switch);
        }
    }

    private void _STATE_BatterySwitch()
    {
        if (_fire_once && _currently_depressed)
        {
            return;
        }

        // Only a BoxLogic whose _what is P1_BATTERY counts. Any other liftable in the box returns
        // without changing state, so it neither presses nor releases the switch.
        var hit = Physics2D.OverlapArea(_collision_detect_pt_A, _collision_detect_pt_B, GL.mask_LIFTABLE);
        if (hit && (hit.GetComponent<BoxLogic>()._what != BoxLogic.WHAT.P1_BATTERY))
        {
            return;
        }

        if (hit)
        {
            if (_currently_depressed)
            {
                return;
            }
            _currently_depressed = true;

            _PlayAnimation(depressed:true);

            // The sound is held back for the first 0.5 s of the level.
            if (GL.SecsSinceLevelLoaded() > 0.5f)
            {
                PT2.sound_g.PlayUncommonSfx("battery_powered_up", _transform.position, 1f, 0.4f,
                                            GL.M_RandomPitch(1f, 0.1f), 0f);
            }

            // A one-shot switch consumes the battery by recycling it, then stays pressed.
            if (_fire_once)
            {
                hit.gameObject.Recycle();
                PT2.camera_control.ActionShake(0.125f, 0.03125f, 2, 0, false);
                PT2.sound_g.PlayGlobalUncommonSfx("battery_lock", 1f, 1f, 2);
            }

            _Trigger(triggered:_reverse_switch == false);
        }
        else // if nothing depresses the switch
        {
            if (!_currently_depressed)
            {
                return;
            }
            _currently_depressed = false;
            _PlayAnimation(depressed:false);

            PT2.sound_g.PlayUncommonSfx("wrecker_grenade_off", _transform.position, 1f, 0.4f,
                                        GL.M_RandomPitch(1f, 0.1f), 0f);

            _Trigger(triggered:_reverse_switch);
        }
    }

    /// <summary>
    /// Each Initialize* starts here, so the scale, color, visibility, sprite offset, rotation and
    /// fast-trigger flag from an earlier setup on this component do not carry over. The individual
    /// initializers set the other fields.
    /// </summary>
    private void _InitReset()
    {
        __FAST_TRIGGER       = false;
        _sprite.enabled      = true;
        _transform.localScale        = Vector3.one;
        _sprite.color        = Color.white;
        _sprite.transform.localPosition = Vector3.zero;
        _graphic_transform.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// instruction is a comma-separated list: "intervals" is followed by three integers (starting
    /// counter, on ticks, off ticks), and "fast_trigger" shortens the one-shot delay. For example,
    /// "intervals,10,60,30,fast_trigger" starts the counter at 10, so the first visible phase lasts
    /// 50 ticks.
    /// </summary>
    private void _InitCommons_LaserAttributes(int puzzle_id, string instruction, string gis_cmd, string object_code,
                                              bool trigger_once, bool is_block)
    {
        _puzzle_id            = puzzle_id;
        _gis_cmd              = gis_cmd;
        _object_code          = object_code;
        _fire_once            = false;
        _currently_depressed  = false;
        _is_block             = is_block;
        _misc_counter         = 0;
        _laser_turn_on_time   = 0;
        _laser_turn_off_time  = 0;
        _fire_once            = trigger_once;

        if (!String.IsNullOrEmpty(instruction))
        {
            var tokens    = instruction.Split(',');
            for (int i = 0; i < tokens.Length; ++i)
            {
                if (tokens[i] == "intervals")
                {
                    _misc_counter       = int.Parse(tokens[i+1]);
                    _laser_turn_on_time  = int.Parse(tokens[i+2]);
                    _laser_turn_off_time = int.Parse(tokens[i+3]);
                    i += 3;
                }
                if (tokens[i] == "fast_trigger")
                {
                    __FAST_TRIGGER = true;
                }
            }
        }

        _wait_time            = 0f;
        StateFn = _STATE_Laser;
    }

    /// <summary>
    /// Reads the first two parsed points as offsets from the object, with y negated, then centres,
    /// rotates and stretches the object to span them. With the object at (0, 0) and points (0, 0)
    /// and (3, -4), A = (0, 0) and B = (3, 4). The object then moves to (1.5, 2) with an x scale of
    /// 5.
    /// </summary>
    private void _SetLineMassCheckerAtts(string poly_points, float line_thickness=1f)
    {
        var points      = GL.P_ParsePolyLine(poly_points, 16f);
        _collision_detect_pt_A    = new Vector2(_transform.position.x + points[0].x,
                                               _transform.position.y - points[0].y);
        _collision_detect_pt_B    = new Vector2(_transform.position.x + points[1].x,
                                               _transform.position.y - points[1].y);
        // A and B were fixed before this move, so they keep their world positions.
        _transform.position       = Vector3.Lerp(_collision_detect_pt_A, _collision_detect_pt_B, 0.5f);
        var angle               = GL.M_Vector2ToAngle(_collision_detect_pt_B - _collision_detect_pt_A);
        var length              = Vector2.Distance(_collision_detect_pt_A, _collision_detect_pt_B);
        _transform.eulerAngles    = new Vector3(0f, 0f, angle);
        _transform.localScale     = new Vector3(length, line_thickness, 1f);
    }

    /// <summary>
    /// When triggered, it runs the GIS command if one is set. One-shot devices also write their
    /// object code and send RECYCLE for the battery switch, FLIP_ON otherwise; repeatable devices
    /// send FLIP_ON. When not triggered, it sends FLIP_OFF. Broadcasts happen only when the puzzle
    /// id is not -1.
    /// </summary>
    private void _Trigger(bool triggered)
    {
        if (triggered)
        {
            // Fire Command
            if (!String.IsNullOrEmpty(_gis_cmd))
            {
                PT2.GIS_ProcessInstructions(_gis_cmd, _transform.position);
            }

            if (_fire_once)
            {
                PT2.save_file.OC_WriteAndDoGisCmd(_object_code, null, _transform.position);
                if (_puzzle_id != -1)
                {
                    LevelBuildLogic.BroadcastPuzzleMsg(_puzzle_id, _profile == PROFILE.P1_BATTERY_WT_SWITCH ? PUZZLE_MSG.RECYCLE : PUZZLE_MSG.FLIP_ON);
                }
            }
            else if (_puzzle_id != -1)
            {
                LevelBuildLogic.BroadcastPuzzleMsg(_puzzle_id, PUZZLE_MSG.FLIP_ON);
            }
        }
        else if (_puzzle_id != -1) // if !depressed (reverse/no fire once)
        {
            LevelBuildLogic.BroadcastPuzzleMsg(_puzzle_id, PUZZLE_MSG.FLIP_OFF);
        }
    }

    /// <summary>
    /// Runs on the fixed physics step, so laser interval counts are in physics ticks.
    /// </summary>
    private void FixedUpdate()
    {
        if (StateFn != null)
        {
            StateFn();
        }
    }
}
