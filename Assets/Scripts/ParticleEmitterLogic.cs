/*
 * Emits ambient particles at a set rate inside a rectangle, which can follow a transform looked up
 * by name. Initialize picks a per-tick state function from the emission type, sets colour and
 * spread, seeds some particles, and enables the component unless told to start paused. FixedUpdate
 * calls that state function while a cutoff timer is positive. Each state adds elapsed time to
 * _wait_time and spawns through PT2.p_g once it reaches _particle_flow_rate. Awake must run before
 * Initialize, since it caches the transform and leaves the component disabled.
 */
using UnityEngine;
using System;

public class ParticleEmitterLogic : MonoBehaviour
{
	public enum EMISSION_TYPE
	{
		NONE,
		FOREST_POLLEN,
		BLUE_WISPS,
		ITEM_CARRIER,
	    ITEM_CARRIER_2,
		LIGHT_SNOW,
		ORANGE_LEAVES,
		DRIPPING_WATER,
		ILLUSORY_RISING,
    OP_PARTICLES
	}

	/// <summary>
	/// Per-tick emission routine chosen by Initialize; it stays null for NONE, so FixedUpdate then
	/// does nothing.
	/// </summary>
	private Action StateFn;

	public string emitter_name;

	private EMISSION_TYPE _emission_type;

	private Transform _transform;
	private string _target_name;
	private Transform _target;
	private float _emit_range_width;
	private float _emit_range_height;
	private float _wait_time;
	private float _particle_flow_rate;
	private ParticleGenerator.C_PART _custom_particle;
	private int _intensity;
	private Vector2 _deviation;
	private DIRECTION _direction;
	private string _color;

	/// <summary>
	/// Seconds of emission left; once it reaches zero, FixedUpdate stops calling StateFn while the
	/// component stays enabled.
	/// </summary>
	private float particle_cutoff_timer;

	/// <summary>
	/// Static, so shared by every emitter: the highest CustomParticleLogic.PARTICLE_COUNTER seen by
	/// the box and item-carrier states.
	/// </summary>
	static private int DEBUG_COUNT_PARTICLES = 0;


	/*  MONOBEHAVIOUR
	*/
	void Awake()
	{
		_transform = this.transform;
		// Kept off so FixedUpdate cannot run before Initialize has set StateFn and the rates.
		this.enabled = false;
	}

