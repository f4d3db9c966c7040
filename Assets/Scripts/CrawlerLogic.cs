/*
 * Runs one crawling enemy as a state machine. An initializer picks the type and sets its stats,
 * boxes, facing and angle. _GoToState does each state's entry work and installs a per-step routine
 * in StateFn, which FixedUpdate calls after advancing the shared _wait_time. Crawling keeps the
 * body kinematic and follows surfaces with linecasts. Leaps, hurt tumbles and desummoning hand the
 * body to physics, with OnCollisionEnter2D counting bounces, and Recovery brings it back to
 * crawling. Hits arrive through ReceiveAttackResult, which subtracts HP and either knocks the
 * crawler into HURT or writes the defeat command and recycles it.
 */
using Rewired;
using System;
using UnityEngine;

public class CrawlerLogic : MonoBehaviour, IOwnHurtbox, IMessageInterface
{
    /// <summary>
    /// Shared by every crawler. Each Initialize_Crawlie call uses the current value as the sprite's
    /// sorting order and then advances it, cycling 91 through 100, so a newer crawler draws over
    /// older ones until the counter wraps. After 100, the next value handed out is 91.
    /// </summary>
    static private int _CRAWLER_SORT_NUM = 91;
    
    /// <summary>
    /// Chosen once per spawn. It selects HP, box sizes, animation offsets and which attack path the
    /// state machine follows.
    /// </summary>
    CRAWLER_TYPE _bug_type;

    Transform _transform;
    public Transform body_scan_pt;
    public Transform ground_scan_pt;
    public Transform nose_scan_pt;
    public Transform mandible_scan_pt;
    /// <summary>
    /// Expected linecast distance from body_scan_pt down to the surface. With the scan points at
    /// ±0.75 local, a distance of 0.75 puts the surface at the transform's origin.
    /// </summary>
    float _bug_height;

    Rigidbody2D _rb;
    Animator _anim;
    SpriteRenderer _sprite;

    Hurtbox _hurtbox;
    Hitbox _body_hitbox;

    string _object_code;
    string _defeated_GIS;
    int _hp;
    int _num_bounces;

    float _move_speed;
    float _rotate_speed;

    /// <summary>
    /// Seconds since the last _GoToState call. FixedUpdate advances it before StateFn runs, and
    /// every timed state reads it. GIS_Initialize and _STATE_BombLeapAttack also set it directly to
    /// shift a timer.
    /// </summary>
    float _wait_time;
    /// <summary>
    /// Per-state counter that _GoToState resets. It counts fixed steps in the spitting, zapping and
    /// bomb-leap states, and acts as a one-shot flag in _STATE_Hurt.
    /// </summary>
    int _misc_count;

    /// <summary>
    /// Routine for the current state, called once per physics step from FixedUpdate. Code compares
    /// against it to learn which state is active: entering CRAWLING checks for Recovery, and
    /// bounces check for the leap and hurt routines.
    /// </summary>
    Action StateFn;
    /// <summary>
    /// Time.time before which _STATE_Crawling will not scan for the player. Initialization sets it
    /// to 0, so scanning starts at once unless a nest spawn or an attack entry pushes it forward.
    /// </summary>
    float _attack_timeout;
    /// <summary>
    /// Set on entering CRAWLING: true when the body is within 46 degrees of angle 0. It selects
    /// circle or sweep scanning and which arc the acid spit uses.
    /// </summary>
    bool _is_upright;
    /// <summary>
    /// Target z angle for the body. _STATE_Crawling sets it from the surface normal or in 90-degree
    /// steps at walls and edges, and _STATE_Rotating turns toward it.
    /// </summary>
    float _body_desired_angle;
    float _recovery_vy;
    /// <summary>
    /// Offset for the sweeping line-cast scan. It runs from 0 to 50 in steps of 2.
    /// </summary>
    float _atk_scan_angle;
    float _crawler_leap_angle;                
    bool _is_mechanical;
    /// <summary>
    /// True whenever any initial_behavior string is passed. It shrinks the circle scan radius from
    /// 4 to 1.8.
    /// </summary>
    bool _narrow_vision;

    enum ANIM { IDLE, CRAWLING, HURT, UNFURL, INSTANT_BALL, ACID_SPITTING, DRONE_SHOOTING, CROUCH_B4_ATK, LEAPING, BITING };
    enum CRAWLER_STATE { CRAWLING, ROTATING, ABOUT_FACE, SHAKE_B4_ATK, LEAPING, LEAP_TO_BITE, LEAP_TO_ROLL, ACID_ATK, ZAP_ATK, BOMBER_LEAP, ABOUT_TO_BE_DEVOURED, HURT, RECOVERY, DESUMMONED };
    enum CRAWLER_TYPE { SPIKE, ACID, FOOD, BOMB, SHOOT_DRONE, SPIKE_DRONE };
    enum HITBOX_TYPE { NOTHING, SHARP_MANDIBLES, SPIKY_BODY_CRAWL, SPIKY_MECH_CRAWL, SPIKY_BODY_ROLL};

    /// <summary>
    /// Caches components. The Animator comes from the object of the first child SpriteRenderer, and
    /// _body_hitbox is the first Hitbox found under this object, so the child layout decides which
    /// components are used.
    /// </summary>
    void Awake()
    {
        _transform = transform;
        _rb = GetComponent<Rigidbody2D>();
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _anim = _sprite.GetComponent<Animator>();

        _hurtbox = GetComponentInChildren<Hurtbox>();
        _body_hitbox = GetComponentInChildren<Hitbox>();
    }

    /// <summary>
    /// Passing DIRECTION.NONE makes Initialize_Crawlie parse the angle back out of the object_code
    /// string and then clear _object_code, so a nest spawn carries no code into the defeat write.
    /// Facing is a coin flip. Setting the timeout afterward keeps the new crawler from scanning for
    /// 3.5 seconds.
    /// </summary>
    public void Nest_Initialize(string crawlie_type, float nest_entrance_angle)
    {
        Initialize_Crawlie(crawlie_type, DIRECTION.NONE, UnityEngine.Random.value < 0.50f, nest_entrance_angle.ToString(), null);
        _attack_timeout = Time.time + 3.5f; 
    }

