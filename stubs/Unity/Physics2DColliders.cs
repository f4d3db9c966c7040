// Stands in for Unity's 2D colliders (UnityEngine.Collider2D, BoxCollider2D, CircleCollider2D, PolygonCollider2D,
// EdgeCollider2D) and PhysicsMaterial2D. Each collider's world shape comes from its transform (position, rotation,
// scale) and its offset, as Unity documents. No editor data: shapes are what the code sets.
namespace UnityEngine
{
	public class PhysicsMaterial2D : Object
	{
		public float friction { get; set; } = 0.4f;
		public float bounciness { get; set; }
		public PhysicsMaterial2D() { }
	}

	public abstract class Collider2D : Behaviour
	{
		Vector2 _offset;
		internal int _version;             // bumped when the local shape changes
		Shape2D _shape;                    // world shape cache, valid while _version and the transform chain are unchanged
		int _shapeVersion;
		Transform[] _chain;
		Vector3[] _chainState;

		public Vector2 offset { get { return _offset; } set { _offset = value; _version++; } }
		public bool isTrigger { get; set; }
		public PhysicsMaterial2D sharedMaterial { get; set; }

		/// <summary>The Rigidbody2D on this object or the nearest parent that has one.</summary>
		public Rigidbody2D attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t._parent)
				{
					Rigidbody2D rb = t._gameObject.GetComponent<Rigidbody2D>();
					if (rb != null) { return rb; }
				}
				return null;
			}
		}

		/// <summary>World-space bounding box (z from the transform, no depth).</summary>
		public Bounds bounds
		{
			get
			{
				Shape2D s = Shape();
				return new Bounds(new Vector3((s.x0 + s.x1) * 0.5f, (s.y0 + s.y1) * 0.5f, transform.position.z),
					new Vector3(s.x1 - s.x0, s.y1 - s.y0, 0f));
			}
		}

		internal override void OnAttached()
		{
			_shape = null; _chain = null;
			if (!gameObject._isAsset) { Physics2D.Register(this); }
		}
		internal override void OnDetached() { Physics2D.Unregister(this); }

		internal abstract Shape2D WorldShape();

		/// <summary>The world shape, rebuilt only when the shape or a transform on the parent chain changed.</summary>
		internal Shape2D Shape()
		{
			if (_shape != null && _shapeVersion == _version && ChainUnchanged()) { return _shape; }
			_shape = WorldShape();
			_shapeVersion = _version;
			int n = 0;
			for (Transform t = transform; t != null; t = t._parent) { n++; }
			if (_chain == null || _chain.Length != n) { _chain = new Transform[n]; _chainState = new Vector3[3 * n]; }
			n = 0;
			for (Transform t = transform; t != null; t = t._parent, n++)
			{
				_chain[n] = t;
				_chainState[3 * n] = t.localPosition; _chainState[3 * n + 1] = t.localEulerAngles; _chainState[3 * n + 2] = t.localScale;
			}
			return _shape;
		}

		bool ChainUnchanged()
		{
			int n = 0;
			for (Transform t = transform; t != null; t = t._parent, n++)
			{
				if (n >= _chain.Length || !ReferenceEquals(_chain[n], t)) { return false; }
				if (!Same(t.localPosition, _chainState[3 * n]) || !Same(t.localEulerAngles, _chainState[3 * n + 1]) || !Same(t.localScale, _chainState[3 * n + 2])) { return false; }
			}
			return n == _chain.Length;
		}

		static bool Same(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;

		/// <summary>Local point (offset included by the caller) to world through the transform.</summary>
		internal void Frame(out P2 origin, out P2 ex, out P2 ey)
		{
			Transform t = transform;
			Vector3 o = t.TransformPoint(Vector3.zero), x = t.TransformPoint(new Vector3(1f, 0f, 0f)), y = t.TransformPoint(new Vector3(0f, 1f, 0f));
			origin = new P2(o.x, o.y);
			ex = new P2(x.x - o.x, x.y - o.y);
			ey = new P2(y.x - o.x, y.y - o.y);
		}

		internal Shape2D PointsShape(Vector2[] points, bool closed)
		{
			Frame(out P2 o, out P2 ex, out P2 ey);
			Vector2 off = offset;
			P2[] v = new P2[points == null ? 0 : points.Length];
			for (int i = 0; i < v.Length; i++) { v[i] = o + ex * (points[i].x + off.x) + ey * (points[i].y + off.y); }
			return Shape2D.Poly(v, closed);
		}

		// A usable collider takes part in queries and contacts: enabled, on an object active in the hierarchy.
		internal bool Live => !_destroyed && _enabled && _gameObject != null && _gameObject.activeInHierarchy;
	}

	public class BoxCollider2D : Collider2D
	{
		Vector2 _size = new Vector2(1f, 1f);
		public Vector2 size { get { return _size; } set { _size = value; _version++; } }

		internal override Shape2D WorldShape()
		{
			Vector2 s = size;
			float hx = s.x * 0.5f, hy = s.y * 0.5f;
			return PointsShape(new[] { new Vector2(-hx, -hy), new Vector2(hx, -hy), new Vector2(hx, hy), new Vector2(-hx, hy) }, true);
		}
	}

	public class CircleCollider2D : Collider2D
	{
		float _radius = 0.5f;
		public float radius { get { return _radius; } set { _radius = value; _version++; } }

		// Unity scales the radius by the larger of the x and y scales.
		internal override Shape2D WorldShape()
		{
			Frame(out P2 o, out P2 ex, out P2 ey);
			Vector2 off = offset;
			return Shape2D.Circle(o + ex * off.x + ey * off.y, radius * System.MathF.Max(ex.Length, ey.Length));
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		// Unity's default polygon is a pentagon; only path 0 is used by the game.
		Vector2[][] _paths = { new[] { new Vector2(0f, 1f), new Vector2(-0.9511f, 0.309f), new Vector2(-0.5878f, -0.809f), new Vector2(0.5878f, -0.809f), new Vector2(0.9511f, 0.309f) } };

		public void SetPath(int index, Vector2[] points)
		{
			if (index >= _paths.Length) { System.Array.Resize(ref _paths, index + 1); }
			_paths[index] = (Vector2[])points.Clone();
			_version++;
		}

		internal override Shape2D WorldShape() => PointsShape(_paths[0] ?? new Vector2[0], true);
	}

	public class EdgeCollider2D : Collider2D
	{
		Vector2[] _points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

		/// <summary>Local points of the open chain (a copy, as in Unity).</summary>
		public Vector2[] points
		{
			get { return (Vector2[])_points.Clone(); }
			set { _points = value == null || value.Length < 2 ? _points : (Vector2[])value.Clone(); _version++; }
		}

		internal override Shape2D WorldShape() => PointsShape(_points, false);
	}
}
