using UnityEngine;
using UnityEngine.UI;
using System;
using Rewired;

// Overall handles the UI of the cooking minigame, and also acts as hub for the Item Factory.
public class CookingInterfaceLogic : MonoBehaviour
{ 
    public SpriteRenderer _bar_sprite;
    public SpriteRenderer _button_sprite;
    public SpriteRenderer _remaining_indicator_sprite;

    Transform _transform;
    Transform _button_transform;

    // Public so that the Gale Logic can scale the current minigame appropriately
    // And used to determine the usable monster made from the result.
    public int                  _item_ID_being_cooked;
    public float                _item_being_cookeds_radius;
    string                      _button_sequence;
    float                       _time_limit;
    float                       _button_speed;
    int                         _multiplier;
    public float                successful_cooked_item_size;
    public int                  _created_item_ID_on_success;
    public int                  _created_item_ID_on_failure;
    public bool                 _play_mediocre_sfx;

    float _curr_alpha;

    const float _BUTTONS_GRAPHIC_EDGE = 3.5f;
    const float _BUTTON_GLOW_LIMIT = 0.625f;
    const float _TRUE_PRESS_LIMIT = 0.9f;

    float _curr_time, _button_time, _bad_fx_time;
    int _sequence_index;
    float _button_colorization_in_effect;
    string _get_message;
    bool _cooking_was_successful;
    private bool _upgraded_cookware;
    private float _saved_zoomed_magnification;
    public static bool restore_zoom_after_cooking;

    void Awake() 
    {
        _transform = transform;
        _button_transform = _button_sprite.transform;
        enabled = false;
    }

    private void _GraphicAlphaTween(float time_in_tween)
    {
        // Chained assignment already sets all three sprites; the following lines repeat it.
        Color alph_color = _bar_sprite.color = _button_sprite.color = _remaining_indicator_sprite.color = new Color(1f, 1f, 1f, time_in_tween);
        _remaining_indicator_sprite.color = alph_color;
        _bar_sprite.color = alph_color;
        _button_sprite.color = alph_color;
    }

    public void ForceQuit()
    {
        LeanTween.cancel(gameObject);

        Color transparent = Color.clear;
        _button_sprite.color = transparent;
        _remaining_indicator_sprite.color = transparent;
        _bar_sprite.color = transparent;
        enabled = false;

        PT2.sound_g.StopGaleLoopingSfx();
    }

    private void _EnableEverything(bool is_enabled)
    {
        enabled = is_enabled;
        // Fades are tied to this gameObject so ForceQuit's LeanTween.cancel stops them.
        if (is_enabled) LeanTween.value(gameObject, _GraphicAlphaTween, 0f, 1f, 0.2f);
        else            LeanTween.value(gameObject, _GraphicAlphaTween, 1f, 0f, 0.2f);
    }
    
