/*
 * Runs a wall-mounted turret in two variants that share one MonoBehaviour. The bulky variant scans
 * with a laser, locks on to the player or an enemy, and fires six-shot bursts. The easy variant
 * rises, tracks the player and fires one shot per 200-tick cycle. Each variant has an initializer
 * that sets facing, sprites and HP and then enters a state through its own GoToState method. That
 * method resets _wait_time and _misc_count and points StateFn at a per-tick handler, which
 * FixedUpdate calls. LeanTween value callbacks animate raising, lowering and gun sweeps, and
 * ReceiveAttackResult picks the variant's damage logic by hurtbox.defense.
 */
using UnityEngine;

/// <summary>
/// The public entry points are the two initializers, Activate, MotherSaysDeactivate and
/// ReceiveAttackResult; everything else is driven by FixedUpdate and tween callbacks.
/// </summary>
public class TurretGunLogic : MonoBehaviour, IOwnHurtbox, IPuzzleElement
{
    private Transform _transform;
    /// <summary>
    /// The bulky variant fills this from the collider its scan ray hits, and the easy variant sets
    /// it to gale_script's transform. LockedOn, Firing, _ShootBullet and GunDown dereference it
    /// without a null check.
    /// </summary>
    private Transform _target;

    public Transform graphic_parent;
    public SpriteRenderer base_sprite;
    public SpriteRenderer gun_sprite;
    public SpriteRenderer laser_sprite;
    /// <summary>
    /// The beam's length is shown by setting this transform's local y scale to the measured
    /// distance on each scan or tracking tick.
    /// </summary>
    Transform _laser_transform;
    Animator _gun_anim;

    /// <summary>
    /// Holds the current per-tick handler and stays null until an initializer runs. Other methods
    /// compare it against handler method groups to learn the current state.
    /// </summary>
    System.Action StateFn;
    public Hurtbox hurtbox;

    /// <summary>
    /// Sets the maximum distance of the patrol scan ray, and the beam's scale when that ray hits
    /// nothing.
    /// </summary>
    const float _LASER_LENGTH = 22f;
    /// <summary>
    /// Sets the bulky variant's starting HP; the easy variant starts at 28.
    /// </summary>
    const int _START_HP = 100;
    int _hp;
    /// <summary>
    /// General tick counter, zeroed on every state change. Depending on the state it throttles
    /// polling, counts lock-on progress, steps the firing timeline, or holds the easy variant's
    /// firing-cycle phase.
    /// </summary>
    int _misc_count;
    /// <summary>
    /// Counts consecutive LOCK_ON ticks in which something other than the target blocks the line;
    /// above 50 the lock is dropped.
    /// </summary>
    int _off_target_counter;
    /// <summary>
    /// Seconds since the last state change, added in FixedUpdate. DOCK starts it at -4 so the await
    /// handler stays idle for about four seconds after docking.
    /// </summary>
    float _wait_time;

    /// <summary>
    /// Gun angle relative to the body, written by the sweep tween and copied onto the gun sprite on
    /// each PATROL_SWEEP tick.
    /// </summary>
    float _ideal_gun_angle;
    /// <summary>
    /// The sweep limits are body-relative degrees, 70 to 110 by default.
    /// </summary>
    float _scan_low_range;
    float _scan_high_range;
    /// <summary>
    /// Decides which limit the next sweep heads for; it flips each time a sweep tween completes.
    /// </summary>
    bool _scan_is_climbing;
    float _tween_angle_start;
    float _tween_angle_end;

    /// <summary>
    /// Set from the facing direction: DOWN 0, LEFT 270, RIGHT 90, anything else 180. It is added to
    /// local gun angles to get world angles, and subtracted from world target angles to get local
    /// ones.
    /// </summary>
    float _bodys_rotation;

    /// <summary>
    /// Holds the battery puzzle id, or -1 when the turret has no battery and runs on its own.
    /// </summary>
    int _battery_puzzle_id;
    /// <summary>
    /// Local y positions of the sprites when retracted or raised. The easy variant raises its gun
    /// to 1.5 instead of _gun_ACTIVE_POSITION.
    /// </summary>
    const float _base_INACTIVE_POSITION = -1.6f;
    const float _base_ACTIVE_POSITION = 0f;
    const float _gun_INACTIVE_POSITION = -1f;
    const float _gun_ACTIVE_POSITION = 1f;
    /// <summary>
    /// Counts sweeps that end at the low limit with no player or enemy within radius 10; more than
    /// five in a row docks a battery-less turret.
    /// </summary>
    int _peaceful_iterations;
    /// <summary>
    /// Makes the sound or shake in a raise or lower tween fire only once; it is reset whenever such
    /// a tween starts.
    /// </summary>
    bool _played_FX = false;

    /// <summary>
    /// The patrol beam is half-transparent red; LOCK_ON switches it to opaque red.
    /// </summary>
    static Color _patrol_laser_color = new Color(1, 0, 0, 0.5f);


    /// <summary>
    /// Both values are passed to save_file.OC_WriteAndDoGisCmd when an easy turret is destroyed.
    /// </summary>
    string _object_code;
    string _defeated_GIS;

    /// <summary>
    /// These record the sprites' heights at the moment a raise or lower tween starts, so the Lerp
    /// begins from wherever the sprite currently is.
    /// </summary>
    float _gun_START_POSITION;
    float _base_START_POSITION;
    /// <summary>
    /// The static counter advances on each easy-turret initialization and cycles 1, 2, 3, 0. Each
    /// turret copies its value into _shoot_sync, which shifts its firing phase by 5 ticks per step.
    /// </summary>
    int _shoot_sync;
    static int _shooter_offset = 0;

    /// <summary>
    /// The bulky variant's states. DOCK and FORCE_DOCK have no handler of their own: they start the
    /// lowering tween and then reuse the await and need-power handlers.
    /// </summary>
    enum STATE
    {
        AWAIT_TRESPASSER, DEPLOY, PATROL_IDLE, PATROL_SWEEP, WILD_SWEEP, LOCK_ON, FIRING, DOCK, FORCE_DOCK, NEED_POWER, DISABLED
    }

