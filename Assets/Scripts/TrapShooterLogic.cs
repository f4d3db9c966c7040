/// <summary>
/// Drives a puzzle-triggered projectile trap in one of four profiles: two wall plates that shoot an
/// arrow or a repeating laser, and two statues that fire dart volleys and can be destroyed.
/// InitializeShooterLogic runs after Awake and picks the profile, orientation and silence flag.
/// Activate then stores each puzzle message and calls _Fire, which applies a cooldown and starts
/// the profile's shot method, mostly through LeanTween delayed calls. The dart methods reschedule
/// themselves using _shot_num, and the laser repeats while the last stored message is ACTIVATE or
/// FLIP_ON. ReceiveAttackResult handles damage and, at zero hp, records the object code, drops loot
/// and recycles the object.
/// </summary>
public class TrapShooterLogic : UnityEngine.MonoBehaviour, IOwnHurtbox, IPuzzleElement {
    private TrapShooterLogic.PROFILE _type;
    private UnityEngine.Transform _transform;
    private Hurtbox _hurtbox;
    private UnityEngine.SpriteRenderer _sprite;
    private UnityEngine.Animator _anim;
    private int hp;
    private int _shot_num;
    private float _last_time_fired;
    private PUZZLE_MSG _prev_puzzle_msg;
    private DIRECTION _direction;
    private string _object_code;
    private bool _is_silent;

    /// <summary>
    /// Shared by every trap instance, so many lasers firing together play the shoot sound at most
    /// once per 0.1 seconds.
    /// </summary>
    private static float _PREV_TRAP_LASER_SHOOT_TIME = 0f;

    private enum PROFILE : int {
        P1_PLATE_ARROW = 0,
        P1_PLATE_LASER = 1,
        P1_SNAKE_STATUE = 2,
        P1_FACE_STATUE = 3,
    }

    private void Awake() {
        _transform = base.transform;
        _sprite = base.GetComponentInChildren<UnityEngine.SpriteRenderer>();
        _anim = _sprite.GetComponent<UnityEngine.Animator>();
        _hurtbox = base.GetComponentInChildren<Hurtbox>();
    }

    /// <summary>
    /// profile 0 is the arrow plate, 1 the laser plate, 2 the snake statue and 3 the face statue;
    /// other values leave type and transform untouched. A nonzero initial_state makes the trap
    /// silent. Awake must have run first, because _anim and _hurtbox are used here.
    /// </summary>
    public void InitializeShooterLogic(int profile, DIRECTION dir, int puzzle_id, string object_code, int initial_state = 0) {
        _prev_puzzle_msg = PUZZLE_MSG.NONE;
        _object_code = object_code;
        _direction = dir;
        // Starting the cooldown clock here means an Activate within the first second after setup
        // (0.62 s for the laser) fires nothing.
        _last_time_fired = UnityEngine.Time.time;
        _is_silent = initial_state != 0;
        switch (profile) {
        case 0:
        case 1:
            if (profile == 0) {
                _type = TrapShooterLogic.PROFILE.P1_PLATE_ARROW;
                _anim.SetInteger(GL.anim, 0);
            } else {
                _type = TrapShooterLogic.PROFILE.P1_PLATE_LASER;
                _anim.SetInteger(GL.anim, 1);
            }
            // Plates cannot be hit: their hurtbox is switched off and hp is not set.
            _hurtbox.Activate(false, 0f, 0f);
            _transform.localScale = UnityEngine.Vector3.one;
            // The rotation points the plate along its firing direction; any direction other than
            // these four leaves the rotation unchanged.
            if (_direction == DIRECTION.RIGHT) {
                _transform.localEulerAngles = new UnityEngine.Vector3(0f, 0f, 0f);
            } else if (_direction == DIRECTION.LEFT) {
                _transform.localEulerAngles = new UnityEngine.Vector3(0f, 0f, 180f);
            } else if (_direction == DIRECTION.DOWN) {
                _transform.localEulerAngles = new UnityEngine.Vector3(0f, 0f, 270f);
            } else if (_direction == DIRECTION.UP) {
                _transform.localEulerAngles = new UnityEngine.Vector3(0f, 0f, 90f);
            }
            break;
        case 2:
        case 3:
            if (profile == 2) {
                _type = TrapShooterLogic.PROFILE.P1_SNAKE_STATUE;
                _anim.SetInteger(GL.anim, 2);
                _hurtbox.SetColliderSize(new UnityEngine.Vector2(0.75f, 2f), UnityEngine.Vector2.zero);
            } else {
                _type = TrapShooterLogic.PROFILE.P1_FACE_STATUE;
                _anim.SetInteger(GL.anim, 3);
                _hurtbox.SetColliderSize(new UnityEngine.Vector2(0.5f, 2f), UnityEngine.Vector2.zero);
            }
            // Statues can be destroyed: they get 20 hp and a hurtbox defense of 4, and
            // ReceiveAttackResult subtracts damage from that hp.
            hp = 20;
            _hurtbox.defense = 4;
            _hurtbox.Activate(true, 0f, 0f);
            // Statues only mirror horizontally, so UP, DOWN or NONE abort setup with an exception,
            // after the hurtbox has already been activated.
            if (dir == DIRECTION.LEFT) {
                _transform.localScale = GL.flipped_x;
            } else if (dir == DIRECTION.RIGHT) {
                _transform.localScale = UnityEngine.Vector3.one;
            } else {
                throw new System.Exception("P1 Face/Snake Statues can only face in the LEFT or RIGHT directions!");
            }
            break;
        }
    }

