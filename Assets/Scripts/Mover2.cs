using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Raycast platformer mover used by the player, NPCs and most enemies. Same design as
/// LiftableMover: rays are cast from the box collider's edges along the move, and the move is cut
/// short at whatever they hit. The collision rule decides which layers can stop it.
/// </summary>
[DisallowMultipleComponent]
public class Mover2 : MonoBehaviour {
	public enum MOVER_COLLISION_RULE {
		TEAM_FRIENDLY,
		TEAM_NPC,
		TEAM_ENEMY,
		TEAM_ENEMY_GHOST,
		TEAM_ENEMY_GROUND_ONLY,
		TEAM_ENEMY_GROUND_OWP_ONLY,
		TEAM_ENEMY_GROUND_AND_LIFTABLE,
		TEAM_ENEMY_NO_LIFTABLE,
		TEAM_ENEMY_NO_LIFTABLE_AND_OWP,
	}

	public MOVER_COLLISION_RULE collision_rule;
	public int collision_mask;

	public CollisionInfo collision_info;
	public RaycastOrigins raycast_origins;

	const float skin_width = 0.015f;
	public float max_climb_angle = 80f;
	public float max_descend_angle = 75f;

	public int horizontal_ray_count = 4;
	public int vertical_ray_count = 4;
	float horizontal_ray_spacing;
	float vertical_ray_spacing;

	// While positive, one-way platforms are passed through (set by a ledge drop).
	float _ignore_owp_time = 0f;

	Transform _transform;
	BoxCollider2D _bc;
	// Set on the player, whose held liftable rides on top of it.
	LiftableMover _liftable_mover;

	void Awake() {
		_transform = transform;
		_bc = GetComponent<BoxCollider2D>();
		_liftable_mover = GetComponent<LiftableMover>();
		// A mover with no rule set yet collides like a plain enemy would with the level.
		if (collision_mask == 0) {
			SetCollisionRule(collision_rule);
		}
	}

	void Start() {
		if (_bc != null) {
			CalculateRaySpacing();
			UpdateRaycastOrigins();
		}
	}

	/// <summary>
	/// Ghost enemies pass through other enemies; the plain team rules are also stopped by enemies
	/// tagged as walls. The ground is solid for every rule.
	/// </summary>
	public void SetCollisionRule(MOVER_COLLISION_RULE new_rule) {
		collision_rule = new_rule;
		switch (new_rule) {
			case MOVER_COLLISION_RULE.TEAM_FRIENDLY:
				collision_mask = GL.mask_GROUND | GL.mask_OWP | GL.mask_LIFTABLE | GL.mask_ENEMY;
				break;
			case MOVER_COLLISION_RULE.TEAM_NPC:
				collision_mask = GL.mask_GROUND | GL.mask_OWP | GL.mask_LIFTABLE;
				break;
			case MOVER_COLLISION_RULE.TEAM_ENEMY:
				collision_mask = GL.mask_GROUND | GL.mask_OWP | GL.mask_LIFTABLE | GL.mask_ENEMY;
				break;
			case MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST:
				collision_mask = GL.mask_GROUND | GL.mask_OWP | GL.mask_LIFTABLE;
				break;
			case MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_ONLY:
				collision_mask = GL.mask_GROUND;
				break;
			case MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_OWP_ONLY:
				collision_mask = GL.mask_GROUND | GL.mask_OWP;
				break;
			case MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_AND_LIFTABLE:
				collision_mask = GL.mask_GROUND | GL.mask_LIFTABLE;
				break;
			case MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE:
				collision_mask = GL.mask_GROUND | GL.mask_OWP | GL.mask_ENEMY;
				break;
			case MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE_AND_OWP:
				collision_mask = GL.mask_GROUND | GL.mask_ENEMY;
				break;
		}
	}

	/// <summary>
	/// Adds (or removes) layers on top of the current rule; the next SetCollisionRule replaces
	/// the whole mask again.
	/// </summary>
	public void ModifyCollisionRule(int mask, bool collide_with_mask) {
		if (collide_with_mask) {
			collision_mask |= mask;
		} else {
			collision_mask &= ~mask;
		}
	}

