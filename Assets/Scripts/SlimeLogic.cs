/*
 * Runs one slime enemy as a state machine: FixedUpdate adds elapsed time to _wait_time, calls the
 * current StateFn delegate, then applies gravity and moves through Mover2. _GoToState is where
 * states change: it resets the timer and tick counter, resizes colliders through _SetSizeProfile,
 * sets the animator integer and picks the next StateFn. Each _STATE_ method only checks timers,
 * sight boxes or the player's position to choose a transition. InitializeP1Slime has to run before
 * the first FixedUpdate, because StateFn is null until a state is chosen. Animation events come in
 * through InformEvent and hits through ReceiveAttackResult. Both death paths fade the sprite and
 * end in _Exit, which recycles the object and its bulb.
 */
using System;
using UnityEngine;

using PT_XMLReader;

public class SlimeLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface {
    /// <summary>
    /// Only the names are used; _GoToState maps each state to its own animator integer, and those
    /// integers differ from these values (PUDDLE plays animation 7, for example).
    /// </summary>
    private enum P1_SLIME_STATE {
        HANGING = 0,
        DROPPING_1 = 1,
        DROPPING_2 = 2,
        PUDDLE = 3,
        RISING = 4,
        IDLE = 5,
        LOOK_CONFUSED = 6,
        SHRINK = 7,
        APPROACH_PLAYER = 8,
        WHIP_ATTACKING = 9
    }

    /// <summary>
    /// Units per second squared, added every physics tick except while hanging or in DROPPING_1;
    /// from rest a falling slime reaches the terminal speed below after about 15/38 ≈ 0.39 s.
    /// </summary>
    const float _gravity = -38f;
    const float _terminal_vy = -15f;


    BoxCollider2D _platbox;
    Hitbox _hitbox;
    Hurtbox _hurtbox;
    /// <summary>
    /// The only record of the current state: FixedUpdate, InformAttackResult, InformEvent and
    /// _SpitPoisonOnDeath compare it by delegate equality, and SHRINK also installs _STATE_Puddle,
    /// so those checks cannot tell a shrinking slime from a puddle.
    /// </summary>
    private System.Action StateFn;

    Mover2 _mover2;
    Animator _anim;
    SpriteRenderer _sprite;
    Transform _transform;

    /// <summary>
    /// Seconds since the last _GoToState; it can be set negative to stretch a state, as SHRINK's
    /// -0.5 turns the puddle's 1.5 s gate into 2.0 s.
    /// </summary>
    float _wait_time;
    /// <summary>
    /// Counts physics ticks in the current state, so sight checks can run only on every tenth tick
    /// and confused turns on every fortieth.
    /// </summary>
    int _misc_counter;
    string _object_code;
    string _defeated_GIS;
    bool _is_poison_type;
    string _slime_color;
    /// <summary>
    /// Set only for the poison variant; it is parented to this transform, which _ReleaseBulb relies
    /// on.
    /// </summary>
    Light _bulb;

    Vector3 _velocity;




    /// <summary>
    /// Caches components; the sprite is taken from the Animator's object, so tint, material and
    /// wobble tweens affect the animated child rather than the root.
    /// </summary>
    void Awake() {
        _velocity = Vector3.zero;

        _transform = this.transform;
        _platbox = this.GetComponent<BoxCollider2D>();
        _anim = this.GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();

        _mover2 = this.GetComponent<Mover2>();

        // Registers this slime as the receiver of sprite animation events, which arrive in
        // InformEvent.
        this.GetComponentInChildren<SpriteEventScript>().client = this;
        _hurtbox = this.GetComponentInChildren<Hurtbox>();
        _hitbox = this.GetComponentInChildren<Hitbox>();
    }

