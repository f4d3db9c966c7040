/*
 * Runs a boss enemy as a state machine. _GoToState does the one-time entry work for a STATE and
 * stores a per-step handler in StateFn, which FixedUpdate calls after adding the step's time to
 * _wait_time. Handlers move on by _wait_time or _misc_counter and pick what comes next, and
 * _GetNextMove either forces a summon when few crawlers are out or draws from a shuffled pool of
 * shooting and rampage moves. Animation events arrive through InformStringEvent. Hits arrive
 * through ReceiveAttackResult, which applies damage, can start the battle, sends her into dizzy
 * states on super-effective hits and starts dying at zero hp. Initialize must follow Awake before
 * any handler runs.
 */
using System.Collections.Generic;
using UnityEngine;

// p1_mini_boss_platform
public class QueenBugLogic : MonoBehaviour, IOwnHurtbox, IMessageInterface
{
  /// <summary>
  /// Per-step handler set by _GoToState or _Travel and called from FixedUpdate; ReceiveAttackResult
  /// and InformStringEvent also compare it with handler methods to learn the current phase.
  /// </summary>
  private System.Action StateFn;
  public Hitbox body_hitbox; // used for rampage
  public Hitbox fang_hitbox; // used by fang snaps & stab
  /// <summary>
  /// Its material is switched to ROCK when RAMPAGE_1 starts and back to HIDE in _STATE_Rampage3.
  /// </summary>
  public Hurtbox flesh_hurtbox; // vulnerable when dizzy
  public Hurtbox mask_hurtbox; // invulnerable unless dizzy
  
  private Animator _anim;
  private SpriteRenderer _sprite;
  private Transform _transform;
  /// <summary>
  /// Player transform taken in Initialize; aiming, distance checks, the rampage corner choice and
  /// the cutscene approach all read it.
  /// </summary>
  private Transform _target;
  /// <summary>
  /// Queue of upcoming moves; _GetNextMove takes from the front and refills it through
  /// _ReplenishMoves when it is empty.
  /// </summary>
  private List<STATE> move_pool;
  /// <summary>
  /// Seconds since the last state entry, grown in FixedUpdate. Handlers also rewrite it: as a
  /// throttle in _STATE_IdleB4Battle, as a speed ramp while moving, and lowered by hits during
  /// DIZZY_1 to lengthen the daze.
  /// </summary>
  private float _wait_time;
  private int _max_hp;
  private int _hp;
  /// <summary>
  /// Time.time of the last accepted super-effective hit; another such hit within 0.15 s of it is
  /// ignored.
  /// </summary>
  private float _last_dizzy_attack_time;
  /// <summary>
  /// _GetNextRotation advances this before reading it, so the -1 set in Initialize makes the first
  /// dizzy drop use 45 degrees.
  /// </summary>
  private int _dizzy_counter;
  /// <summary>
  /// Counts fixed steps since state entry; several handlers fire effects on exact values, and
  /// _GoToState and _Travel zero it.
  /// </summary>
  private int _misc_counter; // used to time grounded attack animations
  /// <summary>
  /// Throttles rampage camera shakes to one every fourth step.
  /// </summary>
  private int _fx_counter;
  /// <summary>
  /// Runs from 0 to 6 in _STATE_Rampage2: at 0 and 2 she turns toward _destination, at 1, 3, 4 and
  /// 5 she moves to it, and 6 hands over to RAMPAGE_3.
  /// </summary>
  private int _rampage_state; // 0 for y move to first grounded place, 1, 2, 3, and 4 for the remaining corners
  private Vector3 _destination; // used to move across the map, but also used in rampage
  /// <summary>
  /// State entered once _STATE_Traveling arrives; entering it re-runs that attack's entry,
  /// including its travel roll.
  /// </summary>
  private STATE _new_state_on_destination;
  /// <summary>
  /// Chance that a web or acid attack travels first; each travel lowers it by 0.25, and an attack
  /// that goes ahead resets it to 0.5.
  /// </summary>
  private float _travel_chance;
  /// <summary>
  /// Flipped at the end of every SUMMON_ATK_2; while true, _SummonMinion asks each active nest for
  /// "B" and _GetNextMove clears the move pool before a summon.
  /// </summary>
  private bool _summon_bomb_bugs;
  /// <summary>
  /// Set on entry to WEB_ATK_1 or ACID_ATK_1; _STATE_Shooting reads it for the animation and
  /// SHOOT_N_REST for the projectile pattern.
  /// </summary>
  private bool _shooting_acid;
  private string _object_code; // p1_mini_boss_plat_queen_bug
  private string _defeated_GIS;
  /// <summary>
  /// _GoToState turns each value into behaviour. BATTLE_START, RECOVER_RAMPAGE_1 and
  /// RECOVER_RAMPAGE_2 have no handler of their own and chain straight into another state.
  /// </summary>
  private enum STATE
  {
    CUTSCENE_MODE,
    SLEEP_MODE,
    
    // Prebattle
    IDLE_B4_BATTLE, // when you're in the area, and deactivated
    BATTLE_START, // start the theme and the health bar

    IDLE,
    RECOVER_RAMPAGE_1,
    RECOVER_RAMPAGE_2,
    SUMMON_ATK_1, // slight aim at target, then rest, then send a slew of minions
    SUMMON_ATK_2,
    WEB_ATK_1, // aim at target, then freeze, then attack, then rest
    ACID_ATK_1, // aim at target, then freeze, then charge, then attack, then rest
    SHOOT_N_REST, // repeating bullets, and then rest
    RAMPAGE_1,
    RAMPAGE_2,
    RAMPAGE_3,
    
    // weaponized attack time:
    DIZZY_1, // she rolls, then pauses from the hit
    DIZZY_2, // if was still rolling when last hit, then she stands up and prepares for rampage again
    DYING_1,
    DYING_2
  }
  /// <summary>
  /// Arena bounds in world units. The mid x lies halfway between left and right, and the middle row
  /// sits 4 units above the bottom row.
  /// </summary>
  private const float _FIELD_LEFT = 0f;
  private const float _FIELD_MID_X = 29.5f;
  private const float _FIELD_MID_Y = 112.5f;
  private const float _FIELD_RIGHT = 59f;
  private const float _FIELD_BOTTOM = 108.5f;
  /// <summary>
  /// Travel stops on the middle row, 11 units apart; _Travel picks one at random.
  /// </summary>
  private static readonly Vector3[] _travel_locations = 
  {
    new Vector3(18.5f, _FIELD_MID_Y, 0f),
    new Vector3(_FIELD_MID_X, _FIELD_MID_Y, 0f),
    new Vector3(40.5f, _FIELD_MID_Y, 0f),
  };

