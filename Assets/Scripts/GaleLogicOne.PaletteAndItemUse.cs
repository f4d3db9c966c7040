/*
 * Sets the player character's palette and equipment stats, and turns item and tool actions into
 * state changes. ChangePaletteAndStats writes colours into single pixels of _copy_texture, in
 * column 1 at a fixed row per palette slot. For armor and bat it also saves the equipped item and
 * sets defense or attack stats, and for hair, armor and bat it passes the colours to the menu
 * avatar. FinishColorSwap uploads those pixels and points the sprite palette at the texture, so
 * pixel writes stay invisible until it runs. TIDAL_PerformAction stores the item in use, then for
 * each action string checks the current StateFn, stamina and timers before calling _GoToState;
 * several tool actions recolour the tool first. Helpers charge health for limit actions, play
 * footsteps that can halt movement, and send a hug event to an animal in front.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System;
using Rewired;
using System.Linq;

public partial class GaleLogicOne : MonoBehaviour, IGaleScript, IOwnHurtbox, IOwnHitbox, IScriptActionMoveable, IMessageInterface {

    #region GALE_VISUAL_METHODS

    // Basically a combination of items on the mission select screen and enemies dying and being revived. Place it outside GL maybe even.
    public void ChangePaletteAndStats(GALE_PALETTE_GROUP palette_part, int configuration, bool from_death = false)
    {
        // Each group writes only its own palette slots, each at a fixed row in column 1 of
        // _copy_texture, for example hair at row 30 and pants at row 27. Any other code that sets
        // the same slot must use the same row, because only that one pixel is changed.
        switch (palette_part)
        {
            case GALE_PALETTE_GROUP.HAIR:
                Color hair_color;
                // Configurations 0 to 5 each pick a fixed colour; any other value, including a
                // negative one, falls through to the last colour.
                if (configuration == 0) hair_color = GL.C_HexToColor("fd6b9b");
                else if (configuration == 1) hair_color = GL.C_HexToColor("20a843");
                else if (configuration == 2) hair_color = GL.C_HexToColor("31b4d3");
                else if (configuration == 3) hair_color = GL.C_HexToColor("bc2620");
                else if (configuration == 4) hair_color = GL.C_HexToColor("dc9a30");
                else if (configuration == 5) hair_color = GL.C_HexToColor("51271a");
                else hair_color = GL.C_HexToColor("9A3BE1");

                // The menu avatar gets the same colour through its own setup and apply calls, so
                // it updates right away. The character's own texture waits for FinishColorSwap.
                _copy_texture.SetPixel(1, 30, hair_color);
                PT2.menu.AvatarSetupColorSwap(GALE_PALETTLE_INDEX.HAIR, hair_color);
                PT2.menu.AvatarApplyColorSwap();
                break;
            case GALE_PALETTE_GROUP.ARMOR:
                Color armor_light, armor_dark, pants_color;
                // Besides the colours, armor saves EQUIPPED_ARMOR and sets _hurtbox.defense to the
                // same number. Values 0 to 2 map straight across; any other value, such as 7 or
                // -1, saves 3 and gives defense 3.
                if (configuration == 0)
                {
                    PT2.save_file.SetGeneralInts(SaveFile.SAVE_ENUMS.EQUIPPED_ARMOR, 0);
                    _hurtbox.defense = 0;
                    armor_light = GL.C_HexToColor("d78149");
                    armor_dark = GL.C_HexToColor("a24143");
                    pants_color = GL.C_HexToColor("3c2538");
                }
                else if (configuration == 1)
                {
                    PT2.save_file.SetGeneralInts(SaveFile.SAVE_ENUMS.EQUIPPED_ARMOR, 1);
                    _hurtbox.defense = 1;
                    armor_light = GL.C_HexToColor("4ea0e8");
                    armor_dark = GL.C_HexToColor("9dd8f5");
                    pants_color = GL.C_HexToColor("68315b");
                }
                else if (configuration == 2)
                {
                    PT2.save_file.SetGeneralInts(SaveFile.SAVE_ENUMS.EQUIPPED_ARMOR, 2);
                    _hurtbox.defense = 2;
                    armor_light = GL.C_HexToColor("22b650");
                    armor_dark = GL.C_HexToColor("1f6a7c");
                    pants_color = GL.C_HexToColor("2c2c41");
                }
                else
                {
                    PT2.save_file.SetGeneralInts(SaveFile.SAVE_ENUMS.EQUIPPED_ARMOR, 3);
                    _hurtbox.defense = 3;
                    armor_light = GL.C_HexToColor("c31736");
                    armor_dark = GL.C_HexToColor("5e1532");
                    pants_color = GL.C_HexToColor("1f0e13");
                }

                // Armor touches three slots, at rows 16, 13 and 27, and the avatar is only applied
                // once, after all three have been set up.
                _copy_texture.SetPixel(1, 16, armor_light);
                _copy_texture.SetPixel(1, 13, armor_dark);
                _copy_texture.SetPixel(1, 27, pants_color);
                PT2.menu.AvatarSetupColorSwap(GALE_PALETTLE_INDEX.ARMOR_LIGHT, armor_light);
                PT2.menu.AvatarSetupColorSwap(GALE_PALETTLE_INDEX.ARMOR_DARK, armor_dark);
                PT2.menu.AvatarSetupColorSwap(GALE_PALETTLE_INDEX.PANTS_COLOR, pants_color);
                PT2.menu.AvatarApplyColorSwap();
                break;
            case GALE_PALETTE_GROUP.BAT:
                Color bat_light, bat_dark;
                // Configuration 0 clears DEBUG_CAN_ATTACK and sets both bat slots to Color.clear.
                // It writes no EQUIPPED_BAT value and does not call _SetAttackStatsAfterBatEquip.
                if (configuration == 0)
                {
                    DEBUG_CAN_ATTACK = false;
                    bat_light = bat_dark = Color.clear;
                }
                else if (configuration == 1)
                {
                    PT2.save_file.SetGeneralInts(SaveFile.SAVE_ENUMS.EQUIPPED_BAT, 1);
                    // Bat tiers 1, 2, 3 and 4 pass 0, 2, 4 and 7 to _SetAttackStatsAfterBatEquip.
                    // Any configuration above 3, or a negative one, takes the tier-4 branch.
                    _SetAttackStatsAfterBatEquip(0);
                    bat_light = GL.C_HexToColor("b15930");
                    bat_dark = GL.C_HexToColor("843c29");
                }
                else if (configuration == 2)
                {
                    PT2.save_file.SetGeneralInts(SaveFile.SAVE_ENUMS.EQUIPPED_BAT, 2);
                    _SetAttackStatsAfterBatEquip(2);
                    bat_light = GL.C_HexToColor("556367");
                    bat_dark = GL.C_HexToColor("34404b");
                }
                else if (configuration == 3)
                {
                    PT2.save_file.SetGeneralInts(SaveFile.SAVE_ENUMS.EQUIPPED_BAT, 3);
                    _SetAttackStatsAfterBatEquip(4);
                    bat_light = GL.C_HexToColor("c31736");
                    bat_dark = GL.C_HexToColor("5e1532");
                }
                else
                {
                    PT2.save_file.SetGeneralInts(SaveFile.SAVE_ENUMS.EQUIPPED_BAT, 4);
                    _SetAttackStatsAfterBatEquip(7);
                    bat_light = GL.C_HexToColor("3f343f");
                    bat_dark = GL.C_HexToColor("1a1822");
                }

                _copy_texture.SetPixel(1, 15, bat_light);
                _copy_texture.SetPixel(1, 14, bat_dark);
                PT2.menu.AvatarSetupColorSwap(GALE_PALETTLE_INDEX.BAT_LIGHT, bat_light);
                PT2.menu.AvatarSetupColorSwap(GALE_PALETTLE_INDEX.BAT_DARK, bat_dark);
                PT2.menu.AvatarApplyColorSwap();
                break;
            // Cook ware ignores configuration and always writes the same pair of colours to rows 3
            // and 2.
            case GALE_PALETTE_GROUP.COOK_WARE:
                _copy_texture.SetPixel(1, 3, GL.C_HexToColor("3f343f"));
                _copy_texture.SetPixel(1, 2, GL.C_HexToColor("1a1822"));
                break;
            case GALE_PALETTE_GROUP.CROSSBOW:
                // Crossbow, lamp, slingshot and fishing rod each have two colour sets:
                // configuration 0 picks the first and any other value the alternate. These groups
                // change only the character texture, not the menu avatar or the save file.
                if (configuration == 0)
                {
                    _copy_texture.SetPixel(1, 10, GL.C_HexToColor("843c29"));
                    _copy_texture.SetPixel(1, 9, GL.C_HexToColor("b15930"));
                    _copy_texture.SetPixel(1, 25, GL.C_HexToColor("556367"));
                }
                else
                {
                    _copy_texture.SetPixel(1, 10, GL.C_HexToColor("375778"));
                    _copy_texture.SetPixel(1, 9, GL.C_HexToColor("be6a09"));
                    _copy_texture.SetPixel(1, 25, GL.C_HexToColor("fdb628"));
                }
                break;
            case GALE_PALETTE_GROUP.LAMP:
                if (configuration == 0)
                {
                    _copy_texture.SetPixel(1, 4, GL.C_HexToColor("ae8780"));
                    _copy_texture.SetPixel(1, 5, GL.C_HexToColor("e8dfd5"));
                    _copy_texture.SetPixel(1, 1, GL.C_HexToColor("9a3a1f"));
                }
                else
                {
                    _copy_texture.SetPixel(1, 4, GL.C_HexToColor("7d8dae"));
                    _copy_texture.SetPixel(1, 5, GL.C_HexToColor("e0e0e0"));
                    _copy_texture.SetPixel(1, 1, GL.C_HexToColor("375778"));
                }
                break;
            case GALE_PALETTE_GROUP.SLINGSHOT:
                if (configuration == 0)
                {
                    _copy_texture.SetPixel(1, 8, GL.C_HexToColor("843c29"));
                    _copy_texture.SetPixel(1, 26, GL.C_HexToColor("5c2033"));
                }
                else
                {
                    _copy_texture.SetPixel(1, 8, GL.C_HexToColor("375778"));
                    _copy_texture.SetPixel(1, 26, GL.C_HexToColor("ffff0a"));
                }
                break;
            case GALE_PALETTE_GROUP.FISHING_ROD:
                if (configuration == 0)
                {
                    _copy_texture.SetPixel(1, 11, GL.C_HexToColor("b15930"));
                    _copy_texture.SetPixel(1, 17, GL.C_HexToColor("556367"));
                    _copy_texture.SetPixel(1, 6, GL.C_HexToColor("1f66ac"));
                    _copy_texture.SetPixel(1, 19, GL.C_HexToColor("9ffaff"));
                    _copy_texture.SetPixel(1, 28, GL.C_HexToColor("556367"));
                }
                else
                {
                    _copy_texture.SetPixel(1, 11, GL.C_HexToColor("375778"));
                    _copy_texture.SetPixel(1, 17, GL.C_HexToColor("c36110"));
                    _copy_texture.SetPixel(1, 6, GL.C_HexToColor("fb0007"));
                    _copy_texture.SetPixel(1, 19, GL.C_HexToColor("ffff0a"));
                    _copy_texture.SetPixel(1, 28, GL.C_HexToColor("c36110"));
                }
                break;
        }

        // Necessary when not revived
        if (!from_death) FinishColorSwap(); 
    }

    /// <summary>
    /// Apply uploads every pending SetPixel at once, so several ChangePaletteAndStats calls made
    /// with from_death true can be finished with a single call here. The palette is then replaced
    /// with the edited texture, index 1 is selected, and the screen-cover dummy avatar gets the
    /// same texture.
    /// </summary>
    public void FinishColorSwap() {
        _copy_texture.Apply();
        _sprite_palette.SetPalette(_copy_texture,true);
        _sprite_palette.SetPaletteIndex(1);
        PT2.screen_covers.UpdateDummyAvatar(_copy_texture);
    }


    #endregion
    #region TIDAL_INTERFACE

    //========================================
    //========= IMPLEMENT IGALESCRIPT ==========
    //========================================
    public void TIDAL_PerformAction(int item_tool_id, int data_index, string action, int tool_level, int item_graphic_index, float time_to_perform, string item_properties, string item_effects)
    {
        // The item ID, data index, tool level, properties and effects are stored before any action
        // check, so they change even when the action is refused or returns early.
        PT2.save_file.gales_using_item_ID = item_tool_id;
        PT2.save_file.gales_using_item_DI = data_index;
        _tool_level = tool_level;
        _curr_item_properties = item_properties;
        _curr_item_effects = item_effects;

        // Converts the action duration to physics frames, rounded to the nearest frame. For
        // example, 1.5 s at a fixedDeltaTime of 0.02 gives 75 frames, and 0 s gives 0.
        int framecountToPerformAction = Mathf.RoundToInt(time_to_perform / Time.fixedDeltaTime);

        // each of these should trigger a state change though some may return early
        switch (action)
        {
            // Only the bookkeeping above runs, and no state is changed here.
            case "CANCEL":
                // This is so Gale can go from a carrying to default state without incurring an animation cancellation
                break;
            // Eating is refused within 0.3 s of _last_item_consumed_time, and otherwise starts
            // only from the default state.
            case "EAT":
                // Implement only if it can "punch out" all other states
                if (Time.time - _last_item_consumed_time < 0.3f)
                {
                    // Gale is in process of inhaling a food item
                    return;
                }

                if (StateFn == _STATE_Default)
                {
                    // item_graphic_index must be a valid index into all_item_sprites, because it
                    // is used without a bounds check.
                    _item_sprite.sprite = PT2.sprite_lib.all_item_sprites[item_graphic_index];
                    _GoToState(GALE_STATE.EATING_STATE, 0);

                    // Allow the frames that the moment takes to be passed in
                    _frames_until_eat_finish = _max_frames_to_finish_eat = framecountToPerformAction; 
                    // The countdown and its maximum both start at the converted frame count, so
                    // the eating state can measure progress against the full length.
                    _finished_consuming = false;
                }
                break;
            case "DRINK":
                // Implement only if it can "punch out" all other states
                if (Time.time - _last_item_consumed_time < 0.3f)
                {
                    // Gale is in process of inhaling a food item
                    return;
                }

                if (StateFn == _STATE_Default)
                {
                    // Drinking, like EAT_BOX, always shows sprite 0 whatever item_graphic_index
                    // is, and it also sets _consuming_food_effects_timer to 1.
                    _item_sprite.sprite = PT2.sprite_lib.all_item_sprites[0];
                    _GoToState(GALE_STATE.DRINKING_STATE, 0);

                    // Allow the frames that the moment takes to be passed in
                    _frames_until_eat_finish = _max_frames_to_finish_eat = framecountToPerformAction; 
                    _finished_consuming = false;
                    _consuming_food_effects_timer = 1f;
                }
                break;
            case "EAT_BOX":
                // Implement only if it can "punch out" all other states
                if (Time.time - _last_item_consumed_time < 0.3f)
                {
                    // Gale is in process of inhaling a food item
                    return;
                }

                if (StateFn == _STATE_Default)
                {
                    _item_sprite.sprite = PT2.sprite_lib.all_item_sprites[0];
                    _GoToState(GALE_STATE.EATING_FROM_BOX_STATE, 0);

                    // Allow the frames that the moment takes to be passed in
                    _frames_until_eat_finish = _max_frames_to_finish_eat = framecountToPerformAction; 
                    _finished_consuming = false;
                    _consuming_food_effects_timer = 1f;
                }
                break;
            case "SLING_SHOT":
                if (StateFn == _STATE_Default)
                {
                    // The slingshot palette is set before the stamina check, so the tool changes
                    // colour even when the shot is refused. A tool_hud_ID equal to SF selects
                    // variant 1.
                    ChangePaletteAndStats(GALE_PALETTE_GROUP.SLINGSHOT, PT2.save_file.tool_hud_ID == (int)LOOT_TYPE.SF ? 1 : 0);

                    if (!_EnoughStamina(true))
                    {
                        // With too little stamina, the character goes straight to the just-fired
                        // state and never enters aiming.
                        _GoToState(GALE_STATE.SLINGSHOT_JUST_FIRED, 0); // Default2 will determine if we stay out of aim
                        return;
                    }

                    _GoToState(GALE_STATE.SLINGSHOT_AIMING, 0);
                }
                break;
            case "SLING_LOCK":
                if (StateFn == _STATE_SlingshotAiming)
                {
                    // The nested conditional toggles the speed: at 0 it becomes 2.4 for SF or 1.8
                    // otherwise, and any nonzero speed becomes 0. Pressing twice therefore locks
                    // and then unlocks the reticule.
                    _sling_reticule_speed = _sling_reticule_speed == 0 ? PT2.save_file.tool_hud_ID == (int)LOOT_TYPE.SF ? 2.4f : 1.8f : 0;

                    // No need to perform juicy changes for snapping to spots--will mess up object positions
                    PT2.juicer.J_ScaleSineWobble(_aim_reticule1_sprite.transform, 0.25f, 0.25f, 2, LeanTweenType.linear, null, 0);
                    PT2.sound_g.PlayGlobalCommonSfx(CSFX.TITLE_TWINKLE_B, 1, 1, 2);
                }
                break;

            // On the ground the crossbow enters aiming. In the air or mid-leap it fires at once,
            // horizontally, and skips aiming altogether.
            case "CROSSBOW":
                if (StateFn == _STATE_Default)
                {
                    if (!_EnoughStamina(true)) return;
                    _GoToState(GALE_STATE.CROSSBOW_AIMING, 0);
                } 
                else if (StateFn == _STATE_InAir || StateFn == _STATE_Leap)
                {
                    // Don't let the player switch into aim if they are doing an air attack
                    if (!_EnoughStamina(true)) return;
                    // A positive localScale.x gives 0 degrees and anything else gives 180.
                    _crossbolt_angle = _transform.localScale.x > 0 ? 0 : 180; // Set to point straight right or straight left
                    // Picks either split side with equal odds for this shot.
                    _split_left = UnityEngine.Random.value < .5f;
                    _ShootCrossBolt();
                    _GoToState(GALE_STATE.CROSSBOW_JUST_FIRED, 0);
                }
                break;

            case "CROSSBOW_SPLIT":
                // The toggle works in any state. The hovering symbol shows the new mode, and the
                // sound's pitch is 0.8 for spread and 1.2 for straight.
                _spread_bolts = !_spread_bolts;
                PT2.gale_interacter.DisplaySymbolAboveHead(_spread_bolts ? DamageNumberLogic.SYMBOL.SHOT_MODE_SPREAD : DamageNumberLogic.SYMBOL.SHOT_MODE_STRAIGHT, DamageNumberLogic.DISPLAY_STYLE.HOVER, true).MOD_SetNewVelocity(Vector3.up).MOD_AddDuration(-0.25f).MOD_SetGoalScaleSize(1);
                PT2.sound_g.PlayGlobalCommonSfx(CSFX.XS_TITLE_HARP_A, 1, _spread_bolts ? .8f : 1.2f, 1);
                break;

            case "CROSSBOW_CANCEL":
                if (StateFn == _STATE_CrossbowAiming)
                {
                    // Cancelling only works while aiming, and the facing is then rebuilt from the
                    // bolt angle. Angles from -90 to 90 face right; all others use GL.flipped_x.
                    _MoveCancelations(true, true);

                    // Readjust x (avoid localScale.x = 0 cases)
                    if (_crossbolt_angle >= -90 && _crossbolt_angle <= 90) _transform.localScale = Vector3.one;
                    else _transform.localScale = GL.flipped_x;

                    _GoToState(GALE_STATE.DEFAULT, 0);
                }
                break;
            case "REMOTE_BOMB":
            case "BOMB":
                // BOMB and REMOTE_BOMB share this path and are allowed only in these five states.
                if ((StateFn == _STATE_Default || StateFn == _STATE_Sprinting || StateFn == _STATE_InAir || StateFn == _STATE_Hovering || StateFn == _STATE_Leap))
                {
                    if (!_EnoughStamina(true)) return;

                    // Check for platform or enemy above us, the one we threw bomb later onto, or staying in our hand
                    if (_TooManyBombs(true, false, action)) {
                        // Too many bombs already out gives a thud sound and spends no stamina.
                        PT2.sound_g.PlayGlobalCommonSfx(CSFX.PNTCXXSFX_THUD_B, 1, 1, 2);
                        return;
                    }

                    Collider2D head_check;
                    // The box is centred one unit above the character, sized 0.5 by 0.55, and
                    // tested against the ground, liftable and enemy mask. Any hit blocks the
                    // spawn.
                    Vector3 head_pos = new Vector3(_transform.position.x, _transform.position.y + 1, 0);
                    head_check = GL.E_SightBox(head_pos, new Vector2(.5f, .55f), DIRECTION.LEFT_N_RIGHT, GL.mask_GROUND_LIFTABLE_ENEMY);

                    // bomb instantiation and subsequent state change
                    if (head_check == null)
                    {
                        PT2.sound_g.PlayGlobalCommonSfx(CSFX.HAPPY_HIT_B, 1, 1, 2);

                        // The bomb spawns one unit up. A remote bomb costs 4 times
                        // STAMINA_ATTACK_COST and a normal bomb 5 times.
                        Vector3 b_pos = _transform.position + Vector3.up;
                        GameObject gale_bomb = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_GALE_BOMB, b_pos, DIRECTION.NONE);
                        if (action == "REMOTE_BOMB")
                        {
                            gale_bomb.GetComponent<SpecialLiftableLogic>().MakeIntoRemoteBomb(false);
                            _UseUpStamina(4 * STAMINA_ATTACK_COST, false);
                        }
                        else
                        {
                            _UseUpStamina(5 * STAMINA_ATTACK_COST, false);
                        }

                        // The bomb is snapped to the character first, then given a carry distance
                        // of 0.725 × 1.5 = 1.0875, then switched to carried behaviour.
                        _liftable_mover.SnapObject(gale_bomb, _transform);
                        _liftable_mover._ideal_distance = .725f * 1.5f;
                        _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.CARRIED_BY_GALE);
                        // The carry state follows the current state: default or sprinting leads to
                        // carry, leap or in-air leads to in-air carry, and hovering, the only
                        // state left, leads to hovering carry.
                        if (StateFn == _STATE_Default || StateFn == _STATE_Sprinting) _GoToState(GALE_STATE.CARRY_STATE_1, 0);
                        else if (StateFn == _STATE_Leap || StateFn == _STATE_InAir) _GoToState(GALE_STATE.IN_AIR_CARRY, 0);
                        else _GoToState(GALE_STATE.HOVERING_CARRY_LOOP, 0);

                    }
                    else
                    {
                        // The head check was blocked, so only a sound plays and no stamina is
                        // spent.
                        PT2.sound_g.PlayGlobalCommonSfx(CSFX.AIRPLANE_3, 1, 1, 2);
                    }
                }
                break;
            case "DETONATE":
                PT2.sound_g.PlayGlobalCommonSfx(CSFX.NES_UNA_SELECT, 1, 1, 0);
                // Detonation works in any state and passes (false, true, null) to _TooManyBombs;
                // its return value is not used here.
                _TooManyBombs(false, true, null);
                break;
            case "OCARINA":
            case "OCARINA2":

                    // The flag is true for OCARINA and false for OCARINA2. It is set before the
                    // cooldown check, so it changes even when the song is refused.
                    DEBUG_PLAYING_FLUTE = action == "OCARINA";
                    // A song needs the time since _time_of_last_song to exceed
                    // _song_freezeout_period, plus one of four states. Otherwise the stamina bar
                    // flashes and the sprite is tinted grey.
                    if (Time.time > _time_of_last_song + _song_freezeout_period && (StateFn == _STATE_Default || StateFn == _STATE_InAir || StateFn == _STATE_Sprinting || StateFn == _STATE_Hovering)) {
                        _GoToState(GALE_STATE.OCARINA_GET, 0);
                    } else {
                        PT2.hud_stamina.J_FlashStaminaBar();
                        PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("b7b6b6"), .5f, 0, LeanTweenType.linear, null, true, 2.0f);
                    }
                break;
            case "JAVELIN_THROW":
                if (StateFn == _STATE_Default || StateFn == _STATE_InAir || StateFn == _STATE_Sprinting || StateFn == _STATE_Hovering)
                {
                    if (!_EnoughStamina(true)) return;
                    // With a stored charge and the energy spear flag on, the javelin is thrown
                    // charged straight away; otherwise the character goes to the draw state.
                    if (_stored_charge_atk && DEBUG_CAN_ENERGY_SPEAR)
                    {
                        _ThrowJavelin(true);
                        _GoToState(GALE_STATE.JAVELIN_THROW, 0);
                    }  else {
                        _GoToState(GALE_STATE.JAVELIN_GET, 0);
                    }

                } else if (StateFn == _STATE_Leap)
                {
                    if (!_EnoughStamina(true)) return;
                    if (_stored_charge_atk && DEBUG_CAN_ENERGY_SPEAR)
                    {
                        _ThrowJavelin(true);
                        // A charged throw from a leap also sets _is_sprinting before switching
                        // state.
                        _is_sprinting = true;
                        _GoToState(GALE_STATE.JAVELIN_THROW, 0);
                    } else {
                        _GoToState(GALE_STATE.JAVELIN_GET_LEAP, 0);
                    }
                }
                break;
            case "JAVELIN_DETONATE":
                PT2.sound_g.PlayGlobalCommonSfx(CSFX.NES_UNA_SELECT, 1, 1, 0);
                    // Each of the three projectiles explodes only if it is non-null and active,
                    // and then its reference is cleared. Both entries of _my_javelins are
                    // detonated after that either way, so the array needs at least two entries.
                    if (_my_javelin_projectile1 != null && _my_javelin_projectile1.gameObject.activeInHierarchy) {
                        _my_javelin_projectile1.SendOuterMessage(ProjectileLogic.PROJ_OUTER_MSG.P1_JAV_EXPLODE);
                        _my_javelin_projectile1 = null;
                    }
                    if (_my_javelin_projectile2 != null && _my_javelin_projectile2.gameObject.activeInHierarchy) {
                        _my_javelin_projectile2.SendOuterMessage(ProjectileLogic.PROJ_OUTER_MSG.P1_JAV_EXPLODE);
                        _my_javelin_projectile2 = null;
                    }
                    if (_my_javelin_projectile3 != null && _my_javelin_projectile3.gameObject.activeInHierarchy)
                {
                        _my_javelin_projectile3.SendOuterMessage(ProjectileLogic.PROJ_OUTER_MSG.P1_JAV_EXPLODE);
                        _my_javelin_projectile3 = null;
                    }
                _my_javelins[0].DetonateJavelinOwp();
                _my_javelins[1].DetonateJavelinOwp();
                break;

            // -------------== KOBOLD BLASTER ATTACKS==-------------
            case "KOBOLD_BLAST_1":
                // Stamina is checked before the state, and nothing here spends it. From any state
                // except the four listed, nothing happens.
                if (!_EnoughStamina(true)) return;
                if (StateFn == _STATE_Default || StateFn == _STATE_InAir || StateFn == _STATE_Sprinting)
                {
                    // First shot
                    _GoToState(GALE_STATE.SHOOT_KOBOLD_GUN, 0);
                }
                else if (StateFn == _STATE_Leap)
                {
                    _GoToState(GALE_STATE.SHOOT_KOBOLD_GUN_LEAP, 0);
                }
                break;
            case "KOBOLD_SWITCH":
              

                // Toggle projectile style
                _shooting_kobold_missile = !_shooting_kobold_missile;

                // Above head juicy change
                PT2.gale_interacter.DisplaySymbolAboveHead(_shooting_kobold_missile ? DamageNumberLogic.SYMBOL.ARROW_UP : DamageNumberLogic.SYMBOL.ARROW_DOWN, DamageNumberLogic.DISPLAY_STYLE.HOVER, true).MOD_SetNewVelocity(Vector3.up).MOD_AddDuration(-0.25f).MOD_SetGoalScaleSize(1);
                // The pitch is 1.2 after switching to missiles and 0.8 after switching back.
                PT2.sound_g.PlayGlobalCommonSfx(CSFX.XS_TITLE_HARP_A, 1, _shooting_kobold_missile ? 1.2f : .8f, 1);
                break;

            case "LAMP_CRANK":
                // The lamp palette is set in every state, even when no crank follows. A
                // tool_hud_ID equal to VF selects variant 1.
                ChangePaletteAndStats(GALE_PALETTE_GROUP.LAMP, PT2.save_file.tool_hud_ID == (int)LOOT_TYPE.VF ? 1 : 0);

                // Turn on light before performing animation
                if (StateFn == _STATE_Default || StateFn == _STATE_InAir || StateFn == _STATE_Sprinting) {
                    // The light is enabled only when the lamp parent is inactive, and always
                    // before the state change, so the crank animation starts lit.
                    if (!_lamp_parent_transform.gameObject.activeInHierarchy) {
                        _EnableLampLight(true, false);
                    }
                    _GoToState(GALE_STATE.LAMP_CRANK, 0);
                } else if (StateFn == _STATE_Leap) {
                    if (!_lamp_parent_transform.gameObject.activeInHierarchy) {
                        _EnableLampLight(true, false);
                    }
                    _GoToState(GALE_STATE.LAMP_CRANK_LEAP, 0);
                }
                break;

            case "LAMP_CANCEL":
                // The light goes off in any state, but only the cranking state moves on to the
                // put-away animation.
                _EnableLampLight(false, false);
                if (StateFn == _STATE_LampCranking) {
                    _GoToState(GALE_STATE.LAMP_PUTAWAY, 0);
                }
                break;

            case "FISH_CAST":
                if (StateFn == _STATE_Default)
                {
                    // A tool_hud_ID equal to OH uses rod variant 0, and every other tool uses
                    // variant 1. The rod is recoloured before the stamina check.
                    if (PT2.save_file.tool_hud_ID == (int)LOOT_TYPE.OH) ChangePaletteAndStats(GALE_PALETTE_GROUP.FISHING_ROD, 0);
                    else ChangePaletteAndStats(GALE_PALETTE_GROUP.FISHING_ROD, 1);

                    if (!_EnoughStamina(true)) {
                        return;
                    }
                    // Casting spends one STAMINA_ATTACK_COST, and only after the check has passed.
                    _UseUpStamina(STAMINA_ATTACK_COST, false);
                    _GoToState(GALE_STATE.FISH_ROD_CHARGE, 0);
                }
                break;

            case "L_CHARGE": // Detected if the Gale ATT button re-press is registered
                // The charge is refused if one is already stored or HP is exactly 1. The zero
                // symbol shows only when the refusal is due to HP.
                if (_stored_charge_atk || PT2.gale_interacter.stats.hp == 1)
                {
                    PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("b7b6b6"), .5f, 0, LeanTweenType.linear, null, true, 2.0f);
                    PT2.sound_g.PlayGlobalCommonSfx(CSFX.PNTCXXSFX_THUD_B, 1, 1, 2);

                    if (!_stored_charge_atk)
                    {
                        PT2.gale_interacter.DisplaySymbolAboveHead(DamageNumberLogic.SYMBOL.ZERO, DamageNumberLogic.DISPLAY_STYLE.GALE_DAMAGE, true);
                    }
                }
                else
                {
                    // The flag is set before the health cost is taken, so the charge is stored
                    // even if the cost removes no HP.
                    _stored_charge_atk = true;

                    // Incur a playable penalty
                    _IncurLimitBreakCost();

                    // Automatic pitch lifer
                    if (Time.time - _limit_charge_prev_time < 2)
                    {
                        // Each press within 2 s of the previous one adds 0.3/13, about 0.023,
                        // capped at 0.3 after 13 quick presses; a longer gap resets it to 0. The
                        // sparkle therefore ranges from 0.9 to 1.2 and the spotlight from 1.7 to
                        // 2.3.
                        _limit_charge_pitch += .3f / 13f;
                        if (_limit_charge_pitch > .3f) _limit_charge_pitch = .3f;
                    } else
                    {
                        _limit_charge_pitch = 0;
                    }

                    _limit_charge_prev_time = Time.time;
                    PT2.sound_g.PlayCommonSfx(CSFX.SPOT_LIGHT, _transform.position, 1, 0f, 1.7f + 2 * _limit_charge_pitch);
                    PT2.sound_g.PlayCommonSfx(CSFX.XS_SPARKLE_SECRET, _transform.position, 1, 0f, .9f + _limit_charge_pitch);
                    PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("00ffff"), .5f, 0, LeanTweenType.linear, null, true, 1.0f);

                    for (int i = 0; i < 8; i++)
                    {
                        // The eight particles spawn in a box 1.3 wide starting 0.65 left of centre
                        // and 1.5 tall starting 1.25 below. Each gets an angle of 65 to 115
                        // degrees and a speed of 1.5 to 3.
                        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, new Vector3(_transform.position.x - .65f + (1.3f * UnityEngine.Random.value), _transform.position.y - 1.25f + (1.5f * UnityEngine.Random.value), 0), 2, GL.M_AngleToVector2(65 + 50 * UnityEngine.Random.value, 1.5f + 1.5f * UnityEngine.Random.value), DIRECTION.NONE, GL.cyan_color, false);
                    }
                }
                break;
            case "L_ENERGY":

                // Refused when stamina is within 1 of its maximum or HP is 1. A full bar takes
                // priority, so the bar flashes instead of showing the zero symbol.
                if (Math.Abs(PT2.gale_interacter.stats.max_stamina - PT2.gale_interacter.stats.stamina) < 1f || PT2.gale_interacter.stats.hp == 1)
                {
                    PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("b7b6b6"), .5f, 0, LeanTweenType.linear, null, true, 2.0f);
                    PT2.sound_g.PlayGlobalCommonSfx(CSFX.PNTCXXSFX_THUD_B, 1, 1, 2);

                    if (Math.Abs(PT2.gale_interacter.stats.max_stamina - PT2.gale_interacter.stats.stamina) < 1f)
                    {
                        PT2.hud_stamina.J_FlashStaminaBar();
                    } else
                    {
                        PT2.gale_interacter.DisplaySymbolAboveHead(DamageNumberLogic.SYMBOL.ZERO, DamageNumberLogic.DISPLAY_STYLE.GALE_DAMAGE, true);
                    }
                }
                else
                {
                    // The stamina effect string goes through the same effect parser items use, and
                    // the health cost is taken after it.
                    PT2.gale_interacter.Apply_TIDAL_effects("st,50", true);
                    PT2.sound_g.PlayCommonSfx(CSFX.XS_SPARKLE_SECRET, _transform.position, 1, 0f, 1.3f);
                    PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("00ff00"), .5f, 0, LeanTweenType.linear, null, true, 1.0f);

                    // Incur a playable penalty
                    _IncurLimitBreakCost();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Costs 4 HP when HP is above 4, and otherwise HP minus 1. So 10 HP drops to 6, and 3 HP drops
    /// to 1. Callers refuse at exactly 1 HP beforehand, where the cost would be 0.
    /// </summary>
    private void _IncurLimitBreakCost()
    {
        // Take up to four hearts, but never the last one
        int hp_cost = PT2.gale_interacter.stats.hp > 4 ? 4 : PT2.gale_interacter.stats.hp - 1;
        PT2.gale_interacter.stats.hp -= hp_cost;
        PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp, false, false);
        PT2.gale_interacter.DisplayNumAboveHead(hp_cost, DamageNumberLogic.DISPLAY_STYLE.GALE_DAMAGE, true);
    }

    private void _PerformFootstep(float volume, float pitch)
    {
        // The footstep helper returns the sound it played, which is used here to spot the
        // block-bump surface.
        int sfcs = GL.E_PlayFootstepSfx(GL.M_FootstepFinder(_platbox.bounds, 3, 2f, .0150f), volume, pitch);
        // On the block-bump sound, default or carrying stops horizontal motion. Sprinting is set
        // to 75% of max_vx_sprint in the current direction, and a velocity of exactly 0 takes the
        // negative branch.
        if (sfcs == CSFX.CY_XS_BLOCK_BUMP_C)
        {
            if (StateFn == _STATE_Default || StateFn == _STATE_Carrying)
            {
                velocity.x = 0;
            }

            if (StateFn == _STATE_Sprinting)
            {
                if (velocity.x > 0)
                {
                    velocity.x = .75f * max_vx_sprint;
                }
                else
                {
                    velocity.x = -.75f * max_vx_sprint;
                }
            }
        }
    }

    private void _CheckForHugs()
    {
        // Probes a 0.25-radius circle 0.625 ahead in the facing direction and 0.25 down.
        // OverlapCircle returns a single collider from the enemy mask.
        Collider2D hug = Physics2D.OverlapCircle(new Vector2(_transform.position.x + (_transform.localScale.x > 0 ? .625f : -.625f), _transform.position.y - .25f), .25f, GL.mask_ENEMY);
        if (!hug) return;
        AnimalLifeLogic anim = hug.GetComponent<AnimalLifeLogic>();
        // Only colliders carrying AnimalLifeLogic get the hugged event; any other enemy found by
        // the probe is ignored.
        if (!anim) return;

        anim.InformStringEvent("hugged");
    }

    #endregion
}
