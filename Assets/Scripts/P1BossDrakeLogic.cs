/*
 * Runs a boss enemy as a state machine. _GoToState sets up each BOSS_DRAKE_STATE by choosing its
 * animation, sounds, hitboxes and velocity, and stores that state's per-tick handler in StateFn.
 * FixedUpdate calls StateFn, then applies gravity and moves the body through Mover2. A fight goes
 * through an entrance, straight rolls and bounces, a burrow into a rock-dropping quake, a series
 * of chomps at loot, lava breath and tail whips, with a dizzy phase when a chomp swallows a
 * non-loot object. Integer events arriving through InformEvent reshape the hurtboxes and fire the
 * bite, tail and wind attacks, and ReceiveAttackResult scales damage by state and picks a defeat
 * pose. In the duo variant, two instances coordinate by writing and polling save-file object
 * codes, and _SendBaineMessage sends nothing.
 */
using UnityEngine;

public class P1BossDrakeLogic : MonoBehaviour, IOwnHurtbox, IMessageInterface {
    /// <summary>
    /// Uniform scale set by Initialize_BossDrake. Every facing assignment multiplies by it, as do
    /// the mouth, dust and field-margin offsets. Facing is carried only by the sign of
    /// localScale.x: the code treats positive as facing left (rolls go at -10) and negative as
    /// facing right (_ShootLavaBullet sets facing_right when x &lt; 0).
    /// </summary>
    float _scalar = 1f;

    // CACHED REFERENCES //
    BoxCollider2D _platbox;
    /// <summary>
    /// Resized and toggled per COLLISION_SHAPE by _AdjustCollisionBoxes. Only _hurtbox_circ has its
    /// material changed: every _GoToState resets it to TOUGH_HIDE, and only DIZZY_2 sets WEAK_HIDE.
    /// </summary>
    Hurtbox _hurtbox_front, _hurtbox_back, _hurtbox_circ;
    /// <summary>
    /// _hitbox_circ is the rolling body hit. _GoToState deactivates it on every transition, and
    /// only the ROLL_STRAIGHT_3, ROLL_BOUNCE_1 and ROLL_BOUNCE_2 setups turn it back on.
    /// _hitbox_tail is activated for 0.1 s by event 12.
    /// </summary>
    Hitbox _hitbox_circ, _hitbox_tail;
    /// <summary>
    /// Handler for the current state, run once per FixedUpdate. ReceiveAttackResult,
    /// InformStringEvent and InformEvent compare it against handler methods to tell which state is
    /// active, so each state needs its own handler.
    /// </summary>
    System.Action StateFn;
    Mover2 _mover2;
    Animator _anim;
    SpriteRenderer _sprite;
    Transform _sprite_transform, _transform;
    /// <summary>
    /// Requested in Initialize_BossDrake and set to follow this transform. Its volume is ramped up
    /// for rolling and burrowing, ramped down when rising for lava breath, and stopped by DIZZY_1
    /// and the defeat states.
    /// </summary>
    LoopingAudioLogic _my_looping_audio;

    // MUTATING VALUES //
    float _gravity = -38f, _terminal_vy = -15f;
    /// <summary>
    /// World units per second. FixedUpdate scales it by Time.deltaTime before handing it to Mover2.
    /// </summary>
    Vector3 _velocity;
    /// <summary>
    /// Opposite corners of the arena, padded outward in Initialize_BossDrake. They serve as the
    /// OverlapArea box for finding loot and as the x range for rocks and random repositioning.
    /// </summary>
    Vector3 _field_left, _field_right;
    EnemyHealthHudLogic _my_health_bar;
    /// <summary>
    /// Both start at 300. Loot swallowed in _SwallowOrBiteTargets heals up to max_hp, and the ratio
    /// hp/max_hp picks the quake rock count.
    /// </summary>
    int hp, max_hp;
    /// <summary>
    /// Seconds spent in the current state, advanced in FixedUpdate and reset by _GoToState and
    /// _Sync_GoToState. The tail-whip transitions save and restore it so that one timer spans
    /// several states.
    /// </summary>
    float _wait_time;
    /// <summary>
    /// Tick counters for the current state, zeroed by _GoToState. _misc_counter2 is also advanced
    /// by _KickUpGroundDust.
    /// </summary>
    int _misc_counter, _misc_counter2;
    /// <summary>
    /// Seconds of straight rolling in ROLL_STRAIGHT_3, and again of bouncing in ROLL_BOUNCE_2,
    /// since each state restarts _wait_time.
    /// </summary>
    float _roll_attack_duration = 10f;
    /// <summary>
    /// Reset to 0 by _GoToState. ROLL_STRAIGHT_2 uses it as the spin increment in degrees per tick.
    /// TAIL_WHIP_2 and ROLL_BOUNCE_2 use it as elapsed seconds, because _wait_time is either
    /// carried over there or means something else.
    /// </summary>
    float _misc_float;
    /// <summary>
    /// Rocks still to fall in the current quake wave. Each _DropRock call decrements it.
    /// </summary>
    int _num_rocks_to_drop;
    /// <summary>
    /// _shook_ground limits the landing shake to once per ROLL_STRAIGHT_2. _hit_by_axe is set by
    /// the first BOSS_MOVE hit and cleared when lava breath ends.
    /// </summary>
    bool _shook_ground, _hit_by_axe;
    string _dust_color;
    /// <summary>
    /// Duo mode is on when Initialize_BossDrake gets an initial_behavior. _is_drake1 then selects
    /// the save-code prefix, the follow light, the half of the arena used in CHOMP_DUO and the
    /// health-bar argument.
    /// </summary>
    bool _is_duo_variant, _is_drake1;

    /// <summary>
    /// Holds up to five objects grabbed by _EnsnareTargets until _SwallowOrBiteTargets consumes
    /// them. CHOMP_3 setup empties every slot.
    /// </summary>
    Transform[] _ensnared_objects;
    /// <summary>
    /// Chomps since the last BURROW_TO_QUAKE_ATK. The third chomp sends the drake on to lava
    /// breath, and a value of 0 delays the first CHOMP_DUO.
    /// </summary>
    int _num_chomp_attacks;
    /// <summary>
    /// Set when a non-loot object is swallowed. _STATE_Chomp3 checks it to branch into DIZZY_1.
    /// </summary>
    bool _swallowed_bomb;
    /// <summary>
    /// The state a duo drake enters once its partner has written the same state or has been
    /// defeated.
    /// </summary>
    BOSS_DRAKE_STATE _next_sync_state;


    /// <summary>
    /// Handlers move forward by calling _GoToState. Some duo transitions go through _Sync_GoToState
    /// instead, which waits for the partner before calling _GoToState.
    /// </summary>
    enum BOSS_DRAKE_STATE {
        NOTHING,
        ENTRANCE_A1,
        ENTRANCE_A2,
        ENTRANCE_B1,
        ENTRANCE_B2,
        ENTRANCE_B3,
        ENTRANCE_B4,
        ROLL_STRAIGHT_1,
        ROLL_STRAIGHT_2,
        ROLL_STRAIGHT_3,
        ROLL_BOUNCE_1,
        ROLL_BOUNCE_2,
        BURROW_TO_QUAKE_ATK,
        QUAKE,
        WAIT_B4_CHOMP,
        CHOMP_DUO,
        CHOMP_1,
        CHOMP_2,
        CHOMP_3,
        RISE_FOR_LAVA_BREATH,
        LAVA_BREATH,
        TAIL_WHIP_1,
        TAIL_WHIP_2,
        DIZZY_1,
        DIZZY_2,
        DEFEAT_A,
        DEFEAT_B,
    }
    /// <summary>
    /// Hurtbox and body-collider layouts applied by _AdjustCollisionBoxes, chosen from state setup
    /// and from the negative ids and ids 20 and 22 in InformEvent.
    /// </summary>
    enum COLLISION_SHAPE { UNDERGROUND, DEFAULT, ROLLING, DIZZY, ROARING, DIVING_1, DIVING_2, DIVING_3 }



    /// <summary>
    /// Requires an Animator with a SpriteRenderer and a SpriteEventScript in its children, plus
    /// Mover2 and BoxCollider2D on this object. The SpriteEventScript's client is pointed here, and
    /// InformEvent and InformStringEvent are the methods on this class that receive such callbacks.
    /// </summary>
    void Awake() {
        tag = GL.tag_enemy_ghost;
        _velocity = Vector3.zero;
        _transform = transform;
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _sprite_transform = _sprite.transform;
        _mover2 = GetComponent<Mover2>();
        GetComponentInChildren<SpriteEventScript>().client = this;
        _platbox = GetComponent<BoxCollider2D>();
        // Only direct children are searched, matched by exact name. A hitbox or hurtbox whose
        // child is missing stays null, and later calls on it would throw.
        foreach (Transform t in _transform) {
            if (t.name == "HitboxCirc") { _hitbox_circ = t.GetComponent<Hitbox>(); }
            else if (t.name == "HitboxTail") { _hitbox_tail = t.GetComponent<Hitbox>(); }
            else if (t.name == "HurtboxFront") { _hurtbox_front = t.GetComponent<Hurtbox>(); }
            else if (t.name == "HurtboxBack") { _hurtbox_back = t.GetComponent<Hurtbox>(); }
            else if (t.name == "HurtboxCirc") { _hurtbox_circ = t.GetComponent<Hurtbox>(); }
        }
        // Fixed at five slots. _AddNewEnsnaredObjectToArray fills the first empty one.
        _ensnared_objects = new Transform[5];
    }

