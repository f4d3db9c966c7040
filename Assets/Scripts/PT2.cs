/*
 * A static hub that holds references to the scene's core systems and HUD pieces, runs level
 * transitions behind a fade, and interprets game instruction strings (GIS). Initialize must run
 * first: it fills the static references by looking up named scene objects and their components,
 * and the loading and GIS handler code dereferences those fields with no null checks. LoadLevel
 * stores the pending room and camera pan in private static fields and starts a fade;
 * _LoadLevelCallback later reads them back to open the room and restore the view.
 * GIS_ProcessInstructions splits an instruction string into pipe-separated commands and dispatches
 * each one on its first comma field to a handler. The handlers use the GIS_Parse helpers to turn
 * text arguments into ints, floats, vectors and colors before calling the referenced systems.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;


/*
 	PT2 is a Static class (cannot be instantiated) that provides a roadmap to all of the scripts in the game. Much
 	interesting data is stored in Scriptable Objects (like the Databaser), and some is stored throughout the various scripts... However,
 	this is what keeps the communication lines open.
*/
public static class PT2 {
    //Interacter objects
    public static GaleInteracter gale_interacter;

    //The three basic pillars among many. All scripts rely on these three.
    public static LevelBuildLogic level_builder = null;                                             //The Pillar of Construction
    public static SaveFile save_file = null;                                                        //The Pillar of Memory
    public static SoundGenerator sound_g = null;                                                    //One of the two Pillars of Instantiation


    //The other of the two Pillars of Instantiation
    public static ParticleGenerator p_g = null;

    //Other key objects (we're very closely interlocked!)
    public static LightEngine light_eng = null;
    public static ItemGenerator item_gen = null;
    public static JuiceEngine juicer = null;
    public static CameraLogic camera_control = null;
    public static Camera gui_camera;
    public static Camera unity_cam;
    public static TVHudLogic tv_hud;
    public static DirectorLogic director;
    public static SpriteLib sprite_lib;

    //HUD+Immediate Impact
    public static HeartHudLogic hud_heart;                                                          //The Hud for Gale's life
    public static MapNameLogic map_name;                                                            //The Hud that pop up the current Level's Name
    public static BatteryHudLogic hud_battery;                                                      //The Hud for Light meter
    public static StaminaHudLogic hud_stamina;                                                      //The Hud of Stamina
    public static MoneyHudLogic hud_money;                                                          //The Hud of Money

    //Menus
    public static MenuLogic menu;
    public static ThingWheelLogic thing_wheel;
    public static SubCommandsLogic sub_commands;

    //Message Boards
    public static DisplayMessagesLogic display_messages;
    public static GameBoardLogic game_board;

    //Minigames
    public static GaleTimerLogic gale_timer;
    public static ScreenCoversLogic screen_covers;
    public static FishingGameLogic fishing_game;

    //General Utlities
    public static SaveDataHandler save_data_handler;



    /// <summary>
    /// Created in Initialize as a plain, empty GameObject with no components, so it stays null
    /// until Initialize has run.
    /// </summary>
    public static GameObject OBJ_CLR_ON_LVL_LOAD;
    public static bool game_paused = false;

    /// <summary>
    /// Pending load parameters. The fade callback takes no arguments, so LoadLevel writes these
    /// before the fade starts and _LoadLevelCallback reads them once the screen is black.
    /// </summary>
    private static string _room_to_load = null;
    private static Vector3 _pan_camera_amount = Vector3.zero;
    private static bool _half_pan_only = false;


    /// <summary>
    /// When true, the next _LoadLevelCallback enables gameplay elements and destroys the opening
    /// menu prefabs, then resets this to false so that happens on one load only.
    /// </summary>
    public static bool coming_from_opening_menu = false;


    /// <summary>
    /// Set by LoadLevel and cleared at the start of _LoadLevelCallback. While it is true, both
    /// LoadLevel and the change_scene command return at once, so a second door trigger during a
    /// fade is dropped rather than queued.
    /// </summary>
    public static bool level_load_in_progress = false;

    /// <summary>
    /// Initialize does not set this. The load callback and many GIS commands call it directly, so
    /// it must be non-null before the first level load or Gale-related instruction.
    /// </summary>
    public static IGaleScript gale_script = null;


    /// <summary>
    /// Holds the Time.time of the most recent DEBUG_MARK_TIME command, which _DebugMarkTime
    /// overwrites on each call.
    /// </summary>
    public static float DEBUG_TIME_MARKER;



    /// <summary>
    /// Wires every static reference from the scene. GameObject.Find returns null for a missing
    /// name, so a renamed scene object makes the chained GetComponent throw a
    /// NullReferenceException here, at startup, rather than later.
    /// </summary>
    public static void Initialize() {
        //Utility detectors
        Phoenotopia.ModSupport.ModManagerDetector.Initialize();

        //retrieve the Main 3 Pillars
        save_file = new SaveFile();
        // The save data handler is built and initialized right after the save file, before any
        // scene lookups, so it is ready before the level builder or the HUD exist.
        save_data_handler = new SaveDataHandler();
        save_data_handler.initialize();
        // level_builder must be found before the next block, because light_eng, p_g, item_gen,
        // sound_g and juicer are all components on this same object.
        level_builder = GameObject.Find("LevelBuilder").GetComponent<LevelBuildLogic>();
        map_name = GameObject.Find("MapDisplay").GetComponent<MapNameLogic>();

        //Associate building with Pillars. Define convenient one-hop variables
        light_eng = level_builder.GetComponent<LightEngine>();
        p_g = level_builder.GetComponent<ParticleGenerator>();

        item_gen = level_builder.GetComponent<ItemGenerator>();
        sound_g = level_builder.GetComponent<SoundGenerator>();
        juicer = level_builder.GetComponent<JuiceEngine>();

        //Find the Camera logic
        camera_control = GameObject.Find("MainCam").GetComponent<CameraLogic>();
        // gui_camera must be assigned before the loop below, which walks its transform to find the
        // HUD and menu children.
        gui_camera = GameObject.Find("GuiCamera").GetComponent<Camera>();
        // Only direct children of the GUI camera are examined. A child whose name matches none of
        // these leaves its field null, and if two children share a name the later one wins.
        foreach(Transform t in gui_camera.transform) {
            if(t.name == "ThingWheel") { thing_wheel = t.GetComponent<ThingWheelLogic>(); }
            else if(t.name == "HeartHud") { hud_heart = t.GetComponent<HeartHudLogic>(); }
            else if(t.name == "StaminaHud") { hud_stamina = t.GetComponent<StaminaHudLogic>(); }
            else if(t.name == "MoneyHud") { hud_money = t.GetComponent<MoneyHudLogic>(); }
            else if(t.name == "Menu") { menu = t.GetComponent<MenuLogic>(); }
            else if(t.name == "SubCommands") { sub_commands = t.GetComponent<SubCommandsLogic>(); }

            else if(t.name == "DisplayMessages") { display_messages = t.GetComponent<DisplayMessagesLogic>(); }
            else if(t.name == "GameBoard") { game_board = t.GetComponent<GameBoardLogic>(); }

            else if(t.name == "ScreenCovers") { screen_covers = t.GetComponent<ScreenCoversLogic>(); }

            else if(t.name == "FishingMiniGame") { fishing_game = t.GetComponent<FishingGameLogic>(); }
        }
        // unity_cam is read from the MainCam object, so it depends on camera_control having been
        // found a few lines above.
        unity_cam = camera_control.GetComponent<Camera>();

        //Fade-to-Black Handle
        tv_hud = GameObject.Find("TVHud").GetComponent<TVHudLogic>();
        director = GameObject.Find("Director").GetComponent<DirectorLogic>();

        //Establish the DataBase & Alert LevelBuildLogic
        DB.InitializeDB();
        Hurtbox.Load_IPEAS_RxnsFromCSV();

        //Sprite Library
        sprite_lib = GameObject.Find("SpriteLoader").GetComponent<SpriteLib>();

        //Create a formal "Garbage Disposal" for the LevelBuildLogic
        OBJ_CLR_ON_LVL_LOAD = new GameObject();

        //Camera has been active this entire time, but assumes in game logic that it needs to Initialize the first time.
        camera_control.gameObject.SetActive(true);
    }



    

    /// <summary>
    /// Starts a door-style level change. Example: LoadLevel("cave", 3, new Vector3(0, 5, 0)) stores
    /// "cave" and door 3, pans the camera away by (0,5,0) over 1 second, fades to black over
    /// transition_time, then lets _LoadLevelCallback open the room.
    /// </summary>
    public static void LoadLevel(string room_name, int end_door_id, Vector3 pan_camera_amount = default(Vector3), bool zoom_in = false, float transition_time = 1.0f, bool half_pan_only = false, bool skip_fade_to_black = false) {
        //actual LoadLevel command
        if(level_load_in_progress) { return; }
        level_load_in_progress = true;
        _room_to_load = room_name;
        // The target door id goes straight to a static on LevelBuildLogic, which OpenLevel reads
        // when it places Gale.
        LevelBuildLogic.door_end_id = end_door_id;
        _pan_camera_amount = pan_camera_amount;
        _half_pan_only = half_pan_only;

        //Nudge Camera Control in advance to leave a pause before the camera blinds the player (so player doesn't see weird camera wobble)
        if (pan_camera_amount != Vector3.zero) {
            camera_control.ActionPanCameraAway(pan_camera_amount, 1.0f, LeanTweenType.easeInQuad);
        }

        //Fade-out to Black. Recieves an 'instant' closing call back to do actual work
        if (skip_fade_to_black) {
            _LoadLevelCallback();
        } else {
            tv_hud.FadeToBlack(_LoadLevelCallback, transition_time, zoom_in);
        }
    }




    //Callback for the above function. Won't execute until blackout is complete.
    private static void _LoadLevelCallback() {
        // The flag is cleared before anything else. A load requested while the new level opens is
        // then accepted, and the early return just below cannot leave loads blocked.
        level_load_in_progress = false;

        // A null or empty room name stops here, before OpenLevel or FadeToClear are called.
        if (string.IsNullOrEmpty(_room_to_load)) { return; }

        //standard timing between blackout and pan normally having Gale idly rest in his idle position for a while
        float TIME_TO_FADE = 0.6f;

        level_builder.OpenLevel(_room_to_load);

        

        //Now we're ovah here!
        tv_hud.FadeToClear(TIME_TO_FADE);

        // These two commands go to Gale after OpenLevel has placed him, with the current Time.time
        // passed as the data value of the first one.
        gale_script.SendGaleCommand(GALE_CMD.PREVENT_DOOR_UP_SPAM, Time.time);
        gale_script.SendGaleCommand(GALE_CMD.RESET, 0);

        //After initial loading...
        if (coming_from_opening_menu) {
            // The flag is reset before the menu teardown, so only this first load performs it.
            coming_from_opening_menu = false;

            //IMPORTANT: now that Gale is in place, enable the gameplay script!
            OpeningMenuLogic.EnableGameplayElements();

            //destroy the opening menu since it's not needed anymore
            if (LevelBuildLogic.prefabs_in_memory.ContainsKey("OpeningMenu")) {
                LevelBuildLogic.prefabs_in_memory["OpeningMenu"].DestroyAll();
                LevelBuildLogic.prefabs_in_memory.Remove("OpeningMenu");
            }
        }

        //if there's translation needed
        if (!_half_pan_only && _pan_camera_amount != Vector3.zero) {
            camera_control.ActionPanCameraToGale(gale_script.GetTransform().position - _pan_camera_amount, TIME_TO_FADE, LeanTweenType.easeOutQuad);
        }
    }






















    //We are now entering the realm of...
    //The Game Instruction SCRIPTS
    #region 'GIS'
    public static void GIS_Execute_GisPuzzleMap(string gis_puzzle_map_string, PUZZLE_MSG puzzle_msg) {
        //make sure GIS is specified in this puzzle
        if (gis_puzzle_map_string == null || gis_puzzle_map_string == string.Empty) { return; }

        //otherwise, find the Gis that corresponds to the message received...
        string search_string = puzzle_msg.ToString();

        // The puzzle map is a list of entries separated by '@', each of the form
        // MESSAGE:instructions. Example: "FLIP_ON:common_sfx,12@FLIP_OFF:common_sfx,13" holds two
        // entries.
        string[] gis_puzzle_map = gis_puzzle_map_string.Split('@');

        foreach (string gis_entry in gis_puzzle_map) {
            // entry_details[1] is only the text between the first and second colon, so an entry's
            // instructions cannot themselves contain ':' or '@', though they may hold several '|'
            // separated commands.
            string[] entry_details = gis_entry.Split(':');

            //if we find it, then run the attached script!
            if (entry_details[0].Equals(search_string)) {
                // The loop does not stop at the first match. Every entry whose key equals the
                // message's enum name runs, in map order, with a zero spawn position.
                GIS_ProcessInstructions(entry_details[1], Vector3.zero);
            }
        }
    }


    //standard method of parsing a color command: ex: "HfffffFF_T5" or "colorOrange", extracts the 5 & orange respectively
    public static Color GIS_ParseColor(string color_spec) {
        //every color format also corresponds to an alpha value convention. In both cases, it's after a dash, otherwise the default opaque 255
        byte alpha;
        // Alpha follows the first '-' as a 0 to 1 fraction. Example: "Cred-0.5" gives alpha_index
        // 4 and 0.5 * 255 = 127.5, which the byte cast truncates to 127. With no '-' the alpha is
        // 255.
        int alpha_index = color_spec.IndexOf('-');
        if (alpha_index == -1) {
            alpha = 255;
        } else {
            // float.Parse uses the current culture, so the fraction must be written in that
            // culture's number format. A value above 1 overflows the byte range once multiplied by
            // 255.
            float alpha_id = float.Parse(color_spec.Substring(alpha_index + 1));
            alpha = (byte)(alpha_id * 255);
        }

        //method #1: raw hex code to be translated into color
        if (color_spec[0] == 'H') {
            // Everything after the leading 'H' is handed to GL.C_HexToColor together with the
            // alpha computed above.
            string hex_string = color_spec.Substring(1);
            return GL.C_HexToColor(hex_string, alpha);
        }
        //method #2: color constants (even though I didn't want these...)
        else if (color_spec[0] == 'C') {
            // The "-alpha" suffix is cut off before the switch so that "Corange-0.25" matches the
            // "Corange" case.
            if (alpha_index > 0) {
                color_spec = color_spec.Substring(0, alpha_index);
            }
            switch (color_spec) {
                case "Cred": return GL.C_HexToColor("ff0000", alpha);
                case "Cgreen": return GL.C_HexToColor("3cb878", alpha);
                case "Corange": return GL.C_HexToColor("f7941d", alpha);
                // Only these three names are accepted; any other C-prefixed name throws, which
                // stops the whole instruction string.
                default: throw new System.Exception("A GIS 'Color Format' argument requested an unrecognized color. Culprit: " + color_spec);
            }
        } else {
            throw new System.Exception("A GIS 'Color Format' was incorrectly specified. Must start with 'H' or 'C'. Culprit: " + color_spec);
        }
    }



    /// <summary>
    /// Parses the two list notations. "int_list_range(3/6)" gives [3,4,5,6]; "int_list_range(6/3)"
    /// gives [6,5,4,3]; "int_list(1/4/9)" gives [1,4,9]. The fixed Substring offsets strip the
    /// prefix and the closing ')', so no spaces may sit inside.
    /// </summary>
    public static int[] GIS_ParseIntList(string int_string_list) {
        //parse a 'int_list( ... / ... / ... )' command
        if (int_string_list.StartsWith("int_list_range(")) {

            //extract arguments
            string[] number_range = int_string_list.Substring(15, int_string_list.Length - 16).Split('/');
            // number_range holds the two bounds in written order. Their order decides whether the
            // list counts up or down, not which bound is smaller.
            int lesser = int.Parse(number_range[0]);
            int greater = int.Parse(number_range[1]);

            // The list is inclusive at both ends. Equal bounds such as 5/5 give one element, and
            // 2/7 gives |2-7|+1 = 6 elements.
            int num_elts = Mathf.Abs(lesser - greater) + 1;
            int[] int_list = new int[num_elts];

            // When the bounds are equal the else branch runs and yields [lesser], the same single
            // value either way.
            if (lesser < greater) {
                for (int i = 0; i < int_list.Length; ++i) {
                    int_list[i] = lesser + i;
                }
            } else {
                for (int i = 0; i < int_list.Length; ++i) {
                    int_list[i] = lesser - i;
                }
            }

            return int_list;
        }
        //parse a 'int_list()' command
        else if (int_string_list.StartsWith("int_list(")) {

            //extract arguments, which are more plainly given in a list
            string[] raw_int_list = int_string_list.Substring(9, int_string_list.Length - 10).Split('/');

            // One int.Parse per '/' field. An empty field, as in "int_list(1//3)", throws a
            // FormatException.
            int[] int_list = new int[raw_int_list.Length];
            for (int i = 0; i < int_list.Length; ++i) {
                int_list[i] = int.Parse(raw_int_list[i]);
            }

            return int_list;
        }


        //error otherwise
        throw new System.Exception("Incorrect 'int_list' format received. Are you missing an underbar? : " + int_string_list);
    }




