/*
 * Moves a lift, door or gate between fixed points when puzzle messages arrive, and carries or is
 * blocked by whatever touches it. InitializeLiftDoor parses the stop list, picks a starting stop
 * from a save-file condition and sets up sprites, collider and sound from a profile number.
 * Activate picks the next stop and sets _goal_pos. FixedUpdate then steps toward it until it
 * arrives, stopping short when something is in the way. Bind must follow InitializeLiftDoor,
 * because initialization clears the bound switch.
 */
using System.Collections.Generic;
using UnityEngine;

public class LiftDoorLogic : MonoBehaviour, IPuzzleElement {
	/// <summary>
	/// Assigned in Awake by sortingOrder, so which renderer counts as front depends only on draw
	/// order, not on hierarchy position.
	/// </summary>
	private SpriteRenderer _back_sprite, _front_sprite;
	private Transform _back_graphic_transform, _front_graphic_transform, _transform;
	private BoxCollider2D _bc, _my_hitswitch;
	private TerrainLogic _terrain;
	private LoopingAudioLogic _my_looping_audio;
	
	/// <summary>
	/// Profile number chosen at init. Profiles -22 and -23 are rewritten to -6 after setup, so
	/// _JuiceAndSfx treats them as -6.
	/// </summary>
	private int _profile;
	private Vector3 _goal_pos;
	private float _spd;
	private bool _is_moving, _is_silent;
	/// <summary>
	/// Flat list of x,y pairs. Each y is stored flipped as 127 - worldY and flipped back when used
	/// as a goal.
	/// </summary>
	private float[] _locations;
	/// <summary>
	/// Index of the current pair in _locations, so the x value sits at 2*index and the y value at
	/// 2*index+1.
	/// </summary>
	private int _location_index;
	
	/// <summary>
	/// Ray count for the blocking casts, scaled to collider width.
	/// </summary>
	private int _num_vertical_rays;
	/// <summary>
	/// True for profiles that carry riders through _MoveStuff. When false, the lift checks for
	/// things above it before moving up instead.
	/// </summary>
	private bool _is_elevator;

	private void Awake() {
		_transform = transform;
		_bc = GetComponent<BoxCollider2D>();
		_terrain = GetComponent<TerrainLogic>();
		
		// Needs at least two SpriteRenderers among the children. On equal sortingOrder, the second
		// one becomes front.
		SpriteRenderer[] sprite_jams = GetComponentsInChildren<SpriteRenderer>();
		if(sprite_jams[0].sortingOrder > sprite_jams[1].sortingOrder) {
			_front_sprite = sprite_jams[0];
			_back_sprite = sprite_jams[1];
		}
		else {
			_front_sprite = sprite_jams[1];
			_back_sprite = sprite_jams[0];
		}
		
		_back_graphic_transform = _back_sprite.transform;
		_front_graphic_transform = _front_sprite.transform;
	}
	