    /// <summary>
    /// Can be called again on a recycled object, so it first releases any bulb from an earlier
    /// poison life before it sets up the variant (0 normal, anything else poison) and the start
    /// state picked by instruction.
    /// </summary>
    public void InitializeP1Slime(string object_code, string defeated_GIS, string instruction, int variant = 0) {
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        _ReleaseBulb();


        _transform.localScale = (UnityEngine.Random.value > 0.5f) ? Vector3.one : GL.flipped_x;

        _platbox.enabled = true;
        this.gameObject.tag = GL.tag_enemy_ghost;
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);

        _transform.localScale = Vector3.one;
        GL.ResolveSpriteRenderOrder(_sprite, GL.M_CreateSortOrder_GameObjects40s());
        _sprite.transform.localScale = Vector3.one;
        _sprite.transform.eulerAngles = Vector3.zero;

        _hurtbox.Activate(true, 0f, 0f);

        _velocity = Vector3.zero;


        if(variant == 0) {
            _is_poison_type = false;
            _slime_color = "4fccff";
            _hitbox.attack_stats = DB.AT_map["p1_slime"];
            _sprite.material = PT2.light_eng.adaptive_light_group;
        }
        else {
            _is_poison_type = true;
            _slime_color = "49ff11";
            _hitbox.attack_stats = DB.AT_map["p1_poison_slime"];

            // The poison slime carries its own pulsing green light, placed 1.5 units in front on
            // z; the always-bright material keeps the sprite visible whatever the scene lighting.
            Light bulb = PT2.light_eng.RequestBulbLight(GL.C_HexToColor("00ff00"), 5f, 2f);
            _bulb = bulb;
            bulb.GetComponent<LightUnitLogic>().SetLightBehavior(LightUnitLogic.LIGHT_OBJ_BEHAVIOR.PULSATE_INTENSITY, 0.9f, 1.3f, 0.02f);
            bulb.transform.parent = _transform;
            bulb.transform.localPosition = new Vector3(0f, 0f, -1.5f);

            _sprite.material = PT2.light_eng.always_bright_group;
        }
        _sprite.color = GL.C_HexToColor(_slime_color);




