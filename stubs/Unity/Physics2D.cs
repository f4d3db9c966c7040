// Stands in for Unity's UnityEngine.Physics2D (Box2D in Unity): queries with layer masks and real geometry, and
// Simulate, which the player loop calls each fixed step: it moves rigidbodies, pushes dynamic bodies out of solid
// colliders and sends OnTriggerEnter2D/Stay2D/Exit2D and OnCollisionEnter2D/Stay2D/Exit2D, after Unity's docs.
// Kept small: one contact point per pair, discrete steps, no sleeping, no effectors.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit2D
	{
		internal Collider2D _collider;
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public Vector2 centroid { get; set; }
		public float distance { get; set; }
		public float fraction { get; set; }
		public Collider2D collider => _collider;
		public Transform transform => _collider != null ? _collider.transform : null;
		public static implicit operator bool(RaycastHit2D hit) => hit._collider != null;
	}

	public static class Physics2D
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
		public static bool queriesHitTriggers { get; set; } = true;
		public static bool queriesStartInColliders { get; set; } = true;
		// Unity's defaults: contact offset, and the speed below which collisions do not bounce.
		const float ContactOffset = 0.01f, BounceThreshold = 1f;

		static readonly List<Collider2D> _colliders = new List<Collider2D>();
		static readonly List<Rigidbody2D> _bodies = new List<Rigidbody2D>();
		static readonly List<DistanceJoint2D> _joints = new List<DistanceJoint2D>();
		static readonly HashSet<Pair> _ignored = new HashSet<Pair>();
		static readonly int[] _layerCollides = NewLayerMatrix();
		static Dictionary<Pair, int> _triggers = new Dictionary<Pair, int>();
		static Dictionary<Pair, Vector2> _contacts = new Dictionary<Pair, Vector2>();

		static int[] NewLayerMatrix() { int[] m = new int[32]; for (int i = 0; i < 32; i++) { m[i] = ~0; } return m; }

		/// <summary>An unordered pair of colliders, compared by reference.</summary>
		readonly struct Pair : IEquatable<Pair>
		{
			public readonly Collider2D a, b;
			public Pair(Collider2D x, Collider2D y)
			{
				if (x.GetInstanceID() <= y.GetInstanceID()) { a = x; b = y; } else { a = y; b = x; }
			}
			public bool Equals(Pair o) => ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b);
			public override bool Equals(object o) => o is Pair p && Equals(p);
			public override int GetHashCode() => a.GetInstanceID() * 397 ^ b.GetInstanceID();
		}

		// The object model calls these once per component (attach, destroy).
		internal static void Register(Collider2D c) { _colliders.Add(c); }
		internal static void Register(Rigidbody2D rb) { _bodies.Add(rb); }
		internal static void Register(DistanceJoint2D j) { _joints.Add(j); }
		internal static void Unregister(Collider2D c)
		{
			Drop(_colliders, c);
			_ignored.RemoveWhere(p => ReferenceEquals(p.a, c) || ReferenceEquals(p.b, c));
		}
		internal static void Unregister(Rigidbody2D rb) { Drop(_bodies, rb); }
		internal static void Unregister(DistanceJoint2D j) { Drop(_joints, j); }
		static void Drop<T>(List<T> list, T item) where T : class
		{
			int i = list.FindIndex(e => ReferenceEquals(e, item));
			if (i >= 0) { list.RemoveAt(i); }
		}

		// ------------------------------------------------------------------ settings

		/// <summary>Makes the pair ignore each other in contacts and trigger messages (queries still see both).</summary>
		public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
		{
			if (collider1 == null || collider2 == null) { return; }
			Pair p = new Pair(collider1, collider2);
			if (ignore) { _ignored.Add(p); } else { _ignored.Remove(p); }
		}

		/// <summary>The layer collision matrix of the project's physics settings (all layers collide by default).</summary>
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore) { _layerCollides[layer1] &= ~(1 << layer2); _layerCollides[layer2] &= ~(1 << layer1); }
			else { _layerCollides[layer1] |= 1 << layer2; _layerCollides[layer2] |= 1 << layer1; }
		}

		static bool MayTouch(Collider2D a, Collider2D b)
		{
			return (_layerCollides[a.gameObject.layer & 31] & (1 << b.gameObject.layer)) != 0 && !_ignored.Contains(new Pair(a, b));
		}

		// ------------------------------------------------------------------ queries

		static bool Candidate(Collider2D c, int layerMask)
		{
			return (layerMask & (1 << c._gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger) && c.Live;
		}

		static List<RaycastHit2D> RayHits(Vector2 origin, Vector2 direction, float distance, int layerMask, bool all)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			if (distance < 0f) { return hits; }
			P2 o = origin, d = ((P2)direction).Normalized;
			bool point = d.x == 0f && d.y == 0f;
			float reach = float.IsInfinity(distance) ? 1e6f : distance;
			P2 e = o + d * reach;
			float bx0 = MathF.Min(o.x, e.x), bx1 = MathF.Max(o.x, e.x), by0 = MathF.Min(o.y, e.y), by1 = MathF.Max(o.y, e.y);
			foreach (Collider2D c in _colliders)
			{
				if (!Candidate(c, layerMask)) { continue; }
				Shape2D s = c.Shape();
				if (s.x0 > bx1 || s.x1 < bx0 || s.y0 > by1 || s.y1 < by0) { continue; }
				float t; P2 n;
				if (point) { if (!queriesStartInColliders || !s.Contains(o)) { continue; } t = 0f; n = new P2(0f, 0f); }
				else if (!s.Raycast(o, d, reach, queriesStartInColliders, out t, out n)) { continue; }
				Vector2 at = (o + d * t).V;
				hits.Add(new RaycastHit2D { _collider = c, point = at, centroid = at, normal = n.V, distance = t, fraction = reach > 0f ? t / reach : 0f });
			}
			hits.Sort((x, y) => x.distance.CompareTo(y.distance));
			if (!all && hits.Count > 1) { hits.RemoveRange(1, hits.Count - 1); }
			return hits;
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit2D> hits = RayHits(origin, direction, distance, layerMask, false);
			return hits.Count > 0 ? hits[0] : default(RaycastHit2D);
		}

		public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
		{
			Vector2 d = new Vector2(end.x - start.x, end.y - start.y);
			List<RaycastHit2D> hits = RayHits(start, d, ((P2)d).Length, layerMask, false);
			return hits.Count > 0 ? hits[0] : default(RaycastHit2D);
		}

		/// <summary>Every collider the line crosses, nearest first.</summary>
		public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
		{
			Vector2 d = new Vector2(end.x - start.x, end.y - start.y);
			return RayHits(start, d, ((P2)d).Length, layerMask, true).ToArray();
		}

		/// <summary>
		/// Sweeps a box (centre origin, rotated by angle degrees) along direction; the first collider it meets. A box
		/// that already overlaps something hits it at distance 0.
		/// </summary>
		public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			P2 o = origin, d = ((P2)direction).Normalized;
			RaycastHit2D hit = BoxAt(o, size, angle, layerMask, 0f);
			if (hit || (d.x == 0f && d.y == 0f) || !(distance > 0f)) { return hit; }
			// Unlike Unity, which casts the box shape continuously, this sweep samples box
			// positions one step apart (half the box's smaller side, at least 0.01). It then
			// narrows the first overlapping sample down by 16 halvings between it and the last
			// clear one, and it never looks past 10000 units, even when distance is larger or
			// infinite.
			float reach = MathF.Min(distance, 1e4f), step = MathF.Max(0.01f, MathF.Min(MathF.Abs(size.x), MathF.Abs(size.y)) * 0.5f);
			float clear = 0f;
			for (float t = step; clear < reach; t += step)
			{
				t = MathF.Min(t, reach);
				if (BoxAt(o + d * t, size, angle, layerMask, t))
				{
					for (int i = 0; i < 16; i++)
					{
						float mid = (clear + t) * 0.5f;
						if (BoxAt(o + d * mid, size, angle, layerMask, mid)) { t = mid; } else { clear = mid; }
					}
					hit = BoxAt(o + d * t, size, angle, layerMask, t);
					hit.fraction = t / reach;
					return hit;
				}
				clear = t;
			}
			return hit;
		}

		static RaycastHit2D BoxAt(P2 centre, Vector2 size, float angle, int layerMask, float distance)
		{
			Shape2D box = Shape2D.Box(centre, size, angle);
			foreach (Collider2D c in _colliders)
			{
				if (!Candidate(c, layerMask)) { continue; }
				Shape2D s = c.Shape();
				if (!Shape2D.Overlaps(box, s)) { continue; }
				Shape2D.Penetration(box, s, out P2 n, out P2 at);
				return new RaycastHit2D { _collider = c, point = at.V, centroid = centre.V, normal = n.V, distance = distance };
			}
			return default(RaycastHit2D);
		}

		static List<Collider2D> Overlapping(Shape2D query, P2? point, int layerMask, bool all)
		{
			List<Collider2D> found = new List<Collider2D>();
			foreach (Collider2D c in _colliders)
			{
				if (!Candidate(c, layerMask)) { continue; }
				Shape2D s = c.Shape();
				bool hit = point.HasValue ? s.Contains(point.Value) : Shape2D.Overlaps(query, s);
				if (hit) { found.Add(c); if (!all) { break; } }
			}
			return found;
		}

		static Collider2D First(List<Collider2D> l) => l.Count > 0 ? l[0] : null;

		public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => First(Overlapping(null, point, layerMask, false));
		public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers) => Overlapping(null, point, layerMask, true).ToArray();
		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) => First(Overlapping(Shape2D.Circle(point, radius), null, layerMask, false));
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) => Overlapping(Shape2D.Circle(point, radius), null, layerMask, true).ToArray();
		public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers) => First(Overlapping(Area(pointA, pointB), null, layerMask, false));
		public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers) => Overlapping(Area(pointA, pointB), null, layerMask, true).ToArray();

		static Shape2D Area(Vector2 a, Vector2 b)
		{
			return Shape2D.Box(new P2((a.x + b.x) * 0.5f, (a.y + b.y) * 0.5f), new P2(MathF.Abs(a.x - b.x), MathF.Abs(a.y - b.y)), 0f);
		}

		// ------------------------------------------------------------------ simulation

		/// <summary>One physics step: move bodies, keep joints, resolve solid contacts, then send the messages.</summary>
		public static bool Simulate(float step)
		{
			if (step <= 0f) { return false; }
			foreach (Rigidbody2D rb in _bodies.ToArray())
			{
				if (!rb._destroyed && rb.gameObject.activeInHierarchy) { Integrate(rb, step); }
			}
			foreach (DistanceJoint2D j in _joints.ToArray())
			{
				if (!j._destroyed && j.enabled && j.gameObject.activeInHierarchy) { Constrain(j); }
			}

			if (_bodies.Count == 0 && _triggers.Count == 0 && _contacts.Count == 0) { return true; }   // nothing can touch

			List<Collider2D> cols = new List<Collider2D>();
			foreach (Collider2D c in _colliders) { if (c.Live) { cols.Add(c); } }
			int n = cols.Count;
			Rigidbody2D[] rbs = new Rigidbody2D[n];
			Shape2D[] shapes = new Shape2D[n];
			Dictionary<Rigidbody2D, List<int>> parts = new Dictionary<Rigidbody2D, List<int>>();
			for (int i = 0; i < n; i++)
			{
				rbs[i] = cols[i].attachedRigidbody;
				shapes[i] = cols[i].Shape();
				if (rbs[i] is null) { continue; }
				if (!parts.TryGetValue(rbs[i], out List<int> l)) { parts[rbs[i]] = l = new List<int>(); }
				l.Add(i);
			}
			Grid grid = new Grid(shapes);

			Dictionary<Pair, Vector2> contacts = new Dictionary<Pair, Vector2>();
			List<(Collider2D self, Collider2D other, Vector2 point)> order = new List<(Collider2D, Collider2D, Vector2)>();
			for (int i = 0; i < n; i++)
			{
				if (!Dynamic(rbs[i]) || cols[i].isTrigger) { continue; }
				foreach (int j in grid.Near(shapes[i], ContactOffset))
				{
					if (j == i || cols[j].isTrigger || ReferenceEquals(rbs[j], rbs[i]) || (Dynamic(rbs[j]) && j < i)) { continue; }
					if (!shapes[i].BoxesTouch(shapes[j], ContactOffset) || !MayTouch(cols[i], cols[j])) { continue; }
					float depth = Shape2D.Penetration(shapes[i], shapes[j], out P2 normal, out P2 point);
					if (depth <= -ContactOffset) { continue; }
					if (depth > 0f)
					{
						Resolve(cols[i], rbs[i], cols[j], rbs[j], depth, normal, point);
						foreach (int k in parts[rbs[i]]) { shapes[k] = cols[k].Shape(); }
						if (Dynamic(rbs[j])) { foreach (int k in parts[rbs[j]]) { shapes[k] = cols[k].Shape(); } }
					}
					Pair key = new Pair(cols[i], cols[j]);
					if (!contacts.ContainsKey(key)) { contacts[key] = point.V; order.Add((cols[i], cols[j], point.V)); }
				}
			}

			Dictionary<Pair, int> triggers = new Dictionary<Pair, int>();
			List<(Collider2D, Collider2D)> triggerOrder = new List<(Collider2D, Collider2D)>();
			for (int i = 0; i < n; i++)
			{
				if (rbs[i] is null) { continue; }
				foreach (int j in grid.Near(shapes[i], 0f))
				{
					if (j == i || !(cols[i].isTrigger || cols[j].isTrigger) || ReferenceEquals(rbs[j], rbs[i]) || (!(rbs[j] is null) && j < i)) { continue; }
					if (!MayTouch(cols[i], cols[j]) || !Shape2D.Overlaps(shapes[i], shapes[j])) { continue; }
					Pair key = new Pair(cols[i], cols[j]);
					if (!triggers.ContainsKey(key)) { triggers[key] = 0; triggerOrder.Add((cols[i], cols[j])); }
				}
			}

			// messages: exits of pairs that ended (also by disabling or destroying), then enters and stays
			Dictionary<Pair, int> oldTriggers = _triggers;
			Dictionary<Pair, Vector2> oldContacts = _contacts;
			_triggers = triggers;
			_contacts = contacts;
			foreach (Pair p in oldTriggers.Keys)
			{
				if (!triggers.ContainsKey(p)) { Both(p.a, p.b, "OnTriggerExit2D", null); }
			}
			foreach (KeyValuePair<Pair, Vector2> kv in oldContacts)
			{
				if (!contacts.ContainsKey(kv.Key)) { Both(kv.Key.a, kv.Key.b, "OnCollisionExit2D", new ContactPoint2D[0]); }
			}
			foreach ((Collider2D a, Collider2D b) in triggerOrder)
			{
				Both(a, b, oldTriggers.ContainsKey(new Pair(a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D", null);
			}
			foreach ((Collider2D a, Collider2D b, Vector2 point) in order)
			{
				Both(a, b, oldContacts.ContainsKey(new Pair(a, b)) ? "OnCollisionStay2D" : "OnCollisionEnter2D",
					new[] { new ContactPoint2D { _point = point } });
			}
			return true;
		}

		static bool Dynamic(Rigidbody2D rb) => !(rb is null) && !rb.isKinematic;

		/// <summary>Broad phase for one step: shapes by 4x4 cells of their bounding boxes; huge ones are always near.</summary>
		sealed class Grid
		{
			const float Cell = 4f;
			readonly Dictionary<(int, int), List<int>> _cells = new Dictionary<(int, int), List<int>>();
			readonly List<int> _huge = new List<int>();

			public Grid(Shape2D[] shapes)
			{
				for (int i = 0; i < shapes.Length; i++)
				{
					Shape2D s = shapes[i];
					int cx0 = C(s.x0), cx1 = C(s.x1), cy0 = C(s.y0), cy1 = C(s.y1);
					if ((long)(cx1 - cx0 + 1) * (cy1 - cy0 + 1) > 64) { _huge.Add(i); continue; }
					for (int x = cx0; x <= cx1; x++)
					{
						for (int y = cy0; y <= cy1; y++)
						{
							if (!_cells.TryGetValue((x, y), out List<int> l)) { _cells[(x, y)] = l = new List<int>(); }
							l.Add(i);
						}
					}
				}
			}

			static int C(float v) => (int)Math.Clamp(MathF.Floor(v / Cell), -1e8f, 1e8f);

			/// <summary>Indices of shapes whose cells meet the box around s, ascending.</summary>
			public List<int> Near(Shape2D s, float margin)
			{
				HashSet<int> found = new HashSet<int>(_huge);
				for (int x = C(s.x0 - margin), x1 = C(s.x1 + margin); x <= x1; x++)
				{
					for (int y = C(s.y0 - margin), y1 = C(s.y1 + margin); y <= y1; y++)
					{
						if (_cells.TryGetValue((x, y), out List<int> l)) { found.UnionWith(l); }
					}
				}
				List<int> list = new List<int>(found);
				list.Sort();
				return list;
			}
		}

		static void Integrate(Rigidbody2D rb, float dt)
		{
			Transform t = rb.transform;
			if (rb._hasMove)
			{
				rb._hasMove = false;
				// A pending MovePosition replaces the whole step here: the transform jumps
				// straight to the target, velocity is left unchanged, and no gravity, force or
				// drag is applied that step. Unity instead carries the body to the target over the
				// course of the step. In both branches, any force or torque gathered for this step
				// is cleared below.
				rb.position = rb._moveTo;
			}
			else
			{
				Vector2 v = rb.velocity;
				float w = rb.angularVelocity;
				if (!rb.isKinematic)
				{
					Vector2 g = gravity;
					v = new Vector2(v.x + (g.x * rb.gravityScale + rb._force.x / rb.mass) * dt, v.y + (g.y * rb.gravityScale + rb._force.y / rb.mass) * dt);
					w += rb._torque / Inertia(rb) * dt * (180f / MathF.PI);
					float damp = 1f / (1f + dt * rb.drag), angularDamp = 1f / (1f + dt * rb.angularDrag);
					v = new Vector2(v.x * damp, v.y * damp);
					w *= angularDamp;
				}
				RigidbodyConstraints2D k = rb.constraints;
				if ((k & RigidbodyConstraints2D.FreezePositionX) != 0) { v.x = 0f; }
				if ((k & RigidbodyConstraints2D.FreezePositionY) != 0) { v.y = 0f; }
				if ((k & RigidbodyConstraints2D.FreezeRotation) != 0) { w = 0f; }
				rb.velocity = v;
				rb.angularVelocity = w;
				if (v.x != 0f || v.y != 0f)
				{
					Vector3 p = t.position;
					t.position = new Vector3(p.x + v.x * dt, p.y + v.y * dt, p.z);
				}
				if (w != 0f)
				{
					Vector3 e = t.eulerAngles;
					t.eulerAngles = new Vector3(e.x, e.y, e.z + w * dt);
				}
			}
			rb._force = Vector2.zero;
			rb._torque = 0f;
		}

		/// <summary>Moment of inertia from the body's own first solid collider (box, circle, or the box around a shape).</summary>
		static float Inertia(Rigidbody2D rb)
		{
			// Unity derives rotational inertia from all of the body's colliders, their real shapes
			// and their density. This stub uses only the first enabled solid collider, treated as
			// a circle or as its axis-aligned bounding box, and falls back to the mass alone when
			// the body has no such collider.
			foreach (Collider2D c in rb.GetComponents<Collider2D>())
			{
				if (c.isTrigger || !c.enabled) { continue; }
				Shape2D s = c.Shape();
				if (s.isCircle) { return MathF.Max(rb.mass * s.r * s.r * 0.5f, 1e-4f); }
				float w = s.x1 - s.x0, h = s.y1 - s.y0;
				return MathF.Max(rb.mass * (w * w + h * h) / 12f, 1e-4f);
			}
			return rb.mass;
		}

		static void Constrain(DistanceJoint2D j)
		{
			Rigidbody2D rb = j.GetComponent<Rigidbody2D>();
			if (rb == null || rb.isKinematic) { return; }
			// Unlike Unity's joint solver, which works through constraint iterations, this snaps
			// the body's position onto the circle of radius distance around connectedAnchor. It
			// then removes only the velocity component that points further out of range: outward
			// when the body was too far, inward when it was too close. For example, with distance
			// 2, a body at (3, 0) relative to the anchor moving at (1, 1) is moved to (2, 0), and
			// its velocity becomes (0, 1).
			P2 anchor = j.connectedAnchor, p = rb.position;
			P2 d = p - anchor;
			float len = d.Length;
			// A body lying on the anchor has no direction to push along, so it is left where it
			// is. With maxDistanceOnly set, a body within range is also left alone.
			if (len < 1e-6f || (j.maxDistanceOnly && len <= j.distance)) { return; }
			P2 u = d * (1f / len);
			rb.position = (anchor + u * j.distance).V;
			P2 v = rb.velocity;
			float radial = P2.Dot(v, u);
			if (len > j.distance ? radial > 0f : radial < 0f) { rb.velocity = (v - u * radial).V; }
		}

		/// <summary>
		/// Pushes a (on a dynamic body) out of b by depth along normal (shared by mass when b is dynamic too) and
		/// applies the contact impulse with bounce and friction from the materials.
		/// </summary>
		static void Resolve(Collider2D a, Rigidbody2D ra, Collider2D b, Rigidbody2D rb, float depth, P2 normal, P2 point)
		{
			// Unity's solver corrects overlap gradually over several steps and keeps a small
			// allowed slop. This stub removes the whole penetration depth in one go, splitting it
			// by inverse mass. For example, masses 1 and 3 move by 0.75 and 0.25 of the depth. The
			// stub then applies a single impulse at the one contact point, with no further solver
			// iterations.
			bool bDynamic = Dynamic(rb);
			float invA = 1f / ra.mass, invB = bDynamic ? 1f / rb.mass : 0f;
			float share = invA / (invA + invB);
			Move(ra, normal * (depth * share));
			if (bDynamic) { Move(rb, normal * (-depth * (1f - share))); }

			float invIA = ra.fixedAngle ? 0f : 1f / Inertia(ra);
			float invIB = bDynamic && !rb.fixedAngle ? 1f / Inertia(rb) : 0f;
			P2 rA = point - ra.position, rB = rb != null ? point - rb.position : new P2(0f, 0f);
			const float Rad = MathF.PI / 180f;
			float wA = ra.angularVelocity * Rad, wB = rb != null ? rb.angularVelocity * Rad : 0f;
			P2 vA = ra.velocity, vB = rb != null ? (P2)rb.velocity : new P2(0f, 0f);
			P2 rel = vA + rA.Perp * wA - vB - rB.Perp * wB;
			float vn = P2.Dot(rel, normal);
			if (vn >= 0f) { return; }

			PhysicsMaterial2D ma = a.sharedMaterial, mb = b.sharedMaterial;
			float bounce = MathF.Max(ma != null ? ma.bounciness : 0f, mb != null ? mb.bounciness : 0f);
			float friction = MathF.Sqrt((ma != null ? ma.friction : 0.4f) * (mb != null ? mb.friction : 0.4f));
			if (-vn < BounceThreshold) { bounce = 0f; }

			float rnA = P2.Cross(rA, normal), rnB = P2.Cross(rB, normal);
			float jn = -(1f + bounce) * vn / (invA + invB + rnA * rnA * invIA + rnB * rnB * invIB);
			P2 tangent = normal.Perp;
			float vt = P2.Dot(rel, tangent);
			float rtA = P2.Cross(rA, tangent), rtB = P2.Cross(rB, tangent);
			float jt = -vt / (invA + invB + rtA * rtA * invIA + rtB * rtB * invIB);
			jt = Math.Clamp(jt, -friction * jn, friction * jn);
			P2 impulse = normal * jn + tangent * jt;

			ra.velocity = (vA + impulse * invA).V;
			ra.angularVelocity = (wA + P2.Cross(rA, impulse) * invIA) / Rad;
			if (bDynamic)
			{
				rb.velocity = (vB - impulse * invB).V;
				rb.angularVelocity = (wB - P2.Cross(rB, impulse) * invIB) / Rad;
			}
		}

		static void Move(Rigidbody2D rb, P2 by)
		{
			RigidbodyConstraints2D k = rb.constraints;
			if ((k & RigidbodyConstraints2D.FreezePositionX) != 0) { by.x = 0f; }
			if ((k & RigidbodyConstraints2D.FreezePositionY) != 0) { by.y = 0f; }
			Vector3 p = rb.transform.position;
			rb.transform.position = new Vector3(p.x + by.x, p.y + by.y, p.z);
		}

		// Unity sends trigger and collision messages to the scripts of both sides, disabled scripts included: on each
		// side to the collider's object and, if it is another object, to the object of its Rigidbody2D.
		static void Both(Collider2D a, Collider2D b, string message, ContactPoint2D[] contacts)
		{
			Send(a, b, message, contacts);
			Send(b, a, message, contacts);
		}

		static void Send(Collider2D self, Collider2D other, string message, ContactPoint2D[] contacts)
		{
			object value = contacts == null ? (object)other : new Collision2D { _collider = other, _contacts = contacts };
			GameObject go = self._gameObject;
			Deliver(go, message, value);
			Rigidbody2D rb = go != null && !go._destroyed ? self.attachedRigidbody : null;
			if (rb != null && !ReferenceEquals(rb._gameObject, go)) { Deliver(rb._gameObject, message, value); }
		}

		static void Deliver(GameObject go, string message, object value)
		{
			if (go == null || go._destroyed || !go.activeInHierarchy) { return; }
			foreach (Component c in go._components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb._destroyed) { continue; }
				System.Reflection.MethodInfo m = Engine.FindMessage(mb.GetType(), message, value);
				if (m != null) { Engine.CallMessage(mb, m, value); }
			}
		}
	}
}
