/*
 * Runs one fish in the water as a timer-driven state machine. Initialize sets per-species size,
 * mouth offset, speed and minigame difficulty, then enters INITALIZING. FixedUpdate adds to
 * _wait_time and calls whichever method StateFn holds. _GoToState makes every change of state: it
 * clears the shared timer, counter and reel force, finds the water surface height when that is
 * still unknown, and installs the next StateFn. Idle, homing and wandering fish keep checking for
 * a lure, which leads through interest and biting to a fight run by the fishing minigame. The
 * fight ends in an escape or in a three-step catch that throws the fish to the player, updates the
 * save file, drops loot and recycles the object.
 */
using UnityEngine;
using System;




public class FishLogic : MonoBehaviour {
    /// <summary>
    /// Shared by all fish and flipped on each Initialize call, so fish initialized one after
    /// another alternate. The first call goes 0→1 and gives a 0.3 vertical offset. The second goes
    /// 1→0 and gives a 0.3 horizontal offset.
    /// </summary>
    static int _WATER_ROTATION_OFFSET = 0;
    /// <summary>
    /// Initialize fills this with Enum.Parse, so the type text it receives must match one of these
    /// names exactly or the parse throws.
    /// </summary>
    enum FISH_TYPE { FISH_S, FISH_M, FISH_L, TURTLE, SUN, SHRIMP, CLOWN, ANGLER, SHARK, SQUID, INVISI_FISH, TADPOLE, MERMAID, };
    /// <summary>
    /// _GoToState links each value to a _STATE_ method, except SCARE, which reuses
    /// _STATE_SwimAimlessly and only changes the entry setup.
    /// </summary>
    enum STATE { INITALIZING, IDLE, SWIM_AIMLESSLY, GO_HOME, SCARE, INTERESTED, INITIATE_BITE, FIGHTING, ESCAPED, CAUGHT_1, CAUGHT_2, CAUGHT_3, }
    enum FISH_ANIM { IDLE, SWIM, SWIM_FAST, CAUGHT }
    enum MOVEMENT_BEHAVIOR { STATIC, WANDER }
    /// <summary>
    /// Only _SetHardness reads this. LVL_40 has no case of its own and is handled by that switch's
    /// default branch.
    /// </summary>
    enum DIFFICULTY { LVL_10, LVL_20, LVL_25, LVL_30, LVL_40, }

    /// <summary>
    /// The per-tick behaviour of the current state, called from FixedUpdate. While it is null the
    /// fish does nothing. It is null before Initialize, and _DropLoot clears it for MERMAID.
    /// </summary>
    System.Action StateFn;
    Animator _anim;
    SpriteRenderer _sprite;

    Transform _transform;
    BoxCollider2D _platbox;
    Rigidbody2D _rb;
    [SerializeField]
    public Transform _mouth_transform;

    /// <summary>
    /// Units per second. States multiply it by Time.deltaTime before calling MovePosition.
    /// _HandleRotations reads its y sign and size to tilt the sprite, so states that move by other
    /// means still set it.
    /// </summary>
    Vector2 _velocity;
    /// <summary>
    /// Spawn position taken in Initialize. It is the centre of the random wander box and the target
    /// of GO_HOME.
    /// </summary>
    Vector2 _home_base;
    /// <summary>
    /// Seconds since the last _GoToState. Entry code may seed it: IDLE starts it at 0–2 s, and the
    /// go-home arrival sets it to -3600 to put off the idle timeout.
    /// </summary>
    float _wait_time;
    /// <summary>
    /// Tick counter that each state reuses for its own rhythm (bait scans, bubbles, facing,
    /// splashes). SCARE sets it to -1000, which stops bait scans and makes Scare ignore new scares
    /// while the fish flees.
    /// </summary>
    int _misc_counter;
    /// <summary>
    /// Passed to the save file in _DropLoot when the fish is caught.
    /// </summary>
    string _object_code;
    /// <summary>
    /// When not null it goes to the save file with the object code, and _DropLoot then skips the
    /// species loot.
    /// </summary>
    string _defeated_GIS;

    FISH_TYPE _fish_type;
    MOVEMENT_BEHAVIOR _movement_behavior;

    bool needs_dedicated_turning;
    /// <summary>
    /// Set only when extra_attrs is "decorative". Such a fish never bites, makes no bubbles and has
    /// a fixed surface height.
    /// </summary>
    bool _is_decorative;
    /// <summary>
    /// Set only when extra_attrs is "no_bites". Such a fish never runs _ScanForBait, so it never
    /// reaches INTERESTED.
    /// </summary>
    bool _doesnt_bite;

    /// <summary>
    /// Lure found by _ScanForBait. The interested, bite, fight and caught states all read it, so
    /// those states are only reached after a scan has found a lure.
    /// </summary>
    Transform _fish_lure_transform;
    /// <summary>
    /// Holds two different things. While wandering or fleeing it is the target velocity that
    /// _velocity steers toward. From FIGHTING onward it is the rod point taken from the lure, which
    /// the reel force pulls toward.
    /// </summary>
    Vector3 _fish_rod_origin;
    /// <summary>
    /// Reel pull strength. _ReelFish moves it by 0.5 per tick toward 20 while the player reels and
    /// toward 0 otherwise. _GoToState resets it to 0.
    /// </summary>
    float _players_force_coefficient;
    Vector3 _destination;

    /// <summary>
    /// Radius of the circle around the lure on which an interested fish hovers.
    /// </summary>
    float _preferred_follow_dist;
    /// <summary>
    /// Sideways gap kept from the lure in _UpdateSpeedAndDirection. Its sign is chosen by which
    /// side the lure is on.
    /// </summary>
    float _follow_lure_offset_x;
    [SerializeField]
    public float _follow_lure_offset_y;
    /// <summary>
    /// World y of the water surface, with 0 meaning not yet known. Swimming states keep the fish
    /// 0.3–0.5 below it, and the reel clamps against it.
    /// </summary>
    float _water_limit;
    /// <summary>
    /// Distance to the destination when a swim leg starts. _STATE_SwimAimlessly compares against it
    /// to tell when the fish has overshot.
    /// </summary>
    float _dx_to_destination; 
    /// <summary>
    /// Point beside and above the player, written by _UpdateGalesRodPoint.
    /// </summary>
    Vector3 _gales_rod_point;
    /// <summary>
    /// Per-species cruise speed. Wandering targets this speed, and fleeing targets 1.5 times it.
    /// </summary>
    float _top_speed;

    //fling data
    float _fish_stamina;
    float _movement_variance;
    float _reversal_chance;
    float _section_speed_degrees;
    float _phase_duration;
    FishingGameLogic.SECTION_WIDTH _section_width;


