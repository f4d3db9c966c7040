/*
 * Runs one enemy as a state machine. _GoToState sets up each state's velocity, animation, sounds
 * and StateFn delegate. FixedUpdate then advances a shared timer, runs StateFn, applies gravity
 * and moves the body through Mover2. Initialize_Borg has to run first: it picks the starting state
 * and requests the looping audio object that later states and every removal path use. While
 * aggroed, the idle and landing states hand control to _ChooseNextAttack, and string events
 * arriving through InformStringEvent fire the actual hitboxes and projectiles. Damage comes in
 * through ReceiveAttackResult, which either knocks the enemy into a hurt state or spawns carcasses
 * and recycles the object.
 */
using UnityEngine;
using System;
using UnityEngine.Rendering;
using Rewired;

/// <summary>
/// Other objects reach this one only through its public members: Initialize_Borg and MakeMobType
/// for setup, InformAttackResult and ReceiveAttackResult for combat, InformStringEvent and
/// InformEvent for messages, and the static Borg_BreakIntoPieces.
/// </summary>
public class BorgLogic:MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
  // other scripts that own this asset's internal objects
  private Hitbox _hitbox;
  /// <summary>
  /// Second hitbox, carrying the p1_borg_hort_slash stats assigned in Start; it is deactivated on
  /// setup and on death, and activated only when ATK_HORT_SLASH_X is entered.
  /// </summary>
  private Hitbox _hitbox2;
  private Hurtbox _hurtbox;

  // etc
  private Action StateFn;
  private Mover2 _mover2;
  private Animator _anim;
  private SpriteRenderer _sprite;
  private Transform _transform;
  private LoopingAudioLogic _my_looping_audio;

  /// <summary>
  /// Velocity in units per second; FixedUpdate multiplies it by the step time before passing it to
  /// Mover2, while states overwrite or damp it directly.
  /// </summary>
  private Vector3 _velocity;
  /// <summary>
  /// Extra horizontal push from light hits, added to _velocity.x when moving and multiplied by 0.9
  /// each fixed step until it drops below 0.01 and snaps to zero; a push of 5.0 fades out after
  /// about 59 steps.
  /// </summary>
  private float _momentum_x;
  /// <summary>
  /// Hit points: 52 from Initialize_Borg, 30 after MakeMobType, and 1 on entering the CUTSCENE
  /// state.
  /// </summary>
  private int hp;
  /// <summary>
  /// Per-state timer, grown by the step time in FixedUpdate and reset by _GoToState; states that
  /// need a fixed duration set it negative and leave once it passes a threshold, so -1.25 gives a
  /// 1.25 second standing attack.
  /// </summary>
  private float _wait_time;
  /// <summary>
  /// Scratch counters zeroed on every state change; each state uses them for its own step counts or
  /// as one-shot flags.
  /// </summary>
  private int _misc_counter, _misc_counter2;

  /// <summary>
  /// Set by the alert and attack states and cleared by IDLE, SENTRY and SENTRY_ALT; it blocks
  /// repeated alerts in InformEvent and picks AGGRO_IDLE over IDLE after a landing.
  /// </summary>
  private bool _aggroed; //once in combat, we have to try to fight to the death??? (or till the player warps; prefab should have flexibility later, though.
  /// <summary>
  /// Counts consecutive attack choices made while aggro can be lost and the target is more than 8
  /// units away; _ChooseNextAttack falls back to IDLE on the eighth one.
  /// </summary>
  private int _pointless_action_count;
  /// <summary>
  /// Raised when pacing meets a wall or chasm; the next entry into PACE_FORWARD flips the facing
  /// and clears it.
  /// </summary>
  private bool _turn_around;

  /// <summary>
  /// The last attack started, or HURTING after a heavy hit; _ChooseNextAttack halves the weight of
  /// whichever attack is stored here.
  /// </summary>
  private BORG_STATE _prev_attack;
  private string _instruction, _object_code; //don't ask me why i opted for GIS instructions
  private string _defeated_GIS, _alerted_GIS; //instructions it'll GIS on events
  private float _gravity, _terminal_vy;
  /// <summary>
  /// True when Initialize_Borg received any special_instruction; FixedUpdate then spawns a
  /// lingering particle every 21 fixed steps, counted in _shiny_count, and a killing blow clears
  /// it.
  /// </summary>
  private bool _shiny;
  private int _shiny_count;
  /// <summary>
  /// Starts true in Initialize_Borg; entering SPAWNING_IN clears it, so real-time spawns keep
  /// chasing however far away the target gets.
  /// </summary>
  private bool _can_lose_aggro;
  private bool _is_mob_type;

  /// <summary>
  /// Offsets from the target that _UpdateSpeedAndDirection steers toward during the hover attack;
  /// Initialize_Borg sets them from the static rotation counter.
  /// </summary>
  private float _follow_gale_offset_x;
  private float _follow_gale_offset_y;
  /// <summary>
  /// Static, so one value is shared by every instance and each Initialize_Borg call moves it on by
  /// one.
  /// </summary>
  private static int _AIR_ROTATION_OFFSET = 0; //used to arrange the Borgs in our chase cutscene; prevents them from stacking up and flying in a line.

  private void Awake()
  {
    // Caches components; the SpriteRenderer comes from the same child as the Animator, and the
    // SpriteEventScript is handed this object as its client.
    _transform = this.transform;
    _anim = this.GetComponentInChildren<Animator>();
    _sprite = _anim.GetComponent<SpriteRenderer>();
    _mover2 = this.GetComponent<Mover2>();
    this.GetComponentInChildren<SpriteEventScript>().client = this;


    _hurtbox = this.GetComponentInChildren<Hurtbox>();
    // Hitboxes are told apart by child name: the one named "Hitbox" becomes _hitbox (vertical
    // slash) and any other becomes _hitbox2, so with more than two children the last non-matching
    // one wins.
    Hitbox[] my_hitboxes = this.GetComponentsInChildren<Hitbox>();
    for(int i = 0; i < my_hitboxes.Length; i++)
    {
      if(my_hitboxes[i].transform.name == "Hitbox")
      {
        _hitbox = my_hitboxes[i];
      }
      else
      {
        _hitbox2 = my_hitboxes[i];
      }
    }
  }

  void Start()
  {
    //TRAPPING Borg onto one layer, she is used for special spawning purposes.
    gameObject.tag = GL.tag_enemy_ghost;
    // Collision rule, hurtbox shape and attack stats are set once here and are not touched by
    // Initialize_Borg.
    _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);

    //SET HURTBOX
    _gravity = -38.0f; _terminal_vy = -15.0f;
    _hurtbox.defense = 4;
    _hurtbox.poise = 2.0f;
    _hurtbox.SetColliderSize(new Vector2(1.0f, 2.25f), Vector2.zero);
    _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_H;

    //SET HITBOXES
    _hitbox.attack_stats = DB.AT_map["p1_borg_vert_slash"];
    _hitbox2.attack_stats = DB.AT_map["p1_borg_hort_slash"];
  }
  public void MakeMobType()
  {
    // Initialize_Borg resets hp to 52 and _is_mob_type to false, so this only takes effect when
    // called after it; mob types drop no loot on death.
    hp = 30; _is_mob_type = true;
  }

  //mob type will have to be instantiated via PREFAB, because otherwise the hitbox prefab connection can't be made.
  public BorgLogic Initialize_Borg(string object_code, string defeated_GIS, string alerted_GIS, bool face_right,  string instruction,
    string special_instruction = null,
    string sort_order = null, 
    bool use_all_bright = false)
  {
    // The counter runs 1, 2, 3, 0, 1 and so on across calls, so the first four instances set up
    // get hover offsets (7,5), (7,4), (6,5) and (6,4), which keeps them from flying along the same
    // line.
    _AIR_ROTATION_OFFSET = (_AIR_ROTATION_OFFSET + 1) % 4;
    if (_AIR_ROTATION_OFFSET == 0)
    {
      _follow_gale_offset_x = 6.0f; _follow_gale_offset_y = 4.0f;
    }
    else if (_AIR_ROTATION_OFFSET == 1)
    {
      _follow_gale_offset_x = 7.0f; _follow_gale_offset_y = 5.0f;
    }
    else if (_AIR_ROTATION_OFFSET == 2)
    {
      _follow_gale_offset_x = 7.0f; _follow_gale_offset_y = 4.0f;
    }
    else
    {
      _follow_gale_offset_x = 6.0f; _follow_gale_offset_y = 5.0f;
    }

    _object_code = object_code; _defeated_GIS = defeated_GIS; _alerted_GIS = alerted_GIS;
    // Every field a state reads is reset here, so a recycled object starts clean; the method
    // returns this for chaining and throws on an unrecognised instruction.
    _instruction = instruction; hp = 52; _prev_attack = BORG_STATE.IDLE;
    _is_mob_type = false;

    _turn_around = false;
    // Only whether special_instruction is null matters; its content is not read.
    _shiny = special_instruction != null;
    _momentum_x = 0.0f;
    _can_lose_aggro = true;

    // The looping audio object requested here is released on each path that recycles this object
    // (death, event 66, off_map), and states switch its clip between "borg_step" and "borg_hover".
    _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
    _my_looping_audio.Follow(_transform);
    _my_looping_audio.SetUp(false, 0, "borg_step",
      false, 1.0f, 1.0f, 1.0f, 20f,
      true);
    _my_looping_audio.Stop();

    _velocity = Vector3.zero;
    _wait_time = -1.0f + 0.25f * UnityEngine.Random.value;
    // The sign of localScale.x is the facing used everywhere in this class: positive faces right,
    // GL.flipped_x faces left.
    _transform.localScale = face_right ? Vector3.one : GL.flipped_x;
    _sprite.transform.localScale = Vector3.one;

    _hitbox2.Deactivate(0.0f);
    _hurtbox.Activate(true, 0.0f, 0.0f);

    //other aesthetic factors, like color, invincibility flag, etc
    _sprite.color = Color.white;
    // use_all_bright picks the always-bright material; otherwise the sprite uses the adaptive
    // light group.
    _sprite.material = use_all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;

    //cherry on top: sorting layer
    if (sort_order == null)
    {
      GL.ResolveSpriteRenderOrder(_sprite, GL.M_CreateSortOrder_GameObjects40s());
    }
    else
    {
      GL.ResolveSpriteRenderOrder(_sprite, sort_order);
    }

    //NOW, start it!
    if (instruction != null)
    {
      if (instruction == "pacing")
      {
        // "pacing" starts in IDLE, which moves to PACE_FORWARD after 2 seconds and alternates from
        // there.
        _GoToState(BORG_STATE.IDLE);
      }
      else if (instruction == "sentry")
      {
        _GoToState(BORG_STATE.SENTRY);
      }
      else if (instruction == "sentry_alt")
      {
        _GoToState(BORG_STATE.SENTRY_ALT);
      }
      else if (instruction == "real_time_spawn")
      {
        _GoToState(BORG_STATE.SPAWNING_IN);
      }
      else if (instruction == "cutscene")
      {
        _GoToState(BORG_STATE.CUTSCENE);
      }
      else{ throw new Exception("Unrecognized instruction passed to Borg!! Culprit: " + instruction); }

    }
    else
    {
      _GoToState(BORG_STATE.IDLE);
    }

    return this;
  }
  //almost every single enemy will use an object that tracks what state they are in, and has a separate delegate operation for each.
  //call this to start your actions. Also fully initializes, so just don't use the constructor.
  private void _GoToState(BORG_STATE new_state, float new_wait_time = 0.0f)
  {
    // Timer, counters and gravity are reset before the switch, so any case needing a countdown
    // must assign _wait_time after this point, and callers such as ReceiveAttackResult must set
    // _wait_time after this call returns.
    _wait_time = new_wait_time;
    _misc_counter = 0;
    _misc_counter2 = 0;
    _gravity = -38.0f;

    //a housekeeping step before you exit any state: if it happened to be SPAWN_IN, make sure the borg sprite wasn't left invisible!
    if(StateFn == _STATE_SpawningIn)
    {
      _can_lose_aggro = false;
      _sprite.color = Color.white;
    }

    bool flip = PT2.gale_script.GetTransform().position.x > _transform.position.x; //true if flipping Borg

    switch (new_state)
    {
      case BORG_STATE.SPAWNING_IN:
        // SPAWNING_IN reuses _STATE_Jump2 with the falling animation, so the enemy drops in and,
        // once grounded after 0.5 seconds, passes through JUMP_LAND_IDLE into AGGRO_IDLE because
        // _aggroed is set.
        _SetFacing(true, false); //ensure we face gale on our way in.
        _aggroed = true; _anim.SetInteger(GL.anim, 3); _velocity = Vector3.zero; _can_lose_aggro = false;
        StateFn = _STATE_Jump2;
        break;

      case BORG_STATE.CUTSCENE:
        // With StateFn null, only gravity and movement run until something such as the "fight!"
        // event moves it to AGGRO_IDLE; at 1 hp, any hit of at least 1 damage kills it.
        hp = 1; _velocity.x = 0.0f; _anim.SetInteger(GL.anim, 0);  StateFn = null;
        break;

      case BORG_STATE.IDLE:
      case BORG_STATE.SENTRY:
      case BORG_STATE.SENTRY_ALT:
        //speed down
        PT2.sound_g.PlayUncommonSfx("borg_idle" + UnityEngine.Random.Range(1, 4), _transform.position, 1.0f, 0.7f, GL.M_RandomPitch(1.0f, 0.1f));
        _aggroed = false; _pointless_action_count = 0;
        _velocity.x = 0.0f; _anim.SetInteger(GL.anim, 0);
        if (new_state == BORG_STATE.IDLE)
        {
          StateFn = _STATE_Idle;
        }
        else if (new_state ==BORG_STATE.SENTRY)
        {
          StateFn = _STATE_Sentry;
        }
        else
        {
          StateFn = _STATE_SentryAlt;
        }
        break;

      case BORG_STATE.PACE_FORWARD:
        if(_turn_around)
        {
          // Consumes the turn flag raised by _STATE_Pace, so the enemy walks back the way it came.
          _transform.localScale = _transform.localScale.x > 0.0f ? GL.flipped_x : Vector3.one;
        }

        _turn_around = false;
        _velocity.x = _transform.localScale.x > 0.0f ? 2.5f : -2.5f;
        _anim.SetInteger(GL.anim, 1);
        // A random start of 0 to 6 staggers the first environment scan, because _STATE_Pace scans
        // only once the counter reaches 6.
        _misc_counter = UnityEngine.Random.Range(0, 7);
        StateFn = _STATE_Pace;
        break;

      case BORG_STATE.JUMP_1:
        _velocity.x = 0.0f;
        _anim.SetInteger(GL.anim, 5);
        // The crouch lasts 0.375 seconds before _STATE_Jump1 launches the jump.
        _wait_time = -0.375f;
        StateFn = _STATE_Jump1;
        break;

      case BORG_STATE.JUMP_2:
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.725f, 0.0f),
          -1, 0.7f * Vector2.one, DIRECTION.NONE, GL.white_color);
        // Launch of 7 forward and 20 up; with gravity -38 the apex comes about 0.53 seconds later.
        _velocity = new Vector3(_transform.localScale.x > 0.0f ? 7.0f : -7.0f, 20.0f, 0.0f);
        _anim.SetInteger(GL.anim, 2);
        StateFn = _STATE_Jump2;
        break;

      case BORG_STATE.JUMP_LAND_IDLE:
        // The recursive call runs first, resetting counters and setting animation 0, and the lines
        // after it then override the animation with the landing pose 4; the state is already
        // AGGRO_IDLE or IDLE by then.
        _GoToState(_aggroed ? BORG_STATE.AGGRO_IDLE : BORG_STATE.IDLE);
        _my_looping_audio.PlayOneShot(0.9f); _anim.SetInteger(GL.anim, 4);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.0f, _transform.position.y - 0.875f, 0.0f),
          -1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.0f, _transform.position.y - 0.875f, 0.0f),
          -1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color);
        break;

      case BORG_STATE.ATK_VERT_SLICE_1:
        _prev_attack = BORG_STATE.ATK_VERT_SLICE_1; _aggroed = true; _SetFacing(true, false);
        _velocity.x = _transform.localScale.x > 0.0f ? 6.0f : -6.0f; _anim.SetInteger(GL.anim, 6);
        // Random start for the counter so that instances scan on different steps during the
        // run-up.
        _misc_counter = UnityEngine.Random.Range(0, 7);
        StateFn = _STATE_RunUpToSlash;
        break;

      case BORG_STATE.ATK_VERT_SLICE_X:
        PT2.sound_g.PlayUncommonSfx("borg_to_swing", _transform.position, 1.0f, 0.7f, 1.1f);
        _aggroed = true; _anim.SetInteger(GL.anim, 13); _SetFacing(true, false);
        // Only the wind-up is timed here; the actual strike comes from the "vert_slice_atk" string
        // event while the 1.25 second countdown runs.
        StateFn = _STATE_StandingAttack; _wait_time = -1.25f;
        break;

      case BORG_STATE.GRENADE_SHOT_X:
      case BORG_STATE.ARTILLERY_SHOT_X:
        _aggroed = true; _SetFacing(true, false);
        StateFn = _STATE_StandingAttack;
        if (new_state == BORG_STATE.GRENADE_SHOT_X)
        {
          _prev_attack = BORG_STATE.GRENADE_SHOT_X;
          PT2.sound_g.PlayUncommonSfx("borg_to_shoot", _transform.position, 1.0f, 0.7f, GL.M_RandomPitch(1.1f, 0.05f));
          PT2.sound_g.PlayUncommonSfx("wrecker_loadshot", _transform.position, 0.8f, 0.5f, 1.25f);
          // The grenade stance lasts 2.0 seconds, and the shot leaves on the "fire_proj" event.
          _anim.SetInteger(GL.anim, 16); _wait_time = -2.0f;
        }
        else
        {
          _prev_attack = BORG_STATE.ARTILLERY_SHOT_X;
          PT2.sound_g.PlayUncommonSfx("borg_to_shoot", _transform.position, 1.0f, 0.7f, GL.M_RandomPitch(0.9f, 0.05f));
          PT2.sound_g.PlayUncommonSfx("turret_windup", _transform.position, 0.8f, 0.5f, 1.25f);
          // The artillery stance lasts 2.857 seconds, and its three shots come from the
          // "artillery1" to "artillery3" events.
          _anim.SetInteger(GL.anim, 17); _wait_time = -2.857f;
        }
          break;

      case BORG_STATE.ATK_HOVER_BLAST_1:
        _prev_attack = BORG_STATE.ATK_HOVER_BLAST_1;
        PT2.sound_g.PlayUncommonSfx("borg_to_fly", _transform.position, 1.0f, 0.7f, GL.M_RandomPitch(1.0f, 0.1f));
        _aggroed = true; _velocity.x = 0.0f; _anim.SetInteger(GL.anim, 14); _SetFacing(true, false);
        // The hover crouch lasts 1.4 seconds before _STATE_HoverBlast1 launches upward.
        _wait_time = -1.4f; StateFn = _STATE_HoverBlast1;
        break;

      case BORG_STATE.ATK_HOVER_BLAST_2:
        _aggroed = true; _SetFacing(true, false); _gravity = -30.0f;
        // A launch of 17 up under gravity -30 reaches its apex after about 0.57 seconds, which is
        // when _STATE_HoverBlast2 starts braking.
        _velocity = new Vector3(_transform.localScale.x > 0.0f ? 3.0f : -3.0f, 17.0f, 0.0f);
        _anim.SetInteger(GL.anim, 2);
        StateFn = _STATE_HoverBlast2;
        break;

      case BORG_STATE.ATK_HOVER_BLAST_3:
        PT2.sound_g.PlayUncommonSfx("robo_rocket_fist_launch", _transform.position, 1.0f, 0.7f, GL.M_RandomPitch(1.0f, 0.1f));
        // Switches the shared loop to "borg_hover" for the flight; ATK_HOVER_FALL and HURTING set
        // it back to "borg_step".
        _my_looping_audio.SetUp(false, -1, "borg_hover",
          true, 1.0f, 0.5f, 1.0f, 50.0f,
          true);
        _my_looping_audio.Play();
        _aggroed = true; _anim.SetInteger(GL.anim, 15);
        PT2.juicer.J_RotateSineWobble(_sprite.transform, 1.0f, 4.0f, 2);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 1.5f, 0.0f),
          1, new Vector2(0.7f,0.7f), DIRECTION.UP, "bce3f5");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, new Vector3(_transform.position.x, _transform.position.y - 1.5f, 0.0f),
          1, Vector2.zero, DIRECTION.UP, GL.cyan_color);
        StateFn = _STATE_HoverBlast3;
        break;

      case BORG_STATE.ATK_HOVER_FALL:
        PT2.sound_g.PlayUncommonSfx("borg_jump", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1.0f, 0.1f));
        _my_looping_audio.Play();
        _my_looping_audio.SetUp(false, 0, "borg_step",
          false, 1.0f, 1.0f, 1.0f, 20f,
          true);
        // The fall reuses _STATE_Jump2, so landing goes through JUMP_LAND_IDLE to AGGRO_IDLE
        // because _aggroed is still set.
        _anim.SetInteger(GL.anim, 3);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 1.5f, 0.0f),
          1, new Vector2(0.7f,0.7f), DIRECTION.UP, "bce3f5");
        StateFn = _STATE_Jump2;
        break;

      case BORG_STATE.HURTING:
        _prev_attack = BORG_STATE.HURTING;
        _my_looping_audio.Stop();
        _my_looping_audio.SetUp(false, 0, "borg_step",
          false, 1.0f, 1.0f, 1.0f, 20f,
          true);
        PT2.sound_g.PlayUncommonSfx("borg_hurt", _transform.position, 1.0f, 0.35f, GL.M_RandomPitch(1.0f, 0.05f), 0.25f);
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.3f, 2);
        PT2.juicer.J_ShakeZero(_sprite.transform, 0.75f, 0.0625f);
        _anim.SetInteger(GL.anim, -1);
        // Facing is taken from _velocity, which must already hold the knockback: a push to the
        // right makes it face left, toward where the hit came from.
        _transform.localScale = _velocity.x > 0.0f ? GL.flipped_x : Vector3.one;
        StateFn = _STATE_Hurt;
        break;

      case BORG_STATE.ALERTED:
        if(_alerted_GIS != null)
        {
          // Runs the alert instruction string only when one was given at setup.
          PT2.GIS_ProcessInstructions(_alerted_GIS, _transform.position);
        }
        _aggroed = true;
        _my_looping_audio.SetUp(false, 0, "borg_step",
          false, 1.0f, 1.0f, 1.0f, 20f,
          true);
        _my_looping_audio.Stop();
        // The allies are alerted one second later rather than at once.
        LeanTween.delayedCall(PT2.OBJ_CLR_ON_LVL_LOAD, 1.0f, _SendOutAlerts);
        PT2.item_gen.DisplaySymbol(_transform.position + Vector3.up, DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);
        _anim.SetInteger(GL.anim, 0); _velocity.x = 0.0f;
        _velocity.y = 5.0f;
        PT2.sound_g.PlayCommonSfx(199, _transform.position, 1.0f, 0.5f, 1.0f);
        // With the timer at -0.5 and _STATE_AggroIdle waiting for 0.5, one second passes before
        // the first attack choice, during which the enemy hops up at 5 units per second.
        StateFn = _STATE_AggroIdle; _wait_time = -0.5f;
        break;

      case BORG_STATE.AGGRO_IDLE:
        _aggroed = true; _velocity.x = 0.0f;_anim.SetInteger(GL.anim, 0);
        StateFn = _STATE_AggroIdle;
        break;

      case BORG_STATE.ATK_HORT_SLASH_1:
        _prev_attack = BORG_STATE.ATK_HORT_SLASH_1; _aggroed = true; _velocity.x = 0.0f;
        _anim.SetInteger(GL.anim, 10); _SetFacing(true, false);
        PT2.sound_g.PlayUncommonSfx("borg_to_swing", _transform.position, 1.0f, 0.7f, 0.95f);
        // The wind-up lasts until _STATE_AtkHortSlash1 sees the timer pass 1.125 seconds.
        StateFn = _STATE_AtkHortSlash1;
        break;

      case BORG_STATE.ATK_HORT_SLASH_2:
        _aggroed = true;
        // The lunge is 13 forward and 5 up; the hitbox's knockback angle follows the facing, 20
        // when facing right and 160 when facing left.
        _velocity = new Vector3(_transform.localScale.x > 0.0f ? 13.0f : -13.0f, 5.0f, 0.0f);
        _anim.SetInteger(GL.anim, 11);
        DIRECTION dird;
        if(_transform.localScale.x > 0.0f)
        {
          _hitbox2.attack_stats.knock_back_angle = 20.0f;
          // Dust is thrown opposite to the facing, behind the lunge.
          dird = DIRECTION.LEFT;
        }
        else
        {
          _hitbox2.attack_stats.knock_back_angle = 160.0f;
          dird = DIRECTION.RIGHT;
        }
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.5f, _transform.position.y - 0.625f, 0.0f),
          -1, 0.7f * Vector2.one, dird, GL.white_color);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.5f, _transform.position.y - 0.625f, 0.0f),
          -1, 0.7f * Vector2.one, dird, GL.white_color);
        StateFn = _STATE_AtkHortSlash2;
        break;

      case BORG_STATE.ATK_HORT_SLASH_X:
        _aggroed = true; PT2.sound_g.PlayUncommonSfx("borg_sword2", _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.05f));
        _anim.SetInteger(GL.anim, 12);
        PT2.sound_g.PlayCommonSfx(174, _transform.position, 1.0f, 0.35f, 0.8f);
        StateFn = _STATE_AtkHortSlash3;
        // Entering the final slash is the only place _hitbox2 is switched on.
        _hitbox2.Activate(0.1f, 0.0f);
        _SwordParticles();
        break;

      default: break;
    }
  }

  /// <summary>
  /// Stands still, damping sliding while grounded, and checks for the player every 8 fixed steps
  /// without ever patrolling.
  /// </summary>
  private void _STATE_Sentry()
  {
    if (_mover2.collision_info.below){ _velocity.x *= 0.85f;}
    _misc_counter ++;
    if(_misc_counter % 8 == 0)
    {
      _misc_counter = 0;
      if(_SpotPlayer())
      {
        _GoToState(BORG_STATE.ALERTED);
      }
    }
  }
  /// <summary>
  /// The counter is not reset here, so it keeps climbing: a sight check every 8 steps and a wobble
  /// at step 160. After 4 seconds it flips facing and re-enters SENTRY_ALT, which resets the
  /// counter and timer and replays an idle sound, giving a repeating look-around.
  /// </summary>
  private void _STATE_SentryAlt()
  {
    if (_mover2.collision_info.below){ _velocity.x *= 0.85f;}
    _misc_counter ++;
    if(_misc_counter % 8 == 0)
    {
      if(_SpotPlayer())
      {
        _GoToState(BORG_STATE.ALERTED);
      }
    }
    if(_misc_counter == 160)
    {
      PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.4f, 0.1f, 2);
    }
    if(_wait_time > 4.0f)
    {
      _transform.localScale = _transform.localScale.x > 0.0f ? GL.flipped_x : Vector3.one;
      _GoToState(BORG_STATE.SENTRY_ALT);
    }
  }
  /// <summary>
  /// Alpha is twice the timer, so the sprite fades in over half a second (a timer of 0.25 gives
  /// alpha 0.5) before an attack is chosen.
  /// </summary>
  private void _STATE_SpawningIn()
  {
    _sprite.color = new Color(1.0f, 1.0f, 1.0f, 2.0f * _wait_time);
    if(_wait_time > 0.5f)
    {
      _sprite.color = Color.white; _ChooseNextAttack();//update Borg beheaviour according to our positions
    }
  }
  /// <summary>
  /// Looks for the player every 10 steps, since the counter must exceed 9, and starts pacing after
  /// 2 seconds of standing.
  /// </summary>
  private void _STATE_Idle()
  {
    if (_mover2.collision_info.below){ _velocity.x *= 0.85f;}
    _misc_counter ++;
    if(_misc_counter > 9)
    {
      _misc_counter = 0;
      if(_SpotPlayer())
      {
        _GoToState(BORG_STATE.ALERTED);
      }
    }
    if(_wait_time > 2.0f)
    {
      _GoToState(BORG_STATE.PACE_FORWARD);
    }
  }
  /// <summary>
  /// Acts once every 6 steps. A wall or chasm ahead sends it to IDLE with a turn queued, a low
  /// obstacle starts a jump, and a clear path keeps it walking until 2 seconds have passed, when it
  /// rests in IDLE again.
  /// </summary>
  private void _STATE_Pace()
  {
    _misc_counter++;
    if(_misc_counter < 6)
    {
      return;
    }
    _misc_counter = 0;
    if(_SpotPlayer())
    {
      _GoToState (BORG_STATE.ALERTED);
    }
    else
    {
      //see if you can move forward...
      RECOMMENDED_COA coa = _ScanEnvironment(_transform.localScale.x > 0.0f);
      if (coa == RECOMMENDED_COA.MOVE_FORWARD)
      {
        if(_wait_time > 2.0f)
        {
          _GoToState(BORG_STATE.IDLE);
        }
      }
      else if(coa == RECOMMENDED_COA.TURN_BACK_CHASM || coa == RECOMMENDED_COA.TURN_BACK_WALL)
      {
        _GoToState(BORG_STATE.IDLE);
        _turn_around = true;
      }
      else if(coa == RECOMMENDED_COA.JUMP)
      {
        _GoToState(BORG_STATE.JUMP_1);
      }
    }
  }
  /// <summary>
  /// Strikes as soon as the player is within 3 units in front. Otherwise it scans on every second
  /// step; while the target is behind, each scan adds 0.1 seconds to the timer so the run-up ends
  /// sooner, and a blocked path triggers the strike at once.
  /// </summary>
  private void _STATE_RunUpToSlash()
  {
    if (_SpotPlayer(3.0f))
    {
      _GoToState(BORG_STATE.ATK_VERT_SLICE_X);
    }
    else
    {
      _misc_counter ++;
      if(_misc_counter % 2 == 0){return; } //optimize
      //see if you can move forward...
      RECOMMENDED_COA coa = _ScanEnvironment(_transform.localScale.x > 0.0f);
      if (coa == RECOMMENDED_COA.MOVE_FORWARD)
      {
        //make sure player is BEHIND ME
        if(_transform.localScale.x > 0.0f)
        {
          if(PT2.gale_script.GetTransform().position.x < _transform.position.x)
          {
            _wait_time += 0.1f;
          }
        }
        else
        {
          if(PT2.gale_script.GetTransform().position.x > _transform.position.x)
          {
            _wait_time += 0.1f;
          }
        }

        if(_wait_time > 3.0f)
        {
          _GoToState(BORG_STATE.ATK_VERT_SLICE_X);
        }
      }
      else if(coa == RECOMMENDED_COA.TURN_BACK_CHASM || coa == RECOMMENDED_COA.TURN_BACK_WALL || coa == RECOMMENDED_COA.JUMP)
      {
        _GoToState(BORG_STATE.ATK_VERT_SLICE_X);
      }
    }
  }
  private void _STATE_Jump1()
  {
    // The jump sound plays once, about 0.025 seconds into the 0.375 second crouch, using the
    // counter as a one-shot flag.
    if (_misc_counter == 0 && _wait_time > -0.35f)
    {
      PT2.sound_g.PlayUncommonSfx("borg_jump", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1.0f, 0.1f));
      _misc_counter = 1;
    }
    if (_mover2.collision_info.below){ _velocity.x *= 0.85f;}
    if(_wait_time > 0.0f)
    {
      _GoToState(BORG_STATE.JUMP_2);
    }
  }
  private void _STATE_Jump2()
  {
    // Friction waits 0.1 seconds so the launch speed is not damped on the steps where the body is
    // still touching the ground.
    if (_wait_time > 0.1f && _mover2.collision_info.below){ _velocity.x *= 0.85f;}
    // Switches to the falling animation once, on the first step moving downward.
    if(_misc_counter == 0 && _velocity.y < 0.0f)
    {
      _misc_counter = 1; _anim.SetInteger(GL.anim, 3);
    }
    if(_wait_time > 0.5f && _mover2.collision_info.below)
    {
      _GoToState(BORG_STATE.JUMP_LAND_IDLE);
    }
  }

  private void _STATE_Hurt()
  {
    if (_mover2.collision_info.below){ _velocity.x *= 0.85f;}
    // Leaves the hurt state only once grounded and past 0.1 seconds; since ReceiveAttackResult
    // starts the timer at -0.5, that is at least 0.6 seconds after the hit.
    if(_wait_time > 0.1f && _mover2.collision_info.below)
    {
      _GoToState(BORG_STATE.AGGRO_IDLE);
    }
  }
  private void _STATE_AggroIdle()
  {
    if (_mover2.collision_info.below){ _velocity.x *= 0.85f;}
    // Waits half a second between attacks before rolling the next one.
    if(_wait_time > 0.5f)
    {
      _ChooseNextAttack();
    }
  }
  private void _STATE_AtkHortSlash3()
  {
    if (_mover2.collision_info.below){ _velocity.x *= 0.88f;}
    // Snaps small speeds to zero so the slide after the slash stops fully instead of creeping.
    if(Mathf.Abs(_velocity.x) < 0.1f) { _velocity.x = 0.0f;}
    if(_wait_time > 1.0f)
    {
      _GoToState(BORG_STATE.AGGRO_IDLE);
    }
  }

  private void _STATE_HoverBlast1()
  {
    // Same one-shot jump sound as _STATE_Jump1, played at the same point in its crouch.
    if (_misc_counter == 0 && _wait_time > -0.35f)
    {
      PT2.sound_g.PlayUncommonSfx("borg_jump", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1.0f, 0.1f));
      _misc_counter = 1;
    }
    if (_mover2.collision_info.below){ _velocity.x *= 0.85f;}
    if(_wait_time > 0.0f)
    {
      _GoToState(BORG_STATE.ATK_HOVER_BLAST_2);
    }
  }
  private void _STATE_HoverBlast2()
  {
    // Once falling, it brakes _velocity by 0.85 per step for 9 steps and then starts hovering; the
    // 5 second check is a fallback if it never starts falling.
    if(_misc_counter == 0 && _velocity.y < 0.0f)
    {
      _misc_counter = 1; _anim.SetInteger(GL.anim, 3);
    }
    if(_misc_counter == 1)
    {
      _misc_counter2++;
      _velocity *= 0.85f;
      if(_misc_counter2 > 8)
      {
        _GoToState(BORG_STATE.ATK_HOVER_BLAST_3);
      }
    }
    if(_wait_time > 5.0f)
    {
      _GoToState(BORG_STATE.ATK_HOVER_BLAST_3);
    }
  }
  private void _STATE_HoverBlast3()
  {
    // Re-aims toward the target every 5 steps while gravity is skipped in FixedUpdate. The second
    // counter runs a cycle: charge flash at 170, lasers at 200, 205 and 210, then it is set back
    // to 30. The first volley therefore comes 200 steps in and later ones every 140 steps, until
    // the flight ends after 10 seconds.
    _misc_counter++;
    //chase gale
    if(_misc_counter > 4)
    {

      _UpdateSpeedAndDirection();
      _SetFacing(true, false);
      _misc_counter = 0;
    }
    _misc_counter2++;
    if(_misc_counter2 == 170)
    {
      PT2.juicer.J_BCFlashAdvanced(_sprite, false, GL.C_HexToColor("6800ff", 255), Color.white, 0.3f, 4);
      PT2.sound_g.PlayUncommonSfx("scrapper_charge", _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.05f));
    }
    if(_misc_counter2 == 200)
    {
      _ShootEyeLaser();
    }
    if(_misc_counter2 == 205)
    {
      _ShootEyeLaser();
    }
    if(_misc_counter2 == 210)
    {
      _ShootEyeLaser(); _misc_counter2 = 30;
    }


    if(_wait_time > 10.0f)
    {
      _GoToState(BORG_STATE.ATK_HOVER_FALL);
    }
  }
  private void _STATE_StandingAttack()
  {
    if (_mover2.collision_info.below){ _velocity.x *= 0.85f;}
    // Shared by the vertical slice, grenade and artillery stances: holds position until the
    // negative timer set on entry reaches zero.
    if(_wait_time > 0.0f)
    {
      _GoToState(BORG_STATE.AGGRO_IDLE);
    }
  }

  private void _STATE_AtkHortSlash1()
  {
    // Wind-up before the lunge; the timer starts from zero here, so this is 1.125 seconds.
    if(_wait_time > 1.125f)
    {
      _GoToState(BORG_STATE.ATK_HORT_SLASH_2);
    }
  }
  private void _STATE_AtkHortSlash2()
  {
    // The lunge ends on the first grounded step after 0.2 seconds in the air.
    if(_wait_time > 0.2f && _mover2.collision_info.below)
    {
      _GoToState(BORG_STATE.ATK_HORT_SLASH_X);
    }
  }

  /// <summary>
  /// Probes four points look_ahead_x ahead at heights +0.5, -0.75, -1.375 and -2.75. The checks are
  /// ordered: a clear path over ground moves forward, both upper probes solid means a wall, and
  /// only the low probe solid means a step to jump. With no ground at the two lowest probes, a
  /// one-way platform between the low and ground probes still counts as walkable. For example, a 1
  /// unit step ahead fills only the -0.75 probe and returns JUMP, and any other mix also moves
  /// forward.
  /// </summary>
  private RECOMMENDED_COA _ScanEnvironment(bool look_right, float look_ahead_x = 0.5f)
  {
    Vector2 point_higher;
    Vector2 point_low;
    Vector2 point_ground;
    Vector2 point_chasm;
    if (look_right)
    {
       point_higher = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y + 0.5f);
       point_low = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 0.75f);
       point_ground = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 1.375f);
       point_chasm = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 2.75f);
    }
    else
    {
       point_higher = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y + 0.5f);
       point_low = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 0.75f);
       point_ground = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 1.375f);
       point_chasm = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 2.75f);
    }
    bool higher_has_ground = Physics2D.OverlapPoint(point_higher, GL.mask_GROUND_LIFTABLE); bool low_has_ground = Physics2D.OverlapPoint(point_low, GL.mask_GROUND_LIFTABLE);
    bool ground_has_ground = Physics2D.OverlapPoint(point_ground, GL.mask_GROUND); bool chasm_has_ground = Physics2D.OverlapPoint(point_chasm, GL.mask_GROUND);

    //easyiest check: if there's floor below and none in the way,
    if(!higher_has_ground && !low_has_ground && ground_has_ground)
    {
      return RECOMMENDED_COA.MOVE_FORWARD;
    }
    //if a wall is in the way, turn back
    if(higher_has_ground && low_has_ground)
    {
      return RECOMMENDED_COA.TURN_BACK_WALL;
    }
    //now, do we need to jump over?
    if(!higher_has_ground && low_has_ground)
    {
      return RECOMMENDED_COA.JUMP;
    }
    //if there is no floor above, and no floor below, but an OWP, this means there is a C-low terrain, defer to move Forward. otherwise, chasm.
    if(!chasm_has_ground && !ground_has_ground)
    {
      if(Physics2D.Linecast(point_low, point_ground, GL.mask_OWP))
      {
        return RECOMMENDED_COA.MOVE_FORWARD;
      }
      else
      {
        return RECOMMENDED_COA.TURN_BACK_CHASM;
      }
    }
    return RECOMMENDED_COA.MOVE_FORWARD;
  }

  private void _ShootGrenade()
  {
    // The launch point sits 1.0625 ahead of the body on the facing side and 0.84375 up.
    Vector3 projectile_pos = new Vector3(_transform.position.x + (_transform.localScale.x > 0.0f ? 1.0625f : -1.0625f), _transform.position.y + 0.84375f, 0.0f);
    GameObject grenade = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_CACTI_BOMB, projectile_pos, DIRECTION.NONE);
    grenade.GetComponent<FruitLogic>().Initialize(6, null, null, null, DIRECTION.NONE);

    Rigidbody2D rb = grenade.GetComponent<Rigidbody2D>();

    //get distance, get arc trajectory, get spin and collider size, done!
    float dist = Vector2.Distance(projectile_pos, PT2.gale_script.GetTransform().position);
    // Operator order makes this (dist / 2) * PI; at a distance of 10 it is about 15.7, and the
    // call below passes a third less, about 10.5.
    float arc_height = dist / 2.0f * Mathf.PI; //don't ask. approximately though.

    Vector2 velocity;
    // If the target is behind the facing, no aimed arc is computed; a fixed lob of 7 forward and 5
    // up is thrown in the facing direction instead.
    if(PT2.gale_script.GetTransform().position.x > base.transform.position.x && _transform.localScale.x < 0.0f)
    {
      velocity = new Vector2(-7.0f, 5.0f);
    }
    else if(PT2.gale_script.GetTransform().position.x < base.transform.position.x && _transform.localScale.x > 0.0f)
    {
      velocity = new Vector2(7.0f, 5.0f);
    }
    else
    {
      velocity = GL.M_CalculateProjectileArcVelocity(projectile_pos, PT2.gale_script.GetTransform().position, arc_height / 1.5f, rb.gravityScale * (-1.0f * 9.8f));
    }
    // The speed is capped at 30 whichever branch produced it, and the spin torque opposes the
    // horizontal direction.
    velocity = Vector2.ClampMagnitude(velocity, 30.0f);
    rb.velocity = velocity;
    rb.angularVelocity = 0.0f;
    rb.AddTorque(velocity.x > 0.0f ? -75 : 75);
    PT2.sound_g.PlayUncommonSfx("wrecker_grenade_launch", projectile_pos, 1.0f, 0.5f, 1.3f);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, projectile_pos, 0, velocity, DIRECTION.UP, "f7941d");
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, projectile_pos, 1, new Vector2(0.7f, 0.7f), DIRECTION.UP, GL.white_color);
  }

  private void _ShootArtillery(int shot_seq)
  {
    // Same muzzle point as the grenade shot.
    Vector3 projectile_pos = new Vector3(_transform.position.x + (_transform.localScale.x > 0.0f ? 1.0625f : -1.0625f), _transform.position.y + 0.84375f, 0.0f);
    ProjectileLogic proj = PT2.item_gen.SummonProjectile(projectile_pos);
    proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_BORG_FIRE, null);

    //output it's "ideal velocity" if it had all 3 shots from a "low and short range" starting point, in the arc: 1) 5,5; 2) 10, 7; 3) 15, 9.
    float gravity = -25.0f;
    Vector2 init_velocity;
    if (_transform.localScale.x > 0.0f)
    {
      // Higher shot_seq values throw further and higher, so the three events land a spread of
      // shells ahead of the enemy.
      init_velocity = new Vector2(5.0f + 5.0f * shot_seq, 5.0f + 2.0f * shot_seq);
    }
    else
    {
      init_velocity = new Vector2(-5.0f - 5.0f * shot_seq, 5.0f + 2.0f * shot_seq);
    }
    proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, init_velocity, init_velocity.x > 0.0f ? 70.0f : 110.0f, 0.0f, gravity, init_velocity.x > 0.0f, init_velocity.x > 0.0f ? -15.0f : 15.0f);
    // Pitch rises by 0.1 per shot, from 1.3 to 1.5 across the three shots.
    PT2.sound_g.PlayUncommonSfx("borg_shot", _transform.position, 1.0f, 0.4f, 1.3f + shot_seq * 0.1f);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, projectile_pos, 0, init_velocity, DIRECTION.UP, "f7941d");
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, projectile_pos, 1, new Vector2(0.7f, 0.7f), DIRECTION.UP, GL.white_color);
  }

  private void _ShootEyeLaser()
  {
    //always GALE DIRECTED unlike bit bot 1, since actually aiming at me would be noticably better.
    Vector3 p_location = new Vector3(_transform.position.x, _transform.position.y + 0.5f, 0.0f);
    //NOTE!!! NEMO DOESN'T HAVE LINE OF SIGHT CHECK!
    float angle = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - p_location);

    PT2.sound_g.PlayUncommonSfx("bit_bot_shot", _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.1f));
    Vector2 dir = GL.M_AngleToVector2(angle, 1.0f);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, p_location, 0, dir, DIRECTION.UP, "f7941d");
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, p_location, 0, new Vector2(0.7f, 0.7f), DIRECTION.UP, GL.white_color);
    ProjectileLogic new_proj = PT2.item_gen.SummonProjectile(p_location);
    new_proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_BIT_BOT_BULLET, null);
    // The bullet flies straight at 30 units per second along the aimed angle.
    new_proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, 30.0f * dir, angle, angle, 0.0f, true, 0.0f);
    PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.4f, 10.0f, 1, dir.x > 0.0f);
  }

  //USED AI FUNCTIONS

  private void _SendOutAlerts()
  {
    // Uses 911, the same id that InformEvent treats as an alert, over a 20 by 20 area.
    GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(20, 20));
  }

  /// <summary>
  /// Looks in a box view_distance long and 2 high on the facing side (or the other side when
  /// reversed); a hit only counts if the line from one unit above this enemy to the found collider
  /// crosses no ground.
  /// </summary>
  private bool _SpotPlayer(float view_distance = 12.0f, bool reverse_direction = false, bool require_line_of_sight = true)
  {
    //see which way we face, localscale X can only be 1 or -1
    bool look_right = _transform.localScale.x > 0.0f;
    if(reverse_direction)
    {
      look_right = !look_right;
    }
    Collider2D extended_view = GL.E_SightBox(_transform.position, new Vector2(view_distance, 2.0f), look_right ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER);
    if(extended_view != null)
    {
      if(!require_line_of_sight)
      {
        return true;
      }
      if (Physics2D.Linecast(_transform.position + Vector3.up, extended_view.transform.position, GL.mask_GROUND_LIFTABLE))
      {
        return false;
      }
      return true;
    }
    return false;
  }

  /// <summary>
  /// Picks the nearer of two hover points, offset left and right of the target at the same height
  /// above it, and sets velocity to the full displacement toward it. While the state is under a
  /// second old the velocity is scaled by the timer to ease in, then capped at max_spd. For
  /// example, at the origin with the target at (10,0) and offsets (6,4), it aims at (4,4), giving
  /// velocity (4,4), or (2,2) at a timer of 0.5.
  /// </summary>
  private void _UpdateSpeedAndDirection(float max_spd = 8.0f)
  {
    Vector3 gale_pos = PT2.gale_script.GetTransform().position;
    Vector2 point_higher = new Vector2(gale_pos.x - _follow_gale_offset_x, gale_pos.y + _follow_gale_offset_y);
    Vector2 point_lower = new Vector2(gale_pos.x + _follow_gale_offset_x, gale_pos.y + _follow_gale_offset_y);
    if(Vector2.Distance(_transform.position, point_higher) < Vector2.Distance(_transform.position, point_lower))
    {
      _velocity = new Vector3(point_higher.x - _transform.position.x, point_higher.y - _transform.position.y, 0.0f);
    }
    else
    {
      _velocity = new Vector3(point_lower.x - _transform.position.x, point_lower.y - _transform.position.y, 0.0f);
    }
    if(_wait_time < 1.0f)
    {
      _velocity *= _wait_time;
    }
    //if too fast, slow
    if(_velocity.magnitude > max_spd)
    {
      _velocity *= max_spd / _velocity.magnitude;
    }
  }
  //mainly internal
  private void _SetFacing(bool at_player, bool just_face_right)
  {
    // Facing the player puts the sign on whichever side the target's x lies; an equal x counts as
    // facing left.
    if(at_player)
    {
      _transform.localScale =  PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
    }
    else{ _transform.localScale = just_face_right ? Vector3.one : GL.flipped_x; }
  }


  /// <summary>
  /// Every attack starts with weight 10, and sight and distance checks add to the matching ones.
  /// For example, with the target 10 units away and neither sight check passing, grenade and
  /// artillery rise to 50 each; if the last attack was the grenade it drops to 25, for a total of
  /// 105. A roll up to 10 then picks the vertical slice, up to 20 the horizontal slash, up to 30
  /// the hover, up to 55 the grenade, and anything higher the artillery.
  /// </summary>
  private void _ChooseNextAttack()
  {
    //reduce chance of things if it was used last time
    float vert_chance = 10.0f;
    float hort_chance = 10.0f;
    float hover_chance = 10.0f;
    float grenade_chance = 10.0f;
    float artillery_chance = 10.0f;
    float distance_to_gale = Vector2.Distance(PT2.gale_script.GetTransform().position, _transform.position);

    //if too far away for too long, revert to idle moves.
    if(_can_lose_aggro && distance_to_gale > 8)
    {
      _pointless_action_count ++;
      if(_pointless_action_count > 7)
      {
        _GoToState(BORG_STATE.IDLE); return;//GoToState will set up alertness to ZERO
      }
    }
    else{ _pointless_action_count = 0; }

    //increase chance of an ACTION according to positioning
    if(GL.E_SightBox(new Vector3(_transform.position.x, _transform.position.y + 0.85f, 0.0f), new Vector2(8.5f, 3.5f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER))
    {
      vert_chance += 50.0f;
    }
    if(_SpotPlayer(7.0f))
    {
      hort_chance += 50.0f;
    }
    if(distance_to_gale > 8.5)
    {
      artillery_chance += 40.0f; grenade_chance += 40.0f;
    }
    if(distance_to_gale > 12.0f || PT2.gale_script.GetTransform().position.y - 4.0f > _transform.position.y)
    {
      hover_chance += 50.0f;
    }

    //halve the chance of rolling the one you just used.
    if(_prev_attack == BORG_STATE.ATK_HORT_SLASH_1)
    {
      hort_chance *= 0.5f;
    }
    else if(_prev_attack == BORG_STATE.ATK_VERT_SLICE_1)
    {
      vert_chance *= 0.5f;
    }
    else if(_prev_attack == BORG_STATE.ATK_HOVER_BLAST_1)
    {
      hover_chance *= 0.5f;
    }
    else if(_prev_attack == BORG_STATE.ARTILLERY_SHOT_X)
    {
      artillery_chance *= 0.5f;
    }
    else if(_prev_attack == BORG_STATE.GRENADE_SHOT_X)
    {
      grenade_chance *= 0.5f;
    }

    //roll in range, SO:
    float roll_total = UnityEngine.Random.value * (vert_chance + hort_chance + hover_chance + grenade_chance + artillery_chance);
    if (roll_total <= vert_chance)
    {
      _GoToState(BORG_STATE.ATK_VERT_SLICE_1);
    }
    else if(roll_total <= vert_chance + hort_chance)
    {
      _GoToState(BORG_STATE.ATK_HORT_SLASH_1);
    }
    else if(roll_total <= vert_chance + hort_chance + hover_chance)
    {
      _GoToState(BORG_STATE.ATK_HOVER_BLAST_1);
    }
    else if(roll_total <= vert_chance + hort_chance + hover_chance + grenade_chance)
    {
      _GoToState(BORG_STATE.GRENADE_SHOT_X);
    }
    else
    {
      _GoToState(BORG_STATE.ARTILLERY_SHOT_X);
    }
  }

  public void InformAttackResult(Hurtbox.AttackResult attack_result)
  {
    // Reacts only to hits that landed on a hurtbox belonging to the target; all other results are
    // ignored.
    if(attack_result.collided_layer_mask != GL.mask_HURTBOX)
    {
      return;
    }
    if(attack_result.damaged_party != PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.HURTBOX_GAME_OBJ).GetComponent<Hurtbox>())
    {
      return;
    }

    //make sword clash particle effects if I connect with our attack
    if(StateFn == _STATE_AtkHortSlash3 || (StateFn == _STATE_StandingAttack && _hitbox.isActiveAndEnabled))
    {
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, PT2.gale_script.GetTransform().position, 2, Vector2.zero, DIRECTION.UP, GL.red_color);
    }
  }
  public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
  {
    /// display damage
    PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);

    // Returns true only on the killing path that recycles this object; survivable hits, and hits
    // on an already recycled object, return false.
    hp -= attack_result.final_damage_transferred;

    if (hp <= 0)
    {
      // An object that is already recycled stops here, so death effects and loot do not repeat.
      if(ObjectPool.IsARecycled(this.gameObject))
      {
        return false;
      }
      bool was_exploded = attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB);
      float kb_angle = GL.M_Vector2ToAngle(attack_result.knock_back);
      // Only a knockback angle of exactly 45 or 135 degrees counts as special.
      bool special_kb = kb_angle == 45.0f || kb_angle == 135.0f;
      _shiny = false;
      _hitbox2.Deactivate(0.0f);
      // The object code and defeat instructions are handed to the save file when it dies.
      PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
      PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0, false);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 3, Vector2.one, DIRECTION.UP, "80b8ef");
      PT2.sound_g.PlayUncommonSfx("p1_zombot_shutoff", _transform.position, 1.0f, 0.25f, GL.M_RandomPitch(1.0f, 0.1f));
      //BIG LOOT
      if (!_is_mob_type && _defeated_GIS == null)
      {
        PT2.item_gen.DropLoot(_transform.position, "P1_BORG",  true);
      }

      //CORPSE & PIECE GENERATION
      if (attack_result.knock_back.magnitude >= 7.0f || was_exploded)
      {
        if (special_kb)
        {
          PT2.sound_g.PlayUncommonSfx("wrecker_grenade_ping", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(0.65f, 0.1f));
          PT2.director.ActionPause(0.05f);
          PT2.item_gen.CreateCarcass(-74, _transform.position, attack_result.knock_back, true, attack_result.knock_back.x > 0.0f);
          Borg_BreakIntoPieces(_transform.position, true, attack_result.knock_back);
        }
        else
        {
          // Non-special strong hits launch the pieces 1.65 times harder before
          // Borg_BreakIntoPieces scales them again.
          attack_result.knock_back *= 1.65f;
          Borg_BreakIntoPieces(_transform.position, false, attack_result.knock_back);
        }
      }
      else
      {
        PT2.item_gen.CreateCarcass(-73, _transform.position, attack_result.knock_back, true, attack_result.knock_back.x > 0.0f);
      }
      //INTERNAL CLEAN UP
      _my_looping_audio.Release();
      _my_looping_audio = null;
      StateFn = null;
      this.gameObject.Recycle();
      return true;
    }

    //alert on any damage taken
    _SendOutAlerts();
    //set aggro effects, knockback effects and hurt effects
    if (attack_result.knock_back.magnitude >= 7.0f)
    {
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.one, DIRECTION.UP, "80b8ef");
      // Vertical knockback is doubled for the hurt launch, and _velocity must be set before
      // entering HURTING because that state reads it to choose facing.
      _velocity = new Vector3(attack_result.knock_back.x, 2 * attack_result.knock_back.y , 0.0f);
      _GoToState(BORG_STATE.HURTING);
      _wait_time = -0.5f; //invincible for a good 0.6s after a hurt!
    }
    else //smalll
    {
      // Light hits leave the current state running and only add a decaying sideways push and a
      // vertical kick.
      _momentum_x = attack_result.knock_back.x;
      _velocity.y = attack_result.knock_back.y;
      PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.1f, 2);
    }
    return false;
  }

  /// <summary>
  /// Static, and it uses only its arguments, so it can be called without an instance. The head gets
  /// a random sideways launch between -5 and 5; the body gets 2.5 times the knockback; the arms fly
  /// at right angles to it; the legs get 1.5 times it in opposite directions. For a knockback
  /// magnitude of 8, the body and arms launch at 20 and the legs at 12.
  /// </summary>
  public static void Borg_BreakIntoPieces(Vector3 position, bool head_only, Vector2 killing_knockback)
  {
    float kb_angle = GL.M_Vector2ToAngle(killing_knockback);
    float additive_kb = 2.5f * killing_knockback.magnitude;

    Vector3 head_loc = position + Vector3.up;
    //putting huge particles in front of huge pieces makes destroying them way more snappy.
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, new Vector3(position.x, position.y + 0.65f, 0.0f), 1, Vector2.zero, DIRECTION.UP, GL.orange_color);
    Vector2 head_launch = new Vector3(-5.0f + 10.0f * UnityEngine.Random.value, 2.5f *killing_knockback.y + 5.0f * UnityEngine.Random.value, 0.0f);
    PT2.item_gen.CreateCarcass(-75, head_loc, head_launch, true, killing_knockback.x > 0.0f);
    // head_only stops after the head, for callers that spawn the body carcass themselves.
    if(head_only)
    {
      return;
    }
    PT2.sound_g.PlayUncommonSfx("p1_metal_sweetener", position, 1.0f, 0.4f, GL.M_RandomPitch(1.05f, 0.05f));
    //BODIER parts are automatically upside down
    //Body capstone
    Vector3 body_loc = position;
    Vector2 body_launch = 2.5f * killing_knockback;
    PT2.item_gen.CreateCarcass(-76, body_loc, body_launch, true, false);

    //arms. NOT upside down, are up as normal: so they get a 90 spin right.
    Vector3 right_arm_loc = position + new Vector3(0.5f, 0.5f, 0.0f);
    Vector2 right_arm_launch = (additive_kb) * GL.M_AngleToVector2(kb_angle + 90.0f, 1.0f);
    PT2.item_gen.CreateCarcass(-77, right_arm_loc, right_arm_launch, true, true);
    Vector3 left_arm_loc = position + new Vector3(-0.5f, 0.5f, 0.0f);
    Vector2 left_arm_launch = (additive_kb) * GL.M_AngleToVector2(kb_angle - 90.0f, 1.0f);
    PT2.item_gen.CreateCarcass(-77, left_arm_loc, left_arm_launch, true, false);

    //legs. Also not upside down, but the knockback can be reduced.
    Vector2 right_leg_launch = 1.5f * killing_knockback;
    Vector3 right_leg_loc = position + new Vector3(0.5f, -0.5f, 0.0f);
    PT2.item_gen.CreateCarcass(-78, right_leg_loc, right_leg_launch, true, false);
    Vector3 left_leg_loc = position + new Vector3(-0.5f, -0.5f, 0.0f);
    Vector2 left_leg_launch = -1.5f * killing_knockback;
    PT2.item_gen.CreateCarcass(-78, left_leg_loc, left_leg_launch, true, true);

  }
  private void _SwordParticles()
  {
    // Dust and five red lingering sparks are placed on the facing side, the sparks within 2 units
    // ahead and 1.25 above or below the middle.
    if(_transform.localScale.x > 0.0f)
    {
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.35f, _transform.position.y - 0.625f, 0.0f),
        -1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.35f, _transform.position.y - 0.625f, 0.0f),
        -1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 2.35f, _transform.position.y - 0.625f, 0.0f),
        -1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color);
      for(int i = 0; i < 5; i++)
      {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x + 0.75f + 2.0f * UnityEngine.Random.value,
          _transform.position.y - 1.25f + 2.5f * UnityEngine.Random.value, 0.0f), 2, GL.M_AngleToVector2(5.0f + 45.0f * UnityEngine.Random.value, 3.0f), DIRECTION.NONE, GL.red_color);
      }
    }
    else
    {
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.35f, _transform.position.y - 0.625f, 0.0f),
        -1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.35f, _transform.position.y - 0.625f, 0.0f),
        -1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 2.35f, _transform.position.y - 0.625f, 0.0f),
        -1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color);
      for(int i = 0; i < 5; i++)
      {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x - 0.75f - 2.0f * UnityEngine.Random.value,
          _transform.position.y - 1.25f + 2.5f * UnityEngine.Random.value, 0.0f), 2, GL.M_AngleToVector2(130.0f + 45.0f * UnityEngine.Random.value, 3.0f), DIRECTION.NONE, GL.red_color);
      }
    }
  }
  public void InformStringEvent(string message)
  {
    // Names arrive as string events, and any name not listed here throws, so a new animation event
    // needs its own case.
    switch (message)
    {
      case "play_idle": _anim.SetInteger(GL.anim, 0); break;
      case "body_wobble":
        PT2.juicer.J_ScaleSineWobble(_sprite.transform,  0.25f, 0.1f, 1);
        break;
      case "shake_b4_art":
        _SetFacing(true, false);
        PT2.juicer.J_ShakeZero(_sprite.transform,  0.5f, 0.03125f);
        break;
      case "face_player":
        _SetFacing(true, false);
        break;
      case "throw_ready":
        _transform.localScale =  PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
        PT2.juicer.J_ShakeZero(_sprite.transform,  0.35f, 0.03125f);
        break;
      case "vert_shake":
        PT2.juicer.J_ShakeZero(_sprite.transform,  0.35f, 0.03125f);
        break;
      case "hover_jump_shake":
        PT2.juicer.J_ShakeZero(_sprite.transform,0.7f, 0.03125f);
        break;
      case "vert_slice_atk":
        PT2.sound_g.PlayUncommonSfx("borg_sword1", _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.05f));
        // The sword's knockback angle follows the facing: 40 when facing right and 140 when facing
        // left.
        _hitbox.attack_stats.knock_back_angle = _transform.localScale.x > 0.0f ? 40.0f : 140.0f;
        _hitbox.Activate(0.1f, 0.0f);
        _SwordParticles();
        // A second, short-lived hitbox is borrowed one unit behind the enemy, with its knockback
        // angle pointing back (150 or 30 by facing), so the swing also hits what is behind it.
        Hitbox.AttackStat vert_slash_p = DB.AT_map["p1_viking_wind"];
        if(_transform.localScale.x > 0.0f)
        {
          vert_slash_p.knock_back_angle = 150.0f;
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.5f, _transform.position.y - 0.625f, 0.0f),
            -1, 0.7f * Vector2.one, DIRECTION.LEFT, GL.white_color);
        }
        else
        {
          vert_slash_p.knock_back_angle = 30.0f;
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.5f, _transform.position.y - 0.625f, 0.0f),
            -1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color);
        }
        PT2.item_gen.BorrowHitbox(0.1f, true, new Vector3(_transform.position.x + (_transform.localScale.x > 0.0f ? -1.0f : 1.0f), _transform.position.y - 0.5f, 0.0f), new Vector2(2.0f, 1.0f), vert_slash_p, null, Hitbox.TEAM_ORIENTATION.ENEMY);
        break;
      case "fire_proj":
        _ShootGrenade();
        break;
      case "artillery1":
        PT2.sound_g.PlayUncommonSfx("arboar_launch", _transform.position, 1.0f, 0.5f, 0.7f);
        _ShootArtillery(0);
        break;
      case "artillery2":
        _ShootArtillery(1);
        break;
      case "artillery3":
        _ShootArtillery(2);
        break;
      case "trans_arm":
        // The spark is red only while more than 2 seconds of a countdown remain, which among the
        // shown states only the artillery stance (-2.857) starts with.
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS,  new Vector3(_transform.position.x + (_transform.localScale.x > 0.0f ? 1.0f : -1.0f), _transform.position.y, 0.0f)
          , 0, Vector2.zero, DIRECTION.UP, (_wait_time < -2.0f ? GL.red_color : GL.cyan_color));
        break;
      case "fight!":
        // "fight!" is the way out of the CUTSCENE state, which has no StateFn of its own.
        _GoToState(BORG_STATE.AGGRO_IDLE);
        break;
      case "run_anim":
        _anim.SetInteger(GL.anim, 6);
        break;
      default: throw new Exception("Unrecognized animation event requested for Borg. Culprit: " + message);
    }
  }

  public void InformEvent(int event_id)
  {
    // Ids 0 and 1 are footsteps through the looping audio object; 1 also kicks up a dust cloud.
    if(event_id == 0)
    {
      _my_looping_audio.PlayOneShot(GL.M_RandomPitch(1.0f, 0.1f));
    }
    else if(event_id == 1)
    {
      _my_looping_audio.PlayOneShot(GL.M_RandomPitch(1.0f, 0.1f));
      //littl bit of force too
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.625f, 0.0f),
        -1, 0.7f * Vector2.one, DIRECTION.RIGHT, GL.white_color);
    }
    else if(event_id == 911 || event_id == 912)
    {
      // Alerts are ignored once dead or already aggroed, so repeated 911 or 912 events do not
      // restart the ALERTED sequence.
      if(hp > 0 && !_aggroed)
      {
        _GoToState(BORG_STATE.ALERTED);
      }
    }
    else if(event_id == 66)
    {
      //abort borging with a very strong body mass piece but set velocity upward to ensure a spin.
      PT2.item_gen.CreateCarcass(-86, _transform.position, 10.0f * Vector2.up, true, _transform.localScale.x < 0.0f);
      PT2.sound_g.PlayUncommonSfx("borg_hurt", _transform.position, 1.0f, 0.35f, GL.M_RandomPitch(1.0f, 0.05f), 0.25f);
      PT2.GIS_ProcessInstructions("DELAY,1|uncommon_sfx,p1_zombot_shutoff", Vector3.zero);
      _my_looping_audio.Release();
      _my_looping_audio = null;
      StateFn = null;
      this.gameObject.Recycle();
    }
  }

  //rest of object controlled by mover2 as ghost, and hurtbox/hitbox like other ghosts
  private void OnTriggerEnter2D(Collider2D other)
  {
    if(other.gameObject.layer == GL.num_layer_AIZone)
    {
      // An AIZone with the message "off_map" removes the enemy using the same cleanup as the kill
      // paths; other messages are ignored.
      string message = other.GetComponent<AIZone>().message;
      if(message == "off_map")
      {
        _my_looping_audio.Release();
        _my_looping_audio = null;
        StateFn = null;
        this.gameObject.Recycle();
      }
    }
  }
  //use delegate operation
  private void FixedUpdate()
  {
    // Order matters: the timer grows first, the state acts on the new time, then gravity, the
    // terminal-speed cap and movement use whatever velocity the state left.
    _wait_time += Time.deltaTime;
    if(StateFn != null)
    {
      StateFn();
    }

    //in the case of the hover move, gravity toggles on/off and cannot be reliabely simulated from just content. hence this minor if statement.
    if(StateFn != _STATE_HoverBlast3)
    {
      _velocity.y += _gravity * Time.deltaTime;
    }
    // Falls are capped at the terminal speed (-15), including the fall at the end of the hover
    // attack.
    if(_velocity.y < _terminal_vy)
    {
      _velocity.y = _terminal_vy;
    }
    // While a light-hit push is active it is added to the horizontal move and decays by 0.9 per
    // step.
    if(_momentum_x != 0.0f)
    {
      _mover2.Move(new Vector3(Time.deltaTime * (_velocity.x + _momentum_x), Time.deltaTime * _velocity.y, 0.0f));
      _momentum_x *= 0.9f;
      if(Mathf.Abs(_momentum_x) < 0.01f)
      {
        _momentum_x = 0.0f;
      }
    }
    else
    {
      _mover2.Move(_velocity * Time.deltaTime);
    }
    // Hitting a ceiling or floor zeroes vertical speed, so gravity does not build up while
    // standing.
    if(_mover2.collision_info.above || _mover2.collision_info.below)
    {
      _velocity.y = 0.0f;
    }

    if(_shiny)
    {
      _shiny_count++;
      if(_shiny_count > 20)
      {
        _shiny_count = 0;
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetLocationWithDevi(_transform.position, 0.5f * Vector2.one), 0);
      }
    }
  }

  /// <summary>
  /// Each value is entered through _GoToState; HURTING also doubles as the last-attack marker that
  /// ReceiveAttackResult stores in _prev_attack.
  /// </summary>
  private enum BORG_STATE
  {
    CUTSCENE,
    SPAWNING_IN,
    IDLE,
    PACE_FORWARD,
    JUMP_1,
    JUMP_2,
    JUMP_LAND_IDLE,
    SENTRY,
    SENTRY_ALT,
    HURTING,
    ALERTED, //effectively is "omg he spotted him aggro!"
    AGGRO_IDLE,
    ATK_HORT_SLASH_1,
    ATK_HORT_SLASH_2,
    ATK_HORT_SLASH_X,
    ATK_VERT_SLICE_1,
    ATK_VERT_SLICE_X,
    ATK_HOVER_BLAST_1,
    ATK_HOVER_BLAST_2,
    ATK_HOVER_BLAST_3,
    ATK_HOVER_FALL,
    GRENADE_SHOT_X,
    ARTILLERY_SHOT_X
  }

  /// <summary>
  /// Results of _ScanEnvironment, read by the pacing and run-up states.
  /// </summary>
  private enum RECOMMENDED_COA
  {
    MOVE_FORWARD,
    TURN_BACK_WALL,
    TURN_BACK_CHASM,
    JUMP
  }

}
