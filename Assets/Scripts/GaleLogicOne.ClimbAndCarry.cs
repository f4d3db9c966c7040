using UnityEngine;
using Rewired;

public partial class GaleLogicOne : MonoBehaviour, IGaleScript, IOwnHurtbox, IOwnHitbox, IScriptActionMoveable, IMessageInterface
{ 
    /// <summary>
    /// Keeps the character inside the ladder mask. A probe 0.15 units ahead decides the move: if
    /// all four corners stay in the ladder he moves at _ladder_speed. If exactly one corner of the
    /// leading pair stays in, he may slide diagonally along a ray-derived slope. Otherwise he stops
    /// with the animation frozen.
    /// </summary>
    void _STATE_ClimbingLadder()
    {
        // Resets the fall timer so a fall that starts right after leaving the ladder is timed from
        // zero.
        _fall_time = 0f;
        // Make sure we are still on a ladder 
        int ladder_corners_residing_in_ladder = GL.E_CornersResideInMaskCheck(_platbox.bounds, Vector2.zero, GL.mask_LADDER, 0f);
        // The result is a four-bit corner mask, so 15 means all four bits are set. If even one
        // corner of the current box is outside the ladder mask, climbing ends and the state
        // returns to DEFAULT.
        if(ladder_corners_residing_in_ladder != 15)
        {
            _GoToState(GALE_STATE.DEFAULT, 0f);
            return;
        }

        // With no stick input he stops, and disabling the animator holds the sprite on its current
        // climbing frame instead of looping.
        if (_control.IsControlStickDeadZone()) 
        {
            velocity = Vector3.zero;
            _anim.enabled = false;
            return;
        }

        // Stays true unless a diagonal slide is committed below. It decides whether the blocked
        // axis is zeroed and the animation paused.
        bool not_moving_diagonally = true; 
        // Ties go to horizontal movement. For example, an input of (0.5, -0.5) takes this branch.
        if (Mathf.Abs(_control.LEFT_RIGHT_AXIS) >= Mathf.Abs(_control.UP_DOWN_AXIS) )
        {
            // Horizontal climbing drops any vertical speed left from a previous vertical climb.
            velocity.y = 0f; 

            if (_anim.enabled == false)
            {
                _anim.enabled = true;

            }
            // Left/right 
            Vector2 outstretched_amt = new Vector2(0.15f, 0f);
            if (_control.LEFT_RIGHT_AXIS > 0f)
            {
                // Tests the box shifted 0.15 to the right.
                ladder_corners_residing_in_ladder = GL.E_CornersResideInMaskCheck(_platbox.bounds, outstretched_amt , GL.mask_LADDER, 0f);
                if (ladder_corners_residing_in_ladder == 15)
                {
                    
                    _transform.localScale = Vector3.one;
                    _anim.SetInteger(anim_state, 7);
                    velocity.x = _ladder_speed;
                    
                }
                else 
                {
                        // Gale's gonna stick if the ladder ends in front of him, prevent this from happening. 
                        bool bottom_right_overlapped = (ladder_corners_residing_in_ladder & 2) == 2;
                        bool top_right_overlapped = (ladder_corners_residing_in_ladder & 8) == 8;
                        // Exactly one of bits 2 and 8 set means the ladder edge ahead is partly
                        // covered, so a slanted path may exist. Both clear means a flat end, and
                        // he stops.
                        if(bottom_right_overlapped && !top_right_overlapped)
                        {
                            // The ray starts at the leading corner pushed 0.15 ahead and is cast
                            // back leftward into the ladder for up to 1 unit. The returned
                            // direction comes from the surface normal it hits.
                            Vector2 possible_diagonal_vec = _GetDiagonalLadderVec( new Vector2(_platbox.bounds.max.x, _platbox.bounds.min.y) + outstretched_amt , new Vector2(-1f, 0f));
                            // it is scanning left so opposite normal (flip x )
                            possible_diagonal_vec.x *= -1;

                            // The diagonal is used only if a 0.1 step along it still keeps all
                            // four corners in the ladder. Otherwise not_moving_diagonally stays
                            // true.
                            if(GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * possible_diagonal_vec, GL.mask_LADDER, 0f) == 15)
                            {
                                // Overwrites both components, including the y that was zeroed
                                // above.
                                velocity = possible_diagonal_vec * _ladder_speed;
                                not_moving_diagonally = false; 
                            }
                            
                        }
                        else if(!bottom_right_overlapped && top_right_overlapped)
                        {

                            Vector2 possible_diagonal_vec = _GetDiagonalLadderVec( new Vector2(_platbox.bounds.max.x, _platbox.bounds.max.y) + outstretched_amt , new Vector2(-1f, 0f) );
                            // it is scanning left so opposite normal (flip x )
                            possible_diagonal_vec.x *= -1;
                            // !!! Have to flip this one 
                            if (GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * possible_diagonal_vec, GL.mask_LADDER, 0f) == 15)
                            {
                                // Uses the negated speed, so this case moves along the reversed
                                // vector compared with the case above.
                                velocity = possible_diagonal_vec * -_ladder_speed;
                                not_moving_diagonally = false; 
                            }
                        }
                        
                        // No slide was possible, so horizontal speed stops and the frame freezes.
                        // Vertical speed is already zero from the start of this branch.
                        if (not_moving_diagonally)
                        {
                            velocity.x = 0f;
                            _anim.enabled = false;
                        }
                      
                }
            }
            else 
            {
                // Mirror of the rightward branch. It probes 0.15 to the left and checks bits 1 and
                // 4.
                ladder_corners_residing_in_ladder = GL.E_CornersResideInMaskCheck(_platbox.bounds, -outstretched_amt , GL.mask_LADDER, 0f);
                if (ladder_corners_residing_in_ladder == 15)
                {
                    _transform.localScale =  GL.flipped_x;
                    _anim.SetInteger(anim_state, 7);
                    velocity.x = -_ladder_speed;
                }
                else 
                {
                    // Gale's gonna stick if the ladder ends in front of him, prevent this from happening. 
                    bool bottom_left_overlapped = (ladder_corners_residing_in_ladder & 1) == 1;
                    bool top_left_overlapped = (ladder_corners_residing_in_ladder & 4) == 4;
                    if(bottom_left_overlapped && !top_left_overlapped)
                    {
                        // The ray is cast rightward here, so unlike the rightward branch the x
                        // component is not flipped.
                        Vector2 possible_diagonal_vec = _GetDiagonalLadderVec( new Vector2(_platbox.bounds.min.x, _platbox.bounds.min.y) - outstretched_amt , new Vector2(1f, 0f));

                        if(GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * possible_diagonal_vec, GL.mask_LADDER, 0f) == 15)
                        {
                            velocity =possible_diagonal_vec * _ladder_speed;
                            not_moving_diagonally = false; 
                        }
                        
                    }
                    else if(!bottom_left_overlapped && top_left_overlapped)
                    {
                        Vector2 possible_diagonal_vec = _GetDiagonalLadderVec( new Vector2(_platbox.bounds.min.x, _platbox.bounds.max.y) - outstretched_amt , new Vector2(1f, 0f));

                        if (GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * possible_diagonal_vec, GL.mask_LADDER, 0f) == 15)
                        {
                            velocity = possible_diagonal_vec *- _ladder_speed;
                            not_moving_diagonally = false; 
                        }
                    }
                    
