/*
 * Drives a ground enemy through a state machine in which each state is a method stored in StateFn
 * and run once per physics tick, with _GoToState as the single place where a state's velocity,
 * animation and timers are set. FixedUpdate advances the timers, runs the current state, then
 * applies gravity and moves the body through Mover2. Calm states scan for the player at fixed tick
 * intervals and switch to ALERTED on a sighting. After that, every aggressive state ends back in
 * AGGRO_IDLE, where _ChooseNextAttack uses weighted random choice to pick running, shoving or
 * shooting. Damage arrives through ReceiveAttackResult, and animation or ally events arrive
 * through the Inform methods.
 */
using UnityEngine;

public class BowKnightLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
    // Components!
    BoxCollider2D _platbox; Hitbox _hitbox; Hurtbox _hurtbox;
    /// <summary>
    /// The current state's per-tick method. _GoToState and ReceiveAttackResult also compare it by
    /// delegate equality to find out which state is active.
    /// </summary>
    System.Action StateFn;
    Mover2 _mover2;
    Animator _anim; SpriteRenderer _sprite; Transform _transform;
    LoopingAudioLogic _my_looping_audio;

    // Physics...
    Vector3 _velocity;
    /// <summary>
    /// Only read when an ally alert arrives; while true, that alert is ignored.
    /// </summary>
    bool _performing_task;
    int hp;
    /// <summary>
    /// Seconds spent in the current state. _GoToState resets it, and some callers then set it
    /// negative to make the next timed exit come later.
    /// </summary>
    float _wait_time;
    /// <summary>
    /// Starts at 100 so the first attack choice does not count as coming right after a hit, which
    /// would add the 1.25-second bias in _ChooseNextAttack.
    /// </summary>
    float _time_since_last_attack;

    // The behavior..
    int _misc_counter;
    /// <summary>
    /// _pointless_action_count counts consecutive attack choices made while the player is far off
    /// vertically; past 6, the knight drops aggro.
    /// </summary>
    bool _aggroed; int _pointless_action_count;
    bool _turn_around; bool _is_sniper; bool _bolts_loaded;
    /// <summary>
    /// Aim direction for the crossbow volley, recalculated from the player's position while aiming
    /// and stepped by 4 per bolt while firing.
    /// </summary>
    float _aim_angle;
    /// <summary>
    /// Handle of the aiming sound, kept so a hit during the aim can stop it early.
    /// </summary>
    int _aim_sfx_index;

    /// <summary>
    /// Passed to the save file together with _defeated_GIS when the knight is defeated.
    /// </summary>
    string _object_code;
    string _defeated_GIS;
    /// <summary>
    /// Processed once at the knight's position each time it enters ALERTED, if set.
    /// </summary>
    string _alerted_GIS;

    /// <summary>
    /// Both are set in Start. Gravity is added every tick, and the fall speed is clamped to
    /// _terminal_vy; from rest, the clamp is reached after about 15/38 ≈ 0.39 s of falling.
    /// </summary>
    float _gravity;
    float _terminal_vy;

    bool _shiny;
    int _shiny_count;
    /// <summary>
    /// Cleared only for knights that spawn in during play, so those knights never fall back to IDLE
    /// when the player moves away vertically.
    /// </summary>
    bool _can_lose_aggro;
    /// <summary>
    /// Mob-type knights have 20 hp and drop no loot when defeated.
    /// </summary>
    bool _is_mob_type;
    /// <summary>
    /// Toggled after each volley so that consecutive volleys alternate which two of the three bolt
    /// angles are fired.
    /// </summary>
    bool _skip_first_bolt;

    /// <summary>
    /// Caches components. The Animator and SpriteRenderer are taken from the same child object.
    /// </summary>
    void Awake ()
    {
        _velocity = Vector3.zero;
        _transform = transform;
        _platbox = GetComponent<BoxCollider2D> ();   // 0.6875f
        _anim = GetComponentInChildren<Animator> ();
        _sprite = _anim.GetComponent<SpriteRenderer> ();
        _mover2 = GetComponent<Mover2>();
        // Makes this component the client of the sprite's event script, so that script can call
        // back into it.
        GetComponentInChildren<SpriteEventScript> ().client = this;
        _hurtbox = GetComponentInChildren<Hurtbox> ();
        _hitbox = GetComponentInChildren<Hitbox> ();
    }

    /// <summary>
    /// Sets team, collision rule, physics constants, collider sizes and the shove attack. Start
    /// runs after Awake, so the cached components are already available.
    /// </summary>
    void Start () // All objects use Start()
    {
        gameObject.tag = GL.tag_enemy_ghost;
        _mover2.SetCollisionRule (Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
        _gravity = -38f; 
        _terminal_vy = -15f;

        //  Platbox
        _platbox.offset = Vector2.zero;
        // The platbox has zero offset and a height of 1.75, so its bottom edge sits 0.875 below
        // the transform. _ScanEnvironment's probe at -1 therefore lands just under the feet.
        _platbox.size = new Vector2(0.6875f, 1.75f);

        _hurtbox.defense = 2;
        _hurtbox.poise = 2f;
        _hurtbox.SetColliderSize(new Vector2(0.8125f, 1.75f), Vector2.zero);
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;

        // The shove's knock-back angle is later overwritten on this attack_stats object in
        // _ShoveAttack.
        _hitbox.attack_stats = DB.AT_map["p1_bowknight_shove"];
    }

    /// <summary>
    /// Initialize_BowKnight resets hp to 40 and clears _is_mob_type, so this method must be called
    /// after it, otherwise its values are overwritten.
    /// </summary>
    public void MakeMobType()
    {
        hp = 20;
        _is_mob_type = true;
    }

    /// <summary>
    /// Resets all per-spawn state, acquires a looping step-sound object and enters the starting
    /// state named by instruction; returns this so calls can be chained. A null instruction means
    /// pacing, and an unrecognized one throws. Any non-null special_instruction makes the knight
    /// shiny, whatever its text.
    /// </summary>
    public BowKnightLogic Initialize_BowKnight (string object_code, string defeated_GIS, string alerted_GIS, bool face_right, string instruction, string special_instruction = null, string sort_order = null)
    {
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        _alerted_GIS = alerted_GIS;
        hp = 40;
        _is_mob_type = false;
        _turn_around = false;
        _is_sniper = false;
        _can_lose_aggro = true;
        _shiny = (special_instruction != null);
        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow(_transform);
        _my_looping_audio.SetUp(false, 0, "bowknight_step", false, 1f, 1f, 1f, 20f, true);
        _time_since_last_attack = 100f;
        _bolts_loaded = true;
        _wait_time = -1f + (0.25f * Random.value);
        // A positive x scale means facing right. Every direction check in this class reads the
        // sign of localScale.x.
        _transform.localScale = face_right ? Vector3.one : GL.flipped_x;
        _sprite.transform.localScale = Vector3.one;

        // Without an explicit sort order, one is generated; otherwise the given one is applied.
        if (sort_order == null) { GL.ResolveSpriteRenderOrder (_sprite, GL.M_CreateSortOrder_GameObjects40s()); }
        else { GL.ResolveSpriteRenderOrder(_sprite, sort_order); }
        

        _performing_task = false;

        if (instruction != null)
        {
            if (instruction == "pacing") { _GoToState (KNIGHT_STATE.IDLE);}
            else if (instruction == "sniper") { _is_sniper = true; _GoToState (KNIGHT_STATE.SENTRY); }
            else if (instruction == "sentry") { _GoToState (KNIGHT_STATE.SENTRY); }
            else if (instruction == "sentry_alt") { _GoToState (KNIGHT_STATE.SENTRY_ALT); }
            else if (instruction == "jump_in_place") { _GoToState (KNIGHT_STATE.JUMP_IN_PLACE); }
            else if (instruction == "real_time_spawn") { _GoToState (KNIGHT_STATE.SPAWNING_IN); }
            else { throw new System.Exception("Unrecognized instruction passed to BowKnight!! Culprit: " + instruction); }
        }
        else
        {
            _GoToState(KNIGHT_STATE.IDLE);
        }
        
        return this;
    }

    /// <summary>
    /// Central state transition: resets _wait_time and _misc_counter, then sets velocity,
    /// animation, effects and StateFn for the new state. Callers that need a longer delay set
    /// _wait_time after this call returns, because the reset happens first.
    /// </summary>
    void _GoToState(KNIGHT_STATE new_state, float new_wait_time = 0f)
    {
        _wait_time = new_wait_time;
        _misc_counter = 0;
        bool player_to_my_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;

        // Leaving SPAWNING_IN before its fade completes (for example, on a hit) would otherwise
        // leave the sprite partly transparent.
        if (StateFn == _STATE_SpawningIn)
        {
            _sprite.color = Color.white;
        }

        switch (new_state)
        {
            case KNIGHT_STATE.SPAWNING_IN:
                _anim.SetInteger (GL.anim, (int)KANIM.IDLE);
                _sprite.color = Color.clear;
                _velocity = Vector3.zero;
                _can_lose_aggro = false;
                StateFn = _STATE_SpawningIn;
                break;
            case KNIGHT_STATE.IDLE:
            case KNIGHT_STATE.SENTRY:
            case KNIGHT_STATE.SENTRY_ALT:
                // Entering any calm state clears aggro and the vertical-distance counter, so a
                // later alert starts fresh.
                _aggroed = false; _pointless_action_count = 0;
                _velocity.x = 0f;
                _anim.SetInteger (GL.anim, (int)KANIM.IDLE);
                if (new_state == KNIGHT_STATE.IDLE) { StateFn = _STATE_Idle;}
                else if (new_state == KNIGHT_STATE.SENTRY) { StateFn = _STATE_Sentry; }
                else { StateFn = _STATE_SentryAlt; }
                break;
            case KNIGHT_STATE.JUMP_IN_PLACE:
                _aggroed = false; _velocity.x = 0f;
                _anim.SetInteger (GL.anim, (int)KANIM.IDLE);
                _wait_time = 1f;
                StateFn = _STATE_JumpInPlace;
                break;
            case KNIGHT_STATE.PACE_FORWARD:
                // _turn_around is set by _STATE_Pace after it switches to IDLE, so the flip
                // happens here, when pacing resumes, rather than at the wall.
                if (_turn_around) { _transform.localScale = _transform.localScale.x > 0f ? GL.flipped_x : Vector3.one; }
                _turn_around = false;
                _velocity.x = _transform.localScale.x > 0f ? 3f : -3f;
                _anim.SetInteger (GL.anim, (int)KANIM.RUN);
                // Random.Range with int arguments returns 0 to 6. Starting the counter there
                // spreads out when the 6-tick scans in the pace and run states fall for different
                // knights.
                _misc_counter = Random.Range (0, 7);
                StateFn = _STATE_Pace;
                break;
            case KNIGHT_STATE.JUMP_FORWARD:
                _velocity = new Vector3 (_transform.localScale.x > 0f ? 4f : -4f, 13f, 0f);
                _anim.SetInteger (GL.anim, (int)KANIM.JUMP_UP);
                StateFn = _STATE_JumpForward;
                break;
            case KNIGHT_STATE.HURTING:
                _anim.SetInteger(GL.anim, (int)KANIM.HURT);
                _anim.ForceStateNormalizedTime(0f);
                // Faces against the knock-back: pushed right (positive x velocity) means facing
                // left, toward the side the hit came from.
                _transform.localScale = _velocity.x > 0f ? GL.flipped_x : Vector3.one;
                StateFn = _STATE_Hurt;
                break;
            case KNIGHT_STATE.ALERTED:
                if (_alerted_GIS != null) { PT2.GIS_ProcessInstructions (_alerted_GIS, _transform.position); }
                _aggroed = true;
                // Nearby allies are alerted one second later through a tween tied to the
                // level-clear list, not immediately.
                LeanTween.delayedCall (PT2.OBJ_CLR_ON_LVL_LOAD, 1f, _SendOutAlerts);
                PT2.item_gen.DisplaySymbol (_transform.position + Vector3.up, DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);
                _anim.SetInteger (GL.anim, (int)KANIM.ALERTED);
                _velocity.x = 0f; _velocity.y = 5f;
                PT2.sound_g.PlayCommonSfx (199, _transform.position, 1f, 0.5f, 1f, 0f);
                PT2.sound_g.PlayCommonSfx (195, _transform.position, 1f, 0.35f, 1.4f, 0f);
                StateFn = _STATE_AggroIdle;
                // Set after the switch so it is not reset; with AggroIdle's 0.5 s threshold, the
                // knight waits a full second after the alert hop before choosing an attack.
                _wait_time = -0.5f;
                break;
            case KNIGHT_STATE.AGGRO_IDLE:
                _aggroed = true;
                _velocity.x = 0f;
                _anim.SetInteger (GL.anim, (int)KANIM.IDLE_AGGRO);
                StateFn = _STATE_AggroIdle;
                break;
            case KNIGHT_STATE.AGGRO_RUN:
                _aggroed = true;
                // Run speed is 8, more than twice the pacing speed of 3. The direction comes from
                // the weighted choice in _ShouldRunByGoingRight, and the knight is turned to face
                // it.
                _velocity.x = _ShouldRunByGoingRight () ? 8f : -8f;
                _transform.localScale = _velocity.x > 0f ? Vector3.one : GL.flipped_x;
                _anim.SetInteger (GL.anim, (int)KANIM.RUN_AGGRO);
                _misc_counter = Random.Range (0, 7);
                StateFn = _STATE_AggroRun;
                break;
            case KNIGHT_STATE.AGGRO_JUMP:
                _aggroed = true;
                // Only the vertical speed is set, so the jump keeps whatever horizontal run speed
                // it had.
                _velocity.y = 13f;
                _anim.SetInteger (GL.anim, (int)KANIM.JUMP_AGGRO_UP);
                StateFn = _STATE_AggroJump;
                break;
            case KNIGHT_STATE.AGGRO_RELOAD:
                _velocity.x = 0f;
                _anim.SetInteger (GL.anim, (int)KANIM.RELOAD);
                PT2.sound_g.PlayCommonSfx (195, _transform.position, 1f, 0.35f, GL.M_RandomPitch (1f, 0.1f), 0f);
                StateFn = _STATE_Reload;
                break;
            case KNIGHT_STATE.AGGRO_SHOOT_1:
                _aggroed = true; _velocity.x = 0f;
                _anim.SetInteger (GL.anim, (int)KANIM.SHOOT_CROSS);     // Have to pick which shooting anim to use elsewhere/here - can go based off of the player's transform position
                _aim_sfx_index = PT2.sound_g.PlayUncommonSfx ("bowknight_aim", _transform.position, 1f, 0.35f, GL.M_RandomPitch (1f, 0.1f), 0f);
                PT2.juicer.J_ShakeAdvanced (_sprite.transform, Vector3.zero, 0.0625f, 0.0625f, 2, false, LeanTweenType.linear, null, 0f, true);
                PT2.juicer.J_ScaleSineWobble (_sprite.transform, 1.5f, 0.075f, 2, LeanTweenType.linear, null, 0f);
                StateFn = _STATE_AggroShoot1;
                break;
            case KNIGHT_STATE.AGGRO_SHOOT_2:
                // The bolts fire on entry to this state, using the _aim_angle set on the last tick
                // of AGGRO_SHOOT_1.
                _ShootCrossBolts();
                _anim.SetInteger (GL.anim, (int)KANIM.SHOOT_CROSS_POST);
                StateFn = _STATE_AggroShoot2;
                break;
            case KNIGHT_STATE.AGGRO_SHOVE:
                _aggroed = true;
                _velocity.x = 0f;
                _anim.SetInteger (GL.anim, (int)KANIM.SHOVE_ANTICIP);
                // Turns toward the player when the wind-up starts; the actual hit comes later from
                // the "shove" animation event.
                _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
                PT2.juicer.J_ShakeAdvanced (_sprite.transform, Vector3.zero, 0.286f, 0.03125f, 1, false, LeanTweenType.linear, null, 0f, true);
                StateFn = _STATE_AggroShove;
                break;
        }

    }

    /// <summary>
    /// Fades the sprite in: alpha is 2 × _wait_time, so it goes from 0 to 1 over the first 0.5 s.
    /// Once the fade is done the knight goes straight into an attack choice instead of idling.
    /// </summary>
    void _STATE_SpawningIn ()
    {
        _sprite.color = new Color (1f, 1f, 1f, 2f * _wait_time);

        if (_wait_time > 0.5f)
        {
            _sprite.color = Color.white;
            _ChooseNextAttack();
        }
    }

    /// <summary>
    /// Slows to a stop on the ground by keeping 85% of the horizontal speed each tick, and looks
    /// for the player every 8 ticks without ever moving or turning.
    /// </summary>
    void _STATE_Sentry ()
    {
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
        }

        _misc_counter++;

        if (_misc_counter % 8 == 0)
        {
            _misc_counter = 0;
            if (_SpotPlayer(require_line_of_sight: true)) { _GoToState(KNIGHT_STATE.ALERTED); }
        }
    }

    /// <summary>
    /// The counter is not reset on scans here, so it can reach 160 and trigger the one wobble. The
    /// wait timer flips the facing every 4 s by re-entering this same state, which also zeroes the
    /// counter.
    /// </summary>
    void _STATE_SentryAlt ()
    {
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
        }

        _misc_counter++;

        if (_misc_counter % 8 == 0)
        {
            if (_SpotPlayer(require_line_of_sight: true)) { _GoToState(KNIGHT_STATE.ALERTED); }
        }

        if (_misc_counter == 160)
        {
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.4f, 0.1f, 2, LeanTweenType.linear, null, 0f);
        }

        if (_wait_time > 4f)
        {
            _transform.localScale = _transform.localScale.x > 0f ? GL.flipped_x : Vector3.one;
            _GoToState(KNIGHT_STATE.SENTRY_ALT);
        }
    }

    /// <summary>
    /// The animation follows the vertical motion. _wait_time starts at 1 on entry, so the first hop
    /// comes after 1 s and later hops every 2 s.
    /// </summary>
    void _STATE_JumpInPlace ()
    {
        _misc_counter++;

        if (_mover2.collision_info.below)
        {
            _anim.SetInteger (GL.anim, (int)KANIM.IDLE);
        }
        else if (_velocity.y > 0f)
        {
            _anim.SetInteger (GL.anim, (int)KANIM.JUMP_UP);
        }
        else
        {
            _anim.SetInteger (GL.anim, (int)KANIM.JUMP_DOWN);
        }

        // The knight scans every 8 ticks; on those ticks the hop check in the else branch is
        // skipped.
        if (_misc_counter > 7)
        {
            _misc_counter = 0;
            if (_SpotPlayer(require_line_of_sight: true)) { _GoToState(KNIGHT_STATE.ALERTED); }
        }
        else if (_wait_time >= 2f)
        {
            _wait_time = 0f;
            _velocity.y = 8f;
            _anim.SetInteger (GL.anim, (int)KANIM.JUMP_UP);
        }
    }

    /// <summary>
    /// Scans every 10 ticks; after 2 s standing still, it starts pacing.
    /// </summary>
    void _STATE_Idle ()
    {
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
        }

        _misc_counter++;

        if (_misc_counter > 9)
        {
            _misc_counter = 0;
            if (_SpotPlayer(require_line_of_sight: true)) { _GoToState(KNIGHT_STATE.ALERTED); }
        }

        if (_wait_time > 2f)
        {
            _GoToState (KNIGHT_STATE.PACE_FORWARD);
        }
    }

    /// <summary>
    /// Works only every 6th tick. A sighting takes priority over the terrain check, and on open
    /// ground pacing lasts until 2 s have passed.
    /// </summary>
    void _STATE_Pace ()
    {
        _misc_counter++;

        if (_misc_counter < 6) { return; }
        _misc_counter = 0;

        if (_SpotPlayer(require_line_of_sight: true)) { _GoToState(KNIGHT_STATE.ALERTED); return; }

        RECOMMENDED_COA coa = _ScanEnvironment (_transform.localScale.x > 0f);

        if (coa == RECOMMENDED_COA.MOVE_FORWARD)
        {
            if (_wait_time > 2f)
            {
                _GoToState(KNIGHT_STATE.IDLE);
            }
            return;
        }
        else if (coa == RECOMMENDED_COA.TURN_BACK)
        {
            _GoToState(KNIGHT_STATE.IDLE);
            // Set after the IDLE transition so that PACE_FORWARD, entered after idling, flips the
            // facing.
            _turn_around = true;
            return;
        }
        else if (coa == RECOMMENDED_COA.JUMP)
        {
            _GoToState(KNIGHT_STATE.JUMP_FORWARD);
            return;
        }
    }

    /// <summary>
    /// The 0.5 s gate keeps the ground contact from before takeoff from ending the jump on its
    /// first tick. The falling animation is switched in only once, marked by setting the counter to
    /// 1.
    /// </summary>
    void _STATE_JumpForward ()
    {
        if (_mover2.collision_info.below)  { _velocity.x *= 0.85f; }

        if (_misc_counter == 0 && _velocity.y < 0f)
        {
            _misc_counter = 1;
            _anim.SetInteger(GL.anim, (int)KANIM.JUMP_DOWN);
        }

        if (_wait_time > 0.5f && _mover2.collision_info.below)
        {
            _GoToState(KNIGHT_STATE.IDLE);
        }
    }

    /// <summary>
    /// A hurt knight recovers only once it is grounded and the timer, which ReceiveAttackResult
    /// sets to -0.5, passes 0.5, so it stays hurt for at least 1 s.
    /// </summary>
    void _STATE_Hurt()
    {
        if (_mover2.collision_info.below) { _velocity.x *= 0.85f; }
        if (_wait_time > 0.5f && _mover2.collision_info.below) { _GoToState(KNIGHT_STATE.AGGRO_IDLE); }
    }

    void _STATE_AggroIdle ()
    {
        if (_wait_time > 0.5f)
        {
            _ChooseNextAttack();
        }
    }

    /// <summary>
    /// Checks only when the counter is at least 6. From then on it re-scans every tick, because the
    /// counter is never reset in this state.
    /// </summary>
    void _STATE_AggroRun ()
    {
        _misc_counter++;

        if (_misc_counter < 6) { return; }

        if (_wait_time > 2.5f) { _GoToState(KNIGHT_STATE.AGGRO_IDLE); }

        // The look-ahead is shortened to 0.75, so the running knight reacts to walls and drops
        // closer to its own position.
        RECOMMENDED_COA coa = _ScanEnvironment (_transform.localScale.x > 0f, 0.75f);

        if (coa == RECOMMENDED_COA.MOVE_FORWARD)
        {
            return;
        }
        else if (coa == RECOMMENDED_COA.TURN_BACK)
        {
            _GoToState(KNIGHT_STATE.AGGRO_IDLE);
            return;
        }
        else if (coa == RECOMMENDED_COA.JUMP)
        {
            _GoToState(KNIGHT_STATE.AGGRO_JUMP);
            return;
        }
    }

    void _STATE_AggroJump ()
    {
        if (_misc_counter == 0 && _velocity.y < 0f)
        {
            _misc_counter = 1;
            _anim.SetInteger(GL.anim, (int)KANIM.JUMP_AGGRO_DOWN);
        }

        if (_wait_time > 0.5f && _mover2.collision_info.below)
        {
           _GoToState (KNIGHT_STATE.AGGRO_IDLE); 
            // Set after the transition because AGGRO_IDLE sets its own idle animation; this
            // replaces it with the landing animation.
            _anim.SetInteger (GL.anim, (int)KANIM.LAND_FROM_JUMP);
        }
    }

    void _STATE_Reload ()
    {
        // Reloading takes 0.5 s, then the knight chooses again, now with bolts loaded.
        if (_wait_time > 0.5f)
        {
            _bolts_loaded = true;
            _ChooseNextAttack ();
        }
    }

    /// <summary>
    /// Aiming phase. Every 5 ticks the knight re-aims at the player and picks a shooting pose from
    /// the aim octant; ticks 50 and 75 show red and then white warning clouds one unit out along
    /// the aim. Firing happens after 2 s, with a last re-aim so the bolts follow the player's
    /// latest position.
    /// </summary>
    void _STATE_AggroShoot1 ()
    {
        _misc_counter++;
        
        if (_misc_counter % 5 == 0)
        {
            Vector3 player_position = PT2.gale_script.GetTransform().position;
            _aim_angle = GL.M_Vector2ToAngle (player_position - _transform.position);

            // 0 = right, counting counter-clockwise in eighths
            int octant = GL.M_AngleToQuadrant (_aim_angle, 8);
            // Octants 0 and 4 are horizontal, 1/3 and 5/7 are the upper and lower diagonals, 2 is
            // straight up, and the remaining octant, 6, is straight down.
            if (octant == 0 || octant == 4)
            {
                _anim.SetInteger (GL.anim, (int)KANIM.SHOOT_CROSS);
            }
            else if (octant == 1 || octant == 3)
            {
                _anim.SetInteger (GL.anim, (int)KANIM.SHOOT_DIAG);
            }
            else if (octant == 5 || octant == 7)
            {
                _anim.SetInteger (GL.anim, (int)KANIM.SHOOT_DIAG2);
            }
            else if (octant == 2)
            {
                _anim.SetInteger(GL.anim, (int)KANIM.SHOOT_UP);
            }
            else
            {
                _anim.SetInteger(GL.anim, (int)KANIM.SHOOT_DOWN);
            }

            // Facing is set from the horizontal side alone, so the diagonal and vertical poses are
            // mirrored to match.
            _transform.localScale = player_position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
        }

        if (_misc_counter == 50)
        {
            Vector3 particle_pos = GL.M_GetPointOnCircle (_transform.position, 1f, _aim_angle);
            PT2.p_g.GenerateCustomParticles (ParticleGenerator.C_PART.P1_CLOUD, particle_pos, -1, 0.8f * Vector2.one, DIRECTION.UP, GL.red_color);
        }

        if (_misc_counter == 75)
        {
            PT2.juicer.J_ShakeZero (_sprite.transform, 0.5f, 0.03125f, LeanTweenType.linear, null);
            Vector3 particle_pos = GL.M_GetPointOnCircle(_transform.position, 1f, _aim_angle);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, particle_pos, -1, 0.8f * Vector2.one, DIRECTION.UP, GL.white_color);
        }

        if (_wait_time > 2f)
        {
            _aim_angle = GL.M_Vector2ToAngle (PT2.gale_script.GetTransform().position - _transform.position);
            _GoToState (KNIGHT_STATE.AGGRO_SHOOT_2);
        }
    }

    void _STATE_AggroShoot2()
    {
        if (_wait_time > 0.75f) { _GoToState (KNIGHT_STATE.AGGRO_IDLE); }
    }

    void _STATE_AggroShove ()
    {
        if (_wait_time > 1f) { _GoToState (KNIGHT_STATE.AGGRO_IDLE); }
    }

    /// <summary>
    /// Probes four points look_ahead_x ahead of the knight at heights +0.5, -0.5, -1 and -2.25 and
    /// returns a move. Open space at body height with ground just below means move forward. Blocked
    /// at both body heights means turn back. Blocked only low, as at a step, means jump. A drop
    /// deeper than 2.25 means turn back, unless a one-way platform lies between the -0.5 and -1
    /// probes.
    /// </summary>
    RECOMMENDED_COA _ScanEnvironment (bool look_right, float look_ahead_x = 1f)
    {
        Vector2 forward_high, forward_low, forward_low_2, deep_forward;
        if (look_right)
        {
            forward_high = new Vector2 (_transform.position.x + look_ahead_x, _transform.position.y + 0.5f);
            forward_low = new Vector2 (_transform.position.x + look_ahead_x, _transform.position.y - 0.5f);
            forward_low_2 = new Vector2 (_transform.position.x + look_ahead_x, _transform.position.y - 1f);
            deep_forward = new Vector2 (_transform.position.x + look_ahead_x, _transform.position.y - 2.25f);
        }
        else
        {
            forward_high = new Vector2 (_transform.position.x - look_ahead_x, _transform.position.y + 0.5f);
            forward_low = new Vector2 (_transform.position.x - look_ahead_x, _transform.position.y - 0.5f);
            forward_low_2 = new Vector2 (_transform.position.x - look_ahead_x, _transform.position.y - 1f);
            deep_forward = new Vector2 (_transform.position.x - look_ahead_x, _transform.position.y - 2.25f);
        }

        // The two body-height probes use the ground-liftable mask, while the two floor probes use
        // the plain ground mask.
        bool forward_high_point = (bool)Physics2D.OverlapPoint (forward_high, GL.mask_GROUND_LIFTABLE);
        bool forward_low_point = (bool)Physics2D.OverlapPoint (forward_low, GL.mask_GROUND_LIFTABLE);
        bool forward_low_point_2 = (bool)Physics2D.OverlapPoint (forward_low_2, GL.mask_GROUND);
        bool deep_forward_point = (bool)Physics2D.OverlapPoint (deep_forward, GL.mask_GROUND);

        if (forward_high_point == false && forward_low_point == false && forward_low_point_2 == true)
        {
            return RECOMMENDED_COA.MOVE_FORWARD;
        }
        else if (forward_high_point == true && forward_low_point == true)
        {
            return RECOMMENDED_COA.TURN_BACK;
        }
        else if (forward_high_point == false && forward_low_point == true)
        {
            return RECOMMENDED_COA.JUMP;
        }
        else if (deep_forward_point == false && forward_low_point_2 == false)
        {
            if (Physics2D.Linecast(forward_low, forward_low_2, GL.mask_OWP))
            {
                return RECOMMENDED_COA.MOVE_FORWARD;
            }
            return RECOMMENDED_COA.TURN_BACK;
        }

        // Just move forward if it's really weird
        return RECOMMENDED_COA.MOVE_FORWARD;
    }

    /// <summary>
    /// Fires two of three bolts spread 4 apart around _aim_angle, at speed 20. With the skip flag
    /// set, the bolts go at aim+0 and aim+4; without it, at aim-4 and aim+0. The skipped slot still
    /// advances the angle so the remaining bolts keep their offsets. The loop leaves _aim_angle 8
    /// past the start, but AGGRO_SHOOT_1 recalculates it before the next volley.
    /// </summary>
    void _ShootCrossBolts ()
    {
        _bolts_loaded = false;

        PT2.sound_g.PlayUncommonSfx ("bowknight_shot", _transform.position, 1f, 0.35f, GL.M_RandomPitch (1f, 0.075f));
        Vector3 shoot_pt = GL.M_GetPointOnCircle (_transform.position, 0.75f, _aim_angle);
        PT2.p_g.GenerateCustomParticles (ParticleGenerator.C_PART.SPARK_RAYS, shoot_pt, 0, GL.M_AngleToVector2 (_aim_angle, 1f), DIRECTION.UP, "f7941d");
        PT2.p_g.GenerateCustomParticles (ParticleGenerator.C_PART.P1_CLOUD, shoot_pt, 1, new Vector2 (0.7f, 0.7f), DIRECTION.UP, GL.white_color);

        // Starts one step below the aim so that slots 0, 1 and 2 land at -4, 0 and +4.
        _aim_angle -= 4f;
        for (int i = 0; i < 3; i++)
        {
            if (i == 0 && _skip_first_bolt)
            {
                _aim_angle += 4f;
                continue;
            }
            else if (i == 2 && !_skip_first_bolt)
            {
                _aim_angle += 4f;
                continue;
            }

            ProjectileLogic p = PT2.item_gen.SummonProjectile (shoot_pt);
            p.SetProjectileType (ProjectileLogic.PROJECTILE_TYPE.P1_KNIGHT_ARROW);
            p.SetMovement (ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, GL.M_AngleToVector2 (_aim_angle, 20f), _aim_angle, _aim_angle);
            _aim_angle += 4f;
        }

        _skip_first_bolt = !_skip_first_bolt;
    }

    /// <summary>
    /// Called from the "shove" animation event. Sets the knock-back angle from the facing (30 when
    /// facing right, 150 when facing left), spawns dust on both sides plus one further out in
    /// front, then enables the hitbox for 0.1 s.
    /// </summary>
    void _ShoveAttack ()
    {
        PT2.sound_g.PlayUncommonSfx ("bowknight_shove", _transform.position, 1f, 0.4f, GL.M_RandomPitch (1f, 0.1f));
        PT2.p_g.GenerateCustomParticles (ParticleGenerator.C_PART.P1_CLOUD, new Vector3 (_transform.position.x + 0.5f, _transform.position.y - 0.625f, 0f), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff");
        PT2.p_g.GenerateCustomParticles (ParticleGenerator.C_PART.P1_CLOUD, new Vector3 (_transform.position.x - 0.5f, _transform.position.y - 0.625f, 0f), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff");
        if (_transform.localScale.x > 0f)
        {
            PT2.p_g.GenerateCustomParticles (ParticleGenerator.C_PART.P1_CLOUD, new Vector3 (_transform.position.x + 1.5f, _transform.position.y - 0.625f, 0f), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff");
            _hitbox.attack_stats.knock_back_angle = 30f;
        }
        else
        {
            _hitbox.attack_stats.knock_back_angle = 150f;
            PT2.p_g.GenerateCustomParticles (ParticleGenerator.C_PART.P1_CLOUD, new Vector3 (_transform.position.x - 1.5f, _transform.position.y - 0.625f, 0f), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff");
        }

        _hitbox.Activate (0.1f);
    }

    /// <summary>
    /// The event id 911 sent here is one of the ids InformEvent treats as an ally alert, so knights
    /// in the 20×20 area that are not yet aggroed become ALERTED.
    /// </summary>
    void _SendOutAlerts ()
    {
        GL.E_AlertNearbyAllies (911, _transform.position, new Vector2 (20f, 20f));
    }

    /// <summary>
    /// Looks for the player in a box extending in the facing direction, 10×2 normally and 15×12 for
    /// snipers. With line of sight required, a sighting counts only if no ground-liftable collider
    /// lies between a point one unit above the knight and the detected collider.
    /// </summary>
    bool _SpotPlayer (bool reverse_direction = false, bool require_line_of_sight = true)
    {
        float vision_x = _is_sniper ? 15f : 10f;
        float vision_y = _is_sniper ? 12f : 2f;
        bool dir_is_right = _transform.localScale.x > 0f;
        if (reverse_direction) { dir_is_right = !dir_is_right; }

        Collider2D detected = GL.E_SightBox (_transform.position, new Vector2 (vision_x, vision_y), dir_is_right ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER);
        if (detected != null)
        {
            if (require_line_of_sight == false)
            {
                return true;
            }

            // This only detects ground liftable...
            if (Physics2D.Linecast (_transform.position + Vector3.up, detected.transform.position, GL.mask_GROUND_LIFTABLE) != false)
            {
                return false;
            } else { return true; }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Picks a run direction at random, weighted by clear space from 6-unit rays at +0.5 height: 8
    /// per unit of distance, 48 if the ray hits nothing, and 0 within 1.5 units of a wall. The side
    /// away from the player gets +50. Example: a wall 1 unit to the right and the player 3 units to
    /// the right give r = 0 and l = 48 + 50 = 98, so the knight always runs left.
    /// </summary>
    bool _ShouldRunByGoingRight ()
    {
        Vector2 point = new Vector2 (_transform.position.x, _transform.position.y + 0.5f);
        float look_distance = 6f;
        RaycastHit2D hit_1 = Physics2D.Raycast(point, Vector2.right, look_distance, GL.mask_GROUND_LIFTABLE);
        RaycastHit2D hit_2 = Physics2D.Raycast(point, -Vector2.right, look_distance, GL.mask_GROUND_LIFTABLE);
        float r_weight, l_weight;
        if (hit_1){ r_weight = 8f * hit_1.distance; }
        else{ r_weight = 48f; }
        if (hit_2){ l_weight = 8f * hit_2.distance; }
        else{ l_weight = 48f; }

        //if the distance is super low
        if (r_weight < 12f) { r_weight = 0f; }
        if (l_weight < 12f) { l_weight = 0f; }

        // Behavior can bias against going in the direction of having to turn around - I don't think we want it to bias towards the player directly, since we have that state with run towards and aim...
        const float tolerance = 1.5f;
        float player_offset = PT2.gale_script.GetTransform().position.x - _transform.position.x;
        if (Mathf.Abs (player_offset) > tolerance)
        {
            if (player_offset > 0f)
            {
                l_weight += 50f;
            }
            else
            {
                r_weight += 50f;
            }
        }

        // Only one side can be zeroed here; the left side is checked only when the right side is
        // not blocked. If both weights end up 0, ran < 0 is false and the knight runs left.
        if (_ScanEnvironment (true, 1f) == RECOMMENDED_COA.TURN_BACK)
        {
            r_weight = 0f;
        }
        else if (_ScanEnvironment (false, 1f) == RECOMMENDED_COA.TURN_BACK)
        {
            l_weight = 0f;
        }

        float ran = Random.value * (l_weight + r_weight);

        return ran < r_weight;
    }

    /// <summary>
    /// Weights run (r), shove (s) and fire (f), each starting at 10, and then picks one at random
    /// in proportion to the weights. Example: player 8 away, no recent hit, no bomb box gives f =
    /// 10 + 80 = 90 and r = s = 10, so the knight fires or reloads with a chance of 90/110. A fire
    /// choice reloads first if no bolts are loaded.
    /// </summary>
    void _ChooseNextAttack ()
    {
        float r_weight = 10f;
        float s_weight = 10f;
        float f_weight = 10f;

        Vector3 player_position = PT2.gale_script.GetTransform().position;
        // Each choice made while the player is more than 5 units away vertically counts as
        // pointless; the seventh one in a row drops the knight back to IDLE. A choice made within
        // that range clears the count.
        if (_can_lose_aggro && Mathf.Abs(player_position.y - _transform.position.y) > 5f)
        {
            _pointless_action_count++;
            if (_pointless_action_count > 6)
            {
                _GoToState(KNIGHT_STATE.IDLE);
                return;
            }
        }
        else
        {
            _pointless_action_count = 0;
        }
       

        bool in_range = GL.E_SightBox (_transform.position, new Vector2 (3.325f, 2f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER) != null;
        float distance_to_player = Vector2.Distance (player_position, _transform.position);
        if (distance_to_player > 5f)
        {
            // The distance bonus is capped at 120, reached at 12 units away.
            float temp_weight = distance_to_player * 10f;
            if (temp_weight > 120f) { temp_weight = 120f; }
            f_weight += temp_weight;
        }
        else if (in_range)
        {
            s_weight += 60f;
        }
        else
        {
            r_weight += 60f;    // If the player is on a slope this pretty easily triggers, not factoring in verticality
            s_weight += 20f;
            if (_bolts_loaded) { f_weight += 20f; }
        }

        // Right after taking a hit, the knight favors running off, and shoves if the player is
        // closer than 3.5.
        if (_time_since_last_attack < 1.25f)
        {
            r_weight += 40f;
            if (distance_to_player < 3.5f) { s_weight += 50f; }
        }

        // Favor running off when a bomb box is close by
        Collider2D[] relevant_colliders = Physics2D.OverlapAreaAll(new Vector2(_transform.position.x - 3f, _transform.position.y + 2f), new Vector2(_transform.position.x + 3f, _transform.position.y - 2f), GL.mask_LIFTABLE);
        // Reads BoxLogic from every liftable collider in the 6×4 area; one bomb box adds 150 to
        // the run weight, however many are present.
        for(int i = 0; i < relevant_colliders.Length; i++)
        {
            if (relevant_colliders[i].GetComponent<BoxLogic>()._what == BoxLogic.WHAT.P1_GALE_BOMB)
            {
                r_weight += 150f;
                break;
            }
        }

        // Snipers keep only about a third of the run weight, so they mostly stand and fight.
        if (_is_sniper) {r_weight *= 0.34f;}
        float ran = Random.value * (r_weight + s_weight + f_weight);
        if (ran <= r_weight)
        {
            _GoToState(KNIGHT_STATE.AGGRO_RUN);
        }
        else if (ran <= r_weight + s_weight)
        {
            _GoToState(KNIGHT_STATE.AGGRO_SHOVE);
        }
        else
        {
            // Have to reload bolts first before they start shooting...
            if (_bolts_loaded) { _GoToState (KNIGHT_STATE.AGGRO_SHOOT_1);}
            else { _GoToState (KNIGHT_STATE.AGGRO_RELOAD);}
        }
    }

    public void InformAttackResult (Hurtbox.AttackResult attack_result)
    {
    }

    /// <summary>
    /// Applies a hit: damage is doubled if the knight was not aggroed, and a recent-hit timer
    /// starts. At hp 0 or below, the defeat is recorded, a carcass and effects are created, loot is
    /// dropped for non-mob knights, the object is recycled and true is returned. Otherwise allies
    /// are alerted and the knight is knocked back into HURTING, and false is returned. Example: 12
    /// damage to an unaware 40-hp knight becomes 24, leaving 16.
    /// </summary>
    public bool ReceiveAttackResult (Hurtbox.AttackResult attack_result)
    {
        if (_aggroed == false) { attack_result.final_damage_transferred *= 2;}
        PT2.item_gen.DisplayNumber (_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
        hp -= attack_result.final_damage_transferred;
        _time_since_last_attack = 0f;
        
        // An interrupted aim would otherwise leave its sound playing.
        if (StateFn == _STATE_AggroShoot1) { PT2.sound_g.StopSfx (_aim_sfx_index);}

        if (hp <= 0)
        {
            // An object that has already been recycled does not run the defeat path a second time.
            if (ObjectPool.IsARecycled(gameObject)) { return false; }

            _my_looping_audio.Release(); _my_looping_audio = null;
            PT2.save_file.OC_WriteAndDoGisCmd (_object_code, _defeated_GIS, _transform.position);
            PT2.camera_control.ActionShake (0.1f, 0.0625f, 2);

            const int num_p = 5;
            PT2.p_g.GenerateCustomParticles (ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, num_p, Vector2.one, DIRECTION.UP, "6dcff6");
            PT2.sound_g.PlayUncommonSfx ("bowknight_defeat", _transform.position, 1f, 0.3f, 1f, 0.25f);

            // Carcass
            PT2.item_gen.CreateCarcass(-26, _transform.position, 2.4f * attack_result.knock_back, true, (attack_result.knock_back.x > 0f));

            if (_is_mob_type == false)
            {
                PT2.item_gen.DropLoot (_transform.position, "P1_BOWKNIGHT");
            }

            _transform.gameObject.Recycle();
            return true;
        }
        else
        {
            _SendOutAlerts();
            PT2.sound_g.PlayUncommonSfx ("bowknight_hurt", _transform.position, 1f, 0.5f, GL.M_RandomPitch (1f, 0.05f));
            PT2.juicer.J_ScaleSineWobble (_sprite.transform, 0.175f, 0.3f, 2, LeanTweenType.linear, null, 0f);
            const int num_p = 2;
            PT2.p_g.GenerateCustomParticles (ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, num_p, Vector2.one, DIRECTION.UP, "6dcff6");

            // Horizontal knock-back is kept and vertical knock-back is doubled, so hits lift the
            // knight more than they push it.
            _velocity = new Vector3 (attack_result.knock_back.x, 2f * attack_result.knock_back.y, 0f);
            _GoToState (KNIGHT_STATE.HURTING);
            // Set after the transition, which would otherwise reset it, to lengthen the hurt
            // state.
            _wait_time = -0.5f;
            return false;
        }
    }

    /// <summary>
    /// Handles named animation events. Only "shove" changes gameplay, by making the hit; any name
    /// not listed throws.
    /// </summary>
    public void InformStringEvent (string message)
    {
        switch (message)
        {
            case "play_aggro_idle":
                _anim.SetInteger (GL.anim, (int)KANIM.IDLE_AGGRO);
                break;
            case "equip_wpn":
                PT2.juicer.J_ShakeAdvanced (_sprite.transform, Vector3.zero, 0.0625f, 0.0625f, 2, false, LeanTweenType.linear, null, 0f, true);
                break;
            case "shove":
                _ShoveAttack();
                break;
            default:
                throw new System.Exception (string.Empty);
        }
    }

    /// <summary>
    /// Ids 0 and 1 play the step sound, with id 1 also adding a particle. Ids 911 and 912 put an
    /// unaware knight into ALERTED.
    /// </summary>
    public void InformEvent (int event_id)
    {
        if (event_id == 0)
        {
            _my_looping_audio.PlayOneShot (GL.M_RandomPitch (1f, 0.1f));
        }
        else if (event_id == 1)
        {
            // Idle animation frame #2
            PT2.p_g.GenerateCustomParticles (ParticleGenerator.C_PART.COLOR_BITS_XSMALL, new Vector3 (_transform.position.x, _transform.position.y + 1f, 0f), 1, Vector2.zero, DIRECTION.UP, "6dcff6");
            _my_looping_audio.PlayOneShot(GL.M_RandomPitch(1f, 0.1f));
        }
        else if (event_id == 911 || event_id == 912) // Alert from a nearby ally
        {
            if (!_performing_task && !_aggroed) { _GoToState(KNIGHT_STATE.ALERTED); }
        }
    }

    /// <summary>
    /// An AI zone whose message is "off_map" recycles the knight at once.
    /// </summary>
    void OnTriggerEnter2D (Collider2D other)
    {
        if (other.gameObject.layer == GL.num_layer_AIZone) //aizone trigger
        {
            string message = other.GetComponent<AIZone>().message;
            if (message == "off_map")
            {
                _transform.gameObject.Recycle();
            }
        }
    }

    /// <summary>
    /// The order matters: timers first, then the state (which may set velocity), then gravity and
    /// the clamp, then the move. Vertical speed is zeroed after touching a floor or ceiling, so
    /// gravity does not keep building up while the knight stands.
    /// </summary>
    void FixedUpdate ()
    {
        // Inside FixedUpdate, Unity returns the fixed timestep for Time.deltaTime, so every timer
        // here counts in fixed-step seconds.
        _wait_time += Time.deltaTime;
        _time_since_last_attack += Time.deltaTime;
        
        StateFn?.Invoke();

        _velocity.y += _gravity * Time.deltaTime;
        if (_velocity.y < _terminal_vy) { _velocity.y = _terminal_vy; }

        _mover2.Move(_velocity * Time.deltaTime);

        if (_mover2.collision_info.above || _mover2.collision_info.below) { _velocity.y = 0f; }

        // Shiny sparkles
        if (_shiny == true)
        {
            ++_shiny_count;
            // The counter goes up to 21 before resetting, so a shiny knight spawns one sparkle
            // every 21 ticks, placed near its position with a random offset.
            if (_shiny_count > 20)
            {
                _shiny_count = 0;
                PT2.p_g.GenerateCustomParticles (ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetLocationWithDevi (_transform.position, 0.5f * Vector2.one), 0);
            }
        }
    }

    /// <summary>
    /// Entry states passed to _GoToState. ALERTED and HURTING do not have state methods of their
    /// own; they run AggroIdle and Hurt.
    /// </summary>
    enum KNIGHT_STATE { SPAWNING_IN, IDLE, PACE_FORWARD, JUMP_FORWARD, ALERTED, HURTING, AGGRO_IDLE, AGGRO_JUMP, AGGRO_RUN, AGGRO_RELOAD, AGGRO_SHOOT_1, AGGRO_SHOOT_2, AGGRO_SHOVE, SENTRY, SENTRY_ALT, JUMP_IN_PLACE};
    /// <summary>
    /// Results of _ScanEnvironment, read by the pace and run states and by _ShouldRunByGoingRight.
    /// </summary>
    enum RECOMMENDED_COA { MOVE_FORWARD, TURN_BACK, JUMP };
}
