/*
 * Drives a pooled 2D enemy through a hand-rolled state machine. _GoToState resets the shared timer
 * and counters, sets animation and velocity, and stores one _STATE_ method in StateFn; FixedUpdate
 * calls that method each physics tick, then applies gravity and moves through Mover2. While calm
 * it idles, stands sentry or paces, using probe-based terrain checks, and spotting, hurting or
 * bouncing on it switches it to ALERTED. Once aggroed it makes weighted choices between running
 * slashes, close slashes, waiting and vanishing; while invisible it warps beside the player or
 * camps at listed spots. Hits arrive through ReceiveAttackResult, and named and numbered events
 * through InformStringEvent and InformEvent, which fire the slash hitboxes, jumps and sounds.
 */
using System;
using UnityEngine;

public class WendigoLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface, IGaleJumpable
{
	/// <summary>
	/// Caches components. The child Hitbox whose object is named "Hitbox" becomes _hitbox and any
	/// other becomes _hitbox2, so with more than two such children the last non-matching one wins.
	/// </summary>
	private void Awake()
	{
		this._transform = base.transform;
		this._anim = base.GetComponentInChildren<Animator>();
		this._sprite = this._anim.GetComponent<SpriteRenderer>();
		this._mover2 = base.GetComponent<Mover2>();
		base.GetComponentInChildren<SpriteEventScript>().client = this;
		this._hurtbox = base.GetComponentInChildren<Hurtbox>();
		foreach (Hitbox hitbox in base.GetComponentsInChildren<Hitbox>())
		{
			if (hitbox.transform.name == "Hitbox")
			{
				this._hitbox = hitbox;
			}
			else
			{
				this._hitbox2 = hitbox;
			}
		}
	}

