/*
 * Runs a boss enemy as a timed state machine: FixedUpdate adds elapsed time to _wait_time, calls
 * the current StateFn, then applies gravity and moves the body through Mover2. Each StateFn checks
 * a timer or a collision flag and calls _GoToState, which resets the shared timer, counter,
 * gravity and slide hitbox before setting up the next state. Nothing runs until
 * Initialize_Matriarch has been called and the animation event "start_battle" reaches
 * InformStringEvent. The fight cycles through pogo jumps, a wall cling that throws stars, and
 * three floor slides, and then returns to pogo jumps. Damage arrives through ReceiveAttackResult,
 * which starts a three-step defeat sequence when hp reaches zero.
 */
using System;
using UnityEngine;

public class MatriarchLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
	private EnemyHealthHudLogic _my_health_bar;

	private BoxCollider2D _platbox;

	private Hitbox _slide_hitbox;

	private Hurtbox _hurtbox;

	/// <summary>
	/// The per-tick handler for the current state; while it is null, FixedUpdate still applies
	/// gravity and movement but no state logic runs.
	/// </summary>
	private Action StateFn;

	private Mover2 _mover2;

	private Animator _anim;

	private SpriteRenderer _sprite;

	private Transform _transform;

	private Vector3 _velocity;

	/// <summary>
	/// The left and right wall-cling spots, each a fixed world position; their x values also serve
	/// as the wall columns for distance checks and facing snaps.
	/// </summary>
	private Vector3 _LEFT_CLING_POS = new Vector3(3.71875f, 110f, 0f);

	private Vector3 _RIGHT_CLING_POS = new Vector3(27.28125f, 110f, 0f);

	private bool _apply_gravity;

	private bool _air_throw_flag;

	private int hp;

	private int max_hp;

	private float _wait_time;

	/// <summary>
	/// Reset to zero on every state change; states use it either as a tick count or as a once-only
	/// flag.
	/// </summary>
	private int _misc_counter;

	/// <summary>
	/// Counts pogo jumps until the wall cling resets it, then counts slides until
	/// TRANSITION_TO_SLIDE_2 sends the boss back to pogo jumps.
	/// </summary>
	private int _num_attacks;

	private string _object_code;

	private string _defeated_GIS;

	private string _alerted_GIS;

	private float _gravity;

	private float _terminal_vy;

	private void Awake()
	{
		_velocity = Vector3.zero;
		_transform = base.transform;
		_platbox = base.GetComponent<BoxCollider2D>();
		_anim = base.GetComponentInChildren<Animator>();
		_sprite = _anim.GetComponent<SpriteRenderer>();
		_mover2 = base.GetComponent<Mover2>();
		// Registers as the sprite event client, so animation events arrive as InformStringEvent
		// calls.
		base.GetComponentInChildren<SpriteEventScript>().client = this;
		_hurtbox = base.GetComponentInChildren<Hurtbox>();
		_slide_hitbox = base.GetComponentInChildren<Hitbox>();
	}

	private void Start()
	{
		base.gameObject.tag = GL.tag_enemy_ghost;
		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
		_gravity = -50f;
		_terminal_vy = -25f;
		_platbox.offset = Vector2.zero;
		_platbox.size = new Vector2(0.4375f, 2.625f);
		_hurtbox.defense = 0;
		_hurtbox.poise = 2f;
		_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
		_slide_hitbox.attack_stats = DB.AT_map["p1_matri_slide"];
	}

	public void Initialize_Matriarch(string object_code, string defeated_GIS, string alerted_GIS, bool face_right, string instruction, string special_instruction = null)
	{
		_object_code = object_code;
		_defeated_GIS = defeated_GIS;
		_alerted_GIS = alerted_GIS;
		max_hp = (hp = 150);
		_num_attacks = 0;
		// Starts below zero with a random offset, so time counts up from between -1 and -0.75
		// seconds until the first _GoToState sets it again.
		_wait_time = -1f + 0.25f * UnityEngine.Random.value;
		// The sign of localScale.x stands for facing throughout: positive means right, and
		// GL.flipped_x means left.
		_transform.localScale = ((!face_right) ? GL.flipped_x : Vector3.one);
		// Keeps the boss idle until the "start_battle" event arrives.
		StateFn = null;
	}

	/// <summary>
	/// Every state starts with a zero timer and counter, gravity on and the slide hitbox off; a
	/// case that needs something different overrides it after these lines.
	/// </summary>
	private void _GoToState(MATRIARCH_STATE new_state, float new_wait_time = 0f)
	{
		_wait_time = new_wait_time;
		_misc_counter = 0;
		_apply_gravity = true;
		_slide_hitbox.Deactivate();
		switch (new_state)
		{
		case MATRIARCH_STATE.START_BATTLE:
			_velocity.x = 0f;
			_anim.SetInteger(GL.anim, 0);
			_SetCollisions(COLLISION_TYPE.POGO_FORM);
			StateFn = _STATE_StartBattleSoon;
			break;
		case MATRIARCH_STATE.POGO_JUMP_UP:
			if (_transform.localScale.x > 0f)
			{
				_velocity.x = 6f;
			}
			else
			{
				_velocity.x = -6f;
			}
			_velocity.y = 20f;
			// When the random value is above zero, both speeds are rolled again: horizontal speed
			// 3 to 8 in the facing direction and vertical speed 15 to 27.
			if (UnityEngine.Random.value > 0f)
			{
				if (_transform.localScale.x > 0f)
				{
					_velocity.x = 3f + 5f * UnityEngine.Random.value;
				}
				else
				{
					_velocity.x = -3f - 5f * UnityEngine.Random.value;
				}
				_velocity.y = 15f + 12f * UnityEngine.Random.value;
			}
			_anim.SetInteger(GL.anim, 2);
			_SetCollisions(COLLISION_TYPE.POGO_FORM);
			_num_attacks++;
			PT2.sound_g.PlayUncommonSfx("p1_puki_bounce", _transform.position, 1f, 0.2f, GL.M_RandomPitch());
			StateFn = _STATE_PogoJump;
			break;
		case MATRIARCH_STATE.POGO_JUMP_BOUNCE:
		{
			_velocity.x = 0f;
			_anim.SetInteger(GL.anim, 4);
			PT2.sound_g.PlayUncommonSfx("matri_pogo", _transform.position);
			// The point 1.3125 below the transform is used as the feet both here and while
			// sliding.
			Vector3 feet_pos = new Vector3(_transform.position.x, _transform.position.y - 1.3125f, 0f);
			PT2.p_g.NEWTYPE_GraphicBurst(true, 16, feet_pos, Color.white, 1f, 0f, 0.5f);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, feet_pos, 1, Vector2.zero, DIRECTION.NONE, "00ffff");
			// Lends a 0.1-second enemy hitbox at the feet, so each landing can hurt the player.
			PT2.item_gen.BorrowHitbox(0.1f, false, feet_pos, Vector2.one, DB.AT_map["p1_matri_pogo"], _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
			_SetCollisions(COLLISION_TYPE.POGO_FORM);
			StateFn = _STATE_PogoJumpBounce;
			break;
		}
		case MATRIARCH_STATE.TRANSITION_TO_WALL_CLING:
			_num_attacks = 0;
			_apply_gravity = false;
			// Gravity is off and velocity is zero, so the LeanTween move alone carries the boss to
			// the cling spot on her facing side in 0.2 seconds.
			_velocity = Vector2.zero;
			_anim.SetInteger(GL.anim, 2);
			if (_transform.localScale.x > 0f)
			{
				LeanTween.move(base.gameObject, _RIGHT_CLING_POS, 0.2f);
			}
			else
			{
				LeanTween.move(base.gameObject, _LEFT_CLING_POS, 0.2f);
			}
			PT2.sound_g.PlayUncommonSfx("p1_puki_bounce", _transform.position, 1f, 0f, 1.2f);
			_SetCollisions(COLLISION_TYPE.POGO_FORM);
			StateFn = _STATE_TransToWallCling;
			break;
		case MATRIARCH_STATE.SHURIKEN_THROWS:
			_apply_gravity = false;
			_anim.SetInteger(GL.anim, 5);
			_WallKickFX();
			_SetCollisions(COLLISION_TYPE.WALL_CLING_FORM);
			StateFn = _STATE_ShurikenThrows;
			break;
		case MATRIARCH_STATE.TRANSITION_TO_SLIDE_1:
			_anim.SetInteger(GL.anim, 7);
			_SetCollisions(COLLISION_TYPE.WALL_CLING_FORM);
			StateFn = _STATE_TransitionToSlide;
			break;
		case MATRIARCH_STATE.TRANSITION_TO_SLIDE_2:
			if (_transform.localScale.x > 0f)
			{
				// Snaps x to the wall column she faces and turns her the other way, so the next
				// slide heads across the room.
				_transform.position = new Vector3(_RIGHT_CLING_POS.x, _transform.position.y, 0f);
				_transform.localScale = GL.flipped_x;
			}
			else
			{
				_transform.position = new Vector3(_LEFT_CLING_POS.x, _transform.position.y, 0f);
				_transform.localScale = Vector3.one;
			}
			// Trace: the wall cling sets the count to 0. The slides raise it to 1, 2 and 3, and at
			// each check here it is 0, 1, 2 and then 3. So after three slides the boss laughs and
			// goes back to pogo jumps.
			if (_num_attacks > 2)
			{
				_num_attacks = 0;
				PT2.sound_g.PlayUncommonSfx("matri_laugh", _transform.position, 1f, 0.2f, GL.M_RandomPitch());
				// The nested call sets StateFn to the pogo jump, but the two lines after it still
				// run and replace the hurtbox shape with TRANS_TO_SLIDE.
				_GoToState(MATRIARCH_STATE.POGO_JUMP_UP);
			}
			else
			{
				_anim.SetInteger(GL.anim, 8);
				StateFn = _STATE_TransitionToSlide2;
			}
			_SetCollisions(COLLISION_TYPE.TRANS_TO_SLIDE);
			_WallKickFX();
			break;
		case MATRIARCH_STATE.SLIDING:
			_num_attacks++;
			if (_transform.localScale.x > 0f)
			{
				_velocity.x = 20f;
			}
			else
			{
				_velocity.x = -20f;
			}
			// The slide hitbox is live only in this state, because the next _GoToState deactivates
			// it.
			_slide_hitbox.Activate(5f);
			_anim.SetInteger(GL.anim, 9);
			PT2.sound_g.PlayUncommonSfx("matri_slide", _transform.position);
			_SetCollisions(COLLISION_TYPE.SLIDE_FORM);
			StateFn = _STATE_Sliding;
			break;
		case MATRIARCH_STATE.REVERSE_OFF_WALL:
			_velocity.x = 0f;
			_anim.SetInteger(GL.anim, 10);
			StateFn = _STATE_KickOffWall;
			break;
		case MATRIARCH_STATE.DEFEAT_1:
			_hurtbox.Activate(false);
			_slide_hitbox.Deactivate();
			PT2.sound_g.AdjustMusicVolume("mini_boss", 0f);
			_anim.SetInteger(GL.anim, 0);
			_velocity = new Vector3(0f, 20f, 0f);
			PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.red, Color.white, 1f, 4, LeanTweenType.linear);
			PT2.juicer.J_RotateSineWobble(_sprite.transform, 1f, 20f, 2);
			// Moves her to the midpoint of the two cling columns, which is x = 15.5.
			LeanTween.moveX(base.gameObject, Mathf.Lerp(_LEFT_CLING_POS.x, _RIGHT_CLING_POS.x, 0.5f), 1f);
			// After this she faces right, so the -1.25 shift in DEFEAT_3 is applied from a known
			// facing.
			_transform.localScale = Vector3.one;
			StateFn = _STATE_Defeated_1;
			break;
		case MATRIARCH_STATE.DEFEAT_2:
			_anim.SetInteger(GL.anim, 11);
			PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.0625f);
			StateFn = _STATE_Defeated_2;
			break;
		case MATRIARCH_STATE.DEFEAT_3:
			_anim.SetInteger(GL.anim, 12);
			_transform.position = new Vector3(_transform.position.x - 1.25f, _transform.position.y, 0f);
			StateFn = _STATE_Defeated_3;
			break;
		}
	}

	private void _STATE_StartBattleSoon()
	{
		if (_mover2.collision_info.below)
		{
			// While grounded, horizontal speed shrinks by 15% each tick.
			_velocity.x *= 0.85f;
		}
		_misc_counter++;
		if (_wait_time > 1f)
		{
			PT2.director.CloseAllDialoguers();
			PT2.sound_g.PlayUncommonSfx("matri_laugh", _transform.position, 1f, 0.2f, GL.M_RandomPitch());
			PT2.sound_g.AdjustMusicVolume("mini_boss", 1f, 1f, true);
			// The health bar is created only here, so hits taken before the battle starts find it
			// null.
			_my_health_bar = PT2.item_gen.GetEnemyHealthBar(0, "ff0000", (float)hp / (float)max_hp, true);
			_GoToState(MATRIARCH_STATE.POGO_JUMP_UP);
		}
	}

	private void _STATE_PogoJump()
	{
		// The counter works as a once-per-jump flag that is set at the top of the arc, when
		// vertical speed first turns negative.
		if (_velocity.y < 0f && _misc_counter == 0)
		{
			_misc_counter = 1;
			// Below half hp, apexes alternate. Flag false: animation 3, and the flag becomes true
			// with gravity on. Flag true: animation 13, and the flag becomes false with gravity
			// off, so FixedUpdate freezes her in the air until the "pogo_down" event turns gravity
			// back on.
			if (hp < max_hp / 2)
			{
				_anim.SetInteger(GL.anim, (!_air_throw_flag) ? 3 : 13);
				_air_throw_flag = !_air_throw_flag;
				_apply_gravity = _air_throw_flag;
			}
			else
			{
				_anim.SetInteger(GL.anim, 3);
			}
		}
		if (_mover2.collision_info.below)
		{
			_GoToState(MATRIARCH_STATE.POGO_JUMP_BOUNCE);
			return;
		}
		// Hitting the wall she faces reverses her horizontal speed and her facing in mid-air.
		if (_transform.localScale.x > 0f)
		{
			if (_mover2.collision_info.right)
			{
				_velocity.x = 0f - _velocity.x;
				_transform.localScale = GL.flipped_x;
				PT2.sound_g.PlayUncommonSfx("matri_laugh", _transform.position, 1f, 0.2f, GL.M_RandomPitch());
				_WallKickFX();
			}
		}
		else if (_mover2.collision_info.left)
		{
			_velocity.x = 0f - _velocity.x;
			_transform.localScale = Vector3.one;
			PT2.sound_g.PlayUncommonSfx("matri_laugh", _transform.position, 1f, 0.2f, GL.M_RandomPitch());
			_WallKickFX();
		}
	}

	private void _STATE_PogoJumpBounce()
	{
		if (_wait_time > 0.3f)
		{
			// After more than five jumps, she goes to the wall cling only when she lands within 7
			// units of the cling column she faces; otherwise she keeps jumping.
			if (_num_attacks > 5)
			{
				if (_transform.localScale.x > 0f)
				{
					float wall_dist = Mathf.Abs(_transform.position.x - _RIGHT_CLING_POS.x);
					if (wall_dist < 7f)
					{
						_GoToState(MATRIARCH_STATE.TRANSITION_TO_WALL_CLING);
						return;
					}
				}
				else
				{
					float wall_dist = Mathf.Abs(_transform.position.x - _LEFT_CLING_POS.x);
					if (wall_dist < 7f)
					{
						_GoToState(MATRIARCH_STATE.TRANSITION_TO_WALL_CLING);
						return;
					}
				}
			}
			_GoToState(MATRIARCH_STATE.POGO_JUMP_UP);
		}
	}

	private void _STATE_TransToWallCling()
	{
		if (_wait_time >= 0.2f)
		{
			_GoToState(MATRIARCH_STATE.SHURIKEN_THROWS);
		}
	}

	private void _STATE_ShurikenThrows()
	{
		_misc_counter++;
		// Restarts animation 6 at ticks 60, 120 and 180 to give three throws; its events call
		// _ThrowNinjaStars through "throw_shurikens".
		if (_misc_counter == 60)
		{
			_anim.SetInteger(GL.anim, 6);
			_anim.ForceStateNormalizedTime(0f);
		}
		else if (_misc_counter == 120)
		{
			_anim.SetInteger(GL.anim, 6);
			_anim.ForceStateNormalizedTime(0f);
		}
		else if (_misc_counter == 180)
		{
			_anim.SetInteger(GL.anim, 6);
			_anim.ForceStateNormalizedTime(0f);
		}
		// The cling lasts 4.5 seconds and then hands over to the drop.
		if (_wait_time > 4.5f)
		{
			_GoToState(MATRIARCH_STATE.TRANSITION_TO_SLIDE_1);
		}
	}

	private void _STATE_TransitionToSlide()
	{
		// _GoToState turned gravity back on, so she falls from the cling, and landing starts the
		// slide wind-up.
		if (_mover2.collision_info.below)
		{
			_GoToState(MATRIARCH_STATE.TRANSITION_TO_SLIDE_2);
		}
	}

	private void _STATE_TransitionToSlide2()
	{
		if (_wait_time > 0.25f)
		{
			_GoToState(MATRIARCH_STATE.SLIDING);
		}
	}

	private void _STATE_Sliding()
	{
		_misc_counter++;
		Vector3 position = new Vector3(_transform.position.x, _transform.position.y - 1.3125f, 0f);
		// Dust and sparks are emitted every third tick.
		if (_misc_counter % 3 == 0)
		{
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, position, -1, Vector2.one, DIRECTION.UP, GL.white_color);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, position, 0, Vector2.zero, DIRECTION.UP, GL.cyan_color);
		}
		float wall_dist;
		// Distance is measured to the column she is sliding toward; within 2.657 units she stops
		// and kicks off.
		if (_velocity.x > 0f)
		{
			wall_dist = Mathf.Abs(_transform.position.x - _RIGHT_CLING_POS.x);
		}
		else
		{
			wall_dist = Mathf.Abs(_transform.position.x - _LEFT_CLING_POS.x);
		}
		if (wall_dist <= 2.657f)
		{
			_GoToState(MATRIARCH_STATE.REVERSE_OFF_WALL);
		}
	}

	private void _STATE_KickOffWall()
	{
		if (_wait_time > 0.2f)
		{
			_GoToState(MATRIARCH_STATE.TRANSITION_TO_SLIDE_2);
		}
	}

	private void _STATE_Defeated_1()
	{
		// She hops up with 20 vertical speed, so both the 2-second wait and a landing are needed
		// before the next step.
		if (_wait_time > 2f && _mover2.collision_info.below)
		{
			_GoToState(MATRIARCH_STATE.DEFEAT_2);
		}
	}

	private void _STATE_Defeated_2()
	{
		if (_wait_time > 2.5f)
		{
			_GoToState(MATRIARCH_STATE.DEFEAT_3);
		}
	}

	private void _STATE_Defeated_3()
	{
		if (_wait_time > 2.5f)
		{
			// Hands control to the director with the defeat line and clears StateFn, so no further
			// state logic runs.
			PT2.director.StartCommand(DB.GetLine("BANDIT_MATRI_DEFEAT"), _transform, true);
			StateFn = null;
		}
	}

	/// <summary>
	/// Resizes and offsets the hurtbox for the current pose. SLIDE_FORM uses the default branch,
	/// which is wider and pushed 1.7 forward.
	/// </summary>
	private void _SetCollisions(COLLISION_TYPE collision_type)
	{
		switch (collision_type)
		{
		case COLLISION_TYPE.POGO_FORM:
			_hurtbox.SetColliderSize(new Vector2(1.25f, 1.6f), new Vector2(0f, 2.05f));
			break;
		case COLLISION_TYPE.WALL_CLING_FORM:
			_hurtbox.SetColliderSize(new Vector2(1.25f, 1.6f), new Vector2(-0.3f, 2.05f));
			break;
		case COLLISION_TYPE.TRANS_TO_SLIDE:
			_hurtbox.SetColliderSize(new Vector2(1.25f, 1.6f), new Vector2(0.3f, 1.5f));
			break;
		default:
			_hurtbox.SetColliderSize(new Vector2(1.6f, 1.6f), new Vector2(1.7f, 1f));
			break;
		}
	}

	private void _WallKickFX()
	{
		PT2.sound_g.PlayUncommonSfx("matri_kick", _transform.position, 1f, 0.2f, GL.M_RandomPitch());
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y + 1.75f, 0f), -1, 0.7f * Vector2.one, DIRECTION.UP, GL.white_color);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y + 1.5f, 0f), -1, 0.7f * Vector2.one, DIRECTION.DOWN, GL.white_color);
	}

	public void InformAttackResult(Hurtbox.AttackResult attack_result)
	{
	}

	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		// Bomb hits deal 5 extra damage and show a red-flashing number.
		if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
		{
			attack_result.final_damage_transferred += 5;
			PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
		}
		else
		{
			PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
		}
		hp -= attack_result.final_damage_transferred;
		if (_my_health_bar != null)
		{
			_my_health_bar.UpdateHealth(hp, max_hp, true);
		}
		// At zero or below, the defeat command is written through the save file, the health bar is
		// removed, and DEFEAT_1 disables the hurtbox; the method then returns true.
		if (hp <= 0)
		{
			PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
			PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.one, DIRECTION.UP, "6dcff6");
			PT2.sound_g.PlayUncommonSfx("matri_defeat", _transform.position, 1f, 0.5f);
			if (_my_health_bar != null)
			{
				_my_health_bar.Exit();
				_my_health_bar = null;
			}
			_GoToState(MATRIARCH_STATE.DEFEAT_1);
			return true;
		}
		PT2.sound_g.PlayUncommonSfx("matri_hurt", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
		PT2.juicer.J_ShakeZero(_sprite.transform, 0.25f, 0.03125f);
		return false;
	}

	public void InformStringEvent(string message)
	{
		switch (message)
		{
		case "throw_shurikens":
			_ThrowNinjaStars();
			break;
		case "stick_crack":
			PT2.sound_g.PlayUncommonSfx("p1_bridge_break", _transform.position, 1f, 0f);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position);
			break;
		case "fall_on_ground":
			PT2.sound_g.PlayCommonSfx(139, _transform.position, 1f, 0.6f);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1f, _transform.position.y - 1.65f, 0f));
			break;
		case "start_battle":
			_GoToState(MATRIARCH_STATE.START_BATTLE);
			break;
		case "pogo_down":
			_anim.SetInteger(GL.anim, 3);
			_apply_gravity = true;
			break;
		case "air_throw":
			_ThrowNinjaStarUp();
			break;
		default:
			// Any message not listed here throws.
			throw new Exception(string.Empty);
		}
	}

	public void InformEvent(int event_id)
	{
	}

	private void _ThrowNinjaStars()
	{
		PT2.sound_g.PlayUncommonSfx("matri_throw", _transform.position, 1f, 0.4f);
		// The hand is 0.5 behind her facing side and 1.7 up.
		Vector3 hand_pos = new Vector3(_transform.position.x + ((!(_transform.localScale.x > 0f)) ? 0.5f : (-0.5f)), _transform.position.y + 1.7f, 0f);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, hand_pos, 1, Vector2.one, DIRECTION.UP, GL.white_color);
		float angle = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - hand_pos);
		// Five stars fan out from 20 degrees below the aim line at the player to 20 degrees above
		// it, in 10-degree steps, each at a random speed from 15 to 25.
		angle -= 20f;
		for (int i = 0; i < 5; i++)
		{
			ProjectileLogic star = PT2.item_gen.SummonProjectile(hand_pos);
			star.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_NINJA_STAR);
			Vector2 star_velocity = GL.M_AngleToVector2(angle, UnityEngine.Random.value * 10f + 15f);
			star.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, star_velocity, (!(star_velocity.x > 0f)) ? 110 : 70, 0f, 0f, star_velocity.x > 0f, -15f);
			angle += 10f;
		}
	}

	private void _ThrowNinjaStarUp()
	{
		// Unlike the wall throw, the hand here is on her facing side, and a single star flies at
		// speed 15 toward the player.
		Vector3 hand_pos = new Vector3(_transform.position.x + ((!(_transform.localScale.x > 0f)) ? (-0.5f) : 0.5f), _transform.position.y + 1.7f, 0f);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, hand_pos, 1, Vector2.one, DIRECTION.UP, GL.white_color);
		ProjectileLogic star = PT2.item_gen.SummonProjectile(hand_pos);
		star.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_NINJA_STAR);
		float angle = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - hand_pos);
		Vector2 star_velocity = GL.M_AngleToVector2(angle, 15f);
		PT2.sound_g.PlayUncommonSfx("ninja_throw", _transform.position, 1f, 0.4f);
		star.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, star_velocity, 270f, 0f, -15f, true, -15f);
	}

	private void FixedUpdate()
	{
		// The timer runs before StateFn, so a state sees time that already includes this tick.
		_wait_time += Time.deltaTime;
		if (StateFn != null)
		{
			StateFn();
		}
		if (_apply_gravity)
		{
			// Gravity is -50 with a cap of -25. Example: from the 20 launch speed, vertical speed
			// reaches 0 after 0.4 seconds and the cap after 0.9 seconds.
			_velocity.y += _gravity * Time.deltaTime;
			if (_velocity.y < _terminal_vy)
			{
				_velocity.y = _terminal_vy;
			}
		}
		// During a frozen pogo apex, the move and the velocity reset are both skipped.
		if (StateFn == _STATE_PogoJump && !_apply_gravity)
		{
			return;
		}
		_mover2.Move(_velocity * Time.deltaTime);
		if (_mover2.collision_info.above || _mover2.collision_info.below)
		{
			// Touching a ceiling or the floor clears vertical speed, so gravity builds up again
			// from zero.
			_velocity.y = 0f;
		}
	}

	private enum COLLISION_TYPE
	{
		POGO_FORM,
		WALL_CLING_FORM,
		TRANS_TO_SLIDE,
		SLIDE_FORM
	}

	private enum MATRIARCH_STATE
	{
		START_BATTLE,
		POGO_JUMP_UP,
		POGO_JUMP_BOUNCE,
		TRANSITION_TO_WALL_CLING,
		SHURIKEN_THROWS,
		TRANSITION_TO_SLIDE_1,
		TRANSITION_TO_SLIDE_2,
		SLIDING,
		REVERSE_OFF_WALL,
		DEFEAT_1,
		DEFEAT_2,
		DEFEAT_3
	}
}
