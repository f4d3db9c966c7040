/*
 * Moves the player character from one behaviour state to another in a single central transition
 * routine. It first clears per-state timers and flags and undoes leftovers of the state being
 * left: a paused animator, a held item sprite, a ladder, a carried object, animation speed,
 * looping sound and interaction prompts. A switch on the requested state then sets the animator
 * integer, plays sounds and effects, adjusts velocity or collision, and stores the per-frame
 * handler in StateFn. Some cases redirect by calling _GoToState again and returning at once. Until
 * the switch reassigns StateFn, any check against StateFn sees the handler of the state being
 * left.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;
using Rewired.ControllerExtensions;
using DarkTonic.MasterAudio;

using System;

public partial class GaleLogicOne : MonoBehaviour, IGaleScript, IOwnHurtbox, IOwnHitbox, IScriptActionMoveable, IMessageInterface
{
  /// <summary>
  /// Every state change should go through here so the shared reset runs. new_wait_time seeds
  /// _wait_time, and several cases then overwrite it with their own value. Because the reset comes
  /// first, a case that sets _misc_count, _dust_timer or _wait_time keeps its value.
  /// </summary>
  private void _GoToState(GALE_STATE new_state, float new_wait_time = 0)
  {
    // Counters and latches from the previous state are cleared so they do not carry over into the
    // new one.
    _wait_time = new_wait_time;
    _wait_time_alt = 0;
    _misc_count = 0;
    _teched_landing = false;
    _dust_timer = 0;
    _dmg_upon_landing = 0;
    _queued_up_next_atk_early = false;
    _can_now_do_next_atk = false;

    if (_anim.enabled == false) { _anim.enabled = true; }  // turn on animator in event that you paused at the right time.

    // StateFn is still the old handler here, so this hides the consumable sprite only when leaving
    // the eating/drinking state. The three eating cases further down reveal it again.
    if (StateFn == _STATE_EatOrDrink) { _item_sprite.color = Color.clear; }

    // Any target except the ladder releases the ladder hold, so the ladder cannot keep tracking
    // the transform after the character leaves it.
    if (new_state != GALE_STATE.ON_LADDER && my_ladder != null) { my_ladder.DetachFromLadder(transform); }

    // These listed states are the whole carry, grab, lift, throw and set-down chain, plus landing
    // lag and the freeze before a bounce. They keep the link to the held object. Any other target
    // state drops it.
    if (_liftable_mover.enabled == true && new_state != GALE_STATE.IN_AIR_CARRY && new_state != GALE_STATE.HOVERING_CARRY && new_state != GALE_STATE.HOVERING_CARRY_LOOP && new_state != GALE_STATE.THROWING && new_state != GALE_STATE.GRAB && new_state != GALE_STATE.LIFTING
      && new_state != GALE_STATE.TRANSITION_GRAB_TO_CARRY && new_state != GALE_STATE.CARRY_STATE_1 && new_state != GALE_STATE.CARRY_STATE_2 && new_state != GALE_STATE.SET_LIFTABLE_DOWN_QUICK && new_state != GALE_STATE.SET_LIFTABLE_DOWN_pt1 && new_state != GALE_STATE.SET_LIFTABLE_DOWN_pt2 
      && new_state != GALE_STATE.FREEZE_B4_BOUNCE_FREE && new_state != GALE_STATE.LANDING_LAG)
    { _liftable_mover.BreakConnection(); }

    if (_anim.speed != 1) { _anim.speed = 1; }  // return anim speed to normal just in case.

    // Interaction prompts are cleared for every non-default state. The DEFAULT case re-scans for
    // signs instead.
    if (new_state != GALE_STATE.DEFAULT)
    { PT2.gale_interacter.NoInteractionsCurrently(); }
    // Looping sound is stopped on every transition. Hovering, cooking, slope slipping and drowning
    // start their own loop later in the switch, so this line must stay ahead of the switch.
    PT2.sound_g.StopGaleLoopingSfx();

    // The climb limit is restored to 50 on each transition. MAP_MODE sets it to 0 after this,
    // which only works because the switch runs later.
    _mover2.max_climb_angle = 50;

    // Leaving any state other than OCARINA_PLAYING removes the muffle. That case turns it on again
    // at 0.1.
    if (new_state != GALE_STATE.OCARINA_PLAYING) { PT2.sound_g.Ocarina_MuffleToggle(false, 0.02f); }

    switch (new_state)
    {
      case GALE_STATE.BOUNCE_FREE_LIMITED: _anim.SetInteger(anim_state, 3); StateFn = _STATE_BounceFreeLimited; break;
      // The animator integer is shared with the falling case, and a rotation wobble is added.
      case GALE_STATE.BOUNCE_REPELLED:
        _anim.SetInteger(anim_state, 3);
        PT2.juicer.J_RotateSineWobble(_sprite_transform, 0.7f, 8f);
        StateFn = _STATE_BounceRepelled;
        break;

      // If sprint was pressed within the last 7 input frames, the landing becomes a roll.
      // Otherwise normal lag recovery follows.
      case GALE_STATE.LANDING_LAG:
        _GroundImpactDust();
        if (_control.num_frames_since_last_SPRINT_PRESSED < 7)
        {
          // The roll direction is re-aimed only when the stick is pushed past 0.8. The x scale
          // keeps its magnitude and only takes the sign of the stick.
          if (Mathf.Abs(_control.LEFT_RIGHT_AXIS) > 0.8f)
          {
            if (_control.LEFT_RIGHT_AXIS > 0) { _transform.localScale = new Vector3(Mathf.Abs(_transform.localScale.x), _transform.localScale.y, _transform.localScale.z); }
            else { _transform.localScale = new Vector3(-Mathf.Abs(_transform.localScale.x), _transform.localScale.y, _transform.localScale.z); }
          }
          // This is a nested transition. The inner call resets _dust_timer to 0 and records
          // ROLLING as the current enum.
          _GoToState(GALE_STATE.ROLLING, 0.55f);
          // This must come after the nested call, or the reset inside it would wipe the -0.15
          // value. The return then skips the enum assignment at the end of this outer call.
          _dust_timer = -0.15f;
          return;
        }
        else
        {
          // Landing while still linked to a liftable uses the carry animation and a squash wobble
          // instead of the plain landing pose.
          if (_liftable_mover.enabled == true)
          {
            _anim.SetInteger(anim_state, 23);
            PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.25f, 0.15f, 2);
          }
          else { _anim.SetInteger(anim_state, 4); }
          StateFn = _STATE_LagRecovery;
        }
        break;

      case GALE_STATE.GRAB_WHIFF:
        _anim.SetInteger(anim_state, 119);
        _anim.ForceStateNormalizedTime(0);
        PT2.sound_g.PlayCommonSfx(155, _transform.position, 1, 0, 1, 0);
        // The caller's wait time is replaced by a fixed negative value, which _STATE_FiredRecovery
        // reads.
        _wait_time = -0.417f;
        StateFn = _STATE_FiredRecovery;
        break;

      case GALE_STATE.HURT:
        _MoveCancelations(false, false);
        _anim.SetInteger(anim_state, 35);
        // The bounce count comes from the wait time passed in. A wait time of -3 gives |-2.1| =
        // 2.1, cast to 2 bounces. The default 0 gives 0.9, which becomes 0 bounces.
        _hurt_bounces_left = (int)Mathf.Abs(_wait_time + 0.9f);
        StateFn = _STATE_Hurt;
        break;

      case GALE_STATE.DEFAULT:
        // Hitbox configuration 0 is used for standing. Ducking uses 1, rolling uses 2 and the map
        // uses 10.
        _SetHitboxConfiguration(0);
        StateFn = _STATE_Default;
        PT2.gale_interacter.ScanForInteractSigns();
        break;

      case GALE_STATE.IN_AIR:
        if (Mathf.Abs(_control.LEFT_RIGHT_AXIS) > 0.5f)
        {
          // Past half tilt, facing snaps to exactly one or GL.flipped_x. Unlike the landing-lag
          // flip, the whole scale vector is replaced.
          _transform.localScale = (_control.LEFT_RIGHT_AXIS > 0 ? Vector3.one : GL.flipped_x);
        }
        // Rising while jump is still held picks the ascending animation. Falling, or rising with
        // jump released, picks the other one.
        if (velocity.y > 0 && _control.JUMP_PRESSED == true) { _anim.SetInteger(anim_state, 2); }
        else { _anim.SetInteger(anim_state, 3); }
        StateFn = _STATE_InAir;
        break;

      // All four hover variants share this setup. Only HOVERING and HOVERING_CARRY play the start
      // sound. The _LOOP variants only change the animation.
      case GALE_STATE.HOVERING:
      case GALE_STATE.HOVERING_LOOP:
      case GALE_STATE.HOVERING_CARRY:
      case GALE_STATE.HOVERING_CARRY_LOOP:
        if (new_state == GALE_STATE.HOVERING) { PT2.sound_g.PlayGlobalCommonSfx(94, 1, 1, 2); _anim.SetInteger(anim_state, 66); }
        else if (new_state == GALE_STATE.HOVERING_LOOP) { _anim.SetInteger(anim_state, 68); }
        else if (new_state == GALE_STATE.HOVERING_CARRY) { _anim.SetInteger(anim_state, 67); PT2.sound_g.PlayGlobalCommonSfx(94, 1, 1, 2); }
        else { _anim.SetInteger(anim_state, 69); }

        // StateFn is still the previous handler, so hovering started out of a leap gets a stronger
        // wobble (8 instead of 4).
        PT2.juicer.J_RotateSineWobble(_sprite.transform, 1, StateFn == _STATE_Leap ? 8 : 4);
        PT2.sound_g.PlayGaleLoopingSfx(93);
        // Stamina is charged on entry to every hover variant, including the loop ones.
        _UseUpStamina(STAMINA_ATTACK_COST);
        // This is the spawn point for the puff particles, 0.825 units below the character's
        // position.
        Vector3 center_of_nothing = new Vector3(_transform.position.x, _transform.position.y - 0.825f, 0);

        // Seven particles are spawned. Each gets a random angle between 240 and 300 and a second
        // argument between 3 and 5 for GL.M_AngleToVector2.
        for (int i = 0; i < 7; ++i)
        { PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, center_of_nothing, 2, GL.M_AngleToVector2(240 + 60 * UnityEngine.Random.value, 3 + 2 * UnityEngine.Random.value),
            DIRECTION.NONE, GL.white_color, false); }

        StateFn = _STATE_Hovering;
        break;

      case GALE_STATE.GO_TO_DUCK:
        _SetHitboxConfiguration(1);
        _anim.SetInteger(anim_state, 4);
        StateFn = _STATE_Ducking;
        break;

      case GALE_STATE.ROLLING:
        _SetHitboxConfiguration(2);
        _anim.SetInteger(anim_state, 5);
        _anim.ForceStateNormalizedTime(0);
        // Only an x scale of exactly -1 rolls left. Any other scale rolls right at full sprint
        // speed.
        velocity.x = _transform.localScale.x == -1 ? -max_vx_sprint : max_vx_sprint;
        // Dust is emitted at the feet. The direction argument is cast from 0 when facing right and
        // 1 otherwise.
        _EmitDustOrWaterParticle(0, -0.75f, (DIRECTION)(_transform.localScale.x > 0 ? 0 : 1), 4);
        PT2.sound_g.PlayGlobalCommonSfx(107 , 1, GL.M_RandomPitch(1f, 0.1f), 1);
        StateFn = _STATE_Rolling;
        break;

      // Motion is zeroed so leftover velocity or momentum cannot push the character off the ladder
      // on the first frame.
      case GALE_STATE.ON_LADDER: _anim.SetInteger(anim_state, 6); momentum = velocity = Vector3.zero; StateFn = _STATE_ClimbingLadder; break;

      case GALE_STATE.FREEZE_B4_BOUNCE_FREE: momentum = velocity = Vector3.zero; StateFn = _STATE_FreezeB4BounceFree; break;

      case GALE_STATE.IN_AIR_CARRY:
        if (velocity.y > 0) { _anim.SetInteger(anim_state, 24); }
        else { _anim.SetInteger(anim_state, 25); }
        // The sprint flag survives only when the previous handler was the leap, so a leap that
        // picks something up keeps leap speed in the air.
        _is_sprinting = (StateFn == _STATE_Leap) ? true : false;
        StateFn = _STATE_InAirCarry;
        break;

      // Unlike GO_TO_DUCK, no animator integer is set, so whatever animation is already playing
      // stays.
      case GALE_STATE.DUCK_STATE:
        _SetHitboxConfiguration(1);
        StateFn = _STATE_Ducking;
        break;

      case GALE_STATE.THROWING: _anim.SetInteger(anim_state, 26); StateFn = _STATE_Throwing; break;

      case GALE_STATE.GRAB:
        PT2.sound_g.PlayGlobalCommonSfx(246, 1, GL.M_RandomPitch(1f, 0.1f), 0);
        PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite_transform, Vector3.one, 0.25f, 0.15f, 1, xy_x_y: 0);
        _anim.SetInteger(anim_state, 46);
        // The lift timer restarts on each new grab.
        time_to_lift = 0;
        StateFn = _STATE_Grab;
        break;

      case GALE_STATE.LIFTING:
        // A weight of 4 or more, or no room above the head, takes the slow path where the object
        // rises over time. Otherwise it snaps straight to the top.
        if (_liftable_mover._logic.weight >= 4 || _liftable_mover.HeadSpaceAboveGaleClear() == false)
        {
          if (_liftable_mover._logic.weight >= 4)
          {
            PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite_transform, Vector3.one, 0.35f, 0.15f, 1, xy_x_y: 0); _anim.SetInteger(anim_state, 107);
          }
          else { _anim.SetInteger(anim_state, 40); }

          _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.RISE_ABOVE_GALE);
          StateFn = _STATE_MovingLiftable;
        }
        else
        {
          _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.SKIP_TO_TOP_OF_GALE);
          Vector3 old_liftable_position = _liftable_mover._liftable_transform.position;
          // The object is moved instantly to _ideal_distance above the character. Its sprite is
          // then tweened from the old offset so it still appears to travel. For example, an object
          // at (3,1) with the character at (2,1) and an ideal distance of 1.5 lands at (2,2.5),
          // and the tween starts from an offset of (1,-1.5).
          _liftable_mover._liftable_transform.position = new Vector3(_transform.position.x, _transform.position.y + _liftable_mover._ideal_distance, 0);
          PT2.juicer.J_DisplaceTween(_liftable_mover._logic._sprite.transform, new Vector3(old_liftable_position.x - _liftable_mover._liftable_transform.position.x, old_liftable_position.y - _liftable_mover._liftable_transform.position.y, 0), 0.2f, LeanTweenType.easeInQuad, 0.125f, true);

          _anim.SetInteger(anim_state, 115);
          _wait_time = -0.25f;
          PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite_transform, Vector3.one, 0.25f, 0.15f, 1, xy_x_y: 0);
          PT2.sound_g.PlayGlobalCommonSfx(227, 1, GL.M_RandomPitch(1.0f, 0.1f), 0);
          StateFn = _STATE_Carrying;
        }
        break;

      case GALE_STATE.TRANSITION_GRAB_TO_CARRY:
        _anim.SetInteger(anim_state, 41);
        _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.GET_OVER_GALE_HEAD);
        StateFn = _STATE_MovingLiftable;
        break;

      case GALE_STATE.CARRY_STATE_1:
        _anim.SetInteger(anim_state, 23);
        _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.CARRIED_BY_GALE);
        StateFn = _STATE_Carrying;
        break;

      // No mover behaviour is set here, so the liftable keeps whatever behaviour it already had.
      case GALE_STATE.CARRY_STATE_2: _anim.SetInteger(anim_state, 23); StateFn = _STATE_Carrying; break;

      case GALE_STATE.IN_AIR_LEAPING_STATE:
        // Leap speed follows facing. Any positive x scale goes right, and anything else goes left.
        velocity.x = (_transform.localScale.x > 0 ? max_vx_sprint : -1 * max_vx_sprint);
        _anim.SetInteger(anim_state, 129);
        // The previous-frame height is cleared before the leap handler starts comparing frames.
        y_last_frame = 0;
        StateFn = _STATE_Leap;
        break;

      case GALE_STATE.SET_LIFTABLE_DOWN_QUICK:
        // This mirrors the quick lift. The object jumps to the drop location, and the sprite
        // tweens from where it was.
        _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.SKIP_TO_BOTTOM_OF_GALE);
        Vector3 old_position = _liftable_mover._liftable_transform.position;
        _liftable_mover._liftable_transform.position = _liftable_mover._location_to_drop_box;
        PT2.juicer.J_DisplaceTween(_liftable_mover._logic._sprite.transform, new Vector3(old_position.x - _liftable_mover._liftable_transform.position.x, old_position.y - _liftable_mover._liftable_transform.position.y, 0), 0.2f, LeanTweenType.easeOutQuad, 0, true);

        _anim.SetInteger(anim_state, 128);
        PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite_transform, Vector3.one, 0.25f, 0.15f, 1, xy_x_y: 0);
        PT2.sound_g.PlayGlobalCommonSfx(227, 1, GL.M_RandomPitch(0.7f, 0.1f), 0);
        StateFn = _STATE_MovingLiftable;
        break;

      case GALE_STATE.SET_LIFTABLE_DOWN_pt1:
        // When the space ahead is clear, this becomes the quick set-down. The nested call records
        // SET_LIFTABLE_DOWN_QUICK as the current enum, and the return skips this call's
        // assignment.
        if (_liftable_mover.SpaceInFrontOfGaleClear()) { _GoToState(GALE_STATE.SET_LIFTABLE_DOWN_QUICK, 0); return; }
        _anim.SetInteger(anim_state, 42);
        _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.GET_AWAY_FROM_GALE);
        StateFn = _STATE_MovingLiftable;
        break;

      case GALE_STATE.SET_LIFTABLE_DOWN_pt2: _anim.SetInteger(anim_state, 43); _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.DROPPED_BY_GALE); StateFn = _STATE_MovingLiftable; break;

      case GALE_STATE.SPRINT_STATE:
        if (Mathf.Abs(_control.LEFT_RIGHT_AXIS) > 0.5f)
        {
          _transform.localScale = (_control.LEFT_RIGHT_AXIS > 0 ? Vector3.one : GL.flipped_x);
        }
        // Dust is emitted behind the character: on the left side when facing right, and the
        // reverse when facing left.
        if (_transform.localScale.x > 0) { _EmitDustOrWaterParticle(-0.3f, -0.75f, DIRECTION.LEFT, -1); }
        else { _EmitDustOrWaterParticle(0.3f, -0.75f, DIRECTION.RIGHT, -1); }
        velocity.x = _transform.localScale.x > 0 ? max_vx_sprint : -max_vx_sprint;
        _anim.SetInteger(anim_state, 21);
        StateFn = _STATE_Sprinting;
        _FX_SprintGlowing();
        break;

      case GALE_STATE.SKID_STATE:
        // Partly submerged, skidding splashes water forward with an extra spread value and plays a
        // splash sound. On dry ground it kicks dust backward instead.
        if (_percent_submersed_in_water > 0) {
          if (_transform.localScale.x > 0) { _EmitDustOrWaterParticle(-0.3f, -0.75f, DIRECTION.RIGHT, 4, 0.8f); }
          else { _EmitDustOrWaterParticle(0.3f, -0.75f, DIRECTION.LEFT, 4, -0.8f); }
          PT2.sound_g.PlayCommonSfx(141 , _transform.position, 1, 0.4f, GL.M_RandomPitch(1, 0.1f), 0);
        }
        else {
          if (_transform.localScale.x > 0) { _EmitDustOrWaterParticle(-0.3f, -0.75f, DIRECTION.LEFT, -1); }
          else { _EmitDustOrWaterParticle(0.3f, -0.75f, DIRECTION.RIGHT, -1); }
        }
        PT2.sound_g.PlayGlobalCommonSfx(174 , 1, GL.M_RandomPitch(1, 0.1f), 1);
        _anim.SetInteger(anim_state, 58);
        StateFn = _STATE_Skidding;
        break;

      case GALE_STATE.SLINGSHOT_AIMING:
        PT2.sound_g.PlayGlobalCommonSfx(1, 0.25f, 1, 2);
        _aim_reticule1_sprite.color = Color.white;
        _anim.SetInteger(anim_state, 8);
        // Holding up past 0.75 starts aiming at the upper limit. Otherwise aiming starts at the
        // lower limit.
        if (_control.UP_DOWN_AXIS > 0.75f) { _sling_angle = _sling_upper_limit; }
        else { _sling_angle = _sling_lower_limit; }
        // The direction vector is scaled by 10, then clamped to magnitude 3, so the reticule
        // starts at most 3 units from the character.
        _aim_reticule_trans.localPosition = Vector2.ClampMagnitude(10f * GL.M_AngleToVector2(_sling_angle, 1), 3f);
        _aim_reticule_trans.gameObject.SetActive(true);
        // The reticule moves at 2.4 when the save file's tool_hud_ID is 28, and at 1.8 otherwise.
        _sling_reticule_speed = (PT2.save_file.tool_hud_ID == 28) ? 2.4f : 1.8f;
        _sling_angle_climbing = true;
        StateFn = _STATE_SlingshotAiming;
        break;

      case GALE_STATE.SLINGSHOT_JUST_FIRED:
        _aim_reticule_trans.gameObject.SetActive(false);
        _anim.SetInteger(anim_state, 9);
        _wait_time = -0.25f;
        StateFn = _STATE_FiredRecovery;
        break;

      case GALE_STATE.CROSSBOW_AIMING:
        // Palette variant 1 is used when tool_hud_ID is 38. Variant 0 is used otherwise. The
        // firing case makes the same choice.
        if (PT2.save_file.tool_hud_ID == 38)
        { ChangePaletteAndStats(GALE_PALETTE_GROUP.CROSSBOW, 1, false); }
        else { ChangePaletteAndStats(GALE_PALETTE_GROUP.CROSSBOW, 0, false); }
        // Facing must be read before the scale is reset to one below. From then on, left or right
        // is carried by the bolt angle and the animation, not by a sprite flip.
        if (_transform.localScale.x > 0)
        { _crossbolt_angle = 0; _anim.SetInteger(GL.anim, 73); }
        else { _crossbolt_angle = 180; _anim.SetInteger(GL.anim, 77); }
        _aim_reticule_trans.gameObject.SetActive(true); _aim_reticule1_sprite.color = Color.white;
        _transform.localScale = Vector3.one;
        float angle = _crossbolt_angle * Mathf.Deg2Rad;
        // The reticule sits on a circle of radius _reticule_distance. At 180 degrees it is placed
        // at (-distance, 0).
        _true_reticule_pos = new Vector3(_reticule_distance * Mathf.Cos(angle), _reticule_distance * Mathf.Sin(angle), 0);
        _aim_reticule_trans.localPosition = _true_reticule_pos;
        PT2.sound_g.PlayGlobalCommonSfx(195, 1, GL.M_RandomPitch(1.2f,0.1f), 1);
        _cross_locked_left = false; _cross_locked_right = false;
        PT2.director.control.ResetMouse();
        StateFn = _STATE_CrossbowAiming;
        break;

      case GALE_STATE.CROSSBOW_JUST_FIRED:
        _aim_reticule_trans.gameObject.SetActive(false);
        _anim.SetInteger(anim_state, 83);
        // Tool 38 recovers faster. It uses a wait of -0.25 instead of -0.5, an animator speed of
        // 1.6 and half the airborne recoil (1.5 instead of 3). The recoil always pushes opposite
        // to facing.
        if (PT2.save_file.tool_hud_ID == 38)
        {
          ChangePaletteAndStats(GALE_PALETTE_GROUP.CROSSBOW, 1, false);
          _wait_time = -0.25f;
          // This speed holds only until the next transition, because the shared reset sets
          // animator speed back to 1.
          _anim.speed = 2f - 0.4f;
          if (_mover2.collision_info.below == false) { velocity.x = _transform.localScale.x > 0 ? -1.5f : 1.5f; }
        }
        else
        {
          ChangePaletteAndStats(GALE_PALETTE_GROUP.CROSSBOW, 0, false); _wait_time = -0.5f;
          if (_mover2.collision_info.below == false) { velocity.x = _transform.localScale.x > 0 ? -3 : 3; }
        }
        StateFn = _STATE_FiredRecovery;
        break;

      case GALE_STATE.FISH_ROD_CHARGE:
        _anim.SetInteger(GL.anim, 93);
        // The lure is reset to inactive whenever a new cast starts charging.
        _fish_lure_logic.GoToState(FishLureLogic.LURE_STATE.INACTIVE);
        StateFn = _STATE_FishRodCharge;
        break;

      case GALE_STATE.FISH_ROD_CAST:
        _anim.SetInteger(GL.anim, 94);
        StateFn = _STATE_FishRodCast;
        break;

      case GALE_STATE.FISH_ROD_REELING:
        _anim.SetInteger(GL.anim, 95);
        StateFn = _STATE_FishRodReeling;
        break;

      case GALE_STATE.CAUGHT_FISH:
        _anim.SetInteger(GL.anim, 96);
        StateFn = _STATE_FishCatching;
        break;

      case GALE_STATE.JAVELIN_PUTAWAY:
        _anim.SetInteger(anim_state, 63);
        _wait_time = -0.25f;
        StateFn = _STATE_FiredRecovery;
        break;

      // JAVELIN_GET and JAVELIN_GET_LEAP differ only in whether sprint speed is kept.
      case GALE_STATE.JAVELIN_GET: _anim.SetInteger(anim_state, 13); _is_sprinting = false; StateFn = _STATE_JavelinGetAndHold; break;
      case GALE_STATE.JAVELIN_GET_LEAP: _anim.SetInteger(anim_state, 13); _is_sprinting = true; StateFn = _STATE_JavelinGetAndHold; break;

      case GALE_STATE.OCARINA_GET:
        PT2.sound_g.PlayGlobalCommonSfx(172, 1, 1, 2);
        // DEBUG_PLAYING_FLUTE switches each ocarina case to a parallel set of animations.
        _anim.SetInteger(anim_state, DEBUG_PLAYING_FLUTE ? 108 : 98);
        StateFn = _STATE_OcarinaGet;
        break;

      case GALE_STATE.OCARINA_PLAYING:
        _anim.SetInteger(anim_state, DEBUG_PLAYING_FLUTE ? 114 : 104);
        _is_sprinting = false;
        // A fresh play session starts with an empty note sequence.
        _curr_song = string.Empty;
        PT2.sound_g.Ocarina_MuffleToggle(true, 0.1f);
        StateFn = _STATE_OcarinaPlaying;
        break;

      case GALE_STATE.OCARINA_PUTAWAY:
        _anim.SetInteger(anim_state, DEBUG_PLAYING_FLUTE ? 109 : 99);
        _wait_time = -0.395f;
        StateFn = _STATE_FiredRecovery;
        break;

      case GALE_STATE.OCARINA_FINISHED:
        _anim.SetInteger(anim_state, DEBUG_PLAYING_FLUTE ? 116 : 106);
        _wait_time = -2.286f;
        StateFn = _STATE_FiredRecovery;
        break;

      case GALE_STATE.COOKING:
        // The character turns to face the fire's x position before the minigame begins.
        _transform.localScale = _fire_location > _transform.position.x ? Vector3.one : GL.flipped_x;
        _anim.SetInteger(GL.anim, 88);
        PT2.sound_g.PlayGaleLoopingSfx(202);
        _cook_interface.InitiateCookingMinigame(DEBUG_CAN_COOK_BETTER);
        if (DEBUG_CAN_COOK_BETTER) { ChangePaletteAndStats(GALE_PALETTE_GROUP.COOK_WARE, 1, false); }
        StateFn = _STATE_Cooking;
        break;

      case GALE_STATE.COOKING_SUCCESS:
        _wait_time = -3;
        _anim.SetInteger(GL.anim, 89);
        StateFn = _STATE_CookingRecovery;
        break;

      case GALE_STATE.COOKING_FAIL:
        _wait_time = -3.111f;
        _anim.SetInteger(GL.anim, 92);
        StateFn = _STATE_CookingRecovery;
        break;

      case GALE_STATE.LAMP_CRANK:
      case GALE_STATE.LAMP_CRANK_LEAP:
        PT2.sound_g.PlayGlobalCommonSfx(172 , 1 , 1 , 2);
        _anim.SetInteger(anim_state, 55);
        _is_sprinting = (new_state == GALE_STATE.LAMP_CRANK_LEAP);
        StateFn = _STATE_LampCranking;
        break;

      case GALE_STATE.LAMP_PUTAWAY:
        PT2.sound_g.PlayGlobalCommonSfx(173, 1, 1, 2);
        _anim.SetInteger(anim_state, 56);
        StateFn = _STATE_PutToolAway;
        _wait_time = 0f;
        break;

      case GALE_STATE.SHOOT_KOBOLD_GUN:
      case GALE_STATE.SHOOT_KOBOLD_GUN_LEAP:
        _is_sprinting = (new_state == GALE_STATE.SHOOT_KOBOLD_GUN_LEAP);
        _anim.SetInteger(anim_state, 47);
        _anim.ForceStateNormalizedTime(0);
        StateFn = _STATE_KoboldMissileDraw;
        break;

      case GALE_STATE.KOBOLD_GUN_PUTAWAY:
        _anim.SetInteger(anim_state, 49);
        StateFn = _STATE_PutToolAway;
        _wait_time = 1/20f; // 1 frame.
        break;

      // No wait time is set, so _STATE_PutToolAway starts with the value passed in by the caller.
      case GALE_STATE.JAVELIN_THROW: _anim.SetInteger(anim_state, 15); StateFn = _STATE_PutToolAway; break;

      // The three consume states all bring out the item sprite. Leaving _STATE_EatOrDrink clears
      // it through the check near the top of this method.
      case GALE_STATE.EATING_STATE: _anim.SetInteger(anim_state, 32); _ItemSpriteOperations(ITEM_SPRITE_OP.TAKE_OUT_TO_CONSUME); StateFn = _STATE_EatOrDrink; break;

      case GALE_STATE.DRINKING_STATE: _anim.SetInteger(anim_state, 33); _ItemSpriteOperations(ITEM_SPRITE_OP.TAKE_OUT_TO_CONSUME); StateFn = _STATE_EatOrDrink; break;

      case GALE_STATE.EATING_FROM_BOX_STATE: _anim.SetInteger(anim_state, 84); _ItemSpriteOperations(ITEM_SPRITE_OP.TAKE_OUT_TO_CONSUME);  StateFn = _STATE_EatOrDrink; break;

      case GALE_STATE.ATK_HOLD_CHARGE: _anim.SetInteger(anim_state, 28); _is_sprinting = false; StateFn = _STATE_HoldAttackCharge; break;

      case GALE_STATE.ATK_ONE:
        PT2.sound_g.PlayGlobalCommonSfx(3, 1, GL.M_RandomPitch(1f, 0.1f), 1);
        _anim.SetInteger(anim_state, 17);
        StateFn = _STATE_AttackForward;
        break;

      case GALE_STATE.ATK_TWO: PT2.sound_g.PlayGlobalCommonSfx(3, 1, GL.M_RandomPitch(1f, 0.1f), 1);
        _anim.SetInteger(anim_state, 18);
        StateFn = _STATE_AttackForward;
        break;

      case GALE_STATE.ATK_CHARGED:
        PT2.sound_g.PlayGlobalCommonSfx(165, 1 , 1 , 2);
        _anim.SetInteger(anim_state, 27);
        _anim.ForceStateNormalizedTime(0);
        StateFn = _STATE_AttackForward;
        break;

      case GALE_STATE.ATK_FAIR:
        // The aerial attack animation runs at 1.35 speed until the next transition resets it. The
        // leap variant below differs only in the sprint flag and the handler.
        PT2.sound_g.PlayGlobalCommonSfx(178, 1, GL.M_RandomPitch(1f, 0.1f), 1); _anim.SetInteger(anim_state, 19); _anim.speed = 1.35f; _is_sprinting = false; StateFn = _STATE_AerialAttack;
        break;

      case GALE_STATE.ATK_LEAP_FAIR:
        PT2.sound_g.PlayGlobalCommonSfx(178, 1, GL.M_RandomPitch(1f, 0.1f), 1); _anim.SetInteger(anim_state, 19); _is_sprinting = true; _anim.speed = 1.35f; StateFn = _STATE_LeapAerialAttack;
        break;

      case GALE_STATE.ATK_HARPY_WHIRL:
        _UseUpStamina(35);
        PT2.sound_g.PlayGlobalCommonSfx(178, 1, GL.M_RandomPitch(1f, 0.1f), 1);
        _anim.SetInteger(anim_state, 86);
        // The previous handler decides the variant. A whirl from a leap keeps sprint speed and
        // uses the leap attack handler.
        if (StateFn == _STATE_Leap) { StateFn = _STATE_LeapAerialAttack; _is_sprinting = true;  }
        else { StateFn = _STATE_AerialAttack; _is_sprinting = false; }
        break;

      case GALE_STATE.ATK_HEADBUTT:
        _anim.SetInteger(anim_state, 39);
        // The headbutt speed is 1.3 times sprint speed in the facing direction. Only an x scale of
        // exactly -1 counts as facing left.
        velocity.x = _transform.localScale.x == -1 ? -max_vx_sprint : max_vx_sprint;
        velocity.x *= 1.3f;
        if (_transform.localScale.x > 0)
        { PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff"); }
        else
        { PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff"); }
        PT2.sound_g.PlayGlobalCommonSfx(107, 1, GL.M_RandomPitch(0.7f, 0.1f), 1);
        PT2.sound_g.PlayGlobalCommonSfx(111, 1, 1, 2);
        PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite_transform, Vector3.one, 0.25f, 0.2f, 1, 1);
        // The knockback angle depends on facing. It is 150 when facing left, and the named
        // constant otherwise.
        _hitbox_head.attack_stats.knock_back_angle = _transform.localScale.x > 0 ? STAMINA_SWIMDASH_COST : 150;
        // Damage is the table entry for the headbutt plus the current attack buff.
        _hitbox_head.attack_stats.damage_amount = DB.AT_map["p1_gale_headbutt"].damage_amount + _atk_buff_power;
        _hitbox_head.Activate(0.5f, 0f);
        StateFn = _STATE_Headbutt;
        break;

      case GALE_STATE.SLIP_ON_SLOPE:
        _anim.SetInteger(anim_state, 71);
        Vector2 slope_angles = _mover2.GaleScanSlopeAngles();
        // The character faces right when the first scanned slope angle is larger than the second,
        // and is flipped otherwise.
        if (slope_angles.x > slope_angles.y) { _transform.localScale = Vector3.one; }
        else { _transform.localScale = GL.flipped_x; }
        PT2.sound_g.PlayGaleLoopingSfx(192);
        PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.5f, 6);
        StateFn = _STATE_SlippingDownSlope;
        break;
      case GALE_STATE.WATER_JUST_DIVED:
        _aim_reticule_trans.gameObject.SetActive(false);
        GL.E_ScareFish(_transform.position, 6, 1);
        PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.4f, 0.15f * _fall_time, 2);
        // The fall time is reduced by 0.02 and then capped at 1. That value drives the splash size
        // and the rise rate below.
        _fall_time -= 0.02f;
        if (_fall_time > 1) { _fall_time = 1; }
        // The splash plays only when the previous state was not already a water state, so moving
        // between water states does not splash again.
        if (_InWaterState() == false)
        {
          string temp_col = "ffffff";
          Vector3 v = GL.E_FindWaterSurface(_transform.position, 2, ref temp_col);
          // Below 0.7 the splash is the smaller variant with a softer sound. At 0.7 or more the
          // larger one plays.
          if (_fall_time < 0.7f)
          { PT2.sound_g.PlayGlobalCommonSfx(141, 0.75f, 1, 2); PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, v, 1, Vector2.zero, DIRECTION.UP, temp_col); }
          else
          { PT2.sound_g.PlayGlobalCommonSfx(142, 1, 1, 2); PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, v, 2, Vector2.zero, DIRECTION.UP, temp_col); }
        }
        // The rise rate grows as fall time shrinks. A fall time of 1 gives 16, 0.5 gives 38, and 0
        // gives 60.
        _water_rise_rate = 16 + 11 * 4 * (1 - _fall_time);
        _SetHitboxConfiguration(0);
        // Without the swim ability the dive leads to drowning, with its own looping sound.
        if (DEBUG_CAN_SWIM == false) { _anim.SetInteger(anim_state, 61); PT2.sound_g.PlayGaleLoopingSfx(167); StateFn = _STATE_Drowning; }
        else { _anim.SetInteger(anim_state, 38);  StateFn = _STATE_DivedIntoWater; }
        break;
      case GALE_STATE.WATER_FLOATING: _SetHitboxConfiguration(0); _anim.SetInteger(anim_state, 36);  StateFn = _STATE_FloatOnWater; break;
      case GALE_STATE.WATER_DASH:
        _anim.SetInteger(GL.anim, 70);
        GL.E_ScareFish(_transform.position, 5, 1);
        StateFn = _STATE_WaterDash;
        break;

      case GALE_STATE.MOVE_TO_SPEAK_WITH_NPC:
        // The character walks at 2.5 toward the stored x position, facing that way.
        if (_transform.position.x < _position_x_to_speak_with_npc)
        { _transform.localScale = Vector3.one; velocity.x = 2.5f; }
        else
        { _transform.localScale = GL.flipped_x; velocity.x = -2.5f; }
        _anim.SetInteger(anim_state, 1);
        StateFn = _STATE_MoveToSpeakWithNpc;
        break;

      case GALE_STATE.REMOTE_CONTROLLED_NO_GRAV:
        velocity = momentum = Vector2.zero;
        // The collision box and hurtbox are switched off while remote controlled.
        // EXIT_REMOTE_CONTROLS turns both back on.
        _platbox.enabled = false;
        _hurtbox.Activate(false, 0, 0);
        StateFn = _STATE_RC_MovementNoGravity;
        break;

      case GALE_STATE.EXIT_REMOTE_CONTROLS:
        // The grounded flag is forced on so the default handler treats the character as standing,
        // and the sprite's sort order is restored.
        _mover2.collision_info.below = true;
        _platbox.enabled = true;
        _hurtbox.Activate(true, 0, 0);
        _anim.SetInteger(anim_state, 0);
        GL.ResolveSpriteRenderOrder(_sprite, "game_objects,50");
        StateFn = _STATE_Default;
        PT2.gale_interacter.ScanForInteractSigns();
        break;

      case GALE_STATE.KAIN_BACKUP:
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, transform.position, 4, Vector2.zero, DIRECTION.RIGHT, null);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, transform.position, 5, Vector2.zero, DIRECTION.RIGHT, null);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, transform.position, 6, Vector2.zero, DIRECTION.RIGHT, null);
        PT2.sound_g.PlayGlobalUncommonSfx("p1_kobold_boss_sword_hit", 1, 1, 2);
        // A cutscene instruction string is handed to the scripting system. It runs right after
        // three bursts of impact particles.
        PT2.GIS_ProcessInstructions("CONTINUE_IF,OC_ABSENT,kain_in_progress|cutscene,take_control$true,line$KAIN_INTERCEPTS", Vector3.zero);
        _anim.SetInteger(anim_state, 35);
        _finished_consuming = false;
        StateFn = _STATE_Paralyzed;
        break;

      case GALE_STATE.PARALYZED: _anim.SetInteger(anim_state, 35); _finished_consuming = false; StateFn = _STATE_Paralyzed; break;

      case GALE_STATE.TIED_UP:
        PT2.juicer.J_RotateTween(_sprite.transform, 360, Vector3.zero, 0.35f, LeanTweenType.easeOutCirc);
        _anim.SetInteger(anim_state, 127); _finished_consuming = false; StateFn = _STATE_TiedUp;
        break;

      case GALE_STATE.HEADBUTT_STUN: _anim.SetInteger(anim_state, 53); PT2.juicer.J_ScaleSineWobble(_sprite_transform, 1.75f, 0.1f, 3); StateFn = _STATE_Recovery; break;

      case GALE_STATE.COMBOED_EATENED: _anim.SetInteger(anim_state, 35); velocity = momentum = Vector2.zero; StateFn = _STATE_ComboedDevoured; break;
      case GALE_STATE.UNCOMBOED_SPATOUT: _anim.SetInteger(anim_state, 35);  StateFn = _STATE_Hurt; break;

      case GALE_STATE.KNOCKED_OUT_ON_FLOOR: _anim.SetInteger(anim_state, 65);  StateFn = _STATE_KnockedOutOnFloor; break;
      case GALE_STATE.KNOCKED_OUT_ON_FLOOR_2: _anim.SetInteger(anim_state, 65); StateFn = _STATE_KnockedOutOnFloor2; break;

      case GALE_STATE.SLEEPING: _anim.SetInteger(anim_state, 16);
        velocity = momentum = Vector2.zero;
        if (_transform.localScale.x > 0) { _transform.position += new Vector3(0.026f, 0.125f, 0); } // balance it
        else { _transform.position += new Vector3(-0.026f, 0.125f, 0); }

        PT2.gale_interacter.stats.hp = PT2.gale_interacter.stats.max_hp;
        PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp);

        StateFn = _STATE_Sleeping;
        break;

      case GALE_STATE.SLEEPING_LIGHT:
      case GALE_STATE.SLEEPING_LIGHT_STATUE:
        _anim.SetInteger(anim_state, 121);
        _transform.position += new Vector3(0, -0.282f, 0); // balance it
        // This is set after the shared reset zeroed the counter, so the sleeping handler starts
        // from 2.
        _misc_count = 2;
        if (new_state == GALE_STATE.SLEEPING_LIGHT_STATUE) {
          // The statue variant fully heals the character. Plain light sleep only lifts HP to half
          // of max.
          PT2.gale_interacter.stats.hp = PT2.gale_interacter.stats.max_hp;
          PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp);
          PT2.hud_heart.ForceCancelBlareSfx();
        }
        else if (new_state == GALE_STATE.SLEEPING_LIGHT) {
          // Integer division rounds down. With a max of 7 the target is 3, so HP 2 becomes 3 while
          // HP 5 is left as is.
          int hp_target = PT2.gale_interacter.stats.max_hp / 2;
          if (PT2.gale_interacter.stats.hp < hp_target) { PT2.gale_interacter.stats.hp = hp_target; }
          PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp);
          PT2.hud_heart.ForceCancelBlareSfx();
        }

        StateFn = _STATE_Sleeping;
        break;

      case GALE_STATE.DYING:
        PT2.director.CloseAllDialoguers();
        _MoveCancelations(false, false);
        _anim.SetInteger(anim_state, 35);
        
        // The hurtbox and collision box are disabled before the game-over screen, so nothing can
        // hit or collide with the character meanwhile.
        _hurtbox.Activate(false, 0, 0);
        _platbox.enabled = false;
        StateFn = _STATE_ComboedDevoured;

        _song_freezeout_period = 0;
        PT2.save_file.GoToGameOverScreen();
        break;

      case GALE_STATE.MAP_MODE:
        _anim.SetInteger(anim_state, 29);
        _SetHitboxConfiguration(10);
        velocity = momentum = Vector2.zero;
        _is_sprinting = false;
        // Climbing is disabled on the map, overriding the 50 set before the switch.
        _mover2.max_climb_angle = 0;
        _secs_until_foe_spawn = 0;
        StateFn = _STATE_MapWalking;
        break;

      // A state not listed here keeps the old handler but still gets the shared reset and is
      // recorded as current.
      default: break;
    }
    // The enum is recorded only after the switch. Cases that redirect and return rely on the
    // nested call to record the state instead.
    _curr_state_enum = new_state;
  }
}
