/*
 * Drives a troll enemy as a finite state machine. Initialize_Troll, and optionally
 * AdditionalGISInit, picks a starting state; _GoToState sets up animation, velocity and effects
 * for that state and stores its per-tick handler in StateFn; FixedUpdate advances _wait_time, runs
 * the handler, applies gravity and moves through Mover2. While unaggroed, the troll patrols or
 * stands guard and watches for the player with _SpotPlayer and _ScanEnvironment. Once alerted,
 * _STATE_AggroIdle keeps calling _ChooseNextAttack, a weighted random pick among walking, a jump
 * stomp, a net throw and a club swing. Animation callbacks reach InformStringEvent and
 * InformEvent, which fire the hits and projectiles, while ReceiveAttackResult applies damage,
 * knockback, staggering and the defeat sequence that recycles the object.
 */
using UnityEngine;

public class TrollLogic : MonoBehaviour , IGaleJumpable , IOwnHurtbox , IOwnHitbox , IMessageInterface {

	// Terminal velocity of the falling speed, in units/seconds.
	private static float _terminal_vy = -20.0f;

	/// <summary>
	/// Set in Awake by child name: the Hitbox child called "HitboxClub" lands here, and any other
	/// Hitbox child goes to _hitbox_feet.
	/// </summary>
	private Hitbox _hitbox_club;
	private Hitbox _hitbox_feet;
	private Hurtbox _hurtbox;

	/// <summary>
	/// Per-tick handler of the current state. Only _GoToState assigns it, and the defeat path sets
	/// it to null so FixedUpdate stops running state logic.
	/// </summary>
	private System.Action StateFn;

	private Mover2 _mover2;

	private Animator _anim;
	private SpriteRenderer _sprite;
	private Transform _transform;
	private LoopingAudioLogic _my_looping_audio;
	private EnemyHealthHudLogic _my_health_bar;

	/// <summary>
	/// Velocity in units per second that the states drive; FixedUpdate scales it by Time.deltaTime
	/// before moving.
	/// </summary>
	private Vector3 _velocity;
	/// <summary>
	/// Horizontal knockback from the last hit, added on top of _velocity.x and decayed by 0.9 per
	/// tick in FixedUpdate until it drops below 0.01.
	/// </summary>
	private float _momentum_x;

	// Health / battle variables
	private int hp;
	private int max_hp;
	
	/// <summary>
	/// Seconds since the last state change. It is advanced every FixedUpdate and reset by
	/// _GoToState, and most states compare it with a threshold to time their exit.
	/// </summary>
	private float _wait_time;
	/// <summary>
	/// Per-state scratch values zeroed by _GoToState: tick counters for the sight-check intervals,
	/// or a one-shot flag in the jump states.
	/// </summary>
	private int _misc_counter;
	private int _misc_counter2;


	/// <summary>
	/// True once the troll has noticed the player. It switches _SpotPlayer to the liftable player
	/// mask without a line-of-sight test, ends the doubled damage an unaware troll takes, and makes
	/// InformEvent ignore further alerts.
	/// </summary>
	private bool _aggroed;
	/// <summary>
	/// Set when patrol meets a wall or chasm; PACE_FORWARD consumes it by flipping the facing
	/// before it starts walking.
	/// </summary>
	private bool _turn_around;

	private string _instruction;

	private string _object_code;
	private string _defeated_GIS;
	private string _alerted_GIS;


	/// <summary>
	/// Last action picked by _ChooseNextAttack; the weight of that action is halved on the next
	/// pick.
	/// </summary>
	private TROLL_STATE _prev_move;
	/// <summary>
	/// Rises on each _ChooseNextAttack call made while the player is more than 15 units away and
	/// falls, not below zero, on closer calls; it is read only when _can_lose_aggro is set.
	/// </summary>
	private int _pointless_acts_num;
	private bool _can_lose_aggro;


	/// <summary>
	/// Several states share a handler: ALERTED and AGGRO_IDLE both run _STATE_AggroIdle,
	/// DROP_IN_FIGHT reuses _STATE_JumpAtk2, and SENTRY, SENTRY_ALT and IDLE share one setup case.
	/// </summary>
	private enum TROLL_STATE {
		KNIGHT_SPAWNING_IN , SENTRY , SENTRY_ALT , HURT_STAGGER , IDLE , PACE_FORWARD , PREP_JUMP , JUMP_UP ,
			JUMP_LAND_IDLE , AGGRO_IDLE , AGGRO_WALK , DROP_IN_FIGHT , ATK_JUMP_1 , ATK_JUMP_2 , ATK_JUMP_3 , ATK_THROW , ATK_CLUB , ALERTED
	}

	
	
	/// <summary>
	/// Caches components and registers itself as the client of the child SpriteEventScript.
	/// </summary>
	private void Awake() {
		_transform = transform;
		_anim = GetComponentInChildren <Animator>();
		_sprite = _anim.GetComponent <SpriteRenderer>();
		_mover2 = GetComponent <Mover2>();
		
		GetComponentInChildren <SpriteEventScript>().client = this;
		
		_hurtbox = GetComponentInChildren <Hurtbox>();
		
		Hitbox[] hboxes = GetComponentsInChildren <Hitbox>();
		// If more than one Hitbox child has another name, the last one found becomes _hitbox_feet.
		for ( int i = 0; i < hboxes.Length; i++ ) {
			if ( hboxes[i].transform.name == "HitboxClub" ) {
				_hitbox_club = hboxes[i];
			} else {
				_hitbox_feet = hboxes[i];
			}
		}
	} // end of Awake()

	private void Start() {
		// Tags the object and sets the Mover2 collision rule; both hitboxes take their attack
		// stats from DB.AT_map by key.
		gameObject.tag = GL.tag_enemy_wall;
		_mover2.SetCollisionRule ( Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE );
		
		_hitbox_club.attack_stats = DB.AT_map [ "p1_troll_smash" ];
		_hitbox_feet.attack_stats = DB.AT_map [ "p1_troll_stomp" ];
	} // end of Start()

