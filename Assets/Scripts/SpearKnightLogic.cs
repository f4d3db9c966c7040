/*
 * Drives an enemy spear knight through a tick-driven state machine: each state is a method stored
 * in StateFn, FixedUpdate calls it once per physics tick, and then applies gravity and moves the
 * body through Mover2. _GoToState is the single entry point for changing state; it resets the
 * shared timers and counters and sets the animation, facing, velocity and next StateFn. Calm
 * states poll for the player and scan the ground ahead, and aggro states chain into one another
 * through _ChooseNextAttack's weighted roll. Animation events (InformStringEvent, InformEvent) and
 * hit callbacks (InformAttackResult, ReceiveAttackResult) feed back into the same fields, so
 * timing depends on both the state timers and the animation clips.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Acts as the hurtbox owner, the hitbox owner and the receiver of animation and alert messages, so
/// outside systems call back into this one component.
/// </summary>
public class SpearKnightLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
    /// <summary>
    /// Logical states passed to _GoToState; several map to the same StateFn, for example ALERTED
    /// and SUCCESSFUL_ATTACK both run _STATE_AggroIdle with a head start of -0.5 seconds on the
    /// timer.
    /// </summary>
    private enum KNIGHT_STATE
    {
        CUTSCENE,
        SPAWNING_IN,
        IDLE,
        PACE_FORWARD,
        JUMP_FORWARD,
        JUMP_LAND_IDLE,
        SENTRY,
        SENTRY_ALT,
        HURTING,
        ALERTED,
        SUCCESSFUL_ATTACK,

        AGGRO_IDLE,
        AGGRO_VERT_SLICE,
        AGGRO_SPEAR_THROW,
        AGGRO_CHARGE_ATK_1,
        AGGRO_CHARGE_ATK_2,
        AGGRO_CHARGE_ATK_3,
    }

    private enum RECOMMENDED_COA
    {
        MOVE_FORWARD, // That path is free, so do it
        TURN_BACK_WALL, // Being blocked
        TURN_BACK_CHASM, // About to fall into chasm
        JUMP, // Small obstacle that can be jumped over,
    }

    // Child Component References
    private Hitbox _hitbox;
    /// <summary>
    /// _hitbox is the vertical slice, _hitbox2 the charge thrust, and _hitbox3 the slice at the end
    /// of a charge, matched by child object name in Awake.
    /// </summary>
    private Hitbox _hitbox2;
    private Hitbox _hitbox3;
    private Hurtbox _hurtbox;

    // IMPORTANT
    private System.Action StateFn;
    /// <summary>
    /// Does all collision-aware movement; FixedUpdate hands it this tick's displacement and reads
    /// collision_info back for grounding.
    /// </summary>
    private Mover2 _mover2;
    private Animator _anim; // Knight specific
    private SpriteRenderer _sprite; // Knight specific
    private Transform _transform;
    /// <summary>
    /// Pooled looping audio object, fetched in Initialize_SpearKnight and released on death;
    /// footstep one-shots from animation events play through it.
    /// </summary>
    private LoopingAudioLogic _my_looping_audio;

    /// <summary>
    /// Per-second velocity owned by the states; FixedUpdate scales it by the tick time before
    /// moving.
    /// </summary>
    private Vector3 _velocity = Vector3.zero;
    /// <summary>
    /// Extra horizontal push from light hits; FixedUpdate adds it to _velocity.x and decays it by
    /// 0.9 each tick until it drops below 0.01.
    /// </summary>
    private float _momentum_x = 0f;
    private int hp;
    /// <summary>
    /// Seconds since the current state began, advanced in FixedUpdate; a state can start it
    /// negative to wait longer, e.g. -0.5 with a 0.5 threshold gives a 1 second wait.
    /// </summary>
    private float _wait_time = 0;
    /// <summary>
    /// Scratch tick counters whose meaning depends on the state; _GoToState zeroes both on every
    /// transition.
    /// </summary>
    private int _misc_counter = 0;
    private int _misc_counter2 = 0;
    /// <summary>
    /// While false, incoming damage is doubled and ally alerts (event 911/912) can trigger ALERTED.
    /// </summary>
    private bool _aggroed = false;
    /// <summary>
    /// Counts consecutive attack choices made while Gale is more than 8 units away; the 8th one
    /// drops the knight back to IDLE.
    /// </summary>
    private int _pointless_action_count = 0; // this serves to keep track of whether the spear knight has like 'lost' gale or else, and should stop chasing
    /// <summary>
    /// Set when pacing hits a wall or drop; the next PACE_FORWARD entry flips facing and clears it.
    /// </summary>
    private bool _turn_around = false;
    private string _instruction;
    private string _object_code;
    private string _defeated_GIS;
    private string _alerted_GIS;
    private float _gravity;
    private float _terminal_vy;
    /// <summary>
    /// When true, FixedUpdate emits a lingering particle every 21st tick; set from
    /// special_instruction and cleared on death.
    /// </summary>
    private bool _shiny = false;
    private int _shiny_count = 0;
    /// <summary>
    /// Cleared for good when the knight leaves SPAWNING_IN, so real-time spawns never give up the
    /// chase.
    /// </summary>
    private bool _can_lose_aggro = true;

    private bool _is_mob_type;

    private static Dictionary<string, int> el; // event list

    ////////////////////////////////

    private void Awake()
    {
        // IMPORTANT
        _transform = transform;
        // The Animator and SpriteRenderer live on a child, so the sprite can wobble and scale
        // apart from the root, whose x scale sets facing.
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _mover2 = GetComponent<Mover2>();
        // Animation Events
        GetComponentInChildren<SpriteEventScript>().client = this;

        // Child Components
        _hurtbox = GetComponentInChildren<Hurtbox>();
        // Matches hitboxes by child name; any child hitbox not named "Hitbox" or "Hitbox2" is
        // stored as _hitbox3, and if there are several, the last one found wins.
        var _hitboxes = GetComponentsInChildren<Hitbox>();
        for (int i = 0; i < _hitboxes.Length; i++)
        {
            if (_hitboxes[i].transform.name == "Hitbox")
            {
                _hitbox = _hitboxes[i];
            }
            else if (_hitboxes[i].transform.name == "Hitbox2")
            {
                _hitbox2 = _hitboxes[i];
            } else {
                _hitbox3 = _hitboxes[i];
            }
        }
    }

    /// <summary>
    /// Sets up team, physics constants and combat stats; the hitbox stats come from the shared
    /// DB.AT_map entries, and the slice entry is used by both _hitbox and _hitbox3.
    /// </summary>
    private void Start()
    {
        gameObject.tag = GL.tag_enemy_ghost;
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);

        // PHYSICS
        _gravity = -38f;
        _terminal_vy = -15f;

        // HURTBOX
        _hurtbox.defense = 2;
        _hurtbox.poise = 2f;
        _hurtbox.SetColliderSize(new Vector2(1f, 2.25f), Vector2.zero);
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;

        // HITBOX
        _hitbox.attack_stats = DB.AT_map["p1_spearknight_slash"];
        _hitbox2.attack_stats = DB.AT_map["p1_spearknight_thrust"];
        _hitbox3.attack_stats = DB.AT_map["p1_spearknight_slash"];
    }

    /// <summary>
    /// Must be called after Initialize_SpearKnight, which resets hp to 60 and _is_mob_type to
    /// false; a mob knight has half the health and drops no loot on death.
    /// </summary>
    public void MakeMobType()
    {
        hp = 30; // about 5 of basic attack
        _is_mob_type = true;
    }

    /// <summary>
    /// Resets every per-life field, because the object is pooled and reused, then picks the
    /// starting state from instruction: a null instruction means IDLE, and any unknown string
    /// throws. Returns this so the call can be chained after summoning.
    /// </summary>
    public SpearKnightLogic Initialize_SpearKnight(string object_code, string defeated_GIS, string alerted_GIS, bool face_right, string instruction, string special_instruction = null, string sort_order = null)
    {
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        _alerted_GIS = alerted_GIS;
        _instruction = instruction;
        hp = 60;
        _is_mob_type = false;
        _turn_around = false;
        // Any non-null special_instruction turns on the shiny particle trail; its content is not
        // read.
        _shiny = special_instruction != null;
        _momentum_x = 0f;
        _can_lose_aggro = true;

        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow(_transform);
        // The looping step sound is set up here but triggered by animation events through
        // PlayOneShot, so footsteps stay in sync with the walk frames.
        _my_looping_audio.SetUp(false, 0, "spearknight_step", false, 1f, 1f, 1f, 20f, true); // this is specific for the knight since the Animation has control over it

        _velocity = Vector3.zero;
        _wait_time = -1f + (0.25f * Random.value);
        // Facing is encoded only in the root's x scale (positive means right), and every direction
        // check in this class reads that sign.
        _transform.localScale = face_right ? Vector3.one : GL.flipped_x;
        _sprite.transform.localScale = Vector3.one;
        _hitbox2.Deactivate();
        _hurtbox.Activate();
        _sprite.color = Color.white;

        if (sort_order == null)
            GL.ResolveSpriteRenderOrder(_sprite, GL.M_CreateSortOrder_GameObjects40s());
        else
            GL.ResolveSpriteRenderOrder(_sprite, sort_order);

        // Each case ends in _GoToState, which overwrites the _wait_time set a few lines above.
        if (instruction != null) {
            if (instruction == "pacing")
                _GoToState(KNIGHT_STATE.IDLE);
            else if (instruction == "sentry")
                _GoToState(KNIGHT_STATE.SENTRY);
            else if (instruction == "sentry_alt")
                _GoToState(KNIGHT_STATE.SENTRY_ALT);
            else if (instruction == "real_time_spawn")
                _GoToState(KNIGHT_STATE.SPAWNING_IN);
            else if (instruction == "cutscene")
                _GoToState(KNIGHT_STATE.CUTSCENE);
            else
                throw new System.Exception("Unrecognized instruction passed to SpearKnight!! Culprit: " + instruction);
        } else {
            _GoToState(KNIGHT_STATE.IDLE);
        }

        return this;

    }

    /// <summary>
    /// Resets _wait_time and both counters before any state-specific setup, so each state's
    /// thresholds count from its own entry; new_wait_time lets a caller start the timer early or
    /// late.
    /// </summary>
    private void _GoToState(KNIGHT_STATE new_state, float new_wait_time = 0)
    {
        _wait_time = new_wait_time;
        _misc_counter = 0;
        _misc_counter2 = 0;
        // CLEANUP: Knight leaving the spawning-in state keeps his aggro and becomes fully visible
        if (StateFn == _STATE_SpawningIn) {
            _can_lose_aggro = false;
            _sprite.color = Color.white;
        }

        bool gale_is_right_of_self = PT2.gale_script.GetTransform().position.x > _transform.position.x;

        switch (new_state)
        {
            case KNIGHT_STATE.SPAWNING_IN:
                _anim.SetInteger(GL.anim, 0);
                _sprite.color = Color.clear;
                _velocity = Vector3.zero;
                StateFn = _STATE_SpawningIn;
                break;
            case KNIGHT_STATE.CUTSCENE:
                _velocity.x = 0f;
                _anim.SetInteger(GL.anim, 0);
                StateFn = null;
                break;
            case KNIGHT_STATE.IDLE:
            case KNIGHT_STATE.SENTRY:
            case KNIGHT_STATE.SENTRY_ALT:
                // All calm states clear aggro and the give-up counter, so a knight that lost Gale
                // takes double damage again and can be re-alerted.
                _aggroed = false;
                _pointless_action_count = 0;
                _velocity.x = 0f;
                _anim.SetInteger(GL.anim, 0);
                if (new_state == KNIGHT_STATE.IDLE)
                    StateFn = _STATE_Idle;
                else if (new_state == KNIGHT_STATE.SENTRY)
                    StateFn = _STATE_Sentry;
                else
                    StateFn = _STATE_SentryAlt;
                break;
            case KNIGHT_STATE.PACE_FORWARD:
                // Turning happens on the way into pacing, so after a wall or drop the knight idles
                // facing the hazard and only then walks away.
                if (_turn_around) { // Happens only when this enemy is turning around, none of its first instances should be turned around
                    _transform.localScale = _transform.localScale.x > 0 ? GL.flipped_x : Vector3.one;
                }
                _turn_around = false; // Turn around allows Spear Knight to start out facing the opposite direction
                // Walk speed is 2.5 units per second in the facing direction.
                _velocity.x = _transform.localScale.x > 0 ? 2.5f : -2.5f;
                _anim.SetInteger(GL.anim, 1);
                // Random.Range with ints excludes 7, so the start is 0 to 6; this staggers when
                // the first 6-tick environment check lands in _STATE_Pace.
                _misc_counter = Random.Range(0, 7);
                StateFn = _STATE_Pace;
                break;
            case KNIGHT_STATE.JUMP_FORWARD:
                // Horizontal speed starts at zero; the actual leap velocity comes from the
                // "pace_jump" animation event.
                _velocity.x = 0f;
                _anim.SetInteger(GL.anim, 2);
                StateFn = _STATE_JumpForward;
                break;
            case KNIGHT_STATE.JUMP_LAND_IDLE:
                // Enters IDLE for its state setup, then overrides the animation with the landing
                // clip (4) and plays a landing step.
                _GoToState(KNIGHT_STATE.IDLE);
                _my_looping_audio.PlayOneShot(0.9f);
                _anim.SetInteger(GL.anim, 4);
                break;
            case KNIGHT_STATE.AGGRO_SPEAR_THROW:
                _aggroed = true;
                _velocity.x = 0;
                _anim.SetInteger(GL.anim, 6);
                // Faces Gale at wind-up; _ThrowSpear later aims from whatever facing the knight
                // has when the animation event fires.
                _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
                PT2.sound_g.PlayUncommonSfx("spearknight_grunt", _transform.position, 1f, 0.4f, 0.95f, 0f);
                StateFn = _STATE_SpearThrowing;
                break;
            case KNIGHT_STATE.AGGRO_VERT_SLICE:
                _aggroed = true;
                _velocity.x = 0;
                _anim.SetInteger(GL.anim, 5);
                _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
                PT2.sound_g.PlayUncommonSfx("raise_weapon", _transform.position, 1f, 0.4f, 1f, 0f);
                StateFn = _STATE_VertSlicing;
                break;
            case KNIGHT_STATE.HURTING:
                _anim.SetInteger(GL.anim, -1);
                // Faces against the knockback direction: pushed right means looking left.
                _transform.localScale = _velocity.x > 0 ? GL.flipped_x : Vector3.one; // if we are on knockback moving right, he faces left and vice versa + idle.
                StateFn = _STATE_Hurt;
                break;
            case KNIGHT_STATE.ALERTED:
                if (_alerted_GIS != null)
                    PT2.GIS_ProcessInstructions(_alerted_GIS, _transform.position);
                _aggroed = true;
                // Ally alerts go out one second later through a tween tied to level-load clearing,
                // not right away.
                LeanTween.delayedCall(PT2.OBJ_CLR_ON_LVL_LOAD, 1f, _SendOutAlerts);
                PT2.item_gen.DisplaySymbol(_transform.position + Vector3.up, DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);
                _anim.SetInteger(GL.anim, 0);
                _velocity.x = 0;
                // A small upward hop (5 units per second) for the alert reaction; gravity in
                // FixedUpdate brings him down.
                _velocity.y = 5;
                PT2.sound_g.PlayCommonSfx(SoundGod.COMMON_SFX.alert_exclam, _transform.position, 1f, 0.5f, 1f, 0f);
                StateFn = _STATE_AggroIdle;
                // With the 0.5 second threshold in _STATE_AggroIdle, the knight waits 1 second
                // after the alert before choosing an attack.
                _wait_time = -0.5f;
                break;
            case KNIGHT_STATE.AGGRO_IDLE:
                _aggroed = true;
                _velocity.x = 0;
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_AggroIdle;
                break;
            case KNIGHT_STATE.AGGRO_CHARGE_ATK_1:
                _aggroed = true;
                _velocity.x = 0;
                _anim.SetInteger(GL.anim, 7);
                // Faces Gale during the wind-up; the charge in ATK_2 keeps this facing no matter
                // where Gale moves.
                _transform.localScale = _ShouldChaseByGoingRight() ? Vector3.one : GL.flipped_x;
                PT2.sound_g.PlayUncommonSfx("spearknight_charge", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f), 0f);
                StateFn = _STATE_AggroCharge1;
                break;
            case KNIGHT_STATE.AGGRO_CHARGE_ATK_2:
                _aggroed = true;
                // Charge speed is 13 units per second along the wind-up facing.
                _velocity.x = _transform.localScale.x > 0 ? 13f : -13f;
                _anim.SetInteger(GL.anim, 8);
                if (_transform.localScale.x > 0) {
                    // The thrust's knockback angle is set per facing (225-90 = 135 when facing
                    // right, 45 when facing left) on the shared attack_stats entry, and a dust
                    // cloud spawns behind the knight.
                    _hitbox2.attack_stats.knock_back_angle = 225-90;
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1f, _transform.position.y - 0.625f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT);
                } else {
                    _hitbox2.attack_stats.knock_back_angle = 45f;
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1f, _transform.position.y - 0.625f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT);
                }
                _hitbox2.Activate(10f);
                StateFn = _STATE_AggroCharge2;
                break;
            case KNIGHT_STATE.AGGRO_CHARGE_ATK_3:
                _aggroed = true;
                PT2.sound_g.PlayUncommonSfx("spearknight_charge2", _transform.position, 1f, 0.3f, 1f, 0f);
                _anim.SetInteger(GL.anim, 9);
                PT2.sound_g.PlayCommonSfx(SoundGod.COMMON_SFX.fainting_or_slide, _transform.position, 1f, 0.35f, 0.8f);
                StateFn = _STATE_AggroCharge3;
                break;
            case KNIGHT_STATE.SUCCESSFUL_ATTACK:
                _aggroed = true;
                // Jumps straight to aggro idle with the same -0.5 head start as ALERTED, cutting
                // the rest of the slice's 1.375 second lock.
                StateFn = _STATE_AggroIdle;
                _wait_time = -0.5f;
                break;
        }
    }

    /// <summary>
    /// Stands still and checks the facing direction every 8th tick; it never turns or paces on its
    /// own.
    /// </summary>
    private void _STATE_Sentry()
    {
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
        }

        _misc_counter++;
        if (_misc_counter % 8 == 0)
        {
            _misc_counter = 0;
            if (_SpotPlayer())
            {
                _GoToState(KNIGHT_STATE.ALERTED);
            }
        }
    }

    /// <summary>
    /// Like Sentry, but it turns around on a timer. The counter is not reset after each sight
    /// check, so it keeps rising; the wobble fires once on the 160th tick, and after 4 seconds the
    /// knight flips and re-enters the state, which zeroes the counter and timer.
    /// </summary>
    private void _STATE_SentryAlt()
    {
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
        }

        _misc_counter++;
        if (_misc_counter % 8 == 0)
        {
            if (_SpotPlayer())
            {
                _GoToState(KNIGHT_STATE.ALERTED);
            }
        }

        if (_misc_counter == 20*8)
        {
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.4f, 0.1f, 2);
        }

        if (_wait_time > 4f)
        {
            _transform.localScale = _transform.localScale.x > 0 ? GL.flipped_x : Vector3.one; // FACE REVERSED
            _GoToState(KNIGHT_STATE.SENTRY_ALT);
        }

    }

    /// <summary>
    /// Fades in by setting alpha to twice the elapsed time: 0 at entry, 0.5 at 0.25 seconds, full
    /// at 0.5 seconds, when he goes straight into an attack choice.
    /// </summary>
    private void _STATE_SpawningIn()
    {
        _sprite.color = new Color(1f, 1f, 1f, 2f * _wait_time);

        if (_wait_time > 0.5f)
        {
            _sprite.color = Color.white;
            _ChooseNextAttack();

        }
    }

    /// <summary>
    /// Spot checks run every 10th tick (the counter must exceed 9); if nothing is seen for 2
    /// seconds, the knight starts pacing.
    /// </summary>
    private void _STATE_Idle()
    {
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
        }

        // _GoToState zeroes _misc_counter, so after a transition the first sight check happens 10
        // ticks in.
        _misc_counter++;
        if (_misc_counter > 9)
        {
            _misc_counter = 0;
            if (_SpotPlayer())
            {
                _GoToState(KNIGHT_STATE.ALERTED);
            }
        }

        if (_wait_time > 2f)
        {
            _GoToState(KNIGHT_STATE.PACE_FORWARD);
        }
    }

    /// <summary>
    /// All checks run only every 6th tick; the ticks in between just keep the velocity set on
    /// entry.
    /// </summary>
    private void _STATE_Pace()
    {
        _misc_counter++;

        if (_misc_counter < 6)
            return;

        _misc_counter = 0;

        // If spotted the player, immediately pursue them
        if (_SpotPlayer())
        {

            _GoToState(KNIGHT_STATE.ALERTED);
            return;
        }

        RECOMMENDED_COA choice = _ScanEnvironment(_transform.localScale.x > 0);

        // Easy paths / No obstacle / Default
        if (choice == RECOMMENDED_COA.MOVE_FORWARD)
        {
            // The pace timer is not reset by a clear path, so a walk lasts a bit over 2 seconds,
            // rounded up to the next 6-tick check, before idling again.
            if (_wait_time > 2f)
                _GoToState(KNIGHT_STATE.IDLE); // The knight will stop moving sometimes
        }

        // Found drop / Found blocking obstacle
        else if (choice == RECOMMENDED_COA.TURN_BACK_CHASM || choice == RECOMMENDED_COA.TURN_BACK_WALL)
        {
            _GoToState(KNIGHT_STATE.IDLE);
            // Set after the IDLE transition; _GoToState does not touch this flag for IDLE, so the
            // flip happens when the idle timer later enters PACE_FORWARD.
            _turn_around = true;
        }

        // Small obstacle in the way
        else if (choice == RECOMMENDED_COA.JUMP)
        {
            _GoToState(KNIGHT_STATE.JUMP_FORWARD);
            return;
        }
    }

    private void _STATE_JumpForward()
    {
        // Slow the Spear Knight down while he is jumping
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
        }

        // _misc_counter marks that the fall clip was switched; switching only once, when vertical
        // velocity first goes negative, keeps the animator from restarting the clip every tick.
        if (_misc_counter == 0 && _velocity.y < 0)
        {
            _misc_counter = 1;
            _anim.SetInteger(GL.anim, 3);
        }

        // The 0.5 second minimum stops the landing check from firing on the takeoff tick, while
        // the knight is still touching the ground.
        if (_wait_time > 0.5f && _mover2.collision_info.below)
        {
            _GoToState(KNIGHT_STATE.JUMP_LAND_IDLE);
        }
    }

    /// <summary>
    /// Entered with _wait_time set to -0.5 by ReceiveAttackResult, so recovery needs about 0.6
    /// seconds and a grounded tick, and always ends in aggro.
    /// </summary>
    private void _STATE_Hurt()
    {
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
        }

        if (_wait_time > 0.1f && _mover2.collision_info.below)
        {
            _GoToState(KNIGHT_STATE.AGGRO_IDLE);
        }
    }

    private void _STATE_AggroIdle()
    {
        // Slow the Knight down while he is idling
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
        }

        // Half a second of idling (longer when the timer starts negative) before the next weighted
        // attack roll.
        if (_wait_time > 0.5f)
        {
            _ChooseNextAttack();
        }
    }

    private void _STATE_AggroCharge3()
    {
        // Slow the Knight down while he is preparing
        if (_mover2.collision_info.below)
        {
            // Gentler friction than elsewhere (0.92), so the charge slides to a stop; below 0.1
            // units per second the velocity snaps to zero.
            _velocity.x *= 0.92f;
        }
        if (Mathf.Abs(_velocity.x) < 0.1f) {
            _velocity.x = 0f;
        }

        if (_wait_time > 0.8f)
        {
            _GoToState(KNIGHT_STATE.AGGRO_IDLE);
        }
    }

    private void _STATE_VertSlicing() {
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
        }

        if (_wait_time > 1.375f) {
            _GoToState(KNIGHT_STATE.AGGRO_IDLE);
        }
    }

    private void _STATE_SpearThrowing() {
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
        }

        if (_wait_time > 2f) {
            _GoToState(KNIGHT_STATE.AGGRO_IDLE);
        }
    }

    private void _STATE_AggroCharge1()
    {
        // The wind-up lasts 0.857 seconds before the dash starts.
        if (_wait_time > 0.857f) {
            _GoToState(KNIGHT_STATE.AGGRO_CHARGE_ATK_2);
        }
    }

    private void _STATE_AggroCharge2()
    {
        // Runs a 4-tick cycle: tick 1 scans ahead, tick 2 checks whether Gale is behind, tick 3
        // tests the 2 second timeout, and tick 4 probes the spear tip against ground and resets
        // the cycle.
        _misc_counter++;
        if (_misc_counter == 1) {
            var cAdvice = _ScanEnvironment(_transform.localScale.x > 0);

            // Over a low obstacle the grounded knight hops with 12 units per second up and keeps
            // charging; a wall ends the charge, but a drop or an open path does not.
            if (cAdvice == RECOMMENDED_COA.JUMP) {
                if (_mover2.collision_info.below) {
                    _velocity.y = 12f;
                    PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2);
                }
            } else if (cAdvice == RECOMMENDED_COA.TURN_BACK_WALL ) {
                if (_mover2.collision_info.below) {
                    _GoToState(KNIGHT_STATE.AGGRO_CHARGE_ATK_3);
                }
            }
        } else if (_misc_counter == 2) {
            // If gale is behind him, the charge winds down sooner
            float gale_x = PT2.gale_script.GetTransform().position.x;
            if (_transform.localScale.x > 0) {
                if (gale_x < _transform.position.x) {
                    // Each cycle with Gale behind adds 0.2 seconds to the timer, so the 2 second
                    // limit arrives sooner; with Gale behind the whole time, the timer gains an
                    // extra 0.2 every 4 ticks.
                    _wait_time += 0.2f;
                }
            } else {
                if (gale_x > _transform.position.x) {
                    _wait_time += 0.2f;
                }
            }
        } else if (_misc_counter == 3) {
            if (_wait_time > 2f) {
                _GoToState(KNIGHT_STATE.AGGRO_CHARGE_ATK_3);
            }
        } else {
            // _misc_counter2 is only zeroed on state entry, so the clang and sparks play at most
            // once per charge.
            if (_misc_counter2 == 0) {
                if (Physics2D.OverlapPoint(_hitbox2.transform.position, GL.mask_GROUND)) {
                    PT2.sound_g.PlayUncommonSfx("weapon_clang", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0f);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _hitbox2.transform.position, 1, Vector2.zero, DIRECTION.UP, GL.orange_color, false);
                    _misc_counter2 = 1;
                }
            }
            _misc_counter = 0;
        }
    }

    /// <summary>
    /// Probes four points one look-ahead distance in front of the knight: body height (+0.5), shin
    /// height (-0.75), just below the feet (-1.375) and deeper (-2.75). The checks run in order:
    /// free path, wall, jumpable step, then drop. If only the high probe is blocked and there is
    /// ground ahead, no rule matches and the result falls through to MOVE_FORWARD.
    /// </summary>
    private RECOMMENDED_COA _ScanEnvironment(bool look_right, float look_ahead_x = 1f)
    {
        Vector2 ground_obs;
        Vector2 ground_liftable_obs;
        Vector2 under_eye;
        Vector2 under_ahead;
        if (look_right)
        {
            ground_obs = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y + 0.5f);
            ground_liftable_obs = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 0.75f);
            under_eye = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 1.375f);
            under_ahead = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 2.75f);
        }
        else
        {
            ground_obs = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y + 0.5f);
            ground_liftable_obs = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 0.75f);
            under_eye = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 1.375f);
            under_ahead = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 2.75f);
        }

        // Obstacle AHEAD check - things that will impede the knight and make him turn around
        // Note that an obstacle can be a liftable blocking the way too
        bool impede_lifted = Physics2D.OverlapPoint(ground_obs, GL.mask_GROUND_LIFTABLE);
        // Despite the names, impede_lifted is the high probe and impede_free the low one, both
        // tested against ground and liftables.
        bool impede_free = Physics2D.OverlapPoint(ground_liftable_obs, GL.mask_GROUND_LIFTABLE);
        bool down_eye = Physics2D.OverlapPoint(under_eye, GL.mask_GROUND);
        bool down_ahead = Physics2D.OverlapPoint(under_ahead, GL.mask_GROUND);

        // Path is free
        if (!impede_lifted && !impede_free && down_eye)
        {
            return RECOMMENDED_COA.MOVE_FORWARD;
        }

        // Found a wall
        if (impede_lifted && impede_free)
        {
            return RECOMMENDED_COA.TURN_BACK_WALL;
        }

        // Found an obstacle, so just jump over it
        if (!impede_lifted && impede_free)
        {
            // Blocked low but clear high means an obstacle short enough to jump, such as a
            // liftable box on the floor.
            return RECOMMENDED_COA.JUMP;
        }

        // Found a drop
        if (!down_ahead && !down_eye)
        {
            // Check if there is an OWP there
            if (Physics2D.Linecast(ground_liftable_obs, under_eye, GL.mask_OWP))
            {
                // There's an OWP so just keep going
                return RECOMMENDED_COA.MOVE_FORWARD;
            }
            else
            {
                return RECOMMENDED_COA.TURN_BACK_CHASM;
            }
        }

        // Ground only at the deeper probe (a shallow step down), or a high-only block with ground
        // ahead, is treated as walkable.
        return RECOMMENDED_COA.MOVE_FORWARD;
    }

    /// <summary>
    /// Spawns the javelin one unit ahead and 0.75 up, and aims it no more than 15 degrees off the
    /// facing horizontal: facing right with Gale 40 degrees above gives 15 degrees, and with Gale
    /// 10 degrees below gives -10.
    /// </summary>
    private void _ThrowSpear() {
        bool facing_right = _transform.localScale.x > 0;

        ProjectileLogic projo = PT2.item_gen.SummonProjectile(
            new Vector3(_transform.position.x + (facing_right ? 1f : -1f), _transform.position.y + 0.75f, 0)
        );

        projo.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_KNIGHT_JAVELIN);

        PT2.sound_g.PlayUncommonSfx("spearknight_throw", _transform.position, 1f, 0.4f, 1f, 0f);

        float base_angle = facing_right ? 0f : 180f;

        float target_angle = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _transform.position);

        base_angle = Mathf.MoveTowardsAngle(base_angle, target_angle, 15f);

        // The clamped angle is turned into the projectile's velocity with a magnitude argument of
        // 15.
        Vector2 real_velocity = GL.M_AngleToVector2(base_angle, 15f);

        // The argument after the velocity is 20 or 160 depending on whether the spear flies right
        // or left.
        projo.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, real_velocity, real_velocity.x > 0 ? 20f : 160f, base_angle, 0f, true, 0f, 0f);
    }

    private void _SendOutAlerts() {
        // Other enemies in a 20 by 20 area receive event 911, which this class's InformEvent
        // handles by entering ALERTED if they are alive and not aggroed.
        GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(20f, 20f));
    }

    /// <summary>
    /// Looks for the player in a sight box view_distance long and 2 high on the facing side (or the
    /// other side if reversed), then by default requires that no ground or liftable blocks a line
    /// from one unit above the knight's center to the player's position.
    /// </summary>
    private bool _SpotPlayer(float view_distance = 12f, bool reverse_direction = false, bool require_line_of_sight = true)
    {
        bool facing_right = _transform.localScale.x > 0;
        if (reverse_direction)
        {
            facing_right = !facing_right;
        }
        Collider2D player_collider = GL.E_SightBox(_transform.position, new Vector2(view_distance, 2f * 1f), facing_right ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER);
        if (player_collider != null)
        {
            // No line of sight required
            if (!require_line_of_sight)
            {
                return true;
            }
            // Check line of sight
            if (Physics2D.Linecast((Vector2)_transform.position + Vector2.up, player_collider.transform.position, GL.mask_GROUND_LIFTABLE))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        else
        {
            return false;
        }
    }
    private bool _ShouldChaseByGoingRight()
    {
        return PT2.gale_script.GetTransform().position.x > _transform.position.x;
    }

    /// <summary>
    /// Weighted random pick among three attacks. Each starts at weight 10 and gains weight from
    /// distance, height difference and nearby bombs. Example: Gale 10 units away on the same level
    /// with no bombs gives slice 10, throw 40, charge 55; a roll in [0,105] of 10 or less slices,
    /// up to 65 charges, and above that throws.
    /// </summary>
    private void _ChooseNextAttack()
    {
        // Set up basic chances
        float vert_slice_chance = 10;
        float spear_throw_chance = 10;
        float charge_chance = 10;

        Vector3 gale_pos = PT2.gale_script.GetTransform().position;
        float gale_to_eug = Vector2.Distance(gale_pos, _transform.position);

        // Handle aggro losing here
        if (_can_lose_aggro && gale_to_eug > 8f) {
            _pointless_action_count++;
            if (_pointless_action_count > 7) {
                _GoToState(KNIGHT_STATE.IDLE);
                return;
            }
        } else {
            _pointless_action_count = 0;
        }

        // Logic to change probabilities based on how close Gale is
        if (gale_to_eug < 3.5f) { // Gale is close
            vert_slice_chance += 30;
        } else if (gale_to_eug > 8.5f) { //Gale is far
            charge_chance += 45;
            spear_throw_chance += 30;
        }

        // A height gap over 4 units favors the throw, the only attack that can aim up or down.
        if (Mathf.Abs(gale_pos.y - _transform.position.y) > 4f) {
            spear_throw_chance += 30;
        }

        // If there are any bombs nearby, charge more often
        var bombs = Physics2D.OverlapAreaAll(
            new Vector2(_transform.position.x - 3f, _transform.position.y + 2f),
            new Vector2(_transform.position.x + 3f, _transform.position.y - 2f),
            GL.mask_LIFTABLE
        );
        for (int i = 0; i < bombs.Length; i++) {
            // Any collider on the liftable mask in a 6 by 4 area around the knight must have a
            // BoxLogic here; the first Gale bomb found adds 40 to the charge weight, once at most.
            if (bombs[i].GetComponent<BoxLogic>()._what == BoxLogic.WHAT.P1_GALE_BOMB) {
                charge_chance += 40;
                break;
            }
        }

        float roll = Random.value * (vert_slice_chance + spear_throw_chance + charge_chance);
        if (roll <= vert_slice_chance) {
            _GoToState(KNIGHT_STATE.AGGRO_VERT_SLICE);
        } else if (roll <= vert_slice_chance + charge_chance) {
            _GoToState(KNIGHT_STATE.AGGRO_CHARGE_ATK_1);
        } else {
            _GoToState(KNIGHT_STATE.AGGRO_SPEAR_THROW);
        }
    }

    // Informs the enemy what their last attack did
    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Reacts only to hits that landed on a hurtbox belonging to Gale; hits on other hurtboxes
        // or layers are ignored.
        if (attack_result.collided_layer_mask != GL.mask_HURTBOX)
        { return; }
        if (attack_result.damaged_party != PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.HURTBOX_GAME_OBJ).GetComponent<Hurtbox>())
        { return; }
        
        // Only the vertical slice has an early exit on a hit; charges and throws keep their full
        // timing.
        if (StateFn == _STATE_VertSlicing) {
            _GoToState(KNIGHT_STATE.SUCCESSFUL_ATTACK);
        }


    }

    // Causes an enemy to receive damage to its hurtbox
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Double damage if not aggroed
        if (!_aggroed) {
            attack_result.final_damage_transferred *= 2;
        }

        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred);

        hp -= attack_result.final_damage_transferred;

        // Returning true means you are carcassified if you are an enemy
        if (hp <= 0)
        {
            // Returns false without any death processing when the pooled object is already
            // recycled.
            if (ObjectPool.IsARecycled(base.gameObject))
            { return false; }
            // Write to the save file that gale defeated me
            _shiny = false;
            _hitbox2.Deactivate();
            // Records the defeat under _object_code and runs the _defeated_GIS instructions at the
            // knight's position.
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);

            // Feedback for killing the enemy with hp damage:
            PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0, false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.one, DIRECTION.UP, "6dcff6");
            PT2.sound_g.PlayUncommonSfx("spearknight_defeat", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f), 0f);

            // drop loot
            if (!_is_mob_type)
                PT2.item_gen.DropLoot(_transform.position, "P1_SPEARKNIGHT");

            // Leave a carcass behind
            PT2.item_gen.CreateCarcass(-30, _transform.position, attack_result.knock_back, true, attack_result.knock_back.x > 0);

            // The audio object goes back to its pool and StateFn is cleared before the knight is
            // recycled, so nothing runs on the pooled object until the next
            // Initialize_SpearKnight.
            _my_looping_audio.Release();
            _my_looping_audio = null;
            StateFn = null;
            this.gameObject.Recycle();

            return true;
        } else
        {
            // A surviving knight alerts nearby allies right away, unlike ALERTED, which waits one
            // second.
            _SendOutAlerts();
        }

        Vector3 knock_back_velocity = attack_result.knock_back;

        // Knockback of magnitude 7 or more, for example (5,5) at about 7.07, staggers the knight
        // with doubled vertical launch and cancels the charge hitbox; weaker hits only push him
        // through _momentum_x and do not interrupt the current state.
        if (knock_back_velocity.magnitude >= 7f)
        {
            _hitbox2.Deactivate();
            PT2.sound_g.PlayUncommonSfx("spearknight_hurt", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f), 0.25f);
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.3f, 2);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.one, DIRECTION.UP, "6dcff6");
            _velocity = new Vector3(knock_back_velocity.x, knock_back_velocity.y * 2f, 0);
            _GoToState(KNIGHT_STATE.HURTING);
            // Set after _GoToState, which would otherwise reset the timer to 0; this lengthens the
            // stagger by half a second.
            _wait_time = -0.5f;
        }
        else
        {
            _momentum_x = knock_back_velocity.x;
            _velocity.y = knock_back_velocity.y;
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.15f, 2);
        }

        return false; // Don't carcassify
    }

    /// <summary>
    /// Handles named events sent from the animation clips through SpriteEventScript; any name not
    /// listed throws, so clip event names must match these cases exactly.
    /// </summary>
    public void InformStringEvent(string message)
    {
        switch (message)
        {
            case "play_idle":
                _anim.SetInteger(GL.anim, 0);
                break;
            case "pace_jump":
                _my_looping_audio.PlayOneShot(1.2f);
                // Applies the pacing leap: 5 units per second forward and 13 up, used while in
                // _STATE_JumpForward.
                _velocity = new Vector3(_transform.localScale.x > 0 ? 5f : -5f, 13f, 0);
                break;
            case "body_wobble":
                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.1f, 1);
                break;
            case "face_player":
                _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
                break;
            case "throw_ready":
                _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
                PT2.juicer.J_ShakeZero(_sprite.transform, 0.35f, 0.03125f);
                break;
            case "vert_slice_atk":
                PT2.sound_g.PlayUncommonSfx("spearknight_slice", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.05f), 0f);

                // The slice knocks up and forward: 30 degrees when facing right, 150 when facing
                // left; the hitbox is activated with 0.1.
                _hitbox.attack_stats.knock_back_angle = _transform.localScale.x > 0 ? 60f - 30f : 120f+30f;
                _hitbox.Activate(0.1f);

                // A spear tip inside ground adds a clang and sparks; the hit itself is still
                // activated.
                if (Physics2D.OverlapPoint(_hitbox.transform.position, GL.mask_GROUND)) {
                    PT2.sound_g.PlayUncommonSfx("weapon_clang", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0f);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _hitbox.transform.position, 1, Vector2.zero, DIRECTION.UP, GL.orange_color, false);
                }

                // A gust of wind pushes away from the knight's feet
                Hitbox.AttackStat new_water_stats = DB.AT_map["p1_viking_wind"];
                if (_transform.localScale.x > 0) {
                    new_water_stats.knock_back_angle = 150f;
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.5f, _transform.position.y - 0.625f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.5f, _transform.position.y - 0.625f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT);
                } else {
                    new_water_stats.knock_back_angle = 30f;
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.5f, _transform.position.y - 0.625f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.5f, _transform.position.y - 0.625f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT);
                }
                PT2.item_gen.BorrowHitbox(0.1f, true, new Vector3(_transform.position.x, _transform.position.y - 0.5f, 0), new Vector2(2f, 1f), new_water_stats);

                break;
            case "charge_slice":
                // Ends the charge's thrust hitbox and replaces it with the finishing slice from
                // _hitbox3, at the same facing-based angles as the vertical slice.
                _hitbox2.Deactivate();
                _hitbox3.attack_stats.knock_back_angle = _transform.localScale.x > 0 ? 60f- 30f : 120f + 30f;
                _hitbox3.Activate(0.1f);
                if (Physics2D.OverlapPoint(_hitbox3.transform.position, GL.mask_GROUND)) {
                    PT2.sound_g.PlayUncommonSfx("weapon_clang", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0f);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _hitbox.transform.position, 1, Vector2.zero, DIRECTION.UP, GL.orange_color, false);
                }
                if (_transform.localScale.x > 0) {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 3, _transform.position.y - 0.625f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 2, _transform.position.y - 0.625f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT);
                } else {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 3, _transform.position.y - 0.625f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 2, _transform.position.y - 0.625f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT);
                }
                break;
            case "spear_throw":
                _ThrowSpear();
                break;
            case "charge_start":
                // A slow creep of 4 units per second during the charge wind-up clip; ATK_2 later
                // replaces it with the full 13.
                _velocity.x = _transform.localScale.x > 0 ? 4 : -4;
                break;
            case "charge_if_idle":
                // Only calm knights respond, so a knight already fighting is not restarted into a
                // charge.
                if (StateFn == _STATE_Idle || StateFn == _STATE_Sentry || StateFn == _STATE_SentryAlt) {
                    _GoToState(KNIGHT_STATE.AGGRO_CHARGE_ATK_1);
                }
                break;
            case "fight!":
                _GoToState(KNIGHT_STATE.AGGRO_IDLE);
                break;
            default:
                throw new System.Exception("Unrecognized animation event requested for SpearKnight. Culprit: " + message);
        }
    }

    /// <summary>
    /// Event ids 0 and 1 are footsteps from animation (1 also kicks up dust); 911 and 912 are ally
    /// alerts, which are ignored by dead or already aggroed knights.
    /// </summary>
    public void InformEvent(int event_id)
    {
        if (event_id == 0) {
            _my_looping_audio.PlayOneShot(GL.M_RandomPitch(1f, 0.1f));
        }
        else if (event_id == 1)
        {
            _my_looping_audio.PlayOneShot(GL.M_RandomPitch(1f, 0.1f));
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.625f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT);
        }

        if (event_id == 911 || event_id == 912) {
            if (hp > 0 && !_aggroed) {
                _GoToState(KNIGHT_STATE.ALERTED);
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Entering an AIZone marked "off_map" returns the knight to the pool at once, with no
        // death processing or save write.
        if (other.gameObject.layer == GL.num_layer_AIZone)
        {
            string zone_message = other.GetComponent<AIZone>().message;
            if (zone_message == "off_map")
            {
                this.gameObject.Recycle();
            }
        }
    }

    /// <summary>
    /// Each tick advances the state timer, runs the state, then applies gravity and movement, so
    /// the state logic always sees the previous tick's collision info.
    /// </summary>
    private void FixedUpdate()
    {
        _wait_time += Time.deltaTime;
        if (StateFn != null)
        {
            StateFn();
        }

        // Gravity
        _velocity.y += _gravity * Time.deltaTime;
        if (_velocity.y < _terminal_vy)
        {
            _velocity.y = _terminal_vy;
        }

        // With leftover knockback momentum, that push is added to the state's horizontal speed,
        // then decays by 0.9 per tick; a push of 6 drops below 0.01 and is zeroed after 61 ticks.
        if (_momentum_x != 0f)
        {
            _mover2.Move(new Vector3(Time.deltaTime * (_velocity.x + _momentum_x), Time.deltaTime * _velocity.y, 0));
            _momentum_x *= 0.9f;
            if (Mathf.Abs(_momentum_x) < 0.01f)
            {
                _momentum_x = 0f;
            }
        }
        else
        {
            _mover2.Move(_velocity * Time.deltaTime);
        }

        // Touching a ceiling or floor cancels vertical speed, so gravity does not build up while
        // the knight stands on ground.
        if (_mover2.collision_info.above || _mover2.collision_info.below)
        {
            _velocity.y = 0f;
        }

        if (_shiny)
        {
            _shiny_count++;
            // The counter runs 1 to 21 and resets on the 21st tick, so a particle spawns within
            // half a unit of the knight every 21 physics ticks.
            if (_shiny_count > 20)
            {
                _shiny_count = 0;
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetLocationWithDevi(_transform.position, 0.5f * Vector2.one), 0, Vector2.zero, DIRECTION.RIGHT, null, false);
            }
        }
    }
}
