/*
 * Runs one timed visual effect at a time on behalf of other game code: shakes, color flashes,
 * scale and rotation wobbles, moves, light bursts, particle emission, animated-tile sequences and
 * a delayed instruction. Each public Set method first calls ResetForUse, which cancels the
 * previous tween and clears every field. It then stores its arguments in a small set of shared
 * fields whose meaning depends on _tween_kind, and starts a LeanTween whose per-update callback is
 * one of the private double-underscore methods. When the tween completes, _Cleanup restores
 * whatever the kind changed, runs the caller's callback and sets ready_to_serve back to true.
 * Callers can end a job early with AttemptReclamation or ForceQuit, neither of which restores
 * anything.
 */
using UnityEngine;

using System;

// Attach this script to a JuiceSlave gameObject
public class JuiceSlaveLogic : MonoBehaviour {
	
	/// <summary>
	/// False from ResetForUse until _Cleanup, AttemptReclamation or ForceQuit sets it back, so it
	/// marks whether the object is idle.
	/// </summary>
	public bool ready_to_serve = true;
	/// <summary>
	/// Id of the current LeanTween, used to cancel it or to ask whether it is still running;
	/// ResetForUse, AttemptReclamation and ForceQuit set it to -1.
	/// </summary>
	private int LT_id;
    public int DEBUG_index_number;

    /// <summary>
    /// Target shared by the transform-based kinds; the sprite kinds also point it at the sprite's
    /// transform so that their activeInHierarchy guards have something to check.
    /// </summary>
    private Transform _target_transform;
    private SpriteRenderer _target_sprite;
    /// <summary>
    /// Non-null only when the caller asked for the palette material; color writes then go here
    /// instead of to the SpriteRenderer.
    /// </summary>
    private DPSpritePalette _palette_sprite;
    /// <summary>
    /// Light obtained from light_eng.RequestBulbLight by the light kinds and handed back with
    /// Recycle in _Cleanup.
    /// </summary>
    private Light _my_light;

    /// <summary>
    /// A general-purpose float: end time, X destination, Y scale target, degrees, emission
    /// diameter, burn time already emitted, high intensity or last shake value, depending on
    /// _tween_kind; ResetForUse zeroes it before every use.
    /// </summary>
    private float _tween_end_time = 4f;
    /// <summary>
    /// A second general-purpose float: stretch or rotation amount, iteration count, Y destination,
    /// X scale target, shake offset, total particle count, burn interval, last list index or low
    /// intensity, depending on the kind.
    /// </summary>
    private float _stretch_amt;
    private bool _bool_val_a;
    private int _xy_orient; // meaning depends on the tween kind
    /// <summary>
    /// Counts updates for shake and flash, particles emitted for smoke, and the current list index
    /// for animated tiles.
    /// </summary>
    private int _wait_frames;
    /// <summary>
    /// Step counter whose parity or remainder picks the shake offset or the flash color; for
    /// animated tiles it holds the animation id.
    /// </summary>
    private int _dir;
    /// <summary>
    /// Base value restored or lerped from: local position, Euler angles, scale, world start
    /// position, displacement, emission center or burn area, depending on the kind.
    /// </summary>
    private Vector3 _anchor;

    private TWEEN_KIND _tween_kind;
    private Color _flash_color;
    private Color _misc_color;

    /// <summary>
    /// Particle color instruction for smoke, particles and burn effects, or the GIS list or
    /// instruction string for tile and delay jobs.
    /// </summary>
    private string _anim_instruction;

    /// <summary>
    /// The Set methods store the caller's choice here, but whether the tween runs on scaled time is
    /// decided once at setup through setUseEstimatedTime.
    /// </summary>
    private bool _time_dependent;

    /// <summary>
    /// Invoked by _Cleanup after restoration and before ready_to_serve becomes true.
    /// </summary>
    private System.Action _finished_callback;
	
	// Use this for initialization
	void Awake () {
		ready_to_serve = true;
		gameObject.SetActive(false);
	}

    /// <summary>
    /// Must be the first call of every Set method. Cancelling by the old id stops a still-running
    /// tween's update and complete callbacks from writing into the fields that the new job is about
    /// to fill.
    /// </summary>
    public void ResetForUse() {
        LeanTween.cancel(LT_id);
        LT_id = -1;
        // Marks the object busy from this point until a cleanup or reclamation path frees it.
        ready_to_serve = false;
        _target_transform = null;
        _target_sprite = null;
        _palette_sprite = null;
        _my_light = null;

        _tween_end_time = _stretch_amt = 0f;
        _bool_val_a = false;
        _xy_orient = _wait_frames = _dir = 0;
        _anchor = Vector3.zero;
        _tween_kind = TWEEN_KIND.NONE;
        _flash_color = _misc_color = Color.clear;
        _anim_instruction = null;
        _time_dependent = false;
        _finished_callback = null;
    }

    /// <summary>
    /// Completion handler for every tween kind. It undoes only the changes that would otherwise
    /// linger, then signals the owner.
    /// </summary>
    private void _Cleanup() {
        switch (_tween_kind) {
            case TWEEN_KIND.SHAKE_TWEEN:
                // Writes back only when the target still exists and is active, so an object
                // destroyed or disabled mid-tween is left alone.
                if (_target_transform != null && _target_transform.gameObject.activeInHierarchy) {
                    _target_transform.localPosition = _anchor;
                }
                break;
            case TWEEN_KIND.COLOR_FLASH_TWEEN:
            case TWEEN_KIND.RAINBOW_FLASH_TWEEN:
                if (_target_sprite != null && _target_sprite.gameObject.activeInHierarchy) {
                    if (_palette_sprite != null) {
                        // Puts back the restore color (white for the rainbow flash) in whichever
                        // place the flash wrote to.
                        _palette_sprite.color = _misc_color;
                    } else {
                        _target_sprite.color = _misc_color;
                    }
                }
                break;
            case TWEEN_KIND.DEPREC_BURST_LIGHT_TWEEN:
            case TWEEN_KIND.SPARK_LIGHT_TWEEN:
            case TWEEN_KIND.BURST_LIGHT_TWEEN_2:
                if (_my_light != null) {
                    // Returns the bulb light to the light engine and drops the reference so that
                    // it is not recycled twice.
                    _my_light.Recycle();
                    _my_light = null;
                }
                break;
            case TWEEN_KIND.ROTATE_BACK_FORTH_TWEEN:
                if (_target_transform != null && _target_transform.gameObject.activeInHierarchy) {
                    // Restores all three Euler angles from the anchor, even though the update
                    // callback forces x and y to 0.
                    _target_transform.localEulerAngles = _anchor;
                }
                break;
            // __Delayed_GIS_CmdCallback changes the kind to NONE before calling _Cleanup, so this
            // branch is reached only if cleanup runs before the instruction has fired; returning
            // keeps the job busy.
            case TWEEN_KIND.GIS_DELAY:
                // do not cleanup -- this particular TWEEN STILL NEEDS TO BE EXECUTED!
                return;
            default:
                // note -- no requirements for single-use only tweens!
                break;
        }
        if (_finished_callback != null) {
            _finished_callback();
        }
        ready_to_serve = true;
        _target_transform = null;
        _target_sprite = null;
    }

