/*
 * Runs a scripted boss ship as a state machine. A command string reaches InformStringEvent, which
 * calls _GoToState; that method zeroes the shared timers, starts the tweens, sounds and hitboxes
 * for the chosen STATE, and stores a per-step function in StateFn. FixedUpdate then advances
 * _wait_time, calls StateFn and moves the ship by _velocity. New commands are refused while
 * StateFn is non-null, except "disarm", so each sequence runs until it clears StateFn. The first
 * "auto_mole" or "auto_beam" switches to a second mode with body health, a health bar and
 * side-to-side sweeps, in which body damage can destroy the ship.
 */
using UnityEngine;
using System;

public class P1KoboldShipLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
    /// <summary>
    /// Sequences chain through their state functions, for example LASER_BEAM_1 to 2 to 3 to 4 to X.
    /// States ending in _X are the last leg of a sequence: most hand back to RECEIVING_COMMANDS or
    /// AUTO_WAIT_X, while AUTO_DESTROYED_X clears StateFn itself.
    /// </summary>
    enum STATE
    {
        RECEIVING_COMMANDS,
        
        LASER_BEAM_1,
        LASER_BEAM_2,
        LASER_BEAM_3,
        LASER_BEAM_4,
        LASER_BEAM_X,
        /// <summary>
        /// Entered from LASER_BEAM_4 when gun_hp drops to zero; it rejoins the normal exit through
        /// LASER_BEAM_X.
        /// </summary>
        LASER_BEAM_INTERRUPT,

        DEPLOY_MOTHS_X,

        CRASH_CIELING_1,
        CRASH_CIELING_X,
        
        AUTO_INTRO_X,
        AUTO_WAIT_X,
        AUTO_DEPLOY_MOLES_X,
        AUTO_BEAM_SERIES_X,
        AUTO_DESTROYED_X,
        AUTO_DISARMED
    }

    //State function that will be executed every fixedupdate loop
    System.Action StateFn;


    //All of the stuff that creates the visuals of this enemy
    Transform _ship_transform;
    SpriteRenderer _ship_sprite;
    Animator _ship_anim;
    /// <summary>
    /// Awake reads the child SpriteRenderer and Hitbox from this transform, so it must be assigned
    /// before Awake runs.
    /// </summary>
    public Transform _gun_transform;
    SpriteRenderer _gun_sprite;
    Animator _gun_anim;
    /// <summary>
    /// Its localScale.x is stretched to the raycast hit distance while a beam fires, and set back
    /// to 0.5 whenever the beam is off.
    /// </summary>
    public Transform _laser_beam_transform;

    //For damaging the player
    public Hurtbox _body_hurtbox; //hurtbox for taking damage. Dependent
    /// <summary>
    /// Enabled in LASER_BEAM_1 and disabled on RECEIVING_COMMANDS or LASER_BEAM_INTERRUPT, so the
    /// gun can only be hurt during a laser attack.
    /// </summary>
    public Hurtbox _gun_hurtbox; //hurtbox for taking damage. Dependent
    /// <summary>
    /// Found under the gun in Awake. Its attack stats are replaced with the second-mode entry when
    /// autopilot starts.
    /// </summary>
    Hitbox _hitbox_laser;

    //sound
    LoopingAudioLogic _my_looping_audio;
    /// <summary>
    /// Holds the handle returned for the laser sound so that LASER_BEAM_INTERRUPT can stop it
    /// early. A value of -1 means no sound is being tracked.
    /// </summary>
    int _laser_audio_index;

    //movement
    static readonly Vector3 [] CURVE_ENTRANCE = new Vector3[] { PT2.GIS_ParseVec("tmx(59/49)"), PT2.GIS_ParseVec("tmx(60/57)"), PT2.GIS_ParseVec("tmx(59/54)"), PT2.GIS_ParseVec("tmx(63.5/57)") };
    static readonly Vector3[] CURVE_EXIT = new Vector3[] { PT2.GIS_ParseVec("tmx(63.5/57)"), PT2.GIS_ParseVec("tmx(68/54)"), PT2.GIS_ParseVec("tmx(67/57)"), PT2.GIS_ParseVec("tmx(68/49)") };

    /// <summary>
    /// Used by DEPLOY_MOTHS_X for 4 s with easing. It runs from the 68 side to the 59 side, which
    /// is why that state flips the ship's x scale.
    /// </summary>
    static readonly Vector3[] CURVE_FLYBY_WIDE = new Vector3[] { PT2.GIS_ParseVec("tmx(68/49)"), PT2.GIS_ParseVec("tmx(57/62)"), PT2.GIS_ParseVec("tmx(70/62)"), PT2.GIS_ParseVec("tmx(59/49)") };
    /// <summary>
    /// Used by CRASH_CIELING_X for 3.5 s with linear easing. It runs from 61 to 66, so the ship
    /// keeps its normal facing.
    /// </summary>
    static readonly Vector3[] CURVE_FLYBY_NARROW = new Vector3[] { PT2.GIS_ParseVec("tmx(61/49)"), PT2.GIS_ParseVec("tmx(68/62)"), PT2.GIS_ParseVec("tmx(59/62)"), PT2.GIS_ParseVec("tmx(66/49)") };

    /// <summary>
    /// Added to the position every FixedUpdate through Translate. The scripted curve states leave
    /// it untouched; the autopilot states use it for their sweeps and for the fall when destroyed.
    /// </summary>
    Vector3 _velocity;


    //2nd version: Auto Pilot Mode
    EnemyHealthHudLogic _my_health_bar;
    /// <summary>
    /// Start x for autopilot sweeps: a rightward sweep begins at _FIELD_LEFT, and a leftward one
    /// begins at _FIELD_RIGHT.
    /// </summary>
    const float _FIELD_LEFT = 28;
    const float _FIELD_RIGHT = 65;

    //Helper variables
    float _wait_time;
    /// <summary>
    /// Counts state-function calls since the last _GoToState and is used to fire scripted cues on
    /// exact steps. _FlipLaserBeam also adds 20 to it.
    /// </summary>
    int _misc_counter;

    /// <summary>
    /// Reset to 20 for each sequence by ResetAttributesAndOrientation. Only damage taken during
    /// LASER_BEAM_4 can turn a zero or negative value into an interrupt.
    /// </summary>
    int gun_hp;
    int body_hp;
    int max_body_hp;
    /// <summary>
    /// True once autopilot mode is active. It sends damage to the body instead of the gun and makes
    /// auto commands run sweeps rather than re-activating the mode.
    /// </summary>
    bool _2ND_VERSION;
    /// <summary>
    /// Flipped after every autopilot sweep, so consecutive sweeps enter from opposite sides.
    /// </summary>
    bool _auto_go_right;
    /// <summary>
    /// Changed only through _FlipLaserBeam. Callers set it to true before flipping to force the
    /// beam off whatever its current state.
    /// </summary>
    bool _auto_beam_on;


    //UNITY METHODS
    void Awake()
    {
        this.tag = GL.tag_enemy_wall; //For compatibility with ProjectileLogic

        _ship_transform = this.transform;
        // GetComponentInChildren can also match this object itself. The Animator must sit on the
        // same object as the sprite it finds.
        _ship_sprite = this.GetComponentInChildren<SpriteRenderer>();
        _ship_anim = _ship_sprite.GetComponent<Animator>();
        _gun_sprite = _gun_transform.GetComponentInChildren<SpriteRenderer>();
        _gun_anim = _gun_sprite.GetComponent<Animator>();

        //constant attributes that don't need to be reset
        _hitbox_laser = _gun_transform.GetComponentInChildren<Hitbox>();
        _hitbox_laser.attack_stats = DB.AT_map["p1_kobold_ship_laser"];
    }

    /// <summary>
    /// Obtains the looping audio object that later states fade up and down, so it must run before
    /// any command arrives. It also puts the ship back into first-mode defaults.
    /// </summary>
    public void Initialize()
    {
        //My Looping Sound
        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow(_ship_transform);
        _my_looping_audio.SetUp(false, 0, "p1_kobold_ship_idle", true, 0.3f, 0.75f, 1, 50, true);

        //initial visual settings
        _ship_anim.SetInteger(GL.anim, 0); //Idle animation
        _gun_anim.SetInteger(GL.anim, 1); //Idle animation
        _gun_hurtbox.Activate(false, 0, 0); //The Gun Part (laser) is not vulnerable
        _laser_beam_transform.GetComponent<Animator>().SetInteger(GL.anim, 3); //Idle animation

        _2ND_VERSION = false;
        _auto_go_right = true;
        _my_health_bar = null;

        _ship_sprite.sortingLayerID = GL.sort_layer_game_objects;
        _gun_sprite.sortingLayerID = GL.sort_layer_game_objects;
    }

    /// <summary>
    /// Cancels every tween on the ship, the gun and the ship sprite so that leftover wobble,
    /// rotation or path movement from the previous sequence cannot fight the new tweens. It then
    /// zeroes rotations and the gun offset, forgets the laser sound handle, restores gun_hp and
    /// turns the beam fully off.
    /// </summary>
    void ResetAttributesAndOrientation()
    {
        //Reset Attributes
        LeanTween.cancel(this.gameObject);
        LeanTween.cancel(_gun_transform.gameObject);
        LeanTween.cancel(_ship_sprite.transform.gameObject);
        _ship_sprite.transform.localEulerAngles = Vector3.zero;
        _ship_transform.localEulerAngles = Vector3.zero;
        _gun_transform.localEulerAngles = Vector3.zero;
        _gun_transform.localPosition = Vector3.zero;
        _laser_audio_index = -1;

        gun_hp = 20;
        _hitbox_laser.Deactivate(0);
        _laser_beam_transform.localScale = new Vector3(0.5f, 1, 1);
    }

    /// <summary>
    /// This is the only place that switches StateFn besides _STATE_AutoDestroyedX. All one-time
    /// setup for a state lives here, while the per-step logic lives in the _STATE_ functions.
    /// </summary>
    void _GoToState(STATE new_state)
    {
        //Reset default timers
        _wait_time = 0;
        _misc_counter = 0;

        // Destroyed and disarmed keep the current facing so a mid-sweep ship does not snap around.
        // Cases below may set a flipped scale after this line.
        if (new_state != STATE.AUTO_DESTROYED_X && new_state != STATE.AUTO_DISARMED)
            _ship_transform.localScale = Vector3.one;

        switch (new_state)
        {
            // A null StateFn is what lets InformStringEvent accept the next command.
            case STATE.RECEIVING_COMMANDS:
                _gun_hurtbox.Activate(false, 0, 0);
                StateFn = null;
                break;

            // Starts no tweens itself; _STATE_CrashCieling1 drives the warnings, explosions and
            // rocks by step count.
            case STATE.CRASH_CIELING_1:
                StateFn = _STATE_CrashCieling1;
                break;

            case STATE.CRASH_CIELING_X:
                ResetAttributesAndOrientation();
                // The 3.5 s path matches _STATE_CrashCielingX, which leaves once _wait_time passes
                // 3.5.
                LeanTween.move(this.gameObject, CURVE_FLYBY_NARROW, 3.5f).setEase(LeanTweenType.linear);
                PT2.juicer.J_RotateSineWobbleAdvanced(_ship_sprite.transform, Vector3.zero, 4, 4, 1, true, false, LeanTweenType.linear);
                PT2.sound_g.PlayUncommonSfx("p1_kobold_ship_enter", _ship_transform.position, 1, 0, 1.2f);
                _my_looping_audio.AdjustVolumeGradually(1, 0.05f);

                StateFn = _STATE_CrashCielingX;
                break;

            case STATE.DEPLOY_MOTHS_X:
                // Set before the reset because ResetAttributesAndOrientation does not touch scale.
                // The flip matches the right-to-left wide curve.
                _ship_transform.localScale = GL.flipped_x;
                ResetAttributesAndOrientation();
                // The 4 s tween matches _STATE_DeployMinesX, which exits after 4 s.
                LeanTween.move(this.gameObject, CURVE_FLYBY_WIDE, 4).setEase(LeanTweenType.easeInOutSine);
                PT2.juicer.J_RotateSineWobbleAdvanced(_ship_sprite.transform, Vector3.zero, 4, 1.5f, 1, true, false, LeanTweenType.linear);
                PT2.sound_g.PlayUncommonSfx("p1_kobold_ship_enter", _ship_transform.position, 1, 0, 1.2f);
                _my_looping_audio.AdjustVolumeGradually(1, 0.05f);

                StateFn = _STATE_DeployMinesX;
                break;

            case STATE.AUTO_WAIT_X:
                // Parks the ship at the world origin with no velocity and the loop faded out. A
                // null StateFn lets the next auto command through.
                _ship_transform.position = Vector3.zero;
                _my_looping_audio.AdjustVolumeGradually(0, 0.01f);
                _velocity = Vector3.zero;
                StateFn = null;
                break;

            // Both states share the same entry: a sweep at y 111 at 14 units/s from the side named
            // by _auto_go_right. Over the 4 s these states last, a sweep starting left moves 56
            // units, from x 28 to about 84.
            case STATE.AUTO_INTRO_X:
            case STATE.AUTO_DEPLOY_MOLES_X:
                ResetAttributesAndOrientation();
                PT2.sound_g.PlayUncommonSfx("p1_kobold_ship_enter", _ship_transform.position, 1, 0, 1.2f);
                _my_looping_audio.AdjustVolumeGradually(1, 0.05f);

                if (_auto_go_right)
                {
                    _ship_transform.localScale = Vector3.one;
                    _ship_transform.position = new Vector3(_FIELD_LEFT, 111);
                    _velocity = new Vector3(14, 0, 0);
                }
                else
                {
                    _ship_transform.localScale = GL.flipped_x;
                    _ship_transform.position = new Vector3(_FIELD_RIGHT, 111);
                    _velocity = new Vector3(-14, 0, 0);
                }
                _auto_go_right = !_auto_go_right;

                // The same setup leads to the intro, which only beeps, or to mole deployment,
                // which drops rolling mines.
                if (new_state == STATE.AUTO_INTRO_X)
                    StateFn = _STATE_AutoIntroX;
                else
                    StateFn = _STATE_AutoMinesX;

                break;

            // The gun becomes hurtable, and the reset that follows restores gun_hp to 20 for this
            // attack.
            case STATE.LASER_BEAM_1:
                _gun_hurtbox.Activate(true, 0, 0);
                ResetAttributesAndOrientation();
                LeanTween.move(this.gameObject, CURVE_ENTRANCE, 1).setEase(LeanTweenType.easeOutQuad);
                PT2.juicer.J_RotateSineWobbleAdvanced(_ship_sprite.transform, Vector3.zero, 7, 1.5f, 3, true, false, LeanTweenType.linear);
                PT2.sound_g.PlayUncommonSfx("p1_kobold_ship_enter", _ship_transform.position, 1, 0, 1.2f);
                _my_looping_audio.AdjustVolumeGradually(1, 0.05f);

                StateFn = _STATE_LaserBeam1;
                break;

            case STATE.LASER_BEAM_2:
                //Gun aims at Katash player
                if (PT2.director.name_transform_map["katash"].position.x > _ship_transform.position.x)
                    _gun_transform.localEulerAngles = new Vector3(0, 0, 185);
                else
                    _gun_transform.localEulerAngles = new Vector3(0, 0, 355);

                PT2.sound_g.PlayUncommonSfx("p1_kobold_ship_deploy", _ship_transform.position, 1, 0, 1.2f);
                // The gun drops 1 unit in 0.5 s, which matches the 0.5 s wait in
                // _STATE_LaserBeam2.
                LeanTween.moveLocal(_gun_transform.gameObject, new Vector3(0, -1, 0), 0.5f).setEase(LeanTweenType.easeInQuad);
                StateFn = _STATE_LaserBeam2;
                break;

            case STATE.AUTO_DISARMED:
                // Setting the flag to true and then flipping turns the beam off: the hitbox is
                // deactivated and the beam is shrunk, even if it was firing.
                if (StateFn == _STATE_AutoBeamX) //just in case this is called in the middle of this state function
                {
                    _auto_beam_on = true;
                    _FlipLaserBeam();
                }
                StateFn = null; //stop the automation
                break;

            // A slower sweep at 7 units/s and y 113, with the gun lowered and tilted. Over the
            // state's 6 s it covers 42 units.
            case STATE.AUTO_BEAM_SERIES_X:
                ResetAttributesAndOrientation();
                PT2.sound_g.PlayUncommonSfx("p1_kobold_ship_enter", _ship_transform.position, 1, 0, 1.2f);
                _my_looping_audio.AdjustVolumeGradually(1, 0.05f);

                _gun_transform.localPosition = new Vector3(0, -1, 0);
                _gun_transform.localEulerAngles = new Vector3(0, 0, -45);
                if (_auto_go_right)
                {
                    _ship_transform.localScale = Vector3.one;
                    _ship_transform.position = new Vector3(_FIELD_LEFT, 113);
                    _velocity = new Vector3(7, 0, 0);
                }
                else
                {
                    _ship_transform.localScale = GL.flipped_x;
                    _ship_transform.position = new Vector3(_FIELD_RIGHT, 113);
                    _velocity = new Vector3(-7, 0, 0);
                }
                _auto_go_right = !_auto_go_right;
                // Starting from false, the flip turns the beam on, plays its shot sound and
                // activates the hitbox.
                _auto_beam_on = false;
                _FlipLaserBeam();

                StateFn = _STATE_AutoBeamX;
                break;

            case STATE.LASER_BEAM_3:
                PT2.sound_g.PlayUncommonSfx("p1_kobold_ship_charge_laser", _ship_transform.position, 1, 0, 1);
                // The 1 s shake lines up with the 1 s charge wait in _STATE_LaserBeam3.
                PT2.juicer.J_ShakeZero(_gun_sprite.transform, 1, 0.0625f, LeanTweenType.linear);

                StateFn = _STATE_LaserBeam3;
                break;

            case STATE.LASER_BEAM_4:
                _gun_anim.SetInteger(GL.anim, 2); //Active animation
                _hitbox_laser.Activate(4, 0);
                // An angle above 350 can only be the 355 set in LASER_BEAM_2, so the gun turns to
                // 185. Otherwise it turns from 185 to 355. The 4 s rotation matches the 4 s exit
                // in _STATE_LaserBeam4.
                if (_gun_transform.localEulerAngles.z > 350) //aims at the cieling
                    LeanTween.rotateLocal(_gun_transform.gameObject, new Vector3(0, 0, 185), 4);
                else //aims at the ground
                    LeanTween.rotateLocal(_gun_transform.gameObject, new Vector3(0, 0, 355), 4);

                PT2.sound_g.PlayCommonSfx(104, _ship_transform.position, 1, 0.8f, GL.M_RandomPitch(1.3f, 0.1f)); //Large Laser
                // The handle is kept so that LASER_BEAM_INTERRUPT can cut this sound short.
                _laser_audio_index = PT2.sound_g.PlayUncommonSfx("p1_kobold_ship_laser", _ship_transform.position, 1, 0.4f, 1);
                PT2.camera_control.ActionRotate(0.25f, 2, 2);

                StateFn = _STATE_LaserBeam4;
                break;

            // Retracts the gun, resets the beam, follows CURVE_EXIT for 1 s and fades the loop.
            // _STATE_LaserBeam5 then waits 1.5 s before accepting commands again.
            case STATE.LASER_BEAM_X:
                LeanTween.moveLocal(_gun_transform.gameObject, new Vector3(0, 0, 0), 0.5f).setEase(LeanTweenType.easeOutQuad);
                PT2.sound_g.PlayUncommonSfx("p1_kobold_ship_deploy", _ship_transform.position, 1, 0, 0.8f);

                _laser_beam_transform.localScale = new Vector3(0.5f, 1, 1);
                _gun_anim.SetInteger(GL.anim, 1); //Idle animation
                LeanTween.move(this.gameObject, CURVE_EXIT, 1).setEase(LeanTweenType.easeInQuad);
                PT2.sound_g.PlayUncommonSfx("p1_kobold_ship_enter", _ship_transform.position, 1, 0, 0.8f);
                _my_looping_audio.AdjustVolumeGradually(0, 0.01f); //turn down volume

                StateFn = _STATE_LaserBeam5;
                break;

            case STATE.LASER_BEAM_INTERRUPT:
                _gun_hurtbox.Activate(false, 0, 0);
                // Cancelling the gun's tweens also stops the 4 s sweep rotation begun in
                // LASER_BEAM_4, so the gun stays at its current angle.
                LeanTween.cancel(_ship_sprite.transform.gameObject); //Cancels wobble
                LeanTween.cancel(_gun_transform.gameObject); //Cancels wobble
                // This wobble is on the ship transform itself. The next
                // ResetAttributesAndOrientation cancels it through this.gameObject.
                PT2.juicer.J_RotateSineWobbleAdvanced(_ship_transform, Vector3.zero, 2.4f, 6, 3, true, false, LeanTweenType.linear);
                PT2.juicer.J_ShakeZero(_ship_sprite.transform, 0.5f, 0.0625f, LeanTweenType.linear);
                PT2.juicer.J_ShakeZero(_gun_sprite.transform, 0.5f, 0.0625f, LeanTweenType.linear);
                PT2.camera_control.ActionShake(0.25f, 0.0625f, 2);
                _hitbox_laser.Deactivate(0);
                _laser_beam_transform.localScale = new Vector3(0.5f, 1, 1);
                _gun_anim.SetInteger(GL.anim, 1); //Idle animation
                // The check skips StopSfx when no laser sound handle is stored.
                if (_laser_audio_index != -1) {
                    PT2.sound_g.StopSfx(_laser_audio_index);
                    _laser_audio_index = -1;
                }
                PT2.juicer.J_ColorFlash(_gun_sprite, false, 0.5f, LeanTweenType.linear);
                PT2.sound_g.PlayUncommonSfx("p1_zombot_shutoff", _gun_transform.position, 1, 0.4f, 0.6f);

                StateFn = _STATE_LaserBeamInterrupted;
                PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_BOMB, _gun_transform.position);
                break;

            // Keeps the current scale and horizontal velocity and adds a downward speed of -10, so
            // the ship drifts and falls. _STATE_AutoDestroyedX ends the fall below y 88.
            case STATE.AUTO_DESTROYED_X:
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, this.transform.position, 4, Vector2.zero, DIRECTION.RIGHT);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, this.transform.position, 5, Vector2.zero, DIRECTION.RIGHT);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, this.transform.position, 6, Vector2.zero, DIRECTION.RIGHT);
                PT2.camera_control.ActionShake(0.1f, 0.0625f, 2);
                PT2.sound_g.PlayGlobalUncommonSfx("p1_kobold_boss_sword_hit");
                PT2.sound_g.PlayUncommonSfx("wrecker_power_down", _ship_transform.position, 1, 0, 1.05f);

                //Bonus Mechanics
                PT2.GIS_ProcessInstructions("DELAY,1|send_message,katash,ship_break", Vector3.zero);
                if (_my_health_bar != null) {
                    _my_health_bar.Exit();
                    _my_health_bar = null; //tell the wall to forget it
                }

                //Actual Ship Destruction Logic
                _auto_beam_on = true;
                _FlipLaserBeam();

                // Disabling the body hurtbox stops further damage from reaching
                // ReceiveAttackResult through it.
                _body_hurtbox.Activate(false, 0, 0);
                PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_KOBOLD_MISSILE, _ship_transform.position);
                PT2.juicer.J_ShakeZero(_ship_sprite.transform, 0.5f, 0.3f, LeanTweenType.linear);
                PT2.juicer.J_RotateSineWobbleAdvanced(_ship_sprite.transform, Vector3.zero, 3, 30, 3, false, true, LeanTweenType.linear);

                PT2.juicer.J_ColorFlash(_gun_sprite, false, 1, LeanTweenType.linear);
                PT2.juicer.J_ColorFlash(_ship_sprite, false, 1, LeanTweenType.linear);

                _velocity.y = -10;
                StateFn = _STATE_AutoDestroyedX;
                break;
        }
    }
    
    /// <summary>
    /// Scripted by step count: warnings at step 20, alternating bombs and cutscene bombs every 11
    /// steps from 55 to 121, and falling rocks at step 77. Each cue matches an exact count, so it
    /// fires once.
    /// </summary>
    void _STATE_CrashCieling1()
    {
        _misc_counter++;
        if (_misc_counter == 20)
        {
            PT2.sound_g.PlayGlobalUncommonSfx("p1_warning_beep",0.6f);
            var tria = PT2.GIS_ParseVec("tmx(58/55.5)");
            // Six warning triangles spaced 2.2 units apart, to the right of the parsed start
            // point.
            for (int i = 0; i < 6; i++)
            {
                var alert = PT2.item_gen.DisplaySymbol(new Vector3(tria.x + i*2.2f, tria.y, 0), DamageNumberLogic.SYMBOL.WARNING_TRIANGLE, DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED);
                alert.MOD_SetGoalScaleSize(1.1f).MOD_AddDuration(0.5f);
            }
        }

        if (_misc_counter == 55)
            PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_BOMB, PT2.GIS_ParseVec("tmx(57/54)"));

        if (_misc_counter == 66)
        {
            PT2.camera_control.ActionRotate(0.25f, 5, 1, false);
            PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_CUTSCENE_BOMB, PT2.GIS_ParseVec("tmx(59/55.5)"),false);
            PT2.sound_g.PlayGlobalUncommonSfx("p1_cartoon_drop", 0.5f);
        }

        if (_misc_counter == 77)
        {
            var drop = PT2.GIS_ParseVec("tmx(58/50)");
            // Each rock sits 2.2 units further right and 3 units higher than the last, so the
            // rocks land one after another. The sixth (i = 5) starts 11 units right and 15 units
            // up.
            for(int i = 0; i < 6; i++)
            {
                _DropRock(new Vector3(drop.x + i * 2.2f, drop.y + i*3, 0));
            }
            PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_BOMB, PT2.GIS_ParseVec("tmx(62/54)"));
        }

        if (_misc_counter == 88)
        {
            PT2.camera_control.ActionRotate(0.25f, 5, 1, true);
            PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_CUTSCENE_BOMB, PT2.GIS_ParseVec("tmx(63.5/55.5)"), false);
            PT2.sound_g.PlayGlobalUncommonSfx("p1_cartoon_drop", 0.5f);
        }

        if (_misc_counter == 99)
            PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_BOMB, PT2.GIS_ParseVec("tmx(66/54)"));

        if (_misc_counter == 110)
        {
            PT2.camera_control.ActionRotate(0.25f, 5, 1, false);
            PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_CUTSCENE_BOMB, PT2.GIS_ParseVec("tmx(68/55.5)"), false);
            PT2.sound_g.PlayGlobalUncommonSfx("p1_cartoon_drop", 0.5f);
            PT2.GIS_ProcessInstructions("ANY_alpha_tween,sunbeam,0.35,time$0.5", Vector3.zero);
        }

        if (_misc_counter == 121)
            PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_BOMB, PT2.GIS_ParseVec("tmx(70/54)"));

        // When the save expression is true, this returns on every step without changing state.
        // StateFn stays set, so every command except "disarm" is refused.
        if (_wait_time > 3)
        {
            if(PT2.save_file.QL_EvaluateExpression("SI_TRUE,DEFEATED_KATASH"))
            {
                return;
            }
            _GoToState(STATE.CRASH_CIELING_X);
        }

    }

    /// <summary>
    /// Shows a warning triangle at the rock's x and a fixed y of 61, then launches a gravity-driven
    /// rock from the given location with a random sprite angle.
    /// </summary>
    void _DropRock(Vector3 location)
    {
        var alert = PT2.item_gen.DisplaySymbol(new Vector3(location.x, 61, 0), DamageNumberLogic.SYMBOL.WARNING_TRIANGLE, DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED);
        alert.MOD_SetGoalScaleSize(1);

        ProjectileLogic rock = PT2.item_gen.SummonProjectile(location);
        rock.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_FELL_ROCK);
        rock._sprite.sprite = PT2.sprite_lib.projectile_sprites[16];
        var dir = new Vector2(0, -1);
        rock.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, dir, 270, -20, -15, true, 5, 0)
            .OuterMod_SpriteAngle(360 * UnityEngine.Random.value);
    }

    /// <summary>
    /// Times audio cues by step count during the narrow flyby, then returns to command mode once
    /// the 3.5 s path ends.
    /// </summary>
    void _STATE_CrashCielingX()
    {
        _misc_counter++;
        if (_misc_counter == 100)
            PT2.sound_g.PlayGlobalUncommonSfx("p1_kobold_ship_beep");
        if (_misc_counter == 120)
            _my_looping_audio.AdjustVolumeGradually(0, 0.01f); //turn down volume
        if (_misc_counter == 140)
            PT2.sound_g.PlayUncommonSfx("p1_kobold_ship_enter", _ship_transform.position, 1, 0, 0.8f);
        if (_wait_time > 3.5f)
            _GoToState(STATE.RECEIVING_COMMANDS);
    }

    void _STATE_DeployMinesX()
    {
        _misc_counter++;
        // Two flying mines are released at steps 81 and 115, just below and slightly behind the
        // ship's position at that moment.
        if (_misc_counter == 81 || _misc_counter == 115)
        {
            PT2.sound_g.PlayGlobalUncommonSfx("p1_deploy_metal");
            var mine_obj = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_FLYING_MINE, new Vector3(_ship_transform.position.x - (0.106f), _ship_transform.position.y - 0.5f, 0), DIRECTION.NONE);
            var mine = mine_obj.GetComponent<MineLogic>();
            mine.Initialize_P1Flyer(null, null, "launching", true);
        }
        if (_misc_counter == 120)
            _my_looping_audio.AdjustVolumeGradually(0, 0.01f); //turn down volume
        if (_misc_counter == 140)
            PT2.sound_g.PlayUncommonSfx("p1_kobold_ship_enter", _ship_transform.position, 1, 0, 0.8f);
        if (_wait_time > 4)
            _GoToState(STATE.RECEIVING_COMMANDS);
    }

    /// <summary>
    /// Beeps at steps 20 and 70 during the intro pass, then parks the ship after 4 s.
    /// </summary>
    void _STATE_AutoIntroX()
    {
        _misc_counter++;
        if (_misc_counter == 20 || _misc_counter == 70)
            PT2.sound_g.PlayGlobalUncommonSfx("p1_kobold_ship_beep");

        if (_wait_time > 4)
            _GoToState(STATE.AUTO_WAIT_X);
    }

    void _STATE_AutoMinesX()
    {
        _misc_counter++;
        // Four rolling mines, one every 25 steps, each spawned 1 unit below the gun and 0.5 units
        // toward the facing side given by the sign of the x scale.
        if (_misc_counter == 25 || _misc_counter == 50 || _misc_counter == 75 || _misc_counter == 100)
        {
            PT2.sound_g.PlayGlobalUncommonSfx("p1_deploy_metal");
            var mine_obj = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_ROLLO_MINE, new Vector3(_gun_transform.position.x + ((_ship_transform.localScale.x > 0)? 0.5f : -0.5f), _gun_transform.position.y - 1, 0), DIRECTION.NONE);
            var mine = mine_obj.GetComponent<MineLogic>();
            mine.GIS_SpawnRollingMine(true,true,true,true);
        }
            
        if (_wait_time > 4)
            _GoToState(STATE.AUTO_WAIT_X);
    }

    /// <summary>
    /// The beam flips every 30 steps, but turning it off adds 20 to the counter. Trace: on at 0,
    /// off at 30 (counter jumps to 50), on at 60, off at 90 (jumps to 110). So the beam is on for
    /// 30 steps and off for 10.
    /// </summary>
    void _STATE_AutoBeamX()
    {
        _misc_counter++;
        if (_misc_counter % 30 == 0)
            _FlipLaserBeam();

        // LerpAngle gives 225 + 90 times the sine term, so the gun swings between 225 and 315 with
        // a 2 s period. It reads 270 at t = 0, 315 at t = 0.5 and 225 at t = 1.5.
        _gun_transform.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(225, 315, 0.5f + 0.5f*Mathf.Sin(_wait_time* Mathf.PI)) );

        //do damage
        if(_auto_beam_on)
        {
            // When the ship is flipped, the drawn gun is mirrored, so the angle is mirrored with
            // GL.M_MirrorAngle_X_axis before casting. This keeps the ray on the visible beam.
            var angle = (_ship_transform.localScale.x > 0) ? _gun_transform.localEulerAngles.z : GL.M_MirrorAngle_X_axis(_gun_transform.localEulerAngles.z);
            // Casts 30 units against ground only. When nothing is hit, the beam keeps its previous
            // length.
            var hit = Physics2D.Raycast(_gun_transform.position, GL.M_AngleToVector2(angle), 30, GL.mask_GROUND);
            if (hit)
                _laser_beam_transform.localScale = new Vector3(hit.distance, 1, 1);
            // The shake and particles run every third step to limit effects.
            if (_misc_counter % 3 == 0)
            {
                PT2.camera_control.ActionShake(0.25f, 0.03125f, 2);
                if (hit)
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, hit.centroid, intensity: -1, deviation: Vector2.one, dir: DIRECTION.UP, color: GL.black_color);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, hit.centroid, color: GL.red_color);
                }
            }
        }

        if (_wait_time > 6)
            _GoToState(STATE.AUTO_WAIT_X);
    }

    void _FlipLaserBeam()
    {
        // Turning on plays the shot sound and activates the hitbox. Turning off shrinks the beam,
        // deactivates the hitbox and puffs smoke along the last ray.
        _auto_beam_on = !_auto_beam_on; //flip toggle switch
        if (_auto_beam_on)
        {
            PT2.sound_g.PlayUncommonSfx("beam_drone_shot", _ship_transform.position, 1, 0, 1);
            _hitbox_laser.Activate(1f,0);
        }
        else
        {
            // Adding 20 means _STATE_AutoBeamX reaches its next multiple of 30 after only 10
            // steps, which shortens the off phase.
            _misc_counter += 20; //forward miscounter further
            _laser_beam_transform.localScale = new Vector3(0.5f, 1, 1);
            _hitbox_laser.Deactivate(0);
            var angle = (_ship_transform.localScale.x > 0) ? _gun_transform.localEulerAngles.z : GL.M_MirrorAngle_X_axis(_gun_transform.localEulerAngles.z);
            var hit = Physics2D.Raycast(_gun_transform.position, GL.M_AngleToVector2(angle), 30, GL.mask_GROUND);
            if (hit)
            {
                for (int i = 0; i < 5; i++)
                {
                    // With i / 10 for i from 0 to 4, the puffs cover only the half of the beam
                    // nearest the hit point.
                    var p = Vector3.Lerp(hit.centroid, _gun_transform.position, i/10f);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, p, intensity: -1, deviation: 0.5f*Vector2.one, dir: DIRECTION.UP, color: GL.red_color);
                }
            }
        }

    }

    /// <summary>
    /// Waits for the fall started in AUTO_DESTROYED_X. At -10 units/s from y 111 or 113, the ship
    /// drops below 88 in about 2.3 to 2.5 s, then gives the final explosion and clears both
    /// velocity and StateFn.
    /// </summary>
    void _STATE_AutoDestroyedX()
    {
        if (_ship_transform.position.y < 88)
        {
            PT2.sound_g.PlayUncommonSfx("big_explosion", _ship_transform.position, 1, 0.5f, 1.15f);
            PT2.camera_control.ActionShake(1, 0.12f, 2);
            PT2.camera_control.ActionRotate(0.5f, 10, 2);

            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _ship_transform.position, 8, Vector2.zero, DIRECTION.RIGHT);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _ship_transform.position, 11, Vector2.zero, DIRECTION.RIGHT);
            _velocity = Vector3.zero; 

            StateFn = null;
        }
    }

    /// <summary>
    /// Waits out the 1 s entrance tween before the gun deploys.
    /// </summary>
    void _STATE_LaserBeam1()
    {
        //do nothing
        if (_wait_time > 1)
            _GoToState(STATE.LASER_BEAM_2);
    }

    void _STATE_LaserBeam2()
    {
        //do nothing
        if (_wait_time > 0.5f)
            _GoToState(STATE.LASER_BEAM_3);
    }

    void _STATE_LaserBeam3()
    {
        //do nothing
        if (_wait_time > 1)
            _GoToState(STATE.LASER_BEAM_4);
    }

    /// <summary>
    /// The laser sequence always resets the scale to one, so the raw gun angle is cast without
    /// mirroring.
    /// </summary>
    void _STATE_LaserBeam4()
    {
        _misc_counter++;

        var angle = _gun_transform.localEulerAngles.z;
        var hit = Physics2D.Raycast(_gun_transform.position, GL.M_AngleToVector2(angle), 30, GL.mask_GROUND);
        if(hit)
            _laser_beam_transform.localScale = new Vector3(hit.distance, 1, 1);

        // The exit test sits inside this every-third-step block, so leaving can lag up to two
        // steps behind the 4 s mark.
        if (_misc_counter % 3 == 0)
        {
            PT2.camera_control.ActionShake(0.05f, 0.03125f, 2);

            
            if (hit)
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, hit.centroid, intensity: -1, deviation: Vector2.one, dir: DIRECTION.UP, color: GL.black_color);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, hit.centroid, color: GL.red_color);
            }


            if (_wait_time > 4)
            {
                // Ten puffs from the hit point toward the gun at tenths of the distance trail
                // along the beam's length as it shuts off.
                for (int i = 0; i < 10; i++)
                {
                    var p = Vector3.Lerp(hit.centroid, _gun_transform.position, i/10f);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, p, intensity: -1, deviation: 0.5f * Vector2.one, dir: DIRECTION.UP, color: GL.red_color);
                }
                _GoToState(STATE.LASER_BEAM_X);
            }
        }

    }

    /// <summary>
    /// Holds for 1.5 s while the ship exits along CURVE_EXIT, then reopens for commands.
    /// </summary>
    void _STATE_LaserBeam5()
    {
        //do nothing
        if (_wait_time > 1.5f)
            _GoToState(STATE.RECEIVING_COMMANDS);
    }

    /// <summary>
    /// Lets the 1.5 s shake and explosion play before the normal exit.
    /// </summary>
    void _STATE_LaserBeamInterrupted()
    {
        //do nothing
        if (_wait_time > 1.5f)
            _GoToState(STATE.LASER_BEAM_X);
    }


    //IMessageInterface methods
    public void InformStringEvent(string message)
    {
        // "disarm" is checked before the busy test, so it can stop any running sequence.
        if (message == "disarm")
        {
            _GoToState(STATE.AUTO_DISARMED);
            return;
        }
        // Any other command is dropped while a sequence runs. Only RECEIVING_COMMANDS and the
        // parked or disarmed states clear StateFn.
        if(this.StateFn != null) //you can only receive a command if you're not executing it
            return;

        switch (message)
        {
            case "laser_beam":
                _GoToState(STATE.LASER_BEAM_1);
                break;

            case "deploy_mines":
                _GoToState(STATE.DEPLOY_MOTHS_X);
                break;

            case "crash_cieling":
                _GoToState(STATE.CRASH_CIELING_1);
                break;

            case "auto_mole":
                // The first auto command only switches modes and plays the intro; mole deployment
                // starts with a later command. After destruction (body_hp 0 or below), auto
                // commands do nothing.
                if (this._2ND_VERSION == false)
                {
                    _ActivateAutoPilotMode();
                }
                else if(this.body_hp > 0)
                {
                    if (this.StateFn != null)
                        return;
                    _GoToState(STATE.AUTO_DEPLOY_MOLES_X);
                }
                break;

            case "auto_beam":
                if (this._2ND_VERSION == false)
                {
                    _ActivateAutoPilotMode();
                }
                else if (this.body_hp > 0)
                {
                    if (this.StateFn != null)
                        return;
                    _GoToState(STATE.AUTO_BEAM_SERIES_X);
                }
                break;

            default:
                // An unknown command string throws instead of being ignored.
                throw new System.Exception("Kobold Ship received an unrecognized command! Culprit: " + message);
        }
    }

    public void InformEvent(int event_id) { }

    /// <summary>
    /// When this ship's laser lands on a hurtbox, it shows sparks, plays a hit sound and briefly
    /// pauses the game.
    /// </summary>
    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
        if (attack_result.collided_layer_mask == GL.mask_HURTBOX)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, attack_result.damaged_party.transform.position, intensity: 2, color: "ee1c24");
            PT2.sound_g.PlayGlobalUncommonSfx("p1_kobold_boss_sword_hit", 1, 1.4f, 1);
            PT2.director.ActionPause(0.25f);
        }
    }

    /// <summary>
    /// dmg_to_limb selects the part hit: 2 is ignored, 1 is the gun (first mode only) and 0 is the
    /// body (second mode only). It returns true only for the hit that destroys the ship. Example:
    /// with gun_hp 20 and hits of 8 during LASER_BEAM_4, the third hit brings it to -4 and triggers
    /// the interrupt.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        if (attack_result.dmg_to_limb == 2)
            return false;
        if(attack_result.dmg_to_limb == 1)
        {
            if (this._2ND_VERSION == true)
                return false;

            //Gun Hurt
            PT2.item_gen.DisplayNumber(_ship_transform.position, attack_result.final_damage_transferred);
            gun_hp -= attack_result.final_damage_transferred;
            PT2.juicer.J_ShakeZero(_gun_sprite.transform, 0.25f, 0.0625f, LeanTweenType.linear);
            // Gun damage outside LASER_BEAM_4 still lowers gun_hp, but it only interrupts here.
            // The next laser attack resets it to 20.
            if (StateFn == _STATE_LaserBeam4 &&  gun_hp <= 0)
            {
                _GoToState(STATE.LASER_BEAM_INTERRUPT);
            }
        }

        if (this._2ND_VERSION == true && attack_result.dmg_to_limb == 0)
        {
            //Body Hurt in 2nd Version
            PT2.item_gen.DisplayNumber(_ship_transform.position, attack_result.final_damage_transferred);
            body_hp -= attack_result.final_damage_transferred;
            if(_my_health_bar != null)
            {
                _my_health_bar.UpdateHealth(body_hp, max_body_hp, true);
            }

            if(body_hp <= 0)
            {
                _GoToState(STATE.AUTO_DESTROYED_X);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Switches to the second mode. It gives the body 150 hp at defense 2, creates the health bar
    /// or refreshes an existing one, swaps the laser stats, draws the ship in the foreground tile
    /// layer and starts the intro sweep.
    /// </summary>
    void _ActivateAutoPilotMode()
    {
        this._2ND_VERSION = true;
        this.max_body_hp = this.body_hp = 150;
        _body_hurtbox.defense = 2;
        _body_hurtbox.Activate(true, 0, 0);

        if (_my_health_bar == null)
        {
            _my_health_bar = PT2.item_gen.GetEnemyHealthBar(1, GL.white_color, (float)body_hp / (float)max_body_hp, true, true);
        }
        else
        {
            _my_health_bar.UpdateHealth(body_hp, max_body_hp, false);
        }

        _hitbox_laser.attack_stats = DB.AT_map["p1_kobold_ship_laser2"];

        _ship_sprite.sortingLayerID = GL.sort_layer_fg_tiles;
        _gun_sprite.sortingLayerID = GL.sort_layer_fg_tiles;

        _GoToState(STATE.AUTO_INTRO_X);
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime is the fixed step. Time is added before StateFn runs, so
    /// a state's first call already sees one step of elapsed time. Translate comes last, so a
    /// velocity set by the state applies in the same step.
    /// </summary>
    void FixedUpdate()
    {
        _wait_time += Time.deltaTime;

        if(StateFn != null)
            StateFn();

        _ship_transform.Translate(_velocity * Time.deltaTime);
    }
}
