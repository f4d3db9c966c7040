/*
 * Drives a grabbed liftable object, a box or a circle, by moving it kinematically relative to a
 * master transform, while raycasts keep it from passing through ground, slopes and other objects.
 * SnapObject attaches the object and must run before SetBehavior, which reads master_transform and
 * _logic to pick a state function and its distance limits. Each frame Update advances the timers
 * and calls that state function. The state function builds movement_vector, may push obstacles
 * through MoveObstacles, and resolves the step through Move, which handles descending slopes, then
 * horizontal hits, then vertical hits, before translating. When a target is reached or the object
 * is blocked, it sends a GALE_CMD to PT2.gale_script, and BreakConnection hands the object back to
 * normal physics.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Every cast puts the liftable on GL.num_layer_IGNORE for the duration and then restores its
/// layer, so the object never detects its own collider.
/// </summary>
public class LiftableMover : MonoBehaviour {
    /// <summary>
    /// Set only by SetBehavior; _VerticalCollisions checks it for CARRIED_BY_GALE, so
    /// SKIP_TO_TOP_OF_GALE runs the same state function without launching the liftables it hits.
    /// </summary>
    public MOVE_BEHAVIOR curr_move_behavior;
    /// <summary>
    /// Assigned only in SetBehavior and called by Update whenever _logic is set, so SetBehavior has
    /// to follow SnapObject before the next frame.
    /// </summary>
    System.Action StateFn;

    /// <summary>
    /// These references are filled by SnapObject and cleared by BreakConnection; at any time only
    /// one of _bc and _cc is non-null, as chosen by _logic._is_box.
    /// </summary>
    public Transform _liftable_transform;
    Transform master_transform;
    BoxCollider2D _bc;
    CircleCollider2D _cc;
    [HideInInspector] public BoxLogic _logic;
    Rigidbody2D _rb;

    /// <summary>
    /// The four corners of the collider bounds shrunk by 0.03, refreshed by UpdateRaycastOrigins
    /// before each batch of casts because the liftable moves between frames.
    /// </summary>
    RaycastOrigins _raycast_origins;

    /// <summary>
    /// Move clears these flags at its start. OutsideForceMove does not clear them, so flags from
    /// the last Move survive its horizontal pass.
    /// </summary>
    public CollisionInfo collision_info;
    /// <summary>
    /// Rewritten by each state function before it calls Move. MoveObstacles can scale it or zero
    /// one axis of it by reference.
    /// </summary>
    public Vector3 movement_vector;

    /// <summary>
    /// Zeroed by SetBehavior and advanced by Update each frame, so it measures time spent in the
    /// current behavior; RiseAboveGale adds extra time to it while stalled.
    /// </summary>
    float timer;
    public float sound_timer;

    /// <summary>
    /// Rays start this far inside the collider, and velocities are clamped to hit.distance minus
    /// this value, so the object stops just short of a surface.
    /// </summary>
    const float skin_width = 0.015f;
    public float max_climb_angle = 80f;
    public float max_descend_angle = 75f;

    /// <summary>
    /// Half of the box collider's height, or the circle's radius. For circles it also serves as the
    /// half width in the clearance and limit formulas.
    /// </summary>
    float _liftable_half_height;
    float horizontal_ray_spacing;
    float vertical_ray_spacing;
    /// <summary>
    /// CalculateRaySpacing raises any value below 2 to 2, because the spacing divides by count
    /// minus one.
    /// </summary>
    public int horizontal_ray_count = 4;
    public int vertical_ray_count = 4;

    /// <summary>
    /// Move decrements this by Time.deltaTime. While it is positive, _VerticalCollisions skips
    /// one-way platform hits and _HorizontalCollisions skips every hit.
    /// </summary>
    float _ignore_owp_time = 0f;
    /// <summary>
    /// Start fills both masks. standard_mask also includes one-way platforms and is used by
    /// FollowGale; carried_mask leaves them out and is used by the lifting and carrying states.
    /// </summary>
    public int standard_mask;
    public int carried_mask;
    /// <summary>
    /// A signed horizontal offset from the master for FOLLOW_GALE, and a vertical offset above the
    /// master's centre for the rising, carrying and skip behaviors.
    /// </summary>
    public float _ideal_distance;
    /// <summary>
    /// Grace counter for FollowGale: the number of airborne frames still allowed before the
    /// connection breaks.
    /// </summary>
    int _frames_not_on_ground;

    /// <summary>
    /// Holds the liftable's position before a step. It is used to roll circle sprites by the x
    /// travelled and to detect a stall when the step moved less than 0.007.
    /// </summary>
    Vector3 _old_position;

    /// <summary>
    /// Absolute x and y distances between the master and liftable centres. Exceeding them breaks or
    /// completes a behavior; SetBehavior sets them per behavior.
    /// </summary>
    public float break_connection_limit_x;
    public float break_connection_limit_y;

    /// <summary>
    /// Written by SpaceInFrontOfGaleClear on every call, whether or not the spot turns out to be
    /// clear.
    /// </summary>
    public Vector3 _location_to_drop_box;

    void Start() {
        timer = 0;
        sound_timer = 0;
        // The mover stays idle until SnapObject re-enables it.
        this.enabled = false;
        carried_mask = GL.mask_GROUND_LIFTABLE_ENEMY;
        standard_mask = GL.mask_GROUND_LIFTABLE_OWP_ENEMY;
        _old_position = Vector3.zero;
    }

    /// <summary>
    /// Tests the spot where RISE_ABOVE_GALE would park the liftable, using the same 0.1125 margin
    /// above the master's collider. Example: master collider height 2 and liftable half height 0.5
    /// give a centre 1.6 above the master, and an area from 1.1 to 2.1 above it.
    /// </summary>
    public bool HeadSpaceAboveGaleClear() {
        BoxCollider2D gale_collider = master_transform.GetComponent<BoxCollider2D>();
        float gale_collider_width_half = gale_collider.size.x / 2f;
        float gale_collider_height_half = gale_collider.size.y / 2f;

        float total_height_clearance = gale_collider_height_half;
        total_height_clearance += _liftable_half_height;
        total_height_clearance += 0.1125f;

        Vector3 center = new Vector3(
            master_transform.position.x,
            master_transform.position.y + total_height_clearance,
            0f);

        // A circle uses its radius as its half width.
        float width_clearance_distance = _logic._is_box ? _bc.size.x / 2f : _liftable_half_height;

        Vector2 top_left = new Vector2(center.x - width_clearance_distance, center.y + _liftable_half_height);
        Vector2 bottom_right = new Vector2(center.x + width_clearance_distance, center.y - _liftable_half_height);

        // Only the liftable's own object is moved to the ignore layer, so any other collider in
        // the ground, liftable or enemy layers counts as blocking.
        int old_layer = _logic.gameObject.layer;
        _logic.gameObject.layer = GL.num_layer_IGNORE;
        Collider2D result = Physics2D.OverlapArea(top_left, bottom_right, GL.mask_GROUND_LIFTABLE_ENEMY);
        _logic.gameObject.layer = old_layer;

        if (result) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Computes a resting spot just in front of the master, on the side the master faces by the
    /// sign of localScale.x, then reports whether that area overlaps ground, liftables or enemies.
    /// </summary>
    public bool SpaceInFrontOfGaleClear() {
        BoxCollider2D gale_collider = master_transform.GetComponent<BoxCollider2D>();
        float gale_collider_width_half = gale_collider.size.x / 2f;
        float gale_collider_height_half = gale_collider.size.y / 2f;

        float width_clearance_distance = _logic._is_box ? _bc.size.x / 2f : _liftable_half_height;

        // Example: master at x 0, collider half width 0.5, liftable half width 0.5: facing right
        // gives 1.0625 and facing left gives -1.0625, which leaves a 0.0625 gap between the two
        // colliders.
        float drop_width = master_transform.localScale.x > 0f ? master_transform.position.x + gale_collider_width_half + width_clearance_distance + 0.0625f
                                                              : master_transform.position.x - gale_collider_width_half - width_clearance_distance - 0.0625f;
        // Starts at the bottom of the master's collider and adds the half height plus 0.0625, so
        // the liftable's bottom sits 0.0625 above the master's feet.
        float drop_height = (master_transform.position.y - gale_collider_height_half) + _liftable_half_height + 0.0625f;

        _location_to_drop_box = new Vector3(drop_width, drop_height, 0f);

        Vector2 top_left = new Vector2(_location_to_drop_box.x - width_clearance_distance, _location_to_drop_box.y + _liftable_half_height);
        Vector2 bottom_right = new Vector2(_location_to_drop_box.x + width_clearance_distance, _location_to_drop_box.y - _liftable_half_height);

        int old_layer = _logic.gameObject.layer;
        _logic.gameObject.layer = GL.num_layer_IGNORE;
        Collider2D result = Physics2D.OverlapArea(top_left, bottom_right, GL.mask_GROUND_LIFTABLE_ENEMY);
        _logic.gameObject.layer = old_layer;

        if (result) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Each call restarts timer and sound_timer and zeroes _old_position. Then it sets the offsets
    /// and break limits for the new behavior and installs its state function. Any limit a branch
    /// does not set keeps its earlier value.
    /// </summary>
    public void SetBehavior(MOVE_BEHAVIOR new_behavior) {
        curr_move_behavior = new_behavior;
        _old_position = Vector3.zero;
        timer = 0f;
        sound_timer = 0f;

        BoxCollider2D gale_collider = master_transform.GetComponent<BoxCollider2D>();
        float gale_collider_width_half = gale_collider.size.x / 2f;
        float gale_collider_height_half = gale_collider.size.y / 2f;

        float liftable_width_half = _logic._is_box ? _bc.size.x / 2f : _liftable_half_height;

        if (curr_move_behavior == MOVE_BEHAVIOR.FOLLOW_GALE) {
            // FollowGale tolerates up to three consecutive airborne frames before breaking.
            _frames_not_on_ground = 3;
            // Example: gale half width 0.5 and liftable half width 0.5 give 1.1875 between
            // centres; the break limit on the next line is then 2.0.
            _ideal_distance = gale_collider_width_half + liftable_width_half + 0.1875f;
            break_connection_limit_x = gale_collider_width_half + liftable_width_half + 1f;
            // A liftable whose half height is above 1.02 multiplies the vertical tolerance by that
            // half height, so tall objects do not break early.
            break_connection_limit_y = 1.5f * gale_collider_height_half;

            if (this._liftable_half_height > 1.02f) {
                break_connection_limit_y *= this._liftable_half_height;
            }

            // The offset is made negative when the liftable is left of the master, so the follow
            // target stays on the liftable's current side.
            if (master_transform.position.x > _liftable_transform.position.x) {
                _ideal_distance = -_ideal_distance;
            }

            StateFn = _STATE_FN_FollowGale;

        } else if (curr_move_behavior == MOVE_BEHAVIOR.RISE_ABOVE_GALE) {
            // The same height formula as HeadSpaceAboveGaleClear, so rising stops at the area that
            // method checked.
            _ideal_distance = gale_collider_height_half + _liftable_half_height + 0.1125f;
            StateFn = _STATE_FN_RiseAboveGale;

        } else if (curr_move_behavior == MOVE_BEHAVIOR.GET_OVER_GALE_HEAD) {
            // With this limit, GetOverGalesHead reports success when the liftable stops while
            // overlapping the master horizontally.
            break_connection_limit_x = gale_collider_width_half + liftable_width_half;
            StateFn = _STATE_FN_GetOverGalesHead;

        } else if (curr_move_behavior == MOVE_BEHAVIOR.CARRIED_BY_GALE) {
            // This branch does not set _ideal_distance; _STATE_FN_CarriedByGale reads whatever
            // value the previous behavior left.
            break_connection_limit_x = gale_collider_width_half + liftable_width_half;
            break_connection_limit_y = gale_collider_height_half + _liftable_half_height + 1f;
            StateFn = _STATE_FN_CarriedByGale;

        } else if (curr_move_behavior == MOVE_BEHAVIOR.GET_AWAY_FROM_GALE) {
            // GetAwayFromGalesHead slides the liftable until the centre distance equals this
            // side-by-side spacing plus 0.0625.
            break_connection_limit_x = gale_collider_width_half + liftable_width_half + 0.0625f;
            StateFn = _STATE_FN_GetAwayFromGalesHead;

        } else if (curr_move_behavior == MOVE_BEHAVIOR.DROPPED_BY_GALE) {
            StateFn = _STATE_FN_DroppedByGale;

        } else if (curr_move_behavior == MOVE_BEHAVIOR.SKIP_TO_TOP_OF_GALE) {
            // Sets the carry height directly and reuses the carry state function, so the liftable
            // jumps to the carried position without rising first.
            _ideal_distance = gale_collider_height_half + _liftable_half_height + 0.1125f;
            break_connection_limit_x = gale_collider_width_half + liftable_width_half;
            break_connection_limit_y = gale_collider_height_half + _liftable_half_height + 1f;

            StateFn = _STATE_FN_CarriedByGale;

        } else if (curr_move_behavior == MOVE_BEHAVIOR.SKIP_TO_BOTTOM_OF_GALE) {
            // Uses the carry limits, but QuickDrop only waits 0.2 seconds of timer before asking
            // for the drop.
            _ideal_distance = gale_collider_height_half + _liftable_half_height + 0.1125f;
            break_connection_limit_x = gale_collider_width_half + liftable_width_half;
            break_connection_limit_y = gale_collider_height_half + _liftable_half_height + 1f;

            StateFn = _STATE_FN_QuickDrop;
        }
    }

    /// <summary>
    /// Attaches the liftable to a new master and turns it into a kinematic, unrotated body with
    /// zero velocity. Collider data is cached for the raycasts, and special_logic is told that the
    /// object was grabbed.
    /// </summary>
    public void SnapObject(GameObject liftable_to_move, Transform new_master_transform) {
        this.enabled = true;
        master_transform = new_master_transform;
        _liftable_transform = liftable_to_move.transform;
        _old_position = _liftable_transform.position;

        _logic = liftable_to_move.GetComponent<BoxLogic>();
        // The cached collider and the half height follow the box or circle shape; the other
        // collider reference is nulled.
        if (_logic._is_box) {
            _bc = _logic._box_collider;
            _cc = null;
            _liftable_half_height = _bc.size.y / 2f;
        } else {
            _bc = null;
            _cc = _logic._circle_collider;
            _liftable_half_height = _cc.radius;
        }
        _rb = _logic._rb;

        _logic.special_logic.OUTSIDE_Grabbed();

        // Rotation is zeroed so the bounds stay axis-aligned and the local-space Translate in Move
        // matches world axes.
        _liftable_transform.eulerAngles = Vector3.zero;
        _rb.fixedAngle = true;
        _rb.velocity = Vector2.zero;
        // The time of the kinematic change is recorded on the BoxLogic each time isKinematic is
        // switched here or in BreakConnection.
        _logic._last_kinematic_change_time = Time.time;
        _rb.isKinematic = true;

        CalculateRaySpacing();
    }

    /// <summary>
    /// Returns at once when nothing is attached, so repeated calls are harmless. Otherwise the body
    /// goes back to dynamic physics with throw_force as its velocity (zero by default), the cached
    /// references are cleared, and the component is disabled so Update stops calling StateFn.
    /// </summary>
    public void BreakConnection(Vector2 throw_force = default(Vector2), bool is_thrown = false) {
        if (_liftable_transform == null) {
            return;
        }

        _logic.thrown_by_player = is_thrown;

        _rb.velocity = throw_force;
        if (is_thrown) {
            // A thrown object is nudged 0.0625 up and 0.0625 in the throw direction; an x force of
            // 0 counts as leftward, because the test is strictly greater than zero.
            _liftable_transform.position += new Vector3(throw_force.x > 0f ? 0.0625f : -0.0625f, 0.0625f, 0f);
            _logic.special_logic.OUTSIDE_Thrown();
        }

        // Rotation freedom returns to the liftable's own always_fixed_angle setting rather than
        // staying locked.
        _rb.fixedAngle = _logic.always_fixed_angle;
        _logic._last_kinematic_change_time = Time.time;
        _rb.isKinematic = false;

        this.master_transform = null;
        this._liftable_transform = null;
        this._bc = null;
        this._cc = null;
        this._rb = null;
        this._logic = null;
        this.enabled = false;
    }

    /// <summary>
    /// Casts two rays downward from the top edge of the liftable, each 1.5 times its height,
    /// against one-way platforms only. It returns true when the surface hit is tilted, its normal
    /// points up, and the normal's x component opposes x_direction; an x_direction of 0 takes the
    /// leftward branch.
    /// </summary>
    bool _IsMovingOffLiftableIncline(float x_direction) {
        Bounds bounds = _logic._is_box ? _bc.bounds : _cc.bounds;
        Vector2 start = new Vector2(bounds.min.x, bounds.max.y);
        Vector2 end = new Vector2(bounds.max.x, bounds.max.y);

        Vector2 cast_dir = new Vector2(0f, -1.5f * bounds.size.y);
        RaycastHit2D hit = GL.C_CastMultiRays(start, end, cast_dir, GL.mask_OWP, 2);
        
        if (hit) {
            float angle = Vector2.Angle(hit.normal, Vector2.up);
            // A flat surface always returns false.
            if (angle == 0f) {
                return false;
            }

            bool facing_slope_downward = x_direction > 0f ? hit.normal.x < 0f : hit.normal.x > 0f;

            if (facing_slope_downward) {
                if (hit.normal.y > 0f) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Lets outside code shove the liftable. Only horizontal motion is collision-checked, against
    /// ground and liftables; any vertical part is applied unchecked. The return value is the
    /// velocity actually applied.
    /// </summary>
    public Vector3 OutsideForceMove(Vector3 velocity) {
        // Only moved off of edges
        if (velocity.y < 0f && StateFn == _STATE_FN_FollowGale) {
            // Downward shoves are refused while following the master, so FollowGale's own gravity
            // step and ground checks alone decide falls.
            return Vector3.zero;
        }

        CalculateRaySpacing();
        UpdateRaycastOrigins();

        int old_layer = _liftable_transform.gameObject.layer;
        _liftable_transform.gameObject.layer = GL.num_layer_IGNORE;

        // velocity_old is what _HorizontalCollisions restores when a descending slope turns into a
        // climb.
        collision_info.velocity_old = velocity;
        if (velocity.x != 0f) {
            _HorizontalCollisions(ref velocity, GL.mask_GROUND_LIFTABLE);
        }

        _liftable_transform.Translate(velocity);
        _liftable_transform.gameObject.layer = old_layer;

        return velocity;
    }
    /// <summary>
    /// Resolves one step in a fixed order: descending slopes first, because they rewrite both axes,
    /// then horizontal collisions, then vertical ones. The vertical rays are offset by the final x,
    /// so they test where the object will end up. The clamped velocity is applied and returned.
    /// </summary>
    public Vector3 Move(Vector3 velocity, int reaction_mask, bool push_back_against_master = false) {
        // The original x is kept so a sign flip caused by the collision clamp can be detected
        // below.
        float old_velocity_x = velocity.x;

        CalculateRaySpacing();
        UpdateRaycastOrigins();

        int old_layer = _liftable_transform.gameObject.layer;
        _liftable_transform.gameObject.layer = GL.num_layer_IGNORE;

        // Reset moves the last slope angle into slope_angle_old, which _HorizontalCollisions
        // compares against to spot a new slope.
        collision_info.Reset();
        collision_info.velocity_old = velocity;
        _ignore_owp_time -= Time.deltaTime;

        if (velocity.y < 0f) {
            _DescendSlope(ref velocity, reaction_mask);
        }

        if (velocity.x != 0f) {
            _HorizontalCollisions(ref velocity, reaction_mask);
        }

        if (velocity.y != 0f) {
            _VerticalCollisions(ref velocity, reaction_mask);
        }

        // A flip happens when a hit lies closer than skin_width, so the clamp yields a small
        // opposite x. For example, moving +0.1 into a wall 0.01 away gives -0.005, and the master
        // is then moved by that same -0.005.
        if (push_back_against_master) {
            // Check if we are "stopped on side",
            // if so push back along with velocity
            // to "push" on the gale object
            if ((velocity.x > 0f && old_velocity_x < 0f) || (velocity.x < 0f && old_velocity_x > 0f)) {
                Vector3 to_master = new Vector3(velocity.x, 0f, 0f);

                // The master's Mover2 is used when present, so its own collision handling applies;
                // otherwise the master is translated directly.
                Mover2 master_mover = master_transform.GetComponent<Mover2>();
                if (master_mover != null) {
                    master_mover.Move(to_master);
                } else {
                    master_transform.Translate(to_master);
                }
            }
        }

        // Translate uses local axes; because SnapObject zeroed the rotation, these match world
        // axes.
        _liftable_transform.Translate(velocity);
        _liftable_transform.gameObject.layer = old_layer;

        return velocity;
    }

    /// <summary>
    /// Casts vertical_ray_count rays from the bottom or top edge in the direction of travel. Each
    /// hit shortens the ray length, so later rays only count closer surfaces, and the closest hit
    /// clamps velocity.y.
    /// </summary>
    void _VerticalCollisions(ref Vector3 velocity, int reaction_mask) {
        float direction_y = Mathf.Sign(velocity.y);
        float ray_length = Mathf.Abs(velocity.y) + skin_width;

        for (int i = 0; i < vertical_ray_count; i += 1) {
            Vector2 ray_origin = (direction_y == -1f) ? _raycast_origins.bottom_left : _raycast_origins.top_left;
            // The origins are shifted by velocity.x, already clamped by the horizontal pass, so
            // the rays test the next position.
            ray_origin += (Vector2.right * (vertical_ray_spacing * i + velocity.x));
            RaycastHit2D hit = Physics2D.Raycast(ray_origin, Vector2.up * direction_y, ray_length, reaction_mask);

            if (hit) {
                // While carried upward faster than 0.1 per step, a hit liftable lighter than 19 is
                // launched. Example: a box 0.5 right of this one gets velocity (1.5, 7).
                if (curr_move_behavior == MOVE_BEHAVIOR.CARRIED_BY_GALE &&
                    velocity.y > 0.1f &&
                    hit.collider.gameObject.layer == GL.num_layer_LIFTABLE) {
                    Rigidbody2D rb = hit.collider.gameObject.GetComponent<Rigidbody2D>();
                    if (rb.mass < 19f) {
                        rb.velocity = new Vector2(3f * (rb.transform.position.x - _liftable_transform.position.x), 7f);
                    }
                }

                // One-way platforms are skipped while _ignore_owp_time is positive, while moving
                // up, and on every inner ray. Of the two outer rays, only the rightmost counts
                // when the normal leans left, only the leftmost when it leans right, and both
                // count on a flat top.
                if (hit.collider.gameObject.layer == GL.num_layer_ONEWAYPLATFORM) {
                    if (_ignore_owp_time > 0f) {
                        continue;
                    }

                    if (direction_y == 1f) {
                        continue;
                    }

                    if (i == 0 || i == vertical_ray_count - 1) {
                        if (hit.normal.x < 0) {
                            if (i != vertical_ray_count - 1) {
                                continue;
                            }

                        } else if (hit.normal.x > 0) {
                            if (i != 0) {
                                continue;
                            }
                        }
                    } else {
                        continue;
                    }
                }

                // Example: velocity.y -0.5 with a hit at distance 0.215 gives -0.2, and the ray
                // length drops to 0.215.
                velocity.y = (hit.distance - skin_width) * direction_y;
                ray_length = hit.distance;

                if (collision_info.climbing_slope) {
                    // While climbing, a vertical clamp also rescales x so the object stays on the
                    // slope line.
                    velocity.x = velocity.y / Mathf.Tan(collision_info.slope_angle * Mathf.Deg2Rad) * Mathf.Sign(velocity.x);
                }

                collision_info.below = direction_y == -1f;
                collision_info.above = direction_y == 1f;
            }
        }

        // After a climb, one horizontal ray at the new height checks for a change of slope angle;
        // if the angle differs, x stops at that surface and the new angle is recorded.
        if (collision_info.climbing_slope) {
            float direction_x = Mathf.Sign(velocity.x);
            ray_length = Mathf.Abs(velocity.x) + skin_width;
            Vector2 ray_origin = (direction_x == -1f ? _raycast_origins.bottom_left : _raycast_origins.bottom_right) + Vector2.up * velocity.y;
            RaycastHit2D hit = Physics2D.Raycast(ray_origin, Vector2.right * direction_x, ray_length, reaction_mask);

            if (hit) {
                float slope_angle = Vector2.Angle(hit.normal, Vector2.up);

                if (slope_angle != collision_info.slope_angle) {
                    velocity.x = (hit.distance - skin_width) * direction_x;
                    collision_info.slope_angle = slope_angle;
                }
            }
        }
    }

    /// <summary>
    /// Casts horizontal_ray_count rays from the leading bottom corner upward. The bottom ray may
    /// start a slope climb; any other hit clamps x to the surface and marks the left or right flag.
    /// </summary>
    void _HorizontalCollisions(ref Vector3 velocity, int reaction_mask) {
        float direction_x = Mathf.Sign(velocity.x);
        float ray_length = Mathf.Abs(velocity.x) + skin_width;

        for (int i = 0; i < horizontal_ray_count; i += 1) {
            Vector2 ray_origin = (direction_x == -1f) ? _raycast_origins.bottom_left : _raycast_origins.bottom_right;
            ray_origin += (Vector2.up * (horizontal_ray_spacing * i));
            RaycastHit2D hit = Physics2D.Raycast(ray_origin, Vector2.right * direction_x, ray_length, reaction_mask);

            if (hit) {
                // This skip applies to any layer, not only one-way platforms.
                if (_ignore_owp_time > 0f) {
                    continue;
                }

                // A one-way platform only blocks the bottom ray, only when not moving up, and only
                // when its normal does not point down.
                if (hit.collider.gameObject.layer == GL.num_layer_ONEWAYPLATFORM) {
                    if (i != 0 || velocity.y > 0f || hit.normal.y < 0f) {
                        continue;
                    }
                } else if (hit.collider.gameObject.layer == GL.num_layer_LIFTABLE) {
                    collision_info.pushing_against_liftable = true;
                }

                // Only the bottom ray can start a climb, and only on slopes no steeper than
                // max_climb_angle; steeper surfaces are treated as walls.
                float slope_angle = Vector2.Angle(hit.normal, Vector2.up);
                if (i == 0 && slope_angle <= max_climb_angle) {
                    // When a descent turns into a climb, the velocity from before _DescendSlope is
                    // restored so the climb works from the original input.
                    if (collision_info.descending_slope) {
                        collision_info.descending_slope = false;
                        velocity = collision_info.velocity_old;
                    }

                    float distance_to_slope = 0f;
                    // On a newly met slope, the gap up to it is removed before ClimbSlope and
                    // added back afterward, so the object first reaches the slope and only the
                    // rest of the step climbs.
                    if (slope_angle != collision_info.slope_angle_old) {
                        distance_to_slope = hit.distance - skin_width;
                        velocity.x -= distance_to_slope * direction_x;
                    }
                    ClimbSlope(ref velocity, slope_angle);
                    velocity.x += distance_to_slope * direction_x;
                }

                // After a climb has started, later rays clamp x only for surfaces steeper than the
                // climb limit.
                if (!collision_info.climbing_slope || slope_angle > max_climb_angle) {
                    velocity.x = (hit.distance - skin_width) * direction_x;
                    ray_length = hit.distance;

                    if (collision_info.climbing_slope) {
                        // With x shortened by a wall while climbing, y is recomputed as tan(angle)
                        // times |x| to stay on the slope.
                        velocity.y = Mathf.Tan(collision_info.slope_angle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x);
                    }

                    collision_info.left = direction_x == -1f;
                    collision_info.right = direction_x == 1f;
                }
            }
        }
    }

    /// <summary>
    /// Collects the chain of objects in the way along one axis, then sums their weights. Each
    /// object without BoxLogic, and each circle other than this liftable, adds 10 and marks the end
    /// of the chain. When get_weight_only is false, lift_power minus that weight scales the step
    /// and the boxes in the chain are translated by it.
    /// </summary>
    float MoveObstacles(ref Vector3 velocity, bool move_in_x_axis, float lift_power, bool get_weight_only = false) {
        HashSet<Transform> in_way_objects = new HashSet<Transform>();

        float ray_length;
        if (move_in_x_axis) {
            ray_length = Mathf.Abs(velocity.x) + skin_width;
            ray_length = velocity.x > 0 ? ray_length : -ray_length;

            // The helper adds the passenger itself first, so this liftable's own transform is
            // always in the set.
            _GetObstaclesInWay_HelpFn(_liftable_transform, new Vector2(ray_length, 0f), 4, in_way_objects);
        } else {
            ray_length = Mathf.Abs(velocity.y) + skin_width;
            ray_length = velocity.y > 0 ? ray_length : -ray_length;

            _GetObstaclesInWay_HelpFn(_liftable_transform, new Vector2(0f, ray_length), 4, in_way_objects);
        }

        float total_weight = 0f;
        bool encounteded_bill = false;

        foreach (Transform obstacle_transform in in_way_objects) {
            BoxLogic box_logic = obstacle_transform.GetComponent<BoxLogic>();

            // _logic equals box_logic only for this liftable, so a carried circle adds its own
            // weight and any other circle or plain object counts as a barrier.
            if (box_logic == null || (!box_logic._is_box)) {
                // This will mark the "End" of obstacles being pushed
                // bill, gales, etc
                if (_logic != box_logic) {
                    encounteded_bill = true;
                    total_weight += 10f;
                } else {
                    total_weight += box_logic.weight;
                }

            } else {
                // Else its just a box, add its weight
                total_weight += box_logic.weight;
            }
        }

        if (get_weight_only) {
            return total_weight;
        }

        // The margin between lift power and weight picks a fraction of the signed length, skin
        // included. Example: lift 5 and weight 3 leave a margin of 2, so 0.8 of the length is
        // used; a margin below -2 stops the move.
        float ratio = lift_power - total_weight;
        if (ratio >= 3f) {
            ray_length *= 1f;
        } else if (ratio >= 2f) {
            ray_length *= 0.8f;
        } else if (ratio >= 1f) {
            ray_length *= 0.65f;
        } else if (ratio >= 0f) {
            ray_length *= 0.5f;
        } else if (ratio >= -2f) {
            ray_length *= 0.05f;
        } else {
            ray_length = 0f;
        }


        // Cannot push these objects, so need to "drag" the liftable
        // along with it or stop all together
        if (ray_length == 0f) {
            if (move_in_x_axis) {
                velocity.x = 0f;
            } else {
                velocity.y = 0f;
            }

            return total_weight;
        }

        // The liftable is dropped from the set so only obstacles are moved here; Move translates
        // the liftable itself. When a barrier was found, velocity is left unchanged.
        in_way_objects.Remove(this._liftable_transform);

        // Encountered bill, want to stop pushing
        if (encounteded_bill) {
            return total_weight;
        }

        if (move_in_x_axis) {
            foreach (Transform obstacle_transform in in_way_objects) {
                // Obstacles are shifted in world space with no collision check of their own.
                obstacle_transform.Translate(new Vector3(ray_length, 0f, 0f), Space.World);
            }
            // Example: velocity.x 0.1 becomes 0.115 × 0.8 = 0.092 when lift power exceeds the
            // weight by 2.
            velocity.x = ray_length;

        } else {
            foreach (Transform obstacle_transform in in_way_objects) {
                obstacle_transform.Translate(new Vector3(0f, ray_length, 0f), Space.World);
            }
            velocity.y = ray_length;
        }

        return total_weight;
    }
    /// <summary>
    /// Depth-first search from a passenger: it casts from that passenger's bounds along move_dir
    /// against liftables and enemies and recurses into each object found. The search goes at most 4
    /// levels deep, and nothing is added once the set holds more than 6 entries, so it never
    /// exceeds 7.
    /// </summary>
    void _GetObstaclesInWay_HelpFn(Transform passenger, 
                                   Vector2 move_dir,
                                   int num_iterations_left, HashSet<Transform> all_obstacles) {
        if (num_iterations_left <= 0) {
            return;
        }

        // The membership check stops cycles when two objects detect each other.
        if (all_obstacles.Contains(passenger) || all_obstacles.Count > 6) {
            return;
        }

        all_obstacles.Add(passenger);

        Collider2D collider;
        // Objects with BoxLogic use the box or circle collider that matches their shape; others
        // use any Collider2D.
        BoxLogic logic = passenger.GetComponent<BoxLogic>();
        if (logic != null) {
            if (logic._is_box) {
                collider = passenger.GetComponent<BoxCollider2D>();
            } else {
                collider = passenger.GetComponent<CircleCollider2D>();
            }
        } else {
            collider = passenger.GetComponent<Collider2D>();
        }

        Bounds bounds = collider.bounds;

        int old_layer = passenger.gameObject.layer;
        passenger.gameObject.layer = GL.num_layer_IGNORE;

        HashSet<GameObject> found_objects;
        // A move with zero x and negative y matches none of these branches, so a downward move
        // collects only the passenger itself.
        if (move_dir.y > 0f) {
            found_objects = GL.C_CastRaysAllByBounds(bounds, true, true, false, true, move_dir, GL.mask_LIFTABLE_ENEMY);
        } else if (move_dir.x > 0f) {
            found_objects = GL.C_CastRaysAllByBounds(bounds, false, false, false, true, move_dir, GL.mask_LIFTABLE_ENEMY);
        } else if (move_dir.x < 0f) {
            found_objects = GL.C_CastRaysAllByBounds(bounds, true, false, true, true, move_dir, GL.mask_LIFTABLE_ENEMY);
        } else {
            passenger.gameObject.layer = old_layer;
            return;
        }

        // The layer is restored on every path; other move directions return earlier without casting.
        passenger.gameObject.layer = old_layer;

        // Each object found becomes the next passenger with one less iteration left.
        foreach (GameObject object_hit in found_objects) {
            _GetObstaclesInWay_HelpFn(object_hit.transform, move_dir, num_iterations_left - 1, all_obstacles);
        }
    }

    /// <summary>
    /// Converts a horizontal step into motion along a slope unless the object is already rising
    /// faster. Example: 30 degrees with x 0.1 gives a move_distance of 0.0866, a y of 0.0433 and a
    /// new x of 0.075.
    /// </summary>
    void ClimbSlope(ref Vector3 velocity, float slope_angle) {
        float move_distance = Mathf.Cos(slope_angle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x);
        float climb_velocity_y = Mathf.Sin(slope_angle * Mathf.Deg2Rad) * move_distance;

        // When the existing upward velocity beats the climb, it is kept and no slope flags are
        // set.
        if (velocity.y <= climb_velocity_y) {
            velocity.y = climb_velocity_y;
            velocity.x = Mathf.Cos(slope_angle * Mathf.Deg2Rad) * move_distance * Mathf.Sign(velocity.x);
            collision_info.below = true;
            collision_info.climbing_slope = true;
            collision_info.slope_angle = slope_angle;
        }
    }

    /// <summary>
    /// Casts 5 units down from the trailing bottom corner (the left corner when x is 0, as
    /// Mathf.Sign(0) is 1) and bends the step down a slope whose normal leans the way of travel. It
    /// applies only when the gap below is small enough to meet the slope within this step.
    /// </summary>
    void _DescendSlope(ref Vector3 velocity, int reaction_mask) {
        float direction_x = Mathf.Sign(velocity.x);
        Vector2 ray_origin = (direction_x == -1 ? _raycast_origins.bottom_right : _raycast_origins.bottom_left);
        RaycastHit2D hit = Physics2D.Raycast(ray_origin, -Vector2.up, 5f, reaction_mask);

        if (hit) {
            float slope_angle = Vector2.Angle(hit.normal, Vector2.up);

            // Flat ground and slopes steeper than max_descend_angle are left to the ordinary
            // vertical pass.
            if (slope_angle != 0f && slope_angle <= max_descend_angle) {
                if (Mathf.Sign(hit.normal.x) == direction_x) {
                    // Example at 45 degrees with x 0.1: a gap of up to 0.1 qualifies, and x
                    // becomes 0.05 while y drops by a further 0.05.
                    if (hit.distance - skin_width <= (Mathf.Tan(slope_angle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x))) {
                        float move_distance = Mathf.Cos(slope_angle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x);
                        float descend_velocity_y = Mathf.Sin(slope_angle * Mathf.Deg2Rad) * move_distance;
                        velocity.x = Mathf.Cos(slope_angle * Mathf.Deg2Rad) * move_distance * Mathf.Sign(velocity.x);
                        velocity.y -= descend_velocity_y;

                        collision_info.slope_angle = slope_angle;
                        collision_info.descending_slope = true;
                        collision_info.below = true;
                    }
                }
            }
        }
    }

    void CalculateRaySpacing() {
        Bounds bounds = _logic._is_box ? _bc.bounds : _cc.bounds;
        // Expand(-0.03) shrinks the full size by 0.03, or 0.015 per side, which equals skin_width.
        bounds.Expand(-0.03f);

        if (horizontal_ray_count < 2) {
            horizontal_ray_count = 2;
        }
        if (vertical_ray_count < 2) {
            vertical_ray_count = 2;
        }

        // Example: a 1-unit-wide box shrinks to 0.97, and 4 rays then sit 0.323 apart.
        horizontal_ray_spacing = bounds.size.y / (horizontal_ray_count - 1);
        vertical_ray_spacing = bounds.size.x / (vertical_ray_count - 1);
    }
    /// <summary>
    /// Rebuilt from the current collider bounds, so it has to run after any movement and before
    /// casting.
    /// </summary>
    void UpdateRaycastOrigins() {
        Bounds bounds = _logic._is_box ? _bc.bounds : _cc.bounds;
        bounds.Expand(-0.03f);

        _raycast_origins.bottom_left = new Vector2(bounds.min.x, bounds.min.y);
        _raycast_origins.bottom_right = new Vector2(bounds.max.x, bounds.min.y);
        _raycast_origins.top_left = new Vector2(bounds.min.x, bounds.max.y);
        _raycast_origins.top_right = new Vector2(bounds.max.x, bounds.max.y);
    }
    struct RaycastOrigins {
        public Vector2 top_left;
        public Vector2 top_right;
        public Vector2 bottom_left;
        public Vector2 bottom_right;
    }

    /// <summary>
    /// Without an attached liftable, nothing runs.
    /// </summary>
    void Update() {
        if (_logic == null) {
            return;
        }

        timer += Time.deltaTime;
        sound_timer += Time.deltaTime;
        StateFn();
    }

    /// <summary>
    /// SKIP_TO_TOP_OF_GALE and SKIP_TO_BOTTOM_OF_GALE reuse the carry and quick-drop state
    /// functions, with their limits set in one step.
    /// </summary>
    public enum MOVE_BEHAVIOR {
        FOLLOW_GALE = 0,
        RISE_ABOVE_GALE = 1,
        GET_OVER_GALE_HEAD = 2,
        CARRIED_BY_GALE = 3,
        GET_AWAY_FROM_GALE = 4,
        DROPPED_BY_GALE = 5,

        SKIP_TO_TOP_OF_GALE = 6,
        SKIP_TO_BOTTOM_OF_GALE = 7,
    }
    /// <summary>
    /// Per-step results of Move: contact sides, slope state, the velocity before clamping and
    /// whether a liftable was pushed sideways.
    /// </summary>
    public struct CollisionInfo {
        public bool above, below;
        public bool left, right;

        public bool climbing_slope;
        public bool descending_slope;
        public float slope_angle, slope_angle_old;
        public Vector3 velocity_old;
        public bool pushing_against_liftable;

        /// <summary>
        /// The current angle is saved as slope_angle_old before it is cleared, so the next
        /// horizontal pass can tell a new slope from a continuing one.
        /// </summary>
        public void Reset() {
            above = below = false;
            left = right = false;
            climbing_slope = false;
            descending_slope = false;
            pushing_against_liftable = false;
            slope_angle_old = slope_angle;
            slope_angle = 0f;
        }
    }

    /// <summary>
    /// Each frame the liftable closes 90 percent of the x gap to its follow point, with a gravity
    /// step of -15 × dt. Circles roll their sprite by the distance moved. The connection breaks
    /// after three airborne frames or when a distance limit is passed.
    /// </summary>
    void _STATE_FN_FollowGale() {
        float tgt_x = master_transform.position.x + _ideal_distance;
        // Example: master at 0, _ideal_distance 1.1875 and liftable at 1.0 give an x step of
        // 0.16875.
        movement_vector = new Vector3(0.9f * (tgt_x - _liftable_transform.position.x), -15f * Time.deltaTime, 0f);

        float lift_power = PT2.gale_interacter.stats.lift_power + 1f;
        float total_weight = MoveObstacles(ref movement_vector, true, lift_power, true);
        // The weight compared below is 6 for the four boulder kinds and 1 for everything else.
        // Example: a lift_power stat of 4 becomes 5, so boulders stay put.
        total_weight = _LiftableUnmovable() ? 6f : 1f;

        if (total_weight <= lift_power) {
            Move(movement_vector, this.standard_mask, true);

            //~~ ROTATE ~~
            if (_logic._is_box == false) {
                // Sprite roll equals the distance travelled divided by the circumference, times
                // 360. Example: radius 0.5 and 0.3927 travelled rotate the sprite 45 degrees
                // clockwise.
                float delta_x_position = _liftable_transform.position.x - _old_position.x;
                float circumference = 2f * _cc.radius * Mathf.PI;

                float distance_rotated = (delta_x_position / circumference) * 360f;
                _logic._sprite.transform.eulerAngles = new Vector3(0f, 0f, _logic._sprite.transform.eulerAngles.z - distance_rotated);
            }
        }
        // Saved even when nothing moved, so the next frame's roll only counts that frame's travel.
        _old_position = _liftable_transform.position;

        // The counter drops only when no ground is under the liftable and the nearest ground is
        // more than 0.3 away; any grounded frame restores it to 3.
        if (!collision_info.below && DistanceToGround() > 0.3f) {
            _frames_not_on_ground -= 1;
            if (_frames_not_on_ground <= 0) {
                if (_IsMovingOffLiftableIncline(movement_vector.x)) {
                    // Lifting by the negated gravity step cancels this frame's fall instead of
                    // breaking the connection.
                    Move(new Vector3(0f, -movement_vector.y, 0f), this.standard_mask, true);
                    return;
                }
                PT2.juicer.J_RotateSineWobble(_logic._sprite.transform, 0.25f, 5f);
                PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CONNECTION_BROKE);
                return;
            }

        } else {
            _frames_not_on_ground = 3;
        }

        // The same break test is used in CarriedByGale: either axis past its limit wobbles the
        // sprite and reports a broken connection.
        if (Mathf.Abs(master_transform.position.x - _liftable_transform.position.x) > break_connection_limit_x ||
              Mathf.Abs(master_transform.position.y - _liftable_transform.position.y) > break_connection_limit_y)
          {
             PT2.juicer.J_RotateSineWobble(_logic._sprite.transform, 0.25f, 5f);
             PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CONNECTION_BROKE);
        }
    }

    void _STATE_FN_RiseAboveGale() {
        // Target height is the master's y plus the offset set by SetBehavior. The step is capped
        // at 6 units per second; because Min keeps a negative gap, a liftable above the target
        // moves down.
        float total_traveled = master_transform.position.y + _ideal_distance;
        float distance_to_tgt = Mathf.Min(6f * Time.deltaTime, total_traveled - _liftable_transform.position.y);
        movement_vector = new Vector3(0f, distance_to_tgt, 0f);

        // Obstacles above are pushed with one less lift power, which can shrink or cancel the
        // upward step.
        MoveObstacles(ref movement_vector, false, PT2.gale_interacter.stats.lift_power - 1f, false);

        _old_position = _liftable_transform.position;

        Move(movement_vector, this.carried_mask, false);
        float delta_position = Vector2.Distance(_old_position, _liftable_transform.position);
        // A stall adds 60 × dt to timer on top of Update's dt, so at 60 frames per second about 30
        // stalled frames break the connection. timer is not reset when motion resumes.
        if (delta_position < 0.007f) {
            timer += 60f * Time.deltaTime;
            if (timer > 30f) {
                PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CONNECTION_BROKE);
                return;
            }
        }

        // Arrival is reported every frame the liftable is at or above the target height.
        if (_liftable_transform.position.y >= total_traveled) {
          PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_BOX_HIGH_ENUF);
        }
    }

    void _STATE_FN_GetOverGalesHead() {
        // Slides the liftable toward the master's x at up to 6 units per second. It reports
        // success on arrival within 0.05, and when stalled it reports success inside the x limit
        // and a broken connection outside it.
        float total_x_to_move = master_transform.position.x - _liftable_transform.position.x;
        float distance_to_move = Mathf.Min(6f * Time.deltaTime, Mathf.Abs(total_x_to_move));
        if (total_x_to_move > 0) {
          movement_vector = new Vector3(distance_to_move, 0f, 0f);
        } else {
          movement_vector = new Vector3(-distance_to_move, 0f, 0f);
        }

        MoveObstacles(ref movement_vector, true, PT2.gale_interacter.stats.lift_power, false);

        _old_position = _liftable_transform.position;

        Move(movement_vector, this.carried_mask, false);
        float delta_position = Vector2.Distance(_old_position, _liftable_transform.position);
        // A liftable already centred moves less than 0.007, so it takes this branch and, being
        // inside the limit, reports success.
        if (delta_position < 0.007f) {
            // Blocked! Force to break if in range
            if (Mathf.Abs(master_transform.position.x - _liftable_transform.position.x) <= break_connection_limit_x) {
              PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CARRY_SUCCESSFUL);
            } else {
              PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CONNECTION_BROKE);
            }

        } else if (Mathf.Abs(master_transform.position.x - _liftable_transform.position.x) < 0.05f) {
            // Top of GALE
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CARRY_SUCCESSFUL);
        }
    }

    void _STATE_FN_CarriedByGale() {
        // The target is the master's x and the master's y plus _ideal_distance. Without a speed
        // cap, 70 percent of the gap is covered each frame; for example, a gap of 0.2 gives a step
        // of 0.14.
        float x_to_tgt = master_transform.position.x - _liftable_transform.position.x;
        float y_to_tgt = master_transform.position.y - _liftable_transform.position.y;
        y_to_tgt += _ideal_distance;

        movement_vector = (0.7f * new Vector3(x_to_tgt, y_to_tgt, 0f));

        Move(movement_vector, carried_mask, false);
        if (Mathf.Abs(master_transform.position.x - _liftable_transform.position.x) > break_connection_limit_x ||
            Mathf.Abs(master_transform.position.y - _liftable_transform.position.y) > break_connection_limit_y) {
            PT2.juicer.J_RotateSineWobble(_logic._sprite.transform, 0.25f, 5f);
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CONNECTION_BROKE);

        } else if (!PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ON_GROUND)) {
            // While the master is airborne and the connection holds, special_logic is told on
            // every frame.
            _logic.special_logic.OUTSIDE_AirCarry();
        }
    }

    void _STATE_FN_GetAwayFromGalesHead() {
        float distance_to_move;
        // The remaining distance is how far the current centre spacing is from
        // break_connection_limit_x, whichever side the liftable is on.
        float distance_to_tgt = Mathf.Abs(Mathf.Abs(master_transform.position.x - _liftable_transform.position.x)
                                          - break_connection_limit_x);

        // The movement direction comes from the master's facing alone, not from which side of it
        // the liftable is on.
        if (this.master_transform.localScale.x > 0f) {
            distance_to_move = Mathf.Min(6f * Time.deltaTime, Mathf.Abs(distance_to_tgt));
        } else {
            distance_to_move = -Mathf.Min(6f * Time.deltaTime, Mathf.Abs(distance_to_tgt));
        }

        movement_vector = new Vector3(distance_to_move, 0f, 0f);

        MoveObstacles(ref movement_vector, true, PT2.gale_interacter.stats.lift_power, false);

        _old_position = _liftable_transform.position;

        Move(movement_vector, this.carried_mask, false);
        float delta_position = Vector2.Distance(_old_position, _liftable_transform.position);
        // A stall only counts after 0.4 seconds in this behavior, so the first frames cannot force
        // a drop; reaching the spacing within 0.025 asks for the normal drop.
        if (timer > 0.4f && delta_position < 0.007f) {
            // Blocked! Force drop!
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_DROPPING_PT2);
        } else if (Mathf.Abs(Mathf.Abs(master_transform.position.x - _liftable_transform.position.x)
                             - break_connection_limit_x) < 0.025f) {
            // Can drop
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_DROPPING_PT1);
        }
    }

    void _STATE_FN_DroppedByGale() {
        // Lowers the liftable at 6 units per second using carried_mask, so one-way platforms do
        // not stop it.
        movement_vector = new Vector3(0f, -6f * Time.deltaTime, 0f);

        _old_position = _liftable_transform.position;

        Move(movement_vector, carried_mask, false);
        float delta_position = Vector2.Distance(_old_position, _liftable_transform.position);
        // When the liftable can no longer descend, the second drop phase is requested and the
        // frame ends.
        if (delta_position < 0.007f) {
            // Blocked! Force to break to stop
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_DROPPING_PT2);
            return;
        }

        // Somehow we got ahead of the Gale within a limited time window
        // Happens when we start to drop and the Gale is moving directly to
        // catch it, need to override and fake a release
        Bounds bounds = _logic._is_box ? _bc.bounds : _cc.bounds;
        float liftable_min_y = bounds.min.y;
        float gale_ymin = master_transform.GetComponent<BoxCollider2D>().bounds.min.y;
        // A negative difference, with the liftable's bottom below the master's, also triggers the
        // release.
        if (liftable_min_y - gale_ymin < 0.25f) {
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_DROPPING_PT2);
        }
    }

    void _STATE_FN_QuickDrop() {
        // After 0.2 seconds the drop request is sent again on every following frame until the
        // behavior changes.
        if (timer > 0.2f) {
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_DROPPING_PT2);
        }
    }

    public float DistanceToGround(float distance_to_scan = 2f) {
      // Returns the smallest ground, liftable or one-way platform hit distance from six rays under
      // the liftable. The result is 2 when nothing is hit, and larger distances are also reported
      // as 2.
      int old_layer = _liftable_transform.gameObject.layer;
      _liftable_transform.gameObject.layer = GL.num_layer_IGNORE;

      HashSet<RaycastHit2D> ground_hits;
      // Boxes cast across their bottom edge from freshly updated origins; circles use GL's circle
      // cast with the arguments 200 and 340.
      if (_logic._is_box) {
        UpdateRaycastOrigins();
        ground_hits = GL.C_CastMultiRaysAll_RaycastHit2D(_raycast_origins.bottom_left,
                                                         _raycast_origins.bottom_right,
                                                         -2f * Vector2.up, GL.mask_GROUND_LIFTABLE_OWP, 6);

      } else {
        ground_hits = GL.C_CastMultiRaysCircleAll(_cc, 200f, 340f,
                                            -2f * Vector2.up, GL.mask_GROUND_LIFTABLE_OWP, 6);
      }

      _liftable_transform.gameObject.layer = old_layer;

      if (ground_hits.Count == 0) {
        return 2f;
      }

      float min = 2f;
      foreach (RaycastHit2D ground_hit in ground_hits) {
        if (ground_hit.distance < min) {
          min = ground_hit.distance;
        }
      }
      return min;
    }

    /// <summary>
    /// Only the four boulder kinds count as unmovable; FollowGale gives them a weight of 6.
    /// </summary>
    bool _LiftableUnmovable() {
        if ((_logic._what == BoxLogic.WHAT.P1_BOULDER_L_BLUE) ||
            (_logic._what == BoxLogic.WHAT.P1_BOULDER_L_BROWN) ||
            (_logic._what == BoxLogic.WHAT.P1_BOULDER_S_BROWN) ||
            (_logic._what == BoxLogic.WHAT.P1_BOULDER_S_BLUE)) {
            return true;
        }

        return false;
    }
}
