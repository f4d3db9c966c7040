/*
 * Runs a bird enemy as a small state machine. InitializeStealer resets the bird and puts it in
 * IDLE. Each FixedUpdate adds the frame time to _wait_time and calls whichever state method
 * StateFn holds, and _GoToState swaps StateFn while zeroing the timer and counters those methods
 * share. The bird sits until it spots the player or is alerted, follows to a point above and
 * beside the player, swoops with its hitbox active, then recovers and either follows again or
 * retreats. A swoop that lands on the player takes up to five coins, shown on a second sprite, and
 * a hit on the bird drops them, knocks it back and may recycle it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StealerBirdLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
	/// <summary>
	/// Shared by every bird. Each initialization steps it through 0..3, so birds spawned in
	/// sequence get different follow offsets and don't stack on one spot.
	/// </summary>
	private static int _AIR_ROTATION_OFFSET = 0;
	/// <summary>
	/// Per-tick method of the current state, called from FixedUpdate. It stays null until
	/// InitializeStealer runs, so a bird that was never initialized does nothing.
	/// </summary>
	private Action StateFn;
	private Hurtbox _hurtbox;
	private Hitbox _hitbox;
	private Animator _anim;
	private SpriteRenderer _sprite;
	private SpriteRenderer _stolen_item_sprite;
	private Transform _transform;
	private LoopingAudioLogic _my_looping_audio;
	private Vector2 _velocity;
	private int _hp;
	/// <summary>
	/// Per-state step flag, reset to 0 on each state change. Follow uses it for the wind-up stage,
	/// swoop for its turn phases, and retreat as a count of steering updates.
	/// </summary>
	private int _multi_var;
	private const float time_limit_til_attack = 4.0f;
	/// <summary>
	/// Seconds since the last state change, accumulated in FixedUpdate; some states seed it with a
	/// random or negative start.
	/// </summary>
	private float _wait_time;
	/// <summary>
	/// Tick counter. Idle uses it to look for the player every fifth tick; follow and retreat use
	/// it to re-steer every tenth tick.
	/// </summary>
	private int _misc_counter;
	/// <summary>
	/// Handle of the swoop sound, or -1 when none is playing, so a hit can cut the sound short.
	/// </summary>
	private int _swoop_audio_index;
	private bool _can_peck;
	private string _object_code;
	private string _defeated_GIS;
	private STOLEN_GOOD _stolen_good;
	private float _stolen_good_offset_x, _stolen_good_offset_y;
	/// <summary>
	/// Horizontal and vertical distance of the two follow targets from the player; retreat
	/// multiplies both by 100.
	/// </summary>
	private float _follow_gale_offset_x, _follow_gale_offset_y;

	public StealerBirdLogic()
	{}

	/// <summary>
	/// Tells the two child SpriteRenderers apart by name: the one on "AnimObject" is the body
	/// carrying the Animator and SpriteEventScript, and the other shows the stolen item. At least
	/// two renderers must exist. Setting client routes animation events into InformEvent.
	/// </summary>
	private void Awake()
	{
		tag = GL.tag_enemy_ghost;
		_transform = transform;
		_hurtbox = GetComponentInChildren<Hurtbox>();
		_hitbox = GetComponentInChildren<Hitbox>();
		var sprite_components = GetComponentsInChildren<SpriteRenderer>();
		if (sprite_components[0].gameObject.name == "AnimObject") {
			_sprite = sprite_components[0];
			_stolen_item_sprite = sprite_components[1];
		} else {
			_sprite = sprite_components[1];
			_stolen_item_sprite = sprite_components[0];
		}
		_anim = _sprite.GetComponent<Animator>();
		_sprite.GetComponent<SpriteEventScript>().client = this;
	}

	/// <summary>
	/// Resets all per-life state so a recycled object can be reused. instruction may be null or
	/// "peck"; any other value throws before audio is requested. face_right picks the flipped x
	/// scale.
	/// </summary>
	public void InitializeStealer(bool face_right, string object_code, string defeated_GIS, string instruction)
	{
		// Example: a shared value of 3 becomes (3+1)%4 = 0, which selects offsets 6 and 4.
		_AIR_ROTATION_OFFSET = (_AIR_ROTATION_OFFSET + 1) % 4;
		if (_AIR_ROTATION_OFFSET == 0) {
			_follow_gale_offset_x = 6f;
			_follow_gale_offset_y = 4f;
		} else if (_AIR_ROTATION_OFFSET == 1) {
			_follow_gale_offset_x = 7f;
			_follow_gale_offset_y = 5f;
		} else if (_AIR_ROTATION_OFFSET == 2) {
			_follow_gale_offset_x = 7f;
			_follow_gale_offset_y = 4f;
		} else {
			_follow_gale_offset_x = 6f;
			_follow_gale_offset_y = 5f;
		}
		if (instruction != null) {
			if (instruction == "peck") {
				_can_peck = true;
			} else {
				throw new Exception("Unrecognized 'instruction' used to initialize StealerBird!!");
			}
		}
		// The looping flap audio is requested on every initialization and only released on death
		// or when a retreating bird is recycled, so recycling by other paths keeps the object.
		_my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
		_my_looping_audio.Follow(_transform);
		_my_looping_audio.SetUp(false, 0, "crow_flap", false, 1f, 0.95f, 1f, 40f, true);
		_transform.localScale = face_right ? GL.flipped_x : Vector3.one;
		_object_code = object_code;
		_defeated_GIS = defeated_GIS;
		// With 12 hp, a bird that drops below 7 after a non-lethal hit retreats instead of
		// recovering.
		_hp = 12;
		_hurtbox.defense = 0;
		_hitbox.SetColliderSize(true, 1.375f, 0.625f, Vector2.zero);
		_hitbox.attack_stats = DB.AT_map["p1_stealer_swoop"];
		_sprite.transform.localScale = Vector3.one;
		_sprite.color = Color.white;
		// Clears any item carried in a previous life and hides the item sprite.
		_EquipThing(STOLEN_GOOD.NOTHING);
		_GoToState(BIRD_STATE.IDLE);
	}
	private enum BIRD_STATE { IDLE, FOLLOW_PLAYER, SWOOP_ATTACK, RECOVERY, HURT, RETREAT }

	/// <summary>
	/// Resets the timer, counters, animation speed and swoop sound handle, so each state method
	/// counts from zero. Every state except the swoop clears rotation and turns the hitbox off; the
	/// swoop sets its own rotation and activates the hitbox.
	/// </summary>
	private void _GoToState(BIRD_STATE new_state)
	{
		_wait_time = 0f;
		_misc_counter = 0;
		_multi_var = 0;
		_anim.speed = 1f;
		_swoop_audio_index = -1;
		if (new_state != BIRD_STATE.SWOOP_ATTACK) {
			_transform.eulerAngles = Vector3.zero;
			_hitbox.Deactivate();
		}
		switch (new_state) {
			case BIRD_STATE.IDLE:
				// A random start of 0..4 staggers the every-fifth-tick sight checks between birds.
				_misc_counter = UnityEngine.Random.Range(0, 5);
				_anim.SetInteger(GL.anim, 0);
				StateFn = _STATE_SittingIdle;
				break;
			case BIRD_STATE.FOLLOW_PLAYER:
				_anim.SetInteger(GL.anim, 2);
				_velocity = new Vector2(0f, 1f);
				// The swoop fires once the timer passes 5. Starting it in [-1,1) means a bird
				// follows for between 4 and 6 seconds.
				_wait_time = -1f + 2f * UnityEngine.Random.value;
				StateFn = _STATE_FollowPlayer;
				break;
			case BIRD_STATE.SWOOP_ATTACK:
				_anim.SetInteger(GL.anim, 3);
				// Aims at the player's position at this moment, scaling GL.M_Vector2MakeSum1 of
				// the offset by 24. When moving right the sprite is flipped and takes the angle as
				// is; otherwise 180 is added so the unflipped sprite points along the motion.
				// Clouds are emitted on the side the bird leaves.
				_velocity = 24f * GL.M_Vector2MakeSum1((Vector2)(PT2.gale_script.GetTransform().position - _transform.position));
				if (_velocity.x > 0f) {
					_transform.localScale = GL.flipped_x;
					_transform.eulerAngles = new Vector3(0f, 0f, GL.M_Vector2ToAngle(_velocity));
					_EmitClouds(DIRECTION.LEFT);
				} else {
					_transform.localScale = Vector3.one;
					_transform.eulerAngles = new Vector3(0f, 0f, GL.M_Vector2ToAngle(_velocity) + 180f);
					_EmitClouds(DIRECTION.RIGHT);
				}
				_swoop_audio_index = PT2.sound_g.PlayUncommonSfx("crow_swoop", _transform.position, 1f, 0.5f, 1f);
				_hitbox.Activate(50f);
				StateFn = _STATE_SwoopAttack;
				break;
			case BIRD_STATE.RECOVERY:
				_anim.SetInteger(GL.anim, 2);
				_anim.speed = 2f;
				StateFn = _STATE_Recovery;
				break;
			case BIRD_STATE.HURT:
				_anim.SetInteger(GL.anim, 6);
				// Picks facing from the knockback: unflipped when pushed right, flipped otherwise.
				_transform.localScale = (_velocity.x > 0f) ? Vector3.one : GL.flipped_x;
				StateFn = _STATE_Hurt;
				break;
			case BIRD_STATE.RETREAT:
				_anim.SetInteger(GL.anim, 4);
				// Pushes the follow targets far away, for example 6,4 becomes 600,400. The bird
				// then flies off until _STATE_Retreat finds it more than 100 units from the player
				// and recycles it.
				_follow_gale_offset_x *= 100f;
				_follow_gale_offset_y *= 100f;
				PT2.juicer.J_BCFlashAdvanced(_sprite, false, GL.C_HexToColor("c7c96f"), Color.white, 1f, 8, LeanTweenType.linear);
				_my_looping_audio.SetUp(false, 0, "crow_flap", false, 1f, 0.95f, 1.2f, 40f, true);
				StateFn = _STATE_Retreat;
				break;
			default:
				throw new Exception("Unrecognized!");
		}
	}

	/// <summary>
	/// Every fifth tick it checks a 10 by 10 sight box. On a sighting it follows, and one second
	/// later it alerts allies with event 911, which InformEvent turns into follow for idle birds.
	/// Otherwise, each time the timer passes 2 it restarts at a value in (-1,0], so idle actions
	/// come 2 to 3 seconds apart. Each has a 40% chance of one of three caws, and a pecking bird
	/// has a 30% chance of the peck animation.
	/// </summary>
	private void _STATE_SittingIdle()
	{
		_misc_counter++;
		if ((_misc_counter % 5 == 0) && _SpotPlayer(10f, 10f)) {
			LeanTween.SafeDelayedCall(1f, _AlertOthers);
			_GoToState(BIRD_STATE.FOLLOW_PLAYER);
			PT2.sound_g.PlayUncommonSfx("crow_idle1", _transform.position, 1f, 0.55f, 0.8f);
		} else {
			if (_wait_time > 2f) {
				_wait_time = -UnityEngine.Random.value;
				float spawn = UnityEngine.Random.value;
				if (spawn < 0.4f) {
					string sfx;
					if (spawn < 0.13f) {
						sfx = "crow_idle3";
					} else if (spawn < 0.26f) {
						sfx = "crow_idle2";
					} else {
						sfx = "crow_idle1";
					}
					PT2.sound_g.PlayUncommonSfx(sfx, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0.35f * UnityEngine.Random.value);
				}
				if (_can_peck && UnityEngine.Random.value < 0.3) {
					_anim.SetInteger(GL.anim, 1);
				}
			}
		}
	}

	/// <summary>
	/// Re-steers every tenth tick: speed up to 8 before the 4 second mark, then up to 10. Past 3.75
	/// s it enters a wind-up once, with double animation speed. Past 5 s it swoops.
	/// </summary>
	private void _STATE_FollowPlayer()
	{
		_misc_counter++;
		if (_misc_counter > 9) {
			_UpdateSpeedAndDirection((_wait_time < 4f) ? 8f : 10f, true);
			_misc_counter = 0;
		}
		_transform.Translate(Time.deltaTime * _velocity);
		if (_wait_time > 3.75f) {
			if (_multi_var == 0) {
				_multi_var = 1;
				_anim.SetInteger(GL.anim, 2);
				_anim.speed = 2f;
			}
			if (_wait_time > 5f) {
				_GoToState(BIRD_STATE.SWOOP_ATTACK);
			}
		}
	}

	private void _STATE_Retreat()
	{
		// Flap towards position above gale.
		_misc_counter++;
		if (_misc_counter > 9) {
			_misc_counter = 0;
			_multi_var++;
			// Speed cap grows with time in retreat: 3.5 at the start, reaching the cap of 10 after
			// 6.5 seconds.
			float max_spd = 3.5f + _wait_time;
			if (max_spd > 10.0f) {
				max_spd = 10.0f;
			}
			_UpdateSpeedAndDirection(max_spd, false);
		}
		// Update
		_transform.Translate(Time.deltaTime * _velocity);
		// Checks distance every sixth steering update, about every 60 ticks. It releases the
		// looping audio before recycling so the pooled audio object is returned.
		if (_multi_var > 5) {
			_multi_var = 0;
			// Recycle if more than 100 units away from player
			if (Vector2.Distance((Vector2)_transform.position,
					PT2.gale_script.GetTransform().position) > 100f) {
				_my_looping_audio.Stop();
				_my_looping_audio.Release();
				_my_looping_audio = null;
				gameObject.Recycle();
			}
		}
	}

	/// <summary>
	/// Moves in world space because the transform is rotated to the swoop angle. _multi_var gates
	/// the two turn steps so each runs once. At 0.6 s the rotation tweens over 0.2 s toward the
	/// mirrored heading; at 0.7 s the velocity itself turns its vertical part non-negative and
	/// clouds puff. Past 1.075 s a three-way cloud burst ends the swoop.
	/// </summary>
	private void _STATE_SwoopAttack()
	{
		// Move downwards or horizontally, deal damages.
		_transform.Translate(Time.deltaTime * _velocity, Space.World);
		if (_wait_time > 0.6f && _multi_var == 0) {
			_multi_var = 1;
			Vector2 rotated_velocity = new Vector2(_velocity.x, Mathf.Abs(_velocity.y));
			// Rotate so it's heading downwards.
			if (_velocity.x > 0f) {
				LeanTween.rotateZ(gameObject, GL.M_Vector2ToAngle(rotated_velocity), 0.2f);
			} else {
				LeanTween.rotateZ(gameObject, GL.M_Vector2ToAngle(rotated_velocity) + 180f, 0.2f);
			}
		} else if (_wait_time > 0.7f && _multi_var == 1) {
			_multi_var = 2;
			// Set to head downwards.
			_velocity.y = Mathf.Abs(_velocity.y);
			// Emit clouds.
			if (_velocity.x > 0f) {
				_EmitClouds(DIRECTION.LEFT);
			} else {
				_EmitClouds(DIRECTION.RIGHT);
			}
		}
		if (_wait_time > 1.075f) {
			_EmitClouds(DIRECTION.NONE, true);
			_GoToState(BIRD_STATE.RECOVERY);
		}
	}

	private void _STATE_Recovery()
	{
		// Drift upwards, then retreat if carrying something, otherwise resume following.
		_velocity = Vector3.Lerp(_velocity, Vector3.up, 0.075f);
		_transform.Translate(Time.deltaTime * _velocity, Space.World);
		if (_wait_time > 1f) {
			_anim.speed = 1f;
		}
		if (StateFn == _STATE_Recovery && _wait_time > 2f) {
			if (_stolen_good != STOLEN_GOOD.NOTHING) {
				_GoToState(BIRD_STATE.RETREAT);
			} else {
				_GoToState(BIRD_STATE.FOLLOW_PLAYER);
			}
		}
	}

	/// <summary>
	/// Pulls the knockback down at 20 units per second squared for half a second. It then retreats
	/// if hp is below 7, meaning 6 or more damage taken from the starting 12, and otherwise
	/// recovers.
	/// </summary>
	private void _STATE_Hurt()
	{
		// Get knocked back under gravity, then retreat if weakened, otherwise recover.
		_velocity.y -= Time.deltaTime * 20f;
		_transform.Translate(Time.deltaTime * _velocity, Space.World);
		if (_wait_time > 0.5f) {
			if (_hp < 7) {
				_GoToState(BIRD_STATE.RETREAT);
			} else {
				_GoToState(BIRD_STATE.RECOVERY);
			}
		}
	}

	private void FixedUpdate()
	{
		// Time.deltaTime inside FixedUpdate gives the fixed step. It is added before the state
		// runs, so a state entered during this tick sees its first increment on the next tick.
		_wait_time += Time.deltaTime;
		if (StateFn != null) {
			StateFn();
		}
		return;
	}

	private void _AlertOthers()
	{
		// Event 911 reaches allies in a 14 by 12 area around the bird; InformEvent treats 910 to
		// 912 as a signal to follow.
		GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(14f, 12f));
		return;
	}

	private enum STOLEN_GOOD { NOTHING, P1_5_RAI, P1_3_RAI, P1_1_RAI, PLAYER_IS_POOR }

	/// <summary>
	/// NOTHING and PLAYER_IS_POOR only hide the item sprite. Each coin amount picks a tile and a
	/// base offset under the bird, which _SetStolenItemOffset later reuses for bobbing.
	/// </summary>
	private void _EquipThing(STOLEN_GOOD stolen_good)
	{
		_stolen_good = stolen_good;
		if (stolen_good == STOLEN_GOOD.NOTHING || stolen_good == STOLEN_GOOD.PLAYER_IS_POOR) {
			_stolen_item_sprite.enabled = false;
			return;
		} else {
			if (stolen_good == STOLEN_GOOD.P1_5_RAI) {
				_stolen_item_sprite.sprite = PT2.sprite_lib.p1_tiles[154];
				_stolen_good_offset_x = 0.1875f;
				_stolen_good_offset_y = -0.525f;
			} else if (stolen_good == STOLEN_GOOD.P1_3_RAI) {
				_stolen_item_sprite.sprite = PT2.sprite_lib.p1_tiles[153];
				_stolen_good_offset_x = 0.1875f;
				_stolen_good_offset_y = -0.5625f;
			} else if (stolen_good == STOLEN_GOOD.P1_1_RAI) {
				_stolen_item_sprite.sprite = PT2.sprite_lib.p1_tiles[152];
				_stolen_good_offset_x = 0.1875f;
				_stolen_good_offset_y = -0.5f;
			}
		}
		_stolen_item_sprite.enabled = true;
		_stolen_item_sprite.transform.localPosition = new Vector3(_stolen_good_offset_x, _stolen_good_offset_y, 0f);
	}

	/// <summary>
	/// Turns the carried item into coin pickups at the item sprite's position (5, 3 or 1), then
	/// hides the sprite. Nothing drops when the bird carries nothing or the player had no coins.
	/// </summary>
	private void _DropThing()
	{
		if (_stolen_good == STOLEN_GOOD.NOTHING || _stolen_good == STOLEN_GOOD.PLAYER_IS_POOR) {
			return;
		}
		int item_count;
		if (_stolen_good == STOLEN_GOOD.P1_5_RAI) {
			item_count = 5;
		} else if (_stolen_good == STOLEN_GOOD.P1_3_RAI) {
			item_count = 3;
		} else {
			item_count = 1;
		}

		// Drop money
		PT2.item_gen.SpawnPickups(PickupLogic.PICKUP_CLASS.P1_RAI, item_count, _stolen_item_sprite.transform.position);

		// Unequip / Show false.
		if (_stolen_good == STOLEN_GOOD.PLAYER_IS_POOR) {
			_EquipThing(STOLEN_GOOD.PLAYER_IS_POOR);
		} else {
			_EquipThing(STOLEN_GOOD.NOTHING);
		}
		return;
	}

	/// <summary>
	/// Bobs the item relative to the base offset set by _EquipThing; called from animation events
	/// 10 to 14.
	/// </summary>
	private void _SetStolenItemOffset(float y_offset)
	{
		_stolen_item_sprite.transform.localPosition =
		new Vector3(_stolen_good_offset_x, _stolen_good_offset_y + y_offset, 0f);
		return;
	}

	/// <summary>
	/// Emits four puffs drifting one way. With multi_direction it instead emits three puffs pushed
	/// right, left and up, used for the burst at the end of the swoop.
	/// </summary>
	private void _EmitClouds(DIRECTION dir, bool multi_direction = false)
	{
		if (multi_direction) {
			PT2.p_g.GenerateCustomParticles(
			ParticleGenerator.C_PART.P1_CLOUD,
			new Vector3(_transform.position.x + 0.5f, _transform.position.y - 0.5f, 0f),
			-1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color);

			PT2.p_g.GenerateCustomParticles(
			ParticleGenerator.C_PART.P1_CLOUD,
			new Vector3(_transform.position.x - 0.5f, _transform.position.y - 0.5f, 0f),
			-1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color);

			PT2.p_g.GenerateCustomParticles(
			ParticleGenerator.C_PART.P1_CLOUD,
			new Vector3(_transform.position.x, _transform.position.y + 0.5f, 0f),
			-1, 0.7f * Vector2.one, DIRECTION.UP, GL.white_color);
		} else {
			PT2.p_g.GenerateCustomParticles(
			ParticleGenerator.C_PART.P1_CLOUD,
			new Vector3(_transform.position.x + 0.5f, _transform.position.y - 0.5f, 0f),
			-1, 0.7f * Vector2.one, dir, GL.white_color);
			PT2.p_g.GenerateCustomParticles(
			ParticleGenerator.C_PART.P1_CLOUD,
			new Vector3(_transform.position.x - 0.5f, _transform.position.y - 0.5f, 0f),
			-1, 0.7f * Vector2.one, dir, GL.white_color);
			PT2.p_g.GenerateCustomParticles(
			ParticleGenerator.C_PART.P1_CLOUD,
			new Vector3(_transform.position.x, _transform.position.y + 0.5f, 0f),
			-1, 0.7f * Vector2.one, dir, GL.white_color);
			PT2.p_g.GenerateCustomParticles(
			ParticleGenerator.C_PART.P1_CLOUD,
			new Vector3(_transform.position.x, _transform.position.y, 0f),
			-2, 1.3f * Vector2.one, dir, GL.white_color);
		}
	}

	/// <summary>
	/// Targets two points beside the player, left and right, raised by the vertical offset, and
	/// heads for the nearer one. Velocity is the full offset to the target, clamped to max_spd, so
	/// the bird slows as it arrives. Example: bird at (0,0), player at (10,0), offsets 6,4 give
	/// spots (4,4) and (16,4). The nearer is (4,4), at distance 5.66, under a cap of 8, so velocity
	/// is (4,4). Facing follows the player or the motion.
	/// </summary>
	private void _UpdateSpeedAndDirection(float max_spd = 8f, bool face_the_player = true)
	{
		var spot_x = PT2.gale_script.GetTransform().position;
		Vector2 spot1 = new Vector2(spot_x.x - _follow_gale_offset_x, spot_x.y + _follow_gale_offset_y);
		Vector2 spot2 = new Vector2(spot_x.x + _follow_gale_offset_x, spot_x.y + _follow_gale_offset_y);
		if (Vector2.Distance((Vector2)_transform.position, spot1) <
				Vector2.Distance((Vector2)_transform.position, spot2)) {
			_velocity.x = spot1.x - _transform.position.x;
			_velocity.y = spot1.y - _transform.position.y;
		} else {
			_velocity.x = spot2.x - _transform.position.x;
			_velocity.y = spot2.y - _transform.position.y;
		}
		if (_velocity.magnitude > max_spd) {
			_velocity *= max_spd / _velocity.magnitude;
		}
		if (face_the_player) {
			_transform.localScale = (spot_x.x > _transform.position.x) ? GL.flipped_x : Vector3.one;
		} else {
			_transform.localScale = (_velocity.x > 0f) ? GL.flipped_x : Vector3.one;
		}
	}

	private bool _SpotPlayer(float view_distance_x = 10f, float view_distance_y = 10f)
	{
		// Negative x scale counts as facing right; the sight box is cast that way against the
		// player mask.
		var is_right = _transform.localScale.x < 0f;
		Collider2D player_collider = GL.E_SightBox(_transform.position, new Vector2(view_distance_x,
				view_distance_y), (DIRECTION)(is_right ? 1 : 0), GL.mask_PLAYER);
		if (player_collider) {
			return true;
		}
		return false;
	}

	// Message Receivers!
	public void InformStringEvent(string message)
	{
		// Received string messages from coupled Hurtbox.
		if (message == "about_to_be_devoured") {
			_GoToState(BIRD_STATE.HURT);
		} else if (message == "devoured") {
			this.gameObject.Recycle();
		}
		return;
	}

	/// <summary>
	/// Ids come from animation events via SpriteEventScript and from ally alerts. Case 1 acts once
	/// per follow, during the wind-up after 4.25 s, moving _multi_var from 1 to 2. Cases 2 and 12
	/// start the flap loop, 3 returns to the idle animation half the time, and 4 always does.
	/// </summary>
	public void InformEvent(int event_id)
	{
		switch (event_id) {
			case 1:
				if (StateFn == _STATE_FollowPlayer && _multi_var == 1 && _wait_time > 4.25f) {
					_multi_var = 2;
					PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2);
					_anim.SetInteger(GL.anim, 7);
				}
				break;
			case 2:
				_my_looping_audio.Play();
				break;
			case 3:
				if (UnityEngine.Random.value < 0.5f) {
					_anim.SetInteger(GL.anim, 0);
				}
				break;
			case 4:
				_anim.SetInteger(GL.anim, 0);
				break;
			case 10:
				_SetStolenItemOffset(0f);
				break;
			case 11:
				_SetStolenItemOffset(0.125f);
				break;
			case 12:
				_SetStolenItemOffset(0.1875f);
				_my_looping_audio.Play();
				break;
			case 13:
				_SetStolenItemOffset(-0.125f);
				break;
			case 14:
				_SetStolenItemOffset(-0.1875f);
				break;
			case 910:
			case 911:
			case 912:
				// Transit to Follow
				if (StateFn == _STATE_SittingIdle) {
					_GoToState(BIRD_STATE.FOLLOW_PLAYER);
				}
				break;
		}
		return;
	}

	// Result Feedback
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		// Animate
		PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.25f, 0.1f, 2, 2);
		// Display number
		PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred,
				DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
		// F/X
		if (attack_result.final_damage_transferred > 5) {
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 3,
					Vector2.one, color: "4dd260");
		}

		// Drop Object
		_DropThing();

		// Is it dead?
		_hp -= attack_result.final_damage_transferred;

		// Alert
		GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(14f, 12f));

		if (_swoop_audio_index != -1) {
			PT2.sound_g.StopSfx(_swoop_audio_index);
			_swoop_audio_index = -1;
		}

		// HP
		if (_hp <= 0) {
			// Is it already recycled?
			if (this.gameObject.IsARecycled()) {
				return false; // Return whether this hurtbox is destroyed.
			}
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 2,
					Vector2.one, color: "4dd260");

			// Set saved data object code and flag.
			PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);

			// Sounds
			PT2.sound_g.PlayUncommonSfx("crow_death", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));

			// Generate carcass
			PT2.item_gen.CreateCarcass(-20, _transform.position, 1.5f * attack_result.knock_back,
					defeated_GIS: (_defeated_GIS == null) ? "P1_STEALER" : null);

			// Cleanup
			_my_looping_audio.Stop();
			_my_looping_audio.Release();
			_my_looping_audio = null;
			this.gameObject.Recycle();
			return true; // Return whether this hurtbox is destroyed.
		} else {
			// Sounds
			PT2.sound_g.PlayUncommonSfx("crow_hurt", _transform.position, 1f, 0.4f, (_hp < 7) ? 1.1f : 0.95f);

			// The knockback becomes the HURT state's starting velocity.
			_velocity = attack_result.knock_back;
			_GoToState(BIRD_STATE.HURT);
		}
		return false; // Return whether this hurtbox is destroyed.
	}

	/// <summary>
	/// Counts only hits from the bird's hitbox on the player's own hurtbox, and none while the
	/// player is combo-devoured. It checks for 5, then 3, then 1 coin and takes the largest
	/// affordable amount. A player with none is marked PLAYER_IS_POOR, with no sound.
	/// </summary>
	public void InformAttackResult(Hurtbox.AttackResult attack_result)
	{
		if (attack_result.collided_layer_mask != GL.mask_HURTBOX) {
			return;
		}
		if (attack_result.damaged_party != PT2.gale_script.GetGaleObject(
				GALE_OBJ_REQ.HURTBOX_GAME_OBJ).GetComponent<Hurtbox>()) {
			return;
		}
		if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COMBO_DEVOURED)) {
			return;
		}
		bool affordable_5 = PT2.save_file.QL_EvaluateExpression("MONEY_HAVE,P1_RAI,5");
		bool affordable_3 = false;
		bool affordable_1 = false;
		if (!affordable_5) {
			affordable_3 = PT2.save_file.QL_EvaluateExpression("MONEY_HAVE,P1_RAI,3");
		}
		if (!affordable_3) {
			affordable_1 = PT2.save_file.QL_EvaluateExpression("MONEY_HAVE,P1_RAI,1");
		}
		// Take money
		if (affordable_5) {
			_EquipThing(STOLEN_GOOD.P1_5_RAI);
			PT2.GIS_ProcessInstructions("money_adjust,P1_RAI,-5|money_show,P1_RAI", _transform.position);
		} else if (affordable_3) {
			_EquipThing(STOLEN_GOOD.P1_3_RAI);
			PT2.GIS_ProcessInstructions("money_adjust,P1_RAI,-3|money_show,P1_RAI", _transform.position);
		} else if (affordable_1) {
			_EquipThing(STOLEN_GOOD.P1_1_RAI);
			PT2.GIS_ProcessInstructions("money_adjust,P1_RAI,-1|money_show,P1_RAI", _transform.position);
		} else {
			_EquipThing(STOLEN_GOOD.PLAYER_IS_POOR);
			return;
		}
		// SFX
		PT2.sound_g.PlayGlobalCommonSfx(138, 2f, 1f, 2);
		PT2.sound_g.PlayCommonSfx(157, _transform.position, 1f, 0f, 1f, 0.5f);
		return;
	}
}
