/*
 * Drives several small enemy kinds from one pooled component. Each Initialize method sets up
 * layer, hit points, hurtbox, hitbox, sprite, sort order and audio for one kind, then assigns a
 * state method to StateFn. FixedUpdate calls StateFn every physics tick after adding the tick time
 * to _wait_time. State methods move the object, read the player position and reassign StateFn to
 * chain behaviours. They reuse hp, _velocity, _destination, _spd and _misc_count for different
 * purposes depending on _type. Outside input arrives through InformEvent, InformStringEvent and
 * ReceiveAttackResult, whose per-kind handlers usually record the defeat, spawn a carcass or loot
 * and recycle the object.
 */
using UnityEngine;

/// <summary>
/// Instances are recycled and reused, possibly as another kind, so each Initialize method resets
/// the transform, sprite and collider settings its states depend on rather than trusting values
/// left from a previous life.
/// </summary>
public class VarmintLogic : MonoBehaviour,IOwnHurtbox,IMessageInterface
{
	/// <summary>
	/// Chooses which attack handler ReceiveAttackResult calls and which branches of the event
	/// methods react; SHIELD_DRONE is reached there only as the fallback after every other kind is
	/// checked.
	/// </summary>
	enum VARMINT_TYPE
	{
		CAVE_BAT,
		BULL_BEE,
		SLUG,
		KRILL,
		JELLYROID,
		AVIAD,
		SHIELD_DRONE
	}
	
	private VARMINT_TYPE _type;
	
	private Transform _transform;
	
	private delegate void StateFunction();
	
	/// <summary>
	/// Current per-tick behaviour; FixedUpdate skips the tick while it is null. Other methods
	/// compare it by reference against specific state methods to learn what the enemy is doing
	/// before reacting.
	/// </summary>
	private StateFunction StateFn;
	
	private Animator _anim;
	private SpriteRenderer _sprite;
	
	private Hurtbox _hurtbox;
	private Hitbox _hitbox;
	
	private LoopingAudioLogic _my_looping_audio;
	
	/// <summary>
	/// Only Aviad and the shield drone use this as real hit points. The bee uses it as its next
	/// waypoint index and, while angered, as a particle frame counter. The slug uses it as an
	/// orientation code (0 down, 1 up, 2 left, 3 right), and the jelly uses it as a flap counter.
	/// </summary>
	private int hp;
	/// <summary>
	/// Move target for bee and slug, home point for the jelly, and a precomputed velocity vector in
	/// the Aviad attack states.
	/// </summary>
	private Vector3 _destination;
	/// <summary>
	/// For the slug this holds the other patrol endpoint rather than a velocity and is swapped with
	/// _destination at each turn. For the charging bee it is a displacement applied once per tick.
	/// </summary>
	private Vector2 _velocity;
	
	/// <summary>
	/// Seconds since the last reset, advanced before the state runs. Some initializers start it
	/// negative or random to stagger identical enemies.
	/// </summary>
	private float _wait_time;
	/// <summary>
	/// Slug travel speed, shield drone spin-up time and later vertical speed, and the Aviad count
	/// of finished charge loops.
	/// </summary>
	private float _spd;
	
	/// <summary>
	/// Per-state tick counter or phase flag; negative values delay checks that wait for it to climb
	/// back above zero.
	/// </summary>
	private int _misc_count;
	
	private int _fx_count;
	
	private string _instruction;
	private string _object_code;
	private string _defeated_GIS;
	
	void Awake()
	{
		this.tag = GL.tag_enemy_ghost;
		
		_transform = this.transform;
		
		_anim = this.GetComponentInChildren<Animator>();
		_sprite = this._anim.GetComponent<SpriteRenderer>();
		// Throws if the animator's object has no SpriteEventScript, so the sprite child must carry
		// Animator, SpriteRenderer and SpriteEventScript together.
		this._anim.GetComponent<SpriteEventScript>().client = this;
		
		_hurtbox = this.GetComponentInChildren<Hurtbox>();
		_hitbox = this.GetComponentInChildren<Hitbox>();
	}
	
	/// <summary>
	/// Sends the krill flying horizontally at 9 units per second on the IGNORE layer, with a
	/// long-lived hitbox that skips the LIFTABLE layer and a looping sound that follows it and
	/// ramps up to full volume.
	/// </summary>
	public void InitializeKrill(DIRECTION dir_to_fly)
	{
		gameObject.layer = GL.num_layer_IGNORE;
		
		hp = 1;
		
		_type = VARMINT_TYPE.KRILL;
		_anim.SetInteger(GL.anim,10);
		
		_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
		_hurtbox.defense = 0;
		_hurtbox.SetColliderSize(new Vector2(0.3f,0.3f),new Vector2(0,0.05f));
		
		_hitbox.SetColliderSize(false,0.2f,0.2f,new Vector2(0.1f,0.05f));
		_hitbox.attack_stats = DB.AT_map["p1_krill"];
		
		_sprite.transform.localEulerAngles = Vector3.zero;
		_sprite.transform.localScale = Vector3.one;
		_sprite.color = Color.white;
		
		_transform.localEulerAngles = Vector3.zero;

		// Any direction other than RIGHT flies left with a flipped root and a 135 degree
		// knock-back angle.
		if(dir_to_fly == DIRECTION.RIGHT)
		{
			_transform.localScale = Vector3.one;
			_velocity = new Vector2(9,0);
			_hitbox.attack_stats.knock_back_angle = 45f;
		}
		else
		{
			_transform.localScale = GL.flipped_x;
			_velocity = new Vector2(-9,0);
			_hitbox.attack_stats.knock_back_angle = 135f;
		}
		
		_hitbox.Activate(100f);
		_hitbox.DoNotHarmLayer(GL.num_layer_LIFTABLE);
		_my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
		_my_looping_audio.Follow(this._transform);
		_my_looping_audio.SetUp(false,0,"knife_krill",true,0f,1f,1f,30f,true);
		_my_looping_audio.AdjustVolumeGradually(1f,0.04f);
		_my_looping_audio.Play();

		GL.ResolveSpriteRenderOrder(_sprite,"fg_tiles,52");
		
		_wait_time = 0f;
		_misc_count = 0;
		_sprite.material = PT2.light_eng.always_bright_group;
		// _KrillFlying relies on _wait_time and _misc_count starting at zero, which the two lines
		// above guarantee.
		StateFn = _KrillFlying;
	}
	
	/// <summary>
	/// The bat starts asleep with its hitbox off. Starting _wait_time between -1 and -0.75 means
	/// the first proximity check in _CaveBatIdle, which waits for 0.25, comes 1.0 to 1.25 seconds
	/// after spawn.
	/// </summary>
	public void InitializeCaveBat(string object_code,bool face_right)
	{
		gameObject.layer = GL.num_layer_LISTENERS;
		hp = 1;
		
		_type = VARMINT_TYPE.CAVE_BAT;	
		_object_code = object_code;
		
		_anim.SetInteger(GL.anim,0);
		
		_wait_time = -1f + 0.25f * Random.value;
		
		_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
		_hurtbox.defense = 0;
		_hurtbox.SetColliderSize(new Vector2(0.5f,0.5f),Vector2.zero);
		
		_hitbox.SetColliderSize(false,0.5f,0.5f,Vector2.zero);
		_hitbox.attack_stats = DB.AT_map["p1_cave_bat"];
		
		_hitbox.Deactivate();
		
		_sprite.material = PT2.light_eng.adaptive_light_group;
		
		_sprite.transform.localScale = Vector3.one;
		_sprite.transform.localEulerAngles = Vector3.zero;
		_sprite.color = Color.white;
		
		_transform.localEulerAngles = Vector3.zero;
		
		GL.ResolveSpriteRenderOrder(_sprite,"fg_tiles,47");
		
		// face_right maps to flipped_x here, matching _CaveBatWaking, which also uses flipped_x
		// for rightward flight; InitializeAviad uses the opposite mapping.
		_transform.localScale = face_right ? GL.flipped_x : Vector3.one;
		
		StateFn = _CaveBatIdle;
	}

