/*
 * Runs one boar enemy, in three body variants, as a state machine built on a delegate.
 * Initialize_Boar has to run after Awake: it sizes the colliders, loads attack stats, hooks up the
 * looping audio and enters a first state. Until then StateFn is null, so FixedUpdate only applies
 * gravity and movement. Each FixedUpdate advances _wait_time, runs the current StateFn, then
 * applies gravity, knockback momentum and Mover2 movement. _GoToState is the only place StateFn is
 * assigned; it resets the timers, does one-off setup and swaps the state function. Hits, hitbox
 * contact reports, animation string events and ally alerts come in through the public interface
 * methods and push the machine into new states.
 */
using UnityEngine;
using System;

public class BoarLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface, IGaleJumpable
{
    // components
    private BoxCollider2D _platbox;
    /// <summary>
    /// _hitbox_tusks carries the charge attack and _hitbox_hoofs the jump stomp; Awake tells them
    /// apart by the name of the child object each sits on.
    /// </summary>
    private Hitbox _hitbox_tusks;
    private Hitbox _hitbox_hoofs;
    private Hurtbox _hurtbox;
    // machine
    private Action StateFn;
    // script
    private Mover2 _mover2;
    // components
    private Animator _anim;
    private SpriteRenderer _sprite;
    private Transform _transform;
    private LoopingAudioLogic _my_looping_audio;
    // movement
    private Vector3 _velocity;
    /// <summary>
    /// Added to _velocity.y each second. Initialize_Boar resets it to -38, and ReceiveAttackResult
    /// drops it to -48 once the boar is endangered.
    /// </summary>
    private float _gravity = -38f;
    /// <summary>
    /// Falling speed is capped at 15. This cap also lengthens the jump flight time that the JUMP_2
    /// setup divides by.
    /// </summary>
    private float _terminal_vy = -15f;
    /// <summary>
    /// Holds light knockback shoves on top of _velocity.x; FixedUpdate shrinks it by 10 percent per
    /// tick until it is negligible.
    /// </summary>
    private float _momentum_x;
    // ai
    private BOAR_TYPE _type;
    /// <summary>
    /// Set from the instruction string. It selects collider sizes, attack stats, HP, defense and
    /// the animation id offset used in _PlayAnim.
    /// </summary>
    private enum BOAR_TYPE
    {
        NORMAL,
        BABY,
        PLANT
    }
    /// <summary>
    /// Lets _ChooseNextAttack halve the weight of a repeated attack. Its default value IDLE matches
    /// no attack, so the first pick gets no penalty.
    /// </summary>
    private BOAR_STATE _prev_attack;
    private int hp;
    private int max_hp;
    /// <summary>
    /// Becomes true once HP falls to 35 percent or less, and only Initialize_Boar clears it. While
    /// true, wind-ups are shorter, charges faster, gravity stronger and the sprite flashes red.
    /// </summary>
    private bool _endangered;
    /// <summary>
    /// Seconds spent in the current state. _GoToState resets it, sometimes to a negative value so
    /// that the next wait runs longer.
    /// </summary>
    private float _wait_time;
    private int _flash_counter;
    /// <summary>
    /// Scratch counter that _GoToState zeroes. Depending on the state it is a tick counter for
    /// sight checks and dust, a one-shot flag in JUMP_2 and DEFEATED, or a shot index in SHOOT_1.
    /// </summary>
    private int _misc_counter;
    /// <summary>
    /// During CHARGE_2 the x position is sampled every five ticks to detect a stall. A stall sets
    /// _collided_with_wall, which biases the next attack choice toward jumping.
    /// </summary>
    private float _prev_x_pos;
    private bool _collided_with_wall;
    // behavior
    private string _object_code;
    /// <summary>
    /// Handed to the save file when the boar dies. Loot drops only when it is null.
    /// </summary>
    private string _defeated_GIS;
    /// <summary>
    /// X position at initialization. WALKING turns the boar back toward it once it has wandered
    /// more than 12 units away.
    /// </summary>
    private float _origin_x;
    /// <summary>
    /// Chosen for each volley by the shoot animation event. When true, _Fire aims 8.5 units ahead
    /// instead of at the target.
    /// </summary>
    private bool _shoot_forward;
    private bool _is_sniper;
    /// <summary>
    /// Together with _pointless_acts_num, lets _ChooseNextAttack give up and return to IDLE after
    /// repeated choices made with a large height gap to the target.
    /// </summary>
    private bool _can_lose_aggro;
    private int _pointless_acts_num;
    /// <summary>
    /// Makes the next _DebrisAttack throw its rocks on a high arc; _DebrisAttack clears it after
    /// that one use.
    /// </summary>
    private bool _fling_debris_high;
    // ================================================ //
    #region Unity Inherited Methods
    private void Awake()
    {
        _velocity = Vector3.zero;
        _transform = transform;
        _platbox = GetComponent<BoxCollider2D>();
        // The Animator lives on a child object, and the SpriteRenderer is read from that same
        // child.
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _mover2 = GetComponent<Mover2>();
        // Makes this object the client of the child's SpriteEventScript, so the child's sprite
        // events can reach this object's message handlers.
        GetComponentInChildren<SpriteEventScript>().client = this;
        _hurtbox = GetComponentInChildren<Hurtbox>();
        // hitbox
        _hitbox_tusks = GetComponentInChildren<Hitbox>();
        // _hitbox_tusks is only a first guess. In the loop, a child named exactly "Hitbox" becomes
        // the tusks and every other Hitbox child becomes the hoofs, the last one winning if there
        // are several.
        Hitbox[] hitboxes = GetComponentsInChildren<Hitbox>();
        for(int i = 0; i < hitboxes.Length; i++)
        {
            if(hitboxes[i].transform.name == "Hitbox") { _hitbox_tusks = hitboxes[i]; }
            else { _hitbox_hoofs = hitboxes[i]; }
        }
    }
    /// <summary>
    /// Order within a tick: timer, state logic, gravity, movement, ceiling and floor clamp, then
    /// the endangered flash. Velocity that a state sets therefore moves the boar in the same tick.
    /// </summary>
    private void FixedUpdate()
    {
        // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed step length, so timers and
        // motion here advance by one fixed step per call.
        _wait_time += Time.deltaTime;
        // state machine
        if(StateFn != null) { StateFn(); }
        // gravity
        _velocity.y += _gravity * Time.deltaTime;
        // Example: starting from rest at normal gravity, vy reaches the -15 cap after 15/38, about
        // 0.39 s.
        if(_velocity.y < _terminal_vy) { _velocity.y = _terminal_vy; }
        // movement & land on floor
        if(_momentum_x != 0f)
        {
            // Momentum adds to the x step and then decays. A shove of 5 becomes 4.5, then 4.05,
            // and so on, and is cut to zero after about 59 ticks, once it drops below 0.01.
            _mover2.Move(new Vector3(Time.deltaTime * (_velocity.x + _momentum_x), Time.deltaTime * _velocity.y, 0));
            _momentum_x *= 0.9f;
            if(Mathf.Abs(_momentum_x) < 0.01f) { _momentum_x = 0f; }
        }
        else { _mover2.Move(_velocity * Time.deltaTime); }
        // Zeroing vy on contact above or below stops gravity from building speed while the boar
        // stands, so every fall starts from rest.
        if(_mover2.collision_info.above || _mover2.collision_info.below) { _velocity.y = 0; }
        // visuals
        if(_endangered && hp > 0) // check on each loop because _sprite.color can be changed by other code
        {
            _flash_counter++;
            // Because the counter resets only after exceeding 60, a new flash starts every 61
            // ticks while the boar is endangered and alive.
            if(_flash_counter > 60)
            {
                _flash_counter = 0;
                PT2.juicer.J_BCFlashAdvanced(_sprite, false,
                    GL.C_HexToColor("FF8181"), Color.white,
                    0.2f, 4, LeanTweenType.linear, null);
            }  
        }
    }
    #endregion

