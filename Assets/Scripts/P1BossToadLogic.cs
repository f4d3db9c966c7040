/*
 * Runs a boss toad fight as a state machine. _GoToState does the one-time setup for each
 * BOSS_TOAD_STATE and stores a per-state method in StateFn, which FixedUpdate calls each fixed
 * step before it applies gravity and moves through Mover2. Every transition zeroes the time and
 * step counters, so each state method reads _wait_time or _misc_counter to decide when to move on.
 * A fight goes from sleep through a wake-up roar into jump sessions of four hops and a super jump.
 * It then runs a suction attack that can pull the player, items and slimes into a five-slot
 * gullet, with spitting, confusion and pain as branches. Damage comes in through
 * ReceiveAttackResult and animation events through InformEvent; once hp is zero or less, the next
 * transition is redirected into an escape that drops boulders, saves the win and recycles the
 * object.
 */
using UnityEngine;

/// <summary>
/// Implements IOwnHurtbox, IMessageInterface and IGaleJumpable, so hurtbox results, sprite events
/// and Gale's jumps all reach this object. Every state method below assumes Awake and
/// Initialize_BossToad have already run.
/// </summary>
public class P1BossToadLogic : MonoBehaviour, IOwnHurtbox, IMessageInterface, IGaleJumpable 
{
    /// <summary>
    /// States set up by _GoToState. NOTHING, and any unlisted value, clears StateFn, which halts
    /// all state logic and makes ReceiveAttackResult ignore ordinary hits. START_NEW_JUMP_SESSION
    /// never stays current: it resets the hop count and re-enters as JUMP_1. SUPER_JUMP_n and
    /// JUMP_n share their setup and state methods and differ only through _super_jumping_to_center.
    /// </summary>
    enum BOSS_TOAD_STATE
    {
        NOTHING,
        SLEEP,
        WAKEUP_ROAR,
        IDLE,
        TURN,
        DELAY_BEFORE_NEW_JUMP_SESSION,
        START_NEW_JUMP_SESSION,
        SUPER_JUMP_1,
        SUPER_JUMP_2,
        SUPER_JUMP_3,
        SUPER_JUMP_4,
        JUMP_1,
        JUMP_2,
        JUMP_3,
        JUMP_4,
        SUCTION_1,
        SUCTION_2,
        SUCTION_3,
        DEVOUR_1,
        DEVOUR_2,
        DEVOUR_3,
        DEVOUR_4,
        SPIT_PREPARE,
        SPIT_SINGLE,
        SPIT_DOUBLE,
        CONFUSED_1,
        CONFUSED_2,
        CONFUSED_3,
        PAIN,
        DEFEAT_PETRIFICATION,
        DEFEAT_ESCAPE_1,
        DEFEAT_ESCAPE_2
    };

    //*** OTHER SCRIPTS >>
    private BoxCollider2D _platbox_floor; 
    private CircleCollider2D _platbox_top_circle;
    /// <summary>
    /// _platbox_floor and this rectangle are the first and second BoxCollider2D on the object,
    /// taken in component order in Awake. _AdjustPlatbox resizes the rectangle and the circle for
    /// each pose. The suction pull disables the rectangle and the floor box around its area
    /// queries.
    /// </summary>
    private BoxCollider2D _platbox_top_rect;

    /// <summary>
    /// Found by child name in Awake. Front and back deal stomp or super stomp damage only during a
    /// jump's falling stage. The wind box is activated on every landing and by animation events 2
    /// and 3.
    /// </summary>
    private Hitbox _hitbox_front; private Hitbox _hitbox_back; private Hitbox _hitbox_wind_all;
    /// <summary>
    /// The front hurtbox is switched off in the three suction states and back on in any other.
    /// _AdjustHurtboxes sets the materials and limb numbers of both.
    /// </summary>
    private Hurtbox _hurtbox_front; private Hurtbox _hurtbox_back;

    //*** HELPFUL >>
    private System.Action StateFn;
    /// <summary>
    /// StateFn, above, is the current state's per-step method. FixedUpdate calls it, and the code
    /// throughout compares it by identity to ask which state is current. Mover2's
    /// collision_info.below and above flags drive the landing checks and the vertical speed reset.
    /// </summary>
    private Mover2 _mover2;
    private Animator _anim;
    private SpriteRenderer _sprite;
    private Transform _transform;
    /// <summary>
    /// Inhale loop requested in Initialize_BossToad and played on SUCTION_1. Suction end, devour,
    /// confusion, bomb damage and the escape all stop it.
    /// </summary>
    private LoopingAudioLogic _my_looping_audio;

    //*** CONFIGURABLES >>
    private float _scalar = 1.0f;
    /// <summary>
    /// Gravity in units per second squared, added to _velocity.y each fixed step; the escape sets
    /// it to 0. Falls clamp at _terminal_vy, or at _super_jump_terminal_vy while
    /// _super_jumping_to_center is set, so a super jump can drop at 50 units/s against 15 for a
    /// hop. _scalar, above, is the instance scale and multiplies most offsets.
    /// </summary>
    private float _gravity = -38.0f;
    private float _terminal_vy = -15.0f;
    private float _super_jump_terminal_vy = -50.0f;

    //*** DATA >>
    private Vector3 _velocity;

    /// <summary>
    /// Field edges, set inward from the move range string. A super jump lands at their midpoint x.
    /// _field_leftside.y serves as the floor height for warning symbols and dropped hazards.
    /// </summary>
    private Vector3 _field_leftside;
    private Vector3 _field_rightside;

    //*** SUPPORT >>
    private EnemyHealthHudLogic _my_health_bar;
    /// <summary>
    /// hp can reach zero or below inside ReceiveAttackResult or the bomb damage without any
    /// immediate state change. The defeat branch only fires in the next _GoToState.
    /// </summary>
    private int hp;
    private int max_hp;
    /// <summary>
    /// Swallowed slimes, capped at 5 when added and spent by SPIT_SINGLE and SPIT_DOUBLE. Only a
    /// positive count leads to spitting.
    /// </summary>
    private int _fruits_in_gullet;
    /// <summary>
    /// Normal landings since the session began. Once it exceeds 3, the next launch is a super jump.
    /// </summary>
    private int _num_times_jumped;
    /// <summary>
    /// Set on entering JUMP_1 or SUPER_JUMP_1. It picks the super or normal branch in every later
    /// jump stage, the terminal fall speed and the breath pitch.
    /// </summary>
    private bool _super_jumping_to_center;

    /// <summary>
    /// Cleared when CONFUSED_3 starts, so only the first hit there plays the pain reaction.
    /// </summary>
    private bool _hit_while_confused;
    /// <summary>
    /// Volleys fired by _DropThingsOnField; the chain stops queuing itself once this reaches 6.
    /// </summary>
    private int _num_dropped_things;

    /// <summary>
    /// _wait_time is the seconds since the current state began and _misc_counter its fixed steps.
    /// _GoToState zeroes both, and each state method uses whichever suits it.
    /// </summary>
    private float _wait_time;
    private int _misc_counter;

    /// <summary>
    /// Running counters that choose the hazard type in _SpawnFallingHazard. Neither
    /// Initialize_BossToad nor _GoToState resets them, so the pattern carries on across volleys.
    /// </summary>
    private int _item_type_to_spawn;
    private int _item_type_to_spawn2;
    private float _debug_jump_duration;

    /// <summary>
    /// Five slots for objects being pulled into the mouth; null marks a free slot.
    /// </summary>
    private Transform[] _items_for_gullet;

    /// <summary>
    /// Caches components and makes the sprite's event script send its events to InformEvent.
    /// </summary>
    private void Awake()
    {
        tag = GL.tag_enemy_wall;

        _velocity = Vector3.zero;
        _transform = transform;
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _mover2 = GetComponent<Mover2>();
        GetComponentInChildren<SpriteEventScript>().client = this;
        
        var boxes = GetComponents<BoxCollider2D>();
        _platbox_floor = boxes[0]; 
        _platbox_top_rect = boxes[1];
        _platbox_top_circle = GetComponent<CircleCollider2D>();

        // Scans only direct children, matched by exact name, and skips any other name. The three
        // hitbox children must exist, because their attack stats are assigned right after this
        // loop.
        foreach (Transform child in _transform)
        {
            if (child.name == "HitboxFront")
            {
                _hitbox_front = child.GetComponent<Hitbox>();
            }
            else if (child.name == "HitboxBack")
            {
                _hitbox_back = child.GetComponent<Hitbox>();
            }
            else if (child.name == "HitboxWindAll")
            {
                _hitbox_wind_all = child.GetComponent<Hitbox>();
            }
            else if (child.name == "HurtboxFront")
            {
                _hurtbox_front = child.GetComponent<Hurtbox>();
            }
            else if (child.name == "HurtboxBack")
            {
                _hurtbox_back = child.GetComponent<Hurtbox>();
            }
        }

        // Both side hitboxes start with stomp stats. Each descent later swaps them between stomp
        // and super stomp.
        _hitbox_front.attack_stats = DB.AT_map["p1_boss_toad_stomp"];
        _hitbox_back.attack_stats = DB.AT_map["p1_boss_toad_stomp"];
        _hitbox_wind_all.attack_stats = DB.AT_map["p1_boss_toad_wind"];

        _items_for_gullet = new Transform[5];
    }