	public void InitializeLiftDoor(
	int graphic_profile, int puzzle_id, string locations, float speed, string ql_condition,
	string graphic_sort_order = null, int is_silent = 0, bool use_all_bright = false) {
		// Cleared here, so any Bind call has to come after initialization.
		_my_hitswitch = null;
		
		_profile = graphic_profile;
		_is_moving = false;
		_spd = speed;
		_is_silent = (is_silent == 1);
		
		// parse out the destinations/locations
		string[] location_jamz = locations.Split(',');
		// Relative form "relative,dx,dy" builds two stops: the current spot and an offset one.
		// Example: at (10,100) with "relative,3,4" you get [10,27,13,31], and the second goal is
		// (13, 127-31 = 96). A positive dy therefore moves the lift down.
		if(location_jamz[0] == "relative") {
			_locations = new float[4];
			_locations[0] = _transform.position.x;
			_locations[1] = 127f - _transform.position.y;	// puz coords to real coords
			_locations[2] = _transform.position.x + float.Parse(location_jamz[1], System.Globalization.CultureInfo.InvariantCulture);
			_locations[3] = 127f - (_transform.position.y - float.Parse(location_jamz[2], System.Globalization.CultureInfo.InvariantCulture));
		}
		else {
			// Absolute form is a plain list of x,y pairs already in flipped y. A trailing odd
			// value is never reached, because Activate counts pairs by Length/2.
			_locations = new float[location_jamz.Length];
			for(int i = 0; i < _locations.Length; i++) {
				_locations[i] = float.Parse(location_jamz[i], System.Globalization.CultureInfo.InvariantCulture);
			}
		}
		// When the condition holds, the lift starts at the second stop and snaps there at once
		// with no motion. This needs at least four values.
		if(PT2.save_file.QL_EvaluateExpression(ql_condition)) {
			_location_index = 1;
			_transform.position = new Vector3(_locations[2 * _location_index], 127f - _locations[2 * _location_index + 1], 0);
		}
		else {
			_location_index = 0;
		}
		
		_back_graphic_transform.eulerAngles = _front_graphic_transform.eulerAngles = Vector3.zero;
		
		// Default layer for every profile. Profile -9 overrides it with the ladder layer below.
		gameObject.layer = GL.num_layer_GROUND;
		
		_back_sprite.material = use_all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;
		_front_sprite.material = use_all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;
		
		// A profile with no case here, including 200, leaves the sprites, collider size and
		// _is_elevator as they already were.
		switch(_profile) {
		case 0 :
			_is_elevator = true;
			
			_back_sprite.enabled = _front_sprite.enabled = true;
			_back_sprite.sprite = PT2.sprite_lib.puzzle_sprites[1];
			_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[2];
			// 5x1 colliders go with the floor-like profiles, which are mostly the elevator ones;
			// 1x5 and similar sizes go with upright doors and gates.
			_bc.size = new Vector2(5, 1);
			_front_graphic_transform.localPosition = new Vector2(0f, 0.5f);
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
			break;
		case 1 :
			_is_elevator = false;
			
			_back_sprite.enabled = true;
			_front_sprite.enabled = false;
			_back_sprite.sprite = PT2.sprite_lib.puzzle_sprites[0];
			_bc.size = new Vector2(1, 4);
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
			break;
		case -1 :
		case -28 :
			_is_elevator = false;
			
			_back_sprite.enabled = true;
			_front_sprite.enabled = false;
			_back_sprite.sprite = PT2.sprite_lib.puzzle_sprites[21];
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.CRYSTAL;
			if(_profile == -28) {
				_back_graphic_transform.eulerAngles = new Vector3(0f, 0f, 90f);	// verticala rotat0rz rul3z!
				_bc.size = new Vector2(5, 1);
			}
			else {
				_bc.size = new Vector2(1, 5);
			}
			break;
		case -2 :
		case -4 :
		case -20 :
			_is_elevator = false;
			
			_back_sprite.enabled = false;
			_front_sprite.enabled = true;
			if(_profile == -20) {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[51];
				_bc.size = new Vector2(1.5f, 5);
				_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_W;
			}
			else if(_profile == -4) {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[31];
				_bc.size = new Vector2(1.5f, 5);
				_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
			}
			else {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[30];
				_bc.size = new Vector2(1, 5);
				_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
			}
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			break;
		case -3 :
		case -8 :
			_is_elevator = true;
			
			_back_sprite.enabled = false;
			_front_sprite.enabled = true;
			if(_profile == -8) {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[38];
			}
			else {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[30];
			}
			_bc.size = new Vector2(5, 1);
			_front_graphic_transform.eulerAngles = new Vector3(0f, 0f, 90f);
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
			break;
		case -5 :
		case -7 :
		case -30 :
			_is_elevator = false;
			
			_back_sprite.enabled = false;
			_front_sprite.enabled = true;
			if(_profile == -30) {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[68];
			}
			else if(_profile == -5) {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[37];
			}
			else {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[38];
			}
			_bc.size = new Vector2(1, 5);
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
			break;
		case -6 :
		case -22 :
		case -23 :
			_is_elevator = true;
			
			_back_sprite.enabled = false;
			_front_sprite.enabled = true;
			if(_profile == -23) {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[37];	// <- square
				_front_graphic_transform.eulerAngles = new Vector3(0f, 0f, 90f);
			}
			else if(_profile == -22) {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[52];
				_front_graphic_transform.eulerAngles = Vector3.zero;
			}
			else {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[30];
				_front_graphic_transform.eulerAngles = new Vector3(0f, 0f, 90f);
			}
			// Collapsing to -6 makes these variants share -6's sound and shake handling in
			// _JuiceAndSfx.
			_profile = -6;
			_bc.size = new Vector2(5, 1);
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
			break;
		case -9 :
			gameObject.layer = GL.num_layer_LADDER;
			_is_elevator = false;
			
			_back_sprite.enabled = true;
			_front_sprite.enabled = false;
			_bc.size = new Vector2(1, 5);
			_back_sprite.sprite = PT2.sprite_lib.puzzle_sprites[39];	// <- fancy
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
			break;
		case -10 :
		case -11 :
		case -19 :
			_is_elevator = false;
			
			_back_sprite.enabled = false;
			_front_sprite.enabled = true;
			if(_profile == -10) {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[4];
			}
			else if(_profile == -11) {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[3];
			}
			else {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[0];
			}
			_bc.size = new Vector2(1, 5);
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
			break;
		case -12 :
		case -13 :
			_is_elevator = true;
			
			_back_sprite.enabled = false;
			_front_sprite.enabled = true;
			if(_profile == -12) {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[4];
			}
			else {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[3];
			}
			_bc.size = new Vector2(5, 1);
			_front_graphic_transform.eulerAngles = new Vector3(0f, 0f, 90f);
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
			break;
		case -14 :
			_is_elevator = true;
			
			_back_sprite.enabled = _front_sprite.enabled = true;
			_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[2];
			_back_sprite.sprite = PT2.sprite_lib.puzzle_sprites[1];
			_bc.size = new Vector2(5, 1);
			_front_graphic_transform.eulerAngles = _back_graphic_transform.eulerAngles = Vector3.zero;
			_front_graphic_transform.localPosition = Vector2.up;
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
			break;
		case -15 :
		case -16 :
			_is_elevator = false;
			
			_back_sprite.enabled = false;
			_front_sprite.enabled = true;
			if(_profile == -16) {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[43];	// big gate
				_bc.size = new Vector2(2, 5);
			}
			else {
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[42];	// small gate
				_bc.size = new Vector2(1, 5);
			}
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
			break;
		case -17 :
		case -18 :
			_is_elevator = true;
			
			if(_profile == -18) {
				_back_sprite.enabled = true;
				_front_sprite.enabled = false;
				_back_sprite.sprite = PT2.sprite_lib.puzzle_sprites[44];
				_back_graphic_transform.eulerAngles = Vector3.zero;
			}
			else {
				_back_sprite.enabled = false;
				_front_sprite.enabled = true;
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[42];
				_front_graphic_transform.eulerAngles = new Vector3(0f, 0f, 90f);
			}
			
			_bc.size = new Vector2(5, 1);
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_W;
			break;
		case -21 :
			_is_elevator = true;
			
			_back_sprite.enabled = false;
			_front_sprite.enabled = true;
			_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[51];
			_front_graphic_transform.eulerAngles = Vector3.zero;
			_bc.size = new Vector2(5, 1.5f);
			_front_graphic_transform.eulerAngles = new Vector3(0f, 0f, 90f);
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_W;
			break;
		case -24 :
		case -25 :
		case -26 :
			_back_sprite.enabled = false;
			_front_sprite.enabled = true;
			_front_graphic_transform.eulerAngles = Vector3.zero;
			if(_profile == -25 || _profile == -26) {
				_is_elevator = true;
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[53];
				_bc.size = new Vector2(5, 1);
			}
			else {
				_is_elevator = false;
				_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[54];
				_bc.size = new Vector2(1, 5);
			}
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
			break;
		case -27 :
			_is_elevator = true;
			
			_back_sprite.enabled = false;
			_front_sprite.enabled = true;
			_front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[0];
			_bc.size = new Vector2(5, 1);
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			_front_graphic_transform.eulerAngles = new Vector3(0f, 0f, 90f);
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
			break;
		case -29 :
			_is_elevator = true;
			
			_back_sprite.enabled = true;
			_front_sprite.enabled = false;
			_back_sprite.sprite = PT2.sprite_lib.puzzle_sprites[63];
			_back_graphic_transform.eulerAngles = Vector3.zero;
			_bc.size = new Vector2(5, 1);
			_front_graphic_transform.localPosition = Vector2.zero;
			_back_graphic_transform.localPosition = Vector2.zero;
			
			_terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.CRYSTAL;
			break;
		
		// Only sets up a looping sound that follows this object. _JuiceAndSfx then starts and
		// stops that sound as movement begins and ends.
		case 200 :
			if(!_is_silent) {
				_my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
				_my_looping_audio.Follow(_transform);
				_my_looping_audio.SetUp(false, 0, "flysentry_fly", true, 1f, 0.95f, 1f, 40f, true);
			}
			break;
		}
		
		// Example: width 5 gives ceil(12.5) = 13 rays, width 1.5 gives 4 and width 1 gives 3.
		_num_vertical_rays = Mathf.CeilToInt(_bc.size.x * 2.5f);
		
		/// RENDER ORDER REGISTERS
		if(graphic_sort_order == null) {
			GL.ResolveSpriteRenderOrder(_front_sprite, "game_objects,55");		// front of the save doorz
			GL.ResolveSpriteRenderOrder(_back_sprite, "game_objects,35");	// platform props
		}
		else {
			GL.ResolveSpriteRenderOrder(_front_sprite, graphic_sort_order);		// front of the save doorz
			GL.ResolveSpriteRenderOrder(_back_sprite, graphic_sort_order);	// platform props
		}
	}
	
