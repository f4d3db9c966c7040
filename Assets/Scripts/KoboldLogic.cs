/*
 * Drives a pooled enemy that warps between a fixed set of points, shoots three-bullet spreads and
 * throws arcing bombs at the player, or runs a scripted two-phase ambush. FixedUpdate adds elapsed
 * time, runs whichever state function StateFn holds, then applies gravity and moves through
 * Mover2. _GoToState is the only path that resets the per-state timers and counters, sets the
 * animation and picks the next state function. Animation events arrive as strings in
 * InformStringEvent, and hits arrive in ReceiveAttackResult, which either finishes the kobold or
 * forces the HURT state. Initialize_Kobold must run after Awake on every spawn, because the object
 * is recycled.
 */
using System;
using UnityEngine;

public class KoboldLogic : MonoBehaviour, IOwnHurtbox, IMessageInterface
{
	// Components
	private BoxCollider2D _platbox;
	private Hurtbox _hurtbox;
	/// <summary>
	/// Holds the current per-tick behaviour; null means the kobold only falls and moves, as in the
	/// ambush setup until "start_ambush" arrives.
	/// </summary>
	private Action StateFn;
	private Mover2 _mover2;
	private Animator _anim;
	private SpriteRenderer _sprite;
	private Transform _transform;
	private Transform _gale_transform;
	
	// Position Data
	private int hp;
	
	// Motion Data
	private Vector3 _velocity;
	/// <summary>
	/// Seconds spent in the current state, advanced in FixedUpdate and zeroed by _GoToState.
	/// </summary>
	private float _wait_time;
	/// <summary>
	/// Counts FixedUpdate ticks inside the current state and drives the timed steps of each state.
	/// The two ambush states also clear it themselves.
	/// </summary>
	private int _misc_counter;
	/// <summary>
	/// Counts warps since the last hit or panic; a fourth warp in a row turns into a panicked run
	/// instead.
	/// </summary>
	private int _warp_burnout_counter;
	/// <summary>
	/// In normal play this counts choices made while the player was over 15 units away. In ambush
	/// mode it counts the spear waves still to clear, starting at 5.
	/// </summary>
	private int _num_times_gale_was_far;
	/// <summary>
	/// In normal play this counts attacks since the last warp. In ambush mode it counts the bow
	/// waves still to clear, starting at 5.
	/// </summary>
	private int _num_attacks_at_curr_pos;
	/// <summary>
	/// Index into the split _movement_locations list of the point last warped to; that point gets
	/// zero weight in the next warp. -1 excludes none.
	/// </summary>
	private int _prev_warp_index;
	private bool _spotted_player;
	
	// GIS
	private string _movement_locations;
	/// <summary>
	/// _object_code and _defeated_GIS are passed to the save file on defeat.
	/// </summary>
	private string _object_code;
	private string _defeated_GIS;

	// Gravity data
	private float _gravity;
	/// <summary>
	/// Downward speed is clamped to this each tick, so falls never exceed 15 units per second.
	/// </summary>
	private float _terminal_vy;

	// Special UI
	private EnemyHealthHudLogic _my_health_bar;
	
	void Awake()
	{
		// Awake must run before Initialize_Kobold, which needs _sprite and _anim. Registering as
		// the SpriteEventScript client lets animation events reach InformStringEvent.
		_mover2 = GetComponent<Mover2>();
		_transform = transform;
		_platbox = GetComponent<BoxCollider2D>();
		_hurtbox = GetComponentInChildren<Hurtbox>();
		_anim = GetComponentInChildren<Animator>();
		_sprite = _anim.GetComponent<SpriteRenderer>();
		_sprite.GetComponent<SpriteEventScript>().client = this;
	}
	
	// Use this for initialization
	void Start ()
	{
		// Start runs once per object, so only the fixed tag, collision rule, hurtbox and collider
		// sizes are set here. Per-spawn values are reset in Initialize_Kobold.
		gameObject.tag = GL.tag_enemy_ghost;
		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);

		_hurtbox.defense = 1;
		_gravity = -38f;
		_terminal_vy = -15f;

		// Hurtbox
		_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
		_hurtbox.SetColliderSize(new Vector2(1f, 2f), Vector2.zero);
		_hurtbox.poise = 1f;

