/*
 * Drives one enemy robot through a delegate-based state machine. Initialize_Zombot sets its
 * variant, colliders, looping sound and first state, and FixedUpdate then advances a timer, runs
 * the current state function, and applies gravity, decaying momentum and movement through Mover2.
 * Every state change goes through _Zombot_GoToState, which resets the shared timer and tick
 * counter, cleans up after the state being left, installs the next state function and resizes the
 * colliders for lying or standing. Sprite animation events reach InformEvent to fire the slash
 * hitbox, sounds, shakes and acid spit. ReceiveAttackResult applies damage, picks reactions such
 * as turning around or charging, and handles defeat by breaking the body into carcass pieces or
 * knocking a red one back into a long sleep.
 */
using UnityEngine;

/// <summary>
/// The four interfaces route hurtbox damage, hitbox results, string and integer animation messages,
/// and the player's stomp bounce into the public methods below.
/// </summary>
public class ZombotLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface, IGaleJumpable {
    // Components
    private BoxCollider2D _platbox;
    private Hitbox _hitbox;
    private Hurtbox _hurtbox;
    /// <summary>
    /// Holds the behavior for the active state and is called once per FixedUpdate. Other methods
    /// find out which state is active by comparing this delegate with the state method groups, so
    /// it is only ever assigned a method group inside _Zombot_GoToState.
    /// </summary>
    private System.Action StateFn;
    private Mover2 _mover2;
    private Animator _anim;
    private SpriteRenderer _sprite;
    private DPSpritePalette _palette;
    private Transform _transform;
    /// <summary>
    /// The player's transform, fetched in Initialize_Zombot, and used for facing, distance checks
    /// and chasing.
    /// </summary>
    private Transform _target;
    /// <summary>
    /// Taken from the shared sound pool in Initialize_Zombot and made to follow this object. The
    /// walking states call Play on it at fixed tick intervals.
    /// </summary>
    private LoopingAudioLogic _my_looping_audio;

    // Variables
    enum ZOMBOT_TYPE
    {
        ZOMBOT_WHITE,
        ZOMBOT_RED,
        ZOMBOT_BROKEN
    }
    /// <summary>
    /// Chosen from the integer passed to Initialize_Zombot: 0 gives white, 1 gives red, and any
    /// other value gives broken.
    /// </summary>
    private ZOMBOT_TYPE _type;
    enum ZOMBOT_STATE
    {
        /// <summary>
        /// Each value has its own case in _Zombot_GoToState, which installs the matching _STATE_
        /// function and sets the animator integer.
        /// </summary>
        SLEEPING, AMBUSH, RISING, IDLE, PACE_FORWARD, HEAD_TURN, HEAD_TURN_ATK, WALKUP_ATK1, SLASHING, SPIT_ATK, RUNUP_ATK1, JUMP_ATK1, JUMP_ATK2, JUMP_ATK3
    }
    private Vector3 _velocity = Vector3.zero;
    /// <summary>
    /// Knock-back push kept apart from _velocity.x, so states can keep overwriting _velocity.x
    /// while the push still applies. FixedUpdate adds the two together and decays this one.
    /// </summary>
    private float _momentum_x;
    /// <summary>
    /// Number of follow-up attacks left while _aggroed is set. A red one sets it to 3 when it spots
    /// or is hit by the player.
    /// </summary>
    private int _aggro_count = 0;
    private bool _aggroed = false;
    private int hp = 0;
    /// <summary>
    /// Seconds spent in the current state. FixedUpdate adds to it and _Zombot_GoToState sets it
    /// back to 0, so every timeout below is measured from the last state change.
    /// </summary>
    private  float _wait_time = 0f;
    /// <summary>
    /// Per-state tick counter that _Zombot_GoToState resets to 0. A few states seed it with another
    /// value so a periodic check fires on the first tick, and a red knockdown sets it to -400 to
    /// delay waking.
    /// </summary>
    private int _misc_counter = 0;
    private string _instruction;
    private string _object_code;
    private string _defeated_GIS;
    /// <summary>
    /// Vertical acceleration in units per second squared, applied in FixedUpdate. _terminal_vy caps
    /// the falling speed.
    /// </summary>
    private float _gravity;
    private float _terminal_vy;
    /// <summary>
    /// Set right after an ambush slash, so the white variant's next attack choice is always the
    /// spit. Entering SPIT_ATK clears it.
    /// </summary>
    private bool _just_performed_ambush = false;
    /// <summary>
    /// Set only by the "surprise_atk" message. It makes the white variant pick RUNUP_ATK1 where it
    /// would otherwise pick WALKUP_ATK1.
    /// </summary>
    private bool _is_special = false;

    /// <summary>
    /// Hex color strings handed to CreateCarcass: the blue one tints white-variant remains and the
    /// red one tints broken-variant pieces.
    /// </summary>
    public static string carcass_red_color = "FF7A7A";
    public static string carcass_blue_color = "90deff";

    /// <summary>
    /// Caches components. The SpriteRenderer and palette are read from the Animator's GameObject,
    /// so all three must sit on the same child. The child SpriteEventScript gets this object as its
    /// client, which is how animation events reach InformEvent.
    /// </summary>
    void Awake()
    {
        _transform = transform;
        _platbox = GetComponent<BoxCollider2D>();
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _palette = _anim.GetComponent<DPSpritePalette>();
        _mover2 = GetComponent<Mover2>();
        GetComponentInChildren<SpriteEventScript>().client = this;
        _hurtbox = GetComponentInChildren<Hurtbox>();
        _hitbox = GetComponentInChildren<Hitbox>();
    }

    // Zombot Methods
    // ---------------------------------------------------------
	public void Initialize_Zombot(int zombot_type, string object_code, string defeated_GIS, string instructions, bool face_right)
    {
        // Set up enemy IDs and gameObject information
        if(zombot_type == 0)
            _type = ZOMBOT_TYPE.ZOMBOT_WHITE;
        else if(zombot_type ==1)
            _type = ZOMBOT_TYPE.ZOMBOT_RED;
        else
            _type = ZOMBOT_TYPE.ZOMBOT_BROKEN;

        // Starts with the NO_LIFTABLE collision rule. The only place that switches to TEAM_ENEMY
        // is leaving the RISING state in _Zombot_GoToState.
        gameObject.tag = GL.tag_enemy_wall;
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE);
        GL.ResolveSpriteRenderOrder(_sprite, GL.M_CreateSortOrder_GameObjects40s());

