/*
 * Per-frame handlers for the character's attack, charge, air, hover, leap, hurt, knockout,
 * recovery, throw and duck states, plus the helpers they share. Each handler reads input from
 * _control and changes the shared velocity, the timers _wait_time, _wait_time_alt and _fall_time,
 * and the frame counter _misc_count. It leaves its state by calling _GoToState. Horizontal input
 * in most states goes through _MovementVx. Every landing branch turns _GetLandingLagAmt into
 * either LANDING_LAG, passing 1 minus the lag, or a plain state when the lag is zero.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

using TimelineMode = TextIOManager.TimelineMode;
using DataType = TextIOManager.DataType;
using CutsceneMode = CutsceneLogicTwo.CutsceneMode;


public partial class GaleLogicOne : MonoBehaviour, IGaleScript, IOwnHurtbox, IOwnHitbox, IScriptActionMoveable, IMessageInterface
{
	/// <summary>
	/// Picks the next attack in a chain. A stored charge wins over the current state, so even from
	/// ATK_ONE it gives ATK_CHARGED. ATK_ONE and ATK_TWO alternate, and ATK_CHARGED falls back to
	/// ATK_ONE. From any other state nothing happens and no stamina is spent.
	/// </summary>
	public void _DoSuccessiveAtk()
	{
		// The stamina gate only runs here when ACCESS_ATK_STAMINA is off. Failing it drops to
		// DEFAULT before any cost is taken.
		if (!ACCESS_ATK_STAMINA) {
			if (!_EnoughStamina(true)) {
				_GoToState(GALE_STATE.DEFAULT, 0f);
				return;
			}
		}
		if (_stored_charge_atk) {
			// A charged swing costs one and a half normal attacks.
			_UseUpStamina((1.5f * STAMINA_ATTACK_COST), false);
			_GoToState(GALE_STATE.ATK_CHARGED, 0f);
		} else if (_curr_state_enum == GALE_STATE.ATK_ONE) {
			_UseUpStamina(STAMINA_ATTACK_COST, ACCESS_ATK_STAMINA);
			_GoToState(GALE_STATE.ATK_TWO, 0f);
		} else if (_curr_state_enum == GALE_STATE.ATK_TWO) {
			_UseUpStamina(STAMINA_ATTACK_COST, ACCESS_ATK_STAMINA);
			_GoToState(GALE_STATE.ATK_ONE, 0f);
		} else if (_curr_state_enum == GALE_STATE.ATK_CHARGED) {
			_UseUpStamina(STAMINA_ATTACK_COST, ACCESS_ATK_STAMINA);
			_GoToState(GALE_STATE.ATK_ONE, 0f);
		}
	}
	private void _STATE_LeapAerialAttack()
	{
		// Ground contact is ignored for the first 0.05 s of the state. Landing lag here comes from
		// how far the attack animation has played.
		if (_wait_time > 0.05f) {
			if (_mover2.collision_info.below) {
				float lag_time = _GetLandingLagAmt(true, 0f);
				if (lag_time > 0f) {
					//Awawawawa baby!
					_GoToState(GALE_STATE.LANDING_LAG, (1f - lag_time));
				} else {
					_GoToState(GALE_STATE.DEFAULT, 0f);
				}
				return;
			}
		}
		// If no landing is seen within 10 s, the state gives up and hands over to IN_AIR.
		if (_wait_time > 10f) { // Failsafe
			_GoToState(GALE_STATE.IN_AIR, 0f);
			return;
		}
	}
	private void _STATE_AerialAttack()
	{
		__NormalJumpConditions();
		// Steering uses a quarter of the usual acceleration, and quick reversal is off. Pushing
		// the other way therefore has to wear down the current speed instead of zeroing it at
		// once.
		_MovementVx(max_vx_run, acceleration_x / 4, 0.6f, true, false);

		if (_wait_time > 0.05f) {
			if (_mover2.collision_info.below) {
				// LANDING LAG MATH
				float lag_time = _GetLandingLagAmt(true, 0f);
				if (lag_time > 0f) {
					//Awawawawa baby!
					_GoToState(GALE_STATE.LANDING_LAG, (1f - lag_time));
				} else {
					_GoToState(GALE_STATE.DEFAULT, 0f);
				}
				return;
			}
		}
		if (_wait_time > 10f) { // Failsafe
			_GoToState(GALE_STATE.IN_AIR, 0f);
		}
	}
	private void _STATE_AttackForward()
	{
		// Ground friction keeps 90% of the horizontal speed each frame and snaps tiny speeds to
		// zero. The attack ends after 0.7 s.
		if (_mover2.collision_info.below) {
			velocity.x *= 0.9f;
			if (Mathf.Abs(velocity.x) < 0.01f) {
				velocity.x = 0f;
			}
		}
		if (_wait_time > 0.7f) {
			_GoToState(GALE_STATE.DEFAULT, 0f);
		}
	}
	private void _STATE_HoldAttackCharge()
	{
		// FLIP CHARACTER?
		if (_control.LEFT_RIGHT_AXIS >= 0.8f) {
			_transform.localScale = Vector3.one;
		}
		if (_control.LEFT_RIGHT_AXIS <= -0.8f) {
			_transform.localScale = GL.flipped_x;
		}

		// _misc_count counts frames held. The charge is full at t_charge_time frames, which is 36,
		// or 19 with DEBUG_CAN_SPEED_CHARGE.
		_misc_count++;

		// PARTICLES
		int t_charge_time = (DEBUG_CAN_SPEED_CHARGE) ? 19 : 36;
		// Rising particles appear on every 9th frame until the charge is full; with 36 that is
		// frames 9, 18, 27 and 36. _is_sprinting is reused here as a flag that stops them once the
		// threshold is reached.
		if (!_is_sprinting && _misc_count <= t_charge_time && (_misc_count % 9) == 0) {
			Vector3 t_part_pos;
			float t_x_par = (0.09375f + 0.3125f * UnityEngine.Random.value);
			t_part_pos = new Vector3(_transform.position.x + ((_transform.localScale.x > 0f) ? (-1f * t_x_par) : t_x_par), _transform.position.y + 0.8125f);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, t_part_pos,
				2, Vector2.up, DIRECTION.UP, GL.cyan_color, false);

			if (_misc_count >= t_charge_time) {
				_is_sprinting = true;
			}
		}
		if (_misc_count == t_charge_time) {

			// With too little stamina, the counter steps back by one. The next frame lands on the
			// threshold again, so the charge stalls here until stamina suffices.
			if (!_EnoughStamina(false)) {
				_misc_count--;
				// Disturbance Fail
			} else {
				_anim.SetInteger(anim_state, 20); // Finish Other Laster

				// OTHER EFFECTS
				PT2.juicer.J_ShakeZero(_sprite.transform, 0.2f, 0.03125f);
				PT2.sound_g.PlayGlobalCommonSfx(29, 1f, 1.0f, 2);
			}
		}
		///////////////////////// ^
		//PHYSICS
		if (_mover2.collision_info.below) {
			// On the ground, ACCESS_TYPE_B_CHARGE keeps more speed per frame (87.5% instead of
			// 85%).
			float t_mod = (ACCESS_TYPE_B_CHARGE) ? 0.875f : 0.85f;
			velocity.x *= t_mod;
			if (Mathf.Abs(velocity.x) < 0.01f) {
				velocity.x = 0f;
			}
		}
		// After 0.24 s, a strong stick push walks at 24% of run speed while still charging. The
		// animation chosen depends on whether the charge is full.
		if (_wait_time > (12f / 50f)) {
			if (Mathf.Abs(_control.LEFT_RIGHT_AXIS) > 0.5f) {
				if (_control.LEFT_RIGHT_AXIS > 0f) {
					_transform.localScale = Vector3.one;
					_MovementVx(0.24f * max_vx_run, acceleration_x, 0.1f);
				} else {
					_transform.localScale = GL.flipped_x;
					_MovementVx(0.24f * max_vx_run, acceleration_x, 0.1f);
				}
				_anim.SetInteger(anim_state, (_misc_count >= t_charge_time) ? 134 : 135);
			} else {
				_anim.SetInteger(anim_state, (_misc_count >= t_charge_time) ? 20 : 28); // Holding one 20
			}
		}

		//////////////////// ^
		//CHARACTER RELEASES ATTACK
		if (!_control.ATTACK_HELD) {

			// On release the checks run in order: a full charge, then a stored charge, both giving
			// ATK_CHARGED. Next comes type B, which gives ATK_ONE at any count. Otherwise fewer
			// than 19 frames fails to DEFAULT with no cost, and anything else gives ATK_ONE. With
			// a 36-frame threshold, releasing at frame 10 fails and at frame 25 gives ATK_ONE.
			// There is no return, so the code below still runs this frame.
			if (!ACCESS_ATK_STAMINA) {
				if (!_EnoughStamina(true)) {
					_GoToState(GALE_STATE.DEFAULT, 0f);
					return;
				}
			}

			if (_misc_count >= t_charge_time) {
				_UseUpStamina((1.5f * STAMINA_ATTACK_COST), false);
				_GoToState(GALE_STATE.ATK_CHARGED, 0f);
			} else if (_stored_charge_atk) {
				_UseUpStamina((1.5f * STAMINA_ATTACK_COST), false);

				_GoToState(GALE_STATE.ATK_CHARGED, 0f);
			} else if (ACCESS_TYPE_B_CHARGE) {
				// ATK 1
				_UseUpStamina(STAMINA_ATTACK_COST, ACCESS_ATK_STAMINA);
				_GoToState(GALE_STATE.ATK_ONE, 0f);
			} else if (_misc_count < 19) {
				// FAIL ATTACK
				_GoToState(GALE_STATE.DEFAULT, 0f);
			} else {
				// ATK 1
				_UseUpStamina(STAMINA_ATTACK_COST, ACCESS_ATK_STAMINA);
				_GoToState(GALE_STATE.ATK_ONE, 0f);
			}
		}

		// PARTICLES
		if (_misc_count > t_charge_time && (_misc_count % 7) == 0) {
			Vector3 t_part_pos;
			float t_x_par = (0.09375f + 0.3125f * UnityEngine.Random.value);
			t_part_pos = new Vector3(_transform.position.x + ((_transform.localScale.x > 0f) ? (-1f * t_x_par) : t_x_par), _transform.position.y + (0.8125f * UnityEngine.Random.value));
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, t_part_pos,
				2, Vector2.up, DIRECTION.UP, GL.cyan_color, false);
		}

		// After twice the charge time (72 frames, or 38), pressing down or crouch stores the
		// charge and ducks. _stored_charge_atk then makes the next release or chained attack a
		// charged one.
		if (DEBUG_CAN_STORE_CHARGE && (_misc_count >= (2 * t_charge_time))) {
			if ((_control.UP_DOWN_AXIS <= -0.95f) || (_control.CROUCH_HELD)) {
				_GoToState(GALE_STATE.GO_TO_DUCK, 0f);
				PT2.sound_g.PlayCommonSfx(29, _transform.position, 1f, 0f, 1.6f, 0f);
				PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("00ffff"), 0.5f);
				_stored_charge_atk = true;
			}
		}

	}
	/// <summary>
	/// Gives variable jump height: while rising without jump held, vertical speed keeps 85% each
	/// frame.
	/// </summary>
	private void __NormalJumpConditions()
	{
		// JUMP RELEASE
		if ((velocity.y > 0f) && !(_control.JUMP_HELD)) {
			velocity.y *= 0.85f;
		}
	}
	/// <summary>
	/// Normal airborne control. The falling animation is set only once vertical speed turns
	/// negative.
	/// </summary>
	private void _STATE_InAir()
	{
		__NormalJumpConditions();
		if (velocity.y < 0f) {
			_anim.SetInteger(anim_state, 3);
		}
		_MovementVx(max_vx_run, acceleration_x, 0.6f);

		// Running into a wall kills horizontal speed. Landing lag here is based on how long the
		// fall lasted.
		bool t_wall_in_way = _WallInGalesWay(velocity.x > 0f);
		if (t_wall_in_way) {
			velocity.x = 0f; // Mess up that flow, player!
		}

		if (_wait_time > 0.05f) {
			if (_mover2.collision_info.below) {
				float lag_time = _GetLandingLagAmt(false, _fall_time);
				if (lag_time > 0f) {
					//Awawawawa baby!
					_GoToState(GALE_STATE.LANDING_LAG, (1f - lag_time));
				} else {
					_GoToState(GALE_STATE.DEFAULT, 0f);
				}
				return;
			}
		}
	}
	private void _STATE_Hovering()
	{
		// DROP CONNECTION
		if (_liftable_mover.enabled) {
			if (!(_liftable_mover._liftable_transform.gameObject.activeInHierarchy)) {
				_anim.SetInteger(GL.anim, 66); // DROPPED
			}
		}
		///////////////////////// ^

		if (velocity.y != 0f) {
			// Vertical speed decays by 13% per frame and snaps to zero under 0.1, so the character
			// settles into a hover.
			velocity.y *= 0.87f;
			if (Mathf.Abs(velocity.y) < 0.1f) {
				velocity.y = 0f;
			}
		}
		_MovementVx(max_vx_run, acceleration_x);
		// _fall_time is capped at 1 and drained at 2 per second, so it reaches zero within half a
		// second of hovering. That lowers the landing lag computed below.
		if (_fall_time > 1f) {
			_fall_time = 1f;
		}
		_fall_time -= 2f * Time.deltaTime;
		if (_fall_time < 0f) {
			_fall_time = 0f;
		}

		// This landing branch has no return, so the jump-release and stamina checks below still
		// run in the same frame.
		if (_wait_time > 0.05f) {
			if (_mover2.collision_info.below) {
				float lag_time = _GetLandingLagAmt(false, _fall_time);
				if (lag_time > 0f) {
					//Awawawawa baby!
					_GoToState(GALE_STATE.LANDING_LAG, (1f - lag_time));
				} else {
					if (_liftable_mover.enabled) {
						_GoToState(GALE_STATE.CARRY_STATE_2, 0f);
					} else {
						_GoToState(GALE_STATE.DEFAULT, 0f);
					}
				}
			}
		}
		if (!_control.JUMP_HELD) {
			if (_liftable_mover.enabled) {
				_GoToState(GALE_STATE.IN_AIR_CARRY, 0f);
			} else {
				_GoToState(GALE_STATE.IN_AIR, 0f);
			}
			return;
		} else {
			// At or below STAMINA_ACTION_LIMIT, hovering costs less but forces a descent of at
			// least 1 downward. It ends once stamina reaches zero. Above the limit it costs 0.75
			// per frame.
			if (PT2.gale_interacter.stats.stamina <= STAMINA_ACTION_LIMIT) {
				_UseUpStamina(0.5f, false);
				if (velocity.y > -1f) {
					velocity.y = -1f;
				}
				if (PT2.gale_interacter.stats.stamina <= 0f) {
					if (_liftable_mover.enabled) {
						_GoToState(GALE_STATE.IN_AIR_CARRY, 0f);
					} else {
						_GoToState(GALE_STATE.IN_AIR, 0f);
					}
					return;
				}
			} else {
				_UseUpStamina(0.75f, false);
			}

		}

		// Dust spawns every 0.075 s, alternating sides. Subtracting the interval instead of
		// resetting keeps the leftover time. The two heights swap with facing.
		_dust_timer += Time.deltaTime;
		if (_dust_timer > (0.075f)) {
			_dust_timer -= (0.0750f);
			_misc_count++;
			Vector3 t_part_pos;
			bool t_x = (_transform.localScale.x > 0f);
			if ((_misc_count % 2) == 0) {
				t_part_pos = new Vector3(_transform.position.x + 0.225f, _transform.position.y + (t_x ? -0.825f : -1.0125f), 0f);
			} else {
				t_part_pos = new Vector3(_transform.position.x - 0.225f, _transform.position.y + (t_x ? -1.0125f : -0.825f), 0f);
			}
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, t_part_pos,
				2, GL.M_AngleToVector2(260f + 20f * UnityEngine.Random.value , 3f), DIRECTION.NONE, "fbd815");
		}
		// A light burst is placed 2 units below the character every 0.25 s.
		_wait_time_alt += Time.deltaTime;
		if (_wait_time_alt > 0.25f) {
			_wait_time_alt = 0f;
			PT2.juicer.J_BurstLight2(GL.C_HexToColor("fff568"), new Vector3(_transform.position.x, _transform.position.y - 2f, 0f), 0.75f, 0f, 4f, -2f, 4f, LeanTweenType.easeOutQuad);
		}
	}
	///////////////////////// ^

	private float _GetLandingLagAmt(bool from_aerial_atk, float time_spent_falling)
	{
		// Returns landing lag, or zero for none. After an aerial attack it falls linearly from
		// LONGEST_LAG at the clip's start to SHORTEST_LAG at its end. Otherwise it depends on the
		// fall time passed in.
		float r_lag = 0f;
		if (from_aerial_atk) {
			// We go out of our way to calculate the amount of lag based on how far our animation went, hint hint
			AnimatorStateInfo t_anistate = _anim.GetCurrentAnimatorStateInfo(0);
			// normalizedTime already spans 0..1 over one play of the clip, whatever its length;
			// it is capped at 1 so the lag never drops below SHORTEST_LAG.
			float t_ani_time = Mathf.Clamp01(t_anistate.normalizedTime);
			r_lag = LONGEST_LAG - ((LONGEST_LAG - SHORTEST_LAG) * t_ani_time);
		} else {
			// Falls of 0.5 s or less give no lag. Beyond that the lag rises linearly. For example,
			// a 1.0 s fall gives t_time_mod 0.5, which is halfway between SHORTEST_LAG and
			// LONGEST_LAG. Falls of 1.5 s or more give LONGEST_LAG.
			if (time_spent_falling > 0.50f) {
				float t_time_mod = time_spent_falling - 0.50f;
				if (t_time_mod > 1f) {
					t_time_mod = 1f;
				}
				r_lag = SHORTEST_LAG + ((LONGEST_LAG - SHORTEST_LAG) * t_time_mod);
			}
		}

		return r_lag;
	}

	private void _STATE_Leap()
	{
		// ANIM INTERRUPT
		if (velocity.y < 0f) {
			// Crown Down!
			_anim.SetInteger(anim_state, 130);
		}

		// LANDING CONDITIONS
		bool t_landed = false;
		// A second landing test: vertical speed sitting at exactly zero counts as landed once
		// _wait_time_alt passes 0.25 s. This handler never resets that timer.
		if (velocity.y == 0f) {
			_wait_time_alt += Time.deltaTime;
			if (_wait_time_alt > 0.25f) {
				t_landed = true;
			}
		}

		if ((_wait_time > 0.05f && _mover2.collision_info.below) || t_landed) {
			float lag_time = _GetLandingLagAmt(false, _fall_time);
			if (lag_time > 0f) {
				//Awawawawa baby!
				_GoToState(GALE_STATE.LANDING_LAG, (1f - lag_time));
			} else {
				_GoToState(GALE_STATE.DEFAULT, 0f);
			}
			return;
		}
	}
	///////////////////////// ^

	private void __SharpSpikeCheck()
	{
		// Counts frames in which the height has not changed. From the sixth such frame on, it
		// forces DEFAULT. The counter is not reset in this method.
		if (y_last_frame == _transform.position.y) {
			same_y_in_air_frames++;
			if (same_y_in_air_frames > 5) {
				_GoToState(GALE_STATE.DEFAULT, 0f); // You probably were in spikes!
			}
		}
		y_last_frame = _transform.position.y;
	}

	/// <summary>
	/// Applies stick input to horizontal speed and returns the direction pressed as -1, 0 or 1.
	/// Inside the 0.1 deadzone, speed is multiplied by rest_drag.
	/// </summary>
	private int _MovementVx(float max_state_speed, float acceleration, float rest_drag = 0.6f, bool vary_ctrl_spd = true, bool allow_quick_reversal = true)
	{
		int move_xx = 0;

		float ctrl_mod = Mathf.Abs(_control.LEFT_RIGHT_AXIS);
		if (ctrl_mod < 0.1f) {
			velocity.x *= rest_drag;
			if (Mathf.Abs(velocity.x) < 0.01f) {
				velocity.x = 0f; // Rest, Gale. You earned it.
			}
		} else {
			if (_control.LEFT_RIGHT_AXIS > 0f) {
				// RIGHT
				velocity.x += acceleration;
				if (allow_quick_reversal) {
					velocity.x = (velocity.x < 0f) ? 0f : velocity.x;
				}
				move_xx = 1;
			} else {
				// LEFT
				velocity.x -= acceleration;
				if (allow_quick_reversal) {
					velocity.x = (velocity.x > 0f) ? 0f : velocity.x;
				}
				move_xx = -1;
			}
			// Speed is clamped to the state's maximum and then scaled by stick magnitude on every
			// frame. With acceleration 1 and the stick at 0.5, speed goes 0 to 0.5, then 0.75, and
			// settles at 1, because v = (v + 1) x 0.5 when v = 1.
			velocity.x = (velocity.x > max_state_speed) ? max_state_speed : (velocity.x < -max_state_speed) ? -max_state_speed : velocity.x;
			if (vary_ctrl_spd) {
				velocity.x *= ctrl_mod;
			}
		}

		return move_xx;
	}

	private void _STATE_Hurt()
	{
		// The handler only runs while _wait_time is at or below zero. Resting on the ground, or
		// hitting a wall with no bounces left, adds the growing _wait_time_alt to it each frame,
		// so it speeds up toward leaving.
		if (_wait_time > 0f) {
			_GoToState(GALE_STATE.DEFAULT, 0f);
			return;
		}
		// ANIM INTERRUPT
		_anim.SetInteger(GL.anim, (velocity.magnitude >= 9f && _hurt_bounces_left > 0) ? 60 : 35);

		// The stick nudges horizontal speed by 0.2 per frame while hurt.
		if (Mathf.Abs(_control.LEFT_RIGHT_AXIS) > 0.75f) {
			if (_control.LEFT_RIGHT_AXIS > 0f) {
				velocity.x += 0.2f;
			} else {
				velocity.x -= 0.2f;
			}
		}
		_misc_count++;
		// The first three frames after entering or bouncing skip the collision handling, so one
		// contact is not counted twice.
		if (_misc_count < 4) {
			return;
		}

		bool t_reset_hurt_count = false;

		// Speed is 1 ~ 12ish
		if (_mover2.collision_info.below) { // DROOPING
			// A hard ground hit with bounces left rebounds at 75% of the impact speed. Otherwise
			// the character stops vertically and slides.
			if (Mathf.Abs(velocity.y) > 6f && _hurt_bounces_left > 0) {
				velocity.y = 0.75f * Mathf.Abs(velocity.y);
				t_reset_hurt_count = true;
			} else {
				velocity.y = 0f;
				velocity.x *= 0.9f;
				_wait_time_alt += Time.deltaTime;
				_wait_time += _wait_time_alt;
			}
		}

		// A wall hit with bounces left reverses horizontal speed at 90% and flips facing.
		bool t_wall_rebound = _WallInGalesWay(velocity.x > 0f);
		if (t_wall_rebound) { // COLLIDEING
			if (_hurt_bounces_left > 0) {
				t_reset_hurt_count = true;
				velocity.x *= -0.9f;
				//Flip, dummy!

				_transform.localScale = (_transform.localScale.x > 0f) ? GL.flipped_x : Vector3.one;
			} else {
				_wait_time_alt += Time.deltaTime;
				_wait_time += _wait_time_alt;
			}
		}

		// SET RECOVERY
		if (t_reset_hurt_count) {
			// Each bounce spends one of _hurt_bounces_left and restarts the frame counter. A
			// sprint press within the last 7 frames cancels into LANDING_LAG. Setting the counter
			// to 100 keeps that one press from triggering again.
			_misc_count = 0;

			_hurt_bounces_left--;

			// Check Leap Attack
			if (_control.num_frames_since_last_SPRINT_PRESSED < 7) {
				_control.num_frames_since_last_SPRINT_PRESSED = 100;
				velocity = Vector3.zero;
				
				_GoToState(GALE_STATE.LANDING_LAG, 0.65f);
				PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("b7b6b6"), 0.75f, 0f, LeanTweenType.linear, null, true, 2f);
				PT2.sound_g.PlayGlobalCommonSfx(179, 1f, GL.M_RandomPitch(1f, 0.1f), 0);
			} else {
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);

				PT2.camera_control.ActionShake(0.125f, 0.0625f, player_shake:true);
				PT2.sound_g.PlayGlobalCommonSfx(139, 1f, GL.M_RandomPitch(1f, 0.1f), 0);
				// Pending landing damage is dealt once as an enemy-team hitbox, angled 30 or 150
				// degrees by travel direction. It is then cleared, so later bounces deal none.
				if (_dmg_upon_landing != 0) {
					DB.t_temp_attack_stat = DB.AT_map["p1_throw_damage"];
					DB.t_temp_attack_stat.knock_back_angle = (velocity.x > 0f) ? 30f : 150f;
					DB.t_temp_attack_stat.damage_amount = _dmg_upon_landing;
					PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position, new Vector2(2, 2), DB.t_temp_attack_stat, team_orientation:Hitbox.TEAM_ORIENTATION.ENEMY);
					_dmg_upon_landing = 0;
				}
			}
		}
	}
	private void _STATE_KnockedOutOnFloor()
	{
		//GLITTERY BODY
		if (_mover2.collision_info.below) { // DROOPING
			velocity.x *= 0.9f;
		}
		_misc_count++;
		// Every 10 frames a glitter burst and shake play. Every 50 frames, and only when
		// |_wait_time| exceeds 0.5, a flash and sound play as well.
		if ((_misc_count % 10) == 0) {
			PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(_transform.position, 0.5f * Vector2.one)
				, Color.white, 1f, UnityEngine.Random.value * 360f, 0.2f, 0.1f);
			PT2.juicer.J_ShakeZero(_sprite.transform, 0.100f, 0.06250f);
			// Every second, a flash!
			if (((_misc_count % 50) == 0) && (Mathf.Abs(_wait_time) > 0.5f)) {
				PT2.sound_g.PlayGlobalCommonSfx(90, 1f, 1f, 2);
				PT2.juicer.J_BCFlashAdvanced(_sprite, true, Color.cyan, Color.white, 1f, 6);
			}
		}

		// When _KOed_time passes, the hurtbox is reactivated before returning to DEFAULT.
		if (_wait_time > _KOed_time) {
			_hurtbox.Activate(true, 0f, 0f);
			PT2.sound_g.PlayGlobalCommonSfx(0, 1f, 1f, 2);
			_GoToState(GALE_STATE.DEFAULT, 0f);
		}
	}

	private void _STATE_KnockedOutOnFloor2()
	{
		//GLITTERY BODY
		if (_mover2.collision_info.below) { // DROOPING
			velocity.x *= 0.9f;
		}

		// Instead of calling _GoToState, this sets StateFn to the sleeping handler directly, after
		// preparing _misc_count and _wait_time for it.
		if (_wait_time > _KOed_time) {
			_misc_count = 1;
			_wait_time = 6f;
			StateFn = _STATE_Sleeping;
		}
	}

	private void _STATE_LagRecovery()
	{

		// Slides to a stop. Losing the ground switches to the matching air state. After 1 s on the
		// ground it goes to a carry or duck state, depending on whether something is held.
		velocity.x *= 0.85f;
		if (!(_mover2.collision_info.below)) {
			// Ow, you fell!
			if (_liftable_mover.enabled) {
				_GoToState(GALE_STATE.IN_AIR_CARRY, 0f);
			} else {
				_GoToState(GALE_STATE.IN_AIR, 0f);
			}
		} else {
			if (_wait_time > 1f) {
				//here you go
				if (_liftable_mover.enabled) {
					_GoToState(GALE_STATE.CARRY_STATE_1, 0f);
				} else {
					_GoToState(GALE_STATE.DUCK_STATE, 0f);
				}
			}
		}
	}



	private void _STATE_Throwing()
	{
		// Ground friction applies on the ground. In the air, normal steering applies unless
		// _is_sprinting is set.
		if (_mover2.collision_info.below) { // DROOPING
			velocity.x *= 0.85f;
			if (Mathf.Abs(velocity.x) < 0.01f) {
				velocity.x = 0f;
			}
		} else if (!_is_sprinting) {
			__NormalJumpConditions();
			_MovementVx(max_vx_run, acceleration_x, 0.6f);
		}

		// THROWY THROW

		if (_wait_time > 0.5f) {
			PT2.sound_g.PlayGlobalCommonSfx(228, 1f, GL.M_RandomPitch(1f, 0.1f), 0);
			// After 0.5 s the held object is released at 14 horizontally in the facing direction
			// and 6 upward, and event 0 is reported.
			_liftable_mover.BreakConnection(new Vector2((GetComponent<UnityEngine.Transform>().localScale.x > 0f) ? 14f : -14f, 6f), true);

			InformEvent(0);
		}
	}

	private void _STATE_Ducking()
	{
		//Courtesy
		RaycastHit2D t_what = GL.C_CastMultiRays(_mover2.raycast_origins.top_left, _mover2.raycast_origins.top_right, new Vector2(0f, 0.25f), GL.mask_LIFTABLE, 3);
		if (t_what) {
			_stuck_under_liftable_secs += Time.deltaTime;
		} else {
			_stuck_under_liftable_secs = 0f;
		}

		// PHYSICS
		velocity.x *= 0.9f;
		if (Mathf.Abs(velocity.x) < 0.01f) {
			velocity.x = 0f;
		}
		//////////////// ^
		// Release Duck

		if (_control.UP_DOWN_AXIS > -0.9f && !(_control.CROUCH_HELD)) {
			// Standing up needs the standing box (0.5625 x 1.4375) to fit without hitting ground,
			// liftables or enemies. Ten seconds stuck under a liftable overrides that check.
			Vector2 t_size = new Vector2(0.5625f, 1.4375f);
			bool t_no_collide = (GL.C_PlatboxWillNotCollide(_transform.position, t_size, Vector2.zero, GL.mask_GROUND_LIFTABLE_ENEMY, 0.02f, GL.overhead_collisions_to_ignore));
			if (t_no_collide || _stuck_under_liftable_secs > 10f) {
				_GoToState(GALE_STATE.DEFAULT, 0f);
				return;
			}
		}
		// Budge Animation
		if (!(_mover2.collision_info.below)) { // DROOPING
			_GoToState(GALE_STATE.IN_AIR, 0f);
			return;
		}
		// Facing follows even small stick input, with a threshold of 0.09, before the crawl
		// starts.
		bool x_was_input = (Mathf.Abs(_control.LEFT_RIGHT_AXIS) > 0.09f);
		if (x_was_input) {
			_transform.localScale = new Vector3((_control.LEFT_RIGHT_AXIS > 0f) ? 1f : -1f, 1f, 1f);
		}

		// After 0.5 s, a push over 0.25 crawls at 35% of run speed. The animation speed follows
		// stick strength, floored at 0.1 and full above 0.85.
		if (_wait_time > 0.5f) {
			if (Mathf.Abs(_control.LEFT_RIGHT_AXIS) > 0.25f) {
				_MovementVx(0.35f * max_vx_run, acceleration_x, 0.1f);
				_SetHitboxConfiguration(2);
				// Walk Stand
				float t_lrax = Mathf.Abs(_control.LEFT_RIGHT_AXIS);
				if (t_lrax > 0.85f) {
					_anim.speed = 1f;
				} else {
					_anim.speed = t_lrax + 0.1f;
				}
				_anim.SetInteger(anim_state, 64);

			} else {
				// Walk Stand
				_MovementVx(0f, acceleration_x, 0f, false);
				_anim.speed = 0f;
			}
		}
	}
}
