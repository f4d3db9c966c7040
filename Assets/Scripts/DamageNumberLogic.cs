/*
 * Shows a floating one- or two-digit number or a single HUD symbol built from two child sprite
 * renderers, then animates it until it hides itself. DisplayNumber or DisplaySymbol places the
 * object, either at a world position or at an offset from a followed Transform, and picks sprites.
 * It then calls _SetDisplayStyle, which sets the duration, scale, colors and velocity, and plugs
 * up to four step functions into the delegate fields. FixedUpdate counts the timer down and runs
 * those functions in a fixed order. The disappear function switches the component off when time
 * runs out. The chainable MOD_ methods adjust a number after it has been shown.
 */
using UnityEngine;
using Rewired;
using System;

public class DamageNumberLogic : MonoBehaviour {

    public enum DISPLAY_STYLE {
        NUM_POPUP_N_FALL, //Pop up in the air and fall to the ground
        NUM_POPUP_FALL_FLASH_RED, //Pop up in the air and fall to the ground, slowly flashing red
        NUM_POPUP_N_FALL_GRAY, //Pop up in the air and fall to the ground, gray number
        HOVER,
        HOVER_AND_FLASH_GREEN,
        HOVER_AND_FLASH_RED,
        STAY_IN_PLACE_FLASH_RED,
        BLINK_IN_PLACE,
        BLINK_IN_PLACE2,
        GROW_AND_FADE,
        GALE_DAMAGE,
        GALE_RECOVER
    }

    /// <summary>
    /// Each value is used directly as an index into hud_sprites by DisplaySymbol. Members without
    /// an explicit value continue from the previous one, so CROSS is 22, HEART 23, PLUS_1000 24 and
    /// MINUS_500 25.
    /// </summary>
    public enum SYMBOL {
        /// <summary>
        /// Digit n sits at index 5 + n, which is the same offset DisplayNumber adds when it picks
        /// digit sprites.
        /// </summary>
        ZERO = 5, //In the sprite lib
        ARROW_UP = 0,
        QUESTION = 28,
        EXCLAMATION = 28 - 2,
        MUSIC_NOTE_A = 61,
        MUSIC_NOTE_B = 61 + 1,
        MUSIC_NOTE_C = 61 + 2,
        MUSIC_NOTE_E = 61 + 3,
        MUSIC_NOTE_F = 61 + 4,
        CIRCLE = 21,
        CROSS,
        HEART,
        PLUS_1000,
        MINUS_500,
        WARNING_TRIANGLE = 27,
        ARROW_DOWN = 30,
        ARROW_LEFT = 31,
        ARROW_RIGHT = 29,
        MASH_A = 34,
        STAMINA_RESTORED = 56,
        BLOCK_SHIELD = 66,
        MASH_UP = 74,
        SHOT_MODE_STRAIGHT = 81,
        SHOT_MODE_SPREAD = 82,
        NUM_248 = 83,
        NUM_250 = 84
    }

    /// <summary>
    /// Per-step behaviours that FixedUpdate runs in the order growth, move, color, disappear; a
    /// null delegate skips that step. _SetDisplayStyle clears all four and then assigns the ones
    /// the chosen style needs.
    /// </summary>
    private System.Action MoveFn, 
        ColorFn, 
        GrowthFn,
        DisappearFn;


    private Transform _transform, 
        _left_transform,
        _right_transform;
    private SpriteRenderer _left_sprite,
        _right_sprite;
    private Vector3 _velocity;
    /// <summary>
    /// Countdown in seconds and its starting value; RiseByOne uses their ratio as the elapsed
    /// fraction.
    /// </summary>
    float _time_left,
        _max_time;
    /// <summary>
    /// When set, the position is recomputed each step as the target's position plus
    /// _offset_to_target, so the number moves along with the target.
    /// </summary>
    Transform _target_to_follow;
    Vector3 _offset_to_target;
    float _goal_scale_size = .75f;
    bool _flash_curr_orientation = false;
    Color _flash_base_color, 
        _flash_other_color;
    /// <summary>
    /// Counts fixed steps since the style was set; the flash functions toggle color on every 8th or
    /// 15th count.
    /// </summary>
    int _flash_counter = 0;
    /// <summary>
    /// Seconds before expiry at which FadeAway starts lowering alpha and FlashEmhasize stops
    /// flashing.
    /// </summary>
    const float USUAL_DMG_NUM_FADE_LIMIT = 0.6f;