    /// <summary>
    /// Accepts a plain integer or one of two random forms. "int_rand(2/5/9)" picks one listed value
    /// with equal chance; "int_range(2/5)" returns 2..5 inclusive, because the upper bound is
    /// raised by one for Unity's exclusive int Random.Range.
    /// </summary>
    public static int GIS_ParseInt(string int_string) {
        //if a direct number has been given, then just pass that back
        if (int_string[0] != 'i') {
            // Any string not starting with 'i' is taken as a literal, so "7" and "-3" both parse
            // directly. An empty string throws here, since index 0 does not exist.
            return int.Parse(int_string);
        }

        //for int_rand( ... / ... / ... ) choose the random 
        if(int_string.StartsWith("int_rand")) {
            //extract options list
            string[] rand_options = int_string.Substring(9, int_string.Length - 10).Split('/');

            //select a random index
            string selection = rand_options[UnityEngine.Random.Range(0, rand_options.Length)];

            //and the associate number is to be interpreted by the above function
            return int.Parse(selection);
        }
        //interpret an 'int_range( ... )' command. The range is inclusive.
        else if (int_string.StartsWith("int_range(")) {

            //extract options list
            string[] int_range = int_string.Substring(10, int_string.Length - 11).Split('/');

            //return a random number from the above range
            return UnityEngine.Random.Range(int.Parse(int_range[0]), int.Parse(int_range[1]) + 1);
        }


        //error otherwise
        throw new System.Exception("GI_ParseInt received a bad input string: " + int_string);
    }



















    //my own random function provided for simplicity's sake. Not asking that much... I think :)
    public static float GIS_ParseFloat(string float_string) {
        //if a direct number has been given, then just pass that back
        if (float_string[0] != 'f') {
            // Mirrors GIS_ParseInt. A string not starting with 'f' is parsed as a literal float;
            // "float_rand(0.5/1/2)" picks one listed value, and the 11 and 12 offsets strip
            // "float_rand(" and the ')'.
            return float.Parse(float_string);
        }

        //for float_rand( ... / ... / ... ) choose the floatom 
        if (float_string.StartsWith("float_rand")) {
            //extract options list
            string[] rand_options = float_string.Substring(11, float_string.Length - 12).Split('/');

            //select a floatom index
            string selection = rand_options[UnityEngine.Random.Range(0, rand_options.Length)];

            //and the associate number is to be interpreted by the above function
            return float.Parse(selection);
        }
        //interpret an 'float_range( ... )' command. The range is inclusive.
        else if (float_string.StartsWith("float_range(")) {

            //extract options list
            string[] float_range = float_string.Substring(12, float_string.Length - 13).Split('/');

            //return a floatom number from the above range
            float lower_bound = float.Parse(float_range[0]);
            // The bounds keep their written order. Reversing them still yields values between the
            // two, because the span becomes negative.
            float upper_bound = float.Parse(float_range[1]);
            // Linear interpolation by Random.value. Example: float_range(1/3) with Random.value
            // 0.25 gives 1 + 0.25 * 2 = 1.5.
            return lower_bound + UnityEngine.Random.value * (upper_bound - lower_bound);
        }


        //error otherwise
        throw new System.Exception("GI_ParseFloat received a bad input string: " + float_string);
    }












    //parsing a vector of 2/3 values or
    //parsing vector from grabbing a named object
    public static Vector3 GIS_ParseVec(string vec_string) {
        //translate a TMX command "tmx(x/y)" into a game vector
        if (vec_string.StartsWith("tmx(")) {

            //extract options list
            string[] my_args = vec_string.Substring(4, vec_string.Length - 5).Split('/');

            //remember that (0, 0) for our tiles is their center only!
            float x = float.Parse(my_args[0]) + -0.5f + 0.5f;
            //remember also that the tilemaps are 128 tiles tall
            float y = 127.5f - float.Parse(my_args[1]) - 0.5f;
            // Converts a tile-map coordinate to world space. Example: tmx(10/20) gives x = 10 -
            // 0.5 + 0.5 = 10 and y = 127.5 - 20 - 0.5 = 107, so the world vector is (10, 107, 0).
            return new Vector3(x, y, 0);
        }
        //if a 3-vector is specified raw
        else if (vec_string.StartsWith("vec3(")) {

            //extract options list
            string[] my_args = vec_string.Substring(5, vec_string.Length - 6).Split('/');

            // vec3 must carry exactly three '/' separated numbers. The check runs before any
            // parsing, so "vec3(1/2)" fails with a clear message instead of an index error.
            if (my_args.Length != 3) {
                throw new System.Exception("GI_ParseVec expected 3 numbers to be specified for data of type 'vec3'");
            }

            //collect the raw three coordinates
            float x = float.Parse(my_args[0]);
            float y = float.Parse(my_args[1]);
            float z = float.Parse(my_args[2]);

            return new Vector3(x, y, z);
        } else if (vec_string.StartsWith("name(")) {
            //get the left-most name
            string[] steps = vec_string.Split('+');
            // Only the first '+' part names the object. Example: "name(door)+vec3(0/1/0)" looks up
            // "door", and the Substring drops "name(" and ')'.
            string name = steps[0].Substring(5, steps[0].Length - 6);

            //base, if any, and any additional position translations
            if (steps.Length > 1) {
                // The offset part is parsed with this same method, so it may be any accepted form,
                // including tmx or another name. The name must already be in the director's map,
                // or the lookup throws.
                return director.name_transform_map[name].position + GIS_ParseVec(steps[1]);
            } else {
                return director.name_transform_map[name].position;
            }
        }

        //error otherwise
        throw new System.Exception("GI_ParseVec received a bad input string. Check your Commas? " + vec_string);
    }























    //There are exactly four commands for sound, and three are not "main"...
    public static void _GIS_HandleRandSfx(string[] args) {
        //obtain the corresponding index in SFX2 (hard-set arguments, always given)
        int min = int.Parse(args[1]);
        // The upper bound is made exclusive by adding one. Example: rand_sfx,10,12,1.2 gives max
        // 13, and Random.value 0.5 picks 10 + (int)(0.5 * 3) = 11 at pitch 1.2.
        int max = int.Parse(args[2]) + 1;
        float pitch = float.Parse(args[3]);
        // The sound is chosen by scaling Random.value across the span rather than by Random.Range;
        // it is then always played as a global common sound at full volume.
        int sound_to_play = min + (int)(UnityEngine.Random.value * (max - min));

        //direct command
        sound_g.PlayGlobalCommonSfx(sound_to_play, 1.0f, pitch, 0);
    }


    /// <summary>
    /// Plays a sound named by args[1] with optional key$value settings from args[2] on. Example:
    /// common_sfx,12,vol$0.5,pos$tmx(4/9) plays common sound 12 at half volume from that tile. Any
    /// unrecognized key throws.
    /// </summary>
    public static void _GIS_HandleSfx(string[] args, bool is_common, Vector3 position, bool is_global = false) {
        //set up default
        float vol = 1.0f;
        float pan = 0f;
        float pitch = 1.0f;

        //list of optional parameters. Defaults will be used if a certain parameter is missing.
        for (int i = 2; i < args.Length; ++i) {
            // Each option is split on '$' into key and value. The values go through the GIS
            // parsers, so vol$float_range(0.5/1) is accepted.
            string[] options = args[i].Split('$');
            if (options[0] == "pos") {
                position = GIS_ParseVec(options[1]);
            }
            else if (options[0] == "vol") {
                vol = GIS_ParseFloat(options[1]);
            }
            else if (options[0] == "pan") {
                pan = GIS_ParseFloat(options[1]);
            }
            else if (options[0] == "pitch") {
                pitch = GIS_ParseFloat(options[1]);
            }
            else {
                throw new System.Exception("GIS '(un)common_sfx' command was given invalid input string");
            }
        }
        // Common sounds are identified by an integer (which may be an int_rand or int_range form),
        // uncommon ones by the raw args[1] string.
        if (is_common) {
            int sound_id = GIS_ParseInt(args[1]);
            //sound 150 always plays globally
            if (is_global || sound_id == 150) {
                // The global common path passes fixed 1.0 volume and pitch, so any vol or pitch
                // option given is ignored on this path. The pos and pan options only matter for
                // positional playback.
                sound_g.PlayGlobalCommonSfx(sound_id, 1.0f, 1.0f, 2);
            } else {
                sound_g.PlayCommonSfx(sound_id, position, vol, pan, pitch, 0f);
            }
        } else {
            if (is_global) {
                // Unlike the global common path, global uncommon playback does pass the parsed
                // volume and pitch.
                sound_g.PlayGlobalUncommonSfx(args[1], vol, pitch, 2);
            } else {
                sound_g.PlayUncommonSfx(args[1], position, vol, pan, pitch, 0f);
            }
        }
    }









    //speaking of shooting particles from one point to another...
    //every GIS command interfacing with particles can land here
    public static void _GIS_HandleClineParticles(string[] args) {
        //simple and straightforward
        ParticleGenerator.CLINE_PART cline_part = (ParticleGenerator.CLINE_PART)System.Enum.Parse(typeof(ParticleGenerator.CLINE_PART), args[1]);
        string color_key = null;
        if (args.Length > 4) {
            color_key = null;
        }
        // Expects cline,TYPE,from,to where TYPE is a CLINE_PART enum name. Both endpoints go
        // through GIS_ParseVec, so they may be tmx, vec3 or name forms.
        p_g.GenerateClineParticles(cline_part, GIS_ParseVec(args[2]), GIS_ParseVec(args[3]), color_key);
    }

    /// <summary>
    /// Argument layout is l_part,position,three floats,string, all required. A missing one throws
    /// an IndexOutOfRangeException.
    /// </summary>
    public static void _GIS_HandleLingeringParticles(string[] args) {
        //simple and straightforward
        juicer.J_LingeringParticles(GIS_ParseVec(args[1]), float.Parse(args[2]), float.Parse(args[3]), float.Parse(args[4]), args[5]);
    }

    /// <summary>
    /// Layout is j_sparklight,hexColor,position,float,int,float,float. args[1] is raw hex with no
    /// 'H' prefix and is always fully opaque.
    /// </summary>
    public static void _GIS_HandleSparkLight(string[] args) {
        //simple and straightforward
        juicer.J_SparkLight((Color32)GL.C_HexToColor(args[1], 255), GIS_ParseVec(args[2]), float.Parse(args[3]), int.Parse(args[4]), float.Parse(args[5]), float.Parse(args[6]), -2f, LeanTweenType.linear, null, true);
    }




    //lazy method to deal with variable arguments
    public static void _GIS_HandleCustomParticles(string[] args, Vector3 ipeas_particle_pos, string color) {
        // args[1] names the particle design as a C_PART enum value; Enum.Parse throws if the name
        // is not a member.
        ParticleGenerator.C_PART which_design = (ParticleGenerator.C_PART)System.Enum.Parse(typeof(ParticleGenerator.C_PART), args[1]);

        //default parameters that can be overritten (relative to where the ipeas is spawning the particle)
        Vector3 pos = ipeas_particle_pos;
        // Defaults: position from the caller, intensity 0, no deviation, pointing UP, and the
        // caller's color. Any key$value pair after args[1] overrides one of them.
        int intensity = 0;
        Vector2 deviation = Vector2.zero;
        DIRECTION dir = DIRECTION.UP;

        // Options may come in any order, and a repeated key simply overwrites the earlier value.
        // An unknown key throws and stops the instruction string.
        for (int i = 2; i < args.Length; ++i) {
            string[] arg_props = args[i].Split('$');
            //first property is always a key phrase
            if(arg_props[0] == "pos") {
                pos = GIS_ParseVec(arg_props[1]);
            }
            else if (arg_props[0] == "intensity") {
                intensity = GIS_ParseInt(arg_props[1]);
            }else if(arg_props[0] == "deviation") {
                deviation = GIS_ParseVec(arg_props[1]);
            }else if(arg_props[0] == "dir") {
                dir = (DIRECTION)System.Enum.Parse(typeof(DIRECTION), arg_props[1]);
            }
            else if(arg_props[0] == "color") {
                color = arg_props[1];
            } else {
                throw new System.Exception("GIS 'cpart' command was given invalid input string");
            }
        }
        // The deviation option is read as a vector, but only its x and y reach this call, because
        // it is stored in a Vector2.
        p_g.GenerateCustomParticles(which_design, pos, intensity, deviation, dir, color);
    }





    /// <summary>
    /// Forwards an emitter name and a command word to the particle generator, which resolves the
    /// name itself.
    /// </summary>
    private static void _GIS_HandleParticleEmitter(string[] args) {
        //first arg is the object name that we already know is in the name_transform_map since the ipeas is dispatching, at the very least
        string emitter_name = args[1];
        string command = args[2];
        p_g.SendParticleEmitterNewCmd(emitter_name, command);
    }






    //Big process handling NPCs sometimes still existing in both worlds...
    private static void _GIS_HandleOverrideNpcAnim(string[] args, bool override_all_anims) {
        // The NPC must be registered in the director's name map and must carry an NpcLogic, since
        // both lookups are used without checks.
        Transform npc_transform = director.name_transform_map[args[1]];

        //grab the animation controller out of its transform
        NpcLogic npc_animator = npc_transform.GetComponent<NpcLogic>();

        //then grab the animation controller engine and tell it to override all of its animations
        npc_animator.OverrideAnimations(args[2], override_all_anims);
    }




    //the hitbox is global, and is referenced through the NPC, decrease size to offscreen to prevent interaction
    private static void _GIS_HandleFixNpcTalkRange(string[] args, bool restore_size) {
        // Switches the named object's BoxCollider2D between 1.5 x 1 (restored) and 0.5 x 1
        // (shrunk) world units. Only the size changes; the collider's offset is untouched.
        Transform npc_transform = director.name_transform_map[args[1]];

        //grab the 2d box collider
        BoxCollider2D npc_talk_collider = npc_transform.GetComponent<BoxCollider2D>();

        if(restore_size) {
            npc_talk_collider.size = new Vector2(1.5f, 1.0f);
        } else {
            npc_talk_collider.size = new Vector2(0.5f, 1.0f);
        }
    }




    /// <summary>
    /// Looks up the named NPC the same way as the override handler and asks its NpcLogic to drop
    /// any animation overrides.
    /// </summary>
    private static void _GIS_HandleEraseNpcOverrides(string[] args) {
        Transform npc_transform = director.name_transform_map[args[1]];

        NpcLogic npc_animator = npc_transform.GetComponent<NpcLogic>();

        //set current object to the Default Library before that's trimmed away later
        npc_animator.EraseOverrideAnims();
    }



    
    
    //brazen move actions are few
    private static void _GIS_HandlePut(string[] args) {
        // Teleports a named transform by writing its position directly, with no tween or physics
        // step.
        Transform obj_to_move = director.name_transform_map[args[1]];
        obj_to_move.position = GIS_ParseVec(args[2]);
    }





    //wobble a named object's sprite
    private static void _GIS_HandleJuiceWobble(string[] args) {
        // Defaults are a 0.25 scale wobble over 0.15 seconds; args[2] and args[3] override them in
        // that order, so a time cannot be given without a scale.
        Transform my_tf = director.name_transform_map[args[1]];

        //defaults
        float wob_scale = 0.25f;
        float wob_time = 0.15f;

        //custom params
        if (args.Length > 2) {
            wob_scale = float.Parse(args[2]);
        }
        if (args.Length > 3) {
            wob_time = float.Parse(args[3]);
        }

        // The wobble targets the first SpriteRenderer found under the object (its own or a
        // child's), not the named root transform.
        juicer.J_ScaleSineWobble(my_tf.GetComponentInChildren<SpriteRenderer>().transform, wob_scale, wob_time);
    }




    //spawn a burst light at position
    private static void _GIS_HandleJuiceBurstLight(string[] args) {
        juicer.J_BurstLight2((Color32)GL.C_HexToColor(args[1], 255), GIS_ParseVec(args[2]), 0.5f, 0f, 6, -2f, 4f, LeanTweenType.easeOutQuad, null, true);
    }



