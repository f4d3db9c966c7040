/*
 * Drives several ambient animals from one MonoBehaviour: an Initialize method picks a PROFILE,
 * sizes the colliders and, for Perro and Puki, reads the save file to choose a starting state.
 * Perro and Puki each run a state machine: every _Perro_GoToState or _Puki_GoToState call resets
 * the shared timer and tick counter, sets velocity, animation and StateFn, and FixedUpdate then
 * calls StateFn each tick before applying gravity and moving through Mover2. Hits arrive through
 * ReceiveAttackResult, raise _hurt_lvl and write scared, escape or angry codes to the save file,
 * so a frightened or angered animal starts that way when reloaded. The dog, cat and camel get no
 * StateFn and only react to hugs and events through the message interface. An Initialize call has
 * to follow Awake, which caches the components every other method uses.
 */
using UnityEngine;

/// <summary>
/// One component serves all five profiles; _type, chosen at initialization, decides which branch
/// each interface method takes.
/// </summary>
public class AnimalLifeLogic : MonoBehaviour, IGaleJumpable, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
    /// <summary>
    /// States of the Perro machine; _Perro_GoToState turns a value into its animation, velocity and
    /// matching _STATE_Perro method.
    /// </summary>
    private enum PERRO_STATE
    {
        NESTING = 0,
        IDLE = 1,
        WALK = 2,
        GRAZE = 3,
        HURT = 4,
        FRIGHTENED_RUN = 5,
        FRIGHTENED_IDLE = 6,
        FLY = 7
    }
    /// <summary>
    /// Which animal this component is acting as; set once by an Initialize method and read by the
    /// message and battle handlers to route each call.
    /// </summary>
    private enum PROFILE
    {
        P1_PUKI,
        P1_PERRO,
        P1_CAMEL,
        P1_DOG,
        P1_CAT
    }
    /// <summary>
    /// States of the Puki machine; ANGER_CHARGE, TACKLE_PREP and TACKLE form the attack chain,
    /// which is entered only once _hurt_lvl is above 3.
    /// </summary>
    private enum PUKI_STATE
    {
        IDLE = 0,
        GRAZE = 1,
        WANDER = 2,
        HURT = 3,
        FRIGHTENED_IDLE = 4,
        FRIGHTENED_RUN = 5,
        ANGERED_IDLE = 6,
        ANGER_CHARGE = 7,
        TACKLE_PREP = 8,
        TACKLE = 9
    }
    private PROFILE _type;
    // CASHED COMPONENTS
    private Transform _transform;
    /// <summary>
    /// Transform fetched from PT2.gale_script; flee and charge directions and all distance checks
    /// are measured against it. Only the Perro and Puki initializers set it.
    /// </summary>
    private Transform _gale_transform;
    private BoxCollider2D _platbox;
    private Hurtbox _hurtbox;
    private Hitbox _hitbox;
    private SpriteRenderer _sprite;
    private Animator _anim;
    private Mover2 _mover2;
    /// <summary>
    /// Gravity and falling-speed cap applied to _velocity.y in FixedUpdate; _gravity is set to 0
    /// while nesting or in early flight to hold height.
    /// </summary>
    private float _gravity, _terminal_vy;
    /// <summary>
    /// Velocity in units per second, written by the states and scaled by the tick time in
    /// FixedUpdate before Mover2.Move.
    /// </summary>
    private Vector3 _velocity;
    // PLAY FIELD
    private Vector3 _field_leftside, _field_rightside;
    // STATES
    private System.Action StateFn;
    // MISC
    private string _object_code;
    /// <summary>
    /// Instruction string for PT2.GIS_ProcessInstructions: run once when a Perro or Puki reaches
    /// hurt level 4, and on every pet for the cat.
    /// </summary>
    private string _gis_cmd;
    /// <summary>
    /// Seconds spent in the current state. Each state change resets it to 0, and some states preset
    /// it negative to lengthen a wait, e.g. -1.5 against a 2 s check waits 3.5 s.
    /// </summary>
    private float _wait_time;
    /// <summary>
    /// Tick counter reset on each state change and used to run checks every N fixed ticks; the cat
    /// reuses it as a 0/1 toggle.
    /// </summary>
    private int _misc_count;
    /// <summary>
    /// _hurt_lvl counts hits: 2 or 3 means scared, 4 or more means escaped (Perro) or angry (Puki).
    /// _poo_count counts distance checks while fleeing and droppings while flying. _egg_save_index
    /// is the save slot checked for the nest egg.
    /// </summary>
    private int _hurt_lvl, _poo_count, _egg_save_index;
    // MONOBEHAVIOUR
    private void Awake()
    {
        // The Animator is taken from the SpriteRenderer's own object, so the sprite child has to
        // carry both.
        _transform = transform;
        _platbox = GetComponent<BoxCollider2D>();
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _anim = _sprite.GetComponent<Animator>();
        _hurtbox = GetComponentInChildren<Hurtbox>();
        _hitbox = GetComponentInChildren<Hitbox>();
        _mover2 = GetComponent<Mover2>();
        // Registers this component as the client of the SpriteEventScript next to the Animator.
        _anim.GetComponent<SpriteEventScript>().client = this;
    }
    #region INITIALIZE
    /// <summary>
    /// Sets up a Perro. instructions has the form "left,right", optionally followed by '*' and an
    /// egg save key; e.g. "A,B*K" gives the range from positions A and B and egg key K. The
    /// starting state comes from the save file: escape wins over scared, and only an untouched
    /// Perro looks at the egg.
    /// </summary>
    public void InitializePerro(string instructions, string gis_cmd, string object_code)
    {
        _type = PROFILE.P1_PERRO;
        _object_code = object_code;
        _gis_cmd = gis_cmd;
        _gale_transform = PT2.gale_script.GetTransform();
        _terminal_vy = -13f;
        _gravity = -30f;
        // Logic actions
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
        this.gameObject.tag = GL.tag_enemy_ghost;
        _platbox.size = new Vector2(0.625f, 0.9375f);
        _platbox.offset = Vector2.zero;
        _hurtbox.SetColliderSize(new Vector2(0.8f, 1f), Vector2.zero);
        _hurtbox.poise = 1f;
        _hurtbox.Activate(true, 0f, 0f);
        _wait_time = 2f * Random.value;
        _transform.localScale = Random.value < 0.5f ? GL.flipped_x : Vector3.one;
        GL.ResolveSpriteRenderOrder(_sprite, GL.M_CreateSortOrder_GameObjects40s());
        // parse instructions
        string[] instruction_list = instructions.Split('*');
        string[] move_range_instructions = instruction_list[0].Split(',');
        // Inset by 0.4 on each side so the animal turns before it reaches the given edge points.
        _field_leftside = PT2.GIS_ParseVec(move_range_instructions[0]) + new Vector3(0.4f, 0f);
        _field_rightside = PT2.GIS_ParseVec(move_range_instructions[1]) + new Vector3(-0.4f, 0f);
        // escape is written on the fourth hit, so starting at level 4 resumes that condition;
        // further hits keep counting up from there.
        if (PT2.save_file.OC_Exists(_object_code + "escape"))
        {
            _hurt_lvl = 4;
            _Perro_GoToState(PERRO_STATE.FRIGHTENED_IDLE);
        }
        else if (PT2.save_file.OC_Exists(_object_code + "scared"))
        {
            _hurt_lvl = 2;
            _Perro_GoToState(PERRO_STATE.FRIGHTENED_IDLE);
        }
        else
        {
            _hurt_lvl = 0;
            // check for egg
            if (instruction_list.Length > 1)
            {
                // The egg's saved bool stays false until _LayEgg marks it, so the Perro nests only
                // while the egg has not been laid.
                _egg_save_index = PT2.save_file.TranslateSaveIndex(instruction_list[1]);
                if (!PT2.save_file.GetBool(_egg_save_index))
                {
                    _Perro_GoToState(PERRO_STATE.NESTING);
                }
                else
                {
                    _Perro_GoToState(PERRO_STATE.IDLE);
                }
            }
            else
            {
                _Perro_GoToState(PERRO_STATE.IDLE);
            }
        }
    }
    /// <summary>
    /// Sets up a Puki from a plain "left,right" range string with no egg part. Unlike the Perro it
    /// carries a Hitbox for its charge and tackle attacks.
    /// </summary>
    public void InitializePuki(string move_range_instructions, string gis_cmd, string object_code)
    {
        _type = PROFILE.P1_PUKI;
        _gis_cmd = gis_cmd;
        _object_code = object_code;
        _gale_transform = PT2.gale_script.GetTransform();
        _terminal_vy = -13f;
        _gravity = -30f;
        // Logic actions
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
        this.tag = GL.tag_enemy_pass;
        // parse instructions
        string[] base_parts = move_range_instructions.Split(',');
        _field_leftside = PT2.GIS_ParseVec(base_parts[0]) + new Vector3(0.4f, 0f);
        _field_rightside = PT2.GIS_ParseVec(base_parts[1]) + new Vector3(-0.4f, 0f);
        // Size stuff
        _platbox.size = Vector2.one;
        _platbox.offset = new Vector2(0f, 0.0625f);
        // The hurtbox takes exactly the platform box's size and offset.
        _hurtbox.SetColliderSize(_platbox.size, _platbox.offset);
        _hitbox.SetColliderSize(true, 1f, 0.8f, new Vector2(0.1f, 0.0625f));
        _hurtbox.poise = 2f;
        _hurtbox.Activate(true, 0f, 0f);
        // angry maps to level 4 and ANGERED_IDLE, from which _Puki_HostilesNearby can restart a
        // charge.
        if (PT2.save_file.OC_Exists(_object_code + "angry"))
        {
            _hurt_lvl = 4;
            _Puki_GoToState(PUKI_STATE.ANGERED_IDLE);
        }
        else if (PT2.save_file.OC_Exists(_object_code + "scared"))
        {
            _hurt_lvl = 2;
            _Puki_GoToState(PUKI_STATE.FRIGHTENED_IDLE);
        }
        else
        {
            _hurt_lvl = 0;
            _wait_time = 2f * Random.value;
            _Puki_GoToState(PUKI_STATE.IDLE);
        }
    }
    /// <summary>
    /// Sets up a passive cat: no state function and an inactive hurtbox. GIS_when_pet runs on every
    /// hug.
    /// </summary>
    public void InitializeCat(DIRECTION dir, string GIS_when_pet)
    {
        _type = PROFILE.P1_CAT;
        _gis_cmd = GIS_when_pet;
        _object_code = null;
        _terminal_vy = -13f;
        _gravity = -30f;
        _velocity = Vector3.zero;
        if (dir == DIRECTION.RIGHT)
        {
            _transform.localScale = Vector3.one;
        }
        else
        {
            _transform.localScale = GL.flipped_x;
        }
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
        this.gameObject.tag = GL.tag_enemy_ghost;
        _platbox.size = new Vector2(1.25f, 0.5f);
        _platbox.offset = Vector2.zero;
        _hurtbox.Activate(false, 0f, 0f);
        _anim.SetInteger(GL.anim, 40); // NORMAL
        // Starting at 0 makes the first hug play animation 41; hugs then alternate between 41 and
        // 40.
        _misc_count = 0;
        StateFn = null;
    }
    /// <summary>
    /// Sets up a passive dog facing dir; it only reacts to hugs and to events 31 and 30.
    /// </summary>
    public void InitializeDog(DIRECTION dir)
    {
        _type = PROFILE.P1_DOG;
        _gis_cmd = null;
        _object_code = null;
        _terminal_vy = -13f;
        _gravity = -30f;
        _velocity = Vector3.zero;
        if (dir == DIRECTION.RIGHT)
        {
            _transform.localScale = Vector3.one;
        }
        else
        {
            _transform.localScale = GL.flipped_x;
        }
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
        this.gameObject.tag = GL.tag_enemy_ghost;
        _platbox.size = new Vector2(1f, 0.625f);
        _platbox.offset = Vector2.zero;
        _hurtbox.Activate(false, 0f, 0f);
        _anim.SetInteger(GL.anim, 30); // IDLE
        StateFn = null;
    }
    /// <summary>
    /// Sets up a passive camel. It uses GL.tag_enemy_pass like the Puki, and ReceiveGalesJump
    /// returns a bounce for it.
    /// </summary>
    public void InitializeCamel(DIRECTION dir)
    {
        _type = PROFILE.P1_CAMEL;
        _gis_cmd = null;
        _object_code = null;
        _terminal_vy = -13f;
        _gravity = -30f;
        _velocity = Vector3.zero;
        if (dir == DIRECTION.RIGHT)
        {
            _transform.localScale = Vector3.one;
        }
        else
        {
            _transform.localScale = GL.flipped_x;
        }
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
        this.tag = GL.tag_enemy_pass;
        _platbox.size = new Vector2(1.75f, 2f);
        _platbox.offset = Vector2.zero;
        _hurtbox.Activate(false, 0f, 0f);
        _anim.SetInteger(GL.anim, 20); // IDLE
        StateFn = null;
    }
    #endregion
    #region STATES
    /// <summary>
    /// Switches the Perro's state. Every call first resets the timer, tick counter and gravity, so
    /// each case sets only what differs; NESTING and FLY then zero gravity again. Called from
    /// inside a state method, it replaces StateFn mid-tick, so the caller returns or works with the
    /// new values.
    /// </summary>
    private void _Perro_GoToState(PERRO_STATE new_state)
    {
        _wait_time = 0f;
        _misc_count = 0;
        _gravity = -30f;
        switch (new_state)
        {
            case PERRO_STATE.HURT:
                {
                    _anim.SetInteger(GL.anim, 15); // HURT
                    // Hit-count thresholds: level 1 stays calm, 2 and 3 write scared, 4 and above
                    // write escape. The preset _wait_time shortens the 1.5 s recovery in
                    // _STATE_PerroHurt: 1.5 s at level 1, 0.75 s when scared, 0.5 s at escape.
                    _hurt_lvl++;
                    if (_hurt_lvl > 3)
                    {
                        PT2.save_file.OC_Write(_object_code + "escape"); // ESCAPE
                        _wait_time = 1f;
                        if (!string.IsNullOrEmpty(_gis_cmd))
                        {
                            PT2.GIS_ProcessInstructions(_gis_cmd, _transform.position);
                            _gis_cmd = null; // ONLY ONE SHOT ONCE
                        }
                    }
                    else if (_hurt_lvl > 1)
                    {
                        PT2.save_file.OC_Write(_object_code + "scared"); // SCARED
                        _wait_time = 0.75f;
                    }
                    StateFn = _STATE_PerroHurt;
                }
                break;
            case PERRO_STATE.NESTING:
                {
                    // Random start in [-2, 2) against the 4 s check in _STATE_PerroNesting, so the
                    // first chatter roll comes after 2 to 6 s.
                    _wait_time = -2f + 4f * Random.value;
                    _velocity = Vector3.zero;
                    // Zero gravity and zero velocity keep the Perro still on its nest.
                    _gravity = 0f;
                    _anim.SetInteger(GL.anim, 14); // NEST
                    StateFn = _STATE_PerroNesting;
                }
                break;
            case PERRO_STATE.IDLE:
                {
                    _velocity.x = 0f;
                    _anim.SetInteger(GL.anim, 10); // IDLE
                    if (Random.value < 0.5f)
                    {
                        PT2.sound_g.PlayUncommonSfx(Random.value < 0.5f ? "p1_perro_chatter1" : "p1_perro_chatter2", _transform.position,
                            1f, 0.7f, GL.M_RandomPitch(1f, 0.1f), 0.35f * Random.value);
                    }
                    // Start in [-1, 0) so _STATE_PerroIdle waits between 2 and 3 s before trying
                    // to walk.
                    _wait_time = -1f + Random.value;
                    StateFn = _STATE_PerroIdle;
                }
                break;
            case PERRO_STATE.WALK:
                {
                    bool go_right = (Random.value < 0.5f);
                    // Past either edge the random pick is overridden so the walk heads back inside
                    // the range.
                    if (_transform.position.x > _field_rightside.x)
                    {
                        go_right = false;
                    }
                    else if (_transform.position.x < _field_leftside.x)
                    {
                        go_right = true;
                    }
                    if (go_right)
                    {
                        _transform.localScale = Vector3.one;
                        _velocity.x = 2.5f;
                    }
                    else
                    {
                        _transform.localScale = GL.flipped_x;
                        _velocity.x = -2.5f;
                    }
                    _anim.SetInteger(GL.anim, 11); // WALK
                    StateFn = _STATE_PerroWalk;
                }
                break;
            case PERRO_STATE.FRIGHTENED_IDLE:
                {
                    _velocity.x = 0f;
                    _anim.SetInteger(GL.anim, 10); // IDLE
                    StateFn = _STATE_PerroFrightIdle;
                }
                break;
            case PERRO_STATE.FRIGHTENED_RUN:
                {
                    // Flee away from the character: if it is to the right, run left at 6.
                    if (_gale_transform.position.x > _transform.position.x)
                    {
                        _velocity.x = -6f;
                        _transform.localScale = GL.flipped_x;
                    }
                    else
                    {
                        _velocity.x = 6f;
                        _transform.localScale = Vector3.one;
                    }
                    _anim.SetInteger(GL.anim, 12); // SCARED
                    // Here _poo_count counts the periodic checks in _STATE_PerroFrightRun; the
                    // fifth one turns fleeing into flight.
                    _poo_count = 0;
                    PT2.sound_g.PlayUncommonSfx("p1_perro_fly", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1.3f, 0.1f), 0.35f * Random.value);
                    StateFn = _STATE_PerroFrightRun;
                }
                break;
            case PERRO_STATE.FLY:
                {
                    if (Random.value < 0.5f)
                    {
                        _velocity.x = 6f;
                        _transform.localScale = Vector3.one;
                    }
                    else
                    {
                        _velocity.x = -6f;
                        _transform.localScale = GL.flipped_x;
                    }
                    // With gravity off and a fixed upward 4, the Perro rises steadily until
                    // _STATE_PerroFly restores gravity after 2 s.
                    _gravity = 0f;
                    _velocity.y = 4f;
                    _anim.SetInteger(GL.anim, 13); // FLY
                    PT2.sound_g.PlayUncommonSfx("p1_perro_fly", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0.35f * Random.value);
                    // Reset so up to three droppings can fall during this flight.
                    _poo_count = 0;
                    StateFn = _STATE_PerroFly;
                }
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Switches the Puki's state, resetting timer and counter. Entering any state other than
    /// ANGER_CHARGE or TACKLE_PREP clears the red tint and the hitbox, so the body-slam hitbox from
    /// ANGER_CHARGE stays live through TACKLE_PREP until TACKLE loads its own stats.
    /// </summary>
    private void _Puki_GoToState(PUKI_STATE new_state)
    {
        _wait_time = 0f;
        _misc_count = 0;
        if (new_state != PUKI_STATE.ANGER_CHARGE && new_state != PUKI_STATE.TACKLE_PREP)
        {
            _sprite.color = Color.white;
            _hitbox.Deactivate(0f);
        }
        switch (new_state)
        {
            case PUKI_STATE.HURT:
                {
                    _anim.SetInteger(GL.anim, 5); // HURT
                    // Same thresholds as the Perro, but level 4 writes angry and waits 0.75 s
                    // rather than 0.5 s before _STATE_PukiHurt moves on.
                    _hurt_lvl++;
                    if (_hurt_lvl > 3)
                    {
                        PT2.save_file.OC_Write(_object_code + "angry");
                        _wait_time = 0.75f;
                        if (!string.IsNullOrEmpty(_gis_cmd))
                        {
                            PT2.GIS_ProcessInstructions(_gis_cmd, _transform.position);
                            _gis_cmd = null; // ONLY ONE SHOT ONCE
                        }
                    }
                    else if (_hurt_lvl > 1)
                    {
                        PT2.save_file.OC_Write(_object_code + "scared");
                        _wait_time = 0.75f;
                    }
                    StateFn = _STATE_PukiHurt;
                }
                break;
            case PUKI_STATE.IDLE:
                {
                    _velocity.x = 0f;
                    if (Random.value < 0.4f)
                    {
                        PT2.sound_g.PlayUncommonSfx("p1_puki_bleat" + Random.Range(1, 3), _transform.position,
                          1f, 0.4f, GL.M_RandomPitch(1f, 0.2f));
                        PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.5f, 0.15f, 1, 2);
                    }
                    // Only a calm Puki grazes; _wait_time of -2 makes this idle last 4 s before
                    // the 2 s check lets it wander.
                    if (_hurt_lvl < 2 && Random.value < 0.3f)
                    {
                        _anim.SetInteger(GL.anim, 6); // GRAZE
                        _wait_time = -2f;
                    }
                    else
                    {
                        _anim.SetInteger(GL.anim, 0); // IDLE
                    }
                    StateFn = _STATE_PukiIdle;
                }
                break;
            case PUKI_STATE.GRAZE:
                {
                }
                break;
            case PUKI_STATE.WANDER:
                {
                    // Keeps its current facing unless it is already past the edge on that side,
                    // then turns back; speed 3 follows the resulting facing.
                    if (_transform.localScale.x > 0f)
                    {
                        if (_transform.position.x > _field_rightside.x)
                        {
                            _transform.localScale = GL.flipped_x;
                        }
                    }
                    else
                    {
                        if (_transform.position.x < _field_leftside.x)
                        {
                            _transform.localScale = Vector3.one;
                        }
                    }
                    _velocity.x = (_transform.localScale.x > 0f) ? 3f : -3f;
                    _anim.SetInteger(GL.anim, 1); // FORAGE
                    StateFn = _STATE_PukiWander;
                }
                break;
            case PUKI_STATE.FRIGHTENED_IDLE:
                {
                    _velocity.x = 0f;
                    _anim.SetInteger(GL.anim, 0); // IDLE
                    StateFn = _STATE_PukiFrightIdle;
                }
                break;
            case PUKI_STATE.FRIGHTENED_RUN:
                {
                    // Same flee rule as the Perro, at speed 8.
                    if (_gale_transform.position.x > _transform.position.x)
                    {
                        _velocity.x = -8f;
                        _transform.localScale = GL.flipped_x;
                    }
                    else
                    {
                        _velocity.x = 8f;
                        _transform.localScale = Vector3.one;
                    }
                    _anim.SetInteger(GL.anim, 2); // SCARED
                    StateFn = _STATE_PukiFrightRun;
                }
                break;
            case PUKI_STATE.ANGERED_IDLE:
                {
                    _anim.SetInteger(GL.anim, 0); // IDLE
                    _velocity.x = 0f;
                    StateFn = _STATE_PukiAngeredIdle;
                }
                break;
            case PUKI_STATE.ANGER_CHARGE:
                {
                    // Charge toward the character at 9, the opposite direction from fleeing.
                    if (_gale_transform.position.x > _transform.position.x)
                    {
                        _velocity.x = 9f;
                        _transform.localScale = Vector3.one;
                    }
                    else
                    {
                        _velocity.x = -9f;
                        _transform.localScale = GL.flipped_x;
                    }
                    _anim.SetInteger(GL.anim, 3); // RUN
                    StateFn = _STATE_PukiAngeredRun;
                    // Body-slam stats, red tint and hitbox stay active across TACKLE_PREP, as
                    // described for _Puki_GoToState.
                    _hitbox.attack_stats = DB.AT_map["p1_puki_body_slam"];
                    _sprite.color = GL.C_HexToColor("ff9292");
                    _hitbox.Activate(5f, 0f);
                }
                break;
            case PUKI_STATE.TACKLE_PREP:
                {
                    // Velocity is left as the charge had it; _STATE_PukiTacklePrep damps it before
                    // the leap.
                    _anim.SetInteger(GL.anim, 7); // CHARGE UP
                    PT2.sound_g.PlayUncommonSfx("slide", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
                    StateFn = _STATE_PukiTacklePrep;
                }
                break;
            case PUKI_STATE.TACKLE:
                {
                    _anim.SetInteger(GL.anim, 4); // TACKLE
                    _hitbox.attack_stats = DB.AT_map["p1_puki_tackle"];
                    // Leap at 18 across and 8.5 up toward the character; the knock-back angle is
                    // 30 when leaping right and its mirror, 150, when leaping left.
                    if (_gale_transform.position.x > _transform.position.x)
                    {
                        _velocity.x = 18f;
                        _transform.localScale = Vector3.one;
                        _hitbox.attack_stats.knock_back_angle = 30f;
                    }
                    else
                    {
                        _velocity.x = -18f;
                        _transform.localScale = GL.flipped_x;
                        _hitbox.attack_stats.knock_back_angle = 150f;
                    }
                    _velocity.y = 8.5f;
                    StateFn = _STATE_PukiTackle;
                    _sprite.color = GL.C_HexToColor("ff9292");
                    PT2.sound_g.PlayCommonSfx(107, _transform.position, 1f, 0.3f, 0.8f);
                    _hitbox.Activate(5f, 0f);
                }
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Slides with 0.85 friction per grounded tick and moves on only once grounded and past 1.5 s,
    /// choosing by _hurt_lvl: FLY at 4 and above, FRIGHTENED_RUN at 2 or 3, IDLE otherwise.
    /// </summary>
    private void _STATE_PerroHurt()
    {
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
            if (_wait_time > 1.5f)
            {
                if (_hurt_lvl > 3)
                {
                    _Perro_GoToState(PERRO_STATE.FLY);
                }
                else if (_hurt_lvl > 1)
                {
                    _Perro_GoToState(PERRO_STATE.FRIGHTENED_RUN);
                }
                else
                {
                    _Perro_GoToState(PERRO_STATE.IDLE);
                }
            }
        }
    }
    /// <summary>
    /// Rolls a chatter every few seconds: resetting to [-3, 1) against the 4 s check spaces the
    /// rolls 3 to 7 s apart. A hug or a hit ends nesting.
    /// </summary>
    private void _STATE_PerroNesting()
    {
        if (_wait_time > 4f)
        {
            _wait_time = -3f + 4f * Random.value;
            if (Random.value < 0.5f)
            {
                PT2.sound_g.PlayUncommonSfx(Random.value < 0.5f ? "p1_perro_chatter1" : "p1_perro_chatter2", _transform.position,
                    1f, 0.7f, GL.M_RandomPitch(1f, 0.1f), 0.35f * Random.value);
            }
        }
    }
    /// <summary>
    /// After the idle wait it walks, unless _Perro_HostilesNearby has already switched a scared or
    /// escaped Perro into fleeing or flight.
    /// </summary>
    private void _STATE_PerroIdle()
    {
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
        }
        if (_wait_time > 2f && !_Perro_HostilesNearby())
        {
            _Perro_GoToState(PERRO_STATE.WALK);
        }
    }
    /// <summary>
    /// Walks for 2 s, then idles unless a hostile check already switched state; the return covers
    /// both cases. Every 11th tick, while unthreatened, it tries a hop over ground ahead.
    /// </summary>
    private void _STATE_PerroWalk()
    {
        if (_wait_time > 2f)
        {
            if (!_Perro_HostilesNearby())
            {
                _Perro_GoToState(PERRO_STATE.IDLE);
            }
            return;
        }
        _misc_count++;
        if (_misc_count > 10)
        {
            if (!_Perro_HostilesNearby())
            {
                _ScanForJump();
            }
            _misc_count = 0;
        }
    }
    /// <summary>
    /// Every 20 ticks it drops a particle and flees if the character is within 5; an escaped Perro
    /// flies instead half the time. After 5 s it returns to IDLE, where _Perro_HostilesNearby keeps
    /// reacting at the range for its level.
    /// </summary>
    private void _STATE_PerroFrightIdle()
    {
        _misc_count++;
        if (_misc_count >= 20)
        {
            _misc_count = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position,
                 1, Vector2.zero, DIRECTION.NONE, "00aeef");
            if (Vector2.Distance(_transform.position, _gale_transform.position) < 5f)
            {
                if (_hurt_lvl > 3 && Random.value < 0.5f)
                {
                    _Perro_GoToState(PERRO_STATE.FLY);
                }
                else
                {
                    _Perro_GoToState(PERRO_STATE.FRIGHTENED_RUN);
                }
                return;
            }
        }
        if (_wait_time > 5f)
        {
            _Perro_GoToState(PERRO_STATE.IDLE);
        }
    }
    private void _STATE_PerroFrightRun()
    {
        // The first check comes at 2 s, then _wait_time is set to 1 so later checks come every 1
        // s. The fifth check, about 6 s in, takes flight; before that, getting more than 10 from
        // the character calms it.
        if (_wait_time > 2f)
        {
            _wait_time = 1f;
            _poo_count++;
            if (_poo_count > 4)
            {
                _Perro_GoToState(PERRO_STATE.FLY);
                return;
            }
            else if (Vector2.Distance(_gale_transform.position, _transform.position) > 10f)
            {
                _Perro_GoToState(PERRO_STATE.FRIGHTENED_IDLE);
                return;
            }
        }
        _misc_count++;
        // On tick 9 of each 12-tick cycle, half the time, it turns around if the character is
        // within 2.
        if (_misc_count == 9)
        {
            if (Random.value > 0.5f)
            {
                if (Vector2.Distance(_transform.position, _gale_transform.position) < 2f)
                {
                    if (_transform.localScale.x > 0f)
                    {
                        _velocity.x = -6f;
                        _transform.localScale = GL.flipped_x;
                    }
                    else
                    {
                        _velocity.x = 6f;
                        _transform.localScale = Vector3.one;
                    }
                }
            }
        }
        // Jump scans run on ticks 6 and 12; the particle and counter reset follow on tick 12.
        if (_misc_count == 6 || _misc_count == 12)
        {
            _ScanForJump();
        }
        if (_misc_count >= 12)
        {
            _misc_count = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position,
                 1, Vector2.zero, DIRECTION.NONE, "00aeef");
        }
    }
    /// <summary>
    /// For the first 2 s upward speed is held at 4; after that gravity returns, and landing ends
    /// the flight in FRIGHTENED_IDLE.
    /// </summary>
    private void _STATE_PerroFly()
    {
        if (_wait_time > 2f)
        {
            _gravity = -30f;
            if (_mover2.collision_info.below)
            {
                _Perro_GoToState(PERRO_STATE.FRIGHTENED_IDLE);
            }
        }
        else
        {
            _velocity.y = 4f;
        }
        // Drop checks run on ticks 0 and 6 of each 12-tick cycle once 0.4 s have passed, up to
        // three per flight, and only when GL.E_SightBox with a 2 by 10 box facing down returns
        // true for GL.mask_PLAYER.
        if (_wait_time > 0.4f && _poo_count < 3 && _misc_count % 6 == 0)
        {
            if (GL.E_SightBox(_transform.position, new Vector2(2f, 10f), DIRECTION.DOWN, GL.mask_PLAYER))
            {
                _poo_count++;
                PT2.sound_g.PlayUncommonSfx("p1_cartoon_drop", _transform.position, 1f, 0.5f, 1.1f);
                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.15f, 0.25f, 1, LeanTweenType.linear);
                // The projectile starts 0.4 below the body and falls as GRAVITY_THROWN with a
                // random sprite angle.
                ProjectileLogic pro = PT2.item_gen.SummonProjectile(new Vector3(_transform.position.x, _transform.position.y - 0.4f, 0f));
                pro.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_PERRO_POO);
                Vector2 move = new Vector2(0f, -1f);
                pro.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, move, 270f, 0f, -15f)
                    .OuterMod_SpriteAngle(360f * Random.value);
            }
        }
        _misc_count++;
        if (_misc_count >= 12)
        {
            _misc_count = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position,
                1, Vector2.zero, DIRECTION.NONE, "00aeef");
        }
    }
    /// <summary>
    /// Mirrors _STATE_PerroHurt, but level 4 starts a charge instead of a flight.
    /// </summary>
    private void _STATE_PukiHurt()
    {
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
            if (_wait_time > 1.5f)
            {
                if (_hurt_lvl > 3)
                {
                    _Puki_GoToState(PUKI_STATE.ANGER_CHARGE);
                }
                else if (_hurt_lvl > 1)
                {
                    _Puki_GoToState(PUKI_STATE.FRIGHTENED_RUN);
                }
                else
                {
                    _Puki_GoToState(PUKI_STATE.IDLE);
                }
            }
        }
    }
    /// <summary>
    /// Same timing as the Perro idle; a scared or angry Puki is moved on by _Puki_HostilesNearby
    /// instead of wandering.
    /// </summary>
    private void _STATE_PukiIdle()
    {
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.85f;
        }
        if (_wait_time > 2f && !_Puki_HostilesNearby())
        {
            _Puki_GoToState(PUKI_STATE.WANDER);
        }
    }
    /// <summary>
    /// Like the Perro's frightened idle, but it always flees, since the Puki has no flight.
    /// </summary>
    private void _STATE_PukiFrightIdle()
    {
        _misc_count++;
        if (_misc_count >= 20)
        {
            _misc_count = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position,
                1, Vector2.zero, DIRECTION.NONE, "00aeef");
            if (Vector2.Distance(_transform.position, _gale_transform.position) < 5f)
            {
                _Puki_GoToState(PUKI_STATE.FRIGHTENED_RUN);
                return;
            }
        }
        if (_wait_time > 5f)
        {
            _Puki_GoToState(PUKI_STATE.IDLE);
        }
    }
    /// <summary>
    /// Like the Perro's fleeing without the flight limit: after the first 2 s it checks every
    /// second and calms only when more than 10 from the character.
    /// </summary>
    private void _STATE_PukiFrightRun()
    {
        if (_wait_time > 2f)
        {
            _wait_time = 1f;
            if (Vector2.Distance(_gale_transform.position, _transform.position) > 10f)
            {
                _Puki_GoToState(PUKI_STATE.FRIGHTENED_IDLE);
                return;
            }
        }
        _misc_count++;
        if (_misc_count == 9)
        {
            if (Random.value > 0.5f)
            {
                if (Vector2.Distance(_transform.position, _gale_transform.position) < 2f)
                {
                    if (_transform.localScale.x > 0f)
                    {
                        _velocity.x = -8f;
                        _transform.localScale = GL.flipped_x;
                    }
                    else
                    {
                        _velocity.x = 8f;
                        _transform.localScale = Vector3.one;
                    }
                }
            }
        }
        if (_misc_count == 6 || _misc_count == 12)
        {
            _ScanForJump();
            // Counting up by one from 0, the counter reaches 12 exactly, so this reset runs every
            // twelfth tick.
            if (_misc_count >= 12)
            {
                _misc_count = 0;
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position,
                 1, Vector2.zero, DIRECTION.NONE, "00aeef");
            }
        }
    }
    /// <summary>
    /// Damps the charge speed by 0.9 per tick for 0.6 s before the leap; e.g. from 9, ten ticks
    /// leave about 3.1.
    /// </summary>
    private void _STATE_PukiTacklePrep()
    {
        _velocity.x *= 0.9f;
        if(_wait_time > 0.6f)
        {
            _Puki_GoToState(PUKI_STATE.TACKLE);
        }
    }
    /// <summary>
    /// The hitbox drops once horizontal speed falls below 10, so only the fast start of the leap
    /// hurts. Friction applies only on the ground: from 18 it takes six grounded ticks (18 × 0.9^6
    /// ≈ 9.6). After 1 s, once nearly stopped, it returns to ANGERED_IDLE.
    /// </summary>
    private void _STATE_PukiTackle()
    {
        if (_hitbox.isActiveAndEnabled)
        {
            if (Mathf.Abs(_velocity.x) < 10f)
            {
                _hitbox.Deactivate(0f);
                _sprite.color = Color.white;
            }
        }
        if (_mover2.collision_info.below)
        {
            _velocity.x *= 0.9f;
        }
        if (_wait_time > 1f)
        {
            if (Mathf.Abs(_velocity.x) < 1f)
            {
                _Puki_GoToState(PUKI_STATE.ANGERED_IDLE);
            }
        }
    }
    private void _STATE_PukiAngeredRun()
    {
        // Charges for up to 2 s. Every 13th tick it puffs a red cloud and looks 6 by 2 ahead; a
        // sighting starts the tackle, otherwise it tries a hop and, if still grounded, re-aims at
        // the character.
        if (_wait_time > 2f)
        {
            _Puki_GoToState(PUKI_STATE.ANGERED_IDLE);
            return;
        }
        _misc_count++;
        if (_misc_count > 12)
        {
            _misc_count = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1,
                0.5f * Vector2.one, DIRECTION.UP, "ff0000");
            PT2.sound_g.PlayUncommonSfx("p1_puki_mad", _transform.position, 1f, 0.4f, 1f);
            if (GL.E_SightBox(_transform.position, new Vector2(6f, 2f), 
                    (_transform.localScale.x > 0f) ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER))
            {
                _Puki_GoToState(PUKI_STATE.TACKLE_PREP);
            }
            else
            {
                _ScanForJump();
                // _ScanForJump clears collision_info.below when it hops, so a Puki that just
                // jumped keeps its direction.
                if (_mover2.collision_info.below)
                {
                    if (_gale_transform.position.x > _transform.position.x)
                    {
                        _velocity.x = 9f;
                        _transform.localScale = Vector3.one;
                    }
                    else
                    {
                        _velocity.x = -9f;
                        _transform.localScale = GL.flipped_x;
                    }
                }
            }
        }
    }
    private void _STATE_PukiAngeredIdle()
    {
        // Calms to IDLE after 5 s. Every 30 ticks the hostile check can restart a charge when the
        // character is within 8; its return value is not needed here.
        if (_wait_time > 5f)
        {
            _Puki_GoToState(PUKI_STATE.IDLE);
        }
        _misc_count++;
        if (_misc_count > 29)
        {
            _misc_count = 0;
            _Puki_HostilesNearby();
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1,
              0.5f * Vector2.one, DIRECTION.UP, "ff0000");
        }
    }
    private void _STATE_PukiWander()
    {
        // Wanders for 2 s and returns to IDLE unless the hostile check already switched state;
        // every 11th tick it tries a hop.
        if (_wait_time > 2f)
        {
            if (!_Puki_HostilesNearby())
            {
                _Puki_GoToState(PUKI_STATE.IDLE);
            }
            return;
        }
        _misc_count++;
        if (_misc_count > 10)
        {
            if (!_Puki_HostilesNearby())
            {
                _ScanForJump();
            }
            _misc_count = 0;
        }
    }
    #endregion
    /// <summary>
    /// Hops over an obstacle ahead, only from the ground. It calls GL.C_CastMultiRays with two
    /// corners of _platbox on the side _velocity.x points to (zero counts as left), a 0.3 offset,
    /// GL.mask_GROUND_LIFTABLE and a count of 4. A hit gives upward speed 10.
    /// </summary>
    private void _ScanForJump()
    {
        if (!_mover2.collision_info.below)
        {
            return;
        }
        RaycastHit2D hit;
        if (_velocity.x > 0f)
        {
            hit = GL.C_CastMultiRays(
                GL.C_GetBoxCorner(_platbox, true, true, 0f, 0.1f),
                GL.C_GetBoxCorner(_platbox, true, false, 0f, 0.1f),
                new Vector2(0.3f, 0f), GL.mask_GROUND_LIFTABLE, 4);
        }
        else
        {
            hit = GL.C_CastMultiRays(
               GL.C_GetBoxCorner(_platbox, false, true, 0f, 0.1f),
               GL.C_GetBoxCorner(_platbox, false, false, 0f, 0.1f),
               new Vector2(-0.3f, 0f), GL.mask_GROUND_LIFTABLE, 4);
        }
        if (hit)
        {
            PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.3f, 0.25f, 1, 0);
            _velocity.y = 10f;
            // Clearing below makes the rest of this tick, and any later scan in it, treat the
            // animal as airborne.
            _mover2.collision_info.below = false;
        }
    }
    /// <summary>
    /// Returns true only after it has already switched state: an escaped Perro (level 4+) flies
    /// when the character is within 8, and a scared one (2 or 3) flees within 5. A calm Perro
    /// always gets false. Callers do not switch state again after true.
    /// </summary>
    private bool _Perro_HostilesNearby()
    {
        if (_hurt_lvl > 3)
        {
            if (Vector2.Distance(_gale_transform.position, _transform.position) < 8f)
            {
                _Perro_GoToState(PERRO_STATE.FLY);
                return true;
            }
        }
        else if (_hurt_lvl > 1)
        {
            if (Vector2.Distance(_gale_transform.position, _transform.position) < 5f)
            {
                _Perro_GoToState(PERRO_STATE.FRIGHTENED_RUN);
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// As for the Perro, but an angry Puki charges within 8. If the character is more than 3.5
    /// above, it also jumps at 16 with half speed, e.g. 9 across becomes 4.5.
    /// </summary>
    private bool _Puki_HostilesNearby()
    {
        if (_hurt_lvl > 3)
        {
            if (Vector2.Distance(_gale_transform.position, _transform.position) < 8f)
            {
                _Puki_GoToState(PUKI_STATE.ANGER_CHARGE);
                if (_gale_transform.position.y - _transform.position.y > 3.5f)
                {
                    _velocity.y = 16f;
                    _velocity.x *= 0.5f;
                }
                return true;
            }
        }
        else if (_hurt_lvl > 1)
        {
            if (Vector2.Distance(_gale_transform.position, _transform.position) < 5f)
            {
                _Puki_GoToState(PUKI_STATE.FRIGHTENED_RUN);
                return true;
            }
        }
        return false;
    }
    #region BATTLE
    /// <summary>
    /// Shake and sound always play and the result is always false. Outside flight, the knock-back
    /// becomes the velocity and the Perro faces against it before entering HURT; that case leaves
    /// velocity alone, so the knock-back carries through. A flying Perro keeps flying.
    /// </summary>
    private bool _Perro_AttackResult(Hurtbox.AttackResult attack_result)
    {
        PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.0625f, LeanTweenType.linear);
        PT2.sound_g.PlayUncommonSfx("p1_perro_hurt", _transform.position, 1f, 0.5f, 1f);
        if (StateFn != _STATE_PerroFly)
        {
            _velocity = attack_result.knock_back;
            _transform.localScale = (attack_result.knock_back.x > 0f) ? GL.flipped_x : Vector3.one;
            _Perro_GoToState(PERRO_STATE.HURT);
        }
        return false;
    }
    /// <summary>
    /// During tackle prep and tackle, a hit neither moves the Puki nor changes its state, so the
    /// attack chain runs on.
    /// </summary>
    private bool _P1Puki_AttackResult(Hurtbox.AttackResult attack_result)
    {
        PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.0625f, LeanTweenType.linear);
        PT2.sound_g.PlayUncommonSfx("p1_puki_angry", _transform.position, 1f, 0.5f, 1f);
        if (StateFn != _STATE_PukiTacklePrep && StateFn != _STATE_PukiTackle)
        {
            _velocity = attack_result.knock_back;
            _transform.localScale = (attack_result.knock_back.x > 0f) ? GL.flipped_x : Vector3.one;
            _Puki_GoToState(PUKI_STATE.HURT);
        }
        return false;
    }
    #endregion
    #region MESSAGE_INTERFACE
    /// <summary>
    /// Handles only the "hugged" message; any other string is ignored.
    /// </summary>
    public void InformStringEvent(string message)
    {
        switch (message)
        {
            case "hugged":
                {
                    if (_type == PROFILE.P1_DOG)
                    {
                        PT2.sound_g.PlayUncommonSfx("dog_woof", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.15f));
                        PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.3f, 0.1f, 1, 0);
                        // Greeting animation 31; InformEvent 31 and 30 later set animation 30 and
                        // turn the dog again.
                        _anim.SetInteger(GL.anim, 31);
                        if (PT2.gale_script.GetTransform().position.x > _transform.position.x)
                        {
                            _transform.localScale = GL.flipped_x;
                        }
                        else
                        {
                            _transform.localScale = Vector3.one;
                        }
                    }
                    else if (_type == PROFILE.P1_CAT)
                    {
                        // 3% of pets bark instead of meowing.
                        if (Random.value < 0.97f)
                        {
                            PT2.sound_g.PlayUncommonSfx("meow", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.25f));
                        }
                        else
                        {
                            PT2.sound_g.PlayUncommonSfx("dog_woof", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.15f));
                        }
                        PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.3f, 0.1f, 1, 0);
                        // Unlike Perro and Puki, the cat's command is never cleared, so it runs on
                        // every pet.
                        if (_gis_cmd != null)
                        {
                            PT2.GIS_ProcessInstructions(_gis_cmd, _transform.position);
                        }
                        _anim.SetInteger(GL.anim, (_misc_count == 0) ? 41 : 40);
                        _misc_count = (_misc_count == 0) ? 1 : 0;
                    }
                    else if (_type == PROFILE.P1_CAMEL)
                    {
                        PT2.sound_g.PlayUncommonSfx("cow_moo", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.15f));
                        PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.3f, 0.1f, 1, 1);
                    }
                    else
                    {
                        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear);
                        PT2.sound_g.PlayUncommonSfx("p1_puki_bounce", _transform.position, 1f, 0.3f, GL.M_RandomPitch(1f, 0.1f));
                        // Only Perro and Puki reach this branch. They are bounced away from the
                        // character: go_right is true when the character is to the left.
                        bool go_right = PT2.gale_script.GetTransform().position.x < _transform.position.x;
                        if (_type == PROFILE.P1_PERRO)
                        {
                            if (StateFn == _STATE_PerroNesting)
                            {
                                // The egg spawns 0.15 s later through LeanTween.delayedCall, while
                                // the state change below ends nesting at once.
                                LeanTween.delayedCall(0.15f, _LayEgg);
                            }
                            _Perro_GoToState(PERRO_STATE.IDLE);
                            // Set after _Perro_GoToState, because entering IDLE zeroes
                            // _velocity.x.
                            _velocity = new Vector3((go_right ? 5f : -5f), 7f);
                        }
                        else
                        {
                            _Puki_GoToState(PUKI_STATE.IDLE);
                            _velocity = new Vector3((go_right ? 4f : -4f), 7f);
                        }
                    }
                }
                break;
        }
    }
    public void InformEvent(int event_id)
    {
        switch (event_id)
        {
            case 0: // CLEANSED
                // Resets the hit level and erases the angry and scared codes, so a reload no
                // longer starts in those conditions.
                _hurt_lvl = 0;
                PT2.save_file.OC_Erase(_object_code + "angry");
                PT2.save_file.OC_Erase(_object_code + "scared");
                break;
            case 31: // DOG GREETING
                PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.3f, 0.1f, 1, 0);
                // Sets animation 30, the value InitializeDog starts with.
                _anim.SetInteger(GL.anim, 30);
                break;
            case 30: // DOG IDLE POST GREETING
                // Same facing rule as the dog's hug branch.
                if (PT2.gale_script.GetTransform().position.x > _transform.position.x)
                {
                    _transform.localScale = GL.flipped_x;
                }
                else
                {
                    _transform.localScale = Vector3.one;
                }
                break;
        }
    }
    /// <summary>
    /// Routes hits by profile. The Perro and Puki handlers return false; every other profile
    /// returns true without reacting.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        switch (_type)
        {
            case PROFILE.P1_PUKI:
                return _P1Puki_AttackResult(attack_result);
            case PROFILE.P1_PERRO:
                return _Perro_AttackResult(attack_result);
            default:
                return true;
        }
    }
    /// <summary>
    /// Puki and camel get a wobble, a sound and BOUNCE_FREE; velocity is not changed here. All
    /// other profiles return NOTHING.
    /// </summary>
    public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
    {
        switch (_type)
        {
            case PROFILE.P1_PUKI:
            case PROFILE.P1_CAMEL: // BOUNCE
                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.2f, 1, LeanTweenType.linear);
                PT2.sound_g.PlayUncommonSfx("p1_puki_bounce", _transform.position, 1f, 0.5f, 1f);
                return GALE_JUMP_RXN.BOUNCE_FREE;
            default: // NOTHING
                return GALE_JUMP_RXN.NOTHING;
        }
    }
    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
        // During a tackle, a result whose mask is not GL.mask_GROUND reverses and halves the leap
        // speed, e.g. 18 becomes -9, below 10, so _STATE_PukiTackle drops the hitbox on its next
        // run.
        if (StateFn == _STATE_PukiTackle)
        {
            if (attack_result.collided_layer_mask != GL.mask_GROUND)
            {
                PT2.sound_g.PlayGlobalCommonSfx(112, 1f, GL.M_RandomPitch(1f, 0.1f), 1);
                _velocity.x *= -0.5f;
            }
        }
    }
    #endregion
    private void _LayEgg()
    {
        // Marking the slot makes later InitializePerro calls skip nesting. The loot's sorting
        // string is ten below the Perro sprite's order.
        PT2.save_file.MarkBool(_egg_save_index, true);
        PT2.item_gen.SpawnLoot(52, 1, _transform.position, null, Vector2.up, false, false, true, false, 0f, 5f, "game_objects," + (_sprite.sortingOrder - 10));
    }
    /// <summary>
    /// Fixed-step loop: advance the timer, run the state (which may change velocity or gravity),
    /// add gravity capped at _terminal_vy, move through Mover2, then zero vertical speed on ceiling
    /// or floor contact. Inside FixedUpdate, Time.deltaTime returns the fixed step; from rest at
    /// -30 the fall reaches the -13 cap after about 0.43 s.
    /// </summary>
    private void FixedUpdate()
    {
        _wait_time += Time.deltaTime;
        if (StateFn != null)
        {
            StateFn();
        }
        _velocity.y += _gravity * Time.deltaTime;
        if (_velocity.y < _terminal_vy)
        {
            _velocity.y = _terminal_vy;
        }
        _mover2.Move(_velocity * Time.deltaTime);
        // Zeroing vy on contact keeps gravity from building speed while standing or pressed
        // against a ceiling.
        if (_mover2.collision_info.above || _mover2.collision_info.below)
        {
            _velocity.y = 0f;
        }
    }
}
