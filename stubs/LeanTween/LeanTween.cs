// Stand-in for the LeanTween plug-in's static API (LeanTween), with the game's own additions
// (SafeDelayedCall, SafeValue, OBJ_CLR_ON_LVL_LOAD). Tweens live in a slot table and are advanced
// once per frame by a hidden GameObject's MonoBehaviour, as the plug-in does.
// The "Safe" calls are bound to OBJ_CLR_ON_LVL_LOAD, which LevelBuildLogic cancels on every level
// load, so they never outlive the level that started them.
using System;
using UnityEngine;

/// <summary>
/// Runs tweens from a slot table. Each start call takes the first empty slot through _Add, doubling
/// the table when none is free, and gets a fresh id; _max_search bounds every scan and shrinks as
/// the top slots empty. Each frame the hidden updater calls update, which spends any delay first
/// and captures the start values on a tween's first run. It then eases and applies the ratio, and
/// either begins the next loop cycle or removes the tween before calling its on_complete.
/// Destroying the current updater empties the table.
/// </summary>
public static class LeanTween
{
	private static LTDescr[] _tweens = new LTDescr[400];
	private static int _max_search;     // one past the highest slot in use
	private static int _next_id = 1;
	private static LeanTweenUpdater _updater;
	private static GameObject _obj_clr_on_lvl_load;

	/// <summary>One past the highest tween slot in use: a measure of how busy LeanTween is.</summary>
	public static int maxSearch => _max_search;

	/// <summary>Owner of the Safe* calls; cancel it to drop them all (done on level loads).</summary>
	public static GameObject OBJ_CLR_ON_LVL_LOAD
	{
		get
		{
			if (_obj_clr_on_lvl_load == null)
			{
				_obj_clr_on_lvl_load = new GameObject("~LeanTween_ClearOnLevelLoad");
				_obj_clr_on_lvl_load.hideFlags = HideFlags.HideAndDontSave;
				UnityEngine.Object.DontDestroyOnLoad(_obj_clr_on_lvl_load);
			}
			return _obj_clr_on_lvl_load;
		}
	}

	/// <summary>Sets room for this many tweens at once (only while none is running).</summary>
	public static void init(int max_simultaneous_tweens)
	{
		if (_max_search == 0 && max_simultaneous_tweens > 0) _tweens = new LTDescr[max_simultaneous_tweens];
		_EnsureUpdater();
	}

