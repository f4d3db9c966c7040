/*
 * Carries out the character's tool actions: slingshot and crossbow shots, a drill shockwave, lamp
 * cranking and fading, a bomb count check, cooking, the fishing rod's charge, cast and reel, and
 * ocarina note input. The _STATE_ methods are state handlers entered through _GoToState; most of
 * them cancel back out when gales_using_item_ID no longer matches tool_hud_ID. They share timers
 * and counters such as _wait_time, _misc_count and _is_sprinting, which the fishing rod and the
 * ocarina each reuse for their own purposes. Lamp state is split between _lamp_timer and
 * _lamp_brightness. Cranking refills them, _LampDepletionPerFrame drains them, and
 * _SetLampBrightness turns brightness into sprite scale and light range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class GaleLogicOne : MonoBehaviour, 
IGaleScript, IOwnHurtbox, IOwnHitbox, IScriptActionMoveable, IMessageInterface
{
  // SLINGSHOT
  void _ShootSlingRock()
  {
    // A tool_hud_ID of 28 selects the ex slingshot, which uses a different rock type, a higher
    // launch speed and a three-shot burst.
    bool shooting_slingshot_ex = PT2.save_file.tool_hud_ID == 28;
    _aim_reticule_trans.gameObject.SetActive(false);

    // The aim angle becomes a direction vector. When the character faces left (negative x scale),
    // its x component is mirrored so the rock leaves the way the character faces.
    Vector2 speed = GL.M_Vector2MakeSum1(GL.M_AngleToVector2(_sling_angle, 1));
    if (_transform.localScale.x < 0) {speed.x = -speed.x;}

    ProjectileLogic plog = PT2.item_gen.SummonProjectile(_transform.position);
    PT2.sound_g.PlayGlobalCommonSfx(6, 1f, GL.M_RandomPitch(1.1f, 0.1f));
    plog.SetProjectileType(shooting_slingshot_ex ? ProjectileLogic.PROJECTILE_TYPE.P1_SLING_ROCK_2 : ProjectileLogic.PROJECTILE_TYPE.P1_SLING_ROCK);
    // The velocity is 21 or 18 times the direction. The following value is 70 for rightward shots
    // and 110 for leftward ones, so the two sit symmetrically about 90.
    plog.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, 
      (shooting_slingshot_ex ? 21f : 18f) * speed, 
      speed.x > 0 ? 70f : 110f, 0f, -10f, true
    );

    // The ex burst runs by calling this method again on a delay, with _slingshot_ex_counter
    // tracking which shot is being fired.
    if (shooting_slingshot_ex)
    {
      // Trace from aim angle a: the first call fires at a, charges 52.5 stamina once, turns the
      // aim to a-6 and schedules a shot 0.02 s later. The second fires at a-6, turns the aim to
      // a+6 and schedules again. The third fires at a+6 and resets the counter to 0.
      if (_slingshot_ex_counter == 0)
      {
        _UseUpStamina(52.5f, false);
        _sling_angle -= 6;
        LeanTween.delayedCall(0.02f, _ShootSlingRock);
        _slingshot_ex_counter++;
      }
      else if (_slingshot_ex_counter == 1)
      {
        _sling_angle += 12f;
        LeanTween.delayedCall(0.01f, _ShootSlingRock);
        _slingshot_ex_counter++;
      }
      else _slingshot_ex_counter = 0;
    }
    else _UseUpStamina(35f, false);
  }

  // BOWSHOT
  void _ShootCrossBolt()
  {
    // A tool_hud_ID of 38 selects the ex crossbow, which uses a different bolt type, a
    // higher-pitched sound and a delayed second bolt.
    bool shooting_crossbow_ex = PT2.save_file.tool_hud_ID == 38;
    float angle = _crossbolt_angle;

    // With spread enabled, each ex call toggles _split_left, so successive bolts alternate between
    // 4 degrees below and 4 degrees above the aim angle.
    if (shooting_crossbow_ex && _spread_bolts)
    {
      if (_split_left)
      {angle = _crossbolt_angle - 4f;}
      else {angle = _crossbolt_angle + 4f;}
      _split_left = !_split_left;
    }
    PT2.sound_g.PlayGlobalCommonSfx(196, 1f, GL.M_RandomPitch(shooting_crossbow_ex ? 1.25f : 1f, 0.1f), 1);
    
    // The spawn point and both particle bursts use the unsplit _crossbolt_angle, 0.75 units out
    // from the character. Only the bolt's flight uses the split angle.
    Vector3 spawn_pos = GL.M_GetPointOnCircle(_transform.position, 0.75f, _crossbolt_angle);
    PT2.p_g.GenerateCustomParticles(
      ParticleGenerator.C_PART.SPARK_RAYS, spawn_pos, 0, GL.M_AngleToVector2(_crossbolt_angle, 1f), 
      DIRECTION.UP, "f7941d");
    PT2.p_g.GenerateCustomParticles(
      ParticleGenerator.C_PART.P1_CLOUD, spawn_pos, 1, new Vector2(0.7f, 0.7f), DIRECTION.UP, 
      GL.white_color);

    ProjectileLogic plog = PT2.item_gen.SummonProjectile(spawn_pos);
    plog.SetProjectileType(
      shooting_crossbow_ex ? 
      ProjectileLogic.PROJECTILE_TYPE.P1_GALE_ARROW_2 : 
      ProjectileLogic.PROJECTILE_TYPE.P1_GALE_ARROW); 
    
    Vector2 speed = GL.M_AngleToVector2(angle, STAMINA_ACTION_LIMIT);

    plog.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, speed, angle, angle, 0f);
    // Turns the character toward the bolt's horizontal direction. A bolt with an x speed of
    // exactly 0 leaves the facing unchanged.
    if (speed.x != 0)
    {
      if (speed.x > 0) {_transform.localScale = Vector3.one;}
      else {_transform.localScale = GL.flipped_x;}
    }

    // The first ex call charges 52.5 stamina and schedules one more bolt 0.06 s later. That second
    // call only clears _bowshot_twice, so the pair costs 52.5, against 35 for a single normal
    // bolt.
    if (shooting_crossbow_ex)
    {
      if (!_bowshot_twice)
      {
        _UseUpStamina(52.5f, false);
        LeanTween.delayedCall(0.06f, _ShootCrossBolt);
        _bowshot_twice = true;
      }
      else {_bowshot_twice = false;}
    }
    else _UseUpStamina(35f, false);
  }

  // DRILL
  void _ShockWaveCallback()
  {
    // The shockwave hitbox, a half-unit square aimed at enemies, is spawned only while the
    // character stands on ground and is not in the hurt state.
    if (_mover2.collision_info.below && StateFn != _STATE_Hurt)
    {PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position, 0.5f*Vector2.one, DB.AT_map["p1_shockwave"], null, Hitbox.TEAM_ORIENTATION.ENEMY);}
  }

  // COOK
  void _STATE_CookingRecovery() {_STATE_FiredRecovery();}

  // FIRING
  void _STATE_FiredRecovery()
  {
    // Leaves recovery as soon as _wait_time is positive. Until then, on the ground, horizontal
    // speed is cut by 15% per call, so 10 becomes 8.5 and then 7.225.
    if (_wait_time > 0)
    {_GoToState(GALE_STATE.DEFAULT);}
    else if (_mover2.collision_info.below)
    {velocity.x *= 0.85f;}
  }
  /// <summary>
  /// Keeps the movement used while holding a javelin or gun, then returns to the default state once
  /// _wait_time passes 0.9.
  /// </summary>
  void _STATE_KoboldMissileDraw()
  {
    _JavelinOrGunMovement();
    if (_wait_time > 0.9f) {_GoToState(GALE_STATE.DEFAULT);}
  }

  // LAMP
  void _LampDepletionPerFrame()
  {
    // Brightness does not fall until the timer runs out. After that it drops by 0.1 per second, so
    // a full lamp at 1 reaches the 0.15 cut-off after 8.5 s.
    _lamp_timer -= Time.deltaTime;
    if (_lamp_timer > 0) {return;}
    _lamp_brightness -= 0.1f*Time.deltaTime;
    // At the cut-off, brightness snaps to 0 and the light is switched off. If the lamp is being
    // cranked, the character is moved to the putaway state and the brightness refresh is skipped.
    if (_lamp_brightness <= 0.15f)
    {
      _lamp_brightness = 0;
      _EnableLampLight(false);
      if (StateFn == _STATE_LampCranking)
      {_GoToState(GALE_STATE.LAMP_PUTAWAY);return;}
    }
    _SetLampBrightness();
  }
  /// <summary>
  /// Counts the character's bombs among the spawned liftable boxes. A bomb counts as armed when
  /// special_logic._wait_frames is negative.
  /// </summary>
  bool _TooManyBombs( // returns true if too many
    bool just_checking, bool detonate_bomb, string bomb_action = null)
  {
    List<BoxLogic> blogs = PT2.level_builder.liftable_prefab.GetSpawned<BoxLogic>();
    int armed_bombs = 0;
    int unarmed_bombs = 0;
    if (just_checking)
    {
      for (int i = 0; i < blogs.Count; i++)
      {
        if (blogs[i]._what == BoxLogic.WHAT.P1_GALE_BOMB)
        {
          if (blogs[i].special_logic._wait_frames < 0)
          {armed_bombs += 1;}
          else {unarmed_bombs += 1;}
        }
      }
      // Decision table: two or more unarmed bombs gives true. Any armed bomb gives true, except
      // when there are no unarmed bombs and bomb_action is "BOMB". Anything else gives false. For
      // example, one armed and one unarmed bomb gives true.
      if (unarmed_bombs >= 2) {return true;}
      if (armed_bombs >= 1)
      {
        if (unarmed_bombs == 0 && bomb_action == "BOMB") {return false;}
        return true;
      }
      return false;
    }
    // When not just checking, detonate_bomb turns every one of these bombs into a remote bomb.
    // This path always returns false.
    if (detonate_bomb)
    {
      for (int i = 0; i < blogs.Count; i++)
      {
        if (blogs[i]._what == BoxLogic.WHAT.P1_GALE_BOMB)
        {blogs[i].special_logic.MakeIntoRemoteBomb(true);}
      }
    }
    return false;
  }
  #region // CRANKING
  void _CrankLamp()
  {
    if (PT2.save_file.gales_using_item_ID != PT2.save_file.tool_hud_ID)
    {_GoToState(GALE_STATE.LAMP_PUTAWAY);return;}

    // Each crank adds 0.5 to the animation speed, capped at 2, so 0.2 becomes 0.7 and then 1.2.
    // _STATE_LampCranking then lowers it again on every call.
    float _spd = _anim.speed;
    _spd += 0.5f;
    if (_spd > 2f){_spd = 2f;}
    _anim.speed = _spd;

    // Tool 43 sets a one-hour timer and a pinkish target colour. Every other lamp resets the timer
    // to LAMP_MAX_TIME_LIMIT with a white target colour.
    if (PT2.save_file.tool_hud_ID == 43)
    {
      _lamp_timer = 60f*60f; // burns for one hour
      _color2 = GL.C_HexToColor("ffcdff");
    }
    else
    {
      _lamp_timer = LAMP_MAX_TIME_LIMIT; // starts at however many seconds
      _color2 = Color.white;

      if (PT2.save_file.tool_hud_ID == 39)
      {
        // Tool 39 has a 23% chance per crank of striking a spark 0.55 units ahead and 0.5 units
        // below. The spark carries a friendly hitbox that does not harm the liftable layer.
        if (UnityEngine.Random.value < 0.23f)
        {
          Vector3 spark_pos = new Vector3(_transform.position.x + (_transform.localScale.x > 0 ? 0.55f : -0.55f), _transform.position.y - 0.5f, 0);
          PT2.p_g.GenerateCustomParticles(
            ParticleGenerator.C_PART.SPARK_RAYS, spark_pos, 1, Vector2.zero, 
            DIRECTION.UP, "ffff00");
          PT2.p_g.GenerateCustomParticles(
            ParticleGenerator.C_PART.SPARK_DROPS, spark_pos, 1, Vector2.zero, 
            DIRECTION.UP, "f26c4f");
          PT2.juicer.J_SparkLight(GL.C_HexToColor("f26c4f"), spark_pos, 0.4f, 4, 5f, 2.5f, -2f);
          PT2.item_gen.BorrowHitbox(0.1f, false, spark_pos, new Vector2(0.7f, 0.7f), 
            DB.AT_map["p1_flint"], null, Hitbox.TEAM_ORIENTATION.FRIENDLY).DoNotHarmLayer(GL.num_layer_LIFTABLE);
          PT2.sound_g.PlayCommonSfx(105, _transform.position, 1f, 0f, 1.3f);
        }
      }
    }

    // Each crank adds 0.11 brightness, capped at 1. Starting from the turn-on value of 0.5, four
    // cranks give 0.94 and a fifth reaches the cap.
    _lamp_brightness += 0.11f;
    if (_lamp_brightness > 1)
    {_lamp_brightness = 1;}
    _SetLampBrightness();

    PT2.sound_g.PlayGlobalCommonSfx(158, 1f, 1f, 2);
    // The current light colour is saved as _color1 so that the 0.15 s tween in _LampColorTween
    // blends from wherever the colour is now to _color2.
    if (_lamp_bulblight.color != _color2)
    {
      _color1 = _lamp_bulblight.color;
      LeanTween.value(_lamp_bulblight.gameObject, _LampColorTween, 0f, 1f, 0.15f);
    }
  }
  void _LampColorTween(float time_in_tween)
  {
    _lamp_bulblight.color = Color.Lerp(_color1, _color2, time_in_tween);
  }
  #endregion
  void _SetLampBrightness()
  {
    // Brightness in 0 to 1 maps to a sprite scale of 0 to 2 and a light range from 0 to
    // gales_max_light_intensity. For example, 0.5 gives a scale of 1 and half the maximum range.
    float mag = 2f * _lamp_brightness;
    _lamp_sprite_transform.localScale = new Vector3(mag, mag, 1);
    _lamp_bulblight.range = Mathf.Lerp(0f, LevelBuildLogic.gales_max_light_intensity, _lamp_brightness);
  }
  void _EnableLampLight(bool on, bool silence_sfx = false)
  {
    // was_on is true only when an active lamp is being switched off, and it is what triggers the
    // flicker-off spark below.
    bool was_on = _lamp_parent_transform.gameObject.activeInHierarchy && !on;
    _lamp_parent_transform.gameObject.SetActive(on);

    if (!silence_sfx) {PT2.sound_g.PlayGlobalCommonSfx(159, 1, on ? 1.2f : 0.8f, 1);}
    if (on) // flickering on
    {
      // Turning on starts at brightness 0.5 with a one-second timer, so fading begins after a
      // second unless the lamp is cranked. The range starts at 0 and is tweened up over 0.2 s.
      _sprite.material = PT2.light_eng.palette_swap_always_bright;
      _lamp_brightness = 0.5f;
      _lamp_timer = 1f;
      _lamp_bulblight.range = 0f;
      LeanTween.value(gameObject, _LamplightTurningOnTween, 0f, 1f, 0.2f);
      _lamp_sprite_transform.localScale = new Vector3(
        2f*_lamp_brightness, 2f*_lamp_brightness, 1);
      PT2.juicer.J_ScaleSineWobbleAdvanced(
        _lamp_sprite_transform, _lamp_sprite_transform.localScale, 
        0.2f, 0.9f, 1, 0, true);

      if (PT2.save_file.tool_hud_ID == 43)
      {_lamp_bulblight.color = GL.C_HexToColor("ffcdff");}
      else {_lamp_bulblight.color = Color.white;}
    }
    else
    {
      if (was_on)
      { // flickering off
        PT2.juicer.J_SparkLight(_lamp_bulblight.color, _lamp_parent_transform.position, 
        0.2f, 4, _lamp_bulblight.range, _lamp_bulblight.intensity, -2f);
      }
      // Setting the timer to MaxValue keeps it positive, so _LampDepletionPerFrame returns early
      // for as long as the lamp is off.
      _lamp_timer = float.MaxValue; // true throughout this period
      _sprite.material = PT2.light_eng.palette_swap_adaptive_group;
      _sprite_palette.color = Color.white;
    }
  }
  /// <summary>
  /// Computes the same target range as _SetLampBrightness, scaled by tween progress. At brightness
  /// 0.5 and progress 0.5, the range is a quarter of the maximum.
  /// </summary>
  void _LamplightTurningOnTween(float time_in_tween)
  {
    _lamp_bulblight.range = Mathf.Lerp(0f, 
      Mathf.Lerp(0f, LevelBuildLogic.gales_max_light_intensity, _lamp_brightness),
      time_in_tween);
  }
  void _STATE_LampCranking()
  {
    if (PT2.save_file.gales_using_item_ID != PT2.save_file.tool_hud_ID)
    {_GoToState(GALE_STATE.LAMP_PUTAWAY);return;}

    _JavelinOrGunMovement();
    float _spd = _anim.speed;
    _spd -= 0.025f;
    // The speed falls by 0.025 per call. Once it drops below 0.2 it is set to 0.02 and stays there
    // on later calls.
    if (_spd < 0.2f) {_spd = 0.02f;}
    _anim.speed = _spd;
    // Pushing the stick almost fully down, or holding crouch, puts the lamp away.
    if (_control.UP_DOWN_AXIS <= -0.95f || _control.CROUCH_HELD)
    {_GoToState(GALE_STATE.LAMP_PUTAWAY);}
  }
  
  void _STATE_Cooking()
  {
    // Horizontal velocity and momentum are pinned to 0. Every 0.5 s a cloud puffs up at a random x
    // within 0.4 units of the item sprite, at foot height.
    velocity.x = momentum.x = 0;
    _dust_timer += Time.deltaTime;
    if (_dust_timer > 0.5f)
    {
      _dust_timer = 0;
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, 
      new Vector3(
        _item_sprite.transform.position.x - 0.4f + 0.8f*UnityEngine.Random.value, _transform.position.y, 0), 
        -1, 0.5f*Vector2.one, DIRECTION.UP, GL.white_color);
    }
    // Cooking ends once _wait_time exceeds STAMINA_ACTION_LIMIT.
    if (_wait_time > STAMINA_ACTION_LIMIT)
    {
      _GoToState(GALE_STATE.DEFAULT);
    }
  }

  // FISHING ROD
  void _STATE_FishRodCharge()
  {
    stamina_stun = 1f;
    _JavelinOrGunMovement();
    // Nothing past this point runs during the first 0.2 s of the charge, including the check that
    // cancels the charge when the item changes.
    if (_wait_time < 0.2f) {return;}

    if (PT2.save_file.gales_using_item_ID != PT2.save_file.tool_hud_ID)
    {
      _MoveCancelations(true, true);
      _GoToState(GALE_STATE.DEFAULT);
      return;
    }

    // Charge milestones are counted in calls: 5 starts the looping sound, every tenth count after
    // 25 shakes the sprite, 101 wobbles and greys it, and 127 stops the loop.
    _misc_count ++; // this is an integer variable used as hard-coded "time" 

    if (_misc_count > 25 && _misc_count%10 == 0)
    {PT2.juicer.J_ShakeAdvanced(_sprite_transform, Vector3.zero, 0.1f, 1f/32f, 0);}

    if (_misc_count == 5)
    {PT2.sound_g.PlayGaleLoopingSfx(216, 1f);}

    if (_misc_count == 101)
    {
      PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.3f, 0.1f, 1);
      PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("b7b6b6"), 0.5f);
    }

    if (_misc_count == 127) {PT2.sound_g.StopGaleLoopingSfx();}
    bool too_tired = false;
    // Stamina drains on each count up to 100. If it falls to 1 or less, the rod is cast at once as
    // if the button were released.
    if (_misc_count <= 100) 
    {
      _UseUpStamina(FISHING_STAMINA_COST, false); 
      if (PT2.gale_interacter.stats.stamina <= 1f) {too_tired = true;}
    }

    if (!_control.TOOL_HELD || too_tired) // cast now
    {
      // catch_freq is _wait_time/2 capped at 1. A one-second charge gives 0.5: volume 0.85, pitch
      // 1.0, lure speed 12, height 6. A charge of two seconds or more gives speed 20, height 11
      // and pitch 0.7.
      float catch_freq = _wait_time/2f;
      if (catch_freq > 1f) {catch_freq = 1f;}
      float pitch = 1.3f - 0.6f*catch_freq;
      PT2.sound_g.PlayCommonSfx(215, _transform.position, 0.7f+0.3f*catch_freq, 0f, pitch);
      if (too_tired)
      {
        PT2.sound_g.PlayGlobalCommonSfx(217, 1f, 1f, 2);
      }
      _GoToState(GALE_STATE.FISH_ROD_CAST);
      // _is_sprinting is reused here to record whether item 41 is in use, and that value is passed
      // to SetLure.
      _is_sprinting = PT2.save_file.gales_using_item_ID == 41;
      _fish_lure_logic.SetLure(_is_sprinting);
      _fish_lure_logic.GoToState(FishLureLogic.LURE_STATE.IN_AIR);

      float _speed = 4f + (16f * catch_freq);
      float _height = 1f + (10f * catch_freq);
      // The lure starts 19/32 units behind and 41/32 units above the character, and is thrown
      // toward the way the character faces.
      if (_transform.localScale.x > 0)
      {
        _fish_lure_transform.position = new Vector3(
          _transform.position.x - (19f/32f), 
          _transform.position.y + (41f/32f), 
          0f 
        );
        _fish_lure_logic._rb.velocity = new Vector2(_speed, _height);
      }
      else
      {
        _fish_lure_transform.position = new Vector3(
          _transform.position.x + (19f/32f), 
          _transform.position.y + (41f/32f), 
          0f 
        );
        _fish_lure_logic._rb.velocity = new Vector2(-_speed, _height);
      }
    }
  }
  void _STATE_FishRodCast()
  {
    if (PT2.save_file.gales_using_item_ID != PT2.save_file.tool_hud_ID) // must hold for the entire duration
    {
      _MoveCancelations(true, true);
      _GoToState(GALE_STATE.DEFAULT);
      return;
    }
    stamina_stun = 1f;
    _JavelinOrGunMovement();
    // Each call with the tool held sets the counter to 1, switches the animation and drains
    // stamina: 0.25 for tool 41 and 0.375 otherwise. At 0 stamina it sends FISH_WON_MINIGAME and
    // returns.
    if (_control.TOOL_HELD)
    {
      _misc_count = 1;
      _anim.SetInteger(GL.anim, 97);

      _UseUpStamina(
        PT2.save_file.tool_hud_ID == 41 ? 0.25f : 0.375f, false);
      if (PT2.gale_interacter.stats.stamina <= 0f)
      {
        PT2.gale_script.SendGaleCommand(GALE_CMD.FISH_WON_MINIGAME);
        return;
      }
    }

    // After the first hold, animation speed moves 0.02 per call toward 1 while held and toward 0.1
    // when released. From 0.1, it takes 45 held calls to reach 1.
    if (_misc_count == 1)
    {
      if (_control.TOOL_HELD) {_wait_time_alt = Mathf.MoveTowards(_wait_time_alt, 1f, 0.02f);}
      else {_wait_time_alt = Mathf.MoveTowards(_wait_time_alt, 0.1f, 0.02f);}
      _anim.speed = _wait_time_alt;
    }
  }
  void _STATE_FishRodReeling()
  {
    stamina_stun = 1f;
    _JavelinOrGunMovement();
  }
  void _STATE_FishCatching()
  {
    _JavelinOrGunMovement();
    // The catch pose ends after 5 s.
    if (_wait_time > 5f)
    {_GoToState(GALE_STATE.DEFAULT);}
  }

  // Ocarina
  void _STATE_OcarinaGet()
  {
    _JavelinOrGunMovement();
    // Switching items plays the putaway sound and leaves the state. Otherwise, after 0.5 s, it
    // checks the song fields at the character's position and moves to the playing state.
    if (PT2.save_file.gales_using_item_ID != PT2.save_file.tool_hud_ID) // putaway
    {
      PT2.sound_g.PlayGlobalCommonSfx(173, 1f, 1f, 2);
      _MoveCancelations(true, false);
      _GoToState(GALE_STATE.OCARINA_PUTAWAY);
    }
    else if (_wait_time > 0.5f)
    {
      Collider2D[] cols = 
        Physics2D.OverlapPointAll(_transform.position, GL.mask_SongField);
      if (cols.Length > 0)
      {
        for (int i = 0; i < cols.Length; i++)
        {
          // Plays cue 242 at most once, for the first accessible zone found. Each song-field
          // collider is expected to carry an AIZone.
          if (cols[i].GetComponent<AIZone>().IsAccessible(
          !DEBUG_PLAYING_FLUTE))
          {
            PT2.sound_g.PlayGlobalCommonSfx(242, 1f, 1f, 2);
            break;
          }
        }
      }
      _GoToState(GALE_STATE.OCARINA_PLAYING);
    }
  }
  void _STATE_OcarinaPlaying()
  {
    _JavelinOrGunMovement();

    if (PT2.save_file.gales_using_item_ID != PT2.save_file.tool_hud_ID) // putaway
    {
      _MoveCancelations(true, false);
      _GoToState(GALE_STATE.OCARINA_PUTAWAY);
      return;
    }

    // The stick picks the pose: the dead zone gives neutral, a dominant horizontal gives left or
    // right, then down, otherwise up. The flute uses the same poses offset by 10.
    if (_control.IsControlStickDeadZone(0.4f, true))
    {_anim.SetInteger(anim_state, 
      DEBUG_PLAYING_FLUTE ? 114 : 104);}
    else if (Mathf.Abs(_control.LEFT_RIGHT_AXIS) > Mathf.Abs(_control.UP_DOWN_AXIS))
    {
      // Left and right poses swap with facing, so the pose follows the stick direction relative to
      // where the character looks.
      if (_control.LEFT_RIGHT_AXIS < 0)
      {_anim.SetInteger(anim_state, _transform.localScale.x > 0 ? 
        (DEBUG_PLAYING_FLUTE ? 110 : 100) : 
        (DEBUG_PLAYING_FLUTE ? 111 : 101));}
      else
      {_anim.SetInteger(anim_state, _transform.localScale.x > 0 ? 
        (DEBUG_PLAYING_FLUTE ? 111 : 101) : 
        (DEBUG_PLAYING_FLUTE ? 110 : 100));}
    }
    else if (_control.UP_DOWN_AXIS < 0)
    {_anim.SetInteger(anim_state, 
      DEBUG_PLAYING_FLUTE ? 113 : 103);}
    else {_anim.SetInteger(anim_state, 
      DEBUG_PLAYING_FLUTE ? 112 : 102);}

    // _is_sprinting acts as a press latch here: a note is played only on the first call of each
    // hold and the latch resets on release. Sprint lowers the pitch by 0.1 and crouch raises it by
    // 0.1, so the two together cancel out.
    if (_control.TOOL_HELD)
    {
      if (_is_sprinting) {return;}
      _is_sprinting = true;
      PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.3f, 0.05f, 2);

      float pitch = 1f;
      if (_control.SPRINT_HELD) {pitch -= 0.1f;}
      if (_control.CROUCH_HELD) {pitch += 0.1f;}
      Vector3 _pos2 = GL.M_AngleToVector2(70f + 40f*UnityEngine.Random.value, 8f + 4f*UnityEngine.Random.value);
      if (_control.IsControlStickDeadZone(0.4f, true))
      {
        _anim.SetInteger(anim_state, 
          DEBUG_PLAYING_FLUTE ? 114 : 104);
        PT2.item_gen.EmitMusicalNote(_transform.position, 
          'N', 1f, 0f, pitch, false, !DEBUG_PLAYING_FLUTE);
        _PlayedOcarinaNote('N');
      }
      else if (Mathf.Abs(_control.LEFT_RIGHT_AXIS) > Mathf.Abs(_control.UP_DOWN_AXIS))
      {
        if (_control.LEFT_RIGHT_AXIS < 0)
        {
          _anim.SetInteger(anim_state, 
            _transform.localScale.x > 0 ? 
            (DEBUG_PLAYING_FLUTE ? 110 : 100) : 
            (DEBUG_PLAYING_FLUTE ? 111 : 101));
          PT2.item_gen.EmitMusicalNote(_transform.position, 
            'L', 1f, 0f, pitch, false, !DEBUG_PLAYING_FLUTE);
          _PlayedOcarinaNote('L');
        }
        else
        {
          _anim.SetInteger(anim_state, 
            _transform.localScale.x > 0 ? 
            (DEBUG_PLAYING_FLUTE ? 111 : 101) :
            (DEBUG_PLAYING_FLUTE ? 110 : 100));
          PT2.item_gen.EmitMusicalNote(_transform.position, 
            'R', 1f, 0f, pitch, false, !DEBUG_PLAYING_FLUTE);
          _PlayedOcarinaNote('R');
        }
      }
      else if (_control.UP_DOWN_AXIS < 0)
      {
        _anim.SetInteger(anim_state, 
          DEBUG_PLAYING_FLUTE ? 113 : 103);
        PT2.item_gen.EmitMusicalNote(_transform.position, 
          'D', 1f, 0f, pitch, false, !DEBUG_PLAYING_FLUTE);
        _PlayedOcarinaNote('D');
      }
      else 
      {
        _anim.SetInteger(anim_state, 
          DEBUG_PLAYING_FLUTE ? 112 : 102);
        PT2.item_gen.EmitMusicalNote(_transform.position, 
          'U', 1f, 0f, pitch, false, !DEBUG_PLAYING_FLUTE);
          _PlayedOcarinaNote('U');
      }
      // Only the ocarina, not the flute, adds the burst graphic and the "waker" sound to each
      // note.
      if (!DEBUG_PLAYING_FLUTE)
      {
        PT2.p_g.NEWTYPE_GraphicBurst(false, 42, _transform.position, Color.white,
          1f, 0f, 0.2f, 0.3f).SetMotion_CustomTweens(
            Vector3.zero, 0.85f, 3f, 0f,
            0.5f*Vector3.one, 1.5f*Vector3.one, 0f, Vector3.zero, (int)GL.TREND_DIRECTION.UP
        );
        PT2.sound_g.PlayGlobalUncommonSfx("waker", 1f, 1f, 2);
      }
    }
    else {_is_sprinting = false;}
  }

  void _PlayedOcarinaNote(char new_note)
  {
    // The note string keeps only its last 15 notes. A sixteenth note drops the oldest.
    _time_of_last_note = Time.time;
    _curr_song = _curr_song + new_note; // IE: _curr_song += new_note;
    if (_curr_song.Length > 15)
    {_curr_song = _curr_song.Substring(1);} // chops off the first letter

    // Library songs are checked in order, and the first one that ends the note string is played.
    // Earlier entries therefore win, and when one matches, free-form songs are not checked.
    for (int i = 0; i < _songs_library.Length; i++)
    {
      if (_curr_song.EndsWith(_songs_library[i]))
      {
        _PlayedOcarinaSong(i);
        return;
      }
    }
    // Otherwise, every overlapping song field whose free_form_song ends the note string performs
    // it, so several zones can respond to the same note.
    Collider2D[] cols = 
      Physics2D.OverlapPointAll(_transform.position, GL.mask_SongField);
      if (cols.Length > 0)
      {
        for (int i = 0; i < cols.Length; i++)
        {
          AIZone azone = cols[i].GetComponent<AIZone>();
          if (azone.free_form_song != null)
          {
            if (_curr_song.EndsWith(azone.free_form_song))
            {
              azone.PerformFreeFlowingSong(
                !DEBUG_PLAYING_FLUTE);
            }
          }
        }
      }
  }
}