	/// <summary>
	/// Moves by the given displacement, stopped by the collision mask, and returns the
	/// displacement actually made. A disabled box collider turns collision off, so the move is
	/// made as given.
	/// </summary>
	public Vector3 Move(Vector3 velocity) {
		_InitIfNeeded();

		collision_info.Reset();
		collision_info.velocity_old = velocity;
		_ignore_owp_time -= Time.deltaTime;

		if (_bc == null || !_bc.enabled) {
			_transform.position += velocity;
			return velocity;
		}

		CalculateRaySpacing();
		UpdateRaycastOrigins();

		// The mover's own colliders go onto the ignore layer so its rays, which start inside its
		// own box, do not hit itself.
		int old_layer = gameObject.layer;
		gameObject.layer = GL.num_layer_IGNORE;

		// Descending runs first so a downhill slope can reshape velocity before horizontal checks.
		if (velocity.y < 0f) {
			_DescendSlope(ref velocity);
		}
		if (velocity.x != 0f) {
			_HorizontalCollisions(ref velocity);
		}
		if (velocity.y != 0f) {
			_VerticalCollisions(ref velocity);
		} else {
			_GroundProbe(velocity);
		}

		gameObject.layer = old_layer;

		_transform.position += velocity;
		UpdateRaycastOrigins(velocity);
		return velocity;
	}

	/// <summary>
	/// A push from outside (conveyors, lifts). It collides like Move but leaves the mover's own
	/// collision flags as they were, since it is not the mover's own motion.
	/// </summary>
	public void OutsideForceMove(Vector2 displacement) {
		_InitIfNeeded();
		CollisionInfo saved_info = collision_info;
		Vector3 velocity = displacement;

		if (_bc != null && _bc.enabled) {
			CalculateRaySpacing();
			UpdateRaycastOrigins();

			int old_layer = gameObject.layer;
			gameObject.layer = GL.num_layer_IGNORE;

			collision_info.Reset();
			collision_info.velocity_old = velocity;
			if (velocity.x != 0f) {
				_HorizontalCollisions(ref velocity);
			}
			if (velocity.y != 0f) {
				_VerticalCollisions(ref velocity);
			}
			gameObject.layer = old_layer;
		}

		_transform.position += velocity;
		collision_info = saved_info;
		UpdateRaycastOrigins(velocity);
	}

	void _VerticalCollisions(ref Vector3 velocity) {
		float direction_y = Mathf.Sign(velocity.y);
		float ray_length = Mathf.Abs(velocity.y) + skin_width;

		for (int i = 0; i < vertical_ray_count; i += 1) {
			Vector2 ray_origin = (direction_y == -1f) ? raycast_origins.bottom_left : raycast_origins.top_left;
			ray_origin += (Vector2.right * (vertical_ray_spacing * i + velocity.x));
			RaycastHit2D hit = Physics2D.Raycast(ray_origin, Vector2.up * direction_y, ray_length, collision_mask);

			if (!hit || _PassesThrough(hit)) {
				continue;
			}

			// One-way platforms only hold from above: never when rising, never while a ledge drop
			// runs, and not when the ray starts inside them.
			if (hit.collider.gameObject.layer == GL.num_layer_ONEWAYPLATFORM) {
				if (direction_y == 1f || _ignore_owp_time > 0f || hit.distance <= 0f) {
					continue;
				}
			}

			// Shortening ray_length to the hit means later rays only count closer hits.
			velocity.y = (hit.distance - skin_width) * direction_y;
			ray_length = hit.distance;

			if (collision_info.climbing_slope) {
				velocity.x = velocity.y / Mathf.Tan(collision_info.slope_angle * Mathf.Deg2Rad) * Mathf.Sign(velocity.x);
			}

			collision_info.below = direction_y == -1f;
			collision_info.above = direction_y == 1f;
			if (direction_y == -1f) {
				collision_info.standing_on_liftable = hit.collider.gameObject.layer == GL.num_layer_LIFTABLE;
			}
		}

		// A sideways ray at the new height checks whether the slope changes mid-step.
		if (collision_info.climbing_slope) {
			float direction_x = Mathf.Sign(velocity.x);
			ray_length = Mathf.Abs(velocity.x) + skin_width;
			Vector2 ray_origin = (direction_x == -1f ? raycast_origins.bottom_left : raycast_origins.bottom_right) + Vector2.up * velocity.y;
			RaycastHit2D hit = Physics2D.Raycast(ray_origin, Vector2.right * direction_x, ray_length, collision_mask);

			if (hit && !_PassesThrough(hit)) {
				float slope_angle = Vector2.Angle(hit.normal, Vector2.up);
				if (slope_angle != collision_info.slope_angle) {
					velocity.x = (hit.distance - skin_width) * direction_x;
					collision_info.slope_angle = slope_angle;
				}
			}
		}
	}