    /// <summary>
    /// Caches components. The SpriteRenderer is found among the children, and the Animator is
    /// expected on that same sprite object, so _PlayAnim depends on that layout.
    /// </summary>
    void Awake() {
        _transform = transform;
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _anim = _sprite.GetComponent<Animator>();
        _platbox = GetComponent<BoxCollider2D>();
        _rb = GetComponent<Rigidbody2D>();
    }
    /// <summary>
    /// Must be called before the fish does anything, because it installs the first StateFn. It
    /// resets every per-spawn field, so a reused object starts clean. Place the object first: the
    /// current position becomes the home base.
    /// </summary>
    public void Initialize(string fish_type_desc, string fish_move_behavior, bool face_right, string graphic_sort, string object_code, string defeated_GIS, string extra_attrs, bool use_all_bright) {



        #region Which extra attributes does this fish have?
        _is_decorative = false;
        _doesnt_bite = false;
        // extra_attrs is compared for exact equality, so only one of the two flags can be set per
        // fish, and any other text leaves both false.
        if (extra_attrs != null) {
            if (extra_attrs == "no_bites") {
                _doesnt_bite = true;
            }
            if (extra_attrs == "decorative") {
                _is_decorative = true;
            }
        }
        #endregion
        //must bypass water collider to fall into it
        gameObject.layer = GL.num_layer_DEADRESTED;

        //set id and connective data
        _fish_type = (FISH_TYPE)Enum.Parse(typeof(FISH_TYPE), fish_type_desc);
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;

        // A null movement text gives a wandering fish. Only STATIC changes behaviour, in Idle and
        // in Scare.
        if(fish_move_behavior != null) {
            _movement_behavior = (MOVEMENT_BEHAVIOR)Enum.Parse(typeof(MOVEMENT_BEHAVIOR), fish_move_behavior);
        }
        else {
            _movement_behavior = MOVEMENT_BEHAVIOR.WANDER;
        }
        
        //restore defaults
        _sprite.transform.localEulerAngles = Vector3.zero;
        _sprite.material = use_all_bright ? PT2.light_eng.always_bright_group : PT2.light_eng.adaptive_light_group;

        //set graphic sort order
        if (graphic_sort != null) {
            GL.ResolveSpriteRenderOrder(_sprite, graphic_sort);
        }
        else {
            GL.ResolveSpriteRenderOrder(_sprite, GL.M_CreateSortOrder_GameObjects40s());
        }

        //vertical and horizontal facing fish at the same time look visually overlaped & crowded, this prevents that
        _WATER_ROTATION_OFFSET = (_WATER_ROTATION_OFFSET + 1) % 2;
        if (_WATER_ROTATION_OFFSET == 0) {
            _follow_lure_offset_x = 0.3f;
            _follow_lure_offset_y = 0.0f;
        }
        else {
            _follow_lure_offset_x = 0.0f;
            _follow_lure_offset_y = 0.3f;
        }
        // A 0 here makes the next _GoToState (other than INITALIZING) look up the water under the
        // fish again.
        _water_limit = 0f;
        _home_base = _transform.position;

        #region Init fish data
        // Per-species geometry and speed. TADPOLE shares FISH_S values, and MERMAID copies the
        // SHARK box and mouth but uses LVL_30. _mouth_transform sits under the flipped transform,
        // so its positive x follows the fish's facing.
        switch (_fish_type) {
            case FISH_TYPE.FISH_S:
            case FISH_TYPE.TADPOLE:
                _preferred_follow_dist = 0.75f;
                // The mouth position decides where the lure ends up: biting moves the body so this
                // point meets the lure, and the caught states pin the lure to it.
                _mouth_transform.localPosition = new Vector3(0.5f - 0.125f, 0, 0);
                // This box also sets the splash bounds when the fish leaves the water in CAUGHT_2.
                _platbox.size = new Vector2(0.75f, 0.5f);
                _top_speed = 5f;
                _SetHardness(DIFFICULTY.LVL_10);
                break;
            case FISH_TYPE.FISH_M:
                _preferred_follow_dist = 0.75f;
                _mouth_transform.localPosition = new Vector3(0.5f, 0, 0);
                _platbox.size = new Vector2(1f, 0.5f);
                _top_speed = 4.0f;
                _SetHardness(DIFFICULTY.LVL_20);
                break;
            case FISH_TYPE.INVISI_FISH:
                _preferred_follow_dist = 0.75f;
                _mouth_transform.localPosition = new Vector3(0.5f, 0, 0);
                _platbox.size = new Vector2(1f, 0.5f + 0.125f);
                _top_speed = 4.0f;
                _SetHardness(DIFFICULTY.LVL_25);
                break;
            case FISH_TYPE.FISH_L:
                _preferred_follow_dist = 0.75f;
                _mouth_transform.localPosition = new Vector3(0.5f + 0.125f, 0, 0);
                _platbox.size = new Vector2(1.25f, 0.5f + 0.125f);
                _top_speed = 3.0f;
                _SetHardness(DIFFICULTY.LVL_30);
                break;
            case FISH_TYPE.SHARK:
                _preferred_follow_dist = 0.75f;
                _mouth_transform.localPosition = new Vector3(1.3f, -0.1875f - 0.125f, 0);
                _platbox.size = new Vector2(1.75f + 0.875f, 1f);
                _top_speed = 3.0f;
                _SetHardness(DIFFICULTY.LVL_40);
                break;
            case FISH_TYPE.SQUID:
                _preferred_follow_dist = 0.75f;
                _mouth_transform.localPosition = new Vector3(0, 0, 0);
                _platbox.size = new Vector2(0.75f, 1f);
                _top_speed = 3.0f;
                _SetHardness(DIFFICULTY.LVL_10);
                break;
            case FISH_TYPE.MERMAID:
                _preferred_follow_dist = 0.75f;
                _mouth_transform.localPosition = new Vector3(1.3f, -0.1875f - 0.125f, 0);
                _platbox.size = new Vector2(1.75f + 0.875f, 1f);
                _top_speed = 3.0f;
                _SetHardness(DIFFICULTY.LVL_30);
                break;

            case FISH_TYPE.TURTLE:
                _preferred_follow_dist = 0.75f;
                _mouth_transform.localPosition = new Vector3(0.3125f, 0, 0);
                _platbox.size = new Vector2(0.9375f, 0.562f);
                _top_speed = 3.0f;
                _SetHardness(DIFFICULTY.LVL_25);
                break;
            case FISH_TYPE.SUN:
                _preferred_follow_dist = 0.75f;
                _mouth_transform.localPosition = new Vector3(0.5f - 0.125f, 0, 0);
                _platbox.size = new Vector2(0.875f, 1f + 0.125f);
                _top_speed = 3.0f;
                _SetHardness(DIFFICULTY.LVL_10);
                break;
            case FISH_TYPE.CLOWN:
                _preferred_follow_dist = 0.75f;
                _mouth_transform.localPosition = new Vector3(0.5f - 0.125f, 0, 0);
                _platbox.size = new Vector2(1.1875f, 1f);
                _top_speed = 5.0f;
                _SetHardness(DIFFICULTY.LVL_10);
                break;
            case FISH_TYPE.SHRIMP:
                _preferred_follow_dist = 0.75f;
                _mouth_transform.localPosition = new Vector3(0.5f - 0.125f, 0, 0);
                _platbox.size = new Vector2(1f + 0.105f, 0.5625f);
                _top_speed = 1.5f;
                _SetHardness(DIFFICULTY.LVL_20);
                break;
            case FISH_TYPE.ANGLER:
                _preferred_follow_dist = 0.75f;
                _mouth_transform.localPosition = new Vector3(0.5f - 0.125f, 0, 0);
                _platbox.size = new Vector2(1f + 0.125f, 1f + 0.125f);
                _top_speed = 2.0f;
                _SetHardness(DIFFICULTY.LVL_10);
                break;
        }
        #endregion


        _velocity = Vector2.zero;
        _transform.localScale = face_right ? Vector3.one : GL.flipped_x;
        // INITALIZING waits just over 0.1 s and then goes to IDLE. The random counter is set after
        // the state change because _GoToState zeroes it.
        _GoToState(STATE.INITALIZING);
        // An int range excludes its upper bound, so this gives 0–9. That offsets the
        // every-tenth-tick bait scan so fish spawned together do not scan on the same tick.
        _misc_counter = UnityEngine.Random.Range(0, 10);

        // Decorative fish get a surface 2.5 above spawn. Being non-zero, it also skips the water
        // lookup in _GoToState.
        if (_is_decorative) {
            _water_limit = _transform.position.y + 2.5f;
        }
    }
    //fling stuff

