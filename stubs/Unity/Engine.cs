// Stand-in for Unity's player loop and Time: Engine.Step() runs one frame with a fixed frame time (no wall clock),
// after the order in Unity's documented execution order. Also the object registry, Destroy, Instantiate (cloning) and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Time
	{
		internal static double _time, _unscaledTime, _fixedTime, _levelLoadTime;
		internal static float _deltaTime;
		internal static bool _inFixed;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		// Inside FixedUpdate Unity reports the fixed step and fixed time.
		public static float deltaTime => _inFixed ? fixedDeltaTime : _deltaTime;
		public static float time => (float)timeAsDouble;
		public static double timeAsDouble => _inFixed ? _fixedTime : _time;
		/// <summary>
		/// Always FrameTime, the fixed 1/60 s of one Step; Unity reports the measured real duration
		/// of the frame.
		/// </summary>
		public static float unscaledDeltaTime => Engine.FrameTime;
		public static float unscaledTime => (float)_unscaledTime;
		/// <summary>
		/// This grows only by FrameTime on each Step, so it counts simulated frames rather than
		/// wall-clock seconds as Unity does, and it stands still between Step calls.
		/// </summary>
		public static float realtimeSinceStartup => (float)_unscaledTime;
		public static int frameCount { get; internal set; }
	}

	public static class Engine
	{
		// The fixed frame time of one Step(), in unscaled seconds.
		public const float FrameTime = 1f / 60f;
		// Exceptions thrown by game code inside the loop are logged and counted (Unity logs and goes on).
		public static int ExceptionCount { get; private set; }

		internal enum Hook { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnGUI }

		static readonly List<GameObject> _objects = new List<GameObject>();
		static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		static readonly HashSet<MonoBehaviour> _tracked = new HashSet<MonoBehaviour>();
		static readonly List<(Object obj, double due)> _pendingDestroy = new List<(Object, double)>();
		internal static bool BuildingAsset;

		internal static void Register(GameObject go) { if (!go._isAsset) _objects.Add(go); }
		internal static void Track(MonoBehaviour mb)
		{
			if (mb._gameObject._isAsset || !_tracked.Add(mb)) return;
			int i = _behaviours.Count;
			while (i > 0 && Order(_behaviours[i - 1]) > Order(mb)) i--;
			_behaviours.Insert(i, mb);
		}
		// Unity's Script Execution Order (a project setting): Start, Update etc. call lower orders first; the default is 0.
		static readonly Dictionary<Type, int> _order = new Dictionary<Type, int>();
		public static void SetExecutionOrder(Type type, int order) { _order[type] = order; }
		static int Order(MonoBehaviour mb) => _order.TryGetValue(mb.GetType(), out int o) ? o : 0;
		internal static IEnumerable<GameObject> SceneObjects()
		{
			for (int i = 0; i < _objects.Count; i++) if (!_objects[i]._destroyed) yield return _objects[i];
		}

		// One frame.
		public static void Step()
		{
			Input.NextFrame();
			Time.frameCount++;
			Time._unscaledTime += FrameTime;
			// Each frame lasts exactly FrameTime rather than measured time, so deltaTime is 1/60 s
			// times timeScale (about 0.0167 at scale 1, and 0 when paused); the clamp only matters
			// if maximumDeltaTime is set below 1/60.
			Time._deltaTime = Math.Min(FrameTime, Time.maximumDeltaTime) * Time.timeScale;
			Time._time += Time._deltaTime;

			RunStarts();
			while (Time.fixedDeltaTime > 0f && Time._fixedTime + Time.fixedDeltaTime <= Time._time + 1e-9)
			{
				Time._fixedTime += Time.fixedDeltaTime;
				Time._inFixed = true;
				try
				{
					ForEachRunning(Hook.FixedUpdate);
					Physics2D.Simulate(Time.fixedDeltaTime);
					RunCoroutines(Coroutine.Phase.Fixed);
				}
				finally { Time._inFixed = false; }
			}
			RunStarts();
			ForEachRunning(Hook.Update);
			RunCoroutines(Coroutine.Phase.Update);
			ForEachRunning(Hook.LateUpdate);
			// after rendering, the immediate-mode GUI
			GUI.labels.Clear();
			// OnGUI runs once per frame here, while Unity calls it once per GUI event (layout,
			// repaint and each input event), which is usually several times a frame.
			ForEachRunning(Hook.OnGUI);
			RunCoroutines(Coroutine.Phase.EndOfFrame);
			ProcessDestroys();
			SceneManager.ProcessLoad();
			Compact();
		}
		public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

		// Destroys every object and resets Time, Input, Random and the registries (prefabs, scenes).
		public static void Reset()
		{
			foreach (GameObject go in _objects.ToArray()) if (!go._destroyed && go.transform._parent == null) DestroyNow(go);
			_objects.Clear(); _behaviours.Clear(); _tracked.Clear(); _pendingDestroy.Clear();
			Time._time = Time._unscaledTime = Time._fixedTime = Time._levelLoadTime = 0; Time._deltaTime = 0f; Time.frameCount = 0;
			Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f;
			Input.Clear();
			Screen.Reset();
			Random.InitState(0);
			Resources.Clear();
			_order.Clear();
			SceneManager.Clear();
			Application.quitRequested = false;
			ExceptionCount = 0;
		}

		static void RunStarts()
		{
			for (int i = 0; i < _behaviours.Count; i++)
			{
				MonoBehaviour mb = _behaviours[i];
				if (mb._started || !mb.isActiveAndEnabled) continue;
				mb._started = true;
				object r = CallHook(mb, Hook.Start);
				if (r is IEnumerator e && mb.isActiveAndEnabled) mb.StartCoroutine(e);
			}
		}
		static void ForEachRunning(Hook hook)
		{
			int n = _behaviours.Count;   // objects made during this pass wait for their Start
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour mb = _behaviours[i];
				if (mb._started && mb.isActiveAndEnabled) CallHook(mb, hook);
			}
		}
		static void RunCoroutines(Coroutine.Phase phase)
		{
			int n = _behaviours.Count;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour mb = _behaviours[i];
				if (mb._coroutines.Count == 0 || mb._destroyed) continue;
				foreach (Coroutine co in mb._coroutines.ToArray())
					if (co.Ready(phase)) co.Advance();
			}
		}
		static void Compact()
		{
			_objects.RemoveAll(g => g._destroyed);
			for (int i = _behaviours.Count - 1; i >= 0; i--)
				if (_behaviours[i]._destroyed) { _tracked.Remove(_behaviours[i]); _behaviours.RemoveAt(i); }
		}

		// ---- life-cycle calls and messages (methods of any access level, found on the class or its bases) ----
		static readonly Dictionary<Type, MethodInfo[]> _hooks = new Dictionary<Type, MethodInfo[]>();
		static readonly Dictionary<(Type, string), MethodInfo[]> _messages = new Dictionary<(Type, string), MethodInfo[]>();
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static MethodInfo[] Methods(Type type, string name)
		{
			if (_messages.TryGetValue((type, name), out MethodInfo[] found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(All))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
						list.Add(m);
			found = list.ToArray();
			_messages[(type, name)] = found;
			return found;
		}
		internal static MethodInfo FindMessage(Type type, string name, object value)
		{
			MethodInfo fallback = null;
			foreach (MethodInfo m in Methods(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
				if (ps.Length == 0 && fallback == null) fallback = m;
			}
			return fallback;
		}
		internal static object CallMessage(MonoBehaviour mb, MethodInfo m, object value)
		{
			try { return m.Invoke(mb, m.GetParameters().Length == 0 ? null : new object[] { value }); }
			catch (TargetInvocationException e) { Report(e.InnerException ?? e); return null; }
		}
		internal static object CallHook(MonoBehaviour mb, Hook hook)
		{
			Type type = mb.GetType();
			if (!_hooks.TryGetValue(type, out MethodInfo[] hooks))
			{
				hooks = new MethodInfo[9];
				for (int i = 0; i < 9; i++)
					foreach (MethodInfo m in Methods(type, ((Hook)i).ToString())) if (m.GetParameters().Length == 0) { hooks[i] = m; break; }
				_hooks[type] = hooks;
			}
			MethodInfo h = hooks[(int)hook];
			return h == null ? null : CallMessage(mb, h, null);
		}
		internal static void Report(Exception e)
		{
			ExceptionCount++;
			Debug.LogException(e);
		}

		// ---- Destroy ----
		internal static void ScheduleDestroy(Object obj, float t)
		{
			_pendingDestroy.Add((obj, t > 0f ? Time._time + t : double.NegativeInfinity));
		}
		static void ProcessDestroys()
		{
			if (_pendingDestroy.Count == 0) return;
			List<(Object obj, double due)> now = _pendingDestroy.FindAll(p => p.due <= Time._time);
			_pendingDestroy.RemoveAll(p => p.due <= Time._time);
			foreach ((Object obj, double due) in now) if (!obj._destroyed) DestroyNow(obj);
		}
		internal static void DestroyNow(Object obj)
		{
			if (obj._destroyed) return;
			if (obj is GameObject go)
			{
				List<GameObject> tree = new List<GameObject>();
				go.transform.CollectTree(tree);
				foreach (GameObject g in tree) if (g.activeInHierarchy) g.Deactivated();
				foreach (GameObject g in tree)
					foreach (Component c in g._components.ToArray()) Dispose(c);
				foreach (GameObject g in tree) g._destroyed = true;
				if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb) mb.Deactivate(true);
				Dispose(c);
				c._gameObject._components.Remove(c);
			}
			else obj._destroyed = true;
		}
		static void Dispose(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				if (mb._awoken) CallHook(mb, Hook.OnDestroy);
				mb.StopAllCoroutines();
			}
			c.OnDetached();
			c._destroyed = true;
		}

		// Re-parenting can change activeInHierarchy for the whole moved subtree.
		internal static void ParentChanged(Transform t, bool wasActive)
		{
			bool now = t._gameObject.activeInHierarchy;
			if (now == wasActive) return;
			List<GameObject> tree = new List<GameObject>();
			t.CollectTree(tree);
			foreach (GameObject g in tree)
				if (!now) g.Deactivated();
				else if (g.activeInHierarchy) g.Activated();
		}

		// ---- Instantiate: clone a GameObject tree, components and their serialized fields; references into the tree are remapped ----
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool worldSpace)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				Object copy = original is Material mat ? new Material(mat) : (Object)Activator.CreateInstance(original.GetType(), true);
				if (!(original is Material)) CopyFields(original, copy, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(srcGo.transform, null, map);
			root.name = srcGo.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> kv in map)
				if (kv.Key is Component src && !(src is Transform)) CopyFields(src, kv.Value, map);

			Transform rt = root.transform;
			if (parent != null)
			{
				rt._parent = parent; parent._children.Add(rt);
				if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
				else if (worldSpace) { rt.position = srcGo.transform.position; rt.rotation = srcGo.transform.rotation; }
			}
			else if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
			else { rt.localPosition = srcGo.transform.position; rt.eulerAngles = srcGo.transform.eulerAngles; }

			foreach (Object o in map.Values) if (o is Component c) c.OnAttached();
			if (root.activeInHierarchy)
			{
				List<GameObject> tree = new List<GameObject>();
				rt.CollectTree(tree);
				foreach (GameObject g in tree) if (g.activeInHierarchy) g.Activated();
			}
			return map[original];
		}
		static GameObject CloneTree(Transform src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject s = src._gameObject;
			GameObject g = new GameObject(s.name, src is RectTransform);
			g._activeSelf = s._activeSelf; g.layer = s.layer; g.tag = s.tag;
			map[s] = g; map[src] = g.transform;
			g.transform.CopyLocal(src);
			if (parent != null) { g.transform._parent = parent; parent._children.Add(g.transform); }
			foreach (Component c in s._components)
			{
				if (c is Transform || c._destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n._gameObject = g;
				g._components.Add(n);
				map[c] = n;
			}
			foreach (Transform ch in src._children) if (!ch._destroyed) CloneTree(ch, g.transform, map);
			return g;
		}

		// Unity copies serialized fields: public or [SerializeField], not static/readonly/[NonSerialized], of serializable types.
		static readonly Dictionary<Type, List<FieldInfo>> _serialized = new Dictionary<Type, List<FieldInfo>>();
		static List<FieldInfo> SerializedFields(Type type)
		{
			if (_serialized.TryGetValue(type, out List<FieldInfo> list)) return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				if (t == typeof(MonoBehaviour) || t == typeof(Component) || t == typeof(Transform) || t == typeof(RectTransform)) continue;
				bool engine = t.Assembly == typeof(Engine).Assembly;   // engine components: all their state
				foreach (FieldInfo f in t.GetFields(All))
					if (!f.IsInitOnly && (engine || !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType)))
						list.Add(f);
			}
			_serialized[type] = list;
			return list;
		}
		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
			return t.IsSerializable || t.IsValueType && t.Namespace == "UnityEngine";
		}
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields(src.GetType()))
				f.SetValue(dst, f.DeclaringType.Assembly == typeof(Engine).Assembly ? CopyShallow(f.GetValue(src), map) : CopyValue(f.GetValue(src), map, 0));
		}
		// Engine state: remap references, copy arrays and lists, share the rest.
		static object CopyShallow(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o) return map != null && map.TryGetValue(o, out Object m) ? m : o;
			if (v is Array a) { Array n = (Array)a.Clone(); for (int i = 0; i < n.Length; i++) if (n.GetValue(i) is Object e) n.SetValue(CopyShallow(e, map), i); return n; }
			if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{ IList n = (IList)Activator.CreateInstance(v.GetType()); foreach (object e in l) n.Add(CopyShallow(e, map)); return n; }
			return v;
		}
		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			if (v is Object o) return map != null && map.TryGetValue(o, out Object m) ? m : o;
			if (v is Array a)
			{
				Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (v is IList l && v.GetType().IsGenericType)
			{
				IList n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in l) n.Add(CopyValue(e, map, depth + 1));
				return n;
			}
			if (depth > 10) return v.GetType().IsValueType ? v : null;
			object c = v.GetType().IsValueType ? v : Activator.CreateInstance(v.GetType(), true);
			foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (!f.IsNotSerialized) f.SetValue(c, CopyValue(f.GetValue(v), map, depth + 1));
			return c;
		}
	}
}
