/*
 * Per-physics-step movement for the player character. FixedUpdate calls whichever state method
 * StateFn holds, then adds gravity, water stamina drain and clamping to the velocity that state
 * left behind. It then moves the body through _mover2, or through the rigidbody while map walking,
 * and handles ceiling bumps. Stamina, buffs, momentum decay, hitbox resizing, injury-tag restore,
 * out-of-bounds respawn and particles are updated afterwards. State methods only write velocity,
 * facing and animation and call _GoToState, so displacement always happens after them. Timers such
 * as _wait_time, _wait_time_alt, _dust_timer and _misc_count are reused by several states with
 * different meanings.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class GaleLogicOne : MonoBehaviour, IGaleScript, IOwnHurtbox, IOwnHitbox, IScriptActionMoveable, IMessageInterface
{
	/// <summary>
	/// Runs on Unity's fixed timestep, where Time.deltaTime reports the fixed step. Constants added
	/// without deltaTime, such as stamina regen or i_frames, therefore count physics ticks, not
	/// seconds.
	/// </summary>
	private void FixedUpdate()
	{
		
		// This is incremented before the pause check, so _wait_time keeps growing while the menu
		// is open or the game is paused.
		this._wait_time += Time.deltaTime;
		if (PT2.menu.is_active || PT2.game_paused)
		{
			return;
		}

		// While the director is directing, the state machine and movement are frozen, except in
		// the two listed states, which keep running. Comparing against a new System.Action works
		// because delegate equality compares target and method, not the delegate instance.
		if (!PT2.director.is_directing || this.StateFn == new System.Action(this._STATE_RC_MovementNoGravity) || this.StateFn == new System.Action(this._STATE_MoveToSpeakWithNpc))
		{
			this.StateFn();
			this._CheckForFallImpact();
			if (this._InWaterState())
			{
				// Drains 0.25 stamina per step while less than 20% of the body is above water, and
				// stops once stamina drops to -51 or lower. For example, -50.9 drains to -51.15
				// and then stops.
				if (this._percent_above_water < 0.2f && PT2.gale_interacter.stats.stamina > -51f)
				{
					this._UseUpStamina(0.25f, false);
					// DEBUG_CAN_SWIM is false only for the duration of this _GoToState call and is
					// set back to true right after it, so the transition runs with the flag
					// cleared.
					if (this.DEBUG_CAN_SWIM && this.StateFn != new System.Action(this._STATE_Drowning) && PT2.gale_interacter.stats.stamina <= -50f)
					{
						this.DEBUG_CAN_SWIM = false;
						this._GoToState(GaleLogicOne.GALE_STATE.WATER_JUST_DIVED, 0f);
						this.DEBUG_CAN_SWIM = true;
					}
				}
			}
			else if (!this._InNonGravityState())
			{
				// Water states and non-gravity states get no gravity here; they set their own
				// vertical velocity.
				this.velocity.y = this.velocity.y + this.gale_gravity * Time.deltaTime;
			}
			// terminal_velocity_y is the lower bound, so this caps falling speed only; upward
			// speed is untouched.
			if (this.velocity.y < this.terminal_velocity_y)
			{
				this.velocity.y = this.terminal_velocity_y;
			}
			if (this._liftable_mover.enabled && this.velocity.y >= 0f)
			{
				// The liftable mover is moved with the same displacement only when the body is not
				// moving downward.
				this._liftable_mover.Move(this.velocity * Time.deltaTime, GL.mask_GROUND_LIFTABLE, false);
			}
			// One-shot vertical override, applied after gravity and clamping and consumed here.
			// Because 0 means no override, an override of exactly zero cannot be requested this
			// way.
			if (this._override_gale_vy != 0f)
			{
				this.velocity.y = this._override_gale_vy;
				this._override_gale_vy = 0f;
			}
			Vector3 vel;
			// Momentum is added to velocity. Normally x is clamped to ±max_vx_sprint and y to
			// between terminal_velocity_y and its negation; for example, terminal -20, velocity.y
			// -18 and momentum.y -5 give -20. With damage pending on landing, the sum is used
			// unclamped.
			if (this._dmg_upon_landing == 0)
			{
				vel = new Vector3((float)Mathf.Clamp(this.velocity.x + this.momentum.x, -this.max_vx_sprint, this.max_vx_sprint), (float)Mathf.Clamp(this.momentum.y + this.velocity.y, this.terminal_velocity_y, -this.terminal_velocity_y));
			}
			else
			{
				vel = new Vector3((float)(this.velocity.x + this.momentum.x), this.momentum.y + this.velocity.y);
			}
			if (this.StateFn == new System.Action(this._STATE_MapWalking))
			{
				// Map walking moves the rigidbody directly and skips _mover2, so
				// old_effective_velocity keeps its earlier value in that state.
				this._rb.MovePosition(this._rb.position + new Vector2(vel.x * Time.deltaTime, vel.y * Time.deltaTime));
			}
			else
			{
				this.old_effective_velocity = this._mover2.Move(vel * Time.deltaTime);
			}
			if (this._mover2.collision_info.above || this._mover2.collision_info.below)
			{
				// A head bump while rising spawns a 0.4 by 1 friendly hitbox at the centre of the
				// top edge, using the roll attack stats. The knockback angle is 75 when
				// localScale.x is positive and 105 otherwise, and _prev_up_bump_time limits this
				// to once per 0.1 s.
				if (this._mover2.collision_info.above && this.velocity.y > 0f && !this._InWaterState() && this.StateFn != new System.Action(this._STATE_ClimbingLadder))
				{
					if (Time.time - this._prev_up_bump_time > 0.1f)
					{
						Hitbox.AttackStat attackStat = DB.AT_map["p1_gale_roll_atk"];
						if (this._transform.localScale.x > 0f)
						{
							attackStat.knock_back_angle = 75f;
						}
						else
						{
							attackStat.knock_back_angle = 105f;
						}
						PT2.item_gen.BorrowHitbox(0.1f, true, Vector2.Lerp(this._mover2.raycast_origins.top_left, this._mover2.raycast_origins.top_right, 0.5f), new Vector2(0.4f, 1f), attackStat, this._transform, Hitbox.TEAM_ORIENTATION.FRIENDLY, 0f);
						this._prev_up_bump_time = Time.time;
					}
				}
				// Zeroing vertical velocity on ceiling or floor contact keeps gravity from
				// accumulating while grounded; the Hurt state keeps its vertical velocity.
				if (this.StateFn != new System.Action(this._STATE_Hurt))
				{
					this.velocity.y = 0f;
				}
			}
		}
		
		// While the flag is set, heals 1 HP every 2 seconds, only when below max_hp, and spawns a
		// rising particle within 0.25 of the body horizontally. The timer resets even at full
		// health, so heals never bank up.
		if (this.DEBUG_HAS_BLOOD_RING)
		{
			this._blood_ring_timer += Time.deltaTime;
			if (this._blood_ring_timer > 2f)
			{
				_blood_ring_timer = 0f;
				
				if (PT2.gale_interacter.stats.hp < PT2.gale_interacter.stats.max_hp)
				{
					PT2.gale_interacter.stats.hp += 1;
					PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp, false, false);

					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x - 0.25f + 0.5f*Random.value, _transform.position.y + Random.value), 2, Vector2.up, // move up
					 DIRECTION.UP, "92278f", false);
				}
			}
		}
		if (this.i_frames > 0)
		{
			this.i_frames--;
		}
		// While stamina_stun is positive, stamina does not regenerate. The stun decays 1 per
		// second, 4 per second with a stamina buff, plus 0.5 more when ducking with
		// DEBUG_CAN_ULT_DEFEND; a stun of 2 with a buff lasts 0.5 s.
		if (this.stamina_stun > 0f)
		{
			if (PT2.gale_interacter.stats.stamina_buff > 0f)
			{
				this.stamina_stun -= 4f * Time.deltaTime;
			}
			else
			{
				this.stamina_stun -= Time.deltaTime;
			}
			if (DEBUG_CAN_ULT_DEFEND && StateFn == new System.Action(this._STATE_Ducking))
			{
				this.stamina_stun -= 0.5f * Time.deltaTime;
			}
		}
		else
		{
			// Regen is per step, not scaled by time: +1, or +2 with a buff, plus 0.65 when ducking
			// with DEBUG_CAN_ULT_DEFEND. The result is capped to max_stamina a few steps later.
			if (PT2.gale_interacter.stats.stamina_buff > 0f)
			{
				PT2.gale_interacter.stats.stamina += 2f;
			}
			else
			{
				PT2.gale_interacter.stats.stamina += 1f;
			}
			if (DEBUG_CAN_ULT_DEFEND && StateFn == new System.Action(this._STATE_Ducking))
			{
				PT2.gale_interacter.stats.stamina += 0.65f;
			}
		}
		// Buff timers pause during map walking. When a timer crosses zero the sprite pulses, green
		// for stamina and red for attack, and attack expiry also clears _atk_buff_power.
		if (this.StateFn != new System.Action(this._STATE_MapWalking))
		{
			if (PT2.gale_interacter.stats.stamina_buff > 0f)
			{
				PT2.gale_interacter.stats.stamina_buff -= Time.deltaTime;
				if (PT2.gale_interacter.stats.stamina_buff <= 0f)
				{
					this._PulseSpriteColor(Color.green);
				}
			}
			if (PT2.gale_interacter.stats.attack_buff > 0f)
			{
				PT2.gale_interacter.stats.attack_buff -= Time.deltaTime;
				if (PT2.gale_interacter.stats.attack_buff <= 0f)
				{
					this._atk_buff_power = 0;
					this._PulseSpriteColor(Color.red);
				}
			}
		}
		this._LampDepletionPerFrame();
		// This clamp limits only the top; stamina can go negative through costs such as the water
		// drain.
		if (PT2.gale_interacter.stats.stamina > PT2.gale_interacter.stats.max_stamina)
		{
			PT2.gale_interacter.stats.stamina = PT2.gale_interacter.stats.max_stamina;
		}
		PT2.hud_stamina.J_SetCurrentStamina(PT2.gale_interacter.stats.stamina);
		
		// Grounded momentum.x is first multiplied by 0.6, then both components by 0.9, and values
		// under 0.01 snap to zero. For example, grounded momentum.x 5 becomes 2.7 after one step
		// and 1.458 after two.
		if (this._mover2.collision_info.below)
		{
			this.momentum.x = this.momentum.x*0.6f;
		}
		if (this.momentum.x != 0f || this.momentum.y != 0f)
		{
			this.momentum = this.momentum*0.9f;
			if (Mathf.Abs(this.momentum.x) < 0.01f)
			{
				this.momentum.x = 0f;
			}
			if (Mathf.Abs(this.momentum.y) < 0.01f)
			{
				this.momentum.y = 0f;
			}
		}
		if (this._need_to_change_hitbox)
		{
			// Retried every step until the platbox size exactly equals the goal size. The injured
			// tag selects the mask set without the ENEMY variants.
			if (this._goal_hitbox_size == this._platbox.size)
			{
				this._need_to_change_hitbox = false;
			}
			else
			{
				if (base.tag == GL.tag_player_injured)
				{
					GL.C_SetHitbox(this._platbox, this._goal_hitbox_size, this._goal_hitbox_offset, GL.mask_GROUND_LIFTABLE, GL.mask_GROUND_LIFTABLE_OWP, GL.mask_GROUND_LIFTABLE, 0.2f, 0.015f, 0.01f, true);
				}
				else
				{
					GL.C_SetHitbox(this._platbox, this._goal_hitbox_size, this._goal_hitbox_offset, GL.mask_GROUND_LIFTABLE_ENEMY, GL.mask_GROUND_LIFTABLE_OWP_ENEMY, GL.mask_GROUND_LIFTABLE_ENEMY, 0.2f, 0.015f, 0.01f, true);
				}
			}
		}
		if (this._restore_tag_from_injury)
		{
			this.__RestoreTagFromInjury();
		}
		// Unsticking from ground is skipped in the devoured, map-walking and RC no-gravity states.
		if (this.StateFn != new System.Action(this._STATE_ComboedDevoured) && this.StateFn != new System.Action(this._STATE_MapWalking) && this.StateFn != new System.Action(this._STATE_RC_MovementNoGravity))
		{
			GL.C_UnstickPlatbox(this._platbox, GL.mask_GROUND);
		}
		// Runs every step the body is below y = -2, returning to the checkpoint with a camera
		// focus and blink.
		if (this._transform.position.y < -2f)
		{
			PT2.camera_control.ActionStealFocus(this._transform, 0.1f);
			PT2.gale_interacter.ReturnToCheckpoint();
			PT2.juicer.J_BlinkFlash(this._sprite, true, 2f, LeanTweenType.linear, null);
		}
		
		// The counter is incremented before the tests and reset at 15, so it cycles 1 to 15. Each
		// effect fires once per 15 steps: the stored-charge particle at 5, the stamina buff at 10
		// and the attack buff at 15. The counter freezes during map walking and RC movement.
		if (StateFn != new System.Action(this._STATE_MapWalking) && StateFn != new System.Action(this._STATE_RC_MovementNoGravity))
		{
			this._particle_effects_counter += 1;	
			if (this._stored_charge_atk && this._particle_effects_counter == 5)
			{
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x - 0.75f + 1.5f*Random.value, _transform.position.y - 1f + 2f*Random.value), 2, Vector2.up, // move up
				 DIRECTION.UP, GL.cyan_color, false);
			}

			if (PT2.gale_interacter.stats.stamina_buff > 0f && this._particle_effects_counter == 10)
			{				
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x - 0.75f + 1.5f*Random.value, _transform.position.y - 1f + 2f*Random.value), 6, new Vector2(0f, 0.3f),
				 DIRECTION.NONE, GL.green_color, false);
			}
			if (PT2.gale_interacter.stats.attack_buff > 0f && this._particle_effects_counter == 15)
			{				
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x - 0.75f + 1.5f*Random.value, _transform.position.y - 1f + 2f*Random.value), 7, new Vector2(0f, 0.5f),
				 DIRECTION.NONE, GL.red_color, false);
			}

			if (this._particle_effects_counter >= 15) {
				this._particle_effects_counter = 0;
			}
		}
	}
	
	/// <summary>
	/// Plays common sound 129, then runs two colour lerps: the current colour to the pulse colour,
	/// and the pulse colour back to white. The second lerp gets 0.4 where the first gets 0.
	/// </summary>
	private void _PulseSpriteColor(Color pulse_color)
	{
		PT2.sound_g.PlayCommonSfx(129, this._transform.position, 1f, 0f, 0.75f, 0f);
		PT2.juicer.J_ColorLerp(this._sprite, true, this._sprite.color, pulse_color, 0.4f, 0f, LeanTweenType.linear, null, false, 1f);
		PT2.juicer.J_ColorLerp(this._sprite, true, pulse_color, Color.white, 0.4f, 0.4f, LeanTweenType.linear, null, false, 1f);
	}
	/// <summary>
	/// Called each step while _restore_tag_from_injury is set. After _injury_timer reaches 0.2 s,
	/// the platbox must overlap no enemy-mask collider on three consecutive checks (counter above
	/// 2) before the player tag returns. Any overlap restarts the streak, and _injury_timer is not
	/// reset here.
	/// </summary>
	private void __RestoreTagFromInjury()
	{
		this._injury_timer += Time.deltaTime;
		if (this._injury_timer < 0.2f)
		{
			return;
		}
		Collider2D collider = Physics2D.OverlapArea(GL.C_GetBoxCorner(this._platbox, false, false, 0f, 0f), GL.C_GetBoxCorner(this._platbox, true, true, 0f, 0f), GL.mask_ENEMY);
		if (collider)
		{
			this._restore_tag_counter = 0;
		}
		else
		{
			this._restore_tag_counter += 1;
			if (this._restore_tag_counter > 2)
			{
				base.tag = GL.tag_player;
				this._restore_tag_from_injury = false;
			}
		}
	}
	/// <summary>
	/// States listed here skip gravity in FixedUpdate.
	/// </summary>
	private bool _InNonGravityState()
	{
		return this.StateFn == new System.Action(this._STATE_ClimbingLadder) || this.StateFn == new System.Action(this._STATE_MapWalking) || this.StateFn == new System.Action(this._STATE_ComboedDevoured) || this.StateFn == new System.Action(this._STATE_RC_MovementNoGravity) || this.StateFn == new System.Action(this._STATE_Hovering) || this.StateFn == new System.Action(this._STATE_Sleeping);
	}
	/// <summary>
	/// Water states skip gravity, enable the stamina drain, reset fall timing and suppress
	/// ceiling-bump hitboxes.
	/// </summary>
	private bool _InWaterState()
	{
		return this.StateFn == new System.Action(this._STATE_FloatOnWater) || this.StateFn == new System.Action(this._STATE_DivedIntoWater) || this.StateFn == new System.Action(this._STATE_WaterDash) || this.StateFn == new System.Action(this._STATE_Drowning);
	}
	/// <summary>
	/// Runs after the state method and before gravity. On the landing step, the previous step's
	/// floor contact has already zeroed vy, so the accumulated _fall_time is judged here. Any
	/// non-negative vy resets it, including the apex of a jump, so only continuous descent counts.
	/// </summary>
	private void _CheckForFallImpact()
	{
		if (this._InWaterState())
		{
			this._fall_time = 0f;
			return;
		}
		if (this.velocity.y < 0f)
		{
			this._fall_time += Time.deltaTime;
		}
		else
		{
			if (this._mover2.collision_info.below)
			{
				if (this._fall_time > 0.55f)
				{
					this._GroundImpactDust();
					// Intensity rises linearly from 0 at 0.55 s to 1 at 1.0 s and is clamped. For
					// example, 0.775 s gives intensity 0.5, pitch 0.85, volume 0.725 and shake
					// 0.25 by 0.0390625.
					float intensity = (this._fall_time - 0.55f) / 0.45f;
					intensity = ((intensity <= 1f) ? intensity : 1f);
					float pitch = 1.1f - 0.5f * intensity;
					float volume = 0.45f + 0.55f * intensity;
					PT2.sound_g.PlayGlobalCommonSfx(108, volume, pitch, 1);
					GL.E_PlayFootstepSfx(GL.M_FootstepFinder(this._platbox.bounds, 3, 2f, 0.015f), volume, pitch, 0f, true, 1, true, 2f);
					PT2.camera_control.ActionShake(0.125f + 0.25f * intensity, 0.015625f + 0.046875f * intensity, 2, 0, true);
					PT2.juicer.J_ScaleSineWobble(this._sprite_transform, 0.4f, 0.15f * intensity, 2, LeanTweenType.linear, null, 0f);
				}
				else if (this._fall_time > 0.1f)
				{
					GL.E_PlayFootstepSfx(GL.M_FootstepFinder(this._platbox.bounds, 3, 2f, 0.015f), 0.45f, 1.1f, 0f, true, 1, true, 2f);
				}
			}
			this._fall_time = 0f;
		}
	}
	/// <summary>
	/// Rate-limited to once per 0.1 s. Passing intensity -1 means nothing is emitted when
	/// submerged.
	/// </summary>
	private void _GroundImpactDust()
	{
		float time = Time.time;
		if (time - this._prev_impact_dust_time < 0.1f)
		{
			return;
		}
		this._prev_impact_dust_time = time;
		this._EmitDustOrWaterParticle(-0.3f, -0.75f, DIRECTION.LEFT, -1, 0f, 1);
		this._EmitDustOrWaterParticle(0.3f, -0.75f, DIRECTION.RIGHT, -1, 0f, 1);
	}
	/// <summary>
	/// On dry land it always emits a white cloud puff. In water, intensity -1 emits nothing;
	/// otherwise a downward ray finds the surface and places a splash coloured by that WaterLogic.
	/// Intensities above 2 add num_h20_parts_4_dash small bits.
	/// </summary>
	private void _EmitDustOrWaterParticle(float offset_x, float offset_y, DIRECTION dir, int water_splash_intensity = -1, float water_offset_x = 0f, int num_h20_parts_4_dash = 1)
	{
		if (this._percent_submersed_in_water <= 0f)
		{
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(this._transform.position.x + offset_x, this._transform.position.y + offset_y), -1, new Vector2(0.7f, 0.7f), dir, "ffffff", false);
			return;
		}
		if (water_splash_intensity == -1)
		{
			return;
		}
		// The ray starts 2 units above the body and runs 4 units down, so it finds a water surface
		// within 2 units of the body's y; splash_pos is the hit point.
		RaycastHit2D water_hit = Physics2D.Raycast(new Vector2(this._transform.position.x + water_offset_x, this._transform.position.y + 2f), -Vector2.up, 4f, GL.mask_WATER);
		if (!water_hit)
		{
			return;
		}
		string game_purple = water_hit.collider.gameObject.GetComponent<WaterLogic>()._water_splash_color_string;
		Vector3 splash_pos = new Vector3(this._transform.position.x + water_offset_x, this._transform.position.y + 2f - water_hit.distance, 0f);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, splash_pos, water_splash_intensity, Vector2.zero, dir, game_purple, false);
		if (water_splash_intensity > 2)
		{
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, splash_pos, num_h20_parts_4_dash, Vector2.zero, DIRECTION.UP, game_purple, false);
		}
	}
	/// <summary>
	/// Forces a 10-unit-per-second slide while either slope angle exceeds 50, resetting _wait_time.
	/// It returns to DEFAULT 0.125 s after the slope stops being steep, or after _wait_time_alt
	/// passes 2 s on a steep slope.
	/// </summary>
	private void _STATE_SlippingDownSlope()
	{
		this._dust_timer += Time.deltaTime;
		this._wait_time_alt += Time.deltaTime;
		if (this._dust_timer > 0.15f)
		{
			this._dust_timer = 0f;
			this._EmitDustOrWaterParticle(0f, -0.75f, (this._transform.localScale.x > 0f) ? DIRECTION.LEFT : DIRECTION.RIGHT, 3, 0f, 1);
		}
		this._fall_time = 0f;
		Vector2 slope_angles = this._mover2.GaleScanSlopeAngles();
		if (slope_angles.x > 50f || slope_angles.y > 50f)
		{
			this._wait_time = 0f;
			float slide_angle;
			// Uses the larger angle. x = 60 gives 300; y = 60 gives 240.
			if (slope_angles.x > slope_angles.y)
			{
				slide_angle = 360f - slope_angles.x;
			}
			else
			{
				slide_angle = 180f + slope_angles.y;
			}
			this.velocity = 10f * GL.M_AngleToVector2(slide_angle, 1f);
			if (this._wait_time_alt > 2f)
			{
				this._GoToState(GaleLogicOne.GALE_STATE.DEFAULT, 0f);
				// Setting _wait_time_alt to -1 means the next _CheckForSlippage must accumulate
				// 1.1 s of steepness before it can trigger again.
				this._wait_time_alt = -1f;
			}
		}
		else if (this._wait_time > 0.125f)
		{
			this._GoToState(GaleLogicOne.GALE_STATE.DEFAULT, 0f);
		}
	}
	/// <summary>
	/// Reports slippage only after more than 0.1 s of continuous steepness. Steep means either
	/// angle is above 50, but never when either angle is exactly 0.
	/// </summary>
	private bool _CheckForSlippage()
	{
		Vector2 slope_angles = this._mover2.GaleScanSlopeAngles();
		bool is_steep = slope_angles.x > 50f || slope_angles.y > 50f;
		if (slope_angles.x == 0f || slope_angles.y == 0f)
		{
			is_steep = false;
		}
		if (is_steep)
		{
			this._wait_time_alt += Time.deltaTime;
			if (this._wait_time_alt > 0.1f)
			{
				return true;
			}
		}
		else
		{
			this._wait_time_alt = 0f;
		}
		return false;
	}
	/// <summary>
	/// Checks slippage first, so a steep slope overrides all ground input. Facing changes only when
	/// stick_ping_pong_counter exceeds 1, i.e. after two steps of stick input opposite the current
	/// facing; the neutral stick decrements the counter by one per step.
	/// </summary>
	private void _STATE_Default()
	{
		if (this._CheckForSlippage())
		{
			this._GoToState(GaleLogicOne.GALE_STATE.SLIP_ON_SLOPE, 0f);
			return;
		}
		bool wall_ahead = this._WallInGalesWay(this._transform.localScale.x > 0f);
		float stick_tilt = Mathf.Abs(this._control.LEFT_RIGHT_AXIS);
		// Against a wall, vx halves each step instead of accelerating, and the run animation is
		// replaced by idle.
		if (wall_ahead)
		{
			this.velocity.x = this.velocity.x*0.5f;
		}
		else
		{
			this._MovementVx(this.max_vx_run, this.acceleration_x, 0.6f, true ,true);
		}
		if (!this._control.IsControlStickDeadZoneAxis(0.05f, true, true))
		{
			this._anim.speed = 1f;
			if (wall_ahead)
			{
				this._anim.SetInteger(this.anim_state, 0);
			}
			else if (stick_tilt > 0.85f)
			{
				this._anim.SetInteger(this.anim_state, 1);
			}
			else
			{
				// Partial tilt plays the walk animation with speed tilt + 0.1; for example, tilt
				// 0.5 gives 0.6.
				this._anim.SetInteger(this.anim_state, 59);
				this._anim.speed = stick_tilt + 0.1f;
			}
			Vector3 facing_scale = new Vector3((this._control.LEFT_RIGHT_AXIS > 0f) ? 1 : (-1), 1f, 1f);
			if (this._transform.localScale.x < 0f)
			{
				if (facing_scale.x > 0f)
				{
					this.stick_ping_pong_counter += 1;
				}
			}
			else
			{
				if (facing_scale.x < 0f)
				{
					this.stick_ping_pong_counter += 1;
				}
			}
			if (this.stick_ping_pong_counter > 1)
			{
				this._transform.localScale = facing_scale;
				this.stick_ping_pong_counter = 0;
			}
		}
		else
		{
			this.stick_ping_pong_counter -= 1;
			if (this.stick_ping_pong_counter < 0)
			{
				this.stick_ping_pong_counter = 0;
			}
			this._anim.SetInteger(this.anim_state, 0);
			this._anim.speed = 1f;
		}
		if (this._control.UP_DOWN_AXIS <= -0.95f || this._control.CROUCH_HELD)
		{
			this._GoToState(GaleLogicOne.GALE_STATE.GO_TO_DUCK, 0f);
			return;
		}
		if (!this._mover2.collision_info.below && this._mover2.DistanceToGround(2f) > 0.5f)
		{
			this._GoToState(GaleLogicOne.GALE_STATE.IN_AIR, 0f);
			return;
		}
	}
	private bool _WallInGalesWay(bool scan_right)
	{
		RaycastHit2D wall_hit = this._WallInGalesWay_Helper(scan_right);
		if (wall_hit)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Casts rays on the facing side, from the top corner down to 0.2 above the bottom corner, each
	/// 0.2 long. Only hits whose surface is more than 46 degrees from up count, so walkable slopes
	/// are ignored. The default hit converts to false.
	/// </summary>
	private RaycastHit2D _WallInGalesWay_Helper(bool scan_right)
	{
		Vector2 start;
		Vector2 finish;
		Vector2 direction;
		if (scan_right)
		{
			direction = new Vector2(0.2f, 0f);
			start = this._mover2.raycast_origins.top_right;
			finish = new Vector2(this._mover2.raycast_origins.bottom_right.x, this._mover2.raycast_origins.bottom_right.y + 0.2f);
		}
		else
		{
			direction = new Vector2(-0.2f, 0f);
			start = this._mover2.raycast_origins.top_left;
			finish = new Vector2(this._mover2.raycast_origins.bottom_left.x, this._mover2.raycast_origins.bottom_left.y + 0.2f);
		}
		HashSet<RaycastHit2D> hits = GL.C_CastMultiRaysAll_RaycastHit2D(start, finish, direction, GL.mask_GROUND_LIFTABLE, 4, GL.white_color, false);
		if (hits.Count == 0)
		{
			return default(RaycastHit2D);
		}
		foreach (RaycastHit2D hit in hits)
		{
			float surface_angle = Vector2.Angle(hit.normal, Vector2.up);
			if (surface_angle > 46f)
			{
				return hit;
			}
		}
		return default(RaycastHit2D);
	}
	/// <summary>
	/// Caps speed at 75% of run speed and always uses animation 36; below 0.85 tilt, animation
	/// speed is tilt + 0.1. Facing flips at once, without the ping-pong counter used on land.
	/// </summary>
	private void _HorizontalMovementInWater()
	{
		bool special_flag = false;
		float stick_tilt = Mathf.Abs(this._control.LEFT_RIGHT_AXIS);
		if (special_flag)
		{
			this.velocity.x = this.velocity.x*0.5f;
		}
		else
		{
			this._MovementVx(this.max_vx_run * 0.75f, this.acceleration_x, 0.6f, true, true);
			
		}
		if (!this._control.IsControlStickDeadZone(0.05f, true))
		{
			this._anim.speed = 1f;
			if (special_flag)
			{
				this._anim.SetInteger(this.anim_state, 36);
			}
			else if (stick_tilt > 0.85f)
			{
				this._anim.SetInteger(this.anim_state, 36);
			}
			else
			{
				this._anim.SetInteger(this.anim_state, 36);
				this._anim.speed = stick_tilt + 0.1f;
			}
			this._transform.localScale = new Vector3((this._control.LEFT_RIGHT_AXIS > 0f) ? 1 : (-1), 1f, 1f);
		} else {
			this._anim.SetInteger(this.anim_state, 36);
		}
	}
	/// <summary>
	/// Each step, vx keeps 95%. Sinking is slowed by _water_rise_rate; rising accelerates 20 per
	/// second up to 4. Once 30% is above water, vy is pinned to 0 and a splash is emitted every 0.2
	/// s, alternating sides via _misc_count.
	/// </summary>
	private void _STATE_Drowning()
	{
		this._wait_time_alt += Time.deltaTime;
		this.velocity.x = this.velocity.x*0.95f;
		if (this.velocity.y < 0f)
		{
			this.velocity.y += this._water_rise_rate * Time.deltaTime;
		}
		else
		{
			this.velocity.y += 20f * Time.deltaTime;
			if (this.velocity.y > 4f)
			{
				this.velocity.y = 4f;
			}
			if (this._percent_above_water > 0.3f)
			{
				this.velocity.y = 0f;
				if (this._wait_time_alt > 0.2f)
				{
					this._wait_time_alt = 0f;
					this._misc_count += 1;
					if (this._misc_count % 2 == 0)
					{
						this._EmitDustOrWaterParticle(0f, -0.75f, DIRECTION.RIGHT, 4, -0.2f, 3);
					}
					else
					{
						this._EmitDustOrWaterParticle(0f, -0.75f, DIRECTION.LEFT, 4, 0.2f, 3);
					}
				}
			}
		}
		// After 3 s in this state, it splashes, returns to the checkpoint, flashes red, refills
		// stamina to 50 if below STAMINA_ACTION_LIMIT and switches to DEFAULT. It then spawns an
		// enemy-team "drowning" hitbox at the body with no owner transform.
		if (this._wait_time > 3f)
		{
			GL.E_GenerateWaterSplash(this._transform.position, 1, true, 141, 1f, 0.4f, DIRECTION.UP);
			PT2.camera_control.ActionStealFocus(this._transform, 0.1f);
			PT2.gale_interacter.ReturnToCheckpoint();
			PT2.juicer.J_BCFlashAdvanced(this._sprite, true, Color.red, Color.white, 2f, 4, LeanTweenType.linear, null, true);
			if (PT2.gale_interacter.stats.stamina < STAMINA_ACTION_LIMIT)
			{
				PT2.gale_interacter.stats.stamina = 50f;
			}
			this._GoToState(GaleLogicOne.GALE_STATE.DEFAULT, 0f);
			PT2.item_gen.BorrowHitbox(0.1f, true, this._transform.position, new Vector2(0.25f, 0.25f), DB.AT_map["drowning"], null, Hitbox.TEAM_ORIENTATION.ENEMY, 0f);
		}
	}
	/// <summary>
	/// Uses the same rise rule as drowning. When over 20% is above water, vy halves and the state
	/// becomes WATER_FLOATING.
	/// </summary>
	private void _STATE_DivedIntoWater()
	{
		this._HorizontalMovementInWater();
		if (this.velocity.y < 0f)
		{
			this.velocity.y += this._water_rise_rate * Time.deltaTime;
		}
		else
		{
			this._anim.SetInteger(GL.anim, 37);
			this.velocity.y += 20f * Time.deltaTime;
			if (this.velocity.y > 4f)
			{
				this.velocity.y = 4f;
			}
			if (this._percent_above_water > 0.2f)
			{
				this.velocity.y = this.velocity.y*0.5f;
				this._GoToState(GaleLogicOne.GALE_STATE.WATER_FLOATING, 0f);
			}
		}
	}
	/// <summary>
	/// Damped spring toward _ideal_submersion_lvl: vy keeps 90% each step plus offset times 10
	/// times dt. Submersed 0.8 against an ideal of 0.5 adds 3 times dt. _misc_count selects the
	/// phase: 0 and 2 slow vx; 1 scares fish and splashes every 0.1 s. The dash ends after 0.975 s.
	/// </summary>
	private void _STATE_WaterDash()
	{
		this.velocity.y = this.velocity.y*0.9f;
		float submersion_offset = this._percent_submersed_in_water - this._ideal_submersion_lvl;
		this.velocity.y += submersion_offset * 10f * Time.deltaTime;
		if (this._misc_count == 0)
		{
			this.velocity.x = this.velocity.x*0.9f;
		}
		else if (this._misc_count == 1)
		{
			this._dust_timer += Time.deltaTime;
			if (this._dust_timer > 0.1f)
			{
				GL.E_ScareFish(this._transform.position, 5f, 1f);
				this._dust_timer = 0f;
				this._EmitDustOrWaterParticle(0f, -0.6f, (this._transform.localScale.x > 0f) ? DIRECTION.LEFT : DIRECTION.RIGHT, 3, 0f, 1);
			}
		}
		else if (this._misc_count == 2)
		{
			this.velocity.x = this.velocity.x*0.9f;
		}
		if (this._wait_time > 0.975f)
		{
			this._GoToState(GaleLogicOne.GALE_STATE.WATER_FLOATING, 0f);
		}
	}
	/// <summary>
	/// Uses the same spring as the water dash. _misc_count scares nearby fish every 26 steps.
	/// </summary>
	private void _STATE_FloatOnWater()
	{
		this._HorizontalMovementInWater();
		this.velocity.y = this.velocity.y*0.9f;
		float submersion_offset = this._percent_submersed_in_water - this._ideal_submersion_lvl;
		this.velocity.y += submersion_offset * 10f * Time.deltaTime;
		this._misc_count += 1;
		if (this._misc_count > 25)
		{
			this._misc_count = 0;
			GL.E_ScareFish(this._transform.position, 2.4f, 1f);
		}
	}
	private void _FailLedgeDrop()
	{
		PT2.juicer.J_ColorLerp(this._sprite, true, Color.white, GL.C_HexToColor("b7b6b6", 255), 0.25f, 0f, LeanTweenType.linear, null, true, 1f);
		PT2.sound_g.PlayCommonSfx(155, this._transform.position, 1f, 0f, 1.3f, 0f);
		PT2.juicer.J_ScaleSineWobbleAdvanced(this._sprite_transform, Vector3.one, 0.125f, 0.1f, 1, 1, true, LeanTweenType.linear, null, 0f, 0f);
	}
	/// <summary>
	/// Passes itself as the lerp's completion callback, so the grey pulse repeats every 0.5 s. The
	/// chain stops when the state changes or the director takes over.
	/// </summary>
	private void _FX_SprintGlowing()
	{
		if (PT2.director.is_directing)
		{
			return;
		}
		if (this.StateFn == new System.Action(this._STATE_Sprinting) || (this._is_sprinting && this.StateFn == new System.Action(this._STATE_MapWalking)))
		{
			PT2.juicer.J_ColorLerp(this._sprite, true, Color.white, GL.C_HexToColor("b7b6b6", 255), 0.5f, 0f, LeanTweenType.linear, new System.Action(this._FX_SprintGlowing), true, 1f);
		}
	}
	/// <summary>
	/// Drains STAMINA_SPRINT_COST every step. At 5 stamina or less it clears SPRINT_HELD, so the
	/// release branch runs later in this same step.
	/// </summary>
	private void _STATE_Sprinting()
	{
		this._dust_timer += Time.deltaTime;
		if (this._dust_timer > 0.15f)
		{
			this._dust_timer = 0f;
			this._EmitDustOrWaterParticle(0f, -0.75f, (this._transform.localScale.x > 0f) ? DIRECTION.LEFT : DIRECTION.RIGHT, 3, 0f, 1);
		}
		this._UseUpStamina(STAMINA_SPRINT_COST, false);
		if (PT2.gale_interacter.stats.stamina <= 5f)
		{
			this._control.SPRINT_HELD = false;
		}
		if (this._CheckForSlippage())
		{
			this._GoToState(GaleLogicOne.GALE_STATE.SLIP_ON_SLOPE, 0f);
			return;
		}
		if (this._control.UP_DOWN_AXIS <= -0.95f || this._control.CROUCH_HELD)
		{
			// Crouching mid-sprint costs 10.5 extra stamina and rolls.
			this._UseUpStamina(10.5f, false);
			this._GoToState(GaleLogicOne.GALE_STATE.ROLLING, 0.55f);
			return;
		}
		if (this._WallInGalesWay(this._transform.localScale.x > 0f))
		{
			this._GoToState(GaleLogicOne.GALE_STATE.DEFAULT, 0f);
			return;
		}
		// Released: vx keeps 98.5% per step, and animation speed is the squared ratio to sprint
		// speed, so half sprint speed gives 0.25. Below run speed it returns to DEFAULT.
		if (!this._control.SPRINT_HELD)
		{
			this.velocity.x = this.velocity.x*0.985f;
			this._anim.speed = Mathf.Abs(this.velocity.x / this.max_vx_sprint);
			this._anim.speed *= this._anim.speed;
			if (Mathf.Abs(this.velocity.x) < this.max_vx_run)
			{
				this._GoToState(GaleLogicOne.GALE_STATE.DEFAULT, 0f);
				return;
			}
		}
		else
		{
			this._anim.speed = 1f;
			// Held: vx grows 2% per step and is rescaled to max_vx_sprint, keeping its sign.
			this.velocity.x = this.velocity.x*1.02f;
			float speed_x = Mathf.Abs(this.velocity.x);
			if (speed_x > this.max_vx_sprint)
			{
				this.velocity.x = this.velocity.x * (this.max_vx_sprint / speed_x);
			}
		}
		if (!this._mover2.collision_info.below && this._mover2.DistanceToGround(2f) > 0.5f)
		{
			this._GoToState(GaleLogicOne.GALE_STATE.IN_AIR, 0f);
			// Carries sprint speed into momentum so the jump keeps it.
			this.momentum.x = this.velocity.x;
			return;
		}
		if (this._transform.localScale.x > 0f)
		{
			if (this._control.LEFT_RIGHT_AXIS < -0.75f)
			{
				this._GoToState(GaleLogicOne.GALE_STATE.SKID_STATE, 0f);
				return;
			}
		}
		else if (this._control.LEFT_RIGHT_AXIS > 0.75f)
		{
			this._GoToState(GaleLogicOne.GALE_STATE.SKID_STATE, 0f);
		}
	}
	/// <summary>
	/// Dust appears 0.5 ahead in the travel direction, and intensity -1 means none in water. vx
	/// keeps 89% per step, so 10 drops below 1 after 20 steps and returns to DEFAULT.
	/// </summary>
	private void _STATE_Skidding()
	{
		this._dust_timer += Time.deltaTime;
		if (this._dust_timer > 0.1f)
		{
			this._dust_timer = 0f;
			this._EmitDustOrWaterParticle((this.velocity.x > 0f) ? 0.5f : (-0.5f), -0.75f, (this._transform.localScale.x > 0f) ? DIRECTION.RIGHT : DIRECTION.LEFT, -1, 0f, 1);
		}
		this.velocity.x = this.velocity.x*0.89f;
		if (Mathf.Abs(this.velocity.x) < 1f)
		{
			this._GoToState(GaleLogicOne.GALE_STATE.DEFAULT, 0f);
			return;
		}
		if (!this._mover2.collision_info.below && this._mover2.DistanceToGround(2f) > 0.5f)
		{
			this._GoToState(GaleLogicOne.GALE_STATE.IN_AIR, 0f);
			return;
		}
	}

	/// <summary>
	/// Type 0 goes to DEFAULT and type 2 to IN_AIR; any other value leaves the state unchanged.
	/// </summary>
	public void _EventAttackFinished(int attack_type)
	{
		switch(attack_type)
		{
			case 0:
				{
					this._GoToState(GaleLogicOne.GALE_STATE.DEFAULT, 0f);
					break;
				}
			case 2:
				{
					this._GoToState(GaleLogicOne.GALE_STATE.IN_AIR, 0f);
					break;
				}
		}
	}
}
