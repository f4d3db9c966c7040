/*
 * Provides a test box for LeanTween easing. Each damage alert flips orientation, starts the tweens
 * enabled by the inspector flags, and pushes the Rigidbody2D away from the hit point.
 */
using UnityEngine;

public class LeanTestLogic : MonoBehaviour
{
	public bool orientation = false;
	public Color color1;
	public Color color2;
	
	public LeanTweenType lean_tween_type;
	public bool SCALE_LEANTWEEN = false;
	public bool ALPHA_LEANTWEEN = false;
	public bool COLOR_LEANTWEEN = false;
	public bool MOVE_LEANTWEEN = false;
	public bool ROTATE_LEANTWEEN = false;
	public bool ROTATEAROUND_LEANTWEEN = false;
	public bool ROTATEZ_LEANTWEEN = false;
	
	public int repeat = 1;
	public float to_value = 1f;
	public float from_value = 1f;
	public float time_value = 1f;
	
	public bool SET_LOOP_PINGPONG = false;
	public bool SET_LOOP_CLAMP = false;
	public bool SET_LOOP_ONCE = false;

	void _DoLeanTweenEffects()
	{
		// Scale, alpha and color alternate between their two targets on successive calls. Move,
		// rotate, rotateAround and rotateZ apply the same offset every time.
		orientation = !orientation;
		LTDescr current_leantween = null;
		if (SCALE_LEANTWEEN)
		{
			// This cancels every tween on the object, including any started earlier, before the
			// scale tween begins. It runs only when scale is enabled.
			LeanTween.cancel(gameObject);
			if (orientation)
			{
				current_leantween = LeanTween.scale(gameObject, new Vector3(to_value, to_value, to_value), time_value).setEase(lean_tween_type);
			}
			else
			{
				current_leantween = LeanTween.scale(gameObject, new Vector3(from_value, from_value, from_value), time_value).setEase(lean_tween_type);
			}
		}
		if (ALPHA_LEANTWEEN)
		{
			if (orientation)
			{
				current_leantween = LeanTween.alpha(gameObject, to_value, time_value).setEase(lean_tween_type);
			}
			else
			{
				current_leantween = LeanTween.alpha(gameObject, from_value, time_value).setEase(lean_tween_type);
			}
		}
		if (COLOR_LEANTWEEN)
		{
			if (orientation)
			{
				current_leantween = LeanTween.color(gameObject, color1, time_value).setEase(lean_tween_type);
			}
			else
			{
				current_leantween = LeanTween.color(gameObject, color2, time_value).setEase(lean_tween_type);
			}
		}
		if (MOVE_LEANTWEEN)
		{
			current_leantween = LeanTween.move(gameObject, new Vector2(transform.position.x, transform.position.y) + new Vector2(2f, 2f), time_value).setEase(lean_tween_type);
		}
		if (ROTATE_LEANTWEEN)
		{
			current_leantween = LeanTween.rotate(gameObject, transform.eulerAngles + new Vector3(0f, 0f, 180f), time_value).setEase(lean_tween_type);
		}
		if (ROTATEAROUND_LEANTWEEN)
		{
			current_leantween = LeanTween.rotateAround(gameObject, Vector3.back, 90f, time_value).setEase(lean_tween_type);
		}
		if (ROTATEZ_LEANTWEEN)
		{
			current_leantween = LeanTween.rotateZ(gameObject, 90f, time_value).setEase(lean_tween_type);
		}

		// current_leantween is overwritten by each enabled branch, so repeat and loop settings
		// apply only to the last tween started.
		if (current_leantween != null)
		{
			current_leantween.setRepeat(repeat);
			if (SET_LOOP_PINGPONG) {current_leantween.setLoopPingPong();}
			if (SET_LOOP_CLAMP) {current_leantween.setLoopClamp();}
			if (SET_LOOP_ONCE) {current_leantween.setLoopOnce();}
		}
	}

	public void ReceiveDamageAlert_DEPREC(bool still_alive, Vector2 suggested_knockback, Vector2 hitbox_center)
	{
		print("I, a box, was damaged!" + orientation);
		_DoLeanTweenEffects();

		// Knockback
		float magnitude = suggested_knockback.x + suggested_knockback.y;
		// The push points from the hitbox centre to this object and is scaled with
		// GL.M_Vector2MakeSum1 before it is multiplied by the speed.
		Vector2 direction = new Vector2(transform.position.x - hitbox_center.x, transform.position.y - hitbox_center.y);
		GetComponent<Rigidbody2D>().velocity = magnitude * GL.M_Vector2MakeSum1(direction);
	}
}
