// Stands in for Unity's 2D physics engine (UnityEngine.Physics2D, built on Box2D): the world-space
// geometry behind colliders, queries and contacts. Written from Unity's documented behaviour.
using System;

namespace UnityEngine
{
	/// <summary>A plain 2D point/vector for the geometry below.</summary>
	internal struct P2
	{
		public float x, y;
		public P2(float x, float y) { this.x = x; this.y = y; }
		public static P2 operator +(P2 a, P2 b) => new P2(a.x + b.x, a.y + b.y);
		public static P2 operator -(P2 a, P2 b) => new P2(a.x - b.x, a.y - b.y);
		public static P2 operator -(P2 a) => new P2(-a.x, -a.y);
		public static P2 operator *(P2 a, float s) => new P2(a.x * s, a.y * s);
		public static float Dot(P2 a, P2 b) => a.x * b.x + a.y * b.y;
		public static float Cross(P2 a, P2 b) => a.x * b.y - a.y * b.x;
		public float Length => MathF.Sqrt(x * x + y * y);
		public P2 Normalized { get { float l = Length; return l > 1e-12f ? new P2(x / l, y / l) : new P2(0f, 0f); } }
		public P2 Perp => new P2(-y, x);
		public static implicit operator P2(Vector2 v) => new P2(v.x, v.y);
		public Vector2 V => new Vector2(x, y);
	}

	/// <summary>
	/// A collider's shape in world space: a circle, a closed polygon (convex or not) or an open edge chain.
	/// </summary>
	internal sealed class Shape2D
	{
		internal bool isCircle, closed, convex;
		internal P2 c; internal float r;
		internal P2[] v;
		internal float x0, y0, x1, y1; // bounding box

		internal static Shape2D Circle(P2 c, float r)
		{
			return new Shape2D { isCircle = true, c = c, r = r, x0 = c.x - r, y0 = c.y - r, x1 = c.x + r, y1 = c.y + r };
		}

		internal static Shape2D Poly(P2[] v, bool closed)
		{
			Shape2D s = new Shape2D { v = v, closed = closed && v.Length > 2 };
			s.x0 = s.y0 = float.MaxValue; s.x1 = s.y1 = float.MinValue;
			P2 sum = new P2(0f, 0f);
			foreach (P2 p in v)
			{
				s.x0 = MathF.Min(s.x0, p.x); s.y0 = MathF.Min(s.y0, p.y);
				s.x1 = MathF.Max(s.x1, p.x); s.y1 = MathF.Max(s.y1, p.y);
				sum += p;
			}
			s.c = v.Length > 0 ? sum * (1f / v.Length) : sum;
			if (v.Length == 0) { s.x0 = s.y0 = s.x1 = s.y1 = 0f; }
			if (s.closed)
			{
				int sign = 0;
				s.convex = true;
				for (int i = 0; i < v.Length && s.convex; i++)
				{
					float cr = P2.Cross(v[(i + 1) % v.Length] - v[i], v[(i + 2) % v.Length] - v[(i + 1) % v.Length]);
					int sg = cr > 1e-7f ? 1 : (cr < -1e-7f ? -1 : 0);
					if (sg != 0) { if (sign == 0) sign = sg; else if (sg != sign) s.convex = false; }
				}
			}
			return s;
		}

		/// <summary>A box (centre, size, angle in degrees) as a polygon.</summary>
		internal static Shape2D Box(P2 centre, P2 size, float angle)
		{
			float rad = angle * MathF.PI / 180f, cs = MathF.Cos(rad), sn = MathF.Sin(rad);
			float hx = size.x * 0.5f, hy = size.y * 0.5f;
			P2[] v = new P2[4];
			int i = 0;
			foreach ((float px, float py) in new[] { (-hx, -hy), (hx, -hy), (hx, hy), (-hx, hy) })
			{
				v[i++] = new P2(centre.x + px * cs - py * sn, centre.y + px * sn + py * cs);
			}
			return Poly(v, true);
		}