	/// <summary>
	/// Sets up a 12 hp, tough-hided flyer whose hitbox sits one unit ahead of its body and stays
	/// off until a charge. It either hangs until the player comes near or, with start_aggroed, is
	/// launched straight into its deploy drift.
	/// </summary>
	public void InitializeAviad(string object_code, bool face_right, string defeated_GIS, bool start_aggroed = false, float spawn_velocity_angle = 0)
	{
		gameObject.layer = GL.num_layer_ENEMY;
		hp = 12;
		
		_type = VARMINT_TYPE.AVIAD;	
		_object_code = object_code;
		_defeated_GIS = defeated_GIS;
		_wait_time = -1f + 0.25f * Random.value;
		
		_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
		_hurtbox.defense = 0;
		_hurtbox.SetColliderSize(new Vector2(0.75f,0.75f),Vector2.zero);
		
		_hitbox.SetColliderSize(false,0.2f,0.2f,new Vector2(1,0));
		_hitbox.attack_stats = DB.AT_map["p1_bug_pierce"];

		_hitbox.Deactivate();
		_sprite.material = PT2.light_eng.adaptive_light_group;
		
		_sprite.transform.localScale = Vector3.one;
		_sprite.transform.localEulerAngles = Vector3.zero;
		_sprite.color = Color.white;
		
		_transform.localEulerAngles = Vector3.zero;
		_transform.localScale = face_right ? Vector3.one : GL.flipped_x;

			
		GL.ResolveSpriteRenderOrder(_sprite,GL.M_CreateSortOrder_AnyLayer("fg_tiles"));

		_my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
		_my_looping_audio.Follow(this._transform);
		_my_looping_audio.SetUp(false,0,"aviad_loop",true,0,1f,1f,35f,true);

		// These overrides must follow _AviadGoToState, which zeroes _wait_time and _misc_count.
		// With _misc_count at 1 the deploy state skips its wait-and-puff phase and drifts at 15
		// units per second along spawn_velocity_angle. Starting at 0.5 seconds, it turns to aiming
		// about 0.875 seconds later, once _wait_time passes 1.375.
		if(start_aggroed)
		{
			_AviadGoToState(AVIAD_STATE.DEPLOY);
			_wait_time = 1f/2f;
			_velocity = GL.M_AngleToVector2(spawn_velocity_angle,15f);
			
			_misc_count = 1;
		}
		else
		{
			_AviadGoToState(AVIAD_STATE.IDLE_HANG);
		}
	}
	
	/// <summary>
	/// hp starts at 0 because _BeeGetNextDestination uses it as the waypoint index. _instruction
	/// must be stored before that call at the line below, or the split has nothing to read.
	/// </summary>
	public void InitializeBee(string movement_instructions,string initial_behavior,string defeated_GIS)
	{
		gameObject.layer = GL.num_layer_ENEMY;
		
		_defeated_GIS = defeated_GIS;
		
		_instruction = movement_instructions;
		hp = 0;
		
		_type = VARMINT_TYPE.BULL_BEE;
		_anim.SetInteger(GL.anim,6);
		
		_wait_time = 0.25f * Random.value;
		
		_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
		_hurtbox.defense = 0;
		_hurtbox.SetColliderSize(new Vector2(0.55f,0.55f),Vector2.zero);
		
		_hitbox.SetColliderSize(false,0.5f,0.5f,Vector2.zero);
		_hitbox.attack_stats = DB.AT_map["p1_bull_bee"];

		_BeeGetNextDestination();
		
		_sprite.color = Color.white;
		_sprite.material = PT2.light_eng.always_bright_group;
		_sprite.transform.localScale = Vector3.one;
		_sprite.transform.localEulerAngles = Vector3.zero;
		_transform.localEulerAngles = Vector3.zero;
		
		GL.ResolveSpriteRenderOrder(_sprite,"fg_tiles,30");
		
		// StateFn is set before the anger check because InformEvent(833) only acts when the bee is
		// not charging, and it then replaces _Bee_Travel with _Bee_AngeredWait.
		StateFn = _Bee_Travel;
		
		_misc_count = initial_behavior == null ? 0 : 1;
		
		if(_misc_count == 1) //if initial behavior is angered
		{
			InformEvent(833);
		}
	}
	
	/// <summary>
	/// A null instruction gives a jelly that starts floating upright. Otherwise instruction must
	/// parse as a float: the sprite is rotated by 90 plus that many degrees (for example "0" gives
	/// 90), and the jelly idles until woken.
	/// </summary>
	public void InitializeJelly(string instruction,string object_code,string gis_command)
	{
		gameObject.layer = GL.num_layer_LISTENERS;
		
		_object_code = object_code;
		_defeated_GIS = gis_command;
		
		if(instruction == null)
		{
			_sprite.transform.localEulerAngles = Vector3.zero;
			_transform.localEulerAngles = Vector3.zero;
			_anim.SetInteger(GL.anim,13);
		}
		else
		{
			_sprite.transform.localEulerAngles = new Vector3(0,0,90f + float.Parse(instruction));
			_anim.SetInteger(GL.anim,11);
		}
		
		_type = VARMINT_TYPE.JELLYROID;
		
		_transform.localScale = Vector3.one;
		
		_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;	
		_hurtbox.defense = 0;
		_hurtbox.SetColliderSize(new Vector2(0.45f,0.45f),Vector2.zero);
		
		_hitbox.Deactivate();
		
		_sprite.color = Color.white;
		_sprite.transform.localScale = Vector3.one;
		
		GL.ResolveSpriteRenderOrder(_sprite,"fg_tiles,50");
		
		// The light becomes a child of this object so it follows the jelly; _JellyAttackResult
		// detaches and recycles it separately.
		Light l = PT2.light_eng.RequestBulbLight(GL.C_HexToColor("67ffff",255),5f,2f);
	
		l.transform.parent = _transform;
		
		l.transform.localPosition = new Vector3(0,0,-1.5f);
		
		_sprite.material = PT2.light_eng.always_bright_group;
		
		_wait_time = Random.value;

		// The spawn point is kept as the home that _STATE_JellyFloating drifts back toward.
		_destination = _transform.position;

		// Random.Range with integers excludes the upper bound, so hp is 0, 1 or 2. Each flap adds
		// one, and once it exceeds 2 floating jellies wander at random instead of returning home.
		hp = Random.Range(0,3);
		
		if(instruction == null)
		{
			_JellyAttemptStateChange("floating",true);
		}
		else
		{
			StateFn = _STATE_JellyIdle;
		}
	}
	
	/// <summary>
	/// Sets up an armoured slug patrolling between the first two comma-separated vectors of
	/// movement_instructions. It is offset half a unit from its anchor toward the surface given by
	/// orientation, with hp recording that orientation for _FaceSlugDirection. Any orientation
	/// other than the four listed throws.
	/// </summary>
	public void InitializeP1Slug(DIRECTION orientation,string movement_instructions,string speed_string,string object_code,string sort_order)
	{
		_object_code = object_code;
		
		gameObject.layer = GL.num_layer_ENEMY;
		
		_instruction = movement_instructions;
		
		_type = VARMINT_TYPE.SLUG;
		_anim.SetInteger(GL.anim,8);
		
		_sprite.color = Color.white;
		
		_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.METALLIC;
		_hurtbox.SetColliderSize(new Vector2(0.87f,0.87f),Vector2.zero);
		_hurtbox.defense = 29;
		
		_hitbox.SetColliderSize(false,0.85f,0.85f,Vector2.zero);

		_hitbox.attack_stats = DB.AT_map["p1_slug"];
		
		string[] split = movement_instructions.Split(','); //gets the unparsed transform vector strings and store into the split array.
		Vector3 dest_1 = PT2.GIS_ParseVec(split[0]);
		Vector3 dest_2 = PT2.GIS_ParseVec(split[1]);
		
		
		_transform.localEulerAngles = Vector3.zero;
		
		if(orientation == DIRECTION.DOWN)
		{
			hp = 0;
			_sprite.transform.localScale = Vector3.one;
			_transform.position = new Vector3(_transform.position.x,_transform.position.y - 0.5f,_transform.position.z);
			// Each endpoint is pulled 0.4 toward the other in x and shifted with the body. For
			// example, endpoints x=0 and x=5 facing DOWN become 0.4 and 4.6, both 0.5 lower. The
			// second line compares against the already moved dest_1, which does not change the
			// sign for endpoints this far apart.
			dest_1 = dest_1 + new Vector3(dest_1.x < dest_2.x ? 0.4f : -0.4f,-0.5f,0);
			dest_2 = dest_2 + new Vector3(dest_2.x < dest_1.x ? 0.4f : -0.4f,-0.5f,0);
		}
		else if (orientation == DIRECTION.UP)
		{
			hp = 1;
			_sprite.transform.localScale = new Vector3(1f,-1f,1f);
			_transform.position = new Vector3(_transform.position.x,_transform.position.y + 0.5f,_transform.position.z);
			dest_1 = dest_1 + new Vector3(dest_1.x < dest_2.x ? 0.4f : -0.4f,0.5f,0);
			dest_2 = dest_2 + new Vector3(dest_2.x < dest_1.x ? 0.4f : -0.4f,0.5f,0);
		}
		else if (orientation == DIRECTION.LEFT)
		{
			hp = 2;
			_sprite.transform.localScale = Vector3.one;
			_transform.position = new Vector3(_transform.position.x - 0.5f,_transform.position.y,_transform.position.z);
			// Wall slugs move the endpoints half a unit sideways and half a unit toward each other
			// in y, so vertical runs stop short of the corners.
			dest_1 = dest_1 + new Vector3(-0.5f,dest_1.y > dest_2.y ? -0.5f : 0.5f,0);
			dest_2 = dest_2 + new Vector3(-0.5f,dest_2.y > dest_1.y ? -0.5f : 0.5f,0);
		}
		else if (orientation == DIRECTION.RIGHT)
		{
			hp = 3;
			_sprite.transform.localScale = GL.flipped_x;
			_transform.position = new Vector3(_transform.position.x + 0.5f,_transform.position.y,_transform.position.z);
			dest_1 = dest_1 + new Vector3(0.5f,dest_1.y > dest_2.y ? -0.5f : 0.5f,0);
			dest_2 = dest_2 + new Vector3(0.5f,dest_2.y > dest_1.y ? -0.5f : 0.5f,0);
		}
		else 
		{
			throw new System.Exception("Unuseable 'dir' assignment for P1 SLUG enemy type");
		}
		
		// _destination is the current target and _velocity holds the other endpoint until
		// _Slug_ReverseDirection swaps them.
		_destination = dest_1;
		_velocity = dest_2;
		
		if(speed_string != null)
		{
			// speed_string must parse as a float; without one the slug moves at speed 1.
			_spd = float.Parse(speed_string);
		}
		else
		{
			_spd = 1f;
		}
		
		_sprite.material = PT2.light_eng.adaptive_light_group;
		_FaceSlugDirection();
		
		_hitbox.Activate(1000f);
		
		if(sort_order == null)
		{
			GL.ResolveSpriteRenderOrder(_sprite,"game_objects,47");
		}
		else
		{
			GL.ResolveSpriteRenderOrder(_sprite,sort_order);
		}
		
		StateFn = _Slug_Travel;
	}

