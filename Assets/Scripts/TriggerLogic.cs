using UnityEngine;
using UnityEngine.SceneManagement;

/////////////////////////////////////////////////////////////////////////
// This script is used to govern the triggers used throughout the levels.
/////////////////////////////////////////////////////////////////////////

// the "trigger" gameobjects are used to terrain logics and more complex level systems. they
// can either be rectangle/polygon colliders

[DisallowMultipleComponent]                // NPCManger assumes you only have one script component on a given NPC gameobject
public class TriggerLogic : MonoBehaviour
{
    //----------------------------------------------------------------
    // members
    //----------------------------------------------------------------

    // our colliders, scripts, etc
    BoxCollider2D    _bc;
    PolygonCollider2D _pc;
    bool _is_rectangle;

    // trigger GIS on the object
    public string _GIS;

    // handles the various configurations a trigger script might have
    enum TRIGGER_BEHAVIOR
    {
        DEFAULT_PLAYER_ONLY,
        LOOT_ONLY,
        SOLID_ONLY,
        SPIKE,
        TUTORIAL,
    }
    bool _is_spike = false;
    TRIGGER_BEHAVIOR _trigger_behavior = TRIGGER_BEHAVIOR.DEFAULT_PLAYER_ONLY;

    // denotes whether the object should delete after our first GIS trigger or
    // whether to re-apply the GIS	
    bool _remove_on_trigger;

    // the amount of times to wait before re-triggering. for IMO, this is a property
    // of hthe toggling object. only relevant if NOT REMOVE ON ACTIVATE.
    float _time_between_retriggers;		// NOTE: this can also be the resting time b/w SPIKE state transitions
    float _time_of_last_trigger;

    // the layer
    int _alt_behavior_mask;

    // various props
    Vector2 _bc_top_left, _bc_bottom_right;

    // for the tutorial behavior
    string _tutorial_msg;
    string _appear_QL;
    string _exit_QL;
    Vector2 _tut_location;
    bool _tutorial_activated = false;

    void Awake()
    {
        // for NPC manager...
        tag = "trigger";

        // get the box/poly colliders
        _bc = GetComponent<BoxCollider2D>();
        _pc = GetComponent<PolygonCollider2D>();
    }

    // --------------------------------
    public void SetTriggerColliderPolygon(Vector2[] poly_points)
    {
        // TILED won't give us a polygon locally centered around the map object, so
        // we have to shift its values
        _is_rectangle = false;
        _bc.enabled = false;
        _pc.SetPath(0, poly_points);
        _pc.enabled = true;

        // TILED esque coordiate-system inversion
        transform.localScale = GL.POLY_VECTOR_SCALE;
    }
    public void SetTriggerColliderRectangle(float width, float height)
    {
        _is_rectangle = true;
        _pc.enabled = false;
        _bc.size = new Vector2(width, height);
        _bc.enabled = true;

        // identity transform
        transform.localScale = Vector3.one;
    }

    // --------------------------------
    // config the object parameters
    public void SetTrigger(string GIS, bool remove_on_trigger, float time_to_allow_retrigger, string trigger_behavior_string)
    {
        // public accessable
        _GIS = GIS;
        _remove_on_trigger = remove_on_trigger;

        // private
        _time_between_retriggers = time_to_allow_retrigger;
        // Starting at minus the interval lets the first trigger pass the cooldown at once. With an
        // interval of 2 and Time.time = 0, the elapsed time is 2, which is not less than 2.
        _time_of_last_trigger = - time_to_allow_retrigger;

        // almost under the same umbrella
        _SetTriggerBehavior(trigger_behavior_string);

        SetTutorialVariables(null, Vector3.zero, null, null);
    }

    public void SetTutorialVariables(string tutorial_msg, Vector3 tutorial_location, string appear_QL, string exit_QL)
    {
        _tutorial_msg =tutorial_msg;
        _tut_location = tutorial_location;
        _appear_QL = appear_QL;
        _exit_QL = exit_QL;
        _tutorial_activated = false;
    }