    /// <summary>
    /// Starts the crawler already tumbling as if hit. HURT recovers once _wait_time passes 2, and
    /// _GoToState has just zeroed it, so subtracting (rolling − 2) leaves 2 − rolling. Example: 3
    /// seconds of rolling sets it to −1, so recovery begins 3 seconds later. The torque sign is the
    /// opposite of the horizontal velocity's sign.
    /// </summary>
    public void GIS_Initialize(string crawlie_type, float initial_seconds_of_rolling, Vector2 initial_velocity, string optional_arg = null)
    {
        Initialize_Crawlie(crawlie_type, DIRECTION.UP, false, null, null);
        _GoToState(CRAWLER_STATE.HURT);
        _PlayAnim(ANIM.INSTANT_BALL);

        _wait_time -= initial_seconds_of_rolling - 2f;
        _rb.velocity = initial_velocity;
        _rb.AddTorque(-10f * initial_velocity.x);

        // "DK" clears the 0.5 linear drag that HURT just set, so the initial velocity is not
        // slowed.
        if (optional_arg == "DK")
        {
            _rb.drag = 0f;
        }
    }

    public void Initialize_Crawlie(string crawlie_type, DIRECTION dir_to_wall, bool face_right, string object_code, string defeated_GIS, string initial_behavior = null)
    {
        // Turns off physical collision between this crawler's circle collider and the box collider
        // of the object from PT2.gale_script. The two pass through each other.
        Physics2D.IgnoreCollision(GetComponent<CircleCollider2D>(), PT2.gale_script.GetGaleObject().GetComponent<BoxCollider2D>());

        if (crawlie_type == null)
        {
            // A null type picks uniformly among all six CRAWLER_TYPE values. Otherwise the string
            // must name a member exactly, or Enum.Parse throws.
            Array allElements = Enum.GetValues(typeof(CRAWLER_TYPE));
            int randomIndex = UnityEngine.Random.Range(0, allElements.Length);
            _bug_type = (CRAWLER_TYPE)allElements.GetValue(randomIndex);
        }
        else
        {
            _bug_type = (CRAWLER_TYPE)Enum.Parse(typeof(CRAWLER_TYPE), crawlie_type);
        }
        
        gameObject.layer = GL.num_layer_CUSTOMPARTICLE;
        _sprite.sortingLayerID = GL.sort_layer_game_objects;

        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        _bug_height = 0.75f;
        body_scan_pt.localPosition = new Vector3(0, 0.75f, 0);
        ground_scan_pt.localPosition = new Vector3(0, -0.75f, 0);
        nose_scan_pt.localPosition = new Vector3(0.75f, 0, 0);
        _is_mechanical = false;
        _narrow_vision = initial_behavior != null;

        if (_bug_type == CRAWLER_TYPE.FOOD)
        {
            _hp = 20;
            mandible_scan_pt.localPosition = new Vector3(0.95f, 0.25f, 0);
            _SetHitboxType(HITBOX_TYPE.SHARP_MANDIBLES);
            _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
        }
        else if (_bug_type == CRAWLER_TYPE.SPIKE)
        {
            _hp = 40;
            mandible_scan_pt.localPosition = new Vector3(1.125f, 0.35f, 0);
            _SetHitboxType(HITBOX_TYPE.SPIKY_BODY_CRAWL);
            _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
        }
        else if (_bug_type == CRAWLER_TYPE.ACID)
        {
            _hp = 30;
            mandible_scan_pt.localPosition = new Vector3(-0.845f, 1.317f, 0);
            _SetHitboxType(HITBOX_TYPE.NOTHING);
            _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
        }
        else if (_bug_type == CRAWLER_TYPE.BOMB)
        {
            // With this much HP, damage never ends a bomb in practice. A hit on an organic crawler
            // sends it to HURT instead, and HURT's bomb branch explodes it.
            _hp = 999999;
            mandible_scan_pt.localPosition = new Vector3(-0.845f, 1.317f, 0);
            _SetHitboxType(HITBOX_TYPE.NOTHING);
            _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
        }
        else if (_bug_type == CRAWLER_TYPE.SHOOT_DRONE)
        {
            _hp = 10;
            mandible_scan_pt.localPosition = new Vector3(0f, 0.5f, 0);
            _SetHitboxType(HITBOX_TYPE.NOTHING);
            _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.NONE;
            // Drones are flagged mechanical. ReceiveAttackResult then skips flame doubling and
            // knockback for them, and they use the smaller crawling hurtbox.
            _is_mechanical = true;
        }
        else
        {
            _hp = 10;
            mandible_scan_pt.localPosition = new Vector3(0f, 0.5f, 0);
            _SetHitboxType(HITBOX_TYPE.SPIKY_MECH_CRAWL);
            _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.NONE;
            _is_mechanical = true;
        }
        _hurtbox.Activate();

        // important for overlap maintaining order
        _sprite.sortingOrder = _CRAWLER_SORT_NUM;
        _CRAWLER_SORT_NUM++;
        if (_CRAWLER_SORT_NUM > 100)
        {
            _CRAWLER_SORT_NUM = 91;
        }

        _sprite.color = Color.white;
        _SetHurtbox(false);

        // The sign of localScale.x is the facing that the rest of the code reads: positive means
        // right. The corner turns and the leap angle flip on it.
        _transform.localScale = (face_right) ? Vector3.one : GL.flipped_x;

        // The wall direction maps to a starting z angle: DOWN 0, LEFT −90, RIGHT 90, UP 180.
        if (dir_to_wall == DIRECTION.DOWN)
        {
            _transform.localEulerAngles = Vector3.zero;
        }
        else if (dir_to_wall == DIRECTION.LEFT)
        {
            _transform.localEulerAngles = new Vector3(0, 0, -90);
        }
        else if (dir_to_wall == DIRECTION.RIGHT)
        {
            _transform.localEulerAngles = new Vector3(0, 0, 90);
        }
        else if (dir_to_wall == DIRECTION.UP)
        {
            _transform.localEulerAngles = new Vector3(0, 0, 180);
        }
        else
        {
            // Any other direction reads the angle from object_code, which must then hold a
            // parseable number. The code is cleared afterward so it is not passed to the save
            // write on defeat.
            _transform.localEulerAngles = new Vector3(0, 0, float.Parse(object_code));
            _object_code = null;
        }

        _attack_timeout = 0f;

        _move_speed = 4f;
        _rotate_speed = 4f;
        _atk_scan_angle = 0f;
        // Spike drones use the mech attack stats and every other type uses the thorn stats. The
        // first counted bounce in OnCollisionEnter2D sets the thorn stats regardless of type.
        _body_hitbox.attack_stats = DB.AT_map[(_bug_type == CRAWLER_TYPE.SPIKE_DRONE) ? "p1_crawl_mech" : "p1_bug_thorn"];
        _GoToState(CRAWLER_STATE.CRAWLING);
        
        // These lines run after _GoToState. The CRAWLING entry only makes the body kinematic when
        // coming from Recovery, so this step overrides whatever physics settings the body still
        // had.
        _rb.isKinematic = true;
        _rb.velocity = Vector2.zero;
    }