	// ---- starting tweens ----

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		LTDescr d = _Add(gameObject, LTDescr.Kind.Value, time);
		d.on_update_float = callOnUpdate;
		d.from = new Vector3(from, 0f, 0f);
		d.to = new Vector3(to, 0f, 0f);
		return d;
	}

	public static LTDescr SafeValue(Action<float> callOnUpdate, float from, float to, float time)
	{
		return value(OBJ_CLR_ON_LVL_LOAD, callOnUpdate, from, to, time);
	}

	public static LTDescr delayedCall(float delayTime, Action callback)
	{
		return delayedCall(_EnsureUpdater().gameObject, delayTime, callback);
	}

	public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
	{
		LTDescr d = _Add(gameObject, LTDescr.Kind.DelayedCall, delayTime);
		d.on_complete = callback;
		return d;
	}

	public static LTDescr SafeDelayedCall(float delayTime, Action callback)
	{
		return delayedCall(OBJ_CLR_ON_LVL_LOAD, delayTime, callback);
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return _AddTo(gameObject, LTDescr.Kind.Move, to, time); }
	/// <summary>Moves along bezier curves given as groups of four points: start, the handle
	/// nearer the end, the handle nearer the start, end.</summary>
	public static LTDescr move(GameObject gameObject, Vector3[] to, float time)
	{
		LTDescr d = _Add(gameObject, LTDescr.Kind.MovePath, time);
		d.path = to;
		return d;
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) { return _AddTo(gameObject, LTDescr.Kind.MoveLocal, to, time); }
	public static LTDescr moveX(GameObject gameObject, float to, float time) { return _AddTo(gameObject, LTDescr.Kind.MoveX, new Vector3(to, 0f, 0f), time); }
	public static LTDescr moveY(GameObject gameObject, float to, float time) { return _AddTo(gameObject, LTDescr.Kind.MoveY, new Vector3(to, 0f, 0f), time); }
	public static LTDescr moveLocalY(GameObject gameObject, float to, float time) { return _AddTo(gameObject, LTDescr.Kind.MoveLocalY, new Vector3(to, 0f, 0f), time); }
	public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return _AddTo(gameObject, LTDescr.Kind.Scale, to, time); }
	public static LTDescr rotate(GameObject gameObject, Vector3 to, float time) { return _AddTo(gameObject, LTDescr.Kind.Rotate, to, time); }
	public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) { return _AddTo(gameObject, LTDescr.Kind.RotateLocal, to, time); }
	public static LTDescr rotateZ(GameObject gameObject, float to, float time) { return _AddTo(gameObject, LTDescr.Kind.RotateZ, new Vector3(to, 0f, 0f), time); }
	public static LTDescr alpha(GameObject gameObject, float to, float time) { return _AddTo(gameObject, LTDescr.Kind.Alpha, new Vector3(to, 0f, 0f), time); }

	/// <summary>Turns the object by add degrees about axis, around its own position.</summary>
	public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
	{
		LTDescr d = _AddTo(gameObject, LTDescr.Kind.RotateAround, new Vector3(add, 0f, 0f), time);
		d.axis = axis;
		return d;
	}

	public static LTDescr color(GameObject gameObject, Color to, float time)
	{
		LTDescr d = _Add(gameObject, LTDescr.Kind.Color, time);
		d.to_color = to;
		return d;
	}

	// ---- queries and cancelling ----

	public static bool isTweening(int uniqueId)
	{
		return _Find(uniqueId) != null;
	}

	public static void cancel(int uniqueId)
	{
		LTDescr d = _Find(uniqueId);
		if (d != null) _Remove(d);
	}

	/// <summary>Stops every tween on the object without calling its callbacks.</summary>
	public static void cancel(GameObject gameObject)
	{
		if (ReferenceEquals(gameObject, null)) return;
		for (int i = 0; i < _max_search; i++)
		{
			LTDescr d = _tweens[i];
			if (d != null && ReferenceEquals(d.target, gameObject)) _Remove(d);
		}
	}

	// ---- per frame ----

	/// <summary>Advances every running tween by one frame (called by the hidden updater).</summary>
	internal static void update()
	{
		int count = _max_search;
		for (int i = 0; i < count; i++)
		{
			LTDescr d = _tweens[i];
			if (d == null || !d.alive) continue;
			// A destroyed target ends its tweens silently.
			if (d.target == null) { _Remove(d); continue; }

			float dt = d.use_unscaled_time ? Time.unscaledDeltaTime : Time.deltaTime;
			if (d.delay > 0f)
			{
				d.delay -= dt;
				if (d.delay > 0f) continue;
				dt = -d.delay;
				d.delay = 0f;
			}
			if (!d.started) _Start(d);

			d.passed += dt;
			bool cycle_done = d.passed >= d.time;
			float ratio = d.time > 0f ? Mathf.Clamp01(d.passed / d.time) : 1f;
			_Apply(d, _Ease(d.ease, d.backwards ? 1f - ratio : ratio));
			if (!d.alive || !cycle_done) continue;

			if (d.loop != LTDescr.Loop.Once && d.loop_count != 0)
			{
				if (d.loop_count > 0) d.loop_count--;
				d.passed = d.time > 0f ? d.passed - d.time : 0f;
				if (d.loop == LTDescr.Loop.PingPong) d.backwards = !d.backwards;
				else if (d.kind == LTDescr.Kind.RotateAround) d.last_amount = 0f;
				continue;
			}
			Action done = d.on_complete;
			_Remove(d);
			if (done != null) done();
		}
	}

	// ---- helpers ----

	private static LTDescr _AddTo(GameObject gameObject, LTDescr.Kind kind, Vector3 to, float time)
	{
		LTDescr d = _Add(gameObject, kind, time);
		d.to = to;
		return d;
	}

	private static LTDescr _Add(GameObject gameObject, LTDescr.Kind kind, float time)
	{
		_EnsureUpdater();
		int slot = Array.IndexOf(_tweens, null);
		if (slot < 0)
		{
			Debug.LogWarning("LeanTween: more than " + _tweens.Length + " tweens at once; making room for more.");
			slot = _tweens.Length;
			Array.Resize(ref _tweens, _tweens.Length * 2);
		}
		LTDescr d = new LTDescr();
		d.id = _next_id++;
		d.kind = kind;
		d.target = gameObject;
		d.time = time;
		_tweens[slot] = d;
		if (slot >= _max_search) _max_search = slot + 1;
		return d;
	}

	private static LTDescr _Find(int uniqueId)
	{
		for (int i = 0; i < _max_search; i++)
		{
			if (_tweens[i] != null && _tweens[i].id == uniqueId) return _tweens[i];
		}
		return null;
	}

	private static void _Remove(LTDescr d)
	{
		d.alive = false;
		int slot = Array.IndexOf(_tweens, d);
		if (slot < 0) return;
		_tweens[slot] = null;
		while (_max_search > 0 && _tweens[_max_search - 1] == null) _max_search--;
	}

	internal static void Clear()
	{
		for (int i = 0; i < _tweens.Length; i++)
		{
			if (_tweens[i] != null) _tweens[i].alive = false;
			_tweens[i] = null;
		}
		_max_search = 0;
	}

	private static LeanTweenUpdater _EnsureUpdater()
	{
		if (_updater == null)
		{
			GameObject obj = new GameObject("~LeanTween");
			obj.hideFlags = HideFlags.HideAndDontSave;
			UnityEngine.Object.DontDestroyOnLoad(obj);
			_updater = obj.AddComponent<LeanTweenUpdater>();
		}
		return _updater;
	}

	internal static void UpdaterDestroyed(LeanTweenUpdater updater)
	{
		if (!ReferenceEquals(updater, _updater)) return;
		_updater = null;
		Clear();
	}

	// Captures the starting values when the tween first runs (after any delay).
	private static void _Start(LTDescr d)
	{
		d.started = true;
		Transform t = d.target.transform;
		switch (d.kind)
		{
			case LTDescr.Kind.Move: d.from = t.position; break;
			case LTDescr.Kind.MoveLocal: d.from = t.localPosition; break;
			case LTDescr.Kind.MoveX: d.from = new Vector3(t.position.x, 0f, 0f); break;
			case LTDescr.Kind.MoveY: d.from = new Vector3(t.position.y, 0f, 0f); break;
			case LTDescr.Kind.MoveLocalY: d.from = new Vector3(t.localPosition.y, 0f, 0f); break;
			case LTDescr.Kind.Scale: d.from = t.localScale; break;
			case LTDescr.Kind.Rotate: d.from = t.eulerAngles; break;
			case LTDescr.Kind.RotateLocal: d.from = t.localEulerAngles; break;
			case LTDescr.Kind.RotateZ: d.from = new Vector3(t.eulerAngles.z, 0f, 0f); break;
			case LTDescr.Kind.RotateAround: d.from = Vector3.zero; d.last_amount = 0f; break;
			case LTDescr.Kind.Alpha:
			{
				SpriteRenderer sr = d.target.GetComponent<SpriteRenderer>();
				d.from = new Vector3(sr != null ? sr.color.a : 1f, 0f, 0f);
				break;
			}
			case LTDescr.Kind.Color:
			{
				SpriteRenderer sr = d.target.GetComponent<SpriteRenderer>();
				d.from_color = sr != null ? sr.color : Color.white;
				break;
			}
		}
	}

	private static void _Apply(LTDescr d, float k)
	{
		Transform t = d.target.transform;
		Vector3 v = d.from + (d.to - d.from) * k;
		switch (d.kind)
		{
			case LTDescr.Kind.Value: if (d.on_update_float != null) d.on_update_float(v.x); return;
			case LTDescr.Kind.DelayedCall: return;
			case LTDescr.Kind.Move: t.position = v; break;
			case LTDescr.Kind.MovePath: t.position = _PointOnPath(d.path, k); break;
			case LTDescr.Kind.MoveLocal: t.localPosition = v; break;
			case LTDescr.Kind.MoveX: t.position = new Vector3(v.x, t.position.y, t.position.z); break;
			case LTDescr.Kind.MoveY: t.position = new Vector3(t.position.x, v.x, t.position.z); break;
			case LTDescr.Kind.MoveLocalY: t.localPosition = new Vector3(t.localPosition.x, v.x, t.localPosition.z); break;
			case LTDescr.Kind.Scale: t.localScale = v; break;
			case LTDescr.Kind.Rotate: t.eulerAngles = v; break;
			case LTDescr.Kind.RotateLocal: t.localEulerAngles = v; break;
			case LTDescr.Kind.RotateZ: t.eulerAngles = new Vector3(t.eulerAngles.x, t.eulerAngles.y, v.x); break;
			case LTDescr.Kind.RotateAround:
				t.RotateAround(t.position, d.axis, v.x - d.last_amount);
				d.last_amount = v.x;
				break;
			case LTDescr.Kind.Alpha:
			{
				SpriteRenderer sr = d.target.GetComponent<SpriteRenderer>();
				if (sr != null) { Color c = sr.color; c.a = v.x; sr.color = c; }
				break;
			}
			case LTDescr.Kind.Color:
			{
				SpriteRenderer sr = d.target.GetComponent<SpriteRenderer>();
				if (sr != null) sr.color = d.from_color + (d.to_color - d.from_color) * k;
				break;
			}
		}
		if (d.on_update_float != null) d.on_update_float(k);
	}

	// Position at k in [0, 1] along the path's bezier segments, each segment an equal share of k.
	private static Vector3 _PointOnPath(Vector3[] path, float k)
	{
		int segments = path.Length / 4;
		if (segments == 0) return path.Length > 0 ? path[0] : Vector3.zero;
		float s = Mathf.Clamp01(k) * segments;
		int i = Mathf.Min((int)s, segments - 1);
		float u = s - i;
		Vector3 p0 = path[i * 4], h1 = path[i * 4 + 2], h2 = path[i * 4 + 1], p3 = path[i * 4 + 3];
		float w = 1f - u;
		return w * w * w * p0 + 3f * w * w * u * h1 + 3f * w * u * u * h2 + u * u * u * p3;
	}

	// Easing curves over t in [0, 1].
	private static float _Ease(LeanTweenType ease, float t)
	{
		switch (ease)
		{
			case LeanTweenType.easeInQuad: return t * t;
			case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
			case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
			case LeanTweenType.easeOutCubic: return 1f - Mathf.Pow(1f - t, 3f);
			case LeanTweenType.easeOutQuint: return 1f - Mathf.Pow(1f - t, 5f);
			case LeanTweenType.easeInOutQuint: return t < 0.5f ? 16f * Mathf.Pow(t, 5f) : 1f - Mathf.Pow(-2f * t + 2f, 5f) / 2f;
			case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
			case LeanTweenType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
			case LeanTweenType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
			case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case LeanTweenType.easeOutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
			// Any other ease type runs linear here, unlike LeanTween, which gives the rest (back,
			// bounce, elastic and others) curves of their own.
			default: return t;
		}
	}
}

/// <summary>Hidden per-frame driver of the tweens.</summary>
internal sealed class LeanTweenUpdater : MonoBehaviour
{
	void Update()
	{
		LeanTween.update();
	}

	void OnDestroy()
	{
		LeanTween.UpdaterDestroyed(this);
	}
}