    //--------------------------------
    void _SetTriggerBehavior(string trigger_behavior_string)
    {
        // cehck for new type
        _is_spike= false;

        TRIGGER_BEHAVIOR tb = TRIGGER_BEHAVIOR.DEFAULT_PLAYER_ONLY;
        if (trigger_behavior_string != null)
        {
            tb = (TRIGGER_BEHAVIOR)System.Enum.Parse(typeof(TRIGGER_BEHAVIOR), trigger_behavior_string);
        }
        _trigger_behavior = tb;

        if (tb == TRIGGER_BEHAVIOR.DEFAULT_PLAYER_ONLY)
        {
            gameObject.layer = GL.num_layer_NPC;             // PLAYER + LOOT
            tag = "trigger";
            // Disabling only stops FixedUpdate. Unity still sends OnTriggerEnter2D to disabled
            // scripts, so triggering happens there.
            enabled = false;               // here, we just wait for oncollision or ontrigger
        }
        else if (tb == TRIGGER_BEHAVIOR.SPIKE)
        {
            _is_spike = true;

            // special case...IE, a trigger that FLAME spites from the ground,
            // so it periodically is enabled/disabled. triggers nothing on its own.
            gameObject.layer = GL.num_layer_NPC;
            tag = "trigger";
            enabled = false;         // the trigger will ON/OFF itself based on the FXP
        }
        else
        {
            // The corners come from the box collider as it stands now, so the rectangle must be
            // set before SetTrigger. Polygon triggers still poll this box area.
            _bc_top_left = GL.C_GetBoxCorner(_bc, false, true, 0f, 0f);
            _bc_bottom_right = GL.C_GetBoxCorner(_bc, true, false, 0f, 0f);

            if (tb == TRIGGER_BEHAVIOR.LOOT_ONLY)
            {
                _alt_behavior_mask = GL.mask_LOOT;

                // manual trigger will keep the rigidbody logic
                gameObject.layer = GL.num_layer_IGNORE;
                enabled = true;

            }
            else if (tb == TRIGGER_BEHAVIOR.TUTORIAL)
            {
                _alt_behavior_mask =GL.mask_PLAYER;

                gameObject.layer = GL.num_layer_IGNORE;
                enabled = true;
            }
            else if (tb == TRIGGER_BEHAVIOR.SOLID_ONLY)
            {
                _alt_behavior_mask =GL.mask_GROUND;
                gameObject.layer = GL.num_layer_IGNORE;
                enabled = true;
            }
        }
    }

    //----------------------------------------------------------------
    // methods
    //----------------------------------------------------------------

    // used to detect manual triggers
    void FixedUpdate()
    {
        if (_trigger_behavior == TRIGGER_BEHAVIOR.TUTORIAL)
        {
            _TutorialStateFn();
        }
        else
        {
            // For polled behaviours this runs every physics step while something overlaps. Only
            // the cooldown in _Trigger limits repeats.
            if (Physics2D.OverlapArea(_bc_top_left, _bc_bottom_right, _alt_behavior_mask))
            {
                _Trigger();
            }
        }
    }

    void _TweenRestoreTrigger()
    {
        if (_is_rectangle) { _bc.enabled = true; } else { _pc.enabled = true; }
    }

    // used to auto-detect triggers
     void OnTriggerEnter2D(Collider2D other)
     {
         _Trigger();

         // special case for spike triggers..
         if (_is_spike)
         {
            // Turns the collider off for the retrigger interval so a spike cannot fire again until
            // the delayed call restores it.
            if (_is_rectangle) { _bc.enabled = false; } else { _pc.enabled = false; }
            LeanTween.SafeDelayedCall(_time_between_retriggers, _TweenRestoreTrigger);
         }
     }

    public void _Trigger()
    {
        // A remove-on-trigger object ignores the cooldown, since it is recycled after one firing.
        if (!_remove_on_trigger)
        {
            // do not allow triggers to happen if we've re-triggered too soon
            float l = Time.time - _time_of_last_trigger;
            if (l < _time_between_retriggers)
            {
                return;
            }

        }

        PT2.GIS_ProcessInstructions(_GIS, Vector3.zero);
        if (_remove_on_trigger) { gameObject.Recycle(); }

        // This is still set after a recycle. A reused object gets its value reset by SetTrigger.
        _time_of_last_trigger = Time.time;
    }

    void _TutorialStateFn()
    {
        // Tutorial triggers reuse _time_between_retriggers as a 0.1 s tick accumulator, so any
        // configured retrigger time is overwritten.
        _time_between_retriggers += Time.deltaTime;

        // update only every 10th second
        if (_time_between_retriggers < 0.1f) { return; }
        _time_between_retriggers = 0f;

        if (Physics2D.OverlapArea(_bc_top_left, _bc_bottom_right, _alt_behavior_mask))
        {
            _tutorial_activated = true;

            // flip the bit
            _is_spike = !_is_spike;

            // _is_spike = SPAWN
            if (_is_spike)
            {
                // check QL
                if (PT2.save_file.QL_EvaluateExpression(_appear_QL))
                {
                    // Messages containing '{' use {0} as a line-break placeholder filled with the
                    // platform newline.
                    if (DB.TRANSLATE_map[_tutorial_msg].IndexOf('{') != -1)
                    {
                        PT2.map_name.FadeInName(string.Format(DB.TRANSLATE_map[_tutorial_msg], System.Environment.NewLine), _tut_location, false);
                    }
                    else
                    {
                        PT2.map_name.FadeInName(DB.TRANSLATE_map[_tutorial_msg], _tut_location, false);
                    }

                }

            }
            // _is_spike = GO AWAY
            else
            {
                // check QL
                if (PT2.save_file.QL_EvaluateExpression(_exit_QL))
                {
                    PT2.map_name.FadeOutName();
                    gameObject.Recycle();
                }
            }
        }

        // fade out if we leave earlier
        else if (_tutorial_activated)
        {
            // Leaving the area hides the hint but does not reset _is_spike.
            PT2.map_name.FadeOutName();
            _tutorial_activated = false;
        }

    }
}