    /// <summary>
    /// Frees the object only when its tween has stopped. It does not run _Cleanup, so no state is
    /// restored and _finished_callback is not called.
    /// </summary>
    public void AttemptReclamation() {
        if (LeanTween.isTweening (LT_id)) {
			return;
		}
		LT_id = -1;
		ready_to_serve = true;
        _target_transform = null;
        _target_sprite = null;
    }

    /// <summary>
    /// Cancels unconditionally and frees the object. This method itself restores nothing and does
    /// not call _finished_callback, so a shaken or flashed target can be left displaced or tinted.
    /// </summary>
    public void ForceQuit() {
        if (LeanTween.isTweening (LT_id)) {
            LeanTween.cancel (LT_id);
        }
        LT_id = -1;
        ready_to_serve = true;
        _target_transform = null;
        _target_sprite = null;
    }

    public void SetAlphaTilesTween(Color new_alpha_color, float duration) {
        ResetForUse();
        _time_dependent = true;
        _tween_kind = TWEEN_KIND.ALPHA_TILE_TWEEN;
        _misc_color = new_alpha_color;
        // Captures the tile layer's current color as the start, so the fade always begins from
        // whatever is on screen.
        _flash_color = PT2.light_eng.top_tile_layer.color;        
        // Value 0 to 1 over duration, used directly as the lerp fraction from _flash_color to
        // _misc_color.
        LTDescr my_tween = LeanTween.SafeValue(__ChangeTileAlphaTween, 0f, 1f, duration).setOnComplete(_Cleanup);
        LT_id = my_tween.id;
    }

    public void SetColorAlphaLerpTween(SpriteRenderer sprite, 
                                       bool using_palette_material, 
                                       Color from_color, 
                                       Color to_color, 
                                       float duration, 
                                       float add_initial_delay, 
                                       LeanTweenType tween_type = LeanTweenType.linear,
                                       System.Action complete_callback = null,
                                       bool time_dependent = true,
                                       bool go_back_and_forth = false,
                                       float iterations = 1) 
    {
        ResetForUse();
        _time_dependent = time_dependent;
        // Both kinds fall to the default branch in _Cleanup; only the label differs.
        _tween_kind = _time_dependent ? TWEEN_KIND.LERP_TWEEN : TWEEN_KIND.LERP_TWEEN_LIGHT;
        _bool_val_a = go_back_and_forth;
        // The iteration count is stored as a float and used only when go_back_and_forth is set.
        _stretch_amt = iterations;
        _flash_color = from_color;
        _misc_color = to_color;
        _target_sprite = sprite;
        // Requires a DPSpritePalette on the sprite's GameObject when using_palette_material is
        // true; otherwise _palette_sprite stays null and colors go to the SpriteRenderer.
        _palette_sprite = using_palette_material ? _target_sprite.GetComponent<DPSpritePalette>() : null;
        _target_transform = sprite.transform;
        // The id is stored before the delay is added; setDelay changes the same descriptor, so the
        // id stays valid.
        LTDescr my_tween = LeanTween.SafeValue(__AlphaColorLerpTween, 0f, 1f, duration).setEase(tween_type).setOnComplete(_Cleanup);
        LT_id = my_tween.id;
        if (add_initial_delay > 0f) {
            my_tween.setDelay(add_initial_delay);
        }
        _finished_callback = complete_callback;
        if (!_time_dependent) {
            // Estimated time makes LeanTween advance by real time, so the effect keeps running
            // when Time.timeScale is 0.
            my_tween.setUseEstimatedTime(true);
        }
    }

    // orientation: 0 = x grows while y shrinks; 1 = x; else = y
    public void SetScaleSineTween(Transform target_transform,
                                  float real_time_duration, 
                                  int orientation,
                                  float tween_start_time, 
                                  float tween_end_time,
                                  float stretch_amt,
                                  bool converge_to_zero,
                                  Vector3 base_scale,
                                  LeanTweenType tween_type = LeanTweenType.linear,
                                  System.Action complete_callback = null,
                                  bool time_dependent = true,
                                  float add_initial_delay = 0f)
    {
        ResetForUse();
        _time_dependent = time_dependent;
        _tween_kind = TWEEN_KIND.SCALE_SINE_TWEEN;
        _target_transform = target_transform;
        // Selects which axes the sine offset is applied to, as in the comment above.
        _xy_orient = orientation;
        _tween_end_time = tween_end_time;
        _stretch_amt = stretch_amt;
        _bool_val_a = converge_to_zero;
        _anchor = base_scale;
        // The tween value runs from tween_start_time to tween_end_time and goes straight into
        // sin(value*PI). A 0-to-1 range gives one bulge that returns to base_scale at the end; a
        // 0-to-2 range goes positive and then negative.
        LTDescr my_tween = LeanTween.SafeValue(__ScaleSineTween, tween_start_time, tween_end_time, real_time_duration).setEase(tween_type).setOnComplete(_Cleanup);
        LT_id = my_tween.id;
        if (add_initial_delay > 0f) {
            my_tween.setDelay(add_initial_delay);
        }
        _finished_callback = complete_callback;
        if (!_time_dependent) {
            my_tween.setUseEstimatedTime(true);
        }
    }

