/*
 * Turns incoming messages into effects on the player character: InformStringEvent takes text
 * messages and InformEvent takes integer ids. Both mainly change the animator's anim integer, play
 * sounds, spawn particles, arm hitboxes with computed damage, and switch state through _GoToState.
 * The cooking messages work as a set. They move and swap _item_sprite frame by frame, reading
 * sizes and item ids from _cook_interface, and they depend on earlier cases leaving rotation and
 * sprite in place for later ones. The swing cases share _last_swing_time and _dmg_dropoff across
 * calls, so their damage depends on how recently the previous swing arrived. DebugCommand is a
 * separate switch of numbered test commands.
 */
using UnityEngine;

public partial class GaleLogicOne : MonoBehaviour, IGaleScript, IOwnHurtbox, IOwnHitbox, IScriptActionMoveable, IMessageInterface
{
    /// <summary>
    /// Messages are handled in two tiers. A message beginning with "play_anim" carries its own
    /// animator id. Anything else is matched exactly against the switch, and an unmatched message
    /// falls through to the default sound case.
    /// </summary>
    public void InformStringEvent(string message)
    {
        // This test runs before the switch, so no switch case may begin with "play_anim". For
        // example, "play_anim$12" splits into ["play_anim", "12"] and sets the anim integer to 12.
        // The message must contain a '$' followed by an integer, or split[1] or int.Parse throws.
        if (message.StartsWith("play_anim"))
        {
            string[] split = message.Split('$');
            int anim_id = int.Parse(split[1]);
            _anim.SetInteger(GL.anim, anim_id);
        }
        else
        {
            switch(message)
            {
                case "play_idle":
                {
                    _anim.SetInteger(GL.anim, 0);
                    break;
                }
                case "grab_whiff":
                {
                    // A grab that hits nothing hands off to _CheckForHugs instead of ending the
                    // grab here.
                    _CheckForHugs();
                    break;
                }
                case "play_water_float":
                {
                    _anim.SetInteger(GL.anim, 36);
                    break;
                }
                case "start_swim_dash":
                {
                    // The dust or water particle spawns 0.75 units below the character and points
                    // the way the character faces. The facing comes from the sign of localScale.x,
                    // the same test that picks the velocity sign below.
                    PT2.sound_g.PlayGlobalCommonSfx(184, 1, GL.M_RandomPitch(1f, 0.1f));
                    _EmitDustOrWaterParticle(0f, -0.75f, transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT, 4);
                    // The dash speed is 1.5 times the run cap, signed by facing. With max_vx_run
                    // at 8, velocity.x becomes 12 facing right or -12 facing left.
                    if(transform.localScale.x > 0)
                    {
                        velocity.x = 1.5f*max_vx_run;
                    }
                    else
                    {
                        velocity.x = -1.5f*max_vx_run;
                    }
                    // The value 1 records that the dash has started, and slow_swim_dash moves it
                    // to 2, so code reading _misc_count can tell the two phases apart.
                    _misc_count = 1;
                    break;
                }
                case "slow_swim_dash":
                {
                    _misc_count = 2;
                    break;
                }
                case "hover_flare":
                {
                    // The flash intensity is capped at 7. A level maximum of 10 gives 7, and a
                    // level maximum of 4 stays at 4.
                    float burst_intensi = Mathf.Min(LevelBuildLogic.gales_max_light_intensity, 7f);
                    // The light burst is placed 2 units below the character, and the rocket hitbox
                    // is armed in the same event so the flash and the hit coincide.
                    PT2.juicer.J_BurstLight2((Color32)GL.C_HexToColor("fff568"), new Vector3(_transform.position.x, _transform.position.y-2f, 0f), 0.6f, 0f, burst_intensi, -2f, 6f, LeanTweenType.easeOutQuad, null);
                    _hitbox_rocket.Activate(0.25f);
                    break;
                }
                case "hover_loop":
                {
                    // Each of the loop messages below only swaps the anim integer to the id named
                    // in its case, so the animator moves from a one-shot intro into its looping
                    // clip.
                    _anim.SetInteger(GL.anim, 68);
                    break;
                }
                case "hover_carry_loop":
                {
                    _anim.SetInteger(GL.anim, 69);
                    break;
                }
                case "play_eat_loop":
                {
                    _anim.SetInteger(GL.anim, 87);
                    break;
                }
                case "play_drink_loop":
                {
                    _anim.SetInteger(GL.anim, 34);
                    break;
                }
                case "play_eat_box_loop":
                {
                    _anim.SetInteger(GL.anim, 85);
                    break;
                }
                case "play_present_loop":
                {
                    _anim.SetInteger(GL.anim, 118);
                    break;
                }
                case "eat_box_sound":
                {
                    PT2.sound_g.PlayGlobalCommonSfx(131, 1f, GL.M_RandomPitch(1f, 0.1f), 1);
                    break;
                }
                case "nod_sfx":
                {
                    PT2.sound_g.PlayCommonSfx(229, _transform.position, 1f, 0f, 1.3f);
                    break;
                }
                case "pull_out_item_to_cook":
                {
                    // Starts the cooking sequence by taking the item sprite out. The numbered
                    // position cases further down then place that sprite on each frame.
                    _ItemSpriteOperations(ITEM_SPRITE_OP.TAKE_OUT_TO_COOK);
                    break;
                }
                case "poof_fail":
                {
                    // On failure the item sprite becomes the failure item's graphic. It is found
                    // through the item definition's graphic_id, which indexes all_item_sprites.
                    // The rotation reset undoes the 36-degree turns added by the 57e to 57i cases.
                    _item_sprite.sprite = PT2.sprite_lib.all_item_sprites[DB.ITEM_DEFS[_cook_interface._created_item_ID_on_failure].graphic_id];
                    PT2.juicer.J_LingeringSmoke(_item_sprite.transform.position, 1f, 1f, 5f, GL.black_color);
                    _item_sprite.transform.localEulerAngles = Vector3.zero;
                    PT2.juicer.J_ScaleSineWobble(_item_sprite.transform, 0.25f, 0.5f, 2);

                    PT2.sound_g.PlayCommonSfx(208, _transform.position, 1f, 0f, 1f);
                    break;
                }
                case "put_tool_away_sfx":
                {
                    PT2.sound_g.PlayCommonSfx(173, _transform.position, 1f, 0f, 1f);
                    break;
                }
                case "pan_success":
                {
                    // Post-cook placement is used here because the sprite now shows the finished
                    // item. Its height therefore comes from successful_cooked_item_size rather
                    // than from the raw ingredient's radius.
                    _SetItemSpritePosForCooking(12.5f, 6.5f, true);

                    PT2.sound_g.PlayCommonSfx(209, _transform.position, 1f, 0f, 1f);
                    _item_sprite.transform.localEulerAngles = Vector3.zero;
                    // The sprite swap mirrors poof_fail but reads _created_item_ID_on_success. It
                    // happens after the rotation reset so the new graphic appears upright.
                    _item_sprite.sprite = PT2.sprite_lib.all_item_sprites[DB.ITEM_DEFS[_cook_interface._created_item_ID_on_success].graphic_id];
                    PT2.juicer.J_ScaleSineWobble(_item_sprite.transform, 0.25f, 0.5f, 2);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _item_sprite.transform.position, 1, Vector2.one, DIRECTION.UP, GL.white_color);
                    break;
                }
                case "good_job_cooking":
                {
                    // Sound 212 plays when the mediocre flag is set or when the cooked item's id
                    // equals the success id, meaning cooking did not turn it into a different
                    // item. Only a cook that changed the item plays 210. Either way the sprite
                    // then shrinks away.
                    if(_cook_interface._play_mediocre_sfx || _cook_interface._item_ID_being_cooked == _cook_interface._created_item_ID_on_success)
                    {
                        PT2.sound_g.PlayGlobalCommonSfx(212, 1f, 1f, 2);
                    }
                    else
                    {
                        PT2.sound_g.PlayGlobalCommonSfx(210, 1f, 1f, 2);
                    }
                    _ItemSpriteOperations(ITEM_SPRITE_OP.DISAPPEAR_SHRINK);
                    break;
                }
                case "fancy_pan_anim":
                {
                    // Once the cook reports it is almost finished, no new flourish is picked, so
                    // the current animation runs on toward the end of cooking.
                    if(_cook_interface.AlmostFinished())
                    {
                        break;
                    }
                    // Random.value above 0.6 picks 90, about 40 percent of the time, and otherwise
                    // 91. The normalized time is then forced to 0 so the chosen clip starts from
                    // its beginning.
                    _anim.SetInteger(GL.anim, UnityEngine.Random.value > 0.6f ? 90 : 91);
                    _anim.ForceStateNormalizedTime(0f);
                    break;
                }
                // Each code-named case matches one frame of a cooking animation and places the
                // item sprite at that frame's pixel offset. For 56f with an item radius of 0.5,
                // the sprite lands at (18.5/16, 2.5/16 - 0.5 + 0.5), which is (1.15625, 0.15625).
                case "56f":
                {
                    _SetItemSpritePosForCooking(18.5f, 2.5f);
                    break;
                }
                case "56g":
                {
                    _SetItemSpritePosForCooking(19.5f, 3.5f);
                    break;
                }
                case "56h":
                {
                    _SetItemSpritePosForCooking(18.5f, 2.5f);
                    break;
                }
                case "56i":
                {
                    _SetItemSpritePosForCooking(16.5f, 1.5f);
                    break;
                }
                case "57a":
                {
                    _SetItemSpritePosForCooking(19.5f, 3.5f);
                    break;
                }
                case "57b":
                {
                    _SetItemSpritePosForCooking(18.5f, 2.5f);
                    // This frame also plays a sound, so the audio lines up with that pose.
                    PT2.sound_g.PlayCommonSfx(207, _transform.position, 1f, 0f, 1.4f);
                    break;
                }
                case "57c":
                case "57d":
                {
                    _SetItemSpritePosForCooking(17.5f, 2.5f);
                    break;
                }
                case "57e":
                {
                    _SetItemSpritePosForCooking(17.5f, 7.5f);
                    // Cases 57e to 57i each add 36 degrees on top of the current z angle. Arriving
                    // in order, the five frames turn the item 180 degrees. 57j keeps that final
                    // angle, and poof_fail or pan_success zero it again.
                    _item_sprite.transform.localEulerAngles = new Vector3(0f, 0f, _item_sprite.transform.localEulerAngles.z + 36f);
                    break;
                }
                case "57f":
                {
                    _SetItemSpritePosForCooking(19.5f, 12.5f);
                    _item_sprite.transform.localEulerAngles = new Vector3(0f, 0f, _item_sprite.transform.localEulerAngles.z + 36f);
                    break;
                }
                case "57g":
                {
                    _SetItemSpritePosForCooking(19.5f, 13.5f);
                    _item_sprite.transform.localEulerAngles = new Vector3(0f, 0f, _item_sprite.transform.localEulerAngles.z + 36f);
                    break;
                }
                case "57h":
                {
                    _SetItemSpritePosForCooking(19.5f, 10.5f);
                    _item_sprite.transform.localEulerAngles = new Vector3(0f, 0f, _item_sprite.transform.localEulerAngles.z + 36f);
                    break;
                }
                case "57i":
                {
                    _SetItemSpritePosForCooking(19.5f, 5.5f);
                    _item_sprite.transform.localEulerAngles = new Vector3(0f, 0f, _item_sprite.transform.localEulerAngles.z + 36f);
                    break;
                }
                case "57j":
                {
                    _SetItemSpritePosForCooking(19.5f, 2.5f);
                    break;
                }
                case "58a":
                {
                    _SetItemSpritePosForCooking(19.5f, 3.5f);
                    break;
                }
                case "58b":
                {
                    _SetItemSpritePosForCooking(18.5f, 3.5f);
                    break;
                }
                // These three frames share one offset, so a single body serves all of them.
                case "58c":
                case "58d":
                case "58e":
                {
                    _SetItemSpritePosForCooking(16.5f, 3.5f);
                    break;
                }
                case "58f":
                {
                    _SetItemSpritePosForCooking(15.5f, 3.5f);
                    break;
                }
                case "58g":
                {
                    _SetItemSpritePosForCooking(14.5f, 4.5f);
                    break;
                }
                case "58h":
                {
                    _SetItemSpritePosForCooking(15.5f, 3.5f);
                    break;
                }
                case "58i":
                {
                    _SetItemSpritePosForCooking(15.5f, 2.5f);
                    // A sound plays on this frame of the pan sequence together with the position
                    // change.
                    PT2.sound_g.PlayCommonSfx(211, _transform.position, 1f, 0f, 1f);
                    break;
                }
                case "58j":
                {
                    _SetItemSpritePosForCooking(15.5f, 3.5f);
                    break;
                }
                case "58k":
                {
                    _SetItemSpritePosForCooking(14.5f, 3.5f);
                    break;
                } 
                case "58l":
                {
                    _SetItemSpritePosForCooking(13.5f, 3.5f);
                    break;
                }
                case "58m":
                {
                    _SetItemSpritePosForCooking(14.5f, 3.5f);
                    break;
                }
                case "58n":
                {
                    _SetItemSpritePosForCooking(15.5f, 2.5f);
                    break;
                }
                case "58o":
                {
                    _SetItemSpritePosForCooking(18.5f, 3.5f);
                    break;
                }
                case "58p":
                {
                    _SetItemSpritePosForCooking(18.5f, 3.5f);
                    break;
                }
                case "58q":
                {
                    _SetItemSpritePosForCooking(19.5f, 2.5f);
                    break;
                }
                case "59a":
                {
                    _SetItemSpritePosForCooking(19.5f, 3.5f);
                    break;
                }
                case "59b":
                {
                    _SetItemSpritePosForCooking(18.5f, 3.5f);
                    break;
                }
                case "59c":
                {
                    _SetItemSpritePosForCooking(16.5f, 3.5f);
                    break;
                }
                case "59d":
                {
                    _SetItemSpritePosForCooking(12.5f, 5.5f);
                    break;
                } 
                case "59e":
                {
                    // From 59e onward the final argument is true, so these frames size the offset
                    // by the finished item rather than the ingredient being cooked.
                    _SetItemSpritePosForCooking(12.5f, 6.5f, true);
                    break;
                }
                case "59o":
                {
                    _SetItemSpritePosForCooking(16.5f, 5.5f, true);
                    break;
                }
                case "59p":
                {
                    _SetItemSpritePosForCooking(19.5f, 2.5f, true);
                    break;
                }
                case "59q":
                {
                    _SetItemSpritePosForCooking(19.5f, 3.5f, true);
                    break;
                }
                case "59s":
                {
                    _SetItemSpritePosForCooking(18.5f, 3.5f, true);
                    PT2.sound_g.PlayCommonSfx(34, _transform.position, 1f, 0f, 1f);
                    // This frame moves the item, plays a sound and starts the shrink-away, which
                    // ends the visible item for this sequence.
                    _ItemSpriteOperations(ITEM_SPRITE_OP.DISAPPEAR_SHRINK);
                    break;
                }
                case "59t":
                {
                    _SetItemSpritePosForCooking(16.5f, 3.5f, true);
                    break;
                }
                case "59u":
                {
                    _SetItemSpritePosForCooking(15.5f, 4.5f, true);
                    PT2.sound_g.PlayCommonSfx(34, _transform.position, 1f, 0f, 1f);
                    break;
                }
                case "59v":
                {
                    _SetItemSpritePosForCooking(18.5f, 3.5f, true);
                    break;
                }
                case "lisa_hug1":
                {
                    // The hug messages below only set the anim integer, each to its own id,
                    // chaining the hug animation into its next clip.
                    _anim.SetInteger(GL.anim, 124);
                    break;
                }
                case "lisa_hug2":
                {
                    _anim.SetInteger(GL.anim, 132);
                    break;
                }
                case "bart_hug1":
                {
                    _anim.SetInteger(GL.anim, 131);
                    break;
                }
                default:
                {
                    // Any message without a case here, including a misspelt one, is handed to the
                    // sound player as a sound name at the character's position rather than being
                    // ignored. New message names therefore need their own case, or they will be
                    // treated as sounds.
                    PT2.sound_g.PlayUncommonSfx(message, _transform.position, 1f, 0f, 1f);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Turns pixel offsets into local units at 16 pixels per unit, then shifts y by -0.5 plus a
    /// size taken from the cook interface: the ingredient's radius, or the finished item's size
    /// when use_post_cook_setting is true. For example, (12.5, 6.5, true) with a size of 0.75 gives
    /// x 0.78125 and y 0.40625 - 0.5 + 0.75 = 0.65625. Because the position is local, the offset
    /// follows the parent of the sprite.
    /// </summary>
    void _SetItemSpritePosForCooking(float offset_x_in_pixels, float offset_y_in_pixels, bool use_post_cook_setting = false)
    {
        if(use_post_cook_setting)
        {
            _item_sprite.transform.localPosition = new Vector3(offset_x_in_pixels/16f, (offset_y_in_pixels/16f) - 0.5f + _cook_interface.successful_cooked_item_size, 0f);
        }
        else
        {
            _item_sprite.transform.localPosition = new Vector3(offset_x_in_pixels/16f, (offset_y_in_pixels/16f) - 0.5f + _cook_interface._item_being_cookeds_radius, 0f);
        }
    }
    /// <summary>
    /// Ids are compared against the private EVENTS values cast to int, so senders must pass those
    /// raw numbers. An id with no case, such as 13, does nothing because the switch has no default.
    /// </summary>
    public void InformEvent(int event_id)
    {
        switch(event_id)
        {
            case (int)EVENTS.RESET_IMMEDIATE :
            {
                // This knocked-out guard also appears in the attack-end cases. It keeps a late
                // event from pulling the character out of the knocked-out state.
                if(StateFn == _STATE_KnockedOutOnFloor)
                {
                    break;
                }
                // When there is no ground collision below, the character goes to an airborne
                // state: the leaping one while sprinting, the plain one otherwise. With ground
                // below it returns to the default state.
                if(_mover2.collision_info.below == false)
                {
                    if(_is_sprinting)
                    {
                        _GoToState(GALE_STATE.IN_AIR_LEAPING_STATE);
                    }
                    else
                    {
                        _GoToState(GALE_STATE.IN_AIR);
                    }
                }
                else
                {
                    _GoToState(GALE_STATE.DEFAULT);
                }
                break;
            }
            case (int)EVENTS.FOOTSTEP:
            {
                // The three footstep events pass 0.5 for walking, 0.9 for sprinting and 1 for the
                // high step to _PerformFootstep, each with a randomized pitch.
                _PerformFootstep(0.5f, GL.M_RandomPitch(1f, 0.15f));
                break;
            }
            case (int)EVENTS.FOOTSTEP_SPRINT:
            {
                _PerformFootstep(0.9f, GL.M_RandomPitch(1f, 0.15f));
                break;
            }
            case (int)EVENTS.FOOTSTEP_HIGH:
            {
                // The high step adds two clouds 0.75 units below the character: one rising, and
                // one pushed opposite the facing, so facing right sends it LEFT.
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(transform.position.x, transform.position.y-0.75f, 0f), -1, 0.7f*Vector2.one, DIRECTION.UP, "ffffff");
                if(transform.localScale.x > 0)
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(transform.position.x, transform.position.y-0.75f, 0f), -1, 0.7f*Vector2.one, DIRECTION.LEFT, "ffffff");
                }
                else
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(transform.position.x, transform.position.y-0.75f, 0f), -1, 0.7f*Vector2.one, DIRECTION.RIGHT, "ffffff");
                }
                
                // The high step uses a higher base pitch, 1.1, with a narrower spread, 0.05, than
                // the plain footsteps.
                _PerformFootstep(1f, GL.M_RandomPitch(1.1f, 0.05f));
                break;
            }
            case (int)EVENTS.JET_PUFF:
            {
                // The same puff sound is pitched around 1.2 while the vertical axis is positive
                // and around 0.8 otherwise. DASH_PUFF below uses it again at 0.6.
                if(_control.UP_DOWN_AXIS > 0)//looking up
                {
                    PT2.sound_g.PlayGlobalCommonSfx(110, 1f, GL.M_RandomPitch(1.2f, 0.075f));
                }
                else
                {
                    PT2.sound_g.PlayGlobalCommonSfx(110, 1f, GL.M_RandomPitch(0.8f, 0.075f));
                }
                break;
            }
            case (int)EVENTS.DASH_PUFF:
            {
                PT2.sound_g.PlayGlobalCommonSfx(110, 1f, GL.M_RandomPitch(0.6f, 0.075f));
                break;
            }
            case (int)EVENTS.CURVED_NEW_ANIM:
            {
                _anim.SetInteger(GL.anim, 50);
                break;
            }
            case (int)EVENTS.END_CURVED_NEW_ANIM:
            {
                _anim.SetInteger(GL.anim, 57);
                break;
            }
            case (int)EVENTS.GRAB_ITEM:
            {
                PT2.sound_g.PlayGlobalCommonSfx(228, 1f, GL.M_RandomPitch(1f, 0.1f));
                // The lifted object is released with a push of 14 horizontally, signed by facing,
                // and 6 upward. Facing right gives (14, 6) and facing left gives (-14, 6).
                _liftable_mover.BreakConnection(new Vector2(transform.localScale.x > 0 ? 14f : -14f, 6f), true);
                break;
            }
            case (int)EVENTS.LEAP_SND:
            {
                PT2.sound_g.PlayGlobalCommonSfx(183, 1, 1f, 2);
                break;
            }
            case (int)EVENTS.SLIDE_SWITCH_NORMALSND:
            {
                PT2.sound_g.PlayGlobalCommonSfx(139, 1, 1f, 2);
                break;
            }
            case (int)EVENTS.GRAB_NODSND:
            {
                PT2.sound_g.PlayGlobalCommonSfx(229, 1, 1f, 2);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y-0.8f, 0f), -1, new Vector2(0.6f, 0.6f), DIRECTION.NONE, "ffffff");
                break;
            }
            case (int)EVENTS.GRAB_WHIFFTSND:
            {
                PT2.sound_g.PlayGlobalCommonSfx(245, 1, 1f, 2);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y-0.8f, 0f), -1, new Vector2(0.6f, 0.6f), DIRECTION.NONE, "ffffff");
                break;
            }
            case (int)EVENTS.HITTABLE_BAT_SWING:
            {
                if(_transform.localScale.x > 0)
                {
                    // The knockback angle is mirrored by facing: 45 degrees when facing right, 135
                    // when facing left. The same pattern recurs for the air, charged and whirl
                    // hitboxes.
                    _hitbox_front.attack_stats.knock_back_angle = 45;
                }
                else
                {
                    _hitbox_front.attack_stats.knock_back_angle = 135;
                }
                // A gap of more than 1.5 seconds since the last swing clears _dmg_dropoff, so a
                // fresh swing deals full damage. _last_swing_time is updated afterwards, so the
                // gap is always measured between swing events.
                if(Time.time - _last_swing_time > 1.5f)
                {
                    _dmg_dropoff = 0;
                }
                // Damage is base minus dropoff plus buff. With base 3, dropoff 1 and buff 0 a
                // swing deals 2, and after a pause of more than 1.5 seconds it deals 3.
                _hitbox_front.attack_stats.damage_amount = _base_bat_power-_dmg_dropoff+_atk_buff_power;
                _hitbox_front.Activate(0.1f);
                _last_swing_time = Time.time;
                break;
            }
            case (int)EVENTS.ATTACK_END:
            {
                if(StateFn == _STATE_KnockedOutOnFloor)
                {
                    break;
                }
                // The end of a swing opens the window for the next attack. An attack queued during
                // the swing is used at once: a held button goes to charging, and otherwise the
                // next attack in the sequence starts.
                _can_now_do_next_atk = true;
                if(_queued_up_next_atk_early)
                {
                    if(_control.ATTACK_HELD)
                    {
                        _GoToState(GALE_STATE.ATK_HOLD_CHARGE);
                    }
                    else
                    {
                        _DoSuccessiveAtk();
                    }
                }
                break;
            }
            case (int)EVENTS.GROUND_SLAM_END:
            {
                if(StateFn == _STATE_KnockedOutOnFloor)
                {
                    break;
                }
                // When ACCESS_TYPE_B_CHARGE is true, a held button alone does not start charging
                // after a slam; only an attack queued early leads onward. Without it, a held
                // button charges even when nothing was queued. When neither applies, both branches
                // return to the default state.
                if(ACCESS_TYPE_B_CHARGE)
                {
                    if(_queued_up_next_atk_early)
                    {
                        if(_control.ATTACK_HELD)
                        {
                            _GoToState(GALE_STATE.ATK_HOLD_CHARGE);
                        }
                        else
                        {
                            _DoSuccessiveAtk();
                        }
                        break;
                    }
                    _GoToState(GALE_STATE.DEFAULT);
                }
                else
                {
                    if(_control.ATTACK_HELD)
                    {
                        _GoToState(GALE_STATE.ATK_HOLD_CHARGE);
                        break;
                    }
                    if(_queued_up_next_atk_early)
                    {
                        if(_control.ATTACK_HELD)
                        {
                            _GoToState(GALE_STATE.ATK_HOLD_CHARGE);
                        }
                        else
                        {
                            _DoSuccessiveAtk();
                        }
                        break;
                    }
                    _GoToState(GALE_STATE.DEFAULT);
                }
                break;
            }
            case (int)EVENTS.HITTABLE_BAT_SWING_AIR :
            {
                if(_transform.localScale.x > 0)
                {
                    _hitbox_air.attack_stats.knock_back_angle = 45;
                }
                else
                {
                    _hitbox_air.attack_stats.knock_back_angle = 135;
                }
                
                // An air swing costs 1.2 times the normal attack stamina and plays its sound at a
                // raised pitch of about 1.3.
                PT2.sound_g.PlayGlobalCommonSfx(4, 1f, GL.M_RandomPitch(1.3f, 0.1f), 1);
                _UseUpStamina(STAMINA_ATTACK_COST * 1.2f, ACCESS_ATK_STAMINA);

                // The leap aerial attack adds 4 to damage and other air swings add 2. With base 3
                // and buff 1 these give 8 and 6.
                if(StateFn == _STATE_LeapAerialAttack)
                {
                    _hitbox_air.attack_stats.damage_amount = _base_bat_power+_atk_buff_power+4;
                }
                else
                {
                    _hitbox_air.attack_stats.damage_amount = _base_bat_power+_atk_buff_power+2;
                }
                _hitbox_air.Activate(0.1f);
                // Clearing _discrete_rocket_press here drops any rocket press recorded before the
                // swing, so it is not acted on afterwards. The tempest attack does the same.
                _discrete_rocket_press = false;
                break;
            }
            case (int)EVENTS.LEAP_ATTACK_END :
            {
                if(StateFn == _STATE_KnockedOutOnFloor)
                {
                    break;
                }
                // As in RESET_IMMEDIATE, sprinting picks the leaping airborne state when the leap
                // attack ends.
                if(_is_sprinting)
                {
                    _GoToState(GALE_STATE.IN_AIR_LEAPING_STATE);
                }
                else
                {
                    _GoToState(GALE_STATE.IN_AIR);
                }
                break;
            }
            case (int)EVENTS.HIGH_PIERCE:
            {
                if(_transform.localScale.x > 0)
                {
                    _hitbox_charged.attack_stats.knock_back_angle = 45;
                }
                else
                {
                    _hitbox_charged.attack_stats.knock_back_angle = 135;
                }
                // The charged hit deals buff plus double of (base + 1). With base 3 and buff 1
                // that is 1 + 8 = 9. _stored_charge_atk is cleared so the stored charge is used
                // only once.
                _hitbox_charged.attack_stats.damage_amount = _atk_buff_power + (_base_bat_power+1)*2;
                _hitbox_charged.Activate(0.1f);
                _stored_charge_atk = false;
                // Facing right, one cloud goes behind the character at -0.35 and two go ahead at
                // +1.35 and +2.35. Eight cyan lingering particles fly at random angles between 10
                // and 45 degrees. The left-facing branch mirrors all offsets and uses angles
                // between 135 and 170.
                if(transform.localScale.x > 0)
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x-0.35f, _transform.position.y-0.625f, 0f), -1, 0.7f*Vector2.one, DIRECTION.LEFT, GL.white_color);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x+1.35f, _transform.position.y-0.625f, 0f), -1, 0.7f*Vector2.one, DIRECTION.RIGHT, GL.white_color);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x+2.35f, _transform.position.y-0.625f, 0f), -1, 0.7f*Vector2.one, DIRECTION.RIGHT, GL.white_color);
                    for(int i = 0; i < 8; i++)
                    {
                        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x-0.5f+2f*Random.value, _transform.position.y-1f+1.5f*Random.value, 0f), 2, GL.M_AngleToVector2(10f+35f*Random.value, 3f), DIRECTION.NONE, GL.cyan_color);
                    }
                }
                else
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x+0.35f, _transform.position.y-0.625f, 0f), -1, 0.7f*Vector2.one, DIRECTION.RIGHT, GL.white_color);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x-1.35f, _transform.position.y-0.625f, 0f), -1, 0.7f*Vector2.one, DIRECTION.LEFT, GL.white_color);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x-2.35f, _transform.position.y-0.625f, 0f), -1, 0.7f*Vector2.one, DIRECTION.LEFT, GL.white_color);
                    for(int i = 0; i < 8; i++)
                    {
                        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x+0.5f-2f*Random.value, _transform.position.y-1f+1.5f*Random.value, 0f), 2, GL.M_AngleToVector2(135f+35f*Random.value, 3f), DIRECTION.NONE, GL.cyan_color);
                    }
                }
                break;
            }
            case (int)EVENTS.TEMPEST_ATTACK:
            {
                PT2.sound_g.PlayGlobalCommonSfx(200, 1f, 1f, 2);
                if(_transform.localScale.x > 0)
                {
                    _hitbox_whirl1.attack_stats.knock_back_angle = 40;
                }
                else
                {
                    _hitbox_whirl1.attack_stats.knock_back_angle = 140;
                }
                _stored_charge_atk = false;
                // Whirl damage is double of (base + 1), minus 4, plus buff, plus 1 while
                // sprinting. With base 3, buff 0 and sprinting, that is 8 - 4 + 0 + 1 = 5. The
                // knockback angles here are 40 and 140 rather than 45 and 135.
                _hitbox_whirl1.attack_stats.damage_amount = (_base_bat_power+1)*2-4+_atk_buff_power + (_is_sprinting ? 1 : 0);
                _hitbox_whirl1.Activate(0.1f);
                _discrete_rocket_press = false;

                // The three clouds sit above, ahead of and below the character on its facing side,
                // pointing UP, outward and DOWN. Each direction also gets eight cyan lingering
                // particles.
                if(_transform.localScale.x > 0)
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x+1f, _transform.position.y+1.5f, 0f), -1, 0.7f*Vector2.one, DIRECTION.UP, GL.white_color);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x+2f, _transform.position.y, 0f), -1, 0.7f*Vector2.one, DIRECTION.RIGHT, GL.white_color);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x+1f, _transform.position.y-1.5f, 0f), -1, 0.7f*Vector2.one, DIRECTION.DOWN, GL.white_color);
                    for(int i = 0; i < 8; i++)
                    {
                        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x-0.5f+2f*Random.value, _transform.position.y-1f+1.5f*Random.value, 0f), 2, GL.M_AngleToVector2(10f+35f*Random.value, 3f), DIRECTION.NONE, "00ffff");
                    }
                }
                else
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x-1f, _transform.position.y+1.5f, 0f), -1, 0.7f*Vector2.one, DIRECTION.UP, GL.white_color);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x-2f, _transform.position.y, 0f), -1, 0.7f*Vector2.one, DIRECTION.LEFT, GL.white_color);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x-1f, _transform.position.y-1.5f, 0f), -1, 0.7f*Vector2.one, DIRECTION.DOWN, GL.white_color);
                    for(int i = 0; i < 8; i++)
                    {
                        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x+0.5f-2f*Random.value, _transform.position.y-1f+1.5f*Random.value, 0f), 2, GL.M_AngleToVector2(135f+35f*Random.value, 3f), DIRECTION.NONE, "00ffff");
                    }
                }
                break;
            }
            case (int)EVENTS.TEMPEST_ATTACK_END:
            {
                // The second whirl hit is mirrored relative to TEMPEST_ATTACK. Facing right gives
                // 140 degrees, and its clouds and particles appear on the side behind the
                // character, while damage uses the same formula as the first hit.
                if(_transform.localScale.x > 0)
                {
                    _hitbox_whirl2.attack_stats.knock_back_angle = 140;
                }
                else
                {
                    _hitbox_whirl2.attack_stats.knock_back_angle = 40;
                }
                _hitbox_whirl2.attack_stats.damage_amount = (_base_bat_power+1)*2-4+_atk_buff_power + (_is_sprinting ? 1 : 0);
                _hitbox_whirl2.Activate(0.1f);
                if(_transform.localScale.x > 0)
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x-1f, _transform.position.y+1.5f, 0f), -1, 0.7f*Vector2.one, DIRECTION.UP, GL.white_color);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x-2f, _transform.position.y, 0f), -1, 0.7f*Vector2.one, DIRECTION.LEFT, GL.white_color);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x-1f, _transform.position.y-1.5f, 0f), -1, 0.7f*Vector2.one, DIRECTION.DOWN, GL.white_color);
                    for(int i = 0; i < 8; i++)
                    {
                        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x+0.5f-2f*Random.value, _transform.position.y-1f+1.5f*Random.value, 0f), 2, GL.M_AngleToVector2(135f+35f*Random.value, 3f), DIRECTION.NONE, "00ffff");
                    }
                }
                else
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x+1f, _transform.position.y+1.5f, 0f), -1, 0.7f*Vector2.one, DIRECTION.UP, GL.white_color);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x+2f, _transform.position.y, 0f), -1, 0.7f*Vector2.one, DIRECTION.RIGHT, GL.white_color);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x+1f, _transform.position.y-1.5f, 0f), -1, 0.7f*Vector2.one, DIRECTION.DOWN, GL.white_color);
                    for(int i = 0; i < 8; i++)
                    {
                        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x-0.5f+2f*Random.value, _transform.position.y-1f+1.5f*Random.value, 0f), 2, GL.M_AngleToVector2(10f+35f*Random.value, 3f), DIRECTION.NONE, "00ffff");
                    }
                }
                break;
            }
            case (int)EVENTS.SHOOT_KOBOLD_GUN :
            {
                // Firing is handed entirely to _ShootKoboldGun.
                _ShootKoboldGun();
                break;
            }
        }
    }
    #region DEBUG
    /// <summary>
    /// Numbered test commands 0 to 7. Command 3 does nothing, and any other number is ignored
    /// because there is no default case.
    /// </summary>
    public void DebugCommand(int debug_cmd)
    {
        switch(debug_cmd)
        {
            case 0:
            {
                // Commands 0 and 1 swap the sprite's material between two palette-swap materials
                // held by the light engine.
                _sprite.material = PT2.light_eng.palette_swap_adaptive_group;
                break;
            }
            case 1:
            {
                _sprite.material = PT2.light_eng.palette_swap_always_bright;
                break;
            }
            case 2:
            {
                _GoToState(GALE_STATE.MAP_MODE);
                break;
            }
            case 3:
            {
                break;
            }
            case 4:
            {
                // Each assignment replaces the one before it, so only the final sortingLayerID
                // assignment remains in effect after this case.
                _sprite.sortingLayerName = "fg_tiles";
                _sprite.sortingLayerName = "bg_tiles";
                _sprite.sortingLayerName = "game_objects";
                _sprite.sortingLayerName = "back_parallax";
                _sprite.sortingLayerName = "fg_effects";
                _sprite.sortingLayerName = "front_parallax";
                _sprite.sortingLayerName = "ui_elements";
                _sprite.sortingLayerName = "text";
                _sprite.sortingLayerID = GL.sort_layer_game_objects;
                break;
            }
            case 5:
            {
                // Commands 5 and 6 set the shared lift_power stat to 4 and 7.
                PT2.gale_interacter.stats.lift_power = 4f;
                break;
            }
            case 6:
            {
                PT2.gale_interacter.stats.lift_power = 7f;
                break;
            }
            case 7:
            {
                _SetHitboxConfiguration(4);
                break;
            }
        }
    }
    #endregion
    /// <summary>
    /// These values must match the integers sent to InformEvent. Ids 0 to 12 are movement and sound
    /// events, 100 to 107 are attack events and 150 fires the gun. The numbers in between are
    /// unused, so new events should take a free number rather than reuse one.
    /// </summary>
    private enum EVENTS{RESET_IMMEDIATE = 0, FOOTSTEP = 1, FOOTSTEP_SPRINT = 2, FOOTSTEP_HIGH = 3, JET_PUFF = 4, DASH_PUFF = 5,
    CURVED_NEW_ANIM = 6, END_CURVED_NEW_ANIM = 7, GRAB_ITEM = 8, LEAP_SND = 9, SLIDE_SWITCH_NORMALSND = 10, GRAB_NODSND = 11, GRAB_WHIFFTSND = 12,
    HITTABLE_BAT_SWING = 100, ATTACK_END = 101, GROUND_SLAM_END = 102, HITTABLE_BAT_SWING_AIR = 103, LEAP_ATTACK_END = 104, HIGH_PIERCE = 105,
    TEMPEST_ATTACK = 106, TEMPEST_ATTACK_END = 107, SHOOT_KOBOLD_GUN = 150};
}
