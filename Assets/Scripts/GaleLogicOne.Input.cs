/*
 * Reads the player's controls each frame and turns them into at most one action for the character,
 * picked by the current state function StateFn. Most actions end by calling _GoToState and
 * returning, so earlier checks take priority over later ones. For example, a door or ladder
 * interaction pre-empts a jump, and a jump pre-empts grab, tool, sprint and attack input. State
 * shared across frames includes _wait_time, the rocket-press flag with its buffer timer, and the
 * door and ladder-jump timestamps that debounce repeated actions. LateUpdate keeps the lamp parent
 * at the character's position after movement.
 */
using UnityEngine;
using System;
using PT_META_2;
using HydroGame;
using SetBoy;
using UnityStandardAssets._2D;

public partial class GaleLogicOne : MonoBehaviour, IGaleScript, IOwnHurtbox, IOwnHitbox, IScriptActionMoveable, IMessageInterface
{
    #region --UNITY_CALLS--

    private void LateUpdate()
    {
        // Only x and y follow the character; z is always pinned to -3 whatever the character's own
        // z is.
        _lamp_parent_transform.position = new Vector3(_transform.position.x, _transform.position.y, -3f);
    } 
	
	// Update is called once per frame
	void Update () 
    {
        // During directed sequences, menus or pause, no input is processed at all, while
        // LateUpdate still keeps the lamp following.
        if (PT2.director.is_directing == true)
        {
            return;
        }
        else if (PT2.menu.is_active || PT2.game_paused)
        {
            return;
        }

        #region --COMMON_CONTROLS--
        // The camera zoom toggle is the one control handled in every state, before any
        // state-specific branch can return.
        if (_control.CAM_PRESSED)
            PT2.camera_control.ZoomSimple();
        #endregion

        #region --MAP_WALKING--
        // Map walking is handled entirely inside this block, which always returns, so none of the
        // later jump, attack or tool controls run on the map.
        if (StateFn == _STATE_MapWalking)
        {
            // A confirm press on a door-tagged up-interact object starts the interaction and skips
            // the rest of the map-walking checks.
            if (_control.CONFIRM_PRESSED && PT2.gale_interacter._up_interact_object != null && PT2.gale_interacter._up_interact_object.tag == "door")
            {
                _InteractFunnelStart();
                return;
            }
            // On the map a low-stamina sprint press only calls _EnoughStamina(true); its result is
            // not checked and no sprint state is entered here.
            if (_control.SPRINT_PRESSED  && PT2.gale_interacter.stats.stamina < STAMINA_ACTION_LIMIT)
            {
                _EnoughStamina(true);
            }
            if (_control.ALT_TOOL_PRESSED && PT2.save_file.tool_hud_ID == 210)
            {
                // The alternate tool with this HUD tool ID is refused when stamina is within 1 of
                // its maximum or hp is exactly 1. For example, max 100 and stamina 99.5 differ by
                // 0.5, so the press is refused.
                if (Math.Abs(PT2.gale_interacter.stats.max_stamina - PT2.gale_interacter.stats.stamina) < 1 || PT2.gale_interacter.stats.hp == 1)
                {
                    PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("b7b6b6"), 0.5f, 0, LeanTweenType.linear, null, true, 2f);
                    PT2.sound_g.PlayGlobalCommonSfx(115, 1, 1, 2);
                    // The same full-stamina test picks the feedback: a full bar flashes, otherwise
                    // the refusal must be from hp == 1 and a symbol is shown above the head.
                    if (Math.Abs(PT2.gale_interacter.stats.max_stamina - PT2.gale_interacter.stats.stamina) < 1)
                    {
                        PT2.hud_stamina.J_FlashStaminaBar();
                    }
                    else
                    {
                        PT2.gale_interacter.DisplaySymbolAboveHead(DamageNumberLogic.SYMBOL.ZERO, DamageNumberLogic.DISPLAY_STYLE.GALE_DAMAGE);
                    }
                }
                else
                {
                    // On success the effect string is applied, a sound and colour flash play, and
                    // the limit-break cost is charged through _IncurLimitBreakCost.
                    PT2.gale_interacter.Apply_TIDAL_effects("st,50", true);

                    PT2.sound_g.PlayCommonSfx(243, _transform.position, 1f, 0, 1.3f, 0);

                    PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("00ff00"), 0.5f, 0, LeanTweenType.linear, null, true, 1f);
                    _IncurLimitBreakCost();
                }
                return;
            }
            return;
        }
        #endregion

        // Up interactions accept either the d-pad press or the PULSE_UP signal.
        if (_control.DPAD_U_PRESSED || _control.PULSE_UP) 
        {
            
            // Doors and pipes are entered only from the default state, not while standing on a
            // liftable, and only with an up-interact object present.
            if (!_mover2.collision_info.standing_on_liftable && StateFn == _STATE_Default 
            && PT2.gale_interacter._up_interact_object != null)
            {
		        // A 0.75 s debounce applies: after a door action at t=10.0, a press at 10.5
		        // returns, while one at 10.8 proceeds and restamps the time. The stamp is taken
		        // before the tag is checked, so any tag resets the timer.
		        if (Time.time - _prev_door_action_time < 0.75f) 
				{return;}
				else 
				{_prev_door_action_time = Time.time;}

                if (PT2.gale_interacter._up_interact_object.tag == "door") 
                {_InteractFunnelStart();}
                else if (PT2.gale_interacter._up_interact_object.tag == "pipe_UP")
                {_InteractPipeNode(true);}
                // The press is consumed here even when the tag is neither door nor pipe_UP.
                return;
            }
            else if (StateFn == _STATE_Paralyzed)
            {
                PT2.sound_g.PlayGlobalCommonSfx(91, 1f, 1f, 2);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, _transform.position, 0, Vector2.zero, DIRECTION.UP, "00ffff");
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, _transform.position, 0, Vector2.zero, DIRECTION.UP, "00ffff");
                // Each up press while paralyzed adds 0.1 to _wait_time, so five presses add 0.5.
                _wait_time += 0.1f;
            }
            else if (StateFn == _STATE_TiedUp)
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, _transform.position, 0, Vector2.zero, DIRECTION.UP, "00ffff");
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, _transform.position, 0, Vector2.zero, DIRECTION.UP, "00ffff");
                
                PT2.sound_g.PlayGlobalCommonSfx(91, 1f, 1f, 2);
                PT2.juicer.J_ShakeAdvanced(_sprite_transform, Vector3.zero, 0.05f, 0.0625f * 0.5f, 2, false, LeanTweenType.linear, null, 0f, true);
                // Tied-up presses add 0.125 each, a little more than the paralyzed step, and also
                // shake the sprite.
                _wait_time += 0.125f;
            }
        }
		
        // Holding up at 0.75 or more on the axis can latch onto a ladder from grounded, airborne,
        // sprinting, leaping or hovering states.
        if (_control.UP_DOWN_AXIS >= 0.75f) 
        {
            if (StateFn == _STATE_Default || StateFn == _STATE_InAir || StateFn == _STATE_Sprinting 
            || StateFn == _STATE_Leap || StateFn == _STATE_Hovering) 
            {
				// The 0.15 s window after a ladder jump, stamped at the ladder-jump branch below,
				// stops the character from grabbing the same ladder immediately after jumping off
				// it.
				if (Time.time - _prev_ladder_jump_time > 0.15f) 
                {
					int result = GL.E_CornersResideInMaskCheck(_platbox.bounds, Vector2.zero, GL.mask_LADDER);
					// Only the result 15 from the platbox corner check lets the attach continue.
					if (result == 15) 
					{
					    // The ladder collider must also lie under the character's own position
					    // point, not just under the platbox corners.
					    Collider2D ladder_col = Physics2D.OverlapPoint(_transform.position, GL.mask_LADDER);
					    if (ladder_col)
					    {
					        my_ladder = ladder_col.gameObject.GetComponent<MovingLadderLogic>();
					        // The ON_LADDER state is entered even when the collider has no
					        // MovingLadderLogic; attaching the transform happens only when that
					        // component exists.
					        if (my_ladder != null)
					        {my_ladder.AttachToLadder(base.transform);}
					        _GoToState(GALE_STATE.ON_LADDER);
					        return;
					    }
					}
				}
			}
		}

        // Confirm interactions are blocked while the thing wheel is visible, and otherwise consume
        // the press even if the tag matches none of the three cases.
        if (_control.CONFIRM_PRESSED && PT2.gale_interacter._a_interact_object != null)
        {
            if (PT2.thing_wheel.IsVisible()) {return;}
            if (PT2.gale_interacter._a_interact_object.tag == "npc")
            {_InteractWithNpcOrInterestPt();}
            else if (PT2.gale_interacter._a_interact_object.tag == "interest_pt")
            {_InteractWithNpcOrInterestPt();}
            else if (PT2.gale_interacter._a_interact_object.tag == "pipe_A")
            {_InteractPipeNode(false);}
            return;
        }

        if (_control.JUMP_PRESSED) 	
        {
            // Every new jump press clears the rocket flag; only the hover branch further down sets
            // it again.
            _discrete_rocket_press = false;

            bool jump = false;
            bool chain_jump = false;
            bool neutral_jump = false;
            if (StateFn == _STATE_Default || StateFn == _STATE_Sprinting) 
            {
                Vector2 slope_angs = _mover2.GaleScanSlopeAngles();
                // A slope counts as extreme when either scanned angle exceeds 50 and
                // _wait_time_alt is not negative. Angles (60, 55) block the jump.
                bool extreme_slope = (slope_angs.x > 50 || slope_angs.y > 50) && _wait_time_alt >= 0;
                if (extreme_slope)
                {
                    // If either side reads exactly 0 the slope is not treated as extreme, so (60,
                    // 0) still allows a jump.
                    if (slope_angs.x == 0 || slope_angs.y == 0)
                    {
                        extreme_slope = false;
                    }
                }
                if (!extreme_slope)
                {
                    jump = true;
                }
            }
            else if (StateFn == _STATE_ClimbingLadder)  
            {
                // Stamping the time here feeds the 0.15 s ladder re-grab window above.
                _prev_ladder_jump_time = Time.time;
                jump = true;
                chain_jump = true;
                // Jumping off a ladder while holding down or crouch becomes a neutral jump, whose
                // upward velocity is zeroed below so the character just drops.
                if ((_control.DPAD_D_HELD || _control.UP_DOWN_AXIS < -0.75f || _control.CROUCH_HELD))
                {
                    neutral_jump = true;
                }
            }
            else if (StateFn == _STATE_Skidding)    
            {
                // While skidding, holding down tries a ledge drop instead of a jump; if the drop
                // fails, jump stays false and nothing else in this block applies to skidding.
                if (_control.UP_DOWN_AXIS <= -0.9f || _control.CROUCH_HELD)	
                {
                    if (_mover2.PerformLedgeDrop(0.1f, false))
                    {
	                    _GroundImpactDust();
                        PT2.sound_g.PlayGlobalCommonSfx(19, 1, GL.M_RandomPitch(1f, 0.1f), 1);
                        return;
                    }
                }
                else
                {
                    jump = true;
                    chain_jump = true;
                }
            }
            else if (_InWaterState() && _percent_above_water > 0.2f)
            {
                if (StateFn == _STATE_Drowning)
                {
                    return;
                }
                else if (!_EnoughStamina(true)) 
                {
                    return;
                }
                jump = true;
            }
            else if (StateFn == _STATE_SlingshotAiming)
            {
                _MoveCancelations(true, false);
                _GoToState(GALE_STATE.SLINGSHOT_JUST_FIRED);
            }
            else if (StateFn == _STATE_JavelinGetAndHold || StateFn == _STATE_HoldAttackCharge)
            {
                _MoveCancelations(true, true);
                _GoToState(GALE_STATE.DEFAULT);
            }
            else if (StateFn == _STATE_CrossbowAiming)
            {
                _MoveCancelations(true, true);
                // Cancelling the crossbow faces the character along the aim: angles from -90 to 90
                // face right, so 135 flips to face left.
                if (_crossbolt_angle >= -90f && _crossbolt_angle <= 90f)
                {
                    _transform.localScale = Vector3.one;
                }
                else
                {
                    _transform.localScale = GL.flipped_x;
                }
                _GoToState(GALE_STATE.DEFAULT);
            }
            else if (StateFn == _STATE_EatOrDrink)
            {
                _MoveCancelations(true, true);
                _GoToState(GALE_STATE.DEFAULT);
                return;
            }
            else if (DEBUG_CAN_HOVER && _AttemptFlyOutOfAir()) 
            {
                _discrete_rocket_press = true;
                _rocket_buffer_time = 0;
                return;
            }
            else if (StateFn == _STATE_FishRodCharge || StateFn == _STATE_FishRodCast || StateFn == _STATE_FishRodReeling)
            {
                _fish_lure_logic.GoToState(FishLureLogic.LURE_STATE.FADE_TO_INACTIVE);
                _MoveCancelations(true, true);
                _GoToState(GALE_STATE.DEFAULT);
            }
            else if (StateFn == _STATE_OcarinaPlaying || StateFn == _STATE_OcarinaGet)
            {
                _MoveCancelations(true, false);
                _GoToState(GALE_STATE.OCARINA_PUTAWAY);
            }
			else if (StateFn == _STATE_Sleeping)
			{
			    // Sleeping is left with a jump only if _CanExitSleepingState allows it; otherwise
			    // the press is ignored.
			    jump = _CanExitSleepingState();
			    if (jump)
			    {
			        PT2.map_name.FadeOutName();
			        chain_jump = true;
		        }
	            else
	            {
	                return;
	            }
			}
                
            if (jump)
            {
                // Chain jumps, from the ladder, a skid or sleep, may turn to face the stick
                // direction when its magnitude is over 0.09.
                if (chain_jump && Mathf.Abs(_control.LEFT_RIGHT_AXIS) > 0.09f) 
                {
                    _transform.localScale = (_control.LEFT_RIGHT_AXIS > 0) ? Vector3.one : GL.flipped_x;
                }

                // The jump velocity is set first, and the branches below then adjust it: water
                // subtracts 1 and neutral jumps reset it to 0.
                velocity.y = jump_velocity;
                if (_InWaterState())
                {
                    // A water jump costs a flat 14 stamina and also sets a downward momentum of
                    // -4.5.
                    _UseUpStamina(14f, false);
                    PT2.sound_g.PlayGlobalCommonSfx(143, 1, GL.M_RandomPitch(1.1f, 0.1f), 1);
                    _GoToState(GALE_STATE.IN_AIR);
                    momentum.y = -4.5f;
                    velocity.y -= 1;
                }
                else if (StateFn == _STATE_Sprinting) 
                {
                    // A sprinting jump costs 0.6 of STAMINA_ATTACK_COST and becomes a leap rather
                    // than a normal air state.
                    _UseUpStamina(STAMINA_ATTACK_COST * 0.6f, false);
                    _EmitDustOrWaterParticle(0, -0.75f, DIRECTION.DOWN, 1, 0, 1);
                    _EmitDustOrWaterParticle(0, -0.75f, DIRECTION.LEFT, -1, 0, 1);
                    _EmitDustOrWaterParticle(0, -0.75f, DIRECTION.RIGHT, -1, 0, 1);
                    PT2.sound_g.PlayGlobalCommonSfx(18, 1, GL.M_RandomPitch(1, 0.1f), 1);
                    PT2.sound_g.PlayCommonSfx(166, _transform.position, 1, 0, GL.M_RandomPitch(1, 0.05f));
                    _GoToState(GALE_STATE.IN_AIR_LEAPING_STATE);
                }
                else if (neutral_jump)
                {
                    velocity.y = 0;
                    PT2.sound_g.PlayGlobalCommonSfx(19, 1, GL.M_RandomPitch(1f, 0.1f), 1);
                    _GoToState(GALE_STATE.IN_AIR);
                }
                else
                {
                    PT2.sound_g.PlayGlobalCommonSfx(18, 1, GL.M_RandomPitch(1.4f, 0.05f), 1);
                    _GoToState(GALE_STATE.IN_AIR);
                }

				return;
            }

            // Carrying never sets jump above, so it is handled here. Its ledge-drop threshold of
            // -0.95 is stricter than the -0.9 used elsewhere.
            if (StateFn == _STATE_Carrying) 
            {
                if (_control.UP_DOWN_AXIS <= -0.95f || _control.CROUCH_HELD)	
                {
                    if (_mover2.PerformLedgeDrop(0.1f, false))
                    {
                        PT2.sound_g.PlayGlobalCommonSfx(19, 1, GL.M_RandomPitch(1f, 0.1f), 1);
                    }
                    else
                    {
                        // A failed drop while carrying calls _FailLedgeDrop; no jump is made
                        // instead.
                        _FailLedgeDrop();
                    }
                }
                else
                {
                    velocity.y = jump_velocity;
                    PT2.sound_g.PlayGlobalCommonSfx(18, 1, GL.M_RandomPitch(1.4f, 0.05f), 1);
                    _GoToState(GALE_STATE.IN_AIR_CARRY);
                }
                return;
            }
            else
            {
                // A jump press in mid-air while carrying can begin a carrying hover, but only with
                // enough stamina.
                if (DEBUG_CAN_HOVER && StateFn == _STATE_InAirCarry) 
                {
                    if (_EnoughStamina(true))
                    {_GoToState(GALE_STATE.HOVERING_CARRY);}
                    return;
                }
                else if (StateFn == _STATE_LampCranking)
                {
                    _GoToState(GALE_STATE.LAMP_PUTAWAY);
                    return;
                }
                else if (StateFn == _STATE_Ducking)
                {
                    // Ducking always attempts the ledge drop, with no stick check, because the
                    // crouch is already held.
                    if (_mover2.PerformLedgeDrop(0.1f, false))
                    {
                        PT2.sound_g.PlayGlobalCommonSfx(19, 1, GL.M_RandomPitch(1f, 0.1f), 1);
                        return;
                    }
                    else
                    {
                        _FailLedgeDrop();
                    }
                }
                else if (StateFn == _STATE_LagRecovery)
                {
                    // Lag recovery drops only when down or crouch is held, and a failed drop calls
                    // _FailLedgeDrop.
                    if (_control.UP_DOWN_AXIS <= -0.9f || _control.CROUCH_HELD)
                    {
                        if (_mover2.PerformLedgeDrop(0.1f, false))
                        {
                            PT2.sound_g.PlayGlobalCommonSfx(19, 1, GL.M_RandomPitch(1, 0.1f), 1);
                            return;
                        }
                        else
                        {
                            _FailLedgeDrop();
                        }
                    }
                }
                else if (StateFn == _STATE_Rolling)
                {
                    // Rolling can also drop through a ledge, but a failed drop here has no failure
                    // feedback.
                    if (_control.UP_DOWN_AXIS <= -0.9f || _control.CROUCH_HELD)	
                    {
                        if (_mover2.PerformLedgeDrop(0.1f, false))
                        {
	                        _GroundImpactDust();
                            PT2.sound_g.PlayGlobalCommonSfx(19, 1, GL.M_RandomPitch(1f, 0.1f), 1);
                            return;
                        }
                    }
                }
            }
        }

        // The rocket buffer builds only over frames after the arming press, because that frame
        // returned early. At about 0.016 s per frame the fourth held frame reaches 0.064 > 0.05
        // and hovering starts.
        if (_control.JUMP_HELD && _discrete_rocket_press)
        {
            _rocket_buffer_time += Time.deltaTime;
            if (_rocket_buffer_time > 0.05f && DEBUG_CAN_HOVER && _AttemptFlyOutOfAir() && _EnoughStamina(true))
            {
                _GoToState(GALE_STATE.HOVERING);
                return;
            }
        }
        else
        {
            // Releasing jump, or never arming it, resets both the flag and the buffer, so a hover
            // needs a fresh press.
            _discrete_rocket_press = false;
            _rocket_buffer_time = 0;
        }
        
        if (_control.GRAB_PRESSED)  
        {
            // Grab while carrying starts setting the liftable down; from default it tries a grab,
            // and the result picks between a grab state and a whiff.
            if (StateFn == _STATE_Carrying)
            {
                _GoToState(GALE_STATE.SET_LIFTABLE_DOWN_pt1);
                return;
            }
            else if (StateFn == _STATE_Default)
            {
                bool result = _PerformGrab();
                if (result)
                {_GoToState(GALE_STATE.GRAB);}
                else
                {_GoToState(GALE_STATE.GRAB_WHIFF);}
                return;
            }
        }

        #region --SPECIAL_STANCE_ACTIONS--
        if (_control.TOOL_PRESSED)
        {
            // The tool button has state-specific uses first; any other state sends a primary
            // command to the thing wheel.
            if (StateFn == _STATE_SlingshotAiming)
            {
                _ShootSlingRock();
                _GoToState(GALE_STATE.SLINGSHOT_JUST_FIRED);
            }
            else if (StateFn == _STATE_EatOrDrink)
            {
                _SpeedUpEatingProcess();
            }
            else if (StateFn == _STATE_LampCranking)
            {
                _CrankLamp();
            }
            else if (StateFn == _STATE_OcarinaPlaying || StateFn == _STATE_OcarinaGet)
            {
                // Ocarina states swallow the tool press without sending a wheel command.
                return;
            }
            else
            {
                PT2.thing_wheel.TIDAL_ParseAndPerformCommand(true);
            }
            return;
        }
        if (_control.ALT_TOOL_PRESSED)
        {
            _ThrowDebugProjectile();
            if (StateFn == _STATE_FishRodCast)
            {
                // A lure spin costs 15 × 0.875 = 13.125 stamina, charged only when the stamina
                // check passes and SpinLure reports success.
                if (_EnoughStamina(true) && _fish_lure_logic.SpinLure())
                {_UseUpStamina(15 * 0.875f, false);}
            }
            
            // A fish-rod cast still reaches the wheel command below, since only ocarina states
            // return before it.
            if (StateFn == _STATE_OcarinaPlaying || StateFn == _STATE_OcarinaGet)
            {
                return;
            }
            else
            {
                PT2.thing_wheel.TIDAL_ParseAndPerformCommand(false);
            }
            return;
        }
        #endregion

        #region SPRINT
        if (_control.SPRINT_PRESSED)
        {
            if (StateFn == _STATE_Default) 
            {
                // A sprint starts only when no wall blocks the facing direction, taken from the
                // sign of localScale.x. With a wall in the way the press falls through to the
                // checks below.
                if (!_WallInGalesWay((_transform.localScale.x > 0))) 
                {
                    if (_EnoughStamina(true))
                    {
                        _GoToState(GALE_STATE.SPRINT_STATE);
                        PT2.sound_g.PlayGlobalCommonSfx(179, 1, GL.M_RandomPitch(1f, 0.1f), 0);
                        old_effective_velocity = Vector3.one;
                    }
                    return;
                }
            }
            if (StateFn == _STATE_Ducking)
            {
                if (_EnoughStamina(true))
                {
                    _UseUpStamina(STAMINA_ATTACK_COST * 0.6f, false);
                    // Sprinting from a duck becomes a roll costing 0.6 of STAMINA_ATTACK_COST.
                    _GoToState(GALE_STATE.ROLLING, 0.55f);
                }
                return;
            }
            else if (_InWaterState() && _percent_above_water > 0.2f && StateFn != _STATE_WaterDash && StateFn != _STATE_Drowning)
            {
                if (_EnoughStamina(true))
                {
                    _GoToState(GALE_STATE.WATER_DASH);
                    _UseUpStamina(STAMINA_SWIMDASH_COST, false);
                }
                
                return;
            }
            else if (StateFn == _STATE_Hovering)
            {
                // Re-boosting a hover needs more than 0.25 of _wait_time in the state, and
                // restarts the animation from its beginning.
                if (_wait_time > 0.25f && _EnoughStamina(true))
                {
                    _GoToState(GALE_STATE.HOVERING);
                    _anim.ForceStateNormalizedTime(0);
                }
                return;
            }

        }
        #endregion

        if (_control.ATTACK_PRESSED) 
        {
			// Throwing takes priority over every other attack while a liftable is held, including
			// while hovering.
			if (_liftable_mover.enabled) 
            {
	            if (StateFn == _STATE_Carrying || StateFn == _STATE_InAirCarry || StateFn == _STATE_Hovering) 
	            {
	                _GoToState(GALE_STATE.THROWING);
                    return;
                }	
            }

			if (StateFn == _STATE_SlingshotAiming) 
            {
				_ShootSlingRock ();
                _GoToState(GALE_STATE.SLINGSHOT_JUST_FIRED);
                return;
			}
			
            if (StateFn == _STATE_LampCranking)
            {
                _GoToState(GALE_STATE.LAMP_PUTAWAY);
                return;
            }
            if (StateFn == _STATE_EatOrDrink)
            {
                _MoveCancelations(true, true);
                _GoToState(GALE_STATE.DEFAULT);
                return;
            }

            if (DEBUG_CAN_ATTACK) 
            {
                // The attack table below applies only to these six states; any other state ignores
                // the attack press.
                if (StateFn == _STATE_Default || StateFn == _STATE_InAir || StateFn == _STATE_Hovering || StateFn == _STATE_Leap || StateFn == _STATE_AttackForward || StateFn == _STATE_Sprinting) 
                {
                    if (StateFn == _STATE_AttackForward) 
                    {
                        // During a forward attack, a press once the next hit is allowed moves to
                        // the hold-charge state. An earlier press is queued instead.
                        if (_can_now_do_next_atk)
                        {_GoToState(GALE_STATE.ATK_HOLD_CHARGE);}
                        else {_queued_up_next_atk_early = true;}
                        return;
                    }
                    else if (StateFn == _STATE_Leap)
                    {
	                    // When ACCESS_ATK_STAMINA is set, the stamina check is skipped entirely.
	                    if (!ACCESS_ATK_STAMINA && !_EnoughStamina(true))
	                    {return;}

                        if (_stored_charge_atk && DEBUG_CAN_HARPY_WHIRL)
                        {_GoToState(GALE_STATE.ATK_HARPY_WHIRL);}
                        else
                        {_GoToState(GALE_STATE.ATK_LEAP_FAIR);}
                        return;
                    }
                    else if (StateFn == _STATE_InAir || StateFn == _STATE_Hovering)
                    {
	                    if (!ACCESS_ATK_STAMINA && !_EnoughStamina(true))
	                    {return;}

                        // Clearing the rocket flag stops a still-held jump from turning into a
                        // hover during the aerial attack, which _AttemptFlyOutOfAir allows once
                        // _wait_time is positive.
                        _discrete_rocket_press = false;
                        if (_stored_charge_atk && DEBUG_CAN_HARPY_WHIRL)
                        {_GoToState(GALE_STATE.ATK_HARPY_WHIRL);}
                        else
                        {_GoToState(GALE_STATE.ATK_FAIR);}
                    }
                    else if (StateFn == _STATE_Sprinting) 
                    {
	                    if (!ACCESS_ATK_STAMINA && !_EnoughStamina(true))
	                    {return;}

                        if (DEBUG_CAN_HEADBUTT)
                        {
                            // The headbutt costs 1.2 of STAMINA_ATTACK_COST; without it, a sprint
                            // attack becomes a roll at 0.6.
                            _UseUpStamina(STAMINA_ATTACK_COST * 1.2f, false);
                            _GoToState(GALE_STATE.ATK_HEADBUTT);
                        }
                        else
                        {
                            _UseUpStamina(STAMINA_ATTACK_COST * 0.6f, false);
                            _GoToState(GALE_STATE.ROLLING, 0.55f);
                            return;
                        }
                        return;
                    }
                    else if (_mover2.collision_info.below)
                    {
                        // Only the grounded default state reaches here. A stored charge costs 1.5
                        // of the attack cost, and is discarded if stamina is short.
                        if (_stored_charge_atk)
	                    {
		                    if (_EnoughStamina(true))
		                    {
								_UseUpStamina(STAMINA_ATTACK_COST * 1.5f, false);
									_GoToState(GALE_STATE.ATK_CHARGED);
		                    }
		                    else
		                    {
			                    _stored_charge_atk = false;
		                    }
	                    }
	                    else 
	                    {
	                        // Without type B charging, the first attack is paid with
	                        // _EnoughStamina(false). If even that fails, the character still goes
	                        // into the hold-charge state instead of doing nothing.
	                        if (ACCESS_TYPE_B_CHARGE)
	                        {_GoToState(GALE_STATE.ATK_HOLD_CHARGE);}
		                    else if (_EnoughStamina(false))
		                    {
		                        _UseUpStamina(STAMINA_ATTACK_COST, ACCESS_ATK_STAMINA);
								_GoToState(GALE_STATE.ATK_ONE);
		                    }
		                    else
		                    {
			                    _GoToState(GALE_STATE.ATK_HOLD_CHARGE);
		                    }
	                    }
	                    
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hover can start from a normal air state or a leap, or from an aerial attack only once its
    /// _wait_time has gone positive.
    /// </summary>
    private bool _AttemptFlyOutOfAir()
    {
        return StateFn == _STATE_InAir || StateFn == _STATE_Leap
        || (StateFn == _STATE_AerialAttack && _wait_time > 0) || (StateFn == _STATE_LeapAerialAttack && _wait_time > 0);
    }

    private void _SpeedUpEatingProcess()
    {
        // Drinking skips the sprite shake; every other consume state shakes on each press.
        if (_curr_state_enum != GALE_STATE.DRINKING_STATE)
        {
            PT2.juicer.J_ShakeAdvanced(_sprite_transform, Vector3.zero, 0.05f, 0.03125f, 2, false, LeanTweenType.linear, null, 0f, true);
        }
        // Each press removes 4 frames from the eating countdown and three fixed timesteps from the
        // effects timer. At a 0.02 s fixedDeltaTime that is 0.06 s per press.
        _frames_until_eat_finish -= 4;
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, _item_sprite.transform.position, 0, Vector2.zero, DIRECTION.UP, "00ffff");
        _consuming_food_effects_timer -= 3 * Time.fixedDeltaTime;
    }
    #endregion

    #region FOR_DEBUG
    private void _ThrowDebugProjectile()
    {
    }
    #endregion
}