	#region Shield Drone
	public bool IsShieldDrone()
	{
		return _type == VARMINT_TYPE.SHIELD_DRONE;
	}

	/// <summary>
	/// The drone is made to spin up for _spd = 4 seconds in _STATE_ShieldDroneInit before settling
	/// into a steady orbit. Its null object code means the defeat write in _ShieldDroneAtkResult
	/// passes null.
	/// </summary>
	public void InitializeShieldDrone(bool face_right)
	{
		gameObject.layer = GL.num_layer_IGNORE;
		
		_type = VARMINT_TYPE.SHIELD_DRONE;		
		_defeated_GIS = _object_code = null;

		hp = 20;
		_anim.SetInteger(GL.anim,30);
		
		_wait_time = 0;
		
		_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_W;
		_hurtbox.defense = 0;
		_hurtbox.SetColliderSize(new Vector2(0.4375f,0.4375f),Vector2.zero);
		
		_hitbox.SetColliderSize(false,0.4375f,0.4375f,Vector2.zero);
		_hitbox.attack_stats = DB.AT_map["p1_phalanx_shield"];
		
		_hitbox.Activate(3600f);
		
		_sprite.material = PT2.light_eng.adaptive_light_group;
		
		_sprite.transform.localScale = Vector3.one;
		_sprite.transform.localEulerAngles = Vector3.zero;
		_sprite.color = Color.white;
		
		_transform.localEulerAngles = Vector3.zero;
		
		GL.ResolveSpriteRenderOrder(_sprite,"fg_tiles,30");
		
		_transform.localScale = face_right ? GL.flipped_x : Vector3.one;

		_spd = 4;
		
		StateFn = _STATE_ShieldDroneInit;
	}
	#endregion

	/// <summary>
	/// Inside FixedUpdate, Unity's Time.deltaTime returns the fixed timestep, so _wait_time
	/// accumulates physics time and every per-tick counter in the states counts fixed ticks.
	/// </summary>
	void FixedUpdate()
	{
		_wait_time += Time.deltaTime;
		
		if(StateFn != null) StateFn();
	}
	
	#region Shield Drone State Methods

	/// <summary>
	/// While _spd is above zero, _wait_time gains an extra _spd times dt each tick, so angle and
	/// radius grow fast: _wait_time reaches 4 after about 0.85 seconds (5t minus t squared over 2).
	/// That is when the radius caps at 4 and the orbit centre finishes sliding from the phalanx
	/// mouth barrel to the phalanx itself. The state needs a "phalanx" entry carrying PhalanxLogic
	/// in name_transform_map.
	/// </summary>
	void _STATE_ShieldDroneInit()
	{
		Vector3 origin_point = PT2.director.name_transform_map["phalanx"].GetComponent<PhalanxLogic>().mouth_barrel_transform.position;
		Vector3 target_point = PT2.director.name_transform_map["phalanx"].position;
		Vector3 orbit_origin = Vector3.Lerp(origin_point,target_point,Mathf.Min(0.25f * _wait_time,1f));

		float add_spin = 3f;
		
		if(_spd > 0)
		{
			float dt = Time.deltaTime;
			_wait_time += _spd * dt;
			_spd -= dt;
			add_spin = 9f;
		}
		
		_sprite.transform.localEulerAngles = new Vector3(0,0,_sprite.transform.localEulerAngles.z + add_spin);
		
		float targ_angle = _wait_time * 140f;
		
		float circ_rad = Mathf.Min(4f,_wait_time);
		
		_transform.position = GL.M_GetPointOnCircle(orbit_origin,circ_rad,targ_angle);
		
		// A white burst every 10 ticks during spin-up, since the counter resets once it passes 9.
		_misc_count++;
		if(_misc_count > 9)
		{
			_misc_count = 0;
			PT2.p_g.NEWTYPE_GraphicBurst(true,15,_transform.position,Color.white,1f,Random.value * 360f,0.2f,0.1f);
		}
		
		// _wait_time is not reset here, so the steady orbit continues from the same angle without
		// a jump.
		if(_spd <= 0)
		{
			_spd = 0;
			StateFn = _STATE_ShieldDroneNormal;
		}
	}
	
	/// <summary>
	/// Orbits the phalanx at a fixed radius of 4 at 140 degrees per second of _wait_time, spinning
	/// the sprite 3 degrees per tick and bursting every 20 ticks.
	/// </summary>
	void _STATE_ShieldDroneNormal()
	{
		Vector3 target_point = PT2.director.name_transform_map["phalanx"].position;
		
		_sprite.transform.localEulerAngles = new Vector3(0,0,_sprite.transform.localEulerAngles.z + 3f);
		
		float targ_angle = _wait_time * 140f;

		_transform.position = GL.M_GetPointOnCircle(target_point,4f,targ_angle);
		
		_misc_count++;
		if(_misc_count > 19)
		{
			_misc_count = 0;
			PT2.p_g.NEWTYPE_GraphicBurst(true,15,_transform.position,Color.white,1f,Random.value * 360f,0.2f,0.1f);
		}
	}
	
	/// <summary>
	/// _spd starts at -0.35 from InformStringEvent and falls by 15 units per second each second, so
	/// the drone drops ever faster. It greys over the first second and is recycled once its world y
	/// goes below 60.
	/// </summary>
	void _STATE_ShieldDroneTurningOff()
	{
		if(_wait_time < 1f)
		{
			_sprite.color = Color.Lerp(Color.white,Color.gray,_wait_time);
		}
		
		_sprite.transform.localEulerAngles = new Vector3(0,0,_sprite.transform.localEulerAngles.z + 9f);
		_spd -= 15f * Time.deltaTime;
		
		_transform.position = new Vector3(_transform.position.x,_transform.position.y + _spd * Time.deltaTime,_transform.position.z);
		
		if(_transform.position.y < 60f)
		{
			this.gameObject.Recycle();
		}
	}

	#endregion

	#region Grabbable Krill State Methods
	
	/// <summary>
	/// The root rotation is zero from initialization, so the translation follows the world axes
	/// while only the sprite tilts.
	/// </summary>
	void _KrillFlying()
	{
		_misc_count++;
		
		_transform.Translate(Time.deltaTime * _velocity);
		
		// The steering below runs on every third tick only.
		if(_misc_count % 3 != 0) return;
		
		// Vertical speed follows 1.5 times sin of pi times _wait_time, a two-second bob. The
		// sprite is tilted along the velocity and the angle is mirrored when flying left, because
		// the root is flipped in x.
		_velocity = new Vector2(_velocity.x,1.5f * Mathf.Sin(Mathf.PI * _wait_time));
		
		float ang = GL.M_Vector2ToAngle(_velocity);

		_sprite.transform.localEulerAngles = new Vector3(0,0,_velocity.x > 0f ? ang : GL.M_MirrorAngle_X_axis2(ang + 180f));
	
		// After six seconds the counter is reset whenever it reaches 24, so the player-distance
		// check runs about every 24 ticks. The krill releases its looping audio and is recycled
		// once it is more than 20 units from the player.
		if(_wait_time > 6f)
		{
			if(_misc_count < 23) return;
			
			_misc_count = 0;
			
			if(Vector2.Distance(_transform.position,PT2.gale_script.GetTransform().position) > 20f)
			{
				if(_my_looping_audio != null)
				{
					_my_looping_audio.Release();
					_my_looping_audio = null;
				}
				
				gameObject.Recycle();
			}
		}
	}
	#endregion
	
