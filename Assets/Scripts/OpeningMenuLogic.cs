/*
 * Runs the opening menu as a state machine. Initialize caches the four save strings, builds the
 * buttons by cloning button 0, spawns the wheel tiles and measures the credits, then enters the
 * logo state. Each frame, Update advances _wait_time and invokes StateFn. _GoToState resets the
 * timers, runs the entry actions for a state and swaps StateFn; the handlers read input and call
 * _GoToState again. Navigation reads a four-neighbour table that _ConfigureMenuChoices rebuilds
 * per screen. Erase and copy write to the cached strings and to disk, and confirming a file fades
 * to black so that GameStart can load it.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Update invokes StateFn with no null check, and only _GoToState assigns it, so Initialize must
/// run before the first Update.
/// </summary>
public class OpeningMenuLogic : MonoBehaviour
{
    /// <summary>
    /// The logo is reset to white at the local origin on entering DRATETRA_LOGO_1 and tweened to
    /// alpha 0 on entering GAME_TITLE_START.
    /// </summary>
    public SpriteRenderer dratetra_logo;
    /// <summary>
    /// The avatar and the eight wheel tiles are parented to this transform, so they move with every
    /// tween between _BG_ART_POSITIONS entries.
    /// </summary>
    public Transform      bg_art;

    /// <summary>
    /// This holds the per-frame handler of the current state. Only _GoToState assigns it, and
    /// Update invokes it once per frame after advancing _wait_time.
    /// </summary>
    private Action StateFn;
    //                v
    // The intro logo sequence:

    private enum STATE
    {
        /// <summary>
        /// The members are used only as switch keys in _GoToState and _ConfigureMenuChoices; their
        /// numeric values are never cast or used as indexes.
        /// </summary>
        DRATETRA_LOGO_1,
        DRATETRA_LOGO_2,
        GAME_TITLE_START,
        GAME_TITLE,
        FILE_SELECT_1,  // menu screen 1
        FILE_SELECT_2,  // menu screen 2
        CREDITS,
        ERASE_1,
        ERASE_2,
        ERASE_3,
        COPY_1,
        COPY_2,
        COPY_3,
        COPY_4,
        LANGUAGE_1,
        LANGUAGE_2,
        LOADING_SAVE,

        /// <summary>
        /// This state is entered from file select (choice 9) or through DoThing(0), and it hands
        /// input over to the director's options screen.
        /// </summary>
        OP_OPTIONS_SETTINGS,
        CONTROLS_TRANSITION_OUT,
        CONTROLS_REBINDING,
    }
    /// <summary>
    /// The field is static, so it outlives this instance. Entering DRATETRA_LOGO_2 clears it, so
    /// only the first logo sequence waits on the channel 4 duration sound.
    /// </summary>
    private static bool _FIRST_BOOT_UP = true;
    private float     _logo_sfx_duration;   // How long we wait on the logo before moving on
    /// <summary>
    /// This counts seconds since the last _GoToState, which zeroes it. _STATE_Language2 sets it to
    /// -1 so that the next file select ignores input for about one second.
    /// </summary>
    private float     _wait_time;

    //                vvvvv
    // This defines where the background artwork should go when we enter a new state.
    private static readonly Vector3[] _BG_ART_POSITIONS =
    {
        new Vector3(23.75f, -51.3f, 0f),
        new Vector3(23.75f, -32.9f, 0f),
        new Vector3(23.75f, -8.9f,  0f),
        new Vector3(23.75f, 15.3f,  0f),
        new Vector3(-19f,   -8.9f,  0f),
        new Vector3(-19f,   -8.9f,  0f),
        new Vector3(66.5f,  -8.9f,  0f),
    };
    /// <summary>
    /// The title state uses this shared timer to blink the prompt, and the credits state uses it as
    /// scroll speed in the range -20 to 20. Each state change resets it to 0.
    /// </summary>
    private float _fx_timer;

    /// <summary>
    /// The index is the choice id: 0-3 are save slots, 4 copy, 5 erase, 6 credits, 7 go back, 8
    /// confirm, 9 options, 10 language and 11-18 languages. Only element 0 must be assigned, but
    /// the array needs at least 19 elements because the other code indexes it up to 18.
    /// </summary>
    public MenuChoiceLogic[]    menu_choices;
    /// <summary>
    /// The focused choice id, which is also used as a row in _menu_move_array, so it must stay
    /// between 0 and 18.
    /// </summary>
    private int                 _menu_choice_index;
    /// <summary>
    /// This is the slot picked in ERASE_1 or COPY_1. Prompts show it 1-based, so slot 0 prints as
    /// 1.
    /// </summary>
    private int                 _menu_choice_to_EX;     // from, EXample
    /// <summary>
    /// This is the destination slot picked in COPY_2. It never equals _menu_choice_to_EX, because
    /// confirming on the source slot there does nothing.
    /// </summary>
    private int                 _menu_choice_to_EX2;    // to, EXample


    /// <summary>
    /// This is the length of every screen tween. The title and credits handlers also use it as an
    /// input lockout, so presses are ignored until the move finishes.
    /// </summary>
    private const float MENU_TRANS_TIME = 0.35f;

    /// <summary>
    /// The prompt line, whose text and position are rewritten on most state entries.
    /// </summary>
    public TMPro.TextMeshPro    info_text;
    /// <summary>
    /// _PopulateFileConfirmScreen fills this with three percentages and a raw save field.
    /// </summary>
    public TMPro.TextMeshPro    file_stats_text;

    /// <summary>
    /// The credits text is loaded in Initialize, faded in and scrolled by _STATE_Credits, and
    /// hidden again when the credits end.
    /// </summary>
    public TMPro.TextMeshPro    credits_text;

    private Vector3             _credits_text_start_location = new Vector3(-15.7f, 2f, 0f);
    /// <summary>
    /// This accumulates speed times frame delta. _STATE_Credits divides it by a cap to get a
    /// progress fraction, and reversing can make that fraction negative.
    /// </summary>
    private float               _credits_timer;
    /// <summary>
    /// Computed once in Initialize from the text's preferred height, so it reflects the language
    /// that was active at that time.
    /// </summary>
    private Vector3             _credits_text_end_location;

    /// <summary>
    /// The navigation table holds four entries per choice id, in the order up, down, left, right,
    /// and -1 means no move. For example, choice 5 reads entries 20 to 23.
    /// </summary>
    private int[]               _menu_move_array;
    /// <summary>
    /// The flag marks the choices that the current screen shows and highlights. Choices left false
    /// are told to disappear.
    /// </summary>
    private bool[]              _menu_choice_selectable_arr;

    /// <summary>
    /// Nine spawned tiles: indices 0-7 sit on the wheel around the avatar and index 8 is the
    /// credits speed indicator.
    /// </summary>
    private AnimatedTileLogic[] _AT_array = new AnimatedTileLogic[9];


    /// <summary>
    /// This must be called before the first Update. It loads a save slot from disk only when its
    /// cached string is null, so an erase or copy stored in the SaveFile static fields survives
    /// when the menu is rebuilt.
    /// </summary>
    public void Initialize()
    {
        PT2.director.current_opening_menu = this;

        // The table needs 19 choice ids times four directions, which gives 76 entries.
        _menu_move_array = new int[19 * 4];
        _menu_choice_selectable_arr = new bool[19];

        // Parenting the menu to the GUI camera keeps it on that camera, 5 units along z.
        base.transform.parent = PT2.gui_camera.transform;
        base.transform.localPosition = new Vector3(0f, 0f, 5f);

        PT2.sound_g.PlayMusic("title_screen,vol=0");
        DisableGameplayElements();

        // A slot is read only when its cache is null, so the first Initialize reads all four slots
        // and a later one reuses the cached strings.
        if (SaveFile.file_0_string_data == null)
            SaveFile.file_0_string_data = PT2.save_file._NS_LoadData("file_0", false);

        if (SaveFile.file_1_string_data == null)
            SaveFile.file_1_string_data = PT2.save_file._NS_LoadData("file_1", false);

        if (SaveFile.file_2_string_data == null)
            SaveFile.file_2_string_data = PT2.save_file._NS_LoadData("file_2", false);

        if (SaveFile.file_3_string_data == null)
            SaveFile.file_3_string_data = PT2.save_file._NS_LoadData("file_3", false);

        // The font is applied to the prompt here and passed only to button 0's Init; the clones
        // get null.
        TMPro.TMP_FontAsset font = PT2.director.RetrieveFontAsset(false);

        info_text.font = font;

        // Initializing the menu choice buttons; the first four are the save files 1 to 4.
        // The first button is set up directly, the rest are copies of it.

        menu_choices[0].Init(0, null, SaveFile.file_0_string_data, font);
        // Every other button is a clone of button 0 and gets button 0's parent. Only ids 1-3
        // receive save data, and ids 4-18 get null data.
        for (int i = 1; i < menu_choices.Length; i++)
        {
            menu_choices[i] = Instantiate(menu_choices[0]);
            if (i == 1)
                menu_choices[i].Init(i, menu_choices[0].transform.parent, SaveFile.file_1_string_data, null);
            else if (i == 2)
                menu_choices[i].Init(i, menu_choices[0].transform.parent, SaveFile.file_2_string_data, null);
            else if (i == 3)
                menu_choices[i].Init(i, menu_choices[0].transform.parent, SaveFile.file_3_string_data, null);
            else
                menu_choices[i].Init(i, menu_choices[0].transform.parent, null, null);
        }

        _menu_choice_index = 0;  // The first file selected by default.
        // This is the centre of the item wheel in bg_art's local space.
        Vector3 bg_wheel_pos = new Vector3(-7.65f, -11.2f, 0f);

        // The loop places eight tiles on a circle of radius 3.1 around bg_wheel_pos. The angle is
        // -45*i+180, so tile 0 sits at 180 degrees, tile 2 at 90, tile 4 at 0 and tile 7 at -135.
        for (int i = 0; i < 8; i++)
        {
            _AT_array[i] = PT2.level_builder.animated_tile_prefab.Spawn();
            _AT_array[i].Set(-1, -1, 1, "ui_elements", 3005, Color.white, 1f, 0f, 1f, 1f, true, 1f);
            // The tiles go on the separate GUI layer while the menu is open; GameStart moves them
            // back to the lit object layer.
            _AT_array[i].gameObject.layer = GL.num_layer_SEPARATE_GUI;
            _AT_array[i]._transform.parent = bg_art.transform;
            _AT_array[i]._transform.localScale = new Vector3(1.25f, 1.25f, 1);
            _AT_array[i]._transform.localPosition = GL.M_GetPointOnCircle(bg_wheel_pos, 3.1f, -45f * i + 180);
        }
        _AT_array[8] = PT2.level_builder.animated_tile_prefab.Spawn();  // id 8 is the credits speed indicator
        _AT_array[8].Set(-1, -1, 1, "ui_elements", 3005, Color.white, 1f, 0f, 1f, 1f, true, 1f);
        _AT_array[8].gameObject.layer = GL.num_layer_SEPARATE_GUI;
        // The indicator is parented to the menu rather than to bg_art, so it stays put while the
        // background moves during the credits.
        _AT_array[8]._transform.parent = this.transform;
        _AT_array[8]._transform.localScale = new Vector3(1.5f, 1.5f, 1f);
        _AT_array[8]._transform.localPosition = new Vector3(18.5f, 9.5f, 0f);

        // Now we load in info for the credits and calculate where the credits should end up.
        // Let's start by putting the text there.

        credits_text.text = DB._LoadCreditsFile();
        // The text stays invisible until _STATE_Credits fades it in over the first 4% of progress.
        credits_text.alpha = 0;
        // The end point is the start y of 2, plus 8, plus 1.45 times the preferred height. For
        // example, a height of 100 gives an end y of 2 + 8 + 145 = 155.
        _credits_text_end_location = new Vector3(_credits_text_start_location.x, _credits_text_start_location.y + 8 + 1.45f * credits_text.preferredHeight, 0);


        PT2.save_file.ClearObjectCodes(true);
        PT2.save_file.XOC_Clear();
        PT2.sound_g.ForceStopOcarina();
        PT2.screen_covers.CancelHazeScreen();
        PT2.screen_covers.CancelBlackBars();
        PT2.director.CloseAllDialoguers();
        PT2.tv_hud.EnsureClearnessForOpening();
        PT2.screen_covers._DisableMenuGaleSprite();
        PT2.gale_interacter.NoInteractionsCurrently();
        // Entering the first state last means its entry actions run after all the clearing calls
        // above.
        _GoToState(STATE.DRATETRA_LOGO_1);
    }

    //                vvvvv
    // The GameStart() method is called once the fade to black of STATE.LOADING_SAVE finishes,
    // but I still thought it'd be best to throw the method up near the Initialize() method so we can better
    // see the loading sequence of work right away, without having to scroll down to the end of the script
    // to see the method, with just the "call" itself shown up here.

    public void GameStart()
    {
        // The loop covers all nine tiles, including the indicator. It returns them to the lit
        // object layer, detaches them from the menu and nulls the slots, so this instance cannot
        // use its tiles again.
        for (int i = 0; i < _AT_array.Length; i++)
        {
            _AT_array[i].gameObject.layer       = GL.num_layer_LIT_OBJECT;
            _AT_array[i]._transform.parent      = null;
            _AT_array[i]  = null;
        }
        PT2.menu.AvatarSetParent(null, new Vector3(27.8f, 1.3f, 0f));                                       // reset to hiding for this menu
        // Entering this menu messes with the Background Parallax Scroller's settings.
        // The cleanest solution is to just also make the Gale sprite one of the Background Parallax Scrollers.
        PT2.level_builder.parallax_scrollers[4].transform.parent        = PT2.level_builder.parallax_scrollers[0].transform.parent;
        PT2.level_builder.parallax_scrollers[4].transform.localPosition = Vector3.zero;
        PT2.level_builder.parallax_scrollers[4].transform.localScale    = PT2.level_builder.parallax_scrollers[0].transform.localScale;
        PT2.level_builder.parallax_scrollers[4].gameObject.layer        = GL.num_layer_DEFAULT;

        // This records the load time as four seconds before the current real time since startup.
        SaveFile.time_file_was_loaded = Time.realtimeSinceStartup - 4f;

        string save_string;

        // Indices 0-3 pick a cached slot string. Any other index falls back to SaveFile.settings
        // and forces the index to 4.
        if (SaveFile.save_file_index == 0)
            save_string = SaveFile.file_0_string_data;
        else if (SaveFile.save_file_index == 1)
            save_string = SaveFile.file_1_string_data;
        else if (SaveFile.save_file_index == 2)
            save_string = SaveFile.file_2_string_data;
        else if (SaveFile.save_file_index == 3)
            save_string = SaveFile.file_3_string_data;
        else
        {
            save_string = SaveFile.settings;
            SaveFile.save_file_index = 4;
        }

        // _NS_ProcessSaveDataString requires this flag to be set first, and the check below throws
        // if it is not.
        PT2.coming_from_opening_menu = true;

        if (!PT2.coming_from_opening_menu)
        {
            throw new Exception("This variable must be set to TRUE before we load the Save String!!");
        }

        // GameStart runs as the FadeToBlack callback registered in LOADING_SAVE, so the save
        // string is applied only once the screen is black.
        PT2.save_file._NS_ProcessSaveDataString(save_string, false);
    }
    /// <summary>
    /// This forbids pausing, hides the heart, stamina, tool and camera HUDs, and sets Gale's mode
    /// to disabled both for level load and immediately.
    /// </summary>
    public static void DisableGameplayElements()
    {
        PT2.director.SetAllowPause(false);
        PT2.hud_heart.OnScreen(false);
        PT2.hud_stamina.OnScreen(false);
        PT2.thing_wheel.ToolHudOnScreen(false);
        CamHudLogic.OnScreen(false);
        PT2.gale_script.SetGaleModeOnLevelLoad(GALE_MODE.DISABLED);
        PT2.gale_script.SendGaleCommand(GALE_CMD.SET_GALE_MODE, 0f);
    }
    /// <summary>
    /// This restores pausing and the same four HUD elements, but it leaves Gale's mode unchanged.
    /// </summary>
    public static void EnableGameplayElements()
    {
        PT2.director.SetAllowPause(true);
        PT2.hud_heart.OnScreen(true);
        PT2.hud_stamina.OnScreen(true);
        PT2.thing_wheel.ToolHudOnScreen(true);
        CamHudLogic.OnScreen(true);
    }

    //                    vvvvv
    // Used to actually affect the savefile on the disk, for the Erase and Copy operations (!!!)
    // (Though do note that instead of calling these directly, please instead call _GoToState(STATE.ERASE_3) or _GoToState(STATE.COPY_4))
    private void _PeformEraseOperation(int save_index_to_erase)
    {
        // Any index outside 0-3 returns before the cache, the disk or the button is touched.
        if (save_index_to_erase < 0 || save_index_to_erase > 3)
            return;
        
        // First we evaporate the save file string. If we don't set it to the new empty save string right here,
        // we get in some trouble by the time we go in again via the Initalize() method.
        
        string temp = PT2.save_file._NS_CreateEmptySaveString(false);


        if (save_index_to_erase == 0)
            SaveFile.file_0_string_data = temp;
        if (save_index_to_erase == 1)
            SaveFile.file_1_string_data = temp;
        if (save_index_to_erase == 2)
            SaveFile.file_2_string_data = temp;
        if (save_index_to_erase == 3)
            SaveFile.file_3_string_data = temp;

        // The key matches the names Initialize loads from, file_0 to file_3.
        string actual_save_slot = "file_" + save_index_to_erase;

        // The empty string is written to disk under that slot key, after the cache was already
        // updated.
        PT2.save_data_handler.save(temp, actual_save_slot);

        menu_choices[save_index_to_erase].SwapBoxSprite(false);
    }
    /// <summary>
    /// A source outside 0-3 returns before anything is written. The copy states pass only slot ids
    /// 0-3 for both source and destination, because COPY_1's map allows only 0-3 and 7, and 7 backs
    /// out.
    /// </summary>
    private void _PeformCopyOperation(int index_to_copy_from, int index_to_copy_to)
    {
        string temp;

        if (index_to_copy_from == 0)
            temp = SaveFile.file_0_string_data;
        else if (index_to_copy_from == 1)
            temp = SaveFile.file_1_string_data;
        else if (index_to_copy_from == 2)
            temp = SaveFile.file_2_string_data;
        else if (index_to_copy_from == 3)
            temp = SaveFile.file_3_string_data;
        else
            return;

        if (index_to_copy_to == 0)
            SaveFile.file_0_string_data = temp;
        else if (index_to_copy_to == 1)
            SaveFile.file_1_string_data = temp;
        else if (index_to_copy_to == 2)
            SaveFile.file_2_string_data = temp;
        else if (index_to_copy_to == 3)
            SaveFile.file_3_string_data = temp;

        // The copied string is written to disk under the destination's key.
        PT2.save_data_handler.save(temp, ("file_" + index_to_copy_to));

        // The destination box takes the source button's cleared_save_file flag, so both boxes show
        // the same box kind.
        menu_choices[index_to_copy_to].SwapBoxSprite(menu_choices[index_to_copy_from].cleared_save_file);
    }


    //                  vvvvv
    // The states of the Title script, and their associated methods below:
    private void _GoToState(STATE new_state)
    {
        _wait_time = 0.0f;
        _fx_timer = 0.0f;
        _credits_timer = 0.0f;
        switch (new_state)
        {
            case STATE.DRATETRA_LOGO_1:
                // Gale is placed at a fixed spot and the camera re-targets Gale before its config
                // is switched.
                PT2.gale_script.GetTransform().position = new Vector3(13.5f, 122.9f, 0f);
                PT2.camera_control.RefindGale();
                PT2.camera_control.SwitchCameraConfig(0, 0, true, -1);

                dratetra_logo.transform.localPosition = Vector3.zero;
                dratetra_logo.color = Color.white;
                // The background is snapped rather than tweened on the first screen.
                bg_art.localPosition   = _BG_ART_POSITIONS[0];

                // Plays the logo sound effect on channel 2, and remembers how long it lasts.
                _logo_sfx_duration  = PT2.sound_g.PlayGlobalUncommonSfx("company_sfx_logo", 1f, 1f, 2);

                // Only on first boot-up do we also play the logo duration sound on channel 4.
                if (_FIRST_BOOT_UP)
                    PT2.sound_g.PlayGlobalUncommonSfx("sfx_logo_duration", 1f, 1f, 4);

                StateFn             = _STATE_DrateTraLogo1;
                break;
            case STATE.DRATETRA_LOGO_2:
                _FIRST_BOOT_UP      = false;                // only do this junk once.
                PT2.camera_control.SwitchCameraConfig(0, 0, true, -1);
                PT2.gale_script.GetTransform().position = new Vector3(13.5f, 122.9f, 0f);
                // The avatar is parented to bg_art so it rides along with the background tweens.
                PT2.menu.AvatarSetParent(bg_art.transform, new Vector3(-16.8f, -11.1f, 0f));
                file_stats_text.transform.localPosition = new Vector3(-24.86f, -7.5f, 0f);

                StateFn             = _STATE_DrateTraLogo2;
                break;
            // GAME_TITLE_START is the first arrival from the logo and also fades the logo and
            // raises the music. GAME_TITLE is the return from file select via cancel and only
            // repositions the screen.
            case STATE.GAME_TITLE_START:
            case STATE.GAME_TITLE:
                _MoveGaleAndMainCamera(new Vector3(13.5f, 113f, 0f));
                info_text.transform.localPosition   = new Vector3(-16.69f, 16.2f, 0f);
                // ParseControlPrompts turns the translated text into the prompt shown for the
                // current controls.
                info_text.text                      = PT2.director.control.ParseControlPrompts(DB.TRANSLATE_map["OP_PRESS_A"]);

                // Fades out the logo, as we see the Game Title for the first time.
                if (new_state == STATE.GAME_TITLE_START)
                {
                    // This raises the title music, which Initialize started with vol=0.
                    PT2.sound_g.AdjustMusicVolume("title_screen", 1f, 10f, true, false);
                    LeanTween.alpha(dratetra_logo.gameObject, 0f, .3f).setEase(LeanTweenType.easeOutCubic).setUseEstimatedTime(true);
                }

                // Animates the BG art into place.
                LeanTween.moveLocal(bg_art.gameObject,          _BG_ART_POSITIONS[1], OpeningMenuLogic.MENU_TRANS_TIME).setEase(LeanTweenType.easeOutCubic).setUseEstimatedTime(true);
                StateFn             = _STATE_GameTile;
                break;
            case STATE.FILE_SELECT_1:
                _MoveGaleAndMainCamera(new Vector3(13.5f, 86f, 0f));
                info_text.transform.localPosition   = new Vector3(-16.69f, 12.33f, 0f);
                info_text.alpha                     = 1f;
                info_text.text                      = DB.TRANSLATE_map["OP_SELECT"];

                _ConfigureMenuChoices(STATE.FILE_SELECT_1);
                // The default focus is slot 0; callers returning from a sub-screen overwrite it
                // right after this call.
                _menu_choice_index = 0;

                LeanTween.moveLocal(bg_art.gameObject,          _BG_ART_POSITIONS[2], OpeningMenuLogic.MENU_TRANS_TIME).setEase(LeanTweenType.easeOutCubic).setUseEstimatedTime(true);
                StateFn             = _STATE_FileSelect;
                break;
            case STATE.FILE_SELECT_2:
                _MoveGaleAndMainCamera(new Vector3(13.5f, 66f, 0f));
                info_text.transform.localPosition   = new Vector3(-16.69f, -4.63f);
                info_text.alpha                     = 1f;
                info_text.text                      = DB.TRANSLATE_map["OP_FILE_CONFIRM"];

                // The highlighted slot is committed before the index is replaced by 8, which moves
                // focus onto Confirm.
                SaveFile.save_file_index            = _menu_choice_index;
                _ConfigureMenuChoices(STATE.FILE_SELECT_2);
                _menu_choice_index = 8;

                LeanTween.moveLocal(bg_art.gameObject,          _BG_ART_POSITIONS[3], OpeningMenuLogic.MENU_TRANS_TIME).setEase(LeanTweenType.easeOutCubic).setUseEstimatedTime(true);
                // _PopulateFileConfirmScreen reads SaveFile.save_file_index, so it must follow the
                // assignment above.
                _PopulateFileConfirmScreen();
                StateFn             = _STATE_FileConfirm;
                break;
            case STATE.CREDITS:
                _MoveGaleAndMainCamera(new Vector3(33.5f, 86f, 0f));
                // The background tweens to entry 4, and _STATE_Credits then interpolates it from
                // entry 4 to entry 5.
                LeanTween.moveLocal(bg_art.gameObject,          _BG_ART_POSITIONS[4], OpeningMenuLogic.MENU_TRANS_TIME).setEase(LeanTweenType.easeOutCubic).setUseEstimatedTime(true);
                StateFn             = _STATE_Credits;
                break;
            case STATE.OP_OPTIONS_SETTINGS:
                _MoveGaleAndMainCamera(new Vector3(-6.5f, 86f, 0f));
                LeanTween.moveLocal(bg_art.gameObject,          _BG_ART_POSITIONS[6], OpeningMenuLogic.MENU_TRANS_TIME).setEase(LeanTweenType.easeOutCubic).setUseEstimatedTime(true);
                // The director is handed this menu. It later comes back through DoThing, and
                // DoThing(4) or DesummonedOptions returns to file select.
                PT2.director.FROM_OP_MENU_summon(this);
                StateFn             = _STATE_ForceUpdateDirectorLoop;
                break;
            // There are no entry actions, and the handler is empty, so the menu stays idle until
            // DoThing moves it on.
            case STATE.CONTROLS_REBINDING:
                StateFn             = _STATE_ControlsRebinding;
                break;
            case STATE.CONTROLS_TRANSITION_OUT:
                StateFn             = _STATE_ForceUpdateDirectorLoop;
                break;
            // Focus starts on Go_Back (7), so an immediate confirm backs out without erasing
            // anything.
            case STATE.ERASE_1:
                info_text.text      = DB.TRANSLATE_map["OP_ERASE_1"];
                _ConfigureMenuChoices(STATE.ERASE_1);
                _menu_choice_index  = 7;
                StateFn = _STATE_Erase1;
                break;
            case STATE.ERASE_2:
                // The slot is shown 1-based, so slot 0 prints as 1.
                info_text.text      = string.Format(DB.TRANSLATE_map["OP_ERASE_2"], _menu_choice_to_EX + 1);
                _ConfigureMenuChoices(STATE.ERASE_2);
                _menu_choice_index  = 7;
                StateFn = _STATE_Erase2;
                break;
            case STATE.ERASE_3:
                info_text.text      = DB.TRANSLATE_map["OP_ERASE_3"];
                // The box text is animated to the intro label before the erase writes the empty
                // save string.
                menu_choices[_menu_choice_to_EX].AnimateSwapText((DB.TRANSLATE_map["cutscene_intro"] + Environment.NewLine + "<sprite=15>"));
                _PeformEraseOperation(_menu_choice_to_EX);
                StateFn = _STATE_Erase3;
                break;
            case STATE.LANGUAGE_1:
                info_text.text      = DB.TRANSLATE_map["OP_LANGUAGE_1"];
                _ConfigureMenuChoices(STATE.LANGUAGE_1);
                _menu_choice_index  = 11;
                StateFn = _STATE_Language1;
                break;
            case STATE.LANGUAGE_2:
                PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_advance", 1f, 1f, 2);
                // The fade lasts 0.75 seconds, and _STATE_Language2 waits 0.8 seconds before
                // rebuilding.
                PT2.tv_hud.FadeToBlack(null, .75f, false);
                StateFn = _STATE_Language2;
                break;
            case STATE.COPY_1:
                info_text.text      = DB.TRANSLATE_map["OP_COPY_1"];
                _ConfigureMenuChoices(STATE.COPY_1);
                _menu_choice_index  = 7;
                StateFn = _STATE_Copy1;
                break;
            case STATE.COPY_2:
                // There is no _ConfigureMenuChoices call here, so COPY_1's map stays in force and
                // focus remains on the source slot.
                info_text.text      = string.Format(DB.TRANSLATE_map["OP_COPY_2"], _menu_choice_to_EX + 1);
                StateFn = _STATE_Copy2;
                break;
            case STATE.COPY_3:
                // The prompt names both slots 1-based. For example, copying slot 0 to slot 2
                // prints 1 and 3.
                info_text.text      = string.Format(DB.TRANSLATE_map["OP_COPY_3A"], _menu_choice_to_EX + 1, _menu_choice_to_EX2 + 1) + Environment.NewLine + string.Format(DB.TRANSLATE_map["OP_COPY_3B"], _menu_choice_to_EX2 + 1);
                _ConfigureMenuChoices(STATE.COPY_3);
                _menu_choice_index  = 7;
                StateFn = _STATE_Copy3;
                break;
            case STATE.COPY_4:
                info_text.text      = DB.TRANSLATE_map["OP_COPY_4"];
                // The source box's visible text is copied to the destination before the save data
                // itself is copied.
                menu_choices[_menu_choice_to_EX2].AnimateSwapText(menu_choices[_menu_choice_to_EX]._text.text);
                _PeformCopyOperation(_menu_choice_to_EX, _menu_choice_to_EX2);
                StateFn = _STATE_Copy4;
                break;
            case STATE.LOADING_SAVE:
                PT2.sound_g.AdjustMusicVolume(null, 0f, .5f, false, true);
                // GameStart runs when this two-second fade finishes; the LOADING_SAVE handler does
                // nothing meanwhile.
                PT2.tv_hud.FadeToBlack(GameStart, 2f, false);
                // The director's reference to this menu is cleared as soon as loading starts.
                PT2.director.current_opening_menu = null;
                StateFn = _STATE_LoadingSave;
                break;
        }
    }

    /// <summary>
    /// On first boot the handler waits for channel 4 to stop. Otherwise it waits 0.25 seconds
    /// before moving on.
    /// </summary>
    private void _STATE_DrateTraLogo1()
    {
        if (_FIRST_BOOT_UP)             // On the first boot-up, we wait for the logo duration sound
        {                               // on channel 4 to finish.
            if (PT2.sound_g.GlobalAudioIsPlaying(4))
                return;

            _GoToState(STATE.DRATETRA_LOGO_2);
        }
        else
        {
            if (_wait_time < .25f)      // otherwise, wait for 1/4 of a second only, before...
                return;

            _GoToState(STATE.DRATETRA_LOGO_2);
        }
    }

    private void _STATE_DrateTraLogo2()
    {
        // The logo state ends when _wait_time passes the duration PlayGlobalUncommonSfx returned,
        // or when confirm is pressed. Channel 2 is stopped so a skipped logo sound does not play
        // over the title.
        if (_wait_time > _logo_sfx_duration || PT2.director.control.CONFIRM_PRESSED)     // wait for the logo sound to finish, or a skip
        {
            PT2.sound_g.StopGlobalSfx(2);
            _GoToState(STATE.GAME_TITLE_START);
            return;
        }
    }
    
    /// <summary>
    /// Every half second the prompt toggles between alpha 0 and alpha 1. When it reappears, its
    /// text is parsed again.
    /// </summary>
    private void _STATE_GameTile()
    {
        _fx_timer += Time.deltaTime;
        // the prompt toggles on or off every half second
        if (_fx_timer > .5f)
        {
            if (info_text.alpha > 0.5f)
                info_text.alpha = 0f;
            else
            {
                info_text.text = PT2.director.control.ParseControlPrompts(DB.TRANSLATE_map["OP_PRESS_A"]);
                info_text.alpha = 1f;
            }
            _fx_timer = 0;
        }

        if (_wait_time > OpeningMenuLogic.MENU_TRANS_TIME && PT2.director.control.CONFIRM_PRESSED)     // wait for Gale to fully finish moving
        {
            PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_advance", 1f, 1f, 2);
            _GoToState(STATE.FILE_SELECT_1);
            return;
        }
    }
    /// <summary>
    /// The handler reads no input while _wait_time is negative, which happens only after a language
    /// change sets it to -1.
    /// </summary>
    private void _STATE_FileSelect()
    {
        // With _wait_time at -1 it takes about one second of frames for this check to pass again.
        if (_wait_time < 0)
            return;

        // A move and a confirm in the same frame act on the moved-to index, because navigation
        // runs before the confirm check.
        _DetectAndRenderMenuSelection(true);
        if (PT2.director.control.CONFIRM_PRESSED)
        {
            PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_advance", 1f, 1f, 2);
            // Choice ids 0-3, the save slots, fall through to the confirm screen; every other
            // selectable id is listed here.
            if (_menu_choice_index == 4)
                _GoToState(STATE.COPY_1);
            else if (_menu_choice_index == 5)
                _GoToState(STATE.ERASE_1);
            else if (_menu_choice_index == 6)
                _GoToState(STATE.CREDITS);
            else if (_menu_choice_index == 9)
                _GoToState(STATE.OP_OPTIONS_SETTINGS);
            else if (_menu_choice_index == 10)
                _GoToState(STATE.LANGUAGE_1);
            else
                _GoToState(STATE.FILE_SELECT_2);
            return;
        }

        if (PT2.director.control.CANCEL_PRESSED)
        {
            PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_back", 1f, 1f, 2);
            _GoToState(STATE.GAME_TITLE);
            return;
        }
    }
    private void _STATE_FileConfirm()
    {
        _DetectAndRenderMenuSelection(true);
        // Confirm on Go_Back or any cancel returns. The index is set back to the slot after
        // _GoToState has reset it to 0.
        if ((PT2.director.control.CONFIRM_PRESSED && _menu_choice_index == 7 || PT2.director.control.CANCEL_PRESSED))       // go back
        {
            PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_back", 1f, 1f, 2);
            _GoToState(STATE.FILE_SELECT_1);
            _menu_choice_index = SaveFile.save_file_index;
            return;
        }
        // This is reached only by confirming on 8, because FILE_SELECT_2's map makes only choices
        // 7 and 8 selectable.
        if (PT2.director.control.CONFIRM_PRESSED)        // GO!!!
        {
            PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_start", 1f, 1f, 2);
            _GoToState(STATE.LOADING_SAVE);
            return;
        }

    }
    /// <summary>
    /// The ERASE_1 map allows only slots 0-3 and Go_Back, so any confirm that is not on 7 picks a
    /// slot to erase.
    /// </summary>
    private void _STATE_Erase1()
    {
        _DetectAndRenderMenuSelection(true);
        if (PT2.director.control.CONFIRM_PRESSED)
        {
            if (_menu_choice_index == 7)            // go back
            {
                PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_back", 1f, 1f, 2);
                _GoToState(STATE.FILE_SELECT_1);
                // Backing out puts focus on Erase (5), which it had before.
                _menu_choice_index = 5;
                return;
            }
            else
            {
                _menu_choice_to_EX = _menu_choice_index;
                PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_advance", 1f, 1f, 2);
                _GoToState(STATE.ERASE_2);
                return;
            }
        }
        else if (PT2.director.control.CANCEL_PRESSED)           // go back
        {
            PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_back", 1f, 1f, 2);
            _GoToState(STATE.FILE_SELECT_1);
            _menu_choice_index = 5;
            return;
        }
    }
    private void _STATE_Erase2()
    {
        _DetectAndRenderMenuSelection(true);
        // _DetectAndRenderMenuSelection highlights only the focused choice, so the chosen slot is
        // lit again after it on every frame.
        menu_choices[_menu_choice_to_EX].Highlight(true);
        // Only confirm on 8 erases. A confirm on 7, or any cancel, backs out without writing.
        if (PT2.director.control.CONFIRM_PRESSED && _menu_choice_index == 8)    // make happen
        {
            PT2.sound_g.PlayGlobalCommonSfx(24, 1f, 1f, 2);
            _GoToState(STATE.ERASE_3);
            return;
        }
        else if (PT2.director.control.CONFIRM_PRESSED || PT2.director.control.CANCEL_PRESSED)  // go back
        {
            PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_back", 1f, 1f, 2);
            _GoToState(STATE.FILE_SELECT_1);
            _menu_choice_index = 5;
            return;
        }
    }
    /// <summary>
    /// The highlights are held for two seconds, with Confirm lit and Go_Back unlit. The handler
    /// then returns to file select with focus on slot 0, as FILE_SELECT_1's entry sets it.
    /// </summary>
    private void _STATE_Erase3()
    {
        menu_choices[_menu_choice_to_EX].Highlight(true);
        menu_choices[8].Highlight(true);
        menu_choices[7].Highlight(false);
        if (_wait_time > 2f)
        {
            _GoToState(STATE.FILE_SELECT_1);
            return;
        }
    }
    /// <summary>
    /// Choice ids 11-18 each set DB.GAME_LANGUAGE to a fixed name, and LANGUAGE_2 applies the
    /// change behind a fade.
    /// </summary>
    private void _STATE_Language1()
    {
        _DetectAndRenderMenuSelection(true);
        // The flag lets a confirm on Go_Back share the cancel path below.
        bool chosen_back = false;
        if (PT2.director.control.CONFIRM_PRESSED)
        {
            if (_menu_choice_index == 7) // go back
            {
                chosen_back = true;
            }
            else if (_menu_choice_index == 11)
            {
                DB.GAME_LANGUAGE = "ENGLISH";
                _GoToState(STATE.LANGUAGE_2);
                return;
            }
            else if (_menu_choice_index == 12)
            {
                DB.GAME_LANGUAGE = "FRENCH";
                _GoToState(STATE.LANGUAGE_2);
                return;
            }
            else if (_menu_choice_index == 13)
            {
                DB.GAME_LANGUAGE = "RUSSIAN";
                _GoToState(STATE.LANGUAGE_2);
                return;
            }
            else if (_menu_choice_index == 14)
            {
                DB.GAME_LANGUAGE = "SPANISH";
                _GoToState(STATE.LANGUAGE_2);
                return;
            }
            else if (_menu_choice_index == 15)
            {
                DB.GAME_LANGUAGE = "PORTUGUESE";
                _GoToState(STATE.LANGUAGE_2);
                return;
            }
            else if (_menu_choice_index == 16)
            {
                DB.GAME_LANGUAGE = "GERMAN";
                _GoToState(STATE.LANGUAGE_2);
                return;
            }
            else if (_menu_choice_index == 17)
            {
                DB.GAME_LANGUAGE = "JAPANESE";
                _GoToState(STATE.LANGUAGE_2);
                return;
            }
            else if (_menu_choice_index == 18)
            {
                DB.GAME_LANGUAGE = "CHINESE";
                _GoToState(STATE.LANGUAGE_2);
                return;
            }
        }
        // Returning puts focus back on Language (10).
        if (chosen_back || PT2.director.control.CANCEL_PRESSED)           // go back
        {
            PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_back", 1f, 1f, 2);
            _GoToState(STATE.FILE_SELECT_1);
            _menu_choice_index = 10;
            return;
        }
    }
    private void _STATE_Language2()
    {
        // The wait of 0.8 seconds outlasts the 0.75-second fade to black started on entry, so the
        // rebuild happens while the screen is dark.
        if (_wait_time < 0.8f)
            return;
        
        // The language and its font parameters change before FILE_SELECT_1's entry reads the
        // translated prompt.
        PT2.director.ChangeLang();
        PT2.director.SetFontAssociatedParameters();
        _GoToState(STATE.FILE_SELECT_1);
        // This is set after _GoToState has zeroed it, so file select ignores input for about one
        // second while the screen fades back in.
        _wait_time = -1f;
        _menu_choice_index = 0;
        PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_advance", 1f, 1f, 2);
        PT2.tv_hud.FadeToClear(1f, null);
        return;
    }
    /// <summary>
    /// This mirrors _STATE_Erase1, but backing out puts focus on Copy (4).
    /// </summary>
    private void _STATE_Copy1()
    {
        _DetectAndRenderMenuSelection(true);
        if (PT2.director.control.CONFIRM_PRESSED)
        {
            if (_menu_choice_index == 7)            // go back
            {
                PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_back", 1f, 1f, 2);
                _GoToState(STATE.FILE_SELECT_1);
                _menu_choice_index = 4;
                return;
            }
            else
            {
                _menu_choice_to_EX = _menu_choice_index;
                PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_advance", 1f, 1f, 2);
                _GoToState(STATE.COPY_2);
                return;
            }
        }
        else if (PT2.director.control.CANCEL_PRESSED)           // go back
        {
            PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_back", 1f, 1f, 2);
            _GoToState(STATE.FILE_SELECT_1);
            _menu_choice_index = 4;
            return;
        }
    }
    private void _STATE_Copy2()    
    {
        _DetectAndRenderMenuSelection(true);
        menu_choices[_menu_choice_to_EX].Highlight(true);
        // When focus lands on the source slot, the same frame's input is applied again without
        // sound, so the move continues one step past the source. For example, with source 1,
        // pressing down from 0 reaches 2.
        if (_menu_choice_index == _menu_choice_to_EX)
            _DetectAndRenderMenuSelection(false);
        if (PT2.director.control.CONFIRM_PRESSED)
        {
            if (_menu_choice_index == 7)            // go back
            {
                PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_back", 1f, 1f, 2);
                _GoToState(STATE.FILE_SELECT_1);
                _menu_choice_index = 4;
                return;
            }
            else if (_menu_choice_index == _menu_choice_to_EX)
            {
               return;
            }
            else
            {
                PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_advance", 1f, 1f, 2);
                _menu_choice_to_EX2 = _menu_choice_index;
                _GoToState(STATE.COPY_3);
                return;
            }
        }
        else if (PT2.director.control.CANCEL_PRESSED)           // go back
        {
            PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_back", 1f, 1f, 2);
            _GoToState(STATE.FILE_SELECT_1);
            _menu_choice_index = 4;
            return;
        }
    }
    private void _STATE_Copy3()
    {
        // Both slots stay lit, and COPY_3's map lets focus move only between Go_Back and Confirm.
        menu_choices[_menu_choice_to_EX].Highlight(true);
        menu_choices[_menu_choice_to_EX2].Highlight(true);
        _DetectAndRenderMenuSelection(true);
        // Only confirm on 8 copies. A confirm on 7, or any cancel, backs out without writing.
        if (PT2.director.control.CONFIRM_PRESSED && _menu_choice_index == 8)    // make happen
        {
            PT2.sound_g.PlayGlobalCommonSfx(145, 1f, 1f, 2);
            _GoToState(STATE.COPY_4);
            return;
        }
        else if (PT2.director.control.CONFIRM_PRESSED || PT2.director.control.CANCEL_PRESSED)  // go back
        {
            PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_back", 1f, 1f, 2);
            _GoToState(STATE.FILE_SELECT_1);
            _menu_choice_index = 4;
            return;
        }
    }
    /// <summary>
    /// This holds the highlights for two seconds, like _STATE_Erase3, then returns to file select.
    /// </summary>
    private void _STATE_Copy4()
    {
        menu_choices[_menu_choice_to_EX].Highlight(true);
        menu_choices[_menu_choice_to_EX2].Highlight(true);
        menu_choices[8].Highlight(true);
        menu_choices[7].Highlight(false);
        if (_wait_time > 2f)
        {
            _GoToState(STATE.FILE_SELECT_1);
            return;
        }
    }
    /// <summary>
    /// This runs when the options screen closes, called directly or through DoThing(4). It returns
    /// to file select with focus on Options (9).
    /// </summary>
    public void DesummonedOptions()
    {
        _GoToState(STATE.FILE_SELECT_1);
        _menu_choice_index = 9;
    }

    /// <summary>
    /// Progress is _credits_timer divided by a cap derived from the scroll distance. That one
    /// fraction drives Gale, the background, the fade and the text position, and leaving either end
    /// of the 0 to 1 range returns to file select.
    /// </summary>
    private void _STATE_Credits()
    {
        // This blocks input until the camera tween into the credits has finished.
        if (_wait_time < MENU_TRANS_TIME)
            return;

        // Holding both buttons freezes the scroll by returning before the timer advances, and the
        // indicator shows tile 40.
        if (PT2.director.control.DEPREC_confirm_held_ultra() && PT2.director.control.DEPREC_cancel_held_ultra())
        {
            _AT_array[8].sprite.sprite = PT2.sprite_lib.p1_tiles[40];
            return;
        }

        float delta = Time.deltaTime;
        if (PT2.director.control.DEPREC_confirm_held_ultra())
        {
            // Holding confirm speeds up at 20 per second up to a cap of 20. A negative speed is
            // first snapped to 0, so reversing direction takes effect immediately.
            _fx_timer += 20f * delta;
            if (_fx_timer < 0)
                _fx_timer = 0;
            if (_fx_timer > 20)
                _fx_timer = 20;
            _AT_array[8].sprite.sprite = PT2.sprite_lib.p1_tiles[39];
            _AT_array[8]._transform.localScale = Vector3.one;
        }
        else if (PT2.director.control.DEPREC_cancel_held_ultra())
        {
            // Holding cancel mirrors the confirm branch down to -20, and the indicator sprite is
            // flipped to point backwards.
            _fx_timer -= 20f * delta;
            if (_fx_timer > 0)
                _fx_timer = 0;
            if (_fx_timer < -20)
                _fx_timer = -20;
            _AT_array[8].sprite.sprite = PT2.sprite_lib.p1_tiles[39];
            _AT_array[8]._transform.localScale = GL.flipped_x;
        }
        else
        {
            // With no button held, the speed moves a tenth of its distance from 1 each frame. From
            // 20 it goes to 18.1 and then 16.39.
            _fx_timer = Mathf.MoveTowards(_fx_timer, 1, Mathf.Abs(_fx_timer - 1) / 10f);
            _AT_array[8].sprite.sprite = PT2.sprite_lib.all_item_sprites[0];
        }

        _credits_timer += _fx_timer * delta;
        // The cap is 0.7 times the scroll distance. With a height of 100 the distance is 153 and
        // the cap is 107.1, so at speed 1 the credits take about 107 seconds.
        float credits_visual_timer_cap = Mathf.Abs(_credits_text_end_location.y - _credits_text_start_location.y) * 0.7f;
        float credits_percent_done = _credits_timer / credits_visual_timer_cap;
        // The text fades in over the first 4% of progress; for example, 2% gives an alpha of 0.5.
        float credits_font_percent_done = credits_percent_done / 0.04f;

        if (credits_font_percent_done > 1) credits_font_percent_done = 1;

        if (credits_text.alpha != credits_font_percent_done)
        {
            credits_text.alpha = credits_font_percent_done;
        }

        // The credits end when progress runs past the end, falls below 0 by reversing, or when
        // select or start is pressed.
        if (((credits_percent_done > 1 || credits_percent_done < 0)) || PT2.director.control.SELECT_PRESSED || PT2.director.control.START_PRESSED)
        {
            // Skipping with select or start snaps the text back to its start. Finishing naturally
            // plays the advance sound, and reversing out plays the back sound.
            if (PT2.director.control.SELECT_PRESSED || PT2.director.control.START_PRESSED)
                credits_text.transform.localPosition = _credits_text_start_location;
            else
                PT2.sound_g.PlayGlobalUncommonSfx(credits_percent_done > 1 ? "intro_menu_advance" : "intro_menu_back", 1f, 1f, 2);
            _AT_array[8].sprite.sprite = PT2.sprite_lib.all_item_sprites[0];
            credits_text.alpha = 0;
            _GoToState(STATE.FILE_SELECT_1);
            _menu_choice_index = 6;
            return;
        }

        // Gale moves from x 33.5 to 175 over the whole progress range, and the background moves
        // between its two credits positions.
        PT2.gale_script.GetTransform().position = Vector3.Lerp(new Vector3(33.5f, 86f, 0f), new Vector3(175f, 86f, 0f), credits_percent_done);
        bg_art.localPosition = Vector3.Lerp(_BG_ART_POSITIONS[4], _BG_ART_POSITIONS[5], credits_percent_done);
        // The text scroll uses only the progress after the fade: 0.04 to 1 is rescaled to 0 to 1,
        // so 0.52 becomes 0.5.
        if (credits_percent_done < 0.04f)
        {
            credits_percent_done = 0;
        }
        else
        {
            credits_percent_done = (credits_percent_done - 0.04f) / (0.96f);
        }
        credits_text.transform.localPosition = Vector3.Lerp(_credits_text_start_location, _credits_text_end_location, credits_percent_done);
    }
    /// <summary>
    /// This is left empty because the FadeToBlack callback, GameStart, takes over once the fade
    /// ends.
    /// </summary>
    private void _STATE_LoadingSave()
    {

    }
    /// <summary>
    /// This tweens Gale's game object over MENU_TRANS_TIME with the same ease and estimated-time
    /// setting as the background tweens.
    /// </summary>
    private void _MoveGaleAndMainCamera(Vector3 new_location)
    {
        LeanTween.move
        (
            PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ),
            new_location,
            OpeningMenuLogic.MENU_TRANS_TIME
        ).setEase(LeanTweenType.easeOutCubic).setUseEstimatedTime(true);
    }

    /// <summary>
    /// Each screen must call this before its _MoveMapAllow calls; otherwise links and selectable
    /// flags from the previous screen would remain.
    /// </summary>
    private void _ClearMoveMap()
    {
        for (int i = 0; i < _menu_move_array.Length; i++)
            _menu_move_array[i] = -1;
        for (int i = 0; i < _menu_choice_selectable_arr.Length; i++)
            _menu_choice_selectable_arr[i] = false;
    }
    /// <summary>
    /// This writes the four neighbours of one choice and marks it selectable. For example,
    /// menu_index 4 fills entries 16 to 19.
    /// </summary>
    private void _MoveMapAllow(int menu_index, int where_up_leads, int where_down_leads, int where_left_leads, int where_right_leads)
    {
        _menu_move_array[(4 * menu_index)    ] = where_up_leads;
        _menu_move_array[(4 * menu_index) + 1] = where_down_leads;
        _menu_move_array[(4 * menu_index) + 2] = where_left_leads;
        _menu_move_array[(4 * menu_index) + 3] = where_right_leads;
        _menu_choice_selectable_arr[menu_index] = true;
    }
    /// <summary>
    /// Every choice not marked selectable is told to disappear. Selectable choices are not touched
    /// here.
    /// </summary>
    private void _DisappearUnavailableMenuChoices(bool instantly = false)
    {
        for (int i = 0; i < _menu_choice_selectable_arr.Length; i++)
        {
            if (!_menu_choice_selectable_arr[i])
            {
                menu_choices[i].Disappear(instantly);
            }
        }
    }
    /// <summary>
    /// COPY_2 has no case, so it keeps COPY_1's map. COPY_3 and ERASE_2 mark the chosen slots
    /// selectable but with no moves, so they stay shown while focus cannot reach them.
    /// </summary>
    private void _ConfigureMenuChoices(STATE curr_menu)
    {
        switch (curr_menu)
        {
            case STATE.FILE_SELECT_1:
                _ClearMoveMap();
                // Up from File 1 and down from File 4 both reach Copy. Every bottom-row choice
                // goes up to File 4 and down to File 1, and left and right cycle through 4, 5, 9,
                // 6 and 10.
                _MoveMapAllow(0, 4, 1, -1, -1);     // 0, File 1         -> (4, Copy),       (1, File 2)
                _MoveMapAllow(1, 0, 2, -1, -1);     // 1, File 2         -> (0, File 1),     (2, File 3)
                _MoveMapAllow(2, 1, 3, -1, -1);     // 2, File 3         -> (1, File 2),     (3, File 4)
                _MoveMapAllow(3, 2, 4, -1, -1);     // 3, File 4         -> (2, File 3),     (4, Copy)
                _MoveMapAllow(4, 3, 0, 10, 5);     // 4, Copy           -> (3, File 4),     (0, File 1),   (10, Language), (5, Erase)
                _MoveMapAllow(5, 3, 0, 4, 9);       // 5, Erase          -> (3, File 4),     (0, File 1),   (4, Copy), (9, Options)
                _MoveMapAllow(9, 3, 0, 5, 6);       // 9, Options        -> (3, File 4),     (0, File 1),   (5, Erase), (6, Credits)
                _MoveMapAllow(6, 3, 0, 9, 10);      // 6, Credits        -> (3, File 4),     (0, File 1),   (9, Options), (10, Language)
                _MoveMapAllow(10, 3, 0, 6, 4);      // 10, Language      -> (3, File 4),     (0, File 1),   (6, Credits), (4, Copy)

                _DisappearUnavailableMenuChoices(false);

                // Positions the Go_Back and Confirm buttons for this screen.
                menu_choices[7].transform.localPosition = new Vector3(-19.066f, -0.185f, 0f);
                menu_choices[8].transform.localPosition = new Vector3(-14.062f, -0.185f, 0f);
                break;
            case STATE.FILE_SELECT_2:
                _ClearMoveMap();
                // Left and right both toggle focus between Go_Back and Confirm; up and down do
                // nothing.
                _MoveMapAllow(7, -1, -1, 8, 8); // 7, Go_Back   ->    8
                _MoveMapAllow(8, -1, -1, 7, 7); // 8, Confirm   ->    7

                // Positions the Go_Back and Confirm buttons for this screen.
                menu_choices[7].transform.localPosition = new Vector3(-19.066f, -17.188f, 0f);
                menu_choices[8].transform.localPosition = new Vector3(-14.062f, -17.188f, 0f);
                break;
            case STATE.LANGUAGE_1:
                _ClearMoveMap();
                // The map forms two vertical loops: 7, 11, 12, 13, 14 and 15, 16, 17, 18. Left and
                // right jump between the columns in pairs 11-17, 12-18, 13-15 and 14-16, and
                // Go_Back has no sideways move.
                _MoveMapAllow(7, 14, 11, -1, -1);   // 7, Go_Back     ->    (14, SPANISH), (11, ENGLISH)
                _MoveMapAllow(11, 7, 12, 17, 17); // 11, ENGLISH    ->    (7, Go_Back), (12, FRENCH), (17, JAPANESE)
                _MoveMapAllow(12, 11, 13, 18, 18); // 12, FRENCH     ->    (11, ENGLISH), (13, RUSSIAN), (18, CHINESE)
                _MoveMapAllow(13, 12, 14, 15, 15); // 13, RUSSIAN    ->    (12, FRENCH), (14, SPANISH), (15, PORTUGUESE)
                _MoveMapAllow(14, 13, 7, 16, 16); // 14, SPANISH    ->    (13, RUSSIAN), (7, Go_Back), (16, GERMAN)
                _MoveMapAllow(15, 18, 16, 13, 13); // 15, PORTUGUESE ->    (18, CHINESE), (16, GERMAN), (13, RUSSIAN)
                _MoveMapAllow(16, 15, 17, 14, 14); // 16, GERMAN     ->    (15, PORTUGUESE), (17, JAPANESE), (14, SPANISH)
                _MoveMapAllow(17, 16, 18, 11, 11); // 17, JAPANESE   ->    (16, GERMAN), (18, CHINESE), (11, ENGLISH)
                _MoveMapAllow(18, 17, 15, 12, 12); // 18, CHINESE    ->    (17, JAPANESE), (15, PORTUGUESE), (12, FRENCH)
                _DisappearUnavailableMenuChoices(false);
                break;
            case STATE.COPY_1:
                _ClearMoveMap();
                _MoveMapAllow(0, 7, 1, -1, -1);     // 0, File 1         -> (7, Go_Back), (1, File 2)
                _MoveMapAllow(1, 0, 2, -1, -1);     // 1, File 2         -> (0, File 1),  (2, File 3)
                _MoveMapAllow(2, 1, 3, -1, -1);     // 2, File 3         -> (1, File 2),  (3, File 4)
                _MoveMapAllow(3, 2, 7, -1, -1);     // 3, File 4         -> (2, File 3),  (7, Go_Back)
                _MoveMapAllow(7, 3, 0, -1, -1);     // 7, Go_Back        -> (3, File 4),  (0, File 1)

                _DisappearUnavailableMenuChoices(false);
                break;
            case STATE.COPY_3:
                _ClearMoveMap();
                _MoveMapAllow(7, -1, -1, 8, 8); // 7, Go_Back   ->    8
                _MoveMapAllow(8, -1, -1, 7, 7); // 8, Confirm   ->    7

                // file choice 1
                _MoveMapAllow(_menu_choice_to_EX, -1, -1, -1, -1);
                // file choice 2
                _MoveMapAllow(_menu_choice_to_EX2, -1, -1, -1, -1);

                _DisappearUnavailableMenuChoices(false);
                break;
            case STATE.ERASE_1:     // exactly the same
                _ClearMoveMap();
                _MoveMapAllow(0, 7, 1, -1, -1);     // 0, File 1         -> (7, Go_Back), (1, File 2)
                _MoveMapAllow(1, 0, 2, -1, -1);     // 1, File 2         -> (0, File 1),  (2, File 3)
                _MoveMapAllow(2, 1, 3, -1, -1);     // 2, File 3         -> (1, File 2),  (3, File 4)
                _MoveMapAllow(3, 2, 7, -1, -1);     // 3, File 4         -> (2, File 3),  (7, Go_Back)
                _MoveMapAllow(7, 3, 0, -1, -1);     // 7, Go_Back        -> (3, File 4),  (0, File 1)

                _DisappearUnavailableMenuChoices(false);
                break;
            case STATE.ERASE_2:
                _ClearMoveMap();
                _MoveMapAllow(7, -1, -1, 8, 8); // 7, Go_Back   ->    8
                _MoveMapAllow(8, -1, -1, 7, 7); // 8, Confirm   ->    7

                // file choice
                _MoveMapAllow(_menu_choice_to_EX, -1, -1, -1, -1);

                _DisappearUnavailableMenuChoices(false);
                break;
        }
    }

    //                vvv
    // Movelist: up & down & left & right
    // This method DETECTS an input, then sends it out the door. Determining of what actually MOVES due to the input is handled in here.
    private void _DetectAndRenderMenuSelection(bool play_sfx = true)
    {
        for (int i = 0; i < menu_choices.Length; i++)    // sweep all menu options, and decide on their selection state
        {
            if (_menu_choice_selectable_arr[i])
              menu_choices[i].Highlight(i == _menu_choice_index);
        }

            // if using neither D-pad nor joystick(s), EXIT NOW >:(
            if (!PT2.director.control.PULSE_HAS_INPUT && !PT2.director.control.DPAD_HAS_INPUT)
              return;

            int new_index = -1;
            // When several directions are set at once, up wins over down, down over left, and left
            // over right.
            if (PT2.director.control.DPAD_U_PRESSED || PT2.director.control.PULSE_UP)
            {
               new_index = _menu_move_array[(4 * _menu_choice_index)];       // index 0
            }
            else if (PT2.director.control.DPAD_D_PRESSED || PT2.director.control.PULSE_DOWN)
            {
               new_index = _menu_move_array[(4 * _menu_choice_index) + 1];   // index 1
            }
            else if (PT2.director.control.DPAD_L_PRESSED || PT2.director.control.PULSE_LEFT)
            {
               new_index = _menu_move_array[(4 * _menu_choice_index) + 2];   // index 2
            }
            else if (PT2.director.control.DPAD_R_PRESSED || PT2.director.control.PULSE_RIGHT)
            {
               new_index = _menu_move_array[(4 * _menu_choice_index) + 3];   // index 3
            }

            if(new_index == -1)     // -1 means there is no place to move where the user pressed their input direction.
              return;

            // Only inform the player that something interactive (ie) relevant to them happened if they
            // actually succeed in trying to change their selection.
            if (play_sfx)
                PT2.sound_g.PlayGlobalCommonSfx(124, 1f, GL.M_RandomPitch(1f, 0.1f), 0);

            _menu_choice_index = new_index; // else give them the new selection.
    }

    /// <summary>
    /// This reads the slot string for SaveFile.save_file_index, and any value other than 0-2 reads
    /// slot 3.
    /// </summary>
    private void _PopulateFileConfirmScreen()
    {
        string save_string;

        if (SaveFile.save_file_index == 0)
            save_string = SaveFile.file_0_string_data;
        else if (SaveFile.save_file_index == 1)
            save_string = SaveFile.file_1_string_data;
        else if (SaveFile.save_file_index == 2)
            save_string = SaveFile.file_2_string_data;
        else
            save_string = SaveFile.file_3_string_data;

        // The string is split into comma-separated fields, and fixed positions below pick out
        // items, palettes and stats.
        string[] save_fields = save_string.Split(',');

        // The eight items shown around the wheel.
        for (int i = 0; i < 8; i++)
        {
            // Fields 213 to 220 hold the item ids shown on the eight wheel tiles.
            int item_id = int.Parse(save_fields[i + 213]);
            _AT_array[i].sprite.sprite = PT2.sprite_lib.all_item_sprites[DB.ITEM_DEFS[item_id].graphic_id];
        }

        PT2.gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.BAT,   int.Parse(save_fields[8]),  false);
        PT2.gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.ARMOR, int.Parse(save_fields[7]),  false);
        PT2.gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.HAIR,  int.Parse(save_fields[15]), false);

        // Each stat becomes a percentage of a fixed maximum (55, 33 or 111), rounded and capped at
        // 100. For example, 27.5 in field 3 gives 50. Invariant culture keeps '.' as the decimal
        // separator whatever the system locale is.
        int first_stat_percent  = Mathf.RoundToInt(float.Parse(save_fields[3], CultureInfo.InvariantCulture) / 55f  * 100f);
        int second_stat_percent = Mathf.RoundToInt(float.Parse(save_fields[4], CultureInfo.InvariantCulture) / 33f  * 100f);
        int third_stat_percent  = Mathf.RoundToInt(float.Parse(save_fields[9], CultureInfo.InvariantCulture) / 111f * 100f);

        if (first_stat_percent > 100)
            first_stat_percent = 100;
        if (second_stat_percent > 100)
            second_stat_percent = 100;
        if (third_stat_percent > 100)
            third_stat_percent = 100;

        // Field 11 is shown unchanged on the fourth line, below the three percentages.
        file_stats_text.text = string.Format("{0}%\n\n{1}%\n\n{2}%\n\n{3}", first_stat_percent, second_stat_percent, third_stat_percent, save_fields[11]);
    }
    /// <summary>
    /// While the director's options are open, this menu's Update drives them through this call.
    /// </summary>
    private void _STATE_ForceUpdateDirectorLoop()
    {
        PT2.director.FROM_OP_MENU_update();
    }
    private void _STATE_ControlsRebinding()
    {

    }
    /// <summary>
    /// A value of 0 re-enters options, 1 starts rebinding, 2 and 3 both go to the transition out,
    /// and 4 closes options; any other value is ignored.
    /// </summary>
    public void DoThing(int thing)
    {
        if (thing == 0)
            _GoToState(STATE.OP_OPTIONS_SETTINGS);
        else if (thing == 1)
            _GoToState(STATE.CONTROLS_REBINDING);
        else if (thing == 2)
            _GoToState(STATE.CONTROLS_TRANSITION_OUT);
        else if (thing == 3)
            _GoToState(STATE.CONTROLS_TRANSITION_OUT);
        else if (thing == 4)
            DesummonedOptions();
    }

    // ALWAYS CALL THIS UPDATE MESSAGE, EVEN WHEN OTHERWISE AWAITING THE DIRECTOR TO PROVIDE CONTROL FOR US

    private void Update()
    {
        // We are just incrementing our _wait_time in the main loop and that's it.
        // And of course the update-method for the state we're in...
        _wait_time += Time.deltaTime;

        // StateFn must be set before the first Update; Initialize() sets it by entering
        // DRATETRA_LOGO_1.
        StateFn.Invoke();
    }
}
