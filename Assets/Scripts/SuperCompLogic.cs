/*
 * Runs a boss fight as a state machine. Initialize resets health, shield, panels and looping audio
 * and parks the boss in a pre-battle wait. The fight starts on the "start_battle" message, or on a
 * hit once interrupts are allowed. Each FixedUpdate advances the shared _wait_time, runs the
 * current StateFn delegate, and then eases the head sprites toward the goal pose last set by
 * _AnimateMajorSkull. _GoToState resets the per-state scratch fields, stops audio tied to the
 * state being left, plays entry effects and installs the next delegate; attack states hand off
 * through _ChooseNextAttack, which cycles _attack_order. ReceiveAttackResult drains shield hp,
 * whose exhaustion runs break, regeneration and recovery, or drains boss hp, whose exhaustion runs
 * the death sequence.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gets hits through ReceiveAttackResult and scripted string messages through InformStringEvent;
/// ReceiveGalesJump always answers NOTHING.
/// </summary>
public class SuperCompLogic : MonoBehaviour, IOwnHurtbox, IMessageInterface, IGaleJumpable
{
	/// <summary>
	/// Initialize sets an animator integer on _shield_animator, so this cache must be filled before
	/// Initialize is called.
	/// </summary>
	private void Awake()
	{
		this._shield_animator = this.shield_graphic.GetComponent<Animator>();
	}


	/// <summary>
	/// Resets every piece of fight state, so an object that went back to its pool at the end of the
	/// death sequence can be set up again from scratch. defeated_GIS is stored and only used once
	/// the death sequence finishes.
	/// </summary>
	public void Initialize(bool face_right, string instruction, string defeated_GIS)
	{
		base.transform.localScale = ((!face_right) ? GL.flipped_x : Vector3.one);
		this._master_defeated_GIS = defeated_GIS;
		this.skull_graphic.transform.localScale = Vector3.one;
		this.eye_graphic.transform.localScale = Vector3.one;
		this.skull_graphic.color = Color.white;
		this.eye_graphic.color = Color.white;
		this.skull_graphic.transform.localEulerAngles = Vector3.zero;
		this.eye_graphic.transform.localEulerAngles = Vector3.zero;

		// Boss hp starts at 450 and shield hp at 40; the health bars created on "start_battle"
		// read these values for their starting fill.
		this._hp = (this._max_hp = 450);
		this._shield_hp = (this._max_shield_hp = 40);
		this._times_shield_broke = 0;
		// Only the shield hurtbox is live at first; SHIELDS_DOWN_2 swaps to the skull and
		// _STATE_Recovery swaps back.
		this.shield_hurtbox.Activate(true, 0f, 0f);
		this.skull_hurtbox.Activate(false, 0f, 0f);
		int i = 0;

		while (i < this.shock_panels.Length)
		{
			// Panels are laid out 3 units apart starting at local x 4.5: panel 0 at 4.5, panel 1
			// at 7.5, panel 8 at 28.5.
			this.shock_panels[i].transform.localPosition = new Vector3(4.5f + (float)i * 3f, 0f, 0f);
			this.shock_panels[i].Reset();
			i++;
		}

		// Both loops follow the boss for the whole fight; _GoToState stops the fan loop when
		// leaving the bomb storm and the electric loop when leaving floor denial.
		this._fan_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
		this._fan_looping_audio.Follow(base.transform);
		this._fan_looping_audio.SetUp(false, 0, "comp_fan", true, 1f, 0f, 1f, 50f, true);
		this._electric_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
		this._electric_looping_audio.Follow(base.transform);
		this._electric_looping_audio.SetUp(false, 0, "comp_denial_loop", true, 1f, 0f, 1f, 50f, true);
		this._attack_order_index = 0;
		// -1 makes the first increment in _InstructPanelsShock land on sequence 0.
		this._destruct_seq_index = -1;
		this._OWP_set_index = 0;
		this.shield_graphic.enabled = true;
		this.shield_graphic.transform.localScale = new Vector3(2f, 2f, 1f);
		this._shield_animator.SetInteger(GL.anim, 9);
		this._default_shield_color = GL.C_HexToColor("ff00ff", 51);
		this.shield_graphic.color = this._default_shield_color;
		// With both flags false, any hit before the fight goes to _PotentiallyQuickStartFight
		// instead of doing damage.
		this._boss_interruptable = false;
		this._started_fight = false;
		// PREBATTLE_WAIT has an empty state function, so the boss only idles its head until a
		// message or hit moves it on.
		this._GoToState(SuperCompLogic.STATE.PREBATTLE_WAIT);
	}


	/// <summary>
	/// _wait_time is advanced before the state runs, so a state that sets _wait_time to a negative
	/// value delays itself by that many seconds. The head is animated after the state, so pose
	/// changes made this tick take effect at once.
	/// </summary>
	void FixedUpdate()
	{
		this._wait_time += Time.deltaTime;
		if (this.StateFn != null)
		{
			this.StateFn();
		}

		this._ANIMATE_Head();
	}


	/// <summary>
	/// Enters the state at the current index and then advances it with wraparound. Starting from
	/// index 0 the order is shock panels, summon, bomb storm, floor denial, saws, then back to
	/// shock panels; at index 4 it enters the saws, the index becomes 5, and it wraps to 0.
	/// </summary>
	private void _ChooseNextAttack()
	{
		this._GoToState(this._attack_order[this._attack_order_index]);
		this._attack_order_index++;

		if (this._attack_order_index >= this._attack_order.Length)
		{
			this._attack_order_index = 0;
		}
	}


	/// <summary>
	/// Clears the shared phase, timer and counter first, so entry cases that set _wait_time,
	/// _misc_counter or _state_phase after the reset (bomb storm, saws, death) keep their own
	/// starting values. _state_DURATION is not reset here.
	/// </summary>
	private void _GoToState(SuperCompLogic.STATE new_state)
	{
		this._state_phase = 0;
		this._wait_time = 0f;
		this._misc_counter = 0;
		// Delegate equality compares target and method, so a newly built Action matches StateFn
		// exactly when the boss is leaving that state; this runs before StateFn is reassigned
		// below.
		if (this.StateFn == new Action(this._STATE_BombStorm))
		{
			this._fan_looping_audio.Stop();
		}

		// Leaving floor denial turns puzzle ids 1 to 8 back on and silences the electric loop,
		// whatever groups the pattern left on or off.
		if (this.StateFn == new Action(this._STATE_FloorDenial))
		{
			this._FlipAllOWPs(true);
			this._electric_looping_audio.Stop();
		}

		switch (new_state)
		{
			case SuperCompLogic.STATE.PREBATTLE_WAIT:
				this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.NEUTRAL_START);
				this.StateFn = new Action(this._STATE_PrebattleWait);
				break;
			case SuperCompLogic.STATE.BOOTING_UP:
				PT2.sound_g.PlayUncommonSfx("wrecker_power_up", base.transform.position, 1f, 0f, 0.8f, 0f);
				this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.NEUTRAL);
				this.StateFn = new Action(this._STATE_BootingUp);
				break;
			case SuperCompLogic.STATE.ATK_BOMB_STORM:
				this._DesummonBots();
				this._fan_looping_audio.AdjustVolumeGradually(1f, 0.05f);
				PT2.sound_g.PlayGlobalUncommonSfx("comp_drive", 1f, GL.M_RandomPitch(1f, 0.1f), 0);
				this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.CANCEL_MINOR_MOVEMENTS);
				this._AnimateFans(true);
				this.StateFn = new Action(this._STATE_BombStorm);
				// The negative start holds off the ramp in _STATE_BombStorm for half a second, and
				// the storm ends 16 s after that point, so the attack lasts 16.5 s.
				this._wait_time = -0.5f;
				break;
			case SuperCompLogic.STATE.ATK_SUMMON_MACHINERY:
				this._DesummonBots();
				this.StateFn = new Action(this._STATE_SummonMachinery);
				break;
			case SuperCompLogic.STATE.ATK_SHOCK_PANELS:
				// The shock attack runs three destruct sequences; _DoShockDestructSequence sets
				// StateFn itself and uses up one of the three at once.
				this._num_session_atks_left = 3;
				this._DoShockDestructSequence();
				break;
			case SuperCompLogic.STATE.ATK_LAUNCH_SAWS:
				this._num_session_atks_left = 12;
				PT2.sound_g.PlayUncommonSfx("comp_weapons_launch", base.transform.position, 1f, 0f, 1f, 0f);
				this._AnimateSeries_HeadDownThrust();
				// About 60% of the time the volley pattern with a gap lane is used; otherwise
				// single saws in random lanes.
				if (UnityEngine.Random.value < 0.6f)
				{
					this.StateFn = new Action(this._STATE_LaunchingSawBlades);
				}
				else
				{
					this.StateFn = new Action(this._STATE_LaunchingSawBlades2);
				}

				// Both saw states fire once the counter passes 50, so starting at -50 puts the
				// first launch 101 ticks after entry.
				this._misc_counter = -50;
				break;
			case SuperCompLogic.STATE.ATK_FLOOR_DENIAL:
				PT2.sound_g.PlayUncommonSfx("comp_hyper_program", base.transform.position, 1f, 0f, 1f, 0f);
				PT2.sound_g.PlayUncommonSfx("shock_panel_charge", base.transform.position, 1f, 0f, 0.7f, 0f);
				// Starting with the advance flag set and the index at -1 makes the first toggle
				// switch on group 0.
				this._OWP_advance_index = true;
				this._OWP_index = -1;
				this._SetOwpFlipPattern();
				this._OWP_timer = 0f;
				// All ids go off first, so only the pattern's groups come back on during the
				// attack.
				this._FlipAllOWPs(false);
				this._ToggleOWPsForDenialAtk();
				for (int i = 0; i < this.shock_panels.Length; i++)
				{
					this.shock_panels[i].CreateShockFx(false);
				}

				// Every shown pattern has 8 comma-separated groups, so the duration is 2.25 * 8 +
				// 3 = 21 s and the panels are told 18.75 s. The 2.25 s per group is the 1.25 s
				// plus 1 s toggle cycle in _STATE_FloorDenial.
				int group_count = this._OWP_pattern.Split(new char[]
				{
					','
				}).Length;
				this._state_DURATION = 2.25f * (float)group_count + 3f;
				this._InstructPanelsFloorDeny(this._state_DURATION - 2.25f);
				this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.FLOOR_DENIAL);
				this.StateFn = new Action(this._STATE_FloorDenial);
				break;
			case SuperCompLogic.STATE.SHIELDS_DOWN_1:
			{
				// Counts breaks; from the second break on, each shield hit in ReceiveAttackResult
				// removes 2 instead of 1.
				this._times_shield_broke++;
				PT2.sound_g.PlayUncommonSfx("comp_malfunction", base.transform.position, 1f, 0f, 1f, 0f);
				// Cancels the pending delayedCall chains registered on this gameObject, so a
				// head-thrust step cannot override the break pose.
				LeanTween.cancel(base.gameObject);
				int j = 0;
				while (j < this.shock_panels.Length)
				{
					this.shock_panels[j].Reset();
					j++;
				}

				this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.CANCEL_MINOR_MOVEMENTS);
				this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.SHIELD_BREAK_1);
				this._AnimateFans(false);
				PT2.camera_control.ActionShake(1f, 0.0625f, 2, 0);
				PT2.sound_g.PlayCommonSfx(176, base.transform.position, 1f, 0f, 0.8f, 0f);
				PT2.sound_g.PlayUncommonSfx("wrecker_emp_burst", base.transform.position, 1f, 0f, 1.1f, 0f);
				PT2.juicer.J_ScaleSineWobbleAdvanced(this.shield_graphic.transform, new Vector3(2f, 2f, 1f), 0.5f, 0.25f, 3, 1, true, LeanTweenType.linear);
				PT2.juicer.J_RainbowFlash(this.shield_graphic, 1f);
				this.StateFn = new Action(this._STATE_ShieldsDown1);
				break;
			}
			case SuperCompLogic.STATE.SHIELDS_DOWN_2:
				this._DesummonBots();
				PT2.juicer.J_ShakeZero(this.skull_graphic.transform, 0.5f, 0.25f, LeanTweenType.linear, null);
				PT2.sound_g.PlayUncommonSfx("wrecker_fall", base.transform.position, 1f, 0f, 0.8f, 0f);
				PT2.camera_control.ActionShake(1f, 0.0625f, 2, 0);
				PT2.camera_control.ActionRotate(0.5f, 3f, 2f, false);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, base.transform.position, 4, Vector2.zero, DIRECTION.RIGHT, null, false);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, base.transform.position, 6, Vector2.zero, DIRECTION.RIGHT, null, false);
				PT2.camera_control.ActionRotate(0.75f, 3f, 2f, false);
				PT2.sound_g.PlayCommonSfx(176, base.transform.position, 1f, 0f, 0.8f, 0f);
				PT2.juicer.J_BCFlashAdvanced(this.skull_graphic, false, Color.red, Color.white, 1f, 4, LeanTweenType.linear, null, true);
				PT2.sound_g.PlayUncommonSfx("wrecker_power_down", base.transform.position, 1f, 0f, 0.8f, 0f);
				// Hurtboxes swap here, so the skull can take damage only for the rest of this
				// state and the first 2 s of recovery.
				this.shield_hurtbox.Activate(false, 0f, 0f);
				this.skull_hurtbox.Activate(true, 0f, 0f);
				this.shield_graphic.color = this._default_shield_color;
				this.shield_graphic.enabled = false;
				// _state_DURATION is used here as the shield-regeneration accumulator read by
				// _STATE_ShieldsDown2.
				this._state_DURATION = 0f;
				PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[8], Vector3.zero);
				this.StateFn = new Action(this._STATE_ShieldsDown2);
				break;
			case SuperCompLogic.STATE.RECOVERY:
				this._DesummonBots();
				this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.RECOVERY);
				PT2.sound_g.PlayUncommonSfx("wrecker_power_up", base.transform.position, 1f, 0f, 0.8f, 0f);
				PT2.sound_g.PlayUncommonSfx("comp_force_field", base.transform.position, 1f, 0f, 1f, 0f);
				// The shield is shown but fully transparent; _STATE_Recovery fades its colour in
				// and shrinks its scale.
				this.shield_graphic.enabled = true;
				this.shield_graphic.color = Color.clear;
				PT2.juicer.J_BCFlashAdvanced(this.skull_graphic, false, Color.cyan, Color.white, 1f, 4, LeanTweenType.linear, null, true);
				PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[9], Vector3.zero);
				this.StateFn = new Action(this._STATE_Recovery);
				break;
			case SuperCompLogic.STATE.DEATH_1:
				this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.DEATH_POSE);
				PT2.director.name_transform_map["exp_white"].position = new Vector3(64f, 95.5f, 0f);
				PT2.juicer.J_ShakeZero(this.skull_graphic.transform, 1f, 0.25f, LeanTweenType.linear, null);
				PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_sword_hit", base.transform.position, 1f, 0f, 0.8f, 0f);
				PT2.sound_g.PlayCommonSfx(176, base.transform.position, 1f, 0f, 0.8f, 0f);
				PT2.camera_control.ActionShake(1f, 0.0625f, 2, 0);
				PT2.camera_control.ActionRotate(2f, 4f, 2f, false);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, base.transform.position, 4, Vector2.zero, DIRECTION.RIGHT, null, false);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, base.transform.position, 5, Vector2.zero, DIRECTION.RIGHT, null, false);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, base.transform.position, 6, Vector2.zero, DIRECTION.RIGHT, null, false);
				PT2.sound_g.PlayUncommonSfx("comp_malfunction", base.transform.position, 1f, 0f, 1f, 0f);
				PT2.juicer.J_BCFlashAdvanced(this.skull_graphic, false, Color.red, Color.white, 6f, 4, LeanTweenType.linear, null, true);
				PT2.sound_g.AdjustMusicVolume("p1_boss_battle", 0f, 1f, false);
				// Both hurtboxes go off, so no more hits reach ReceiveAttackResult during the
				// death sequence.
				this.shield_hurtbox.Activate(false, 0f, 0f);
				this.skull_hurtbox.Activate(false, 0f, 0f);
				PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[4], Vector3.zero);
				PT2.save_file.OC_Erase("BART_BOSS_SAYING");
				PT2.save_file.OC_Erase("fighting_MOTHER_COMPUTER");
				// Phase -1 makes the death state spawn its opening bursts on its first tick only.
				this._state_phase = -1;
				this.StateFn = new Action(this._STATE_Death1);
				break;
		}
	}


	private void _STATE_PrebattleWait()
	{
	}


	/// <summary>
	/// Plays two timed sounds and chooses an attack once 6 s have passed. With the index still 0
	/// after "start_battle", the first attack is the shock panels. The first saw pattern also
	/// returns here, so the next attack then follows after another 6 s boot.
	/// </summary>
	private void _STATE_BootingUp()
	{
		if (this._state_phase == 0 && this._wait_time > 1f)
		{
			this._state_phase = 1;
			PT2.sound_g.PlayUncommonSfx("comp_life_detected", base.transform.position, 1f, 0f, 1f, 0f);
		}

		if (this._state_phase == 1 && this._wait_time > 3.5f)
		{
			this._state_phase = 2;
			PT2.sound_g.PlayUncommonSfx("comp_intro_speech1", base.transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f), 0f);
		}

		// Both branches return; the only effect is the call to _ChooseNextAttack once 6 s have
		// passed.
		if (this._wait_time > 6f)
		{
			this._ChooseNextAttack();
			return;
		}
		else
		{
			return;
		}
	}


	private void _STATE_BombStorm()
	{
		float push_scale = 1f;
		// During the first second, push_scale ramps the push from 0 up to the full -5 units/s. For
		// example, at _wait_time 0.5 the push is half speed.
		if (this._state_phase == 0 && this._wait_time > 0f)
		{
			// Phase 0 lasts until the ramp finishes at _wait_time 1, when the circling head pose
			// starts and the mine schedule below can begin.
			if (this._wait_time < 1f)
			{
				push_scale = this._wait_time;
			}
			else
			{
				this._state_phase = 1;
				this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.BOMB_STORM);
			}
		}

		// The push area runs from 37 to 3 units left of the boss and from 5 above to 5 below it;
		// objects on the liftable layer mask inside it are moved by the x offset each tick.
		Vector2 cent_point_A = new Vector2(base.transform.position.x - 37f, base.transform.position.y + 5f);
		Vector2 cent_point_B = new Vector2(base.transform.position.x - 3f, base.transform.position.y - 5f);
		GL.E_MassMoveObjects(cent_point_A, cent_point_B, GL.mask_PLAYER_LIFTABLE, new Vector2(-5f * push_scale * Time.deltaTime, 0f));
		float storm_duration = 16f;
		this._misc_counter++;
		// During the ramp only every third tick emits a particle; after that every tick does.
		bool emit_particle = this._state_phase != 0 || this._misc_counter % 3 == 0;
		// In the last second the chance of a particle equals the time left, so at 15.5 s about
		// half the ticks emit and by 16 s none do.
		if (this._wait_time > storm_duration - 1f)
		{
			emit_particle = (UnityEngine.Random.value < storm_duration - this._wait_time);
		}

		if (emit_particle)
		{
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(base.transform.position.x - 18f, base.transform.position.y, 0f), 1, new Vector2(17f, 5f), DIRECTION.LEFT, GL.white_color, false);
		}

		// Three mines follow at 3, 4 and 5 s, one per phase step, so each spawns once.
		if (this._state_phase == 1 && this._wait_time > 3f)
		{
			this._SpawnOneFlyingMine();
			this._state_phase = 2;
		}

		if (this._state_phase == 2 && this._wait_time > 4f)
		{
			this._SpawnOneFlyingMine();
			this._state_phase = 3;
		}

		if (this._state_phase == 3 && this._wait_time > 5f)
		{
			this._SpawnOneFlyingMine();
			this._state_phase = 4;
		}

		// The fan loop fades from 14 s, and the fans close and head motion stops at 15 s, before
		// the attack ends at 16 s.
		if (this._state_phase == 4 && this._wait_time > storm_duration - 2f)
		{
			this._fan_looping_audio.AdjustVolumeGradually(0f, 0.01f);
			this._state_phase = 5;
		}

		if (this._state_phase == 5 && this._wait_time > storm_duration - 1f)
		{
			this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.CANCEL_MINOR_MOVEMENTS);
			this._AnimateFans(false);
			this._state_phase = 6;
		}

		if (this._wait_time >= storm_duration)
		{
			this._ChooseNextAttack();
		}
	}


	/// <summary>
	/// Sets the animator integer on transforms "fan0" through "fan3", looked up by name each call:
	/// 63 when opening, 62 when closing.
	/// </summary>
	private void _AnimateFans(bool open_vents)
	{
		for (int i = 0; i < 4; i++)
		{
			Animator fan_animator = PT2.director.name_transform_map["fan" + i].GetComponent<Animator>();
			fan_animator.SetInteger(GL.anim, (!open_vents) ? 62 : 63);
		}
	}


	/// <summary>
	/// Spawns one mine at a fixed tile position through an instruction string.
	/// </summary>
	private void _SpawnOneFlyingMine()
	{
		PT2.GIS_ProcessInstructions("SPAWN_flying_mine,tmx(43/26.5),RIGHT", Vector3.zero);
	}


	/// <summary>
	/// Adds up the spawned flyer and turret pool instances; a pool that has not been loaded counts
	/// as zero.
	/// </summary>
	private int _CountBots()
	{
		int flyer_count = 0;
		int turret_count = 0;
		if (LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyRobotFlyer"))
		{
			flyer_count = LevelBuildLogic.prefabs_in_memory["EnemyRobotFlyer"].CountSpawned();
		}

		if (LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyTurret"))
		{
			turret_count = LevelBuildLogic.prefabs_in_memory["EnemyTurret"].CountSpawned();
		}

		return flyer_count + turret_count;
	}


	/// <summary>
	/// Skips the work and the "turret_off" sound when no bots are spawned. Turrets are told to
	/// deactivate one by one; flyers get message 66 by broadcast.
	/// </summary>
	private void _DesummonBots()
	{
		if (this._CountBots() == 0)
		{
			return;
		}

		if (LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyTurret"))
		{
			List<GameObject> spawned = LevelBuildLogic.prefabs_in_memory["EnemyTurret"].GetSpawned();
			for (int i = 0; i < spawned.Count; i++)
			{
				spawned[i].GetComponent<TurretGunLogic>().MotherSaysDeactivate();
			}
		}

		PT2.GIS_ProcessInstructions("send_message_all,EnemyRobotFlyer,66", Vector3.zero);
		PT2.sound_g.PlayUncommonSfx("turret_off", base.transform.position, 1f, 0.3f, 1f, 0f);
	}


	/// <summary>
	/// Plays a sound, shakes the skull and rainbow-flashes the eyes for the given duration.
	/// </summary>
	private void _FlashEyes(float duration = 0.5f)
	{
		PT2.sound_g.PlayUncommonSfx("p1_flying_mine_open", base.transform.position, 1f, 0f, 1.3f, 0f);
		PT2.juicer.J_ShakeZero(this.skull_graphic.transform, duration, 0.03125f, LeanTweenType.linear, null);
		PT2.juicer.J_RainbowFlash(this.eye_graphic, duration);
	}


	/// <summary>
	/// Each phase resets _wait_time, so the delays add up: the pose at 1 s, then spawns 1.5 s, 0.75
	/// s, 0.75 s and 0.75 s apart, which gives four tanks and two turrets (one top, one bottom).
	/// Then comes a 2 s pause before the neutral pose.
	/// </summary>
	private void _STATE_SummonMachinery()
	{
		if (this._state_phase == 0 && this._wait_time > 1f)
		{
			this._wait_time = 0f;
			this._state_phase = 2;
			PT2.sound_g.PlayGlobalUncommonSfx("comp_gate_open", 1f, GL.M_RandomPitch(1f, 0.1f), 0);
			this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.SUMMON_POSE);
		}

		if (this._state_phase == 2 && this._wait_time > 1.5f)
		{
			this._wait_time = 0f;
			this._state_phase = 3;
			this._FlashEyes(0.5f);
			this._SpawnOneTank();
			this._SpawnOneTurret(true);
		}

		if (this._state_phase == 3 && this._wait_time > 0.75f)
		{
			this._wait_time = 0f;
			this._state_phase = 4;
			this._FlashEyes(0.5f);
			this._SpawnOneTank();
			this._SpawnOneTurret(false);
		}

		if (this._state_phase == 4 && this._wait_time > 0.75f)
		{
			this._wait_time = 0f;
			this._state_phase = 5;
			this._FlashEyes(0.5f);
			this._SpawnOneTank();
		}

		if (this._state_phase == 5 && this._wait_time > 0.75f)
		{
			this._wait_time = 0f;
			this._state_phase = 6;
			this._FlashEyes(0.5f);
			this._SpawnOneTank();
			this._shield_hits_this_iter = 8;
		}

		if (this._state_phase == 6 && this._wait_time > 2f)
		{
			this._wait_time = 0f;
			this._state_phase = 8;
			this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.NEUTRAL);
		}

		// Phase 8 only checks every fifth tick and leaves after 25 s; the early return also skips
		// the checks further down on the other ticks.
		if (this._state_phase == 8)
		{
			this._misc_counter++;
			if (this._misc_counter < 5)
			{
				return;
			}

			this._misc_counter = 0;
			if (this._wait_time > 25f)
			{
				this._ChooseNextAttack();
			}
		}

		if (this._state_phase == 9 && this._wait_time > 4f)
		{
			this._ChooseNextAttack();
		}

		// Exit for any phase once _wait_time passes 120 s.
		if (this._wait_time > 120f)
		{
			this._ChooseNextAttack();
		}
	}


	private void _SpawnOneTank()
	{
		Vector3 spawn_point = PT2.GIS_ParseVec("tmx(46/22)");
		string waypoints = "tmx(46/29.5)!tmx(74/29.5)!tmx(74/32.5)!tmx(46/32.5)!tmx(46/35.5)!tmx(74/35.5)!tmx(74/32.5)!tmx(46/32.5)";
		// Each tank starts at the same tile and gets a waypoint route that walks back and forth
		// across the three lane rows.
		GameObject tank = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_BIT_BOT, spawn_point, DIRECTION.NONE);
		tank.GetComponent<RobotFlyerLogic>().Initialize_BitBot(waypoints, 0f, null, null, false, false, null, true, false);
	}


	private void _SpawnOneTurret(bool up_top)
	{
		int spawn_spot;
		if (up_top)
		{
			// Random.Range with ints excludes the upper bound, so up_top gives spots 0 to 3 and
			// otherwise 4 to 7.
			spawn_spot = UnityEngine.Random.Range(0, 4);
		}
		else
		{
			spawn_spot = UnityEngine.Random.Range(4, 8);
		}

		Vector3 spawn_point;
		DIRECTION direction;
		// Spots 0 to 3 sit on row 26.5 facing UP, 6 tiles apart from x 51; spots 4 to 7 sit on row
		// 36.5 facing DOWN, 6 tiles apart from x 54.
		if (spawn_spot == 0)
		{
			spawn_point = PT2.GIS_ParseVec("tmx(51/26.5)");
			direction = DIRECTION.UP;
		}
		else if (spawn_spot == 1)
		{
			spawn_point = PT2.GIS_ParseVec("tmx(57/26.5)");
			direction = DIRECTION.UP;
		}
		else if (spawn_spot == 2)
		{
			spawn_point = PT2.GIS_ParseVec("tmx(63/26.5)");
			direction = DIRECTION.UP;
		}
		else if (spawn_spot == 3)
		{
			spawn_point = PT2.GIS_ParseVec("tmx(69/26.5)");
			direction = DIRECTION.UP;
		}
		else if (spawn_spot == 4)
		{
			spawn_point = PT2.GIS_ParseVec("tmx(54/36.5)");
			direction = DIRECTION.DOWN;
		}
		else if (spawn_spot == 5)
		{
			spawn_point = PT2.GIS_ParseVec("tmx(60/36.5)");
			direction = DIRECTION.DOWN;
		}
		else if (spawn_spot == 6)
		{
			spawn_point = PT2.GIS_ParseVec("tmx(66/36.5)");
			direction = DIRECTION.DOWN;
		}
		else
		{
			spawn_point = PT2.GIS_ParseVec("tmx(72/36.5)");
			direction = DIRECTION.DOWN;
		}

		GameObject turret = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_EASY_TURRET, spawn_point, DIRECTION.NONE);
		turret.GetComponent<TurretGunLogic>().Initialize_EasyTurret(direction, null, "NOTHING", "start_armed", true);
	}


	/// <summary>
	/// Every 51 ticks the counter resets and a volley fills two of the three lanes, leaving one
	/// random gap. After 11.5 s it returns to BOOTING_UP, not straight to the next attack.
	/// </summary>
	private void _STATE_LaunchingSawBlades()
	{
		this._misc_counter++;
		// The first volley plays the reconnect sound and later volleys the servo sound.
		if (this._misc_counter > 50)
		{
			this._misc_counter = 0;
			if (this._state_phase == 0)
			{
				this._state_phase = 1;
				PT2.sound_g.PlayUncommonSfx("robo_reconnect", base.transform.position, 1f, 0f, 0.9f, 0f);
			}
			else
			{
				PT2.sound_g.PlayUncommonSfx("wrecker_servo", base.transform.position, 1f, 0f, 1.1f, 0f);
			}

			int gap_lane = UnityEngine.Random.Range(0, 3);
			for (int i = 0; i < 3; i++)
			{
				if (i != gap_lane)
				{
					this._LaunchSaw(i);
				}
			}
		}

		if (this._wait_time > 11.5f)
		{
			this._GoToState(SuperCompLogic.STATE.BOOTING_UP);
		}
	}


	/// <summary>
	/// After the first single saw at tick 101, it launches one saw in a random lane every 26 ticks;
	/// the same lane can repeat. At 11.5 s it picks the next attack directly.
	/// </summary>
	private void _STATE_LaunchingSawBlades2()
	{
		this._misc_counter++;
		if (this._state_phase == 0)
		{
			if (this._misc_counter > 50)
			{
				this._misc_counter = 0;
				this._state_phase = 1;
				PT2.sound_g.PlayUncommonSfx("robo_reconnect", base.transform.position, 1f, 0f, 0.9f, 0f);
				this._LaunchSaw(UnityEngine.Random.Range(0, 3));
			}
		}
		else if (this._misc_counter > 25)
		{
			// Ticks after the first launch land here; the counter must pass 25, so launches are 26
			// ticks apart.
			PT2.sound_g.PlayUncommonSfx("wrecker_servo", base.transform.position, 1f, 0f, 1.1f, 0f);
			this._LaunchSaw(UnityEngine.Random.Range(0, 3));
			this._misc_counter = 0;
		}

		if (this._wait_time > 11.5f)
		{
			this._ChooseNextAttack();
		}
	}


	/// <summary>
	/// Lane 0 is the top row and any lane other than 0 or 1 takes the bottom row. Each saw spawns
	/// at world x 75.5, runs left along its row to x 46, then up to row 20 and ends at "gone".
	/// </summary>
	private void _LaunchSaw(int lane)
	{
		Vector3 spawn_point;
		if (lane == 0)
		{
			spawn_point = new Vector3(75.5f, 108.5f, 0f);
		}
		else if (lane == 1)
		{
			spawn_point = new Vector3(75.5f, 105.5f, 0f);
		}
		else
		{
			spawn_point = new Vector3(75.5f, 102.5f, 0f);
		}

		float pathfind_speed = 10f;
		string waypoints;
		if (lane == 0)
		{
			waypoints = "tmx(75.5/29.5)!tmx(46/29.5)!tmx(46/20)!gone";
		}
		else if (lane == 1)
		{
			waypoints = "tmx(75.5/32.5)!tmx(46/32.5)!tmx(46/20)!gone";
		}
		else
		{
			waypoints = "tmx(75.5/35.5)!tmx(46/35.5)!tmx(46/20)!gone";
		}

		GameObject saw = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_SAW_BOT, spawn_point, DIRECTION.NONE);
		saw.GetComponent<RobotFlyerLogic>().Initialize_BitBot(waypoints, pathfind_speed, null, null, true, true, null, true, false);
	}


	/// <summary>
	/// Starts a three-step pose chain: the first pose with a 1.975 s cyan eye flash, the second
	/// pose at 1.975 s, and neutral 0.25 s later. The delayed calls are tied to this gameObject, so
	/// SHIELDS_DOWN_1 cancels them.
	/// </summary>
	private void _AnimateSeries_HeadDownThrust()
	{
		this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.SAWS_LAUNCH_1);
		PT2.juicer.J_BCFlashAdvanced(this.eye_graphic, false, Color.cyan, Color.white, 1.975f, 4, LeanTweenType.linear, null, true);
		LeanTween.delayedCall(base.gameObject, 1.975f, new Action(this._AnimateSeries_HeadDownThrust2));
	}


	private void _AnimateSeries_HeadDownThrust2()
	{
		this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.SAWS_LAUNCH_2);
		LeanTween.delayedCall(base.gameObject, 0.25f, new Action(this._AnimateSeries_HeadDownThrust3));
	}


	private void _AnimateSeries_HeadDownThrust3()
	{
		this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.NEUTRAL);
	}


	/// <summary>
	/// Each call alternates between switching on the next group and switching off the group before
	/// the current one, so consecutive groups overlap. Timeline: group 0 on at 0 s, group 1 on at
	/// 1.25 s, group 0 off at 2.25 s, group 2 on at 3.5 s, group 1 off at 4.5 s.
	/// </summary>
	private void _ToggleOWPsForDenialAtk()
	{
		if (this._OWP_advance_index)
		{
			this._OWP_index++;
			string[] groups = this._OWP_pattern.Split(new char[]
			{
				','
			});
			// Once past the last group this returns before the flag flips, so every later call
			// only increments the index and changes nothing.
			if (this._OWP_index >= groups.Length)
			{
				return;
			}

			string group = groups[this._OWP_index];
			for (int i = 0; i < group.Length; i++)
			{
				// Each character of a group is parsed as a one-digit puzzle id, so "1234" flips
				// ids 1, 2, 3 and 4 together.
				int puzzle_id = int.Parse(group[i].ToString());
				LevelBuildLogic.BroadcastPuzzleMsg(puzzle_id, PUZZLE_MSG.FLIP_ON);
			}

			PT2.sound_g.PlayCommonSfx(5, base.transform.position, 1f, 0f, 1.2f, 0f);
		}
		else
		{
			// On the first off-call the index is 0, so prev_index is -1 and nothing is switched
			// off or played.
			int prev_index = this._OWP_index - 1;
			if (prev_index > -1)
			{
				string prev_group = this._OWP_pattern.Split(new char[]
				{
					','
				})[prev_index];
				for (int j = 0; j < prev_group.Length; j++)
				{
					int puzzle_id = int.Parse(prev_group[j].ToString());
					LevelBuildLogic.BroadcastPuzzleMsg(puzzle_id, PUZZLE_MSG.FLIP_OFF);
				}

				PT2.sound_g.PlayCommonSfx(5, base.transform.position, 1f, 0f, 0.95f, 0f);
			}
		}

		// The flag read by _STATE_FloorDenial is the flipped value: true right after an off-call,
		// false right after an advance.
		this._OWP_advance_index = !this._OWP_advance_index;
	}


	/// <summary>
	/// Handles three things each tick: a delayed start of the electric effect, a proximity shock
	/// near the boss, and the timed group toggling, until _state_DURATION runs out.
	/// </summary>
	private void _STATE_FloorDenial()
	{
		// At 2.2 s the jolt sound and electric loop start.
		if (this._state_phase == 0 && this._wait_time > 2.2f)
		{
			this._state_phase = 1;
			PT2.sound_g.PlayUncommonSfx("shock_panel_jolt", base.transform.position, 1f, 0.3f, 0.7f, 0f);
			this._electric_looping_audio.Play();
		}

		this._misc_counter++;
		if (this._misc_counter > 0)
		{
			Vector2 point_A = new Vector2(base.transform.position.x - 5.9f, base.transform.position.y + 5f);
			Vector2 point_B = new Vector2(base.transform.position.x - 2f, base.transform.position.y - 5f);
			// A player inside the strip 2 to 5.9 units left of the boss is shocked by panel 0. The
			// counter then drops to -150, so the check pauses for 150 ticks.
			if (Physics2D.OverlapArea(point_A, point_B, GL.mask_PLAYER))
			{
				this.shock_panels[0].Shock(1.31f, true);
				this._misc_counter = -150;
				this._FlashEyes(0.75f);
			}
		}

		this._OWP_timer += Time.deltaTime;
		// A positive timer triggers a toggle; after an advance the next off-toggle waits 1 s, and
		// after an off-toggle the next advance waits 1.25 s.
		if (this._OWP_timer > 0f)
		{
			this._ToggleOWPsForDenialAtk();
			if (this._OWP_advance_index)
			{
				this._OWP_timer = -1.25f;
			}
			else
			{
				this._OWP_timer = -1f;
			}
		}

		// With 8 groups the last advance happens at 17 s (1.25 + 2.25 * 7), so the final group
		// stays on until 21 s, when _GoToState turns every id back on.
		if (this._wait_time > this._state_DURATION)
		{
			this._ChooseNextAttack();
		}
	}


	/// <summary>
	/// Hands the same denial duration to every panel.
	/// </summary>
	private void _InstructPanelsFloorDeny(float denial_duration)
	{
		for (int i = 0; i < this.shock_panels.Length; i++)
		{
			this.shock_panels[i].FloorAndCielingDenial(denial_duration);
		}
	}


	/// <summary>
	/// Broadcasts flip on or off to puzzle ids 1 to 8, with a higher-pitched click for on.
	/// </summary>
	private void _FlipAllOWPs(bool turn_on)
	{
		PT2.sound_g.PlayCommonSfx(5, base.transform.position, 1f, 0f, (!turn_on) ? 0.95f : 1.2f, 0f);
		for (int i = 1; i < 9; i++)
		{
			LevelBuildLogic.BroadcastPuzzleMsg(i, (!turn_on) ? PUZZLE_MSG.FLIP_OFF : PUZZLE_MSG.FLIP_ON);
		}
	}


	/// <summary>
	/// Cycles through four patterns, one per floor-denial attack: after the fourth it wraps to the
	/// first. Groups are comma-separated, and each digit is a puzzle id.
	/// </summary>
	private void _SetOwpFlipPattern()
	{
		if (this._OWP_set_index == 0)
		{
			this._OWP_pattern = "57,6,7,6,5,2,6,78";
		}
		else if (this._OWP_set_index == 1)
		{
			this._OWP_pattern = "57,68,57,68,34,67,3,78";
		}
		else if (this._OWP_set_index == 2)
		{
			this._OWP_pattern = "57,6,2,1,5,6,3,47";
		}
		else
		{
			this._OWP_pattern = "57,1234,57,23,16,23,47,8";
		}

		this._OWP_set_index++;
		if (this._OWP_set_index > 3)
		{
			this._OWP_set_index = 0;
		}
	}


	/// <summary>
	/// Sets StateFn directly instead of going through _GoToState, so phase and counter carry over,
	/// and _InstructPanelsShock sets the negative _wait_time that _STATE_ShockPanels waits out.
	/// </summary>
	private void _DoShockDestructSequence()
	{
		this._num_session_atks_left--;
		PT2.sound_g.PlayUncommonSfx("comp_destruct_sequence", base.transform.position, 1f, 0f, 1f, 0f);
		this._InstructPanelsShock();
		this._AnimateSeries_HeadThrust();
		this.StateFn = new Action(this._STATE_ShockPanels);
	}


	/// <summary>
	/// Waits until the delay set by the last sequence has run out, then runs another sequence while
	/// any remain. With 3 remaining at entry, sequences run at counts 2, 1 and 0, then the next
	/// attack follows.
	/// </summary>
	private void _STATE_ShockPanels()
	{
		if (this._wait_time < 0f)
		{
			return;
		}

		if (this._num_session_atks_left > 0)
		{
			this._DoShockDestructSequence();
		}
		else
		{
			this._ChooseNextAttack();
		}
	}


	private void _InstructPanelsShock()
	{
		// The index survives across attacks and cycles 0 to 4, so the first shock attack plays
		// sequences 0, 1, 2 and the second plays 3, 4, 0; sequences 3 and 4 both use the last
		// branch.
		this._destruct_seq_index = (this._destruct_seq_index + 1) % 5;
		if (this._destruct_seq_index == 0)
		{
			// Every panel but the last is shocked, with the first argument rising by 0.5 per
			// panel: 2, 2.5, 3 and so on. The next sequence waits 7 s.
			this._wait_time = -7f;
			for (int i = 0; i < this.shock_panels.Length - 1; i++)
			{
				this.shock_panels[i].Shock(2f + 0.5f * (float)i, true);
			}
		}
		else if (this._destruct_seq_index == 1)
		{
			this._wait_time = -5f;
			LeanTween.delayedCall(base.gameObject, 3.975f, new Action(this._Callback_HeadThrustMotion2));
			for (int j = 0; j < this.shock_panels.Length; j++)
			{
				// Only the two panels at each end push back (indices 0, 1, 7 and 8 for nine
				// panels); even panels get 2 and odd panels 4. This branch also schedules an extra
				// thrust pose at 3.975 s.
				bool push_back = j < 2 || j > this.shock_panels.Length - 3;
				if (j % 2 == 0)
				{
					this.shock_panels[j].Shock(2f, push_back);
				}
				else
				{
					this.shock_panels[j].Shock(4f, push_back);
				}
			}
		}
		else if (this._destruct_seq_index == 2)
		{
			this._wait_time = -4.5f;
			// Shocks four panels from each end inward in pairs with matching arguments 2, 2.5, 3
			// and 3.5; for nine panels the middle one is left alone.
			for (int k = 0; k < 4; k++)
			{
				this.shock_panels[k].Shock(2f + 0.5f * (float)k, true);
				this.shock_panels[this.shock_panels.Length - 1 - k].Shock(2f + 0.5f * (float)k, true);
			}
		}
		else
		{
			this._wait_time = -3f;
			// Three random safe gaps: one in 0 to 2, one in 3 to 5, one in 6 to 8. For example,
			// gaps 1, 4 and 7 shock panels 0, 2, 3, 5, 6 and 8.
			int first_gap = UnityEngine.Random.Range(0, 3);
			int middle_gap = UnityEngine.Random.Range(3, 6);
			int last_gap = UnityEngine.Random.Range(6, 9);
			for (int l = 0; l < this.shock_panels.Length; l++)
			{
				if (l != first_gap && l != middle_gap && l != last_gap)
				{
					// Only the panel just inside the first gap and the panel just inside the last
					// gap push back.
					bool push_back2 = l == first_gap + 1 || l == last_gap - 1;
					this.shock_panels[l].Shock(2f, push_back2);
				}
			}
		}

	}


	/// <summary>
	/// Break timeline: the shield fades and blinks at 0.5 s, wobbles with bursts at 1.25 s, drops
	/// red particles at 1.9 s, and moves to SHIELDS_DOWN_2 after 2 s.
	/// </summary>
	private void _STATE_ShieldsDown1()
	{
		if (this._state_phase == 0 && this._wait_time > 0.5f)
		{
			this._state_phase = 1;
			PT2.juicer.J_AlphaFade(this.shield_graphic, false, 0f, this.shield_graphic.color.a, 1f, 0f, LeanTweenType.linear, null);
			PT2.juicer.J_BlinkFlash(this.shield_graphic, false, 1.5f, LeanTweenType.linear, null);
		}

		if (this._state_phase == 1 && this._wait_time > 1.25f)
		{
			this._state_phase = 2;
			PT2.juicer.J_ScaleSineWobbleAdvanced(this.shield_graphic.transform, new Vector3(2f, 2f, 1f), 0.65f, 1f, 8, 1, true, LeanTweenType.linear);
			PT2.sound_g.PlayUncommonSfx("shock_panel_charge", base.transform.position, 1f, 0f, 1.3f, 0f);
			for (int i = 0; i < 8; i++)
			{
				Vector3 burst_pos = base.transform.position + GL.M_GetRandomVec3(3.5f, false);
				PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(burst_pos, 0.5f * Vector2.one), Color.white, 1f, UnityEngine.Random.value * 360f, 0.2f, 0.1f);
			}
		}

		if (this._state_phase == 2 && this._wait_time > 1.9f)
		{
			this._state_phase = 3;
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, base.transform.position, 2, Vector2.zero, DIRECTION.RIGHT, null, false);
			for (int j = 0; j < 8; j++)
			{
				Vector3 particle_pos = base.transform.position + GL.M_GetRandomVec3(3.5f, false);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, particle_pos, 2, GL.M_GetRandomVec2(1f, false), DIRECTION.NONE, GL.red_color, false);
			}
		}

		if (this._wait_time > 2f)
		{
			this._GoToState(SuperCompLogic.STATE.SHIELDS_DOWN_2);
		}
	}


	/// <summary>
	/// Keeps the skull exposed while the shield regenerates. Particles come every 5 ticks and a
	/// burst every 16 ticks, the head slumps at 1.25 s, and the shake comes at 1.35 s.
	/// </summary>
	private void _STATE_ShieldsDown2()
	{
		this._misc_counter++;
		if (this._misc_counter % 5 == 0)
		{
			Vector3 particle_pos = base.transform.position + GL.M_GetRandomVec3(3.5f, false);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, particle_pos, 2, GL.M_GetRandomVec2(1f, false), DIRECTION.NONE, GL.red_color, false);
		}

		if (this._misc_counter > 15)
		{
			this._misc_counter = 0;
			Vector3 burst_pos = base.transform.position + GL.M_GetRandomVec3(3.5f, false);
			PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(burst_pos, 0.5f * Vector2.one), Color.white, 1f, UnityEngine.Random.value * 360f, 0.2f, 0.1f);
		}

		if (this._state_phase == 0 && this._wait_time > 1.25f)
		{
			this._state_phase = 1;
			this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.SHIELD_BREAK_2);
		}

		if (this._state_phase == 1 && this._wait_time > 1.35f)
		{
			this._state_phase = 2;
			PT2.juicer.J_ShakeZero(this.skull_graphic.transform, 1f, 0.0625f, LeanTweenType.linear, null);
			PT2.camera_control.ActionShake(1f, 0.0625f, 2, 0);
			PT2.camera_control.ActionRotate(0.5f, 3f, 2f, false);
		}

		// The eyes sway by up to 18 degrees from 1.25 s on; _ANIMATE_Head leaves the eyes alone in
		// this state, so the sway is not overwritten.
		if (this._wait_time > 1.25f)
		{
			float sway = Mathf.Sin(this._wait_time * 8f);
			this.eye_graphic.transform.localEulerAngles = new Vector3(0f, 0f, 18f * sway);
		}

		// From 4 s one shield point returns every 0.35 s, with the remainder kept. From 0 to 40
		// that takes 14 s, so the skull is open for about 18 s. A final 2-point hit can leave the
		// shield at -1, which needs 41 steps.
		if (this._wait_time > 4f)
		{
			this._state_DURATION += Time.deltaTime;
			if (this._state_DURATION > 0.35f)
			{
				this._state_DURATION -= 0.35f;
				this._shield_hp++;
				this._shield_health_bar.UpdateHealth(this._shield_hp, this._max_shield_hp, false);
				if (this._shield_hp >= this._max_shield_hp)
				{
					this._GoToState(SuperCompLogic.STATE.RECOVERY);
				}
			}
		}
	}


	/// <summary>
	/// Over 2 s the shield colour goes from clear to green and its scale shrinks from 5 to 2. Lerp
	/// clamps its factor, so both hold once the 2 s are up.
	/// </summary>
	private void _STATE_Recovery()
	{
		if (this._state_phase == 0)
		{
			this.shield_graphic.color = Color.Lerp(Color.clear, Color.green, this._wait_time / 2f);
			this.shield_graphic.transform.localScale = Vector3.Lerp(new Vector3(5f, 5f, 1f), new Vector3(2f, 2f, 1f), this._wait_time / 2f);
			if (this._wait_time >= 2f)
			{
				this._state_phase = 1;
				PT2.juicer.J_RainbowFlash(this.shield_graphic, 1f);
				PT2.sound_g.PlayUncommonSfx("cutscene_ship_warp_in", base.transform.position, 1f, 0f, 1.3f, 0f);
				PT2.sound_g.PlayUncommonSfx("wrecker_power_up", base.transform.position, 1f, 0f, 1.2f, 0f);
				// At 2 s the shield takes over as the only live hurtbox again.
				this.shield_hurtbox.Activate(true, 0f, 0f);
				this.skull_hurtbox.Activate(false, 0f, 0f);
				for (int i = 0; i < 8; i++)
				{
					Vector3 burst_pos = base.transform.position + GL.M_GetRandomVec3(3.5f, false);
					PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(burst_pos, 0.5f * Vector2.one), Color.white, 1f, UnityEngine.Random.value * 360f, 0.2f, 0.1f);
				}
			}
		}

		// Restores the normal shield colour and neutral pose from 3.1 s, then moves to the next
		// attack at 4 s.
		if (this._state_phase == 1 && this._wait_time > 3.1f)
		{
			this.shield_graphic.color = this._default_shield_color;
			this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.NEUTRAL);
		}

		if (this._wait_time > 4f)
		{
			this._ChooseNextAttack();
		}
	}


	/// <summary>
	/// Bursts on the first tick, then a 3 s wait. Five failure beeps follow 1 s apart with pitch
	/// falling from 1.0 to 0.6, then a full white flash and the player is placed. After 3 more
	/// seconds the defeat is recorded and the object goes back to its pool.
	/// </summary>
	private void _STATE_Death1()
	{
		// Once the beeps start, explosions repeat with a shrinking gap. After each one the timer
		// restarts at 0.025 times the count, capped at 0.25, so it next needs 0.375 s, then 0.35
		// s, and from the tenth on 0.15 s.
		if (this._state_phase > 0)
		{
			this._state_DURATION += Time.deltaTime;
			if (this._state_DURATION > 0.4f)
			{
				PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_BOMB, GL.M_GetLocationWithDevi(base.transform.position, new Vector2(2.5f, 2.5f)), true);
				this._misc_counter++;
				this._state_DURATION = 0.025f * (float)this._misc_counter;
				if (this._state_DURATION > 0.25f)
				{
					this._state_DURATION = 0.25f;
				}
			}
		}

		if (this._state_phase == -1)
		{
			this._state_phase = 0;
			for (int i = 0; i < 8; i++)
			{
				Vector3 burst_pos = base.transform.position + GL.M_GetRandomVec3(3.5f, false);
				PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(burst_pos, 0.5f * Vector2.one), Color.white, 1f, UnityEngine.Random.value * 360f, 0.2f, 0.1f);
			}

			for (int j = 0; j < 8; j++)
			{
				Vector3 burst_pos = base.transform.position + GL.M_GetRandomVec3(3.5f, false);
				PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(burst_pos, 0.5f * Vector2.one), Color.white, 1f, UnityEngine.Random.value * 360f, 0.2f, 0.1f);
			}
		}

		// Entering phase 1 also restarts _wait_time, so each later step counts 1 s from the one
		// before.
		if (this._state_phase == 0 && this._wait_time > 3f)
		{
			PT2.juicer.J_ShakeZero(this.skull_graphic.transform, 5f, 0.0625f, LeanTweenType.linear, null);
			this._state_phase = 1;
			this._wait_time = 0f;
			PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[4], Vector3.zero);
			PT2.sound_g.PlayUncommonSfx("comp_failure", base.transform.position, 1f, 0f, 1f, 0f);
			PT2.sound_g.PlayUncommonSfx("shock_panel_charge", base.transform.position, 1f, 0f, 0.6f, 0f);
			PT2.juicer.J_AlphaFade(PT2.director.name_transform_map["exp_white"].GetComponent<SpriteRenderer>(), false, 0.7f, 0f, 4.9f, 0f, LeanTweenType.linear, null);
		}

		if (this._state_phase == 1 && this._wait_time > 1f)
		{
			this._state_phase = 2;
			this._wait_time = 0f;
			PT2.sound_g.PlayUncommonSfx("comp_failure", base.transform.position, 1f, 0f, 0.9f, 0f);
			PT2.sound_g.PlayUncommonSfx("shock_panel_charge", base.transform.position, 1f, 0f, 0.6f, 0f);
		}

		if (this._state_phase == 2 && this._wait_time > 1f)
		{
			this._state_phase = 3;
			this._wait_time = 0f;
			PT2.sound_g.PlayUncommonSfx("comp_failure", base.transform.position, 1f, 0f, 0.8f, 0f);
			PT2.sound_g.PlayUncommonSfx("shock_panel_charge", base.transform.position, 1f, 0f, 0.6f, 0f);
		}

		if (this._state_phase == 3 && this._wait_time > 1f)
		{
			this._state_phase = 4;
			this._wait_time = 0f;
			PT2.sound_g.PlayUncommonSfx("comp_failure", base.transform.position, 1f, 0f, 0.7f, 0f);
			PT2.sound_g.PlayUncommonSfx("shock_panel_charge", base.transform.position, 1f, 0f, 0.6f, 0f);
		}

		if (this._state_phase == 4 && this._wait_time > 1f)
		{
			this._state_phase = 5;
			this._wait_time = 0f;
			PT2.sound_g.PlayUncommonSfx("comp_failure", base.transform.position, 1f, 0f, 0.6f, 0f);
			PT2.sound_g.PlayUncommonSfx("shock_panel_charge", base.transform.position, 1f, 0f, 0.6f, 0f);
			PT2.sound_g.PlayUncommonSfx("shock_panel_charge", base.transform.position, 1f, 0f, 0.6f, 0f);
		}

		if (this._state_phase == 5 && this._wait_time > 1f)
		{
			this._state_phase = 6;
			this._wait_time = 0f;
			// A large negative timer means the explosion check never fires again during the last 3
			// s.
			this._state_DURATION = -9000f;
			PT2.director.name_transform_map["exp_white"].GetComponent<SpriteRenderer>().color = Color.white;
			PT2.sound_g.PlayUncommonSfx("big_explosion", base.transform.position, 1f, 0f, 0.6f, 0f);
			this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.CANCEL_MINOR_MOVEMENTS);
			this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.SHIELD_BREAK_2);
			PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[7], Vector3.zero);
			PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[9], Vector3.zero);
			// The player object is moved to a fixed spot and given a knocked-out, invincible
			// command.
			PT2.gale_script.GetTransform().position = new Vector3(69f, 91.25f);
			PT2.gale_script.SendGaleCommand(GALE_CMD.KO_CUTSCENE_FLOOR_INVINCIBLE, 8f);
		}

		if (this._state_phase == 6 && this._wait_time > 3f)
		{
			this._state_phase = 8;
			this._wait_time = 0f;
			PT2.juicer.J_AlphaFade(PT2.director.name_transform_map["exp_white"].GetComponent<SpriteRenderer>(), false, 0f, 1f, 3f, 0f, LeanTweenType.linear, null);
			PT2.juicer.J_LingeringSmoke(base.transform.position, 8f, 5f, 5f, GL.black_color, false);
			PT2.juicer.J_LingeringSmoke(base.transform.position, 16f, 5f, 5f, GL.black_color, false);
			PT2.juicer.J_LingeringSmoke(base.transform.position, 24f, 5f, 5f, GL.black_color, false);
			// Writes the defeat instruction given to Initialize; this object then goes back to its
			// pool.
			PT2.save_file.OC_WriteAndDoGisCmd(null, this._master_defeated_GIS, base.transform.position);
			base.gameObject.Recycle();
		}
	}


	/// <summary>
	/// Only sets goal values that _ANIMATE_Head eases toward each tick. The lerp step goes back to
	/// 0.1 unless the pose sets it: 0.4 is fast and 0.025 is slow. At 0.1, about 10% of the
	/// distance remains after 22 ticks (0.9^22).
	/// </summary>
	private void _AnimateMajorSkull(SuperCompLogic.HEAD_ANIM new_head_state)
	{
		this._major_head_lerp_step = 0.1f;
		switch (new_head_state)
		{
			// Only fades the small idle motion; position, rotation and eye goals keep their
			// previous values.
			case SuperCompLogic.HEAD_ANIM.CANCEL_MINOR_MOVEMENTS:
				this._goal_minor_mulplier = 0f;
				break;
			case SuperCompLogic.HEAD_ANIM.NEUTRAL:
			case SuperCompLogic.HEAD_ANIM.NEUTRAL_START:
				this._use_circular_motion = false;
				this._goal_head_position = Vector3.zero;
				this._goal_head_rotation = 0f;
				this._goal_eye_rotation = 0f;
				this._eyes_spinning = false;
				this._goal_minor_mulplier = 1f;
				this._minor_head_add_spd = 0f;
				// The starting pose snaps the head to -2.5 degrees at once instead of easing
				// there.
				if (new_head_state == SuperCompLogic.HEAD_ANIM.NEUTRAL_START)
				{
					this.major_skull.localEulerAngles = new Vector3(0f, 0f, -2.5f);
					this._goal_head_rotation = -2.5f;
				}

				break;
			case SuperCompLogic.HEAD_ANIM.FLOOR_DENIAL:
				this._use_circular_motion = false;
				this._goal_head_position = new Vector3(0f, 0.4f, 0f);
				this._goal_head_rotation = 29.5f;
				this._goal_eye_rotation = -16.8f;
				this._eyes_spinning = true;
				this._goal_minor_mulplier = 1f;
				this._minor_head_add_spd = 3f;
				break;
			case SuperCompLogic.HEAD_ANIM.SUMMON_POSE:
				this._use_circular_motion = false;
				this._goal_head_position = new Vector3(-0.22f, 0.2904987f, 0f);
				this._goal_head_rotation = 39.3f;
				this._goal_eye_rotation = 0f;
				this._eyes_spinning = false;
				this._goal_minor_mulplier = 0f;
				this._minor_head_add_spd = 0f;
				break;
			case SuperCompLogic.HEAD_ANIM.BOMB_STORM:
				this._use_circular_motion = true;
				this._goal_head_position = Vector3.zero;
				this._goal_head_rotation = -10f;
				this._goal_eye_rotation = 180f;
				this._eyes_spinning = false;
				this._goal_minor_mulplier = 1f;
				this._minor_head_add_spd = 0f;
				break;
			case SuperCompLogic.HEAD_ANIM.SHOCK_THRUST_1:
				this._use_circular_motion = false;
				this._goal_head_position = new Vector3(-0.5f, 0.09f, 0f);
				this._goal_head_rotation = -19.5f;
				this._goal_eye_rotation = 0f;
				this._eyes_spinning = false;
				this._goal_minor_mulplier = 0f;
				this._minor_head_add_spd = 0f;
				PT2.juicer.J_ShakeZero(this.skull_graphic.transform, 2f, 0.0625f, LeanTweenType.linear, null);
				break;
			case SuperCompLogic.HEAD_ANIM.SHOCK_THRUST_2:
				this._use_circular_motion = false;
				this._goal_head_position = new Vector3(0.1f, 0.28f, 0f);
				this._goal_head_rotation = 7.22f;
				this._goal_eye_rotation = 0f;
				this._eyes_spinning = false;
				this._goal_minor_mulplier = 0f;
				this._minor_head_add_spd = 0f;
				this._major_head_lerp_step = 0.4f;
				break;
			case SuperCompLogic.HEAD_ANIM.SHIELD_BREAK_1:
				this._use_circular_motion = false;
				this._goal_head_position = new Vector3(-0.07f, 0.15f, 0f);
				this._goal_head_rotation = 18.72f;
				this._goal_eye_rotation = 0f;
				this._eyes_spinning = false;
				this._goal_minor_mulplier = 0f;
				this._minor_head_add_spd = 0f;
				PT2.juicer.J_ShakeZero(this.skull_graphic.transform, 0.5f, 0.0625f, LeanTweenType.linear, null);
				this._major_head_lerp_step = 0.4f;
				break;
			case SuperCompLogic.HEAD_ANIM.SHIELD_BREAK_2:
				this._use_circular_motion = false;
				this._goal_head_position = new Vector3(0.3f, -0.6f, 0f);
				this._goal_head_rotation = 3f;
				this._goal_eye_rotation = 0f;
				this._eyes_spinning = false;
				this._goal_minor_mulplier = 0f;
				this._minor_head_add_spd = 0f;
				this._major_head_lerp_step = 0.4f;
				break;
			case SuperCompLogic.HEAD_ANIM.RECOVERY:
				this._use_circular_motion = false;
				this._goal_head_position = Vector3.zero;
				this._goal_head_rotation = -4.32f;
				this._goal_eye_rotation = 0f;
				this._eyes_spinning = false;
				this._goal_minor_mulplier = 0f;
				this._minor_head_add_spd = 0f;
				this._major_head_lerp_step = 0.025f;
				break;
			case SuperCompLogic.HEAD_ANIM.SAWS_LAUNCH_1:
				this._use_circular_motion = false;
				this._goal_head_position = new Vector3(0f, 0.42f, 0f);
				this._goal_head_rotation = 14.41f;
				this._goal_eye_rotation = 11.5f;
				this._eyes_spinning = false;
				this._goal_minor_mulplier = 0f;
				this._minor_head_add_spd = 0f;
				PT2.juicer.J_ShakeZero(this.skull_graphic.transform, 2f, 0.0625f, LeanTweenType.linear, null);
				break;
			case SuperCompLogic.HEAD_ANIM.SAWS_LAUNCH_2:
				this._use_circular_motion = false;
				this._goal_head_position = new Vector3(-0.29f, 0f, 0f);
				this._goal_head_rotation = -16f;
				this._goal_eye_rotation = -11.5f;
				this._eyes_spinning = false;
				this._goal_minor_mulplier = 0f;
				this._minor_head_add_spd = 0f;
				this._major_head_lerp_step = 0.4f;
				break;
			case SuperCompLogic.HEAD_ANIM.DEATH_POSE:
				this._use_circular_motion = false;
				this._goal_head_position = Vector3.zero;
				this._goal_head_rotation = 55f;
				this._goal_eye_rotation = 0f;
				this._eyes_spinning = true;
				this._goal_minor_mulplier = 0f;
				this._minor_head_add_spd = 0f;
				this._major_head_lerp_step = 0.4f;
				break;
		}
	}


	/// <summary>
	/// Same three-step chain as the saw launch chain but with the shock thrust poses; the delayed
	/// calls are also cancelled by SHIELDS_DOWN_1.
	/// </summary>
	private void _AnimateSeries_HeadThrust()
	{
		this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.SHOCK_THRUST_1);
		PT2.juicer.J_BCFlashAdvanced(this.eye_graphic, false, Color.cyan, Color.white, 1.975f, 4, LeanTweenType.linear, null, true);
		LeanTween.delayedCall(base.gameObject, 1.975f, new Action(this._Callback_HeadThrustMotion2));
	}


	private void _Callback_HeadThrustMotion2()
	{
		this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.SHOCK_THRUST_2);
		LeanTween.delayedCall(base.gameObject, 0.25f, new Action(this._Callback_HeadThrustMotion3));
	}


	private void _Callback_HeadThrustMotion3()
	{
		this._AnimateMajorSkull(SuperCompLogic.HEAD_ANIM.NEUTRAL);
	}


	/// <summary>
	/// The idle-motion strength moves 5% of the way to its goal each tick, so cancelling fades
	/// motion out instead of stopping it at once.
	/// </summary>
	private void _ANIMATE_Head()
	{
		this._minor_multiplier = Mathf.Lerp(this._minor_multiplier, this._goal_minor_mulplier, 0.05f);
		float d;
		if (this._use_circular_motion)
		{
			// In circular mode the timer runs down 3 per second and wraps within 0 to 2, so the
			// skull traces a radius-0.25 circle every 2/3 s.
			this._minor_head_anim_timer -= 3f * Time.deltaTime;
			if (this._minor_head_anim_timer < 0f)
			{
				this._minor_head_anim_timer += 2f;
			}

			float circle_x = 0.25f * Mathf.Cos(this._minor_head_anim_timer * Mathf.PI);
			d = 0.25f * Mathf.Sin(this._minor_head_anim_timer * Mathf.PI);
			this.skull_graphic.transform.localPosition = new Vector3(circle_x * this._minor_multiplier, d * this._minor_multiplier, 0f);
		}
		else
		{
			// Otherwise the skull bobs 0.1 units on a 2 s cycle and tilts on a 4 s cycle between
			// about -8.9 and -7.1 degrees, both scaled by the idle-motion strength.
			this._minor_head_anim_timer += Time.deltaTime;
			if (this._minor_head_anim_timer > 2f)
			{
				this._minor_head_anim_timer -= 2f;
			}

			d = 0.1f * Mathf.Sin(this._minor_head_anim_timer * Mathf.PI);
			this.skull_graphic.transform.localPosition = new Vector3(0f, this._minor_multiplier * d, 0f);
			this._minor_head_rotate_timer += 0.5f * Time.deltaTime;
			if (this._minor_head_rotate_timer > 2f)
			{
				this._minor_head_rotate_timer -= 2f;
			}

			d = 0.125f * Mathf.Sin(this._minor_head_rotate_timer * Mathf.PI);
			this.skull_graphic.transform.localEulerAngles = new Vector3(0f, 0f, this._minor_multiplier * (-8f + 7f * d));
		}

		// LerpAngle takes the short way around, so a goal of -10 from an angle of 350 moves by 0
		// instead of swinging back through zero.
		this.major_skull.localPosition = Vector3.Lerp(this.major_skull.localPosition, this._goal_head_position, this._major_head_lerp_step);
		this.major_skull.localEulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(this.major_skull.localEulerAngles.z, this._goal_head_rotation, this._major_head_lerp_step));
		if (this.StateFn != new Action(this._STATE_ShieldsDown2))
		{
			if (this._eyes_spinning)
			{
				// Spinning eyes turn a fixed 20 degrees per tick instead of easing to a goal.
				this.eye_graphic.transform.localEulerAngles = new Vector3(0f, 0f, this.eye_graphic.transform.localEulerAngles.z + 20f);
			}
			else
			{
				this.eye_graphic.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(this.eye_graphic.transform.localEulerAngles.z, this._goal_eye_rotation, this._major_head_lerp_step));
			}
		}

		// Floor denial adds 3 per second here on top of the base 1, so the head bobs four times as
		// fast.
		if (this._minor_head_add_spd != 0f)
		{
			this._minor_head_anim_timer += this._minor_head_add_spd * Time.deltaTime;
		}
	}


	/// <summary>
	/// "start_battle" records two save flags, creates the boss bar in slot 0 and the shield bar in
	/// slot 1, then boots up. The interrupt messages only switch whether early hits can start the
	/// fight.
	/// </summary>
	public void InformStringEvent(string message)
	{
		if (message == "start_battle")
		{
			this._started_fight = true;
			PT2.save_file.OC_Write("BART_BOSS_SAYING");
			PT2.save_file.OC_Write("fighting_MOTHER_COMPUTER");
			this._my_health_bar = PT2.item_gen.GetEnemyHealthBar(0, "ff0000", (float)this._hp / (float)this._max_hp, true, false);
			this._shield_health_bar = PT2.item_gen.GetEnemyHealthBar(1, GL.white_color, (float)this._shield_hp / (float)this._max_shield_hp, true, true);
			this._GoToState(SuperCompLogic.STATE.BOOTING_UP);
		}
		else if (message == "cutscene_shock")
		{
			this._FlashEyes(0.5f);
			this.shock_panels[1].Shock(1f, true);
		}
		else if (message == "boss_interrupt")
		{
			this._boss_interruptable = true;
		}
		else if (message == "no_interrupt")
		{
			this._boss_interruptable = false;
		}
	}


	public void InformEvent(int event_id)
	{
	}


	/// <summary>
	/// Runs only while interrupts are allowed and the fight has not started. It gives hit feedback,
	/// runs instruction entry 3, and marks the fight started, so later hits are handled normally.
	/// The health bars are still null until "start_battle" arrives, which is why
	/// ReceiveAttackResult checks them.
	/// </summary>
	private void _PotentiallyQuickStartFight()
	{
		if (!this._boss_interruptable || this._started_fight)
		{
			return;
		}

		PT2.sound_g.PlayUncommonSfx("comp_shield_hit", base.transform.position, 1f, 0.25f, GL.M_RandomPitch(1f, 0.1f), 0f);
		PT2.juicer.J_BCFlashAdvanced(this.shield_graphic, false, GL.C_HexToColor("FF0000", 102), this._default_shield_color, 0.15f, 2, LeanTweenType.linear, null, true);
		PT2.juicer.J_ScaleSineWobbleAdvanced(this.shield_graphic.transform, new Vector3(2f, 2f, 1f), 0.25f, 0.1f, 2, 1, true, LeanTweenType.linear);
		PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[3], Vector3.zero);
		this._started_fight = true;
		// The scene trigger is moved to the origin only when it is mapped and not null.
		if (PT2.director.name_transform_map.ContainsKey("super_comp_scene_trigger"))
		{
			Transform scene_trigger = PT2.director.name_transform_map["super_comp_scene_trigger"];
			if (scene_trigger != null)
			{
				scene_trigger.transform.position = Vector3.zero;
			}
		}
	}


	/// <summary>
	/// Returns false on every path. Hits before the fight starts and hits whose only effect is
	/// WIND_PUSH do no damage.
	/// </summary>
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		if (!this._started_fight)
		{
			this._PotentiallyQuickStartFight();
			return false;
		}

		if (attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.WIND_PUSH))
		{
			return false;
		}

		// Hits with dmg_to_limb equal to 1 go to the shield: they always play the hit sound but do
		// nothing during the two shields-down states.
		if (attack_result.dmg_to_limb == 1)
		{
			PT2.sound_g.PlayUncommonSfx("comp_shield_hit", base.transform.position, 1f, 0.25f, GL.M_RandomPitch(1f, 0.1f), 0f);
			if (this.StateFn == new Action(this._STATE_ShieldsDown1) || this.StateFn == new Action(this._STATE_ShieldsDown2))
			{
				return false;
			}

			// After two breaks each hit removes 2, so a full 40-point shield falls in 20 hits
			// instead of 40.
			if (this._times_shield_broke > 1)
			{
				PT2.item_gen.DisplayNumber(GL.M_GetLocationWithDevi(base.transform.position, new Vector2(1.5f, 1.5f)), 2, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
				this._shield_hp -= 2;
			}
			else
			{
				PT2.item_gen.DisplayNumber(GL.M_GetLocationWithDevi(base.transform.position, new Vector2(1.5f, 1.5f)), 1, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
				this._shield_hp--;
			}

			this._shield_hits_this_iter--;
			if (this._shield_health_bar != null)
			{
				this._shield_health_bar.UpdateHealth(this._shield_hp, this._max_shield_hp, true);
			}

			// At zero or below the shield breaks; above zero it just flashes and wobbles.
			if (this._shield_hp <= 0)
			{
				this._GoToState(SuperCompLogic.STATE.SHIELDS_DOWN_1);
			}
			else
			{
				PT2.juicer.J_BCFlashAdvanced(this.shield_graphic, false, GL.C_HexToColor("FF0000", 102), this._default_shield_color, 0.15f, 2, LeanTweenType.linear, null, true);
				PT2.juicer.J_ScaleSineWobbleAdvanced(this.shield_graphic.transform, new Vector3(2f, 2f, 1f), 0.25f, 0.1f, 2, 1, true, LeanTweenType.linear);
			}

			return false;
		}

		DamageNumberLogic.DISPLAY_STYLE display_style = DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL;
		// Bomb hits do double damage and show a red-flashing number; for example, a 15-damage bomb
		// removes 30 hp.
		if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
		{
			attack_result.final_damage_transferred *= 2;
			display_style = DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED;
			PT2.juicer.J_BCFlashAdvanced(this.skull_graphic, false, Color.red, Color.white, 0.25f, 4, LeanTweenType.linear, null, true);
		}
		else
		{
			PT2.juicer.J_BCFlashAdvanced(this.skull_graphic, false, GL.C_HexToColor("FF9494", 255), Color.white, 0.25f, 4, LeanTweenType.linear, null, true);
		}

		this._hp -= attack_result.final_damage_transferred;
		PT2.item_gen.DisplayNumber(GL.M_GetLocationWithDevi(base.transform.position, new Vector2(1.5f, 1.5f)), attack_result.final_damage_transferred, display_style);
		if (this._my_health_bar != null)
		{
			this._my_health_bar.UpdateHealth(this._hp, this._max_hp, true);
		}

		// Knockback of 11 or more gives a stronger, longer skull shake.
		if (attack_result.knock_back.magnitude >= 11f)
		{
			PT2.juicer.J_ShakeZero(this.skull_graphic.transform, 0.5f, 0.0625f, LeanTweenType.linear, null);
		}
		else
		{
			PT2.juicer.J_ShakeZero(this.skull_graphic.transform, 0.25f, 0.03125f, LeanTweenType.linear, null);
		}

		// Both bars exit and are cleared before the death state, so later null checks skip them.
		if (this._hp <= 0)
		{
			if (this._my_health_bar != null)
			{
				this._my_health_bar.Exit();
				this._my_health_bar = null;
			}

			if (this._shield_health_bar != null)
			{
				this._shield_health_bar.Exit();
				this._shield_health_bar = null;
			}

			this._GoToState(SuperCompLogic.STATE.DEATH_1);
		}

		return false;
	}


	/// <summary>
	/// Jumps off the boss cause no reaction.
	/// </summary>
	public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
	{
		return GALE_JUMP_RXN.NOTHING;
	}


	public SpriteRenderer shield_graphic;


	public SpriteRenderer skull_graphic;


	public SpriteRenderer eye_graphic;


	/// <summary>
	/// Order matters: floor denial shocks panel 0, the cutscene shocks panel 1, and the destruct
	/// sequences pick panels by index.
	/// </summary>
	public ShockPanelLogic[] shock_panels;


	/// <summary>
	/// Current per-tick state function; states are identified by comparing this with new Action
	/// instances of the state methods.
	/// </summary>
	private Action StateFn;


	public Hurtbox shield_hurtbox;


	public Hurtbox skull_hurtbox;


	private Animator _shield_animator;


	public Transform major_skull;


	/// <summary>
	/// Boss hp; only skull hits lower it, and zero or below starts DEATH_1.
	/// </summary>
	private int _hp;


	private int _max_hp;


	/// <summary>
	/// Shield hp; can go below zero on a 2-point hit and is refilled one point at a time in
	/// _STATE_ShieldsDown2.
	/// </summary>
	private int _shield_hp;


	private int _max_shield_hp;


	private int _shield_hits_this_iter;


	/// <summary>
	/// Instruction run once the death sequence ends.
	/// </summary>
	private string _master_defeated_GIS;


	/// <summary>
	/// Number of breaks since Initialize; above 1 it doubles shield damage.
	/// </summary>
	private int _times_shield_broke;


	/// <summary>
	/// Set by "boss_interrupt" and cleared by "no_interrupt"; allows a pre-fight hit to start the
	/// fight.
	/// </summary>
	private bool _boss_interruptable;


	private bool _started_fight;


	/// <summary>
	/// Null until "start_battle" and again after death; every use checks it first.
	/// </summary>
	private EnemyHealthHudLogic _my_health_bar;


	private EnemyHealthHudLogic _shield_health_bar;


	/// <summary>
	/// Per-state step counter; reset to 0 by _GoToState.
	/// </summary>
	private int _state_phase;


	/// <summary>
	/// Seconds in the current state or phase; many states reset it per phase, and negative values
	/// act as delays.
	/// </summary>
	private float _wait_time;


	/// <summary>
	/// Per-state tick counter, reset to 0 by _GoToState; some states start it negative to delay
	/// their first action.
	/// </summary>
	private int _misc_counter;


	/// <summary>
	/// Reused per state: the floor-denial length, the shield-regeneration accumulator, and the
	/// death explosion timer.
	/// </summary>
	private float _state_DURATION;


	private LoopingAudioLogic _fan_looping_audio;


	private LoopingAudioLogic _electric_looping_audio;


	private Color _default_shield_color;


	/// <summary>
	/// Attack rotation walked by _ChooseNextAttack; only attack states should go here.
	/// </summary>
	private SuperCompLogic.STATE[] _attack_order = new SuperCompLogic.STATE[]
	{
		SuperCompLogic.STATE.ATK_SHOCK_PANELS,
		SuperCompLogic.STATE.ATK_SUMMON_MACHINERY,
		SuperCompLogic.STATE.ATK_BOMB_STORM,
		SuperCompLogic.STATE.ATK_FLOOR_DENIAL,
		SuperCompLogic.STATE.ATK_LAUNCH_SAWS
	};


	private int _attack_order_index;


	/// <summary>
	/// Index of the last group switched on in the current floor-denial pattern.
	/// </summary>
	private int _OWP_index;


	/// <summary>
	/// True when the next toggle switches on a group; false when it switches off the previous one.
	/// </summary>
	private bool _OWP_advance_index;


	private string _OWP_pattern;


	/// <summary>
	/// Counts up from a negative delay; a toggle happens when it passes zero.
	/// </summary>
	private float _OWP_timer;


	/// <summary>
	/// Which of the four patterns _SetOwpFlipPattern picks next; persists across attacks.
	/// </summary>
	private int _OWP_set_index;


	/// <summary>
	/// Last destruct sequence played, 0 to 4, carried across shock attacks.
	/// </summary>
	private int _destruct_seq_index;


	/// <summary>
	/// Destruct sequences left in the current shock attack.
	/// </summary>
	private int _num_session_atks_left;


	/// <summary>
	/// Current strength of the idle skull motion, eased toward _goal_minor_mulplier.
	/// </summary>
	private float _minor_multiplier;


	private float _goal_minor_mulplier;


	/// <summary>
	/// Phase of the bob or circle motion, kept between 0 and 2 and multiplied by pi.
	/// </summary>
	private float _minor_head_anim_timer;


	private float _minor_head_rotate_timer;


	/// <summary>
	/// Extra seconds per second added to the bob timer; nonzero only in the floor-denial pose.
	/// </summary>
	private float _minor_head_add_spd;


	/// <summary>
	/// Fraction of the remaining distance the head and eyes cover each tick.
	/// </summary>
	private float _major_head_lerp_step = 0.1f;


	/// <summary>
	/// Picks the circling motion used in the bomb storm over the bob and tilt.
	/// </summary>
	private bool _use_circular_motion;


	private Vector3 _goal_head_position;


	private float _goal_head_rotation;


	private float _goal_eye_rotation;


	private bool _eyes_spinning;


	/// <summary>
	/// Poses for _AnimateMajorSkull; NEUTRAL and NEUTRAL_START share one branch.
	/// </summary>
	private enum HEAD_ANIM
	{
		NEUTRAL,
		NEUTRAL_START,
		CANCEL_MINOR_MOVEMENTS,
		FLOOR_DENIAL,
		BOMB_STORM,
		SUMMON_POSE,
		SHOCK_THRUST_1,
		SHOCK_THRUST_2,
		SAWS_LAUNCH_1,
		SAWS_LAUNCH_2,
		SHIELD_BREAK_1,
		SHIELD_BREAK_2,
		RECOVERY,
		DEATH_POSE
	}


	/// <summary>
	/// States entered through _GoToState; the five attack values also fill _attack_order.
	/// </summary>
	private enum STATE
	{
		PREBATTLE_WAIT,
		BOOTING_UP,
		ATK_SHOCK_PANELS,
		ATK_SUMMON_MACHINERY,
		ATK_BOMB_STORM,
		ATK_FLOOR_DENIAL,
		ATK_LAUNCH_SAWS,
		SHIELDS_DOWN_1,
		SHIELDS_DOWN_2,
		RECOVERY,
		DEATH_1
	}
}
