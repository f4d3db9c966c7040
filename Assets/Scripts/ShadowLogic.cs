/*
 * Runs an enemy as a per-step state machine. _GoToState zeroes the shared counters (_state_count,
 * _misc_count, _wait_time, _dust_timer) and stores one _STATE_ method in StateFn. FixedUpdate
 * calls that method once per physics step, then applies gravity, momentum and Mover2 movement. The
 * idle states call _ChooseNextAttack, which rolls weighted dice built from distance to the player
 * and the player's owned items, then enters an attack state that steps through numbered stages
 * back to AGGRO_IDLE. Hits arrive through ReceiveAttackResult (knockback, warps, servant spawns,
 * death), and sprite events arrive through InformEvent and InformStringEvent, which switch
 * hitboxes on.
 */
using UnityEngine;
using System;

public class ShadowLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface {
  #region REFERENCES
  Hitbox _hitbox_front;
  Hitbox _hitbox_head;
  Hitbox _hitbox_air;
  Hitbox _hitbox_charged;
  Hitbox _hitbox_whirl1;
  Hitbox _hitbox_whirl2;
  Hitbox _hitbox_rocket;
  Hurtbox _hurtbox;

  /// <summary>
  /// The active state's per-step method; FixedUpdate calls it while it is non-null. Comparing
  /// StateFn with a method group, as _GoToState, InformAttackResult and FixedUpdate do, tells which
  /// state is running. It is set to null on death so a recycled object stops acting.
  /// </summary>
  Action StateFn;

  Mover2 _mover2;
  Animator _anim;
  SpriteRenderer _sprite;
  Transform _transform;
  Transform _target;
  LoopingAudioLogic _my_looping_audio;
  LoopingAudioLogic _my_looping_audio2;
  EnemyHealthHudLogic _my_health_bar;
  #endregion

  #region INSTANCE_PROPERTIES
  // g * t * 0.5 + t * vy = 0
  // t (0.5 * g + vy) = 0
  // 0.5 * g + vy = 0
  // 0.5 * g = -vy
  // g = -2 * vy
  float _gravity = -43.75f;
  /// <summary>
  /// Upward launch speed. The jump states keep resetting vy to this value for their first few
  /// steps, so a jump rises higher than one impulse of 17.5 would under gravity.
  /// </summary>
  float _jump_vy = 17.5f;
  float _terminal_vy = -15f;
  /// <summary>
  /// Sprint speed drives the headbutt charge, and 1.3 times it (about 14.1) after contact. Run
  /// speed drives run-ups and the rocket glide, and caps the jump-attack horizontal speed.
  /// </summary>
  float _max_vx_sprint = 10.875f;
  float _max_vx_run = 7.25f;

  /// <summary>
  /// State-set velocity in units per second; FixedUpdate adds gravity and moves by it each step.
  /// _momentum_x is an extra horizontal push added on top and decayed by 0.9 per step, used for
  /// recoil and light knockback.
  /// </summary>
  Vector3 _velocity;
  float _momentum_x;
  int hp;
  /// <summary>
  /// A separate damage budget: each hit subtracts from both hp and warp_hp, and at zero the shadow
  /// warps and refills it to 50. A servant's 1000 is far above its 50 hp, so it dies before it can
  /// warp.
  /// </summary>
  int warp_hp;
  int max_hp;

  /// <summary>
  /// Grows by the step time in FixedUpdate and is zeroed by _GoToState and by most stage changes,
  /// so each threshold counts seconds since the last reset. A negative start, as SERVANT_IDLE and
  /// the hard-hit reaction set, stretches the next wait.
  /// </summary>
  float _wait_time;
  /// <summary>
  /// Also reused: the crossbow keeps its aim angle in degrees here, and the rocket glide times its
  /// jet puffs with it.
  /// </summary>
  float _dust_timer;
  /// <summary>
  /// _state_count is the stage number inside the current state. _misc_count counts steps for
  /// re-steering, jump holding and sound cadence.
  /// </summary>
  int _state_count;
  int _misc_count;
  string _object_code;
  string _defeated_GIS;
  /// <summary>
  /// Meaning depends on the state: slingshot aim height (0, 1, 2), javelin throws in a row, or the
  /// hp snapshot used by the lamp and food states.
  /// </summary>
  int _con_count;
  /// <summary>
  /// Copied from GL.anim in Start, so SetInteger(anim_state, ...) writes the same animator
  /// parameter as SetInteger(GL.anim, ...) with the value GL.anim had then.
  /// </summary>
  int anim_state;

  /// <summary>
  /// Written by _ScanForPlayerInFront: true only when the last scan hit something on the player
  /// layer, not a liftable. Event 100 reads it to pick the front hitbox force.
  /// </summary>
  bool _scan_was_player;

  /// <summary>
  /// Read from the save file in Initialize_Shadow. Each flag zeroes a weight in _ChooseNextAttack
  /// or changes an attack: extra rocks, a second arrow, or a shorter charge wind-up.
  /// </summary>
  bool CAN_HEADBUTT;
  bool CAN_MULTI_SLINGSHOT;
  bool CAN_CROSSBOW_MULTI;
  bool CAN_CROSSBOW;
  bool CAN_KOBOLD_BLAST;
  bool CAN_SPEED_CHARGE;
  bool CAN_NEUTRON_LAMP;

  /// <summary>
  /// Only the master warps, spawns servants, shows a health bar and eats food. Servants use
  /// _attacked_last_time to alternate between an attack and a rest.
  /// </summary>
  bool _is_master;
  bool _faded_sigils_in;
  bool _attacked_last_time;
  /// <summary>
  /// Starts true in Initialize_Shadow, so the first roll after spawning gives the lamp no weight;
  /// _ChooseNextAttack clears it on that roll.
  /// </summary>
  bool _used_lamp_last_time;
  int _kobold_bullets_shot;
  #endregion

  #region INIT
  /// <summary>
  /// Caches components and finds hitbox children by exact name among the direct children of this
  /// transform; deeper descendants are not searched. The front, head, air, rocket and charged
  /// hitboxes then get attack stats looked up by key in DB.AT_map; the two whirl hitboxes get none
  /// here.
  /// </summary>
  void Awake() {
    // Hands this component to the sprite's event script; its events land in InformEvent and
    // InformStringEvent.
    GetComponentInChildren<SpriteEventScript>().client = this;

    _transform = transform;
    _anim = GetComponentInChildren<Animator>();
    _sprite = _anim.GetComponent<SpriteRenderer>();
    _mover2 = GetComponent<Mover2>();
    _hurtbox = GetComponentInChildren<Hurtbox>();
    foreach (Transform t in _transform) {
      if (t.name == "Hitbox_front") {
        _hitbox_front = t.GetComponent<Hitbox>();
      }
      else if (t.name == "Hitbox_air") {
        _hitbox_air = t.GetComponent<Hitbox>();
      }
      else if (t.name == "Hitbox_charged") {
        _hitbox_charged = t.GetComponent<Hitbox>();
      }
      else if (t.name == "Hitbox_whirl1") {
        _hitbox_whirl1 = t.GetComponent<Hitbox>();
      }
      else if (t.name == "Hitbox_whirl2") {
        _hitbox_whirl2 = t.GetComponent<Hitbox>();
      }
      else if (t.name == "Hitbox_head") {
        _hitbox_head = t.GetComponent<Hitbox>();
      }
      else if (t.name == "Hitbox_rocket") {
        _hitbox_rocket = t.GetComponent<Hitbox>();
      }
    }
    _hitbox_head.attack_stats = DB.AT_map["p1_shadow_headbutt"];
    _hitbox_front.attack_stats = DB.AT_map["p1_shadow_atk"];
    _hitbox_air.attack_stats = DB.AT_map["p1_shadow_air_atk"];
    _hitbox_rocket.attack_stats = DB.AT_map["p1_shadow_rockets"];

    _hitbox_charged.attack_stats = DB.AT_map["p1_shadow_charged"];
  }

  /// <summary>
  /// Runs before the first physics step. It joins the ghost-enemy collision team, replaces the
  /// field's gravity with -38, and takes the player transform as _target, which later drives
  /// distance checks and facing.
  /// </summary>
  void Start () {
    gameObject.tag = GL.tag_enemy_ghost;
    _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);

    _gravity = -38f;
    _terminal_vy = -15f;

    // The states read _target every step, so they assume this transform stays valid for the whole
    // fight.
    _target = PT2.gale_script.GetTransform();

