/*
 * Drives a fishing lure through a state machine in which GoToState sets the layer, physics and
 * visuals for each LURE_STATE and stores a per-step handler in StateFn, which FixedUpdate calls. A
 * cast enters IN_AIR: physics turns on, the camera follows the lure and the current camera config
 * is saved. Touching water switches to the in-water handler, and holding the tool pulls the lure
 * toward the rod tip. Reaching within 1 unit of the tip, or Gale stopping fishing, leads to
 * FADE_TO_INACTIVE, which restores the camera once and fades the lure out before INACTIVE disables
 * it. In the air and in water the lure scans overlapped triggers for camera-change GIS commands.
 */
using UnityEngine;

public class FishLureLogic : MonoBehaviour
{
    public enum LURE_STATE
    {
        INACTIVE,
        FADE_TO_INACTIVE,
        IN_AIR,
        JUST_HIT_WATER,
        REELING_FISH,
        FISH_CAUGHT
    }

    public Transform _transform;
    public CircleCollider2D _cc;
    public Rigidbody2D _rb;
    /// <summary>
    /// Besides being run each physics step, the handler is compared by identity to tell the current
    /// phase (GoToState, LureIsFree, SpinLure, OnCollisionEnter2D).
    /// </summary>
    System.Action StateFn;
    SpriteRenderer _sprite;
    
    public Transform _string_transform;
    SpriteRenderer _string_sprite;

    LURE_STATE _curr_state;

    /// <summary>
    /// Bounces that still make a landing sound; set to 3 on each cast.
    /// </summary>
    int _num_collisions_left;

    float _player_reel_force;
    float _reeling_volume;

    /// <summary>
    /// Camera config saved at cast time. _dirty_bit stays true until FADE_TO_INACTIVE restores that
    /// config, so the restore happens at most once per cast.
    /// </summary>
    int gales_camera_config;
    /// <summary>
    /// Last trigger GIS string acted on, so a trigger is not re-run while the lure stays over it;
    /// cleared on each cast.
    /// </summary>
    string _prev_GIS_cmd;
    bool _dirty_bit;

    /// <summary>
    /// Time.time of the last spin, used for SpinLure's one-second cooldown.
    /// </summary>
    float _last_time_lure_spun;

    #region - INTERNAL

    /// <summary>
    /// _string_transform is not looked up here, so it must already be assigned when Awake runs.
    /// </summary>
    void Awake()
    {
        _transform = transform;

        _cc = GetComponent<CircleCollider2D>();
        _rb = GetComponent<Rigidbody2D>();
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _string_sprite = _string_transform.GetComponent<SpriteRenderer>() as SpriteRenderer;
    }

    #endregion

    public void SetLure(bool upgraded_lure)
    {
        // Hud sprite 56 for the upgraded lure, 55 otherwise.
        _sprite.sprite = PT2.sprite_lib.hud_sprites[upgraded_lure ? 56 : 55];
    }

    #region - STATE

