// Stand-in for the LeanTween plug-in's tween descriptor (LTDescr): one running tween and its
// chainable settings (ease, delay, callbacks, unscaled time, repeats and loop kinds).
using System;
using UnityEngine;

public class LTDescr
{
	internal enum Kind { Value, Move, MovePath, MoveLocal, MoveX, MoveY, MoveLocalY, Scale, Rotate, RotateZ, RotateLocal, RotateAround, Alpha, Color, DelayedCall }
	internal enum Loop { Once, Clamp, PingPong }

	public int id { get; internal set; }

	internal Kind kind;
	internal GameObject target;
	internal bool alive = true;
	internal bool started;
	internal float time;
	internal float passed;
	internal float delay;
	internal bool use_unscaled_time;
	internal LeanTweenType ease = LeanTweenType.linear;
	internal Loop loop = Loop.Once;
	internal int loop_count;            // cycles still to run after this one; negative runs forever
	internal bool backwards;            // ping-pong half running from the end back to the start

	internal Vector3 from, to;          // positions, scales, angles; x holds a float value
	internal Color from_color, to_color;
	internal Vector3 axis;              // rotateAround
	internal Vector3[] path;            // movePath: bezier segments of 4 points each
	internal float last_amount;         // rotateAround: degrees already applied

	internal Action<float> on_update_float;
	internal Action on_complete;

	public LTDescr setEase(LeanTweenType ease_type) { ease = ease_type; return this; }
	public LTDescr setDelay(float delay_time) { delay = delay_time; return this; }
	public LTDescr setOnComplete(Action on_complete_fn) { on_complete = on_complete_fn; return this; }

	/// <summary>True: runs on unscaled (real) frame time, so it keeps going while timeScale is 0.</summary>
	public LTDescr setUseEstimatedTime(bool use_estimated_time) { use_unscaled_time = use_estimated_time; return this; }

	/// <summary>Number of times the tween runs; a negative count repeats forever.</summary>
	public LTDescr setRepeat(int repeat)
	{
		loop_count = repeat < 0 ? -1 : Math.Max(0, repeat - 1);
		if (loop == Loop.Once && repeat != 1 && repeat != 0) loop = Loop.Clamp;
		return this;
	}
	public LTDescr setLoopPingPong() { loop = Loop.PingPong; if (loop_count == 0) loop_count = -1; return this; }
	public LTDescr setLoopClamp() { loop = Loop.Clamp; if (loop_count == 0) loop_count = -1; return this; }
	public LTDescr setLoopOnce() { loop = Loop.Once; return this; }
}