	/// <summary>
	/// Resets the troll for use. It stores the object code and both GIS strings, restores 165 hp,
	/// requests a looping footstep audio object that follows the troll, and sets facing, sprite
	/// scale, sort order and colour. It then reactivates the hurtbox and parses the instruction,
	/// returning itself so the call can be chained.
	/// </summary>
	public TrollLogic Initialize_Troll ( string object_code , string defeated_GIS , string alerted_GIS , bool face_right , string instruction = null) {
		_object_code = object_code;
		_defeated_GIS = defeated_GIS;
		_alerted_GIS = alerted_GIS;

		_instruction = instruction;

		max_hp = hp = 165;

		_turn_around = false;

		_momentum_x = 0.0f;

		_pointless_acts_num = 0;
		_can_lose_aggro = false;
		
        // The audio object is requested on every initialization and released in the defeat path of
        // ReceiveAttackResult.
        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow (  _transform  );
        _my_looping_audio.SetUp ( false , 0 , "troll_step"  , false , 1.0f , 1.0f , 1.0f , 20.0f , true );
		
		
		_velocity = Vector3.zero;
		

		_wait_time = -1.0f + 0.25f * Random.value;
		
		_transform.localScale = face_right ? Vector3.one : GL.flipped_x;
		
		_sprite.transform.localScale = Vector3.one;
		GL.ResolveSpriteRenderOrder(  _sprite , GL.M_CreateSortOrder_AnyLayer60s ( "game_objects" )  );


		_hurtbox.Activate ( true , 0.0f , 0.0f );
		_sprite.color = Color.white;

		bool initial_state_set = false;
		// The instruction is split on commas with no trimming, so "sentry, can_lose_aggro" fails
		// on the token " can_lose_aggro" and throws. Any unknown token throws. If both sentry and
		// sentry_alt appear, the later one wins because each calls _GoToState.
		if ( instruction != null ) {
			string[] instrs = instruction.Split ( ',' );
			foreach ( string inst in instrs ) {
				if ( inst == "can_lose_aggro" ) {
					_can_lose_aggro = true;
				} else if ( inst == "sentry" ) {
					_GoToState ( TROLL_STATE.SENTRY );
					initial_state_set = true;
				} else if ( inst == "sentry_alt" ) {
					_GoToState ( TROLL_STATE.SENTRY_ALT );
					initial_state_set = true;
				} else {
					throw new System.Exception ( "Unrecognized instruction passed to Troll!! Culprit: " + instruction );
				}
			}
		}
		
		// Without a sentry instruction the troll starts in IDLE.
		if ( !initial_state_set ) {
			_GoToState ( TROLL_STATE.IDLE );
		}
		
		return this;
	} // end of Initialize_Troll()
	
	/// <summary>
	/// Call after Initialize_Troll, because the bar's starting fill divides hp by max_hp. A
	/// life_bar_num of 0 means no health bar; otherwise bar slot life_bar_num - 1 is used. The
	/// troll then starts in the drop-in stomp.
	/// </summary>
	public void AdditionalGISInit ( int life_bar_num ) {
		if ( life_bar_num != 0 ) {
			_my_health_bar = PT2.item_gen.GetEnemyHealthBar ( life_bar_num  - 1 , "ff0000" , ((float) hp) / ( (float) max_hp ) );
		}
		_GoToState ( TROLL_STATE.DROP_IN_FIGHT );
		// DROP_IN_FIGHT runs _STATE_JumpAtk2, which goes to ATK_JUMP_3 as soon as
		// collision_info.below is true. FixedUpdate runs the handler before moving, so a stale
		// ground flag would trigger the landing on the first tick.
		_mover2.collision_info.below = false;
	} // end of AdditionalGISInit()
	
//========== FINITE STATE MACHINE
	
