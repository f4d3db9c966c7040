/*
 * Reads the game's data sheets through CSVReader.Read and keeps them in static arrays and
 * dictionaries that the rest of the program shares. Dialogue lines, items, badges and the
 * translate map come from a separate sheet for each language, chosen by GAME_LANGUAGE.
 * LoadGameData unpacks settings, swaps fonts and then runs every loader, while ReloadGameData
 * reruns only the language-dependent ones. Attack stats and drop data stay cached between calls
 * and are read again only when the requested pho2 flag differs from _pho2_stats_in_memory. GetLine
 * turns a line id expression into an index into lines, and GetMenuString looks up TRANSLATE_map
 * and fills in the on/off state of accessibility options.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Rewired;

public static class DB
{
    /// <summary>
    /// Maps a sheet ID to its index in lines, which is the sheet row index plus 2. It is cleared
    /// and rebuilt on every dialogue load.
    /// </summary>
    public static Dictionary<string, int> line_id_map    = new Dictionary<string, int>();
    /// <summary>
    /// Attack stats keyed by the NAME column. They are kept between loads and cleared only when the
    /// pho2 flag changes.
    /// </summary>
    public static Dictionary<string, Hitbox.AttackStat> AT_map = new Dictionary<string, Hitbox.AttackStat>();
    /// <summary>
    /// Maps BASE to TRANSLATE_PC. Loading overwrites entries but never clears the map, so a key
    /// that exists only in a previously loaded language file keeps its old text.
    /// </summary>
    public static Dictionary<string, string> TRANSLATE_map = new Dictionary<string, string>();
    /// <summary>
    /// Maps GROUP to DROP_DATA, holding only the rows allowed for the game selected by the last
    /// drop load.
    /// </summary>
    public static Dictionary<string, string> DROP_map = new Dictionary<string, string>();
    /// <summary>
    /// Null, or any value not tested in the loaders, selects the English sheets.
    /// </summary>
    public static string GAME_LANGUAGE = null;

    public static Hitbox.AttackStat t_temp_attack_stat;

    // -------------

    public static string LANG_item_name_prefix     = "<b><size=15><#ffffff>";
    /// <summary>
    /// The prefix opens bold, size and color tags. The suffix closes them, breaks the line and adds
    /// a sprite tag, so the item name goes between the two.
    /// </summary>
    public static string LANG_item_name_suffix     = "</color></size></b>\n<#d7d7d7><size=+4><sprite=15></size>";
    public static string LANG_subcommand_prefix    = string.Empty;
    public static bool   LANG_use_asia_binding_boxes = false;

    /// <summary>
    /// Holds the load_pho2_data value of the last LoadGameData. The attack and drop loaders compare
    /// against it before it is updated, which is how they decide whether their cache is stale.
    /// </summary>
    private static bool _pho2_stats_in_memory;

    /// <summary>
    /// For most keys this returns TRANSLATE_map[options_text] unchanged. For known __OPT_ACCESS_
    /// keys the translated text is a format template: {0} becomes the translated ON or OFF string
    /// for the current setting and {1} becomes a newline. For example, "__OPT_ACCESS_food" with
    /// instant eat active gets TRANSLATE_map["__OPT_ACCESS_ON"] in place of {0}. A key missing from
    /// the map makes the Dictionary indexer throw KeyNotFoundException.
    /// </summary>
    public static string GetMenuString(string options_text)
    {
        if (options_text.StartsWith("__OPT_ACCESS_"))
        {
            if (options_text == "__OPT_ACCESS_food")
            {
                string t_access_on_off = (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_INSTANT_EAT)) ? TRANSLATE_map["__OPT_ACCESS_ON"] : TRANSLATE_map["__OPT_ACCESS_OFF"];
                return string.Format(TRANSLATE_map[options_text], t_access_on_off, "\n");
            }
            if (options_text == "__OPT_ACCESS_energy")
            {
                string t_access_on_off = (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_ENERGY)) ? TRANSLATE_map["__OPT_ACCESS_ON"] : TRANSLATE_map["__OPT_ACCESS_OFF"];
                return string.Format(TRANSLATE_map[options_text], t_access_on_off, "\n");
            }
            if (options_text == "__OPT_ACCESS_msg")
            {
                string t_access_on_off = (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_MESSAGE)) ? TRANSLATE_map["__OPT_ACCESS_ON"] : TRANSLATE_map["__OPT_ACCESS_OFF"];
                return string.Format(TRANSLATE_map[options_text], t_access_on_off, "\n");
            }
            if (options_text == "__OPT_ACCESS_atk")
            {
                string t_access_on_off = (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_ATTACK_STAMINA)) ? TRANSLATE_map["__OPT_ACCESS_ON"] : TRANSLATE_map["__OPT_ACCESS_OFF"];
                return string.Format(TRANSLATE_map[options_text], t_access_on_off, "\n");
            }
            if (options_text == "__OPT_ACCESS_combo")
            {
                string t_access_on_off = (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_COMBO_GUARD)) ? TRANSLATE_map["__OPT_ACCESS_ON"] : TRANSLATE_map["__OPT_ACCESS_OFF"];
                return string.Format(TRANSLATE_map[options_text], t_access_on_off, "\n");
            }
            if (options_text == "__OPT_ACCESS_cook")
            {
                string t_access_on_off = (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_COOKING_HALF)) ? TRANSLATE_map["__OPT_ACCESS_ON"] : TRANSLATE_map["__OPT_ACCESS_OFF"];
                return string.Format(TRANSLATE_map[options_text], t_access_on_off, "\n");
            }
            if (options_text == "__OPT_ACCESS_fish")
            {
                string t_access_on_off = (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_FISHING_NORM)) ? TRANSLATE_map["__OPT_ACCESS_ON"] : TRANSLATE_map["__OPT_ACCESS_OFF"];
                return string.Format(TRANSLATE_map[options_text], t_access_on_off, "\n");
            }
            if (options_text == "__OPT_ACCESS_bubble")
            {
                string t_access_on_off = (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_BUBBLE_TILT)) ? TRANSLATE_map["__OPT_ACCESS_ON"] : TRANSLATE_map["__OPT_ACCESS_OFF"];
                return string.Format(TRANSLATE_map[options_text], t_access_on_off, "\n");
            }
            if (options_text == "__OPT_ACCESS_shake")
            {
                string t_access_on_off = (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_SCREEN_SHAKE)) ? TRANSLATE_map["__OPT_ACCESS_ON"] : TRANSLATE_map["__OPT_ACCESS_OFF"];
                return string.Format(TRANSLATE_map[options_text], t_access_on_off, "\n");
            }
            if (options_text == "__OPT_ACCESS_no_dmg_deg")
            {
                string t_access_on_off = (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_NO_DMG_DEGRADE)) ? TRANSLATE_map["__OPT_ACCESS_ON"] : TRANSLATE_map["__OPT_ACCESS_OFF"];
                return string.Format(TRANSLATE_map[options_text], t_access_on_off, "\n");
            }
            if (options_text == "__OPT_ACCESS_typeB")
            {
                string t_access_on_off = (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_TYPE_B_CHARGE)) ? TRANSLATE_map["__OPT_ACCESS_ON"] : TRANSLATE_map["__OPT_ACCESS_OFF"];
                // This template goes through ParseControlPrompts before formatting, so its control
                // prompt markup is resolved before {0} and {1} are filled in.
                return string.Format(PT2.director.control.ParseControlPrompts(TRANSLATE_map[options_text]), t_access_on_off, "\n");
            }
            if (options_text == "__OPT_ACCESS_LIGHTING")
            {
                // This state comes from the level builder's flag instead of a gale status query,
                // and ON is shown when lighting is disabled.
                string t_access_on_off = (PT2.level_builder.OPT_LIGHTING_DISABLED) ? TRANSLATE_map["__OPT_ACCESS_ON"] : TRANSLATE_map["__OPT_ACCESS_OFF"];
                return string.Format(TRANSLATE_map[options_text], t_access_on_off, "\n");
            }
        }

        // Keys without the __OPT_ACCESS_ prefix, and prefixed keys not matched above, come back
        // without formatting.
        return TRANSLATE_map[options_text];
    }

    /*
    <><><><><><><><><><><><><><><><><><><><><><><><><><><>
    <>                LOAD DIALOGS                                                                       <>
    <><><><><><><><><><><><><><><><><><><><><><><><><><><> */

    public static void LoadGameData(bool load_pho2_data = false)
    {
        // Both steps run before any table is read, and the loaders below choose their sheets by
        // GAME_LANGUAGE.
        PT2.save_file.UnpackSettings();
        PT2.director.SwapAllFonts();

        _LoadDialogueAndCutsceneLines();
        _LoadItemDefinitions();
        // The attack and drop loaders must run before _pho2_stats_in_memory is assigned below,
        // because they compare the new flag against the previous one.
        _LoadAttackStats(load_pho2_data);
        _LoadBadgeDefinitions();
        _LoadTranslateMap();
        _LoadDropData(load_pho2_data);
        PT2.sound_g.LoadAllCommonSfx(load_pho2_data);

        // Assigned last, so the cache checks above saw the value from the previous call.
        _pho2_stats_in_memory = load_pho2_data;
    }

    /// <summary>
    /// Rereads only the language-dependent tables. Attack stats, drops and sounds are left as they
    /// are, and no settings unpack or font swap happens.
    /// </summary>
    public static void ReloadGameData()
    {
        _LoadDialogueAndCutsceneLines();
        _LoadItemDefinitions();
        _LoadTranslateMap();
        _LoadBadgeDefinitions();
    }

    /// <summary>
    /// Accepts three forms. All digits is parsed directly, so "57" gives 57. A bare ID is looked up
    /// in line_id_map. "ID+offset" adds the offset to the ID's index, so an ID at index 10 with
    /// "ID+3" gives 13, and "ID+-2" gives 8. An empty string leaves is_single_number true, so
    /// int.Parse("") throws FormatException. Only the first two parts of a split are used.
    /// </summary>
    public static int GetLine(string line_id_expression)
    {
        bool is_single_number = true;
        for(int i = 0; i < line_id_expression.Length; i++)
        {
            if (!char.IsDigit(line_id_expression[i]))
            {
                is_single_number = false;
                break;
            }
        }

        if (is_single_number) // actually parse the number
        {
            return int.Parse(line_id_expression);
        }

        string[] t_split = line_id_expression.Split('+');
        if (t_split.Length == 1) // no "+" sigh, try matching the line id from the map
        {
            // An unknown bare ID throws KeyNotFoundException from the dictionary, not the custom
            // message below.
            return line_id_map[line_id_expression];
        }
        else if (!line_id_map.ContainsKey(t_split[0]))
        {
            throw new System.Exception("Could not find DB line : "+t_split[0]);
        }
        return (line_id_map[t_split[0]] + int.Parse(t_split[1]));
    }

    /// <summary>
    /// Rebuilds lines, putting sheet row i at index i+2 so that slots 0 and 1 stay null. Each entry
    /// is the row's CODE, then "||||", then an optional speaker header, then the LINE text.
    /// </summary>
    private static void _LoadDialogueAndCutsceneLines()
    {
        line_id_map.Clear();
        string t_path = null;
        if (GAME_LANGUAGE == "RUSSIAN")
        {
            t_path = "Data/RUS_lines";
        }
        else if (GAME_LANGUAGE == "FRENCH")
        {
            t_path = "Data/FRE_lines";
        }
        else if (GAME_LANGUAGE == "GERMAN")
        {
            t_path = "Data/GER_lines";
        }
        else if (GAME_LANGUAGE == "PORTUGUESE")
        {
            t_path = "Data/POR_lines";
        }
        else if (GAME_LANGUAGE == "SPANISH")
        {
            t_path = "Data/SPA_lines";
        }
        else if (GAME_LANGUAGE == "JAPANESE")
        {
            t_path = "Data/JPN_lines";
        }
        else if (GAME_LANGUAGE == "CHINESE")
        {
            t_path = "Data/CHN_lines";
        }
        else
        {
            t_path = "Data/ENG_lines";
        }

        List<Dictionary<string,string>> t_contents = CSVReader.Read(t_path);
        // The two extra slots make room for the +2 shift that every row index gets.
        lines = new string[t_contents.Count + 2];
        string t_name_prefix, t_name_color_prefix, t_name_suffix;
        // The Japanese and Chinese headers leave out the italic tags that the other languages wrap
        // around the speaker name.
        if (GAME_LANGUAGE == "JAPANESE" || GAME_LANGUAGE == "CHINESE") {
            t_name_prefix       = "<size=-10><color=#898989><*name_op>- ";
            t_name_color_prefix = "<size=-10><color=#{0}><*name_op>- ";
            t_name_suffix       = " - <*name_ed></color></size><*stop=0.15>\n";
        } else {
            t_name_prefix       = "<i><size=-10><color=#898989><*name_op>- ";
            t_name_color_prefix = "<i><size=-10><color=#{0}><*name_op>- ";
            t_name_suffix       = " - <*name_ed></color></size></i><*stop=0.15>\n";
        }

        for(int i = 0; i < t_contents.Count; ++i)
        {
            var line = t_contents[i];
            string t_line_code = line["CODE"];
            // Segments at odd positions between asterisks are row offsets relative to this row,
            // and they are turned into absolute lines indices. For row i=5, "go*3*" splits into
            // ["go","3",""], segment 1 becomes 3+5+2=10, and the join gives "go10" with the
            // asterisks removed.
            if (t_line_code.IndexOf('*') != -1)
            {
                string[] t_split_codes = t_line_code.Split('*');
                for(int j = 1; j < t_split_codes.Length; j += 2)
                {
                    t_split_codes[j] = (int.Parse(t_split_codes[j]) + i + 2).ToString();
                }
                t_line_code = string.Join(string.Empty, t_split_codes);
            }

            // A plain NAME such as "Guard" gets the grey header. "ff0000,Guard" uses the first
            // part as the hex color and the second as the name, and any later comma parts are
            // dropped.
            if (!string.IsNullOrEmpty(line["NAME"]))
            {
                if (line["NAME"].IndexOf(',') == -1)
                {
                    lines[i+2] = t_line_code + "||||" 
                    + t_name_prefix + line["NAME"] + t_name_suffix
                    + line["LINE"];
                }
                else
                {
                    string[] t_name_color_split = line["NAME"].Split(',');
                    lines[i+2] = t_line_code + "||||" 
                    + string.Format(t_name_color_prefix, t_name_color_split[0]) + t_name_color_split[1] + t_name_suffix
                    + line["LINE"];
                }
            }
            else
            {
                lines[i + 2] = t_line_code + "||||" + line["LINE"];
            }

            string t_id = line["ID"];
            if (!string.IsNullOrEmpty(t_id))
            {
                // Dictionary.Add throws ArgumentException if two rows share an ID. The stored
                // value is the lines index, not the sheet row.
                line_id_map.Add(t_id, (i+2));
            }
        }

        t_contents.Clear();
    }

    /// <summary>
    /// Starts from the English path and overrides it for known languages. The loop starts at 1, so
    /// sheet row 0 is skipped, and row i goes to ITEM_DEFS[i+2], which puts the first parsed row at
    /// slot 3.
    /// </summary>
    private static void _LoadItemDefinitions()
    {
        string t_path = "Data/ENG_items";
        if (GAME_LANGUAGE == "RUSSIAN")
        {
            t_path = "Data/RUS_items";
        }
        else if (GAME_LANGUAGE == "FRENCH")
        {
            t_path = "Data/FRE_items";
        }
        else if (GAME_LANGUAGE == "GERMAN")
        {
            t_path = "Data/GER_items";
        }
        else if (GAME_LANGUAGE == "PORTUGUESE")
        {
            t_path = "Data/POR_items";
        }
        else if (GAME_LANGUAGE == "SPANISH")
        {
            t_path = "Data/SPA_items";
        }
        else if (GAME_LANGUAGE == "JAPANESE")
        {
            t_path = "Data/JPN_items";
        }
        else if (GAME_LANGUAGE == "CHINESE")
        {
            t_path = "Data/CHN_items";
        }

        List<Dictionary<string, string>> t_contents = CSVReader.Read(t_path);
        ITEM_DEFS = new ItemGridLogic.ItemOrToolDef[t_contents.Count + 2];

        for(int i = 1; i < t_contents.Count; ++i)
        {
            var line = t_contents[i];

            ItemGridLogic.ItemOrToolDef t_parsed_def = new ItemGridLogic.ItemOrToolDef();
            t_parsed_def.item_name = line["NAME"];
            t_parsed_def.graphic_id = int.Parse(line["GRAPHIC"]);
            t_parsed_def.flavor_text = line["DESC"];
            // Enum.Parse throws if CLASS does not name an ITEM_CLASS member, and GRAPHIC and LIMIT
            // must be integers.
            t_parsed_def.classification = (ItemGridLogic.ITEM_CLASS) System.Enum.Parse(typeof(ItemGridLogic.ITEM_CLASS), line["CLASS"]);
            t_parsed_def.commands = line["COMMANDS"];
            t_parsed_def.hold_limit = int.Parse(line["LIMIT"]);

            // An empty "$" column gives a price of 0 instead of a parse failure.
            t_parsed_def.price = (string.IsNullOrEmpty(line["$"])) ? 0 : int.Parse(line["$"]);

            ITEM_DEFS[i+2] = t_parsed_def;
        }

        ITEM_DEFS[0].classification = ItemGridLogic.ITEM_CLASS.TOOL; // BLANK TILE ITEM DEF < ------ CRITICALLY IMPORTANT SLEAZY HACK

        // Entry 172 gets an empty name and flavor text after parsing, whatever the sheet holds.
        // The array needs at least 173 slots, so the sheet needs at least 171 rows.
        ITEM_DEFS[172].item_name = string.Empty;
        ITEM_DEFS[172].flavor_text = string.Empty;

        t_contents.Clear();
    }

    /// <summary>
    /// Writes through the indexer, so a duplicate BASE key keeps its last row. Because the map is
    /// not cleared first, a language switch leaves behind any keys the new sheet lacks.
    /// </summary>
    private static void _LoadTranslateMap()
    {
        string t_path = null;
        if (GAME_LANGUAGE == "RUSSIAN")
        {
            t_path = "Data/RUS_misc";
        }
        else if (GAME_LANGUAGE == "FRENCH")
        {
            t_path = "Data/FRE_misc";
        }
        else if (GAME_LANGUAGE == "GERMAN")
        {
            t_path = "Data/GER_misc";
        }
        else if (GAME_LANGUAGE == "PORTUGUESE")
        {
            t_path = "Data/POR_misc";
        }
        else if (GAME_LANGUAGE == "SPANISH")
        {
            t_path = "Data/SPA_misc";
        }
        else if (GAME_LANGUAGE == "JAPANESE")
        {
            t_path = "Data/JPN_misc";
        }
        else if (GAME_LANGUAGE == "CHINESE")
        {
            t_path = "Data/CHN_misc";
        }
        else
        {
            t_path = "Data/ENG_misc";
        }

        List<Dictionary<string, string>> t_contents = CSVReader.Read(t_path);
        for(int i = 0; i < t_contents.Count; ++i)
        {
            var line = t_contents[i];
            TRANSLATE_map[line["BASE"]] = line["TRANSLATE_PC"];
        }

        t_contents.Clear();
    }

    /// <summary>
    /// Builds one rich-text credits string, always from the same sheet whatever the language. A row
    /// with a Category becomes a colored italic header and nothing else of that row is used.
    /// Otherwise a Name becomes an enlarged line, with its Reason, if any, in smaller dark text on
    /// the line above. A row with neither becomes a blank line.
    /// </summary>
    public static string _LoadCreditsFile()
    {
        StringBuilder t_sb = new StringBuilder();
        List<Dictionary<string, string>> t_contents = CSVReader.Read("Data/Phoenotopia 2 - Spread Sheets - Intro Credits File");
        for(int i = 0; i < t_contents.Count; i++)
        {
            var line = t_contents[i];
            string t_value = line["Category"];
            if (!string.IsNullOrEmpty(t_value))
            {
                t_sb.Append("<i><#7bb4c8>" + t_value + "</color></i>\n");
                continue;
            }
            t_value = line["Name"];
            if (!string.IsNullOrEmpty(t_value))
            {
                string t_optional_reason = line["Reason"];
                if (!string.IsNullOrEmpty(t_optional_reason))
                {
                    t_sb.Append("<size=-1.5><#253058>" + t_optional_reason + "</color></size>\n");
                }
                t_sb.Append("<size=+1.25>" + t_value + "</size>\n");
            }
            else
            {
                t_sb.Append("\n");
            }
        }

        t_contents.Clear();
        return t_sb.ToString();
    }

    /// <summary>
    /// Item definitions indexed by sheet row plus 2, filled by _LoadItemDefinitions.
    /// </summary>
    public static ItemGridLogic.ItemOrToolDef[] ITEM_DEFS;
    public static ItemGridLogic.ShopItemDef[]   SHOP_ITEM_DEFS;
    public static ItemGridLogic.DataLogDef[]    DATA_LOG_DEFS;
    public static ItemGridLogic.BadgeDef[]    BADGE_DEFS;
    /// <summary>
    /// Always builds exactly 33 badges from sheet rows 1 to 33. A sheet with fewer than 34 rows
    /// makes the list indexer throw ArgumentOutOfRangeException.
    /// </summary>
    private static void _LoadBadgeDefinitions()
    {
        string t_path = "Data/ENG_badges";
        if (GAME_LANGUAGE == "RUSSIAN")
        {
            t_path = "Data/RUS_badges";
        }
        else if (GAME_LANGUAGE == "FRENCH")
        {
            t_path = "Data/FRE_badges";
        }
        else if (GAME_LANGUAGE == "GERMAN")
        {
            t_path = "Data/GER_badges";
        }
        else if (GAME_LANGUAGE == "PORTUGUESE")
        {
            t_path = "Data/POR_badges";
        }
        else if (GAME_LANGUAGE == "SPANISH")
        {
            t_path = "Data/SPA_badges";
        }
        else if (GAME_LANGUAGE == "JAPANESE")
        {
            t_path = "Data/JPN_badges";
        }
        else if (GAME_LANGUAGE == "CHINESE")
        {
            t_path = "Data/CHN_badges";
        }

        List<Dictionary<string, string>> t_contents = CSVReader.Read(t_path);
        BADGE_DEFS = new ItemGridLogic.BadgeDef[33];

        for(int i = 0; i < BADGE_DEFS.Length; ++i)
        {
            ItemGridLogic.BadgeDef t_parsed_def = new ItemGridLogic.BadgeDef();
            int t_js = i+1; // the sheet has a dummy line at pos 0, so skip it

            t_parsed_def.badge_name  = t_contents[t_js]["NAME"];
            t_parsed_def.graphic_id  = int.Parse(t_contents[t_js]["GRAPHIC"]);
            t_parsed_def.desc        = t_contents[t_js]["DESC"];
            t_parsed_def.commands    = t_contents[t_js]["COMMANDS"];
            t_parsed_def.QL_condition= t_contents[t_js]["CONDITION"];

            BADGE_DEFS[i] = t_parsed_def;
        }

        t_contents.Clear();
    }

    /// <summary>
    /// Returns early when drops are already loaded for the same pho2 flag. Row 0 is skipped. In
    /// pho2 mode rows whose GAME is "1" are excluded, otherwise rows whose GAME is "2" are, and any
    /// other GAME value, including empty, is loaded in both modes. A repeated GROUP keeps its last
    /// row.
    /// </summary>
    private static void _LoadDropData(bool load_pho2_data)
    {
        if (DROP_map.Count > 0 && load_pho2_data == _pho2_stats_in_memory)
        {
            return;
        }
        else if (DROP_map.Count > 0)
        {
            DROP_map.Clear();
        }

        List<Dictionary<string, string>> t_contents = CSVReader.Read("Data/Phoenotopia 2 - Spread Sheets - drop_sheet");
        for(int i = 1; i < t_contents.Count; ++i)
        {
            if (load_pho2_data && t_contents[i]["GAME"] == "1")
            {
                continue;
            }
            else if (!load_pho2_data && t_contents[i]["GAME"] == "2")
            {
                continue;
            }

            string t_group = t_contents[i]["GROUP"];
            string t_data = t_contents[i]["DROP_DATA"];

            DROP_map[t_group] = t_data;
        }

        t_contents.Clear();
    }

    /// <summary>
    /// Uses the same cache rule as the drop loader and is likewise game-dependent only through that
    /// rule, since every row is read regardless of any game column. Row 0 and rows with an empty
    /// NAME are skipped. ATK_CLASS, DMG and KB_FORCE must always parse, while each optional column
    /// is applied only when non-empty and otherwise leaves the field as the new AttackStat
    /// constructed it. An unknown enum name makes Enum.Parse throw.
    /// </summary>
    private static void _LoadAttackStats(bool load_pho2_data)
    {
        if (AT_map.Count > 0 && load_pho2_data == _pho2_stats_in_memory)
        {
            return;
        }
        else if (AT_map.Count > 0)
        {
            AT_map.Clear();
        }

        List<Dictionary<string, string>> t_contents = CSVReader.Read("Data/Phoenotopia 2 - Spread Sheets - AttackStats");
        for(int i = 1; i < t_contents.Count; ++i)
        {
            string t_name = t_contents[i]["NAME"];
            if (t_name == string.Empty)
            {
                continue;
            }

            Hitbox.AttackStat t_parsed_stat = new Hitbox.AttackStat();
            t_parsed_stat.atk_class     = (Hitbox.ATK_CLASS)System.Enum.Parse(typeof(Hitbox.ATK_CLASS), t_contents[i]["ATK_CLASS"]);
            t_parsed_stat.damage_amount = int.Parse(t_contents[i]["DMG"]);
            // float.Parse uses the current culture, so the decimal separator in the sheet must
            // match it.
            t_parsed_stat.knock_back_force = float.Parse(t_contents[i]["KB_FORCE"]);

            string t_parse_string = t_contents[i]["HIT_MATERIAL"];
            if (t_parse_string != string.Empty)
            {
                t_parsed_stat.hitbox_material = (Hitbox.HITBOX_MATERIAL)System.Enum.Parse(typeof(Hitbox.HITBOX_MATERIAL), t_parse_string);
            }

            t_parse_string = t_contents[i]["EFFECT_01"];
            if (t_parse_string != string.Empty)
            {
                t_parsed_stat.atk_effect1 = (Hitbox.ATK_EFFECT)System.Enum.Parse(typeof(Hitbox.ATK_EFFECT), t_parse_string);
            }

            t_parse_string = t_contents[i]["EFFECT_02"];
            if (t_parse_string != string.Empty)
            {
                t_parsed_stat.atk_effect2 = (Hitbox.ATK_EFFECT)System.Enum.Parse(typeof(Hitbox.ATK_EFFECT), t_parse_string);
            }

            t_parse_string = t_contents[i]["SIDE_EFFECTS"];
            if (t_parse_string != string.Empty)
            {
                t_parsed_stat.side_effects = t_parse_string;
            }

            t_parse_string = t_contents[i]["PROJ_RXN_TO_GND"];
            if (t_parse_string != string.Empty)
            {
                t_parsed_stat.proj_rxn_to_ground = (Hitbox.PROJ_RXN_TO_GROUND)System.Enum.Parse(typeof(Hitbox.PROJ_RXN_TO_GROUND), t_parse_string);
            }

            t_parse_string = t_contents[i]["MAX_DMG"];
            if (t_parse_string == string.Empty)
            {
                // An empty MAX_DMG means a damage cap of 9999.
                t_parsed_stat.max_damage_limit = 9999;
            }
            else
            {
                t_parsed_stat.max_damage_limit = int.Parse(t_parse_string);
            }

            t_parse_string = t_contents[i]["KB_ANGLE"];
            if (t_parse_string != string.Empty)
            {
                t_parsed_stat.knock_back_angle = float.Parse(t_parse_string);
            }

            t_parse_string = t_contents[i]["MULTIDIR_KB"];
            // Only an exact "Y" turns a flag on. Any other value, lowercase "y" included, leaves
            // it as constructed.
            if (t_parse_string == "Y")
            {
                t_parsed_stat.multi_directional_knock = true;
            }

            t_parse_string = t_contents[i]["KB_ANGLE_VAR"];
            if (t_parse_string != string.Empty)
            {
                t_parsed_stat.knock_back_angle_variance = float.Parse(t_parse_string);
            }

            t_parse_string = t_contents[i]["IMMUNE_TAG"];
            if (t_parse_string != string.Empty)
            {
                t_parsed_stat.atk_immune_tag = t_parse_string;
            }

            t_parse_string = t_contents[i]["COLLIDE_PT"];
            if (t_parse_string != string.Empty)
            {
                t_parsed_stat.collide_calc_mode = (Hitbox.COLLIDE_PT_CALC_MODE)System.Enum.Parse(typeof(Hitbox.COLLIDE_PT_CALC_MODE), t_parse_string);
            }

            t_parse_string = t_contents[i]["REFLECTABLE"];
            if (t_parse_string == "Y")
            {
                t_parsed_stat.reflectable = true;
            }

            t_parse_string = t_contents[i]["ABSORBABLE"];
            if (t_parse_string == "Y")
            {
                t_parsed_stat.absorbable = true;
            }

            t_parse_string = t_contents[i]["X_PRIORITY"];
            if (t_parse_string != string.Empty)
            {
                t_parsed_stat.extra_priority = float.Parse(t_parse_string);
            }

            t_parse_string = t_contents[i]["COLOR"];
            if (t_parse_string != string.Empty)
            {
                t_parsed_stat.color = t_parse_string;
            }
        
            // A repeated NAME keeps the stats of the last such row.
            AT_map[t_name] = t_parsed_stat;
        }

        t_contents.Clear();
    }

    /// <summary>
    /// Dialogue table filled by _LoadDialogueAndCutsceneLines and indexed by the values that
    /// GetLine returns.
    /// </summary>
    public static string[] lines;
    public static string[] LAZY_OBJs;

    public static void InitializeDB()
    {
        // Lazy level objects: sheet row i becomes LAZY_OBJs[i], stored as "ql/=/name/=/type" for
        // LevelBuildLogic's "LZ" objects.
        List<Dictionary<string, string>> t_contents = CSVReader.Read("Data/lazy_objs");
        // LoadGameData does not call this, so it must be called on its own. Unlike the other
        // loaders, it keeps sheet row 0.
        LAZY_OBJs = new string[t_contents.Count];
        for (int i = 0; i < t_contents.Count; ++i)
        {
            LAZY_OBJs[i] = t_contents[i]["QL"] + "/=/" + t_contents[i]["NAME"] + "/=/" + t_contents[i]["TYPE"];
        }
    }
}
