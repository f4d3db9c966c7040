/*
 * Handles Gale's side of combat and scripted control. The two attack callbacks are the core.
 * InformAttackResult reacts to hits Gale lands, adding headbutt rebounds, damage drop-off and hit
 * counters. ReceiveAttackResult runs incoming hits through a fixed pipeline: early rejection,
 * damage scaling, combo guard, HP loss, death, immunity tags, feedback effects, then knockback or
 * affliction states. The SA_ methods let cutscene scripts move, face and animate Gale, while the
 * query methods report state and unlocked options to other systems. EnableAbilitiesBasedOnInv sets
 * the DEBUG_CAN_ and ACCESS_ flags that the combat code reads.
 */
using UnityEngine;
using System;
using Rewired;
using FullInspector;

public partial class GaleLogicOne : MonoBehaviour, IGaleScript, IOwnHurtbox, IOwnHitbox, IScriptActionMoveable, IMessageInterface
{
    #region Interface_Methods
    /// <summary>
    /// Called after one of Gale's own hitboxes connects; branches on the current state function, so
    /// the same result is handled differently per move.
    /// </summary>
    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
        // The headbutt branch returns early, so it never reaches the flame smoke at the end of the
        // method.
        if(StateFn == _STATE_Headbutt)
        {
			// A dmg_to_limb of -1 skips the rebound entirely, so no recoil hitbox, particles or
			// sound are produced.
			if(attack_result.dmg_to_limb == -1) //hit some IBouncable surface
				return;
            //
            Hitbox.AttackStat bump_result_as = DB.AT_map["p1_gale_headbutt_rebound"];
            // The rebound angle is mirrored by facing. Facing right (positive x scale) knocks back
            // at 150 degrees, facing left at 30, which sends the push back toward Gale's rear.
            bump_result_as.knock_back_angle = _transform.localScale.x > 0f ? 150f : 30f;
            // Spawns a short-lived (0.1 second) half-unit hitbox at Gale's position using the
            // rebound stat, oriented against the enemy team.
            PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position, 0.5f * Vector2.one, bump_result_as, null, Hitbox.TEAM_ORIENTATION.ENEMY);
            // The stars burst is placed 0.75 units ahead of Gale in the facing direction, roughly
            // where the headbutt connected.
            Vector3 stars_fx_pos = new Vector3((_transform.position.x + (_transform.localScale.x > 0f ? 0.75f : -0.75f)), _transform.position.y, 0f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, stars_fx_pos, 0, Vector2.zero, DIRECTION.RIGHT, null, false);
            PT2.sound_g.PlayGlobalCommonSfx(112, 1f, GL.M_RandomPitch(1f, 0.1f));
            return;
        }
        else if(StateFn == _STATE_AttackForward)
        {
            // _dmg_dropoff counts consecutive forward-attack hits and is capped at 2. Hits one,
            // two and three give 1, 2, 2. With ACCESS_NO_DMG_DEGRADE it is held at 0.
            if (ACCESS_NO_DMG_DEGRADE)
                _dmg_dropoff = 0;
            else
            {
                ++_dmg_dropoff;
                if (_dmg_dropoff > 2)
                    _dmg_dropoff = 2;
            }
            // Hit counters in the save file only advance when the collision was against a hurtbox
            // layer; which counter depends on which hitbox is currently enabled.
            if (attack_result.collided_layer_mask == GL.mask_HURTBOX)
            {
                if (_hitbox_front.isActiveAndEnabled)
                    PT2.save_file.IncreaseGeneralInts(SaveFile.SAVE_ENUMS.QUICK_HITS, 1);
                else if (_hitbox_charged.isActiveAndEnabled)
                    PT2.save_file.IncreaseGeneralInts(SaveFile.SAVE_ENUMS.CHARGED_HITS, 1);
            }
        }
        else if(StateFn == _STATE_AerialAttack || StateFn == _STATE_LeapAerialAttack)
        {
            // Same counting for aerial attacks: the plain air hitbox counts as a quick hit, either
            // whirl hitbox as a charged hit.
            if (attack_result.collided_layer_mask == GL.mask_HURTBOX)
            {
                if (_hitbox_air.isActiveAndEnabled)
                    PT2.save_file.IncreaseGeneralInts(SaveFile.SAVE_ENUMS.QUICK_HITS, 1);
                else if (_hitbox_whirl1.isActiveAndEnabled || _hitbox_whirl2.isActiveAndEnabled)
                    PT2.save_file.IncreaseGeneralInts(SaveFile.SAVE_ENUMS.CHARGED_HITS, 1);
            }
        }
        //
        if(attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
            PT2.juicer.J_LingeringSmoke(_hitbox_rocket.transform.position, 1f, 1f, 5f, GL.black_color, false);
    }
    /// <summary>
    /// Immune tags are queued in the order they are added. Every entry uses the same 2-second
    /// delay, so the front of the queue is always the next one to expire.
    /// </summary>
    void _ScheduleImmunityRemoval(string new_immune_tag)
    {
        //add the tag at the end of the queue
        _immune_tags_queue.Enqueue(new_immune_tag);
        // Each call schedules its own expiration, so duplicate tags are queued and removed once
        // per add.
        LeanTween.delayedCall(2f, _ImmuneTagExpiration);
    }
    /// <summary>
    /// Relies on the FIFO pairing with _ScheduleImmunityRemoval; dequeuing an empty queue would
    /// throw, so this must only run from those scheduled calls.
    /// </summary>
    void _ImmuneTagExpiration()
    {
        //remove the tag at the front of the queue
        _hurtbox.IMMUNE_TAG_remove(_immune_tags_queue.Dequeue());
    }
    /// <summary>
    /// Shifts the four-slot hit-time history, records now as the latest hit, and reports whether
    /// too many hits landed within 2 seconds.
    /// </summary>
    bool _GettingComboed()
    {
        // Shifting oldest-first is required; overwriting _last_time_struck_1 first would lose the
        // value the other slots need.
        _last_time_struck_4 = _last_time_struck_3;
        _last_time_struck_3 = _last_time_struck_2;
        _last_time_struck_2 = _last_time_struck_1;
        _last_time_struck_1 = Time.time;
        
        // With combo guard, three hits inside 2 seconds count as a combo, otherwise four. Example:
        // hits at 10.0, 10.6 and 11.2 give 11.2 - 10.0 = 1.2, which is under 2 and so a combo
        // under the guard.
        if(ACCESS_COMBO_GUARD)
            return _last_time_struck_1 - _last_time_struck_3 < 2f;
        else
            return _last_time_struck_1 - _last_time_struck_4 < 2f;
    }
    /// <summary>
    /// Cancels in-progress actions by turning off the head hitbox, hiding the aim reticule and
    /// shrinking away the held item sprite. Sound and wobble are optional extras.
    /// </summary>
    void _MoveCancelations(bool play_putaway_sfx = false, bool wobble_gale = false)
    {
        if(play_putaway_sfx)
            PT2.sound_g.PlayGlobalCommonSfx(173, 1f, 1f, 2);
        if(wobble_gale)
            PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.4f, 0.1f, 2, LeanTweenType.linear);
        //
        _hitbox_head.Deactivate(0f);
        _aim_reticule_trans.gameObject.SetActive(false);
        _ItemSpriteOperations(ITEM_SPRITE_OP.DISAPPEAR_SHRINK);
    }
    /// <summary>
    /// Returns true only on the death path; every other path, including hits that were applied,
    /// returns false.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) //returns whether an attack was successful or not (was there no result?)
    {
        // These early returns reject the hit before any damage, history update or effect; cutscene
        // direction also blocks all hits.
        if (StateFn == _STATE_MapWalking || StateFn == _STATE_Drowning)
            return false;
        if (PT2.director.is_directing)
            return false;
        if (StateFn == _STATE_Cooking || StateFn == _STATE_CookingRecovery)
            return false;
        // While combo-devoured, only attacks carrying the COMBOES effect get through.
        if (StateFn == _STATE_ComboedDevoured && !attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.COMBOES))
            return false;
        //
        if (_DEBUG_IS_INVINCIBLE)
            return false;
        //
        float normalized_force = Mathf.Clamp(attack_result.knock_back.magnitude / 20f, 0f, 1f);
        //
        bool is_wind = attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.WIND_PUSH);
        //
        if (attack_result.atk_immune_tag == "gale_bomb")
            attack_result.final_damage_transferred = Mathf.RoundToInt(attack_result.final_damage_transferred / 1.95f);
        // Subtracting 10 can push damage to zero or below; later steps treat values of 0 or less
        // as no visible damage.
        if (attack_result.atk_immune_tag == "gale_missile")
            attack_result.final_damage_transferred -= 10;
        // Blocking while ducking requires the unlock and positive damage. It halves knockback and
        // lowers damage by 3 but never below 1, so 2 becomes 1 and 10 becomes 7.
        bool success_block = false;
        //
        if (DEBUG_CAN_ULT_DEFEND && attack_result.final_damage_transferred > 0 && StateFn == _STATE_Ducking)
        {
            //
            success_block = true;
            attack_result.knock_back *= 0.5f;
            //
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 2, Vector2.one, DIRECTION.NONE, GL.yellow_color);
            PT2.item_gen.DisplaySymbol(new Vector3(0.875f, -1.35f, 0f), DamageNumberLogic.SYMBOL.BLOCK_SHIELD, DamageNumberLogic.DISPLAY_STYLE.HOVER, _transform).MOD_SetGoalScaleSize(1f);
            PT2.item_gen.DisplaySymbol(new Vector3(-0.875f, -1.35f, 0f), DamageNumberLogic.SYMBOL.BLOCK_SHIELD, DamageNumberLogic.DISPLAY_STYLE.HOVER, _transform).MOD_SetGoalScaleSize(1f);
            PT2.sound_g.PlayCommonSfx(241, _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
            //
            attack_result.final_damage_transferred = Mathf.Max(1, attack_result.final_damage_transferred - 3);
        }
        //deal w/ combos
		bool is_combo_attack = attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.COMBOES);
        // Non-combo attacks are refused during i-frames, and only they update the hit history, so
        // COMBOES attacks neither trigger nor feed the combo guard.
        if(!is_combo_attack)
        {
            // i_frames is set here and only read as a positive count; it is lowered elsewhere.
            if(i_frames > 0)
                return false;
            if(_GettingComboed())
            {
                // On a detected combo the hit is discarded, 100 i-frames are granted, and the
                // history is zeroed so the next hit starts a fresh count.
                i_frames = 100;
                PT2.juicer.J_BlinkFlash(_sprite, true, 2f, LeanTweenType.linear);
			    _last_time_struck_1 = _last_time_struck_2 = _last_time_struck_3 = _last_time_struck_4 = 0f;
                return false;
            }
        }
        //reduce damage from hits
        bool was_hit_2_atks_ago = _last_time_struck_1 - _last_time_struck_2 < 2f;
        bool was_hit_3_atks_ago = _last_time_struck_1 - _last_time_struck_3 < 2f;
        if(was_hit_3_atks_ago)
            attack_result.final_damage_transferred = Mathf.RoundToInt(attack_result.final_damage_transferred * 0.6f);
        else if(was_hit_2_atks_ago)
            attack_result.final_damage_transferred = Mathf.RoundToInt(attack_result.final_damage_transferred * 0.8f);
        //do basic combat effects
		if(!is_wind)
		{
			// Pure wind pushes skip HP loss and the damage number but still get knockback below.
			// Negative damage here would raise HP, since there is no lower bound before
			// subtraction.
			PT2.gale_interacter.stats.hp -= attack_result.final_damage_transferred;
			// _blood_ring_timer is reset to -2 on every non-wind hit.
			_blood_ring_timer = -2f;
			if(PT2.gale_interacter.stats.hp < 0)
				PT2.gale_interacter.stats.hp = 0;
			// HP is clamped at 0 before the heart display is refreshed, so the HUD never shows a
			// negative value.
			PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp);
			PT2.gale_interacter.DisplayNumAboveHead(attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.GALE_DAMAGE, is_combo_attack);
		}
        //do death
        if(PT2.gale_interacter.stats.hp == 0 && !_DEBUG_IS_INVINCIBLE)
        {
            // Death stops the pipeline, so no immunity tag, flash or knockback is applied to the
            // killing hit.
            PT2.sound_g.PlayGlobalCommonSfx(169, 1f, 1f, 2);
            if(_kain_protection)
            {
                // With _kain_protection the backup state is entered instead of dying, with both
                // wait timers set to -100.
                _GoToState(GALE_STATE.KAIN_BACKUP);
                _wait_time = _wait_time_alt = -100f;
            }
            else
                _GoToState(GALE_STATE.DYING);
            return true;
        }
        //register immunity
        if(!string.IsNullOrEmpty(attack_result.atk_immune_tag))
        {
            // The tag is added to the hurtbox now and removed 2 seconds later, so repeat hits
            // sharing that tag are ignored for that window.
            _hurtbox.IMMUNE_TAG_add(attack_result.atk_immune_tag);
            _ScheduleImmunityRemoval(attack_result.atk_immune_tag);
        }
        //flash red
		if(!is_wind && attack_result.final_damage_transferred > 0)
		{
            // Hitstop and red flash only happen for real damage. The flash length grows with
            // damage above 5, capped at 25 extra points, scaled by STAMINA_ACTION_LIMIT.
            PT2.director.ActionPause(0.05f);
            float delay_time = 0.2f + 1.8f * (Mathf.Clamp(attack_result.final_damage_transferred - 5, 0, 25) / STAMINA_ACTION_LIMIT);
			PT2.juicer.J_BCFlashAdvanced(_sprite, true, Color.red, Color.white, delay_time, 4);
            if(attack_result.final_damage_transferred > 1) //because even if o damage dealt, only a little damage is weird
            {
                // Screen haze scales with damage up to 28. For 14 damage, delta 0.5 gives alpha
                // 0.6, fade-in 0.25 and fade-out 0.25 seconds.
                float delta = attack_result.final_damage_transferred / 28f;
                if(delta > 1f) { delta = 1f; }
                float haze_alpha = 0.2f + 0.8f * delta;
                float haze_in_time = 0.15f + 0.2f * delta;
                float haze_out_time = 0.05f + 0.4f * delta;
                PT2.screen_covers.HazeScreen("ff0000", haze_alpha, haze_in_time, haze_out_time);
            }
		}
		//cam shake
        if(attack_result.knock_back != Vector2.zero)
        	PT2.camera_control.ActionShake(0.1f + 0.4f * normalized_force, 0.05f + 0.2f * normalized_force, 2);
        //sound
        if(_curr_state_enum != GALE_STATE.COMBOED_EATENED)
        {
            if(attack_result.atk_immune_tag == "headbutt")
                PT2.sound_g.PlayCommonSfx(168, _transform.position, 0.85f, 0f, GL.M_RandomPitch(1f, 0.05f), 0.25f);
            else
            {
                // The hit sound index steps up with damage: 5 or less picks the base index, 6 to
                // 15 the next, over 15 the one after. Example: 10 damage picks 181.
                int hit_sfx_index = 180
                                    + (attack_result.final_damage_transferred > 5 ? 1 : 0)
                                    + (attack_result.final_damage_transferred > 15 ? 1 : 0);
                // A blocked light hit plays no hit sound, since the block sound has already
                // played.
                if(!success_block || hit_sfx_index != 180)
                    PT2.sound_g.PlayCommonSfx(hit_sfx_index, _transform.position, 0.85f, 0f, GL.M_RandomPitch(1f, 0.05f));
            }
        }
        //control effects
        if((string.IsNullOrEmpty(attack_result.side_effects)))
        {
        	// With no side effects, any nonzero knockback puts Gale into a timed hurt or
        	// headbutt-stun state with knockback as velocity. Force 0.5 gives a hurt time of 2.2.
        	if(attack_result.knock_back != Vector2.zero && _curr_state_enum != GALE_STATE.COMBOED_EATENED)
        	{
                if(attack_result.atk_immune_tag == "headbutt")
                    _GoToState(GALE_STATE.HEADBUTT_STUN, -1.45f);
                else
                    _GoToState(GALE_STATE.HURT, -(0.4f + 3.6f * normalized_force));
				velocity = attack_result.knock_back;
            }
        }
        else
        {
            //cancel active states like slashing, dashing, or leaping w/ startup lag since we are afflicted with paralysis
            _MoveCancelations(false);
        	// side_effects is expected as "NAME,seconds", for example "STUN,1.5". A missing second
        	// field or a non-numeric duration throws here.
        	string[] afflictions = attack_result.side_effects.Split(',');
        	string active_aff = afflictions[0];
        	float aff_time = float.Parse(afflictions[1]);
            if(active_aff == "STUN")
            {
                // _freeze_immunity_time gives a 2-second grace period after an item absorbed an
                // affliction, shared by stun and tie effects.
                bool can_apply_para = Time.time - _freeze_immunity_time >= 2f;
                bool freeze_immuned = PT2.save_file.QL_EvaluateExpression("ITEM_HAVE_COUNT,109,1");
                bool turtle_wax_immuned = PT2.save_file.QL_EvaluateExpression("ITEM_HAVE_COUNT,137,1");
                // When stun is blocked, Gale only takes a 1-second hurt. An item is consumed only
                // if the grace period has expired, and the item checked by freeze_immuned is
                // preferred when both are held.
                if(!can_apply_para
                || freeze_immuned
                || turtle_wax_immuned)
                {
                    if(can_apply_para) //freeze or turtle wax immunity
                    {
                        // The translated message is a format string that receives the consumed
                        // item's name.
                        string msg_of = DB.TRANSLATE_map["ITEM_FRIED"];
                        if(freeze_immuned)
                        {
                            PT2.save_file.RemoveItemToolOrStatusIdFromInventory(109, 1); //consume the item
                            msg_of = string.Format(msg_of, DB.ITEM_DEFS[109].item_name);
                        }
                        else
                        {
                            PT2.save_file.RemoveItemToolOrStatusIdFromInventory(137, 1); //consume the item
                            msg_of = string.Format(msg_of, DB.ITEM_DEFS[137].item_name);
                        }
                        
                        PT2.display_messages.DisplayMessage(msg_of, DisplayMessagesLogic.MSG_TYPE.GALE_MINUS_STATUS);
                        // Starting the grace period here means a second stun within 2 seconds is
                        // shrugged off without using another item.
                        _freeze_immunity_time = Time.time;
                    }
                    _GoToState(GALE_STATE.HURT, -1f);
                }
                else
                {
                    _GoToState(GALE_STATE.PARALYZED);
                    // Both wait timers hold the negative affliction duration, the convention used
                    // for timed states.
                    _wait_time = _wait_time_alt = -aff_time;
                }
				velocity = attack_result.knock_back;
            }
            else if(active_aff == "TIED")
            {
                // Tying follows the same pattern as stun, with its own item and the shared grace
                // timer.
                bool can_apply_tied = Time.time - _freeze_immunity_time >= 2f;
                bool oil_immuned = PT2.save_file.QL_EvaluateExpression("ITEM_HAVE_COUNT,136,1");
                if(!can_apply_tied || oil_immuned)
                {
                    if(can_apply_tied) //oil immunity
                    {
                        PT2.save_file.RemoveItemToolOrStatusIdFromInventory(136, 1); //consume the item
                        string msg_of = DB.TRANSLATE_map["USED_OIL"];
                        PT2.sound_g.PlayCommonSfx(227, transform.position, 1f, 0f, 1.2f, 0.22f);
                        msg_of = string.Format(msg_of, DB.ITEM_DEFS[136].item_name);
                        PT2.display_messages.DisplayMessage(msg_of, DisplayMessagesLogic.MSG_TYPE.GALE_MINUS_STATUS);
                        _freeze_immunity_time = Time.time;
                    }
                    _GoToState(GALE_STATE.HURT, -1f);
                }
                else
                {
                    // Being tied again while already tied does not restart the tie; it falls back
                    // to a force-scaled hurt.
                    if(StateFn != _STATE_TiedUp)
                    {
                        _GoToState(GALE_STATE.TIED_UP);
                        _wait_time = _wait_time_alt = -aff_time;
                    }
                    else
                        _GoToState(GALE_STATE.HURT, -(0.4f + 3.6f * normalized_force));
				
                }
                velocity = attack_result.knock_back;
            }
			else if(active_aff == "THROW") //throw
			{
				_GoToState(GALE_STATE.HURT, -(0.4f + 3.6f * normalized_force));
				velocity = attack_result.knock_back;
                // The THROW duration field is read as the damage to apply on landing, truncated to
                // an int, so "THROW,7.9" stores 7.
                _dmg_upon_landing = (int)aff_time;
			}
        }
        //invincibility chance
		if(attack_result.atk_class == Hitbox.ATK_CLASS.BODY)
		{
			// Body-class hits retag Gale as injured and reset the counters used to restore the tag
			// later.
			tag = GL.tag_player_injured;
			_restore_tag_from_injury = true;
			_injury_timer = 0f;
			_restore_tag_counter = 0;
		}
        return false;
    }
    /// <summary>
    /// Scripted movement goes through the collision mover rather than the transform, so collisions
    /// still apply.
    /// </summary>
    public void SA_Move(Vector3 displacement)
    {
        _mover2.Move(displacement);
    }
    public void SA_SetSpeed(bool change_x, bool change_y, float vx, float vy)
    {
        if(change_x)
            velocity.x = vx;
        if(change_y)
            velocity.y = vy;
        // Zero vy clears leap momentum, fall time and the alternate wait timer. The check looks at
        // vy even when change_y is false.
        if(vy == 0.0f)//clear leap momentum if need be
        {
            _wait_time_alt = 0;
            momentum = Vector3.zero;
            _fall_time = 0f;
        }
    }
    /// <summary>
    /// Director control only interrupts walking toward an NPC; other states are left alone.
    /// </summary>
    public void SA_SubmitToDirectorControl(bool submitting)
    {
        if(submitting && StateFn == _STATE_MoveToSpeakWithNpc)
            _GoToState(GALE_STATE.DEFAULT);
    }
    public Transform SA_GetTransform()
    {
        return _transform;
    }
    /// <summary>
    /// Each javelin request advances a round-robin index first. With 3 javelins and index 2, the
    /// next call returns javelin 0.
    /// </summary>
    public GameObject GetGaleObject(GALE_OBJ_REQ gale_obj_request = GALE_OBJ_REQ.GAME_OBJ) //responds to the Give system to let it know what item to pass
    {
        switch(gale_obj_request)
        {
            case GALE_OBJ_REQ.GAME_OBJ:
                return gameObject;
            case GALE_OBJ_REQ.HURTBOX_GAME_OBJ:
                return _hurtbox.gameObject;
            case GALE_OBJ_REQ.P1_JAVELIN_TOOL:
                // The modulo keeps the index within _my_javelins; an empty array would divide by
                // zero.
                _my_javelin_index = (_my_javelin_index + 1) % _my_javelins.Length;
                return _my_javelins[_my_javelin_index].gameObject;
            case GALE_OBJ_REQ.ITEM_SPRITE:
                return _item_sprite.gameObject;
            default: return null;
        }
    }
    public Vector3 SA_GetSpeed()
    {
        return velocity;
    }
    public bool SA_Query(ScriptActionQuery query)
    {
        // IS_ON_GROUND is the only query answered; every other query returns false.
        switch(query)
        {
            case ScriptActionQuery.IS_ON_GROUND:
                return _mover2.collision_info.below;
        }
        return false;
    }
    public void SA_SetFacing(FACING_BEHAVIOR facing)
    {
        // Anything other than FACE_RIGHT flips Gale left, including any other facing values.
        if(facing == FACING_BEHAVIOR.FACE_RIGHT)
            _transform.localScale = Vector3.one;
        else
            _transform.localScale = GL.flipped_x;
    }
    public void SA_Animate(string anim_string, float anim_speed)
    {
        int anim_index = 0; //placeholder of course, will make sure this is correct below
        // Maps script animation names to the animator's integer state; an unknown name throws
        // rather than leaving the animation unchanged.
        switch(anim_string)
        {
            case "idle":
                // Choosing idle also resets fall time.
                _fall_time = 0f;
                anim_index = 0; break;
            case "jump":
                anim_index = 2; break;
            case "walk":
                anim_index = 59; break;
            case "run": //default / in air(?)
                anim_index = 1; break;
            case "sprint":
                anim_index = 21; break;
            case "run_back":
                anim_index = 52; break;
            case "run_front":
                anim_index = 51; break;
            case "map_walk_down":
                anim_index = 29; break;
            case "head_carress":
                anim_index = 54; break;
            case "presenting":
                anim_index = 62; break;
            case "fall":
                anim_index = 3; break;
            case "tied_up":
                anim_index = 117; break;
            case "carry_run":
                anim_index = 22; break;
            case "smile":
                anim_index = 126; break;
            default: throw new System.Exception("SA_Animate: anim_string requested of Gale did not exist! Culprit: " + anim_string);
        }
        //stop looping sfx
        PT2.sound_g.StopGaleLoopingSfx();
        //
        if(anim_speed >= 0)
            _anim.speed = anim_speed;
        // A negative anim_speed keeps the current animator speed; only the state index changes.
        _anim.SetInteger(anim_state, anim_index);
    }
    #region Additional_Interface
    public Transform GetTransform()
	{
		return _transform;
	}
	public LiftableMover GetLiftableMover()
	{
		return _liftable_mover;
	}
    /// <summary>
    /// Returns the most recent flute note, or a space meaning no note. Notes older than
    /// expiration_time, default 0.1 seconds, count as none.
    /// </summary>
    public char GetLastSpheralisNote(float expiration_time = 0.10f)
    {
        if(DEBUG_PLAYING_FLUTE || _curr_song == null)
            return ' ';
        if(Time.time - _time_of_last_note > expiration_time)
            return ' ';
        //else
        if(_curr_song.Length > 0)
        {
            // The song buffer is trimmed to its last character, so later calls see only the newest
            // note.
            if(_curr_song.Length > 1)
	            _curr_song = _curr_song.Substring(_curr_song.Length - 1);
	        return _curr_song[0];
        }
        return ' ';
    }
    #endregion
    #region Query_Related_Methods
    /// <summary>
    /// Every handled query returns inside the switch; reaching the throw means the enum value has
    /// no case yet.
    /// </summary>
    public bool QueryStatus(GALE_QUERY_STATUS query)
    {
        switch(query)
        {
            case GALE_QUERY_STATUS.ON_GROUND:
                return _mover2.collision_info.below;
            case GALE_QUERY_STATUS.IN_PAIN:
                return StateFn == _STATE_Hurt;
            case GALE_QUERY_STATUS.IS_ALIVE:
                return PT2.gale_interacter.stats.hp > 0;
            case GALE_QUERY_STATUS.IS_TIED_UP:
                return StateFn == _STATE_TiedUp;
            case GALE_QUERY_STATUS.IS_COOKING:
                return (StateFn == _STATE_Cooking || StateFn == _STATE_CookingRecovery);
            case GALE_QUERY_STATUS.IS_EATING:
                return StateFn == _STATE_EatOrDrink;
            case GALE_QUERY_STATUS.IS_SLEEPING:
                // Sleeping only counts during _misc_count phases 0 and 2 of the sleep state.
                return StateFn == _STATE_Sleeping && (_misc_count == 0 || _misc_count == 2);
            case GALE_QUERY_STATUS.IS_FISHING:
                return StateFn == _STATE_FishRodCast || StateFn == _STATE_FishRodCharge || StateFn == _STATE_FishRodReeling || StateFn == _STATE_FishCatching;
            case GALE_QUERY_STATUS.IS_FISHING_FIGHTING:
                return StateFn == _STATE_FishRodReeling;
            case GALE_QUERY_STATUS.IS_PLAYING_OCARINA:
                return StateFn == _STATE_OcarinaPlaying;
            case GALE_QUERY_STATUS.IS_CARRYING_LIFTABLE:
                // Carrying requires the liftable mover to be enabled as well as one of the
                // carrying states.
                return _liftable_mover.enabled && (StateFn == _STATE_Carrying || StateFn == _STATE_InAirCarry || StateFn == _STATE_Hovering);
            case GALE_QUERY_STATUS.LURE_IS_FREE:
                return _fish_lure_logic.LureIsFree();
            case GALE_QUERY_STATUS.OUT_OF_STAMINA:
                return PT2.gale_interacter.stats.stamina <= 0f;
            case GALE_QUERY_STATUS.NEARLY_OUT_OF_STAMINA:
                // Nearly out of stamina means stamina is at or below the swim-dash cost.
                return PT2.gale_interacter.stats.stamina <= STAMINA_SWIMDASH_COST;
            case GALE_QUERY_STATUS.IS_COMBO_DEVOURED:
                return StateFn == _STATE_ComboedDevoured;
            case GALE_QUERY_STATUS.IN_WATER:
                return _InWaterState();
            case GALE_QUERY_STATUS.STANDING_ON_OWP:
                return _mover2.PerformLedgeDrop(0.1f, true);
            case GALE_QUERY_STATUS.CAN_SHOW_INTERACT_SIGNS:
                // Interaction signs show in the default state when Gale is not standing on a
                // liftable, and always in map walking.
                return (StateFn == _STATE_Default && !_mover2.collision_info.standing_on_liftable) || StateFn == _STATE_MapWalking;
            case GALE_QUERY_STATUS.IN_MAP_MODE:
                return StateFn == _STATE_MapWalking;
            case GALE_QUERY_STATUS.IS_GOD_MODE:
                return _DEBUG_IS_INVINCIBLE;
            case GALE_QUERY_STATUS.ACCESS_INSTANT_EAT:
                return ACCESS_INSTANT_EAT;
            case GALE_QUERY_STATUS.ACCESS_ATTACK_STAMINA:
                return ACCESS_ATK_STAMINA;
            case GALE_QUERY_STATUS.ACCESS_COMBO_GUARD:
                return ACCESS_COMBO_GUARD;
            case GALE_QUERY_STATUS.ACCESS_COOKING_HALF:
                return ACCESS_COOKING_HALF;
            case GALE_QUERY_STATUS.ACCESS_FISHING_NORM:
                return ACCESS_FISHING_NORM;
            case GALE_QUERY_STATUS.ACCESS_BUBBLE_TILT:
                return ACCESS_BUBBLE_TILT;
            case GALE_QUERY_STATUS.ACCESS_SCREEN_SHAKE:
                return ACCESS_SCREEN_SHAKE;
            case GALE_QUERY_STATUS.ACCESS_MESSAGE:
                return ACCESS_MSG_SKIP;
            case GALE_QUERY_STATUS.ACCESS_ENERGY:
                return ACCESS_ENERGY_DELAY;
            case GALE_QUERY_STATUS.ACCESS_TYPE_B_CHARGE:
                return ACCESS_TYPE_B_CHARGE;
            case GALE_QUERY_STATUS.ACCESS_NO_DMG_DEGRADE:
                return ACCESS_NO_DMG_DEGRADE;
        }
        throw new System.Exception ("Unimplemented Gale Query for GaleLogicOne!");
    }
    public float QueryFloat(GALE_QUERY_FLOAT query)
    {
        switch(query)
        {
            case GALE_QUERY_FLOAT.STANDING_HEIGHT:
                // A fixed value independent of animation or state.
                return 1.4375f; //the height at which my "body" (from feet to torso) is centered w/ the subject below me I'm touching
            case GALE_QUERY_FLOAT.VX:
                return velocity.x;
            case GALE_QUERY_FLOAT.VY:
                return velocity.y;
        }
        throw new System.Exception ("Unimplemented Gale Query for GaleLogicOne!");
    }
    #endregion
    #endregion
    public void ChangeColorsOnly(GALE_PALETTLE_INDEX palette_index, string color_string)
    {
        // Writes one palette color into column 1, at the row given by the palette index, then
        // uploads the texture and switches the sprite to palette 1.
        _copy_texture.SetPixel(1, (int)palette_index, GL.C_HexToColor(color_string, 255));
        _copy_texture.Apply();
        _sprite_palette.SetPalette(_copy_texture, true);
        _sprite_palette.SetPaletteIndex(1);
    }
    public void EnableAbilitiesBasedOnInv(int[] status_inv)
    {
        // Each ability is on only when its fixed status slot holds the matching item id;
        // status_inv needs at least 36 entries.
        DEBUG_CAN_HEADBUTT = (status_inv[6] == 15);
        DEBUG_CAN_SPEED_CHARGE = (status_inv[7] == 16);
        DEBUG_CAN_ENERGY_SPEAR = (status_inv[8] == 17);
        DEBUG_CAN_ULT_DEFEND = (status_inv[9] == 18);
        DEBUG_CAN_STORE_CHARGE = (status_inv[10] == 19);
        DEBUG_CAN_HARPY_WHIRL = (status_inv[11] == 20);
        ACCESS_INSTANT_EAT = PT2.save_file.GetBoolByName("ACCESS_EATING");
        ACCESS_MSG_SKIP = PT2.save_file.GetBoolByName("ACCESS_MSG_SKIP");
        ACCESS_BUBBLE_TILT = PT2.save_file.GetBoolByName("ACCESS_BUBBLE");
        ACCESS_SCREEN_SHAKE = PT2.save_file.GetBoolByName("ACCESS_SHAKE");
        DEBUG_CAN_SWIM = (status_inv[31] == 14);
        DEBUG_CAN_HOVER = (status_inv[32] == 34);
        DEBUG_CAN_COOK_BETTER = (status_inv[33] == 25);
        // The luck multiplier is a static setting on ItemGenerator, so it is shared by every
        // generator, not just this Gale.
        ItemGenerator.luck_multiplier = (status_inv[34] == 26) ? 0.825f : 1f;
        DEBUG_HAS_BLOOD_RING = (status_inv[35] == 27);
        //the followings ones -->'access' types, and are for completing the game
        ACCESS_ATK_STAMINA = PT2.save_file.GetBoolByName("ACCESS_ATTACKING");
        // The combo-guard flag chosen here sets whether _GettingComboed uses the three-hit or
        // four-hit window.
        ACCESS_COMBO_GUARD = PT2.save_file.GetBoolByName("ACCESS_IFRAMES");
        ACCESS_ENERGY_DELAY = PT2.save_file.GetBoolByName("ACCESS_ENERGY");
        ACCESS_COOKING_HALF = PT2.save_file.GetBoolByName("ACCESS_COOKING");
        ACCESS_FISHING_NORM = PT2.save_file.GetBoolByName("ACCESS_FISHING");
        ACCESS_NO_DMG_DEGRADE = PT2.save_file.GetBoolByName("ACCESS_DMG_DGE");
        ACCESS_TYPE_B_CHARGE = PT2.save_file.GetBoolByName("ACCESS_TYPE_B");
    }
}