	#region Aviad State Methods
	
	enum AVIAD_STATE
	{
		IDLE_HANG,
		DEPLOY,
		PIERCE_RECOVER,
		SLOW_DOWN,
		FLYING_AIMING,
		FLYING_ATK,
		DESUMMONED
	}
	
	//NOTE: _misc_count used as a flag within individual enemy states
	//NOTE: _fx_count used as a frame counter for a flag for event triggering within individual enemy states
	private void _AviadGoToState(AVIAD_STATE new_state)
	{
		// Every transition clears the shared timers so the new state's phase logic starts at its
		// first branch.
		_wait_time = 0;
		_misc_count = 0;
		_fx_count = 0;
		
		// This must run before StateFn is reassigned: leaving the charge state turns off the
		// hitbox that phase 1 of _AvidFlyCharge_STATE switched on.
		if(StateFn == _AvidFlyCharge_STATE)
		{
			_hitbox.Deactivate();
		}
		
		switch(new_state)
		{
			case AVIAD_STATE.IDLE_HANG:
				
				_anim.SetInteger(GL.anim,20);
				_velocity = Vector2.zero;
				
				StateFn = _AviadHangIdle_STATE;
				break;
				
			case AVIAD_STATE.DEPLOY:
				
				// The Aviad now stays on the IGNORE layer for the rest of its life in this file.
				gameObject.layer = GL.num_layer_IGNORE;
				_anim.SetInteger(GL.anim,21);
				PT2.sound_g.PlayUncommonSfx("bat_wake",_transform.position,1f,0.25f,GL.M_RandomPitch(1.1f,0.1f));
				PT2.juicer.J_ShakeZero(_sprite.transform,0.2f,0.03125f);
				
				_my_looping_audio.AdjustVolumeGradually(1f,0.04f);
				
				StateFn = _AviadDeploy_STATE;
				break;
			
			case AVIAD_STATE.PIERCE_RECOVER: case AVIAD_STATE.SLOW_DOWN:
			
				// A root mirrored in x is converted to an unmirrored root rotated 180 degrees with
				// a y-flipped sprite. This keeps the same facing while letting
				// _Helper_PointAviadAtPlayer steer by rotation alone.
				if(_transform.localScale.x < 0f)
				{
					_transform.localScale = Vector3.one;
					_transform.localEulerAngles = new Vector3(0,0,180f);
					_sprite.transform.localScale = GL.flipped_y;
				}
				
				_my_looping_audio.ChangeAudioProperties(1f,1f,1f);
				_my_looping_audio.AdjustVolumeGradually(1f,0.04f);
				
				_anim.SetInteger(GL.anim,24);
				PT2.juicer.J_ShakeZero(_sprite.transform,0.5f,0.0625f);
				PT2.juicer.J_BCFlashAdvanced(_sprite,false,GL.C_HexToColor("FFA7A7"),Color.white,1f,6);
				
				if(new_state == AVIAD_STATE.PIERCE_RECOVER)
				{
					StateFn = _AviadRecover_STATE;
				}
				else
				{
					StateFn =  _AviadSlow_STATE;
				}
				
				break;
				
			case AVIAD_STATE.FLYING_AIMING:
				
				_velocity = new Vector2(0,0.25f);
				
				_anim.SetInteger(GL.anim,22);
				StateFn = _AviadFlyAim_STATE;
				
				break;
				
			case AVIAD_STATE.FLYING_ATK:
				
				PT2.juicer.J_ShakeZero(_sprite.transform,0.25f,0.0625f);
				
				// A velocity of 10 units per second along the current heading; the wind-up phase
				// creeps backwards along it.
				_destination = GL.M_AngleToVector2(_transform.localEulerAngles.z,10f); //NOTE: use _destination as a pre-computed velocity
				
				_anim.SetInteger(GL.anim,23);
				PT2.sound_g.PlayUncommonSfx("bug_b4_leap",_transform.position,1f,0.25f,GL.M_RandomPitch(1f,0.1f));
				
				// _spd counts finished loops of the charge, and two are allowed before slowing
				// down.
				_spd = 0;
				StateFn = _AvidFlyCharge_STATE;
				break;
				
			case AVIAD_STATE.DESUMMONED:
				
				_anim.SetInteger(GL.anim,22);
				
				if(_my_looping_audio != null)
				{
					// The volume fades and _AviadDesummonedState releases the sound after 0.2
					// seconds.
					_my_looping_audio.AdjustVolumeGradually(0f,10f);
				}
				
				_hitbox.Deactivate();
				
				StateFn = _AviadDesummonedState;
				break;
		}
	}
	
	/// <summary>
	/// Leaves a carcass mirrored to match the root's x scale, then returns to the pool.
	/// </summary>
	void _AviadDesummonedState()
	{
		if(_wait_time > 0.2f)
		{
			if(_my_looping_audio != null)
			{
				_my_looping_audio.Release();
				_my_looping_audio = null;
			}
			
			PT2.item_gen.CreateCarcass(-91,_transform.position,Vector2.up,true,transform.localScale.x < 0f);
			
			this.gameObject.Recycle();
		}
	}
	
	/// <summary>
	/// Checks the player distance every 0.25 seconds and deploys within 8 units; a hit or a 911 or
	/// 912 event also deploys it early.
	/// </summary>
	void _AviadHangIdle_STATE()
	{
		if(_wait_time < 0.25f) return;
		_wait_time = 0;
		
		float dist = Vector3.Distance(PT2.gale_script.GetTransform().position,_transform.position);
		
		if(dist < 8f)
		{
			_AviadGoToState(AVIAD_STATE.DEPLOY);
		}
	}
	
