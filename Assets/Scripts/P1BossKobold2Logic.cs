/*
 * Runs a boss enemy as a state machine. StateFn holds the routine for the current state;
 * FixedUpdate calls it each tick and then applies gravity, velocity and decaying momentum through
 * Mover2. Every transition goes through _GoToState, which resets the shared timers (_wait_time,
 * _misc_counter) and does that state's one-time setup before swapping StateFn. Moves come from
 * move_pool, which is refilled and shuffled from the front of move_list, and the phase flags
 * _MACH_2 and _MACH_3 widen that range. Damage in ReceiveAttackResult starts the phase cutscenes
 * at hp 500 and 300, while string and numeric events fire attacks and resume phases.
 * Initialize_Kobold2 must run after Awake and before any fight message.
 */
using System.Collections.Generic;
using UnityEngine;

public class P1BossKobold2Logic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
    /// <summary>
    /// Four fixed warp points. Indices 0 and 1 sit at y 107.5 and indices 2 and 3 at y 116.5; even
    /// indices are at x 34.5 and odd ones at x 58.5. The ship attacks pass index 2 or 3, so they
    /// always land on the upper pair.
    /// </summary>
    private static readonly Vector3[] _corner_locations = new Vector3[4] { new Vector3(34.5f, 107.5f), new Vector3(58.5f, 107.5f), new Vector3(34.5f, 116.5f), new Vector3(58.5f, 116.5f) };

    /// <summary>
    /// Public, so they are filled from outside this class. Initialize_Kobold2 overwrites their
    /// attack stats, and they are switched on only by InformEvent ids 4, 20 and 30.
    /// </summary>
    public Hitbox _swipe_hitbox;
    public Hitbox _dive_hitbox;
    public Hitbox _dive_slash_hitbox;

    /// <summary>
    /// Uniform size applied on every facing change; facing is only the sign of localScale.x. In the
    /// run, dash and beam code a positive x goes with leftward motion or a 180-degree shot
    /// (KILL_DASH_3 moves at -8 then). GL.flipped_x is used for the other side.
    /// </summary>
    private float _SCALAR = 1.1f;
    /// <summary>
    /// _WOLF_SPD is the horizontal run speed of the spin-jump-fire states. _WOLF_RECOVERY_LAG is
    /// added to the end delays of SPIN_JUMP_FIRE_4 (0.3 + 1 = 1.3 s) and FAR_SNIPE_2 (0.6 + 1 = 1.6
    /// s).
    /// </summary>
    private float _WOLF_SPD = 8;
    private float _WOLF_RECOVERY_LAG = 1;

    /// <summary>
    /// Arena edges in world x, read only by _WallCheckAndReverse during the spin-jump states.
    /// </summary>
    private float _LEFT_BOUNDS = 32.875f;
    private float _RIGHT_BOUNDS = 60.25f;

    private BoxCollider2D _platbox;
    private Hurtbox _hurtbox;
    /// <summary>
    /// Per-tick routine of the current state. It is replaced only by _GoToState and by the direct
    /// return from BUSY_WAIT_SWIPE to the ship attack. Other methods compare it with method groups
    /// (==) to learn the state, which works because delegates to the same instance method compare
    /// equal.
    /// </summary>
    private System.Action StateFn;
    private Mover2 _mover2;
    private Animator _anim;
	private SpriteRenderer _sprite;
	private Transform _transform;
    private EnemyHealthHudLogic _my_health_bar;

    /// <summary>
    /// _velocity is set by states and pulled by gravity. _momentum holds knock-back from light
    /// hits; it is added to _velocity in each move and shrinks by 0.9 per tick.
    /// </summary>
    private Vector3 _velocity, _momentum;
    private int hp, max_hp;
    /// <summary>
    /// Time of the last accepted super-effective hit. Another super-effective hit less than one
    /// second later is ignored entirely, with no damage.
    /// </summary>
    private float _prev_dmg_time; //Damage 1 time only
    /// <summary>
    /// Seconds since the current state began. FixedUpdate adds Time.deltaTime each tick, and
    /// _GoToState sets it to 0 except when entering BUSY_WAIT_SWIPE. A few places preset it to
    /// shorten the next wait: 0.2 for KILL_DASH_2A, and 1.5 after the second "mach_next".
    /// </summary>
    private float _wait_time;
    /// <summary>
    /// Separate clock for the swipe pause. It is needed because _wait_time keeps running through
    /// BUSY_WAIT_SWIPE, so a resumed ship attack still ends on its original seven-second limit.
    /// </summary>
    private float _swipe_timer;
    /// <summary>
    /// Tick counter of the current state, reset along with _wait_time. Some states also use it as a
    /// flag: DIVE_BOMB_4 adds 1000 once, and DIVE_BOMB_5 uses 0 and 1 as its two phases.
    /// </summary>
    private int _misc_counter;
    private string _object_code, _defeated_GIS;
    private float _gravity, _terminal_vy;
    /// <summary>
    /// True once the MACH 2 second jump has fired. It also makes SPIN_JUMP_FIRE_3 subtract
    /// _spin_fire_offset instead of adding it, so the beam sweep turns the other way after the
    /// second jump.
    /// </summary>
    private bool _spinfire_jumped_2x;
    private float _spin_fire_angle, _spin_fire_offset; //Each bullet needs to be angled differently from the last to create the swirl.
    /// <summary>
    /// Set when the spin jump was entered through DIVE_BOMB_1. SPIN_JUMP_FIRE_3 then switches to
    /// the dive at the top of the jump instead of landing.
    /// </summary>
    private bool _performing_divebomb;
    /// <summary>
    /// Set by InformAttackResult when the dive hits a hurtbox; DIVE_BOMB_5 then skips its neutral
    /// crash hitbox.
    /// </summary>
    private bool _dive_bomb_connected;
    /// <summary>
    /// Tells _STATE_BusyWaitSwipe where to return: true resumes the ship attack, and false picks
    /// the next move.
    /// </summary>
    private bool _swiped_during_ship_atk;
    /// <summary>
    /// Phase flags, set in order by the first and second "mach_next" message. They widen the move
    /// pool, switch the beam projectile type and turn single missiles into fans. MACH 2 also allows
    /// the second jump, and MACH 3 chains a spin-jump landing into a lunge.
    /// </summary>
    private bool _MACH_2, _MACH_3;
    /// <summary>
    /// Start of the next dive trail segment; _STATE_DiveBomb4 draws from here to the current
    /// position every second tick and then moves this point up.
    /// </summary>
    private Vector3 _dive_bomb_fx_vec;
    /// <summary>
    /// Per-move attack tally, set to 0 by _ChooseNextMove. KILL_DASH_3 adds one per dash and
    /// repeats while the tally is below 3. Missile volleys (InformEvent 2) and far-snipe swipes add
    /// one each, and the snipe ends at 4. It is set to 5 for the MACH 3 lunge, limiting that to one
    /// dash, and raised by 10 when a dash connects.
    /// </summary>
    private int _attack_count;
    /// <summary>
    /// Instruction line given to PT2.GIS_ProcessInstructions 75 ticks into a ship attack; it is
    /// chosen when the state is entered.
    /// </summary>
    private string _ship_message;
    /// <summary>
    /// Set by "ship_break". Afterwards either ship state gives way at once to the next move in the
    /// pool.
    /// </summary>
    private bool _ship_destroyed;
    /// <summary>
    /// Copied into the hurtbox's defense at initialization.
    /// </summary>
    private const int STAGGER_RESIST = 2;
    /// <summary>
    /// Side used by the last kill-dash teleport. When both sides are open, the next teleport takes
    /// the other side.
    /// </summary>
    private bool _kill_dashed_right;
    /// <summary>
    /// _played_kill_dash_sfx keeps the windup slash sound to once per KILL_DASH_2 entry.
    /// _shoot_threes picks the three-shot or two-shot fan for the next MACH 2 volley and is
    /// rerolled after each volley.
    /// </summary>
    private bool _played_kill_dash_sfx, _shoot_threes;

    private enum STATE {
        ENTRANCE_1,
        ENTRANCE_2,
        ENTRANCE_3,
        IDLE,
        HURT,
        DEFEATED,
        SPIN_JUMP_FIRE_1,
        SPIN_JUMP_FIRE_2,
        SPIN_JUMP_FIRE_3,
        SPIN_JUMP_FIRE_4, //Landing from the jump, has a landing effect/extra delay.
        FAR_SNIPE_1,
        FAR_SNIPE_2,
        KILL_DASH_1,
        KILL_DASH_2, //Charge up.
        KILL_DASH_3,
        KILL_DASH_X,
        KILL_DASH_2A, //Used in MACH 3 to go straight to kill dash without teleporting.
        DIVE_BOMB_1,
        DIVE_BOMB_3,
        DIVE_BOMB_4,
        DIVE_BOMB_5,
        SHIP_AUTO_BEAM_X, //Picks random location.
        SHIP_AUTO_MOLES_X, //Picks random location.
        BUSY_WAIT_SWIPE,
        CUTSCENE_MACH_2,
        CUTSCENE_MACH_3,
        CUTSCENE_END
    }
    /// <summary>
    /// Order matters. _ChooseNextMove copies only the first 3, 4 or 6 entries, so the first phase
    /// uses spin-jump fire, kill dash and far snipe. MACH 2 adds the dive bomb, and MACH 3 adds
    /// both ship attacks.
    /// </summary>
    private static readonly STATE[] move_list = new STATE[6] {
        STATE.SPIN_JUMP_FIRE_1, STATE.KILL_DASH_1, STATE.FAR_SNIPE_1, STATE.DIVE_BOMB_1, STATE.SHIP_AUTO_BEAM_X, STATE.SHIP_AUTO_MOLES_X
    };
    /// <summary>
    /// Queue of upcoming moves, taken from the front. It is refilled only when empty, so entries
    /// preloaded by Initialize_Kobold2 or "mach_next" run before any shuffled set.
    /// </summary>
    private List<STATE> move_pool;


    /// <summary>
    /// Caches components once. The pool list is also created here and only cleared later, so a
    /// recycled instance can be initialized again. The SpriteRenderer comes from the Animator's
    /// object, and this instance becomes the child SpriteEventScript's client.
    /// </summary>
    void Awake() {
		_velocity = Vector3.zero;
		_transform = this.transform;
		_platbox = this.GetComponent<BoxCollider2D>();
		_anim = this.GetComponentInChildren<Animator>();
		_sprite = _anim.GetComponent<SpriteRenderer>();
		_mover2 = this.GetComponent<Mover2>();
        this.GetComponentInChildren<SpriteEventScript>().client = this;
        _hurtbox = this.GetComponentInChildren<Hurtbox>();
        move_pool = new List<STATE>();
	}

    /// <summary>
    /// Resets every fight value so a recycled instance starts over. It sets 700 hp, keeps the
    /// hurtbox off until ENTRANCE_3, and clears both phase flags and the ship flag. The pool holds
    /// only KILL_DASH_1, so the first move is always a kill dash. It ends in ENTRANCE_1, which does
    /// nothing until "fight_prep" arrives.
    /// </summary>
    public void Initialize_Kobold2(string object_code, string defeated_GIS, bool face_right) {
        this.gameObject.tag = GL.tag_enemy_ghost;
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
        _platbox.enabled = true;

        GL.ResolveSpriteRenderOrder(_sprite, "game_objects,47");
        _sprite.transform.localEulerAngles = Vector3.zero;
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;

        _sprite.transform.localEulerAngles = Vector3.zero;
        this.max_hp = this.hp = 700;
        _hurtbox.defense = STAGGER_RESIST;
        _hurtbox.Activate(false, 0f, 0f);
        _wait_time = 0;
        _gravity = -38;
        _terminal_vy = -15;
        _momentum = Vector3.zero;

        move_pool.Clear();
        move_pool.Add(STATE.KILL_DASH_1);
        _MACH_2 = false;
        _MACH_3 = false;
        _ship_destroyed = false;

        // Both dive hitboxes share one attack entry. The swipe's knock_back_angle is rewritten on
        // each swipe in InformEvent 4.
        _swipe_hitbox.attack_stats = DB.AT_map["p1_kobold_boss_swipe2"];
        _dive_hitbox.attack_stats = DB.AT_map["p1_kobold_boss_dive"];
        _dive_slash_hitbox.attack_stats = DB.AT_map["p1_kobold_boss_dive"];
        _dive_hitbox.Deactivate(0);
        _dive_slash_hitbox.Deactivate(0);
        if (face_right) {
            _transform.localScale = _SCALAR * Vector3.one;
        } else {
            _transform.localScale = _SCALAR * GL.flipped_x;
        }

        _GoToState(STATE.ENTRANCE_1);
    }


    /// <summary>
    /// Single entry point for state changes. Every call restores gravity to -38, since the
    /// kill-dash states lower it to -3 for hovering. Except for BUSY_WAIT_SWIPE, it also zeroes
    /// _wait_time and _misc_counter. v and my_prev_position are read before any teleport below, so
    /// FAR_SNIPE_2 faces the player's current spot and KILL_DASH_3 knows where its dash started.
    /// Cases that abandon a move call _ChooseNextMove and return, which re-enters this method.
    /// </summary>
    private void _GoToState(STATE new_state) {
        _gravity = -38;

        if (new_state != STATE.BUSY_WAIT_SWIPE) {
            _wait_time = 0;
            _misc_counter = 0;
        }

        Vector3 v = PT2.gale_script.GetTransform().position;
        Vector3 my_prev_position = _transform.position;

        _mover2.ModifyCollisionRule(GL.mask_OWP, true); //Turn this off if we're going into a move that might need volatility.
        // StateFn still names the state being left here. Any exit from the dive, including into
        // HURT or DEFEATED, therefore restores the ghost collision rule and the upright sprite
        // that DIVE_BOMB_4 changed.
        if (StateFn == _STATE_DiveBomb4) {
            _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
            _sprite.transform.localEulerAngles = Vector3.zero;
        }
        switch (new_state) {

            case STATE.ENTRANCE_1:
                _velocity.x = 0;
                _anim.SetInteger(GL.anim, 17); //Sleeping.
                StateFn = _STATE_Entrance1;
                break;

            case STATE.ENTRANCE_2:
                StateFn = _STATE_Entrance2;
                break;

            case STATE.ENTRANCE_3:
                StateFn = _STATE_Entrance3;
                break;

            case STATE.IDLE:
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_Idle;
                break;

            case STATE.DEFEATED:
                // The platform box is disabled, and _STATE_Defeated moves the transform directly
                // because FixedUpdate skips Mover2 in this state.
                PT2.GIS_ProcessInstructions("send_message,k_ride,disarm|send_message_all,EnemyMine,66|cutscene,take_control$true,line$KATASH2_DEFEATED", Vector3.zero);
				_anim.SetInteger(GL.anim, 1);
				_platbox.enabled = false;
                StateFn = _STATE_Defeated;
                break;

            case STATE.SPIN_JUMP_FIRE_1:
                // Clears the second-jump flag, then runs toward the player at _WOLF_SPD with the
                // matching scale.
                _spinfire_jumped_2x = false;
                _anim.SetInteger(GL.anim, 2);
                if (PT2.gale_script.GetTransform().position.x > _transform.position.x) { //Since my local is 1, left flip is my x (1) * 1 or (-1) * -1 = (1 * 1) = 1;
                    _transform.localScale = _SCALAR * GL.flipped_x;
                    _velocity.x = _WOLF_SPD;
                } else { //No flip is my x (1) * -1 or (-1) * -1 = 1 * -1 = -1;
                    _transform.localScale = _SCALAR * Vector3.one;
                    _velocity.x = -_WOLF_SPD;
                }
                StateFn = _STATE_SpinJumpFire1;
                break;

            case STATE.SPIN_JUMP_FIRE_2:
            case STATE.DIVE_BOMB_1:
                // The crouch is shared. The flag recorded here decides whether SPIN_JUMP_FIRE_3
                // later turns into the dive or lands normally, and zeroing velocity keeps the
                // crouch still.
                _performing_divebomb = new_state == STATE.DIVE_BOMB_1;
                _dive_bomb_connected = false;
                _velocity = Vector3.zero;
                _anim.SetInteger(GL.anim, 10);
                StateFn = _STATE_SpinJumpFire2;
                break;

            case STATE.SPIN_JUMP_FIRE_3:
                PT2.sound_g.PlayUncommonSfx("crazy_spin", _transform.position, 1, 0.4f, 1.6f, 0);
                // Jump direction follows the scale sign (positive x gives -8), and the dive jump
                // is higher (28 against 25). OWP collision is switched off for the jump, and the
                // next _GoToState switches it back on.
                _velocity.x = _transform.localScale.x > 0 ? -_WOLF_SPD : _WOLF_SPD;
                if (_performing_divebomb) {
                    _velocity.y = 28;
                } else {
                    _velocity.y = 25;
                }
                _anim.SetInteger(GL.anim, 11);
                _mover2.ModifyCollisionRule(GL.mask_OWP, false);
                StateFn = _STATE_SpinJumpFire3;
                break;

            case STATE.SPIN_JUMP_FIRE_4:
                // Landing shake and sound, with two dust clouds 0.4 either side below him;
                // horizontal motion stops.
                PT2.sound_g.PlayCommonSfx(108, _transform.position, 1, 0, 0.7f, 0);
                PT2.camera_control.ActionShake(0.125f, 0.015625f * 1f, 2, 0, false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.4f, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff", false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.4f, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff", false);
                _velocity.x = 0;
                _anim.SetInteger(GL.anim, 12);
                StateFn = _STATE_SpinJumpFire4;
                break;

            case STATE.DIVE_BOMB_3:
                // Hangs at the top of the dive jump with a flash. Here Vector3.one is chosen when
                // the player is to the right, the same pairing DIVE_BOMB_4 uses for rightward
                // travel.
                _anim.SetInteger(GL.anim, 19);
                _velocity = Vector3.zero;
                _momentum = Vector3.zero;
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_unsheathe", _transform.position, 1f, 0.5f, 0.75f, 0);
                PT2.juicer.J_BCFlashAdvanced(_sprite, true, Color.magenta, Color.white, 1f, 6, LeanTweenType.linear, null);
                if (PT2.gale_script.GetTransform().position.x > _transform.position.x) { //Since my local is 1, left flip is my x (1) * 1 or (-1) * -1 = (1 * 1) = 1;
                    _transform.localScale = _SCALAR * Vector3.one;
                } else { //No flip is my x (1) * -1 or (-1) * -1 = 1 * -1 = -1;
                    _transform.localScale = _SCALAR * GL.flipped_x;
                }
                StateFn = _STATE_DiveBomb3;
                break;

            case STATE.DIVE_BOMB_4:
                // Switches to ground-only collision so the dive passes through one-way platforms,
                // then aims at the player at 60 times GL.M_Vector3MakeSum1 of the offset. A
                // positive y is negated, so the dive never goes upward: a target above him gives
                // an equally steep downward path. The sprite is tilted to the travel angle minus
                // 290, mirrored with GL.M_MirrorAngle_X_axis when heading left.
                _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_ONLY); //Now we pop through OWPs.
                _velocity = 60f * GL.M_Vector3MakeSum1(PT2.gale_script.GetTransform().position - _transform.position);
                if (_velocity.y > 0) {
                    _velocity.y *= -1;
                }
                float my_angle_v = GL.M_Vector2ToAngle(_velocity);
                if (_velocity.x > 0) { //Since my local is 1, left flip is my x (1) * 1 or (-1) * -1 = (1 * 1) = 1;
                    _transform.localScale = _SCALAR * Vector3.one;
                    _sprite.transform.localEulerAngles = new Vector3(0, 0, my_angle_v - 290);
                } else { //No flip is my x (1) * -1 or (-1) * -1 = 1 * -1 = -1;
                    _transform.localScale = _SCALAR * GL.flipped_x;
                    _sprite.transform.localEulerAngles = new Vector3(0, 0, GL.M_MirrorAngle_X_axis(my_angle_v) - 290);
                }
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash", _transform.position, 1f, 0.5f, 0.75f, 0);
                PT2.sound_g.PlayUncommonSfx("megalith_beam", _transform.position, 1f, 0f, 1.3f, 0);
                // Start point of the trail drawn by _STATE_DiveBomb4.
                _dive_bomb_fx_vec = _transform.position;
                StateFn = _STATE_DiveBomb4;
                break;

            case STATE.DIVE_BOMB_5:
                // Ends the dive. The dive hitbox shuts off, and he bounces up at 15 with 4
                // sideways in the direction he was diving. The player gets a shock-wave stun
                // command. Only if the dive missed is a neutral 5 by 5 crash hitbox lent for 0.1 s
                // at the impact point.
                _dive_hitbox.Deactivate(0);
                if (_velocity.x > 0) {
                    _velocity = new Vector3(4, 15, 0);
                } else {
                    _velocity = new Vector3(-4, 15, 0);
                }
                _momentum = Vector3.zero;
                _anim.SetInteger(GL.anim, 21);
                PT2.sound_g.PlayUncommonSfx("p1_boss_stomp", _transform.position, 1, 0.2f, 0.65f, 0);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 2, Vector2.zero, DIRECTION.RIGHT, null, false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 1, Vector2.zero, DIRECTION.RIGHT, null, false);
                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.075f, 2, LeanTweenType.linear, null);
                PT2.camera_control.ActionRotate(0.4f, 8.5f, 2, false);
                PT2.camera_control.ActionShake(1.2f, 0.12f, 2, 0, false);
                PT2.gale_script.SendGaleCommand(GALE_CMD.SHOCK_WAVE_STUN, 0f);
                if (!_dive_bomb_connected) {
                    PT2.item_gen.BorrowHitbox(0.1f, false, _transform.position, new Vector2(5, 5), DB.AT_map["p1_wrecker_crash_wind"], this._transform, Hitbox.TEAM_ORIENTATION.NEUTRAL);
                }
                StateFn = _STATE_DiveBomb5;
                break;

            case STATE.FAR_SNIPE_1:
                // Warps to one of the four corners, chosen at random with farther corners more
                // likely.
                this._PerformCornerWarp(false);
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_FarSnipe1;
                break;

            case STATE.SHIP_AUTO_BEAM_X:
            case STATE.SHIP_AUTO_MOLES_X:
                // Once the ship is destroyed these moves are skipped. The next pooled move starts
                // at once, and the return keeps the rest of this case from running.
                if (_ship_destroyed) {
                    _ChooseNextMove();
                    return;
                }
                // The custom index 2 or 3 replaces the random pick, so the warp always ends on an
                // upper corner, each with roughly even odds.
                this._PerformCornerWarp(true, UnityEngine.Random.value > 0.5f ? 2 : 3); //2 or 3
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash_prep", _transform.position, 1f, 0.4f, 1.2f, 0);
                _anim.SetInteger(GL.anim, 6);
                _ship_message = new_state == STATE.SHIP_AUTO_BEAM_X ? "send_message,k_ride,auto_beam" : "send_message,k_ride,auto_mole";
                StateFn = _STATE_ShipAutoAttack;
                break;

            case STATE.BUSY_WAIT_SWIPE:
                // _swipe_timer is zeroed here because _wait_time is deliberately left running. The
                // warning symbol and sounds come before the swipe, whose hitbox opens in
                // InformEvent 4.
                _swipe_timer = 0;
                PT2.item_gen.DisplaySymbol(_transform.position + Vector3.up, DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);
                PT2.sound_g.PlayCommonSfx(199, _transform.position, 1f, 0.5f, 1f, 0);
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash_prep", _transform.position, 1f, 0.4f, 1.2f, 0);
                _anim.SetInteger(GL.anim, 13);
                StateFn = _STATE_BusyWaitSwipe;
                break;

            case STATE.FAR_SNIPE_2:
                // Faces the player position read at the top of _GoToState. Forcing the animation
                // back to time 0 replays the firing animation on every re-entry from
                // _STATE_FarSnipe2.
                _transform.localScale = v.x > _transform.position.x ? _SCALAR * GL.flipped_x : _SCALAR * Vector3.one;
                _velocity.x = 0;
                _anim.SetInteger(GL.anim, 3);
                _anim.ForceStateNormalizedTime(0);
                StateFn = _STATE_FarSnipe2;
                break;

            case STATE.KILL_DASH_1:
                _anim.SetInteger(GL.anim, 8); //pull out sword
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash_prep", _transform.position, 1f, 0.4f, 1.2f, 0);
                StateFn = _STATE_KillDash1;
                break;

            case STATE.KILL_DASH_2:
            case STATE.KILL_DASH_2A:
                // KILL_DASH_2 teleports 5 units beside the player and drops the move when both
                // sides are walled. KILL_DASH_2A stays put and turns toward the player. It presets
                // _wait_time to 0.2, so its 0.5 s windup lasts 0.3 s.
                if (new_state == STATE.KILL_DASH_2) {
                    if (!_ChooseKillDashLocation(STATE.KILL_DASH_2)) {
                        _ChooseNextMove();
                        return;
                    }
                } else { //For mach 3. We don't teleport to the player, we just lunge.
                    _velocity.x = 0;
                    if (PT2.gale_script.GetTransform().position.x < _transform.position.x) {
                        _transform.localScale = _SCALAR * Vector3.one;
                    } else {
                        _transform.localScale = _SCALAR * GL.flipped_x;
                    }
                    _wait_time = 0.2f;
                }
                // Shared windup: vertical speed is zeroed and gravity set to -3, so he hovers
                // while shaking and flashing.
                _velocity.y = 0;
                _gravity = -3; //Hover & flicker.
                _anim.SetInteger(GL.anim, 4);
                _anim.ForceStateNormalizedTime(0);
                PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.0625f, LeanTweenType.linear, null);
                PT2.juicer.J_BCFlashAdvanced(_sprite, false, GL.C_HexToColor("f21cff"), Color.white, 0.5f, 4, LeanTweenType.linear, null);
                _played_kill_dash_sfx = false;
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_unsheathe", _transform.position, 1f, 0.5f, 1f, 0);
                StateFn = _STATE_KillDash2;
                break;

            case STATE.KILL_DASH_3:
                // Teleports up to 10 units along the side the scale points to (left when x is
                // positive), stopping 1 unit short of any ground hit on the ray. Example: facing
                // right with a wall 6 units away, wall_distance becomes 5; with no wall he moves
                // the full 10.
                float wall_distance;
                if (_transform.localScale.x > 0) {
                    _velocity.x = -8;
                    wall_distance = -10;
                    RaycastHit2D wallhit = Physics2D.Raycast(_transform.position, -Vector2.right, -wall_distance, GL.mask_GROUND);
                    if (wallhit) {
                        wall_distance = -1 * (wallhit.distance - 1);
                    }
                } else {
                    _velocity.x = 8;
                    wall_distance = 10;
                    RaycastHit2D wallhit = Physics2D.Raycast(_transform.position, Vector2.right, wall_distance, GL.mask_GROUND);
                    if (wallhit) {
                        wall_distance = wallhit.distance - 1;
                    }
                }
                _transform.position = new Vector3(_transform.position.x + wall_distance, _transform.position.y, 0);
                // The slash hitbox covers the whole path, from the start to 2 units past the
                // landing point. It is centred halfway, is 1.5 tall and lasts 0.1 s. Example:
                // start x 40, landing x 50 and end point 52 give a 12-wide box centred at x 46.
                Vector3 my_next_position = new Vector3(_transform.position.x + (_transform.localScale.x > 0 ? -2 : 2), _transform.position.y, 0);

                GL.C_UnstickPlatbox(_platbox, GL.mask_GROUND);
                this._ShowWarpEffects(my_prev_position, true);
                float v2x_delta_alt = Mathf.Abs(my_next_position.x - my_prev_position.x);
                PT2.item_gen.BorrowHitbox(0.1f, true, Vector3.Lerp(my_prev_position, my_next_position, 0.5f), new Vector2(v2x_delta_alt, 1.5f), DB.AT_map["p1_kobold_boss_slash2"], this._transform, Hitbox.TEAM_ORIENTATION.ENEMY);

                _velocity.y = 0;
                _gravity = -3; //Hover & flicker.
                _anim.SetInteger(GL.anim, 5);
                PT2.juicer.J_BCFlashAdvanced(_sprite, false, GL.C_HexToColor("f21cff"), Color.white, 0.5f, 4, LeanTweenType.linear, null);
                // Counted per dash; _STATE_KillDash3 repeats the dash while this is under 3.
                _attack_count++;
                StateFn = _STATE_KillDash3;
                break;

            case STATE.KILL_DASH_X:
                // Reached after a kill dash lands on a hurtbox. The hurtbox was switched off in
                // InformAttackResult and comes back on in _STATE_KillDashX after 2 s.
                // ReceiveAttackResult ignores hits meanwhile.
                _anim.SetInteger(GL.anim, 0);
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_laugh", _transform.position, 1f, 0.4f, 1f, 0);
                StateFn = _STATE_KillDashX;
                break;

            case STATE.CUTSCENE_MACH_2:
            case STATE.CUTSCENE_MACH_3:
                // Runs only while the player is alive; otherwise StateFn stays as it was and the
                // fight continues. The hurtbox stays off until "mach_next". Both cases share one
                // freeze routine, which picks the cutscene line from _MACH_2.
                if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_ALIVE)) {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, this.transform.position, 4, Vector2.zero, DIRECTION.RIGHT, null, false);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, this.transform.position, 5, Vector2.zero, DIRECTION.RIGHT, null, false);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, this.transform.position, 6, Vector2.zero, DIRECTION.RIGHT, null, false);
                    PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0, false);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.one, DIRECTION.UP, "6dcff6", false);
                    PT2.sound_g.PlayGlobalUncommonSfx("p1_kobold_boss_sword_hit", 1f, 1f, 2);
                    PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_hurt2", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0.5f);
                    _anim.SetInteger(GL.anim, 1);
                    _hurtbox.Activate(false, 0f, 0f);
                    StateFn = _STATE_CutsceneFreeze;
                }
                break;

            case STATE.CUTSCENE_END:
                // Empty routine that waits for "mach_next" to restart the fight.
                StateFn = _STATE_CutsceneEnd;
                break;

            case STATE.HURT:
                // Both the dive and swipe hitboxes shut off, so an interrupted attack cannot still
                // land during the stagger.
                _anim.SetInteger(GL.anim, 1);
                _dive_hitbox.Deactivate(0);
                _swipe_hitbox.Deactivate(0);
                StateFn = _STATE_Hurt;
                break;
        }
    }
    /// <summary>
    /// Slows sideways motion by 15% per tick on the ground. It leaves after one second, but only
    /// once grounded, so a stagger in the air lasts until landing.
    /// </summary>
    private void _STATE_Hurt() {
        if (_mover2.collision_info.below) {
            _velocity.x *= 0.85f;
        }
        if (_wait_time > 1 && _mover2.collision_info.below) {
            GL.C_UnstickPlatbox(_platbox, GL.mask_GROUND);
            _ChooseNextMove();
        }
    }
    /// <summary>
    /// Shows a burst and shake every 10 ticks, and every 50 ticks after the first half second a
    /// flash and sound. After 1.5 s it starts the cutscene. At the first threshold _MACH_2 is still
    /// false, because only "mach_next" sets it, so the MACH2 line plays; at the second threshold
    /// the MACH3 line plays.
    /// </summary>
    private void _STATE_CutsceneFreeze() {
        if (_mover2.collision_info.below) {
            _velocity.x *= 0.85f;
        }
        _misc_counter++;
        if (_misc_counter % 10 == 0) {
            PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(_transform.position, 0.5f * Vector2.one), Color.white, 1, UnityEngine.Random.value * 360, 0.2f, 0.1f);
            PT2.juicer.J_ShakeZero(_sprite.transform, 0.1f, 0.0625f, LeanTweenType.linear, null);
            if (_misc_counter % 50 == 0 && Mathf.Abs(_wait_time) > 0.5f) {
                PT2.sound_g.PlayGlobalCommonSfx(90, 1f, 1f, 2);
                PT2.juicer.J_BCFlashAdvanced(_sprite, true, Color.cyan, Color.white, 1f, 6, LeanTweenType.linear, null);
            }
        }
        if (_wait_time > 1.5f) {
            if (!_MACH_2) {
                PT2.GIS_ProcessInstructions("cutscene,take_control$true,line$KATASH2_MACH2", Vector3.zero);
            } else {
                PT2.GIS_ProcessInstructions("cutscene,take_control$true,line$KATASH2_MACH3", Vector3.zero);
            }
            _GoToState(STATE.CUTSCENE_END);
        }
    }
    /// <summary>
    /// Does nothing; the fight resumes when "mach_next" calls _ChooseNextMove.
    /// </summary>
    private void _STATE_CutsceneEnd() {

    }
    /// <summary>
    /// Counter-driven exit with physics skipped. Ticks 1 to 99 rise at 1.5 units per second; tick
    /// 99 adds a wobble, a foreground sort order and a sound; ticks 100 to 150 hold still. From
    /// tick 151 the fall speeds up with _wait_time, which is reset on that tick: at _wait_time 1 he
    /// drops 18 units per second and turns 7 degrees per tick. Once _wait_time passes 3, the object
    /// is recycled.
    /// </summary>
    private void _STATE_Defeated() {
		_misc_counter++;
        if (_misc_counter < 100) {
            _transform.position += new Vector3(0, 1.5f * Time.deltaTime, 0);
            if (_misc_counter == 99) {
                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.5f, 0.25f, 2, LeanTweenType.linear, null);
                GL.ResolveSpriteRenderOrder(_sprite, "fg_tiles,10");
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_hurt2", _transform.position, 1f, 0.5f, 1f, 0);
            }
        }

        int STATIC_DELAY = 150;
        if (_misc_counter > STATIC_DELAY) {
            if (_misc_counter == STATIC_DELAY + 1) {
                _wait_time = 0;
                PT2.sound_g.PlayUncommonSfx("p1_cartoon_drop", _transform.position, 1f, 0f, 1f, 0);
            }
            float delta_v2y = -(18 * _wait_time * Time.deltaTime);
            float delta_angle_z = 2 + 5 * _wait_time;
            _transform.position += new Vector3(0, delta_v2y, 0);
            _sprite.transform.localEulerAngles = new Vector3(0, 0, _sprite.transform.localEulerAngles.z - delta_angle_z);
        }

        if (_wait_time > 3) {
            PT2.sound_g.PlayGlobalCommonSfx(139, 1f, 1f, 2);
            PT2.camera_control.ActionShake(0.25f, 0.0625f, 2, 0, false);
            this.gameObject.Recycle();
        }
    }
    /// <summary>
    /// Waits with the sleeping animation for the "fight_prep" message.
    /// </summary>
    private void _STATE_Entrance1() {
    }
    /// <summary>
    /// On tick 2 he moves to the fixed start point and a warp trail is drawn from a fixed point;
    /// tick 10 plays the laugh. It then waits for "start_fight".
    /// </summary>
    private void _STATE_Entrance2() {
        _misc_counter++;
        if (_misc_counter == 2) {
            _transform.position = new Vector3(39.5f, 107.325f, 0);
            this._ShowWarpEffects(new Vector3(30f, 111f), false);
        }
        if (_misc_counter == 10) {
            PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_laugh", _transform.position, 1f, 0.4f, 1, 0);
        }
    }
    /// <summary>
    /// Tick 30 switches the animation and raises the theme music. After 1.5 s the hurtbox opens,
    /// and the health bar is created at hp / max_hp (1.0 at 700 of 700). The first move, the
    /// preloaded kill dash, then starts.
    /// </summary>
    private void _STATE_Entrance3() {
        _misc_counter++;
        if (_misc_counter == 30) {
            _anim.SetInteger(GL.anim, 9);
            PT2.sound_g.PlayCommonSfx(173, _transform.position, 1, 0.3f, 1, 0);
            PT2.sound_g.AdjustMusicVolume("katash_theme", 1f, 1f);
        }
        if (_wait_time > 1.5) {
            _hurtbox.Activate(true, 0f, 0f);
            _my_health_bar = PT2.item_gen.GetEnemyHealthBar(0, "ff0000", (float)hp / max_hp);
            _ChooseNextMove();
        }
    }
    /// <summary>
    /// Slides to a stop on the ground and picks the next move after one second.
    /// </summary>
    private void _STATE_Idle() {
        if (_mover2.collision_info.below) {
            _velocity.x *= 0.85f;
        }
        if (_wait_time > 1) {
            _ChooseNextMove();
        }
    }
    /// <summary>
    /// Resets velocity every tick instead of letting gravity add up. FixedUpdate applies one tick
    /// of gravity after this runs, so he moves only by 0.25 plus that one tick's fall. That gives a
    /// near hover for one second before the dive.
    /// </summary>
    private void _STATE_DiveBomb3() {
        _velocity = new Vector3(0, 0.25f, 0);
        _momentum = Vector3.zero;
        if (_wait_time > 1) {
            _GoToState(STATE.DIVE_BOMB_4);
        }
    }
    /// <summary>
    /// Within 6.5 units of the player, the strike animation and sound play once. Adding 1000 marks
    /// that, and because 1000 is even, the trail's every-second-tick rhythm is unchanged. The dive
    /// ends on touching ground or after 2 s, whichever comes first. FixedUpdate skips the terminal
    /// clamp here, so the dive speed is kept.
    /// </summary>
    private void _STATE_DiveBomb4() {
        //If we super close, play the effect.
        if (_misc_counter < 1000 && Vector2.Distance(_transform.position, PT2.gale_script.GetTransform().position) < 6.5f) {
            _anim.SetInteger(GL.anim, 20);
            _misc_counter += 1000;
            PT2.sound_g.PlayUncommonSfx("borg_sword2", _transform.position, 1, 0.4f, GL.M_RandomPitch(1f, 0.05f), 0);
        }
        _misc_counter++;
        if (_misc_counter % 2 == 0) {
            this._ShowWarpEffects(_dive_bomb_fx_vec, false, false, false);
            _dive_bomb_fx_vec = _transform.position;
        }
        if (_mover2.collision_info.below || _wait_time > 2) {
            _GoToState(STATE.DIVE_BOMB_5);
        }
    }
    /// <summary>
    /// Two phases held in _misc_counter. Phase 0 waits at least 0.2 s so the bounce can leave the
    /// floor. On landing it stops, plays the landing animation, flips the scale and restarts
    /// _wait_time. Phase 1 picks the next move 0.25 s later.
    /// </summary>
    private void _STATE_DiveBomb5() {
        if (_misc_counter == 0) {
            if (_wait_time > 0.2f && _mover2.collision_info.below) {
                _misc_counter = 1;
                _wait_time = 0;
                _velocity.x = 0;
                _anim.SetInteger(GL.anim, 22);
                _transform.localScale = new Vector3(-1 * _transform.localScale.x, _transform.localScale.y, 1);
            }
        } else if (_wait_time > 0.25f) {
            _ChooseNextMove();
        }
    }


    /// <summary>
    /// Tick 75 sends the stored ship message, and from 2 s to 7 s a player inside a 4.5 by 1 box on
    /// either side triggers a swipe. The swipe returns by assigning StateFn directly, so the
    /// counter and _wait_time carry on. The 7 s limit therefore still counts from the original
    /// entry.
    /// </summary>
    private void _STATE_ShipAutoAttack() {
        _misc_counter++;
        if (_misc_counter == 75) {
            PT2.GIS_ProcessInstructions(_ship_message, Vector3.zero);
        }
        if (_wait_time > 7) { 
            _ChooseNextMove();
        } else if (_wait_time > 2 && _misc_counter % 4 == 0) { //Only check for coming into contact with the player every 4F to increase the chances of not swiping.
            //Are we touching the player at all?
            if (GL.E_SightBox(_transform.position, new Vector2(4.5f, 1f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER)) {
                _swiped_during_ship_atk = true;
                _GoToState(STATE.BUSY_WAIT_SWIPE);
            }
        }
    }
    /// <summary>
    /// Runs back and forth firing level beams: every 15 ticks one beam 2 units out, at 180 when the
    /// scale is positive and 0 otherwise. Every 51 ticks the counter restarts and he turns toward
    /// the player again, so each cycle fires at ticks 15, 30 and 45. After 3.25 s he crouches for
    /// the jump.
    /// </summary>
    private void _STATE_SpinJumpFire1() {
        _WallCheckAndReverse();
        _misc_counter++;
        if (_misc_counter % 15 == 0) {
            _ShootBeam(_transform.localScale.x > 0 ? 180f : 0f, 2f);
        }

        if (_misc_counter > 50) {
            _misc_counter = 0;
            if (PT2.gale_script.GetTransform().position.x > _transform.position.x) { //Since my local is 1, left flip is my x (1) * 1 or (-1) * -1 = (1 * 1) = 1;
                _transform.localScale = _SCALAR * GL.flipped_x;
                _velocity.x = _WOLF_SPD; //Accelerating forward.
            } else { //No flip is my x (1) * -1 or (-1) * -1 = 1 * -1 = -1;
                _transform.localScale = _SCALAR * Vector3.one;
                _velocity.x = -_WOLF_SPD; //Accelerating forward.
            }
        }

        if (_wait_time > 3.25f) {
            _GoToState(STATE.SPIN_JUMP_FIRE_2);
        }
    }
    /// <summary>
    /// Holds the crouch 0.3 s before the jump.
    /// </summary>
    private void _STATE_SpinJumpFire2() {
        if (_wait_time > 0.3f) {
            _GoToState(STATE.SPIN_JUMP_FIRE_3);
        }
    }
    /// <summary>
    /// Tick 11 sets the sweep's start angle and step. From 0.25 s a beam fires every fourth tick,
    /// and the angle moves by the step after each shot. Example with positive scale: 180, 200, 220
    /// and so on. After a MACH 2 second jump the step is subtracted, turning the sweep back.
    /// </summary>
    private void _STATE_SpinJumpFire3() {
        _WallCheckAndReverse();

        _misc_counter++;
        if (_misc_counter == 11) {
            if (_transform.localScale.x > 0) { //Flipped left. So we spin up top for the mach 2 combo.
                _spin_fire_angle = 180f;
                _spin_fire_offset = 20;
            } else { //Not flipped left. So we spin down for the mach 2 combo.
                _spin_fire_angle = 360f;
                _spin_fire_offset = -20;
            }
        }
        if (_wait_time > 0.25f && _misc_counter % 4 == 0) {
            _ShootBeam(_spin_fire_angle, 1.5f);
            if (_spinfire_jumped_2x) {
                _spin_fire_angle -= _spin_fire_offset;
            } else {
                _spin_fire_angle += _spin_fire_offset;
            }
        }

        // On the dive jump, the hover starts as soon as vertical speed stops rising, at the top of
        // the arc.
        if (_performing_divebomb && _velocity.y <= 0) {
            _GoToState(STATE.DIVE_BOMB_3);
        }

        // MACH 2 only: once per jump, after 1.2 s, he gets a second upward kick of 20.
        if (_MACH_2 && _wait_time > 1.2f && !_spinfire_jumped_2x) {
            PT2.sound_g.PlayUncommonSfx("crazy_spin", _transform.position, 1, 0.4f, 1.6f, 0);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP, GL.white_color, false);
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear, null);
            _spinfire_jumped_2x = true;
            _velocity.y = 20f;
        }

        // The 0.2 s delay keeps the take-off tick, when he still touches the ground, from counting
        // as a landing. In MACH 3 the landing chains into a lunge. _attack_count is set to 5 after
        // the transition, which leaves it alone, so the lunge makes exactly one dash.
        if (_wait_time > 0.2f && _mover2.collision_info.below) {
            if (_MACH_3) {
                _GoToState(STATE.KILL_DASH_2A);
                _attack_count = 5;
            } else { 
                _GoToState(STATE.SPIN_JUMP_FIRE_4);
            }
        }
    }
    /// <summary>
    /// Recovers 1.3 s after landing, then picks the next move.
    /// </summary>
    private void _STATE_SpinJumpFire4() {
        if (_wait_time > 0.3f + _WOLF_RECOVERY_LAG) {
            _ChooseNextMove();
        }
    }
    /// <summary>
    /// Stands at the warp corner for one second before firing.
    /// </summary>
    private void _STATE_FarSnipe1() {
        if (_wait_time > 1) {
            _GoToState(STATE.FAR_SNIPE_2);
        }
    }
    /// <summary>
    /// Each pass waits 1.6 s. A player within the 4.5 by 1 box gets a swipe, which is counted and
    /// ends the snipe, since BusyWaitSwipe then picks the next move. Otherwise the state re-enters
    /// itself to replay the firing animation. Once missiles and swipes total 4, the move ends.
    /// </summary>
    private void _STATE_FarSnipe2() {
        if (_wait_time > 0.6f + _WOLF_RECOVERY_LAG) {
            if (_attack_count >= 4) {
                _ChooseNextMove();
            } else if (GL.E_SightBox(_transform.position, new Vector2(4.5f, 1f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER)) {
                _swiped_during_ship_atk = false;
                _attack_count++;
                _GoToState(STATE.BUSY_WAIT_SWIPE);
            } else {
                _GoToState(STATE.FAR_SNIPE_2);
            }
        }
    }
    /// <summary>
    /// Turns toward the player every 15 ticks and holds for 2 s on its own timer; the hit itself
    /// comes from animation event 4. Afterwards it resumes the ship attack, whose counter and clock
    /// kept running, or moves on.
    /// </summary>
    private void _STATE_BusyWaitSwipe() {
        _swipe_timer += Time.deltaTime;
        _misc_counter++;
        if (_misc_counter % 15 == 0) {
            _transform.localScale =PT2.gale_script.GetTransform().position.x > _transform.position.x ? _SCALAR * GL.flipped_x : _SCALAR * Vector3.one;
        }
        if (_swipe_timer > 2) {
            if (_swiped_during_ship_atk) {
                StateFn = _STATE_ShipAutoAttack;
            } else {
                _ChooseNextMove();
            }
        }
    }
    /// <summary>
    /// Slows sideways motion harder on the ground (0.85 per tick) than in the air (0.96) during 0.7
    /// s of sword drawing.
    /// </summary>
    private void _STATE_KillDash1() {
        if (_mover2.collision_info.below) {
            _velocity.x *= 0.85f;
        } else {
            _velocity.x *= 0.96f;
        }
        if (_wait_time > 0.7f) {
            _GoToState(STATE.KILL_DASH_2);
        }
    }
    /// <summary>
    /// The slash sound leads the dash by 0.2 s. It plays at 0.3 s here, or 0.1 s after entry for
    /// KILL_DASH_2A, since that state's clock starts at 0.2.
    /// </summary>
    private void _STATE_KillDash2() {
        float windup = 0.5f;
        if (!_played_kill_dash_sfx && _wait_time > windup - 0.2f) {
            PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0f);
            _played_kill_dash_sfx = true;
        }
        if (_wait_time > windup) {
            _GoToState(STATE.KILL_DASH_3);
        }
    }
    /// <summary>
    /// On the ground, dust trails behind him every fourth tick during the first 20 ticks. After 0.6
    /// s he dashes again while fewer than 3 dashes are counted; otherwise he waits until 2 s and
    /// picks the next move.
    /// </summary>
    private void _STATE_KillDash3() {
        _velocity.x *= 0.9f;
        _misc_counter++;
        if (_misc_counter < 21 && _misc_counter % 4 == 0 && _mover2.collision_info.below) {
            if (_transform.localScale.x < 0) {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.3f, _transform.position.y - 0.6f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "000000", false);
            } else {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.3f, _transform.position.y - 0.6f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "000000", false);
            }
        }
        if (_wait_time > 0.6f && _attack_count < 3) {
            _GoToState(STATE.KILL_DASH_2);
        } else if (_wait_time > 2) { 
            _ChooseNextMove();
        }
    }
    /// <summary>
    /// Slides to a stop. After 2 s it reopens the hurtbox that the successful dash closed and picks
    /// the next move.
    /// </summary>
    private void _STATE_KillDashX() {
        _velocity.x *= 0.9f;
        if (_wait_time > 2) {
            _hurtbox.Activate(true, 0, 0);
            _ChooseNextMove();
        }
    }

    /// <summary>
    /// Finds a spot 5 units beside the player by casting 5-unit ground rays both ways from the
    /// player. A clear rightward ray keeps candidate_left true and leads to the right side; a clear
    /// leftward ray keeps candidate_right true and leads to the left. With both clear he alternates
    /// against _kill_dashed_right; with neither, false tells _GoToState to skip the move. Only
    /// KILL_DASH_2 is handled, and any other value throws.
    /// </summary>
    private bool _ChooseKillDashLocation(STATE function) {
        Vector3 v = PT2.gale_script.GetTransform().position;
        Vector3 my_prev_position = _transform.position;

        switch (function) {
            case STATE.KILL_DASH_2: //Single direction, goes to the leftmost location if not blocked, otherwise the right most.
                bool candidate_left = true, candidate_right = true;
                RaycastHit2D hit = Physics2D.Raycast(v, Vector2.right, 5, GL.mask_GROUND);
                if (hit) {
                    candidate_left = false;
                }
                hit = Physics2D.Raycast(PT2.gale_script.GetTransform().position, -Vector2.right, 5, GL.mask_GROUND);
                if (hit) {
                    candidate_right = false;
                }

                if (!candidate_right && !candidate_left) {
                    return false; //Nowhere to go, scrap this idea.
                }

                bool go_to_right = false;
                if (candidate_left && candidate_right) {
                    go_to_right = !_kill_dashed_right;
                } else if (candidate_left) {
                    go_to_right = true;
                }
                _kill_dashed_right = go_to_right;
                _transform.position = new Vector3(v.x + (go_to_right ? 5 : -5), v.y, 0);
                GL.C_UnstickPlatbox(_platbox, GL.mask_GROUND);
                this._ShowWarpEffects(my_prev_position, false);
                break;
            default:
                throw new System.Exception("Unimplemented FUNCTION was requested of 'ChooseNewLocation'! Culprit: " + function);
        }
        return true;
    }
    /// <summary>
    /// Picks the corner farthest from the player, scanning indices 0 to 3, or only 2 and 3 when
    /// top_corners_only. It then warps there and turns toward the player. Example: a player
    /// standing on corner 0 sends him to corner 3, about 25.6 away, rather than corner 1 at 24.
    /// </summary>
    private void _PerformCornerWarp2(bool top_corners_only) {
        Vector3 prev_position = _transform.position;
        Vector3 player_pos = PT2.gale_script.GetTransform().position;
        int best_candidate = top_corners_only ? 2 : 0;
        float distance_from_best = Vector2.Distance(_corner_locations[best_candidate], player_pos);
        for (int i = top_corners_only ? 3 : 1; i < _corner_locations.Length; i++) {
            float distance_from_candidate = Vector2.Distance(_corner_locations[i], player_pos);
            if (distance_from_candidate > distance_from_best) { //This corner is longer than the "Best" corner.
                best_candidate = i;
                distance_from_best = distance_from_candidate;
            }
        }
        _transform.position = _corner_locations[best_candidate];
        this._ShowWarpEffects(prev_position, false);
        _transform.localScale = player_pos.x > _transform.position.x ? _SCALAR * GL.flipped_x : _SCALAR * Vector3.one;
        _velocity.x = 0;
    }
    /// <summary>
    /// Roulette pick weighted by distance, so farther corners are likelier. Example: distances 4,
    /// 20, 10 and 26 sum to 60. A roll of 0.5 gives 30, and the running sums 4, 24, 34 first pass
    /// 30 at index 2. A roll of exactly 1 passes no sum and leaves index 0. Any custom_loc_index
    /// other than -1 overrides the pick, and he then faces the player with sideways motion stopped.
    /// </summary>
    private void _PerformCornerWarp(bool top_corners_only, int custom_loc_index = -1) {
        Vector3 prev_position = _transform.position;
        Vector3 player_pos = PT2.gale_script.GetTransform().position;

        float[] candidate_dists = new float[_corner_locations.Length];
        float dist_total = 0f;
        for (int i = 0; i < candidate_dists.Length; i++) {
            candidate_dists[i] = Vector2.Distance(player_pos, _corner_locations[i]);
            dist_total += candidate_dists[i];
        }
        int final_index = 0;
        float dist_build = 0f;
        float rand_choice = UnityEngine.Random.value * dist_total;
        for (int i = 0; i < candidate_dists.Length; i++) {
            dist_build += candidate_dists[i];
            if (rand_choice < dist_build) {
                final_index = i;
                break;
            }
        }
        if (custom_loc_index != -1) {
            final_index = custom_loc_index;
        }

        _transform.position = _corner_locations[final_index];
        this._ShowWarpEffects(prev_position, false);
        _transform.localScale = player_pos.x > _transform.position.x ? _SCALAR * GL.flipped_x : _SCALAR * Vector3.one;
        _velocity.x = 0;
    }
    /// <summary>
    /// Two visual modes. A warp slash draws the path line, 8 lingering particles at eighths from
    /// the start (the endpoint excluded) and afterimages at 0, 1/3 and 2/3 unless create_after_img
    /// is false; change_flip is ignored there. A plain warp does nothing for moves under 0.25
    /// units. Otherwise it adds an afterimage and sound at the old spot if create_after_img, turns
    /// toward the player if change_flip, and draws two path lines plus the same 8 particles.
    /// </summary>
    private void _ShowWarpEffects(Vector3 old_position, bool using_warp_slash, bool create_after_img = true, bool change_flip = true) {
        if (using_warp_slash) {
            PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.P1_WARP_EFFECT, old_position, _transform.position, null);
            for (int i = 0; i < 8; i++) { //Lower this if we are fps bound.
                Vector3 direct_line_v = Vector3.Lerp(old_position, _transform.position, (float)i / 8);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, direct_line_v, 0, Vector2.one, DIRECTION.UP, "a863db", false);
            }
            DIRECTION my_orientation = _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT;
            for (int i = 0; i < 3; i++) {
                Vector3 after_image_v = Vector3.Lerp(old_position, _transform.position, (float)i / 3);
                if (create_after_img) {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.AFTER_IMAGE, after_image_v, 0, Vector2.zero, my_orientation, "f21cff", false);
                }
            }
        } else {
            float dist = Vector2.Distance(old_position, _transform.position);
            if (dist < 0.25f) {
                return;
            }
            DIRECTION my_orientation = _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT;
            if (create_after_img) {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.AFTER_IMAGE, old_position, 1, Vector2.zero, my_orientation, "a863db", false);
                PT2.sound_g.PlayUncommonSfx("p1_kobold_warp2", _transform.position, 1, 0.5f, 1, 0);
            }
            if (change_flip) {
                _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? _SCALAR * GL.flipped_x : _SCALAR * Vector3.one;
            }
            PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.P1_WARP_EFFECT, old_position, _transform.position, null);
            PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.P1_WARP_EFFECT, old_position, _transform.position, null);
            for (int i = 0; i < 8; i++) { //Lower this if we are fps bound.
                Vector3 direct_line_v = Vector3.Lerp(old_position, _transform.position, (float)i / 8);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, direct_line_v, 0, Vector2.one, DIRECTION.UP, "a863db", false);
            }
        }
    }
    /// <summary>
    /// Aims at the player and fires a fan. The three-shot fan is 15 degrees apart starting 15 less
    /// than the aim; the two-shot fan is 25 apart starting 12.5 less. Example: an aim of 200 gives
    /// 185, 200, 215 or 187.5, 212.5. Below y 110 (the lower corners sit at 107.5), shots within 80
    /// degrees of 270 are skipped but still advance the angle. Each shot spawns 1.75 units out, and
    /// the fan size is rerolled afterward.
    /// </summary>
    private void _ShootMach2Missiles() {
        _attack_count++;
        PT2.sound_g.PlayCommonSfx(116, _transform.position, 1f, 0.2f, GL.M_RandomPitch(0.9f, 0.1f), 0);
        PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.25f, 6f, 1, _transform.localScale.x > 0, LeanTweenType.linear, null);
        float shot_incre;
        float angle = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _transform.position);
        int shots;
        if (_shoot_threes) {
            angle -= 15f;
            shots = 3;
            shot_incre = 15f;
        } else {
            angle -= 12.5f;
            shots = 2;
            shot_incre = 25f;
        }
        for (int i = 0; i < shots; i++) {
            if (_transform.position.y < 110f && Mathf.Abs(Mathf.DeltaAngle(angle, 270f)) < 80f) {
                angle += shot_incre;
                continue;
            }
            Vector3 left_pos = GL.M_GetPointOnCircle(_transform.position, 1.75f, angle);
            Vector2 direction = GL.M_AngleToVector2(angle, 1);
            ProjectileLogic pl = PT2.item_gen.SummonProjectile(left_pos);
            pl.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_KOBOLD_MISSILE2);
            pl.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT_BUILDUP, 30 * direction, angle, 0, 1.25f, direction.x > 0, -15, 0);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, pl.transform.position, 0, direction, DIRECTION.UP, GL.red_color, false);
            angle += shot_incre;
        }
        _shoot_threes = UnityEngine.Random.value >= 0.5f;
    }
    /// <summary>
    /// One missile aimed straight at the player, spawned 1.75 units out along the aim. It counts
    /// toward _attack_count like a MACH 2 volley.
    /// </summary>
    private void _ShootMach1Missile() {
        _attack_count++;
        PT2.sound_g.PlayCommonSfx(116, _transform.position, 1f, 0.2f, GL.M_RandomPitch(0.9f, 0.1f), 0);
        float angle = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _transform.position);
        Vector3 left_pos = GL.M_GetPointOnCircle(_transform.position, 1.75f, angle);
        Vector2 direction = GL.M_AngleToVector2(angle, 1);
        ProjectileLogic p = PT2.item_gen.SummonProjectile(left_pos);
        p.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_KOBOLD_MISSILE2);
        p.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT_BUILDUP, 30 * direction, angle, 0, 1.25f, direction.x > 0, -15, 0);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, p.transform.position, 0, direction, DIRECTION.UP, GL.red_color, false);
        PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.25f, 6f, 1, _transform.localScale.x > 0, LeanTweenType.linear, null);
    }
    /// <summary>
    /// Spawns a beam bullet_displacement units from the centre along gun_angle, moving at 20. Once
    /// MACH 2 begins, the projectile type changes.
    /// </summary>
    private void _ShootBeam(float gun_angle, float bullet_displacement = 1.5f) {
        Vector3 beam_point = GL.M_GetPointOnCircle(_transform.position, bullet_displacement, gun_angle);

        PT2.sound_g.PlayCommonSfx(113, _transform.position, 1f, 0.2f, GL.M_RandomPitch(0.9f, 0.1f), 0f);
        Vector2 direction = GL.M_AngleToVector2(gun_angle, 1);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SINGLE_SPARK_RAY, beam_point, 0, direction, DIRECTION.NONE, GL.red_color, false);
        ProjectileLogic p = PT2.item_gen.SummonProjectile(beam_point);
        p.SetProjectileType(_MACH_2 ? ProjectileLogic.PROJECTILE_TYPE.RED_LASER_BEAM : ProjectileLogic.PROJECTILE_TYPE.P1_WRECKER_LASER);
        p.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, 20 * direction, gun_angle, 0, 0, true, 0, 0);
    }
    /// <summary>
    /// Reverses only when past a bound and still moving outward. On the next tick he moves inward
    /// and checks the other bound, so he cannot flip back at once. Example: at x 61 moving +8 he
    /// gets -8 and the opposite scale; at x 61 moving -8 nothing happens.
    /// </summary>
    private void _WallCheckAndReverse() {
        bool v1_flipped_right = _velocity.x > 0;
        bool is_near_bounds = false;
        if (v1_flipped_right) {
            if (_transform.position.x > _RIGHT_BOUNDS) { //If we are beyond the bounds of the arena, fling us back.
                is_near_bounds = true;
            }
        } else {
            if (_transform.position.x < _LEFT_BOUNDS) { //If we are beyond the bounds of the arena, fling us back.
                is_near_bounds = true;
            }
        }
        if (is_near_bounds) {
            _velocity.x *= -1;
            _transform.localScale = _transform.localScale.x > 0 ? _SCALAR * GL.flipped_x : _SCALAR * Vector3.one;
        }
    }

    /// <summary>
    /// String commands. "fight_prep" and "start_fight" step through the entrance, and the "kained"
    /// and "kain_fx" entries pose him inside a cutscene. Unknown strings are ignored.
    /// </summary>
    public void InformStringEvent(string message) {
        switch (message) {
            case "fight_prep": _GoToState(STATE.ENTRANCE_2); break;
            case "start_fight": _GoToState(STATE.ENTRANCE_3); break;
            case "reset_pos":
            {
                // Puts him back at a fixed start spot with all motion cleared and the GL.flipped_x
                // scale.
                _transform.position = new Vector3(40.5f, 107.325f, 0);
                _velocity = Vector3.zero;
                _momentum = Vector3.zero;
                _anim.SetInteger(GL.anim, 0);
                _transform.localScale = _SCALAR * GL.flipped_x;
                break;
            }
            case "mach_next":
            {
                // Resumes the fight after a phase cutscene. The first call sets _MACH_2 and queues
                // two dive bombs; the second sets _MACH_3 and queues three ship beam attacks. The
                // 1.5 s preset after that transition makes the first ship attack reach its 2 s
                // swipe check and 7 s limit 1.5 s sooner, while its message still waits for tick
                // 75.
                _hurtbox.Activate(true, 0f, 0f);
                move_pool.Clear();
                if (!_MACH_2) {
                    _MACH_2 = true;
                    move_pool.Add(STATE.DIVE_BOMB_1);
                    move_pool.Add(STATE.DIVE_BOMB_1);
                } else {
                    _MACH_3 = true;
                    move_pool.Add(STATE.SHIP_AUTO_BEAM_X);
                    move_pool.Add(STATE.SHIP_AUTO_BEAM_X);
                    move_pool.Add(STATE.SHIP_AUTO_BEAM_X);
                    _ChooseNextMove();
                    _wait_time = 1.5f;
                    return;
                }
                _ChooseNextMove();
                break;
            }
            case "ship_break": {
                // Only marks the ship as gone, with sounds and a warning symbol; ship moves
                // already in the pool are skipped when reached.
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_laugh", _transform.position, 1f, 0.4f, 1, 0);
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_hurt2", _transform.position, 1, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0);
                _ship_destroyed = true;
                PT2.item_gen.DisplaySymbol(_transform.position + Vector3.up, DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);
                break;
            }
            case "disable_hurtbox": {
                _hurtbox.Activate(false, 0f, 0f);
                PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.white, Color.white, 0.6f, 4, LeanTweenType.linear, null);
                break;
            }
            case "pull_out_gun":
            {
                _anim.SetInteger(GL.anim, 9);
                break;
            }
            case "flip_left":
            {
                _transform.localScale = _SCALAR * Vector3.one;
                break;
            }
            case "flip_right": {
                _transform.localScale = _SCALAR * GL.flipped_x;
                break;
            }

            case "kained1": {
                _anim.SetInteger(GL.anim, 8);
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash_prep", _transform.position, 1f, 0.4f, 1.2f, 0);
                break;
            }
            case "kained2": {
                // Freezes in the air with gravity 0, which stays until the next _GoToState. He
                // warps 6 right and 4 up with a trail but no afterimage or warp sound, and the
                // default change_flip turns him toward the player.
                _velocity.y = 0;
                _gravity = 0;
                _anim.SetInteger(GL.anim, 4);
                _anim.ForceStateNormalizedTime(0);
                PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.0625f, LeanTweenType.linear, null);
                PT2.juicer.J_BCFlashAdvanced(_sprite, false, GL.C_HexToColor("f21cff"), Color.white, 0.5f, 4, LeanTweenType.linear, null);
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_unsheathe", _transform.position, 1f, 0.5f, 1f, 0);
                Vector3 my_old_position = _transform.position;
                _transform.position = new Vector3(_transform.position.x + 6f, _transform.position.y + 4, _transform.position.z);
                this._ShowWarpEffects(my_old_position, false, false);
                break;
            }
            case "kained3": {
                PT2.camera_control.ActionShake(1f, 0.0625f, 2, 0, false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, this.transform.position, 4, Vector2.zero, DIRECTION.RIGHT, null, false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, this.transform.position, 5, Vector2.zero, DIRECTION.RIGHT, null, false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, this.transform.position, 6, Vector2.zero, DIRECTION.RIGHT, null, false);
                _anim.SetInteger(GL.anim, 1);
                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 2f, 0.3f, 2, LeanTweenType.linear, null);
                break;
            }
            case "kain_fx": {
                // Returns early unless the director has a transform registered under that name.
                if (!PT2.director.name_transform_map.ContainsKey("kain")) {
                    return;
                }
                PT2.juicer.J_ScaleSineWobbleAdvanced(PT2.director.name_transform_map["kain"], GL.flipped_x, 2f, 0.15f, 2);
                break;
            }
        }
    }
    public void InformEvent(int event_id) {
        // Numeric event ids; unknown ids are ignored. Id 2 fires missiles for the current phase,
        // id 4 is the swipe, and ids 20 and 30 open the dive hitboxes.
        switch (event_id) {
            case 0: {
                _anim.SetInteger(GL.anim, 0);
                break;
            }
            case 1: {
                GL.E_PlayFootstepSfx(_transform.position, 1f, GL.M_RandomPitch(1), 0.5f, false, 0, false, 2f);
                break;
            }
            case 2: {
                if (_MACH_2) {
                    _ShootMach2Missiles();
                } else {
                    _ShootMach1Missile();
                }
                break;
            }
            case 3: {
                // Finger point prep.
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash_prep", _transform.position, 1f, 0f, 0.7f, 0);
                _anim.SetInteger(GL.anim, 9);
                break;
            }
            case 4: {
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash", _transform.position, 1f, 0.5f, 1.5f, 0);
                // The swipe's knock-back angle follows the scale: 135 when x is positive, 45
                // otherwise. Two dust clouds appear 0.3 and 1.3 units out on that side, and the
                // hitbox stays active for 0.1 s.
                _swipe_hitbox.attack_stats.knock_back_angle = _transform.localScale.x > 0 ? 135f : 45f;
                if (_transform.localScale.x > 0) {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.3f, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff", false);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.3f, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff", false);
                } else {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.3f, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff", false);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.3f, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff", false);
                }
                _swipe_hitbox.Activate(0.1f, 0);
                break;
            }
            case 5: {
                _anim.SetInteger(GL.anim, 18);
                break;
            }
            case 9: {
                PT2.sound_g.PlayUncommonSfx("p1_katash_programming", _transform.position, 1f, 0, 1, 0);
                break;
            }
            case 20: {
                // Stays active up to 3 s; DIVE_BOMB_5 and HURT shut it off earlier.
                _dive_hitbox.Activate(3f, 0);
                break;
            }
            case 30: {
                _dive_slash_hitbox.Activate(0.1f, 0);
                break;
            }
        }
    }
    public void InformAttackResult(Hurtbox.AttackResult attack_result) {
        // Handles the results of his own attacks. A kill dash, in windup or dash, that reaches the
        // hurtbox layer pauses the game, adds 10 to _attack_count and closes his hurtbox. It also
        // sends the KO_CUTSCENE_FLOOR_INVINCIBLE command with 2 and switches to KILL_DASH_X. A
        // dive hit only adds effects and marks _dive_bomb_connected.
        if (StateFn == _STATE_KillDash2 || StateFn == _STATE_KillDash3) {
            if (attack_result.collided_layer_mask == GL.mask_HURTBOX) {
                PT2.sound_g.PlayGlobalUncommonSfx("p1_kobold_boss_sword_hit", 1f, 1f, 2);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, attack_result.damaged_party.transform.position, 2, Vector2.zero, DIRECTION.UP, "ee1c24", false);
                PT2.director.ActionPause(0.25f);
                _attack_count += 10;
                _hurtbox.Activate(false, 0f, 0f);
                PT2.gale_script.SendGaleCommand(GALE_CMD.KO_CUTSCENE_FLOOR_INVINCIBLE, 2f);
                _GoToState(STATE.KILL_DASH_X);
            }
        }
        if (StateFn == _STATE_DiveBomb4) {
            if (attack_result.collided_layer_mask == GL.mask_HURTBOX) {
                PT2.sound_g.PlayGlobalUncommonSfx("p1_kobold_boss_sword_hit", 1f, 1f, 2);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, attack_result.damaged_party.transform.position, 2, Vector2.zero, DIRECTION.UP, "ee1c24", false);
                PT2.director.ActionPause(0.25f);
                _dive_bomb_connected = true;
            }
        }
    }
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) {
        // Applies a hit and returns true only when it defeats him; ignored hits and ordinary ones
        // return false. Hits are ignored entirely during KILL_DASH_X. Super-effective hits deal a
        // flat 50, at most one per second, and any other hit deals final_damage_transferred.
        if (StateFn == _STATE_KillDashX) {
            return false;
        }
        bool got_hit_1f_super_effective = false;
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.SUPER_EFFECTIVE)) {
            if (Time.time - _prev_dmg_time < 1f) {
                return false;
            } else {
                _prev_dmg_time = Time.time;
                hp -= 50;
                got_hit_1f_super_effective = true;
                PT2.item_gen.DisplayNumber(_transform.position, 50, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
            }
        } else {
            hp -= attack_result.final_damage_transferred;
            PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
        }
        if (_my_health_bar != null) {
            _my_health_bar.UpdateHealth(hp, max_hp);
        }
        if (hp <= 0) {
            // At zero hp, defeat is not processed while the player is not alive; false is returned
            // and hp stays at or below zero.
            if (!PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_ALIVE)) {
                return false;
            }
            if (_my_health_bar != null) {
                _my_health_bar.Exit();
                _my_health_bar = null;
            }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, this.transform.position, 4, Vector2.zero, DIRECTION.RIGHT, null, false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, this.transform.position, 5, Vector2.zero, DIRECTION.RIGHT, null, false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, this.transform.position, 6, Vector2.zero, DIRECTION.RIGHT, null, false);
            _hurtbox.Activate(false, 0f, 0f);
            _sprite.color = Color.white;
            PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0, false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.one, DIRECTION.UP, "6dcff6", false);
            PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_hurt2", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0.5f);
            PT2.sound_g.PlayGlobalUncommonSfx("p1_kobold_boss_sword_hit", 1f, 1f, 2);
            PT2.sound_g.AdjustMusicVolume("katash_theme", 0f, 1f, false, false);
            PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.red, Color.white, 2f, 4, LeanTweenType.linear, null);
            _gravity = 0;
            _velocity = _momentum = Vector3.zero;
            _GoToState(STATE.DEFEATED);
            return true;
        } else {
            // A light hit (knock-back magnitude up to 14.5 and not super effective) only adds half
            // the knock-back as momentum and keeps the current state. A heavy or super-effective
            // hit takes the full knock-back as velocity and sets the scale from its sign, with
            // negative x giving GL.flipped_x. It then enters HURT, with extra effects if it
            // interrupts the dive.
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.3f, 2, LeanTweenType.linear, null);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.one, DIRECTION.UP, "6dcff6", false);
            if (attack_result.knock_back.magnitude > 14.5f) {
                got_hit_1f_super_effective = true;
            }
            if (!got_hit_1f_super_effective) {
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_hurt1", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0);
                _momentum = 0.5f * (Vector3)attack_result.knock_back; //Less momentum when hit.
            } else {
                PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_hurt2", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0.0f);
                if (StateFn == _STATE_DiveBomb4) {
                    PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_sword_hit", _transform.position, 1, 0, 1.3f, 0);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 2, Vector2.zero, DIRECTION.UP, GL.cyan_color, false);
                    PT2.director.ActionPause(0.25f);
                }
                _velocity = attack_result.knock_back;
                if (_velocity.x < 0) {
                    _transform.localScale = _SCALAR * GL.flipped_x;
                } else {
                    _transform.localScale = _SCALAR * Vector3.one;
                }
                _GoToState(STATE.HURT);
            }
            // Phase thresholds out of 700: at or below 500 before MACH 2, and at or below 300
            // before MACH 3. These checks run after HURT, so the cutscene state replaces it while
            // the player is alive.
            if (!_MACH_2 && hp <= 500) {
                _GoToState(STATE.CUTSCENE_MACH_2);
            }
            if (!_MACH_3 && hp <= 300) {
                _GoToState(STATE.CUTSCENE_MACH_3);
            }
        }
        return false;
    }

    /// <summary>
    /// Number of move_list entries open to the pool: 3 at first, 4 in MACH 2 and 6 in MACH 3.
    /// </summary>
    private int _GetMoveClearanceLvl() {
        if (_MACH_3) {
            return 6;
        } else if (_MACH_2) {
            return 4;
        }
        return 3;
    }
    /// <summary>
    /// When empty, the pool is refilled from the first entries of move_list and shuffled by
    /// swapping each slot with a random slot anywhere in the list. Each refill holds one copy of
    /// each allowed move. The front entry is then removed and started, and _attack_count is reset
    /// for it.
    /// </summary>
    private void _ChooseNextMove() {
        if (move_pool.Count == 0) {
            int max_move_option = _GetMoveClearanceLvl();
            for (int i = 0; i < max_move_option; i++) {
                move_pool.Add(move_list[i]);
            }
            for (int i = 0; i < move_pool.Count; i++) {
                STATE temp = move_pool[i];
                int index = UnityEngine.Random.Range(0, move_pool.Count);
                move_pool[i] = move_pool[index];
                move_pool[index] = temp;
            }
        }
        _attack_count = 0;
        STATE next_move = move_pool[0];
        move_pool.RemoveAt(0);
        _GoToState(next_move);
    }

    /// <summary>
    /// Per-tick order matters. The clock advances before the state routine, so the routine sees
    /// this tick's time, and physics stops in DEFEATED. Gravity is added, and vertical speed is
    /// clamped at -15 except during the dive. The mover gets velocity plus momentum, then momentum
    /// decays by 0.9 per tick (10, 9, 8.1), and touching ceiling or floor zeroes vertical speed.
    /// </summary>
    void FixedUpdate()
	{
        _wait_time += Time.deltaTime;
        if (StateFn != null) { 
            StateFn();
        }
        if (StateFn == _STATE_Defeated) {
            return;
        }
		_velocity.y += _gravity * Time.deltaTime;
        if (StateFn != _STATE_DiveBomb4 && _velocity.y < _terminal_vy) {
            _velocity.y = _terminal_vy;
		}
		_mover2.Move((_velocity + _momentum) * Time.deltaTime);
		_momentum *= 0.9f;

		if (_mover2.collision_info.above || _mover2.collision_info.below) { //Make sure we don't stack weird forces on top of us if we enter a state that makes us hit the ceiling.
			_velocity.y = 0;
		}
	}
}
