/*
 * Drives a sand-dwelling plant enemy as a state machine. Initialize picks the variant and the
 * starting state. _GoToState sets the hurtbox shape, the animation value, the timers and the
 * per-step StateFn, and FixedUpdate advances the shared _wait_time and runs StateFn on each
 * physics step. While buried or idle, the plant scans a small area above its base with
 * _CatchTarget and records any catch in _swallowed_type and _swallowed_victim, which later states
 * and named string events read to chew, spit or swallow it. The player and liftables are spat back
 * out, while bombs and enemies are swallowed to damage or heal the plant. Separately from the
 * state, a tendril timer in FixedUpdate periodically spawns tentacles near the player inside a
 * reach rectangle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ManEaterLogic : MonoBehaviour, IOwnHurtbox, IMessageInterface, IGaleJumpable
{
    enum EATER_TYPE { REGULAR, MUTANT, FRIENDLY };
    enum PLANT_STATE { WAITING_BENEATH_SAND, CHOMP_FROM_HIDING, CHOMP_FROM_REVEALED, CHEWING_TO_SWALLOW, CHEWING_TO_SPIT, SPIT, TRANS_TO_IDLE_REVEALED, IDLE_REVEALED, SWALLOWING, SPIT_PROJECTILES, DYING };
    enum SHAPE { BENEATH_SAND, REVEALED_COMPACT, REVEALED_WIDE };
    enum SWALLOW_TYPE { NOTHING, PLAYER, BOMB, LIFTABLE, ENEMY, CACTUS_BOMB };

    /// <summary>
    /// Per-step behaviour of the current state. Only _GoToState sets it, and Update,
    /// ReceiveAttackResult and the "chew" event compare it by identity to tell which state is
    /// active. It stays null until Initialize, so FixedUpdate does nothing before then.
    /// </summary>
    private System.Action StateFn;

    private BoxCollider2D _platbox;
    private Hurtbox _hurtbox;
    private Animator _anim;
    private SpriteRenderer _sprite;
    private Transform _transform;

    /// <summary>
    /// Holds the starting hp (50 or 100), which caps healing in _Swallow. _STATE_Dying later reuses
    /// it as a step counter for smoke puffs.
    /// </summary>
    private int multi_var;
    private int hp;
    private float _wait_time;
    /// <summary>
    /// Counts up in FixedUpdate. A tendril spawn is attempted each time it passes 2 s, after which
    /// it restarts at a random value between -0.5 and 0, so attempts come every 2 to 2.5 s.
    /// Initialize starts it between -1 and 0.
    /// </summary>
    private float _tendril_timer;
    /// <summary>
    /// Seconds since the last tendril spawned. Starting at 100 lets the first spawn skip the 5 s
    /// cooldown in _OkayToSpawnTendril.
    /// </summary>
    private float _time_since_tendril_spawned;

    private string _instruction;
    private string _object_code;
    private string _defeated_GIS;

    private bool _can_spawn_vines;
    private bool _is_sensitive;
    private bool _gales_hair_changed;
    /// <summary>
    /// Corners of the tendril reach rectangle in world space. Tendrils are only counted or placed
    /// where x lies between the two corners, and the top corner's y is where the ground raycast
    /// starts.
    /// </summary>
    private Vector3 _reach_top_lt;
    private Vector3 _reach_bottom_rt;
    /// <summary>
    /// Time.time of the last player spit. _CatchTarget ignores the player for 2.5 s after it.
    /// </summary>
    private float _prev_time_spit_player;
    /// <summary>
    /// Variant chosen in Initialize. Despite its name, it can hold REGULAR or FRIENDLY as well as
    /// MUTANT.
    /// </summary>
    private EATER_TYPE _mutant_type;
    /// <summary>
    /// Layer mask for _CatchTarget. Mutant and friendly plants add the custom particle layer to the
    /// player, enemy and liftable layers.
    /// </summary>
    private int _scan_mask;

    /// <summary>
    /// What the plant currently holds. _CatchTarget resets it before every scan, and it decides
    /// whether a chomp leads to spitting or to swallowing.
    /// </summary>
    private SWALLOW_TYPE _swallowed_type;
    // one type is bomb, to be temporarily deactivated then recycled later
    private GameObject _swallowed_victim;

    static Dictionary<string, int> ee;

    // ------------------------------------------------
    // Monobehaviour

    void Awake()
    {
        _transform = transform;
        _platbox = GetComponent<BoxCollider2D>();
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        GetComponentInChildren<SpriteEventScript>().client = this;
        _hurtbox = GetComponentInChildren<Hurtbox>();
    }

    /// <summary>
    /// Sets up the plant and picks its first state, so FixedUpdate does nothing until this has run.
    /// "mutant" and "friendly" start beneath sand, and "sensitive" and "exposed" start revealed.
    /// Any other value, null included, gives a regular plant beneath sand.
    /// </summary>
    public void Initialize(string object_code, string defeated_GIS, string instruction, string maneater_type)
    {
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        // A random negative start, so plants created together do not try to spawn tendrils on the
        // same step.
        _tendril_timer = -UnityEngine.Random.value;
        _time_since_tendril_spawned = 100f;
        _prev_time_spit_player = 0f;
        _is_sensitive = false;
        _gales_hair_changed = false;

        bool start_beneath_sand = true;

        if (maneater_type == "mutant")
            _mutant_type = EATER_TYPE.MUTANT;
        else if (maneater_type == "friendly")
            _mutant_type = EATER_TYPE.FRIENDLY;
        else if (maneater_type == "sensitive")
        {
            // Sensitive plants are regular plants that also enable the item-107 checks in chewing
            // and spitting.
            _is_sensitive = true;
            start_beneath_sand = false;
            _mutant_type = EATER_TYPE.REGULAR;
        }
        else if (maneater_type == "exposed")
        {
            start_beneath_sand = false;
            _mutant_type = EATER_TYPE.REGULAR;
        }
        else
            _mutant_type = EATER_TYPE.REGULAR;

        // Mutants get 100 hp against 50 for the others, and multi_var keeps that starting value as
        // the healing cap.
        if(_mutant_type == EATER_TYPE.REGULAR)
        {
            multi_var = hp = 50;
            _scan_mask = GL.mask_PLAYER_ENEMY_LIFTABLE;
        }
        else if(_mutant_type == EATER_TYPE.MUTANT)
        {
            multi_var = hp = 100;
            _scan_mask = GL.mask_PLAYER_ENEMY_LIFTABLE | GL.mask_CUSTOMPARTICLE;
        }
        else
        {
            multi_var = hp = 50;
            _scan_mask = GL.mask_PLAYER_ENEMY_LIFTABLE | GL.mask_CUSTOMPARTICLE;
        }

        _can_spawn_vines = true;

        // With no instruction, the reach is a 12 by 8 rectangle centred on the plant. For example,
        // a plant at (10, 2) reaches from x 4 to 16 and from y -2 to 6.
        if (instruction == null)
        {
            _reach_top_lt = new Vector3(_transform.position.x - 6f, _transform.position.y + 4f, 0f);
            _reach_bottom_rt = new Vector3(_transform.position.x + 6f, _transform.position.y - 4f, 0f);
        }
        else if (instruction == "no_vines")
        {
            // The reach corners are not set on this path, and tendril spawning is switched off.
            _can_spawn_vines = false;
        }
        else
        {
            // The instruction is split on commas. The first piece is parsed as the top-left reach
            // corner and the second as the bottom-right corner, so each piece must parse on its
            // own through GIS_ParseVec.
            string[] delimited = instruction.Split(',');
            _reach_top_lt = PT2.GIS_ParseVec(delimited[0]);
            _reach_bottom_rt = PT2.GIS_ParseVec(delimited[1]);
        }

        // Friendly plants never send tendrils, whatever the instruction said.
        if (_mutant_type == EATER_TYPE.FRIENDLY)
        {
            _can_spawn_vines = false; // easier to clean up the game
        }

        _swallowed_victim = null;

        // Mutants get defense 5 on the hurtbox, and the other variants get 3.
        _hurtbox.defense = _mutant_type == EATER_TYPE.MUTANT ? 5 : 3;
        _hurtbox.IMMUNE_TAG_add("cacti_bomb");
        _hurtbox.IMMUNE_TAG_add("cacti_dart");

        // Sensitive and exposed plants skip the buried ambush and start visible.
        if (start_beneath_sand)
            _GoToState(PLANT_STATE.WAITING_BENEATH_SAND);
        else
            _GoToState(PLANT_STATE.IDLE_REVEALED);
    }

    // ------------------------------------------------
    // Methods and Nested Funcs

    void _GoToState(PLANT_STATE new_state)
    {
        // Every state change restarts the shared timer. States that need a delay then set it
        // negative: -0.75 means the chomp lasts 0.75 s before _STATE_ChompMotion sees zero.
        _wait_time = 0f;

        // A plant whose hp reached zero while chewing, spitting or swallowing dies when its cycle
        // would return to idle, because either idle state is swapped for DYING here.
        if(hp <= 0)
        {
            if(new_state == PLANT_STATE.TRANS_TO_IDLE_REVEALED ||
                new_state == PLANT_STATE.IDLE_REVEALED)
            {
                new_state = PLANT_STATE.DYING;
            }
        }

        switch(new_state)
        {
            case PLANT_STATE.WAITING_BENEATH_SAND:
                _SetHurtbox(SHAPE.BENEATH_SAND);
                // Each state pushes an animation value, and mutants use the regular value plus 10,
                // e.g. 0 becomes 10 and 7 becomes 17.
                _anim.SetInteger(GL.anim, _mutant_type == EATER_TYPE.MUTANT ? 10 : 0);

                StateFn = _STATE_WaitingBeneathSand;
                break;
            case PLANT_STATE.CHOMP_FROM_HIDING:
                _SetHurtbox(SHAPE.REVEALED_COMPACT);
                _anim.SetInteger(GL.anim, _mutant_type == EATER_TYPE.MUTANT ? 11 : 1);
                _wait_time = -0.75f;

                PT2.sound_g.PlayUncommonSfx("p1_maneater_ambush", _transform.position,
                    1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position,
                    9, new Vector2(2f, 2f), DIRECTION.UP, "d5b75e");
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y+1f, 0f),
                    2, Vector2.one, DIRECTION.UP, "d5b75e");

                StateFn = _STATE_ChompMotion;
                break;
            case PLANT_STATE.CHOMP_FROM_REVEALED:
                _SetHurtbox(SHAPE.REVEALED_COMPACT);
                _anim.SetInteger(GL.anim, _mutant_type == EATER_TYPE.MUTANT ? 15 : 5);
                _wait_time = -0.75f;

                PT2.sound_g.PlayUncommonSfx("p1_maneater_ambush", _transform.position,
                    1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position,
                    5, new Vector2(2f, 2f), DIRECTION.UP, "d5b75e");

                StateFn = _STATE_ChompMotion;
                break;
            case PLANT_STATE.CHEWING_TO_SPIT:
                _SetHurtbox(SHAPE.REVEALED_COMPACT);
                _anim.SetInteger(GL.anim, _mutant_type == EATER_TYPE.MUTANT ? 12 : 2);

                // When the player is chewed and the save file reports item 107, the timer starts
                // at 3.8, so the spit comes after about 0.2 s instead of 4 s. Without the item,
                // the full 4 s applies, and unless the hair is already pink the hair flag is set
                // for the spit. Liftables start at 2, so they are spat after 2 s.
                if(_swallowed_type == SWALLOW_TYPE.PLAYER)
                {
                    if(PT2.save_file.QL_EvaluateExpression("ITEM_HAVE_COUNT,107,1"))
                    {
                        _wait_time = 3.8f;

                        // Sensitive plants also record an object code when this short chew
                        // happens.
                        if(_is_sensitive)
                            PT2.save_file.OC_Write("used_birdys_shortcut");
                    }
                    else
                    {
                        _wait_time = 0f;
                        if(!PT2.save_file.QL_EvaluateExpression("HAIR_IS,pink"))
                            _gales_hair_changed = true;
                    }
                }
                else
                    _wait_time = 2f;

                StateFn = _STATE_ChewingToSpit;
                break;
            case PLANT_STATE.CHEWING_TO_SWALLOW:
                _SetHurtbox(SHAPE.REVEALED_COMPACT);
                _anim.SetInteger(GL.anim, _mutant_type == EATER_TYPE.MUTANT ? 12 : 2);

                StateFn = _STATE_ChewingToSwallow;
                break;
            case PLANT_STATE.SWALLOWING:
                _SetHurtbox(SHAPE.REVEALED_COMPACT);
                _anim.SetInteger(GL.anim, _mutant_type == EATER_TYPE.MUTANT ? 18 : 8);

                StateFn = _STATE_Swallowing;
                break;
            case PLANT_STATE.SPIT:
                _SetHurtbox(SHAPE.REVEALED_COMPACT);
                _anim.SetInteger(GL.anim, _mutant_type == EATER_TYPE.MUTANT ? 13 : 3);

                StateFn = _STATE_Spitting;
                break;
            case PLANT_STATE.TRANS_TO_IDLE_REVEALED:
                _SetHurtbox(SHAPE.REVEALED_WIDE);
                _anim.SetInteger(GL.anim, _mutant_type == EATER_TYPE.MUTANT ? 14 : 4);

                // Half a second of transition before _STATE_IdleRevealed starts scanning again.
                _wait_time = -0.5f;
                StateFn = _STATE_IdleRevealed;
                break;
            case PLANT_STATE.IDLE_REVEALED:
                _SetHurtbox(SHAPE.REVEALED_WIDE);
                _anim.SetInteger(GL.anim, _mutant_type == EATER_TYPE.MUTANT ? 16 : 6);

                StateFn = _STATE_IdleRevealed;
                break;
            case PLANT_STATE.SPIT_PROJECTILES:
                _SetHurtbox(SHAPE.REVEALED_COMPACT);
                _anim.SetInteger(GL.anim, _mutant_type == EATER_TYPE.MUTANT ? 13 : 3);
                // No caught object is involved here. Setting CACTUS_BOMB makes the spit create a
                // cactus bomb aimed at the player.
                _swallowed_type = SWALLOW_TYPE.CACTUS_BOMB;

                StateFn = _STATE_Spitting;
                break;
            case PLANT_STATE.DYING:
                // Tentacles inside the reach are told "master_defeated" before the plant dies.
                _CountTendrils(true);
                _SetHurtbox(SHAPE.REVEALED_COMPACT);
                _anim.SetInteger(GL.anim, _mutant_type == EATER_TYPE.MUTANT ? 17 : 7);
                // Friendly plants skip the defeat record and its instructions here. They run those
                // instructions when they swallow an enemy instead.
                if (_mutant_type != EATER_TYPE.FRIENDLY)
                    PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);

                PT2.sound_g.PlayUncommonSfx("p1_maneater_death", _transform.position,
                    1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);

                StateFn = _STATE_Dying;
                break;
        }
    }

    /// <summary>
    /// While buried, the plant scans a 2.5 by 0.625 strip just above its base on each step and
    /// ambushes whatever it finds.
    /// </summary>
    void _STATE_WaitingBeneathSand()
    {
        if(_CatchTarget(new Vector2(_transform.position.x - 1.25f, _transform.position.y + 0.625f),
               new Vector2(_transform.position.x + 1.25f, _transform.position.y)))
        {
            if (_swallowed_type == SWALLOW_TYPE.NOTHING)
                return;

            _GoToState(PLANT_STATE.CHOMP_FROM_HIDING);
        }
    }

    /// <summary>
    /// Waits out the negative timer set on entry. The player and liftables then go to
    /// chewing-then-spitting, while bombs and enemies go to chewing-then-swallowing.
    /// </summary>
    void _STATE_ChompMotion()
    {
        if(_wait_time >= 0f)
        {
            if (_swallowed_type == SWALLOW_TYPE.PLAYER || _swallowed_type == SWALLOW_TYPE.LIFTABLE)
                _GoToState(PLANT_STATE.CHEWING_TO_SPIT);
            else
                _GoToState(PLANT_STATE.CHEWING_TO_SWALLOW);
        }
    }

    /// <summary>
    /// While the player is held, this command is sent on every physics step. The spit comes once
    /// _wait_time reaches 4, and mashing in Update brings it sooner.
    /// </summary>
    void _STATE_ChewingToSpit()
    {
        if (_swallowed_type == SWALLOW_TYPE.PLAYER)
        {
            PT2.gale_script.SendGaleCommand(GALE_CMD.MASH_A_SWALLOWED_1);
        }

        if(_wait_time >= 4f)
        {
            _GoToState(PLANT_STATE.SPIT);
        }
    }

    /// <summary>
    /// Bombs and enemies are chewed for 2 s and then swallowed. The damage or healing itself
    /// happens in _Swallow, on the "swallow" event.
    /// </summary>
    void _STATE_ChewingToSwallow()
    {
        if(_wait_time >= 2f)
        {
            _GoToState(PLANT_STATE.SWALLOWING);
        }
    }

    /// <summary>
    /// Moves toward idle 1.5 s after swallowing starts, unless a "finished_swallowing" event does
    /// so earlier.
    /// </summary>
    void _STATE_Swallowing()
    {
        if(_wait_time > 1.5f)
        {
            _GoToState(PLANT_STATE.TRANS_TO_IDLE_REVEALED);
        }
    }

    /// <summary>
    /// Releases the contents after 2 s. If a "spit" event already released them,
    /// _SpitAndReleaseObject returns at once, because the held type was reset to NOTHING.
    /// </summary>
    void _STATE_Spitting()
    {
        if(_wait_time > 2f)
        {
            _SpitAndReleaseObject();
            _GoToState(PLANT_STATE.TRANS_TO_IDLE_REVEALED);
        }
    }

    /// <summary>
    /// Serves both the transition and the idle state. The -0.5 timer from TRANS_TO_IDLE_REVEALED
    /// stops it scanning for the first half second.
    /// </summary>
    void _STATE_IdleRevealed()
    {
        if (_wait_time < 0f)
            return;

        // The revealed scan area sits higher than the buried one: 2.3 wide, from 1.25 to 2.4375
        // above the base.
        if(_CatchTarget(new Vector2(_transform.position.x - 1.15f, _transform.position.y + 2.4375f),
            new Vector2(_transform.position.x + 1.15f, _transform.position.y + 1.25f)))
        {
            if (_swallowed_type == SWALLOW_TYPE.NOTHING)
                return;

            _GoToState(PLANT_STATE.CHOMP_FROM_REVEALED);
        }
    }

    /// <summary>
    /// multi_var still holds the hp cap on entry, so the first step (e.g. 51 &gt; 9) puffs at once
    /// and resets it to 0. After that, a puff comes every tenth physics step.
    /// </summary>
    void _STATE_Dying()
    {
        multi_var++;
        if(multi_var > 9)
        {
            multi_var = 0;

            Vector3 ppos = new Vector3(_transform.position.x - 1.2f + 2.4f * UnityEngine.Random.value,
                _transform.position.y + 1.6f * UnityEngine.Random.value, 0f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, ppos, -2,
                Vector2.one, DIRECTION.UP, UnityEngine.Random.value < 0.5f ? "9e578d" : "6e579e");
        }

        // _wait_time was reset on entering DYING, so the plant lingers for 3 s before it is
        // recycled.
        if (_wait_time <= 3f)
            return;

        ObjectPoolExtensions.Recycle(gameObject);
        PT2.sound_g.PlayCommonSfx(101, _transform.position, 1f, 0.7f, GL.M_RandomPitch(1f, 0.1f), 0f);

        // Loot drops only when no defeat instructions were given.
        if(_defeated_GIS == null)
            PT2.item_gen.DropLoot(_transform.position, _mutant_type == EATER_TYPE.MUTANT ? "P1_MUTANTEATER" : "P1_MANEATER");

        Vector3 soul_pos = new Vector3(_transform.position.x, _transform.position.y + 0.6f, 0f);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, soul_pos, 5,
            Vector2.one, DIRECTION.UP, "9e578d");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, soul_pos, 6,
            Vector2.one, DIRECTION.UP, "6e579e");
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime returns the fixed step, so all three timers advance in
    /// physics time. The tendril check runs after the state step, and only once a state exists.
    /// </summary>
    void FixedUpdate()
    {
        _wait_time += Time.deltaTime;
        _time_since_tendril_spawned += Time.deltaTime;
        _tendril_timer += Time.deltaTime;

        if(StateFn != null)
        {
            StateFn();

            if(_tendril_timer > 2f)
            {
                _tendril_timer = -0.5f * UnityEngine.Random.value;
                if (_OkayToSpawnTendril())
                    _SendOutTendril();
            }
        }
    }

    /// <summary>
    /// Handles mashing while the player is being chewed. Each frame with D-pad up pressed while the
    /// player is devoured adds 0.25 s to _wait_time. For example, eight presses from zero bring the
    /// 4 s spit threshold forward to 2 s.
    /// </summary>
    void Update()
    {
        if(StateFn == _STATE_ChewingToSpit && _swallowed_type == SWALLOW_TYPE.PLAYER
            && PT2.director.control.DPAD_U_PRESSED
            && PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COMBO_DEVOURED))
        {

            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST,
                _transform.position + GL.M_Vec2ToVec3(GL.M_GetRandomVec2(UnityEngine.Random.value)),
                0, Vector2.one, DIRECTION.UP);

            PT2.camera_control.ActionKick(GL.M_GetRandomVec2(0.3f), 0.75f);

            if(StateFn == _STATE_ChewingToSpit)
            {
                PT2.sound_g.PlayCommonSfx(21 + UnityEngine.Random.Range(0, 3), _transform.position,
                    1f, 0.3f, GL.M_RandomPitch(1f, 0.1f), 0f);
                _wait_time += 0.25f;
            }
            else
            {
                PT2.sound_g.PlayCommonSfx(21 + UnityEngine.Random.Range(0, 3), _transform.position,
                   1f, 0.3f, GL.M_RandomPitch(1.3f, 0.05f), 0f);
            }
        }
    }

    // ---------------------------------------------
    // Miscellaneous Methods and Nested Functions

    void _SetHurtbox(SHAPE shape)
    {
        // Buried plants have no platform collider and no active hurtbox. Compact states use a 1.07
        // square hurtbox at the centre, and the wide idle states use a 1.5 square shifted 0.5
        // down.
        if(shape == SHAPE.BENEATH_SAND)
        {
            _platbox.enabled = false;
            _hurtbox.Activate(false, 0f, 0f);
        }
        else if(shape == SHAPE.REVEALED_COMPACT)
        {
            _platbox.enabled = true;
            _hurtbox.Activate(true, 0f, 0f);
            _hurtbox.SetColliderSize(new Vector2(1.07f, 1.07f), Vector2.zero);
        }
        else
        {
            _platbox.enabled = true;
            _hurtbox.Activate(true, 0f, 0f);
            _hurtbox.SetColliderSize(new Vector2(1.5f, 1.5f), new Vector2(0f, -0.5f));
        }
    }

    bool _CatchTarget(Vector2 scan_area_pt_A, Vector2 scan_area_pt_B)
    {
        // The held object is cleared before every scan, so a false return always leaves the plant
        // holding nothing.
        _swallowed_type = SWALLOW_TYPE.NOTHING;
        _swallowed_victim = null;

        // The plant's own layer is IGNORE during the scan and goes back to ENEMY after it, so its
        // own colliders are not returned when the mask covers the enemy layer. Only the first
        // collider found is handled.
        gameObject.layer = GL.num_layer_IGNORE;
        Collider2D col = Physics2D.OverlapArea(scan_area_pt_A, scan_area_pt_B, _scan_mask);
        gameObject.layer = GL.num_layer_ENEMY;

        if (col)
        {
            if(col.gameObject.layer == GL.num_layer_PLAYER)
            {
                // Within 2.5 s of the last spit, the player is not caught again.
                if (Time.time - _prev_time_spit_player < 2.5f)
                    return false;

                PT2.sound_g.PlayCommonSfx(155, _transform.position, 1f, 0.3f, 1f, 0f);

                // The player is pulled to 0.5 above the plant's base over 0.2 s, and tentacles in
                // reach are told to retreat.
                PT2.gale_script.SendGaleCommand(GALE_CMD.COMBOED_EATENED);
                _swallowed_type = SWALLOW_TYPE.PLAYER;
                LeanTween.move(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), new Vector3(
                    _transform.position.x, _transform.position.y + 0.5f,
                    0f), 0.2f);
                _CountTendrils(true);

                return true;
            }
            else if(col.gameObject.layer == GL.num_layer_LIFTABLE)
            {
                _swallowed_type = SWALLOW_TYPE.LIFTABLE;
                _swallowed_victim = col.gameObject;

                // A caught liftable must carry a BoxLogic. Bombs are tracked as BOMB, so they are
                // swallowed rather than spat.
                BoxLogic bl = _swallowed_victim.GetComponent<BoxLogic>();
                if (bl._what == BoxLogic.WHAT.P1_GALE_BOMB)
                    _swallowed_type = SWALLOW_TYPE.BOMB;

                // If the player is carrying the object, the lift connection is broken first.
                bool was_grabbed = (bl == PT2.gale_script.GetLiftableMover()._logic);
                if (was_grabbed)
                {
                    PT2.gale_script.GetLiftableMover().BreakConnection(default(Vector2), false);
                    PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CONNECTION_BROKE);
                }

                PT2.sound_g.PlayCommonSfx(155, _transform.position, 1f, 0.3f, 1f, 0f);
                // The object's physics are frozen while it is inside: collider off, kinematic and
                // still. The spit restores them for liftables.
                if (bl._is_box)
                    bl._box_collider.enabled = false;
                else
                    bl._circle_collider.enabled = false;

                bl._rb.isKinematic = true;
                bl._rb.velocity = Vector2.zero;

                if(_swallowed_type != SWALLOW_TYPE.BOMB)
                {
                    LeanTween.move(col.gameObject, _transform.position, 0.2f);
                }
                else
                {
                    // Bombs are recycled by _RecycleEatenObject as soon as the 0.2 s pull ends.
                    // The type stays BOMB, so _Swallow still applies the damage.
                    LeanTween.move(col.gameObject, _transform.position, 0.2f).setOnComplete(_RecycleEatenObject);
                }

                return true;
            }
            else if(col.gameObject.layer == GL.num_layer_ENEMY ||
                col.gameObject.layer == GL.num_layer_CUSTOMPARTICLE)
            {
                // Enemies and particles without IMessageInterface are ignored. Those that have it
                // are told "about_to_be_devoured" now and "devoured" when the pull ends.
                IMessageInterface ii = (IMessageInterface)col.gameObject.GetComponent(typeof(IMessageInterface));
                if(ii != null)
                {
                    PT2.sound_g.PlayCommonSfx(155, _transform.position, 1f, 0.3f, 1f, 0f);

                    _swallowed_type = SWALLOW_TYPE.ENEMY;
                    _swallowed_victim = col.gameObject;
                    ii.InformStringEvent("about_to_be_devoured");

                    LeanTween.move(col.gameObject, _transform.position, 0.2f).setOnComplete(_RecycleEatenObject);
                    return true;
                }
            }
        }

        return false;
    }

    void _RecycleEatenObject()
    {
        // Runs when a pull tween ends. If the victim was deactivated during the pull, the plant
        // forgets it entirely, so _Swallow later neither damages nor heals.
        if (_swallowed_victim == null)
            return;

        if(!_swallowed_victim.activeInHierarchy)
        {
            _swallowed_type = SWALLOW_TYPE.NOTHING;
            _swallowed_victim = null;
            return;
        }

        if (_swallowed_type == SWALLOW_TYPE.BOMB)
            ObjectPoolExtensions.Recycle(_swallowed_victim);
        else if(_swallowed_type == SWALLOW_TYPE.ENEMY)
        {
            IMessageInterface mi = (IMessageInterface)_swallowed_victim.gameObject.GetComponent(typeof(IMessageInterface));
            if (mi != null)
                mi.InformStringEvent("devoured");
        }

        // Only the victim reference is cleared here. The type is kept so that _Swallow can act on
        // it.
        _swallowed_victim = null;
    }

    void _Swallow()
    {
        // A swallowed bomb costs the plant 25 hp: a regular plant at 50 drops to 25, and two bombs
        // leave it at 0. No state change happens here, so death follows when the cycle returns to
        // idle through _GoToState.
        if(_swallowed_type == SWALLOW_TYPE.BOMB)
        {
            PT2.sound_g.PlayUncommonSfx("p1_gut_explosion", _transform.position, 1f, 0.3f, 1f, 0f);
            PT2.sound_g.PlayUncommonSfx("p1_maneater_pain", _transform.position, 1f, 0.4f,
                GL.M_RandomPitch(1f, 0.1f), 0f);
            PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.35f, 0.2f, 2, 2, true);
            PT2.juicer.J_BCFlashAdvanced(_sprite, false, GL.C_HexToColor("ff4242"), Color.white, 0.5f, 3);

            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 8,
                Vector2.one, DIRECTION.NONE, "4dd260");

            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                new Vector3(_transform.position.x, _transform.position.y + 2.5f, 0f), -1, 0.7f * Vector2.one, DIRECTION.UP, GL.black_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
               new Vector3(_transform.position.x - 0.75f, _transform.position.y + 2f, 0f), -1, 0.7f * Vector2.one, DIRECTION.UP, GL.black_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
               new Vector3(_transform.position.x + 0.75f, _transform.position.y + 2f, 0f), -1, 0.7f * Vector2.one, DIRECTION.UP, GL.black_color);

            int dmg = 25;
            hp -= dmg;
            PT2.item_gen.DisplayNumber(_transform.position, dmg, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
        }

        // An enemy heals 10, capped at multi_var. On a regular plant, 45 becomes 50, not 55.
        if(_swallowed_type == SWALLOW_TYPE.ENEMY)
        {
            hp += 10;
            if (hp > multi_var)
                hp = multi_var;

            PT2.sound_g.PlayGlobalCommonSfx(161, 1f, 1f, 2);
            PT2.sound_g.PlayUncommonSfx("p1_boss_swallow", _transform.position, 1f, 0.5f, 1f, 0f);

            PT2.item_gen.DisplayNumber(new Vector3(_transform.position.x, _transform.position.y + 2f, 0f), 10, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_GREEN).MOD_AddDuration(0.5f).MOD_SetGoalScaleSize(1f);
            _swallowed_type = SWALLOW_TYPE.NOTHING;

            // Friendly plants run their defeat instructions each time they swallow an enemy.
            if(_mutant_type == EATER_TYPE.FRIENDLY)
            {
                if(_defeated_GIS != null)
                    PT2.GIS_ProcessInstructions(_defeated_GIS, Vector3.zero);
            }
        }
    }

    void _SpitAndReleaseObject()
    {
        // Releases whatever is held at a point above the mouth (2.65 up for liftables, 2
        // otherwise) and then resets both held fields, so a second call before the next catch does
        // nothing. It is called from _STATE_Spitting and from the "spit" event.
        if (_swallowed_type == SWALLOW_TYPE.NOTHING)
            return;

        Vector3 pt = new Vector3(_transform.position.x, _transform.position.y +
            (_swallowed_type == SWALLOW_TYPE.LIFTABLE ? 2.65f : 2f), 0f);
        PT2.sound_g.PlayUncommonSfx("p1_boss_spit", _transform.position, 1f, 0.3f, 1.2f, 0f);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, pt, 6, 0.5f * Vector2.one, DIRECTION.NONE, "6dcff6");

        if(_swallowed_type == SWALLOW_TYPE.PLAYER)
        {
            // The platform collider is off during a player spit. The next state change turns it
            // back on through _SetHurtbox.
            _platbox.enabled = false;

            // If the player is no longer reported as devoured, they are neither moved nor hit.
            if (!PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COMBO_DEVOURED))
                return;

            Transform gale_t = PT2.gale_script.GetTransform();

            PT2.gale_script.SendGaleCommand(GALE_CMD.UNCOMBOED_SPAT_OUT);

            // The spit attack uses the mutant stat for mutants, "p1_maneater_spit_ex" for a
            // sensitive plant when item 107 is held, and the regular stat otherwise.
            Hitbox.AttackStat ast = _mutant_type == EATER_TYPE.MUTANT ? DB.AT_map["p1_mutanteater_spit"] :
                (_is_sensitive && PT2.save_file.QL_EvaluateExpression("ITEM_HAVE_COUNT,107,1")) ?
                DB.AT_map["p1_maneater_spit_ex"] : DB.AT_map["p1_maneater_spit"];

            
            // The player is placed at the spit point, and the camera refinds them before the
            // hitbox is borrowed there.
            gale_t.position = pt;
            PT2.camera_control.RefindGale();

            ast.knock_back_angle = 90f;
            PT2.item_gen.BorrowHitbox(0.1f, true, gale_t.position,
                Vector2.one, ast, _transform);
            // Starts the 2.5 s window in which _CatchTarget ignores the player.
            _prev_time_spit_player = Time.time;

            // Only when the hair flag was set in CHEWING_TO_SPIT: the hair colour variable is set
            // to 0 and applied, and a status message is shown.
            if(_gales_hair_changed)
            {
                _gales_hair_changed = false;

                PT2.sound_g.PlayCommonSfx(157, _transform.position, 1f, 0f, 1f, 0.5f);
                PT2.GIS_ProcessInstructions("VAR_SET,hair_color,0|CHANGE_HAIR", Vector3.zero);
                PT2.display_messages.DisplayMessage(DB.TRANSLATE_map["HAIR_ERASED"], DisplayMessagesLogic.MSG_TYPE.GALE_MINUS_STATUS);
            }
        }
        else if(_swallowed_type == SWALLOW_TYPE.LIFTABLE)
        {
            // The liftable gets its collider and physics back and is launched straight up at 25
            // from the spit point, flagged as thrown by the player.
            BoxLogic bl = _swallowed_victim.GetComponent<BoxLogic>();
            bl.thrown_by_player = true;

            if (bl._is_box)
                bl._box_collider.enabled = true;
            else
                bl._circle_collider.enabled = true;

            bl._rb.isKinematic = false;
            bl._rb.velocity = new Vector2(0f, 25f);
            _swallowed_victim.transform.position = pt;
        }
        else if(_swallowed_type == SWALLOW_TYPE.CACTUS_BOMB)
        {
            // Aims a new cactus bomb at the player, with an angle argument that grows with
            // distance. At 6 units away, (6/2)*3.1415926 ≈ 9.42, which is passed as about 6.28.
            // The velocity is clamped to 30, and spin is added against the direction of travel
            // (-75 torque when moving right).
            GameObject gg = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_CACTI_BOMB,
                pt, DIRECTION.NONE);
            gg.GetComponent<FruitLogic>().Initialize(_mutant_type == EATER_TYPE.MUTANT ? 4 : 1);

            Rigidbody2D rb = gg.GetComponent<Rigidbody2D>();
            float dist = Vector2.Distance(pt, PT2.gale_script.GetTransform().position);
            float angle = (dist/2f)*3.1415926f;
            Vector2 vel = GL.M_CalculateProjectileArcVelocity(pt, PT2.gale_script.GetTransform().position,
                angle / 1.5f, (-9.8f) * rb.gravityScale);
            vel = Vector2.ClampMagnitude(vel, 30f);
            rb.velocity = vel;

            rb.angularVelocity = 0f;
            rb.AddTorque(vel.x > 0f ? -75f : 75f);
        }

        _swallowed_type = SWALLOW_TYPE.NOTHING;
        _swallowed_victim = null;
    }

    int _CountTendrils(bool signal_retreat)
    {
        int cnt = 0;

        // Returns 0 when the tentacle prefab is not loaded. Otherwise it counts spawned tentacles
        // whose x lies within the reach, without checking y, and can tell each one
        // "master_defeated".
        if (!LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemyTentacle"))
            return 0;

        List<GameObject> gg = ObjectPoolExtensions.GetSpawned(LevelBuildLogic.prefabs_in_memory["EnemyTentacle"]);
        for(int i = 0; i < gg.Count; i++)
        {
            Vector3 pt = gg[i].transform.position;
            if(pt.x <= _reach_bottom_rt.x && pt.x >= _reach_top_lt.x)
            {
                if(signal_retreat)
                    gg[i].GetComponent<TentacleLogic>().InformStringEvent("master_defeated");
                cnt++;
            }
        }

        return cnt;
    }

    bool _OkayToSpawnTendril()
    {
        // A spawn needs vines enabled, hp not below zero, 5 s since the last spawn, and the player
        // not held. The player's x must also be strictly inside the reach, with at most 3
        // tentacles already there, so up to 4 can exist at once.
        if (!_can_spawn_vines)
            return false;

        if (hp < 0)
            return false;

        if (_time_since_tendril_spawned < 5f)
            return false;

        if (_swallowed_type == SWALLOW_TYPE.PLAYER)
            return false;

        float gale_x = PT2.gale_script.GetTransform().position.x;
        if (!(gale_x > _reach_top_lt.x && gale_x < _reach_bottom_rt.x))
            return false;

        int count_on_screen = _CountTendrils(false);
        if (count_on_screen > 3)
            return false;

        return true;
    }

    bool _SendOutTendril()
    {
        // Chooses an x beside the player, 0.8 to 1.2 away, on the far side from the plant (75%) or
        // the near side (25%). With the plant at x 0, the player at 3 and an offset of 1, the
        // result is 4, or 2 after the flip.
        Vector3 gale_pos = PT2.gale_script.GetTransform().position;
        bool from_left = _transform.position.x < gale_pos.x;
        if (UnityEngine.Random.value < 0.25f)
            from_left = !from_left;

        float offset = 0.8f + 0.4f * UnityEngine.Random.value;
        float range_x = from_left ? gale_pos.x + offset : gale_pos.x - offset;

        // If the chosen side leaves the reach, the other side is tried. If both leave it, nothing
        // spawns.
        if(!(range_x > _reach_top_lt.x && range_x < _reach_bottom_rt.x))
        {
            range_x = from_left ? gale_pos.x - offset : gale_pos.x + offset;
        }

        if (!(range_x > _reach_top_lt.x && range_x < _reach_bottom_rt.x))
            return false;


        // Casts down from the reach top through its full height plus 3, e.g. 8 + 3 = 11 for the
        // default reach, and places the tentacle at the first ground hit. With no hit, nothing
        // spawns and the cooldown is not restarted.
        float dist = Mathf.Abs(_reach_top_lt.y - _reach_bottom_rt.y) + 3f;
        RaycastHit2D hitray = Physics2D.Raycast(new Vector2(range_x, _reach_top_lt.y), -Vector2.up, dist, GL.mask_GROUND);

        if (hitray)
        {
            Vector3 final_pos = new Vector3(range_x, _reach_top_lt.y - hitray.distance, 0f);
            GameObject gg = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_TENTACLE,
                final_pos, DIRECTION.NONE);
            gg.GetComponent<TentacleLogic>().SetTentacle(TentacleLogic.TENTACLE_TYPE.P1_MANEATERS, 
                _mutant_type == EATER_TYPE.MUTANT);

            _time_since_tendril_spawned = 0f;
            return true;
        }

        return false;
    }

    // ---------------------------------------------
    // Interfaces

    public void InformStringEvent(string event_message)
    {
        // Unrecognised event names throw, so every event sent to the plant must match one of these
        // cases.
        switch(event_message) {
            default:
                throw new System.Exception("Unrecognized String Event for ManEater!!");

            case "prepare_to_spit":
                PT2.juicer.J_ShakeZero(_sprite.transform, 0.4f, 0.03125f);
                break;
            case "prepare_to_swallow":
                PT2.juicer.J_ShakeZero(_sprite.transform, 0.25f, 0.03125f);
                break;
            case "spit":
                _SpitAndReleaseObject();
                break;
            case "chew":
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL,
                    new Vector3(_transform.position.x, _transform.position.y + 2f, 0f), 3, 0.5f * Vector2.one,
                    DIRECTION.NONE, "6dcff6");
                PT2.sound_g.PlayUncommonSfx("p1_maneater_chew", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);

                // While the player is held in CHEWING_TO_SPIT, each chew also borrows a damaging
                // hitbox at the plant.
                if(StateFn == _STATE_ChewingToSpit && _swallowed_type == SWALLOW_TYPE.PLAYER)
                PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position, Vector2.one, DB.AT_map[_mutant_type ==
                    EATER_TYPE.MUTANT ? "p1_mutanteater_chew" : "p1_maneater_chew"], _transform);
                break;
            case "finished_spitting":
            case "finished_swallowing":
                // These events move to the transition state early. The timers in _STATE_Spitting
                // and _STATE_Swallowing do the same if no event arrives.
                _GoToState(PLANT_STATE.TRANS_TO_IDLE_REVEALED);
                break;
            case "swallow":
                _Swallow();
                break;
            case "mouth_ready":
                _anim.SetInteger(GL.anim, _mutant_type == EATER_TYPE.MUTANT ? 16 : 6);
                // Goes straight to IDLE_REVEALED, skipping any remaining transition delay.
                _GoToState(PLANT_STATE.IDLE_REVEALED);
                break;
            case "wilted":
                // The buried shape removes the platform collider and the hurtbox without changing
                // state.
                _SetHurtbox(SHAPE.BENEATH_SAND);
                break;
        }
    }

    public void InformEvent(int event_id)
    {}

    /// <summary>
    /// Any jump on the plant bounces the player up at 7 and sideways at 4, away from the plant's
    /// centre.
    /// </summary>
    public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity) {
        PT2.sound_g.PlayUncommonSfx("p1_puki_bounce", _transform.position, 1f, 0.5f, 1f, 0f);
        velocity.x = bouncer_transform.position.x > _transform.position.x ? 4f : -4f;
        velocity.y = 7f;

        return GALE_JUMP_RXN.BOUNCE_REPELLED;
    }

    /// <summary>
    /// Applies a hit and returns true once hp is at or below zero. A plant that is idle at that
    /// moment starts dying now, while a busy one dies on its next return to idle through
    /// _GoToState.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.25f, 0.1f, 2, 2, true);
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);

        if(attack_result.final_damage_transferred > 5)
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4,
            Vector2.one, DIRECTION.NONE, "4dd260");
        hp -= attack_result.final_damage_transferred;

        if(hp <= 0)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 2,
               Vector2.one, DIRECTION.NONE, "4dd260");

            if(StateFn == _STATE_IdleRevealed)
            _GoToState(PLANT_STATE.DYING);

            return true;
        }

        // A surviving plant hit when _wait_time in an idle state exceeds 1 s spits a cactus bomb
        // in reply. Other hits only cost hp.
        if(StateFn == _STATE_IdleRevealed && _wait_time > 1f)
        {
            _GoToState(PLANT_STATE.SPIT_PROJECTILES);
            return false;
        }

        return false;
    }
}