    /// <summary>
    /// Caches components that both initializers use, so Awake must have run before either
    /// initializer is called.
    /// </summary>
    private void Awake()
    {
        _transform = this.transform;
        _gun_anim = gun_sprite.GetComponent<Animator>();
        _laser_transform = laser_sprite.transform;
    }
    /// <summary>
    /// Configures the bulky variant. instruction is "low,high" in world degrees. initial_behavior
    /// is either null or "battery,id"; the battery form registers this turret as a puzzle element
    /// and starts it unpowered, and any other behavior throws.
    /// </summary>
    public void Initialize_Turret(DIRECTION dir, string object_code, string defeated_GIS, string instruction, string initial_behavior)
    {
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        _target = null;
        if (dir == DIRECTION.DOWN)
        {
            _bodys_rotation = 0f;
        }
        else if (dir == DIRECTION.LEFT)
        {
            _bodys_rotation = 270f;
        }
        else if (dir == DIRECTION.RIGHT)
        {
            _bodys_rotation = 90f;
        }
        else
        {
            _bodys_rotation = 180f;
        }
        _transform.localEulerAngles = new Vector3(0, 0, _bodys_rotation);

        if (instruction == null)
        {
            _scan_low_range = 70f;
            _scan_high_range = 110f;
        }
        else
        {
            string[] str_array = instruction.Split(',');
            // Converts world limits to body-relative ones. For example, facing LEFT (270) with
            // "300,360" gives a range of 30 to 90.
            _scan_low_range = float.Parse(str_array[0]) - _bodys_rotation;
            _scan_high_range = float.Parse(str_array[1]) - _bodys_rotation;
        }

        if (initial_behavior != null)
        {
            string[] str_array = initial_behavior.Split(',');
            if (str_array[0] == "battery")
            {
                _battery_puzzle_id = int.Parse(str_array[1]);
                LevelBuildLogic._AddPuzzleElement(this, _battery_puzzle_id);
            }
            else
            {
                throw new System.Exception("The only 'battery' behavior for the turret");
            }
        }
        else
        {
            _battery_puzzle_id = -1;
        }

        // The collider is sized for the raised gun but stays off until DEPLOY activates the
        // hurtbox.
        hurtbox.SetColliderSize(new Vector2(1.5f, 1.75f), new Vector2(0, 1.53f));
        base_sprite.sprite = PT2.sprite_lib.p1_tiles[63];
        base_sprite.transform.localPosition = new Vector3(0f, _base_INACTIVE_POSITION, 0f);
        gun_sprite.transform.localPosition = new Vector3(0f, _gun_INACTIVE_POSITION, 0f);
        _gun_anim.SetInteger(GL.anim, (int)GL.GUN_ANIM_TYPE.P1_BULKY_TURRET);
        gun_sprite.color = Color.white;
        _scan_is_climbing = true;
        _laser_transform.localScale = Vector3.one;
        _laser_transform.localPosition = Vector3.zero;
        // The gun starts at the low limit with _scan_is_climbing true, so the first sweep heads
        // toward the high limit.
        _ideal_gun_angle = _scan_low_range;
        gun_sprite.transform.localEulerAngles = new Vector3(0, 0, _ideal_gun_angle);
        // Defense 5 marks this as the bulky variant; ReceiveAttackResult treats any value other
        // than 2 as bulky.
        hurtbox.defense = 5;
        _hp = _START_HP;

        if (_battery_puzzle_id != -1)
        {
            _GoToState(STATE.NEED_POWER);
        }
        else
        {
            _GoToState(STATE.AWAIT_TRESPASSER);
        }
    }
    /// <summary>
    /// Cancelling every tween on the object first stops a running sweep, so its completion callback
    /// cannot restart sweeping after the state has changed. It also stops a half-finished raise or
    /// lower tween. The new state's own tweens are started after this cancel.
    /// </summary>
    void _GoToState(STATE new_state)
    {
        _wait_time = 0;
        _misc_count = 0;
        LeanTween.cancel(this.gameObject);
        switch (new_state)
        {
            case STATE.NEED_POWER:
                hurtbox.Activate(false);

                StateFn = _STATE_NeedPower;
                break;
            case STATE.AWAIT_TRESPASSER:
                hurtbox.Activate(false);

                StateFn = _STATE_AwaitTrespasser;
                break;
            case STATE.DEPLOY:
                hurtbox.Activate(true);

                // Deploys the hurtbox before the raise animation finishes, so the turret can be
                // hit while it is rising.
                _AnimateTurretDeployment(0);
                StateFn = _STATE_Deploy;
                break;
            case STATE.DOCK:
                hurtbox.Activate(false);

                _peaceful_iterations = 0;
                // DOCK lowers the turret and hands control to the await handler. The negative
                // _wait_time holds off proximity checks until four seconds have passed.
                _AnimateTurretDeployment(1);
                _wait_time = -4f;
                StateFn = _STATE_AwaitTrespasser;
                break;
            case STATE.FORCE_DOCK:
                hurtbox.Activate(false);

                _AnimateTurretDeployment(1);
                // The need-power handler does nothing, so after a forced dock only Activate with
                // FLIP_ON brings the turret back.
                StateFn = _STATE_NeedPower;
                break;
            case STATE.PATROL_IDLE:
                laser_sprite.color = _patrol_laser_color;
                StateFn = _STATE_PatrolIdle;
                break;
            case STATE.PATROL_SWEEP:
                laser_sprite.color = _patrol_laser_color;
                // The sweep starts from the gun's actual angle, which after lock-on or a wild
                // sweep can be anywhere. The 0-to-1 tween value is mapped onto the angle by
                // _GunAngleTween, after a 0.3 s delay.
                _ideal_gun_angle = _tween_angle_start = gun_sprite.transform.localEulerAngles.z;
                _tween_angle_end = _scan_is_climbing?_scan_high_range:_scan_low_range;
                LeanTween.value(this.gameObject, _GunAngleTween, 0f, 1f, _GetRotationDuration()).
                    setOnComplete(_GunAngleTweenComplete).
                    setEase(LeanTweenType.easeInOutQuint).
                    setDelay(0.3f);
                StateFn = _STATE_PatrolSweep;
                break;
            case STATE.WILD_SWEEP:
                laser_sprite.color = _patrol_laser_color;
                StateFn = _STATE_WildSweep;
                break;
            case STATE.LOCK_ON:
                // The off-target counter is reset here, while _misc_count was already zeroed
                // above; LockedOn uses it to count clear-sight ticks.
                _off_target_counter = 0;
                PT2.sound_g.PlayUncommonSfx("security_cam_alert", _transform.position, 0.5f, 0.6f);
                laser_sprite.color = Color.red;
                StateFn = _STATE_LockedOn;
                break;
            case STATE.FIRING:
                PT2.sound_g.PlayUncommonSfx("turret_windup", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
                StateFn = _STATE_Firing;
                break;
            case STATE.DISABLED:
                hurtbox.Activate(false);
                PT2.juicer.J_BCFlashAdvanced(gun_sprite, false, Color.red, Color.white, 0.5f, 3, LeanTweenType.easeOutSine, null, true);
                PT2.juicer.J_BCFlashAdvanced(base_sprite, false, Color.red, Color.white, 0.6f, 5, LeanTweenType.easeOutSine, null, true);
                // The tweens were cancelled above, so this starts fresh and returns the beam to
                // unit scale over 0.1 s.
                LeanTween.scale(_laser_transform.gameObject, Vector3.one, 0.1f);
                StateFn = _STATE_Disabled;
                break;
        }
    }
    /// <summary>
    /// Left empty on purpose: unpowered turrets wait for Activate.
    /// </summary>
    void _STATE_NeedPower() { }
    /// <summary>
    /// Checks for a player or enemy within radius 10 only once every 10 ticks, and deploys when it
    /// finds one.
    /// </summary>
    void _STATE_AwaitTrespasser()
    {
        //if we are in a dock, stay here until the timer is up
        if (_wait_time < 0)
        {
            return;
        }

        _misc_count++;
        if (_misc_count < 10)
        {
            return;
        }
        _misc_count = 0;

        if (Physics2D.OverlapCircle(_transform.position, 10f, GL.mask_PLAYER_ENEMY))
        {
            _GoToState(STATE.DEPLOY);
        }
    }
    /// <summary>
    /// The raise tween takes at most 1 s (up to 0.5 s random delay plus 0.5 s), so after 1 s the
    /// positions are snapped to their raised values in case the tween fell short, and sweeping
    /// begins.
    /// </summary>
    void _STATE_Deploy()
    {
        if (_wait_time > 1f)
        {
            base_sprite.transform.localPosition = new Vector3(0f, _base_ACTIVE_POSITION, 0f);
            gun_sprite.transform.localPosition = new Vector3(0f, _gun_ACTIVE_POSITION, 0f);
            PT2.juicer.J_ShakeZero(graphic_parent, 0.125f, 0.03125f, LeanTweenType.easeOutSine);

            _GoToState(STATE.PATROL_SWEEP);
        }
    }
    void _STATE_PatrolSweep()
    {
        // Only the tween writes _ideal_gun_angle; this line applies it to the sprite once per tick
        // before scanning.
        gun_sprite.transform.localEulerAngles = new Vector3(0, 0, _ideal_gun_angle);
        _ScanForTargets();
    }
    /// <summary>
    /// Spins the gun faster over time, adding min(_wait_time*3, 1)*10 degrees per tick. For
    /// example, at 0.1 s it turns 3 degrees per tick and from about 0.33 s on it turns 10. After 1
    /// s it settles into PATROL_IDLE.
    /// </summary>
    void _STATE_WildSweep()
    {
        float wait_time_clamped = _wait_time>0.333f? 1 : _wait_time * 3;
        float delta_angle = wait_time_clamped * 10;
        gun_sprite.transform.localEulerAngles = new Vector3(0, 0, gun_sprite.transform.localEulerAngles.z + delta_angle);
        _ScanForTargets();
        if (_wait_time > 1f)
        {
            _GoToState(STATE.PATROL_IDLE);
        }
    }
    /// <summary>
    /// Holds the current angle and keeps scanning for one second, then resumes sweeping from that
    /// angle.
    /// </summary>
    void _STATE_PatrolIdle()
    {
        if (_wait_time > 1f)
        {
            _GoToState(STATE.PATROL_SWEEP);
            return;
        }
        _ScanForTargets();
    }
    /// <summary>
    /// Points the gun at the target every tick. Each tick with a clear line adds to _misc_count,
    /// and those ticks need not be consecutive: the 51st starts FIRING. More than 50 consecutive
    /// blocked ticks return to PATROL_IDLE. If the linecast hits nothing, the beam spans the full
    /// distance and neither counter changes.
    /// </summary>
    void _STATE_LockedOn()
    {
        // A deactivated target, such as a pooled or dead object, ends the lock at once.
        if (!_target.gameObject.activeInHierarchy)
        {
            _GoToState(STATE.PATROL_IDLE);
            return;
        }

        // The world angle to the target minus the body's rotation gives the local angle the gun
        // sprite needs.
        float new_target_angle = GL.M_Vector2ToAngle(_target.position - gun_sprite.transform.position) - _bodys_rotation;
        gun_sprite.transform.localEulerAngles = new Vector3(0, 0, new_target_angle);
        RaycastHit2D hit;
        hit = Physics2D.Linecast(gun_sprite.transform.position, _target.position, GL.mask_GROUND_LIFTABLE_PLAYER_ENEMY);
        if (hit)
        {
            _laser_transform.localScale = new Vector3(1, hit.distance, 1);
            if (hit.collider.gameObject == _target.gameObject)
            {
                _off_target_counter = 0;
                _misc_count++;
                if (_misc_count > 50)
                {
                    _GoToState(STATE.FIRING);
                }
            }
            else
            {
                _off_target_counter++;
                if (_off_target_counter > 50)
                {
                    _GoToState(STATE.PATROL_IDLE);
                }
            }
        }
        else
        {
            _laser_transform.localScale = new Vector3(1, Vector2.Distance(gun_sprite.transform.position, _target.position), 1);
        }
    }
    /// <summary>
    /// Follows a fixed tick timeline. On ticks 1 to 41 the beam is toggled on every even count, 20
    /// toggles in all, and at 42 it is hidden. Shots go off at 54, 63, 72, 81, 90 and 99,
    /// alternating smoke on and off. After 119 the beam is shown again and patrol resumes.
    /// </summary>
    void _STATE_Firing()
    {
        // The gun keeps tracking the target during the whole burst, so later shots follow it.
        float new_target_angle = GL.M_Vector2ToAngle(_target.position - gun_sprite.transform.position) - _bodys_rotation;
        gun_sprite.transform.localEulerAngles = new Vector3(0, 0, new_target_angle);
        RaycastHit2D hit = Physics2D.Linecast(gun_sprite.transform.position, _target.position, GL.mask_GROUND_LIFTABLE_PLAYER_ENEMY);
        if (hit)
        {
            _laser_transform.localScale = new Vector3(1, hit.distance, 1);
        }
        else
        {
            _laser_transform.localScale = new Vector3(1, Vector2.Distance(gun_sprite.transform.position, _target.position), 1);
        }

        _misc_count++;
        if (_misc_count < 42)
        {
            if (_misc_count % 2 == 0)
            {
                laser_sprite.enabled = !laser_sprite.enabled;
            }
        }
        else if (_misc_count == 42)
        {
            laser_sprite.enabled = false;
        }
        else if (_misc_count == 54)
        {
            _ShootBullet(true);
        }
        else if (_misc_count == 63)
        {
            _ShootBullet(false);
        }
        else if (_misc_count == 72)
        {
            _ShootBullet(true);
        }
        else if (_misc_count == 81)
        {
            _ShootBullet(false);
        }
        else if (_misc_count == 90)
        {
            _ShootBullet(true);
        }
        else if (_misc_count == 99)
        {
            _ShootBullet(false);
        }
        else if (_misc_count > 119)
        {
            laser_sprite.enabled = true;
            _GoToState(STATE.PATROL_IDLE);
        }
    }
    /// <summary>
    /// Both variants use this handler. It starts with _misc_count at 0 and increments at the end.
    /// That gives bursts at ticks 0, 10, 20, 30 and 40, the sinking animation at tick 50, and smoke
    /// every 25 ticks while under 11 seconds. Easy turrets (defense 2) use a tighter burst spread.
    /// </summary>
    void _STATE_Disabled()
    {
        //start and emit flashes and smoke
        if (_misc_count < 41 && _misc_count % 10 == 0)
        {
            if(hurtbox.defense == 2)
            {
                PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(gun_sprite.transform.position, new Vector2(0.5f, 0.5f)), Color.white,
                    1f, Random.value * 360, 0.2f, 0.1f);
            }
            else
            {
                PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(gun_sprite.transform.position, new Vector2(1f, 1f)), Color.white,
                    1f, Random.value * 360, 0.2f, 0.1f);
            }
        }
        if (_misc_count == 50)
        {
            _AnimateTurretDeployment(2);
        }


