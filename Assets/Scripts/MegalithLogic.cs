/*
 * Runs a stationary enemy that scans a circle around itself, locks onto a hitbox, liftable object
 * or hurtbox in range, and strikes it with a line-shaped hitbox once a lock-on delay ends.
 * Initialize_Megalith must be called first: it reads a comma-separated key and value instruction
 * string, requests a looping hum, picks a random note weakness and enters STANDBY, or ALREADY_OFF
 * if a save code exists. FixedUpdate advances _wait_time and calls the StateFn delegate, and
 * _GoToState resets the timer and counter and assigns the delegate, so a cycle runs Standby,
 * LockOn, Firing, then back to Standby. While Gale is inside the weakness range, the eye reddens,
 * the hum grows louder and matching notes from GetLastSpheralisNote count as hits. A seventh hit
 * enters DEACTIVATE, which writes the save code, passes the defeated GIS command along and fades
 * everything out.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MegalithLogic : MonoBehaviour
{

    /// <summary>
    /// Shaken as a whole on each accepted note hit and during deactivation.
    /// </summary>
    public Transform graphic_parent;
    public SpriteRenderer base_sprite;
    public SpriteRenderer eye_sprite;
    /// <summary>
    /// Only its color is set in this class; the beam's rotation and length go to its parent
    /// transform, which is cached in Awake.
    /// </summary>
    public SpriteRenderer laser_sprite;
    /// <summary>
    /// Rotated toward Gale or the target, tinted by Gale's distance, and scaled in
    /// Initialize_Megalith to match the sight range.
    /// </summary>
    public SpriteRenderer sight_sprite;
    /// <summary>
    /// Shows the current note weakness; it is hidden for invincible megaliths.
    /// </summary>
    public SpriteRenderer music_sprite;

    Transform _transform;

    /// <summary>
    /// Set by _ScanForTarget and read on every lock and fire step; the offset is nonzero only for
    /// hitbox targets, where it holds that hitbox collider's x offset so the strike line lines up
    /// with it.
    /// </summary>
    Transform _target_transform;
    float _target_offset_x;

    Transform _laser_transform;
    Transform _sight_transform;

    enum STATE
    {
        STANDBY,
        LOCK_SLOW,
        FIRE_SLOW,
        LOCK_QUICK,
        FIRE_QUICK,
        DEACTIVATE,
        ALREADY_OFF
    }
    /// <summary>
    /// The per-step behavior that FixedUpdate runs; null leaves the megalith inert, and other
    /// methods compare it with state methods to tell which state is active.
    /// </summary>
    Action StateFn;

    LoopingAudioLogic _my_looping_audio;

    /// <summary>
    /// Seconds since the last _GoToState call; states set it negative so that it counts up, and a
    /// check for a value above zero means the delay has passed.
    /// </summary>
    float _wait_time;
    /// <summary>
    /// Fixed steps spent in the firing state, used to stagger particles.
    /// </summary>
    int _misc_count;

    string _object_code;
    string _defeated_GIS;

    /// <summary>
    /// Sight is the scan radius; weakness is how near Gale must be for the eye, hum and note
    /// checks; escape is how far a target may get during lock-on before the shot is dropped.
    /// </summary>
    float _sight_range;
    float _weakness_range;
    float _escape_range;

    bool _is_quick_fire;

    /// <summary>
    /// One of the five characters in "URNLD"; a spheralis note equal to it counts as a hit.
    /// </summary>
    char _song_note_weakness;
    int _hits_accrued;
    bool _invincible;
    bool _yes_diamond;

    void Awake()
    {
        _transform = transform;

        // Beam rotation and length are applied to the laser sprite's parent, not to the sprite
        // itself.
        _laser_transform = laser_sprite.transform.parent;
        _sight_transform = sight_sprite.transform;
    }

    /// <summary>
    /// StateFn stays null until the _GoToState call at the end, and the hum object that
    /// _TurnEyeRedForGale uses is requested here, so this must run before any state does.
    /// </summary>
    public void Initialize_Megalith(string object_code, string defeated_GIS, string instruction)
    {
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;

        // The hum follows this transform; _TurnEyeRedForGale plays it, stops it and sets its
        // volume.
        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow(_transform);
        _my_looping_audio.SetUp(false, 0, "megalith_hum", true, 1.0f, 0.5f, 1.0f, 40f, true);

        laser_sprite.color = Color.clear;

        // Set default vals
        _sight_range = 5f;
        // Defaults are sight 5, weakness 10 and escape 0; an escape of 0 is replaced below by 2.5
        // times the sight range.
        _weakness_range = _sight_range * 2f;
        _escape_range = 0f;

        float angle_deg = 0f;
        _invincible = false;
        _yes_diamond = true;
        bool hurt_range_declared = false;
        // The saved "m_" code is checked after any "oc" key is read, so a renamed object code
        // is used both for the check and for what is written on deactivation.
        bool already_off_downreaded = false;
        // A null instruction keeps every default.
        if (instruction != null)
        {
            // Keys come in pairs with the value after them. For example,
            // "sight,4,invincible,angle,0": at i=0 sight reads 4; at i=2 invincible has no value,
            // so i-- makes the next step land on i=3, which reads angle 0 and gives angle_deg 90.
            string[] instructions_arr = instruction.Split(',');
            for (int i = 0; i < instructions_arr.Length; i++, i++)
            {
                // Sight also resets weakness to twice the new sight, so a hurt_range key has to
                // come after sight for its value to be kept.
                if (instructions_arr[i] == "sight")
                {
                    _sight_range = float.Parse(instructions_arr[i + 1]);
                    _weakness_range = _sight_range * 2f;
                }
                else if (instructions_arr[i] == "angle")
                {
                    // The angle key adds 90 degrees to its value; without the key, angle_deg stays
                    // 0 with no offset.
                    angle_deg = float.Parse(instructions_arr[i + 1]) + 90f;
                }
                else if (instructions_arr[i] == "escape")
                {
                    _escape_range = float.Parse(instructions_arr[i + 1]);
                }
                else if (instructions_arr[i] == "invincible")
                {
                    _invincible = true;
                    // Flag keys carry no value, so stepping back one keeps later pairs aligned.
                    i--;
                }
                else if (instructions_arr[i] == "hurt_range")
                {
                    _weakness_range = float.Parse(instructions_arr[i + 1]);
                    hurt_range_declared = true;
                }
                else if (instructions_arr[i] == "oc")
                {
                    _object_code = instructions_arr[i + 1];
                }
                else if (instructions_arr[i] == "no_diamond")
                {
                    _yes_diamond = false;
                    i--;
                }
                else if (instructions_arr[i] == "already_deactivated")
                {
                    already_off_downreaded = true;
                    i--;
                }
            }
        }
        // Either the already_deactivated flag or a save entry of "m_" plus the object code starts
        // the megalith switched off.
        already_off_downreaded = already_off_downreaded || PT2.save_file.OC_Exists("m_" + _object_code);
        if (_escape_range == 0f)
        {
            // For example, sight 5 with no escape key gives an escape range of 12.5.
            _escape_range = 2.5f * _sight_range;
        }

        // Weakness range cannot be less than 10
        if (!hurt_range_declared)
        {
            // For example, sight 4 gives weakness 8, which is raised to 10; an explicit hurt_range
            // is kept even when it is below 10.
            if (_weakness_range < 10f)
            {
                _weakness_range = 10f;
            }
        }

        // Use instructions to properly set rotation
        base_sprite.transform.localEulerAngles = new Vector3(0f, 0f, angle_deg);

        eye_sprite.transform.localEulerAngles = new Vector3(0f, 0f, angle_deg);

        // Remaining core info is pseudoconstant.
        eye_sprite.color = Color.white;
        base_sprite.color = Color.white;
        // Invincible megaliths draw the base above the eye, use another base sprite and hide the
        // note, since _TurnEyeRedForGale skips note checks for them.
        if (_invincible)
        {
            base_sprite.sortingOrder = 39;
            eye_sprite.sortingOrder = 38;
            base_sprite.sprite = PT2.sprite_lib.puzzle_sprites[62];

            music_sprite.color = Color.clear;
        }
        else
        {
            base_sprite.sortingOrder = 38;
            eye_sprite.sortingOrder = 39;
            base_sprite.sprite = PT2.sprite_lib.puzzle_sprites[61];

            music_sprite.color = Color.white;
        }

        // Diagonal of the sight range's bounding box.
        float tween_scale = Mathf.Sqrt(2f * _sight_range * _sight_range) + 0.25f;
        // For example, sight 5 gives sqrt(50) + 0.25, about 7.32.
        _sight_transform.localScale = new Vector3(tween_scale, tween_scale, 1f);

        _hits_accrued = 0;
        _SetSongNoteWeakness(' '); // Assign random song note
        // STANDBY keeps the sprite colors set above; ALREADY_OFF grays them and leaves StateFn
        // null.
        _GoToState(already_off_downreaded ? STATE.ALREADY_OFF : STATE.STANDBY);
    }

    /// <summary>
    /// Every state change passes through here; the timer and step counter are reset before the case
    /// runs, so a case that needs a delay sets _wait_time negative after that reset.
    /// </summary>
    void _GoToState(STATE new_state)
    {
        _wait_time = 0f;
        _misc_count = 0;

        switch (new_state)
        {
            case STATE.STANDBY:
                laser_sprite.color = Color.clear;
                StateFn = _STATE_Standby;
                break;
            case STATE.LOCK_SLOW:
                // Aims the beam before StateFn changes, so this first call still sees the previous
                // state and uses the unflickered width.
                _KeepLaserOnTarget();
                _is_quick_fire = false;

                PT2.juicer.J_ShakeZero(eye_sprite.transform, 0.75f, 0.03125f);
                PT2.sound_g.PlayUncommonSfx("megalith_prefire", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1.0f, 0.1f));
                PT2.juicer.J_ColorLerp(eye_sprite, false, Color.red, Color.white, 0.5f, 0f);

                // The slow lock lasts 0.75 seconds and the quick lock 0.2 seconds; each ends when
                // _wait_time passes zero.
                _wait_time = -0.75f;
                StateFn = _STATE_LockOn;
                break;
            case STATE.LOCK_QUICK:
                _KeepLaserOnTarget();
                _is_quick_fire = true;

                PT2.juicer.J_ShakeZero(eye_sprite.transform, 0.3f, 0.03125f);
                PT2.sound_g.PlayUncommonSfx("megalith_prefire", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1.3f, 0.1f));
                PT2.juicer.J_ColorLerp(eye_sprite, false, Color.red, Color.white, 0.2f, 0f);

                _wait_time = -0.2f;
                StateFn = _STATE_LockOn;
                break;
            case STATE.FIRE_SLOW:
                // The hitbox is sent once, on entry; _STATE_Firing only animates and returns to
                // standby after 0.51 or 0.27 seconds, just longer than the matching rainbow flash.
                _StrikeTargetLine();

                PT2.juicer.J_RainbowFlash(laser_sprite, 0.49f);
                PT2.juicer.J_RainbowFlash(eye_sprite, 0.49f);

                _wait_time = -0.51f;
                StateFn = _STATE_Firing;
                break;
            case STATE.FIRE_QUICK:
                _StrikeTargetLine();

                PT2.juicer.J_RainbowFlash(laser_sprite, 0.25f);
                PT2.juicer.J_RainbowFlash(eye_sprite, 0.25f);

                _wait_time = -0.27f;
                StateFn = _STATE_Firing;
                break;
            case STATE.DEACTIVATE:
                // Writes the "m_" code that Initialize_Megalith checks, so a later load starts
                // this megalith in ALREADY_OFF.
                PT2.save_file.OC_WriteAndDoGisCmd("m_" + _object_code, _defeated_GIS, _transform.position);

                PT2.sound_g.PlayUncommonSfx("megalith_death", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1.0f, 0.1f));

                PT2.juicer.J_ShakeZero(graphic_parent, 2f, 0.03125f);
                PT2.juicer.J_ColorLerp(eye_sprite, false, Color.white, Color.gray, 2f, 0f);
                PT2.juicer.J_ColorLerp(base_sprite, false, Color.white, Color.gray, 2f, 0f);
                PT2.juicer.J_ColorLerp(music_sprite, false, Color.white, Color.clear, 2f, 0f);

                // Tweens the sight sprite from three times its current scale back down to that
                // scale.
                PT2.juicer.J_ScaleTween(sight_sprite.transform, 3f * sight_sprite.transform.localScale, sight_sprite.transform.localScale, 2f);

                PT2.juicer.J_BlinkFlash(sight_sprite, false, 0.5f);
                PT2.juicer.J_ColorLerp(sight_sprite, false, new Color(1f, 1f, 1f, 0.5f), Color.clear, 1f, 0f);

                // Fades the hum out; the object is released two seconds later in
                // _STATE_Deactivate.
                _my_looping_audio.AdjustVolumeGradually(0f, 0.01f);

                PT2.juicer.J_LingeringParticles(_transform.position, 3f, 0.5f, 5f);

                StateFn = _STATE_Deactivate;
                break;
            case STATE.ALREADY_OFF:
                eye_sprite.color = Color.gray;
                base_sprite.color = Color.gray;
                music_sprite.color = Color.clear;
                sight_sprite.color = Color.clear;
                // With no state running, there is no scan, eye update or note check.
                StateFn = null;
                break;
        }
    }

    void _STATE_Standby()
    {
        // The eye and note checks run every step, including during the buffer after a shot.
        _TurnEyeRedForGale();
        _OrientDangerDiamond();

        // Short buffer at the beginning to prevent chasing a target that has just been destroyed.
        if (_wait_time < 0f)
        {
            return;
        }

        _ScanForTarget();
    }

    void _STATE_LockOn()
    {
        // If target is gone, go back to standby.
        if (!_target_transform.gameObject.activeInHierarchy)
        {
            _GoToState(STATE.STANDBY);
            return;
        }

        _OrientDangerDiamond();
        _KeepLaserOnTarget();

        // For example, a slow lock starts at -0.75, so alpha rises from 0 to 1; at -0.375 it is
        // 0.5 and the beam lerps at 0.25. A quick lock starts at -0.2, which gives about 0.73 at
        // once.
        float highlight_alpha = (0.75f + _wait_time) / 0.75f; // Brightens to white as lock_on nears.
        if (_yes_diamond)
        {
            laser_sprite.color = Color.Lerp(Color.clear, Color.white, 0.5f * highlight_alpha);
        }
        
        // Lock-on period is nearly exhausted.
        if (_wait_time > 0f)
        {
            // Returns to standby if target has escaped.
            if (Vector2.Distance(_target_transform.position, _transform.position) > _escape_range)
            {
                _GoToState(STATE.STANDBY);
            }
            // Fires if target is still within lock-range
            else
            {
                _GoToState(_is_quick_fire ? STATE.FIRE_QUICK : STATE.FIRE_SLOW);
            }
        }
    }

    void _STATE_Firing()
    {
        _misc_count++;

        // Particle fun
        if (_misc_count % 10 == 5)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _target_transform.position, 1, Vector2.zero, DIRECTION.RIGHT);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, _target_transform.position, 0, Vector2.one, DIRECTION.UP, GL.red_color);
        }
        else if (_misc_count % 10 == 0)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, _target_transform.position, 0, Vector2.one, DIRECTION.UP, GL.red_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _target_transform.position, 1, Vector2.zero, DIRECTION.UP, "a863db");
        }

        _OrientDangerDiamond();
        _KeepLaserOnTarget();

        if (_wait_time > 0f)
        {
            Vector2 small_scale = new Vector2(0.25f, 0.25f);
            // Eight trail points run from the target (i=0) to seven eighths of the way back to the
            // megalith.
            for (int i = 0; i < 8; i++)
            {
                Vector3 pos = Vector3.Lerp(_target_transform.position, _transform.position, i / 8f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, pos, 0, small_scale, DIRECTION.UP, "a863db");
            }

            PT2.juicer.J_LingeringSmoke(_target_transform.position, 0.5f, 1.5f, 10f);
            // _GoToState resets _wait_time to zero, so the negative buffer values below must be
            // set after this call; standby then waits 0.1 seconds, or a full second after a slow
            // shot at Gale's hurtbox.
            _GoToState(STATE.STANDBY);

            // Give some extra wiggle room if chasing Gale, so that insta-deactivation doesn't occur.
            _wait_time = -0.1f;
            if (!_is_quick_fire && _target_transform.gameObject == PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.HURTBOX_GAME_OBJ))
            {
                _wait_time = -1f;
            }
        }
    }

    void _STATE_Deactivate()
    {
        // The timer starts at 0 on entering DEACTIVATE, so the hum object is released two seconds
        // in, when the 2-second tweens finish.
        if (_wait_time > 2f)
        {
            _my_looping_audio.Release();
            _my_looping_audio = null;
            // Clearing StateFn leaves FixedUpdate with nothing further to run.
            StateFn = null;
        }
    }

    void _KeepLaserOnTarget()
    {
        // Rotate laser
        float angle = GL.M_Vector2ToAngle(_target_transform.position - _transform.position);
        _laser_transform.localEulerAngles = new Vector3(0f, 0f, angle);

        // Flicker the beam while firing.
        float beam_flickering = 0.5f;
        if (StateFn == _STATE_Firing)
        {
            // While firing, the beam width is a random 0.05 to 0.95 on each step; in other states
            // it stays at 0.5.
            beam_flickering = 0.05f + 0.9f * UnityEngine.Random.value;
        }

        // Account for some of bounding box overestimation.
        float beam_dist = Vector2.Distance(_target_transform.position, _transform.position);
        // For example, a target 2 units away gives an x scale of 3.
        _laser_transform.localScale = new Vector3(beam_dist / 0.6666667f, beam_flickering, 1f);
    }

    /// <summary>
    /// Sends a small square hitbox at the target's position rather than a line along the beam.
    /// </summary>
    void _StrikeTarget_DEPREC()
    {
        PT2.sound_g.PlayUncommonSfx("megalith_beam", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1.0f, 0.1f));

        Hitbox.AttackStat attack_stats = DB.AT_map["megalith_beam"];
        attack_stats.knock_back_angle = GL.M_Vector2ToAngle(_target_transform.position - _transform.position);

        PT2.item_gen.BorrowHitbox(0.1f, false, _target_transform.position, 0.5f * Vector2.one, attack_stats, _transform);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _target_transform.position, 1, Vector2.zero, DIRECTION.UP, "a863db");
    }

    void _StrikeTargetLine()
    {
        PT2.sound_g.PlayUncommonSfx("megalith_beam", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1.0f, 0.1f));

        // Set geometry to line-formation
        Vector3 target_pos = new Vector3(_target_transform.position.x + (_target_transform.localScale.x > 0f ? _target_offset_x : -_target_offset_x), _target_transform.position.y, 0f);
        // For example, with the megalith at (0,0), the target at (4,0) and no offset, the center
        // is (2.1,0) and the length is 4.75, so the line spans about -0.28 to 4.48 and reaches a
        // little past the target.
        Vector3 hitbox_pos = Vector3.Lerp(_transform.position, target_pos, 0.525f);
        float hitbox_dist = Vector2.Distance(_transform.position, target_pos) + 0.75f; // Buffering keeps it within target's sprite.

        Hitbox.AttackStat attack_stats = DB.AT_map["megalith_beam"];
        // Knock-back points along the beam, from the megalith toward the target.
        attack_stats.knock_back_angle = GL.M_Vector2ToAngle(target_pos - _transform.position);
        
        // Orient and send an immortal line of slightly wider than Juni-width.
        PT2.item_gen.BorrowHitbox(0.1f, true, hitbox_pos, new Vector2(hitbox_dist, 0.25f), attack_stats, _transform, Hitbox.TEAM_ORIENTATION.NEUTRAL, attack_stats.knock_back_angle);
    }

    // Filters nearby colliders and locks onto a target.
    void _ScanForTarget()
    {
        // One query covers the hurtbox, hitbox and liftable layers; the loop then sorts the
        // results by layer.
        Collider2D[] collider_arr = Physics2D.OverlapCircleAll(_transform.position, _sight_range, GL.mask_HURTBOX | GL.mask_HITBOX | GL.mask_LIFTABLE);

        // If length is 0, no other detected collider was a hurtbox, so return early.
        if (collider_arr.Length == 0)
        {
            return;
        }

        // Default target to null. Current cap is 1 target.
        _target_transform = null;
        _target_offset_x = 0f;

        // Once a liftable is seen, later hurtboxes can't take the target, though a later liftable
        // still replaces an earlier one and overwrites any hurtbox chosen before it.
        bool liftable_found = false;
        bool target_found = false;
        for (int i = 0; i < collider_arr.Length; i++)
        {
            Collider2D collider = collider_arr[i];
            // Any accepted hitbox takes priority: it starts the quick lock at once and ends the
            // scan.
            if (collider.gameObject.layer == GL.num_layer_HITBOX)
            {
                // Do not retaliate against magic palm (meteosphere ascend)
                Hitbox.AttackStat attack_stats = collider.GetComponent<Hitbox>().attack_stats;
                // These returns end the whole scan, so no target is taken on this step even if
                // other colliders are in range.
                if (attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.PHYSICAL))
                {
                    return;
                }
                if (attack_stats.atk_immune_tag == "gale_rocket")
                {
                    return;
                }
                _target_transform = collider.transform;
                _target_offset_x = collider.GetComponent<Hitbox>()._bc.offset.x; // Line center is wrong otherwise.

                _GoToState(STATE.LOCK_QUICK);
                return;
            }
            else if (collider.gameObject.layer == GL.num_layer_LIFTABLE)
            {
                _target_transform = collider.transform;
                liftable_found = true;
                target_found = true;
            }
            else if (!liftable_found && collider.tag != "dont_shoot")
            {
                target_found = true;
                // A friendly hurtbox is skipped only when a target is already set; a friendly one
                // met first is kept unless a later non-friendly one replaces it.
                if (_target_transform != null && collider.GetComponent<Hurtbox>().team_orientation == Hitbox.TEAM_ORIENTATION.FRIENDLY)
                {
                    continue;
                }

                _target_transform = collider.transform;
            }
        }

        // With no target found, _target_transform stays null and the state stays standby.
        if (target_found)
        {
            // Flash the danger diamond when a target is acquired.
            if (_yes_diamond)
            {
                PT2.juicer.J_BCFlashAdvanced(sight_sprite, false, Color.clear, new Color(1f, 1f, 1f, 0.10f), 0.2f, 2);
            }
            _GoToState(STATE.LOCK_SLOW);
        }
    }

    void _OrientDangerDiamond()
    {
        float angle_target;
        // Aims at the locked target while locking or firing, and at Gale otherwise.
        if (StateFn == _STATE_LockOn || StateFn == _STATE_Firing)
        {
            angle_target = GL.M_Vector2ToAngle(_target_transform.position - _transform.position);
        }
        else
        {
            angle_target = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _transform.position);
        }
        float slow_angle_target = angle_target + 45f;
        // Moves a fifth of the remaining angle each step; LerpAngle takes the shorter way around
        // 360, and 45 degrees are added to the aim angle.
        _sight_transform.localEulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(_sight_transform.localEulerAngles.z, slow_angle_target, 0.2f));
    }

    // Turn menacing if gale is within its range so the player can prepare.
    void _TurnEyeRedForGale()
    {
        float gale_dist = Vector2.Distance(PT2.gale_script.GetTransform().position, _transform.position);
        if (gale_dist < _weakness_range)
        {
            // Intensify red color and danger music based on distance.
            float eye_color_alpha = 1f - (gale_dist - _sight_range) / _sight_range;
            eye_sprite.color = Color.Lerp(Color.white, Color.red, eye_color_alpha);

            // Shift background from clear to gray as gale nears.
            float sight_alpha = 1f - (gale_dist - _sight_range) / (_weakness_range - _sight_range);
            sight_sprite.color = Color.Lerp(Color.clear, Color.black, 0.2f * sight_alpha);

            // Begin the hum if it isn't playing yet.
            if (!_my_looping_audio._audio_src.isPlaying)
            {
                _my_looping_audio.Play();
            }
            // Attenuate the hum.
            _my_looping_audio._audio_src.volume = eye_color_alpha * 0.65f; // Keeps track with the eye color.
            

            // Only vulnerable megaliths show the note and take hits, and only while Gale is inside
            // the weakness range.
            if (!_invincible)
            {
                // Fade in the note weakness.
                music_sprite.color = Color.Lerp(music_sprite.color, Color.white, 0.05f);

                _CheckForAttacksUponSelf(); 
            }
        }
        else
        {
            if (!_invincible)
            {
                music_sprite.color = Color.Lerp(music_sprite.color, Color.clear, 0.1f);
            }
            sight_sprite.color = Color.clear;
            eye_sprite.color = Color.white;

            if (_my_looping_audio._audio_src.isPlaying)
            {
                _my_looping_audio.Stop(); // Maintains loop point
            }
        }
    }

    // Picks a random note weakness other than exclude_note.
    void _SetSongNoteWeakness(char exclude_note)
    {
        // The five notes map to indices 0 to 4; the space passed at setup gives -1, which excludes
        // nothing.
        int exclude_index = "URNLD".IndexOf(exclude_note);

        // Randomize vulnerability from 5 notes
        int randvuln = UnityEngine.Random.Range(0, 5);
        // A roll equal to the excluded index moves on to the next note, wrapping 4 to 0; for
        // example, excluding N (index 2) turns a roll of 2 into 3.
        if (randvuln == exclude_index)
        {
            randvuln++;
            if (randvuln > 4)
            {
                randvuln = 0;
            }
        }

        // hud_sprites 61 to 65 are used in the same order as "URNLD".
        music_sprite.sprite = PT2.sprite_lib.hud_sprites[61 + randvuln];
        _song_note_weakness = "URNLD"[randvuln];
    }

    /// <summary>
    /// Runs every fixed step while Gale is in range; each hit rerolls to a different note, so one
    /// lingering note can't count on consecutive steps.
    /// </summary>
    void _CheckForAttacksUponSelf()
    {
        // Exit if no match.
        if (PT2.gale_script.GetLastSpheralisNote(0.1f) != _song_note_weakness)
        {
            return;
        }
        _hits_accrued++;

        // Deactivate after enough hits.
        if (_hits_accrued > 6)
        {
            _GoToState(STATE.DEACTIVATE);
            return;
        }

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, GL.cyan_color);
        PT2.sound_g.PlayUncommonSfx("megalith_dmg", _transform.position, 1f, 0.5f, 1.3f - 0.1f * _hits_accrued);
        PT2.juicer.J_ShakeZero(graphic_parent, 0.25f, 0.03125f);
        PT2.juicer.J_RotateTween(music_sprite.transform, 360f, Vector3.zero, 0.25f, LeanTweenType.easeOutCirc);
        PT2.juicer.J_ColorLerp(music_sprite, false, Color.clear, Color.white, 0.25f, 0f);
        PT2.juicer.J_ColorLerp(eye_sprite, false, Color.cyan, Color.white, 0.25f, 0f);

        _SetSongNoteWeakness(_song_note_weakness);
    }

    void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step, so every timer advances by
        // the physics interval.
        _wait_time += Time.deltaTime;

        if (StateFn != null)
        {
            StateFn();
        }
    }
}