	/// <summary>
	/// With no vertical move (callers zero their fall speed while grounded) the ground is still
	/// felt for, one skin below the feet, so below stays set while standing.
	/// </summary>
	void _GroundProbe(Vector3 velocity) {
		for (int i = 0; i < vertical_ray_count; i += 1) {
			Vector2 ray_origin = raycast_origins.bottom_left + Vector2.right * (vertical_ray_spacing * i + velocity.x);
			RaycastHit2D hit = Physics2D.Raycast(ray_origin, -Vector2.up, 2f * skin_width, collision_mask);
			if (!hit || _PassesThrough(hit)) {
				continue;
			}
			if (hit.collider.gameObject.layer == GL.num_layer_ONEWAYPLATFORM && (_ignore_owp_time > 0f || hit.distance <= 0f)) {
				continue;
			}
			collision_info.below = true;
			collision_info.standing_on_liftable = hit.collider.gameObject.layer == GL.num_layer_LIFTABLE;
			return;
		}
	}

	void _HorizontalCollisions(ref Vector3 velocity) {
		float direction_x = Mathf.Sign(velocity.x);
		float ray_length = Mathf.Abs(velocity.x) + skin_width;

		for (int i = 0; i < horizontal_ray_count; i += 1) {
			Vector2 ray_origin = (direction_x == -1f) ? raycast_origins.bottom_left : raycast_origins.bottom_right;
			ray_origin += (Vector2.up * (horizontal_ray_spacing * i));
			RaycastHit2D hit = Physics2D.Raycast(ray_origin, Vector2.right * direction_x, ray_length, collision_mask);

			if (!hit || _PassesThrough(hit)) {
				continue;
			}

			if (hit.collider.gameObject.layer == GL.num_layer_ONEWAYPLATFORM) {
				// A one-way platform blocks sideways only as a slope under the lowest ray, when not
				// rising and not dropping through.
				if (i != 0 || velocity.y > 0f || hit.normal.y <= 0f || _ignore_owp_time > 0f || hit.distance <= 0f) {
					continue;
				}
			}

			float slope_angle = Vector2.Angle(hit.normal, Vector2.up);
			if (i == 0 && slope_angle <= max_climb_angle) {
				if (collision_info.descending_slope) {
					collision_info.descending_slope = false;
					velocity = collision_info.velocity_old;
				}

				float distance_to_slope = 0f;
				// On a new slope the gap up to it is removed before climbing and added back after.
				if (slope_angle != collision_info.slope_angle_old) {
					distance_to_slope = hit.distance - skin_width;
					velocity.x -= distance_to_slope * direction_x;
				}
				ClimbSlope(ref velocity, slope_angle);
				velocity.x += distance_to_slope * direction_x;
			}

			// Walls steeper than max_climb_angle, or any hit when not climbing, clamp x to the
			// contact distance.
			if (!collision_info.climbing_slope || slope_angle > max_climb_angle) {
				velocity.x = (hit.distance - skin_width) * direction_x;
				ray_length = hit.distance;

				if (collision_info.climbing_slope) {
					velocity.y = Mathf.Tan(collision_info.slope_angle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x);
				}

				collision_info.left = direction_x == -1f;
				collision_info.right = direction_x == 1f;
			}
		}
	}

	void ClimbSlope(ref Vector3 velocity, float slope_angle) {
		float move_distance = Mathf.Abs(velocity.x);
		float climb_velocity_y = Mathf.Sin(slope_angle * Mathf.Deg2Rad) * move_distance;

		// Rising faster than the slope would lift (such as a jump) is left alone.
		if (velocity.y <= climb_velocity_y) {
			velocity.y = climb_velocity_y;
			velocity.x = Mathf.Cos(slope_angle * Mathf.Deg2Rad) * move_distance * Mathf.Sign(velocity.x);
			collision_info.below = true;
			collision_info.climbing_slope = true;
			collision_info.slope_angle = slope_angle;
		}
	}

