/*
 * Runs a panel hazard as a timed state machine: FixedUpdate adds elapsed time to _wait_time and
 * calls whichever state method StateFn holds, and _GoToState swaps that method, zeroes the timers
 * and sets the animator and sprite. Shock fades the panel in, then fires a tall hit area once
 * before going idle. FloorAndCielingDenial fades in over 2.25 s, then alternates thin hit strips
 * above and below the panel until its duration runs out. Reset or one of these public calls must
 * run before anything updates, since StateFn starts null.
 */
using UnityEngine;

public class ShockPanelLogic : MonoBehaviour
{
	/// <summary>
	/// Current per-step state method; null until the first state change, so FixedUpdate does
	/// nothing before then.
	/// </summary>
	System.Action StateFn;
	Animator _anim;
	SpriteRenderer _sprite;
	float _wait_time;
	int _state_phase;
	float _floor_denial_duration;

	/// <summary>
	/// Set on entering BUILD_TO_SHOCK and cleared after one hit, so each shock damages at most
	/// once.
	/// </summary>
	bool _license_to_hurt;
	public int my_index;

	void Awake()
	{
		_anim = GetComponentInChildren<Animator>();
		// The SpriteRenderer is looked up on the Animator's own object, not on this root.
		_sprite = _anim.GetComponent<SpriteRenderer>();
	}

	public void Reset()
	{
		// Puts back the position and scale that the shake and wobble calls change.
		_sprite.transform.localPosition = Vector3.zero;
		_sprite.transform.localScale = Vector3.one;

		_GoToState(STATE.IDLE);
	}

	public void Shock(float time_til_shock, bool use_sfx)
	{
		// Plays the charge sound 1.3 s before the shock, e.g. at 1.7 s for time_til_shock = 3;
		// shorter delays get no warning.
		if(time_til_shock > 1.3f)
			LeanTween.SafeDelayedCall(time_til_shock-1.3f, _ShockWarnSfx);

		_GoToState(STATE.BUILD_TO_SHOCK);
		// Must follow _GoToState, which zeroes _wait_time; the state then counts up from
		// -time_til_shock and shocks at 0.
		_wait_time = -time_til_shock;
	}

	public void FloorAndCielingDenial(float denial_duration)
	{
		_floor_denial_duration = denial_duration;
		_GoToState(STATE.BUILD_TO_FLOOR_DENIAL);
	}

	void _ShockWarnSfx()
	{
		PT2.sound_g.PlayUncommonSfx("shock_panel_charge", transform.position, 1.0f, 0f, GL.M_RandomPitch(1.0f, 0.1f), 0f);
	}

	enum STATE
	{
		IDLE, BUILD_TO_SHOCK, SHOCKING, BUILD_TO_FLOOR_DENIAL, FLOOR_DENIAL
	}