		internal bool BoxesTouch(Shape2D o, float margin)
		{
			return x0 - margin <= o.x1 && o.x0 - margin <= x1 && y0 - margin <= o.y1 && o.y0 - margin <= y1;
		}

		/// <summary>Point inside (or on) the shape. An edge chain has no inside.</summary>
		internal bool Contains(P2 p)
		{
			if (isCircle) { P2 d = p - c; return d.x * d.x + d.y * d.y <= r * r; }
			if (!closed || p.x < x0 || p.x > x1 || p.y < y0 || p.y > y1) { return false; }
			bool inside = false;
			for (int i = 0, j = v.Length - 1; i < v.Length; j = i++)
			{
				if (SegmentDistance(p, v[j], v[i], out _) <= 1e-6f) { return true; }
				if ((v[i].y > p.y) != (v[j].y > p.y) &&
					p.x < (v[j].x - v[i].x) * (p.y - v[i].y) / (v[j].y - v[i].y) + v[i].x)
				{
					inside = !inside;
				}
			}
			return inside;
		}

		/// <summary>
		/// First hit of the ray o + t*d (d unit length, 0 &lt;= t &lt;= max). A ray that starts inside
		/// hits at t = 0 with the normal against the ray (Physics2D.queriesStartInColliders).
		/// </summary>
		internal bool Raycast(P2 o, P2 d, float max, bool startInside, out float t, out P2 n)
		{
			t = 0f; n = -d;
			if (Contains(o)) { return startInside; }
			if (isCircle)
			{
				P2 m = o - c;
				float b = P2.Dot(m, d), cc = P2.Dot(m, m) - r * r, disc = b * b - cc;
				if (disc < 0f) { return false; }
				t = -b - MathF.Sqrt(disc);
				if (t < 0f || t > max) { return false; }
				n = (o + d * t - c).Normalized;
				return true;
			}
			bool hit = false;
			float best = max;
			int count = closed ? v.Length : v.Length - 1;
			for (int i = 0; i < count; i++)
			{
				P2 a = v[i], e = v[(i + 1) % v.Length] - a;
				float den = P2.Cross(d, e);
				if (MathF.Abs(den) < 1e-12f) { continue; }
				float tt = P2.Cross(a - o, e) / den, s = P2.Cross(a - o, d) / den;
				if (tt < 0f || tt > best || s < 0f || s > 1f) { continue; }
				best = tt; hit = true;
				P2 nn = e.Perp.Normalized;
				n = P2.Dot(nn, d) > 0f ? -nn : nn;
			}
			t = best;
			return hit;
		}

		internal static float SegmentDistance(P2 p, P2 a, P2 b, out P2 q)
		{
			P2 e = b - a;
			float len2 = P2.Dot(e, e);
			float s = len2 > 0f ? Math.Clamp(P2.Dot(p - a, e) / len2, 0f, 1f) : 0f;
			q = a + e * s;
			return (p - q).Length;
		}

		// The shape as convex parts: a circle, a convex polygon, or the single segments of a
		// concave polygon or an edge chain.
		int PartCount => isCircle || convex ? 1 : (closed ? v.Length : Math.Max(0, v.Length - 1));

		void Part(int i, out bool circle, out P2[] pts)
		{
			circle = isCircle;
			pts = isCircle || convex ? v : new[] { v[i], v[(i + 1) % v.Length] };
		}

		/// <summary>
		/// How deep shape a sits in shape b: depth &gt; 0 overlaps, &lt; 0 is (at least) that far apart.
		/// n is the unit direction that pushes a out of b; point is a contact point.
		/// </summary>
		internal static float Penetration(Shape2D a, Shape2D b, out P2 n, out P2 point)
		{
			float best = float.NegativeInfinity;
			n = new P2(0f, 1f); point = a.c;
			for (int i = 0; i < a.PartCount; i++)
			{
				a.Part(i, out bool ac, out P2[] ap);
				for (int j = 0; j < b.PartCount; j++)
				{
					b.Part(j, out bool bc, out P2[] bp);
					float d = PartDepth(a, ac, ap, b, bc, bp, out P2 pn, out P2 pp);
					if (d > best) { best = d; n = pn; point = pp; }
				}
			}
			return best;
		}

