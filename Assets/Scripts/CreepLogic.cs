/*
 * Drives a pooled ground or web hazard whose behaviour is chosen by SetCreep. SetCreep sets the
 * animation, hitbox, hurtbox and starting timer for the type, then installs a per-type state
 * method that FixedUpdate calls each physics step. The shared _wait_time and _misc_counter fields
 * mean different things per state: fade timing and particle cadence for puddles, and stage timing
 * and one-shot effect flags for webs. Hits taken through ReceiveAttackResult and hits dealt
 * through InformAttackResult can end the creep early through _Exit.
 */
using UnityEngine;

public class CreepLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox
{
	public enum CREEP_TYPE
	{
		P1_POISON_OOZE = 0,
		P1_LAVA_PUDDLE = 1,
		P1_QUEEN_WEB = 2,
		P1_QUEEN_WEB_2 = 3
	}
	private CREEP_TYPE _type;
	private Hitbox _hitbox;
	private Hurtbox _hurtbox;
	private System.Action StateFn;
	private Animator _anim;
	private SpriteRenderer _sprite;
	private Transform _transform;
	private float _wait_time;
	private int _misc_counter;

	#region Unity Callback Functions
	void Awake()
	{
		tag = GL.tag_enemy_ghost;
		_transform = transform;
		_anim = GetComponentInChildren<Animator>();
		// The SpriteRenderer is read from the Animator's own child object, not from the root, so
		// fades and wobbles affect the animated sprite.
		_sprite = _anim.GetComponent<SpriteRenderer>();
		_hurtbox = GetComponentInChildren<Hurtbox>();
		_hitbox = GetComponentInChildren<Hitbox>();
	}
	#endregion