  // dynamic per floor
  private EnemyHealthHudLogic _my_health_bar;
  /// <summary>
  /// Both loops are requested in Initialize and are faded in and out by volume during rampages; in
  /// the shown code only DYING_1 stops them.
  /// </summary>
  private LoopingAudioLogic _looping_audio_roll;
  private LoopingAudioLogic _looping_audio_rampage;

  // autowire
  void Awake()
  {
    // The sprite renderer must sit on the same object as the animator. That object's
    // SpriteEventScript gets this component as its client, so animation events reach
    // InformStringEvent.
    _anim = GetComponentInChildren<Animator>();
    _sprite = _anim.GetComponent<SpriteRenderer>();
    _sprite.GetComponent<SpriteEventScript>().client = this;
    _transform = transform;
    move_pool = new System.Collections.Generic.List<STATE>();
  }

  /// <summary>
  /// Resets hp, counters, the move pool, hitboxes and the sprite's look, so each call starts a
  /// fresh fight. It must follow Awake, which finds the animator and creates move_pool. Until it
  /// runs, StateFn stays null and FixedUpdate does nothing.
  /// </summary>
  public void Initialize(string instruction, string object_code, string defeated_GIS)
  {
    // misc
    _defeated_GIS = defeated_GIS;
    _object_code = object_code;
    _target = PT2.gale_script.GetTransform();
    // DB
    _hp = _max_hp = 500;
    _last_dizzy_attack_time = 0f;
    // boss behaviors
    _dizzy_counter = -1; // -1 = roll right; 0 = roll up; 1 = roll left; 2 = roll down
    _travel_chance = 0.5f;
    _summon_bomb_bugs = false;
    move_pool.Clear();
    // audio
    _looping_audio_roll = PT2.sound_g.RequestLoopingAudioObj();
    _looping_audio_roll.SetUp(false, 0, "p1_boss_drake_roll", true, 1f, 0f, 1f, 40f, true);
    // Both loops follow her transform, so their sound position tracks her while she rolls.
    _looping_audio_roll.Follow(_transform);
    _looping_audio_rampage = PT2.sound_g.RequestLoopingAudioObj();
    _looping_audio_rampage.SetUp(false, 0, "bug_queen_rampage", true, 1f, 0.5f, 1f, 40f, true);
    _looping_audio_rampage.Follow(_transform);

    // Both hitboxes get the same tackle stats and start off. fang_hitbox is switched on briefly by
    // "snap" events, and body_hitbox is switched on during RAMPAGE_2.
    fang_hitbox.attack_stats = DB.AT_map["p1_bug_queen_tackle"];
    fang_hitbox.Deactivate(0f);
    body_hitbox.attack_stats = DB.AT_map["p1_bug_queen_tackle"];
    body_hitbox.Deactivate(0f);
    flesh_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
    flesh_hurtbox.Activate(true, 0f, 0f);
    mask_hurtbox.Activate(true, 0f, 0f);
    // A scale of 1.5 matches the rest scale passed to every scale wobble, so each wobble settles
    // back to this size.
    _sprite.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
    _sprite.color = Color.white;
    // Drawn on the background tile layer; RAMPAGE_1 lifts her to the foreground layer and
    // RAMPAGE_3 puts her back.
    _sprite.sortingLayerID = GL.sort_layer_bg_tiles;
    if (instruction == "cutscene")
    {
      _GoToState(STATE.CUTSCENE_MODE);
    }
    else
    {
      _GoToState(STATE.IDLE_B4_BATTLE);
    }
  }

