/*
 * Runs a pooled one-way platform that one of its public initializers turns into a falling branch,
 * crumbling bridge, dug rock or javelin. Each initializer picks a sprite, sizes the edge collider
 * through _SetOwpSize and assigns StateFn, which FixedUpdate calls once per physics step.
 * _misc_count, _vectorA and _vectorB are scratch state whose meaning depends on the current state:
 * frame counters, ray or particle span endpoints, tween start and end, or the attached object's
 * last position. A platform ends by being recycled, or, for the javelin, by having its sprite and
 * collider disabled.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class MakeShiftOWPLogic : MonoBehaviour, IOwnHurtbox, IMessageInterface
{
	private enum PLATFORM_TYPE
	{
		P1_FALLING_BRANCH,
		P1_CRUMBLING_BRIDGE,
		P1_DUG_ROCK,
		P1_JAVELIN
	}

	private PLATFORM_TYPE _platform_type;

	private SpriteRenderer _sprite;

	private Transform _transform;

	private EdgeCollider2D _edge_collider;

	private Hurtbox _hurtbox;

	/// <summary>
	/// Behaviour run each physics step; null means idle. OutsideBreak compares it with a method
	/// group, so the current state is identified by which method is assigned.
	/// </summary>
	private Action StateFn;

	private int _misc_count;

	private bool _super_charged;

	private Transform _attached_obj_transform;

	private Vector3 _vectorA;

	private Vector3 _vectorB;

	private string _object_code;

	private void Awake()
	{
		_transform = base.transform;
		_sprite = _transform.GetComponentInChildren<SpriteRenderer>();
		_edge_collider = GetComponent<EdgeCollider2D>();
		_hurtbox = GetComponentInChildren<Hurtbox>();
	}

	/// <summary>
	/// Builds a horizontal segment centred on the collider origin, so width 2.5 spans -1.25 to 1.25
	/// before edge_offset is added. It also cancels LeanTween tweens on this game object before the
	/// platform is reconfigured.
	/// </summary>
	private void _SetOwpSize(float width, Vector2 edge_offset)
	{
		base.gameObject.layer = GL.num_layer_ONEWAYPLATFORM;
		_edge_collider.enabled = true;
		Vector2[] points = new Vector2[2]
		{
			new Vector2((0f - width) / 2f, 0f),
			new Vector2(width / 2f, 0f)
		};
		_edge_collider.points = points;
		_edge_collider.offset = edge_offset;
		LeanTween.cancel(base.gameObject);
	}

	public void SetFallingPlatform(int profile, DIRECTION dir, string object_code)
	{
		_object_code = object_code;
		_sprite.transform.eulerAngles = Vector3.zero;
		_sprite.color = Color.white;
		_hurtbox.Activate(allow_hurting: false);
		float offset_x = 0f;
		float offset_y = 0f;
		// A profile other than 0 to 2 leaves the type, sprite and collider from the previous
		// setup, with zero offsets.
		switch (profile)
		{
		case 0:
			_platform_type = PLATFORM_TYPE.P1_FALLING_BRANCH;
			_sprite.sprite = PT2.sprite_lib.puzzle_sprites[8];
			_SetOwpSize(2.5f, new Vector2(1.25f, 0f));
			offset_x = -1.25f;
			offset_y = 0.5f;
			break;
		case 1:
			_platform_type = PLATFORM_TYPE.P1_FALLING_BRANCH;
			_sprite.sprite = PT2.sprite_lib.puzzle_sprites[9];
			_SetOwpSize(2f, new Vector2(1f, 0f));
			offset_x = -1f;
			offset_y = 0.5f;
			break;
		case 2:
			_platform_type = PLATFORM_TYPE.P1_CRUMBLING_BRIDGE;
			_sprite.sprite = PT2.sprite_lib.puzzle_sprites[35];
			_SetOwpSize(3.125f, Vector2.zero);
			offset_x = 0f;
			offset_y = 0.5f;
			break;
		}
		// Stagger: a start of r reaches the scan threshold after 10 - r steps, from 1 to 10, so
		// platforms spawned together do not all scan on the same step.
		_misc_count = Random.Range(0, 10);
		GL.ResolveSpriteRenderOrder(_sprite, "game_objects,49");
		switch (dir)
		{
		// Facing right mirrors the whole object, so the x shift is negated to keep the platform on
		// the same side of its spawn point.
		case DIRECTION.RIGHT:
			_transform.localScale = GL.flipped_x;
			offset_x = 0f - offset_x;
			break;
		default:
			_transform.localScale = Vector3.one;
			break;
		}
		_transform.position += new Vector3(offset_x, offset_y);
		// Stored before the offset is undone: subtracting offset_x and adding offset_y leaves the
		// ray span over the edge collider's points (e.g. profile 0 facing left: width 2.5 gives
		// points at -1.25 and 1.25 plus offset 1.25). These endpoints drive the player scan.
		_vectorA = new Vector3(_transform.position.x + _edge_collider.points[0].x - offset_x, _transform.position.y + _edge_collider.points[0].y + offset_y);
		_vectorB = new Vector3(_transform.position.x + _edge_collider.points[1].x - offset_x, _transform.position.y + _edge_collider.points[1].y + offset_y);
		StateFn = _STATE_FallingPlatformScanning;
	}

	/// <summary>
	/// Scans only every 10th step. It casts rays 0.2 units upward along the span and breaks only
	/// when the player is above the pivot and reports standing on a one-way platform.
	/// </summary>
	private void _STATE_FallingPlatformScanning()
	{
		_misc_count++;
		if (_misc_count < 10)
		{
			return;
		}
		_misc_count = 0;
		RaycastHit2D player_hit = GL.C_CastMultiRays(_vectorA, _vectorB, new Vector2(0f, 0.2f), GL.mask_PLAYER);
		if ((bool)player_hit && PT2.gale_script.GetTransform().position.y > _transform.position.y && PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.STANDING_ON_OWP))
		{
			_StartTheBreaking();
		}
	}

	/// <summary>
	/// The shake receives _FallingPlatformBreak and start_break_time, which is how the real break
	/// follows the crack. Clearing StateFn stops scanning, so the break cannot start twice. A
	/// bridge then switches to emitting particles over a span of 3 units around its pivot.
	/// </summary>
	private void _StartTheBreaking(float start_break_time = 0.3f)
	{
		PT2.sound_g.PlayUncommonSfx("p1_branch_crack", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
		PT2.save_file.OC_Write(_object_code);
		PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 1f, 0.03125f, 0, slow_shake: false, LeanTweenType.linear, _FallingPlatformBreak, start_break_time);
		StateFn = null;
		if (_platform_type == PLATFORM_TYPE.P1_CRUMBLING_BRIDGE)
		{
			_vectorA = new Vector3(_transform.position.x - 1.5f, _transform.position.y);
			_vectorB = new Vector3(_transform.position.x + 1.5f, _transform.position.y);
			StateFn = _STATE_EmitBreakParticles;
		}
	}

	private void _STATE_EmitBreakParticles()
	{
		// One particle every 14 steps, at a random point between the span endpoints.
		_misc_count++;
		if (_misc_count >= 14)
		{
			_misc_count = 0;
			Vector3 position = Vector3.Lerp(_vectorA, _vectorB, Random.value);
			PT2.p_g.NEWTYPE_BitsConicalBlast(0, 0f, 0f, 1, position, GL.white_color, 0f, 0f, true);
		}
	}

	public void OutsideBreak(float start_break_time)
	{
		// Only a platform that is still scanning can be broken from outside, so repeated calls, or
		// calls on a rock or javelin, do nothing.
		if (StateFn == _STATE_FallingPlatformScanning)
		{
			_StartTheBreaking(start_break_time);
		}
	}

	private void _FallingPlatformBreak()
	{
		// The collider goes first, so the player drops through while the effects play.
		_edge_collider.enabled = false;
		if (_platform_type == PLATFORM_TYPE.P1_FALLING_BRANCH)
		{
			PT2.sound_g.PlayUncommonSfx("p1_duri_crack", _transform.position, 1f, 0.2f, GL.M_RandomPitch(1f, 0.05f));
			// The tween end points run from the current position to 4 units straight below.
			// _Tween_FallingBranch lerps between them over 0.75 s with ease-in.
			_vectorA = _transform.position;
			_vectorB = new Vector3(_transform.position.x, _transform.position.y - 4f);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.zero, DIRECTION.UP, "a57033");
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one);
			LeanTween.SafeValue(_Tween_FallingBranch, 0f, 1f, 0.75f).setEase(LeanTweenType.easeInQuad);
		}
		else if (_platform_type == PLATFORM_TYPE.P1_CRUMBLING_BRIDGE)
		{
			PT2.sound_g.PlayUncommonSfx("p1_bridge_break", _transform.position, 1f, 0.2f, GL.M_RandomPitch(1f, 0.05f));
			// The bridge stays in place but becomes invisible. Five puffs land at t = 0, 0.25,
			// 0.5, 0.75 and 1 along the span set in _StartTheBreaking. Clearing StateFn ends the
			// particle trickle.
			_sprite.color = Color.clear;
			for (int i = 0; i < 5; i++)
			{
				Vector3 puff_pos = Vector3.Lerp(_vectorA, _vectorB, (float)i / 4f);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, puff_pos, -2, Vector2.one, DIRECTION.NONE);
				PT2.p_g.NEWTYPE_BitsConicalBlast(0, 45f + 90f * Random.value, 0f, 1, puff_pos, GL.white_color, 12f + 2f * Random.value, 0f, false);
				StateFn = null;
			}
		}
	}

	private void _Tween_FallingBranch(float time_in_tween)
	{
		// At t = 1 the sprite has rotated -65 degrees, is fully transparent and sits 4 units
		// lower. Recycling depends on the tween delivering exactly 1.
		_sprite.transform.eulerAngles = new Vector3(0f, 0f, time_in_tween * -65f);
		_sprite.color = new Color(1f, 1f, 1f, 1f - time_in_tween);
		_transform.position = Vector3.Lerp(_vectorA, _vectorB, time_in_tween);
		if (time_in_tween == 1f)
		{
			base.gameObject.Recycle();
		}
	}

	public void SetDugRock(float rotate_value)
	{
		// Snaps the rock so that ground lies 0.4 units below the pivot. A hit at distance 1.5
		// gives a lift of -1.1, which moves the rock down.
		RaycastHit2D ground_hit = Physics2D.Raycast(_transform.position, -Vector2.up, 2f, GL.mask_GROUND);
		if ((bool)ground_hit)
		{
			float lift = 0.4f - ground_hit.distance;
			_transform.position = new Vector3(_transform.position.x, _transform.position.y + lift);
			_misc_count = 0;
		}
		else
		{
			// With no ground within 2 units, the counter starts past 150, so the first state step
			// recycles the rock. The shake at 100 is skipped.
			_misc_count = 200;
		}
		_platform_type = PLATFORM_TYPE.P1_DUG_ROCK;
		_sprite.sprite = PT2.sprite_lib.projectile_sprites[2];
		_sprite.transform.eulerAngles = new Vector3(0f, 0f, rotate_value);
		_hurtbox.SetColliderSize(Vector2.one, Vector2.zero);
		_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
		_SetOwpSize(1f, new Vector2(0f, 0.4f));
		GL.ResolveSpriteRenderOrder(_sprite, "game_objects,52");
		StateFn = _STATE_P1DugRock;
	}

	private void _STATE_P1DugRock()
	{
		_misc_count++;
		// Counting physics steps from 0, the rock shakes at step 100 and breaks apart at step 150.
		if (_misc_count == 100)
		{
			PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 1f, 0.03125f, 0, slow_shake: true, LeanTweenType.linear);
		}
		if (_misc_count >= 150)
		{
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, "c2c2c2");
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one);
			base.gameObject.Recycle();
		}
	}

	public void InitializeJavelinOWP()
	{
		_platform_type = PLATFORM_TYPE.P1_JAVELIN;
		_hurtbox.Activate(allow_hurting: false);
		_sprite.sprite = PT2.sprite_lib.projectile_sprites[3];
		_sprite.transform.eulerAngles = Vector3.zero;
		_SetOwpSize(2f, new Vector2(0f, 0.0625f));
		GL.ResolveSpriteRenderOrder(_sprite, "game_objects,52");
	}

	/// <summary>
	/// The javelin stays only when the ray hit a ground-layer collider. It moves by the hit
	/// distance in the direction of travel: forward when velocity.x is positive, back otherwise.
	/// The attached object's position is stored in _vectorA so later movement can be detected.
	/// </summary>
	public void SetJavelinOWP(Vector3 velocity, RaycastHit2D ray_hit, bool super_charged)
	{
		_super_charged = super_charged;
		_sprite.enabled = true;
		_edge_collider.enabled = true;
		if (_super_charged)
		{
			_sprite.color = Color.cyan;
			PT2.sound_g.PlayCommonSfx(105, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
		}
		else
		{
			_sprite.color = Color.white;
		}
		if ((bool)ray_hit && ray_hit.collider.gameObject.layer == GL.num_layer_GROUND)
		{
			float neg_distance = 0f - ray_hit.distance;
			_transform.position = new Vector3(_transform.position.x + ((velocity.x > 0f) ? (0f - neg_distance) : neg_distance), _transform.position.y);
			_attached_obj_transform = ray_hit.transform;
			_vectorA = _attached_obj_transform.position;
		}
		else
		{
			DisableJavelinOWP();
			return;
		}
		_transform.localScale = ((velocity.x > 0f) ? Vector3.one : GL.flipped_x);
		_misc_count = 0;
		StateFn = _STATE_P1Javelin;
	}

	public void DetonateJavelinOwp()
	{
		// A hidden javelin ignores detonation. A super-charged one explodes; a normal one vanishes
		// in puffs.
		if (_sprite.enabled)
		{
			if (_super_charged)
			{
				PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_JAVELIN_EXPLOSION, _transform.position, the_player_caused_this: false);
				DisableJavelinOWP();
			}
			else
			{
				DisableJavelinOWP(disappear_with_effects: true);
			}
		}
	}

	public void DisableJavelinOWP(bool disappear_with_effects = false)
	{
		if (disappear_with_effects && _sprite.enabled)
		{
			for (int i = 0; i < 4; i++)
			{
				// Four puffs, at x - 1, x - 0.5, x and x + 0.5 from the pivot.
				Vector3 position = new Vector3(_transform.position.x - 1f + 0.5f * (float)i, _transform.position.y);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, position, -1, Vector2.one, DIRECTION.UP, GL.white_color);
			}
		}
		_sprite.enabled = false;
		_edge_collider.enabled = false;
		_attached_obj_transform = null;
		StateFn = null;
	}

	private void _STATE_P1Javelin()
	{
		// Checks only every 4th step.
		_misc_count++;
		if (_misc_count % 4 != 0)
		{
			return;
		}
		// Any movement of the object it is stuck in removes the javelin.
		if (_attached_obj_transform.position != _vectorA)
		{
			DisableJavelinOWP(disappear_with_effects: true);
		}
		else
		{
			if (!_super_charged)
			{
				return;
			}
			// While super-charged, the colour toggles every 4 steps until step 125, then every 8
			// steps until step 250. After that the charge drops and the javelin returns to white.
			if (_misc_count < 125)
			{
				_sprite.color = ((_sprite.color == Color.white) ? Color.cyan : Color.white);
			}
			else if (_misc_count < 250)
			{
				if (_misc_count % 8 == 0)
				{
					_sprite.color = ((_sprite.color == Color.white) ? Color.cyan : Color.white);
				}
			}
			else
			{
				_super_charged = false;
				_sprite.color = Color.white;
			}
		}
	}

	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		// Only a dug rock reacts to attacks; other types return false.
		if (_platform_type == PLATFORM_TYPE.P1_DUG_ROCK)
		{
			return _DugRockReceiveAtkResult(attack_result);
		}
		return false;
	}

	private bool _DugRockReceiveAtkResult(Hurtbox.AttackResult attack_result)
	{
		// A hit breaks the rock at once with the same effects as its timeout, and true tells the
		// attacker the hit landed.
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, "c2c2c2");
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one);
		base.gameObject.Recycle();
		return true;
	}

	public void InformStringEvent(string message)
	{
		if (message == "break")
		{
			// The "break" message uses the same 0.3 s delay as the default in _StartTheBreaking.
			OutsideBreak(0.3f);
		}
	}

	public void InformEvent(int event_id)
	{
	}

	/// <summary>
	/// Driven from FixedUpdate, so every counter threshold above counts physics steps, not rendered
	/// frames.
	/// </summary>
	private void FixedUpdate()
	{
		if (StateFn != null)
		{
			StateFn();
		}
	}
}
