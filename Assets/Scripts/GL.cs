using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's static helper library: physics layer numbers and the masks built from them, tags,
/// sorting layers, colours (hex strings, as the particle and juice calls take them), text
/// separators, and the helper families: M_ maths, C_ collision casts and geometry, E_ environment
/// effects (sight boxes, alerts, water splashes, footsteps), EQ_ easing curves, D_ debug drawing
/// and P_ parsing.
/// </summary>
public static class GL {

	//----------------------------------------------------------------
	// physics layers
	//----------------------------------------------------------------

	// Unity's built-in layers keep their numbers: 0 Default, 2 Ignore Raycast, 4 Water. The casts
	// leave out IGNORE unless asked, which is why movers park themselves there while they cast.
	public const int num_layer_DEFAULT			= 0;
	public const int num_layer_IGNORE			= 2;
	public const int num_layer_WATER			= 4;
	// the game's own layers
	public const int num_layer_GROUND			= 8;
	public const int num_layer_ONEWAYPLATFORM	= 9;
	public const int num_layer_PLAYER			= 10;
	public const int num_layer_ENEMY			= 11;
	public const int num_layer_LIFTABLE			= 12;
	public const int num_layer_HITBOX			= 13;
	public const int num_layer_HURTBOX			= 14;
	public const int num_layer_LADDER			= 15;
	public const int num_layer_NPC				= 16;
	public const int num_layer_INTERACTIVE		= 17;
	public const int num_layer_INTERACTER		= 18;
	public const int num_layer_PICKUP			= 19;
	public const int num_layer_LOOT				= 20;
	public const int num_layer_DEAD				= 21;
	public const int num_layer_DEADRESTED		= 22;	// resting carcasses, and fish (they must pass the water collider)
	public const int num_layer_AIZone			= 23;
	public const int num_layer_SongField		= 24;
	public const int num_layer_CUSTOMPARTICLE	= 25;
	public const int num_layer_FISHLURE			= 26;
	public const int num_layer_LISTENERS		= 27;
	public const int num_layer_LIT_OBJECT		= 28;
	public const int num_layer_SEPARATE_GUI		= 29;

	//----------------------------------------------------------------
	// layer masks (1 << layer, OR-ed in the order the name lists them)
	//----------------------------------------------------------------

	public const int mask_GROUND			= 1 << num_layer_GROUND;
	public const int mask_OWP				= 1 << num_layer_ONEWAYPLATFORM;
	public const int mask_PLAYER			= 1 << num_layer_PLAYER;
	public const int mask_ENEMY				= 1 << num_layer_ENEMY;
	public const int mask_LIFTABLE			= 1 << num_layer_LIFTABLE;
	public const int mask_HITBOX			= 1 << num_layer_HITBOX;
	public const int mask_HURTBOX			= 1 << num_layer_HURTBOX;
	public const int mask_LADDER			= 1 << num_layer_LADDER;
	public const int mask_NPC				= 1 << num_layer_NPC;
	public const int mask_LOOT				= 1 << num_layer_LOOT;
	public const int mask_WATER				= 1 << num_layer_WATER;
	public const int mask_AIZone			= 1 << num_layer_AIZone;
	public const int mask_SongField			= 1 << num_layer_SongField;
	public const int mask_CUSTOMPARTICLE	= 1 << num_layer_CUSTOMPARTICLE;
	public const int mask_FISH_LURE			= 1 << num_layer_FISHLURE;
	public const int mask_LIT_OBJECT		= 1 << num_layer_LIT_OBJECT;

	public const int mask_AIZone_GROUND						= mask_AIZone | mask_GROUND;
	public const int mask_GROUND_OWP						= mask_GROUND | mask_OWP;
	public const int mask_GROUND_PLAYER						= mask_GROUND | mask_PLAYER;
	public const int mask_GROUND_LIFTABLE					= mask_GROUND | mask_LIFTABLE;
	public const int mask_GROUND_LIFTABLE_ENEMY				= mask_GROUND | mask_LIFTABLE | mask_ENEMY;
	public const int mask_GROUND_LIFTABLE_OWP				= mask_GROUND | mask_LIFTABLE | mask_OWP;
	public const int mask_GROUND_LIFTABLE_OWP_ENEMY			= mask_GROUND | mask_LIFTABLE | mask_OWP | mask_ENEMY;
	public const int mask_GROUND_LIFTABLE_PLAYER			= mask_GROUND | mask_LIFTABLE | mask_PLAYER;
	public const int mask_GROUND_LIFTABLE_PLAYER_ENEMY		= mask_GROUND | mask_LIFTABLE | mask_PLAYER | mask_ENEMY;
	public const int mask_LIFTABLE_ENEMY					= mask_LIFTABLE | mask_ENEMY;
	public const int mask_NPC_INTERACTIVE					= mask_NPC | (1 << num_layer_INTERACTIVE);
	public const int mask_PLAYER_ENEMY						= mask_PLAYER | mask_ENEMY;
	public const int mask_PLAYER_LIFTABLE					= mask_PLAYER | mask_LIFTABLE;
	public const int mask_PLAYER_ENEMY_LIFTABLE				= mask_PLAYER | mask_ENEMY | mask_LIFTABLE;
	public const int mask_PLAYER_LIFT_ENEMY_HITBOX			= mask_PLAYER | mask_LIFTABLE | mask_ENEMY | mask_HITBOX;

	//----------------------------------------------------------------
	// tags
	//----------------------------------------------------------------