    void _SetHardness(DIFFICULTY level) {
        switch (level) {
            case DIFFICULTY.LVL_10:
            #region LVL 10
                _movement_variance = 60;
                _reversal_chance = 0;
                _section_speed_degrees = 1.5f;
                _phase_duration = 2.5f;
                _section_width = FishingGameLogic.SECTION_WIDTH.DEGREES_45;
                _fish_stamina = 210;
            break;
            #endregion
            case DIFFICULTY.LVL_20:
            #region LVL 20
                _movement_variance = 70;
                _reversal_chance = 0;
                _section_speed_degrees = 3f;
                _phase_duration = 2.0f;
                _section_width = FishingGameLogic.SECTION_WIDTH.DEGREES_22;
                _fish_stamina = 320;
                break;
            #endregion
            case DIFFICULTY.LVL_25:
            #region LVL 25
                _movement_variance = 70;
                _reversal_chance = 0.25f;
                _section_speed_degrees = 4f;
                _phase_duration = 1.75f;
                _section_width = FishingGameLogic.SECTION_WIDTH.DEGREES_22;
                _fish_stamina = 360;
                break;
            #endregion
            case DIFFICULTY.LVL_30:
            #region LVL 30
                _movement_variance = 80;
                _reversal_chance = 0.25f;
                _section_speed_degrees = 5f;
                _phase_duration = 1.6f;
                _section_width = FishingGameLogic.SECTION_WIDTH.DEGREES_11;
                _fish_stamina = 425;
                break;
            #endregion
            // Catches LVL_40 and any value without its own case.
            default:
            #region LVL 40
                _movement_variance = 100;
                _reversal_chance = 0.33f;
                _section_speed_degrees = 7f;
                _phase_duration = 1.35f;
                _section_width = FishingGameLogic.SECTION_WIDTH.DEGREES_11;
                _fish_stamina = 605.0f;
                break;
                #endregion
        }
    }

    #region Base functions

    /// <summary>
    /// Picks the Animator integer and playback speed for a species and action. Each species has an
    /// idle index and a swim index. SWIM_FAST is the swim index at double speed, and CAUGHT is the
    /// idle index at double speed. MERMAID uses one index for every action and only changes speed.
    /// </summary>
    void _PlayAnim(FISH_ANIM desired_anim) {
        int ind = 0;
        float speed = 1.0f;
        switch (_fish_type) {
            case FISH_TYPE.TADPOLE:
                if (desired_anim == FISH_ANIM.IDLE) {
                    ind = 22;
                }
                else if (desired_anim == FISH_ANIM.SWIM) {
                    ind = 23;
                }
                else if (desired_anim == FISH_ANIM.SWIM_FAST) {
                    ind = 23;
                    speed = 2.0f;
                }
                else { //caught
                    ind = 22;
                    speed = 2.0f;
                }
            break;
            case FISH_TYPE.FISH_S:
                if (desired_anim == FISH_ANIM.IDLE) {
                    ind = 2;
                }
                else if (desired_anim == FISH_ANIM.SWIM) {
                    ind = 3;
                }
                else if (desired_anim == FISH_ANIM.SWIM_FAST) {
                    ind = 3;
                    speed = 2.0f;
                }
                else { //caught
                    ind = 2;
                    speed = 2.0f;
                }
                break;
            case FISH_TYPE.FISH_M:
                if (desired_anim == FISH_ANIM.IDLE) {
                    ind = 0;
                }
                else if (desired_anim == FISH_ANIM.SWIM) {
                    ind = 1;
                }
                else if (desired_anim == FISH_ANIM.SWIM_FAST) {
                    ind = 1;
                    speed = 2.0f;
                }
                else { //caught
                    ind = 0;
                    speed = 2.0f;
                }
                break;
            case FISH_TYPE.INVISI_FISH:
                if (desired_anim == FISH_ANIM.IDLE) {
                    ind = 8;
                }
                else if (desired_anim == FISH_ANIM.SWIM) {
                    ind = 9;
                }
                else if (desired_anim == FISH_ANIM.SWIM_FAST) {
                    ind = 9;
                    speed = 2.0f;
                }
                else { //caught
                    ind = 8;
                    speed = 2.0f;
                }
                break;
            case FISH_TYPE.FISH_L:
                if (desired_anim == FISH_ANIM.IDLE) {
                    ind = 4;
                }
                else if (desired_anim == FISH_ANIM.SWIM) {
                    ind = 5;
                }
                else if (desired_anim == FISH_ANIM.SWIM_FAST) {
                    ind = 5;
                    speed = 2.0f;
                }
                else { //caught
                    ind = 4;
                    speed = 2.0f;
                }
                break;
            case FISH_TYPE.SHARK:
                if (desired_anim == FISH_ANIM.IDLE) {
                    ind = 18;
                }
                else if (desired_anim == FISH_ANIM.SWIM) {
                    ind = 19;
                }
                else if (desired_anim == FISH_ANIM.SWIM_FAST) {
                    ind = 19;
                    speed = 2.0f;
                }
                else { //caught
                    ind = 18;
                    speed = 2.0f;
                }
                break;
            case FISH_TYPE.SQUID:
                if (desired_anim == FISH_ANIM.IDLE) {
                    ind = 20;
                }
                else if (desired_anim == FISH_ANIM.SWIM) {
                    ind = 21;
                }
                else if (desired_anim == FISH_ANIM.SWIM_FAST) {
                    ind = 21;
                    speed = 2.0f;
                }
                else { //caught
                    ind = 20;
                    speed = 2.0f;
                }
                break;
            case FISH_TYPE.TURTLE:
                if (desired_anim == FISH_ANIM.IDLE) {
                    ind = 6;
                }
                else if (desired_anim == FISH_ANIM.SWIM) {
                    ind = 7;
                }
                else if (desired_anim == FISH_ANIM.SWIM_FAST) {
                    ind = 7;
                    speed = 2.0f;
                }
                else { //caught
                    ind = 6;
                    speed = 2.0f;
                }
                break;
            case FISH_TYPE.SUN:
                if (desired_anim == FISH_ANIM.IDLE) {
                    ind = 16;
                }
                else if (desired_anim == FISH_ANIM.SWIM) {
                    ind = 17;
                }
                else if (desired_anim == FISH_ANIM.SWIM_FAST) {
                    ind = 17;
                    speed = 2.0f;
                }
                else { //caught
                    ind = 16;
                    speed = 2.0f;
                }
                break;
            case FISH_TYPE.CLOWN:
                if (desired_anim == FISH_ANIM.IDLE) {
                    ind = 10;
                }
                else if (desired_anim == FISH_ANIM.SWIM) {
                    ind = 11;
                }
                else if (desired_anim == FISH_ANIM.SWIM_FAST) {
                    ind = 11;
                    speed = 2.0f;
                }
                else { //caught
                    ind = 10;
                    speed = 2.0f;
                }
                break;
            case FISH_TYPE.SHRIMP:
                if (desired_anim == FISH_ANIM.IDLE) {
                    ind = 12;
                }
                else if (desired_anim == FISH_ANIM.SWIM) {
                    ind = 13;
                }
                else if (desired_anim == FISH_ANIM.SWIM_FAST) {
                    ind = 13;
                    speed = 2.0f;
                }
                else { //caught
                    ind = 12;
                    speed = 2.0f;
                }
                break;
            case FISH_TYPE.ANGLER:
                if (desired_anim == FISH_ANIM.IDLE) {
                    ind = 14;
                }
                else if (desired_anim == FISH_ANIM.SWIM) {
                    ind = 15;
                }
                else if (desired_anim == FISH_ANIM.SWIM_FAST) {
                    ind = 15;
                    speed = 2.0f;
                }
                else { //caught
                    ind = 14;
                    speed = 2.0f;
                }
                break;
            case FISH_TYPE.MERMAID:
                ind = 24;
                if (desired_anim == FISH_ANIM.SWIM_FAST)
                    speed = 2.0f;
                else
                    speed = 1.0f;
                break;
        }

        // Every FISH_TYPE has a case above, so ind is always one of the species indices before it
        // is sent.
        _anim.SetInteger(GL.anim, ind);
        _anim.speed = speed;

    }

