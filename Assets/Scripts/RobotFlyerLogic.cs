/*
 * Drives four pooled flying enemy kinds from one component: a scrapper that hovers beside the
 * player and shoots, bit bots and saw bots that travel a waypoint string, and a beam drone that
 * hops around the player and fires a raycast laser. The beam drone is also used as a boss eye.
 * After Awake, one Initialize_ method must run to set _type, stats, sprites, audio and the first
 * state. That method assigns StateFn, which FixedUpdate calls every physics tick after advancing
 * _wait_time. State methods switch states through the _GoToState helpers, hits arrive through
 * ReceiveAttackResult, which dispatches on _type, and deaths end with save writes, carcasses,
 * loot, audio release and Recycle.
 */
using UnityEngine;

public class RobotFlyerLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface {

  /// <summary>
  /// Chooses which state set, which FixedUpdate movement branch and which damage handler apply;
  /// only the Initialize_ methods set it.
  /// </summary>
  public ENEMY_TYPE _type;
  /// <summary>
  /// Per-tick behaviour of the current state, called from FixedUpdate. Null stops all state logic,
  /// which the saw bot's stopping state uses to freeze itself. Other methods compare it against a
  /// state method to learn which state is active.
  /// </summary>
  private System.Action StateFn;
  private Mover2 _mover2;
  private BoxCollider2D _platbox;
  private Hurtbox _hurtbox;
  private Hitbox _hitbox;

  public Animator propeller_anim, gun_anim;
  private SpriteRenderer _propeller_sprite, _gun_sprite;
  private Transform _transform, _target, _graphic_parent;
  private LoopingAudioLogic _my_looping_audio;
  /// <summary>
  /// _destination is a world point for bots and the flying drone and the beam's end point while
  /// lasering. For the scrapper and a stunned drone it is a velocity added to _momentum before
  /// moving. _momentum is a knockback velocity, but the drone also reuses it as the previous point
  /// of its warp trail.
  /// </summary>
  private Vector3 _destination, _momentum;

  private int _hp;
  /// <summary>
  /// Index of the next waypoint in the bot instruction string; the drone's idle state reuses it as
  /// a 0/1 flag for having spotted the player.
  /// </summary>
  private int _move_index;
  /// <summary>
  /// Seconds since the last state change or manual reset, advanced in FixedUpdate before StateFn
  /// runs.
  /// </summary>
  private float _wait_time;
  /// <summary>
  /// Tick counters. _misc_counter mostly times attacks; _misc_counter2 counts ticks inside a state
  /// or a short pause at bot waypoints.
  /// </summary>
  private int _misc_counter, _misc_counter2;
  private bool _in_attack_mode;
  private string _instruction, _object_code, _defeated_GIS;

  /// <summary>
  /// Fall acceleration and minimum vertical speed for the scrapper and a stunned drone. Bots reuse
  /// _gravity as their heading angle in degrees, and the saw bot reuses _terminal_vy as its travel
  /// speed.
  /// </summary>
  private float _gravity, _terminal_vy;
  /// <summary>
  /// Shared by all instances. Each scrapper or beam drone initialization advances it by one modulo
  /// 6, so consecutive spawns get 1, 2, 3, 4, 5, 0 and then repeat.
  /// </summary>
  private static int _AIR_ROTATION_OFFSET = 0;
  private int _MY_OFFSET_NUM;
  /// <summary>
  /// Horizontal and vertical distance of the scrapper's hover point from the player; the saw bot
  /// reuses the x value as its decaying blade spin rate while stopping.
  /// </summary>
  private float _follow_gale_offset_x, _follow_gale_offset_y;
  /// <summary>
  /// Zero is normal behaviour. For bit bots 1 means "doesnt_fire" and 2 means "invader"; for beam
  /// drones 1 means the mother eye.
  /// </summary>
  private int _special_behavior;
  private bool _is_paddle_blade;


  // ---------------------------
  //  Basic Functions
  // ---------------------------

  private void Awake() {
    _destination = Vector3.zero;
    
    // Caches components once. The hitbox is searched under the gun sprite's parent, while the
    // hurtbox is searched anywhere under this object.
    _transform = transform;
    _platbox = GetComponent<BoxCollider2D>();
    _propeller_sprite = propeller_anim.GetComponent<SpriteRenderer>();
    _gun_sprite = gun_anim.GetComponent<SpriteRenderer>();
    _graphic_parent = _gun_sprite.transform.parent;
    _mover2 = GetComponent<Mover2>();
    // Registers this object as the client of the child SpriteEventScript; numeric events are
    // handled in InformEvent.
    GetComponentInChildren<SpriteEventScript>().client = this;
    _hurtbox = GetComponentInChildren<Hurtbox>();
    _hitbox = _graphic_parent.GetComponentInChildren<Hitbox>();
  }

  // ---------------------------
  //  Initialize Functions
  // ---------------------------
  public void Initialize_Scrapper(string object_code, string defeated_GIS, string instruction, DIRECTION launch_direction, bool all_bright) {

    _type = ENEMY_TYPE.P1_FLYING_SCRAPPER;

    // ADJUST AIR ROTATION OFFSET
    _AIR_ROTATION_OFFSET = (_AIR_ROTATION_OFFSET + 1) % 6;
    // Copies the shared counter so this scrapper keeps its own slot. The slot picks one of six
    // hover offsets so scrappers spawned in a row spread around the player; for example, the
    // fourth spawn after the counter starts at 0 gets slot 4 and hovers 5 units aside and 5 units
    // up.
    _MY_OFFSET_NUM = _AIR_ROTATION_OFFSET;
    if (_AIR_ROTATION_OFFSET == 0) {
      _follow_gale_offset_x = 6f;
      _follow_gale_offset_y = 4f;
    } else if (_AIR_ROTATION_OFFSET == 1) {
      _follow_gale_offset_x = 7f;
      _follow_gale_offset_y = 5f;
    } else if (_AIR_ROTATION_OFFSET == 2) {
      _follow_gale_offset_x = 7f; _follow_gale_offset_y = 4f;
    } else if (_AIR_ROTATION_OFFSET == 3) {
      _follow_gale_offset_x = 6f; _follow_gale_offset_y = 5f;
    } else if (_AIR_ROTATION_OFFSET == 4) {
      _follow_gale_offset_x = 5f; _follow_gale_offset_y = 5f;
    } else { // (_AIR_ROTATION_OFFSET == 5)
      _follow_gale_offset_x = 5f; _follow_gale_offset_y = 4f;
    }

    // Each slot gets its own pair of sorting orders, with the propeller one step above the gun.
    // For example, slot 3 gives gun 46 and propeller 47, so overlapping flyers draw in a stable
    // order.
    _gun_sprite.sortingOrder = 40 + 2 * _MY_OFFSET_NUM;
    _propeller_sprite.sortingOrder = 41 + 2 * _MY_OFFSET_NUM;
    _gun_sprite.material = all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;
    _propeller_sprite.material = all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;

    _object_code = object_code;
    _defeated_GIS = defeated_GIS;
    _instruction = instruction;
    _target = PT2.gale_script.GetTransform();

    // The scrapper sits on the enemy layer and Mover2 makes it collide with ground and liftables;
    // bit bots instead use the ignore layer and move their transform directly.
    gameObject.layer = GL.num_layer_ENEMY;
    gameObject.tag = GL.tag_enemy_ghost;
    _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_AND_LIFTABLE);
    // Colors, rotations, scales and collider sizes are set explicitly because Recycle returns the
    // object to a pool, and it can come back as another type with that type's leftover settings.
    _gun_sprite.color = Color.white;
    _propeller_sprite.color = Color.white;

    _graphic_parent.localEulerAngles = Vector3.zero;
    _propeller_sprite.transform.localEulerAngles = Vector3.zero;
    _propeller_sprite.transform.localPosition = new Vector3(0, 0.65599f, 0f);
    _gun_sprite.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
    _gun_sprite.transform.localScale = Vector3.one;

    _platbox.size = new Vector2(1f, 1f);
    _platbox.offset = Vector2.zero;

    // Set stats
    _hp = 20;
    // Hurtbox tag, material, size, poise and defense are also per type, for the same pooled-reuse
    // reason.
    _hurtbox.tag = "dont_shoot";
    _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.METALLIC;
    _hurtbox.SetColliderSize(new Vector2(0.5f, 0.5f), Vector2.zero);
    _hurtbox.poise = 1f;
    _hurtbox.defense = 2;
    _hitbox.Deactivate();

    _transform.localScale = Vector3.one;
    // The looping sound follows this enemy until a death or removal path releases it and sets the
    // field to null; later uses check for null first.
    _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
    _my_looping_audio.Follow(_transform);
    _my_looping_audio.SetUp(false, 0, "flying_scrapper_spin", true, 1f, 0.5f, 1f, 40f, true);

    // No gravity while flying normally. Hits set _gravity to -25, and the flying state decays it
    // back toward zero.
    _gravity = 0f;
    _terminal_vy = -25f;
    _destination = Vector2.zero;