    anim_state = GL.anim;
	}

  /// <summary>
  /// Call only after Awake, since it uses the cached animator, sprite and hurtbox; it returns this
  /// so the call can be chained. A master gets 400 hp, warps every 50 damage, a white sprite and
  /// IDLE, which waits for the player. A servant gets 50 hp, a black sprite, a pop effect and
  /// SERVANT_IDLE, so it enters the aggressive loop at once.
  /// </summary>
  public ShadowLogic Initialize_Shadow(string object_code, string defeated_GIS, bool face_right, bool is_master) {
    _object_code = object_code;
    _defeated_GIS = defeated_GIS;

    // Each flag comes from one save-file expression. Owning the multi-crossbow item also grants
    // the plain crossbow; only when it is missing is the plain crossbow checked on its own.
    CAN_HEADBUTT = PT2.save_file.QL_EvaluateExpression("ITEM_HAVE,int_list(15)");
    CAN_MULTI_SLINGSHOT = PT2.save_file.QL_EvaluateExpression("ITEM_HAVE,int_list(28)");
    CAN_CROSSBOW = CAN_CROSSBOW_MULTI = PT2.save_file.QL_EvaluateExpression("ITEM_HAVE,int_list(38)");
    if (!CAN_CROSSBOW_MULTI) {
      CAN_CROSSBOW = PT2.save_file.QL_EvaluateExpression("ITEM_HAVE,int_list(37)");
    }
    CAN_KOBOLD_BLAST = PT2.save_file.QL_EvaluateExpression("ITEM_HAVE,int_list(42)");
    CAN_SPEED_CHARGE = PT2.save_file.QL_EvaluateExpression("ITEM_HAVE,int_list(16)");
    CAN_NEUTRON_LAMP = PT2.save_file.QL_EvaluateExpression("ITEM_HAVE,int_list(43)");

    _is_master = is_master;
    _faded_sigils_in = false;
    _used_lamp_last_time = true;
    if (is_master) {
      max_hp = hp = 400;
      warp_hp = 50;
    }
    else {
      max_hp = hp = 50;
      warp_hp = 1000;
    }
    
    _momentum_x = 0f;

    // Two looping audio objects follow the shadow. The first plays one-shots for InformEvent ids 1
    // and 2; the rocket state fades the second in and out. Both are released on death.
    _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
    _my_looping_audio.Follow(_transform);
    _my_looping_audio.SetUp(true, 30, null, false, 1f, 1f, 1f, 20f, true);
    _my_looping_audio2 = PT2.sound_g.RequestLoopingAudioObj();
    _my_looping_audio2.Follow(_transform);
    _my_looping_audio2.SetUp(true, 93, null, true, 1f, 0.4f, 1f, 50f, true);

    _velocity = Vector3.zero;
    _wait_time = -1f + 0.25f * UnityEngine.Random.value;

    // Facing lives in the root scale: Vector3.one faces right and GL.flipped_x faces left. Every
    // later facing test checks localScale.x > 0.
    _transform.localScale = face_right ? Vector3.one : GL.flipped_x;
    _sprite.transform.localScale = Vector3.one;

    _hurtbox.Activate(true, 0f, 0f);
    if (is_master) {
      _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_L;
      _sprite.color = Color.white;
      _GoToState(SHADOW_STATE.IDLE);
    }
    else {
      _PopFx(false);
      _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
      _sprite.color = Color.black;
      _GoToState(SHADOW_STATE.SERVANT_IDLE);
      _anim.SetInteger(GL.anim, 3);
    }



    return this;
  }
  #endregion

  #region STATE_LOGIC
  /// <summary>
  /// Every transition first zeroes the four shared counters, so a case may overwrite one after
  /// that: SERVANT_IDLE and SHUFFLE_WARP_IN set a negative wait, ATK_CROSSBOW presets _dust_timer,
  /// ATK_JAVELIN may preset _misc_count. A caller that needs another value, as the hard-hit
  /// reaction does, must set it after this call returns.
  /// </summary>
  void _GoToState(SHADOW_STATE new_state) {
    _state_count = 0;
    _misc_count = 0;
    _wait_time = 0f;
    _dust_timer = 0f;

    // StateFn still holds the old state here, so these blocks clean up after the state being left.
    // The rocket loop fades out and the head hitbox switches off, whatever state comes next.
    if (StateFn == _STATE_RocketsAtk) {
      _my_looping_audio2.AdjustVolumeGradually(0f, 1f);
    }
    if (StateFn == _STATE_AttackHeadbutt) {
      _hitbox_head.Deactivate(0f);
    }

    switch (new_state) {
      case SHADOW_STATE.IDLE:
        _velocity.x = 0f;
        _anim.SetInteger(GL.anim, 0);
        StateFn = _STATE_Idle;
        break;

      case SHADOW_STATE.AGGRO_IDLE:
        _velocity.x = 0f;
        _anim.SetInteger(GL.anim, 0);
        StateFn = _STATE_AggroIdle;
        break;

      case SHADOW_STATE.SERVANT_IDLE:
        _velocity.x = 0f;
        _anim.SetInteger(GL.anim, 0);
        // A wait starting at -2 makes _STATE_AggroIdle pause 2.5 seconds before it calls
        // _ChooseNextAttack. Clearing _attacked_last_time lets the servant attack on that call.
        _wait_time = -2f;
        _attacked_last_time = false;
        StateFn = _STATE_AggroIdle;
        break;

      case SHADOW_STATE.SHUFFLE_WARP_IN:
        // Warping refills the warp budget, may add a servant, and moves the shadow to a random
        // point in the box x 11 to 54, y 112 to 115. The -0.5 wait makes the next attack come
        // after one second.
        warp_hp = 50;
        _SpawnNewShadow();
        _velocity = Vector3.zero;
        _momentum_x = 0f;
        _anim.SetInteger(GL.anim, 3);
        _transform.position = new Vector3(11f + 43f * UnityEngine.Random.value, 112f + 3f * UnityEngine.Random.value, 0f);
        _PopFx(false);
        _wait_time = -0.5f;
        StateFn = _STATE_AggroIdle;
        break;

      case SHADOW_STATE.ATK_RUN_UP_TILT_1:
      case SHADOW_STATE.ATK_CHARGED_1:
        _FacePlayer();
        _anim.SetInteger(GL.anim, 1);
        if (new_state == SHADOW_STATE.ATK_RUN_UP_TILT_1) {
          StateFn = _STATE_AttackRunUpTilt1;
        }
        else {
          StateFn = _STATE_AttackRunUpCharge1;
        }
        break;

      case SHADOW_STATE.ATK_RUN_UP_TILT_2:
      case SHADOW_STATE.ATK_CHARGED_2:
        _FacePlayer();
        _anim.SetInteger(GL.anim, 28);
        if (new_state == SHADOW_STATE.ATK_RUN_UP_TILT_2) {
          StateFn = _STATE_AttackRunUpTilt2;
        }
        else {
          StateFn = _STATE_AttackRunUpCharge2;
        }
        break;

      case SHADOW_STATE.ATK_HEADBUTT:
        _FacePlayer();
        _anim.SetInteger(GL.anim, 4);
        StateFn = _STATE_AttackHeadbutt;
        break;

      case SHADOW_STATE.ATK_BOMB:
        _FacePlayer();
        _anim.SetInteger(GL.anim, 115);
        StateFn = _STATE_AttackBomb;
        break;

      case SHADOW_STATE.ATK_SLINGSHOT:
        _anim.SetInteger(anim_state, 8);
        _FacePlayer();
        PT2.sound_g.PlayGlobalCommonSfx(1, 0.25f, 1f, 2);
        StateFn = _STATE_Slingshot;
        break;

      case SHADOW_STATE.ATK_CROSSBOW:
        _FacePlayer();
        // The crossbow aim angle in _dust_timer starts at 0 when facing right and at 180 when
        // facing left. The body is then unflipped, and _ShootCrossBow flips it again from the
        // final angle.
        if (_transform.localScale.x > 0f) {
          _dust_timer = 0f;
          _anim.SetInteger(GL.anim, 73);
        }
        else {
          _dust_timer = 180f;
          _anim.SetInteger(GL.anim, 77);
        }
        _transform.localScale = Vector3.one;
        PT2.sound_g.PlayCommonSfx(195, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1.2f, 0.1f), 0f);
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 1.25f, 0.075f, 2, LeanTweenType.linear, null, 0f);
        StateFn = _STATE_Crossbow;
        break;

      case SHADOW_STATE.ATK_KOBOLD_MISSILE:
        _FacePlayer();
        _anim.SetInteger(anim_state, 47);
        StateFn = _STATE_KoboldMissile;
        break;

      case SHADOW_STATE.ATK_KOBOLD_SHOTTY:
        _FacePlayer();
        if (UnityEngine.Random.value < 0.5f) { // 50% chance of jumping
          PT2.sound_g.PlayCommonSfx(18, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1.4f, 0.05f), 0f);
          _velocity.y = _jump_vy;
        }
        _anim.SetInteger(anim_state, 47);
        StateFn = _STATE_KoboldShotty;
        break;

      case SHADOW_STATE.ATK_JAVELIN:
        ++_con_count; // how often javelin attack is done in a row
        _FacePlayer();
        _anim.SetInteger(anim_state, 13);
        if (UnityEngine.Random.value < 0.5f) { // 50% chance of jumping
          PT2.sound_g.PlayCommonSfx(18, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1.4f, 0.05f), 0f);
          // The sideways speed is opposite to the facing _FacePlayer just set, so the jump carries
          // the shadow away from the player.
          _velocity = new Vector3(_transform.localScale.x > 0f ? -6f : 6f, _jump_vy, 0f);
          if (UnityEngine.Random.value < 0.5f) { // 50% chance to throw in the air
            // Starting the counter at 4 leaves one step of held jump speed in _STATE_Javelin
            // instead of five, so this jump is lower.
            _misc_count = 4; // throw in air
          }
        }
        StateFn = _STATE_Javelin;
        break;

      case SHADOW_STATE.ATK_USE_LAMP:
        _used_lamp_last_time = true;
        // hp snapshot; the lamp state ends early as soon as hp drops below it.
        _con_count = hp;
        _anim.SetInteger(anim_state, 55);
        StateFn = _STATE_Lamp;
        break;

      case SHADOW_STATE.ATK_EAT_FOOD:
        // hp snapshot for _STATE_EatFood, which refreshes it every step, so only damage taken
        // since the previous step interrupts the meal.
        _con_count = hp;
        _anim.SetInteger(anim_state, 84);
        StateFn = _STATE_EatFood;
        break;

      case SHADOW_STATE.ATK_JUMP:
        _FacePlayer();
        _anim.SetInteger(anim_state, 2);
        PT2.sound_g.PlayCommonSfx(18, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1.4f, 0.05f), 0f);
        _SetVelocityForJumpAtk(true);
        StateFn = _STATE_JumpAtk;
        break;

      case SHADOW_STATE.ATK_ROCKETS:
        _FacePlayer();
        _anim.SetInteger(anim_state, 2);
        PT2.sound_g.PlayCommonSfx(18, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1.4f, 0.05f), 0f);
        _SetVelocityForJumpAtk(false);
        StateFn = _STATE_RocketsAtk;
        break;

      case SHADOW_STATE.WEAKENED_SKIDDING:
        PT2.sound_g.PlayCommonSfx(174, _transform.position, 1f, 0.1f, GL.M_RandomPitch(1f, 0.1f), 0f);
        _anim.SetInteger(GL.anim, 58);
        StateFn = _STATE_Skidding;
        break;

      case SHADOW_STATE.WEAKENED_HEADBUTT:
        PT2.sound_g.PlayCommonSfx(168, _transform.position, 1f, 0.1f, GL.M_RandomPitch(1f, 0.1f), 0f);
        _anim.SetInteger(GL.anim, 53);
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 1.75f, 0.1f, 3, LeanTweenType.linear, null, 0f);
        // Thrown back against the facing at 10 units per second; _STATE_WeakHeadButt damps this on
        // the ground.
        _velocity.x = _transform.localScale.x > 0f ? -10f : 10f;
        StateFn = _STATE_WeakHeadButt;
        break;

      case SHADOW_STATE.HURTING:
        _anim.SetInteger(GL.anim, 35);
        // Faces against the knockback, so the caller must set _velocity before entering: moving
        // right means facing left.
        _transform.localScale = _velocity.x > 0f ? GL.flipped_x : Vector3.one;
        StateFn = _STATE_Hurt;
        break;
    }
  }

  /// <summary>
  /// Entered only by the master, from Initialize_Shadow. It brakes on the ground and, once the
  /// player is within 6 units, starts the battle effects and switches to the aggressive loop. A hit
  /// taken in this state does the same from ReceiveAttackResult.
  /// </summary>
  void _STATE_Idle() {

    // slide to halt
    if (_mover2.collision_info.below) {
      _velocity.x *= 0.85f;
    }
    
    if (Vector2.Distance(_transform.position, _target.position) < 6f) {
      _StartBattleFx();
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }
  }

  /// <summary>
  /// Brakes on the ground, bounces off walls found by a 0.3-unit ray in the direction of travel,
  /// and returns to AGGRO_IDLE once grounded with _wait_time above 0.1. ReceiveAttackResult starts
  /// this wait at -0.5, so recovery takes at least 0.6 seconds.
  /// </summary>
  void _STATE_Hurt() {
    if (_mover2.collision_info.below) {
      _velocity.x *= 0.85f;
    }

    if (Physics2D.Raycast(_transform.position, new Vector2(_velocity.x > 0f ? 1f : -1f, 0f), 0.3f, GL.mask_GROUND)) {
      _velocity.x = -_velocity.x;
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP, null, false);
      PT2.sound_g.PlayCommonSfx(139, _transform.position, 1f, GL.M_RandomPitch(1f, 0.1f), 1f, 0f);
    }

    if (_wait_time > 0.1f && _mover2.collision_info.below) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }
  }

  /// <summary>
  /// Two identical black cloud bursts at the shadow's position, with a POW burst added when
  /// death_fx is set.
  /// </summary>
  void _PopFx(bool death_fx) {
    if (death_fx) {
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 2, Vector2.zero, DIRECTION.RIGHT, null, false);
    }
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP, GL.black_color, false);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP, GL.black_color, false);
  }

  /// <summary>
  /// Shared by AGGRO_IDLE, SERVANT_IDLE and SHUFFLE_WARP_IN. Friction is 0.85 per grounded step,
  /// and _misc_count makes the idle animation get set only once, on the first grounded step. The
  /// next attack comes once _wait_time passes 0.5, so the pause depends on the wait each entry
  /// started from.
  /// </summary>
  void _STATE_AggroIdle() {
    if (_mover2.collision_info.below) {
      _velocity.x *= 0.85f;

      if (_misc_count == 0) {
        _anim.SetInteger(GL.anim, 0);
        _misc_count = 1;
      }
    }
    
    if (_wait_time > 0.5f) {
      _ChooseNextAttack();
    }
  }

  /// <summary>
  /// Every 10th step re-aims and sets run speed toward the player. The stage ends when the front
  /// scan (players or liftables) finds something or after 3 seconds, and then the swing stage
  /// begins. _STATE_AttackRunUpCharge1 works the same way with the larger charged box.
  /// </summary>
  void _STATE_AttackRunUpTilt1() {
    ++_misc_count;
    if (_misc_count % 10 == 0) {
      _Helper_RunUpToPlayer();
    }

    if (_ScanForPlayerInFront(HITBOX_TYPE.REG_ATTACK, false) || _wait_time > 3f) {
      _GoToState(SHADOW_STATE.ATK_RUN_UP_TILT_2);
    }
  }

  void _STATE_AttackRunUpCharge1() {
    ++_misc_count;
    if (_misc_count % 10 == 0) {
      _Helper_RunUpToPlayer();
    }
    
    if (_ScanForPlayerInFront(HITBOX_TYPE.CHARGED_ATTACK, false) || _wait_time > 3f) {
      _GoToState(SHADOW_STATE.ATK_CHARGED_2);
    }
  }

  /// <summary>
  /// Three stages, each timed from its own reset: a wind-up of 0.38 seconds with speed charge or
  /// 0.72 without, then 0.2 seconds of shake, then the release animation held for 0.75 seconds. The
  /// 1.25-second check caps time since the last reset. Friction is 0.9 per grounded step, snapping
  /// to 0 below 0.01.
  /// </summary>
  void _STATE_AttackRunUpCharge2() {
    if (_mover2.collision_info.below) {
      _velocity.x *= 0.9f;
      if (Mathf.Abs(_velocity.x) < 0.01f) {
        _velocity.x = 0f;
      }
    }

    if (_state_count == 0) {
      float wait_time = CAN_SPEED_CHARGE ? 0.38f : 0.72f;
      if (_wait_time >= wait_time) {
        _anim.SetInteger(anim_state, 20);
        PT2.juicer.J_ShakeZero(_sprite.transform, 0.25f, 0.03125f, LeanTweenType.linear, null);
        PT2.sound_g.PlayCommonSfx(29, _transform.position, 1f, 0.4f, 1f, 0f);
        _state_count = 1;
        _wait_time = 0f;
        _FacePlayer();
      }
    }

    if (_state_count == 1 && _wait_time > 0.2f) {
      PT2.sound_g.PlayCommonSfx(165, _transform.position, 1f, 0.4f, 1f, 0f);
      _anim.SetInteger(anim_state, 27);
      _wait_time = 0f;
      _state_count = 2;
      _FacePlayer();
    }

    if (_state_count == 2 && _wait_time > 0.75f) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }

    if (_wait_time > 1.25f) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }
  }

  /// <summary>
  /// Waits 0.1 seconds, plays the first swing for 0.4 seconds, then either stops or plays a second
  /// swing for 0.4 seconds. The 0.75-second check caps time since the last reset.
  /// </summary>
  void _STATE_AttackRunUpTilt2() {
    if (_mover2.collision_info.below) {
      _velocity.x *= 0.9f;
      if (Mathf.Abs(_velocity.x) < 0.01f) {
        _velocity.x = 0f;
      }
    }

    if (_state_count == 0) {
      if (_wait_time > 0.1f) {
        _state_count = 1;
        _wait_time = 0f;
        _anim.SetInteger(GL.anim, 17);
      }
    }

    if (_state_count == 1 && _wait_time > 0.4f) {
      // Weights decide whether a second swing follows: 10 to stop against 10, or against 30 when
      // something is still in front. That gives a 50% chance to stop, or 25% (10 of 40) with a
      // target in front. This scan also sets _scan_was_player for event 100.
      float w = 10f;
      float down_w = 10f;
      if (_ScanForPlayerInFront(HITBOX_TYPE.REG_ATTACK, true)) {
          down_w += w * 2f;
      }

      // RNG
      float wait_ch = (w + down_w) * UnityEngine.Random.value;
      if (wait_ch < w) {
        _GoToState(SHADOW_STATE.AGGRO_IDLE);
      }
      else {
        PT2.sound_g.PlayGlobalCommonSfx(3, 1f, GL.M_RandomPitch(1f, 0.1f), 1);
        _anim.SetInteger(GL.anim, 18);
        _state_count = 2;
        _wait_time = 0f;
      }
    }

    if (_state_count == 2 && _wait_time > 0.4f) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }

    if (_wait_time > 0.75f) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }
  }

  /// <summary>
  /// Stages run 0.25 seconds of wind-up, then 0.2 seconds before aiming, then 0.35 seconds before
  /// the throw, then a 1-second cooldown at stage 10. A wind-up sound repeats every 8 steps until
  /// the aim stage is done.
  /// </summary>
  void _STATE_Slingshot() {
    ++_misc_count;
    if (_state_count < 2 && _misc_count % 8 == 0) {
      PT2.sound_g.PlayCommonSfx(1, _transform.position, 1f, 0.4f, 1f, 0f);
    }

    if (_state_count == 0 && _wait_time > 0.25f) {
      _anim.SetInteger(anim_state, 11);
      _state_count = 1;
      _wait_time = 0f;
    }

    if (_state_count == 1 && _wait_time > 0.2f) {
      // Stores the aim height in _con_count (0, 1 or 2), which chooses both the aiming animation
      // below and the throw angle in _ShootSlingRock.
      _SetSlingShotAim();
      if (_con_count == 0) {
        _anim.SetInteger(anim_state, 10);
      }
      else if (_con_count == 1) {
        _anim.SetInteger(anim_state, 11);
      }
      else {
        _anim.SetInteger(anim_state, 12);
      }

      _FacePlayer();
      _state_count = 2;
      _wait_time = 0f;
    }

    if (_state_count == 2 && _wait_time > 0.35f) {
      _anim.SetInteger(anim_state, 9);
      PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.5f, 0.15f, 2, LeanTweenType.linear, null, 0f);
      _wait_time = 0f;
      _ShootSlingRock();
      // With the multi slingshot, stages 3 and 4 each throw one more rock a step apart, at -6 and
      // +6 degrees from the first. Without it, the state goes straight to the cooldown at stage
      // 10.
      _state_count = CAN_MULTI_SLINGSHOT ? 3 : 10; // shoot extra rocks
    }

    if (_state_count == 3 && _wait_time > 0.01f) {
      _ShootSlingRock();
      _state_count = 4;
      _wait_time = 0f;
    }

    if (_state_count == 4 && _wait_time > 0.01f) {
      _ShootSlingRock();
      _state_count = 10;
      _wait_time = 0f;
    }

    if (_state_count == 10 && _wait_time > 1f) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }
  }

  /// <summary>
  /// Turns the aim angle in _dust_timer toward the player by at most 4 degrees per step for 1.25
  /// seconds while showing an aim animation, then fires. The multi crossbow fires a second bolt
  /// 0.05 seconds later. After a 0.6-second cooldown, or 2 seconds at most, the state returns to
  /// idle.
  /// </summary>
  void _STATE_Crossbow() {
    if (_state_count == 0) {
      // Rotating to fire crossbow
      float angle_to_aim = GL.M_Vector2ToAngle(_target.position - _transform.position);
      _dust_timer = Mathf.MoveTowardsAngle(_dust_timer, angle_to_aim, 4f);
      // Sector index of the angle in 8 parts. The animation id is 73 plus that index, except in
      // sectors 2 and 6, where the angle picks between two fixed animations.
      int q = GL.M_AngleToQuadrant(_dust_timer, 8);
      if (q == 2) { // Override because North sucks
        if (_dust_timer > 90f) {
          _anim.SetInteger(GL.anim, 81);
        }
        else {
          _anim.SetInteger(GL.anim, 75);
        }
      }
      else if (q == 6) { // Override because South sucks
        if (_dust_timer > 270f) {
          _anim.SetInteger(GL.anim, 79);
        }
        else {
          _anim.SetInteger(GL.anim, 82);
        }
      }
      else {
        _anim.SetInteger(GL.anim, 73 + q); // quadrant animation
      }

      if (_wait_time > 1.25f) {
        _anim.SetInteger(anim_state, 83);
        _ShootCrossBow();
        if (CAN_CROSSBOW_MULTI) {
          _state_count = 1; // shoot again
        }
        else {
          _state_count = 2; // cooldown
        }
        _wait_time = 0f;
      }
    }

    if (_state_count == 1 && _wait_time > 0.05f) {
      _ShootCrossBow();
      _state_count = 2; // cooldown
      _wait_time = 0f;
    }

    if (_state_count == 2 && _wait_time > 0.6f) {
      PT2.sound_g.PlayCommonSfx(173, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }

    if (_wait_time > 2f) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }
  }

  /// <summary>
  /// Fires one missile at 0.3 seconds. The recoil from _ShootKoboldGun decays by 0.8 per step here
  /// on _velocity.x, and by 0.9 per step on _momentum_x in FixedUpdate. Leaves at 0.9 seconds.
  /// </summary>
  void _STATE_KoboldMissile() {
    _velocity.x *= 0.8f;

    if (_state_count == 0 && _wait_time > 0.3f) {
      _ShootKoboldGun(true);
      _state_count = 1;
    }

    if (_wait_time > 0.9f) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }
  }

  /// <summary>
  /// Rising velocity decays by 0.85 per step and sideways velocity by 0.8.
  /// </summary>
  void _STATE_KoboldShotty() {
    if (_velocity.y > 0f) {
      _velocity = new Vector3(_velocity.x * 0.8f, _velocity.y * 0.85f);
    }
    else {
      _velocity.x *= 0.8f;
    }
    ++_misc_count;
    // Only acts while rising: the launch speed is held while the counter is 1 to 4, then decays.
    // With no jump rolled, vy is not positive and the shot is fired standing.
    if (_velocity.y > 0f && _misc_count < 5) {
      _velocity.y = _jump_vy;
    }

    if (_state_count == 0 && _wait_time > 0.3f) {
      _kobold_bullets_shot = 0;
      _ShootKoboldGun(false);
      _state_count = 1;
    }

    if (_wait_time > 0.9f) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }
  }

  /// <summary>
  /// Channels for up to 5 seconds. After 15 steps the animation changes and the step counter
  /// restarts; a sound plays whenever the counter is a multiple of 17. Any hp loss below the
  /// snapshot pushes _wait_time to 6, so the exit below runs on that same step.
  /// </summary>
  void _STATE_Lamp() {
    _velocity.x *= 0.95f;

    ++_misc_count;

    if (_state_count == 0 && _misc_count == 15) {
      _anim.SetInteger(anim_state, 57);
      _state_count = 1;
      _misc_count = 0;
    }

    if (_misc_count % 17 == 0) {
      PT2.sound_g.PlayGlobalCommonSfx(158, 1f, 1f, 2);
    }

    // if hp changes immediately jump to the end
    if (hp < _con_count) {
      _wait_time = 6f;
    }

    if (_wait_time > 5f) {
      PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.4f, 0.1f, 2, LeanTweenType.linear, null, 0f);
      // The animation set after _GoToState replaces the idle animation that _GoToState itself
      // sets.
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
      PT2.sound_g.PlayGlobalCommonSfx(173, 1f, 1f, 2);
      _anim.SetInteger(GL.anim, 56);
    }
  }

  /// <summary>
  /// Heals 10 hp per bite, up to max_hp, with a number popup and a health-bar update. Any damage
  /// since the previous step ends the meal at once with a wobble.
  /// </summary>
  void _STATE_EatFood() {
    _velocity.x *= 0.95f;

    ++_misc_count;

    if (_misc_count % 20 == 0) {
      PT2.sound_g.PlayGlobalCommonSfx(201, 1f, GL.M_RandomPitch(1f, 0.1f), 1);
    }

    // if hp changes immediately jump to the end
    if (hp < _con_count) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
      PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.4f, 0.1f, 2, LeanTweenType.linear, null, 0f);
      return;
    }
    // Refreshed before the heal below, so the heal's own hp rise never counts as a change on the
    // next step.
    _con_count = hp; // update hp con


    // The first bite comes after 2 seconds; subtracting 1 instead of zeroing spaces later bites 1
    // second apart. Example: at 250 of 400 hp, bites at about 2, 3, 4 and 5 seconds reach 290, and
    // the fourth sets _state_count to 4, which ends the meal. At 395 the first bite caps at 400
    // and ends it.
    if (_wait_time > 2f) {
      _wait_time -= 1f;
      ++_state_count;

      int heal = 10;
      hp += heal;
      if (hp > max_hp) {
        hp = max_hp;
      }
      PT2.sound_g.PlayGlobalCommonSfx(161, 1f, 1f, 2);

      PT2.item_gen.DisplayNumber(new Vector3(_transform.position.x, _transform.position.y, 0f), heal, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_GREEN, null)
        .MOD_AddDuration(0.5f)
        .MOD_SetGoalScaleSize(1f);

      if (_my_health_bar != null) {
        _my_health_bar.UpdateHealth(hp, max_hp, false);
      }

      if (_state_count > 3 || hp == max_hp) {
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.4f, 0.1f, 2, LeanTweenType.linear, null, 0f);
        _GoToState(SHADOW_STATE.AGGRO_IDLE);
      }
    }
  }

  /// <summary>
  /// Optional backward jump with the launch speed held for up to five steps. Then a 0.3-second
  /// wind-up, the throw after 0.09 seconds more, and a landing check 0.21 seconds after the throw.
  /// </summary>
  void _STATE_Javelin() {
    if (_velocity.y > 0f) {
      _velocity = new Vector3(_velocity.x * 0.95f, _velocity.y * 0.85f);
    }
    else {
      _velocity.x *= 0.95f;
    }
    ++_misc_count;
    if (_velocity.y > 0f && _misc_count < 6) {
      _velocity.y = _jump_vy;
    }

    if (_state_count == 0 && _wait_time > 0.3f) {
      _anim.SetInteger(anim_state, 15);
      _state_count = 1;
      _wait_time = 0f;
    }

    if (_state_count == 1 && _wait_time > 0.09f) {
      _ThrowJavelin();
      _wait_time = 0f;
      _state_count = 2;
    }

    // Repeats from the ground while fewer than three throws have been made in a row.
    // _ChooseNextAttack zeroes _con_count before the first throw, so a run is at most three
    // throws.
    if (_state_count == 2 && _wait_time > 0.21f) {
      if (_mover2.collision_info.below) {
        if (_con_count < 3) {
          _GoToState(SHADOW_STATE.ATK_JAVELIN);
        }
        else {
          _GoToState(SHADOW_STATE.AGGRO_IDLE);
        }
      }
    }

    // Timed from the last reset, so a throw made in the air that stays airborne past 1 second ends
    // here instead of repeating.
    if (_wait_time > 1f) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }
  }

  /// <summary>
  /// Leaps toward a point 0.3 units short of the player. The launch speed is held for five steps
  /// and then damped by 0.85 per step. Below 6.5 the air animation starts; landing adds dust on
  /// both sides and a wobble, and 0.2 seconds later the state returns to idle.
  /// </summary>
  void _STATE_JumpAtk() {
    if (_velocity.y > 0f) {
      _velocity.y *= 0.85f;
    }
    ++_misc_count;
    if (_velocity.y > 0f && _misc_count < 6) {
      _velocity.y = _jump_vy;
    }

    if (_state_count == 0 && _velocity.y < 6.5f) { // jump release
      PT2.sound_g.PlayCommonSfx(178, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);
      _anim.SetInteger(anim_state, 19);
      _state_count = 1;
    }

    if (_state_count == 1 && _mover2.collision_info.below) { // jump down
      _anim.SetInteger(anim_state, 4);
      _EmitDustParticle(-0.3f, -0.75f, DIRECTION.LEFT);
      _EmitDustParticle(0.3f, -0.75f, DIRECTION.RIGHT);
      PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear, null, 0f);
      _state_count = 2;
      _wait_time = 0f;
    }

    if (_state_count == 2) {
      _velocity.x *= 0.9f;

      if (_wait_time > 0.2f) {
        _GoToState(SHADOW_STATE.AGGRO_IDLE);
      }
    }

    // do not stay in here
    if (_wait_time > 2f) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }
  }

  void _STATE_RocketsAtk() {
    if (_velocity.y > 0f) {
      _velocity.y *= 0.85f;
    }
    ++_misc_count;
    if (_velocity.y > 0f && _misc_count < 6) {
      _velocity.y = _jump_vy;
    }

    // The glide starts only once the shadow is falling faster than 4 units per second, which is
    // after the held-jump steps have ended.
    if (_state_count == 0 && _velocity.y < -4f) { // about to rocket
      _anim.SetInteger(anim_state, 66);
      PT2.sound_g.PlayCommonSfx(94, _transform.position, 1f, 0.4f, 1f, 0f);
      _my_looping_audio2.AdjustVolumeGradually(1f, 0.2f);
      _state_count = 1; // start rocketing
      _wait_time = 0f;
      // Seven white puffs spray downward from 0.825 units below the center, at random angles
      // between 240 and 300 degrees.
      Vector3 center_jets = new Vector3(_transform.position.x, _transform.position.y - (0.75f + 0.075f), 0f);
      for (int i = 0; i < 7; ++i) {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, center_jets, 2,
          GL.M_AngleToVector2(240f + 60f * UnityEngine.Random.value, 3f + 2f * UnityEngine.Random.value), DIRECTION.NONE, GL.white_color, false);
      }

    }
    
    // FixedUpdate skips gravity in this stage, so vy decays by 0.87 per step and snaps to 0 below
    // 0.1. That leaves a level glide while vx moves toward run speed in the facing direction by
    // 0.1 per step.
    if (_state_count == 1) { // rocketing
      _velocity.y *= 0.87f;
      if (Mathf.Abs(_velocity.y) < 0.1f) {
        _velocity.y = 0f;
      }

      _velocity.x = Mathf.MoveTowards(_velocity.x, _transform.localScale.x > 0f ? _max_vx_run : -_max_vx_run, 0.1f);

      // Or hit wall
      RaycastHit2D hitWall = Physics2D.Raycast(_transform.position, _transform.localScale.x > 0f ? Vector2.one : -Vector2.one, 1f, GL.mask_GROUND);

      if (_wait_time > 1.75f || hitWall) {
        _state_count = 2;
        _wait_time = 0f;
        _my_looping_audio2.AdjustVolumeGradually(0f, 0.1f);
        _anim.SetInteger(anim_state, 3);
      }
      // Here _dust_timer times the jet puffs: one puff every 0.075 seconds, on alternating sides
      // by the parity of _misc_count, with the lower side depending on facing.
      _dust_timer += Time.deltaTime;
      if (_dust_timer > 0.075f) {
        _dust_timer -= 0.075f;
        ++_misc_count;

        Vector3 center_jets;
        var fs = _transform.localScale.x > 0f;
        if (_misc_count % 2 == 0) {
          center_jets = new Vector3(_transform.position.x + 0.225f, _transform.position.y + (fs ? -0.825f : -1.0125f), 0f);
        }
        else {
          center_jets = new Vector3(_transform.position.x - 0.225f, _transform.position.y + (fs ? -1.0125f : -0.825f), 0f);
        }
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, center_jets, 
          2,
          GL.M_AngleToVector2(260f + 20f * UnityEngine.Random.value, 3f),
          DIRECTION.NONE,
          "fbd815",
          false);
      }
    }
    
    // After the glide, gravity returns and vx damps by 0.9 per step until the shadow lands.
    if (_state_count == 2) { // stopped
      _velocity.x *= 0.9f;

      if (_mover2.collision_info.below) {
        _GoToState(SHADOW_STATE.AGGRO_IDLE);
      }
    }

    // do not stay in here
    if (_wait_time > 2f) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }
  }

  /// <summary>
  /// Winds up for 0.6 seconds, then charges at sprint speed, spawning dust every 0.15 seconds. The
  /// charge ends by skidding after a wall, after running well past the player, or 0.5 seconds after
  /// contact.
  /// </summary>
  void _STATE_AttackHeadbutt() {
    if (_state_count == 0) {
      if (_wait_time < 0.6f) {
        return;
      }
      _wait_time = 0f;
      _anim.SetInteger(GL.anim, 21);
      _state_count = 1;
      _velocity.x = _transform.localScale.x > 0f ? _max_vx_sprint : -_max_vx_sprint;
      PT2.sound_g.PlayCommonSfx(179, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);
      _FacePlayer();
    }

    _dust_timer += Time.deltaTime;
    if (_dust_timer > 0.15f) {
      _dust_timer = 0f;
      _EmitDustParticle(0f, -0.75f, _transform.localScale.x > 0f ? DIRECTION.LEFT : DIRECTION.RIGHT);
    }

    if (_state_count == 1) {
      // A 2 by 1 box 1.7 units ahead, cast with zero distance as an overlap test, looks for
      // ground, liftables or the player. Ground counts as a wall and starts the skid. Anything
      // else starts the contact stage: speed rises to 1.3 times sprint, and the head hitbox is
      // live for 0.5 seconds with a knockback angle of 40 or 140 by facing.
      Vector2 box = new Vector2(2f, 1f);
      Vector2 origin = new Vector2(_transform.position.x + (_transform.localScale.x > 0f ? 1.7f : -1.7f), _transform.position.y);
      RaycastHit2D hit = Physics2D.BoxCast(origin, box, 0f, Vector2.zero, 0f, GL.mask_GROUND_LIFTABLE_PLAYER);
      if (hit) {
        if (hit.collider.gameObject.layer == GL.num_layer_GROUND) {
          _GoToState(SHADOW_STATE.WEAKENED_SKIDDING);
          return;
        }
        _state_count = 2;
        _anim.SetInteger(GL.anim, 39);
        _velocity.x = _transform.localScale.x == -1f ? -_max_vx_sprint : _max_vx_sprint;
        _velocity.x *= 1.3f;
        if (_transform.localScale.x > 0f) {
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0f), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff", false);
        }
        else {
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0f), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff", false);
        }
        PT2.sound_g.PlayGlobalCommonSfx(107, 1f, GL.M_RandomPitch(0.7f, 0.1f), 1);
        PT2.sound_g.PlayGlobalCommonSfx(111, 1f, 1f, 2);
        PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.25f, 0.2f, 1, 1, true, LeanTweenType.linear, null, 0f, 0f);
        _hitbox_head.attack_stats.knock_back_angle = _transform.localScale.x > 0f ? 40f : 140f;
        _hitbox_head.Activate(0.5f, 0f);
        _wait_time = 0f;
      }

      // ran past the player
      if ((_velocity.x > 0f && _target.position.x < _transform.position.x) || (_velocity.x < 0f && _target.position.x > _transform.position.x)) {
        ++_misc_count;
        if (_misc_count > 25) {
          _GoToState(SHADOW_STATE.WEAKENED_SKIDDING);
        }
      }
    }

    if (_state_count == 2 && _wait_time > 0.5f) {
      _GoToState(SHADOW_STATE.WEAKENED_SKIDDING);
    }
  }

  /// <summary>
  /// Dust every 0.1 seconds while vx decays by 0.89 per step. Example: from sprint speed 10.875, vx
  /// drops below 1 after 21 steps. The shadow then flips its facing and returns to idle.
  /// </summary>
  void _STATE_Skidding() {
    _dust_timer += Time.deltaTime;
    if (_dust_timer > 0.1f) {
      _dust_timer = 0f;
      _EmitDustParticle(_velocity.x > 0f ? 0.5f : -0.5f, -0.75f, _transform.localScale.x > 0f ? DIRECTION.RIGHT : DIRECTION.LEFT);
    }

    _velocity.x *= 0.89f;
    if (Mathf.Abs(_velocity.x) < 1f) {
      _transform.localScale = _transform.localScale.x > 0f ? GL.flipped_x : Vector3.one;
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }
  }

  /// <summary>
  /// Stunned for 2 seconds after a headbutt impact, sliding back under ground friction of 0.9 per
  /// step.
  /// </summary>
  void _STATE_WeakHeadButt() {
    if (_mover2.collision_info.below) {
      _velocity.x *= 0.9f;
      if (Mathf.Abs(_velocity.x) < 0.01f) {
        _velocity.x = 0f;
      }
    }

    if (_wait_time > 2f) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }
  }
  #endregion

  #region ATK_METHODS
  /// <summary>
  /// Spawns 0.3 units ahead at chest height; when ground lies within 1 unit ahead, the spawn point
  /// moves 0.5 units back. The javelin travels straight at 16 units per second in the facing
  /// direction.
  /// </summary>
  void _ThrowJavelin() {
    Vector3 proj_spawn = new Vector3(_transform.position.x + (_transform.localScale.x > 0f ? 0.3f : -0.3f),
      _transform.position.y + 0.2188f, 0f);

    // tweak this position if you are aiming at a wall
    if (Physics2D.Raycast(proj_spawn, _transform.localScale.x > 0f ? Vector2.right : -Vector2.right, 1f, GL.mask_GROUND)) {
      proj_spawn = new Vector3(proj_spawn.x + (_transform.localScale.x > 0f ? -0.5f : 0.5f), proj_spawn.y, 0f);
    }

    PT2.sound_g.PlayCommonSfx(103, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);

    ProjectileLogic p_log = PT2.item_gen.SummonProjectile(proj_spawn);
    p_log.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_SHADOW_JAVELIN, null);
    Vector2 vel_init = new Vector2(_transform.localScale.x > 0f ? 16f : -16f, 0f);
    p_log.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, vel_init, vel_init.x > 0f ? 30f : 150f, 0f, 0f, vel_init.x > 0f);
  }

  /// <summary>
  /// The muzzle sits 1.2 units ahead. The missile flag fires one missile at 30 units per second;
  /// otherwise a five-bullet spread is started over a tween. Both ways set a recoil of 9 against
  /// the facing in _velocity.x and in _momentum_x, so the push starts near 18 units per second and
  /// fades.
  /// </summary>
  void _ShootKoboldGun(bool shooting_kobold_missile) {
    Vector3 fire_point = new Vector3(_transform.position.x + (_transform.localScale.x > 0f ? 1.2f : -1.2f),
      _transform.position.y + 0.025f, 0f);

    PT2.juicer.J_SparkLight(Color.red, fire_point, 0.5f, 4, 5f, 4f, -2f, LeanTweenType.linear, null, true);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, fire_point, 0, Vector2.right, DIRECTION.UP, GL.red_color, false);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, fire_point, 1, 0.7f * Vector2.one, DIRECTION.UP, GL.red_color, false);

    if (shooting_kobold_missile) {
      PT2.sound_g.PlayCommonSfx(116, _transform.position, 1f, 0.4f, GL.M_RandomPitch(0.9f, 0.1f), 0f);

      float angle = GL.M_Vector2ToAngle(_transform.position - fire_point);
      Vector2 vel_init = new Vector2(_transform.localScale.x > 0f ? 30f : -30f, 0f);
      ProjectileLogic mis = PT2.item_gen.SummonProjectile(fire_point);
      mis.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_GALE_MISSILE, null);
      mis.OuterMod_TeamOrientation(Hitbox.TEAM_ORIENTATION.ENEMY);
      mis.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT_BUILDUP, vel_init, angle, 0f, 1.25f, vel_init.x > 0f, -15f);

    }
    else {
      PT2.sound_g.PlayCommonSfx(226, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1.2f, 0.1f), 0f);
      PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.15f, 8f, 1, false, LeanTweenType.linear, null, 0f);
      _kobold_bullets_shot = 0;
      // LeanTween feeds values from 0 to 1 over 0.1 seconds into _ShootKoboldGunHelper, which
      // fires bullets as the value rises.
      LeanTween.SafeValue(_ShootKoboldGunHelper, 0f, 1f, 0.1f);
    }

    if (_transform.localScale.x > 0f) { // recoil
      _momentum_x = -9f;
      _velocity.x = -9f;
    }
    else {
      _momentum_x = 9f;
      _velocity.x = 9f;
    }
  }

  /// <summary>
  /// Fires as many bullets as it takes to reach round(5 × value), so all five come out over the
  /// tween however many callbacks arrive. Bullet k flies at -50 + 25k degrees when facing right
  /// (-50, -25, 0, 25, 50) or 130 + 25k when facing left, at a random 12 to 20 units per second.
  /// The muzzle is recomputed each time, so bullets follow the recoiling body.
  /// </summary>
  void _ShootKoboldGunHelper(float tween_val) {
    int desired_ammo = Mathf.RoundToInt(5f * tween_val); // outputs 0 to 5
    while (_kobold_bullets_shot < desired_ammo) {
      float initial_angle = _transform.localScale.x > 0f ? -50f : 130f;
      Vector3 fire_point = new Vector3(_transform.position.x + (_transform.localScale.x > 0f ? 1.2f : -1.2f),
        _transform.position.y + 0.025f, 0f);

      ProjectileLogic pl = PT2.item_gen.SummonProjectile(fire_point);
      pl.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_GALE_BULLET, null);
      pl.OuterMod_TeamOrientation(Hitbox.TEAM_ORIENTATION.ENEMY);

      float result_angle = initial_angle + _kobold_bullets_shot * 25f;
      Vector2 vel_init = GL.M_AngleToVector2(result_angle, 12f + 8f * UnityEngine.Random.value);

      pl.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, vel_init, _transform.localScale.x > 0f ? 45f : 135f, 0f, 0f, true);

      ++_kobold_bullets_shot;
    }
  }

  /// <summary>
  /// Faces right when the aim angle lies in -90 to 90 and left otherwise, then fires an arrow from
  /// 0.75 units out along the aim at 25 units per second. The shot sound is pitched higher with the
  /// multi crossbow.
  /// </summary>
  void _ShootCrossBow() {
    if (_dust_timer >= -90f && _dust_timer <= 90f) {
      _transform.localScale = Vector3.one;
    }
    else {
      _transform.localScale = GL.flipped_x;
    }

    // spawn point + fire flash
    PT2.sound_g.PlayCommonSfx(196, _transform.position, 1f, 0.4f, GL.M_RandomPitch(!CAN_CROSSBOW_MULTI ? 1f : 1.25f, 0.1f), 0f);
    Vector3 fire_point = GL.M_GetPointOnCircle(_transform.position, 0.75f, _dust_timer);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, fire_point, 0, GL.M_AngleToVector2(_dust_timer, 1f), DIRECTION.UP, "f7941d", false);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, fire_point, 1, 0.7f * Vector2.one, DIRECTION.UP, GL.white_color, false);

    ProjectileLogic p_log = PT2.item_gen.SummonProjectile(fire_point);
    p_log.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_SHADOW_ARROW, null);
    p_log.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, GL.M_AngleToVector2(_dust_timer, 25f), _dust_timer, _dust_timer, 0f, true);
  }

  /// <summary>
  /// Throw angle in degrees: 10, 30 or 55 for aim 0, 1 or 2 in _con_count, shifted by -6 for the
  /// second rock (stage 3) and +6 for the third (stage 4). Example: high aim, third rock gives 61
  /// degrees. The direction is mirrored when facing left and scaled by 18 for a gravity throw.
  /// </summary>
  void _ShootSlingRock() {
    float spin_count = 10f;

    if (_con_count == 1) {
      spin_count = 30f;
    }
    else if (_con_count == 2) {
      spin_count = 55f;
    }

    if (_state_count == 3) {
      spin_count -= 6f;
    }
    if (_state_count == 4) {
      spin_count += 6f;
    }

    Vector2 vel_init = GL.M_Vector2MakeSum1(GL.M_AngleToVector2(spin_count, 1f));

    if (_transform.localScale.x < 0f) {
      vel_init.x = -vel_init.x;
    }

    ProjectileLogic p_log = PT2.item_gen.SummonProjectile(_transform.position);
    PT2.sound_g.PlayCommonSfx(6, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1.1f, 0.1f), 0f);
    p_log.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_SHADOW_ROCK, null);
    p_log.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, 6f * 3f * vel_init, vel_init.x > 0f ? 70f : 110f, 0f, -10f, true);
  }

  /// <summary>
  /// Stages: the bomb appears after 0.2 seconds, is thrown 0.2 seconds later, the idle animation
  /// returns 0.357 seconds after that, and the state leaves after 0.25 more. The 1-second check
  /// caps time since the last reset.
  /// </summary>
  void _STATE_AttackBomb() {
    if (_state_count == 0 && _wait_time > 0.2f) {
      _wait_time = 0f;
      _state_count = 1;
      _SpawnBomb();
      _anim.SetInteger(anim_state, 23);
    }

    if (_state_count == 1 && _wait_time > 0.2f) {
      _wait_time = 0f;
      _state_count = 2;
      _FacePlayer();
      _ThrowBomb();
      _anim.SetInteger(anim_state, 26);
    }

    if (_state_count == 2 && _wait_time > 0.357f) {
      _wait_time = 0f;
      _state_count = 3;
      _anim.SetInteger(GL.anim, 0);
    }
    
    if (_state_count == 3 && _wait_time > 0.25f) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }

    if (_wait_time > 1f) {
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }
  }

  /// <summary>
  /// Creates a bomb one unit above the shadow, sets its _wait_frames to 100, and makes its body
  /// non-kinematic so physics moves it.
  /// </summary>
  void _SpawnBomb() {
    PT2.sound_g.PlayGlobalCommonSfx(109, 1f, 1f, 2);
    GameObject bomb = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_GALE_BOMB, _transform.position + Vector3.up, DIRECTION.NONE);
    bomb.GetComponent<SpecialLiftableLogic>()._wait_frames = 100;
    bomb.GetComponent<Rigidbody2D>().isKinematic = false;
  }

  /// <summary>
  /// Throws by a 0.1-second hitbox one unit above the shadow, where the bomb was spawned, angled 25
  /// or 155 by facing. Force is 1.3 times the horizontal distance to the player, clamped to 8..14.
  /// Example: 5 units gives 6.5, raised to 8; 10 units gives 13.
  /// </summary>
  void _ThrowBomb() {
    PT2.sound_g.PlayCommonSfx(228, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);
    Hitbox.AttackStat atkStatCopy = DB.AT_map["p1_gale_roll_atk"];
    atkStatCopy.knock_back_angle = _transform.localScale.x > 0f ? 25f : 155f;
    float force = 1.3f * Mathf.Abs(_target.position.x - _transform.position.x);
    atkStatCopy.knock_back_force = Mathf.Clamp(force, 8f, 14f);
    PT2.item_gen.BorrowHitbox(0.1f, true, new Vector3(_transform.position.x, _transform.position.y + 1f, 0f),
      new Vector2(0.25f, 0.25f), atkStatCopy, null, Hitbox.TEAM_ORIENTATION.ENEMY);
  }

  void _ChooseNextAttack() {
    // Servants alternate: after an attack they rest in SERVANT_IDLE, which clears the flag so the
    // next call attacks again.
    if (!_is_master && _attacked_last_time) {
      _GoToState(SHADOW_STATE.SERVANT_IDLE);
      return;
    }
    _attacked_last_time = true;

    // Every attack starts at weight 10 except the lamp. Distance adds 4 to a group: under 7 units
    // favours close attacks, under 12 medium ones, and beyond that ranged ones, with food also
    // getting +20.
    float w_tilt = 10f;
    float w_headbutt = 10f;
    float w_slingshot = 10f;
    float w_crossbow = 10f;
    float w_bomb = 10f;
    float w_jump = 10f;
    float w_kobold_m = 10f;
    float w_kobold_s = 10f;
    float w_charged = 10f;
    float w_rockets = 10f;
    float w_speed_charge = 10f;
    float w_lamp = 0f;
    float w_eat_food = 10f;

    // general weights
    Vector2 pos = _target.position;
    float dist_to_player = Vector2.Distance(pos, _transform.position);
    float close_dist = 7f;
    float med_dist = 12f;
    if (dist_to_player < close_dist) {
      w_kobold_s += 4f; // favour when close
      w_tilt += 4f;
      w_jump += 4f;
      w_rockets += 4f;
    }
    else if (dist_to_player < med_dist) {
      w_bomb += 4f; // favour medium distance
      w_headbutt += 4f;
      w_charged += 4f;
    }
    else {
      w_kobold_m += 4f; // favour when far away
      w_speed_charge += 4f;
      w_crossbow += 4f;
      w_headbutt += 4f;
      w_slingshot += 4f;
      w_rockets += 4f;
      w_eat_food += 20f;
    }

    // special considerations
    if (!CAN_KOBOLD_BLAST) {
      w_kobold_s = 0f;
      w_kobold_m = 0f;
    }
    if (!CAN_CROSSBOW) {
      w_crossbow = 0f;
    }
    if (!CAN_HEADBUTT) {
      w_headbutt = 0f;
    }
    // With the lamp, its weight is 0 on the roll after it was used (or the first roll after
    // spawning) and 30 otherwise, so it is never picked twice in a row.
    if (CAN_NEUTRON_LAMP) {
      if (_used_lamp_last_time) {
        w_lamp = 0f;
        _used_lamp_last_time = false;
      }
      else {
        w_lamp = 30f;
      }
    }

    // Food is master-only and only at 70% hp or less: with a 400 max, hp must be 280 or lower.
    if (!_is_master || hp / (float)max_hp > 0.7f) {
      w_eat_food = 0f;
    }

    // Must be zeroed before the chain below, because _RollAttackChance keeps its running total in
    // this field.
    _atk_chance_sum = 0f;

    // Roll dice
    float dice_roll = UnityEngine.Random.value * (w_tilt + w_headbutt + w_slingshot + w_crossbow + w_bomb + w_kobold_m + w_kobold_s + w_jump + w_charged + w_rockets + w_eat_food + w_lamp + w_speed_charge);
    if (_RollAttackChance(dice_roll, w_tilt)) {
      _GoToState(SHADOW_STATE.ATK_RUN_UP_TILT_1);
    }
    else if (_RollAttackChance(dice_roll, w_headbutt)) {
      _GoToState(SHADOW_STATE.ATK_HEADBUTT);
    }
    else if (_RollAttackChance(dice_roll, w_slingshot)) {
      _GoToState(SHADOW_STATE.ATK_SLINGSHOT);
    }
    else if (_RollAttackChance(dice_roll, w_crossbow)) {
      _GoToState(SHADOW_STATE.ATK_CROSSBOW);
    }
    else if (_RollAttackChance(dice_roll, w_bomb)) {
      _GoToState(SHADOW_STATE.ATK_BOMB);
    }
    else if (_RollAttackChance(dice_roll, w_kobold_m)) {
      _GoToState(SHADOW_STATE.ATK_KOBOLD_MISSILE);
    }
    else if (_RollAttackChance(dice_roll, w_kobold_s)) {
      _GoToState(SHADOW_STATE.ATK_KOBOLD_SHOTTY);
    }
    else if (_RollAttackChance(dice_roll, w_jump)) {
      _GoToState(SHADOW_STATE.ATK_JUMP);
    }
    else if (_RollAttackChance(dice_roll, w_rockets)) {
      _GoToState(SHADOW_STATE.ATK_ROCKETS);
    }
    else if (_RollAttackChance(dice_roll, w_charged)) {
      _GoToState(SHADOW_STATE.ATK_CHARGED_1);
    }
    else if (_RollAttackChance(dice_roll, w_eat_food)) {
      _GoToState(SHADOW_STATE.ATK_EAT_FOOD);
    }
    else if (_RollAttackChance(dice_roll, w_lamp)) {
      _GoToState(SHADOW_STATE.ATK_USE_LAMP);
    }
    else if (_RollAttackChance(dice_roll, w_speed_charge)) { // DEFAULT CATCHER #1
      _con_count = 0;
      _GoToState(SHADOW_STATE.ATK_JAVELIN);
    }
  }
  #endregion

  #region ROLLING_HELPER_METHODS
  // instance memory
  float _atk_chance_sum;

  /// <summary>
  /// Adds this weight to the running total and tests the roll against it, so each call in the chain
  /// owns the next slice of the roll. A weight of 0 adds no slice, so it cannot be picked after an
  /// earlier entry.
  /// </summary>
  bool _RollAttackChance(float dice_roll, float new_attack_chance) {
    _atk_chance_sum += new_attack_chance;
    return dice_roll <= _atk_chance_sum;
  }
  #endregion

  #region COLLISION_INFO
  /// <summary>
  /// Acts only during the headbutt charge. When a contact reports the hurtbox or ground layer mask,
  /// it plays a burst and stuns the shadow into WEAKENED_HEADBUTT; leaving the headbutt also
  /// switches the head hitbox off in _GoToState.
  /// </summary>
  public void InformAttackResult(Hurtbox.AttackResult attack_result) {
    if (StateFn == _STATE_AttackHeadbutt) {
      if (attack_result.collided_layer_mask == GL.mask_HURTBOX || attack_result.collided_layer_mask == GL.mask_GROUND) {
        Vector3 headbutt_sensor = new Vector3(_transform.position.x + (_transform.localScale.x > 0f ? 0.75f : -0.75f),
          _transform.position.y, 0f);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, headbutt_sensor, 0, new Vector2(0f, 0f), DIRECTION.RIGHT, null, false);
        PT2.sound_g.PlayGlobalCommonSfx(112, 1f, GL.M_RandomPitch(1f, 0.1f), 1);
        _GoToState(SHADOW_STATE.WEAKENED_HEADBUTT);
      }
    }
  }

  /// <summary>
  /// Shows the damage, takes it from hp and warp_hp, and updates the health bar when one exists.
  /// Returns true only when this hit killed the shadow and recycled it.
  /// </summary>
  public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) {
    PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL, null);

    hp -= attack_result.final_damage_transferred;
    warp_hp -= attack_result.final_damage_transferred;
    if (_my_health_bar != null) {
      _my_health_bar.UpdateHealth(hp, max_hp, true);
    }
    if (hp <= 0) {
      // If the object is already back in the pool, death handling is skipped.
      if (ObjectPool.IsARecycled(gameObject)) {
        return false;
      }
      PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
      PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0, false);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position,
        5, Vector2.one, DIRECTION.UP, "6dcff6", false);
      PT2.sound_g.PlayCommonSfx(182, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f), 0f);

      bool atk_is_boom = attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB);
      float atk_angle = GL.M_Vector2ToAngle(attack_result.knock_back);
      // Diagonal means a knockback angle of exactly 45 or 135 degrees.
      bool atk_is_diag = atk_angle == 45f || atk_angle == 135f;

      if (!_is_master) {
        _PopFx(true);
        PT2.sound_g.PlayUncommonSfx("shadow_pop", _transform.position, 1f, 0.3f, GL.M_RandomPitch(1f, 0.1f), 0f);
      }
      else {
        // Sends "master_defeated" to every shadow spawned from the same prefab. Servants leave a
        // carcass and recycle, and the master ignores the message.
        _KillAllShadowsSignal();
        PT2.sound_g.AdjustMusicVolume(null, 0f, 1f, false, true);
        PT2.sound_g.PlayUncommonSfx("p1_zombot_shutoff", _transform.position, 1f, 0.25f, GL.M_RandomPitch(1f, 0.1f), 0f);

        // Create carcass
        if (attack_result.knock_back.magnitude >= 7f || atk_is_boom) {
          if (atk_is_diag) {
            // ping sound
            PT2.sound_g.PlayUncommonSfx("wrecker_grenade_ping", _transform.position, 1f, 0.5f, GL.M_RandomPitch(0.65f, 0.1f), 0f);
            PT2.director.ActionPause(0.05f);

            PT2.item_gen.CreateCarcass(-74, _transform.position, attack_result.knock_back, true, attack_result.knock_back.x > 0f);
            BorgLogic.Borg_BreakIntoPieces(_transform.position, true, attack_result.knock_back);
          }
          else {
            attack_result.knock_back *= 1.65f;
            BorgLogic.Borg_BreakIntoPieces(_transform.position, false, attack_result.knock_back);
          }
        }
        else {
          PT2.item_gen.CreateCarcass(-73, _transform.position, attack_result.knock_back, true, attack_result.knock_back.x > 0f);
        }
      }

      // The looping audio is handed back and StateFn cleared before recycling, so the pooled
      // object stops running states and holds no audio objects.
      _my_looping_audio2.Release();
      _my_looping_audio2 = null;
      _my_looping_audio.Release();
      _my_looping_audio = null;
      StateFn = null;
      gameObject.Recycle();
      return true;
    }

    if (hp > 0 && StateFn == _STATE_Idle) {
      _StartBattleFx();
      _GoToState(SHADOW_STATE.AGGRO_IDLE);
    }

    // 40% and Master
    if (_is_master && !_faded_sigils_in && hp > 0 && (hp / (float)max_hp) < 0.4f) {
      _faded_sigils_in = true;
      PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[2], Vector3.zero);
    }

    // A warp takes priority over knockback, and a hard hit over a light one.
    if (warp_hp <= 0) {
      _PopFx(true);
      PT2.sound_g.PlayUncommonSfx("shadow_pop", _transform.position, 1f, 0.3f, GL.M_RandomPitch(1f, 0.1f), 0f);
      _GoToState(SHADOW_STATE.SHUFFLE_WARP_IN);
    }
    else if (attack_result.knock_back.magnitude >= 7f) {
      PT2.sound_g.PlayCommonSfx(180, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f), 0.25f);
      PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.3f, 2, LeanTweenType.linear, null, 0f);
      // Vertical knockback is doubled. _velocity must be set before _GoToState(HURTING), which
      // faces by it, and _wait_time after, because _GoToState zeroes it. The -0.5 makes recovery
      // take at least 0.6 seconds.
      _velocity = new Vector3(attack_result.knock_back.x, 2f * attack_result.knock_back.y, 0f);
      _GoToState(SHADOW_STATE.HURTING);
      _wait_time = -0.5f;
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, GL.red_color, false);
    }
    else {
      PT2.sound_g.PlayCommonSfx(180, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f), 0.25f);
      // velocity tween works against attack result
      _momentum_x = attack_result.knock_back.x;
      // A light hit leaves the current state running: horizontal knockback goes into _momentum_x,
      // which FixedUpdate adds to the state's own velocity and decays.
      _velocity.y = attack_result.knock_back.y;
      PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.15f, 2, LeanTweenType.linear, null, 0f);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, GL.red_color, false);
    }

    return false;
  }
  #endregion

  #region MESSAGE_INTERFACE_RESPONSE
  /// <summary>
  /// Named sprite events. Any name not listed throws an exception, so every event name used must
  /// appear here.
  /// </summary>
  public void InformStringEvent(string message)
  {
    switch (message)
    {
      case "play_idle":
        _anim.SetInteger(GL.anim, 0);
        break;
        
      case "body_wobble":
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.1f, 1, LeanTweenType.linear, null, 0f);
        break;

      case "face_player":
        _FacePlayer();
        break;

      case "hover_flare":
        PT2.juicer.J_BurstLight2(GL.C_HexToColor("fff568", 255), new Vector3(_transform.position.x, _transform.position.y - 2f, 0f), 0.6f, 0f, 7f, -2f, 6f, LeanTweenType.easeOutQuad, null, true);
        // The rocket hitbox is live for 0.25 seconds per flare.
        _hitbox_rocket.Activate(0.25f, 0f);
        break;

      case "hover_loop":
        _anim.SetInteger(GL.anim, 68);
        break;

      case "play_eat_box_loop":
        _anim.SetInteger(GL.anim, 85);
        break;

      case "eat_box_sound":
        PT2.sound_g.PlayGlobalCommonSfx(131, 1f, GL.M_RandomPitch(1f, 0.1f), 1);
        break;

      case "master_defeated":
        // Only servants react: each drops a carcass facing its current way and recycles, releasing
        // its audio and clearing StateFn as a normal death does, but without writing the defeat to
        // the save file.
        if (!_is_master) {
          PT2.item_gen.CreateCarcass(-73, _transform.position, Vector2.zero, true, _transform.localScale.x < 0f);
          _my_looping_audio2.Release();
          _my_looping_audio2 = null;
          _my_looping_audio.Release();
          _my_looping_audio = null;
          StateFn = null;
          gameObject.Recycle();
        }
        break;

      default:
        throw new Exception("Unrecognized animation event requested for ShadowGale. Culprit: " + message);
    }
  }

  /// <summary>
  /// Numeric sprite events; ids not listed are ignored. Each hitbox event sets the knockback angle
  /// to 45 or 135 by facing and activates the hitbox for 0.1 seconds.
  /// </summary>
  public void InformEvent(int event_id) {
    switch (event_id) {
      case 1: // left buster
      case 2: // right buster
        _my_looping_audio.PlayOneShot(GL.M_RandomPitch(1f, 0.1f));
        break;

      // headbutt hitbox
      case 100:
        if (_transform.localScale.x > 0f) {
          _hitbox_front.attack_stats.knock_back_angle = 45f;
        }
        else {
          _hitbox_front.attack_stats.knock_back_angle = 135f;
        }

        // While _state_count is 1 and the last front scan hit the player layer, the swing uses
        // force 3; otherwise it uses 10.
        if (_state_count == 1 && _scan_was_player) {
          _hitbox_front.attack_stats.knock_back_force = 3f;
        }
        else {
          _hitbox_front.attack_stats.knock_back_force = 10f;
        }
        _hitbox_front.Activate(0.1f, 0f);
        break;

      // air atk hitbox
      case 103:
        if (_transform.localScale.x > 0f) {
          _hitbox_air.attack_stats.knock_back_angle = 45f;
        }
        else {
          _hitbox_air.attack_stats.knock_back_angle = 135f;
        }
        PT2.sound_g.PlayCommonSfx(4, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1.3f, 0.1f), 0f);
        _hitbox_air.Activate(0.1f, 0f);
        break;

      // headbutt charged hitbox
      case 105:
        if (_transform.localScale.x > 0f) {
          _hitbox_charged.attack_stats.knock_back_angle = 45f;
        }
        else {
          _hitbox_charged.attack_stats.knock_back_angle = 135f;
        }
        // Smoke and cyan sparks are mirrored by facing, spread along the charged swing's reach
        // ahead of the shadow.
        _hitbox_charged.Activate(0.1f, 0f);

        // more smoke
        if (_transform.localScale.x > 0f) {
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.35f, _transform.position.y - 0.625f, 0f), -1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color, false);
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.35f, _transform.position.y - 0.625f, 0f), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color, false);
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 2.35f, _transform.position.y - 0.625f, 0f), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color, false);

          for (int i = 0; i < 8; ++i) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x - 0.5f + 2f * UnityEngine.Random.value,
              _transform.position.y - 1f + 1.5f * UnityEngine.Random.value, 0f), 2, GL.M_AngleToVector2(10f + 35f * UnityEngine.Random.value, 3f), DIRECTION.NONE, GL.cyan_color, false);
          }
        }
        else {
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.35f, _transform.position.y - 0.625f, 0f), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color, false);
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.35f, _transform.position.y - 0.625f, 0f), -1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color, false);
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 2.35f, _transform.position.y - 0.625f, 0f), -1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color, false);

          for (int i = 0; i < 8; ++i) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x + 0.5f - 2f * UnityEngine.Random.value,
              _transform.position.y - 1f + 1.5f * UnityEngine.Random.value, 0f), 2, GL.M_AngleToVector2(135f + 35f * UnityEngine.Random.value, 3f), DIRECTION.NONE, GL.cyan_color, false);
          }
        }

        break;
    }
  }

  /// <summary>
  /// Does nothing when the shadow prefab was never loaded. Otherwise every spawned instance, this
  /// one included, gets "master_defeated".
  /// </summary>
  void _KillAllShadowsSignal() {
    if (!LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyGaleShadow")) {
      return;
    }
    var shadows = ObjectPoolExtensions.GetSpawned(LevelBuildLogic.prefabs_in_memory["EnemyGaleShadow"]);
    for (int i = 0; i < shadows.Count; ++i) {
      shadows[i].GetComponent<ShadowLogic>().InformStringEvent("master_defeated");
    }
  }

  /// <summary>
  /// Adds a servant at a random point in the warp box, facing a random way. The cap is 3 when the
  /// player's max hp is 190 or more, else 2, and no servant is spawned when the prefab's spawned
  /// count is already above the cap.
  /// </summary>
  void _SpawnNewShadow() {
    int max = PT2.gale_interacter.stats.max_hp >= 190 ? 3 : 2;
    if (LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyGaleShadow")) {
      int count = ObjectPoolExtensions.GetSpawned(LevelBuildLogic.prefabs_in_memory["EnemyGaleShadow"]).Count;
      if (count > max) {
        return;
      }
    }
    GameObject new_shadow = LevelBuildLogic.prefabs_in_memory["EnemyGaleShadow"]
      .Spawn(new Vector3(11f + 43f * UnityEngine.Random.value, 112f + 3f * UnityEngine.Random.value, 0f), Quaternion.identity);

    new_shadow.GetComponent<ShadowLogic>().Initialize_Shadow(null, null, UnityEngine.Random.value > 0.5f, false); // 50% face right
  }

  /// <summary>
  /// Master only: starts the fight music, creates a red health bar filled to the current hp
  /// fraction, and fades the sprite from white to black over 0.4 seconds.
  /// </summary>
  void _StartBattleFx() {
    if (!_is_master) {
      return;
    }

    PT2.sound_g.AdjustMusicVolume("shadow_fight", 1f, 1f, true, false);
    _my_health_bar = PT2.item_gen.GetEnemyHealthBar(0, "ff0000", hp / (float)max_hp, true, false);

    PT2.juicer.J_ColorLerp(_sprite, false, Color.white, Color.black, 0.4f, 0f, LeanTweenType.linear, null, false, 1f);
  }

  void _FacePlayer() {
    _transform.localScale = _target.position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
  }

  /// <summary>
  /// Tests a box placed ahead of the shadow by the given shape's offset, mirrored by facing. The
  /// two slingshot shapes have no offset, so they sit centered on the shadow: a 66 by 2 strip and a
  /// 9 by 9 square. Any other value gives a zero box.
  /// </summary>
  bool _ScanForPlayerInFront(HITBOX_TYPE hitbox_type, bool player_only=true) {
    Vector2 box; // get hit box
    float offset_x, offset_y;
    if (hitbox_type == HITBOX_TYPE.REG_ATTACK) {
      box = new Vector2(1f, 0.8f);
      offset_x = 1.5f;
      offset_y = -0.25f;
    }
    else if (hitbox_type == HITBOX_TYPE.CHARGED_ATTACK) {
      box = new Vector2(1.7f, 1.2f);
      offset_x = 1.15f;
      offset_y = -0.25f;
    }
    else if (hitbox_type == HITBOX_TYPE.SLINGSHOT_LOW) {
      box = new Vector2(66f, 2f);
      offset_x = 0;
      offset_y = 0;
    }
    else if (hitbox_type == HITBOX_TYPE.SLINGSHOT_MID) {
      box = new Vector2(9f, 9f);
      offset_x = 0;
      offset_y = 0;
    }
    else {
      box = Vector2.zero;
      offset_x = 0;
      offset_y = 0;
    }

    Vector2 origin = new Vector2(_transform.position.x + (_transform.localScale.x > 0f ? offset_x : -offset_x), _transform.position.y + offset_y);
    _scan_was_player = false;
    // A zero-distance box cast works as an overlap test at the origin. With player_only false,
    // liftables count too, but _scan_was_player is set only for a player-layer hit.
    RaycastHit2D hit_player = Physics2D.BoxCast(origin, box, 0f, Vector2.zero, 0f, player_only ? GL.mask_PLAYER : GL.mask_PLAYER_LIFTABLE);
    if (hit_player) {
      _scan_was_player = hit_player.collider.gameObject.layer == GL.num_layer_PLAYER;
      return true;
    }
    return false;
  }

  /// <summary>
  /// Faces the player, sets run speed that way and plays the run animation.
  /// </summary>
  void _Helper_RunUpToPlayer() {
    _FacePlayer();
    _velocity.x = _transform.localScale.x > 0f ? _max_vx_run : -_max_vx_run;
    _anim.SetInteger(GL.anim, 1);
  }
  #endregion

  #region SHARED_HELPER
  void _EmitDustParticle(float offset_x, float offset_y, DIRECTION dir) {
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + offset_x,
      _transform.position.y + offset_y, 0f), -1, new Vector2(0.7f, 0.7f), dir, GL.white_color, false);
  }

  /// <summary>
  /// Horizontal speed covers the distance to the player, 0.3 units short when with_offset is set,
  /// in 0.7 seconds, clamped to run speed. Example: player 3 units right gives (3 − 0.3) / 0.7 ≈
  /// 3.86; 10 units right gives 13.9, clamped to 7.25.
  /// </summary>
  void _SetVelocityForJumpAtk(bool with_offset) {
    float x_pos = PT2.gale_script.GetTransform().position.x;
    if (with_offset) {
      x_pos += (x_pos > _transform.position.x) ? -0.3f : 0.3f;
    }

    // calculate jump velocity
    float modif_x = (x_pos - _transform.position.x) / (0.7f);

    modif_x = Mathf.Clamp(modif_x, -_max_vx_run, _max_vx_run);
    _velocity = new Vector3(modif_x, _jump_vy, 0f);
  }

  /// <summary>
  /// Weights of 10 each for low, mid and high aim. A player in the wide low strip adds 20 to low,
  /// and a player in the near square adds 10 to mid and 10 to high. Example: in the strip only, low
  /// wins 30 of 50, or 60%.
  /// </summary>
  void _SetSlingShotAim() {
    float low_rng = 10f;
    float mid_rng = 10f;
    float high_rng = 10f;

    if (_ScanForPlayerInFront(HITBOX_TYPE.SLINGSHOT_LOW, true)) {
      low_rng += 20f;
    }
    if (_ScanForPlayerInFront(HITBOX_TYPE.SLINGSHOT_MID, true)) {
      mid_rng += 10f;
      high_rng += 10;
    }
    float dice_roll = UnityEngine.Random.value * (high_rng + mid_rng + low_rng);
    if (dice_roll < low_rng) {
      _con_count = 0;
    }
    else if (dice_roll < low_rng + mid_rng) {
      _con_count = 1;
    }
    else {
      _con_count = 2;
    }
  }
  #endregion

  #region PHYSICS_UPDATE
  /// <summary>
  /// Box shapes for _ScanForPlayerInFront.
  /// </summary>
  enum HITBOX_TYPE {
    REG_ATTACK,
    CHARGED_ATTACK,
    SLINGSHOT_LOW,
    SLINGSHOT_MID
  }

  /// <summary>
  /// Targets for _GoToState. Several share one step method: AGGRO_IDLE, SERVANT_IDLE and
  /// SHUFFLE_WARP_IN all run _STATE_AggroIdle.
  /// </summary>
  enum SHADOW_STATE {
    IDLE, AGGRO_IDLE, SERVANT_IDLE,
    SHUFFLE_WARP_IN,

    ATK_RUN_UP_TILT_1,
    ATK_RUN_UP_TILT_2,
    ATK_CHARGED_1,
    ATK_CHARGED_2,
    ATK_HEADBUTT,
    ATK_BOMB,
    ATK_SLINGSHOT,
    ATK_CROSSBOW,
    ATK_KOBOLD_MISSILE,
    ATK_KOBOLD_SHOTTY,
    ATK_JUMP, ATK_ROCKETS, ATK_JAVELIN, ATK_USE_LAMP, ATK_EAT_FOOD,

    WEAKENED_HEADBUTT, WEAKENED_SKIDDING,
    HURTING
  }

  /// <summary>
  /// Each physics step advances the wait timer, runs the state, then moves. A state's velocity
  /// changes therefore apply on the same step, and a state sees landing flags from the previous
  /// move.
  /// </summary>
  void FixedUpdate () {
    _wait_time += Time.deltaTime;
    if (StateFn != null) {
      StateFn();
    }

    // core movement
    if (!(StateFn == _STATE_RocketsAtk && _state_count == 1)) {
      // Gravity is skipped only in the rocket glide stage. Elsewhere vy gains -38 per second and
      // is clamped at the terminal -15.
      _velocity.y += _gravity * Time.deltaTime;
    }
    if (_velocity.y < _terminal_vy) {
      _velocity.y = _terminal_vy;
    }
    // Example: a recoil of 9 decays by 0.9 per step and snaps to zero after 65 steps, when it
    // falls below 0.01.
    if (_momentum_x != 0f) {
      _mover2.Move(new Vector3(Time.deltaTime * (_velocity.x + _momentum_x), Time.deltaTime * _velocity.y, 0f));
      _momentum_x *= 0.9f;
      if (Mathf.Abs(_momentum_x) < 0.01f) {
        _momentum_x = 0f;
      }
    }
    else {
      _mover2.Move(_velocity * Time.deltaTime);
    }
    // Landing or hitting a ceiling zeroes vy, so gravity does not build up while the shadow is
    // supported.
    if (_mover2.collision_info.above || _mover2.collision_info.below) {
      _velocity.y = 0f;
    }
	}
  #endregion
}