	void _DescendSlope(ref Vector3 velocity) {
		if (velocity.x == 0f) {
			return;
		}
		float direction_x = Mathf.Sign(velocity.x);
		Vector2 ray_origin = (direction_x == -1f ? raycast_origins.bottom_right : raycast_origins.bottom_left);
		RaycastHit2D hit = Physics2D.Raycast(ray_origin, -Vector2.up, 5f, collision_mask);

		if (!hit || _PassesThrough(hit)) {
			return;
		}
		if (hit.collider.gameObject.layer == GL.num_layer_ONEWAYPLATFORM && (_ignore_owp_time > 0f || hit.distance <= 0f)) {
			return;
		}

		float slope_angle = Vector2.Angle(hit.normal, Vector2.up);
		if (slope_angle != 0f && slope_angle <= max_descend_angle && Mathf.Sign(hit.normal.x) == direction_x) {
			// Snaps down only when the ground is within the drop this step would cause, so the
			// mover hugs the slope instead of skipping off it.
			if (hit.distance - skin_width <= Mathf.Tan(slope_angle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x)) {
				float move_distance = Mathf.Abs(velocity.x);
				float descend_velocity_y = Mathf.Sin(slope_angle * Mathf.Deg2Rad) * move_distance;
				velocity.x = Mathf.Cos(slope_angle * Mathf.Deg2Rad) * move_distance * direction_x;
				velocity.y -= descend_velocity_y;

				collision_info.slope_angle = slope_angle;
				collision_info.descending_slope = true;
				collision_info.below = true;
				collision_info.standing_on_liftable = hit.collider.gameObject.layer == GL.num_layer_LIFTABLE;
			}
		}
	}

	/// <summary>
	/// Enemies only stop a mover when tagged as walls; every other enemy is passed through. The
	/// liftable the mover is holding never stops it.
	/// </summary>
	bool _PassesThrough(RaycastHit2D hit) {
		GameObject other = hit.collider.gameObject;
		if (_liftable_mover != null && _liftable_mover.enabled && hit.collider.transform == _liftable_mover._liftable_transform) {
			return true;
		}
		if (other.layer == GL.num_layer_ENEMY) {
			return other.tag != GL.tag_enemy_wall;
		}
		return false;
	}

	/// <summary>
	/// Returns the shortest distance to the ground below (ground, one-way platforms and
	/// liftables), or distance_to_scan when nothing is found within it.
	/// </summary>
	public float DistanceToGround(float distance_to_scan = 2f) {
		_InitIfNeeded();
		if (_bc == null) {
			return distance_to_scan;
		}
		UpdateRaycastOrigins();

		int old_layer = gameObject.layer;
		gameObject.layer = GL.num_layer_IGNORE;

		int ground_mask = collision_mask & (GL.mask_GROUND | GL.mask_OWP | GL.mask_LIFTABLE);
		float min = distance_to_scan;
		for (int i = 0; i < vertical_ray_count; i += 1) {
			Vector2 ray_origin = raycast_origins.bottom_left + Vector2.right * (vertical_ray_spacing * i);
			RaycastHit2D hit = Physics2D.Raycast(ray_origin, -Vector2.up, distance_to_scan, ground_mask);
			if (hit && hit.distance < min) {
				if (hit.collider.gameObject.layer == GL.num_layer_ONEWAYPLATFORM && hit.distance <= 0f) {
					continue;
				}
				min = hit.distance;
			}
		}

		gameObject.layer = old_layer;
		return Mathf.Max(0f, min - skin_width);
	}

	/// <summary>
	/// Checks that everything right under the feet (within scan_distance) is one-way platform.
	/// If so, unless only_check is set, one-way platforms are ignored for 0.25 seconds so the
	/// mover falls through. Returns whether it is standing on one-way platforms only.
	/// </summary>
	public bool PerformLedgeDrop(float scan_distance, bool only_check) {
		_InitIfNeeded();
		if (_bc == null) {
			return false;
		}
		UpdateRaycastOrigins();

		int old_layer = gameObject.layer;
		gameObject.layer = GL.num_layer_IGNORE;

		int ground_mask = collision_mask & (GL.mask_GROUND | GL.mask_OWP | GL.mask_LIFTABLE);
		bool found_owp = false;
		bool found_solid = false;
		for (int i = 0; i < vertical_ray_count; i += 1) {
			Vector2 ray_origin = raycast_origins.bottom_left + Vector2.right * (vertical_ray_spacing * i);
			RaycastHit2D hit = Physics2D.Raycast(ray_origin, -Vector2.up, scan_distance + skin_width, ground_mask);
			if (!hit) {
				continue;
			}
			if (hit.collider.gameObject.layer == GL.num_layer_ONEWAYPLATFORM) {
				if (hit.distance > 0f) {
					found_owp = true;
				}
			} else {
				found_solid = true;
			}
		}

		gameObject.layer = old_layer;

		if (!found_owp || found_solid) {
			return false;
		}
		if (!only_check) {
			_ignore_owp_time = 0.25f;
			collision_info.below = false;
		}
		return true;
	}

