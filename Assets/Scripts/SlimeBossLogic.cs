/*
 * Drives a slime boss enemy as a state machine. FixedUpdate advances a timer, runs the current
 * StateFn delegate, then applies gravity and moves the body through Mover2. _GoToState is the
 * single path for state changes: it resets the shared timer and counters, sets the animation and
 * swaps StateFn, so each state method reads _wait_time as seconds spent in that state. The boss
 * wakes from a puddle or from sleep and rises. It then loops through idle, an attack drawn from a
 * shuffled bag, and walking toward the player until in range before striking, and it shrinks back
 * into a puddle after repeated out-of-range attempts. Animation events arrive through InformEvent
 * to time hitboxes, spikes, projectiles and sounds, string messages arrive through
 * InformStringEvent, and damage through ReceiveAttackResult, which leads to the dying state and
 * removal.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SlimeBossLogic : MonoBehaviour , IOwnHurtbox, IOwnHitbox, IMessageInterface
{
	private BoxCollider2D _platbox;
	private Hitbox _hitbox;
    private Hurtbox _hurtbox;
	private Mover2 _mover2;
	private Animator _anim;
	private SpriteRenderer _sprite;
	private Transform _transform;

    private EnemyHealthHudLogic _my_health_bar;
	
	/// <summary>
	/// Per-tick behaviour of the current state, called from FixedUpdate; when null, no state logic
	/// runs but gravity and movement still do, as after death.
	/// </summary>
	private System.Action StateFn;
	/// <summary>
	/// For WHIP, SPIKE and SHOOT, the _1 member records the plan and walks toward the player, and
	/// the _2 member plays the attack; the RISING and SHRINK pairs are two timed phases run in
	/// sequence.
	/// </summary>
	private enum SLIME_STATE
	{
		SLEEP, PUDDLE, RISING_1, RISING_2, 
		IDLE, APPROACH_PLAYER, WHIP_1, WHIP_2, 
		SPIKE_1, SPIKE_2, SHOOT_1, SHOOT_2, SPIKE_COMBO, 
        SHRINK_1, SHRINK_2, DYING
	}
    /// <summary>
    /// Holds the plan across the walking and idle states. APPROACH_PLAYER, IDLE, WHIP_2 and SHOOT_2
    /// leave it unchanged, so during a whip it still reads WHIP_1, and _DoAttackOrMoveAgain and
    /// InformAttackResult branch on it.
    /// </summary>
    private SLIME_STATE _current_action;
    /// <summary>
    /// Consecutive attack decisions made out of range; the third one triggers a shrink, and an
    /// in-range decision or RISING_1 resets it to zero.
    /// </summary>
    private int _cant_reach_counter;
    /// <summary>
    /// Approach steps taken for the current attack, zeroed by WHIP_1, SPIKE_1 and SHOOT_1; once it
    /// reaches 10 the boss commits to the attack even if out of range.
    /// </summary>
    private int _move_counter;
	/// <summary>
	/// Seconds since the last _GoToState, added in FixedUpdate; attack states start it negative so
	/// that they end when it climbs past zero.
	/// </summary>
	private float _wait_time;
 	/// <summary>
 	/// Time of the last grunt, keeping grunts at least 2 seconds apart.
 	/// </summary>
 	private float _last_grunt_time;
	/// <summary>
	/// Tick counter reset on every state change, used to run effects on every 7th or 10th
	/// FixedUpdate.
	/// </summary>
	private int _misc_counter;
	

	private string _object_code;
	private string _defeated_GIS;
    /// <summary>
    /// Current and full hit points; their ratio feeds the health bar.
    /// </summary>
    private int hp;
    private int max_hp;
	private bool _is_poison_type;
    private bool _is_anuri_type;
    private bool _is_mini_type;
    /// <summary>
    /// Hex colour that tints the sprite and every liquid particle and flash.
    /// </summary>
    private string _slime_color;
    /// <summary>
    /// Magnitude of the uniform scale; the sign of x is set separately for facing, and throughout
    /// the code a negative x scale is read as facing right.
    /// </summary>
    private float _scale;

    /// <summary>
    /// Units per second. x is set by walking or throw messages and zeroed on each state change; y
    /// is driven by gravity in FixedUpdate.
    /// </summary>
    private Vector3 _velocity;
	/// <summary>
	/// With gravity at -38, a body at rest reaches the -15 terminal fall speed after about 0.39 s
	/// (15 / 38).
	/// </summary>
	private const float _gravity = -38f;
	private const float _terminal_vy = -15f;

    /// <summary>
    /// Bag of pending attack states, consumed from the front by _ChooseNextAttack and refilled when
    /// empty.
    /// </summary>
    private List<SLIME_STATE> move_pool;
	
	/// <summary>
	/// Caches components once. The sprite is taken from the Animator's object, and this object is
	/// set as the client of the child SpriteEventScript, which is how animation events reach it.
	/// </summary>
	private void Awake()
	{
		_velocity = Vector3.zero;
		this._transform = transform;
		this._platbox = GetComponent<BoxCollider2D>();
		this._anim = GetComponentInChildren<Animator>();
		this._sprite = _anim.GetComponent<SpriteRenderer>();
		this._mover2 = GetComponent<Mover2>();
		GetComponentInChildren<SpriteEventScript>().client = this;
		this._hurtbox = GetComponentInChildren<Hurtbox>();
		this._hitbox = GetComponentInChildren<Hitbox>();
        move_pool = new List<SLIME_STATE>();
	}
	
	/// <summary>
	/// Sets up a spawned boss in three steps: shared setup, then per-variant stats, then the
	/// starting state from instruction. variant 0 is the base slime, 1 the poison type and 3 the
	/// mini type; every other value, 2 included, gives the large anuri type.
	/// </summary>
	public void InitializeP1SlimeBoss(string object_code, string defeated_GIS, string instruction, int variant = 0)
	{
		_object_code = object_code;
		_defeated_GIS = defeated_GIS;
		
		this._transform.localScale = UnityEngine.Random.value > 0.5f ? _scale * Vector3.one : _scale * GL.flipped_x;
		this.gameObject.tag = GL.tag_enemy_ghost;
		this._mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_OWP_ONLY);
		GL.ResolveSpriteRenderOrder(this._sprite, GL.M_CreateSortOrder_GameObjects30s());
		this._sprite.transform.localScale = Vector3.one;
		this._sprite.transform.eulerAngles = Vector3.zero;
		// The hurtbox is turned on here, but the starting state's _SetSizeProfile(true) turns it
		// off again until RISING_2.
		this._hurtbox.Activate(true, 0f, 0f);
        // Cleared so the boss starts without a bar; a get_life_bar message creates one.
        _my_health_bar = null;

        if (variant == 0)
        {
            _scale = 1f;
            max_hp = hp = 150;
            _is_poison_type = false;
            _is_anuri_type = false;
            _is_mini_type = false;
            _slime_color = "4fccff";
            _hurtbox.defense = 2;
            // Whip stats per variant; animation event 3 sets the knock-back fields on this object
            // before each whip.
            _hitbox.attack_stats = DB.AT_map["p1_slime_boss_whip1"];
        }
        else if (variant == 1)
        {
            _scale = 1f;
            max_hp = hp = 300;
            _is_poison_type = true;
            _is_anuri_type = false;
            _is_mini_type = false;
            _slime_color = "49ff11";
            _hurtbox.defense = 4;
            _hitbox.attack_stats = DB.AT_map["p1_slime_boss_whip2"];
        }
        else if (variant == 3)
        {
            _scale = 0.85f;
            max_hp = hp = 175;
            _is_poison_type = false;
            _is_anuri_type = false;
            _is_mini_type = true;
            _slime_color = "A2ED00";
            _hurtbox.defense = 2;
            _hitbox.attack_stats = DB.AT_map["p1_slime_boss_whip1"];
        }
        else
        {
            _scale = 1.5f;
            max_hp = hp = 250;
            _is_poison_type = false;
            _is_anuri_type = true;
            _is_mini_type = false;
            _slime_color = "00f4ff";
            _hurtbox.defense = 0;
            _hitbox.attack_stats = DB.AT_map["p1_slime_boss_whip3"];
        }

        // Applies the variant's size with a positive x, so the boss starts facing left under the
        // sign rule.
        _transform.localScale = _scale * Vector3.one;
        _sprite.color = GL.C_HexToColor(_slime_color);

		// null means start as a puddle that wakes on sight, and "sleep" waits for the "awaken"
		// message. Any other value throws.
		if(instruction == null)
        {
            _GoToState(SLIME_STATE.PUDDLE);
		}
		else if (instruction == "sleep")
        {
			_GoToState(SLIME_STATE.SLEEP);
		}
		else
        {
			throw new System.Exception("P1_SLIME BOSS enemy received an unrecognized instruction : "+instruction);
		}
	}
	
	/// <summary>
	/// Entry point taking string arguments. It builds the base variant with an empty object code
	/// and no defeated command, so death drops loot, and places the boss at the position parsed
	/// from args[2]. With a null instruction it starts as a puddle.
	/// </summary>
	public void GIS_InitializeP1SlimeBoss(string[] args)
	{
		InitializeP1SlimeBoss(string.Empty, null, null, 0);
		this._transform.position = PT2.GIS_ParseVec(args[2]);
        
	}
	
	/// <summary>
	/// Always cancels any live whip hitbox; the hurtbox is off while the boss is a puddle or
	/// asleep, and on while it stands.
	/// </summary>
	private void _SetSizeProfile(bool is_puddle)
	{
		this._hitbox.Deactivate(0f);
        if (is_puddle)
		{
			this._hurtbox.Activate(false, 0f, 0f);
		}
		else
		{
			this._hurtbox.Activate(true, 0f, 0f);
		}
	}
	
	/// <summary>
	/// Resets the timer, tick counter and horizontal speed before entering any state, so each state
	/// starts from zero time and without drift. The facing flags are computed before the switch
	/// because APPROACH_PLAYER needs them.
	/// </summary>
	private void _GoToState(SLIME_STATE new_state)
	{
		this._wait_time = 0f;
		this._misc_counter = 0;
        this._velocity.x = 0;
		bool should_be_right = PT2.gale_script.GetTransform().position.x > (_transform.position.x);
		bool facing_right = this._transform.localScale.x < 0f;
        // A grunt plays on most changes once 2 s have passed since the last one; puddle, rising
        // and dying stay silent. Random.Range with int bounds excludes the upper bound, so the
        // clip suffix is 1 or 2.
        if (Time.time - _last_grunt_time > 2f && new_state != SLIME_STATE.PUDDLE && new_state != SLIME_STATE.RISING_1 &&
            new_state != SLIME_STATE.RISING_2 && new_state != SLIME_STATE.DYING)
        {
            _last_grunt_time = Time.time;
            PT2.sound_g.PlayUncommonSfx("slime_boss_grunt" + UnityEngine.Random.Range(1, 3), _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
        }
        
		switch(new_state)
		{
		case SLIME_STATE.SLEEP :
			this._SetSizeProfile(true);
			this._anim.SetInteger(GL.anim, 8);
			StateFn = _STATE_Sleep;
			break;
		case SLIME_STATE.PUDDLE :
			this._SetSizeProfile(true);
			this._anim.SetInteger(GL.anim, 8);
			StateFn = _STATE_Puddle;
			break;
        // Stands idle for a second first; _STATE_Idle sees SHRINK_1 and moves on to SHRINK_2.
        case SLIME_STATE.SHRINK_1:
            _current_action = SLIME_STATE.SHRINK_1;
            _anim.SetInteger(GL.anim, 0);
            StateFn = _STATE_Idle;
            break;
		case SLIME_STATE.SHRINK_2 :
            _current_action = SLIME_STATE.SHRINK_2;
			this._SetSizeProfile(true);

            PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 1f, 0.25f, 2, 1, true);
            PT2.sound_g.PlayUncommonSfx("slime_boss_shrink", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
			this._anim.SetInteger(GL.anim, 9);
			StateFn = _STATE_Shrink;
			break;
        case SLIME_STATE.RISING_1:
			_cant_reach_counter = 0;
			// Counting grunt time from here stops the next state change, such as IDLE after
			// rising, from grunting right away.
			_last_grunt_time = Time.time;
            PT2.sound_g.PlayUncommonSfx("slime_boss_rise", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
            PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 1.5f, 0.03125f, 1, false, LeanTweenType.linear);
			StateFn = _STATE_Rising1;
			break;
        case SLIME_STATE.RISING_2:
			_last_grunt_time = Time.time;
			this._SetSizeProfile(false);
			this._anim.SetInteger(GL.anim, 6);
            PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 1.5f, 0.25f, 3, 1, true);
			StateFn = new Action(this._STATE_Rising2);
			break;
        case SLIME_STATE.IDLE:
            _anim.SetInteger(GL.anim, 0);
            StateFn = _STATE_Idle;
            break;
        // Four cases. When already facing the player, it sets its facing scale again and walks
        // toward them at 4 units per second (5 for the anuri type). When facing away, it plays
        // animation 2 without moving, and the actual turn comes from animation event 1. Example:
        // player to the right and scale.x negative gives a walk at +4.
        case SLIME_STATE.APPROACH_PLAYER:
            if (should_be_right)
            {
                if (facing_right)
                {
                    _anim.SetInteger(GL.anim, 1);
                    _transform.localScale = _scale * GL.flipped_x;
                    _velocity.x = _is_anuri_type ? 5f : 4f;
                }
                else
                {
                    _anim.SetInteger(GL.anim, 2);
                }
            }
            else
            {
                if (facing_right)
                {
                    _anim.SetInteger(GL.anim, 2);
                }
                else
                {
                    _anim.SetInteger(GL.anim, 1);
                    _transform.localScale = _scale * Vector3.one;
                    _velocity.x = _is_anuri_type ? -5f : -4f;
                }
            }
            StateFn = _STATE_ApproachingOrTurning;
            break;
        // Records the plan, zeros the step count, then re-enters through APPROACH_PLAYER. The
        // nested call resets the timer again, and because the grunt time was just updated it
        // cannot grunt a second time.
        case SLIME_STATE.SHOOT_1:
			_current_action = SLIME_STATE.SHOOT_1;
			_move_counter = 0;
			_GoToState(SLIME_STATE.APPROACH_PLAYER); 
			break;
        case SLIME_STATE.SHOOT_2:
            _anim.SetInteger(GL.anim, 5);
            PT2.sound_g.PlayUncommonSfx("slime_boss_shoot", _transform.position, 1f, 0.4f, 1f);
            StateFn = _STATE_Attacking;
            // The negative start makes _STATE_Attacking return to IDLE about 2.834 s later, unless
            // animation event -1 switches to IDLE first.
            _wait_time = -2.834f;
            break;
        case SLIME_STATE.WHIP_1:
			_current_action = SLIME_STATE.WHIP_1;
			_move_counter = 0;
			_GoToState(SLIME_STATE.APPROACH_PLAYER); 
			break;
            
        case SLIME_STATE.WHIP_2:
            _anim.SetInteger(GL.anim, 3);
            PT2.sound_g.PlayUncommonSfx("slime_boss_prepare_atk", _transform.position, 1f, 0.4f, 1.15f);
            StateFn = _STATE_Attacking;
            _wait_time = -2.583f;
            break;
        // Entered after a whip lands; it waits one second in idle, then _STATE_Idle goes straight
        // to SPIKE_2 without walking.
        case SLIME_STATE.SPIKE_COMBO:
            _current_action = SLIME_STATE.SPIKE_COMBO;
            _anim.SetInteger(GL.anim, 0);
	        StateFn = _STATE_Idle;
            break;
		case SLIME_STATE.SPIKE_1 :
			_current_action = SLIME_STATE.SPIKE_1;
			_move_counter = 0;
			_GoToState(SLIME_STATE.APPROACH_PLAYER);
			break;
		case SLIME_STATE.SPIKE_2 :
            _current_action = SLIME_STATE.SPIKE_2;
            // The anuri type uses animation 10 and a longer 2.3 s attack window.
            _anim.SetInteger(GL.anim, _is_anuri_type ? 10 : 4);
            PT2.sound_g.PlayUncommonSfx("slime_boss_prepare_atk", _transform.position, 1f, 0.4f, 1.15f);
            StateFn = _STATE_Attacking;
            if (_is_anuri_type)
		    {
                _wait_time = -2.3f;
            }
            else
            {
                _wait_time = -2f;
            }
		    break;
		case SLIME_STATE.DYING :
            _current_action = SLIME_STATE.DYING;
            PT2.sound_g.PlayUncommonSfx("slime_boss_death", _transform.position, 1f, 0.25f, 1f);
            _anim.SetInteger(GL.anim, 7);
            PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 1.5f, 0.15f, 3, 1, true);
			StateFn = _STATE_Dying;
			break;
		}
	}

    /// <summary>
    /// Gives the shrink animation 1 s before becoming a puddle, which then waits to see the player
    /// again.
    /// </summary>
    private void _STATE_Shrink()
    {
        if (_wait_time > 1f)
        {
            _GoToState(SLIME_STATE.PUDDLE);
        }
    }

    /// <summary>
    /// Stays asleep until an awaken message. On the ground it only bleeds off horizontal speed from
    /// throw messages, 10% per tick, so a throw at 5 units per second drops to about 2.4 after 7
    /// ticks (5 × 0.9^7).
    /// </summary>
    private void _STATE_Sleep()
    {
        if (_mover2.collision_info.below)
		{
            _velocity.x *= 0.9f;
		}
    }

	/// <summary>
	/// After 1.5 s as a puddle, it checks a 14 by 2 box on both sides for the player on every 10th
	/// tick, and rises once the player is found.
	/// </summary>
	private void _STATE_Puddle()
	{
		if(_wait_time < 1.5f)
		{
			return;
		}
        _misc_counter++;
        
        if (_misc_counter % 10 == 0 && GL.E_SightBox(_transform.position,
                                                     new Vector2(14f, 2f), 
                                                     DIRECTION.LEFT_N_RIGHT, 
                                                     GL.mask_PLAYER) != null)
		{
			_GoToState(SLIME_STATE.RISING_1);
		}
	}
	
	private void _STATE_Rising1()
	{
        _misc_counter++;
        // On every 7th tick it drips one liquid particle at a random x within 1.5 units either
        // side and 0.75 below the centre, until 1.5 s have passed.
        if (_misc_counter % 7 == 0)
        {
            Vector3 pos = new Vector3(_transform.position.x - 1.5f + 3f * UnityEngine.Random.value,
                                      _transform.position.y - .75f,
                                      0f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, pos, 1, Vector2.zero, DIRECTION.NONE, _slime_color);
        }
		if(_wait_time > 1.5f)
		{
			_GoToState(SLIME_STATE.RISING_2);
		}
	}
	
	/// <summary>
	/// The hurtbox is turned on when this state is entered. After about 0.83 s it goes idle and
	/// bursts six particles 1.5 above the centre; the position is read after _GoToState, which does
	/// not move the body.
	/// </summary>
	private void _STATE_Rising2()
	{
        _misc_counter++;
        if (_misc_counter % 7 == 0)
        {
            Vector3 pos = new Vector3(_transform.position.x - 1.5f + 3f * UnityEngine.Random.value,
                                      _transform.position.y - .75f,
                                      0f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, pos, 1, 2f * Vector2.one, DIRECTION.NONE, _slime_color);
        }
		if(_wait_time > 0.8333f)
		{
			_GoToState(SLIME_STATE.IDLE);
			Vector3 pos = new Vector3(_transform.position.x,
									  _transform.position.y + 1.5f,
				                      0f);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, pos, 6, 2f * Vector2.one, DIRECTION.NONE, _slime_color);
		}
	}

	/// <summary>
	/// After 1 s, the pending _current_action picks the next state: SHRINK_1 and SPIKE_COMBO have
	/// fixed follow-ups, and anything else draws from the bag.
	/// </summary>
	private void _STATE_Idle()
	{
        if (_wait_time < 1f)
        {
            return;
        }
        if (_current_action == SLIME_STATE.SHRINK_1)
        {
            _GoToState(SLIME_STATE.SHRINK_2);
        }
        else if (_current_action == SLIME_STATE.SPIKE_COMBO)
        {
            _GoToState(SLIME_STATE.SPIKE_2);
        }
        else
        {
            _ChooseNextAttack();
        }
	}

    /// <summary>
    /// Called after each approach step, from _STATE_ApproachingOrTurning or from animation event 2.
    /// It measures the vertical (N) and horizontal (D) distance to the player and, for the current
    /// plan, either walks again or commits. The three blocks are separate ifs, but at most one
    /// acts, since none of their transitions sets WHIP_1, SPIKE_1 or SHOOT_1.
    /// </summary>
    private void _DoAttackOrMoveAgain()
    {
        _move_counter++;
        Transform player_T = PT2.gale_script.GetTransform();
        float abs_diff_N = Mathf.Abs(player_T.position.y - _transform.position.y);
        float abs_diff_D = Mathf.Abs(player_T.position.x - _transform.position.x);
        float attack_range = _is_anuri_type ? 19f : 13f;
        
        if (_current_action == SLIME_STATE.WHIP_1)
        {
            // Whip range is a horizontal band: more than 1.5 and less than 13 units away (19 for
            // the anuri type), and within 3 vertically. These lengths match the splash line drawn
            // by event 3.
            bool in_attack_range = abs_diff_D > 1.5f && 
                                   abs_diff_D < attack_range && abs_diff_N < 3f;
            // Walks again while out of range and under 10 steps. The counter rises by 1 or 2 per
            // step, so the boss stops approaching after 5 to 9 further steps and then commits, or
            // shrinks if this is the third out-of-range decision.
            if (!in_attack_range && _move_counter < 10)
            {
                if (UnityEngine.Random.value > 0.5f)
                {
                    _move_counter++;
                }
                _GoToState(SLIME_STATE.APPROACH_PLAYER);
            }
            else if (!_IsItTimeToShrink(in_attack_range))
            {
                // Close to the player (under 3.5 units), a whip plan becomes a spike three times
                // in four; this also sets _current_action to SPIKE_2.
                if (abs_diff_D < 3.5f && UnityEngine.Random.value < .75f)
                {
                    _GoToState(SLIME_STATE.SPIKE_2);
                }
                else
                {
                    _GoToState(SLIME_STATE.WHIP_2);
                }
            }
        }
        if (_current_action == SLIME_STATE.SPIKE_1)
        {
            // A spike needs the player close: under 3.5 units horizontally (5.25 for the anuri
            // type) and under 4 vertically.
            bool in_attack_range = abs_diff_N < 4f && abs_diff_D < (_is_anuri_type ? 5.25f : 3.5f);
            if (!in_attack_range && _move_counter < 10)
            {
                if (UnityEngine.Random.value > 0.5f)
                {
                    _move_counter++;
                }
                _GoToState(SLIME_STATE.APPROACH_PLAYER);
            }
            else if (!_IsItTimeToShrink(in_attack_range))
            {
                _GoToState(SLIME_STATE.SPIKE_2);
            }
        }
        if (_current_action == SLIME_STATE.SHOOT_1)
        {
            // Shooting has the widest reach: under 20 units horizontally (30 for the anuri type)
            // and under 6 vertically.
            bool in_attack_range = abs_diff_N < 6f && abs_diff_D < (_is_anuri_type ? 30f : 20f);
            if (!in_attack_range && _move_counter < 10)
            {
                if (UnityEngine.Random.value > 0.5f)
                {
                    _move_counter++;
                }
                _GoToState(SLIME_STATE.APPROACH_PLAYER);
            }
            else if (!_IsItTimeToShrink(in_attack_range))
            {
                _GoToState(SLIME_STATE.SHOOT_2);
            }
        }
    }

	/// <summary>
	/// Returns true only when it has already switched to SHRINK_1, telling the caller not to start
	/// an attack. Example: with three out-of-range decisions in a row, counts 1 and 2 return false
	/// and the attack still happens, and count 3 shrinks.
	/// </summary>
	private bool _IsItTimeToShrink(bool attack_in_range)
	{
        if (attack_in_range)
		{
			_cant_reach_counter = 0;
			return false;
		}
		_cant_reach_counter++;
		if(_cant_reach_counter > 2)
		{
			_GoToState(SLIME_STATE.SHRINK_1);
			return true;
		}
		return false;
	}
	/// <summary>
	/// Draws from a bag of nine, three of each attack, so each attack type comes up exactly three
	/// times per nine draws. The refill swaps each slot with a randomly chosen slot, and moves are
	/// then taken from the front.
	/// </summary>
	private void _ChooseNextAttack()
	{
        if (move_pool.Count == 0)
        {
            for (int i = 0; i < 3; i++)
            {
                move_pool.Add(SLIME_STATE.WHIP_1);
                move_pool.Add(SLIME_STATE.SPIKE_1);
                move_pool.Add(SLIME_STATE.SHOOT_1);
            }

            for (int i = 0; i < move_pool.Count; i++)
            {
                SLIME_STATE temp = move_pool[i];
                int k = UnityEngine.Random.Range(0, move_pool.Count);
                move_pool[i] = move_pool[k];
                move_pool[k] = temp;
            }
        }

        SLIME_STATE move = move_pool[0];
        move_pool.RemoveAt(0);
        _GoToState(move);
    }

	/// <summary>
	/// Waits more than 1 s of walking or turning before deciding again; animation event 2 can
	/// trigger the same decision earlier.
	/// </summary>
	private void _STATE_ApproachingOrTurning()
	{
		if(_wait_time <= 1f)
		{
			return;
		}
		_DoAttackOrMoveAgain();
	}

	/// <summary>
	/// Ends an attack once the negative start value set by its _2 state has counted up past zero.
	/// </summary>
	private void _STATE_Attacking()
	{
        if (_wait_time > 0f)
		{
			_GoToState(SLIME_STATE.IDLE);
		}
	}
	
	
	/// <summary>
	/// Fires five acid projectiles in a fan from 1.5 above the centre. i = 0 to 4 gives velocities
	/// (-12,3), (-5,5), (0,7), (5,5) and (12,3). The third SetMovement argument is 70 for a
	/// rightward velocity and 110 otherwise, including the straight-up shot.
	/// </summary>
	private void _CreatePoisonOozes()
	{
        Vector2 velocity;
        ProjectileLogic PL_ScriptA;
		Vector3 pos = new Vector3(_transform.position.x,
								  _transform.position.y + 1.5f,
			                      0f);
		for (int i = 0; i < 5; i++)
		{
			PL_ScriptA = PT2.item_gen.SummonProjectile(pos);
            PL_ScriptA.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_ACID_SPIT);
			if (i == 2)
			{
				velocity = new Vector2(0f, 7f);
			}
			else if (i % 2 == 1)
			{
				velocity = new Vector2(-10f + 5f * i, 5f);
			}
			else
			{
				velocity = new Vector2(-12f + 6f*i, 3f);
			}
			PL_ScriptA.SetMovement(
				ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, 
				velocity, 
				velocity.x > 0 ? 70 : 110,
				0f, 
				-20f,
				true,
				0f,
				0f);
		}
	}
    
    /// <summary>
    /// When a whip connects on the hurtbox layer while the plan is still WHIP_1, the boss chains
    /// into SPIKE_COMBO, a follow-up spike.
    /// </summary>
    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
		if(_current_action == SLIME_STATE.WHIP_1 && 
		   attack_result.collided_layer_mask == GL.mask_HURTBOX) 
        {
			_GoToState(SLIME_STATE.SPIKE_COMBO);
		}
    }
	
    /// <summary>
    /// Handles named messages. Each life-bar message creates the bar only once, in slot 0, 1 or 2,
    /// and sets a sort order. hp is cast to float so that 75 of 150 gives 0.5 rather than integer
    /// 0.
    /// </summary>
    public void InformStringEvent(string message)
    {
        if (message == "awaken")
        {
            _GoToState(SLIME_STATE.RISING_1);
        }
        else if (message == "get_life_bar")
        {
            if (_my_health_bar == null)
            {
                _my_health_bar = PT2.item_gen.GetEnemyHealthBar(0, "ff0000", ((float)hp) / max_hp, true, false);
            }
            GL.ResolveSpriteRenderOrder(this._sprite, "game_objects,34");
        }
        else if (message == "get_life_bar2")
        {
            if (_my_health_bar == null)
            {
                _my_health_bar = PT2.item_gen.GetEnemyHealthBar(1, "ff0000", ((float)hp) / max_hp, true, false);
            }
            GL.ResolveSpriteRenderOrder(this._sprite, "game_objects,32");
        }
        else if (message == "get_life_bar3")
        {
            if (_my_health_bar == null)
            {
                _my_health_bar = PT2.item_gen.GetEnemyHealthBar(2, "ff0000", ((float)hp) / max_hp, true, false);
            }
            GL.ResolveSpriteRenderOrder(this._sprite, "game_objects,33");
        }
        else if (message == "mod_big")
        {
            // Switches to the large profile after setup: 200 hp, scale 1.5 and anuri ranges, and
            // the body is raised half a unit; defence and whip stats stay as initialised.
            max_hp = hp = 200;
            _scale = 1.5f;
            _is_anuri_type = true;
            this._transform.localScale = _scale * Vector3.one;
            this._transform.position = new Vector3(_transform.position.x,
                                                   _transform.position.y + 0.5f);
            GL.ResolveSpriteRenderOrder(this._sprite, "game_objects,30");
        }
        else if (message == "throw_left")
        {
            // A launch of 5 sideways and 6 upward; gravity, and ground friction while asleep, take
            // over from here.
            _velocity = new Vector3(-5f, 6f, 0f); //to the left
        }
        else if (message == "throw_right")
        {
            _velocity = new Vector3(5f, 6f, 0f); //to the right
        }
    }

	public void InformEvent(int event_id)
	{
		//events may be fired from the sprite animations to tell the enemy that
		//it is in a position to do something
		switch(event_id)
		{
		case -1 : //this one is fired from the animation which tells it to go to Idle state
			
			this._GoToState(SLIME_STATE.IDLE);

			break;
		case -2 : //shake and flash red
			PT2.juicer.J_ShakeAdvanced(_sprite.transform,
			                           Vector3.zero,
			                           1.5f,
			                           0.0625f, 0, false, LeanTweenType.linear);
			
            PT2.juicer.J_BCFlashAdvanced(this._sprite,
                                  false,
                                  Color.red,
                                  GL.C_HexToColor(this._slime_color),
                                  1.5f,
                                  4,
                                  LeanTweenType.linear);
			
            break;
		case 0 : //go to idle
			
			this._anim.SetInteger(GL.anim, 0);
			
			break;
		// Flips the current facing by swapping the sign of x scale between positive and flipped_x.
		case 1 : //turn
			//uses information from localscale x to determine which way it will turn
			if(this._transform.localScale.x > 0f)
			{
				this._transform.localScale = this._scale * GL.flipped_x;
			}
			else
			{
				this._transform.localScale = _scale * Vector3.one;
			}
			
			break;
		case 2 : //move again
			this._DoAttackOrMoveAgain();
			break;
			
		case 3 : //activate hitbox
			PT2.sound_g.PlayUncommonSfx("p1_slime_attack", _transform.position, 1f, 0.7f, 1f);
			
			// knock back angle follows the facing direction
			this._hitbox.attack_stats.knock_back_angle = this._transform.localScale.x > 0f ? 155f : 25f;
			this._hitbox.attack_stats.multi_directional_knock = false;
			// The hitbox is active for 0.1 s.
			this._hitbox.Activate(0.1f, 0f);
			//a realistic splash to mimic a heavy slamming drippy object on the ground
			Vector3 end_pos = this._is_anuri_type ? 
				new Vector3(this._transform.position.x + (this._transform.localScale.x < 0 ? 19.5f : -19.5f), 
				            this._transform.position.y - 0.5f, 0f) :
				new Vector3(this._transform.position.x + (this._transform.localScale.x < 0 ? 13f : -13f), 
				            this._transform.position.y - 0.5f, 0f);

			// Splashes are evenly spaced along that line, since 13 / 4 and 19.5 / 6 both give 3.25
			// units, e.g. offsets 3.25, 6.5, 9.75 and 13. Where no water splash is made, a cloud
			// particle is emitted instead.
			int REPEAT = this._is_anuri_type ? 6 : 4;
			for (int k = 1; k <= REPEAT; k++)
			{
				Vector3 middle_pos = Vector3.Lerp(this._transform.position, end_pos, k / (float)REPEAT);
				if (!GL.E_GenerateWaterSplash(middle_pos, 
				                                   1, true, 141, 1f, 0.40f, DIRECTION.UP))
				{
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, 
				                           middle_pos, 1, Vector2.one, DIRECTION.UP);
				}
			}
			break;
		case 4 : //end hitbox
			PT2.juicer.J_ShakeAdvanced(_sprite.transform,
			                           Vector3.zero,
			                           0.5f,
			                           0.03125f, 0, true, LeanTweenType.linear);
			break;
		case 5 : //adjust x direction only
			// Faces the player: flipped_x when the player is to the right, positive scale
			// otherwise.
			if(PT2.gale_script.GetTransform().position.x > this._transform.position.x)
			{
                _transform.localScale = _scale * GL.flipped_x;
			}
			else
			{
				this._transform.localScale = _scale * Vector3.one;
			}
			break;
		case 6 : //instantiate spike
            // The spike hit lasts 0.1 s at the body centre. For the stats, poison takes precedence
            // over anuri, while the box size checks mini first: 3.02 for mini, 5.34 for anuri,
            // else 3.56.
            string atk_name = this._is_poison_type ? "p1_slime_boss_spike2" : 
                              this._is_anuri_type  ? "p1_slime_boss_spike3" : "p1_slime_boss_spike1";
			PT2.item_gen.BorrowHitbox(0.1f, false,
			                                 this._transform.position,
			                  this._is_mini_type ? new Vector2(3.02f, 3.02f) :
			                  this._is_anuri_type ? new Vector2(5.34f, 5.34f) :
			                  new Vector2(3.56f, 3.56f),
			                  DB.AT_map[atk_name]);
            break;
        case 7: //spike sfx
            PT2.sound_g.PlayUncommonSfx("slime_boss_spike", _transform.position, 1f, 0.35f, GL.M_RandomPitch(1f, 0.1f));
            break;
        case 8: //whip sfx
            PT2.sound_g.PlayUncommonSfx("slime_boss_whip", _transform.position, 1f, 0.35f, GL.M_RandomPitch(1f, 0.1f));
            break;
        case 9: //footstep sfx
            PT2.sound_g.PlayUncommonSfx("slime_boss_move", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
            break;
        case 10: 
            PT2.juicer.J_ShakeAdvanced(_sprite.transform,
			                           Vector3.zero,
			                           0.7f,
			                           0.03125f, 0, false, LeanTweenType.linear);
            break;
        case 11: //shoot ooze
			PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 1f, 0.17f, 2, 1, true);
			// Spawns 1 unit ahead and 1 up (1.5 and 1.5 for the anuri type), using negative x
			// scale as facing right.
			float pos_x = _is_anuri_type ?
						  (_transform.localScale.x < 0f ? _transform.position.x + 1.5f : _transform.position.x - 1.5f) :
						  (_transform.localScale.x < 0f ? _transform.position.x + 1f : _transform.position.x - 1f);
			Vector3 pos = new Vector3(pos_x, _transform.position.y + (_is_anuri_type ? 1.5f : 1f), 0f);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, pos, 6, .3f * Vector2.one, DIRECTION.NONE, _slime_color);
            PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1f, 0.4f, 1f);

            float delta_vel_x;
            bool orientation_right = this._transform.localScale.x < 0f;
			// Fires three spit projectiles. For k = 0, 1 and 2, forward speeds are 6, 12 and 18
			// and upward speeds 5, 6 and 7. Poison and mini types use the second spit type. The
			// seventh SetMovement argument is 12, 18 and 24, with its sign opposite the facing.
			for (int k = 0; k < 3; k++)
			{
				ProjectileLogic PL_ScriptF = PT2.item_gen.SummonProjectile(pos);
				PL_ScriptF.SetProjectileType(this._is_poison_type ? ProjectileLogic.PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_2 :
				                            this._is_mini_type ? ProjectileLogic.PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_2 :
				                            ProjectileLogic.PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_1);
                delta_vel_x = orientation_right ? 6f * (k + 1) : -6f * (k + 1);
				Vector2 vel = new Vector2(delta_vel_x, 5f + k*1);
				PL_ScriptF.SetMovement(
					ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, 
					vel, 
					vel.x > 0 ? 70 : 110,
					360f * UnityEngine.Random.value, 
					-20,
					orientation_right,
					orientation_right ? -(12f + k*6) : 12f + k*6,
                    0);
			}
			break;
		}
	}
	
	/// <summary>
	/// Applies a hit: shows the damage, splashes, lowers hp, updates the bar if present and wobbles
	/// the sprite. Returns true only on a hit that leaves hp at zero or below; in that case the bar
	/// is removed, both boxes are switched off and DYING begins.
	/// </summary>
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		PT2.item_gen.DisplayNumber(this._transform.position,
		                 attack_result.final_damage_transferred,
		                 DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, 
		                       this._transform.position, 6, Vector2.one * 0.5f, DIRECTION.NONE, _slime_color);
		this.hp -= attack_result.final_damage_transferred;
		if(this._my_health_bar != null) //check to see if the health bar still exists
		{
			this._my_health_bar.UpdateHealth(hp, max_hp, true);
		}
        PT2.juicer.J_ScaleSineWobble(this._sprite.transform, 0.15f, 0.12f, 1, LeanTweenType.linear);
		
		if(hp <= 0)
		{
            if (this._my_health_bar != null) //check to see if the health bar still exists
			{
                this._my_health_bar.Exit();
                _my_health_bar = null;
			}
					this._hitbox.Deactivate(0f);
			this._hurtbox.Activate(false, 0f, 0f);
			this._GoToState(SLIME_STATE.DYING);
			return true;
		}
		return false;
	}
	/// <summary>
	/// Drips every 7th tick. At 2.3 s it runs the finale: poison and mini types burst acid, loot
	/// drops only when there is no defeated command, the object code and defeated command go to the
	/// save file, and effects play.
	/// </summary>
	private void _STATE_Dying()
	{
        _misc_counter++;
        if(_misc_counter % 7 == 0)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, 
                                   this._transform.position, 1, Vector2.one, DIRECTION.NONE, _slime_color);
        }
		
		if(this._wait_time < 2.3f)
		{
			return;
		}

		if(this._is_poison_type || this._is_mini_type)
		{
            PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1f, 0.4f, 1f);
			this._CreatePoisonOozes();
		}
		if (this._defeated_GIS == null)
        {
            PT2.item_gen.DropLoot(this._transform.position, "P1_SLIME_BOSS");
		}
		
		PT2.save_file.OC_WriteAndDoGisCmd(this._object_code, this._defeated_GIS, this._transform.position);
		
		Vector3 pos = new Vector3(this._transform.position.x,
								  this._transform.position.y + 3,
			                      0f);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, pos, 12, 2f * Vector2.one, DIRECTION.NONE, _slime_color);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_BIG, pos, 8, 2f * Vector2.one, DIRECTION.NONE, _slime_color);
        PT2.camera_control.ActionShake(0.25f, 0.0625f, 2, 0, false);
        PT2.juicer.DEPREC_J_BurstLight(Color.white, this._transform.position, 8f, 6f, 6f, -2f, 35f, LeanTweenType.easeOutQuad, null);
		
		// Clearing StateFn stops the finale from repeating on later ticks; gravity still applies
		// until the object is recycled one second later.
		this.StateFn = null;
        LeanTween.SafeDelayedCall(1f, _Exit);
	}
	
	private void _Exit()
	{
        this.gameObject.Recycle();
	}
	
	/// <summary>
	/// Order matters: the timer advances before the state runs, so a state change made here starts
	/// the next tick from zero plus one step. Inside FixedUpdate, Time.deltaTime returns the fixed
	/// step. Vertical speed is zeroed after floor or ceiling contact so that gravity does not build
	/// up while standing.
	/// </summary>
	private void FixedUpdate()
	{
		this._wait_time += Time.deltaTime;
		if(this.StateFn != null)
		{
			this.StateFn();
		}
		this._velocity.y += _gravity * Time.deltaTime;
		if(this._velocity.y < SlimeBossLogic._terminal_vy)
		{
			this._velocity.y = SlimeBossLogic._terminal_vy;
		}
        this._mover2.Move(this._velocity * Time.deltaTime);
		if(this._mover2.collision_info.above || this._mover2.collision_info.below)
		{
			this._velocity.y = 0f;
		}
	}
}