    /// <summary>
    /// Zeroes the timer and the counter, then applies the new state's physics, boxes, animation and
    /// sound, and installs its routine. StateFn is read before it is reassigned, which lets the
    /// CRAWLING case tell that it came from Recovery.
    /// </summary>
    void _GoToState(CRAWLER_STATE new_state)
    {
        _wait_time = 0f;
        _misc_count = 0;

        switch (new_state)
        {
            case CRAWLER_STATE.CRAWLING:
                // Recovery is the state that hands a dynamic, moving body back to crawling. Its
                // body must be frozen again before the kinematic surface following starts.
                if (StateFn == _STATE_Recovery)
                {
                    _rb.isKinematic = true;
                    _rb.velocity = Vector2.zero;
                }
                // Example: z values of 30 or 330 count as upright; 90 does not.
                _is_upright = Mathf.Abs(Mathf.DeltaAngle(_transform.localEulerAngles.z, 0)) < 46f;

                if (_bug_type == CRAWLER_TYPE.FOOD)
                {
                    _SetHitboxType(HITBOX_TYPE.SHARP_MANDIBLES);
                }
                else if (_bug_type == CRAWLER_TYPE.SPIKE)
                {
                    _SetHitboxType(HITBOX_TYPE.SPIKY_BODY_CRAWL);
                }
                else if (_bug_type == CRAWLER_TYPE.ACID)
                {
                    _SetHitboxType(HITBOX_TYPE.NOTHING);
                }
                else if (_bug_type == CRAWLER_TYPE.SHOOT_DRONE)
                {
                    _SetHitboxType(HITBOX_TYPE.NOTHING);
                }
                else if (_bug_type == CRAWLER_TYPE.BOMB)
                {
                    _SetHitboxType(HITBOX_TYPE.NOTHING);
                }
                else if (_bug_type == CRAWLER_TYPE.SPIKE_DRONE)
                {
                    _SetHitboxType(HITBOX_TYPE.SPIKY_MECH_CRAWL);
                }

                _SetHurtbox(false);
                _PlayAnim(ANIM.CRAWLING);

                // Crawling and rotating entries each play the crawl sound 35% of the time.
                // Mechanical types play it at a higher base pitch.
                if (UnityEngine.Random.value < 0.35f)
                {
                    PT2.sound_g.PlayUncommonSfx("spider_crawling", _transform.position, 1f, 0.9f,
                        GL.M_RandomPitch((_is_mechanical) ? 1.3f : 1f, 0.1f));
                }
                
                StateFn = _STATE_Crawling;
                break;

            case CRAWLER_STATE.ABOUT_FACE:
                _PlayAnim(ANIM.IDLE);
                StateFn = _STATE_AboutFacing;
                break;

            case CRAWLER_STATE.ROTATING:
                if (UnityEngine.Random.value < 0.35f)
                {
                    PT2.sound_g.PlayUncommonSfx("spider_crawling", _transform.position, 1f, 0.9f,
                        GL.M_RandomPitch((_is_mechanical) ? 1.3f : 1f, 0.1f));
                }

                StateFn = _STATE_Rotating;
                break;

            case CRAWLER_STATE.SHAKE_B4_ATK:
                // Acid bugs skip the shake and go straight to spitting. The nested call resets the
                // timer again, and the return stops the rest of this case.
                if (_bug_type == CRAWLER_TYPE.ACID)
                {
                    _GoToState(CRAWLER_STATE.ACID_ATK);
                    return;
                }

                PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.25f / 4f, LeanTweenType.linear);
                PT2.sound_g.PlayUncommonSfx("bug_b4_leap", _transform.position, 1f, 0.5f,
                    GL.M_RandomPitch(1f));

                _PlayAnim(ANIM.CROUCH_B4_ATK);

                StateFn = _STATE_ShakeB4LeapAtk;
                break;

            case CRAWLER_STATE.ACID_ATK:
                // Each attack entry pushes _attack_timeout forward, so crawling does not scan
                // again straight away. The delay is 2 s for acid, 3 s for zap and 3.5 s for leaps.
                _attack_timeout = Time.time + 2f;
                _PlayAnim(ANIM.ACID_SPITTING);
                StateFn = _STATE_SpittingAcid;
                break;

            case CRAWLER_STATE.ZAP_ATK:
                PT2.sound_g.PlayUncommonSfx("mech_crawler_open", _transform.position, 1f, 0.5f,
                    GL.M_RandomPitch(1f));

                _attack_timeout = Time.time + 3f;
                _PlayAnim(ANIM.DRONE_SHOOTING);
                StateFn = _STATE_ZappingBall;
                break;

            // Both leaps launch a dynamic body toward the current target position. Only the SPIKE
            // type takes the bite path; every other type that reaches this case takes the bomb
            // path.
            case CRAWLER_STATE.LEAPING:
            case CRAWLER_STATE.BOMBER_LEAP:
                _attack_timeout = Time.time + 3.5f;

                // LAUNCH //
                _rb.isKinematic = false;
                _rb.constraints = RigidbodyConstraints2D.None;
                _rb.gravityScale = 3f;

                _num_bounces = 3;
                
                _rb.angularDrag = 0f;
                _rb.drag = 0f; 
                
                // The arc is computed with the body's own gravity (3 × −9.8). The result is then
                // capped at a speed of 20.
                Vector2 leap_velocity = GL.M_CalculateProjectileArcVelocity(_transform.position, PT2.gale_script.GetTransform().position, 10f, _rb.gravityScale * -9.8f);
                leap_velocity = Vector2.ClampMagnitude(leap_velocity, 20f);

                // An angle near 180 means the crawler is hanging upside down. Zeroing the vertical
                // part leaves only horizontal speed, so the crawler drops under gravity.
                if (Mathf.Abs(_transform.localEulerAngles.z - 180f) < 0.5f)
                {
                    leap_velocity.y = 0f;
                }
                
                // The leap angle points at the target. A left-facing, x-flipped sprite adds 180 so
                // the flipped art faces the target while _STATE_LeapAttack turns toward it.
                if (leap_velocity.x > 0f)
                {
                    _transform.localScale = Vector3.one;
                    _crawler_leap_angle = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _transform.position);
                }
                else
                {
                    _transform.localScale = GL.flipped_x;
                    _crawler_leap_angle = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _transform.position) + 180f;
                }
                
                _rb.angularVelocity = 0f;
                _rb.velocity = leap_velocity;

                PT2.sound_g.PlayUncommonSfx("bug_leap_atk", _transform.position, 1f, 0.25f,
                    GL.M_RandomPitch(1f));

                if (_bug_type == CRAWLER_TYPE.SPIKE)
                {
                    _PlayAnim(ANIM.LEAPING);
                    StateFn = _STATE_LeapAttack;
                }
                else
                {
                    PT2.juicer.J_ColorFlash(_sprite, false);
                    // The bomb spins with torque −30 when moving right and 30 when moving left. It
                    // flashes and switches to its ball hurtbox, and _STATE_BombLeapAttack then
                    // watches the distance to the target.
                    _rb.AddTorque((_rb.velocity.x > 0f) ? -30f : 30f);

                    _PlayAnim(ANIM.HURT);
                    PT2.sound_g.PlayUncommonSfx("p1_cacti_bomb_inflate", _transform.position, 1f, 0.5f,
                        GL.M_RandomPitch(1f));
                    _SetHurtbox(true);
                    
                    StateFn = _STATE_BombLeapAttack;
                }
                break;

            case CRAWLER_STATE.LEAP_TO_BITE:
                // Lends a 0.35 × 0.35 hitbox at the mandible point for 0.1 s. The state then runs
                // _STATE_Hurt, which recovers after 2 s.
                PT2.sound_g.PlayUncommonSfx("crawler_snap", mandible_scan_pt.position, 1f, 0.5f,
                    GL.M_RandomPitch(1f, 0.1f));
                PT2.item_gen.BorrowHitbox(0.1f, false, mandible_scan_pt.position, new Vector2(0.35f, 0.35f),
                    DB.AT_map["p1_bug_bite"]);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, mandible_scan_pt.position, 1, Vector2.zero, DIRECTION.UP, "00ffff");

                _PlayAnim(ANIM.BITING);
                StateFn = _STATE_Hurt;
                break;

            case CRAWLER_STATE.LEAP_TO_ROLL:
                // Entered when a leaping crawler collides with something. Spike bugs roll with the
                // spiky ball hitbox; every other type gets none.
                if (_bug_type == CRAWLER_TYPE.FOOD)
                {
                    _SetHitboxType(HITBOX_TYPE.NOTHING);
                }
                else if (_bug_type == CRAWLER_TYPE.SPIKE)
                {
                    _SetHitboxType(HITBOX_TYPE.SPIKY_BODY_ROLL);
                }
                else
                {
                    _SetHitboxType(HITBOX_TYPE.NOTHING);
                }
                _SetHurtbox(true);

                _PlayAnim(ANIM.HURT);
                StateFn = _STATE_Hurt;
                break;

            case CRAWLER_STATE.HURT:
                // HURT turns the body into a dynamic tumbling ball with gravity 3, light drag and
                // three counted bounces. Every type except SPIKE loses its body hitbox.
                _rb.isKinematic = false;
                _rb.constraints = RigidbodyConstraints2D.None;
                _rb.gravityScale = 3f;
                _rb.drag = 0.5f;
                _rb.angularDrag = 2f;
                _num_bounces = 3;

                if (_bug_type == CRAWLER_TYPE.SPIKE)
                {
                    _SetHitboxType(HITBOX_TYPE.SPIKY_BODY_ROLL);
                }
                else
                {
                    _SetHitboxType(HITBOX_TYPE.NOTHING);
                }
                _SetHurtbox(true);

                _PlayAnim(ANIM.HURT);

                if (_bug_type == CRAWLER_TYPE.BOMB)
                {
                    PT2.sound_g.PlayUncommonSfx("p1_cacti_bomb_inflate", _transform.position, 1f, 0.5f,
                    GL.M_RandomPitch(1f));
                }
                

                StateFn = _STATE_Hurt;
                break;

            case CRAWLER_STATE.RECOVERY:
                // 70% of the time the crawler faces the target after unfurling, and 30% of the
                // time it faces away.
                if (UnityEngine.Random.value < 0.7f)
                {
                    _transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x) ? Vector3.one : GL.flipped_x;
                }
                else
                {
                    _transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x) ? GL.flipped_x : Vector3.one;
                }

                _body_desired_angle = 0f;
                // Rotation is frozen so physics cannot spin the body while _STATE_Recovery turns
                // it back to 0 by hand. Gravity is off because that routine moves the body itself
                // with MovePosition.
                _rb.constraints = RigidbodyConstraints2D.FreezeRotation;
                _rb.gravityScale = 0f;
                // Starting upward speed of the hop that _STATE_Recovery integrates.
                _recovery_vy = 8f;

                _PlayAnim(ANIM.UNFURL);

                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.20f, 2, LeanTweenType.linear);
                StateFn = _STATE_Recovery;
                break;

            case CRAWLER_STATE.ABOUT_TO_BE_DEVOURED:
                // Drawn at 89, below the 91–100 range every crawler gets. The body is frozen and
                // idles until the "devoured" message arrives.
                _sprite.sortingOrder = 89;
                _hurtbox.Activate(false);
                
                _rb.isKinematic = true;
                _rb.velocity = Vector2.zero;

                StateFn = _STATE_DoNothing;
                break;

            case CRAWLER_STATE.DESUMMONED:
                // Turns off the hurtbox and hitbox and pops the body upward at 10. It moves to the
                // IGNORE layer and the fg tiles sorting layer, and _STATE_Desummoned recycles it
                // after 7 s.
                _hurtbox.Activate(false);
                _body_hitbox.Deactivate();
               
                _rb.isKinematic = false;
                _rb.constraints = RigidbodyConstraints2D.None;
                _rb.gravityScale = 3f;
                _rb.drag = 0.5f;
                _rb.angularDrag = 2f;
                _rb.velocity = new Vector2(0, 10f);

                _PlayAnim(ANIM.HURT);
                gameObject.layer = GL.num_layer_IGNORE;
                _sprite.sortingLayerID = GL.sort_layer_fg_tiles;

                StateFn = _STATE_Desummoned;
                break;
        }
    }

    /// <summary>
    /// Idles for half a second, then flips facing and resumes crawling.
    /// </summary>
    void _STATE_AboutFacing()
    {
        if (_wait_time > 0.50f)
        {
            _transform.localScale = (_transform.localScale.x > 0f) ? GL.flipped_x : Vector3.one;
            _GoToState(CRAWLER_STATE.CRAWLING);
        }
    }

    void _STATE_Crawling()
    {
        // Moves toward the nose point at _move_speed. The nose sits at +0.75 local x and the scale
        // flips with facing, so this is forward in the facing direction. The body-to-ground
        // linecast then decides the next step: an AIZone hit turns the crawler around, a buried
        // start turns it up a wall, a surface hit aligns it and holds its height, and no hit means
        // an edge or a fall.
        _transform.position = Vector3.MoveTowards(_transform.position, nose_scan_pt.position, _move_speed * Time.deltaTime);

        RaycastHit2D ground = Physics2D.Linecast(body_scan_pt.position, ground_scan_pt.position, GL.mask_AIZone_GROUND);
        if (ground)
        {
            // A hit on the AIZone layer acts as a boundary: the crawler turns around instead of
            // crossing it.
            if (ground.collider.gameObject.layer == GL.num_layer_AIZone)
            {
                _GoToState(CRAWLER_STATE.ABOUT_FACE);
                return;
            }

            // A distance of 0 means the line starts inside a collider, so a wall ahead has reached
            // the body point. The target turns 90 degrees toward the wall: +90 when facing right,
            // −90 when facing left.
            if (ground.distance == 0f)
            {
                // despite having 0 distance from surface, this is actually accurate for
                // the crawlers' AI 

                if (_transform.localScale.x > 0f)
                {
                    _body_desired_angle += 90f;
                }
                else
                {
                    _body_desired_angle -= 90f;
                }

                if (Mathf.Abs(Mathf.DeltaAngle(_transform.localEulerAngles.z, _body_desired_angle)) >= 0.01f)
                {
                    _GoToState(CRAWLER_STATE.ROTATING);
                    return;
                }
            }

            // this system is a bit complicated, but it works
            float surface_angle = GL.M_Vector2ToAngle(ground.normal);
            // Example: a normal at 90 degrees gives a body angle of 0, and a normal at 180 gives
            // 90.
            _body_desired_angle = surface_angle - 90f;

            if (Mathf.Abs(Mathf.DeltaAngle(_transform.localEulerAngles.z, _body_desired_angle)) >= 0.01f)
            {
                _GoToState(CRAWLER_STATE.ROTATING);
                return;
            }

            // Holds the surface at _bug_height by moving exactly the error. Example: a distance of
            // 0.9 moves 0.15 toward the ground point; a distance of 0.6 moves 0.15 toward the body
            // point.
            float distance_to_surface = Mathf.Abs(ground.distance - _bug_height);
            if (distance_to_surface > 0.01f)
            {
                if (ground.distance > _bug_height)
                {
                    _transform.position = Vector3.MoveTowards(_transform.position, ground_scan_pt.position, distance_to_surface);
                }
                else
                {
                    _transform.position = Vector3.MoveTowards(_transform.position, body_scan_pt.position, distance_to_surface);
                }
            }
        }
        else
        {
            // Nothing under the body and no ground within 0.5 of the origin means the surface is
            // lost, so the crawler falls in HURT.
            if (!Physics2D.OverlapCircle(_transform.position, 0.5f, GL.mask_GROUND))
            {
                _GoToState(CRAWLER_STATE.HURT);
                return;
            }
            
            // Ground is still near but not under the body, so it has passed an outside edge. It
            // turns 90 degrees the opposite way from the wall case to wrap around the edge.
            if (_transform.localScale.x > 0f)
            {
                _body_desired_angle -= 90f;
            }
            else
            {
                _body_desired_angle += 90f;
            }

            if (Mathf.Abs(Mathf.DeltaAngle(_transform.localEulerAngles.z, _body_desired_angle)) >= 0.01f)
            {
                _GoToState(CRAWLER_STATE.ROTATING);
                return;
            }
        }

        // Scans only once the timeout has passed. Shoot drones zap; every other type goes to the
        // shake, which acid redirects to spitting.
        if (Time.time > _attack_timeout)
        {
            if (_ScanForAttack())
            {
                _GoToState((_bug_type == CRAWLER_TYPE.SHOOT_DRONE) ? CRAWLER_STATE.ZAP_ATK : CRAWLER_STATE.SHAKE_B4_ATK);
            }
        }
    }

    void _STATE_Rotating()
    {
        // Turns _rotate_speed (4) degrees per fixed step, not scaled by time, so a 90-degree turn
        // takes 23 steps. Within 0.01 it snaps exactly to the target, which lets _STATE_Crawling's
        // 0.01 checks pass. A successful snap resets _wait_time, so the 2 s fallback below only
        // fires when the crawler is stuck turning.
        float next_angle = Mathf.MoveTowardsAngle(_transform.localEulerAngles.z, _body_desired_angle, _rotate_speed);
        
        if (Mathf.Abs(Mathf.DeltaAngle(next_angle, _body_desired_angle)) <= 0.01f)
        {
            _transform.localEulerAngles = new Vector3(0, 0, _body_desired_angle);
            _GoToState(CRAWLER_STATE.CRAWLING);
        }
        else
        {
            _transform.localEulerAngles = new Vector3(0, 0, next_angle);
        }
        
        // exceptionally rare, but logically possible
        if (_wait_time > 2f)
        {
            _GoToState(CRAWLER_STATE.HURT);
        }
    }

    void _STATE_ShakeB4LeapAtk()
    {
        // After half a second of shaking, the next state depends on type: SPIKE leaps, BOMB
        // bomb-leaps.
        if (_wait_time > 0.5f)
        {
            if (_bug_type == CRAWLER_TYPE.SPIKE)
            {
                _GoToState(CRAWLER_STATE.LEAPING);
            }
            else if (_bug_type == CRAWLER_TYPE.BOMB)
            {
                _GoToState(CRAWLER_STATE.BOMBER_LEAP);
            }
            else if (_bug_type == CRAWLER_TYPE.ACID)
            {
                _GoToState(CRAWLER_STATE.ACID_ATK);
            }
            else
            {
                _GoToState(CRAWLER_STATE.ZAP_ATK);
            }
        }
    }

    void _STATE_SpittingAcid()
    {
        // Counts fixed steps: the shake and sound play at step 28 and the spit at step 79, then
        // crawling resumes after 2 s. At a 0.02 s step these land near 0.56 s and 1.58 s.
        _misc_count++;
        if (_misc_count == 28)
        {
            PT2.juicer.J_ShakeZero(_sprite.transform, 1f, 0.25f / 8f, LeanTweenType.linear);
            PT2.sound_g.PlayUncommonSfx("bug_b4_leap", _transform.position, 1f, 0.5f,
                    GL.M_RandomPitch(1f));
        }
        
        if (_misc_count == 79)
        {
            _SpitAcidFromBack();
        }

        if (_wait_time > 2f)
        {
            _GoToState(CRAWLER_STATE.CRAWLING);
        }
    }

    void _STATE_ZappingBall()
    {
        // Fires at step 45, about 0.9 s at a 0.02 s step, and returns to crawling after 2 s.
        _misc_count++;

        if (_misc_count == 45)
        {
            _ShootZapullet();
        }

        if (_wait_time > 2f)
        {
            _GoToState(CRAWLER_STATE.CRAWLING);
        }
    }

    void _STATE_LeapAttack()
    {
        // Turns 10 degrees per step toward the leap angle. A player overlap at the mandibles
        // starts the bite, whose entry zeroes _wait_time so the 2 s check below returns instead of
        // overriding it. A collision moves the crawler to the roll through OnCollisionEnter2D.
        // With neither, it recovers after 2 s.
        float n_angle = Mathf.MoveTowardsAngle(_transform.localEulerAngles.z, _crawler_leap_angle, 10f);
        _transform.localEulerAngles = new Vector3(0, 0, n_angle);

        if (Physics2D.OverlapCircle(mandible_scan_pt.position, 0.35f, GL.mask_PLAYER))
        {
            _GoToState(CRAWLER_STATE.LEAP_TO_BITE);
        }

        if (_wait_time < 2f)
        {
            return;
        }

        _GoToState(CRAWLER_STATE.RECOVERY);
    }

    void _STATE_BombLeapAttack()
    {
        // Coming within 1.25 of the target switches the routine to _STATE_Hurt with the timer at
        // 0.6. The bomb branch there explodes as soon as the timer passes 0.65, a few steps later.
        // _misc_count is not reset here.
        if (Vector2.Distance(_transform.position, PT2.gale_script.GetTransform().position) < 1.25f)
        {
            StateFn = _STATE_Hurt;
            _wait_time = 0.6f;
        }

        _misc_count++;
        // Flashes once every 26 steps. Without a detonation, the crawler recovers after 3 s.
        if (_misc_count > 25)
        {
            _misc_count = 0;
            PT2.juicer.J_ColorFlash(_sprite, false);
        }

        if (_wait_time < 3f)
        {
            return;
        }

        _GoToState(CRAWLER_STATE.RECOVERY);
    }

    void _STATE_Hurt()
    {
        // Serves the hurt, bite and roll states. _misc_count works as a flag so the shake plays
        // once after 1.7 s, before recovery at 2 s.
        if (_wait_time > 1.7f && _misc_count == 0)
        {
            _misc_count = 1;
            PT2.juicer.J_ShakeZero(_sprite.transform, 0.25f, 0.25f / 4f, LeanTweenType.linear);
        }

        if (_bug_type == CRAWLER_TYPE.BOMB)
        {
            // A bomb explodes once its timer reaches 0.65. The explosion and particles still use
            // the transform's position after Recycle.
            if (_wait_time < 0.65f)
            {
                return;
            }

            gameObject.Recycle();
            PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_BUG_BOMB_1, _transform.position);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 9, Vector2.one, DIRECTION.UP, "d5b75e");
            return;
        }

        if (_wait_time < 2f)
        {
            return;
        }

        _GoToState(CRAWLER_STATE.RECOVERY);
    }

    void _STATE_DoNothing()
    {
        
    }

    void _STATE_Recovery()
    {
        // animation intro rises upward towards the wall
        _rb.MovePosition(new Vector2(_transform.position.x, _transform.position.y + _recovery_vy * Time.deltaTime));
        // The hop's speed starts at 8 and loses 32 per second, capped at −15. Example: it rises
        // for 0.25 s and reaches the cap after about 0.72 s.
        _recovery_vy += -32f * Time.deltaTime;
        if (_recovery_vy < -15f)
        {
            _recovery_vy = -15f;
        }

        // Turns back to angle 0 at 10 degrees per step. Only once the body is upright does it look
        // for ground within 0.25 of _bug_height, so it never reattaches while still tilted.
        if (_transform.localEulerAngles.z != 0f)
        {
            float n_angle = Mathf.MoveTowardsAngle(_transform.localEulerAngles.z, 0f, 10f);
            if (Mathf.Abs(n_angle) < 0.1f)
            {
                _transform.localEulerAngles = Vector3.zero;
            }
            else
            {
                _transform.localEulerAngles = new Vector3(0f, 0f, n_angle);
            }
        }
        else
        {
            RaycastHit2D ground = Physics2D.Linecast(body_scan_pt.position, ground_scan_pt.position, GL.mask_GROUND);
            if (ground)
            {
                if (Mathf.Abs(ground.distance - _bug_height) < 0.25f)
                {
                    // the sprite is smaller in this animation. 
                    PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.25f, 0.10f, 2, 1, true,
                        LeanTweenType.linear, null, 0f, 0f);
                    _GoToState(CRAWLER_STATE.CRAWLING);
                }
            }
        }
    }

    void _STATE_Desummoned()
    {
        // Desummoned crawlers are recycled after 7 s, or earlier by FixedUpdate if they drop below
        // y −5.
        if (_wait_time > 7f)
        {
            gameObject.Recycle();
        }
    }

    void _PlayAnim(ANIM anim)
    {
        // Builds the GL.anim integer as a base per pose plus a type offset: FOOD 0, SPIKE 10, ACID
        // 20, BOMB 30, SHOOT_DRONE 40, SPIKE_DRONE 50. Example: SPIKE HURT gives 11 and BOMB
        // UNFURL gives 32. LEAPING, BITING, ACID_SPITTING and DRONE_SHOOTING set fixed values and
        // return before the offset.
        int anim_int = 0;

        switch (anim)
        {
            case ANIM.CRAWLING:
                anim_int = 0;
                break;

            case ANIM.HURT:
                anim_int = 1;
                break;

            case ANIM.UNFURL:
                anim_int = 2;
                break;

            case ANIM.IDLE:
                anim_int = 3;
                break;

            case ANIM.INSTANT_BALL:
                anim_int = 4;
                break;

            case ANIM.CROUCH_B4_ATK:
                anim_int = 7;
                break;

            case ANIM.LEAPING:
                _anim.SetInteger(GL.anim, 18);
                return;

            case ANIM.BITING:
                _anim.SetInteger(GL.anim, 19);
                return;

            case ANIM.ACID_SPITTING:
                _anim.SetInteger(GL.anim, 27);
                return;

            case ANIM.DRONE_SHOOTING:
                _anim.SetInteger(GL.anim, 47);
                return;
        }

        if (_bug_type == CRAWLER_TYPE.SPIKE)
        {
            anim_int += 10;
        }
        else if (_bug_type == CRAWLER_TYPE.ACID)
        {
            anim_int += 20;
        }
        else if (_bug_type == CRAWLER_TYPE.BOMB)
        {
            anim_int += 30;
        }
        else if (_bug_type == CRAWLER_TYPE.SHOOT_DRONE)
        {
            anim_int += 40;
        }
        else if (_bug_type == CRAWLER_TYPE.SPIKE_DRONE)
        {
            anim_int += 50;
        }

        _anim.SetInteger(GL.anim, anim_int);
    }

    void _SetHitboxType(HITBOX_TYPE hitbox_type)
    {
        // NOTHING deactivates the body hitbox. Every other type resizes the box and then activates
        // it; SPIKY_MECH_CRAWL falls through to the last size.
        if (hitbox_type == HITBOX_TYPE.NOTHING)
        {
            _body_hitbox.Deactivate();
            return;
        }

        
        if (hitbox_type == HITBOX_TYPE.SHARP_MANDIBLES)
        {
            _body_hitbox.SetColliderSize(true, 0.5f, 0.25f, new Vector2(0.75f, 0.125f));
        }
        else if (hitbox_type == HITBOX_TYPE.SPIKY_BODY_CRAWL)
        {
            _body_hitbox.SetColliderSize(true, 1.775f, 0.9f, new Vector2(-0.0625f, 0.5f));
        }
        else if (hitbox_type == HITBOX_TYPE.SPIKY_BODY_ROLL)
        {
            _body_hitbox.SetColliderSize(true, 1.25f, 1.25f, new Vector2(-0.0625f, 0.5f));
        }
        else
        {
            _body_hitbox.SetColliderSize(true, 1.25f, 0.6f, new Vector2(0f, 0.35f));
        }
        _body_hitbox.Activate();
    }

    void _SetHurtbox(bool in_ball_form)
    {
        // The false branch sizes the crawling box: one size for BOMB, one for mechanical types and
        // one for the rest. The true branch sizes the ball box by type; BOMB and both drones share
        // the last size.
        if (!in_ball_form)
        {
            if (_bug_type == CRAWLER_TYPE.BOMB)
            {
                _hurtbox.SetColliderSize(new Vector2(2.2f, 0.975f), new Vector2(0f, 0.5f));
            }
            else if (_is_mechanical)
            {
                _hurtbox.SetColliderSize(new Vector2(1.25f, 0.6f), new Vector2(0f, 0.25f));
            }
            else
            {
                _hurtbox.SetColliderSize(new Vector2(2f, 0.875f), new Vector2(0f, 0.5f));
            }
            
        }
        else if (_bug_type == CRAWLER_TYPE.SPIKE)
        {
            _hurtbox.SetColliderSize(new Vector2(1.35f, 1.35f), new Vector2(0f, 0.5f));
        }
        else if (_bug_type == CRAWLER_TYPE.FOOD)
        {
            _hurtbox.SetColliderSize(new Vector2(1.25f, 1.25f), new Vector2(0f, 0.625f));
        }
        else if (_bug_type == CRAWLER_TYPE.ACID)
        {
            _hurtbox.SetColliderSize(new Vector2(1.25f, 1.25f), new Vector2(0f, 0.625f));
        }
        else
        {
            _hurtbox.SetColliderSize(new Vector2(1.3f, 1.3f), new Vector2(0f, 0.625f));
        }
    }

    bool _ScanForAttack()
    {
        // Returns whether the player is within reach. FOOD and SPIKE_DRONE always return false.
        if (_bug_type == CRAWLER_TYPE.FOOD)
        {
            // food only attacks in ball form
            return false;
        }

        if (_bug_type == CRAWLER_TYPE.SPIKE_DRONE)
        {
            // spike drone never attacks, it's the passive and harmless mech
            return false;
        }

        // upright organic bugs and bombers use this circle detection
        if (!_is_mechanical && (_is_upright || _bug_type == CRAWLER_TYPE.BOMB))
        {
            // Upright organic crawlers, and bombers at any angle, test a circle around the origin.
            float scan_radius = (_narrow_vision) ? 1.8f : 4f;

            if (Physics2D.OverlapCircle(_transform.position, scan_radius, GL.mask_PLAYER))
            {
                return true;
            }
        }
        else
        {
            // everything else uses a sweeping line-cast start from the top of the body and scans downwards
            _atk_scan_angle += 2f;
            // The offset runs 2, 4 … 50, then wraps to 0, giving 26 positions. Each call casts a
            // single ray of length 10, within ±25 degrees of the direction from the ground point
            // to the body point. The ray counts only if its first hit on the ground-and-player
            // mask is on the player layer, so ground blocks it.
            if (_atk_scan_angle > 50f) { _atk_scan_angle = 0f; }
            float angle = GL.M_Vector2ToAngle(body_scan_pt.position - ground_scan_pt.position) - 25f + _atk_scan_angle;
            Vector2 raycast_end = GL.M_GetPointOnCircle(body_scan_pt.position, 10f, angle);

            RaycastHit2D ray = Physics2D.Linecast(body_scan_pt.position, raycast_end, GL.mask_GROUND_PLAYER);
            if (ray)
            {
                if (ray.collider.gameObject.layer == GL.num_layer_PLAYER)
                {
                    return true;
                }
            }
        }

        return false;
    }

    void _SpitAcidFromBack()
    {
        // Launches an acid projectile from the mandible point on an arc toward the target. Upright
        // bugs use gravity −32 with 6.5, others −15 with 13, and the speed is capped at 23.
        PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1f, 0.4f, 1f);

        ProjectileLogic laser = PT2.item_gen.SummonProjectile(mandible_scan_pt.position);
        laser.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_ACID_SPIT);

        float grav;
        Vector2 parabola_vel;

        if (_is_upright)
        {
            grav = -32;
            parabola_vel = GL.M_CalculateProjectileArcVelocity(mandible_scan_pt.position, PT2.gale_script.GetTransform().position, 6.5f, grav);
        }
        else
        {
            grav = -15;
            parabola_vel = GL.M_CalculateProjectileArcVelocity(mandible_scan_pt.position, PT2.gale_script.GetTransform().position, 13f, grav);
        }

        if (parabola_vel.magnitude > 23f)
        {
            parabola_vel = 23f * GL.M_Vector2MakeSum1(parabola_vel);
        }

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, mandible_scan_pt.position, 1, Vector2.zero, DIRECTION.UP, "68ab21");
        PT2.p_g.NEWTYPE_BitsConicalBlast(9, GL.M_Vector2ToAngle(parabola_vel), 60f, 3,
            mandible_scan_pt.position, "68ab21",
            15f, 3f, true);
        
        // The projectile gets the parabola velocity, 70 or 110 by the sign of its x velocity, and
        // the same gravity used to compute the arc.
        laser.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, parabola_vel, (parabola_vel.x > 0f) ? 70f : 110f, 0f, grav, true, 0f, 0f);
    }

    void _ShootZapullet()
    {
        // Aims straight from the mandible point at the target. The unit direction times 10 gives
        // the bullet's speed.
        float angle = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - mandible_scan_pt.position);
        PT2.sound_g.PlayUncommonSfx("scrapper_shot", _transform.position, 1f, 0.4f,
            GL.M_RandomPitch(1f, 0.1f));

        Vector2 shot_dir = GL.M_AngleToVector2(angle, 1f);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, mandible_scan_pt.position, 0, shot_dir, DIRECTION.UP, "f7941d");
        ProjectileLogic zap = PT2.item_gen.SummonProjectile(mandible_scan_pt.position);
        if (_hp > 1000)
        {
            zap.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_SCRAPPER_BULLET_V2);
        }
        else
        {
            zap.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_SCRAPPER_BULLET);
        }

        zap.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, 10f * shot_dir, angle, angle, 0f, true, 0f, 0f);
    }

    public void Desummon()
    {
        // Public entry point for desummoning.
        _GoToState(CRAWLER_STATE.DESUMMONED);
    }

    // EXTERNAL EVENTS //
    public void InformStringEvent(string message)
    {
        // mostly obselete, leaving this here because it's vestigial of having them be GIS objects :(

        if (message == "about_to_be_devoured")
        {
            _GoToState(CRAWLER_STATE.ABOUT_TO_BE_DEVOURED);
        }
        else if (message == "devoured")
        {
            PT2.sound_g.PlayUncommonSfx("bug_death", _transform.position, 1f, 0.25f, 
                GL.M_RandomPitch(1f, 0.1f));
            // The "devoured" path makes the same save write and recycle as a kill through
            // ReceiveAttackResult.
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
            gameObject.Recycle();
        }
    }

    public void InformEvent(int event_id)
    {
        
    }

    // IOWNHURTBOX //

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // At most three bounces are counted, and none within the first 0.2 s of a state. Volume
        // falls with the bounces left: 1.0, 0.8, 0.6.
        if (_num_bounces < 1) { return; }
        if (_wait_time < 0.2f) { return; }

        // A leaping crawler that hits anything switches to the roll. The roll's entry resets
        // _wait_time, and this bounce is still counted below.
        if (StateFn == _STATE_LeapAttack)
        {
            _GoToState(CRAWLER_STATE.LEAP_TO_ROLL);
        }

        // The first counted bounce of a hurt tumble reapplies the ball-form boxes and animation.
        if (_num_bounces == 3 && StateFn == _STATE_Hurt)
        {
            if (_bug_type == CRAWLER_TYPE.SPIKE)
            {
                _SetHitboxType(HITBOX_TYPE.SPIKY_BODY_ROLL);
            }
            _SetHurtbox(true);
            _PlayAnim(ANIM.HURT);
        }

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1);

        float volume = 0.4f + 0.2f * _num_bounces;

        PT2.sound_g.PlayCommonSfx(0x08B, _transform.position, 1f, volume,
            GL.M_RandomPitch(1f, 0.1f));
        PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.25f, 0.10f, 2, 1, true, 
            LeanTweenType.linear, null, 0f, 0f);

        _num_bounces--;
        _body_hitbox.attack_stats = DB.AT_map["p1_bug_thorn"];
    }

    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Returns true only when this hit kills. Flame doubles the damage for organic crawlers, so
        // 7 becomes 14 and is shown in the red style.
        if (!_is_mechanical && attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
        {
            attack_result.final_damage_transferred *= 2;

            PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred,
                DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED, null);
        }
        else
        {
            PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, 
                DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL, null);
        }

        _hp -= attack_result.final_damage_transferred;
        if (_hp > 0)
        {
            // Mechanical crawlers only play sound and shake. They keep their current state and
            // take no knockback.
            if (_is_mechanical)
            {
                PT2.sound_g.PlayUncommonSfx("bit_bot_hit", _transform.position, 1.2f, 0.25f, 
                    GL.M_RandomPitch(1f, 0.1f));
                PT2.juicer.J_ShakeZero(_sprite.transform, 0.25f, 0.25f / 4f, LeanTweenType.linear);
            }
            else
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 2, Vector2.one, DIRECTION.NONE, "4dd260");
                PT2.sound_g.PlayUncommonSfx((UnityEngine.Random.value < 0.5f) ? "bug_pain" : "bug_pain2", _transform.position, 1f, 0.25f,
                    GL.M_RandomPitch(1f, 0.1f));
                
                // normal attack gets interrupted, take a bit of knockback
                _rb.velocity = attack_result.knock_back;
                _rb.AddTorque(-10f * attack_result.knock_back.x);

                // A hit bomb gets 15% more knockback before entering HURT, whose bomb branch
                // explodes it 0.65 s later.
                if (_bug_type == CRAWLER_TYPE.BOMB)
                {
                    _rb.velocity *= 1.15f;
                    PT2.juicer.J_ColorFlash(_sprite, false);
                    PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.5f, 0.25f, 2, LeanTweenType.linear);
                }

                _GoToState(CRAWLER_STATE.HURT);
            }
            return false;
        }
        else
        {
            // got somehow a race condition where it was destroyed twice??
            if (ObjectPool.IsARecycled(gameObject))
            {
                return false;
            }

            // Uses the codes given at initialization. A nest spawn passes a null _object_code
            // here.
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
            gameObject.Recycle();

            // Drones drop loot at the mandible point and leave a carcass chosen by drone type.
            // Organic SPIKE, FOOD and ACID crawlers each leave their own carcass.
            if (_bug_type == CRAWLER_TYPE.SPIKE_DRONE || _bug_type == CRAWLER_TYPE.SHOOT_DRONE)
            {
                PT2.sound_g.PlayUncommonSfx("bit_bot_death", _transform.position, 1f, 0.25f,
                    GL.M_RandomPitch(1.2f, 0.1f));

                PT2.item_gen.DropLoot(mandible_scan_pt.position, "P1_MECH_CRAWLER");
                PT2.item_gen.CreateCarcass((_bug_type == CRAWLER_TYPE.SHOOT_DRONE) ? -83 : -84, 
                    _transform.position, 1.4f * attack_result.knock_back);
            }
            else
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 2, Vector2.one, DIRECTION.NONE, "4dd260");
                PT2.sound_g.PlayUncommonSfx("bug_death", _transform.position, 1f, 0.25f, 
                    GL.M_RandomPitch(1f, 0.1f));
                if (_bug_type == CRAWLER_TYPE.SPIKE)
                {
                    PT2.item_gen.CreateCarcass(-59, _transform.position, 1.4f * attack_result.knock_back, false, false, "P1_BUG_SPIKE");
                }
                else if (_bug_type == CRAWLER_TYPE.FOOD)
                {
                    PT2.item_gen.CreateCarcass(-60, _transform.position, 1.4f * attack_result.knock_back, false, false, "P1_BUG_FOOD");
                }
                else if (_bug_type == CRAWLER_TYPE.ACID)
                {
                    PT2.item_gen.CreateCarcass(-61, _transform.position, 1.4f * attack_result.knock_back, false, false, "P1_BUG_ACID");
                }
            }
            return true;
        }
    }

    void FixedUpdate()
    {
        // Time.deltaTime inside FixedUpdate returns the fixed step, so every timer and speed here
        // advances once per physics step. Below y −5 the crawler is recycled whatever its state.
        _wait_time += Time.deltaTime;

        if (StateFn != null)
        {
            StateFn();
        }

        if (_transform.position.y < -5f)
        {
            gameObject.Recycle();
        }
    }
}
