/*
 * Runs one enemy as a delegate-driven state machine: it idles or paces a platform, spots the
 * player, then cycles through weighted attacks until it is destroyed. Initialize_Wrecker sets hp,
 * the parsed options and the first state. _GoToState is the only place StateFn is assigned, and
 * each call resets _wait_time and both scratch counters and sets animation, velocity and collision
 * shape. FixedUpdate advances the timer, calls StateFn, then applies gravity and moves through
 * Mover2, so state functions only poll timers, sight checks and terrain scans. Animation-timed
 * parts of attacks arrive as strings through InformStringEvent, and hits through
 * ReceiveAttackResult can force EMP_DISABLED, ALERTED or DYING.
 */
using UnityEngine;
using Rewired;

/// <summary>
/// Implements the hurtbox and hitbox owner callbacks, the string-message interface used for timed
/// attack events, and the reaction to the player jumping on it.
/// </summary>
public class WreckerLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface, IGaleJumpable {
  
  /// <summary>
  /// Result of _ScanEnvironment. _STATE_Pace maps each value to a move: LIFTABLE clears liftables,
  /// CHASM and HIGH_WALL turn around, SMALL_WALL hops, NO_OBSTACLE keeps walking.
  /// </summary>
  enum LOOK_AHEAD_TYPE { NO_OBSTACLE, CHASM, SMALL_WALL, HIGH_WALL, LIFTABLE, };
	
	/// <summary>
	/// Every value has a case in _GoToState. Some share a state function: IDLE and TURN_AROUND both
	/// run _STATE_Idle, and ALERTED and AGGRO_IDLE both run _STATE_AggroIdle. STANDBY sets no
	/// function at all, so nothing runs until the "start_battle" message.
	/// </summary>
	enum WRECKER_STATE { PEACEFUL, STANDBY, IDLE, TURN_AROUND, PACE_FORWARD, JUMP_FORWARD, CLEAR_LIFTABLES, ALERTED, AGGRO_IDLE, AGGRO_SLAP_ATK_1, AGGRO_SLAP_ATK_2, AGGRO_SHOTGUN_FIRE, AGGRO_EMP_FIRE, AGGRO_JUMP_CRASH_1, AGGRO_JUMP_CRASH_2, AGGRO_DASH_GRAB, AGGRO_GRAB_N_THROW, EMP_DISABLED, DYING };
  
  BoxCollider2D _platbox;
  Hitbox _hitbox;
  Hitbox _hitbox2;
  Hurtbox _hurtbox;
  /// <summary>
  /// Per-tick behaviour called by FixedUpdate. Other methods compare it against specific state
  /// functions to learn the current state, and null means standby, which ReceiveGalesJump uses to
  /// avoid waking the enemy.
  /// </summary>
  System.Action StateFn;
  Mover2 _mover2;
  Animator _anim;
  SpriteRenderer _sprite;
  Transform _transform;
  /// <summary>
  /// Velocity in units per second. FixedUpdate adds gravity, passes velocity times deltaTime to
  /// Mover2, and zeroes y on floor or ceiling contact.
  /// </summary>
  Vector3 _velocity;
  
  int hp;
  int max_hp;
	
  LoopingAudioLogic _my_looping_audio;
  
  EnemyHealthHudLogic _my_health_bar;
  /// <summary>
  /// -1 means no health bar. The "lifebar1" and "lifebar2" tokens set 0 or 1, which "start_battle"
  /// passes to GetEnemyHealthBar.
  /// </summary>
  int _summon_lifebar;
  
  /// <summary>
  /// Seconds spent in the current state. _GoToState sets it to new_wait_time, so a negative start
  /// such as -0.5 lengthens the state's thresholds by that much.
  /// </summary>
  float _wait_time;
  /// <summary>
  /// Per-state scratch counter, zeroed on every transition. States use it to count ticks between
  /// sight checks and effects, to hold the shotgun spread pattern, and to gate one-shot death
  /// effects. _EmitSmokePostDeath also uses it to count its emissions.
  /// </summary>
  int _misc_counter;
  /// <summary>
  /// Second scratch counter. During a dash it becomes nonzero on "dash_stop" to start braking;
  /// while dying it accumulates toward the next smoke puff.
  /// </summary>
  int _misc_counter2;
  /// <summary>
  /// Attack choices left before the enemy gives up. ALERTED sets 6, _ChooseNextAttack subtracts one
  /// per choice and resets to 6 whenever the player is within 10 units. At 0 or below,
  /// _STATE_AggroIdle returns to IDLE unless _relentless is set.
  /// </summary>
  int _aggroed_count;
  bool _relentless;
  
  /// <summary>
  /// Picks the DYING behaviour: fade out instead of exploding.
  /// </summary>
  bool _dont_explode;
  
  /// <summary>
  /// Handle returned when the dash sound starts, kept so AGGRO_GRAB_N_THROW can stop that sound.
  /// </summary>
  int _dash_sfx_index;
  
  /// <summary>
  /// Transform held during a grab. The "9a" to "9g", "dropped" and "throw" events position it, and
  /// null means nothing is held. The bool beside it records whether the held transform is the
  /// player or a box.
  /// </summary>
  Transform _grabbed_entity;
  bool _grabbed_entity_is_player;
  
  string _instruction;
  /// <summary>
  /// These two values are passed to the save file when hp reaches zero.
  /// </summary>
  string _object_code;
  string _defeated_GIS;
  
  float _gravity;
  float _terminal_vy;
  
  /// <summary>
  /// Attack pool. Each choice of an attack spends one, a pool at zero gets zero weight, and all
  /// five refill to 1,2,1,1,1 when their sum reaches zero.
  /// </summary>
  int _num_backhand_slap;
  int _num_laser_shot;
  int _num_dash_grab;
  int _num_shoot_emp;
  int _num_crash_jump;
  
  /// <summary>
  /// Static, so every instance shares it. _ChooseNextAttack compares it with Time.time and strongly
  /// favours the dash grab within 7 seconds of it.
  /// </summary>
  public static float PREV_GALE_EMP_SHOCK_TIME = 0f;
  
  
	/// <summary>
	/// Caches components once. Start and Initialize_Wrecker depend on these references.
	/// </summary>
	void Awake() {
    _velocity = Vector3.zero;
    _transform = transform;
    _platbox = GetComponent<BoxCollider2D>();
    _anim = GetComponentInChildren<Animator>();
    _sprite = _anim.GetComponent<SpriteRenderer>();
		_mover2 = GetComponent<Mover2>();
    // Registers this object as the client of the child SpriteEventScript.
    GetComponentInChildren<SpriteEventScript>().client = this;
    _hurtbox = GetComponentInChildren<Hurtbox>();
    Hitbox[] hitboxes = GetComponentsInChildren<Hitbox>();
    // The order of GetComponentsInChildren is not relied on. The child named "Hitbox" becomes the
    // slap hitbox and the other becomes the crash hitbox. At least two Hitbox children must exist,
    // or the index throws.
    if (hitboxes[0].transform.name == "Hitbox") {
      _hitbox = hitboxes[0];
      _hitbox2 = hitboxes[1];
    } else {
      _hitbox = hitboxes[1];
      _hitbox2 = hitboxes[0];
    }
	}
  
  /// <summary>
  /// Sets physics limits, hurtbox defense and size, and binds each hitbox to its attack stats. The
  /// crash and backhand code later change knock_back_angle on these stats objects.
  /// </summary>
  void Start() {
    // Example: a jump at 13 up loses 50 per second, so it peaks after 0.26 s. Falling speed is
    // capped at 25.
    _gravity = -50f;
    _terminal_vy = -25f;
    _hurtbox.defense = 7;
    _hurtbox.poise = 2f;
    _hurtbox.SetColliderSize(new Vector2(2f, 3f), Vector2.zero);
    _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.METALLIC;
    // Map lookups by key; a missing key throws here, at Start.
    _hitbox.attack_stats = DB.AT_map["p1_wrecker_slap"];
    _hitbox2.attack_stats = DB.AT_map["p1_wrecker_crash"];
  }
  
