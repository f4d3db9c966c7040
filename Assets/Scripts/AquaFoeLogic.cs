/*
 * Runs a swimming enemy as a state machine. _GoToState does each state's one-time setup and stores
 * that state's per-tick function in StateFn, and FixedUpdate calls StateFn after advancing
 * _wait_time. An idle fish watches for a lure or the player, then chases the player and picks
 * weighted attacks (charge, fire spit, spin); each attack ends in a recovery that returns it to
 * chasing, turning or going home. ReceiveAttackResult lowers HP and always forces HURT, which
 * later retreats, counterattacks or starts the three-step defeat that drops loot and recycles the
 * object. InitializeFireFish must run after Awake, because until it does StateFn stays null and
 * the fish does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class AquaFoeLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
	/// <summary>
	/// Offset added to the chase velocity so that pairs of fish approach from different sides;
	/// InitializeFireFish sets exactly one of this and _follow_gale_offset_y to 0.3.
	/// </summary>
	private float _follow_gale_offset_x;
	public float _follow_gale_offset_y = 0;
	
	/// <summary>
	/// Each value gets its setup in _GoToState. RETREAT has no tick function of its own, because it
	/// forwards straight into GO_HOME.
	/// </summary>
	private enum STATE
	{
		HURT,
		DEFEAT_1,
		DEFEAT_2,
		DEFEAT_3,
		IDLE,
		ALERTED,
		RETREAT,
		FOLLOW_PLAYER,
		TURN_AROUND,
		GO_HOME,
		GO_HOME_TURN,
		SPIN_ATTACK_1,
		SPIN_ATTACK_2,
		BODY_SLAM_1,
		BODY_SLAM_2,
		BODY_SLAM_3,
		FIRE_BREATH_1,
		FIRE_BREATH_2,
		FIRE_BREATH_3,
		FIRE_BREATH_4,
	}
	
	// component refs
	Hurtbox _hurtbox;
	public Hitbox _hitbox;
	public Hitbox _hitbox_tail;
	
	Animator _anim;
	SpriteRenderer _sprite;
	Transform _transform;
	CircleCollider2D _platbox;
	
	// key variables
	private Action StateFn;
	
	/// <summary>
	/// Passed with _defeated_GIS to the save file when HP reaches zero.
	/// </summary>
	string _object_code;
	string _defeated_GIS;
	
	Vector2	_velocity;
	
	int	_hp;
	int _num_times_struck;
	
	// multi variables
	int _multi_var;
	/// <summary>
	/// Seconds since the last _GoToState, advanced in FixedUpdate. A caller may seed it through
	/// new_wait_time, and _STATE_GoHome rewinds it.
	/// </summary>
	float _wait_time; 
	/// <summary>
	/// Per-state tick counter, reset to 0 on every transition. States use it as a step timer, a
	/// modulo cadence or a one-shot flag.
	/// </summary>
	int _misc_counter;
	
	/// <summary>
	/// The water surface height. It is 0 until the first transition out of IDLE, which measures it.
	/// Swimming states clamp the fish just below it, and the fire breath rises just above it.
	/// </summary>
	float _water_limit;
	
	// scene refs
	Transform gale_transform;
	
	Vector3 _destination;
	Vector3 _home_position;
	/// <summary>
	/// Distance from _home_position beyond which _STATE_Recovery sends the fish home instead of
	/// back to the chase.
	/// </summary>
	float _homesick_distance;
	
	/// <summary>
	/// Static, so all fish share it. Each InitializeFireFish call toggles it, so successive fish
	/// get alternating approach offsets.
	/// </summary>
	static int _WATER_ROTATION_OFFSET = 0;
	
	///
	///BODY
	///
	
	void Awake ()
	{
		// Awake caches components and tags the object. InitializeFireFish relies on _hurtbox and
		// _sprite being set here.
		tag = GL.tag_enemy_ghost;
		
		_transform = transform;
		
		// get
		_hurtbox = GetComponentInChildren<Hurtbox>();
		
		_sprite = GetComponentInChildren<SpriteRenderer>();
		_anim = _sprite.GetComponent<Animator>();
		// Routes this sprite's animation events to InformStringEvent.
		_sprite.GetComponent<SpriteEventScript>().client = this;
		
		_platbox = GetComponent<CircleCollider2D>();
		
		// init
		_hitbox.attack_stats = DB.AT_map["p1_firefish_charge"];
		// The charge hitbox and the tail hitbox carry separate attack stats looked up by key.
		_hitbox_tail.attack_stats = DB.AT_map["p1_firefish_tail"];
	}
	
	/// <summary>
	/// Resets all per-run state so nothing carries over from an earlier run of this instance. The
	/// fish is then placed in IDLE at its current position, which becomes home.
	/// </summary>
	public void InitializeFireFish(bool face_right, string object_code, string defeated_GIS, string sort_order, string homesick_distance)
	{
		// The first fish initialized gets 1 (vertical offset), the second gets 0 (horizontal
		// offset), the third gets 1 again, and so on.
		_WATER_ROTATION_OFFSET = (_WATER_ROTATION_OFFSET + 1) % 2;	// allows fish to approach player from a diff angle than each other, in pairs of 2
		if(_WATER_ROTATION_OFFSET == 0)
		{
			_follow_gale_offset_x = 0.3f;
			_follow_gale_offset_y = 0;
		}
		else
		{
			_follow_gale_offset_x = 0;
			_follow_gale_offset_y = 0.3f;
		}
		
		// Facing is stored in the sign of the root scale's x. Positive means right, and every
		// state reads that sign.
		_transform.localScale = face_right ? Vector3.one : GL.flipped_x;
		
		_object_code = object_code;
		_defeated_GIS = defeated_GIS;
		
	/// 0 - common pref
		
		_hp = 50;
		_num_times_struck = 0;
		
		_hurtbox.defense = 0;
	/// modifications
		_sprite.transform.localScale = Vector3.one;
		_sprite.color = Color.white;
		
		// A null sort_order falls back to a sort order built for the fg_tiles layer.
		if(sort_order == null)
		{
			GL.ResolveSpriteRenderOrder(_sprite, GL.M_CreateSortOrder_AnyLayer("fg_tiles"));
		}
		else
		{
			GL.ResolveSpriteRenderOrder(_sprite, sort_order);
		}
		
		gale_transform = PT2.gale_script.GetTransform();
		
		_hurtbox.Activate(true, 0, 0);
		
		// Home is wherever the fish is when initialized. RETREAT later moves it 50 units down.
		_home_position = _transform.position;
		

	/// 1 - unique pref
		
		
		if(homesick_distance == null)
		{
			_homesick_distance = 25;
		}
		else
		{
			// float.Parse throws on text that is not a number; a null value instead gives the
			// default of 25.
			_homesick_distance = float.Parse(homesick_distance);
		}
		
		_water_limit = 0;
		
		// Clearing StateFn makes the water lookup in _GoToState skip this IDLE entry, so the
		// surface is found on the first transition out of IDLE instead. Clearing _water_limit
		// forces that lookup again.
		StateFn = null;
		_GoToState(AquaFoeLogic.STATE.IDLE);
		
	}
	
	///
	///BODY
	///
	
	
	void _GoToState(STATE new_state, float new_wait_time = 0)
	{
		// init
		_wait_time = new_wait_time;
		// Every transition restarts the timer and the counters, so each state function starts
		// counting from zero unless the caller passes a wait time.
		_misc_counter = 0;
		_multi_var = 0;
		
		// anim speed is default
		_anim.speed = 1;
		
		// find the water surface once the fish leaves idle
		if(StateFn == new Action(_STATE_Idle) && _water_limit == 0)
		{
			Collider2D water_box = Physics2D.OverlapPoint(_transform.position, GL.mask_WATER);
			if(water_box)
			{
				_water_limit = GL.C_GetBoxCorner((BoxCollider2D)water_box, true, true).y;
			}
			else
			{
				_water_limit = _transform.position.y + 5;
			}
		}
		
		switch(new_state)
		{
			case STATE.IDLE:
				
				// Random.Range with int arguments excludes the maximum, so the counter starts at 0
				// to 4. This staggers when fish spawned together first look for the lure.
				_misc_counter = UnityEngine.Random.Range(0, 5);
				
				// anim variables
				_anim.SetInteger(GL.anim, 0);
				
				// delegate inits
				StateFn = _STATE_Idle;
				
			break;
			
			case STATE.ALERTED:
				
				// delegate inits
				
				StateFn = _STATE_Alerted;
				
				// sound
				PT2.sound_g.PlayUncommonSfx("fire_fish_alert", _transform.position, 1f, 0.3f, 1f, 0);
				
				// bhvr
				PT2.item_gen.DisplaySymbol(_transform.position + Vector3.up, DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);
				
				// vis
				PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear, null);
				
			break;
			
			case STATE.RETREAT:
				
				// sound
				PT2.sound_g.PlayUncommonSfx("fire_fish_hurt", _transform.position, 1f, 0.4f, 0.7f, 0);
				
				// The home moves 50 units down on every retreat, and the offsets add up over
				// repeated retreats.
				_home_position = new Vector3(_home_position.x, _home_position.y - 50, 0);
				
				// The nested call resets the timers again and sets StateFn, so RETREAT never ticks
				// itself.
				_GoToState(AquaFoeLogic.STATE.GO_HOME);
				
			break;
			
			case STATE.FOLLOW_PLAYER:
				
				// delegate inits
				
				StateFn = _STATE_FollowPlayer;
				
				// anim variables
				
				_anim.SetInteger(GL.anim, 1);
				
			break;
			
			case STATE.TURN_AROUND:
			// Both turn states share the same visuals. Only the follow-up state differs, and it is
			// chosen below.
			case STATE.GO_HOME_TURN:
				
				// frame
				_sprite.transform.eulerAngles = Vector3.zero;
				
				// anim variables
				
				_anim.SetInteger(GL.anim, 2);
				PT2.sound_g.PlayCommonSfx(140, _transform.position, 1f, 0.35f, GL.M_RandomPitch(1.2f, 0.1f));
				
				// vfx
				for(int i = 0; i < 4; i++)
				{
					_CreateBubble(_transform.position, 1.5f);
				}
				
				// delegate inits
				
				if(new_state == STATE.TURN_AROUND)
				{
					StateFn = _STATE_TurnAround;
				}
				else
				{
					StateFn = _STATE_GoHomeTurn;
				}
				
			break;
			
			case STATE.GO_HOME:
				
				// redirect if necessary
				if(_home_position.x < _transform.position.x)
				{
					if(_transform.localScale.x > 0)
					{
						_GoToState(AquaFoeLogic.STATE.GO_HOME_TURN);
						return;
					}
				}
				else if(_transform.localScale.x < 0)
				{
					_GoToState(AquaFoeLogic.STATE.GO_HOME_TURN);
					return;
				}
				
				// delegate inits
				
				StateFn = _STATE_GoHome;
				
				// anim variables
				
				_anim.SetInteger(GL.anim, 1);
				
			break;
			
			case STATE.SPIN_ATTACK_1:
				
				// delegate inits
				
				StateFn = _STATE_SpinAttack1;
				
				// sound
				
				PT2.sound_g.PlayUncommonSfx("ninja_unsheathe", _transform.position, 1f, 0.35f, 0.8f, 0);
				
				// anim variables
				
				_anim.SetInteger(GL.anim, 8);
			
			break;
			
			case STATE.SPIN_ATTACK_2:
				
				// delegate inits
				
				StateFn = _STATE_SpinAttack2;
				
				// sound
				
				PT2.sound_g.PlayUncommonSfx("fire_fish_splash", _transform.position, 1f, 0.3f, 0.9f, 0);
				
				// vfx
				
				for(int i = 0; i < 7; i++)
				{
					_CreateBubble(_transform.position, 1.5f);
				}
				
				// anim variables
				
				_anim.SetInteger(GL.anim, 9);
				
			break;
			
			case STATE.BODY_SLAM_1:
				
				// delegate inits
				
				StateFn = _STATE_BodySlam1;
				
				// sound
				
				PT2.sound_g.PlayUncommonSfx("fire_fish_alert", _transform.position, 1f, 0.3f, 0.8f, 0);
				
				// anim variables
				
				_anim.SetInteger(GL.anim, 6);
			
			break;
			
			case STATE.BODY_SLAM_2:
				
				// delegate inits
				
				StateFn = _STATE_BodySlam2;
				
				// sound
				
				PT2.sound_g.PlayUncommonSfx("fire_fish_charge", _transform.position, 1f, 0.35f, 1f, 0);
				
				// vis
				
				PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("ffd800", 255), 1f, 0, LeanTweenType.linear, null, true, 3);
				
				// dire
				_velocity = 20 * GL.M_Vector2MakeSum1(gale_transform.position - _transform.position);
				
				// hbx
				_hitbox.Activate(1, 0);
					
				// misc
				PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.35f, 0.5f, 1, 1, true);
				
				// anim variables
				
				_anim.SetInteger(GL.anim, 7);
				
			break;
			
			case STATE.BODY_SLAM_3:
				
				// delegate inits
				
				StateFn = _STATE_Recovery;
				
				// Reduces the charge velocity to a direction only. The recovery target is 2 units
				// along it, and never higher than half a unit below the surface.
				_velocity = GL.M_Vector2MakeSum1(_velocity);
				
				float dest_y = _transform.position.y + 2 * _velocity.y;
				
				if(dest_y > _water_limit - 0.5f)
				{
					dest_y = _water_limit - 0.5f;
				}
				
				_destination = new Vector3(_transform.position.x + 2 * _velocity.x, dest_y, 0);
				
				// anim variables
				
				_anim.SetInteger(GL.anim, 5);
				
				// vfx
				
				for(int i = 0; i < 7; i++)
				{
					_CreateBubble(_transform.position, 1.5f);
				}
				
				PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.3f, 0.3f, 2, LeanTweenType.linear, null);
				
			break;
			
			case STATE.FIRE_BREATH_1:
				
				// delegate inits
				
				StateFn = _STATE_FireBreath1;
				
				// Targets half a unit above the surface, so the fish leaves the water to breathe
				// fire.
				_destination = new Vector3(_transform.position.x, _water_limit + 0.5f, 0);
				
				// anim variables
				
				_anim.SetInteger(GL.anim, 3);
				
			break;
		
			case STATE.FIRE_BREATH_2:
				
				// delegate inits
				
				StateFn = _STATE_FireBreath2;
				
				// sound
				
				PT2.sound_g.PlayUncommonSfx("fire_fish_huff", _transform.position, 1f, 0.35f, 1f, 0);
				
				// Swells the sprite over about 0.83 s while charging. FIRE_BREATH_3 snaps the
				// scale back to one.
				LeanTween.scale(_sprite.gameObject, 1.15f * Vector3.one, 0.83333f);
				
			break;
			
			case STATE.FIRE_BREATH_3:
				
				// delegate inits
				
				StateFn = _STATE_FireBreath3;
				
				// anim variables
				
				_anim.SetInteger(GL.anim, 4);
				
				
				PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 1.8f, 0.15f, 9, 0, false, LeanTweenType.linear, null, 0, 0);
				
				_sprite.transform.localScale = Vector3.one;
				
				
				_transform.localScale = gale_transform.position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
				
				_destination = gale_transform.position;
				
				// The first shot (number 0, straight) fires on entry. _STATE_FireBreath3 fires the
				// rest every 10 ticks.
				_SpitFire(0);
				
			break;
			
			case STATE.FIRE_BREATH_4:
				
				// delegate inits
				
				StateFn = _STATE_Recovery;
				
				// Dives 2.5 units under the surface. SPIN_ATTACK_2 also ends here.
				_destination = new Vector3(_transform.position.x, _water_limit - 2.5f, 0);
				
				// anim variables
				
				_anim.SetInteger(GL.anim, 5);
				
			break;
			
			case STATE.HURT:
				
				// count
				_num_times_struck++;
				
				// sound
				if(_transform.position.y + 1 > _water_limit)
				{
					LeanTween.delayedCall(PT2.OBJ_CLR_ON_LVL_LOAD, 0.2f, _DelayedSplash);
				}
				
				// delegate inits
				StateFn = _STATE_Hurt;
				
				// dest
					
					_destination = new Vector3(_transform.position.x, _transform.position.y - 2, 0);
					
				// misc
				
				PT2.juicer.J_RotateSineWobble(_sprite.transform, 1.5f, 6, 4, false);
				
				// anim
				
				_anim.SetInteger(GL.anim, -1);
				
				
			break;
			
			case STATE.DEFEAT_1:
				
				// delegate inits
				StateFn = _STATE_Defeat1;
				
				// anim
				
				_anim.SetInteger(GL.anim, -2);
				
			break;
			
			case STATE.DEFEAT_2:
				
				// delegate inits
				
				StateFn = _STATE_Defeat2;
				
				// bhvr
				_velocity = Vector2.zero;
				
				// misc
				
				PT2.juicer.J_RotateSineWobble(_sprite.transform, 2, 3, 3, false);
				
			break;
			
			case STATE.DEFEAT_3:
				
				// delegate inits
				
				StateFn = _STATE_Defeat3;
				
				// dissolve w/ timing + shrink
				
				PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 1, 0.15f, 2, 1, true);
				
				// sound
				
				PT2.sound_g.PlayCommonSfx(144, _transform.position, 1f, 0.5f, 1f, 0);
				
			break;
			
			// Every STATE value has a case, so this is reached only by an undeclared enum value.
			default: throw new Exception("Unrecognized!");
		}
	}
	
	/// <summary>
	/// The counter runs from its random start to 9, then cycles 1 to 9. The lure box (3 by 2 ahead)
	/// is checked when the counter hits 5, and the player box when it hits 9.
	/// </summary>
	void _STATE_Idle()
	{
		// idle
		
		_misc_counter += 1;
		if(_misc_counter == 5)
		{
			if(GL.E_SightBox(_transform.position, new Vector2(3, 2), _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_FISH_LURE))
			{
				// ALERTED resets the counter to 0, so the player check below does not also fire on
				// this tick.
				_GoToState(AquaFoeLogic.STATE.ALERTED);
			}
		}
		
		if(_misc_counter >= 9)
		{
			// reset
			_misc_counter = 0;
			
			// player
			if(_SpotPlayer())
			{
				_GoToState(AquaFoeLogic.STATE.ALERTED);
			}
		}
	}
	
	/// <summary>
	/// The alert pause lasts one second before the chase starts.
	/// </summary>
	void _STATE_Alerted()
	{
		if(_wait_time > 1)
		{
			_GoToState(AquaFoeLogic.STATE.FOLLOW_PLAYER);
		}
	}

	
	void _STATE_TurnAround()
	{
		_misc_counter += 1;
		
		if(_misc_counter > 16)
		{
			// The turn animation plays for 17 ticks before the facing flips. The chase then
			// resumes with the unchanged timer, so a turn does not delay the next attack roll.
			_transform.localScale = _transform.localScale.x > 0 ? GL.flipped_x : Vector3.one;
			
			_GoToState(AquaFoeLogic.STATE.FOLLOW_PLAYER, _wait_time);
		}
	}
	
	void _STATE_GoHomeTurn()
	{
		_misc_counter += 1;
		
		if(_misc_counter > 16)
		{
			// Same 17-tick turn as _STATE_TurnAround, followed by a fresh GO_HOME.
			_transform.localScale = _transform.localScale.x > 0 ? GL.flipped_x : Vector3.one;
			
			_GoToState(AquaFoeLogic.STATE.GO_HOME);
		}
		
	}

	
	/// <summary>
	/// The fish aims for the point 1.5 units from the player on the side it is already on, so it
	/// circles in rather than overlapping the player.
	/// </summary>
	void _STATE_FollowPlayer()
	{
		// move towards player
		_destination = GL.M_GetPointOnCircle(gale_transform.position, 1.5f, GL.M_Vector2ToAngle(_transform.position - gale_transform.position));
		
		// The counter is still 0 on the first tick, so velocity is computed at once. After that it
		// is recomputed every 7 ticks.
		if(_misc_counter % 7 == 0)
		{
			_UpdateSpeedAndDirection();
		}
		
		_transform.Translate(Time.deltaTime * _velocity);	
		
		if(_transform.position.y > _water_limit - 0.5f)
		{
			_transform.position = new Vector3(_transform.position.x, _water_limit - 0.5f, 0);
		}
		
		// have fish's body face the direction it is heading towards
		float dest = _velocity.y > 0 ? 12 : 0;
		
		float new_angle_z = Mathf.MoveTowardsAngle(_sprite.transform.eulerAngles.z, dest, 1);
		_sprite.transform.eulerAngles = new Vector3(0, 0, new_angle_z);
		
		_misc_counter += 1;
		// Every 25 ticks, the fish turns if it faces away from the player. The attack roll below
		// still runs in the same call and can replace that turn.
		if(_misc_counter > 24)
		{
			_misc_counter = 0;
			
			if(gale_transform.position.x > _transform.position.x)
			{
				if(_transform.localScale.x < 0)
				{
					_GoToState(AquaFoeLogic.STATE.TURN_AROUND, _wait_time);
				}
			}
			else
			{
				if(_transform.localScale.x > 0)
				{
					_GoToState(AquaFoeLogic.STATE.TURN_AROUND, _wait_time);
				}
			}
			
		}
		
		// random attack
		if(_wait_time > 2)
		{
			_ChooseNextAttack();
		}
		
	}
	
	void _STATE_GoHome()
	{
		_destination = _home_position;
		
		// This state never advances the counter, so it stays 0 and the velocity is recomputed on
		// every tick, capped at 7.5 rather than 6.
		if(_misc_counter % 7 == 0)
		{
			_UpdateSpeedAndDirection(7.5f);
		}
		
		_transform.Translate(Time.deltaTime * _velocity);	
		
		if(_transform.position.y > _water_limit - 0.5f)
		{
			_transform.position = new Vector3(_transform.position.x, _water_limit - 0.5f, 0);
		}
		
		// have fish's body face the direction it is heading towards
		float dest = _velocity.y > 0 ? 12 : 0;
		
		float new_angle_z = Mathf.MoveTowardsAngle(_sprite.transform.eulerAngles.z, dest, 1);
		_sprite.transform.eulerAngles = new Vector3(0, 0, new_angle_z);
		
		// After 4 s, the fish goes idle if it is within 2 units of home. Otherwise the timer drops
		// back to 3, so the distance is checked about once a second after that.
		if(_wait_time > 4)
		{
			if(Vector2.Distance(_home_position, _transform.position) < 2)
			{
				_GoToState(AquaFoeLogic.STATE.IDLE);
			}
			else
			{
				_wait_time = 3;
			}
		}
	}

	
	void _STATE_SpinAttack1()
	{
		// move towards player
		_destination = GL.M_GetPointOnCircle(gale_transform.position, 1, GL.M_Vector2ToAngle(_transform.position - gale_transform.position));
		
		_misc_counter += 1;
		if(_misc_counter % 3 == 0)
		{
			_UpdateSpeedAndDirection();
		}
		
		_transform.Translate(Time.deltaTime * _velocity);	
		
		if(_transform.position.y > _water_limit - 0.5f)
		{
			_transform.position = new Vector3(_transform.position.x, _water_limit - 0.5f, 0);
		}
		
		if(_wait_time > 1)
		{
			_GoToState(AquaFoeLogic.STATE.SPIN_ATTACK_2);
		}
	}
	
	void _STATE_SpinAttack2()
	{
		// The spin lasts about two thirds of a second, then the fish dives through the
		// FIRE_BREATH_4 recovery.
		if(_wait_time > 0.667f)
		{
			_GoToState(AquaFoeLogic.STATE.FIRE_BREATH_4);
		}
	}
	
	void _STATE_BodySlam1()
	{
		bool	dire;		// false left, true right
		
		_misc_counter += 1;
		
		// Gives one shake at tick 50 as a wind-up warning.
		if(_misc_counter == 50)
		{
			PT2.juicer.J_ShakeZero(_sprite.transform, 1, 0.0625f, LeanTweenType.linear, null);
		}
		
		float dest = 0;
		float new_angle_z = Mathf.MoveTowardsAngle(_sprite.transform.eulerAngles.z, dest, 1);
		_sprite.transform.eulerAngles = new Vector3(0, 0, new_angle_z);
		
		// After 2 s, the fish charges only if it already faces the player. Otherwise it plays a
		// bounce and goes straight to recovery without charging.
		if(_wait_time > 2)
		{
			dire = gale_transform.position.x > _transform.position.x;
			
			if((dire && _transform.localScale.x < 0) || (!dire && _transform.localScale.x > 0))
			{
				PT2.sound_g.PlayUncommonSfx("p1_puki_bounce", _transform.position, 1f, 0.5f, 1f, 0);
				
				_GoToState(AquaFoeLogic.STATE.BODY_SLAM_3);
			}
			else
			{
				_GoToState(AquaFoeLogic.STATE.BODY_SLAM_2);
			}
		}
	}
	
	void _STATE_BodySlam2()
	{
		// keep moving until the charge ends
		_transform.Translate(_velocity * Time.deltaTime);
		
		// redirect if water_collid
		if(_transform.position.y > _water_limit)
		{
			_transform.position = new Vector3(_transform.position.x, _water_limit, 0);
			
			// boost if in splash
			if(_velocity.x > 0)
			{
				_velocity = new Vector2(_velocity.x + Mathf.Abs(_velocity.y / 2), 0);
			}
			else
			{
				_velocity = new Vector2(_velocity.x - Mathf.Abs(_velocity.y / 2), 0);
			}
		}
		
		// bubbles vfx
		_misc_counter += 1;
		
		if(_misc_counter % 3 == 0)
		{
			// Bubbles spawn 1 unit behind the fish, opposite its velocity angle.
			Vector3 bubble_origin = GL.M_GetPointOnCircle(_transform.position, 1, GL.M_Vector2ToAngle(_velocity) + 180);
			_CreateBubble(bubble_origin, 0.35f);
		}
		
		if(_misc_counter > 7)
		{
			_misc_counter = -1; // resets back to 0 in next block
			
			// splash if in water
			if(_transform.position.y + 1 > _water_limit)
			{
				if(_transform.localScale.x > 0)
				{
					GL.E_GenerateWaterSplash(_transform.position, 4, true, 141, 1f, 0.4f, DIRECTION.LEFT);
				}
				else
				{
					GL.E_GenerateWaterSplash(_transform.position, 4, true, 141, 1f, 0.4f, DIRECTION.RIGHT);
				}
				
			}
		}
		
		// The charge lasts one second and ends with a splash if the fish is near the surface.
		if(_wait_time > 1)
		{
			if(_transform.position.y + 1 > _water_limit)
			{
				GL.E_GenerateWaterSplashViaBounds(_transform.position, _platbox.bounds, true, 141, 1f, 0.4f);
			}
			
			_GoToState(AquaFoeLogic.STATE.BODY_SLAM_3);
		}
	}
	
	void _STATE_FireBreath1()
	{
		// approach; -> _destination.y = water surface + 0.5f
		
		GL.C_ElasticMoveTransform(_transform, _destination, 0.1f);
		
		// tilt the fish's body sideways
		float dest = 15;
		
		float new_angle_z = Mathf.MoveTowardsAngle(_sprite.transform.eulerAngles.z, dest, 1);
		_sprite.transform.eulerAngles = new Vector3(0, 0, new_angle_z);
		
		// The fish moves to the next step only once it is within 0.1 units of the spot above the
		// surface.
		if(Vector2.Distance(_transform.position, _destination) < 0.1f)
		{
			_GoToState(AquaFoeLogic.STATE.FIRE_BREATH_2);
		}
	}
	
	void _STATE_FireBreath2()
	{
		// charge and hold position + face the player

		_RotateToFacePlayer(3);
		
		// shake during charge
		if(_misc_counter == 0)
		{
			if(_wait_time > 1.1f)
			{
				_misc_counter = 1;
				PT2.juicer.J_ShakeZero(_sprite.transform, 0.4f, 0.03125f, LeanTweenType.linear, null);
			}
		}
		
		// redirect to next state
		if(_wait_time > 1.5f)
		{
			_GoToState(AquaFoeLogic.STATE.FIRE_BREATH_3);
		}
	}
	
	void _STATE_FireBreath3()
	{
		// spit balls of fire at the player
		_RotateToFacePlayer(5);
		
		_misc_counter += 1;
		
		// Fires shot numbers 1, 2, 3, and so on every 10 ticks. _SpitFire turns each number into
		// an aim skew, and the spray stops after 1.7 s.
		if(_misc_counter % 10 == 0)
		{
			_SpitFire(_misc_counter / 10);
		}
		
		// redirect to next state
		if(_wait_time > 1.7f)
		{
			_GoToState(AquaFoeLogic.STATE.FIRE_BREATH_4);
		}
	}
	
	/// <summary>
	/// Shared end of every attack. The fish eases to _destination without rising above the surface,
	/// then after 2 s goes home if it strayed too far, or else turns or resumes the chase toward
	/// the player.
	/// </summary>
	void _STATE_Recovery()
	{
		// dive back into water
		GL.C_ElasticMoveTransform(_transform, _destination, 0.05f);
		
		if(_transform.position.y > _water_limit)
		{
			_transform.position = new Vector3(_transform.position.x, _water_limit, 0);
		}
		
		// level the fish's body
		float dest = 0;
		
		float new_angle_z = Mathf.MoveTowardsAngle(_sprite.transform.eulerAngles.z, dest, 1);
		_sprite.transform.eulerAngles = new Vector3(0, 0, new_angle_z);
		
		if(_wait_time > 2)
		{
			if(Vector2.Distance(_transform.position, _home_position) > _homesick_distance)
			{
				_GoToState(AquaFoeLogic.STATE.GO_HOME);
			}
			else
			{
				bool dire = gale_transform.position.x > _transform.position.x;
				
				if(dire)
				{
					if(_transform.localScale.x < 0)
					{
						_GoToState(AquaFoeLogic.STATE.TURN_AROUND);
					}
					else
					{
						_GoToState(AquaFoeLogic.STATE.FOLLOW_PLAYER);
					}
				}
				else if(_transform.localScale.x > 0)
				{
					_GoToState(AquaFoeLogic.STATE.TURN_AROUND);
				}
				else {
					_GoToState(AquaFoeLogic.STATE.FOLLOW_PLAYER);
				}
			}
		}

	}
	
	///
	///BODY - common
	///
	
	void _STATE_Hurt()
	{
		// Sinks toward the point set on entry. Each new hit re-enters HURT and restarts the
		// one-second wait.
		GL.C_ElasticMoveTransform(_transform, _destination, 0.04f);
		
		// _time/hp
		if(_wait_time > 1)
		{
			if(_hp > 0)
			{
				// redecide action
				if(_num_times_struck > 3)
				{
					_GoToState(AquaFoeLogic.STATE.RETREAT);
				}
				else if(UnityEngine.Random.value < 0.8f && Vector2.Distance(gale_transform.position, _transform.position) < 3.5f)
				{
					_GoToState(AquaFoeLogic.STATE.SPIN_ATTACK_1);
				}
				else
				{
					_GoToState(AquaFoeLogic.STATE.FOLLOW_PLAYER);
				}
			}
			else
			{
				_GoToState(AquaFoeLogic.STATE.DEFEAT_1);
			}
		}
	}
	
	void _STATE_Defeat1()
	{
		if(_wait_time > 1)
		{
			_GoToState(AquaFoeLogic.STATE.DEFEAT_2);
		}
	}
	
	void _STATE_Defeat2()
	{
		// rise to the surface
		
		if(_velocity.y < 2)
		{
			_velocity.y += 0.1f;
		}
		
		if(_transform.position.y < _water_limit)
		{
			_transform.Translate(Time.deltaTime * _velocity);
		}
		else
		{
			_GoToState(AquaFoeLogic.STATE.DEFEAT_3);
		}
		
	}
	
	void _STATE_Defeat3()
	{
		_misc_counter += 1;
		
		// Tick-driven sequence: at 100 the fish shrinks to half size (keeping its flip) and
		// darkens; at 225 it fades out; at 240 it bursts into clouds and drops three loot items
		// 0.65 units apart.
		if(_misc_counter == 100)
		{
			if(_transform.localScale.x > 0)
			{
				LeanTween.scale(gameObject, 0.5f * Vector3.one, 3);
			}
			else{
				LeanTween.scale(gameObject, 0.5f * GL.flipped_x, 3);
			}
			PT2.juicer.J_ColorLerp(_sprite, false, Color.white, Color.black, 2.5f, 0, LeanTweenType.linear, null, false, 1);
		}
		
		if(_misc_counter == 225)
		{
			PT2.juicer.J_ColorLerp(_sprite, false, Color.black, Color.clear, 0.5f, 0, LeanTweenType.linear, null, false, 1);
		}
		
		if(_misc_counter == 240)
		{
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 5, Vector2.one, DIRECTION.UP, "9e578d");
			
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 6, Vector2.one, DIRECTION.UP, "6e579e");
			
			PT2.sound_g.PlayCommonSfx(101, _transform.position, 1f, 0.7f, GL.M_RandomPitch(1, 0.1f), 0);
			
			PT2.item_gen.DropLoot(new Vector3(_transform.position.x - 0.65f, _transform.position.y, 0), "P1_FIREFISH", true);
			PT2.item_gen.DropLoot(_transform.position, "P1_FIREFISH", true);
			PT2.item_gen.DropLoot(new Vector3(_transform.position.x + 0.65f, _transform.position.y, 0), "P1_FIREFISH", true);
		}
		
		// Recycling uses seconds while the sequence above uses ticks, so the two line up only
		// through the fixed timestep.
		if(_wait_time > 5)
		{
			ObjectPoolExtensions.Recycle(gameObject);
		}
		
	}
	
	///
	/// BODY GENERAL
	///
	
	private void FixedUpdate ()
	{
		// Inside FixedUpdate, Time.deltaTime gives the fixed step, so _wait_time counts seconds
		// while counters count ticks. A state function keeps running after it calls _GoToState, so
		// any later lines in that call see the fields the new state has just reset.
		_wait_time += Time.deltaTime;
		
		if(StateFn != null)
		{
			StateFn();
		}
		
	}
	
	///
	/// AUX
	///
	
	void _ChooseNextAttack()
	{
		// if player is close, body slam
		// if player is in water, spin attack
		// otherwise, fire attack
		
		float w0 = 20;
		// The weights, in order, cover: keep chasing, fire breath, body slam and spin. A situation
		// bonus of 60 goes to one of them. For example, with the player within 3 units, spin gets
		// 70 of 110, so spin is picked about 64% of the time and the chase about 18%.
		float w1 = 10;
		float w2 = 10;
		float w3 = 10;
		
		// playerdistance
		if(Vector2.Distance(gale_transform.position, _transform.position) < 3)
		{
			w3 += 60;
		}
		else if(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IN_WATER))
		{
			w2 += 60;
		}
		else
		{
			w1 += 60;
		}
		
		// The draw falls in [0, total], and each branch tests the running sum of the weights in
		// the order they were declared.
		float rand = UnityEngine.Random.value * (w0 + w1 + w2 + w3);
		
		if(rand <= w0)
		{
			// continue chasing the player
			
			_GoToState(AquaFoeLogic.STATE.FOLLOW_PLAYER, 1);
		}
		else if(rand <= w0 + w1)
		{
			_GoToState(AquaFoeLogic.STATE.FIRE_BREATH_1);
		}
		else if(rand <= w0 + w1 + w2)
		{
			_GoToState(AquaFoeLogic.STATE.BODY_SLAM_1);
		}
		else
		{
			_GoToState(AquaFoeLogic.STATE.SPIN_ATTACK_1);
		}
	}
	
	void _RotateToFacePlayer(float degree_of_movement)
	{
		// rotate to face player
			
		float dest = GL.M_Vector2ToAngle(gale_transform.position - _transform.position);
		
		// The whole fish flips toward the player. When it faces left, 180 degrees is added because
		// the x-flip mirrors the sprite, so its nose still points at the player.
		if(gale_transform.position.x > _transform.position.x)
		{
			_transform.localScale = Vector3.one;
		}
		else
		{
			_transform.localScale = GL.flipped_x;
			dest += 180;
		}
		
		// Turns at most degree_of_movement degrees per tick, the shortest way around.
		float new_angle_z = Mathf.MoveTowardsAngle(_sprite.transform.eulerAngles.z, dest, degree_of_movement);
		_sprite.transform.eulerAngles = new Vector3(0, 0, new_angle_z);
	}
	
	void _CreateBubble(Vector3 bubble_origin, float variability)
	{
		// Bubbles appear within variability of the origin and drift upward.
		PT2.p_g.NEWTYPE_GraphicBurst(false, UnityEngine.Random.value > 0.5f ? 30 : 31, GL.M_GetLocationWithDevi(bubble_origin, new Vector2(variability, variability)), Color.white, 1f, 0, 0.2f, 0.3f)
			.SetMotion_CustomTweens(new Vector3(0, 0.25f, 0), 0.5f, 0.3f, 0, Vector3.one, Vector3.one, 0, new Vector3(0, 0.25f, 0), 0);
	}
	
	void _DelayedSplash()
	{
		// Called 0.2 s after a hit near the surface, and uses the position at that later moment.
		GL.E_GenerateWaterSplashViaBounds(_transform.position, _platbox.bounds, true, 141, 1f, 0.4f);
	}
	
	///
	
	bool _SpotPlayer(float view_distance_x = 10, float view_distance_y = 10)
	{
		bool facing_right = _transform.localScale.x > 0;
		
		Collider2D	view;
		
		// Looks 10 by 10 units ahead in the facing direction, using the player layer mask.
		view = GL.E_SightBox(_transform.position, new Vector2(view_distance_x, view_distance_y), facing_right ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER);
		
		if(view)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	void _SpitFire(int shot_num)
	{
		PT2.sound_g.PlayUncommonSfx("fire_fish_spit", _transform.position, 1f, 0.5f, 1.3f, 0);

		// The shot starts 1.3 units from the fish toward the player and is aimed from that point
		// at the player.
		Vector3 point = GL.M_GetPointOnCircle(_transform.position, 1.3f, GL.M_Vector2ToAngle(gale_transform.position - _transform.position));
		
		float angle_to_p = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - point);
		
		// shotnum
		
		if(shot_num % 4 == 0)		// straight
		{
		}
		else if(shot_num == 1 || shot_num == 3)		// skew left
		{
			angle_to_p += 7.5f;
		}
		else if(shot_num == 7 || shot_num == 5)		// skew right
		{
			angle_to_p -= 7.5f;
		}
		else if(shot_num == 2)		// skew left
		{
			angle_to_p += 15;
		}
		else			// skew right
		{
			angle_to_p -= 15;
		}
		
		// nozzle vfx
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, point, -1, Vector2.one, DIRECTION.UP, GL.white_color, false);
		
		PT2.p_g.NEWTYPE_BitsConicalBlast(9, angle_to_p, 60, 2, point, GL.orange_color, 15, 3);
		
		// spit
		ProjectileLogic ball = PT2.item_gen.SummonProjectile(point);
		
		ball.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_FIRE_SPIT);
		
		// Launch speed is random from 15 up to about 25, along the skewed angle. The remaining
		// movement arguments depend on whether the shot heads right.
		Vector2 initial_linear_vector = GL.M_AngleToVector2(angle_to_p, UnityEngine.Random.value * 10 + 15);
		ball.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, initial_linear_vector, initial_linear_vector.x > 0 ? 70 : 110, 0, 0, initial_linear_vector.x > 0, -15);
	}
	
	void _UpdateSpeedAndDirection(float max_spd = 6)
	{
		// Velocity is the gap to the target plus the approach offset, which is mirrored toward the
		// player's side. For example, with no offsets, a gap of (6, 8) has length 10, is above the
		// cap of 6, and is scaled by 0.6 to (3.6, 4.8).
		_velocity.x = _destination.x - _transform.position.x + (gale_transform.position.x > _transform.position.x ? _follow_gale_offset_x : -_follow_gale_offset_x);
		_velocity.y = _destination.y - _transform.position.y - _follow_gale_offset_y;
		
		if(_velocity.magnitude > max_spd)
		{
			_velocity *= max_spd / _velocity.magnitude;
		}
	}
	
	///
	///UTIL
	///
	
	public void InformStringEvent(string message)
	{
		// Animation events are ignored once the fish is defeated, so death animations are not
		// overridden.
		if(_hp <= 0)
		{
			return;
		} 
		
		switch(message)
		{
			case "play_idle":
				
				_anim.SetInteger(GL.anim, 0);
				
			break;
		
			case "play_swim":
				
				_anim.SetInteger(GL.anim, 1);
			
			break;
			
			case "shake_now":
			
				PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.0625f, LeanTweenType.linear, null);
				
			break;
			
			case "activate_tail_hitbox":
				// The spin's tail hit is timed by the animation. The tail hitbox stays on for 0.1
				// s, with a splash.
				GL.E_GenerateWaterSplashViaBounds(_transform.position, _platbox.bounds, true, 141, 1f, 0.4f);
				
				_hitbox_tail.Activate(0.1f, 0);
				
			break;
		}
	}
	
	public void InformEvent(int event_id)
	{
		switch (event_id)
        {
			case 1:
			break;
		}
	}
	
	///
	/// IOwnHurtbox
	///
	
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		bool defeated;
		
		// custom effects
		if(attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB) || attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
		{
			// Bomb and flame hits deal double damage. The doubled value is both shown and
			// subtracted from HP.
			attack_result.final_damage_transferred *= 2;
			PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
		}
		else{
			PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
		}

		// vfx
		if(attack_result.final_damage_transferred > 5)
		{
			// Hits over 5 damage add 3 extra droplets on top of the 2 every hit makes.
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 3, Vector2.one, DIRECTION.NONE, "4dd260");
		}
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 2, Vector2.one, DIRECTION.NONE, "4dd260");
		
		///
		
		_hp -= attack_result.final_damage_transferred;
		
		// deactivate hitbox
		_hitbox.Deactivate(0);
		
		if(_hp <= 0)
		{
			// sv + pref
			PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
			
			PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 1.5f, 0.15f, 3, 0, true);
			
			PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.red, Color.white, 1, 4, LeanTweenType.linear, null, true);
			
			_hurtbox.Activate(false, 0, 0);
			
			PT2.sound_g.PlayUncommonSfx("fire_fish_death", _transform.position, 1f, 0.3f, GL.M_RandomPitch(1, 0.1f), 0);
			
			defeated = true;
		}
		else
		{
			// knock forward
			_velocity = attack_result.knock_back;
			
			PT2.sound_g.PlayUncommonSfx("fire_fish_hurt", _transform.position, 1f, 0.4f, 1f, 0);
			
			PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 1.5f, 0.15f, 3, 0, true);
			
			PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.red, Color.white, 0.5f, 4, LeanTweenType.linear, null, true);
			
			defeated = false;
		}
		
		// Defeat also passes through HURT. _STATE_Hurt starts DEFEAT_1 one second later because HP
		// is not above 0.
		_GoToState(AquaFoeLogic.STATE.HURT);
		
		return defeated;
	}
	
	public void InformAttackResult(Hurtbox.AttackResult attack_result)
	{
	}
}