		/// <summary>Shapes overlap or touch (a concave polygon or circle may hold the other whole).</summary>
		internal static bool Overlaps(Shape2D a, Shape2D b)
		{
			if (!a.BoxesTouch(b, 0f)) { return false; }
			if (Penetration(a, b, out _, out _) >= 0f) { return true; }
			return a.Contains(b.isCircle ? b.c : b.v.Length > 0 ? b.v[0] : b.c) ||
				b.Contains(a.isCircle ? a.c : a.v.Length > 0 ? a.v[0] : a.c);
		}

		static float PartDepth(Shape2D a, bool ac, P2[] ap, Shape2D b, bool bc, P2[] bp, out P2 n, out P2 point)
		{
			if (ac && bc)
			{
				P2 d = a.c - b.c;
				float len = d.Length;
				n = len > 1e-9f ? d * (1f / len) : new P2(0f, 1f);
				point = b.c + n * b.r;
				return a.r + b.r - len;
			}
			if (ac) { return CircleInPolygon(a.c, a.r, bp, bp.Length > 2, out n, out point); }
			if (bc)
			{
				float d = CircleInPolygon(b.c, b.r, ap, ap.Length > 2, out n, out point);
				n = -n;
				return d;
			}
			return Sat(ap, bp, out n, out point);
		}

		// Circle (centre c, radius r) against a convex polygon or a segment; n pushes the circle out.
		static float CircleInPolygon(P2 c, float r, P2[] p, bool closedPoly, out P2 n, out P2 point)
		{
			float best = float.MaxValue;
			P2 q = p[0];
			int count = closedPoly ? p.Length : p.Length - 1;
			for (int i = 0; i < count; i++)
			{
				float d = SegmentDistance(c, p[i], p[(i + 1) % p.Length], out P2 qq);
				if (d < best) { best = d; q = qq; }
			}
			bool inside = closedPoly && Poly(p, true).Contains(c);
			P2 centre = Poly(p, closedPoly).c;
			if (best > 1e-7f)
			{
				n = inside ? (q - c) * (1f / best) : (c - q) * (1f / best);
			}
			else
			{
				n = (q - centre).Normalized;
				if (n.x == 0f && n.y == 0f) { n = new P2(0f, 1f); }
			}
			point = q;
			return inside ? r + best : r - best;
		}

		// Separating axes between two convex polygons (a segment counts as a two-point polygon).
		static float Sat(P2[] a, P2[] b, out P2 n, out P2 point)
		{
			float best = float.MaxValue;
			n = new P2(0f, 1f);
			for (int pass = 0; pass < 2; pass++)
			{
				P2[] p = pass == 0 ? a : b;
				int count = p.Length > 2 ? p.Length : 1;
				for (int i = 0; i < count; i++)
				{
					P2 axis = (p[(i + 1) % p.Length] - p[i]).Perp.Normalized;
					if (axis.x == 0f && axis.y == 0f) { continue; }
					Project(a, axis, out float amin, out float amax);
					Project(b, axis, out float bmin, out float bmax);
					float up = bmax - amin, down = amax - bmin;
					float depth = MathF.Min(up, down);
					if (depth < best) { best = depth; n = up < down ? axis : -axis; }
				}
			}
			// contact point: the middle of the points of a deepest into b along the push direction (within 0.02, so a
			// face lying almost flat touches at its middle, not at one corner)
			float lo = float.MaxValue;
			foreach (P2 q in a) { lo = MathF.Min(lo, P2.Dot(q, n)); }
			P2 sum = new P2(0f, 0f);
			int k = 0;
			foreach (P2 q in a) { if (P2.Dot(q, n) <= lo + 0.02f) { sum += q; k++; } }
			point = sum * (1f / k);
			return best;
		}

		static void Project(P2[] p, P2 axis, out float min, out float max)
		{
			min = float.MaxValue; max = float.MinValue;
			foreach (P2 q in p) { float d = P2.Dot(q, axis); min = MathF.Min(min, d); max = MathF.Max(max, d); }
		}
	}
}