    /// <summary>
    /// Duration is scaled time only, and there is no completion callback.
    /// </summary>
    public void SetMoveTween(Transform obj_to_move, Vector3 new_position, float duration, LeanTweenType tween_type = LeanTweenType.linear) {
        ResetForUse();
        _tween_kind = TWEEN_KIND.MOVE_TWEEN;
        _target_transform = obj_to_move;
		// anchor-position - SOURCE of movement
		_anchor = obj_to_move.position;
		// tween_end_time - X destination of movement
		_tween_end_time = new_position.x;
		// stretch_amt - Y destination of movement
		_stretch_amt = new_position.y;
		// The destination Z is fixed at 0, so __MoveTween also drifts Z toward 0.
		LTDescr my_tween = LeanTween.SafeValue (__MoveTween, 0f, 1f, duration).setEase (tween_type).setOnComplete (_Cleanup);
		LT_id = my_tween.id;
    }

    public void SetRotateBackForthTween(Transform target_transform,
                                        float real_time_duration, 
                                        float tween_start_time, 
                                        float tween_end_time,
                                        float rotate_amt,
                                        bool rotate_clockwise,
                                        bool converge_to_zero,
                                        Vector3 anchor_rotation, 
                                        LeanTweenType tween_type = LeanTweenType.linear,
                                        System.Action complete_callback = null,
                                        bool time_dependent = true,
                                        float add_initial_delay = 0f)
    {
        ResetForUse();
        _time_dependent = time_dependent;
        _tween_kind = TWEEN_KIND.ROTATE_BACK_FORTH_TWEEN;
        _target_transform = target_transform;
        _tween_end_time = tween_end_time;
        _stretch_amt = rotate_amt;
        _bool_val_a = converge_to_zero;
        _anchor = anchor_rotation;
        // 1 makes __RotateTween negate the sine offset.
        _xy_orient = rotate_clockwise ? 1 : 0;
        // As with the scale sine, the value range goes straight into the sine; with
        // converge_to_zero the end value is also the divisor, so it must not be 0.
        LTDescr my_tween = LeanTween.SafeValue(__RotateTween, tween_start_time, tween_end_time, real_time_duration).setEase(tween_type);
        my_tween.setOnComplete(_Cleanup);
        LT_id = my_tween.id;
        if (add_initial_delay > 0f) {
            my_tween.setDelay(add_initial_delay);
        }
        _finished_callback = complete_callback;
        if (!_time_dependent) {
            my_tween.setUseEstimatedTime(true);
        }
    }

	public void SetScaleTween(Transform target_transform, Vector3 scale_to, Vector3 scale_from, float real_time_duration = 1f, LeanTweenType tween_type = LeanTweenType.linear, float add_initial_delay = 0f) {
		ResetForUse();
		// Always runs on scaled time, and there is no completion callback.
		_time_dependent = true;
		_tween_kind = TWEEN_KIND.SCALE_SHIFT;
		_target_transform = target_transform;
		// stretch_amt - x scale destination
		_stretch_amt = scale_to.x;
		// tween_end_time - y scale destination
		_tween_end_time = scale_to.y;
		// anchor - source
		_anchor = scale_from;
		// The Z scale target is fixed at 1 in __ScaleShiftTween, so scale_to.z is never reached.
		LTDescr my_tween = LeanTween.SafeValue(__ScaleShiftTween, 0f, 1f, real_time_duration).setEase(tween_type).setOnComplete(_Cleanup);
		LT_id = my_tween.id;
		if (add_initial_delay > 0f) {
			my_tween.setDelay(add_initial_delay);
		}
	}

	// duration in SECONDS
	public void SetRotateTween(Transform target_transform, 
                               float degrees_to_rotate, 
                               Vector3 anchor_rotation, 
                               float real_time_duration = 1f, 
                               float tween_start_time = 0f, 
                               float tween_end_time = 1f, 
                               LeanTweenType tween_type = LeanTweenType.linear, 
                               System.Action complete_callback = null,
                               bool time_dependent = true) 
    {
		ResetForUse();
		// The stored flag is forced to true, but the time_dependent argument still decides below
		// whether estimated time is used.
		_time_dependent = true;
		_tween_kind = TWEEN_KIND.ROTATE_TWEEN;
		_target_transform = target_transform;
		// The update sets z to -value*degrees; for example 360 degrees with the default 0-to-1
		// range gives z = -90 at value 0.25 and -360 at the end.
		_tween_end_time = degrees_to_rotate;
		_anchor = anchor_rotation;
		LTDescr my_tween = LeanTween.SafeValue(__FullRotationTween, tween_start_time, tween_end_time, real_time_duration).setEase(tween_type).setOnComplete(_Cleanup);
		LT_id = my_tween.id;
		_finished_callback = complete_callback;
		if (!time_dependent) {
			my_tween.setUseEstimatedTime(true);
		}
    }

    public void SetDisplacementTween(Transform target_transform,
                                     Vector3 local_displacement, 
                                     float real_time_duration, 
                                     LeanTweenType tween_type,
                                     float add_initial_delay,
                                     bool time_dependent) 
    {
        ResetForUse();
        _time_dependent = time_dependent;
        _tween_kind = TWEEN_KIND.LOCAL_DISPLACEMENT_TWEEN;
        _target_transform = target_transform;
        // Treated as the starting local offset: the target jumps there immediately and then glides
        // back to local zero.
        _anchor = local_displacement;
        _target_transform.localPosition = local_displacement;
        // The tween goes from _anchor to Vector3.zero, so the target finishes at its parent's
        // origin; there is no completion callback.
        LTDescr my_tween = LeanTween.SafeValue(__DisplacementTween, 0f, 1f, real_time_duration).setEase(tween_type).setOnComplete(_Cleanup);
        LT_id = my_tween.id;
        if (add_initial_delay > 0f) {
            my_tween.setDelay(add_initial_delay);
        }
        if (!_time_dependent) {
            my_tween.setUseEstimatedTime(true);
        }
    }