    /// <summary>
    /// Sets up and starts the fight in ENTRANCE_A1. move_range_instructions must hold at least two
    /// comma-separated parts, each parsed by PT2.GIS_ParseVec as one arena corner. A non-null
    /// initial_behavior makes this a duo drake, and the exact value "drake1" marks the first of the
    /// pair.
    /// </summary>
    public void Initialize_BossDrake(string object_code, string defeated_GIS, float scale, bool face_right, string move_range_instructions, string initial_behavior = null) {
        _scalar = scale;
        _velocity = Vector3.zero;
        // Starts facing right when face_right is true; otherwise x scale stays positive, which
        // this code reads as facing left.
        _transform.localScale = face_right ? _scalar * GL.flipped_x : _scalar * Vector3.one;
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_ONLY);
        // hp and max_hp are both set to 300, so the health bar starts full.
        max_hp = hp = 300;
        string[] split_str = move_range_instructions.Split(',');
        // The left corner is pushed 0.4 left and 0.5 down, and the right corner 0.4 right and 0.5
        // up, widening the search box. For example, corners (0,0) and (20,3) become (-0.4,-0.5)
        // and (20.4,3.5).
        _field_left = PT2.GIS_ParseVec(split_str[0]) + new Vector3(-0.4f, -0.5f, 0f);
        _field_right = PT2.GIS_ParseVec(split_str[1]) + new Vector3(0.4f, 0.5f, 0f);
        _hitbox_circ.attack_stats = DB.AT_map["p1_boss_drake_roll"];
        _hitbox_tail.attack_stats = DB.AT_map["p1_boss_drake_tail"];
        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow(_transform);
        // The loop starts with SetUp and is later raised or lowered with AdjustVolumeGradually by
        // the roll and burrow states.
        _my_looping_audio.SetUp(false, 0, "p1_boss_drake_roll", true, 1f, 0.5f, 1f, 50f, true);
        _dust_color = "d5b75e";
        _is_duo_variant = false;
        // A solo drake keeps _is_drake1 false, so any shared code that builds a save prefix would
        // use "drake2_". Only the duo paths do that.
        if (initial_behavior != null) {
            _is_duo_variant = true;
            _is_drake1 = (initial_behavior == "drake1");
            // The first duo drake always faces right and gets a different render order from the
            // second, so the two sprites stack in a fixed order.
            if (_is_drake1) {
                _transform.localScale = _scalar * GL.flipped_x;
                GL.ResolveSpriteRenderOrder(_sprite, "game_objects,46");
            }
            else {
                GL.ResolveSpriteRenderOrder(_sprite, "game_objects,47");
            }
        }
        _GoToState(BOSS_DRAKE_STATE.ENTRANCE_A1);
    }

    /// <summary>
    /// Ramps the follow light to 3 when turning on, or 0 when off, over 0.5 s. A duo drake picks
    /// its own named light; a solo drake uses a shared one.
    /// </summary>
    void _AdjustDrakeFollowLight(bool turn_on) {
        LightUnitLogic camlight;
        if (_is_duo_variant) { camlight = PT2.director.name_transform_map[_is_drake1 ? "drake1light" : "drake2light"].GetComponent<LightUnitLogic>(); }
        else { camlight = PT2.director.name_transform_map["bubbleslight"].GetComponent<LightUnitLogic>(); }
        // Returns without change when the looked-up transform has no LightUnitLogic.
        if (!camlight) { return; }
        camlight.RealTime_ChangeIntensity(turn_on ? 3f : 0f, .5f, LeanTweenType.easeInQuad);
    }

    /// <summary>
    /// Faces toward the player's x position, or away from it when face_away is set. When both are
    /// at exactly the same x, the comparison is false, so the drake faces left (face_away false) or
    /// right (face_away true).
    /// </summary>
    void _FacePlayer(bool face_away = false) {
        if (face_away) {
            _transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x) ? _scalar * Vector3.one : _scalar * GL.flipped_x;
        }
        else {
            _transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x) ? _scalar * GL.flipped_x : _scalar * Vector3.one;
        }
    }

    /// <summary>
    /// Duo handshake. The drake first clears all of its own prefixed codes, so an older state
    /// marker cannot satisfy the partner, then publishes the new state name and parks in
    /// _STATE_SyncWaiting. For example, drake1 entering QUAKE writes "drake1_QUAKE" and waits for
    /// "drake2_QUAKE".
    /// </summary>
    void _Sync_GoToState(BOSS_DRAKE_STATE new_state) {
        _next_sync_state = new_state;
        PT2.save_file.SelectiveDeleteObjectCodes(_is_drake1 ? "drake1_" : "drake2_");
        _wait_time = 0f;
        // The code is the prefix plus the enum name from ToString, so renaming an enum member
        // changes the code both drakes must agree on.
        PT2.save_file.OC_Write((_is_drake1 ? "drake1_" : "drake2_") + new_state.ToString());
        StateFn = _STATE_SyncWaiting;
    }
    /// <summary>
    /// Polls the save codes at most once per second of _wait_time, not every tick.
    /// </summary>
    void _STATE_SyncWaiting() {
        if (_wait_time < 1f) { return; }
        _wait_time = 0f;
        // Readiness is checked against the partner's prefix: drake1 looks for "drake2_" codes and
        // the reverse.
        bool other_wrote_state = PT2.save_file.OC_Exists((_is_drake1 ? "drake2_" : "drake1_") + _next_sync_state.ToString());
        bool other_defeated = PT2.save_file.OC_Exists((_is_drake1 ? "drake2_" : "drake1_") + "defeated");
        // A partner's defeated code also releases the wait, so a surviving drake never blocks on a
        // defeated one.
        if (other_wrote_state || other_defeated) {
            _GoToState(_next_sync_state);
        }
    }

    /// <summary>
    /// Common reset before each state's setup: timers and tick counters go to zero, the rolling
    /// hitbox turns off and the circle hurtbox returns to TOUGH_HIDE. Cases below switch these back
    /// on only where needed. FixedUpdate keeps running the rest of its tick after a handler calls
    /// this.
    /// </summary>
    void _GoToState(BOSS_DRAKE_STATE new_state) {
        _wait_time = 0f;
        _misc_counter = 0;
        _misc_counter2 = 0;
        _misc_float = 0f;
        // ROLL_STRAIGHT_3 keeps the sprite rotation, so the spin built up in ROLL_STRAIGHT_2
        // carries on without snapping upright.
        if (new_state != BOSS_DRAKE_STATE.ROLL_STRAIGHT_3) { _sprite_transform.localEulerAngles = Vector3.zero; }
        _hitbox_circ.Deactivate();
        _hurtbox_circ.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
        switch (new_state) {
            case BOSS_DRAKE_STATE.DIZZY_1: {
                    StateFn = _STATE_Dizzy1;
                    break;
                }
            // The only state that makes the circle hurtbox weak. Hits here also deal 5 extra
            // damage in ReceiveAttackResult.
            case BOSS_DRAKE_STATE.DIZZY_2: {
                    _SendBaineMessage("drake_is_dizzy");
                    _hurtbox_circ.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.WEAK_HIDE;
                    _anim.SetInteger(GL.anim, 11);
                    // Faces a random direction, about even odds each way.
                    _transform.localScale = (UnityEngine.Random.value > .5f) ? _scalar * Vector3.one : _scalar * GL.flipped_x;
                    _AdjustDrakeFollowLight(true);
                    StateFn = _STATE_Dizzy2;
                    break;
                }
            // Hidden underground with no body collider or hurtboxes. _STATE_EntranceA1 waits until
            // loot appears in the arena.
            case BOSS_DRAKE_STATE.ENTRANCE_A1: {
                    _AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND);
                    _anim.SetInteger(GL.anim, -1);
                    StateFn = _STATE_EntranceA1;
                    break;
                }
            case BOSS_DRAKE_STATE.ENTRANCE_A2: {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_drake_chomp", _transform.position, 1f, .5f);
                    _anim.SetInteger(GL.anim, 5);
                    StateFn = _STATE_EntranceA2;
                    break;
                }
            case BOSS_DRAKE_STATE.ENTRANCE_B1: {
                    _AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND);
                    _anim.SetInteger(GL.anim, -1);
                    StateFn = _STATE_EntranceB1;
                    break;
                }
            case BOSS_DRAKE_STATE.ENTRANCE_B2: {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_drake_growl", _transform.position);
                    // SFX
                    StateFn = _STATE_EntranceB2;
                    break;
                }
            // Both entrance paths converge here; _STATE_EntranceB3 moves on to B4 after 3 s.
            case BOSS_DRAKE_STATE.ENTRANCE_B3: {
                    _anim.SetInteger(GL.anim, 2);
                    PT2.camera_control.ActionShake(0.75f, 0.0625f, 2, 0, false);
                    PT2.sound_g.PlayUncommonSfx("p1_boss_drake_burrow", _transform.position, 1f, 0.3f, 0.6f);
                    _AdjustDrakeFollowLight(true);
                    StateFn = _STATE_EntranceB3;
                    break;
                }
            case BOSS_DRAKE_STATE.ENTRANCE_B4: {
                    _anim.SetInteger(GL.anim, 7);
                    PT2.sound_g.PlayUncommonSfx("p1_boss_drake_wakeup_roar", _transform.position);
                    StateFn = _STATE_EntranceB4;
                    break;
                }
            // Starts underground. _STATE_Quake drops three rock waves and then begins the chomps.
            case BOSS_DRAKE_STATE.QUAKE: {
                    _SendBaineMessage("do_quake");
                    _AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND);
                    _anim.SetInteger(GL.anim, -1);
                    StateFn = _STATE_Quake;
                    break;
                }
            // TAIL_WHIP_1 and TAIL_WHIP_2 alternate. Their callers restore _wait_time after this
            // reset, so the whole tail-whip phase runs on one timer.
            case BOSS_DRAKE_STATE.TAIL_WHIP_1: {
                    _anim.SetInteger(GL.anim, 0);
                    StateFn = _STATE_TailWhip1;
                    break;
                }
            case BOSS_DRAKE_STATE.TAIL_WHIP_2: {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_drake_tail_prepare", _transform.position, 1f, .5f);
                    _anim.SetInteger(GL.anim, 6);
                    StateFn = _STATE_TailWhip2;
                    break;
                }
            // Surfaces 2 scale units inside one edge of the arena and faces inward. A solo drake
            // picks the edge at random. In the duo, drake1 always takes the right edge and drake2
            // the left.
            case BOSS_DRAKE_STATE.RISE_FOR_LAVA_BREATH: {
                    _SendBaineMessage("do_lava_breath");
                    bool at_left = Random.value < .5f;
                    if (_is_duo_variant) { at_left = !_is_drake1; }
                    if (at_left) {
                        _transform.position = new Vector3(_field_left.x + 2f * _scalar, _transform.position.y, 0f);
                        _transform.localScale = _scalar * GL.flipped_x;
                    }
                    else {
                        _transform.position = new Vector3(_field_right.x - 2f * _scalar, _transform.position.y, 0f);
                        _transform.localScale = _scalar * Vector3.one;
                    }
                    _anim.SetInteger(GL.anim, 2);
                    PT2.camera_control.ActionShake(0.75f, 0.0625f, 2, 0, false);
                    PT2.sound_g.PlayUncommonSfx("p1_boss_drake_burrow", _transform.position, 1f, 0.3f, 0.6f);
                    // The roll loop is faded to silence while the drake breathes lava.
                    _my_looping_audio.AdjustVolumeGradually(0f, 0.05f);
                    _AdjustDrakeFollowLight(true);
                    StateFn = _STATE_RiseForLavaBreathAtk;
                    break;
                }
            case BOSS_DRAKE_STATE.LAVA_BREATH: {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_drake_lava_breath", _transform.position);
                    _anim.SetInteger(GL.anim, 8);
                    StateFn = _STATE_LavaBreath;
                    break;
                }
            // Waits 2 s underground and then enters CHOMP_1.
            case BOSS_DRAKE_STATE.WAIT_B4_CHOMP: {
                    _AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND);
                    _anim.SetInteger(GL.anim, -1);
                    StateFn = _STATE_WaitB4Chomp;
                    break;
                }
            // The first duo chomp after a quake starts its counter at -100. _STATE_ChompDuo then
            // surfaces at tick 140 instead of 40 and bites after 216 ticks instead of 116.
            case BOSS_DRAKE_STATE.CHOMP_DUO: {
                    if (_num_chomp_attacks == 0) { _misc_counter = -100; }
                    _AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND);
                    _anim.SetInteger(GL.anim, -1);
                    // Faces a random direction, since duo chomps do not aim at loot.
                    _transform.localScale = (Random.value < .5f) ? _scalar * Vector3.one : _scalar * GL.flipped_x;
                    StateFn = _STATE_ChompDuo;
                    break;
                }
            // Solo chomp. _STATE_Chomp1 hunts for loot from underground.
            case BOSS_DRAKE_STATE.CHOMP_1: {
                    _AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND);
                    _anim.SetInteger(GL.anim, -1);
                    _transform.localScale = (Random.value < .5f) ? _scalar * Vector3.one : _scalar * GL.flipped_x;
                    StateFn = _STATE_Chomp1;
                    break;
                }
            case BOSS_DRAKE_STATE.CHOMP_2: {
                    StateFn = _STATE_Chomp2;
                    break;
                }
            // Each bite counts toward the three that end a chomp series. The ensnare slots and the
            // bomb flag are cleared before events 20 and 21 refill them.
            case BOSS_DRAKE_STATE.CHOMP_3: {
                    _SendBaineMessage("food_reset");
                    _num_chomp_attacks += 1;
                    _swallowed_bomb = false;
                    for (int i = 0; i < _ensnared_objects.Length; i++) { _ensnared_objects[i] = null; }
                    PT2.sound_g.PlayUncommonSfx("p1_boss_drake_chomp", _transform.position);
                    _anim.SetInteger(GL.anim, 5);
                    _AdjustDrakeFollowLight(true);
                    StateFn = _STATE_Chomp3;
                    break;
                }
            // ROLL_STRAIGHT_1 through 3 make the straight-roll attack: a short wind-up, a spinning
            // hop, then a 10 s roll that reverses at walls.
            case BOSS_DRAKE_STATE.ROLL_STRAIGHT_1: {
                    _SendBaineMessage("do_rolls");
                    _anim.SetInteger(GL.anim, 9);
                    StateFn = _STATE_RollStraight_1;
                    break;
                }
            // Turns to the player and hops upward at 10 units per second with the round rolling
            // shape. The rolling hitbox is still off here, so the hop itself does no harm.
            case BOSS_DRAKE_STATE.ROLL_STRAIGHT_2: {
                    _FacePlayer();
                    _anim.SetInteger(GL.anim, 3);
                    _velocity.y = 10f;
                    _AdjustCollisionBoxes(COLLISION_SHAPE.ROLLING);
                    PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.5f, 0.1f, 1, 0, true);
                    _shook_ground = false;
                    StateFn = _STATE_RollStraight_2;
                    // The roll loop's properties are changed and its volume is raised while the
                    // drake rolls.
                    _my_looping_audio.ChangeAudioProperties(0f, .5f, 1f);
                    _my_looping_audio.AdjustVolumeGradually(1f, 0.02f);
                    break;
                }
            // Re-faces the player at launch, then rolls at 10 units per second in the facing
            // direction (positive x scale means -10).
            case BOSS_DRAKE_STATE.ROLL_STRAIGHT_3: {
                    _FacePlayer();
                    _velocity.x = (_transform.localScale.x > 0f) ? -10f : 10f;
                    _hitbox_circ.Activate();
                    StateFn = _STATE_RollStraight_3;
                    break;
                }
            // Stops horizontally, but the hitbox stays live while the drake spins in place for 1.2
            // s.
            case BOSS_DRAKE_STATE.ROLL_BOUNCE_1: {
                    _velocity.x = 0f;
                    PT2.juicer.J_ScaleSineWobble(_sprite_transform, .3f, .15f, num_iterations: 2);
                    _ImpactDustFX(DIRECTION.DOWN);
                    PT2.sound_g.PlayUncommonSfx("p1_boss_drake_burrow", _transform.position, 1f, 0.4f, 1.4f);
                    _hitbox_circ.Activate();
                    StateFn = _STATE_RollBounce1;
                    break;
                }
            // Launches in the facing direction at 10 units per second with an upward speed of 13.
            // _STATE_RollBounce2 repeats that upward speed on each landing.
            case BOSS_DRAKE_STATE.ROLL_BOUNCE_2: {
                    _velocity.x = (_transform.localScale.x > 0f) ? -10f : 10f;
                    _velocity.y = 13f;
                    _hitbox_circ.Activate();
                    StateFn = _STATE_RollBounce2;
                    break;
                }
            // Resets the chomp count here, so each quake cycle allows three new chomps.
            case BOSS_DRAKE_STATE.BURROW_TO_QUAKE_ATK: {
                    _num_chomp_attacks = 0;
                    _my_looping_audio.ChangeAudioProperties(0f, .5f, 0.8f);
                    _my_looping_audio.AdjustVolumeGradually(1f, 0.05f);
                    PT2.sound_g.PlayUncommonSfx("p1_boss_jump", _transform.position);
                    _anim.SetInteger(GL.anim, 10);
                    StateFn = _STATE_BurrowToQuakeAtk;
                    break;
                }

            // DEFEAT_A and DEFEAT_B share one setup and differ only in animation and timing.
            case BOSS_DRAKE_STATE.DEFEAT_A:
            case BOSS_DRAKE_STATE.DEFEAT_B: {
                    // Removes the health bar once and clears the reference, so later UpdateHealth
                    // calls are skipped.
                    if (_my_health_bar != null) { _my_health_bar.Exit(); _my_health_bar = null; }
                    // A duo drake publishes its defeat so a waiting partner's _STATE_SyncWaiting
                    // is released. A solo drake fades out the battle music instead.
                    if (_is_duo_variant) { PT2.save_file.OC_Write((_is_drake1 ? "drake1_" : "drake2_") + "defeated"); }
                    else { PT2.sound_g.AdjustMusicVolume("p1_boss_battle", 0f, 0.5f, false, false); }
                    _my_looping_audio.Stop();
                    _AdjustDrakeFollowLight(false);
                    PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.red, Color.white, duration: 1f, interval_frames: 4);
                    PT2.sound_g.PlayGlobalUncommonSfx("p1_boss_defeat", 1f, 1f, 2);
                    PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, duration: 0.5f, shake_intensity: 0.03125f);
                    // DEFEAT_A starts _wait_time at 1, so _STATE_Defeated finishes about 1 s
                    // sooner than after DEFEAT_B.
                    if (new_state == BOSS_DRAKE_STATE.DEFEAT_A) {
                        _anim.SetInteger(GL.anim, 12);
                        _wait_time += 1f;
                    }
                    else { _anim.SetInteger(GL.anim, 13); }
                    StateFn = _STATE_Defeated;
                    break;
                }
        }
    }

    /// <summary>
    /// Sends the message through PT2.GIS_ProcessInstructions. Duo drakes never send any message.
    /// </summary>
    void _SendBaineMessage(string message) {
        if (_is_duo_variant) { return; }
        PT2.GIS_ProcessInstructions("send_message,baine," + message, Vector3.zero);
    }

    /// <summary>
    /// Applies one hurtbox layout. Sizes and offsets are in the hurtboxes' own space. Shapes that
    /// switch a hurtbox off leave its last size in place for the next shape that enables it.
    /// </summary>
    void _AdjustCollisionBoxes(COLLISION_SHAPE collision_shape) {
        switch (collision_shape) {
            case COLLISION_SHAPE.DEFAULT: {
                    _platbox.enabled = true;
                    _hurtbox_back.SetColliderSize(new Vector2(1.36f, 0.72f), new Vector2(1.83f, -0.52f));
                    _hurtbox_back.Activate(true);
                    _hurtbox_front.SetColliderSize(new Vector2(2.75f, 1.5f), new Vector2(-0.17f, -0.12f));
                    _hurtbox_front.Activate(true);
                    _hurtbox_circ.SetColliderSize(new Vector2(0.6f, 0.6f), new Vector2(-1.7f, -0.2f));
                    _hurtbox_circ.Activate(true);
                    break;
                }

            // A single centred 1.2 by 1.2 circle hurtbox while rolling. The front and back boxes
            // go off.
            case COLLISION_SHAPE.ROLLING: {
                    _platbox.enabled = true;
                    _hurtbox_front.Activate(false);
                    _hurtbox_back.Activate(false);
                    _hurtbox_circ.Activate(true);
                    _hurtbox_circ.SetColliderSize(new Vector2(1.2f, 1.2f), Vector2.zero);
                    break;
                }
            // Everything off: no body collider, so FixedUpdate holds vertical speed at 0, and no
            // hurtbox can be hit.
            case COLLISION_SHAPE.UNDERGROUND: {
                    _platbox.enabled = false;
                    _hurtbox_front.Activate(false);
                    _hurtbox_back.Activate(false);
                    _hurtbox_circ.Activate(false);
                    break;
                }
            case COLLISION_SHAPE.ROARING: {
                    _platbox.enabled = true;
                    _hurtbox_circ.SetColliderSize(new Vector2(0.7f, 0.7f), new Vector2(-1.27f, 0.59f));
                    _hurtbox_circ.Activate(true);
                    _hurtbox_front.SetColliderSize(new Vector2(2.11f, 1.68f), new Vector2(0.22f, -0.02f));
                    _hurtbox_front.Activate(true);
                    _hurtbox_back.SetColliderSize(new Vector2(1.36f, 0.72f), new Vector2(1.83f, -0.52f));
                    _hurtbox_back.Activate(true);
                    break;
                }
            // The body collider is off while dizzy, as underground, so the drake does not fall.
            // Only the small circle hurtbox stays.
            case COLLISION_SHAPE.DIZZY: {
                    _platbox.enabled = false;
                    _hurtbox_front.Activate(false);
                    _hurtbox_back.Activate(false);
                    _hurtbox_circ.SetColliderSize(new Vector2(0.7f, 0.7f), new Vector2(-0.08f, -0.3f));
                    _hurtbox_circ.Activate(true);
                    break;
                }
            // DIVING_1 to DIVING_3 are switched in through events -24 to -26.
            case COLLISION_SHAPE.DIVING_1: {
                    _platbox.enabled = true;
                    _hurtbox_front.SetColliderSize(new Vector2(2.75f, 1.5f), new Vector2(-0.2f, 1.44f));
                    _hurtbox_front.Activate(true);
                    _hurtbox_back.SetColliderSize(new Vector2(0.73f, 1.27f), new Vector2(1.42f, 0.6f));
                    _hurtbox_back.Activate(true);
                    _hurtbox_circ.SetColliderSize(new Vector2(0.6f, 0.6f), new Vector2(-1.19f, 1.21f));
                    _hurtbox_circ.Activate(true);
                    break;
                }
            case COLLISION_SHAPE.DIVING_2: {
                    _platbox.enabled = true;
                    _hurtbox_front.SetColliderSize(new Vector2(2.1f, 1.5f), new Vector2(-0.62f, -0.12f));
                    _hurtbox_front.Activate(true);
                    _hurtbox_back.SetColliderSize(new Vector2(1.48f, 0.92f), new Vector2(-0.2f, 1.11f));
                    _hurtbox_back.Activate(true);
                    _hurtbox_circ.SetColliderSize(new Vector2(0.33f, 0.33f), new Vector2(0.85f, 1.81f));
                    _hurtbox_circ.Activate(true);
                    break;
                }
            case COLLISION_SHAPE.DIVING_3: {
                    _platbox.enabled = true;
                    _hurtbox_front.Activate(false);
                    _hurtbox_back.Activate(false);
                    _hurtbox_circ.SetColliderSize(new Vector2(0.72f, 0.72f), new Vector2(-0.78f, -0.38f));
                    _hurtbox_circ.Activate(true);
                    break;
                }
        }
    }

    /// <summary>
    /// Fires one lava rock from the mouth. bullet_num 0 to 3 makes each shot farther and higher. A
    /// short fire hitbox, smoke, particles and a flash come with each shot.
    /// </summary>
    void _ShootLavaBullet(int bullet_num) {
        // The mouth is 1.9 scale units toward the facing side and 0.6 up. With scale 1, facing
        // left, at (10,0), that is (8.1,0.6).
        Vector3 mouth_pos = new Vector3(_transform.position.x + ((_transform.localScale.x > 0f) ? (-1.9f * _scalar) : (1.9f * _scalar)), _transform.position.y + 0.6f * _scalar, 0f);
        if (_transform.localScale.x > 0f) { PT2.item_gen.BorrowHitbox(1.1f, true, _transform.position + new Vector3(0.5f, -0.5f, 0f), new Vector2(6f, 2f), DB.AT_map["p1_boss_drake_fire_scale"], _transform, Hitbox.TEAM_ORIENTATION.ENEMY); }
        else { PT2.item_gen.BorrowHitbox(1.1f, true, _transform.position + new Vector3(-0.5f, -0.5f, 0f), new Vector2(6f, 2f), DB.AT_map["p1_boss_drake_fire_scale"], _transform, Hitbox.TEAM_ORIENTATION.ENEMY); }
        // Four red clouds stepping one unit sideways and half a unit up, mirrored according to
        // facing.
        if (_transform.localScale.x < 0f) {
            for (int i = 0; i < 4; i++) { PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3((-2f + i * 1f) * _scalar, 0.5f * i * _scalar, 0f), intensity: -1, deviation: 0.7f * Vector2.one, dir: DIRECTION.UP, color: GL.red_color); }
        }
        else { for (int i = 0; i < 4; i++) { PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3((2f - i * 1f) * _scalar, 0.5f * i * _scalar, 0f), intensity: -1, deviation: 0.7f * Vector2.one, DIRECTION.UP, GL.red_color); } }
        PT2.juicer.J_LingeringSmoke(new Vector3(_transform.position.x + 1.5f, _transform.position.y, 0f), duration: 0.75f, emission_diameter: 2.5f, particles_per_second: 7f, GL.white_color);
        PT2.juicer.J_LingeringSmoke(new Vector3(_transform.position.x - 1.5f, _transform.position.y, 0f), duration: 0.75f, emission_diameter: 2.5f, particles_per_second: 7f, GL.white_color);
        PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.red, Color.white, duration: 0.1f, interval_frames: 2);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, mouth_pos, 4, Vector2.zero, DIRECTION.NONE, GL.orange_color);
        PT2.sound_g.PlayUncommonSfx("p1_boss_drake_lava_launch", mouth_pos, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0f);
        ProjectileLogic proj = PT2.item_gen.SummonProjectile(mouth_pos);
        proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_LAVA_ROCK);
        // Negative x scale counts as facing right here.
        bool facing_right = _transform.localScale.x < 0f;
        // The horizontal speed grows with bullet_num and the vertical speed by 1 per shot. For
        // example, bullet_num 2 facing right gives (18,7), and facing left gives (-18,7).
        Vector2 launch_velocity = new Vector2((facing_right) ? ((bullet_num + 1) * 6f) : (-6f * (bullet_num + 1)), 5f + bullet_num);
        // The angle argument is 70 for a rightward throw and 110 for a leftward one.
        proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, launch_velocity, (launch_velocity.x > 0f) ? 70f : 110f, 0f, -20f, true, 10f);
    }

    /// <summary>
    /// Spawns one dust puff per call, cycling left, centre and right one scale unit below the
    /// centre. Each call advances _misc_counter2.
    /// </summary>
    void _KickUpGroundDust() {
        _misc_counter2++;
        // Since _misc_counter2 starts at 0 and is incremented first, the first call puffs at the
        // centre (1 mod 3), then on the right, then on the left.
        if (_misc_counter2 % 3 == 0) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.5f * _scalar, _transform.position.y - _scalar, 0f), -2, Vector2.one, DIRECTION.LEFT, _dust_color);
        }
        else if (_misc_counter2 % 3 == 1) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - _scalar, 0f), -2, Vector2.one, DIRECTION.UP, _dust_color);
        }
        else {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.5f * _scalar, _transform.position.y - _scalar, 0f), -2, Vector2.one, DIRECTION.RIGHT, _dust_color);
        }
    }

    /// <summary>
    /// Landing or wall-hit feedback. DOWN adds three upward puffs below the body. LEFT or RIGHT
    /// adds a wobble, a crash sound and three puffs at that side. Any other direction gets only the
    /// camera shake, wobble and sound.
    /// </summary>
    void _ImpactDustFX(DIRECTION dir) {
        PT2.camera_control.ActionShake(0.35f, 0.125f, 2);
        if (dir == DIRECTION.DOWN) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(0.85f * _scalar, -0.5f * _scalar, 0f), 1, Vector2.one, DIRECTION.UP, _dust_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(0f, -0.5f * _scalar, 0f), 1, Vector2.one, DIRECTION.UP, _dust_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(-0.85f * _scalar, -0.5f * _scalar, 0f), 1, Vector2.one, DIRECTION.UP, _dust_color);
        }
        else {
            PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.3f, 0.15f, num_iterations: 2);
            PT2.sound_g.PlayUncommonSfx("p1_boss_drake_crash", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
            if (dir == DIRECTION.LEFT) {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(-1.4f * _scalar, 0.2f * _scalar, 0f), intensity: 1, deviation: Vector2.one, dir: DIRECTION.UP, color: _dust_color);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(-1.4f * _scalar, -0.45f * _scalar, 0f), intensity: 1, deviation: Vector2.one, dir: DIRECTION.UP, color: _dust_color);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(-1.4f * _scalar, 0.85f * _scalar, 0f), intensity: 1, deviation: Vector2.one, dir: DIRECTION.UP, color: _dust_color);
            }
            else if (dir == DIRECTION.RIGHT) {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(1.4f * _scalar, 0.2f * _scalar, 0f), intensity: 1, deviation: Vector2.one, dir: DIRECTION.UP, color: _dust_color);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(1.4f * _scalar, -0.65f * _scalar, 0f), intensity: 1, deviation: Vector2.one, DIRECTION.UP, _dust_color);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(1.4f * _scalar, 0.85f * _scalar, 0f), intensity: 1, deviation: Vector2.one, DIRECTION.UP, _dust_color);
            }
        }
    }

    /// <summary>
    /// Checks every fifth tick for any loot collider inside the arena box. It jumps under the first
    /// one returned and surfaces with a chomp.
    /// </summary>
    void _STATE_EntranceA1() {
        _misc_counter++;
        if (_misc_counter < 5) { return; }
        _misc_counter = 0;
        Collider2D l = Physics2D.OverlapArea(_field_left, _field_right, GL.mask_LOOT);
        if (l) {
            _transform.position = new Vector3(l.transform.position.x, _transform.position.y, 0f);
            _GoToState(BOSS_DRAKE_STATE.ENTRANCE_A2);
        }
    }

    /// <summary>
    /// Surfaces after 3.15 s, joining the shared rise into ENTRANCE_B3.
    /// </summary>
    void _STATE_EntranceA2() {
        if (_wait_time > 3.15f) { _GoToState(BOSS_DRAKE_STATE.ENTRANCE_B3); }
    }

    /// <summary>
    /// Checks every fifth tick for the player inside a 5 by 5 sight box on either side.
    /// </summary>
    void _STATE_EntranceB1() {
        _misc_counter++;
        if (_misc_counter < 5) { return; }
        _misc_counter = 0;
        Collider2D l = GL.E_SightBox(_transform.position, new Vector2(5f, 5f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER);
        if (l) { _GoToState(BOSS_DRAKE_STATE.ENTRANCE_B2); }
    }

    void _STATE_EntranceB2() {
        if (_wait_time > 5f) { _GoToState(BOSS_DRAKE_STATE.ENTRANCE_B3); }
    }

    void _STATE_EntranceB3() {
        if (_wait_time > 3f) { _GoToState(BOSS_DRAKE_STATE.ENTRANCE_B4); }
    }

    /// <summary>
    /// The battle music is raised at exactly tick 40. After 3 s the health bar appears and rolling
    /// starts.
    /// </summary>
    void _STATE_EntranceB4() {
        _misc_counter++;
        if (_misc_counter == 40) { PT2.sound_g.AdjustMusicVolume("p1_boss_battle", 1f, 1f, true, false); }
        if (_wait_time > 3f) {
            // Passes 1 as the first argument for the duo's drake1 and 0 otherwise. The bar starts
            // at the current hp ratio, so damage taken during the entrance shows.
            if (_is_duo_variant && _is_drake1) { _my_health_bar = PT2.item_gen.GetEnemyHealthBar(1, "ff0000", (float)hp / max_hp, true, false); }
            else { _my_health_bar = PT2.item_gen.GetEnemyHealthBar(0, "ff0000", (float)hp / max_hp, true, false); }
            _GoToState(BOSS_DRAKE_STATE.ROLL_STRAIGHT_1);
        }
    }

    /// <summary>
    /// Drops three waves of rocks at ticks 75, 175 and 275, then moves on to chomping at tick 335.
    /// </summary>
    void _STATE_Quake() {
        _misc_counter++;
        // Rocks per wave grow as health falls: 5 at half health or more, 7 below 0.5, and 9 below
        // 0.2. For example, 100 of 300 hp gives a ratio of 0.33, so 7 rocks.
        int num_rocks = 5;
        float health_ratio = (float)hp / (float)max_hp;
        if (health_ratio < 0.5f) { num_rocks = 7; }
        if (health_ratio < 0.2f) { num_rocks = 9; }
        if (_misc_counter == 75) { _QuakeAttackSummonRocks(num_rocks, true); }
        if (_misc_counter == 175) { _QuakeAttackSummonRocks(num_rocks, true); }
        if (_misc_counter == 275) { _QuakeAttackSummonRocks(num_rocks, true); }
        // Duo drakes go to CHOMP_DUO, solo drakes to CHOMP_1.
        if (_misc_counter >= 335) {
            _SendBaineMessage("food_reset");
            if (_is_duo_variant) { _GoToState(BOSS_DRAKE_STATE.CHOMP_DUO); }
            else { _GoToState(BOSS_DRAKE_STATE.CHOMP_1); }
        }
    }



    /// <summary>
    /// Starts one rock wave. The first rock falls now and the rest follow through _DropRock's
    /// delayed chain.
    /// </summary>
    void _QuakeAttackSummonRocks(int num_rocks_to_drop, bool really_shake_screen) {
        if (really_shake_screen) {
            PT2.sound_g.PlayUncommonSfx("p1_boss_jump", _transform.position, 1f, 0.5f, 0.5f);
            PT2.sound_g.PlayUncommonSfx("p1_boss_stomp", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
            PT2.camera_control.ActionRotate(0.4f, 5.5f, 2f, false);
        }
        // A new wave overwrites the shared count of any wave still falling.
        _num_rocks_to_drop = num_rocks_to_drop;
        _DropRock();
    }

    /// <summary>
    /// Drops one rock and, if any remain after the decrement, schedules itself again 0.175 s later.
    /// Passing 5 makes five rocks: the fifth call brings the count to 0 and schedules nothing.
    /// </summary>
    void _DropRock() {
        _num_rocks_to_drop--;
        if (_num_rocks_to_drop > 0) { LeanTween.SafeDelayedCall(0.175f, new System.Action(_DropRock)); }
        PT2.sound_g.PlayGlobalUncommonSfx("p1_cartoon_drop", 0.5f, 1f, 2);
        // Keeps a margin of 0.75 scale units from each arena edge. With edges at x 0 and 20 and
        // scale 1, the x lands in [0.75, 19.25).
        float x_pos = _field_left.x + 0.75f * _scalar + (Random.value) * (_field_right.x - _field_left.x - 1.5f * _scalar);
        // Spawned 14 units above the lower arena corner, with a small downward speed and a random
        // sprite angle.
        Vector3 launch_pos = new Vector3(x_pos, _field_left.y + 14f, 0f);
        ProjectileLogic proj = PT2.item_gen.SummonProjectile(launch_pos);
        proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_FELL_ROCK_3);
        Vector2 launch_velocity = new Vector2(0f, -1f);
        proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, launch_velocity, 270f, -20f, -15f, true, 5f).OuterMod_SpriteAngle(360f * Random.value);
    }

    /// <summary>
    /// Every third tick, ends the tail-whip phase once it has lasted 3 s (duo) or 9 s (solo), or
    /// else starts a whip when the player is inside a 9.25 by 4 box on either side.
    /// </summary>
    void _STATE_TailWhip1() {
        _misc_counter++;
        if (_misc_counter < 3) { return; }
        _misc_counter = 0;
        float minimum_timer = (_is_duo_variant) ? 3f : 9f;
        if (_wait_time > minimum_timer) {
            _GoToState(BOSS_DRAKE_STATE.ROLL_STRAIGHT_1);
            return;
        }
        Collider2D s = GL.E_SightBox(_transform.position, new Vector2(9.25f, 4f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER);
        if (s) {
            // _GoToState zeroes _wait_time, so the phase timer is saved and restored around it.
            float temp = _wait_time;
            _GoToState(BOSS_DRAKE_STATE.TAIL_WHIP_2);
            _wait_time = temp;
        }
    }

    /// <summary>
    /// The whip lasts 2 s, timed by _misc_float because _wait_time carries the phase timer. Event
    /// 13 can end it sooner.
    /// </summary>
    void _STATE_TailWhip2() {
        _misc_float += Time.deltaTime;
        if (_misc_float > 2f) {
            float temp = _wait_time;
            _GoToState(BOSS_DRAKE_STATE.TAIL_WHIP_1);
            _wait_time = temp;
        }
    }

    void _STATE_RiseForLavaBreathAtk() {
        if (_wait_time > 1.4f) { _GoToState(BOSS_DRAKE_STATE.LAVA_BREATH); }
    }

    /// <summary>
    /// Holds the breath for 5.5 s: mouth puffs between 0.6 and 3.3 s, four shots at ticks 70, 90,
    /// 110 and 130, then the tail-whip phase.
    /// </summary>
    void _STATE_LavaBreath() {
        // Clears _hit_by_axe and sends throw_axe before the whips, so one more BOSS_MOVE hit can
        // trigger the you_hit_me response.
        if (_wait_time > 5.5f) {
            _hit_by_axe = false;
            _SendBaineMessage("throw_axe");
            _GoToState(BOSS_DRAKE_STATE.TAIL_WHIP_1);
            return;
        }
        if (_wait_time > 0.6f && _wait_time < 3.3f) {
            _misc_counter2++;
            // A puff every fifth tick, shaded red about 30% of the time and orange otherwise.
            if (_misc_counter2 > 4) {
                _misc_counter2 = 0;
                Vector3 mouth_pos = new Vector3(_transform.position.x + ((_transform.localScale.x > 0f) ? (-1.9f * _scalar) : (1.9f * _scalar)), _transform.position.y + 0.6f * _scalar, 0f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, mouth_pos + GL.M_GetRandomVec3(0.35f), intensity: -2, ((float)0.7f + 0.6f * Random.value) * Vector2.one, (_transform.localScale.x > 0f) ? DIRECTION.LEFT : DIRECTION.RIGHT, (Random.value > 0.7f) ? GL.red_color : GL.orange_color);
            }
        }

        _misc_counter++;
        if (_misc_counter == 70) { _ShootLavaBullet(0); }
        else if (_misc_counter == 90) { _ShootLavaBullet(1); }
        else if (_misc_counter == 110) { _ShootLavaBullet(2); }
        else if (_misc_counter == 130) { _ShootLavaBullet(3); }
    }

    /// <summary>
    /// Two seconds underground before CHOMP_1 starts its loot search.
    /// </summary>
    void _STATE_WaitB4Chomp() { if (_wait_time > 2f) { _GoToState(BOSS_DRAKE_STATE.CHOMP_1); } }

    /// <summary>
    /// Duo chomp: hides for a while, surfaces at a random spot in its own half of the arena, then
    /// bites. If 9 s pass, it syncs with the partner into lava breath instead.
    /// </summary>
    void _STATE_ChompDuo() {
        if (_wait_time > 9f) { _Sync_GoToState(BOSS_DRAKE_STATE.RISE_FOR_LAVA_BREATH); return; }
        _misc_counter++;
        if (_misc_counter == 40) {
            // The spread is the arena width minus 3, added to a base 1.5 right of the left edge.
            // Drake1 takes the left half and drake2 the right half, or the full width once the
            // partner is defeated. For example, width 20 gives 17: drake1 lands in [1.5, 10) and
            // drake2 in [10, 18.5).
            float random_x_pos = Mathf.Abs(_field_right.x - _field_left.x) - 3f;
            // Only the partner's defeated code is checked here.
            bool both_defeated = PT2.save_file.OC_Exists((_is_drake1 ? "drake2_" : "drake1_") + "defeated");
            if (both_defeated) { random_x_pos *= Random.value; }
            else if (_is_drake1) { random_x_pos *= 0.5f * Random.value; }
            else { random_x_pos *= 0.5f + 0.5f * Random.value; }
            _transform.position = new Vector3(_field_left.x + 1.5f + random_x_pos, _transform.position.y, 0f);
            Vector3 spawn_pos = _transform.position - new Vector3(0f, _scalar, 0f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, spawn_pos, -2, Vector2.one, DIRECTION.UP, _dust_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, spawn_pos, 5, new Vector2(3f, 1f), DIRECTION.UP, _dust_color);
        }
        // The bite comes once the counter passes 115.
        if (_misc_counter > 5 + 110) { _GoToState(BOSS_DRAKE_STATE.CHOMP_3); }
    }

    /// <summary>
    /// Every fifth tick, shakes the camera lightly and looks for loot in the arena. It moves under
    /// a random loot piece and surfaces, or gives up at 9 s for lava breath.
    /// </summary>
    void _STATE_Chomp1() {
        _misc_counter++;
        if (_misc_counter < 5) { return; }
        _misc_counter = 0;
        // Asks for food only during the first 6 s of the search.
        if (_wait_time <= 6f) { _SendBaineMessage("request_food"); }
        PT2.camera_control.ActionShake(0.1f, 0.03125f);
        Collider2D[] cols = Physics2D.OverlapAreaAll(_field_left, _field_right, GL.mask_LOOT);
        if (cols.Length > 0) {
            int rand_index = Random.Range(0, cols.Length);
            _transform.position = new Vector3(cols[rand_index].transform.position.x, _transform.position.y, 0f);
            _GoToState(BOSS_DRAKE_STATE.CHOMP_2);
        }
        else if (_wait_time > 9f) { _GoToState(BOSS_DRAKE_STATE.RISE_FOR_LAVA_BREATH); }
    }

    /// <summary>
    /// After 1.5 s it picks again from the loot present now, so it can follow loot that moved. If
    /// none is left, it bites where it stands.
    /// </summary>
    void _STATE_Chomp2() {
        if (_wait_time > 1.5f) {
            Collider2D[] cols = Physics2D.OverlapAreaAll(_field_left, _field_right, GL.mask_LOOT);
            if (cols.Length > 0) {
                int rand_index = Random.Range(0, cols.Length);
                _transform.position = new Vector3(cols[rand_index].transform.position.x, _transform.position.y, 0f);
            }
            _GoToState(BOSS_DRAKE_STATE.CHOMP_3);
        }
    }

    /// <summary>
    /// Each tick pulls held objects toward the mouth. After 3 s it branches: a swallowed bomb leads
    /// to dizziness, the third chomp leads to lava breath, and otherwise another chomp follows.
    /// </summary>
    void _STATE_Chomp3() {
        _MoveThingsIntoGullet(false);
        if (_wait_time > 3f) {
            if (_swallowed_bomb) { _GoToState(BOSS_DRAKE_STATE.DIZZY_1); }
            else if (_num_chomp_attacks >= 3) {
                if (_is_duo_variant) { _Sync_GoToState(BOSS_DRAKE_STATE.RISE_FOR_LAVA_BREATH); }
                else { _GoToState(BOSS_DRAKE_STATE.RISE_FOR_LAVA_BREATH); }
            }
            else if (_is_duo_variant) { _GoToState(BOSS_DRAKE_STATE.CHOMP_DUO); }
            else { _GoToState(BOSS_DRAKE_STATE.CHOMP_1); }
        }
    }


    /// <summary>
    /// A 0.25 s wind-up before the hop.
    /// </summary>
    void _STATE_RollStraight_1() { if (_wait_time > 0.25f) { _GoToState(BOSS_DRAKE_STATE.ROLL_STRAIGHT_2); } }

    /// <summary>
    /// While grounded, kicks up dust every fourth tick and shakes once on the first landing after
    /// 0.3 s. The spin speeds up by 0.2 degrees per tick until it reaches 9.
    /// </summary>
    void _STATE_RollStraight_2() {
        if (_mover2.collision_info.below) {
            if (!_shook_ground && _wait_time > 0.3f) {
                if (_mover2.collision_info.below) {
                    _shook_ground = true;
                    PT2.camera_control.ActionShake(0.25f, 0.0625f);
                }
            }
            _misc_counter++;
            if (_misc_counter > 3) {
                _misc_counter = 0;
                _KickUpGroundDust();
            }
        }
        if (_misc_float < 9f) { _misc_float += 0.2f; }
        _sprite_transform.localEulerAngles = new Vector3(0f, 0f, _sprite_transform.localEulerAngles.z + _misc_float);
        if (_wait_time > 2f) { _GoToState(BOSS_DRAKE_STATE.ROLL_STRAIGHT_3); }
    }

    /// <summary>
    /// Rolls for _roll_attack_duration seconds, then starts bouncing. Along the way it raises dust
    /// with a small shake every fourth tick and tosses a rock.
    /// </summary>
    void _STATE_RollStraight_3() {
        if (_wait_time > _roll_attack_duration) { _GoToState(BOSS_DRAKE_STATE.ROLL_BOUNCE_1); return; }
        _misc_counter++;
        if (_misc_counter > 3) {
            _misc_counter = 0;
            _KickUpGroundDust();
            PT2.camera_control.ActionShake(0.06f, 0.03125f);
        }
        // The rock goes against the roll direction: facing left gives (4,5) while rolling left.
        // Both this tick count and _KickUpGroundDust advance _misc_counter2.
        _misc_counter2++;
        if (_misc_counter2 > 40) {
            _misc_counter2 = 0;
            ProjectileLogic proj = PT2.item_gen.SummonProjectile(_transform.position + new Vector3(0f, -0.5f * _scalar, 0f));
            proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_DUG_ROCK);
            Vector2 launch_velocity = new Vector2((_transform.localScale.x > 0f) ? 4f : (-4f), 5f);
            proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, launch_velocity, 270f, -20f, -15f, true, 5f);
        }
        // Spins a fixed 9 degrees per tick, matching the limit reached in ROLL_STRAIGHT_2.
        _sprite_transform.localEulerAngles = new Vector3(0f, 0f, _sprite_transform.localEulerAngles.z + 9f);
        _WallCheckAndReverse();
    }

    /// <summary>
    /// Spins in place 11 degrees per tick, with dust and shakes, for 1.2 s before bouncing.
    /// </summary>
    void _STATE_RollBounce1() {
        _sprite_transform.localEulerAngles = new Vector3(0f, 0f, _sprite_transform.localEulerAngles.z + 11f);
        _misc_counter++;
        if (_misc_counter > 3) {
            _misc_counter = 0;
            _KickUpGroundDust();
            PT2.camera_control.ActionShake(0.06f, 0.03125f);
        }
        if (_wait_time > 1.2f) { _GoToState(BOSS_DRAKE_STATE.ROLL_BOUNCE_2); }
    }

    /// <summary>
    /// Bounces along, reversing at walls. A landing counts only after at least 0.2 s of flight, so
    /// the drake cannot re-bounce on the tick it lifts off.
    /// </summary>
    void _STATE_RollBounce2() {
        _sprite_transform.localEulerAngles = new Vector3(0f, 0f, _sprite_transform.localEulerAngles.z + 11f);
        _WallCheckAndReverse();
        _misc_float += Time.deltaTime;
        if (_misc_float > 0.2f && _mover2.collision_info.below) {
            PT2.sound_g.PlayUncommonSfx("p1_boss_drake_crash", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
            _ImpactDustFX(DIRECTION.DOWN);
            // After _roll_attack_duration seconds of bouncing, the next landing burrows. Earlier
            // landings relaunch at an upward speed of 13.
            if (_wait_time > _roll_attack_duration) { _GoToState(BOSS_DRAKE_STATE.BURROW_TO_QUAKE_ATK); return; }
            else {
                _misc_float = 0f;
                _velocity.y = 13f;
            }
        }
    }

    /// <summary>
    /// Casts four short rays, 0.2 long, between two corners of the body box on the side the drake
    /// is moving toward. On a ground hit it reverses both the horizontal speed and the facing. With
    /// zero speed it checks the left side.
    /// </summary>
    void _WallCheckAndReverse() {
        bool f = (_velocity.x > 0f);
        Vector2 o = GL.C_GetBoxCorner(_platbox, f, true);
        Vector2 p = GL.C_GetBoxCorner(_platbox, f, false, 0f, 0.25f);
        RaycastHit2D h = GL.C_CastMultiRays(o, p, new Vector2((f) ? 0.2f : -0.2f, 0f), GL.mask_GROUND, 4);
        if (h) {
            _ImpactDustFX((_velocity.x > 0f) ? DIRECTION.RIGHT : DIRECTION.LEFT);
            _velocity.x *= -1f;
            _transform.localScale = (_transform.localScale.x > 0f) ? _scalar * GL.flipped_x : _scalar * Vector3.one;
        }
    }

    /// <summary>
    /// Slides to a stop, keeping 92% of its horizontal speed each tick. After 3 s it starts the
    /// quake, synced with the partner in duo mode.
    /// </summary>
    void _STATE_BurrowToQuakeAtk() {
        _velocity.x *= 0.92f;
        if (_wait_time > 3f) {
            if (_is_duo_variant) { _Sync_GoToState(BOSS_DRAKE_STATE.QUAKE); }
            else { _GoToState(BOSS_DRAKE_STATE.QUAKE); }
        }
    }

    /// <summary>
    /// At tick 35 it erupts at a random spot inside a 0.75 scale margin, takes a fixed 20 damage
    /// and updates the bar. Sounds follow at ticks 60 and 75, and DIZZY_2 begins after 1.75 s.
    /// </summary>
    void _STATE_Dizzy1() {
        _misc_counter++;
        if (_misc_counter == 35) {
            PT2.camera_control.ActionShake(0.3f, 0.0625f);
            PT2.sound_g.PlayUncommonSfx("p1_gut_explosion", _transform.position, 1f, 0f);
            _my_looping_audio.Stop();
            float new_x = _field_left.x + 0.75f * _scalar + (Random.value) * (_field_right.x - _field_left.x - 1.5f * _scalar);
            _transform.position = new Vector3(new_x, _transform.position.y, 0f);
            Vector3 spawn_pos = _transform.position - new Vector3(0f, _scalar, 0f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, spawn_pos, -2, Vector2.one, DIRECTION.UP, _dust_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, spawn_pos, 5, new Vector2(3f, 1f), DIRECTION.UP, _dust_color);
            int val = 20;
            hp -= val;
            PT2.item_gen.DisplayNumber(spawn_pos, val, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
            if (_my_health_bar != null) { _my_health_bar.UpdateHealth(hp, max_hp); }
        }
        if (_misc_counter == 60) { PT2.sound_g.PlayUncommonSfx("p1_boss_drake_burrow", _transform.position, 1f, 0.3f, 0.9f); }
        if (_misc_counter == 75) { PT2.sound_g.PlayUncommonSfx("p1_boss_drake_wakeup_roar", _transform.position, 1f, 0.2f, 1.4f); }
        if (_wait_time > 1.75f) { _GoToState(BOSS_DRAKE_STATE.DIZZY_2); }
    }

    /// <summary>
    /// Stays vulnerable for 6 s, then rises for lava breath.
    /// </summary>
    void _STATE_Dizzy2() {
        if (_wait_time > 6f) {
            if (_is_duo_variant) { _Sync_GoToState(BOSS_DRAKE_STATE.RISE_FOR_LAVA_BREATH); }
            else { _GoToState(BOSS_DRAKE_STATE.RISE_FOR_LAVA_BREATH); }
        }
    }

    /// <summary>
    /// food_stolen matters only while a solo chomp is still searching or about to surface: the
    /// drake jumps under the player's x and bites at once. quick_start enters the entrance at
    /// ENTRANCE_B2.
    /// </summary>
    public void InformStringEvent(string message) {
        if (message == "food_stolen") {
            if (StateFn == _STATE_Chomp1 || StateFn == _STATE_Chomp2) {
                _transform.position = new Vector3(PT2.gale_script.GetTransform().position.x, _transform.position.y, 0f);
                _GoToState(BOSS_DRAKE_STATE.CHOMP_3);
            }
        }
        else if (message == "quick_start") {
            _GoToState(BOSS_DRAKE_STATE.ENTRANCE_B2);
        }
    }
    /// <summary>
    /// Integer event ids. The negative ones pick a collision shape. The positive ones drive effects
    /// and attacks timed to the animation: the tail swing (12) and its end (13), ensnare (20),
    /// swallow (21), submerge (22) and a wind blast (30).
    /// </summary>
    public void InformEvent(int event_id) {
        switch (event_id) {
            case -26: { _AdjustCollisionBoxes(COLLISION_SHAPE.DIVING_3); break; }
            case -25: { _AdjustCollisionBoxes(COLLISION_SHAPE.DIVING_2); break; }
            case -24: { _AdjustCollisionBoxes(COLLISION_SHAPE.DIVING_1); break; }

            case -23: { _AdjustCollisionBoxes(COLLISION_SHAPE.ROARING); break; }
            case -22: { _AdjustDrakeFollowLight(false); _AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND); break; }
            case -21: { _AdjustCollisionBoxes(COLLISION_SHAPE.DIZZY); break; }
            case -20: { _AdjustCollisionBoxes(COLLISION_SHAPE.DEFAULT); break; }
            // Restores the default shape and sets animation 0.
            case -1: { _AdjustCollisionBoxes(COLLISION_SHAPE.DEFAULT); _anim.SetInteger(GL.anim, 0); break; }
            case 2: {
                    PT2.camera_control.ActionShake(0.5f, 0.0625f);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 12, new Vector2(3f, 1f), DIRECTION.UP, _dust_color);
                    PT2.sound_g.PlayUncommonSfx("p1_boss_drake_burrow", _transform.position, 1f, 0.3f, 0.6f);
                    break;
                }
            case 3: { PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 12, new Vector2(3f, 1f), DIRECTION.UP, _dust_color); break; }
            case 4: { PT2.camera_control.ActionShake(1f, 0.03125f); break; }
            case 11: { PT2.juicer.J_ShakeAdvanced(_sprite_transform, Vector3.zero, duration: 0.4f, shake_intensity: 0.03125f); break; }
            // Turns around before swinging. The tail's knockback angle is set from the new facing:
            // 20 when x scale is positive, 160 otherwise. A cline effect and six dust clouds run
            // between two corners of the tail box.
            case 12: {
                    _transform.localScale = (_transform.localScale.x > 0f) ? _scalar * GL.flipped_x : _scalar * Vector3.one;
                    PT2.sound_g.PlayUncommonSfx("p1_boss_drake_tail_whip", _transform.position, 1f, 0.3f);
                    if (_transform.localScale.x > 0f) { _hitbox_tail.attack_stats.knock_back_angle = 20f; }
                    else { _hitbox_tail.attack_stats.knock_back_angle = 160f; }
                    _hitbox_tail.Activate(0.1f);
                    BoxCollider2D tail_box = _hitbox_tail.GetComponent<BoxCollider2D>();
                    Vector3 cline_begin = GL.C_GetBoxCorner(tail_box, false, false);
                    Vector3 cline_end = GL.C_GetBoxCorner(tail_box, true, false);
                    PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.P1_WARP_EFFECT, cline_begin, cline_end);
                    for (int k = 0; k < 6; k += 1) {
                        // Six clouds at fractions 0, 0.2 up to 1.0 of the line, so both ends get
                        // one.
                        Vector3 cloud_pos = Vector3.Lerp(cline_begin, cline_end, k * (1f / 5f));
                        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, cloud_pos, -2, Vector2.one, DIRECTION.UP, _dust_color);
                    }
                    break;
                }
            // Returns to TAIL_WHIP_1 and keeps the phase timer, the same way _STATE_TailWhip2
            // does.
            case 13: {
                    float temp_timer = _wait_time;
                    _GoToState(BOSS_DRAKE_STATE.TAIL_WHIP_1);
                    _wait_time = temp_timer;
                    break;
                }
            case 20: {
                    _AdjustCollisionBoxes(COLLISION_SHAPE.DIZZY);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 10, new Vector2(3f, 1f), DIRECTION.UP, _dust_color);
                    _EnsnareTargets();
                    break;
                }
            case 21: {
                    _SwallowOrBiteTargets();
                    break;
                }
            // Submerges. The roll loop is not brought back while the entrance chomp in ENTRANCE_A2
            // plays, and duo drakes throw two rocks outward.
            case 22: {
                    _AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND);
                    _AdjustDrakeFollowLight(false);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 10, new Vector2(3f, 1f), DIRECTION.UP, _dust_color);
                    if (StateFn != _STATE_EntranceA2) {
                        _my_looping_audio.ChangeAudioProperties(0f, .5f, 0.8f);
                        _my_looping_audio.AdjustVolumeGradually(1f, 0.05f);
                    }
                    if (_is_duo_variant) { _ChompDebrisAtk(); }
                    break;
                }
            case 30: {
                    _AdjustDrakeFollowLight(false);
                    Hitbox.AttackStat attk = DB.AT_map["p1_boss_drake_great_wind"];
                    // Knockback points toward the player's side: 10 when the player is to the
                    // right, 170 otherwise. The blast sits 1 unit toward the facing side and 2
                    // units below.
                    if (PT2.gale_script.GetTransform().position.x > _transform.position.x) { attk.knock_back_angle = 10f; }
                    else { attk.knock_back_angle = 170f; }
                    PT2.item_gen.BorrowHitbox(0.1f, false, _transform.position + new Vector3((_transform.localScale.x > 0f) ? -1f : 1f, -2f, 0f), new Vector2(3f, 3f), attk, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
                    break;
                }
        }
    }

    /// <summary>
    /// Throws two rocks from either side of the body, at (-8,6) and (8,6), with angle arguments 110
    /// and 70 and opposite final values of -15 and 15.
    /// </summary>
    void _ChompDebrisAtk() {
        PT2.sound_g.PlayUncommonSfx("boar_slide", _transform.position, 0.5f, 0f, 1.2f);
        float d_grav = -20f;
        Vector3 launch_pos = new Vector3(_transform.position.x - 0.75f, _transform.position.y - 0.5f, 0f);
        ProjectileLogic proj = PT2.item_gen.SummonProjectile(launch_pos);
        Vector2 launch_velocity = new Vector2(-8f, 6f);
        proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_FELL_ROCK_3);
        proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, launch_velocity, 110f, 360f * Random.value, d_grav, true, 15f);

        launch_pos = new Vector3(_transform.position.x + 0.75f, _transform.position.y - 0.5f, 0f);
        proj = PT2.item_gen.SummonProjectile(launch_pos);
        launch_velocity = new Vector2(8f, 6f);
        proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_FELL_ROCK_3);
        proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, launch_velocity, 70f, 360f * Random.value, d_grav, true, -15f);
    }

    /// <summary>
    /// Grabs liftable objects and loot within a 2 by 3 box on either side, then places two short
    /// push hitboxes 1.15 scale units to each side. The right one uses angle 20 and the left 160.
    /// </summary>
    void _EnsnareTargets() {
        Collider2D[] col_list = GL.E_SightBoxAll(_transform.position, new Vector2(2f, 3f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER_LIFTABLE | GL.mask_LOOT);
        for (int i = 0; i < col_list.Length; i++) { _AddNewEnsnaredObjectToArray(col_list[i].gameObject.transform); }

        Hitbox.AttackStat attk = DB.AT_map["p1_boss_drake_chomp_push"];
        attk.knock_back_angle = 20f;
        PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position + new Vector3(1.15f * _scalar, -0.65f * _scalar, 0f), new Vector2(1.5f, 0.75f), attk, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
        attk.knock_back_angle = 160f;
        PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position + new Vector3(-1.15f * _scalar, -0.65f * _scalar, 0f), new Vector2(1.5f, 0.75f), attk, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
    }

    /// <summary>
    /// Ignores objects already held. Non-player objects lose their collider before storage. The
    /// object goes into the first free slot, so at most five are held.
    /// </summary>
    void _AddNewEnsnaredObjectToArray(Transform ensnared_obj) {
        for (int i = 0; i < _ensnared_objects.Length; i++) { if (ensnared_obj == _ensnared_objects[i]) { return; } }
        if (ensnared_obj.gameObject.layer != GL.num_layer_PLAYER) { ensnared_obj.GetComponent<Collider2D>().enabled = false; }
        for (int i = 0; i < _ensnared_objects.Length; i++) {
            if (_ensnared_objects[i] == null) { _ensnared_objects[i] = ensnared_obj; return; }
        }
    }

    /// <summary>
    /// Consumes every held object except the player. Loot heals 20 hp, capped at max_hp, and
    /// anything else sets _swallowed_bomb. Consumed objects are recycled, every slot is cleared,
    /// and a bite hitbox appears 0.5 scale units up.
    /// </summary>
    void _SwallowOrBiteTargets() {
        bool made_noise = false;
        Transform pc_transform = PT2.gale_script.GetTransform();
        for (int i = 0; i < _ensnared_objects.Length; i++) {
            if (_ensnared_objects[i] != null) {
                // Objects that are already inactive are neither consumed nor counted; their slot
                // is simply cleared.
                if (_ensnared_objects[i] != pc_transform && _ensnared_objects[i].gameObject.activeInHierarchy) {
                    if (_ensnared_objects[i].gameObject.layer == GL.num_layer_LOOT) {
                        int val = 20;
                        hp += val;
                        // Healing stops at max_hp. For example, hp 290 becomes 310 and is then
                        // capped to 300.
                        if (hp > max_hp) { hp = max_hp; }
                        if (_my_health_bar != null) { _my_health_bar.UpdateHealth(hp, max_hp, false); }
                        PT2.item_gen.DisplayNumber(_transform.position + new Vector3(-1f + 2f * Random.value, -2f + Random.value, 0f), val, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_GREEN).MOD_AddDuration(0.5f).MOD_SetGoalScaleSize(1f);
                        PT2.sound_g.PlayGlobalCommonSfx(161, 1f, 1f, 2);
                    }
                    else { _swallowed_bomb = true; }
                    _ensnared_objects[i].Recycle(); made_noise = true;
                }
                _ensnared_objects[i] = null;
            }
        }
        if (made_noise) { PT2.sound_g.PlayUncommonSfx("p1_boss_swallow", _transform.position); }

        Hitbox.AttackStat attk = DB.AT_map["p1_boss_drake_chomp_bite"];
        PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position + new Vector3(0f, 0.5f * _scalar, 0f), new Vector2(1.8f, 1.5f), attk, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
    }

    /// <summary>
    /// Pulls each held object toward a point one scale unit above the centre, and drops slots whose
    /// object has gone inactive. It has no effect on empty slots.
    /// </summary>
    void _MoveThingsIntoGullet(bool devour_all_things_in_array = false) {
        for (int i = 0; i < _ensnared_objects.Length; i++) {
            if (_ensnared_objects[i] == null) { continue; }
            else if (!_ensnared_objects[i].gameObject.activeInHierarchy) { _ensnared_objects[i] = null; }
            else { GL.C_ElasticMoveTransform(_ensnared_objects[i], _transform.position + new Vector3(0f, _scalar, 0f), 0.3f); }
        }
    }

    /// <summary>
    /// Applies one hit. Returns true only on the hit that defeats the drake. After that, every hit
    /// returns false immediately. Hits during tail whips add 0.5 s to the phase timer, so hitting
    /// the drake ends the whips sooner.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) {
        bool defeated = false;
        if (StateFn == _STATE_Defeated) { return false; }
        // Only the first BOSS_MOVE hit since the last lava breath ends triggers the roar and the
        // you_hit_me message.
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOSS_MOVE) && !_hit_by_axe) {
            _hit_by_axe = true;
            _SendBaineMessage("you_hit_me");
            PT2.sound_g.PlayUncommonSfx("p1_boss_drake_wakeup_roar", _transform.position, 1f, 0.2f, 1.4f);
        }
        if (StateFn == _STATE_TailWhip1 || StateFn == _STATE_TailWhip2) { _wait_time += 0.5f; }

        int val = 0;
        // Damage by state: DIZZY_2 adds 5 and shows the number. The entrance rise and roar take a
        // third, rounded down, with no number shown. Elsewhere the full damage applies. For
        // example, 10 damage becomes 15, 3 and 10.
        if (StateFn == _STATE_Dizzy2) {
            val = attack_result.final_damage_transferred + 5;
            hp -= val;
            PT2.item_gen.DisplayNumber(_transform.position, val, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
        }
        else if (StateFn == _STATE_EntranceB3 || StateFn == _STATE_EntranceB4) {
            val = attack_result.final_damage_transferred / 3;
            hp -= val;
        }
        else {
            val = attack_result.final_damage_transferred;
            hp -= val;
            PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
        }
        // Chomp and dizzy states lead to DEFEAT_B; every other state leads to DEFEAT_A.
        if (hp <= 0) {
            if (StateFn == _STATE_Dizzy1 || StateFn == _STATE_Dizzy2 || StateFn == _STATE_Chomp1 || StateFn == _STATE_Chomp2 || StateFn == _STATE_Chomp3) { _GoToState(BOSS_DRAKE_STATE.DEFEAT_B); }
            else { _GoToState(BOSS_DRAKE_STATE.DEFEAT_A); }
            return true;
        }
        // Only hits above 3 damage after scaling wobble and flash the sprite.
        if (val > 3) {
            PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.125f, 0.1f, 2, 1, true);
            if (hp > 0) { PT2.juicer.J_BCFlashAdvanced(_sprite, false, GL.C_HexToColor("bb00f4"), Color.white, duration: 0.1f, interval_frames: 2); }
        }

        if (_my_health_bar != null) { _my_health_bar.UpdateHealth(hp, max_hp); }
        return defeated;
    }
    /// <summary>
    /// Drifts to a stop. At tick 125 it sends the defeat message. After 5 s of _wait_time (4 s
    /// after DEFEAT_A) it runs the ending instructions and recycles itself.
    /// </summary>
    void _STATE_Defeated() {
        _velocity.x *= 0.95f;
        _misc_counter++;
        if (_misc_counter == 125) { _SendBaineMessage("defeat"); }
        if (_wait_time > 5f) {
            // A solo drake schedules a delayed fanfare. A duo drake runs the level builder's
            // instruction string at index 1.
            if (!_is_duo_variant) { PT2.GIS_ProcessInstructions("DELAY,3.5|global_uncommon_sfx,victory_fanfare,pan$0,vol$1", _transform.position); }
            else { PT2.GIS_ProcessInstructions(PT2.level_builder._GIS_PAK_instruction_map[1], Vector3.zero); }
            gameObject.Recycle();
        }
    }

    /// <summary>
    /// Per physics tick: advance the state timer, run the state, then integrate vertical speed and
    /// move.
    /// </summary>
    void FixedUpdate() {
        _wait_time += Time.deltaTime;
        if (StateFn != null) { StateFn(); }
        // For example, with a 0.02 s step, an upward speed of 10 becomes 9.24 after one tick.
        _velocity.y += _gravity * Time.deltaTime;
        // With the body collider off, underground or dizzy, the drake neither falls nor rises.
        if (!_platbox.enabled) { _velocity.y = 0f; }
        if (_velocity.y < _terminal_vy) { _velocity.y = _terminal_vy; }
        _mover2.Move(_velocity * Time.deltaTime);
        // Touching ground or a ceiling cancels vertical speed, so bounces and hops must set it
        // again.
        if (_mover2.collision_info.above || _mover2.collision_info.below) { _velocity.y = 0f; }
    }
}
