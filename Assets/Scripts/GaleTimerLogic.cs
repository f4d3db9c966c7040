/*
 * Shows a fading clock whose hand marks how far a timer has run. Each DisplayTimer call raises
 * alpha by 0.1 and FixedUpdate lowers it by 0.05 per step, so the clock stays visible only while
 * calls continue. When calls stop, it fades out and disables itself.
 */
using UnityEngine;

public class GaleTimerLogic : MonoBehaviour
{
	SpriteRenderer _clock_sprite;
	SpriteRenderer _clock_hand_sprite;
	
	Transform _transform;
	Transform _clock_hand_transform;

	float _curr_alpha;

	void Awake ()
	{
		_transform = transform;

		_clock_sprite = GetComponent<SpriteRenderer>();
		// GetComponentsInChildren includes this object's own renderer, so the hand is whichever of
		// the first two entries is not the clock.
		_clock_hand_sprite = GetComponentsInChildren<SpriteRenderer>()[1];

		if(_clock_sprite == _clock_hand_sprite)
		{
			_clock_hand_sprite = GetComponentsInChildren<SpriteRenderer>()[0];
		}
		_clock_hand_transform = _clock_hand_sprite.transform;
	}

	public void DisplayTimer(float percent_done)
	{
		if (percent_done > 1) percent_done = 1;
		if (percent_done < 0) percent_done = 0;

		enabled = true;

		_transform.localScale = PT2.gale_script.GetTransform().localScale.x > 0 ? Vector3.one : GL.flipped_x;

		_clock_hand_sprite.enabled = _clock_sprite.enabled = true;

		_curr_alpha += 0.1f;
		if (_curr_alpha > 1) _curr_alpha = 1;

		// A negative z angle turns the hand clockwise: 0.25 done gives -90 degrees.
		_clock_hand_transform.localEulerAngles = new Vector3(0, 0, -360 * percent_done);

		Color color = new Color(1, 1, 1, _curr_alpha);

		_clock_sprite.color = color;
		_clock_hand_sprite.color = color;
	}

	public void Jingle()
	{
		PT2.juicer.J_RotateSineWobble(_transform, 0.2f, 4);
	}

	public void Shake()
	{
		PT2.juicer.J_ShakeAdvanced(_transform, new Vector3(0, 1.5f, 0), 0.25f, 0.0625f, 0, false);
	}

	void FixedUpdate ()
	{
		_curr_alpha -= 0.05f;

		if (_curr_alpha <= 0)
		{
			_curr_alpha = 0;
		}

		Color color = new Color(1, 1, 1, _curr_alpha);

		_clock_sprite.color = color;
		_clock_hand_sprite.color = color;

		// Starting from full alpha, this point is reached 20 steps after the last DisplayTimer
		// call.
		if (_curr_alpha == 0)
		{
			_clock_hand_sprite.enabled = _clock_sprite.enabled = false;
			enabled = false;
		}
	}
}