    #region Public Methods
    // to be called by spawn script instead of Awake()
    // determines EXP, HP, behavior pattern
    public BoarLogic
    Initialize_Boar(string object_code, string defeated_GIS,
                    bool face_right, string instruction, string initial_behavior)
    {
        // First resets everything that an earlier run or the DEFEATED state may have changed:
        // hitboxes off, hurtbox on, gravity, endangered flag, sprite color, collision rule and
        // tag. Variant data is applied after that.
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        _hitbox_tusks.Deactivate();
        _hitbox_hoofs.Deactivate();
        _hurtbox.Activate(true);
        _gravity = -38f; // will change to -48f if endangered
        _endangered = false;
        _fling_debris_high = false;
        _sprite.color = Color.white;
        _prev_x_pos = 0f;
        _collided_with_wall = false;
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_AND_LIFTABLE);
        gameObject.tag = GL.tag_enemy_wall; // wall-pass non-ghost because DEFEATED to GHOST switch
        _pointless_acts_num = 0;
        _can_lose_aggro = false;
        _is_sniper = false;
        // distribute instruction
        if(instruction == "baby")
        {
            _type = BOAR_TYPE.BABY;
            _platbox.size = new Vector2(1.50f, 1.00f);
            _hurtbox.SetColliderSize(new Vector2(1.60f, 1.10f));
            _hitbox_tusks.attack_stats = DB.AT_map["p1_babyboar_charge"];
            _hitbox_hoofs.attack_stats = DB.AT_map["p1_babyboar_stomp"];
            _hitbox_hoofs.SetColliderSize(true, 1.75f, 0.55f, new Vector2(0.125f, 0f));
            _hitbox_tusks.SetColliderSize(true, 0.65f, 0.65f, new Vector2(-0.65f, -0.15f));
            _hurtbox.defense = 0;
            _hurtbox.poise = 1f;
            _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
            //
            _sprite.sortingOrder = 48;
            // Sets both values to 70. With 35 percent as the threshold, this boar becomes
            // endangered at hp 24 or lower (24/70 ≈ 0.343).
            max_hp = hp = 70;
        }
        else if(instruction == "plant")
        {
            _type = BOAR_TYPE.PLANT;
            _platbox.size = new Vector2(2.50f, 1.625f);
            _hurtbox.SetColliderSize(new Vector2(2.6f, 1.725f));
            _hitbox_tusks.attack_stats = DB.AT_map["p1_arboar_charge"];
            _hitbox_hoofs.attack_stats = DB.AT_map["p1_arboar_stomp"];
            _hitbox_hoofs.SetColliderSize(true, 2.75f, 0.75f, new Vector2(0.125f, -0.1f));
            _hitbox_tusks.SetColliderSize(true, 0.6f, 1.5f, new Vector2(-0.35f, -0.175f));
            _hurtbox.defense = 3;
            _hurtbox.poise = 3f;
            _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
            //
            _sprite.sortingOrder = 46;
            // With 200 HP, the endangered threshold is hp 70 or lower.
            max_hp = hp = 200;
        }
        else
        {
            // Any instruction other than "baby" or "plant", including null, gives the normal boar.
            _type = BOAR_TYPE.NORMAL;
            _platbox.size = new Vector2(2.375f, 1.50f);
            _hurtbox.SetColliderSize(new Vector2(2.475f, 1.60f));
            _hitbox_tusks.attack_stats = DB.AT_map["p1_boar_charge"];
            _hitbox_hoofs.attack_stats = DB.AT_map["p1_boar_stomp"];
            _hitbox_hoofs.SetColliderSize(true, 2.6f, 0.75f, new Vector2(0.125f, 0f));
            _hitbox_tusks.SetColliderSize(true, 0.6f, 1.4f, new Vector2(-0.45f, -0.20f));
            _hurtbox.defense = 1;
            _hurtbox.poise = 2.5f;
            _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
            //
            _sprite.sortingOrder = 47;
            // With 160 HP, the endangered threshold is hp 56 or lower.
            max_hp = hp = 160;
        }
        // sound
        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow(_transform);
        _my_looping_audio.SetUp(false, 0, "boar_charge_hoof", true,
                                    1f, 0.95f, 1f, 40f, true);
        // generic setup
        _transform.localScale = face_right ? Vector3.one : GL.flipped_x;
        _origin_x = _transform.position.x;
        // determine initial behavior
        if(initial_behavior != null)
        {
            // A null behavior string falls back to plain IDLE, while an unrecognized non-null
            // string throws. "aggroed" goes through ALERTED, which also queues an ally alert.
            if(initial_behavior == "aggroed") { _GoToState(BOAR_STATE.ALERTED); }
            else if(initial_behavior == "can_lose_aggro") 
            {
                _can_lose_aggro = true;
                _GoToState(BOAR_STATE.IDLE);
            }
            else if(initial_behavior == "sentry") { _GoToState(BOAR_STATE.IDLE_SENTRY); }
            else if(initial_behavior == "sniper")
            {
                _is_sniper = true;
                // SNIPE_INACTIVE and WAIT_SPECIAL leave StateFn null. The boar then does nothing
                // and ignores hits until a wake string event arrives in InformStringEvent.
                _GoToState(BOAR_STATE.SNIPE_INACTIVE);
            }
            else if(initial_behavior == "special")
            {
                _can_lose_aggro = false;
                _GoToState(BOAR_STATE.WAIT_SPECIAL);
            }
            else { throw new System.Exception("unrecognized behavior requrested of Boar. Culprit: " + initial_behavior); }
        }
        else { _GoToState(BOAR_STATE.IDLE); }
        // Returns itself so the caller can chain the call.
        return this;
    }
    #endregion
    // ================================================ //
    #region State Methods
    // a new state is entered via this method
    private enum BOAR_STATE // _GoToState() enum
    {
        /// <summary>
        /// These values only select the setup code in _GoToState and label _prev_attack. The
        /// running behavior is whatever StateFn points to, and the rest of the class identifies the
        /// current state by comparing StateFn with a method.
        /// </summary>
        IDLE, IDLE_SENTRY, GRAZING, WALKING,
        ALERTED, AGGRO_IDLE, JUMP_1, JUMP_2, JUMP_RECOVERY,
        CHARGE_1, CHARGE_2, CHARGE_SLOW, CHARGE_REBOUND,
        WHIP_1,
        SHOOT_1,
        SNIPE_INACTIVE, WAIT_SPECIAL,
        HURT, DEFEATED
    }
    /// <summary>
    /// new_wait_time lets a caller start the timer below zero to stretch the next wait; ALERTED
    /// ignores it and uses -0.5. Cases that leave velocity alone keep the caller's value: HURT and
    /// DEFEATED keep the knockback set just before the call, and CHARGE_SLOW keeps the charge
    /// speed.
    /// </summary>
    private void _GoToState(BOAR_STATE new_state, float new_wait_time = 0f)
    {
        _wait_time = new_wait_time;
        _misc_counter = 0;
        switch(new_state)
        {
            // Dormant states: no state function runs, so only gravity acts and ReceiveAttackResult
            // ignores hits.
            case BOAR_STATE.SNIPE_INACTIVE:
            case BOAR_STATE.WAIT_SPECIAL:
                _velocity.x = 0;
                _PlayAnim(0);
                StateFn = null;
                break;
            case BOAR_STATE.IDLE_SENTRY:
                _velocity.x = 0;
                _PlayAnim(0);
                StateFn = _STATE_IdleSentry;
                break;
            case BOAR_STATE.IDLE:
                _velocity.x = 0;
                _PlayAnim(0);
                StateFn = _STATE_Idle;
                break;
            case BOAR_STATE.GRAZING:
                _velocity.x = 0;
                _PlayAnim(1);
                StateFn = _STATE_Grazing;
                break;
            case BOAR_STATE.WALKING:
                // determine which direction to walk in
                bool facing_right;
                // Leash rule: beyond 12 units from the spawn x the boar heads back toward it,
                // otherwise it picks a side at random. Example: origin 0 and x 13 give
                // facing_right false.
                if(Mathf.Abs(_transform.position.x - _origin_x) > 12f) { facing_right = (_transform.position.x < _origin_x); }
                else { facing_right = UnityEngine.Random.value < 0.5f; }
                //
                _velocity.x = 0f;
                // If the new side matches the current facing, _misc_counter starts at 50 so
                // walking begins immediately. A turn-around keeps the counter at 0, plays a wobble
                // and waits 50 ticks before the hoof lift.
                if((facing_right && _transform.localScale.x > 0f) || (!facing_right && _transform.localScale.x < 0f))
                {
                    _misc_counter = 50;
                    _PlayAnim(2); // lift hoof
                }
                else
                {
                    PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.075f, 2, LeanTweenType.linear);
                    _PlayAnim(0);
                }
                // The new facing is applied only after the comparison above, because that
                // comparison needs the old scale.
                _transform.localScale = facing_right ? Vector3.one : GL.flipped_x;
                StateFn = _STATE_Walking;
                break;
            case BOAR_STATE.ALERTED:
                // inform other alert-able nearby enemies
                LeanTween.delayedCall(PT2.OBJ_CLR_ON_LVL_LOAD, 1f, _SendOutAlerts);
                // alert animation
                PT2.item_gen.DisplaySymbol(_transform.position + Vector3.up, DamageNumberLogic.SYMBOL.EXCLAMATION,
                                           DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);
                PT2.sound_g.PlayCommonSfx(199, _transform.position, 1f, 0.5f, 1f);
                _PlayAnim(0);
                // A small hop with vx 0. A timer start of -0.5 makes _STATE_AggroIdle choose the
                // first attack after 1.5 s, and the ally alert is queued 1 s after entry.
                _velocity = new Vector3(0, 5f, 0);
                _wait_time = -0.5f;
                StateFn = _STATE_AggroIdle;
                break;
            case BOAR_STATE.AGGRO_IDLE:
                _velocity.x = 0f;
                _PlayAnim(0);
                StateFn = _STATE_AggroIdle;
                break;
            case BOAR_STATE.JUMP_1:
                // The baby variant uses a higher pitch here, as it does in the other attack
                // sounds.
                PT2.sound_g.PlayUncommonSfx("boar_snort", _transform.position, 1f, 0.7f, _type == BOAR_TYPE.BABY ? 1.1f : 0.85f);
                _velocity.x = 0f;
                _PlayAnim(6);
                StateFn = _STATE_Jump1;
                break;
            case BOAR_STATE.JUMP_2:
                _FacePlayer();
                PT2.sound_g.PlayUncommonSfx("heavy_jump", _transform.position, 1f, 0.8f, _type == BOAR_TYPE.BABY ? 1.1f : 0.9f);
                if(_type == BOAR_TYPE.PLANT) { PT2.camera_control.ActionKick(new Vector2(0, 0.25f), 0.75f); }
                _PlayAnim(7);
                // Horizontal speed is the target's x offset divided by roughly the flight time
                // back to take-off height. Rising at 20 against gravity 38, then falling capped at
                // 15, takes about 1.06 s; at gravity 48 it takes about 0.84 s. Example: a target 6
                // units right, not endangered, gives vx ≈ 5.66. Offsets beyond about 10.6 units
                // clamp to 10.
                _velocity.y = 20f;
                if(_endangered)
                {
                    _velocity.x = (PT2.gale_script.GetTransform().position.x - _transform.position.x) / 0.84f;
                    _velocity.x = Mathf.Clamp(_velocity.x, -10f, 10f);
                }
                else
                {
                    _velocity.x = (PT2.gale_script.GetTransform().position.x - _transform.position.x) / 1.06f;
                    _velocity.x = Mathf.Clamp(_velocity.x, -10f, 10f);
                }
                StateFn = _STATE_Jump2;
                break;
            case BOAR_STATE.JUMP_RECOVERY:
                _velocity.x = 0f;
                _hitbox_hoofs.Deactivate(); // turn off attack after ground impact
                PT2.sound_g.PlayUncommonSfx("heavy_stomp", _transform.position, 1f, 0.6f, (_type == BOAR_TYPE.BABY ? 1f : 0.8f));
                PT2.camera_control.ActionShake(0.25f, 0.0625f, 2);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 7,
                                                Vector2.one, DIRECTION.UP, "7f5c44", false);
                _PlayAnim(9);
                // debris
                if(_type == BOAR_TYPE.BABY)
                {
                    // The baby variant only raises dust. The other variants also throw rock
                    // projectiles below.
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                                    new Vector3(_transform.position.x - 0.75f, _transform.position.y - 0.875f, 0f),
                                                    -1, 0.7f * Vector2.one, DIRECTION.LEFT, "8c6239", false);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                                    new Vector3(_transform.position.x + 0.75f, _transform.position.y - 0.875f, 0f),
                                                    -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "8c6239", false);
                }
                else
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                                    new Vector3(_transform.position.x - 1.25f, _transform.position.y - 0.875f, 0f),
                                                    -1, 0.7f * Vector2.one, DIRECTION.LEFT, "8c6239", false);
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                                    new Vector3(_transform.position.x + 1.25f, _transform.position.y - 0.875f, 0f),
                                                    -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "8c6239", false);
                    
                    // When endangered, one high volley is thrown now and another is queued with a
                    // 0.10 delay. _DebrisAttack clears _fling_debris_high after its first use, so
                    // the queued volley flies low.
                    if(_endangered)
                    {
                        _fling_debris_high = true;
                        _DebrisAttack();
                        LeanTween.SafeDelayedCall(0.10f, _DebrisAttack);
                    }
                    else { _DebrisAttack(); }
                }
                // A brief 2 by 2 box one unit below the boar, using the wind attack stats, lands
                // together with the stomp.
                PT2.item_gen.BorrowHitbox(0.1f, false, _transform.position + new Vector3(0, -1f, 0),
                                          new Vector2(2f, 2f),
                                          DB.AT_map["p1_boar_wind"]);
                StateFn = _STATE_JumpRecovery;
                break;
            case BOAR_STATE.CHARGE_1:
                _velocity.x = 0f;
                // Aims at the target when the wind-up starts. _STATE_Charge1 re-aims every 15
                // ticks, and CHARGE_2 aims once more at launch.
                _FacePlayer();
                _PlayAnim(3);
                PT2.sound_g.PlayUncommonSfx("boar_prepare_charge", _transform.position, 1f, 0.7f, (_type == BOAR_TYPE.BABY ? 1.1f : 0.85f));
                StateFn = _STATE_Charge1;
                break;
            case BOAR_STATE.CHARGE_2:
                _FacePlayer();
                _my_looping_audio.Play();
                _PlayAnim(4);
                // The knockback angle mirrors with facing: 55 when running right, 125 when running
                // left. Speed is 11, or 18 when endangered.
                if(_transform.localScale.x > 0f)
                {
                    _hitbox_tusks.attack_stats.knock_back_angle = 55;
                    _velocity.x = (_endangered ? 18f : 11f);
                }
                else
                {
                    _hitbox_tusks.attack_stats.knock_back_angle = 125;
                    _velocity.x = (_endangered ? -18f : -11f);
                }
                // Sets the baseline for the stall check in _STATE_Charge2 and clears the wall
                // flag, so only a stall during this charge counts.
                _prev_x_pos = _transform.position.x;
                _collided_with_wall = false;
                _hitbox_tusks.Activate(10f);
                _hitbox_tusks.DoNotHarmLayer(GL.num_layer_GROUND); // takes effect after collision so that they can push through without knockback issue
                StateFn = _STATE_Charge2;
                break;
            case BOAR_STATE.CHARGE_SLOW:
                // The slide keeps the charge velocity; _STATE_Charge3 bleeds it off with ground
                // friction.
                PT2.sound_g.PlayUncommonSfx("boar_slide", _transform.position, 1f, 0.8f, (_type == BOAR_TYPE.BABY ? 1f : 0.8f));
                _my_looping_audio.Stop();
                _hitbox_tusks.Deactivate();
                _PlayAnim(6);
                StateFn = _STATE_Charge3;
                break;
            case BOAR_STATE.CHARGE_REBOUND:
                _my_looping_audio.Stop();
                _hitbox_tusks.Deactivate();
                PT2.sound_g.PlayUncommonSfx("boar_rebound", _transform.position, 1f, 0.6f, (_type == BOAR_TYPE.BABY ? 1f : 0.8f));
                _PlayAnim(5);
                _velocity.x = 0f;
                StateFn = _STATE_ChargeRebound;
                break;
            case BOAR_STATE.WHIP_1:
                PT2.sound_g.PlayUncommonSfx("boar_snort", _transform.position, 1f, 0.7f, (_type == BOAR_TYPE.BABY ? 1.1f : 0.85f));
                _velocity.x = 0f;
                _FacePlayer();
                _PlayAnim(12);
                StateFn = _STATE_Whip1;
                break;
            case BOAR_STATE.SHOOT_1:
                PT2.sound_g.PlayUncommonSfx("arboar_shoot_prep", _transform.position, 1f, 0.7f, (_type == BOAR_TYPE.BABY ? 1.1f : 0.85f));
                _velocity.x = 0f;
                _PlayAnim(13);
                _FacePlayer();
                StateFn = _STATE_Shoot1;
                break;
            // DEFEATED and HURT share the shutdown of the looping sound and both hitboxes.
            case BOAR_STATE.DEFEATED:
            case BOAR_STATE.HURT:
                _my_looping_audio.Stop();
                _hitbox_tusks.Deactivate();
                _hitbox_hoofs.Deactivate();
                if(new_state == BOAR_STATE.HURT)
                {
                    _PlayAnim(10);
                    StateFn = _STATE_Hurt;
                }
                else // == DEFEATED
                {
                    // The ghost collision rule and tag stay in place until Initialize_Boar
                    // restores the ground rule and wall tag.
                    _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
                    gameObject.tag = GL.tag_enemy_ghost;
                    PT2.sound_g.PlayUncommonSfx((_type == BOAR_TYPE.BABY ? "baby_boar_death" : "boar_death"),
                                                _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
                    _PlayAnim(11);
                    StateFn = _STATE_Defeated;
                }
                break;
        }
    }
    // ================================================ //
    #region State Functions
    private void _STATE_IdleSentry()
    {
        // A sentry never wanders: every tenth tick it checks its sight box and otherwise holds
        // still.
        _misc_counter++;
        if(_misc_counter % 10 == 0 && _SpotPlayer())
        {
            _GoToState(BOAR_STATE.ALERTED);
            return;
        }
    }
    private void _STATE_Idle()
    {
        _misc_counter++;
        if(_misc_counter % 10 == 0 && _SpotPlayer())
        {
            _GoToState(BOAR_STATE.ALERTED);
            return;
        }
        else if(_wait_time > 2f)
        {
            // After 2 s of idling, 60 percent of rolls start grazing and 40 percent start walking.
            // Grazing returns to IDLE after about 3.14 s, so idling and grazing alternate until a
            // walk is rolled.
            if(UnityEngine.Random.value < 0.60f) { _GoToState(BOAR_STATE.GRAZING); }
            else { _GoToState(BOAR_STATE.WALKING); }
        }
    }
    private void _STATE_Grazing()
    {
        _misc_counter++;
        if(_misc_counter % 10 == 0 && _SpotPlayer())
        {
            _GoToState(BOAR_STATE.ALERTED);
            return;
        }
        else if(_wait_time > 3.143f) { _GoToState(BOAR_STATE.IDLE); }
    }
    private void _STATE_Walking()
    {
        // special end-of-delay animation
        if(_misc_counter >= 50)
        {
            // At exactly 50 the hoof-lift animation plays. From 51 on, vx moves 0.1 per tick
            // toward 4 in the facing direction, reaching full speed after 40 ticks.
            if(_misc_counter == 50)
            {
                _PlayAnim(2);
            }
            else
            {
                if(_transform.localScale.x > 0f) { _velocity.x = Mathf.MoveTowards(_velocity.x, 4f, 0.1f); }
                else { _velocity.x = Mathf.MoveTowards(_velocity.x, -4f, 0.1f); }
            }
        }
        // check to start aggro
        _misc_counter++;
        // Sight is checked when the counter is a multiple of ten. When the walk starts at 50, the
        // first check therefore comes at 60, ten ticks in.
        if(_misc_counter % 10 == 0 && _SpotPlayer())
        {
            _GoToState(BOAR_STATE.ALERTED);
            return;
        }
        // ending
        if(_wait_time > 3f) { _GoToState(BOAR_STATE.IDLE); }
    }
    /// <summary>
    /// Also handles ALERTED. After the alert hop's -0.5 start the first choice comes 1.5 s in, and
    /// a rebound's negative start delays it longer.
    /// </summary>
    private void _STATE_AggroIdle()
    {
        // wait a second
        if(_wait_time > 1f) { _ChooseNextAttack(); }
    }

    // -------------------------------------- //

    private void _STATE_Jump1()
    {
        _misc_counter++;

        // Keeps facing the target every 11th tick during the wind-up, which lasts 0.5 s when
        // endangered and 1 s otherwise.
        if(_misc_counter % 11 == 0) { _FacePlayer(); }
        
        // wait
        if(_endangered)
        {
            if(_wait_time > 0.5f) { _GoToState(BOAR_STATE.JUMP_2); }
        }
        else
        {
            if(_wait_time > 1f) { _GoToState(BOAR_STATE.JUMP_2); }
        }
    }
    private void _STATE_Jump2()
    {
        // Here _misc_counter is a one-shot flag: once vy turns negative, the falling animation
        // plays and the hoof hitbox is armed, only once per jump.
        if(_misc_counter == 0 && _velocity.y < 0)
        {
            _PlayAnim(8);
            _misc_counter = 1;
            _hitbox_hoofs.Activate(3f);
        }

        if(_mover2.collision_info.below) { _GoToState(BOAR_STATE.JUMP_RECOVERY); }
    }
    private void _STATE_JumpRecovery()
    {
        // AGGRO_IDLE resets the timer, so the override has to come after _GoToState. Starting it
        // at 0.35 leaves 0.65 s of its 1 s wait; 0.65 leaves 0.35 s when endangered.
        if(_wait_time > 0.50f)
        {
            _GoToState(BOAR_STATE.AGGRO_IDLE);
            if(_endangered) { _wait_time = 0.65f; }
            else { _wait_time = 0.35f; }
        }
    }

    // -------------------------------------- //

    private void _STATE_Shoot1()
    {
        // The shoot animation event fires the first spore with the counter at 0 and then sets it
        // to 1. The next two ticks fire the left-offset and right-offset spores, leaving the
        // counter at 3 so nothing more fires. If that event never arrives, no spore is fired.
        if(_misc_counter == 1 || _misc_counter == 2)
        {
            _Fire();
            _misc_counter++;
        }

        // The attack lasts 2.25 s no matter when the volley went out.
        if(_wait_time > 2.25f) { _GoToState(BOAR_STATE.AGGRO_IDLE); }
    }

    // -------------------------------------- //

    private void _STATE_Whip1()
    {
        // The whip damage itself comes from the whip_attack string event; this state only times
        // out after 1.6 s.
        if(_wait_time > 1.60f) { _GoToState(BOAR_STATE.AGGRO_IDLE); }
    }
    
    // -------------------------------------- //

    private void _STATE_Charge1()
    {
        // in case the player swoops in front halfway
        _misc_counter++;
        // The counter reaches 15, re-aims and resets, so the facing is refreshed every 15 ticks.
        if(_misc_counter > 14)
        {
            _FacePlayer();
            _misc_counter = 0;
        }

        // wait for a bit
        if(_endangered)
        {
            // The wind-up lasts 1.6 s, halved to 0.8 s when endangered.
            if(_wait_time > 0.8f) { _GoToState(BOAR_STATE.CHARGE_2); }
        }
        else
        {
            if(_wait_time > 1.6f) { _GoToState(BOAR_STATE.CHARGE_2); }
        }
    }
    private void _STATE_Charge2()
    {
        // The counter runs 1 to 5 and resets at 5, so each counter-matched branch below runs once
        // per five ticks. The charge turns into a slide when the timer passes 4 s.
        _misc_counter++;

        // skewed, before misc
        if(_misc_counter == 2 && _velocity.x > 0f)
        {
            // When running right but already past the target (on count 2), or running left and
            // past it (on count 3), 0.2 s is added to the timer. Each such cycle brings the 4 s
            // cutoff closer, so an overshooting charge ends sooner.
            if(_transform.position.x > PT2.gale_script.GetTransform().position.x) { _wait_time += 0.20f; }
        }
        if(_misc_counter == 3 && _velocity.x < 0f)
        {
            if(_transform.position.x < PT2.gale_script.GetTransform().position.x) { _wait_time += 0.20f; }
        }

        // Every fifth tick: dust is kicked up behind the boar, and x is compared with the sample
        // taken five ticks earlier.
        if(_misc_counter > 4)
        {
            _misc_counter = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                            new Vector3(_transform.position.x + (-0.50f + UnityEngine.Random.value), (_transform.position.y - 0.75f), 0f),
                                            -1, 0.8f * Vector2.one, (_transform.localScale.x > 0f ? DIRECTION.LEFT : DIRECTION.RIGHT), "8c6239", false);
            // Moving less than 0.1 in five ticks counts as hitting a wall. The boar rebounds, and
            // the flag makes _ChooseNextAttack halve the charge weight and double the jump weight.
            if(Mathf.Abs(_prev_x_pos - _transform.position.x) < 0.1f)
            {
                _GoToState(BOAR_STATE.CHARGE_REBOUND);
                _collided_with_wall = true;
                return;
            }
            _prev_x_pos = _transform.position.x;
        }

        // duration
        if(_wait_time > 4.0f) { _GoToState(BOAR_STATE.CHARGE_SLOW); }
    }
    private void _STATE_Charge3()
    {
        // Dust appears only while the boar is still faster than 3.
        if(Mathf.Abs(_velocity.x) > 3f)
        {
            _misc_counter++;
            if(_misc_counter > 4)
            {
                _misc_counter = 0;
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, 
                                                new Vector3(_transform.position.x + (-0.50f + UnityEngine.Random.value), (_transform.position.y - 0.75f), 0f),
                                                -1, 0.7f * Vector2.one, (_transform.localScale.x > 0f ? DIRECTION.LEFT : DIRECTION.RIGHT), "8c6239", false);
            }
        }

        // Friction of 5 percent per grounded tick. A speed of 11 drops below 3 after about 26
        // ticks; 18 takes about 35.
        if(_mover2.collision_info.below) { _velocity.x *= 0.95f; }

        if(_wait_time > 1.20f)
        {
            _GoToState(BOAR_STATE.AGGRO_IDLE);
        }
    }
    private void _STATE_ChargeRebound()
    {
        if(_wait_time > 1.429f)
        {
            // After the 1.43 s recoil, AGGRO_IDLE starts at -1, or -0.5 when endangered, so the
            // next attack comes 2 s (or 1.5 s) later.
            _GoToState(BOAR_STATE.AGGRO_IDLE, _endangered ? -0.5f : -1f);   
        }
    }

    // -------------------------------------- //

    private void _STATE_Hurt()
    {
        // Friction is 15 percent per grounded tick. ReceiveAttackResult sets the timer to -1 after
        // entering HURT, so recovery needs 1.1 s and ground contact.
        if(_mover2.collision_info.below) { _velocity.x *= 0.85f; }
        if(_wait_time > 0.1f && _mover2.collision_info.below) { _GoToState(BOAR_STATE.AGGRO_IDLE); }
    }

    // -------------------------------------- //
    
    private void _STATE_Defeated()
    {
        // Friction slows the body on the ground. The first landing after 0.1 s plays a single thud
        // with dust, and _misc_counter marks it done.
        if(_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;

            if(_misc_counter == 0 && _wait_time > 0.1f)
            {
                _misc_counter = 1;
                PT2.camera_control.ActionShake(0.25f, 0.03125f, 2);
                PT2.sound_g.PlayCommonSfx(139, _transform.position, 1f, 0.6f, (_type == BOAR_TYPE.BABY ? 0.9f : 0.6f));
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                                new Vector3(_transform.position.x - 0.75f, _transform.position.y - 0.875f, 0f),
                                                -1, 0.7f * Vector2.one, DIRECTION.LEFT, "8c6239", false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                                new Vector3(_transform.position.x + 0.75f, _transform.position.y - 0.875f, 0f),
                                                -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "8c6239", false);
            }
        }
        
        // From 6 s the body shrinks toward 0.4 by 0.004 per tick, keeping the sign of its facing,
        // and moves 0.6 percent of the way toward black each tick. From scale 1 the shrink takes
        // 150 ticks.
        if(_wait_time > 6f)
        {
            float dim = Mathf.MoveTowards(_transform.localScale.y, 0.4f, 0.004f);
            if(_transform.localScale.x > 0f) { _transform.localScale = new Vector3(dim, dim, 1f); }
            else { _transform.localScale = new Vector3(-dim, dim, 1f); }
            _sprite.color = Color.Lerp(_sprite.color, Color.black, 0.006f);
        }

        // At 8 s: a final puff and sound, the looping sound is released, the save-file call runs
        // even when _defeated_GIS is null, loot is dropped by variant only when _defeated_GIS is
        // null, and then gameObject.Recycle is called.
        if(_wait_time > 8f)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 5,
                                            Vector2.one, DIRECTION.UP, "9e578d", false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 6,
                                            Vector2.one, DIRECTION.UP, "6e579e", false);
            PT2.sound_g.PlayCommonSfx(101, _transform.position, 1f, 0.7f, GL.M_RandomPitch(1f, 0.1f));
            _my_looping_audio.Release();
            _my_looping_audio = null;
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
            if(_defeated_GIS == null)
            {
                if(_type == BOAR_TYPE.BABY) { PT2.item_gen.DropLoot(_transform.position, "P1_BABYBOAR", true); }
                else if(_type == BOAR_TYPE.NORMAL) { PT2.item_gen.DropLoot(_transform.position, "P1_BOAR", true); }
                else { PT2.item_gen.DropLoot(_transform.position, "P1_PLANTBOAR", true); }
            }
            gameObject.Recycle();
        }
    }
    #endregion
    #region Helper Methods
    /// <summary>
    /// Weighted random choice: each attack gets a score, and one random point in the summed score
    /// picks the band it lands in. Example: a normal boar 8 units away after a jump has jump
    /// 70+60=130, halved to 65, charge 100, whip and shoot 0, total 165. A roll of 0.5 gives 82.5,
    /// which is past 65 but within 165, so it charges.
    /// </summary>
    private void _ChooseNextAttack()
    {
        // variables
        float jump_1_score = 70f;
        float charge_1_score = 100f;
        float whip_score = 0f;
        float shoot_score = 0f;
        // 
        Vector3 player_pos = PT2.gale_script.GetTransform().position;
        float delta_x = Mathf.Abs(_transform.position.x - player_pos.x);
        float delta_y = Mathf.Abs(_transform.position.y - player_pos.y);

        // SNIPE MODE
        if(_is_sniper)
        {
            // Snipers skip scoring and always shoot, so a sniper loops between SHOOT_1 and
            // AGGRO_IDLE.
            _prev_attack = BOAR_STATE.SHOOT_1;
            _GoToState(BOAR_STATE.SHOOT_1);
            return;
        }

        // adjust
        if(_can_lose_aggro)
        {
            // A vertical gap over 9 counts as a pointless act, and any other choice removes one,
            // never going below zero. The fifth net count resets to zero and drops the boar back
            // to IDLE. Example: five choices in a row with a gap of 10 end aggro on the fifth.
            if(delta_y > 9f)
            {
                _pointless_acts_num++;
                if(_pointless_acts_num > 4)
                {
                    _pointless_acts_num = 0;
                    _GoToState(BOAR_STATE.IDLE);
                    return;
                }
            }
            else
            {
                _pointless_acts_num--;
                if(_pointless_acts_num < 0) { _pointless_acts_num = 0; }
            }             
        }
        
        // Within 10 units horizontally the jump weight becomes 130, against 100 for the charge.
        if(delta_x < 10f) { jump_1_score += 60f; }
        
        // Only the plant boar gets whip and shoot weight. Whip is 220 under 5 units and 20
        // otherwise; shoot rises with distance through 40, 100, 160 and 220. Example: at 4 units
        // the weights are jump 130, charge 100, whip 220, shoot 40.
        if(_type == BOAR_TYPE.PLANT)
        {
            whip_score = 20f;
            if(delta_x < 5f) { whip_score += 200f; }
        
            shoot_score = 40f;
            if(delta_x > 10f) { shoot_score += 180f; }
            else if(delta_x > 7.5f) { shoot_score += 120f; }
            else if(delta_x > 5f) { shoot_score += 60f; }
        }
        
        // A stalled charge counts once: charge weight halves and jump weight doubles for this
        // choice only.
        if(_collided_with_wall)
        {
            _collided_with_wall = false;
            charge_1_score *= 0.50f;
            jump_1_score *= 2f;
        }
        
        // prevent two of the same in a row
        if(_prev_attack == BOAR_STATE.JUMP_1) { jump_1_score *= 0.50f; }
        else if(_prev_attack == BOAR_STATE.CHARGE_1) { charge_1_score *= 0.50f; }
        else if(_prev_attack == BOAR_STATE.WHIP_1) { whip_score *= 0.50f; }
        else if(_prev_attack == BOAR_STATE.SHOOT_1) { shoot_score *= 0.50f; }

        // score
        float total_score = (jump_1_score + charge_1_score + whip_score + shoot_score) * UnityEngine.Random.value;
        // Bands are tested in the order jump, charge, whip, shoot, and a band with zero weight is
        // empty, so it can never be picked. A roll of exactly 0 always picks the jump.
        if(total_score <= jump_1_score)
        {
            _prev_attack = BOAR_STATE.JUMP_1;
            _GoToState(BOAR_STATE.JUMP_1);
        }
        else if(total_score <= jump_1_score + charge_1_score)
        {
            _prev_attack = BOAR_STATE.CHARGE_1;
            _GoToState(BOAR_STATE.CHARGE_1);
        }
        else if(total_score <= jump_1_score + charge_1_score + whip_score)
        {
            _prev_attack = BOAR_STATE.WHIP_1;
            _GoToState(BOAR_STATE.WHIP_1);
        }
        else
        {
            _prev_attack = BOAR_STATE.SHOOT_1;
            _GoToState(BOAR_STATE.SHOOT_1);
        }
    }
    /// <summary>
    /// Returns true when a collider on the player mask lies in a 12 by 10 sight box cast toward the
    /// side the boar faces.
    /// </summary>
    private bool _SpotPlayer()
    {
        Collider2D col_ = GL.E_SightBox(   _transform.position, new Vector2(12f, 10f),
                                            _transform.localScale.x > 0f ? DIRECTION.RIGHT : DIRECTION.LEFT,
                                            GL.mask_PLAYER);
        if(col_) { return true; }
        return false;
    }
    /// <summary>
    /// Launches from 1 unit ahead and 1.5 up. The arc is aimed at the target or at a spot 8.5 units
    /// ahead, shifted 4 left for shot 1 and 4 right for shot 2. The remaining SetMovement arguments
    /// mirror with the sign of vel.x.
    /// </summary>
    private void _Fire()
    {
        if(_is_sniper) { _SnipeFire(); return; }

        // normal fire attack
        Vector3 launch_point = new Vector3(_transform.position.x + (_transform.localScale.x > 0f ? 1f : -1f), _transform.position.y + 1.5f);
        ProjectileLogic spore_ = PT2.item_gen.SummonProjectile(launch_point);  
        spore_.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_ARBOAR_SPORE);
        // The same gravity goes to the arc solver and to the projectile, so the flight follows the
        // computed arc.
        float GRAV = -25f;
        
        // shoot spreads left and right on consec misc counts
        Vector3 target_pos = _shoot_forward ?
                        new Vector3(_transform.position.x + (_transform.localScale.x > 0f ? 8.5f : -8.5f),
                                    _transform.position.y,
                                    0f)
                                    : PT2.gale_script.GetTransform().position;
        Vector3 alt_target_pos;
        if(_misc_counter == 1)
        {
            alt_target_pos = new Vector3(target_pos.x - 4f, target_pos.y, 0f);
        }
        else if(_misc_counter == 2)
        {
            alt_target_pos = new Vector3(target_pos.x + 4f, target_pos.y, 0f);
        }
        else { alt_target_pos = target_pos; }
        //
        Vector2 vel = GL.M_CalculateProjectileArcVelocity(launch_point, alt_target_pos, 7.5f, GRAV);
        spore_.SetMovement( ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN,
                            vel,
                            vel.x > 0f ? 70f : 110f, 0f, GRAV,
                            vel.x > 0f,
                            vel.x > 0f ? -15f : 15f,
                            0f);
    }
    /// <summary>
    /// Spawns 20 units above the target and 2 to 6 units to its left. It then flies straight at the
    /// target, or 4 units left or right of it for shots 1 and 2, at a speed between 22 and 30.
    /// </summary>
    private void _SnipeFire()
    {
        Vector3 player_pos = PT2.gale_script.GetTransform().position;
        Vector3 launch_point = new Vector3(player_pos.x - 2f - 4f * UnityEngine.Random.value, player_pos.y + 20f, 0f);
        ProjectileLogic spore_ = PT2.item_gen.SummonProjectile(launch_point);  
        spore_.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_ARBOAR_SPORE);
        
        Vector3 target_pos;
        if(_misc_counter == 1) { target_pos = new Vector3(player_pos.x - 4f, player_pos.y, 0f); }
        else if(_misc_counter == 2) { target_pos = new Vector3(player_pos.x + 4f, player_pos.y, 0f); }
        else { target_pos = player_pos; }
        
        float angle = GL.M_Vector2ToAngle(target_pos - launch_point);

        spore_.SetMovement( ProjectileLogic.PROJECTILE_MOVE.STRAIGHT,
                            GL.M_AngleToVector2(angle, 22f + 8f*UnityEngine.Random.value),
                            angle, angle, 0f, true, 0f, 0f);
    }
    /// <summary>
    /// Static, so it needs no boar instance: it throws a splinter from the given origin with a
    /// fixed velocity of 8 sideways and 5 up, under gravity -25.
    /// </summary>
    public static void FireSporeSplinter(Vector3 origin, bool going_right)
    {
        ProjectileLogic spore_ = PT2.item_gen.SummonProjectile(origin);  
        spore_.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_ARBOAR_SPLINT);
        float GRAV = -25f;
        Vector2 vel = new Vector2(going_right ? 8f : -8f, 5f);
        spore_.SetMovement( ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN,
                            vel,
                            vel.x > 0f ? 70f : 110f,
                            0f, GRAV,
                            vel.x > 0f,
                            vel.x > 0f ? -15f : 15f,
                            0f);
    }
    private void _FacePlayer()
    {
        // Facing is binary, and a target at exactly the same x counts as being on the left.
        _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
    }
    /// <summary>
    /// Animator ids are offset by variant: normal uses the id, baby 20 plus the id, plant 40 plus
    /// the id. Example: jump wind-up id 6 becomes 26 on a baby.
    /// </summary>
    private void _PlayAnim(int anim_id)
    {
        if(_type == BOAR_TYPE.NORMAL)
        {
            _anim.SetInteger(GL.anim, anim_id);
        }
        else if(_type == BOAR_TYPE.BABY)
        {
            _anim.SetInteger(GL.anim, 20 + anim_id);
        }
        else
        {
            _anim.SetInteger(GL.anim, 40 + anim_id);
        }
    }
    #endregion
    #endregion
    // ================================================ //
    // ================================================ //
    #region External Relations
    // as the charger rushes, it may collide with walls or bounce off other objects
    // detect these things here and adjust destination as nescessary
    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Acts only during CHARGE_2: a tusk contact reported on the hurtbox or liftable layer ends
        // the charge in a rebound. This path does not set _collided_with_wall, so only stalls bias
        // the next choice.
        if(StateFn == _STATE_Charge2)
        {
            if(attack_result.collided_layer_mask == GL.mask_HURTBOX ||
               attack_result.collided_layer_mask == GL.mask_LIFTABLE)
            {
                _GoToState(BOAR_STATE.CHARGE_REBOUND);
            }
        }
    }

    #region ANIMATION EVENTS
    // animation events
    public void InformStringEvent(string message)
    {
        // String messages timed by animation arrive here; unrecognized strings are ignored.
        switch(message)
        {
            case "play_idle": _PlayAnim(0); break;
            // sfx
            case "hoof_smoke":
                PT2.sound_g.PlayUncommonSfx("crow_flap", _transform.position, 1f, 0.5f,  GL.M_RandomPitch(1f, 0.1f));
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                                new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0f),
                                                -1, 0.5f * Vector2.one, _transform.localScale.x > 0f ? DIRECTION.LEFT : DIRECTION.RIGHT,
                                                "8c6239", false);
                break;
            case "body_shake":
                PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.03125f, LeanTweenType.linear);
                break;
            case "body_shake_small":
                PT2.juicer.J_ShakeZero(_sprite.transform, 0.25f, 0.03125f, LeanTweenType.linear);
                break;
            case "boar_fall":
                PT2.camera_control.ActionShake(0.25f, 0.0625f, 2);
                PT2.sound_g.PlayCommonSfx(139, _transform.position, 1f, 0.6f, 0.6f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 7,
                                                Vector2.one, DIRECTION.UP, "7f5c44", false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                                new Vector3(_transform.position.x - 1.25f, _transform.position.y - 0.875f, 0f),
                                                -1, 0.7f * Vector2.one, DIRECTION.LEFT, "8c6239", false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                                new Vector3(_transform.position.x + 1.25f, _transform.position.y - 0.875f, 0f),
                                                -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "8c6239", false);
                break;
            case "whip_sfx":
                PT2.sound_g.PlayUncommonSfx("slime_boss_whip", _transform.position, 1f, 0.35f, GL.M_RandomPitch(1f, 0.1f));
                break;
            //
            case "whip_attack":
                // Smoke puffs appear at 32, 64 and 96 percent of a 5-unit line. The damage box is
                // 4.8125 wide and centered 2.40625 ahead, so it spans from the boar's x to 4.8125
                // in front, with the knockback angle mirrored by facing.
                Vector3 whip_end_pos = new Vector3(_transform.position.x + (_transform.localScale.x < 0 ? -5f : 5f), _transform.position.y, 0f);
                
                for(int i = 1; i < 4; i++)
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                                    Vector3.Lerp(_transform.position, whip_end_pos, i * 0.32f),
                                                    1, Vector2.one, DIRECTION.UP, null, false); // smokes
                }

                Hitbox.AttackStat stats = DB.AT_map["p1_arboar_whip"];
                stats.knock_back_angle = _transform.localScale.x > 0f ? 45f : 135f;
                PT2.item_gen.BorrowHitbox(0.1f, true, new Vector3(_transform.position.x + (_transform.localScale.x > 0f ? 2.40625f : -2.40625f), _transform.position.y - 0.325f, 0f),
                                          new Vector2(4.8125f, 0.75f), stats, _transform);
                break;
            case "shoot":
                Vector3 fire_pos = new Vector3(_transform.position.x + (_transform.localScale.x > 0f ? 1f : -1f), _transform.position.y + 1.5f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, fire_pos, 0,
                    new Vector2(_transform.localScale.x > 0f ? 1f : -1f, 1f), DIRECTION.UP, "f7941d", false);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, fire_pos, 1,
                    new Vector2(0.7f, 0.7f), DIRECTION.UP, GL.white_color, false);
                // If the target is behind the side the boar faces, the volley always goes forward;
                // otherwise it goes forward 40 percent of the time. The launch sound is pitched
                // higher for forward shots.
                if(_transform.localScale.x > 0f)
                {
                    if(PT2.gale_script.GetTransform().position.x < _transform.position.x) { _shoot_forward = true; }
                    else { _shoot_forward = UnityEngine.Random.value < 0.40f; }
                }
                else
                {
                    if(PT2.gale_script.GetTransform().position.x > _transform.position.x) { _shoot_forward = true; }
                    else { _shoot_forward = UnityEngine.Random.value < 0.40f; }
                }
                PT2.sound_g.PlayUncommonSfx("arboar_launch", _transform.position, 1f, 0.4f, (_shoot_forward ? 1.15f : 0.85f));
                // Fires the first spore at once with the counter at 0, then sets it to 1. The two
                // offset follow-ups happen only while StateFn is _STATE_Shoot1.
                _Fire();
                _misc_counter = 1;
                break;
            
            // sniper wakes up when player comes near
            case "wake_sniper": _GoToState(BOAR_STATE.SHOOT_1); break;
            // These two strings are the only way out of the dormant sniper and special states. A
            // special boar wakes straight into a charge toward the target, skipping the wind-up.
            case "wake_special": _GoToState(BOAR_STATE.CHARGE_2); break;
        }
    }
    #endregion


    // response to being called to action outside
    public void InformEvent(int event_id)
    {
        switch(event_id)
        {
            // general alert 
            case 911:
            case 912:
                // Only passive states react to alert ids 911 and 912. Aggressive, dormant and
                // dying boars ignore them, so an ALERTED broadcast does not restart boars that are
                // already fighting.
                if(StateFn == _STATE_Walking || StateFn == _STATE_Idle || StateFn == _STATE_Grazing || StateFn == _STATE_IdleSentry)
                {
                    _GoToState(BOAR_STATE.ALERTED);
                }
                break;
        }
    }

    private void _SendOutAlerts()
    {
        // Runs 1 s after a boar enters ALERTED and sends id 911 to allies in a 20 by 20 area.
        GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(20f, 20f));
    }

    // response to Gale jumping on enemy
    public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
    {
        // animation influence
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.15f, 1, LeanTweenType.linear);
        // sound
        PT2.sound_g.PlayUncommonSfx("p1_puki_bounce", _transform.position, 1f, 0.5f, 1f);

        // give Gale LARGE bounce
        velocity.x = bouncer_transform.position.x > _transform.position.x ? 4f : -4f;
        // The bounce is written through the ref parameter: 4 horizontally away from the boar's x
        // and 7 up.
        velocity.y = 7f;

        return GALE_JUMP_RXN.BOUNCE_REPELLED;
    }

    /// <summary>
    /// Throws two rocks outward from 1.25 units on either side under gravity -20. The arc is low (7
    /// sideways, 6 up) normally and high (4 sideways, 12 up) when the flag is set; the plant
    /// variant uses its own rock type.
    /// </summary>
    private void _DebrisAttack()
    {
        float GRAV = -20f;
        
        ProjectileLogic debris_ = PT2.item_gen.SummonProjectile(new Vector3(_transform.position.x - 1.25f, _transform.position.y - 0.25f, 0f));  
        debris_.SetProjectileType(_type == BOAR_TYPE.PLANT ? ProjectileLogic.PROJECTILE_TYPE.P1_ARBOAR_ROCK : ProjectileLogic.PROJECTILE_TYPE.P1_BOAR_ROCK);
        Vector2 vel = _fling_debris_high ? new Vector2(-4f, 12f) : new Vector2(-7f, 6f);
        debris_.SetMovement( ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN,
                                vel,
                                vel.x > 0f ? 70f : 110f,
                                0f, GRAV, true, 15f, 0f);
        
        debris_ = PT2.item_gen.SummonProjectile(new Vector3(_transform.position.x + 1.25f, _transform.position.y - 0.25f, 0f)); 
        debris_.SetProjectileType(_type == BOAR_TYPE.PLANT ? ProjectileLogic.PROJECTILE_TYPE.P1_ARBOAR_ROCK : ProjectileLogic.PROJECTILE_TYPE.P1_BOAR_ROCK);
        vel = _fling_debris_high ? new Vector2(4f, 12f) : new Vector2(7f, 6f);
        debris_.SetMovement( ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN,
                                vel,
                                vel.x > 0f ? 70f : 110f,
                                0f, GRAV, true, -15f, 0f);

        // Clearing the flag after one volley makes the delayed second volley of an endangered
        // landing fly low.
        if(_fling_debris_high) { _fling_debris_high = false; }
    }

    // when hit
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // shooting sniper neither responds to hurt nor defeated
        if(_is_sniper) { return false; }
        // in terminated state: enough from internal behavior
        if(StateFn == null) { return false; }

        // internal behavior changes
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
        // Snipers and dormant states returned early above and take no damage. Damage is subtracted
        // directly, and the method returns true only for the killing hit.
        hp -= attack_result.final_damage_transferred;

        // endangered change
        if(!_endangered)
        {
            // Checked only while not yet endangered; the cast avoids integer division. Example: a
            // normal boar at 56 of 160 gives 0.35 and triggers, while 57 does not.
            _endangered = (float)hp / max_hp <= 0.35f;
            if(_endangered) { _gravity = -48f; } // so that he's faster during endangered
        }

        // death
        if(hp <= 0)
        {
            // The hurtbox is switched off so no more hits land. Knockback is kept, with vertical
            // lift multiplied by 1.5, for the death flight.
            _hurtbox.Activate(false);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5,
                                            Vector2.one, DIRECTION.UP, "6dcff6", false);
            _velocity = new Vector3(attack_result.knock_back.x, 1.5f * attack_result.knock_back.y, 0f);
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.60f, 0.30f, 3, LeanTweenType.linear);
            _GoToState(BOAR_STATE.DEFEATED);
            return true;
        }

        // hurt
        if(attack_result.knock_back.magnitude >= 10f)
        {
            // Knockback of magnitude 10 or more staggers the boar into HURT. The timer is set to
            // -1 after _GoToState, which would otherwise reset it, so the stagger lasts at least
            // 1.1 s.
            if(UnityEngine.Random.value < 0.60f) { PT2.sound_g.PlayUncommonSfx("boar_hurt", _transform.position, 1f, 0.5f,  GL.M_RandomPitch(1f, 0.05f), 0.25f); }
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.50f, 0.15f, 3, LeanTweenType.linear);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2,
                                            Vector2.one, DIRECTION.UP, "6dcff6", false);
            _velocity = new Vector3(attack_result.knock_back.x, 1.5f * attack_result.knock_back.y, 0f);
            _GoToState(BOAR_STATE.HURT);
            _wait_time = -1f;
        }
        else
        {
            // Lighter hits only shove the boar. The x part goes into decaying momentum, and the y
            // part replaces vertical speed except during JUMP_2, so the stomp arc survives.
            _momentum_x = attack_result.knock_back.x;
            if(StateFn != _STATE_Jump2) { _velocity.y = attack_result.knock_back.y; }
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.15f, 2, LeanTweenType.linear);

            // go aggro if passive
            if(StateFn == _STATE_Walking || StateFn == _STATE_Idle || StateFn == _STATE_Grazing)
            {
                // A light hit turns wandering states aggressive; IDLE_SENTRY is not in this list.
                _GoToState(BOAR_STATE.ALERTED);
            }
        }

        // alert nearby
        GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(16f, 10f));
        // Every non-lethal hit alerts allies in a 16 by 10 area with id 911 before returning
        // false.
        return false;
    }
    #endregion
}
