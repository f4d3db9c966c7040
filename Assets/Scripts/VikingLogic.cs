/*
 * Runs one enemy as a state machine. Each physics step advances two timers, runs the current state
 * delegate, then applies gravity, clamps fall speed and moves the body through Mover2. _GoToState
 * is the only place that switches states: it resets the wait timer and frame counter, then sets
 * the animation, velocity and facing for the new state. Calm states watch for the player and probe
 * the terrain ahead; once alerted, _ChooseNextAttack picks a standing slash or a three-phase
 * charge by weighted chance. Hits, animation events and alert broadcasts come in through the
 * public methods, and until Initialize_Viking runs, StateFn stays null, so FixedUpdate only
 * applies gravity and movement.
 */
using System;
using UnityEngine;

public class VikingLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
  /// <summary>
  /// Body collider; Start overwrites its offset and size, so scene values are ignored.
  /// </summary>
  private BoxCollider2D _platbox;
  private Hitbox _hitbox;
  /// <summary>
  /// Used by the "chase_swing" event; _hitbox serves the standing "attack" event.
  /// </summary>
  private Hitbox _hitbox2;
  private Hurtbox _hurtbox;

  /// <summary>
  /// Per-step behaviour, invoked from FixedUpdate. InformAttackResult compares it by identity with
  /// _STATE_SlashAttacking, so that state method must stay the one assigned for slashes.
  /// </summary>
  private Action StateFn;

  private Mover2 _mover2;
  private Animator _anim;
  private SpriteRenderer _sprite;
  private Transform _transform;
  private LoopingAudioLogic _my_looping_audio;

  private enum VIKING_STATE
  {
    CUTSCENE,
    GIS_SPAWNED,
    IDLE,
    SENTRY_IDLE,
    PACE_FORWARD,
    JUMP_FORWARD,
    JUMP_LAND_IDLE,
    ALERTED,
    HURTING,
    AGGRO_IDLE,
    AGGRO_SLASH,
    AGGRO_CHASE_ATK_1,
    AGGRO_CHASE_ATK_2,
    AGGRO_CHASE_ATK_3,
    AGGRO_CHASE_ATK_STOP,
    SUCCESSFUL_ATTACK,
  }

  /// <summary>
  /// Units per second. States set x, and FixedUpdate adds gravity to y and scales by the step time
  /// before moving.
  /// </summary>
  private Vector3 _velocity;
  /// <summary>
  /// Extra horizontal push from light hits. It is added on top of _velocity.x and decays by 10% per
  /// step until it drops below 0.01, then snaps to zero; a push of 5 lasts about 59 steps.
  /// </summary>
  private float _momentum_x;
  /// <summary>
  /// Set to 55 on initialization, and the enemy is defeated once it reaches zero or less.
  /// </summary>
  private int hp;

  /// <summary>
  /// Seconds spent in the current state. _GoToState sets it to its argument (default 0), so a
  /// negative value adds delay before a state's threshold. For example, ALERTED sets -0.5 and
  /// AggroIdle acts above 0.5, giving one second.
  /// </summary>
  private float _wait_time;
  private float _time_since_last_attack;// constantly increments regardless of stunned state

  /// <summary>
  /// Frame counter owned by the current state; every state change resets it to 0, except that
  /// PACE_FORWARD seeds it randomly.
  /// </summary>
  private int _misc_counter;
  /// <summary>
  /// While false, incoming damage is doubled and alert events can trigger ALERTED; the idle states
  /// clear it.
  /// </summary>
  private bool _aggroed;
  /// <summary>
  /// Counts consecutive attack choices made while the player is more than 8 units away; the sixth
  /// such choice returns to IDLE.
  /// </summary>
  private int _pointless_action_count;//if too high, go to sleep

  /// <summary>
  /// Set when pacing meets a wall or chasm, and consumed when the enemy next enters PACE_FORWARD,
  /// which flips its facing.
  /// </summary>
  private bool _turn_around;

  private string _instruction;
  private string _object_code;
  private string _defeated_GIS;
  private string _alerted_GIS;

  /// <summary>
  /// Verdict of _ScanEnvironment about the ground one unit ahead.
  /// </summary>
  private enum RECOMMENDED_COA
  {
    MOVE_FORWARD,
    TURN_BACK_WALL,
    TURN_BACK_CHASM,
    JUMP
  }

  /// <summary>
  /// Units per second squared, applied to _velocity.y every step; from rest, the fall reaches the
  /// -15 cap after about 0.39 s.
  /// </summary>
  private float _gravity;
  private float _terminal_vy;

  /// <summary>
  /// True whenever any special_instruction is given, whatever its content; it makes FixedUpdate
  /// emit a lingering particle every 21 steps.
  /// </summary>
  private bool _shiny;
  private int _shiny_count;

  private void Awake()
  {
    _velocity = Vector3.zero;
    _transform = transform;
    _platbox = GetComponent<BoxCollider2D>();
    _anim = GetComponentInChildren<Animator>();
    // The SpriteRenderer is taken from the Animator's object, so the Animator and the sprite must
    // share a child.
    _sprite = _anim.GetComponent<SpriteRenderer>();

    _mover2 = GetComponent<Mover2>();
    GetComponentInChildren<SpriteEventScript>().client = this;
    _hurtbox = GetComponentInChildren<Hurtbox>();
    // Expects at least two child hitboxes. The one on an object named "Hitbox" becomes the
    // standing-slash box regardless of the order returned, and with fewer than two, the indexing
    // throws.
    Hitbox[] hitboxes = GetComponentsInChildren<Hitbox>();
    if (hitboxes[0].transform.name == "Hitbox")
    {
      _hitbox = hitboxes[0];
      _hitbox2 = hitboxes[1];
    }
    else
    {
      _hitbox = hitboxes[1];
      _hitbox2 = hitboxes[0];
    }
  }

  private void Start()
  {
    // The tag and collision rule are fixed here for every instance.
    gameObject.tag = GL.tag_enemy_ghost;
    _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);

    _gravity = -38f;
    _terminal_vy = -15f;

    // The body box is centred on the transform, and the hurtbox is set slightly larger and offset.
    _platbox.offset = Vector2.zero;
    _platbox.size = new Vector2(1f, 1.875f);

    _hurtbox.defense = 1;
    _hurtbox.poise = 2f;
    _hurtbox.SetColliderSize(new Vector2(1.0625f, 1.9375f), new Vector2(-0.03125f, 0.03125f));
    _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;

    // The knock-back angles on these stats are rewritten in InformStringEvent before each swing,
    // according to facing.
    _hitbox.attack_stats = DB.AT_map["p1_viking_slash"];
    _hitbox2.attack_stats = DB.AT_map["p1_viking_slash2"];
  }

  /// <summary>
  /// Must be called after spawning and before the AI acts: it sets the identity strings, hp, audio,
  /// sort order and facing, then picks the starting state from instruction.
  /// </summary>
  public void Initialize_Viking(string object_code, string defeated_GIS, string alerted_GIS, bool face_right, string instruction, string special_instruction = null, string sort_order = null)
  {
    _object_code = object_code;//For cutscenes
    _defeated_GIS = defeated_GIS;
    _alerted_GIS = alerted_GIS;
    _instruction = instruction;
    hp = 55;
    _turn_around = false;
    // Only null versus non-null matters; the string itself is not read.
    _shiny = (special_instruction != null);
    _momentum_x = 0;

    // The footstep loop is taken per instance and released in the defeat branch of
    // ReceiveAttackResult.
    _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
    _my_looping_audio.Follow(_transform);
    _my_looping_audio.SetUp(false, 0, "viking_step", false);


    _sprite.transform.localScale = Vector3.one;
    GL.ResolveSpriteRenderOrder(_sprite, sort_order == null ? GL.M_CreateSortOrder_GameObjects40s() : sort_order);

    _time_since_last_attack = 100f;
    _wait_time = -1f + 0.25f * UnityEngine.Random.value;

    // Facing convention used throughout: positive x scale faces right, GL.flipped_x faces left.
    _transform.localScale = face_right ? Vector3.one : GL.flipped_x;

    // Any other instruction, including null, starts in IDLE.
    if (instruction == "cutscene")
    {
      _GoToState(VIKING_STATE.CUTSCENE);
    }
    else if (instruction == "sentry")
    {
      _GoToState(VIKING_STATE.SENTRY_IDLE);
    }
    else if (instruction == "GIS_SPAWNED")
    {
      _GoToState(VIKING_STATE.GIS_SPAWNED);
    }
    else
    {
      _GoToState(VIKING_STATE.IDLE);
    }
  }

  /// <summary>
  /// Every caller that needs a custom timer after a transition must set _wait_time after this call,
  /// because this method overwrites it first.
  /// </summary>
  private void _GoToState(VIKING_STATE new_state, float new_wait_time = 0f)
  {
    _wait_time = new_wait_time;
    _misc_counter = 0;
    _anim.speed = 1f;

    switch (new_state)
    {
      case VIKING_STATE.CUTSCENE:
        _velocity.x = 0f;
        _anim.SetInteger(GL.anim, 0);

        // With no delegate, FixedUpdate still applies gravity and movement, but the enemy makes no
        // decisions until a message moves it on, such as the "fight!" event.
        StateFn = null;//This is important
        break;
      case VIKING_STATE.GIS_SPAWNED:
        // A spawned enemy skips patrol and begins with a slash, turned toward the player.
        _GoToState(VIKING_STATE.AGGRO_SLASH);
        break;
      case VIKING_STATE.IDLE:
        _aggroed = false;
        _pointless_action_count = 0;
        _velocity.x = 0f;
        _anim.SetInteger(GL.anim, 0);

        StateFn = _STATE_Idle;
        break;
      case VIKING_STATE.SENTRY_IDLE:
        _aggroed = false;
        _pointless_action_count = 0;
        _velocity.x = 0f;
        _anim.SetInteger(GL.anim, 0);

        StateFn = _STATE_SentryIdle;
        break;
      case VIKING_STATE.PACE_FORWARD:
        // Applies the flip deferred by _STATE_Pace after it met a wall or chasm.
        if (_turn_around)
        {
          _transform.localScale = _transform.localScale.x > 0f ? GL.flipped_x : Vector3.one;
        }
        _turn_around = false;
        _velocity.x = (_transform.localScale.x > 0f) ? 3f : -3f;
        _anim.SetInteger(GL.anim, 1);
        // The random start, 0 to 6, staggers the first terrain scan: a seed of 5 or 6 scans on the
        // first step, and a seed of 0 scans after six steps.
        _misc_counter = UnityEngine.Random.Range(0, 7);
        StateFn = _STATE_Pace;
        break;
      case VIKING_STATE.JUMP_FORWARD:
        // Launch of 5 horizontal and 13 up; with gravity at -38, the apex comes after about 0.34
        // s.
        _velocity = new Vector3((_transform.localScale.x > 0f) ? 5f : -5f, 13f, 0f);
        _anim.SetInteger(GL.anim, 3);
        StateFn = _STATE_JumpForward;
        break;
      case VIKING_STATE.JUMP_LAND_IDLE:
        // Runs the IDLE setup, then replaces its animation with the landing clip, while the idle
        // logic stays in charge.
        _GoToState(VIKING_STATE.IDLE);
        _anim.SetInteger(GL.anim, 4);
        break;
      case VIKING_STATE.HURTING:
        _anim.SetInteger(GL.anim, 5);
        // _velocity holds the knock-back set just before this call, so the enemy turns to face the
        // side the hit came from.
        _transform.localScale = _velocity.x > 0f ? GL.flipped_x : Vector3.one;
        StateFn = _STATE_Hurt;
        break;
      case VIKING_STATE.ALERTED:
        if (_alerted_GIS != null)
        {
          // Runs the alerted GIS instructions, if any, at the enemy's position.
          PT2.GIS_ProcessInstructions(_alerted_GIS, _transform.position);
        }
        _aggroed = true;
        // The broadcast is delayed one second, while the exclamation symbol and the 5-unit hop
        // play immediately.
        LeanTween.SafeDelayedCall(1f, _SendOutAlerts);
        PT2.item_gen.DisplaySymbol(_transform.position + Vector3.up, DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);
        _anim.SetInteger(GL.anim, 0);
        _velocity.x = 0f;
        _velocity.y = 5f;
        PT2.sound_g.PlayCommonSfx(199, _transform.position, 1f, 0.5f, 1f, 0f);
        StateFn = _STATE_AggroIdle;
        _wait_time = -0.5f;
        break;
      case VIKING_STATE.AGGRO_IDLE:
        _aggroed = true;
        _velocity.x = 0f;
        _anim.SetInteger(GL.anim, 0);
        StateFn = _STATE_AggroIdle;
        break;
      case VIKING_STATE.AGGRO_SLASH:
        _aggroed = true;
        _velocity.x = 0f;
        _anim.SetInteger(GL.anim, 2);
        // Turns toward the player before the slash animation starts.
        _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
        PT2.sound_g.PlayUncommonSfx("raise_weapon", _transform.position, 1f, 0.4f, 1f, 0f);
        StateFn = _STATE_SlashAttacking;
        break;
      case VIKING_STATE.AGGRO_CHASE_ATK_1:
        _aggroed = true;
        _velocity.x = 0f;
        _anim.SetInteger(GL.anim, 6);
        // Wind-up plays at double speed and tints the sprite grey; _STATE_AggroChase1 moves to
        // phase 2 after 0.5 s.
        _anim.speed = 2f;
        _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
        PT2.sound_g.PlayUncommonSfx("viking_charge_step", _transform.position, 1f, 0.5f, 1f, 0f);
        PT2.juicer.J_ColorLerp(_sprite, false, Color.white, GL.C_HexToColor("b7b6b6"), 0.5f, 0f, LeanTweenType.linear, null);
        StateFn = _STATE_AggroChase1;
        break;
      case VIKING_STATE.AGGRO_CHASE_ATK_2:
        _aggroed = true;
        // Dash speed of 16 toward the player. _STATE_AggroChase2 eases it toward 6 every step.
        _velocity.x = _ShouldChaseByGoingRight() ? 16f : -16f;
        _velocity.y = 4f;
        _transform.localScale = _velocity.x > 0f ? Vector3.one : GL.flipped_x;
        _anim.SetInteger(GL.anim, 6);
        StateFn = _STATE_AggroChase2;
        break;
      case VIKING_STATE.AGGRO_CHASE_ATK_3:
        _aggroed = true;
        _anim.SetInteger(GL.anim, 7);
        // Reuses the slash state, but starts its timer at 1, so it returns to AGGRO_IDLE after one
        // more second instead of two. Hits landed here also count in InformAttackResult.
        StateFn = _STATE_SlashAttacking;
        _wait_time = 1f;
        break;
      case VIKING_STATE.AGGRO_CHASE_ATK_STOP:
        _anim.SetInteger(GL.anim, 8);
        StateFn = _STATE_AggroChaseStop;
        PT2.sound_g.PlayCommonSfx(174, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0f);
        // With -1.75, AggroIdle picks the next attack after 2.25 s.
        _wait_time = -1.75f;
        break;
      case VIKING_STATE.SUCCESSFUL_ATTACK:
        _aggroed = true;
        StateFn = _STATE_AggroIdle;
        // Pause after hitting the player: AggroIdle chooses again only after 2.5 s. The animation
        // is left unchanged.
        _wait_time = -2f;
        break;
    }
  }
  private void _STATE_Idle()
  {
    // collision_info comes from the previous step's Move, because states run before FixedUpdate
    // moves the body. Grounded friction keeps 85% of speed per step.
    if (_mover2.collision_info.below)
    {
      _velocity.x *= 0.85f;
    }
    _misc_counter++;
    // The sight check runs on every tenth step, not every step.
    if (_misc_counter > 9)
    {
      _misc_counter = 0;
      if (_SpotPlayer(10f))
      {
        _GoToState(VIKING_STATE.ALERTED);
      }
    }
    // Not reached after an alert in the same step, because ALERTED resets _wait_time to -0.5.
    if (_wait_time > 2f)
    {
      _GoToState(VIKING_STATE.PACE_FORWARD);
    }
  }

  /// <summary>
  /// Same as _STATE_Idle but without the timer, so a sentry never starts pacing.
  /// </summary>
  private void _STATE_SentryIdle()
  {
    if (_mover2.collision_info.below)
    {
      _velocity.x *= 0.85f;
    }
    _misc_counter++;
    if (_misc_counter > 9)
    {
      _misc_counter = 0;
      if (_SpotPlayer(10f))
      {
        _GoToState(VIKING_STATE.ALERTED);
      }
    }
  }

  private void _STATE_Pace()
  {
    _misc_counter++;
    // Terrain and sight checks run only once every six steps.
    if (_misc_counter < 6)
    {
      return;
    }
    _misc_counter = 0;
    if (_SpotPlayer())
    {
      _GoToState(VIKING_STATE.ALERTED);
      return;
    }
    var r = _ScanEnvironment(_transform.localScale.x > 0f);
    if (r == RECOMMENDED_COA.MOVE_FORWARD)
    {
      // Ends the patrol after two seconds of clear ground.
      if (_wait_time > 2f)
      {
        _GoToState(VIKING_STATE.IDLE);
      }
      return;
    }
    else if (r == RECOMMENDED_COA.TURN_BACK_CHASM || r == RECOMMENDED_COA.TURN_BACK_WALL)
    {
      _GoToState(VIKING_STATE.IDLE);
      // Set after _GoToState, which leaves this flag alone; the turn happens when IDLE next starts
      // pacing, about two seconds later.
      _turn_around = true;
      return;
    }
    else if (r == RECOMMENDED_COA.JUMP)
    {
      _GoToState(VIKING_STATE.JUMP_FORWARD);
      return;
    }
  }

  private void _STATE_JumpForward()
  {
    if (_mover2.collision_info.below)
    {
      _velocity.x *= 0.85f;
    }
    // The 0.5 s wait stops the take-off step, which still counts as grounded, from being taken as
    // a landing.
    if (_wait_time > 0.5f && _mover2.collision_info.below)
    {
      _GoToState(VIKING_STATE.JUMP_LAND_IDLE);
    }
  }

  private void _STATE_Hurt()
  {
    if (_mover2.collision_info.below)
    {
      _velocity.x *= 0.85f;
    }
    // ReceiveAttackResult sets _wait_time to -0.5 after entering this state, so recovery takes at
    // least 0.6 s.
    if (_wait_time > 0.1f && _mover2.collision_info.below)
    {
      _GoToState(VIKING_STATE.AGGRO_IDLE);
    }
  }

  private void _STATE_AggroIdle()
  {
    if (_mover2.collision_info.below)
    {
      _velocity.x *= 0.85f;
    }
    // _ChooseNextAttack always leaves this state, to IDLE, CHASE_ATK_1 or AGGRO_SLASH, so it is
    // called once per visit.
    if (_wait_time > 0.5f)
    {
      _ChooseNextAttack();
    }
  }

  private void _STATE_AggroChaseStop()
  {
    // Dust puffs at counter values 0, 12 and 24, three in all, blown opposite to facing; then the
    // idle logic decides when to attack again.
    if (_misc_counter % 12 == 0 && _misc_counter < 25)
    {
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 1f, 0f), deviation: 0.7f * Vector2.one, dir: _transform.localScale.x > 0f ? DIRECTION.LEFT : DIRECTION.RIGHT);
    }
    _misc_counter++;
    _STATE_AggroIdle();
  }

  private void _STATE_SlashAttacking()
  {
    if (_mover2.collision_info.below)
    {
      _velocity.x *= 0.85f;
    }
    if (_wait_time > 2f)
    {
      _GoToState(VIKING_STATE.AGGRO_IDLE);
    }
  }
  private void _STATE_AggroChase1()
  {
    _misc_counter++;
    // Every four steps the enemy re-faces the player and alternates dust to the left and to the
    // right; the counter resets after 8.
    if (_misc_counter == 4)
    {
      _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.25f, _transform.position.y - 1f, 0f), deviation: 0.7f * Vector2.one, dir: DIRECTION.LEFT);// p1_cloud
    }
    else if (_misc_counter > 7)
    {
      _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.25f, _transform.position.y - 1f, 0f), deviation: 0.7f * Vector2.one, dir: DIRECTION.RIGHT);// p1_cloud
      _misc_counter = 0;
    }
    if (_wait_time > 0.5f)
    {
      _GoToState(VIKING_STATE.AGGRO_CHASE_ATK_2);
    }
  }

  private void _STATE_AggroChase2()
  {
    // Eases 2.5% per step toward 6 in the current direction. The animation speed follows, so it is
    // 16/6 ≈ 2.67 at the start of the dash and 1 at cruise.
    _velocity.x = Mathf.Lerp(_velocity.x, _velocity.x > 0f ? 6f : -6f, 0.025f);
    _anim.speed = Mathf.Abs(_velocity.x) / 6f;

    Vector2 pos1;
    Vector2 pos2;
    // Strike box in front of the enemy: from 0.25 to 2.75 ahead, and from 1.375 above to 0.6125
    // below the centre; the player overlapping it triggers the swing.
    if (_transform.localScale.x > 0f)
    {
      pos1 = new Vector2(_transform.position.x + 0.25f, _transform.position.y + 1.375f);
      pos2 = new Vector2(_transform.position.x + 2.75f, _transform.position.y - 0.6125f);
    }
    else
    {
      pos1 = new Vector2(_transform.position.x - 0.25f, _transform.position.y + 1.375f);
      pos2 = new Vector2(_transform.position.x - 2.75f, _transform.position.y - 0.6125f);
    }
    if (Physics2D.OverlapArea(pos1, pos2, GL.mask_PLAYER_LIFTABLE))
    {
      _GoToState(VIKING_STATE.AGGRO_CHASE_ATK_3);
      return;
    }
    // The counter cycles 1 to 4 through the else branch below. Each four-step cycle runs one
    // terrain scan, one check for the player being behind, and one timeout check.
    _misc_counter++;
    if (_misc_counter == 2)
    {
      var r = _ScanEnvironment(_transform.localScale.x > 0f);
      if (r == RECOMMENDED_COA.JUMP)
      {
        if (_mover2.collision_info.below)
        {
          // Hops 12 over a step, or 14 at a wall, only when grounded, so a hop cannot repeat in
          // mid-air.
          _velocity.y = 12f;
          PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear, null);
        }
      }
      else if (r == RECOMMENDED_COA.TURN_BACK_WALL)
      {

        if (_mover2.collision_info.below)
        {
          _velocity.y = 14f;
          PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear, null);
        }
      }
    }
    else if (_misc_counter == 3)
    {
      float x = PT2.gale_script.GetTransform().position.x;
      // Swings as soon as the player is behind, rather than running past.
      if (_transform.localScale.x > 0f)
      {
        if (x < _transform.position.x)
        {
          _GoToState(VIKING_STATE.AGGRO_CHASE_ATK_3);
        }
      }
      else if (x > _transform.position.x)
      {
        _GoToState(VIKING_STATE.AGGRO_CHASE_ATK_3);
      }
    }
    else if (_misc_counter == 4)
    {
      // After two seconds of dashing without a hit, the charge ends in a skid.
      if (_wait_time > 2f)
      {
        _GoToState(VIKING_STATE.AGGRO_CHASE_ATK_STOP);
      }
    }
    else
    {
      _misc_counter = 1;
    }
  }

  /// <summary>
  /// Probes four points, look_ahead_x ahead, at heights +0.5, -0.75, -1.25 and -2.5 from the
  /// centre. The upper two test for obstacles on the ground or liftable mask; the lower two test
  /// for floor on the ground mask alone.
  /// </summary>
  private RECOMMENDED_COA _ScanEnvironment(bool look_right, float look_ahead_x = 1f)
  {
    Vector2 a;
    Vector2 b;
    Vector2 c;
    Vector2 d;
    if (look_right)
    {
      a = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y + 0.5f);
      b = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 0.75f);
      c = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 1.25f);
      d = new Vector2(_transform.position.x + look_ahead_x, _transform.position.y - 2.5f);
    }
    else
    {
      a = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y + 0.5f);
      b = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 0.75f);
      c = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 1.25f);
      d = new Vector2(_transform.position.x - look_ahead_x, _transform.position.y - 2.5f);
    }

    bool space_high = Physics2D.OverlapPoint(a, GL.mask_GROUND_LIFTABLE);
    bool space_low = Physics2D.OverlapPoint(b, GL.mask_GROUND_LIFTABLE);
    bool ground_high = Physics2D.OverlapPoint(c, GL.mask_GROUND);
    bool ground_low = Physics2D.OverlapPoint(d, GL.mask_GROUND);

    // Clear at body height with floor just below the feet: keep walking.
    if (!space_high && !space_low && ground_high)
    {
      return RECOMMENDED_COA.MOVE_FORWARD;
    }
    else
    {
      if (space_high && space_low)
      {
        return RECOMMENDED_COA.TURN_BACK_WALL;
      }
      else if (!space_high && space_low)
      {
        return RECOMMENDED_COA.JUMP;
      }
      else if (!ground_low && !ground_high)
      {
        if (Physics2D.Linecast(b, c, GL.mask_OWP))
        {
          return RECOMMENDED_COA.MOVE_FORWARD;
        }
        return RECOMMENDED_COA.TURN_BACK_CHASM;
      }
    }
    return RECOMMENDED_COA.MOVE_FORWARD;
  }

  /// <summary>
  /// Positions mirror with facing. Each swing puffs dust just behind the enemy; a standing swing
  /// adds a puff further back, while a run attack adds two puffs ahead, at 1.5 and 3.5.
  /// </summary>
  private void _AxeSwingSmokeEffects(bool run_attack = false)
  {
    if (_transform.localScale.x > 0f)
    {
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.5f, _transform.position.y - 0.625f, 0f), deviation: 0.7f * Vector2.one, dir: DIRECTION.LEFT);// cloud
      if (!run_attack)
      {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.5f, _transform.position.y - 0.625f, 0f), deviation: 0.7f * Vector2.one, dir: DIRECTION.LEFT);// cloud
      }
      else
      {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.5f, _transform.position.y - 0.625f, 0f), deviation: 0.7f * Vector2.one, dir: DIRECTION.RIGHT);// cloud
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 3.5f, _transform.position.y - 0.625f, 0f), deviation: 0.7f * Vector2.one, dir: DIRECTION.RIGHT);// cloud
      }
    }
    else
    {
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.5f, _transform.position.y - 0.625f, 0f), deviation: 0.7f * Vector2.one, dir: DIRECTION.RIGHT);// cloud
      if (!run_attack)
      {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.5f, _transform.position.y - 0.625f, 0f), deviation: 0.7f * Vector2.one, dir: DIRECTION.RIGHT);// cloud
      }
      else
      {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.5f, _transform.position.y - 0.625f, 0f), deviation: 0.7f * Vector2.one, dir: DIRECTION.LEFT);// cloud
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 3.5f, _transform.position.y - 0.625f, 0f), deviation: 0.7f * Vector2.one, dir: DIRECTION.LEFT);// cloud
      }
    }
  }

  private void _SendOutAlerts()
  {
    // 911 is one of the two ids that InformEvent handles as an alert.
    GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(20f, 20f));
  }

  private bool _SpotPlayer(float view_distance = 10f, bool reverse_direction = false, bool require_line_of_sight = true)
  {
    bool look_right = _transform.localScale.x > 0f;
    if (reverse_direction)
    {
      look_right = !look_right;
    }
    // The sight box is view_distance long and 2 tall, on the facing side; only the player mask is
    // searched.
    var a = GL.E_SightBox(_transform.position, new Vector2(view_distance, 2f), look_right ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER);
    if (a != null)
    {
      if (require_line_of_sight)
      {
        // Line of sight runs from one unit above the origin to the found object, and anything on
        // the ground or liftable mask between them hides the player.
        if (Physics2D.Linecast(_transform.position + Vector3.up, a.transform.position, GL.mask_GROUND_LIFTABLE))
        {
          return false;
        }
      }
      return true;
    }
    return false;
  }

  private bool _ShouldChaseByGoingRight()
  {
    const float weight_neutral = 0f;
    const float weight_opposite = 100f;

    float weight_right;
    float weight_left;
    var delta_x = PT2.gale_script.GetTransform().position.x - _transform.position.x;
    if (delta_x > 0f)
    {
      weight_right = weight_opposite;
      weight_left = weight_neutral;
    }
    else
    {
      weight_right = weight_neutral;
      weight_left = weight_opposite;
    }
    // With weights of 100 and 0, the result points toward the player. When the player is level
    // with or left of the enemy, weight_right is 0, so the result is false.
    float fate = UnityEngine.Random.value * (weight_right + weight_left);
    return fate < weight_right;
  }

  private void _ChooseNextAttack()
  {
    float far_slash_weight = 10f;
    float chase_attack_weight = 10f;
    const float NO_GALE_BOMB_WEIGHT_RATIO = 30f;//Adds to far attack weight
    const float PROXIMITY_WEIGHT_RATIO = 30f;

    const float CLOSE_DISTANCE = 3.5f;

    // Weights decide between two outcomes: reaching far_slash_weight starts the charge sequence
    // (CHASE_ATK_1), otherwise the standing slash (AGGRO_SLASH) runs.
    var gale_pos = PT2.gale_script.GetTransform().position;
    float distance_apart = Vector2.Distance(gale_pos, _transform.position);
    // Only strictly consecutive far choices count; one choice within 8 units resets the count.
    if (distance_apart > 8f)
    {
      _pointless_action_count++;
      if (_pointless_action_count > 5)
      {
        _GoToState(VIKING_STATE.IDLE);
        return;
      }
    }
    else
    {
      _pointless_action_count = 0;
    }

    //Calculate proximity weights
    if (distance_apart < CLOSE_DISTANCE)
    {
      chase_attack_weight += PROXIMITY_WEIGHT_RATIO;
    }
    else
    {
      far_slash_weight += PROXIMITY_WEIGHT_RATIO;
    }

    //Calculate no gale-bomb weights
    const float x_offset = 3f;
    const float height = 4f;
    // Searches a 6 by 4 box centred on the enemy. Every collider on mask_LIFTABLE is expected to
    // carry a BoxLogic, and finding one P1_GALE_BOMB adds the weight once.
    var collider_array = Physics2D.OverlapAreaAll(new Vector2(_transform.position.x - x_offset, _transform.position.y + height / 2f), new Vector2(_transform.position.x + x_offset, _transform.position.y - height / 2f), GL.mask_LIFTABLE);
    foreach (Collider2D c in collider_array)
    {
      var l = c.GetComponent<BoxLogic>();
      if (l._what == BoxLogic.WHAT.P1_GALE_BOMB)
      {
        far_slash_weight += NO_GALE_BOMB_WEIGHT_RATIO;
        break;
      }
    }

    float total = far_slash_weight + chase_attack_weight;
    // Random.value lies in 0..1, so fate lies in 0..total.
    float fate = total * UnityEngine.Random.value;

    if (fate <= far_slash_weight)
    {
      _GoToState(VIKING_STATE.AGGRO_CHASE_ATK_1);
    }
    else
    {
      _GoToState(VIKING_STATE.AGGRO_SLASH);
    }
  }

  public void InformAttackResult(Hurtbox.AttackResult attack_result)
  {
    // Ignores anything except a hurtbox belonging to the player's hurtbox object.
    if (attack_result.collided_layer_mask != GL.mask_HURTBOX)
    {
      return;
    }
    if (attack_result.damaged_party != PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.HURTBOX_GAME_OBJ).GetComponent<Hurtbox>())
    {
      return;
    }
    // Only hits landed while the slash state is running cause the 2.5 s pause; this covers both
    // the standing slash and charge phase 3.
    if (StateFn == _STATE_SlashAttacking)
    {
      _GoToState(VIKING_STATE.SUCCESSFUL_ATTACK);
    }
  }

  public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
  {
    // An enemy that has not been alerted takes double damage.
    if (!_aggroed)
    {
      attack_result.final_damage_transferred *= 2;
    }
    PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
    hp -= attack_result.final_damage_transferred;
    _time_since_last_attack = 0f;

    // Returns true only on the defeating hit. An object already recycled returns false, so defeat
    // effects and saves happen once.
    if (hp <= 0)
    {
      if (ObjectPool.IsARecycled(gameObject))
      {
        return false;
      }
      // Records the defeat under _object_code and runs the defeated GIS instructions.
      PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
      PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0, false);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.one, dir: DIRECTION.UP, color: "6dcff6");
      PT2.sound_g.PlayUncommonSfx("viking_defeat", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f), 0f);
      PT2.item_gen.CreateCarcass(-19, _transform.position, (2.2f + 0.4f * UnityEngine.Random.value) * attack_result.knock_back, true, attack_result.knock_back.x > 0f);

      // Loot drops only for enemies without alerted GIS instructions.
      if (_alerted_GIS == null)
      {
        PT2.item_gen.DropLoot(_transform.position, "P1_VIKING", true);
      }
      // The second carcass piece flies opposite to the knock-back's x direction, starting half a
      // unit toward that side.
      if (attack_result.knock_back.x > 0f)
      {
        PT2.item_gen.CreateCarcass(-7, new Vector3(_transform.position.x - 0.5f, _transform.position.y + 0.5f, 0f), new Vector2(-attack_result.knock_back.x, 4f + attack_result.knock_back.y), true, true);
      }
      else
      {
        PT2.item_gen.CreateCarcass(-7, new Vector3(_transform.position.x + 0.5f, _transform.position.y + 0.5f, 0f), new Vector2(-attack_result.knock_back.x, 4f + attack_result.knock_back.y), true, false);
      }

      _my_looping_audio.Release();
      _my_looping_audio = null;
      gameObject.Recycle();
      return true;
    }

    _SendOutAlerts();
    // Knock-back of magnitude 5.5 or more staggers the enemy into HURTING, with vertical speed
    // doubled. Weaker hits only add decaying momentum and a wobble, and leave the state unchanged.
    if (attack_result.knock_back.magnitude >= 5.5f)
    {
      PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.3f, 2, LeanTweenType.linear, null);
      PT2.sound_g.PlayUncommonSfx("viking_hurt", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f), 0f);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.one, dir: DIRECTION.UP, color: "6dcff6");
      _velocity = new Vector3(attack_result.knock_back.x, 2f * attack_result.knock_back.y, 0f);
      _GoToState(VIKING_STATE.HURTING);
      // Must follow _GoToState, which sets _wait_time to 0.
      _wait_time = -0.5f;
    }
    else
    {
      _momentum_x = attack_result.knock_back.x;
      _velocity.y = attack_result.knock_back.y;
      PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.15f, 2, LeanTweenType.linear, null);
    }
    return false;
  }

  public void InformStringEvent(string message)
  {
    // Any message not listed here throws, so every animation event string must match one of these
    // cases.
    switch (message)
    {
      case "play_idle":
        _anim.SetInteger(GL.anim, 0);
        break;
      case "prepare_slash":
        PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.3f, 0.03125f, 1, false, LeanTweenType.linear);
        break;
      case "attack":
        PT2.sound_g.PlayUncommonSfx("viking_slash", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.05f), 0f);
        _AxeSwingSmokeEffects(false);
        // Slash angles of 30 and 150 mirror each other across the vertical for facing right and
        // left.
        _hitbox.attack_stats.knock_back_angle = _transform.localScale.x > 0f ? 30f : 150f;
        _hitbox.Activate(0.1f, 0f);
        // If the hitbox point lies inside ground, a clang and sparks play as well; the hitbox is
        // activated either way.
        if (Physics2D.OverlapPoint(_hitbox.transform.position, GL.mask_GROUND))
        {
          PT2.sound_g.PlayUncommonSfx("weapon_clang", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0f);
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _hitbox.transform.position, 1, Vector2.zero, DIRECTION.UP, GL.orange_color);
        }
        var a = DB.AT_map["p1_viking_wind"];
        if (_transform.localScale.x > 0f)
        {
          // The wind hitbox pushes backward, opposite to the slash, from a 2 by 1 area just below
          // the centre.
          a.knock_back_angle = 160f;
        }
        else
        {
          a.knock_back_angle = 20f;
        }
        PT2.item_gen.BorrowHitbox(0.1f, true, new Vector3(_transform.position.x, _transform.position.y - 0.5f, 0f), new Vector2(2f, 1f), a, null, Hitbox.TEAM_ORIENTATION.ENEMY);
        break;
      case "chase_swing":
        _hitbox2.attack_stats.knock_back_angle = _transform.localScale.x > 0f ? 50f : 130f;
        _hitbox2.Activate(0.1f, 0f);
        PT2.sound_g.PlayUncommonSfx("viking_run_slash", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0f);
        if (Physics2D.OverlapPoint(_hitbox2.transform.position, GL.mask_GROUND))
        {
          PT2.sound_g.PlayUncommonSfx("weapon_clang", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0f);
          PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _hitbox2.transform.position, 1, Vector2.zero, DIRECTION.UP, GL.orange_color);
        }
        _AxeSwingSmokeEffects(true);
        break;
      case "fight!":
        _GoToState(VIKING_STATE.AGGRO_IDLE);
        break;
      default:
        throw new System.Exception(string.Empty);
    }
  }

  public void InformEvent(int event_id)
  {
    // Id 0 plays one footstep on the looping audio object, with a slightly randomised pitch.
    if (event_id == 0)
    {
      _my_looping_audio.PlayOneShot(GL.M_RandomPitch(1f, 0.1f));
    }
    if (event_id == 911 || event_id == 912)
    {
      // Alerts are ignored while aggroed, so repeated broadcasts don't restart ALERTED.
      if (!_aggroed)
      {
        _GoToState(VIKING_STATE.ALERTED);
      }
    }
  }

  private void FixedUpdate()
  {
    // Inside FixedUpdate, Time.deltaTime equals the fixed step, so timers advance in physics time.
    _wait_time += Time.deltaTime;
    _time_since_last_attack += Time.deltaTime;
    StateFn?.Invoke();

    // Gravity is added after the state runs, so a state's upward launch is reduced by one step of
    // gravity before the move.
    _velocity.y += _gravity * Time.deltaTime;
    if (_velocity.y < _terminal_vy)
    {
      _velocity.y = _terminal_vy;
    }

    // Momentum is added only to this step's movement, never stored in _velocity, so the states'
    // speeds stay unchanged.
    if (_momentum_x != 0)
    {
      _mover2.Move(new Vector3(Time.deltaTime * (_velocity.x + _momentum_x), Time.deltaTime * _velocity.y, 0f));
      _momentum_x *= 0.9f;
      if (Mathf.Abs(_momentum_x) < 0.01f)
      {
        _momentum_x = 0f;
      }
    }
    else
    {
      _mover2.Move(_velocity * Time.deltaTime);
    }

    // Uses the contacts from this step's Move, so landing or hitting a ceiling cancels vertical
    // speed, and gravity adds one step's worth again on the next step.
    if (_mover2.collision_info.above || _mover2.collision_info.below)
    {
      _velocity.y = 0f;
    }

    if (_shiny)
    {
      _shiny_count++;
      // Emits one particle every 21 steps, within half a unit of the centre.
      if (_shiny_count > 20)
      {
        _shiny_count = 0;
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetLocationWithDevi(_transform.position, 0.5f * Vector2.one), 0, Vector2.zero, DIRECTION.RIGHT, null);
      }
    }
  }
}