        if (_wait_time < 11f && _misc_count % 25 == 0)
        {
            _EmitSmoke();
        }
        _misc_count++;
    }
    /// <summary>
    /// Spawns one dark cloud at a random point within one unit of the turret on each axis.
    /// </summary>
    void _EmitSmoke()
    {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(
            _transform.position.x - 1f + 2f * Random.value, _transform.position.y - 1f + 2f * Random.value, 0f),
            -1, 0.5f * Vector2.one, DIRECTION.UP, GL.black_color);
    }
    /// <summary>
    /// An argument of 0 raises the turret, 1 docks it, and any other value plays the disabled sink.
    /// Start heights are captured so each tween lerps from the current height. The random delay on
    /// raising keeps turrets triggered at once from moving in lockstep.
    /// </summary>
    void _AnimateTurretDeployment(int deploy_dock_disabled)
    {
        _base_START_POSITION = base_sprite.transform.localPosition.y;
        _gun_START_POSITION = gun_sprite.transform.localPosition.y;
        _played_FX = false;

        if (deploy_dock_disabled == 0)
        {
            laser_sprite.enabled = true;
            LeanTween.value(gameObject, _TweenDeploy, 0f, 1f, 0.5f).setEase(LeanTweenType.easeOutCirc).setDelay(0.5f*Random.value);
        }
        else
        {
            PT2.sound_g.PlayUncommonSfx("turret_off", _transform.position, 1f, 0.45f, GL.M_RandomPitch(01f, 0.05f));
            PT2.juicer.J_ShakeZero(graphic_parent, 0.125f, 0.03125f, LeanTweenType.easeOutSine);
            if (deploy_dock_disabled == 1)
            {
                // Docking also returns the beam to unit scale before the body lowers.
                LeanTween.scale(_laser_transform.gameObject, Vector3.one, 0.1f);
                LeanTween.value(gameObject, _TweenDock, 0f, 1f, 0.6f).setEase(LeanTweenType.easeOutCirc).setDelay(0.4f);
            }
            else
            {
                LeanTween.value(gameObject, _TweenDisabled, 0f, 1f, 0.6f).setEase(LeanTweenType.easeOutCirc).setDelay(0.4f);
            }
        }
    }
    /// <summary>
    /// Lowers both sprites for the disabled sink. Near the end it shakes and plays the fall sound
    /// once, and an easy turret (defense 2) is then recycled back to its pool.
    /// </summary>
    void _TweenDisabled(float time_in_tween)
    {
        gun_sprite.transform.localPosition = new Vector3(0f, Mathf.Lerp(_gun_START_POSITION, _gun_INACTIVE_POSITION, time_in_tween), 0f);
        base_sprite.transform.localPosition = new Vector3(0f, Mathf.Lerp(_base_START_POSITION, _base_INACTIVE_POSITION, time_in_tween), 0f);

        // The effects are triggered by a threshold guarded by _played_FX, so they run once even if
        // several callbacks land above 0.99.
        if (time_in_tween >= 0.99f && !_played_FX)
        {
            _played_FX = true;
            PT2.juicer.J_ShakeZero(graphic_parent, 0.125f, 0.03125f, LeanTweenType.easeOutSine);
            PT2.sound_g.PlayUncommonSfx("p1_fall_rock", _transform.position, 1f, 0.45f, GL.M_RandomPitch(01f, 0.1f));
            if(hurtbox.defense == 2)
            {
                gameObject.Recycle();
            }
        }
    }
    /// <summary>
    /// Same lowering as the disabled sink but without sound or recycling; the shake marks the
    /// landing.
    /// </summary>
    void _TweenDock(float time_in_tween)
    {
        gun_sprite.transform.localPosition = new Vector3(0f, Mathf.Lerp(_gun_START_POSITION, _gun_INACTIVE_POSITION, time_in_tween), 0f);
        base_sprite.transform.localPosition = new Vector3(0f, Mathf.Lerp(_base_START_POSITION, _base_INACTIVE_POSITION, time_in_tween), 0f);

        if (time_in_tween >= 0.98f && !_played_FX)
        {
            _played_FX = true;
            PT2.juicer.J_ShakeZero(graphic_parent, 0.125f, 0.03125f, LeanTweenType.easeOutSine);
        }
    }
    void _TweenDeploy(float time_in_tween)
    {
        // The sound plays on the first callback, but is skipped in the first second after a level
        // load so turrets that deploy straight away stay silent.
        if (!_played_FX)
        {
            _played_FX = true;
            if (GL.SecsSinceLevelLoaded() > 1f)
            {
                PT2.sound_g.PlayUncommonSfx("turret_on", _transform.position, 1f, 0.45f, GL.M_RandomPitch(01f, 0.05f));
            }
        }
        gun_sprite.transform.localPosition = new Vector3(0f, Mathf.Lerp(_gun_START_POSITION, _gun_ACTIVE_POSITION, time_in_tween), 0f);
        base_sprite.transform.localPosition = new Vector3(0f, Mathf.Lerp(_base_START_POSITION, _base_ACTIVE_POSITION, time_in_tween), 0f);
    }
    void _GunAngleTween(float time_in_tween)
    {
        // LerpAngle takes the shorter way round, so a sweep never spins the long way across 0/360.
        _ideal_gun_angle = Mathf.LerpAngle(_tween_angle_start, _tween_angle_end, time_in_tween);
    }
    /// <summary>
    /// Each completed sweep flips direction and starts the next leg from the gun's actual angle,
    /// but only while the turret is still in PATROL_SWEEP; otherwise sweeping stops here. For
    /// battery-less turrets, a leg that ends within 1 degree of the low limit counts toward docking
    /// when no one is in range, and resets the count when someone is.
    /// </summary>
    void _GunAngleTweenComplete()
    {
        _scan_is_climbing = !_scan_is_climbing;
        _tween_angle_start = gun_sprite.transform.localEulerAngles.z;
        _tween_angle_end = _scan_is_climbing ? _scan_high_range : _scan_low_range;
        if (StateFn == _STATE_PatrolSweep)
        {
            if (_battery_puzzle_id == -1)
            {
                bool is_at_low_end = Mathf.Abs(Mathf.DeltaAngle(gun_sprite.transform.localEulerAngles.z,_scan_low_range)) < 1;
                
                Collider2D cldr_check = Physics2D.OverlapCircle(_transform.position, 10f, GL.mask_PLAYER_ENEMY);
                
                if (is_at_low_end)
                {
                    if (!cldr_check)
                    {
                        _peaceful_iterations++;
                        if (_peaceful_iterations > 5)
                        {
                            _GoToState(STATE.DOCK);
                            return;
                        }
                    }
                    else
                    {
                        _peaceful_iterations = 0;
                    }
                }
            }
            LeanTween.value(this.gameObject, _GunAngleTween, 0f, 1f, _GetRotationDuration()).
                setOnComplete(_GunAngleTweenComplete).
                setEase(LeanTweenType.easeInOutQuint).
                setDelay(0.3f);
        }
    }
    /// <summary>
    /// Turns at 50 degrees per second with a floor of 0.25 s. For example, the default 40-degree
    /// range takes 0.8 s, while a 10-degree remainder is clamped to 0.25 s.
    /// </summary>
    float _GetRotationDuration()
    {
        float angle_diff = Mathf.Abs( Mathf.DeltaAngle(gun_sprite.transform.localEulerAngles.z, _scan_is_climbing?_scan_high_range:_scan_low_range) );
        float rotation_time = angle_diff / 50f;
        return rotation_time < 0.25f ? 0.25f : rotation_time;
    }
    /// <summary>
    /// Casts the scan ray from a point 1 unit out along the gun's world angle, so it does not hit
    /// the turret itself. The beam scale adds that offset back. Ground or liftable hits only
    /// shorten the beam; a player or enemy hit becomes the target and starts LOCK_ON.
    /// </summary>
    void _ScanForTargets()
    {
        float local_gun_angle = gun_sprite.transform.localEulerAngles.z;
        float true_gun_angle = local_gun_angle + _bodys_rotation;
        float origin_offset = 1f;
        Vector2 true_origin = GL.M_GetPointOnCircle(gun_sprite.transform.position, origin_offset, true_gun_angle);
        RaycastHit2D hit = Physics2D.Raycast(true_origin, GL.M_AngleToVector2(true_gun_angle),
            _LASER_LENGTH, GL.mask_GROUND_LIFTABLE_PLAYER_ENEMY);
        if (hit)
        {
            _laser_transform.localScale = new Vector3(1, hit.distance + origin_offset, 1);
            int hit_layer = hit.collider.gameObject.layer;
            if (hit_layer == GL.num_layer_ENEMY || hit_layer == GL.num_layer_PLAYER)
            {
                _target = hit.collider.transform;
                _GoToState(STATE.LOCK_ON);
            }
        }
        else
        {
            _laser_transform.localScale = new Vector3(1, _LASER_LENGTH, 1);
        }
    }
    /// <summary>
    /// The shot is skipped entirely when the target is more than 40 units from the turret.
    /// Otherwise the projectile spawns 1.25 units out along the gun and flies straight at speed 30.
    /// </summary>
    void _ShootBullet(bool show_smoke)
    {
        if(Vector2.Distance(_transform.position, _target.position) > 40f)
        {
            return;
        }
        float true_gun_angle = gun_sprite.transform.localEulerAngles.z + _bodys_rotation;
        PT2.sound_g.PlayUncommonSfx("turret_shot", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f,0.15f));
        Vector3 shot_origin = GL.M_GetPointOnCircle(gun_sprite.transform.position, 1.25f, true_gun_angle);
        Vector2 dir = GL.M_AngleToVector2(true_gun_angle);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS,
            shot_origin, 0, dir, DIRECTION.UP, "f7941d");
        if (show_smoke)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, shot_origin, 0, Vector2.one, DIRECTION.UP,"555555");
        }
        ProjectileLogic p = PT2.item_gen.SummonProjectile(shot_origin);
        p.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_TURRET_BULLET, transform);
        p.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, 30f * dir, true_gun_angle, true_gun_angle, 0f, true, 0f, 0f);
        // Tells the projectile's hitbox not to harm objects on the hitbox layer.
        p._hitbox.DoNotHarmLayer(GL.num_layer_HITBOX);
    }
    /// <summary>
    /// A hit only triggers the wild spin while patrolling; a locked-on or firing turret keeps its
    /// current behavior.
    /// </summary>
    void _CounterAttackScan()
    {
        if (StateFn != _STATE_PatrolIdle && StateFn != _STATE_PatrolSweep)
        {
            return;
        }

        _GoToState(STATE.WILD_SWEEP);
    }
    /// <summary>
    /// Ignored by battery-less and disabled turrets. FLIP_ON deploys only from the unpowered state.
    /// FLIP_OFF forces a dock from any powered state, and since FORCE_DOCK hands over to the
    /// need-power handler, a repeated FLIP_OFF is then ignored.
    /// </summary>
    public void Activate(PUZZLE_MSG new_message)
    {
        if(_battery_puzzle_id == -1)
        {
            return;
        }
        if(StateFn == _STATE_Disabled)
        {
            return;
        }
        if(new_message == PUZZLE_MSG.FLIP_ON)
        {
            if(StateFn == _STATE_NeedPower)
            {
                _GoToState(STATE.DEPLOY);
            }
        }
        if(new_message == PUZZLE_MSG.FLIP_OFF)
        {
            if (StateFn == _STATE_NeedPower)
            {
                return;
            }
            _GoToState(STATE.FORCE_DOCK);
        }
    }
    /// <summary>
    /// Uses the easy variant's DISABLED entry for either variant: it flashes the sprites and
    /// switches to the shared disabled handler.
    /// </summary>
    public void MotherSaysDeactivate()
    {
        _Easy_GoToState(EASY_STATE.DISABLED);
    }



    /// <summary>
    /// Configures the easy variant. A null instruction waits for the player within radius 5,
    /// "start_armed" deploys at once, "req_direct_sight" waits for a clear ground line to the
    /// player, and anything else throws. use_all_bright picks the lighting material for both
    /// sprites.
    /// </summary>
    public void Initialize_EasyTurret(DIRECTION dir, string object_code, string defeated_GIS,
        string instruction, bool use_all_bright)
    {
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        _target = null;
        if(dir == DIRECTION.DOWN)
        {
            _bodys_rotation = 0;
        }
        else if(dir == DIRECTION.LEFT)
        {
            _bodys_rotation = 270f;
        }
        else if(dir == DIRECTION.RIGHT)
        {
            _bodys_rotation = 90f;
        }
        else
        {
            _bodys_rotation = 180f;
        }
        _transform.localEulerAngles = new Vector3(0, 0, _bodys_rotation);



        hurtbox.SetColliderSize(new Vector2(1f, 1.85f), new Vector2(0, 1.6f));
        base_sprite.sprite = PT2.sprite_lib.p1_tiles[62];
        base_sprite.transform.localPosition = new Vector3(0f, _base_INACTIVE_POSITION, 0f);
        gun_sprite.transform.localPosition = new Vector3(0f, _gun_INACTIVE_POSITION, 0f);
        _gun_anim.SetInteger(GL.anim, (int)GL.GUN_ANIM_TYPE.P1_EASY_TURRET);
        gun_sprite.color = Color.white;

        base_sprite.material = use_all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;
        gun_sprite.material = use_all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;

        // The beam is hidden and shrunk to zero. Its transform is moved to local x = -2 because
        // AwaitTrespasserSight casts its sight line from this position.
        _laser_transform.localScale = Vector3.zero;
        _laser_transform.localPosition = new Vector3(-2, 0, 0);
        laser_sprite.enabled = false;
        gun_sprite.transform.localEulerAngles = new Vector3(0, 0, 270f);
        // Defense 2 is what ReceiveAttackResult and the disabled handlers check to recognise the
        // easy variant.
        hurtbox.defense = 2;
        _hp = 28;

        // The easy variant always aims at this transform and never changes target.
        _target = PT2.gale_script.GetTransform();

        _shooter_offset++;
        if(_shooter_offset > 3)
        {
            _shooter_offset = 0;
        }
        _shoot_sync = _shooter_offset;

        if (instruction == null)
        {
            _Easy_GoToState(EASY_STATE.AWAIT_TRESPASSER);
        }
        else if (instruction == "start_armed")
        {
            _Easy_GoToState(EASY_STATE.DEPLOY);
        }
        else if(instruction == "req_direct_sight")
        {
            _Easy_GoToState(EASY_STATE.AWAIT_TRESPASSER_SIGHT);
        }else
        {
            throw new System.Exception("Unrecongized instructioned requested of Easy Turret. Culprit: " + instruction);
        }
    }
    
    /// <summary>
    /// GUN_DOWN is the armed, firing state; BLEW_UP ends in the shared disabled handler after a
    /// destroying hit.
    /// </summary>
    enum EASY_STATE {
        AWAIT_TRESPASSER, AWAIT_TRESPASSER_SIGHT, DEPLOY, GUN_DOWN, DISABLED, BLEW_UP
    }

    /// <summary>
    /// Unlike _GoToState, this does not cancel running tweens.
    /// </summary>
    void _Easy_GoToState(EASY_STATE new_state)
    {
        _wait_time = 0;
        _misc_count = 0;
        switch (new_state)
        {
            case EASY_STATE.AWAIT_TRESPASSER:
                hurtbox.Activate(false);

                StateFn = _EASYSTATE_AwaitTrespasser;
                break;
            case EASY_STATE.AWAIT_TRESPASSER_SIGHT:
                hurtbox.Activate(false);

                StateFn = _EASYSTATE_AwaitTrespasserSight;
                break;
            case EASY_STATE.DEPLOY:
                hurtbox.Activate(true);
                
                _played_FX = false;
                _base_START_POSITION = base_sprite.transform.localPosition.y;
                _gun_START_POSITION = gun_sprite.transform.localPosition.y;
                LeanTween.value(gameObject, _EasyGun_TweenDeploy, 0f, 1f, 0.5f).
                    setEase(LeanTweenType.easeOutCirc).
                    setDelay(0.5f * Random.value);

                StateFn = _EASYSTATE_Deploy;
                break;
            case EASY_STATE.GUN_DOWN:
                // Ties the firing phase to director.global_timer, offset 5 ticks per _shoot_sync
                // step, and wraps values over 150 to negative. For example, timer 340 with sync 1
                // gives 145, so it fires 55 ticks later; timer 1190 with sync 2 gives 200, which
                // wraps to 0.
                _misc_count = (PT2.director.global_timer % 200) + (_shoot_sync*5);
                if(_misc_count > 150)
                {
                    _misc_count -= 200;
                }
                StateFn = _EASYSTATE_GunDown;
                break;
            case EASY_STATE.DISABLED:
                hurtbox.Activate(false);
                PT2.juicer.J_BCFlashAdvanced(gun_sprite, false, Color.red, Color.white, 0.5f, 3, LeanTweenType.easeOutSine, null, true);
                PT2.juicer.J_BCFlashAdvanced(base_sprite, false, Color.red, Color.white, 0.6f, 5, LeanTweenType.easeOutSine, null, true);
                StateFn = _STATE_Disabled;
                break;
            // Swaps in the wrecked base sprite and drops the gun at once, then sparks after 0.75
            // s. The shared disabled handler then sinks the turret and recycles it at tick 50.
            case EASY_STATE.BLEW_UP:
                hurtbox.Activate(false);
                base_sprite.sprite = PT2.sprite_lib.p1_tiles[64];
                PT2.juicer.J_ShakeZero(graphic_parent, 0.5f, 0.0625f, LeanTweenType.easeOutSine);
                gun_sprite.transform.localPosition = new Vector3(0f, _gun_INACTIVE_POSITION, 0f);
                LeanTween.SafeDelayedCall(0.75f, _EasyTurretSparks);
                StateFn = _STATE_Disabled;
                break;
        }
    }
    /// <summary>
    /// Same 10-tick polling as the bulky await, but only the player counts and the radius is 5.
    /// </summary>
    void _EASYSTATE_AwaitTrespasser()
    {
        if (_wait_time < 0)
        {
            return;
        }

        _misc_count++;
        if (_misc_count < 10)
        {
            return;
        }
        _misc_count = 0;

        if (Physics2D.OverlapCircle(_transform.position, 5f, GL.mask_PLAYER))
        {
            _Easy_GoToState(EASY_STATE.DEPLOY);
        }
    }
    /// <summary>
    /// A ground hit between the beam point and the player means sight is blocked, so the turret
    /// keeps waiting.
    /// </summary>
    void _EASYSTATE_AwaitTrespasserSight()
    {
        if (_wait_time < 0)
        {
            return;
        }

        _misc_count++;
        if (_misc_count < 10)
        {
            return;
        }
        _misc_count = 0;

        RaycastHit2D hit = Physics2D.Linecast(_laser_transform.position, PT2.gale_script.GetTransform().position, GL.mask_GROUND);
        if (hit)
        {
            return;
        }
        else
        {
            _Easy_GoToState(EASY_STATE.DEPLOY);
        }
    }
    /// <summary>
    /// Starts firing cycles once the raise tween, at most 1 s long, has had time to finish.
    /// </summary>
    void _EASYSTATE_Deploy()
    {
        if(_wait_time > 1)
        {
            _Easy_GoToState(EASY_STATE.GUN_DOWN);
        }
    }
    /// <summary>
    /// Runs a 200-tick cycle. Below 50 the gun holds still (negative starting phases wait longer).
    /// From 50 on it turns toward the player at up to 7.5 degrees per tick, flashes and charges at
    /// 170, and fires at 200 before restarting from 0.
    /// </summary>
    void _EASYSTATE_GunDown()
    {
        _misc_count++;
        if(_misc_count < 50)
        {
            return;
        }

        //rotate the gun
        float ideal_angle = GL.M_Vector2ToAngle(_target.position - gun_sprite.transform.position) - _bodys_rotation;
        float new_angle = Mathf.MoveTowardsAngle(gun_sprite.transform.localEulerAngles.z, ideal_angle, 7.5f);
        gun_sprite.transform.localEulerAngles = new Vector3(0,0, new_angle);

        //charge SFX and animation
        if (_misc_count == 170)
        {
            PT2.juicer.J_BCFlashAdvanced(gun_sprite, false, GL.C_HexToColor("6800ff"), Color.white, 0.3f, 4, LeanTweenType.easeOutSine, null, true);
            PT2.sound_g.PlayUncommonSfx("scrapper_charge", _transform.position, 1f, 0.4f, GL.M_RandomPitch(01f, 0.05f));
        }

        //shoot
        if(_misc_count == 200)
        {
            _ShootLaser();
            _misc_count = 0;
        }
    }
    /// <summary>
    /// Spawns the projectile 0.75 units out along the gun, flying at speed 20, then wobbles the gun
    /// sprite as recoil.
    /// </summary>
    void _ShootLaser()
    {
        float true_gun_angle = gun_sprite.transform.localEulerAngles.z + _bodys_rotation;
        PT2.sound_g.PlayUncommonSfx("scrapper_shot", _transform.position, 1f, 0.40f, GL.M_RandomPitch(1f, 0.1f));
        Vector3 shot_origin = GL.M_GetPointOnCircle(gun_sprite.transform.position, 0.75f, true_gun_angle);
        Vector2 dir = GL.M_AngleToVector2(true_gun_angle);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, shot_origin, 0, dir, DIRECTION.UP,"f7941d");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, shot_origin, 0, Vector2.one * 0.7f, DIRECTION.UP, GL.white_color);

        ProjectileLogic p = PT2.item_gen.SummonProjectile(shot_origin);
        p.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_SCRAPPER_BULLET, null);
        p.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, 20f*dir, true_gun_angle, true_gun_angle, 0f, true, 0f, 0f);

        PT2.juicer.J_RotateSineWobbleAdvanced(gun_sprite.transform, gun_sprite.transform.localEulerAngles, 0.4f, 20f, 2, false, true, LeanTweenType.easeOutSine);

    }
    void _EasyGun_TweenDeploy(float time_in_tween)
    {
        if (!_played_FX)
        {
            _played_FX = true;
            PT2.sound_g.PlayUncommonSfx("turret_on", _transform.position, 1f, 0.45f, GL.M_RandomPitch(1.3f, 0.05f));
        }

        // The easy gun rises to 1.5 rather than _gun_ACTIVE_POSITION, and the landing shake fires
        // only if a callback delivers exactly 1.
        gun_sprite.transform.localPosition = new Vector3(0f, Mathf.Lerp(_gun_START_POSITION, 1.5f, time_in_tween), 0f);
        base_sprite.transform.localPosition = new Vector3(0f, Mathf.Lerp(_base_START_POSITION, _base_ACTIVE_POSITION, time_in_tween), 0f);

        if(time_in_tween == 1)
        {
            PT2.juicer.J_ShakeZero(graphic_parent, 0.125f, 0.03125f, LeanTweenType.easeOutSine);
        }
    }
    void _EasyTurretSparks()
    {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, base_sprite.transform.position, 0, Vector2.zero, DIRECTION.UP, "00ffff");
    }
    /// <summary>
    /// Returns true only when this hit takes the turret out.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        if (hurtbox.defense == 2)
        {
            return _EasyTurret_AttackResult(attack_result);
        }
        else
        {
            return _HardTurret_AttackResult(attack_result);
        }
    }
    /// <summary>
    /// Disabled turrets ignore hits. A surviving hit emits smoke (twice below 50 HP) and may start
    /// a counter-attack spin. Dropping to 0 or below emits three smokes and disables the turret for
    /// good.
    /// </summary>
    bool _HardTurret_AttackResult(Hurtbox.AttackResult attack_result)
    {
        if (StateFn == _STATE_Disabled)
        {
            return false;
        }
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);

        _hp -= attack_result.final_damage_transferred;
        if (_hp > 0)
        {
            _EmitSmoke();
            if (_hp < 50)
            {
                _EmitSmoke();
            }
            _CounterAttackScan();
            return false;
        }

        _EmitSmoke();
        _EmitSmoke();
        _EmitSmoke();
        PT2.sound_g.PlayUncommonSfx("p1_zombot_shutoff", _transform.position, 1f, 0.2f, 0.75f);
        _GoToState(STATE.DISABLED);
        return true;
    }
    /// <summary>
    /// Bomb hits deal triple damage; for example, 10 bomb damage removes 30 and so beats the full
    /// 28 HP. A killing hit records the save entry. Knockback of at least 11, or any bomb, blows
    /// the turret up with carcass and loot; otherwise it is just disabled.
    /// </summary>
    bool _EasyTurret_AttackResult(Hurtbox.AttackResult attack_result)
    {
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
        {
            _hp -= 3*attack_result.final_damage_transferred;
            PT2.item_gen.DisplayNumber(_transform.position, 3 * attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
        }
        else
        {
            _hp -= attack_result.final_damage_transferred;
            PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
        }

        if (_hp > 0)
        {
            PT2.juicer.J_ShakeZero(graphic_parent, 0.25f, 0.03125f, LeanTweenType.easeOutSine);
            return false;
        }

        // A turret already returned to its pool ignores further kills, so the save write and drops
        // are not repeated.
        if (ObjectPool.IsARecycled(gameObject))
        {
            return false;
        }
        PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, gun_sprite.transform.position, 1, Vector2.one, DIRECTION.UP, GL.orange_color);
        if (attack_result.knock_back.magnitude >= 11f || attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
        {
            PT2.sound_g.PlayUncommonSfx("bit_bot_death", _transform.position, 1f, 0.25f, 0.7f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, gun_sprite.transform.position, 1, Vector2.zero, DIRECTION.UP, "00ffff");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, gun_sprite.transform.position, 1, Vector2.zero, DIRECTION.UP,"00ffff");
            // The carcass is flung at 1.7 to 2.3 times the knockback, and its flip flag follows
            // the sign of the knockback's x.
            PT2.item_gen.CreateCarcass(-69, gun_sprite.transform.position,
                (1.7f + 0.6f * Random.value) * attack_result.knock_back, true, attack_result.knock_back.x > 0f);
            PT2.item_gen.DropLoot(new Vector3(_transform.position.x, _transform.position.y + 1f, 0), "P1_EASY_TURRET");
            PT2.juicer.J_LingeringSmoke(base_sprite.transform.position, 4f, 0.65f, 4f);
            _Easy_GoToState(EASY_STATE.BLEW_UP);
        }
        else
        {
            _EmitSmoke();
            _EmitSmoke();
            PT2.sound_g.PlayUncommonSfx("p1_zombot_shutoff", _transform.position, 1f, 0.2f, 0.9f);
            _Easy_GoToState(EASY_STATE.DISABLED);
        }
        return true;

    }
    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime reports the fixed step, so _wait_time counts seconds
    /// while _misc_count counts physics ticks.
    /// </summary>
    void FixedUpdate()
    {
        _wait_time += Time.deltaTime;
        if(StateFn != null)
        {
            StateFn();
        }
    }
}
