// Stands in for Unity's Animator (UnityEngine.Animator, AnimatorStateInfo). There are no controllers or clips here:
// integer parameters are kept, a changed value counts as a transition into a new state, and the current state's
// normalizedTime advances with game time times speed over a placeholder clip length (1 s), as Unity documents
// normalizedTime (whole part = loops done). Time is computed lazily from Time, so no loop hook is needed.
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
		float _speed = 1f;
		float _stateTime;     // seconds played in the current state, up to _stamp
		double _stamp;        // game time (Time.time of the frame) when _stateTime was last brought up to date

		public float speed { get { return _speed; } set { Advance(); _speed = value; } }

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
		}

		public int GetInteger(int id) => _ints.TryGetValue(id, out int v) ? v : 0;

		/// <summary>Jumps the current state to the given normalized time.</summary>
		public void ForceStateNormalizedTime(float normalizedTime)
		{
			Advance();
			_stateTime = normalizedTime * ClipLength;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Advance();
			return new AnimatorStateInfo { _normalizedTime = _stateTime / ClipLength, _length = ClipLength };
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
		}
	}
}