    // orientation: 0 = both axes; 1 = x; else = y
	public void SetShakeTween(Transform target_transform,
							  float real_time_duration, 
							  float shake_intensity, 
							  int orientation,
							  Vector3 anchor_point,
							  bool slow_shake,
							  LeanTweenType tween_type = LeanTweenType.linear,
							  float add_initial_delay = 0f, 
							  bool time_dependent = true,
							  System.Action complete_callback = null)
	{
		ResetForUse();
		_time_dependent = time_dependent;
		_tween_kind = TWEEN_KIND.SHAKE_TWEEN;
		_target_transform = target_transform;
		_stretch_amt = shake_intensity;
		// -1 is the "last value seen" sentinel. Tween values start at 0 or above, so the first
		// update always counts as a new time.
		_tween_end_time = -1;
		// 0 cycles through both axes, 1 moves only along X, and anything else moves only along Y.
		_xy_orient = orientation;
		// A slow shake moves on every fourth counted update instead of every second.
		_bool_val_a = slow_shake;
		_anchor = anchor_point;
		// The counters restart so that each shake begins with the same sequence of offsets.
		_wait_frames = _dir = 0;
		LTDescr my_tween = LeanTween.SafeValue(__ShakeTween, 0f, 1f, real_time_duration).setEase(tween_type).setOnComplete(_Cleanup);
		LT_id = my_tween.id;
		if (add_initial_delay > 0f) {
			my_tween.setDelay(add_initial_delay);
		}
		_finished_callback = complete_callback;
		if (!_time_dependent) {
			my_tween.setUseEstimatedTime(true);
		}
	}

    public void SetColorFlashTween(SpriteRenderer sprite, 
                                   bool using_palette_material, 
                                   float real_time_duration, 
                                   Color flash_color, 
                                   Color restore_color, 
                                   int color_change_interval, 
                                   LeanTweenType tween_type = LeanTweenType.linear, 
                                   System.Action complete_callback = null, 
                                   bool time_dependent = true) 
    {
        ResetForUse();
		// time_dependent should ALWAYS be set to true (regardless of input) -- the method does NOT work otherwise
		_time_dependent = true;
        _tween_kind = TWEEN_KIND.COLOR_FLASH_TWEEN;
        _target_sprite = sprite;
        _palette_sprite = using_palette_material ? _target_sprite.GetComponent<DPSpritePalette>() : null;
        _target_transform = sprite.transform;
        _flash_color = flash_color;
        _misc_color = restore_color;
        // Updates between color toggles; it must be at least 1, because the modulo by zero in
        // __ColorFlashTween throws.
        _xy_orient = color_change_interval;
        _wait_frames = _dir = 0;
        LTDescr my_tween = LeanTween.SafeValue(__ColorFlashTween, 0f, 1f, real_time_duration).setEase(tween_type).setOnComplete(_Cleanup);
        // Unlike the stored field, the argument still decides whether estimated time is used.
        if (!time_dependent) {
            my_tween.setUseEstimatedTime(true);
        }
        LT_id = my_tween.id;
        _finished_callback = complete_callback;
    }

    public void SetRainbowFlashTween(SpriteRenderer sprite, float real_time_duration) {
        ResetForUse();
		// time_dependent should ALWAYS be set to true (regardless of input) -- the method does NOT work otherwise
		_time_dependent = true;
        _tween_kind = TWEEN_KIND.RAINBOW_FLASH_TWEEN;
        _target_sprite = sprite;
        // Always writes to the SpriteRenderer; no palette is supported.
        _palette_sprite = null;
        // _Cleanup restores white when the flash ends.
        _misc_color = Color.white;
        _target_transform = sprite.transform;
        LTDescr my_tween = LeanTween.SafeValue(__RainbowFlashTween, 0f, 1f, real_time_duration).setOnComplete(_Cleanup);
        LT_id = my_tween.id;
    }

    public void DEPREC_SetBurstLightTween(Vector3 light_position,
        Color light_color,
        float initial_light_range, 
        float initial_light_intensity,
        float intensity_shrink_per_sec,
        float target_range_size,
        float z_val,
        LeanTweenType tween_type = LeanTweenType.linear,
        System.Action complete_callback = null)
    {
        ResetForUse();
        _time_dependent = true;
        // Duration comes from the fade rate; for example an intensity of 3 at 6 per second lasts
        // 0.5 s.
        float tween_duration = initial_light_intensity / intensity_shrink_per_sec;
        // Get Light
        if (_my_light != null) {
            _my_light.Recycle();
            _my_light = null;
        }
        _tween_kind = TWEEN_KIND.DEPREC_BURST_LIGHT_TWEEN;
        _stretch_amt = initial_light_intensity;
        // Final light range, reached at the end of the tween.
        _tween_end_time = target_range_size;
        // The light starts at the initial range and intensity, and the first update overwrites
        // both.
        _my_light = PT2.light_eng.RequestBulbLight(light_color, initial_light_range, initial_light_intensity);
        // Set position
        _my_light.transform.position = new Vector3(
                light_position.x,
                light_position.y,
                z_val);

        // The value runs from 1 to 0, so intensity falls to 0 while range grows from 0 to
        // target_range_size.
        LTDescr my_tween = LeanTween.SafeValue(__DEPREC_BurstLightTween, 1f, 0f, tween_duration).setEase(tween_type).setOnComplete(_Cleanup);
        LT_id = my_tween.id;
        _finished_callback = complete_callback;
    }

