/*
 * Drives a tk2d camera that follows a target inside rectangular room bounds, with stepped zoom
 * levels and short screen effects. Room setups are stored by SetOuterboxLimits and applied by
 * SwitchCameraConfig, which picks the follow axes and a zoom index and derives an inner box that
 * the camera's center is clamped to. Update moves the camera each frame, either by an accelerating
 * glide while a room or target change resolves or through the swappable MoveFn step. It then adds
 * the shake and kick offset that FixedUpdate rebuilds each physics step. Zoom changes run as
 * LeanTween value tweens guarded by in_zoom_transition, and pans pause Update with a timer so a
 * tween can move the camera.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class CameraLogic : MonoBehaviour
{
    #region Variables
    const int _num_zoom_configurations = 4;
    const int _ZOOM_CONFIG_SIZE = 3;
    /// <summary>
    /// Four triples of zoom factor, visible width and visible height, read at index*3. A smaller
    /// factor shows more of the world: 3.75 gives 21.33 by 12, while 1.5 gives 53.34 by 30.
    /// </summary>
    float[] _zoom_configurations = new float[12] { 3.75f, 21.33f,12f, 2.8125f, 28.44f,16f, 2.25f, 35.56f,20f, 1.5f, 53.34f,30f };

    /// <summary>
    /// How many table entries, counted from index 0, the current room allows. ZoomSimple cycles
    /// through exactly this many.
    /// </summary>
    public int _useable_zoom_configurations = _num_zoom_configurations;
    public int _zoom_config_index;
    public bool in_zoom_transition;
    bool _resolving_camera_movement;

    /// <summary>
    /// -1 lets the player zoom. Any other value is a fixed zoom index that overrides the current
    /// index and blocks ZoomSimple.
    /// </summary>
    public int _no_zoom;

    bool _follow_gale_x;
    bool _follow_gale_y;
    /// <summary>
    /// Midpoint of the outer box, used on any axis that does not follow the target.
    /// </summary>
    Vector2 _center_point;

    const int _CONFIG_SIZE = 9;
    /// <summary>
    /// Five room slots of nine floats each, so config_id must be 0 to 4. The nine floats are
    /// no_zoom, width, height, zoom allowance, outer min x, max x, min y, max y and follow
    /// behavior.
    /// </summary>
    float[] _camera_configs = new float[5*_CONFIG_SIZE];
    public int _curr_camera_config;

    public Transform _transform;

    public Transform current_target;

    public tk2dCamera tk2d_cam;

    Vector3 _camera_action_offset;
    Vector3 _goal_position;
    Vector3 _restricted_goal;

    /// <summary>
    /// Per-frame movement step used outside a resolving glide. It runs FollowPlayer, or else the
    /// steal-focus chain of new target, stay, return and back to FollowPlayer.
    /// </summary>
    System.Action MoveFn;

    public enum CAMERA_BEHAVIOR { FOLLOW_GALE = 0, FOCUS_POINT = 1, FOLLOW_NPC = 2 }
    CAMERA_BEHAVIOR _curr_camera_behavior;

    /// <summary>
    /// Counts FixedUpdate steps and serves as the shake clock.
    /// </summary>
    int _wait_frames;
    /// <summary>
    /// Seconds since the current glide started. It damps the glide and limits it to 2 seconds.
    /// </summary>
    float _wait_time;

    float _outer_min_x;
    float _outer_max_x;
    float _outer_min_y;
    float _outer_max_y;

    /// <summary>
    /// Outer box inset by half the view, so a camera center clamped here keeps the view inside the
    /// outer box.
    /// </summary>
    float _inner_min_x;
    float _inner_max_x;
    float _inner_min_y;
    float _inner_max_y; 

    public float follow_lag = 1f;

    /// <summary>
    /// While positive, Update only counts it down, which leaves the camera to a pan tween.
    /// </summary>
    float _temporarily_suspend_updates_timer;

    #endregion Variables

    #region Initialization

    void Awake() 
    {
        _transform = transform;

        // z of -10 keeps the camera in front of the scene.
        _goal_position = new Vector3(0f, 0f, -10f);
        _restricted_goal = new Vector3(0f, 0f, 0f);
        tk2d_cam = GetComponent<tk2dCamera>();

        _curr_camera_behavior = CAMERA_BEHAVIOR.FOLLOW_GALE;
        MoveFn = _MOVE_FollowPlayer;
    }

    void Start()
    {
        current_target = PT2.gale_script.GetTransform();
    }

    /// <summary>
    /// Only stores the values. Nothing changes until SwitchCameraConfig reads this slot.
    /// </summary>
    public void SetOuterboxLimits(int config_id, float no_zoom, float config_width, float config_height, float zoom_allowance, 
                                                float val_1, float val_2, float val_3, float val_4, float follow_behavior)
    {
        _camera_configs[_CONFIG_SIZE * config_id + 0] = no_zoom;
        _camera_configs[_CONFIG_SIZE * config_id + 1] = config_width;
        _camera_configs[_CONFIG_SIZE * config_id + 2] = config_height;
        _camera_configs[_CONFIG_SIZE * config_id + 3] = zoom_allowance;

        _camera_configs[_CONFIG_SIZE * config_id + 4] = val_1;
        _camera_configs[_CONFIG_SIZE * config_id + 5] = val_2;
        _camera_configs[_CONFIG_SIZE * config_id + 6] = val_3;
        _camera_configs[_CONFIG_SIZE * config_id + 7] = val_4;

        _camera_configs[_CONFIG_SIZE * config_id + 8] = follow_behavior;
    }

    public void SwitchCameraConfig(int config_id, int change_type, bool level_is_loading = false, int forced_zoom_lvl = -1)
    {
        #region References
        //we can't travel to a location that has already been set up
        if (config_id == _curr_camera_config && !level_is_loading) return;
        
        // Cancelling tweens on this object stops a running zoom tween before its completion
        // callback can run, so the flag is cleared by hand on the next line.
        LeanTween.cancel(gameObject);
        in_zoom_transition = false;

        _curr_camera_config = config_id;

        // The float slot is truncated to int, so -1 stays -1 and means zoom is allowed.
        _no_zoom = (int)_camera_configs[(_CONFIG_SIZE) * config_id + 0];

        _outer_min_x = _camera_configs[(_CONFIG_SIZE) * config_id + 4];
        _outer_max_x = _camera_configs[(_CONFIG_SIZE) * config_id + 5];
        _outer_min_y = _camera_configs[(_CONFIG_SIZE) * config_id + 6];
        _outer_max_y = _camera_configs[(_CONFIG_SIZE) * config_id + 7];
        _center_point = new Vector2((_outer_min_x + _outer_max_x) / 2f, (_outer_min_y + _outer_max_y) / 2f);
        float follow_behavior = _camera_configs[(_CONFIG_SIZE) * config_id + 8];

        // Value 3 follows only y, 2 follows only x, 1 follows neither, and anything else follows
        // both. A non-followed axis stays on _center_point.
        if (follow_behavior == 3)
        {
            _follow_gale_x = false;
            _follow_gale_y = true;
        }
        else if (follow_behavior == 2)
        {
            _follow_gale_x = true;
            _follow_gale_y = false;
        }
        else if (follow_behavior == 1)
        {
            _follow_gale_x = false;
            _follow_gale_y = false;
        }
        else
        {
            _follow_gale_x = true;
            _follow_gale_y = true;
        }

        // Change type 1 starts a glide from the current spot to the new clamped goal instead of a
        // snap. It also makes the zoom change tween rather than jump.
        if (change_type == 1)
            {
            _wait_time = 0f;
            _resolving_camera_movement = true;
        }
        
        float room_width = _camera_configs[(_CONFIG_SIZE) * config_id + 1];
        float room_height = _camera_configs[(_CONFIG_SIZE) * config_id + 2];
        int zoom_allowance = (int)_camera_configs[(_CONFIG_SIZE) * config_id + 3];
        // Rooms with any zoom allowance start at index 1 unless the caller forces a level.
        if (zoom_allowance >= 1 && forced_zoom_lvl == -1) forced_zoom_lvl = 1;
        #endregion
        _ReorientAndReadjustCamera(room_width, room_height, zoom_allowance, forced_zoom_lvl);
    }

    /// <summary>
    /// Hands the player transform back as the target through the FOLLOW_NPC path, which also starts
    /// a glide toward it.
    /// </summary>
    public void RefindGale()
    {
        //Safety
        ChangeCameraBehavior(CAMERA_BEHAVIOR.FOLLOW_NPC, PT2.gale_script.GetTransform());  
    }

    public void ChangeCameraBehavior(CAMERA_BEHAVIOR new_behavior, Transform npc_to_follow = null, bool hijack = false)
    {
        // Hijack puts back plain following and abandons any steal-focus chain in progress.
        if (hijack) { MoveFn = _MOVE_FollowPlayer; }
    
        _curr_camera_behavior = new_behavior;
        if (new_behavior == CAMERA_BEHAVIOR.FOLLOW_NPC)
        {
            current_target = npc_to_follow;
            _resolving_camera_movement = true;
            _wait_time = 0f;
        }
    }
    
    /// <summary>
    /// Uses the live view size from ScreenExtents, so the box stays correct in the middle of a zoom
    /// tween. _ReorientAndReadjustCamera uses the table sizes of the target zoom instead.
    /// </summary>
    public void RecalculateInnerBoxLimits()
    {
        float height = (tk2d_cam.ScreenExtents.height);
        float half_camera_height = height/2f;
        float width = tk2d_cam.ScreenExtents.width;
        float half_camera_width = width/2f;

        _inner_min_x = _outer_min_x + half_camera_width;
        _inner_max_x = _outer_max_x - half_camera_width;
        _inner_min_y = _outer_min_y + half_camera_height;
        _inner_max_y = _outer_max_y - half_camera_height;
    } 

    /// <summary>
    /// Finds the deepest table entry whose visible width and height the room still exceeds. For
    /// example, a room of 30 by 20 fails against 53.34 and 35.56 but exceeds 28.44, giving width 2.
    /// For height it fails 30 and 20, since the test is strict, but exceeds 16, giving 2. With
    /// allowance 0, min(2, 2, 1) leaves one usable level.
    /// </summary>
    void _ReorientAndReadjustCamera(float room_width, float room_height, int zoom_allowance, int forced_zoom_lvl)
    {
        int max_zoom_width = 0;
        for (int i = _num_zoom_configurations-1; i > -1; i--)
        {
            float zoom_width = _zoom_configurations[(i*_ZOOM_CONFIG_SIZE) + 1];
            if (room_width > zoom_width)
            {
                max_zoom_width = i + 1;
                break;
            }
        }

        int max_zoom_height = 0;//same as above with width
        for (int i = _num_zoom_configurations - 1; i > -1; i--)
        {
            float zoom_height = _zoom_configurations[(i * _ZOOM_CONFIG_SIZE) + 2];
            if (room_height > zoom_height)
            {
                max_zoom_height = i + 1;
                break;
            }
        }

        _useable_zoom_configurations = Mathf.Min(new int[3] { max_zoom_width, max_zoom_height, zoom_allowance + 1 });
        
        // Applied in order: clamp to the usable range, the fixed no_zoom index, a floor of 0, then
        // the forced level last, so a forced level overrides all the others.
        if (_zoom_config_index >= _useable_zoom_configurations) _zoom_config_index = _useable_zoom_configurations - 1;
        if (_no_zoom != -1) _zoom_config_index = _no_zoom;
        _zoom_config_index = Mathf.Max(_zoom_config_index, 0);

        if (forced_zoom_lvl != -1)
        {
            _zoom_config_index = forced_zoom_lvl;
        }
        //Max zoom out if 1 axis is unallowed to follow gale
        if (!_follow_gale_x || !_follow_gale_y)
        {
            // Replaces the size-based limit after the index is chosen, so a room with a fixed axis
            // can cycle through allowance+1 levels whatever its size.
            _useable_zoom_configurations = zoom_allowance + 1;
        }

        float new_zoom_level = _zoom_configurations[_zoom_config_index*_ZOOM_CONFIG_SIZE];
        
        if (_resolving_camera_movement)
        {    
            _ZoomAdvanced(new_zoom_level, 0.5f, LeanTweenType.easeInOutQuad, true);
        }
        else
        {
            tk2d_cam.ZoomFactor = new_zoom_level;
        }

        float room_half_width = _zoom_configurations[_zoom_config_index * 3 + 1]/2;
        float room_half_height = _zoom_configurations[_zoom_config_index * 3 + 2]/2;
        _inner_min_x = _outer_min_x + room_half_width;
        _inner_max_x = _outer_max_x - room_half_width;
        _inner_min_y = _outer_min_y + room_half_height;
        _inner_max_y = _outer_max_y - room_half_height;
    }
    #endregion Initialization

    #region Driver

    /// <summary>
    /// Rebuilds the effect offset from zero each physics step, so shakes and kicks never build up
    /// in it.
    /// </summary>
    void FixedUpdate()
    {
        _wait_frames += 1;

        _camera_action_offset = Vector3.zero;
        if (_shake_on)
        {
            _ActionShake();
        }
        if (_kick_on)
        {
            _ActionKick();
        }
        if (_rotate_on)
        {
            _ActionRotate();
        }
    }
    
    void Update()
    {
        if (PT2.game_paused) return;

        // A pan has given this timer its duration. Returning here keeps the following and clamping
        // code from pulling the camera away from the pan tween.
        if (_temporarily_suspend_updates_timer > 0f) { _temporarily_suspend_updates_timer-= Time.deltaTime; return; }

        // Any non-follow behavior reverts once no directing or fishing is active, and the revert
        // starts a glide back to the player.
        if (_curr_camera_behavior != CAMERA_BEHAVIOR.FOLLOW_GALE)
        {
            if (!PT2.director.is_directing && !PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_FISHING))
            {
                _curr_camera_behavior = CAMERA_BEHAVIOR.FOLLOW_GALE;
                current_target = PT2.gale_script.GetTransform();

                _resolving_camera_movement = true;
                _wait_time = 0f;
            }
        }

        if (_curr_camera_behavior == CAMERA_BEHAVIOR.FOCUS_POINT) return;

        _wait_time += Time.deltaTime;

        _goal_position.x = (_follow_gale_x) ? current_target.position.x : _center_point.x; 
        _goal_position.y = (_follow_gale_y) ? current_target.position.y : _center_point.y; 

        if (_resolving_camera_movement)
        {
            if (in_zoom_transition) { RecalculateInnerBoxLimits(); }

            _restricted_goal.x = (_follow_gale_x) ? Mathf.Clamp(_goal_position.x, _inner_min_x, _inner_max_x) : _goal_position.x;
            _restricted_goal.y = (_follow_gale_y) ? Mathf.Clamp(_goal_position.y, _inner_min_y, _inner_max_y) : _goal_position.y;

            // The damper is half the elapsed seconds, so the glide starts almost still and speeds
            // up. The glide ends when it gets within 0.01 without a zoom running, or after 2
            // seconds.
            _ElasticMoveTransform(_transform, _restricted_goal, _wait_time/2f);

            //Has it reached it's destination?
            if ((Vector2.Distance(_transform.position, _restricted_goal) < 0.01f && !in_zoom_transition)
                || _wait_time > 2f)
            {
                _resolving_camera_movement = false;
            }
        }
        else
        {
            MoveFn.Invoke();
            if (in_zoom_transition) { RecalculateInnerBoxLimits(); }

            // The position is clamped after MoveFn, so a steal-focus target beyond the inner box
            // is only approached up to its edge.
            _restricted_goal.x = (_follow_gale_x) ? Mathf.Clamp(_transform.position.x, _inner_min_x, _inner_max_x) : _goal_position.x;
            _restricted_goal.y = (_follow_gale_y) ? Mathf.Clamp(_transform.position.y, _inner_min_y, _inner_max_y) : _goal_position.y;
            _transform.position = _restricted_goal;
        }

        // Added after clamping, so a shake or kick can push the view past the room bounds.
        _transform.position += _camera_action_offset;  

    }

    void _MOVE_FollowPlayer()
    {
        // A lag of exactly 1 snaps to the goal. Any other value is used as the elastic damper.
        if (follow_lag == 1f) _transform.position = _goal_position;
        else _ElasticMoveTransform(_transform, _goal_position, follow_lag);
    }


    Transform _temp_target = null;
    float _time_to_focus;
    float _safety_timeout;
    void _MOVE_TempFocusNewTarget()
    {
        // Both focus legs give up after 3 seconds through _safety_timeout, in case the target
        // cannot be reached within the clamped area.
        _ElasticMoveTransform(_transform, _temp_target.position, 0.1f);
        _safety_timeout -= Time.deltaTime;

        if (Vector2.Distance(_transform.position, _temp_target.position) < 0.1f || _safety_timeout < 0f)
        {
            MoveFn = _MOVE_TempFocusStay;
        }
    }
    
    void _MOVE_TempFocusStay()
    {
        _time_to_focus -= Time.deltaTime;
        if (_time_to_focus <= 0f)
        {
            _temp_target = null;
            _safety_timeout = 3f;
            MoveFn = _MOVE_ReturnToPlayer;
        }
    }
    
    void _MOVE_ReturnToPlayer()
    {
        _ElasticMoveTransform(_transform, _goal_position, 0.1f);
        _safety_timeout -= Time.deltaTime;

        if (Vector2.Distance(_transform.position, _goal_position) < 0.1f || _safety_timeout < 0f)
        {
            MoveFn = _MOVE_FollowPlayer;
        }
    }

    #endregion Driver

    #region Zoom
    /// <summary>
    /// Returns the zoom factor from before the call so the caller can restore it later. A custom
    /// level of 0 or more skips the table and leaves _zoom_config_index unchanged.
    /// </summary>
    public float ForceZoom(int zoom_level, float duration = 5f, float custom_zoom_lvl = -1f)
    {
        float old_zoom_level = tk2d_cam.ZoomFactor;
        LeanTween.cancel(gameObject);
        in_zoom_transition = false;
        if (custom_zoom_lvl < 0f)
        {
            float new_zoom_level = _zoom_configurations[zoom_level * 3];

            if (duration == 0f)
            {
                tk2d_cam.ZoomFactor = new_zoom_level;
            }
            else
            { 
                _ZoomAdvanced(new_zoom_level, duration, LeanTweenType.easeInOutQuad, true);
            }

            _zoom_config_index = zoom_level;
        }
        else
        {
            if (duration == 0f)
            {
                tk2d_cam.ZoomFactor = custom_zoom_lvl;
            }
            else
            {
                _ZoomAdvanced(custom_zoom_lvl, duration, LeanTweenType.easeInOutQuad, true);
            }
            
        }

        return old_zoom_level;
    }
    
    public void MapZoom(float duration)
    {
        // Adds 1 to the current factor over a linear tween, which narrows the view.
        _ZoomAdvanced(tk2d_cam.ZoomFactor + 1f, duration, LeanTweenType.linear, true);
    }
    
    public bool CamCanChange()
    {
        // Reports false while directing, while a glide is resolving or while cooking.
        if (PT2.director.is_directing || _resolving_camera_movement
            || PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COOKING)) return false;
        return true;
    }

    public void ZoomSimple()
    {
        bool fixed_camera = (_no_zoom != -1);

        // When blocked, it plays a refusal sound and shakes the camera HUD instead of zooming.
        if ((PT2.director.is_directing || in_zoom_transition || _resolving_camera_movement || fixed_camera
            || _useable_zoom_configurations <= 1 || PT2.level_load_in_progress ||
            PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COOKING))) 
        { 
            PT2.sound_g.PlayGlobalCommonSfx(20, 1.0f, 1.0f, 2);
            CamHudLogic.JuiceCamHud(true);
            return; 
        } 
        else { CamHudLogic.JuiceCamHud(false); }
        
        CookingInterfaceLogic.restore_zoom_after_cooking = false;
    
        // Wraps round, so with 3 usable levels index 2 goes back to 0, which is factor 3.75.
        _zoom_config_index = (_zoom_config_index + 1) % _useable_zoom_configurations;

        float new_zoom_level = _zoom_configurations[_zoom_config_index * 3];
        // A smaller factor shows more, so a drop in factor counts as zooming out and picks the
        // other sound.
        bool zoom_out = (tk2d_cam.ZoomFactor > new_zoom_level);

        PT2.sound_g.PlayGlobalCommonSfx(zoom_out ? 13 :12, 1.0f, 1.0f, 2);

        _ZoomAdvanced(new_zoom_level, 0.5f, LeanTweenType.easeInOutQuad);  
    }
    
    void _ZoomAdvanced(float target_zoom_level, float time_to_zoom = 0.5f, LeanTweenType lean_type = LeanTweenType.easeInOutQuad, bool override_prev_zoom = false)
    {
        // Without the override flag, a running zoom is left alone. The tween starts from the
        // current factor, so an override continues smoothly from wherever the last zoom stopped.
        if (in_zoom_transition && !override_prev_zoom) { return; }
        
        in_zoom_transition = true;

        LeanTween.value(gameObject, _ZoomTween, tk2d_cam.ZoomFactor, target_zoom_level, time_to_zoom).setEase(lean_type).setOnComplete(_ZoomComplete);
    }
    
    void _ZoomTween(float val_in_tween)
    {
        tk2d_cam.ZoomFactor = val_in_tween;
    }

    void _ZoomComplete()
    {
        in_zoom_transition = false;
    }

    #endregion Zoom

    #region Actions 

    #region Shake

    bool _shake_on; 

    int _shake_interval;
    int _shake_dir;

    int _shake_axis_xy_x_y;

    float _shake_intensity;
    float _shake_duration;

    /// <summary>
    /// Returns at once when the player query for screen shake reports true.
    /// </summary>
    public void ActionShake(float duration = 0.25f, float shake_intensity = 0.0625f, int shake_interval = 2, int axis_xy_x_y = 0, bool player_shake = false)
    {
        if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_SCREEN_SHAKE)) return;
        
        // Merges a second request into the running shake. It keeps the shorter interval, the
        // stronger intensity and the longer remaining time, and switches to both axes. A player
        // shake never merges.
        if (_shake_on) 
        {
            if (player_shake) return;
            _shake_interval = (_shake_interval < shake_interval) ? _shake_interval : shake_interval;
            _shake_intensity = (_shake_intensity > shake_intensity) ? _shake_intensity : shake_intensity;
            _shake_duration = (_shake_duration > duration) ? _shake_duration : duration;
            _shake_axis_xy_x_y = 0;
            //mix in with the original shake...
            return; 
        }

        _shake_on = true;

        _shake_dir = 0;
        _shake_interval = shake_interval;

        _shake_axis_xy_x_y = axis_xy_x_y;

        _shake_duration = duration;
        _shake_intensity = shake_intensity;
    }

    #endregion Shake

    #region Spin
    float _spin_cam_amt;

    public void SpinCamera(float amount_to_rotate = 360f, float duration = 1f)
    {
        _spin_cam_amt = amount_to_rotate;
        // Tweens a progress value from 0 to 1. The z angle follows it from 0 to the given amount
        // and is then reset to 0.
        LeanTween.value(gameObject, _SpinCameraTween, 0f, 1f, duration).setOnComplete(_RealignCameraAngle);
    }

    void _SpinCameraTween(float time_in_tween)
    {
        _transform.eulerAngles = new Vector3(0f, 0f, Mathf.Lerp(0f, _spin_cam_amt, time_in_tween));
    }

    public void _RealignCameraAngle()
    {
        _transform.eulerAngles = Vector3.zero;
    }

    #endregion Spin

    void _ActionShake()
    {
        // Runs in FixedUpdate, so it uses the physics step time. Each step the offset moves the
        // direction on every _shake_interval-th step.
        _shake_duration -= Time.deltaTime;
        if (_shake_duration <= 0f) { _shake_on = false; return; }

        if (_wait_frames % _shake_interval == 0) _shake_dir += 1;

        // Axis 0 cycles +x, -x, +y, -y. Axis 1 alternates only in x, and any other value
        // alternates only in y.
        if (_shake_axis_xy_x_y == 0)
        {
            int _shake_dir_mod = _shake_dir % 4;
            if (_shake_dir_mod == 0) { _camera_action_offset += new Vector3(_shake_intensity, 0f, 0f); }
            else if (_shake_dir_mod == 1) { _camera_action_offset += new Vector3(-_shake_intensity, 0f, 0f); }
            else if (_shake_dir_mod == 2) { _camera_action_offset += new Vector3(0f, _shake_intensity, 0f); }
            else if (_shake_dir_mod == 3) { _camera_action_offset += new Vector3(0f, -_shake_intensity, 0f); }
        }
        else if (_shake_axis_xy_x_y == 1)
        {
            int _shake_dir_mod = _shake_dir % 2;
            if (_shake_dir_mod == 0) { _camera_action_offset += new Vector3(_shake_intensity, 0f, 0f); }
            else if (_shake_dir_mod == 1) { _camera_action_offset += new Vector3(-_shake_intensity, 0f, 0f); }
        }
        else 
        {
            int _shake_dir_mod = _shake_dir % 2;
            if (_shake_dir_mod == 0) { _camera_action_offset += new Vector3(0f, _shake_intensity, 0f); }
            else if (_shake_dir_mod == 1) { _camera_action_offset += new Vector3(0f, -_shake_intensity, 0f); }
        }
    }

    bool _kick_on;
    float _kick_decay_rate;
    Vector2 _kick_dir;

    public void ActionKick(Vector2 direction, float decay_rate = 0.75f)
    {
        _kick_on = true;
        _kick_decay_rate = decay_rate;

        _kick_dir = direction;
    }

    void _ActionKick()
    {
        // Decays before it is applied. A kick of (0.4, 0) at 0.75 gives 0.3, then 0.225, and so
        // on. On the 13th step it reaches about 0.0095, below 0.01, which turns the kick off but
        // still adds that last small offset.
        _kick_dir *= _kick_decay_rate;

        if (Mathf.Abs(_kick_dir.x) + Mathf.Abs(_kick_dir.y) < 0.01f) { _kick_on = false; }

        _camera_action_offset += new Vector3(_kick_dir.x, _kick_dir.y, 0f);
    }

    bool _rotate_on;

    float _rotate_actual_time;
    float _rotate_actual_time_end;


    float _rotate_amt;
    bool _rotate_clockwise;
    float _rotate_iterations;

    public void ActionRotate(float duration = 1f, float rotate_amt = 20f, float num_iterations = 2f, bool rotate_clockwise = false)
    {
        _rotate_on = true;

        _rotate_actual_time = 0f;
        _rotate_actual_time_end = duration;

        _rotate_clockwise = rotate_clockwise;
        _rotate_amt = rotate_amt;
        _rotate_iterations = num_iterations;
    }

    void _ActionRotate()
    {
        _rotate_actual_time += Time.deltaTime;

        if (_rotate_actual_time >= _rotate_actual_time_end) { _rotate_on = false; _transform.eulerAngles = Vector3.zero; return; }

        // The iteration count is the number of half sine waves over the duration. The amplitude
        // shrinks linearly to zero. With a duration of 1, an amount of 20 and 2 iterations, at
        // 0.25 seconds sin(0.5π) is 1, times 0.75 remaining, giving 15 degrees.
        float time_in_percentage = (_rotate_actual_time / _rotate_actual_time_end) * _rotate_iterations;
        
        //sine stuff
        float rotational_value = Mathf.Sin(time_in_percentage * Mathf.PI) * _rotate_amt;
        //modify it for overall progress of time

        rotational_value *= (_rotate_actual_time_end - _rotate_actual_time)/_rotate_actual_time_end;
        if (_rotate_clockwise) rotational_value = -rotational_value;
        
        _transform.eulerAngles = new Vector3(0f, 0f, rotational_value);


    }

    /// <summary>
    /// Swaps MoveFn to approach the target with damper 0.1. It stays there for focus_time seconds
    /// and then glides back to the goal. It only takes effect outside a resolving glide.
    /// </summary>
    public void ActionStealFocus(Transform temp_target, float focus_time = 2f)
    {
        _temp_target = temp_target;
        _time_to_focus = focus_time;
        _safety_timeout = 3f;
        MoveFn = _MOVE_TempFocusNewTarget;
    }

    Vector3 _pan_start_point;
    public void ActionPanCameraToGale(Vector3 start_points, float duration = 1f, LeanTweenType tween_type = LeanTweenType.easeOutQuad)
    {
        // Pauses Update for the whole pan. Reaching progress 1 clears the pause early.
        _temporarily_suspend_updates_timer = duration;
        _pan_start_point = start_points;
        current_target = PT2.gale_script.GetTransform();
        LeanTween.value(gameObject, _TweenPanCameraToGale, 0f, 1f, duration).setEase(tween_type);
    }
    
    void _TweenPanCameraToGale(float time_in_tween)
    {
        // Lerps toward the live target position, so the pan tracks a moving player. Each point is
        // clamped to the inner box.
        Vector3 interp_pos = Vector3.Lerp(_pan_start_point, current_target.position, time_in_tween);
        interp_pos.x = Mathf.Clamp(interp_pos.x, _inner_min_x, _inner_max_x);
        interp_pos.y = Mathf.Clamp(interp_pos.y, _inner_min_y, _inner_max_y);
        _transform.position = interp_pos;
        
        if (time_in_tween == 1f) { _temporarily_suspend_updates_timer = 0f; }
    }

    public void ActionPanCameraAway(Vector3 camera_pan_direction, float duration = 1f, LeanTweenType tween_type = LeanTweenType.easeInQuad)
    {
        _temporarily_suspend_updates_timer = duration;
        // Moves the object itself. Update is paused for the duration, so nothing pulls it back
        // until the timer ends.
        LeanTween.move(gameObject, _transform.position + camera_pan_direction, duration).setEase(tween_type);
    }

    #endregion Actions

    public void ClearActions()
    {
        // A rotation in progress is left running.
        _kick_on = false;
        _shake_on = false;
    }

    void _ElasticMoveTransform(Transform mover_transform, Vector3 goal_pos, float damper = 0.1f)
    {
        Vector3 curr_pos = mover_transform.position;
        Vector2 move_towards = new Vector2((goal_pos.x - curr_pos.x),(goal_pos.y - curr_pos.y));

        //testing framerate independence
        move_towards *= (Time.deltaTime*60f);

        mover_transform.position = new Vector3(curr_pos.x + (damper*move_towards.x), curr_pos.y + (damper*move_towards.y), 0f);
    }


}
