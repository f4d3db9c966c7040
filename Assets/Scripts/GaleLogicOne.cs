/*
 * Implements the player character's component: it holds her tuning values, per-state timers and
 * feature switches, and finds her child objects, hitboxes and graphics at startup. Awake registers
 * this component and its interacter in the shared PT2 registry, loads the game database and spawns
 * two javelin objects. Start then derives jump physics, sets the first state function, gathers
 * components by child name, copies the sprite texture and loads default attack stats from the
 * database. GIS_ReinitializeGale rebuilds the stats and inventory from a comma-separated
 * instruction string. The stamina helpers and ApplyGaleUpgrade change the stats in
 * PT2.gale_interacter and report the changes to the HUD.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[DisallowMultipleComponent]
public partial class GaleLogicOne: MonoBehaviour, IGaleScript, IOwnHurtbox, IOwnHitbox, IScriptActionMoveable, IMessageInterface {
    /// <summary>
    /// Feature switches; this first group starts true, while the flags in the next group start
    /// false and are raised by later calls, such as DEBUG_CAN_ATTACK in
    /// _SetAttackStatsAfterBatEquip.
    /// </summary>
    private bool DEBUG_CAN_HOVER = true;
    private bool DEBUG_CAN_SWIM = true;
    private bool DEBUG_CAN_ENERGY_SPEAR = true;
    private bool DEBUG_CAN_ULT_DEFEND = true;
    private bool DEBUG_CAN_STORE_CHARGE = true;
    private bool DEBUG_CAN_HARPY_WHIRL = true;
    private bool DEBUG_PLAYING_FLUTE = true;
    public int DEBUG_INT;

    private bool DEBUG_CAN_ATTACK;
    private bool DEBUG_CAN_COOK_BETTER;
    private bool DEBUG_HAS_BLOOD_RING;
    private bool DEBUG_CAN_HEADBUTT;
    private bool DEBUG_CAN_SPEED_CHARGE;

    /// <summary>
    /// Option flags that all start false; for example, ACCESS_ENERGY_DELAY decides whether
    /// _UseUpStamina sets a stun of 1 or 2.
    /// </summary>
    private bool ACCESS_MSG_SKIP;
    private bool ACCESS_ATK_STAMINA;
    private bool ACCESS_INSTANT_EAT;
    private bool ACCESS_COOKING_HALF;
    private bool ACCESS_FISHING_NORM;
    private bool ACCESS_COMBO_GUARD;
    private bool ACCESS_BUBBLE_TILT;
    private bool ACCESS_SCREEN_SHAKE;
    private bool ACCESS_ENERGY_DELAY;
    private bool ACCESS_NO_DMG_DEGRADE;
    private bool ACCESS_TYPE_B_CHARGE;

    private bool _kain_protection;

    // COMPONENTS-------------------------------------------------------
    private Transform     _transform;
             LiftableMover _liftable_mover;
    public   Mover2        _mover2;
    private ControlAdapter _control;
    private BoxCollider2D  _platbox;
    private BoxCollider2D  _interacter_box;
    private CircleCollider2D _cc;
    private Rigidbody2D       _rb;
    public  Hurtbox       _hurtbox;
    /// <summary>
    /// Created empty in Awake, so it exists before Start or any state function runs.
    /// </summary>
    private Queue<string> _immune_tags_queue;
    // HITBOXES........................................................
    Hitbox        _hitbox_front;
    Hitbox        _hitbox_head;
    Hitbox         _hitbox_air;
    Hitbox     _hitbox_charged;
    Hitbox      _hitbox_whirl1;
    Hitbox      _hitbox_whirl2;
    Hitbox      _hitbox_rocket;
    // GRAPHICS........................................................
    private Transform      _sprite_transform;
    private SpriteRenderer _sprite;
    private Animator       _anim;
    private SpriteRenderer _item_sprite;
    private DPSpritePalette _sprite_palette;
    public  Texture2D       original_texture;
    private Texture2D       _copy_texture;
    // STATE LOGIC---------------------------------------------------------------------------------------------------------------------
    private System.Action      StateFn;
    private int                _prev_anim_id;
    private GALE_STATE         _curr_state_enum;
    private bool               _stored_charge_atk;
    private int                _particle_effects_counter;
    private bool               _can_now_do_next_atk;
    private bool               _queued_up_next_atk_early;
    private int                anim_state;
    private int                anim_override_id;
    private float              _wait_time;
    private float              _wait_time_alt;       // used with the _wait_time to perform some checks in complicated swimming windows
    private int                _misc_count;
    private bool               _teched_landing;
    private float              _dust_timer;
    private bool               _is_sprinting;
    private float              _fall_time;
    private float              _prev_impact_dust_time;
    private float              _water_rise_rate;
    private float              _prev_ladder_jump_time;
    private float              _blood_ring_timer;
    private float              _KOed_time;
    private float              _freeze_immunity_time;
    private float              _prev_up_bump_time;
    private MovingLadderLogic  my_ladder;
    // COORDINATES and CALCULATIONS-----------------------------------------------------------------------------------------------
    private float              _gale_half_width;
    private float              _gale_half_height;
    private float              time_to_lift;
    private float              _override_gale_vy;
    // EVENTS-HUD------------------------------------------------------------------------------------------------------------------
    private GaleTimerLogic     _gale_timer;
    private float              _time_left_to_consume;
    private CookingInterfaceLogic _cook_interface;
    private float              _fire_location;
    // SERVICE/OBJECTS/EVENTS VARIABLES---------------------------------------------------------------------------------------------------------
    private Vector2            _goal_hitbox_size;
    private Vector2            _goal_hitbox_offset;
    private bool               _need_to_change_hitbox;
    // COUNTERS-------------------------------------------------------------------------------------------------------
    private bool               _restore_tag_from_injury;
    private int                _restore_tag_counter;
    private float _injury_timer;
    private int                _hurt_bounces_left;
    private int   _dmg_upon_landing;
    // ATK STATS------------------------------------
    private int   _base_bat_power;
    private int   _atk_buff_power;
    private int  _dmg_dropoff;
    private float              _last_swing_time;
    // ROCKET LAUNCHER----------------------------------------------------------------------------------------------
    private float              _rocket_buffer_time;
    private bool               _discrete_rocket_press;
    // EXTRA----------------------------------------------------
    GALE_MODE _gale_state_on_level_load;

    // AIM0----------------------------------------------------------------------------------------------------------
    private bool _spread_bolts;
    private float _reticule_distance = 3.5f;
    private float _crossbolt_angle = 180f;

    // AIM1
    private SpriteRenderer        _aim_reticule1_sprite;
    private Transform             _aim_reticule_trans;
    private Vector3               _true_reticule_pos = new Vector3(0f, 0f, 0f);

    // INVENTORY-----------------------------------------------------------------
    // lamp components
    public Transform             _fish_lure_transform;
    public FishLureLogic         _fish_lure_logic;
    public Transform             _lamp_parent_transform;
    public Transform             _lamp_sprite_transform;
    public Light                 _lamp_bulblight;
    private float                _lamp_timer;
    /// <summary>
    /// Upper bound for _lamp_timer, in the same units as that timer.
    /// </summary>
    private float                LAMP_MAX_TIME_LIMIT = 50f;
    private float                _lamp_brightness;
    private Color                _color1;
    private Color                _color2;
    public  MakeShiftOWPLogic    my_javelin_prefab;
    /// <summary>
    /// Has room for exactly two javelins; Awake fills both slots from my_javelin_prefab, and
    /// _my_javelin_index starts at slot 0.
    /// </summary>
    private MakeShiftOWPLogic[]  _my_javelins;
    private int                  _my_javelin_index;
    private ProjectileLogic      _my_javelin_projectile1;
    private ProjectileLogic      _my_javelin_projectile2;
    private ProjectileLogic      _my_javelin_projectile3;

    // STAMINA--------------------------------
    public float stamina_stun;
    /// <summary>
    /// Minimum stamina _EnoughStamina needs before it allows an action; the comparison is
    /// inclusive, so exactly 25 passes.
    /// </summary>
    private const float STAMINA_ACTION_LIMIT = 25f;
    private const float STAMINA_ATTACK_COST = 17.5f;
    private const float STAMINA_SWIMDASH_COST = 30f;
    private const float STAMINA_JUMP_COST = 7f;
    private const float STAMINA_SPRINT_COST = 0.5f;
    private const float FISHING_STAMINA_COST = 0.5f;
    // LIQUID ENVIRONMENT--------------------
    private float _percent_submersed_in_water;
    private float _ideal_submersion_lvl = 0.5f;
    private float _percent_above_water = 1;
    // LIFTABLE ENVIRONMENT-------------
    private float _stuck_under_liftable_secs = 0;
    // LADDER INTERACTION-------------------------------
    // movement tuning
    private float max_vx_run = 7.25f;
    /// <summary>
    /// Is 1.5 times max_vx_run: 7.25 × 1.5 = 10.875.
    /// </summary>
    private float max_vx_sprint = 10.875f;
    private float acceleration_x = 2f;
    private float jump_power = 13f;
    public int i_frames = 50;
    // setting gravity for platformer
    public float jump_height = 3.5f;
    public float time_to_jump_apex = 0.4f;
    private float                 gale_gravity;
    private float                 jump_velocity;
    private float                 terminal_velocity_y = -15f;
    private float _ladder_speed = 3f;
    private float _prev_door_action_time = -100f;
    // EFFECTS AVAILABLE----------------------------------------
    private string _curr_item_properties;
    private string _curr_item_effects;
    // DEBUG functions-------------------------
    private bool _DEBUG_IS_INVINCIBLE;

    // velocity and momentum fields----------------------------------
    private Vector3 velocity;
    private Vector3 momentum;
    private Vector3 old_effective_velocity;
    // OLD--------------------------------------------------------------
    private int stick_ping_pong_counter;
    private int same_y_in_air_frames;
    private float y_last_frame;
    // SLING-------------------------------------
    private float _secs_until_foe_spawn;
    private float             SHORTEST_LAG = 0.1f;
    private float             LONGEST_LAG = 0.5f;
    private float             _limit_charge_pitch;
    private float _limit_charge_prev_time;
    private bool              _cross_locked_left;
    private bool              _cross_locked_right;
    private bool _sling_angle_climbing = true;
    /// <summary>
    /// The sling angle starts at its lower limit and sets off climbing toward _sling_upper_limit.
    /// </summary>
    private float _sling_angle = -50;
    private float _sling_upper_limit = 70f;
    private float _sling_lower_limit = -50f;
    private float _sling_reticule_speed = 1.8f;
    private int               _slingshot_ex_counter;
    private bool              _bowshot_twice;
    private bool _split_left;
    // FLUTE STUFF-------------------------------------------
    private float             _time_battle_song_played = -1200;
    private float             _time_panselo_song_played = -1200;
    private float             _time_phoenix_song_played = -1200;
    private float _time_of_last_note;
    private float _time_of_last_song;
    private float _song_freezeout_period;
    private string _curr_song;
    /// <summary>
    /// Note sequences, one string per song.
    /// </summary>
    private string[]          _songs_library = { "LDURU", "DNUNR", "DRUDNR", "DNRURURNU", "RURNRURU", "NRUDDLLD" };
    // OTHER STUFF-------------------------------
    private int _kobold_bullets_shot;
    private int _max_frames_to_finish_eat;
    private int _frames_until_eat_finish;
    private float _consuming_food_effects_timer;
    private bool _finished_consuming;
    private float _last_item_consumed_time;
    private float _position_x_to_speak_with_npc;
    private int               _mash_A_counter;
    private float             _last_time_struck_1;
    private float             _last_time_struck_2;
    private float             _last_time_struck_3;
    private float             _last_time_struck_4;
    private int _tool_level;
    // OW DISPOSAL-------------------------
    private bool _shooting_kobold_missile;
    // OW INGREDIENT-PICKUP--------------------
    private static Dictionary<string, int> di;
    private static Dictionary<string, int> dj;
    private static Dictionary<string, int> dk;
    private static Dictionary<string, int> dl;








    /// <summary>
    /// Empties the inventory first, then reads keyword tokens, each followed by its value or
    /// values. Token 0 is always skipped, so the string starts with a leading command word, e.g.
    /// "cmd,hp,46,stamina,100,items,3,7,equip,3".
    /// </summary>
    public void GIS_ReinitializeGale(string instructions)
    {
        PT2.save_file.Debug_EmptyInventory();
        var tokens = instructions.Split(',');
        for (int i = 1; i < tokens.Length; i++)
        {
            switch (tokens[i])
            {
                case "hp":
                    i++;
                    // int.Parse throws a FormatException if the token after "hp" is not an
                    // integer.
                    int hp = int.Parse(tokens[i]);
                    // calc ruby increment
                    int ruby_inc = (hp - 30) / 4;
                    // increment hearts by rubies
                    PT2.save_file.SetGeneralInts(SaveFile.SAVE_ENUMS.HEART_RUBIES_COLLECTED, ruby_inc);
                    PT2.gale_interacter.stats.max_hp = hp;
                    // Current hp starts at half of max, rounded down: 46 gives 23 and 47 also
                    // gives 23.
                    PT2.gale_interacter.stats.hp = (hp) / 2;
                    PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp);
                    break;
                case "stamina":
                    i++;
                    PT2.gale_interacter.stats.max_stamina = float.Parse(tokens[i]);
                    // Stamina is filled to the new maximum before the HUD bar is rebuilt for that
                    // maximum.
                    PT2.gale_interacter.stats.stamina = PT2.gale_interacter.stats.max_stamina;
                    PT2.hud_stamina.J_InitializeStaminaHud(PT2.gale_interacter.stats.max_stamina);
                    break;
                case "items":
                    i++;
                    int outp;
                    // Reads consecutive integer tokens as item ids and stops at the first
                    // non-integer token or at the end of the tokens.
                    while (int.TryParse(tokens[i], out outp))
                    {
                        // Adds one of each id read. Example: with tokens "items,3,7,equip", ids 3
                        // and 7 are added and the loop stops on "equip".
                        PT2.save_file.AddItemToolOrStatusIdToInventory(outp, 1, true);
                        i++;
                        if (i >= tokens.Length) break;
                    }
                    // Steps back one token so that the for loop's i++ lands on the keyword that
                    // ended the list. When the list ran to the end of the tokens, there is nothing
                    // to step back to.
                    if (i + 1 < tokens.Length) i--;
                    break;
                case "equip":
                    i++;
                    // The single value after "equip" is passed unchanged to GIS_Equip.
                    int equip_val = int.Parse(tokens[i]);
                    PT2.save_file.GIS_Equip(equip_val);
                    break;
                case "wheel":
                    i++;
                    // ctr is the wheel slot: the first id goes to slot 0, the next to slot 1, and
                    // so on.
                    int ctr = 0;
                    int inp;
                    while (int.TryParse(tokens[i], out inp))
                    {
                        PT2.save_file.GIS_WheelEquip(inp, ctr);
                        ctr++;
                        i++;
                        if (i >= tokens.Length) break;
                    }
                    // Uses the same step-back as the items list, so the keyword that ends the list
                    // is still handled.
                    if (i + 1 < tokens.Length) i--;
                    break;
                case "coins":
                    i++;
                    // Coins are not set here; they are sent on as a second instruction,
                    // "demo_money_set,<amount>", with a zero position.
                    PT2.GIS_ProcessInstructions("demo_money_set," + tokens[i], Vector3.zero);
                    break;
                case "slots":
                    i++;
                    PT2.save_file.SLOTS_MAX = int.Parse(tokens[i]);
                    break;
            }
        }
        // play flute
        DEBUG_PLAYING_FLUTE = true;
        // Recounts used slots once all inventory and wheel changes are done.
        PT2.save_file._CountSlotsUsed();
    }






    /// <summary>
    /// Unity runs Awake before Start on this object, so the database loaded here is ready when
    /// Start and _LoadStats read DB.AT_map. The PT2 references are set before PT2.Initialize runs.
    /// </summary>
    private void Awake()
    {
        _transform = this.transform;
        // establish reference to gale in PT2 for later
        PT2.gale_script = this;
        PT2.gale_interacter = GetComponentInChildren<GaleInteracter>();
        PT2.Initialize();
        DB.LoadGameData();

        _immune_tags_queue = new Queue<string>();

        _my_javelin_index = 0;
        _my_javelins = new MakeShiftOWPLogic[2];
        for (int i = 0; i < 2; i++)
        {
            // Each javelin is spawned and set up once here, then kept in the array.
            _my_javelins[i] = my_javelin_prefab.Spawn();
            _my_javelins[i].InitializeJavelinOWP();
        }
    }

    void Start() {

        // Projectile formulas: g = -2h / t² and v = |g|·t. With h = 3.5 and t = 0.4, g = -7 / 0.16
        // = -43.75 and jump_velocity = 43.75 × 0.4 = 17.5.
        gale_gravity = -(2 * jump_height) / Mathf.Pow(time_to_jump_apex, 2);
        jump_velocity = Mathf.Abs(gale_gravity) * time_to_jump_apex;
        // ASSIGN INITIAL BEHAVIOR
        StateFn = _STATE_Default;
        // ------------------------------
        anim_state = Animator.StringToHash("anim");
        // ASSIGN references
        _mover2  = GetComponent<Mover2>();
        // Must come after the GetComponent above; if the object has no Mover2, this call throws.
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_FRIENDLY);

        _control = PT2.director.control;
        _platbox = GetComponent<BoxCollider2D>();
        _liftable_mover = GetComponent<LiftableMover>();
        _cc = GetComponent<CircleCollider2D>();
        _rb = GetComponent<Rigidbody2D>();
        _cc.enabled = false;
        // The circle collider starts disabled and the rigidbody kinematic, so physics forces and
        // gravity don't move the body.
        _rb.isKinematic = true;
        var _lamp_sprite = _lamp_sprite_transform.GetComponent<SpriteRenderer>();
        // The lamp sprite starts white at 20% alpha.
        _lamp_sprite.color = new Color(1f, 1f, 1f, 0.2f);
        // Half extents of the platform box, taken from its size, so a box of 1 × 2 gives 0.5 and
        // 1.
        _gale_half_width = _platbox.size.x / 2;
        _gale_half_height = _platbox.size.y / 2;


        // Only direct children are matched, by exact name. If a child is renamed, its field stays
        // null; "Graphic" is used right after this loop through _anim, and the hitboxes are used
        // in _LoadStats.
        foreach (Transform child in _transform)
        {
            if (child.name == "Interacter")
            {
                _interacter_box = child.GetComponent<BoxCollider2D>();
            }
            else if (child.name == "Graphic")
            {
                _sprite = child.GetComponent<SpriteRenderer>();
                PT2.gale_interacter.gale_sprite = _sprite;
                _sprite_transform = _sprite.transform;
                _anim = child.GetComponent<Animator>();
                _sprite_palette = _sprite.GetComponent<DPSpritePalette>();
                // Only ItemSprite is looked up among Graphic's own children.
                foreach (Transform grandchild in child)
                {
                    if (grandchild.name == "ItemSprite")
                    {
                        _item_sprite = grandchild.GetComponent<SpriteRenderer>();
                    }
                }
            }
            else if (child.name == "AimReticule")
            {
                _aim_reticule_trans = child;
                // The reticule starts hidden; its SpriteRenderer is still fetched while it is
                // inactive.
                _aim_reticule_trans.gameObject.SetActive(false);
                _aim_reticule1_sprite = _aim_reticule_trans.GetComponent<SpriteRenderer>();
            }
            else if (child.name == "Hitbox_front")
            {
                _hitbox_front = child.GetComponent<Hitbox>();
            }
            else if (child.name == "Hitbox_air")
            {
                _hitbox_air = child.GetComponent<Hitbox>();
            }
            else if (child.name == "Hitbox_charged")
            {
                _hitbox_charged = child.GetComponent<Hitbox>();
            }
            else if (child.name == "Hitbox_whirl1")
            {
                _hitbox_whirl1 = child.GetComponent<Hitbox>();
            }
            else if (child.name == "Hitbox_whirl2")
            {
                _hitbox_whirl2 = child.GetComponent<Hitbox>();
            }
            else if (child.name == "Hitbox_head")
            {
                _hitbox_head = child.GetComponent<Hitbox>();
            }
            else if (child.name == "Hitbox_rocket")
            {
                _hitbox_rocket = child.GetComponent<Hitbox>();
            }
            else if (child.name == "GaleTimer")
            {
                _gale_timer = child.GetComponent<GaleTimerLogic>();
                // The timer is also published in PT2 so other code can reach it through the
                // registry.
                PT2.gale_timer = _gale_timer;
            }
            else if (child.name == "CookingInterface")
            {
                _cook_interface = child.GetComponent<CookingInterfaceLogic>();
            }
        }


        // receives sprite event-triggered commands from graphic via "client" and returns them to the standard pipeline
        _anim.GetComponent<SpriteEventScript>().client = this;


        _sprite.GetComponent<Renderer>().sortingLayerID = GL.sort_layer_game_objects;
        // Puts the sprite on the game-object sorting layer at order 50 within it.
        _sprite.sortingOrder = 50;
        // Makes a separate copy of the source texture at the same size and format, without mipmaps
        // and with point filtering. GetPixels32 needs original_texture to be CPU-readable, and
        // Apply uploads the copied pixels.
        _copy_texture = new Texture2D(original_texture.width, original_texture.height, original_texture.format, false);
        _copy_texture.filterMode = FilterMode.Point;
        _copy_texture.SetPixels32(original_texture.GetPixels32());
        _copy_texture.Apply();
        // Starts on palette 0.
        _sprite_palette.SetPaletteIndex(0);

        // Must run after the child loop, because _LoadStats writes into the headbutt and rocket
        // hitboxes found there.
        _LoadStats();
        // -----------------------
        _EnableLampLight(false, true);
        PT2.director.control.debug_display_messages_allowed = false;
    }

    /// <summary>
    /// Only lift power and the headbutt and rocket hitboxes get stats here. The bat hitboxes get
    /// theirs in _SetAttackStatsAfterBatEquip.
    /// </summary>
    void _LoadStats() {
        // put stats here as a default,
        // but later when a save is loaded, these will be redefined by the save load
        PT2.gale_interacter.stats.lift_power = 4f;
        _hitbox_head.attack_stats = DB.AT_map["p1_gale_headbutt"];
        _hitbox_rocket.attack_stats = DB.AT_map["p1_gale_rockets"];
    }
    /// <summary>
    /// Also turns on DEBUG_CAN_ATTACK. The charged hitbox and both whirl hitboxes share the
    /// "p1_gale_charge_atk" entry. Base power is the entry's damage plus the bat bonus: a
    /// damage_amount of 5 with bat power 3 gives 8.
    /// </summary>
    void _SetAttackStatsAfterBatEquip(int equipped_bat_power = 0) {
        DEBUG_CAN_ATTACK = true;
        _hitbox_front.attack_stats = DB.AT_map["p1_gale_atk"];
        _hitbox_air.attack_stats = DB.AT_map["p1_gale_air_atk"];
        _hitbox_charged.attack_stats = DB.AT_map["p1_gale_charge_atk"];
        _hitbox_whirl1.attack_stats = DB.AT_map["p1_gale_charge_atk"];
        _hitbox_whirl2.attack_stats = DB.AT_map["p1_gale_charge_atk"];
        _base_bat_power = DB.AT_map["p1_gale_atk"].damage_amount + equipped_bat_power;
    }

    /// <summary>
    /// When skip_cost is true, stamina and stamina_stun both stay as they are. Otherwise the amount
    /// is subtracted with no clamp at zero in this method. The stun is set to 1 when
    /// ACCESS_ENERGY_DELAY is on, otherwise to 2.
    /// </summary>
    void _UseUpStamina(float amount, bool skip_cost = false) {
        if (skip_cost) return;

        PT2.gale_interacter.stats.stamina -= amount;
        if (ACCESS_ENERGY_DELAY) {
            this.stamina_stun = 1f;
        }
        else {
            this.stamina_stun = 2f;
        }
    }

    /// <summary>
    /// With use_fx false this is a silent check. Otherwise a failed check also flashes the stamina
    /// bar and tints the sprite toward a grey. With the limit at 25, stamina 24.9 fails and stamina
    /// 25 passes.
    /// </summary>
    bool _EnoughStamina(bool use_fx = true) {
        if (!use_fx) return PT2.gale_interacter.stats.stamina >= STAMINA_ACTION_LIMIT;

        if (PT2.gale_interacter.stats.stamina < STAMINA_ACTION_LIMIT) {
            PT2.hud_stamina.J_FlashStaminaBar();
            PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("b7b6b6"), 0.5f, 0f, LeanTweenType.linear, null, true, 2f );
            return false;
        }
        return true;
    }

    /// <summary>
    /// Health adds 4 to max hp, caps it at 250 and refills hp, so 248 becomes 250 at full health.
    /// Stamina adds 15 to the maximum and caps it at 620, so 610 becomes 620; current stamina and
    /// the bar size are left unchanged, and only the upgrade effect plays. The battery case changes
    /// nothing.
    /// </summary>
    public void ApplyGaleUpgrade(GaleInteracter.STAT_UPGRADE upgrade_type) {
        switch (upgrade_type) {
            case GaleInteracter.STAT_UPGRADE.HEALTH_UPGRADE:
                PT2.gale_interacter.stats.max_hp += 4;
                if (PT2.gale_interacter.stats.max_hp >= 250) {
                    PT2.gale_interacter.stats.max_hp = 250;
                }
                PT2.gale_interacter.stats.hp = PT2.gale_interacter.stats.max_hp;
                PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp);
                PT2.hud_heart.J_UpgradeFX();
                break;
            case GaleInteracter.STAT_UPGRADE.STAMINA_UPGRADE:
                PT2.gale_interacter.stats.max_stamina += 15;
                if (PT2.gale_interacter.stats.max_stamina >= 620) {
                    PT2.gale_interacter.stats.max_stamina = 620;
                }
                PT2.hud_stamina.J_UpgradeFX();
                break;
            case GaleInteracter.STAT_UPGRADE.BATTERY_UPGRADE:
                break;
        }
    }
}