    //Core game functions
    private static void _GIS_HandleRecordCheckpoint(string[] args) {
        //get position to record
        Vector3 cp_position = GIS_ParseVec(args[1]);
        // The checkpoint keeps the camera's current config unless a config$N option overrides it;
        // facing defaults to "keep" and inventory flushing defaults to on.
        int cp_cam_config = camera_control._curr_camera_config;
        string cp_facing = "keep";
        bool cp_flush_inventory = true;

        //optional other params
        for (int i = 2; i < args.Length; ++i) {
            //extract the command
            string[] my_arg = args[i].Split('$');
            if(my_arg[0] == "config") {
                cp_cam_config = int.Parse(my_arg[1]);
            }else if(my_arg[0] == "facing") {
                cp_facing = my_arg[1];
            }else if(my_arg[0] == "do_not_flush") {
                cp_flush_inventory = false;
            }
            else {
                throw new System.Exception("GIS 'record_checkpoint' command was given invalid parameter! Culprit: " + args[i]);
            }
        }
        // Options are applied in order, so "config$2,config$3" records config 3. do_not_flush
        // takes no value after '$'.
        gale_interacter.RecordCheckpoint(cp_position, cp_cam_config, cp_facing, cp_flush_inventory);
    }


    /// <summary>
    /// Three object kinds have their own pools with typed RecycleAll calls; any other name is
    /// looked up in LevelBuildLogic.prefabs_in_memory.
    /// </summary>
    private static void _GIS_HandleRecycleAll(string[] args) {
        string obj_type = args[1];
        if (obj_type == "Liftable") {
            level_builder.liftable_prefab.RecycleAll<BoxLogic>();
        } else if (obj_type == "Carcass") {
            item_gen.carcass_prefab.RecycleAll<CarcassLogic>();
        } else if (obj_type == "Pickup") {
            item_gen.pickup_prefab.RecycleAll<PickupLogic>();
        } else {
            // An obj_type that is missing from prefabs_in_memory makes the indexer throw.
            LevelBuildLogic.prefabs_in_memory[obj_type].RecycleAll();
        }
    }


    /// <summary>
    /// Only the two layer names handled here are accepted; anything else throws.
    /// </summary>
    private static void _GIS_SetPhysicsLayer(string[] args) {
        Transform my_tf = director.name_transform_map[args[1]];
        string layer_name = args[2];
        if(layer_name == "IgnoreRaycast") {
            my_tf.gameObject.layer = GL.num_layer_IGNORE;

        } else if(layer_name == "NPC") {
            my_tf.gameObject.layer = GL.num_layer_NPC;

        } else {
            throw new System.Exception("GIS command 'set_physics_layer' received an unrecognized layer_name request: " + layer_name);
        }
    }



    //Nothing like a hard separation of concerns
    private static void _GIS_SilenceAllNpcs() {
        // Every NPC currently spawned from the NPC pool is moved onto the ignore layer. NPCs
        // spawned later keep their normal layer.
        List<NpcLogic> all_npcs = level_builder.npc_prefab.GetSpawned<NpcLogic>();
        for (int i = 0; i < all_npcs.Count; ++i) {
            all_npcs[i].gameObject.layer = GL.num_layer_IGNORE;
        }
    }


    /// <summary>
    /// Spawns loot id args[1] at the caller's position with optional overrides. Example:
    /// SPAWN_loot,12,amt$3,loot_GIS_PACK$7 spawns three of item 12 and attaches "GIS_PACK,7" to be
    /// run when the loot is collected.
    /// </summary>
    private static void _GIS_HandleSpawnLoot(string[] args, Vector3 spawn_position) {
        //always a fixed number of args
        int loot_id = int.Parse(args[1]);

        //all optional args
        int amt = 1;
        string loot_rx_pkt = null;
        bool shiny_only = false;
        bool partial_only = false;
        Vector2 velocity = new Vector2(0, 12.5f);
        bool facing_right = true;


        //all optional parameters
        for (int i = 2; i < args.Length; ++i) {
            // Flag options such as shiny, partial and flipped need no '$' value, because only
            // my_arg[0] is read for them.
            string[] my_arg = args[i].Split('$');
            //first property is always a key phrase
            if (my_arg[0] == "amt") {
                amt = int.Parse(my_arg[1]);
            } else if (my_arg[0] == "shiny") {
                shiny_only = true;
            } else if (my_arg[0] == "partial") {
                partial_only = true;
            } else if (my_arg[0] == "pos") {
                spawn_position = GIS_ParseVec(my_arg[1]);
            } else if (my_arg[0] == "velocity") {
                velocity = GIS_ParseVec(my_arg[1]);
            } else if (my_arg[0] == "flipped") {
                facing_right = false;
            }
            //if a GIS pack is provided, it gets executed with our loot is gotten
            else if (my_arg[0] == "loot_GIS_PACK") {
                // Both loot_GIS_PACK and loot_GIS_MARK_SI write the same attached packet, so
                // giving both, or either one twice, throws instead of silently keeping one.
                if (loot_rx_pkt != null) {
                    throw new System.Exception("GIS 'SPAWN_loot' command cannot contain two inner GIS commands!");
                }
                loot_rx_pkt = "GIS_PACK," + my_arg[1];
            }
            //shortcut method
            else if (my_arg[0] == "loot_GIS_MARK_SI") {
                if (loot_rx_pkt != null) {
                    throw new System.Exception("GIS 'SPAWN_loot' command cannot contain two inner GIS commands!");
                }
                // The shortcut builds a complete instruction. loot_GIS_MARK_SI$cave_chest becomes
                // "FILE_MARK_SI,cave_chest,true", which marks that save flag when the loot is
                // picked up.
                loot_rx_pkt = "FILE_MARK_SI," + my_arg[1] + ",true";
            }
            else {
                throw new System.Exception("GIS 'SPAWN_loot' command was given invalid input string : " + my_arg[0]);
            }
        }

        //finally spawn the loot with all of our optional parameters
        item_gen.SpawnLoot(loot_id, amt, spawn_position, loot_rx_pkt, velocity, shiny_only, partial_only, facing_right, false);
    }




    private static void _GIS_HandleSpawnLiftable(string[] args) {
        //simple
        Vector3 pos = GIS_ParseVec(args[1]);
        BoxLogic.WHAT box_what = (BoxLogic.WHAT)System.Enum.Parse(typeof(BoxLogic.WHAT), args[2]);

        //optional pack to be executed after this box is... destroyed
        string destroyed_rx_pkt = null;
        bool use_all_bright = false;
        // args[3] is an optional pack id run when the box is destroyed. use_all_bright at args[4]
        // is only examined when that pack id is present.
        if (args.Length > 3) {
            destroyed_rx_pkt = "GIS_PACK," + args[3];
            if(args.Length > 4 && args[4] == "use_all_bright") {
                use_all_bright = true;
            }
        }


        //first get the liftable prefab
        BoxLogic box_script = level_builder.liftable_prefab.Spawn<BoxLogic>(pos);
        box_script.transform.eulerAngles = Vector3.zero;        //da Boxlogic object pool (unlike many others) creates liftable on a rotated parent

        //then go ham
        box_script.MasterSetWhat(box_what, null, destroyed_rx_pkt, use_all_bright, use_all_bright);

        //because overworld (non-legacy) colliders are instantiated at runtime, we have to resolve these references at runtime too.
        level_builder._ResolveNewOWPCollider(box_script._box_collider);
    }




    /// <summary>
    /// The target object is created at the origin, and the whole argument array is handed to it, so
    /// ShootTargetLogic does its own parsing of position and options.
    /// </summary>
    private static void _GIS_HandleSpawnTarget(string[] args) {
        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_TARGET, Vector3.zero, DIRECTION.NONE);
        ShootTargetLogic target_logic = obj.GetComponent<ShootTargetLogic>();