  // STATES
  private void _GoToState(STATE new_state)
  {
    // Every entry zeroes the shared timer, the counters and the animation speed, so handlers count
    // from zero. Cases that call _GoToState again get a second reset, and any field set after that
    // nested call overrides what the nested entry set.
    _wait_time = 0f;
    _misc_counter = 0;
    _fx_counter = 0;
    _anim.speed = 1f;
    switch (new_state)
    {
      case STATE.CUTSCENE_MODE:
        _anim.SetInteger(GL.anim, 0);
        flesh_hurtbox.Activate(false, 0f, 0f);
        mask_hurtbox.Activate(false, 0f, 0f);
        StateFn = _STATE_Cutcene;
        break;
      case STATE.IDLE_B4_BATTLE:
        transform.localEulerAngles = new Vector3(0f, 0f, 90f);
        _anim.SetInteger(GL.anim, -1);
        StateFn = _STATE_IdleB4Battle;
        break;
      // Starts the music and the health bar, then enters SUMMON_ATK_1 at once, so the fight always
      // opens with a summon.
      case STATE.BATTLE_START:
        _BattleMusicAndHealthHud(true);
        _GoToState(STATE.SUMMON_ATK_1);
        break;
      case STATE.IDLE:
        _anim.SetInteger(GL.anim, 0);
        StateFn = _STATE_Idle;
        break;
      case STATE.WEB_ATK_1:
      case STATE.ACID_ATK_1:
        // With probability _travel_chance the attack is put off: _Travel replaces StateFn and
        // comes back here through _new_state_on_destination, rolling again at the lowered chance.
        // Example: a travel at 0.5 drops the chance to 0.25, and a second travel drops it to 0.
        // Random.value is never below 0, so the third entry attacks and resets it to 0.5. At most
        // two trips come before an attack.
        if (_DelayedAttackToTravel(new_state)) {return;}
        _anim.SetInteger(GL.anim, 5);
        _shooting_acid = new_state == STATE.ACID_ATK_1;
        StateFn = _STATE_Shooting;
        break;
      case STATE.SHOOT_N_REST:
        // Fires once on entry, in the direction she faces at that moment, then rests for 1 s.
        if (_shooting_acid) {_ShootAcid();}
        else {_ShootWebs();}
        StateFn = _STATE_PostShootRest;
        break;
      case STATE.SUMMON_ATK_1:
        _anim.SetInteger(GL.anim, 5);
        StateFn = _STATE_SummonAtk1;
        break;
      case STATE.RECOVER_RAMPAGE_1:
      case STATE.RECOVER_RAMPAGE_2:
      case STATE.SUMMON_ATK_2:
        // All three share the roar, the shakes and the crawler desummon. SUMMON_ATK_2 keeps a
        // handler, while both recover states jump straight into a rampage.
        PT2.juicer.J_ShakeZero(_sprite.transform, 1f, 0.0625f, LeanTweenType.linear);
        PT2.sound_g.PlayUncommonSfx("bug_queen_roar", _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
        PT2.camera_control.ActionShake(2f, 0.03125f, 4, 0, false);
        _DeSummon();
        if (new_state == STATE.SUMMON_ATK_2) { StateFn = _STATE_SummonAtk2; }
        else if (new_state == STATE.RECOVER_RAMPAGE_1) { _GoToState(STATE.RAMPAGE_1); }
        else 
        { 
          // RAMPAGE_1 is entered first and its setup is then overridden. State 2 skips the drop to
          // the bottom row, and the next turn aims at the bottom corner on the player's side.
          // Moving these lines above the call would let RAMPAGE_1 reset them to 0 and to a point
          // straight below her.
          _GoToState(STATE.RAMPAGE_1);
          _rampage_state = 2; // skip
          _destination = new Vector3(_target.position.x > _transform.position.x ? _FIELD_RIGHT : _FIELD_LEFT, _FIELD_BOTTOM, 0f);
        }
        break;
      case STATE.RAMPAGE_1:
        _anim.SetInteger(GL.anim, 6);
        // The first target is straight down on the bottom row, at her current x.
        _destination = new Vector3(_transform.position.x, _FIELD_BOTTOM, 0f);
        _rampage_state = 0;
        // she is invulnerable during rampage
        flesh_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
        PT2.sound_g.PlayUncommonSfx("bug_queen_transform", _transform.position, 1f, 0f, 0.9f);
        _sprite.sortingLayerID = GL.sort_layer_fg_tiles; // ride the surface
        StateFn = _STATE_Rampage1;
        break;
      case STATE.RAMPAGE_2:
        // Fades the roll loop in; RAMPAGE_3 fades it out again.
        _looping_audio_roll.AdjustVolumeGradually(1f);
        body_hitbox.Activate(100f);
        StateFn = _STATE_Rampage2;
        break;
      case STATE.RAMPAGE_3:
        _anim.SetInteger(GL.anim, 8);
        _looping_audio_roll.AdjustVolumeGradually(0f);
        _looping_audio_rampage.AdjustVolumeGradually(0f);
        PT2.sound_g.PlayUncommonSfx("bug_queen_transform", _transform.position, 1f, 0f, 1.1f);
        body_hitbox.Deactivate(0f);
        _sprite.sortingLayerID = GL.sort_layer_bg_tiles;
        StateFn = _STATE_Rampage3;
        break;
      case STATE.DIZZY_1:
        _anim.SetInteger(GL.anim, 3);
        PT2.sound_g.PlayUncommonSfx("bug_queen_dizzy", _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
        PT2.juicer.J_RotateSineWobble(_sprite.transform, 1f, 20f, 2);
        StateFn = _STATE_Dizzy1;
        break;
      case STATE.DIZZY_2:
        _anim.SetInteger(GL.anim, 3);
        PT2.sound_g.PlayUncommonSfx("bug_queen_squeal2", _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
        PT2.sound_g.PlayUncommonSfx("bug_queen_dizzy", _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
        // Drops to the bottom row while rotating to the next of four landing angles over 0.75 s;
        // _STATE_Dizzy2 times its crash effects to this tween.
        LeanTween.moveY(gameObject, _FIELD_BOTTOM, 0.75f).setEase(LeanTweenType.easeInQuad);
        LeanTween.rotateZ(gameObject, _GetNextRotation(), 0.75f).setEase(LeanTweenType.easeInQuad);
        StateFn = _STATE_Dizzy2;
        break;
      case STATE.DYING_1:
        _looping_audio_rampage.Stop();
        _looping_audio_roll.Stop();
        // Switches off both hurtboxes and the body hitbox before the death sequence, and removes
        // the music, the health bar and the crawlers.
        flesh_hurtbox.Activate(false, 0f, 0f);
        mask_hurtbox.Activate(false, 0f, 0f);
        body_hitbox.Deactivate(0f);
        _anim.SetInteger(GL.anim, 3);
        PT2.sound_g.PlayUncommonSfx("bug_queen_dizzy", _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
        PT2.sound_g.PlayUncommonSfx("bug_queen_squeal2", _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
        PT2.juicer.J_RotateSineWobble(_sprite.transform, 1f, 20f, 2);
        _BattleMusicAndHealthHud(false);
        _DeSummon();
        StateFn = _STATE_Dying1;
        break;
      case STATE.DYING_2:
        PT2.sound_g.PlayUncommonSfx("bug_queen_dizzy", _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
        PT2.sound_g.PlayUncommonSfx("bug_queen_roar", _transform.position, 1f, 0f, 1.1f);
        PT2.juicer.J_ColorLerp(_sprite, false, Color.white, Color.black, 5f, 0f);
        PT2.juicer.J_ScaleTween(_sprite.transform, 0.2f * Vector3.one, _sprite.transform.localScale, 6f);
        StateFn = _STATE_Dying2;
        break;
    }
  }

  private void _STATE_Cutcene()
  {
    // Faces the player each step. After a "cutscene_approach" event sets _misc_counter to 1, she
    // closes in at 5 units per second and stops once within 3 units by setting it to 2.
    _TurnTowardsPlayer(true);
    if (_misc_counter == 1) // moves closer to player
    {
      _transform.position = Vector3.MoveTowards(_transform.position, _target.position, 5f * Time.deltaTime);
      if (Vector2.Distance(_transform.position, _target.position) < 3f)
      {
        _misc_counter = 2;
      }
    }
  }

  private void _STATE_IdleB4Battle() // pulsing, and start the battle when the target is near
  {
    // The counter resets after passing 100, so a pulse plays every 101 steps.
    _misc_counter++;
    if (_misc_counter > 100)
    {
      _misc_counter = 0;
      PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, new Vector3(1.5f, 1.5f, 1.5f), 0.25f, 0.05f, 1, 0, true);
    }
    // Distance is checked only every 0.2 s; zeroing _wait_time restarts that throttle.
    if (_wait_time < 0.2f)
    {
      return;
    }
    _wait_time = 0f;

    if (Vector2.Distance(_transform.position, _target.position) < 9f)
    {
      _GoToState(STATE.BATTLE_START);
    }
  }

  private void _STATE_Idle()
  {
    // A 2 s pause between moves; _STATE_Rampage3 cuts this to about 1 s by presetting _wait_time.
    if (_wait_time < 2f)
    {
      return;
    }
    _GoToState(_GetNextMove());
  }

  private void _STATE_Shooting()
  {
    // Passing with_head as false turns her back toward the player, which matches shots that leave
    // 180 degrees from her facing. The tuned animation speed follows the turn rate, so the windup
    // clip slows as she lines up.
    if (_misc_counter < 150) { _TurnTowardsPlayer(false, true); }
    _misc_counter++;
    // Aiming covers steps 0 to 149 and can leave the animation speed near 0, so step 150 sets it
    // back.
    if (_misc_counter == 150)
    {
      _anim.speed = 1f; // restore from freeze
      _anim.SetInteger(GL.anim, _shooting_acid ? 1 : 2); // start dual shooting anim
    }
    if (_wait_time > 4.85f)
    {
      _GoToState(STATE.SHOOT_N_REST);
    }
  }

  private void _STATE_PostShootRest()
  {
    if (_wait_time < 1f)
    {
      return;
    }
    _GoToState(STATE.IDLE);
  }
  
  private void _STATE_SummonAtk1()
  {
    _misc_counter++;
    // Faces the player head first for 149 steps. From step 150 to 174 she holds the pose frozen
    // with a small shake, then plays the summon clip. After 4 s she moves on to SUMMON_ATK_2.
    if (_misc_counter < 150) { _TurnTowardsPlayer(true, true); }
    if (_misc_counter == 150) // during windup
    {
      _anim.speed = 0f;
      PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.03125f, LeanTweenType.linear);
    }
    if (_misc_counter == 175) // after windup
    {
      _anim.speed = 1f;
      _anim.SetInteger(GL.anim, 4);
      PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.0625f, LeanTweenType.linear);
    }
    if (_wait_time > 200f/50f)
    {
      _GoToState(STATE.SUMMON_ATK_2);
    }
  }

  private void _STATE_SummonAtk2()
  {
    _misc_counter++;
    // Two rounds over five nests, one summon every 15 steps: nest1 to nest5 at steps 15 to 75,
    // then again at 90 to 150. _SummonMinion picks "A" or "S" by whether the counter is a multiple
    // of 30, so each nest gets one of each, for example nest1 gets "S" at 15 and "A" at 90.
    if (_misc_counter == 15 || _misc_counter == 90) {_SummonMinion("nest1");}
    else if (_misc_counter == 30 || _misc_counter == 105) {_SummonMinion("nest2");}
    else if (_misc_counter == 45 || _misc_counter == 120) {_SummonMinion("nest3");}
    else if (_misc_counter == 60 || _misc_counter == 135) {_SummonMinion("nest4");}
    else if (_misc_counter == 75 || _misc_counter == 150) {_SummonMinion("nest5");}

    if (_wait_time > 3.75f) // allow for windup 
    {
      // Flipped before the next move is picked, so _GetNextMove sees the value the next summon
      // will use.
      _summon_bomb_bugs = !_summon_bomb_bugs;
      _GoToState(_GetNextMove());
    }
  }

  private void _STATE_Rampage1()
  {
    _misc_counter++;

    // A cloud every 7th step, at a random spot in a 3 by 3 area around her.
    if (_misc_counter % 7 == 0) // clouds
    {
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.5f + 3f * Random.value, _transform.position.y - 1.5f + 3f * Random.value, 0f), -1, 0.8f * Vector2.one, DIRECTION.NONE, GL.white_color);
    }

    // A 1.429 s transform before the roll starts.
    if (_wait_time < 1.429f)
    {
      return;
    }
    _GoToState(STATE.RAMPAGE_2);
  }

  private void _STATE_Rampage2()
  {
    // Clouds
    if (_misc_counter % 7 == 0) // clouds
    {
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.5f + 3f * Random.value, _transform.position.y - 1.5f + 3f * Random.value, 0f), -1, 0.8f * Vector2.one, DIRECTION.NONE, GL.white_color);
    }
    _fx_counter++;
    if (_fx_counter > 3)
    {
      _fx_counter = 0;
      PT2.camera_control.ActionShake(0.06f, 0.03125f, 2, 0, false);
    }

    _misc_counter++;
    // move, and when arriving at corner, reset timer if it's one of the top/bot ones
    if (_rampage_state == 0 || _rampage_state == 2) // slowdown and turn
    {
      if (_misc_counter == 1)
      {
        _anim.SetInteger(GL.anim, 7);
        _looping_audio_rampage.AdjustVolumeGradually(0f);
      }
      // Turns at most 5 degrees per step toward _destination. Once within 0.1 degrees the
      // sub-state advances and both timers reset, so the move branch below can run in the same
      // step, at zero speed.
      float target_rot_z = GL.M_Vector2ToAngle(_destination - transform.position);
      _transform.localEulerAngles = new Vector3(0f, 0f, Mathf.MoveTowardsAngle(transform.localEulerAngles.z, target_rot_z, 5f));
      if (Mathf.Abs(Mathf.DeltaAngle(target_rot_z, _transform.localEulerAngles.z)) < 0.1f)
      {
        _misc_counter = 0;
        _wait_time = 0f;
        _rampage_state++;
      }
    }
    if (_rampage_state == 1 || _rampage_state == 3 || _rampage_state == 4 || _rampage_state == 5) // move
    {
      if (_misc_counter == 1)
      {
        _anim.SetInteger(GL.anim, 7);
        _looping_audio_rampage.AdjustVolumeGradually(1f);
      }
      // Here _wait_time acts as a speed: FixedUpdate adds one step's time, the sum is multiplied
      // by 4, and it is capped at 10 units per second. With a 0.02 s step starting from 0 it goes
      // 0.08, 0.4, 1.68, 6.8, then 10, so full speed comes within five steps of each start.
      _wait_time *= 4f;
      if (_wait_time > 10f) {_wait_time = 10f;} // moves around a bit faster
      _transform.position = Vector3.MoveTowards(_transform.position, _destination, _wait_time * Time.deltaTime);
      if (Vector2.Distance(_destination, _transform.position) < 0.1f)
      { //arrived
        // Snapping onto the destination removes up to 0.1 units of leftover, so the edge tests
        // below see exact field edges.
        _transform.position = _destination;
        _misc_counter = 0;
        _wait_time = 0f;
        _rampage_state++;
        // Reaching the bottom row picks the bottom corner on the player's side.
        if (_rampage_state == 2) { _destination = new Vector3(_target.position.x > _transform.position.x ? _FIELD_RIGHT : _FIELD_LEFT, _FIELD_BOTTOM, 0f); }
        if (_rampage_state == 4)
        {
          // From a bottom corner she heads for the opposite edge along the bottom row. Facing is
          // set at once to 0 degrees from the left corner or 180 from the right. Any position
          // within 5 units of _FIELD_LEFT counts as the left corner.
          bool pick_left = Mathf.Abs(_transform.position.x - _FIELD_LEFT) < 5f;
          if (pick_left)
          { 
            _destination = new Vector3(_FIELD_RIGHT, _transform.position.y, 0f);
            _transform.localEulerAngles = Vector3.zero;
          }
          else
          {
            _destination = new Vector3(_FIELD_LEFT, _transform.position.y, 0f);
            _transform.localEulerAngles = new Vector3(0f, 0f, 180f);
          }
        }
        if (_rampage_state == 5)
        {
          bool pick_left = Mathf.Abs(_transform.position.x - _FIELD_LEFT) < 5f;
          // After crossing, she jumps up to the middle row at the same x and heads for the centre
          // while facing it.
          _destination = new Vector3(_FIELD_MID_X, _FIELD_MID_Y, 0f);
          _transform.position = new Vector3(_transform.position.x, _FIELD_MID_Y, 0f);
          if (pick_left) { _transform.localEulerAngles = Vector3.zero; }
          else { _transform.localEulerAngles = new Vector3(0f, 0f, 180f); }
        }
      }
    }

    if (_rampage_state >= 6)
    { 
      _GoToState(STATE.RAMPAGE_3);
    }
  }

