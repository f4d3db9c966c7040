using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The Phalanx boss. It flies between the travel points the level gives it (P_TRAV, each with
/// an attack type) and shells the platforms (P_PLAT) from its mouth barrel: arcing bombs,
/// homing shots, and nests that hatch flying varmints. It registers under the name "phalanx";
/// projectiles and shield drones read its mouth barrel from there.
/// </summary>
public class PhalanxLogic : MonoBehaviour, IOwnHurtbox
{
	enum STATE { WAITING, TRAVELING, ATTACKING, DEFEATED }

	// Travel point types: what the Phalanx does on arriving there.
	const int TRAV_BOMBARD = 0;
	const int TRAV_HOMING = 1;
	const int TRAV_NEST = 2;

	const float TRAVEL_SPEED = 6f;
	const float BOMB_GRAVITY = -30f;
	const int MAX_HP = 300;
	const int MAX_VARMINTS = 4;

	public Transform mouth_barrel_transform;

	Transform _transform;
	SpriteRenderer _sprite;
	Hurtbox _hurtbox;

	STATE _state;
	float _wait_time;
	int _hp;
	string _instruction;
	string _defeated_GIS;
	EnemyHealthHudLogic _my_health_bar;

	List<Vector3> _platform_points = new List<Vector3>();
	List<Vector3> _travel_points = new List<Vector3>();
	List<int> _travel_types = new List<int>();
	int _travel_index;
	int _shots_left;

	void Awake()
	{
		_transform = transform;
		_sprite = GetComponentInChildren<SpriteRenderer>();
		_hurtbox = GetComponentInChildren<Hurtbox>();
		if (mouth_barrel_transform == null)
		{
			foreach (Transform child in _transform)
			{
				if (child.name == "MouthBarrel")
				{
					mouth_barrel_transform = child;
				}
			}
		}
		if (mouth_barrel_transform == null)
		{
			mouth_barrel_transform = _transform;
		}
	}

	/// <param name="instruction">"no_touchy" keeps it from starting the fight on its own; it then
	/// waits to be hit first.</param>
	public void Initialize( bool face_right, string instruction, string defeated_GIS )
	{
		_transform.localScale = face_right ? GL.flipped_x : Vector3.one;
		_instruction = instruction;
		_defeated_GIS = defeated_GIS;
		_hp = MAX_HP;
		_platform_points.Clear();
		_travel_points.Clear();
		_travel_types.Clear();
		_travel_index = 0;
		_my_health_bar = null;
		gameObject.layer = GL.num_layer_ENEMY;
		tag = GL.tag_enemy_ghost;
		if (_hurtbox != null)
		{
			_hurtbox.Activate( true, 0f, 0f );
		}
		_GoToState( STATE.WAITING );
	}

	public void FeedPlatformData( Vector3 platform_point )
	{
		_platform_points.Add( platform_point );
	}

	public void FeedTravelData( Vector3 travel_point, int travel_type )
	{
		_travel_points.Add( travel_point );
		_travel_types.Add( travel_type );
	}

	/// <summary>
	/// Live flying varmints: the shield drones, or (false) the aviads hatched from nests.
	/// </summary>
	public static int NumVarmints( bool count_shield_drones )
	{
		int count = 0;
		foreach (VarmintLogic varmint in Object.FindObjectsOfType<VarmintLogic>())
		{
			if (varmint.IsShieldDrone() == count_shield_drones)
			{
				count++;
			}
		}
		return count;
	}

	void _GoToState( STATE new_state )
	{
		_state = new_state;
		_wait_time = 0f;
		switch (new_state)
		{
			case STATE.ATTACKING:
				int travel_type = _travel_types.Count > 0 ? _travel_types[_travel_index] : TRAV_BOMBARD;
				_shots_left = (travel_type == TRAV_BOMBARD) ? 3 : 1;
				// Below half health it raises a new shield whenever the old one is all destroyed.
				if (_hp < MAX_HP / 2)
				{
					_SummonShieldDrones();
				}
				break;
			case STATE.DEFEATED:
				// Drones still waiting to set off are not sent.
				LeanTween.cancel( gameObject );
				if (_hurtbox != null)
				{
					_hurtbox.Activate( false, 0f, 0f );
				}
				break;
		}
	}

	void Update()
	{
		_wait_time += Time.deltaTime;
		switch (_state)
		{
			case STATE.WAITING: _STATE_Waiting(); break;
			case STATE.TRAVELING: _STATE_Traveling(); break;
			case STATE.ATTACKING: _STATE_Attacking(); break;
			case STATE.DEFEATED: _STATE_Defeated(); break;
		}
	}

	void _STATE_Waiting()
	{
		if (_instruction == "no_touchy")
		{
			return;
		}
		if (Vector2.Distance( PT2.gale_script.GetTransform().position, _transform.position ) < 14f)
		{
			_StartFight();
		}
	}

	void _StartFight()
	{
		_my_health_bar = PT2.item_gen.GetEnemyHealthBar( 0, "ff0000", _hp / (float)MAX_HP, true, false );
		_SummonShieldDrones();
		_GoToState( STATE.TRAVELING );
	}

	/// <summary>
	/// Shield drones circle the Phalanx (their own logic follows it by name); a new ring comes
	/// only once the last one is gone. They set off 0.86 s apart, which puts them about a third of
	/// a turn apart on the orbit.
	/// </summary>
	void _SummonShieldDrones()
	{
		if (NumVarmints( true ) > 0)
		{
			return;
		}
		_SummonOneShieldDrone();
		LeanTween.delayedCall( gameObject, 0.86f, _SummonOneShieldDrone );
		LeanTween.delayedCall( gameObject, 1.72f, _SummonOneShieldDrone );
	}

	void _SummonOneShieldDrone()
	{
		if (_state == STATE.DEFEATED)
		{
			return;
		}
		GameObject drone = PT2.level_builder.CreateObjectAtRuntime( LevelBuildLogic.RUNTIME_OBJ.P1_SHIELD_DRONE, mouth_barrel_transform.position, DIRECTION.NONE );
		drone.GetComponent<VarmintLogic>().InitializeShieldDrone( _transform.localScale.x < 0f );
	}

	void _STATE_Traveling()
	{
		if (_travel_points.Count == 0)
		{
			// Without travel points it fights from where it was placed.
			_GoToState( STATE.ATTACKING );
			return;
		}
		Vector3 goal = _travel_points[_travel_index];
		_transform.position = Vector3.MoveTowards( _transform.position, goal, TRAVEL_SPEED * Time.deltaTime );
		// Faces the player while flying.
		float player_x = PT2.gale_script.GetTransform().position.x;
		_transform.localScale = (player_x > _transform.position.x) ? GL.flipped_x : Vector3.one;
		if (_transform.position == goal)
		{
			_GoToState( STATE.ATTACKING );
		}
	}

	/// <summary>
	/// One shot every 0.6 s after a 0.5 s wind-up; then on to the next travel point.
	/// </summary>
	void _STATE_Attacking()
	{
		if (_wait_time < 0.5f)
		{
			return;
		}
		if (_shots_left <= 0)
		{
			if (_wait_time > 1.5f)
			{
				_travel_index = _travel_points.Count == 0 ? 0 : (_travel_index + 1) % _travel_points.Count;
				_GoToState( STATE.TRAVELING );
			}
			return;
		}
		_wait_time = -0.1f;
		_shots_left--;

		int travel_type = _travel_types.Count > 0 ? _travel_types[_travel_index] : TRAV_BOMBARD;
		Vector3 barrel = mouth_barrel_transform.position;
		if (travel_type == TRAV_HOMING)
		{
			Vector2 aim = PT2.gale_script.GetTransform().position - barrel;
			ProjectileLogic shot = PT2.item_gen.SummonProjectile( barrel );
			shot.SetProjectileType( ProjectileLogic.PROJECTILE_TYPE.PHALANX_HOMING, _transform );
			shot.SetMovement( ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, 8f * GL.M_Vector2MakeSum1( aim ), 0f, GL.M_Vector2ToAngle( aim ) );
		}
		else if (travel_type == TRAV_NEST && NumVarmints( false ) < MAX_VARMINTS)
		{
			_LobAt( ProjectileLogic.PROJECTILE_TYPE.PHALANX_NEST, _PickPlatformPoint(), 1.2f );
		}
		else
		{
			_LobAt( ProjectileLogic.PROJECTILE_TYPE.PHALANX_BOMBARD, _PickPlatformPoint(), 1f );
		}
		PT2.sound_g.PlayUncommonSfx( "p1_phalanx_shoot", barrel, 1f, 0.3f, GL.M_RandomPitch( 1f, 0.1f ) );
	}

	/// <summary>
	/// Throws a projectile on an arc that lands on the target after flight_time seconds.
	/// </summary>
	void _LobAt( ProjectileLogic.PROJECTILE_TYPE projectile_type, Vector3 target, float flight_time )
	{
		Vector3 barrel = mouth_barrel_transform.position;
		Vector2 velocity = new Vector2( (target.x - barrel.x) / flight_time,
			(target.y - barrel.y) / flight_time - 0.5f * BOMB_GRAVITY * flight_time );
		ProjectileLogic shot = PT2.item_gen.SummonProjectile( barrel );
		shot.SetProjectileType( projectile_type, _transform );
		shot.SetMovement( ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, velocity, 0f, 0f, BOMB_GRAVITY, velocity.x > 0f );
	}

	/// <summary>
	/// A platform point, preferring the ones nearest the player; the player's own spot when the
	/// level gave none.
	/// </summary>
	Vector3 _PickPlatformPoint()
	{
		Vector3 player_position = PT2.gale_script.GetTransform().position;
		if (_platform_points.Count == 0)
		{
			return player_position;
		}
		Vector3 best = _platform_points[0];
		float best_score = float.MaxValue;
		foreach (Vector3 point in _platform_points)
		{
			float score = Vector2.Distance( point, player_position ) + 4f * UnityEngine.Random.value;
			if (score < best_score)
			{
				best_score = score;
				best = point;
			}
		}
		return best;
	}

	void _STATE_Defeated()
	{
		// A string of blasts over two seconds, then the defeat is recorded and it is gone.
		if (_wait_time < 2f)
		{
			if (Mathf.FloorToInt( _wait_time * 5f ) != Mathf.FloorToInt( (_wait_time - Time.deltaTime) * 5f ))
			{
				PT2.item_gen.CreateExplosion( ItemGenerator.COMPLEX_THING.P1_PHALANX_BOMB, GL.M_GetLocationWithDevi( _transform.position, 2f * Vector2.one ), true );
			}
			return;
		}
		PT2.save_file.OC_WriteAndDoGisCmd( null, _defeated_GIS, _transform.position );
		gameObject.SetActive( false );
		_state = STATE.WAITING;
		_instruction = "no_touchy";
	}

	public bool ReceiveAttackResult( Hurtbox.AttackResult attack_result )
	{
		if (_state == STATE.DEFEATED)
		{
			return false;
		}
		if (_state == STATE.WAITING)
		{
			_StartFight();
		}

		_hp -= attack_result.final_damage_transferred;
		PT2.item_gen.DisplayNumber( _transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED );
		if (_sprite != null)
		{
			PT2.juicer.J_ShakeZero( _sprite.transform, 0.25f, 0.0625f );
		}
		if (_my_health_bar != null)
		{
			_my_health_bar.UpdateHealth( Mathf.Max( 0, _hp ), MAX_HP );
		}

		if (_hp <= 0)
		{
			if (_my_health_bar != null)
			{
				_my_health_bar.Exit();
				_my_health_bar = null;
			}
			PT2.sound_g.PlayUncommonSfx( "p1_gut_explosion", _transform.position, 1f, 0f, 1f );
			_GoToState( STATE.DEFEATED );
		}
		return true;
	}
}