	///

	public void Activate(PUZZLE_MSG new_message) {
		// ACTIVATE cycles through every stop and wraps around. With three pairs the index goes 0,
		// 1, 2, 0.
		if(new_message == PUZZLE_MSG.ACTIVATE) {
			_location_index++;
			if(_location_index >= _locations.Length / 2) {
				_location_index = 0;
			}
		}
		else if(new_message == PUZZLE_MSG.FLIP_ON) {
			// Returning early when already at the requested stop skips restarting motion and
			// replaying the start sound.
			if(_location_index == 1) {
				return;
			}
			_location_index = 1;
		}
		else if(new_message == PUZZLE_MSG.FLIP_OFF) {
			if(_location_index == 0) {
				return;
			}
			_location_index = 0;
		}
		else {
			// Any other message throws, so only these three may be routed to a lift.
			throw (new System.Exception("LiftDoor can only work with three types of PUZZLE_MSGs! (ACTIVATE, FLIP_OFF, FLIP_ON)"));
		}

		// Undoes the stored flip, so the stored y of 31 becomes a world y of 96.
		_goal_pos = new Vector3(_locations[2 * _location_index], 127f - _locations[2 * _location_index + 1], 0);
		_is_moving = true;

		// Called with true, so moving profiles play their start sound here.
		_JuiceAndSfx(_is_moving);
	}
	