    // smoothed light tween
    // Note: does NOT support SET SPACE GIS Instruction!
    public void SetBurstLightTween2(
        Color32 light_color,
        Vector3 light_position,
        float duration = 0.5f,
        float low_intensity = 0f,
        float high_intensity = 6f,
        float z_val = -2f,
        float light_range = 4f,
        LeanTweenType tween_type = LeanTweenType.easeInQuad,
        System.Action complete_callback = null) 
    {
        ResetForUse();
        _time_dependent = true;
        // Get Light
        if (_my_light != null) {
            _my_light.Recycle();
            _my_light = null;
        }
        _tween_kind = TWEEN_KIND.BURST_LIGHT_TWEEN_2;
        // Starts at low intensity, so nothing flashes before the first update.
        _my_light = PT2.light_eng.RequestBulbLight(
            light_color,
            light_range,
            low_intensity);
        // Set position
        _my_light.transform.position = new Vector3(
                light_position.x,
                light_position.y,
                z_val);
        _stretch_amt = low_intensity;
        _tween_end_time = high_intensity;
        // The eased 0-to-1 value is folded in __BurstLightTween2 into a rise and a fall.
        LTDescr my_tween = LeanTween.SafeValue(__BurstLightTween2, 0f, 1f, duration).setEase(tween_type).setOnComplete(_Cleanup);
        LT_id = my_tween.id;
        _finished_callback = complete_callback;
    }

    public void SetSparkLightTween(Vector3 light_position, 
                                   Color light_color, 
                                   float real_time_duration, 
                                   float tween_start_time, 
                                   float tween_end_time, 
                                   float light_range, 
                                   float light_intensity, 
                                   float z_val,
                                   LeanTweenType tween_type = LeanTweenType.linear,
                                   System.Action complete_callback = null) 
    {
        ResetForUse();
        _time_dependent = true;
        // Get Light
        if (_my_light != null) {
            _my_light.Recycle();
            _my_light = null;
        }
        _tween_kind = TWEEN_KIND.SPARK_LIGHT_TWEEN;
        _my_light = PT2.light_eng.RequestBulbLight(light_color, light_range, light_intensity);
        // Set position
        _my_light.transform.position = new Vector3(
            light_position.x, 
            light_position.y, 
            z_val);
        _stretch_amt = light_intensity;
        // The span of the value range, used as the fade divisor in __SparkLightTween; it must not
        // be 0.
        _tween_end_time = tween_end_time - tween_start_time;
        LTDescr my_tween = LeanTween.SafeValue(__SparkLightTween, tween_start_time, tween_end_time, real_time_duration).setEase(tween_type).setOnComplete(_Cleanup);
        LT_id = my_tween.id;
        _finished_callback = complete_callback;
    }

    //  duration - duration of the Lingering Smoke, emission rate in particles per second, and smoke_color (as a string instruction)
    //  emission_diameter - indicates the X/Y radius of emission
    public void SetLingeringSmoke(Vector3 position, float duration, float emission_diameter, string smoke_color, float particles_per_second = 5f, bool big_smoke = false) {
        ResetForUse();
        _time_dependent = true;
        _tween_kind = TWEEN_KIND.LINGERING_SMOKE;
        _wait_frames = 0;
        // duration multiplied by emission per second
        _stretch_amt = duration * particles_per_second; 
        _anchor = position;
        _anim_instruction = smoke_color;
        _tween_end_time = emission_diameter;
        if (!big_smoke) {
            // Both variants emit the same number of particles; big_smoke only selects the version
            // with larger particle sizes.
            LT_id = LeanTween.SafeValue(__LingerSmokeTween, 0f, 1f, duration).setOnComplete(_Cleanup).id;
        } else {
            LT_id = LeanTween.SafeValue(__LingerSmokeTween2, 0f, 1f, duration).setOnComplete(_Cleanup).id;
        }
    }

    //  duration - duration of the particles, emission rate in particles per second, and particle color (as a string instruction)
    //  emission_diameter - indicates the X/Y radius of emission
    public void SetLingeringParticles(Vector3 position, float duration, float emission_diameter, string smoke_color, float particles_per_second = 5f) {
        ResetForUse();
        _time_dependent = true;
        _tween_kind = TWEEN_KIND.LINGERING_PARTICLES;
        _wait_frames = 0;
        // duration multiplied by emission per second
        _stretch_amt = duration * particles_per_second; 
        _anchor = position;
        _anim_instruction = smoke_color;
        _tween_end_time = emission_diameter;
        // Runs on scaled time with no completion callback; _Cleanup needs no restoration for this
        // kind.
        LT_id = LeanTween.SafeValue(__LingerParticlesTween, 0f, 1f, duration).setOnComplete(_Cleanup).id;
    }

    /// <summary>
    /// Emits enough particles to catch up with value * total, so a long frame spawns several at
    /// once and the total is reached exactly at value 1. For example, with a total of 10 and a
    /// value of 0.35, the count reaches 3.
    /// </summary>
    private void __LingerParticlesTween(float time_in_tween) {
        // Random offsets span minus half to plus half of the diameter on each axis around _anchor,
        // in a square.
        float half_way_point = _tween_end_time / 2;
        int iteration_preset = (int)(time_in_tween * _stretch_amt);
        while (_wait_frames < iteration_preset) {
            _wait_frames += 1;
            // Spawned at Z 0 with a random horizontal drift in [-0.5, 0.5) and an upward drift in
            // [1.25, 2.25).
            PT2.p_g.GenerateCustomParticles (
                ParticleGenerator.C_PART.LINGERING_PARTICLE,
                new Vector3 (
                    _anchor.x + UnityEngine.Random.value * _tween_end_time - half_way_point,
                    _anchor.y + UnityEngine.Random.value * _tween_end_time - half_way_point,
                    0),
                2,
                new Vector2 (
                    -0.5f + UnityEngine.Random.value,
                    1.25f + UnityEngine.Random.value),
                DIRECTION.NONE,
                _anim_instruction,
                false);
        }
    }

    /// <summary>
    /// Same catch-up scheme as __LingerParticlesTween, but it emits 0.5-sized clouds that rise
    /// upward.
    /// </summary>
    private void __LingerSmokeTween(float time_in_tween) {
		float half_way_point = _tween_end_time / 2;
		int iteration_preset = (int)(time_in_tween * _stretch_amt);
		while (_wait_frames < iteration_preset) {
			_wait_frames += 1;
            PT2.p_g.GenerateCustomParticles (
				ParticleGenerator.C_PART.P1_CLOUD,
				new Vector3 (
					_anchor.x + UnityEngine.Random.value * _tween_end_time - half_way_point,
					_anchor.y + UnityEngine.Random.value * _tween_end_time - half_way_point,
					0),
				-1,
				new Vector2 (
					0.5f,
					0.5f),
				DIRECTION.UP,
                _anim_instruction,
                false);
		}
	}