	public const string tag_untagged		= "Untagged";
	public const string tag_player			= "Player";
	public const string tag_player_injured	= "player_injured";	// player passes through enemies
	public const string tag_enemy_ghost		= "enemy_ghost";	// enemy bodies others pass through
	public const string tag_enemy_pass		= "enemy_pass";
	public const string tag_enemy_wall		= "enemy_wall";		// enemy bodies that stop movers like a wall
	public const string tag_ignore			= "ignore";
	public const string tag_loot			= "loot";
	public const string tag_special_bucket	= "special_bucket";
	public const string tag_dandy_puff		= "dandy_puff";

	// Enemy bodies an overhead (standing up, headbutt) check does not count as blocking.
	public static readonly string[] overhead_collisions_to_ignore = new string[] { tag_enemy_ghost, tag_enemy_pass };

	//----------------------------------------------------------------
	// sorting layers, back to front (ids from the renderer's name table)
	//----------------------------------------------------------------

	public static readonly int sort_layer_back_parallax		= SortingLayer.NameToID("back_parallax");
	public static readonly int sort_layer_bg_tiles			= SortingLayer.NameToID("bg_tiles");
	public static readonly int sort_layer_game_objects		= SortingLayer.NameToID("game_objects");
	public static readonly int sort_layer_fg_tiles			= SortingLayer.NameToID("fg_tiles");
	public static readonly int sort_layer_fg_effects		= SortingLayer.NameToID("fg_effects");
	public static readonly int sort_layer_front_parallax	= SortingLayer.NameToID("front_parallax");
	public static readonly int sort_layer_ui_elements		= SortingLayer.NameToID("ui_elements");

	//----------------------------------------------------------------
	// colours: hex strings for the string colour parameters, Color for the hud
	//----------------------------------------------------------------

	public const string white_color		= "ffffff";
	public const string black_color		= "000000";
	public const string red_color		= "ff0000";		// the GIS "Cred"
	public const string green_color		= "3cb878";		// the GIS "Cgreen"
	public const string orange_color	= "f7941d";		// the GIS "Corange"
	public const string cyan_color		= "00ffff";
	public const string yellow_color	= "ffff00";
	public static readonly Color color_UI_blue		= C_HexToColor("6cfafc");
	public static readonly Color color_UI_yellow	= C_HexToColor("ffd800");

	//----------------------------------------------------------------
	// text separators (item commands are "A;B,1,2;SIZE=0.8")
	//----------------------------------------------------------------

	public static readonly char[] COMMA_SEPARATOR		= new char[] { ',' };
	public static readonly char[] SEMICOLON_SEPARATOR	= new char[] { ';' };
	public static readonly char[] EQUALS_SEPARATOR		= new char[] { '=' };

	//----------------------------------------------------------------
	// misc
	//----------------------------------------------------------------

	// Every animator drives its state machine through one int parameter named "anim".
	public static readonly int anim			= Animator.StringToHash("anim");
	public static readonly int anim_state	= anim;

	public static readonly Vector3 flipped_x			= new Vector3(-1f, 1f, 1f);
	public static readonly Vector3 flipped_y			= new Vector3(1f, -1f, 1f);
	public static readonly Vector3 POLY_VECTOR_SCALE	= new Vector3(1f, -1f, 1f);	// y-axis down in TILED

	public static class SOUND {
		// channel classes of the global sfx players (4th argument of PlayGlobalCommonSfx; 1 is
		// used for movement sounds such as footsteps and landings)
		public static class ID_CLASS {
			public const int DEFAULT	= 0;
			public const int COMBAT		= 2;
		}
	}

	// gun animator states (set on GL.anim)
	public enum GUN_ANIM_TYPE {
		P1_BULKY_TURRET,
		P1_EASY_TURRET,
	}

	// CustomParticleLogic.SetMotion_CustomTweens tween types: UP is the one-sided "flourish" that
	// grows to full scale and holds.
	public enum TREND_DIRECTION {
		UP = 5,
	}

	//----------------------------------------------------------------
	// sorting helpers
	//----------------------------------------------------------------

	/// <summary>
	/// Applies a sort format "layer,order" (e.g. "game_objects,47") to a renderer.
	/// </summary>
	public static void ResolveSpriteRenderOrder(Renderer _sprite, string sort_order) {
		string[] parts = sort_order.Split(COMMA_SEPARATOR);
		_sprite.sortingLayerName = parts[0].Trim();
		if (parts.Length > 1) {
			_sprite.sortingOrder = int.Parse(parts[1].Trim());
		}
	}

	public static int ConvertSortLayerNameToID(string sort_layer_name) {
		return SortingLayer.NameToID(sort_layer_name);
	}

	// Each call hands out the next order of a ten-wide band, so overlapping objects spawned one
	// after another do not share an order.
	static int _sort_order_counter = 0;

	static string _NextSortOrder(string layer_name, int band_start) {
		_sort_order_counter = (_sort_order_counter + 1) % 10;
		return layer_name + "," + (band_start + _sort_order_counter);
	}

	public static string M_CreateSortOrder_GameObjects40s() {
		return _NextSortOrder("game_objects", 40);
	}

	public static string M_CreateSortOrder_GameObjects30s() {
		return _NextSortOrder("game_objects", 30);
	}

	public static string M_CreateSortOrder_AnyLayer(string layer_name) {
		return _NextSortOrder(layer_name, 40);
	}

	public static string M_CreateSortOrder_AnyLayer60s(string layer_name) {
		return _NextSortOrder(layer_name, 60);
	}

	public static float SecsSinceLevelLoaded() {
		return Time.time - LevelBuildLogic.time_level_loaded;
	}

	public static T[] SubArray<T>(T[] data, int index, int length) {
		T[] result = new T[length];
		System.Array.Copy(data, index, result, 0, length);
		return result;
	}