        // Variables for saving data
        _object_code = object_code;
        // The object code and defeated command are kept until death, when they are passed to the
        // save file so the defeat is recorded.
        _defeated_GIS = defeated_GIS;
        _instruction = instructions;

        // Initial or default values
        _target = PT2.gale_script.GetTransform();
        // Every runtime field is reset here, so a pooled object that gets reused starts clean.
        _aggro_count = 0;
        _aggroed = false;
        _is_special = false;
        _just_performed_ambush = false;
        // Base health is 29. The surprise attack adds 40, and a knocked-down red one comes back
        // with 40.
        hp = 29;
        _sprite.transform.eulerAngles = Vector3.zero;
        _wait_time = -1.0f + 0.25f * Random.value;
        // With -38 gravity, the JUMP_ATK2 launch speed of 20 peaks after about 20/38 ≈ 0.53
        // seconds. Falls are capped at 15 units per second.
        _gravity = -38f;
        _terminal_vy = -15f;
        _momentum_x = 0f;
        _velocity = Vector3.zero;

        // Zombot is a pretty sturdy enemy with notable defense and poise.
        _hurtbox.defense = 4;
        _hurtbox.poise = 2.5f;
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.METALLIC;

        // Set up palette
        if (_type == ZOMBOT_TYPE.ZOMBOT_BROKEN)
            _palette.SetPaletteIndex(1);
        else
            _palette.SetPaletteIndex(0);

        // The hitbox is always active, but its damage varies.
        _hitbox.SetColliderSize(true, 1.5f, 1.5f, new Vector2(1.1f, 0f));

        // Set initial facing states
        _transform.localScale = face_right ? Vector3.one : GL.flipped_x;

        // Special instructions to save.
        if (instructions == null)
            _Zombot_GoToState( ZOMBOT_STATE.IDLE );
        else if (instructions == "sleep")
            _Zombot_GoToState( ZOMBOT_STATE.SLEEPING );
        else if (instructions == "ambush")
            _Zombot_GoToState( ZOMBOT_STATE.AMBUSH );
        else
            throw new System.Exception("Unrecognized extra instruction requested of Zombot. Culprit: "+instructions);