    // use of the GIS Flag SET SPACE is FORBIDDEN for this method - do not update this method's implementation to ecompass that!
    private void __LingerSmokeTween2(float time_in_tween) {
        // The same catch-up emission as __LingerSmokeTween, with 1.25-sized clouds.
        float half_way_point = _tween_end_time / 2;
        int iteration_preset = (int)(time_in_tween * _stretch_amt);
        while (_wait_frames < iteration_preset) {
            _wait_frames += 1;
            PT2.p_g.GenerateCustomParticles (
                ParticleGenerator.C_PART.P1_CLOUD,
                new Vector3 (
                    _anchor.x + UnityEngine.Random.value * _tween_end_time - half_way_point,
                    _anchor.y + UnityEngine.Random.value * _tween_end_time - half_way_point,
                    0),
                -1,
                new Vector2 (
                    1.25f,
                    1.25f),
                DIRECTION.UP,
                _anim_instruction,
                false);
        }
    }

    // burn_area indicates the X/Y radius of emission
    public void SetBurnEffect(Transform burn_target,
                              float burn_duration,
                              Vector2 burn_area,
                              float burn_particles_per_second,
                              string color) {
        ResetForUse();
        _time_dependent = true;
        _tween_kind = TWEEN_KIND.BURN_EFFECT;
        _target_transform = burn_target;
        // typecast happens here: Vector2 -> Vector3
        _anchor = burn_area;
        // Seconds between particles; for example 4 per second gives 0.25. Zero per second gives
        // infinity, and then no particle is ever emitted.
        _stretch_amt = 1f/burn_particles_per_second;
        _anim_instruction = color;
        // Emitted time already accounted for; __BurnEffectTween advances it one interval per
        // particle.
        _tween_end_time = 0f;
        // The value runs from 0 to burn_duration over burn_duration seconds, so it tracks elapsed
        // seconds.
        LTDescr my_tween = LeanTween.SafeValue(__BurnEffectTween, 0f, burn_duration, burn_duration).setOnComplete(_Cleanup);
        LT_id = my_tween.id;
    }

    /// <summary>
    /// For each whole interval elapsed since the last emission, it spawns one fire particle at the
    /// target's current position. For example, with a 0.25 s interval and a value of 0.6, two
    /// particles are emitted and _tween_end_time becomes 0.5.
    /// </summary>
    private void __BurnEffectTween(float time_in_tween) {
        _time_dependent = true;
        float time_to_progress = time_in_tween - _tween_end_time;
        while (time_to_progress >= _stretch_amt) {
            time_to_progress -= _stretch_amt;
            _tween_end_time += _stretch_amt;
            // generate particle
            PT2.p_g.GenerateCustomParticles (
                ParticleGenerator.C_PART.ON_FIRE,
                _target_transform.position,
                0,
                _anchor,
                DIRECTION.UP,
                _anim_instruction,
                false);
        }
    }
		
	public void Set_GIS_AnimateTileInOrderOperation(string gis_int_list_string, int anim_id_to_play, float time_for_animation, int type_of_operation = 0, LeanTweenType tween_type = LeanTweenType.linear) {
		ResetForUse();
		_time_dependent = true;
		_anim_instruction = gis_int_list_string;
		// The list must hold at least one tile id, because index 0 is used right away below.
		int[] parsed_int_list = PT2.GIS_ParseIntList (gis_int_list_string);
		// value adjustment
		_wait_frames = 0; // note as of 10-14-17, _wait_frames no longer refers to 'wait frames', but an index
		_dir = anim_id_to_play;
		// The last list index. The first entry is handled here at setup, and the tween walks
		// indices 1 to this value as its value goes from 0 to 1.
		_stretch_amt = parsed_int_list.Length - 1;
		LT_id = LeanTween.SafeValue(__AnimatedTile_InOrderOpTween, 0f, 1f, time_for_animation).setEase(tween_type).setOnComplete(_Cleanup).id;
		// 0 enables each tile and sets its animation integer to anim_id_to_play, 1 only enables
		// it, and any other value disables it.
		if (type_of_operation == 0) {
			// basic setting for animation
			_tween_kind = TWEEN_KIND.AT_play_in_order;
			PT2.level_builder.GetControlledAnimTile (parsed_int_list [0]).enabled = true;
			PT2.level_builder.GetControlledAnimTile (parsed_int_list [0]).SetInteger (GL.anim, _dir);
		} else if (type_of_operation == 1) {
			_tween_kind = TWEEN_KIND.AT_resume;
			PT2.level_builder.GetControlledAnimTile (parsed_int_list [0]).enabled = true;
		} else {
			_tween_kind = TWEEN_KIND.AT_stop;
			PT2.level_builder.GetControlledAnimTile (parsed_int_list [0]).enabled = false;
		}
	}

    public void SetDelayed_GIS_Instruction(float time_to_execute, string GIS_instruction) {
        ResetForUse();
        _time_dependent = true;
        _tween_kind = TWEEN_KIND.GIS_DELAY;
        _anim_instruction = GIS_instruction;
        // The delay is tied to level_builder's GameObject rather than to this one, and the job
        // stays busy until the instruction has run.
        LT_id = LeanTween.delayedCall(PT2.level_builder.gameObject, time_to_execute, __Delayed_GIS_CmdCallback).id;
    }

    private void __ChangeTileAlphaTween(float time_in_tween) {
        PT2.light_eng.top_tile_layer.color = Color.Lerp(_flash_color, _misc_color, time_in_tween);
    }