    /// <summary>
    /// Looks up the two children by exact name. Both must exist, because _Enable dereferences both
    /// renderers at the end of Awake.
    /// </summary>
    void Awake() {
        _transform = transform;
        foreach( Transform child in _transform ) {
            if( child.name == "Left Graphic" ) {
                _left_transform = child;
                _left_sprite = child.GetComponent<SpriteRenderer>();
            } else if( child.name == "Right Graphic" ) {
                _right_transform = child;
                _right_sprite = child.GetComponent<SpriteRenderer>();
            }
        }
        _Enable( false );
    }

    /// <summary>
    /// Switching off the component also stops FixedUpdate, so a hidden number does no work until
    /// DisplayNumber or DisplaySymbol turns it back on.
    /// </summary>
    public void _Enable( bool turn_on ) {
        _left_sprite.enabled = turn_on;
        _right_sprite.enabled = turn_on;
        enabled = turn_on;
    }

    public void DisplaySymbol( Vector3 spawn_position_or_offset, SYMBOL symbol, DISPLAY_STYLE display_style, Transform target_to_follow = null ) {
        // This is assigned before the branch so that a null argument also clears any target left
        // over from an earlier display.
        _target_to_follow = target_to_follow;
        if( target_to_follow != null ) {
            _target_to_follow = target_to_follow;
            _offset_to_target = spawn_position_or_offset;
            _transform.position = _target_to_follow.position + _offset_to_target;
        } else {
            _transform.position = spawn_position_or_offset;
        }
        _Enable( true );
        _left_sprite.sprite = PT2.sprite_lib.hud_sprites[(int)symbol];
        _left_transform.localPosition = Vector3.zero;
        // The right sprite is hidden again after _Enable(true), because a symbol uses only the
        // left sprite.
        _right_sprite.enabled = false;
        _SetDisplayStyle( display_style );
    }

    public void DisplayNumber( Vector3 spawn_position_or_offset, int num_to_display, DISPLAY_STYLE display_style, Transform target_to_follow = null ) {
        _target_to_follow = target_to_follow;
        if( target_to_follow != null ) {
            _target_to_follow = target_to_follow;
            _offset_to_target = spawn_position_or_offset;
            _transform.position = _target_to_follow.position + _offset_to_target;
        } else {
            _transform.position = spawn_position_or_offset;
        }
        _Enable( true );
        // Values are clamped to 0..99 because only two digit sprites exist. The value 69 is also
        // shown as 68.
        if( num_to_display > 99 ) {
            num_to_display = 99;
        }
        if( num_to_display == 69 ) {
            num_to_display = 68;
        }
        // Zero and negative values show all_item_sprites[0] instead of a digit.
        if( num_to_display <= 0 ) {
            _left_transform.localPosition = Vector3.zero;
            _right_sprite.enabled = false;
            _left_sprite.sprite = PT2.sprite_lib.all_item_sprites[0];
        } else if( num_to_display < 10 ) {
            _left_transform.localPosition = Vector3.zero;
            _right_sprite.enabled = false;
            _left_sprite.sprite = PT2.sprite_lib.hud_sprites[5 + num_to_display];
        } else {
            _left_transform.localPosition = new Vector3( -0.25f, 0, 0 );
            _right_transform.localPosition = new Vector3( 0.25f, 0, 0 );
            int first_sprite = Mathf.FloorToInt(num_to_display / 10);
            int second_sprite = num_to_display % 10;
            _left_sprite.sprite = PT2.sprite_lib.hud_sprites[5 + first_sprite];
            _right_sprite.sprite = PT2.sprite_lib.hud_sprites[5 + second_sprite];
        }
        _SetDisplayStyle( display_style );
    }