	//----------------------------------------------------------------
	// M_ maths
	//----------------------------------------------------------------

	public static float M_RandomPitch(float base_pitch = 1f, float variance = 0.1f) {
		return base_pitch + UnityEngine.Random.Range(-variance, variance);
	}

	// Angle in degrees, 0 = right, counter-clockwise, in [0, 360).
	public static float M_Vector2ToAngle(Vector2 vector) {
		float angle = Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;
		return angle < 0f ? angle + 360f : angle;
	}

	public static Vector2 M_AngleToVector2(float angle, float magnitude = 1f) {
		float rad = angle * Mathf.Deg2Rad;
		return new Vector2(magnitude * Mathf.Cos(rad), magnitude * Mathf.Sin(rad));
	}

	/// <summary>
	/// Sector of the angle when the circle is cut into num_sectors equal parts, each centred on a
	/// multiple of 360/num_sectors: with 8, sector 0 is right, 2 up, 4 left and 6 down.
	/// </summary>
	public static int M_AngleToQuadrant(float angle, int num_sectors) {
		float width = 360f / num_sectors;
		float a = M_PositiveFloatMod(angle + width / 2f, 360f);
		return Mathf.FloorToInt(a / width) % num_sectors;
	}

	// Mirror across the vertical axis (x flipped): the angle a flipped parent shows for a local one.
	public static float M_MirrorAngle_X_axis(float angle) {
		return M_PositiveFloatMod(180f - angle, 360f);
	}

	// Mirror across the horizontal axis (y flipped).
	public static float M_MirrorAngle_X_axis2(float angle) {
		return M_PositiveFloatMod(-angle, 360f);
	}

	public static float M_PositiveFloatMod(float value, float mod) {
		float r = value % mod;
		return r < 0f ? r + mod : r;
	}

	// True when value is within range of center.
	public static bool M_InRange(float center, float range, float value) {
		return Mathf.Abs(value - center) <= range;
	}

	public static Vector3 M_GetPointOnCircle(Vector3 center, float radius, float angle) {
		Vector2 v = M_AngleToVector2(angle, radius);
		return new Vector3(center.x + v.x, center.y + v.y, center.z);
	}

	// A random point within +-deviation of the position on each axis.
	public static Vector3 M_GetLocationWithDevi(Vector3 position, Vector2 deviation) {
		return new Vector3(position.x + UnityEngine.Random.Range(-deviation.x, deviation.x),
		                   position.y + UnityEngine.Random.Range(-deviation.y, deviation.y),
		                   position.z);
	}

	/// <summary>
	/// A random direction; the length is random up to magnitude, or exactly magnitude when
	/// on_circle is set.
	/// </summary>
	public static Vector2 M_GetRandomVec2(float magnitude, bool on_circle = false) {
		float length = on_circle ? magnitude : magnitude * Mathf.Sqrt(UnityEngine.Random.value);
		return M_AngleToVector2(360f * UnityEngine.Random.value, length);
	}

	public static Vector3 M_GetRandomVec3(float magnitude, bool on_circle = false) {
		return M_Vec2ToVec3(M_GetRandomVec2(magnitude, on_circle));
	}

	public static Vector3 M_Vec2ToVec3(Vector2 vector) {
		return new Vector3(vector.x, vector.y, 0f);
	}

	// Unit vector (zero stays zero).
	public static Vector2 M_Vector2MakeSum1(Vector2 vector) {
		return vector.normalized;
	}

	public static Vector3 M_Vector3MakeSum1(Vector3 vector) {
		return vector.normalized;
	}

	// Steers a velocity toward a target velocity by the given fraction of the difference.
	public static Vector3 M_Vec2VelocityChange(Vector2 current, Vector2 target, float rate) {
		return M_Vec2ToVec3(current + (target - current) * rate);
	}

	/// <summary>
	/// Launch velocity that reaches target from origin under gravity (negative, units/s²), flying
	/// horizontally at initial_speed: slow speeds lob high, fast ones throw flat.
	/// </summary>
	public static Vector2 M_CalculateProjectileArcVelocity(Vector3 origin, Vector3 target, float initial_speed, float gravity) {
		float dx = target.x - origin.x;
		float dy = target.y - origin.y;
		float speed = Mathf.Max(Mathf.Abs(initial_speed), 0.01f);
		float time = Mathf.Max(Mathf.Abs(dx) / speed, 0.1f);
		return new Vector2(dx / time, dy / time - 0.5f * gravity * time);
	}

	/// <summary>
	/// Where a box stands: num_rays rays down from its bottom edge (inset by skin) look distance
	/// deep for ground, liftables or platforms; returns a point just above the nearest hit, or the
	/// bottom centre when nothing is below.
	/// </summary>
	public static Vector3 M_FootstepFinder(Bounds bounds, int num_rays, float distance, float skin) {
		Vector2 start = new Vector2(bounds.min.x + skin, bounds.min.y + skin);
		Vector2 end = new Vector2(bounds.max.x - skin, bounds.min.y + skin);
		RaycastHit2D hit = C_CastMultiRays(start, end, distance * Vector2.down, mask_GROUND_LIFTABLE_OWP, num_rays);
		if (hit) {
			return new Vector3(hit.point.x, hit.point.y + skin, 0f);
		}
		return new Vector3(bounds.center.x, bounds.min.y, 0f);
	}

	//----------------------------------------------------------------
	// EQ_ easing (t: time, b: start value, c: change, d: duration)
	//----------------------------------------------------------------

	public static float EQ_EaseInQuad(float t, float b, float c, float d) {
		t /= d;
		return c * t * t + b;
	}

