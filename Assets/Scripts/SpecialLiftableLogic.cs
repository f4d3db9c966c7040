/*
 * Runs the special behaviours of a liftable object: a timed bomb, a water bucket, two DANDY
 * variants and a spark-striking flint. SetBehavior picks the type, sets up the sprite, animator,
 * tag and audio, and installs a state delegate. FixedUpdate then advances the counters every
 * physics step and calls that delegate. Other scripts report grab, throw, collision, damage, water
 * and air-carry events through the public methods. _int_01 and _is_remote_bomb mean different
 * things per type. Awake must run before SetBehavior, because SetBehavior uses the cached sprite
 * and Animator.
 */
using UnityEngine;
using System;

[DisallowMultipleComponent]
public class SpecialLiftableLogic : MonoBehaviour
{
	SpriteRenderer _sprite;
	Animator       _anim;
	CircleCollider2D _cc;
	Rigidbody2D    _rb;
	Transform      _transform, _sprite_transform;
	Action         StateFn;
	
	LoopingAudioLogic _my_looping_audio;
	BoxLogic _bl;
	
	
	public SPECIAL_BEHAVIOR type;
	bool _fixed_angle_on_grab;
	/// <summary>
	/// Counts physics steps since SetBehavior. The bomb's fuse timeline reads it, and writing it
	/// from outside moves the fuse forward or, with int.MinValue, holds it back.
	/// </summary>
	public int _wait_frames;
	float _wait_time;
	/// <summary>
	/// Holds the water collected for WALNUT, and the remaining count for the DANDY types, which
	/// damage and air carrying wear down.
	/// </summary>
	int _int_01;
	/// <summary>
	/// For the bomb it selects the bigger explosion; for WALNUT it marks a full bucket and blocks
	/// more water.
	/// </summary>
	bool _is_remote_bomb;
	
	public enum SPECIAL_BEHAVIOR
	{
		NONE = 0,
		WALNUT,
		DANDY_ATTACHED,
		DANDY_FREE,
		P1_GALE_BOMB,
		P1_FLINT
	}
	
	public enum SPECIAL_LIFTABLE_MSG
	{
		NONE = 0,
		TRIGGER_EXPLOSION
	}
	
	
	void Awake ()
	{
		_transform = transform;
		_sprite = GetComponentInChildren<SpriteRenderer>();
		_anim = _sprite.GetComponent<Animator>();
    	_sprite_transform = _sprite.GetComponent<Transform>();
		_cc = GetComponent<CircleCollider2D>();
		_bl = GetComponent<BoxLogic>();
	}
	
