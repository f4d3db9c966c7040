// Stand-in for Unity's Transform and RectTransform: hierarchy, local/world position, rotation and scale composition, after Unity's public docs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		Vector3 _localPosition = Vector3.zero;
		Vector3 _localEuler = Vector3.zero;   // kept as set, so z-only rotations stay exact
		Vector3 _localScale = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
		public Vector3 localEulerAngles { get { return Norm(_localEuler); } set { _localEuler = value; } }
		public Quaternion localRotation { get { return Quaternion.Euler(_localEuler); } set { _localEuler = value.eulerAngles; } }

		internal bool FlatChain
		{
			get
			{
				for (Transform t = this; t != null; t = t._parent) if (t._localEuler.x != 0f || t._localEuler.y != 0f) return false;
				return true;
			}
		}
		// Rotation about z only along the chain: the world angle is the sum.
		float WorldZ { get { float z = 0f; for (Transform t = this; t != null; t = t._parent) z += t._localEuler.z; return z; } }

		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 eulerAngles
		{
			get { return FlatChain ? new Vector3(0f, 0f, N(WorldZ)) : rotation.eulerAngles; }
			set
			{
				if (_parent == null) _localEuler = value;
				else if (value.x == 0f && value.y == 0f && _parent.FlatChain) _localEuler = new Vector3(0f, 0f, value.z - _parent.WorldZ);
				else rotation = Quaternion.Euler(value);
			}
		}

		public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

		public Vector3 position
		{
			get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		// Local point -> world: scale, rotate, translate through each parent.
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 w = RotateLocal(Vector3.Scale(_localScale, p)) + _localPosition;
			return _parent == null ? w : _parent.TransformPoint(w);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 l = _parent == null ? p : _parent.InverseTransformPoint(p);
			l = UnrotateLocal(l - _localPosition);
			return new Vector3(Div(l.x, _localScale.x), Div(l.y, _localScale.y), Div(l.z, _localScale.z));
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		static float Div(float a, float b) => b == 0f ? 0f : a / b;

		Vector3 RotateLocal(Vector3 v)
		{
			if (_localEuler.x == 0f && _localEuler.y == 0f)
			{
				if (_localEuler.z == 0f) return v;
				double r = _localEuler.z * Math.PI / 180.0, c = Math.Cos(r), s = Math.Sin(r);
				return new Vector3((float)(v.x * c - v.y * s), (float)(v.x * s + v.y * c), v.z);
			}
			return localRotation * v;
		}
		Vector3 UnrotateLocal(Vector3 v)
		{
			if (_localEuler.x == 0f && _localEuler.y == 0f)
			{
				if (_localEuler.z == 0f) return v;
				double r = -_localEuler.z * Math.PI / 180.0, c = Math.Cos(r), s = Math.Sin(r);
				return new Vector3((float)(v.x * c - v.y * s), (float)(v.x * s + v.y * c), v.z);
			}
			return Quaternion.Inverse(localRotation) * v;
		}

		static Vector3 Norm(Vector3 e) => new Vector3(N(e.x), N(e.y), N(e.z));
		static float N(float a) { if (a >= 0f && a < 360f) return a; a %= 360f; if (a < 0f) a += 360f; if (a >= 360f) a -= 360f; return a; }

		// Hierarchy
		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
		public int childCount => _children.Count;
		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException in this stub,
		/// whereas Unity throws its own UnityException for a child out of bounds.
		/// </summary>
		public Transform GetChild(int index) => _children[index];
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == _parent) return;
			for (Transform t = p; t != null; t = t._parent) if (t == this) return;
			Vector3 wp = position, ws = lossyScale; Vector3 we = eulerAngles; Quaternion wr = rotation; bool flat = FlatChain;
			bool wasActive = _gameObject.activeInHierarchy;
			if (_parent != null) _parent._children.Remove(this);
			_parent = p;
			if (p != null) p._children.Add(this);
			if (worldPositionStays)
			{
				if (flat && (p == null || p.FlatChain)) _localEuler = new Vector3(0f, 0f, we.z - (p == null ? 0f : p.WorldZ));
				else rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				_localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
				position = wp;
			}
			Engine.ParentChanged(this, wasActive);
		}
		/// <summary>
		/// Without a parent, both sibling calls do nothing in this stub, whereas Unity reorders a
		/// root object among the scene's root objects.
		/// </summary>
		public void SetAsFirstSibling() { if (_parent != null) { _parent._children.Remove(this); _parent._children.Insert(0, this); } }
		public void SetAsLastSibling() { if (_parent != null) { _parent._children.Remove(this); _parent._children.Add(this); } }

		// Direct child by name, or a "a/b/c" path of names.
		public Transform Find(string n)
		{
			Transform cur = this;
			foreach (string part in n.Split('/'))
			{
				Transform found = null;
				foreach (Transform c in cur._children) if (!c._destroyed && c.name == part) { found = c; break; }
				if (found == null) return null;
				cur = found;
			}
			return cur;
		}

		internal void CollectTree(List<GameObject> list)
		{
			list.Add(_gameObject);
			foreach (Transform c in _children.ToArray()) c.CollectTree(list);
		}

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World) position += translation;
			else position += TransformDirection(translation);
		}
		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			if (eulers.x == 0f && eulers.y == 0f && _localEuler.x == 0f && _localEuler.y == 0f) { _localEuler.z += eulers.z; return; }
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
		/// <summary>
		/// This stub treats the axis times the angle as Euler angles. That matches Unity's turn of
		/// angle degrees about the axis only when the axis lies along x, y or z; for a slanted axis
		/// Unity turns about the axis itself. RotateAround below, which calls this, differs from
		/// Unity in the same way.
		/// </summary>
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) { Rotate(axis.normalized * angle, relativeTo); }
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			Rotate(axis, angle, Space.World);
		}

		public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

		internal void CopyLocal(Transform from)
		{
			_localPosition = from._localPosition; _localEuler = from._localEuler; _localScale = from._localScale;
			if (this is RectTransform to && from is RectTransform rf) { to.sizeDelta = rf.sizeDelta; to.anchorMin = rf.anchorMin; to.anchorMax = rf.anchorMax; to.pivot = rf.pivot; }
		}
	}

	public class RectTransform : Transform
	{
		internal RectTransform() { }
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
	}
}