	public static float EQ_EaseOutQuad(float t, float b, float c, float d) {
		t /= d;
		return -c * t * (t - 2f) + b;
	}

	public static float EQ_EaseInOutQuad(float t, float b, float c, float d) {
		t /= d / 2f;
		if (t < 1f) {
			return c / 2f * t * t + b;
		}
		t--;
		return -c / 2f * (t * (t - 2f) - 1f) + b;
	}

	public static float EQ_EaseInOutCirc(float t, float b, float c, float d) {
		t /= d / 2f;
		if (t < 1f) {
			return -c / 2f * (Mathf.Sqrt(Mathf.Max(0f, 1f - t * t)) - 1f) + b;
		}
		t -= 2f;
		return c / 2f * (Mathf.Sqrt(Mathf.Max(0f, 1f - t * t)) + 1f) + b;
	}

	// 0 -> 1 -> 0 over the duration.
	public static float EQ_SineBackAndForth(float t, float d) {
		return Mathf.Sin(t / d * Mathf.PI);
	}

	//----------------------------------------------------------------
	// C_ colours and geometry
	//----------------------------------------------------------------

	/// <summary>
	/// "rrggbb" (or "rrggbbaa", a leading '#' allowed) to a Color; alpha 0-255 overrides the hex
	/// alpha, which defaults to opaque.
	/// </summary>
	public static Color C_HexToColor(string hex, int? alpha = null) {
		string h = hex.Trim().TrimStart('#');
		byte r = System.Convert.ToByte(h.Substring(0, 2), 16);
		byte g = System.Convert.ToByte(h.Substring(2, 2), 16);
		byte b = System.Convert.ToByte(h.Substring(4, 2), 16);
		int a = h.Length >= 8 ? System.Convert.ToByte(h.Substring(6, 2), 16) : 255;
		if (alpha.HasValue) {
			a = Mathf.Clamp(alpha.Value, 0, 255);
		}
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}

	// Each channel moved by up to +-variance, alpha kept.
	public static Color C_GetNearbyColor(Color color, float variance) {
		return new Color(Mathf.Clamp01(color.r + UnityEngine.Random.Range(-variance, variance)),
		                 Mathf.Clamp01(color.g + UnityEngine.Random.Range(-variance, variance)),
		                 Mathf.Clamp01(color.b + UnityEngine.Random.Range(-variance, variance)),
		                 color.a);
	}

	public static Vector2 C_GetVector2FromAngle(float angle, float magnitude) {
		return M_AngleToVector2(angle, magnitude);
	}

	// World corner of a box (right: max x, top: max y) plus an offset.
	public static Vector2 C_GetBoxCorner(BoxCollider2D box, bool right, bool top, float offset_x = 0f, float offset_y = 0f) {
		Bounds b = box.bounds;
		return new Vector2((right ? b.max.x : b.min.x) + offset_x, (top ? b.max.y : b.min.y) + offset_y);
	}

	// Share (0-1) of the object's bounds that lies inside the water's bounds.
	public static float C_GetWaterSubmersionPercent(Bounds obj, Bounds water) {
		float w = Mathf.Min(obj.max.x, water.max.x) - Mathf.Max(obj.min.x, water.min.x);
		float h = Mathf.Min(obj.max.y, water.max.y) - Mathf.Max(obj.min.y, water.min.y);
		if (w <= 0f || h <= 0f) {
			return 0f;
		}
		float area = obj.size.x * obj.size.y;
		if (area <= 0f) {
			return 1f;
		}
		return Mathf.Clamp01(w * h / area);
	}

	// Moves the transform a fraction of the way to the destination (local position if asked).
	public static void C_ElasticMoveTransform(Transform transform, Vector3 destination, float elasticity = 0.1f, bool use_local_position = false) {
		if (use_local_position) {
			transform.localPosition = Vector3.Lerp(transform.localPosition, destination, elasticity);
		} else {
			transform.position = Vector3.Lerp(transform.position, destination, elasticity);
		}
	}

	// Moves at speed units/s toward the destination; returns the distance still to go.
	public static float C_MoveTowards(Transform transform, Vector3 destination, float speed) {
		transform.position = Vector3.MoveTowards(transform.position, destination, speed * Time.deltaTime);
		return Vector3.Distance(transform.position, destination);
	}

	//----------------------------------------------------------------
	// C_ collision casts
	//----------------------------------------------------------------

	static Vector2 _RayOrigin(Vector2 start, Vector2 end, int i, int num_rays) {
		return num_rays <= 1 ? start : Vector2.Lerp(start, end, i / (float)(num_rays - 1));
	}

	/// <summary>
	/// num_rays rays spread evenly from start to end, each cast along cast_vec (its length is the
	/// distance). Returns the nearest hit, or an empty hit.
	/// </summary>
	public static RaycastHit2D C_CastMultiRays(Vector2 start, Vector2 end, Vector2 cast_vec, int mask, int num_rays = 3) {
		RaycastHit2D nearest = default(RaycastHit2D);
		float distance = cast_vec.magnitude;
		Vector2 dir = cast_vec.normalized;
		for (int i = 0; i < num_rays; i++) {
			RaycastHit2D hit = Physics2D.Raycast(_RayOrigin(start, end, i, num_rays), dir, distance, mask);
			if (hit && (!nearest || hit.distance < nearest.distance)) {
				nearest = hit;
			}
		}
		return nearest;
	}