    // Begin the level in question for cooking.
    public void InitiateCookingMinigame(bool using_upgraded_cookware)
    {

        // The previous zoom is saved here so it can be put back after the prize message.
        _saved_zoomed_magnification = PT2.camera_control.ForceZoom(0, 1.0f);
        restore_zoom_after_cooking = true;

        _EnableEverything(true);

        _item_being_cookeds_radius = 0.5f; // Default

        _item_ID_being_cooked = PT2.save_file.tool_hud_ID;
        _play_mediocre_sfx = false;
        _upgraded_cookware = using_upgraded_cookware;

        // Obtain the button sequence from the cfg data.
        // If we encounter a set of Rowdy Instructions, then these start overriding
        // the vars as defined by the normal instructions.
        _button_sequence = null;
        string[] sliced_cmds = DB.ITEM_DEFS[_item_ID_being_cooked].commands.Split(GL.SEMICOLON_SEPARATOR);

        for (int i = 0; i < sliced_cmds.Length; i++)
        {
            // The R means Rowdy
            if (sliced_cmds[i].StartsWith("COOK_R"))
            {
                string[] rowdy_sliced_cmds = sliced_cmds[i].Split(GL.COMMA_SEPARATOR);

                // Actually figure out the magical numbers.
                _created_item_ID_on_success = Int32.Parse(rowdy_sliced_cmds[1]);
                _created_item_ID_on_failure = Int32.Parse(rowdy_sliced_cmds[2]);

                int seq_length = 5;
                _button_speed = 1.0f;
                float easeness = 0f;
                _multiplier = 1;
                bool encountered_seq = false;

                // Options come in name/value pairs after the two item IDs; an odd trailing name
                // will index past the end and throw.
                for (int j = 3; j < rowdy_sliced_cmds.Length; j += 2)
                {
                    if (rowdy_sliced_cmds[j] == "seq_length")
                    {
                        seq_length = Int32.Parse(rowdy_sliced_cmds[j + 1]);

                        // Checked after parsing, so the second seq_length or set_seq still throws
                        // even though its value was read.
                        if (encountered_seq)
                            throw new System.Exception("'COOK_R' command for item has two sequences specified!");

                        encountered_seq = true;
                    }

                    else if (rowdy_sliced_cmds[j] == "set_seq")
                    {
                        _button_sequence = rowdy_sliced_cmds[j + 1];
                        seq_length = _button_sequence.Length;

                        if (encountered_seq)
                            throw new System.Exception("'COOK_R' command for item has two sequences specified!");

                        encountered_seq = true;
                    }

                    else if (rowdy_sliced_cmds[j] == "spd")
                    {
                        _button_speed = float.Parse(rowdy_sliced_cmds[j + 1]);
                    }

                    else if (rowdy_sliced_cmds[j] == "ease_add")
                    {
                        easeness = float.Parse(rowdy_sliced_cmds[j + 1]);
                    }

                    else if (rowdy_sliced_cmds[j] == "multiply_result")
                    {
                        _multiplier = Int32.Parse(rowdy_sliced_cmds[j + 1]);
                    }

                }

                // Gale Status "Access_Cooking_Half" slows the button down.
                if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_COOKING_HALF))
                {
                    // Applied before the time limit is computed below, so the slower marker also
                    // lengthens the limit by the same factor.
                    _button_speed *= 0.66667f;
                }

                
                // Now using these vars, determine how it all works out. Unfortunately, we do NOT
                // get to hook into the new universal clock class, at least not without rewriting   
                // everything here! We must be content with time_limit and everything else being decided now.

                //Time limit calculation:
                //So basically, the button will have to travel 1 unit of distance for every press,
                // and it oscillates over 2 full seconds at the minimum speed.
                // 1 / button_speed as well, along with easeness to add to the time limit,
                // plus some loose extra time for reaching the center.

                float raw_time_divisor = seq_length + easeness + 2.125f + ((_upgraded_cookware) ? 3.0f : 0.0f);
                float button_scale = 1.0f / _button_speed;
                // Slower buttons get proportionally more time: speed 0.5 doubles the limit.
                _time_limit = raw_time_divisor * button_scale;

                // Determine a random sequence of buttons at the last possible moment.
                if (_button_sequence == null)
                {
                    // Only generated when no set_seq was given, so a fixed sequence always wins
                    // over seq_length.
                    _button_sequence = _CreateRandomCookSequence(seq_length);
                }
            }

            // The code for the normal cooking command.
            else if (sliced_cmds[i].StartsWith("COOK"))
            {
                string[] normal_sliced_cmds = sliced_cmds[i].Split(GL.COMMA_SEPARATOR);

                _created_item_ID_on_success     = Int32.Parse(normal_sliced_cmds[1]);
                _created_item_ID_on_failure     = Int32.Parse(normal_sliced_cmds[2]);
                _button_sequence                = normal_sliced_cmds[3];
                _time_limit                     = float.Parse(normal_sliced_cmds[4]);

                // Plain COOK commands scale the given limit by 1.5 for upgraded cookware instead
                // of adding time.
                if (using_upgraded_cookware)
                    _time_limit *= 1.5f;

                _button_speed                   = float.Parse(normal_sliced_cmds[5]); // e.g. 1.5;
                _multiplier                     = Int32.Parse(normal_sliced_cmds[6]);

                // Any eighth field, whatever its value, turns the mediocre sound on.
                if (normal_sliced_cmds.Length > 7)
                    _play_mediocre_sfx = true;
            }