    /// <summary>
    /// Resetting the delegates and flash state first keeps anything from the previous display from
    /// carrying over into the new style. A style not handled by the switch throws.
    /// </summary>
    void _SetDisplayStyle( DISPLAY_STYLE display_style ) {
        MoveFn = null;
        ColorFn = null;
        GrowthFn = null;
        DisappearFn = null;
        _flash_counter = 0;
        _flash_curr_orientation = false;

        switch( display_style ) {
            case DISPLAY_STYLE.NUM_POPUP_N_FALL:
                _transform.localScale = .15f * Vector3.one;
                _goal_scale_size = 0.9f;
                _time_left = _max_time = 1.25f;
                _right_sprite.color = _left_sprite.color = Color.white;
                // Random.value lies in 0..1, so the launch speed is between 7 and 14 upward and
                // between -2 and 2 sideways.
                _velocity.y = 7 + 7 * UnityEngine.Random.value;
                _velocity.x = -2 + 4 * UnityEngine.Random.value;
                MoveFn = _MoveFn_PopAndDrop;
                ColorFn = null;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;
            case DISPLAY_STYLE.NUM_POPUP_N_FALL_GRAY:
                _transform.localScale = .15f * Vector3.one;
                _goal_scale_size = 0.9f;
                _time_left = _max_time = 1.25f;
                _right_sprite.color = _left_sprite.color = GL.C_HexToColor( "959595", 255 );
                _velocity.y = 7 + 7 * UnityEngine.Random.value;
                _velocity.x = -2 + 4 * UnityEngine.Random.value;
                MoveFn = _MoveFn_PopAndDrop;
                ColorFn = null;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;
            case DISPLAY_STYLE.NUM_POPUP_FALL_FLASH_RED:
                _transform.localScale = .15f * Vector3.one; 
                _goal_scale_size = 1.125f;
                _time_left = _max_time = 1.25f;
                _right_sprite.color = _left_sprite.color = Color.white;
                _flash_base_color = Color.white;
                _flash_other_color = Color.red;
                _velocity.y = 7 + 7 * UnityEngine.Random.value;
                _velocity.x = -2 + 4 * UnityEngine.Random.value;
                MoveFn = _MoveFn_PopAndDrop;
                ColorFn = _ColorFn_FlashEmhasize;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;
            case DISPLAY_STYLE.HOVER:
                _transform.localScale =  .15f * Vector3.one;
                _goal_scale_size = 0.75f;
                _time_left = _max_time = 1.25f;
                _right_sprite.color = _left_sprite.color = Color.white;
                _velocity = new Vector3( 0, 10, 0 );
                MoveFn = _MoveFn_RiseSlowly;
                ColorFn = null;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;
            case DISPLAY_STYLE.HOVER_AND_FLASH_GREEN:
                _transform.localScale = .15f * Vector3.one;
                _goal_scale_size = 0.75f;
                _time_left = _max_time = 1.25f;
                _right_sprite.color = _left_sprite.color = Color.white;
                _flash_base_color = Color.white;
                _flash_other_color = Color.green;
                _velocity = new Vector3( 0, 10, 0 );
                MoveFn = _MoveFn_RiseSlowly;
                ColorFn = _ColorFn_FlashEmhasize;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;
            case DISPLAY_STYLE.HOVER_AND_FLASH_RED:
                _transform.localScale = .15f * Vector3.one;
                _goal_scale_size = 0.75f;
                _time_left = _max_time = 1.25f;
                _right_sprite.color = _left_sprite.color = Color.white;
                _flash_base_color = Color.white;
                _flash_other_color = Color.red;
                _velocity = new Vector3( 0, 10, 0 );
                MoveFn = _MoveFn_RiseSlowly;
                ColorFn = _ColorFn_FlashEmhasize;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;
            case DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED:
                _transform.localScale = .15f* Vector3.one;
                _goal_scale_size = 0.75f;
                _time_left = _max_time = 1.25f;
                _right_sprite.color = _left_sprite.color = Color.white;
                _flash_base_color = Color.white;
                _flash_other_color = Color.red;
                _velocity = new Vector3( 0, 10, 0 );
                MoveFn = null;
                ColorFn = _ColorFn_FlashEmhasize;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;
            case DISPLAY_STYLE.BLINK_IN_PLACE:
                // Blink styles keep full scale and never grow. BLINK_IN_PLACE alternates with
                // Color.clear, so the symbol blinks in and out of view for 4 seconds.
                _transform.localScale = Vector3.one;
                _time_left = _max_time = 4;
                _right_sprite.color = _left_sprite.color = Color.white;
                _flash_base_color = Color.white;
                _flash_other_color = Color.clear;
                _velocity = Vector3.zero;
                MoveFn = null;
                ColorFn = _ColorFn_FlashBasic;
                GrowthFn = null;
                DisappearFn = _DisappearFn_Basic;
                break;
            case DISPLAY_STYLE.BLINK_IN_PLACE2:
                _transform.localScale = Vector3.one;
                // This lasts only 0.25 s and has no color function, so the symbol shows briefly at
                // full size and then hides.
                _time_left = _max_time = 0.25f;
                _right_sprite.color = _left_sprite.color = Color.white;
                _flash_base_color = Color.white;
                _flash_other_color = Color.clear;
                _velocity = Vector3.zero;
                MoveFn = null;
                ColorFn = null;
                GrowthFn = null;
                DisappearFn = _DisappearFn_Basic;
                break;
            case DISPLAY_STYLE.GROW_AND_FADE:
                // This style starts at full size and grows toward 1.5 while it fades.
                _transform.localScale = Vector3.one;
                _goal_scale_size = 1.5f;
                _time_left = _max_time = 1;
                _right_sprite.color = _left_sprite.color = Color.white;
                _velocity = Vector3.zero;
                MoveFn = null;
                ColorFn = null;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;
            case DISPLAY_STYLE.GALE_DAMAGE:
            case DISPLAY_STYLE.GALE_RECOVER:
                _transform.localScale = .25f * Vector3.one;
                _goal_scale_size = 1;
                _time_left = _max_time = 1.25f;
                if( display_style == DISPLAY_STYLE.GALE_DAMAGE ) {
                    // The starting color equals _flash_other_color. Because the first toggle
                    // selects the other color, the first visible change comes at the 16th step,
                    // when the color switches to the base color.
                    _right_sprite.color = _left_sprite.color = _flash_other_color = Color.red;
                    _flash_base_color = GL.C_HexToColor( "790000", 255 );
                } else {
                    _right_sprite.color = _left_sprite.color = _flash_other_color = GL.C_HexToColor( "00ff00", 255 );
                    _flash_base_color = GL.C_HexToColor( "00a651", 255 );
                }
                _velocity = new Vector3( 0, 10, 0 );
                MoveFn = _MoveFn_RiseByOne;
                ColorFn = _ColorFn_FlashEmhasize;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;
            default:
                throw new Exception( "Unimplemented DISPLAY_STYLE : " + display_style );
        }
    }
    