	// The same rays, every ray's hit kept; debug_draw shows the rays.
	public static HashSet<RaycastHit2D> C_CastMultiRaysAll_RaycastHit2D(Vector2 start, Vector2 end, Vector2 cast_vec, int mask, int num_rays, string debug_color = white_color, bool debug_draw = false) {
		HashSet<RaycastHit2D> hits = new HashSet<RaycastHit2D>();
		float distance = cast_vec.magnitude;
		Vector2 dir = cast_vec.normalized;
		for (int i = 0; i < num_rays; i++) {
			Vector2 origin = _RayOrigin(start, end, i, num_rays);
			RaycastHit2D hit = Physics2D.Raycast(origin, dir, distance, mask);
			if (hit) {
				hits.Add(hit);
			}
			if (debug_draw) {
				Debug.DrawLine(origin, origin + cast_vec, C_HexToColor(debug_color));
			}
		}
		return hits;
	}

	// Rays from a circle's rim between two angles (degrees), each cast along cast_vec.
	public static HashSet<RaycastHit2D> C_CastMultiRaysCircleAll(CircleCollider2D circle, float start_angle, float end_angle, Vector2 cast_vec, int mask, int num_rays) {
		HashSet<RaycastHit2D> hits = new HashSet<RaycastHit2D>();
		Bounds b = circle.bounds;
		float distance = cast_vec.magnitude;
		Vector2 dir = cast_vec.normalized;
		for (int i = 0; i < num_rays; i++) {
			float angle = num_rays <= 1 ? start_angle : Mathf.Lerp(start_angle, end_angle, i / (float)(num_rays - 1));
			RaycastHit2D hit = Physics2D.Raycast(M_GetPointOnCircle(b.center, b.extents.x, angle), dir, distance, mask);
			if (hit) {
				hits.Add(hit);
			}
		}
		return hits;
	}

	static Vector2 _BoundsCorner(Bounds b, bool left, bool top) {
		return new Vector2(left ? b.min.x : b.max.x, top ? b.max.y : b.min.y);
	}

	/// <summary>
	/// Rays along one edge of the bounds, from corner A (a_left, a_top) to corner B, cast along
	/// cast_vec; returns every object hit.
	/// </summary>
	public static HashSet<GameObject> C_CastRaysAllByBounds(Bounds bounds, bool a_left, bool a_top, bool b_left, bool b_top, Vector2 cast_vec, int mask) {
		HashSet<GameObject> found = new HashSet<GameObject>();
		Vector2 a = _BoundsCorner(bounds, a_left, a_top);
		Vector2 b = _BoundsCorner(bounds, b_left, b_top);
		int num_rays = Mathf.Max(2, Mathf.CeilToInt(Vector2.Distance(a, b) / 0.25f) + 1);
		float distance = cast_vec.magnitude;
		Vector2 dir = cast_vec.normalized;
		for (int i = 0; i < num_rays; i++) {
			RaycastHit2D hit = Physics2D.Raycast(_RayOrigin(a, b, i, num_rays), dir, distance, mask);
			if (hit) {
				found.Add(hit.collider.gameObject);
			}
		}
		return found;
	}

	/// <summary>
	/// From the box, gathers the colliders in the box's bounds moved by scan_vec (inset on every
	/// side, negative widens), then the same from each of those, depth levels deep: the pile
	/// riding on (or pushed by) the box.
	/// </summary>
	public static HashSet<Collider2D> C_RecursiveBoxGrab(BoxCollider2D box, Vector2 scan_vec, int mask, float inset, int depth) {
		HashSet<Collider2D> grabbed = new HashSet<Collider2D>();
		List<Collider2D> level = new List<Collider2D> { box };
		for (int d = 0; d < depth && level.Count > 0; d++) {
			List<Collider2D> next = new List<Collider2D>();
			foreach (Collider2D source in level) {
				Bounds b = source.bounds;
				Vector2 min = new Vector2(b.min.x + inset + scan_vec.x, b.min.y + inset + scan_vec.y);
				Vector2 max = new Vector2(b.max.x - inset + scan_vec.x, b.max.y - inset + scan_vec.y);
				foreach (Collider2D col in Physics2D.OverlapAreaAll(min, max, mask)) {
					if (col != box && grabbed.Add(col)) {
						next.Add(col);
					}
				}
			}
			level = next;
		}
		return grabbed;
	}

