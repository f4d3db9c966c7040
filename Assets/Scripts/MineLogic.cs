/*
 * Drives two kinds of explosive enemy through one component: a rolling mine that sits buried or
 * hangs, surfaces when the player or a lure comes near, rolls after the player and explodes, and a
 * flying mine that wakes on sight, spins up, homes on the player and explodes on contact, on a
 * timer or when out of health. One of the public initializers must run after Awake to set the
 * type, reset the shared fields and enter a first state. From there each type switches the StateFn
 * delegate through its own GoToState method. FixedUpdate advances the state timer, runs StateFn,
 * applies gravity and moves the body through Mover2, then stores the x distance actually moved for
 * the rolling spin and stall checks. Hits reach it through ReceiveAttackResult and jump bounces
 * through ReceiveGalesJump.
 */
using UnityEngine;

public class MineLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface, IGaleJumpable
{

    private enum MINE_TYPE { P1_FLYER_MINE, P1_ROLLER_MINE };

    /// <summary>
    /// Set by the initializer that ran last; FixedUpdate and ReceiveAttackResult branch on it.
    /// </summary>
    private MINE_TYPE _type;

    /// <summary>
    /// Per-step behaviour of the current state, called from FixedUpdate. Other code compares it
    /// against state methods to find out which state is active, so it must always hold one of those
    /// methods directly.
    /// </summary>
    private System.Action StateFn = null;
    private Mover2 _mover2;
    private BoxCollider2D _platbox;
    private Hurtbox _hurtbox;
    private Animator _anim;
    private SpriteRenderer _sprite;
    private Transform _transform;
    private Transform _target;
    private LoopingAudioLogic _my_looping_audio;
    /// <summary>
    /// Velocity is kept from step to step, while momentum loses 5% every step in FixedUpdate; both
    /// are added together for each move.
    /// </summary>
    private Vector3 _velocity;
    private Vector3 _momentum;

    /// <summary>
    /// For the rolling mine hp is reused as a counter: lure sightings while seeking and steps since
    /// the last landing effect afterwards. It is a real health pool only for the flying mine.
    /// </summary>
    private int hp;
    private int max_hp;
    /// <summary>
    /// Seconds since the last state change. Both GoToState methods reset it to zero, and
    /// FixedUpdate adds the step time before the state runs.
    /// </summary>
    private float _wait_time;
    /// <summary>
    /// Step counter that the states use for polling intervals. It is reset to zero on every state
    /// change (the flying idle state gives it a random start instead).
    /// </summary>
    private int _misc_counter;
    /// <summary>
    /// Meaning depends on the state: for the buried and hanging states true means buried in the
    /// floor and false means hanging; while chasing it means rolling right.
    /// </summary>
    private bool _misc_bool;
    private string _instruction;
    private string _object_code;
    private string _defeated_GIS;
    private float _gravity;
    private float _terminal_vy;
    /// <summary>
    /// The x distance the last move actually covered. It is zero when a wall stops the mine, which
    /// the rolling states use to spin the sprite and to detect a stall.
    /// </summary>
    private float _effective_dx; //Calculated internally every frame.

    private bool _desensitized;







    /// <summary>
    /// Caches components. It must run before any initializer, since those use the cached references
    /// right away. The SpriteRenderer is taken from the Animator's child object, and the sprite
    /// event script is handed this object as its client.
    /// </summary>
    private void Awake()
    {
        _velocity = Vector3.zero;
        _transform = this.transform;
        _platbox = this.GetComponent<BoxCollider2D>();
        _anim = this.GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _mover2 = this.GetComponent<Mover2>();
        var SES = this.GetComponentInChildren<SpriteEventScript>();
        SES.client = this;
        _hurtbox = GetComponentInChildren<Hurtbox>();

    }

    /// <summary>
    /// Shared setup for both rolling-mine entry points. It leaves the mine inactive, so the buried
    /// mine cannot be hit and collides only with ground until it surfaces.
    /// </summary>
    private void _RolloMineCommonInit()
    {
        _type = MINE_TYPE.P1_ROLLER_MINE;

        _target = PT2.gale_script.GetTransform();
        _desensitized = false;

        this.gameObject.tag = GL.tag_enemy_ghost;

        _MakeRollerActive(false);

        _sprite.color = Color.white;
        GL.ResolveSpriteRenderOrder(_sprite, GL.M_CreateSortOrder_GameObjects40s());

        _platbox.size = new Vector2(0.9f, 0.9f);
        _platbox.offset = Vector2.zero;

        // Overwritten by every rolling state entered afterwards, since they all reuse hp as a
        // counter.
        max_hp = hp = 1;
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.METALLIC;
        _hurtbox.SetColliderSize(new Vector2(1.0f, 1.0f), Vector2.zero);
        _hurtbox.poise = 1.0f;
        _hurtbox.defense = 2;

        _transform.localScale = Vector3.one;

        // Each rolling mine takes its own looping beep, which stays attached to this transform. It
        // is given back only when the armed state goes off.
        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow(_transform);
        _my_looping_audio.SetUp(false, 0, "rollo_beep", false, 1.0f, 1.0f, 1.0f, 32f);

        _gravity = -38.0f;
        _terminal_vy = -15.0f;
        _velocity = Vector2.zero;
        _momentum = Vector3.zero;
    }