    /// <summary>
    /// Lifts the number by a total of one unit over its lifetime and ignores _velocity. Without a
    /// target it adds deltaTime/_max_time each step and forces z to 0.
    /// </summary>
    void _MoveFn_RiseByOne() {
        if( _target_to_follow == null ) {
            _transform.position = new Vector3( _transform.position.x, _transform.position.y + Time.deltaTime / _max_time, 0 );
        } else {
            // The height is the elapsed fraction, clamped to 0..1. With _max_time 1.25 and 0.5 s
            // left, the number sits 0.6 units above target plus offset.
            float goal_height = ( _max_time - _time_left )/_max_time;
            if( goal_height > 1f ) {
                goal_height = 1;
            }
            if( goal_height < 0 ) {
                goal_height = 0;
            }
            _transform.position = new Vector3( _target_to_follow.position.x + _offset_to_target.x, _target_to_follow.position.y + _offset_to_target.y + goal_height, 0 );
        }
    }
    
    /// <summary>
    /// Applies gravity of -25 units/s² to the velocity before moving. A launch at 7 upward
    /// therefore stops rising after 0.28 s. Inside FixedUpdate, Time.deltaTime returns the fixed
    /// step.
    /// </summary>
    void _MoveFn_PopAndDrop() {
        _velocity.y += -25f * Time.deltaTime;
        if( _target_to_follow == null ) {
            _transform.position = _transform.position + ( _velocity * Time.deltaTime );
        } else {
            // With a target, the offset itself is integrated, so the arc stays relative to the
            // moving target.
            _offset_to_target = _offset_to_target + ( _velocity * Time.deltaTime );
            _transform.position = _target_to_follow.position + _offset_to_target;
        }
    }
    
    /// <summary>
    /// Damps the velocity by 10% every fixed step. Starting at 10, the total rise is 10 × (0.9 +
    /// 0.81 + …) × dt = 90 × dt, which is about 1.8 units with a 0.02 s step.
    /// </summary>
    void _MoveFn_RiseSlowly() {
        _velocity *= 0.9f;
        if( _target_to_follow == null ) {
            _transform.position = _transform.position + ( _velocity * Time.deltaTime );
        } else {
            _offset_to_target = _offset_to_target + ( _velocity * Time.deltaTime );
            _transform.position = _target_to_follow.position + _offset_to_target;
        }
    }

