/*
 * Runs one pooled toad enemy in three variants as a small state machine. FixedUpdate calls
 * whichever method StateFn points at. _GoToState is the one place that resets the state clock,
 * sets the animation and swaps StateFn. The toad idles and scans for the player, tenses, jumps at
 * it and lands, or swims when deep in water. OnTriggerStay2D, the hit callbacks and sprite events
 * can move it into other states. InitializeP1Toad must run after Awake and before the first
 * FixedUpdate, because StateFn is null until it does.
 */
using UnityEngine;


[DisallowMultipleComponent]
public class GreenToadLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{

    /// <summary>
    /// Chosen by the toad_type argument: 0 is GREEN, 1 is ROCK, any other value is INVISI.
    /// </summary>
    private                 TOAD_VARIANT            _toad_variant;
    /// <summary>
    /// Base animator state for the variant (10, 20 or 30). The states add offsets to it: idle +0,
    /// prep +1, rising +2, falling +3, hurt +4, swim +5.
    /// </summary>
    int                     _anim_start_index;

    private                 BoxCollider2D           _platbox;
    private                 Hitbox                  _hitbox;
    private                 Hurtbox                 _hurtbox;
    /// <summary>
    /// The current state's per-step update. Only _GoToState assigns it. Its value is compared by
    /// reference to tell which state is active.
    /// </summary>
    private                 System.Action           StateFn;

    private                 Mover2                  _mover2;
    private                 Animator                _anim;
    private                 SpriteRenderer          _sprite;
    private                 Transform               _transform;
    private                 Transform               _target;
    
    private                 int                     hp;
    private                 int                     max_hp;
    private                 float                   _percent_submersed_in_water;
    private                 float                   _last_time_out_of_water;

    /// <summary>
    /// Seconds spent in the current state. FixedUpdate adds to it, _GoToState zeroes it, and a few
    /// states set it back on purpose.
    /// </summary>
    private                 float                   _wait_time;
    private                 int                     _last_hostile_sighting_count;

    /// <summary>
    /// Chooses the jump arc. True gives a high, short hop (vx ±4, vy 14.5); false gives a low, long
    /// one (vx ±9, vy 8).
    /// </summary>
    private                 bool                    _is_shaking;

    /// <summary>
    /// Both codes are only handed to the save file when the toad dies.
    /// </summary>
    private                 string                  _object_code;
    private                 string                  _defeated_GIS;


    /// <summary>
    /// Velocity in units per second. FixedUpdate scales it by the step time before passing it to
    /// Mover2.
    /// </summary>
    private                 Vector3                 _velocity;

    /// <summary>
    /// From an 8 upward launch, the toad reaches the -15 terminal fall speed after about (8+15)/38
    /// ≈ 0.6 seconds.
    /// </summary>
    private const           float                   _frog_gravity       = -38f;
    private const           float                   _frog_terminal_vy   = -15f;