	public void Initialize( EMISSION_TYPE emission_type, string particle_emitter_name, string target_name, string color_string, float x_coord, float y_coord, float width, float height, float particles_per_sec, float particles_per_tile_per_sec, int start_num_of_particles, bool start_paused )
	{
		_emission_type = emission_type;
		emitter_name = particle_emitter_name;

		particle_cutoff_timer = 1800f; // 30 minutes

	    _target_name = target_name;
        if (_target_name != null)
        {
            // The lookup is delayed 0.1 s, so on a first call _target is still null and the
            // position set next comes from the given coordinates.
            LeanTween.SafeDelayedCall(0.1f, _ResolveTargetName);
        }

		_transform.position = (_target == null) ? new Vector3( x_coord, y_coord, 0 ) : _target.position;

		_emit_range_width = width;
		_emit_range_height = height;

		// A per-tile rate overrides the per-second one. For example, width 4, height 2 and 0.5 per
		// tile give 8 × 0.5 = 4 particles/s, so a flow rate of 0.25 s.
		if (particles_per_tile_per_sec != 0f)
		{
		    float area = width*height;
            particles_per_sec = area * particles_per_tile_per_sec;
		}
		// Seconds between particles, not particles per second.
		_particle_flow_rate = (1f / particles_per_sec);


		

		switch (emission_type)
		{
			case EMISSION_TYPE.FOREST_POLLEN:
			case EMISSION_TYPE.BLUE_WISPS:
			case EMISSION_TYPE.LIGHT_SNOW:
			case EMISSION_TYPE.ORANGE_LEAVES:
				_custom_particle 	= ParticleGenerator.C_PART.LINGERING_PARTICLE;
				// Half extents, so the deviation covers the whole width × height box around the
				// position.
				_deviation		= new Vector2( _emit_range_width / 2f, _emit_range_height / 2f );
				_direction		= DIRECTION.NONE;
				
				_custom_particle 	= ParticleGenerator.C_PART.LINGERING_PARTICLE;
				_deviation 		= new Vector2( _emit_range_width / 2f, _emit_range_height / 2f );
				_direction 		= DIRECTION.NONE;
				if (emission_type == EMISSION_TYPE.FOREST_POLLEN) 
				{
					_intensity = 4;
					_color 	= "fff799";
				}
				else if (emission_type == EMISSION_TYPE.LIGHT_SNOW)
				{
					_intensity = 5;
					_color 	= GL.white_color;
				}
				else if (emission_type == EMISSION_TYPE.ORANGE_LEAVES)
				{
					_intensity = 9;
					_color = GL.orange_color;
				}
				else
				{
					_intensity = 4;
					_color 	= "00ffff";
				}

				StateFn		= _STATE_RandomBoxGeneration;
				break;

		  case EMISSION_TYPE.ITEM_CARRIER:
		      _color = GL.white_color;
		      // The width is reused as the random spread in both axes by the highlight state,
		      // which never reads the height.
		      _emit_range_width = 0.5f;
		      StateFn = _STATE_HighlightItemCarrier;
		      break;
		  case EMISSION_TYPE.ITEM_CARRIER_2:
		      _color = GL.white_color;
		      _emit_range_width = 1f;
		      StateFn = _STATE_HighlightItemCarrier;
		      break;
		  case EMISSION_TYPE.DRIPPING_WATER:
		      _color = color_string ?? GL.white_color;
				StateFn			= _STATE_SteadyDrip;
				break;
		  case EMISSION_TYPE.ILLUSORY_RISING:
		      _color = color_string ?? GL.white_color;
				StateFn			= _STATE_IllusoryRising;
				// Moves to the bottom-left corner, because the rising states add Random.value ×
				// width/height. For example, centre (10,5) with a 4×2 box gives corner (8,4) and
				// particles in x 8–12, y 4–6.
				_transform.position = new Vector3( _transform.position.x - _emit_range_width / 2f, _transform.position.y - _emit_range_height / 2f, 0 );
				break;
  		  case EMISSION_TYPE.OP_PARTICLES:
  		      _color = color_string ?? GL.white_color;
				StateFn			= _STATE_OP_Particles;
				_transform.position = new Vector3( _transform.position.x - _emit_range_width / 2f, _transform.position.y - _emit_range_height / 2f, 0 );
				break;

		}

		// Spawns start_num_of_particles particles at once with the current particle settings, so
		// the area is not empty at start.
		for (int i = 0; i < start_num_of_particles; i++)
		{
			PT2.p_g.GenerateCustomParticles( _custom_particle, _transform.position, _intensity, _deviation, _direction, _color, true );
		}

		// Starting at one full interval makes the first enabled tick emit straight away.
		_wait_time = _particle_flow_rate;

		if (start_paused == false)
		{
			this.enabled = true;
		}
		
	}

	/// <summary>
	/// Any other string is ignored. Stopping keeps both the cutoff timer and _wait_time.
	/// </summary>
	public void ProcessCommand( string command )
	{
		if (command == "start")
		{
			this.enabled = true;
		}
		else if (command == "stop")
		{
			this.enabled = false;
		}
	}

    private void _ResolveTargetName()
    {
        if (_target_name == null) return;

        // An unknown name disables the emitter instead of letting it emit at its fallback
        // position.
        if (PT2.director.name_transform_map.ContainsKey(_target_name) == false)
        {
            this.enabled = false;
        }
        else
        {
            _target = PT2.director.name_transform_map[_target_name];
        }
    }

	void FixedUpdate()
	{
		if (particle_cutoff_timer > 0f)
		{
			particle_cutoff_timer -= Time.deltaTime;

			if (StateFn != null)
			{
				StateFn();
			}
		}
	}



	/*  UPDATERS
	*/
	private void _STATE_RandomBoxGeneration()
	{
		_wait_time += Time.deltaTime;

		if (_wait_time < _particle_flow_rate) return;

		if (_target != null)
		{
			_transform.position = _target.position;
		}
		int emergency_break_counter = 0;
		// Emits one particle per elapsed interval to catch up. After the sixth, the counter passes
		// 5 and _wait_time is zeroed, which ends the loop. For example, a 0.01 s rate with 0.1 s
		// stored gives six particles and drops the rest.
		while (_wait_time >= _particle_flow_rate)
		{
			_wait_time -= _particle_flow_rate;

			PT2.p_g.GenerateCustomParticles( 	_custom_particle,
											_transform.position,
											_intensity,
											_deviation,
											_direction,
											_color,
											true );

			emergency_break_counter++;
			if (emergency_break_counter > 5)
			{
				_wait_time = 0f;
			}
		}

		if (CustomParticleLogic.PARTICLE_COUNTER > DEBUG_COUNT_PARTICLES)
		{
			DEBUG_COUNT_PARTICLES = CustomParticleLogic.PARTICLE_COUNTER;
		}
	}