    //*** CALLED BY EVENT MANAGER
    public void Initialize_BossToad(string object_code, string defeated_GIS, float scale, bool face_right, string move_range_instructions)
    {
        // Called by the event manager after Awake. face_right picks the flipped scale.
        // move_range_instructions must hold at least two comma-separated vectors, left edge first,
        // and each edge is moved 0.4 units inward: edges at x 30 and 80 become 30.4 and 79.6.
        _scalar = scale;
        _transform.localScale = face_right ? _scalar * GL.flipped_x : _scalar * Vector3.one;

        string[] range = move_range_instructions.Split(new char[1] { ',' });
        _field_leftside = PT2.GIS_ParseVec(range[0]) + new Vector3(0.4f, 0, 0);
        _field_rightside = PT2.GIS_ParseVec(range[1]) + new Vector3(-0.4f, 0, 0);

        // Enemy rule, with one-way platforms and liftables taken out of what the toad collides
        // with. The same pair is removed again each time the rule is reset.
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY);
        _mover2.ModifyCollisionRule(GL.mask_OWP | GL.mask_LIFTABLE, false);       
        _AdjustPlatbox(1);
        _fruits_in_gullet = 0;

        // Full health of 300. Gravity is restored here because the escape sequence sets it to 0.
        max_hp = hp = 300;
        _gravity = -38;

        // The inhale loop follows the toad; only SUCTION_1 starts it.
        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow(_transform);
        _my_looping_audio.SetUp(false, 0, "p1_boss_inhale", false, 1, 0.3f, 1, 50, true);

        // Sets the normal hurtbox materials, an empty gullet and zero velocity, then sleeps until
        // the player comes near or a hit lands.
        _AdjustHurtboxes(false);
        _ClearSuctionedThings();