	/// <summary>
	/// Resets both counters first, so a reused object starts its fuse or timers from zero.
	/// </summary>
	public void SetBehavior (SPECIAL_BEHAVIOR behavior)
	{
		_wait_time = 0.0f;
		_wait_frames = 0;
		
		_anim.speed = 1.0f;
		type = behavior;
		switch (behavior)
		{
			case SPECIAL_BEHAVIOR.NONE :
			case SPECIAL_BEHAVIOR.P1_FLINT :
				// NONE and P1_FLINT return before the enable at the end, so FixedUpdate never runs
				// for them; their public methods can still be called directly.
				_anim.enabled = false;
				this.enabled = false;
				return;
			
			case SPECIAL_BEHAVIOR.P1_GALE_BOMB :
				_anim.enabled = true;
				_anim.SetInteger( GL.anim, 0 );
				_sprite.material = PT2.light_eng.adaptive_light_group;
				_my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
				_my_looping_audio.Follow( _transform );
				_my_looping_audio.SetUp( true, 25, null, false, 1.0f, 0.95f, 1.0f, 40.0f, true );
				_my_looping_audio.Play();
				
				_is_remote_bomb = false;
				
				StateFn = _STATE_P1GaleBomb;
				break;
			
			case SPECIAL_BEHAVIOR.WALNUT :
				_anim.enabled = false;
				_sprite.sprite = PT2.sprite_lib.liftable_sprites[ 8 ];
				gameObject.tag = GL.tag_special_bucket;
				_fixed_angle_on_grab = true;
				_is_remote_bomb = false;
				
				_int_01 = 0;
				StateFn = _STATE_WaterBucket;
				break;
				
			case SPECIAL_BEHAVIOR.DANDY_FREE :
				_anim.enabled = false;
				_sprite.sprite = PT2.sprite_lib.liftable_sprites[ 11 ];
				gameObject.tag = GL.tag_dandy_puff;
				_fixed_angle_on_grab = true;
				
				// A free DANDY starts at 400, so it survives four ordinary hits of 101 each, or
				// 400 air-carry steps.
				_int_01 = 400;
				StateFn = _STATE_Idle;
				break;
			
			case SPECIAL_BEHAVIOR.DANDY_ATTACHED :
				_anim.enabled = false;
				_sprite.sprite = PT2.sprite_lib.liftable_sprites[ 11 ];
				gameObject.tag = GL.tag_dandy_puff;
				_fixed_angle_on_grab = true;
				
				_int_01 = 500;
				StateFn = _STATE_DandyPuffStem;
				break;
		}
		this.enabled = true;
	}
	public void OUTSIDE_Grabbed ()
	{
		// called externally, like in the PlayerInventory script
		if (_fixed_angle_on_grab)
			transform.eulerAngles = Vector3.zero;
		
		switch (type)
		{
			case SPECIAL_BEHAVIOR.DANDY_ATTACHED :
			case SPECIAL_BEHAVIOR.DANDY_FREE :
				PT2.juicer.J_ScaleSineWobble( _sprite.transform, 0.7f, 0.09f, 2 );
				break;
		}
	}
	
