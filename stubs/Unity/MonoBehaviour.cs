// Stand-in for Unity's MonoBehaviour: life-cycle state, coroutines, print (called by the player loop in Engine.cs), after Unity's public docs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _onEnabled, _started;
		internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

		// Object became active in the hierarchy: Awake once (even when disabled), then OnEnable if enabled.
		internal void Activate()
		{
			if (!_awoken)
			{
				_awoken = true;
				Engine.Track(this);
				Engine.CallHook(this, Engine.Hook.Awake);
			}
			if (_enabled && !_onEnabled && !_destroyed && _gameObject.activeInHierarchy)
			{
				_onEnabled = true;
				Engine.CallHook(this, Engine.Hook.OnEnable);
			}
		}
		internal void Deactivate(bool objectDeactivated)
		{
			if (_onEnabled)
			{
				_onEnabled = false;
				Engine.CallHook(this, Engine.Hook.OnDisable);
			}
			if (objectDeactivated) StopAllCoroutines();
		}
		internal override void EnabledChanged()
		{
			if (_destroyed || _gameObject == null || !_gameObject.activeInHierarchy) return;
			if (_enabled) Activate();
			else Deactivate(false);
		}

		public static void print(object message) { Debug.Log(message); }

		// Coroutines: run at once up to the first yield, then resumed by the player loop.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) return null;
			if (_gameObject == null || !_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(this, routine);
			_coroutines.Add(co);
			co.Advance();
			return co;
		}
		public void StopAllCoroutines() { foreach (Coroutine c in _coroutines.ToArray()) c.Stop(); }
	}

	public class YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	// A running coroutine: a stack of enumerators (nested IEnumerators run inside it) and what it waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Phase { Update, Fixed, EndOfFrame }
		internal readonly MonoBehaviour _owner;
		internal readonly IEnumerator _root;
		readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal bool _done;
		internal Phase _phase;
		int _afterFrame;           // resume no earlier than the frame after this one
		Coroutine _waitingOn;

		internal Coroutine(MonoBehaviour owner, IEnumerator root)
		{
			_owner = owner; _root = root;
			_stack.Push(root);
		}

		internal void Stop() { _done = true; _owner._coroutines.Remove(this); }

		internal bool Ready(Phase phase)
		{
			if (_done || phase != _phase) return false;
			if (_waitingOn != null) return _waitingOn._done;
			if (phase == Phase.Update && Time.frameCount <= _afterFrame) return false;
			return true;
		}

		internal void Advance()
		{
			_waitingOn = null;
			while (!_done)
			{
				if (_owner._destroyed) { Stop(); return; }
				IEnumerator top = _stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Engine.Report(e); Stop(); return; }
				if (!more)
				{
					_stack.Pop();
					if (_stack.Count == 0) { Stop(); return; }
					continue;
				}
				object y = top.Current;
				_phase = Phase.Update;
				_afterFrame = Time.frameCount;
				switch (y)
				{
					case WaitForFixedUpdate _: _phase = Phase.Fixed; return;
					case WaitForEndOfFrame _: _phase = Phase.EndOfFrame; return;
					case Coroutine c: _waitingOn = c; return;
					case IEnumerator e: _stack.Push(e); continue;
					default: return;   // null and anything else: the next frame
				}
			}
		}
	}
}