    // "launching" pushes the scrapper at 12 units per second in the launch direction, 2 upward for
    // NONE and downward for any other value, spins it, and skips straight to deploying. "puzzler"
    // sets hp to int.MaxValue, which also makes _ShootBullet choose the V2 bullet, and fixes the
    // hover offset. Anything else waits idle.
    if (instruction == "launching") {
      if (launch_direction == DIRECTION.LEFT) {
        _momentum = new Vector3(-12f, 0f, 0f);
      } else if (launch_direction == DIRECTION.RIGHT) {
        _momentum = new Vector3(12f, 0f, 0f);
      } else if (launch_direction == DIRECTION.UP) {
        _momentum = new Vector3(0f, 12f, 0f);
      } else if (launch_direction == DIRECTION.NONE) {
        _momentum = new Vector3(0f, 2f, 0f);
      } else {
        _momentum = new Vector3(0f, -12f, 0f);
      }
      PT2.juicer.J_RotateTween(_graphic_parent, 360f, Vector3.zero, 1f, LeanTweenType.easeOutCirc);
      _Scrapper_GoToState(SCRAPPER_STATE.DEPLOYING);
    } else if (instruction == "puzzler") {
      _hp = int.MaxValue;
      _follow_gale_offset_x = 7f;
      _follow_gale_offset_y = 5f;
      _momentum = Vector3.zero;
      _Scrapper_GoToState(SCRAPPER_STATE.IDLE);
    } else {
      _momentum = Vector3.zero;
      _Scrapper_GoToState(SCRAPPER_STATE.IDLE);
    }
  }

  /// <summary>
  /// Sets up a bit bot or, with is_saw_bot, a saw bot that follows the '!'-separated waypoint list
  /// in movement_instructions. offset_num staggers the bit bot's fire timer and, for saw bots, also
  /// becomes the travel speed through _terminal_vy.
  /// </summary>
  public void Initialize_BitBot(
    string movement_instructions, float offset_num,
    string object_code, string defeated_GIS,
    bool start_attacking_immediately = false, bool is_saw_bot = false,
    string initial_behavior = null, bool all_bright = false,
    bool is_paddle_blade = false
  ) {

    _type = is_saw_bot ? ENEMY_TYPE.P1_SAW_BOT : ENEMY_TYPE.P1_BIT_BOT;

    _MY_OFFSET_NUM = (int)offset_num;
    _is_paddle_blade = is_paddle_blade;

    _gun_sprite.sortingOrder = 41;
    _propeller_sprite.sortingOrder = 40;
    _gun_sprite.material = all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;
    _propeller_sprite.material = all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;

    _propeller_sprite.transform.localPosition = Vector3.zero;
    _gun_sprite.transform.localScale = Vector3.one;

    _object_code = object_code;
    _defeated_GIS = defeated_GIS;
    _instruction = movement_instructions;
    _target = PT2.gale_script.GetTransform();

    // Bots use the ignore layer and a collision rule without liftables and one-way platforms.
    gameObject.layer = GL.num_layer_IGNORE;
    gameObject.tag = GL.tag_enemy_ghost;
    _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE_AND_OWP);
    _gun_sprite.color = Color.white;
    _propeller_sprite.color = Color.white;

    _graphic_parent.localEulerAngles = Vector3.zero;
    _propeller_sprite.transform.localEulerAngles = Vector3.zero;

    _platbox.size = new Vector2(1f, 1f);
    _platbox.offset = Vector2.zero;

    // Set stats
    _hurtbox.tag = GL.tag_untagged;
    _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.NONE;
    _hurtbox.SetColliderSize(new Vector2(0.5f, 0.5f), Vector2.zero);
    _hurtbox.poise = 1f;
    // With 1 hp, any hit that passes the saw bot's damage check kills it. Defense 25 and the check
    // in _SawBot_AttackResult, which counts only damage above 1, keep most hits from counting
    // while the blade spins.
    if (is_saw_bot) {
      _hp = 1;
      _hurtbox.defense = 25;
    } else {
      _hp = 10;
      _hurtbox.defense = 2;
    }

    _transform.localScale = Vector3.one;
    _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
    _my_looping_audio.Follow(_transform);
    _my_looping_audio.SetUp(false, 0, is_saw_bot ? "saw_blade" : "bit_bot_rail", true, 0.75f, 1f, is_paddle_blade ? 0.8f : 1f, 45f, true);

    _move_index = 0;
    _gravity = 0f;
    _terminal_vy = 0f;
    _destination = Vector2.zero;

    // Bots spawned with start_attacking_immediately skip the proximity check and show the armed
    // gun animation at once.
    _in_attack_mode = start_attacking_immediately;
    propeller_anim.speed = 1f;

    if (is_saw_bot) {
      if (is_paddle_blade) {
        propeller_anim.SetInteger(GL.anim, 23);
        gun_anim.SetInteger(GL.anim, 22);
      } else {
        propeller_anim.SetInteger(GL.anim, 13);
        gun_anim.SetInteger(GL.anim, 12);
      }
    } else {
      propeller_anim.SetInteger(GL.anim, 4);
      if (start_attacking_immediately) {
        gun_anim.SetInteger(GL.anim, 6);
      } else {
        gun_anim.SetInteger(GL.anim, 5);
      }
    }

    _wait_time = 0f;
    _misc_counter = 0;
    _misc_counter2 = 0;

    // Reads the first waypoint because _move_index was just reset to 0. This also sets the heading
    // angle in _gravity that the propeller turns toward.
    _BitBot_GetNextDestination();
    // Staggers the 200-tick fire timer: global timer modulo 200 plus 5 per offset, with values
    // above 150 wrapped negative. Example: global timer 1180 and offset 2 give 180 + 10 = 190,
    // which wraps to -10, so the first shot at 200 comes 210 ticks later.
    _misc_counter = PT2.director.global_timer % 200 + _MY_OFFSET_NUM * 5;
    if (_misc_counter > 150) { _misc_counter -= 200; }

    _my_looping_audio.AdjustVolumeGradually(1f, .04f);

    if (is_saw_bot) {
      StateFn = _STATE_SawBotMoving;
      _terminal_vy = offset_num; // reset abusing of a variable
      // Saw blades keep an always-on hitbox with stats from DB.AT_map until _ReallyStopSawBot
      // deactivates it.
      _hitbox.attack_stats = DB.AT_map[is_paddle_blade ? "p1_paddle_blade" : "p1_saw_blade"];
      _hitbox.Activate(float.MaxValue);
    } else {
      // null clears special behaviour, "doesnt_fire" and "invader" set codes 1 and 2, and
      // "fire_ready" only forces attack mode.
      if (initial_behavior == null) {
        _special_behavior = 0;
      } else if (initial_behavior == "doesnt_fire") {
        _special_behavior = 1;
      } else if (initial_behavior == "invader") {
        _special_behavior = 2;
      } else if (initial_behavior == "fire_ready") {
        _in_attack_mode = true;
      }
      StateFn = _STATE_BitBotMoving;
      _hitbox.Deactivate();
    }
  }

  public void Initialize_BeamDrone(string object_code, string defeated_GIS, string instruction, bool all_bright = false) {

    _type = ENEMY_TYPE.P1_BEAM_DRONE;

    _AIR_ROTATION_OFFSET = (_AIR_ROTATION_OFFSET + 1) % 6;
    _MY_OFFSET_NUM = _AIR_ROTATION_OFFSET;

    _gun_sprite.sortingOrder = 40 + 2 * _MY_OFFSET_NUM;
    _propeller_sprite.sortingOrder = 41 + 2 * _MY_OFFSET_NUM;
    _gun_sprite.material = PT2.light_eng.always_bright_group;
    _propeller_sprite.material = all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;

    _object_code = object_code;
    _defeated_GIS = defeated_GIS;
    _target = PT2.gale_script.GetTransform();

    gameObject.layer = GL.num_layer_ENEMY;
    gameObject.tag = GL.tag_enemy_ghost;
    _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_AND_LIFTABLE);
    _gun_sprite.color = Color.white;
    _propeller_sprite.color = Color.white;

    _graphic_parent.localEulerAngles = Vector3.zero;
    _propeller_sprite.transform.localEulerAngles = Vector3.zero;
    _propeller_sprite.transform.localPosition = Vector3.zero;
    _gun_sprite.transform.localEulerAngles = Vector3.zero;
    // The drone's gun sprite is the beam itself, so it starts at zero scale, hidden, until a shot
    // stretches it to the beam length.
    _gun_sprite.transform.localScale = Vector3.zero;

    _platbox.size = new Vector2(1f, 1f);
    _platbox.offset = Vector2.zero;

    // Set stats
    _hp = 20;
    _hurtbox.tag = "dont_shoot";
    _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_H;
    _hurtbox.SetColliderSize(new Vector2(0.5f, 0.5f), Vector2.zero);
    _hurtbox.poise = 1f;
    _hurtbox.defense = 2;
    _hitbox.Deactivate();

    _transform.localScale = Vector3.one;
    _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
    _my_looping_audio.Follow(_transform);
    _my_looping_audio.SetUp(false, 0, "beam_drone_loop", true, 1f, 0.5f, 1f, 40f, true);

    _gravity = 0f;
    _terminal_vy = -25f;
    _destination = Vector2.zero;
    _special_behavior = 0;

    // Drones start in attack mode, which ties their beam timing to the global timer; "unsync"
    // turns it off so _GetBeamDroneTimer returns 0.
    _in_attack_mode = true;
    if (instruction == null) {
      _Drone_GoToState(DRONE_STATE.IDLE);
    } else {
      // Tokens are read in order. "start_armed" and "mother_eye" return at once, so any token
      // after them is never read, and an unknown token throws.
      string[] instruction_split = instruction.Split(',');
      for (int i = 0; i < instruction_split.Length; i += 1) {
        if (instruction_split[i] == "unsync") {
          _in_attack_mode = false;
        } else if (instruction_split[i] == "start_armed") {
          // Passing through IDLE first sets the idle animations, propeller rotation and
          // _move_index; FLYING then starts hopping immediately.
          _Drone_GoToState(DRONE_STATE.IDLE);
          _Drone_GoToState(DRONE_STATE.FLYING);
          return;
        } else if (instruction_split[i] == "mother_eye") {
          _special_behavior = 1;
          _hurtbox.poise = 2f;
          _Drone_GoToState(DRONE_STATE.MOTHER_WAIT);
          return;
        } else {
          throw new System.Exception("unrecognized arg for beam drone! culprit: " + instruction_split[i]);
        }
      }
      _Drone_GoToState(DRONE_STATE.IDLE);
    }
  }


  // ---------------------------
  //  Beam Drone
  // ---------------------------

  private enum DRONE_STATE {
    IDLE, FLYING, SHOOTING_BEAM, STUNNED, EXIT, MOTHER_WAIT, MOTHER_EYE_RETURN
  }

  /// <summary>
  /// Central drone state switch: it resets _wait_time and _misc_counter2, sets animations and
  /// assigns StateFn. The mother eye (_special_behavior 1) keeps propeller animation 20 in every
  /// state that sets one.
  /// </summary>
  private void _Drone_GoToState(DRONE_STATE new_state) {
    _wait_time = 0f;
    _misc_counter2 = 0;

    switch (new_state) {
      case DRONE_STATE.IDLE:
        propeller_anim.SetInteger(GL.anim, (_special_behavior == 1) ? 20 : 19);
        _propeller_sprite.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
        gun_anim.SetInteger(GL.anim, 15);

        _misc_counter = Random.Range(0, 10);

        _move_index = 0;
        StateFn = _STATE_DroneIdle;
        break;
      case DRONE_STATE.MOTHER_WAIT:
        propeller_anim.SetInteger(GL.anim, 20);
        gun_anim.SetInteger(GL.anim, 15);

        _misc_counter = Random.Range(0, 10);
        StateFn = _STATE_MotherEyeIdle;
        break;
      case DRONE_STATE.FLYING:
        if (_my_looping_audio != null) _my_looping_audio.AdjustVolumeGradually(1f, .04f);
        _GetNewDroneDestination();

        // The counter starts from the shared beam timer, so drones in attack mode with the same
        // offset cross the beam threshold of 250 on the same tick.
        _misc_counter = _GetBeamDroneTimer();
        StateFn = _STATE_DroneFlying;
        break;
      case DRONE_STATE.MOTHER_EYE_RETURN:
        propeller_anim.SetInteger(GL.anim, 20);
        _ActivateLaser(LASER_ACTION.DEACTIVATE_2);
        _misc_counter = 0;
        if (_my_looping_audio != null) _my_looping_audio.AdjustVolumeGradually(0f, .5f);
        StateFn = _STATE_MotherEyeReturning;
        break;
      case DRONE_STATE.SHOOTING_BEAM:
        propeller_anim.SetInteger(GL.anim, (_special_behavior == 1) ? 20 : 18);
        StateFn = _STATE_DroneBeaming;
        break;
      case DRONE_STATE.STUNNED:
        if (_my_looping_audio != null) _my_looping_audio.AdjustVolumeGradually(0f, .5f);
        _gravity = -25f;
        // Checks StateFn before overwriting it, so a drone hit mid-beam also hides its beam
        // sprite.
        if (StateFn == _STATE_DroneBeaming) _ActivateLaser(LASER_ACTION.DEACTIVATE_2);
        StateFn = _STATE_DroneStunned;
        // Starting the timer at -1 makes the mother eye's stun last two seconds instead of one,
        // because the stunned state leaves once _wait_time passes 1.
        if (_special_behavior == 1) _wait_time = -1f;
        break;
    }
  }

  /// <summary>
  /// Does nothing; the mother eye stays here until GreatMother_PopEyeOutOfSocket sends it flying.
  /// </summary>
  private void _STATE_MotherEyeIdle() {

  }

  /// <summary>
  /// Checks the player distance only every fourth tick. Once the player is within 7 units, it
  /// shakes the propeller as a tell and starts flying half a second later.
  /// </summary>
  private void _STATE_DroneIdle() {
    if (_move_index == 0) {
      _misc_counter2++;
      if (_misc_counter2 < 4) {
        return;
      }
      _misc_counter2 = 0;
      if (Vector2.Distance(_transform.position, _target.transform.position) < 7f) {
        _move_index = 1;
        _wait_time = 0f;
        PT2.juicer.J_ShakeZero(_propeller_sprite.transform, .5f);
      }
    } else {
      if (_wait_time > .5f) {
        _Drone_GoToState(DRONE_STATE.FLYING);
      }
    }
  }

  /// <summary>
  /// Aims and leaves a trail like the flying state but toward the socket held in _target;
  /// FixedUpdate does the actual movement.
  /// </summary>
  private void _STATE_MotherEyeReturning() {
    _misc_counter++;
    _misc_counter2++;

    float add_angle = GL.M_Vector2ToAngle(_target.position - _transform.position);
    float new_angle = Mathf.MoveTowardsAngle(_propeller_sprite.transform.localEulerAngles.z, add_angle, 4f);
    _propeller_sprite.transform.localEulerAngles = new Vector3(0f, 0f, new_angle);

    if (_misc_counter % 5 == 0 && Vector2.Distance(_transform.position, _target.position) > 1f) {
      Vector2 pc = GL.M_GetPointOnCircle(_transform.position, 1f, GL.M_Vector2ToAngle(_transform.position - _target.position));
      PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.P1_WARP_EFFECT_2, _transform.position, _momentum, GL.cyan_color);
      // Stores the current position so the next trail segment, drawn every 5 ticks, starts where
      // this one ended.
      _momentum = _transform.position;
    }

    // On arrival within half a unit, the eye is parked 100 units above and the great_mother script
    // is told through a GIS message.
    if (Vector2.Distance(_transform.position, _target.position) < .5f) {
      _Drone_GoToState(DRONE_STATE.MOTHER_WAIT);
      _transform.position = new Vector3(_transform.position.x, _transform.position.y + 100f);
      PT2.GIS_ProcessInstructions("send_message,great_mother,eye_returned");
    }
  }

  /// <summary>
  /// Turns the propeller, which also sets the beam direction, up to 4 degrees per tick toward the
  /// player. Once more than 30 ticks into the state, it picks a new hop whenever the counter is a
  /// multiple of 70. It switches to beaming when the counter exceeds 250.
  /// </summary>
  private void _STATE_DroneFlying() {
    _misc_counter++;
    _misc_counter2++;

    float add_angle = GL.M_Vector2ToAngle(_target.position - _transform.position);
    float new_angle = Mathf.MoveTowardsAngle(_propeller_sprite.transform.localEulerAngles.z, add_angle, 4f);
    _propeller_sprite.transform.localEulerAngles = new Vector3(0f, 0f, new_angle);

    // The counter can start negative from the beam timer; C# % keeps the sign, so for example -140
    // % 70 is 0 and still triggers a hop.
    if (_misc_counter % 70 == 0 && _misc_counter2 > 30) {
      _GetNewDroneDestination();
    }

    if (_misc_counter % 5 == 0 && Vector2.Distance(_transform.position, _destination) > 1f) {
      Vector2 pc = GL.M_GetPointOnCircle(_transform.position, 1f, GL.M_Vector2ToAngle(_transform.position - _destination));
      PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.P1_WARP_EFFECT_2, _transform.position, _momentum, GL.cyan_color);
      _momentum = _transform.position;
    }

    if (_misc_counter > 250) {
      _Drone_GoToState(DRONE_STATE.SHOOTING_BEAM);
    }
  }

  /// <summary>
  /// Timeline in _misc_counter2 ticks: aim tracking until 24, with a flash and charge sound at 5.
  /// Warning lines appear at 5, 15, 25 and 35, and the beam fires at 40. It wobbles and deals
  /// damage until 89, fades from 81, leaves particles at 86, hides at 91 and returns to flying
  /// after 100. Aiming stops after tick 24, so the warnings at 25 and 35 show the final line.
  /// </summary>
  private void _STATE_DroneBeaming() {
    _misc_counter2++;
    if (_misc_counter2 < 25) {
      float add_angle = GL.M_Vector2ToAngle(_target.position - _transform.position);
      float new_angle = Mathf.MoveTowardsAngle(_propeller_sprite.transform.localEulerAngles.z, add_angle, 4f);
      _propeller_sprite.transform.localEulerAngles = new Vector3(0f, 0f, new_angle);
      if (_misc_counter2 == 5) {
        PT2.juicer.J_BCFlashAdvanced(_propeller_sprite, false, GL.C_HexToColor("6800ff"), Color.white, .3f);
        PT2.sound_g.PlayUncommonSfx("beam_drone_charge", _transform.position, 1f, .4f, GL.M_RandomPitch(1f, 0.05f));
      }
    }
    if (_misc_counter2 == 5 || _misc_counter2 == 15 || _misc_counter2 == 25 || _misc_counter2 == 35) {
      _ActivateLaser(LASER_ACTION.WARNING_BEAM);
    }
    if (_misc_counter2 == 40) {
      _ActivateLaser(LASER_ACTION.FIRE_BEAM);
      _wait_time = 0f;
    }
    if (_misc_counter2 > 40 && _misc_counter2 < 90) {
      // wobble scale y
      float sin_value = Mathf.Sin(_wait_time * 4f * Mathf.PI);
      _gun_sprite.transform.localScale = new Vector3(_gun_sprite.transform.localScale.x, 1f + 0.45f * sin_value, 1f);

      // damage
      if (_misc_counter2 % 4 == 0) {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _destination, -2, Vector2.one, DIRECTION.UP, Random.value < .5f ? GL.white_color : GL.red_color);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _destination, 0, Vector2.zero, DIRECTION.UP, GL.red_color);
      }
      // Re-creates a short-lived beam hitbox at ticks 50, 60, 70 and 80, after the one made when
      // firing at 40. Ticks 81 and 86 are not multiples of 10, so the else branches still run.
      if (_misc_counter2 % 10 == 0) {
        _ActivateBeamHitbox();
      } else if (_misc_counter2 == 81) {
        PT2.juicer.J_ColorLerp(_gun_sprite, false, Color.white, Color.clear, .2f, 0f, LeanTweenType.linear, null, false, 1f);
      } else if (_misc_counter2 == 86) {
        _ActivateLaser(LASER_ACTION.DEACTIVATE_1);
      }
    }
    if (_misc_counter2 == 91) {
      _ActivateLaser(LASER_ACTION.DEACTIVATE_2);
    }

    if (_misc_counter2 > 100) {
      _Drone_GoToState(DRONE_STATE.FLYING);
      // Overrides the synced timer value that FLYING just set, so the next beam comes 251 ticks
      // after this one.
      _misc_counter = 0;
    }
  }

  /// <summary>
  /// Gives the phase of a shared 353-tick beam cycle, shifted 5 ticks per offset, with values above
  /// 210 wrapped negative. Example: global timer 295 and offset 1 give 300, which wraps to -53, so
  /// FLYING waits 304 ticks before the counter passes 250. Without attack mode it returns 0, giving
  /// 251 ticks.
  /// </summary>
  private int _GetBeamDroneTimer() {
    if (!_in_attack_mode) { return 0; }
    int misc_ct = (PT2.director.global_timer + 5 * _MY_OFFSET_NUM) % 353;
    if (misc_ct > 210) { misc_ct -= 353; }
    return misc_ct;
  }

  /// <summary>
  /// The first attempt picks a point 6 to 8 units from the player at a random angle; the retry
  /// (iteration 1) aims 5 units straight up. The mother eye's x is capped at 75. A ground or
  /// liftable linecast shortens the hop so it stops half a unit before the obstacle.
  /// </summary>
  private void _GetNewDroneDestination(int iteration = 0) {
    if (iteration == 0) {
      PT2.sound_g.PlayUncommonSfx("beam_drone_move", _transform.position, 1f, .5f, 1f);
      _destination = GL.M_GetPointOnCircle(_target.position, 6f + 2f * Random.value, 360f * Random.value);
      if (_special_behavior == 1 && _destination.x > 75f) { _destination.x = 75f; }
    } else {
      _destination = new Vector3(_transform.position.x, _transform.position.y + 5f, 0f);
      if (_special_behavior == 1 && _destination.x > 75f) { _destination.x = 75f; }
    }

    RaycastHit2D hit = Physics2D.Linecast(_transform.position, _destination, GL.mask_GROUND_LIFTABLE);
    if (hit) {
      // get ratio of original length between distance and remaining distance
      float orig_dist = Vector2.Distance(_transform.position, _destination);
      float remain_dist = hit.distance - .5f;
      if (remain_dist < 0) remain_dist = 0;
      float r = remain_dist / orig_dist;

      _destination = Vector2.Lerp(_transform.position, _destination, r);
      // The retry only clamps and returns, so the recursion never goes deeper than one level.
      if (iteration > 0) { return; }

      // If the clamped hop is shorter than half a unit, it tries the upward hop instead.
      if (Vector2.Distance(_transform.position, _destination) < .5f) {
        _GetNewDroneDestination(1);
      }
    }
    // Starts the trail from the current position, plays the warp burst and restarts the propeller
    // animation from its first frame.
    _momentum = _transform.position;
    Vector2 pc = GL.M_GetPointOnCircle(_transform.position, 1.25f, GL.M_Vector2ToAngle(_transform.position - _destination));
    PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.P1_WARP_EFFECT_2, _transform.position, pc, GL.cyan_color);
    PT2.juicer.J_ScaleSineWobble(_propeller_sprite.transform, .25f, 0.15f, 2);

    propeller_anim.SetInteger(GL.anim, (_special_behavior == 1) ? 20 : 17);
    propeller_anim.ForceStateNormalizedTime(0f);
  }

  private enum LASER_ACTION {
    DEACTIVATE_1, DEACTIVATE_2, WARNING_BEAM, FIRE_BEAM
  }

  /// <summary>
  /// DEACTIVATE_1 leaves lingering particles along the last beam line, and DEACTIVATE_2 hides the
  /// beam sprite and resets the propeller animation. WARNING_BEAM and FIRE_BEAM both raycast
  /// against ground from half a unit out along the propeller angle, up to 30 units, and store the
  /// end point in _destination.
  /// </summary>
  private void _ActivateLaser(LASER_ACTION action) {
    if (action == LASER_ACTION.DEACTIVATE_1) {
      Vector3 pt_prev = Vector3.zero;
      // Takes fifteen samples from 10% to about 96% of the way (0.1 + 14 × 0.0615), emitting a
      // particle only where a sample is more than a unit from the last emitted one.
      for (int i = 0; i < 15; i += 1) {
        Vector3 pt = Vector3.Lerp(_transform.position, _destination, .1f + i * .0615f);
        if (Vector3.Distance(pt, pt_prev) > 1f) {
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, pt, 2, GL.M_GetLocationWithDevi(Vector2.zero, Vector2.one), DIRECTION.NONE, GL.red_color);
          pt_prev = pt;
        }
      }
      return;
    }
    if (action == LASER_ACTION.DEACTIVATE_2) {
      propeller_anim.SetInteger(GL.anim, (_special_behavior == 1) ? 20 : 14);
      _gun_sprite.transform.localScale = Vector3.zero;
      return;
    }

    float length = 30f;
    float angle = _propeller_sprite.transform.localEulerAngles.z;
    Vector3 start_pt = GL.M_GetPointOnCircle(_transform.position, .5f, angle);
    RaycastHit2D hit = Physics2D.Raycast(start_pt, GL.M_AngleToVector2(angle), length, GL.mask_GROUND);
    if (hit) {
      _destination = hit.point;
      length = hit.distance;
    } else {
      _destination = GL.M_GetPointOnCircle(_transform.position, length, angle);
      // With no hit, the local hit copy's distance is set to the full 30 so the warning branch can
      // measure from it either way.
      hit.distance = length;
    }

    if (action == LASER_ACTION.WARNING_BEAM) {
      // The warning line runs 5 units past the end point, so it visibly continues into the ground
      // or off the 30-unit limit.
      _destination = GL.M_GetPointOnCircle(start_pt, hit.distance + 5f, angle);
      PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.FADING_LINE, start_pt, _destination, GL.cyan_color);
    } else { // fire laser
      propeller_anim.SetInteger(GL.anim, (_special_behavior == 1) ? 20 : 16);
      _gun_sprite.color = Color.white;
      _gun_sprite.transform.localEulerAngles = _propeller_sprite.transform.localEulerAngles;
      // Stretches the beam sprite along x to the beam length plus 0.35 and rotates it to the
      // propeller angle.
      _gun_sprite.transform.localScale = new Vector3(length + .35f, 1f, 1f);
      PT2.juicer.J_ShakeZero(_propeller_sprite.transform, .95f);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, GL.M_GetPointOnCircle(_transform.position, 0.6f, angle), 0, GL.M_AngleToVector2(angle), DIRECTION.UP, GL.red_color);
      PT2.sound_g.PlayUncommonSfx("beam_drone_shot", _transform.position, 1f, .4f, GL.M_RandomPitch(1.3f, 0.1f));

      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _destination, -2, Vector2.one, DIRECTION.UP, Random.value < .5f ? GL.white_color : GL.red_color);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _destination, 0, Vector2.zero, DIRECTION.UP, GL.red_color);

      _ActivateBeamHitbox();
    }
  }

  /// <summary>
  /// Borrows a 0.1-second enemy hitbox spanning the beam. It is centred halfway between drone and
  /// end point, as long as the beam sprite plus half a unit, 0.2 thick and rotated to the beam
  /// angle, with knockback along the same angle and the immune tag offset by this drone's slot.
  /// </summary>
  private void _ActivateBeamHitbox() {
    Hitbox.AttackStat at = DB.AT_map["p1_beam_drone"];
    at.atk_immune_tag += _MY_OFFSET_NUM;
    at.knock_back_angle = _propeller_sprite.transform.localEulerAngles.z;
    PT2.item_gen.BorrowHitbox(.1f, true, Vector3.Lerp(_transform.position, _destination, .5f), new Vector2(_gun_sprite.transform.localScale.x + 0.5f, .2f), at, null, Hitbox.TEAM_ORIENTATION.ENEMY, _propeller_sprite.transform.localEulerAngles.z);
  }

  /// <summary>
  /// A hit zeroes _destination, so the stunned drone moves only by knockback momentum under a -25
  /// pull, clamped at -25. The momentum shrinks 5% per tick, and after _wait_time passes 1 the
  /// drone flies again.
  /// </summary>
  private void _STATE_DroneStunned() {
    // Gravity
    _momentum.y += _gravity * Time.deltaTime;
    if (_momentum.y < _terminal_vy) {
      _momentum.y = _terminal_vy;
    }

    // MOVE
    _mover2.Move(Time.deltaTime * (_destination + _momentum));
    _momentum *= .95f;

    if (_wait_time > 1f) {
      _Drone_GoToState(DRONE_STATE.FLYING);
    }
  }

  // ---------------------------
  //  Bit Bot
  // ---------------------------

  private void _STATE_BitBotMoving() {
    // update angle
    if (_in_attack_mode) {
      // Invader bots aim at a fixed 270 degrees instead of at the player. Either way, the gun
      // turns at most 2 degrees per tick.
      float add_angle = (_special_behavior == 2) ? 270f : GL.M_Vector2ToAngle(_target.position - _transform.position);
      float new_angle = Mathf.MoveTowardsAngle(_gun_sprite.transform.localEulerAngles.z, add_angle, 2f);
      _gun_sprite.transform.localEulerAngles = new Vector3(0f, 0f, new_angle);
    } else {
      // While passive, the gun simply points along the travel heading.
      _gun_sprite.transform.localEulerAngles = _propeller_sprite.transform.localEulerAngles;
    }

    _misc_counter++;

    // Attack
    if (_in_attack_mode) {
      if (_misc_counter == 170) {
        PT2.juicer.J_BCFlashAdvanced(_gun_sprite, false, GL.C_HexToColor("6800ff"), Color.white, .3f);
        PT2.sound_g.PlayUncommonSfx("bit_bot_reload", _transform.position, 1f, .4f, GL.M_RandomPitch(1f, 0.05f));
      }
    } else {
      // Checks for the player every 10 ticks within a 10-unit circle; "doesnt_fire" bots never arm
      // this way.
      if (_special_behavior != 1 && _misc_counter % 10 == 0 && (Physics2D.OverlapCircle(_transform.position, 10f, GL.mask_PLAYER) != null)) {
        _in_attack_mode = true;
        PT2.juicer.J_RotateTween(_gun_sprite.transform, 360f, Vector3.zero, .35f, LeanTweenType.easeOutCirc);
        PT2.sound_g.PlayUncommonSfx("security_cam_alert", _transform.position, 1f, .4f, GL.M_RandomPitch(1f, 0.05f));
        gun_anim.SetInteger(GL.anim, 6);
        // Keeps the warning flash: spotting at counter 180 sets it to -20, so the flash at 170 and
        // the shot at 200 still happen, 190 and 220 ticks later.
        if (_misc_counter > 169) _misc_counter -= 200;
      }
    }

    // Turns the propeller toward the heading stored in _gravity by 80 × _wait_time degrees per
    // tick, a step that grows from zero after each waypoint. Once the angle matches exactly,
    // _wait_time jumps to 2 so turning stops until the next waypoint resets it.
    if (_wait_time < 1f) {
      _propeller_sprite.transform.localEulerAngles = new Vector3(
        0f, 0f, Mathf.MoveTowardsAngle(_propeller_sprite.transform.localEulerAngles.z, _gravity, 80f * _wait_time)
      );
      if (_propeller_sprite.transform.localEulerAngles.z == _gravity) {
        _wait_time = 2f;
      }
    }

    // Time to Shoot
    if (_misc_counter == 200) {
      // The counter wraps at 200 even when not in attack mode, so a bot that arms later stays on
      // its staggered rhythm.
      if (_in_attack_mode) { _ShootBitbotBullet(); }
      _misc_counter = 0;
    }

    // Pauses four ticks at each waypoint before moving again.
    if (_misc_counter2 > 0) { _misc_counter2--; return; }
    // Moves at 6 units per second. MoveTowards lands exactly on the target, which the
    // zero-distance test below relies on.
    _transform.position = Vector3.MoveTowards(_transform.position, _destination, 6f * Time.deltaTime);
    if (Vector3.Distance(_transform.position, _destination) == 0f) {
      _BitBot_GetNextDestination();
      _misc_counter2 = 4;
      _wait_time = 0f;
    }
  }


  // ---------------------------
  //  Saw Bot
  // ---------------------------

  private void _STATE_SawBotMoving() {
    // The blade spins 15 degrees per tick, or 12 for the paddle blade.
    _gun_sprite.transform.localEulerAngles = new Vector3(
      0f, 0f, _gun_sprite.transform.localEulerAngles.z - (_is_paddle_blade ? 12f : 15f)
    );

    if (_wait_time < 1f) {
      _propeller_sprite.transform.localEulerAngles = new Vector3(
        0f, 0f, Mathf.MoveTowardsAngle(_propeller_sprite.transform.localEulerAngles.z, _gravity, 80f * _wait_time)
      );
      if (_propeller_sprite.transform.localEulerAngles.z == _gravity) {
        _wait_time = 2f;
      }
    }

    if (_misc_counter2 > 0) { _misc_counter2--; return; }

    // Uses the speed taken from offset_num in Initialize_BitBot; path following otherwise matches
    // the bit bot.
    _transform.position = Vector3.MoveTowards(_transform.position, _destination, _terminal_vy * Time.deltaTime);
    if (Vector3.Distance(_transform.position, _destination) == 0f) {
      _BitBot_GetNextDestination();
      _misc_counter2 = 4;
      _wait_time = 0f;
    }
  }

  /// <summary>
  /// A random delay of up to 1.25 seconds makes saw bots stopped together wind down at different
  /// moments.
  /// </summary>
  private void _StopSawBot() {
    LeanTween.SafeDelayedCall(1.25f * Random.value, _ReallyStopSawBot);
  }

  /// <summary>
  /// Freezes the propeller animation, disarms the blade, drops defense to 2 so normal hits count,
  /// and stops the audio. _follow_gale_offset_x becomes the blade spin rate, starting at 15.
  /// </summary>
  private void _ReallyStopSawBot() {
    propeller_anim.speed = 0f;
    _follow_gale_offset_x = 15f;
    StateFn = _STATE_SawBotStopping;

    _hitbox.Deactivate();
    _hurtbox.defense = 2;
    if (_my_looping_audio != null) _my_looping_audio.Stop();
  }

  /// <summary>
  /// Spin rate falls by 0.1 per tick, taking 150 ticks from 15, and speed falls by 0.05 per tick.
  /// StateFn becomes null once both reach zero, leaving the bot still.
  /// </summary>
  private void _STATE_SawBotStopping() {
    _follow_gale_offset_x = Mathf.MoveTowards(_follow_gale_offset_x, 0f, 0.1f);
    _gun_sprite.transform.localEulerAngles = new Vector3(
      0f, 0f, _gun_sprite.transform.localEulerAngles.z - _follow_gale_offset_x
    );

    if (_wait_time < 1f) {
      _propeller_sprite.transform.localEulerAngles = new Vector3(
        0f, 0f, Mathf.MoveTowardsAngle(_propeller_sprite.transform.localEulerAngles.z, _gravity, 80f * _wait_time)
      );
      if (_propeller_sprite.transform.localEulerAngles.z == _gravity) {
        _wait_time = 2f;
      }
    }

    if (_misc_counter2 > 0) { _misc_counter2--; return; }

    _terminal_vy = Mathf.MoveTowards(_terminal_vy, 0f, 0.05f);

    _transform.position = Vector3.MoveTowards(_transform.position, _destination, _terminal_vy * Time.deltaTime);
    if (Vector3.Distance(_transform.position, _destination) == 0f) {
      _BitBot_GetNextDestination();
      _misc_counter2 = 4;
      _wait_time = 0f;
    }

    if (_follow_gale_offset_x == 0f && _terminal_vy == 0f) {
      StateFn = null;
    }
  }

  /// <summary>
  /// Each '!'-separated entry is either a point parsed by PT2.GIS_ParseVec or "gone", which
  /// releases the audio and recycles the bot at once. The index wraps, so the route loops. The
  /// heading to the new point is stored in _gravity in degrees.
  /// </summary>
  private void _BitBot_GetNextDestination() {
    string[] destination_array = _instruction.Split('!');
    if (_move_index >= destination_array.Length) { _move_index = 0; }

    if (destination_array[_move_index] == "gone") {
      _my_looping_audio.Release();
      _my_looping_audio = null;
      gameObject.Recycle();
      return;
    }

    _destination = PT2.GIS_ParseVec(destination_array[_move_index]);
    _move_index++;
    _gravity = GL.M_Vector2ToAngle(_destination - _transform.position);
  }


  // ---------------------------
  //  Flying Scrapper
  // ---------------------------

  private enum SCRAPPER_STATE {
    IDLE, DEPLOYING, BUILD_SPEED, FLYING_AND_ATTACKING, STUNNED, ABOUT_TO_EXPLODE, LAUNCH
  }

  /// <summary>
  /// Central scrapper state switch: it resets _wait_time, _misc_counter and the propeller animation
  /// speed before applying state-specific settings.
  /// </summary>
  private void _Scrapper_GoToState(SCRAPPER_STATE new_state) {
    _wait_time = 0f;
    _misc_counter = 0;
    propeller_anim.speed = 1f;

    switch (new_state) {
      case SCRAPPER_STATE.IDLE:
        propeller_anim.SetInteger(GL.anim, 0);
        gun_anim.SetInteger(GL.anim, 3);
        // A random starting count staggers idle proximity checks among scrappers.
        _misc_counter = Random.Range(0, 10);
        StateFn = _STATE_ScrapperIdle;
        break;
      case SCRAPPER_STATE.DEPLOYING:
        PT2.sound_g.PlayUncommonSfx("flying_scrapper_open", _transform.position, 1f, .5f, GL.M_RandomPitch(1f, 0.05f));
        propeller_anim.SetInteger(GL.anim, 1);
        gun_anim.SetInteger(GL.anim, 3);
        StateFn = _STATE_ScrapperDeploying;
        break;
      case SCRAPPER_STATE.BUILD_SPEED:
        // The propeller starts slow, and the build-speed state ramps it up.
        propeller_anim.speed = .1f;
        propeller_anim.SetInteger(GL.anim, 2);
        if (_my_looping_audio != null) _my_looping_audio.AdjustVolumeGradually(1f, .04f);
        StateFn = _STATE_ScrapperBuildSpeed;
        break;
      case SCRAPPER_STATE.FLYING_AND_ATTACKING:
        propeller_anim.SetInteger(GL.anim, 2);
        StateFn = _STATE_ScrapperFlyingNAttacking;
        // Uses the same staggered 200-tick fire timer as bit bots; for example, global timer 1180
        // with slot 2 gives 190, which wraps to -10.
        _misc_counter = PT2.director.global_timer % 200 + _MY_OFFSET_NUM * 5;
        if (_misc_counter > 150) { _misc_counter -= 200; }
        break;
      case SCRAPPER_STATE.STUNNED:
        // The stunned scrapper gets gravity on its momentum and a stopped propeller, its body
        // wobbles and its gun jerks 40 degrees one way or the other.
        _gravity = -25f;
        propeller_anim.speed = 0f;

        PT2.juicer.J_RotateSineWobble(_graphic_parent, .75f, 30f, 2);
        _gun_sprite.transform.localEulerAngles = new Vector3(0f, 0f, _gun_sprite.transform.localEulerAngles.z + (Random.value > .5f ? 40f : -40f));
        StateFn = _STATE_ScrapperStunned;
        break;
      case SCRAPPER_STATE.ABOUT_TO_EXPLODE:
        propeller_anim.speed = 2f;
        // The dying scrapper falls, spins its propeller fast, flashes and cuts its loop sound.
        _gravity = -25f;
        if (_my_looping_audio != null) _my_looping_audio.Stop();
        PT2.sound_g.PlayUncommonSfx("p1_flying_mine_fail", _transform.position, 1f, .5f, GL.M_RandomPitch(0.7f, 0.05f));
        PT2.juicer.J_BCFlashAdvanced(_propeller_sprite, false, Color.cyan, Color.white, 1f);
        PT2.juicer.J_RotateSineWobble(_graphic_parent, 1f, 75f, 2);
        StateFn = _STATE_ScrapperDying;
        break;
    }
  }

  /// <summary>
  /// Checks only every fourth tick; within 9 units of the player the scrapper deploys.
  /// </summary>
  private void _STATE_ScrapperIdle() {
    // wait until 9 units away
    _misc_counter++;
    if (_misc_counter < 4) {
      return;
    }
    _misc_counter = 0;
    if (Vector2.Distance(_transform.position, _target.transform.position) < 9f) {
      _Scrapper_GoToState(SCRAPPER_STATE.DEPLOYING);
    }
  }

  private void _STATE_ScrapperDeploying() {
    // Deploys for 0.83 seconds before building speed.
    if (_wait_time > .83f) {
      _Scrapper_GoToState(SCRAPPER_STATE.BUILD_SPEED);
    }
  }

  private void _STATE_ScrapperBuildSpeed() {
    // From 0.1 the animation speed reaches 1 after 36 ticks; the state ends after 0.7 seconds.
    if (propeller_anim.speed < 1f) propeller_anim.speed += .025f;
    if (_wait_time > .7f) { _Scrapper_GoToState(SCRAPPER_STATE.FLYING_AND_ATTACKING); }
  }


  private void _STATE_ScrapperFlyingNAttacking() {
    // Shrinks the -25 pull from the last hit by 4% per tick so it fades out while flying.
    _gravity *= .96f;
    _misc_counter++;

    // Every 10 ticks it re-steers toward the nearer hover point from _GetDestination. The
    // direction is scaled by 10 and passed, with factor 0.25, to GL.M_Vec2VelocityChange to update
    // the velocity kept in _destination.
    if (_misc_counter % 10 == 0) {
      var diff = _GetDestination() - _transform.position;
      var momentum = 10f * GL.M_Vector3MakeSum1(diff);
      _destination = GL.M_Vec2VelocityChange(_destination, momentum, .25f);
    }

    // update angle
    float add_angle = GL.M_Vector2ToAngle(_target.position - _transform.position);
    float new_angle = Mathf.MoveTowardsAngle(_gun_sprite.transform.localEulerAngles.z, add_angle, 2f);
    _gun_sprite.transform.localEulerAngles = new Vector3(0f, 0f, new_angle);

    // Attack
    if (_misc_counter == 170) {
      PT2.juicer.J_BCFlashAdvanced(_gun_sprite, false, GL.C_HexToColor("6800ff"), Color.white, .3f);
      PT2.sound_g.PlayUncommonSfx("scrapper_charge", _transform.position, 1f, .4f, GL.M_RandomPitch(1f, 0.05f));
    }
    // The phased counter gives a flash at 170 and a shot at 200, then restarts from 0.
    if (_misc_counter == 200) {
      _ShootBullet();
      _misc_counter = 0;
    }
  }


  /// <summary>
  /// Stays stunned for one second, then resumes flying; FixedUpdate keeps moving it meanwhile.
  /// </summary>
  private void _STATE_ScrapperStunned() {
    if (propeller_anim.speed > .5f) propeller_anim.speed += .04f;
    if (_wait_time > 1f) {
      _Scrapper_GoToState(SCRAPPER_STATE.FLYING_AND_ATTACKING);
    }
  }

  /// <summary>
  /// Every 10 ticks it puffs smoke and re-aims its velocity toward the player, scaled by 4, while
  /// the gun spins 12 degrees per tick. After one second it records the defeat through the save
  /// file and GIS command, explodes, releases audio and recycles. It then drops loot, a carcass and
  /// a sound at its last position.
  /// </summary>
  private void _STATE_ScrapperDying() {
    _misc_counter++;
    if (_misc_counter % 10 == 0) {
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y + .75f),
        -1, .7f * Vector2.one, DIRECTION.NONE, GL.black_color);
      var diff = _target.position - _transform.position;
      _destination = 4f * GL.M_Vector3MakeSum1(diff);
    }
    _gun_sprite.transform.localEulerAngles = new Vector3(0f, 0f, _gun_sprite.transform.localEulerAngles.z + 12f);
    if (_wait_time > 1f) {
      PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
      PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_BOMB, _transform.position, false);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 4, Vector2.zero, DIRECTION.NONE, "c44a0d");
      if (_my_looping_audio != null) {
        _my_looping_audio.Release();
        _my_looping_audio = null;
      }
      gameObject.Recycle();

      PT2.item_gen.DropLoot(new Vector3(_transform.position.x, _transform.position.y + 1f), "P1_FLYING_SCRAPPER", true);
      PT2.item_gen.CreateCarcass(-29, _transform.position, new Vector2(-10f + 20f * Random.value, 20f + 10f * Random.value), true, true);
      PT2.sound_g.PlayCommonSfx(149, _transform.position, 1f, .4f, GL.M_RandomPitch(0.9f, 0.1f));
    }
  }

  /// <summary>
  /// Skips the shot when the player is more than 40 units away; the caller still resets the timer.
  /// The bullet leaves 0.75 units out along the gun angle at 30 units per second.
  /// </summary>
  private void _ShootBitbotBullet() {
    if (Vector2.Distance(_transform.position, _target.position) > 40f) {
      return;
    }
    float angle = _gun_sprite.transform.localEulerAngles.z;
    Vector3 pt = GL.M_GetPointOnCircle(_transform.position, 0.75f, angle);
    Vector2 direc = GL.M_AngleToVector2(angle);

    PT2.sound_g.PlayUncommonSfx("bit_bot_shot", _transform.position, 1f, .4f, GL.M_RandomPitch(1f, 0.1f));
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, pt, 0, direc, DIRECTION.UP, "f7941d");
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, pt, 0, new Vector2(.7f, .7f), DIRECTION.UP, GL.white_color);
    var projectile = PT2.item_gen.SummonProjectile(pt);
    projectile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_BIT_BOT_BULLET);
    projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, 30f * direc, angle, angle, 0f, true);
    PT2.juicer.J_RotateSineWobble(_graphic_parent, .4f, 30f, 1, direc.x > 0f);
  }

  /// <summary>
  /// Works like the bit bot shot but with no range check and a speed of 20. hp above 1000, as a
  /// puzzler has, selects the V2 bullet.
  /// </summary>
  private void _ShootBullet() {
    float angle = _gun_sprite.transform.localEulerAngles.z;
    Vector3 pt = GL.M_GetPointOnCircle(_transform.position, 0.75f, angle);
    Vector2 direc = GL.M_AngleToVector2(angle);

    PT2.sound_g.PlayUncommonSfx("scrapper_shot", _transform.position, 1f, .4f, GL.M_RandomPitch(1f, 0.1f));
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, pt, 0, direc, DIRECTION.UP, "f7941d");
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, pt, 0, new Vector2(.7f, .7f), DIRECTION.UP, GL.white_color);
    var projectile = PT2.item_gen.SummonProjectile(pt);
    if (_hp > 1000) {
      projectile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_SCRAPPER_BULLET_V2);
    } else {
      projectile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_SCRAPPER_BULLET);
    }
    projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, 20f * direc, angle, angle, 0f, true);
    PT2.juicer.J_RotateSineWobble(_graphic_parent, .4f, 30f, 1, direc.x > 0f);
  }

  /// <summary>
  /// Of the two hover points left and right of the player, returns the closer one, so a scrapper
  /// stays on its current side. Example: offsets 7 and 5 with the player at (10, 0) give (3, 5) and
  /// (17, 5).
  /// </summary>
  private Vector3 _GetDestination() {
    Vector3 pt = PT2.gale_script.GetTransform().position;
    Vector3 pt_1 = new Vector3(pt.x - _follow_gale_offset_x, pt.y + _follow_gale_offset_y, 0f);
    Vector3 pt_2 = new Vector3(pt.x + _follow_gale_offset_x, pt.y + _follow_gale_offset_y, 0f);
    if (Vector2.Distance(_transform.position, pt_1) < Vector2.Distance(_transform.position, pt_2)) {
      return pt_1;
    } else {
      return pt_2;
    }
  }

  /// <summary>
  /// No string events are handled.
  /// </summary>
  public void InformStringEvent(string message) {

  }

  /// <summary>
  /// Event 2 sets propeller animation 2 for any type, and event 3 stops saw bots. Event 66 turns an
  /// ordinary beam drone or a bit bot into a carcass and recycles it; the mother eye and saw bots
  /// ignore 66.
  /// </summary>
  public void InformEvent(int event_id) {
    if (event_id == 2) {
      propeller_anim.SetInteger(GL.anim, 2);
    } else if (_type == ENEMY_TYPE.P1_SAW_BOT && event_id == 3) {
      _StopSawBot();
    } else if (_type == ENEMY_TYPE.P1_BEAM_DRONE && event_id == 66 && _special_behavior == 0) {
      var dir = _destination - _transform.position;
      PT2.item_gen.CreateCarcass(-85, _transform.position, dir, true, true, null, _propeller_sprite.transform.localEulerAngles.z + "");
      if (_my_looping_audio != null) {
        _my_looping_audio.Release();
        _my_looping_audio = null;
      }
      gameObject.Recycle();
    } else if (_type == ENEMY_TYPE.P1_BIT_BOT && event_id == 66) {
      PT2.item_gen.CreateCarcass(-87, _transform.position, Vector2.zero, true, true, null, _propeller_sprite.transform.localEulerAngles.z + "");
      if (_my_looping_audio != null) {
        _my_looping_audio.Release();
        _my_looping_audio = null;
      }
      gameObject.Recycle();
    }
  }

  /// <summary>
  /// Plays a hit sound only when the reported collided layer mask equals the hurtbox mask.
  /// </summary>
  public void InformAttackResult(Hurtbox.AttackResult attack_result) {
    if (attack_result.collided_layer_mask == GL.mask_HURTBOX) {
      PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_sword_hit", _transform.position, 1f, 0f, 1.2f);
    }
  }

  /// <summary>
  /// Returns true only when a scrapper or ordinary beam drone has been killed by this hit; the bot
  /// handlers always return false. The final branch covers the beam drone, the one remaining type.
  /// </summary>
  public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) {
    if (_type == ENEMY_TYPE.P1_FLYING_SCRAPPER) {
      return _FlyingScrapper_AttackResult(attack_result);
    } else if (_type == ENEMY_TYPE.P1_BIT_BOT) {
      return _BitBot_AttackResult(attack_result);
    } else if (_type == ENEMY_TYPE.P1_SAW_BOT) {
      return _SawBot_AttackResult(attack_result);
    } else {
      return _BeamDrone_AttackResult(attack_result);
    }
  }

  /// <summary>
  /// Applies the damage, and a bomb removes three more times that amount, so a bomb costs four
  /// times the damage in total. For example, 5 bomb damage removes 20, enough for a fresh scrapper.
  /// Every hit then clears the steering velocity, applies knockback with x tripled, sets a -25 pull
  /// and restarts the audio from silence.
  /// </summary>
  private bool _FlyingScrapper_AttackResult(Hurtbox.AttackResult attack_result) {
    _hp -= attack_result.final_damage_transferred;

    if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB)) {
      _hp -= (3 * attack_result.final_damage_transferred);
      PT2.item_gen.DisplayNumber(_transform.position, 3 * attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
    } else {
      PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred);
    }

    _destination = Vector2.zero;
    _gravity = -25f;
    _momentum.x = 3f * attack_result.knock_back.x;
    _momentum.y = attack_result.knock_back.y;

    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.zero, DIRECTION.NONE, "c44a0d");
    PT2.juicer.J_ScaleSineWobble(_propeller_sprite.transform, .25f, 0.15f, 2);
    if (_my_looping_audio != null) {
      _my_looping_audio._audio_src.volume = 0f;
      _my_looping_audio.AdjustVolumeGradually(1f, 0.01f);
    }

    // Only the first lethal hit starts the explosion; later hits still return true. A non-lethal
    // hit wakes an idle scrapper or stuns an active one.
    if (_hp <= 0) {
      if (StateFn != _STATE_ScrapperDying) {
        _Scrapper_GoToState(SCRAPPER_STATE.ABOUT_TO_EXPLODE);
      }
      return true;
    } else {
      if (StateFn == _STATE_ScrapperIdle) {
        _Scrapper_GoToState(SCRAPPER_STATE.DEPLOYING);
      } else {
        _Scrapper_GoToState(SCRAPPER_STATE.STUNNED);
      }
      return false;
    }
  }

  /// <summary>
  /// Bombs count triple here, with no separate base deduction; for example, 4 bomb damage removes
  /// 12 and kills a 10-hp bit bot. A surviving bot is armed by the hit unless it is "doesnt_fire".
  /// </summary>
  private bool _BitBot_AttackResult(Hurtbox.AttackResult attack_result) {
    if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB)) {
      _hp -= (3 * attack_result.final_damage_transferred);
      PT2.item_gen.DisplayNumber(_transform.position, 3 * attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
    } else {
      _hp -= attack_result.final_damage_transferred;
      PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred);
    }

    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);
    if (_hp > 0) {
      if (!_in_attack_mode && _special_behavior != 1) {
        _in_attack_mode = true;
        gun_anim.SetInteger(GL.anim, 6);
      }
      PT2.juicer.J_ShakeZero(_propeller_sprite.transform, .25f);
      PT2.juicer.J_ShakeZero(_gun_sprite.transform, .25f);
      PT2.sound_g.PlayUncommonSfx("bit_bot_hit", _transform.position, 1f, .25f, GL.M_RandomPitch(1f, 0.1f));
    } else {
      // Returns if the pool already has this object, so a second hit after the kill doesn't repeat
      // effects, loot or the save write.
      if (ObjectPool.IsARecycled(gameObject)) return false;

      PT2.sound_g.PlayUncommonSfx("bit_bot_death", _transform.position, 1f, .25f, GL.M_RandomPitch(1f, 0.1f));
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.UP, "00ffff");
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, _transform.position, 1, Vector2.zero, DIRECTION.UP, "00ffff");

      // Picks one of two carcass sets at even odds, each thrown along the knockback.
      if (Random.value < .5f) {
        PT2.item_gen.CreateCarcass(-58, _transform.position, (1.7f + .6f * Random.value) * attack_result.knock_back, true, attack_result.knock_back.x > 0f);
      } else {
        PT2.item_gen.CreateCarcass(-57, _transform.position, (.8f + .4f * Random.value) * attack_result.knock_back, true, attack_result.knock_back.x > 0f);
        PT2.item_gen.CreateCarcass(-56, _transform.position, (1.7f + .6f * Random.value) * attack_result.knock_back, true, attack_result.knock_back.x > 0f);
      }
      PT2.item_gen.DropLoot(new Vector3(_transform.position.x, _transform.position.y + 1f), "P1_BIT_BOT", true);
      PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);

      if (_my_looping_audio != null) {
        _my_looping_audio.Release();
        _my_looping_audio = null;
      }
      gameObject.Recycle();
    }
    return false;
  }

  /// <summary>
  /// Only damage above 1 counts; anything else shows a gray zero. With 1 hp, any counted hit kills.
  /// </summary>
  private bool _SawBot_AttackResult(Hurtbox.AttackResult attack_result) {
    if (attack_result.final_damage_transferred > 1) {
      _hp -= attack_result.final_damage_transferred;
      PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
    } else {
      PT2.item_gen.DisplaySymbol(_transform.position, DamageNumberLogic.SYMBOL.ZERO, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL_GRAY);
    }

    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);
    if (_hp > 0) {
      PT2.juicer.J_ShakeZero(_propeller_sprite.transform, .25f);
      PT2.juicer.J_ShakeZero(_gun_sprite.transform, .25f);
      PT2.sound_g.PlayUncommonSfx("bit_bot_hit", _transform.position, 1f, .25f, GL.M_RandomPitch(1f, 0.1f));
    } else {
      if (ObjectPool.IsARecycled(gameObject)) return false;

      PT2.sound_g.PlayUncommonSfx("bit_bot_death", _transform.position, 1f, .25f, GL.M_RandomPitch(1f, 0.1f));
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.UP, "00ffff");
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, _transform.position, 1, Vector2.zero, DIRECTION.UP, "00ffff");

      // The paddle blade leaves one carcass; a normal saw leaves two, one of them thrown against
      // the knockback x with 4 extra upward.
      if (_is_paddle_blade) {
        PT2.item_gen.CreateCarcass(-88, _transform.position, new Vector2(-attack_result.knock_back.x, 4f + attack_result.knock_back.y), true, true);
      } else {
        PT2.item_gen.CreateCarcass(-70, _transform.position, (.8f + .4f * Random.value) * attack_result.knock_back, true, attack_result.knock_back.x > 0f);
        PT2.item_gen.CreateCarcass(-71, _transform.position, new Vector2(-attack_result.knock_back.x, 4f + attack_result.knock_back.y), true, true);
      }
      PT2.item_gen.DropLoot(new Vector3(_transform.position.x, _transform.position.y + 1f), "P1_BIT_BOT", true);
      PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);

      if (_my_looping_audio != null) {
        _my_looping_audio.Release();
        _my_looping_audio = null;
      }
      gameObject.Recycle();
    }
    return false;
  }

  /// <summary>
  /// A returning mother eye ignores hits. Otherwise the mother eye keeps its hp: damage is
  /// multiplied (×5 for bombs, ×3 otherwise), increased by 3 and forwarded to great_mother. For
  /// example, 4 normal damage sends "dmg-15". Ordinary drones lose double for bombs.
  /// </summary>
  private bool _BeamDrone_AttackResult(Hurtbox.AttackResult attack_result) {
    if (StateFn == _STATE_MotherEyeReturning) {
      return false;
    }

    bool is_bomb = attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB);
    if (_special_behavior == 1) {
      if (is_bomb) {
        attack_result.final_damage_transferred *= 5;
      } else {
        attack_result.final_damage_transferred *= 3;
      }
      attack_result.final_damage_transferred += 3;
      PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
    } else if (is_bomb) {
      _hp -= (2 * attack_result.final_damage_transferred);
      PT2.item_gen.DisplayNumber(_transform.position, 2 * attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
    } else {
      _hp -= attack_result.final_damage_transferred;
      PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred);
    }

    _destination = Vector2.zero;
    _gravity = -25f;
    _momentum.x = 3f * attack_result.knock_back.x;
    _momentum.y = attack_result.knock_back.y;

    // Knockback of magnitude 13 or more, or any bomb, selects the two-piece carcass and the full
    // spin.
    bool is_big_knockback = (attack_result.knock_back.magnitude >= 13f || is_bomb);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.zero, DIRECTION.NONE, "c44a0d");
    // The mother eye never takes the death path; it is only stunned.
    if (_hp <= 0 && _special_behavior != 1) {
      if (ObjectPool.IsARecycled(gameObject)) return false;

      if (_my_looping_audio != null) {
        _my_looping_audio.Release();
        _my_looping_audio = null;
      }

      PT2.sound_g.PlayUncommonSfx("bit_bot_death", _transform.position, 1f, .25f, GL.M_RandomPitch(1f, 0.1f));
      PT2.sound_g.PlayUncommonSfx("beam_drone_hurt" + (Random.value < .5f ? "1" : "2"), _transform.position, 1f, .4f, GL.M_RandomPitch(0.75f, 0.15f), 0.25f);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.UP, GL.cyan_color);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP, GL.white_color);
      
      if (is_big_knockback) {
        PT2.item_gen.CreateCarcass(-81, _transform.position, (.8f + .4f * Random.value) * attack_result.knock_back, true, attack_result.knock_back.x > 0f);
        PT2.item_gen.CreateCarcass(-80, _transform.position, (1.7f + .6f * Random.value) * attack_result.knock_back, true, attack_result.knock_back.x > 0f);
      } else {
        PT2.item_gen.CreateCarcass(-79, _transform.position, (1.7f + .6f * Random.value) * attack_result.knock_back, true, attack_result.knock_back.x > 0f);
      }
      PT2.item_gen.DropLoot(new Vector3(_transform.position.x, _transform.position.y + 1f), "P1_EVIL_EYE", true);
      PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
      gameObject.Recycle();
      return true;
    } else {
      PT2.juicer.J_ShakeZero(_graphic_parent.transform, .25f);
      if (_special_behavior == 1) {
        PT2.GIS_ProcessInstructions("send_message,great_mother,dmg-" + attack_result.final_damage_transferred);
        PT2.juicer.J_RotateTween(_graphic_parent.transform, attack_result.knock_back.x < 0f ? -720f : 720f, Vector3.one, 1f, LeanTweenType.easeOutCirc);
        PT2.juicer.J_ScaleSineWobble(_propeller_sprite.transform, .25f, 0.65f, 2);
        PT2.juicer.J_RainbowFlash(_propeller_sprite, .5f);
      } else {
        if (is_big_knockback) {
          PT2.juicer.J_RotateTween(_graphic_parent.transform, attack_result.knock_back.x < 0f ? -720f : 720f, Vector3.one, 1f, LeanTweenType.easeOutCirc);
        } else {
          PT2.juicer.J_RotateSineWobble(_graphic_parent.transform, 1f, 7.5f * attack_result.knock_back.magnitude, 2, false);
        }
        PT2.juicer.J_ScaleSineWobble(_propeller_sprite.transform, .25f, 0.15f, 2);
        PT2.sound_g.PlayUncommonSfx("beam_drone_hurt" + (Random.value < .5f ? "1" : "2"), _transform.position, 1f, .4f, GL.M_RandomPitch(1f, 0.15f), 0.15f);
      }
      _Drone_GoToState(DRONE_STATE.STUNNED);
    }
    return false;
  }


  // ---------------------------
  //  The Great Mother (IMPORTANT) (COMMAND)
  // ---------------------------

  public void GreatMother_PopEyeOutOfSocket(Vector3 socket_position) {
    // Places the eye at the socket and enters FLYING, which picks a random hop and syncs the beam
    // timer. _destination is then overwritten with one of three map points chosen at random (below
    // 0.34, below 0.67, otherwise). Calling FLYING after setting the point would replace it.
    _transform.position = socket_position;
    _target = PT2.gale_script.GetTransform();
    _gun_sprite.transform.localScale = Vector3.zero;
    _Drone_GoToState(DRONE_STATE.FLYING);
    float r = Random.value;
    if (r < 0.34f) {
      _destination = PT2.GIS_ParseVec("tmx(71/29)");
    } else if (r < .67f) {
      _destination = PT2.GIS_ParseVec("tmx(71/31)");
    } else {
      _destination = PT2.GIS_ParseVec("tmx(71/33)");
    }
  }

  /// <summary>
  /// Makes the socket the target; FixedUpdate then pulls the eye toward it at 5 times the remaining
  /// distance per second, but only when _special_behavior is 1. The trail starts at the current
  /// position.
  /// </summary>
  public void GreatMother_ReturnToSocket(Transform eye_socket) {
    _target = eye_socket;
    _momentum = _transform.position;
    _destination = eye_socket.position;
    Vector2 pc = GL.M_GetPointOnCircle(_transform.position, 1.25f, GL.M_Vector2ToAngle(_transform.position - _destination));
    PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.P1_WARP_EFFECT_2, _transform.position, pc, GL.cyan_color);
    _Drone_GoToState(DRONE_STATE.MOTHER_EYE_RETURN);
  }

  /// <summary>
  /// Releases the audio, moves the scene object registered as "dead_eye" to this position (if
  /// registered) and shakes its sprite, draws two crossing lightning lines, then recycles.
  /// </summary>
  public void GreatMother_DestroyedReplaced() {
    if (_my_looping_audio != null) {
      _my_looping_audio.Release();
      _my_looping_audio = null;
    }
    if (PT2.director.name_transform_map.ContainsKey("dead_eye")) {
      PT2.director.name_transform_map["dead_eye"].position = _transform.position;
      Transform sprite = PT2.director.name_transform_map["dead_eye"].GetComponentInChildren<SpriteRenderer>().transform;
      PT2.juicer.J_ShakeZero(sprite, .25f, .2f);
    }
    PT2.p_g.GenerateClineParticles(
      ParticleGenerator.CLINE_PART.LIGHTNING,
      new Vector3(_transform.position.x - 5f, _transform.position.y - 5f), new Vector3(_transform.position.x + 5f, _transform.position.y + 5f)
    );
    PT2.p_g.GenerateClineParticles(
      ParticleGenerator.CLINE_PART.LIGHTNING,
      new Vector3(_transform.position.x - 5f, _transform.position.y + 5f), new Vector3(_transform.position.x + 5f, _transform.position.y - 5f)
    );
    gameObject.Recycle();
  }

  // ---------------------------
  //  Physics Events
  // ---------------------------

  private void FixedUpdate() {
    // Time.deltaTime inside FixedUpdate is the fixed step, so tick counters and _wait_time advance
    // together. The state runs before movement, so movement uses values set this tick.
    _wait_time += Time.deltaTime;
    if (StateFn != null) { StateFn(); }

    // The scrapper always moves through Mover2 by (_destination + _momentum) × dt. Gravity acts on
    // momentum, clamped at _terminal_vy, and momentum is damped 5% per tick.
    if (_type == ENEMY_TYPE.P1_FLYING_SCRAPPER) {
      // Gravity
      _momentum.y += _gravity * Time.deltaTime;
      if (_momentum.y < _terminal_vy) {
        _momentum.y = _terminal_vy;
      }

      // MOVE
      _mover2.Move(Time.deltaTime * (_destination + _momentum));
      _momentum *= .95f;
    } else if (_type == ENEMY_TYPE.P1_BEAM_DRONE) {
      // A flying drone covers 3 times its remaining distance per second, so it slows as it nears;
      // 6 units away on a 0.02-second step it moves 0.36. The stunned drone moves inside its own
      // state instead.
      if (StateFn == _STATE_DroneFlying) {
        Vector3 diff = _destination - _transform.position;
        _mover2.Move(3f * Time.deltaTime * diff);
      } else if (_special_behavior == 1 && StateFn == _STATE_MotherEyeReturning) {
        Vector3 diff = _target.position - _transform.position;
        _mover2.Move(5f * Time.deltaTime * diff);
      }
    }
  }

  // ---------------------------
  //  Enums
  // ---------------------------

  public enum ENEMY_TYPE {
    P1_BIT_BOT, P1_SAW_BOT, P1_FLYING_SCRAPPER, P1_BEAM_DRONE
  }
}