	private void _STATE_HighlightItemCarrier()
	{
		_wait_time += Time.deltaTime;

		if (_wait_time < _particle_flow_rate) return;

		if (_target != null)
		{
			_transform.position = _target.position;
		}
		int emergency_break_counter = 0;
		while (_wait_time >= _particle_flow_rate)
		{
			_wait_time -= _particle_flow_rate;

			// Each particle gets its own random offset around the position, with zero intensity
			// and deviation, so all spread comes from GL.M_GetLocationWithDevi.
			PT2.p_g.GenerateCustomParticles( 	ParticleGenerator.C_PART.LINGERING_PARTICLE,
											GL.M_GetLocationWithDevi(_transform.position,_emit_range_width*Vector2.one),
											0,
											Vector2.zero,
											DIRECTION.RIGHT,
											_color,
											false );

			emergency_break_counter++;
			if (emergency_break_counter > 5)
			{
				_wait_time = 0f;
			}
		}

		if (CustomParticleLogic.PARTICLE_COUNTER > DEBUG_COUNT_PARTICLES)
		{
			DEBUG_COUNT_PARTICLES = CustomParticleLogic.PARTICLE_COUNTER;
		}
	}

	private void _STATE_SteadyDrip()
	{
		_wait_time += Time.deltaTime;

		if (_wait_time < _particle_flow_rate) return;

		// Unlike the box states, this zeroes the timer with no catch-up, so there is at most one
		// blast per tick and leftover time is lost.
		_wait_time = 0f;
		PT2.p_g.NEWTYPE_BitsConicalBlast(9, 180, 5, 1, _transform.position, _color, 0, 2f, true);

	}

	private void _STATE_IllusoryRising()
	{
		_wait_time += Time.deltaTime;

		if (_wait_time < _particle_flow_rate) return;

		_wait_time = 0f;

		// A random point in the box measured from the corner set in Initialize.
		Vector3 target = new Vector3( _transform.position.x + UnityEngine.Random.value * _emit_range_width, _transform.position.y + UnityEngine.Random.value * _emit_range_height, 0 );
		Vector3 move_dir = new Vector3(-1f+2f*UnityEngine.Random.value,-1f+2f*UnityEngine.Random.value,0);
		// Duration falls in 2–2.8 s, scale in 0.7–1.3 and alpha in 0.3–0.5, with a random start
		// rotation.
		float duration = 2f + UnityEngine.Random.value*0.8f;
		float scale = 0.7f + UnityEngine.Random.value*0.6f;
		
		PT2.p_g.NEWTYPE_GraphicBurst(false, 9,target, new Color(1f,1f,1f,0.3f+0.2f*UnityEngine.Random.value), scale, 360*UnityEngine.Random.value, duration, 0.3f).
		  SetMotion_CustomTweens(move_dir, duration, 0.3f, 30f, scale*Vector3.one, scale*Vector3.one, 0, Vector3.up, 0);
	}

	private void _STATE_OP_Particles()
	{
		_wait_time += Time.deltaTime;

		if (_wait_time < _particle_flow_rate) return;

		_wait_time = 0f;

		Vector3 target = new Vector3( _transform.position.x + UnityEngine.Random.value * _emit_range_width, _transform.position.y + UnityEngine.Random.value * _emit_range_height, 0 );
		Vector3 move_dir = new Vector3(-1f+2f*UnityEngine.Random.value,-1f+2f*UnityEngine.Random.value,0);
		float duration = 2f + UnityEngine.Random.value*0.8f;
		// Same as the rising state except for a smaller scale of 0.4–0.8.
		float scale = 0.4f + UnityEngine.Random.value*0.4f;

		PT2.p_g.NEWTYPE_GraphicBurst( false, 
										9,
										target,
										new Color( 1f,1f,1f,0.3f+0.2f*UnityEngine.Random.value ), 
										scale, 
										360f*UnityEngine.Random.value, 
										duration, 
										0.3f).
		  SetMotion_CustomTweens(move_dir, duration, 0.3f, 30f, scale*Vector3.one, scale*Vector3.one, 0, Vector3.up, 0);
	}

		/// <summary>
		/// With the name cleared, a pending _ResolveTargetName call returns without doing anything.
		/// </summary>
		public void Clear()
		{
				this.enabled = false;
				_target = null;			
				_target_name = null;
				// Resets the shared static, which affects every emitter.
				if (DEBUG_COUNT_PARTICLES != 0) DEBUG_COUNT_PARTICLES = 0;
		}
}