                    if (not_moving_diagonally )
                    {
                        velocity.x = 0f;
                        _anim.enabled = false;
                    }

                }
                
                
            }
        }
        else 
        {
            // Vertical climbing always plays the climb animation and never moves sideways.
            _anim.SetInteger(anim_state, 6);
            _anim.enabled = true;

            velocity.x = 0f; 
            Vector2 outstretched_amt = new Vector2(0f, 0.15f);
            // Vertical climbing always uses the flipped scale, whichever way he moves.
            _transform.localScale =GL.flipped_x;


            // Up/down 
            if (_control.UP_DOWN_AXIS > 0f)
            {
                // Next, scan 0.15 above his sprite pos to try to make sure he isn't sticking on any diagonal top-corners.
                ladder_corners_residing_in_ladder =  GL.E_CornersResideInMaskCheck(_platbox.bounds, outstretched_amt , GL.mask_LADDER, 0f);
                // Tests the box shifted 0.15 upward.
                if (ladder_corners_residing_in_ladder == 15)
                {
                    velocity.y = _ladder_speed;
                }
                else 
                {
                    // Gale's gonna stick if the ladder ends above him, prevent this from happening. 
                    bool top_left_overlapped = (ladder_corners_residing_in_ladder & 1) == 1;
                    bool top_right_overlapped = (ladder_corners_residing_in_ladder & 2) == 2;
                    // For upward movement the corner pair checked is bits 1 and 2.
                    if(top_left_overlapped && !top_right_overlapped)
                    {
                        // The ray starts above the box corner on the side of the clear bit and is
                        // cast downward. The x component is then mirrored.
                        Vector2 possible_diagonal_vec = _GetDiagonalLadderVec( new Vector2(_platbox.bounds.max.x, _platbox.bounds.max.y) + outstretched_amt , new Vector2(0f, -1f));
                        // it is scanning up, so needs to flip x always 
                        possible_diagonal_vec.x *= -1;
                        if (GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * possible_diagonal_vec, GL.mask_LADDER, 0f) == 15)
                        {
                            velocity = possible_diagonal_vec * _ladder_speed;
                            not_moving_diagonally = false; 
                        }
                    }
                    else if(!top_left_overlapped && top_right_overlapped)
                    {
                       
                        // Here the ray starts above the other top corner, and the vector is used
                        // without a flip.
                        Vector2 possible_diagonal_vec = _GetDiagonalLadderVec( new Vector2(_platbox.bounds.min.x, _platbox.bounds.max.y) + outstretched_amt , new Vector2(0f, -1f));

                        if (GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * possible_diagonal_vec, GL.mask_LADDER, 0f) == 15)
                        {
                            velocity = possible_diagonal_vec * _ladder_speed;
                            not_moving_diagonally = false; 
                        }
                    }
                    

                    // No diagonal was found, so upward movement stops and the animation pauses.
                    if (not_moving_diagonally)
                    {
                        velocity.y = 0f;
                        _anim.enabled = false;
                    }
                }
            }
            else 
            {
                // Downward climbing tests the box shifted 0.15 below and checks bits 4 and 8.
                ladder_corners_residing_in_ladder =  GL.E_CornersResideInMaskCheck(_platbox.bounds, -outstretched_amt , GL.mask_LADDER, 0f);
                if (ladder_corners_residing_in_ladder == 15)
                {
                    velocity.y = -_ladder_speed;
                }
                else 
                {
                    
                    bool bottom_left_overlapped = (ladder_corners_residing_in_ladder & 4) == 4;
                    bool bottom_right_overlapped = (ladder_corners_residing_in_ladder & 8) == 8;
                    // Gale's gonna stick if the ladder ends below him, prevent this from happening. 
                    if(bottom_left_overlapped && !bottom_right_overlapped)
                    {
                        
                        // The ray starts below the box and is cast upward. The y component is
                        // mirrored so the slide points down.
                        Vector2 possible_diagonal_vec = _GetDiagonalLadderVec( new Vector2(_platbox.bounds.max.x, _platbox.bounds.min.y) - outstretched_amt , new Vector2(0f, 1f));

                        // it is scanning loowwer, always need to flip y 
                        possible_diagonal_vec.y *= -1;
                        if (GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * possible_diagonal_vec, GL.mask_LADDER, 0f) == 15)
                        {
                            velocity = possible_diagonal_vec * _ladder_speed;
                            not_moving_diagonally = false; 
                        }
                        
                    }
                    else if(!bottom_left_overlapped && bottom_right_overlapped)
                    {
                       
                        Vector2 possible_diagonal_vec = _GetDiagonalLadderVec( new Vector2(_platbox.bounds.min.x, _platbox.bounds.min.y) - outstretched_amt , new Vector2(0f, 1f));

                        if (GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * possible_diagonal_vec, GL.mask_LADDER, 0f) == 15)
                        {
                            // Uses the negated speed, reversing the unflipped vector for this
                            // corner case.
                            velocity = possible_diagonal_vec * -_ladder_speed;
                            not_moving_diagonally = false; 
                        }
                    }
                    
                    // No diagonal below, so he stays put vertically with a frozen frame.
                    if (not_moving_diagonally)
                    {
                        velocity.y = 0f;
                        _anim.enabled = false;
                    }
                     
                }
            }
            
        }
    
    }

    // We return the normal vec, which strictly depends on the normal vec in "dir"
    Vector2 _GetDiagonalLadderVec(Vector2 scan_origin, Vector2 dir)
    {
        // Casts up to 1 unit against the ladder mask. Vector2.Angle gives the unsigned angle (0 to
        // 180) between the hit normal and up, which GL.M_AngleToVector2 turns into a vector with 1
        // passed as its second argument. Because the angle is unsigned, normals tilted left or
        // right by the same amount produce the same vector. That is why callers flip x or y, or
        // negate the speed, themselves.
        RaycastHit2D hit = Physics2D.Raycast(scan_origin, dir, 1f,GL.mask_LADDER);

        // Ok, so we got the normal vec for a ladder that ends in a corner.
        float angle_diff = Vector2.Angle(hit.normal, Vector2.up);
        
        return GL.M_AngleToVector2(angle_diff, 1f);
    }

    /// <summary>
    /// Free movement on the world map: analog velocity in both axes, random foe summons while
    /// moving, and a stamina-draining sprint.
    /// </summary>
    void _STATE_MapWalking()
    {
        _fall_time = 0f;

        // Idle on the map ends any sprint, resets the animation speed and freezes the frame. It
        // also returns before the foe timer, so standing still never summons foes.
        if (_control.IsControlStickDeadZone())
        {
            velocity = Vector3.zero;
            _is_sprinting = false;

            _anim.speed = 1f;
            _anim.enabled = false;

            return;
        }
        

        // The timer only advances while he is moving. Past 1.5 seconds, each call has an 80%
        // chance to summon a foe and reset. A miss drops the timer by 0.1, so 1.52 becomes 1.42
        // and another 0.08 or more of walking is needed before the next roll.
        _secs_until_foe_spawn += Time.deltaTime;
        if(_secs_until_foe_spawn > 1.5f)
        {
            if(Random.value < 0.8f)
            {
                _secs_until_foe_spawn = 0f;
                PT2.item_gen.SummonWorldMapFoe();
            }
            else 
            {
                // Every attempt to make him summon a foe takes him about 0.1 seconds closer to doing it.
                _secs_until_foe_spawn -= 0.1f;
            }
        }

        if (_control.SPRINT_HELD)
        {
            // While sprinting, each call drains 1.25 stamina and the sprint ends once stamina is 5
            // or less. Starting a sprint needs at least STAMINA_ACTION_LIMIT stamina and a passing
            // _EnoughStamina(true).
            if (_is_sprinting)
            {
                _UseUpStamina(1.25f, false);
                if (5f >= PT2.gale_interacter.stats.stamina)
                {
                    _is_sprinting = false;
                }
            }
            else // Not sprinting, need to see if can 
            {
                if (STAMINA_ACTION_LIMIT <= PT2.gale_interacter.stats.stamina)
                {
                    if (this._EnoughStamina(true))
                    {

                        // start sprinting 
                        PT2.sound_g.PlayGlobalCommonSfx(179, 1f, GL.M_RandomPitch(), GL.SOUND.ID_CLASS.DEFAULT);
                        _is_sprinting = true;
                        _anim.speed = 2f;

                        _FX_SprintGlowing();
                    }
                }
                
            }
        }
        else // Sprint NOT_held 
        {
            // Releasing the sprint button always ends the sprint, even with stamina to spare.
            _is_sprinting = false;
        }

        // ---- VELOCITY PART ---------
        float run_scalar = 1f;
        // Sprinting scales movement by 1.5 and animation speed by 2.
        if (_is_sprinting)
        {
            _anim.speed = 2f;
            run_scalar = 1.5f;
        }
        else 
        {
            _anim.speed = 1f;
        }
        // Map walking reuses _ladder_speed as its base speed. Axes are analog, so speed follows
        // stick tilt: a full right tilt while sprinting gives 1.5 times _ladder_speed.
        velocity.x = _control.LEFT_RIGHT_AXIS * _ladder_speed * run_scalar;
        velocity.y = _control.UP_DOWN_AXIS * _ladder_speed * run_scalar;

        // ---- ANIMATION PART ---------
        _anim.enabled = true;
        // Horizontal animation wins ties. Vertical movement always uses the unflipped scale.
        if(Mathf.Abs(_control.LEFT_RIGHT_AXIS) >= Mathf.Abs(_control.UP_DOWN_AXIS))
        {
            if(_control.LEFT_RIGHT_AXIS > 0f)
            {
                _transform.localScale = Vector3.one;
                _anim.SetInteger(anim_state, 30); // Horizontal Sprint
            }
            else 
            {
                _transform.localScale = GL.flipped_x;
                _anim.SetInteger(anim_state, 30); // Horizontal Sprint 
            }
        }
        else 
        {
            _transform.localScale = Vector3.one;
            if(_control.UP_DOWN_AXIS > 0f)
            {
                _anim.SetInteger(anim_state, 31);
            }
            else 
            {
                _anim.SetInteger(anim_state, 29);
            }
        }
       
        

    }

    void _STATE_Headbutt()
    {
        // After 0.5 seconds in this state the sprite wobbles and control passes to the sprint
        // state.
        if(0.5f < _wait_time)
        {
            
            PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.25f, 0.1f,2, LeanTweenType.linear, null);
            _GoToState(GALE_STATE.SPRINT_STATE, 0f);
        }
    }

    void _STATE_Rolling()
    {
        // Every 0.1 seconds of rolling, dust is emitted behind him, opposite his facing. A splash
        // sound also plays when he is partly submerged.
        _dust_timer += Time.deltaTime;
        if(_dust_timer > 0.1f)
        {
            _dust_timer = 0f;
            _EmitDustOrWaterParticle( 0f, -0.6f, _transform.localScale.x > 0f ? DIRECTION.LEFT : DIRECTION.RIGHT, 3, 0f);
            if(_percent_submersed_in_water > 0f)
            {
                PT2.sound_g.PlayCommonSfx(144, _transform.position, 1f, 0.4f, GL.M_RandomPitch(), 0f);
            }
        }

        // _misc_count counts consecutive calls with a wall ahead. The bonk fires on the second
        // one, and any call without a wall resets the count.
        RaycastHit2D wall_hit = _WallInGalesWay_Helper( _transform.localScale.x > 0f);
        if(wall_hit)
        {
            _misc_count++;
            if(_misc_count > 1)
            {

                if(_transform.localScale.x > 0f)
                {
                    _EmitDustOrWaterParticle(0f, -0.75f, DIRECTION.LEFT, -1);
                    _EmitDustOrWaterParticle(0.3f, -0.5f, DIRECTION.UP, 0);
                }
                else 
                {
                    _EmitDustOrWaterParticle(0f, -0.75f, DIRECTION.RIGHT, -1);
                    _EmitDustOrWaterParticle(-0.3f, -0.5f, DIRECTION.UP, 0);
                }
                PT2.camera_control.ActionShake(0.25f, 0.03125f, 2, 0,true);
                PT2.sound_g.PlayGlobalCommonSfx(28, 1f, 1f, GL.SOUND.ID_CLASS.COMBAT);

                // Hitting the wall kills horizontal speed before the friendly hitbox spawns.
                velocity.x *= 0f;

                // The roll attack is spawned 0.5 units ahead at platbox size for 0.1. Its
                // knock-back angle is 45 when facing right and 135 when facing left.
                Hitbox.AttackStat attack_stat = DB.AT_map["p1_gale_roll_atk"];
                if (_transform.localScale.x > 0f)
                {
                    attack_stat.knock_back_angle = 45f;
                    PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position + new Vector3(0.5f,_platbox.offset.y), _platbox.size, attack_stat,  _transform, Hitbox.TEAM_ORIENTATION.FRIENDLY);
                }
                else 
                {
                    attack_stat.knock_back_angle = 135f;
                    PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position + new Vector3(-0.5f,_platbox.offset.y), _platbox.size, attack_stat,  _transform, Hitbox.TEAM_ORIENTATION.FRIENDLY);
                }
                // 100 is far above the 14-frame window this method checks for a headbutt.
                _control.num_frames_since_last_SPRINT_PRESSED = 100; // So he can't do a headbutt right out of the gate
                

                _GoToState(GALE_STATE.LANDING_LAG, 0.65f);
               
                return; 
            }
        }
        else 
        {
            _misc_count = 0;
        }

        // Rolling off a ledge: the roll's horizontal speed is carried into momentum for the
        // airborne state.
        if (!_mover2.collision_info.below && _mover2.DistanceToGround(2f) > 0.5f)
        {
            _GoToState(GALE_STATE.IN_AIR, 0f);
            momentum.x = velocity.x;
            return;
        }

        // After 1 second the roll ends. Crouch or a strong down input (below -0.8) leads into the
        // duck. A sprint press within the last 14 frames tries a headbutt. Otherwise the roll ends
        // in landing lag.
        if(1f < _wait_time)
        {
            if(_control.CROUCH_HELD || _control.UP_DOWN_AXIS < -0.8f)
            {
                _GoToState(GALE_STATE.GO_TO_DUCK, 0f);
                _SetHitboxConfiguration(2); 
                _anim.SetInteger(anim_state, 64);
            }
            else if (_control.num_frames_since_last_SPRINT_PRESSED < 14) // PLus, do a Headbutt 
            {
                // Tests whether the standing box (0.5625 by 1.4375, the same as configuration 0)
                // fits at the current position with a 0.02 skin. If it does not, he slides into a
                // crouch.
                bool can_headbutt = GL.C_PlatboxWillNotCollide(_transform.position, new Vector2(0.5625f, 1.4375f), Vector2.zero, GL.mask_GROUND_LIFTABLE_ENEMY, 0.02f, GL.overhead_collisions_to_ignore );
                if (can_headbutt)
                {
                    PT2.sound_g.PlayGlobalCommonSfx(179, 1f, GL.M_RandomPitch(), GL.SOUND.ID_CLASS.DEFAULT);
                    PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.25f, 0.1f,2, LeanTweenType.linear, null);
                    _GroundImpactDust();



                    // The headbutt feedback (sound, wobble, dust) plays here, and the state
                    // becomes DEFAULT.
                    _GoToState(GALE_STATE.DEFAULT, 0f);
                }
                else 
                {
                    // slide into crouch instead 
                    _GoToState(GALE_STATE.GO_TO_DUCK, 0f);
                    _SetHitboxConfiguration(2); 
                    _anim.SetInteger(anim_state, 64);
                }
            }
            else 
            {
                // Just to add an end impact frame 
                _GoToState(GALE_STATE.LANDING_LAG, 0.65f);
            }
        }
       
    }

    /// <summary>
    /// Switches between collision setups by number. 10 turns on the dynamic collider. 0, 1, 2 and 4
    /// set standing, mid-duck, duck and flip sizes on the kinematic platform box.
    /// </summary>
    void _SetHitboxConfiguration(int configuration)
    {
        // Marks a resize as pending. Only the immediate-shrink path below clears it.
        _need_to_change_hitbox = true;
        // This says 10 decisevely 
        if(configuration == 10)
        {
            // Configuration 10 uses the dynamic body with _cc and a fixed interaction box. It
            // returns before the hurtbox update, so _need_to_change_hitbox stays true.
            _cc.enabled = true;
            _platbox.enabled = false;
            _rb.isKinematic = false;
            _interacter_box.size = new Vector2(0.5625f, 0.8f);
            return;
        }

        
        // Every other configuration uses the kinematic platform box.
        _cc.enabled = false;
        _platbox.enabled = true;

        // we don't need gravity 
        // ADDED THIS BIT TO FIX BOUNCING 
        if(!_rb.isKinematic)
        {
           // Only clears velocity when coming out of dynamic mode, before the body is made
           // kinematic.
           _rb.velocity = Vector2.zero;
        }
        _rb.isKinematic = true;

        // Numbers not listed here, such as 3, keep the goal size and offset from the previous
        // call.
        switch(configuration)
        {
            case 0 : // flat standing
            {
                // The offsets keep the feet level. For example, duck has a bottom at -0.28 -
                // 0.4375 = -0.7175 and mid duck at -0.1563 - 0.5625 = -0.7188, against -0.71875
                // when standing.
                _goal_hitbox_size = new Vector2(0.5625f, 1.4375f);
                _goal_hitbox_offset = Vector2.zero;
            }
            break;

            case 1: // flat mid duck
            {
                _goal_hitbox_size = new Vector2(0.5625f, 1.125f);
                _goal_hitbox_offset = new Vector2(0f, -0.1563f);
            }
            break;

            case 2 : // flat duck
            {
                _goal_hitbox_size = new Vector2(0.5625f, 0.875f);
                _goal_hitbox_offset = new Vector2(0f, -0.28f);
            }
            break;

            case 4 : // flat flip
            {
                _goal_hitbox_size = new Vector2(0.25f, 0.875f);
                _goal_hitbox_offset = new Vector2(0f, 0f);
            }
            break;

        }

        // The hurtbox takes the goal shape at once, whether or not the platform box can.
        _hurtbox.SetColliderSize(_goal_hitbox_size, _goal_hitbox_offset);
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
  
        // Same size or smaller in both dimensions is applied directly. A box that grows goes
        // through GL.C_SetHitbox with the ground masks instead.
        if(_goal_hitbox_size.y <= _platbox.size.y && _goal_hitbox_size.x <= _platbox.size.x )
        {
            _need_to_change_hitbox = false;
            _platbox.size = _goal_hitbox_size;
            _platbox.offset = _goal_hitbox_offset;
        }
        else if(tag == GL.tag_player_injured)
        {
            // The injured tag picks masks without the ENEMY variants, so enemies are not included
            // in this resize.
            GL.C_SetHitbox(_platbox, _goal_hitbox_size, _goal_hitbox_offset, GL.mask_GROUND_LIFTABLE, GL.mask_GROUND_LIFTABLE_OWP, GL.mask_GROUND_LIFTABLE, 0.2f, 0.015f, 0.01f, true);
            // Need this here because he no longer continously checks his collisions. 
            _mover2.collision_info.below = true; 
        }
        else 
        {
            GL.C_SetHitbox(_platbox, _goal_hitbox_size, _goal_hitbox_offset, GL.mask_GROUND_LIFTABLE_ENEMY, GL.mask_GROUND_LIFTABLE_OWP_ENEMY, GL.mask_GROUND_LIFTABLE_ENEMY, 0.2f, 0.015f, 0.01f, true);
            // Need this here because he no longer continously checks his collisions. 
            _mover2.collision_info.below = true; 
        }
        // The interaction box copies whatever size and offset the platform box holds at this
        // point.
        _interacter_box.size = _platbox.size;
        _interacter_box.offset = _platbox.offset;
    }

    void _STATE_Grab()
    {
        // Pushing up at 0.95 or more starts a lift, and this is checked before everything else.
        if (_control.UP_DOWN_AXIS >= 0.95f)
        {
            _GoToState(GALE_STATE.LIFTING, 0f);
            return; 
        }
        else if (!_liftable_mover._liftable_transform.gameObject.activeInHierarchy)
        {
            // The grabbed object was deactivated, so the grab ends.
            _GoToState(GALE_STATE.DEFAULT, 0f);
            return;
        }
        if (!_control.GRAB_HELD)
        {
            // Letting go of grab, or being more than 0.5 above ground while airborne, ends the
            // grab.
            _GoToState(GALE_STATE.DEFAULT, 0f);
            return;
        }
        else if (!_mover2.collision_info.below && _mover2.DistanceToGround(2f) > 0.5f)
        {
            _GoToState(GALE_STATE.DEFAULT, 0f);
            return;
        }
        else
        {
            // Grab movement is capped at 3.5, slower than normal running.
            float max_vx = 3.5f;
            float true_acc = acceleration_x;
            float wap = 0.6f;
            
            // dir comes from _MovementVx and is made relative to facing. With scale.x at -1, a
            // return of -1 becomes 1.
            int dir = _MovementVx(max_vx, true_acc, wap, true, true);

            if(transform.localScale.x == -1f)
            {
                dir *= -1;
            }

            // Three animations: 1 plays one animation, -1 another, and 0 a third.
            if(dir == 1)
            {
                _anim.SetInteger(anim_state, 44);
            }
            else if (dir == -1 )
            {
                _anim.SetInteger(anim_state, 45);
            }
            else 
            {
                _anim.SetInteger(anim_state, 46);
            }
        }
        
    }

    void _STATE_MovingLiftable()
    {
        // He stays still while the object moves. The state ends if the object is gone, he leaves
        // the ground, or 1.5 seconds pass.
        velocity.x = 0f;
        if (!_liftable_mover._liftable_transform.gameObject.activeInHierarchy)
        {
            _GoToState(GALE_STATE.DEFAULT, 0f);
            return;
        }
        if (!_mover2.collision_info.below || _wait_time > 1.5f)
        {
            _GoToState(GALE_STATE.DEFAULT, 0f);
            return;
        }

        if(_liftable_mover.curr_move_behavior == LiftableMover.MOVE_BEHAVIOR.RISE_ABOVE_GALE
        || _liftable_mover.curr_move_behavior == LiftableMover.MOVE_BEHAVIOR.GET_AWAY_FROM_GALE
        || _liftable_mover.curr_move_behavior == LiftableMover.MOVE_BEHAVIOR.DROPPED_BY_GALE)
        {
            // While the object is in one of these three behaviors, sparks are emitted on calls
            // where _misc_count is a multiple of 12 (0, 12, 24 and so on).
            if(0 == _misc_count % 12)
            {
                PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.SPARK_DROPS,
                 PT2.gale_script.GetTransform().position, 0, Vector2.zero, DIRECTION.UP, "00ffff");
            }
            _misc_count++;
        }
    }

    void _STATE_Carrying()
    {
        // wait time is negative if blinking, just decrease velocity and get outta here 
        if(_wait_time < 0f)
        {
            // A negative wait time only halves horizontal speed each call, so 4 becomes 2 and then
            // 1, skipping every other check.
            velocity.x *= 0.5f;
            return; 
        }

        

        // Slipping on a slope is checked before whether the object still exists.
        if (_CheckForSlippage())
        {
            _GoToState(GALE_STATE.SLIP_ON_SLOPE, 0f);
            return;
        }


        
        if (!_liftable_mover._liftable_transform.gameObject.activeInHierarchy)
        {
            _GoToState(GALE_STATE.DEFAULT, 0f);
            return;
        }
        if (_control.GRAB_HELD )
        {
            // Setting the object down needs grab held together with down (-0.95 or lower) or
            // crouch.
            if (_control.UP_DOWN_AXIS <= -0.95f || _control.CROUCH_HELD)
            {
                _GoToState(GALE_STATE.SET_LIFTABLE_DOWN_pt1, 0f);
                return ;
            }

        }

        // The Gale can still move while carrying. 
        bool wall_in_gales_way =  _WallInGalesWay(_transform.localScale.x > 0f);
        // Stick tilt is captured before movement so it can set the walking animation speed.
        float original_lr = Mathf.Abs(_control.LEFT_RIGHT_AXIS);
        // Against a wall, speed halves each call instead of accelerating.
        if (wall_in_gales_way)
        {
            velocity.x *= 0.5f;
        }
        else 
        {
            _MovementVx(max_vx_run, acceleration_x, 0.6f, true, true);
        }
        

        // I have a separate state now that is probably more efficient since it doesn't check when the 
        // object is actually moving, however I am not changing the above method since they may be 
        // two separate concepts in the future. 
        if (!_control.IsControlStickDeadZoneAxis(0.05f, true, true) )
        {
            // Animation speed follows tilt plus 0.1, capped at 1. A tilt of 0.5 gives 0.6, and
            // 0.95 gives 1.
            _anim.speed = original_lr + 0.1f;
            if (_anim.speed > 1f)
            {
                _anim.speed = 1f;
            }
            if (wall_in_gales_way)
            {
                _anim.SetInteger(anim_state, 23);
            }
            else 
            {
                 _anim.SetInteger(anim_state, 22);
            }
           
            // Any left/right value of 0 or less, including 0 when only vertical input passed the
            // check above, faces left.
            _transform.localScale = new Vector3(_control.LEFT_RIGHT_AXIS > 0f ? 1 : -1, 1f, 1f);
            
        }
        else 
        {
            _anim.speed = 1f;
            _anim.SetInteger(anim_state, 23);
        }


        // Falling, from ledge or hole probably 
        if (!_mover2.collision_info.below && _mover2.DistanceToGround(2f) > 0.5f)
        {
            // Walking off a ledge while carrying switches to the carrying-in-air state.
            _GoToState(GALE_STATE.IN_AIR_CARRY, 0f);
            return ;
        } 
    }

 
    void _STATE_FreezeB4BounceFree()
    {
        // All motion is cleared on every call. After 0.05 seconds the jump speed is set after that
        // clearing, so the state is left with a purely vertical launch.
        velocity = momentum = Vector3.zero;

        if (0.05f < _wait_time)
        {
            velocity.y = jump_velocity;
            // The jump continues carrying if the liftable mover is still enabled, and as a plain
            // jump otherwise.
            if (_liftable_mover.enabled)
            {
                PT2.sound_g.PlayGlobalCommonSfx(18, 1f, GL.M_RandomPitch(1.4f, 0.05f), 1);

                _GoToState(GALE_STATE.IN_AIR_CARRY, 0f); 
                _anim.SetInteger(anim_state, 24);
            }
            else 
            {
                _GoToState(GALE_STATE.IN_AIR, 0f);
                _anim.SetInteger(anim_state, 2);
            }
        }
    }

    void _STATE_InAirCarry()
    {
        // This is to make sure you can only return to the state if it's held again 
        if (!_liftable_mover._liftable_transform.gameObject.activeInHierarchy)
        {
            // If the carried object disappears mid-air, he continues as a normal airborne
            // character.
            _GoToState(GALE_STATE.IN_AIR, 0f);
            return;
        }

        // The descending animation is set once vertical speed turns negative.
        if (velocity.y < 0f)
        {
            _anim.SetInteger(anim_state, 25);
            
        }

        if (!_is_sprinting) 
        {
            // While sprinting, jump handling and air steering are both skipped for this call.
            __NormalJumpConditions(); 
            _MovementVx(max_vx_run, acceleration_x, 0.6f, true, true);
        }

        

        // Landing only counts after 0.05 seconds in the state, so the launch frame, while he is
        // still touching the ground, does not end it.
        if (0.05f < _wait_time && _mover2.collision_info.below)
        {
            float landing_lag = _GetLandingLagAmt(false, _fall_time);
            if(landing_lag > 0f)
            {
                // A lag amount of 0.3, for example, passes 0.7 to LANDING_LAG. No lag returns
                // straight to carrying.
                _GoToState(GALE_STATE.LANDING_LAG, 1f - landing_lag); 
            }
            else 
            {
                 _GoToState(GALE_STATE.CARRY_STATE_2, 0f);
            }
            return;
        }
    }

    void _STATE_CrossbowAiming()
    {
        // Damps horizontal speed by 0.85 each call, so 4 becomes 3.4 and then 2.89.
        velocity.x *= 0.85f;
        if(PT2.save_file.gales_using_item_ID != PT2.save_file.tool_hud_ID)
        {   // Toggle but with no cancellation abit to revert to standard anims
            _MoveCancelations(true, true);
            // On an item switch, facing is set from the aim: angles from -90 to 90 face right,
            // anything else faces left.
            if (_crossbolt_angle >= -90f && _crossbolt_angle <= 90f)
            {
                _transform.localScale = Vector3.one;
            }
            else 
            {
                _transform.localScale = GL.flipped_x;
            }

             _GoToState(GALE_STATE.DEFAULT, 0f);
             return;
        }

        // Gale is just going to shoot the crossbolt immediately, bc some people hate needing to hold buttons down. 
        if(!_control.TOOL_HELD)
        {
            // Releasing the tool button fires at once, with a random split side.
            _split_left = Random.value < 0.5f;
            _ShootCrossBolt();

            _GoToState(GALE_STATE.CROSSBOW_JUST_FIRED, 0f);
            return; // Then return 
        }

       

        // Mouse aiming sets an absolute angle, clears both keyboard side locks, and places the
        // reticule on a circle of radius _reticule_distance.
        if(PT2.director.control.TrackMouseForCrossBow() )
        {
            _cross_locked_left = false;
            _cross_locked_right = false;
            _crossbolt_angle = PT2.director.control.mouse_angle;

            float lol = _crossbolt_angle * Mathf.Deg2Rad; 
            _true_reticule_pos = new Vector3(_reticule_distance * Mathf.Cos(lol), _reticule_distance * Mathf.Sin(lol), 0f);
        }
        else 
        {
            // No control stick input 
            if(_control.IsControlStickDeadZone())
            {
                // With no stick input the side locks clear, so the next keyboard aim chooses its
                // side again.
                _cross_locked_left = false;
                _cross_locked_right = false;
            }
            else 
            {
                // Keyboard with sprint held rotates the aim by 2 degrees per call. The first such
                // call locks a side, and that lock decides which way the up/down keys turn the
                // angle.
                if(_control.KeyboardIsPrimaryController() && _control.SPRINT_HELD)
                {
                    if(_cross_locked_right)
                    {
                        if(_control.LEFT_RIGHT_AXIS < 0f)
                        {
                            _crossbolt_angle += 2f;
                        }
                        else if(_control.LEFT_RIGHT_AXIS > 0f)
                        {
                            _crossbolt_angle -= 2f;
                        }
                        else if(_control.UP_DOWN_AXIS > 0f)
                        {
                            _crossbolt_angle += 2f;
                        }
                        else 
                        {
                            _crossbolt_angle -= 2f;
                        }
                    }
                    else if(_cross_locked_left || (_crossbolt_angle > 90f && _crossbolt_angle < 270f) )
                    {
                        if(_control.LEFT_RIGHT_AXIS < 0f)
                        {
                            _crossbolt_angle += 2f;
                        }
                        else if(_control.LEFT_RIGHT_AXIS > 0f)
                        {
                            _crossbolt_angle -= 2f;
                        }
                        else if(_control.UP_DOWN_AXIS > 0f) // Pressed down 
                        {
                            _crossbolt_angle -= 2f;
                        }
                        else 
                        {
                            _crossbolt_angle += 2f;
                        }
                        _cross_locked_left = true;
                    }
                    else  // Never pressed sprint before, default to right 
                    {
                        if(_control.LEFT_RIGHT_AXIS < 0f)
                        {
                            _crossbolt_angle += 2f;
                        }
                        else if(_control.LEFT_RIGHT_AXIS > 0f)
                        {
                            _crossbolt_angle -= 2f;
                        }
                        else if(_control.UP_DOWN_AXIS > 0f)
                        {
                            _crossbolt_angle += 2f;
                        }
                        else 
                        {
                            _crossbolt_angle -= 2f;
                        }
                        
                        
                        _cross_locked_right = true;
                    }

                    // Wraps the angle: -2 becomes 358 and 362 becomes 2. Exactly 360 is kept as
                    // is.
                    if(_crossbolt_angle < 0f)
                    {
                        _crossbolt_angle += 360f;
                    }

                    if(_crossbolt_angle > 360f)
                    {
                        _crossbolt_angle -= 360f;
                    }

                    float lol = _crossbolt_angle * Mathf.Deg2Rad; 
                    _true_reticule_pos = new Vector3(_reticule_distance * Mathf.Cos(lol), _reticule_distance * Mathf.Sin(lol), 0f);
                }
                else 
                {
                    float lol = Mathf.Atan2( _control.UP_DOWN_AXIS, _control.LEFT_RIGHT_AXIS);
                    // Atan2 returns radians from -π to π, and 57.295776 (180/π) converts them to
                    // degrees, so this path can produce negative angles.
                    _crossbolt_angle = lol * 57.295776f;
                    
                    _true_reticule_pos = new Vector3(_reticule_distance * Mathf.Cos(lol), _reticule_distance * Mathf.Sin(lol), 0f);
                }
                
               
            }
           

        }
        
        
        // The reticule eases toward its target position instead of jumping there.
        GL.C_ElasticMoveTransform(_aim_reticule_trans, _true_reticule_pos , 0.75f, true);


        // The angle is split into 8 sectors. Sectors 2 and 6 are further split at 90 and 270
        // degrees, and every other sector maps to animation 73 plus its number, so sector 0 gives
        // 73.
        int anim_quadrant = GL.M_AngleToQuadrant(_crossbolt_angle, 8);
        // i have this stupid for west facing 
        if(anim_quadrant == 2)
        {
            // North or south 
            if(_crossbolt_angle > 90f)
            {
                _anim.SetInteger(GL.anim, 81);
            }
            else 
            {
                _anim.SetInteger(GL.anim, 75);
            }
        }
        else if(anim_quadrant == 6)
        {
            // North or south 
            if(_crossbolt_angle > 270f)
            {
                _anim.SetInteger(GL.anim, 79);
            }
            else 
            {
                _anim.SetInteger(GL.anim, 82);
            }
        }
        else 
        {
            _anim.SetInteger(GL.anim, 73 + anim_quadrant);
        }

            
        
    }

        void _STATE_SlingshotAiming()
        {
            // Switching items releases the shot: a sound plays and the state jumps to the
            // just-fired state.
            if (PT2.save_file.gales_using_item_ID != PT2.save_file.tool_hud_ID)
            {
                PT2.sound_g.PlayGlobalCommonSfx(173, 1f, 1f, GL.SOUND.ID_CLASS.COMBAT);
                _GoToState(GALE_STATE.SLINGSHOT_JUST_FIRED, 0f);
                return;
            }

            // Down or crouch cancels aiming into a duck.
            if (_control.UP_DOWN_AXIS <= -0.95f || _control.CROUCH_HELD)
            {
                _MoveCancelations(true, true);
                _GoToState(GALE_STATE.GO_TO_DUCK, 0f);
                return; 
            }

            velocity.x *= 0.85f;

            // Reticule aim pattern 
            if (_sling_angle_climbing)
            {
                // The angle ping-pongs between the limits. For example, with limits 0 and 60 and a
                // speed of 5, it climbs to 60, clamps there, then descends back to 0.
                _sling_angle += _sling_reticule_speed;
                if (_sling_angle >= _sling_upper_limit)
                {
                    _sling_angle = _sling_upper_limit;
                    _sling_angle_climbing = false;
                }
            }
            else 
            {
                _sling_angle -= _sling_reticule_speed;
                if (_sling_angle <= _sling_lower_limit)
                {
                    _sling_angle = _sling_lower_limit;
                    _sling_angle_climbing = true;
                }
            }
            // Scales the angle's vector by 10 and clamps it to magnitude 3, so any vector at least
            // 0.3 long puts the reticule 3 units from the center.
            _aim_reticule_trans.localPosition = Vector2.ClampMagnitude(10f * GL.M_AngleToVector2(_sling_angle, 1f), 3f);


            float blink_duration = 0.15f;
            // Subtracting the interval keeps the leftover time. The reticule toggles between white
            // and red every 0.15 seconds, with a tick sound only while it is moving.
            if (_wait_time > blink_duration)
            {
                _wait_time -= blink_duration;
                _aim_reticule1_sprite.color = _aim_reticule1_sprite.color == Color.white ? GL.C_HexToColor("df5656", 255) : Color.white;
                if (_sling_reticule_speed != 0f)
                {
                    PT2.sound_g.PlayGlobalCommonSfx(1, 0.25f, 1f, GL.SOUND.ID_CLASS.COMBAT);
                }
            }

            // Basically the reticule rotates around the circle, and the direction Gale looks is based on that 
            // angle. 
            _wait_time_alt += Time.deltaTime;
            // After 0.625 seconds the pose follows the angle, with separate animations for below
            // 0, below 35 and 35 or more. _wait_time_alt is not reset in this method.
            if (_wait_time_alt > 0.625f)
            {
                if (_sling_angle < 0f)
                {
                    _anim.SetInteger(anim_state, 10);
                }else if (_sling_angle < 35f)
                {
                    _anim.SetInteger(anim_state, 11);
                }
                else
                {
                    _anim.SetInteger(anim_state, 12);
                }
            }
        }
}