	private void _GoToState ( TROLL_STATE new_state , float new_wait_time = 0.0f ) {
		// Every transition zeroes the timer (or sets it to new_wait_time), both scratch counters
		// and the animator speed; each case then sets the animation index, velocity, effects and
		// StateFn. Values a case does not touch, such as _velocity.y, carry over, and
		// ReceiveAttackResult relies on this when it sets the stagger's vertical speed before
		// entering HURT_STAGGER.
		_wait_time = new_wait_time;
		_misc_counter = 0;
		_misc_counter2 = 0;
		
		_anim.speed = 1.0f;

		bool found_gale_to_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;
		
		switch ( new_state ) {
		case TROLL_STATE.KNIGHT_SPAWNING_IN:
			_anim.SetInteger ( GL.anim , 0 );
			_sprite.color = Color.clear;
			_velocity = Vector3.zero;
			StateFn = _SPEARKNIGHT_STATE_SpawningIn;
			break;
		case TROLL_STATE.SENTRY:
		case TROLL_STATE.SENTRY_ALT:
		case TROLL_STATE.IDLE:
			_aggroed = false;
			_pointless_acts_num = 0;
			// Only horizontal speed is cleared, so a troll entering idle in mid-air keeps falling.
			_velocity.x = 0.0f;
			_anim.SetInteger ( GL.anim , 0 );
			if ( new_state == TROLL_STATE.IDLE ) {
				StateFn = _STATE_Idle;
			} else if ( new_state == TROLL_STATE.SENTRY ) {
				StateFn = _STATE_Sentry;
			} else {
				StateFn = _STATE_SentryAlt;
			}
			break;
		case TROLL_STATE.PACE_FORWARD:
			// The flip happens here, after the idle pause, not at the moment the obstacle was
			// found.
			if ( _turn_around ) {
				_transform.localScale = _transform.localScale.x > 0.0f ? GL.flipped_x : Vector3.one;
			}
			_turn_around = false;
			_velocity.x = _transform.localScale.x > 0.0f ? 2.5f : -2.5f;
			_anim.SetInteger ( GL.anim , 1 );
			// A random start staggers the first scan. _STATE_Pace scans once the counter reaches
			// 6, so a start of 3 scans on the third tick, a start of 0 on the sixth and a start of
			// 6 on the first.
			_misc_counter = Random.Range ( 0 , 7 );
			StateFn = _STATE_Pace;
			break;
		case TROLL_STATE.PREP_JUMP:
			_velocity.x = 0.0f;
			_anim.SetInteger ( GL.anim , 2 );
			StateFn = _STATE_JumpPrep;
			break;
		case TROLL_STATE.JUMP_UP:
			PT2.juicer.J_ScaleSineWobble (  _sprite.transform , 0.5f , 0.1f , 2 , LeanTweenType.linear , null , 0.0f );
            _my_looping_audio.PlayOneShot ( 1.2f );
			// Leaps 5 units/s forward and 13 up; the gravity of 38 in FixedUpdate stops the rise
			// after about 0.34 s (13 / 38).
			_velocity = new Vector3 ( _transform.localScale.x > 0.0f ? 5.0f : -5.0f , 13.0f , 0.0f );
			StateFn = _STATE_JumpUp;
			break;
		case TROLL_STATE.JUMP_LAND_IDLE:
            // The nested _GoToState resets the timer and installs an idle handler. The two lines
            // after it then replace that handler's animation with the landing animation 4.
            if ( _aggroed ) {
                _GoToState ( TROLL_STATE.AGGRO_IDLE );
            } else {
                _GoToState ( TROLL_STATE.IDLE );
            }
            _my_looping_audio.PlayOneShot ( 0.9f );
			_anim.SetInteger ( GL.anim , 4 );
			break;
		case TROLL_STATE.ALERTED:
			// GIS instructions run only when an alert string was given.
			if ( _alerted_GIS != null ) {
				PT2.GIS_ProcessInstructions (  _alerted_GIS , _transform.position  );
			}
			// _aggroed is set before _SendOutAlerts fires a second later, so an alert that comes
			// back to this troll is ignored by InformEvent.
			_aggroed = true;
			LeanTween.delayedCall ( PT2.OBJ_CLR_ON_LVL_LOAD , 1.0f , _SendOutAlerts );
			PT2.item_gen.DisplaySymbol (  _transform.position + Vector3.up , DamageNumberLogic.SYMBOL.EXCLAMATION , DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED );
			_anim.SetInteger ( GL.anim , 0 );
			_velocity.x = 0.0f;
			PT2.sound_g.PlayUncommonSfx (  "troll_alert"  , _transform.position , 1.0f , 0.5f , GL.M_RandomPitch ( 1.0f ) , 0.0f  );
			StateFn = _STATE_AggroIdle;
			// Starting at -0.5 means _STATE_AggroIdle waits 1 s, not 0.5 s, before the first
			// attack choice.
			_wait_time = -0.5f;
			break;
		case TROLL_STATE.AGGRO_IDLE:
			_aggroed = true;
			_velocity.x = 0.0f;
			_anim.SetInteger ( GL.anim , 0 );
			StateFn = _STATE_AggroIdle;
			break;
		case TROLL_STATE.AGGRO_WALK:
			_FacePlayer();
			// The chase walk is 5 units/s, double the patrol speed, and the animation runs at
			// double speed to match.
			_velocity.x = _transform.localScale.x > 0.0f ? 5.0f : -5.0f;
			_anim.SetInteger ( GL.anim , 1 );
			_anim.speed = 2.0f;
			_misc_counter = Random.Range ( 0 , 7 );
			StateFn = _STATE_AggroPace;
			break;
		case TROLL_STATE.ATK_JUMP_1:
			PT2.sound_g.PlayUncommonSfx (  "troll_growl3"  , _transform.position , 1.0f , 0.4f , GL.M_RandomPitch ( 1.0f ) , 0.0f  );
			// Turning toward the player here, and again at ATK_JUMP_2, fixes the direction of the
			// windup and of the leap.
			_FacePlayer();
			_velocity.x = 0.0f;
			_anim.SetInteger ( GL.anim , 5 );
			PT2.juicer.J_ShakeZero (  _sprite.transform , 1.0f , 0.03125f  );
			StateFn = _STATE_JumpAtk1;
			break;
		case TROLL_STATE.DROP_IN_FIGHT:
			_FacePlayer();
			_anim.SetInteger ( GL.anim , 3 );
			_velocity =  Vector2.zero;
			StateFn = _STATE_JumpAtk2;
			break;
		case TROLL_STATE.ATK_JUMP_2:
			_FacePlayer();
			PT2.sound_g.PlayUncommonSfx (  "heavy_jump"  , _transform.position , 1.0f , 0.4f , 0.9f , 0.0f  );
			PT2.juicer.J_ScaleSineWobble (  _sprite.transform , 0.5f , 0.2f , 2 , LeanTweenType.linear , null , 0.0f );
			PT2.camera_control.ActionKick (  new Vector2 ( 0.0f , 0.25f ) , 0.75f  );
			_anim.SetInteger ( GL.anim , 6 );
			_velocity.y = 26.0f;
			// Horizontal speed is the gap to the player divided by 1.38 and clamped to ±13. A
			// player 10 units right gives 7.25 units/s; one 20 units right gives 14.49, clamped to
			// 13, so a far player is undershot.
			_velocity.x = ( PT2.gale_script.GetTransform().position.x - _transform.position.x ) / 1.38f;
			_velocity.x = Mathf.Clamp ( _velocity.x , -13.0f , 13.0f );
			StateFn = _STATE_JumpAtk2;
			break;
		case TROLL_STATE.ATK_JUMP_3:
			_velocity.x = 0.0f;
			// Landing ends the stomp's foot hitbox that _STATE_JumpAtk2 switched on during the
			// descent.
			_hitbox_feet.Deactivate ( 0.0f );
			PT2.sound_g.PlayUncommonSfx (  "heavy_stomp"  , _transform.position , 1.0f , 0.6f , 0.8f , 0.0f  );
			PT2.camera_control.ActionShake ( 0.25f , 0.0625f );
			PT2.p_g.GenerateCustomParticles (  ParticleGenerator.C_PART.P1_CLOUD ,new Vector3(_transform.position.x, _transform.position.y - 1.5f, 0.0f),2,Vector2.one, DIRECTION.UP,null,false );
			_anim.SetInteger ( GL.anim,4 );
				PT2.p_g.GenerateCustomParticles(  ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x - 1.25f, _transform.position.y - 0.875f,0.0f),-1,0.7f * Vector2.one,DIRECTION.LEFT,"8c6239",false  );
				PT2.p_g.GenerateCustomParticles(  ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x + 1.25f, _transform.position.y - 0.875f,0.0f),-1,0.7f * Vector2.one,DIRECTION.RIGHT,"8c6239",false  );
			Debug.DrawLine(_transform.position, new Vector3(_transform.position.x, _transform.position.y - 2.0f,0.0f),Color.cyan,0.5f);
			// Debris is thrown only when ground lies within 2 units below the troll; the two
			// _DebrisAttack calls then launch four rocks in total.
			if ( Physics2D.Linecast (   (Vector2) _transform.position , new Vector2( _transform.position.x , _transform.position.y - 2.0f )   , GL.mask_GROUND) ) {
				PT2.p_g.GenerateCustomParticles ( ParticleGenerator.C_PART.COLOR_BITS,_transform.position, 3,Vector2.one,DIRECTION.UP, "7f5c44",false  );
				_DebrisAttack ( true );
				_DebrisAttack ( false );
			}
			// Adds a short-lived ENEMY-team hitbox with the "p1_boar_wind" stats, placed one unit
			// below the troll.
			PT2.item_gen.BorrowHitbox (  0.1f , false ,
				_transform.position + new Vector3 ( 0.0f , -1.0f , 0.0f ) , new Vector2 ( 2.0f , 2.0f ) , DB.AT_map [ "p1_boar_wind" ] , null , Hitbox.TEAM_ORIENTATION.ENEMY
			);
			StateFn = _STATE_JumpAtk3;
			break;
		case TROLL_STATE.ATK_THROW:
			// Throw and club set _aggroed themselves, so entering them directly still marks the
			// troll as aggroed.
			_aggroed = true;
			_velocity.x = 0.0f;
			_anim.SetInteger ( GL.anim , 7 );
			_FacePlayer();
			PT2.sound_g.PlayUncommonSfx (  "troll_growl1"  , _transform.position , 1.0f , 0.4f , GL.M_RandomPitch ( 1.0f ) , 0.0f  );
			StateFn = _STATE_ThrowAtk1;
			break;
		case TROLL_STATE.ATK_CLUB:
			_aggroed = true;
			_velocity.x = 0.0f;
			_anim.SetInteger ( GL.anim , 8 );
			_FacePlayer();
			PT2.sound_g.PlayUncommonSfx (  "troll_growl2"  , _transform.position , 1.0f , 0.4f , GL.M_RandomPitch ( 1.0f ) , 0.0f  );
			PT2.sound_g.PlayUncommonSfx (  "raise_weapon"  , _transform.position , 1.0f , 0.4f , 0.7f , 0.0f  );
			StateFn = _STATE_ClubAtk1;
			break;
		case TROLL_STATE.HURT_STAGGER:
			// Velocity is not reset, so the vertical knockback set just before this call by
			// ReceiveAttackResult takes effect.
			PT2.sound_g.PlayUncommonSfx (  "troll_hurt"  , _transform.position , 1.0f , 0.4f , GL.M_RandomPitch ( 1.0f ) , 0.0f  );
			_anim.SetInteger ( GL.anim , 9 );
			StateFn = _STATE_Hurt;
			break;
		}
	} // end of _GoToState()

	/// <summary>
	/// Stands guard without patrolling. Horizontal speed is damped by 0.85 per grounded tick, and
	/// every 8th tick the troll looks up to 12 units ahead.
	/// </summary>
	private void _STATE_Sentry() {
		if ( _mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		}

		_misc_counter++;
		if ( _misc_counter % 8 == 0 ) {
			_misc_counter = 0;
            if ( _SpotPlayer ( 12.0f ) ) {
				_GoToState ( TROLL_STATE.ALERTED );
			}
		}
	} // end of _STATE_Sentry()

	/// <summary>
	/// The counter is not reset at the sight check, so it counts ticks since the state began; tick
	/// 160 plays a small wobble. After 4 s the troll flips and re-enters SENTRY_ALT, which zeroes
	/// timer and counter, so it watches each side in turn.
	/// </summary>
	private void _STATE_SentryAlt() {
		if ( _mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		}
		
		_misc_counter++;
		if ( _misc_counter % 8 == 0 ) {
			if ( _SpotPlayer(12.0f) ) {
				_GoToState ( TROLL_STATE.ALERTED );
			}
		}

		if ( _misc_counter == 160 ) {
			PT2.juicer.J_ScaleSineWobble (  _sprite.transform , 0.4f , 0.1f , 2 , LeanTweenType.linear , null , 0.0f );
		}
		
		if ( _wait_time > 4.0f ) {
			_transform.localScale =  _transform.localScale.x > 0.0f ? GL.flipped_x : Vector3.one;
			_GoToState (  TROLL_STATE.SENTRY_ALT  );
		}
	}

	/// <summary>
	/// Fades in with alpha 2 * _wait_time: 0 at entry and fully opaque at 0.5 s, when it hands over
	/// to _ChooseNextAttack.
	/// </summary>
	private void _SPEARKNIGHT_STATE_SpawningIn() {
		_sprite.color = new Color ( 1.0f , 1.0f , 1.0f , 2.0f * _wait_time );
		if ( _wait_time > 0.5f ) {
			_sprite.color = Color.white;
			_ChooseNextAttack();
		}
	} // end of _SPEARKNIGHT_STATE_SpawningIn()
	
	/// <summary>
	/// Checks sight every 10th tick, since the counter resets after passing 9, and starts
	/// patrolling after 2 s.
	/// </summary>
	private void _STATE_Idle() {
		if ( _mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		}
		
		_misc_counter++;
		if ( _misc_counter > 9 ) {
			_misc_counter = 0;
			if ( _SpotPlayer(12.0f) ) {
				_GoToState ( TROLL_STATE.ALERTED );
			}
		}
		
		// If the sight check above switched to ALERTED, the timer is now -0.5, so this test cannot
		// also fire on the same tick.
		if ( _wait_time > 2.0f ) {
			_GoToState ( TROLL_STATE.PACE_FORWARD );
		}
	} // end of _STATE_Idle()
	
	
	/// <summary>
	/// Patrol logic runs every sixth tick. Sight to 12 units wins first, then the terrain scan in
	/// the facing direction.
	/// </summary>
	private void _STATE_Pace() {
		_misc_counter++;
		if ( _misc_counter < 6 ) {
			return;
		}
		_misc_counter = 0;
		
		if ( _SpotPlayer(12.0f) ) {
				_GoToState ( TROLL_STATE.ALERTED );
            	return;
		}
		
		
		RECOMMENDED_COA choice = _ScanEnvironment( _transform.localScale.x > 0.0f );
		
		// Walking forward ends in idle after 5 s. A wall or chasm ends in idle with _turn_around
		// set, so the next PACE_FORWARD walks the other way. A step up leads to a jump.
		if ( choice == RECOMMENDED_COA.MOVE_FORWARD ) {
			if ( _wait_time > 5.0f ) {
				_GoToState ( TROLL_STATE.IDLE );
			}
		} else if ( choice == RECOMMENDED_COA.TURN_BACK_CHASM || choice == RECOMMENDED_COA.TURN_BACK_WALL ) {
			_GoToState ( TROLL_STATE.IDLE );
			_turn_around = true;
		} else if ( choice == RECOMMENDED_COA.JUMP ) {
			_GoToState ( TROLL_STATE.PREP_JUMP );
		}
	} // end of _STATE_Pace()
	
	/// <summary>
	/// Same cadence as patrol, but a player within 2.5 units triggers the club. Forward chasing is
	/// capped at 2.5 s, and an obstacle makes the troll face the player and return to the aggro
	/// hub.
	/// </summary>
	private void _STATE_AggroPace() {
		_misc_counter++;
		if ( _misc_counter < 6 ) {
			return;
		}
		_misc_counter = 0;
		
		if ( _SpotPlayer( 2.5f ) ) {
            _GoToState ( TROLL_STATE.ATK_CLUB );
            return;
		}
		
		RECOMMENDED_COA choice = _ScanEnvironment( _transform.localScale.x > 0.0f );
		
		if ( choice == RECOMMENDED_COA.MOVE_FORWARD ) {
			if ( _wait_time > 2.5f ) {
				_GoToState ( TROLL_STATE.AGGRO_IDLE );
			}
		} else if ( choice == RECOMMENDED_COA.TURN_BACK_CHASM || choice == RECOMMENDED_COA.TURN_BACK_WALL ) {
			_FacePlayer();
			_GoToState ( TROLL_STATE.AGGRO_IDLE );
		} else if ( choice == RECOMMENDED_COA.JUMP ) {
			_GoToState ( TROLL_STATE.PREP_JUMP );
		}
	} // end of _STATE_AggroPace()
	
	
	/// <summary>
	/// Crouches for 0.5 s before JUMP_UP.
	/// </summary>
	private void _STATE_JumpPrep() {
		if ( _mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		}
		
		if ( _wait_time > 0.50f ) {
			_GoToState ( TROLL_STATE.JUMP_UP );
		}
	} // end of _STATE_JumpPrep()
	
	/// <summary>
	/// A 1 s windup, with the shake started in _GoToState, before the leap of ATK_JUMP_2.
	/// </summary>
	private void _STATE_JumpAtk1() {
		if ( _mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		}

		if ( _wait_time > 1.0f ) {
			_GoToState ( TROLL_STATE.ATK_JUMP_2 );
		}
	} // end of _STATE_JumpAtk1()

	/// <summary>
	/// _misc_counter works as a one-shot flag: on the first tick with downward speed the falling
	/// animation starts and the foot hitbox is switched on. Touching ground starts ATK_JUMP_3.
	/// </summary>
	private void _STATE_JumpAtk2() {
		if ( _misc_counter == 0 && _velocity.y < 0.0f ) {
			_misc_counter = 1;
			_anim.SetInteger ( GL.anim , 3 );
			_hitbox_feet.Activate ( 3.0f , 0.0f );
		}

		if ( _mover2.collision_info.below ) {
			_GoToState ( TROLL_STATE.ATK_JUMP_3 );
		}
	} // end of _STATE_JumpAtk2()
	
	/// <summary>
	/// Half a second of recovery after the stomp, then back to the aggro hub.
	/// </summary>
	private void _STATE_JumpAtk3() {
		if ( _wait_time > 0.5f ) {
			_GoToState ( TROLL_STATE.AGGRO_IDLE );
		}
	} // end of _STATE_JumpAtk3()

	/// <summary>
	/// Same one-shot switch to the falling animation as the stomp. Landing only counts after 0.5 s,
	/// so ground contact in the first half second of the jump is not taken as a landing.
	/// </summary>
	private void _STATE_JumpUp() {
		if ( _misc_counter == 0 && _velocity.y < 0.0f ) {
			_misc_counter = 1;
			_anim.SetInteger ( GL.anim , 3 );
		}
		
		if ( _wait_time > 0.5f && _mover2.collision_info.below ) {
			_GoToState ( TROLL_STATE.JUMP_LAND_IDLE );
		}
	} // end of _STATE_JumpUp()
	
	/// <summary>
	/// Leaves the stagger only when at least 0.5 s has passed and the troll is grounded.
	/// </summary>
	private void _STATE_Hurt() {
		if ( _mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		}
		
		if ( _wait_time > 0.5f && _mover2.collision_info.below ) {
			_GoToState ( TROLL_STATE.AGGRO_IDLE );
		}
	} // end of _STATE_Hurt()
	
	/// <summary>
	/// Hub of all aggressive behaviour: after 0.5 s of standing, the next action is chosen.
	/// </summary>
	private void _STATE_AggroIdle() {
		if ( _mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		}
		
		if ( _wait_time > 0.5f ) {
			_ChooseNextAttack();
		}
	} // end of _STATE_AggroIdle()
	
	/// <summary>
	/// Decelerates more gently (0.92 per grounded tick), snaps speeds under 0.1 to zero, and
	/// returns to the hub after 0.8 s.
	/// </summary>
	private void _STATE_AggroCharge3() {
		if ( _mover2.collision_info.below) {
			_velocity.x *= 0.92f;
		}
		
		if ( Mathf.Abs ( _velocity.x ) < 0.1f ) {
			_velocity.x = 0.0f;
		}

		if ( _wait_time > 0.8f ) {
			_GoToState ( TROLL_STATE.AGGRO_IDLE );
		}
	} // end of _STATE_AggroCharge3()

	/// <summary>
	/// The swing's damage comes from the "swing_atk" animation event during this 1.875 s window.
	/// </summary>
	private void _STATE_ClubAtk1() {
		if ( _mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		}
		
		if ( _wait_time > 1.875f ) {
			_GoToState ( TROLL_STATE.AGGRO_IDLE );
		}
	} // end of _STATE_ClubAtk1()
	
	/// <summary>
	/// The net leaves on the "net_throw" animation event during this 2.375 s window.
	/// </summary>
	private void _STATE_ThrowAtk1() {
		if ( _mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		}
		
		if ( _wait_time > 2.375f ) {
			_GoToState ( TROLL_STATE.AGGRO_IDLE );
		}
	} // end of _STATE_ThrowAtk1()
	
	private enum RECOMMENDED_COA {
		MOVE_FORWARD , TURN_BACK_WALL , TURN_BACK_CHASM , JUMP
	}
	/// <summary>
	/// Probes four points look_ahead_x ahead: 0.75 above, and 0.75, 1.75 and 3.75 below the troll's
	/// position. The upper two test ground or liftables; the lower two test ground only.
	/// </summary>
	private RECOMMENDED_COA _ScanEnvironment ( bool look_right , float look_ahead_x = 1.5f ) { 
		Vector2 HG1, HG2, HG3, HG4;
		if ( look_right ) {
			HG1 = new Vector2 (  _transform.position.x + look_ahead_x , _transform.position.y + 0.75f  );
			HG2 = new Vector2 (  _transform.position.x + look_ahead_x , _transform.position.y - 0.75f );
			HG3 = new Vector2 (  _transform.position.x + look_ahead_x , _transform.position.y - 1.75f );
			HG4 = new Vector2 (  _transform.position.x + look_ahead_x , _transform.position.y - 3.75f );
		} else {
			HG1 = new Vector2 (  _transform.position.x - look_ahead_x , _transform.position.y + 0.75f  );
            HG2 = new Vector2 (  _transform.position.x - look_ahead_x , _transform.position.y - 0.75f );
            HG3 = new Vector2 (  _transform.position.x - look_ahead_x , _transform.position.y - 1.75f );
			HG4 = new Vector2 (  _transform.position.x - look_ahead_x, _transform.position.y - 3.75f );
		}
		
		bool hg1 = Physics2D.OverlapPoint ( HG1 , GL.mask_GROUND_LIFTABLE);
		bool hg2 = Physics2D.OverlapPoint (  HG2 , GL.mask_GROUND_LIFTABLE );
		bool hg3 = Physics2D.OverlapPoint (  HG3 , GL.mask_GROUND );
		bool hg4 = Physics2D.OverlapPoint (  HG4 , GL.mask_GROUND );
		 
		// Open space at both upper points with ground at the third point is walkable. Both upper
		// points blocked is a wall. Only the lower upper point blocked is a step to jump.
		if ( !hg1  && !hg2 && hg3 ) {
			return RECOMMENDED_COA.MOVE_FORWARD;
		} else if ( hg1 && hg2 ) {
			return RECOMMENDED_COA.TURN_BACK_WALL;
		} else if ( !hg1 && hg2 ) {
			return RECOMMENDED_COA.JUMP;
		}
		// No ground at either low point is a chasm, unless a GL.mask_OWP collider crosses the
		// segment between the second and third probes. Any other mix, such as ground only at the
		// lowest probe, counts as walkable.
		if ( !hg4 && !hg3 ) {
			if (  Physics2D.Linecast ( HG2 , HG3 ,   GL.mask_OWP  )  ) {
				return RECOMMENDED_COA.MOVE_FORWARD;
			}
			return RECOMMENDED_COA.TURN_BACK_CHASM;
		}
		
		return RECOMMENDED_COA.MOVE_FORWARD;
	} // end of _ScanEnvironment()
	
	private void _ThrowNet() {
        PT2.sound_g.PlayUncommonSfx (  "troll_throw"  , _transform.position , 1.0f , 0.5f , GL.M_RandomPitch ( 1.0f ) , 0.0f  );
		// The net starts 2 units ahead of the troll and 1 unit up.
		Vector3 throw_pos = _transform.localScale.x > 0.0f ? 
			new Vector3 (   _transform.position.x + 2.0f , _transform.position.y + 1.0f , 0.0f   ) :
			new Vector3 (   _transform.position.x - 2.0f , _transform.position.y + 1.0f , 0.0f   );
		
		ProjectileLogic pl = PT2.item_gen.SummonProjectile (  throw_pos );
		pl.SetProjectileType (  ProjectileLogic.PROJECTILE_TYPE.P1_TROLL_NET );
		
		float grav = -30.0f;
		// Aims an arc at the player's current position using the same gravity, -30, that is passed
		// to SetMovement. Clamping the speed to 25 makes far targets receive a shorter throw.
		Vector2 v = GL.M_CalculateProjectileArcVelocity (  throw_pos , PT2.gale_script.GetTransform().position , 20.0f, grav );
		v = Vector2.ClampMagnitude (  v , 25.0f );
		pl.SetMovement (  ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN , v ,  v.x > 0.0f ? 70.0f : 110.0f , 180.0f , grav , v.x > 0.0f , v.x > 0.0f ? -21.0f : 21.0f , 0.0f );
	}
	
	
	private void _SendOutAlerts() {
		// Broadcasts event 911 over a 20 by 20 area around the troll; InformEvent treats 911 and
		// 912 as alerts.
		GL.E_AlertNearbyAllies ( 911 , _transform.position , new Vector2 ( 20.0f , 20.0f ) );
	} // end of _SendOutAlerts()
	
	private bool _SpotPlayer ( float view_distance = 12.0f , bool reverse_direction = false , bool require_line_of_sight = true ) {
		// Looks only in the facing direction, or the opposite when reverse_direction is set, with
		// a view_distance by 2 sight box.
		bool player_to_the_right = _transform.localScale.x > 0.0f;
		
		if ( reverse_direction ) {
			player_to_the_right = !player_to_the_right;
		}
		
		if ( _aggroed ) {
			// Once aggroed, the liftable player mask is used and no line-of-sight test is made.
			Collider2D gale_gameobj = GL.E_SightBox(  _transform.position , new Vector2 ( view_distance , 2.0f )  , player_to_the_right ? DIRECTION.RIGHT : DIRECTION.LEFT , GL.mask_PLAYER_LIFTABLE );
			if ( gale_gameobj != null ) {
				return true;
			}
		} else {
			Collider2D gale_gameobj = GL.E_SightBox(  _transform.position , new Vector2 ( view_distance , 2.0f )  ,player_to_the_right ? DIRECTION.RIGHT : DIRECTION.LEFT , GL.mask_PLAYER );
			if ( gale_gameobj != null ) {
				if ( !require_line_of_sight ) {
					return true;
				}
				// Unaggroed, the player counts as seen only if no ground or liftable lies on the
				// line from one unit above the troll to the found collider.
				if (  Physics2D.Linecast (  _transform.position + Vector3.up , gale_gameobj.transform.position , GL.mask_GROUND_LIFTABLE )  ) {
					return false;
				}
				
				return true;
			}
		}
		
		return false;
	} // end of _SpotPlayer()

	/// <summary>
	/// Same sight box as _SpotPlayer with the plain player mask, but with no aggro branch and no
	/// line-of-sight test.
	/// </summary>
	private bool _PlayerInFront ( float view_distance ) {
		bool player_to_the_right = _transform.localScale.x > 0.0f;
		
		Collider2D gale_gameobj = GL.E_SightBox(  _transform.position , new Vector2 ( view_distance , 2.0f )  , player_to_the_right ? DIRECTION.RIGHT : DIRECTION.LEFT , GL.mask_PLAYER );
		if ( gale_gameobj != null ) {
			return true;
		}
		
		return false;
	}

	private bool _ShouldChaseByGoingRight() {
		float r1 = 0.0f;
		float r2 = 0.0f;
		
		// One weight is always 0 and the other 100, so the roll follows the side: true when the
		// player is strictly to the right, false at equal x or to the left.
		float diff = PT2.gale_script.GetTransform().position.x - _transform.position.x;
		if ( diff > 0.0f ) {
			r2 = 100.0f;
		} else {
			r1 = 100.0f;
		}
		
		float roll = Random.value * ( r2 + r1 );
		return roll < r2;
	} // end of _ShouldChaseByGoingRight()
	
	private void _ChooseNextAttack() {
		
		// With can_lose_aggro, a fifth net far-away call (_pointless_acts_num above 4) drops aggro
		// and returns to IDLE, which also zeroes the count. Calls made within 15 units pay the
		// count back down, never below 0.
		if ( _can_lose_aggro ) {
			if (  Vector2.Distance ( _transform.position , PT2.gale_script.GetTransform().position ) > 15.0f  ) {
				_pointless_acts_num++;
				if ( _pointless_acts_num > 4 ) {
					_aggroed = false;
					_GoToState ( TROLL_STATE.IDLE );
					return;
				}
			} else {
				_pointless_acts_num--;
				if ( _pointless_acts_num < 0 ) {
					_pointless_acts_num = 0;
				}
			}
		}

		// Weights: r0 walk, r1 jump stomp, r2 net throw, r3 club. After the unconditional
		// additions they are 160, 100, 100 and 220. A tied-up player adds 100 to r1, plus 200 to
		// r3 when within 2.5 units. A player not in front within 9 units adds 100 each to r1 and
		// r2.
		float r0 = 100.0f;
		float r1 = 100.0f;
		float r2 = 100.0f;
		float r3 = 100.0f;
		
		bool close_by = _SpotPlayer ( 2.5f );
		r3 += 100.0f;
		
		bool nearby = _PlayerInFront ( 9.0f );
		r0 += 60.0f;
		r3 += 20.0f;
		
		bool tied_up = PT2.gale_script.QueryStatus ( GALE_QUERY_STATUS.IS_TIED_UP );
		if ( tied_up ) {
			r1 += 100.0f;
		}
		
		if ( tied_up && close_by ) {
			r3 += 200.0f;
		}
		
		if ( !nearby ) {
			r1 += 100.0f;
			r2 += 100.0f;;
		}
		
		// Halving the previous pick lowers, but does not forbid, an immediate repeat.
		if ( _prev_move == TROLL_STATE.AGGRO_WALK ) {
			r0 /= 2.0f;
		} else if ( _prev_move == TROLL_STATE.ATK_JUMP_1 ) {
			r1 /= 2.0f;
		} else if ( _prev_move == TROLL_STATE.ATK_THROW ) {
			r2 /= 2.0f;
		} else if ( _prev_move == TROLL_STATE.ATK_CLUB ) {
			r3 /= 2.0f;
		}
		
		// Example: no tie-up, player not in front, last move club gives weights 160, 200, 200 and
		// 110, total 670. A roll below 160 walks, up to 360 jumps, up to 560 throws, and above
		// that clubs.
		float roll = Random.value * ( r0 + r1 + r2 + r3 );
		if ( roll < r0 ) {
			_prev_move = TROLL_STATE.AGGRO_WALK;
			_GoToState ( TROLL_STATE.AGGRO_WALK );
		} else if ( roll <= r0 + r1 ) {
			_prev_move = TROLL_STATE.ATK_JUMP_1;
			_GoToState ( TROLL_STATE.ATK_JUMP_1 );
		} else if ( roll <= r0 + r1 + r2 ) {
			_prev_move = TROLL_STATE.ATK_THROW;
			_GoToState ( TROLL_STATE.ATK_THROW );
		} else {
			_prev_move = TROLL_STATE.ATK_CLUB;
			_GoToState ( TROLL_STATE.ATK_CLUB );
		}
	} // end of _ChooseNextAttack()