    /// <summary>
    /// Rejects calls inside the cooldown window, then resets the volley counter and starts the
    /// profile's attack; every profile except the laser begins 0.1 s later.
    /// </summary>
    private void _Fire() {
        if (_type == TrapShooterLogic.PROFILE.P1_PLATE_LASER) {
            // The laser window is 0.62 s, just longer than the 0.6 s repeat in _FirePlateLaser,
            // which also refreshes _last_time_fired. A repeated ACTIVATE while the laser is
            // running is therefore turned away instead of starting a second chain.
            if (UnityEngine.Time.time - _last_time_fired < 0.62f) {
                return;
            }
        } else if (UnityEngine.Time.time - _last_time_fired < 1f) {
            return;
        }
        _last_time_fired = UnityEngine.Time.time;
        // Must be reset before the dart methods run, since they use it to pick spawn points and to
        // decide when to stop.
        _shot_num = 0;
        switch (_type) {
        case TrapShooterLogic.PROFILE.P1_PLATE_ARROW:
            LeanTween.SafeDelayedCall(0.1f, new System.Action(_FirePlateArrow));
            break;
        case TrapShooterLogic.PROFILE.P1_PLATE_LASER:
            _FirePlateLaser();
            break;
        case TrapShooterLogic.PROFILE.P1_SNAKE_STATUE:
            LeanTween.SafeDelayedCall(0.1f, new System.Action(_FireSnakeDarts));
            break;
        case TrapShooterLogic.PROFILE.P1_FACE_STATUE:
            LeanTween.SafeDelayedCall(0.1f, new System.Action(_FireFaceDarts));
            break;
        }
    }