            else if (sliced_cmds[i].StartsWith("SIZE"))
            {
                // SIZE holds a diameter, stored as a radius; e.g. SIZE=0.8 gives 0.4.
                _item_being_cookeds_radius = float.Parse(sliced_cmds[i].Split(GL.EQUALS_SEPARATOR)[1]) / 2.0f; //could err potentially, size=0.XX
            }
        }

        // Sprite indexes rely on COOK5-series entries being laid out consecutively by remaining
        // count; a sequence longer than the sprite table allows will index out of range.
        _remaining_indicator_sprite.sprite = PT2.sprite_lib.hud_sprites[SPR.HUD_SPR.DIR_MARKER_COOK5 + _button_sequence.Length];
        _transform.localScale = (PT2.gale_script.GetTransform().localScale.x > 0f) ? Vector3.one : GL.flipped_x;



        _cooking_was_successful = false;
        _button_colorization_in_effect = -1f;

        _curr_time = 0f;
        // _button_time is kept apart from _curr_time so the marker's position restarts at the
        // centre (sine of 0) every time cooking begins.
        _button_time = 0f; // Cannot just subtract by _curr_time, because button could be paused.
        _sequence_index = 0;

        // Sound effect tick-tock to 1HZ tick-tock approaching a 4HZ tick-tock
        tick_tock_sfx_counter = 0;
        _play_tick = true;

        _ChangeButtonToMatchCurrIndex();
    }

    private string _CreateRandomCookSequence(int sequence_length)
    {
        char[] chars = new char[sequence_length];

        for (int i = 0; i < sequence_length; i++)
        {
            float r = UnityEngine.Random.value;
  
            if (r < 0.25f)
                chars[i] = 'U';
            else if (r < 0.50f)
                chars[i] = 'D';
            else if (r < 0.75f)
                chars[i] = 'L';
            else
                chars[i] = 'R';
        }
        return new string(chars);
    }

    // Primarily for camera effect, send the zoom out effect.
    public bool AlmostFinished()
    {
        // Near the end either in time (under 1.5 s left) or in presses (one or none left).
        if (Mathf.Abs(_time_limit - _curr_time) < 1.5f)
            return true;

        if (Mathf.Abs(_button_sequence.Length - _sequence_index) <= 1)
            return true;
        
        return false;
    }


    bool _play_tick;

    void _ButtonPressCheck(char button_pressed)
    {
        // Re-mirrored on every press so the UI follows the character if they turned during the
        // minigame.
        _transform.localScale = (PT2.gale_script.GetTransform().localScale.x > 0f) ? Vector3.one : GL.flipped_x;

        // Button needs to be close enough to the dead center to be considered a potential hit.
        if (Mathf.Abs(_button_transform.localPosition.x) > _TRUE_PRESS_LIMIT)
        {
            _JuiceButton(false);
            return;
        }
            
        // 'Q' matches no sequence character, so simultaneous presses always count as a miss.
        if (button_pressed != _button_sequence[_sequence_index]) // Note that button_press could be Q when several are pressed at once.
        {
            _JuiceButton(false);
            return;
        }

        _JuiceButton(true);
        ++_sequence_index;
        // Success is decided here in Update, while timeout is checked in FixedUpdate; both paths
        // disable the component so only one result fires.
        if (_sequence_index >= _button_sequence.Length)
        {
            _TransformItemAndSaveData(_created_item_ID_on_success, true);

            _remaining_indicator_sprite.sprite = PT2.sprite_lib.hud_sprites[SPR.HUD_SPR.COOK5];
            _ExitOutOfCooking(true);
        }
        else
        {
            _ChangeButtonToMatchCurrIndex();
        }
    }

    // We are leaving out of the cooking minigame.. but how did we do? Get the player something based on result.
    private void _ExitOutOfCooking(bool successful)
    {
        _cooking_was_successful = successful;

        PT2.sound_g.PlayGlobalCommonSfx(SFX.COMMON2.Play_Cooking_Stop, 1f, 1f, 1);

        _EnableEverything(false);

        bool true_noeffect = false;
        if (successful)
        {
            // Named true_noeffect but true when the item actually changed; it selects the "item
            // get" message, else the "no effect" one.
            true_noeffect = (_item_ID_being_cooked != _created_item_ID_on_success);
            PT2.save_file.IncreaseGeneralInts(SaveFile.SAVE_ENUMS.TIMES_COOKED, 1);
            PT2.save_file.OC_Write("cooked_in_" + LevelBuildLogic.level_name);

            successful_cooked_item_size = _GetSizeOfItem(_created_item_ID_on_success);

            PT2.gale_script.SendGaleCommand(GALE_CMD.COOKING_SUCCESS); // Slight reward kit for Gale, and removal of it!
        }
        else
        {
            true_noeffect = (_item_ID_being_cooked != _created_item_ID_on_failure);
            successful_cooked_item_size = _GetSizeOfItem(_created_item_ID_on_failure);
            PT2.gale_script.SendGaleCommand(GALE_CMD.COOKING_FAIL);
        }

        string item_name = DB.ITEM_DEFS[successful ? _created_item_ID_on_success : _created_item_ID_on_failure].item_name;
        string format_message = (true_noeffect) ? DB.TRANSLATE_map["NEUTRAL_ITEM_GET"] : DB.TRANSLATE_map["COOKING_NO_EFFECT"];
        _get_message = string.Format(format_message, item_name);

        // Delay lets the exit fade and stop sound play before the prize message; failure waits
        // half a second longer.
        LeanTween.SafeDelayedCall(((successful) ? 2.5f : 3f), _InformPlayerOfTheirPrize);
    }

    // Get the size of the item about to be transformed...
    float _GetSizeOfItem(int item_id)
    {
        // This is slightly alright since everything always has a size with a cfg attribute.
        string[] sliced_cmds = DB.ITEM_DEFS[item_id].commands.Split(GL.SEMICOLON_SEPARATOR);
        for (int i = 0; i < sliced_cmds.Length; i++)
        {
            if (sliced_cmds[i].StartsWith("SIZE"))
            {
                return float.Parse(sliced_cmds[i].Split(GL.EQUALS_SEPARATOR)[1]) / 2f;
            }
        }
        // Falls back to the same 0.5 radius used as the default when starting.
        return 0.5f;
    }

    // Now the fun part; we obtained this item. Bells and whistles go to whomever
    // freezes this item and thusly makes it purple. Otherwise, a bit bittersweet.
    void _InformPlayerOfTheirPrize()
    {
        if (_cooking_was_successful) PT2.sound_g.PlayGlobalCommonSfx(SFX.COMMON2.Cooking_Success, 1f, 1f, 2);
        else                         PT2.sound_g.PlayGlobalCommonSfx(SFX.COMMON2.Cooking_Failure, 1f, 1f, 2);

        PT2.display_messages.DisplayMessage(_get_message, DisplayMessagesLogic.MSG_TYPE.SMALL_ITEM_GET);

        if (restore_zoom_after_cooking)
        {
            // Restores the magnification saved at the start; other code can clear the static flag
            // to skip this.
            PT2.camera_control.ForceZoom(1, 1.0f, _saved_zoomed_magnification);
        }
    }


    // Transfer this item ID to the currently equipped HUD spot in the save file
    // and in the item wheel, up pressing so that the effects are activated.
    private void _TransformItemAndSaveData(int new_item_id, bool succeeded)
    {
        // Store what old ID we had before.
        int old_id = PT2.save_file.tool_hud_ID;

        // Save the item ID as now being an entirely different item.
        int[] save_ids = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, true);
        // Overwrites the item in the equipped slot of the items list; the slot is tool_hud_DI, not
        // the ID.
        save_ids[PT2.save_file.tool_hud_DI] = new_item_id;

        // Possibly modify the counts that we have as well...
        if (_multiplier != 1)
        {
            int[] save_counts = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS);
            // Counts only multiply on success; failure keeps the original count.
            if (_multiplier != 1 && succeeded)
            {
                save_counts[PT2.save_file.tool_hud_DI] *= _multiplier;
            }
        }

        // Also, transform the item ID that's currently in the save file.
        PT2.save_file.tool_hud_ID = new_item_id;

        // Transform the visual element of the item on the wheel.
        PT2.thing_wheel.CookingEquipOnWheel(old_id, new_item_id, PT2.save_file.tool_hud_DI);

        // Act as if it's equipped, which auto-updates the DI and swaps item back on UnEquip.
        PT2.thing_wheel.HandleEquipOnToolHudEvent(false, new_item_id, PT2.save_file.tool_hud_DI, true);
    }

    void _JuiceButton(bool successful_hit)
    {
        _button_colorization_in_effect = 0.35f;

        if (successful_hit)
        {
            _button_sprite.color = Color.green;
            PT2.sound_g.PlayGlobalCommonSfx(SFX.COMMON2.Play_UI_Success, 1f, 1f, 2);
            PT2.juicer.J_RotateTween(_button_transform, 360f, Vector3.zero, 0.22f, LeanTweenType.easeOutCirc);
            PT2.juicer.J_ScaleTween(_button_transform, Vector3.one, new Vector3(1.125f, 1.125f, 1.00f), 0.25f, LeanTweenType.linear);
        }

        else
        {
            // A miss briefly pauses the action and shakes the UI and timer for feedback.
            PT2.director.ActionPause(0.2f);
            _bad_fx_time = 0.25f;

            _button_sprite.color = Color.red;
            PT2.sound_g.PlayGlobalCommonSfx(SFX.COMMON2.Play_UI_Fail, 1f, 1f, 2);
            PT2.juicer.J_ShakeAdvanced(_transform, new Vector3(0f, 3f, 0f), 0.3f, 0.0625f, 0, false, LeanTweenType.linear);
            PT2.juicer.J_RotateSineWobble(_button_transform, 0.4f, 60f, 2, false, LeanTweenType.linear);
            PT2.gale_timer.Shake();

            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.ITEM_SPRITE).transform.position, 1,
                                             Vector2.one, DIRECTION.UP, "363636", false);

            PT2.gale_script.SendGaleCommand(GALE_CMD.TWEEN_SWEAT_DROPS);
        }
    }

    void _ChangeButtonToMatchCurrIndex()
    {
        char button_arrow = _button_sequence[_sequence_index];

        if (button_arrow == 'U')
            _button_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPR.TRINKET.DPAD_U_A];
        else if (button_arrow == 'D')
            _button_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPR.TRINKET.DPAD_D_F];
        else if (button_arrow == 'L')
            _button_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPR.TRINKET.DPAD_L_F];
        else // 'R'
            _button_sprite.sprite = PT2.sprite_lib.puzzle_sprites[SPR.TRINKET.DPAD_R_F];

        // Shows how many presses remain, e.g. a 4-long sequence at index 1 selects COOK5 + 3.
        _remaining_indicator_sprite.sprite = PT2.sprite_lib.hud_sprites[SPR.HUD_SPR.COOK5 + _button_sequence.Length - _sequence_index];
    }


    void Update()
    {
        // Shuts the UI down if cooking was ended elsewhere without going through a result path.
        if (!PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COOKING))
        {
            _EnableEverything(false);
            return;
        }

        if (_bad_fx_time > 0f)
        {
            _bad_fx_time -= Time.deltaTime;
        }


        _curr_time += Time.deltaTime;
        _button_time += Time.deltaTime;

        // Cycle runs 0..2 so Sin(cycle*PI) makes one full left-right-left swing; e.g. speed 1.5
        // gives a 2/1.5 = 1.33 s swing. Only one wrap is subtracted, so cycle can exceed 2 once
        // _button_time grows, which sine still handles because it repeats every 2.
        float cycle = _button_speed * _button_time;
        if (cycle > 2f)
            cycle -= 2f;

        float moveit = Mathf.Sin(cycle * Mathf.PI);
        _button_transform.localPosition = new Vector3(moveit * _BUTTONS_GRAPHIC_EDGE, 0f, 0f);

        if (_button_colorization_in_effect > 0f)
        {
            _button_colorization_in_effect -= Time.deltaTime;
        }

        else if (Mathf.Abs(_button_transform.localPosition.x) <= _BUTTON_GLOW_LIMIT)
        {
            _button_sprite.color = Color.cyan;
        }
        else
        {
            _button_sprite.color = Color.white;
        }

        int sp_cnt = 0;
        if (PT2.director.control.DPAD_U_PRESSED)
            ++sp_cnt;
        if (PT2.director.control.DPAD_D_PRESSED)
            ++sp_cnt;
        if (PT2.director.control.DPAD_L_PRESSED)
            ++sp_cnt;
        if (PT2.director.control.DPAD_R_PRESSED)
            ++sp_cnt;

        // While _bad_fx_time runs after a miss, input is ignored, giving a 0.25 s lockout against
        // button mashing.
        if (sp_cnt == 0 || _bad_fx_time > 0f)
            return;

        if (sp_cnt > 1)
        {
            // Multiple-direction presses are not consumed here, so the lockout from the miss is
            // what prevents repeated checks.
            _ButtonPressCheck('Q');
        }
        else if (PT2.director.control.DPAD_D_PRESSED)
        {
            _ButtonPressCheck('D');
            // Clearing both the pressed flag and its pulse consumes the press so it isn't read
            // again next frame or by other systems.
            PT2.director.control.DPAD_D_PRESSED = PT2.director.control.PULSE_DOWN = false;
        }
        else if (PT2.director.control.DPAD_U_PRESSED)
        {
            _ButtonPressCheck('U');
            PT2.director.control.DPAD_U_PRESSED = PT2.director.control.PULSE_UP = false;
        }
        else if (PT2.director.control.DPAD_R_PRESSED)
        {
            _ButtonPressCheck('R');
            PT2.director.control.DPAD_R_PRESSED = PT2.director.control.PULSE_RIGHT = false;
        }
        else if (PT2.director.control.DPAD_L_PRESSED)
        {
            _ButtonPressCheck('L');
            PT2.director.control.DPAD_L_PRESSED = PT2.director.control.PULSE_LEFT = false;
        }
    }

    int tick_tock_sfx_counter;

    void FixedUpdate()
    {
        float done_perc = _curr_time / _time_limit;
        // Reaching the limit applies the failure item before exiting; _EnableEverything(false)
        // stops FixedUpdate so this runs once.
        if (done_perc >= 1f)
        {
            _TransformItemAndSaveData(_created_item_ID_on_failure, false);
            _ExitOutOfCooking(false);
        }
        else
        {
            PT2.gale_timer.DisplayTimer(done_perc);

            ++tick_tock_sfx_counter;
            // Fires every 16 fixed steps at first; resetting the counter to up to 5 as time passes
            // shortens the gap to 11 steps, speeding up the tick-tock.
            if (tick_tock_sfx_counter > (int)(0.25f * 60f))
            {
                tick_tock_sfx_counter = (int)(7f * done_perc);
                if (tick_tock_sfx_counter > 5)
                    tick_tock_sfx_counter = 5;

                // Pitch rises from 1.0 toward 1.85 but is capped at 1.6, reached at about 70% of
                // the time.
                float pitch = 1.0f + 0.0f + (0.85f * done_perc);
                if (pitch > 1.6f) pitch = 1.6f;

                PT2.sound_g.PlayCommonSfx(_play_tick ? SFX.COMMON.Cook_UI5 : SFX.COMMON.Cook_UI4, _transform.position, 1, 0f, pitch);

                _play_tick = !_play_tick;
            }
        }
    }
}
