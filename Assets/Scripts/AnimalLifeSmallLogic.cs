/*
 * Runs four small field creatures (bird, mouse, scorpion, lizard) from one component. An
 * Initialize method picks the profile, sizes the colliders and hurtbox, parses its bounds string
 * and enters a first state. FixedUpdate adds the step time to _wait_time, calls the current
 * StateFn, applies gravity and Mover2 movement when _use_mover2 is set, and calls DetectFn once
 * every eleven steps. Each _GoToState method resets _wait_time, often to a negative delay that the
 * state method waits out, and swaps StateFn. Danger checks, InformEvent alerts 910 to 912 and
 * damaging hits move each creature into its flee or death path; a hit ends in ReceiveAttackResult,
 * which writes the save file, drops a carcass, alerts neighbours with event 911 and recycles the
 * object. Many fields change meaning per profile, so read them per section.
 */
using UnityEngine;

/* Controller for the small field creatures, larger creatures have their own scripts.

    [0] P1_BIRD - neutral birds, flee on player sight

    [1] P1_MOUSE - fast fleeing target

    [2] P1_SCORPION - fast fleeing target, burrows into sand when fleeing

    [3] P1_LIZARD - lethargic fleeing target, hides until the player is close

*/
public class AnimalLifeSmallLogic : MonoBehaviour, IOwnHurtbox, IMessageInterface {
	private enum PROFILE {
		P1_BIRD,
		P1_MOUSE,
		P1_SCORPION,
		P1_LIZARD
	}
	/// <summary>
	/// Set by whichever Initialize method ran last; InformEvent and ReceiveAttackResult branch on
	/// it to reach the matching profile section.
	/// </summary>
	private PROFILE _type;

	private Transform _transform;
	private Transform _gale_transform;
	private BoxCollider2D _platbox;
	private Hurtbox _hurtbox;
	private SpriteRenderer _sprite;
	private Animator _anim;
	private Mover2 _mover2;
	/// <summary>
	/// Used by FixedUpdate as downward acceleration for mover profiles (-30 for mouse, scorpion and
	/// bird). The lizard does not use Mover2, so for it _gravity and _terminal_vy instead hold the
	/// home x and y that FLEE_HOME walks back to.
	/// </summary>
	private float _gravity;
	private float _terminal_vy;

	private Vector3 _velocity;
	/// <summary>
	/// Meaning depends on profile. The lizard uses both as scurry bounds: left holds min x and max
	/// y, right holds max x and min y. The scorpion uses left as the flee target and right as an
	/// optional second target. The mouse uses only left, as its home. The bird uses their x values
	/// as hop limits.
	/// </summary>
	private Vector3 _field_leftside;
	private Vector3 _field_rightside;
	/// <summary>
	/// Current per-step state method; the _GoToState methods assign it, and several compare against
	/// it to ignore a request for a state already running.
	/// </summary>
	private System.Action StateFn;
	private string _object_code;
	private string _GIS_cmd;
	private string _GIS_2nd_cmd;
	private float _wait_time;
	/// <summary>
	/// Lizard: set on ALERTED and cleared on HIDING. Bird: set by _EnterBirdFleeState. Mouse and
	/// scorpion: flipped every scurry step so chasm and wall scans alternate.
	/// </summary>
	private bool _fleeing;
	/// <summary>
	/// Mouse and scorpion flee: last step's distance to the target x, seeded with 10000. Bird: 0
	/// until a delayed flee has been scheduled, then 1.
	/// </summary>
	private float _misc_float;
	/// <summary>
	/// Mouse and bird: the value sent to the Animator. Scorpion: a step countdown after a sting
	/// that blocks another FLEE_ATK until it reaches 0.
	/// </summary>
	private int _anim_id;
	private bool _use_mover2;
	
	/// <summary>
	/// Periodic danger check called from FixedUpdate every eleventh step. It is null for the
	/// lizard, which checks danger inside its own states, and it is cleared when a mouse or
	/// scorpion starts fleeing.
	/// </summary>
	private System.Action DetectFn;
	/// <summary>
	/// Static, so every instance shares it. Each Initialize bumps it modulo 10 and starts
	/// _detect_count there, which puts consecutive creatures' detection calls on different
	/// FixedUpdate steps. Example: starting from 0, three spawns in a row start their counts at 1,
	/// 2 and 3.
	/// </summary>
	private static int DETECT_COUNT_INIT = 0;
	private int _detect_count;
	
	//[ SECTION ] universal	

	void Awake () {
		// Caches components once; every Initialize method reconfigures these cached references
		// instead of fetching them again.
		_transform = transform;
		_platbox = GetComponent<BoxCollider2D>();
		_sprite = GetComponentInChildren<SpriteRenderer>();
		_anim = _sprite.GetComponent<Animator>();
		_hurtbox = GetComponentInChildren<Hurtbox>();
		_mover2 = GetComponent<Mover2>();
		// Registers this component as the client on the sprite's SpriteEventScript; this class
		// implements IMessageInterface through InformEvent and InformStringEvent.
		_sprite.GetComponent<SpriteEventScript>().client = this;
	}
	
	//[ SECTION ] P1_LIZARD_COMMON
	
	private enum LIZARD_STATE {
		HIDING, //invisible until step close
		CRAWL_OUT, //move from hiding to visible
		IDLE, //waiting on the spot
		SCURRY, //play scurry animation and move along a path, chosen randomly
		ALERTED, //player has hit with attack
		FLEE_HOME, //walk back towards cave entrance if walk-away is successful
		CRAWL_IN //disappear
	}

	/// <summary>
	/// Sets up a lizard. It moves its transform directly (_use_mover2 false), so _gravity and
	/// _terminal_vy are free to store a home position. bounds holds two comma-separated vectors for
	/// the scurry area and an optional third for home.
	/// </summary>
	public void InitializeLizard(string bounds, string extra_gis_cmd, string object_code, string sort_layer) {
		gameObject.layer = GL.num_layer_DEFAULT;
		_type = PROFILE.P1_LIZARD;
		_object_code = object_code;
		_GIS_cmd = extra_gis_cmd;
		_GIS_2nd_cmd = null;
		_fleeing = false;
		_anim_id = 0;
        if (sort_layer == null) GL.ResolveSpriteRenderOrder(_sprite, "game_objects,47");
        else GL.ResolveSpriteRenderOrder(_sprite, sort_layer);
		//alter colliders
		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
		tag = GL.tag_enemy_ghost; //this is what the hurtbox uses to derive team
		_use_mover2 = false;
		_platbox.size = Vector2.one;
		_platbox.offset = Vector2.zero;
		_hurtbox.SetColliderSize(new Vector2(3f/4f, 5f/16f), Vector2.zero);
		_hurtbox.poise = 0.5f;
		_transform.eulerAngles = Vector3.zero; //might be flipped for some reason
		_transform.localScale = Vector3.one;
		//get ready to behave
		_gale_transform = PT2.gale_script.GetTransform();
		string[] split = bounds.Split(',');
		_field_leftside = PT2.GIS_ParseVec(split[0]);
		_field_rightside = PT2.GIS_ParseVec(split[1]);
		// With a third vector, home comes from it and the lizard starts visible in IDLE. With only
		// two, its spawn position becomes home and it starts in HIDING until approached.
		if (split.Length > 2) {
			Vector3 pair = PT2.GIS_ParseVec(split[2]);
			_gravity = pair.x;
			_terminal_vy = pair.y;
			_Lizard_GoToState(LIZARD_STATE.IDLE);
		}
		else {
			//save original position before hiding away (pseudo pod)
			_gravity = _transform.position.x;
			_terminal_vy = _transform.position.y;
			_Lizard_GoToState(LIZARD_STATE.HIDING);
		}
		
		DetectFn = null;
		DETECT_COUNT_INIT = (DETECT_COUNT_INIT + 1) % 10;
		_detect_count = DETECT_COUNT_INIT;
	}

