// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, ScriptableObject), after Unity's public docs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int _nextId = 1;
		readonly int _id = _nextId++;
		internal bool _destroyed;
		internal string _name = "";
		public virtual string name { get { return _name; } set { _name = value ?? ""; } }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => _id;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		// A destroyed object compares equal to null, as in Unity.
		static bool IsNull(Object o) => o is null || o._destroyed;
		public static implicit operator bool(Object o) => !IsNull(o);
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object ob ? this == ob : o == null && IsNull(this);
		public override int GetHashCode() => _id;

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.ScheduleDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject._dontDestroy = true;
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null, null, false);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, position, rotation, null, false);

		// Only live (scene, active) objects; no assets, no inactive objects.
		public static T FindObjectOfType<T>() where T : Object { T[] a = FindObjectsOfType<T>(); return a.Length > 0 ? a[0] : null; }
		/// <summary>
		/// This stub searches components only, so asking for GameObject finds nothing, while Unity
		/// returns the active GameObjects themselves.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> res = new List<T>();
			foreach (GameObject go in Engine.SceneObjects())
				if (go.activeInHierarchy)
					foreach (Component c in go._components) if (c is T t && !c._destroyed) res.Add(t);
			return res.ToArray();
		}
	}

	public class ScriptableObject : Object
	{
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _isAsset;
		internal bool _dontDestroy;
		internal bool _everActive;
		string _tag = "Untagged";
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted in this stub; Unity throws for a tag that is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag { get { return _tag; } set { _tag = value; } }
		public bool CompareTag(string t) => _tag == t;
		public Transform transform => (Transform)_components[0];
		public GameObject gameObject => this;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool rect)
		{
			_name = name ?? "";
			_isAsset = Engine.BuildingAsset;
			Component tr = rect ? new RectTransform() : new Transform();
			tr._gameObject = this;
			_components.Add(tr);
			Engine.Register(this);
		}

		// UI components need a RectTransform: it replaces the plain Transform (same place in the hierarchy), as in Unity.
		internal void UseRectTransform(Vector2 size)
		{
			Transform old = transform;
			if (old is RectTransform) return;
			RectTransform rt = new RectTransform();
			rt.sizeDelta = size;
			rt._gameObject = this;
			rt.CopyLocal(old);
			rt._parent = old._parent;
			if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
			foreach (Transform ch in old._children) { ch._parent = rt; rt._children.Add(ch); }
			old._children.Clear(); old._parent = null; old._destroyed = true;
			_components[0] = rt;
		}

		public bool activeSelf => _activeSelf;
		// Assets (prefabs) are never active in the hierarchy.
		public bool activeInHierarchy => !_destroyed && !_isAsset && ActiveChain;
		internal bool ActiveChain
		{
			get
			{
				for (Transform t = transform; t != null; t = t._parent) if (!t._gameObject._activeSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value || _destroyed) return;
			List<GameObject> tree = new List<GameObject>();
			transform.CollectTree(tree);
			bool[] before = new bool[tree.Count];
			for (int i = 0; i < tree.Count; i++) before[i] = tree[i].activeInHierarchy;
			_activeSelf = value;
			for (int i = 0; i < tree.Count; i++)
			{
				bool now = tree[i].activeInHierarchy;
				if (now && !before[i]) tree[i].Activated();
				else if (!now && before[i]) tree[i].Deactivated();
			}
		}

		// The object became active in the hierarchy: Awake (first time) then OnEnable, script by script.
		internal void Activated()
		{
			_everActive = true;
			foreach (Component c in _components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb._destroyed && activeInHierarchy) mb.Activate();
				else if (c is AudioSource a && a.enabled && a.playOnAwake && a.clip != null && !a.isPlaying) a.Play();
			}
		}
		internal void Deactivated()
		{
			foreach (Component c in _components.ToArray())
				if (c is MonoBehaviour mb && !mb._destroyed) mb.Deactivate(true);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return transform;
			if (type == typeof(RectTransform) || typeof(UnityEngine.UI.Graphic).IsAssignableFrom(type))
				UseRectTransform(typeof(TMPro.TextMeshPro).IsAssignableFrom(type) ? new Vector2(20f, 5f) : typeof(TMPro.TextMeshProUGUI).IsAssignableFrom(type) ? new Vector2(200f, 50f) : new Vector2(100f, 100f));
			if (type == typeof(RectTransform)) return transform;
			if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
			{
				Debug.LogError("Can't add component '" + type.Name + "' to " + name + " because such a component is already added to the game object!");
				return null;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1 })
					if (req != null && GetComponent(req) == null) AddComponent(req);
			Component c = (Component)Activator.CreateInstance(type, true);
			c._gameObject = this;
			_components.Add(c);
			c.OnAttached();
			if (activeInHierarchy && c is MonoBehaviour mb) mb.Activate();
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in _components) if (c is T t && !c._destroyed) return t;
			return default(T);
		}
		public Component GetComponent(Type type)
		{
			foreach (Component c in _components) if (type.IsInstanceOfType(c) && !c._destroyed) return c;
			return null;
		}
		public T[] GetComponents<T>()
		{
			List<T> res = new List<T>();
			foreach (Component c in _components) if (c is T t && !c._destroyed) res.Add(t);
			return res.ToArray();
		}
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] a = GetComponentsInChildren<T>(includeInactive);
			return a.Length > 0 ? a[0] : default(T);
		}
		// Depth first, self first; without includeInactive only objects active in the hierarchy (activeSelf chain for assets).
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> res = new List<T>();
			if (!includeInactive && !ActiveChain) return res.ToArray();
			Collect(transform, includeInactive, res);
			return res.ToArray();
		}
		static void Collect<T>(Transform t, bool includeInactive, List<T> res)
		{
			if (!includeInactive && !t._gameObject._activeSelf) return;
			foreach (Component c in t._gameObject._components) if (c is T x && !c._destroyed) res.Add(x);
			foreach (Transform ch in t._children.ToArray()) Collect(ch, includeInactive, res);
		}

		// Calls the named method (any access level, 0 or 1 parameter) on every active, enabled MonoBehaviour.
		public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			if (!activeInHierarchy) return;
			foreach (Component c in _components.ToArray())
			{
				// This stub skips disabled scripts; Unity's SendMessage also calls the method on
				// disabled MonoBehaviours of an active object.
				if (!(c is MonoBehaviour mb) || mb._destroyed || !mb.enabled) continue;
				MethodInfo m = Engine.FindMessage(mb.GetType(), methodName, value);
				if (m == null) continue;
				received = true;
				Engine.CallMessage(mb, m, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// Name (or "a/b/c" path from a root) among active scene objects.
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			string head = name.TrimStart('/'), rest = null;
			int slash = head.IndexOf('/');
			if (slash >= 0) { rest = head.Substring(slash + 1); head = head.Substring(0, slash); }
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy || go.name != head) continue;
				if (rest == null) return go;
				Transform t = go.transform.Find(rest);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject _gameObject;
		public GameObject gameObject => _gameObject;
		public Transform transform => _gameObject?.transform;
		public override string name { get { return _gameObject != null ? _gameObject.name : _name; } set { if (_gameObject != null) _gameObject.name = value; else _name = value; } }
		public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }

		// Hooks for other stand-in parts (physics): right after attaching, and when destroyed.
		internal virtual void OnAttached() { }
		internal virtual void OnDetached() { }

		public T GetComponent<T>() => _gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => _gameObject.GetComponent(type);
		public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>(false);
		public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				EnabledChanged();
			}
		}
		internal virtual void EnabledChanged() { }
		public bool isActiveAndEnabled => _enabled && !_destroyed && _gameObject != null && _gameObject.activeInHierarchy;
	}
}
