/*
 * Runs a ground enemy as a state machine. Initialize_Ninja picks the starting state, and
 * _GoToState sets velocity, animation and the StateFn delegate. FixedUpdate calls StateFn each
 * physics step, then applies gravity and moves through Mover2. Passive states look for the player
 * with _SpotPlayer and switch to ALERTED, which broadcasts to nearby allies; aggro states return
 * to AGGRO_IDLE, where _ChooseNextAttack makes a weighted roll between running, slashing and
 * throwing. String and int events drive throws, slashes and footsteps through InformStringEvent
 * and InformEvent, while ReceiveAttackResult applies damage, knockback and defeat; _wait_time and
 * _misc_counter are shared by every state and reassigned on each transition.
 */
using Rewired;
using UnityEngine;

public class NinjaLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
    #region Enum

    /// <summary>
    /// Each value is set up by one case in _GoToState; ALERTED reuses _STATE_AggroIdle as its step
    /// function, and CUTSCENE clears StateFn entirely.
    /// </summary>
    private enum NINJA_STATE
    {
        IDLE,
        PACE_FORWARD,
        JUMP_FORWARD,
        ALERTED,
        HURTING,
        AGGRO_IDLE,
        AGGRO_JUMP,
        AGGRO_RUN,
        AGGRO_THROW,
        AGGRO_SLASH,
        SENTRY,
        SENTRY_ALT,
        JUMP_IN_PLACE,
        CUTSCENE,
        GIS_SPAWNED,
    }

    /// <summary>
    /// Verdict of _ScanEnvironment, read by _STATE_Pace, _STATE_AggroRun and
    /// _ShouldRunByGoingRight.
    /// </summary>
    private enum RECOMMENDED_COA
    {
        MOVE_FORWARD,
        TURN_BACK,
        JUMP,
    }

    #endregion

    #region Components

    private BoxCollider2D _platbox;
    private Hitbox _hitbox;
    private Hurtbox _hurtbox;
    /// <summary>
    /// Per-step behaviour invoked by FixedUpdate; when null, gravity and movement still apply but
    /// no decisions are made.
    /// </summary>
    private System.Action StateFn;
    private Mover2 _mover2;
    private Animator _anim;
    private SpriteRenderer _sprite;
    private Transform _transform;
    private LoopingAudioLogic _my_looping_audio;

    #endregion

    #region Local Data

    /// <summary>
    /// Units per second; FixedUpdate scales it by Time.deltaTime before Mover2.Move, and the y part
    /// is zeroed whenever Mover2 reports contact above or below.
    /// </summary>
    private Vector3 _velocity;
    /// <summary>
    /// True for the sentry, sentry_alt, cutscene and GIS_SPAWNED instructions; while true,
    /// InformEvent ignores ally alerts, though a hit still leads into aggro through HURTING.
    /// </summary>
    private bool _performing_task;
    private int hp;
    /// <summary>
    /// Seconds since the last transition, counted from the value passed to _GoToState, so a
    /// negative start lengthens a wait: ALERTED starts at -0.5 and _STATE_AggroIdle acts above 0.5,
    /// giving 1 second.
    /// </summary>
    private float _wait_time;
    /// <summary>
    /// Seconds since the last hit taken; starting at 100 keeps the 1.5 second bonus to running in
    /// _ChooseNextAttack off until a real hit.
    /// </summary>
    private float _time_since_last_attack;
    /// <summary>
    /// Step counter reused by each state for scan intervals and timing, zeroed by _GoToState unless
    /// a case overrides it.
    /// </summary>
    private int _misc_counter;
    private bool _aggroed;
    /// <summary>
    /// Consecutive _ChooseNextAttack calls with a vertical gap of more than 5 to gale; the sixth
    /// drops the ninja back to IDLE.
    /// </summary>
    private int _pointless_action_count;
    /// <summary>
    /// Set by _STATE_Pace when a wall is ahead, then used and cleared on the next PACE_FORWARD
    /// entry to flip facing.
    /// </summary>
    private bool _turn_around;
    /// <summary>
    /// True between the "hold_star" and "throw" events; a hit in that window knocks the star loose
    /// as a carcass.
    /// </summary>
    private bool _holding_ninja_star;
    /// <summary>
    /// _defeated_GIS is sent to the save file on defeat; _alerted_GIS runs on entering ALERTED, and
    /// when it is null the defeated ninja also drops loot.
    /// </summary>
    private string _object_code, _defeated_GIS, _alerted_GIS;
    /// <summary>
    /// Filled in Start and applied every step in FixedUpdate.
    /// </summary>
    private float _gravity, _terminal_vy;
    // Shiny stuff
    private bool _shiny;
    /// <summary>
    /// Counts FixedUpdate steps between shiny sparkles.
    /// </summary>
    private int _shiny_count;
    /// <summary>
    /// Set only by the "dont_run" instruction; it cuts the run weight bonus in _ChooseNextAttack.
    /// </summary>
    private bool _dont_run;

    #endregion

    #region Logic

    /// <summary>
    /// Caches components; the SpriteRenderer must sit on the same child as the Animator, and this
    /// object is handed to the child SpriteEventScript as its client.
    /// </summary>
    private void Awake()
    {
        _velocity = Vector3.zero;
        _transform = transform;
        _platbox = GetComponent<BoxCollider2D>();
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _mover2 = GetComponent<Mover2>();
        GetComponentInChildren<SpriteEventScript>().client = this;
        _hurtbox = GetComponentInChildren<Hurtbox>();
        _hitbox = GetComponentInChildren<Hitbox>();
    }

    /// <summary>
    /// Unity runs Start once per object lifetime, so these physics and hurtbox settings persist
    /// when a pooled ninja is recycled and reinitialized.
    /// </summary>
    private void Start()
    {
        gameObject.tag = GL.tag_enemy_ghost;
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);

        // With -38 gravity and a -15 cap, a ninja falling from rest reaches top speed after about
        // 15 / 38 ≈ 0.39 seconds.
        _gravity = -38f;
        _terminal_vy = -15f;
        _platbox.offset = Vector2.zero;
        // The platform box is 0.875 by 1.625 and centred, so the feet sit 0.8125 below the
        // transform; _ScanEnvironment's probes are placed relative to this.
        _platbox.size = new Vector2(0.875f, 1.625f);

        _hurtbox.defense = 0;
        _hurtbox.poise = 2f;
        // The hurtbox is slightly larger than the platform box, 1 by 1.75, raised by 0.0625.
        _hurtbox.SetColliderSize(new Vector2(1f, 1.75f), new Vector2(0f, 0.0625f));
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;

        // _SlashSword writes knock_back_angle into these stats before each slash.
        _hitbox.attack_stats = DB.AT_map["p1_ninja_slash"];
    }

    // This should be called after the gameobject is set active.
    public void Initialize_Ninja(string object_code, string defeated_GIS, string alerted_GIS, bool face_right, string instruction,
        string special_instruction = null /// (Shiny, or maybe other stuff?)
        , string sort_order = null)
    {
        // Resets per-spawn state on a pooled object and picks the starting state: a null
        // instruction and "dont_run" start in IDLE and respond to alerts, the other known strings
        // mark a task, and any unknown string throws.
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        _alerted_GIS = alerted_GIS;
        // Unaggroed hits are doubled in ReceiveAttackResult, so a 20 damage hit on an unaware
        // ninja becomes 40 and defeats it outright.
        hp = 40;
        _turn_around = false;
        // Any non-null special_instruction turns shiny, whatever its text.
        _shiny = special_instruction != null;
        _dont_run = false;
        // A looping audio object is requested on every initialization and released on defeat in
        // ReceiveAttackResult; it follows the transform for footsteps.
        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow(_transform);
        _my_looping_audio.SetUp(false, 0, "ninja_step", false, 1f, 1f, 1f, 20f, true);

        // Starts high so no recent hit is counted.
        _time_since_last_attack = 100f;
        _wait_time = -1f + Random.value * 0.25f;
        // The sign of the root localScale.x is the facing that all movement, scanning and attacks
        // read.
        _transform.localScale = face_right ? Vector3.one : GL.flipped_x;
        // The sprite child is the target of the wobble and shake effects, so its scale is reset
        // for the new spawn.
        _sprite.transform.localScale = Vector3.one;
        GL.ResolveSpriteRenderOrder(
            _sprite: _sprite,
            sort_order: sort_order ?? GL.M_CreateSortOrder_GameObjects40s()
        );

        // Every non-null instruction except "dont_run" sets _performing_task.
        if (instruction != null)
        {
            _performing_task = true;
            if (instruction == "sentry")
                _GoToState(NINJA_STATE.SENTRY);
            else if (instruction == "sentry_alt")
                _GoToState(NINJA_STATE.SENTRY_ALT);
            else if (instruction == "cutscene")
                _GoToState(NINJA_STATE.CUTSCENE);
            else if (instruction == "GIS_SPAWNED")
                _GoToState(NINJA_STATE.GIS_SPAWNED);
            else if (instruction == "dont_run")
            {
                // Apart from the lower run weight, this path starts the same as a null
                // instruction.
                _dont_run = true; // Cannot run, at least not in this place in time, in any sense
                _performing_task = false;
                _GoToState(NINJA_STATE.IDLE);
            }
            else
                throw new System.Exception("Unrecognized instruction passed to Ninja!! Culprit: " + instruction);
        }
        else
        {
            _performing_task = false;
            _GoToState(NINJA_STATE.IDLE);
        }
    }

    /// <summary>
    /// Central transition: every state change goes through here, and the step functions read the
    /// velocity, animation and timers it sets.
    /// </summary>
    private void _GoToState(NINJA_STATE new_state, float new_wait_time = 0f)
    {
        // Cases that set their own _wait_time (JUMP_IN_PLACE, ALERTED) or _misc_counter
        // (PACE_FORWARD, AGGRO_RUN) rely on doing so after these resets.
        _wait_time = new_wait_time;
        _misc_counter = 0;
        // Side of gale relative to the ninja, used to face gale on a GIS spawn.
        bool true_if_gale_in_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;

        switch (new_state)
        {
            // Stops in place with no step function; it is left through the "fight!" event or a
            // hit, which leads through HURTING to AGGRO_IDLE.
            case NINJA_STATE.CUTSCENE:
                _velocity.x = 0f;
                _anim.SetInteger(GL.anim, 0);
                StateFn = null;
                break;
            // Faces gale, plays the jump animation and waits in _STATE_SpawningIn until grounded,
            // then throws.
            case NINJA_STATE.GIS_SPAWNED:
                _aggroed = true;
                _velocity = Vector3.zero;
                _transform.localScale = true_if_gale_in_right ? Vector3.one : GL.flipped_x;
                _anim.SetInteger(GL.anim, 6);
                PT2.sound_g.PlayUncommonSfx("ninja_unsheathe", _transform.position, 1f, 0.4f, 0.7f, 0f);

                StateFn = _STATE_SpawningIn;
                break;
            case NINJA_STATE.IDLE:
            case NINJA_STATE.SENTRY:
            case NINJA_STATE.SENTRY_ALT:
                // Returning to a passive state clears aggro, so hits deal double damage again.
                _aggroed = false; // May have been aggroed
                // Gives a new aggro episode a fresh count of pointless actions.
                _pointless_action_count = 0;
                _velocity.x = 0f;
                _anim.SetInteger(GL.anim, 0);

                if (new_state == NINJA_STATE.IDLE)
                    StateFn = _STATE_Idle;
                else if (new_state == NINJA_STATE.SENTRY)
                    StateFn = _STATE_Sentry;
                else
                    StateFn = _STATE_SentryAlt;
                break;
            // Entered only from the "jump_in_place" event while a sentry; the ninja faces gale and
            // hops without being aggroed.
            case NINJA_STATE.JUMP_IN_PLACE:
                PT2.sound_g.PlayCommonSfx(199, _transform.position, 1f, 0.5f, 1f, 0f);
                PT2.item_gen.DisplaySymbol(
                    position: _transform.position + Vector3.up,
                    symbol: DamageNumberLogic.SYMBOL.EXCLAMATION,
                    display_style: DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED
                );
                _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
                _aggroed = false;
                _velocity.x = 0f;
                _anim.SetInteger(GL.anim, 0);
                // _STATE_JumpInPlace hops at 2 seconds, so starting at 1 makes the first hop come
                // 1 second after entry.
                _wait_time = 1f; // Pointless wait

                StateFn = _STATE_JumpInPlace;
                break;
            case NINJA_STATE.PACE_FORWARD:
                // Applies the flip queued by _STATE_Pace when it turned back at a wall.
                if (_turn_around)
                    _transform.localScale = _transform.localScale.x > 0f ? GL.flipped_x : Vector3.one;
                _turn_around = false;
                // Walks at 3 units per second in the facing direction.
                _velocity.x = _transform.localScale.x > 0f ? 3f : -3f; // walk speed
                _anim.SetInteger(GL.anim, 1);
                // Random.Range with ints gives 0 to 6, so the first scan in _STATE_Pace comes 1 to
                // 6 steps after entry.
                _misc_counter = Random.Range(0, 7);

                StateFn = _STATE_Pace;
                break;
            case NINJA_STATE.JUMP_FORWARD:
                // StateFn runs before Move, so this jump takes effect the same step; at 13 up and
                // -38 gravity the apex comes after about 0.34 seconds, 13² / 76 ≈ 2.2 units high.
                _velocity = new Vector3(_transform.localScale.x > 0f ? 4f : -4f, 13f, 0f); // Jump
                _anim.SetInteger(GL.anim, 6); // 6: Jump animation frame

                StateFn = _STATE_JumpForward;
                break;
            case NINJA_STATE.HURTING:
                _anim.SetInteger(GL.anim, 3); // 3: Hurt animation frame
                // ReceiveAttackResult sets _velocity to the knockback before calling here, so
                // being knocked right turns the ninja to face left, back toward the hit.
                _transform.localScale = _velocity.x > 0f ? GL.flipped_x : Vector3.one;

                StateFn = _STATE_Hurt;
                break;
            case NINJA_STATE.ALERTED:
                // Entering ALERTED runs the alert GIS, makes a 5 unit hop, and after 1 second the
                // first attack choice is made.
                if (_alerted_GIS != null)
                    PT2.GIS_ProcessInstructions(_alerted_GIS, _transform.position);
                _aggroed = true;
                // Alerts reach allies 1 second after spotting, while ReceiveAttackResult sends
                // them immediately on a hit.
                LeanTween.SafeDelayedCall(1f, _SendOutAlerts);
                PT2.item_gen.DisplaySymbol(
                    position: _transform.position + Vector3.up,
                    symbol: DamageNumberLogic.SYMBOL.EXCLAMATION,
                    display_style: DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED
                );
                _anim.SetInteger(GL.anim, 0);
                _velocity.x = 0f;
                _velocity.y = 5f;
                PT2.sound_g.PlayCommonSfx(199, _transform.position, 1f, 0.5f, 1f, 0f);
                StateFn = _STATE_AggroIdle;
                _wait_time = -0.5f; // Pointless wait

                break;
            case NINJA_STATE.AGGRO_IDLE:
                _aggroed = true;
                _velocity.x = 0f;
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_AggroIdle;
                break;
            case NINJA_STATE.AGGRO_RUN:
                _aggroed = true;
                // Runs at 8 units per second in the direction chosen by _ShouldRunByGoingRight and
                // faces that way.
                _velocity.x = _ShouldRunByGoingRight() ? 8f : -8f;
                _transform.localScale = _velocity.x > 0f ? Vector3.one : GL.flipped_x;
                _anim.SetInteger(GL.anim, 4);
                _misc_counter = Random.Range(0, 7);

                StateFn = _STATE_AggroRun;
                break;
            case NINJA_STATE.AGGRO_JUMP:
                _aggroed = true;
                // Only the vertical part is set, so the 8 units per second from AGGRO_RUN carries
                // the ninja over the obstacle.
                _velocity.y = 13f;
                _anim.SetInteger(GL.anim, 6);

                StateFn = _STATE_AggroJump;
                break;
            case NINJA_STATE.AGGRO_THROW:
                _aggroed = true;
                _velocity.x = 0f;
                // The projectile itself is spawned by the "throw" event; this state only holds for
                // 2 seconds.
                _anim.SetInteger(GL.anim, 2);
                _holding_ninja_star = false;

                StateFn = _STATE_AggroThrow;
                break;
            case NINJA_STATE.AGGRO_SLASH:
                _aggroed = true;
                _velocity.x = 0f;
                _anim.SetInteger(GL.anim, 5);
                // Faces gale before the slash; the hitbox opens on the "slash" event.
                _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
                PT2.sound_g.PlayUncommonSfx("ninja_unsheathe", _transform.position, 1f, 0.4f, 1f, 0f);

                StateFn = _STATE_AggroSlash;
                break;
        }
    }

    /// <summary>
    /// Stands still, slowing by 0.85 each grounded step (after 10 steps about 0.20 of the speed
    /// remains), and scans every 8th step; it never ends on a timer.
    /// </summary>
    private void _STATE_Sentry()
    {
        if (_mover2.collision_info.below)
            _velocity.x *= 0.85f;

        _misc_counter++;
        // After the switch to ALERTED, callers keep running with the counter at 0 and _wait_time
        // at -0.5, so _STATE_SentryAlt's later checks do not fire that step.
        if (_misc_counter % 8 == 0)
            if (_SpotPlayer(10f, require_line_of_sight: true))
                _GoToState(NINJA_STATE.ALERTED); /// Careful adding stuff after this (because of course I am).
    }

    /// <summary>
    /// Same as sentry, but re-enters itself after 4 seconds facing the other way, which also
    /// restarts its counter and timer.
    /// </summary>
    private void _STATE_SentryAlt()
    {
        _STATE_Sentry();

        // The wobble plays once per cycle on the 160th step.
        if (_misc_counter == 160)
            PT2.juicer.J_ScaleSineWobble(graphic_transform: _sprite.transform, stretch_add: 0.4f, duration: 0.1f, num_iterations: 2);

        if (_wait_time > 4f)
        {
            // _GoToState does not change facing for SENTRY_ALT, so the flip must happen here
            // first.
            _transform.localScale = _transform.localScale.x > 0f ? GL.flipped_x : Vector3.one; // Swap left/right
            _GoToState(NINJA_STATE.SENTRY_ALT);
        }
    }

    /// <summary>
    /// Hops every 2 seconds of _wait_time with 8 up, and runs one sight check per 31-step cycle,
    /// turning to face gale at the end of each cycle so the check looks toward gale.
    /// </summary>
    private void _STATE_JumpInPlace()
    {
        _misc_counter++;
        if (_mover2.collision_info.below)
            _anim.SetInteger(GL.anim, 0);

        if (_misc_counter == 15)
        {
            if (_SpotPlayer(10f, require_line_of_sight: true))
                _GoToState(NINJA_STATE.ALERTED);
            // Returning here skips the hop check for that step.
            return;
        }
        else if (_misc_counter > 30)
        {
            _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
            _misc_counter = 0;
        }

        if (_wait_time >= 2f)
        {
            _wait_time = 0f;
            _velocity.y = 8f;
            _anim.SetInteger(GL.anim, 6);
        }
    }

    /// <summary>
    /// Waits until grounded, then starts throwing.
    /// </summary>
    private void _STATE_SpawningIn()
    {
        if (_mover2.collision_info.below)
            _GoToState(NINJA_STATE.AGGRO_THROW);
    }

    private void _STATE_Idle()
    {
        if (_mover2.collision_info.below)
            _velocity.x *= 0.85f;

        _misc_counter++;
        // Scans on every 10th step.
        if (_misc_counter > 9)
        {
            _misc_counter = 0;
            // Search for player silhouette
            if (_SpotPlayer(10f, require_line_of_sight: true))
                _GoToState(NINJA_STATE.ALERTED);
        }

        // Idle lasts just over 2 seconds before pacing resumes.
        if (_wait_time > 2f)
            _GoToState(NINJA_STATE.PACE_FORWARD);
    }

    private void _STATE_Pace()
    {
        _misc_counter++;
        // Scans every 6 steps; the counter is reset below so the interval repeats.
        if (_misc_counter < 6) return;
        _misc_counter = 0; // scan every 6 frames

        if (_SpotPlayer(10f, require_line_of_sight: true))
        {
            _GoToState(NINJA_STATE.ALERTED);
            return;
        }
        var coa = _ScanEnvironment(_transform.localScale.x > 0f);
        if (coa == RECOMMENDED_COA.MOVE_FORWARD) // Pace forward
        {
            // On clear ground, pacing ends after 2 seconds and idle follows, so the ninja
            // alternates about 2 seconds of each.
            if (_wait_time > 2f)
                _GoToState(NINJA_STATE.IDLE);
        }
        else if (coa == RECOMMENDED_COA.TURN_BACK) // Stop, turn around
        {
            _GoToState(NINJA_STATE.IDLE);
            // Set after the transition because _GoToState only reads and clears this flag on
            // PACE_FORWARD, which IDLE reaches after 2 seconds.
            _turn_around = true; // Flip
        }
        else if (coa == RECOMMENDED_COA.JUMP) // Jump!
            _GoToState(NINJA_STATE.JUMP_FORWARD);
    }

    private void _STATE_JumpForward()
    {
        if (_mover2.collision_info.below)
            _velocity.x *= 0.85f;

        // Needs at least 0.5 seconds so the take-off step, which is still grounded, does not end
        // the jump at once.
        if (_wait_time > 0.5f && _mover2.collision_info.below)
            _GoToState(NINJA_STATE.IDLE);
    }

    private void _STATE_Hurt()
    {
        if (_mover2.collision_info.below)
            _velocity.x *= 0.85f;

        // Entered with _wait_time at -0.5, so it lasts at least 1 second and until the ninja
        // lands.
        if (_wait_time > 0.5f && _mover2.collision_info.below)
            _GoToState(NINJA_STATE.AGGRO_IDLE);
    }

    private void _STATE_AggroIdle()
    {
        // From AGGRO_IDLE, which starts at 0, the next attack is chosen after 0.5 seconds; from
        // ALERTED, which starts at -0.5, after 1 second.
        if (_wait_time > 0.5f)
            _ChooseNextAttack();
    }

    private void _STATE_AggroRun()
    {
        _misc_counter++;
        // The counter is not reset here, so once it reaches 6 the checks below run every step.
        if (_misc_counter < 6) return;
        // A run lasts at most 2.5 seconds.
        if (_wait_time > 2.5f)
            _GoToState(NINJA_STATE.AGGRO_IDLE);

        // Looks 0.75 ahead instead of the default 1.
        var coa = _ScanEnvironment(_transform.localScale.x > 0f, look_ahead_x: 0.75f);
        if (coa == RECOMMENDED_COA.MOVE_FORWARD) // Pace forward
        {
        }
        else if (coa == RECOMMENDED_COA.TURN_BACK) // Stop
            _GoToState(NINJA_STATE.AGGRO_IDLE);
        else if (coa == RECOMMENDED_COA.JUMP) // Jump!
            _GoToState(NINJA_STATE.AGGRO_JUMP);
    }

    private void _STATE_AggroJump()
    {
        if (_wait_time > 0.5f && _mover2.collision_info.below)
            _GoToState(NINJA_STATE.AGGRO_IDLE);
    }

    private void _STATE_AggroThrow()
    {
        if (_wait_time > 2f)
            _GoToState(NINJA_STATE.AGGRO_IDLE);
    }

    private void _STATE_AggroSlash()
    {
        if (_wait_time > 2f)
            _GoToState(NINJA_STATE.AGGRO_IDLE);
    }

    #endregion

    #region Util

    /// <summary>
    /// Probes four points look_ahead_x ahead, at +0.5, -0.5, -1 and -2.25 from the centre; with the
    /// feet at -0.8125, the -1 point is ground just ahead and the -2.25 point is about 1.44 below
    /// the feet.
    /// </summary>
    private RECOMMENDED_COA _ScanEnvironment(bool look_right, float look_ahead_x = 1f)
    {
        var point_0 = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y + 0.5f);
        var point_1 = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 0.5f);
        var point_2 = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 1f);
        var point_3 = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 2.25f);
        if (!look_right)
        {
            point_0 = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y + 0.5f);
            point_1 = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 0.5f);
            point_2 = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 1f);
            point_3 = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 2.25f);
        }
        bool top_point_bool = Physics2D.OverlapPoint(point_0, GL.mask_GROUND_LIFTABLE);
        bool bot_point_bool = Physics2D.OverlapPoint(point_1, GL.mask_GROUND_LIFTABLE);
        bool ext_point_bool = Physics2D.OverlapPoint(point_2, GL.mask_GROUND); /// Importantly, mask_GROUND and NOT mask_GROUND_LIFTABLE
        bool ext_point_3 = Physics2D.OverlapPoint(point_3, GL.mask_GROUND);

        // Checked in order: open body height with ground ahead walks on, a full-height wall turns
        // back, a knee-high wall jumps, a drop with no ground at -1 or -2.25 walks on only over a
        // one-way platform and otherwise turns back, and anything else (an overhead block, a short
        // step down) walks on.
        if (!top_point_bool && !bot_point_bool && ext_point_bool)
            return RECOMMENDED_COA.MOVE_FORWARD; // walkable terrain
        else if (top_point_bool && bot_point_bool) // Treat these walls the same
            return RECOMMENDED_COA.TURN_BACK; // wrap around the obstacle (for now)
        else if (!top_point_bool && bot_point_bool) // Treat these walls the same
            return RECOMMENDED_COA.JUMP; // jump-able terrain
        else if (!ext_point_3 && !ext_point_bool)
        {
            /// Kludge to enable ninja to jump off platforms
            var one_way_platform = Physics2D.Linecast(point_1, point_2, GL.mask_OWP);
            // The linecast from the -0.5 point to the -1 point looks for a one-way platform in the
            // gap.
            return one_way_platform ? RECOMMENDED_COA.MOVE_FORWARD : RECOMMENDED_COA.TURN_BACK; // I don't really like this one.
        }
        else return RECOMMENDED_COA.MOVE_FORWARD; // keep going!!
    }

    private void _ThrowNinjaStar()
    {
        var projectile = PT2.item_gen.SummonProjectile(_transform.position);
        projectile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_NINJA_STAR);
        PT2.sound_g.PlayUncommonSfx("ninja_throw", _transform.position, 1f, 0.4f, 1f, 0f);

        // The star flies at 9 units per second in the facing direction with -15 gravity, and its
        // knock angle mirrors with it: 70 to the right, 110 to the left.
        var proj_velocity = new Vector2(_transform.localScale.x > 0f ? 9f : -9f, 0f);
        projectile.SetMovement(
            movement_type: ProjectileLogic.PROJECTILE_MOVE.STRAIGHT,
            velocity: proj_velocity,
            knock_angle: proj_velocity.x > 0f ? 70f : 110f,
            rotate_each_frame: 0f,
            proj_euler_angle: 0f,
            face_right: proj_velocity.x > 0f,
            gravity: -15f
        );
    }

    private void _SlashSword()
    {
        // Called on the "slash" event: two dust bursts at ±0.5 on both sides and a third at 1.5 in
        // the facing direction.
        PT2.sound_g.PlayUncommonSfx("ninja_slash", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.05f), 0f);
        PT2.p_g.GenerateCustomParticles(
            particle_type: ParticleGenerator.C_PART.P1_CLOUD,
            position: new Vector3(_transform.position.x + 0.5f, _transform.position.y - 0.625f, 0f),
            intensity: -1,
            deviation: 0.7f * Vector2.one,
            dir: DIRECTION.RIGHT,
            color: "ffffff",
            low_priority: false
        );
        PT2.p_g.GenerateCustomParticles(
            particle_type: ParticleGenerator.C_PART.P1_CLOUD,
            position: new Vector3(_transform.position.x - 0.5f, _transform.position.y - 0.625f, 0f),
            intensity: -1,
            deviation: 0.7f * Vector2.one,
            dir: DIRECTION.LEFT,
            color: "ffffff",
            low_priority: false
        );
        if (_transform.localScale.x > 0f)
        {
            PT2.p_g.GenerateCustomParticles(
                particle_type: ParticleGenerator.C_PART.P1_CLOUD,
                position: new Vector3(_transform.position.x + 1.5f, _transform.position.y - 0.625f, 0f),
                intensity: -1,
                deviation: 0.7f * Vector2.one,
                dir: DIRECTION.RIGHT,
                color: "ffffff",
                low_priority: false
            );
            // Knock-back angles of 30 and 150 mirror each other across the vertical, so the target
            // is pushed away from the ninja.
            _hitbox.attack_stats.knock_back_angle = 30f;
        }
        else
        {
            _hitbox.attack_stats.knock_back_angle = 150f;
            PT2.p_g.GenerateCustomParticles(
                particle_type: ParticleGenerator.C_PART.P1_CLOUD,
                position: new Vector3(_transform.position.x - 1.5f, _transform.position.y - 0.625f, 0f),
                intensity: -1,
                deviation: 0.7f * Vector2.one,
                dir: DIRECTION.LEFT,
                color: "ffffff",
                low_priority: false
            );
        }
        // The hitbox stays active for 0.1 seconds.
        _hitbox.Activate(0.1f, 0f);
    }

    private void _SendOutAlerts()
    {
        // Uses message id 911, the same id InformEvent treats as an alert, over a 20 by 20 range
        // around the ninja.
        GL.E_AlertNearbyAllies(
            message_id: 911,
            position: _transform.position,
            range: 20f * Vector2.one
        );
    }

    /// <summary>
    /// Looks only in the facing direction, through a sight box view_distance long and 2 high.
    /// </summary>
    private bool _SpotPlayer(float view_distance = 10f, bool reverse_direction = false, bool require_line_of_sight = true)
    {
        // Look vaguely where he's facing 
        bool look_right = _transform.localScale.x > 0f;
        if (reverse_direction) look_right ^= true; // Invert the look direction
        // Only gale's collider is tested, through mask_PLAYER.
        Collider2D platayer =
            GL.E_SightBox(
            p: _transform.position,
            dim: new Vector2(view_distance, 2f),
            dir: look_right ? DIRECTION.RIGHT : DIRECTION.LEFT,
            mask: GL.mask_PLAYER
        );
        if (platayer != null)
        {
            // A line from 1 unit above the ninja's centre to the found collider's position is then
            // tested against ground and liftables; any hit blocks the sighting.
            if (!require_line_of_sight) return true; // No need for line of sight, return true
            /// Check line of sight (if player is obstructed by scenery, then no spot)
            var sight = Physics2D.Linecast(
                start: _transform.position + Vector3.up,
                end: platayer.transform.position,
                layerMask: GL.mask_GROUND_LIFTABLE
            );
            if (sight) return false; // Player is spotted, but sight is obstructed
            else return true;
        }
        else return false;
    }

    private bool _ShouldRunByGoingRight()
    {
        // Ascertain distance of walls
        var raycast_pos = new Vector2(_transform.position.x, _transform.position.y + 0.5f);
        float range = 6f;
        var hit_right = Physics2D.Raycast(raycast_pos, Vector2.right, range, GL.mask_GROUND_LIFTABLE);
        var hit_left = Physics2D.Raycast(raycast_pos, -Vector2.right, range, GL.mask_GROUND_LIFTABLE);
        float wall_dist_left, wall_dist_right;
        // Free distance on each side up to 6 units is scaled by 8, so an open side weighs 48.
        if (hit_right)
            wall_dist_right = 8f * hit_right.distance;
        else
            wall_dist_right = 8f * range;
        if (hit_left)
            wall_dist_left = 8f * hit_left.distance;
        else
            wall_dist_left = 8f * range;

        // Cancel small margins
        if (wall_dist_left < 12f) wall_dist_left = 0f; // 0.75 tiles
        // Sides scoring below 12 count as blocked and weigh 0.
        if (wall_dist_right < 12f) wall_dist_right = 0f; // 0.75 tiles

        // Bias towards the player
        float x_space_to_gale = PT2.gale_script.GetTransform().position.x - _transform.position.x;
        // When gale is more than 1.5 away horizontally, the side away from gale gains 50.
        if (Mathf.Abs(x_space_to_gale) > 1.5f)
        {
            if (x_space_to_gale > 0f)
                wall_dist_left += 50f;
            else
                wall_dist_right += 50f;
        }

        // If the direction is a dead end, do not run anymore!
        if (_ScanEnvironment(look_right: true) == RECOMMENDED_COA.TURN_BACK)
            wall_dist_right = 0f;
        else if (_ScanEnvironment(look_right: false) == RECOMMENDED_COA.TURN_BACK)
            wall_dist_left = 0f;

        // Last calculation
        var roll = Random.value * (wall_dist_right + wall_dist_left);
        // The dead-end check zeroes at most one side, testing right first. Example: wall 3 to the
        // right (24), open left (48), gale 4 to the right (left becomes 98): right wins if the
        // roll falls under 24 of 122, about 20%. If both weights are 0, the roll of 0 is not below
        // 0 and the ninja runs left.
        return roll < wall_dist_right;
    }

    private void _ChooseNextAttack()
    {
        float run_prob = 10f;
        float slash_prob = 10f;
        float throw_prob = 10f;

        var gale_pos = PT2.gale_script.GetTransform().position;

        // A gap of more than 5 counts as pointless; the sixth such call in a row gives up and
        // idles, while earlier ones still pick an attack.
        if (Mathf.Abs(gale_pos.y - _transform.position.y) > 5f)
        {
            _pointless_action_count++;
            if (_pointless_action_count > 5)
            {
                _GoToState(NINJA_STATE.IDLE);
                return;
            }
        }
        else _pointless_action_count = 0;

        // Example: at distance 4, not dont_run, not hit lately and no bombs, the weights are run
        // 70, slash 40, throw 10, so of 120 the run gets 58%; at distance 6 the throw gets 60 of
        // 80, or 75%.
        float distance_to_gale = Vector2.Distance(gale_pos, _transform.position);
        if (distance_to_gale > 5f)
            throw_prob += 50f;
        else if (distance_to_gale > 3.5f)
        {
            // With dont_run, running keeps only a small bonus, so slashing dominates up close.
            run_prob += _dont_run ? 10f : 60f;
            slash_prob += 30f;
        }
        else
        {
            run_prob += _dont_run ? 10f : 50f;
            slash_prob += 50f;
        }

        float throw_time = 1.5f; // Leeway because time is almost never exact with rng
        // A hit within the last 1.5 seconds adds 40 to running.
        if (_time_since_last_attack < throw_time)
            run_prob += 40f; // Make priority to run away

        // Scan the surrounding area for bombs
        Collider2D[] liftables_around_ninja = Physics2D.OverlapAreaAll(
            new Vector2(_transform.position.x - 3f, _transform.position.y + 2f),
            new Vector2(_transform.position.x + 3f, _transform.position.y - 2f),
            GL.mask_LIFTABLE
        );
        // A gale bomb within 3 horizontally and 2 vertically adds 200 to running once, however
        // many bombs there are.
        for (int i = 0; i < liftables_around_ninja.Length; i++)
        {
            if (liftables_around_ninja[i].GetComponent<BoxLogic>()._what == BoxLogic.WHAT.P1_GALE_BOMB)
            {
                run_prob += 200f;
                break; /// don't continue further, you are to run from a bomb!
            }
        }

        var roll = Random.value * (run_prob + slash_prob + throw_prob);
        // The roll lies between 0 and the total, and the <= tests give ties to the earlier option.
        if (roll <= run_prob)
            _GoToState(NINJA_STATE.AGGRO_RUN);
        else if (roll <= run_prob + slash_prob)
            _GoToState(NINJA_STATE.AGGRO_SLASH);
        else
            _GoToState(NINJA_STATE.AGGRO_THROW);
    }
    #endregion

    #region User Interface

    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
    }

    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Damage is doubled whenever the ninja is not aggroed, which covers the idle, pacing,
        // sentry and hop states.
        if (!_aggroed)
            attack_result.final_damage_transferred *= 2;

        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred);
        hp -= attack_result.final_damage_transferred;
        // Feeds the 1.5 second run bonus in _ChooseNextAttack.
        _time_since_last_attack = 0f;
        if (_holding_ninja_star)
        {
            _holding_ninja_star = false;
            PT2.sound_g.PlayUncommonSfx("p1_star_hit", new Vector3(_transform.position.x, _transform.position.y + 0.5f, 0f), 1f, 0.5f, GL.M_RandomPitch(1.3f, 0.05f), 0f);
            // The dropped star flies against the horizontal knockback with 1.5 times its vertical
            // part.
            Vector2 star_velocity = new Vector2(-attack_result.knock_back.x, 1.5f * attack_result.knock_back.y);
            PT2.item_gen.CreateCarcass(-8, _transform.position, star_velocity, true, attack_result.knock_back.x > 0f);
        }

        // Returns true only on defeat.
        if (hp <= 0)
        {
            // If the object is already back in the pool, defeat is skipped and false is returned.
            if (ObjectPool.IsARecycled(gameObject)) return false;
            // Releasing and clearing the reference ties the looping audio's lifetime to this
            // spawn; Initialize_Ninja requests a new one.
            _my_looping_audio.Release(); _my_looping_audio = null;
            PT2.save_file.OC_WriteAndDoGisCmd(
                object_code: _object_code,
                GIS_cmd: _defeated_GIS,
                optional_pos: _transform.position
            );
            PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0, false);
            PT2.p_g.GenerateCustomParticles(
                particle_type: ParticleGenerator.C_PART.COLOR_BITS_XSMALL,
                position: _transform.position,
                intensity: 5,
                deviation: Vector2.one,
                dir: DIRECTION.UP,
                color: "6dcff6",
                low_priority: false
            );
            PT2.sound_g.PlayUncommonSfx("ninja_defeat", _transform.position, 1f, 0.5f, 1f, 0f);
            PT2.item_gen.CreateCarcass(-18, _transform.position, 2.4f * attack_result.knock_back, true, attack_result.knock_back.x > 0f);
            // Loot drops only for ninjas spawned without an alert GIS.
            if (_alerted_GIS == null)
                PT2.item_gen.DropLoot(_transform.position, loot_name: "P1_NINJA");

            // Returns the object to the pool; it must be initialized again before reuse.
            gameObject.Recycle();
            return true;
        }
        else
        {
            // A surviving ninja alerts allies at once and is pushed into HURTING even while on a
            // task, which then leads to AGGRO_IDLE.
            _SendOutAlerts();
            PT2.sound_g.PlayUncommonSfx("ninja_hurt", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f), 0f);
            PT2.juicer.J_ScaleSineWobble(graphic_transform: _sprite.transform, stretch_add: 0.175f, duration: 0.3f, num_iterations: 2);
            PT2.p_g.GenerateCustomParticles(
                particle_type: ParticleGenerator.C_PART.COLOR_BITS_XSMALL,
                position: _transform.position,
                intensity: 2,
                deviation: Vector2.one,
                dir: DIRECTION.UP,
                color: "6dcff6",
                low_priority: false
            );
            // The vertical knockback is doubled; HURTING then faces against this velocity.
            _velocity = new Vector3(attack_result.knock_back.x, 2f * attack_result.knock_back.y, 0f);
            // The -0.5 start makes the hurt state last at least 1 second.
            _GoToState(NINJA_STATE.HURTING, -0.5f);
            return false;
        }
    }

    /// <summary>
    /// Hooks fired by events, each keyed by a fixed string; any string not listed throws.
    /// </summary>
    public void InformStringEvent(string message)
    {
        switch (message)
        {
            case "hold_star":
                // Facing gale as the star is readied makes _ThrowNinjaStar, which reads facing,
                // throw toward gale.
                _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
                _holding_ninja_star = true; break;
            case "prepare_throw": PT2.juicer.J_ShakeZero(target_transform: _sprite.transform, duration: 0.3f, shake_intensity: 0.25f / 8f, tween_type: LeanTweenType.linear); break;
            case "prepare_slash":
                PT2.juicer.J_ShakeAdvanced(
                    target_transform: _sprite.transform,
                    anchor_point: Vector3.zero,
                    duration: 0.3f,
                    shake_intensity: 0.0625f / 2f,
                    xy_x_y: 1,
                    slow_shake: false,
                    tween_type: LeanTweenType.linear,
                    complete_callback: null,
                    add_initial_delay: 0f,
                    time_dependent: true
                );
                break;
            case "throw":
                _holding_ninja_star = false;
                _ThrowNinjaStar();
                break;
            case "slash": _SlashSword(); break;
            case "jump_in_place":
                // Delegate equality compares target and method, so the hop starts only while the
                // step function is a sentry one.
                if (StateFn == _STATE_Sentry || StateFn == _STATE_SentryAlt)
                    _GoToState(NINJA_STATE.JUMP_IN_PLACE);
                break;
            case "fight!":
                // The exit from CUTSCENE into combat.
                _GoToState(NINJA_STATE.AGGRO_IDLE);
                break;

            default: throw new System.Exception();
        }
    }

    public void InformEvent(int event_id)
    {
        // Event 0 plays a footstep from the looping audio with pitch varied by 0.1.
        if (event_id == 0) /// "AUD_A"
            _my_looping_audio.PlayOneShot(GL.M_RandomPitch(1f, 0.1f));
        if (event_id == 911 || event_id == 912)
        {
            // Only passive ninjas without a task respond, so an already aggroed one is not sent
            // back through ALERTED by allies' alerts.
            if (!_performing_task && !_aggroed)
                _GoToState(NINJA_STATE.ALERTED);
        }
    }

    #endregion

    #region Update Methods

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed step, so both timers count
        // physics time.
        _wait_time += Time.deltaTime;
        _time_since_last_attack += Time.deltaTime;
        if (StateFn != null) StateFn();

        // Gravity comes after StateFn, so a jump velocity set by a state is applied this step;
        // after Move, vertical speed is zeroed on any floor or ceiling contact, so gravity
        // restarts from 0.
        _velocity.y += _gravity * Time.deltaTime; // Gravity
        if (_velocity.y < _terminal_vy)
            _velocity.y = _terminal_vy; // Cap gravity velocity

        // Movement
        _mover2.Move(_velocity * Time.deltaTime);

        // Obstruction
        if (_mover2.collision_info.above || _mover2.collision_info.below)
            _velocity.y = 0f;

        // Shiny
        if (_shiny)
        {
            _shiny_count++;
            // Shiny ninjas emit one lingering particle every 21 steps, within 0.5 of their
            // position.
            if (_shiny_count > 20)
            {
                _shiny_count = 0;
                PT2.p_g.GenerateCustomParticles(
                    particle_type: ParticleGenerator.C_PART.LINGERING_PARTICLE,
                    position: GL.M_GetLocationWithDevi(position: transform.position, deviation: 0.5f * Vector2.one),
                    intensity: 0,
                    deviation: Vector2.zero,
                    dir: DIRECTION.RIGHT
                );
            }
        }
    }
    #endregion
}