    /// <summary>
    /// Entry for a placed rolling mine. A null instruction lets the mine probe its surroundings
    /// after 0.05 s, "seek" starts it buried in the floor and "hang" starts it hanging. Any other
    /// string throws.
    /// </summary>
    public void Initialize_P1RollingMine( string object_code, string defeated_GIS, string instruction, bool all_bright=false)
    {
        _RolloMineCommonInit();

        _sprite.material = all_bright ?
            PT2.light_eng.always_bright_group :
            PT2.light_eng.adaptive_light_group;
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        _instruction = instruction;

        if (instruction==null)
        {
            _Rollo_GoToState(ROLLER_STATE.AUTO_RESOLVE);
        }
        else if (instruction == "seek")
        {
            _Rollo_GoToState(ROLLER_STATE.SEEKING);
        }
        else if (instruction == "hang")
        {
            _Rollo_GoToState(ROLLER_STATE.HANGING);
        }
        else { throw new System.Exception("Unrecognized instruction passed to Rollo-Mines! Culprit: " + instruction); }

    }


    /// <summary>
    /// Entry for a rolling mine spawned at run time. Mines from an egg or spawner skip burying and
    /// go straight to a short prep before chasing. Otherwise the ground probe picks hanging or
    /// seeking, which sets the sprite pose and _misc_bool, and SURFACING is then entered at once
    /// using that pose.
    /// </summary>
    public void GIS_SpawnRollingMine(bool from_egg_or_spawner,
        bool is_sensitive=true, bool all_bright=false, bool fast_landing=false)
    {
        _RolloMineCommonInit();

        if (fast_landing)
        {
            // Starts the mine already falling at 20 units per second, which is past the 5 units
            // per second that the landing effect in _RolloHandleLandings needs.
            _velocity = new Vector3(0.0f, -20.0f, 0.0f);
        }

        _sprite.material = all_bright ?
            PT2.light_eng.always_bright_group :
            PT2.light_eng.adaptive_light_group;
        // A desensitized mine arms only when the player is within 1 unit instead of 2, and ignores
        // the upward ray check while chasing.
        _desensitized = !is_sensitive;
        _object_code= null;
        // Unlike the null used by placed mines, this value keeps the armed state from dropping
        // loot, since loot is dropped only when this field is null.
        _defeated_GIS = "NOTHING";
        _instruction = null;

        if (from_egg_or_spawner)
        {
            _Rollo_GoToState(ROLLER_STATE.FROM_EGG);
            return;
        }

        //Default procedure
        var mine_check = Physics2D.Linecast(
            new Vector2(_transform.position.x, _transform.position.y + 1.0f),
            new Vector2(_transform.position.x, _transform.position.y - 1.0f),
            GL.mask_GROUND);
        if (! mine_check)
        {
            _Rollo_GoToState(ROLLER_STATE.SEEKING);
        }
        else if (Mathf.Abs(mine_check.distance) < 0.1f)
        {
            _Rollo_GoToState(ROLLER_STATE.HANGING);
        }
        else
        {
            _Rollo_GoToState(ROLLER_STATE.SEEKING);
        }
        _Rollo_GoToState(ROLLER_STATE.SURFACING);
    }


    /// <summary>
    /// FROM_EGG and CHASING are entered only through transitions, never directly by the
    /// initializers' instruction strings.
    /// </summary>
    private enum ROLLER_STATE { AUTO_RESOLVE, SEEKING, HANGING, SURFACING, CHASING, ARMED, FROM_EGG };