        _velocity = Vector2.zero;
        _GoToState(BOSS_TOAD_STATE.SLEEP);
    }

    private void _AdjustPlatbox(int profile)
    {
        // Profile 1 is the tall pose, used at init and before each landing. Profile 0, from
        // animation event 0, shortens the rectangle to 2 and lowers the circle. Any other value,
        // such as the one sent by event 10, gives the lowest pose: a 1.6 rectangle with the
        // hurtbox dropped to -0.35.
        if (profile == 0)
        {
            _hurtbox_front.SetColliderSize(new Vector2(2.75f, 2.5f), new Vector2(-0.905f, 0.1f));
            _platbox_top_rect.size = new Vector2(2.7f,2f);
            _platbox_top_rect.offset = new Vector2(-0.94f, 0.1f);
            _platbox_top_circle.radius = 1f;
            _platbox_top_circle.offset = new Vector2(0.8f, -0.18f);
        }
        else if (profile == 1)
        {
            _hurtbox_front.SetColliderSize(new Vector2(2.75f, 2.5f), new Vector2(-0.905f, 0.1f));
            _platbox_top_rect.size = new Vector2(2.7f,2.5f);
            _platbox_top_rect.offset = new Vector2(-0.94f, 0.1f);
            _platbox_top_circle.radius = 1f;
            _platbox_top_circle.offset = new Vector2(0.8f, 0f);
        }
        else
        {
            _hurtbox_front.SetColliderSize(new Vector2(2.75f, 2.5f), new Vector2(-0.905f, -0.35f));
            _platbox_top_rect.size = new Vector2(2.7f, 1.6f);
            _platbox_top_rect.offset = new Vector2(-0.94f, 0.0f);
            _platbox_top_circle.radius = 1f;
            _platbox_top_circle.offset = new Vector2(0.8f, -0.18f);
        }
    }

    private void _GoToState(BOSS_TOAD_STATE new_state)
    {
        // Both timers reset first, so each state method measures from its own entry, including
        // states entered through the recursive call.
        _wait_time = 0;
        _misc_counter = 0;
        bool suctioning = new_state == BOSS_TOAD_STATE.SUCTION_1 || new_state == BOSS_TOAD_STATE.SUCTION_2 || new_state == BOSS_TOAD_STATE.SUCTION_3;
        // Every transition sets the front hurtbox: off in any suction state, on otherwise.
        _hurtbox_front.Activate(!suctioning);

        // Defeat check on every transition. Once hp is zero or less, Gale is spat out if
        // swallowed, the gullet is emptied, and any target other than the three defeat states
        // becomes DEFEAT_ESCAPE_1. For example, a bomb that leaves hp at -20 still sends the toad
        // to PAIN; when PAIN ends, its request for a jump session is turned into the escape.
        if (hp <= 0)
        {
            _SpitOutGale();
            _ClearSuctionedThings();

            if (new_state != BOSS_TOAD_STATE.DEFEAT_ESCAPE_1
            && new_state != BOSS_TOAD_STATE.DEFEAT_ESCAPE_2
            && new_state != BOSS_TOAD_STATE.DEFEAT_PETRIFICATION)
            {
                new_state = BOSS_TOAD_STATE.DEFEAT_ESCAPE_1;
            }
        }
        
        // StateFn still holds the outgoing state here. So leaving the delay state by any route,
        // confusion included, fades the light raised on entry back to 0.
        if (StateFn == _STATE_DelayBeforeJumpSession)
        {
            PT2.GIS_ProcessInstructions("light_change,fruit_light,intensity$0,time$1",_transform.position);
        }

        // Sampled once before the switch; true when Gale is to the right of the toad.
        var gale_facing_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;

        switch(new_state)
        {
            case BOSS_TOAD_STATE.NOTHING:
            default:
                StateFn = null;
                break;
            
            case BOSS_TOAD_STATE.SLEEP:
                _anim.SetInteger(GL.anim, 17);
                StateFn = _STATE_Sleep;
                break;
            
            case BOSS_TOAD_STATE.WAKEUP_ROAR:
                _anim.SetInteger(GL.anim, 18);
                PT2.sound_g.PlayUncommonSfx("p1_boss_sniff", _transform.position, 1, 0.0f, 1, 0);
                PT2.GIS_ProcessInstructions("GIS_PAK,1",_transform.position);
                StateFn = _STATE_WakeupRoar;
                break;
            
            case BOSS_TOAD_STATE.IDLE:
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_Idle;
                break;
            
            case BOSS_TOAD_STATE.TURN:
                _anim.SetInteger(GL.anim, 5);
                StateFn = _STATE_Turn;
                break;

            case BOSS_TOAD_STATE.DELAY_BEFORE_NEW_JUMP_SESSION:
                _anim.SetInteger(GL.anim, 18);
                PT2.sound_g.PlayUncommonSfx("p1_boss_sniff", _transform.position, 1, 0.0f, 1, 0);
                PT2.GIS_ProcessInstructions("light_change,fruit_light,intensity$1.3,time$1",_transform.position);
                PT2.sound_g.PlayGlobalUncommonSfx("hint_bell",1,1,2);
                StateFn = _STATE_DelayBeforeJumpSession;
                break;

            // Resets the hop count and recurses. The nested call resets the timers again and sets
            // StateFn, so this case has nothing else to do.
            case BOSS_TOAD_STATE.START_NEW_JUMP_SESSION:
                _num_times_jumped = 0;
                _GoToState(BOSS_TOAD_STATE.JUMP_1);
                break;

            case BOSS_TOAD_STATE.SUPER_JUMP_1:
            case BOSS_TOAD_STATE.JUMP_1:
                // Both launches share this crouch; the flag set here steers every later jump
                // stage.
                _super_jumping_to_center = (new_state == BOSS_TOAD_STATE.SUPER_JUMP_1);
                _anim.SetInteger(GL.anim, 1);
                StateFn = _STATE_JumpAtk1;
                break;
            
            case BOSS_TOAD_STATE.SUPER_JUMP_2:
            case BOSS_TOAD_STATE.JUMP_2:
                // A super jump goes straight up at 40 units/s. Against -38 gravity it peaks after
                // about 1.05 s, which is when _STATE_JumpAtk2 moves on.
                if (new_state == BOSS_TOAD_STATE.SUPER_JUMP_2)
                {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_jump", _transform.position, 1, 0.1f, 0.5f, 0);
                    PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.5f, 0.2f, 
                        1, 0, true, LeanTweenType.linear);
                    _velocity.y = 40;
                    _velocity.x = 0;
                }
                else
                {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_jump", _transform.position, 1, 0.3f, 1, 0);
                    PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.5f, 0.15f, 
                        1, 0, true, LeanTweenType.linear);
                    // A hop rises at 22 and aims at Gale. The horizontal gap is spread over 1.18 s
                    // of constant sideways travel, then clamped to 17.5. For example, Gale 10
                    // units to the right gives 8.47; 30 units to the right gives 25.4, which is
                    // clamped to 17.5.
                    _velocity.y = 22;
                    var x_diff = PT2.gale_script.GetTransform().position.x - _transform.position.x;
                    _velocity.x = x_diff / 1.18f;
                    var max_x_spd = 17.5f;
                    if (_velocity.x > max_x_spd)
                        _velocity.x = max_x_spd;
                    if (_velocity.x < -max_x_spd)
                        _velocity.x = -max_x_spd;

                    // Turns to face Gale at takeoff.
                    _transform.localScale = (gale_facing_right) 
                        ? _scalar * GL.flipped_x
                        : _scalar * Vector3.one;

                }

                _debug_jump_duration = 0f;
                _anim.SetInteger(GL.anim, 2);
                // Ghost rule while airborne, again without one-way platforms and liftables. The
                // landing states restore TEAM_ENEMY.
                _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
                _mover2.ModifyCollisionRule(GL.mask_OWP | GL.mask_LIFTABLE, false);

                StateFn = _STATE_JumpAtk2;
                break;
            
            case BOSS_TOAD_STATE.SUPER_JUMP_3:
            case BOSS_TOAD_STATE.JUMP_3:

                // At the peak of a super jump the toad is teleported to the middle of the field,
                // 50 units higher, and falls from there at up to 50 units/s. Five warning
                // triangles mark the floor at -5.5, -2.75, 0, 2.75 and 5.5 from that center x.
                if (new_state == BOSS_TOAD_STATE.SUPER_JUMP_3)
                {
                    _transform.position = new Vector3(_field_leftside.x + (_field_rightside.x - _field_leftside.x)/2.0f,
                        _transform.position.y + 50, 0);

                    if (PT2.gale_script.GetTransform().position.x > _transform.position.x)
                    {
                        _transform.localScale = _scalar * GL.flipped_x;
                    }
                    else
                    {
                        _transform.localScale = _scalar * Vector3.one;
                    }

                    _velocity.y = -17;
                
                    PT2.sound_g.PlayGlobalUncommonSfx("p1_warning_beep",0.6f,1f,2);
                    for (int i = 0; i < 5; i++)
                    {
                        var obj = PT2.item_gen.DisplaySymbol(
                            new Vector3(_transform.position.x-5.5f + i*2.75f,_field_leftside.y,0), 
                            DamageNumberLogic.SYMBOL.WARNING_TRIANGLE,
                            DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED);

                        obj.MOD_SetGoalScaleSize(1.1f).MOD_AddDuration(0.5f);
                    }

                    // The falling stage uses super stomp stats for a super jump and stomp stats
                    // otherwise. The knockback angles are then written onto those stats.
                    _hitbox_front.attack_stats = DB.AT_map["p1_boss_toad_super_stomp"];
                    _hitbox_back.attack_stats = DB.AT_map["p1_boss_toad_super_stomp"];
                }
                else
                {
                    _hitbox_front.attack_stats = DB.AT_map["p1_boss_toad_stomp"];
                    _hitbox_back.attack_stats = DB.AT_map["p1_boss_toad_stomp"];
                }

                // Back to the tall collider pose before landing.
                _AdjustPlatbox(1);

                // The two angles mirror with the x scale, 170 and 10, so the front and back boxes
                // always push in opposite directions.
                if (_transform.localScale.x > 0)
                {
                    _hitbox_front.attack_stats.knock_back_angle = 170;
                    _hitbox_back.attack_stats.knock_back_angle = 10;
                }
                else
                {
                     _hitbox_front.attack_stats.knock_back_angle = 10;
                    _hitbox_back.attack_stats.knock_back_angle = 170;
                }

                _hitbox_front.Activate();
                _hitbox_back.Activate();

                _anim.SetInteger(GL.anim, 3);
                StateFn = _STATE_JumpAtk3;
                break;
            
            case BOSS_TOAD_STATE.SUPER_JUMP_4:
            case BOSS_TOAD_STATE.JUMP_4:
                // Shared landing steps: solid collision returns, the falling-stage hitboxes end,
                // Gale is unstuck from enemy collisions, the wind box fires and Gale is sent the
                // shock wave stun command.
                _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY);
                _mover2.ModifyCollisionRule(GL.mask_OWP | GL.mask_LIFTABLE, false);

                _velocity.x = 0;
                _hitbox_front.Deactivate(); _hitbox_back.Deactivate();
                PT2.gale_script.SendGaleCommand(GALE_CMD.UNSTICK_ENEMY_COLLISIONS);
                _hitbox_wind_all.Activate(0.1f);
                PT2.gale_script.SendGaleCommand(GALE_CMD.SHOCK_WAVE_STUN);

                if (new_state == BOSS_TOAD_STATE.SUPER_JUMP_4)
                {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_stomp", _transform.position,1,0.2f,0.65f,0f);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST,_transform.position,4);
                    _PuffSmoke(0);
                    PT2.juicer.J_ScaleSineWobble(_sprite.transform,0.5f,0.075f,2);
                    PT2.camera_control.ActionRotate(0.4f,8.5f,2.0f,false);
                    PT2.camera_control.ActionShake(1.2f,0.12f,2,0,false);
                    _anim.SetInteger(GL.anim, 4);

                    // Great wind hitbox, 5.9 by 5.9 and centered 2 units below the toad. Its angle
                    // is 20 when Gale is to the right and 160 otherwise.
                    var hitbox_stats = DB.AT_map["p1_boss_toad_great_wind"];

                    if (PT2.gale_script.GetTransform().position.x > _transform.position.x) // enemy faces right
                    {
                        hitbox_stats.knock_back_angle = 20;
                    }
                    else
                    {
                        hitbox_stats.knock_back_angle = 160;
                    }

                    PT2.item_gen.BorrowHitbox(0.1f,false,_transform.position + new Vector3(0,-2,0),
                        new Vector2(5.9f,5.9f), // size
                        hitbox_stats,_transform,Hitbox.TEAM_ORIENTATION.ENEMY);
                    

                    // Every spawned slime and puzzle fruit is told it was killed by the boss
                    // before the new hazards start to fall.
                    var slime_list = LevelBuildLogic.prefabs_in_memory["EnemySlime"].GetSpawned();
                    for (int i = 0; i < slime_list.Count; i++)
                    {
                        slime_list[i].GetComponent<SlimeLogic>().KilledByBoss();
                    }
                    var fruit_list = LevelBuildLogic.prefabs_in_memory["PuzzleFruit"].GetSpawned();
                    for (int i = 0; i < fruit_list.Count; i++)
                    {
                        fruit_list[i].GetComponent<FruitLogic>().KilledByBoss();
                    }

                    // Zeroed before the first volley so that _DropThingsOnField runs six times.
                    _num_dropped_things = 0;
                    LeanTween.SafeDelayedCall(0.1f,_DropThingsOnField);

                    // Three seconds later _STATE_SuperJump4 starts the suction.
                    _SpawnSpecialFruit();

                    StateFn = _STATE_SuperJump4;
                }
                else // normal jump
                {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_stomp", _transform.position,1,0.3f,1f,0f);
                    _PuffSmoke(0);
                    PT2.juicer.J_ScaleSineWobble(_sprite.transform,0.5f,0.075f,2);
                    PT2.camera_control.ActionShake(0.25f,0.0625f,2,0,false);
                    _anim.SetInteger(GL.anim, 4);
                    // Only normal landings count. This count is what finally picks the super jump
                    // in _STATE_Idle or _STATE_Turn.
                    _num_times_jumped++;
                    StateFn = _STATE_JumpAtk4;
                }
                break;
            
            case BOSS_TOAD_STATE.SUCTION_1:
                // Suction in three stages: stage 1 starts the loop and shakes the camera, stage 2
                // holds the pull, and stage 3 stops the loop and decides what comes next.
                _my_looping_audio.Play();
                PT2.camera_control.ActionShake(0.25f,0.0625f,2,0,false);
                _anim.SetInteger(GL.anim, 6);
                StateFn = _STATE_SuctionAtk1;
                break;

            case BOSS_TOAD_STATE.SUCTION_2:
                _anim.SetInteger(GL.anim, 8);
                StateFn = _STATE_SuctionAtk2;
                break;
            
            case BOSS_TOAD_STATE.SUCTION_3:
                _my_looping_audio.Stop();
                PT2.camera_control.ActionShake(0.25f,0.0625f,2,0,false);
                _anim.SetInteger(GL.anim, 7);
                StateFn = _STATE_SuctionAtk3;
                break;

            // No animation change here; _STATE_DevourAtk1 first drags Gale into the mouth.
            case BOSS_TOAD_STATE.DEVOUR_1:
                StateFn = _STATE_DevourAtk1;
                break;
            
            case BOSS_TOAD_STATE.DEVOUR_2:
                _anim.SetInteger(GL.anim, 7);
                _my_looping_audio.Stop();
                PT2.sound_g.PlayUncommonSfx("p1_boss_swallow", _transform.position, 1, 0.3f, 1, 0);
                StateFn = _STATE_DevourAtk2;
                break;
            
            case BOSS_TOAD_STATE.DEVOUR_3:
                _anim.SetInteger(GL.anim, 10);
                StateFn = _STATE_DevourAtk3;
                break;
            
            case BOSS_TOAD_STATE.DEVOUR_4:
                _anim.SetInteger(GL.anim, 11);
                PT2.sound_g.PlayUncommonSfx("p1_boss_gargle", _transform.position, 1, 0.5f, 1, 0);
                StateFn = _STATE_DevourAtk4;
                break;

            case BOSS_TOAD_STATE.SPIT_PREPARE:
                _anim.SetInteger(GL.anim, 14);
                PT2.sound_g.PlayUncommonSfx("p1_boss_gargle", _transform.position, 1, 0.5f, 1, 0);
                StateFn = _STATE_SpitState;
                break;
            
            case BOSS_TOAD_STATE.SPIT_SINGLE:
                // Each spit lowers the gullet count on entry. SPIT_PREPARE spends nothing, and all
                // three states share _STATE_SpitState.
                _fruits_in_gullet--;
                _anim.SetInteger(GL.anim, 15);
                StateFn = _STATE_SpitState;
                break;

            case BOSS_TOAD_STATE.SPIT_DOUBLE:
                _fruits_in_gullet -= 2;
                _anim.SetInteger(GL.anim, 16);
                StateFn = _STATE_SpitState;
                break;

            case BOSS_TOAD_STATE.CONFUSED_1:
                // Reached from a super effective hit. Gale is released if swallowed, and an
                // exclamation appears 1.5 scaled units to the side set by the x scale and 2.5
                // above.
                _my_looping_audio.Stop();
                _SpitOutGale();
                PT2.sound_g.PlayUncommonSfx("p1_boss_pain",_transform.position, 1,0.7f,1f,0.25f);
                PT2.item_gen.DisplaySymbol(
                    new Vector3(_transform.position.x + ((_transform.localScale.x > 0) ? -1.5f * _scalar : 1.5f * _scalar), 
                    _transform.position.y + 2.5f * _scalar,0), 
                    DamageNumberLogic.SYMBOL.EXCLAMATION,
                    DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED)
                    .MOD_SetGoalScaleSize(1f).MOD_AddDuration(0.5f);
                
                PT2.juicer.J_ScaleSineWobble(_sprite.transform,0.25f,0.15f,2);
            
                StateFn = _STATE_Confused1;
                break;

            case BOSS_TOAD_STATE.CONFUSED_2:
                _anim.SetInteger(GL.anim, 5);
                StateFn = _STATE_Confused2;
                break;
            
            case BOSS_TOAD_STATE.CONFUSED_3:
                PT2.item_gen.DisplaySymbol(
                    new Vector3(_transform.position.x + ((_transform.localScale.x > 0) ? -1.5f * _scalar : 1.5f * _scalar), 
                    _transform.position.y + 2.5f * _scalar,0), 
                    DamageNumberLogic.SYMBOL.QUESTION,
                    DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED)
                    .MOD_SetGoalScaleSize(1.5f).MOD_AddDuration(0.5f);

                // Opens the window in which hits gain bonus damage; the first hit in it replays
                // the pain reaction through ReceiveAttackResult.
                _hit_while_confused = false;
                _anim.SetInteger(GL.anim, 18);
                PT2.sound_g.PlayUncommonSfx("p1_boss_sniff", _transform.position, 1, 0.0f, 1, 0);
                
                StateFn = _STATE_Confused3;
                break;

            case BOSS_TOAD_STATE.PAIN:
                // Entered from _ReceiveInternalBombDamage; Gale is released if swallowed.
                _SpitOutGale();
                _anim.SetInteger(GL.anim, 9);
                StateFn = _STATE_Pain;
                break;
            
            case BOSS_TOAD_STATE.DEFEAT_PETRIFICATION:
                _anim.SetInteger(GL.anim, 12);
                PT2.sound_g.PlayGlobalUncommonSfx("p1_boss_defeat", 1, 1, 2);
                PT2.sound_g.PlayUncommonSfx("p1_boss_petrify", _transform.position, 1, 0.5f, 1, 0);
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.5f, 0.03125f, 0, false);
                StateFn = _STATE_DefeatPetrify;
                break;

            case BOSS_TOAD_STATE.DEFEAT_ESCAPE_1:
                PT2.juicer.J_BCFlashAdvanced(_sprite,false,Color.red, Color.white,1,4);
                _anim.SetInteger(GL.anim, 13);
                PT2.sound_g.PlayGlobalUncommonSfx("p1_boss_defeat", 1, 1, 2);
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.5f, 0.03125f, 0, false);

                // Defeat erases the two save flags written during the wake-up roar.
                PT2.save_file.OC_Erase("BART_BOSS_SAYING");
                PT2.save_file.OC_Erase("fighting_BIG_TOAD");

                StateFn = _STATE_DefeatEscape1;
                break;

            case BOSS_TOAD_STATE.DEFEAT_ESCAPE_2:
                // Escape climb: gravity off and a steady 30 upward, as a ghost so it passes
                // through the level. _STATE_DefeatEscape2 sets the speed again each step.
                PT2.sound_g.AdjustMusicVolume(null,0,0.5f,false,true);
                _velocity.x = 0;
                _gravity = 0;
                _velocity.y = 30;
                _anim.SetInteger(GL.anim, 2);
                PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.5f, 0.15f, 
                    1, 0, true, LeanTweenType.linear);
                _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
                PT2.sound_g.PlayUncommonSfx("p1_boss_jump", _transform.position, 1, 0.2f, 1, 0);

                StateFn = _STATE_DefeatEscape2;
                break;
        }

    }
    
    private void _PuffSmoke(int smoke_type)
    {
        // Type 0 places five clouds one scaled unit below the center, at x offsets 0, ±1.3 and
        // ±2.5 times the scale. Types 1 (white) and 2 (red) place five smaller clouds on a circle
        // of 2.5 scaled units around that point, at angle arguments 20, 55, 90, 125 and 160. Any
        // other value does nothing.
        if (smoke_type == 0)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                _transform.position + new Vector3(0,-_scalar,0),1,Vector2.one,DIRECTION.UP,"ffffff");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, 
                _transform.position + new Vector3(-_scalar*1.3f,-_scalar,0),1,Vector2.one,DIRECTION.UP,"ffffff");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,_transform.position + new Vector3(_scalar*1.3f,-_scalar,0),1,Vector2.one,DIRECTION.UP,"ffffff");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,_transform.position + new Vector3(-_scalar*2.5f,-_scalar,0),1,Vector2.one,DIRECTION.UP,"ffffff");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,_transform.position + new Vector3(_scalar*2.5f,-_scalar,0),1,Vector2.one,DIRECTION.UP,"ffffff");
        }
        else if (smoke_type == 1 || smoke_type == 2)
        {
            string color = (smoke_type == 1) ? "ffffff" : GL.red_color;
            for (int i = 0; i < 5; i++)
            {
                Vector2 real_vec = GL.M_GetPointOnCircle(
                    _transform.position + new Vector3(0,-_scalar,0),
                    2.5f * _scalar,20 + i*35);
                
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                    real_vec,-1,0.7f*Vector2.one, DIRECTION.UP, color);
            }
        }
    }

    private void _DropThingsOnField()
    {
        // Queues itself: the counter rises first, and a next call is queued 0.175 s later while
        // the counter is below 6, so volleys n = 1 to 6 run. Each volley marks the floor and drops
        // one hazard 16 units above it on each side, 2.5 scaled units plus 3n from the toad. With
        // scale 1, n = 1 gives ±5.5 and n = 6 gives ±20.5.
        _num_dropped_things++;
        if (_num_dropped_things < 6)
        {
            LeanTween.SafeDelayedCall(0.175f,_DropThingsOnField);
        }
        PT2.sound_g.PlayGlobalUncommonSfx("p1_cartoon_drop",0.5f,1f,2);

        var x_pos_1 = (_transform.position.x - 2.5f * _scalar) - _num_dropped_things * 3;
        var x_pos_2 = (_transform.position.x + 2.5f * _scalar) + _num_dropped_things * 3;

        PT2.item_gen.DisplaySymbol(new Vector3(x_pos_1, _field_leftside.y,0),
            DamageNumberLogic.SYMBOL.WARNING_TRIANGLE,
            DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED)
            .MOD_SetGoalScaleSize(1f);
        _SpawnFallingHazard(new Vector3(x_pos_1,_field_leftside.y + 16,0));

        PT2.item_gen.DisplaySymbol(new Vector3(x_pos_2, _field_leftside.y,0),
            DamageNumberLogic.SYMBOL.WARNING_TRIANGLE,
            DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED)
            .MOD_SetGoalScaleSize(1f);
        _SpawnFallingHazard(new Vector3(x_pos_2,_field_leftside.y + 16,0));
    }

    private void _SpawnFallingHazard(Vector3 location)
    {
        // fruit or slime
        _item_type_to_spawn++;
        // A counter value mod 4 below 2 takes the slime branch. Counting up from 0 this gives
        // slime branch, fruit, fruit, slime branch, then repeats. Inside the slime branch the
        // second counter splits the same way, into slime, rock, rock, slime.
        if (_item_type_to_spawn % 4 < 2)
        {
            // slime
            _item_type_to_spawn2++;
            if (_item_type_to_spawn2 % 4 < 2)
            {
                var slime = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_SLIME, location, DIRECTION.NONE);
                slime.GetComponent<SlimeLogic>().InitializeP1Slime("", null,"dropping");
            }
            else
            {
                var new_proj = PT2.item_gen.SummonProjectile(location);
                new_proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_BOSS_TOAD_ROCK);
                
                // A rock thrown straight down, spinning 5 each frame from a random starting sprite
                // angle.
                Vector2 fall_dir = new Vector2(-0,-2);
                new_proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN,fall_dir,270,-20,-23, face_right: true, rotate_each_frame: 5)
                    .OuterMod_SpriteAngle(Random.value * 360);
            }
        }
        else // fruit
        {
            var new_fruit = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_DURI_FRUIT, location, DIRECTION.NONE);
            // Fruit started in drop mode; the two fruits in _SpawnSpecialFruit use the boss_fruit
            // mode.
            new_fruit.GetComponent<FruitLogic>().Initialize(0,"drop");
        }
    }

    private void _SpawnSpecialFruit()
    {
        // Creates two fruits at fixed map points and tweens each to a fixed target with ease-in,
        // over 1.3 s and 1.6 s, so they arrive one after the other. Each sprite wobbles for as
        // long as its move lasts.
        var fruit1 = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_DURI_FRUIT, 
            PT2.GIS_ParseVec("tmx(54.75/28)"), DIRECTION.NONE);

        LeanTween.move(fruit1, PT2.GIS_ParseVec("tmx(54.75/45)"), 1.3f)
            .setEase(LeanTweenType.easeInQuad);
        PT2.juicer.J_ScaleSineWobble(fruit1.GetComponentInChildren<SpriteRenderer>().transform
            , 0.25f,0.22f,1, LeanTweenType.linear,null,1.3f);
        fruit1.GetComponent<FruitLogic>().Initialize(0,"boss_fruit");

        var fruit2 = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_DURI_FRUIT, 
            PT2.GIS_ParseVec("tmx(56.25/28)"), DIRECTION.NONE);

        LeanTween.move(fruit2, PT2.GIS_ParseVec("tmx(56.25/45)"), 1.6f)
            .setEase(LeanTweenType.easeInQuad);
        PT2.juicer.J_ScaleSineWobble(fruit2.GetComponentInChildren<SpriteRenderer>().transform
            , 0.25f,0.22f,1, LeanTweenType.linear,null,1.6f);
        fruit2.GetComponent<FruitLogic>().Initialize(0,"boss_fruit");
    }

    // ======================================================================
    // IGaleJumpable
    //  This is for getting the gale combo so the player can cancel chew
    public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
    {
        // Gale gets a small hop away from the toad's center, 4 sideways and 7 up, and no further
        // reaction is returned.
        velocity.x = (bouncer_transform.position.x > _transform.position.x) ? 4 : -4;
        velocity.y = 7;

        return GALE_JUMP_RXN.NOTHING;
    }

    // ======================================================================
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Super effective hits always deal full damage and show a red falling number. If the toad
        // is in any suction stage, in the delay before a jump session, or standing on ground, it
        // also becomes confused; in mid-air it only takes the damage. This path returns before the
        // rules below, so it gets neither the bonus nor the reduction.
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.SUPER_EFFECTIVE))
        {
            hp -= attack_result.final_damage_transferred;

            PT2.item_gen.DisplayNumber(_transform.position,
                attack_result.final_damage_transferred,
                DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED
                );

            if (_my_health_bar != null)
            {
                _my_health_bar.UpdateHealth(hp,max_hp);
            }

            // consequence for getting hit with something other than gale at the wrong time
            if (StateFn == _STATE_SuctionAtk1
            || StateFn == _STATE_SuctionAtk2
            || StateFn == _STATE_SuctionAtk3
            || StateFn == _STATE_DelayBeforeJumpSession
            || _mover2.collision_info.below)
            {
                _GoToState(BOSS_TOAD_STATE.CONFUSED_1);
            }

            return false;
        }

        // Ordinary hits do nothing once StateFn is null, as after petrification ends, or when no
        // limb damage was dealt.
        if (StateFn == null)
        {
            return false;
        }

        if (attack_result.dmg_to_limb == 0)
        {
            return false;
        }

        // give players more rewards for dealing damage when toad is down/confused
        // 1 damage becomes 4
        if (StateFn == _STATE_Confused3)
        {
            // In CONFUSED_3 each ordinary hit gains 3 damage, so 1 becomes 4. Only the first hit
            // replays the pain animation and sound.
            if (!_hit_while_confused)
            {
                _hit_while_confused = true;
                _anim.SetInteger(GL.anim, 9);
                PT2.sound_g.PlayUncommonSfx("p1_boss_pain",_transform.position, 1,0.7f,1f,0.25f);
            }
            attack_result.final_damage_transferred += 3; 
        }

        if (StateFn == _STATE_WakeupRoar)
        {
            // During the wake-up roar, integer division keeps a third: 10 becomes 3, 2 becomes 0,
            // and no number is shown.
            hp -= attack_result.final_damage_transferred / 3; // 1/3 damage during intro (to prevent fluke)
        }
        else
        {
            hp -= attack_result.final_damage_transferred;
        
            PT2.item_gen.DisplayNumber(
                _transform.position, 
                attack_result.final_damage_transferred,
                DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL
                );
        }

        // hp flash
        if (attack_result.final_damage_transferred >= 5)
        {
            // Hits of 5 or more, counted after the confused bonus, wobble the sprite. The red
            // flash is skipped when the hit was lethal.
            PT2.juicer.J_ScaleSineWobble(_sprite.transform,0.125f,0.1f,2);
            if (hp > 0)
            {
                PT2.juicer.J_BCFlashAdvanced(_sprite,false,Color.red, Color.white,0.1f,2);
            }
        }

        if (_my_health_bar != null)
        {
            _my_health_bar.UpdateHealth(hp,max_hp);
        }

        // A hit while asleep wakes the toad only if Gale stands between the field edges.
        if (StateFn == _STATE_Sleep)
        {
            var x = PT2.gale_script.GetTransform().position.x;
            if (x > _field_leftside.x && x < _field_rightside.x)
            {
                _GoToState(BOSS_TOAD_STATE.WAKEUP_ROAR);
            }
        }

        return false; // no final effects returned
    }

    private void _AdjustHurtboxes(bool boss_is_petrified)
    {
        // Petrified: both hurtboxes become rock on limb 0. Otherwise the front stays rock on limb
        // 0 and the back is hide on limb 1.
        if (boss_is_petrified)
        {
            _hurtbox_front.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
            _hurtbox_back.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
            _hurtbox_front.limb_number = 0;
            _hurtbox_back.limb_number = 0;
        }
        else
        {
            _hurtbox_front.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
            _hurtbox_back.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
            _hurtbox_front.limb_number = 0;
            _hurtbox_back.limb_number = 1;
        }
    }

    // NOT USED
    public void InformStringEvent (string message)
    {

    }

    // Was made by an animation_event built into the start animation of the boss
    // "when he's sleeping"
    public void InformEvent(int event_id)
    {
        // Handles event ids from the sprite event script wired in Awake; any id not listed is
        // ignored.
        switch(event_id)
        {
            case -1: // snoring noise
                PT2.sound_g.PlayUncommonSfx("p1_boss_snore", _transform.position, 1, 0.6f, 1, 0);
                break;
            case 0:
                _AdjustPlatbox(0);
                break;
            case 1: // "breathing_in"
                // Breath pitch is a fixed 0.6 during a super jump and a random pitch near 1.1
                // otherwise.
                if (_super_jumping_to_center)
                {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_breath", _transform.position, 1, 0.3f, 0.6f, 0);
                }
                else
                {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_breath", _transform.position, 1, 0.3f, GL.M_RandomPitch(1.1f,0.05f), 0);
                }
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.5f, 0.03125f, 0, false);
                break;

            case 2: // big wind
                PT2.gale_script.SendGaleCommand(GALE_CMD.UNSTICK_ENEMY_COLLISIONS);
                _hitbox_wind_all.Activate(0.1f);
                _PuffSmoke(1);
                break;
            
            case 3: // look right
                // Flips the x scale, then reuses event 2, so the turn also blows wind.
                if (_transform.localScale.x > 0)
                {
                    _transform.localScale = _scalar * GL.flipped_x;
                }
                else
                {
                    _transform.localScale = _scalar * Vector3.one;
                }
                InformEvent(2);
                break;

            case 4: // gale suctioned by chew attack
                // Chew damage: a hitbox of size one placed on Gale's position.
                PT2.item_gen.BorrowHitbox(0.1f,true,
                 PT2.gale_script.GetTransform().position, // position
                 Vector2.one, // size
                 DB.AT_map["p1_boss_toad_chew"], // stats
                 _transform,
                 Hitbox.TEAM_ORIENTATION.ENEMY
                 );
                break;

            case 5:
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 1f, 0.03125f, 0, false);
                break;

            case 6:
                _SpitOutGale();
                break;

            // below are dirty because these events are made by animation
            case 7:
                PT2.sound_g.PlayUncommonSfx("p1_boss_spit", _transform.position,1,0.3f,1.2f,0f);
                // Spit shot, where a negative x scale counts as facing right. The fruit bullet
                // starts 2.55 scaled units ahead and 0.5 below the center and flies straight at 10
                // units/s; its angle and spin arguments are mirrored by direction.
                var dir_right = (_transform.localScale.x < 0);
                var spit_vec = _transform.position + new Vector3(
                    (dir_right) ? 2.55f * _scalar : -2.55f * _scalar, 
                    -0.5f * _scalar, 0);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL,spit_vec,6,0.5f*Vector2.one,DIRECTION.NONE,"6dcff6");
                var proj = PT2.item_gen.SummonProjectile(spit_vec);
                proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_DURI_FRUIT_BULLET);
                var move_vec = new Vector3((dir_right) ? 10 : -10, 0);
                proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT,
                    move_vec, (move_vec.x > 0) ? 45 : 135
                    , 0, 0, true, (move_vec.x > 0) ? -10 : 10
                    );
                break;
            
            case 10: // big sway of ground
                PT2.sound_g.PlayCommonSfx(139, _transform.position, 1, 0.3f, 0.6f, 0);
                PT2.camera_control.ActionShake(0.25f,0.0625f,2,0,false);
                _AdjustPlatbox(2);
                break;
            
            case 11: // big "roar" but not really
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 2.5f, 0.03125f, 0, false);
                break;

            // when "petrify" is declared in animation
            case 12:
                _AdjustHurtboxes(true);
                break;

            case 14: // footstep shake
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.5f, 0.0625f, 0, false);
                break;
        }
    }


    private void _STATE_DefeatPetrify()
    {
        // puff up of smoke
        int offset_factor = 0;
        // Puff rate by phase. The counter fires when it passes the factor and then drops back by
        // it, so a cloud appears every 6 steps before 2 s, every 2 steps from 2 s to 5 s, and
        // every 6 again after that. With factor 2: from 1, step 2 does not fire, step 3 fires and
        // goes back to 1.
        if (_wait_time < 2)
        {
            offset_factor = 6;
        }
        else if (_wait_time < 5)
        {
            offset_factor = 2;
        }
        else
        {
            offset_factor = 6;
        }

        _misc_counter++;
        if (_misc_counter > offset_factor)
        {
            _misc_counter -= offset_factor;
            
            // Gray cloud at a random point inside a box 4 scaled units wide and 2.4 high around
            // the center.
            Vector3 real_vec = new Vector3(
                _transform.position.x - 2*_scalar + 4*_scalar*Random.value,
                _transform.position.y - 1.2f*_scalar + 2.4f*_scalar*Random.value,
                    0);

            PT2.p_g.GenerateCustomParticles(
                ParticleGenerator.C_PART.P1_CLOUD,
                real_vec,-1,0.7f*Vector2.one, DIRECTION.UP, "898989");
        }

        // After 6 s the state machine stops.
        if (_wait_time > 6)
        {
            _GoToState(BOSS_TOAD_STATE.NOTHING);
        }
    }

    private void _STATE_DefeatEscape1()
    {
        // Removes 5% of the sideways speed each fixed step during the 2 s before the climb.
        _velocity.x *= 0.95f;
        if (_wait_time > 2)
        {
            _GoToState(BOSS_TOAD_STATE.DEFEAT_ESCAPE_2);
        }
    }

        //*** IMPORTANT: THIS IS WHERE THE BOULDERS RAIN DOWN AT THE END OF THE FIGHT
    private void _STATE_DefeatEscape2()
    {
        // Counts fixed steps from entry; at a 0.02 s step, 70 is 1.4 s and 155 is 3.1 s. Step 70
        // breaks the roof with two boulder hitboxes, removes the health bar, stops the loop and
        // empties the gullet. After that, boulders fall every 15 steps at six fixed map points.
        _velocity.y = 30;
        _misc_counter++;
        if (_misc_counter == 70)
        {
            PT2.camera_control.ActionShake(0.5f,0.0625f,2,0,false);
            PT2.camera_control.ActionRotate(0.4f,8.5f,2.0f,false);
            PT2.sound_g.PlayUncommonSfx("p1_boss_roof_break", _transform.position,1,0.3f,1,0);
            PT2.item_gen.BorrowHitbox(0.1f,true, PT2.GIS_ParseVec("tmx(31.5/37)"), 
                Vector2.one, DB.AT_map["p1_boss_toad_boulder"]);
            PT2.item_gen.BorrowHitbox(0.1f,true, PT2.GIS_ParseVec("tmx(79.5/37)"), 
                Vector2.one, DB.AT_map["p1_boss_toad_boulder"]);
            if (_my_health_bar != null)
            {
                _my_health_bar.Exit();
                _my_health_bar = null;
            }
            _my_looping_audio.Stop();
            _ClearSuctionedThings();
        }

        if (_misc_counter == 80)
        {
            _DropBoulder(PT2.GIS_ParseVec("tmx(42/31)"));
        }

        if (_misc_counter == 95)
        {
            _DropBoulder(PT2.GIS_ParseVec("tmx(62/31)"));
        }

        if (_misc_counter == 110)
        {
            _DropBoulder(PT2.GIS_ParseVec("tmx(51/31)"));
        }

        if (_misc_counter == 125)
        {
            _DropBoulder(PT2.GIS_ParseVec("tmx(69/31)"));
        }

        if (_misc_counter == 140)
        {
            _DropBoulder(PT2.GIS_ParseVec("tmx(32/31)"));
        }

        if (_misc_counter == 155)
        {
            _DropBoulder(PT2.GIS_ParseVec("tmx(79/31)"));

            // Queues the fanfare after a delay through the instruction system, records the win,
            // then recycles this object.
            PT2.GIS_ProcessInstructions("DELAY,2.5|global_uncommon_sfx,victory_fanfare,pan$0,vol$1",_transform.position);
            PT2.save_file.OC_Write("BEAT_BOSS_TOAD");
            gameObject.Recycle();
        }
    }

    private void _DropBoulder(Vector3 rock_location)
    {
        PT2.sound_g.PlayGlobalUncommonSfx("p1_warning_beep",0.6f,1f,2);
        // Casts 100 units down against the ground to place the warning one unit above the hit
        // point. Without a hit no warning appears, but the boulder still spawns.
        var spot = Physics2D.Raycast(rock_location, - Vector2.up, 100, GL.mask_GROUND);
        if (spot)
        {
            PT2.item_gen.DisplaySymbol((Vector3)spot.centroid + new Vector3(0,1,0),
                DamageNumberLogic.SYMBOL.WARNING_TRIANGLE,
                DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED
            ).MOD_SetGoalScaleSize(1f);
        }
        var new_proj = PT2.item_gen.SummonProjectile(rock_location);
        new_proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_BOSS_TOAD_BOULDER);
        
        Vector2 fall_dir = new Vector2(0,-1);
        new_proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN,fall_dir,270,-20,-15, face_right: true, rotate_each_frame: 5)
            .OuterMod_SpriteAngle(Random.value * 360);
    }

    private void _STATE_Sleep()
    {
        // check if player has entered field
        if (GL.E_SightBox(_transform.position,new Vector2(20,5),DIRECTION.LEFT_N_RIGHT,GL.mask_PLAYER))
        {
            // The player inside a 20 by 5 sight box on either side starts the roar; a hit can also
            // wake the toad through ReceiveAttackResult.
            _GoToState(BOSS_TOAD_STATE.WAKEUP_ROAR);
        }
    }

    private void _STATE_WakeupRoar()
    {
        // Scripted by step count. At 100 it roars, shows the health bar, darkens five lights and
        // writes the fight's save flags. At 125 it raises the music, puts camera focus on the toad
        // and breaks every makeshift platform, 0.1 s apart. At 230 it changes animation, and from
        // 250 it switches the camera config and begins the first jump session.
        _misc_counter++;
        if (_misc_counter == 100)
        {
            PT2.sound_g.PlayUncommonSfx("p1_boss_roar", _transform.position, 1, 0.3f, 1, 0);
            _anim.SetInteger(GL.anim, 6);

            // hp may already be below 300 from hits taken while asleep or roaring, so the bar
            // starts at that fraction.
            _my_health_bar = PT2.item_gen.GetEnemyHealthBar(0,"ff0000", ((float)hp) / max_hp,true);
            PT2.GIS_ProcessInstructions(
                "light_change,light1,intensity$0,time$1|" +
                "light_change,light2,intensity$0,time$1|" + 
                "light_change,light3,intensity$0,time$1|" + 
                "light_change,light4,intensity$0,time$1|" +
                "light_change,light5,intensity$0,time$1"
                ,_transform.position);
                
            PT2.save_file.OC_Write("BART_BOSS_SAYING");
            PT2.save_file.OC_Write("fighting_BIG_TOAD");
        }

        if (_misc_counter == 125)
        {
            PT2.sound_g.AdjustMusicVolume(null,1,4,true,true);
            _anim.SetInteger(GL.anim, 8);

            PT2.camera_control.ActionStealFocus(_transform,0.75f);
            var list = LevelBuildLogic.prefabs_in_memory["PuzzleMakeShiftOWP"].GetSpawned();
            for (int i = 0; i < list.Count; i++)
            {
                list[i].GetComponent<MakeShiftOWPLogic>().OutsideBreak(i * 0.1f);
            }
        }

        if (_misc_counter == 230)
        {
            _anim.SetInteger(GL.anim, 7);
        }

        if (_misc_counter >= 250)
        {
            PT2.camera_control.SwitchCameraConfig(1,1,false,-1);
            _GoToState(BOSS_TOAD_STATE.START_NEW_JUMP_SESSION);
        }
    }

    private void _STATE_DelayBeforeJumpSession()
    {
        // Plays a hint at step 175 (3.5 s at a 0.02 s step) and starts the jump session after 7 s.
        // A super effective hit in this window confuses the toad.
        _misc_counter++;
        if (_misc_counter == 175)
        {
            PT2.sound_g.PlayUncommonSfx("p1_boss_sniff", _transform.position, 1, 0.0f, 1, 0);
            PT2.sound_g.PlayGlobalUncommonSfx("hint_bell",1,1,2);
            PT2.item_gen.DisplaySymbol(
                PT2.GIS_ParseVec("tmx(55.5/45)"),DamageNumberLogic.SYMBOL.EXCLAMATION,DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_GREEN);
        }
        if (_wait_time > 7)
        {
            _GoToState(BOSS_TOAD_STATE.START_NEW_JUMP_SESSION);
        }
    }

    private void _STATE_Idle()
    {
        if (_wait_time > 1)
        {
            // More than 3 normal landings, that is the fourth, makes the next launch a super jump.
            // START_NEW_JUMP_SESSION zeroes the count and each hop adds one, so a session is four
            // hops and then a super jump.
            if (_num_times_jumped > 3)
            {
                _GoToState(BOSS_TOAD_STATE.SUPER_JUMP_1);
            }
            else
            {
                _GoToState(BOSS_TOAD_STATE.JUMP_1);
            }
        }
    }

    private void _STATE_Turn()
    {
        if (_wait_time > 1)
        {
            // Same choice as _STATE_Idle, reached when the toad landed facing away from Gale.
            if (_num_times_jumped > 3)
            {
                _GoToState(BOSS_TOAD_STATE.SUPER_JUMP_1);
            }
            else
            {
                _GoToState(BOSS_TOAD_STATE.JUMP_1);
            }

        }
    }

    private void _STATE_JumpAtk1()
    {
        // Crouches for over 1 s and only launches from the ground.
        if (_wait_time > 1 && _mover2.collision_info.below)
        {
            if (_super_jumping_to_center)
            {
                _GoToState(BOSS_TOAD_STATE.SUPER_JUMP_2);

            }
            else
            {
                _GoToState(BOSS_TOAD_STATE.JUMP_2);
            }
        }
    }

    private void _STATE_JumpAtk2()
    {
        _debug_jump_duration += Time.deltaTime;
        // keep rising
        
        if (_velocity.y <= 0)
        {
            // Rising ends once gravity brings vertical speed to zero; the hitboxes only go live in
            // the falling stage.
            if (_super_jumping_to_center)
            {
                _GoToState(BOSS_TOAD_STATE.SUPER_JUMP_3);
            }
            else
            {
                _GoToState(BOSS_TOAD_STATE.JUMP_3);
            }
        }
    }

    private void _STATE_JumpAtk3()
    {
        _debug_jump_duration += Time.deltaTime;

        if (_super_jumping_to_center)
        {
            // While falling in a super jump, the toad turns to face Gale every 10 steps.
            _misc_counter++;
            if (_misc_counter % 10 == 0)
            {
                var gale_facing_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;
                _transform.localScale = (gale_facing_right) 
                    ? _scalar * GL.flipped_x
                    : _scalar * Vector3.one;
            }
        }

        // Landing is the Mover2 below flag from the previous step's move.
        if (_mover2.collision_info.below)
        {
            if (_super_jumping_to_center)
            {
                _GoToState(BOSS_TOAD_STATE.SUPER_JUMP_4);
            }
            else
            {
                _GoToState(BOSS_TOAD_STATE.JUMP_4);
            }
        }
    }

    private void _STATE_SuperJump4()
    {
        // Suction begins 3 s after the super landing.
        if (_wait_time > 3)
        {
            _GoToState(BOSS_TOAD_STATE.SUCTION_1);
        }
    }

    private void _STATE_JumpAtk4()
    {
        // Waits 0.5 s and for ground, then turns if its facing disagrees with Gale's side; a
        // negative x scale counts as facing right.
        if (_wait_time > 0.5f && _mover2.collision_info.below)
        {
            var gale_facing_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;
            var facing_right = _transform.localScale.x < 0;
            bool turning = !(facing_right == gale_facing_right);

            if (turning)
            {
                _GoToState(BOSS_TOAD_STATE.TURN);
            }
            else
            {
                _GoToState(BOSS_TOAD_STATE.IDLE);
            }
        }
    }

    private void _ClearSuctionedThings()
    {
        // Only forgets the references; the objects themselves are not touched.
        for (int i = 0; i < _items_for_gullet.Length; i++)
        {
            _items_for_gullet[i] = null;
        }
    }

    private void _STATE_SuctionAtk3()
    {
        // After 0.75 s: if Gale is behind the toad, a new jump session starts. Otherwise it spits
        // if slimes were swallowed, or goes to the lit delay before the next session.
        if (_wait_time > 0.75f)
        {
            var gale_facing_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;
            var facing_right = _transform.localScale.x < 0;

            if ((gale_facing_right && !facing_right)
            || (!gale_facing_right && facing_right))
            {
                _GoToState(BOSS_TOAD_STATE.START_NEW_JUMP_SESSION);
            }
            else if (_fruits_in_gullet > 0)
            {
                _GoToState(BOSS_TOAD_STATE.SPIT_PREPARE);
            }
            else
            {
                _GoToState(BOSS_TOAD_STATE.DELAY_BEFORE_NEW_JUMP_SESSION);
            }
        }
    }
    
    private void _STATE_Pain()
    {
        // Two seconds of pain, then a fresh jump session. If the bomb was lethal, this is the
        // transition that gets redirected to the escape.
        if (_wait_time > 2)
        {
            _GoToState(BOSS_TOAD_STATE.START_NEW_JUMP_SESSION);
        }
    }

    private void _STATE_Confused1()
    {
        // Confusion lasts 1 s here, then 1 s in CONFUSED_2 with the same animation value as TURN,
        // then 3 s in CONFUSED_3 with bonus damage: 5 s in all.
        if (_wait_time > 1)
        {
            _GoToState(BOSS_TOAD_STATE.CONFUSED_2);
        }
    }

    private void _STATE_Confused2()
    {
        if (_wait_time > 1)
        {
            _GoToState(BOSS_TOAD_STATE.CONFUSED_3);
        }
    }

    private void _STATE_Confused3()
    {
        if (_wait_time > 3)
        {
            _GoToState(BOSS_TOAD_STATE.START_NEW_JUMP_SESSION);
        }
    }


    // ======================================================================
    // Consume Stuff
    private void _AddNewItemDestinedForGullet(Transform new_gullet_item)
    {
        // Ignores an item it already holds. Otherwise the item takes the first free slot and its
        // collider is disabled; when all five slots are full, the item is left alone and keeps its
        // collider.
        for (int i = 0; i < _items_for_gullet.Length; i++)
        {
            if (new_gullet_item == _items_for_gullet[i]) // already contained in list
            {
                return;
            }
        }

        for (int i = 0; i < _items_for_gullet.Length; i++)
        {
            if (_items_for_gullet[i] == null)
            {
                new_gullet_item.GetComponent<Collider2D>().enabled = false;
                _items_for_gullet[i] = new_gullet_item;
                return;
            }
        }
    }

    private void _MoveThingsIntoGullet(bool devour_all_things_in_array = false)
    {
        // Each step, every held item is pulled elastically toward the center. An item is swallowed
        // once within 1 unit, or at once when devour_all_things_in_array is set, as when Gale is
        // captured. Items that have gone inactive are dropped from their slot.
        for (int i = 0; i < _items_for_gullet.Length; i++)
        {
            if (_items_for_gullet[i] == null)
            {
                continue;
            }

            if (!_items_for_gullet[i].gameObject.activeInHierarchy) // clear deactached items
            {
                _items_for_gullet[i] = null;
            }
            else
            {
                GL.C_ElasticMoveTransform(_items_for_gullet[i], _transform.position,0.3f,false);
                _items_for_gullet[i].GetComponent<Collider2D>().enabled = false;
                if (devour_all_things_in_array
                    || Vector2.Distance(_items_for_gullet[i].position,_transform.position) < 1f)
                {
                    // A swallowed bomb causes 50 damage and pain 2 s later, through a delayed call
                    // bound to this object.
                    var bomb_script = _items_for_gullet[i].GetComponent<SpecialLiftableLogic>();
                    if (bomb_script != null)
                    {
                        LeanTween.delayedCall(gameObject,2,_ReceiveInternalBombDamage);
                        PT2.juicer.J_ScaleSineWobble(_sprite.transform,0.25f,0.05f,2);

                    }
                    else if (_items_for_gullet[i].gameObject.layer == GL.num_layer_ENEMY)
                    {
                        // A swallowed ghost heals 10, capped at max_hp, and shows a green number.
                        // Any other enemy adds one spit charge, up to 5. Other objects are simply
                        // swallowed.
                        if (_items_for_gullet[i].tag == GL.tag_enemy_ghost) // is devoured ghost
                        {
                            hp += 10;
                            if (hp > max_hp)
                            {
                                hp = max_hp;
                            }
                            if (_my_health_bar != null)
                            {
                                _my_health_bar.UpdateHealth(hp,max_hp,false);
                            }

                            PT2.item_gen.DisplayNumber(
                                _transform.position + new Vector3(-1 + 2*Random.value, _scalar + Random.value, 0), 
                                10, 
                                DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_GREEN)
                                .MOD_AddDuration(0.5f).MOD_SetGoalScaleSize(1f);
                            PT2.sound_g.PlayGlobalCommonSfx(161,1,1,2);
                        }
                        else 
                        { // is devoured, enemy slime
                            if (_fruits_in_gullet < 5)
                            {
                                _fruits_in_gullet++;
                            }
                        }
                    }
                    PT2.sound_g.PlayUncommonSfx("p1_boss_swallow", _transform.position, 1, 0.5f, 1, 0);
                    // Every swallowed item is recycled and its slot freed.
                    _items_for_gullet[i].Recycle();
                    _items_for_gullet[i] = null;
                }
            }
        }
    }

    private void _SpitOutGale()
    {
        // Acts only while Gale is devoured, so callers can invoke it in any state. Gale is
        // released and placed 2.5 scaled units to the side chosen by the x scale, at the toad's
        // height. A spit hitbox strikes there, with a knockback angle of 170 or 10 that mirrors
        // that side.
        if (!PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COMBO_DEVOURED))
        {
            return;
        }

        var gale_trans = PT2.gale_script.GetTransform();
        PT2.gale_script.SendGaleCommand(GALE_CMD.UNCOMBOED_SPAT_OUT);
        PT2.sound_g.PlayUncommonSfx("p1_boss_spit", _transform.position, 1, 0.3f, 1.2f, 0);

        var hitbox_stats = DB.AT_map["p1_boss_toad_spit"];

        if (_transform.localScale.x > 0) // enemy faces right
        {
            gale_trans.position = new Vector3(_transform.position.x - 2.5f * _scalar, _transform.position.y);
            PT2.camera_control.RefindGale();
            hitbox_stats.knock_back_angle = 170;
        }
        else
        {
            gale_trans.position = new Vector3(_transform.position.x + 2.5f * _scalar, _transform.position.y);
            hitbox_stats.knock_back_angle = 10;
        }
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL,gale_trans.position,6,0.5f*Vector2.one,DIRECTION.NONE,"6dcff6");
        PT2.item_gen.BorrowHitbox(0.1f,true,
                 gale_trans.position,
                 Vector2.one, // size
                 hitbox_stats,_transform,
                 Hitbox.TEAM_ORIENTATION.ENEMY
                 );
    }

    private void _ReceiveInternalBombDamage()
    {
        PT2.sound_g.PlayCommonSfx(27, _transform.position, 0.2f, 0f, 0.75f, 0);
        PT2.sound_g.PlayUncommonSfx("p1_boss_pain",_transform.position, 1,0.7f,1f,0.25f);
        PT2.sound_g.PlayUncommonSfx("p1_gut_explosion",_transform.position, 1,0,1,0);
        PT2.juicer.J_ScaleSineWobble(_sprite.transform,0.75f,0.1f,3);
        PT2.camera_control.ActionShake(0.5f,0.0625f,2,0,false);
        PT2.juicer.J_BCFlashAdvanced(_sprite,false,GL.C_HexToColor("ffb2b2"), Color.white,0.2f,2);
        _my_looping_audio.Stop();
        _PuffSmoke(2);
        // PAIN is entered before the 50 is subtracted, so its defeat check still sees the old hp.
        // A lethal bomb therefore plays pain first, and the defeat starts when pain ends.
        _GoToState(BOSS_TOAD_STATE.PAIN);
        var val = 50;
        hp -= val;
        PT2.item_gen.DisplayNumber(_transform.position,val,DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
        if (_my_health_bar != null)
        {
            _my_health_bar.UpdateHealth(hp,max_hp);
        }
    }

    private void _STATE_SpitState()
    {
        // Acts once per second. With two or more charges, a coin flip picks single or double. With
        // one charge, a coin flip either spits once or, on a miss, rolls again next step because
        // the timer keeps running. With none, it goes to the delay before a new session.
        if (_wait_time > 1)
        {
            if (_fruits_in_gullet > 0)
            {
                if (_fruits_in_gullet > 1)
                {
                    if (Random.value > 0.5f)
                    {
                        _GoToState(BOSS_TOAD_STATE.SPIT_SINGLE);
                    }
                    else
                    {
                        _GoToState(BOSS_TOAD_STATE.SPIT_DOUBLE);
                    }
                }
                else // 1
                {
                    if (Random.value > 0.5f)
                    {
                        _GoToState(BOSS_TOAD_STATE.SPIT_SINGLE);
                    }
                }
            }
            else
            {
                _GoToState(BOSS_TOAD_STATE.DELAY_BEFORE_NEW_JUMP_SESSION);
            }
        }
    }

    // Initial Suction Attack
    private void _STATE_SuctionAtk1()
    {
        // A 0.67 s windup, then the pull.
        if (_wait_time > 0.67f)
        {
            _GoToState(BOSS_TOAD_STATE.SUCTION_2);
        }
    }

    private void _STATE_SuctionAtk2()
    {
        // The pull lasts length seconds over a zone width units deep on the side the toad is
        // facing.
        float length = 5.0f;
        float width = 30.0f;

        _misc_counter++;
        // Airflow particles every second step, centered in the pull zone and drifting toward the
        // toad.
        if (_misc_counter % 2 == 0)
        {
            if (_transform.localScale.x > 0) // facing right
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE,
                    _transform.position - new Vector3(width / 2 + 2*_scalar,0,0),1, new Vector2(width / 2, 2),DIRECTION.RIGHT,"ffffff");
            }
            else
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE,
                    _transform.position + new Vector3(width/2 + 2*_scalar,0,0),1, new Vector2(width / 2, 2), DIRECTION.LEFT,"ffffff");
            }
        }

        // The floor box and top rectangle are disabled only while the area queries run and enabled
        // again right after, so the queries cannot return them.
        _platbox_floor.enabled = _platbox_top_rect.enabled = false;
        float multi;
        // Pull strength stays full until 4 s, then falls linearly to 0 at 5 s. At 4.5 s it is 0.5,
        // so objects move 5 units/s toward the toad instead of 10.
        if (_wait_time > (length-1)) 
        {
            multi = length - _wait_time;
        }
        else
        {
            multi = 1;
        }
        
        Vector2 top_left, bottom_right;
        if (_transform.localScale.x > 0) 
        {
            top_left = new Vector2(_transform.position.x - 2*_scalar - width, _transform.position.y + _scalar);
            bottom_right = new Vector2(_transform.position.x - 1*_scalar, _transform.position.y - 1.2f*_scalar);
            GL.E_MassMoveObjects(top_left, bottom_right, GL.mask_PLAYER_ENEMY_LIFTABLE, new Vector2(multi * 10 * Time.deltaTime,0));
        }
        else 
        {
            top_left = new Vector2(_transform.position.x + 2*_scalar, _transform.position.y + _scalar);
            bottom_right = new Vector2(_transform.position.x + 2*_scalar + width, _transform.position.y - 1.2f*_scalar);
            GL.E_MassMoveObjects(top_left, bottom_right, GL.mask_PLAYER_ENEMY_LIFTABLE, new Vector2(multi * -10 * Time.deltaTime,0));
        }

        Collider2D[] col_array;
        if (_transform.localScale.x > 0) 
        {
            // Mouth check: a 0.5 by 2.5-scaled box placed 2.2 scaled units out on the pull side.
            col_array = GL.E_SightBoxAll(
                new Vector3(_transform.position.x - 2.2f*_scalar, _transform.position.y,0), 
                new Vector2(0.5f,2.5f * _scalar),
                DIRECTION.LEFT,
                GL.mask_PLAYER_ENEMY_LIFTABLE
            );
        }
        else 
        {
            col_array = GL.E_SightBoxAll(
                new Vector3(_transform.position.x + 2.2f*_scalar, _transform.position.y,0), 
                new Vector2(0.5f,2.5f * _scalar),
                DIRECTION.RIGHT,
                GL.mask_PLAYER_ENEMY_LIFTABLE
            );
        }

        _platbox_floor.enabled = _platbox_top_rect.enabled = true;
        bool atk3_done = false;
        for (int i = 0; i < col_array.Length; i++)
        {
            // Gale reaching the mouth is eaten at once and devour starts. The other colliders in
            // the mouth box are still handled in this step.
            if (col_array[i].gameObject.layer == GL.num_layer_PLAYER) // SHORTCUT TO MOUTH
            {
                PT2.sound_g.PlayCommonSfx(155, _transform.position, 1, 0.3f, 1, 0);
                PT2.gale_script.SendGaleCommand(GALE_CMD.COMBOED_EATENED);
                _GoToState(BOSS_TOAD_STATE.DEVOUR_1);
                atk3_done = true;
            }
            else
            {
                if (col_array[i].gameObject.layer == GL.num_layer_ENEMY)
                {
                    // Slimes in reach get event 347 before they are claimed for the gullet.
                    var fruit_script = col_array[i].GetComponent<SlimeLogic>();
                    if (fruit_script != null)
                    {
                        fruit_script.InformEvent(347);
                    }
                }
                _AddNewItemDestinedForGullet(col_array[i].transform);
            }
        }

        _MoveThingsIntoGullet();

        // After a capture the timeout is skipped, so SUCTION_3 cannot replace DEVOUR_1.
        if (atk3_done)
        {
            return;
        }

        if (_wait_time > length)
        {
            _GoToState(BOSS_TOAD_STATE.SUCTION_3);
        }
    }

    private void _STATE_DevourAtk1()
    {
        var gale_trans = PT2.gale_script.GetTransform();

        // Gale is pulled in fast while held items keep moving. Within 1.5 units, everything still
        // held is swallowed at once and the swallow stage starts.
        GL.C_ElasticMoveTransform(gale_trans,_transform.position,0.1f,false);
        _MoveThingsIntoGullet();

        if (Vector2.Distance(gale_trans.position,_transform.position) < 1.5f)
        {
            _MoveThingsIntoGullet(true);

            _GoToState(BOSS_TOAD_STATE.DEVOUR_2);
        }
    }

    private void _STATE_DevourAtk2()
    {
        if (_wait_time > 0.34f)
        {
            _GoToState(BOSS_TOAD_STATE.DEVOUR_3);
        }
    }

    private void _STATE_DevourAtk3()
    {   
        // Sends the mash command every step while Gale stays devoured. The 4 s limit comes sooner
        // by 0.2 s for each up press handled in Update; ten presses reach it 2 s early.
        if (PT2.gale_script.QueryStatus(
            GALE_QUERY_STATUS.IS_COMBO_DEVOURED))
        {
            PT2.gale_script.SendGaleCommand(GALE_CMD.MASH_A_SWALLOWED_2);
        }

        if (_wait_time >= 4)
        {
            _GoToState(BOSS_TOAD_STATE.DEVOUR_4);
        }
    }

    private void _STATE_DevourAtk4()
    {
        // After 2 s, Gale is spat out if still inside and a new session starts.
        if (_wait_time > 2)
        {
            _SpitOutGale();
            _GoToState(BOSS_TOAD_STATE.START_NEW_JUMP_SESSION);
        }
    }


    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime is the fixed step, so _wait_time counts seconds. The
        // state method runs before the move, so velocity set by a transition applies in the same
        // step.
        _wait_time += Time.deltaTime;

        if (StateFn != null)
        {
            StateFn();
        }

        // Gravity first, then the clamp. A hop launched at 22 slows by 38 per second and never
        // falls faster than 15 units/s; super jumps allow 50.
        _velocity.y += _gravity * Time.deltaTime;
        if (_super_jumping_to_center)
        {
            if (_velocity.y < _super_jump_terminal_vy)
            {
                _velocity.y = _super_jump_terminal_vy;
            }
        }
        else
        {
            if (_velocity.y < _terminal_vy)
            {
                _velocity.y = _terminal_vy;
            }
        }

        // Suction holds the toad in place, whatever gravity added.
        if (StateFn == _STATE_SuctionAtk2)
        {
            _velocity = Vector2.zero;
        }

        _mover2.Move(_velocity * Time.deltaTime); // calculates collision, which prompts surface scan

        // Touching a ceiling or floor zeroes vertical speed, which also stops it building up while
        // the toad stands.
        if (_mover2.collision_info.above || _mover2.collision_info.below)
        {
            _velocity.y = 0;
        }
    }


    private void Update()
    {
        // Checks for the up press every frame while Gale is devoured in the last two devour
        // stages. Each press makes a burst and a camera kick. In DEVOUR_3 it also adds 0.2 s to
        // the timer; in DEVOUR_4 it only gives feedback, at a higher pitch.
        if (StateFn == _STATE_DevourAtk3
            || StateFn == _STATE_DevourAtk4)
        {
            // "praying mantis" like gesture
            if (PT2.director.control.DPAD_U_PRESSED && PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COMBO_DEVOURED))
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST,
                    _transform.position + GL.M_Vec2ToVec3(GL.M_GetRandomVec2(Random.value)),0,Vector2.one
                    ,DIRECTION.UP);
                PT2.camera_control.ActionKick(GL.M_GetRandomVec2(0.3f),0.75f);
                if (StateFn == _STATE_DevourAtk3)
                {
                    PT2.sound_g.PlayCommonSfx(21 + Random.Range(0,3),_transform.position,1,0.3f,GL.M_RandomPitch(1f), 0.0f); 
                    _wait_time += 0.2f;
                }
                else
                {
                    PT2.sound_g.PlayCommonSfx(21 + Random.Range(0,3),_transform.position,1,0.3f,GL.M_RandomPitch(1.3f,0.05f), 0.0f); 
                }
                
            }
        }
    }
}