    /// <summary>
    /// Lerps from from_color to to_color; in back-and-forth mode the value first becomes a
    /// repeating 0-to-1-to-0 triangle.
    /// </summary>
    private void __AlphaColorLerpTween(float time_in_tween) {
        if (_target_transform == null || !(_target_transform.gameObject.activeInHierarchy)) {
            return;
        }
        // go_back_and_forth
        if (_bool_val_a) {
            // stretch_amt
            float divisible_quotient = 1f / _stretch_amt;
            // Position within the current cycle. For example, with 2 iterations the cycle length
            // is 0.5, and a value of 0.7 gives 0.2, which becomes 0.4 after scaling.
            time_in_tween = time_in_tween % divisible_quotient;
            time_in_tween *= _stretch_amt;
            // 0.4 becomes 0.8. Values above 0.5 count back down, so each cycle ends on from_color,
            // and at exactly 1 the remainder is 0.
            if (time_in_tween < 0.5f) { // COLOR A --> COLOR B
                time_in_tween = 2f * time_in_tween;
            } else { // COLOR B --> COLOR A
                time_in_tween = 2 * (1f - time_in_tween);
            }
        }
        if (_palette_sprite != null) {
            // flash_color -> misc_color
            _palette_sprite.color = Color.Lerp(_flash_color, _misc_color, time_in_tween);
        } else if (_target_sprite != null) {
            _target_sprite.color = Color.Lerp(_flash_color, _misc_color, time_in_tween);
        }
    }

    private void __ScaleSineTween(float time_in_tween) {
        if (_target_transform == null || !(_target_transform.gameObject.activeInHierarchy)) {
            return;
        }
        // With converge_to_zero the offset shrinks linearly. For example, at a value of 0.5 with
        // an end of 1 and an amount of 0.2, the offset is 0.2 scaled to 0.1.
        float sine_val = Mathf.Sin(time_in_tween*Mathf.PI) * _stretch_amt;
        if (_bool_val_a) {
            sine_val = sine_val * (_tween_end_time - time_in_tween)/_tween_end_time;
        }
        // Orientation 0 trades height for width: X grows by the offset while Y shrinks by it.
        if (_xy_orient == 0) {
            _target_transform.localScale = new Vector3 (
                _anchor.x + sine_val,
                _anchor.y - sine_val,
                _anchor.z);
        } else if (_xy_orient == 1) {
            _target_transform.localScale = new Vector3 (
                _anchor.x + sine_val,
                _anchor.y,
                _anchor.z);
        } else {
            _target_transform.localScale = new Vector3 (
                _anchor.x,
                _anchor.y - sine_val,
                _anchor.z);
        }
    }

    private void __MoveTween(float time_in_tween) {
        if (_target_transform == null || !(_target_transform.gameObject.activeInHierarchy)) {
            return;
        }
        // Z moves from the start Z toward 0. For example, a start Z of -1 is -0.5 at the halfway
        // point.
        _target_transform.position = Vector3.Lerp (
            _anchor,
            new Vector3 (
                _tween_end_time,
                _stretch_amt,
                0),
            time_in_tween);
    }

    private void __RotateTween(float time_in_tween) {
        if (_target_transform == null || !(_target_transform.gameObject.activeInHierarchy)) {
            return;
        }
        // Same sine-and-converge shape as __ScaleSineTween, applied to the Z angle.
        float sine_val = Mathf.Sin(time_in_tween*Mathf.PI) * _stretch_amt;
        if (_bool_val_a) {
            sine_val = sine_val * (_tween_end_time - time_in_tween)/_tween_end_time;
        }
        if (_xy_orient == 1) {
            sine_val = -sine_val;
        }
        // Only Z is animated; X and Y are written as 0 on every update.
        _target_transform.localEulerAngles = new Vector3 (
            0,
            0,
            _anchor.z + sine_val);
    }

    private void __FullRotationTween(float time_in_tween) {
        if (_target_transform == null || !(_target_transform.gameObject.activeInHierarchy)) {
            return;
        }
        // The negation means positive degrees lower the Z angle; the anchor rotation is not added.
        _target_transform.localEulerAngles = new Vector3 (
            0f,
            0f,
            time_in_tween * _tween_end_time * -1f);
    }

    private void __ScaleShiftTween(float time_in_tween) {
        if (_target_transform == null || !(_target_transform.gameObject.activeInHierarchy)) {
            return;
        }
        // Z goes toward 1 regardless of the source Z.
        _target_transform.localScale = Vector3.Lerp (
            _anchor,
            new Vector3 (
                _stretch_amt,
                _tween_end_time,
                1f),
            time_in_tween);
    }

    private void __DisplacementTween(float time_in_tween) {
        _target_transform.localPosition = Vector3.Lerp (
            _anchor,
            Vector3.zero,
            time_in_tween);
    }
    
    // please note! _bool_val_a and _xy_orient are repurposed as the two control arguments for the shake tween!
    private void __ShakeTween(float time_in_tween) {
		if (_target_transform == null || !(_target_transform.gameObject.activeInHierarchy)) {
			return;
		}
		// special case to prevent the shake not being recognized as a discrete shake (due to identical TIMEs)
		if (time_in_tween == _tween_end_time) {
			_tween_end_time = time_in_tween;
			return;
		} else {
            // only move on every second (or, for a slow shake, every fourth) update
            _tween_end_time = time_in_tween;
            _wait_frames++;
            if (_bool_val_a) {
                if (_wait_frames % 4 != 0) {
                    return;
                }
            } else {
                if (_wait_frames % 2 != 0) {
                    return;
                }
            }
            // Advances the shake step. With a normal shake the first move comes on update 2 with
            // _dir 1, which is -X in the both-axes cycle.
            _dir++;
        }
        // A five-step cycle: +X, -X, +Y, -Y, then back to the anchor.
        if (_xy_orient == 0) {
			switch (_dir % 5) {
			case 0:
				_target_transform.localPosition = _anchor + new Vector3 (_stretch_amt, 0, 0);
				break;
			case 1:
				_target_transform.localPosition = _anchor + new Vector3 (-_stretch_amt, 0, 0);
				break;
			case 2:
				_target_transform.localPosition = _anchor + new Vector3 (0, _stretch_amt, 0);
				break;
			case 3:
				_target_transform.localPosition = _anchor + new Vector3 (0, -_stretch_amt, 0);
				break;
			case 4:
				_target_transform.localPosition = _anchor;
				break;
			default:
				break;
			}
		}  else if (_xy_orient == 1) {
			// A three-step cycle along one axis: +offset, -offset, then the anchor.
			switch (_dir % 3) {
			case 0:
				_target_transform.localPosition = _anchor + new Vector3 (_stretch_amt, 0, 0);
				break;
			case 1:
				_target_transform.localPosition = _anchor + new Vector3 (-_stretch_amt, 0, 0);
				break;
			default:
				_target_transform.localPosition = _anchor;
				break;
			}
		} else {
			switch (_dir % 3) {
			case 0:
				_target_transform.localPosition = _anchor + new Vector3 (0, _stretch_amt, 0);
				break;
			case 1:
				_target_transform.localPosition = _anchor + new Vector3 (0, -_stretch_amt, 0);
				break;
			default:
				_target_transform.localPosition = _anchor;
				break;
			}
		}
	}
		