	#region MonoBehaviour Functions
	/// <summary>
	/// Call after the object is taken from the pool; it resets the timer and colour, but the poison
	/// ooze branch keeps whatever _misc_counter held before.
	/// </summary>
	public void SetCreep(CREEP_TYPE creep_type, Vector2 velocity)
	{
		_type = creep_type;
		_wait_time = 0;
		_sprite.color = Color.white;
		switch(_type)
		{
		case CREEP_TYPE.P1_POISON_OOZE:
			_anim.SetInteger(GL.anim, 0);

			_hitbox.SetColliderSize(true, 1f, 0.075f, new Vector2(0, 0.05f));
			_hitbox.attack_stats = DB.AT_map["p1_acid_floor"];
			_hitbox.Activate(4f);
			_hitbox.DoNotHarmLayer(GL.num_layer_LIFTABLE);

			_hurtbox.Activate(false);

			// Moves and rotates onto nearby ground in the direction of velocity, or recycles the
			// creep at once if no ground lies within 1 unit.
			_AttachToSurface(velocity, GL.mask_GROUND, 1f);
			StateFn = _STATE_PoisonOoze;
			break;
		case CREEP_TYPE.P1_LAVA_PUDDLE:
			_anim.SetInteger(GL.anim, 1);

			_hitbox.SetColliderSize(true, 1.85f, 0.075f, new Vector2(0, 0.05f));
			_hitbox.attack_stats = DB.AT_map["p1_lava_puddle"];
			_hitbox.Activate(16f);
			_hitbox.DoNotHarmLayer(GL.num_layer_LIFTABLE);

			_hurtbox.Activate(true);
			_hurtbox.SetColliderSize(new Vector2(1.85f, 0.075f), new Vector2(0, 0.05f));
			_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.NONE;

			_AttachToSurface(velocity, GL.mask_GROUND, 1.5f);
			StateFn = _STATE_LavaPuddle;
			break;
		case CREEP_TYPE.P1_QUEEN_WEB:
		case CREEP_TYPE.P1_QUEEN_WEB_2:
			_anim.SetInteger(GL.anim, 2);
			PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.4f, 0.25f, 2, LeanTweenType.linear);

			_hitbox.SetColliderSize(true, 0.875f, 0.875f, Vector2.zero);
			_hitbox.attack_stats = DB.AT_map["p1_bug_queen_web"];
			if(_type == CREEP_TYPE.P1_QUEEN_WEB_2)
				_hitbox.Activate(60f);
			else
			{
				// Starting the plain web at 30 means _STATE_QueenWeb reaches its 59.5 threshold
				// after 29.5 seconds, while WEB_2 starts at 0 and waits the full 59.5.
				_wait_time = 30f;
				_hitbox.Activate(30f);
			}

			_hurtbox.Activate(true);
			_hurtbox.SetColliderSize(new Vector2(0.875f, 0.875f), Vector2.zero);
			_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.DIRT;

			// A value of 2 arms the burst effect; dropping to 1 marks it as played, and 0 marks
			// the constrict effect as played.
			_misc_counter = 2;
			StateFn = _STATE_QueenWeb;
			break;
		}
	}

	/// <summary>
	/// Looks for ground with up to two axis rays of length sticky_reach. sticky_reach + 1 marks an
	/// axis with no hit, and the closer hit axis wins. For example, with velocity (0,-3) and reach
	/// 1, a downward hit at 0.4 gives heights 0.4 and widths 2, so the creep drops 0.4. A zero
	/// direction casts no rays and exits.
	/// </summary>
	private void _AttachToSurface(Vector2 direction, int rxn_mask, float sticky_reach = 2f)
	{
		RaycastHit2D check_ground;
		float half_widths = sticky_reach + 1;
		float half_heights = sticky_reach + 1;
		float angle = 0;
		bool minus_angle = false;

		if(direction.y != 0)
		{
			check_ground = Physics2D.Raycast(_transform.position, (direction.y > 0) ? Vector2.up : -Vector2.up, sticky_reach , rxn_mask);
			if(check_ground)
			{
				// Vector2.Angle is unsigned, so the sign is restored from the normal's x: a normal
				// leaning right gives a negative z rotation.
				angle = Vector2.Angle(check_ground.normal, Vector2.up);
				minus_angle = (check_ground.normal.x > 0);
				half_heights = check_ground.distance;
			}
		}
		if(direction.x != 0)
		{
			check_ground = Physics2D.Raycast(_transform.position, (direction.x > 0) ? Vector2.right : -Vector2.right, sticky_reach , rxn_mask);
			if(check_ground)
			{
				half_widths = check_ground.distance;
				// A sideways hit overrides the vertical normal only when it is closer than the
				// floor or ceiling hit.
				if(half_widths < half_heights)
				{
					angle = Vector2.Angle(check_ground.normal, Vector2.up);
					minus_angle = (check_ground.normal.x > 0);
				}
			}
		}

		if(half_widths < sticky_reach || half_heights < sticky_reach)
		{
			if(half_widths < half_heights)
			{
				if(direction.x < 0)
				{
					_transform.eulerAngles = new Vector3(0f, 0f, minus_angle ? -angle : angle);
					_transform.position = new Vector3(_transform.position.x - half_widths, _transform.position.y, _transform.position.z);
				}
				else 
				{
					_transform.eulerAngles = new Vector3(0f, 0f, minus_angle ? -angle : angle);
					_transform.position = new Vector3(_transform.position.x + half_widths, _transform.position.y, _transform.position.z);
				}
			}
			else 
			{
				if(direction.y < 0)
				{
					_transform.eulerAngles = new Vector3(0f, 0f, minus_angle ? -angle : angle);
					_transform.position = new Vector3(_transform.position.x, _transform.position.y - half_heights, _transform.position.z);
				}
				else 
				{
					_transform.eulerAngles = new Vector3(0f, 0f, minus_angle ? -angle : angle);
					_transform.position = new Vector3(_transform.position.x, _transform.position.y + half_heights, _transform.position.z);
				}
			}
		}
		else 
		{
			_Exit();
		}
	}
	#endregion

	#region CREEP TYPES LOGIC
	private void _STATE_PoisonOoze()
	{
		_misc_counter++;
		// The counter reaches 11 before it resets to 0, so a cloud spawns every 11th physics step.
		if(_misc_counter > 10)
		{
			_misc_counter = 0;
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y + 0.6f, 0), -1, 0.5f * Vector2.one, DIRECTION.UP, "82ca9c");
		}

		if(_wait_time > 3f)
		{
			// This fades from alpha 1 at 3 seconds to 0.5 at 3.75, and exits once alpha falls
			// below 0.01, at about 4.49 seconds.
			float new_alpha = (4.5f - _wait_time) / 1.5f;
			_sprite.color = new Color(1f, 1f, 1f, new_alpha);
			if(new_alpha < 0.01f)
				_Exit();
		}
	}

	private void _STATE_LavaPuddle()
	{
		_misc_counter++;
		if(_misc_counter > 7)
		{
			_misc_counter = 0;
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y + 0.2f, 0), 7, 0.7f * Vector2.one, DIRECTION.UP, "ed1c24");
		}
		if(_wait_time > 15f)
		{
			// This uses the same 1.5-second fade as the ooze, shifted to start at 15 seconds.
			float new_alpha = (16.5f - _wait_time) / 1.5f;
			_sprite.color = new Color(1f, 1f, 1f, new_alpha);
			if(new_alpha < 0.01f)
				_Exit();
		}
	}
	
	private void _STATE_QueenWeb()
	{
		if(_wait_time > 59.5f)
		{
			PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.48f, 0.25f, 2, LeanTweenType.linear);
			// Resetting the timer lets _STATE_QueenWeb2 time its half-second wobble from zero
			// before the web bursts.
			_wait_time = 0f;
			StateFn = _STATE_QueenWeb2;
		}
	}
	
	private void _STATE_QueenWeb2()
	{
		if(_wait_time > 0.5f)
		{
			_QueenWebFx1();
			_Exit();
		}
	}

	private void _QueenWebFx1()
	{
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP, GL.white_color);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, Vector2.zero, DIRECTION.UP, "8a8550");
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.DANDY_PUFF, transform.position, 3, Vector2.zero, DIRECTION.NONE, "d7a46a");
		PT2.sound_g.PlayUncommonSfx("tumbleweed_hit", _transform.position, 1f, 0.6f, GL.M_RandomPitch());
	}
	#endregion

	#region IOwnHurtbox Functions
	/// <summary>
	/// Returns true when the hit is consumed. Lava puddles react only to attacks carrying the BOMB
	/// effect, and webs are removed by any hit.
	/// </summary>
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		if(_type == CREEP_TYPE.P1_LAVA_PUDDLE)
		{
			if(attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
			{
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 4, 0.9f * Vector2.one, DIRECTION.UP);
				_Exit();
				return true;
			}
		}
		else if(_type == CREEP_TYPE.P1_QUEEN_WEB || _type == CREEP_TYPE.P1_QUEEN_WEB_2)
		{
			// This guard keeps the burst from playing again if both attack callbacks fire for the
			// same web.
			if(_misc_counter > 1)
			{
				_misc_counter = 1;
				_QueenWebFx1();
			}
			_Exit();
			return true;
		}
		return false;
	}
	#endregion

	#region IOwnHitbox Functions
	public void InformAttackResult(Hurtbox.AttackResult attack_result)
	{
		if(_type == CREEP_TYPE.P1_QUEEN_WEB || _type == CREEP_TYPE.P1_QUEEN_WEB_2)
		{
			// Ground contacts are ignored, so a web resting on terrain is not removed by touching
			// it.
			if(attack_result.collided_layer_mask == GL.mask_GROUND)
				return;
			_Exit();
			// The burst plays first, then execution falls through with the counter at 1, so the
			// constrict effect can still follow.
			if(_misc_counter > 1)
			{
				_misc_counter = 1;
				_QueenWebFx1();
			}
			if(_misc_counter > 0)
			{
				// The constrict sound and graphic play only when the web struck the hurtbox
				// returned by GetGaleObject, and at most once, since the counter is then set to 0.
				if(attack_result.collided_layer_mask != GL.mask_HURTBOX)
					return;
				if(attack_result.damaged_party != PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.HURTBOX_GAME_OBJ).GetComponent<Hurtbox>())
					return;
				_misc_counter = 0;
				PT2.sound_g.PlayUncommonSfx("rope_constrict", _transform.position, 1f, 0f, GL.M_RandomPitch());
				var fx = PT2.p_g.NEWTYPE_GraphicBurst(false, 41, _transform.position, Color.white, 1f, 360 * Random.value, 0.125f, 0.125f);
				PT2.juicer.J_ScaleSineWobble(fx._transform, 0.125f, 1f, 2);
			}
		}
	}
	#endregion

	private void _Exit()
	{
		_hitbox.Deactivate();
		gameObject.Recycle();
	}

	#region Unity Update Functions
	void FixedUpdate()
	{
		// In FixedUpdate, Time.deltaTime returns the fixed step. The timer is advanced before the
		// state runs, so every threshold check sees the current step's time.
		_wait_time += Time.deltaTime;
		if(StateFn != null)
			StateFn();
	}
	#endregion
}
