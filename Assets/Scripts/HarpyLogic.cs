/*
 * Drives a flying enemy through a timer-based state machine. _GoToState resets the shared timer
 * and counters, sets the animation and any one-shot effects, then stores the per-step handler in
 * StateFn, which FixedUpdate calls after advancing _wait_time. InitializeHarpy must run before any
 * state works, since it sets facing, health, hitbox stats, Gale's transform and the empty
 * carried-item slot. While following Gale, _ChooseNextAttack draws swoop, feather or air-drop
 * attacks from a refilling bag, and each attack ends in recovery and a return to following.
 * ReceiveAttackResult applies damage and handles death or knock-back, while InformStringEvent and
 * InformEvent take animation, dialog and ally messages.
 */
using UnityEngine;

public class HarpyLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
  /// <summary>
  /// Per-step handler run by FixedUpdate and set only by _GoToState; null (AWAIT_CMD) leaves the
  /// harpy frozen until a "to_battle" message or AdditionalGisInit moves it into a real state.
  /// </summary>
  private System.Action StateFn;
  /// <summary>
  /// _carried_hurtbox belongs to the carried item and is active only while something is equipped.
  /// </summary>
  Hurtbox _hurtbox, _carried_hurtbox;
  Hitbox _hitbox;
  Animator _anim;
  SpriteRenderer _sprite, _carried_item_sprite;
  Transform _transform, _gales_transform;
  LoopingAudioLogic _my_looping_audio;
  EnemyHealthHudLogic _my_health_bar;

  /// <summary>
  /// Static, so shared by every harpy: each InitializeHarpy call advances it by one modulo 4,
  /// giving successive harpies different follow offsets around Gale.
  /// </summary>
  static int _AIR_ROTATION_OFFSET = 0;

  enum HARPY_STATE : int
    { AWAIT_CMD,
      IDLE, TO_BATTLE, ALERTED_TO_BATTLE, FOLLOW_PLAYER,
      SWOOP_ATK_1, SWOOP_ATK_2, SWOOP_ATK_3, FEATHERS_ATK_1, AIR_DROP_ATK_1, AIR_DROP_ATK_2, AIR_DROP_ATK_3,
      RECOVERY_AFTER_ATK, HURT
    };

  enum CARRIED_HAZARD : int
    { NOTHING, RANDOM,
      WOODEN_BOX, DIRT_CLOD, BOMB };

  CARRIED_HAZARD _carried_hazard;

  /// <summary>
  /// Displacement per second, applied by the handlers through Translate scaled by Time.deltaTime;
  /// many transitions keep it, so a state starts from the previous state's motion unless its case
  /// resets it.
  /// </summary>
  Vector2 _velocity;
  /// <summary>
  /// Leftover fall velocity from HURT, or knock-back from a hit during the carry; FOLLOW_PLAYER
  /// adds it to the motion and decays it away.
  /// </summary>
  Vector2 _hurt_momentum;
  int _max_hp, _hp;

  /// <summary>
  /// Seconds spent in the current state: zeroed by _GoToState and advanced in FixedUpdate, though
  /// some transitions preload it or subtract from it to shift a deadline.
  /// </summary>
  float _wait_time;
  /// <summary>
  /// Step counters whose meaning depends on the state; both reset to zero on every state change.
  /// </summary>
  int _misc_counter, _misc_counter2;
  /// <summary>
  /// Last measured distance to Gale during the dash, used to detect the moment the harpy stops
  /// closing in.
  /// </summary>
  float _distance_to_gale;

  string _object_code, _defeated_GIS;
  float _follow_gale_offset_x, _follow_gale_offset_y;

  /// <summary>
  /// Remaining draws in the attack bag; they start at zero, so the first _ChooseNextAttack call
  /// refills them.
  /// </summary>
  int swoop_attacks, feather_attacks, drop_attacks;


  // *********************  INITIALIZATION  *********************
  void Awake ()
  { tag = GL.tag_enemy_ghost;
    _transform = transform;
    _hitbox = GetComponentInChildren<Hitbox>();
    SpriteRenderer[] temp_sprite_renderers = GetComponentsInChildren<SpriteRenderer>();
    // Two sprite renderers are expected among the children: the one on "AnimObject" is the body
    // and the other shows the carried item, whatever order GetComponentsInChildren returns.
    if (temp_sprite_renderers[0].gameObject.name == "AnimObject")
    { _sprite = temp_sprite_renderers[0];
      _carried_item_sprite = temp_sprite_renderers[1];
    } else
    { _sprite = temp_sprite_renderers[1];
      _carried_item_sprite = temp_sprite_renderers[0];
    }
    _anim = _sprite.GetComponent<Animator>();
    _sprite.GetComponent<SpriteEventScript>().client = this;

    Hurtbox[] temp_my_hurtboxes = GetComponentsInChildren<Hurtbox>();
    // Same name-based pick for the two hurtboxes: "Hurtbox" is the body, the other guards the
    // carried item.
    if (temp_my_hurtboxes[0].gameObject.name == "Hurtbox")
    { _hurtbox = temp_my_hurtboxes[0];
      _carried_hurtbox = temp_my_hurtboxes[1];
    } else
    { _hurtbox = temp_my_hurtboxes[1];
      _carried_hurtbox = temp_my_hurtboxes[0];
    }
  }

  public void InitializeHarpy(bool face_right, string object_code,
                              string defeated_GIS, string instruction,
                              string custom_sort_order = null)
  { // General initializations that happen whether a 'TO_BATTLE' instruction was given or not
    // Worked cycle: the first harpy to initialize moves the offset from 0 to 1 and gets (7, 6),
    // the next (7, 4), then (6, 6), then (6, 4), and then the cycle repeats.
    _AIR_ROTATION_OFFSET = (_AIR_ROTATION_OFFSET + 1) % 4;
    if (_AIR_ROTATION_OFFSET == 0)
    { _follow_gale_offset_x = 6f;
      _follow_gale_offset_y = 4f;
    } else if (_AIR_ROTATION_OFFSET == 1)
    { _follow_gale_offset_x = 7f;
      _follow_gale_offset_y = 6f;
    } else if (_AIR_ROTATION_OFFSET == 2)
    { _follow_gale_offset_x = 7f;
      _follow_gale_offset_y = 4f;
    } else // _AIR_ROTATION_OFFSET == 3
    { _follow_gale_offset_x = 6f;
      _follow_gale_offset_y = 6f;
    }

    // Change the sorting order only if asked to
    if (custom_sort_order == null)
    { _sprite.sortingLayerID = GL.sort_layer_fg_tiles;
      _sprite.sortingOrder = 50; // The default layer and order for Harpy
    } else
      GL.ResolveSpriteRenderOrder(_sprite, custom_sort_order);

    _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj ();
    _my_looping_audio.Follow (_transform);
    _my_looping_audio.SetUp (false, 0, "harpy_flap", false,
                             1f, 0.95f, 1f, 40f, true);

    // Nudges the spawn point down by 0.1875 units and clears any rotation left on the transform,
    // such as from the HURT spin or the air-drop wobble.
    _transform.position = new Vector3(_transform.position.x,
                                      _transform.position.y - 0.1875f, 0f);
    _transform.localEulerAngles = Vector3.zero;
    // Facing is held only in the sign of the x scale; _SpotPlayer reads it back from localScale.x.
    _transform.localScale = (face_right ? Vector3.one : GL.flipped_x);
    _object_code = object_code;
    _defeated_GIS = defeated_GIS;
    // The health bar and the FOLLOW_PLAYER cooldown both use the _hp/_max_hp ratio.
    _max_hp = _hp = 120;
    _hurtbox.defense = 1;
    _hitbox.SetColliderSize(true, 1.375f, 0.625f);
    _hitbox.attack_stats = DB.AT_map["p1_harpy_whirl"];
    // Cached once here; every distance and aim calculation below reads Gale's position through
    // this transform.
    _gales_transform = PT2.gale_script.GetTransform();
    // Starts empty-handed, which hides the item sprite and disables its hurtbox.
    _EquipThing(CARRIED_HAZARD.NOTHING);

    // State-specific initializations
    if (instruction == "await_cmd")
    { _hurtbox.Activate(false);
      _GoToState(HARPY_STATE.AWAIT_CMD);
    } else
    { _hurtbox.Activate();
      _GoToState(HARPY_STATE.IDLE);
    }
  } // End of "InitializeHarpy()"


  /// <summary>
  /// A life_bar_num of zero means no health bar; otherwise it is a one-based slot, passed on
  /// zero-based, and the bar starts at the current health fraction. The harpy then skips the intro
  /// and starts following Gale.
  /// </summary>
  public void AdditionalGisInit(int life_bar_num)
  { if (life_bar_num != 0)
      _my_health_bar = PT2.item_gen.GetEnemyHealthBar(life_bar_num - 1, "ff0000",
                                                       (float)_hp / (float)_max_hp, false);

    _GoToState(HARPY_STATE.FOLLOW_PLAYER);
    PT2.sound_g.PlayUncommonSfx("crow_flap", _transform.position,
                                1f, 0.25f, 0.90f, 0f);
  } // End of "AdditionalGisInit()"
  // ******************** END OF INITIALIZATION ********************


  void _GoToState(HARPY_STATE new_state)
  { // Before changing state, some well-needed resetting to stock values
    // Every state starts with its timer, both counters and animation speed at stock values, so
    // handlers can test them against zero and fixed thresholds.
    _wait_time = 0f;
    _misc_counter = 0;
    _misc_counter2 = 0;
    _anim.speed = 1f;
    // Each State has its own unique sub-method, which we set to StateFn
    switch (new_state)
    { case HARPY_STATE.AWAIT_CMD:
        _anim.SetInteger(GL.anim, 0);
        _velocity = Vector2.zero;
        StateFn = null;
      break;

      case HARPY_STATE.IDLE:
        _anim.SetInteger(GL.anim, 0);
        _velocity = Vector2.zero;
        StateFn = _STATE_SittingIdle;
      break;

      // Both intro states share one handler; ALERTED only adds the exclamation symbol above the
      // head.
      case HARPY_STATE.TO_BATTLE:   // Standard Harpy intro
      case HARPY_STATE.ALERTED_TO_BATTLE:   // Harpy spotted you through activity
        if (new_state == HARPY_STATE.ALERTED_TO_BATTLE)
          PT2.item_gen.DisplaySymbol(_transform.position + 1f*Vector3.up,
            DamageNumberLogic.SYMBOL.EXCLAMATION,
            DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);

        PT2.sound_g.PlayCommonSfx(199, _transform.position);
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.30f, 0.15f,
                                     2, LeanTweenType.linear);
        StateFn = _STATE_AlertToBattle;
      break;

      case HARPY_STATE.FOLLOW_PLAYER:
        _anim.SetInteger(GL.anim, 2);
        _velocity = new Vector2(0f, 1f);
        // Worked cooldown: at full health health_frac is 0, so _wait_time starts between 0 and 1
        // and the attack at the 4 s mark comes after 3 to 4 s; at 60 of 120 hp it starts between 1
        // and 2, so the attack comes after 2 to 3 s.
        float health_frac = 1f - ((float)_hp / (float)_max_hp);
        _wait_time = Random.value + (health_frac * 2f); // 0 - 1 secs of cooldown + homogenized health fraction
        StateFn = _STATE_FollowPlayer;
      break;

      case HARPY_STATE.SWOOP_ATK_1:
        _anim.SetInteger(GL.anim, 2);
        _anim.speed = 2f;
        StateFn = _STATE_Swoop1;
      break;

      case HARPY_STATE.SWOOP_ATK_2:
        // Records the starting distance so _STATE_Swoop2 can tell when the dash stops closing on
        // Gale.
        _distance_to_gale = Vector2.Distance(_transform.position, _gales_transform.position);
        // Fixes the dash direction toward Gale's position at this instant, at 30 units per second;
        // it is not re-aimed during the dash.
        _velocity = GL.M_Vector2MakeSum1(_gales_transform.position - _transform.position) * 30f;
        _transform.localScale = (_velocity.x > 0 ? Vector3.one : GL.flipped_x);
        _EmitCircularSmoke(5, 2f, 0.5f);
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.50f, 0.15f,
                                     2, LeanTweenType.linear);
        PT2.sound_g.PlayUncommonSfx("harpy_slash1", _transform.position);
        StateFn = _STATE_Swoop2;
      break;

      case HARPY_STATE.SWOOP_ATK_3:
        PT2.sound_g.PlayUncommonSfx("harpy_slash2", _transform.position,
                                    1f, 0.3f, GL.M_RandomPitch(), 0f);
        _anim.SetInteger(GL.anim, 4);
        // Knock-back for this strike points opposite to the dash heading; for example, a dash
        // heading 30° gives 210°.
        _hitbox.attack_stats.knock_back_angle = GL.M_Vector2ToAngle(_velocity) + 180f;
        // The hitbox stays live for only 0.1 s at the start of the slash.
        _hitbox.Activate(0.1f);
        StateFn = _STATE_Swoop3;
      break;

      case HARPY_STATE.RECOVERY_AFTER_ATK:
        _anim.SetInteger(GL.anim, 2);
        _anim.speed = 2f;
        StateFn = _STATE_RecoveryAfterAtk;
      break;

      case HARPY_STATE.FEATHERS_ATK_1:
        PT2.sound_g.PlayUncommonSfx("harpy_feather", _transform.position,
                                    1f, 0.3f, GL.M_RandomPitch(), 0f);
        _anim.SetInteger(GL.anim, 5);
        StateFn = _STATE_KnivesThrow;
      break;

      case HARPY_STATE.AIR_DROP_ATK_1:
        _anim.SetInteger(GL.anim, 2);
        _anim.speed = 2.5f;
        StateFn = _STATE_AirDrop1;
      break;

      case HARPY_STATE.AIR_DROP_ATK_2:
        _anim.SetInteger(GL.anim, 7);
        // Picks and shows a random hazard once the climb in AIR_DROP_ATK_1 has finished.
        _EquipThing(CARRIED_HAZARD.RANDOM);
        StateFn = _STATE_AirDrop2;
      break;

      case HARPY_STATE.AIR_DROP_ATK_3:
        _anim.SetInteger(GL.anim, 8);
        // Releases the carried item on entry, so AIR_DROP_ATK_3 only handles the falling
        // after-motion.
        _ThrowCarriedObject ();
        StateFn = _STATE_AirDrop3;
      break;

      case HARPY_STATE.HURT:
        _anim.SetInteger(GL.anim, 6);
        // Faces opposite to the knock-back's x direction, so the harpy looks back toward where the
        // hit came from.
        _transform.localScale = (_velocity.x < 0 ? Vector3.one : GL.flipped_x);
        PT2.juicer.J_RotateTween(_sprite.transform, 360f, Vector3.zero,
                                 0.75f, LeanTweenType.easeOutCirc);
        StateFn = _STATE_Hurt;
      break;

      default:
        throw new System.Exception("Unrecognized State requested of Harpy! Culprit: " +  StateFn.Method.Name);
    }
  } // End of "_GoToState()"
  // ********** BEGINNING OF STATE_* SUBMETHODS **********
  void _STATE_SittingIdle ()
  { if (_wait_time > 0.2f)  // Only bother scanning for the player after 0.2s since the last scan
    { _wait_time = 0f;
      // Scans a 10 by 10 sight box on the facing side only, so a player behind the harpy is not
      // seen.
      if (_SpotPlayer (10f, 10f))
      { _GoToState (HARPY_STATE.ALERTED_TO_BATTLE);
      }
    }

    if (_misc_counter != 0)  // _misc_counter interaction: Switch to alert upon hurt/x-to-continue message
    { _misc_counter++;
      // Once an ally alert sets the counter to 1, it climbs by one each step and alerts the harpy
      // on the step it passes 50.
      if (_misc_counter > 50)
        _GoToState (HARPY_STATE.ALERTED_TO_BATTLE);
    }
  } // END of "_STATE_SittingIdle()"


  void _STATE_AlertToBattle ()
  { // 0.0 - 0.5 s: 10-frame pause
    if (_wait_time < 0.5f)
    {
    // 0.5 - 1.25 s: Hop backwards and play "battle" animation
    } else if (_wait_time < 1.25f)
    { if (_misc_counter == 0)
      { _misc_counter = 1;
        _anim.SetInteger(GL.anim, 1);
        PT2.juicer.J_ShakeZero(_sprite.transform, 0.25f, 0.0625f);
      }
      // Only decays whatever _velocity holds; the (0, 10) launch comes from the "jump_for_battle"
      // string event, so without that event the harpy stays in place.
      _velocity *= 0.95f;
      _transform.Translate(Time.deltaTime * _velocity);

    // 1.25 - 2.5835 s: Hop upwards and flap wings quickly
    } else if (_wait_time < 2.5835f)
    { if (_misc_counter == 1)  // 31 frames of "battle" animation, 12 fps
      { _anim.SetInteger(GL.anim, 2);
        _anim.speed = 2f;
      }
      // Stronger decay here, 0.93 per step, so the hop settles into a hover.
      _velocity *= 0.93f;
      _transform.Translate(Time.deltaTime * _velocity);
      // Flap bursts fire at steps 20, 42 and 64 with pitch 1, 0.66 and 0.33; the pitch also sets
      // the cloud placement, so at step 42 the clouds spawn 0.99 units to each side and 1.16 below
      // the centre.
      _misc_counter++;
      // Fly away sfx and cloud callOuts
      if (_misc_counter == 20 || _misc_counter == 42 || _misc_counter == 64)
      { float pitch = 1f;
        if (_misc_counter == 42)
          pitch = 0.66f;
        if (_misc_counter == 64)
          pitch = 0.33f;
        PT2.sound_g.PlayUncommonSfx("crow_flap", _transform.position,
                                    pitch, 0.25f, 0.90f, 0f);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                        new Vector3(_transform.position.x + (1.5f * pitch),
                                    _transform.position.y - 0.5f - pitch, 0f),
                         -1, 0.70f*Vector2.one, DIRECTION.RIGHT,  GL.white_color, false);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                        new Vector3(_transform.position.x - (1.5f * pitch),
                                    _transform.position.y - 0.5f - pitch, 0f),
                        -1, 0.70f*Vector2.one, DIRECTION.LEFT,  GL.white_color, false);
      }

    // 2.58365 s onwards:  Set free!
    } else
      _GoToState (HARPY_STATE.FOLLOW_PLAYER);
  } // End of "_STATE_AlertToBattle()"


  void _STATE_FollowPlayer ()
  { _misc_counter++;
    // Re-aims every 10th step. Between re-aims the velocity stays fixed; because it points at an
    // offset target and is capped at 10, the harpy eases in as it nears that target.
    if (_misc_counter > 9)
    { _UpdateSpeedAndDirection(10f);  // Compensate self-sped decay every 9 frames
      _misc_counter = 0;
    }

    // Only the y part is tested, so momentum with a zero y part is ignored.
    if (_hurt_momentum.y != 0.0f)
    { _transform.Translate(Time.deltaTime * _velocity + Time.deltaTime * _hurt_momentum);
      _hurt_momentum *= 0.95f;
      // Decays by 5% per step until |y| drops under 0.05, then clears both parts.
      if (Mathf.Abs (_hurt_momentum.y) < 0.05f)
        _hurt_momentum = Vector2.zero;
    }
    else
      _transform.Translate(Time.deltaTime * _velocity);

    // _wait_time started at a random value on entry and may have been lowered by a hit, so this
    // threshold sets the cooldown before the next attack.
    if (_wait_time > 4f)
      _ChooseNextAttack();
  } // End of "_STATE_FollowPlayer()"


  void _STATE_Swoop1 ()
  { if (_wait_time < 1f)
    { if (_misc_counter2 % 9 == 0)  // Slow down every 9 frames
      { float speed_fraction = (1f - _wait_time);
        if (speed_fraction < 0f)
          speed_fraction = 0f;
        _UpdateSpeedAndDirection(10f * speed_fraction);
      }
      _transform.Translate(Time.deltaTime * _velocity);
    } else if (_wait_time < 1.625f)
    { if (_misc_counter == 0)
      { _misc_counter = 1;
        // From 1 s to 1.625 s the harpy hovers in place, and this runs once to start the draw
        // animation and sound.
        _anim.SetInteger(GL.anim, 3);
        PT2.sound_g.PlayUncommonSfx("ninja_unsheathe", _transform.position,
                                    1f, 0.3f, GL.M_RandomPitch(), 0f);
      }
    } else
      _GoToState(HARPY_STATE.SWOOP_ATK_2);

    // Counts steps across the whole state, so the flap bursts at steps 10, 32 and 54 happen in
    // every phase.
    _misc_counter2++;
    // Fly away sfx and cloud callOuts
    if (_misc_counter2 == 10 || _misc_counter2 == 32 || _misc_counter2 == 54)
    { float pitch = 1f;
      PT2.sound_g.PlayUncommonSfx("crow_flap", _transform.position,
                                  pitch, 0.25f, 0.90f, 0f);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                      new Vector3(_transform.position.x + (1f * pitch),
                                  _transform.position.y - 0.5f, 0f),
                       -1, 0.70f*Vector2.one, DIRECTION.RIGHT,  GL.white_color, false);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                      new Vector3(_transform.position.x - (1f * pitch),
                                  _transform.position.y - 0.5f, 0f),
                      -1, 0.70f*Vector2.one, DIRECTION.LEFT,  GL.white_color, false);
    }
  } // End of "_STATE_Swoop1()"


  void _STATE_Swoop2 ()
  { _transform.Translate(Time.deltaTime * _velocity, Space.World);
    // The first 0.05 s is never checked, so the dash always moves before it can end.
    if (_wait_time < 0.05f) return;  // Set free:  Player too close OR deviating from Gale OR flight timer expired
    float temp_distance = Vector2.Distance(_transform.position, _gales_transform.position);
    // Ends the dash when the harpy is within 1.85 units of Gale, when the distance grows again (it
    // passed Gale or Gale moved away), or after 1.25 s.
    if (temp_distance < 1.85f || temp_distance > _distance_to_gale || _wait_time > 1.25f)
    { _GoToState(HARPY_STATE.SWOOP_ATK_3);
      return;
    }

    // Updated every step, so the next comparison is against the latest distance and not the
    // starting one.
    _distance_to_gale = temp_distance;
    _misc_counter++;
    if (_misc_counter % 3 == 0)
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                      _transform.position, -1, 0.7f*Vector2.one,
                                      DIRECTION.NONE,  GL.white_color, false);
  } // End of "_STATE_Swoop2()"


  void _STATE_Swoop3 ()
  { _velocity *= 0.95f;
    _transform.Translate(Time.deltaTime * _velocity, Space.World);
    if (_wait_time > 0.5f)
      _GoToState(HARPY_STATE.RECOVERY_AFTER_ATK);
  } // End of "_STATE_Swoop3()"


  void _STATE_RecoveryAfterAtk ()
  { _velocity *= 0.95f;
    // Adds 10 units per second of upward acceleration while the old motion decays, so each attack
    // ends with a climb before following resumes after 1.5 s.
    _velocity.y += Time.deltaTime * 10f;
    _transform.Translate(Time.deltaTime * _velocity, Space.World);
    if (_wait_time > 1.5f)
      _GoToState(HARPY_STATE.FOLLOW_PLAYER);
  } // End of "_STATE_RecoveryAfterAtk()"


  void _STATE_KnivesThrow ()  // 1.666667 s
  { _misc_counter++;
    if (_wait_time < 1f)  // Slow down every 9 frames
    { if (_misc_counter % 9 == 0)
      { float speed_fraction = (1f - _wait_time);
        if (speed_fraction < 0f)
          speed_fraction = 0f;
        _UpdateSpeedAndDirection(10f * speed_fraction);
      }
    } else  // Afterwards just normal gravity
      _velocity.y -= Time.deltaTime * 10f;
    _transform.Translate(Time.deltaTime * _velocity);

    // The shake at step 25 signals the throw; the feathers leave at step 50, and the state ends
    // after about 1.667 s.
    if (_misc_counter == 25)
      PT2.juicer.J_ShakeZero(_sprite.transform, 0.3f, 0.0625f);
    if (_misc_counter == 50)
      _ShootFeathers();

    if (_wait_time > 1.667f)
      _GoToState(HARPY_STATE.RECOVERY_AFTER_ATK);
  } // End of "_STATE_KnivesThrow()"


  void _STATE_AirDrop1 ()
  { _misc_counter2++;
    if (_misc_counter2 == 3 || _misc_counter2 == 21 || _misc_counter2 == 39)
    { PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                      new Vector3(_transform.position.x + 1f,
                                                  _transform.position.y, 0f),
                                      -1, 0.70f*Vector2.one, DIRECTION.RIGHT,  GL.white_color, false);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                      new Vector3(_transform.position.x - 1f,
                                                  _transform.position.y, 0f),
                                      -1, 0.70f*Vector2.one, DIRECTION.LEFT,  GL.white_color, false);
      PT2.sound_g.PlayUncommonSfx("crow_flap", _transform.position,
                                  1f, 0.25f, 0.90f, 0f);
    }

    // Climbs faster by 0.75 each step, capped at 40 units per second, while horizontal drift
    // decays by 5% per step.
    float new_y_velocity = _velocity.y + 0.75f;
    if (new_y_velocity > 40f)
      new_y_velocity = 40f;
    _velocity = new Vector2(_velocity.x * 0.95f, new_y_velocity); 
    _transform.Translate(Time.deltaTime * _velocity);

    // Measured against Gale's height; the state changes once the harpy is more than 20 units
    // above.
    float temp = _transform.position.y - _gales_transform.position.y;
    if (temp > 20f)  // Transition when far enough above Gale
      _GoToState(HARPY_STATE.AIR_DROP_ATK_2);
  } // End of "_STATE_AirDrop1()"


  void _STATE_AirDrop2 ()
  { _misc_counter++;
    if (_misc_counter > 9)
    { _UpdateSpeedAndDirection(10f, true, true);
      _misc_counter = 0;
    }

    // Movement stops at 3.5 s, and from then on the harpy hangs in place to signal the drop.
    if (_wait_time < 3.5f)
      _transform.Translate(Time.deltaTime * _velocity);

    // Between 3.5 s and 3.9 s, if the carried item overlaps ground or liftables within 0.6 units,
    // the timer loses a second, which drops it below 3.5 so the harpy moves on, and the drop
    // happens only from a clear spot. _misc_counter2 steps from 0 to 1 for the shake, then 1 to 2
    // for the wobble, so each cue plays once.
    if (_wait_time > 4f)
      _GoToState(HARPY_STATE.AIR_DROP_ATK_3);
    else if (_wait_time > 3.9f)
    { if (_misc_counter2 == 1)  // Small timestep to allow the shaking to settle
      { _misc_counter2 = 2;
        PT2.juicer.J_RotateSineWobble(_transform, 0.4f, 29f, 1, true);
      }
    } else if (_wait_time > 3.5f)
    { if (Physics2D.OverlapCircle (_carried_item_sprite.transform.position,
                                  0.6f, GL.mask_GROUND_LIFTABLE) != null)
        _wait_time--;
      else if (_misc_counter2 == 0)
      { _misc_counter2 = 1;
        PT2.juicer.J_ShakeZero(_sprite.transform, 0.4f, 0.0625f);
      }
    }
  } // End of "_STATE_AirDrop2()"


  void _STATE_AirDrop3 ()
  { _velocity.y -= Time.deltaTime * 10f;
    _transform.Translate(Time.deltaTime * _velocity);

    if (_wait_time > 0.5f)
      _GoToState(HARPY_STATE.RECOVERY_AFTER_ATK);
  } // End of "_STATE_AirDrop3()"


  void _STATE_Hurt ()
  { // 0 - 0.75 s: Fall downwards, then resume following the player
    _misc_counter++;
    if (_misc_counter % 6 == 0)
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                      _transform.position, -1,
                                      0.7f*Vector2.one, DIRECTION.NONE,
                                      GL.white_color, false);
    // Strong gravity of 40 units per second squared pulls the harpy down while the spin tween
    // runs.
    _velocity.y -= Time.deltaTime * 40f;
    _transform.Translate(Time.deltaTime * _velocity);
    // Copies the fall velocity every step, so FOLLOW_PLAYER inherits the last value as decaying
    // momentum.
    _hurt_momentum = _velocity;

    if (_wait_time > 0.75f)
    { _EmitCircularSmoke(4, 1f, 2f);
      PT2.sound_g.PlayUncommonSfx("crow_flap", _transform.position,
                                  1f, 0.25f, 0.90f, 0f);
      _GoToState(HARPY_STATE.FOLLOW_PLAYER);
    }
  } // End of "_STATE_Hurt()"
  // ********** END OF STATE_* SUBMETHODS **********


  void _ChooseNextAttack ()
  { if (swoop_attacks == 0 && feather_attacks == 0 && drop_attacks == 0)
    { swoop_attacks = 3;
      feather_attacks = 3;
      drop_attacks = 2;
    }

    // The counts form a bag of eight attacks (3 swoops, 3 feather volleys, 2 air drops) that
    // refills only when all are used; each run of eight picks has a fixed mix and a random order.
    float swoop_weight = (10f * swoop_attacks);
    float feather_weight = (10f * feather_attacks);
    float drop_weight = (10f * drop_attacks);
    float temp = swoop_weight + feather_weight + drop_weight;
    // Each choice is weighted by its remaining count; with 3/3/2 left, temp is 80, and val below
    // 30 picks a swoop, 30 to 60 feathers, and 60 to 80 a drop.
    float val = Random.value * temp;

    if (val < swoop_weight)
    { swoop_attacks -= 1;
      _GoToState(HARPY_STATE.SWOOP_ATK_1);
    } else if (val < (feather_weight + swoop_weight))
    { feather_attacks -= 1;
      _GoToState(HARPY_STATE.FEATHERS_ATK_1);
    } else
    { drop_attacks -= 1;
      _GoToState(HARPY_STATE.AIR_DROP_ATK_1);
    }
  } // End of "_ChooseNextAttack()"


  /// <summary>
  /// Targets one of two points mirrored left and right of Gale at this harpy's follow offset, heads
  /// for the nearer one, and uses the full displacement as velocity, so speed falls as the point is
  /// approached.
  /// </summary>
  void _UpdateSpeedAndDirection (float max_spd = 8f, bool face_the_player = true,
                                 bool aim_for_gale_top = false)
  { Vector3 temp_pos = _gales_transform.position;
    // Worked: with Gale at (0, 0), offset (7, 6) and the harpy at (3, 2), the distances to (-7, 6)
    // and (7, 6) are about 10.8 and 5.7, so velocity becomes (4, 4), length 5.7, left uncapped at
    // max_spd 10. A max_spd of zero stops the harpy.
    Vector2 pos1, pos2;
    if (aim_for_gale_top)
    { pos1 = new Vector2(temp_pos.x - _follow_gale_offset_x / 3f,
                         temp_pos.y + _follow_gale_offset_y + 2.5f);
      pos2 = new Vector2(temp_pos.x + _follow_gale_offset_x / 3f,
                         temp_pos.y + _follow_gale_offset_y + 2.5f);
    } else
    { pos1 = new Vector2(temp_pos.x - _follow_gale_offset_x,
                         temp_pos.y + _follow_gale_offset_y);
      pos2 = new Vector2(temp_pos.x + _follow_gale_offset_x,
                         temp_pos.y + _follow_gale_offset_y);
    }

    // Choose the closer direction:  Left or right?
    if (Vector2.Distance(_transform.position, pos1) <
        Vector2.Distance(_transform.position, pos2))
    { _velocity.x = pos1.x - _transform.position.x;
      _velocity.y = pos1.y - _transform.position.y;
    } else
    { _velocity.x = pos2.x - _transform.position.x;
      _velocity.y = pos2.y - _transform.position.y;
    }

    // Restrict the vector to a circle with radius = max_spd
    if (_velocity.magnitude > max_spd)
      _velocity *= max_spd / _velocity.magnitude;

    if (face_the_player)  // Face towards Gale
    { _transform.localScale = (temp_pos.x > _transform.position.x ?
                                                       Vector3.one : GL.flipped_x);
    } else                // Otherwise, face and fly in the same direction
    { _transform.localScale = (_velocity.x > 0 ? Vector3.one : GL.flipped_x);
    }
  } // End of "_UpdateSpeedAndDirection()"


  // *********************  CLIENT-SERVER COMMUNICATION METHODS  *********************
  public void InformStringEvent (string message)
  { switch (message)
    { case "jump_for_battle":
        _velocity = new Vector2 (0f, 10f);
        // The (0, 10) launch set here is what _STATE_AlertToBattle later decays.
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.50f, 0.15f,
                                     1, LeanTweenType.linear);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                    new Vector3(_transform.position.x - 1f,
                                                _transform.position.y - 0.625f, 0f),
                                    -1, 0.70f*Vector2.one, DIRECTION.LEFT,  GL.white_color, false);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                    new Vector3(_transform.position.x + 1f,
                                                _transform.position.y - 0.625f, 0f),
                                    -1, 0.70f*Vector2.one, DIRECTION.RIGHT,  GL.white_color, false);
        PT2.sound_g.PlayUncommonSfx("harpy_to_battle", _transform.position,
                                    1f, 0.25f, 1f, 0f);
      break;

      // Circular smoke puffs
      case "circle_smoke":
        // Five puffs, 72° apart, starting 2 units out.
        _EmitCircularSmoke(5, 2f, 2f);
      break;


      // Arrives here from dialog event
      case "to_battle":
        // The hurtbox is switched on here because "await_cmd" started the harpy with it off.
        _hurtbox.Activate();
        _GoToState(HARPY_STATE.TO_BATTLE);
      break;
    }
  } // End of "InformStringEvent()"


  public void InformEvent (int event_id)
  { switch (event_id)
    { // Got here through animation event for the various flap-sfx
      // Restarts the looping flap sound that follows the harpy.
      case 0:
        _my_looping_audio.Play();
      break;

      // Alerts from nearby allies
      case 911:
      case 912:
        // Ally alerts matter only while sitting idle, where setting the counter to 1 starts the
        // 50-step countdown in _STATE_SittingIdle; every other state ignores them.
        if (StateFn == _STATE_SittingIdle)
          _misc_counter = 1;
      break;
    }
  } // End of "InformEvent()", client-side method


  public bool ReceiveAttackResult (Hurtbox.AttackResult attack_result)  // Server-side method
  { bool got_physically_attacked = (attack_result.dmg_to_limb == 0);
    if (got_physically_attacked)  // Harpy takes physical damage
    { if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
      { attack_result.final_damage_transferred = 40;
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred,
                                   DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
        PT2.sound_g.PlayUncommonSfx("harpy_defeat", _transform.position,
                                    0.7f, 0.4f, 0.9f, 0f);
      } else
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred,
                                   DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);

      PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.25f, 0.1f,
                                           2, 2, true, LeanTweenType.linear);

      // Larger damage produces splatter
      if (attack_result.final_damage_transferred > 5)
      { PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL,
                                        _transform.position, 3, Vector2.one,
                                        DIRECTION.NONE, "4dd260");
      }
         
      _hp -= attack_result.final_damage_transferred;
    }


    // Little special case:  In the middle of this state, Harpy hates being hit
    if (StateFn == _STATE_AirDrop2)
    {
      // Physical hit:  drop the carried thing
      if (got_physically_attacked)
      {
        // During AIR_DROP_ATK_2 any hit costs the harpy its load: a damaging hit drops it straight
        // down with zero velocity, and any other hit destroys it in mid-air according to its type.
        _ThrowCarriedObject(true);  // True means drop the carried thing
      } else
      { // Otherwise the carried thing breaks apart in the air
        Vector3 carry_pos = _carried_item_sprite.transform.position;
        if (_carried_hazard == CARRIED_HAZARD.WOODEN_BOX)
        { PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                      carry_pos, 1, Vector2.one, DIRECTION.UP);
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_CHIPS,
                      carry_pos, 4, new Vector2(0,6), DIRECTION.RIGHT);
          PT2.item_gen.DropLoot(carry_pos, "P1_BOX_S", true);
        } else if (_carried_hazard == CARRIED_HAZARD.DIRT_CLOD)
        { PT2.camera_control.ActionShake(0.125f, 0.0625f, 2, 0);
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, carry_pos, 5,
                      Vector2.zero, DIRECTION.UP, "af765e");
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                      carry_pos, 4, 0.9f*Vector2.one, DIRECTION.UP);
        } else
          PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_SHRAPNEL_BOMB_1, carry_pos);
        _EquipThing(CARRIED_HAZARD.NOTHING);

        // The knock-back becomes momentum while following, and returning here skips the death
        // check; subtracting 0.5 s after the reset pushes the 4 s attack threshold half a second
        // later.
        _hurt_momentum = attack_result.knock_back;  // Reuse case from "FOLLOW_PLAYER"
        _GoToState(HARPY_STATE.FOLLOW_PLAYER);
        _wait_time -= 0.5f;  // Shorter cooldown
        return false;
      }
    }

    // All state-independent Harpy deaths are handled here
    if (_hp <= 0)
    { if (ObjectPool.IsARecycled(gameObject))  // Not redundant - can get defeated after falling to pit
        return false;

      // Removes the bar before the object is recycled, so nothing updates it after death.
      if (_my_health_bar != null)
      { _my_health_bar.Exit();
        _my_health_bar = null;
      }

      // Harpy defeated:  (Write to the GIS, sfx), send to the graveyard
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL,
                                      _transform.position, 2, Vector2.one,
                                      DIRECTION.NONE, "4dd260");
      // Records the defeat under this object code and runs the given GIS command at the death
      // spot.
      PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
      PT2.sound_g.PlayUncommonSfx("harpy_defeat", _transform.position,
                                  1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);
      PT2.sound_g.PlayUncommonSfx("harpy_to_battle", _transform.position,
                                  1f, 0.15f, 1.10f, 0.2f); // Final crouching squawk
      // The carcass sort order follows whether the harpy was drawn behind (negative order) or in
      // front.
      PT2.item_gen.CreateCarcass(_sprite.sortingOrder < 0 ? -89 : -31,
                                 _transform.position, 1f * attack_result.knock_back);
                                 // Launch the carcass in the same direction

      if (_my_looping_audio != null)
      { _my_looping_audio.Stop();
        _my_looping_audio.Release();
        _my_looping_audio = null;
      }

      PT2.item_gen.DropLoot(_transform.position, "P1_HARPY", true);
      // The game object goes back to its pool here; the steps after it still use the cached
      // transform's position.
      ObjectPoolExtensions.Recycle(gameObject);
      _EmitCircularSmoke(4, 4f, 2f);

      // Also generate a sprite-object for the "propeller fall-down" effect
      if (attack_result.knock_back.x > 0)  // Turn the wings the other way
        PT2.item_gen.CreateCarcass(-32,
                                   _transform.position, new Vector2(-attack_result.knock_back.x,
                                                                    4f + attack_result.knock_back.y), true, true);
      else
        PT2.item_gen.CreateCarcass(-32,
                                   _transform.position, new Vector2(-attack_result.knock_back.x,
                                                                    4f + attack_result.knock_back.y), true, false);
      // Death is the only path that returns true.
      return true;  // Done - Nothing more to do for this death


    // Harpy survived, initiate reactionary behavior
    } else
    { if (_my_health_bar != null)
        _my_health_bar.UpdateHealth(_hp, _max_hp);

      // Any surviving hit sends event 911 to allies in a 20 by 20 area, which wakes idle harpies
      // through InformEvent.
      GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(20f, 20f));  // Harpies are incredibly vigilant
      // The pitch rises to 1.10 once hp is under 7.
      PT2.sound_g.PlayUncommonSfx((Random.value < 0.50f ? "harpy_hurt" : "harpy_hurt2"),
                                  _transform.position, 1f, 0.4f,
                                  (_hp < 7 ? 1.10f : 0.95f), 0f);

      // React to getting hit (flight directionality, rotate around, get struck down...)
      if (attack_result.knock_back.magnitude > 14.5f)  // Harpies hate getting juggled...
      { _hitbox.Deactivate();
        // A knock-back longer than 14.5 cancels any attack: the hitbox turns off and the
        // knock-back becomes the HURT fall velocity. Weaker hits leave the current state running
        // unless the harpy was idle or carrying.
        _velocity = attack_result.knock_back;
        _GoToState(HARPY_STATE.HURT);
        return false;
      }

      if (StateFn == _STATE_SittingIdle)  // Harpy not alerted yet
      { _GoToState(HARPY_STATE.ALERTED_TO_BATTLE);
        return false;
      }

      // Reached only for damaging hits during the carry, since the other kind already returned
      // above; by now the load has been dropped.
      if (StateFn == _STATE_AirDrop2)
      { _hurt_momentum = attack_result.knock_back;
        _GoToState(HARPY_STATE.FOLLOW_PLAYER);
        _wait_time -= 0.5f;
        return false;
      }
    }

    return false;
  } // End of "ReceiveAttackResult()"


  public void InformAttackResult (Hurtbox.AttackResult attack_result)
  { // Harpy check:  Is the collided layer from a "hurtbox" layer?
    // Results not on the hurtbox layer, or whose damaged party isn't Gale's own hurtbox, are
    // ignored.
    if (attack_result.collided_layer_mask != GL.mask_HURTBOX)
      return;

    // Only react when Gale's own hurtbox was struck
    if (attack_result.damaged_party !=
    PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.HURTBOX_GAME_OBJ).GetComponent<Hurtbox>())
      return;

    // Laughs only when the hit came during the dash or the slash that follows it.
    if (StateFn == _STATE_Swoop2 || StateFn == _STATE_Swoop3)
    { PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS,
                                      _gales_transform.position, 2, Vector2.zero,
                                      DIRECTION.UP, "00ffff");
      PT2.sound_g.PlayUncommonSfx("harpy_laugh", _transform.position,
                                  1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0.3f);
    }
  } // End of "InformAttackResult()"
  // ******************* END OF CLIENT-SERVER COMMUNICATION *******************


  // *********************  PARTICLE METHODS  *********************
  void _ShootFeathers ()
  { float shoot_angle = GL.M_Vector2ToAngle(_gales_transform.position - _transform.position);
    // The aim angle points at Gale's centre, and the shot starts 0.75 units out along that line.
    PT2.sound_g.PlayUncommonSfx("harpy_feather2", _transform.position,
                                1f, 0.3f, GL.M_RandomPitch(), 0f);

    Vector3 ray_starting_position =
    GL.M_GetPointOnCircle(_transform.position, 0.75f, shoot_angle);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS,
                                    ray_starting_position, 0,
                                    GL.M_AngleToVector2(shoot_angle, 1f),
                                    DIRECTION.UP, "f7941d");
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                    ray_starting_position, 1, 0.7f*Vector2.one,
                                    DIRECTION.UP,  GL.white_color, false);

    // Randomly choose one of two spread patterns, based on angle-to-Gale
    if (Random.value < 0.5f)
      shoot_angle -= 10f;
    else
      shoot_angle -= 20f;
    // Worked spread: aiming at 0° gives four feathers at -10, 0, 10 and 20, or at -20, -10, 0 and
    // 10, each at a random 22 to 30 units per second.
    for (int i = 0; i < 4; i++)
    { ProjectileLogic temp_proj = PT2.item_gen.SummonProjectile(ray_starting_position);
      temp_proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_HARPY_FEATHER);
      temp_proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT,
                            GL.M_AngleToVector2(shoot_angle, 22f + 8f * Random.value),
                            shoot_angle, shoot_angle, 0f, true);  // Fire only once
      shoot_angle += 10f;
    }
  } // End of "_ShootFeathers()"


  bool _SpotPlayer(float view_distance_x = 10f, float view_distance_y = 10f)
  { // Sprite is assumed to be facing the direction of intended traversal
    // Facing comes from the sign of localScale.x, so the sight box extends only right or only
    // left.
    bool face_right = (_transform.localScale.x > 0f);
    Collider2D temp_player = GL.E_SightBox(_transform.position, new Vector2 (view_distance_x, view_distance_y),
                                           (face_right ? DIRECTION.RIGHT : DIRECTION.LEFT), GL.mask_PLAYER);
    if (temp_player)
      return true;

    return false;
  } // End of "_SpotPlayer()"


  void _EmitCircularSmoke(int num_puffs, float puff_travel_distance = 1f, float start_dx_from_center = 2f)
  { float deg_step = (360f / num_puffs);
    float start_deg = (360f * Random.value);
    for (int i = 0; i < num_puffs; ++i)
    { float current_deg = start_deg + (deg_step * i);
      Vector3 pos1 = GL.M_GetPointOnCircle(_transform.position, start_dx_from_center, current_deg);
      Vector3 pos2 = GL.M_GetPointOnCircle(Vector3.zero, puff_travel_distance, current_deg);
      PT2.p_g.NEWTYPE_GraphicBurstMotion(true, 8, pos1, pos2, Color.white, 0.75f,
                                         360f * Random.value, 1f, 2f);
    }
  } // End of "_EmitCircularSmoke()"


  /// <summary>
  /// With multi_direction, three puffs fan out right, left and up; otherwise four puffs all drift
  /// in dir, the last one larger and at the centre.
  /// </summary>
  void _EmitClouds (DIRECTION dir, bool multi_direction = false)
  { if (multi_direction)
    { PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                      new Vector3(_transform.position.x + 0.5f,
                                  _transform.position.y - 0.5f, 0f), -1, 0.70f*Vector2.one, DIRECTION.RIGHT,  GL.white_color, false);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                      new Vector3(_transform.position.x - 0.5f,
                                  _transform.position.y - 0.5f, 0f), -1, 0.70f*Vector2.one, DIRECTION.LEFT,  GL.white_color, false);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                      new Vector3(_transform.position.x,
                                  _transform.position.y + 0.5f, 0f), -1, 0.70f*Vector2.one, DIRECTION.UP,  GL.white_color, false);
    } else
    { PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                      new Vector3(_transform.position.x + 0.5f,
                                                  _transform.position.y - 0.5f, 0f),
                                      -1, 0.70f*Vector2.one, dir, GL.white_color, false);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                      new Vector3(_transform.position.x - 0.5f,
                                                  _transform.position.y - 0.5f, 0f),
                                      -1, 0.70f*Vector2.one, dir, GL.white_color, false);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                      new Vector3(_transform.position.x,
                                  _transform.position.y + 0.5f, 0f), -1, 0.70f*Vector2.one, dir, GL.white_color, false);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                      new Vector3(_transform.position.x,
                                  _transform.position.y, 0f), -2, 1.30f*Vector2.one, dir, GL.white_color, false);
    }
  } // End of "_EmitClouds()"
  // ******************* END OF PARTICLE METHODS *******************


  // *********************  OTHER METHODS  *********************
  void _EquipThing (CARRIED_HAZARD carried_hazard)  // Sets/updates the Harpy sprite with the given Lift-and-Bounce item
  { if (carried_hazard == CARRIED_HAZARD.NOTHING)
    { _carried_item_sprite.enabled = false;
      // NOTHING hides the sprite, disables the hurtbox and returns before any sprite or material
      // is set.
      _carried_hurtbox.Activate(false);
      _carried_hazard = CARRIED_HAZARD.NOTHING;  // Keep track of the type for grenade-drops etc
      return;
    } else if (carried_hazard == CARRIED_HAZARD.RANDOM)
    { float temp = Random.value;
      // RANDOM resolves to a bomb 30% of the time, a dirt clod 35% and a wooden box 35%.
      if (temp < 0.30f)
        carried_hazard = CARRIED_HAZARD.BOMB;
      else if (temp < 0.65f)
        carried_hazard = CARRIED_HAZARD.DIRT_CLOD;
      else
        carried_hazard = CARRIED_HAZARD.WOODEN_BOX;
    }

    _carried_hazard = carried_hazard;
    _carried_item_sprite.enabled = true;
    _carried_hurtbox.Activate();
    // Drawn one order behind the harpy so the body overlaps the item.
    _carried_item_sprite.sortingOrder = _sprite.sortingOrder - 1;
    if (carried_hazard == CARRIED_HAZARD.WOODEN_BOX)
    { _carried_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_S;
      _carried_item_sprite.sprite = PT2.sprite_lib.liftable_sprites[17];
    } else if (carried_hazard == CARRIED_HAZARD.DIRT_CLOD)
    { _carried_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
      _carried_item_sprite.sprite = PT2.sprite_lib.projectile_sprites[19];
    } else // Bomb
    { _carried_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_S;
      _carried_item_sprite.sprite = PT2.sprite_lib.projectile_sprites[18];
    }
  } // End of "_EquipThing()"


  void _ThrowCarriedObject (bool drop_carried_obj = false)
  { if (_carried_hazard == CARRIED_HAZARD.NOTHING)
      return;
    PT2.sound_g.PlayUncommonSfx("p1_fat_swing", _transform.position,
                                1f, 0.3f, 1.15f, 0f);

    // Calculate a projectile velocity + direction toward Gale
    Vector3 temp_pos = _carried_item_sprite.transform.position;
    // Spawns from the carried sprite's current position, with a projectile type matching the
    // hazard.
    ProjectileLogic temp_proj_ent = PT2.item_gen.SummonProjectile(temp_pos); 
    if (_carried_hazard == CARRIED_HAZARD.WOODEN_BOX)
      temp_proj_ent.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_HARPY_WOOD);
    else if (_carried_hazard == CARRIED_HAZARD.DIRT_CLOD)
      temp_proj_ent.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_HARPY_ROCK);
    else  // Bomb
      temp_proj_ent.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_HARPY_BOMB);

    // Arced projectile
    float throw_gravity = -15f;
    Vector2 throw_velocity;
    // A drop starts at zero velocity with only gravity acting; a throw gets an arc solved toward
    // Gale's current position.
    if (drop_carried_obj)
      throw_velocity = Vector2.zero;
    else
      throw_velocity = GL.M_CalculateProjectileArcVelocity(temp_pos,
                                                           PT2.gale_script.GetTransform().position,
                                                           13f, throw_gravity);  // 13 m/s, gravity = -15 m/s/s
    // The spin sign follows the throw's x direction; a straight drop has x of 0 and spins at -10.
    temp_proj_ent.SetMovement (ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN,
                               throw_velocity, 90f,
                               0f, throw_gravity, false,
                               throw_velocity.x > 0f ? 10f : -10f, 0f);  // Spin in the throw direction

    // Clearing the slot afterwards means a second call does nothing until something is equipped
    // again.
    _EquipThing(CARRIED_HAZARD.NOTHING);
  } // End of "_ThrowCarriedObject()"
  // ******************* END OF OTHER METHODS *******************


  void FixedUpdate ()
  { _wait_time += Time.deltaTime;
    if (StateFn != null)
      StateFn();
  } // End of "FixedUpdate()"
} // End of "HarpyLogic" class