        /* Execute special instructions */
        if(instruction == null) _GoToState(P1_SLIME_STATE.PUDDLE);
        else if (instruction == "hang") {
            // Raises the slime slightly and forces z to 0 before entering the hanging profile.
            _transform.position = new Vector3(_transform.position.x, _transform.position.y + 0.1564f, 0f);
            _GoToState(P1_SLIME_STATE.HANGING);
        }
        else if (instruction == "dropping") {
            // Starts already falling: it skips the DROPPING_1 pause and jumps the drop animation a
            // quarter of the way in.
            _GoToState(P1_SLIME_STATE.DROPPING_2);
            _anim.SetInteger(GL.anim, 4);
            _anim.ForceStateNormalizedTime(0.25f);
            _mover2.ModifyCollisionRule(GL.mask_OWP, false);
        }
        else if (instruction == "ending_backup") {
            _GoToState(P1_SLIME_STATE.PUDDLE);
            // _GoToState installs the puddle shape and animation, then StateFn is replaced, so the
            // slime looks like a puddle but runs the ending logic.
            StateFn = _STATE_EndingBackup;
        }
        else if (instruction == "ending_backup2") {
            _GoToState(P1_SLIME_STATE.PUDDLE);
            StateFn = _STATE_EndingBackup2;
        }
        else throw new Exception("P1_SLIME enemy received an unrecognized instruction : " + instruction);
    }


    /// <summary>
    /// Runs every physics tick while this slime overlaps a trigger; at 70% or more submerged in
    /// water it splashes and leaves at once.
    /// </summary>
    void OnTriggerStay2D(Collider2D other) {
        if(other.gameObject.layer == GL.num_layer_WATER) {
            Bounds slime_box = _platbox.bounds;
            float submerged_amount = GL.C_GetWaterSubmersionPercent(_platbox.bounds, other.bounds);

            if(submerged_amount >= 0.7f) {
                GL.E_GenerateWaterSplash(_transform.position, 0, true, 141, 1f, 0.4f, DIRECTION.UP);
                _Exit();
            }
        }
    }

    /// <summary>
    /// Spawns a falling slime at the position parsed from args[2], with an empty object code and no
    /// defeat command.
    /// </summary>
    public void GIS_InitializeP1Slime(string[] args) {
        InitializeP1Slime("", null, "dropping", 0);
        _transform.position = PT2.GIS_ParseVec(args[2]);
    }

    /* Sets the hitboxes and hurtboxes of the slime
     * 0 - hanging form, 1 - dropping form with hitbox, 2 - puddle form, 3 - standard form */
    void _SetSizeProfile(int size_profile) {
        // Profiles 0 and 2 share the same platform box, offset up (+0.25) to cling to a ceiling or
        // down (-0.25) to lie on the floor; only profile 1 arms the hitbox, sized to match the
        // hurtbox, and any other value changes nothing.
        switch (size_profile) {
            case 0:
                _hitbox.Deactivate(0f);
                _hurtbox.SetColliderSize(new Vector2(1.125f, 0.1875f), new Vector2(0f, 0.25f));
                _platbox.size = new Vector2(1.125f, 0.1875f);
                _platbox.offset = new Vector2(0f, 0.25f);
                break;
            case 1:
                _hitbox.SetColliderSize(true, 1f, 1.1f, new Vector2(-0.06f, -0.17f));
                _hitbox.attack_stats.multi_directional_knock = true;
                _hitbox.Activate(5f, 0f);

                _hurtbox.SetColliderSize(new Vector2(1f, 1.1f), new Vector2(-0.06f, -0.17f));
                _platbox.size = new Vector2(1.125f, 0.75f);
                _platbox.offset = Vector2.zero;
                break;
            case 2:
                _hitbox.Deactivate(0f);
                _hurtbox.SetColliderSize(new Vector2(1.42f, 0.1875f), new Vector2(0f, -0.3f));
                _platbox.size = new Vector2(1.125f, 0.1875f);
                _platbox.offset = new Vector2(0f, -0.25f);
                break;
            case 3:
                _hitbox.Deactivate(0f);
                _hurtbox.SetColliderSize(new Vector2(1.125f, 0.75f), Vector2.zero);
                _platbox.size = new Vector2(1.125f, 0.6875f);
                _platbox.offset = Vector2.zero;
                break;

            default: break;
        }
    }

    /// <summary>
    /// Horizontal speed is cleared but vertical speed is kept, so a slime that changes state in
    /// mid-air keeps falling.
    /// </summary>
    void _GoToState(P1_SLIME_STATE new_state) {
        _wait_time = 0f;
        _misc_counter = 0;

        _velocity.x = 0f;

        switch (new_state) {
            case P1_SLIME_STATE.PUDDLE:
                _SetSizeProfile(2);
                _anim.SetInteger(GL.anim, 7);
                _sprite.transform.eulerAngles = Vector3.zero;

                StateFn = _STATE_Puddle;
                break;
            case P1_SLIME_STATE.RISING:
                _SetSizeProfile(3);
                _anim.SetInteger(GL.anim, 1);
                PT2.sound_g.PlayUncommonSfx("p1_slime_rise", _transform.position, 1f, 0.7f, 1.1f);

                StateFn = _STATE_Rising;
                break;
            case P1_SLIME_STATE.IDLE:
                _SetSizeProfile(3);
                _anim.SetInteger(GL.anim, 0);

                StateFn = _STATE_Idle;
                break;
            case P1_SLIME_STATE.LOOK_CONFUSED:
                _SetSizeProfile(3);
                _anim.SetInteger(GL.anim, 0);

                // Keeps the current facing but sets the x scale to exactly ±1.
                _transform.localScale = (_transform.localScale.x > 0) ? Vector3.one : GL.flipped_x;

                StateFn = _STATE_LookConfused;
                break;
            case P1_SLIME_STATE.SHRINK:
                _SetSizeProfile(2);
                _anim.SetInteger(GL.anim, 2);

                // Reuses puddle behaviour after the shrink animation, with a 0.5 s head start on
                // the timer so the first player scan happens after 2.0 s instead of 1.5 s.
                _wait_time = -0.5f;
                PT2.sound_g.PlayUncommonSfx("p1_slime_rise", _transform.position, 1f, 0.7f, 0.9f);

                StateFn = _STATE_Puddle;
                break;
            case P1_SLIME_STATE.APPROACH_PLAYER:
                _SetSizeProfile(3);
                _anim.SetInteger(GL.anim, 3);

                // The direction is chosen only here; _STATE_ApproachPlayer never turns the slime,
                // so it keeps moving at ±5 until it changes state.
                if (PT2.gale_script.GetTransform().position.x > _transform.position.x) {
                    _transform.localScale = Vector3.one;
                    _velocity.x = 5f;
                }
                else {
                    _transform.localScale = GL.flipped_x;
                    _velocity.x = -5f;
                }

                StateFn = _STATE_ApproachPlayer;
                break;
            case P1_SLIME_STATE.WHIP_ATTACKING:
                _SetSizeProfile(3);
                _anim.SetInteger(GL.anim, 5);
                PT2.sound_g.PlayUncommonSfx("p1_slime_prepare_atk",_transform.position,1f,0.7f,1f);

                StateFn = _STATE_WhipAttacking;
                break;
            case P1_SLIME_STATE.HANGING:
                _SetSizeProfile(0);
                _anim.SetInteger(GL.anim, 6);

                StateFn = _STATE_Hanging;
                break;
            case P1_SLIME_STATE.DROPPING_1:
                // No size profile is set here, so the hanging colliders stay in place while the
                // drop wobble and sound play.
                _anim.SetInteger(GL.anim, 4);

                PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform,Vector3.one, 0.55f, 0.2f,2, 1, true, LeanTweenType.linear);
                PT2.sound_g.PlayUncommonSfx("p1_slime_drop_prepare", _transform.position, 1f, 0.7f, 0.9f);

                StateFn = _STATE_Dropping1;
                break;
            case P1_SLIME_STATE.DROPPING_2:
                _SetSizeProfile(1);

                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.5f, 0.2f, 2, LeanTweenType.linear);
                StateFn = _STATE_Dropping2;
                break;

            default: break;
        }
    }



    /// <summary>
    /// Acts once every 0.5 s. Once the walk-off flag is seen the counter goes to 1, eleven more
    /// checks raise it to 12, and the check after that loads the level and starts the cutscene,
    /// about 6 s after the flag. The slime then becomes an ordinary puddle, so this cannot run
    /// twice.
    /// </summary>
    void _STATE_EndingBackup() {
        if (_wait_time < 0.5f) return;
        _wait_time = 0f;

        
        if(_misc_counter == 0) {
            if (PT2.save_file.OC_Exists("end_walkoff_occurred")) {
                Debug.Log("BACK-UP SLIME got signal to start loading scene: " + _misc_counter);
                _misc_counter = 1;
            }
        }
        
        else {
            if(_misc_counter < 12) {
                ++_misc_counter;
                Debug.Log("BACK-UP SLIME got signal to start loading scene: " + _misc_counter);
            }
            else {
                PT2.LoadLevel("p1_daea_next", 100);
                PT2.director.StartCommand(DB.GetLine("SLIMES_LOG"));
                PT2.director.is_directing = true;

                Debug.Log("BACK-UP SLIME started the cutscene!");
                _GoToState(P1_SLIME_STATE.PUDDLE);
            }
        }
        
    }

    /// <summary>
    /// Checked every tick: while the flag is set it holds the screen at full and keeps the director
    /// active; once the flag is gone it becomes a normal puddle and recycles the "slime_screen"
    /// transform if the director has one.
    /// </summary>
    void _STATE_EndingBackup2() {

        if (PT2.save_file.OC_Exists("end_walkoff_occurred")) {
            PT2.tv_hud.DirectSetScreen(1f);
            PT2.director.is_directing = true;
        }
        else {
            _GoToState(P1_SLIME_STATE.PUDDLE);
            if (PT2.director.name_transform_map.ContainsKey("slime_screen"))
                PT2.director.name_transform_map["slime_screen"].Recycle();
        }
    }

    void _STATE_Puddle() {
        // After 1.5 s, every tenth tick, it looks 7×2 units to both sides for the player and rises
        // if it sees one.
        if (_wait_time < 1.5f) return;

        _misc_counter++; if(_misc_counter % 10 == 0 && GL.E_SightBox(_transform.position, new Vector2(7f,2f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER)) {

            _GoToState(P1_SLIME_STATE.RISING);
        }
    }
    void _STATE_Rising() {
        if(_wait_time > 0.375f) {
            _GoToState(P1_SLIME_STATE.IDLE);
        }
    }
    void _STATE_Idle() {
        // Both checks run only on every tenth tick after 0.4 s, so seeing the player wins, and
        // without a sighting the slime gets confused after more than 3 s.
        if (_wait_time < 0.4f) return;

        _misc_counter++; if(_misc_counter % 10 == 0) {
            if (GL.E_SightBox(_transform.position, new Vector2(7f, 2f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER)) {
                _GoToState(P1_SLIME_STATE.APPROACH_PLAYER);
            }
            else if (_wait_time > 3f) {
                _GoToState(P1_SLIME_STATE.LOOK_CONFUSED);
            }
        }
    }
    /// <summary>
    /// Turns around every 40 ticks and, every 10 ticks, looks only the way it faces with a taller
    /// 7×3 box. A sighting resets _wait_time in _GoToState, so the 3 s shrink check cannot also
    /// fire on that tick.
    /// </summary>
    void _STATE_LookConfused() {
        _misc_counter++;
        // look around
        if (_misc_counter % 40 == 0) {
            _transform.localScale = (_transform.localScale.x > 0) ? GL.flipped_x : Vector3.one;
        }
        // look for target
        if(_misc_counter % 10 == 0) {
            DIRECTION sight_dir = (_transform.localScale.x > 0) ? DIRECTION.RIGHT : DIRECTION.LEFT;
            if (GL.E_SightBox(_transform.position, new Vector2(7f, 3f), sight_dir, GL.mask_PLAYER)) {
                _GoToState(P1_SLIME_STATE.APPROACH_PLAYER);
            }
        }
        if (_wait_time > 3f) {
            _GoToState(P1_SLIME_STATE.SHRINK);
        }
    }
    /// <summary>
    /// Every tenth tick it attacks if the player is now behind its direction of travel (moving
    /// right at +5 while the player's x is smaller) or within 1.5 units; otherwise it goes idle
    /// after 1.5 s.
    /// </summary>
    void _STATE_ApproachPlayer() {
        _misc_counter++;
        if (_misc_counter % 10 != 0) return;

        float player_x = PT2.gale_script.GetTransform().position.x;
        if((_velocity.x < 0 && player_x > _transform.position.x)
            || (_velocity.x > 0 && player_x < _transform.position.x))
        {
            _GoToState(P1_SLIME_STATE.WHIP_ATTACKING);
            return;
        }

        float distance_from_player = Mathf.Abs(player_x - _transform.position.x);
        if(distance_from_player < 1.5f) {
            _GoToState(P1_SLIME_STATE.WHIP_ATTACKING);
        }
        else if(_wait_time > 1.5f) {
            _GoToState(P1_SLIME_STATE.IDLE);
        }
    }

    void _STATE_WhipAttacking() {
        // Lasts 0.667 s, or about 1.667 s when InformAttackResult has set the timer to -1 after a
        // landed whip.
        if(_wait_time > 0.667f) {
            _GoToState(P1_SLIME_STATE.IDLE);
        }
    }
    void _STATE_Hanging() {
        // Scans a tall 4.5×6 box below every 0.15 s rather than every tick.
        if(_wait_time > 0.15f) {
            _wait_time = 0f;

            if(GL.E_SightBox(_transform.position, new Vector2(4.5f,6f), DIRECTION.DOWN, GL.mask_PLAYER)) {
                _GoToState(P1_SLIME_STATE.DROPPING_1);
            }
        }
    }
    void _STATE_Dropping1() {
        // Gravity is skipped in this state, so the slime stays on the ceiling for this 0.5 s
        // warning.
        if(_wait_time > 0.5f) {
            _GoToState(P1_SLIME_STATE.DROPPING_2);
        }
    }
    void _STATE_Dropping2() {
        // Lands only after at least 0.3 s of falling and once the mover reports ground below.
        if(_wait_time > 0.3f && _mover2.collision_info.below) {

            /* Create particles when dropping to the floor & stop dropping */
            PT2.sound_g.PlayCommonSfx(144, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.05f));
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, 0.5f * Vector2.one, DIRECTION.NONE, _slime_color);

            PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.3f, 0.3f, 1, 1, true, LeanTweenType.linear);

            // poison type throws some oozes
            if (_is_poison_type) {
                PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1f, 0.4f, 1f);
                _CreatePoisonOozes(_transform.position);
            }

            _GoToState(P1_SLIME_STATE.PUDDLE);
        }
    }

    /// <summary>
    /// Static so other enemies can reuse it. With the defaults it throws three projectiles at
    /// (-5,5), (0,7) and (5,5); with create_three false only the two side ones. Rightward throws
    /// use 70 and all others, including the straight-up one, use 110.
    /// </summary>
    public static void _CreatePoisonOozes(Vector3 emit_location, bool create_three = true, float proj_spd_x = 5f, float vy = 5f, bool smoky_acid = false) {
        for(int i = 0; i < (create_three ? 3 : 2); i++) {
            ProjectileLogic splash = PT2.item_gen.SummonProjectile(emit_location);
            splash.SetProjectileType(smoky_acid ? ProjectileLogic.PROJECTILE_TYPE.P1_ACID_SPIT_V2 : ProjectileLogic.PROJECTILE_TYPE.P1_ACID_SPIT);

            Vector2 i_speed;
            if (i == 0) i_speed = new Vector2(-proj_spd_x, vy);
            else if (create_three && i == 1) i_speed = new Vector2(0f, vy*1.4f);
            else i_speed = new Vector2(proj_spd_x, vy);

            splash.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, i_speed, (i_speed.x>0) ? 70f : 110f, 0f, -20f, true);
        }
    }


    public void InformAttackResult(Hurtbox.AttackResult attack_result) {
        // Only a normal slime's whip that hits a hurtbox extends the attack; poison slimes and any
        // other state ignore results.
        if(StateFn == _STATE_WhipAttacking && attack_result.collided_layer_mask == GL.mask_HURTBOX && !_is_poison_type) {
            _wait_time = -1f;       // linger in the attack after a hit
        }
    }
    public void InformStringEvent(string message) { }
    /// <summary>
    /// Event ids come from sprite animation events: 2 ends the hanging drop warning, 3 is the
    /// moment the whip swings, and 347 wakes a puddle (including a shrinking slime, which shares
    /// the puddle StateFn).
    /// </summary>
    public void InformEvent(int event_id) {
        switch (event_id) {
            case 2:
                _GoToState(P1_SLIME_STATE.DROPPING_2);
                break;
            case 3:
                /* Whip attacking just began */
                PT2.sound_g.PlayUncommonSfx("p1_slime_attack",_transform.position,1f,0.7f,1f);

                // Aims knockback at 10° when facing right or 170° when facing left, then arms a
                // wide, flat hitbox for a short window.
                _hitbox.attack_stats.knock_back_angle = (_transform.localScale.x > 0) ? 10f : 170f;
                _hitbox.SetColliderSize(true, 1.5f, 0.4f, new Vector3(0.98f, 0.44f));
                _hitbox.attack_stats.multi_directional_knock = false;
                _hitbox.Activate(0.1f, 0f);
                break;

            case 347:
                if(StateFn == _STATE_Puddle) {
                    _GoToState(P1_SLIME_STATE.IDLE);
                }
                break;
            default: break;
        }
    }

    /// <summary>
    /// Same pop and fade as a normal defeat, but with no damage number, save record, loot or poison
    /// spit.
    /// </summary>
    public void KilledByBoss() {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 6, 0.5f * Vector2.one, DIRECTION.NONE, _slime_color);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_BIG, _transform.position, 4, 0.5f * Vector2.one, DIRECTION.NONE, _slime_color);
        PT2.sound_g.PlayUncommonSfx("p1_slime_pop", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));

        _hitbox.Deactivate(0f);
        _hurtbox.Activate(false, 0f, 0f);

        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.3f, 1.5f, 1, LeanTweenType.linear);
        LeanTween.alpha(_sprite.gameObject, 0f, 0.2f).setOnComplete(_Exit);
    }

    /// <summary>
    /// Always reports the hit as taken. It records the defeat through the object code and defeat
    /// command, drops loot, and after the 0.2 s fade _Exit recycles the object.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) {
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);

        PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, optional_pos: _transform.position);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 6, 0.5f * Vector2.one, DIRECTION.NONE, _slime_color);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_BIG, _transform.position, 4, 0.5f * Vector2.one, DIRECTION.NONE, _slime_color);
        PT2.sound_g.PlayUncommonSfx("p1_slime_pop", _transform.position, 1f, 0.25f, GL.M_RandomPitch(1f, 0.1f));
        PT2.item_gen.DropLoot(_transform.position, "P1_SLIME");

        _hitbox.Deactivate(0f);
        _anim.SetInteger(GL.anim, 0);
        _hurtbox.Activate(false, 0f, 0f);

        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.3f, 1.5f, 1, LeanTweenType.linear);
        LeanTween.alpha(_sprite.gameObject, 0f, 0.2f).setOnComplete(_Exit);
       
        
        /* Spit poison oozes if this is a poison slime */
        if (_is_poison_type) {
            PT2.juicer.J_SparkLight(Color.green, _transform.position, 0.3f, 4, 5f, 3f, -2f, LeanTweenType.linear);
            // The spit is delayed 0.11 s, so _SpitPoisonOnDeath reads StateFn as it is at that
            // moment.
            LeanTween.SafeDelayedCall(0.11f, _SpitPoisonOnDeath);
        }
        
        return true;
    }

    void _SpitPoisonOnDeath() {
        PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1f, 0.4f, 1f);

        // A slime killed while hanging throws its oozes downward, with speeds (-2.5,-1), (0,-1.4)
        // and (2.5,-1).
        if(StateFn == _STATE_Hanging) {
            _CreatePoisonOozes(_transform.position, true, 2.5f, -1f);
        }
        else {
            _CreatePoisonOozes(_transform.position);
        }
    }

    private void _Exit() {
        _ReleaseBulb();
        this.gameObject.Recycle();
    }

    private void _ReleaseBulb() {
        // Only a bulb still parented here is ours; a level load recycles every light.
        if (_bulb != null && _bulb.transform.parent == _transform) {
            _bulb.gameObject.Recycle();
        }
        // Cleared in every case, so a later _Exit or initialize never recycles the same light
        // again.
        _bulb = null;
    }



    /// <summary>
    /// Runs state logic before physics, so a transition's velocity change (such as approach speed)
    /// is used in the same tick's move.
    /// </summary>
    private void FixedUpdate() {
        _wait_time += Time.deltaTime;
        StateFn();

        // gravity adjustment
        if (StateFn != _STATE_Hanging && StateFn != _STATE_Dropping1) {
            _velocity.y += _gravity * Time.deltaTime;
        }

        if (_velocity.y < _terminal_vy) {
            _velocity.y = _terminal_vy;
        }



        _mover2.Move(_velocity * Time.deltaTime);

        // Grounded slimes have their vertical speed zeroed, so gravity does not build up against
        // the floor.
        if (_mover2.collision_info.below) {
            _velocity.y = 0f;
        }
    }
}