	// True when some collider of mask, other than enemies tagged with ignore_tags, overlaps the area.
	static bool _AreaBlocked(Vector2 min, Vector2 max, int mask, string[] ignore_tags) {
		foreach (Collider2D col in Physics2D.OverlapAreaAll(min, max, mask)) {
			if (ignore_tags != null && System.Array.IndexOf(ignore_tags, col.tag) >= 0) {
				continue;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Would a box of this size and offset at position (drawn in by margin on every side) touch
	/// nothing of mask? Colliders tagged with one of ignore_tags do not count.
	/// </summary>
	public static bool C_PlatboxWillNotCollide(Vector3 position, Vector2 size, Vector2 offset, int mask, float margin, string[] ignore_tags) {
		Vector2 center = new Vector2(position.x + offset.x, position.y + offset.y);
		Vector2 half = new Vector2(size.x / 2f - margin, size.y / 2f - margin);
		return !_AreaBlocked(center - half, center + half, mask, ignore_tags);
	}

	/// <summary>
	/// Grows (or reshapes) a platbox to size/offset only where it fits: the new box, drawn in by
	/// skin, must be clear of mask_sides | mask_above, and any part reaching below the old bottom
	/// clear of mask_below (which may add one-way platforms). When it does not fit in place and
	/// can_shift is set, the body is moved up, down, left or right in steps of step up to
	/// max_shift to make room. Otherwise the box keeps its old size (the caller retries).
	/// </summary>
	public static void C_SetHitbox(BoxCollider2D box, Vector2 size, Vector2 offset, int mask_sides, int mask_below, int mask_above, float max_shift, float skin, float step, bool can_shift) {
		Transform t = box.transform;
		Vector3 scale = t.lossyScale;
		Vector2 center = new Vector2(t.position.x + offset.x * scale.x, t.position.y + offset.y * scale.y);
		Vector2 half = new Vector2(Mathf.Abs(size.x * scale.x) / 2f, Mathf.Abs(size.y * scale.y) / 2f);
		float old_bottom = box.bounds.min.y;
		int mask_body = mask_sides | mask_above;

		List<Vector2> shifts = new List<Vector2> { Vector2.zero };
		if (can_shift && step > 0f) {
			for (float d = step; d <= max_shift + 0.0001f; d += step) {
				shifts.Add(new Vector2(0f, d));
				shifts.Add(new Vector2(0f, -d));
				shifts.Add(new Vector2(-d, 0f));
				shifts.Add(new Vector2(d, 0f));
			}
		}
		foreach (Vector2 shift in shifts) {
			Vector2 min = center + shift - half + new Vector2(skin, skin);
			Vector2 max = center + shift + half - new Vector2(skin, skin);
			if (_AreaBlocked(min, max, mask_body, overhead_collisions_to_ignore)) {
				continue;
			}
			if (min.y < old_bottom && _AreaBlocked(min, new Vector2(max.x, Mathf.Min(old_bottom, max.y)), mask_below, overhead_collisions_to_ignore)) {
				continue;
			}
			t.position = new Vector3(t.position.x + shift.x, t.position.y + shift.y, t.position.z);
			box.size = size;
			box.offset = offset;
			return;
		}
	}

	/// <summary>
	/// Pushes a box that overlaps mask (by more than a hair) out by the shortest move found,
	/// trying up first, then left, right and down, up to one unit.
	/// </summary>
	public static void C_UnstickPlatbox(BoxCollider2D box, int mask) {
		Bounds b = box.bounds;
		Vector2 min = new Vector2(b.min.x + 0.05f, b.min.y + 0.01f);
		Vector2 max = new Vector2(b.max.x - 0.05f, b.max.y - 0.01f);
		if (!Physics2D.OverlapArea(min, max, mask)) {
			return;
		}
		Vector2[] dirs = { Vector2.up, Vector2.left, Vector2.right, Vector2.down };
		for (float d = 0.01f; d <= 1f; d += 0.01f) {
			foreach (Vector2 dir in dirs) {
				Vector2 shift = d * dir;
				if (!Physics2D.OverlapArea(min + shift, max + shift, mask)) {
					Transform t = box.transform;
					t.position = new Vector3(t.position.x + shift.x, t.position.y + shift.y, t.position.z);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Distances to the first surface of mask along the velocity's horizontal and vertical
	/// directions (each at most max_distance).
	/// </summary>
	public static Vector2 C_ScanXY_ForSurface(Vector3 position, Vector2 velocity, int mask, int max_distance) {
		RaycastHit2D hit_x = Physics2D.Raycast(position, new Vector2(Mathf.Sign(velocity.x), 0f), max_distance, mask);
		RaycastHit2D hit_y = Physics2D.Raycast(position, new Vector2(0f, Mathf.Sign(velocity.y)), max_distance, mask);
		return new Vector2(hit_x ? hit_x.distance : max_distance, hit_y ? hit_y.distance : max_distance);
	}

	//----------------------------------------------------------------
	// E_ environment
	//----------------------------------------------------------------

	// Corners of a sight box of size dim beside p: reaching dim.x left/right or dim.y up/down,
	// centred on p across; LEFT_N_RIGHT reaches dim.x to both sides, NONE is centred on p.
	static void _SightBoxArea(Vector3 p, Vector2 dim, DIRECTION dir, out Vector2 min, out Vector2 max) {
		float hx = dim.x / 2f, hy = dim.y / 2f;
		switch (dir) {
		case DIRECTION.RIGHT:			min = new Vector2(p.x, p.y - hy);			max = new Vector2(p.x + dim.x, p.y + hy);	break;
		case DIRECTION.LEFT:			min = new Vector2(p.x - dim.x, p.y - hy);	max = new Vector2(p.x, p.y + hy);			break;
		case DIRECTION.UP:				min = new Vector2(p.x - hx, p.y);			max = new Vector2(p.x + hx, p.y + dim.y);	break;
		case DIRECTION.DOWN:			min = new Vector2(p.x - hx, p.y - dim.y);	max = new Vector2(p.x + hx, p.y);			break;
		case DIRECTION.LEFT_N_RIGHT:	min = new Vector2(p.x - dim.x, p.y - hy);	max = new Vector2(p.x + dim.x, p.y + hy);	break;
		default:						min = new Vector2(p.x - hx, p.y - hy);		max = new Vector2(p.x + hx, p.y + hy);		break;
		}
	}

	// First collider of mask inside the sight box, or null.
	public static Collider2D E_SightBox(Vector3 p, Vector2 dim, DIRECTION dir, int mask) {
		Vector2 min, max;
		_SightBoxArea(p, dim, dir, out min, out max);
		return Physics2D.OverlapArea(min, max, mask);
	}

	public static Collider2D[] E_SightBoxAll(Vector3 p, Vector2 dim, DIRECTION dir, int mask) {
		Vector2 min, max;
		_SightBoxArea(p, dim, dir, out min, out max);
		return Physics2D.OverlapAreaAll(min, max, mask);
	}

	// True when something of mask lies on the line of sight.
	public static bool E_ObstacleBlockingSight(Vector3 viewer, Vector3 target, int mask) {
		return Physics2D.Linecast(viewer, target, mask);
	}

	/// <summary>
	/// Sends message_id (InformEvent) to every enemy whose body or hurtbox lies in a box of size
	/// range centred on position. Each enemy hears it once, the sender included.
	/// </summary>
	public static void E_AlertNearbyAllies(int message_id, Vector3 position, Vector2 range) {
		Vector2 half = range / 2f;
		Vector2 center = position;
		HashSet<GameObject> informed = new HashSet<GameObject>();
		foreach (Collider2D col in Physics2D.OverlapAreaAll(center - half, center + half, mask_ENEMY | mask_HURTBOX)) {
			GameObject ally = col.gameObject;
			Hurtbox hurtbox = col.GetComponent<Hurtbox>();
			if (hurtbox != null && hurtbox.logic_holder != null) {
				ally = hurtbox.logic_holder.gameObject;
			}
			bool is_enemy = ally.layer == num_layer_ENEMY || ally.tag == tag_enemy_ghost || ally.tag == tag_enemy_pass || ally.tag == tag_enemy_wall;
			if (!is_enemy || !informed.Add(ally)) {
				continue;
			}
			IMessageInterface listener = ally.GetComponent(typeof(IMessageInterface)) as IMessageInterface;
			if (listener != null) {
				listener.InformEvent(message_id);
			}
		}
	}

	/// <summary>
	/// Which corners of the bounds (moved by offset, drawn in by inset) sit inside mask, one bit
	/// each: 1 bottom-left, 2 bottom-right, 4 top-left, 8 top-right; 15 means all four.
	/// </summary>
	public static int E_CornersResideInMaskCheck(Bounds bounds, Vector2 offset, int mask, float inset = 0f) {
		float left = bounds.min.x + inset + offset.x, right = bounds.max.x - inset + offset.x;
		float bottom = bounds.min.y + inset + offset.y, top = bounds.max.y - inset + offset.y;
		int result = 0;
		if (Physics2D.OverlapPoint(new Vector2(left, bottom), mask)) { result |= 1; }
		if (Physics2D.OverlapPoint(new Vector2(right, bottom), mask)) { result |= 2; }
		if (Physics2D.OverlapPoint(new Vector2(left, top), mask)) { result |= 4; }
		if (Physics2D.OverlapPoint(new Vector2(right, top), mask)) { result |= 8; }
		return result;
	}

	// The water body met by a vertical probe search_height above and below position: its surface
	// point above position, and its splash colour.
	static bool _FindWater(Vector3 position, float search_height, out Vector3 surface, ref string splash_color) {
		surface = position;
		Vector2 min = new Vector2(position.x - 0.01f, position.y - search_height);
		Vector2 max = new Vector2(position.x + 0.01f, position.y + search_height);
		Collider2D water = null;
		foreach (Collider2D col in Physics2D.OverlapAreaAll(min, max, mask_WATER)) {
			if (water == null || col.bounds.max.y > water.bounds.max.y) {
				water = col;
			}
		}
		if (water == null) {
			return false;
		}
		surface = new Vector3(position.x, water.bounds.max.y, position.z);
		WaterLogic water_logic = water.GetComponent<WaterLogic>();
		if (water_logic != null && !string.IsNullOrEmpty(water_logic._water_splash_color_string)) {
			splash_color = water_logic._water_splash_color_string;
		}
		return true;
	}

	/// <summary>
	/// The surface point of the water at position (searched search_height up and down); takes the
	/// water's splash colour into splash_color. Without water, position is returned unchanged.
	/// </summary>
	public static Vector3 E_FindWaterSurface(Vector3 position, float search_height, ref string splash_color) {
		Vector3 surface;
		_FindWater(position, search_height, out surface, ref splash_color);
		return surface;
	}

	/// <summary>
	/// A splash of size splash_size (0 small .. 4) at the surface of the water near position:
	/// sfx_id plays there, and with color_bits water droplets fly too. False, with nothing shown,
	/// when no water is within 2 units.
	/// </summary>
	public static bool E_GenerateWaterSplash(Vector3 position, int splash_size, bool color_bits, int sfx_id, float sfx_volume = 1f, float sfx_pan_level = 0.4f, DIRECTION dir = DIRECTION.UP) {
		string color = WaterLogic.default_water_splash_color;
		Vector3 surface;
		if (!_FindWater(position, 2f, out surface, ref color)) {
			return false;
		}
		PT2.sound_g.PlayCommonSfx(sfx_id, surface, sfx_volume, sfx_pan_level, M_RandomPitch(1f, 0.1f));
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, surface, splash_size, Vector2.zero, dir, color);
		if (color_bits) {
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, surface, 5, Vector2.zero, DIRECTION.UP, color);
		}
		return true;
	}

	// The same splash, sized by the height of the splashing body: 2 for 2 units or more, 1 for 1
	// or more, else 0.
	public static void E_GenerateWaterSplashViaBounds(Vector3 position, Bounds bounds, bool color_bits, int sfx_id, float sfx_volume = 1f, float sfx_pan_level = 0.4f) {
		int splash_size = bounds.size.y >= 2f ? 2 : (bounds.size.y >= 1f ? 1 : 0);
		E_GenerateWaterSplash(position, splash_size, color_bits, sfx_id, sfx_volume, sfx_pan_level, DIRECTION.UP);
	}

	// Fish within radius of position flee from it, each with the given chance (0-1).
	public static void E_ScareFish(Vector3 position, float radius, float chance) {
		foreach (Collider2D col in Physics2D.OverlapCircleAll(position, radius, 1 << num_layer_DEADRESTED)) {
			FishLogic fish = col.GetComponent<FishLogic>();
			if (fish != null && UnityEngine.Random.value <= chance) {
				fish.Scare(position);
			}
		}
	}

	/// <summary>
	/// Moves everything of mask inside the area a-b by displacement: bodies with a Mover2 through
	/// it (so their own collisions apply), the rest by translating them.
	/// </summary>
	public static void E_MassMoveObjects(Vector2 a, Vector2 b, int mask, Vector2 displacement) {
		HashSet<GameObject> moved = new HashSet<GameObject>();
		foreach (Collider2D col in Physics2D.OverlapAreaAll(a, b, mask)) {
			if (!moved.Add(col.gameObject)) {
				continue;
			}
			Mover2 mover = col.GetComponent<Mover2>();
			if (mover != null) {
				mover.OutsideForceMove(displacement);
			} else {
				col.transform.Translate(displacement, Space.World);
			}
		}
	}

	// Common sfx of a footstep on each TerrainLogic.TERRAIN_TYPE (by ordinal). A sticky web plays
	// the block bump, which walkers read as a surface that stops them.
	static readonly int[] _FOOTSTEP_SFX = {
		50,		// TILES
		51,		// WEAK_ROCK
		52,		// GRASS
		53,		// HARD_GRASS
		54,		// DIRT
		55,		// GRAVEL
		56,		// SAND
		57,		// SAND_ROCK
		58,		// WET_ROCK
		59,		// WOOD
		60,		// HARD_WOOD
		61,		// METAL
		CSFX.CY_XS_BLOCK_BUMP_C,	// STICKY_WEB
		62,		// HARD_CRYSTAL
		63,		// RUG
		64,		// RUG_ROCK
		65,		// CAVE
		66,		// WEAK_GLASS
		-1,		// SILENT_GROUND
	};
	const float _SILENT_GROUND_Z = 59f;	// SILENT_GROUND terrain reports TILES and is told apart by its z

	/// <summary>
	/// Plays the footstep of the surface found within scan_distance below position (ground and
	/// platforms, plus liftables when scan_liftables): globally on channel for the player, else at
	/// position with pan_level. Returns the common sfx id played, or -1 when there is no surface
	/// (or a silent one).
	/// </summary>
	public static int E_PlayFootstepSfx(Vector3 position, float volume, float pitch, float pan_level = 0f, bool global = true, int channel = 1, bool scan_liftables = true, float scan_distance = 2f) {
		int mask = scan_liftables ? mask_GROUND_LIFTABLE_OWP : mask_GROUND_OWP;
		RaycastHit2D hit = Physics2D.Raycast(position, Vector2.down, scan_distance, mask);
		if (!hit) {
			return -1;
		}
		TerrainLogic.TERRAIN_TYPE surface = TerrainLogic.TERRAIN_TYPE.TILES;
		TerrainLogic terrain = hit.collider.GetComponent<TerrainLogic>();
		if (terrain != null) {
			surface = Mathf.Approximately(hit.collider.transform.position.z, _SILENT_GROUND_Z) ? TerrainLogic.TERRAIN_TYPE.SILENT_GROUND : terrain.terrain_type;
		} else if (hit.collider.gameObject.layer == num_layer_LIFTABLE) {
			surface = TerrainLogic.TERRAIN_TYPE.WOOD;
		}
		int sfx_id = _FOOTSTEP_SFX[(int)surface];
		if (sfx_id < 0) {
			return -1;
		}
		if (global) {
			PT2.sound_g.PlayGlobalCommonSfx(sfx_id, volume, pitch, channel);
		} else {
			PT2.sound_g.PlayCommonSfx(sfx_id, position, volume, pan_level, pitch);
		}
		return sfx_id;
	}

	//----------------------------------------------------------------
	// D_ debug drawing (scene view only)
	//----------------------------------------------------------------

	public static void D_DrawPoint(Vector3 point, float size, float duration) {
		float h = size / 2f;
		Debug.DrawLine(point + new Vector3(-h, 0f, 0f), point + new Vector3(h, 0f, 0f), Color.red, duration);
		Debug.DrawLine(point + new Vector3(0f, -h, 0f), point + new Vector3(0f, h, 0f), Color.red, duration);
	}

	// Rectangle with corners a and b, in a hex colour (white when null).
	public static void D_DrawRect(Vector2 a, Vector2 b, string hex_color, float duration) {
		Color c = C_HexToColor(hex_color ?? white_color);
		Vector3 p0 = new Vector3(a.x, a.y), p1 = new Vector3(b.x, a.y), p2 = new Vector3(b.x, b.y), p3 = new Vector3(a.x, b.y);
		Debug.DrawLine(p0, p1, c, duration);
		Debug.DrawLine(p1, p2, c, duration);
		Debug.DrawLine(p2, p3, c, duration);
		Debug.DrawLine(p3, p0, c, duration);
	}

	//----------------------------------------------------------------
	// P_ parsing
	//----------------------------------------------------------------

	/// <summary>
	/// TILED points "x1,y1 x2,y2 ..." (pixels, y down) to points divided by scale (pixels per
	/// unit); y keeps TILED's direction.
	/// </summary>
	public static Vector2[] P_ParsePolyLine(string points, float scale) {
		string[] pairs = points.Trim().Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
		Vector2[] result = new Vector2[pairs.Length];
		for (int i = 0; i < pairs.Length; i++) {
			string[] xy = pairs[i].Split(COMMA_SEPARATOR);
			result[i] = new Vector2(float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture) / scale,
			                        float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture) / scale);
		}
		return result;
	}
}