	void _GoToState(STATE new_state)
	{
		_wait_time = 0.0f;
		_state_phase = 0;

		switch(new_state)
		{
			case STATE.IDLE:
				_sprite.color = Color.clear;
				_anim.SetInteger(GL.anim, 0);
				StateFn = _STATE_Idle;
				break;
			case STATE.BUILD_TO_SHOCK:
				_license_to_hurt = true;
				_anim.SetInteger(GL.anim, 1);
				StateFn = _STATE_BuildToShock;
				break;
			case STATE.SHOCKING:
				_sprite.color = Color.white;
				_anim.SetInteger(GL.anim, 2);
				PT2.sound_g.PlayUncommonSfx("shock_panel_jolt", transform.position, 1.0f, 0.3f, GL.M_RandomPitch(1.0f, 0.1f), 0f);

				PT2.juicer.J_ShakeZero(_sprite.transform, 1.0f, 0.0625f, LeanTweenType.linear);
				PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.25f, 0.05f, 2, tween_type: LeanTweenType.linear);
				StateFn = _STATE_Shocking;
				break;
			case STATE.BUILD_TO_FLOOR_DENIAL:
				_sprite.color = Color.white;
				_anim.SetInteger(GL.anim, 4);
				StateFn = _STATE_BuildToFloorDenial;
				break;
			case STATE.FLOOR_DENIAL:
				_sprite.color = Color.white;
				_anim.SetInteger(GL.anim, 3);

				PT2.juicer.J_ShakeZero(_sprite.transform, 1.0f, 0.03125f, LeanTweenType.linear);
				PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.25f, 0.05f, 2, tween_type: LeanTweenType.linear);
				StateFn = _STATE_FloorDenial;
				break;
		}
	}

	void _ShockGale()
	{
		if(_license_to_hurt == false)
			return;

		// Checks a box 2.8 wide and 12 tall, centred on the panel.
		Vector2 tl = new Vector2(transform.position.x-1.4f, transform.position.y+6.0f);
		Vector2 br = new Vector2(transform.position.x+1.4f, transform.position.y-6.0f);

		if(Physics2D.OverlapArea(tl, br, GL.mask_PLAYER))
		{
			PT2.item_gen.BorrowHitbox(0.1f, true, PT2.gale_script.GetTransform().position, Vector2.one, DB.AT_map["p1_comp_shock_panel"], null, Hitbox.TEAM_ORIENTATION.ENEMY);
			PT2.juicer.J_SparkLight(Color.cyan, PT2.gale_script.GetTransform().position, 0.4f, 6, 5.0f, 9.0f, -2.0f);
			_license_to_hurt = false;
		}
	}

	void _FloorDenyGale()
	{
		// Each call flips between strips: the first call after entering the state makes the phase
		// 1 (odd), so the lower strip is tested first.
		_state_phase++;
		Vector2 tl, br;

		if(_state_phase % 2 == 0)
		{
			tl = new Vector2(transform.position.x-1.4f, transform.position.y+5.0f);
			br = new Vector2(transform.position.x+1.4f, transform.position.y+4.5f);
		} else
		{
			tl = new Vector2(transform.position.x-1.4f, transform.position.y-4.5f);
			br = new Vector2(transform.position.x+1.4f, transform.position.y-5.0f);
		}

		if(Physics2D.OverlapArea(tl, br, GL.mask_PLAYER))
		{
			Hitbox.AttackStat ats = DB.AT_map["p1_comp_floor_denial"];
				// Upper strip knocks at 270 degrees, lower strip at 90.
				ats.knock_back_angle = (_state_phase % 2 == 0) ? 270.0f : 90.0f;
			PT2.item_gen.BorrowHitbox(0.1f, true, PT2.gale_script.GetTransform().position, Vector2.one, ats, null, Hitbox.TEAM_ORIENTATION.ENEMY);
			
			if(PT2.director.name_transform_map.ContainsKey("great_mother"))
			{
				Transform t = PT2.director.name_transform_map["great_mother"];
				IMessageInterface iface = (IMessageInterface)t.GetComponent(typeof(IMessageInterface));
					// The message carries this panel's my_index after a comma, e.g.
					// "floor_denied,3".
					iface.InformStringEvent("floor_denied,"+my_index);
			}
		}
	}

	void _STATE_Idle()
	{
		
	}

	void _STATE_BuildToShock()
	{
		// Fades in over the last 1.5 s, e.g. _wait_time -0.75 gives ratio 0.5; earlier the sprite
		// stays clear.
		if(_wait_time > -1.5f)
		{
			float ratio = (1.5f+_wait_time) / 1.5f;
			_sprite.color = Color.Lerp(Color.clear, Color.white, ratio);
		} else
			_sprite.color = Color.clear;

		if(_wait_time >= 0.0f)
		{
			_GoToState(STATE.SHOCKING);
		}
			
	}

	void _STATE_Shocking()
	{
		_ShockGale();

		// _state_phase makes each particle batch fire only once, at 0.925 s and 0.985 s, before
		// the state ends after 1 s.
		if(_state_phase == 0 && _wait_time > 0.925f)
		{
			_state_phase = 1;
			for(int i=0; i < 8; i++)
			{
				// Row i covers a 1.25 high slice, so eight rows span from 5 below to 5 above the
				// panel (i = 7 gives +3.75 to +5).
				Vector3 loc = new Vector3(transform.position.x-1.0f+2*Random.value, transform.position.y-5.0f+1.25f*Random.value+i*1.25f, 0.0f);

				if(Random.value < 0.7f)
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, loc, 2, GL.M_GetRandomVec2(1.0f), DIRECTION.NONE, GL.cyan_color);
			}
		}
		if(_state_phase == 1 && _wait_time >0.985f)
		{
			_state_phase = 2;
			for(int i=0; i < 8; i++)
			{
				if(Random.value < 0.3f)
				{
					Vector3 loc = new Vector3(transform.position.x-1.0f+2*Random.value, transform.position.y-5.0f+1.25f*Random.value+i*1.25f, 0.0f);
					PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(loc, 0.5f*Vector2.one), Color.white, 1.0f, Random.value*360.0f, duration: 0.2f, alpha_disappear_thres: 0.1f);
				}
			}
		}

		if(_wait_time > 1.0f)
		{
			_GoToState(STATE.IDLE);
		}
	}

	void _STATE_BuildToFloorDenial()
	{
		// Ratio passes 1 after 2.25 s; Color.Lerp clamps it, so the colour stays white.
		float ratio = _wait_time / 2.25f;
		_sprite.color = Color.Lerp(Color.clear, Color.white, ratio);
		
		if(_wait_time > 2.25f)
		{
			_GoToState(STATE.FLOOR_DENIAL);
		}
	}

	void _STATE_FloorDenial()
	{
		_FloorDenyGale();

		if(_wait_time > 1.0f)
		{
			PT2.juicer.J_ShakeZero(_sprite.transform, 1.0f, 0.03125f, LeanTweenType.linear);
			// Restarts the one-second shake cycle; _state_phase is left alone so the strips keep
			// alternating.
			_wait_time = 0.0f;
		}

		// The duration is counted down separately from _wait_time, which keeps being reset above.
		_floor_denial_duration -= Time.deltaTime;
		if(_floor_denial_duration <= 0.0f)
		{
			_GoToState(STATE.IDLE);
		}
	}

	public void CreateShockFx(bool hit_player_fx=true)
	{
		// The hit version spreads orange particles along the same ten-unit column and draws
		// lightning through it; the other shows three white bursts near the bottom.
		if(hit_player_fx)
		{
			for(int i=0; i < 8; i++)
			{
				Vector3 loc = new Vector3(transform.position.x-1.0f+2*Random.value, transform.position.y-5.0f+1.25f*Random.value+i*1.25f, 0.0f);

				if(Random.value < 0.7f)
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, loc, 2, GL.M_GetRandomVec2(1.0f, false), DIRECTION.NONE, "ffa700");
			}

			PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.LIGHTNING, new Vector3(transform.position.x, transform.position.y-5.0f, 0.0f), new Vector3(transform.position.x, transform.position.y+5.0f, 0.0f));	
			PT2.sound_g.PlayCommonSfx(23, Vector3.zero, 1.0f, 0f, GL.M_RandomPitch(1.0f, 0.1f), 0f);
		} else
		{
			for(int i=0; i < 3; i++)
			{
				Vector3 loc = new Vector3(transform.position.x-1f+2*Random.value, transform.position.y-5.0f+1.25f*Random.value, 0.0f);
				PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(loc, 0.5f*Vector2.one), Color.white, 1.0f, Random.value*360.0f, duration: 0.2f, alpha_disappear_thres: 0.1f);
			}
		}
	}

	void FixedUpdate()
	{
		// In FixedUpdate, Unity's Time.deltaTime gives the fixed step length, so all state timings
		// here are in seconds.
		_wait_time += Time.deltaTime;

		if(StateFn != null)
			StateFn();
	}

}
