/*
 * Keeps a pool of JuiceSlaveLogic instances, cloned from a prefab and parented under this object,
 * and hands one out for each effect request. Each J_ method takes an instance from GetNewJSL and
 * forwards its arguments to a single setup call on it, sometimes filling in fixed values such as
 * colors, intervals or sine ranges. GetNewJSL scans the pool round-robin from a moving cursor and
 * asks busy entries to reclaim themselves. When a full pass finds nothing ready, it grows the pool
 * by eight. Awake must run before any request, because it builds the array that every other method
 * indexes.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class JuiceEngine: MonoBehaviour {

    /// <summary>
    /// Cached transform that every pooled instance is parented under, both at startup and when the
    /// pool grows.
    /// </summary>
    private Transform _transform;

    public JuiceSlaveLogic juice_slave_prefab;
    /// <summary>
    /// Pool storage. Entries are never removed; growing replaces the array with a larger copy that
    /// keeps every existing instance at the same index.
    /// </summary>
    private JuiceSlaveLogic[] _JSL_array;
    /// <summary>
    /// Slot where the next GetNewJSL scan begins. It stays within 0 to _MAX_NUM_JSLs - 1, including
    /// after growth, where it is set to old size + 1 while the size rises by eight.
    /// </summary>
    private int _curr_jsl_index;

    /// <summary>
    /// Pool length. It must equal _JSL_array.Length, because every loop here bounds its index by
    /// this value rather than by the array.
    /// </summary>
    private int _MAX_NUM_JSLs;

    // Use this for initialization
    void Awake () {
        _transform = transform;
        // Starting capacity. Later requests beyond it are handled by growth in GetNewJSL, not by a
        // limit.
        _MAX_NUM_JSLs = 128;
        _JSL_array = new JuiceSlaveLogic[_MAX_NUM_JSLs];
        for (int i = 0; i < _JSL_array.Length; i++) {
            // Needs juice_slave_prefab assigned before Awake runs; every slot is filled at
            // startup, so the pool never holds null entries.
            _JSL_array[i] = GameObject.Instantiate(juice_slave_prefab);
            // Records the slot index on the instance itself, so after growth each instance's
            // number still equals its array position.
            _JSL_array[i].DEBUG_index_number = i;
            _JSL_array[i].transform.parent = _transform;
        }
        // Disabling only stops Unity's per-frame callbacks on this component; the public methods
        // below still work when called directly.
        this.enabled = false;
    }


    /// <summary>
    /// Returns the first ready instance found by walking the whole pool once from the cursor,
    /// wrapping past the end. If none is ready, it enlarges the pool and returns the first new
    /// slot.
    /// </summary>
    public JuiceSlaveLogic GetNewJSL() {

        for (int i = 0; i < _MAX_NUM_JSLs; i++) {
            // Wraps the probe around the array. For example, with cursor 126 and size 128, i = 3
            // checks slot 129 % 128 = 1.
            var index_to_check = (_curr_jsl_index + i) % _MAX_NUM_JSLs;
            if (_JSL_array[index_to_check].ready_to_serve) {
                // The cursor moves one step, whatever slot was found. A later scan that starts on
                // a busy slot just walks past it.
                _curr_jsl_index = (_curr_jsl_index + 1) % _MAX_NUM_JSLs;
                return _JSL_array[index_to_check];
            } else {
                // Busy entries are asked to reclaim themselves but are not checked again in this
                // pass. Any that free up can be handed out by a later call.
                _JSL_array[index_to_check].AttemptReclamation();
            }
        }
        // Growth path, reached only after all slots were checked. For example, 128 grows to 136.
        var new_max_JSLs = _MAX_NUM_JSLs + 8;
        var new_JSL_array = new JuiceSlaveLogic[new_max_JSLs];
        // Copying preserves indices, so instances already handed out stay in the pool and can be
        // reclaimed later.
        for (int i = 0; i < _MAX_NUM_JSLs; i++) {
            new_JSL_array[i] = _JSL_array[i];
        }
        for (int i = _MAX_NUM_JSLs; i < new_max_JSLs; i++) {
            new_JSL_array[i] = GameObject.Instantiate(juice_slave_prefab);
            new_JSL_array[i].DEBUG_index_number = i;
            new_JSL_array[i].transform.parent = _transform;
        }
        _JSL_array = new_JSL_array;
        // The first new slot is returned; with an old size of 128 that is index 128, which is
        // known to be fresh.
        var index = _MAX_NUM_JSLs;
        // Starts the next scan one past the slot just returned, e.g. 129, which is still inside
        // the new size of 136.
        _curr_jsl_index = _MAX_NUM_JSLs + 1;
        // Updated last because the copy loops and the two lines above rely on the old size.
        _MAX_NUM_JSLs = new_max_JSLs;
        return _JSL_array[index];
    }

    /// <summary>
    /// Calls ForceQuit on every instance in the current pool, including any added by growth. The
    /// pool size is not reduced.
    /// </summary>
    public void ReclaimAll_JSLs() {
        for (int i = 0; i < _MAX_NUM_JSLs; i++) {
            _JSL_array[i].ForceQuit();
        }
    }

    /// <summary>
    /// Same call as J_ColorLerp except that the ninth argument is false where the other color
    /// methods pass true, with no back-and-forth and one iteration.
    /// </summary>
    public void J_TimeFree_ColorLerp(SpriteRenderer sprite, bool using_palette_material, Color from_color, Color to_color, float duration = 0.25f, float initial_delay = 0f, LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null) {
        var jSL = GetNewJSL();
        jSL.SetColorAlphaLerpTween(sprite, using_palette_material, from_color, to_color, duration, initial_delay, tween_type, complete_callback, false, false, 1f);
    }

    public void J_AlphaFade(SpriteRenderer sprite, bool using_palette_material, float to_alpha_value, float from_alpha_value, float duration = 0.25f, float initial_delay = 0f, LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null) {
        var jSL = GetNewJSL();

        // Both colors are white, so only alpha changes. For example, from 1 to 0 runs from opaque
        // white to transparent white. Note that to_alpha_value comes before from_alpha_value in
        // the parameter list.
        Color from_color = new Color(Color.white.r,Color.white.g,Color.white.b,from_alpha_value);
        Color to_color = new Color(Color.white.r,Color.white.g,Color.white.b,to_alpha_value);
        jSL.SetColorAlphaLerpTween(sprite, using_palette_material, from_color, to_color, duration, initial_delay, tween_type, complete_callback, true, false, 1);
    }

    /// <summary>
    /// The only color method that forwards the back-and-forth option and its iteration count.
    /// </summary>
    public void J_ColorLerp(SpriteRenderer sprite, bool using_palette_material, Color from_color, Color to_color, float duration = 0.25f, float initial_delay = 0f, LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null, bool go_back_and_forth = false, float back_n_forth_iterations = 1f) {
        var jSL = GetNewJSL();
        jSL.SetColorAlphaLerpTween(sprite, using_palette_material, from_color, to_color, duration, initial_delay, tween_type, complete_callback, true, go_back_and_forth, back_n_forth_iterations);
    }

    /// <summary>
    /// Each iteration adds 2 to the end of the sine range, so 2 iterations run from 0 to 4. Axis
    /// mode 0, base scale one and convergence are fixed here.
    /// </summary>
    public void J_ScaleSineWobble(Transform graphic_transform, float duration = 0.25f, float stretch_add = 0.15f, int num_iterations = 2, LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null, float add_initial_delay = 0f) {
        var jSL = GetNewJSL();
        jSL.SetScaleSineTween(graphic_transform, duration, 0, 0f, 2f*num_iterations, stretch_add, converge_to_zero: true, base_scale: Vector3.one, tween_type: tween_type, complete_callback: complete_callback, time_dependent: true, add_initial_delay: add_initial_delay);
    }

    /// <summary>
    /// The range is shifted by tween_offset. For example, an offset of 0.5 with 2 iterations runs
    /// from 0.5 to 4.5. The time-dependent flag is false.
    /// </summary>
    public void J_TimeFree_ScaleSineWobble(Transform graphic_transform, Vector3 base_scale, float duration = 0.25f, float stretch_add = 0.15f, int num_iterations = 2, int xy_x_y = 0, bool converge_to_zero = true, LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null, float tween_offset = 0f, float add_initial_delay = 0f) {
        var jSL = GetNewJSL();
        jSL.SetScaleSineTween(graphic_transform, duration, xy_x_y, tween_offset, tween_offset + 2f*num_iterations, stretch_add, converge_to_zero, base_scale, tween_type: tween_type, time_dependent: false, complete_callback: complete_callback, add_initial_delay: add_initial_delay);
    }
    /// <summary>
    /// Identical to J_TimeFree_ScaleSineWobble except that the time-dependent flag is true.
    /// </summary>
    public void J_ScaleSineWobbleAdvanced(Transform graphic_transform, Vector3 base_scale, float duration = 0.25f, float stretch_add = 0.15f, int num_iterations = 2, int xy_x_y = 0, bool converge_to_zero = true, LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null, float tween_offset = 0f, float add_initial_delay = 0f) {
        var jSL = GetNewJSL();
        jSL.SetScaleSineTween(graphic_transform, duration, xy_x_y, tween_offset, tween_offset + 2f*num_iterations, stretch_add, converge_to_zero, base_scale, tween_type: tween_type, complete_callback: complete_callback, time_dependent: true, add_initial_delay: add_initial_delay);
    }

    /// <summary>
    /// Fixed settings: axis mode 0, zero anchor, no slow shake, no delay, and the time-dependent
    /// flag true.
    /// </summary>
    public void J_ShakeZero(Transform target_transform, float duration = 0.25f, float shake_intensity = 0.0625f, LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null) {
        var jSL = GetNewJSL();
        jSL.SetShakeTween(target_transform , duration, shake_intensity, 0, Vector3.zero, false, LeanTweenType.linear, 0f, true, complete_callback);
    }

    /// <summary>
    /// The caller supplies the anchor, axis mode, slow-shake option, delay and time-dependent flag.
    /// </summary>
    public void J_ShakeAdvanced(Transform target_transform, Vector3 anchor_point = default(Vector3), float duration = 0.25f, float shake_intensity = 0.0625f,int xy_x_y = 0, bool slow_shake = false, LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null, float add_initial_delay = 0, bool time_dependent = true) {
        var jSL = GetNewJSL();
        jSL.SetShakeTween(target_transform, duration, shake_intensity, xy_x_y, anchor_point, slow_shake, LeanTweenType.linear, add_initial_delay, time_dependent, complete_callback);
    }

    /// <summary>
    /// Unlike most wrappers here, it takes no completion callback.
    /// </summary>
    public void J_DisplaceTween(Transform graphic_transform, Vector3 local_displacement, float duration = 0.25f, LeanTweenType tween_type = LeanTweenType.linear, float add_initial_delay = 0f, bool time_dependent = true) {
        var jSL = GetNewJSL();
        jSL.SetDisplacementTween(graphic_transform, local_displacement, duration, tween_type, add_initial_delay, time_dependent);
    }

    /// <summary>
    /// Red and white with an interval of 4, time-dependent.
    /// </summary>
    public void J_ColorFlash(SpriteRenderer sprite, bool using_palette_material, float duration = 0.5f, LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null) {
        var jSL = GetNewJSL();
        jSL.SetColorFlashTween(sprite, using_palette_material, duration, Color.red, Color.white, 4, tween_type, complete_callback, true);
    }
    /// <summary>
    /// Alternates between fully transparent and white with an interval of 6, for a longer default
    /// duration of 0.8.
    /// </summary>
    public void J_BlinkFlash(SpriteRenderer sprite, bool using_palette_material, float duration = 0.8f, LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null) {
        var jSL = GetNewJSL();
        jSL.SetColorFlashTween(sprite, using_palette_material, duration, Color.clear, Color.white, 6, tween_type, complete_callback, true);
    }

    /// <summary>
    /// Only the sprite and duration are passed; the remaining settings are left to
    /// SetRainbowFlashTween.
    /// </summary>
    public void J_RainbowFlash(SpriteRenderer sprite, float duration = 0.5f) {
        var jSL = GetNewJSL();
        jSL.SetRainbowFlashTween(sprite,duration);
    }

    /// <summary>
    /// The general form of the two flashes above, with caller-chosen colors, interval and
    /// time-dependent flag.
    /// </summary>
    public void J_BCFlashAdvanced(SpriteRenderer sprite, bool using_palette_material, Color flash_color, Color restore_color, float duration = 0.5f, int interval_frames = 4, LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null, bool time_dependent = true) {
        var jSL = GetNewJSL();
        jSL.SetColorFlashTween(sprite, using_palette_material, duration, flash_color, restore_color, interval_frames, tween_type, complete_callback, time_dependent);
    }

    public void DEPREC_J_BurstLight(Color32 light_color, Vector3 light_position, float intensity_shrink_per_sec = 16f, float initial_light_range = 5f, float initial_light_intensity = 4f, float z_val = -2f, float target_light_range = 35f, LeanTweenType tween_type = LeanTweenType.easeOutQuad, System.Action complete_callback = null) {

        // Returns before taking a pool slot, so a suppressed light costs nothing from the pool.
        if (LevelBuildLogic.no_additional_lights) {
            return;
        }

        var jSL = GetNewJSL();
        jSL.DEPREC_SetBurstLightTween(light_position, light_color, initial_light_range, initial_light_intensity, intensity_shrink_per_sec, target_light_range, z_val, tween_type, complete_callback);
    }

    public void J_BurstLight2(Color32 light_color, Vector3 light_position, float duration = 0.5f, float low_intensity = 0f, float high_intensity = 6f, float z_val = -2f, float light_range = 4f, LeanTweenType tween_type = LeanTweenType.easeOutQuad, System.Action complete_callback = null, bool obey_no_add_lights = true) {
        // Setting obey_no_add_lights to false makes the light appear even when additional lights
        // are turned off.
        if (LevelBuildLogic.no_additional_lights && obey_no_add_lights) {
            return;
        }

        var jSL = GetNewJSL();
        jSL.SetBurstLightTween2(light_color, light_position, duration, low_intensity, high_intensity, z_val, light_range, tween_type, complete_callback);

    }

    public void J_SparkLight(Color32 light_color, Vector3 light_position, float duration = 0.4f, int num_iterations = 4, float light_range = 5f, float light_intensity = 3f, float z_val = -2f, LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null, bool obey_no_add_lights = true) {

        if (LevelBuildLogic.no_additional_lights && obey_no_add_lights) {
            return;
        }

        var jSL = GetNewJSL();
        // The sine range starts at 1.5 and adds 2 per iteration, so 4 iterations run from 1.5 to
        // 9.5.
        jSL.SetSparkLightTween(light_position, light_color, duration, 1.5f, 1.5f+2f*num_iterations, light_range, light_intensity, z_val, tween_type, complete_callback);

    }



    public void J_RotateSineWobble(Transform target_transform, float duration = 1f, float rotate_amt = 20f, int num_iterations = 2, bool rotate_clockwise = false, LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null, float add_initial_delay = 0f ) {

        var jSL = GetNewJSL();
        // 2 iterations give a range of 0 to 4, with a zero anchor rotation and convergence on.
        jSL.SetRotateBackForthTween(target_transform, duration, 0f, 0f+2f*num_iterations, rotate_amt, rotate_clockwise, true, Vector3.zero, tween_type: tween_type, time_dependent: true, complete_callback: complete_callback, add_initial_delay: add_initial_delay);
    }

    public void J_TimeFree_RotateSineWobble(Transform target_transform, Vector3 anchor_rotation, float duration = 1f, float rotate_amt = 20f, int num_iterations = 2, bool rotate_clockwise = false, bool converge_to_zero = true,LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null, float add_initial_delay = 0f) {

        var jSL = GetNewJSL();
        // The caller supplies the anchor and convergence, and the time-dependent flag is false.
        jSL.SetRotateBackForthTween(target_transform, duration, 0f, 0f+2f*num_iterations, rotate_amt, rotate_clockwise, converge_to_zero, anchor_rotation, tween_type: tween_type, time_dependent: false, complete_callback: complete_callback, add_initial_delay: add_initial_delay);    }
    public void J_RotateSineWobbleAdvanced(Transform target_transform, Vector3 anchor_rotation, float duration = 1f, float rotate_amt = 20f, int num_iterations = 2, bool rotate_clockwise = false, bool converge_to_zero = true,LeanTweenType tween_type = LeanTweenType.linear, System.Action complete_callback = null, float add_initial_delay = 0f) {

        var jSL = GetNewJSL();
        // Same as J_TimeFree_RotateSineWobble except that the time-dependent flag is true.
        jSL.SetRotateBackForthTween(target_transform, duration, 0f, 0f+2f*num_iterations, rotate_amt, rotate_clockwise, converge_to_zero, anchor_rotation, tween_type: tween_type, time_dependent: true, complete_callback: complete_callback, add_initial_delay: add_initial_delay);
    }
    public void J_RotateTween(Transform graphic_transform, float degrees_to_rotate, Vector3 anchor_rotation = default(Vector3), float duration = 1f, LeanTweenType tween_type = LeanTweenType.easeOutCirc, System.Action complete_callback = null, bool time_dependent = true) {
        var jSL = GetNewJSL();
        // A single pass over the fixed range 0 to 1, not a sine range.
        jSL.SetRotateTween(graphic_transform, degrees_to_rotate, anchor_rotation, duration, tween_start_time:0f, tween_end_time:1f,tween_type: tween_type, complete_callback: complete_callback, time_dependent: time_dependent);
    }





    public void J_ScaleTween(Transform graphic_transform, Vector3 to, Vector3 from, float duration = 1.0f, LeanTweenType tween_type = LeanTweenType.linear, float add_initial_delay = 0f) {
        var jSL = GetNewJSL();
        // The target comes before the start value, both here and in the parameters.
        jSL.SetScaleTween(graphic_transform, to, from, duration, tween_type, add_initial_delay);
    }




    public void J_LingeringSmoke(Vector3 position, float duration, float emission_diameter, float particles_per_second = 5f, string color = null, bool big_smoke = false) {
        var jSL = GetNewJSL();
        // A null color is replaced by GL.black_color before forwarding, so SetLingeringSmoke never
        // receives null from this method.
        if (color == null) {
            color = GL.black_color;
        }
        jSL.SetLingeringSmoke(position, duration, emission_diameter, color, particles_per_second, big_smoke);
    }
    public void J_LingeringParticles(Vector3 position, float duration, float emission_diameter, float particles_per_second = 5f, string color = null) {
        var jSL = GetNewJSL();
        // The same null default as J_LingeringSmoke, without the big-smoke option.
        if (color == null) {
            color = GL.black_color;
        }
        jSL.SetLingeringParticles(position, duration, emission_diameter, color, particles_per_second);
    }

    public void DEPREC_J_BurnEffect(Transform burn_target, float burn_duration, Vector2 burn_area, float burn_particles_per_second = 20f, string color = null) {
        var jSL = GetNewJSL();
        // A null color falls back to the hex string below.
        if (color == null) {
            color = "ed1c24";   // Saturated Red
        }
        jSL.SetBurnEffect(burn_target, burn_duration, burn_area, burn_particles_per_second, color);
    }

    public void J_Move(Transform obj_to_move, Vector3 new_position, float duration, LeanTweenType tween_type = LeanTweenType.linear) {
        var jSL = GetNewJSL();
        // No delay, callback or time-dependent option is passed through.
        jSL.SetMoveTween(obj_to_move, new_position, duration, tween_type);
    }

    public void J_AnimatedTilePlayInOrder(string gis_int_list_string, int anim_id_to_play, float time_for_animation) {
        var jSL = GetNewJSL();
        // Operation type 0 is the only one of the three tile calls that passes a real animation
        // id.
        jSL.Set_GIS_AnimateTileInOrderOperation(gis_int_list_string, anim_id_to_play, time_for_animation, type_of_operation: 0);
    }

    public void J_AnimatedTileResume(string gis_int_list_string, float time_for_animation) {
        var jSL = GetNewJSL();
        // Operation type 1 with animation id 0.
        jSL.Set_GIS_AnimateTileInOrderOperation(gis_int_list_string, 0, time_for_animation, type_of_operation: 1);
    }

    public void J_AnimatedTileStop(string gis_int_list_string, float time_for_animation) {
        var jSL = GetNewJSL();
        // Operation type 2 with animation id 0.
        jSL.Set_GIS_AnimateTileInOrderOperation(gis_int_list_string, 0, time_for_animation, type_of_operation: 2);
    }

    public void J_QueueUp_GIS_Commands(float time_until_execute, string GIS_instruction) {
        var jSL = GetNewJSL();
        // The instruction string is passed on unchanged with its delay; nothing here parses it.
        jSL.SetDelayed_GIS_Instruction(time_until_execute, GIS_instruction);
    }
}
