/*
 * Runs a boss enemy as a state machine: each FixedUpdate advances _wait_time, calls the current
 * StateFn delegate, then applies gravity, knockback momentum and movement through Mover2.
 * _GoToState resets the shared timer and tick counter, sets the animator integer and picks the
 * StateFn for a STATE. Each state ends by calling _GoToState directly or _GoToNextMove, which
 * draws attacks from a shuffled pool that grows once hp falls to 65% or below. Animation events
 * come in through InformEvent and InformStringEvent, hits this boss lands come through
 * InformAttackResult, and damage taken comes through ReceiveAttackResult. Until Initialize_Kobold
 * runs, StateFn stays null and FixedUpdate only applies physics.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FSM_3;

/// <summary>
/// Awake registers this object as the client of the child SpriteEventScript, so animation events
/// reach InformEvent and InformStringEvent here.
/// </summary>
public class P1BossKoboldLogic : MonoBehaviour,IOwnHurtbox, IOwnHitbox,IMessageInterface {
	/// <summary>
	/// States ending in _1 to _4 are chained phases of one attack. The SHIP_* states have no
	/// StateFn of their own: they all run _STATE_ProgramShip, and the chosen one is remembered in
	/// _ship_state.
	/// </summary>
	enum STATE {
		ENTRANCE_1,
		ENTRANCE_2,
		IDLE,
		HURT,
		DEFEATED,
		SPIN_JUMP_FIRE_1,
		SPIN_JUMP_FIRE_2,
		SPIN_JUMP_FIRE_3,
		SPIN_JUMP_FIRE_4,
		FAR_SNIPE_1,
		FAR_SNIPE_2,
		KILL_DASH_1,
		KILL_DASH_2,
		KILL_DASH_3,
		KILL_DASH_X,
		STEAL_EAT_1,
		STEAL_EAT_2,
		STEAL_EAT_3,
		SHIP_BEAM_X,
		SHIP_DROP_X,
		SHIP_CRASH_X,
		BUSY_WAIT_IDLE,
		BUSY_WAIT_SWIPE
	}
	/// <summary>
	/// Holds the last ship program started. InformEvent case 10 reads it to pick the message,
	/// _STATE_Hurt reads it to return to the busy wait, and _STATE_BusyWaitIdle resets it to IDLE
	/// when _ship_move_timer runs out.
	/// </summary>
	STATE _ship_state;

	BoxCollider2D _platbox;
	Hitbox _hitbox;
	Hurtbox _hurtbox;


	Action StateFn;
	Mover2 _mover2;
	Animator _anim;
	SpriteRenderer _sprite;
	Transform _transform;

	/// <summary>
	/// Facing is stored in the sign of localScale.x. In the attack code a positive x goes with
	/// moving or firing toward negative x, as in KILL_DASH_3 and SPIN_JUMP_FIRE_3.
	/// </summary>
	float _SCALAR = 1.1f;
	float _WOLF_SPD = 8;
	/// <summary>
	/// Indices 0 and 1 share the lower y and indices 2 and 3 the higher y. _PerformCornerWarp
	/// searches only 2 and 3 when asked for top corners.
	/// </summary>
	static readonly Vector3[] _corner_locations = new Vector3[] {
		new Vector3(51.5f,61.4f),new Vector3(75.5f,61.4f),new Vector3(51.5f,69.4f),new Vector3(75.5f,69.4f)
	};

	EnemyHealthHudLogic _my_health_bar = null;

	/// <summary>
	/// _velocity is set by the states and pulled down by gravity. _momentum is knockback added on
	/// top of it and decays by 0.9 each FixedUpdate.
	/// </summary>
	Vector3 _velocity, _momentum;

	int hp, max_hp;
	/// <summary>
	/// Time of the last super-effective hit. Another one within 1 second is ignored.
	/// </summary>
	float _prev_BIG_dmg_time;
	/// <summary>
	/// Seconds since the last _GoToState, summed in FixedUpdate.
	/// </summary>
	float _wait_time;
	/// <summary>
	/// FixedUpdate ticks since the last state change, used by states that time events by tick
	/// count.
	/// </summary>
	int _misc_counter;
	/// <summary>
	/// Seconds left in the busy period after a ship program. Both busy-wait states count it down,
	/// and entering a state never resets it.
	/// </summary>
	float _ship_move_timer = 0;
	int _stolen_item_id;
	/// <summary>
	/// Before poisoning this counts bad foods eaten, and the second one poisons. Once poisoned,
	/// FixedUpdate reuses it as the tick counter for poison damage.
	/// </summary>
	int _bad_food_counter;
	bool _is_poisoned;

	string _object_code, _defeated_GIS;
	float _gravity, _terminal_vy;

	/// <summary>
	/// Set on tick 11 of SPIN_JUMP_FIRE_3. Each shot then turns the angle by the offset, so the
	/// shots sweep in an arc.
	/// </summary>
	float _spin_fire_angle;
	float _spin_fire_offset;

	/// <summary>
	/// Reset by _GoToNextMove. Kill dashes and missiles each add 1. A landed dash adds 10, which
	/// pushes it past the dash chain's limit of 3.
	/// </summary>
	int _attack_count;
	const int STAGGER_RESIST = 2;
	/// <summary>
	/// Side used by the last kill dash. When both sides are open, the next dash takes the other
	/// side.
	/// </summary>
	bool _kill_dashed_right;
	bool _played_kill_dash_sfx;

	/// <summary>
	/// Set when InformEvent case 10 sends the crash message. Until then, _GoToState turns any ship
	/// beam or drop into a ship crash.
	/// </summary>
	bool _crashed_cieling;
	/// <summary>
	/// Order matters: above 65% hp only the first three entries go into the pool, and at or below
	/// it all five do.
	/// </summary>
	static readonly STATE[] move_list = new STATE[] {
		STATE.SPIN_JUMP_FIRE_1,STATE.KILL_DASH_1,STATE.FAR_SNIPE_1,STATE.SHIP_BEAM_X,STATE.SHIP_DROP_X
	};
	/// <summary>
	/// Moves left in the current shuffled cycle, refilled only when empty.
	/// </summary>
	List<STATE> move_pool;

	/// <summary>
	/// Caches components; the SpriteRenderer is taken from the Animator's own object. This must run
	/// before Initialize_Kobold, which uses _mover2, _hurtbox and _hitbox.
	/// </summary>
	void Awake() {
		_velocity = Vector3.zero;
		_transform = transform;
		_platbox = GetComponent<BoxCollider2D>();
		_anim = GetComponentInChildren<Animator>();
		_sprite = _anim.GetComponent<SpriteRenderer>();
		_mover2 = GetComponent<Mover2>();
		GetComponentInChildren<SpriteEventScript>().client = this;
		_hurtbox = GetComponentInChildren<Hurtbox>();
		_hitbox = GetComponentInChildren<Hitbox>();

		move_pool = new List<STATE>();
	}

	/// <summary>
	/// Resets the per-fight state and starts in ENTRANCE_1. The hurtbox stays off until tick 35 of
	/// ENTRANCE_2. face_right gives a positive scale.
	/// </summary>
	public void Initialize_Kobold(string object_code, string defeated_GIS, bool face_right) {
		gameObject.tag = GL.tag_enemy_ghost;
		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
		_object_code = object_code;
		_defeated_GIS = defeated_GIS;

		max_hp = hp = 400;
		_hurtbox.Activate(false,0,0);
		_hurtbox.defense = STAGGER_RESIST;


		_wait_time = 0;
		_gravity = -38;
		_terminal_vy = -15;
		_momentum = Vector3.zero;

		_sprite.transform.localEulerAngles = Vector3.zero;

		move_pool.Clear();
		_crashed_cieling = false;
		_bad_food_counter = 0;
		_is_poisoned = false;

		// InformEvent case 4 later sets knock_back_angle on this attack_stats object according to
		// facing.
		_hitbox.attack_stats = DB.AT_map["p1_kobold_boss_swipe"];

		if (face_right) {
			_transform.localScale = _SCALAR * Vector3.one;
		}else {
			_transform.localScale = _SCALAR * GL.flipped_x;
		}

		_GoToState(STATE.ENTRANCE_1);
	}

	/// <summary>
	/// Every transition clears _wait_time and _misc_counter and restores the normal gravity of -38.
	/// Any state needing a different gravity sets it after this point.
	/// </summary>
	void _GoToState(STATE new_state) {
		_wait_time = 0;
		_misc_counter = 0;
		_gravity = -38;

		// The player position is read before any warp below moves the boss.
		Vector3 player_pos = PT2.gale_script.GetTransform().position;
		Vector3 old_pos = _transform.position;
		// Collision with GL.mask_OWP is turned back on at every transition, so SPIN_JUMP_FIRE_3
		// alone runs with it off.
		_mover2.ModifyCollisionRule(GL.mask_OWP, true);

		// No beam or drop program can run before the ceiling crash has been sent; the crash comes
		// first.
		if (!_crashed_cieling) {
			if (new_state == STATE.SHIP_BEAM_X || new_state == STATE.SHIP_DROP_X) {
				new_state = STATE.SHIP_CRASH_X;
			}
		}


		switch (new_state) {
		case STATE.ENTRANCE_1:
			_velocity.x = 0;
			_anim.SetInteger(GL.anim,14);
			StateFn = _STATE_Entrance1;
			break;
		case STATE.ENTRANCE_2:
			_anim.SetInteger(GL.anim,15);
			StateFn = _STATE_Entrance2;
			break;
		case STATE.IDLE:
			_anim.SetInteger(GL.anim,0);
			StateFn = _STATE_Idle;
			break;
		case STATE.HURT:
			_anim.SetInteger(GL.anim,1);
			StateFn = _STATE_Hurt;
			break;
		case STATE.DEFEATED:
			PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("DEFEATED_KATASH"),true);
			_momentum = Vector2.zero;
			_velocity = Vector2.zero;
			_anim.SetInteger(GL.anim,1);
			StateFn = _STATE_Defeated;
			break;
		// Picks a random side, and the scale and the run speed always agree on direction.
		case STATE.SPIN_JUMP_FIRE_1:
			_anim.SetInteger(GL.anim, 2);
			if (UnityEngine.Random.value > 0.5f) {
				_transform.localScale = _SCALAR * GL.flipped_x;
				_velocity.x = _WOLF_SPD;
			}else {
				_transform.localScale = _SCALAR * Vector3.one;
				_velocity.x = -_WOLF_SPD;
			}
			StateFn = _STATE_SpinJumpFire1;
			break;
		case STATE.SPIN_JUMP_FIRE_2:
			_velocity = Vector3.zero;
			_anim.SetInteger(GL.anim, 10);

			StateFn = _STATE_SpinJumpFire2;
			break;
		case STATE.SPIN_JUMP_FIRE_3:
			PT2.sound_g.PlayUncommonSfx("crazy_spin",_transform.position,1.0f,0.4f,1.6f);
			// The jump goes opposite to the sign of the scale: with a positive scale the boss
			// moves toward negative x.
			_velocity.x = _transform.localScale.x > 0 ? - _WOLF_SPD : _WOLF_SPD;
			_velocity.y = 25;
			_anim.SetInteger(GL.anim, 11);
			// Turning this mask off lets the jump rise through objects on that layer.
			_mover2.ModifyCollisionRule(GL.mask_OWP, false);

			StateFn = _STATE_SpinJumpFire3;
			break;
		case STATE.SPIN_JUMP_FIRE_4:
			PT2.sound_g.PlayCommonSfx(108,_transform.position,1.0f,0,0.7f);
			PT2.camera_control.ActionShake(0.125f,1/64f,2);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x - 0.4f,_transform.position.y - 0.75f,0),
				-1,0.7f * Vector2.one,DIRECTION.LEFT,"ffffff");
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x + 0.4f,_transform.position.y - 0.75f,0),
				-1,0.7f * Vector2.one,DIRECTION.RIGHT,"ffffff");

			_velocity.x = 0;
			_anim.SetInteger(GL.anim, 12);
			StateFn = _STATE_SpinJumpFire4;
			break;
		// Warps to the corner farthest from the player and faces the player.
		case STATE.FAR_SNIPE_1:
			_PerformCornerWarp(false);
			_anim.SetInteger(GL.anim, 0);
			StateFn = _STATE_FarSnipe1;
			break;
		// The three ship programs share one state. They differ only in the busy time that follows
		// them (6.5, 5.75 or 5.5 seconds) and in the corner choice: a beam uses the top corners
		// only.
		case STATE.SHIP_BEAM_X:
		case STATE.SHIP_DROP_X:
		case STATE.SHIP_CRASH_X:
			_ship_state = new_state;
			if (_ship_state == STATE.SHIP_BEAM_X) {
				_ship_move_timer = 6.5f;
			} else if (_ship_state == STATE.SHIP_DROP_X) {
				_ship_move_timer = 5.75f;
			} else {
				_ship_move_timer = 5.5f;
			}
			if (new_state == STATE.SHIP_BEAM_X) {
				_PerformCornerWarp(true);
			} else {
				_PerformCornerWarp(false);
			}
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash_prep",_transform.position,1,0.4f,1.2f);
			_anim.SetInteger(GL.anim, 6);
			StateFn = _STATE_ProgramShip;
			break;
		case STATE.BUSY_WAIT_IDLE:
			_anim.SetInteger(GL.anim, 0);
			StateFn = _STATE_BusyWaitIdle;
			break;
		case STATE.BUSY_WAIT_SWIPE:
			PT2.item_gen.DisplaySymbol(_transform.position + Vector3.up,
				DamageNumberLogic.SYMBOL.EXCLAMATION,DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);
			PT2.sound_g.PlayCommonSfx(199,_transform.position,1,0.5f,1);
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash_prep",_transform.position,1,0.4f,1.2f);
			_anim.SetInteger(GL.anim, 13);
			StateFn = _STATE_BusyWaitSwipe;
			break;
		// FarSnipe2 re-enters this same state for each shot. Setting the same animator integer
		// again would not restart the clip, so ForceStateNormalizedTime(0) restarts it.
		case STATE.FAR_SNIPE_2:
			_transform.localScale = (player_pos.x > _transform.position.x) ? _SCALAR * GL.flipped_x : _SCALAR * Vector3.one ;
			_velocity.x = 0;
			_anim.SetInteger(GL.anim, 3);
			_anim.ForceStateNormalizedTime(0);
			StateFn = _STATE_FarSnipe2;
			break;
		case STATE.KILL_DASH_1:
			_anim.SetInteger(GL.anim, 8);
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash_prep",_transform.position,1,0.4f,1.2f);
			PT2.juicer.J_BCFlashAdvanced(_sprite,false,Color.cyan,Color.white,0.1f,2);
			StateFn = _STATE_KillDash1;
			break;
		// Warps next to the player. If ground blocks both sides, the attack is dropped and the
		// next move starts. The return keeps this case from overwriting the state that
		// _GoToNextMove just set.
		case STATE.KILL_DASH_2:
			if (!_ChooseKillDashLocation(STATE.KILL_DASH_2)) {
				_GoToNextMove();
				return;
			}
			_velocity.y = 0;
			// Gravity is cut to -3 so the boss hangs almost in place during the wind-up.
			_gravity = -3;
			_anim.SetInteger(GL.anim, 4);
			_anim.ForceStateNormalizedTime(0);

			PT2.juicer.J_ShakeZero(_sprite.transform,0.5f,0.0625f);
			PT2.juicer.J_BCFlashAdvanced(_sprite,false,GL.C_HexToColor("f21cff"),Color.white,0.5f,4);
			_played_kill_dash_sfx = false;
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_unsheathe",_transform.position,1,0.5f,1);
			StateFn = _STATE_KillDash2;
			break;
		// Dashes up to 10 units along the direction of the scale and stops 1 unit short of any
		// ground in the way. Example: facing negative x at x=50 with no wall, the boss moves to
		// x=40, new_pos is x=38, and the borrowed hitbox is 12 wide, centred at x=44.
		case STATE.KILL_DASH_3:
			float dist_to_wall;
			if (_transform.localScale.x > 0) {
				_velocity.x = -8f;
				dist_to_wall = -10;
				RaycastHit2D wall_hit = Physics2D.Raycast(_transform.position,-Vector2.right,Mathf.Abs(dist_to_wall),GL.mask_GROUND);
				if (wall_hit) {
					dist_to_wall = -1f * (wall_hit.distance - 1);
				}
			} else {
				_velocity.x = 8f;
				dist_to_wall = 10;
				RaycastHit2D wall_hit = Physics2D.Raycast(_transform.position,Vector2.right,dist_to_wall,GL.mask_GROUND);
				if (wall_hit) {
					dist_to_wall = wall_hit.distance - 1;
				}
			}
			_transform.position = new Vector3(_transform.position.x + dist_to_wall,_transform.position.y,0);
			Vector3 new_pos = new Vector3(_transform.position.x + (_transform.localScale.x > 0 ? -2 : 2),_transform.position.y,0);
			// After the teleport the collider may overlap ground, so it is pushed out before the
			// hitbox is placed.
			GL.C_UnstickPlatbox(_platbox,GL.mask_GROUND);
			_ShowWarpEffects(old_pos,true);

			float hitbox_xwid = Mathf.Abs(new_pos.x - old_pos.x);

			PT2.item_gen.BorrowHitbox(0.1f,true,Vector3.Lerp(old_pos,new_pos,0.5f),new Vector2(hitbox_xwid,1.5f),
				DB.AT_map["p1_kobold_boss_slash"],_transform,Hitbox.TEAM_ORIENTATION.ENEMY);
			_velocity.y = 0;
			_gravity = -3;
			_anim.SetInteger(GL.anim, 5);
			PT2.juicer.J_BCFlashAdvanced(_sprite,false,GL.C_HexToColor("f21cff"),Color.white,0.5f,4);
			// KillDash3 sends the boss back to KILL_DASH_2 while this count is below 3, so one
			// move makes up to three dashes.
			_attack_count += 1;
			StateFn = _STATE_KillDash3;
			break;
		// Reuses the StealEat3 wait. After 2 seconds it turns the hurtbox back on, which
		// InformAttackResult had turned off.
		case STATE.KILL_DASH_X:
			_anim.SetInteger(GL.anim,0);
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_laugh",_transform.position,1,0.4f,1);
			StateFn = _STATE_StealEat3;	// JUST WAIT
			break;
		// The stolen item's transform starts at the player, and _STATE_StealEat1 pulls it to the
		// boss.
		case STATE.STEAL_EAT_1:
			_anim.SetInteger(GL.anim,17);
			_Speak("steal_success");
			PT2.director.name_transform_map["stolen_item"].position = player_pos;
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_laugh",_transform.position,1,0.4f,1);
			StateFn = _STATE_StealEat1;
			break;
		case STATE.STEAL_EAT_2:
			_anim.SetInteger(GL.anim,16);
			_velocity.x = 0;
			StateFn = _STATE_StealEat2;
			break;
		// Reads the item's effect string as comma-separated key and value pairs and takes the
		// value after "hp", or 1 if there is none. Values above 10 are capped at 10, and item 110
		// is then set to 20. Zero or less counts as bad food. Example: "hp,-5" takes 5 hp and
		// shows 5.
		case STATE.STEAL_EAT_3:
			// item HP effect
			ItemGridLogic.ItemOrToolDef id = DB.ITEM_DEFS[_stolen_item_id];
			int item_amt = 1;
			string[] s = id.Get_EFFECTs().Split(',');
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == "hp") {
					item_amt = int.Parse(s[i + 1]);
					break;
				}
			}
			if (item_amt > 10) {
				item_amt = 10;
			}
			if (_stolen_item_id == 110) {		// big stamina drink = 20
				item_amt = 20;
			}

			if (item_amt > 0) {
				_anim.SetInteger(GL.anim,0);
				_Speak("good_food");
				PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_good_food",_transform.position,1,0.4f,1);
				// Healing is clamped to max_hp.
				hp += item_amt;
				if (hp > max_hp) {
					hp = max_hp;
				}
				if (_my_health_bar != null) {
					_my_health_bar.UpdateHealth(hp,max_hp,false);
				}
				PT2.item_gen.DisplayNumber(_transform.position,item_amt,
					DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_GREEN).MOD_AddDuration(0.5f).MOD_SetGoalScaleSize(1);
				PT2.sound_g.PlayGlobalCommonSfx(161,1,1);
			} else {
				hp += item_amt;
				if (_my_health_bar != null) {
					_my_health_bar.UpdateHealth(hp,max_hp,true);
				}
				PT2.item_gen.DisplayNumber(_transform.position,-item_amt,
					DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
				_anim.SetInteger(GL.anim,1);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL,_transform.position,5,0.1f *  Vector2.one,DIRECTION.UP,"00a651");
				_Speak("bad_food");
				PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_bad_food",_transform.position,1,0.4f,1);
				// _Speak above has already used the counter before it goes up here. The second bad
				// food sets _is_poisoned, and from then on FixedUpdate reuses the counter.
				if (!_is_poisoned) {
					_bad_food_counter++;
					if (_bad_food_counter >= 2) {
						_is_poisoned = true;
					}
				}
			}
			StateFn = _STATE_StealEat3;
			break;
		}
	}

	/// <summary>
	/// Slides to a stop on the ground. After 1 second, once grounded, it goes back to the busy wait
	/// if a ship program is still running, keeping what is left of _ship_move_timer. The corner
	/// warp runs after _GoToState so that its position and facing are not undone.
	/// </summary>
	void _STATE_Hurt() {
		if (_mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		}
		if (_wait_time > 1f && _mover2.collision_info.below) {
			GL.C_UnstickPlatbox(_platbox,GL.mask_GROUND);

			if (_ship_state == STATE.SHIP_BEAM_X || _ship_state == STATE.SHIP_CRASH_X || _ship_state == STATE.SHIP_DROP_X) {
				_GoToState(STATE.BUSY_WAIT_IDLE);
				_PerformCornerWarp(_ship_state == STATE.SHIP_BEAM_X);
			}else {
				_GoToNextMove();
			}
		}
	}

	/// <summary>
	/// Timed by ticks: the health bar leaves at 25, the boss warps 20 units up at 100 with gravity
	/// off so it stays there, the cutscene starts at 130, the fanfare plays at 470, and the object
	/// is recycled at 530.
	/// </summary>
	void _STATE_Defeated() {
		_misc_counter++;
		if (_misc_counter == 25) {
			PT2.sound_g.PlayGlobalUncommonSfx("p1_kobold_boss_bad_food",1,1);
			if (_my_health_bar != null) {
				_my_health_bar.Exit();
				_my_health_bar = null;
			}
		}
		if (_misc_counter == 100) {
			Vector3 b4 = _transform.position;
			_transform.position = new Vector3(_transform.position.x,_transform.position.y + 20,0);
			_ShowWarpEffects(b4);
			// Only _GoToState restores gravity, so this zero holds for the rest of the defeat.
			_gravity = 0;
		}
		if (_misc_counter == 130) {
			PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$KATASH_BOSS_END",Vector3.zero);
		}
		if (_misc_counter == 470) {
			PT2.sound_g.PlayGlobalUncommonSfx("victory_fanfare",1,1);
		}
		if (_misc_counter == 530) {
			LevelBuildLogic.BroadcastPuzzleMsg(2,PUZZLE_MSG.FLIP_OFF);
			PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[7],Vector3.zero);
			PT2.sound_g.AdjustMusicVolume("astral_garden",1,0.25f,false);
			gameObject.Recycle();
			// If the fight ended before the ceiling crash was sent, the crash message is sent
			// here.
			if (!_crashed_cieling) {
				PT2.GIS_ProcessInstructions("send_message,k_ride,crash_cieling",Vector3.zero);
			}
		}
	}

	/// <summary>
	/// Does nothing; InformStringEvent "start_fight" moves the boss on to ENTRANCE_2.
	/// </summary>
	void _STATE_Entrance1() {

	}

	/// <summary>
	/// Music comes in at tick 25, the hurtbox and health bar at tick 35, and the laugh at tick 50.
	/// The first attack starts after 3 seconds.
	/// </summary>
	void _STATE_Entrance2() {
		_misc_counter++;
		if (_misc_counter == 25) {
			PT2.sound_g.AdjustMusicVolume("katash_theme",1,1,true);
		}
		if (_misc_counter == 35) {
			_hurtbox.Activate(true,0,0);
			_my_health_bar = PT2.item_gen.GetEnemyHealthBar(0,"ff0000",
				hp/(float)max_hp,true,false);
		}
		if (_misc_counter == 50) {
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_laugh",_transform.position,1,0.4f,1);
		}
		if (_wait_time > 3) {
			_GoToNextMove();
		}
	}

	void _STATE_Idle() {
		if (_mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		}
		if (_wait_time > 1f) {
			_GoToNextMove();
		}
	}

	/// <summary>
	/// Runs and turns around at walls. Since the counter resets to 0 after passing 20, a beam is
	/// fired every 21 ticks toward the side the scale points to. After 3 seconds the jump wind-up
	/// starts.
	/// </summary>
	void _STATE_SpinJumpFire1() {
		_WallCheckAndReverse();
		_misc_counter += 1;
		if (_misc_counter > 20) {
			_misc_counter = 0;
			_ShootBeam(_transform.localScale.x > 0 ? 180 : 0, 2f);
		}

		if (_wait_time > 3) {
			_GoToState(STATE.SPIN_JUMP_FIRE_2);
		}
	}

	void _STATE_SpinJumpFire2() {
		if (_wait_time > 0.3f) {
			_GoToState(STATE.SPIN_JUMP_FIRE_3);
		}
	}

	/// <summary>
	/// From 0.25 seconds on, every 4th tick fires a beam and turns the angle 20 degrees. Example
	/// with a positive scale: 180, 200, 220 and so on. The 0.2 second guard matters because
	/// collision_info comes from the previous Move, which still reports ground on the first ticks
	/// of the jump.
	/// </summary>
	void _STATE_SpinJumpFire3() {
		_WallCheckAndReverse();
		_misc_counter += 1;
		if (_misc_counter == 11) {
			if (_transform.localScale.x > 0) {
				_spin_fire_angle = 180;
				_spin_fire_offset = +20;
			}else {
				_spin_fire_angle = 360;
				_spin_fire_offset = -20;
			}
		}

		if (_wait_time > 0.25f) {
			if (_misc_counter % 4 == 0) {
				_ShootBeam(_spin_fire_angle,1.5f);
				_spin_fire_angle += _spin_fire_offset;
			}
		}
		if (_wait_time > 0.2f) {
			if (_mover2.collision_info.below) {
				_GoToState(STATE.SPIN_JUMP_FIRE_4);
			}
		}
	}

	/// <summary>
	/// Recovery after landing, before the next move.
	/// </summary>
	void _STATE_SpinJumpFire4() {
		if (_wait_time > 1.3f) {
			_GoToNextMove();
		}
	}

	void _STATE_FarSnipe1() {
		if (_wait_time > 1f) {
			_GoToState(STATE.FAR_SNIPE_2);
		}
	}

	/// <summary>
	/// Repeats the snipe until four missiles have raised _attack_count to 4.
	/// </summary>
	void _STATE_FarSnipe2() {
		if (_wait_time > 1.6f) {
			if (_attack_count >= 4) {
				_GoToNextMove();
			}else {
				_GoToState(STATE.FAR_SNIPE_2);
			}
		}
	}

	/// <summary>
	/// The message to the ship is sent by animation event 10 during this 3 second wait.
	/// </summary>
	void _STATE_ProgramShip() {
		if (_wait_time > 3) {
			_GoToState(STATE.BUSY_WAIT_IDLE);
		}
	}

	/// <summary>
	/// Slows down while the ship program runs. Every 10 ticks it checks a 4.5 by 1 box on both
	/// sides for the player and swipes if it finds one. When the timer runs out, _ship_state is
	/// cleared so that hurt recovery no longer comes back here.
	/// </summary>
	void _STATE_BusyWaitIdle() {
		_ship_move_timer -= Time.deltaTime;
		if (_ship_move_timer <= 0) {
			_ship_state = STATE.IDLE;
			_GoToNextMove();
		}else {
			_velocity.x *= 0.85f;
			_misc_counter++;
			if (_misc_counter % 10 == 0) {
				if (GL.E_SightBox(_transform.position,new Vector2(4.5f,1),
					DIRECTION.LEFT_N_RIGHT,GL.mask_PLAYER)) {
					_GoToState(STATE.BUSY_WAIT_SWIPE);
				}
			}
		}
	}

	/// <summary>
	/// The timer keeps running through the swipe. On tick 15 the boss turns toward the player, and
	/// after 2 seconds it returns to the idle wait, which may then end at once. The swipe hit
	/// itself comes from animation events 3 and 4.
	/// </summary>
	void _STATE_BusyWaitSwipe() {
		_ship_move_timer -= Time.deltaTime;
		_misc_counter++;
		if (_misc_counter == 15) {
			_transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x) ? _SCALAR * GL.flipped_x : _SCALAR * Vector3.one;
		}
		if (_wait_time > 2) {
			_GoToState(STATE.BUSY_WAIT_IDLE);
		}
	}

	/// <summary>
	/// Wind-up with more friction on the ground (0.85) than in the air (0.96).
	/// </summary>
	void _STATE_KillDash1() {
		if (_mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		}else {
			_velocity.x *= 0.96f;
		}
		if (_wait_time > 0.7f) {
			_GoToState(STATE.KILL_DASH_2);
		}
	}

	/// <summary>
	/// The slash sound plays once, 0.2 seconds before the dash at 0.6 seconds. The flag stops it
	/// from playing again on later ticks.
	/// </summary>
	void _STATE_KillDash2() {
		float sfx_time = 0.6f;
		if (!_played_kill_dash_sfx && _wait_time > sfx_time - 0.2f) {
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash",_transform.position,1,0.5f,GL.M_RandomPitch(1));
			_played_kill_dash_sfx = true;
		}
		if (_wait_time > sfx_time) {
			_GoToState(STATE.KILL_DASH_3);
		}
	}

	/// <summary>
	/// Makes dust every 4th tick during the first 20 ticks while grounded. After 0.6 seconds it
	/// chains another dash if fewer than 3 were made; otherwise the next move starts at 2 seconds.
	/// </summary>
	void _STATE_KillDash3() {
		_velocity.x *= 0.9f;
		_misc_counter++;
		if (_misc_counter < 21) {
			if (_misc_counter % 4 == 0) {
				if (_mover2.collision_info.below) {
					if (_transform.localScale.x < 0) {
						PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x - 0.3f,_transform.position.y - 0.6f,0),
							-1,0.7f * Vector2.one,DIRECTION.LEFT,"000000");
					}else {
						PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x + 0.3f,_transform.position.y - 0.6f,0),
							-1,0.7f * Vector2.one,DIRECTION.RIGHT,"000000");
					}
				}
			}
		}
		if (_wait_time > 0.6f && _attack_count < 3) {
			_GoToState(STATE.KILL_DASH_2);
		}else if (_wait_time > 2) {
			_GoToNextMove();
		}
	}

	/// <summary>
	/// elastic_time goes from 0 to 1 over the first 2 seconds. It pulls the item to a spot 1 unit
	/// in front of the boss and 0.25 units up.
	/// </summary>
	void _STATE_StealEat1() {
		_velocity.x *= 0.9f;
		Transform food_transform = PT2.director.name_transform_map["stolen_item"].transform;
		float elastic_time = _wait_time / 2;
		if (elastic_time > 1) {
			elastic_time = 1;
		}
		Vector3 final_pos = new Vector3(_transform.position.x + (_transform.localScale.x > 0 ? -1 : 1),_transform.position.y + 0.25f,0);
		GL.C_ElasticMoveTransform(food_transform,final_pos,elastic_time);

		if (_wait_time > 2) {
			_GoToState(STATE.STEAL_EAT_2);
		}
	}

	/// <summary>
	/// After 1.75 seconds the item is moved to the world origin and the food effect is applied.
	/// </summary>
	void _STATE_StealEat2() {
		if (_wait_time > 1.75f) {
			PT2.director.name_transform_map["stolen_item"].transform.position = Vector3.zero;
			_GoToState(STATE.STEAL_EAT_3);
		}
	}

	void _STATE_StealEat3() {
		_velocity.x *= 0.9f;
		if (_wait_time > 2) {
			_hurtbox.Activate(true);
			_GoToNextMove();
		}
	}

	/// <summary>
	/// FilterInventoryString returns positions in the list from FetchData. One is picked at random,
	/// one count of that item is removed, and its sprite goes on the stolen item. Returns false
	/// when no such item is held.
	/// </summary>
	bool _StealFood() {
		int[] preferred_foods = PT2.save_file.FilterInventoryString("ACT1,EAT","ACT1,DRINK");
		if (preferred_foods.Length == 0) {
			return false;
		}
		int rand_food = preferred_foods[UnityEngine.Random.Range(0,preferred_foods.Length)];
		_stolen_item_id = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS,true)[rand_food];
		PT2.save_file.RemoveItemToolOrStatusIdFromInventory(_stolen_item_id,1);
		PT2.director.name_transform_map["stolen_item"].GetComponent<SpriteRenderer>().sprite = PT2.sprite_lib.all_item_sprites[DB.ITEM_DEFS[_stolen_item_id].graphic_id];
		PT2.sound_g.PlayCommonSfx(157,_transform.position,1,0,1,0.5f);
		string m_string = DB.TRANSLATE_map["ITEM_STOLEN"];
		m_string = string.Format(m_string,DB.ITEM_DEFS[_stolen_item_id].item_name);
		PT2.display_messages.DisplayMessage(m_string,DisplayMessagesLogic.MSG_TYPE.GALE_MINUS_STATUS);
		return true;
	}

	/// <summary>
	/// Line ids are offsets from KATASH_THEFT: 0 to 2 for a theft, 3 plus the bad food count for
	/// bad food, 5 to 7 for good food. Random.Range with ints excludes the maximum. Any other
	/// action throws.
	/// </summary>
	void _Speak(string action) {
		int start_id = 0;
		if (action == "steal_success") {
			start_id = DB.GetLine("KATASH_THEFT") + UnityEngine.Random.Range(0,3);
		}else if (action  == "good_food") {
			start_id = DB.GetLine("KATASH_THEFT") + 5 + UnityEngine.Random.Range(0,3);
		}else if (action == "bad_food") {
			start_id = DB.GetLine("KATASH_THEFT") + 3 + _bad_food_counter;
		}else {
			throw new Exception("Unrecognized 'Speak' action request! Culprit : " + action);
		}
		PT2.director.CloseAllDialoguers();
		PT2.director.StartCommand(start_id,_transform);
	}

	/// <summary>
	/// Casts 5 units each way from the player against ground, and a blocked side is left out. If
	/// both are open it takes the side not used last time. The boss is then placed 5 units to that
	/// side at the player's height. Only KILL_DASH_2 is handled; anything else throws.
	/// </summary>
	bool _ChooseKillDashLocation(STATE function) {
		Vector3 player_pos = PT2.gale_script.GetTransform().position;
		Vector3 old_pos = _transform.position;

		if (function == STATE.KILL_DASH_2) {
			bool right_spot_open = true;
			bool left_spot_open = true;
			RaycastHit2D ground_hit = Physics2D.Raycast(player_pos,Vector2.right,5,GL.mask_GROUND);
			if (ground_hit) {
				right_spot_open = false;
			}
			ground_hit = Physics2D.Raycast(PT2.gale_script.GetTransform().position,-Vector2.right,5,GL.mask_GROUND);
			if (ground_hit) {
				left_spot_open = false;
			}

			if (!left_spot_open && !right_spot_open) {
				return false;
			}
			bool use_right_spot = false;
			if (right_spot_open && left_spot_open) {
				use_right_spot = !_kill_dashed_right;
			} else if (right_spot_open) {
				use_right_spot = true;
			}
			_kill_dashed_right = use_right_spot;
			_transform.position = new Vector3(player_pos.x + (use_right_spot ? 5 : - 5),player_pos.y,0);
			GL.C_UnstickPlatbox(_platbox,GL.mask_GROUND);
			// This non-slash warp turns the boss toward the player, and KILL_DASH_3 uses that
			// facing as its dash direction.
			_ShowWarpEffects(old_pos);
		}else {
			throw new Exception("Unimplemented FUNCTION was requested of 'ChooseNewLocation'! Culprit: " + function);
		}

		return true;
	}

	/// <summary>
	/// Keeps the corner farthest from the player. Example: with the player at (53,62), the
	/// distances are about 1.6, 22.5, 7.6 and 23.7, so corner 3 wins.
	/// </summary>
	void _PerformCornerWarp(bool top_corners_only) {
		Vector3 before_warp_pos = _transform.position;
		Vector3 player_pos = PT2.gale_script.GetTransform().position;
		int highest_corner = top_corners_only ? 2 : 0;
		float highest_dist = Vector2.Distance(_corner_locations[highest_corner],player_pos);
		for (int i = top_corners_only ? 3 : 1; i < _corner_locations.Length; i++) {
			float new_dist = Vector2.Distance(_corner_locations[i],player_pos);
			if (new_dist > highest_dist) {
				highest_corner = i;
				highest_dist = new_dist;
			}
		}
		_transform.position = _corner_locations[highest_corner];
		_ShowWarpEffects(before_warp_pos);
		_transform.localScale = player_pos.x > _transform.position.x ? _SCALAR * GL.flipped_x : _SCALAR * Vector3.one;
		_velocity.x = 0;
	}

	/// <summary>
	/// The warp-slash form draws a line and trails from the old to the new position. The plain form
	/// runs only when the boss moved at least 0.25 units, and it also plays a sound and turns the
	/// boss to face the player.
	/// </summary>
	void _ShowWarpEffects(Vector3 old_position, bool using_warp_slash = false) {
		if (using_warp_slash) {
			PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.P1_WARP_EFFECT,old_position,_transform.position);
			for (int i = 0; i < 8; i++) {
				Vector3 trail_pos = Vector3.Lerp(old_position,_transform.position,i / 8f);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE,
					trail_pos,0,Vector2.one,DIRECTION.UP,"a863db");
			}
			DIRECTION effect_dir = _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT;
			for (int i = 0; i < 3; i++) {
				Vector3 trail_pos = Vector3.Lerp(old_position,_transform.position,i / 3f);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.AFTER_IMAGE,
					trail_pos,0,Vector2.zero,effect_dir,"f21cff");
			}
		}else if (Vector2.Distance(old_position,_transform.position) >= 0.25f) {
			DIRECTION effect_dir = _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT;
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.AFTER_IMAGE,
				old_position,1,Vector2.zero,effect_dir,"a863db");
			PT2.sound_g.PlayUncommonSfx("p1_kobold_warp2",_transform.position,1,0.5f,1);
			_transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? _SCALAR * GL.flipped_x : _SCALAR * Vector3.one;
			PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.P1_WARP_EFFECT,old_position,_transform.position);
			PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.P1_WARP_EFFECT,old_position,_transform.position);
			for (int i = 0; i < 8; i++) {
				Vector3 trail_pos = Vector3.Lerp(old_position,_transform.position,i / 8f);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE,
					trail_pos,0,Vector2.one,DIRECTION.UP,"a863db");
			}
		}
	}

	/// <summary>
	/// Aims at the player and spawns the missile 1.75 units out along that angle. It adds to
	/// _attack_count, which FarSnipe2 uses to count shots. Called by animation event 2.
	/// </summary>
	void _ShootMissile() {
		_attack_count += 1;
		PT2.sound_g.PlayCommonSfx(116,_transform.position,1,0.2f,GL.M_RandomPitch(0.90f));
		float angle_to_player = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _transform.position);
		Vector3 pos2 = GL.M_GetPointOnCircle(_transform.position,1.75f,angle_to_player);
		Vector2 dir = GL.M_AngleToVector2(angle_to_player);
		ProjectileLogic p = PT2.item_gen.SummonProjectile(pos2);
		p.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_KOBOLD_MISSILE,null);
		p.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT_BUILDUP,30 * dir,angle_to_player,0,1.25f,(dir.x > 0),-15f);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS,p.transform.position,0,dir,DIRECTION.UP,GL.red_color);
		PT2.juicer.J_RotateSineWobble(_sprite.transform,0.25f,6,1,_transform.localScale.x > 0);
	}

	/// <summary>
	/// Spawns a straight bullet bullet_displacement units out from the boss along gun_angle, moving
	/// at 20 units per second.
	/// </summary>
	void _ShootBeam(float gun_angle, float bullet_displacement = 1.5f) {
		Vector3 pos2 = GL.M_GetPointOnCircle(_transform.position, bullet_displacement, gun_angle);
		PT2.sound_g.PlayCommonSfx(113,_transform.position,1,0.2f,GL.M_RandomPitch(0.90f));
		Vector2 dir = GL.M_AngleToVector2(gun_angle);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SINGLE_SPARK_RAY,
			pos2,0,dir,DIRECTION.NONE,GL.red_color);
		ProjectileLogic p = PT2.item_gen.SummonProjectile(pos2);
		p.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_KOBOLD_BULLET,null);
		p.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT,20 * dir,gun_angle,0,0,true);
	}

	/// <summary>
	/// Casts four rays 0.2 units ahead between the front top and front bottom corners of the
	/// collider. A hit reverses both the velocity and the facing.
	/// </summary>
	void _WallCheckAndReverse() {
		bool moving_right = _velocity.x > 0;
		Vector2 front_top = GL.C_GetBoxCorner(_platbox,moving_right,true);
		Vector2 front_bottom = GL.C_GetBoxCorner(_platbox,moving_right,false,0f,0.25f);
		RaycastHit2D wall_hit = GL.C_CastMultiRays(front_top,front_bottom,new Vector2(moving_right ? 0.2f : -0.2f,0),GL.mask_GROUND,4);
		if (wall_hit) {
			_velocity.x *= -1;
			_transform.localScale = (_transform.localScale.x > 0 ? _SCALAR * GL.flipped_x : _SCALAR * Vector3.one);
		}
	}

	/// <summary>
	/// Cases 8a to 8f give held-item offsets in steps of 1/16 unit, mirrored by facing. Example: 8e
	/// with a positive scale puts the item 1.3125 units toward negative x and 0.6875 units up.
	/// </summary>
	public void InformStringEvent(string message) {
		float displace_step = 0;
		float game_up_step = 0;
		bool is_disp = false;
		switch (message) {
		case "8a" :
			displace_step = 15;	// 0.9375
			game_up_step = 13;	// 0.8125
			is_disp = true;
			break;
		case "8b" :
			displace_step = 15;	// 0.9375
			game_up_step = 14;	// 0.875
			is_disp = true;
			break;
		case "8c" :
			displace_step = 15;	// 0.9375
			game_up_step = 15;	// 0.9375
			is_disp = true;
			break;
		case "8d" :
			displace_step = 14;	// 0.875
			game_up_step = 14;	// 0.875
			is_disp = true;
			break;
		case "8e" :
			displace_step = 21;	// 1.3125
			game_up_step = 11;	// 0.6875
			is_disp = true;
			break;
		case "8f" :
			displace_step = 21;	// 1.3125
			game_up_step = 9;	// 0.5625
			is_disp = true;
			break;
			
		case "8g" :	// chomp sfx (eat food)
			PT2.sound_g.PlayGlobalUncommonSfx("p1_chomp",1,1);

			Transform t2 = PT2.director.name_transform_map["stolen_item"].transform;
			for (int i = 0; i < 4; i++) {
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS,
					t2.position,0,Vector2.zero,DIRECTION.UP,"00ffff");
			}
			t2.position = Vector3.zero;
			break;
		case "start_fight" :
			// Only the first entrance state reacts, so a repeated "start_fight" does not restart
			// the entrance.
			if (StateFn == _STATE_Entrance1) {
				_GoToState(STATE.ENTRANCE_2);
			}
			break;
		}
		if (is_disp) {
			PT2.director.name_transform_map["stolen_item"].transform.position = new Vector3(
				_transform.position.x + (_transform.localScale.x > 0 ? -displace_step / 16 : displace_step / 16),
				_transform.position.y + game_up_step / 16,0);
		}
	}

	/// <summary>
	/// Handles numbered animation events: footsteps, missile shots, the swipe hit and the ship
	/// program message.
	/// </summary>
	public void InformEvent(int event_id) {
		switch (event_id) {
		case 0 :	// all anims --> idle for now?
			_anim.SetInteger(GL.anim,0);
			break;

		case 1 :	// footstep
			GL.E_PlayFootstepSfx(_transform.position, 1f,GL.M_RandomPitch(1),0.5f,false,0,false, 2f);
			break;

		case 2 :	// shoot missile
			_ShootMissile();
			break;

		// atack slashes
		case 3 :
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash_prep",_transform.position,1,0,0.7f);
			_anim.SetInteger(GL.anim,9);
			break;
		case 4 :
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash",_transform.position,1,0.5f,1.5f);
			// The knockback goes up and toward the facing side: 135 degrees with a positive scale,
			// 45 otherwise. The hitbox is then live for 0.1 seconds.
			_hitbox.attack_stats.knock_back_angle = _transform.localScale.x > 0 ? 135 : 45;
			if (_transform.localScale.x > 0) {
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x - 0.3f,_transform.position.y - 0.75f,0),
					-1,0.7f * Vector2.one,DIRECTION.LEFT,"ffffff");
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x - 1.3f,_transform.position.y - 0.75f,0),
					-1,0.7f * Vector2.one,DIRECTION.LEFT,"ffffff");
			}else {
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x + 0.3f,_transform.position.y - 0.75f,0),
					-1,0.7f * Vector2.one,DIRECTION.RIGHT,"ffffff");
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x + 1.3f,_transform.position.y - 0.75f,0),
					-1,0.7f * Vector2.one,DIRECTION.RIGHT,"ffffff");
			}
			_hitbox.Activate(0.1f,0);
			break;

		case 5 :
			_anim.SetInteger(GL.anim,18);
			break;
		case 9 :	// katash programming sfx
			PT2.sound_g.PlayUncommonSfx("p1_katash_programming",_transform.position,1,0,1);
			break;
		case 10 :	// k ride program
			string call_value;
			if (_ship_state == STATE.SHIP_BEAM_X) {
				call_value = "laser_beam";
			} else if (_ship_state == STATE.SHIP_DROP_X) {
				call_value = "deploy_mines";
			} else {
				call_value = "crash_cieling";
				// Setting this flag means later ship programs run as chosen instead of being
				// turned into a crash.
				_crashed_cieling = true;
			}
			 PT2.GIS_ProcessInstructions("send_message,k_ride," + call_value,Vector3.zero);
			break;
		}
	}

	/// <summary>
	/// Reacts only to kill dash hits on a hurtbox. Adding 10 stops the dash chain, and the hurtbox
	/// stays off until the KILL_DASH_X or StealEat3 wait turns it back on. A poisoned boss no
	/// longer steals.
	/// </summary>
	public void InformAttackResult(Hurtbox.AttackResult attack_result) {
		if (StateFn == _STATE_KillDash2 || StateFn == _STATE_KillDash3) {
			if (attack_result.collided_layer_mask == GL.mask_HURTBOX) {
				PT2.sound_g.PlayGlobalUncommonSfx("p1_kobold_boss_sword_hit",1,1);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS,attack_result.damaged_party.transform.position,
					2,Vector2.zero,DIRECTION.UP,"ee1c24");
				PT2.director.ActionPause(0.25f);
				_attack_count += 10;
				_hurtbox.Activate(false);
				if (_is_poisoned) {
					PT2.gale_script.SendGaleCommand(GALE_CMD.KO_CUTSCENE_FLOOR_INVINCIBLE,2);
					_GoToState(STATE.KILL_DASH_X);
				}else {
					bool stole_something = _StealFood();
					if (stole_something && !_is_poisoned) {
						PT2.gale_script.SendGaleCommand(GALE_CMD.KO_CUTSCENE_FLOOR_INVINCIBLE,5.5f);
						_GoToState(STATE.STEAL_EAT_1);
					}else {
						PT2.gale_script.SendGaleCommand(GALE_CMD.KO_CUTSCENE_FLOOR_INVINCIBLE,2);
						_GoToState(STATE.KILL_DASH_X);
					}
				}
			}
		}
	}

	/// <summary>
	/// No damage is taken while eating. A super-effective hit does 99 and then ignores others for 1
	/// second, a bomb does 20, and anything else does final_damage_transferred. Returns true only
	/// on the defeating hit.
	/// </summary>
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) {
		if (StateFn == _STATE_StealEat1 || StateFn == _STATE_StealEat2 || StateFn == _STATE_StealEat3) {
			return false;	// cannot be damaged while eating
		}

		bool hitstun = false;

		if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.SUPER_EFFECTIVE)) {
			if (Time.time - _prev_BIG_dmg_time < 1) {
				return false;
			}
			_prev_BIG_dmg_time = Time.time;
			hp -= 99;
			hitstun = true;
			PT2.item_gen.DisplayNumber(_transform.position,99,DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
		}else if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB)) {
			hp -= 20;
			PT2.item_gen.DisplayNumber(_transform.position,20,DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
		}else {
			hp -= attack_result.final_damage_transferred;
			PT2.item_gen.DisplayNumber(_transform.position,attack_result.final_damage_transferred,
				DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
		}
		if (_my_health_bar != null) {
			_my_health_bar.UpdateHealth(hp,max_hp,true);
		}
		if (hp <= 0) {
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST,base.transform.position,4,Vector2.zero,DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST,base.transform.position,5,Vector2.zero,DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST,base.transform.position,6,Vector2.zero,DIRECTION.RIGHT);
			_hurtbox.Activate(false);
			_is_poisoned = false;
			_sprite.color = Color.white;
			PT2.camera_control.ActionShake(0.1f,1/16f,2);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL,
				_transform.position,5,Vector2.one,DIRECTION.UP,"6dcff6");
			PT2.sound_g.PlayGlobalUncommonSfx("p1_kobold_boss_sword_hit",1,1);
			PT2.sound_g.AdjustMusicVolume("katash_theme",0,1,false);
			PT2.juicer.J_BCFlashAdvanced(_sprite,false,Color.red,Color.white,2,4);
			_GoToState(STATE.DEFEATED);
			return true;
		}else {
			PT2.juicer.J_ScaleSineWobble(_sprite.transform,0.175f,0.3f,2);
		}

		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL,
			_transform.position,2,Vector2.one,DIRECTION.UP,"6dcff6");

		// A big hit or knockback above 14.5 starts HURT using the full knockback. Otherwise half
		// of the knockback is added as momentum and the current state goes on.
		if (attack_result.knock_back.magnitude > 14.5f) {
			hitstun = true;
		}

		if (!hitstun) {
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_hurt1",_transform.position,1,0.5f,GL.M_RandomPitch(1));
			_momentum = 0.5f * attack_result.knock_back;
		}else {
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_hurt2",_transform.position,1,0.5f,GL.M_RandomPitch(1));
			_velocity = attack_result.knock_back;
			_transform.localScale = _velocity.x < 0 ? _SCALAR * GL.flipped_x : _SCALAR * Vector3.one;
			_GoToState(STATE.HURT);
		}

		return false;
	}

	/// <summary>
	/// Refills an empty pool with the first N moves and shuffles it by swapping each slot with a
	/// random one, then takes the first. A drop below the hp threshold only takes effect at the
	/// next refill.
	/// </summary>
	void _GoToNextMove() {
		if (move_pool.Count == 0) {
			int available_moves = _GetMoveListAccessLevel();
			for (int i = 0; i < available_moves; i++) {
				move_pool.Add(move_list[i]);
			}
			for (int i = 0; i < move_pool.Count; i++) {
				STATE temp = move_pool[i];
				int rand_index = UnityEngine.Random.Range(0,move_pool.Count);
				move_pool[i] = move_pool[rand_index];
				move_pool[rand_index] = temp;
			}
		}
		_attack_count = 0;
		STATE new_state = move_pool[0];
		move_pool.RemoveAt(0);
		_GoToState(new_state);
	}

	/// <summary>
	/// Example: 300/400 = 0.75 gives 3 moves. 260/400 = 0.65 is not above 0.65, so it gives 5.
	/// </summary>
	int _GetMoveListAccessLevel() {
		if ((float)hp / (float)max_hp > 0.65f) {
			return 3;
		}
		return 5;
	}

	void FixedUpdate() {
		_wait_time += Time.deltaTime;
		if (StateFn != null) {
			StateFn();
		}

		// Vertical speed is capped at a fall of 15. Contact above or below then zeroes it after
		// the move.
		_velocity.y += _gravity * Time.deltaTime;
		if (_velocity.y < _terminal_vy) {
			_velocity.y = _terminal_vy;
		}
		_mover2.Move((_velocity + _momentum)*Time.deltaTime);
		_momentum *= 0.9f;
		if (_mover2.collision_info.above || _mover2.collision_info.below) {
			_velocity.y = 0;
		}

		// While poisoned, the counter turns the sprite green at tick 42 and, past 50, resets and
		// takes 2 hp. That makes one 2 hp loss every 51 ticks.
		if (_is_poisoned) {
			_bad_food_counter++;
			if (_bad_food_counter == 42) {
				_sprite.color = Color.green;
			}
			if (_bad_food_counter > 50) {
				_sprite.color = Color.white;
				_bad_food_counter = 0;
				hp -= 2;
				if (_my_health_bar != null) {
					_my_health_bar.UpdateHealth(hp,max_hp,true);
				}
			}
		}
	}
}