    private enum            P1_TOAD_STATE           { IDLE, HURT, JUMP_PREP, JUMPING, TONGUE_ATK, SWIMMING }
    private enum            TOAD_VARIANT            { GREEN, ROCK, INVISI };
    private void Awake()
    {
        _velocity           = Vector3.zero;
        _transform          = transform;
        _platbox            = GetComponent<BoxCollider2D>();
        _anim               = GetComponentInChildren<Animator>();
        _sprite             = _anim.GetComponent<SpriteRenderer>();
        _mover2             = GetComponent<Mover2>();
        // Routes animation events from the child sprite to InformStringEvent and InformEvent
        // below.
        GetComponentInChildren<SpriteEventScript>().client          = this;
        _hurtbox            = GetComponentInChildren<Hurtbox>();
        _hitbox             = GetComponentInChildren<Hitbox>();

        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);

    }


    /// <summary>
    /// Resets a pooled toad for reuse. It sets the variant, look, facing, HP and combat stats, then
    /// picks the starting state. initial_behavior may be null, which starts in IDLE, or "aggroed",
    /// which targets the player and starts tensing. Any other string throws.
    /// </summary>
    public void InitializeP1Toad ( string object_code, string defeated_GIS, bool face_right ,  int toad_type = 0,  string initial_behavior = null )
    {
        if(toad_type == 0)
        {
            _toad_variant       = TOAD_VARIANT.GREEN;
            _anim_start_index   = 10;
        }
        else if(toad_type == 1)
        {
            _toad_variant       = TOAD_VARIANT.ROCK;
            _anim_start_index   = 20;
        }
        else
        {
            _toad_variant       = TOAD_VARIANT.INVISI;
            _anim_start_index   = 30;
        }

        _object_code                        = object_code;
        _defeated_GIS                       = defeated_GIS;
        _target                             = null;
        // Color.clear gives the invisible variant alpha 0 from the start. The other variants are
        // drawn fully opaque.
        _sprite.color                       = (_toad_variant == TOAD_VARIANT.INVISI) ? ( Color.clear ) : (Color.white);
        GL.ResolveSpriteRenderOrder(_sprite,GL.M_CreateSortOrder_GameObjects40s());
        
        bool    _AGGRO_INIT                 = false;
        if(initial_behavior != null)
        {
            if(initial_behavior == "aggroed") { _AGGRO_INIT = true; }
            else
            {
                throw new System.Exception("Unsupported initial_behavior requested of Toad. Culprit: " + initial_behavior);
            }
        }
        
        if(_AGGRO_INIT)
        {
            _target                         = PT2.gale_script.GetTransform();
            _GoToState ( P1_TOAD_STATE.JUMP_PREP );
        }
        else
        {
            _GoToState ( P1_TOAD_STATE.IDLE );
        }
        
        
        // A negative time means "Time.time minus this" already exceeds 0.5. The swim-entry
        // cooldown in OnTriggerStay2D therefore never blocks a freshly placed toad.
        _last_time_out_of_water             = -1f;

        _transform.localScale = (face_right) ? (Vector3.one) : (GL.flipped_x);
        // HP is the same 20 for every variant. Only defense and hide material differ below.
        max_hp                              = hp = 20;

        if(_toad_variant == TOAD_VARIANT.INVISI)
        {
            _hitbox.attack_stats            = DB.AT_map["p1_invis_toad_slam"];
            _hurtbox.defense                = 4;
            _hurtbox.hurtbox_material       = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
        }
        else if(_toad_variant == TOAD_VARIANT.ROCK)
        {
            _hitbox.attack_stats            = DB.AT_map["p1_rock_toad_slam"];
            _hurtbox.defense                = 4;
            _hurtbox.hurtbox_material       = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
        }
        else
        {
            _hitbox.attack_stats            = DB.AT_map["p1_toad_body_slam"];
            _hurtbox.defense                = 0;
            _hurtbox.hurtbox_material       = Hurtbox.HURTBOX_MATERIAL.HIDE;
        }
    }


    /// <summary>
    /// Every state except JUMP_PREP turns the hitbox off on entry. JUMP_PREP leaves it as it was.
    /// </summary>
    private void _GoToState(P1_TOAD_STATE new_state )
    {
        _wait_time                      = 0f;
        if(new_state != P1_TOAD_STATE.JUMP_PREP)
        {
            _hitbox.Deactivate          ( 0.05f );
        }
        
        switch(new_state)
        {
            case P1_TOAD_STATE.HURT:
                _anim.SetInteger        ( GL.anim_state,        _anim_start_index + 4 );
                StateFn                 = _P1_ToadState_Hurting;
                break;

            case P1_TOAD_STATE.IDLE:
                _anim.SetInteger        ( GL.anim_state,        _anim_start_index );
                StateFn                 = _P1_ToadState_Idle;
                break;

            case P1_TOAD_STATE.JUMP_PREP:
                _anim.SetInteger        ( GL.anim_state,        _anim_start_index + 1 );
                // A coin flip decides the next jump. Shaking leads to the high jump, and the red
                // puff leads to the low one. The invisible toad gets no puff, so its only tell is
                // the absence of shaking.
                if(Random.value > 0.5f)
                {
                    _is_shaking         =  true;
                    PT2.juicer.J_ShakeAdvanced ( _sprite.transform, Vector3.zero, 1f, 0.03125f, 0, true, LeanTweenType.linear);
                }
                else
                {
                    if(_toad_variant != TOAD_VARIANT.INVISI)
                    {
                        PT2.p_g.GenerateCustomParticles ( ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y+0.6f, 0f), -1, 0.5f*Vector2.one, DIRECTION.UP, GL.red_color );
                    }
                    _is_shaking         =  false;
                }
                StateFn                 = _P1_ToadState_Aggro;
                break;

            case P1_TOAD_STATE.JUMPING:
                // Needs _target to be set. IDLE only goes to JUMP_PREP with a target, and the
                // scan, the aggro start and swimming each assign one first. The jump is aimed at
                // the target's side, and the slam's knockback angle is mirrored to match.
                if(_target.position.x > _transform.position.x)
                {
                    _velocity.x         = 1f;
                    _transform.localScale = Vector3.one;
                    _hitbox.attack_stats.knock_back_angle   = 45f;
                }
                else
                {
                    _velocity.x         = -1f;
                    _transform.localScale   = GL.flipped_x;
                    _hitbox.attack_stats.knock_back_angle   = 135f;
                }
                // Deactivate ran above, so the slam hitbox is switched back on here, just after.
                _hitbox.Activate        ( 50f, 0f );
                if(_is_shaking)
                {
                    _velocity.x        *= 4f;
                    _velocity.y         = 14.5f;
                }
                else
                {
                    _velocity.x        *= 9f;
                    _velocity.y         = 8f;
                }
                _anim.SetInteger        ( GL.anim_state,        _anim_start_index + 2 );
                // Gives each variant its own voice pitch: 1.0 for green, a lower 0.8 for rock and
                // a higher 1.2 for invisible.
                float   _ptch           = (_toad_variant == TOAD_VARIANT.GREEN) ? (GL.M_RandomPitch(1f, 0.01f)) : ( ((_toad_variant == TOAD_VARIANT.ROCK)) ?  ( GL.M_RandomPitch(0.8f, 0.025f) ) :  ( GL.M_RandomPitch(1.2f, 0.01f) ) );
                PT2.sound_g.PlayUncommonSfx     ( "frog_croak",         _transform.position,    1f, 0.7f, _ptch );
                StateFn                 = _P1_ToadState_Jumping;
                break;

            case P1_TOAD_STATE.TONGUE_ATK:
                PT2.juicer.J_ShakeAdvanced ( _sprite.transform, Vector3.zero, 1f, 0.03125f, 0, true, LeanTweenType.linear);
                // A fixed animator state, not offset by variant. Only the invisible toad reaches
                // TONGUE_ATK, since the aggro step checks the variant first.
                _anim.SetInteger        ( GL.anim_state,        36 );
                // Faces the player directly rather than _target.
                _transform.localScale   = ((PT2.gale_script.GetTransform()).position.x > _transform.position.x) ? (Vector3.one) : (GL.flipped_x);
                PT2.sound_g.PlayUncommonSfx("p1_slime_prepare_atk",_transform.position,  1f, 0.7f, 0.8f);
                StateFn                 = _STATE_ToadTongueAtk;
                break;

            case P1_TOAD_STATE.SWIMMING:
                // Halves the carried horizontal speed so the toad doesn't shoot across the water
                // on entry.
                _velocity.x             *= 0.5f;
                _anim.SetInteger        ( GL.anim_state,        _anim_start_index + 5 );
                StateFn                 = _P1_ToadState_Swimming;
                break;
        }
        
        
    }

    /// <summary>
    /// Handles the child sprite's animation events. "about_to_be_devoured" stuns the toad,
    /// "devoured" returns it to the pool, and "tongue" strikes. Other messages are ignored.
    /// </summary>
    public void InformStringEvent(string message)
    {
        if(message == "about_to_be_devoured")
        {
            _GoToState      ( P1_TOAD_STATE.HURT );
            return;
        }
        else if(message == "devoured")
        {
            gameObject.Recycle ();
        }
        else if(message == "tongue")
        {
            PT2.sound_g.PlayUncommonSfx("p1_slime_attack",_transform.position,  1f, 0.7f, 0.8f);
            Hitbox.AttackStat   _at = DB.AT_map["p1_invisi_toad_tongue"];
            _at.knock_back_angle        = (_transform.localScale.x > 0f) ? (15f) : (165f);
            // The tongue is a short-lived borrowed hitbox, 2.6875 by 0.5. It is centred 1.5 units
            // ahead on the facing side and angled 15° to the right or 165° to the left.
            PT2.item_gen.BorrowHitbox   ( 0.10f, true, new Vector3(_transform.position.x + ((_transform.localScale.x > 0f) ? (1.5f) : (-1.5f)), _transform.position.y, 0f), new Vector2(2.6875f, 0.5f), _at, _transform, Hitbox.TEAM_ORIENTATION.ENEMY, 0f);
        }
    }

    public void InformEvent(int event_id)
    {
    }




    /// <summary>
    /// Looks through an 8 by 5 box on the facing side only. It needs the player in the box and no
    /// ground between them. On success the toad locks on and starts tensing; otherwise nothing
    /// changes and IDLE tries again next second.
    /// </summary>
    private void _ScanForTargetToAttack()
    {
        DIRECTION     detection_dir         = (_transform.localScale.x > 0f) ? DIRECTION.RIGHT : DIRECTION.LEFT;
        Collider2D  _detected_entity        = GL.E_SightBox ( _transform.position, new Vector2(8f, 5f), detection_dir, GL.mask_PLAYER );
        if( _detected_entity)
        {
            if(!GL.E_ObstacleBlockingSight(_transform.position, _detected_entity.transform.position, GL.mask_GROUND ) ) 
            {
                _target                     = _detected_entity.transform;
                _last_hostile_sighting_count = 0;
                _GoToState                  ( P1_TOAD_STATE.JUMP_PREP );
            }
        }
    }


    /// <summary>
    /// Chases the target sideways at 4 units/s² up to ±4 units/s, with no gravity. Vertical speed
    /// is damped by 0.9 each step. Buoyancy pushes toward half submersion: at 0.8 submerged,
    /// (0.8-0.5)*10 adds 3 units/s² upward.
    /// </summary>
    private void _P1_ToadState_Swimming()
    {
        if(_target == null)
        {
            _target                     =  PT2.gale_script.GetTransform();
        }
        if(_target.transform.position.x > _transform.position.x ) 
        {
            _transform.localScale       = Vector3.one;
            _velocity.x                += 4f * Time.deltaTime;
            if(_velocity.x > 4f) { _velocity.x = 4f; }
        }
        else
        {
            _velocity.x                -= 4f * Time.deltaTime;
            _transform.localScale       = GL.flipped_x;
            if(_velocity.x < -4f) { _velocity.x = -4f; }
        }
        _velocity.y                    *= 0.9f;
        float   _dif                    = _percent_submersed_in_water - 0.5f;
        _velocity.y                    += _dif * 10f * Time.deltaTime;

        // After 4 seconds it tries to leap out. If still at least 90% under, the clock drops to
        // 3.5 so it retries 0.5 seconds later.
        if(_wait_time > 4f)
        {
            if(_percent_submersed_in_water >= 0.9f)
            {
                _wait_time = 3.5f; 
            }
            else
            {
                // Forces the high jump so it clears the surface. Recording the exit time keeps
                // OnTriggerStay2D from pulling it straight back into SWIMMING for 0.5 seconds.
                _is_shaking             = true;
                _GoToState                  ( P1_TOAD_STATE.JUMPING );
                GL.E_GenerateWaterSplashViaBounds ( _transform.position, _platbox.bounds, false, 144, 1f, 0.4f );
                _last_time_out_of_water = Time.time;
            }
        }

    }


    private void _P1_ToadState_Jumping()
    {
        if(_velocity.y < 0f)
        {
            _anim.SetInteger        ( GL.anim_state,        _anim_start_index + 3 );
        }
        // The 0.2-second grace stops ground contact still reported at take-off from ending the
        // jump at once.
        if(_wait_time > 0.2f && _mover2.collision_info.below)
        {
            _GoToState              ( P1_TOAD_STATE.IDLE );
            // Water within 1 unit below the landing spot plays a splash sound. Otherwise only the
            // invisible toad kicks up a dust puff on each side.
            if ( Physics2D.Raycast( new Vector2(_transform.position.x, _transform.position.y), -Vector2.up, 1f, GL.mask_WATER ) )
            {
                PT2.sound_g.PlayCommonSfx(144, _transform.position, 1f, 0.6f, GL.M_RandomPitch(1f, 0.1f));
            }
            else
            {
                if(_toad_variant == TOAD_VARIANT.INVISI)
                {
                    PT2.p_g.GenerateCustomParticles ( ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.4f, _transform.position.y - 0.5f, 0f), -1, new Vector2(0.5f, 0.5f), DIRECTION.LEFT );
                    PT2.p_g.GenerateCustomParticles ( ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.4f, _transform.position.y - 0.5f, 0f), -1, new Vector2(0.5f, 0.5f), DIRECTION.RIGHT );

                }
            }
        }
    }
    

    private void _STATE_ToadTongueAtk()
    {
        // Brings the invisible toad into view during the tongue attack by raising alpha 0.025 per
        // step. _HandleInvisibility skips this state, so the fade out doesn't fight it.
        _sprite.color               = new Color( 1f, 1f, 1f, Mathf.MoveTowards ( _sprite.color.a, 1f, 0.025f ) );
        if(_wait_time > 2f)
        {
            _GoToState              ( P1_TOAD_STATE.JUMP_PREP );
        }
    }


    private void _P1_ToadState_Aggro()
    {
        _velocity.x                 = 0f;
        // Holds still for half a second of tensing before acting.
        if(_wait_time < 0.5f)
        {
            return;
        }
        
        if(_toad_variant == TOAD_VARIANT.INVISI)
        {
            if ( GL.E_SightBox ( _transform.position, new Vector2(5.5f, 1f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER )  && Random.value < 1.65f)
            {
                _GoToState              ( P1_TOAD_STATE.TONGUE_ATK );
                return;
            }
        }
        
            
        _GoToState                      ( P1_TOAD_STATE.JUMPING );
    }


    /// <summary>
    /// Acts once per second. Zeroing the clock here repeats the scan every second without leaving
    /// the state.
    /// </summary>
    private void _P1_ToadState_Idle()
    {
        _velocity.x = 0f;
        if(_wait_time <  1f)
        {
            return;
        }
        _wait_time = 0f; 
        if(_target == null)
        {
            _ScanForTargetToAttack();
        }
        else
        {
            _GoToState                  ( P1_TOAD_STATE.JUMP_PREP );
        }
    }

    private void _P1_ToadState_Hurting()
    {
        // Friction of 0.87 per step applies only on the ground. The stun ends after 1 second, and
        // only once landed, so a toad knocked into the air stays stunned until it touches down.
        if(_mover2.collision_info.below)
        {
            _velocity.x                 *= 0.87f;
        }
        if(_wait_time > 1f && _mover2.collision_info.below)
        {
            _GoToState                  ( P1_TOAD_STATE.IDLE );
        }
    }

    /// <summary>
    /// Updates the submersion level while overlapping a water trigger. Deeper than 60% switches to
    /// SWIMMING, unless the toad is already swimming or left the water under 0.5 seconds ago.
    /// </summary>
    private void OnTriggerStay2D(Collider2D other)
    {
        if(other.gameObject.layer == GL.num_layer_WATER)
        {
            _percent_submersed_in_water = GL.C_GetWaterSubmersionPercent ( _platbox.bounds, other.bounds );
            if( (_percent_submersed_in_water > 0.6f) && (Time.time - _last_time_out_of_water > 0.5f))
            {
                if(StateFn == _P1_ToadState_Swimming)
                {
                    return;
                }
                _GoToState ( P1_TOAD_STATE.SWIMMING );
                // No splash in the first half-second after the level loads, so toads placed in
                // water don't all splash at once.
                if(Time.time - LevelBuildLogic.time_level_loaded > 0.5f)
                {
                    GL.E_GenerateWaterSplashViaBounds ( _transform.position, _platbox.bounds, false, 141, 1f, 0.4f );
                }
            }
        }
    }
    private bool _InWaterState()
    {
        return (StateFn == _P1_ToadState_Swimming);
    }





    /// <summary>
    /// The order matters. The state runs first so its velocity changes apply this step. Gravity,
    /// the fall clamp, the move and the ceiling or floor stop follow. Swimming skips gravity but is
    /// still clamped.
    /// </summary>
    private void FixedUpdate()
    {
        _wait_time                       += Time.deltaTime;
        StateFn                         ();


        if(_toad_variant == TOAD_VARIANT.INVISI)
        {
            _HandleInvisibility         ();
        }


        if(!_InWaterState())
        {
            _velocity.y                 += _frog_gravity * Time.deltaTime;
        }
        if(_velocity.y < _frog_terminal_vy)
        {
            _velocity.y                 = _frog_terminal_vy;
        }
        _mover2.Move                    ( _velocity * Time.deltaTime );
        if(_mover2.collision_info.above || _mover2.collision_info.below)
        {
            _velocity.y                 = 0f;
        }
    }

    /// <summary>
    /// Returns true only when this hit kills the toad. It returns false for a survived hit and for
    /// a toad already back in the pool.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        PT2.item_gen.DisplayNumber ( _transform.position, attack_result.final_damage_transferred, (DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL) );
        hp                             -= attack_result.final_damage_transferred;
        if (hp <= 0)
		{
            // A lethal hit on a toad already back in the pool returns before the death handling.
            // The save write, carcass, loot and recycle then don't repeat.
            if(ObjectPool.IsARecycled(gameObject))
            {
                return false;
            }
			PT2.save_file.OC_WriteAndDoGisCmd	( _object_code, _defeated_GIS, _transform.position );
			PT2.camera_control.ActionShake		( 0.1f, 0.0625f, 2 );
			// The rock toad dies in a lower voice; the other two share the normal pitch.
			PT2.sound_g.PlayUncommonSfx			( "frog_die",           _transform.position,    1f, 0.7f, (_toad_variant == TOAD_VARIANT.ROCK) ? ( GL.M_RandomPitch(0.8f, 0.025f) ) : ( GL.M_RandomPitch(1f, 0.01f) ) );
            if(_toad_variant == TOAD_VARIANT.GREEN)
            {
			    // The carcass flies off at 1.4 times the killing knockback. The loot table is
			    // chosen by variant.
			    PT2.item_gen.CreateCarcass          ( -4,   _transform.position,    1.4f*attack_result.knock_back );
                PT2.item_gen.DropLoot               ( _transform.position, "P1_TOAD" );
            }
            else if(_toad_variant == TOAD_VARIANT.ROCK)
            {
			    PT2.item_gen.CreateCarcass          ( -63,   _transform.position,    1.4f*attack_result.knock_back );
                PT2.item_gen.DropLoot               ( _transform.position, "P1_ROCK_TOAD" );
            }
            else
            {
			    PT2.item_gen.CreateCarcass          ( -72,   _transform.position,    1.4f*attack_result.knock_back );
                PT2.item_gen.DropLoot               ( _transform.position, "P1_INVISI_TOAD" );
            }
			gameObject.Recycle	                ();
			return true;
		}
        if(_toad_variant == TOAD_VARIANT.INVISI)
        {
            // Taking a hit fully reveals the invisible toad, which then fades out again through
            // _HandleInvisibility.
            _sprite.color                             = new Color(1f, 1f, 1f, 1f);
        }
        PT2.juicer.J_ShakeZero ( _sprite.transform, 0.5f, 0.0625f );
        PT2.p_g.GenerateCustomParticles ( ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, Vector2.one, DIRECTION.NONE, "4dd260" );
        // The knockback replaces the velocity outright, and HURT lets friction bleed it off. An
        // unaware toad that gets hit locks onto the player. After recovering in IDLE it starts
        // tensing within a second.
        _velocity                       = attack_result.knock_back;
        _GoToState                      ( P1_TOAD_STATE.HURT );
        if(_target == null)
        {
            _target                     =  PT2.gale_script.GetTransform();
        }

        
        return false;
        
    }


    /// <summary>
    /// Lowers alpha by 0.015 per physics step, so a fully revealed toad vanishes after about 67
    /// steps. It stops at 0 and pauses during the tongue attack.
    /// </summary>
    private void _HandleInvisibility()
    {

        if((_sprite.color.a == 0f) || StateFn == _STATE_ToadTongueAtk) { return; }
        _sprite.color               = new Color( 1f, 1f, 1f, Mathf.MoveTowards ( _sprite.color.a, 0f, 0.015f ) );
    }

    /// <summary>
    /// Called after this toad's own attacks land. A hit of 9 or more damage only plays the poison
    /// effect and returns, leaving the hitbox on.
    /// </summary>
    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
        if(attack_result.final_damage_transferred >= 9)
        {
			PT2.sound_g.PlayUncommonSfx ( "p1_poison_creep", _transform.position, 1f, 0.5f, (GL.M_RandomPitch(1.2f, 0.05f)) );
            if(attack_result.damaged_party != null)
            {
                PT2.p_g.GenerateCustomParticles ( ParticleGenerator.C_PART.P1_CLOUD, attack_result.damaged_party.transform.position, 1, Vector2.one, DIRECTION.UP, "00ff00" );
            }
            return;
        }

        // The slam hitbox goes off at once after it connects with the player's own hurtbox or with
        // a liftable object.
        if(attack_result.collided_layer_mask == GL.mask_HURTBOX && attack_result.damaged_party ==  PT2.gale_script.GetGaleObject ( GALE_OBJ_REQ.HURTBOX_GAME_OBJ ).GetComponent<Hurtbox>())
        {
            _hitbox.Deactivate      ( 0f );
        }

        if ( attack_result.collided_layer_mask == GL.mask_LIFTABLE )
        {
            _hitbox.Deactivate      ( 0f );
        }
    }
}