    /// <summary>
    /// Runs once at the end of a catch. It plays effects (not for MERMAID), writes the save
    /// records, and then drops loot only when there is no defeated-GIS command. The save writes
    /// happen even when no loot drops.
    /// </summary>
    void _DropLoot() {
        //particles
        if (_fish_type != FISH_TYPE.MERMAID) {
            PT2.sound_g.PlayCommonSfx(101, _transform.position, 1f, 0.7f, GL.M_RandomPitch(1,0.1f), 0);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 5, new Vector2(1, 1), DIRECTION.UP, "9e578d");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 6, new Vector2(1, 1), DIRECTION.UP, "6e579e");
        }
        //inform save that this item is gone from the world FOREV tm
        PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
        PT2.save_file.POC_Write(_object_code);

        //loot
        if (_defeated_GIS != null) {
            return;
        }
        switch (_fish_type) {
            case FISH_TYPE.FISH_S: PT2.item_gen.DropLoot(_transform.position, "P1_FISH_S"); break;
            case FISH_TYPE.FISH_M: PT2.item_gen.DropLoot(_transform.position, "P1_FISH_M"); break;
            case FISH_TYPE.INVISI_FISH: PT2.item_gen.DropLoot(_transform.position, "P1_INVISI_FISH"); break;
            case FISH_TYPE.FISH_L: PT2.item_gen.DropLoot(_transform.position, "P1_FISH_L"); break;
            case FISH_TYPE.SHRIMP: PT2.item_gen.DropLoot(_transform.position, "P1_MOLLUSK"); break;
            case FISH_TYPE.TURTLE: PT2.item_gen.DropLoot(_transform.position, "P1_TURTLE"); break;
            // Drops three items in a triangle: one 0.35 above the fish and two 0.35 below it, at
            // 0.4 to the right and left.
            case FISH_TYPE.SHARK:
            #region big fish
                PT2.item_gen.DropLoot(new Vector3(_transform.position.x, _transform.position.y + 0.35f, 0), "P1_FISH_S");
                PT2.item_gen.DropLoot(new Vector3(_transform.position.x + 0.4f, _transform.position.y - 0.35f, 0), "P1_FISH_M");
                PT2.item_gen.DropLoot(new Vector3(_transform.position.x - 0.4f, _transform.position.y - 0.35f, 0), "P1_FISH_L");
                break;
                #endregion
            case FISH_TYPE.SUN: 
            case FISH_TYPE.CLOWN: 
            case FISH_TYPE.ANGLER: PT2.item_gen.DropLoot(_transform.position, "P1_FISH_S"); break;
            // The mermaid drops no item. Clearing StateFn stops any more state updates.
            case FISH_TYPE.MERMAID: StateFn = null; break;
        } 
    }

    /// <summary>
    /// Sets _velocity to the whole remaining offset to the destination, shifted toward the lure's
    /// side and below the lure, so the fish would cover the gap in about a second. It is capped at
    /// max_spd. Example: an offset of (6.3, 8) has length about 10.18 and scales by 6/10.18 to
    /// about (3.71, 4.71).
    /// </summary>
    void _UpdateSpeedAndDirection(float max_spd = 6f) {
        _velocity.x = _destination.x - _transform.position.x + (_fish_lure_transform.position.x > _transform.position.x ? _follow_lure_offset_x : -_follow_lure_offset_x);
        _velocity.y = _destination.y - _transform.position.y - _follow_lure_offset_y; //target lure's bottom

        // Scaling by max_spd over the length keeps the direction and sets the length to exactly
        // max_spd.
        if (_velocity.magnitude > max_spd) {
            _velocity *= (max_spd / _velocity.magnitude);
        }
    }
    /// <summary>
    /// Places the point 1.625 in front of the player, on the side the player faces (sign of
    /// localScale.x), and 0.625 above.
    /// </summary>
    void _UpdateGalesRodPoint() {
        Transform gale_transform = PT2.gale_script.GetTransform();

        if(gale_transform.localScale.x > 0f) {
            _gales_rod_point = new Vector3(gale_transform.position.x + 1.625f, gale_transform.position.y + 0.625f, 0);
        }
        else {
            _gales_rod_point = new Vector3(gale_transform.position.x - 1.625f, gale_transform.position.y + 0.625f, 0);
        }
    }

    /// <summary>
    /// Tilts the sprite toward the given angle only while vertical speed is at least 0.5. It turns
    /// at most 1 degree per call, so reaching 12 degrees from level takes 12 ticks.
    /// </summary>
    void _HandleRotations(float desired_angle) {
        // vertical movement shoud rotate the fish if not doing certain things
        if (Mathf.Abs(_velocity.y) < 0.5f) {
            desired_angle = 0;
        }
        else if (_velocity.y < 0) {
            desired_angle = -desired_angle;
        }

        //right / left logic
        if (_transform.localScale.x < 0) {
            desired_angle = -desired_angle;
        }

        //rotate
        float finangle = Mathf.MoveTowardsAngle(_sprite.transform.eulerAngles.z, desired_angle, 1f);
        _sprite.transform.eulerAngles = new Vector3(0, 0, finangle);
    }

    /// <summary>
    /// Moves the hooked fish one tick: struggle input plus a pull toward _fish_rod_origin, then a
    /// cap on height. During the fight _velocity keeps the dash set when FIGHTING began, so the
    /// fish keeps pushing away. The player's pull, up to 20 along the rod direction, must overcome
    /// that push.
    /// </summary>
    void _ReelFish(bool move_fish_closer, bool fish_is_caught) {
        //lateral struggles
        float t_variance = 2.0f * Mathf.Sin(Mathf.PI * _wait_time);

        //energy after all struggling
        Vector2 lateral_inputs = new Vector2(_velocity.x + t_variance, _velocity.y + t_variance);


        //tugging of the reeling (sprite rotated in sync)
        if (_transform.localScale.x > 0f) {
            // The sprite is rotated to the angle of the struggle vector. For a fish facing left, x
            // is mirrored before the angle is taken and the result is negated, matching the
            // flipped parent.
            _sprite.transform.eulerAngles = new Vector3(0, 0, GL.M_Vector2ToAngle(lateral_inputs));
        }
        else {
            
            _sprite.transform.eulerAngles = new Vector3(0, 0, -GL.M_Vector2ToAngle(new Vector2(-lateral_inputs.x, lateral_inputs.y)));
        }
        
        
        float dx_to_fish_rod_origin = Vector2.Distance(_transform.position, _fish_rod_origin);
        // Beyond 30 units from the rod point the struggle fades linearly and is gone at 35.
        // Example: at 32 the factor is 1 - 2/5 = 0.6.
        if (dx_to_fish_rod_origin > 30) { //neutralizes big power of the struggles if this reeling gets to far from the point
            float frach = (1 - Mathf.Clamp(dx_to_fish_rod_origin - 30, 0, 5f) / 5f);
            lateral_inputs *= frach;
        }

        //force of reeling
        if (move_fish_closer) {
            // Climbs 0.5 per tick, so full strength 20 takes 40 ticks from zero.
            _players_force_coefficient = Mathf.MoveTowards(_players_force_coefficient, 20.0f, 0.5f);
        }
        else {
            _players_force_coefficient = Mathf.MoveTowards(_players_force_coefficient, 0f, 0.5f);
        }

        Vector2 reel_force;

        //total force to counteract
        if (fish_is_caught) {
            reel_force = 1.5f * _players_force_coefficient * GL.M_Vector2MakeSum1(_fish_rod_origin - _transform.position);
        }
        else {
            reel_force = 1.0f * _players_force_coefficient * GL.M_Vector2MakeSum1(_fish_rod_origin - _transform.position);
        }

        Vector2 force_total = lateral_inputs + reel_force;
        float finx = _transform.position.x + Time.deltaTime * force_total.x;
        float finy = _transform.position.y + Time.deltaTime * force_total.y;

        // A caught fish may reach the surface so it can be lifted out. A fighting fish is held 0.5
        // below it.
        if (fish_is_caught) {
            if(finy > _water_limit) {
                finy = _water_limit;
            }
        }
        else {
            if (finy > (_water_limit - 0.5f)) {
                finy = _water_limit - 0.5f;
            }
        }

        _rb.MovePosition(new Vector2(finx, finy));
    }
    /// <summary>
    /// Decorative fish return early, so they never make bubbles. Otherwise it picks one of two
    /// bubble graphics at random, scatters the start point by variability, and lets the bubble
    /// drift upward.
    /// </summary>
    void _CreateBubble(Vector3 bubble_origin, float variability) {

        if (_is_decorative) {
            return;
        }

        PT2.p_g.NEWTYPE_GraphicBurst(false, UnityEngine.Random.value > 0.5f ? 30 : 31, GL.M_GetLocationWithDevi(bubble_origin, new Vector2(variability, variability)), Color.white, 1f, 0, 0.2f, 0.3f).
                           SetMotion_CustomTweens(new Vector3(0, 0.25f, 0), 0.5f, 0.3f, 0f, Vector3.one, Vector3.one, 0f, new Vector3(0, 0.25f, 0));
    }
    /// <summary>
    /// Picks a point in a 12 by 4 box centred on home. Example: home (0,0) with random values 0.75
    /// and 0.25 gives (3,-1). _fish_rod_origin then becomes the target velocity for the leg, built
    /// from _top_speed and the offset to that point.
    /// </summary>
    void _ChooseNewSwimLocation() {
        float x = (_home_base.x - 6f) + 12f * UnityEngine.Random.value;
        float y = (_home_base.y - 2f) + 4f * UnityEngine.Random.value;
        _destination = new Vector3(x, y);
        _fish_rod_origin = _top_speed * GL.M_Vector2MakeSum1(_destination - _transform.position);
        // The starting distance is kept so _STATE_SwimAimlessly can tell when the fish has passed
        // the point.
        _dx_to_destination = Vector2.Distance(_transform.position, _destination);
    }
    /// <summary>
    /// Looks for a lure in a 2 by 2 box on the side the fish faces. If one is found, the fish
    /// remembers it and becomes INTERESTED, so only lures in front are noticed.
    /// </summary>
    void _ScanForBait() {
        if (_doesnt_bite) {
            return;
        }

        Collider2D lure_col = GL.E_SightBox(_transform.position, new Vector2(2, 2), _transform.localScale.x > 0f ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_FISH_LURE);
        if (lure_col) {
            _fish_lure_transform = lure_col.transform;
            _GoToState(STATE.INTERESTED);
        }
    }
    #endregion

    #region Scripted events
    /// <summary>
    /// Sends a movable fish fleeing 5 units straight away from scare_location at 1.5 times top
    /// speed. A fish already fleeing (swimming with a negative counter) or marked STATIC ignores
    /// it. The destination and target velocity are set here before _GoToState(SCARE), which relies
    /// on them.
    /// </summary>
    public void Scare(Vector2 scare_location) {
        if(StateFn == _STATE_SwimAimlessly && _misc_counter < 0) {
            return;
        }

        if (_movement_behavior == MOVEMENT_BEHAVIOR.STATIC) {
            return;
        }

        // The angle points from the scare toward the fish, so the point 5 units along it lies on
        // the far side of the fish.
        float requiredAngle = GL.M_Vector2ToAngle(new Vector2(_transform.position.x - scare_location.x, _transform.position.y - scare_location.y));
        Vector2 gonnaGetToPoint = GL.M_GetPointOnCircle(_transform.position, 5f, requiredAngle);
        _destination = gonnaGetToPoint;
        GL.D_DrawPoint(_destination, 1f, 2.0f);
        _fish_rod_origin = (1.5f * _top_speed) * GL.M_Vector2MakeSum1(_destination - _transform.position);
        _dx_to_destination = Vector2.Distance(_transform.position, _destination);
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.4f, 0.2f, 3, LeanTweenType.linear);
        _GoToState(STATE.SCARE);
    }
    #endregion
    #region state things

    /// <summary>
    /// The only place StateFn changes, apart from _DropLoot. It first clears the timer, counter and
    /// reel force, then gives the new state its setup. Entry code that sets _wait_time or
    /// _misc_counter therefore wins over the reset.
    /// </summary>
    void _GoToState(STATE new_state) {
        _wait_time     = 0;
        _misc_counter  = 0;
        _players_force_coefficient = 0;

        // Finds the surface height lazily, on the first change after INITALIZING, once the fish
        // has had time to settle into the water. If the fish is not inside water, the value stays
        // 0 and the lookup runs again on the next change.
        if (_water_limit == 0.0f && new_state != STATE.INITALIZING) {
            Collider2D water_col = Physics2D.OverlapPoint(_transform.position, GL.mask_WATER);
            if (water_col) {
                // The y of a corner of the water box the fish overlaps becomes the surface height.
                _water_limit = GL.C_GetBoxCorner((BoxCollider2D)water_col, true, true).y;
            }
        }

        // Gravity is on only for the CAUGHT_2 throw. Every other state turns it off so the fish
        // floats where its states put it.
        if(new_state != STATE.CAUGHT_2) {
            _rb.gravityScale = 0;
        }

        switch (new_state) {

            case STATE.INITALIZING: { StateFn = _STATE_Initializing; } break;
            case STATE.IDLE: { 
                _PlayAnim(FISH_ANIM.IDLE);
                // Idle checks for more than 3 seconds, so starting at 0–2 makes each idle last
                // between 1 and 3 seconds.
                _wait_time = 2.0f * UnityEngine.Random.value;   
                
                StateFn = _STATE_Idle; 
            } break;
            case STATE.SWIM_AIMLESSLY: { 
                _PlayAnim(FISH_ANIM.SWIM);

                _ChooseNewSwimLocation();

                //HANDLE LEFT-RIGHT MOVEMENT
                _transform.localScale = _destination.x > _transform.position.x ? Vector3.one : GL.flipped_x;

                if (UnityEngine.Random.value < 0.5f) {
                    _CreateBubble(_mouth_transform.position, 0f);
                }

                StateFn = _STATE_SwimAimlessly; 
            } break;
            case STATE.GO_HOME: {
                _PlayAnim(FISH_ANIM.SWIM);
                // _STATE_GoHome moves with MoveTowards, not with this velocity. The vector is kept
                // only so _HandleRotations can tilt the fish while it travels home.
                _velocity = Vector2.zero;
                _transform.localScale = _home_base.x > _transform.position.x ? Vector3.one : GL.flipped_x;
                _velocity = new Vector2(_home_base.x - _transform.position.x, _home_base.y - _transform.position.y);
                StateFn = _STATE_GoHome;
                break;}
            case STATE.SCARE: {
                _PlayAnim(FISH_ANIM.SWIM_FAST);
                _transform.localScale = _destination.x > _transform.position.x ? Vector3.one : GL.flipped_x;

                if (UnityEngine.Random.value < 0.5f) {
                    _CreateBubble(_mouth_transform.position, 0f);
                }

                // A counter far below zero blocks the bait scans in _STATE_SwimAimlessly, which
                // need a positive counter. It also lets Scare see that a flight is under way. At
                // one per tick it would take 1000 ticks to become positive.
                _misc_counter = -1000;
                // Fleeing reuses the wander update with the faster target prepared by Scare.
                StateFn = _STATE_SwimAimlessly;
                break;}
            case STATE.INTERESTED: {
                _PlayAnim(FISH_ANIM.IDLE);
                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.3f, 0.15f, 1, LeanTweenType.linear);
                StateFn = _STATE_Interested; 
            } break;
            case STATE.INITIATE_BITE: {
                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear);
                // Turns the fish to face the lure before the mouth moves onto it.
                _transform.localScale = _transform.position.x < _fish_lure_transform.position.x ? Vector3.one : GL.flipped_x;
                StateFn = _STATE_BitingLure; 
            } break;
            case STATE.FIGHTING: {
                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear);
                for (int i = 0; i < 4; i++) {
                    _CreateBubble(_transform.position, 1.5f);
                }
                _PlayAnim(FISH_ANIM.SWIM_FAST);
                // Switches the lure into its reeling state, then launches the fish away from the
                // player. When the player is to the right of the fish, the dash is (-10,-5);
                // otherwise it is (10,-5). The fish then faces its dash direction.
                FishLureLogic lure = _fish_lure_transform.GetComponent<FishLureLogic>();
                lure.GoToState(FishLureLogic.LURE_STATE.REELING_FISH);

                bool gale_is_facing_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;
                
                _velocity = new Vector2(gale_is_facing_right ? -10f : 10f, -5f);
                if (_velocity.x > 0) {
                    _transform.localScale = Vector3.one;
                }
                else {
                    _transform.localScale = GL.flipped_x;
                }

                // From here on _fish_rod_origin holds the rod point, not a swim velocity.
                _fish_rod_origin = lure._GetRodPointOrigin();

                // Starts the minigame with the facing side and the difficulty values set in
                // _SetHardness.
                PT2.fishing_game.StartMiniGame(_transform, _transform.localScale.x < 0, _fish_stamina, _movement_variance, _reversal_chance, _section_speed_degrees, _phase_duration, _section_width);
                StateFn = _STATE_Fighting; 
            } break;
            case STATE.ESCAPED: {
                // _velocity is left as the dash from the fight start, and _STATE_Escaped keeps
                // drifting along it.
                StateFn = _STATE_Escaped;
            } break;
            case STATE.CAUGHT_1: {
                for (int i = 0; i < 4; i++) {
                    _CreateBubble(_transform.position, 1.5f);
                }
                _PlayAnim(FISH_ANIM.SWIM_FAST);
                PT2.sound_g.PlayGlobalCommonSfx(221, 1, 1, 2);
                // Tells the lure the fish is caught. The fish keeps being reeled in _STATE_Caught1
                // for 2 seconds.
                _fish_lure_transform.GetComponent<FishLureLogic>().GoToState(FishLureLogic.LURE_STATE.FISH_CAUGHT);
                PT2.juicer.J_RotateSineWobble(_sprite.transform, 1.9f, 20, 3, false, LeanTweenType.linear);
                StateFn = _STATE_Caught1; 
            } break;
            case STATE.CAUGHT_2: {
                // On this layer the water no longer treats the fish as inside it, so it can leave
                // through the surface.
                gameObject.layer = GL.num_layer_IGNORE; //detach from water (water skips this guy)
                _PlayAnim(FISH_ANIM.IDLE);

                Transform gale_transform = PT2.gale_script.GetTransform();
                _fish_lure_transform.GetComponent<FishLureLogic>().GoToState(FishLureLogic.LURE_STATE.FADE_TO_INACTIVE);
                // Landing point 1.625 beside the player, on the side the player faces, at the
                // player's height.
                Vector3 vec = new Vector3(gale_transform.position.x + (gale_transform.localScale.x > 0f ? 1.625f : -1.625f), gale_transform.position.y, 0f);
                float dist = Vector2.Distance(_transform.position, vec);


                //gale se le iba de entre las manos cada vez mas, por eso abreviado
                float short_rate = dist / 2f * Mathf.PI;
                float prepare_for_jump_time = 1.5f;
                _rb.gravityScale = 3.0f;

                // Picks a launch velocity so the fish lands on the point after 1.5 s. The formula
                // takes gravity as 9.8 down times the scale of 3, so vy = dy/1.5 + 22.05, and
                // 22.05·1.5 − ½·29.4·1.5² = 0 leaves exactly dy.
                _rb.velocity = new Vector2((vec.x - _transform.position.x) / prepare_for_jump_time,
                                           (vec.y - _transform.position.y) / prepare_for_jump_time - 0.5f * _rb.gravityScale * -9.8f * prepare_for_jump_time);

                PT2.juicer.J_RotateTween(_sprite.transform, -810, new Vector3(0,0,90), 1.5f, LeanTweenType.linear, null, true);
                GL.E_GenerateWaterSplashViaBounds(_transform.position, _platbox.bounds, true, 0); StateFn = _STATE_Caught2;

            } break;
            case STATE.CAUGHT_3: { //dropping loot and such after vibration and flash, parallel to gale getting up
                _PlayAnim(FISH_ANIM.CAUGHT);
                // Stops the throw and lays the sprite on its side; CAUGHT_3 only waits before the
                // loot step.
                _rb.velocity = Vector2.zero;
                _sprite.transform.localEulerAngles = new Vector3(0, 0, 90);
                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.3f, 0.15f, 2, LeanTweenType.linear);
                StateFn = _STATE_Caught3;
            } break;          
        }
    }
    #endregion

    #region state updates

    /// <summary>
    /// A short settle delay before normal behaviour starts. The first _GoToState after this also
    /// looks up the water surface.
    /// </summary>
    void _STATE_Initializing() {
        if(_wait_time > 0.1f) {
            _GoToState(STATE.IDLE);
        }
    }
    /// <summary>
    /// Lets leftover velocity die off by 3% a tick, keeps the fish 0.3 below the surface, and
    /// checks for bait every tenth tick. After 3 seconds a wandering fish picks a new swim. A
    /// static fish already within 0.25 of home stays idle with its timer reset; otherwise it heads
    /// home.
    /// </summary>
    void _STATE_Idle() {
        //vertical movement
        _velocity *= 0.97f;

        _rb.MovePosition(new Vector2(_transform.position.x + Time.deltaTime * _velocity.x, _transform.position.y + Time.deltaTime * _velocity.y));

        // The position is written directly after MovePosition to cut off any rise above the
        // surface line.
        if (_transform.position.y > _water_limit - 0.3f) {
            _transform.position = new Vector3(_transform.position.x, (_water_limit - 0.3f), 0);
        }

        _HandleRotations(12);

        //search for fish bait?
        _misc_counter++;
        if (_misc_counter % 10 == 0) {
            _ScanForBait();
        }

        //after _wait_time seconds c'mon budddyyy!
        if (_wait_time > 3.0f) {
            if (_movement_behavior == MOVEMENT_BEHAVIOR.WANDER) {
                _GoToState(STATE.SWIM_AIMLESSLY);
            }
            else {
                if (Vector3.Distance(_transform.position, _home_base) <= 0.25f) {
                    _velocity = Vector2.zero;
                    _wait_time = 0;
                    return;
                }
                _GoToState(STATE.GO_HOME);
            }
        }
    }
    /// <summary>
    /// Speed equals the time spent travelling, capped at 5, so the fish speeds up over 5 seconds.
    /// Example: after 2 s it moves at 2 units per second.
    /// </summary>
    void _STATE_GoHome() {
        float velocity = _wait_time > 5f ? 5f : _wait_time;
        _transform.position = Vector3.MoveTowards(_transform.position, _home_base, Time.deltaTime * velocity);

        _HandleRotations(12);

        //search for fish bait?
        _misc_counter++;
        if(_misc_counter % 10 == 0) {
            _ScanForBait();
        }

        // MoveTowards lands exactly on the target, so this equality holds on arrival.
        if (Vector3.Distance(_transform.position, _home_base) == 0) {
            _velocity = Vector2.zero;
            _GoToState(STATE.IDLE);
            // Set after _GoToState, which would otherwise reset it. Idle then waits about an hour
            // before its 3-second timeout, so a static fish rests at home and only bait can move
            // it.
            _wait_time = -3600f;
        }  
    }
    /// <summary>
    /// Ends the leg when the fish moves away from the destination after the first second, meaning
    /// it has passed it, or after 4 seconds. The rest of the tick still runs after the change,
    /// using values that IDLE's entry reset.
    /// </summary>
    void _STATE_SwimAimlessly() {
        float dist_to_final = Vector2.Distance(_transform.position, _destination);
        if(_wait_time > 1f && dist_to_final > _dx_to_destination) {
            _GoToState(STATE.IDLE);
        }

        // Steers at most 0.1 per tick toward the target velocity. Example: reaching speed 5 from
        // rest takes 50 ticks.
        _velocity = Vector2.MoveTowards(_velocity, _fish_rod_origin, 0.1f);
        _rb.MovePosition(new Vector2(_transform.position.x + Time.deltaTime * _velocity.x, _transform.position.y + Time.deltaTime * _velocity.y));

        // At the surface, the vertical part of the target is zeroed so the fish stops pushing
        // upward for the rest of the leg.
        if (_transform.position.y > _water_limit - 0.3f) {
            _transform.position = new Vector3(_transform.position.x, (_water_limit - 0.3f), 0);
            _fish_rod_origin.y = 0;
            _velocity.y = 0;
        }

        _HandleRotations(12);

        if (_wait_time > 4.0f) {
            _GoToState(STATE.IDLE);
        }
        else {
            _misc_counter++;
            // The positive-counter check stops scans while fleeing, because SCARE starts the
            // counter at -1000.
            if (_misc_counter > 0 && _misc_counter % 10 == 0) {
                _ScanForBait();
            }
        }
    }
    /// <summary>
    /// Circles the lure at a fixed radius on the fish's own side. The velocity is recomputed only
    /// every 7 ticks. The fish turns to face the lure every 25 ticks. After 3 seconds it bites if
    /// the lure is still free, gives up if not, and a decorative fish keeps hovering with its timer
    /// reset.
    /// </summary>
    void _STATE_Interested() { 
        _destination = GL.M_GetPointOnCircle(_fish_lure_transform.position, _preferred_follow_dist, GL.M_Vector2ToAngle(_transform.position - _fish_lure_transform.position));

        int a = _misc_counter % 7;
        if (a == 0) {
           _UpdateSpeedAndDirection();
        }
        // Checks on a different tick of the 7-tick cycle from the velocity update, so a lure that
        // is no longer free is noticed within 7 ticks.
        if(a == 3 && !PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.LURE_IS_FREE)) {
           _GoToState(STATE.IDLE);
           return;
        }
        else {
           _rb.MovePosition(new Vector2(_transform.position.x + Time.deltaTime * _velocity.x, _transform.position.y + Time.deltaTime * _velocity.y));

           if (_transform.position.y > _water_limit - 0.5f) {
               _transform.position = new Vector3(_transform.position.x, (_water_limit - 0.5f), 0);
           }
        }

        _HandleRotations(12);

        _misc_counter++;
        // The counter wraps after 24, so the cycle of 7 above restarts with it.
        if (_misc_counter > 24) {
            _misc_counter = 0;
            if (_fish_lure_transform.position.x > _transform.position.x) {
                _transform.localScale = Vector3.one; //face right
            }
            else {
                _transform.localScale = GL.flipped_x; //face left
            }
        }

        if (_wait_time > 3) {
            if (!PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.LURE_IS_FREE)) {
                _GoToState(STATE.IDLE);
            }
            else if(_is_decorative) {
                _wait_time = 0f;
                return;
            }
            else {
                _GoToState(STATE.INITIATE_BITE);
            }
        }
        else {
            return;
        }
    }
    /// <summary>
    /// Moves the body so the mouth travels toward the lure. The step limit is the time spent in
    /// this state, so the bite speeds up. It finishes when the mouth is within 0.01 of the lure or
    /// after 0.5 s, and fights only if the lure is still free.
    /// </summary>
    void _STATE_BitingLure() {
        Vector3 move_to = Vector3.MoveTowards(_mouth_transform.position, _fish_lure_transform.position, _wait_time);
        Vector3 dist = move_to - _mouth_transform.position;
        _rb.MovePosition(_transform.position + dist); 

        bool finished = (Vector2.Distance(_mouth_transform.position, _fish_lure_transform.position) < 0.01f || _wait_time > 0.5f);

        if (finished) {
            if (!PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.LURE_IS_FREE)) {
                _GoToState(STATE.IDLE);
            }
            else {
                _GoToState(STATE.FIGHTING);
            }
        }
    }
    /// <summary>
    /// Drives the fight while the minigame runs. A win for the player while reeling leads to
    /// CAUGHT_1. Running out of stamina while not reeling leads to ESCAPED. The tick still reels
    /// once after either change. The lure is kept on the fish, and if the player stops fishing the
    /// lure fades and the fish escapes.
    /// </summary>
    void _STATE_Fighting() {
        _misc_counter++;
        // Makes a bubble every 16 ticks.
        if (_misc_counter > 15) {
            _CreateBubble(_transform.position, 1.5f);
            _misc_counter = 0;
        }


        bool fish_is_still_reeling = PT2.fishing_game.QueryReelingStatus();

        if (fish_is_still_reeling) {
            if (PT2.fishing_game.GameIsFinished()) {
                PT2.gale_script.SendGaleCommand(GALE_CMD.CAUGHT_FISH);
                _GoToState(STATE.CAUGHT_1);
                return;
            }
        }
        else {
            if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.OUT_OF_STAMINA)) {
                PT2.gale_script.SendGaleCommand(GALE_CMD.FISH_WON_MINIGAME);
                _GoToState(STATE.ESCAPED);
            }
        }
        _ReelFish(fish_is_still_reeling, false);

        //Update visual lure position (2) this needs to update every tick!
        _fish_lure_transform.position = _transform.position;

        //When battle is over
        if (!PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_FISHING)) {
            _fish_lure_transform.GetComponent<FishLureLogic>().GoToState(FishLureLogic.LURE_STATE.FADE_TO_INACTIVE);
            _GoToState(STATE.ESCAPED);
        }  
    }
    /// <summary>
    /// Drifts along the leftover dash velocity, losing 2% per tick. After 3 seconds a mermaid is
    /// recycled and any other fish goes back to IDLE, ready to bite again.
    /// </summary>
    void _STATE_Escaped() {

        float finx = _transform.position.x + Time.deltaTime * _velocity.x;
        float finy = _transform.position.y + Time.deltaTime * _velocity.y;

        _rb.MovePosition(new Vector2(finx, finy));
        _velocity *= 0.98f;

        if (_wait_time > 3f) {
            if (_fish_type == FISH_TYPE.MERMAID) {
                gameObject.Recycle();
            }
            else {
                _GoToState(STATE.IDLE);

            }
        }
    }
    /// <summary>
    /// Keeps reeling at full player force with the caught boost, pins the lure to the mouth, makes
    /// a bubble every few ticks, and after 2 seconds throws the fish out in CAUGHT_2.
    /// </summary>
    void _STATE_Caught1() {
        _ReelFish(true, true);
        _misc_counter++;
        if (_misc_counter > 10) {
            _CreateBubble(_transform.position, 1.5f);
            _misc_counter = 0;
        }

        _fish_lure_transform.position = _mouth_transform.position;
        if (_wait_time > 2.0f) {
            _GoToState(STATE.CAUGHT_2);
        }
        else { //search for water splash
            // Only within 0.5 of the surface are splashes made. A downward raycast up to 4 units
            // finds the water below and takes its splash colour; if none is found, the tick ends
            // here.
            if(Mathf.Abs(_transform.position.y - _water_limit) < 0.5f) {
                _misc_counter++;
                DIRECTION ray_cast_dir = DIRECTION.LEFT;
                if(_misc_counter == 10 || _misc_counter == 20) {
                    
                    if (_misc_counter == 10) {
                        ray_cast_dir = DIRECTION.RIGHT;
                    }
                    
                    RaycastHit2D hit = Physics2D.Raycast(_transform.position, -Vector2.up, 4, GL.mask_WATER);
                    if (!hit) {
                        return;
                    }
                    string color_translate_cmd = hit.collider.gameObject.GetComponent<WaterLogic>()._water_splash_color_string;
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, _transform.position, 4, Vector2.zero, ray_cast_dir, color_translate_cmd);
                }
                if(_misc_counter>= 20) {
                    _misc_counter = 0;
                }
            }
        }
    }
    /// <summary>
    /// The counter starts at 0 from _GoToState, so exactly one splash is made on the first tick the
    /// fish is out of the water. The 1.5-second wait matches the flight time set on entry.
    /// </summary>
    void _STATE_Caught2() {
        if (_misc_counter == 0 && !Physics2D.OverlapPoint(_transform.position, GL.mask_WATER)) {
            GL.E_GenerateWaterSplash(_transform.position, 1, true, 141);
      
            _misc_counter = 1;
        }

        _fish_lure_transform.position = _mouth_transform.position;
        if (_wait_time >= 1.5f) {
            _GoToState(STATE.CAUGHT_3);
        }
    }
    void _STATE_Caught3() {
        // After a 1-second pause, counts the catch in the save file, drops loot and recycles the
        // object.
        if(_wait_time > 1f) {
            PT2.save_file.IncreaseGeneralInts(SaveFile.SAVE_ENUMS.FISH_CAUGHT, 1);
            _DropLoot();
            gameObject.Recycle();
        }
    }
    #endregion

    /// <summary>
    /// _wait_time is advanced before the state runs, so timers include the current tick. Inside
    /// FixedUpdate, Time.deltaTime is Unity's fixed step, which gives the per-tick damping and
    /// counter rates their real-time meaning.
    /// </summary>
    void FixedUpdate() {
        _wait_time += Time.deltaTime;
        if(StateFn != null) {
            StateFn();
        }
    }
}
