/*
 * Drives a burrowing enemy through a timer-based state machine: _GoToState sets up each state
 * (colliders, animation, velocity, facing) and stores a per-state method in StateFn, which
 * FixedUpdate calls every physics step after advancing _wait_time. Every state change resets
 * _wait_time to 0, so each state's thresholds count from its own entry. String and numeric events
 * from InformStringEvent and InformEvent reveal the colliders, trigger spits and rolls, or end the
 * drake. Damage arrives through ReceiveAttackResult, which either sends it to HURT or writes the
 * defeat and recycles it. An initializer must run before the first physics step so that StateFn
 * and _instruction are set.
 */
using UnityEngine;

public class DrakeLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
    private enum COLLISION_STATE { REVEALED, UNDERGROUND, ROLLING };

    private enum DRAKE_STATE { UNDERGROUND, EMERGING, EXPOSED_IDLE, SPITTING, ROLLING_1, ROLLING_2, EXPOSED_RECOVERY, HURT, SUBMERGING, SUBMERGING_SLOPE, WAIT_EXPOSED }

    private BoxCollider2D _platbox;

    /// <summary>
    /// Enabled only while rolling; its knock-back angle is rewritten on each ROLLING_2 entry to
    /// push away from the roll direction.
    /// </summary>
    private Hitbox _hitbox;
    private Hurtbox _hurtbox;
    /// <summary>
    /// Current state's per-step method; null until an initializer calls _GoToState, in which case
    /// FixedUpdate runs no state logic.
    /// </summary>
    private System.Action StateFn;

    private Mover2 _mover2;
    private Animator _anim;
    private SpriteRenderer _sprite;
    private Transform _transform;
    private Vector3 _velocity;

    private float _gravity = -38f;
    private float _terminal_vy = -15f;

    private int _hp;

    private bool _escape_on_burrow;

    /// <summary>
    /// Seconds since the last state entry, advanced in FixedUpdate and zeroed by _GoToState; HURT
    /// starts it at -0.5 to lengthen recovery.
    /// </summary>
    private float _wait_time;

    /// <summary>
    /// Comma-separated position strings read in pairs by _P1Drake_RandomizeLocation.
    /// </summary>
    private string _instruction;
    private string _object_code;
    private string _defeated_GIS;


    private void Awake()
    {
        _velocity = Vector3.zero;
        _transform = transform;
        _platbox = GetComponent<BoxCollider2D>();
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        // Registers this object as the client of the animator's SpriteEventScript.
        _anim.GetComponent<SpriteEventScript>().client = this;

        _mover2 = GetComponent<Mover2>();
        _hurtbox = GetComponentInChildren<Hurtbox>();

        _hitbox = GetComponentInChildren<Hitbox>();
    }

    private void Start()
    {
        gameObject.tag = GL.tag_enemy_ghost;
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);

        _hitbox.attack_stats = DB.AT_map["p1_sand_drake_roll"];
        // Gravity and terminal speed are set again here to the same values as their field
        // initializers.
        _gravity = -38f;
        _terminal_vy = -15f;
        _hitbox.SetColliderSize(true, 0.8f, 0.8f);

        _platbox.size = new Vector2(1f, 0.5625f);
        _platbox.offset = new Vector2(0f, -0.09375f);
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
    }

    public void Initialize_P1Drake(string object_code, string defeated_GIS, string burrow_locations, string initial_behavior)
    {
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        // The literal "escape" makes the drake recycle itself after submerging instead of
        // reappearing elsewhere.
        _escape_on_burrow = burrow_locations == "escape";

        _instruction = burrow_locations;
        _hp = 22;
        _sprite.transform.localPosition = Vector3.zero;
        // This value is overwritten, because each branch below calls _GoToState, which zeroes the
        // timer.
        _wait_time = -1f + (0.25f * Random.value);
        GL.ResolveSpriteRenderOrder(_sprite, GL.M_CreateSortOrder_GameObjects40s());

        if (initial_behavior == null)
        {
            _GoToState(DRAKE_STATE.UNDERGROUND);
        }
        else if (initial_behavior == "wait_exposed")
        {
            _GoToState(DRAKE_STATE.WAIT_EXPOSED);
        }
        else if (initial_behavior == "random_location")
        {
            _P1Drake_RandomizeLocation();
            _GoToState(DRAKE_STATE.UNDERGROUND);
        }
        else
        {
            throw new System.Exception("P1 Drake received an unrecognized instruction: " + initial_behavior);
        }
    }

    /// <summary>
    /// Builds one burrow pair from args[2] and args[3] and always starts at a random point on it;
    /// args[4] is optional, and only its part after the first '$' is kept, so "a$b" gives
    /// "GIS_PACK,b".
    /// </summary>
    public void GIS_InitializeP1Drake(string[] args)
    {
        string defeated_GIS_pack = null;
        if (args.Length > 4)
        {
            string[] pack_split = args[4].Split('$');
            defeated_GIS_pack = "GIS_PACK," + pack_split[1];
        }

        Initialize_P1Drake(null, defeated_GIS_pack, args[2] + "," + args[3], "random_location");
    }

    public void InformStringEvent(string message)
    {
        if (message == "emerged")
        {
            _SetColliderBoxes(COLLISION_STATE.REVEALED);
        }
        else if (message == "about_to_be_devoured")
        {
            _GoToState(DRAKE_STATE.HURT);
        }
        else if (message == "devoured")
        {
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
            gameObject.Recycle();
        }
        else if (message == "roll_now")
        {
            // Rolling starts on this message only while waiting exposed; in any other state it is
            // ignored.
            if (StateFn == _STATE_P1Drake_WaitExposed)
            {
                _GoToState(DRAKE_STATE.ROLLING_1);
            }
        }
    }

    public void InformEvent(int event_id)
    {
        if (event_id == 2)
        {
            PT2.juicer.J_ShakeZero(_sprite.transform, 0.3f, 1f / 32f);
            // Faces the player: the flipped scale when the player is to the right, unflipped
            // otherwise.
            _transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x) ? GL.flipped_x : Vector3.one;
        }
        else if (event_id == 3)
        {
            _transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x) ? GL.flipped_x : Vector3.one;
            _SpitRock();
        }
        else if (event_id == 5)
        {
            // Takes effect at the end of the next submerge, so the drake then recycles instead of
            // relocating.
            _escape_on_burrow = true;
        }
        return;
    }

    /// <summary>
    /// The platform box also gates movement, because FixedUpdate applies gravity and moves only
    /// while it is enabled; UNDERGROUND therefore freezes the drake in place.
    /// </summary>
    private void _SetColliderBoxes(COLLISION_STATE config)
    {
        if (config == COLLISION_STATE.REVEALED)
        {
            _platbox.enabled = true;
            _hurtbox.Activate(true);
            _hurtbox.SetColliderSize(new Vector2(1.6f, 0.625f), new Vector2(0f, -1f / 16f));
            _hitbox.Deactivate();
        }
        else if (config == COLLISION_STATE.UNDERGROUND)
        {
            _platbox.enabled = false;
            _hurtbox.Activate(false);
            _hitbox.Deactivate();
        }
        else if (config == COLLISION_STATE.ROLLING)
        {
            _platbox.enabled = true;
            _hurtbox.Activate(true);
            _hurtbox.SetColliderSize(new Vector2(0.8f, 1f));
            _hitbox.Activate(10f);
        }
        return;
    }

    private void _P1Drake_RandomizeLocation()
    {
        string[] instruction_split = _instruction.Split(',');
        // Integer division groups the entries into endpoint pairs; for example "a,b,c,d" gives two
        // pairs, and choosing pair 1 reads entries 2 and 3.
        int num_burrow_locations = instruction_split.Length / 2;
        int random_location = Random.Range(0, num_burrow_locations);
        Vector3 pos_A = PT2.GIS_ParseVec(instruction_split[2 * random_location]);
        Vector3 pos_B = PT2.GIS_ParseVec(instruction_split[(2 * random_location) + 1]);
        // Places the drake at a uniformly random point on the chosen segment.
        _transform.position = Vector3.Lerp(pos_A, pos_B, Random.value);
    }

    private void _SpitRock()
    {
        PT2.sound_g.PlayUncommonSfx("p1_spit", _transform.position);
        Vector3 spawn_origin;
        // A positive x scale (unflipped) spawns the rock 0.65 to the left and blasts debris at 135
        // degrees; the flipped case mirrors this to the right at 45 degrees.
        if (_transform.localScale.x > 0f)
        {
            spawn_origin = new Vector3(_transform.position.x - 0.65f, _transform.position.y + 0.25f, 0f);
            PT2.p_g.NEWTYPE_BitsConicalBlast(9, 135f, 60f, 3, spawn_origin, "d5b75e", 15f, 3f);
        }
        else
        {
            spawn_origin = new Vector3(_transform.position.x + 0.65f, _transform.position.y + 0.25f, 0f);
            PT2.p_g.NEWTYPE_BitsConicalBlast(9, 45f, 60f, 3, spawn_origin, "d5b75e", 15f, 3f);
        }
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, spawn_origin, 1, Vector2.zero, DIRECTION.UP, "d5b75e");

        ProjectileLogic spawned_projectile = PT2.item_gen.SummonProjectile(spawn_origin);
        spawned_projectile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_WHELP_ROCK);
        float grav = -15f;
        // The arc is solved with the same gravity that the projectile is given below, so the throw
        // lands on the player's position at the moment of the spit.
        Vector2 launch_velocity = GL.M_CalculateProjectileArcVelocity(spawn_origin, PT2.gale_script.GetTransform().position, 13f, grav);
        // Capping the speed at 17.5 means far targets are undershot instead of receiving ever
        // faster throws.
        launch_velocity = Vector2.ClampMagnitude(launch_velocity, 17.5f);
        spawned_projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, launch_velocity, (launch_velocity.x > 0f) ? 70f : 110f, 0f, grav, true, 0f);
    }

    private void _GoToState(DRAKE_STATE drake_state)
    {
        // Zeroed before the switch so that HURT can override it afterwards.
        _wait_time = 0f;

        switch (drake_state)
        {
            case DRAKE_STATE.UNDERGROUND:
                _velocity.x = 0f;
                _SetColliderBoxes(COLLISION_STATE.UNDERGROUND);
                _anim.SetInteger(GL.anim, -1);
                StateFn = _STATE_P1Drake_UndergroundIdle;
                break;
            case DRAKE_STATE.EMERGING:
                _velocity.x = 0f;
                _sprite.transform.localPosition = Vector3.zero;
                PT2.sound_g.PlayUncommonSfx("p1_burrowing", _transform.position);
                _SetColliderBoxes(COLLISION_STATE.UNDERGROUND);
                _anim.SetInteger(GL.anim, 0);
                // Enabled after _SetColliderBoxes turns it off, so the drake moves and falls
                // during emergence while the hurtbox stays inactive until the "emerged" event.
                _platbox.enabled = true;

                RaycastHit2D raycast = Physics2D.Raycast(new Vector2(_transform.position.x, _transform.position.y), -Vector2.up, 4f, GL.mask_GROUND);
                if (raycast)
                {
                    // Snaps the drake so its origin sits 0.5 above the ground hit; for example a
                    // hit 1.2 below lowers it by 0.7. With no ground within 4 units it keeps its
                    // position.
                    _transform.position = new Vector3(_transform.position.x, _transform.position.y + 0.5f - raycast.distance, 0f);
                }

                StateFn = _STATE_P1Drake_Emerging;
                break;
            case DRAKE_STATE.EXPOSED_IDLE:
                _velocity.x = 0f;
                _SetColliderBoxes(COLLISION_STATE.REVEALED);
                _anim.SetInteger(GL.anim, 1);
                StateFn = _STATE_P1Drake_AboveGroundIdle;
                break;
            case DRAKE_STATE.WAIT_EXPOSED:
                _velocity.x = 0f;
                _SetColliderBoxes(COLLISION_STATE.REVEALED);
                _anim.SetInteger(GL.anim, 1);
                StateFn = _STATE_P1Drake_WaitExposed;
                break;
            case DRAKE_STATE.ROLLING_1:
                _transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x) ? GL.flipped_x : Vector3.one;
                // The sine wobble plays during the 0.3 s wind-up before ROLLING_2 starts moving.
                PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.25f, 0.2f, 1, 1, true);
                StateFn = _STATE_P1Drake_Rolling1;
                break;
            case DRAKE_STATE.ROLLING_2:
                _SetColliderBoxes(COLLISION_STATE.ROLLING);
                _anim.SetInteger(GL.anim, 4);

                if (PT2.gale_script.GetTransform().position.x > _transform.position.x)
                {
                    _transform.localScale = GL.flipped_x;
                    _hitbox.attack_stats.knock_back_angle = 110f;
                    // At 10 units per second for the 0.6 s of ROLLING_2, the roll covers about 6
                    // units before recovery begins to damp the speed.
                    _velocity.x = 10f;
                }
                else
                {
                    _transform.localScale = Vector3.one;
                    _hitbox.attack_stats.knock_back_angle = 80f;
                    _velocity.x = -10f;
                }
                PT2.sound_g.PlayUncommonSfx("p1_drake_squeak", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.01f));

                StateFn = _STATE_P1Drake_Rolling2;
                break;
            case DRAKE_STATE.SPITTING:
                _velocity.x = 0f;
                _SetColliderBoxes(COLLISION_STATE.REVEALED);
                _anim.SetInteger(GL.anim, 3);

                _transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x) ? GL.flipped_x : Vector3.one;
                StateFn = _STATE_P1Drake_Spitting;
                break;
            case DRAKE_STATE.EXPOSED_RECOVERY:
                _SetColliderBoxes(COLLISION_STATE.REVEALED);
                _anim.SetInteger(GL.anim, 1);
                StateFn = _STATE_P1Drake_IdleRecover;
                break;
            case DRAKE_STATE.HURT:
                _SetColliderBoxes(COLLISION_STATE.REVEALED);
                _anim.SetInteger(GL.anim, 2);
                _anim.ForceStateNormalizedTime(0f);
                // Starting at -0.5 makes IdleRecover wait 1.0 s after a hit, against 0.5 s after
                // EXPOSED_RECOVERY.
                _wait_time = -0.5f;
                StateFn = _STATE_P1Drake_IdleRecover;
                break;
            case DRAKE_STATE.SUBMERGING:
            case DRAKE_STATE.SUBMERGING_SLOPE:
                _SetColliderBoxes(COLLISION_STATE.UNDERGROUND);
                PT2.sound_g.PlayUncommonSfx("p1_unburrow", _transform.position);
                _velocity.x = 0f;
                _anim.SetInteger(GL.anim, 5);
                StateFn = _STATE_P1Drake_Submerging;

                if (drake_state == DRAKE_STATE.SUBMERGING_SLOPE)
                {
                    // On a slope the sprite is lowered by 0.1875 so the burrow animation sits into
                    // the incline.
                    _sprite.transform.localPosition = new Vector3(0f, -0.1875f, 0f);
                }
                else
                {
                    _sprite.transform.localPosition = Vector3.zero;
                }
                break;
            default:
                break;
        }
        return;
    }

    private void _STATE_P1Drake_IdleRecover()
    {
        // While airborne the state neither damps speed nor changes state, though _wait_time keeps
        // growing, so it transitions on the first grounded step after the delay.
        if (!_mover2.collision_info.below)
        {
            return;
        }

        // Damps knock-back or roll speed by 10% per grounded physics step.
        _velocity.x *= 0.9f;
        if (_wait_time > 0.5f)
        {
            RaycastHit2D raycast = Physics2D.Raycast(_transform.position, -Vector2.up, 1f, GL.mask_GROUND);
            if (raycast && raycast.collider.GetComponent<TerrainLogic>().terrain_type == TerrainLogic.TERRAIN_TYPE.SAND)
            {
                // Any normal that is not exactly vertical counts as a slope.
                if (Vector2.Angle(raycast.normal, Vector2.up) != 0f)
                {
                    _GoToState(DRAKE_STATE.SUBMERGING_SLOPE);
                }
                else
                {
                    _GoToState(DRAKE_STATE.SUBMERGING);
                }
            }
            else
            {
                // On non-sand ground, or with no ground within 1 unit, the drake stays above
                // ground and returns to idle.
                _GoToState(DRAKE_STATE.EXPOSED_IDLE);
            }
        }
        return;
    }

    private void _STATE_P1Drake_Spitting()
    {
        if (_wait_time > 1f)
        {
            _GoToState(DRAKE_STATE.EXPOSED_RECOVERY);
        }
        return;
    }

    private void _STATE_P1Drake_Rolling1()
    {
        if (_wait_time > 0.3f)
        {
            _GoToState(DRAKE_STATE.ROLLING_2);
        }
        return;
    }

    private void _STATE_P1Drake_Rolling2()
    {
        if (_wait_time > 0.6f)
        {
            _GoToState(DRAKE_STATE.EXPOSED_RECOVERY);
        }
        return;
    }

    private void _STATE_P1Drake_AboveGroundIdle()
    {
        if (_wait_time < 1f)
        {
            return;
        }

        // Weighted choice: with the player out of the 10 by 2 box, spitting wins 65 of 75 (about
        // 87%); with the player in view, rolling weighs 120, so spitting drops to 65 of 185 (about
        // 35%).
        float w_spit = 65f;
        float w_roll = 10f;
        bool player_visible = GL.E_SightBox(_transform.position, new Vector2(10f, 2f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER);
        if (player_visible)
        {
            w_roll += 110f;
        }

        float rstate = Random.value * (w_roll + w_spit);
        if (rstate < w_spit)
        {
            _GoToState(DRAKE_STATE.SPITTING);
        }
        else
        {
            _GoToState(DRAKE_STATE.ROLLING_1);
        }
        return;
    }

    private void _STATE_P1Drake_WaitExposed()
    {
        if (_wait_time < 0.2f)
        {
            return;
        }
        // Uses a flatter 10 by 1 box than AboveGroundIdle, so the player has to be nearly level
        // with the drake to wake it.
        Collider2D player_coll = GL.E_SightBox(_transform.position, new Vector2(10f, 1f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER);
        if (player_coll)
        {
            _GoToState(DRAKE_STATE.EXPOSED_IDLE);
        }
        return;
    }

    private void _STATE_P1Drake_UndergroundIdle()
    {
        if (_wait_time > 0.2f)
        {
            // Resetting the timer makes the player check run about every 0.2 s instead of every
            // step.
            _wait_time = 0f;
            if (GL.E_SightBox(_transform.position, new Vector2(20f, 10f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER))
            {
                _GoToState(DRAKE_STATE.EMERGING);
            }
        }
        return;
    }

    private void _STATE_P1Drake_Emerging()
    {
        if (_wait_time > 1.4f)
        {
            _GoToState(DRAKE_STATE.EXPOSED_IDLE);
        }
        return;
    }

    private void _STATE_P1Drake_Submerging()
    {
        _velocity.x = 0f;
        if (_wait_time > 2f)
        {
            // Either the drake leaves for good, or it reappears underground at a new random point
            // on one of its burrow segments.
            if (_escape_on_burrow)
            {
                gameObject.Recycle();
            }
            else
            {
                _P1Drake_RandomizeLocation();
                _GoToState(DRAKE_STATE.UNDERGROUND);
            }
        }
        return;
    }

    /// <summary>
    /// Part of the hitbox interface; the roll's hit outcomes change nothing here.
    /// </summary>
    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Do nothing
        return;
    }

    /// <summary>
    /// Returns true only on the hit that defeats the drake; a hit that leaves it alive, or one
    /// arriving after it was recycled, returns false.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
        _hp -= attack_result.final_damage_transferred;

        if (_hp <= 0)
        {
            // Not sure why this happens, but there seem to be rare cases where this class gets hit more than once
            if (ObjectPool.IsARecycled(gameObject))
            {
                return false;
            }

            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);

            PT2.camera_control.ActionShake(0.1f, 1f / 16f, 2);
            PT2.sound_g.PlayUncommonSfx("p1_drake_death", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.01f));
            // The carcass is thrown with 1.4 times the killing blow's knock-back and mirrored when
            // the blow points left.
            PT2.item_gen.CreateCarcass(-5, _transform.position, 1.4f * attack_result.knock_back, true, attack_result.knock_back.x < 0f, "P1_DRAKE");
            gameObject.Recycle();
            return true;
        }

        PT2.sound_g.PlayUncommonSfx("p1_drake_pain", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.3f, 2);

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, Vector2.one, DIRECTION.NONE, "4dd260");
        // Knock-back becomes the drake's velocity; IdleRecover then damps it once the drake is
        // grounded.
        _velocity = attack_result.knock_back;
        _GoToState(DRAKE_STATE.HURT);
        return false;
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate Unity's Time.deltaTime returns the fixed timestep, so timers and
        // physics advance by a constant step.
        _wait_time += Time.deltaTime;
        if (StateFn != null)
        {
            // The state method may call _GoToState, which resets the timer and changes collider
            // state before the movement below runs.
            StateFn();
        }

        if (!_platbox.enabled)
        {
            return;
        }

        // Gravity of -38 builds until vertical speed reaches the -15 limit.
        _velocity.y += _gravity * Time.deltaTime;
        if (_velocity.y < _terminal_vy)
        {
            _velocity.y = _terminal_vy;
        }

        _mover2.Move(_velocity * Time.deltaTime);
        if (_mover2.collision_info.above || _mover2.collision_info.below)
        {
            // Clears vertical speed on floor or ceiling contact so it does not keep building while
            // the drake rests on ground.
            _velocity.y = 0f;
        }
        return;
    }
}