	// most movers include a silly nesting system that we do not require in this case
	public void FixedUpdate() {
		if(!_is_moving) {
			return;
		}
		
		// An exact zero check works because MoveTowards returns the goal itself once it is within
		// one step.
		float dista = Vector2.Distance(_transform.position, _goal_pos);
		if(dista == 0) {
			// The stop sound and shake fire before the final snap, at the resting position.
			_is_moving = false;
			_JuiceAndSfx(_is_moving);
			_transform.position = _goal_pos;
			return;
		}
		
		// A: Move in one go both axesz
		Vector2 spd_sclar = Vector2.MoveTowards(_transform.position, _goal_pos, _spd * Time.deltaTime);
		Vector2 displacement = new Vector2(spd_sclar.x - _transform.position.x,
		spd_sclar.y - _transform.position.y);
		
		// B: Flat Vertical Raycastz
		if(displacement.y < 0) {
			RaycastHit2D hit = GL.C_CastMultiRays(GL.C_GetBoxCorner(_bc, false, false, 0.01f, 0f),
			GL.C_GetBoxCorner(_bc, true, false, -0.01f, 0f), new Vector2(0f, -0.25f), GL.mask_PLAYER_ENEMY_LIFTABLE, _num_vertical_rays);
			if(hit) {
				return;	// loat BLOCKED!! :^^^
			}
		}
	
		// C: push alongside in case of ceiling lifts
		if(!_is_elevator) {
			// Non-elevators refuse to rise into anything above them rather than pushing it.
			if(displacement.y > 0) {
				RaycastHit2D hit = GL.C_CastMultiRays(GL.C_GetBoxCorner(_bc, false, true, 0f, 0f),	// the bottom cut to the very end of platform
				GL.C_GetBoxCorner(_bc, true, true, 0f, 0f), new Vector2(0f, 0.25f), GL.mask_PLAYER_ENEMY_LIFTABLE, _num_vertical_rays);
				if(hit) {
					return;	// loat BLOCKED!! :^^^
				}
			}
		}
		else {
			// Elevators move their riders first, while the riders still touch the lift's current
			// position, and only then translate themselves. Upward elevator motion is never
			// blocked.
			_MoveStuff(displacement);
		}
		
		// Translate works in the object's own axes by default, so the displacement matches world
		// space while the root stays unrotated. Rotations above are applied only to the child
		// graphics.
		_transform.Translate(displacement);
	}
	
