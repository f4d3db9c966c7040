/*
 * Runs a scripted non-player character as a small state machine, using components cached in Awake.
 * Initialize sets up colliders and dialogue lines and enters idle. Each FixedUpdate advances a
 * shared timer, runs the state routine held in StateFn, then applies gravity and moves through
 * Mover2. String messages from the event system pick states, play dialogue lines offset from a
 * base line, or start throws, while hits drop pickups and start a hurt, retreat and return cycle
 * that ends in idle. _GoToState resets the shared timer, counter and float, so each state's timing
 * counts from its own entry.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class P1CohortLogic : MonoBehaviour,
                                IOwnHurtbox,
                                IMessageInterface,
                                IScriptActionMoveable
{
    /// <summary>
    /// How many hits still yield pickups: each _DropMoney call spawns three and decrements the
    /// counter, so at most 10 calls, 30 pickups in total.
    /// </summary>
    private const int NUM_MONEY_DROP = 10;

    private enum BIRDY_STATE
    {
        IDLE,
        HURT,
        DROP_MONEY,
        RETREAT,
        IDLE_B4_RETURN,
        RETURN,
        TOSS_FOOD,
        TOSS_AXE,
        ESCAPE_1,
        ESCAPE_2
    };

	private BoxCollider2D _platbox;
    private Hurtbox _hurtbox;
    private Vector3 _velocity;
    private Transform _transform;
    /// <summary>
    /// Current per-tick state routine, null until Initialize enters a state. InformStringEvent
    /// compares it against method groups to learn which state is running.
    /// </summary>
    private System.Action StateFn;
    private Mover2 _mover2;
    private bool _threw_food_already;
    private Animator _anim;
    private SpriteRenderer _sprite;
    /// <summary>
    /// Vertical acceleration per second squared, with the fall speed capped at _terminal_vy in
    /// FixedUpdate.
    /// </summary>
    private float _gravity = -38f;
    private float _terminal_vy = -15f;
    /// <summary>
    /// Seconds since the last _GoToState, advanced in FixedUpdate and read by the timed states.
    /// </summary>
    private float _wait_time;
    /// <summary>
    /// Fixed ticks counted by the toss states, whose timing is in ticks rather than seconds.
    /// </summary>
    private int _misc_counter;
    /// <summary>
    /// In RETURN, the distance to the home x seen on the previous tick, used to detect overshoot.
    /// </summary>
    private float _misc_float;
    /// <summary>
    /// Base dialogue line index; lines come in groups of three from this base, picked by a random
    /// offset of 0 to 2.
    /// </summary>
    private int csv_line_start;
    private int money_counter;
    private float _original_x_position;
    /// <summary>
    /// Rerolled to 0, 1 or 2 on every message and added to a group's base line.
    /// </summary>
    private int msg_offset;

    private static Dictionary<string, int> ei;


    void Awake()
    {
        this.tag = GL.tag_enemy_ghost;

        _velocity = Vector3.zero;

        _transform = transform;
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _mover2 = GetComponent<Mover2>();
        _platbox = GetComponent<BoxCollider2D>();
        _hurtbox = GetComponentInChildren<Hurtbox>();

        // Registers this object as the sprite event script's client so that component can call
        // back into it.
        GetComponentInChildren<SpriteEventScript>().client = this;
    }

    public void Initialize(string cohort_name, bool face_right)
    {
        // Unit scale faces right; the flipped-x scale faces left.
        _transform.localScale = face_right ? Vector3.one : GL.flipped_x;

        // Only "baine" is configured; any other name leaves StateFn null, so FixedUpdate applies
        // only gravity and movement.
        switch (cohort_name)
        {
            case "baine":
            {
                csv_line_start = DB.GetLine("BIRDS_LINES");
                // Home x that RETURN walks back to.
                _original_x_position = _transform.position.x;

                _platbox.size = new Vector2(1.0f, 1.75f);
                _platbox.offset = Vector2.zero;
                _hurtbox.SetColliderSize(new Vector2(1.125f, 2.0f), new Vector2(0f, 0.065f));
                _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
                // Matches the immune tag given to thrown axes in _ThrowAxe.
                _hurtbox.immune_tag = "baine_axe";

                money_counter = NUM_MONEY_DROP;
                _GoToState(BIRDY_STATE.IDLE);
            }
            break;
        }
    }

    private void _GoToState(BIRDY_STATE new_state)
    {
        // These scratch values are shared by all states, so clearing them here makes every state's
        // timer and counter start at zero. Animator speed is reset because ESCAPE_2 and SA_Animate
        // can change it.
        _wait_time = 0f;
        _misc_counter = 0;
        _misc_float = 0f;
        _anim.speed = 1.0f;

        switch (new_state)
        {
            case BIRDY_STATE.IDLE:
            {
                _velocity.x = 0f;
                _transform.localScale = GL.flipped_x;
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_Idle;
            }
            break;
            case BIRDY_STATE.HURT:
            // Both hurt states share one setup and the same _STATE_Hurt routine.
            case BIRDY_STATE.DROP_MONEY:
            {
                _velocity.x = 0f;

                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear);
                PT2.sound_g.PlayUncommonSfx("ninja_hurt", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1.0f, 0.05f), 0f);
                PT2.director.CloseAllDialoguers();
                int which_line1 = csv_line_start + 12 + UnityEngine.Random.Range(0, 3);
                // Once money_counter reaches zero this spawns nothing, but the hurt cycle still
                // runs.
                _DropMoney();
                PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + which_line1, Vector3.zero);
                StateFn = _STATE_Hurt;
            }
            break;
            case BIRDY_STATE.RETREAT:
            {
                _transform.localScale = Vector3.one;
                // Walks right at 5 units per second for just over one second, about 5 units,
                // before pausing.
                _velocity.x = 5f;
                _anim.SetInteger(GL.anim, 3);
                StateFn = _STATE_Retreat;
            }
            break;
            case BIRDY_STATE.TOSS_FOOD:
            {
                int which_line1 = csv_line_start + 9 + UnityEngine.Random.Range(0, 3);
                PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + which_line1, Vector3.zero);

                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_TossFood;
            }
            break;
            case BIRDY_STATE.TOSS_AXE:
            {
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_TossAxe;
            }
            break;
            case BIRDY_STATE.IDLE_B4_RETURN:
            {
                _velocity.x = 0f;
                _anim.SetInteger(GL.anim, 0);
                _transform.localScale = GL.flipped_x;
                StateFn = _STATE_IdleBeforeReturn;
            }
            break;
            case BIRDY_STATE.RETURN:
            {
                _anim.SetInteger(GL.anim, 3);

                // Starting distance to home, the first value for the overshoot check in
                // _STATE_Return.
                _misc_float = Mathf.Abs(_original_x_position - _transform.position.x);
                StateFn = _STATE_Return;
            }
            break;
            case BIRDY_STATE.ESCAPE_1:
            {
                _hurtbox.Activate(allow_hurting:false);
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_Escape1;
            }
            break;
            case BIRDY_STATE.ESCAPE_2:
            {
                _transform.localScale = Vector3.one;
                _velocity.x = 6f;
                _anim.SetInteger(GL.anim, 3);
                _anim.speed = 1.5f;
                StateFn = _STATE_Escape2;
            }
            break;
            default:
            break;
        }
    }

    private void _STATE_Idle()
    {
    }

    private void _STATE_Hurt()
    {
        if (_wait_time > 0.5f)
        {
            _GoToState(BIRDY_STATE.RETREAT);
        }
    }

    private void _STATE_Retreat()
    {
        if (_wait_time > 1f)
        {
            _GoToState(BIRDY_STATE.IDLE_B4_RETURN);
        }
    }

    private void _STATE_IdleBeforeReturn()
    {
        if (_wait_time > 1.5f)
        {
            _GoToState(BIRDY_STATE.RETURN);
        }
    }

    private void _STATE_Return()
    {
        // Direction is chosen again every tick, so it always heads toward the home x.
        bool is_behind = _original_x_position > _transform.position.x;
        if (is_behind)
        {
            _velocity.x = 3f;
            _transform.localScale = Vector3.one;
        }
        else
        {
            _velocity.x = -3f;
            _transform.localScale = GL.flipped_x;
        }

        // Check for overshoot.
        float cur_delta = Mathf.Abs(_original_x_position - _transform.position.x);
        // The distance shrinks each tick until the home x is passed, then grows. For example,
        // starting 5 units away at 3 units per second, the first tick after crossing shows a
        // larger distance and the state goes idle, slightly past home with no snap back.
        if (cur_delta > _misc_float)
        {
            _GoToState(BIRDY_STATE.IDLE);
        }
        else
        {
            _misc_float = cur_delta;
        }
    }

    private void _STATE_TossFood()
    {
        _misc_counter++;

        // Tick 70 plays a hop and the throw animation; the food itself is thrown only when the
        // "baine_throw" message arrives.
        if (_misc_counter == 70)
        {
            _velocity.y = 5f;
            _anim.SetInteger(GL.anim, 5);
            _anim.ForceStateNormalizedTime(0f);
        }

        // Returns to idle two seconds after entry, measured in seconds unlike the tick-based hop.
        if (_wait_time > 2f)
        {
            _GoToState(BIRDY_STATE.IDLE);
        }
    }

    private void _STATE_TossAxe()
    {
        _misc_counter++;

        // Three hops with throw animations at ticks 70, 120 and 170, each ending in an axe via
        // "baine_throw", then idle at tick 220.
        if (_misc_counter == 70 || _misc_counter == 120 || _misc_counter == 170)
        {
            _velocity.y = 5f;
            _anim.SetInteger(GL.anim, 5);
            _anim.ForceStateNormalizedTime(0f);
        }

        if (_misc_counter >= 220)
        {
            _GoToState(BIRDY_STATE.IDLE);
        }
    }

    private void _ThrowAxe()
    {
        // Spawns a projectile at this position and aims an arc at the player's current position.
        ProjectileLogic proj = PT2.item_gen.SummonProjectile(_transform.position);
        proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_BOSS_STAR, null);
        PT2.sound_g.PlayUncommonSfx("ninja_throw", _transform.position, 1f, 0.4f, 1f, 0f);

        // The same gravity feeds the arc calculation and the projectile's movement, so the flight
        // follows the computed arc.
        float arch_gravity = -15f;
        Vector2 throw_velocity = GL.M_CalculateProjectileArcVelocity(_transform.position,
                                                    PT2.gale_script.GetTransform().position,
                                                    initial_speed:8f,
                                                    gravity: arch_gravity);
        proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN,
                    throw_velocity,
                    throw_velocity.x > 0 ? 70f : 110f,
                    0f,
                    arch_gravity,
                    throw_velocity.x > 0,
                    -15f,
                    0f);
        proj.OuterMod_TeamOrientation(Hitbox.TEAM_ORIENTATION.NEUTRAL)
            .OuterMod_ImmuneTag("baine_axe")
            .OuterMod_AttackEffect(Hitbox.ATK_EFFECT.BOSS_MOVE, mod_slot_1:true);
    }

    private void _STATE_Escape1()
    {
        // Waits three seconds with the hurtbox set not to take hurt, then runs off.
        if (_wait_time > 3f)
        {
            _GoToState(BIRDY_STATE.ESCAPE_2);
        }
    }

    private void _STATE_Escape2()
    {
        // After three seconds of running right at 6 units per second, fires event pack 2 and
        // returns this object to its pool.
        if (_wait_time > 3f)
        {
            PT2.GIS_ProcessInstructions("GIS_PACK,2", Vector3.zero);
            ObjectPoolExtensions.Recycle(gameObject);
        }
    }

    public void SA_Move(Vector3 displacement)
    {
        // Moves directly, bypassing _velocity and gravity.
        _mover2.Move(displacement);
    }

    public void SA_SetSpeed(bool change_x, bool change_y, float vx, float vy)
    {
        if (change_x)
        {
            // Set velocities persist, and FixedUpdate still adds gravity to y every tick.
            _velocity.x = vx;
        }
        if (change_y)
        {
            _velocity.y = vy;
        }
    }

    public void SA_SubmitToDirectorControl(bool submitting)
    {
        // DO NOTHING
    }

    public bool SA_Query(ScriptActionQuery query)
    {
        switch (query)
        {
            case ScriptActionQuery.IS_ON_GROUND:
            {
                // Only the on-ground query is answered; every other query returns false.
                return _mover2.collision_info.below;
            }
            default:
            break;
        }
        return false;
    }

    public Transform SA_GetTransform()
    {
        return _transform;
    }

    public Vector3 SA_GetSpeed()
    {
        return _velocity;
    }

    public void SA_Animate(string anim_string, float anim_speed)
    {
        // A negative speed leaves the animator speed unchanged.
        if (anim_speed >= 0f)
        {
            _anim.speed = anim_speed;
        }

        // Unknown names change nothing except possibly the speed.
        switch (anim_string)
        {
            case "idle":
            {
                _anim.SetInteger(GL.anim, 0);
            }
            break;
            case "walk":
            {
                _anim.SetInteger(GL.anim, 3);
            }
            break;
            case "flute":
            {
                _anim.SetInteger(GL.anim, 1);
            }
            break;
        }
    }

    public void SA_SetFacing(FACING_BEHAVIOR facing)
    {
        if (facing == FACING_BEHAVIOR.FACE_RIGHT)
        {
            _transform.localScale = Vector3.one;
        }
        else
        {
            _transform.localScale = GL.flipped_x;
        }
    }

    // INFORM STRING EVENT -- FROM GIS REMEMBER IGNORE
    public void InformStringEvent(string message)
    {
        // Rerolled for every message, even those that don't use it.
        msg_offset = UnityEngine.Random.Range(0, 3);

        switch (message)
        {
            case "quick_start":
            {
                _GoToState(BIRDY_STATE.RETURN);
            }
            break;
            case "do_quake":
            {
                // Dialogue plays only while idle, so it never interrupts a hurt, toss or return.
                if (StateFn == _STATE_Idle)
                {
                    PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + (csv_line_start + 3 + msg_offset), Vector3.zero);
                }
            }
            break;
            case "do_lava_breath":
            {
                if (StateFn == _STATE_Idle)
                {
                    PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + (csv_line_start + 6 + msg_offset), Vector3.zero);
                }
            }
            break;
            case "do_rolls":
            {
                if (StateFn == _STATE_Idle)
                {
                    PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + (csv_line_start + 0 + msg_offset), Vector3.zero);
                }
            }
            break;
            case "food_stolen":
            {
                int which_line1 = csv_line_start + 15 + UnityEngine.Random.Range(0, 3);
                PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + which_line1, Vector3.zero);
                break;
            }
            case "you_hit_me":
            {
                PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + (csv_line_start + 24 + msg_offset), Vector3.zero);
            }
            break;
            case "request_food":
            {
                // Food is thrown once per cycle until "food_reset" clears the flag.
                if (_threw_food_already == false && StateFn == _STATE_Idle)
                {
                    _GoToState(BIRDY_STATE.TOSS_FOOD);
                }
            }
            break;
            case "drake_is_dizzy":
            {
                PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + (csv_line_start + 18 + msg_offset), Vector3.zero);
            }
            break;
            case "food_reset":
            {
                _threw_food_already = false;
            }
            break;
            case "throw_axe":
            {
                if (StateFn == _STATE_Idle)
                {
                    PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + (csv_line_start + 21 + msg_offset), Vector3.zero);
                    _GoToState(BIRDY_STATE.TOSS_AXE);
                }
            }
            break;
            case "baine_throw":
            {
                // Throws food during TOSS_FOOD and an axe in any other state.
                if (StateFn == _STATE_TossFood)
                {
                    _ThrowFood();
                }
                else
                {
                    _ThrowAxe();
                }
            }
            break;
            case "defeat":
            {
                // Uses a named line instead of an offset from csv_line_start.
                PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$BIRDS_DEFEAT", Vector3.zero);
                _GoToState(BIRDY_STATE.ESCAPE_1);
            }
            break;
            default:
            break;
        }
    }

    // INFORM EVENT -- FROM GIS REMEMBER IGNORE
    public void InformEvent(int event_id)
    {
    }

    // RECEIVE ATTACK RESULT (IOWNHURTBOX)
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Hits are ignored during directed sequences; every path returns false.
        if (PT2.director.is_directing)
        {
            return false;
        }

        PT2.item_gen.DisplayNumber(_transform.position,
                                    attack_result.final_damage_transferred,
                                    DamageNumberLogic.DISPLAY_STYLE.NUM_POPUP_N_FALL);
        // Only the vertical knockback is kept; the hurt state zeroes horizontal speed.
        _velocity.y = attack_result.knock_back.y;
        _GoToState(BIRDY_STATE.DROP_MONEY);
        return false;
    }

    /*
    * Target that lands should be between 42 and 71 x_tile.
    * Occupies x from 40.000 to 73.000.
    */
    private void _ThrowFood()
    {
        float MAX = 71f;
        float MIN = 42f;
        // Maps the player's x onto 0 to 1 over 42 to 71, for example 56.5 gives 0.5; positions
        // outside that range give values outside 0 to 1.
        float percent = (PT2.gale_script.GetTransform().position.x - MIN) / (MAX - MIN);

        // We LIE to the percent.
        percent = 1f - percent;
        float fake_percent = UnityEngine.Random.value;
        if (Mathf.Abs(percent - fake_percent) < 0.25f)
        {
            fake_percent = UnityEngine.Random.value;
        }
        if (Mathf.Abs(percent - fake_percent) < 0.25f)
        {
            fake_percent = UnityEngine.Random.value;
        }

        // Horizontal speed runs from -4 to -30; for example a fake_percent of 0.5 gives -17. It
        // goes into a spawn instruction at tile 73/44 with an upward speed of 12.
        float x_velocity = -4 - 26f*fake_percent;
        PT2.GIS_ProcessInstructions("SPAWN_loot,110,loot_GIS_PACK$1,pos$tmx(73/44),velocity$vec3(" + x_velocity + "/12/0)", Vector3.zero);

        // Stops further "request_food" tosses until "food_reset".
        _threw_food_already = true;
    }

    private void _DropMoney()
    {
        // Once the counter reaches zero, hits drop nothing.
        if (money_counter <= 0)
        {
            return;
        }

        money_counter--;

        PickupLogic pic = PT2.item_gen.pickup_prefab.Spawn(_transform.position);
        // Spawns two P1_1 and one P1_3 pickup, each thrown left at 5 to 12 and up at 5 to 13 units
        // per second.
        pic.SetPickup(PickupLogic.PICKUP_TYPE.P1_1_rai,
                        new Vector2(-5f - 7f*UnityEngine.Random.value, 5f + 8f*UnityEngine.Random.value),
                        80
        );

        pic = PT2.item_gen.pickup_prefab.Spawn(_transform.position);
        pic.SetPickup(PickupLogic.PICKUP_TYPE.P1_1_rai,
                        new Vector2(-5f - 7f*UnityEngine.Random.value, 5f + 8f*UnityEngine.Random.value),
                        80
        );

        pic = PT2.item_gen.pickup_prefab.Spawn(_transform.position);
        pic.SetPickup(PickupLogic.PICKUP_TYPE.P1_3_rai,
                        new Vector2(-5f - 7f*UnityEngine.Random.value, 5f + 8f*UnityEngine.Random.value),
                        80
        );
    }

    void FixedUpdate()
    {
        // The timer grows before the state runs, so a state's first tick already sees one step
        // elapsed.
        _wait_time += Time.deltaTime;

        // The state runs before gravity and movement, so velocities it sets are used on this same
        // tick.
        if (StateFn != null) StateFn();

        // For example, with a 0.02 second step, vy 5 becomes 5 - 0.76 = 4.24; falling speed stops
        // at -15.
        _velocity.y += _gravity * Time.deltaTime;
        if (_velocity.y < _terminal_vy)
        {
            _velocity.y = _terminal_vy;
        }

        _mover2.Move(_velocity * Time.deltaTime);

        // Clears vertical speed after touching a ceiling or floor, so gravity does not build up
        // while grounded.
        if (_mover2.collision_info.above || _mover2.collision_info.below)
        {
            _velocity.y = 0;
        }
    }
}