	private void __ColorFlashTween(float time_in_tween) {
		// please note: _xy_orient repurposed as color_change_interval, minimum 1!
		if (_target_sprite == null || !(_target_sprite.gameObject.activeInHierarchy)) {
			return;
		}
		// special x 1 case: COLOR_FLASH back to normal colors
		if (time_in_tween == 1f) {
			if (_palette_sprite != null) {
				_palette_sprite.color = _misc_color;
			} else {
                _target_sprite.color = _misc_color;
			}
			return;
		} else {
            _wait_frames++;
            // Toggles once every interval updates. With an interval of 3, updates 3, 6 and 9 give
            // _dir 1 (restore), 2 (flash) and 3 (restore).
            if (_wait_frames % _xy_orient != 0) {
                return;
            }
            _dir++;
        }
		if (_palette_sprite != null) {
			if (_dir % 2 == 0) {
				_palette_sprite.color = _flash_color;
			} else {
				_palette_sprite.color = _misc_color;
			}
		} else {
			if (_dir % 2 == 0) {
				_target_sprite.color = _flash_color;
			} else {
				_target_sprite.color = _misc_color;
			}
		}
	}

    // since this EXCLUSIVELY changes the sprite for the character, we don't care if tween it turned off arbitrarily
    private void __RainbowFlashTween(float time_in_tween) {
        // Random colors fill the first 80%, the last 20% fades from red to white, and exactly 1
        // gives white.
        if (time_in_tween == 1f) {
            _target_sprite.color = Color.white;
        } else if (time_in_tween > 0.8f) {
            // 0-1
            time_in_tween = (time_in_tween - 0.8f) / 0.2f;
            _target_sprite.color = Color.Lerp(Color.red, Color.white, time_in_tween);
        } else {
            _target_sprite.color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
        }
    }

    // From Low Intensity -> High Intensity -> Low Intensity
    private void __BurstLightTween2(float time_in_tween) {
        if (_my_light == null || !(_my_light.gameObject.activeInHierarchy)) {
            return;
        }
        // Folds the eased value into a triangle: 0.25 becomes 0.5, 0.5 becomes 1, and 0.75 becomes
        // 0.5, so the peak reaches high_intensity at the midpoint.
        if (time_in_tween < 0.5f) {
            // 0 - 1
            time_in_tween *= 2f;
        } else {
            time_in_tween = 1f - (2f * (time_in_tween - 0.5f));
        }
        _my_light.intensity = Mathf.Lerp(_stretch_amt, _tween_end_time, time_in_tween);
    }

    private void __SparkLightTween(float time_in_tween) {
        if (_my_light == null || !(_my_light.gameObject.activeInHierarchy)) {
            return;
        }
        // For example, with a 0-to-1 range, an intensity of 2 and a value of 0.5: sine gives 2,
        // plus 1 gives 3, the fade factor gives 1.5, and the result is an intensity of 3. At the
        // end value the fade factor reaches 0.
        float sine_val = Mathf.Sin(time_in_tween*Mathf.PI) * _stretch_amt;
        sine_val += 1f;
        sine_val = sine_val * (_tween_end_time - time_in_tween)/_tween_end_time;
        _my_light.intensity = sine_val * _stretch_amt;
    }

    private void __DEPREC_BurstLightTween(float time_in_tween) {
        if (_my_light == null || !(_my_light.gameObject.activeInHierarchy)) {
            return;
        }
        // The value falls from 1 to 0, so intensity drops linearly while range grows to its
        // target.
        _my_light.intensity = _stretch_amt * time_in_tween;
        _my_light.range = (1f - time_in_tween) * _tween_end_time;
    }

    // Play_in_order 0: play_sequence; 1: play; else: stop
    private void __AnimatedTile_InOrderOpTween(float time_in_tween) {
		// The same catch-up scheme as the particle emitters, but counting list indices. For
		// example, with 5 entries and a value of 0.5, indices 1 and 2 are processed.
		int iteration_preset = (int)(time_in_tween * _stretch_amt);
        int[] parsed_list = null;
        while (_wait_frames < iteration_preset) {
			_wait_frames++;
            // Parses the stored list only in updates that have tiles to process.
            if (parsed_list == null) {
                parsed_list = PT2.GIS_ParseIntList(_anim_instruction);
            }
            if (_tween_kind == TWEEN_KIND.AT_play_in_order) {
				PT2.level_builder.GetControlledAnimTile (parsed_list [_wait_frames]).enabled = true;
				PT2.level_builder.GetControlledAnimTile (parsed_list [_wait_frames]).SetInteger (GL.anim, _dir);
			} else if (_tween_kind == TWEEN_KIND.AT_resume) {
				PT2.level_builder.GetControlledAnimTile (parsed_list [_wait_frames]).enabled = true;
			} else {
				PT2.level_builder.GetControlledAnimTile (parsed_list [_wait_frames]).enabled = false;
			}
		}
	}

    private void __Delayed_GIS_CmdCallback() {
        // Clearing the kind first lets _Cleanup pass its GIS_DELAY guard and run its normal
        // ending.
        _tween_kind = TWEEN_KIND.NONE;
        PT2.GIS_ProcessInstructions(_anim_instruction, Vector3.zero);
        _Cleanup();
    }
}
