/*
 * Animates one pooled light: each FixedUpdate runs an optional shape behavior (StateFn, acting on
 * range, intensity or rotation) and an optional color behavior (ColorFn), and each LateUpdate can
 * track a named object's position. SetLightBehavior and SetColorBehavior pick the delegate and
 * load its parameters into generic fields whose meaning depends on the behavior; both also drop
 * any follow target, so SetFollowTarget has to be called after them. The RealTime_ methods run
 * one-off LeanTween transitions and refuse to fight a behavior over the same property, and
 * RealTime_Exit stops everything and fades the light out.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class LightUnitLogic : MonoBehaviour
{
	public Light _light;

	public Transform _transform;

	/// <summary>
	/// Per-tick shape behavior; null leaves range, intensity and rotation alone.
	/// </summary>
	private Action StateFn;

	/// <summary>
	/// Meaning depends on the behavior chosen in SetLightBehavior: usually _float_1 and _float_2
	/// are the low and high limits, _float_3 a step, interval or timer, and _float_4 a period,
	/// timer or current angle.
	/// </summary>
	private float _float_1;

	private float _float_2;

	private float _float_3;

	private float _float_4;

	/// <summary>
	/// Direction flag for the back-and-forth behaviors: true means rising.
	/// </summary>
	private bool _bool_1;

	private Action ColorFn;

	private Color _from_color;

	private Color _to_color;

	private float _color_time1;

	private float _color_time2;

	private bool _color_bool;

	/// <summary>
	/// LateUpdate resolves this name to _follow_target lazily, because the named object may not be
	/// registered yet when the light is set up.
	/// </summary>
	public string _follow_target_name;

	public Transform _follow_target;

	private float _follow_offset_x;

	private float _follow_offset_y;

	private float _gis_from_val;

	private float _gis_goal_val;

	public enum LIGHT_OBJ_BEHAVIOR
	{
		STATIC,
		PULSATE_RANGE,
		PULSATE_INTENSITY,
		ERRATIC,
		ROTATE,
		ROTATE_BACK_FORTH,
		SINE_RANGE,
		SINE_ROTATE
	}

	public enum COLOR_BEHAVIOR
	{
		STATIC,
		BACK_N_FORTH,
		RANDOM,
		BINARY,
		SINE
	}

	private void Awake()
	{
		this._light = base.GetComponent<Light>();
		this._transform = base.transform;
		// A fresh light does nothing per tick until SetLightBehavior assigns a behavior.
		this.StateFn = null;
	}

	private void FixedUpdate()
	{
		if (this.StateFn != null)
		{
			this.StateFn();
		}
		if (this.ColorFn != null)
		{
			this.ColorFn();
		}
	}

	public void SetLightBehavior(LightUnitLogic.LIGHT_OBJ_BEHAVIOR behavior, float float_1, float float_2, float float_3, float float_4 = 0f)
	{
		// Clearing the follow target here means SetFollowTarget must come after this call or the
		// follow is lost.
		this._follow_target_name = null;
		this._follow_target = null;
		this._float_1 = float_1;
		this._float_2 = float_2;
		this._float_3 = float_3;
		this._float_4 = float_4;
		switch (behavior)
		{
		case LightUnitLogic.LIGHT_OBJ_BEHAVIOR.STATIC:
			this.StateFn = null;
			break;
		case LightUnitLogic.LIGHT_OBJ_BEHAVIOR.PULSATE_RANGE:
			this._bool_1 = true;
			this.StateFn = new Action(this._Behavior_LightRangeBackForth);
			break;
		case LightUnitLogic.LIGHT_OBJ_BEHAVIOR.PULSATE_INTENSITY:
			this._bool_1 = true;
			this.StateFn = new Action(this._Behavior_LightIntensityBackForth);
			break;
		case LightUnitLogic.LIGHT_OBJ_BEHAVIOR.ERRATIC:
			this.StateFn = new Action(this._Behavior_ErraticLight);
			break;
		case LightUnitLogic.LIGHT_OBJ_BEHAVIOR.ROTATE_BACK_FORTH:
			// _float_4 arrives as the sweep time in seconds and becomes a per-tick step. Example:
			// limits 30 and 90 over 2 seconds with a 0.02 fixed step give (90-30)/2*0.02 = 0.6
			// degrees per tick. With _float_4 zero, _float_3 is used as passed.
			if (this._float_4 != 0f)
			{
				this._float_3 = (this._float_2 - this._float_1) / this._float_4 * Time.fixedDeltaTime;
			}
			// _float_4 is then reused as the current angle, starting at the midpoint: 60 in the
			// example above.
			this._float_4 = this._float_1 + (this._float_2 - this._float_1) / 2f;
			this.StateFn = new Action(this._Behavior_RotateBackForth);
			break;
		case LightUnitLogic.LIGHT_OBJ_BEHAVIOR.ROTATE:
			// _float_1 is degrees added per tick and _float_2 the starting angle; the light is
			// placed there at once so the first frame does not show the old rotation.
			this._float_4 = this._float_2;
			this._transform.eulerAngles = new Vector3(this._float_2 - 180f, 270f, 0f);
			this.StateFn = new Action(this._Behavior_Rotate);
			break;
		case LightUnitLogic.LIGHT_OBJ_BEHAVIOR.SINE_RANGE:
			this.StateFn = new Action(this._Behavior_SineRange);
			break;
		case LightUnitLogic.LIGHT_OBJ_BEHAVIOR.SINE_ROTATE:
			this.StateFn = new Action(this._Behavior_SineRotate);
			break;
		}
		// Needed because FixedUpdate only runs while the component is enabled; STATIC does not
		// disable it.
		if (this.StateFn != null)
		{
			base.enabled = true;
		}
	}

	private void _Behavior_SineRange()
	{
		// Inside FixedUpdate Time.deltaTime returns the fixed step, so _float_3 counts elapsed
		// seconds and wraps by the period _float_4. Example: period 2 and 0.5 seconds elapsed give
		// angle pi/2, t = 1 and range _float_2; at 1.5 seconds t = 0 and range _float_1.
		this._float_3 += Time.deltaTime;
		if (this._float_3 > this._float_4)
		{
			this._float_3 -= this._float_4;
		}
		float angle = 2f * this._float_3 / this._float_4 * Mathf.PI;
		float t = 0.5f + 0.5f * Mathf.Sin(angle);
		this._light.range = Mathf.Lerp(this._float_1, this._float_2, t);
	}

	private void _Behavior_SineRotate()
	{
		this._float_3 += Time.deltaTime;
		if (this._float_3 > this._float_4)
		{
			this._float_3 -= this._float_4;
		}
		float angle = 2f * this._float_3 / this._float_4 * Mathf.PI;
		float t = 0.5f + 0.5f * Mathf.Sin(angle);
		float rotation_x = Mathf.Lerp(this._float_1, this._float_2, t);
		this._transform.eulerAngles = new Vector3(rotation_x - 180f, 270f, 0f);
	}

	private void _Behavior_Rotate()
	{
		// The angle grows without bound; eulerAngles maps any value onto the same visible
		// rotation.
		this._float_4 += this._float_1;
		this._transform.eulerAngles = new Vector3(this._float_4 - 180f, 270f, 0f);
	}

	private void _Behavior_RotateBackForth()
	{
		if (this._bool_1)
		{
			// The angle can pass _float_2 or _float_1 by up to one step before the direction
			// flips.
			this._float_4 += this._float_3;
			if (this._float_4 > this._float_2)
			{
				this._bool_1 = false;
			}
		}
		else
		{
			this._float_4 -= this._float_3;
			if (this._float_4 < this._float_1)
			{
				this._bool_1 = true;
			}
		}
		this._transform.eulerAngles = new Vector3(this._float_4 - 180f, 270f, 0f);
	}

	private void _Behavior_ErraticLight()
	{
		// _float_4 is a timer running up to the interval _float_3; each expiry picks a new range
		// between _float_1 and _float_2, so limits 3 and 5 with Random.value 0.25 give 3.5.
		this._float_4 += Time.deltaTime;
		if (this._float_4 > this._float_3)
		{
			this._float_4 = 0f;
			this._light.range = this._float_1 + UnityEngine.Random.value * (this._float_2 - this._float_1);
		}
	}

	private void _Behavior_LightRangeBackForth()
	{
		if (this._bool_1)
		{
			// Range moves by _float_3 per fixed tick and reverses at or past a limit, so it can
			// overshoot a limit by up to one step.
			this._light.range += this._float_3;
			if (this._light.range >= this._float_2)
			{
				this._bool_1 = !this._bool_1;
			}
		}
		else
		{
			this._light.range -= this._float_3;
			if (this._light.range <= this._float_1)
			{
				this._bool_1 = !this._bool_1;
			}
		}
	}

	private void _Behavior_LightIntensityBackForth()
	{
		if (this._bool_1)
		{
			// Same bounce applied to intensity; RealTime_ChangeIntensity throws while this
			// behavior is active.
			this._light.intensity += this._float_3;
			if (this._light.intensity >= this._float_2)
			{
				this._bool_1 = !this._bool_1;
			}
		}
		else
		{
			this._light.intensity -= this._float_3;
			if (this._light.intensity <= this._float_1)
			{
				this._bool_1 = !this._bool_1;
			}
		}
	}

	public void SetColorBehavior(LightUnitLogic.COLOR_BEHAVIOR color_behavior, Color from_color, Color to_color, float color_time1, float color_time2)
	{
		this._follow_target_name = null;
		this._follow_target = null;
		this._from_color = from_color;
		this._to_color = to_color;
		this._color_time1 = color_time1;
		this._color_time2 = color_time2;
		switch (color_behavior)
		{
		case LightUnitLogic.COLOR_BEHAVIOR.STATIC:
			this.ColorFn = null;
			break;
		case LightUnitLogic.COLOR_BEHAVIOR.BACK_N_FORTH:
			this.ColorFn = new Action(this._Color_BackNForth);
			break;
		case LightUnitLogic.COLOR_BEHAVIOR.RANDOM:
			this.ColorFn = new Action(this._Color_Random);
			break;
		case LightUnitLogic.COLOR_BEHAVIOR.BINARY:
			// BINARY starts on from_color with the flag true, so the first expiry switches to
			// to_color.
			this._light.color = this._from_color;
			this._color_bool = true;
			this.ColorFn = new Action(this._Color_Binary);
			break;
		case LightUnitLogic.COLOR_BEHAVIOR.SINE:
			this.ColorFn = new Action(this._Color_Sine);
			break;
		}
		if (this.ColorFn != null)
		{
			base.enabled = true;
		}
	}

	private void _Color_Binary()
	{
		// _color_time1 is the timer and _color_time2 the hold time for each color.
		this._color_time1 += Time.deltaTime;
		if (this._color_time1 > this._color_time2)
		{
			this._color_time1 = 0f;
			this._color_bool = !this._color_bool;
			this._light.color = ((!this._color_bool) ? this._to_color : this._from_color);
		}
	}

	private void _Color_Random()
	{
		this._color_time1 += Time.deltaTime;
		if (this._color_time1 > this._color_time2)
		{
			this._color_time1 = 0f;
			this._light.color = Color.Lerp(this._from_color, this._to_color, UnityEngine.Random.value);
		}
	}

	private void _Color_Sine()
	{
		this._color_time1 += Time.deltaTime;
		if (this._color_time1 > this._color_time2)
		{
			// Same wrap and sine mapping as _Behavior_SineRange, with _color_time2 as the period.
			this._color_time1 -= this._color_time2;
		}
		float angle = 2f * this._color_time1 / this._color_time2 * Mathf.PI;
		float t = 0.5f + 0.5f * Mathf.Sin(angle);
		this._light.color = Color.Lerp(this._from_color, this._to_color, t);
	}

	private void _Color_BackNForth()
	{
		if (this._color_bool)
		{
			// _color_time1 sweeps from 0 up to _color_time2 and back, clamped at each end, and its
			// ratio is the blend, so one full cycle lasts twice _color_time2.
			this._color_time1 += Time.deltaTime;
			if (this._color_time1 > this._color_time2)
			{
				this._color_time1 = this._color_time2;
				this._color_bool = false;
			}
		}
		else
		{
			this._color_time1 -= Time.deltaTime;
			if (this._color_time1 < 0f)
			{
				this._color_time1 = 0f;
				this._color_bool = true;
			}
		}
		this._light.color = Color.Lerp(this._from_color, this._to_color, this._color_time1 / this._color_time2);
	}

	public void SetFollowTarget(string target_name, float offset_x = 0f, float offset_y = 0f)
	{
		this._follow_target_name = target_name;
		this._follow_target = null;
		this._follow_offset_x = offset_x;
		this._follow_offset_y = offset_y;
		// A null name turns following off without disabling the component.
		if (target_name != null)
		{
			base.enabled = true;
		}
	}

	private void LateUpdate()
	{
		if (this._follow_target_name == null)
		{
			return;
		}
		if (this._follow_target == null)
		{
			// For one second after a level loads an unknown name is tolerated, since the target
			// may not be registered yet; after that the light shuts itself down.
			if (!PT2.director.name_transform_map.ContainsKey(this._follow_target_name))
			{
				if (Time.time - LevelBuildLogic.time_level_loaded < 1f)
				{
					return;
				}
				this.RealTime_Exit();
			}
			else
			{
				this._follow_target = PT2.director.name_transform_map[this._follow_target_name];
				// For a BoxLogic the light tracks its _sprite transform instead of the root.
				BoxLogic box = this._follow_target.GetComponent<BoxLogic>();
				if (box != null)
				{
					this._follow_target = box._sprite.transform;
				}
			}
		}
		else
		{
			// Only x and y follow the target plus offset, z stays the light's own; the first move
			// happens the frame after the target is resolved.
			this._transform.position = new Vector3(this._follow_target.position.x + this._follow_offset_x, this._follow_target.position.y + this._follow_offset_y, this._transform.position.z);
			// A deactivated target ends the light, after one last move.
			if (!this._follow_target.gameObject.activeInHierarchy)
			{
				this.RealTime_Exit();
			}
		}
	}

	public void RealTime_Exit()
	{
		this._follow_target = null;
		this._follow_target_name = null;
		this.ColorFn = null;
		this.StateFn = null;
		// Behaviors are cleared first so nothing fights the fade; intensity eases to zero over
		// 0.35 seconds, and the object itself is not recycled or disabled here.
		this.RealTime_ChangeIntensity(0f, 0.35f, LeanTweenType.easeInQuad);
	}

	public void RealTime_ChangeIntensity(float desired_intensity = 0f, float duration = 0f, LeanTweenType lean_tween_type = LeanTweenType.easeInQuad)
	{
		// Delegate equality compares method and target, so a newly built delegate matches StateFn
		// when it points at the same method on this object.
		if (this.StateFn == new Action(this._Behavior_LightIntensityBackForth))
		{
			throw new Exception("A LightUnitLogic can not use a 'behavior' function that operates on its intensity and simultaneously use RealTime_ChangeIntensity function which also operates on its intensity. There is a conflict!");
		}
		// _gis_from_val and _gis_goal_val are shared with RealTime_ChangeRange, so starting one of
		// these tweens while the other runs changes the endpoints both callbacks use.
		this._gis_from_val = this._light.intensity;
		this._gis_goal_val = desired_intensity;
		LeanTween.value(PT2.level_builder.gameObject, new Action<float>(this._LeanTween_ChangeIntensity), 0f, 1f, duration).setEase(lean_tween_type);
	}

	private void _LeanTween_ChangeIntensity(float time_in_tween)
	{
		this._light.intensity = Mathf.Lerp(this._gis_from_val, this._gis_goal_val, time_in_tween);
	}

	public void RealTime_ChangeRange(float desired_range = 0f, float duration = 0f, LeanTweenType lean_tween_type = LeanTweenType.easeInQuad)
	{
		if (this.StateFn == new Action(this._Behavior_LightRangeBackForth) || this.StateFn == new Action(this._Behavior_SineRange) || this.StateFn == new Action(this._Behavior_ErraticLight))
		{
			throw new Exception("A LightUnitLogic can not use a 'behavior' function that operates on its range and simultaneously use RealTime_ChangeRange function which also operates on its range. There is a conflict!");
		}
		this._gis_from_val = this._light.range;
		this._gis_goal_val = desired_range;
		LeanTween.value(PT2.level_builder.gameObject, new Action<float>(this._LeanTween_ChangeRange), 0f, 1f, duration).setEase(lean_tween_type);
	}

	private void _LeanTween_ChangeRange(float time_in_tween)
	{
		this._light.range = Mathf.Lerp(this._gis_from_val, this._gis_goal_val, time_in_tween);
	}

	public void RealTime_ChangeColor(string new_color, float duration = 0f, LeanTweenType lean_tween_type = LeanTweenType.easeInQuad)
	{
		// ColorFn is dropped so a color behavior does not overwrite the tween on the next tick; it
		// does not resume afterwards.
		this.ColorFn = null;
		this._from_color = this._light.color;
		this._to_color = GL.C_HexToColor(new_color, new int?(255));
		LeanTween.value(PT2.level_builder.gameObject, new Action<float>(this._LeanTween_ChangeColor), 0f, 1f, duration).setEase(lean_tween_type);
	}

	private void _LeanTween_ChangeColor(float time_in_tween)
	{
		this._light.color = Color.Lerp(this._from_color, this._to_color, time_in_tween);
	}
}