        // Zombots have a sort of "walking" sound they make which changes a little bit for each variation.
        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        // The red variant gets different numeric arguments from the others, so its walk loop
        // sounds slightly different.
        _my_looping_audio.Follow(_transform);
        if (_type == ZOMBOT_TYPE.ZOMBOT_RED)
            _my_looping_audio.SetUp(false, 0, "p1_zombot_walk", false, 1f, 0.75f, 1.1f, 30f, true);
        else
            _my_looping_audio.SetUp(false, 0, "p1_zombot_walk", false, 1f, 0.95f, 1f, 30f, true);
    }

    public void InformStringEvent(string message)
    {
        // This actually is received even if Zombot is not the locust player's intended ambush target.
        // It alters zombot attack patterns slightly when he ambushes.
        if (message == "surprise_atk")
        {
            // Example: a fresh Zombot with 29 hp goes to 69. It then charges at once, and
            // _is_special changes later choices for the white variant.
            hp += 40;
            _is_special = true;
            _Zombot_GoToState(ZOMBOT_STATE.RUNUP_ATK1);
        }
    }

    // Receive signals from Sprite Animations which contain events to be triggered. Shakes, Sounds, etc.
    public void InformEvent(int event_id)
    {
        // This specific event is received only when the Zombot "materializes" from the ground.
        if(event_id == 10)
        {
            // Shakes only the sprite child, so the colliders and physics position stay where they
            // are.
            PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.5f, 0.03125f, 0, true);
        }

        // This specific event is received when the Zombot does its little gargling and rolling.
        if(event_id == 11)
        {
            PT2.sound_g.PlayUncommonSfx("p1_zombot_scream", _transform.position, 1.0f, 0.5f, 1.1f);

            // The knock-back angle is mirrored to match the current facing at the moment the slash
            // lands: 45 degrees when facing right and 135 when facing left.
            _hitbox.attack_stats.knock_back_angle = _transform.localScale.x > 0 ? 45f : 135f;

            // Two dust clouds go either side of the feet, and a third goes 1.5 units ahead in the
            // facing direction.
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.5f, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.5f, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff");
            
            if(_transform.localScale.x < 0)
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.5f, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff");
            else
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.5f, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff");


            // The damage values come from attack_stats, which the SLASHING or JUMP_ATK2 state
            // entry loads beforehand. The collider is then live for 0.1.
            _hitbox.Activate(0.1f);
        }

        // When the Zombot does a little touch of the head or hair.
        if(event_id == 12)
        {
            PT2.sound_g.PlayUncommonSfx("p1_zombot_headturn", _transform.position, 1f, 0.85f, 1.1f);
        }

        // Zombot shoots 3 acid spit projectiles.
        if(event_id == 13)
        {
            _SpitAcids();
        }
    }
    void _SpitAcids()
    {
        // Each projectile is fired faster and higher than the last, in the facing direction.
        PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1f, 0.4f, 1f, 0f);

        bool go_right = _transform.localScale.x > 0f;
        for (int i = 0; i < 3; i++)
        {
            ProjectileLogic proj = PT2.item_gen.SummonProjectile(_transform.position);
            proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_ACID_SPIT, null);
            // Example for facing right: i = 0, 1 and 2 give initial velocities (6,5), (12,6) and
            // (18,7). Facing left, the x values are negated.
            Vector2 init_vel = new Vector2(go_right ? 6f * (i + 1) : -6f * (i + 1), 5f + i);
            // The angle argument is 70 for rightward shots and 110 for leftward ones, so the
            // projectiles are mirrored the same way as the slash knock-back.
            proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, init_vel, init_vel.x > 0 ? 70f : 110f, 0f, -20f, true);
        }
    }

    /// <summary>
    /// Looks for the player in a box view_distance wide and 3 tall, on the facing side, or behind
    /// when reverse_direction is set. If require_line_of_sight is false, any overlap counts as
    /// spotted.
    /// </summary>
    bool _SpotPlayer(float view_distance = 10f, bool reverse_direction=false, bool require_line_of_sight = true)
    {
        bool go_right = _transform.localScale.x > 0f;
        if (reverse_direction)
            go_right = !go_right;
        Collider2D found_object = GL.E_SightBox(_transform.position, new Vector2(view_distance, 3f), go_right?DIRECTION.RIGHT: DIRECTION.LEFT, GL.mask_PLAYER);

        if (found_object != null)
        {
            // This Zombot doesn't need line of sight to see, and can spy through walls
            if (!require_line_of_sight)
                return true;
            // The ray starts one unit above the body's center and ends at the found collider. Any
            // ground or liftable collider in between counts as a blocked view.
            if(Physics2D.Linecast(_transform.position + Vector3.up, found_object.transform.position, GL.mask_GROUND_LIFTABLE))
                return false; // Zombot does have line of sight to see, but Gale is blocked by an obstacle.
            
            return true; // Zombot has line of sight to spot and Gale is in view
        }
        return false; // Gale not in view
    }

    void _Zombot_ChooseAttack()
    {
        // The red variant always charges. The other two variants pick randomly, and this method is
        // also how every aggro chain continues after an attack ends.
        if(_type == ZOMBOT_TYPE.ZOMBOT_RED)
            _Zombot_GoToState(ZOMBOT_STATE.RUNUP_ATK1);
        else if(_type == ZOMBOT_TYPE.ZOMBOT_WHITE)
        {
            // Right after an ambush slash, the white variant always follows up with a spit.
            if (_just_performed_ambush)
            {
                _Zombot_GoToState(ZOMBOT_STATE.SPIT_ATK);
                return;
            }
            else if (Random.value < 0.65f)
                _Zombot_GoToState(_is_special ? ZOMBOT_STATE.RUNUP_ATK1 : ZOMBOT_STATE.WALKUP_ATK1);
            else
                _Zombot_GoToState(ZOMBOT_STATE.SPIT_ATK);
        }
        else // _type == ZOMBOT_TYPE.ZOMBOT_BROKEN
        {
            float prob = 0.5f;
            // Within 2 units of the player, the slash chance rises from 50% to 70%. Otherwise the
            // broken variant spits.
            if (Vector2.Distance(_transform.position, _target.position) < 2f)
                prob = 0.7f;

            if (Random.value < prob)
            {
                _Zombot_GoToState(ZOMBOT_STATE.SLASHING);
                // The facing is set after the state change, and the SLASHING case leaves the scale
                // alone, so the slash is aimed at the player.
                _transform.localScale = _target.position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
            }
            else
                _Zombot_GoToState(ZOMBOT_STATE.SPIT_ATK);
        }
    }

    void _Zombot_GoToState(ZOMBOT_STATE new_state)
    {
        // Every state starts with a zeroed timer and counter and a normal animation speed. Callers
        // that want a different speed, such as the fast slash, must set it after calling this
        // method.
        _wait_time = 0f;
        _misc_counter = 0;
        _anim.speed = 1f;

        // Temporarily disable solid collider so Gale doesn't stand on it.
        if(new_state == ZOMBOT_STATE.SLEEPING)
            _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE);
        // Reenable solid collider when finished
        else if (StateFn == _STATE_ZombotRising)
            _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY);

        // Exit behavior on certain states
        if(StateFn == _STATE_ZombotJumpAtk2)
        {
            // Cancel Rotate Animation
            LeanTween.cancel(_sprite.gameObject);
            _sprite.transform.eulerAngles = Vector3.zero;

            _hitbox.Deactivate();
            _hitbox.SetColliderSize(true, 1.5f, 1.5f, new Vector2(1.1f, 0f));
        }


        // Only SLEEPING sets this flag, so every other state gets the standing collider size.
        bool call_shrink_off = false;       // Whether or not the Zombot collider should shrink
        // Taken before any case runs, from the player's side relative to the body. Only JUMP_ATK2
        // uses it.
        bool move_right = _target.position.x > _transform.position.x;
        switch (new_state)
        {
            case ZOMBOT_STATE.SLEEPING:
                call_shrink_off = true;
                // Picks one of two sleeping poses at random.
                _anim.SetInteger(GL.anim, Random.value>0.5f?42:43);
                StateFn = _STATE_ZombotSleep;
                break;
            case ZOMBOT_STATE.AMBUSH:
                // The pose depends on the x position modulo 3. Example: x = 5 gives 2, which picks
                // 46, and x = 4 gives 1, which picks 47. A negative x gives a negative remainder
                // in C#, so it always picks 47.
                _anim.SetInteger(GL.anim, _transform.position.x%3f > 1.5f ? 46 : 47);
                StateFn = _STATE_ZombotAmbush;
                break;
            case ZOMBOT_STATE.RISING:
                PT2.sound_g.PlayUncommonSfx("p1_zombot_getup", _transform.position, 1.0f, 0.5f, 1f);
                _anim.SetInteger(GL.anim, 34);
                StateFn = _STATE_ZombotRising;
                break;
            case ZOMBOT_STATE.IDLE:
                _anim.SetInteger(GL.anim, 30);
                StateFn = _STATE_ZombotIdle;
                break;
            case ZOMBOT_STATE.PACE_FORWARD:
                // Pacing direction is a coin flip at 3 units per second, and the facing is set to
                // match.
                if (Random.value < 0.5f)
                {
                    _velocity.x = 3f;
                    _transform.localScale = Vector3.one;
                }
                else
                {
                    _velocity.x = -3f;
                    _transform.localScale = GL.flipped_x;
                }
                _anim.SetInteger(GL.anim, 31);
                _my_looping_audio.Play();
                StateFn = _STATE_ZombotPace;

                // Hacks. It's early JUICE game dev technology!!! 
                // This forces a balance check
                _platbox.enabled = false;
                _platbox.enabled = true;

                break;
            case ZOMBOT_STATE.WALKUP_ATK1:
                _anim.SetInteger(GL.anim, 31);
                StateFn = _STATE_ZombotWalkupAtk1;
                // Seeded at 29 so the first tick brings the counter to 30, and the every-30-ticks
                // steering in _STATE_ZombotWalkupAtk1 aims at the player straight away.
                _misc_counter = 29;

                // Hacks. It's early JUICE game dev technology!!! 
                // This forces a balance check
                _platbox.enabled = false;
                _platbox.enabled = true;

                break;
            case ZOMBOT_STATE.SLASHING:
                // The slash damage is loaded here. The hitbox only becomes live when animation
                // event 11 arrives.
                _hitbox.attack_stats = DB.AT_map["p1_zombot_slash"];
                _anim.SetInteger(GL.anim, 33);
                StateFn = _STATE_ZombotSlashing;
                break;
            case ZOMBOT_STATE.HEAD_TURN:
                _anim.SetInteger(GL.anim, 35);
                PT2.sound_g.PlayUncommonSfx("p1_zombot_headturn", _transform.position, 1f, 0.8f, 1.1f);
                StateFn = _STATE_ZombotHeadTurn;
                break;
            case ZOMBOT_STATE.HEAD_TURN_ATK:
                _anim.SetInteger(GL.anim, 36);
                PT2.sound_g.PlayUncommonSfx("p1_zombot_headturn", _transform.position, 1f, 0.8f, 1.1f);
                StateFn = _STATE_ZombotHeadTurnAtk;
                break;
            case ZOMBOT_STATE.SPIT_ATK:
                _just_performed_ambush = false;
                _anim.SetInteger(GL.anim, 41);
                PT2.sound_g.PlayUncommonSfx("p1_zombot_gargle", _transform.position, 1f, 0.5f, 1.1f);
                StateFn = _STATE_ZombotSpitAtk;
                break;
            case ZOMBOT_STATE.RUNUP_ATK1:
                _anim.SetInteger(GL.anim, 32);
                StateFn = _STATE_ZombotRunupAtk1;
                // Seeded at 14 so the first tick brings the counter to 15, and the run at 12 units
                // per second toward the player starts immediately.
                _misc_counter = 14;

                // Hacks. It's early JUICE game dev technology!!! 
                // This forces a balance check
                _platbox.enabled = false;
                _platbox.enabled = true;

                break;
            case ZOMBOT_STATE.JUMP_ATK1:
                _anim.SetInteger(GL.anim, 44);
                StateFn = _STATE_ZombotJumpAtk1;
                break;
            case ZOMBOT_STATE.JUMP_ATK2:
                _anim.SetInteger(GL.anim, 45);
                // Launches at 20 upward and 5 toward the player. The enlarged hitbox is live for
                // 2, and the sprite is spun 2160 degrees (six turns) by a tween that is cancelled
                // on exit.
                _velocity.x = move_right ? 5f : -5f;
                _velocity.y = 20f;
                PT2.sound_g.PlayUncommonSfx("p1_zombot_scream", _transform.position, 1f, 0.5f, 0.8f);

                _hitbox.attack_stats = DB.AT_map["p1_zombot_somersault"];
                _hitbox.SetColliderSize(true, 2.2f, 2.25f, Vector2.zero);
                _hitbox.Activate(2f);
                PT2.juicer.J_RotateTween(_sprite.transform, 2160);

                StateFn = _STATE_ZombotJumpAtk2;
                break;
            case ZOMBOT_STATE.JUMP_ATK3:
                _anim.SetInteger(GL.anim, 44);
                StateFn = _STATE_ZombotJumpAtk3;
                break;
        }

        // Hurtbox is larger when the Zombot is regular sized, smaller when asleep.
        if (call_shrink_off)
        {
            // This block is the last one in the method, so the early returns only skip resizing
            // when the box already has that height. The exact float comparisons hold because this
            // method assigns the same literals.
            if (_type == ZOMBOT_TYPE.ZOMBOT_BROKEN)
            {
				if (_platbox.size.y == 0.25f)
					return;
                // The broken variant lies as a 0.25-tall strip near its base, while the others
                // keep a 1.13-tall box shifted down by 0.5.
                _hurtbox.SetColliderSize(new Vector2(1.125f, .25f), new Vector2(-0.06f, -0.275f));
                _platbox.size = new Vector2(1f, 0.25f);
                _platbox.offset = new Vector2(-0.03f, -0.275f);
            }
            else
            {
				if (_platbox.size.y == 1.13f)
					return;
                _hurtbox.SetColliderSize(new Vector2(1.125f, 1.13f), new Vector2(-0.06f, -0.5f));
                _platbox.size = new Vector2(1f, 1.13f);
                _platbox.offset = new Vector2(-0.03f, -0.5f);
            }
        }
        else
        {
            if (_type == ZOMBOT_TYPE.ZOMBOT_BROKEN)
            {
				if (_platbox.size.y == 1.5f)
					return;
                // When standing, the broken variant is 1.5 tall and raised by 0.35, and the others
                // are 2.125 tall and centered.
                _hurtbox.SetColliderSize(new Vector2(1.125f, 1.5f), new Vector2(-0.06f, 0.35f));
                _platbox.size = new Vector2(1f, 1.5f);
                _platbox.offset = new Vector2(-0.03f, 0.35f);
            }
            else
            {
				if (_platbox.size.y == 2.125f)
					return;
                _hurtbox.SetColliderSize(new Vector2(1.125f, 2.125f), new Vector2(-0.06f, 0));
                _platbox.size = new Vector2(1f, 2.125f);
                _platbox.offset = new Vector2(-0.03f, 0);
            }
        }
    }

    void _STATE_ZombotSleep()
    {
        // Horizontal speed keeps 85% of itself on each grounded step, so a knocked-down body
        // slides to a stop.
        if (_mover2.collision_info.below)
            _velocity.x *= 0.85f;
        
        // This Zombot is in a deep sleep so no standard timer needed
        // (Zombots buried in sand)
        if (_type == ZOMBOT_TYPE.ZOMBOT_RED)
        {
            // These shakes only happen while the counter climbs up from the -400 knockdown value.
            // They warn of waking 250, 300 and 350 steps after the knockdown, and the last one is
            // stronger.
            if(_misc_counter == -150)
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.3f, 0.03125f, 0, true);
            if (_misc_counter == -100)
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.3f, 0.03125f, 0, true);
            if (_misc_counter == -50)
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 1.0f, 0.03125f, 0, true);
        }


        // The counter rises by one each step and resets after passing 10, so the player check runs
        // every 11 steps. From -400 the first check comes 411 steps after a knockdown.
        _misc_counter++;
        if (_misc_counter > 10)
        {
            _misc_counter = 0;
            // The wake check uses a 15 by 10 box on both sides with no line-of-sight test.
            if (GL.E_SightBox(_transform.position, new Vector2(15f, 10f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER))
                _Zombot_GoToState(ZOMBOT_STATE.RISING);
        }
    }
    void _STATE_ZombotAmbush()
    {
        // The trap is unarmed for the first 0.2 seconds. After that it slashes as soon as the
        // player is within a 2.3 by 1.6 box in front.
        if (_wait_time < 0.2f)
            return;
        if (GL.E_SightBox(_transform.position, new Vector2(2.3f, 1.6f), _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER))
        {
            PT2.sound_g.PlayUncommonSfx("robo_reconnect", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
            _Zombot_GoToState(ZOMBOT_STATE.SLASHING);
            // Set after the state change because only entering SPIT_ATK clears this flag, so it
            // survives into the next attack choice.
            _just_performed_ambush = true;
        }
    }
	void _STATE_ZombotRising()
    {
        // Getting up takes 0.7 seconds. Leaving this state is also what restores the TEAM_ENEMY
        // collision rule in _Zombot_GoToState.
        if (_mover2.collision_info.below)
            _velocity.x *= 0.85f;
        if (_wait_time > 0.70f)
            _Zombot_GoToState(ZOMBOT_STATE.IDLE);
    }
	void _STATE_ZombotIdle()
    {
        if (_mover2.collision_info.below)
            _velocity.x *= 0.85f;
        // Whenever Idle, Zombot should check for Gale.
        _misc_counter++;
        // The counter starts at 0 on entry, so the player check runs on every 10th step.
        if (_misc_counter%10 == 0)
        {
            if (_SpotPlayer(require_line_of_sight: false))
            {
                _Zombot_ChooseAttack();

                // The aggro chain starts after the attack is chosen. Only the red variant chains
                // attacks.
                if (_type == ZOMBOT_TYPE.ZOMBOT_RED)
                {
                    _aggro_count = 3;
                    _aggroed = true;
                }
                return;
            }
        }

        if (_wait_time > 1.5f)
        {

            // The broken Zombot is quite a useless enemy compared to the other ones, sometimes it just does nothing
            if (_type == ZOMBOT_TYPE.ZOMBOT_BROKEN)
            {
                // One random draw decides everything: below 0.35 it turns its head (35%), above
                // 0.8 it restarts idle facing the other way (20%), and otherwise it just restarts
                // idle (45%).
                float prob = Random.value;
                if (prob < 0.35f)
                    _Zombot_GoToState(ZOMBOT_STATE.HEAD_TURN);
                else
                {
                    // Re-entering IDLE resets the timer, so the broken variant can stay idle for
                    // another 1.5 seconds or more.
                    _Zombot_GoToState(ZOMBOT_STATE.IDLE);
                    if (prob > 0.8f)
                        _transform.localScale = _transform.localScale.x > 0 ? GL.flipped_x : Vector3.one;
                }
            }
            else
            {
                if (Random.value < 0.35f)
                    _Zombot_GoToState(ZOMBOT_STATE.HEAD_TURN);
                else
                    _Zombot_GoToState(ZOMBOT_STATE.PACE_FORWARD);
            }
        }
    }
	void _STATE_ZombotPace()
    {
        _misc_counter++;

        // Checks to see if gale is coming into view.
        if(_misc_counter%10 == 0)
        {
            if(_SpotPlayer(require_line_of_sight:false))
            {
                _Zombot_ChooseAttack();

                if (_type == ZOMBOT_TYPE.ZOMBOT_RED)
                {
                    _aggro_count = 3;
                    _aggroed = true;
                }
                return;
            }
            else if (GL.E_SightBox(_transform.position, new Vector2(2.3f, 1.6f), _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_LIFTABLE))
            {
                _Zombot_GoToState(ZOMBOT_STATE.SLASHING);
                return;
            }
        }

        if (_misc_counter%20 == 0)
            _my_looping_audio.Play();

        // Pacing lasts up to 2 seconds before the enemy goes back to idle.
        if (_wait_time > 2.0f)
            _Zombot_GoToState(ZOMBOT_STATE.IDLE);
    }
	void _STATE_ZombotWalkupAtk1()
    {
        _misc_counter++;
        // Zombot checks to see if Gale is close enough to begin attacking. This is needed for proper balance.
        if (_misc_counter % 10 == 0 && _wait_time > 0.25f)
        {
            if (GL.E_SightBox(_transform.position, new Vector2(2.3f, 1.6f), _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER_LIFTABLE))
            {
                _Zombot_GoToState(ZOMBOT_STATE.SLASHING);
                return;
            }
        }

        // Zombot makes sounds as it wanders about.
        if(_misc_counter%20 == 0)
			_my_looping_audio.Play();

        // Change directions every once in a while.
        if(_misc_counter%30 == 0)
        {
            // Every 30 steps it turns toward the player and walks at 3. The first turn happens on
            // entry because of the seed of 29.
            bool going_right = _target.position.x > _transform.position.x;
            if (going_right)
            {
                _velocity.x = 3f;
                _transform.localScale = Vector3.one;
            }
            else
            {
                _velocity.x = -3f;
                _transform.localScale = GL.flipped_x;
            }
        }

        // If nothing comes within reach after 4 seconds, it gives up and goes idle.
        if (_wait_time > 4f)
        {
            _Zombot_GoToState(ZOMBOT_STATE.IDLE);
            return;
        }
    }
	void _STATE_ZombotRunupAtk1()
    {
        _misc_counter++;
        // Zombot checks to see if Gale is close enough to begin attacking. This is needed for proper balance.
        if (_wait_time > 0.25f && _misc_counter % 10 == 0)
        {
            bool ground_near = GL.E_SightBox(_transform.position, new Vector2(2.3f, 1.6f), _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER_LIFTABLE) != null;
            bool player_above = false;
            // The white variant never checks above, so its charge can only end in a slash or a
            // timeout.
            if(_type != ZOMBOT_TYPE.ZOMBOT_WHITE)
                player_above = GL.E_SightBox(_transform.position + Vector3.up, new Vector2(7f,6f), DIRECTION.UP, GL.mask_PLAYER) != null;
            if (ground_near && player_above)
            {
                // When something is in front and the player is also within 7 by 6 above, there is
                // an even chance of jumping or slashing.
                _Zombot_GoToState(Random.value < 0.5f ? ZOMBOT_STATE.JUMP_ATK1 : ZOMBOT_STATE.SLASHING);
                return;
            }
            else if(player_above)
            {
                _Zombot_GoToState(ZOMBOT_STATE.JUMP_ATK1);
                return;
            }
            else if (ground_near)
            {
                _Zombot_GoToState(ZOMBOT_STATE.SLASHING);
                // The double animation speed is set after the state change because
                // _Zombot_GoToState resets the speed to 1.
                _anim.speed = 2f;
                return;
            }
        }

        // Zombot makes sounds as it runs about
        if (_misc_counter % 7 == 0)
        {
            _my_looping_audio.Play();
            if (_transform.localScale.x > 0)
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff");
            else
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff");
        }

        // Change directions every once in a while.
        if (_misc_counter%15 == 0)
        {
            // Every 15 steps it turns toward the player and runs at 12. The first turn comes on
            // entry from the seed of 14.
            bool going_right = _target.position.x > _transform.position.x;
            if (going_right)
            {
                _velocity.x = 12f;
                _transform.localScale = Vector3.one;
            }
            else
            {
                _velocity.x = -12f;
                _transform.localScale = GL.flipped_x;
            }
        }

        if (_wait_time > 2f)
        {
            // Red example: spotting sets the count to 3. When attacks end the count goes to 2, 1
            // and then 0, and each of those endings chooses another attack. The fourth attack then
            // finds _aggroed false and goes idle.
            if (_aggroed)
            {
                _aggro_count--;
                if (_aggro_count <= 0)
                    _aggroed = false;
                _Zombot_ChooseAttack();
            }
            else
                _Zombot_GoToState(ZOMBOT_STATE.IDLE);
            return;
        }
    }
	void _STATE_ZombotJumpAtk1()
    {
        if (_mover2.collision_info.below)
            _velocity.x *= 0.85f;
        // The crouch before the somersault lasts 0.3 seconds.
        if (_wait_time > 0.3f)
            _Zombot_GoToState(ZOMBOT_STATE.JUMP_ATK2);
    }
	void _STATE_ZombotJumpAtk2()
    {
        // When wait time > 0.3f, that means the Zombot is finally able to slam down on the ground again,
        // and the collider should turn on to deal damage to the player.
        if(_wait_time > 0.3f && _mover2.collision_info.below)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.3f, _transform.position.y - 0.85f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.3f, _transform.position.y - 0.85f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff");
            // On landing it throws dust, shakes the camera, and emits colored bits. The state
            // change to JUMP_ATK3 also runs the JUMP_ATK2 exit cleanup.
            PT2.camera_control.ActionShake(0.125f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position + new Vector3(0.4f, -0.5f, 0), 4, Vector2.zero, DIRECTION.UP, "8c6239");

            PT2.sound_g.PlayUncommonSfx("robo_reconnect", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
            _Zombot_GoToState(ZOMBOT_STATE.JUMP_ATK3);
        }
    }
	void _STATE_ZombotJumpAtk3()
    {
        if (_mover2.collision_info.below)
            _velocity.x *= 0.85f;
        // Recovery lasts 0.3 seconds, then the aggro chain continues or the enemy goes idle.
        if (_wait_time > 0.3f)
        {
            if (_aggroed)
            {
                _aggro_count--;
                if (_aggro_count <= 0)
                    _aggroed = false;
                _Zombot_ChooseAttack();
            }
            else
                _Zombot_GoToState(ZOMBOT_STATE.IDLE);
        }
    }
	void _STATE_ZombotSlashing()
    {
        if(_type == ZOMBOT_TYPE.ZOMBOT_RED)
        {
            // The red variant keeps 95% of its speed per grounded step against 85% for the others,
            // so a red charge carries it further into the slash.
            if (_mover2.collision_info.below)
                _velocity.x *= 0.95f;
        }    
        else
        {
            if (_mover2.collision_info.below)
                _velocity.x *= 0.85f;
        }
        
        // A slash lasts 1.2 seconds before the aggro chain decides what comes next.
        if (_wait_time > 1.2f)
        {
            if (_aggroed)
            {
                _aggro_count--;
                if (_aggro_count <= 0)
                    _aggroed = false;
                _Zombot_ChooseAttack();
            }
            else
                _Zombot_GoToState(ZOMBOT_STATE.IDLE);
        }
    }
	void _STATE_ZombotHeadTurn()
    {
        if (_mover2.collision_info.below)
            _velocity.x *= 0.85f;
        // Going to IDLE resets the timer to 0, so the window test just below returns and no second
        // transition happens in the same step.
        if (_wait_time > 2f)
            _Zombot_GoToState(ZOMBOT_STATE.IDLE);
        // The player check only runs between 0.5 and 1.5 seconds into the 2-second turn.
        if (_wait_time < 0.5f || _wait_time > 1.5f)
            return;

        _misc_counter++;
        // Whenever Zombot is turning his head, Zombot is checking for Gale's presence.
        if (_misc_counter % 10 == 0)
        {
            // It looks behind itself, in the direction the head turn faces.
            if (_SpotPlayer(reverse_direction: true, require_line_of_sight: false))
            {
                _Zombot_GoToState(ZOMBOT_STATE.HEAD_TURN_ATK);
                if (_type == ZOMBOT_TYPE.ZOMBOT_RED)
                {
                    _aggro_count = 3;
                    _aggroed = true;
                }
                return;
            }
        }
    }
	void _STATE_ZombotHeadTurnAtk()
    {
        if (_mover2.collision_info.below)
            _velocity.x *= 0.85f;

        // After a 0.4-second reaction it picks an attack. For the red variant this continues the
        // aggro chain set when it spotted the player.
        if (_wait_time > 0.4f)
            _Zombot_ChooseAttack();
    }
	void _STATE_ZombotSpitAtk()
    {
        if (_mover2.collision_info.below)
            _velocity.x *= 0.85f;

        // Zombot vomits spit from his mouth.
        if(_wait_time < 1.5f)
        {
            _misc_counter++;
            // For the first 1.5 seconds it drips green bits every 5 steps and re-faces the player
            // every 10 steps. Acid only flies when animation event 13 calls _SpitAcids.
            if (_misc_counter % 5 == 0)
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 1,
                    Vector2.zero, DIRECTION.DOWN, GL.green_color);
            if (_misc_counter % 10 == 0)
                _transform.localScale = _target.position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
        }

        // By this time, Zombot will have spat those acid spit projectiles
        if (_wait_time > 2.5f)
            _Zombot_GoToState(ZOMBOT_STATE.IDLE);
    }

    // IGaleJumpable
    // ---------------------------------------------
    public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
    {
        // The bounce sends the player 4 units per second away from the body's center on the side
        // they are on, with a fixed upward speed of 7, whatever speed they arrived with.
        PT2.sound_g.PlayGlobalCommonSfx(148, 0.4f, GL.M_RandomPitch(1f, 0.1f));

        // Zombot is a slippery bastard and gale moves at a fixed height.
        velocity.x = bouncer_transform.position.x > _transform.position.x ? 4f : -4f;
        velocity.y = 7f;
        return GALE_JUMP_RXN.BOUNCE_FREE_LIMITED;
    }

    //IOwnHurtbox
    // ---------------------------
    public void InformAttackResult(Hurtbox.AttackResult attack_result) { }
    /// <summary>
    /// Returns true only when the hit defeats the enemy: either a white or broken variant is
    /// destroyed, or a red one is knocked down. Every other path returns false.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Bomb hits double the damage and also strengthen how the body breaks apart.
        bool bomb = attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB);

        // If Red Zombot is asleep and not awoken yet, he can ONLY be awoken with a ZERO hit.
        if (_type == ZOMBOT_TYPE.ZOMBOT_RED && StateFn == _STATE_ZombotSleep)
        {
            // A sleeping red one takes no damage. It only shows a zero and is pushed by the
            // knock-back.
            _velocity.y = attack_result.knock_back.y;
            _momentum_x = attack_result.knock_back.x;
            PT2.item_gen.DisplaySymbol(_transform.position, DamageNumberLogic.SYMBOL.ZERO, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL_GRAY);
            // While the knockdown counter is still negative, hits cannot wake it. A red one that
            // started asleep has a counter of 0 or more, so a hit makes it rise.
            if (_misc_counter >= 0)
            {
                _Zombot_GoToState(ZOMBOT_STATE.RISING);
            }
            return false;
        }

        if (bomb)
        {
            // Example: a bomb hit of 10 becomes 20, and the doubled value is the number shown.
            attack_result.final_damage_transferred *= 2;
            PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
        }
        else
            PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
        // Example: 29 hp minus a 20-damage bomb hit leaves 9, so the enemy survives. A second hit
        // of 9 or more takes it to 0 or below, which is the defeat branch.
        hp -= attack_result.final_damage_transferred;

        if (hp <= 0)
        {
            // Zombot must have been shot twice. Quite a rare scenario.
            if (ObjectPool.IsARecycled(gameObject))
                return false;

            // Records the defeat with the object code and runs the defeated command at this
            // position.
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);

            PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0, false);

            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, 1f * Vector3.one, DIRECTION.NONE, "4dd260");

            // Handling drops
            if (_type == ZOMBOT_TYPE.ZOMBOT_WHITE)
                PT2.item_gen.DropLoot(_transform.position, "P1_ZOMBOT_WHITE");
            else if (_type == ZOMBOT_TYPE.ZOMBOT_RED)
                PT2.item_gen.DropLoot(_transform.position, "P1_ZOMBOT_RED");
            else if (_type == ZOMBOT_TYPE.ZOMBOT_BROKEN)
                PT2.item_gen.DropLoot(_transform.position, "P1_ZOMBOT_BROKEN");

            PT2.sound_g.PlayUncommonSfx("p1_zombot_shutoff", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, 1f * Vector3.one, DIRECTION.UP);

            // Each Zombot can be easier killed by a sufficiently weak attack, or be broken into chunks by a really powerful one.
            if (_type == ZOMBOT_TYPE.ZOMBOT_WHITE)
            {
                // A white one shatters when the knock-back magnitude is at least 7 or the hit is a
                // bomb. Otherwise it leaves one carcass thrown at 1.5 times the knock-back.
                if (attack_result.knock_back.magnitude >= 7f || bomb)
                {
                    if (bomb)   // Bomb often does an ok amount of knockback too
                        attack_result.knock_back *= 1.65f;
                    Zombot_BreakIntoPieces(_transform.position, false, attack_result.knock_back, carcass_blue_color);
                }
                else
                    PT2.item_gen.CreateCarcass(-16, _transform.position, 1.5f * attack_result.knock_back, true, attack_result.knock_back.x > 0, null, carcass_blue_color);
                // The object goes back to the pool. The IsARecycled check above stops a second
                // lethal hit from repeating the defeat.
                gameObject.Recycle();
                return true;
            }
            else if (_type == ZOMBOT_TYPE.ZOMBOT_BROKEN)
            {
                if (bomb)   // Bomb often does an ok amount of knockback too
                    attack_result.knock_back *= 1.65f;
                // The broken variant always shatters, as a half body, in red.
                Zombot_BreakIntoPieces(_transform.position, true, attack_result.knock_back, carcass_red_color);
                gameObject.Recycle();
                return true;
            }

            // A red one is not destroyed. It is knocked into the sleep state with 40 hp and a
            // doubled horizontal push.
            _aggro_count = 0;
            _aggroed = false;
            _velocity.y = attack_result.knock_back.y;
            _momentum_x = 2f * attack_result.knock_back.x;
            _Zombot_GoToState(ZOMBOT_STATE.SLEEPING);

            hp = 40;
            // Set after the state change, which would otherwise reset it to 0. This gives a
            // countdown of 411 steps before the first wake check, and no hit can wake it while the
            // counter is negative.
            _misc_counter = -400;
            return true;
        }
        else
        {
            // Wasn't a hit that knocked the Zombot down. Red and White Zombot get knocked back slightly. Broken doesn't care.
            if(_type!=ZOMBOT_TYPE.ZOMBOT_BROKEN)
            {
                // The vertical knock-back replaces the current vertical speed, and twice the
                // horizontal knock-back goes into the momentum that decays in FixedUpdate.
                _velocity.y = attack_result.knock_back.y;
                _momentum_x = 2f*attack_result.knock_back.x;
            }

            // Receive flash to signal!          
            if (attack_result.final_damage_transferred > 3)
            {
                // Only hits of more than 3 damage shake the sprite and spray liquid.
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.125f, 0.0625f,0,false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, 1f * Vector3.one, DIRECTION.NONE, "4dd260");
            }

            // Let's see if the attack causes Zombot to turn around
            if(_type == ZOMBOT_TYPE.ZOMBOT_BROKEN || _type == ZOMBOT_TYPE.ZOMBOT_WHITE)
            {
                // True when the knock-back points the same way the body faces.
                bool front_blow = (attack_result.knock_back.x > 0 && _transform.localScale.x > 0) || (attack_result.knock_back.x < 0 && _transform.localScale.x < 0);
                
                
                // A hit on an ambusher or a sleeper interrupts it at once: the ambusher charges
                // and the sleeper gets up.
                if (StateFn == _STATE_ZombotAmbush)
                {
                    PT2.sound_g.PlayUncommonSfx("robo_reconnect", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
                    _Zombot_GoToState(ZOMBOT_STATE.RUNUP_ATK1);
                }
                else if (StateFn == _STATE_ZombotSleep)
                    _Zombot_GoToState(ZOMBOT_STATE.RISING);
                else if (front_blow)
                {
                    // A hit with knock-back along the facing only makes it look around while it is
                    // idle or pacing. In any other state it keeps going.
                    if (StateFn == _STATE_ZombotPace || StateFn == _STATE_ZombotIdle)
                        _Zombot_GoToState(ZOMBOT_STATE.HEAD_TURN);
                }
            }
            else
            {
                // Red Zombot doesn't care if it was damaged from the back or front: He's always aggressive no matter what!
                if (StateFn == _STATE_ZombotIdle || StateFn == _STATE_ZombotPace || StateFn == _STATE_ZombotHeadTurn || StateFn == _STATE_ZombotHeadTurnAtk)
                {
                    // The red variant starts a new aggro chain and charges when hit while idle,
                    // pacing or turning its head, whatever the knock-back direction.
                    _aggroed = true;
                    _aggro_count = 3;
                    _Zombot_GoToState(ZOMBOT_STATE.RUNUP_ATK1);
                }
            }
        }
        return false;
    }
    // ------------------

    public static void Zombot_BreakIntoPieces(Vector3 position, bool is_half_a_zombot, Vector2 killing_knockback, string carcass_color)
    {
        // Spawns carcass pieces at a given position: four for a half body, six for a whole one.
        // Each piece gets a velocity built from the killing knock-back. Being static, it needs no
        // live instance.
        PT2.sound_g.PlayUncommonSfx("p1_metal_sweetener", position, 1f, 0.4f, GL.M_RandomPitch(1.05f, 0.05f));

        Vector3 parent_pos = position;
        float k_ang = GL.M_Vector2ToAngle(killing_knockback);
        // The pieces use 2.5 times the knock-back's length. Example: a knock-back of length 4
        // gives a speed of 10.
        float k_mag = 2.5f*killing_knockback.magnitude;

        // The top piece starts one unit up, with a random horizontal speed between -5 and 5 and a
        // vertical speed of 2.5 times the knock-back's y plus up to 5 extra.
        PT2.item_gen.CreateCarcass(-11, parent_pos+new Vector3(0,1,0), new Vector2(-5 + (10 * Random.value), (2.5f*killing_knockback.y) + (5f*Random.value)), true, killing_knockback.x > 0, null, carcass_color);
        PT2.item_gen.CreateCarcass(-14, parent_pos, 2.5f*killing_knockback, true, false, null, carcass_color);
        // The two side pieces fly at right angles to the knock-back, rotated plus and minus 90
        // degrees from the angle GL.M_Vector2ToAngle reports. Each randomly uses one of two piece
        // indices.
        PT2.item_gen.CreateCarcass(Random.value > 0.5f ? -12 : -13, parent_pos + new Vector3(0.5f, 0.5f, 0), k_mag*GL.M_AngleToVector2(k_ang+90f, 1f), true, true, null, carcass_color);
        PT2.item_gen.CreateCarcass(Random.value > 0.5f ? -12 : -13, parent_pos + new Vector3(-0.5f, 0.5f, 0), k_mag*GL.M_AngleToVector2(k_ang-90f, 1f), true, false, null, carcass_color);
        if (!is_half_a_zombot)
        {
            // Only a whole body adds two lower pieces, thrown in opposite directions at 1.5 times
            // the knock-back.
            PT2.item_gen.CreateCarcass(-15, parent_pos + new Vector3(0.5f, -0.5f, 0), 1.5f * killing_knockback, true, false, null, carcass_color);
            PT2.item_gen.CreateCarcass(-15, parent_pos + new Vector3(-0.5f, -0.5f, 0), -1.5f * killing_knockback, true, true, null, carcass_color);
        }
    }

    // FixedUpdate
    // ---------------------------------------------
    void FixedUpdate()
    {
        // The timer advances before the state runs, and the state runs before physics, so
        // velocities set by a state or a state change take effect in the same step. Inside
        // FixedUpdate, Time.deltaTime is the fixed step.
        _wait_time += Time.deltaTime;
        if (StateFn != null)
            StateFn();

        // Velocity
        _velocity.y += _gravity*Time.deltaTime;
        // Falling speed is capped at 15 units per second.
        if (_velocity.y < _terminal_vy)
            _velocity.y = _terminal_vy;

        // Momentum is added to the state's horizontal speed. Once it reaches exactly 0, the plain
        // velocity move is used instead.
        if(_momentum_x != 0)
        {
            _mover2.Move(new Vector3(Time.deltaTime * (_velocity.x + _momentum_x), Time.deltaTime * _velocity.y, 0));
            // Momentum shrinks by 10% each step and snaps to 0 below 0.01. Example: a push of 8
            // needs about 64 steps, since 8 × 0.9^64 is about 0.0094.
            _momentum_x *= 0.9f;
            if (Mathf.Abs(_momentum_x) < 0.01f)
                _momentum_x = 0f;
        }
        else
            _mover2.Move(_velocity * Time.deltaTime);

        // Touching a ceiling or the floor zeroes the vertical speed, so gravity starts again from
        // 0 each grounded step instead of building up.
        if (_mover2.collision_info.above || _mover2.collision_info.below)
            _velocity.y = 0f;
    }
}