  private void _STATE_Rampage3()
  {
    _misc_counter++;
    if (_misc_counter % 3 == 0) // clouds
    {
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 2f + 4f * Random.value, _transform.position.y - 1.5f + 3f * Random.value, 0f), -1, 0.8f * Vector2.one, DIRECTION.NONE, GL.white_color);
    }
    // After 1.429 s the flesh hurtbox goes back to HIDE and she idles. _wait_time is set after
    // _GoToState, because the nested entry would otherwise zero it.
    if (_wait_time > 1.429f)
    { // return to arched
      flesh_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
      _GoToState(STATE.IDLE);
      _wait_time = 1f;
    }
  }

  private void _STATE_Dizzy1()
  {
    // The daze lasts 11 s plus 0.75 s for each hit taken during it, then she recovers straight
    // into a full rampage.
    if (_wait_time > 11f) { _GoToState(STATE.RECOVER_RAMPAGE_1); }
  }

  private void _STATE_Dizzy2()
  {
    _misc_counter++;
    if (_misc_counter % 20 == 0) // wobble
    {
      PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, new Vector3(1.5f, 1.5f, 1.5f), 0.125f, 0.075f, 1, 0, true, LeanTweenType.linear, null);
    }
    // With a 0.02 s step, step 38 falls just after the 0.75 s drop tween started on entry ends.
    if (_misc_counter == 38) // crash
    {
      PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.125f, LeanTweenType.linear);
      PT2.sound_g.PlayUncommonSfx("p1_boss_drake_crash", _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
      PT2.camera_control.ActionShake(0.5f, 0.0625f, 2, 0, false);
      // dust is more aerial if sliding, and more horizonal if dropping like a meteor
      bool is_sliding = Mathf.Abs(Mathf.DeltaAngle(_transform.localEulerAngles.z, 45f)) < 5f 
        || Mathf.Abs(Mathf.DeltaAngle(_transform.localEulerAngles.z, 225f)) < 5f;
      // Four puff slots sit 3 units apart, from 4.5 left to 4.5 right and 2 units below her. A
      // slide, meaning a landing angle near 45 or 225, skips the rightmost slot, and any other
      // landing skips the leftmost, so three puffs appear either way.
      for (int ii = 0; ii < 4; ii++)
      {
        if (ii == 3 && is_sliding) {continue;}
        if (ii == 0 && !is_sliding) {continue;}
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + -4.5f + 3*ii, _transform.position.y + -2f, 0f), 1, Vector2.one, DIRECTION.UP);
      }
      _DeSummon();
    }
    // After 9 s she recovers into a shortened rampage that starts at the bottom corner turn.
    if (_wait_time > 9f) { _GoToState(STATE.RECOVER_RAMPAGE_2); }
  }

  private void _STATE_Traveling()
  {
    _misc_counter++;
    // Turns at most 4 degrees per step for up to 45 steps, with animation speed tied to the turn
    // rate and capped at 0.9. When no turn happened the speed is 0 and the counter jumps to 45,
    // ending the turn early.
    if (_misc_counter < 46)
    {
      _anim.SetInteger(GL.anim, 5);
      // aim at the destination, while decelerating speed
      float target_rot = GL.M_Vector2ToAngle(_destination - transform.position);
      float old_rz = transform.localEulerAngles.z;
      _transform.localEulerAngles = new Vector3(0f, 0f, Mathf.MoveTowardsAngle(transform.localEulerAngles.z, target_rot, 4f));
      _anim.speed = Mathf.Min(Mathf.Abs((_transform.localEulerAngles.z - old_rz) / 4f), 0.9f);
      if (_anim.speed == 0f) {_misc_counter = 45;} // skip ahead
    }
    // She idles for 25 steps before moving at step 71.
    if (_misc_counter == 46)
    {
      _anim.SetInteger(GL.anim, 0); // play idle
      _anim.speed = 1f; // restore from freeze
    }
    if (_misc_counter == 71)
    {
      _anim.SetInteger(GL.anim, 5);
      _wait_time = 0f;
    }

    if (_misc_counter > 71) // move to destination
    {
      // Uses the same speed ramp as rampage movement: from 0, multiplied by 4 each step, capped at
      // 10 units per second.
      _wait_time *= 4f;
      if (_wait_time > 10f) {_wait_time = 10f;} // moves around a bit faster
      _transform.position = Vector3.MoveTowards(_transform.position, _destination, _wait_time * Time.deltaTime);
      if (Vector2.Distance(_destination, _transform.position) < 0.1f)
      { //arrived
        _anim.SetInteger(GL.anim, 0);
        // Arrival sets the counter to 10000 once. The guard stops later steps, which still measure
        // within 0.1 units, from setting it again, so the queued state starts 25 steps after
        // arrival.
        if (_misc_counter < 10000) { _misc_counter = 10000;}
      }
    }

    if (_misc_counter > 10000 + 24)
    {
      _GoToState(_new_state_on_destination);
    }
  }
  private void _STATE_Dying1()
  {
    _misc_counter++;
    // The nests are told to explode one by one, 25 steps apart.
    if (_misc_counter == 25)
    {
      _TellNestToExplode("nest1");
    }
    if (_misc_counter == 50)
    {
      _TellNestToExplode("nest2");
    }
    if (_misc_counter == 75)
    {
      PT2.sound_g.PlayUncommonSfx("bug_queen_squeal2", _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
      _TellNestToExplode("nest3");
    }
    if (_misc_counter == 100)
    {
      _TellNestToExplode("nest4");
    }
    if (_misc_counter == 125)
    {
      _TellNestToExplode("nest5");
    }
    if (_wait_time > 4f)
    {
      _GoToState(STATE.DYING_2);
    }
  }

  private void _STATE_Dying2()
  {
    // A burst every 20 steps from step 0 to 280, fifteen in all, at points spread by the sprite's
    // current scale. The colour alternates by whether the counter is a multiple of 40.
    if (_misc_counter % 20 == 0 && _misc_counter < 300) // explode inward
    {
      Vector3 scaled_devi = GL.M_GetLocationWithDevi(_transform.position, _sprite.transform.localScale);
      PT2.sound_g.PlayCommonSfx(101, _transform.position, 1f, 0.7f, GL.M_RandomPitch(1f, 0.1f)); 
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, scaled_devi, 6, Vector2.one, DIRECTION.UP,
        _misc_counter % 40 == 0 ? "6e579e" : "9e578d", false);
    }
    _misc_counter++;
    if (_misc_counter == 300)
    {
      PT2.juicer.J_ShakeZero(_sprite.transform, 1f, 0.0625f, LeanTweenType.linear);
    }
    // After 7 s the last burst plays. A placed heart piece is moved here and launched upward, or
    // else pickups spawn, then the defeat flag is saved and the object is recycled.
    if (_wait_time > 7f)
    {
      PT2.GIS_ProcessInstructions("DELAY,2.5|global_uncommon_sfx,victory_fanfare,pan$0,vol$1", _transform.position);
      PT2.sound_g.PlayUncommonSfx("bug_queen_squeal1", _transform.position, 1f, 0f, GL.M_RandomPitch(1f, 0.1f));
      PT2.juicer.J_ColorLerp(_sprite, false, Color.white, Color.black, 0.25f, 0f, LeanTweenType.linear, null, false);
      PT2.juicer.J_ScaleTween(_sprite.transform, 0.15f * Vector3.one, _sprite.transform.localScale, 4f);
      PT2.sound_g.PlayCommonSfx(101, _transform.position); 
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 5, Vector2.one, DIRECTION.UP,
        "9e578d", false);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 6, Vector2.one, DIRECTION.UP,
        "6e579e", false);
      // launch the placed heart piece from here if there is one, else drop pickups
      if (PT2.director.name_transform_map.ContainsKey("h_piece"))
      {
        PT2.director.name_transform_map["h_piece"].position = _transform.position;
        PT2.director.name_transform_map["h_piece"].GetComponent<Rigidbody2D>().velocity = new Vector2(0f, 10f);
      }
      else
      {
        PT2.item_gen.SpawnPickups(PickupLogic.PICKUP_CLASS.P1_RAI, 70, _transform.position);
      }
      PT2.save_file.OC_Write("DEFEATED_QUEEN_BUG");
      this.gameObject.Recycle();
    }
  }

  // HELPERS
  private float _GetNextRotation()
  {
    // Steps through 0 to 3, giving 45, 225, 135 and 315 degrees in turn.
    _dizzy_counter = (_dizzy_counter + 1) % 4;
    if (_dizzy_counter == 0) {return 45f;}
    if (_dizzy_counter == 1) {return 225f;}
    if (_dizzy_counter == 2) {return 135f;}
    return 315f;
  }

  private void _TurnTowardsPlayer(bool with_head, bool tune_anim_speed=false)
  {
    // Setting with_head to false adds 180 degrees, so her back points at the target.
    float target_angle = GL.M_Vector2ToAngle(_target.position - transform.position) + (with_head? 0f : 180f);
    // Turn speed ramps from 0 to 2 degrees per step over the first 0.5 s of a state, so each turn
    // starts gently.
    float spd = _wait_time < 0.5f ? 2f * _wait_time : 2f;
    float old_rz = transform.localEulerAngles.z;
    float new_rz = Mathf.MoveTowardsAngle(old_rz, target_angle, spd);
    if (tune_anim_speed)
    {
      // Animation speed is the turn step divided by 2.5, capped at 0.8: a full 2 degree step gives
      // 0.8, and no turn gives 0.
      _anim.speed = Mathf.Min(Mathf.Abs((new_rz - old_rz) / 2.5f), 0.8f);
    }
    transform.localEulerAngles = new Vector3(0f, 0f, new_rz);
  }

  private void _BattleMusicAndHealthHud(bool entrance)
  {
    if (entrance)
    {
      // Sets two save flags, fades the battle music in over 4 s and requests a health bar filled
      // to the current hp fraction, so damage taken before the battle shows.
      PT2.save_file.OC_Write("BART_BOSS_SAYING");
      PT2.save_file.OC_Write("fighting_BUG_QUEEN");
      PT2.sound_g.AdjustMusicVolume("p1_boss_battle", 1f, 4f, true, false);
      _my_health_bar = PT2.item_gen.GetEnemyHealthBar(0, "ff0000", (float)_hp / (float)_max_hp, true, false);
    }
    else
    {
      PT2.sound_g.AdjustMusicVolume("p1_boss_battle", 0f, 0.25f, false, false);
      PT2.save_file.OC_Erase("BART_BOSS_SAYING");
      PT2.save_file.OC_Erase("fighting_BUG_QUEEN");
      if (_my_health_bar != null) 
      { 
        _my_health_bar.Exit();
        _my_health_bar = null; // used as a flag later
      }
    }
  }

  private void _SummonMinion(string nest_name)
  {
    // Nests that are inactive in the hierarchy are skipped.
    if (!PT2.director.name_transform_map[nest_name].gameObject.activeInHierarchy)
    {
      return;
    }
    IMessageInterface nest = (IMessageInterface)PT2.director.name_transform_map[nest_name].GetComponent(typeof(IMessageInterface));
    if (_summon_bomb_bugs)
    {
      nest.InformStringEvent("B");
    }
    else
    {
      nest.InformStringEvent((_misc_counter % 30 == 0) ? "A" : "S");
    }
  }

  private void _ShootAcid()
  {
    PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1f, 0f, 0.75f);
    PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1f, 0f, 0.75f, 0.15f);
    // Shots leave from a point 3 units out, opposite her facing direction.
    float target_angle = transform.localEulerAngles.z + 180f;
    Vector3 shoot_pos = GL.M_GetPointOnCircle(_transform.position, 3f, target_angle);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, shoot_pos, 0, GL.M_AngleToVector2(target_angle), DIRECTION.UP, "f7941d");
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, shoot_pos, 1, new Vector2(0.7f, 0.7f), DIRECTION.UP, GL.white_color);
    // Three acid shots at -6, 0 and +6 degrees around that direction, each with speed 20.
    target_angle -= 6f;
    for (int ii = 0; ii < 3; ii++)
    {
      ProjectileLogic projectile = PT2.item_gen.SummonProjectile(shoot_pos);
      projectile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_ACID_SPIT_V2, null);
      projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, GL.M_AngleToVector2(target_angle, 20f), target_angle, target_angle, 0f, true);
      target_angle += 6f;
    }
  }

  private void _ShootWebs()
  {
    PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1f, 0f, 1.25f);
    PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1f, 0f, 0.75f, 0.15f);
    float target_angle = transform.localEulerAngles.z + 180f;
    Vector3 shoot_pos = GL.M_GetPointOnCircle(_transform.position, 3f, target_angle);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, shoot_pos, 0, GL.M_AngleToVector2(target_angle), DIRECTION.UP, "f7941d");
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, shoot_pos, 1, new Vector2(0.7f, 0.7f), DIRECTION.UP, GL.white_color);
    // Four webs at -15, -5, +5 and +15 degrees, with the slower speed of 10.
    target_angle -= 15f;
    for (int ii = 0; ii < 4; ii++)
    {
      ProjectileLogic projectile = PT2.item_gen.SummonProjectile(shoot_pos);
      projectile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_QUEEN_WEB, null);
      projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, GL.M_AngleToVector2(target_angle, 10f), target_angle, target_angle, 0f, true, 10f);
      target_angle += 10f;
    }
  }

  private void _ShootWeb(bool is_cutscene_shot)
  {
    PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1f, 0f, 1.25f);
    PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1f, 0f, 0.75f, 0.15f);
    // Cutscene shots aim straight at the player from her centre; otherwise they follow her facing.
    // Three webs go 6 degrees apart with speed 45.
    float target_angle = is_cutscene_shot ? GL.M_Vector2ToAngle(_target.position - transform.position) : _transform.localEulerAngles.z;
    target_angle -= 6f;
    for (int ii = 0; ii < 3; ii++)
    {
      ProjectileLogic projectile = PT2.item_gen.SummonProjectile(_transform.position);
      projectile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_QUEEN_WEB, null);
      projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, GL.M_AngleToVector2(target_angle, 45f), target_angle, target_angle, 0f, true, 15f);
      target_angle += 6f;
    }
  }

  private void _TellNestToExplode(string nest_name)
  {
    if (!PT2.director.name_transform_map.ContainsKey(nest_name))
    {
      return;
    }
    PT2.director.name_transform_map[nest_name].GetComponent<NestLogic>().InformStringEvent("explode");
  }

  private void _DeSummon()
  {
    // Every spawned crawler is told to desummon. This runs on roars, on the dizzy crash and on
    // death, so minions clear at each of those changes.
    List<GameObject> spawned_crawlers = LevelBuildLogic.prefabs_in_memory["EnemyCrawler"].GetSpawned();
    for (int ii = 0; ii < spawned_crawlers.Count; ii++)
    {
      spawned_crawlers[ii].GetComponent<CrawlerLogic>().Desummon();
    }
  }

  private STATE _GetNextMove()
  {
    int ii;
    // A missing crawler prefab counts as zero crawlers, which forces a summon.
    if (!LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyCrawler")) { ii = 0; }
    else { ii = LevelBuildLogic.prefabs_in_memory["EnemyCrawler"].CountSpawned();}
    // Five or fewer crawlers out forces a summon instead of a pool move, and the pool is left as
    // it was unless _summon_bomb_bugs is set.
    if (ii <= 5) // replenish
    {
      if (_summon_bomb_bugs) // if true, then use all slots on replenishing
      {
        move_pool.Clear();
        // The refill leaves out the rampage, so the pool after a bomb-bug summon holds only
        // shooting moves.
        _ReplenishMoves(false);
      }
      return STATE.SUMMON_ATK_1;
    }
    if (move_pool.Count <= 0)
    {
      _ReplenishMoves(true);
    }
    STATE rtrn = move_pool[0];
    move_pool.RemoveAt(0);
    return rtrn;
  }

  private void _ReplenishMoves(bool can_rampage)
  {
    // Appends two acid and two web attacks, plus a rampage when allowed, to whatever is already
    // queued, then swaps each slot with a random slot anywhere in the list.
    move_pool.Add(STATE.ACID_ATK_1);
    move_pool.Add(STATE.ACID_ATK_1);
    move_pool.Add(STATE.WEB_ATK_1);
    move_pool.Add(STATE.WEB_ATK_1);
    if (can_rampage) { move_pool.Add(STATE.RAMPAGE_1); }
    for (int ii = 0; ii < move_pool.Count; ii ++)
    {
      STATE temp = move_pool[ii];
      int swap = UnityEngine.Random.Range(0, move_pool.Count);
      move_pool[ii] = move_pool[swap];
      move_pool[swap] = temp;
    }
  }

  private bool _DelayedAttackToTravel(STATE atk_to_delay)
  {
    if (Random.value < _travel_chance)
    {
      _travel_chance -= 0.25f;
      _Travel(atk_to_delay);
      return true;
    }
    _travel_chance = 0.5f;
    return false;
  }

  private void _Travel(STATE new_state_on_destination)
  {
    // Picks a random stop from 0 to 2. If it lies within 3 units of her, the next one is used,
    // wrapping to 0. The stops are 11 units apart, so the replacement is always at least 8 units
    // away.
    int swap_i = UnityEngine.Random.Range(0, 3);
    if (Vector2.Distance(_travel_locations[swap_i], _transform.position) < 3f) 
    {
      swap_i = (swap_i + 1) % _travel_locations.Length;
    }
    _destination = _travel_locations[swap_i];
    _new_state_on_destination = new_state_on_destination;
    // StateFn is set directly rather than through _GoToState, so the timers and animation speed
    // are reset here.
    _wait_time = 0f;
    _misc_counter = 0;
    _anim.speed = 1f;
    StateFn = _STATE_Traveling;
  }

  // MONOBEHAVIOR
  private void FixedUpdate()
  {
    // Inside FixedUpdate, Time.deltaTime is the fixed step, so every step counter in the handlers
    // advances once per physics step.
    _wait_time += Time.deltaTime;
    if (StateFn != null) { StateFn(); }
  }

  // TO_CHILD
  public void InformStringEvent(string message)
  {
    // Messages come from the sprite's event script, whose client was set in Awake.
    if (message == "foot")
    {
      PT2.sound_g.PlayUncommonSfx("queen_foot_stab", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
    }
    else if (message == "snap")
    {
      // During the roll only the snap sound plays, without the unsheathe sound.
      if (StateFn != _STATE_Rampage2)
      {
        PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_unsheathe", _transform.position, 1f, 0f, 1.2f);
      }
      PT2.sound_g.PlayUncommonSfx("crawler_snap", _transform.position, 1f, 0f, 1.2f);
      Vector3 snap_pos = GL.M_GetPointOnCircle(_transform.position, 4.25f, transform.localEulerAngles.z);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, snap_pos, 1, Vector2.zero, DIRECTION.UP, "00ffff");
      // Knockback follows her facing, and the snap's sparks appear 4.25 units ahead in that
      // direction.
      fang_hitbox.attack_stats.knock_back_angle = _transform.localEulerAngles.z;
      fang_hitbox.Activate(0.1f);
    }
    else if (message == "shake_b4_shoot")
    {
      PT2.juicer.J_ShakeZero(_sprite.transform, 0.4f, 0.0625f, LeanTweenType.linear);
    }
    else if (message == "play_idle")
    {
      _anim.SetInteger(GL.anim, 0);
    }
    else if (message == "cutscene_web_shoot")
    {
      _ShootWeb(true);
    }
    else if (message == "cutscene_approach")
    {
      _anim.SetInteger(GL.anim, 5);
      _misc_counter = 1;
    }
  }

  public void InformEvent(int event_id) {}

  //   FROM Hurtboxes
  // returns if it counts as a killing blow

  public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
  {
    // Hits during RAMPAGE_1, RAMPAGE_2 and the first 0.65 s of RAMPAGE_3 are ignored entirely.
    if (StateFn == _STATE_Rampage1 || StateFn == _STATE_Rampage2 ||
      (StateFn == _STATE_Rampage3 && _wait_time < 0.65f)) // invulnerable mask
    {
      return false;
    }
    bool is_rock_punch = attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.SUPER_EFFECTIVE);
    // A hit whose dmg_to_limb is 1 counts only if it carries SUPER_EFFECTIVE.
    if (attack_result.dmg_to_limb == 1 && !is_rock_punch) // invulnerable to other than rock punches
    {
      return false;
    }
    DamageNumberLogic.DISPLAY_STYLE damage_style = DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL;
    if (is_rock_punch)
    {
      if (Time.time - _last_dizzy_attack_time < 0.15f) // invulnerable interval
      {
        return false;
      }
      _last_dizzy_attack_time = Time.time;
      // Super-effective hits deal double and show in the red-flash style.
      attack_result.final_damage_transferred *= 2;
      damage_style = DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED;
    }
    if (StateFn == _STATE_Dizzy2) 
    {
      // In DIZZY_2, flame hits deal a flat 20 and other hits double again, so a super-effective
      // hit of 10 lands for 40.
      if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
      {
        attack_result.final_damage_transferred = 20;
      }
      else
      {
        attack_result.final_damage_transferred *= 2;
      }
      damage_style = DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED;
    }
    else if (StateFn == _STATE_Dizzy1) // add extra dizzy
    {
      // Each hit in DIZZY_1 pushes back its 11 s exit by 0.75 s.
      _wait_time -= 0.75f;
    }
    _hp -= attack_result.final_damage_transferred;
    if (_my_health_bar != null) {_my_health_bar.UpdateHealth(_hp, _max_hp, true);}
    PT2.item_gen.DisplayNumber(transform.position, attack_result.final_damage_transferred, damage_style);
    PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, new Vector3(1.5f, 1.5f, 1.5f), 0.125f, 0.075f, 2, 0, true, LeanTweenType.linear, null);

    // A hit before the battle still costs hp but only starts the fight, with no dizzy or death
    // check.
    if (StateFn == _STATE_IdleB4Battle)
    {
      _GoToState(STATE.BATTLE_START);
      return false;
    }

    if (is_rock_punch)
    {
      // A super-effective hit during DIZZY_1 moves on to DIZZY_2; from any other state, DIZZY_2
      // included, it starts DIZZY_1 again.
      if (StateFn == _STATE_Dizzy1) { _GoToState(STATE.DIZZY_2); }
      else { _GoToState(STATE.DIZZY_1); }
    }
    
    // Checked after the dizzy switch, so a lethal hit replaces that switch with DYING_1.
    if (_hp <= 0)
    {
      _GoToState(STATE.DYING_1);
    }

    // Always returns false as the killing-blow result; death plays out through the dying states
    // instead.
    return false;
  }
}