//========== IMPLEMENTATIONS
	
	public void InformAttackResult ( Hurtbox.AttackResult attack_result ) {
		// Returns early unless the hit landed on the hurtbox layer and the damaged hurtbox is the
		// player's.
		if ( attack_result.collided_layer_mask != GL.mask_HURTBOX ) {
			return;
		}
		
		if ( attack_result.damaged_party != PT2.gale_script.GetGaleObject( GALE_OBJ_REQ.HURTBOX_GAME_OBJ).GetComponent <Hurtbox>() ) {
			return;
		}
		
		// Player was just attacked
	} // end of InformAttackResult()
	
	public bool ReceiveAttackResult ( Hurtbox.AttackResult attack_result ) {
        // An unaware troll takes double damage before it is displayed and subtracted, so 20
        // becomes 40 against the starting 165 hp.
        if ( !_aggroed ) {
            attack_result.final_damage_transferred *= 2;
        }
        
		PT2.item_gen.DisplayNumber (  _transform.position , attack_result.final_damage_transferred , DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL );
		hp -= attack_result.final_damage_transferred;
		
		if ( hp <= 0 ) {
			if (  _my_health_bar != null  ) {
				_my_health_bar.Exit();
				_my_health_bar = null;
			}
			// If the object has already been recycled, false is returned without repeating the
			// defeat sequence.
			if (  ObjectPool.IsARecycled ( gameObject )  ) {
				return false;
			}
            _hitbox_club.Deactivate ( 0.0f );
            _hitbox_feet.Deactivate ( 0.0f );
			// Records the defeat under _object_code and runs the defeat GIS; loot drops only when
			// no defeat GIS was given.
			PT2.save_file.OC_WriteAndDoGisCmd (  _object_code , _defeated_GIS , _transform.position );
			PT2.camera_control.ActionShake (  0.1f , 0.0625f );
			PT2.p_g.GenerateCustomParticles ( ParticleGenerator.C_PART.COLOR_BITS_XSMALL , _transform.position , 5 , Vector2.one , DIRECTION.UP , "6dcff6" );
			PT2.sound_g.PlayUncommonSfx (  "troll_defeat"  , _transform.position , 1.0f , 0.5f , GL.M_RandomPitch ( 1.0f , 0.05f ) , 0.0f  );

			if ( _defeated_GIS == null ) {
				PT2.item_gen.DropLoot ( _transform.position , "P1_TROLL" , true );
			}
			
			PT2.item_gen.CreateCarcass ( -67 , _transform.position , attack_result.knock_back , true , attack_result.knock_back.x > 0.0f );

            _my_looping_audio.Release();
            _my_looping_audio = null;
			
			// Clearing StateFn before recycling stops any further state logic. A return of true
			// reports the kill.
			StateFn = null;
			ObjectPoolExtensions.Recycle (  gameObject  );
			return true;
		} else {
			if ( _my_health_bar != null ) {
				_my_health_bar.UpdateHealth ( hp , max_hp , true );
			}
		}

		// A hit that does not kill alerts nearby allies immediately, without the 1 s delay of
		// ALERTED.
		_SendOutAlerts(); 
		
		// Knockback of at least 6.5 gives a bigger wobble and particles. It staggers only when
		// damage is also at least 28, taking the knockback's y as vertical speed.
		if ( attack_result.knock_back.magnitude >= 6.5f ) {
			PT2.juicer.J_ScaleSineWobble (  _sprite.transform , 0.175f , 0.3f , 2 , LeanTweenType.linear , null , 0.0f );
			PT2.p_g.GenerateCustomParticles ( ParticleGenerator.C_PART.COLOR_BITS_XSMALL , _transform.position , 2 , Vector2.one , DIRECTION.UP , "6dcff6" );

			if ( attack_result.final_damage_transferred >= 28 ) {
				_velocity.y = attack_result.knock_back.y;
				_GoToState( TROLL_STATE.HURT_STAGGER );
			}
		} else {
			PT2.juicer.J_ScaleSineWobble (  _sprite.transform , 0.075f , 0.15f , 2 , LeanTweenType.linear , null , 0.0f );
		}
		
		// Example: knockback x of 8 shrinks by 0.9 per tick to about 2.8 after ten ticks and is
		// zeroed once under 0.01.
		_momentum_x = attack_result.knock_back.x;
		
		return false;
	} // end of ReceiveAttackResult()
	
	public void InformStringEvent ( string message ) {
		// Names raised by animation events. An unknown name throws.
		switch ( message ) {
		case "play_idle":
			if ( !_aggroed ) {
				_anim.SetInteger ( GL.anim , 0 );
			}
			break;
		case "face_player":
			_FacePlayer();
			break;
		case "shake_b4_swing": {
				PT2.juicer.J_ShakeZero (  _sprite.transform , 0.35f , 0.03125f  );
			} break;
		case "swing_atk": {
				PT2.sound_g.PlayUncommonSfx (  "p1_fat_swing"  , _transform.position , 1.0f , 0.4f , GL.M_RandomPitch ( 1.0f , 0.05f ) , 0.0f  );
				
				// Sets the club's knock-back angle from facing: 30 when facing right, 150 when
				// facing left.
				_hitbox_club.attack_stats.knock_back_angle = _transform.localScale.x > 0.0f ? 30.0f : 150.0f;
				_hitbox_club.Activate ( 0.1f );
				// A club tip inside ground makes an impact: camera kick, particles, a sound, and
				// rock debris 0.1 s later.
				if (  Physics2D.OverlapPoint ( _hitbox_club.transform.position , GL.mask_GROUND )  )  {
					PT2.camera_control.ActionKick (  new Vector2 ( 0.0f , 0.25f ) , 0.75f  );
					
					PT2.p_g.GenerateCustomParticles (  ParticleGenerator.C_PART.P1_CLOUD , _hitbox_club.transform.position , 2 , Vector2.one , DIRECTION.UP  );
					PT2.sound_g.PlayUncommonSfx (  "troll_smash"  , _transform.position , 1.0f , 0.5f , GL.M_RandomPitch ( 1.0f , 0.1f )  );
					PT2.p_g.GenerateCustomParticles (  ParticleGenerator.C_PART.COLOR_BITS ,  _hitbox_club.transform.position , 3 , Vector2.one , DIRECTION.UP , "7f5c44"  );
					PT2.p_g.GenerateCustomParticles ( ParticleGenerator.C_PART.SPARK_RAYS , _hitbox_club.transform.position , 1 , Vector2.zero , DIRECTION.UP ,  GL.orange_color );
					LeanTween.SafeDelayedCall ( 0.1f , _SwingDebrisAtk );
				}
				
				// A second, wind hitbox just below the troll pushes behind it (150 degrees when
				// facing right, 30 when facing left), with dust clouds on that side.
				Hitbox.AttackStat as2 = DB.AT_map [ "p1_viking_wind" ];
				if (  _transform.localScale.x > 0.0f  ) {
					as2.knock_back_angle = 150.0f;
					PT2.p_g.GenerateCustomParticles (  ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x - 0.5f, _transform.position.y - 0.625f,0.0f),-1,0.7f * Vector2.one,DIRECTION.LEFT, GL.white_color  );
					PT2.p_g.GenerateCustomParticles (  ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x - 1.5f, _transform.position.y - 0.625f,0.0f),-1,0.7f * Vector2.one,DIRECTION.LEFT, GL.white_color  );
				} else {
					as2.knock_back_angle = 30.0f;
					PT2.p_g.GenerateCustomParticles (  ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x + 0.5f, _transform.position.y - 0.625f,0.0f),-1,0.7f * Vector2.one,DIRECTION.RIGHT, GL.white_color  );
					PT2.p_g.GenerateCustomParticles (  ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x + 1.5f, _transform.position.y -0.625f, 0.0f),-1,0.7f * Vector2.one,DIRECTION.RIGHT, GL.white_color  );
				}
				PT2.item_gen.BorrowHitbox (  0.1f , true , new Vector3 ( _transform.position.x , _transform.position.y - 0.5f , 0.0f ) , 
					new Vector2 ( 2.0f , 1.0f ) , as2 , null , Hitbox.TEAM_ORIENTATION.ENEMY
				);
			} break;
		case "throw_shake": {
				_FacePlayer();
				PT2.juicer.J_ShakeZero (  _sprite.transform , 0.65f , 0.03125f  );
			} break;
		case "net_throw": {
				_FacePlayer();
				_ThrowNet();
			} break;
		default:
			throw new System.Exception ( "Unrecognized animation event requested for SpearKnight. Culprit: " + message );
		};
	} // end of InformStringEvent()

	public void InformEvent ( int event_id ) {
		// Event 0 is a footstep sound; event 1 is a footstep with a dust cloud.
		if ( event_id == 0 ) {
			_my_looping_audio.PlayOneShot (  GL.M_RandomPitch ( 1.0f , 0.1f )  );
		} else if ( event_id == 1 ) {
			_my_looping_audio.PlayOneShot ( GL.M_RandomPitch ( 1.0f , 0.1f ) );
			PT2.p_g.GenerateCustomParticles(  ParticleGenerator.C_PART.P1_CLOUD,new Vector3(_transform.position.x, _transform.position.y - 0.625f,0.0f),-1,0.7f * Vector2.one,DIRECTION.RIGHT,GL.white_color,false  );
		}

		if ( event_id == 911 || event_id == 912 ) {
			// Alerts from allies start ALERTED only for a living troll that is not yet aggroed, so
			// repeated alerts do not restart it.
			if ( hp > 0 && !_aggroed ) {
				_GoToState ( TROLL_STATE.ALERTED );
			}
		}
	} // end of InformEvent()

	private void _SwingDebrisAtk() {
		// Throws three rocks from just above the club tip. Rock i gets a base horizontal speed of
		// 10 - 5i toward the facing side, plus up to ±3, and a vertical speed of 10 ± 4. For
		// example, rock 1 facing right starts between 2 and 8 units/s horizontally.
		float grav = -20.0f;
		
		bool going_right = _transform.localScale.x > 0.0f;
		Vector3 deb_pos = new Vector3 (   _hitbox_club.transform.position.x , _hitbox_club.transform.position.y + 0.5f , 0.0f  );
		
        for ( int i = 0; i < 3; i++ ) {
            float hrand = -3.0f + 6.0f * Random.value;
            float vrand = -4.0f + 8.0f * Random.value;
            
    		ProjectileLogic pl = PT2.item_gen.SummonProjectile (  deb_pos );
    		Vector2 initial_vel = new Vector2 (   ( going_right ? ( 10.0f - ( 5.0f * i ) ) : (-10.0f + ( 5.0f * i ) ) ) + hrand , 10.0f + vrand );
    		pl.SetProjectileType (  ProjectileLogic.PROJECTILE_TYPE.P1_TROLL_ROCK );
    		pl.SetMovement (  ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN , initial_vel ,  initial_vel.x > 0.0f ? 70.0f : 110.0f , 360.0f * Random.value , grav , true , initial_vel.x > 0.0f ? -15.0f : 15.0f , 0.0f );
        }
	}
	
	
	// Fling debris to the sides
	private void _DebrisAttack ( bool fling_debris_high ) {
		// Spawns one rock on each side, 1.25 units out. With fling_debris_high true they leave at
		// ±15 horizontally and 3 up; when false, at ±5 and 10 up.
		float grav = -20.0f;
		
		ProjectileLogic pl = PT2.item_gen.SummonProjectile (  new Vector3 (  _transform.position.x - 1.25f , _transform.position.y - 0.25f , 0.0f  ) );
		pl.SetProjectileType (  ProjectileLogic.PROJECTILE_TYPE.P1_TROLL_ROCK );
		Vector2 initial_vel1 =  !fling_debris_high ? new Vector2 (  -5.0f , 10.0f ) : new Vector2 (  -15.0f , 3.0f );
		pl.SetMovement (  ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN , initial_vel1 ,  initial_vel1.x > 0.0f ? 70.0f : 110.0f , 0.0f ,grav , true , 15.0f , 0.0f );
		
		pl = PT2.item_gen.SummonProjectile (  new Vector3 (  _transform.position.x + 1.25f , _transform.position.y - 0.25f , 0.0f  ) );
		pl.SetProjectileType (  ProjectileLogic.PROJECTILE_TYPE.P1_TROLL_ROCK );
		Vector2 initial_vel2 =  !fling_debris_high ? new Vector2 (  5.0f , 10.0f ) : new Vector2 (  15.0f , 3.0f );
		pl.SetMovement (  ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN , initial_vel2 ,  initial_vel2.x > 0.0f ? 70.0f : 110.0f , 0.0f ,grav , true , -15.0f , 0.0f );
	} // end of _DebrisAttack()
	
	
	
	
	private void _FacePlayer() {
		// Faces right only when the player is strictly to the right; equal x faces left.
		_transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
	} // end of _FacePlayer
	
	public GALE_JUMP_RXN ReceiveGalesJump ( Transform bouncer_transform , ref Vector3 velocity ) {
		// Pushes the jumper 4 units/s away from the troll's centre and 7 up, and reports a
		// repelled bounce.
		velocity.x = bouncer_transform.position.x > _transform.position.x ?  4.0f : -4.0f;
		velocity.y = 7.0f;
        PT2.sound_g.PlayUncommonSfx (  "p1_puki_bounce"  , _transform.position , 1.0f , 0.5f , 1.0f );
        PT2.juicer.J_ScaleSineWobble (  _sprite.transform , 0.25f , 0.075f , 2 , LeanTweenType.linear , null , 0.0f );
		
		return GALE_JUMP_RXN.BOUNCE_REPELLED;
	} // end of ReceiveGalesJump()

	private void OnTriggerEnter2D ( Collider2D other ) {
		// An AIZone with the message "off_map" recycles the troll without the defeat sequence.
		if ( other.gameObject.layer == GL.num_layer_AIZone ) {
			string msg = other.GetComponent <AIZone>().message;
			if ( msg == "off_map" ) {
				ObjectPoolExtensions.Recycle (  gameObject  );
			}
		}
	}
	
	private void FixedUpdate() {
		// Order per tick: the timer advances, the state handler runs, gravity is applied, the
		// troll moves, and vertical speed is zeroed on contact above or below.
		_wait_time += Time.deltaTime;
		
		if ( StateFn != null ) {
			StateFn();
		}
		
		// Gravity is 38 units/s² with a fall-speed cap of 20, so a troll starting at rest reaches
		// the cap after about 0.53 s.
		_velocity.y += -38.0f * Time.deltaTime;
		if ( _velocity.y < _terminal_vy ) {
			_velocity.y = _terminal_vy;
		}

		// Knockback momentum shares the tick's move but is kept outside _velocity, so state
		// handlers that damp or set _velocity.x do not cancel it.
		if ( _momentum_x != 0.0f ) {
			_mover2.Move (  new Vector3 ( Time.deltaTime * ( _velocity.x + _momentum_x ) , Time.deltaTime * _velocity.y , 0.0f )  );
			_momentum_x *= 0.9f;
			if ( Mathf.Abs (  _momentum_x ) < 0.01f ) {
				_momentum_x = 0.0f;
			}
		} else {
			_mover2.Move (   _velocity * Time.deltaTime );
		}
		
		// Zeroing vertical speed on floor or ceiling contact stops gravity from piling up while
		// grounded and ends a rise at a ceiling.
		if ( _mover2.collision_info.above || _mover2.collision_info.below ) {
			_velocity.y = 0.0f;
		}
	} // end of FixedUpdate()
	
} // end of class TrollLogic
