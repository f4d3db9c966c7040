// Stands in for Unity's Animator (UnityEngine.Animator, AnimatorStateInfo) and, as data, its controller and clips
// (RuntimeAnimatorController, AnimationClip, AnimationEvent): integer parameters are kept, a changed value counts as a
// transition into a new state, and the current state's normalizedTime advances with game time times speed over the
// state's clip length (a placeholder 1 s without a clip), as Unity documents normalizedTime (whole part = loops done).
// A controller picks a clip per value of one int parameter; the clip's events call the named method on the
// animator's GameObject as its time passes them, once per frame like Unity's animator update (a hidden updater).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal float _normalizedTime, _length;
		public float normalizedTime => _normalizedTime;
		/// <summary>Clip length in seconds.</summary>
		public float length => _length;
	}

	public class Animator : Behaviour
	{
		// Placeholder length of every state's clip, in seconds.
		internal const float ClipLength = 1f;

		readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
		RuntimeAnimatorController _controller;
		float _eventTime = -1f;  // state time up to which the current clip's events have been sent
		float _speed = 1f;
		float _stateTime;     // seconds played in the current state, up to _stamp
		double _stamp;        // game time (Time.time of the frame) when _stateTime was last brought up to date

		public float speed { get { return _speed; } set { Advance(); _speed = value; } }

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return _controller; }
			set { _controller = value; AnimatorUpdater.Track(this); }
		}

		AnimationClip Clip => _controller != null && _controller._states.TryGetValue(GetInteger(_controller._parameter), out AnimationClip c) ? c : null;
		float Length => Clip != null && Clip.length > 0f ? Clip.length : ClipLength;

		/// <summary>A parameter id from its name (deterministic string hash).</summary>
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name ?? "") { h = (h ^ c) * 16777619; }
			return (int)h;
		}

		public void SetInteger(int id, int value)
		{
			if (_ints.TryGetValue(id, out int old) && old == value) { return; }
			_ints[id] = value;
			Advance();
			_stateTime = 0f;
			_eventTime = -1f;
		}

		public int GetInteger(int id) => _ints.TryGetValue(id, out int v) ? v : 0;

		/// <summary>Jumps the current state to the given normalized time.</summary>
		public void ForceStateNormalizedTime(float normalizedTime)
		{
			Advance();
			_stateTime = normalizedTime * Length;
			_eventTime = _stateTime - 1e-4f;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Advance();
			return new AnimatorStateInfo { _normalizedTime = _stateTime / Length, _length = Length };
		}

		// The animator plays while enabled on an active object, in scaled game time (frame time, also inside FixedUpdate).
		void Advance()
		{
			double now = Time._time;
			if (now > _stamp && _enabled && _gameObject != null && _gameObject.activeInHierarchy)
			{
				_stateTime += (float)(now - _stamp) * _speed;
			}
			_stamp = now;
		}

		internal override void EnabledChanged()
		{
			// enabled has already changed: bring time up to now as if the old state had held
			_enabled = !_enabled;
			Advance();
			_enabled = !_enabled;
		}

		// A new or cloned animator starts its state now, like an animator that has just been enabled.
		internal override void OnAttached()
		{
			_stateTime = 0f;
			_stamp = Time._time;
			_eventTime = -1f;
			AnimatorUpdater.Track(this);
		}

		// Sends the events of the current clip that the state's time has passed since the last update.
		internal void SendEvents()
		{
			Advance();
			AnimationClip clip = Clip;
			if (clip == null || _stateTime <= _eventTime) { return; }
			int id = GetInteger(_controller._parameter);
			float from = _eventTime, to = _stateTime, length = Length;
			_eventTime = _stateTime;
			// A looping clip sends its events again each time round; a clip that does not loop sends them once.
			int first = clip.isLooping ? (int)Mathf.Floor(Mathf.Max(from, 0f) / length) : 0;
			int last = clip.isLooping ? (int)Mathf.Floor(to / length) : 0;
			for (int loop = first; loop <= last; loop++)
			{
				foreach (AnimationEvent e in clip._events)
				{
					float t = loop * length + e.time;
					if (t <= from || t > to) { continue; }
					if (_gameObject == null || _gameObject._destroyed || !_enabled || GetInteger(_controller._parameter) != id) { return; }
					_gameObject.SendMessage(e.functionName, e.stringParameter != null ? (object)e.stringParameter : e.intParameter, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	/// <summary>Unity's AnimationEvent: at time (seconds into the clip) the animator's GameObject is sent functionName,
	/// with stringParameter when set, else intParameter.</summary>
	public class AnimationEvent
	{
		public float time;
		public string functionName;
		public int intParameter;
		public string stringParameter;
	}

	/// <summary>A clip as data: its length, whether it loops, and its events.</summary>
	public class AnimationClip : Object
	{
		public float length = 1f;
		public bool isLooping;
		internal readonly List<AnimationEvent> _events = new List<AnimationEvent>();
		public void AddEvent(AnimationEvent evt) { _events.Add(evt); }
	}

	/// <summary>An animator controller as data: the state whose clip plays is chosen by the value of one int
	/// parameter (the transitions of a controller whose conditions test that parameter).</summary>
	public class RuntimeAnimatorController : Object
	{
		internal readonly int _parameter;
		internal readonly Dictionary<int, AnimationClip> _states = new Dictionary<int, AnimationClip>();
		public RuntimeAnimatorController(string parameter) { _parameter = Animator.StringToHash(parameter); }
		public void AddState(int value, AnimationClip clip) { _states[value] = clip; }
	}

	// The animators with a controller in the scene get their events sent once a frame by a hidden object's behaviour.
	internal sealed class AnimatorUpdater : MonoBehaviour
	{
		static readonly List<Animator> _animators = new List<Animator>();
		static AnimatorUpdater _updater;

		internal static void Track(Animator animator)
		{
			if (animator.runtimeAnimatorController == null || animator._gameObject == null || animator._gameObject._isAsset || _animators.Contains(animator)) { return; }
			_animators.Add(animator);
			if (_updater == null)
			{
				GameObject go = new GameObject("~Animators");
				go.hideFlags = HideFlags.HideAndDontSave;
				DontDestroyOnLoad(go);
				_updater = go.AddComponent<AnimatorUpdater>();
			}
		}

		void Update()
		{
			_animators.RemoveAll(a => a._destroyed || a._gameObject == null || a._gameObject._destroyed);
			foreach (Animator a in _animators.ToArray()) { a.SendEvents(); }
		}

		void OnDestroy()
		{
			if (ReferenceEquals(this, _updater)) { _updater = null; _animators.Clear(); }
		}
	}
}