    /// <summary>
    /// Resets the timer, counter and animation speed before the new state is set up, so a caller
    /// that wants a different _wait_time must assign it after this call.
    /// </summary>
    private void _Rollo_GoToState(ROLLER_STATE new_state)
    {
        _wait_time = 0.0f;
        _misc_counter = 0;
        _anim.speed = 1.0f;
        switch (new_state)
        {
            case ROLLER_STATE.AUTO_RESOLVE:
                StateFn = _STATE_AutoResolve;

                break;

            case ROLLER_STATE.HANGING:
                // Hanging mines draw upside down and sit 0.9375 units above the body; seeking
                // mines sit the same distance below it. SURFACING then slides the sprite back to
                // zero.
                _sprite.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
                var ff = _hurtbox.transform;
                var offset_to_use = new Vector3(0.0f, 0.9375f, 0.0f);
                _sprite.transform.localPosition = offset_to_use;
                ff.localPosition = offset_to_use;
                _anim.SetInteger(GL.anim, 10);
                _misc_bool = false;
                _wait_time = 0.2f * Random.value;
                // Counts lure sightings from zero; see _STATE_RolloSeeking.
                hp = 0;
                StateFn = _STATE_RolloSeeking;

                break;

            case ROLLER_STATE.SEEKING:
                _sprite.transform.localEulerAngles = Vector3.zero;
                var ff2 = _hurtbox.transform;
                offset_to_use = new Vector3(0.0f, -0.9375f, 0.0f);
                _sprite.transform.localPosition = offset_to_use;
                ff2.localPosition = offset_to_use;
                _anim.SetInteger(GL.anim, 10);
                _misc_bool = true;
                _wait_time = 0.2f * Random.value;
                hp = 0;
                StateFn = _STATE_RolloSeeking;

                break;
            case ROLLER_STATE.SURFACING:
                _MakeRollerActive(true);
                PT2.sound_g.PlayUncommonSfx("p1_unburrow", _transform.position, 1.0f, 0.4f, GL.M_RandomPitch());
                if (_misc_bool==true)
                {
                    // The wobble is centred on the pose the mine is surfacing from: upright for
                    // buried mines, and turned 180 degrees for hanging ones.
                    PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.6f, 20.0f, 1, Random.value < 0.5f);
                }
                else
                {
                    PT2.juicer.J_RotateSineWobbleAdvanced(_sprite.transform, new Vector3(0.0f, 0.0f, 180.0f), 0.6f, 20.0f, 1, Random.value < 0.5f);
                }
                StateFn = _STATE_RolloSurfacing;

                break;
              
            case ROLLER_STATE.FROM_EGG:
                _MakeRollerActive(true);
                _anim.SetInteger(GL.anim, 10);
                // Starting the landing counter at 24 lets the very first landing play its effect,
                // since _RolloHandleLandings adds 1 and needs more than 24.
                hp = 24;
                StateFn = _STATE_RolloEggPrep;
                break;

            case ROLLER_STATE.CHASING:
                _my_looping_audio.Play();
                // The rolling direction is fixed once, at the start of the chase, toward the side
                // the target was on at that moment.
                _misc_bool = (_target.position.x > _transform.position.x);
                hp = 24;
                    StateFn = _STATE_RolloChasing;

                break;
            case ROLLER_STATE.ARMED:
                // Speeds the animation up fivefold as a warning. The armed state goes off 0.25 s
                // later.
                _anim.speed = 5.0f;
                PT2.sound_g.PlayUncommonSfx("rollo_last_alarm", _transform.position, 1.0f, 0.3f, 1.0f);
                StateFn = _STATE_RolloArmed;

                break;
        }
    }


    /// -----  STATES FOR "Rollo-Mines" BEGIN HERE -----------

    /* ------------------------------------------------- */

    private void _STATE_AutoResolve()
    {
        // Waits 0.05 s before probing for ground. The probe runs from one unit above the mine to
        // one unit below it.
        if (_wait_time < 0.05f) { return; }

        var mine_check = Physics2D.Linecast(
            new Vector2(_transform.position.x, _transform.position.y + 1.0f),
            new Vector2(_transform.position.x, _transform.position.y - 1.0f),
            GL.mask_GROUND);
        if (!mine_check)
        {
            _Rollo_GoToState(ROLLER_STATE.SEEKING);
        }
        else if (Mathf.Abs(mine_check.distance) < 0.1f)
        {
            _Rollo_GoToState(ROLLER_STATE.HANGING);
        }
        else
        {
            _Rollo_GoToState(ROLLER_STATE.SEEKING);
        }
    }

    /// <summary>
    /// Polls every 0.2 s with a box that depends on the pose. A hanging mine looks 6 units down
    /// across 5 units of width; a buried mine looks 3 up and 1 down across 6 units of width.
    /// </summary>
    private void _STATE_RolloSeeking()
    {
        if (_wait_time < 0.2f) { return; }

        _wait_time = 0.0f;

        Vector2 upper_left;
        Vector2 lower_right;

        if (_misc_bool == false)
        {
            upper_left = new Vector2(_transform.position.x - 2.5f, _transform.position.y + 0.0f);
            lower_right = new Vector2(_transform.position.x + 2.5f, _transform.position.y - 6.0f);
        }
        else
        {
            upper_left = new Vector2(_transform.position.x - 3.0f, _transform.position.y + 3.0f);
            lower_right = new Vector2(_transform.position.x + 3.0f, _transform.position.y - 1.0f);
        }

        var result = Physics2D.OverlapArea(upper_left, lower_right, GL.mask_PLAYER|GL.mask_FISH_LURE);
        if (!result) { return; }

        // Only the first collider the query returns is checked. A player makes the mine surface at
        // once, while a lure must be found more than 7 times, which takes at least 8 polls or 1.6
        // s.
        if (result.gameObject.layer == GL.num_layer_FISHLURE)
        {
            hp++;
            if (hp > 7)
            {
                _Rollo_GoToState(ROLLER_STATE.SURFACING);
            }
        }
        else
        {
            _Rollo_GoToState(ROLLER_STATE.SURFACING);
        }    
        
        

    }

    /// <summary>
    /// The body does not move during this state, because FixedUpdate returns early. The sprite and
    /// hurtbox slide toward zero by 0.03 units per step, so the 0.9375 offset takes 32 steps to
    /// cover.
    /// </summary>
    private void _STATE_RolloSurfacing()
    {
        _sprite.transform.localPosition = new Vector3(
            0.0f,
            Mathf.MoveTowards(_sprite.transform.localPosition.y, 0.0f, 0.03f),
            0.0f);
        _hurtbox.transform.localPosition = _sprite.transform.localPosition;

        _misc_counter++;
        if (_misc_counter % 7 == 0)
        {
            if (_misc_bool == true)
            {
                // Every seventh step throws debris up from a buried mine or down from a hanging
                // one. The cloud's x offset comes from the timer and falls between -0.5 and +0.5.
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 1, Vector2.zero, DIRECTION.UP, "cfcaab");
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                    new Vector3(_transform.position.x-0.5f + ((_wait_time*360.0f) % 1.0f), _transform.position.y - 0.5f, 0.0f),
                    -2, new Vector2(0.7f, 0.7f), DIRECTION.NONE);
            }
            else
            {
                PT2.p_g.NEWTYPE_BitsConicalBlast(9, 270, 90, 1, _transform.position, "cfcaab", 5.0f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                    new Vector3(_transform.position.x - 0.5f + ((_wait_time * 360.0f) % 1.0f), _transform.position.y + 0.5f, 0.0f),
                    -2, new Vector2(0.7f, 0.7f), DIRECTION.DOWN);
            }

        }


        // Snaps the sprite to exactly zero so the chase starts from an exact origin.
        if (Mathf.Abs(_sprite.transform.localPosition.y) < 0.01f)
        {
            _sprite.transform.localPosition = Vector3.zero;
            _hurtbox.transform.localPosition = _sprite.transform.localPosition;
            _Rollo_GoToState(ROLLER_STATE.CHASING);
        }

    }


    /// <summary>
    /// Falls under gravity for one second after hatching, with landing effects, and then starts
    /// chasing.
    /// </summary>
    private void _STATE_RolloEggPrep()
    {
        if (_wait_time > 1.0f)
        {
            _Rollo_GoToState(ROLLER_STATE.CHASING);
        }
        _RolloHandleLandings();
    }

    private void _STATE_RolloChasing()
    {
        if(_wait_time < 0.5f)
        {
            // The speed ramps up over 0.4 s. At a _wait_time of 0.2 the scalar is 0.5, giving 2.5
            // units per second. After 0.5 s the speed is no longer set, so the last value is kept.
            float scalar = _wait_time < 0.4f ? _wait_time / 0.4f : 1.0f;
            _velocity.x = _misc_bool ?
                5.0f * scalar : -5.0f * scalar;
        }
        // Spin from the distance rolled: with a dx of 0.1 this gives about 11.5 degrees,
        // subtracted so that rolling right turns the sprite clockwise.
        float d_rotation = (360.0f * _effective_dx / Mathf.PI);
        _sprite.transform.localEulerAngles = new Vector3(0.0f, 0.0f, _sprite.transform.localEulerAngles.z - d_rotation);

        _misc_counter++;
        // The three arming checks take turns, one per step: distance to the target, a 4-unit ray
        // upward for the player (for sensitive mines only), and any hurtbox one unit ahead in the
        // rolling direction.
        if (_misc_counter % 3 == 0)
        {
            var distcheck = Vector2.Distance(_transform.position, _target.position);
            if (distcheck < (!_desensitized ? 2.0f : 1.0f))
            {
                _Rollo_GoToState(ROLLER_STATE.ARMED);
            }
        }
        else if (_misc_counter % 3 == 1)
        {
            if ( (!_desensitized) && (Physics2D.Raycast(_transform.position, Vector2.up, 4.0f, GL.mask_PLAYER)) )
            {
                _Rollo_GoToState(ROLLER_STATE.ARMED);

            }
        }
        else
        {
            var food_checker = Physics2D.OverlapPoint(
                new Vector2(_transform.position.x + (_velocity.x>0.0f ? 1.0f : -1.0f), _transform.position.y),
                GL.mask_HURTBOX);
            if (food_checker)
            {
                _Rollo_GoToState(ROLLER_STATE.ARMED);
            }
        }

        // A mine blocked by a wall or another obstacle for longer than its ramp-up time arms
        // itself instead of stalling.
        if(_wait_time > 0.4f && Mathf.Abs(_effective_dx) < 0.01f)
        {
            _Rollo_GoToState(ROLLER_STATE.ARMED);
            return;
        }


        // Replays the beep about every 51 steps. Resetting the counter also moves the three-way
        // check cycle back to the distance check.
        if (_misc_counter > 50)
        {
            _misc_counter = 0;
            _my_looping_audio.Play();
        }

        _RolloHandleLandings();
    }

    /// <summary>
    /// Counts steps in hp and plays a squash, dust and bounce sound when the mine hits ground while
    /// falling faster than 5 units per second. The effect can play at most once every 25 steps.
    /// </summary>
    private void _RolloHandleLandings()
    {
        hp++;
        if (_velocity.y < -5.0f && _mover2.collision_info.below && hp>24.0f)
        {
            hp = 0;
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.25f, 1);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                    new Vector3(_transform.position.x - 0.5f, _transform.position.y - 0.5f, 0.0f),
                    -2, new Vector2(0.7f, 0.7f), DIRECTION.LEFT);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                new Vector3(_transform.position.x + 0.5f, _transform.position.y - 0.5f, 0.0f),
                -2, new Vector2(0.7f, 0.7f), DIRECTION.RIGHT);
            PT2.sound_g.PlayUncommonSfx("rollo_bounce", _transform.position, 1.0f, 0.35f, GL.M_RandomPitch(1.0f, 0.15f));
        }
    }

    /// <summary>
    /// Keeps spinning with its leftover movement until 0.25 s have passed, then records the defeat,
    /// drops loot only when no defeat command is set, and explodes.
    /// </summary>
    private void _STATE_RolloArmed()
    {
        float d_rotation = (360.0f * _effective_dx / Mathf.PI);
        _sprite.transform.localEulerAngles = new Vector3(0.0f, 0.0f, _sprite.transform.localEulerAngles.z - d_rotation);
        if (_wait_time < 0.25f) { return; }
        // The audio may already have been released, so the null check keeps it from being released
        // twice.
        if (_my_looping_audio != null)
        {
            _my_looping_audio.Release();
            _my_looping_audio = null;
        }
        PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
        if (_defeated_GIS == null)
        {
            PT2.item_gen.DropLoot(_transform.position, "P1_ROLLO_MINE", true);
        }
        this.gameObject.Recycle();
        PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_SHRAPNEL_BOMB_1, this.transform.position, false);
    }

    /// <summary>
    /// Switches between the buried form (particle layer, ground-only collisions, no hurtbox) and
    /// the active enemy form.
    /// </summary>
    private void _MakeRollerActive(bool is_active)
    {
        if (is_active)
        {
            this.gameObject.layer = GL.num_layer_ENEMY;
            _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY);
            _hurtbox.Activate(true);
        }
        else
        {
            this.gameObject.layer = GL.num_layer_CUSTOMPARTICLE;
            _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_ONLY);
            _hurtbox.Activate(false);
        }
    }

    /* ------------------------------------------------- */

    /// -----  STATES FOR "Rollo-Mines" END HERE -----------






    /// ---- FUNCTIONS FOR P1-MINES BEGIN HERE -----------

    public void Initialize_P1Flyer(string object_code, string defeated_GIS, string instruction, bool all_bright = false)
    {
        _type = MINE_TYPE.P1_FLYER_MINE;
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        _instruction = instruction;

        _target = PT2.gale_script.GetTransform();

        this.gameObject.layer = GL.num_layer_ENEMY;
        this.gameObject.tag = GL.tag_enemy_ghost;

        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_AND_LIFTABLE);

        GL.ResolveSpriteRenderOrder(_sprite, GL.M_CreateSortOrder_GameObjects40s());

        _sprite.color = Color.white;
        _sprite.transform.localEulerAngles = Vector3.zero;
        _sprite.transform.localPosition = Vector3.zero;
        _sprite.material = all_bright ? 
            PT2.light_eng.always_bright_group :
            PT2.light_eng.adaptive_light_group;

        _platbox.size = new Vector2(1.0f, 1.0f);
        _platbox.offset = Vector2.zero;

        max_hp = hp = 20;

        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.METALLIC;
        _hurtbox.SetColliderSize(new Vector2(1.0f, 1.0f), Vector2.zero);
        _hurtbox.poise = 1.0f;
        _hurtbox.defense = 2;
        _hurtbox.Activate(true);
        _hurtbox.transform.localPosition = Vector3.zero;

        _transform.localScale = Vector3.one;

        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow(_transform);
        _my_looping_audio.SetUp(false, 0, "p1_flying_mine_spin", true, 1.0f, 0.5f, 1.0f, 40f);

        _gravity = 0.0f;
        _terminal_vy = -15.0f;
        _velocity = Vector2.zero;

        // Always reset here, because mines are recycled and a previous narrow_sight setting would
        // otherwise remain.
        _desensitized = false; //Might be changed later depending on the instruction.

        if (instruction == null)
        {
            _momentum = Vector3.zero;
            _Flyer_GoToState(FLYER_STATE.IDLE);
        }
        else if (instruction == "launching")
        {
            // Momentum loses 5% per step, so this push of 12 drops to about 11.4 after one step
            // and under 1 after about 50 steps.
            _momentum = 12.0f * Vector3.down;
            PT2.juicer.J_RotateTween(_sprite.transform, 360.0f, Vector3.zero, 1.0f, LeanTweenType.easeOutCirc);
            _Flyer_GoToState(FLYER_STATE.OPENING);
        }
        else if (instruction == "narrow_sight")
        {
            _desensitized = true;
            _momentum = Vector3.zero;
            _Flyer_GoToState(FLYER_STATE.IDLE);
        }
        else //The instruction is to start being jettisoned in a certain direction
        {

            //Apply instruction: 
            if (instruction == "LEFT")
            {
                _momentum = new Vector3(-12.0f, 0.0f, 0.0f);
            }
            else if (instruction == "RIGHT")
            {
                _momentum = new Vector3(12.0f, 0.0f, 0.0f);
            }
            else if (instruction == "DOWN")
            {
                _momentum = new Vector3(0.0f, -12.0f, 0.0f);
            }
            else if (instruction == "UP")
            {
                _momentum = new Vector3(0.0f, 12.0f, 0.0f);
            }
            else if (instruction == "NONE" || instruction=="SPAWNER") //Give the mine enough forward incentive to get out of spawn range
            {
                _momentum = new Vector3(0.0f, 2.0f, 0.0f); //To prevent instant-ignoring from spawners.
            }
            else //A direction was not given, so we have a problem at hand.
            {
                throw new System.Exception("Unrecognized instruction requested of Flying Mine. Culprit: " + instruction);
            }

            PT2.juicer.J_RotateTween(_sprite.transform, 360.0f, Vector3.zero, 1.0f, LeanTweenType.easeOutCirc);
            _Flyer_GoToState(FLYER_STATE.OPENING);
        }

    }


    private enum FLYER_STATE { IDLE, OPENING, BUILD_SPEED, HOMING, ABOUT_TO_EXPLODE, LAUNCH };

    /// <summary>
    /// Like _Rollo_GoToState, this resets the timer, counter and animation speed before each state
    /// sets itself up.
    /// </summary>
    private void _Flyer_GoToState(FLYER_STATE new_state)
    {
        _wait_time = 0.0f;
        _misc_counter = 0;
        _anim.speed = 1.0f;
        switch (new_state)
        {
            case FLYER_STATE.IDLE:
                _anim.SetInteger(GL.anim, 0);
                // A random start between 0 and 9 spreads the sight checks of several mines across
                // different steps; a start of 4 or more checks on the very next step.
                _misc_counter = Random.Range(0, 10);
                StateFn = _STATE_P1FlyerIdle;
                break;
            case FLYER_STATE.OPENING:
                PT2.sound_g.PlayUncommonSfx("p1_flying_mine_open", _transform.position, 1.0f, 0.5f, 1.0f);
                _anim.SetInteger(GL.anim, 1);
                StateFn = _STATE_P1FlyerOpen;
                break;
            case FLYER_STATE.BUILD_SPEED:
                // BUILD_SPEED raises the animation speed by 0.025 per step, from 0.1 up to 1.0,
                // which takes 36 steps.
                _anim.speed = 0.1f;
                _anim.SetInteger(GL.anim, 2);
                _my_looping_audio.AdjustVolumeGradually(1.0f, 0.04f);
                StateFn = _STATE_P1FlyerBuildSpeed;
                break;
            case FLYER_STATE.HOMING:
                _anim.SetInteger(GL.anim, 2);
                StateFn = _STATE_P1FlyerHoming;
                break;
            case FLYER_STATE.ABOUT_TO_EXPLODE:
                _anim.SetInteger(GL.anim, 3);
                // Adds falling gravity and stops the spin loop; the audio object is given back
                // only in _P1Flyer_Explode.
                _gravity = -15.0f;
                _my_looping_audio.Stop();
                PT2.sound_g.PlayUncommonSfx("p1_flying_mine_fail", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1.0f, 0.1f));
                PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.cyan, Color.white, 1.0f, 4);
                PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.6f, 27, 2, false);
                StateFn = _STATE_P1FlyerAboutToExplode;
                break;
        }
    }

    /// <summary>
    /// Checks every fourth step whether the player is inside a sight box to the left or right: 10
    /// by 8 normally, or 6.5 by 4 with narrow sight.
    /// </summary>
    private void _STATE_P1FlyerIdle()
    {
        _misc_counter++;
        if (_misc_counter < 4) { return; }
        _misc_counter = 0;
        if (_desensitized)
        {
            if (GL.E_SightBox(_transform.position, new Vector2(6.5f, 4.0f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER))
            {
                _Flyer_GoToState(FLYER_STATE.OPENING);
            }
        }
        else
        {
            if (GL.E_SightBox(_transform.position, new Vector2(10.0f, 8.0f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER))
            {
                _Flyer_GoToState(FLYER_STATE.OPENING);
            }
        }
    }

    /// <summary>
    /// Waits 0.8 s for the opening animation, then spins up for 0.7 s before homing.
    /// </summary>
    private void _STATE_P1FlyerOpen()
    {
        if (_wait_time > 0.8f)
        {
            _Flyer_GoToState(FLYER_STATE.BUILD_SPEED);
        }
    }

    private void _STATE_P1FlyerBuildSpeed()
    {
        if (_anim.speed < 1.0f)
        {
            _anim.speed += 0.025f;
        }
        if (_wait_time > 0.7f)
        {
            _Flyer_GoToState(FLYER_STATE.HOMING);
        }
    }

    /// <summary>
    /// Explodes on contact (within 0.65 units) or after 9 s of homing. Steering happens only every
    /// tenth step, which gives the mine its wide, drifting turns.
    /// </summary>
    private void _STATE_P1FlyerHoming()
    {
        if (Vector2.Distance(_target.transform.position, _transform.position) < 0.65f)
        {
            _P1Flyer_Explode();
            return;
        }

        // Gravity is zero unless a hit set it to -15. Each homing step then cuts it to 96%, so its
        // pull fades after a knockback.
        _gravity *= 0.96f; //keeps the hover from being too bland after a while.

        _misc_counter++;
        var targetposition = _target.transform.position - _transform.position;
        Vector3 targetdirection = 10.0f * GL.M_Vector3MakeSum1(targetposition);

        if (_misc_counter % 10 == 0)
        {
            _velocity = GL.M_Vec2VelocityChange( (Vector2)_velocity, (Vector2)targetdirection, 0.5f);
        }

        // Tilts up to 10 degrees toward the side the target is on, and levels out when the target
        // is almost straight above or below.
        var z_value = _sprite.transform.localEulerAngles.z;
        if (Mathf.Abs(targetdirection.x) < 3.0f)
        {
            z_value = Mathf.MoveTowardsAngle(z_value, 0.0f, 0.5f);
        }
        else if(targetdirection.x > 0.0f) //Going right, aim CCW
        {
            z_value = Mathf.MoveTowardsAngle(z_value, 350.0f, 1.0f);
        }
        else //Going left, aim CW
        {
            z_value = z_value = Mathf.MoveTowardsAngle(z_value, 10.0f, 1.0f);
        }

        _sprite.transform.localEulerAngles = new Vector3(0.0f, 0.0f, z_value);


        // The warning speeds up over time: a beep every 20 steps after 3 s, a beep and a red or
        // white flash every 10 steps after 6 s, and every 5 steps after 8 s.
        if(_wait_time > 9.0f)
        {
            _P1Flyer_Explode();
            return;
        }
        else if(_wait_time > 8.0f)
        {
            if(_misc_counter % 5 == 0)
            {
                PT2.sound_g.PlayGlobalUncommonSfx("p1_beep", 1.0f, 1.0f, 2);
                _sprite.color = (_sprite.color == Color.white ? GL.C_HexToColor("ff6060") : Color.white);
            }
            
        }
        else if(_wait_time > 6.0f)
        {
            if (_misc_counter % 10 == 0)
            {
                PT2.sound_g.PlayGlobalUncommonSfx("p1_beep", 1.0f, 1.0f, 2);
                _sprite.color = (_sprite.color == Color.white ? GL.C_HexToColor("ff6060") : Color.white);
            }
        }
        else if(_wait_time > 3.0f)
        {
            if (_misc_counter % 20 == 0)
            {
                PT2.sound_g.PlayGlobalUncommonSfx("p1_beep", 1.0f, 1.0f, 2);
            }
        }

    }

    /// <summary>
    /// Every tenth step it puffs smoke and sets its velocity toward the target scaled by 4, then
    /// explodes one second after entering this state.
    /// </summary>
    private void _STATE_P1FlyerAboutToExplode()
    {
        _misc_counter++; if (_misc_counter % 10 == 0)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position,
                    -1, 0.7f * Vector2.one, DIRECTION.NONE, GL.black_color);

            var targetposition = _target.transform.position - _transform.position;
            _velocity = 4.0f * GL.M_Vector3MakeSum1(targetposition);
        }

        if(_wait_time > 1.0f)
        {
            _P1Flyer_Explode();
        }
    }

    /// <summary>
    /// Records the defeat and drops loot only when no defeat command is set, then recycles the
    /// object and plays the explosion sound at the last position.
    /// </summary>
    private void _P1Flyer_Explode()
    {
        PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
        if (_defeated_GIS == null)
        {
            PT2.item_gen.DropLoot(_transform.position, "P1_FLYING_MINE", true);
        }
        PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_MOTH_BOMB, _transform.position, false);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position,
            4, Vector2.zero, DIRECTION.NONE, "c44a0d");
        _my_looping_audio.Release();
        _my_looping_audio = null;
        this.gameObject.Recycle();
        PT2.sound_g.PlayCommonSfx(149, _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(0.9f,0.1f));
    }



    /// ---- FUNCTIONS FOR P1-MINES END HERE -------------




    /* Special Object-Specific Functions Below */


    public void InformStringEvent(string message)
    {
    }

    /// <summary>
    /// Receives animation events from the sprite event script set up in Awake: 2 switches the
    /// animator to state 2, and 66 puffs a cloud and recycles the mine with no explosion.
    /// </summary>
    public void InformEvent(int event_id)
    {
        if (event_id == 2)
        {
            _anim.SetInteger(GL.anim, 2);
        }
        if(event_id == 66)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);
            this.gameObject.Recycle();
        }

        
    }

    /// <summary>
    /// Sends the jumper bouncing away from the mine, 4 units per second sideways and 7 upward. The
    /// mine itself does not react.
    /// </summary>
    public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
    {
        PT2.sound_g.PlayGlobalCommonSfx(148, 0.4f, GL.M_RandomPitch());
        velocity.x = bouncer_transform.position.x > _transform.position.x ? 4.0f : -4.0f;
        velocity.y = 7.0f;
        return GALE_JUMP_RXN.BOUNCE_REPELLED;
    }

    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
    }

    /// <summary>
    /// Hands the hit to the handler for the current type. It returns true when the hit has started
    /// the mine's explosion, and false when the type is not known.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        if(_type == MINE_TYPE.P1_FLYER_MINE)
        {
            return _P1Flyer_AttackResult(attack_result);
        }
        else if(_type == MINE_TYPE.P1_ROLLER_MINE)
        {
            return _P1Roller_AttackResult(attack_result);
        }
        return false;

    }

    /// <summary>
    /// A bomb or flame hit takes four times the damage in total. For example, 5 damage of bomb type
    /// takes 5 and then 15 more, so a full 20 health reaches zero.
    /// </summary>
    private bool _P1Flyer_AttackResult(Hurtbox.AttackResult attack_result)
    {
        hp = hp - attack_result.final_damage_transferred;
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB) ||
            attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
        {
            hp = hp - (3 * attack_result.final_damage_transferred); //Extra 3x damage from explosive/flame attacks.
            PT2.item_gen.DisplayNumber(_transform.position, 3 * attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
        }
        else
        {
            PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
        }

        // The hit stops the steering velocity, turns on gravity and turns the knockback into
        // decaying momentum, tripled on the x axis.
        _velocity = Vector2.zero;
        _gravity = -15.0f;
        _momentum.x = 3.0f * attack_result.knock_back.x;
        _momentum.y = attack_result.knock_back.y;
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL,
                _transform.position,
                2,
                Vector2.zero,
                DIRECTION.NONE, "c44a0d");

        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2);

        if (hp <= 0)
        {
            // Entering again would restart the one-second countdown, so a mine that is already
            // counting down keeps its timer.
            if (StateFn != _STATE_P1FlyerAboutToExplode)
            {
                _Flyer_GoToState(FLYER_STATE.ABOUT_TO_EXPLODE);
            }
            return true;
        }

        // Hitting an idle mine that survives wakes it up and starts it homing.
        if (StateFn == _STATE_P1FlyerIdle)
        {
            _Flyer_GoToState(FLYER_STATE.OPENING);
        }
        else
        {
            _anim.SetInteger(GL.anim, 3);
        }

        return false;
    }

    /// <summary>
    /// Any hit arms the rolling mine, whatever the damage. Bomb and flame hits only show a doubled
    /// number, since health plays no part here.
    /// </summary>
    private bool _P1Roller_AttackResult(Hurtbox.AttackResult attack_result)
    {
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB) ||
    attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
        {
            PT2.item_gen.DisplayNumber(_transform.position, 2 * attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED);
        }
        else
        {
            PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
        }

        _velocity = 0.5f * attack_result.knock_back;

        _Rollo_GoToState(ROLLER_STATE.ARMED);
        // Set after the state change, which resets the timer; this leaves only 0.125 s of the
        // armed state's 0.25 s wait.
        _wait_time = 0.125f;
        return true;

    }



    /// <summary>
    /// Time.deltaTime gives the fixed step length here, so all timers and gravity advance per
    /// physics step.
    /// </summary>
    void FixedUpdate()
    {
        _wait_time += Time.deltaTime;
        if (StateFn != null) { StateFn(); }

        

        if (_type == MINE_TYPE.P1_FLYER_MINE)
        {
            // The flying mine's gravity goes into momentum, so a knocked mine falls and then slows
            // as the momentum decays.
            _momentum.y += _gravity * Time.deltaTime;
            if (_momentum.y < _terminal_vy) { _momentum.y = _terminal_vy; }
        }
        else
        {
            // A buried, hanging or surfacing rolling mine does not move at all, and keeps its
            // earlier _effective_dx.
            if( (StateFn==_STATE_RolloSeeking) || (StateFn == _STATE_RolloSurfacing) ) { return; }

            // Vertical speed is cleared on the ground so that falling speed does not build up
            // while the mine rests; the fall is capped at -15.
            if (_mover2.collision_info.below){ _velocity.y = 0.0f;  }
            else { _velocity.y += _gravity * Time.deltaTime; }
            if(_velocity.y < _terminal_vy) { _velocity.y = _terminal_vy; }
                
        }

        // Only the x part of the result is kept, and the rolling states use it for spin and stall
        // checks.
        _effective_dx = _mover2.Move((_velocity + _momentum)*Time.deltaTime).x;
        _momentum *= 0.95f;


        

    }

}