	/// <summary>
	/// Every entry resets _wait_time to 0 and animator speed to 1 before the case sets its own
	/// delay. State methods then compare _wait_time, which FixedUpdate grows each step, against a
	/// threshold.
	/// </summary>
	private void _Lizard_GoToState(LIZARD_STATE new_state) {
		_wait_time = 0f;
		_anim.speed = 1f;
		float rand = Random.value;
		float VEL = 2f;
		switch(new_state) {
			
			case LIZARD_STATE.HIDING :
			
				_hurtbox.Activate(false);
				_fleeing = false;
				_velocity = Vector3.zero;
				_anim.SetInteger(GL.anim, 35);
				// Hurtbox is off while hidden. The -1 start makes _State_LizardHiding wait one
				// second before its first proximity check; CRAWL_IN replaces this with a longer
				// delay.
				_wait_time = -1f;
				StateFn = _State_LizardHiding;
				break;
			
			case LIZARD_STATE.CRAWL_OUT :
			
				PT2.sound_g.PlayUncommonSfx("p1_burrowing", _transform.position, 0.4f, 0.7f, GL.M_RandomPitch(1.5f, 0.1f));
				_velocity = Vector3.zero;
				_anim.SetInteger(GL.anim, 31);
				// Crawling out lasts 1.5 to 2.5 seconds, since the state moves on once _wait_time
				// climbs past 0.
				_wait_time = -1.5f - Random.value;
				_transform.position = new Vector3(_transform.position.x + 0.25f, _transform.position.y, 0f);
				StateFn = _STATE_LizardCrawlOut;
				break;
			
			case LIZARD_STATE.IDLE :
			
				_hurtbox.Activate(true);
				_velocity = Vector3.zero;
				_anim.SetInteger(GL.anim, (Random.value < 0.5f ? 30 : 34));
				_wait_time = -2f - Random.value;
				//either sniffing or bobbing with other idle animations
				StateFn = _STATE_LizardIdle;
				break;
			
			case LIZARD_STATE.SCURRY :
				
				_anim.SetInteger(GL.anim, 33);
				// Picks one of four axis directions with equal chance and rotates the transform to
				// match: 0 right, 90 up, 180 left, 270 down. The scurry then lasts 1 to 2.5
				// seconds.
				if (rand < 0.25f) {
					_velocity = new Vector3(-VEL, 0f, 0f);
					_transform.eulerAngles = new Vector3(0f, 0f, 180f);
				}
				else if (rand < 0.5f) {
					_velocity = new Vector3(0f, VEL, 0f);
					_transform.eulerAngles = new Vector3(0f, 0f, 90f);
				}
				else if (rand < 0.75f) {
					_velocity = new Vector3(VEL, 0f, 0f);
					_transform.eulerAngles = new Vector3(0f, 0f, 0f);
				}
				else {
					_velocity = new Vector3(0f, -VEL, 0f);
					_transform.eulerAngles = new Vector3(0f, 0f, 270f);
				}
				_wait_time = -1f - 1.5f * Random.value;
				StateFn = _STATE_LizardScurry;
				break;
			
			case LIZARD_STATE.ALERTED :
			
				// A lizard already fleeing ignores further alerts, whether they come from a nearby
				// hitbox, proximity or an InformEvent.
				if (_fleeing) return;
				_fleeing = true;
				// Freezes the animation during the wobble; after one second _STATE_LizardAlerted
				// moves to FLEE_HOME.
				_anim.speed = 0f;
				PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.5f, 0.15f, 2);
				StateFn = _STATE_LizardAlerted;
				break;

			case LIZARD_STATE.FLEE_HOME :

				VEL = 1f;
				// Walks along the axis with the larger gap to home first. Example: home (10,5),
				// lizard at (4,7): |dx| 6 beats |dy| 2, so it heads right at 0 degrees. Equal gaps
				// go vertical. Here _velocity only records the axis and facing;
				// _STATE_LizardFleeHome does the moving.
				if (Mathf.Abs(_gravity - _transform.position.x) > Mathf.Abs(_terminal_vy - _transform.position.y)) {
					if (_gravity > _transform.position.x) {
						_velocity = new Vector3(VEL, 0f, 0f);
						_transform.eulerAngles = new Vector3(0f, 0f, 0f);
					}
					else {
						_velocity = new Vector3(-VEL, 0f, 0f);
						_transform.eulerAngles = new Vector3(0f, 0f, 180f);
					}
				}
				else {
					if (_terminal_vy > _transform.position.y) {
						_velocity = new Vector3(0f, VEL, 0f);
						_transform.eulerAngles = new Vector3(0f, 0f, 90f);
					}
					else {
						_velocity = new Vector3(0f, -VEL, 0f);
						_transform.eulerAngles = new Vector3(0f, 0f, 270f);
					}
				}
				_anim.speed = 2f;
				_anim.SetInteger(GL.anim, 33);
				StateFn = _STATE_LizardFleeHome;
				break;

			case LIZARD_STATE.CRAWL_IN :

				PT2.sound_g.PlayUncommonSfx("p1_burrowing", _transform.position, 0.4f, 0.7f, GL.M_RandomPitch(1.3f, 0.1f));
				_anim.SetInteger(GL.anim, 32);
				_transform.eulerAngles = Vector3.zero;
				StateFn = _STATE_LizardCrawlIn;
				break;
		}
	}

	private void _State_LizardHiding() {
		// A negative _wait_time is the delay after hiding; once it passes 0, the proximity check
		// runs every tenth call, looking for the gale transform within 12 units.
		if (_wait_time < 0f) return;
		
		//close by
		_detect_count++;
		if (_detect_count < 10) return;
		_detect_count = 0;
		
		if (Vector2.Distance(_transform.position, _gale_transform.position) < 12f) {
			_Lizard_GoToState(LIZARD_STATE.CRAWL_OUT);
		}
	}

	private void _STATE_LizardCrawlOut() {
		if (_wait_time > 0f) {
			_Lizard_GoToState(LIZARD_STATE.IDLE);
		}
	}
	//below: idle, then proceed to scurry if timer is exceeded
	
	private void _STATE_LizardIdle() {
		if (_wait_time > 0f) {
			_Lizard_GoToState(LIZARD_STATE.SCURRY);
		}
		else {
			_Lizard_DetectDanger();
		}
	}
	//below: move along without hesitation until bound limits are reached

	private void _STATE_LizardScurry() {
		
		// Lizards bypass Mover2 and gravity, so position changes only here, at 2 units per second,
		// with no collision checks.
		_transform.position += (_velocity * Time.deltaTime);
		//determine if bounds reached
		if (_velocity.x > 0f) {
			if (_transform.position.x > _field_rightside.x) {
				_LizardChooseNewDirection(DIRECTION.RIGHT);
			}
		}
		else if (_velocity.x < 0f) {
			if (_transform.position.x < _field_leftside.x) {
				_LizardChooseNewDirection(DIRECTION.LEFT);
			}
		}
		else if (_velocity.y > 0f) {
			if (_transform.position.y > _field_leftside.y) { //bottom and top data flipped
				_LizardChooseNewDirection(DIRECTION.UP);
			}
		}
		else {
			if (_transform.position.y < _field_rightside.y) {
				_LizardChooseNewDirection(DIRECTION.DOWN);
			}
		}
		
		// Scurry ends after its timer and returns to IDLE; otherwise the danger check runs on
		// every step, unlike the profiles that use DetectFn.
		if (_wait_time > 0f) {
			_Lizard_GoToState(LIZARD_STATE.IDLE);
		}
		else {
			_Lizard_DetectDanger();
		}
	}

	private void _STATE_LizardAlerted() {
		if (_wait_time > 1f) {
			_Lizard_GoToState(LIZARD_STATE.FLEE_HOME);
		}
	}

	private void _STATE_LizardFleeHome() {
		// _detect_count here only paces the particle trail: one burst every 13 steps while fleeing
		// home.
		_detect_count++;
		if (_detect_count > 12) {
			_detect_count = 0;
			PT2.p_g.NEWTYPE_BitsConicalBlast(9, 90f, 180f, 1, _transform.position, "00ffff", 15f, 10f);
		}
		float dist;
		// A nonzero x velocity means the x leg was chosen. The target keeps the other coordinate
		// unchanged, so movement stays on one axis at speed 4.
		if (_velocity.x != 0f) {
			//go home x first
			dist = GL.C_MoveTowards(_transform, new Vector3(_gravity, _transform.position.y, 0f), 4f);
		}
		else {
			dist = GL.C_MoveTowards(_transform, new Vector3(_transform.position.x, _terminal_vy, 0f), 4f);
		}
		// When the current leg returns 0, both coordinates are compared exactly with home. A full
		// match burrows via CRAWL_IN; otherwise re-entering FLEE_HOME picks the remaining axis.
		if (dist == 0f) {
			if (_transform.position.x == _gravity) {
				if (_transform.position.y == _terminal_vy) {
					_Lizard_GoToState(LIZARD_STATE.CRAWL_IN);
					return;
				}
			}
			//auto-align
			_Lizard_GoToState(LIZARD_STATE.FLEE_HOME);
		}
		//emergency
		if (_wait_time > 0.75f) {
			// Re-entering resets _wait_time, so every 0.75 seconds the axis and facing are
			// recomputed even if the current leg has not finished.
			_Lizard_GoToState(LIZARD_STATE.FLEE_HOME);
		}
	}
	
	/// <summary>
	/// Rolls a new direction with equal chance and keeps the scurry timer running. If the roll
	/// repeats the blocked direction, the lizard drops to IDLE, which zeroes its velocity instead
	/// of walking past the bound.
	/// </summary>
	private void _LizardChooseNewDirection(DIRECTION not_this_direction) {
		float VEL = 2f;
		float rand = Random.value;
		DIRECTION new_dir;
		if (rand < 0.25f) {
			new_dir = DIRECTION.RIGHT;
			_velocity = new Vector3(VEL, 0f, 0f);
			_transform.eulerAngles = new Vector3(0f, 0f, 0f);
		}
		else if (rand < 0.5f) {
			new_dir = DIRECTION.LEFT;
			_velocity = new Vector3(-VEL, 0f, 0f);
			_transform.eulerAngles = new Vector3(0f, 0f, 180f);
		}
		else if (rand < 0.75f) {
			new_dir = DIRECTION.DOWN;
			_velocity = new Vector3(0f, -VEL, 0f);
			_transform.eulerAngles = new Vector3(0f, 0f, 270f);
		}
		else {
			new_dir = DIRECTION.UP;
			_velocity = new Vector3(0f, VEL, 0f);
			_transform.eulerAngles = new Vector3(0f, 0f, 90f);
		}
		if (not_this_direction == new_dir) {
			_Lizard_GoToState(LIZARD_STATE.IDLE);
		}
	}
	
	private void _STATE_LizardCrawlIn() {
		// After 0.875 seconds of crawling in, it hides again at the same spot instead of being
		// recycled, so it can emerge later.
		if (_wait_time > 0.875f) {
			_Lizard_GoToState(LIZARD_STATE.HIDING);
			// Set after the call so it replaces HIDING's own -1, giving 20 seconds before the
			// proximity check resumes.
			_wait_time = -20f;
		}
	}
	
	private void _Lizard_DetectDanger() {
		_detect_count++;
		// Alternates checks on each call. Even counts look for any hitbox within 3.5 units, and
		// odd counts test whether the gale transform is under 3 units away. Either one alerts.
		if (_detect_count % 2 == 0) {
			if (Physics2D.OverlapCircle(_transform.position, 3.5f, GL.mask_HITBOX)) {
				_Lizard_GoToState(LIZARD_STATE.ALERTED);
				return;
			}
		}
		else {
			if (Vector2.Distance(_transform.position, _gale_transform.position) < 3f) {
				_Lizard_GoToState(LIZARD_STATE.ALERTED);
				return;
			}
		}
	}
	
	/// <summary>
	/// Death path: records the object code and runs the extra GIS command through the save file. It
	/// then drops a carcass, cooked when the hit carried FLAME, alerts neighbours in a 20 by 20
	/// area with event 911, and recycles.
	/// </summary>
	private bool _Lizard_AttackResult(Hurtbox.AttackResult attack_result) {
		PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _GIS_cmd, _transform.position);
		PT2.save_file.POC_Write(_object_code);
		PT2.sound_g.PlayUncommonSfx("scorp_death", _transform.position, 1f, 0.3f, 0.7f, 0.25f);
		PT2.item_gen.CreateCarcass(-54, _transform.position, attack_result.knock_back, false, false, attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME) ? "P1_COOKED_MYSTERY" : "P1_MYSTERY");
		GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(20f, 20f));
		gameObject.Recycle();
		return true;
	}

	//[ SECTION ] P1_SCORPION_COMMON
	
	private enum SCORP_STATE {
		IDLE, //standing in place
		SCURRY, //move a little bit in one direction, sandwiched by idle states
		FLEE, //run away from the player towards the chosen escape location
		FLEE_ATK, //attack exactly once while fleeing if gale gets close, steps back away afterwards
		FLEE_BURROW //despawn as if digging underground
	}

	/// <summary>
	/// Scorpions use Mover2 with gravity -30 and a fall cap of -13. home_locations holds one flee
	/// target, or two. With one, _field_rightside is zero and no escape choice is made.
	/// </summary>
	public void InitializeScorpion(string home_locations, string extra_gis_cmd, string object_code, string sort_layer) {
		gameObject.layer = GL.num_layer_ENEMY;
		_type = PROFILE.P1_SCORPION;
		_object_code = object_code;
		_GIS_cmd = extra_gis_cmd;
		_GIS_2nd_cmd = null;
        if (sort_layer == null) GL.ResolveSpriteRenderOrder(_sprite, "game_objects,47");
        else GL.ResolveSpriteRenderOrder(_sprite, sort_layer);
		_fleeing = false;
		_terminal_vy = -13f;
		_gravity = -30f;
		_anim_id = 0;
		//alter colliders
		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
		tag = GL.tag_enemy_ghost; //this is what the hurtbox uses to derive team
		_use_mover2 = true;
		_platbox.size = new Vector2(5f/8f, 3f/8f);
		_platbox.offset = Vector2.zero;
		_hurtbox.SetColliderSize(new Vector2(5f/8f, 3f/8f), Vector2.zero);
		_hurtbox.poise = 0.5f;
		_hurtbox.Activate(true);
		_transform.eulerAngles = Vector3.zero; //might be flipped for some reason
		_transform.localScale = (Random.value < 0.5f ? GL.flipped_x : Vector3.one);
		//get ready to behave
		_Scorp_GoToState(SCORP_STATE.IDLE);
		_wait_time = 2f * Random.value; //stagger scorp FN's
		_gale_transform = PT2.gale_script.GetTransform();
		string[] split = home_locations.Split(',');
		_field_leftside = PT2.GIS_ParseVec(split[0]);
		if (split.Length > 1) {
			_field_rightside = PT2.GIS_ParseVec(split[1]);
		}
		else {
			_field_rightside = Vector2.zero;
		}
		DetectFn = _Scorp_DetectDanger;
		DETECT_COUNT_INIT = (DETECT_COUNT_INIT + 1) % 10;
		_detect_count = DETECT_COUNT_INIT;
	}
	
	/// <summary>
	/// Unlike the lizard, these cases only change _velocity.x; FixedUpdate keeps driving y through
	/// gravity and Mover2.
	/// </summary>
	private void _Scorp_GoToState(SCORP_STATE new_state) {
		_wait_time = 0f;
		_anim.speed = 1f;
		float rand = Random.value;
		switch(new_state) {
			
			case SCORP_STATE.IDLE :

				_velocity.x = 0f;
				_anim.SetInteger(GL.anim, 20);
				_wait_time = -2f - Random.value;
				StateFn = _STATE_ScorpIdle;
				break;
			
			case SCORP_STATE.SCURRY :
			
				_anim.SetInteger(GL.anim, 21);
				_velocity.x = (Random.value > 0.5f ? 2.5f : -2.5f);
				// Scans the random direction for a missing floor, then for a wall, and reverses
				// once if either is found. The reversed direction is not scanned here, but the
				// per-step scans in _STATE_ScorpScurry return to IDLE if it is blocked too.
				if (_ScanForBlockage(true, _velocity.x > 0f)) {
					_velocity.x *= -1f;
				}
				else if (_ScanForBlockage(false, _velocity.x > 0f)) {
					_velocity.x *= -1f;
				}
				_transform.localScale = (_velocity.x > 0f ? Vector3.one : GL.flipped_x);
				_wait_time = -1f - Random.value;
				StateFn = _STATE_ScorpScurry;
				break;
			
			case SCORP_STATE.FLEE :
			
				// FLEE can be requested by DetectFn and by InformEvent alerts, and these requests
				// are ignored while fleeing or burrowing. FLEE_ATK is not in the check, so
				// returning from a sting re-enters here and resumes the run.
				if ((StateFn == _STATE_ScorpFlee) || (StateFn == _STATE_ScorpFleeBurrow)) return; //already fleeing
				gameObject.layer = GL.num_layer_DEFAULT;
				_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_OWP_ONLY);
				_anim.speed = 2f;
				_anim.SetInteger(GL.anim, 21);
				// A nonzero _field_rightside means no target has been chosen yet.
				// _Scorp_ChooseEscapeLocation zeroes it, so later entries after a sting keep the
				// same target.
				if (_field_rightside != Vector3.zero) { //right side is "away from home"
					_Scorp_ChooseEscapeLocation();
				}
				// Runs at 5 units per second toward the target x without scanning for ledges or
				// walls; _STATE_ScorpFlee decides when to burrow.
				_velocity.x = _transform.position.x > _field_leftside.x ? -5f : 5f; //too lazy to scan for blocks when fleeing, so use _field_leftside
				_transform.localScale = (_velocity.x > 0f ? Vector3.one : GL.flipped_x);
				// Large seed, so the overshoot comparison in _STATE_ScorpFlee cannot fire on the
				// first step.
				_misc_float = 10000f;
				StateFn = _STATE_ScorpFlee;
				DetectFn = null;
				break;
			
			case SCORP_STATE.FLEE_ATK :
			
				PT2.sound_g.PlayUncommonSfx("scorp_death", _transform.position, 1f, 0.3f, GL.M_RandomPitch(1f, 0.1f));
				// Starts a 25-step cooldown, counted down in _STATE_ScorpFlee, before another
				// sting is allowed.
				_anim_id = 25;
				_velocity.x = 0f;
				_transform.localScale = (_transform.position.x > _gale_transform.position.x ? GL.flipped_x : Vector3.one);
				_anim.SetInteger(GL.anim, 23);
				StateFn = _STATE_ScorpFleeAtk;
				break;
			
			case SCORP_STATE.FLEE_BURROW :
					
				if (StateFn == _STATE_ScorpFleeBurrow) return;
				PT2.sound_g.PlayUncommonSfx("p1_burrowing", _transform.position, 0.7f, 0.3f, GL.M_RandomPitch(1.3f, 0.1f));
				_velocity.x = 0f;
				_anim.SetInteger(GL.anim, 22);
				StateFn = _STATE_ScorpFleeBurrow;
				break;
		}
	}

	private void _STATE_ScorpIdle() {
		if (_wait_time > 0f) {
			_Scorp_GoToState(SCORP_STATE.SCURRY);
		}
	}
	
	private void _STATE_ScorpScurry() {
		// Toggling splits the scans across steps: one step checks for a floor gap ahead, the next
		// for a wall, in the direction given by the sign of localScale.x. Either hit ends the
		// scurry early.
		_fleeing = !_fleeing;
		if (_fleeing) {
			if (_ScanForBlockage(true, (_transform.localScale.x > 0f))) {
				_Scorp_GoToState(SCORP_STATE.IDLE);
			}
		}
		else {
			if (_ScanForBlockage(false, (_transform.localScale.x > 0f))) {
				_Scorp_GoToState(SCORP_STATE.IDLE);
			}
		}
		if (_wait_time > 0f) {
			_Scorp_GoToState(SCORP_STATE.IDLE);
		}
	}
	
	private void _STATE_ScorpFlee() {
	
		_detect_count++;
		// While fleeing, DetectFn is null, so only this method changes _detect_count, cycling it
		// from 0 to 12. There is a particle burst at each reset, a sand check at 5, and proximity
		// checks on even counts.
		if (_detect_count > 12) {
			_detect_count = 0;
			PT2.p_g.NEWTYPE_BitsConicalBlast(9, (_transform.localScale.x > 0f ? 120f : 60f), 10f, 1, _transform.position, "00ffff", 15f, 10f);
		}
		if (_anim_id != 0) {
			_anim_id--;
		}
		//attack if close
		if ((_anim_id == 0) && (_detect_count % 2 == 0)) {
			// Once the cooldown is spent, a gale transform within 1 unit triggers a sting.
			if (Vector2.Distance(_gale_transform.position, _transform.position) < 1f) {
				_Scorp_GoToState(SCORP_STATE.FLEE_ATK);
			}
		}
		//burrow if any sand is detected
		if (_detect_count == 5) {
			// Casts 1 unit down from a point 0.5 units behind the facing side. A ground collider
			// whose TerrainLogic reports SAND makes the scorpion burrow on the spot.
			RaycastHit2D cast = Physics2D.Raycast(new Vector2(_transform.position.x + (_transform.localScale.x > 0f ? -0.5f : 0.5f), _transform.position.y), -Vector2.up, 1f, GL.mask_GROUND);
			if (cast) {
				if (cast.collider.GetComponent<TerrainLogic>().terrain_type == TerrainLogic.TERRAIN_TYPE.SAND) {
					_Scorp_GoToState(SCORP_STATE.FLEE_BURROW);
					return;
				}
			}
		}
		//if close to an edge, burrow, stale tendency is because leftside value is limited, right doesn't wrap around
		float staleness = Mathf.Abs(_transform.position.x - _field_leftside.x);
		if ((staleness < 0.1f) || (staleness > _misc_float)) {
			_Scorp_GoToState(SCORP_STATE.FLEE_BURROW);
		}
		_misc_float = staleness;
	}
	
	private void _STATE_ScorpFleeAtk() {
		// After 0.833 seconds the scorpion resumes FLEE, keeping its chosen target.
		if (_wait_time > 0.833f) {
			_Scorp_GoToState(SCORP_STATE.FLEE);
		}
	}
	
	/// <summary>
	/// Recycles after 0.75 seconds of burrowing; this escape path makes no save file call.
	/// </summary>
	private void _STATE_ScorpFleeBurrow() {
		if (_wait_time > 0.75f) {
			gameObject.Recycle();
		}
	}

	private void _Scorp_ChooseEscapeLocation() {
		// Picks which vector becomes the flee target. lower_tendency weighs _field_rightside and
		// higher_tendency weighs _field_leftside, and both start at 10. A gale transform to the
		// scorpion's right adds 30 to higher_tendency, otherwise to lower, and the vector nearer
		// on x gets another 30. Example: gale to the right and _field_leftside nearer gives 70
		// against 10, so _field_rightside is taken one time in eight.
		float lower_tendency = 10f;
		float higher_tendency = 10f;
		//choose to flee in direction away from gale
		if (_gale_transform.position.x > _transform.position.x) { //gale is to the right, leftside is better
			higher_tendency += 30f;
		}
		else {
			lower_tendency += 30f;
		}
		//prefer the safer side in terms of distance
		if (Mathf.Abs(_field_leftside.x - _transform.position.x) < Mathf.Abs(_field_rightside.x - _transform.position.x)) {
			higher_tendency += 30f;
		}
		else {
			lower_tendency += 30f;
		}
		//random result
		float specific = Random.value * (higher_tendency + lower_tendency);
		//you're deciding if they flee left to L side, or right to R side
		if (specific < lower_tendency) { //choose left, make left variable the R value
			// Copies the second vector into _field_leftside, which every flee step reads as the
			// target.
			_field_leftside = _field_rightside;
		}
		// Zeroing marks the choice as made; the FLEE case checks this before calling here again.
		_field_rightside = Vector2.zero; //used by burrow FN, skipping from field R to field L before disappearing
	}
	
	private void _Scorp_DetectDanger() {
		// Runs via DetectFn every eleventh step; a gale transform within 6 units starts the flee.
		if (Vector2.Distance(_transform.position, _gale_transform.position) < 6f) {
			_Scorp_GoToState(SCORP_STATE.FLEE);
		}
	}
	
	private bool _Scorp_AttackResult(Hurtbox.AttackResult attack_result) {
		PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _GIS_cmd, _transform.position);
		PT2.save_file.POC_Write(_object_code);
		PT2.sound_g.PlayUncommonSfx("scorp_death", _transform.position, 1f, 0.3f, 0.7f, 0.25f);
		PT2.item_gen.CreateCarcass(-53, _transform.position, attack_result.knock_back, false, false, attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME) ? "P1_COOKED_MYSTERY" : "P1_MYSTERY", null);
		GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(20f, 20f));
		gameObject.Recycle();
		return true;
	}
	
	//[ SECTION ] P1_MOUSE_COMMON
	
	private enum MOUSE_STATE {
		IDLE, //standing in place
		SCURRY, //move a little bit in one direction, sandwiched by idle states
		FLEE, //run towards the home location
		FLEE_2 //final stage, burrow at the home location
	}

	/// <summary>
	/// The mouse uses Mover2 like the scorpion. home_location is a single vector stored in
	/// _field_leftside, and hiding_instructions are kept in _GIS_2nd_cmd to run when the mouse
	/// burrows at home.
	/// </summary>
	public void InitializeMouse(string home_location, string extra_gis_cmd, string object_code, string sort_layer, string hiding_instructions) {
		gameObject.layer = GL.num_layer_ENEMY;
		_type = PROFILE.P1_MOUSE;
		_object_code = object_code;
		_GIS_cmd = extra_gis_cmd;
		_GIS_2nd_cmd = hiding_instructions;
		_fleeing = false;
		_terminal_vy = -13f;
		_gravity = -30f;
        if (sort_layer == null) GL.ResolveSpriteRenderOrder(_sprite, "game_objects,47");
        else GL.ResolveSpriteRenderOrder(_sprite, sort_layer);
		//alter colliders
		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
		tag = GL.tag_enemy_ghost; //this is what the hurtbox uses to derive team
		_use_mover2 = true;
		_platbox.size = new Vector2(1f/2f, 1f/2f);
		_platbox.offset = Vector2.zero;
		_hurtbox.SetColliderSize(new Vector2(5f/8f, 1f/2f), new Vector2(0f, 1f/16f));
		_hurtbox.poise = 0.5f;
		_hurtbox.Activate(true);
		_transform.eulerAngles = Vector3.zero; //might be flipped for some reason
		_transform.localScale = (Random.value < 0.5f ? GL.flipped_x : Vector3.one);
		//get ready to behave
		_Mouse_GoToState(MOUSE_STATE.IDLE);
		_wait_time = 2f * Random.value; //stagger mouse FN's
		_gale_transform = PT2.gale_script.GetTransform();
		_field_leftside = PT2.GIS_ParseVec(home_location);
		DetectFn = _Mouse_DetectDanger;
		DETECT_COUNT_INIT = (DETECT_COUNT_INIT + 1) % 10;
		_detect_count = DETECT_COUNT_INIT;
	}
	
	private void _Mouse_GoToState(MOUSE_STATE new_state) {
		_wait_time = 0f;
		_anim.speed = 1f;
		float rand = Random.value;
		switch(new_state) {
			
			case MOUSE_STATE.IDLE :
			
				// 40% of entries squeak: rand under 0.2 picks the first sound, and 0.2 to 0.4 the
				// second.
				if (rand < 0.4f) {
					PT2.sound_g.PlayUncommonSfx((rand < 0.2f ? "mouse_squeak1" : "mouse_squeak2"), _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
				}
				_velocity.x = 0f;
				// About one entry in three plays the long idle of 3.167 s; the rest sniff for
				// 1.333 s. _STATE_MouseIdle moves to SCURRY as soon as the delay is used up.
				if (Random.value > 0.667f) {
					_anim_id = 10; //normal idle
					_wait_time = -3.167f;
				}
				else {
					_anim_id = 13; //sniff
					_wait_time = -1.333f;
				}
				StateFn = _STATE_MouseIdle;
				break;
			
			case MOUSE_STATE.SCURRY :
			
				if (rand < 0.4f) {
					PT2.sound_g.PlayUncommonSfx((rand < 0.2f ? "mouse_squeak1" : "mouse_squeak2"), _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
				}
				_anim_id = 11;
				// Same direction and blockage logic as the scorpion scurry, at 3.5 units per
				// second.
				_velocity.x = (Random.value > 0.5f ? 3.5f : -3.5f);
				if (_ScanForBlockage(true, _velocity.x > 0f)) {
					_velocity.x *= -1f;
				}
				else if (_ScanForBlockage(false, _velocity.x > 0f)) {
					_velocity.x *= -1f;
				}
				_transform.localScale = (_velocity.x > 0f ? Vector3.one : GL.flipped_x);
				_wait_time = -1f - Random.value;
				StateFn = _STATE_MouseScurry;
				break;
			
			case MOUSE_STATE.FLEE :
			
				// Ignored while already running home or burrowing. Otherwise it moves the
				// collision layer to DEFAULT, switches Mover2's rule, and runs at 7 units per
				// second toward home x without block scanning.
				if ((StateFn == _STATE_MouseFlee) || (StateFn == _STATE_MouseFlee2)) return; //already fleeing
				PT2.sound_g.PlayUncommonSfx("mouse_death", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1.3f, 0.05f));
				gameObject.layer = GL.num_layer_DEFAULT;
				_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_OWP_ONLY);
				_anim_id = 11;
				_anim.speed = 2f;
				_velocity.x = _transform.position.x > _field_leftside.x ? -7f : 7f; //too lazy to scan for blocks when fleeing, so use _field_leftside
				_transform.localScale = (_velocity.x > 0f ? Vector3.one : GL.flipped_x);
				_misc_float = 10000f;
				StateFn = _STATE_MouseFlee;
				DetectFn = null;
				break;

			case MOUSE_STATE.FLEE_2 :

				if (StateFn == _STATE_MouseFlee2) return;
				// Snaps x onto home so the burrow happens at exactly that spot, even after an
				// overshoot.
				_transform.position = new Vector3(_field_leftside.x, _transform.position.y, 0);
				_velocity.x = 0f;
				_anim_id = 12;
				StateFn = _STATE_MouseFlee2;
				break;
		}
		// Each case only sets _anim_id, and this single SetInteger applies it; the early returns
		// in FLEE and FLEE_2 skip it.
		_anim.SetInteger(GL.anim, _anim_id);
	}

	private void _STATE_MouseIdle() {
		if (_wait_time < 0f) return;
		_Mouse_GoToState(MOUSE_STATE.SCURRY);
	}
	
	private void _STATE_MouseScurry() {
		//check for hazard in direction of movement before it, after timer
		_fleeing = !_fleeing;
		if (_fleeing) {
			if (_ScanForBlockage(true, (_transform.localScale.x > 0f))) {
				_Mouse_GoToState(MOUSE_STATE.IDLE);
			}
		}
		else {
			if (_ScanForBlockage(false, (_transform.localScale.x > 0f))) {
				_Mouse_GoToState(MOUSE_STATE.IDLE);
			}
		}
		if (_wait_time > 0f) {
			_Mouse_GoToState(MOUSE_STATE.IDLE);
		}
	}
	
	private void _STATE_MouseFlee() {
		_detect_count++;
		if (_detect_count > 12) {
			_detect_count = 0;
			PT2.p_g.NEWTYPE_BitsConicalBlast(9, (_transform.localScale.x > 0f ? 120f : 60f), 10f, 1, _transform.position, "00ffff", 15f, 10f);
		}
		//if close to an edge, burrow, stale tendency is because leftside value is limited, right doesn't wrap around
		float staleness = Mathf.Abs(_transform.position.x - _field_leftside.x);
		if ((staleness < 0.1f) || (staleness > _misc_float)) {
			_Mouse_GoToState(MOUSE_STATE.FLEE_2);
		}
		_misc_float = staleness;
	}
	
	private void _STATE_MouseFlee2() {
		// After 0.357 s the hiding instructions, when given, run through
		// PT2.GIS_ProcessInstructions before the object is recycled.
		if (_wait_time > 0.357f) {
			//burrow, maybe reveal stash field
			if (_GIS_2nd_cmd != null) PT2.GIS_ProcessInstructions(_GIS_2nd_cmd);
			_GIS_2nd_cmd = null;
			gameObject.Recycle();
		}
	}

	/// <summary>
	/// Returns true when the spot 0.5 units ahead is blocked. Chasm mode draws a 0.5 unit line
	/// straight down from that spot and reports true when it meets nothing on GL.mask_GROUND_OWP.
	/// Wall mode reports true when the spot itself overlaps anything on GL.mask_GROUND_LIFTABLE.
	/// </summary>
	private bool _ScanForBlockage(bool scan_for_chasm, bool scan_right) {
		if (scan_for_chasm) {
			//forward-down linecast
			Vector2 start = new Vector2(_transform.position.x + (scan_right ? 0.5f : -0.5f), _transform.position.y);
			Vector2 end = new Vector2(_transform.position.x + (scan_right ? 0.5f : -0.5f), _transform.position.y - 0.5f);
			if (!Physics2D.Linecast(start, end, GL.mask_GROUND_OWP)) {
				return true;
			}
		}
		else {
			//forward overlap point
			Vector2 home = new Vector2(_transform.position.x + (scan_right ? 0.5f : -0.5f), _transform.position.y);
			if (Physics2D.OverlapPoint(home, GL.mask_GROUND_LIFTABLE)) {
				return true;
			}
		}
		return false;
	}
	
	private void _Mouse_DetectDanger() {
		//take popular locations for gale bombs into account, too
		if (Vector2.Distance(_transform.position, _gale_transform.position) < 6f) {
			// There are two independent triggers, checked every eleventh step: the gale transform
			// within 6 units, or a P1_GALE_BOMB liftable inside a 6 by 4 sight box on both sides.
			// Both can fire in one call, and FLEE's guard ignores the second.
			_Mouse_GoToState(MOUSE_STATE.FLEE);
		}
		Collider2D box = GL.E_SightBox(_transform.position, new Vector2(6f, 4f), DIRECTION.LEFT_N_RIGHT, GL.mask_LIFTABLE);
		if (box && (box.gameObject.layer == GL.num_layer_LIFTABLE) && (box.GetComponent<BoxLogic>()._what == BoxLogic.WHAT.P1_GALE_BOMB)) {
			_Mouse_GoToState(MOUSE_STATE.FLEE);
		}
	}
	
	private bool _Mouse_AttackResult(Hurtbox.AttackResult attack_result) {
		// Unlike the other death paths, POC_Write runs only when an extra GIS command was given;
		// OC_WriteAndDoGisCmd runs either way.
		if (_GIS_cmd != null) {
			PT2.save_file.POC_Write(_object_code);
		}
		PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _GIS_cmd, _transform.position);
		PT2.sound_g.PlayUncommonSfx("mouse_death", _transform.position, 1f, 0.5f, GL.M_RandomPitch(0.8f, 0.1f), 0.25f);
		PT2.item_gen.CreateCarcass(-52, _transform.position, attack_result.knock_back, false, false, attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME) ? "P1_COOKED_MYSTERY" : "P1_MYSTERY");
		GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(20f, 20f));
		gameObject.Recycle();
		return true;
	}
	
	//[ SECTION ] P1_BIRD_COMMON

	private enum FREE_BIRD_STATE {
		IDLE, //stand in place for some time
		HOP, //walk forward
		PECK, //look down at ground periodically
		EAT_WORM, //look down at ground and eat
		FLEE //fly away, diagonally upwards
	}

	/// <summary>
	/// Birds use Mover2 with the TEAM_ENEMY rule while on the ground, and fleeing takes them off
	/// Mover2. _misc_float starts at 0 so that one delayed flee can be scheduled.
	/// </summary>
	public void InitializeFreeBird(string move_range_instructions, string extra_gis_cmd, string object_code, string sort_layer) {
		gameObject.layer = GL.num_layer_ENEMY;
		_type = PROFILE.P1_BIRD;
		_object_code = object_code;
		_GIS_cmd = extra_gis_cmd;
		_GIS_2nd_cmd = null;
		_fleeing = false;
		_terminal_vy = -13f;
		_gravity = -30f;
		_anim.speed = 1f;
		_misc_float = 0f;
        if (sort_layer == null) GL.ResolveSpriteRenderOrder(_sprite, "game_objects,51");
        else GL.ResolveSpriteRenderOrder(_sprite, sort_layer);
		//alter colliders
		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY);
		tag = GL.tag_enemy_ghost; //this is what the hurtbox uses to derive team
		_use_mover2 = true;
		_platbox.size = new Vector2(1f/4f, 1f/4f);
		_platbox.offset = Vector2.zero;
		_hurtbox.SetColliderSize(new Vector2(6f/16f, 6f/16f), new Vector2(0f, 1f/16f));
		_hurtbox.poise = 0.5f;
		_hurtbox.Activate(true);
		_transform.eulerAngles = Vector3.zero; //might be flipped for some reason
		_transform.localScale = (Random.value < 0.5f ? GL.flipped_x : Vector3.one);
		//get ready to behave
		_FreeBird_GoToState(FREE_BIRD_STATE.IDLE);
		// Replaces IDLE's 0 to 1 start, so the first idle ends after 0 to 2 seconds and birds
		// spawned together act at different times.
		_wait_time = 2f * Random.value;
		_gale_transform = PT2.gale_script.GetTransform();
		// A null range gives hop limits 2 units either side of the spawn x, and "fly_right" starts
		// the flight at once. Anything else is parsed as two comma-separated vectors whose x
		// values bound the hopping.
		if (move_range_instructions == null) {
			_field_leftside = new Vector3(_transform.position.x - 2, 0f, 0f);
			_field_rightside = new Vector3(_transform.position.x + 2, 0f, 0f);
		}
		else if (move_range_instructions == "fly_right") {
			//always fly right, used for spawner
			_FreeBird_GoToState(FREE_BIRD_STATE.FLEE);
			_transform.localScale = GL.flipped_x;
			// FLEE chose its direction from the side the gale transform is on; these two lines
			// force a rightward flight while keeping its random speed.
			_velocity.x = Mathf.Abs(_velocity.x);
		}
		else {
			string[] split = move_range_instructions.Split(',');
			_field_leftside = PT2.GIS_ParseVec(split[0]);
			_field_rightside = PT2.GIS_ParseVec(split[1]);
		}
		DetectFn = _P1Bird_DetectDanger;
		DETECT_COUNT_INIT = (DETECT_COUNT_INIT + 1) % 10;
		_detect_count = DETECT_COUNT_INIT;
	}
	
	private void _FreeBird_GoToState(FREE_BIRD_STATE new_state) {
		// Once _fleeing is set, every request becomes FLEE. _EnterBirdFleeState leaves a
		// worm-eating bird in place, so its request for IDLE when the eating timer ends turns into
		// the flight.
		if (_fleeing) {
			new_state = FREE_BIRD_STATE.FLEE;
		}
	
		//heritable
		_wait_time = 0f; //misc_timer
		float rand = Random.value;
		switch(new_state) {
			
			case FREE_BIRD_STATE.IDLE :
				
				if ((_anim_id == 4) || (_anim_id == 2) || (_anim_id == 5)) {
					_anim_id = 7; //land after side hop or peck
				}
				else {
					_anim_id = 0;
				}
				_velocity.x = 0f;
				StateFn = _STATE_BirdIdle;
				// Idle waits until _wait_time reaches 2, so starting at 0 to 1 gives 1 to 2
				// seconds.
				_wait_time = Random.value;
				break;
			
			case FREE_BIRD_STATE.HOP :
			
				if (Random.value < 0.67f) { //usually hop forwards
					_anim_id = 1;
				}
				else {
					_anim_id = 2;
				}
				// Outside the hop range, the direction is forced back inward: past the right limit
				// rand becomes 1 (left), and past the left limit it becomes 0 (right).
				if (_transform.position.x > _field_rightside.x) {
					rand = 1f;
				}
				else if (_transform.position.x < _field_leftside.x) {
					rand = 0f;
				}
				if (rand < 0.5f) {
					_velocity.x = 1f;
					_transform.localScale = GL.flipped_x;
				}
				else {
					_velocity.x = -1f;
					_transform.localScale = Vector3.one;
				}
				// A forward hop walks at 1 unit per second under _STATE_BirdAction and chirps one
				// of three sounds, since the int Random.Range excludes 4. A side hop uses 2.5 and
				// waits for ground in _STATE_BirdSideHop.
				if (_anim_id == 1) {
					StateFn = _STATE_BirdAction;
					PT2.sound_g.PlayUncommonSfx("bird_chirp"+Random.Range(1,4), _transform.position, 0.75f, 0.7f, GL.M_RandomPitch(1f, 0.1f));
				}
				else {
					_velocity.x *= 2.5f; //side hop distance
					StateFn = _STATE_BirdSideHop;
				}
				// Hop and peck start at 0 to 1.5, so they last 0.5 to 2 seconds before IDLE;
				// EAT_WORM starts at 0.6 and lasts 1.4.
				_wait_time = 1.5f * Random.value;
				break;
			
			case FREE_BIRD_STATE.PECK :
			
				_velocity.x = 0f;
				_anim_id = (rand < 0.5f ? 3 : 4);
				_wait_time = 1.5f * Random.value;
				StateFn = _STATE_BirdAction;
				break;
			
			case FREE_BIRD_STATE.EAT_WORM :
			
				_anim_id = 5;
				_velocity.x = 0f;
				_wait_time = 0.6f;
				StateFn = _STATE_BirdAction;
				break;
			
			case FREE_BIRD_STATE.FLEE :
				
				// Flight bypasses Mover2 and gravity: _STATE_BirdFlee moves the transform
				// directly, and the layer changes to IGNORE.
				gameObject.layer = GL.num_layer_IGNORE;
				_use_mover2 = false;
				_anim_id = 6;
				if (_gale_transform.position.x > _transform.position.x) {
					_velocity.x = -5f;
					_transform.localScale = Vector3.one;
				}
				else {
					_velocity.x = 5f;
					_transform.localScale = GL.flipped_x;
				}
				_gravity = 0f;
				// Flight speed is 5 to 7 units per second horizontally, away from the gale
				// transform, plus 4 to 5 upward.
				_velocity.x *= (1f + 0.4f * Random.value);
				_velocity.y = 4f + Random.value;
				PT2.sound_g.PlayUncommonSfx("bird_fly", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0.35f * Random.value);
				StateFn = _STATE_BirdFlee;
				// Broadcasts event 911 over a 10 by 10 area; InformEvent handles 911 by starting
				// each profile's flee.
				GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(10f, 10f));
				break;
		}
		_anim.SetInteger(GL.anim, _anim_id);
	}
	
	private void _STATE_BirdIdle() {
		if (_wait_time < 2f) return;
		float rand = Random.value;
		if (rand < 0.5f) {
			_FreeBird_GoToState(FREE_BIRD_STATE.HOP);
		}
		else if (rand < 0.95f) {
			_FreeBird_GoToState(FREE_BIRD_STATE.PECK);
		}
		else {
			_FreeBird_GoToState(FREE_BIRD_STATE.EAT_WORM);
		}
	}
	
	private void _STATE_BirdSideHop() {
		// Waits for Mover2 to report ground, then stops sideways drift. The airborne arc comes
		// from InformEvent 1, which clears the ground flag so this check does not stop the jump on
		// the next step.
		if (!_mover2.collision_info.below) return;
		_velocity.x = 0f;
		
		if (_wait_time < 2f) return;
		_FreeBird_GoToState(FREE_BIRD_STATE.IDLE);
	}
	
	private void _STATE_BirdAction() {
		if (_wait_time < 2f) return;
		_FreeBird_GoToState(FREE_BIRD_STATE.IDLE);
	}
	
	private void _STATE_BirdFlee() {
		_transform.position += (_velocity * Time.deltaTime);
		// Tilts 1 degree per step toward -18 when flying left, or 18 when flying right.
		float rotate_towards = Mathf.MoveTowardsAngle(_transform.eulerAngles.z, (_velocity.x < 0f ? -18f : 18f), 1f);
		_transform.eulerAngles = new Vector3(0f, 0f, rotate_towards);
		// Recycles after 10 seconds of flight.
		if (_wait_time < 10f) return;
		gameObject.Recycle();
	}
	
	private void _P1Bird_DetectDanger() {
		if (_fleeing) return;
		//below: an attack nearby makes the bird flee after a delay
		if ((_misc_float == 0f) && Physics2D.OverlapCircle(_transform.position, 3.5f, GL.mask_HITBOX)) {
			// A hitbox within 3.5 units schedules a flee 10 seconds later instead of at once;
			// setting _misc_float to 1 stops later hits from scheduling another.
			LeanTween.SafeDelayedCall(10f, _EnterBirdFleeState);
			_misc_float = 1f;
			return;
		}
		// The gale transform within 8 units startles the bird at once, unless the gale script
		// reports it is sleeping.
		if ((Vector2.Distance(_transform.position, _gale_transform.position) < 8f) && !PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_SLEEPING)) {
			_EnterBirdFleeState();
			return;
		}
		Collider2D box = GL.E_SightBox(_transform.position, new Vector2(6f, 4f), DIRECTION.LEFT_N_RIGHT, GL.mask_LIFTABLE);
		if (box && (box.gameObject.layer == GL.num_layer_LIFTABLE) && (box.GetComponent<BoxLogic>()._what == BoxLogic.WHAT.P1_GALE_BOMB)) {
			_EnterBirdFleeState();
			return;
		}
	}

	/// <summary>
	/// Shared entry for bird flee sources: detection, the delayed call and InformEvent alerts. The
	/// StateFn check makes repeat calls do nothing once the bird is airborne.
	/// </summary>
	private void _EnterBirdFleeState() {
		if (StateFn == _STATE_BirdFlee) return;
		_fleeing = true;
		// A bird that is mid-worm keeps eating; _fleeing turns its next state change into the
		// flight.
		if (_anim_id != 5) {
			_FreeBird_GoToState(FREE_BIRD_STATE.FLEE);
		}
		// Records the object code with no extra command, unlike the death path, which passes
		// _GIS_cmd.
		PT2.save_file.OC_WriteAndDoGisCmd(_object_code, null, _transform.position);
	}

	private bool _Bird_AttackResult(Hurtbox.AttackResult attack_result) {
		PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _GIS_cmd, _transform.position);
		PT2.save_file.POC_Write(_object_code);
		PT2.sound_g.PlayUncommonSfx("bird_die", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0.25f);
		// BOMB or FLAME hits leave the roasted carcass item; any other hit leaves the wild one.
		if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB) || attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME)) {
			PT2.item_gen.CreateCarcass(-51, _transform.position, attack_result.knock_back, false, false, "P1_ROAST_BIRD");
		}
		else {
			PT2.item_gen.CreateCarcass(-50, _transform.position, attack_result.knock_back, false, false, "P1_WILD_BIRD");
		}
		GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(20f, 20f));
		gameObject.Recycle();
		return true;
	}
	
	//[ SECTION ] InformMessageInterface
	
	public void InformStringEvent(string message) {
		if (message == "sting") {
			// Spawns a 0.1 second enemy-team hitbox, 0.45 by 0.25, placed 0.3 units toward the
			// side localScale.x points at and 5/16 up, using the p1_scorpion attack data.
			PT2.item_gen.BorrowHitbox(0.1f, true, new Vector3(_transform.position.x + (_transform.localScale.x > 0f ? 0.3f : -0.3f), _transform.position.y + 5f/16f), new Vector2(0.45f, 0.25f), DB.AT_map["p1_scorpion"], null, Hitbox.TEAM_ORIENTATION.ENEMY);
		}
	}
	
	public void InformEvent(int event_id) {
		switch(event_id) {
			case 1 :
				// Event 1 launches the bird side hop: up at 3 and sideways at 2.5 against the sign
				// of localScale.x. Clearing below stops _STATE_BirdSideHop from zeroing the
				// sideways speed before Mover2 runs.
				_velocity.y = 3f;
				_velocity.x = (_transform.localScale.x > 0f ? -2.5f : 2.5f);
				_mover2.collision_info.below = false;
				break;
			// Alert events send each profile into its flee path; each flee entry applies its own
			// re-entry guard.
			case 910 :
			case 911 :
			case 912 :
				if (_type == PROFILE.P1_BIRD) {
					_EnterBirdFleeState();
				}
				else if (_type == PROFILE.P1_MOUSE) {
					_Mouse_GoToState(MOUSE_STATE.FLEE);
				}
				else if (_type == PROFILE.P1_SCORPION) {
					_Scorp_GoToState(SCORP_STATE.FLEE);
				}
				else if (_type == PROFILE.P1_LIZARD) {
					_Lizard_GoToState(LIZARD_STATE.ALERTED);
				}
				break;
		}
	}

	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) {
		// Hits that transfer no damage are rejected and show no number.
		if (attack_result.final_damage_transferred == 0) {
			return false;
		}
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
		// A hit on a creature already recycled shows its number but returns false without
		// repeating the death path.
		if (ObjectPool.IsARecycled(gameObject)) {
            return false;
        }
		// Birds return before the PREY_HUNTED counter, so only mouse, scorpion and lizard kills
		// add to it.
		if (_type == PROFILE.P1_BIRD) {
			return _Bird_AttackResult(attack_result);
		}
		PT2.save_file.IncreaseGeneralInts(SaveFile.SAVE_ENUMS.PREY_HUNTED, 1, 999);
		if (_type == PROFILE.P1_MOUSE) {
			return _Mouse_AttackResult(attack_result);
		}
		else if (_type == PROFILE.P1_SCORPION) {
			return _Scorp_AttackResult(attack_result);
		}
		else if (_type == PROFILE.P1_LIZARD) {
			return _Lizard_AttackResult(attack_result);
		}
		return true;
	}
	
	private void FixedUpdate() {
		// The timer advances first, so a state sees one step of elapsed time on its first call;
		// inside FixedUpdate, Time.deltaTime is the fixed step.
		_wait_time += Time.deltaTime;
		if (StateFn != null) {
			StateFn();
		}
		// Only mover profiles get gravity and Mover2 movement; lizards and flying birds move their
		// transforms in their state methods.
		if (_use_mover2) {
			_velocity.y += (_gravity * Time.deltaTime);
			// Clamps fall speed. With -30 gravity and a -13 cap, falling from rest reaches the cap
			// after about 0.43 seconds.
			if (_velocity.y < _terminal_vy) {
				_velocity.y = _terminal_vy;
			}
			_mover2.Move(_velocity * Time.deltaTime);
			// Landing or hitting a ceiling zeroes vertical speed, so gravity does not build up
			// while the creature is supported.
			if (_mover2.collision_info.above || _mover2.collision_info.below) {
				_velocity.y = 0f;
			}
		}
		// Calls DetectFn on every eleventh step; the starting offset from DETECT_COUNT_INIT
		// spreads these calls across creatures.
		if (DetectFn != null) {
			_detect_count++;
			if (_detect_count > 10) {
				_detect_count = 0;
				DetectFn();
			}
		}
	}
}