	public void OUTSIDE_Collision ()
	{
		if ( type == SPECIAL_BEHAVIOR.P1_GALE_BOMB )
		{
			// A hard impact sets the counter to 200, so the next FixedUpdate raises it to 201 and
			// the bomb state detonates.
			if (_bl.thrown_with_great_force)
				_wait_frames = 200;
		}
	}
	public void OUTSIDE_Thrown ()
	{
		switch (type)
		{
			case SPECIAL_BEHAVIOR.P1_GALE_BOMB :
				_bl.OUTERMOD_artificial_bounces( 1 );
				break;
		}
	}
	public void OUTSIDE_WaterSubmerged ()
	{
		switch (type)
		{
			case SPECIAL_BEHAVIOR.P1_GALE_BOMB :
				// just put out the fuse and make it useless :(
				
				PT2.sound_g.PlayCommonSfx( 156, _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.1f) );
				_my_looping_audio.Release();
				_my_looping_audio = null;
				gameObject.Recycle();
				break;
		}
	}
	public void OUTSIDE_ReceiveDamage (Hitbox.AttackStat attack_stats)
	{
		switch (type)
		{
			case SPECIAL_BEHAVIOR.P1_GALE_BOMB :
				
				PT2.sound_g.PlayCommonSfx( 28, _transform.position, 1.0f, 0.5f, 1.0f );
				
				if (attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB) || attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
				{
					// Bomb or flame damage leaves five steps before the blast: 196 through 200.
					// The check only moves the fuse forward and never delays a fuse that is
					// already further along.
					if (_wait_frames < 195)
						_wait_frames = 195;
				}
				break;
			
			case SPECIAL_BEHAVIOR.P1_FLINT :
				
				// A hit that carries only the wind-push effect strikes no spark.
				if ( attack_stats.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.WIND_PUSH) )
					return;
				
				PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.UP, "ffff00" );
				PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.SPARK_DROPS, _transform.position, 1, Vector2.zero, DIRECTION.UP, "f26c4f" );
				PT2.juicer.J_SparkLight( (Color32) GL.C_HexToColor("f26c4f"), _transform.position, 0.4f, 4 );
				
				// generate hitbox
				PT2.item_gen.BorrowHitbox( 0.1f, false, _transform.position, 1.0f * Vector2.one, DB.AT_map["p1_flint"], null, Hitbox.TEAM_ORIENTATION.FRIENDLY, 0.0f ).DoNotHarmLayer( GL.num_layer_LIFTABLE );
				
				break;
			
			case SPECIAL_BEHAVIOR.DANDY_FREE :
				// Stops repeat hits while the pop wobble is already playing.
				if (_int_01 <= 0)
					return;
		
				if (attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
				{
					// A bomb hit drops the count to zero, and the subtraction below then makes it
					// negative, so one blast always pops it. Example: 400 with a plain hit gives
					// 299, which updates the sprite instead.
					_int_01 = 0;
				}
			
				_int_01 -= 101;
				if (_int_01 <= 0)
				{
					StateFn = _STATE_Idle;
					PT2.juicer.J_ScaleSineWobble( _sprite.transform, 0.25f, 0.9f, 1, LeanTweenType.linear, _Destroy );
				}
				else
				{
					_UpdateSpriteAppearance();
					_XXX();
				}
				break;
				
			case SPECIAL_BEHAVIOR.DANDY_ATTACHED :
				_XXX();
				PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.DANDY_PUFF, transform.position, 5, Vector2.zero, DIRECTION.RIGHT );
				_DandyPuffSeparateFromStem();
				break;
		}
	}
	
	// 20161031 : generic particle
	void _XXX()
	{
		PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.DUST_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.RIGHT );
	}
	
	public void OUTSIDE_AirCarry ()
	{
		if (PT2.game_paused)
			return;
		
		switch (type)
		{
			
			case SPECIAL_BEHAVIOR.DANDY_FREE :
				
				// Each unpaused air-carry call costs one unit. At zero it tells the carrier the
				// lift broke and pops; otherwise it asks for a slow descent.
				--_int_01;
				
				if (_int_01 <= 0)
				{
					PT2.gale_script.SendGaleCommand( GALE_CMD.LIFT_CONNECTION_BROKE );
					StateFn = _STATE_Idle;
					PT2.juicer.J_ScaleSineWobble( _sprite.transform, 0.25f, 0.9f, 1, LeanTweenType.linear, _Destroy );
				}
				else
				{
					PT2.gale_script.SendGaleCommand( GALE_CMD.SLOW_DESCENT );
					_UpdateSpriteAppearance();
				}
				
				break;
		}
	}
	
	/// <summary>
	/// Without make_explode it arms remote mode. The counter goes to int.MinValue, so it cannot
	/// reach the 150 or 200 marks by counting, and the smoke step stays off. With make_explode, a
	/// negative counter jumps to 188, so detonation comes 12 steps later.
	/// </summary>
	public void MakeIntoRemoteBomb (bool make_explode = false)
	{
		if (make_explode)
		{
			if (_wait_frames < 0)
			{
				PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y + 0.6f, 0.0f), -1, 0.5f * Vector2.one, DIRECTION.UP, "ff0000" );
				_wait_frames = 188;
			}
		}
		else
		{
			_my_looping_audio.SetUp( true, 213, null, true, 1.0f, 0.95f, 1.0f, 40.0f, true );
			_my_looping_audio.Play();
			
			_anim.SetInteger( GL.anim, 2 );
			_wait_frames = int.MinValue;
		}
		_is_remote_bomb = true;
	}
	
	public void OUTSIDE_SendMessage (SPECIAL_LIFTABLE_MSG special_msg)
	{
		switch (special_msg)
		{
			case SPECIAL_LIFTABLE_MSG.TRIGGER_EXPLOSION :
				// Comparing delegates checks that the bomb state is the one installed, so other
				// types ignore the trigger.
				if (StateFn == _STATE_P1GaleBomb)
					_wait_frames = 200;
				break;
		}
	}
	// ========================= //
	// Functions called by BoxLogic, since that will be the script attached to the same gameobject.
	public void Carried ()
	{
		switch (type)
		{
			case SPECIAL_BEHAVIOR.DANDY_ATTACHED :
			case SPECIAL_BEHAVIOR.DANDY_FREE :
				PT2.juicer.J_ScaleSineWobble( _sprite.transform, 0.7f, 0.09f, 2 );
				break;
		}
	}
	public void UnCarried ()
	{
		switch (type)
		{
			case SPECIAL_BEHAVIOR.DANDY_ATTACHED :
			case SPECIAL_BEHAVIOR.DANDY_FREE :
				PT2.juicer.J_ScaleSineWobble( _sprite.transform, 0.7f, 0.09f, 2 );
				break;
		}
	}
	public void CollisionOccurred ()
	{
	}
	
	
	// ============== //
	// Water Bucket
	// ============== //
	public void AddWaterToBucket (int water_amt)
	{
		if ( _is_remote_bomb )
			return;
		
		// Folds the angle so that a tilt between 35 and 325 degrees counts as tipped. Example:
		// z=340 gives 15, which is upright; z=90 is tipped and empties the bucket.
		float lifted_z = Mathf.Repeat( Mathf.Abs(transform.eulerAngles.z), 325.0f );
		if ( lifted_z >= 35.0f )
		{
			_int_01 = 0;
			return;
		}
		
		_int_01 += water_amt;
		
		// Passing 50 marks the bucket full and swaps the sprite. Later calls return at the check
		// above.
		if (_int_01 > 50)
		{
			_is_remote_bomb = true;
			_sprite.sprite = PT2.sprite_lib.liftable_sprites[9];
		}
	}
	
	// =============================== //
	// Just some interpolation methods
	// =============================== //
	void _TweenReset ()
	{
		_sprite_transform.localScale = Vector3.one;
	}
	void Juice (int juice_type)
	{
		switch (juice_type)
		{
			case 0 :
				LeanTween.SafeValue( _SineMorph, 0.0f, 4.0f, 0.2f ).setOnComplete( _TweenReset );
				break;
				
			case 1 :
				LeanTween.SafeValue( _SineMorph, 0.0f, 4.0f, 1.0f ).setOnComplete( _TweenReset );
				break;
		}
	}
	void _SineMorph ( float time_in_tween )
	{
		// Over t from 0 to 4, sin(tπ) makes two squash-stretch cycles that fade linearly to zero.
		// At t=0.5 the factor is 0.15·1·3.5/4≈0.131, giving a scale of (1.131, 0.869, 1).
		float mult = 0.15f * Mathf.Sin(time_in_tween * Mathf.PI) * (4-time_in_tween)/4;
		_sprite_transform.localScale = new Vector3( 1+mult, 1-mult, 1 );
	}
	
	// ================ //
	// Dandy Puff
	// ================ //
	void _DandyPuffSeparateFromStem ()
	{
		PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.DANDY_PUFF, transform.position, 5, Vector2.zero, DIRECTION.RIGHT );
		PT2.juicer.J_ScaleSineWobble( _sprite.transform, 0.7f, 0.12f, 2 );
		// Lower gravity lets the freed DANDY drift down. Its type, state and 400 count then match
		// a DANDY_FREE set up through SetBehavior.
		GetComponent<Rigidbody2D>().gravityScale = 0.5f;
		StateFn = _STATE_Idle;
		type = SPECIAL_BEHAVIOR.DANDY_FREE;
		_int_01 = 400;
	}
	/// <summary>
	/// Passed as the wobble's completion callback, so the object recycles only after the shrink
	/// finishes.
	/// </summary>
	void _Destroy ()
	{
		switch (type)
		{
			case SPECIAL_BEHAVIOR.DANDY_ATTACHED :
			case SPECIAL_BEHAVIOR.DANDY_FREE :
				PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.DANDY_PUFF, transform.position, 10, Vector2.zero, DIRECTION.RIGHT );
				_XXX();
				PT2.sound_g.PlayUncommonSfx( "pop_01", _sprite_transform.position, 1.0f, 0.0f, GL.M_RandomPitch(1.0f, 0.05f) );
				break;
		}
		gameObject.Recycle();
	}
	
	
	void _UpdateSpriteAppearance ()
	{
		switch (type)
		{
			case SPECIAL_BEHAVIOR.DANDY_FREE :
				// _int_01/100 is integer division, so the ceiling changes nothing. Example: 299
				// gives 2, so i=1 and sprite 12; values 1 to 99 give i=3 and sprite 14. The
				// sprite, puff particles and wobble change only when the bucket crosses a hundred.
				int i = 3 - Mathf.CeilToInt( _int_01 / 100 );
				if ( _sprite.sprite != PT2.sprite_lib.liftable_sprites[ 11+i ] )
				{
					_sprite.sprite = PT2.sprite_lib.liftable_sprites[ 11+i ];
					PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.DANDY_PUFF, transform.position, 5, Vector2.zero, DIRECTION.RIGHT );
					PT2.juicer.J_ScaleSineWobble( _sprite.transform, 0.7f, 0.12f, 2 );
				}
				break;
		}
	}
	
	
	// ============================ //
	// =------------------------= //
	
	void FixedUpdate ()
	{
		// Inside FixedUpdate, Time.deltaTime returns the fixed step, so _wait_time adds up physics
		// time.
		_wait_time  += Time.deltaTime;
		++_wait_frames;
		
		// Executes the state of object, which can also be changed within itself.
		if (StateFn != null)
			StateFn();
	}
	
	void _STATE_Idle ()
	{
	}
	
	void _STATE_DandyPuffStem ()
	{
	}
	
	void _STATE_WaterBucket ()
	{
		// An empty bucket does nothing. Once full, the tilt is checked only every 10 steps.
		if ( !_is_remote_bomb )
			return;
		
		if ( _wait_frames < 10 )
			return;
		
		_wait_frames = 0;
		
		float lifted_z = Mathf.Repeat( Mathf.Abs(transform.eulerAngles.z), 325.0f );
		if ( lifted_z >= 35.0f )
		{
			CollisionOccurred();
		}
	}
	
	void _STATE_P1GaleBomb ()
	{
		// Every tenth positive step emits a smoke puff, black before step 140 and red after it, as
		// a visible fuse warning.
		if ( _wait_frames%10 == 0  &&  _wait_frames > 0 )
			PT2.p_g.GenerateCustomParticles(
				ParticleGenerator.C_PART.P1_CLOUD,
                new Vector3(_transform.position.x, _transform.position.y + 0.6f, 0), -1, 0.5f * Vector2.one, DIRECTION.UP,
				(_wait_frames < 140) ? "000000" : "ff0000"
			);
		
		// From step 115 the animation plays 1.5 times faster. At step 150 the animation and
		// looping sound switch to the final phase.
		if (_wait_frames == 115)
		{
			_anim.speed = 1.5f;
		}
		
		if (_wait_frames == 150)
		{
			_anim.SetInteger( GL.anim, 1 );
			_my_looping_audio.SetUp( true, 26, null, false, 1.0f, 0.95f, 1.0f, 40.0f, true );
			_my_looping_audio.Play();
		}
		
		if (_wait_frames >= 200)
		{
			PT2.item_gen.CreateExplosion( (_is_remote_bomb) ? ItemGenerator.COMPLEX_THING.P1_GALE_BOMB : ItemGenerator.COMPLEX_THING.P1_GALE_BOMB_LESSER, _transform.position, false );
			// The looping sound may already have been released and cleared, so it is checked
			// before release; the object is then recycled.
			if ( _my_looping_audio != null )
			{
				_my_looping_audio.Release();
				_my_looping_audio = null;
			}
			gameObject.Recycle();
		}
	}
}