		// Movement Collider
		_platbox.size = new Vector2(0.75f, 2f);
		_platbox.offset = Vector2.zero;
	}

	/// <summary>
	/// Resets every per-spawn value, because the object is reused from a pool. A null
	/// special_instructions value starts normal behaviour from the nearest warp point, and
	/// "dungeon_ambush_logic" starts the ambush setup. Any other value throws.
	/// </summary>
	public void Initialize_Kobold(string object_code, string defeated_GIS, string movement_locations, string special_instructions)
	{
		_object_code = object_code;
		_defeated_GIS = defeated_GIS;
		_movement_locations = movement_locations;
		_gale_transform = PT2.gale_script.GetTransform();

		// Recycle resets
		_sprite.transform.localEulerAngles = Vector3.zero;
		
		hp = 45;
		_velocity = Vector3.zero;
		_warp_burnout_counter = 0;
		_num_attacks_at_curr_pos = 0;
		_num_times_gale_was_far = 0;
		_spotted_player = false;
		// _GoToState below sets _wait_time back to 0.
		_wait_time = -1f + 0.25f * UnityEngine.Random.value;
		_my_health_bar = null;
		if (special_instructions == null)
		{
			_SetInitialWarpIndex();
			_GoToState(KOBOLD_STATE.IDLE);
		}
		else if (special_instructions == "dungeon_ambush_logic")
		{
			// -1 means the first warp after the ambush may land on any point.
			_prev_warp_index = -1;
			_GoToState(KOBOLD_STATE.DUNGEON_AMBUSH_LOGIC);
		}
		else
		{
			throw (new System.Exception("Unrecognized command requested of Kobold : " + special_instructions));
		}
	}
	
	/// <summary>
	/// Every transition zeroes _wait_time and _misc_counter, so each state's timing starts fresh.
	/// WARP either leads to _STATE_WarpingOrHurting or, after more than three warps without a hit,
	/// to _STATE_PanickedRun.
	/// </summary>
	private void _GoToState(KOBOLD_STATE new_state)
	{
		_wait_time = 0f;
		_misc_counter = 0;
		_anim.speed = 1f;
		
		switch(new_state)
		{
		case KOBOLD_STATE.HURT :
			_spotted_player = true;
			_warp_burnout_counter = 0;
			_anim.SetInteger(GL.anim, (int) P1_ANIM_KOBOLD.HURT);
			// HURT and WARP share one state function, which flashes, waits 0.65 s and then
			// relocates.
			StateFn = _STATE_WarpingOrHurting;
			break;
		case KOBOLD_STATE.IDLE :
			_anim.SetInteger(GL.anim, (int) P1_ANIM_KOBOLD.IDLE);
			StateFn = _STATE_Idle;
			break;
		case KOBOLD_STATE.WARP :
			_warp_burnout_counter++;
			_anim.SetInteger(GL.anim, (int) P1_ANIM_KOBOLD.WARNUP);
			PT2.sound_g.PlayUncommonSfx("p1_kobold_warp1", _transform.position, 1f, 0.5f, 1f, 0f);
			if (_warp_burnout_counter > 3)
			{
				_warp_burnout_counter = 0;
				_prev_warp_index = -1;
				StateFn = _STATE_PanickedRun;
			}
			else
			{
				_num_attacks_at_curr_pos = 0;
				StateFn = _STATE_WarpingOrHurting;
			}
			break;
		case KOBOLD_STATE.SHOOTING :
			_num_attacks_at_curr_pos++;
			_anim.SetInteger(GL.anim, (int) P1_ANIM_KOBOLD.SHOOT_PREP);
			PT2.sound_g.PlayUncommonSfx("p1_kobold_draw", _transform.position, 1f, 0.5f, 1f, 0f);
			StateFn = _STATE_Shooting;
			break;
		case KOBOLD_STATE.GRENADING :
			_num_attacks_at_curr_pos++;
			_anim.SetInteger(GL.anim, (int) P1_ANIM_KOBOLD.THROW);
			StateFn = _STATE_Grenading;
			break;
		case KOBOLD_STATE.DUNGEON_AMBUSH_LOGIC :
			_anim.SetInteger(GL.anim, (int) P1_ANIM_KOBOLD.IDLE);
			// Both counters start at 5 waves each, and hp is set to their sum, 10, which is the
			// total the ambush health bar is measured against in InformStringEvent.
			_num_times_gale_was_far = 5;
			_num_attacks_at_curr_pos = 5;
			hp = _num_times_gale_was_far + _num_attacks_at_curr_pos;
			_spotted_player = false;
			StateFn = null;
			break;
		}
	}

	// Level-specfic behavior
	private void _STATE_DungeonAmbushLogic()
	{
		// Runs its checks only every 50th tick. Each check that finds no bow knights (or no spear
		// knights) spawned replays a stored GIS instruction chosen by how many waves remain.
		_misc_counter++;
		if (_misc_counter < 50)
		{
			return;
		}
		_misc_counter = 0;

		int bows_alive = LevelBuildLogic.prefabs_in_memory["EnemyBowKnight"].CountSpawned();
		int spears_alive = LevelBuildLogic.prefabs_in_memory["EnemySpearKnight"].CountSpawned();
		// Bow waves: a count of 5 replays entry 8, a count of 4 or 3 replays entry 7, and a count
		// of 2 or 1 replays entries 6 and 5.
		if (bows_alive == 0 && _num_attacks_at_curr_pos > 0)
		{
			if (_num_attacks_at_curr_pos == 5)
			{
				PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[8], Vector3.zero);
			}
			else if (_num_attacks_at_curr_pos == 4)
			{
				PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[7], Vector3.zero);
			}
			else if (_num_attacks_at_curr_pos == 3)
			{
				PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[7], Vector3.zero);
			}
			else
			{
				PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[6], Vector3.zero);
				PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[5], Vector3.zero);
			}
		}

		// Spear waves: a count of 5 or 2 replays entries 1 and 2, and a count of 3 replays entry
		// 4. Counts 4 and 1 replay nothing.
		if (spears_alive == 0 && _num_times_gale_was_far > 0)
		{
			if (_num_times_gale_was_far == 5)
			{
				PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[1], Vector3.zero);
				PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[2], Vector3.zero);
			}
			else if (_num_times_gale_was_far == 3)
			{
				PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[4], Vector3.zero);
			}
			else if (_num_times_gale_was_far == 2)
			{
				PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[1], Vector3.zero);
				PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[2], Vector3.zero);
			}
		}

		// Once both knight types are gone and both counters are zero, the health bar is removed,
		// hp is raised to 65 and phase two begins.
		if (bows_alive == 0 && spears_alive == 0 && _num_times_gale_was_far == 0 && _num_attacks_at_curr_pos == 0)
		{
			if (_my_health_bar != null)
			{
				_my_health_bar.Exit();
				_my_health_bar = null;
			}
			_misc_counter = 0;
			hp = 65;
			StateFn = _STATE_DungeonAmbushLogic2;
		}
	}

	// Level special
	private void _STATE_DungeonAmbushLogic2()
	{
		// Timed by ticks: a howl at tick 150, a FLIP_ON to puzzle channel 3 at tick 250, then at
		// tick 300 the kobold turns aggressive and warps.
		_misc_counter++;
		if (_misc_counter == 150)
		{
			PT2.sound_g.PlayGlobalUncommonSfx("p1_kobold_howl", 1f, 1f, 2);
		}
		if (_misc_counter == 250)
		{
			LevelBuildLogic.BroadcastPuzzleMsg(3, PUZZLE_MSG.FLIP_ON);
		}
		if (_misc_counter == 300)
		{
			_spotted_player = true;
			_warp_burnout_counter = 0;
			_GoToState(KOBOLD_STATE.WARP);
		}
	}
	
	/// <summary>
	/// Friction applies only on the ground. The remaining checks run once every 10 ticks.
	/// </summary>
	private void _STATE_Idle()
	{
		if (_mover2.collision_info.below)
		{
			_velocity.x *= 0.85f;
		}
		_misc_counter++;
		if (_misc_counter < 10)
		{
			return;
		}
		_misc_counter = 0;

		// Warp according to last known location of player
		float distance = Vector2.Distance(_gale_transform.position, _transform.position);
		// A player within 4.5 units always makes the kobold warp away, whether or not it has
		// spotted them.
		if (distance < 4.5f)
		{
			_GoToState(KOBOLD_STATE.WARP);
			return;
		}
		_transform.localScale = (_gale_transform.position.x > _transform.position.x) ? Vector3.one : GL.flipped_x;
		
		// New Ground Action selection
		if (_spotted_player)
		{
			// Once the player has been spotted, an action is picked only after 0.5 s in idle.
			// Grenading sets _wait_time to -2 before idling, which stretches that wait to 2.5 s.
			if (_wait_time > 0.5f)
			{
				_ChooseNextAction();
			}
			return;
		}

		// Spot picker
		Collider2D other =  GL.E_SightBox(_transform.position, new Vector2(10f, 8f), (_transform.localScale.x > 0f)? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER);
		if (other != null)
		{
			_spotted_player = true;
			// Aggro sound and debug
			PT2.item_gen.DisplaySymbol(_transform.position + Vector3.up, DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);
			PT2.sound_g.PlayCommonSfx(199, _transform.position, 1f, 0.5f);
			_ChooseNextAction();
		}
	}

	private void _STATE_PanickedRun()
	{
		// The steps are timed by ticks: smoke at tick 40, a small hop at tick 55, and at tick 80
		// it flees at 7 units per second away from the player.
		_misc_counter++;
		if (_misc_counter == 40)
		{
			// Poof and jump
			PT2.juicer.J_LingeringSmoke(_transform.position, 0.31f, 1f, 10f, GL.black_color, false);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, GL.orange_color);
			PT2.sound_g.PlayUncommonSfx("wrecker_grenade_off", _transform.position, 1f, 0.3f);
		}
		if (_misc_counter == 55)
		{
			// Jump
			_velocity.y = 4f;
			PT2.item_gen.DisplaySymbol(new Vector3(_transform.position.x, _transform.position.y + 1f, 0f), DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);
		}
		if (_misc_counter == 80)
		{
			// Run Away!
			_anim.SetInteger(GL.anim, (int) P1_ANIM_KOBOLD.RETREAT);
			PT2.sound_g.PlayUncommonSfx("p1_kobold_retreat", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f), 0f);
			if (_gale_transform.position.x < _transform.position.x)
			{
				_velocity.x = 7f;
				_transform.localScale = Vector3.one;
			}
			else
			{
				_velocity.x = -7f;
				_transform.localScale = GL.flipped_x;
			}
		}
		// Cone trail on ticks 84, 96, 108 and so on, until 3.5 s have passed and it stops and
		// idles.
		if (_misc_counter > 83 && (_misc_counter % 12) == 0)
		{
			// Put up a trail of cones
			PT2.p_g.NEWTYPE_BitsConicalBlast(9, 90f, 180f, 1, new Vector3(_transform.position.x, _transform.position.y + 0.5f, 0f), "00ffff", 15f, 10f, true);
		}
		if (_wait_time > 3.5f)
		{
			// Stop
			_velocity.x = 0f;
			_GoToState(KOBOLD_STATE.IDLE);
		}
	}

	/// <summary>
	/// Grounded friction, a colour flash at tick 25, then after 0.65 s it relocates and returns to
	/// idle.
	/// </summary>
	private void _STATE_WarpingOrHurting()
	{
		if (_mover2.collision_info.below)
		{
			_velocity.x *= 0.85f;
		}
		_misc_counter++;
		if (_misc_counter == 25)
		{
			PT2.juicer.J_BCFlashAdvanced(_sprite, false, GL.C_HexToColor("a863db", 188), Color.white);
		}
		if (_wait_time > 0.65f)
		{
			_ChooseWarpLocation();
			_GoToState(KOBOLD_STATE.IDLE);
		}
	}
	
	private void _STATE_Shooting()
	{
		if (_mover2.collision_info.below)
		{
			_velocity.x *= 0.85f;
		}
		_misc_counter++;
		// Between ticks 25 and 75, every 5th tick re-aims the shooting animation at one of 8 angle
		// sectors and turns to face the player. Lasers fire at tick 75, and the state ends after
		// 2.25 s.
		if (_misc_counter > 24 && _misc_counter < 76 && (_misc_counter % 5) == 0)
		{
			// Target the player
			Vector3 player_pos = _gale_transform.position;
			float angle = GL.M_Vector2ToAngle(player_pos - _transform.position);
			int angle_quad = GL.M_AngleToQuadrant(angle, 8);
			if (angle_quad == 0 || angle_quad == 4)
			{
				// Side View
				_anim.SetInteger(GL.anim, (int) P1_ANIM_KOBOLD.SHOOT_SIDE);
			}
			else if (angle_quad == 1 || angle_quad == 3)
			{
				// Angled View
				_anim.SetInteger(GL.anim, (int) P1_ANIM_KOBOLD.SHOOT_ANGLED);
			}
			else if (angle_quad == 5 || angle_quad == 7)
			{
				// Angled Downward View
				_anim.SetInteger(GL.anim, (int) P1_ANIM_KOBOLD.SHOOT_DOWN);
			}
			else if (angle_quad == 2)
			{
				// Orthogonal Upward View
				_anim.SetInteger(GL.anim, (int) P1_ANIM_KOBOLD.SHOOT_UP);
			}
			else
			{
				// Orthogonal Downward View
				_anim.SetInteger(GL.anim, (int) P1_ANIM_KOBOLD.SHOOT_STRAIGHT_DOWN);
			}
			_transform.localScale = (player_pos.x > _transform.position.x) ? Vector3.one : GL.flipped_x;
		}
		if (_misc_counter == 50)
		{
			PT2.juicer.J_ShakeAdvanced(_sprite.transform);
		}
		if (_misc_counter == 75)
		{
			_ShootLasers();
			PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.25f, 10f, 1);
		}
		if (_misc_counter == 100)
		{
			_anim.SetInteger(GL.anim, (int) P1_ANIM_KOBOLD.PUTAWAY);
		}
		if (_wait_time > 2.25f)
		{
			_GoToState(KOBOLD_STATE.IDLE);
		}
	}

	/// <summary>
	/// The bomb itself is thrown by the "prep_grenade" and "throw_grenade" animation events; this
	/// state only waits for the animation to finish.
	/// </summary>
	private void _STATE_Grenading()
	{
		if (_wait_time > 1.111f)
		{
			_GoToState(KOBOLD_STATE.IDLE);
			_wait_time = -2f; // Enough to circumvent the extra 0.25f distance wait
		}
	}

	/// <summary>
	/// Picks shoot, grenade or warp by weighted random choice, with weights set by distance. For
	/// example, at 10 units the weights are warp 25, shoot 80 and grenade 80. A ceiling within 3
	/// units above halves grenade to 40, so the total is 145. A roll of 0.5 gives 72.5, which is
	/// below 80, so it shoots.
	/// </summary>
	private void _ChooseNextAction()
	{
		// Base sum is 30
		float sum_shoot = 10f;
		float sum_grenade = 10f;
		float sum_warp = 10f;

		// Calculations
		float player_distance = Vector2.Distance(_gale_transform.position, _transform.position);
		if (player_distance > 12f)
		{
			sum_warp = 0f;
			sum_shoot = 100f;
			sum_grenade = 100f;
		}
		else if (player_distance > 9f)
		{
			sum_warp = 25f;
			sum_shoot = 80f;
			sum_grenade = 80f;
		}
		else if (player_distance > 6f)
		{
			sum_warp = 50f;
			sum_shoot = 50f;
			sum_grenade = 50f;
		}
		else if (player_distance > 3f)
		{
			sum_warp = 80f;
			sum_shoot = 20f;
			sum_grenade = 20f;
		}
		else
		{
			sum_warp = 120f;
			sum_shoot = 10f;
			sum_grenade = 10f;
		}

		// Anger up
		if (_num_attacks_at_curr_pos > 10)
		{
			// More than 10 attacks since the last warp adds 200 to the warp weight, making a warp
			// very likely.
			sum_warp += 200f;
		}

		// Calm down
		if (player_distance > 15f)
		{
			// Play dumb after player was far
			_num_times_gale_was_far++;
			// After more than five choices with the player beyond 15 units, the kobold stops
			// treating the player as spotted and returns to searching with its sight box.
			if (_num_times_gale_was_far > 5)
			{
				_spotted_player = false;
			}
		}

		// Shield
		if (Physics2D.Linecast(_transform.position, new Vector2(_transform.position.x, _transform.position.y + 3f), GL.mask_GROUND))
		{
			sum_grenade = sum_grenade / 2f;
		}

		// Excecute behavior
		float seg1 = UnityEngine.Random.value * (sum_shoot + sum_grenade + sum_warp);
		if (seg1 < sum_shoot)
		{
			_GoToState(KOBOLD_STATE.SHOOTING);
		}
		else if (seg1 < sum_shoot + sum_grenade)
		{
			_GoToState(KOBOLD_STATE.GRENADING);
		}
		else
		{
			_GoToState(KOBOLD_STATE.WARP);
		}
	}

	/// <summary>
	/// Starts at the warp point nearest the kobold's spawn position. On a tie the earlier index
	/// wins because the comparison is strict. The list must hold at least one entry.
	/// </summary>
	private void _SetInitialWarpIndex()
	{
		// Search the closest warp
		string[] raw_locations = _movement_locations.Split(',');
		float closest_d = Vector2.Distance(_transform.position, PT2.GIS_ParseVec(raw_locations[0]));
		int hoop_index = 0;
		for (int i = 1; i < raw_locations.Length; i++)
		{
			float potential_d = Vector2.Distance(_transform.position, PT2.GIS_ParseVec(raw_locations[i]));
			if (potential_d < closest_d)
			{
				closest_d = potential_d;
				hoop_index = i;
			}
		}

		_prev_warp_index = hoop_index;
	}
	
	/// <summary>
	/// Each point is weighted by its distance from the player, so farther points are likelier, and
	/// the previous point gets weight 0. Example: with weights [2, 0, 8] and a roll of 5, index 0
	/// fails (5 is not below 2) and leaves 3, index 1 is skipped, and index 2 wins (3 is below 8).
	/// </summary>
	private void _ChooseWarpLocation()
	{
		// Parse the warp locations
		string[] raw_locations = _movement_locations.Split(',');
		float[] distances_of_warp_locations = new float[raw_locations.Length];
		float total_distance = 0f;
		for (int i = 0; i < raw_locations.Length; i++)
		{
			if (_prev_warp_index == i)
			{
				distances_of_warp_locations[i] = 0f;
			}
			else
			{
				distances_of_warp_locations[i] = Vector2.Distance(_gale_transform.position, PT2.GIS_ParseVec(raw_locations[i]));
			}
			total_distance += distances_of_warp_locations[i];
		}

		// Choose a random, weighted location
		float seg1 = UnityEngine.Random.value * total_distance;
		for (int i = 0; i < distances_of_warp_locations.Length; i++)
		{
			if (distances_of_warp_locations[i] != 0f && seg1 < distances_of_warp_locations[i])
			{
				_prev_warp_index = i;
				break;
			}
			seg1 -= distances_of_warp_locations[i];
		}

		// Only a kobold with no previous point can leave the loop without a choice; in that case
		// it falls back to the last point.
		if (_prev_warp_index == -1)
		{
			_prev_warp_index = distances_of_warp_locations.Length - 1;
		}

		// Create the starting effect
		Vector3 departure_point = _transform.position;
		// Go There!
		_transform.position = PT2.GIS_ParseVec(raw_locations[_prev_warp_index]) + new Vector3(0f, 0.5f, 0f);
		_transform.localScale = (_gale_transform.position.x > _transform.position.x) ? Vector3.one : GL.flipped_x;

		// Create a paricle trail
		PT2.sound_g.PlayUncommonSfx("p1_kobold_warp2", _transform.position, 1f, 0.5f);
		PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.P1_WARP_EFFECT, departure_point, _transform.position);
		// Smoke is placed at eighths of the path, from the departure point (i=0) up to 7/8 of the
		// way, so none lands on the arrival point.
		for (int i = 0; i < 8; i++)
		{
			Vector3 smoke_point = Vector3.Lerp(departure_point, _transform.position, i/8f);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, smoke_point, 0, Vector2.one, DIRECTION.UP, "a863db");
		}
	}

	/// <summary>
	/// Reached both from tick 75 of _STATE_Shooting and from the "shoot" animation event. It fires
	/// three bullets at 14 units per second, at the player angle minus 21, the angle itself and
	/// plus 21, all from a point 1 unit toward the player.
	/// </summary>
	private void _ShootLasers()
	{
		// direction from enemy to player
		float angle = GL.M_Vector2ToAngle(_gale_transform.position - _transform.position);
		PT2.sound_g.PlayUncommonSfx("p1_kobold_shoot", _transform.position, 1f, 0.4f, 0.67f);
		Vector3 orb_point = GL.M_GetPointOnCircle(_transform.position, 1f, angle);

		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, orb_point, 0, GL.M_AngleToVector2(angle, 1f), DIRECTION.UP, "f7941d");
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, orb_point, 1, new Vector2(0.7f, 0.7f), DIRECTION.UP, GL.white_color);
		angle -= 21f;
		for (int i = 0; i < 3; i++)
		{
			ProjectileLogic bullet = PT2.item_gen.SummonProjectile(orb_point);
			bullet.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_KOBOLD_BULLET);
			bullet.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, GL.M_AngleToVector2(angle, 14f), angle, angle, 0f, true);
			angle += 21f;
		}
	}

	private void _ThrowGrenade()
	{
		PT2.sound_g.PlayCommonSfx(228, _transform.position, 1f, 0.15f, 1.1f);
		Vector3 cacti_spawn_pos = new Vector3(_transform.position.x, _transform.position.y + 1f, 0f);
		GameObject bomb = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_CACTI_BOMB, cacti_spawn_pos);
		bomb.GetComponent<FruitLogic>().Initialize(6);
		Rigidbody2D bomb_rgbd2 = bomb.GetComponent<Rigidbody2D>();
		
		// calculate arc trajectory toward the player
		float player_distance = Vector2.Distance(cacti_spawn_pos, PT2.gale_script.GetTransform().position);
		// The arc input grows with range. At 3 units it is 1.5π ≈ 4.71, and it is divided by 1.5
		// to give π before being passed on. The result is capped at speed 30, and the spin
		// direction opposes horizontal travel.
		float initial_arc_angle = (player_distance/2f) * Mathf.PI;
		Vector2 init_velocity = GL.M_CalculateProjectileArcVelocity(cacti_spawn_pos, PT2.gale_script.GetTransform().position, initial_arc_angle/1.5f, bomb_rgbd2.gravityScale * -9.8f);
		init_velocity = Vector2.ClampMagnitude(init_velocity, 30f);
		bomb_rgbd2.velocity = init_velocity;
		bomb_rgbd2.angularVelocity = 0f;
		bomb_rgbd2.AddTorque((init_velocity.x > 0f) ? -75f : 75f);
	}

	private bool _SpotPlayer(float view_distance = 10f, bool reverse_direction = false, bool require_line_of_sight = true)
	{
		bool looking_right = _transform.localScale.x > 0f;
		if (reverse_direction)
		{
			looking_right = !looking_right;
		}
		Collider2D other = GL.E_SightBox(_transform.position, new Vector2(view_distance, 3f), (looking_right)? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER);
		if (other != null)
		{
			if (require_line_of_sight == false)
			{
				return true;
			}
			if (Physics2D.Linecast(_transform.position + Vector3.up, other.transform.position, GL.mask_GROUND_LIFTABLE))
			{
				// Doesn't count if you run into a wall
				return false;
			} 
			return true;
		}
		return false;
	}

	/// <summary>
	/// String events come through the SpriteEventScript registered in Awake. "start_ambush" starts
	/// the ambush checks. Each "bow_ko" or "spear_ko" lowers one wave counter and shows the
	/// remaining total against hp, which is 10 in ambush mode.
	/// </summary>
	public void InformStringEvent(string message)
	{
		switch(message)
		{
		case "shoot":
			_ShootLasers();
			break;
		case "prep_grenade":
			PT2.juicer.J_ShakeAdvanced(_sprite.transform);
			break;
		case "throw_grenade":
			_ThrowGrenade();
			break;
		case "start_ambush" :
			_my_health_bar = PT2.item_gen.GetEnemyHealthBar(0, "ff0000", 1f, true, false);
			StateFn = _STATE_DungeonAmbushLogic;
			break;
		case "bow_ko" :
			_num_attacks_at_curr_pos--;
			if (_my_health_bar != null)
			{
				_my_health_bar.UpdateHealth(_num_times_gale_was_far + _num_attacks_at_curr_pos, hp);
			}
			break;
		case "spear_ko" :
			_num_times_gale_was_far--;
			if (_my_health_bar != null)
			{
				_my_health_bar.UpdateHealth(_num_times_gale_was_far + _num_attacks_at_curr_pos, hp);
			}
			break;
		}
	}
	
	public void InformEvent(int event_id)
	{
	}
	
	/// <summary>
	/// A super-effective hit always defeats the kobold, sends it straight up and displays 50. Any
	/// other hit subtracts the damage dealt. Returns true only when this call finishes the kobold.
	/// </summary>
	public bool ReceiveAttackResult (Hurtbox.AttackResult attack_result)
	{
		if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.SUPER_EFFECTIVE))
		{
			hp = 0;
			attack_result.knock_back = new Vector2(0f, 10f);
			PT2.item_gen.DisplayNumber(_transform.position, 50, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
		}
		else
		{
			hp -= attack_result.final_damage_transferred;
			PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
		}

		// Defeat condition
		if (hp <= 0)
		{
			// An already recycled object does not repeat the defeat handling.
			if (ObjectPool.IsARecycled(gameObject))
			{
				return false;
			}

			PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
			PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.one, DIRECTION.UP, "6dcff6");
			PT2.sound_g.PlayUncommonSfx("p1_kobold_defeat", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0.1f);
			// The carcass flies off at 1.2 times the hit's knockback.
			PT2.item_gen.CreateCarcass((int) P1_ANIM_LOCAL.CARCASS_KOBOLD, _transform.position, 1.2f * attack_result.knock_back);
			PT2.item_gen.DropLoot(_transform.position, "P1_KOBOLD", true);
			gameObject.Recycle();
			return true;
		}

		// Damage Reaction
		PT2.sound_g.PlayUncommonSfx("p1_kobold_pain", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
		PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.3f, 2);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.one, DIRECTION.UP, "6dcff6");
		// Knockback replaces the current velocity. The kobold turns to face against the push, and
		// entering HURT resets the warp streak.
		_velocity = new Vector3(attack_result.knock_back.x, attack_result.knock_back.y, 0f);
		_transform.localScale = (_velocity.x > 0f)? GL.flipped_x : Vector3.one;
		
		_GoToState(KOBOLD_STATE.HURT);
		return false;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		// An "off_map" AI zone removes the kobold without defeat effects, save writes or loot.
		if (other.gameObject.layer == GL.num_layer_AIZone)
		{
			string suggestion = other.GetComponent<AIZone>().message;
			if (suggestion == "off_map")
			{
				gameObject.Recycle();
			}
		}
	}
	
	void FixedUpdate ()
	{
		// Time.deltaTime here is the fixed step, so _wait_time advances by one physics step per
		// tick.
		_wait_time += Time.deltaTime;

		if (StateFn != null)
		{
			StateFn();
		}

		// Project velocity into the future
		_velocity.y += _gravity * Time.deltaTime;
		if (_velocity.y < _terminal_vy)
		{
			_velocity.y = _terminal_vy;
		}
		_mover2.Move(_velocity * Time.deltaTime);
		// Vertical speed is zeroed after touching a floor or ceiling, so gravity does not build up
		// while grounded.
		if (_mover2.collision_info.above || _mover2.collision_info.below)
		{
			_velocity.y = 0f;
		}
	}

	/// <summary>
	/// HURT and WARP share one state function, and DUNGEON_AMBUSH_LOGIC leaves StateFn null until
	/// "start_ambush" arrives.
	/// </summary>
	private enum KOBOLD_STATE
	{
		IDLE = 0,
		SHOOTING = 1,
		GRENADING = 2,
		HURT = 3,
		WARP = 4,
		DUNGEON_AMBUSH_LOGIC = 5
	}
}
