/*
 * Runs several of the player character's per-frame state functions (tied up, recovery, devoured,
 * bounce reactions) and the command dispatcher that outside systems use to change the character's
 * state, health, effects and saved accessibility options. These pieces share the timers _wait_time
 * and _wait_time_alt, the mash counter, and velocity and momentum. SetGaleModeOnLevelLoad only
 * stores a mode. That mode takes effect when the SET_GALE_MODE command runs, either directly or at
 * the end of RESET, so the store has to happen before either command. InformGaleOfJumpRxn maps a
 * bounce reaction to a state change and keeps _wait_time_alt intact across that change.
 */
using UnityEngine;
using Rewired;

public partial class GaleLogicOne : MonoBehaviour, IGaleScript, IOwnHurtbox, IOwnHitbox, IScriptActionMoveable, IMessageInterface
{
    #region // STATES
    private void _STATE_TiedUp()
    {
        // Ground friction is applied per call, not scaled by frame time: a speed of 1.0 takes 44
        // calls (0.9^44 is about 0.0097) to fall below 0.01 and snap to zero.
        if (_mover2.collision_info.below)
        {
            velocity.x *= 0.9f;
            if (Mathf.Abs(velocity.x) < 0.01f) velocity.x = 0f;
        }

        // The two modulo checks are nested, and every multiple of 50 is also a multiple of 10, so
        // the glow check runs only on every 50th call.
        _misc_count++;
        if (_misc_count % 10 == 0)
            if (_misc_count % 50 == 0)
            {
                // The glow pulse is skipped once _wait_time is within 0.5 of zero.
                if (Mathf.Abs(_wait_time) > 0.5f)
                    PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("b7b6b6"), 0.5f, 0f, LeanTweenType.linear, _FX_SprintGlowing);
            }

        // Progress is how far _wait_time has moved from its start (_wait_time_alt) toward the 0.1
        // exit point. For example, with _wait_time_alt at -2, diff_b is 2.1: a _wait_time of -2
        // shows 0, -0.95 shows 0.5, and 0.1 shows 1.
        float diff_a = Mathf.Abs(_wait_time - 0.1f);
        float diff_b = Mathf.Abs(_wait_time_alt - 0.1f);
        _gale_timer.DisplayTimer(1f - (diff_a / diff_b));
        // The jingle fires once, roughly 0.21 before the exit at 0.1, and the flag stops it from
        // repeating while it stays true.
        if (!_finished_consuming && _wait_time > -0.11f)
        {
            _gale_timer.Jingle();
            _finished_consuming = true;
        }

        // This counter is also bumped by the MASH_A_SWALLOWED commands, so frames and mash presses
        // together decide when the symbol appears. It shows on the 21st increment and then starts
        // again from zero.
        _mash_A_counter++;
        if (_mash_A_counter > 20)
        {
            PT2.item_gen.DisplaySymbol(new Vector3(0f, 2.65f, 0f), DamageNumberLogic.SYMBOL.MASH_UP, DamageNumberLogic.DISPLAY_STYLE.BLINK_IN_PLACE2, _transform);
            _mash_A_counter = 0;
        }