    /// <summary>
    /// Alternates between the two flash colors every 8th step. The right sprite is only recoloured
    /// when it is in use.
    /// </summary>
    void _ColorFn_FlashEmhasize() {
        _flash_counter++;
        if( _flash_counter % 8 == 0 ) {
            _left_sprite.color = _flash_curr_orientation ? _flash_base_color : _flash_other_color;
            if( _right_sprite.enabled ) {
                _right_sprite.color = _left_sprite.color;
            }
            _flash_curr_orientation = !_flash_curr_orientation;
            
            // Flashing stops at the first toggle step inside the fade window, and the base color
            // is restored so FadeAway fades from a fixed color. This check runs only on toggle
            // steps.
            if( _time_left < USUAL_DMG_NUM_FADE_LIMIT ) {
                ColorFn = null;
                _left_sprite.color = _flash_base_color;
                if( _right_sprite.enabled ) {
                    _right_sprite.color = _flash_base_color;
                }
            }
        }
    }

    /// <summary>
    /// Toggles every 15th step and never stops; only the disappear function ends it.
    /// </summary>
    void _ColorFn_FlashBasic() {
        _flash_counter++;
        if( _flash_counter % 15 == 0 ) {
            _left_sprite.color = _flash_curr_orientation ? _flash_base_color : _flash_other_color;
            if( _right_sprite.enabled ) {
                _right_sprite.color = _left_sprite.color;
            }
            _flash_curr_orientation = !_flash_curr_orientation;
        }
    }

    /// <summary>
    /// Adds 0.05 to x and y each step until x reaches the goal, so it can overshoot by up to 0.05.
    /// For example, 0.15 heading to 1.125 is still 1.10 after 19 steps and ends at 1.15. It never
    /// shrinks.
    /// </summary>
    void _GrowthFn_ReachGoalScale() {
        if( _transform.localScale.x < _goal_scale_size ) {
            _transform.localScale = new Vector3( _transform.localScale.x + 0.05f, _transform.localScale.y + 0.05f, 1 );
        }
    }

    void _DisappearFn_Basic() {
        if( _time_left <= 0 ) {
            _Enable( false );
            return;
        }
    }

    /// <summary>
    /// Alpha falls linearly from 1 to 0 over the last 0.6 s; with 0.3 s left it is 0.5. The color's
    /// RGB is kept, so this runs after ColorFn in each step and its alpha wins.
    /// </summary>
    void _DisappearFn_FadeAway() {
        if( _time_left < USUAL_DMG_NUM_FADE_LIMIT ) {
            if( _time_left <= 0 ) {
                _Enable( false );
                return;
            }
            Color fade = new Color( _left_sprite.color.r, _left_sprite.color.g, _left_sprite.color.b, _time_left / USUAL_DMG_NUM_FADE_LIMIT );
            _left_sprite.color = fade;
            if( _right_sprite.enabled ) {
                _right_sprite.color = fade;
            }
        }
    }

    void FixedUpdate() {
        // The timer is decremented first, so every step function in this call sees the time
        // actually remaining.
        _time_left -= Time.deltaTime;
        if( GrowthFn != null ) {
            GrowthFn();
        }
        if( MoveFn != null ) {
            MoveFn();
        }
        if( ColorFn != null ) {
            ColorFn();
        }
        if( DisappearFn != null ) {
            DisappearFn();
        }
    }

    /// <summary>
    /// MOD_ methods return this for chaining and must be called after DisplayNumber or
    /// DisplaySymbol, because _SetDisplayStyle overwrites these fields. This one colors only the
    /// left sprite.
    /// </summary>
    public DamageNumberLogic MOD_SetColor( Color new_color ) {
        _left_sprite.color = new_color;
        return this;
    }

    /// <summary>
    /// Only affects styles whose move function reads _velocity, namely PopAndDrop and RiseSlowly.
    /// </summary>
    public DamageNumberLogic MOD_SetNewVelocity( Vector3 new_velocity ) {
        _velocity = new_velocity;
        return this;
    }

    public DamageNumberLogic MOD_SetGoalScaleSize( float new_goal_size ) {
        _goal_scale_size = new_goal_size;
        return this;
    }

    /// <summary>
    /// Extends both values so the fade window moves later and RiseByOne spreads its one-unit rise
    /// over the longer time.
    /// </summary>
    public DamageNumberLogic MOD_AddDuration( float duration_to_add ) {
        _time_left += duration_to_add;
        _max_time += duration_to_add;
        return this;
    }
}