	/// <summary>
	/// Fixes per-type settings: gravity of -38 units/s² and a fall-speed cap of -15 units/s used by
	/// FixedUpdate, the hurtbox size, and each hitbox's attack stats looked up by key, whose
	/// knockback angle the slash events later overwrite.
	/// </summary>
	private void Start()
	{
		base.gameObject.tag = GL.tag_enemy_wall;
		this._mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE);
		this._gravity = -38f;
		this._terminal_vy = -15f;
		this._hurtbox.SetColliderSize(new Vector2(1f, 2.25f), Vector2.zero);
		this._hitbox.attack_stats = DB.AT_map["p1_wendigo_slash1"];
		this._hitbox2.attack_stats = DB.AT_map["p1_wendigo_slash2"];
	}

	/// <summary>
	/// Resets every per-life field so a recycled object starts fresh, then picks the first state
	/// from initial_behavior. Null means IDLE, "sentry" and "sentry_alt" stand still and watch,
	/// "slower" is IDLE with the slower warp-attack variant, and any other text throws.
	/// tmx_locations, if given, is a comma-separated list of positions for the camping attack.
	/// Returns this so the call can be chained.
	/// </summary>
	public WendigoLogic Initialize_Wendigo(string object_code, string defeated_GIS, string alerted_GIS, bool face_right, string tmx_locations, string initial_behavior = null, string sort_order = null)
	{
		this._object_code = object_code;
		this._defeated_GIS = defeated_GIS;
		this._alerted_GIS = alerted_GIS;
		this._tmx_locations = tmx_locations;
		this.hp = 13;
		this._turn_around = false;
		this._momentum_x = 0f;
		this._can_lose_aggro = true;
		this._is_slower_var = false;
		// A looping audio object is taken on each initialization and follows the body; _Exit
		// releases it.
		this._my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
		this._my_looping_audio.Follow(this._transform);
		this._my_looping_audio.SetUp(false, 0, "wendigo_step", false, 1f, 1f, 1f, 25f, true);
		this._velocity = Vector3.zero;
		this._wait_time = -1f + 0.25f * UnityEngine.Random.value;
		this._SetFacing(false, face_right);
		this._sprite.transform.localScale = Vector3.one;
		this._hitbox.Deactivate(0f);
		this._hitbox2.Deactivate(0f);
		this._hurtbox.Activate(true, 0f, 0f);
		this._sprite.color = Color.white;
		if (sort_order == null)
		{
			GL.ResolveSpriteRenderOrder(this._sprite, GL.M_CreateSortOrder_GameObjects40s());
		}
		else
		{
			GL.ResolveSpriteRenderOrder(this._sprite, sort_order);
		}
		if (initial_behavior != null)
		{
			if (initial_behavior == "sentry")
			{
				this._GoToState(WendigoLogic.WENDIGO_STATE.SENTRY, 0f);
			}
			else if (initial_behavior == "sentry_alt")
			{
				this._GoToState(WendigoLogic.WENDIGO_STATE.SENTRY_ALT, 0f);
			}
			else
			{
				if (!(initial_behavior == "slower"))
				{
					throw new Exception("Unrecognized instruction passed to SpearKnight!! Culprit: " + initial_behavior);
				}
				this._is_slower_var = true;
				this._GoToState(WendigoLogic.WENDIGO_STATE.IDLE, 0f);
			}
		}
		else
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.IDLE, 0f);
		}
		return this;
	}

	/// <summary>
	/// Every transition first sets _wait_time to new_wait_time and clears _state_count and
	/// _misc_count, so each state method starts its own timer and counters from zero; some cases
	/// then overwrite these, for example ALERTED sets the timer to -0.5 and PACE_FORWARD randomizes
	/// the counter. A new StateFn first runs on the next FixedUpdate tick.
	/// </summary>
	private void _GoToState(WendigoLogic.WENDIGO_STATE new_state, float new_wait_time = 0f)
	{
		this._wait_time = new_wait_time;
		this._state_count = 0;
		this._misc_count = 0;
		switch (new_state)
		{
		case WendigoLogic.WENDIGO_STATE.IDLE:
		case WendigoLogic.WENDIGO_STATE.SENTRY:
		case WendigoLogic.WENDIGO_STATE.SENTRY_ALT:
			this._aggroed = false;
			this._velocity.x = 0f;
			this._anim.SetInteger(GL.anim, 0);
			// A 25% chance of one of two breath sounds, since Random.Range with ints excludes the
			// upper bound and Range(1, 3) yields 1 or 2.
			if (UnityEngine.Random.value < 0.25f)
			{
				PT2.sound_g.PlayUncommonSfx("wendigo_breath" + UnityEngine.Random.Range(1, 3), this._transform.position, 1f, 1f, GL.M_RandomPitch(1f, 0.1f), 0f);
			}
			if (new_state == WendigoLogic.WENDIGO_STATE.IDLE)
			{
				this.StateFn = new Action(this._STATE_Idle);
			}
			else if (new_state == WendigoLogic.WENDIGO_STATE.SENTRY)
			{
				this.StateFn = new Action(this._STATE_Sentry);
			}
			else
			{
				this.StateFn = new Action(this._STATE_SentryAlt);
			}
			return;
		case WendigoLogic.WENDIGO_STATE.JUMP_FORWARD:
			this._velocity.x = 0f;
			this._anim.SetInteger(GL.anim, 6);
			this.StateFn = new Action(this._STATE_JumpForward);
			return;
		// Re-enters IDLE to get its state method and cleared counters, then overrides IDLE's
		// animation 0 with the landing animation 7; swapping these two calls would leave the idle
		// animation showing.
		case WendigoLogic.WENDIGO_STATE.JUMP_LAND_IDLE:
			this._SmokeParticles(false, true);
			this._GoToState(WendigoLogic.WENDIGO_STATE.IDLE, 0f);
			this._my_looping_audio.PlayOneShot(0.9f);
			this._anim.SetInteger(GL.anim, 7);
			return;
		case WendigoLogic.WENDIGO_STATE.PACE_FORWARD:
			// _turn_around is set by _STATE_Pace after it meets a wall or chasm; flipping the
			// scale sign here reverses facing before the walking speed is read from that sign.
			if (this._turn_around)
			{
				this._SetFacing(false, this._transform.localScale.x < 0f);
			}
			this._turn_around = false;
			this._velocity.x = ((this._transform.localScale.x > 0f) ? 3.5f : -3.5f);
			this._anim.SetInteger(GL.anim, 1);
			// The random start between 0 and 6 staggers the first player check in _STATE_Pace,
			// which fires once the counter reaches 6: after 6 ticks when starting from 0, or on
			// the very first tick when starting from 6.
			this._state_count = UnityEngine.Random.Range(0, 7);
			if (UnityEngine.Random.value < 0.25f)
			{
				PT2.sound_g.PlayUncommonSfx("wendigo_breath" + UnityEngine.Random.Range(1, 3), this._transform.position, 1f, 1f, GL.M_RandomPitch(1f, 0.1f), 0f);
			}
			this.StateFn = new Action(this._STATE_Pace);
			return;
		case WendigoLogic.WENDIGO_STATE.ALERTED:
			// The alerted instructions run on every entry into this state, but the exclamation
			// mark appears only when the wendigo was not already aggroed.
			if (this._alerted_GIS != null)
			{
				PT2.GIS_ProcessInstructions(this._alerted_GIS, this._transform.position);
			}
			if (!this._aggroed)
			{
				PT2.item_gen.DisplaySymbol(this._transform.position + Vector3.up, DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED, null);
			}
			this._Growl(1.35f, 1f);
			this._aggroed = true;
			this._anim.SetInteger(GL.anim, 0);
			this._velocity.x = 0f;
			this._SetFacing(true, false);
			PT2.sound_g.PlayCommonSfx(199, this._transform.position, 1f, 0.5f, 1f, 0f);
			this.StateFn = new Action(this._STATE_AggroIdle);
			// Set after the reset at the top of _GoToState, so _STATE_AggroIdle, which acts once
			// the timer passes 0.5, waits a full second before the first attack choice.
			this._wait_time = -0.5f;
			return;
		case WendigoLogic.WENDIGO_STATE.DEFEATED:
			this._anim.SetInteger(GL.anim, -1);
			this._SetFacing(true, false);
			this.StateFn = new Action(this._STATE_Defeated);
			return;
		case WendigoLogic.WENDIGO_STATE.AGGRO_IDLE:
		case WendigoLogic.WENDIGO_STATE.ANGRY_WAIT:
			this._velocity.x = 0f;
			this._anim.SetInteger(GL.anim, 0);
			this._sprite.color = Color.white;
			this.StateFn = new Action(this._STATE_AggroIdle);
			// ANGRY_WAIT starts the timer between -2 and 0, so the next attack choice comes 0.5 to
			// 2.5 seconds later instead of AGGRO_IDLE's 0.5.
			if (new_state == WendigoLogic.WENDIGO_STATE.ANGRY_WAIT)
			{
				this._wait_time = -2f * UnityEngine.Random.value;
			}
			return;
		// Parks the body at the world origin, invisible and still; _STATE_AggroIdleInvisible keeps
		// it pinned there until it picks an invisible attack.
		case WendigoLogic.WENDIGO_STATE.AGGRO_IDLE_INVISIBLE:
			this._sprite.color = Color.clear;
			this._transform.position = Vector3.zero;
			this._velocity = Vector3.zero;
			if (UnityEngine.Random.value < 0.25f)
			{
				PT2.sound_g.PlayUncommonSfx("wendigo_breath" + UnityEngine.Random.Range(1, 3), this._transform.position, 1f, 1f, GL.M_RandomPitch(1f, 0.1f), 0f);
			}
			this.StateFn = new Action(this._STATE_AggroIdleInvisible);
			return;
		case WendigoLogic.WENDIGO_STATE.ATK_RUN_N_SLASH_1:
			this._Growl(1f, 0.5f);
			this._SetFacing(true, false);
			// Clearing _seeking_near turns off the particle trail in _STATE_RunNSlash1;
			// transitions that want the trail set it back to true after entering this state.
			this._seeking_near = false;
			// Starts at only 1 unit/s in the facing direction; _STATE_RunNSlash1 ramps it toward
			// 13.
			this._velocity.x = ((this._transform.localScale.x > 0f) ? 1f : -1f);
			this._anim.SetInteger(GL.anim, 2);
			this.StateFn = new Action(this._STATE_RunNSlash1);
			return;
		case WendigoLogic.WENDIGO_STATE.GO_INVISIBLE:
			// Vanishing clears the consecutive-attack count that raises the vanish weight in
			// _ChooseNextAttack.
			this._num_consec_atks = 0;
			this._SetFacing(true, false);
			this._anim.SetInteger(GL.anim, 5);
			this.StateFn = new Action(this._STATE_GoInvisible);
			return;
		// Both warp-in states share _STATE_SeekOpening and differ only in _seeking_near, which
		// picks the 1.415-unit or 8-unit offset from the player.
		case WendigoLogic.WENDIGO_STATE.ATK_NEAR_WARP_IN:
			this._seeking_near = true;
			this.StateFn = new Action(this._STATE_SeekOpening);
			return;
		case WendigoLogic.WENDIGO_STATE.ATK_FAR_WARP_IN:
			this._seeking_near = false;
			this.StateFn = new Action(this._STATE_SeekOpening);
			return;
		case WendigoLogic.WENDIGO_STATE.ATK_NEAR_WARP_SLASH:
			this._Growl(1f, 0.5f);
			this.StateFn = new Action(this._STATE_NearWarpAttack);
			return;
		case WendigoLogic.WENDIGO_STATE.ATK_FAR_WARP_SLASH:
			this._Growl(1f, 0.5f);
			this.StateFn = new Action(this._STATE_FarWarpAttack);
			return;
		case WendigoLogic.WENDIGO_STATE.ATK_RUN_N_SLASH_2:
			this._anim.SetInteger(GL.anim, 4);
			PT2.sound_g.PlayCommonSfx(174, this._transform.position, 1f, 0.35f, 0.8f, 0f);
			this.StateFn = new Action(this._STATE_RunNSlash2);
			return;
		case WendigoLogic.WENDIGO_STATE.ATK_CAMP_1:
			if (this._tmx_locations == null)
			{
				this._GoToState(WendigoLogic.WENDIGO_STATE.AGGRO_IDLE_INVISIBLE, 0f);
				return;
			}
			PT2.sound_g.PlayUncommonSfx("wendigo_camping", this._transform.position, 1f, 0.3f, GL.M_RandomPitch(1f, 0.1f), 0f);
			// The hurtbox is switched back on while it hops between camp spots, so it can be hit
			// there; ReceiveAttackResult reacts to such a hit.
			this._hurtbox.Activate(true, 0f, 0f);
			// -1 marks no spot as skipped, since spot indices start at 0.
			this._misc_count = -1;
			this.StateFn = new Action(this._STATE_AtkCamp1);
			return;
		case WendigoLogic.WENDIGO_STATE.ATK_CAMP_2:
			this._WarpInFx();
			this._Growl(1f, 0.5f);
			this._anim.SetInteger(GL.anim, 8);
			this.StateFn = new Action(this._STATE_AtkCamp2);
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Calm wandering state: friction of 0.85 per tick while grounded, a sight check every 10 ticks
	/// (the counter must pass 9), and pacing once 2 seconds have passed.
	/// </summary>
	private void _STATE_Idle()
	{
		if (this._mover2.collision_info.below)
		{
			this._velocity.x = this._velocity.x * 0.85f;
		}
		this._state_count++;
		if (this._state_count > 9)
		{
			this._state_count = 0;
			if (this._SpotPlayer(12f, false, true))
			{
				this._GoToState(WendigoLogic.WENDIGO_STATE.ALERTED, 0f);
			}
		}
		if (this._wait_time > 2f)
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.PACE_FORWARD, 0f);
		}
	}

	/// <summary>
	/// Like _STATE_Idle but never leaves on its own; the sight check runs every 8 ticks.
	/// </summary>
	private void _STATE_Sentry()
	{
		if (this._mover2.collision_info.below)
		{
			this._velocity.x = this._velocity.x * 0.85f;
		}
		this._state_count++;
		if (this._state_count % 8 == 0)
		{
			this._state_count = 0;
			if (this._SpotPlayer(12f, false, true))
			{
				this._GoToState(WendigoLogic.WENDIGO_STATE.ALERTED, 0f);
			}
		}
	}

	/// <summary>
	/// Sentry that turns around every 4 seconds by flipping facing and re-entering its own state,
	/// which resets the timer and counter. The sight check does not reset the counter here, so tick
	/// 160 (3.2 s at Unity's default 0.02 s fixed step) plays a wobble before the turn.
	/// </summary>
	private void _STATE_SentryAlt()
	{
		if (this._mover2.collision_info.below)
		{
			this._velocity.x = this._velocity.x * 0.85f;
		}
		this._state_count++;
		if (this._state_count % 8 == 0 && this._SpotPlayer(12f, false, true))
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.ALERTED, 0f);
		}
		if (this._state_count == 160)
		{
			PT2.juicer.J_ScaleSineWobble(this._sprite.transform, 0.4f, 0.1f, 2, LeanTweenType.linear, null, 0f);
		}
		if (this._wait_time > 4f)
		{
			this._SetFacing(false, this._transform.localScale.x < 0f);
			this._GoToState(WendigoLogic.WENDIGO_STATE.SENTRY_ALT, 0f);
		}
	}

	/// <summary>
	/// Acts only every 6 ticks. The player check comes first; otherwise the terrain ahead decides:
	/// keep walking until 3 seconds have passed, go idle and turn around at a wall or chasm, or
	/// jump over a step.
	/// </summary>
	private void _STATE_Pace()
	{
		this._state_count++;
		if (this._state_count < 6)
		{
			return;
		}
		this._state_count = 0;
		if (this._SpotPlayer(12f, false, true))
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.ALERTED, 0f);
			return;
		}
		// Probes sit 1 unit ahead on the facing side.
		WendigoLogic.RECOMMENDED_COA recommended_COA = this._ScanEnvironment(this._transform.localScale.x > 0f, 1f);
		if (recommended_COA == WendigoLogic.RECOMMENDED_COA.MOVE_FORWARD)
		{
			if (this._wait_time > 3f)
			{
				this._GoToState(WendigoLogic.WENDIGO_STATE.IDLE, 0f);
			}
			return;
		}
		if (recommended_COA == WendigoLogic.RECOMMENDED_COA.TURN_BACK_CHASM || recommended_COA == WendigoLogic.RECOMMENDED_COA.TURN_BACK_WALL)
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.IDLE, 0f);
			this._turn_around = true;
			return;
		}
		if (recommended_COA == WendigoLogic.RECOMMENDED_COA.JUMP)
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.JUMP_FORWARD, 0f);
		}
	}

	/// <summary>
	/// The jump velocity itself comes from the "pace_jump" string event. The 0.5-second guard keeps
	/// the still-grounded takeoff from counting as a landing.
	/// </summary>
	private void _STATE_JumpForward()
	{
		if (this._mover2.collision_info.below)
		{
			this._velocity.x = this._velocity.x * 0.85f;
		}
		if (this._wait_time > 0.5f && this._mover2.collision_info.below)
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.JUMP_LAND_IDLE, 0f);
		}
	}

	/// <summary>
	/// Slides to a stop under the knockback set in ReceiveAttackResult, then after a second starts
	/// GO_INVISIBLE, which ends in _Exit because hp is at or below zero.
	/// </summary>
	private void _STATE_Defeated()
	{
		if (this._mover2.collision_info.below)
		{
			this._velocity.x = this._velocity.x * 0.85f;
		}
		if (this._wait_time > 1f)
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.GO_INVISIBLE, 0f);
			PT2.sound_g.PlayUncommonSfx("p1_metal_sweetener", this._transform.position, 1f, 0.5f, GL.M_RandomPitch(1.2f, 0.05f), 0f);
		}
	}

	/// <summary>
	/// Once the timer passes 0.5 seconds _ChooseNextAttack picks the next move; its wait option
	/// re-enters AGGRO_IDLE and so repeats this pause.
	/// </summary>
	private void _STATE_AggroIdle()
	{
		if (this._mover2.collision_info.below)
		{
			this._velocity.x = this._velocity.x * 0.85f;
		}
		if (this._wait_time > 0.5f)
		{
			this._ChooseNextAttack();
		}
	}

	/// <summary>
	/// Pinned at the origin each tick. On the first tick the timer is set to between -5 and -2, so
	/// the wendigo stays hidden for 2 to 5 seconds before _ChooseInvisibleAttack runs.
	/// </summary>
	private void _STATE_AggroIdleInvisible()
	{
		this._transform.position = Vector3.zero;
		this._velocity = Vector2.zero;
		if (this._state_count == 0)
		{
			this._wait_time = -2f - 3f * UnityEngine.Random.value;
			this._state_count = 1;
		}
		if (this._wait_time > 0f)
		{
			this._ChooseInvisibleAttack();
		}
	}

	/// <summary>
	/// Decays horizontal speed by 0.92 per grounded tick, snaps it to zero below 0.1, and returns
	/// to AGGRO_IDLE after 1.5 seconds.
	/// </summary>
	private void _STATE_RunNSlash2()
	{
		if (this._mover2.collision_info.below)
		{
			this._velocity.x = this._velocity.x * 0.92f;
		}
		if (Mathf.Abs(this._velocity.x) < 0.1f)
		{
			this._velocity.x = 0f;
		}
		if (this._wait_time > 1.5f)
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.AGGRO_IDLE, 0f);
		}
	}

	/// <summary>
	/// Each tick moves to the next spot in the list, wrapping to index 0; starting from the cleared
	/// counter, a list "a,b,c" is visited as b, c, a, b and so on. The index stored in _misc_count
	/// is skipped, which leaves the body where it was for that tick. Spots are parsed by
	/// PT2.GIS_ParseVec.
	/// </summary>
	private void _STATE_AtkCamp1()
	{
		string[] camp_spots = this._tmx_locations.Split(new char[]
		{
			','
		});
		this._state_count++;
		if (this._state_count >= camp_spots.Length)
		{
			this._state_count = 0;
		}
		if (this._state_count == this._misc_count)
		{
			return;
		}
		this._transform.position = PT2.GIS_ParseVec(camp_spots[this._state_count]);
		Vector2 top_left = new Vector2(this._transform.position.x - 2.5f, this._transform.position.y + 1.5f);
		Vector2 bottom_right = new Vector2(this._transform.position.x + 2.5f, this._transform.position.y - 1.5f);
		// Nothing happens unless the player is inside the 5-by-3 box around this spot.
		if (!Physics2D.OverlapArea(top_left, bottom_right, GL.mask_PLAYER))
		{
			return;
		}
		// A second box about the wendigo's own width checks whether the player stands right on the
		// spot; if so it parks at the origin and marks the spot to skip, so it does not appear
		// inside the player.
		top_left = new Vector2(this._transform.position.x - 0.790625f, this._transform.position.y + 1.51f);
		bottom_right = new Vector2(this._transform.position.x + 0.790625f, this._transform.position.y - 1.51f);
		if (Physics2D.OverlapArea(top_left, bottom_right, GL.mask_PLAYER))
		{
			this._transform.position = Vector3.zero;
			this._misc_count = this._state_count;
			return;
		}
		// Here the player is near but not on the spot, so the ambush starts: the slower variant
		// goes through the grounded tell of ATK_NEAR_WARP_SLASH, the others through ATK_CAMP_2.
		if (this._is_slower_var)
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.ATK_NEAR_WARP_SLASH, 0f);
			return;
		}
		this._GoToState(WendigoLogic.WENDIGO_STATE.ATK_CAMP_2, 0f);
	}

	/// <summary>
	/// Slash state after a camp ambush: a particle burst every third tick while the counter is
	/// below 30 (nine bursts), then AGGRO_IDLE after 0.667 seconds.
	/// </summary>
	private void _STATE_AtkCamp2()
	{
		if (this._mover2.collision_info.below)
		{
			this._velocity.x = this._velocity.x * 0.85f;
		}
		this._misc_count++;
		if (this._misc_count % 3 == 0 && this._misc_count < 30)
		{
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetLocationWithDevi(this._transform.position, Vector2.one), 0, Vector2.one, DIRECTION.UP, "a863db", false);
		}
		if (this._wait_time > 0.667f)
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.AGGRO_IDLE, 0f);
		}
	}

	/// <summary>
	/// Runs a four-tick cycle on _state_count while speed moves 0.5 units/s per tick toward 13 in
	/// the facing direction, so from the starting 1 it reaches full speed after 24 ticks. Tick 1
	/// checks terrain: a step makes it jump with vertical speed 12 if grounded, a wall ends the run
	/// in ATK_RUN_N_SLASH_2. Tick 2 adds time when the player is behind. Tick 3 slashes if the
	/// player is in a box 0.25 to 2 units ahead. Tick 4 slashes once the timer passes 2 seconds and
	/// restarts the cycle.
	/// </summary>
	private void _STATE_RunNSlash1()
	{
		// The trail appears only on warp-in runs that set _seeking_near, with nine bursts at ticks
		// 3 through 27.
		if (this._seeking_near)
		{
			this._misc_count++;
			if (this._misc_count % 3 == 0 && this._misc_count < 30)
			{
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetLocationWithDevi(this._transform.position, Vector2.one), 0, Vector2.one, DIRECTION.UP, "a863db", false);
			}
		}
		this._state_count++;
		float x = Mathf.MoveTowards(this._velocity.x, (this._transform.localScale.x > 0f) ? 13f : -13f, 0.5f);
		this._velocity = new Vector3(x, this._velocity.y, this._velocity.z);
		if (this._state_count == 1)
		{
			WendigoLogic.RECOMMENDED_COA recommended_COA = this._ScanEnvironment(this._transform.localScale.x > 0f, 1f);
			if (recommended_COA != WendigoLogic.RECOMMENDED_COA.JUMP)
			{
				if (recommended_COA == WendigoLogic.RECOMMENDED_COA.TURN_BACK_WALL)
				{
					if (this._mover2.collision_info.below)
					{
						this._GoToState(WendigoLogic.WENDIGO_STATE.ATK_RUN_N_SLASH_2, 0f);
					}
				}
			}
			else if (this._mover2.collision_info.below)
			{
				this._velocity.y = 12f;
				PT2.juicer.J_ScaleSineWobble(this._sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear, null, 0f);
			}
		}
		else if (this._state_count == 2)
		{
			// Passing the player shortens the run: each check that finds the player behind brings
			// the 2-second timeout 0.2 seconds closer.
			float player_x = PT2.gale_script.GetTransform().position.x;
			if (this._transform.localScale.x > 0f)
			{
				if (player_x < this._transform.position.x)
				{
					this._wait_time += 0.2f;
				}
			}
			else if (player_x > this._transform.position.x)
			{
				this._wait_time += 0.2f;
			}
		}
		else if (this._state_count == 3)
		{
			Vector2 near_top;
			Vector2 far_bottom;
			if (this._transform.localScale.x > 0f)
			{
				near_top = new Vector2(this._transform.position.x + 0.25f, this._transform.position.y + 1.5f);
				far_bottom = new Vector2(this._transform.position.x + 2f, this._transform.position.y - 1.5f);
			}
			else
			{
				near_top = new Vector2(this._transform.position.x - 0.25f, this._transform.position.y + 1.5f);
				far_bottom = new Vector2(this._transform.position.x - 2f, this._transform.position.y - 1.5f);
			}
			GL.D_DrawRect(near_top, far_bottom, null, 0.1f);
			if (Physics2D.OverlapArea(near_top, far_bottom, GL.mask_PLAYER_LIFTABLE))
			{
				this._GoToState(WendigoLogic.WENDIGO_STATE.ATK_RUN_N_SLASH_2, 0f);
			}
		}
		else
		{
			// Reached only on tick 4. Clearing the counter after a possible transition does no
			// harm, since _GoToState also clears it.
			if (this._state_count != 4)
			{
				return;
			}
			if (this._wait_time > 2f)
			{
				this._GoToState(WendigoLogic.WENDIGO_STATE.ATK_RUN_N_SLASH_2, 0f);
			}
			this._state_count = 0;
		}
	}

	/// <summary>
	/// _state_count stays 0 until the "omni1" string event sets it to 1, which also throws the body
	/// back and up. That starts the fade: hurtbox off, sprite fading to clear, timer reset; 0.51
	/// seconds later it exits if hp is 0 or less, else hides in AGGRO_IDLE_INVISIBLE. If the event
	/// does not arrive, the 1.5-second check below makes the same exit-or-AGGRO_IDLE choice.
	/// </summary>
	private void _STATE_GoInvisible()
	{
		if (this._mover2.collision_info.below)
		{
			this._velocity.x = this._velocity.x * 0.85f;
		}
		if (this._state_count == 1)
		{
			this._hurtbox.Activate(false, 0f, 0f);
			PT2.juicer.J_ColorLerp(this._sprite, false, Color.white, Color.clear, 0.3f, 0.2f, LeanTweenType.linear, null, false, 1f);
			PT2.juicer.J_BCFlashAdvanced(this._sprite, false, GL.C_HexToColor("a863db", byte.MaxValue), Color.white, 0.2f, 2, LeanTweenType.linear, null, true);
			this._state_count = 2;
			this._wait_time = 0f;
		}
		if (this._state_count == 2)
		{
			this._misc_count++;
			if (this._misc_count % 2 == 0 && this._misc_count < 30)
			{
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetLocationWithDevi(this._transform.position, Vector2.one), 0, Vector2.one, DIRECTION.UP, "a863db", false);
			}
			if (this._wait_time > 0.51f)
			{
				if (this.hp <= 0)
				{
					this._Exit();
				}
				else
				{
					this._GoToState(WendigoLogic.WENDIGO_STATE.AGGRO_IDLE_INVISIBLE, 0f);
				}
			}
		}
		if (this._wait_time > 1.5f)
		{
			if (this.hp <= 0)
			{
				this._Exit();
				return;
			}
			this._GoToState(WendigoLogic.WENDIGO_STATE.AGGRO_IDLE, 0f);
		}
	}

	/// <summary>
	/// Waits a second, then tests both sides of the player; if both are blocked it pulls the timer
	/// back by a second and tries again. With both sides free it flips a coin, otherwise it takes
	/// the free side. The landing offsets (1.415 or 8 units sideways, 0.8 up) match the box origins
	/// tested in _ScanAttackDirections, so the tested box is where it appears.
	/// </summary>
	private void _STATE_SeekOpening()
	{
		if (this._wait_time < 1f)
		{
			return;
		}
		this._ScanAttackDirections(this._seeking_near);
		if (!this._left_side_free && !this._right_side_free)
		{
			this._wait_time -= 1f;
			return;
		}
		bool warp_right = (this._left_side_free && this._right_side_free) ? (UnityEngine.Random.value < 0.5f) : this._right_side_free;
		this._velocity = Vector3.zero;
		Vector3 position = PT2.gale_script.GetTransform().position;
		if (this._seeking_near)
		{
			this._transform.position = new Vector3(position.x + (warp_right ? 1.415f : -1.415f), position.y + 0.8f, 0f);
		}
		else
		{
			this._transform.position = new Vector3(position.x + (warp_right ? 8f : -8f), position.y + 0.8f, 0f);
		}
		this._GoToState(this._seeking_near ? WendigoLogic.WENDIGO_STATE.ATK_NEAR_WARP_SLASH : WendigoLogic.WENDIGO_STATE.ATK_FAR_WARP_SLASH, 0f);
	}

	/// <summary>
	/// Sub-steps on _state_count are checked in order within one tick. 0 waits for the ground and
	/// enables the hurtbox. Normal variant: 1 waits 0.5 s still invisible, then 2 warps in and
	/// slashes. Slower variant: 10 warps in visibly and 11 holds for a second, after which 11, 1
	/// and 2 all pass in the same tick, because a timer above 1 is also above 0.5, and the warp
	/// effect is not repeated. 2 trails particles and returns to AGGRO_IDLE after 1.111 s.
	/// </summary>
	private void _STATE_NearWarpAttack()
	{
		if (this._state_count == 0 && this._mover2.collision_info.below)
		{
			this._hurtbox.Activate(true, 0f, 0f);
			this._SmokeParticles(false, true);
			this._wait_time = 0f;
			this._state_count = (this._is_slower_var ? 10 : 1);
		}
		if (this._state_count == 10)
		{
			this._WarpInFx();
			this._anim.SetInteger(GL.anim, 0);
			this._state_count = 11;
		}
		if (this._state_count == 11 && this._wait_time > 1f)
		{
			this._state_count = 1;
		}
		if (this._state_count == 1 && this._wait_time > 0.5f)
		{
			this._state_count = 2;
			this._wait_time = 0f;
			if (!this._is_slower_var)
			{
				this._WarpInFx();
			}
			this._anim.SetInteger(GL.anim, 3);
		}
		if (this._state_count == 2)
		{
			this._misc_count++;
			if (this._misc_count % 3 == 0 && this._misc_count < 30)
			{
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetLocationWithDevi(this._transform.position, Vector2.one), 0, Vector2.one, DIRECTION.UP, "a863db", false);
			}
			if (this._wait_time > 1.111f)
			{
				this._GoToState(WendigoLogic.WENDIGO_STATE.AGGRO_IDLE, 0f);
			}
		}
	}

	/// <summary>
	/// After landing and 0.5 seconds it appears and switches to a running slash. _seeking_near is
	/// set after the transition because ATK_RUN_N_SLASH_1 clears it; true turns on the run's
	/// particle trail.
	/// </summary>
	private void _STATE_FarWarpAttack()
	{
		if (this._state_count == 0 && this._mover2.collision_info.below)
		{
			this._hurtbox.Activate(true, 0f, 0f);
			this._SmokeParticles(false, true);
			this._state_count = 1;
			this._wait_time = 0f;
		}
		if (this._state_count == 1 && this._wait_time > 0.5f)
		{
			this._WarpInFx();
			this._GoToState(WendigoLogic.WENDIGO_STATE.ATK_RUN_N_SLASH_1, 0f);
			this._seeking_near = true;
		}
	}

	/// <summary>
	/// Probes one column look_ahead_x units ahead at four heights: head (+0.5), knee (-1.375),
	/// floor (-1.75) and deep (-3). A clear column with floor means walk on; head and knee both
	/// blocked is a wall; only the knee blocked is a step to jump. With no floor at either depth, a
	/// one-way platform crossing the knee-to-floor segment still counts as walkable, else it is a
	/// chasm. Everything else, such as a short drop with deep floor or a low ceiling over open
	/// floor, is walkable.
	/// </summary>
	private WendigoLogic.RECOMMENDED_COA _ScanEnvironment(bool look_right, float look_ahead_x = 1f)
	{
		Vector2 head_probe;
		Vector2 knee_probe;
		Vector2 floor_probe;
		Vector2 deep_probe;
		if (look_right)
		{
			head_probe = new Vector2(this._transform.position.x + look_ahead_x, this._transform.position.y + 0.5f);
			knee_probe = new Vector2(this._transform.position.x + look_ahead_x, this._transform.position.y - 1.375f);
			floor_probe = new Vector2(this._transform.position.x + look_ahead_x, this._transform.position.y - 1.75f);
			deep_probe = new Vector2(this._transform.position.x + look_ahead_x, this._transform.position.y - 3f);
		}
		else
		{
			head_probe = new Vector2(this._transform.position.x - look_ahead_x, this._transform.position.y + 0.5f);
			knee_probe = new Vector2(this._transform.position.x - look_ahead_x, this._transform.position.y - 1.375f);
			floor_probe = new Vector2(this._transform.position.x - look_ahead_x, this._transform.position.y - 1.75f);
			deep_probe = new Vector2(this._transform.position.x - look_ahead_x, this._transform.position.y - 3f);
		}
		bool head_blocked = Physics2D.OverlapPoint(head_probe, GL.mask_GROUND_LIFTABLE);
		bool knee_blocked = Physics2D.OverlapPoint(knee_probe, GL.mask_GROUND_LIFTABLE);
		bool has_floor = Physics2D.OverlapPoint(floor_probe, GL.mask_GROUND);
		bool has_deep_floor = Physics2D.OverlapPoint(deep_probe, GL.mask_GROUND);
		if (!head_blocked && !knee_blocked && has_floor)
		{
			return WendigoLogic.RECOMMENDED_COA.MOVE_FORWARD;
		}
		if (head_blocked && knee_blocked)
		{
			return WendigoLogic.RECOMMENDED_COA.TURN_BACK_WALL;
		}
		if (!head_blocked && knee_blocked)
		{
			return WendigoLogic.RECOMMENDED_COA.JUMP;
		}
		if (!has_deep_floor && !has_floor)
		{
			if (Physics2D.Linecast(knee_probe, floor_probe, GL.mask_OWP))
			{
				return WendigoLogic.RECOMMENDED_COA.MOVE_FORWARD;
			}
			return WendigoLogic.RECOMMENDED_COA.TURN_BACK_CHASM;
		}
		return WendigoLogic.RECOMMENDED_COA.MOVE_FORWARD;
	}

	/// <summary>
	/// Facing is the sign of localScale.x. When facing the player, equal x positions give left.
	/// </summary>
	private void _SetFacing(bool face_player, bool face_right)
	{
		if (face_player)
		{
			this._transform.localScale = ((PT2.gale_script.GetTransform().position.x > this._transform.position.x) ? WendigoLogic.right_scale : WendigoLogic.left_scale);
			return;
		}
		this._transform.localScale = (face_right ? WendigoLogic.right_scale : WendigoLogic.left_scale);
	}

	/// <summary>
	/// Looks in a box view_distance long and 2 tall on the facing side, or the other side when
	/// reversed. Line of sight is a linecast from 1 unit above the own position to the found
	/// collider's transform; any ground or liftable collider in between hides the player.
	/// </summary>
	private bool _SpotPlayer(float view_distance = 12f, bool reverse_direction = false, bool require_line_of_sight = true)
	{
		bool look_right = this._transform.localScale.x > 0f;
		if (reverse_direction)
		{
			look_right = !look_right;
		}
		Collider2D player_collider = GL.E_SightBox(this._transform.position, new Vector2(view_distance, 2f), look_right ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER);
		if (player_collider != null)
		{
			if (!require_line_of_sight)
			{
				return true;
			}
			if (Physics2D.Linecast(this._transform.position + Vector3.up, player_collider.transform.position, GL.mask_GROUND_LIFTABLE))
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Starting weights are 10 run, 10 close, 10 vanish and 20 wait. A player in the 5-by-3 box
	/// adds 40 to close; in the 24-by-3 box, which contains the smaller one, 40 to run. Every call,
	/// including those that pick waiting, adds 5 more to vanish until a vanish or a landed hit
	/// resets the count.
	/// </summary>
	private void _ChooseNextAttack()
	{
		float run_weight = 10f;
		float close_weight = 10f;
		float vanish_weight = 10f;
		float wait_weight = 20f;
		Vector2 top_left = new Vector2(this._transform.position.x - 2.5f, this._transform.position.y + 1.5f);
		Vector2 bottom_right = new Vector2(this._transform.position.x + 2.5f, this._transform.position.y - 1.5f);
		if (Physics2D.OverlapArea(top_left, bottom_right, GL.mask_PLAYER))
		{
			close_weight += 40f;
		}
		top_left = new Vector2(this._transform.position.x - 12f, this._transform.position.y + 1.5f);
		bottom_right = new Vector2(this._transform.position.x + 12f, this._transform.position.y - 1.5f);
		if (Physics2D.OverlapArea(top_left, bottom_right, GL.mask_PLAYER))
		{
			run_weight += 40f;
		}
		// True only when neither box holds the player. Example: on the first call with nobody
		// near, vanish is 10+10+5 = 25 out of a total of 65, about 38%.
		if (close_weight + run_weight < 21f)
		{
			vanish_weight += 10f;
		}
		this._num_consec_atks++;
		vanish_weight += (float)this._num_consec_atks * 5f;
		// The weighted roll uses run-slash (run_weight), close slash (close_weight), wait
		// (wait_weight = 20) and vanish (vanish_weight). Example: with the player within 2.5 units,
		// run_weight=50 and close_weight=50. On the first attack vanish_weight = 10+5 = 15, so the
		// total is 135 and vanishing has a chance of about 11%.
		float roll = UnityEngine.Random.value * (run_weight + close_weight + wait_weight + vanish_weight);
		// The bounds use <=, so a roll exactly on a boundary takes the earlier option.
		if (roll <= run_weight)
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.ATK_RUN_N_SLASH_1, 0f);
			return;
		}
		if (roll <= run_weight + close_weight)
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.ATK_RUN_N_SLASH_2, 0f);
			return;
		}
		if (roll <= run_weight + close_weight + wait_weight)
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.AGGRO_IDLE, 0f);
			return;
		}
		this._GoToState(WendigoLogic.WENDIGO_STATE.GO_INVISIBLE, 0f);
	}

	/// <summary>
	/// Near and far warp-ins each get weight 10 when at least one side of the player is free at
	/// that distance; camping gets 10. The previous invisible attack's weight is halved, and when
	/// the previous one was neither warp-in, as on a fresh object, camping is halved. With no camp
	/// spots and both warp-ins blocked, all weights are 0, the roll is 0 and camping is picked,
	/// whose state falls back to AGGRO_IDLE_INVISIBLE for another 2 to 5 second wait.
	/// </summary>
	private void _ChooseInvisibleAttack()
	{
		float near_weight = 0f;
		float far_weight = 0f;
		float camp_weight = 10f;
		this._ScanAttackDirections(true);
		if (this._left_side_free || this._right_side_free)
		{
			near_weight += 10f;
		}
		// This second scan overwrites the side flags from the first; _STATE_SeekOpening scans
		// again before it uses them.
		this._ScanAttackDirections(false);
		if (this._left_side_free || this._right_side_free)
		{
			far_weight += 10f;
		}
		if (this._prev_invis_atk == WendigoLogic.WENDIGO_STATE.ATK_NEAR_WARP_IN)
		{
			near_weight *= 0.5f;
		}
		else if (this._prev_invis_atk == WendigoLogic.WENDIGO_STATE.ATK_FAR_WARP_IN)
		{
			far_weight *= 0.5f;
		}
		else
		{
			camp_weight *= 0.5f;
		}
		if (this._tmx_locations == null)
		{
			camp_weight = 0f;
		}
		float roll = UnityEngine.Random.value * (near_weight + far_weight + camp_weight);
		if (roll < near_weight)
		{
			this._prev_invis_atk = WendigoLogic.WENDIGO_STATE.ATK_NEAR_WARP_IN;
			this._GoToState(WendigoLogic.WENDIGO_STATE.ATK_NEAR_WARP_IN, 0f);
			return;
		}
		if (roll < near_weight + far_weight)
		{
			this._prev_invis_atk = WendigoLogic.WENDIGO_STATE.ATK_FAR_WARP_IN;
			this._GoToState(WendigoLogic.WENDIGO_STATE.ATK_FAR_WARP_IN, 0f);
			return;
		}
		this._prev_invis_atk = WendigoLogic.WENDIGO_STATE.ATK_CAMP_1;
		this._GoToState(WendigoLogic.WENDIGO_STATE.ATK_CAMP_1, 0f);
	}

	/// <summary>
	/// BoxCast with zero direction and zero distance acts as an overlap test: a side is free when
	/// no ground or liftable collider touches a 1.58125-by-3.01875 box at that landing spot.
	/// </summary>
	private void _ScanAttackDirections(bool scan_near)
	{
		Vector3 position = PT2.gale_script.GetTransform().position;
		Vector2 size = new Vector2(1.58125f, 3.01875f);
		if (scan_near)
		{
			Vector2 origin = new Vector2(position.x - 1.415f, position.y + 0.8f);
			this._left_side_free = !Physics2D.BoxCast(origin, size, 0f, Vector2.zero, 0f, GL.mask_GROUND_LIFTABLE);
			origin = new Vector2(position.x + 1.415f, position.y + 0.8f);
			this._right_side_free = !Physics2D.BoxCast(origin, size, 0f, Vector2.zero, 0f, GL.mask_GROUND_LIFTABLE);
			return;
		}
		Vector2 origin2 = new Vector2(position.x - 8f, position.y + 0.8f);
		this._left_side_free = !Physics2D.BoxCast(origin2, size, 0f, Vector2.zero, 0f, GL.mask_GROUND_LIFTABLE);
		origin2 = new Vector2(position.x + 8f, position.y + 0.8f);
		this._right_side_free = !Physics2D.BoxCast(origin2, size, 0f, Vector2.zero, 0f, GL.mask_GROUND_LIFTABLE);
	}

	/// <summary>
	/// Faces the player, then fades the sprite from clear to white with a tinted flash, the reverse
	/// of the fade in _STATE_GoInvisible.
	/// </summary>
	private void _WarpInFx()
	{
		this._SetFacing(true, false);
		PT2.sound_g.PlayUncommonSfx("p1_kobold_warp1", this._transform.position, 1f, 0.4f, 1.2f, 0f);
		PT2.juicer.J_ColorLerp(this._sprite, false, Color.clear, Color.white, 0.3f, 0.2f, LeanTweenType.linear, null, false, 1f);
		PT2.juicer.J_BCFlashAdvanced(this._sprite, false, GL.C_HexToColor("a863db", byte.MaxValue), Color.white, 0.2f, 2, LeanTweenType.linear, null, true);
	}

	/// <summary>
	/// Plays with probability chances, skipped when the random value exceeds it, choosing among
	/// three growls since the int range excludes 4.
	/// </summary>
	private void _Growl(float pitch_base = 1f, float chances = 0.5f)
	{
		if (UnityEngine.Random.value > chances)
		{
			return;
		}
		PT2.sound_g.PlayUncommonSfx("wendigo_growl" + UnityEngine.Random.Range(1, 4), this._transform.position, 1f, 0.4f, GL.M_RandomPitch(pitch_base, 0.1f), 0f);
	}

	/// <summary>
	/// for_slash wins when both flags are set: one cloud 0.5 behind and two at 1.5 and 3 ahead,
	/// mirrored by facing. for_feet alone gives two smaller clouds 0.6 to either side. With both
	/// false nothing spawns.
	/// </summary>
	private void _SmokeParticles(bool for_slash = true, bool for_feet = false)
	{
		if (for_slash)
		{
			if (this._transform.localScale.x > 0f)
			{
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(this._transform.position.x - 0.5f, this._transform.position.y - 1.25f, 0f), -1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color, false);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(this._transform.position.x + 1.5f, this._transform.position.y - 1.25f, 0f), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color, false);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(this._transform.position.x + 3f, this._transform.position.y - 1.25f, 0f), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color, false);
				return;
			}
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(this._transform.position.x + 0.5f, this._transform.position.y - 1.25f, 0f), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color, false);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(this._transform.position.x - 1.5f, this._transform.position.y - 1.25f, 0f), -1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color, false);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(this._transform.position.x - 3f, this._transform.position.y - 1.25f, 0f), -1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color, false);
			return;
		}
		else if (for_feet)
		{
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(this._transform.position.x - 0.6f, this._transform.position.y - 1.25f, 0f), -1, 0.6f * Vector2.one, DIRECTION.LEFT, GL.white_color, false);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(this._transform.position.x + 0.6f, this._transform.position.y - 1.25f, 0f), -1, 0.6f * Vector2.one, DIRECTION.RIGHT, GL.white_color, false);
		}
	}

	/// <summary>
	/// Reports on this wendigo's own hits. Hitting a liftable only plays a break sound; hitting the
	/// player's hurtbox sparks at the player and resets the consecutive-attack count, which lowers
	/// the vanish weight in _ChooseNextAttack. Any other hurtbox or layer is ignored.
	/// </summary>
	public void InformAttackResult(Hurtbox.AttackResult attack_result)
	{
		if (attack_result.collided_layer_mask == GL.mask_LIFTABLE)
		{
			PT2.sound_g.PlayUncommonSfx("metal_break_s", this._transform.position, 1f, 0.25f, GL.M_RandomPitch(1f, 0.1f), 0f);
			return;
		}
		if (attack_result.collided_layer_mask != GL.mask_HURTBOX)
		{
			return;
		}
		if (attack_result.damaged_party != PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.HURTBOX_GAME_OBJ).GetComponent<Hurtbox>())
		{
			return;
		}
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, PT2.gale_script.GetTransform().position, 2, Vector2.zero, DIRECTION.UP, GL.red_color, false);
		PT2.sound_g.PlayUncommonSfx("wendigo_slash_wall", this._transform.position, 1f, 0.5f, GL.M_RandomPitch(0.85f, 0.1f), 0f);
		this._num_consec_atks = 0;
	}

	/// <summary>
	/// Only hits dealing at least 7 cost a point, so from 13 hp it takes 13 such hits; weaker hits
	/// still wobble, push and alert it. The killing hit turns off the hurtbox, drops loot only when
	/// no defeated instruction string is set, records the defeat through the save file, and hands
	/// the knockback to DEFEATED as velocity; only then does it return true. An object already
	/// recycled returns false and skips all of this.
	/// </summary>
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		if (attack_result.final_damage_transferred >= 7)
		{
			this.hp--;
		}
		if (this.hp > 0)
		{
			PT2.item_gen.DisplaySymbol(this._transform.position, DamageNumberLogic.SYMBOL.ZERO, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL_GRAY, null);
		}
		else
		{
			PT2.item_gen.DisplayNumber(this._transform.position, 1, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED, null);
		}
		if (attack_result.knock_back.magnitude >= 7f)
		{
			PT2.juicer.J_ScaleSineWobble(this._sprite.transform, 0.175f, 0.125f, 2, LeanTweenType.linear, null, 0f);
		}
		else
		{
			PT2.juicer.J_ScaleSineWobble(this._sprite.transform, 0.125f, 0.075f, 2, LeanTweenType.linear, null, 0f);
		}
		if (this.hp <= 0)
		{
			if (ObjectPool.IsARecycled(base.gameObject))
			{
				return false;
			}
			this._hurtbox.Activate(false, 0f, 0f);
			if (this._defeated_GIS == null)
			{
				PT2.item_gen.DropLoot(this._transform.position, "P1_WENDIGO", true);
			}
			PT2.save_file.OC_WriteAndDoGisCmd(this._object_code, this._defeated_GIS, this._transform.position);
			PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0, false);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, this._transform.position, 5, Vector2.one, DIRECTION.UP, "898989", false);
			PT2.sound_g.PlayUncommonSfx("wendigo_defeat", this._transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f), 0f);
			PT2.juicer.J_ShakeZero(this._sprite.transform, 1.5f, 0.0625f, LeanTweenType.linear, null);
			PT2.juicer.J_ColorFlash(this._sprite, false, 1.5f, LeanTweenType.linear, null);
			this._velocity = attack_result.knock_back;
			this._GoToState(WendigoLogic.WENDIGO_STATE.DEFEATED, 0f);
			return true;
		}
		// Surviving hits push sideways through _momentum_x, which decays in FixedUpdate, and add
		// half the vertical knockback.
		this._momentum_x = attack_result.knock_back.x;
		this._velocity.y = this._velocity.y + attack_result.knock_back.y / 2f;
		if (!this._aggroed)
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.ALERTED, 0f);
		}
		// Delegate equality compares target and method, so this checks whether the wendigo is in
		// ATK_CAMP_1. A hit while camping makes it strike at once: half the time a running slash
		// with trail from where it stands, else the camp slash.
		if (this.StateFn == new Action(this._STATE_AtkCamp1))
		{
			if (UnityEngine.Random.value < 0.5f)
			{
				this._WarpInFx();
				this._GoToState(WendigoLogic.WENDIGO_STATE.ATK_RUN_N_SLASH_1, 0f);
				this._seeking_near = true;
			}
			else
			{
				this._GoToState(WendigoLogic.WENDIGO_STATE.ATK_CAMP_2, 0f);
			}
		}
		return false;
	}

	/// <summary>
	/// Releases the looping audio and nulls the field, so a second call skips the release, then
	/// returns the object to the pool.
	/// </summary>
	private void _Exit()
	{
		if (this._my_looping_audio != null)
		{
			this._my_looping_audio.Release();
			this._my_looping_audio = null;
		}
		ObjectPoolExtensions.Recycle(base.gameObject);
	}

	/// <summary>
	/// Handles named events. "pace_jump" gives a forward jump (5 sideways, 13 up), "omni1" throws
	/// the body away from its facing and sets _state_count to 1 to start the fade in
	/// _STATE_GoInvisible, "slash1" and "slash2" fire a hitbox for 0.1 seconds, and "fight!" enters
	/// AGGRO_IDLE. Unknown names throw.
	/// </summary>
	public void InformStringEvent(string message)
	{
		if (message == "play_idle")
		{
			this._anim.SetInteger(GL.anim, 0);
			return;
		}
		if (message == "pace_jump")
		{
			PT2.juicer.J_ScaleSineWobble(this._sprite.transform, 0.35f, 0.125f, 1, LeanTweenType.linear, null, 0f);
			this._my_looping_audio.PlayOneShot(1.2f);
			this._velocity = new Vector3((this._transform.localScale.x > 0f) ? 5f : -5f, 13f, 0f);
			return;
		}
		if (message == "omni1")
		{
			PT2.sound_g.PlayUncommonSfx("p1_kobold_warp1", this._transform.position, 1f, 0.4f, 1.4f, 0f);
			PT2.juicer.J_ScaleSineWobble(this._sprite.transform, 0.35f, 0.125f, 1, LeanTweenType.linear, null, 0f);
			this._SmokeParticles(false, true);
			this._my_looping_audio.PlayOneShot(1.2f);
			this._velocity = new Vector3((this._transform.localScale.x > 0f) ? -10f : 10f, 13f, 0f);
			this._state_count = 1;
			return;
		}
		if (message == "face_player")
		{
			this._SetFacing(true, false);
			return;
		}
		if (message == "slash1")
		{
			PT2.sound_g.PlayUncommonSfx("p1_fat_swing", this._transform.position, 1f, 0.4f, 1.3f, 0f);
			PT2.sound_g.PlayUncommonSfx("ninja_unsheathe", this._transform.position, 1f, 0.3f, 1.5f, 0f);
			// The knockback angle is mirrored about the vertical by facing, 80 degrees when facing
			// right and 100 when facing left, and written into the attack stats before the hitbox
			// fires.
			this._hitbox.attack_stats.knock_back_angle = ((this._transform.localScale.x > 0f) ? 80f : 100f);
			this._SmokeParticles(true, false);
			this._hitbox.Activate(0.1f, 0f);
			// If the hitbox centre sits inside ground, the swing also plays a wall-strike sound
			// and orange sparks.
			if (Physics2D.OverlapPoint(this._hitbox.transform.position, GL.mask_GROUND))
			{
				PT2.sound_g.PlayUncommonSfx("wendigo_slash_wall", this._transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0f);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, this._hitbox.transform.position, 1, Vector2.zero, DIRECTION.UP, GL.orange_color, false);
				return;
			}
		}
		else if (message == "slash2")
		{
			PT2.sound_g.PlayUncommonSfx("p1_fat_swing", this._transform.position, 1f, 0.4f, 1.1f, 0f);
			PT2.sound_g.PlayUncommonSfx("ninja_unsheathe", this._transform.position, 1f, 0.3f, 1.4f, 0f);
			// Flatter mirrored angles for the second slash: 30 degrees facing right, 150 facing
			// left.
			this._hitbox2.attack_stats.knock_back_angle = ((this._transform.localScale.x > 0f) ? 30f : 150f);
			this._hitbox2.Activate(0.1f, 0f);
			this._SmokeParticles(true, false);
			if (Physics2D.OverlapPoint(this._hitbox2.transform.position, GL.mask_GROUND))
			{
				PT2.sound_g.PlayUncommonSfx("wendigo_slash_wall", this._transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0f);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, this._hitbox2.transform.position, 1, Vector2.zero, DIRECTION.UP, GL.orange_color, false);
				return;
			}
		}
		else
		{
			if (message == "shake_b4_slash")
			{
				PT2.juicer.J_ShakeZero(this._sprite.transform, 0.25f, 0.0625f, LeanTweenType.linear, null);
				return;
			}
			if (!(message == "fight!"))
			{
				throw new Exception("Unrecognized animation event requested for SpearKnight. Culprit: " + message);
			}
			this._GoToState(WendigoLogic.WENDIGO_STATE.AGGRO_IDLE, 0f);
		}
	}

	/// <summary>
	/// Ids 0 and 1 play a randomly pitched step, and 1 also puffs a cloud at the feet. Ids 911 and
	/// 912 alert a living, calm wendigo.
	/// </summary>
	public void InformEvent(int event_id)
	{
		if (event_id == 0)
		{
			this._my_looping_audio.PlayOneShot(GL.M_RandomPitch(1f, 0.1f));
		}
		else if (event_id == 1)
		{
			this._my_looping_audio.PlayOneShot(GL.M_RandomPitch(1f, 0.1f));
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(this._transform.position.x, this._transform.position.y - 1.25f, 0f), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color, false);
		}
		if ((event_id == 911 || event_id == 912) && this.hp > 0 && !this._aggroed)
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.ALERTED, 0f);
		}
	}

	/// <summary>
	/// Sends the bouncer 4 units/s away from the wendigo's centre and 7 up, and alerts the wendigo
	/// if it is calm.
	/// </summary>
	public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
	{
		PT2.sound_g.PlayGlobalCommonSfx(148, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0);
		velocity.x = ((bouncer_transform.position.x > this._transform.position.x) ? 4f : -4f);
		velocity.y = 7f;
		if (!this._aggroed)
		{
			this._GoToState(WendigoLogic.WENDIGO_STATE.ALERTED, 0f);
		}
		return GALE_JUMP_RXN.BOUNCE_FREE_LIMITED;
	}

	/// <summary>
	/// Entering an AIZone whose message is "off_map" returns the object to the pool.
	/// </summary>
	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.layer == GL.num_layer_AIZone)
		{
			string message = other.GetComponent<AIZone>().message;
			if (message == "off_map")
			{
				ObjectPoolExtensions.Recycle(base.gameObject);
			}
		}
	}

	/// <summary>
	/// The timer advances before the state method runs, so states see this tick's time. Gravity is
	/// clamped at the terminal speed: from rest it reaches -15 after about 0.39 seconds. Knockback
	/// momentum rides on top of the state's horizontal speed and shrinks by 10% per tick; a push of
	/// 8 drops below 0.01 and is zeroed after 64 ticks. Touching floor or ceiling zeroes vertical
	/// speed after each move.
	/// </summary>
	private void FixedUpdate()
	{
		this._wait_time += Time.deltaTime;
		if (this.StateFn != null)
		{
			this.StateFn();
		}
		this._velocity.y = this._velocity.y + this._gravity * Time.deltaTime;
		if (this._velocity.y < this._terminal_vy)
		{
			this._velocity.y = this._terminal_vy;
		}
		if (this._momentum_x != 0f)
		{
			this._mover2.Move(new Vector3(Time.deltaTime * (this._velocity.x + this._momentum_x), Time.deltaTime * this._velocity.y, 0f));
			this._momentum_x *= 0.9f;
			if (Mathf.Abs(this._momentum_x) < 0.01f)
			{
				this._momentum_x = 0f;
			}
		}
		else
		{
			this._mover2.Move(this._velocity * Time.deltaTime);
		}
		if (this._mover2.collision_info.above || this._mover2.collision_info.below)
		{
			this._velocity.y = 0f;
		}
	}

	/// <summary>
	/// Facing is encoded in the sign of localScale.x; both scales enlarge the body by 1.15.
	/// </summary>
	private static Vector3 left_scale = new Vector3(-1.15f, 1.15f, 1f);

	private static Vector3 right_scale = new Vector3(1.15f, 1.15f, 1f);

	private Hitbox _hitbox;

	private Hitbox _hitbox2;

	private Hurtbox _hurtbox;

	/// <summary>
	/// State method called each FixedUpdate; only _GoToState assigns it.
	/// </summary>
	private Action StateFn;

	private Mover2 _mover2;

	private Animator _anim;

	private SpriteRenderer _sprite;

	private Transform _transform;

	private LoopingAudioLogic _my_looping_audio;

	/// <summary>
	/// Velocity in units per second set by the states; FixedUpdate adds gravity and scales it by
	/// the tick length.
	/// </summary>
	private Vector3 _velocity;

	/// <summary>
	/// Horizontal knockback from surviving hits, added on top of _velocity.x and decaying to 0.
	/// </summary>
	private float _momentum_x;

	/// <summary>
	/// Remaining points, 13 per life; only hits of 7 or more damage lower it.
	/// </summary>
	private int hp;

	/// <summary>
	/// Seconds since the last transition. States set it negative to delay a check: -0.5 against a
	/// 0.5 threshold gives a one-second wait.
	/// </summary>
	private float _wait_time;

	/// <summary>
	/// Per-state counters cleared on each transition, used as tick counters, sub-step numbers or a
	/// camp spot index depending on the state.
	/// </summary>
	private int _state_count;

	private int _misc_count;

	/// <summary>
	/// True from ALERTED until a calm state (IDLE, SENTRY or SENTRY_ALT) is entered.
	/// </summary>
	private bool _aggroed;

	/// <summary>
	/// Attack choices since the last vanish or landed hit; each adds 5 to the vanish weight.
	/// </summary>
	private int _num_consec_atks;

	private bool _turn_around;

	/// <summary>
	/// Comma-separated camp positions; null removes the camping attack from the choices.
	/// </summary>
	private string _tmx_locations;

	private string _object_code;

	private string _defeated_GIS;

	private string _alerted_GIS;

	private float _gravity;

	private float _terminal_vy;

	private bool _can_lose_aggro;

	private bool _is_slower_var;

	/// <summary>
	/// Last invisible attack, whose weight is halved in the next choice; Initialize_Wendigo does
	/// not reset it.
	/// </summary>
	private WendigoLogic.WENDIGO_STATE _prev_invis_atk;

	/// <summary>
	/// Picks the near or far warp distance in _STATE_SeekOpening and turns on the particle trail in
	/// _STATE_RunNSlash1.
	/// </summary>
	private bool _seeking_near;

	/// <summary>
	/// Results of the latest _ScanAttackDirections call.
	/// </summary>
	private bool _left_side_free;

	private bool _right_side_free;

	/// <summary>
	/// Transition targets for _GoToState; several share one state method, such as both warp-ins
	/// using _STATE_SeekOpening.
	/// </summary>
	private enum WENDIGO_STATE
	{
		IDLE,
		SENTRY,
		SENTRY_ALT,
		PACE_FORWARD,
		JUMP_FORWARD,
		JUMP_LAND_IDLE,
		ALERTED,
		AGGRO_IDLE,
		AGGRO_IDLE_INVISIBLE,
		GO_INVISIBLE,
		ANGRY_WAIT,
		ATK_CAMP_1,
		ATK_CAMP_2,
		ATK_NEAR_WARP_IN,
		ATK_NEAR_WARP_SLASH,
		ATK_FAR_WARP_IN,
		ATK_FAR_WARP_SLASH,
		ATK_RUN_N_SLASH_1,
		ATK_RUN_N_SLASH_2,
		DEFEATED,
		SUCCESSFUL_ATTACK
	}

	/// <summary>
	/// Terrain verdict from _ScanEnvironment for the column just ahead.
	/// </summary>
	private enum RECOMMENDED_COA
	{
		MOVE_FORWARD,
		TURN_BACK_WALL,
		TURN_BACK_CHASM,
		JUMP
	}
}