        //send the args to the target
        target_logic.GIS_InitializeTarget(args);
    }




    /// <summary>
    /// Creates a flag that runs "GIS_PACK,args[2]" through its MassCheckerLogic, so the pack id is
    /// required.
    /// </summary>
    private static void _GIS_HandleSpawnFlag(string[] args) {
        //simple
        Vector3 pos = GIS_ParseVec(args[1]);
        string rx_pkt = "GIS_PACK," + args[2];

        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_FLAG, pos, DIRECTION.NONE);
        MassCheckerLogic mass_checker_logic = obj.GetComponent<MassCheckerLogic>();
        mass_checker_logic.InitializeFlag(rx_pkt);


        //decide to name it afterwards
        if(args.Length > 3) {
            // With a name in args[3], the flag's transform is written into the director's name
            // map, overwriting any existing entry, so later commands can address it by that name.
            director.name_transform_map[args[3]] = mass_checker_logic.transform;
        }
    }




    /// <summary>
    /// Layout is SPAWN_tumbleweed,position,DIRECTION with an optional pack id in args[3] that
    /// becomes the bump packet.
    /// </summary>
    private static void _GIS_HandleTumbleWeed(string[] args) {
        //simple args
        Vector3 pos = GIS_ParseVec(args[1]);
        DIRECTION initial_vel_dir = (DIRECTION)System.Enum.Parse(typeof(DIRECTION), args[2]);

        //optional arg
        string bump_pkt = null;
        if (args.Length > 3) {
            bump_pkt = "GIS_PACK," + args[3];
        }

        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_TUMBLEWEED, pos, DIRECTION.NONE);
        FruitLogic fruit_logic = obj.GetComponent<FruitLogic>();
        // The tumbleweed is driven by FruitLogic, initialized with a fixed first argument of 3 and
        // the parsed starting direction.
        fruit_logic.Initialize(3, null, null, bump_pkt, initial_vel_dir);
    }




    /// <summary>
    /// Spawns a falling rock. args[1] is "at_gale", "near_gale" or any position accepted by
    /// GIS_ParseVec. num_tries counts attempts, and callers start it at 1.
    /// </summary>
    private static void _GIS_HandleSpawnRock(string[] args, int num_tries, ProjectileLogic.PROJECTILE_TYPE proj_type) {
        //first find out where we want to spawn
        Vector3 my_spawn_pos;
        Vector3 gale_position = gale_script.GetTransform().position;

        // at_gale casts a ray 20 units straight up from Gale against ground. A hit places the rock
        // one unit below the ceiling; no hit places it 20 units above Gale.
        if (args[1] == "at_gale") {
            //see where ground is above gale, and spawn ro dat instead!
            RaycastHit2D ground_hit = Physics2D.Raycast(gale_position, Vector2.up, 20f, GL.mask_GROUND);

            if (ground_hit) {
                // The centroid plus (0,-1) moves the spawn point one unit down from where the ray
                // met the ceiling.
                my_spawn_pos = ground_hit.centroid + new Vector2(0, -1);
            } else {
                my_spawn_pos = new Vector3(gale_position.x, gale_position.y + 20, 0);
            }
        } else if(args[1] == "near_gale") {
            //random offset
            float rand_x = gale_position.x + (-5f + 10f * UnityEngine.Random.value);

            //see where ground is above gale, and spawn ro dat instead!
            RaycastHit2D ground_hit = Physics2D.Raycast(new Vector2(rand_x, gale_position.y), Vector2.up, 20f, GL.mask_GROUND);

            if (ground_hit) {
                my_spawn_pos = ground_hit.centroid + new Vector2(0, -1);
            } else {
                // On a miss, near_gale falls back to Gale's own x at 19 units up, not to the
                // random x it just tried.
                my_spawn_pos = new Vector3(gale_position.x, gale_position.y + 19, 0);
            }
        } else {
            my_spawn_pos = GIS_ParseVec(args[1]);
        }

        //check first if on top of an existing wall, this is obv bad? Move it to one unit above?
        Collider2D obstacle_detector = Physics2D.OverlapPoint(my_spawn_pos, GL.mask_GROUND);
        // If the chosen point lies inside ground the method retries, so it makes at most three
        // attempts (num_tries 1, 2 and 3). Only near_gale picks a new point on retry; the other
        // forms compute the same point each time.
        if (obstacle_detector) {
            if (num_tries > 2) {
                return;
            }
            // The recursive call already handles the spawn, so this frame returns right after it
            // to avoid spawning a second rock.
            _GIS_HandleSpawnRock(args, num_tries + 1, proj_type);
            return;
        }

        //"dust off" effect
        p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, my_spawn_pos, 1, Vector2.one, DIRECTION.UP, "c99e8b");

        ProjectileLogic rock = item_gen.SummonProjectile(my_spawn_pos);
        rock.SetProjectileType(proj_type);
        Vector2 vel = new Vector2(0f, -1f);
        // The rock starts with a downward (0,-1) velocity under GRAVITY_THROWN movement, and its
        // sprite gets a random starting angle between 0 and 360 degrees.
        rock.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, vel, 270f, -20f, -15f, true, 5.0f, 0f).OuterMod_SpriteAngle(360f * UnityEngine.Random.value);
    }



    /// <summary>
    /// Layout is SPAWN_bug,type,position with optional speed (default 3.5), x-bounds and palette
    /// id, read strictly by position, so a later option needs every earlier one.
    /// </summary>
    private static void _GIS_HandleBug(string[] args) {
        //simple
        string bug_type = args[1];
        Vector3 my_pos = GIS_ParseVec(args[2]);


        float bug_speed = 3.5f;
        Vector2 bounds_x = Vector2.zero;

        //optional speed
        if(args.Length > 3) {
            bug_speed = float.Parse(args[3]);
        }
        //optional bounds
        if (args.Length > 4) {
            // Bounds come in through the vector parser and are cut to a Vector2. For example
            // vec3(4/12/0) keeps (4, 12) and drops z.
            bounds_x = (Vector2)GIS_ParseVec(args[4]);
        }

        //optional palette
        string palette_id = null;
        if(args.Length > 5) {
            palette_id = args[5];
        }

        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_CRAWLER_BUG, my_pos, DIRECTION.NONE);
        CrawlerLogic crawler_logic = obj.GetComponent<CrawlerLogic>();
        crawler_logic.GIS_Initialize(bug_type, bug_speed, bounds_x, palette_id);
    }


    /// <summary>
    /// Layout is SPAWN_scrapper,position,DIRECTION with an optional death pack id in args[3].
    /// </summary>
    private static void _GIS_HandleScrapper(string[] args) {
        //easy init
        Vector3 pos = GIS_ParseVec(args[1]);
        DIRECTION dir = (DIRECTION)System.Enum.Parse(typeof(DIRECTION), args[2]);


        string death_rx_pkt = null;
        if(args.Length > 3) {
            death_rx_pkt = "GIS_PACK," + args[3];
        }
        // Any fifth argument at all, whatever its text, counts as flexible; the initializer
        // receives the negation.
        bool flexible = (args.Length > 4);

        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_FLYING_SCRAPPER, pos, DIRECTION.NONE);
        RobotFlyerLogic flyer_logic = obj.GetComponent<RobotFlyerLogic>();
        flyer_logic.Initialize_Scrapper(null, death_rx_pkt, "launching", dir, !flexible);
    }

    /// <summary>
    /// Same shape as the scrapper: a position, an optional death pack in args[2], and any fourth
    /// argument switches on flexible.
    /// </summary>
    private static void _GIS_HandleBeamDrone(string[] args) {
        //minimal effort required...
        Vector3 pos = GIS_ParseVec(args[1]);

        string death_rx_pkt = null;
        if (args.Length > 2) {
            death_rx_pkt = "GIS_PACK," + args[2];
        }
        bool flexible = (args.Length > 3);

        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_BEAM_DRONE, pos, DIRECTION.NONE);
        RobotFlyerLogic flyer_logic = obj.GetComponent<RobotFlyerLogic>();
        flyer_logic.Initialize_BeamDrone(null, death_rx_pkt, "start_armed", !flexible);
    }


    /// <summary>
    /// Layout is SPAWN_bitbot,position,scheme,speed, then an optional death pack id and, only after
    /// that, an optional palette id.
    /// </summary>
    private static void _GIS_HandleBitBot(string[] args) {
        Vector3 pos = GIS_ParseVec(args[1]);
        string devotion_scheme = args[2];
        float spd = float.Parse(args[3]);


        string death_rx_pkt = null;
        string palette_id = null;
        if (args.Length > 4) {
            death_rx_pkt = "GIS_PACK," + args[4];
            if(args.Length > 5) {
                palette_id = args[5];
            }
        }

        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_BIT_BOT, pos, DIRECTION.NONE);
        RobotFlyerLogic flyer_logic = obj.GetComponent<RobotFlyerLogic>();
        flyer_logic.Initialize_BitBot(devotion_scheme, spd, null, death_rx_pkt, true, false, palette_id, true);
    }




    /// <summary>
    /// Saw bots and paddle bots share this path and the bit-bot initializer. Orientation and speed
    /// are passed through, and no death packet is ever attached.
    /// </summary>
    private static void _GIS_HandleSawBot(string[] args, bool is_paddle_blade) {
        Vector3 pos = GIS_ParseVec(args[1]);
        float spd = float.Parse(args[2]);
        string orientation = args[3];


        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_SAW_BOT, pos, DIRECTION.NONE);
        RobotFlyerLogic flyer_logic = obj.GetComponent<RobotFlyerLogic>();
        flyer_logic.Initialize_BitBot(orientation, spd, null, null, true, true, null, true, is_paddle_blade);
    }








    /// <summary>
    /// The mine is created before its options are read. Only the exact text "from_egg" in args[2]
    /// switches it into rolling mode and marks it as not from the player.
    /// </summary>
    private static void _GIS_HandleSpawnRolloMine(string[] args) {
        Vector3 pos = GIS_ParseVec(args[1]);

        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_ROLLO_MINE, pos, DIRECTION.NONE);
        MineLogic mine_logic = obj.GetComponent<MineLogic>();

        //process options...
        //optional from_egg
        bool rolo_mode = false;
        bool from_player = true;
        if (args.Length > 2 && args[2] == "from_egg") {
            rolo_mode = true;
            from_player = false;
        }

        mine_logic.GIS_SpawnRollingMine(rolo_mode, from_player, false, false);
    }




    /// <summary>
    /// Optional arguments are read by position. The startup scheme defaults to "launching", the
    /// explode pack is args[3], and any fifth argument switches on flexible.
    /// </summary>
    private static void _GIS_HandleSpawnFlyingMine(string[] args) {
        Vector3 pos = GIS_ParseVec(args[1]);

        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_FLYING_MINE, pos, DIRECTION.NONE);
        MineLogic mine_logic = obj.GetComponent<MineLogic>();

        //optional args
        string startup_scheme = (args.Length > 2) ? args[2] : "launching" ;
        // The "GIS_PAK," prefix is dispatched by the same case as "GIS_PACK,", so both forms run
        // the pack.
        string explode_rx_pkt = (args.Length > 3) ? ("GIS_PAK," + args[3]) : null;
        bool flexible = (args.Length > 4);

        mine_logic.Initialize_P1Flyer(null, explode_rx_pkt, startup_scheme, !flexible);
    }


    /// <summary>
    /// Layout is SPAWN_easy_turret,position,DIRECTION,text with an optional death pack in args[4].
    /// args[3] is required and passed straight to the turret.
    /// </summary>
    private static void _GIS_HandleSpawnEasyTurret(string[] args) {
        Vector3 pos = GIS_ParseVec(args[1]);

        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_EASY_TURRET, pos, DIRECTION.NONE);
        DIRECTION side_to_face = (DIRECTION)System.Enum.Parse(typeof(DIRECTION), args[2]);
        string death_rx_pkt = (args.Length > 4) ? "GIS_PAK," + args[4] : null;
        bool flexible = (args.Length > 5);

        TurretGunLogic turret_logic = obj.GetComponent<TurretGunLogic>();
        turret_logic.Initialize_EasyTurret(side_to_face, null, death_rx_pkt, args[3], !flexible);
    }


    private static void _GIS_HandleZombot(string[] args, int zombot_type) {
        Vector3 pos = GIS_ParseVec(args[1]);

        //death packet
        string death_rx_pkt = (args.Length > 2) ? "GIS_PAK," + args[2] : null;

        //finally
        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_ZOMBOT, pos, DIRECTION.NONE);
        ZombotLogic zombot_logic = obj.GetComponent<ZombotLogic>();
        // The zombot type comes from the dispatch case (0, 1 or 2). The last argument is a coin
        // flip from Random.value, so each spawn randomly gets true or false.
        zombot_logic.Initialize_Zombot(zombot_type, null, death_rx_pkt, null, UnityEngine.Random.value > 0.5f);
    }




    /// <summary>
    /// Spear and bow knights share this handler; is_spearknight picks both which prefab is created
    /// and which logic component initializes it.
    /// </summary>
    private static void _GIS_HandleEnemyKnight(bool is_spearknight, string[] args) {
        Vector3 pos = GIS_ParseVec(args[1]);

        //death packet
        string death_rx_pkt = (args.Length > 2) ? "GIS_PAK," + args[2] : null;





        //finally
        GameObject obj = level_builder.CreateObjectAtRuntime((is_spearknight) ? LevelBuildLogic.RUNTIME_OBJ.P1_SPEARKNIGHT : LevelBuildLogic.RUNTIME_OBJ.P1_BOWKNIGHT, pos, DIRECTION.NONE);
        // args[3] accepts only "is_mob_type"; any other text throws, even though the knight object
        // has already been created by then.
        bool mob_type = false;
        if (args.Length > 3) {
            if (args[3] == "is_mob_type") {
                mob_type = true;
            } else {
                throw new System.Exception("Unrecognized command passed to Enemy Knight: " + args[3]);
            }
        }


        //spear knight or bow knight
        if (is_spearknight) {
            if (mob_type) {
                obj.GetComponent<SpearKnightLogic>().Initialize_SpearKnight(null, death_rx_pkt, null, true, "real_time_spawn").MakeMobType();
            } else {
                obj.GetComponent<SpearKnightLogic>().Initialize_SpearKnight(null, death_rx_pkt, null, true, "real_time_spawn");
            }
        } else {
            if (mob_type) {
                obj.GetComponent<BowKnightLogic>().Initialize_BowKnight(null, death_rx_pkt, null, true, "real_time_spawn").MakeMobType();
            } else {
                obj.GetComponent<BowKnightLogic>().Initialize_BowKnight(null, death_rx_pkt, null, true, "real_time_spawn");

            }
        }
    }


    /// <summary>
    /// Unlike most spawners, the death pack id in args[2] and the integer in args[3] are both
    /// required here.
    /// </summary>
    private static void _GIS_HandleEnemyTroll(string[] args) {
        Vector3 pos = GIS_ParseVec(args[1]);

        //death packet
        string death_rx_pkt = "GIS_PAK," + args[2];
        int max_project_dist = int.Parse(args[3]);

        //finally
        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_TROLL, pos, DIRECTION.NONE);
        TrollLogic troll_logic = obj.GetComponent<TrollLogic>();
        troll_logic.Initialize_Troll(null, death_rx_pkt, null, false).AdditionalGISInit(max_project_dist);
    }


    /// <summary>
    /// Same argument layout as the troll. The harpy gets a fixed "fg_tiles,-1" setup string and the
    /// integer from args[3] as its extra init.
    /// </summary>
    private static void _GIS_HandleEnemyHarpy(string[] args) {
        Vector3 pos = GIS_ParseVec(args[1]);

        //death packet
        string death_rx_pkt = "GIS_PAK," + args[2];
        int max_project_dist = int.Parse(args[3]);

        //finally
        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_HARPY, pos, DIRECTION.NONE);
        HarpyLogic harpy_logic = obj.GetComponent<HarpyLogic>();
        harpy_logic.InitializeHarpy(false, null, death_rx_pkt, null, "fg_tiles,-1");
        harpy_logic.AdditionalGisInit(max_project_dist);
    }



    /// <summary>
    /// Mirrors the knight handler: an optional death pack id in args[2], then an optional args[3]
    /// that must be "is_mob_type" or the call throws.
    /// </summary>
    private static void _GIS_HandleEnemyBorg(string[] args) {
        Vector3 pos = GIS_ParseVec(args[1]);

        //death packet
        string death_rx_pkt = (args.Length > 2) ? "GIS_PAK," + args[2] : null;

        //finally
        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_BORG, pos, DIRECTION.NONE);
        bool mob_type = false;
        if (args.Length > 3) {
            if (args[3] == "is_mob_type") {
                mob_type = true;
            } else {
                throw new System.Exception("Unrecognized command passed to BORG: " + args[3]);
            }
        }

        if (mob_type) {
            obj.GetComponent<BorgLogic>().Initialize_Borg(null, death_rx_pkt, null, true, "real_time_spawn").MakeMobType();
        } else {
            obj.GetComponent<BorgLogic>().Initialize_Borg(null, death_rx_pkt, null, true, "real_time_spawn");
        }

    }


    /// <summary>
    /// Ninja and viking share this path; both get the "GIS_SPAWNED" mode and a fresh sort order
    /// from GL.
    /// </summary>
    private static void _GIS_HandleEnemyBandit(bool is_viking, string[] args) {
        Vector3 pos = GIS_ParseVec(args[1]);

        //death packet
        string death_rx_pkt = (args.Length > 2) ? "GIS_PAK," + args[2] : null;

        //finally
        GameObject obj = level_builder.CreateObjectAtRuntime((is_viking) ? LevelBuildLogic.RUNTIME_OBJ.P1_VIKING : LevelBuildLogic.RUNTIME_OBJ.P1_NINJA, pos, DIRECTION.NONE);

        //finally
        if(is_viking) {
            VikingLogic viking_logic = obj.GetComponent<VikingLogic>();
            viking_logic.Initialize_Viking(null, death_rx_pkt, null, false, "GIS_SPAWNED", null, GL.M_CreateSortOrder_GameObjects40s());
        } else {
            NinjaLogic ninja_logic = obj.GetComponent<NinjaLogic>();
            ninja_logic.Initialize_Ninja(null, death_rx_pkt, null, false, "GIS_SPAWNED", null, GL.M_CreateSortOrder_GameObjects40s());
        }
    }


    /// <summary>
    /// Krill need a position and a DIRECTION name; nothing else is read.
    /// </summary>
    private static void _GIS_HandleKrill(string[] args) {
        Vector3 pos = GIS_ParseVec(args[1]);
        DIRECTION dir = (DIRECTION)System.Enum.Parse(typeof(DIRECTION), args[2]);

        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_KRILL, pos, DIRECTION.NONE);
        VarmintLogic varmint_logic = obj.GetComponent<VarmintLogic>();
        varmint_logic.InitializeKrill(dir);
    }


    /// <summary>
    /// Birds take only a position; the flight mode "fly_right" and the "fg_tiles,102" string are
    /// fixed.
    /// </summary>
    private static void _GIS_HandleBird(string[] args) {
        Vector3 pos = GIS_ParseVec(args[1]);

        GameObject obj = level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_BIRD, pos, DIRECTION.NONE);
        AnimalLifeSmallLogic float_logic = obj.GetComponent<AnimalLifeSmallLogic>();
        float_logic.InitializeFreeBird("fly_right", null, null, "fg_tiles,102");
    }




    /// <summary>
    /// Layout is SPAWN_pickup,PICKUP_CLASS,count with optional pos$ and use_plat_coin keys. Unlike
    /// most handlers, unknown option keys are silently ignored here.
    /// </summary>
    private static void _GIS_HandleSpawnPickup(string[] args, Vector3 spawn_position) {
        PickupLogic.PICKUP_CLASS pickup_class = (PickupLogic.PICKUP_CLASS)System.Enum.Parse(typeof(PickupLogic.PICKUP_CLASS), args[1]);
        int num_spawns = int.Parse(args[2]);

        bool use_plat_coin = false;
        //the rest of the arguments are optional
        if (args.Length > 3) {
            // The Length check is redundant with the loop bound; with exactly three args the loop
            // body never runs.
            for (int i = 3; i < args.Length; ++i) {
                string[] my_arg = args[i].Split('$');
                //first property is always a key phrase
                if (my_arg[0] == "pos") {
                    spawn_position = GIS_ParseVec(my_arg[1]);
                }
                //ducat or right coin
                else if (my_arg[0] == "use_plat_coin") {
                    use_plat_coin = true;
                }
            }
        }

        //spawn 'em
        item_gen.SpawnPickups(pickup_class, num_spawns, spawn_position, use_plat_coin);
    }






    /// <summary>
    /// args[1] must be a COMPLEX_THING enum name; the explosion appears at the parsed position.
    /// </summary>
    private static void _GIS_HandleSpawnExplosion(string[] args) {
        ItemGenerator.COMPLEX_THING exp_type = (ItemGenerator.COMPLEX_THING)System.Enum.Parse(typeof(ItemGenerator.COMPLEX_THING), args[1]);
        Vector3 my_pos = GIS_ParseVec(args[2]);


        item_gen.CreateExplosion(exp_type, my_pos);
    }




    /// <summary>
    /// money_hide only forces the HUD away, and any class argument is ignored. money_show uses the
    /// class named in args[1], falling back to P1_RAI.
    /// </summary>
    public static void _GIS_HandleMoneyHud(string[] args, bool show_hud) {
        if (!show_hud) {
            hud_money.GIS_ForceHudHide();
            return;
        }

        PickupLogic.PICKUP_CLASS my_class;
        if (args.Length > 1) {
            my_class = (PickupLogic.PICKUP_CLASS)System.Enum.Parse(typeof(PickupLogic.PICKUP_CLASS), args[1]);
        } else {
            my_class = PickupLogic.PICKUP_CLASS.P1_RAI;
        }
        hud_money.GIS_ShowHud(my_class);
    }




    /// <summary>
    /// Switches rooms immediately, with no fade or camera pan, and does not set
    /// level_load_in_progress itself.
    /// </summary>
    private static void _GIS_ChangeScene(string[] args) {
        // A door load that is still fading takes priority, so this command is dropped while it
        // runs.
        if (level_load_in_progress) { return; }

        //args - gale to position at...
        string new_map_name = args[1];
        LevelBuildLogic.door_end_id = int.Parse(args[2]);

        level_builder.OpenLevel(new_map_name);
        gale_script.SendGaleCommand(GALE_CMD.SET_GALE_MODE, 0f);
    }



    /// <summary>
    /// black_bars_in and black_bars_out are presets for ratio 0.2 or 0, both with 1 second, alpha
    /// 0.85 and easeOutQuad. Any other command name falls through to the custom option parser.
    /// </summary>
    private static void _GIS_HandleBlackBars(string[] args) {
        //general black bars in
        if (args[0] == "black_bars_in") {
            screen_covers.BlackBarsMove(0.2f, 1, 0.85f, LeanTweenType.easeOutQuad);
        }else if(args[0] == "black_bars_out") {
            screen_covers.BlackBarsMove(0f, 1, 0.85f, LeanTweenType.easeOutQuad);
        } else {
            //custom options
            float ratio = 0.2f;
            float time = 1f;
            float alpha = 0.85f;
            LeanTweenType tween = LeanTweenType.easeOutQuad;

            // Custom keys are ratio, time, lean and alpha. Unknown keys are ignored silently,
            // unlike haze_screen, which throws on them.
            for (int i = 1; i < args.Length; ++i) {
                string[] options = args[i].Split('$');
                if(options[0] == "ratio") {
                    ratio = float.Parse(options[1]);
                }else if(options[0] == "time") {
                    time = float.Parse(options[1]);
                }else if(options[0] == "lean") {
                    tween = (LeanTweenType)System.Enum.Parse(typeof(LeanTweenType), options[1]);
                }else if(options[0] == "alpha") {
                    alpha = float.Parse(options[1]);
                }
            }
            screen_covers.BlackBarsMove(ratio, time, alpha, tween);
        }
    }





    /// <summary>
    /// Defaults are white at 0.5 peak alpha with 0.25 seconds both in and held; each key$value
    /// overrides one of them, and an unknown key throws.
    /// </summary>
    private static void _GIS_HandleHazeScreen(string[] args) {
        string color = "ffffff";
        float peak_alpha = 0.5f;
        float trans_in = 0.25f;
        float hold_time = 0.25f;
        //in case the command has custom parameters
        for (int i = 1; i < args.Length; ++i) {
            string[] command = args[i].Split('$');
            if(command[0] == "color") {
                color = command[1];
            }else if(command[0] == "alpha") {
                peak_alpha = float.Parse(command[1]);
            }else if(command[0] == "transition") {
                trans_in = float.Parse(command[1]);
            }else if(command[0] == "hold_time") {
                hold_time = float.Parse(command[1]);
            }
            else {
                throw new System.Exception("GIS 'haze_screen' command was given invalid argument! Culprit: " + command[0]);
            }
        }
        screen_covers.HazeScreen(color, peak_alpha, trans_in, hold_time);
    }


    /// <summary>
    /// Applies the amount through the same pickup-effect path as collecting a pickup of that class,
    /// so a negative amount is passed through as a deduction.
    /// </summary>
    private static void _GIS_HandleMoneyAdjust(string[] args) {
        PickupLogic.PICKUP_CLASS type = (PickupLogic.PICKUP_CLASS)Enum.Parse(typeof(PickupLogic.PICKUP_CLASS), args[1]);
        int amt = int.Parse(args[2]);

        save_file.ApplyPickupEffect(type, amt);
    }


    /// <summary>
    /// Forwards one float straight to the sound generator's muffle timeout.
    /// </summary>
    private static void _GIS_HandleMuffleTimeout(string[] args) {
        sound_g.Ocarina_MuffleTimeout(float.Parse(args[1]));
    }


    /// <summary>
    /// Sets the money total directly through the save file's debug setter instead of adding to it.
    /// </summary>
    private static void _GIS_HandleMoneySet(string[] args) {
        int new_amt = int.Parse(args[1]);

        save_file.DEBUG_MoneySetDirect(new_amt);
    }


    /// <summary>
    /// Director integer variables: operation 0 sets, 1 adds, 2 subtracts, 3 rolls a random value. A
    /// missing name is created as 0 first, so VAR_ADD,coins,5 on an unknown name leaves 5.
    /// </summary>
    private static void _GIS_MultiVar_Op(string var_name, int var_amount, int operation) {
        //if variable not created earlier, create it first
        if (!director.var_int_map.ContainsKey(var_name)) {
            director.var_int_map[var_name] = 0;
        }

        //perfom the operation
        if (operation == 0) {
            director.var_int_map[var_name] = var_amount;
        } else if (operation == 1) {
            director.var_int_map[var_name] += var_amount;
        } else if (operation == 2) {
            director.var_int_map[var_name] -= var_amount;
        } else if (operation == 3) {
            // Unity's int Random.Range excludes its upper bound, so VAR_SET_RAND,roll,6 stores 0
            // to 5. Any other operation code leaves the variable untouched.
            director.var_int_map[var_name] = UnityEngine.Random.Range(0, var_amount);
        }
    }




    //remember that a game instrucion string is composed of several of these..
    //defaults if not specified
    public static void _GIS_HandleActionShake(string[] args) {
        // Defaults give a quarter-second shake of 0.0625 units with shake interval 2 and mode 0;
        // options are parsed with the GIS helpers, so random forms are allowed.
        float duration = 0.25f;
        float intensity = 0.0625f;
        int shake_interval = 2;
        int xy_x_y = 0;

        // The loop starts at 1 to skip the command name itself; an unknown key throws and halts
        // the instruction string.
        for (int i = 1; i < args.Length; ++i) {
            string[] command = args[i].Split('$');
            if (command[0] == "duration") {
                duration = GIS_ParseFloat(command[1]);
            } else if (command[0] == "intensity") {
                intensity = GIS_ParseFloat(command[1]);
            } else if (command[0] == "shake_interval") {
                shake_interval = GIS_ParseInt(command[1]);
            } else if (command[0] == "xy_x_y") {
                xy_x_y = GIS_ParseInt(command[1]);
            } else {
                throw new System.Exception("GIS 'action_shake' command was given invalid input string");
            }
        }
        camera_control.ActionShake(duration, intensity, shake_interval, xy_x_y);
    }

    /// <summary>
    /// Default rotate is 20 degrees over 0.25 seconds with 2 iterations; duration, degrees and
    /// iterations may each be overridden, and any other key throws.
    /// </summary>
    public static void _GIS_HandleActionRotate(string[] args) {
        float duration = 0.25f;
        float degrees = 20f;
        int iterations = 2;
        for (int i = 1; i < args.Length; ++i) {
            string[] command = args[i].Split('$');
            if (command[0] == "duration") {
                duration = GIS_ParseFloat(command[1]);
            } else if (command[0] == "degrees") {
                degrees = GIS_ParseFloat(command[1]);
            } else if (command[0] == "iterations") {
                iterations = GIS_ParseInt(command[1]);
            } else {
                throw new System.Exception("GIS 'action_rotate' command was given invalid input string. Culprit: " + command[0]);
            }
        }
        camera_control.ActionRotate(duration, degrees, iterations);
    }


    /// <summary>
    /// Hands one parsed float, which may be a random form, to the director's pause action.
    /// </summary>
    private static void _GIS_HandleActionPause(string[] args) {
        director.ActionPause(GIS_ParseFloat(args[1]));
    }

    /// <summary>
    /// args[1] must be a STAT_UPGRADE enum name; the upgrade is applied through the Gale interface.
    /// </summary>
    private static void _GIS_HandleApplyUpgrade(string[] args) {
        GaleInteracter.STAT_UPGRADE upgrade_type = (GaleInteracter.STAT_UPGRADE)System.Enum.Parse(typeof(GaleInteracter.STAT_UPGRADE), args[1]);

        gale_script.ApplyGaleUpgrade(upgrade_type);
    }


    /// <summary>
    /// args[1] names the track to adjust. The word "all" additionally sets change_cur_bgm; vol or
    /// volume, rate and restart are optional, and unknown keys are ignored.
    /// </summary>
    private static void _GIS_HandleMusicAdjust(string[] args) {
        string bgm_to_adjust = args[1];
        bool change_cur_bgm = bgm_to_adjust == "all";

        //defaults
        float volume = 1f;
        float rate = 1f;
        bool stop_n_restart = false;

        //custom properties (not particularly such that you'd need to specify all since rate/vol adjustments can only come one at a time...)
        for (int i = 2; i < args.Length; ++i) {
            string[] command = args[i].Split('$');
            if (command[0] == "vol" || command[0] == "volume") {
                volume = float.Parse(command[1]);
            } else if (command[0] == "rate") {
                rate = float.Parse(command[1]);
            } else if (command[0] == "restart") {
                //restart song from the beginning
                stop_n_restart = true;
            }
        }
        sound_g.AdjustMusicVolume(bgm_to_adjust, volume, rate, stop_n_restart, change_cur_bgm);
    }


    //Any Alpha command allows you to specify exactly what you want to happen instead of being limited like sprite changes...
    private static void _GIS_HandleAnyAlphaTween(string[] args) {
        // Tweens only the alpha of the named object's first SpriteRenderer, keeping its current
        // RGB. Example: ANY_alpha_tween,door,0,time$2 fades door to transparent over 2 seconds;
        // the default time is 0.5.
        string name = args[1];
        float alpha = float.Parse(args[2]);


        bool use_palette = false;
        //optional parameters
        float tween_time = 1 / 2f;
        int num_args = args.Length;
        for (int i = 3; i < num_args; ++i) {
            string[] command = args[i].Split('$');
            if (command[0] == "time") {
                tween_time = float.Parse(command[1]);
            } else if (command[0] == "using_palette") {
                use_palette = true;
            }
        }


        //we can do it all with juicer
        Transform my_tf = director.name_transform_map[name];
        SpriteRenderer my_sh = my_tf.GetComponentInChildren<SpriteRenderer>();
        Color old_color = my_sh.color;
        // new_color copies r, g and b from the renderer's present color, so any tint applied
        // earlier is preserved through the fade.
        Color new_color = new Color(old_color.r, old_color.g, old_color.b, alpha);


        juicer.J_ColorLerp(my_sh, use_palette, old_color, new_color, tween_time, 0f);
    }



    //GIS command: "alpha_fade_tiles,1,set_immediately"
    private static void _GIS_HandleAlphaFadeTiles(string[] args) {
        // args[1] is the target alpha for the top tile layer; the default fade takes 0.25 seconds.
        float level_to_fade_to = GIS_ParseFloat(args[1]);
        float fade_duration = 0.25f;

        //optional parameters
        bool set_immediately_flag = false;
        for (int i = 2; i < args.Length; ++i) {
            string[] command = args[i].Split('$');
            switch (command[0]) {
                case "duration":
                    fade_duration = GIS_ParseFloat(command[1]);
                    // A duration of exactly 0 is treated the same as the set_immediately flag, and
                    // the flag is passed along with the duration.
                    if(fade_duration == 0) {
                        set_immediately_flag = true;
                    }
                    break;
                case "set_immediately":
                    set_immediately_flag = true;
                    break;

                default: throw new System.Exception("Malformed AlphaFade trigger! unknown property : " + command[0]);
            }
        }
        light_eng.SetTopTileLayerAlpha(level_to_fade_to, fade_duration, set_immediately_flag);
    }



    /// <summary>
    /// Unlike the other handlers, the loop includes args[0]; "zoom_camera" matches no case and is
    /// skipped. Unset lvl and custom reach ForceZoom as -1, and unknown keys are ignored.
    /// </summary>
    private static void _GIS_HandleZoomCamera(string[] command_args) {
        //default
        int cam_level = -1;
        float cam_custom = -1f;
        float time = 1f;

        //custom properties
        foreach (string command_raw in command_args) {
            //extract the command
            string[] command = command_raw.Split('$');
            // "t" and "time" are aliases, so zoom_camera,lvl$2,t$0.5 zooms to level 2 over half a
            // second.
            switch (command[0]) {
                case "lvl":
                    cam_level = GIS_ParseInt(command[1]);
                    break;

                case "custom":
                    cam_custom = GIS_ParseFloat(command[1]);
                    break;

                case "t":
                case "time":
                    time = GIS_ParseFloat(command[1]);
                    break;
            }
        }
        camera_control.ForceZoom(cam_level, time, cam_custom);
    }





    /// <summary>
    /// Defaults to config 0 with an instant switch. The transition value must be smooth (1) or
    /// instant (0), and any other key or value throws.
    /// </summary>
    private static void _GIS_HandleCamConfigChange(string[] args) {
        //defaults: standard config, instant transition
        int id = 0;
        int transition = 0;

        for (int i = 1; i < args.Length; ++i) {
            string[] command = args[i].Split('$');
            //what config?
            switch (command[0]) {
                case "id":
                    id = GIS_ParseInt(command[1]);
                    break;

                //smooth or instant transition switch?
                case "transition":
                    if(command[1] == "smooth") {
                        transition = 1;
                    }else if(command[1] == "instant") {
                        transition = 0;
                    } else {
                        throw new System.Exception("GIS command 'cam_config_change' received a bad transition value");
                    }
                    break;

                default:
                    throw new System.Exception("Malformed Trigger for a camera_config_change");
            }
        }
        camera_control.SwitchCameraConfig(id, transition, false, -1);
    }





    /// <summary>
    /// Options are name, line and take_control in any order. The speaker is resolved only after the
    /// loop, so name may come before or after line. Without a line the director gets -1.
    /// </summary>
    private static void _GIS_HandleCutscene(string[] args) {
        Transform speaker_tf = null;
        string speaker_name = null;
        int line = -1;
        bool take_control = true;

        for (int i = 1; i < args.Length; ++i) {
            string[] options = args[i].Split('$');
            switch (options[0]) {
                case "name":
                    speaker_name = options[1];
                    break;

                case "line":
                    line = DB.GetLine(options[1]);
                    break;

                case "take_control":
                    if(options[1] == "true") {
                        take_control = true;
                    } else if(options[1] == "false") {
                        take_control = false;
                    } else {
                        throw new System.Exception("GIS cmd 'cutscene' received an invalid value for argument 'take_control'");
                    }
                    break;

                default: throw new System.Exception("Malformed specification of a GIS cmd 'cutscene'");
            }
        }
        // A missing speaker name leaves speaker_tf null, and a name absent from the director's map
        // throws here.
        if(speaker_name != null) {
            speaker_tf = director.name_transform_map[speaker_name];
        }
        director.StartCommand(line, speaker_tf, take_control);
    }





    /// <summary>
    /// args[1] is a dialogue key resolved by DB.GetLine. Actions mode is forced off right after the
    /// command starts.
    /// </summary>
    private static void _GIS_HandleQuickGIS(string[] args, bool take_control) {
        //Act as the above function, but immediately begin a throwaway cutscene with no persisting speaker
        int dialogue_line = DB.GetLine(args[1]);
        director.StartCommand(dialogue_line, null, take_control);
        director.ForceActionsModeOff();
    }




    /// <summary>
    /// The palette index comes from the director variable "hair_color", usually set earlier with
    /// VAR_SET, and is 0 when that variable was never created.
    /// </summary>
    private static void _GIS_HandleChangeHair(string[] args) {
        //obtain color via director bucket, default 0 of course
        int palette_index = (director.var_int_map.ContainsKey("hair_color"))? director.var_int_map["hair_color"] : 0;

        //hair palette now easy to lock in
        save_file.SetGeneralInts(SaveFile.SAVE_ENUMS.HAIR_COLOR, palette_index);

        //the save_file method is for haircolor only since nose symbiote has no need for saving color state
        gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.HAIR, palette_index, false);
    }

    /// <summary>
    /// args[2] goes through GIS_ParseInt, so the index can be a literal or an int_rand or int_range
    /// form.
    /// </summary>
    private static void _GIS_HandleGalePaletteChange(string[] args) {
        GALE_PALETTE_GROUP pal_type = (GALE_PALETTE_GROUP)System.Enum.Parse(typeof(GALE_PALETTE_GROUP), args[1]);
        //palette index can be specified by a variable
        int palette_index = GIS_ParseInt(args[2]);

        //the save_file method is for haircolor only since nose symbiote has no need for saving color state
        gale_script.ChangePaletteAndStats(pal_type, palette_index, false);
    }




    private static void _GIS_HandleDisplaySymbol(string[] args) {
        //simple almost
        Vector3 pos = GIS_ParseVec(args[1]);
        DamageNumberLogic.SYMBOL symbol = (DamageNumberLogic.SYMBOL)System.Enum.Parse(typeof(DamageNumberLogic.SYMBOL), args[2]);
        DamageNumberLogic.DISPLAY_STYLE style = (DamageNumberLogic.DISPLAY_STYLE)System.Enum.Parse(typeof(DamageNumberLogic.DISPLAY_STYLE), args[3]);
        item_gen.DisplaySymbol(pos, symbol, style);
    }



    /// <summary>
    /// The translated template is filled with the item name as {0}. Example: a template "Got {0}!"
    /// and item name "Key" display "Got Key!". args[3] may override the default SMALL_ITEM_GET
    /// style.
    /// </summary>
    private static void _GIS_HandleDisplaySmallMsg(string[] args) {
        //show item popups: 
        //display_msg,single_key_name,item_id

        //only handles singular
        string msg = DB.TRANSLATE_map[args[1]];
        string item_name = save_file.FetchNameRequest(args[2]);
        DisplayMessagesLogic.MSG_TYPE msg_type = DisplayMessagesLogic.MSG_TYPE.SMALL_ITEM_GET;
        if(args.Length > 3) {
            msg_type = (DisplayMessagesLogic.MSG_TYPE)System.Enum.Parse(typeof(DisplayMessagesLogic.MSG_TYPE), args[3]);
        }
        // string.Format throws if the template refers to any placeholder above {0}, since only one
        // argument is supplied.
        display_messages.DisplayMessage(string.Format(msg, item_name), msg_type);
    }



    /// <summary>
    /// Same as the handler above but without an item name; the translated text is shown as-is, with
    /// the optional style moved to args[2].
    /// </summary>
    private static void _GIS_HandleDisplaySmallMsg2(string[] args) {
        //show item popups: 
        //display_msg,single_key_name,item_id

        //only handles singular
        string msg = DB.TRANSLATE_map[args[1]];
        DisplayMessagesLogic.MSG_TYPE msg_type = DisplayMessagesLogic.MSG_TYPE.SMALL_ITEM_GET;
        if (args.Length > 2) {
            msg_type = (DisplayMessagesLogic.MSG_TYPE)System.Enum.Parse(typeof(DisplayMessagesLogic.MSG_TYPE), args[2]);
        }
        display_messages.DisplayMessage(msg, msg_type);
    }





    /// <summary>
    /// args[1] picks the receiver. "gale" sends a GALE_CMD with an optional float, "gale_i" sends a
    /// string event to Gale's message component, and any other name is looked up in the director's
    /// map.
    /// </summary>
    private static void _GIS_HandleSendEvent(string[] args) {
        //special case: 
        string who = args[1];
        if(who == "gale") {
            GALE_CMD gale_cmd = (GALE_CMD)System.Enum.Parse(typeof(GALE_CMD), args[2]);
            float dat = (args.Length > 3) ? float.Parse(args[3]) : 0f;
            gale_script.SendGaleCommand(gale_cmd, dat);

        }else if(who == "gale_i") {
            IMessageInterface m_int = (IMessageInterface)gale_script.GetTransform().GetComponent(typeof(IMessageInterface));
            m_int.InformStringEvent(args[2]);

        } else {
            // args[2] decides the call. send_message,gate,5 calls InformEvent(5), while
            // send_message,gate,open calls InformStringEvent("open").
            string email = null;
            int parcel = -1;
            //but parse the mail second arg to see if it's an int or a string
            if (!int.TryParse(args[2], out parcel)) {
                email = args[2];
            }

            //prevents errors when trying to send messages to systems disabled in version 1.0
            if (!director.name_transform_map.ContainsKey(who)) { return; }


            // The cast requires the named object to carry an IMessageInterface component; it is
            // not checked first.
            IMessageInterface m_int = (IMessageInterface)director.name_transform_map[who].GetComponent(typeof(IMessageInterface));
            if (email != null) {
                m_int.InformStringEvent(email);
            } else {
                m_int.InformEvent(parcel);
            }
        }
    }



    /// <summary>
    /// Sends one integer event to every object currently spawned from the pool named in args[1]. An
    /// unknown pool name does nothing instead of throwing.
    /// </summary>
    private static void _GIS_HandleSendAllEvent(string[] args) {
        //hit all kinds of a certain object in the level
        //GIS: send_message_all,P1_OB11_SWITCH_BLADE,8

        string obj_type = args[1];
        int event_id = int.Parse(args[2]);

        // Each spawned object must carry an IMessageInterface. The as-cast yields null otherwise,
        // and the call on that null reference throws.
        if(LevelBuildLogic.prefabs_in_memory.ContainsKey(obj_type)) {
            List<GameObject> spawned = LevelBuildLogic.prefabs_in_memory[obj_type].GetSpawned();
            for (int i = 0; i < spawned.Count; ++i) {
                IMessageInterface m_int = spawned[i].GetComponent(typeof(IMessageInterface)) as IMessageInterface;
                m_int.InformEvent(event_id);
            }
        }
    }




    /// <summary>
    /// Both id and msg must be supplied as key$value options, and any other key throws. Example:
    /// puzzle,id$4,msg$FLIP_ON broadcasts FLIP_ON to puzzle 4.
    /// </summary>
    private static void _GIS_HandlePuzzle(string[] args) {
        PUZZLE_MSG puzzle_msg = PUZZLE_MSG.NONE;
        int puzzle_id = -1;
        for (int i = 1; i < args.Length; ++i) {
            string[] arg_key = args[i].Split('$');
            switch (arg_key[0]) {
                case "id":
                    puzzle_id = GIS_ParseInt(arg_key[1]);
                    break;

                case "msg":
                    puzzle_msg = (PUZZLE_MSG)System.Enum.Parse(typeof(PUZZLE_MSG), arg_key[1]);
                    break;

                default: throw new System.Exception("Malformed specification of a 'puzzle' GIS command");
            }
        }
        // NONE doubles as the "not given" marker, so msg$NONE is rejected the same way as a
        // missing msg.
        if(puzzle_msg == PUZZLE_MSG.NONE || puzzle_id == -1) {
            throw new System.Exception("GIS cmd must have valid 'id' and 'msg' arguments supplied");
        }
        LevelBuildLogic.BroadcastPuzzleMsg(puzzle_id, puzzle_msg);
    }





    private static void _GIS_HandlePuzzleFlip(string[] args) {
        //id should initialize this to the other state
        int id = int.Parse(args[1]);
        // Only a last message of FLIP_OFF turns the puzzle on. Any other last message, including
        // FLIP_ON, sends FLIP_OFF.
        if(LevelBuildLogic._last_puzzle_messages[id] == PUZZLE_MSG.FLIP_OFF) {
            LevelBuildLogic.BroadcastPuzzleMsg(id, PUZZLE_MSG.FLIP_ON);
        } else {
            LevelBuildLogic.BroadcastPuzzleMsg(id, PUZZLE_MSG.FLIP_OFF);
        }
    }


    /// <summary>
    /// Recolors every named object whose name starts with "plate", using the last message sent to
    /// the puzzle id in the rest of its name.
    /// </summary>
    private static void _GIS_HandlePuzzleColorPlates(string[] args) {
        Color CLEARED = GL.C_HexToColor("05ACF8", 255);
        Color BLOCKED = GL.C_HexToColor("243055", 255);

        //detect any switches with that name and json it with a color lerp: "plate"
        foreach (string transform_name in director.name_transform_map.Keys) {
            // The text after the five letters of "plate" must be an integer: "plate12" reads
            // puzzle 12, while a name such as "plateA" throws at int.Parse.
            if (transform_name.StartsWith("plate")) {
                //the first portion is 5, this is required. The next is int
                int id = int.Parse(transform_name.Substring(5));

                //if this object is a switch...?
                SpriteRenderer my_sprite = director.name_transform_map[transform_name].GetComponent<SpriteRenderer>();

                if (LevelBuildLogic._last_puzzle_messages[id] == PUZZLE_MSG.FLIP_OFF) {
                    juicer.J_ColorLerp(my_sprite, false, my_sprite.color, BLOCKED, 0.25f, 0);
                } else {
                    juicer.J_ColorLerp(my_sprite, false, my_sprite.color, CLEARED, 0.25f, 0);
                }
            }
        }
    }










    //moonstone ones
    private static void _GIS_HandleMoonstonesExpend(string[] args) {
        //shortcut around passing into FetchData (save int 9 holds the remaining moonstones)
        save_file.AddToInt(9, -int.Parse(args[1]));
    }





    /// <summary>
    /// Changes the sun or a named LightUnitLogic. Example: light_change,sun,intensity$0.5,time$2.
    /// An unknown key throws; only time and t go through GIS_ParseFloat, while the other numbers
    /// are plain floats.
    /// </summary>
    private static void _GIS_HandleLightChange(string[] args) {
        string target = args[1];

        float intensity = -1f;
        float range = -1f;
        string color = null;
        float transition_time = 0.5f;
        LeanTweenType tween = LeanTweenType.linear;


        //examples: light_change,sun,time$2 | light_change,sun,intensity$0.5 | light_change,sun,intensity$15,range$1 | light_change,SubLight27a,intensity$15,range$0.25,tween$linear,time$1 | light_change,SubLight27a,color$fff,time$0 |. 
        for (int i = 2; i < args.Length; ++i) {
            string[] option = args[i].Split('$');
            switch (option[0]) {
                case "intensity":
                    intensity = float.Parse(option[1]);
                    break;

                case "range":
                    range = float.Parse(option[1]);
                    break;

                case "color":
                    color = option[1];
                    break;

                //optional
                case "time":
                case "t":
                    transition_time = GIS_ParseFloat(option[1]);
                    break;

                case "tween":
                    tween = (LeanTweenType)Enum.Parse(typeof(LeanTweenType), option[1]);
                    break;

                default: throw new System.Exception("Malformed specification of a 'light_change' GIS command. Culprit: " + option[0]);
            }
        }


        //sun or a subsceneic object
        if (target == "sun") {
            // For the sun a color option wins over intensity, and range has no effect on this
            // branch.
            if (color != null) {
                light_eng.TweenSunColor(GL.C_HexToColor(color, 255), transition_time, tween);
            } else {
                light_eng.TweenSunIntensity(intensity, transition_time, tween);
            }
        } else {
            LightUnitLogic my_light = director.name_transform_map[target].GetComponent<LightUnitLogic>();
            // For a named light only one property changes per command: intensity if given, else
            // range, else color. Two of them need two commands.
            if(intensity != -1f) {
                my_light.RealTime_ChangeIntensity(intensity, transition_time, tween);
            }else if(range != -1f) {
                my_light.RealTime_ChangeRange(range, transition_time, tween);
            } else {
                my_light.RealTime_ChangeColor(color, transition_time, tween);
            }
        }
    }




    /// <summary>
    /// args[1] is an int list of controlled tile ids, for example int_list_range(3/5); each one
    /// lerps from the from color to the to color, blue to white over 0.5 seconds by default.
    /// </summary>
    private static void _GIS_Handle_AT_ColorLerp(string[] args) {
        int[] anim_ids = GIS_ParseIntList(args[1]);
        Color A = Color.blue;
        Color B = Color.white;
        float transition_time = 0.5f;

        for (int i = 2; i < args.Length; ++i) {
            string[] options = args[i].Split('$');
            switch (options[0]) {
                case "from_color":
                    A = GL.C_HexToColor(options[1], 255);
                    break;

                case "to_color":
                    B = GL.C_HexToColor(options[1], 255);
                    break;

                case "time":
                case "t":
                    transition_time = GIS_ParseFloat(options[1]);
                    break;

                default: throw new System.Exception("Malformed specification of an 'AT_color_lerp' GIS command");
            }
        }

        //Play the new animation as if the level load were not complete
        for (int i = 0; i < anim_ids.Length; ++i) {
            // The same from color is used for every tile rather than each tile's current color, so
            // all of them jump to A before blending.
            Animator anim = level_builder.GetControlledAnimTile(anim_ids[i]);
            juicer.J_ColorLerp(anim.GetComponent<SpriteRenderer>(), false, A, B, transition_time, 0f);
        }
    }


    /// <summary>
    /// Layout is AT_color,name,hex,seconds, all required; the lerp starts from the renderer's
    /// current color.
    /// </summary>
    private static void _GIS_Handle_AT_ColorLerpOne(string[] args) {
        SpriteRenderer my_sh = director.name_transform_map[args[1]].GetComponent<SpriteRenderer>();

        juicer.J_ColorLerp(my_sh, false, my_sh.color, GL.C_HexToColor(args[2], 255), float.Parse(args[3]), 0f);
    }


    /// <summary>
    /// Only the exact text "off" disables the AnimatedTileLogic; any other value enables it.
    /// </summary>
    private static void _GIS_Handle_AT_EffectEnable(string[] args) {
        AnimatedTileLogic my_anim = director.name_transform_map[args[1]].GetComponent<AnimatedTileLogic>();
        if(args[2] == "off") {
            my_anim.enabled = false;
        } else {
            my_anim.enabled = true;
        }
    }


    /// <summary>
    /// The effect spec may itself contain commas, so args[2] onward is re-joined.
    /// AT_apply_effects,tile,a,b$1 passes "a,b$1".
    /// </summary>
    private static void _GIS_Handle_AT_ApplyEffects(string[] args) {
        AnimatedTileLogic my_anim = director.name_transform_map[args[1]].GetComponent<AnimatedTileLogic>();
        string new_spec = args[2];
        for (int i = 3; i < args.Length; ++i) {
            new_spec = new_spec + "," + args[i];
        }
        my_anim.ApplyAdditionalEffects(new_spec);
    }


    private static void _GIS_Handle_AT_RainbowFlash(string[] args) {
        SpriteRenderer my_sh = director.name_transform_map[args[1]].GetComponent<SpriteRenderer>();
        juicer.J_RainbowFlash(my_sh, float.Parse(args[2]));
    }




    /// <summary>
    /// args[1] is the tile group and anim$N is required. With time$0 the group must be an int list
    /// and each tile switches instantly; otherwise the raw group string and timing go to the
    /// juicer.
    /// </summary>
    private static void _GIS_Handle_AT_PlayInOrder(string[] args) {
        int anim = -1;
        float time = 0.25f;

        for (int i = 2; i < args.Length; ++i) {
            string[] sub_arg = args[i].Split('$');
            switch (sub_arg[0]) {
                case "anim":
                    anim = GIS_ParseInt(sub_arg[1]);
                    break;

                case "time":
                case "t":
                    time = GIS_ParseFloat(sub_arg[1]);
                    break;

                default: throw new System.Exception("Malformed specification of an 'AT_play_in_order' GIS command");
            }
        }
        if (anim == -1) {
            throw new System.Exception("Malformed specification of an 'AT_play_in_order' GIS command. 'anim' arg must be provided");
        }

        //only at the beginning of the level load...
        if (time == 0f) {
            // The immediate path enables each animator first, since a disabled Animator would
            // ignore the new anim value.
            int[] anim_ids = GIS_ParseIntList(args[1]);
            for (int i = 0; i < anim_ids.Length; ++i) {
                Animator anim_obj = level_builder.GetControlledAnimTile(anim_ids[i]);
                anim_obj.enabled = true;
                anim_obj.SetInteger(GL.anim, anim);
            }
        } else {
            //note this command always reserves the right to return control back to player
            juicer.J_AnimatedTilePlayInOrder(args[1], anim, time);
        }
    }





    /// <summary>
    /// Moves the named transform by delta_pos through the juicer over a duration, default 1 second
    /// linear. The error text is shared with the play-in-order handler.
    /// </summary>
    private static void _GIS_Handle_AT_Move(string[] args) {
        string group = args[1];
        Vector3 delta_pos = GIS_ParseVec(args[2]);
        float duration = 1f;
        LeanTweenType tween = LeanTweenType.linear;

        for (int i = 3; i < args.Length; ++i) {
            string[] sub_arg = args[i].Split('$');
            switch (sub_arg[0]) {
                case "duration":
                    duration = float.Parse(sub_arg[1]);
                    break;

                case "tween":
                    tween = (LeanTweenType)Enum.Parse(typeof(LeanTweenType), sub_arg[1]);
                    break;

                default: throw new System.Exception("Malformed specification of an 'AT_play_in_order' GIS command");
            }
        }
        juicer.J_Move(director.name_transform_map[group], delta_pos, duration, tween);
    }


    /// <summary>
    /// Only the object's first SpriteRenderer child rotates, not the named root, so colliders on
    /// the root stay put.
    /// </summary>
    private static void _GIS_Handle_AT_Rotate(string[] args) {
        string group = args[1];
        float degrees = float.Parse(args[2]);
        float duration = 1f;
        LeanTweenType tween = LeanTweenType.linear;

        for (int i = 3; i < args.Length; ++i) {
            string[] sub_arg = args[i].Split('$');
            switch (sub_arg[0]) {
                case "duration":
                    duration = float.Parse(sub_arg[1]);
                    break;

                case "tween":
                    tween = (LeanTweenType)Enum.Parse(typeof(LeanTweenType), sub_arg[1]);
                    break;

                default: throw new System.Exception("Malformed specification of an 'AT_play_in_order' GIS command");
            }
        }
        GameObject anim_obj = director.name_transform_map[group].GetComponentInChildren<SpriteRenderer>().gameObject;
        // LeanTween.rotate drives the euler angles toward (0,0,degrees) as a target, so repeating
        // the command with the same value does not spin further.
        LeanTween.rotate(anim_obj, new Vector3(0, 0, degrees), duration).setEase(tween);
    }



    /// <summary>
    /// Scales the named root object, children included, with the same duration and tween options as
    /// AT_move.
    /// </summary>
    private static void _GIS_Handle_AT_Scale(string[] args) {
        string group = args[1];
        Vector3 delta_size = GIS_ParseVec(args[2]);
        float duration = 1f;
        LeanTweenType tween = LeanTweenType.linear;

        for (int i = 3; i < args.Length; ++i) {
            string[] sub_arg = args[i].Split('$');
            switch (sub_arg[0]) {
                case "duration":
                    duration = float.Parse(sub_arg[1]);
                    break;

                case "tween":
                    tween = (LeanTweenType)Enum.Parse(typeof(LeanTweenType), sub_arg[1]);
                    break;

                default: throw new System.Exception("Malformed specification of an 'AT_play_in_order' GIS command");
            }
        }
        GameObject obj = director.name_transform_map[group].gameObject;
        // LeanTween.scale tweens the local scale to the given vector; vec3(2/2/1) therefore ends
        // at double width and height.
        LeanTween.scale(obj, delta_size, duration).setEase(tween);
    }







    //kind of beastly but matches sound command nicely
    private static void _GIS_HandleBorrowHitbox(string[] args) {
        // The attack stats start from the DB entry keyed by args[2]; knockback force and angle,
        // size, duration and team may then be overridden. The hitbox lasts 0.1 seconds and belongs
        // to the ENEMY side by default.
        Vector3 pos = GIS_ParseVec(args[1]);
        Hitbox.AttackStat AT = new Hitbox.AttackStat();
        AT = DB.AT_map[args[2]];

        float duration = 0.1f;
        Vector2 size = Vector2.one;
        Hitbox.TEAM_ORIENTATION ally = Hitbox.TEAM_ORIENTATION.ENEMY;

        for (int i = 3; i < args.Length; ++i) {
            string[] sub_arg = args[i].Split('$');
            switch (sub_arg[0]) {
                case "kb_force":
                    AT.knock_back_force = float.Parse(sub_arg[1]);
                    break;

                case "kb_angle":
                    AT.knock_back_angle = float.Parse(sub_arg[1]);
                    break;

                case "size":
                    size = GIS_ParseVec(sub_arg[1]);
                    break;

                //optional
                case "duration":
                    duration = float.Parse(sub_arg[1]);
                    break;

                case "orientation":
                    ally = (Hitbox.TEAM_ORIENTATION)System.Enum.Parse(typeof(Hitbox.TEAM_ORIENTATION), sub_arg[1]);
                    break;

                default: throw new System.Exception("Malformed specification of a 'HIT' GIS command");
            }
        }
        // Size arrives through the vector parser and is kept as a Vector2, so any z value given is
        // dropped.
        item_gen.BorrowHitbox(duration, true, pos, size, AT, null, ally);
    }

    /// <summary>
    /// A group made only of digits addresses a controlled animated tile by number; anything else,
    /// such as "door_a" or "-3", is looked up by name.
    /// </summary>
    private static void _GIS_Handle_AT_Play(string[] args) {
        string group = args[1];
        bool use_int = true;
        // An empty group leaves use_int true, because the loop never runs, and int.Parse("") then
        // throws.
        for (int i = 0; i < group.Length; ++i) {
            if (!Char.IsDigit(group[i])) {
                use_int = false;
                break;
            }
        }
        Animator target;
        if (use_int) {
            target = level_builder.GetControlledAnimTile(int.Parse(group));
        } else {
            target = director.name_transform_map[group].GetComponent<Animator>();
        }
        // The animator is enabled before the anim integer is set, so a tile stopped by AT_stop
        // starts again here.
        target.enabled = true;
        target.SetInteger(GL.anim, int.Parse(args[2]));

        //restart the animation!
        if (args.Length > 3 && args[3] == "restart") {
            // Only the exact word "restart" in args[3] rewinds the state to time 0; otherwise the
            // animation continues from wherever it is.
            target.ForceStateNormalizedTime(0f);
        }
    }


    //update animation's rate
    private static void _GIS_Handle_AT_Speed(string[] args) {
        // Uses the same digit test as AT_play to choose tile id or name, enables the animator,
        // then sets its playback speed multiplier.
        string group = args[1];
        bool use_int = true;
        for (int i = 0; i < group.Length; ++i) {
            if (!Char.IsDigit(group[i])) {
                use_int = false;
                break;
            }
        }
        Animator target;
        if (use_int) {
            target = level_builder.GetControlledAnimTile(int.Parse(group));
        } else {
            target = director.name_transform_map[group].GetComponent<Animator>();
        }
        target.enabled = true;
        target.speed = float.Parse(args[2]);
    }



    /// <summary>
    /// Sets a sprite directly on a tile or named object. AT_set picks from the tile sheet array and
    /// AT_item from the item sprite array, both indexed by args[2].
    /// </summary>
    private static void _GIS_Handle_AT_Set(string[] args, bool sets_item = false) {
        string group = args[1];
        bool use_int = true;
        for (int i = 0; i < group.Length; ++i) {
            if (!Char.IsDigit(group[i])) {
                use_int = false;
                break;
            }
        }
        SpriteRenderer target;
        if (use_int) {
            target = level_builder.GetControlledAnimTile(int.Parse(group)).GetComponent<SpriteRenderer>();
        } else {
            target = director.name_transform_map[group].GetComponent<SpriteRenderer>();
        }


        if (sets_item) {
            target.sprite = sprite_lib.all_item_sprites[int.Parse(args[2])];
        } else {
            target.sprite = sprite_lib.p1_tiles[int.Parse(args[2])];
        }
    }




    /// <summary>
    /// The default time of 0 acts at once: args[1] must then be an int list, and each animator is
    /// enabled for resume or disabled for stop.
    /// </summary>
    private static void _GIS_Handle_AT_ResumeStop(string[] args, bool is_resume = true) {
        //defaults
        float time = 0f;

        for (int i = 2; i < args.Length; ++i) {
            //extract the command
            string[] sub_arg = args[i].Split('$');
            switch (sub_arg[0]) {
                case "time":
                case "t":
                    time = GIS_ParseFloat(sub_arg[1]);
                    break;

                default: throw new System.Exception("Malformed specification of an 'AT_play_in_order' GIS command");
            }
        }

        //immediate handle
        if (time == 0f) {
            //the group must have been specified in a busy_working way (specific tile refs), no nesting allowed
            int[] group = GIS_ParseIntList(args[1]);
            // A non-zero time hands the raw group text to the juicer instead, so only the
            // immediate path requires the int list form.
            for (int i = 0; i < group.Length; ++i) {
                Animator anim = level_builder.GetControlledAnimTile(group[i]);
                anim.enabled = is_resume;
            }
            //even though manual, juicer can handle immediate effects....
        } else if (is_resume) {
            juicer.J_AnimatedTileResume(args[1], time);
        } else {
            juicer.J_AnimatedTileStop(args[1], time);
        }
    }








    //Article-15 GIS commands



    private static void _GIS_HandleGisPack(string[] args) {
        // The pack id may be a random int form. The pack's instructions run synchronously inside
        // this command, and the outer string carries on afterwards, unless the pack ends in a
        // DELAY.
        int gis_pack_id = GIS_ParseInt(args[1]);
        GIS_ProcessInstructions(level_builder._GIS_PAK_instruction_map[gis_pack_id], Vector3.zero);
    }




    /// <summary>
    /// args[1] is a save-flag name translated to an index, and args[2] must be the literal true or
    /// false.
    /// </summary>
    private static void _GIS_HandleFileMarkSI(string[] args) {
        int si =save_file.TranslateSaveIndex(args[1]);
        bool new_status;
        // The length check comes after TranslateSaveIndex has already used args[1], so it only
        // guards the boolean argument.
        if (args.Length < 3) {
            throw new System.Exception("GIS command 'FILE_MARK_SI' expects three arguments. Last arg should be 'true' or 'false'");
        }
        if (args[2] == "true") {
            new_status = true;
        }else if(args[2] == "false") {
            new_status = false;
        } else {
            throw new System.Exception("GIS command 'FILE_MARK_SI' expected a boolean value of 'true' or 'false'");
        }
        save_file.MarkBool(si, new_status);
    }


    /// <summary>
    /// Passes the location name straight to the save file unchanged.
    /// </summary>
    private static void _GIS_HandleSetLoc(string[] args) {
        save_file.SetLocFlag(args[1]);
    }



    //switch a boolean variable
    private static void _GIS_HandleFileFlipSI(string[] args) {
        // Reads the current flag through the query language with "SI_TRUE,name" and writes back
        // its opposite, so repeating the command toggles the flag.
        int si = save_file.TranslateSaveIndex(args[1]);

        //if certain condition is met, then write in the other value...
        bool current_value = save_file.QL_EvaluateExpression("SI_TRUE," + args[1]);
        bool opposite_value = !current_value;
        save_file.MarkBool(si, opposite_value);
    }


    //add to integers
    private static void _GIS_HandleFileIntegerAdd(string[] args) {
        // Unlike FILE_MARK_SI, the save slot here is a raw integer index, not a translated name.
        int si = int.Parse(args[1]);
        int amount = int.Parse(args[2]);
        save_file.AddToInt(si, amount);
    }



    //getting an item

    private static void _GIS_HandleItemAdd(string[] args, bool fill_up = false) {
        // Adds an item and announces it. Example: ITEM_add,40,3 adds three of item 40 and shows
        // the multiple-item message; ITEM_fill asks the save file for an amount with 99 as the
        // second argument instead of reading args[2].
        int item_id = GIS_ParseInt(args[1]);

        //don't print if the item is marked MUTE
        bool mute_response = (DB.ITEM_DEFS[item_id].commands.IndexOf("MUTE") != -1);

        // The item is added to the inventory before any feedback, so a MUTE item is still granted
        // and only the sound and message are skipped.
        int howmuch = (fill_up) ? save_file.HowMuchCanBeAdded(item_id, 99) : GIS_ParseInt(args[2]);
        save_file.AddItemToolOrStatusIdToInventory(item_id, howmuch, false);

        //now alert player of the item gotten, display a small messages
        if (!mute_response) {
            sound_g.PlayGlobalCommonSfx(133, 1f, 1f, 2);
        }
        string received_msg;
        // Counts above 1 use the plural template with {0} the count and {1} the name; 1 or 0 use
        // the singular template.
        if (howmuch > 1) {
            received_msg = DB.TRANSLATE_map["ITEM_RECEIVE_MULTIPLE"];
            received_msg = string.Format(received_msg, howmuch, DB.ITEM_DEFS[item_id].item_name);
        } else {
            received_msg = DB.TRANSLATE_map["ITEM_RECEIVE"];

            // Items whose commands contain FREE get an inline sprite tag in front of their name in
            // the singular message.
            if(DB.ITEM_DEFS[item_id].commands.IndexOf("FREE") != -1) {
                received_msg = string.Format(received_msg, "<sprite=30>" + DB.ITEM_DEFS[item_id].item_name);
            } else {
                received_msg = string.Format(received_msg, DB.ITEM_DEFS[item_id].item_name);
            }
        }
        if (!mute_response) {
            display_messages.DisplayMessage(received_msg, DisplayMessagesLogic.MSG_TYPE.SMALL_ITEM_GET);
        }

        // When the item's classification casts to 0, the tool HUD and the thing wheel graphics are
        // redrawn so the new item shows up at once.
        if((int)DB.ITEM_DEFS[item_id].classification == 0) {
            thing_wheel.UpdateToolHudGraphics();
            thing_wheel.UpdateWheelGraphics();
        }
    }




    /// <summary>
    /// Both the item id and the amount accept random int forms.
    /// </summary>
    private static void _GIS_HandleItemRemove(string[] args) {
        int item_id = GIS_ParseInt(args[1]);
        int amt = GIS_ParseInt(args[2]);
        save_file.RemoveItemToolOrStatusIdFromInventory(item_id, amt);
    }











    //GIS takes the barebones enums, calls lookup commands corresponding to extracted enums, and sends Instructions
    public static void GIS_ProcessInstructions(string instructions, Vector3 spawn_position = default(Vector3)) {
        //empty strings no run
        if (string.IsNullOrEmpty(instructions)) { return; }
        // All spaces are stripped before splitting, so arguments such as names and translation
        // keys can never contain a space.
        instructions = instructions.Replace(" ", string.Empty);
        // Commands run left to right; each one is split on commas into args, and args[0] selects
        // the case.
        string[] all_args_array = instructions.Split('|');

        for (int cmd_queue = 0; cmd_queue < all_args_array.Length; ++cmd_queue) {
            //individual commands...
            string cur_args = all_args_array[cmd_queue];
            string[] args = cur_args.Split(',');

            switch (args[0]) {
                // NOTHING ends the whole instruction string, not just this command.
                case "NOTHING":
                    return;


                //1. O.W.P. triggering
                case "ABORT_IF":
                    // The condition text is taken from the raw command after the 9 characters of
                    // "ABORT_IF,", so the expression keeps its own commas. A true result abandons
                    // the rest of the string.
                    if (save_file.QL_EvaluateExpression(cur_args.Substring(9))) {
                        return;
                    }
                    break;

                //inverted version of above
                case "CONTINUE_IF":
                    // The inverse of ABORT_IF: 12 characters of "CONTINUE_IF," are skipped, and
                    // the string stops when the expression is false.
                    if (!save_file.QL_EvaluateExpression(cur_args.Substring(12))) {
                        return;
                    }
                    break;

                //a GIS pack (reference) exists if comparison to sample string 'true' is equal..., otherwise we should not execute that pack
                case "GP_IF_SUCC":
                    if (save_file.QL_EvaluateExpression(cur_args.Substring(13))) {
                        // The pack id is the single character at index 11, so
                        // GP_IF_SUCC,4,SI_TRUE,x runs "GIS_PAK,4" when the expression after index
                        // 13 holds. Commands after it are skipped once the pack runs.
                        GIS_ProcessInstructions("GIS_PAK," + cur_args[11], Vector3.zero);
                        return;
                    }
                    break;







                //effects
                case "action_shake":
                    _GIS_HandleActionShake(args);
                    break;

                case "action_rotate":
                    _GIS_HandleActionRotate(args);
                    break;

                case "action_pause":
                    _GIS_HandleActionPause(args);
                    break;

                case "apply_upgrade":
                    _GIS_HandleApplyUpgrade(args);
                    break;


                //alpha translations
                case "ANY_alpha_tween":
                    _GIS_HandleAnyAlphaTween(args);
                    break;

                case "alpha_fade_tiles":
                    _GIS_HandleAlphaFadeTiles(args);
                    break;

                case "screen_fade_black":
                    // Starts a fade with no callback, so nothing else is sequenced on its
                    // completion.
                    tv_hud.FadeToBlack(null, float.Parse(args[1]));
                    break;

                case "screen_fade_clear":
                    tv_hud.FadeToClear(float.Parse(args[1]));
                    break;

                case "black_bars_in":
                case "black_bars_out":
                case "black_bars_move":
                    _GIS_HandleBlackBars(args);
                    break;

                case "haze_screen":
                    _GIS_HandleHazeScreen(args);
                    break;






                //Scene management
                case "change_scene":
                    _GIS_ChangeScene(args);
                    break;





                //particle special

                case "lpart":
                case "l_part":
                    _GIS_HandleLingeringParticles(args);
                    break;

                case "cpart":
                case "c_part":
                    _GIS_HandleCustomParticles(args, Vector3.zero, null);
                    break;

                case "j_sparklight":
                    _GIS_HandleSparkLight(args);
                    break;

                // Clears object codes through the save file with the same false argument the debug
                // clear path does not use.
                case "clear":
                    save_file.ClearObjectCodes(false);
                    break;


                case "cline":
                    _GIS_HandleClineParticles(args);
                    break;








                //Sounds (minus SPF)
                case "common_sfx":
                    // The four sound cases share one handler and differ only by the common and
                    // global flags; every one starts from a zero position unless pos$ is given.
                    _GIS_HandleSfx(args, true, Vector3.zero, false);
                    break;

                case "uncommon_sfx":
                    _GIS_HandleSfx(args, false, Vector3.zero, false);
                    break;

                case "rand_sfx":
                    _GIS_HandleRandSfx(args);
                    break;

                case "global_common_sfx":
                    _GIS_HandleSfx(args, true, Vector3.zero, true);
                    break;

                case "global_uncommon_sfx":
                    _GIS_HandleSfx(args, false, Vector3.zero, true);
                    break;


                case "music_adjust":
                    _GIS_HandleMusicAdjust(args);
                    break;








                //camera
                case "zoom_camera":
                    _GIS_HandleZoomCamera(args);
                    break;


                //configuration changes
                case "cam_config_change":
                    _GIS_HandleCamConfigChange(args);
                    break;


                case "camera_spin":
                    camera_control.SpinCamera(float.Parse(args[1]), float.Parse(args[2]));
                    break;




                //cutscenes
                case "cutscene":
                    _GIS_HandleCutscene(args);
                    break;

                case "gis_cut":
                    _GIS_HandleQuickGIS(args, false);
                    break;




                //communicate
                case "send_message":
                    _GIS_HandleSendEvent(args);
                    break;

                case "send_message_all":
                    _GIS_HandleSendAllEvent(args);
                    break;






                //PUZZLE commands

                case "puzzle":
                    _GIS_HandlePuzzle(args);
                    break;

                case "puzzle_flip":
                    _GIS_HandlePuzzleFlip(args);
                    break;


                case "puzzle_color_plates":
                    _GIS_HandlePuzzleColorPlates(args);
                    break;








                //tile animation specific commands

                case "AT_color_lerp":
                    _GIS_Handle_AT_ColorLerp(args);
                    break;

                case "AT_color":
                    _GIS_Handle_AT_ColorLerpOne(args);
                    break;

                case "AT_effect_enable":
                    _GIS_Handle_AT_EffectEnable(args);
                    break;

                case "AT_apply_effects":
                case "AT_apply_new_effects":
                    _GIS_Handle_AT_ApplyEffects(args);
                    break;


                //Color Lerp random sample
                case "AT_rainbow_flash":
                    _GIS_Handle_AT_RainbowFlash(args);
                    break;

                //movement
                case "AT_move":
                    _GIS_Handle_AT_Move(args);
                    break;



                //rotation: IMPORTANT EX: AT_rotate,object_name,value (angle),duration,optional_tween
                case "AT_rotate":
                    _GIS_Handle_AT_Rotate(args);
                    break;



                //scale: IMPORTANT EX: AT_scale,object_name,delta_size,duration,optional_tween
                case "AT_scale":
                    _GIS_Handle_AT_Scale(args);
                    break;



                case "AT_play_in_order":
                    _GIS_Handle_AT_PlayInOrder(args);
                    break;

                case "AT_play":
                    _GIS_Handle_AT_Play(args);
                    break;

                case "AT_set":
                    _GIS_Handle_AT_Set(args);
                    break;

                case "AT_item":
                    _GIS_Handle_AT_Set(args, true);
                    break;

                case "AT_speed":
                    _GIS_Handle_AT_Speed(args);
                    break;

                case "AT_resume":
                    _GIS_Handle_AT_ResumeStop(args);
                    break;

                case "AT_stop":
                    _GIS_Handle_AT_ResumeStop(args, false);
                    break;








                //GIS
                case "BRANCH_LINE":
                    director.BranchLine(args[1]);
                    break;


                case "CHANGE_HAIR":
                    _GIS_HandleChangeHair(args);
                    break;

                case "change_gale_palette":
                    _GIS_HandleGalePaletteChange(args);
                    break;




                case "display_small_msg":
                    _GIS_HandleDisplaySmallMsg(args);
                    break;

                case "display_small_msg2":
                    _GIS_HandleDisplaySmallMsg2(args);
                    break;




                case "display_symbol":
                    _GIS_HandleDisplaySymbol(args);
                    break;




                //This GIS will recursively kick of this function with a "real time delay"
                case "DELAY":

                    //setup the recursion
                    string[] trimmed_args = GL.SubArray<string>(all_args_array, (cmd_queue + 1), all_args_array.Length - cmd_queue - 1);
                    // The rest of the instruction string is carved off. Example: "a|DELAY,1.5|b|c"
                    // runs a now, then queues "b|c" to run after 1.5 seconds.
                    float delay_time = GIS_ParseFloat(args[1]);

                    // The queued remainder is rejoined with '|' and given to the juicer, and the
                    // return keeps those commands from also running now.
                    juicer.J_QueueUp_GIS_Commands(delay_time, string.Join("|", trimmed_args));
                    return;



                case "enable_gale_abilities":
                    // Re-enables Gale's abilities from the current status-menu data in the save
                    // file.
                    gale_script.EnableAbilitiesBasedOnInv(save_file.FetchData(MenuLogic.MENU_TYPE.P1_STATUS, true, null));
                    break;


                case "GIS_PACK":
                case "GIS_PAK":
                    _GIS_HandleGisPack(args);
                    break;


                case "FILE_MARK_SI":
                    _GIS_HandleFileMarkSI(args);
                    break;


                case "SET_LOC":
                    _GIS_HandleSetLoc(args);
                    break;


                case "FILE_FLIP_SI":
                    _GIS_HandleFileFlipSI(args);
                    break;


                case "FILE_ERASE_POC":
                    save_file.POC_Erase(args[1]);
                    break;


                case "FILE_ERASE_OC":
                    save_file.OC_Erase(args[1]);
                    break;


                case "FILE_MARK_OC":
                    save_file.OC_WriteAndDoGisCmd(args[1]);
                    break;



                //Alt. OC write
                case "FILE_MARK_POC":
                case "POC_WRITE":
                    save_file.POC_Write(args[1]);
                    break;

                case "XOC_WRITE":
                    save_file.XOC_Write(args[1]);
                    break;



                //add to integer
                case "FILE_INTEGER_ADD":
                    _GIS_HandleFileIntegerAdd(args);
                    break;



                case "HIT":
                    _GIS_HandleBorrowHitbox(args);
                    break;




                //hud zoom
                case "hud_in":
                    // Orthographic size is half the camera's view height in world units, so 12
                    // shows 24 units of HUD space and 1 shows only 2.
                    gui_camera.orthographicSize = 12;
                    break;


                case "hud_out":
                    gui_camera.orthographicSize = 1;
                    break;



                case "hud_off_screen":
                    // Both cases move the same four HUD pieces together, heart, stamina, tool
                    // wheel and camera HUD, so they never end up half shown.
                    hud_heart.OnScreen(false);
                    hud_stamina.OnScreen(false);
                    thing_wheel.ToolHudOnScreen(false);
                    CamHudLogic.OnScreen(false);
                    break;

                case "hud_on_screen":
                    hud_heart.OnScreen(true);
                    hud_stamina.OnScreen(true);
                    thing_wheel.ToolHudOnScreen(true);
                    CamHudLogic.OnScreen(true);
                    break;



                case "ITEM_add":
                    _GIS_HandleItemAdd(args);
                    break;

                case "ITEM_fill":
                    _GIS_HandleItemAdd(args, true);
                    break;


                case "ITEM_remove":
                    _GIS_HandleItemRemove(args);
                    break;


                case "SELL_equipped_item":
                    save_file.SellToolEquippedItem();
                    break;





                //Two specialized particle commands
                case "particle_emitter":
                    _GIS_HandleParticleEmitter(args);
                    break;

                case "particle_sweat":
                    p_g.NEWTYPE_BitsConicalBlast(9, 90f, 180f, 1, GIS_ParseVec(args[1]), "00ffff", 15f, 10f, true);
                    break;






                case "juice_wobble":
                    _GIS_HandleJuiceWobble(args);
                    break;




                case "juice_burst_light":
                    _GIS_HandleJuiceBurstLight(args);
                    break;






                //misc small effects
                case "lamp_off":
                    gale_script.SendGaleCommand(GALE_CMD.EXTINGUISH_LIGHT_SILENT, 0f);
                    break;




                case "LOAD_NEW_MUSIC":
                    sound_g.PlayMusic(args[1]);
                    break;








                case "gale_kain":
                    gale_script.SendGaleCommand(GALE_CMD.GALE_KAIN, 0f);
                    break;

                case "gale_all_bright":
                    gale_script.SendGaleCommand(GALE_CMD.GALE_ALL_BRIGHT, 0f);
                    break;




                case "light_change":
                    _GIS_HandleLightChange(args);
                    break;




                //as unique as they come (new idea)
                case "moonstones_expend":
                    _GIS_HandleMoonstonesExpend(args);
                    break;




                case "erase_npc_overrides":
                    _GIS_HandleEraseNpcOverrides(args);
                    break;

                case "shrink_talk_range":
                    _GIS_HandleFixNpcTalkRange(args, false);
                    break;

                case "fix_talk_range":
                    _GIS_HandleFixNpcTalkRange(args, true);
                    break;

                case "override_npc_anim":
                    _GIS_HandleOverrideNpcAnim(args, true);
                    break;

                case "override_npc_idle_anim":
                    _GIS_HandleOverrideNpcAnim(args, false);
                    break;







                case "PARALLAX_ON":
                    level_builder.parallax_scrollers[int.Parse(args[1])].EnableLayer(true);
                    break;

                case "PARALLAX_OFF":
                    level_builder.parallax_scrollers[int.Parse(args[1])].EnableLayer(false);
                    break;




                case "PARALLAX_SPD_X":
                    level_builder.parallax_scrollers[int.Parse(args[1])].SetAutoSpeedX(float.Parse(args[2]));
                    break;

                case "PARALLAX_SPD_Y":
                    level_builder.parallax_scrollers[int.Parse(args[1])].SetAutoSpeedY(float.Parse(args[2]));
                    break;

                //special case
                case "PARALLAX_SPD_XY":
                    // XY sets both axes of the layer to the same args[2] value; differing speeds
                    // need separate X and Y commands.
                    level_builder.parallax_scrollers[int.Parse(args[1])].SetAutoSpeedX(float.Parse(args[2]));
                    level_builder.parallax_scrollers[int.Parse(args[1])].SetAutoSpeedY(float.Parse(args[2]));
                    break;

                case "PARALLAX_ADD_Y":
                    level_builder.parallax_scrollers[int.Parse(args[1])].SetAddY(float.Parse(args[2]));
                    break;







                case "put":
                    _GIS_HandlePut(args);
                    break;

                case "reload_common_sfx":
                    sound_g.ReloadCommonSfx(int.Parse(args[1]), args[2]);
                    break;

                case "reset_global_timer":
                    director.global_timer = 0;
                    break;

                case "return_to_checkpoint":
                    gale_interacter.ReturnToCheckpoint();
                    break;


                case "record_checkpoint":
                    _GIS_HandleRecordCheckpoint(args);
                    break;




                case "recycle":
                    // Recycling a name missing from the map is silently skipped. The map entry
                    // itself stays after recycling unless remove_transform_map is also sent.
                    if(director.name_transform_map.ContainsKey(args[1])) {
                        director.name_transform_map[args[1]].Recycle();
                    }
                    break;

                case "remove_transform_map":
                    director.name_transform_map.Remove(args[1]);
                    break;


                case "recycle_all":
                    _GIS_HandleRecycleAll(args);
                    break;




                case "set_physics_layer":
                    _GIS_SetPhysicsLayer(args);
                    break;

                //miscellaneous one-offs
                case "SILENCE_ALL_NPCS":
                    _GIS_SilenceAllNpcs();
                    break;






                case "SLOTS_MAX_INCREASE":
                    // Raises the save file's slot cap by exactly one per command.
                    save_file.SLOTS_MAX += 1;
                    break;




                //2 summoning commands
                case "SPAWN_enemy_at_pos":
                    // Only the at-position variant receives the caller's spawn position.
                    level_builder.GIS_CreateEnemyAtPosition(args, spawn_position);
                    break;

                case "SPAWN_enemy":
                    level_builder.GIS_CreateEnemyDeprec(args);
                    break;




                case "SPAWN_world_foe":
                    item_gen.GIS_SummonWorldMapFoe(false, GIS_ParseVec(args[1]));
                    break;

                case "SPAWN_world_foe_chaser":
                    item_gen.GIS_SummonWorldMapFoe(true, GIS_ParseVec(args[1]));
                    break;



                case "SPAWN_target":
                    _GIS_HandleSpawnTarget(args);
                    break;



                case "SPAWN_flag":
                    _GIS_HandleSpawnFlag(args);
                    break;



                case "SPAWN_liftable":
                    _GIS_HandleSpawnLiftable(args);
                    break;



                case "SPAWN_loot":
                    _GIS_HandleSpawnLoot(args, spawn_position);
                    break;


                case "SPAWN_tumbleweed":
                    _GIS_HandleTumbleWeed(args);
                    break;

                case "SPAWN_rock":
                    _GIS_HandleSpawnRock(args, 1, ProjectileLogic.PROJECTILE_TYPE.P1_FELL_ROCK);
                    break;

                case "SPAWN_rock2":
                    _GIS_HandleSpawnRock(args, 1, ProjectileLogic.PROJECTILE_TYPE.P1_FELL_ROCK_2);
                    break;



                case "SPAWN_bug":
                    _GIS_HandleBug(args);
                    break;


                case "SPAWN_scrapper":
                    _GIS_HandleScrapper(args);
                    break;




                case "SPAWN_beam_drone":
                    _GIS_HandleBeamDrone(args);
                    break;



                case "SPAWN_bitbot":
                    _GIS_HandleBitBot(args);
                    break;



                case "SPAWN_sawbot":
                    _GIS_HandleSawBot(args, false);
                    break;

                case "SPAWN_paddlebot":
                    _GIS_HandleSawBot(args, true);
                    break;



                case "SPAWN_krill":
                    _GIS_HandleKrill(args);
                    break;

                case "SPAWN_bird":
                    _GIS_HandleBird(args);
                    break;





                case "SPAWN_troll":
                    _GIS_HandleEnemyTroll(args);
                    break;


                case "SPAWN_harpy":
                    _GIS_HandleEnemyHarpy(args);
                    break;




                case "SPAWN_borg":
                    _GIS_HandleEnemyBorg(args);
                    break;



                case "SPAWN_spearknight":
                    _GIS_HandleEnemyKnight(true, args);
                    break;


                case "SPAWN_bowknight":
                    _GIS_HandleEnemyKnight(false, args);
                    break;



                case "SPAWN_ninja":
                    _GIS_HandleEnemyBandit(false, args);
                    break;


                case "SPAWN_viking":
                    _GIS_HandleEnemyBandit(true, args);
                    break;



                case "SPAWN_pickup":
                    _GIS_HandleSpawnPickup(args, spawn_position);
                    break;



                case "SPAWN_rollo":
                    _GIS_HandleSpawnRolloMine(args);
                    break;




                case "SPAWN_flying_mine":
                    _GIS_HandleSpawnFlyingMine(args);
                    break;



                case "SPAWN_easy_turret":
                    _GIS_HandleSpawnEasyTurret(args);
                    break;




                case "SPAWN_white_zombot":
                    _GIS_HandleZombot(args, 0);
                    break;

                case "SPAWN_red_zombot":
                    _GIS_HandleZombot(args, 1);
                    break;

                case "SPAWN_broken_zombot":
                    _GIS_HandleZombot(args, 2);
                    break;






                case "SPAWN_explosion":
                    _GIS_HandleSpawnExplosion(args);
                    break;








                case "money_show":
                    _GIS_HandleMoneyHud(args, true);
                    break;


                case "money_hide":
                    _GIS_HandleMoneyHud(args, false);
                    break;


                case "money_adjust":
                    _GIS_HandleMoneyAdjust(args);
                    break;

                case "muffle_timeout":
                    _GIS_HandleMuffleTimeout(args);
                    break;

                case "demo_money_set":
                    _GIS_HandleMoneySet(args);
                    break;







                //games
                case "GB_TIMER_DISMISS":
                    game_board.TimerDismiss();
                    break;

                case "GB_TIMER_SET":
                    game_board.TimerSet(float.Parse(args[1]));
                    break;

                case "GB_TIMER_START":
                    game_board.TimerStart();
                    break;

                case "GB_TIMER_STOP":
                    game_board.TimerStop();
                    break;


                case "GB_SCORE_DISMISS":
                    game_board.ScoreDismiss();
                    break;

                case "GB_SCORE_SET":
                    game_board.ScoreSet(args[1]);
                    break;

                case "GB_SCORE_ADD":
                    game_board.ScoreAdd(int.Parse(args[1]), false);
                    break;







                case "SAVE":
                    save_file.SaveGame();
                    break;





                //multi-variable system
                case "VAR_ADD":
                    _GIS_MultiVar_Op(args[1], int.Parse(args[2]), 1);
                    break;

                case "VAR_MINUS":
                    _GIS_MultiVar_Op(args[1], int.Parse(args[2]), 2);
                    break;

                case "VAR_SET":
                    _GIS_MultiVar_Op(args[1], int.Parse(args[2]), 0);
                    break;

                case "VAR_SET_RAND":
                    _GIS_MultiVar_Op(args[1], int.Parse(args[2]), 3);
                    break;














                //Commands new to article 14:
                case "RELOAD_LAST_SAVE":
                    save_file.ReloadLastSave();
                    break;

                case "RETURN_TO_TUTORIAL_AREA":
                    save_file.DEBUG_ReturnToTutorialArea();
                    break;

                case "QUIT_TO_TITLE_SCREEN":
                    save_file.DEBUG_QuitToTitleScreen();
                    break;

                case "DEBUG_MARK_TIME":
                    _DebugMarkTime();
                    break;

                case "HACK_ME_OUT":
                    director.HACK_ME_OUT = true;
                    break;

                //still very handy...
                case "HALT_NPC_WALKS":
                    director.HaltAllMoveNpcWalkAnimations();
                    break;

                case "END_GAME_SAVE":
                    save_file.EndGameSave();
                    break;


                case "INIT_GALE":
                    // The whole instruction string, spaces already removed, is handed to Gale's
                    // reinitialization rather than just this command's args.
                    gale_script.GetTransform().GetComponent<GaleLogicOne>().GIS_ReinitializeGale(instructions);
                    break;

                case "speed_run_badge":
                    save_file.GetSpeedRunBadge();
                    break;

                case "MARK_ALL_SAVE":
                    _DebugMarkAllSaves(true);
                    break;

                case "CLEAR_ALL_SAVE":
                    _DebugMarkAllSaves(false);
                    break;



                //System calls
                case "GOD_MODE":
                    gale_script.SendGaleCommand(GALE_CMD.TOGGLE_GOD_MODE, 0f);
                    break;


                case "DEBUG_CALC_COMPLETION":
                    save_file.CalculateTotalCompletion();
                    break;



                case "DEBUG_PP":
                    director.control.RaldavexRemappingTest();
                    break;



                //For debugging purposes
                case "set_res1080":
                    sound_g.PlayGlobalCommonSfx(5, 1f, 1f, 0);
                    // Requests 1920 x 1080 while keeping the current fullscreen setting; the log
                    // reads the monitor's current resolution.
                    Screen.SetResolution(1920, 1080, Screen.fullScreen);
                    Debug.Log("current screen res: " + Screen.currentResolution.width + ", " + Screen.currentResolution.height);
                    break;

                case "set_res720":
                    sound_g.PlayGlobalCommonSfx(5, 1f, 1f, 0);
                    Debug.Log("Screen.resolutions LENGTH = " + Screen.resolutions.Length);
                    // Only logs the last entry of Screen.resolutions and plays a sound; the screen
                    // resolution is not changed.
                    int res_index = Screen.resolutions.Length - 1;
                    Debug.Log("Screen.resolutions [" + res_index + "] = " + Screen.resolutions[res_index].width + ", " + Screen.resolutions[res_index].height);
                    break;



                case "SET_DIFFICULTY":
                    director.IntroSetDifficultyLevel(int.Parse(args[1]));
                    break;



                case "get_badges":
                    save_file.DebugGetAllBadges();
                    break;



                default:
                    // An unknown command is first shown through DebugTexter and then thrown, so no
                    // later commands in the string run.
                    DebugTexter.Inform("Received Unimplemented GIS cmd: " + cur_args, "ffffff");
                    //error for debugging
                    throw new System.Exception("GIS_ProcessInstructions received an invalid GIS command : " + args[0]);

                
            }
        }
    }










    /// <summary>
    /// Writes true into every element of the array the save file returns, or, when clearing, first
    /// clears object codes with true and then writes false into every element.
    /// </summary>
    public static void _DebugMarkAllSaves(bool mark_all_true) {
        //speedrun debug
        if (mark_all_true) {
            bool[] list_of_bools = save_file.DebugRetrieveBoolArray();
            for (int i = 0; i < list_of_bools.Length; ++i) {
                list_of_bools[i] = true;
            }
        } else {
            save_file.ClearObjectCodes(true);

            bool[] list_of_bools = save_file.DebugRetrieveBoolArray();
            for (int i = 0; i < list_of_bools.Length; ++i) {
                list_of_bools[i] = false;
            }
        }
    }




    /// <summary>
    /// Matches screen heights within 120 pixels of 720 (720 / 6), which is 601 to 839. A height of
    /// 800 returns true and 1080 returns false.
    /// </summary>
    public static bool IsHandheldMode() {
        return Mathf.Abs(Screen.height - 720) < (720 / 6);
    }


















    //alert! we're getting close to the end of this sprawling script.


    private static void _DebugMarkTime() {
        // The elapsed time since the previous mark is computed, then the marker moves to now; the
        // first call measures from 0.
        float time_from_last_mark = Time.time - DEBUG_TIME_MARKER;
        DEBUG_TIME_MARKER = Time.time;
    }
    #endregion
}