    public void GoToState(LURE_STATE new_state)
    {
        _curr_state = new_state;
        // The string sprite shows only while reeling a fish.
        _string_sprite.enabled = new_state == LURE_STATE.REELING_FISH;

        switch (new_state)
        {
            // Disabling the component stops FixedUpdate; StateFn keeps its last handler.
            case LURE_STATE.INACTIVE:
                gameObject.layer = GL.num_layer_IGNORE;
                enabled = false;

                _rb.isKinematic = true;
                _cc.enabled = false;
                _sprite.color = Color.clear;
                break;

            case LURE_STATE.FADE_TO_INACTIVE:

                if (_dirty_bit)
                {
                    // Switches back only if the camera config changed since the cast.
                    if (PT2.camera_control._curr_camera_config != gales_camera_config)
                    {
                        PT2.camera_control.SwitchCameraConfig(gales_camera_config, 1);
                    }
                    _dirty_bit = false;
                }

                gameObject.layer = GL.num_layer_IGNORE;

                // StateFn still holds the previous handler here, since it is replaced only after
                // this check; an interrupted reel therefore plays the snap sound and draws a red
                // fading line.
                if (StateFn == _STATE_ReelingFish)
                {
                    // Reeled too fast, did we?
                    PT2.sound_g.PlayGlobalCommonSfx(217, 1f, 1f);
                    _StringFX(0);
                }

                StateFn = _STATE_FadeToInactive;
                break;

            // Heavy gravity, three sounding bounces and a small spin. The loop sound starts at
            // volume 0 and rises as the player reels.
            case LURE_STATE.IN_AIR:
                gameObject.layer = GL.num_layer_FISHLURE;
                enabled = true;

                _rb.isKinematic = false;
                _cc.enabled = true;
                _sprite.enabled = true;
                _sprite.color = Color.white;

                _prev_GIS_cmd = null;

                _player_reel_force = 0f;
                _reeling_volume = 0f;

                _rb.drag = 0.05f;
                _rb.angularDrag = 1f;
                _rb.gravityScale = 2f;
                _num_collisions_left = 3;

                _rb.AddTorque(0.25f);

                PT2.sound_g.PlayGaleLoopingSfx(218, 0f);
                gales_camera_config = PT2.camera_control._curr_camera_config;
                _dirty_bit = true;

                PT2.camera_control.ChangeCameraBehavior(CameraLogic.CAMERA_BEHAVIOR.FOLLOW_NPC, _transform);

                StateFn = _STATE_InAir;
                break;

            case LURE_STATE.JUST_HIT_WATER:
                GL.E_ScareFish(_transform.position, 4f, 0.5f);

                // Damps the entry speed to a quarter and lowers gravity so the lure sinks slowly
                // after the splash.
                _rb.velocity *= 0.25f;
                _rb.angularVelocity *= 0.25f;
                _rb.drag = 1f;
                _rb.angularDrag = 1f;
                _rb.gravityScale = 0.25f;

                GL.E_GenerateWaterSplash(_transform.position, 0, true, 141);

                StateFn = _STATE_InWater;
                break;

            case LURE_STATE.REELING_FISH:
                _sprite.enabled = false;
                // Kinematic and on the ignore layer, so the hidden lure stays where the fish bit.
                _rb.isKinematic = true;
                gameObject.layer = GL.num_layer_IGNORE;

                PT2.juicer.J_BCFlashAdvanced(_string_sprite, false, Color.clear, Color.white, 0.5f, 2);

                PT2.gale_script.SendGaleCommand(GALE_CMD.REELING_FISH, 0f);

                PT2.sound_g.PlayGaleLoopingSfx(218, 1f);
                PT2.sound_g.PlayCommonSfx(219, _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
                
                _StringFX(1);

                StateFn = _STATE_ReelingFish;
                break;

            case LURE_STATE.FISH_CAUGHT:
                StateFn = _STATE_FishCaught;
                break;
        }
    }

    void SearchForGisCameraCmdsToExecute()
    {
        // Only colliders tagged "trigger" on the NPC mask at the lure's exact position count.
        Collider2D col = Physics2D.OverlapPoint(_transform.position, GL.mask_NPC);
        if (col && col.tag == "trigger")
        {
            TriggerLogic t = col.GetComponent<TriggerLogic>();
            
            if (t._GIS == _prev_GIS_cmd)
            {
                return;
            }

            _prev_GIS_cmd = t._GIS;

            // A trigger whose GIS mentions "SPAWN_rollo" is fired whole. Any other trigger only
            // has its '|'-separated segments that start with "cam_config_change" processed.
            if (_prev_GIS_cmd.Contains("SPAWN_rollo"))
            {
                t._Trigger();
                return;
            }

            string[] gis_cmds = t._GIS.Split('|');
            for (int i = 0; i < gis_cmds.Length; i++)
            {
                if (gis_cmds[i].StartsWith("cam_config_change"))
                {
                    PT2.GIS_ProcessInstructions(gis_cmds[i], _transform.position);
                }
            }
        }
    }

    /// <summary>
    /// Called each step in air and water; it fades the lure out as soon as Gale no longer reports
    /// fishing.
    /// </summary>
    void ScanGaleForInterruptions()
    {
        if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_FISHING))
        {
            return;
        }