  // the first script Level Tab should use to initialize this enemy
  public void Initialize_Wrecker(string object_code, string defeated_GIS, bool face_right, string instruction, string special_instruction = null) {
    _object_code = object_code;
    _defeated_GIS = defeated_GIS;
    _instruction = instruction;
    // This layer, tag and collision rule are the standing setup. Dash, crash jump and DYING change
    // them, and several states restore them.
    gameObject.layer = GL.num_layer_ENEMY;
    gameObject.tag = GL.tag_enemy_wall;
    _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE_AND_OWP);
    _platbox.size = new Vector2(1.875f, 2.875f);
    _platbox.offset = Vector2.zero;
    _hurtbox.Activate(true, 0f, 0f);
    // max_hp stays at 200 and is used only as the health bar's denominator.
    max_hp = hp = 200;
    _sprite.color = Color.white;
    GL.ResolveSpriteRenderOrder(_sprite, GL.M_CreateSortOrder_GameObjects40s());
    // The walk loop follows the transform. InformEvent 0 replays it, and it is released on death.
    _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
    _my_looping_audio.Follow(_transform);
    _my_looping_audio.SetUp(false, 0, "wrecker_walk", false, 1f, 1f, 1f, 40f, true);
    _wait_time = -1f + 0.25f * Random.value;
    _SetFacing(face_right);
    // Initial pool: one slap, two dash grabs, one laser, one EMP and one crash, so six choices
    // pass before the first refill.
    _num_backhand_slap = 1;
    _num_dash_grab = 2;
    _num_laser_shot = 1;
    _num_shoot_emp = 1;
    _num_crash_jump = 1;
    _aggroed_count = 0;
    _summon_lifebar = -1;
    _relentless = false;
    bool standby = false;
    bool peaceful = false;
    _dont_explode = false;
    // instruction is a comma-separated list matched exactly, case included. Example:
    // "lifebar1,relentless" gives _summon_lifebar 0 and _relentless true. Any unknown token
    // throws, so a spawn with a typo fails immediately.
    if (instruction != null) {
      string[] special_instruction_array = instruction.Split(',');
      for (int i = 0; i < special_instruction_array.Length; i++) {
        if (special_instruction_array[i] == "lifebar1") {
          _summon_lifebar = 0;
        } else if (special_instruction_array[i] == "lifebar2") {
          _summon_lifebar = 1;
        } else if (special_instruction_array[i] == "standby") {
          standby = true;
        } else if (special_instruction_array[i] == "relentless") {
          _relentless = true;
        } else if (special_instruction_array[i] == "peaceful") {
          peaceful = true;
        } else if (special_instruction_array[i] == "dont_explode") {
          _dont_explode = true;
        } else {
          throw new System.Exception("Wrecker received an unrecognized instruction! Culprit: " + special_instruction_array[i]);
        }
      }
    }
    // Priority when several flags are set: peaceful, then standby, then idle.
    if (peaceful) {
      _GoToState(WRECKER_STATE.PEACEFUL);
    } else if (standby) {
      _GoToState(WRECKER_STATE.STANDBY);
    } else {
      _GoToState(WRECKER_STATE.IDLE);
    }
  }
  
  /// <summary>
  /// Central transition. Timer, counters and animator speed are reset before the case runs, so a
  /// case can seed _wait_time or _misc_counter afterwards and the value will hold.
  /// </summary>
  void _GoToState(WRECKER_STATE new_state, float new_wait_time = 0f) {
    _wait_time = new_wait_time;
    _misc_counter = 0;
    _misc_counter2 = 0;
    _anim.speed = 1f;
    bool wrecker_sees_player_to_the_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;
    switch (new_state) {
    case WRECKER_STATE.PEACEFUL:
      _anim.SetInteger(GL.anim, 0);
      _velocity.x = 0f;
      StateFn = _STATE_Peaceful;
      break;
    case WRECKER_STATE.STANDBY:
      // Standby turns off the hurtbox and leaves StateFn null, so the enemy is frozen and cannot
      // be hit. "start_battle" re-enables both.
      _hurtbox.Activate(false, 0f, 0f);
      _anim.SetInteger(GL.anim, 0);
      _velocity.x = 0f;
      StateFn = null;
      break;
    case WRECKER_STATE.IDLE:
      _velocity.x = 0f;
      _anim.SetInteger(GL.anim, 0);
      StateFn = _STATE_Idle;
      break;
    case WRECKER_STATE.TURN_AROUND:
      _velocity.x = 0f;
      // TURN_AROUND plays animation 3 but runs idle logic. The "turned" event later flips the
      // scale and restores the idle animation.
      _anim.SetInteger(GL.anim, 3);
      StateFn = _STATE_Idle;
      break;
    case WRECKER_STATE.PACE_FORWARD:
      _PlayWreckerNoise();
      // Passing localScale.x < 0 keeps the current facing. The velocity then moves 2.75 toward the
      // facing side: negative x when the scale is positive.
      _SetFacing(_transform.localScale.x < 0f);
      _velocity.x = _transform.localScale.x > 0f ? -2.75f : 2.75f;
      _anim.SetInteger(GL.anim, 1);
      // Random.Range with ints excludes the top, so this gives 0 to 6. _STATE_Pace scans when the
      // counter reaches 6, which staggers the first scan by up to six ticks.
      _misc_counter = Random.Range(0, 7);
      StateFn = _STATE_Pace;
      break;
    case WRECKER_STATE.JUMP_FORWARD:
      _PlayWreckerNoise();
      // Hop of 4 sideways toward the facing side and 13 up. It is used when the scan finds a small
      // wall.
      _velocity = new Vector3(_transform.localScale.x < 0f ? 4f : -4f, 13f, 0f);
      _anim.SetInteger(GL.anim, 2);
      PT2.sound_g.PlayUncommonSfx("wrecker_servo", _transform.position, 1f, 0.35f, 1f, 0f);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.25f, _transform.position.y - 1.75f, 0f), -1, Vector2.one, DIRECTION.LEFT, GL.white_color);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.25f, _transform.position.y - 1.75f, 0f), -1, Vector2.one, DIRECTION.RIGHT, GL.white_color);
      StateFn = _STATE_JumpForward;
      break;
    case WRECKER_STATE.CLEAR_LIFTABLES:
      _velocity.x = 0f;
      _anim.SetInteger(GL.anim, 4);
      StateFn = _STATE_ClearLiftables;
      break;
    case WRECKER_STATE.ALERTED:
      // A relentless enemy skips the exclamation mark.
      if (!_relentless) {
        PT2.item_gen.DisplaySymbol(new Vector3(_transform.position.x, _transform.position.y + 1f, 0f), DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED).MOD_SetGoalScaleSize(1f);
      }
      PT2.sound_g.PlayUncommonSfx("wrecker_noise_alert", _transform.position, 1f, 0.2f, 1.1f, 0f);
      _aggroed_count = 6;
      _anim.SetInteger(GL.anim, 0);
      _velocity.x = 0f;
      // Starting at -1 makes _STATE_AggroIdle's 0.5 threshold wait 1.5 s before the first attack.
      _wait_time = -1f;
      StateFn = _STATE_AggroIdle;
      break;
    case WRECKER_STATE.AGGRO_IDLE:
      _velocity.x = 0f;
      _anim.SetInteger(GL.anim, 0);
      _PlayWreckerNoise();
      StateFn = _STATE_AggroIdle;
      break;
    case WRECKER_STATE.AGGRO_SLAP_ATK_1:
      // Turns toward the player, then lunges 5 units per second toward that side.
      _SetFacing(false, true);
      _velocity.x = (_transform.localScale.x > 0f ? -5f : 5f);
      _anim.SetInteger(GL.anim, 10);
      StateFn = _STATE_SlapAttack1;
      break;
    case WRECKER_STATE.AGGRO_SLAP_ATK_2:
      PT2.sound_g.PlayUncommonSfx("wrecker_servo", _transform.position, 1f, 0.35f, 0.95f, 0f);
      _velocity.x = 0f;
      _anim.SetInteger(GL.anim, 4);
      StateFn = _STATE_SlapAttack2;
      break;
    case WRECKER_STATE.AGGRO_SHOTGUN_FIRE:
      _velocity.x = 0f;
      _anim.SetInteger(GL.anim, 5);
      PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.75f, 0.03125f, 0, true, LeanTweenType.linear);
      _SetFacing(false, true);
      // Picks the spread pattern (0 wide, 1 narrow). It is set after _GoToState cleared the
      // counter, so _GunSmoke here, the later "gun_smoke" event and _FireShotGun all use the same
      // pattern.
      _misc_counter = Random.value < 0.5f ? 0 : 1;
      _GunSmoke();
      _HeadSmoke(GL.red_color);
      PT2.sound_g.PlayUncommonSfx("wrecker_laser_charge", _transform.position, 1f, 0.25f, 1f, 0f);
      StateFn = _STATE_ShotgunFire;
      break;
    case WRECKER_STATE.AGGRO_EMP_FIRE:
      _velocity.x = 0f;
      _anim.SetInteger(GL.anim, 5);
      PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.75f, 0.03125f, 0, true, LeanTweenType.linear);
      _SetFacing(false, true);
      _HeadSmoke("00ffff");
      PT2.sound_g.PlayUncommonSfx("wrecker_loadshot", _transform.position, 1f, 0.25f, 1f, 0f);
      StateFn = _STATE_EmpGrenadeFire;
      break;
    case WRECKER_STATE.AGGRO_JUMP_CRASH_1:
      _velocity.x = 0f;
      _anim.SetInteger(GL.anim, 8);
      _SetFacing(false, true);
      PT2.sound_g.PlayUncommonSfx("wrecker_servo", _transform.position, 1f, 0.35f, 0.8f, 0f);
      StateFn = _STATE_JumpCrash1;
      break;
    case WRECKER_STATE.AGGRO_JUMP_CRASH_2:
      _velocity.x = 0f;
      _anim.SetInteger(GL.anim, 9);
      gameObject.tag = GL.tag_enemy_wall;
      _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE_AND_OWP);
      // Knock the player away toward the facing side: 30 degrees when facing right, 150 when
      // facing left.
      _hitbox2.attack_stats.knock_back_angle = _transform.localScale.x < 0f ? 30f : 150f;
      _hitbox2.Activate(0.1f);
      // The wind hitbox follows the crash hitbox by 0.05 s.
      LeanTween.SafeDelayedCall(0.05f, _ActivateWindHitbox);
      // Shrinks the collision box to a low shape for the crouched landing. The "stood_up" event
      // restores the full box.
      _platbox.offset = new Vector2(0f, -0.6875f);
      _platbox.size = new Vector2(1.875f, 1.5f);
      PT2.sound_g.PlayUncommonSfx("p1_boss_stomp", _transform.position, 1f, 0.2f, 0.65f, 0f);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 4, Vector2.zero, DIRECTION.RIGHT, null);
      PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.075f, 2, LeanTweenType.linear);
      PT2.camera_control.ActionRotate(0.4f, 8.5f, 2f, false);
      PT2.camera_control.ActionShake(1.2f, 0.12f, 2, 0, false);
      if (_transform.localScale.x < 0f) {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 4.5f, _transform.position.y - 2f, 0f), 1, Vector2.one, DIRECTION.UP);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 2.5f, _transform.position.y - 2f, 0f), 1, Vector2.one, DIRECTION.UP);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.5f, _transform.position.y - 2f, 0f), 1, Vector2.one, DIRECTION.UP);
      } else {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 4.5f, _transform.position.y - 2f, 0f), 1, Vector2.one, DIRECTION.UP);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 2.5f, _transform.position.y - 2f, 0f), 1, Vector2.one, DIRECTION.UP);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.5f, _transform.position.y - 2f, 0f), 1, Vector2.one, DIRECTION.UP);
      }
      // The player is stunned on every crash landing, whatever their distance.
      PT2.gale_script.SendGaleCommand(GALE_CMD.SHOCK_WAVE_STUN);
      StateFn = _STATE_JumpCrash2;
      break;
    case WRECKER_STATE.AGGRO_DASH_GRAB:
      _SetFacing(false, true);
      _anim.SetInteger(GL.anim, 6);
      _velocity.x = 0f;
      // Stores the sound handle so the grab can cut the dash sound short.
      _dash_sfx_index = PT2.sound_g.PlayUncommonSfx("wrecker_dash", _transform.position, 1f, 0.25f, GL.M_RandomPitch(1f, 0.1f));
      StateFn = _STATE_DashGrab;
      break;
    case WRECKER_STATE.AGGRO_GRAB_N_THROW:
      _anim.SetInteger(GL.anim, 7);
      // Undoes the ghost tag and collision rule set by the "dash_grab" event.
      gameObject.tag = GL.tag_enemy_wall;
      _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE_AND_OWP);
      PT2.sound_g.StopSfx(_dash_sfx_index);
      if (_grabbed_entity_is_player) {
        PT2.gale_script.SendGaleCommand(GALE_CMD.COMBOED_EATENED, 0f);
        PT2.camera_control.RefindGale();
        PT2.sound_g.PlayUncommonSfx("wrecker_grab_throw", _transform.position, 1f, 0.25f, 1.1f, 0f);
      } else {
        PT2.sound_g.PlayUncommonSfx("wrecker_grab_throw", _transform.position, 1f, 0.25f, 0.9f, 0f);
        BoxLogic other_box = _grabbed_entity.GetComponent<BoxLogic>();
        // If the grabbed box is the one the player is carrying, the lift link is broken first, so
        // the player does not stay attached to it.
        bool engulfed_player_is_liftable = other_box == PT2.gale_script.GetLiftableMover()._logic;
        if (engulfed_player_is_liftable) {
          PT2.gale_script.GetLiftableMover().BreakConnection();
          PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CONNECTION_BROKE, 0f);
        }
        // Kinematic with zero velocity, so physics does not fight the position snaps from the "9a"
        // to "9g" events. "dropped" and "throw" make it dynamic again.
        other_box._rb.isKinematic = true;
        other_box._rb.velocity = Vector2.zero;
        other_box.thrown_by_player = false;
      }
      StateFn = _STATE_GrabAndThrow;
      break;
    case WRECKER_STATE.EMP_DISABLED:
      _velocity.x = 0f;
      _anim.SetInteger(GL.anim, -1);
      PT2.juicer.J_ShakeZero(_sprite.transform, 1f, 0.03125f, LeanTweenType.linear);
      PT2.sound_g.PlayUncommonSfx("wrecker_power_down", _transform.position, 1f, 0.35f, 1f, 0f);
      PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.cyan, Color.white, 2f, 6, LeanTweenType.linear);
      // Restores the standing collision setup and full box in case the EMP hit mid-dash or
      // mid-crash.
      gameObject.tag = GL.tag_enemy_wall;
      _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE_AND_OWP);
      _platbox.size = new Vector2(1.875f, 2.875f);
      _platbox.offset = Vector2.zero;
      PT2.gale_script.SendGaleCommand(GALE_CMD.UNSTICK_ENEMY_COLLISIONS);
      // Anything held is released through the same path as an animation drop.
      if (_grabbed_entity != null && _grabbed_entity != null) {
        InformStringEvent("dropped");
      }
      StateFn = _STATE_EmpDisabled;
      break;
    case WRECKER_STATE.DYING:
      // Dying turns the body into an ignored ghost with a small box at its feet and no hurtbox, so
      // it can no longer be hit or block the player.
      _anim.SetInteger(GL.anim, -2);
      _velocity.x = 0f;
      gameObject.tag = GL.tag_enemy_ghost;
      gameObject.layer = GL.num_layer_IGNORE;
      _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_AND_LIFTABLE);
      _platbox.size = new Vector2(1f, 0.25f);
      _platbox.offset = new Vector2(0f, -1.3125f);
      _hurtbox.Activate(false, 0f, 0f);
      PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.75f, 0.0625f, 0, false, LeanTweenType.linear);
      // hp restarts at 0 and the dying states increment it once per tick. It then acts as a tick
      // counter for the beep cadence.
      hp = 0;
      // Set at spawn by the "dont_explode" token.
      if (_dont_explode) {
        StateFn = _STATE_DyingFade;
      } else {
        StateFn = _STATE_DyingExplode;
      }
      break;
    }
  }
  
  /// <summary>
  /// Does nothing but look for the player. The counter passes 9 on every tenth tick, so the sight
  /// check runs once per ten ticks.
  /// </summary>
  void _STATE_Peaceful() {
    // Friction
    if (_mover2.collision_info.below) {
      _velocity.x *= 0.85f;
    }
    // Find Player
    _misc_counter++;
    if (_misc_counter > 9) {
      _misc_counter = 0;
      bool gale_detected = _SpotPlayer();
      if (gale_detected) {
        _GoToState(WRECKER_STATE.ALERTED);
        return;
      }
    }
  }
  
  /// <summary>
  /// Same sight cadence as peaceful. After 2 s without spotting the player, it starts pacing.
  /// </summary>
  void _STATE_Idle() {
    // Friction
    if (_mover2.collision_info.below) {
      _velocity.x *= 0.85f;
    }
    // Find Player
    _misc_counter++;
    if (_misc_counter > 9) {
      _misc_counter = 0;
      bool gale_detected = _SpotPlayer();
      if (gale_detected) {
        _GoToState(WRECKER_STATE.ALERTED);
        return;
      }
    }
    // Leave this state after a while
    if (_wait_time > 2f) {
      _GoToState(WRECKER_STATE.PACE_FORWARD);
    }
  }
  
  /// <summary>
  /// Checks sight and terrain every sixth tick. Spotting the player takes priority over any terrain
  /// result.
  /// </summary>
  void _STATE_Pace() {
    // Find Player
    _misc_counter++;
    if (_misc_counter >= 6) {
      _misc_counter = 0;
      bool gale_detected = _SpotPlayer();
      if (gale_detected) {
        _GoToState(WRECKER_STATE.ALERTED);
        return;
      }
      
      // localScale.x < 0 is the facing-right case of _SetFacing, so the scan looks the way the
      // enemy walks.
      LOOK_AHEAD_TYPE look_result = _ScanEnvironment(_transform.localScale.x < 0f);
      if (look_result == LOOK_AHEAD_TYPE.LIFTABLE) {
        _GoToState(WRECKER_STATE.CLEAR_LIFTABLES);
        return;
      } else if (look_result == LOOK_AHEAD_TYPE.NO_OBSTACLE) {
        // stop pacing forward after a while
        if (_wait_time > 3f) {
          _GoToState(WRECKER_STATE.IDLE);
        }
        return;
      } else if (look_result == LOOK_AHEAD_TYPE.CHASM || look_result == LOOK_AHEAD_TYPE.HIGH_WALL) {
        _GoToState(WRECKER_STATE.TURN_AROUND);
        return;
      } else if (look_result == LOOK_AHEAD_TYPE.SMALL_WALL) {
        _GoToState(WRECKER_STATE.JUMP_FORWARD);
        return;
      }
    }
  }
  
  void _STATE_JumpForward() {
    // Friction
    if (_mover2.collision_info.below) {
      _velocity.x *= 0.85f;
    }
    // airborne grounded timer
    if (_wait_time > 0.5f) {
      if (_mover2.collision_info.below) {
        _GoToState(WRECKER_STATE.IDLE);
      }
    }
  }
  
  /// <summary>
  /// Tick cadence while disabled: air smoke every 10 ticks, head smoke every 25, and a sound every
  /// 51. Head smoke turns from black to white after 6.5 s. The screen shake stops after 7.5 s as a
  /// cue that recovery is near.
  /// </summary>
  void _STATE_EmpDisabled() {
    _misc_counter++;
    // AIR SMOKE
    if (_misc_counter % 10 == 0) {
      PT2.p_g.NEWTYPE_GraphicBurst(true, 15, GL.M_GetLocationWithDevi(_transform.position, Vector2.one), Color.white, 1f, Random.value * 360f, 0.2f, 0.1f);
    }
    // HEAD SMOKE
    if (_misc_counter % 25 == 0) {
      _HeadSmoke(_wait_time > 6.5f ? GL.white_color : GL.black_color);
    }
    // OTHER EFFECTS
    if (_misc_counter > 50) {
      // Resets to 1, not 0, so the next loop is 50 ticks long and the modulo checks stay aligned.
      _misc_counter = 1;
      PT2.sound_g.PlayCommonSfx(90, _transform.position, 1f, 0.3f, 0.8f, 0f);
      if (_wait_time < 7.5f) {
        PT2.juicer.J_ShakeZero(_sprite.transform, 1f, 0.03125f, LeanTweenType.linear);
      }
    }
    // RECOVER
    if (_wait_time > 8f) {
      _HeadSmoke(GL.white_color);
      PT2.sound_g.PlayUncommonSfx("wrecker_power_up", _transform.position, 1f, 0.35f, 1f, 0f);
      PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.5f, 0.075f, 2, 0, true, LeanTweenType.linear);
      _GoToState(WRECKER_STATE.AGGRO_IDLE, -0.5f);
    }
  }
  
  /// <summary>
  /// Fade ending: invisible and recycled at 10 s.
  /// </summary>
  void _STATE_DyingFade() {
    hp++;
    // Smoke
    if (_misc_counter2 > 20) {
      _misc_counter2 = 0;
      _EmitDeathSmoke();
    }
    if (_wait_time > 8f) {
      // Alpha runs linearly from 1 to 0 between 8 s and 10 s. Example: at 9 s, alpha = (10 - 9) /
      // 2 = 0.5.
      float new_alpha = (10f - _wait_time) / 2;
      _sprite.color = new Color(1f, 1f, 1f, new_alpha);
      if (_wait_time >= 10f) {
        gameObject.Recycle();
        return;
      }
    }
  }
  
  /// <summary>
  /// Countdown in phases keyed on _wait_time. From 3.5 s, smoke every 21 ticks and a beep every 20.
  /// From 6.5 s, smoke twice as often, a beep every 10 and one red flash. From 8 s, smoke three
  /// times as often, a beep every 5, and one shake and flash. After 9 s it explodes. Before 3.5 s
  /// nothing accumulates, so there is no smoke.
  /// </summary>
  void _STATE_DyingExplode() {
    hp++;
    // Smoke
    if (_misc_counter2 > 20) {
      _misc_counter2 = 0;
      _EmitDeathSmoke();
    }
    // Explosion step: effects, debris pieces, a chain of trailing smoke, three loot drops, then
    // recycle.
    if (_wait_time > 9f) {
      _ExplosionFX();
      _BreakIntoPieces(new Vector2(0f, 8f));
      // Cleared so _EmitSmokePostDeath counts its emissions from 1.
      _misc_counter = 0;
      _EmitSmokePostDeath();
      // The three drops stack at heights 0, 1.5 and 3, with x jitter of 0.35, shifted 1.5 toward
      // the facing side.
      PT2.item_gen.DropLoot(new Vector3(_transform.position.x + (_transform.localScale.x < 0f ? 1.5f : -1.5f), _transform.position.y, 0f), "P1_WRECKER", true);
      PT2.item_gen.DropLoot(new Vector3(_transform.position.x - 0.35f + (_transform.localScale.x < 0f ? 1.5f : -1.5f), _transform.position.y + 1.5f, 0f), "P1_WRECKER", true);
      PT2.item_gen.DropLoot(new Vector3(_transform.position.x + 0.35f + (_transform.localScale.x < 0f ? 1.5f : -1.5f), _transform.position.y + 3f, 0f), "P1_WRECKER", true);
      gameObject.Recycle();
      return;
    } else if (_wait_time > 8f) {
      _misc_counter2 += 3;
      if (_misc_counter == 1) {
        _misc_counter = 2;
        PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 1f, 0.0625f, 0, false, LeanTweenType.linear);
        PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.red, Color.white, 1f, 4, LeanTweenType.linear);
      }
      if (hp % 5 == 0) {
        PT2.sound_g.PlayGlobalUncommonSfx("p1_beep", 1f, 1f, 2);
      }
    } else if (_wait_time > 6.5f) {
      _misc_counter2 += 2;
      if (_misc_counter == 0) {
        _misc_counter = 1;
        PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.red, Color.white, 1.5f, 6, LeanTweenType.linear);
      }
      if (hp % 10 == 0) {
        PT2.sound_g.PlayGlobalUncommonSfx("p1_beep", 1f, 1f, 2);
      }
    } else if (_wait_time > 3.5f) {
      _misc_counter2++;
      if (hp % 20 == 0) {
        PT2.sound_g.PlayGlobalUncommonSfx("p1_beep", 1f, 1f, 2);
      }
    }
  }
  
  /// <summary>
  /// Applies ground friction, then after 0.5 s either picks an attack or, when out of aggro, shows
  /// a question mark and goes back to IDLE.
  /// </summary>
  void _STATE_AggroIdle() {
    // Friction
    if (_mover2.collision_info.below) {
      _velocity.x *= 0.85f;
    }
    // time to leave
    if (_wait_time > 0.5f) {
      if (_relentless || _aggroed_count > 0) {
        _ChooseNextAttack();
      } else {
        PT2.item_gen.DisplaySymbol(new Vector3(_transform.position.x, _transform.position.y + 1f, 0f), DamageNumberLogic.SYMBOL.QUESTION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED).MOD_SetGoalScaleSize(1.25f);
        PT2.sound_g.PlayUncommonSfx("wrecker_noise_alert", _transform.position, 1f, 0.2f, 1.1f, 0f);
        _GoToState(WRECKER_STATE.IDLE);
      }
    }
  }
  
  /// <summary>
  /// Holds animation 4 for 1 s, then returns to idle.
  /// </summary>
  void _STATE_ClearLiftables() {
    if (_wait_time > 1f) {
      _GoToState(WRECKER_STATE.IDLE);
    }
  }
  
  /// <summary>
  /// Alternates by tick. Even ticks check for the player within 3 units and slap as soon as they
  /// are close. Odd ticks scan terrain and hop 12 up over a small wall. The lunge is cut off at 1.5
  /// s whether or not the player is reached.
  /// </summary>
  void _STATE_SlapAttack1() {
    _misc_counter++;
    if (_misc_counter % 2 == 0) {
      bool ready_for_aim = _SpotPlayer(3f);
      if (ready_for_aim) {
        _GoToState(WRECKER_STATE.AGGRO_SLAP_ATK_2);
        return;
      }
    } else {
      LOOK_AHEAD_TYPE look_result = _ScanEnvironment(_transform.localScale.x < 0f);
      if (look_result == LOOK_AHEAD_TYPE.SMALL_WALL) {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.25f, _transform.position.y - 1.75f, 0f), -1, Vector2.one, DIRECTION.LEFT, GL.white_color);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.25f, _transform.position.y - 1.75f, 0f), -1, Vector2.one, DIRECTION.RIGHT, GL.white_color);
        _velocity.y = 12f;
      }
    }
    // also, within time limit
    if (_wait_time > 1.5f) {
      _GoToState(WRECKER_STATE.AGGRO_SLAP_ATK_2);
    }
  }
  
  /// <summary>
  /// The backhand itself is fired by the "backhand_atk" event; this state only times out after 1 s.
  /// </summary>
  void _STATE_SlapAttack2() {
    // timer to exit
    if (_wait_time > 1f) {
      _GoToState(WRECKER_STATE.AGGRO_IDLE);
    }
  }
  
  /// <summary>
  /// Firing happens on the "gun_smoke" and "fire_gun" events during this 1.375 s window.
  /// </summary>
  void _STATE_ShotgunFire() {
    if (_wait_time > 1.375f) {
      _GoToState(WRECKER_STATE.AGGRO_IDLE);
    }
  }
  
  /// <summary>
  /// Shares the shotgun animation and events; StateFn decides that "fire_gun" throws a grenade
  /// instead.
  /// </summary>
  void _STATE_EmpGrenadeFire() {
    if (_wait_time > 2f) {
      _GoToState(WRECKER_STATE.AGGRO_IDLE);
    }
  }
  
  /// <summary>
  /// The jump itself comes from the "crash_jump" event. This state only decides when the landing
  /// has happened.
  /// </summary>
  void _STATE_JumpCrash1() {
    // Advance to the next phase automatically when timer finishes
    if (_wait_time > 1f) {
      // After 1 s, any ground contact counts as the landing.
      if (_mover2.collision_info.below) {
        _GoToState(WRECKER_STATE.AGGRO_JUMP_CRASH_2);
        return;
      }
    }
    // detect landings with intelligent raycasting
    if (_velocity.y < 0) {
      RaycastHit2D landing_ray = GL.C_CastMultiRays(GL.C_GetBoxCorner(_platbox, false, false), GL.C_GetBoxCorner(_platbox, true, false), new Vector2(0f, -0.750f), GL.mask_GROUND_LIFTABLE, 4);
      if (landing_ray) {
        _GoToState(WRECKER_STATE.AGGRO_JUMP_CRASH_2);
        return;
      }
    } else {
      _misc_counter++;
      if (_misc_counter % 5 == 0) {
        bool is_left = _transform.localScale.x < 0f;
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + (is_left ? -1.5f : 1.5f), _transform.position.y - 0.75f, 0f), -1, new Vector2(0.7f, 0.7f), is_left ? DIRECTION.LEFT : DIRECTION.RIGHT, "ffffff");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x , _transform.position.y - 1.5f, 0f), -1, new Vector2(0.7f, 0.7f), is_left ? DIRECTION.LEFT : DIRECTION.RIGHT, "ffffff");
      }
    }
    // Finally
    if (_wait_time > 10f) {
      _GoToState(WRECKER_STATE.AGGRO_IDLE);
    }
  }
  
  /// <summary>
  /// Recovery time after the crash: 3 s before the next attack choice.
  /// </summary>
  void _STATE_JumpCrash2() {
    // timer to exit
    if (_wait_time > 3f) {
      _GoToState(WRECKER_STATE.AGGRO_IDLE);
    }
  }
  
  /// <summary>
  /// A dash toward the facing side that grabs the first player or liftable inside a box ahead of
  /// it. It ends after 1.25 s even when nothing is caught.
  /// </summary>
  void _STATE_DashGrab() {
    _misc_counter++;
    bool is_left = _transform.localScale.x < 0f;
    if (_misc_counter % 5 == 0) {
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + (is_left ? -1.5f : 1.5f), _transform.position.y - 0.75f, 0f), -1, new Vector2(0.7f, 0.7f), is_left ? DIRECTION.LEFT : DIRECTION.RIGHT, "ffffff");
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x , _transform.position.y - 1.5f, 0f), -1, new Vector2(0.7f, 0.7f), is_left ? DIRECTION.LEFT : DIRECTION.RIGHT, "ffffff");
    }
    // Grab area from 1.5 to 3.5 units ahead and from 1.5 above to 0.75 below centre, mirrored by
    // facing: positive x when localScale.x is negative.
    Vector2 grab_box_point_a = new Vector2(_transform.position.x + (is_left ? 1.5f : -1.5f), _transform.position.y + 1.5f);
    Vector2 grab_box_point_b = new Vector2(_transform.position.x + (is_left ? 3.5f : -3.5f), _transform.position.y - 0.75f);
    // decellerate upon impact
    if (_misc_counter2 != 0) {
      _velocity.x *= 0.90f;
    }
    // intelligent box cast to check for grabbable objects
    if (_misc_counter % 2 == 0) {
      Collider2D grab_collider_reference = Physics2D.OverlapArea(grab_box_point_a, grab_box_point_b, GL.mask_PLAYER_LIFTABLE);
      if (grab_collider_reference) {
        _grabbed_entity_is_player = grab_collider_reference.gameObject.layer == GL.num_layer_PLAYER;
        // Special case: cancel if player is uncatchable, do not update the timer
        if (_grabbed_entity_is_player && PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COMBO_DEVOURED)) {
          _grabbed_entity_is_player = false;
          // Returns before _grabbed_entity is set, so a player who cannot be caught is not held
          // and the dash continues.
          return;
        }
        _grabbed_entity = grab_collider_reference.transform;
        _GoToState(WRECKER_STATE.AGGRO_GRAB_N_THROW);
      }
    } else {
      // look for pits and walls, if we hit any then jump
      LOOK_AHEAD_TYPE look_result = _ScanEnvironment(_transform.localScale.x < 0f);
      if (look_result == LOOK_AHEAD_TYPE.SMALL_WALL) {
        // Hop over knee-high walls mid-dash.
        _velocity.y = 12f;
      }
    }
    // Timeout when nothing was grabbed.
    if (_wait_time > 1.25f) {
      _GoToState(WRECKER_STATE.AGGRO_IDLE);
    }
  }
  
  /// <summary>
  /// Slides to a stop, then returns to AGGRO_IDLE after 1.625 s.
  /// </summary>
  void _STATE_GrabAndThrow() {
    // Support function: friction on the ground
    if (_velocity.x != 0f) {
      _velocity.x *= 0.9f;
      // Snaps to zero below 0.25 so the slide ends instead of decaying forever.
      if (Mathf.Abs(_velocity.x) < 2.5f * 0.1f) {
        _velocity.x = 0f;
      }
    }
    // end the throw after the appropriate amount of time.
    if (_wait_time > 1.625f) {
      _GoToState(WRECKER_STATE.AGGRO_IDLE);
    }
  }
  
	/// <summary>
	/// A negative x scale is facing right and a positive one is facing left, both at magnitude
	/// 1.25. With override_face_player set, face_right is ignored and the enemy turns toward the
	/// player's x.
	/// </summary>
	void _SetFacing(bool face_right, bool override_face_player = false) {
    if (override_face_player) {
      face_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;
    }
		_transform.localScale = new Vector3(face_right ? -1.25f : 1.25f, 1.25f, 1f);
	}
  
  // Fires a line point in the direction the player is facing ahead of the player by look_ahead_x.
  // Returns whether theres no platform ahead, an obstacle in front, no part of the platform underneath the line_y, or all are clear.
  LOOK_AHEAD_TYPE _ScanEnvironment(bool look_right, float look_ahead_x = 2f) {
    Vector2 platform_finder_point;
    Vector2 front_line_start_point;
    Vector2 front_line_end_point;
    Vector2 head_height_point;
    // Four probe points at the same x, look_ahead_x toward the look direction, at heights +0.25,
    // -1.25, -2 and -3 from centre.
    if (look_right) {
      platform_finder_point = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y + 0.25f);
      front_line_start_point = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 1.25f);
      front_line_end_point = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 2f);
      head_height_point = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 3f);
    } else {
      platform_finder_point = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y + 0.25f);
      front_line_start_point = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 1.25f);
      front_line_end_point = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 2f);
      head_height_point = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 3f);
    }
    // Each probe only tests whether a ground or liftable collider covers that point. The -1.25
    // probe keeps its collider so its layer can be read.
    bool platform_detection = Physics2D.OverlapPoint(platform_finder_point, GL.mask_GROUND_LIFTABLE);
    Collider2D front_obstacle_detection = Physics2D.OverlapPoint(front_line_start_point, GL.mask_GROUND_LIFTABLE);
    bool front_end_detection = Physics2D.OverlapPoint(front_line_end_point, GL.mask_GROUND_LIFTABLE);
    bool head_height_detection = Physics2D.OverlapPoint(head_height_point, GL.mask_GROUND_LIFTABLE);
    // A liftable at knee height takes priority over every terrain case.
    if (front_obstacle_detection && front_obstacle_detection.gameObject.layer == GL.num_layer_LIFTABLE) {
      return LOOK_AHEAD_TYPE.LIFTABLE;
    }
    // Clear at +0.25 and -1.25 with ground at -2 is normal floor ahead.
    if (!platform_detection && !front_obstacle_detection && front_end_detection) {
      return LOOK_AHEAD_TYPE.NO_OBSTACLE;
    }
    // Blocked both at +0.25 and at knee height is a wall too tall to hop.
    if (platform_detection && front_obstacle_detection) {
      return LOOK_AHEAD_TYPE.HIGH_WALL;
    }
    // Blocked only at knee height is a step low enough for a 12 or 13 unit hop.
    if (!platform_detection && front_obstacle_detection) {
      return LOOK_AHEAD_TYPE.SMALL_WALL;
    }
    // No ground at -2 or -3 is a drop, unless a one-way platform crosses the segment from -1.25 to
    // -2.
    if (!head_height_detection && !front_end_detection) {
      // Special case: mask_OWP endures this command, even though it is an obstacle
      if (Physics2D.Linecast(front_line_start_point, front_line_end_point, GL.mask_OWP)) {
        return LOOK_AHEAD_TYPE.NO_OBSTACLE;
      } else {
        return LOOK_AHEAD_TYPE.CHASM;
      }
    }
    return LOOK_AHEAD_TYPE.NO_OBSTACLE;
  }
  
  /// <summary>
  /// Three clouds around the head, in the given colour; used as attack and recovery cues.
  /// </summary>
  void _HeadSmoke(string color_string) {
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y + 2.25f, 0f), -1, 0.7f * Vector2.one, DIRECTION.UP, color_string);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.5f, _transform.position.y + 1.5f, 0f), -1, 0.7f * Vector2.one, DIRECTION.UP, color_string);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.5f, _transform.position.y + 1.5f, 0f), -1, 0.7f * Vector2.one, DIRECTION.UP, color_string);
  }
  
  /// <summary>
  /// True if the player is inside a sight box view_distance long and 3 tall on the facing side, or
  /// on the other side when reverse_direction is set. Unless require_line_of_sight is false, any
  /// ground or liftable between them blocks the result.
  /// </summary>
  bool _SpotPlayer(float view_distance = 12f, bool reverse_direction = false, bool require_line_of_sight = true) {
    bool is_left = _transform.localScale.x < 0f;
    // this function is typically used to spot the player, I just made it possible to search in the opposite direction
    if (reverse_direction) {
      is_left = !is_left;
    }
    // is_left is true when localScale.x is negative, which is facing right, and the box then
    // points right, so it always extends along the facing side.
    Collider2D col_ref = GL.E_SightBox(_transform.position, new Vector2(view_distance, 3f), is_left ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER);
    if (col_ref != null) {
      if (require_line_of_sight) {
        // The line runs from 1 unit above centre to the player's transform.
        RaycastHit2D hit_cast = Physics2D.Linecast(_transform.position + Vector3.up, col_ref.transform.position, GL.mask_GROUND_LIFTABLE);
        if (hit_cast) {
          return false;
        } else {
          return true;
        }
      } else {
        return true;
      }
    } else {
      return false;
    }
  }
  
  /// <summary>
  /// Weighted random pick from the attack pool, skewed by the player's distance. Each call spends
  /// one aggro count and one unit of the chosen attack's pool, then calls _GoToState for that
  /// attack.
  /// </summary>
  void _ChooseNextAttack() {
    _aggroed_count -= 1;
    
    // Refresh pool
    int total_actions = _num_backhand_slap + _num_dash_grab + _num_laser_shot + _num_shoot_emp + _num_crash_jump;
    // Refills the whole pool once every attack is spent, so the sequence repeats in rounds of six
    // picks.
    if (total_actions <= 0) {
      _num_backhand_slap = 1;
      _num_dash_grab = 2;
      _num_laser_shot = 1;
      _num_shoot_emp = 1;
      _num_crash_jump = 1;
    }
    
    // Choose Next Attack
    float weight_slap = 10f;
    float weight_grab = 10f;
    float weight_laser = 70f;
    float weight_emp = 70;
    float weight_crash = 10;
    Vector3 current_position = PT2.gale_script.GetTransform().position;
    // True when the player is on the side opposite the facing. Passed as reverse_direction, it
    // points both sight boxes toward the player whichever way the enemy faces.
    bool wrecker_sees_player_to_the_right = current_position.x > _transform.position.x && _transform.localScale.x > 0f || current_position.x < _transform.position.x && _transform.localScale.x < 0f;
    bool gale_is_ontop = false;
    // Within 3.25 units, with walls ignored, the slap dominates and the EMP weight drops to 10.
    if (_SpotPlayer(3.25f, wrecker_sees_player_to_the_right, false)) {
      gale_is_ontop = true;
      _aggroed_count = 6;
      weight_slap += 100;
      weight_emp = 10f;
    }
    // Within 10 units, grab and crash gain 100 each and aggro is refreshed, so the enemy does not
    // give up while the player stays near.
    if (_SpotPlayer(10f, wrecker_sees_player_to_the_right, false)) {
      // lets go ahead and keep the wrecker stuck on peak aggro chase mode.
      _aggroed_count = 6;
      // Shortly after the shared EMP time, the grab gains 300 more, and a grab is put back in the
      // pool if none is left.
      bool emp_was_activated_recently = Time.time - PREV_GALE_EMP_SHOCK_TIME < 7f;
      if (emp_was_activated_recently) {
        if (_num_dash_grab < 1) {
          _num_dash_grab = 1;
        }
        weight_grab += 300f;
      }
      weight_grab += 100f;
      weight_crash += 100f;
    }
    // Spent attacks are zeroed only after the distance bonuses, so a bonus cannot revive an empty
    // pool.
    if (_num_backhand_slap == 0) {
      weight_slap = 0;
    }
    if (_num_dash_grab == 0) {
      weight_grab = 0;
    }
    if (_num_laser_shot == 0) {
      weight_laser = 0;
    }
    if (_num_shoot_emp == 0) {
      weight_emp = 0;
    }
    if (_num_crash_jump == 0) {
      weight_crash = 0;
    }
    float max_weight = weight_slap + weight_grab + weight_laser + weight_emp + weight_crash;
    // Roulette over cumulative bands in a fixed order: slap, grab, laser, emp, crash. Crash takes
    // whatever is left past the other four.
    float chosen_weight = Random.value * max_weight;
    if (chosen_weight < weight_slap) {
      _num_backhand_slap--;
      // When the player is right on top, the slap skips the approaching lunge and swings at once.
      if (gale_is_ontop) {
        _GoToState(WRECKER_STATE.AGGRO_SLAP_ATK_2);
      } else {
        _GoToState(WRECKER_STATE.AGGRO_SLAP_ATK_1);
      }
    } else if (chosen_weight < weight_slap + weight_grab) {
      _num_dash_grab--;
      _GoToState(WRECKER_STATE.AGGRO_DASH_GRAB);
    } else if (chosen_weight < weight_slap + weight_grab + weight_laser) {
      _num_laser_shot--;
      _GoToState(WRECKER_STATE.AGGRO_SHOTGUN_FIRE);
    } else if (chosen_weight < weight_slap + weight_grab + weight_laser + weight_emp) {
      _num_shoot_emp--;
      _GoToState(WRECKER_STATE.AGGRO_EMP_FIRE);
    } else {
      _num_crash_jump--;
      _GoToState(WRECKER_STATE.AGGRO_JUMP_CRASH_1);
    }
  }
  
	/// <summary>
	/// Bounces the jumper 4 units away from the enemy's centre and 7 up, and wakes the enemy if it
	/// is not aggroed. Standby, with StateFn null, stays asleep.
	/// </summary>
	public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity) {
    PT2.sound_g.PlayGlobalCommonSfx(148, 0.4f, GL.M_RandomPitch(1f, 0.1f));
    velocity.x = bouncer_transform.position.x > _transform.position.x ? 4f : -4f;
    velocity.y = 7.0f;
    if (_aggroed_count <= 0 && StateFn != null) {
      _GoToState(WRECKER_STATE.ALERTED);
    }
		return GALE_JUMP_RXN.BOUNCE_FREE_LIMITED;
	}
	
  public void InformAttackResult(Hurtbox.AttackResult attack_result) {
    
	}
	
	/// <summary>
	/// Applies damage, updates the bar, and returns true only on the killing hit.
	/// </summary>
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) {
    // Order matters: the +5 for hitting a disabled enemy is added before the x5 electric
    // multiplier. Example: an electric hit of 4 on a disabled enemy deals (4 + 5) x 5 = 45; on an
    // active one it deals 20.
    if (StateFn == _STATE_EmpDisabled) {
      attack_result.final_damage_transferred += 5;
    }
    bool is_emp_attack = attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.ELECTRIC);
    if (is_emp_attack) {
      attack_result.final_damage_transferred *= 5;
      PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
    } else {
      PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
    }
    hp -= attack_result.final_damage_transferred;
    // The bar exists only after "start_battle" with a lifebar option.
    if (_my_health_bar != null) {
      _my_health_bar.UpdateHealth(hp, max_hp, true);
    }
    // On death, anything held is released, the bar closes, the defeat is written to the save file,
    // and the looping sound is returned before DYING starts.
    if (hp <= 0) {
      if (_grabbed_entity != null) {
        InformStringEvent("dropped");
      }
      if (_my_health_bar != null) {
        _my_health_bar.Exit(); // Exit the health bar
        _my_health_bar = null;
      }
      PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
      PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0, false);
      PT2.sound_g.PlayUncommonSfx("wrecker_noise_alert", _transform.position, 1f, 0.0f, 0.65f, 0f);
      PT2.sound_g.PlayUncommonSfx("p1_zombot_shutoff", _transform.position, 1f, 0.2f, 0.75f, 0f);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.one, DIRECTION.UP, "325664");
      // Nulled so nothing plays through the released object afterwards.
      _my_looping_audio.Release(); // Give back the looping sound asset
      _my_looping_audio = null;
      _GoToState(WRECKER_STATE.DYING);
      return true;
    } else {
      // Heavy knock-back, magnitude 10 or more, gets a bigger wobble and debris.
      if (attack_result.knock_back.magnitude >= 10f) {
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.15f, 0.25f, 2, LeanTweenType.linear);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.one, DIRECTION.UP, "325664");
      } else {
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.075f, 0.25f, 2, LeanTweenType.linear);
      }
      // An electric hit restarts EMP_DISABLED even if the enemy is already disabled, so repeated
      // shocks extend the stun. A normal hit only alerts an enemy that is not aggroed.
      if (is_emp_attack) {
        _GoToState(WRECKER_STATE.EMP_DISABLED);
      } else if (_aggroed_count <= 0) {
        _GoToState(WRECKER_STATE.ALERTED);
      }
    }
    return false;
	}
  
  /// <summary>
  /// Dispatcher for named animation events. Unknown names throw, so every event on the enemy's
  /// animations must have a case here.
  /// </summary>
  public void InformStringEvent(string message) {
    bool is_left = _transform.localScale.x < 0f;
    switch (message) {
    // Ends TURN_AROUND by flipping the scale to the other side.
    case "turned":
      _SetFacing(_transform.localScale.x > 0f);
      _anim.SetInteger(GL.anim, 0);
      break;
    
    case "face_player_to_atk":
      if (_aggroed_count > 0) {
        _SetFacing(false, true);
      }
      break;
    
    // Shared by shotgun and EMP windups; the current StateFn picks laser lines and red smoke, or
    // head smoke only.
    case "gun_smoke":
      _SetFacing(false, true);
      if (StateFn == _STATE_ShotgunFire) {
        _GunSmoke();
        _HeadSmoke(GL.red_color);
      } else {
        _HeadSmoke("00ffff");
      }
      break;
    
    // Same animation for both attacks, so StateFn decides which projectile is spawned.
    case "fire_gun":
      if (StateFn == _STATE_ShotgunFire) {
        _FireShotGun();
      } else {
        _FireGrenade();
      }
      break;
    
    case "backhand_atk":
      PT2.sound_g.PlayUncommonSfx("p1_fat_swing", _transform.position, 1f, 0.35f, 0.9f, 0f);
      // Knock-back toward the facing side, then a 0.1 s hit window on the slap hitbox.
      _hitbox.attack_stats.knock_back_angle = (is_left ? 30f : 150f);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.25f, _transform.position.y - 1.75f, 0f), -1, Vector2.one, DIRECTION.LEFT, GL.white_color);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.25f, _transform.position.y - 1.75f, 0f), -1, Vector2.one, DIRECTION.RIGHT, GL.white_color);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + (is_left ? 2.5f : -2.5f), _transform.position.y - 1.75f, 0f), -1, Vector2.one, is_left ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.white_color);
      _hitbox.Activate(0.1f);
      break;
    
    case "play_idle":
      _anim.SetInteger(GL.anim, 0);
      break;
    
    // Launch at 10.5 units per second toward the facing side. Ghost tag and a ground-and-liftable
    // collision rule let the dash pass through things it would otherwise stop on, until
    // "dash_stop" or a grab restores them.
    case "dash_grab":
      if (is_left) {
        _velocity.x = 3.50f * 3f;
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.5f, _transform.position.y, 0f), -1, new Vector2(0.7f, 0.7f), DIRECTION.LEFT, GL.white_color);
      } else {
        _velocity.x = -3.50f * 3f;
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.5f, _transform.position.y, 0f), -1, new Vector2(0.7f, 0.7f), DIRECTION.RIGHT, GL.white_color);
      }
      PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.8f, 0.15f, 2, 1, true, LeanTweenType.linear);
      LeanTween.rotateZ(_sprite.gameObject, 5f, 0.4f);
      LeanTween.rotateZ(_sprite.gameObject, 0f, 0.4f).setDelay(0.4f);
      _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_AND_LIFTABLE);
      gameObject.tag = GL.tag_enemy_ghost;
      break;
    
    // Starts the braking in _STATE_DashGrab and restores solid collision.
    case "dash_stop":
      _misc_counter2 = 1;
      gameObject.tag = GL.tag_enemy_wall;
      _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE_AND_OWP);
      break;
    
    // The "9a" to "9g" events each snap the held object to one fixed pose of the throw animation,
    // mirrored by facing, and refresh the camera when the player is held.
    case "9a": // drop/throw grabbed object 0
      if (_grabbed_entity == null) {
        break;
      }
      _grabbed_entity.position = new Vector3(_transform.position.x + (is_left ? 2.5f : -2.5f), _transform.position.y - (5f/16f), 0f);
      if (_grabbed_entity_is_player) {
        PT2.camera_control.RefindGale();
      }
      break;
    
    case "9b": // drop/throw grabbed object 1
      if (_grabbed_entity == null) {
        break;
      }
      _grabbed_entity.position = new Vector3(_transform.position.x + (is_left ? 1.71875f : -1.71875f), _transform.position.y - (5f/16f), 0f);
      if (_grabbed_entity_is_player) {
        PT2.camera_control.RefindGale();
      }
      break;
    
    case "9c": // drop/throw grabbed object 2
      if (_grabbed_entity == null) {
        break;
      }
      _grabbed_entity.position = new Vector3(_transform.position.x + (is_left ? 1.640625f : -1.640625f), _transform.position.y - (5f/16f), 0f);
      if (_grabbed_entity_is_player) {
        PT2.camera_control.RefindGale();
      }
      break;
    
    case "9d": // drop/throw grabbed object 3
      if (_grabbed_entity == null) {
        break;
      }
      _grabbed_entity.position = new Vector3(_transform.position.x + (is_left ? 1.953125f : -1.953125f), _transform.position.y + 1.953125f, 0f);
      if (_grabbed_entity_is_player) {
        PT2.camera_control.RefindGale();
      }
      break;
    
    case "9e": // drop/throw grabbed object 4
      if (_grabbed_entity == null) {
        break;
      }
      _grabbed_entity.position = new Vector3(_transform.position.x, _transform.position.y + 2.57812f, 0f);
      if (_grabbed_entity_is_player) {
        PT2.camera_control.RefindGale();
      }
      break;
    
    case "9f": // drop/throw grabbed object 5
      if (_grabbed_entity == null) {
        break;
      }
      _grabbed_entity.position = new Vector3(_transform.position.x + (is_left ? -0.625f : 0.625f), _transform.position.y + 2.5f, 0f);
      if (_grabbed_entity_is_player) {
        PT2.camera_control.RefindGale();
      }
      break;
    
    case "9g": // drop/throw grabbed object 6
      if (_grabbed_entity == null) {
        break;
      }
      _grabbed_entity.position = new Vector3(_transform.position.x + (is_left ? -1.015625f : 1.015625f), _transform.position.y + 2.578125f, 0f);
      if (_grabbed_entity_is_player) {
        PT2.camera_control.RefindGale();
      }
      break;
    
    // Sets launch speed, then goes ghost for the flight. AGGRO_JUMP_CRASH_2 restores the solid
    // setup on landing.
    case "crash_jump":
      PT2.sound_g.PlayUncommonSfx("wrecker_jump", _transform.position, 1f, 0.2f, 1f, 0f);
      _SetCrashJumpSpeed();
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.25f, _transform.position.y - 1.75f, 0f), -1, Vector2.one, DIRECTION.LEFT, GL.white_color);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.25f, _transform.position.y - 1.75f, 0f), -1, Vector2.one, DIRECTION.RIGHT, GL.white_color);
      _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_AND_LIFTABLE);
      gameObject.tag = GL.tag_enemy_ghost;
      break;
    
    // Restores the full standing box after a crouch and unsticks the player in case the larger box
    // now overlaps them.
    case "stood_up":
      _platbox.size = new Vector2(1.875f, 2.875f);
      _platbox.offset = Vector2.zero;
      PT2.gale_script.SendGaleCommand(GALE_CMD.UNSTICK_ENEMY_COLLISIONS);
      break;
    
    case "servo":
      PT2.sound_g.PlayUncommonSfx("wrecker_servo", _transform.position, 1f, 0.35f, 1.05f, 0f);
      break;
    
    // Both release the held object at 3.125 ahead and 1.797 up. "throw" also marks a box as thrown
    // hard and adds a damaging hitbox where the object lands.
    case "dropped":
    case "throw":
      if (_grabbed_entity == null) {
        break;
      }
      _grabbed_entity.position = new Vector3(_transform.position.x + (is_left ? 3.125f : -3.125f), _transform.position.y + (28.75f/16f), 0f);
      if (_grabbed_entity_is_player) {
        PT2.camera_control.RefindGale();
        PT2.gale_script.SendGaleCommand(GALE_CMD.UNCOMBOED_SPAT_OUT);
      } else {
        BoxLogic other_box = _grabbed_entity.GetComponent<BoxLogic>();
        other_box._rb.isKinematic = false;
        if (message == "throw") {
          other_box.thrown_with_great_force = true;
        }
      }
      // Throw damage goes toward the facing side (350 or 190 degrees). The hitbox grows from 1x1
      // to 4x4 when the release point sits inside ground.
      if (message == "throw") {
        DB.t_temp_attack_stat = DB.AT_map["p1_wrecker_throw"];
        DB.t_temp_attack_stat.knock_back_angle = is_left ? 350f : 190f;
        bool am_inside_ground = Physics2D.OverlapPoint(_grabbed_entity.position, GL.mask_GROUND);
        if (am_inside_ground) {
          PT2.item_gen.BorrowHitbox(0.1f, true, _grabbed_entity.position, new Vector2(4f, 4f), DB.t_temp_attack_stat, null, Hitbox.TEAM_ORIENTATION.ENEMY);
        } else {
          PT2.item_gen.BorrowHitbox(0.1f, true, _grabbed_entity.position, Vector2.one, DB.t_temp_attack_stat, null, Hitbox.TEAM_ORIENTATION.ENEMY);
        }
      }
      // Cleared so later "9x" or "dropped" events do nothing.
      _grabbed_entity = null;
      break;
    
    case "fall_knees":
      PT2.camera_control.ActionShake(0.4f, 0.03125f, 2, 0, false);
      PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.65f, 0.0625f, 0, false, LeanTweenType.linear);
      PT2.sound_g.PlayUncommonSfx("wrecker_fall", _transform.position, 1f, 0.2f, 1f, 0f);
      break;
    
    // Moves the box to match the fallen body, with particles shifted 1.875 toward the facing side.
    case "fall_body":
      _platbox.offset = new Vector2(-1.125f, -1.3125f);
      PT2.camera_control.ActionShake(0.5f, 0.0625f, 2, 0, false);
      // aim particles
      float x_weird_offset = (is_left ? 1.875f : -1.875f);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 2.5f + x_weird_offset, _transform.position.y - 1.5f, 0f), 1, Vector2.one, DIRECTION.UP);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + x_weird_offset, _transform.position.y - 1.5f, 0f), 1, Vector2.one, DIRECTION.UP);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 2.5f + x_weird_offset, _transform.position.y - 1.5f, 0f), 1, Vector2.one, DIRECTION.UP);
      break;
    
    // Wakes a standby enemy: hurtbox on, alert, and an optional health bar.
    case "start_battle":
      _hurtbox.Activate(true, 0f, 0f);
      _GoToState(WRECKER_STATE.ALERTED);
      if (_summon_lifebar != -1) {
        // The float cast keeps the fraction from integer division; for example 150 of 200 gives
        // 0.75 instead of 0.
        _my_health_bar = PT2.item_gen.GetEnemyHealthBar(_summon_lifebar, "ff0000", (float)hp/max_hp, true, false);
      }
      break;
      
    // Thrown for any unhandled event name.
    default:
      throw new System.Exception("");
    }
  }
  
  /// <summary>
  /// Draws the five aim lines of the coming shot, each from 20 units out back to the muzzle. Facing
  /// right, pattern 0 covers 300 to 420 degrees in 30-degree steps and pattern 1 covers 350 to 370
  /// in 5-degree steps; facing left starts at 120 or 170 instead.
  /// </summary>
  void _GunSmoke() {
    bool left = _transform.localScale.x < 0f;
    Vector3 aim_point = new Vector3(_transform.position.x + (left ? 0.84375f : -0.84375f), _transform.position.y + 0.875f, 0f);
    float angle1;
    float jump;
    if (_misc_counter == 0) {
      angle1 = left ? 300f : 120f;
      jump = 30f;
    } else {
      angle1 = left ? 350f : 170f;
      jump = 5f;
    }
    // Same angle formula as _FireShotGun, so the warning lines match the shots.
    for (int i = 0; i < 5; i++) {
      float aim_angle = angle1 + jump * i;
      PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.FADING_LINE, GL.M_GetPointOnCircle(aim_point, 20f, aim_angle), aim_point, GL.red_color);
    }
  }
  
  /// <summary>
  /// Fires five straight lasers at speed 20 along the angles shown by _GunSmoke, from the same
  /// muzzle point.
  /// </summary>
  void _FireShotGun() {
    bool left = _transform.localScale.x < 0f;
    Vector3 aim_point = new Vector3(_transform.position.x + (left ? 0.84375f : -0.84375f), _transform.position.y + 0.875f, 0f);
    // Eyes light up
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, aim_point, 0, Vector2.zero, DIRECTION.NONE, GL.red_color);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, aim_point, 1, Vector2.zero, DIRECTION.NONE, GL.white_color);
    float angle1;
    float jump;
    if (_misc_counter == 0) {
      angle1 = left ? 300f : 120f;
      jump = 30f;
    } else {
      angle1 = left ? 350f : 170f;
      jump = 5f;
    }
    for (int i = 0; i < 5; i++) {
      ProjectileLogic proj_ref = PT2.item_gen.SummonProjectile(aim_point);
      float aim_angle = angle1 + jump * i;
      Vector2 velocity_vector = GL.C_GetVector2FromAngle(aim_angle, 20);
      proj_ref.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_WRECKER_LASER);
      proj_ref.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, velocity_vector, aim_angle, aim_angle, 0f, true);
    }
    PT2.sound_g.PlayUncommonSfx("wrecker_laser_shot", aim_point, 1f, 0.25f, 1f, 0f);
  }
  
  /// <summary>
  /// Spawns one bomb at the muzzle and launches it flat at 10 units per second toward the facing
  /// side, spinning against its direction of travel.
  /// </summary>
  void _FireGrenade() {
    bool left = _transform.localScale.x < 0f;
    Vector3 aim_point = new Vector3(_transform.position.x + (left ? 0.84375f : -0.84375f), _transform.position.y + 0.875f, 0f);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, aim_point, 0, Vector2.zero, DIRECTION.NONE, "00ffff");
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, aim_point, 1, Vector2.zero, DIRECTION.NONE, GL.white_color);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(aim_point.x + (left ? 0.5f : -0.5f), aim_point.y, 0f), -1, 0.7f * Vector2.one, left ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.black_color);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(aim_point.x + (left ? 1.5f : -1.5f), aim_point.y, 0f), -1, 0.7f * Vector2.one, left ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.black_color);
    GameObject summon = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_WRECKER_BOMB, aim_point, DIRECTION.NONE);
    summon.GetComponent<FruitLogic>().Initialize(2, null, null, null, DIRECTION.NONE);
    Rigidbody2D summon_rb = summon.GetComponent<Rigidbody2D>();
    float pseudo_distance = Vector2.Distance(aim_point, PT2.gale_script.GetTransform().position);
    float circ_arc_distance = pseudo_distance / 2 * Mathf.PI;
    // Clamping at 30 leaves a speed of 10 unchanged.
    Vector2 summon_velocity = new Vector2(left ? 10f : -10f, 0f);
    summon_velocity = Vector2.ClampMagnitude(summon_velocity, 30f);
    summon_rb.velocity = summon_velocity;
    summon_rb.angularVelocity = 0f;
    summon_rb.AddTorque(summon_velocity.x > 0f ? -75f : 75f);
    PT2.sound_g.PlayUncommonSfx("wrecker_grenade_launch", aim_point, 1f, 0.25f, 1f, 0f);
  }
  
  /// <summary>
  /// 6x6 neutral hitbox, 2.5 ahead and 2 below, attached to the transform for 0.1 s.
  /// </summary>
  void _ActivateWindHitbox() {
    PT2.item_gen.BorrowHitbox(0.1f, false, _transform.position + new Vector3(_transform.localScale.x < 0f ? 2.5f : -2.5f, -2f, 0f), new Vector2(6f, 6f), DB.AT_map["p1_wrecker_crash_wind"], _transform, Hitbox.TEAM_ORIENTATION.NEUTRAL);
  }
  
  /// <summary>
  /// The jump is always 25 up. Sideways speed is picked at random: half the time it aims at the
  /// player, otherwise it drifts 3 in a fixed world direction.
  /// </summary>
  void _SetCrashJumpSpeed() {
    float crash_x_random_chance = Random.value;
    _velocity.y = 25;
    PT2.camera_control.ActionKick(new Vector2(0f, 0.25f), 0.75f);
    // Aimed case: speed is the horizontal gap minus 1.5, divided by 0.98, toward the facing side,
    // capped at 10. Example: a gap of 8 gives 6.5 / 0.98, about 6.63; a gap of 14 gives about
    // 12.76, scaled to 10. A gap under 1.5 reverses the direction.
    if (crash_x_random_chance < 0.5f) {
      float target_x_displacement = Mathf.Abs(PT2.gale_script.GetTransform().position.x - _transform.position.x) - 1.5f;
      _velocity.x = _transform.localScale.x < 0f ? 1 : -1;
      _velocity.x *= target_x_displacement / (1f * 0.98f); // because of friction
      // I dont know why this solution works when a math solution doesnt
      if (Mathf.Abs(_velocity.x) > 10f) {
        _velocity.x *= Mathf.Abs(10f / _velocity.x);
      }
    } else if (crash_x_random_chance < 0.75f) {
      _velocity.x = 3f;
    } else {
      _velocity.x = -3f;
    }
  }
  
  // results in wrecker noise
  void _PlayWreckerNoise() {
    // One roll picks both whether to play and which clip.
    float rng = Random.value;
    if (rng > 0.75f) {
      // no sound today
      return;
    }
    // Below 0.25 plays clip 1, up to 0.5 clip 2, up to 0.75 clip 3, so each has a 25 percent
    // chance.
    string clip_name = rng < 0.25f ? "wrecker_noise1" : rng < 0.5f ? "wrecker_noise2" : "wrecker_noise3";
    PT2.sound_g.PlayUncommonSfx(clip_name, _transform.position, 1f, 0.2f, GL.M_RandomPitch(1f, 0.1f));
  }
  
  /// <summary>
  /// Reschedules itself through delayed calls until the counter reaches 30, giving 29 puffs. Gaps
  /// are 0.1 s for counts 1 to 9, 0.2 s for 10 to 19 and 0.3 s for 20 to 29.
  /// </summary>
  void _EmitSmokePostDeath() {
    _misc_counter++;
    if (_misc_counter < 30) {
      _EmitDeathSmoke();
      float send_delay;
      if (_misc_counter < 20) {
        send_delay = _misc_counter < 10 ? 0.1f : 0.2f;
      } else {
        send_delay = 0.3f;
      }
      LeanTween.SafeDelayedCall(send_delay, _EmitSmokePostDeath);
    }
  }
  
  /// <summary>
  /// One black puff at a random spot in a 3 by 1 area around the fallen body. The 1.875 shift
  /// matches _ExplosionFX and _BreakIntoPieces: positive when localScale.x is negative.
  /// </summary>
  void _EmitDeathSmoke() {
    float gross_x_weird_offset = _transform.localScale.x < 0f ? 1.875f : -1.875f;
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + gross_x_weird_offset - 1.5f + 3 * Random.value, _transform.position.y - 1.25f + 1 * Random.value, 0f), -1, 0.5f * Vector2.one, DIRECTION.UP, GL.black_color);
  }
  
  /// <summary>
  /// Sound, camera and particles, three explosions across the body, and a 10x10 neutral wind hitbox
  /// at its centre.
  /// </summary>
  void _ExplosionFX() {
    PT2.sound_g.PlayUncommonSfx("big_explosion", _transform.position, 1f, 0.5f, 1.15f, 0f);
    PT2.camera_control.ActionShake(1f, 0.12f, 2, 0, false);
    PT2.camera_control.ActionRotate(0.5f, 10f, 2f, false);
    float gross_x_weird_offset = _transform.localScale.x < 0f ? 1.875f : -1.875f;
    Vector3 mini_center = new Vector3(_transform.position.x + gross_x_weird_offset, _transform.position.y - 1f, 0f);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, mini_center, 5, Vector2.zero, DIRECTION.RIGHT);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, mini_center, 8, Vector2.zero, DIRECTION.RIGHT);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, mini_center, 11, Vector2.zero, DIRECTION.RIGHT);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, mini_center, 1, Vector2.zero, DIRECTION.UP, GL.red_color);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, mini_center, 1, Vector2.one, DIRECTION.RIGHT);
    PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_CUTSCENE_BOMB, new Vector3(_transform.position.x - 2.5f + gross_x_weird_offset, _transform.position.y - 1.25f, 0f), false);
    PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_CUTSCENE_BOMB, new Vector3(_transform.position.x + 2.5f + gross_x_weird_offset, _transform.position.y - 1.25f, 0f), false);
    PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_CUTSCENE_BOMB, new Vector3(_transform.position.x + gross_x_weird_offset, _transform.position.y, 0f), false);
    PT2.item_gen.BorrowHitbox(0.1f, false, mini_center, new Vector2(10f, 10f), DB.AT_map["p1_wrecker_wind"], _transform, Hitbox.TEAM_ORIENTATION.NEUTRAL);
  }
  
  /// <summary>
  /// Spawns six debris pieces, each with its own velocity. With the (0, 8) knock-back used on
  /// death: torso (0, 20), legs (0, 12) and (0, -12), arms at 20 in directions 90 degrees either
  /// side of the knock-back, and the head at x -5 to 5 and y 20 to 25.
  /// </summary>
  void _BreakIntoPieces(Vector2 killing_knockback) {
    PT2.sound_g.PlayUncommonSfx("p1_metal_sweetener", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1.05f, 0.05f));
    float gross_x_weird_offset = _transform.localScale.x < 0f ? 1.875f : -1.875f;
    float killing_angle = GL.M_Vector2ToAngle(killing_knockback);
    float scalar = 2.5f * killing_knockback.magnitude;
    // Chest/Head
    Vector3 head_point = _transform.position + new Vector3(gross_x_weird_offset, 1f, 0f);
    Vector2 head_knock_back = new Vector2(-5f + 10f * Random.value, 2.5f * killing_knockback.y + 5f * Random.value);
    PT2.item_gen.CreateCarcass(-21, head_point, head_knock_back, true, killing_knockback.x > 0f);
    Vector3 torso_point = new Vector3(_transform.position.x + gross_x_weird_offset, _transform.position.y, 0f);
    Vector2 torso_knock_back = 2.5f * killing_knockback;
    PT2.item_gen.CreateCarcass(-24, torso_point, torso_knock_back);
    
    // Arms
    Vector3 arm1_point = _transform.position + new Vector3(1f + gross_x_weird_offset, 0.5f, 0f);
    Vector2 arm1_knock_back = (scalar * GL.M_AngleToVector2(killing_angle + 90f));
    PT2.item_gen.CreateCarcass(-22, arm1_point, arm1_knock_back, true, true);
    Vector3 arm2_point = _transform.position + new Vector3(-1f + gross_x_weird_offset, 0.5f, 0f);
    Vector2 arm2_knock_back = (scalar * GL.M_AngleToVector2(killing_angle - 90f));
    PT2.item_gen.CreateCarcass(-22, arm2_point, arm2_knock_back);
    // Legs
    Vector2 leg_knock_back = 1.5f * killing_knockback;
    Vector3 leg1_point = _transform.position + new Vector3(1f + gross_x_weird_offset, -0.5f, 0f);
    PT2.item_gen.CreateCarcass(-23, leg1_point, leg_knock_back);
    Vector3 leg2_point = _transform.position + new Vector3(-1f + gross_x_weird_offset, -0.5f, 0f);
    Vector2 leg2_knock_back = -1.5f * killing_knockback;
    PT2.item_gen.CreateCarcass(-23, leg2_point, leg2_knock_back, true, true);
  }
  
	/// <summary>
	/// Event 0 restarts the walk loop at a randomly varied pitch.
	/// </summary>
	public void InformEvent(int event_id) {
    switch (event_id) {
    case 0: // looping audio sfx pitch
      _my_looping_audio.Stop();
      _my_looping_audio.PlayOneShot(GL.M_RandomPitch(1f, 0.1f));
      break;
    }
	}
  
  // suicide triggers
  void OnTriggerEnter2D(Collider2D other) {
    // Only AIZone triggers whose message is "wrecker_crash" react. They run the level's first GIS
    // instruction pack and remove the enemy at once, skipping the death sequence.
    if (other.gameObject.layer == GL.num_layer_AIZone) {
      string message = other.GetComponent<AIZone>().message;
      if (message == "wrecker_crash") {
        PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[0], Vector3.zero);
        this.gameObject.Recycle();
      }
    }
  }
  
  /// <summary>
  /// Fixed tick order: timer, state logic, gravity with terminal clamp, move, then contact
  /// handling. State functions therefore see the previous tick's collision flags, and velocity set
  /// by a state applies in the same tick.
  /// </summary>
  void FixedUpdate () {
    _wait_time += Time.deltaTime;
    if (StateFn != null) {
      StateFn();
    }
    // Time.deltaTime inside FixedUpdate is the fixed step. At a 0.02 s step, gravity adds -1 per
    // tick, so from rest the cap of -25 is reached in 25 ticks.
    _velocity.y += _gravity * Time.deltaTime;
    if (_velocity.y < _terminal_vy) {
      _velocity.y = _terminal_vy;
    }
    _mover2.Move(_velocity * Time.deltaTime);
    //gravity y direction
    if (_mover2.collision_info.above || _mover2.collision_info.below) {
      _velocity.y = 0f;
    }
	}
  
}