	/// <summary>
	/// Phase 0 waits half a second, puffs clouds under both sides and sets a downward velocity of
	/// 3. Phase 1 drifts, losing 5% of its speed each tick (for example 3 becomes about 1.08 after
	/// 20 ticks), then turns to aiming at 1.375 seconds.
	/// </summary>
	void _AviadDeploy_STATE()
	{
		if(_misc_count == 0) //suspended in this state and lock all other updates in main function while it generates particles
		{
			if(_wait_time > 0.5f)
			{
				_misc_count = 1;
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x - 0.5f,_transform.position.y - 0.625f,0),-1,0.7f * Vector2.one,DIRECTION.LEFT,GL.white_color,false);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x + 0.5f,_transform.position.y - 0.625f,0),-1,0.7f * Vector2.one,DIRECTION.RIGHT,GL.white_color,false);
				
				_velocity = new Vector2(0,-3f);
			}
			
			return;
		}
		
		_transform.Translate(Time.deltaTime * _velocity);
		_velocity = _velocity * 0.95f;

		if(_wait_time > 1.375f)
		{
			if(_transform.localScale.x < 0f)
			{
				_transform.localScale = Vector3.one;
				_transform.localEulerAngles = new Vector3(0,0,180f);
				_sprite.transform.localScale = GL.flipped_y;
			}
			
			_AviadGoToState(AVIAD_STATE.FLYING_AIMING);
		}
	}

	/// <summary>
	/// Turns up to 4 degrees per tick toward the player while backing away along the heading. The
	/// speed starts at 15 and falls linearly to zero over 1.375 seconds, so it is 7.5 halfway.
	/// </summary>
	void _AviadRecover_STATE()
	{
		_Helper_PointAviadAtPlayer(4f);
		
		_destination = GL.M_AngleToVector2(_transform.localEulerAngles.z,15f); 
		float factor = (1f - (this._wait_time/(1.375f)));
		_transform.position = _transform.position + (-1 * factor * Time.deltaTime * _destination);

		if(_wait_time > 1.375f)
		{
			_AviadGoToState(AVIAD_STATE.FLYING_AIMING);
		}
	}
	
	/// <summary>
	/// Turning is limited to 0 degrees, so it keeps its heading and only refreshes the sprite flip.
	/// It glides forward at 10 times the same falling factor and puffs a cloud every 7 ticks during
	/// the first half second.
	/// </summary>
	void _AviadSlow_STATE()
	{
		_misc_count++;
		if(_misc_count % 7 == 0 && _wait_time < 0.5f)
		{
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,_transform.position,-1,0.7f * Vector2.one,DIRECTION.NONE,GL.white_color,false);
		}
		
		_Helper_PointAviadAtPlayer(0f);
		
		float factor = (1f - (this._wait_time/(1.375f)));
		
		_destination = GL.M_AngleToVector2(_transform.localEulerAngles.z,factor * 10f);
		_transform.position = _transform.position + (Time.deltaTime * _destination);
		
		if(_wait_time > 1.375f)
		{
			_AviadGoToState(AVIAD_STATE.FLYING_AIMING);
		}
	}
	
	/// <summary>
	/// Tracks the player at 4 degrees per tick for 1.5 seconds, then attacks.
	/// </summary>
	void _AviadFlyAim_STATE()
	{
		_Helper_PointAviadAtPlayer(4);
		
		if(_wait_time > 1.5f)
		{
			_AviadGoToState(AVIAD_STATE.FLYING_ATK);
		}
	}
	
	/// <summary>
	/// Phases via _misc_count: 0 is a one-second wind-up creeping backwards at 1 unit per second, 1
	/// is a 0.25 second hold that fires the hitbox, 2 is a straight dash at 30 units per second for
	/// a second, and 3 is a curving loop. After the first loop it dashes again; after the second,
	/// with _spd at 2, it slows down.
	/// </summary>
	void _AvidFlyCharge_STATE()
	{
		// During the dash or loop a hitbox that is no longer active and enabled ends the attack
		// with a pierce recoil.
		if(_misc_count == 2 || _misc_count == 3)
		{
			if(!_hitbox.isActiveAndEnabled)
			{
				_AviadGoToState(AVIAD_STATE.PIERCE_RECOVER);
				return;
			}
		}
		
		if(_misc_count == 0)
		{
			_Helper_PointAviadAtPlayer(0);
			
			_transform.position = _transform.position + (-0.1f * Time.deltaTime * _destination);
			
			if(_wait_time > 1f)
			{
				_misc_count = 1;//next state
				_wait_time = 0;
				
				PT2.juicer.J_ShakeZero(_sprite.transform,0.25f,0.0625f);
				PT2.sound_g.PlayUncommonSfx("bug_b4_leap",_transform.position,1f,0.25f,GL.M_RandomPitch(1.2f,0.1f));
			}
		}
		else if(_misc_count == 1)
		{
			_Helper_PointAviadAtPlayer(0);
			
			if(_wait_time > 0.25f) //burst
			{
				_wait_time = 0;
				_misc_count = 2;
				
				_destination = GL.M_AngleToVector2(_transform.localEulerAngles.z,10f); //NOTE: set the _destination as a pre-calculated velocity

				// The hitbox stays on with no practical time limit until _AviadGoToState turns it
				// off on leaving this state.
				_hitbox.Activate(float.MaxValue);

				PT2.sound_g.PlayUncommonSfx("bee_die",_transform.position,1f,0.25f,GL.M_RandomPitch(1.2f,0.1f));
				_my_looping_audio.ChangeAudioProperties(1f,1f,1.5f);
			}
		}
		else if(_misc_count == 2) //charge
		{
			_transform.position = _transform.position + (3f * Time.deltaTime * _destination);
			
			if(_wait_time > 1f)
			{
				_misc_count = 3;
				_wait_time = 0;
				
				_fx_count = 0;
				
				PT2.sound_g.PlayUncommonSfx("crow_swoop",_transform.position,1f,0.25f,GL.M_RandomPitch(1.2f,0.1f));
			}
		}
		
		// This is a separate if rather than an else-if, so the tick that switches from dash to
		// loop also runs the first loop step with _wait_time at 0.
		if(_misc_count == 3) //looping
		{
			_fx_count++;
			
			if(_fx_count % 7 == 0)
			{
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,_transform.position,-1,0.7f * Vector2.one,DIRECTION.NONE,GL.white_color,false);
			}
			
			// The allowed turn grows from 4 to 8 degrees per tick across the loop.
			float turn_limit = 4f * (_wait_time + 1);
			_Helper_PointAviadAtPlayer(turn_limit);
			
			// Speed follows the sine: at t=0 the factor is 1, normalised to 1, giving 30 units per
			// second. At t=0.5 the sine is -1, normalised to 0.2, giving 6. At t=1 it is back to
			// 1, so the next dash leaves at full speed on the new heading.
			float factor =  Mathf.Sin((0.5f + _wait_time*2f) * Mathf.PI);
			float normalized_factor = (1.5f + factor)/(2.5f);
			
			_destination = GL.M_AngleToVector2(_transform.localEulerAngles.z,10f * normalized_factor);
			
			_transform.position = _transform.position + (3f * Time.deltaTime * _destination);

			if(_wait_time > 1f)
			{
				_spd++;
				
				if(_spd > 1.9f)
				{
					PT2.sound_g.PlayUncommonSfx("crow_swoop",_transform.position,1f,0.25f,GL.M_RandomPitch(0.8f,0.1f));
					_AviadGoToState(AVIAD_STATE.SLOW_DOWN);
				}
				else
				{
					_misc_count = 2;
					_wait_time = 0;
				}
			}
		}
	}
	
	/// <summary>
	/// Mathf.MoveTowardsAngle handles the wrap past 360. The sprite is flipped in y when the
	/// heading is within 90 degrees of 180; for example, 170 gives a difference of 10 and is
	/// flipped, which keeps the body upright while flying leftward.
	/// </summary>
	void _Helper_PointAviadAtPlayer(float allowed_degrees_of_turn)
	{
		Vector3 player_position = PT2.gale_script.GetTransform().position;
		
		float angle_towards_player = GL.M_Vector2ToAngle(player_position - _transform.position);
		float angle_now = _transform.localEulerAngles.z;
		
		float rotation_angle = Mathf.MoveTowardsAngle(angle_now,angle_towards_player,allowed_degrees_of_turn);
		
		_transform.localEulerAngles = new Vector3(0,0,rotation_angle);

		bool flipped_in_y = Mathf.Abs(Mathf.DeltaAngle(_transform.localEulerAngles.z,180f)) < 90f;
		
         _sprite.transform.localScale = flipped_in_y ? GL.flipped_y : Vector3.one;
	}
	
	#endregion
	
	#region Cave Bat State Methods
	//All 'update methods' below begin with '_' and are assigned to a delegate
	
	private void _CaveBatIdle()
	{
		// Checks four times a second and wakes within 5 units.
		if(_wait_time < 0.25f) return;
		_wait_time = 0;
		
		float dist = Vector3.Distance(PT2.gale_script.GetTransform().position,_transform.position);
		
		if(dist < 5f)
		{
			_wait_time = 0;
			_anim.SetInteger(GL.anim,1);
			PT2.sound_g.PlayUncommonSfx("bat_wake",_transform.position,1f,0.4f,1f);
			
			StateFn = _CaveBatWaking;
		}
	}
	
	/// <summary>
	/// After a one-second wake-up it locks in a velocity of 6 times GL.M_Vector2MakeSum1 of the
	/// offset to the player's position at that instant, faces that way and arms its hitbox; it
	/// never re-aims afterwards.
	/// </summary>
	private void _CaveBatWaking()
	{
		if(_wait_time > (1f))
		{
			_anim.SetInteger(GL.anim,2);
			
			_velocity = 6f * GL.M_Vector2MakeSum1(PT2.gale_script.GetTransform().position - this._transform.position);
			_transform.localScale = _velocity.x > 0 ? GL.flipped_x : Vector3.one;
			
			_hitbox.Activate(50f);
			
			_misc_count = 0;
			
			StateFn = _CaveBatFlying;
		}
	}
	
	private void _CaveBatFlying()
	{
		_transform.Translate(Time.deltaTime * _velocity);
		
		_misc_count++;
		
		if(_misc_count < 0) return; //pulls back from colliding with the water for a few frames before starting to check for it
		
		// The probe looks four ticks ahead along the velocity. After a bounce the counter goes to
		// -1, so the next probe happens five ticks later, once it passes 3 again.
		if(_misc_count > 3) //waits until [some distance] frames have passed to check for water colliders
		{
			Vector2 next_loc = new Vector2(_transform.position.x + 4 * Time.deltaTime * _velocity.x,_transform.position.y + 4 * Time.deltaTime * _velocity.y);
			
			if(Physics2D.OverlapPoint(next_loc,GL.mask_WATER))
			{
				_misc_count = -1; //only check once -1 frames have gone by again
				// Only the vertical part turns upward, so the bat bounces off water while keeping
				// its horizontal speed.
				_velocity.y = Mathf.Abs(_velocity.y);
				
				GL.E_GenerateWaterSplash(_transform.position,0,true,141,1f,0.4f,DIRECTION.UP);
			}
		}
	}
	
	#endregion
	
	#region Jelly State Methods
	
	//NOTE: all methods below beginning with an underscore and are assigned to function pointers, STATE enum would have been a deprecated way of doing it
	
	//NOTE: this method changes states if it determines conditions to, if it does, it returns true
	bool _JellyAttemptStateChange(string state_name,bool force_state_change = false)
	{
		// _wait_time is cleared even when no change happens, which is how callers throttle
		// repeated attempts. A jelly between 5 and 6 units from the player neither starts nor
		// stops flapping. An unknown state_name returns false.
		_wait_time = 0;
		
		Vector3 gale_pos = PT2.gale_script.GetTransform().position;
		
		switch(state_name)
		{
			case "flapping":
			
				if(force_state_change || Vector2.Distance(gale_pos,_transform.position) < 5f)
				{
					hp++;
					
					_anim.SetInteger(GL.anim,12);
					
					// It flees away from the player with up to 1.5 units of random offset on each
					// axis, scaled to 5 times GL.M_Vector2MakeSum1 of that offset. Each successful
					// flap also raises hp toward the random-wander threshold.
					_velocity = new Vector2(_transform.position.x - gale_pos.x - 1.5f + 3 * Random.value,_transform.position.y - gale_pos.y - 1.5f + 3 * Random.value);
					_velocity = 5 * GL.M_Vector2MakeSum1(_velocity);
					
					_wait_time = 0;
					
					if(Random.value < 0.5f)
					{
						PT2.sound_g.PlayUncommonSfx("jelly_move",_transform.position,1f,0.2f,GL.M_RandomPitch(1f,0.1f),0.15f);
					}
					
					StateFn = _STATE_JellyFlapping;
					_misc_count = 0;
					
					return true;
				}
				
				break;
				
			case "floating":
			
				if(force_state_change || Vector2.Distance(gale_pos,_transform.position) > 6f)
				{
					_anim.SetInteger(GL.anim,13);
					
					StateFn = _STATE_JellyFloating;
					_misc_count = 0;
					
					return true;
				}
				
				break;
		}
		
		return false;
	}
	
	//Gale has not triggered Jellyroid yet
	void _STATE_JellyIdle()
	{
		// 2/2 is integer division, so this checks once per second for the player within 5 units.
		if(_wait_time < (2/2)) return;
		
		_JellyAttemptStateChange("flapping"); //this method tries to change state if conditions are met		
		_wait_time = 0;
	}
	
	//This is the 'alert mode' of the jellyroid
	void _STATE_JellyFlapping()
	{
		// Straightens toward 0 degrees at 3 degrees per tick. On ticks 20, 40, 60, 80 and 100 it
		// tries to flap again, re-aiming away from a nearby player. Past tick 100 it calms to
		// floating only if the player is over 6 units away.
		_sprite.transform.localEulerAngles = new Vector3(0,0,Mathf.MoveTowardsAngle(_sprite.transform.localEulerAngles.z,0f,3f)); //orients to face down
		
		_transform.Translate(Time.deltaTime * _velocity);
		
		_misc_count++;
		
		if(_misc_count == 20 || _misc_count == 40 || _misc_count == 60 || _misc_count == 80 || _misc_count == 100)
		{
			_JellyAttemptStateChange("flapping",false);
		}
		
		if(_misc_count > 100) //resets count and switches states
		{
			_misc_count = 0;
			
			_JellyAttemptStateChange("floating",false); //attempts to change state but doesn't force it
		}
				
		// The water probe is skipped on the tick the counter resets and while it is negative.
		// After a bounce, -50 also delays the next re-aim by 70 ticks.
		if(_misc_count > 0)
		{
			Vector2 below = new Vector2(_transform.position.x,_transform.position.y- 0.5f);
			
			if(Physics2D.OverlapPoint(below,GL.mask_WATER))
			{
				_misc_count = -50;
				_velocity.y = Mathf.Abs(_velocity.y);
				
				GL.E_GenerateWaterSplash(_transform.position,0,true,141,1f,0.4f,DIRECTION.UP);
			}
		}
	}
	
	//This is the 'idle mode' of the jellyroid
	void _STATE_JellyFloating()
	{
		// Velocity decays 1% per tick and is only replaced after tick 100, so a jelly entering
		// this state first coasts on its old flap speed.
		_velocity = _velocity * 0.99f;
		_transform.Translate(Time.deltaTime * _velocity);
		
		_misc_count++;
		
		if(_misc_count == 20 || _misc_count == 40 || _misc_count == 60 || _misc_count == 80 || _misc_count == 100)
		{
			_JellyAttemptStateChange("flapping",false);
		}
		
		if(_misc_count > 100)
		{
			_misc_count = 0;
			
			// For example, a jelly spawned with hp 2 that flapped once has hp 3 and wanders at
			// random. Otherwise it heads home with plus or minus 4 units of jitter.
			if(hp > 2) //moves randomly
			{
				_velocity = new Vector2(-4 + 8 * Random.value,-4 + 8 * Random.value);
			}
			else //biases movement towards home destination
			{
				_velocity = new Vector2(_destination.x - _transform.position.x - 4 + 8f * Random.value,_destination.y - _transform.position.y - 4 + 8f * Random.value);
			}
			
			_velocity = 2 * GL.M_Vector2MakeSum1(_velocity); 
		}
	}
	
	#endregion
	
	#region Bull-Bees state methods
	/// <summary>
	/// Moves at 4 units per second. Vector3.MoveTowards lands exactly on the target, so the exact
	/// zero-distance test is reached.
	/// </summary>
	private void _Bee_Travel()
	{
		_transform.position = Vector3.MoveTowards(_transform.position,_destination,4f * Time.deltaTime);
		
		if(Vector3.Distance(_transform.position,_destination) == 0)
		{
			_wait_time = 0;
			
			PT2.juicer.J_RotateSineWobble(_sprite.transform,1f,15f,2,false);
			StateFn = _Bee_Idle;
		}
	}
	
	#endregion
	
	#region Slug Enemy State Methods
	//Sticks in its animation until hit with augment or until animation completes
	void _Slug_Travel()
	{
		// The return value of GL.C_MoveTowards is treated as the distance left. On arrival the
		// slug pauses, re-arms its hitbox, swaps endpoints and faces the new target before
		// waiting.
		float dist_remaining = GL.C_MoveTowards(_transform,_destination,_spd);
		
		if(dist_remaining < 0.01f)
		{
			_anim.SetInteger(GL.anim,9);
			
			_wait_time = 0;
			
			_hitbox.Activate(500f);
			
			PT2.sound_g.PlayUncommonSfx("p1_slug",_transform.position,1f,0.6f,0.9f);
			
			_Slug_ReverseDirection();
			StateFn = _Slug_Wait;
		}
	}
	
	/// <summary>
	/// Pauses two seconds after arriving or after a blocked hit, then resumes travel.
	/// </summary>
	void _Slug_Wait()
	{
		if(_wait_time > 2f)
		{
			_anim.SetInteger(GL.anim,8);
			
			_hitbox.Activate(500f);
			
			StateFn = _Slug_Travel;
		}
	}
	
	/// <summary>
	/// Swapping makes _destination the new target and _velocity the endpoint just left; facing is
	/// then recomputed from the swapped values.
	/// </summary>
	void _Slug_ReverseDirection()
	{
		Vector3 swap = _destination;
		_destination = _velocity;
		_velocity = swap;
		
		_FaceSlugDirection();
	}
	
	#endregion
	
	#region Bee Enemy State Methods

	/// <summary>
	/// Rests 1.5 seconds at each waypoint.
	/// </summary>
	void _Bee_Idle()
	{
		if(_wait_time > 1.5f)
		{
			_BeeGetNextDestination();
			StateFn = _Bee_Travel;
		}
	}
	
	/// <summary>
	/// Rises at 1 unit per second. After a second it fixes a per-tick displacement of 8 times the
	/// tick time toward the player, which is 8 units per second at a constant timestep. The random
	/// restart of _wait_time means the following charge lasts 1.0 to 1.5 seconds.
	/// </summary>
	void _Bee_AngeredWait()
	{
		_transform.position = _transform.position + new Vector3(0,1f * Time.deltaTime,0);
		_Bee_EmitAngerParticles();
		
		if(_wait_time > 1f)
		{
			Vector3 direction_to_gale = GL.M_Vector3MakeSum1(PT2.gale_script.GetTransform().position - _transform.position);
			
			_velocity = direction_to_gale * (8f * Time.deltaTime);
			
			_wait_time = 0.5f * Random.value;
			
			_transform.localScale = _velocity.x > 0 ? GL.flipped_x : Vector3.one;
			
			_anim.speed = 2;
			
			PT2.sound_g.PlayUncommonSfx("bee_charge",_transform.position,1f,0.4f,GL.M_RandomPitch(1f,0.1f));
			
			_hitbox.Activate(10);
			_hitbox.DoNotHarmLayer(GL.num_layer_LIFTABLE);
			StateFn = _Bee_AngeredCharge;
		}
	}
	
	void _Bee_AngeredCharge()
	{
		_transform.position = _transform.position + new Vector3(_velocity.x,_velocity.y,0);
		_Bee_EmitAngerParticles();
		
		// The random restart means the next wait lasts 0.5 to 1 second before charging again, so
		// the bee keeps alternating between the two angered states.
		if(_wait_time > 1.5f)
		{
			_wait_time = 0.5f * Random.value;
			
			_anim.speed = 1;
			
			_hitbox.Activate(10);
			_hitbox.DoNotHarmLayer(GL.num_layer_LIFTABLE);
			StateFn = _Bee_AngeredWait;
		}
	}
	
	/// <summary>
	/// hp is borrowed as a tick counter here, giving a red cloud every 13 ticks. _BeeAttackResult
	/// sets it back to 0 before reusing it as a waypoint index.
	/// </summary>
	void _Bee_EmitAngerParticles()
	{
		hp++;
		
		if(hp > 12)
		{
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x,_transform.position.y + 0.6f,0),-1,0.5f * Vector2.one,DIRECTION.UP,"ff0000",false);
			hp = 0;
		}
	}
	
	/// <summary>
	/// Cycles through the comma-separated vectors in _instruction, wrapping when the index runs
	/// past the end. With three entries hp goes 0, 1, 2, then wraps to 0. The hitbox is re-armed
	/// each time.
	/// </summary>
	void _BeeGetNextDestination()
	{
		_hitbox.Activate(50f);
		_hitbox.DoNotHarmLayer(GL.num_layer_LIFTABLE);
		
		string[] loc_list = _instruction.Split(',');
		
		if(hp >= loc_list.Length) hp = 0;
		
		_destination = PT2.GIS_ParseVec(loc_list[hp]);
		
		hp++;
		
		if(_type == VARMINT_TYPE.BULL_BEE)
		{
			_transform.localScale = _destination.x > _transform.position.x ? GL.flipped_x : Vector3.one;	
		}
	}
	
	/// <summary>
	/// _velocity holds the other patrol endpoint, so matching x values within 0.1 means a vertical
	/// run. For vertical runs, hp 3 (right-wall slugs) uses rotations mirrored from the other
	/// orientations. Horizontal runs clear the rotation and face the sprite by the target's side.
	/// </summary>
	void _FaceSlugDirection()
	{
		if( Mathf.Abs(_destination.x - _velocity.x) < 0.1f) //if destination x and old destination x are the same, ie going vertical
		{
			if(hp == 3) //normal vertical to vertical
			{
				if(_destination.y > _transform.position.y) //going up
				{
					_sprite.transform.localEulerAngles = new Vector3(0,0,270);
					_transform.localScale = GL.flipped_x;
				}
				else
				{
					_sprite.transform.localEulerAngles = new Vector3(0,0,90);
					_transform.localScale = Vector3.one;
				}
			}
			else
			{
				if(_destination.y > _transform.position.y) //going up
				{
					_sprite.transform.localEulerAngles = new Vector3(0,0,90);
					_transform.localScale = GL.flipped_x;
				}
				else
				{
					_sprite.transform.localEulerAngles = new Vector3(0,0,270);
					_transform.localScale = Vector3.one;
				}
			}
			
		}
		else
		{
			_sprite.transform.localEulerAngles = Vector3.zero; //else, reset rotation to zero
			
			if(_destination.x > _transform.position.x) //going right
			{
				_transform.localScale = Vector3.one;
			}
			else  //going left
			{
				_transform.localScale = GL.flipped_x;
			}
		}

	}
	
	#endregion
	
	/// <summary>
	/// Only "desummon" is handled, and only by shield drones and Aviads. The drone disarms and
	/// starts falling with a small downward speed; the Aviad fades out through its DESUMMONED
	/// state.
	/// </summary>
	public void InformStringEvent(string message)
	{
		if(message == "desummon")
		{
			if(_type == VARMINT_TYPE.SHIELD_DRONE)
			{
				_spd = -0.35f;
				_wait_time = 0;
				
				_hitbox.Deactivate();
				
				PT2.juicer.J_ShakeZero(_sprite.transform,0.25f,0.0625f);
				
				StateFn = _STATE_ShieldDroneTurningOff;
			}
			else if(_type == VARMINT_TYPE.AVIAD)
			{
				_AviadGoToState(AVIAD_STATE.DESUMMONED);
			}
		}
	}
	
	/// <summary>
	/// Handles animation and ally signals by number. 833 angers a bee that is not already charging.
	/// 911 and 912 wake sleeping bats, idle or floating jellies and hanging Aviads. 100 sets
	/// animation 24 whatever the kind.
	/// </summary>
	public void InformEvent(int event_id)
	{
		switch(event_id)
		{
			case 833: //Bee animation signaling TIME for recovery

				if(_type == VARMINT_TYPE.BULL_BEE)
				{
					if(StateFn != _Bee_AngeredCharge && StateFn != _Bee_AngeredCharge)
					{
						//NOTE: Originally recovery wait was visualized by shrinking the bee's collider size and therefore absorb applied physical damage. But there were jumping issues with VI's final attack that robbed the player of damage upon that final attack so I changed this workaround to turning off its layer momentarily
						gameObject.layer = GL.num_layer_IGNORE;
						
						PT2.juicer.J_ShakeZero(_sprite.transform,0.5f,0.0625f);
						
						_anim.SetInteger(GL.anim,7);
						// Gives the first angered wait a length of 0.5 to 1 second.
						_wait_time = 0.5f * Random.value; //give some variance in wait times
						
						StateFn = _Bee_AngeredWait;
					}
				}
				
				break;
			
			case 911: case 912: //when Gale first starts super sonic or when the bat takes damage.

				if(_type == VARMINT_TYPE.CAVE_BAT)
				{
					// Only a sleeping bat reacts; waking, flying or dead bats ignore the alert.
					if(StateFn != _CaveBatIdle) return;
					
					_wait_time = 0;
					_anim.SetInteger(GL.anim,1);
					PT2.sound_g.PlayUncommonSfx("bat_wake",_transform.position,1f,0.4f,1f);
					StateFn = _CaveBatWaking;
				}
				else if(_type == VARMINT_TYPE.JELLYROID)
				{
					if(StateFn == _STATE_JellyIdle || StateFn == _STATE_JellyFloating)
					{
						_JellyAttemptStateChange("flapping",true); //forces state change
					}
				}
				else if(_type == VARMINT_TYPE.AVIAD) //super sonic or amulet of the storm
				{
					if(StateFn == _AviadHangIdle_STATE)
					{
						_AviadGoToState(AVIAD_STATE.DEPLOY);
					}
				}
			
				break;
			case 100:
				_anim.SetInteger(GL.anim,24);
				break;
		}
	}
	
	void _Exit()
	{
		this.gameObject.Recycle();
	}
	
	/// <summary>
	/// Returns true when the handler finished the enemy or, for the bee, reset it, and false when
	/// it survived, blocked or was already recycled.
	/// </summary>
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		if(_type == VARMINT_TYPE.CAVE_BAT)
		{	
			return _CaveBatAttackResult(attack_result);
		}
		else if(_type == VARMINT_TYPE.BULL_BEE)
		{
			return _BeeAttackResult(attack_result);
		}
		else if(_type == VARMINT_TYPE.SLUG)
		{
			return _SlugAttackResult(attack_result);
		}
		else if(_type == VARMINT_TYPE.KRILL)
		{
			return _KrillAttackResult(attack_result);
		}
		else if(_type == VARMINT_TYPE.AVIAD)
		{
			return _AviadAttackResult(attack_result);
		}
		else if(_type == VARMINT_TYPE.JELLYROID)
		{
			return _JellyAttackResult(attack_result);
		}
		
		return _ShieldDroneAtkResult(attack_result);
	}
	
	#region Attack Result Methods
	
	/// <summary>
	/// The recycled guard stops a second hit in the same tick from spawning another carcass. A
	/// flame hit leaves a cooked carcass, and the looping audio is released before recycling.
	/// </summary>
	private bool _KrillAttackResult(Hurtbox.AttackResult attack_result)
	{
		if(ObjectPool.IsARecycled(gameObject)) return false;
		
		PT2.item_gen.DisplayNumber(_transform.position,attack_result.final_damage_transferred,DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
		
		PT2.sound_g.PlayUncommonSfx("bat_death",_transform.position,1f,0.2f,1.24f,0.15f);
		
		if(_my_looping_audio != null)
		{
			_my_looping_audio.Release();
			_my_looping_audio = null;
		}
		
		if(attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
		{
			PT2.item_gen.CreateCarcass(-49,_transform.position,attack_result.knock_back,false,false,"P1_COOKED_KRILL");
		}
		else
		{
			PT2.item_gen.CreateCarcass(-49,_transform.position,attack_result.knock_back,false,false,"P1_KRILL");
		}
		
		gameObject.Recycle();
		
		return true;
	}

	private bool _JellyAttackResult(Hurtbox.AttackResult attack_result)
	{
		if(ObjectPool.IsARecycled(gameObject)) return false;
		
		PT2.item_gen.DisplayNumber(_transform.position,attack_result.final_damage_transferred,DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
		
		PT2.sound_g.PlayUncommonSfx("jelly_death",_transform.position,1f,0.2f,GL.M_RandomPitch(1f,0.1f),0.15f);
		PT2.juicer.J_SparkLight(Color.cyan,_transform.position,0.3f,4,5f,3f,-2f);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL,_transform.position,4,0.5f * Vector2.one,DIRECTION.NONE,"4fccff",false);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_BIG,_transform.position,2,0.5f * Vector2.one,DIRECTION.NONE,"4fccff",false);
		
		// The light is detached first so it returns to its own pool instead of going away with the
		// jelly.
		Light l = this.GetComponentInChildren<Light>();
		
		if(l)
		{
			l.transform.parent = null;
			l.Recycle();
		}
		
		// Runs the defeat command given at spawn, or without one records the defeat under the object
		// code so the save knows this jelly is gone.
		PT2.save_file.OC_WriteAndDoGisCmd(_object_code,_defeated_GIS,_transform.position);
		
		gameObject.Recycle();
		
		// The position is still readable after Recycle, so loot and the alert use the spot where
		// the jelly died. The 911 alert wakes nearby allies through InformEvent.
		PT2.item_gen.DropLoot(_transform.position,"P1_JELLY",true);
		
		GL.E_AlertNearbyAllies(911,_transform.position,new Vector2(15f,13f));
		
		return true;
	}

	/// <summary>
	/// For example, 20 hp hit for 8 leaves 12 and returns false. Only a hit that takes hp to zero
	/// or below records the defeat, leaves a carcass and recycles.
	/// </summary>
	private bool _ShieldDroneAtkResult(Hurtbox.AttackResult attack_result)
	{
		hp-= attack_result.final_damage_transferred;
		
		if(hp > 0) return false;
		
		if(ObjectPool.IsARecycled(gameObject)) return false;
		
		//NOTE: only awarded after beating this enemy
		PT2.save_file.OC_WriteAndDoGisCmd(_object_code,null,_transform.position);
		
		PT2.item_gen.CreateCarcass(-90,_transform.position,1.1f * attack_result.knock_back,false);
		
		gameObject.Recycle();
		
		return true;
	}

	/// <summary>
	/// Any damage kills a bat. One killed while still asleep first alerts neighbours in a 10 by 8
	/// area so they wake.
	/// </summary>
	private bool _CaveBatAttackResult(Hurtbox.AttackResult attack_result)
	{
		if(ObjectPool.IsARecycled(gameObject)) return false;
		
		if(StateFn == _CaveBatIdle)
		{
			GL.E_AlertNearbyAllies(911,_transform.position,new Vector2(10f,8f));
		}
		
		PT2.save_file.OC_WriteAndDoGisCmd(_object_code,null,_transform.position);
		
		PT2.item_gen.DisplayNumber(_transform.position,attack_result.final_damage_transferred,DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
		PT2.sound_g.PlayUncommonSfx("bat_death",_transform.position,1f,0.4f,1f);
		PT2.item_gen.CreateCarcass(-1,_transform.position,1.5f * attack_result.knock_back,false,false,"P1_CAVE_BAT");
		
		gameObject.Recycle();
		
		return true;
	}

	private bool _AviadAttackResult(Hurtbox.AttackResult attack_result)
	{
		if(ObjectPool.IsARecycled(gameObject)) return false;
		
		// Flame doubles the damage before hp is reduced; for example 4 becomes 8, taking 12 hp to
		// 4, and is shown in red.
		if(attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
		{
			attack_result.final_damage_transferred *= 2; //double damage
			
			PT2.item_gen.DisplayNumber(_transform.position,attack_result.final_damage_transferred,DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
		}
		else
		{
			PT2.item_gen.DisplayNumber(_transform.position,attack_result.final_damage_transferred,DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
		}
		
		hp -= attack_result.final_damage_transferred;
		
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL,_transform.position,2,Vector2.one,DIRECTION.NONE,"4dd260",false);
		
		if(StateFn == _AviadHangIdle_STATE)
		{
			GL.E_AlertNearbyAllies(911,_transform.position,new Vector2(10f,8f));
		}
		
		// A surviving Aviad recoils through PIERCE_RECOVER, which also ends any charge in progress
		// and disarms its hitbox.
		if(hp > 0)
		{
			PT2.sound_g.PlayUncommonSfx(Random.value < 0.5f ? "bug_pain" : "bug_pain2",_transform.position,1f,0.25f,GL.M_RandomPitch(1f,0.1f));
			_AviadGoToState(AVIAD_STATE.PIERCE_RECOVER);
			
			return false;
		}
		
		if(_my_looping_audio != null)
		{
			_my_looping_audio.Release();
			_my_looping_audio = null;
		}
		
		PT2.save_file.OC_WriteAndDoGisCmd(_object_code,_defeated_GIS,_transform.position);
		
		PT2.sound_g.PlayUncommonSfx("bug_death",_transform.position,1f,0.25f,GL.M_RandomPitch(1f,0.1f));
		PT2.item_gen.CreateCarcass(-82,_transform.position,1.4f * attack_result.knock_back,true,attack_result.knock_back.x < 0f,"P1_BUG_AVIAD");
		
		gameObject.Recycle();
		
		return true;
	}
	
	/// <summary>
	/// The bee never stays dead. It alerts bees in a 25 by 22 area with 833, drops a carcass, then
	/// moves 50 units up and restarts its waypoint cycle from the first entry on the ENEMY layer.
	/// </summary>
	private bool _BeeAttackResult(Hurtbox.AttackResult attack_result)
	{
		GL.E_AlertNearbyAllies(833,_transform.position,new Vector2(25f,22f));
		
		PT2.item_gen.DisplayNumber(_transform.position,attack_result.final_damage_transferred,DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
		
		PT2.item_gen.CreateCarcass(-2,_transform.position,1.5f * attack_result.knock_back,false,false,"P1_BEE");
		
		if(_defeated_GIS != null) //SPECIAL: if this is the boss bee, handle OC(S) separately
		{	
			PT2.save_file.OC_WriteAndDoGisCmd(_object_code,_defeated_GIS,_transform.position);
			// Clearing the command makes the special defeat handling run once, however many times
			// the bee respawns.
			_defeated_GIS = null;
		}
		
		for(int i = 0; i < 5; i++)
		{
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE,GL.M_GetLocationWithDevi(_transform.position,Vector2.one),3,GL.M_GetRandomVec2(1f,false),DIRECTION.NONE,"fff799",false);
		}
		
		PT2.sound_g.PlayUncommonSfx("bee_die",_transform.position,1f,0.4f,GL.M_RandomPitch(1f,0.1f));
		
		_anim.SetInteger(GL.anim,6);
		
		hp = 0;
		
		_BeeGetNextDestination();
		
		StateFn = _Bee_Travel;
		
		_transform.position = new Vector3(_transform.position.x,_transform.position.y + 50f,_transform.position.z);
		
		gameObject.layer = GL.num_layer_ENEMY;
		
		return true;
	}
	
	private bool _SlugAttackResult(Hurtbox.AttackResult attack_result)
	{
		// Only damage above 1 gets through the armour. Loot drops the first time for this object
		// code, and the slug bursts into two carcass pieces. Weaker hits show a zero, turn the
		// slug around and make it wait two seconds.
		if(attack_result.final_damage_transferred > 1)
		{
			if(!PT2.save_file.POC_Exists(_object_code))
			{
				PT2.item_gen.DropLoot(_transform.position,"P1_METAL_SLUG",true);
				PT2.save_file.POC_Write(_object_code);
			}
			
			PT2.item_gen.DisplayNumber(_transform.position,1,DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
			
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,_transform.position,2,Vector2.one,DIRECTION.UP);
			
			PT2.sound_g.PlayUncommonSfx("p1_zombot_shutoff",_transform.position,1f,0.5f,GL.M_RandomPitch(0.7f,0.1f));
			PT2.sound_g.PlayUncommonSfx("p1_metal_sweetener",_transform.position,1f,0.4f,GL.M_RandomPitch(1.05f,0.05f));
			
			
			PT2.item_gen.CreateCarcass(-66,_transform.position,attack_result.knock_back,true,true);
			PT2.item_gen.CreateCarcass(-66,_transform.position,new Vector2(-10f + 20f * Random.value,-5f + 10 * Random.value + 2* attack_result.knock_back.y),true);

			gameObject.Recycle();
			
			return true;
		}
		else
		{
			PT2.item_gen.DisplaySymbol(_transform.position,DamageNumberLogic.SYMBOL.ZERO,DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL_GRAY);
			PT2.sound_g.PlayUncommonSfx("p1_slug",_transform.position,1f,0.4f,1f,0.75f);
			
			PT2.juicer.J_ShakeZero(_sprite.transform,0.25f,0.03125f);
			
			_anim.SetInteger(GL.anim,9);
			_anim.ForceStateNormalizedTime(0f); //NOTE: otherwise there would be a delay since animator takes a few fixed updates to initialize		
			
			_Slug_ReverseDirection();
			
			_wait_time = 0;
			
			_hitbox.Activate(500f);
			
			StateFn = _Slug_Wait;
		}
		
		return false; 
	}
	
	#endregion
}