	/// <summary>
	/// Profiles with no case here, such as 1 or -26, get no sound or shake on start or stop.
	/// </summary>
	private void _JuiceAndSfx(bool is_moving) {
		switch(_profile) {
		case -9 :
			if(!_is_silent) {
				PT2.sound_g.PlayUncommonSfx("p1_trap_arrow_reload", _transform.position, 1f, 0.95f, 1f, 0f);
			}
			break;
		case -30 :
		case -29 :
		case -28 :
		case -27 :
		case -25 :
		case -24 :
		case -21 :
		case -20 :
		case -19 :
		case -18 :
		case -17 :
		case -16 :
		case -15 :
		case -14 :
		case -8 :
		case -7 :
		case -6 :
		case -5 :
		case -4 :
		case -3 :
		case -2 :
		case -1 :
			// Start and stop use different shared sound indices and volumes. Only the stop also
			// shakes the back sprite, even for profiles where that sprite is disabled.
			if(is_moving) {
				if(!_is_silent) {
					PT2.sound_g.PlayCommonSfx(9, _transform.position, 1f, 0.4f, 1f, 0f);
				}
			}
			else {
				PT2.juicer.J_ShakeZero(_back_sprite.transform, 0.125f, 0.03125f, LeanTweenType.linear, null);
				if(!_is_silent) {
					PT2.sound_g.PlayCommonSfx(7, _transform.position, 1f, 0.5f, 1f, 0f);
				}
			}
			break;
		case 0 :
			break;
		case 200 :
			// Null when the lift was set up silent, so nothing plays.
			if(_my_looping_audio != null) {
				if(is_moving) {
					_my_looping_audio.Play();
				}
				else {
					_my_looping_audio.Stop();
				}
			}
			break;
		}
	}
	
	private void _MoveStuff(Vector2 displacement) {
		Vector2 ray_disp;
		// The probe offset reaches upward and toward the horizontal direction of travel, which
		// also catches things resting against the leading side.
		if(displacement.x != 0) {
			if(displacement.x > 0) {
				ray_disp = new Vector2(0.25f, 0.25f);
			}
			else {
				ray_disp = new Vector2(-0.25f, 0.25f);
			}
		}
		else {
			ray_disp = new Vector2(0f, 0.25f);
		}
		
		// Gathers colliders touching the lift and, through GL.C_RecursiveBoxGrab with a limit of
		// 12, things stacked on those.
		HashSet<Collider2D> recursive_grab = GL.C_RecursiveBoxGrab(_bc, ray_disp, GL.mask_PLAYER_ENEMY_LIFTABLE, 0.015f, 12);
		if(_my_hitswitch != null) {
			// Riders on the bound switch move too. The HashSet union means a collider touching
			// both is moved only once.
			recursive_grab.UnionWith(GL.C_RecursiveBoxGrab(_my_hitswitch, ray_disp, GL.mask_PLAYER_ENEMY_LIFTABLE, 0.015f, 12));
		}
		
		int num_small = 0, num_big = 0;
		foreach(Collider2D php in recursive_grab) {
			// Liftable objects are shifted directly. Other objects move only if they have a
			// Mover2, so they can apply the push through their own movement. Anything else stays
			// put.
			if(php.gameObject.layer == GL.num_layer_LIFTABLE) {
				num_small++;
				php.transform.Translate(displacement);
			}
			else {
				Mover2 mover_beh = php.GetComponent<Mover2>();
				if(mover_beh != null) {
					num_big++;
					mover_beh.OutsideForceMove(displacement);
				}
			}
		}
	}

	public void Bind(string binding_hitswitch_name) {	// only 1 connection required
		// Fails if the name is absent from the director's map or the object has no BoxCollider2D.
		BoxCollider2D the_bawc = PT2.director.name_transform_map[binding_hitswitch_name].GetComponent<BoxCollider2D>();
		// Parenting makes the switch ride along with the lift's Translate without any separate
		// update.
		the_bawc.transform.parent = _transform;
		_my_hitswitch = the_bawc;
	}
}