        // _wait_time is not advanced in this method. The state ends only once it rises past 0.1
        // elsewhere, and it leaves with a sound, a wobble and a cloud puff.
        if (_wait_time > 0.1f)
        {
            PT2.sound_g.PlayUncommonSfx("tumbleweed_hit", _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f), 0f);
            PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.4f, 0.1f, 2);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);
            _GoToState(GALE_STATE.DEFAULT);
        }
    }

    private void _STATE_Recovery()
    {
        // Uses the same per-call ground friction as the tied-up state.
        if (_mover2.collision_info.below)
        {
            velocity.x *= 0.9f;
            if (Mathf.Abs(velocity.x) < 0.01f) velocity.x = 0f;
        }
        // Recovery lasts until _wait_time turns positive, so a more negative starting value gives
        // a longer recovery.
        if (_wait_time > 0f)
        {
            _GoToState(GALE_STATE.DEFAULT);
        }
    }

    private void _STATE_ComboedDevoured()
    {
        // Both are zeroed on every call so nothing left over from before being devoured moves the
        // character while this state lasts.
        velocity = Vector2.zero;
        momentum = Vector2.zero;
    }
    #endregion
    #region // STATE METHOD HELPERS

    private void _InteractWithNpcOrInterestPt()
    {
        // GetComponent returns null when the object has no NpcLogic, so this needs the current A
        // interact object to be an NPC. Otherwise the next line that uses npc throws.
        var npc = PT2.gale_interacter._a_interact_object.GetComponent<NpcLogic>();
        // The confirm press is cleared before the NPC reacts, so the same press cannot trigger
        // another action.
        _control.CONFIRM_PRESSED = false;
        // The NPC's x position is stored in _fire_location for later use by other code.
        _fire_location = npc._transform.position.x;
        npc.NpcInteract();
    }

    private void _InteractPipeNode(bool up_pressed)
    {
        // up_pressed picks the object found above the character; otherwise it uses the A-button
        // interact object. Either one must carry a PipeNodeLogic.
        var pipe = up_pressed ? PT2.gale_interacter._up_interact_object.GetComponent<PipeNodeLogic>() : PT2.gale_interacter._a_interact_object.GetComponent<PipeNodeLogic>();
        pipe.EntranceInteract();
        // Inputs are silenced after entering the pipe, so this frame's presses do not also run
        // other actions.
        _control.SilenceAllInputsThisFrame();
    }

    private void _InteractFunnelStart()
    {
        var funnel_start = PT2.gale_interacter._up_interact_object.GetComponent<FunnelStart>();
        funnel_start.Interact();
        // The interact scan is rerun with null right after the funnel starts, and the rigidbody is
        // stopped so the character does not drift into it.
        PT2.gale_interacter.ScanForInteractSigns(null);
        _rb.velocity = Vector2.zero;
    }
    #endregion

    public void InformCarriedBoxVsEnemyCollision(BoxLogic box_logic)
    {
    }

    #region // IGaleScript methods
    public void SetGaleModeOnLevelLoad(GALE_MODE gale_mode)
    {
        // The value is only stored here. It does nothing until SET_GALE_MODE reads it.
        _gale_state_on_level_load = gale_mode;
    }

    /// <summary>
    /// level is a multipurpose argument. Depending on the command it is a velocity, a submerged
    /// fraction, a target x position, a KO duration, an item sprite index or a timestamp, and most
    /// commands ignore it. A command with no case here does nothing.
    /// </summary>
    public void SendGaleCommand(GALE_CMD gale_cmd, float level = 0f)
    {
        switch (gale_cmd)
        {
            case GALE_CMD.MASH_A_SWALLOWED_1:
            case GALE_CMD.MASH_A_SWALLOWED_2:
                _mash_A_counter++;
                if (_mash_A_counter > 20)
                {
                    // The symbol is placed relative to the character: at y -1 for SWALLOWED_1 and
                    // at y 3.5 for SWALLOWED_2.
                    PT2.item_gen.DisplaySymbol(new Vector3(0f, (gale_cmd == GALE_CMD.MASH_A_SWALLOWED_1) ? -1f : 3.5f, 0f), DamageNumberLogic.SYMBOL.MASH_UP, DamageNumberLogic.DISPLAY_STYLE.BLINK_IN_PLACE2, _transform);
                    _mash_A_counter = 0;
                }
                break;

            case GALE_CMD.TWEEN_SHAKE_ZERO:
                PT2.juicer.J_ShakeZero(_sprite_transform, 0.25f, 0.0625f);
                break;

            case GALE_CMD.TWEEN_SWEAT_DROPS:
                PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("b7b6b6"), 0.5f, 0f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, _transform.position, 3, Vector2.zero, DIRECTION.UP, "00ffff");
                break;

            case GALE_CMD.RESET:
                // Tweens on this object are cancelled first, so a running tween cannot overwrite
                // the colour, scale and rotation reset on the lines below.
                LeanTween.cancel(gameObject);
                _sprite_palette.color = Color.white;
                velocity = Vector3.zero; _rb.velocity = Vector2.zero;
                _sprite_transform.localScale = Vector3.one;
                _sprite.transform.localEulerAngles = Vector3.zero;
                _kain_protection = false;
                _platbox.enabled = true;
                PT2.director.InformDirectorOfFinishedOperation(true);
                _mover2.ModifyCollisionRule(GL.mask_LIFTABLE, true);
                _mover2.max_climb_angle = 50f;
                PT2.camera_control._RealignCameraAngle();
                _percent_submersed_in_water = 0f;
                // The recursive SET_GALE_MODE call chooses the resting state from the mode stored
                // by SetGaleModeOnLevelLoad, so RESET ends in that mode rather than always in
                // DEFAULT.
                SendGaleCommand(GALE_CMD.SET_GALE_MODE);
                // This runs after the mode is applied and hides the held-item sprite by scaling it
                // to zero.
                LeanTween.cancel(_item_sprite.gameObject);
                _item_sprite.transform.localScale = Vector3.zero;
                break;

            case GALE_CMD.SET_GALE_MODE:
                // The component is re-enabled here because the DISABLED branch below turns it off.
                // Any later SET_GALE_MODE can therefore bring the character back.
                if (!enabled) enabled = true;
                _aim_reticule_trans.gameObject.SetActive(false);
                if (_gale_state_on_level_load == GALE_MODE.DEFAULT)
                {
                    _hurtbox.Activate(true);
                    _GoToState(GALE_STATE.DEFAULT);
                }
                else if (_gale_state_on_level_load == GALE_MODE.MAP_MODE)
                {
                    SendGaleCommand(GALE_CMD.EXTINGUISH_LIGHT_SILENT);
                    _GoToState(GALE_STATE.MAP_MODE);
                }
                else if (_gale_state_on_level_load == GALE_MODE.SWIMMING)
                {
                    _hurtbox.Activate(true);
                    _percent_submersed_in_water = 1f;
                    // Stamina is raised to at least STAMINA_ACTION_LIMIT when starting in water
                    // and is never lowered.
                    if (PT2.gale_interacter.stats.stamina < STAMINA_ACTION_LIMIT) PT2.gale_interacter.stats.stamina = STAMINA_ACTION_LIMIT;
                    _GoToState(GALE_STATE.WATER_FLOATING);
                }
                else if (_gale_state_on_level_load == GALE_MODE.SLEEPING)
                {
                    _hurtbox.Activate(true);
                    _GoToState(GALE_STATE.SLEEPING);
                }
                else if (_gale_state_on_level_load == GALE_MODE.SLEEPING_LIGHT)
                {
                    _hurtbox.Activate(true);
                    _GoToState(GALE_STATE.SLEEPING_LIGHT);
                }
                else if (_gale_state_on_level_load == GALE_MODE.SLEEPING_LIGHT_STATUE)
                {
                    _hurtbox.Activate(true);
                    _GoToState(GALE_STATE.SLEEPING_LIGHT_STATUE);
                }
                else if (_gale_state_on_level_load == GALE_MODE.TINY)
                {
                    _GoToState(GALE_STATE.DEFAULT);
                }
                else if (_gale_state_on_level_load == GALE_MODE.DISABLED)
                {
                    // In DISABLED mode, animation index -1 together with the first item sprite
                    // replaces the character's look before the component switches itself off.
                    _anim.SetInteger(GL.anim, -1);
                    _sprite.sprite = PT2.sprite_lib.all_item_sprites[0];
                    enabled = false;
                }
                break;

            case GALE_CMD.FULL_RECOVERY:
                PT2.gale_interacter.stats.hp = PT2.gale_interacter.stats.max_hp;
                PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp);
                break;

            case GALE_CMD.SPA_RECOVERY:
                // At full health nothing happens, not even a sound. For example, with max_hp 10:
                // hp 8 becomes 11, is capped to 10 and plays sound 161; hp 5 becomes 8 and plays
                // sound 160.
                if (PT2.gale_interacter.stats.hp < PT2.gale_interacter.stats.max_hp)
                {
                    PT2.gale_interacter.stats.hp += 3;
                    if (PT2.gale_interacter.stats.hp > PT2.gale_interacter.stats.max_hp)
                    {
                        PT2.gale_interacter.stats.hp = PT2.gale_interacter.stats.max_hp;
                        PT2.sound_g.PlayCommonSfx(161, _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
                    }
                    else
                    {
                        PT2.sound_g.PlayCommonSfx(160, _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
                    }
                    PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp);
                }
                break;

            case GALE_CMD.SET_GALE_VX:
                velocity.x = level;
                break;

            case GALE_CMD.SET_GALE_VY:
                velocity.y = level;
                break;

            case GALE_CMD.LIFT_CONNECTION_BROKE:
                // StateFn is compared to the method itself. A character who was hovering keeps
                // hovering in the loop state, and any other state falls back to DEFAULT.
                if (StateFn == _STATE_Hovering) _GoToState(GALE_STATE.HOVERING_LOOP);
                else _GoToState(GALE_STATE.DEFAULT);
                break;

            case GALE_CMD.LIFT_BOX_HIGH_ENUF:
                _GoToState(GALE_STATE.TRANSITION_GRAB_TO_CARRY);
                break;

            case GALE_CMD.LIFT_CARRY_SUCCESSFUL:
                _GoToState(GALE_STATE.CARRY_STATE_1);
                break;

            case GALE_CMD.LIFT_DROPPING_PT1:
                _GoToState(GALE_STATE.SET_LIFTABLE_DOWN_pt2);
                break;

            case GALE_CMD.LIFT_DROPPING_PT2:
                PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite_transform, Vector3.one, 0.25f, 0.0625f, 1, 0, true, LeanTweenType.linear);
                _GoToState(GALE_STATE.DEFAULT);
                break;

            case GALE_CMD.PERFORM_COOKING:
                _GoToState(GALE_STATE.COOKING);
                break;

            case GALE_CMD.COOKING_SUCCESS:
                _GoToState(GALE_STATE.COOKING_SUCCESS);
                break;

            case GALE_CMD.COOKING_FAIL:
                _GoToState(GALE_STATE.COOKING_FAIL);
                break;

            case GALE_CMD.INTERRUPT_QUIT_COOKING:
                _cook_interface.ForceQuit();
                LeanTween.cancel(_item_sprite.gameObject);
                _item_sprite.transform.localScale = Vector3.zero;
                break;

            case GALE_CMD.INTERRUPT_QUIT_FISHING:
                _fish_lure_logic.GoToState(FishLureLogic.LURE_STATE.INACTIVE);
                PT2.sound_g.StopGaleLoopingSfx();
                break;

            case GALE_CMD.REELING_FISH:
                _GoToState(GALE_STATE.FISH_ROD_REELING);
                break;

            case GALE_CMD.PUT_AWAY_FISH_ROD:
                // This cancels held moves before returning to DEFAULT.
                _MoveCancelations(true, true); // If they're holding the left mouse button and use a Reel Button to put away the fish Rod
                _GoToState(GALE_STATE.DEFAULT);
                break;

            case GALE_CMD.CAUGHT_FISH:
                _GoToState(GALE_STATE.CAUGHT_FISH);
                break;

            case GALE_CMD.FISH_WON_MINIGAME:
                _fish_lure_logic.GoToState(FishLureLogic.LURE_STATE.FADE_TO_INACTIVE);
                _MoveCancelations(true, true);
                _GoToState(GALE_STATE.DEFAULT);
                break;

            case GALE_CMD.FISHING_DEPLETED_STAMINA:
                // The incoming level is overwritten. Sprinting costs 0.25 and walking costs 0.5,
                // and with a stamina buff these become 0.2125 and 0.425.
                level = _is_sprinting ? 0.25f : 0.5f;
                if (PT2.gale_interacter.stats.stamina_buff > 0f) level *= 0.85f;
                _UseUpStamina(level, false);
                break;

            case GALE_CMD.TOUCH_WATER:
                // level is the fraction of the body under water, from 0 to 1.
                _percent_submersed_in_water = level;
                _percent_above_water = 1f - level;

                // The exit and entry thresholds leave a gap. Leaving the water needs less than
                // 0.35 submerged, while diving needs at least 0.7, so a value of 0.5 keeps
                // whichever state is current.
                if (_InWaterState())
                {
                    if (_percent_above_water > 0.65f)
                    {
                        _GoToState(GALE_STATE.IN_AIR);
                    }
                }
                else if (_percent_submersed_in_water >= 0.7f)
                {
                    _GoToState(GALE_STATE.WATER_JUST_DIVED);
                }
                break;

            case GALE_CMD.EXITED_WATER:
                _percent_submersed_in_water = 0f;
                // The water state is left only if the platbox, with a 0.015 margin, would no
                // longer overlap water. This stops a flicker back to air while the body still
                // touches the surface.
                if (_InWaterState() && GL.C_PlatboxWillNotCollide(_transform.position, _platbox.size, _platbox.offset, GL.mask_WATER, 0.015f, null))
                    _GoToState(GALE_STATE.IN_AIR);
                break;

            case GALE_CMD.OPEN_REMOTE_CONTROLS_NO_GRAV:
                _GoToState(GALE_STATE.REMOTE_CONTROLLED_NO_GRAV);
                break;

            case GALE_CMD.EXIT_REMOTE_CONTROLS:
                _GoToState(GALE_STATE.EXIT_REMOTE_CONTROLS);
                break;

            case GALE_CMD.EXIT_REMOTE_CONTROLS_WITH_JUMP:
                _GoToState(GALE_STATE.EXIT_REMOTE_CONTROLS);
                // The upward 10 is set after the state change, so it is the vertical speed the
                // exit state starts from.
                velocity.y = 10f;
                break;

            case GALE_CMD.MOVE_TO_SPEAK_WITH_NPC:
                _position_x_to_speak_with_npc = level;
                // This is an exact float comparison. Only a target equal to the current x counts
                // as already in place; any other value starts the walk state.
                if (_position_x_to_speak_with_npc == _transform.position.x)
                {
                    _GoToState(GALE_STATE.DEFAULT);
                    _anim.SetInteger(GL.anim, 0);
                    velocity.x = 0f;
                    momentum.x = 0f;
                    // On arrival the character faces the interact object: unflipped when the
                    // object is to the right, flipped otherwise.
                    if (PT2.gale_interacter._a_interact_object != null)
                        _transform.localScale = PT2.gale_interacter._a_interact_object.transform.position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
                }
                else
                {
                    _GoToState(GALE_STATE.MOVE_TO_SPEAK_WITH_NPC);
                }
                break;

            case GALE_CMD.RESPECT_BOW:
                anim_override_id = 72;
                break;

            case GALE_CMD.COWERING:
                _anim.SetInteger(GL.anim, 123);
                break;

            case GALE_CMD.PLAY_IDLE:
                _anim.SetInteger(GL.anim, 0);
                break;

            case GALE_CMD.WOBBLE:
                PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.4f, 0.1f, 2);
                break;

            case GALE_CMD.TELEPORT_1:
                PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.4f, 0.1f, 2);
                PT2.juicer.J_BlinkFlash(_sprite, true, 2f);
                PT2.GIS_ProcessInstructions("DELAY,2|juice_wobble,gale,0.4,1|DELAY,0.15|l_part,name(gale),0.25,1.5,80,a863db");
                break;

            case GALE_CMD.TELEPORT_2:
                _anim.SetInteger(GL.anim, -1);
                break;

            case GALE_CMD.COMBOED_EATENED:
                PT2.juicer.J_RotateTween(_sprite.transform, 360f, Vector3.zero, 0.35f, LeanTweenType.easeOutCirc, null, true);
                _GoToState(GALE_STATE.COMBOED_EATENED);
                break;

            case GALE_CMD.UNCOMBOED_SPAT_OUT:
                PT2.juicer.J_RotateTween(_sprite.transform, 360f, Vector3.zero, 0.35f, LeanTweenType.easeOutCirc, null, true);
                _GoToState(GALE_STATE.UNCOMBOED_SPATOUT);
                break;

            case GALE_CMD.KO_CUTSCENE_FLOOR_INVINCIBLE:
                _KOed_time = level;
                // The hurtbox is switched off for the KO. The red/white flash lasts the same level
                // seconds that are stored as the KO time.
                _hurtbox.Activate(false);
                PT2.juicer.J_BCFlashAdvanced(_sprite, true, Color.red, Color.white, _KOed_time, 4);
                _GoToState(GALE_STATE.KNOCKED_OUT_ON_FLOOR);
                break;

            case GALE_CMD.KO_FROM_TELEPORT:
                _KOed_time = level;
                _GoToState(GALE_STATE.KNOCKED_OUT_ON_FLOOR_2);
                break;

            case GALE_CMD.SHOCK_WAVE_STUN:
                LeanTween.delayedCall(0.01f, _ShockWaveCallback); // giving it the delay to ensure timing order
                break;

            case GALE_CMD.FALL_OFF_SCREEN_DMG:
                PT2.juicer.J_BlinkFlash(_sprite, true, 2f);
                _wait_time = -2f;
                _GoToState(GALE_STATE.HURT);
                break;

            case GALE_CMD.SET_LIGHT_MAX_LVL:
                _SetLampBrightness();
                break;

            case GALE_CMD.EXTINGUISH_LIGHT:
                _EnableLampLight(false, false);
                break;

            case GALE_CMD.EXTINGUISH_LIGHT_SILENT:
                _EnableLampLight(false, true);
                break;

            case GALE_CMD.GALE_KAIN:
                _kain_protection = true;
                break;

            case GALE_CMD.GALE_ALL_BRIGHT:
                _sprite.material = PT2.light_eng.palette_swap_always_bright;
                _sprite_palette.color = Color.white;
                break;

            case GALE_CMD.DISPLAY_ITEM:
                // level is truncated by the cast, so 3.9 selects index 3. It must be a valid index
                // into all_item_sprites.
                _item_sprite.sprite = PT2.sprite_lib.all_item_sprites[(int)level];
                _ItemSpriteOperations(ITEM_SPRITE_OP.DISPLAY_OVER_HEAD);
                break;

            case GALE_CMD.STOP_DISPLAY_ITEM:
                _ItemSpriteOperations(ITEM_SPRITE_OP.DISAPPEAR_SHRINK);
                break;

            case GALE_CMD.UNSTICK_ENEMY_COLLISIONS:
                // Unsticking is skipped when hp is 0 or below, so a defeated character is not
                // moved out of enemies.
                if (PT2.gale_interacter.stats.hp > 0)
                {
                    GL.C_UnstickPlatbox(_platbox, GL.mask_GROUND_LIFTABLE_ENEMY);
                }
                break;

            case GALE_CMD.PREVENT_DOOR_UP_SPAM:
                _prev_door_action_time = level;
                break;

            case GALE_CMD.TOGGLE_GOD_MODE:
                _DEBUG_IS_INVINCIBLE = !_DEBUG_IS_INVINCIBLE;
                // The sound is chosen from the new value of the flag, so the two sounds tell the
                // toggle directions apart.
                PT2.sound_g.PlayGlobalCommonSfx(_DEBUG_IS_INVINCIBLE ? 162 : 163);
                break;

            case GALE_CMD.APPLY_ATK_BUFF:
                _atk_buff_power = 3;
                break;

            case GALE_CMD.STATUS_BUFF_RESETS:
                PT2.gale_interacter.stats.attack_buff = 0f;
                PT2.gale_interacter.stats.stamina_buff = 0f;
                _stored_charge_atk = false;
                _atk_buff_power = 0;

                // All three song timestamps are set to the same -1200 that PANSELO_SONG_RESET
                // applies to just one of them.
                _time_battle_song_played = -1200f;
                _time_panselo_song_played = -1200f;
                _time_phoenix_song_played = -1200f;
                break;

            case GALE_CMD.PANSELO_SONG_RESET:
                _time_panselo_song_played = -1200f;
                break;

            case GALE_CMD.FACE_LEFT:
                _transform.localScale = GL.flipped_x;
                break;

            case GALE_CMD.FACE_RIGHT:
                _transform.localScale = Vector3.one;
                break;

            case GALE_CMD.ACCESS_MESSAGE:
                // Each ACCESS_ command down to TYPE_B_CHARGE follows the same pattern. It flips
                // its flag, writes the new value to the save file under its own key, and plays 224
                // when turned on or 123 when turned off. The save key strings differ from the flag
                // names, so both must be kept in step when changing either.
                ACCESS_MSG_SKIP = !ACCESS_MSG_SKIP;
                PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("ACCESS_MSG_SKIP"), ACCESS_MSG_SKIP);
                PT2.sound_g.PlayGlobalCommonSfx(ACCESS_MSG_SKIP ? 224 : 123, 1f, 1f, 2);
                break;

            case GALE_CMD.ACCESS_ATK_STAMINA:
                ACCESS_ATK_STAMINA = !ACCESS_ATK_STAMINA;
                PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("ACCESS_ATTACKING"), ACCESS_ATK_STAMINA);
                PT2.sound_g.PlayGlobalCommonSfx(ACCESS_ATK_STAMINA ? 224 : 123, 1f, 1f, 2);
                break;

            case GALE_CMD.ACCESS_ENERGY:
                ACCESS_ENERGY_DELAY = !ACCESS_ENERGY_DELAY;
                PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("ACCESS_ENERGY"), ACCESS_ENERGY_DELAY);
                PT2.sound_g.PlayGlobalCommonSfx(ACCESS_ENERGY_DELAY ? 224 : 123, 1f, 1f, 2);
                break;

            case GALE_CMD.ACCESS_INSTANT_EAT:
                ACCESS_INSTANT_EAT = !ACCESS_INSTANT_EAT;
                PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("ACCESS_EATING"), ACCESS_INSTANT_EAT);
                PT2.sound_g.PlayGlobalCommonSfx(ACCESS_INSTANT_EAT ? 224 : 123, 1f, 1f, 2);
                break;

            case GALE_CMD.ACCESS_COMBO_GUARD:
                ACCESS_COMBO_GUARD = !ACCESS_COMBO_GUARD;
                PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("ACCESS_IFRAMES"), ACCESS_COMBO_GUARD);
                PT2.sound_g.PlayGlobalCommonSfx(ACCESS_COMBO_GUARD ? 224 : 123, 1f, 1f, 2);
                break;

            case GALE_CMD.ACCESS_COOKING_HALF:
                ACCESS_COOKING_HALF = !ACCESS_COOKING_HALF;
                PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("ACCESS_COOKING"), ACCESS_COOKING_HALF);
                PT2.sound_g.PlayGlobalCommonSfx(ACCESS_COOKING_HALF ? 224 : 123, 1f, 1f, 2);
                break;

            case GALE_CMD.ACCESS_FISHING_NORM:
                ACCESS_FISHING_NORM = !ACCESS_FISHING_NORM;
                PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("ACCESS_FISHING"), ACCESS_FISHING_NORM);
                PT2.sound_g.PlayGlobalCommonSfx(ACCESS_FISHING_NORM ? 224 : 123, 1f, 1f, 2);
                break;

            case GALE_CMD.ACCESS_BUBBLE_TILT:
                ACCESS_BUBBLE_TILT = !ACCESS_BUBBLE_TILT;
                PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("ACCESS_BUBBLE"), ACCESS_BUBBLE_TILT);
                PT2.sound_g.PlayGlobalCommonSfx(ACCESS_BUBBLE_TILT ? 224 : 123, 1f, 1f, 2);
                break;

            case GALE_CMD.ACCESS_SCREEN_SHAKE:
                ACCESS_SCREEN_SHAKE = !ACCESS_SCREEN_SHAKE;
                PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("ACCESS_SHAKE"), ACCESS_SCREEN_SHAKE);
                PT2.sound_g.PlayGlobalCommonSfx(ACCESS_SCREEN_SHAKE ? 224 : 123, 1f, 1f, 2);
                break;

            case GALE_CMD.ACCESS_NO_DMG_DEGRADE:
                ACCESS_NO_DMG_DEGRADE = !ACCESS_NO_DMG_DEGRADE;
                PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("ACCESS_DMG_DGE"), ACCESS_NO_DMG_DEGRADE);
                PT2.sound_g.PlayGlobalCommonSfx(ACCESS_NO_DMG_DEGRADE ? 224 : 123, 1f, 1f, 2);
                break;

            case GALE_CMD.ACCESS_TYPE_B_CHARGE:
                ACCESS_TYPE_B_CHARGE = !ACCESS_TYPE_B_CHARGE;
                PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("ACCESS_TYPE_B"), ACCESS_TYPE_B_CHARGE);
                PT2.sound_g.PlayGlobalCommonSfx(ACCESS_TYPE_B_CHARGE ? 224 : 123, 1f, 1f, 2);
                break;

            case GALE_CMD.HALF_HEAL:
                // Health is raised to half of max_hp only if it is below that, and it is never
                // lowered. For example, with max 10, hp 2 becomes 5 and hp 6 stays 6.
                if (PT2.gale_interacter.stats.hp < (PT2.gale_interacter.stats.max_hp / 2))
                {
                    PT2.gale_interacter.stats.hp = (PT2.gale_interacter.stats.max_hp / 2);
                    PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp);
                }
                break;

            case GALE_CMD.RESET_SPRITE:
                _sprite_palette.color = Color.white;
                break;
        }
    }
    #endregion

    #region // TEMPORARY STATES
    private void _STATE_BounceRepelled()
    {
        // _wait_time_alt measures time spent repelled. InformGaleOfJumpRxn preserves it across its
        // state changes, and once it passes 1.5 the next repel becomes a free bounce.
        _wait_time_alt += Time.deltaTime;
        // Landing ends the state only after a short 0.05 grace period, so the ground the character
        // just bounced off does not end it at once.
        if (_wait_time > 0.05f)
        {
            if (_mover2.collision_info.below)
            {
                _GoToState(GALE_STATE.DEFAULT);
            }
        }

        // If still airborne after 2, the state hands over to the normal in-air state.
        if (_wait_time > 2f)
        {
            _GoToState(GALE_STATE.IN_AIR);
        }
    }

    private void _STATE_BounceFreeLimited()
    {
        // Jump is forced to count as held, so the shared in-air logic treats this bounce as a full
        // held jump.
        _control.JUMP_HELD = true;
        _STATE_InAir();
    }
    #endregion

    public void InformGaleOfJumpRxn(GALE_JUMP_RXN rxn, Vector3 gales_bounce_velocity)
    {
        // The value is saved here and restored at the end, so any reset of _wait_time_alt during
        // the state changes below is undone. The repelled-time total then carries over from bounce
        // to bounce.
        float time = _wait_time_alt;
        switch (rxn)
        {
            case GALE_JUMP_RXN.NOTHING:
                break;

            case GALE_JUMP_RXN.BOUNCE_FREE:
                // This guard keeps repeated BOUNCE_FREE reports from restarting the freeze state
                // each time.
                if (StateFn != _STATE_FreezeB4BounceFree)
                {
                    _GoToState(GALE_STATE.FREEZE_B4_BOUNCE_FREE);
                }
                break;

            case GALE_JUMP_RXN.BOUNCE_FREE_LIMITED:
                _override_gale_vy = gales_bounce_velocity.y;
                _GoToState(GALE_STATE.BOUNCE_FREE_LIMITED);
                _anim.SetInteger(anim_state, 2);
                break;

            case GALE_JUMP_RXN.BOUNCE_REPELLED:
                // Repelled time builds up across bounces. Once it passes 1.5, this reaction is
                // turned into a free bounce through a recursive call, which saves and restores the
                // same value.
                if (_wait_time_alt > 1.5f)
                {
                    InformGaleOfJumpRxn(GALE_JUMP_RXN.BOUNCE_FREE, gales_bounce_velocity);
                }
                else
                {
                    _override_gale_vy = gales_bounce_velocity.y;
                    velocity.x = gales_bounce_velocity.x;
                    _GoToState(GALE_STATE.BOUNCE_REPELLED);
                }
                break;

            case GALE_JUMP_RXN.RECEIVE_INJURY:
                // Landing on something harmful is sent through the normal hurt path as a fixed
                // 5-damage hit.
                var attack_result = new Hurtbox.AttackResult();
                attack_result.atk_status = Hitbox.ATK_STATUS.HURT_RECEIVED;
                attack_result.final_damage_transferred = 5;
                ReceiveAttackResult(attack_result);
                // The bounce velocity is set after the hurt result is processed, so it is what the
                // character moves with afterwards.
                _override_gale_vy = gales_bounce_velocity.y;
                velocity.x = gales_bounce_velocity.x;
                break;
        }
        _wait_time_alt = time;
    }
}