	/// <summary>
	/// Angles (degrees from flat) of the ground under the left (x) and right (y) foot; 0 where
	/// no ground is read. When both feet stand on the same slope, the foot on the side the slope
	/// falls toward reads it a little steeper, so the larger value gives the downhill side.
	/// </summary>
	public Vector2 GaleScanSlopeAngles() {
		_InitIfNeeded();
		if (_bc == null) {
			return Vector2.zero;
		}
		UpdateRaycastOrigins();

		int old_layer = gameObject.layer;
		gameObject.layer = GL.num_layer_IGNORE;

		int ground_mask = collision_mask & (GL.mask_GROUND | GL.mask_OWP | GL.mask_LIFTABLE);
		float scan_length = 0.5f + (raycast_origins.bottom_right.x - raycast_origins.bottom_left.x) * 2f;
		RaycastHit2D left_hit = Physics2D.Raycast(raycast_origins.bottom_left, -Vector2.up, scan_length, ground_mask);
		RaycastHit2D right_hit = Physics2D.Raycast(raycast_origins.bottom_right, -Vector2.up, scan_length, ground_mask);

		gameObject.layer = old_layer;

		Vector2 angles = Vector2.zero;
		if (left_hit) {
			angles.x = Vector2.Angle(left_hit.normal, Vector2.up);
		}
		if (right_hit) {
			angles.y = Vector2.Angle(right_hit.normal, Vector2.up);
		}

		if (left_hit && right_hit && Mathf.Abs(angles.x - angles.y) < 0.5f && angles.x > 0f) {
			// A normal leaning right means the ground falls away to the right.
			if (left_hit.normal.x > 0f) {
				angles.y -= 0.5f;
			} else {
				angles.x -= 0.5f;
			}
		}
		return angles;
	}

	void _InitIfNeeded() {
		if (_transform == null) {
			_transform = transform;
		}
		if (_bc == null) {
			_bc = GetComponent<BoxCollider2D>();
		}
	}

	/// <summary>
	/// The box is read from the collider's size, offset and the transform, so it is right even
	/// while the collider is switched off.
	/// </summary>
	Bounds _GetBounds() {
		Vector3 scale = _transform.lossyScale;
		Vector3 center = _transform.position + new Vector3(_bc.offset.x * scale.x, _bc.offset.y * scale.y, 0f);
		Vector3 size = new Vector3(_bc.size.x * Mathf.Abs(scale.x), _bc.size.y * Mathf.Abs(scale.y), 0f);
		Bounds bounds = new Bounds(center, size);
		// Rays start inside the collider; the skin width makes up the gap when cast lengths are
		// measured.
		bounds.Expand(skin_width * -2f);
		return bounds;
	}

	void CalculateRaySpacing() {
		Bounds bounds = _GetBounds();

		// At least two rays per side are needed, else the spacing divides by zero.
		if (horizontal_ray_count < 2) {
			horizontal_ray_count = 2;
		}
		if (vertical_ray_count < 2) {
			vertical_ray_count = 2;
		}

		horizontal_ray_spacing = bounds.size.y / (horizontal_ray_count - 1);
		vertical_ray_spacing = bounds.size.x / (vertical_ray_count - 1);
	}

	void UpdateRaycastOrigins() {
		Bounds bounds = _GetBounds();

		raycast_origins.bottom_left = new Vector2(bounds.min.x, bounds.min.y);
		raycast_origins.bottom_right = new Vector2(bounds.max.x, bounds.min.y);
		raycast_origins.top_left = new Vector2(bounds.min.x, bounds.max.y);
		raycast_origins.top_right = new Vector2(bounds.max.x, bounds.max.y);
	}

	void UpdateRaycastOrigins(Vector3 moved) {
		if (_bc != null) {
			UpdateRaycastOrigins();
		} else {
			Vector2 moved_2d = moved;
			raycast_origins.bottom_left += moved_2d;
			raycast_origins.bottom_right += moved_2d;
			raycast_origins.top_left += moved_2d;
			raycast_origins.top_right += moved_2d;
		}
	}

	public struct RaycastOrigins {
		public Vector2 top_left;
		public Vector2 top_right;
		public Vector2 bottom_left;
		public Vector2 bottom_right;
	}

	public struct CollisionInfo {
		public bool above, below;
		public bool left, right;
		public bool standing_on_liftable;

		public bool climbing_slope;
		public bool descending_slope;
		public float slope_angle, slope_angle_old;
		public Vector3 velocity_old;

		/// <summary>
		/// The previous slope angle is kept so the next horizontal pass can tell when the slope has
		/// changed.
		/// </summary>
		public void Reset() {
			above = below = false;
			left = right = false;
			standing_on_liftable = false;
			climbing_slope = false;
			descending_slope = false;
			slope_angle_old = slope_angle;
			slope_angle = 0f;
		}
	}
}