    private void _FirePlateArrow() {
        if (!_is_silent) {
            PT2.sound_g.PlayUncommonSfx("p1_blow_dart", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);
            PT2.sound_g.PlayUncommonSfx("p1_trap_arrow_reload", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0.35f);
        }
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.5f * UnityEngine.Vector2.one, _direction, null, false);
        ProjectileLogic projectile = PT2.item_gen.SummonProjectile(_transform.position);
        projectile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_PLATE_ARROW, null);
        if (_direction == DIRECTION.RIGHT) {
            projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new UnityEngine.Vector2(20f, 0f), 45f, 0f, 0f, true, 0f, 0f);
        } else if (_direction == DIRECTION.LEFT) {
            projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new UnityEngine.Vector2(-20f, 0f), 135f, 180f, 0f, true, 0f, 0f);
        } else if (_direction == DIRECTION.DOWN) {
            projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new UnityEngine.Vector2(0f, -20f), 270f, 270f, 0f, true, 0f, 0f);
        } else {
            projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new UnityEngine.Vector2(0f, 20f), 90f, 90f, 0f, true, 0f, 0f);
        }
    }

    /// <summary>
    /// Repeats every 0.6 s by rescheduling itself before shooting. The chain ends on the first tick
    /// after Activate stores any message other than FLIP_ON or ACTIVATE.
    /// </summary>
    private void _FirePlateLaser() {
        if (_prev_puzzle_msg != PUZZLE_MSG.FLIP_ON && _prev_puzzle_msg != PUZZLE_MSG.ACTIVATE) {
            return;
        }
        LeanTween.SafeDelayedCall(0.6f, new System.Action(_FirePlateLaser));
        _last_time_fired = UnityEngine.Time.time;
        // Example: two lasers firing at t = 3.00 and t = 3.05 play one sound, because the second
        // sees only 0.05 s since the shared stamp.
        if (!_is_silent && UnityEngine.Time.time - _PREV_TRAP_LASER_SHOOT_TIME > 0.1f) {
            PT2.sound_g.PlayUncommonSfx("p1_kobold_shoot", _transform.position, 1f, 0f, 1.1f, 0f);
            _PREV_TRAP_LASER_SHOOT_TIME = UnityEngine.Time.time;
        }
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.5f * UnityEngine.Vector2.one, _direction, "ffffff", false);
        ProjectileLogic projectile;
        // The shot starts 0.2 units ahead of the plate in its firing direction; the final branch
        // covers UP and any other direction.
        if (_direction == DIRECTION.RIGHT) {
            projectile = PT2.item_gen.SummonProjectile(new UnityEngine.Vector3(_transform.position.x + 0.2f, _transform.position.y, 0f));
        } else if (_direction == DIRECTION.LEFT) {
            projectile = PT2.item_gen.SummonProjectile(new UnityEngine.Vector3(_transform.position.x - 0.2f, _transform.position.y, 0f));
        } else if (_direction == DIRECTION.DOWN) {
            projectile = PT2.item_gen.SummonProjectile(new UnityEngine.Vector3(_transform.position.x, _transform.position.y - 0.2f, 0f));
        } else {
            projectile = PT2.item_gen.SummonProjectile(new UnityEngine.Vector3(_transform.position.x, _transform.position.y + 0.2f, 0f));
        }
        projectile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_PLATE_LASER, null);
        if (_direction == DIRECTION.RIGHT) {
            projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new UnityEngine.Vector2(20f, 0f), 45f, 0f, 0f, true, 0f, 0f);
        } else if (_direction == DIRECTION.LEFT) {
            projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new UnityEngine.Vector2(-20f, 0f), 135f, 180f, 0f, true, 0f, 0f);
        } else if (_direction == DIRECTION.DOWN) {
            projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new UnityEngine.Vector2(0f, -20f), 270f, 270f, 0f, true, 0f, 0f);
        } else {
            projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new UnityEngine.Vector2(0f, 20f), 90f, 90f, 0f, true, 0f, 0f);
        }
    }

    /// <summary>
    /// Fires three darts 0.15 s apart from three points on the statue, mirrored by facing: slightly
    /// low, then high and forward, then straight above the centre at +0.8125. With _Fire's 0.1 s
    /// delay, the shots come about 0.1, 0.25 and 0.4 s after the trigger.
    /// </summary>
    private void _FireSnakeDarts() {
        UnityEngine.Vector3 spawn_position;
        if (_shot_num == 0) {
            spawn_position = new UnityEngine.Vector3(_transform.position.x + (_direction == DIRECTION.LEFT ? 0.125f : -0.125f), _transform.position.y - 0.125f, 0f);
        } else if (_shot_num == 1) {
            spawn_position = new UnityEngine.Vector3(_transform.position.x + (_direction == DIRECTION.LEFT ? -0.5f : 0.5f), _transform.position.y + 0.25f, 0f);
        } else {
            spawn_position = new UnityEngine.Vector3(_transform.position.x, _transform.position.y + 0.8125f, 0f);
        }
        // Incremented before the check, so the first two calls reschedule and the third plays the
        // reload sound instead.
        _shot_num++;
        if (_shot_num < 3) {
            LeanTween.SafeDelayedCall(0.15f, new System.Action(_FireSnakeDarts));
        } else if (!_is_silent) {
            PT2.sound_g.PlayUncommonSfx("p1_trap_arrow_reload", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0.35f);
        }
        _Helper_FireDart(spawn_position, UnityEngine.Vector3.zero);
    }

    /// <summary>
    /// Fires two darts 0.15 s apart, low then high. Each is offset 0.3 units from the centre, on
    /// the side opposite the sign of localScale.x, which InitializeShooterLogic set from the
    /// facing.
    /// </summary>
    private void _FireFaceDarts() {
        UnityEngine.Vector3 spawn_position;
        if (_shot_num == 0) {
            spawn_position = new UnityEngine.Vector3(_transform.position.x + (_transform.localScale.x > 0f ? -0.3f : 0.3f), _transform.position.y - 0.65625f, 0f);
        } else {
            spawn_position = new UnityEngine.Vector3(_transform.position.x + (_transform.localScale.x > 0f ? -0.3f : 0.3f), _transform.position.y + 0.15625f, 0f);
        }
        _shot_num++;
        if (_shot_num < 2) {
            LeanTween.SafeDelayedCall(0.15f, new System.Action(_FireFaceDarts));
        } else if (!_is_silent) {
            PT2.sound_g.PlayUncommonSfx("p1_trap_arrow_reload", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0.35f);
        }
        // The smoke offset reverses the spawn shift, so the cloud sits at the statue's centre x:
        // with localScale.x = 1 the dart spawns at x - 0.3 and the cloud at x.
        _Helper_FireDart(spawn_position, _transform.localScale.x > 0f ? new UnityEngine.Vector3(0.3f, 0f, 0f) : new UnityEngine.Vector3(-0.3f, 0f, 0f));
    }

    /// <summary>
    /// Shared by both statue volleys; darts only travel left or right, following _direction, and
    /// any direction other than LEFT goes right.
    /// </summary>
    private void _Helper_FireDart(UnityEngine.Vector3 spawn_position, UnityEngine.Vector3 smoke_offset) {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, spawn_position + smoke_offset, -1, 0.5f * UnityEngine.Vector2.one, _direction, null, false);
        if (!_is_silent) {
            PT2.sound_g.PlayUncommonSfx("p1_blow_dart", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1.4f, 0.1f), 0f);
        }
        ProjectileLogic dart = PT2.item_gen.SummonProjectile(spawn_position);
        dart.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_BLOW_DART, null);
        if (_direction == DIRECTION.LEFT) {
            dart.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new UnityEngine.Vector2(-20f, 0f), 135f, 0f, 0f, false, 0f, 0f);
        } else {
            dart.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new UnityEngine.Vector2(20f, 0f), 45f, 0f, 0f, true, 0f, 0f);
        }
    }

    /// <summary>
    /// Ignored while the object is inactive or disabled.
    /// </summary>
    public void Activate(PUZZLE_MSG new_message) {
        if (!base.isActiveAndEnabled) {
            return;
        }
        // Stored before firing because _FirePlateLaser reads it to decide whether to keep
        // repeating; storing any other message stops the laser.
        _prev_puzzle_msg = new_message;
        if (new_message == PUZZLE_MSG.ACTIVATE || new_message == PUZZLE_MSG.FLIP_ON) {
            _Fire();
        }
    }

    /// <summary>
    /// Returns true only when this hit brings hp to zero or below and the object is recycled.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) {
        // Bomb hits count double, and the doubled figure is shown: 3 transferred damage removes 6
        // hp, so a statue at 20 drops to 14.
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB)) {
            hp -= 2 * attack_result.final_damage_transferred;
            PT2.item_gen.DisplayNumber(_transform.position, 2 * attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED, null);
        } else {
            hp -= attack_result.final_damage_transferred;
            PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL, null);
        }
        // Surviving hits only shake the sprite and throw a few small particles.
        if (hp > 0) {
            PT2.juicer.J_ShakeZero(_sprite.transform, 0.125f, 0.03125f, LeanTweenType.linear, null);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, UnityEngine.Vector2.one, DIRECTION.NONE, "a09565", false);
        } else {
            // If the object has already been returned to the pool, no destruction effects run and
            // false is returned.
            if (ObjectPool.IsARecycled(base.gameObject)) {
                return false;
            }
            // Records the destruction under _object_code before the object is recycled.
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, null, _transform.position);
            PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0, false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 6, UnityEngine.Vector2.one, DIRECTION.NONE, "a09565", false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, UnityEngine.Vector2.one, DIRECTION.NONE, "ffffff", false);
            if (_type == TrapShooterLogic.PROFILE.P1_SNAKE_STATUE) {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_SNAKE_STATUE, _transform.position, 3, attack_result.knock_back, DIRECTION.NONE, null, false);
            }
            if (!_is_silent) {
                PT2.sound_g.PlayUncommonSfx("p1_rock_break", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);
            }
            PT2.item_gen.DropLoot(_transform.position, "P1_DART_STATUE", true);
            ObjectPoolExtensions.Recycle(base.gameObject);
            return true;
        }
        return false;
    }
}
