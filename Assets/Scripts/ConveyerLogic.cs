/*
 * Drives a horizontal conveyor puzzle element. Initialize sets the speed, the starting direction
 * and a behavior mode parsed from a string. Activate changes the flow direction in response to
 * puzzle messages, and FixedUpdate moves whatever the belt touches on each physics step. The
 * current direction is the shared state: after Initialize and after every Activate call,
 * _UpdateAnimation and _UpdateSpeed recompute the animator state and the per-step displacement
 * from it. Awake must run before either public method, because both use the collider, sprite and
 * animator that Awake caches.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class ConveyerLogic : MonoBehaviour, IPuzzleElement
{
    private Transform _transform;
    private BoxCollider2D _bc;
    private TerrainLogic _terrain;
    private SpriteRenderer _sprite;
    private Animator _animator;

    /// <summary>
    /// Selects the graphic variant; only profile 0 resizes the collider and drives the animator.
    /// </summary>
    private int _profile;
    private float _spd;
    private bool _is_moving;
    private DIRECTION _curr_flow_direction;

    // optimization
    private Vector2 _carry_scan_vec;
    /// <summary>
    /// Cached displacement applied on every physics step, rebuilt by _UpdateSpeed whenever
    /// direction or speed changes.
    /// </summary>
    private Vector2 _movement_per_frame;

    /// <summary>
    /// Limits which directions Activate can cycle through; ALL_STATES uses every state, and each
    /// other mode uses two of them.
    /// </summary>
    private enum CONVEYOR_BEHAVIOR
    {
        ALL_STATES,
        LEFT_RIGHT,
        RIGHT_LEFT,
        LEFT_OFF,
        RIGHT_OFF,
    }
    private CONVEYOR_BEHAVIOR _conveyor_behavior;

    /// <summary>
    /// The SpriteRenderer must sit on this object or a child and carry an Animator, or the later
    /// calls fail.
    /// </summary>
    void Awake()
    {
        _transform = transform;
        _bc = GetComponent<BoxCollider2D>();
        _terrain = GetComponent<TerrainLogic>();
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _animator = _sprite.GetComponent<Animator>();
    }

    public void Initialize(int graphic_profile, int puzzle_id, float speed, DIRECTION initial_dir, string conveyor_behavior)
    {
        _profile = graphic_profile;
        _is_moving = false;
        _spd = speed;
        _curr_flow_direction = initial_dir;

        _carry_scan_vec = new Vector2(0.0f, 0.25f);
        _sprite.transform.localScale = Vector3.one;
        _sprite.sortingLayerID = GL.sort_layer_game_objects;
        _sprite.sortingOrder = 40;

        // A null string selects ALL_STATES, and any string not listed here throws, so level data
        // must use these exact lowercase names.
        if (conveyor_behavior == null)
        {
            _conveyor_behavior = CONVEYOR_BEHAVIOR.ALL_STATES;
        }
        else if (conveyor_behavior == "left_right")
        {
            _conveyor_behavior = CONVEYOR_BEHAVIOR.LEFT_RIGHT;
        }
        else if (conveyor_behavior == "right_left")
        {
            _conveyor_behavior = CONVEYOR_BEHAVIOR.RIGHT_LEFT;
        }
        else if (conveyor_behavior == "left_off")
        {
            _conveyor_behavior = CONVEYOR_BEHAVIOR.LEFT_OFF;
        }
        else if (conveyor_behavior == "right_off")
        {
            _conveyor_behavior = CONVEYOR_BEHAVIOR.RIGHT_OFF;
        }
        else
        {
            throw new System.Exception("Unrecognized behavior requested of ConveyorLogic. Culprit: '" + conveyor_behavior + "'");
        }

        // For profile 0 the collider becomes 5 by 1. Other profiles keep whatever size the prefab
        // already had.
        switch (_profile)
        {
            case 0: _bc.size = new Vector2(5.0f, 1.0f); break;
            default: break;
        }

        // Called in this order so the animation and the movement both match the initial direction
        // before the first physics step.
        _UpdateAnimation();
        _UpdateSpeed();
    }

    public void Activate(PUZZLE_MSG new_message)
    {
        if (new_message == PUZZLE_MSG.ACTIVATE)
        {
            // ALL_STATES cycles NONE to RIGHT to LEFT and back to NONE on each message, so two
            // ACTIVATE calls from NONE leave the belt running left.
            if (_conveyor_behavior == CONVEYOR_BEHAVIOR.ALL_STATES)
            {
                if (_curr_flow_direction == DIRECTION.NONE)
                {
                    _curr_flow_direction = DIRECTION.RIGHT;
                }
                else if (_curr_flow_direction == DIRECTION.RIGHT)
                {
                    _curr_flow_direction = DIRECTION.LEFT;
                }
                else
                {
                    _curr_flow_direction = DIRECTION.NONE;
                }
            }
            else if (_conveyor_behavior == CONVEYOR_BEHAVIOR.LEFT_RIGHT || _conveyor_behavior == CONVEYOR_BEHAVIOR.RIGHT_LEFT)
            {
                // NONE is not part of this pair, so a belt that starts with no flow goes RIGHT on
                // its first ACTIVATE.
                if (_curr_flow_direction == DIRECTION.RIGHT)
                {
                    _curr_flow_direction = DIRECTION.LEFT;
                }
                else
                {
                    _curr_flow_direction = DIRECTION.RIGHT;
                }
            }
            else if (_conveyor_behavior == CONVEYOR_BEHAVIOR.LEFT_OFF)
            {
                if (_curr_flow_direction == DIRECTION.LEFT)
                {
                    _curr_flow_direction = DIRECTION.NONE;
                }
                else
                {
                    _curr_flow_direction = DIRECTION.LEFT;
                }
            }
            else // (_conveyor_behavior == CONVEYOR_BEHAVIOR.RIGHT_OFF)
            {
                if (_curr_flow_direction == DIRECTION.RIGHT)
                {
                    _curr_flow_direction = DIRECTION.NONE;
                }
                else
                {
                    _curr_flow_direction = DIRECTION.RIGHT;
                }
            }

        }
        else if (new_message == PUZZLE_MSG.FLIP_ON)
        {
            // FLIP_ON and FLIP_OFF set a fixed direction per mode, so repeating the same message
            // has no further effect. ALL_STATES is the exception and keeps cycling on every
            // message type.
            if (_conveyor_behavior == CONVEYOR_BEHAVIOR.ALL_STATES)
            {
                if (_curr_flow_direction == DIRECTION.NONE)
                {
                    _curr_flow_direction = DIRECTION.RIGHT;
                }
                else if (_curr_flow_direction == DIRECTION.RIGHT)
                {
                    _curr_flow_direction = DIRECTION.LEFT;
                }
                else
                {
                    _curr_flow_direction = DIRECTION.NONE;
                }
            }
            else if (_conveyor_behavior == CONVEYOR_BEHAVIOR.LEFT_RIGHT)
            {
                _curr_flow_direction = DIRECTION.RIGHT;
            }
            else if (_conveyor_behavior == CONVEYOR_BEHAVIOR.RIGHT_LEFT)
            {
                _curr_flow_direction = DIRECTION.LEFT;
            }
            else if (_conveyor_behavior == CONVEYOR_BEHAVIOR.LEFT_OFF)
            {
                _curr_flow_direction = DIRECTION.LEFT;
            }
            else // (_conveyor_behavior == CONVEYOR_BEHAVIOR.RIGHT_OFF)
            {
                _curr_flow_direction = DIRECTION.RIGHT;
            }
        }
        else if (new_message == PUZZLE_MSG.FLIP_OFF)
        {
            if (_conveyor_behavior == CONVEYOR_BEHAVIOR.ALL_STATES)
            {
                if (_curr_flow_direction == DIRECTION.NONE)
                {
                    _curr_flow_direction = DIRECTION.RIGHT;
                }
                else if (_curr_flow_direction == DIRECTION.RIGHT)
                {
                    _curr_flow_direction = DIRECTION.LEFT;
                }
                else
                {
                    _curr_flow_direction = DIRECTION.NONE;
                }
            }
            else if (_conveyor_behavior == CONVEYOR_BEHAVIOR.LEFT_RIGHT)
            {
                _curr_flow_direction = DIRECTION.LEFT;
            }
            else if (_conveyor_behavior == CONVEYOR_BEHAVIOR.RIGHT_LEFT)
            {
                _curr_flow_direction = DIRECTION.RIGHT;
            }
            else if (_conveyor_behavior == CONVEYOR_BEHAVIOR.LEFT_OFF)
            {
                // In both _OFF modes, FLIP_OFF stops the belt regardless of its current direction.
                _curr_flow_direction = DIRECTION.NONE;
            }
            else // (_conveyor_behavior == CONVEYOR_BEHAVIOR.RIGHT_OFF)
            {
                _curr_flow_direction = DIRECTION.NONE;
            }
        }
        else
        {
            throw new System.Exception("Conveyor Belts can only only process PUZZLE_MSG values of FLIP_ON, FLIP_OFF, and ACTIVATE!! Received: " + new_message.ToString());
        }

        _UpdateAnimation();
        _UpdateSpeed();
    }

    /// <summary>
    /// Animator state 2 means stopped, 1 means right and 0 means left. The playback speed follows
    /// _spd only while the belt is moving.
    /// </summary>
    private void _UpdateAnimation()
    {
        switch (_profile)
        {
            case 0:
            {
                if (_curr_flow_direction == DIRECTION.NONE)
                {
                    _animator.SetInteger(GL.anim, 2);
                }
                else if (_curr_flow_direction == DIRECTION.RIGHT)
                {
                    _animator.SetInteger(GL.anim, 1);
                    _animator.speed = _spd;
                }
                else
                {
                    _animator.SetInteger(GL.anim, 0);
                    _animator.speed = _spd;
                }
                break;
            }
            default: break;
        }
    }

    /// <summary>
    /// Any direction other than RIGHT gives a negative x. For example, speed 2 with a
    /// fixedDeltaTime of 0.02 gives 0.04 units per step to the left. NONE also gets this value, but
    /// FixedUpdate returns before using it.
    /// </summary>
    private void _UpdateSpeed()
    {
        if (_curr_flow_direction == DIRECTION.RIGHT)
        {
            // fixedDeltaTime is used because the value is applied once per FixedUpdate, so _spd
            // becomes units per second.
            _movement_per_frame = new Vector2(_spd * Time.fixedDeltaTime, 0.0f);
        }
        else
        {
            _movement_per_frame = new Vector2(-_spd * Time.fixedDeltaTime, 0.0f);
        }
    }

    public void FixedUpdate()
    {
        if (_curr_flow_direction == DIRECTION.NONE)
        {
            return;
        }

        // Gathers colliders touching the belt box, using the cached scan vector and the player,
        // enemy, liftable and loot masks. The result is a set, so each collider is pushed at most
        // once per step.
        HashSet<Collider2D> pushed = GL.C_RecursiveBoxGrab(_bc, _carry_scan_vec, (GL.mask_PLAYER_ENEMY_LIFTABLE | GL.mask_LOOT), -0.015f, 6);

        if (pushed.Count == 0) { return; }

        foreach (Collider2D next_target in pushed)
        {
            int CACHE = next_target.gameObject.layer;

            // Liftable and loot objects are moved by their transform directly, bypassing any
            // movement component.
            if (CACHE == GL.num_layer_LIFTABLE || CACHE == GL.num_layer_LOOT)
            {
                next_target.transform.Translate(_movement_per_frame);
            }
            else
            {
                // Players and enemies are moved through Mover2 so their own movement code handles
                // the push. A collider without a Mover2 is left where it is.
                Mover2 mover = next_target.GetComponent<Mover2>();

                if (mover != null)
                {
                    mover.OutsideForceMove(_movement_per_frame);
                    continue;
                }
            }
        }
    }
}
