/*
 * Acts as a hittable test dummy. SetUpTester picks a test mode by enum name and stores an
 * instruction string, and each hit runs those instructions at the dummy's position. In JSL1 mode a
 * hit restarts a loop that plays eight juicer effects in turn, with each effect's completion
 * callback starting the next.
 */
using System.Collections.Generic; //List
using UnityEngine;

public class TesterLogic: MonoBehaviour, IOwnHurtbox, IMessageInterface {
    
    private TEST_TYPE _type;

    private Transform _transform;
    private System.Action StateFn;
    private Hurtbox _hurtbox;
    private SpriteRenderer _sprite;
    private float _wait_time;

    enum TEST_TYPE { NONE=0, JSL1=1 }
    
    void Awake() {
        tag = GL.tag_enemy_ghost;
        _transform = transform;
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _sprite.GetComponent<SpriteEventScript>().client = this;
        _hurtbox = GetComponentInChildren<Hurtbox>();
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_L;
        _hurtbox.ipeas_only = true;
    }

    public void SetUpTester(string test_type_enum, string hit_GIS) {
        // Enum.Parse takes the member name, such as "JSL1"; a name that is not in TEST_TYPE
        // throws.
        _type = (TEST_TYPE)System.Enum.Parse(typeof(TEST_TYPE),test_type_enum);
        _hit_GIS = hit_GIS;
    }

    void FixedUpdate() {
        if (StateFn != null) StateFn();
    }

    /// <summary>
    /// Undoes any colour, rotation and scale left by the previous effect, since an effect can stop
    /// partway when it is cancelled.
    /// </summary>
    void _ResetAttributes() {
        _sprite.color = Color.white;
        _sprite.transform.eulerAngles = Vector3.zero;
        _sprite.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// -1 means no effect has played yet, and the first call to _TestJSL1 advances it to 0.
    /// </summary>
    int action_index = -1;

    void _TestJSL1() {
        _ResetAttributes();
        PT2.sound_g.PlayCommonSfx(28, _transform.position);
        // Wraps after 7, so the sequence repeats indefinitely: from 7 the next call gives (7+1)%8
        // = 0.
        action_index = (action_index + 1) % 8; 
        switch (action_index) {
            case 0:
            PT2.juicer.J_AlphaFade(_sprite, false, 0f, 1f, 1f, 0f, complete_callback:_TestJSL1);
            break;
            case 1:
            PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.red, Color.white, 1, 4, complete_callback:_TestJSL1);
            break;
            case 2:
            PT2.juicer.J_BlinkFlash(_sprite, false, 1f, complete_callback:_TestJSL1);
            break;
            case 3:
            PT2.juicer.J_ColorLerp(_sprite, false, Color.white, Color.green, 1f, 0f, complete_callback:_TestJSL1);
            break;
            case 4:
            PT2.juicer.J_RotateTween(_sprite.transform, 30f, Vector3.zero, 1f, LeanTweenType.easeOutCirc, _TestJSL1);
            break;
            case 5:
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 1f, 0.25f, 6, complete_callback:_TestJSL1);
            break;
            case 6:
            PT2.juicer.J_ShakeZero(_sprite.transform, 1f, 0.125f, complete_callback:_TestJSL1);
            break;
            case 7:
            PT2.juicer.J_SparkLight(Color.blue, _transform.position, 1f, 8, 5f, 3f, -2f, complete_callback:_TestJSL1);
            break;
        }
    }

    string _instruction;

    public void InformStringEvent(string message) {
        
    }

    public void InformEvent(int event_id) {
        
    }

    string _object_code;
    string _hit_GIS;

    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) {
        // A null instruction string skips instruction processing.
        if (_hit_GIS != null)
            PT2.GIS_ProcessInstructions(_hit_GIS, _transform.position);
        switch(_type) {
            case TEST_TYPE.JSL1:
            // Cancels tweens on the sprite object so an effect in progress does not carry on, then
            // restarts the cycle from its first effect.
            LeanTween.cancel(_sprite.gameObject);
            action_index = -1;
            _TestJSL1();
            break;
        }
        return false;
    }
}