        // Gale must have stopped fishing 
        GoToState(LURE_STATE.FADE_TO_INACTIVE);
    }

    #region - STATES

    /// <summary>
    /// Alpha drops 0.04 per physics step, so a fully opaque lure takes about 25 steps. Clamping to
    /// 0 lets the next step reach INACTIVE.
    /// </summary>
    void _STATE_FadeToInactive()
    {
        if (_sprite.color.a > 0f)
        {
            float n = _sprite.color.a - 0.04f;
            
            if (n < 0f)
            {
                n = 0f;
            }
            _sprite.color = new Color(1f, 1f, 1f, n);
        }
        else
        {
            GoToState(LURE_STATE.INACTIVE);
        }
    }

    void _STATE_InAir()
    {
        // The water check comes before the interruption scan, so a landing takes effect in the
        // same step.
        SearchForGisCameraCmdsToExecute();

        // Did it hit the water?
        if (Physics2D.OverlapPoint(_transform.position, GL.mask_WATER))
        {
            GoToState(LURE_STATE.JUST_HIT_WATER);
            return;
        }

        ScanGaleForInterruptions();

        // Making the move, treating air as the wee viscous fluid it is... have you never heard of air resistance?
        if (PT2.director.control.TOOL_HELD)
        {
            Vector3 rod_origin = _GetRodPointOrigin();

            // The pull ramps by 0.4 per step up to 3, reaching full force after 8 steps. It is
            // applied along GL.M_Vector2MakeSum1 of the offset toward the rod tip.
            _player_reel_force = Mathf.MoveTowards(_player_reel_force, 3f, 0.4f);
            _rb.AddForce(_player_reel_force * GL.M_Vector2MakeSum1((Vector2)(rod_origin - _transform.position)));

            // Drifting back down
            _rb.gravityScale = Mathf.MoveTowards(_rb.gravityScale, 0.66f, 0.02f);
            _rb.drag = Mathf.MoveTowards(_rb.drag, 0.05f, 0.02f);
            _reeling_volume = Mathf.MoveTowards(_reeling_volume, 1f, 0.02f);

            // Within 1 unit of the rod tip the cast ends: the lure is damped and faded, and Gale
            // puts the rod away.
            if (Vector2.Distance(_transform.position, rod_origin) < 1f)
            {
                _rb.velocity *= 0.25f;
                _rb.gravityScale *= 0.25f;
                GoToState(LURE_STATE.FADE_TO_INACTIVE);
                PT2.gale_script.SendGaleCommand(GALE_CMD.PUT_AWAY_FISH_ROD, 0f);
                return;
            }
        }
        else
        {
            // Releasing the tool eases the loop volume and pull to zero, and returns gravity
            // toward 2 at 0.07 per step.
            _reeling_volume = Mathf.MoveTowards(_reeling_volume, 0f, 0.04f);
            _player_reel_force = Mathf.MoveTowards(_player_reel_force, 0f, 0.4f);
            _rb.drag = Mathf.MoveTowards(_rb.drag, 0.05f, 0.01f);
            _rb.gravityScale = Mathf.MoveTowards(_rb.gravityScale, 2f, 0.07f);
        }

        PT2.sound_g.AdjustGaleLoopSfx(_reeling_volume);
    }

    /// <summary>
    /// Gravity eases down to 0.1. The in-water pull tops out at 1 and ramps by only 0.02 per step
    /// (50 steps), much weaker than in the air.
    /// </summary>
    void _STATE_InWater()
    {
        _rb.gravityScale = Mathf.MoveTowards(_rb.gravityScale, 0.1f, 0.01f);
        SearchForGisCameraCmdsToExecute();
        ScanGaleForInterruptions();

        if (PT2.director.control.TOOL_HELD)
        {
            Vector3 rod_origin = _GetRodPointOrigin();

            _player_reel_force = Mathf.MoveTowards(_player_reel_force, 1f, 0.02f);
            _reeling_volume = Mathf.MoveTowards(_reeling_volume, 1f, 0.02f);
            _rb.AddForce(_player_reel_force * GL.M_Vector2MakeSum1((Vector2)(rod_origin - _transform.position)));

            if (Vector2.Distance(_transform.position, rod_origin) < 1f)
            {
                _rb.velocity *= 0.25f;
                _rb.gravityScale *= 0.25f;
                GoToState(LURE_STATE.FADE_TO_INACTIVE);
                PT2.gale_script.SendGaleCommand(GALE_CMD.PUT_AWAY_FISH_ROD, 0f);
                return;
            }
        }
        else
        {
            _reeling_volume = Mathf.MoveTowards(_reeling_volume, 0f, 0.04f);
            _player_reel_force = Mathf.MoveTowards(_player_reel_force, 0f, 0.4f);
        }

        PT2.sound_g.AdjustGaleLoopSfx(_reeling_volume);

        // Leaving the water swaps the handler directly, without GoToState, so the cast setup
        // (bounce count, camera save, torque) is not redone.
        if (!Physics2D.OverlapPoint(_transform.position, GL.mask_WATER))
        {
            StateFn = _STATE_InAir;
            return;
        }
    }

    void _STATE_ReelingFish()
    {
        _StringFX(2);
    }

    void _STATE_FishCaught()
    {

    }

    #endregion

    #endregion

    /// <summary>
    /// The rod tip is 1.625 units ahead of Gale, by the sign of localScale.x, and 0.625 units up;
    /// Gale at (10,5) facing left gives (8.375, 5.625, 0).
    /// </summary>
    public Vector3 _GetRodPointOrigin()
    {
        Transform gale_tform = PT2.gale_script.GetTransform();

        return new Vector3( gale_tform.position.x + (gale_tform.localScale.x > 0f ? 1.625f : -1.625f),
                            gale_tform.position.y + 0.625f, 0f
                    );
    }

    /// <summary>
    /// Clears the lure's rotation first. Type 0 draws a red fading line plus a splash where the
    /// rod-to-lure line meets water, type 1 draws only the splash, and any other value stretches
    /// the string sprite.
    /// </summary>
    void _StringFX(int FX_type)
    {
        _transform.eulerAngles = Vector3.zero;
        Vector3 rod_origin = _GetRodPointOrigin();

        if (FX_type == 0)
        {
            PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.FADING_LINE, _transform.position, rod_origin, GL.red_color);
            RaycastHit2D hit = Physics2D.Linecast(rod_origin, _transform.position, GL.mask_WATER);
            if (hit)
            {
                GL.E_GenerateWaterSplash(hit.centroid, 0, true, 141);
            }
        }
        else if (FX_type == 1)
        {
            RaycastHit2D hit = Physics2D.Linecast(rod_origin, _transform.position, GL.mask_WATER);
            
            if (hit)
            {
                GL.E_GenerateWaterSplash(hit.centroid, 0, true, 141);
            }
        }
        else
        {
            float angle = GL.M_Vector2ToAngle( new Vector2(rod_origin.x - _transform.position.x, rod_origin.y - _transform.position.y) );
            float dist = Vector2.Distance(_transform.position, rod_origin);

            // The string is scaled along local y to the lure-to-rod distance, hence the 90-degree
            // offset from the computed angle.
            _string_transform.localScale = new Vector3(1f, dist, 1f);
            _string_transform.localEulerAngles = new Vector3(0f, 0f, angle - 90f);            
        }
    }
    
    public bool LureIsFree()
    {
        // True only while the in-water handler is active.
        return StateFn == _STATE_InWater;
    }

    /// <summary>
    /// Within one second of the last spin it returns false and does nothing. Otherwise it spins the
    /// sprite in the direction of the angular velocity and scares nearby fish; in water it also
    /// doubles the speed and shows burst graphic 30 or 31.
    /// </summary>
    public bool SpinLure()
    {
        if (Time.time - _last_time_lure_spun < 1f)
        {
            return false;
        }

        PT2.sound_g.PlayCommonSfx(155, _transform.position, 1f, 0f, 1.3f, 0f);
        _last_time_lure_spun = Time.time;

        PT2.juicer.J_RotateTween(_sprite.transform, _rb.angularVelocity > 0f ? 360f : -360f, _sprite.transform.localEulerAngles, 0.5f, LeanTweenType.easeOutCirc);
        PT2.juicer.J_ColorLerp(_sprite, false, Color.white, GL.C_HexToColor("b7b6b6"), 0.5f, 0f, LeanTweenType.linear, null, false, 1f);
        

        GL.E_ScareFish(_transform.position, 3f, 1f);

        if (StateFn == _STATE_InWater)
        {
            _rb.velocity *= 2f;

            PT2.p_g.NEWTYPE_GraphicBurst(false, Random.value > 0.5f ? 30 : 31, GL.M_GetLocationWithDevi(_transform.position, new Vector2(0.25f, 0.25f)), Color.white, 1f, 0f, 0.2f, 0.3f).SetMotion_CustomTweens(new Vector3(0f, 0.25f, 0f), 0.5f, 0.3f, 0f, Vector3.one, Vector3.one, 0f, new Vector3(0f, 0.25f, 0f), 0);
        }
        
       return true;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Sounds only on bounces in the air, and only while bounces remain.
        if (StateFn != _STATE_InAir || _num_collisions_left <= 0)
        {
            return;
        }

        float volume = 1f;
        float pitch = 1.2f;

        // Quieter and higher each bounce: volume 1, 0.66, 0.25 at pitch 1.2, 1.25, 1.3.
        if (_num_collisions_left == 2)
        {
            volume = 0.66f;
            pitch = 1.25f;
        }
        else if (_num_collisions_left == 1)
        {
            volume = 0.25f;
            pitch = 1.3f;
        }

        int sfx = GL.E_PlayFootstepSfx(_transform.position, volume, pitch);
        
        // When the footstep helper returns -1, sound 220 plays instead.
        if (sfx == -1)
        {
            PT2.sound_g.PlayCommonSfx(220, _transform.position, volume, 0f, GL.M_RandomPitch(1f, 0.1f));
        }

        _num_collisions_left--;
    }

    void FixedUpdate()
    {
        // StateFn stays null until GoToState first assigns a handler.
        if (StateFn != null)
        {
            StateFn();
        }
    }
}
