// Stand-in for Unity's math value types (UnityEngine.Vector2/3/4, Quaternion, Mathf, Color/Color32, Rect, Bounds, Random), after Unity's public docs.
using System;

namespace UnityEngine
{
	public struct Vector2 : IEquatable<Vector2>
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0f, 0f);
		public static Vector2 one => new Vector2(1f, 1f);
		public static Vector2 up => new Vector2(0f, 1f);
		public static Vector2 down => new Vector2(0f, -1f);
		public static Vector2 left => new Vector2(-1f, 0f);
		public static Vector2 right => new Vector2(1f, 0f);
		public float magnitude => (float)Math.Sqrt(x * x + y * y);
		public float sqrMagnitude => x * x + y * y;
		public Vector2 normalized { get { float m = magnitude; return m > 1E-05f ? this / m : zero; } }
		public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
		public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }
		public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDistanceDelta)
		{
			Vector2 d = target - current; float dist = d.magnitude;
			if (dist <= maxDistanceDelta || dist == 0f) return target;
			return current + d / dist * maxDistanceDelta;
		}
		public static Vector2 ClampMagnitude(Vector2 v, float maxLength) => v.sqrMagnitude > maxLength * maxLength ? v.normalized * maxLength : v;
		// Unsigned angle in degrees between two vectors.
		public static float Angle(Vector2 from, Vector2 to)
		{
			float den = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
			if (den < 1E-15f) return 0f;
			return (float)Math.Acos(Mathf.Clamp(Dot(from, to) / den, -1f, 1f)) * Mathf.Rad2Deg;
		}
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
		// Unity compares vectors approximately (squared distance below 1e-10).
		public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
		public bool Equals(Vector2 o) => x == o.x && y == o.y;
		public override bool Equals(object o) => o is Vector2 v && Equals(v);
		public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
		public override string ToString() => "(" + x.ToString("F2") + ", " + y.ToString("F2") + ")";
	}

	public struct Vector3 : IEquatable<Vector3>
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }
		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 one => new Vector3(1f, 1f, 1f);
		public static Vector3 up => new Vector3(0f, 1f, 0f);
		public static Vector3 down => new Vector3(0f, -1f, 0f);
		public static Vector3 right => new Vector3(1f, 0f, 0f);
		public static Vector3 forward => new Vector3(0f, 0f, 1f);
		public static Vector3 back => new Vector3(0f, 0f, -1f);
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public float sqrMagnitude => x * x + y * y + z * z;
		public Vector3 normalized { get { float m = magnitude; return m > 1E-05f ? this / m : zero; } }
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return LerpUnclamped(a, b, t); }
		public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			Vector3 d = target - current; float dist = d.magnitude;
			if (dist <= maxDistanceDelta || dist == 0f) return target;
			return current + d / dist * maxDistanceDelta;
		}
		public static Vector3 Reflect(Vector3 dir, Vector3 normal) => -2f * Dot(normal, dir) * normal + dir;
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public bool Equals(Vector3 o) => x == o.x && y == o.y && z == o.z;
		public override bool Equals(object o) => o is Vector3 v && Equals(v);
		public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
		public override string ToString() => "(" + x.ToString("F2") + ", " + y.ToString("F2") + ", " + z.ToString("F2") + ")";
	}

	public struct Vector4 : IEquatable<Vector4>
	{
		public float x, y, z, w;
		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
		public static bool operator ==(Vector4 a, Vector4 b) { Vector4 d = a - b; return d.x * d.x + d.y * d.y + d.z * d.z + d.w * d.w < 9.99999944E-11f; }
		public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);
		public bool Equals(Vector4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
		public override bool Equals(object o) => o is Vector4 v && Equals(v);
		public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
	}

	public struct Quaternion : IEquatable<Quaternion>
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

		// Unity's Euler order: rotate about z, then x, then y.
		public static Quaternion Euler(float ex, float ey, float ez)
		{
			Quaternion qx = AngleAxis(ex, Vector3.right), qy = AngleAxis(ey, Vector3.up), qz = AngleAxis(ez, Vector3.forward);
			return qy * qx * qz;
		}
		public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			if (angle == 0f) return identity;
			axis = axis.normalized;
			double h = angle * Math.PI / 360.0; float s = (float)Math.Sin(h);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
		}
		public Vector3 eulerAngles
		{
			get
			{
				// Inverse of the z-x-y composition above (rotation matrix entries from the quaternion).
				if (x == 0f && y == 0f) return new Vector3(0f, 0f, Norm((float)(Math.Atan2(2.0 * z * w, 1.0 - 2.0 * z * z) * 180.0 / Math.PI)));
				double sinx = 2.0 * (w * x - y * z);
				sinx = Math.Max(-1.0, Math.Min(1.0, sinx));
				double ax = Math.Asin(sinx), ay, az;
				if (Math.Abs(sinx) < 0.9999)
				{
					ay = Math.Atan2(2.0 * (x * z + w * y), 1.0 - 2.0 * (x * x + y * y));
					az = Math.Atan2(2.0 * (x * y + w * z), 1.0 - 2.0 * (x * x + z * z));
				}
				else
				{
					ay = Math.Atan2(-2.0 * (x * z - w * y), 1.0 - 2.0 * (y * y + z * z));
					az = 0.0;
				}
				const double r = 180.0 / Math.PI;
				return new Vector3(Norm((float)(ax * r)), Norm((float)(ay * r)), Norm((float)(az * r)));
			}
			set { this = Euler(value); }
		}
		static float Norm(float a) { a %= 360f; if (a < 0f) a += 360f; if (a >= 360f) a -= 360f; return a; }
		public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2, xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			return new Vector3(
				(1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
				(xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
				(xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
		}
		public bool Equals(Quaternion o) => x == o.x && y == o.y && z == o.z && w == o.w;
		public override bool Equals(object o) => o is Quaternion q && Equals(q);
		public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int i) => Math.Abs(i);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Tan(float f) => (float)Math.Tan(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Ceil(float f) => (float)Math.Ceiling(f);
		public static float Floor(float f) => (float)Math.Floor(f);
		public static float Round(float f) => (float)Math.Round(f, MidpointRounding.ToEven);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
		// Unity's Sign returns 1 for zero.
		public static float Sign(float f) => f >= 0f ? 1f : -1f;
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		/// <summary>
		/// Unlike Unity's Min, which returns 0 for an empty array, this stub reads v[0] first, so
		/// calling it with no arguments throws IndexOutOfRangeException.
		/// </summary>
		public static int Min(params int[] v) { int m = v[0]; for (int i = 1; i < v.Length; i++) if (v[i] < m) m = v[i]; return m; }
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
		public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);
		public static float PingPong(float t, float length) { t = Repeat(t, length * 2f); return length - Abs(t - length); }
		public static float DeltaAngle(float current, float target) { float d = Repeat(target - current, 360f); if (d > 180f) d -= 360f; return d; }
		public static float LerpAngle(float a, float b, float t) { float d = Repeat(b - a, 360f); if (d > 180f) d -= 360f; return a + d * Clamp01(t); }
		public static float MoveTowards(float current, float target, float maxDelta) => Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;
		public static float MoveTowardsAngle(float current, float target, float maxDelta)
		{
			float d = DeltaAngle(current, target);
			if (-maxDelta < d && d < maxDelta) return target;
			return MoveTowards(current, current + d, maxDelta);
		}
		public static bool Approximately(float a, float b) => Abs(b - a) < Max(1E-06f * Max(Abs(a), Abs(b)), 1.17549435E-38f * 8f);
	}

	public struct Color : IEquatable<Color>
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }
		public static Color white => new Color(1f, 1f, 1f, 1f);
		public static Color black => new Color(0f, 0f, 0f, 1f);
		public static Color clear => new Color(0f, 0f, 0f, 0f);
		public static Color red => new Color(1f, 0f, 0f, 1f);
		public static Color green => new Color(0f, 1f, 0f, 1f);
		public static Color blue => new Color(0f, 0f, 1f, 1f);
		public static Color cyan => new Color(0f, 1f, 1f, 1f);
		public static Color magenta => new Color(1f, 0f, 1f, 1f);
		public static Color yellow => new Color(1f, 0.921568632f, 0.0156862754f, 1f);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
		public static Color Lerp(Color x, Color y, float t) { t = Mathf.Clamp01(t); return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t); }
		public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
		public static Color operator -(Color x, Color y) => new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
		public static Color operator *(Color x, float f) => new Color(x.r * f, x.g * f, x.b * f, x.a * f);
		public static bool operator ==(Color x, Color y) => (Vector4)x == (Vector4)y;
		public static bool operator !=(Color x, Color y) => !(x == y);
		public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
		public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
		public override bool Equals(object o) => o is Color c && Equals(c);
		public override int GetHashCode() => ((Vector4)this).GetHashCode();
		public override string ToString() => "RGBA(" + r.ToString("F3") + ", " + g.ToString("F3") + ", " + b.ToString("F3") + ", " + a.ToString("F3") + ")";
	}

	public struct Color32
	{
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
		public static implicit operator Color32(Color c) => new Color32(To(c.r), To(c.g), To(c.b), To(c.a));
		static byte To(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
		public override string ToString() => "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Bounds
	{
		Vector3 _center, _extents;
		public Bounds(Vector3 center, Vector3 size) { _center = center; _extents = size * 0.5f; }
		public Vector3 center { get { return _center; } set { _center = value; } }
		public Vector3 extents { get { return _extents; } set { _extents = value; } }
		public Vector3 size { get { return _extents * 2f; } set { _extents = value * 0.5f; } }
		public Vector3 min { get { return _center - _extents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return _center + _extents; } set { SetMinMax(min, value); } }
		public void SetMinMax(Vector3 mn, Vector3 mx) { _extents = (mx - mn) * 0.5f; _center = mn + _extents; }
		public void Expand(float amount) { _extents += new Vector3(amount, amount, amount) * 0.5f; }
		public override string ToString() => "Center: " + _center + ", Extents: " + _extents;
	}

	// Seedable generator (InitState); deterministic from a fixed default seed.
	public static class Random
	{
		/// <summary>
		/// Unity seeds its generator differently on each run unless InitState is called; this stub
		/// always starts from seed 0, so the same sequence comes back run after run.
		/// </summary>
		static System.Random _rng = new System.Random(0);
		public static void InitState(int seed) { _rng = new System.Random(seed); }
		// [0, 1] inclusive, as documented.
		public static float value => (float)(_rng.Next(0, 16777217) / 16777216.0);
		public static float Range(float min, float max) => min + (max - min) * value;
		// Max exclusive for ints (returns min when min == max).
		public static int Range(int min, int max) => max <= min ? min : _rng.Next(min, max);
	}
}
