/*
 * Keeps one player's progress in memory and converts it to and from one comma-separated save
 * string per slot. The state is general counters indexed by SAVE_ENUMS, tool and item slots with
 * stack counts, eight wheel entries that point at slots, status items, badges and 1040 named
 * flags. Saving folds unsaved play time into the counters, writes every field in a fixed order and
 * hands the text to PT2.save_data_handler; loading reads the same positions back and rebuilds
 * stats, HUD and level. Inventory edits keep the equipped pair, the item in use, wheel entries and
 * SLOTS_USED consistent, and the same state answers the '&'-joined QL condition strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Several members reach state through PT2.save_file instead of this (GetSpeedRunBadge,
/// UnpackSettings, ReloadLastSave, _QL_HandleItemCanAdd and some QL phrases), so they act on
/// whichever instance that field holds.
/// </summary>
public class SaveFile {

	/// <summary>
	/// Capacity that SLOTS_USED is measured against. Loading overwrites it from NUM_ITEM_SLOTS and
	/// compaction writes it back there, so after each save or load the field and the general int
	/// agree.
	/// </summary>
	public int SLOTS_MAX = 22;
	/// <summary>
	/// Maps a flag name from the CSV to its index in _booleans. It is filled once in the
	/// constructor and used by TranslateSaveIndex, GetBoolByName and the loops that clear or test
	/// every flag between two named flags; those loops depend on the rows being contiguous in the
	/// sheet.
	/// </summary>
	private readonly Dictionary<string, int> _bool_id_map = new Dictionary<string, int>();
	/// <summary>
	/// Flag index to flag name, only for IDs starting with MOON, HEART or OXY; keys are the same
	/// indexes as in _bool_id_map.
	/// </summary>
	public Dictionary<int, string> _fortune_map = new Dictionary<int, string>();

	/// <summary>
	/// Seconds of accumulated play per regen period. Because realtimeSinceStartup counts seconds,
	/// 1800 means the REGEN flag block is cleared once per 30 minutes of play.
	/// </summary>
	public static float REGEN_INTERVAL = 1800;
	public string DEBUG_save_room = "tutorial_01";
	/// <summary>
	/// Codes of objects already used in the current run; ClearObjectCodes empties it at either
	/// depth.
	/// </summary>
	HashSet<string> _object_codes = new HashSet<string>();
	/// <summary>
	/// Persistent codes survive a shallow ClearObjectCodes and are dropped only by a deep clear or
	/// POC_Erase.
	/// </summary>
	HashSet<string> _persistent_object_codes = new HashSet<string>();
	/// <summary>
	/// Only XOC_Clear empties this set. None of the three code sets is part of the compacted save
	/// string.
	/// </summary>
	HashSet<string> _xtreme_object_codes = new HashSet<string>();

	/// <summary>
	/// Selects the cached string and file name for the save methods: 0 to 3 are game files.
	/// SaveGame sends any other value to the "settings" file, while AccessibilitySave, EndGameSave
	/// and ReloadLastSave treat any other value as slot 3.
	/// </summary>
	public static int save_file_index;

	/// <summary>
	/// Last serialized string for each slot, refreshed on every save. AccessibilitySave,
	/// EndGameSave and ReloadLastSave rebuild from these, so the active slot's string must be set
	/// before those calls or Split runs on null and throws.
	/// </summary>
	public static string file_0_string_data;
	public static string file_1_string_data;
	public static string file_2_string_data;
	public static string file_3_string_data;
	public static string settings;

	/// <summary>
	/// Twenty tool slots holding tool IDs, 0 meaning empty; a tool appears at most once because
	/// _AddToolToSaveData skips an ID it already holds.
	/// </summary>
	int[] _tool_IDs;
	/// <summary>
	/// Sixty-four item slots with a parallel count array: _item_ID_count[i] is the stack size for
	/// the ID at _item_IDs[i]. One ID can fill several slots when its total exceeds hold_limit.
	/// </summary>
	int[] _item_IDs;
	int[] _item_ID_count;
	/// <summary>
	/// Eight wheel entries, each a pair of ID and the slot index it points into; whether that index
	/// refers to the item or tool array follows from the ID's classification. -1 in _wheel_DIs
	/// means no slot.
	/// </summary>
	int[] _wheel_IDs;
	int[] _wheel_DIs;

	/// <summary>
	/// The equipped thing as ID plus slot index; ID 0 with index -1 means nothing equipped. Every
	/// path that moves, merges, sells or empties a slot adjusts this pair.
	/// </summary>
	public int tool_hud_ID;
	public int tool_hud_DI;
	/// <summary>
	/// The item in use as ID plus slot index; UsedUpItem consumes from this slot and
	/// SellToolEquippedItem resets it to 0 and -1.
	/// </summary>
	public int gales_using_item_ID;
	public int gales_using_item_DI;
	/// <summary>
	/// Number of occupied item slots whose commands lack "FREE". _CountSlotsUsed recomputes it from
	/// scratch, while the add, merge, sell and use paths adjust it by one at a time.
	/// </summary>
	public int SLOTS_USED;
	/// <summary>
	/// Indexed by SAVE_ENUMS; all 64 entries are serialized even though the enum names only 25 of
	/// them.
	/// </summary>
	int[] _general_ints;
	/// <summary>
	/// 1040 flags, serialized as one '0' or '1' character each; names resolve to indexes through
	/// _bool_id_map.
	/// </summary>
	bool[] _booleans;
	/// <summary>
	/// 48 status slots, each holding the ID of the status item whose INDEX field names that slot.
	/// </summary>
	int[] _status_inventory;
	bool[] _badges_earned_cache;

	/// <summary>
	/// Realtime mark that unsaved play time is measured from. Each elapsed calculation subtracts it
	/// from Time.realtimeSinceStartup and clamps negatives to 0. _NS_CompactSaveDataAsString resets
	/// it after folding the elapsed time into SECS_PLAYED.
	/// </summary>
	public static float time_file_was_loaded;
	public static float time_on_file_previous;




	/// <summary>
	/// Builds the flag-name map from the CSV and sizes every array to the lengths the save layout
	/// depends on. Changing any length shifts every later field in the string and no longer matches
	/// the fixed badge and flag positions 277 and 278.
	/// </summary>
	public SaveFile() 
	{
		_general_ints = new int[64];
		_booleans = new bool[1040];

		{ // Acquire the Bool ID Map. Also the Fortune map.
			List<Dictionary<string, string>> bool_id_data = CSVReader.Read("Data/Phoenotopia 2 - Spread Sheets - p1_bools");
			for (int i=0; i < bool_id_data.Count; ++i) {
				// Row i of the sheet maps to flag slot i+2, so the first data row is slot 2. A row
				// with an empty ID keeps its slot number but gets no name.
				int bool_index = i + 2;
				if (!string.IsNullOrEmpty(bool_id_data[i]["ID"])) {

					// A repeated ID overwrites the earlier entry, so the later row's index wins.
					this._bool_id_map[bool_id_data[i]["ID"]] = bool_index;

					if (bool_id_data[i]["ID"].StartsWith("MOON")) {
						this._fortune_map[bool_index] = bool_id_data[i]["ID"];
					}
					else if (bool_id_data[i]["ID"].StartsWith("HEART")) {
						this._fortune_map[bool_index] = bool_id_data[i]["ID"];
					}
					else if (bool_id_data[i]["ID"].StartsWith("OXY")) {
						this._fortune_map[bool_index] = bool_id_data[i]["ID"];
					}
				}

			}
		}

		this._tool_IDs = new int[20];
		this._item_IDs = new int[64];
		this._item_ID_count = new int[64];
		this._wheel_IDs = new int[8];
		// Wheel slot indexes start at -1 rather than 0, because 0 is a valid item slot.
		this._wheel_DIs = new int[] {-1,-1,-1,-1, -1,-1,-1,-1};

		_status_inventory = new int[48];
		_badges_earned_cache = new bool[48];

		{
			for (int i=0; i < _status_inventory.Length; ++i) {
				_status_inventory[i] = 0;
			}

			for (int i=0; i < _badges_earned_cache.Length; ++i) {
				_badges_earned_cache[i] = false;
			}
		}

		_general_ints[(int)SAVE_ENUMS.EQUIPPED_DI] = 12;
	}



	/// <summary>
	/// Accepts either a numeric flag index or a flag name: a string made only of digits is parsed,
	/// anything else is looked up. "412" gives 412 and "IN_EDEN" gives its mapped slot. An empty
	/// string counts as all digits and int.Parse throws; an unknown name throws
	/// KeyNotFoundException.
	/// </summary>
	public int TranslateSaveIndex(string save_index_id) {
		
		bool is_number = true;
		for (int i=0; i < save_index_id.Length; ++i) {
			if (!char.IsDigit(save_index_id[i])) {
				is_number = false;
				break;
			}
		}

		if (is_number) {
			return int.Parse(save_index_id);
		}
		else {
			return this._bool_id_map[save_index_id];
		}
	}


	/// <summary>
	/// Clears every flag from IN_EDEN through IN_NOWHERE inclusive and then sets loc_id's flag, so
	/// when loc_id lies in that block exactly one location flag stays set. This relies on the sheet
	/// listing the location flags contiguously.
	/// </summary>
	public void SetLocFlag(string loc_id) {
		// Purge all LOC flags.
		int block_first_index = this._bool_id_map["IN_EDEN"];
		int block_last_slot = this._bool_id_map["IN_NOWHERE"] + 1;
		for (int i=block_first_index; i < block_last_slot; ++i) {
			this._booleans[i] = false;
		}

		// Update the LOC flag.
		int actual_index = this._bool_id_map[loc_id];
		this._booleans[actual_index] = true;
	}


	/// <summary>
	/// Clears the REGEN_FIRST..REGEN_LAST flags whenever play time enters a new period. Play time
	/// is saved SECS_PLAYED plus realtime since time_file_was_loaded, and the period number is that
	/// divided by 1800 and truncated. Example: 5000 saved plus 500 elapsed is 5500, period 3; if
	/// REGEN_ITERATION held 2, it becomes 3 and the block is cleared. SECS_PLAYED itself is not
	/// changed here.
	/// </summary>
	public void TriggerRegen() {
		int elapsed_delta = (int) (Time.realtimeSinceStartup - time_file_was_loaded);
		if (elapsed_delta < 0) {
			elapsed_delta = 0;
		}

		int current_time_played = _general_ints[(int)SAVE_ENUMS.SECS_PLAYED] + elapsed_delta;
		int regen_index = _general_ints[(int)SAVE_ENUMS.REGEN_ITERATION];
		int calc_regen_index = (int) (current_time_played / REGEN_INTERVAL);
		if (regen_index != calc_regen_index) {
			_general_ints[(int)SAVE_ENUMS.REGEN_ITERATION] = calc_regen_index;

			{ // Unset all REGEN bools.
				int block_first_index  = this._bool_id_map["REGEN_FIRST"];
				int block_last_plus_1  = this._bool_id_map["REGEN_LAST"] + 1;
				for (int i=block_first_index; i < block_last_plus_1; ++i) {
					this._booleans[i] = false;
				}
			}
		}
	}

	public void MarkBool(int index, bool val = true) {
		_booleans[index] = val;
	}

	public void DEBUG_OverrideBoolValues(int index, bool val = true) {
		_booleans[index] = val;
	}

	/// <summary>
	/// Returns the live array, so writes by the caller change the save state directly.
	/// </summary>
	public bool[] DebugRetrieveBoolArray() {
		return _booleans;
	}

	public bool GetBool(int index) {
		return _booleans[index];
	}

	public bool GetBoolByName(string bool_name) {
		return _booleans[_bool_id_map[bool_name]];
	}

	public int GetInt(int index) {
		return _general_ints[index];
	}

	public void SetGeneralInts(SAVE_ENUMS index, int value) {
		_general_ints[(int)index] = value;
	}

	/// <summary>
	/// Only the upper bound is enforced: 9990 plus 20 with the default limit stores 9999, while a
	/// negative amount can take the value below zero.
	/// </summary>
	public void IncreaseGeneralInts(SAVE_ENUMS index, int amount, int limit = 9999) {
		int new_val = _general_ints[(int)index] + amount;
		if (new_val > limit) {
			new_val = limit;
		}
		_general_ints[(int)index] = new_val;
	}

	/// <summary>
	/// Unlike IncreaseGeneralInts, this has no cap in either direction.
	/// </summary>
	public void AddToInt(int index, int amount) {
		_general_ints[index] += amount;
	}

	public bool GetBadgeStatus(int index) {
		return this._badges_earned_cache[index];
	}

	public void SetBadgeStatus(int index, bool val) {
		this._badges_earned_cache[index] = val;
	}

	public void DebugGetAllBadges() {
		for (int i=0; i < this._badges_earned_cache.Length; ++i) {
			_badges_earned_cache[i] = true;
		}
	}

	/// <summary>
	/// Sets SPD_RUN_GET when total play time, saved seconds plus unsaved realtime, is at most
	/// 4*3600+60 = 14460 seconds. At 14461 or more it returns before any sound or flag. Play time
	/// is computed as in TriggerRegen but not stored.
	/// </summary>
	public void GetSpeedRunBadge() {
		int elapsed_delta = (int) (Time.realtimeSinceStartup - time_file_was_loaded);
		if (elapsed_delta < 0) {
			elapsed_delta = 0;
		}

		int current_time_played = _general_ints[(int)SAVE_ENUMS.SECS_PLAYED] + elapsed_delta;
		if (current_time_played > 4 * 3600 + 60) {
			return;
		}

		// Finished in time: mark the speedrun bool.
		PT2.sound_g.PlayGlobalCommonSfx(126, 1f, 1f, 2);
		PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("SPD_RUN_GET"), true);
		PT2.sound_g.PlayGlobalUncommonSfx("victory_fanfare", 1f, 1f, 2);
	}



	/// <summary>
	/// Compacts the current state, caches the string for the active slot and writes it through the
	/// handler. Compaction folds unsaved play time into SECS_PLAYED and resets the mark, so a
	/// second save right after adds only the time in between.
	/// </summary>
	public void SaveGame() {
		PT2.sprite_lib.save_circle.InformStringEvent("save_anim");
		this.DEBUG_save_room = LevelBuildLogic.level_name;
		PT2.director.DisallowPausingAndMenus(3);

		string serialized_data;
		string file_name;

		if (save_file_index == 0) {
			file_name = "file_0";
			serialized_data = _NS_CompactSaveDataAsString();
			file_0_string_data = serialized_data;
		}
		else if (save_file_index == 1) {
			file_name = "file_1";
			serialized_data = _NS_CompactSaveDataAsString();
			file_1_string_data = serialized_data;
		}
		else if (save_file_index == 2) {
			file_name = "file_2";
			serialized_data = _NS_CompactSaveDataAsString();
			file_2_string_data = serialized_data;
		}
		else if (save_file_index == 3) {
			file_name = "file_3";
			serialized_data = _NS_CompactSaveDataAsString();
			file_3_string_data = serialized_data;
		}
		else {
			file_name = "settings";
			serialized_data = _NS_CompactSaveDataAsString();
			settings = serialized_data;
		}

		PT2.save_data_handler.save(serialized_data, file_name);
	}


	/// <summary>
	/// Separates key:value entries in the settings string only; game save strings use commas.
	/// </summary>
	const char SEPERATOR = ';';


	/// <summary>
	/// Produces text such as "LANGUAGE:ENGLISH;BGM:0.500;SFX:0.750". LANGUAGE is left out when
	/// unset, and the last entry has no trailing separator, so splitting it yields no empty piece.
	/// Volumes are written with three decimals.
	/// </summary>
	public void SettingsSave() {
		string file_name = "settings";
		string serialized_data = string.Empty;
		StringBuilder serial_builder = new StringBuilder(serialized_data);

		if (!string.IsNullOrEmpty(DB.GAME_LANGUAGE)) {
			serial_builder.Append("LANGUAGE:");
			serial_builder.Append(DB.GAME_LANGUAGE);
			serial_builder.Append(SEPERATOR);
		}

		serial_builder.Append("BGM:" + MusicPlayerLogic.ALL_BGM_VOL.ToString("0.000") + SEPERATOR);
		serial_builder.Append("SFX:" + SoundGenerator.ALL_SFX_VOL.ToString("0.000"));

		serialized_data = serial_builder.ToString();
		PT2.save_data_handler.save(serialized_data, file_name);
	}


	/// <summary>
	/// Reads the settings file; _NS_LoadData creates an empty one if loading fails. Empty data
	/// means no saved settings: the language comes from GetUILanguage and volumes keep their
	/// current values. Otherwise the language defaults to ENGLISH and each key:value pair may
	/// override it. Unknown keys are ignored and SFX is taken as is. BGM is clamped to 0.0009..1,
	/// so "BGM:0" becomes 0.0009. Font parameters are refreshed on both paths once the language is
	/// known.
	/// </summary>
	public void UnpackSettings() {
		
		string seralized_data = PT2.save_file._NS_LoadData("settings", true);

		if (string.IsNullOrEmpty(seralized_data)) {
			// Get the default language.
			DB.GAME_LANGUAGE = SteamManager.GetUILanguage();
			PT2.director.SetFontAssociatedParameters();
			return;
		}


		DB.GAME_LANGUAGE = "ENGLISH";

		string[] required_splits = seralized_data.Split(SEPERATOR);
		for (int i=0; i < required_splits.Length; ++i) {
			string[] sub_splits = required_splits[i].Split(':');

			if (sub_splits[0] == "LANGUAGE") {
				DB.GAME_LANGUAGE = sub_splits[1];
			}
			else if (sub_splits[0] == "SFX") {
				SoundGenerator.ALL_SFX_VOL = float.Parse(sub_splits[1]);
			}
			else if (sub_splits[0] == "BGM") {
				MusicPlayerLogic.ALL_BGM_VOL = float.Parse(sub_splits[1]);
				MusicPlayerLogic.ALL_BGM_VOL = Mathf.Clamp(MusicPlayerLogic.ALL_BGM_VOL, 0.0009f, 1f);
			}
		}
		PT2.director.SetFontAssociatedParameters();
	}


	/// <summary>
	/// Rewrites only the accessibility flags inside the active slot's cached string instead of
	/// compacting the whole state, so play time, inventory and the other fields on disk stay as at
	/// the last save. Field 278 is the flag string. It is padded with '0' to 1040 characters so the
	/// fixed positions up to 1000 exist. The rebuilt string is then written and recached.
	/// </summary>
	public void AccessibilitySave() {
		string serialized_data;
		string file_name;
		if (save_file_index == 0) {
			file_name = "file_0";
			serialized_data = file_0_string_data;
		}
		else if (save_file_index == 1) {
			file_name = "file_1";
			serialized_data = file_1_string_data;
		}
		else if (save_file_index == 2) {
			file_name = "file_2";
			serialized_data = file_2_string_data;
		}
		else {
			file_name = "file_3";
			serialized_data = file_3_string_data;
		}


		// Parse the serial into packets.
		string[] serial_splits = serialized_data.Split(',');


		// Update the bool.
		StringBuilder serial_builder = new StringBuilder(serial_splits[278]);
		while (serial_builder.Length < 1040) {
			serial_builder.Append('0');
		}
		// Each position gets '1' or '0' from the current status query; position 992 is left
		// untouched. These positions change only in the string, not in _booleans, so they reach
		// memory the next time this string is loaded.
		serial_builder[989] = PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_MESSAGE)           ? '1' : '0';
		serial_builder[990] = PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_SCREEN_SHAKE)       ? '1' : '0';
		serial_builder[991] = PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_BUBBLE_TILT)        ? '1' : '0';

		serial_builder[993] = PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_COOKING_HALF)      ? '1' : '0';
		serial_builder[994] = PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_ATTACK_STAMINA)    ? '1' : '0';
		serial_builder[995] = PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_INSTANT_EAT)       ? '1' : '0';
		serial_builder[996] = PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_COMBO_GUARD)       ? '1' : '0';
		serial_builder[997] = PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_ENERGY)            ? '1' : '0';
		serial_builder[998] = PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_FISHING_NORM)      ? '1' : '0';
		serial_builder[999] = PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_NO_DMG_DEGRADE)    ? '1' : '0';
		serial_builder[1000] = PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_TYPE_B_CHARGE)    ? '1' : '0';
		// ACTIVATED_ACCESS is one-way here: it is never cleared. It is set, in memory and at
		// position 988 of the string, the first time any of the five listed options is on; the
		// other options do not set it.
		bool already_activated = this._booleans[this.TranslateSaveIndex("ACTIVATED_ACCESS")];

		if (!already_activated) {
			bool activated_functinality = PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_ATTACK_STAMINA) 
											|| PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_INSTANT_EAT)
											|| PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_COMBO_GUARD)
											|| PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_ENERGY)
											|| PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_NO_DMG_DEGRADE)
											;
			if (activated_functinality) {
				serial_builder[988] = '1';
				this._booleans[this.TranslateSaveIndex("ACTIVATED_ACCESS")] = true;
			}
		}

		serial_splits[278] = serial_builder.ToString();
		serialized_data = String.Join(",", serial_splits);

		PT2.save_data_handler.save(serialized_data, file_name);

		if (save_file_index == 0) {
			file_0_string_data = serialized_data;
		}
		else if (save_file_index == 1) {
			file_1_string_data = serialized_data;
		}
		else if (save_file_index == 2) {
			file_2_string_data = serialized_data;
		}
		else {
			file_3_string_data = serialized_data;
		}
	}

	// The Endgame save is fitted in between.
	public void EndGameSave() {
		// Patches the active slot's cached string rather than compacting. The first six characters
		// of the flag field are replaced by a packet, and the play-time field is advanced; every
		// other field stays as at the last save. In-memory SECS_PLAYED and time_file_was_loaded
		// are not updated.
		string serialized_data;
		string file_name;
		if (save_file_index == 0) {
			file_name = "file_0";
			serialized_data = file_0_string_data;
		}
		else if (save_file_index == 1) {
			file_name = "file_1";
			serialized_data = file_1_string_data;
		}
		else if (save_file_index == 2) {
			file_name = "file_2";
			serialized_data = file_2_string_data;
		}
		else {
			file_name = "file_3";
			serialized_data = file_3_string_data;
		}

		// Gen the endgame packet.
		string endgame_packet = "001";// 001 is the version of this packet.
		{
			// Packet layout: three version characters, then the two result flags, then a reserved
			// '0', six characters in total. Example: ZERO_RUN_CLR unset but zero hearts and zero
			// gems collected, and KATASH2_CLR set, gives "001110".
			if (this.GetBoolByName("ZERO_RUN_CLR")) {
				endgame_packet += "1";
			}else if ((this._general_ints[ (int)SAVE_ENUMS.HEART_RUBIES_COLLECTED]== 0) && (this._general_ints[ (int)SAVE_ENUMS.STAMINA_GEMS_COLLECTED] == 0)) {
				endgame_packet += "1";
			}else {
				endgame_packet += "0";
			}

			if (this.GetBoolByName("KATASH2_CLR")) {
				endgame_packet += "1";
			}else if (this.OC_Exists("prevailed_katash2")) {
				endgame_packet += "1";
			}else {
				endgame_packet += "0";
			}

			// Reserve the last one as '0'.
			endgame_packet += "0";


			string[] serial_splits = serialized_data.Split(',');

			// Add endgame packet.
			string overlay_septet = serial_splits[278];
			// Replaces characters 0 to 5 of the flag string, so on the next load they become
			// _booleans[0] to [5]; "001110" loads as false, false, true, true, true, false.
			// Substring(6) throws if the flag string has fewer than six characters.
			serial_splits[278] = String.Concat(endgame_packet, overlay_septet.Substring(6));

			// Update the playtime 1 last time.
			int elapsed_delta = (int) (Time.realtimeSinceStartup - time_file_was_loaded);
			if (elapsed_delta < 0) {
				elapsed_delta = 0;
			}
			// Field 1 of the split string is general int 0, SECS_PLAYED, because field 0 is the
			// level name.
			int file_time_previous = int.Parse(serial_splits[1]);
			int new_time = file_time_previous + elapsed_delta;
			if (new_time > 3602439) {
				new_time = 3602439;
			}
			serial_splits[1] = new_time.ToString();

			// Repack-up.
			serialized_data = String.Join(",", serial_splits);
		}

		// Save. This will lock-in the file here.
		PT2.save_data_handler.save(serialized_data, file_name);

		if (save_file_index == 0) {
			file_0_string_data = serialized_data;
		}
		else if (save_file_index == 1) {
			file_1_string_data = serialized_data;
		}
		else if (save_file_index == 2) {
			file_2_string_data = serialized_data;
		}
		else {
			file_3_string_data = serialized_data;
		}
	}

	/// <summary>
	/// Clears both run and persistent object codes and the director's variable map, then loads
	/// "limbo" behind a one-second black-bar transition. _SummonGameOverScreen is scheduled for the
	/// same one second, so it runs once that transition time has elapsed.
	/// </summary>
	public void GoToGameOverScreen() {
		this.ClearObjectCodes(true);
		PT2.director.ClearVariableIntegerMap();

		float black_bar_time = 1f;

		PT2.LoadLevel("limbo", 0, Vector3.zero, true, black_bar_time, false, false);

		LeanTween.delayedCall(black_bar_time, _SummonGameOverScreen);

		PT2.sound_g.ForceStopOcarina();
		PT2.hud_money.ForceSilent();
		PT2.screen_covers.CancelHazeScreen();

		PT2.sound_g.AdjustMusicVolume(null, 0f, 1f / 1f, false, true);
		PT2.light_eng.SetTopTileLayerAlpha(1f, 0f, true);
	}


	/// <summary>
	/// Runs from the delayed call: moves the bars, shows the falling animation, starts the
	/// DEATH_SCRIPT command and refills HP to max_hp.
	/// </summary>
	void _SummonGameOverScreen() {
		PT2.screen_covers.BlackBarsMove(1.1f, 0.01f, 1f, LeanTweenType.easeOutQuad);

		{ // Summon the Flashing Gale Menu element.
			PT2.screen_covers.AnimateMenuGale(ScreenCoversLogic.MENU_GALE_ACTION.SHOW_GALE_FALLING);
			PT2.sound_g.PlayGlobalCommonSfx(189, 1, 1, 2);
		}

		PT2.director.StartCommand(DB.GetLine("DEATH_SCRIPT"), null, true);

		{ // Reset Gale HP to Max.
			PT2.gale_interacter.stats.hp = PT2.gale_interacter.stats.max_hp;
			PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp, false, false);
		}
	}


	/// <summary>
	/// Restores state from the active slot's cached string, not from disk, so progress since the
	/// last save or string patch is discarded. Processing with from_death true also starts the
	/// level load with a 1.5 s transition, matching time_before_load for the restoration callback.
	/// </summary>
	public void ReloadLastSave() {
		float time_before_load = 1.5f;

		string serialized_data;
		if (save_file_index == 0) {
			serialized_data = file_0_string_data;
		}
		else if (save_file_index == 1) {
			serialized_data = file_1_string_data;
		}
		else if (save_file_index == 2) {
			serialized_data = file_2_string_data;
		}
		else {
			serialized_data = file_3_string_data;
		}

		PT2.save_file._NS_ProcessSaveDataString(serialized_data, true);

		LeanTween.delayedCall(time_before_load, _PlayerRestorationAfterDeath);
		PT2.screen_covers.AnimateMenuGale(ScreenCoversLogic.MENU_GALE_ACTION.FADE_GALE_OUT);
		PT2.sound_g.PlayGlobalCommonSfx(190, 1, 1, 1);
	}

	public void DEBUG_ReturnToTutorialArea() {
		float time_before_load = 1.5f;

		PT2.LoadLevel("tutorial_01", 9000, Vector3.zero, true, time_before_load, false, false);

		LeanTween.delayedCall(time_before_load, _PlayerRestorationAfterDeath);
		PT2.screen_covers.AnimateMenuGale(ScreenCoversLogic.MENU_GALE_ACTION.FADE_GALE_OUT);
		PT2.sound_g.PlayGlobalCommonSfx(190, 1, 1, 2);
	}

	public void DEBUG_QuitToTitleScreen() {
		float time_before_load = 1.5f;

		PT2.LoadLevel("game_start", 0, Vector3.zero, true, time_before_load, false, false);
		LeanTween.delayedCall(time_before_load, _PlayerRestorationAfterDeath);
		PT2.screen_covers.AnimateMenuGale(ScreenCoversLogic.MENU_GALE_ACTION.FADE_GALE_OUT);
	}

	/// <summary>
	/// Shared closing step for the reload and debug exits: finishes the colour swap, moves the bars
	/// away and hides the menu sprite.
	/// </summary>
	void _PlayerRestorationAfterDeath() {
		PT2.gale_script.FinishColorSwap();
		PT2.screen_covers.BlackBarsMove(0, 1, 1, LeanTweenType.easeOutQuad);
		PT2.screen_covers._DisableMenuGaleSprite();
	}



	/// <summary>
	/// Returns 300 entries of ",9999999", each with its leading comma, so the text can be appended
	/// directly to a save string.
	/// </summary>
	static string _DebugExtraStubSaveValues() {
		StringBuilder builder = new StringBuilder(string.Empty);
		for (int i=0; i < 300; ++i) {
			builder.Append(",9999999");
		}

		return builder.ToString();
	}

	/// <summary>
	/// Builds a new-game save string with the same field order and counts as
	/// _NS_CompactSaveDataAsString, so _NS_ProcessSaveDataString reads it the same way. It holds
	/// level "cutscene_intro", SECS_PLAYED 0, HP 30, NUM_ITEM_SLOTS 8 and zeros for the other
	/// counters. Zeroed slot and wheel fields, default status values, 48 '0' badges and 1040 '0'
	/// flags follow, then a trailing comma. Settings get an empty string instead.
	/// </summary>
	public string _NS_CreateEmptySaveString(bool is_settings = false) {
		if (is_settings) {
			return string.Empty;
		}
		StringBuilder data = new StringBuilder();

		data.Append("cutscene_intro");
		data.Append(",0");
		data.Append(",30");

		// Starts at 2 because SECS_PLAYED and HP, indexes 0 and 1, were appended above; the loop
		// adds the other 62 of the 64 counters.
		for (int i=2; i < this._general_ints.Length; ++i) {
			if (i == (int)SAVE_ENUMS.NUM_ITEM_SLOTS) {
				data.Append(",8");
			}
			else {
				data.Append(",0");
			}
		}

		for (int i=0; i < this._tool_IDs.Length; ++i) {
			data.Append(",0");
		}

		for (int i=0; i < this._item_IDs.Length; ++i) {
			data.Append(",0");
		}

		for (int i=0; i < this._item_ID_count.Length; ++i) {
			data.Append(",0");
		}

		for (int i=0; i < this._wheel_IDs.Length; ++i) {
			data.Append(",0");
		}

		for (int i=0; i < this._wheel_DIs.Length; ++i) {
			data.Append(",0");
		}

		// These defaults are the same status slots Debug_EmptyInventory restores to 1 (4, 5, 16,
		// 17, 28, 29); slot 12 starts at 10.
		for (int i=0; i < this._status_inventory.Length; ++i) {

			// LEEF / CTRL_SCHEMES are on by-default.
			if (i == 4 || i == 5) {
				data.Append(",1");
			}
			// Sentorii Custom Items are on by-default.
			else if (i == 16 || i == 17) {
				data.Append(",1");
			}
			// Lyvia Custom Items are on by-default.
			else if (i == 28 || i == 29) {
				data.Append(",1");
			}
			// Wiz Hat is on by default. 
			else if (i == 12) {
				data.Append(",10");
			}
			else {
				data.Append(",0");
			}
		}

		data.Append(",");
		for (int i=0; i < this._badges_earned_cache.Length; ++i) {
			data.Append('0');
		}

		data.Append(",");
		for (int i=0; i < this._booleans.Length; ++i) {
			data.Append('0');
		}

		// The trailing comma makes Split produce one empty field after the flags, at index 279;
		// readers address fields only up to 278.
		data.Append(",");

		string return_data = data.ToString();
		return return_data;
	}



	/// <summary>
	/// Serializes the whole state in a fixed order. Field 0 is the level name, 1-64 general ints,
	/// 65-84 tools, 85-148 item IDs and 149-212 counts. Then come wheel IDs 213-220, wheel indexes
	/// 221-228, status 229-276, badges 277 and flags 278, with a trailing empty field. It is not
	/// read-only: first it folds elapsed play time, HP, the equipped pair and SLOTS_MAX into the
	/// general ints.
	/// </summary>
	public string _NS_CompactSaveDataAsString() {
		// Store the time-spent.
		int elapsed_delta = (int) (Time.realtimeSinceStartup - time_file_was_loaded);
		if (elapsed_delta < 0) {
			elapsed_delta = 0;
		}
		_general_ints[(int)SAVE_ENUMS.SECS_PLAYED] += elapsed_delta;
		if (_general_ints[(int)SAVE_ENUMS.SECS_PLAYED] > 3602342) {
			_general_ints[(int)SAVE_ENUMS.SECS_PLAYED] = 3602342;
		}
		// Resetting the mark keeps the same interval from being added twice; the next save or
		// play-time calculation counts only from here.
		time_file_was_loaded = Time.realtimeSinceStartup;

		// Store the HP.
		_general_ints[(int)SAVE_ENUMS.HP] = PT2.gale_interacter.stats.hp;
		_general_ints[(int)SAVE_ENUMS.EQUIPPED_ID] = this.tool_hud_ID;
		_general_ints[(int)SAVE_ENUMS.EQUIPPED_DI] = this.tool_hud_DI;
		_general_ints[(int)SAVE_ENUMS.NUM_ITEM_SLOTS] = this.SLOTS_MAX;

		StringBuilder data = new StringBuilder(LevelBuildLogic.level_name);

		for (int i=0; i < this._general_ints.Length; ++i) {
			data.Append(",");
			data.Append(_general_ints[i]);
		}

		for (int i=0; i < this._tool_IDs.Length; ++i) {
			data.Append(",");
			data.Append(this._tool_IDs[i]);
		}

		for (int i=0; i < this._item_IDs.Length; ++i) {
			data.Append(",");
			data.Append(this._item_IDs[i]);
		}

		for (int i=0; i < this._item_ID_count.Length; ++i) {
			data.Append(",");
			data.Append(this._item_ID_count[i]);
		}

		for (int i=0; i < this._wheel_IDs.Length; ++i) {
			data.Append(",");
			data.Append(this._wheel_IDs[i]);
		}

		for (int i=0; i < this._wheel_DIs.Length; ++i) {
			data.Append(",");
			data.Append(this._wheel_DIs[i]);
		}

		for (int i=0; i < this._status_inventory.Length; ++i) {
			data.Append(",");
			data.Append(this._status_inventory[i]);
		}

		data.Append(",");
		for (int i=0; i < this._badges_earned_cache.Length; ++i) {
			data.Append(_badges_earned_cache[i] ? '1' : '0');
		}

		data.Append(",");
		for (int i=0; i < this._booleans.Length; ++i) {
			data.Append(_booleans[i] ? '1' : '0');
		}

		data.Append(",");

		string return_data = data.ToString();
		return return_data;
	}


	/// <summary>
	/// Inverse of _NS_CompactSaveDataAsString. Array fields are read at offsets summed from the
	/// array lengths, while badges and flags use the fixed fields 277 and 278, which equal
	/// 1+64+20+64+64+8+8+48. Derived stats and visuals are then rebuilt and the saved level is
	/// loaded. A non-integer field makes int.Parse throw partway, leaving earlier arrays already
	/// overwritten.
	/// </summary>
	public void _NS_ProcessSaveDataString(string save_data_string, bool from_death = false) {
		string[] save_entries_by_index = save_data_string.Split(',');

		int segment_index;
		// Read the level name.
		string level_name = save_entries_by_index[0];


		{ // Load the general inventory ints.
			segment_index = 1;
			for (int i = 0; i < this._general_ints.Length; ++i) {
				_general_ints[i] = int.Parse(save_entries_by_index[segment_index + i]);
			}
		}


		{ // Tool Ids.
			segment_index = 1 + _general_ints.Length;
			for (int i=0; i < this._tool_IDs.Length; ++i) {
				this._tool_IDs[i] = int.Parse(save_entries_by_index[segment_index + i]);
			}
		}


		{ // Item Ids.
			segment_index = 1 + _general_ints.Length + _tool_IDs.Length;
			for (int i=0; i < this._item_IDs.Length; ++i) {
				this._item_IDs[i] = int.Parse(save_entries_by_index[segment_index + i]);
			}
		}


		{ // Item Quants.
			segment_index = 1 + _general_ints.Length + _tool_IDs.Length + _item_IDs.Length;
			for (int i=0; i < this._item_ID_count.Length; ++i) {
				this._item_ID_count[i] = int.Parse(save_entries_by_index[segment_index + i]);
			}
		}


		{ // Wheel Ids.
			segment_index = 1 + _general_ints.Length + _tool_IDs.Length + _item_IDs.Length + _item_ID_count.Length;
			for (int i=0; i < this._wheel_IDs.Length; ++i) {
				this._wheel_IDs[i] = int.Parse(save_entries_by_index[segment_index + i]);
			}
		}


		{ // Wheel DIs
			segment_index = 1 + _general_ints.Length + _tool_IDs.Length + _item_IDs.Length + _item_ID_count.Length + _wheel_IDs.Length;
			for (int i=0; i < this._wheel_DIs.Length; ++i) {
				this._wheel_DIs[i] = int.Parse(save_entries_by_index[segment_index + i]);
			}
		}


		{ // Status Inventory Ints
			segment_index = 1 + _general_ints.Length + _tool_IDs.Length + _item_IDs.Length + _item_ID_count.Length + _wheel_IDs.Length + _wheel_DIs.Length;
			for (int i=0; i < this._status_inventory.Length; ++i) {
				this._status_inventory[i] = int.Parse(save_entries_by_index[segment_index + i]);
			}
		}


		{ // Badges Earned
			segment_index = 277;
			string badges_earned_string = save_entries_by_index[segment_index];
			// Only as many entries as the string has characters are set: a shorter string leaves
			// the rest at their previous values, and a longer one throws IndexOutOfRangeException.
			// The flag field below follows the same rule.
			for (int i=0; i < badges_earned_string.Length; ++i) {
				this._badges_earned_cache[i] = badges_earned_string[i] == '1';
			}
		}


		{ // Bools.
			segment_index = 278;
			string bools_string = save_entries_by_index[segment_index];
			for (int i=0; i < bools_string.Length; ++i) {
				this._booleans[i] = bools_string[i] == '1';
			}
		}


		{ // Store the HP.
			PT2.gale_interacter.stats.hp = _general_ints[(int)SAVE_ENUMS.HP];

			// Max HP increases when you collect hearts!
			// Determine the proper HP total.
			int num_hearts = _general_ints[(int)SAVE_ENUMS.HEART_RUBIES_COLLECTED];
			// Max HP is 30 plus 4 per heart ruby, capped at 250: 20 rubies give 110, and 55 reach
			// the cap exactly (30+220). Current HP is restored from the saved value, not refilled.
			PT2.gale_interacter.stats.max_hp = 30 + 4 * num_hearts;
			if (PT2.gale_interacter.stats.max_hp > 250) {
				PT2.gale_interacter.stats.max_hp = 250;
			}

			PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp, false, true);
		}

		{ // Store the Stam.
			int num_stam = _general_ints[(int)SAVE_ENUMS.STAMINA_GEMS_COLLECTED];
			// Max stamina is 125 plus 15 per gem, capped at 620, which 33 gems reach exactly
			// (125+495). Current stamina starts at half of max, since it is not saved.
			PT2.gale_interacter.stats.max_stamina = 125f + num_stam * 15f;

			if (PT2.gale_interacter.stats.max_stamina > 620) {
				PT2.gale_interacter.stats.max_stamina = 620;
			}

			PT2.gale_interacter.stats.stamina = PT2.gale_interacter.stats.max_stamina / 2f;
			PT2.hud_stamina.J_InitializeStaminaHud(PT2.gale_interacter.stats.max_stamina);
		}

		// Store the Equipped Item.
		this.tool_hud_ID = _general_ints[(int)SAVE_ENUMS.EQUIPPED_ID];
		this.tool_hud_DI = _general_ints[(int)SAVE_ENUMS.EQUIPPED_DI];
		PT2.thing_wheel.UpdateToolHudGraphics(true, false, true);
		PT2.thing_wheel.UpdateWheelGraphics();

		// Store the Armor and Bat.
		PT2.gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.ARMOR, _general_ints[(int)SAVE_ENUMS.EQUIPPED_ARMOR], from_death);
		PT2.gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.BAT, _general_ints[(int)SAVE_ENUMS.EQUIPPED_BAT], from_death);
		PT2.gale_script.EnableAbilitiesBasedOnInv(_status_inventory);

		// Update Money.
		PT2.hud_money.UpdateGraphic(PickupLogic.PICKUP_CLASS.P1_RAI, _general_ints[(int)SAVE_ENUMS.MONEY], false, false);

		// Update Inventory Space
		SLOTS_MAX = _general_ints[(int)SAVE_ENUMS.NUM_ITEM_SLOTS];
		// SLOTS_USED is not stored in the string; it is recounted from the loaded slots.
		this._CountSlotsUsed();

		// Hair-Color.
		PT2.gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.HAIR, _general_ints[(int)SAVE_ENUMS.HAIR_COLOR], from_death);


		// A POST-LOAD MOMENT:
		// Unequip any FI-On attacks that may be lingering on load-file.
		PT2.gale_script.SendGaleCommand(GALE_CMD.STATUS_BUFF_RESETS, 0);

		// Lights should ALWAYS be extinguished on load.
		PT2.gale_script.SendGaleCommand(GALE_CMD.EXTINGUISH_LIGHT_SILENT, 0);

		// Load-File should retain the disabled lights option...

		PT2.level_builder.OPT_LIGHTING_DISABLED = this.GetBoolByName("OPT_LIGHTS_DISABLED");


		{ // Finaly Level Load Resumption.
			// The from_death path, used by ReloadLastSave, has a 1.5 s transition and a false last
			// argument; a normal load has 2 s and true.
			if (from_death) {
				PT2.LoadLevel(level_name, 9000, Vector3.zero, false, 1.5f, false, false);
			}
			else {
				PT2.LoadLevel(level_name, 9000, Vector3.zero, false, 2f, false, true);
			}
		}
	}


	// Returns the Serial Data.
	public string _NS_LoadData(string file_name, bool is_settings = false) {
		// Returns the stored string, or a fresh empty save when the handler returns nothing. An
		// existing but empty file gets the empty-save text in memory only. A failed load also
		// writes that text to the file, so the next load finds it. For settings the result is an
		// empty string either way, which UnpackSettings treats as no saved settings.
		string serialized_data = string.Empty;

		// If this is a normal game data entry, it should always load with somd data. If it does not, we will write new data to it.
		bool load_success = PT2.save_data_handler.load(ref serialized_data, file_name);
		if (load_success) {
			if (string.IsNullOrEmpty(serialized_data)) {
				serialized_data = this._NS_CreateEmptySaveString(is_settings);
			}
			return serialized_data;
		}
		else {
			// If this is a file that did not exist... Always write a valid save. Start file contains valid save, settings does not.
			string empty_serialized_string = this._NS_CreateEmptySaveString(is_settings);
			PT2.save_data_handler.save(empty_serialized_string, file_name);
			return empty_serialized_string;
		}
	}


	/// <summary>
	/// Returns the item slot indexes whose commands contain either filter text, skipping empty
	/// slots. With no list given, all 64 item slots are searched; a given list is filtered in its
	/// own order. IndexOf is a plain substring test, so filter "COOK" also matches any longer
	/// command containing those letters.
	/// </summary>
	public int[] FilterInventoryString(string TIDAL_filter_string1, string TIDAL_filter_string2, int[] item_DIs_to_search = null ) {
		if (item_DIs_to_search == null) {
			item_DIs_to_search = new int[this._item_IDs.Length];
			for (int i=0; i < item_DIs_to_search.Length; ++i) {
				item_DIs_to_search[i] = i;
			}
		}


		List<int> item_DIs_post_filter = new List<int>();

		for (int i=0; i < item_DIs_to_search.Length; ++i) {
			int item_DI = item_DIs_to_search[i];
			int item_ID = this._item_IDs[item_DI];

			if ((item_ID == 0)) {
				continue;
			}

			ItemGridLogic.ItemOrToolDef loaded_item_or_tool_def = DB.ITEM_DEFS[item_ID];
			if (loaded_item_or_tool_def.commands.IndexOf(TIDAL_filter_string1) != -1) {
				item_DIs_post_filter.Add(item_DI);
			}
			else if (loaded_item_or_tool_def.commands.IndexOf(TIDAL_filter_string2) != -1) {
				item_DIs_post_filter.Add(item_DI);
			}
		}

		return item_DIs_post_filter.ToArray();
	}


	public enum ITEM_FILTER_TYPE {
		HEALING,
		HARMFUL,
	}
	/// <summary>
	/// Same walk as FilterInventoryString, but the keep test is chosen by filter_type instead of by
	/// substring.
	/// </summary>
	public int[] FilterInventoryEnum(ITEM_FILTER_TYPE filter_type, int[] item_DIs_to_search = null ) {
		if (item_DIs_to_search == null) {
			item_DIs_to_search = new int[this._item_IDs.Length];
			for (int i=0; i < item_DIs_to_search.Length; ++i) {
				item_DIs_to_search[i] = i;
			}
		}


		List<int> item_DIs_post_filter = new List<int>();

		for (int i=0; i < item_DIs_to_search.Length; ++i) {
			int item_DI = item_DIs_to_search[i];
			int item_ID = this._item_IDs[item_DI];

			if ((item_ID == 0)) {
				continue;
			}

			ItemGridLogic.ItemOrToolDef loaded_item_or_tool_def = DB.ITEM_DEFS[item_ID];
			switch (filter_type) {
			case ITEM_FILTER_TYPE.HEALING: {
					if (this._FilterTest_ItemHeals(loaded_item_or_tool_def)) {
						item_DIs_post_filter.Add(item_DI);
					}
				} break;

			case ITEM_FILTER_TYPE.HARMFUL: {
					if (this._FilterTest_ItemHarms(loaded_item_or_tool_def)) {
						item_DIs_post_filter.Add(item_DI);
					}
				} break;
			}
		}

		return item_DIs_post_filter.ToArray();
	}


	/// <summary>
	/// Splits the effects text into comma tokens and finds the first "hp" token; the token after it
	/// is parsed as the amount. "hp,10" counts as healing and "hp,-5" does not; a null list or no
	/// "hp" token gives false. The first "hp" token decides even if a later one differs, and "hp"
	/// as the last token puts i+1 out of range.
	/// </summary>
	bool _FilterTest_ItemHeals(ItemGridLogic.ItemOrToolDef item) {

		// First, get the part of the commands that involves healing.
		string EFFECTS = item.Get_EFFECTs();

		if (EFFECTS == null) {
			return false;
		}

		string[] HP_effect_splits = EFFECTS.Split(',');

		for (int i=0; i < HP_effect_splits.Length; ++i) {
			if (HP_effect_splits[i] != "hp") {
				continue;
			}

			int HP_val = int.Parse(HP_effect_splits[i + 1]);
			return HP_val > 0;
		}

		return false;
	}


	bool _FilterTest_ItemHarms(ItemGridLogic.ItemOrToolDef item) {
		return false;
	}





	/// <summary>
	/// Dispatches on classification. Tools are cleared from every tool slot and quantity is
	/// ignored. Items lose quantity across stacks, then SLOTS_USED is recounted. Status items are
	/// left in place.
	/// </summary>
	public void RemoveItemToolOrStatusIdFromInventory(int item_tool_id, int quantity) {
		ItemGridLogic.ItemOrToolDef loaded_item_or_tool_def = DB.ITEM_DEFS[item_tool_id];
		switch (loaded_item_or_tool_def.classification) {

		case ItemGridLogic.ITEM_CLASS.TOOL: {
				this._RemoveToolFromSaveData(item_tool_id);
			} break;

		case ItemGridLogic.ITEM_CLASS.ITEM: {
				this._RemoveItemFromSaveData(item_tool_id, quantity);
				this._CountSlotsUsed();

				// Updating the wheel is important.
				PT2.thing_wheel.UpdateWheelGraphics();
			} break;

		case ItemGridLogic.ITEM_CLASS.STATUS: {
			} break;
		}
	}


	/// <summary>
	/// Adds by classification and then, unless ignore_ADDED_GIS is set, runs the definition's
	/// ADDED_GIS instruction. Status items go to the slot named by their INDEX field, tools are
	/// added once, and items stack up to hold_limit. Item adds do not check capacity here;
	/// HowMuchCanBeAdded does that.
	/// </summary>
	public void AddItemToolOrStatusIdToInventory(int item_tool_id, int quantity, bool ignore_ADDED_GIS = false) {
		ItemGridLogic.ItemOrToolDef loaded_item_or_tool_def = DB.ITEM_DEFS[item_tool_id];
		switch (loaded_item_or_tool_def.classification) {
		case ItemGridLogic.ITEM_CLASS.TOOL: {
				this._AddToolToSaveData(item_tool_id);
			} break;

		case ItemGridLogic.ITEM_CLASS.ITEM: {
				this._AddItemToSaveData(item_tool_id, quantity);

				PT2.thing_wheel.UpdateWheelGraphics();
			} break;

		case ItemGridLogic.ITEM_CLASS.STATUS: {
				this._AddStatusItemToData(item_tool_id, loaded_item_or_tool_def.commands);
			} break;
		}

		if (ignore_ADDED_GIS) {
			return;
		}

		// Is there an additional gis-cmd associated? If so, execute it.
		{
			ItemGridLogic.ItemOrToolDef item_def = DB.ITEM_DEFS[item_tool_id];
			int gis_event_string_begin = item_def.commands.IndexOf("ADDED_GIS");

			if (gis_event_string_begin != -1) {
				int gis_event_string_end = item_def.commands.IndexOf(';', gis_event_string_begin);
				if (gis_event_string_end == -1) {
					gis_event_string_end = item_def.commands.Length;
				}
				// begin+10 skips the nine letters of "ADDED_GIS" and one separator character, and
				// the command runs to the next ';' or the end. For commands "X;ADDED_GIS:abc;Y"
				// the extracted text is "abc".
				string GIS_cmd = item_def.commands.Substring(gis_event_string_begin + 10, gis_event_string_end - (gis_event_string_begin + 10));

				PT2.GIS_ProcessInstructions(GIS_cmd, PT2.gale_script.GetTransform().position);
			}
		}
	}


	public void DEBUG_MoneySetDirect(int amount) {
		int LIMIT = 999;
		int REL_INDEX = (int)SAVE_ENUMS.MONEY;
		int ABS_INDEX = 22;

		_general_ints[REL_INDEX] = amount;
		int adjusted_money_amount = amount - 10;
		if (_general_ints[REL_INDEX] > LIMIT) {
			_general_ints[REL_INDEX] = LIMIT;
		}

		PT2.hud_money.UpdateGraphic(PickupLogic.PICKUP_CLASS.P1_RAI, adjusted_money_amount, true, true);
	}

	/// <summary>
	/// Adds amount to MONEY, capped at 9999 above only. It also adds to MONEY_TOTAL, capped at
	/// 99999, when the amount is positive and door_end_id is not 54321. The HUD receives the delta
	/// and the amount before the change.
	/// </summary>
	public void ApplyPickupEffect(PickupLogic.PICKUP_CLASS pickup_class, int amount) {
		if (this._status_inventory[3] == 0) {
			this._status_inventory[3] = 22;
		}
		
		// Add to total Money.
		if (amount > 0 && LevelBuildLogic.door_end_id != 54321) { // This code is used for Panselo's invite-card refund
			PT2.save_file.IncreaseGeneralInts(SAVE_ENUMS.MONEY_TOTAL, amount, 99999);
		}

		int money_index = (int)SAVE_ENUMS.MONEY;
		int prev_amount = _general_ints[money_index];

		_general_ints[money_index] += amount;
		if (_general_ints[money_index] > 9999) {
			_general_ints[money_index] = 9999;
		}

		PT2.hud_money.NewGetDisplay(amount);
		PT2.hud_money.UpdateGraphic(pickup_class, prev_amount, true, true);
	}

	/// <summary>
	/// Returns how much of quantity fits. Non-items and FREE items always fit fully. Otherwise each
	/// empty counted slot (SLOTS_MAX minus SLOTS_USED) absorbs hold_limit, then each existing stack
	/// below hold_limit absorbs its free room. Example: one empty slot, hold_limit 5, one stack of
	/// 3, quantity 12: 12-5 = 7, then 7-2 = 5 left over, so 7 is returned. When everything fits,
	/// the original quantity is returned, never more.
	/// </summary>
	public int HowMuchCanBeAdded(int item_tool_id, int quantity) {
		int original_quantity = quantity;

		ItemGridLogic.ItemOrToolDef loaded_item_or_tool_def = DB.ITEM_DEFS[item_tool_id];
		if (loaded_item_or_tool_def.classification != ItemGridLogic.ITEM_CLASS.ITEM) {
			return quantity;
		}

		// Free-Items can have infinite holdings.
		if ((loaded_item_or_tool_def.commands.IndexOf("FREE") != -1)) {
			return quantity;
		}

		// How many spaces do we got left?
		int total_empty_slots = this.SLOTS_MAX - SLOTS_USED;

		while (total_empty_slots > 0 && quantity > 0) {
			-- total_empty_slots;
			quantity -= loaded_item_or_tool_def.hold_limit;
		}

		// How many spaces do we got left?
		if (quantity <= 0) {
			return original_quantity;
		}

		// Am I missing any potential partial-slots?
		for (int i=0; i < this._item_IDs.Length; ++i) {
			if (_item_IDs[i] == item_tool_id) {
				if (_item_ID_count[i] < loaded_item_or_tool_def.hold_limit) {
					quantity -= (loaded_item_or_tool_def.hold_limit - _item_ID_count[i]);
					if (quantity <= 0) {
						return original_quantity;
					}
				}
			}
		}

		return original_quantity - quantity;
	}


	public void _CountSlotsUsed() {
		// Loop thru all the item slots and construct SLOTS_USED so that we know if we have slots for new items.
		int slots_used_TRUE_TOTAL = 0;
		for (int i=0; i < this._item_IDs.Length; ++i) {
			if (this._item_IDs[i] == 0) {
				continue;
			}
			ItemGridLogic.ItemOrToolDef loaded_item_or_tool_def = DB.ITEM_DEFS[this._item_IDs[i]];

			// FREE items occupy an array slot but are not counted, so occupied slots can outnumber
			// SLOTS_USED.
			int free_index = loaded_item_or_tool_def.commands.IndexOf("FREE");
			if (free_index == -1) {
				slots_used_TRUE_TOTAL += 1;
			}
		}
		this.SLOTS_USED = slots_used_TRUE_TOTAL;

		// Just to make sure.
		PT2.menu.item_grid.UpdateSlotsText();
	}


	/// <summary>
	/// Finds the "INDEX" entry among the ';'-separated commands and stores the ID in that status
	/// slot, replacing whatever was there. Substring(6) skips "INDEX" plus one separator, so
	/// "INDEX:12" targets slot 12. When several INDEX entries exist the last one wins; none at all
	/// throws.
	/// </summary>
	void _AddStatusItemToData(int status_item_id, string tidal_commands) {
		// Search for the Index in which this status item goes.
		string[] TIDAL_commands_splits = tidal_commands.Split(';');
		int status_index = -1;
		foreach (string command in TIDAL_commands_splits) {
			if (command.StartsWith("INDEX")) {
				status_index = int.Parse(command.Substring(6));
			}
		}

		if (status_index == -1) {
			throw new Exception("Status Item needs to have an 'INDEX' field specified!");
		}


		// Set the status_item in proper index.
		this._status_inventory[status_index] = status_item_id;
	}


	/// <summary>
	/// Stores the tool in the lowest empty slot unless it is already held anywhere, in which case
	/// nothing changes. The scan runs through every slot before placing, so a duplicate sitting
	/// after an empty slot is still detected. If all 20 slots hold other tools, the default target,
	/// the last slot, is overwritten.
	/// </summary>
	void _AddToolToSaveData(int tool_id_to_add) {
		// Find an empty slot and put the tool in.
		int first_empty_slot = _tool_IDs.Length - 1;

		// Seek an empty slot.
		for (int i=0; i < _tool_IDs.Length; ++i) {
			if (_tool_IDs[i] == 0) {
				if (i < first_empty_slot) {
					first_empty_slot = i;
				}
			}
			else {
				// Redundant tool pickup.
				if (_tool_IDs[i] == tool_id_to_add) {
					return;
				}
			}
		}

		// Now put the item in the first empty slot.
		_tool_IDs[first_empty_slot] = tool_id_to_add;
	}

	/// <summary>
	/// Zeroes every slot holding the ID; equipped and wheel references are not adjusted here.
	/// </summary>
	void _RemoveToolFromSaveData(int tool_id_to_remove) {
		for (int i=0; i < _tool_IDs.Length; ++i) {
			if (_tool_IDs[i] == tool_id_to_remove) {
				_tool_IDs[i] = 0;
			}
		}
	}

	/// <summary>
	/// Removes quantity across stacks in slot order. A stack larger than what remains is reduced
	/// and the method returns. Otherwise the stack is emptied, its wheel entries and a matching
	/// equipped pair are cleared, and the rest carries on. Example: stacks of 3 then 4, remove 5:
	/// the first slot empties with 2 still to remove, and the second drops to 2. SLOTS_USED is not
	/// changed here; the caller recounts it.
	/// </summary>
	void _RemoveItemFromSaveData(int item_id_to_remove, int quantity_to_remove) {
		for (int i=0; i < _item_IDs.Length; ++i) {
			if (_item_IDs[i] == item_id_to_remove) {

				// Remove quantity first.
				if (_item_ID_count[i] > quantity_to_remove) {
					_item_ID_count[i] -= quantity_to_remove;

					// Update the Tool Hud in case it needs to refresh its hot key ID.
					if (i == this.tool_hud_DI) {
						PT2.thing_wheel.UpdateToolHudGraphics(false, false, false);
					}
					return;
				}
				else {
					// How much count remains?
					quantity_to_remove -= _item_ID_count[i];

					_item_ID_count[i] = 0;
					_item_IDs[i] = 0;

					// Clear the item id from the spinning-wheel if it's in there too.
					for (int wheel_slot=0; wheel_slot < 8; ++wheel_slot) {
						if (this._wheel_IDs[wheel_slot] == item_id_to_remove) {
							if (this._wheel_DIs[wheel_slot] == i) {
								this._wheel_IDs[wheel_slot] = 0;
								this._wheel_DIs[wheel_slot] = -1;
							}
						}
					}

					// If the item to remove was the one I'm holding too, remove it from there as well!
					if (item_id_to_remove == this.tool_hud_ID) {
						if (i == this.tool_hud_DI) {
							this.tool_hud_ID = 0;
							this.tool_hud_DI = -1;

							// Special Hud-Event.
							PT2.thing_wheel.UpdateToolHudGraphics(false, true, false);
						}
					}

					if (quantity_to_remove <= 0) {
						return;// Done Removing.
					}
				}
			}
		}
	}

	/// <summary>
	/// First tops up existing stacks below hold_limit (only when hold_limit exceeds 1), carrying
	/// any overflow on. Then it fills empty slots in order, each up to hold_limit, raising
	/// SLOTS_USED for non-FREE items. Example: hold_limit 5, one stack of 4, add 8: the stack
	/// reaches 5 with 7 left, a new slot takes 5 and another takes 2. If no empty slot remains, the
	/// leftover is not stored.
	/// </summary>
	void _AddItemToSaveData(int item_id_to_add, int quantity_to_add) {
		// First check if we should just add this quantity to an existing slot.
		ItemGridLogic.ItemOrToolDef loaded_item_or_tool_def = DB.ITEM_DEFS[item_id_to_add];
		if (loaded_item_or_tool_def.hold_limit > 1) {
			for (int i=0; i < _item_IDs.Length; ++i) {
				if (_item_IDs[i] == item_id_to_add) {
					if (_item_ID_count[i] >=  loaded_item_or_tool_def.hold_limit) {
						continue;
					}
					// The whole quantity is added first and the excess is measured afterwards: 4+8
					// = 12 against a limit of 5 leaves 7 to carry.
					_item_ID_count[i] += quantity_to_add;

					if (_item_ID_count[i] <= loaded_item_or_tool_def.hold_limit) {
						// Update the Tool Hud in case it needs to refresh its hot key ID.
						if (i == this.tool_hud_DI) {
							PT2.thing_wheel.UpdateToolHudGraphics(false, false, false);
						}
						return;
					}
					else {
						quantity_to_add = _item_ID_count[i] - loaded_item_or_tool_def.hold_limit;
						_item_ID_count[i] = loaded_item_or_tool_def.hold_limit;

						// Update the Tool Hud in case it needs to refresh its hot key ID.
						if (i == this.tool_hud_DI) {
							PT2.thing_wheel.UpdateToolHudGraphics(false, false, false);
						}
					}
				}
			}
		}

		// Now seek an empty slot to put the item in.
		bool item_costs_slot = loaded_item_or_tool_def.commands.IndexOf("FREE") == -1;
		for (int i=0; i < _item_IDs.Length; ++i) {
			if (_item_IDs[i] == 0) {

				if (item_costs_slot) {
					++ SLOTS_USED;
				}

				_item_IDs[i] = item_id_to_add;
				if (quantity_to_add > loaded_item_or_tool_def.hold_limit) {
					_item_ID_count[i] = loaded_item_or_tool_def.hold_limit;
					quantity_to_add -= loaded_item_or_tool_def.hold_limit;
				}
				else {
					_item_ID_count[i] = quantity_to_add;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Returns the live arrays, not copies, so callers that write into them change the save state
	/// directly. For P1_TOOLS_ITEMS the left pane gets items and the other pane tools. Badges and
	/// unlisted menus get null, and unused_data_range is not read.
	/// </summary>
	public int[] FetchData(MenuLogic.MENU_TYPE menu_type, bool is_left_pane = false, string unused_data_range = null) {
		switch (menu_type) {
		case MenuLogic.MENU_TYPE.P12_WHEEL_IDS:
			return this._wheel_IDs;

		case MenuLogic.MENU_TYPE.P12_WHEEL_DIS:
			return this._wheel_DIs;

		case MenuLogic.MENU_TYPE.P12_ITEM_COUNTS:
			return this._item_ID_count;

		case MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS:
			if ((is_left_pane)) {
				return this._item_IDs;
			}
			else {
				return this._tool_IDs;
			}

		case MenuLogic.MENU_TYPE.P1_STATUS:
			return this._status_inventory;

		case MenuLogic.MENU_TYPE.P1_BADGES:
			return null;

		default:
			return null;
		}
	}

	// When two equal things swap, they cancel themselves out. This returns true if no clean-up occurs. False if there was an implosion.
	public bool SwapItemOrTools(SAVE_DATA_TYPE data_type, int index1, int index2) {
		// Equal indexes throw. Items with different IDs are swapped outright. With the same ID: if
		// either stack is full the counts swap. If the total exceeds hold_limit, index1 gets a
		// full stack and index2 the rest (limit 5, 3 and 4 give 5 and 2). Otherwise index2 merges
		// into index1 (2 and 2 give 4), index2 empties and false is returned. References are
		// remapped first, while slots still hold their old contents.
		if (index1 == index2) {
			throw new Exception("Swap Indexes is being called on the same two indexes! That should never happen!");
		}
		switch (data_type) {
		case SAVE_DATA_TYPE.ITEMS: {
				int item1_id = this._item_IDs[index1];
				int item2_id = this._item_IDs[index2];
				int item1_count = this._item_ID_count[index1];
				int item2_count = this._item_ID_count[index2];

				if (item1_id != item2_id) {
					_SwapDataIndexes(false, index1, index2);
					this._item_IDs[index1] = item2_id;
					this._item_IDs[index2] = item1_id;
					this._item_ID_count[index1] = item2_count;
					this._item_ID_count[index2] = item1_count;
				}
				else {
					int hold_limit = DB.ITEM_DEFS[item1_id].hold_limit;
					int combined_count_total = item1_count + item2_count;
					if (item1_count == hold_limit || item2_count == hold_limit) {
						_SwapDataIndexes(false, index1, index2);

						this._item_ID_count[index1] = item2_count;
						this._item_ID_count[index2] = item1_count;

					}
					else if (combined_count_total > hold_limit) {
						_SwapDataIndexes(false, index1, index2);

						this._item_ID_count[index1] = hold_limit;
						int remaining_amt = combined_count_total - hold_limit;
						this._item_ID_count[index2] = remaining_amt;

						PT2.thing_wheel.UpdateToolHudGraphics(false, false, false);
						PT2.thing_wheel.UpdateWheelGraphics();
					}
					else {
						_CombineDataIndexes(index1, index2, item1_id);

						this._item_ID_count[index1] = combined_count_total;

						this._item_IDs[index2] = 0;
						this._item_ID_count[index2] = 0;

						// is_stackable is true for FREE items; only merging a non-FREE stack
						// releases a counted slot, so SLOTS_USED drops by one.
						bool is_stackable = !(DB.ITEM_DEFS[item1_id].commands.IndexOf("FREE") == -1);
						if (!is_stackable) {
							--SLOTS_USED;
							// Again update it...
							PT2.menu.item_grid.UpdateSlotsText();
						}

						// Fix hud-related visuals.
						PT2.thing_wheel.UpdateToolHudGraphics(false, false, false);
						PT2.thing_wheel.UpdateWheelGraphics();

						return false;
					}
				}
			} break;

		// Tool slots swap whatever they hold, including an empty slot.
		case SAVE_DATA_TYPE.TOOLS: {
				_SwapDataIndexes(true, index1, index2);

				int temp = this._tool_IDs[index1];
				this._tool_IDs[index1] = this._tool_IDs[index2];
				this._tool_IDs[index2] = temp;

				// The Graphical-Representation on the Wheel should be refreshed.
				PT2.menu.item_grid._FindWheelIndexToHighlight();
			} break;
		}

		return true;
	}


	// This code searches both tool-ids and item-ids...
	void _SwapDataIndexes(bool SWAPPING_TOOLS, int index1, int index2) {
		// Remaps every slot reference (item in use, equipped pair, wheel entries) that points to
		// index1 or index2, so each follows its content to the other slot. A reference is touched
		// only when its ID's classification matches the array being swapped, because tool and item
		// indexes overlap: tool slot 3 and item slot 3 differ. ID 0 is looked up in DB.ITEM_DEFS
		// too, so that table needs an entry 0.
		if (index1 == index2) {
			return;
		}

		// First, swap the gales item and tool hud equiped things if necessary.
		bool should_update = SWAPPING_TOOLS && (DB.ITEM_DEFS[this.gales_using_item_ID].classification == ItemGridLogic.ITEM_CLASS.TOOL);
		if (!should_update) {
			should_update = (SWAPPING_TOOLS == false) && (DB.ITEM_DEFS[this.gales_using_item_ID].classification == ItemGridLogic.ITEM_CLASS.ITEM);
		}
		if (should_update) {
			if (this.gales_using_item_DI == index1) {
				this.gales_using_item_DI = index2;
			}
			else if (this.gales_using_item_DI == index2) {
				this.gales_using_item_DI = index1;
			}
		}

		should_update = SWAPPING_TOOLS && (DB.ITEM_DEFS[this.tool_hud_ID].classification == ItemGridLogic.ITEM_CLASS.TOOL);
		if (!should_update) {
			should_update = (SWAPPING_TOOLS == false) && (DB.ITEM_DEFS[this.tool_hud_ID].classification == ItemGridLogic.ITEM_CLASS.ITEM);
		}
		if (should_update) {
			if (this.tool_hud_DI == index1) {
				this.tool_hud_DI = index2;
			}
			else if (this.tool_hud_DI == index2) {
				this.tool_hud_DI = index1;
			}
		}

		for (int i=0; i < 8; ++i) {
			should_update = SWAPPING_TOOLS && (DB.ITEM_DEFS[this._wheel_IDs[i]].classification == ItemGridLogic.ITEM_CLASS.TOOL);
			if (!should_update) {
				should_update = (SWAPPING_TOOLS == false) && (DB.ITEM_DEFS[this._wheel_IDs[i]].classification == ItemGridLogic.ITEM_CLASS.ITEM);
			}
			if (should_update) {
				if (this._wheel_DIs[i] == index1) {
					this._wheel_DIs[i] = index2;
				}
				else if (this._wheel_DIs[i] == index2) {
					this._wheel_DIs[i] = index1;
				}
			}
		}
	}


	// This code is function to be used in the ITEM data-swapping code. Once the two item-ids are equal and we decide to combine, we should fix any reference before the ID is lost.
	void _CombineDataIndexes(int main_index, int index_to_be_combined, int ITEM_ID) {
		// Repoints the item in use and the equipped pair from the merged slot to main_index. For
		// the wheel, -1000 marks absence. If only the merged slot is on the wheel, that entry now
		// points to main_index. If both are, the merged slot's entry is removed so the stack is
		// listed once. If only main is, it keeps pointing at main_index.
		if (this.gales_using_item_DI == index_to_be_combined && this.gales_using_item_ID == ITEM_ID) {
			this.gales_using_item_DI = main_index;
		}
		if (this.tool_hud_DI == index_to_be_combined && this.tool_hud_ID == ITEM_ID) {
			this.tool_hud_DI = main_index;
		}

		int wheel_index_of_main = -1000;
		int wheel_index_of_to_combine = -1000;

		for (int i=0; i < 8; ++i) {
			if (this._wheel_IDs[i] == ITEM_ID) {
				if (this._wheel_DIs[i] == main_index) {
					wheel_index_of_main = i;
				}
				if (this._wheel_DIs[i] == index_to_be_combined) {
					wheel_index_of_to_combine = i;
				}
			}
		}

		if (wheel_index_of_main == -1000 && wheel_index_of_to_combine != -1000) {
			this._wheel_DIs[wheel_index_of_to_combine] = main_index;
		}
		else if (wheel_index_of_main != -1000 && wheel_index_of_to_combine == -1000) {
			this._wheel_DIs[wheel_index_of_main] = main_index;
		}
		else if (wheel_index_of_main != -1000 && wheel_index_of_to_combine != -1000) {
			this._wheel_IDs[wheel_index_of_to_combine] = 0;
			this._wheel_DIs[wheel_index_of_to_combine] = -1;
		}
	}


	/// <summary>
	/// Packs occupied item slots to the front in their existing order, moving the k-th occupied
	/// slot to position k through SwapItemOrTools. The target is always empty at that moment:
	/// earlier sources were already moved below k and each source index is at least k. So the IDs
	/// differ and the swap path, not the merge path, runs. Example: items in slots 1 and 3 end up
	/// in 0 and 1.
	/// </summary>
	public void CompressItemIndexes() {
		int valid_elements_count = 0;
		int[] valid_source_indexes = new int[this._item_IDs.Length];

		for (int i=0; i < this._item_IDs.Length; ++i) {
			if (this._item_IDs[i] != 0) {
				valid_source_indexes[valid_elements_count] = i;
				++valid_elements_count;
			}
		}


		int ideal_index_placement = 0;
		for (int i=0; i < valid_elements_count; ++i) {

			// If the valid items don't reside in optimal placement, move em.
			if (ideal_index_placement != valid_source_indexes[i]) {
				SwapItemOrTools(SAVE_DATA_TYPE.ITEMS, ideal_index_placement, valid_source_indexes[i]);

			}

			++ideal_index_placement;
		}
	}

	/// <summary>
	/// Removes the whole equipped stack and returns count times price; money is not added here. It
	/// returns 0 for IDs below 5, non-items, NO_DISCARD items and price 0. Example: 3 units at
	/// price 20 return 60. Wheel entries for the slot, the equipped pair and the item-in-use pair
	/// are all cleared.
	/// </summary>
	public int SellToolEquippedItem() {

		// Tools cannot be sold. Neither can items without a price.
		if (this.tool_hud_ID < 5) {
			return 0;
		}
		ItemGridLogic.ItemOrToolDef loaded_TOOL_or_ITEM = DB.ITEM_DEFS[this.tool_hud_ID];
		bool cannot_be_discarded = !(loaded_TOOL_or_ITEM.commands.IndexOf("NO_DISCARD") == -1);
		bool costs_slot = loaded_TOOL_or_ITEM.commands.IndexOf("FREE") == -1;
		// Silly bug where Sentorii carry-over items are considered "sellable".
		if (loaded_TOOL_or_ITEM.classification != ItemGridLogic.ITEM_CLASS.ITEM) {
			return 0;
		}
		if (cannot_be_discarded) {
			return 0;
		}
		if (loaded_TOOL_or_ITEM.price == 0) {
			return 0;
		}

		{ // Simulate a quit.
			this._item_IDs[this.tool_hud_DI] = 0;
			int money_to_return = this._item_ID_count[this.tool_hud_DI] * loaded_TOOL_or_ITEM.price;
			this._item_ID_count[this.tool_hud_DI] = 0;

			if (costs_slot) {
				--SLOTS_USED;
			}

			// Clear the item id from the spinning-wheel if it's in there too.
			for (int wheel_slot=0; wheel_slot < 8; ++wheel_slot) {
				if (this.tool_hud_ID == this._wheel_IDs[wheel_slot]) {
					if (this.tool_hud_DI == this._wheel_DIs[wheel_slot]) {
						this._wheel_IDs[wheel_slot] = 0;
						this._wheel_DIs[wheel_slot] = -1;
					}
				}
			}

			// Handling the Hud.
			this.tool_hud_ID = 0;
			this.tool_hud_DI = -1;
			this.gales_using_item_ID = 0;
			this.gales_using_item_DI = -1;
			PT2.thing_wheel.UpdateToolHudGraphics(false, true, false);

			PT2.thing_wheel.UpdateWheelGraphics();


			return money_to_return;
		}
	}


	// Called by Gale only.
	public void UsedUpItem() {
		// Consumes one unit from the item-in-use slot and applies its effects. The consumed_<id>
		// code, e.g. consumed_42, is written to both run and persistent sets before the slot
		// check. So a slot of -1 still records it, but then no count changes and no effect is
		// applied. When the stack reaches 0, the slot, its wheel entries, a matching equipped pair
		// and the item-in-use pair are cleared.
		ItemGridLogic.ItemOrToolDef loaded_TOOL_or_ITEM = DB.ITEM_DEFS[this.gales_using_item_ID];
		if (loaded_TOOL_or_ITEM.classification != ItemGridLogic.ITEM_CLASS.ITEM) {
			return;
		}

		{ // Absolute Record.
			this.OC_Write("consumed_" + this.gales_using_item_ID);
			this.POC_Write("consumed_" + this.gales_using_item_ID);
		}

		if (this.gales_using_item_DI == -1) {
			return;
		}

		this._item_ID_count[this.gales_using_item_DI] --;
		bool update_wheel = _item_ID_count[this.gales_using_item_DI] <= 0;
		if (update_wheel) {
			// Proceed to delete the used-item.
			this._item_IDs[this.gales_using_item_DI] = 0;
			this._item_ID_count[this.gales_using_item_DI] = 0;

			bool is_stackable = !(loaded_TOOL_or_ITEM.commands.IndexOf("FREE") == -1);
			if (!is_stackable) {
				--SLOTS_USED;
			}

			// Clear the item id from the spinning-wheel if it's in there too.
			for (int wheel_slot=0; wheel_slot < 8; ++wheel_slot) {
				if (this.gales_using_item_ID == this._wheel_IDs[wheel_slot]) {
					if (this.gales_using_item_DI == this._wheel_DIs[wheel_slot]) {
						this._wheel_IDs[wheel_slot] = 0;
						this._wheel_DIs[wheel_slot] = -1;
					}
				}
			}

			if (this.gales_using_item_ID == this.tool_hud_ID) {
				if (this.gales_using_item_DI == this.tool_hud_DI) {
					this.tool_hud_ID = 0;
					this.tool_hud_DI = -1;
				}
			}

			this.gales_using_item_ID = 0;
			this.gales_using_item_DI = -1;
		}

		// If the equipped pair was cleared along with the item in use, both pairs now read 0 and
		// -1 and still match, so the HUD refresh receives update_wheel true.
		if (this.gales_using_item_ID == tool_hud_ID) {
			if (this.gales_using_item_DI == tool_hud_DI) {

				// Either the wheel or the Hud should be updated. This will not cascade!
				PT2.thing_wheel.UpdateToolHudGraphics(false, update_wheel, false);
			}
		}
		PT2.thing_wheel.UpdateWheelGraphics();
		// The definition was fetched before the slot was cleared, so the effects still apply after
		// the last unit is used.
		PT2.gale_interacter.Apply_TIDAL_effects(loaded_TOOL_or_ITEM.Get_EFFECTs(), true);
	}


	/// <summary>
	/// Clears every item, tool, wheel and status slot and the equipped pair, then restores the
	/// status slots the empty save string starts at 1.
	/// </summary>
	public void Debug_EmptyInventory() {
		// Reset the Items
		for (int i=0; i < this._item_IDs.Length; ++i) {
			_item_IDs[i] = 0;
			_item_ID_count[i] = 0;
		}
		for (int i=0; i < this._tool_IDs.Length; ++i) {
			_tool_IDs[i] = 0;
		}
		for (int i=0; i < this._wheel_IDs.Length; ++i) {
			_wheel_IDs[i] = 0;
			_wheel_DIs[i] = -1;
		}
		for (int i=0; i < this._status_inventory.Length; ++i) {
			_status_inventory[i] = 0;
		}

		// Leef Ctrl Schemes Should STAY, and Sentorii/Lyvia Customs items stay.
		_status_inventory[4] = 1;
		_status_inventory[5] = 1;
		_status_inventory[16] = 1;
		_status_inventory[17] = 1;
		_status_inventory[28] = 1;
		_status_inventory[29] = 1;



		// Empty Gales hand.
		tool_hud_ID = 0;
		tool_hud_DI = -1;

		// Refresh.
		PT2.thing_wheel.UpdateWheelGraphics();
		PT2.thing_wheel.UpdateToolHudGraphics(true, true, true);
	}


	/// <summary>
	/// Equips the first slot holding the ID, searching the item or tool array according to
	/// classification. Status items and IDs not held throw. Only the equipped pair is set; the
	/// item-in-use pair is left alone.
	/// </summary>
	public void GIS_Equip(int thing_to_equip) {
		ItemGridLogic.ItemOrToolDef loaded_item_or_tool_def  = DB.ITEM_DEFS[thing_to_equip];
		int[] save_file_data;

		if (loaded_item_or_tool_def.classification == ItemGridLogic.ITEM_CLASS.ITEM) {
			save_file_data = this.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, true, null);
		}
		else if (loaded_item_or_tool_def.classification == ItemGridLogic.ITEM_CLASS.TOOL) {
			save_file_data = this.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, false, null);
		}
		else {
			throw new Exception("GIS equip command is requesting to equip a STATUS item!!");
		}


		bool did_find_item = false;
		for (int i=0; i < save_file_data.Length; ++i) {
			int item_id = save_file_data[i];
			if (item_id == thing_to_equip) {
				this.tool_hud_ID = thing_to_equip;
				this.tool_hud_DI = i;

				did_find_item = true;
				break;
			}
		}

		if (!did_find_item) {
			throw new Exception("GIS TOOL EQUIP command requested Gale to equip an item she does not have!!");
		}

		PT2.thing_wheel.UpdateWheelGraphics();
		PT2.thing_wheel.UpdateToolHudGraphics(true, true, true);
	}


	// Special equip-call that can carry over the INDEXES incase you use a UNIQUE item or something!
	public void GIS_WheelEquip(int thing_to_equip, int wheel_slot_index) {
		// ID 0 clears the given wheel slot. Otherwise the handler receives the ID and the index of
		// its first slot, so with several stacks of one item the wheel points at the lowest one.
		if (thing_to_equip == 0) {
			PT2.thing_wheel.HandleEquipOnWheelEvent(0, 0, true, wheel_slot_index);
			return;
		}

		ItemGridLogic.ItemOrToolDef loaded_item_or_tool_def  = DB.ITEM_DEFS[thing_to_equip];
		int[] save_file_data;

		if (loaded_item_or_tool_def.classification == ItemGridLogic.ITEM_CLASS.ITEM) {
			save_file_data = this.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, true, null);
		}
		else if (loaded_item_or_tool_def.classification == ItemGridLogic.ITEM_CLASS.TOOL) {
			save_file_data = this.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, false, null);
		}
		else {
			throw new Exception("GIS equip command is requesting to equip a STATUS item!!");
		}


		bool did_find_item = false;
		for (int i=0; i < save_file_data.Length; ++i) {
			int item_id = save_file_data[i];
			if (item_id == thing_to_equip) {
				PT2.thing_wheel.HandleEquipOnWheelEvent(thing_to_equip, i, true, wheel_slot_index);

				did_find_item = true;
				break;
			}
		}

		if (!did_find_item) {
			throw new Exception("GIS WHEEL EQUIP command requested Gale to equip an item on WHEEL that she does not have!!");
		}

	}


	/// <summary>
	/// A shallow clear drops only run codes; a deep clear, as GoToGameOverScreen uses, also drops
	/// persistent codes. Xtreme codes survive both.
	/// </summary>
	public void ClearObjectCodes(bool deep_clear = false) {
		_object_codes.Clear();

		if (deep_clear) {
			_persistent_object_codes.Clear();
		}
	}

	/// <summary>
	/// Holds the target for _SelectiveDeletePredicateFn, because RemoveWhere accepts a method
	/// taking just the string being tested.
	/// </summary>
	string _selective_delete_help_var;
	public void SelectiveDeleteObjectCodes(string target_to_delete) {
		_selective_delete_help_var = target_to_delete;

		// Removes every code containing the target as a substring, so "door" also removes
		// "door_12" and "trapdoor".
		_object_codes.RemoveWhere(_SelectiveDeletePredicateFn);
	}

	bool _SelectiveDeletePredicateFn(string s) {
		return s.Contains(_selective_delete_help_var);
	}


	/// <summary>
	/// With no condition, spawn unless the code is already recorded. With a condition, only the QL
	/// result counts and the code is ignored. An empty condition takes the first branch, which
	/// keeps empty text away from QL_EvaluateExpression, where it would reach the unknown-keyword
	/// throw.
	/// </summary>
	public bool OC_ShouldISpawn(string object_code, string ql_condition) {
		if (string.IsNullOrEmpty(ql_condition)) {
			if (_object_codes.Contains(object_code)) {
				return false;
			}
			else {
				return true;
			}
		}
		else {
			return QL_EvaluateExpression(ql_condition);
		}
	}

	/// <summary>
	/// Either records the code or runs the command, never both; when a command is given the code is
	/// not recorded and optional_pos goes to the command processor.
	/// </summary>
	public void OC_WriteAndDoGisCmd(string object_code, string GIS_cmd = null, Vector3 optional_pos = default(Vector3)) {
		if (string.IsNullOrEmpty(GIS_cmd)) {
			this._object_codes.Add(object_code);
		}
		else {
			PT2.GIS_ProcessInstructions(GIS_cmd, optional_pos);
		}
	}

	public bool OC_Exists(string object_code) {
		return this._object_codes.Contains(object_code);
	}

	public void OC_Write(string object_code) {
		this._object_codes.Add(object_code);
	}
	public void OC_Erase(string object_code) {
		this._object_codes.Remove(object_code);
	}

	public void POC_Write(string persistent_object_code) {
		this._persistent_object_codes.Add(persistent_object_code);
	}
	public void POC_Erase(string persistent_object_code) {
		this._persistent_object_codes.Remove(persistent_object_code);
	}
	public bool POC_Exists(string persistent_object_code) {
		return this._persistent_object_codes.Contains(persistent_object_code);
	}


	public void XOC_Write(string persistent_object_code) {
		this._xtreme_object_codes.Add(persistent_object_code);
	}
	public bool XOC_Exists(string persistent_object_code) {
		return this._xtreme_object_codes.Contains(persistent_object_code);
	}
	// This clear is needed to create a "starting state".
	public void XOC_Clear() {
		this._xtreme_object_codes.Clear();
	}



	/// <summary>
	/// Handles requests shaped like "item/&lt;id&gt;": "item/12" gives item 12's name, prefixed
	/// with the sprite tag when its commands contain FREE. Any other prefix gives an empty string.
	/// </summary>
	public string FetchNameRequest(string name_fetch_request) {
		string[] discrimination = name_fetch_request.Split('/');
		if (discrimination[0] == "item") {
			int item_id = int.Parse(discrimination[1]);

			// Show the FREE symbol if the item is free.
			if ((!string.IsNullOrEmpty(DB.ITEM_DEFS[item_id].commands)) 
					&& (DB.ITEM_DEFS[item_id].commands.IndexOf("FREE") != -1)) {
				return "<sprite=30>" + DB.ITEM_DEFS[item_id].item_name;
			}
			else {
				return DB.ITEM_DEFS[item_id].item_name;
			}
		}
		else {
			return string.Empty;
		}
	}





	/// <summary>
	/// args[1] is the required amount, compared against current moonstones, not the total
	/// collected.
	/// </summary>
	bool _QL_HaveMoonstones(string[] args) {
		int big_delta = int.Parse(args[1]);
		return this._general_ints[(int)SaveFile.SAVE_ENUMS.MOONSTONES_CURR] >= big_delta;
	}

	/// <summary>
	/// args[1] is a raw index into the general ints and args[2] the value; operation 0 tests
	/// equality, anything else greater-than. "GEN_ID_GT,10,100" is true when MONEY, index 10,
	/// exceeds 100.
	/// </summary>
	bool _QL_GenIdOp(string[] args, int operation) {
		int count1 = this._general_ints[int.Parse(args[1])];
		int count2 = int.Parse(args[2]);

		if (operation == 0) {
			return (count1 == count2);
		}
		else {
			return (count1 > count2);
		}
	}

	/// <summary>
	/// The pickup class in args[1] is parsed, so an unknown name throws, but the comparison always
	/// reads MONEY.
	/// </summary>
	bool _QL_HaveMoney(string[] args) {
		PickupLogic.PICKUP_CLASS pickup_class = (PickupLogic.PICKUP_CLASS) Enum.Parse(typeof(PickupLogic.PICKUP_CLASS), args[1]);
		int amt = int.Parse(args[2]);

		int money_index = (int)SAVE_ENUMS.MONEY;
		return this._general_ints[money_index] >= amt;
	}

	/// <summary>
	/// Matching is case-insensitive on the argument: the six listed colours map to 0 to 5 in order,
	/// and any other name maps to 6.
	/// </summary>
	bool _QL_CheckHair(string[] args) {
		string hair_color_enum = args[1].ToLower();
		int hair_color;
		if (hair_color_enum == "pink") {
			hair_color = 0;
		}
		else if (hair_color_enum == "green") {
			hair_color = 1;
		}
		else if (hair_color_enum == "blue") {
			hair_color = 2;
		}
		else if (hair_color_enum == "red") {
			hair_color = 3;
		}
		else if (hair_color_enum == "yellow") {
			hair_color = 4;
		}
		else if (hair_color_enum == "brown") {
			hair_color = 5;
		}
		else {
			hair_color = 6;
		}

		int hair_color_index = (int)SAVE_ENUMS.HAIR_COLOR;
		int curr_color = GetInt(hair_color_index);
		return hair_color == curr_color;
	}

	/// <summary>
	/// A variable missing from the director's map counts as 0. Operation 0 is ==, 1 is &gt;,
	/// anything else &lt;.
	/// </summary>
	bool _QL_VarCheck(string[] args, int operation) {
		int a;

		if (PT2.director.var_int_map.ContainsKey(args[1])) {
			a = PT2.director.var_int_map[args[1]];
		}
		else {
			a = 0;
		}

		int b = int.Parse(args[2]);


		if (operation == 0) {
			return (a == b);
		}
		else if (operation == 1) {
			return (a > b);
		}
		else {
			return (a < b);
		}
	}

	/// <summary>
	/// True only when every flag in three inclusive ranges is set, each range bounded by the two
	/// names looked up below; each range must be contiguous in the sheet.
	/// </summary>
	bool _QL_FortunerFinished() {
		// Make sure the 3 elemental flags are all finished...
		int block_index;
		int start;
		int last_plus_1;

		block_index = _bool_id_map["HEART_PANSELO_1"];
		start = block_index;
		last_plus_1 = _bool_id_map["HEART_EX_VAULT"] + 1;
		for (int i=start; i < last_plus_1; ++i) {
			if (_booleans[i] == false) {
				return false;
			}
		}

		block_index = _bool_id_map["OXY_FOREST_1"];
		start = block_index;
		last_plus_1 = _bool_id_map["OXY_EX_VAULT"] + 1;
		for (int i=start; i < last_plus_1; ++i) {
			if (_booleans[i] == false) {
				return false;
			}
		}

		block_index = _bool_id_map["MOON_FIELD_1"];
		start = block_index;
		last_plus_1 = _bool_id_map["MOON_FINAL"] + 1;
		for (int i=start; i < last_plus_1; ++i) {
			if (_booleans[i] == false) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Counts wheel entries with a positive ID and requires strictly more than args[1].
	/// </summary>
	bool _QL_WheelCheck(string[] args) {
		// Count how many slots are utilized.
		int slots_used = 0;
		for (int i=0; i < this._wheel_IDs.Length; ++i) {
			if (_wheel_IDs[i] > 0) {
				++ slots_used;
			}
		}

		return (slots_used > int.Parse(args[1]));
	}

	/// <summary>
	/// True as soon as one listed flag equals val; with no names it is false.
	/// </summary>
	bool _QL_Handle_SI_OR(string[] args, bool val) {
		for (int i=1; i < args.Length; ++i) {
			if (this._booleans[this.TranslateSaveIndex(args[i])] == val) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// args[1] is the minimum and the remaining args are flags: "SI_COUNT,2,A,B,C" needs at least
	/// two of A, B and C set.
	/// </summary>
	bool _QL_Handle_SI_COUNT(string[] args) {
		int count = int.Parse(args[1]);
		int true_count = 0;
		for (int i=2; i < args.Length; ++i) {
			if (this._booleans[this.TranslateSaveIndex(args[i])] == true) {
				true_count++;
			}
		}

		return (true_count >= count);
	}

	/// <summary>
	/// False at the first flag that differs from val; with no names it is true.
	/// </summary>
	bool _QL_Handle_SI_ALL(string[] args, bool val) {
		for (int i=1; i < args.Length; ++i) {
			if (this._booleans[this.TranslateSaveIndex(args[i])] == val) {
				continue;
			}
			else {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// True when each listed ID appears in at least one item, tool or status slot; the first
	/// missing ID returns false. An ID of 0 matches any empty slot.
	/// </summary>
	bool _QL_HandleItemsHave(string[] args) {
		int[] item_given_list = PT2.GIS_ParseIntList(args[1]);

		foreach (int item_id in item_given_list) {

			bool found_item = false;
			for (int j=0; j < this._item_IDs.Length; ++j) {
				if (_item_IDs[j] == item_id) {
					found_item = true;
					break;
				}
			}
			if (found_item) {
				continue;
			}

			for (int j=0; j < this._tool_IDs.Length; ++j) {
				if (_tool_IDs[j] == item_id) {
					found_item = true;
					break;
				}
			}
			if (found_item) {
				continue;
			}

			for (int j=0; j < this._status_inventory.Length; ++j) {
				if (_status_inventory[j] == item_id) {
					found_item = true;
					break;
				}
			}
			if (found_item) {
				continue;
			}

			// Some Item Was not found!
			return false;
		}

		// All Items were found!
		return true;
	}

	/// <summary>
	/// True only if HowMuchCanBeAdded reports that the whole quantity fits.
	/// </summary>
	bool _QL_HandleItemCanAdd(string[] args) {

		int item_id = int.Parse(args[1]);
		int quantity = int.Parse(args[2]);
		int can_be_added = PT2.save_file.HowMuchCanBeAdded(item_id, quantity);

		return (can_be_added >= quantity);
	}

	/// <summary>
	/// Items sum their counts over every stack. Anything else counts presence in the tool slots as
	/// 1, so it passes only for a count of 1 or less. Status IDs are not in tool slots and count 0.
	/// </summary>
	bool _QL_HandleItemsHaveCount(string[] args) {
		int item_id = int.Parse(args[1]);
		int count = int.Parse(args[2]);

		int found_count = 0;
		if (DB.ITEM_DEFS[item_id].classification == ItemGridLogic.ITEM_CLASS.ITEM) {
			for (int i=0; i < this._item_IDs.Length; ++i) {
				if (_item_IDs[i] == item_id) {
					found_count += _item_ID_count[i];
				}
			}
		}
		else {
			for (int i=0; i < this._tool_IDs.Length; ++i) {
				if (_tool_IDs[i] == item_id) {
					++ found_count;
					break;
				}
			}
		}


		return (found_count >= count);
	}

	/// <summary>
	/// False on the first listed ID found in any slot array; true only if none is held.
	/// </summary>
	bool _QL_HandleItemsDontHave(string[] args) {
		int[] item_given_list = PT2.GIS_ParseIntList(args[1]);

		foreach (int item_id in item_given_list) {
			for (int j=0; j < this._item_IDs.Length; ++j) {
				if (_item_IDs[j] == item_id) {
					return false;
				}
			}

			for (int j=0; j < this._tool_IDs.Length; ++j) {
				if (_tool_IDs[j] == item_id) {
					return false;
				}
			}

			for (int j=0; j < this._status_inventory.Length; ++j) {
				if (_status_inventory[j] == item_id) {
					return false;
				}
			}
		}


		// All Items were not found!
		return true;
	}

	bool _QL_PuzzleIdEquals(string puzzle_id_index, string PUZZLE_MSG_enum_string) {
		int puzzle_id = int.Parse(puzzle_id_index);
		PUZZLE_MSG compare_msg = (PUZZLE_MSG) Enum.Parse(typeof(PUZZLE_MSG), PUZZLE_MSG_enum_string);
		return LevelBuildLogic._last_puzzle_messages[puzzle_id] == compare_msg;
	}

	/// <summary>
	/// Inclusive range: every puzzle from start to end must report FLIP_ON.
	/// </summary>
	bool _QL_PuzzleIdRangeChk(int start_puzzle_id, int end_puzzle_id) {
		for (int i=start_puzzle_id; i <= end_puzzle_id; ++i) {
			if (LevelBuildLogic._last_puzzle_messages[i] != PUZZLE_MSG.FLIP_ON) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A string starting with 'i' is parsed as an ID list and matches any element; otherwise it is
	/// compared as one integer.
	/// </summary>
	bool _QL_EndDoorIdEqs(int end_door_id, string int_list_string) {
		if (int_list_string[0] == 'i') {
			int[] int_list = PT2.GIS_ParseIntList(int_list_string);
			for (int i=0; i < int_list.Length; ++i) {
				if (int_list[i] == end_door_id) {
					return true;
				}
			}
			return false;
		}
		else {
			return end_door_id == int.Parse(int_list_string);
		}
	}

	/// <summary>
	/// A prefab not in memory counts as 0 spawned. Operation 0 is ==, 1 is &gt;, anything else
	/// &lt;.
	/// </summary>
	bool _QL_EnemyCount(string enemy_prefab_name, string desired_enemy_count_string, int operation) {
		int desired_enemy_count = int.Parse(desired_enemy_count_string);

		int curr_enemy_count;
		if (LevelBuildLogic.prefabs_in_memory.ContainsKey(enemy_prefab_name)) {
			curr_enemy_count = LevelBuildLogic.prefabs_in_memory[enemy_prefab_name].CountSpawned();
		}
		else {
			curr_enemy_count = 0;
		}

		if (operation == 0) {
			return (curr_enemy_count == desired_enemy_count);
		}
		else if (operation == 1) {
			return (curr_enemy_count > desired_enemy_count);
		}
		else {
			return (curr_enemy_count < desired_enemy_count);
		}
	}

	/// <summary>
	/// Samples round(distance)+1 points from start to end and requires each to overlap the liftable
	/// layer. From (0,0) to (3,0): 4 samples at t = 0, 1/3, 2/3 and 1, so x = 0, 1, 2, 3. When the
	/// distance is not whole, the last t can exceed 1, and Vector2.Lerp clamps it to the end point.
	/// </summary>
	bool _QL_LiftScan(string tmx_start, string tmx_end) {
		Vector2 start = (Vector2) PT2.GIS_ParseVec(tmx_start);
		Vector2 end = (Vector2) PT2.GIS_ParseVec(tmx_end);

		float delta = Vector2.Distance(start, end);
		int iterator_count = (Mathf.RoundToInt(delta) + 1);
		for (int i=0; i < iterator_count; ++i) {
			float s = i / delta;
			Vector2 pos = Vector2.Lerp(start, end, s);

			if (!Physics2D.OverlapPoint(pos, GL.mask_LIFTABLE)) {
				return false;
			}
		}

		return true;
	}


	/// <summary>
	/// Counts spawned liftables of the given kind; operation 0 tests equality, anything else
	/// less-than.
	/// </summary>
	bool _QL_LiftableCount(string box_what_enum_string, string desired_box_count_string, int operation) {
		int desired_box_count = int.Parse(desired_box_count_string);
		int curr_box_count = 0;

		BoxLogic.WHAT box_what = (BoxLogic.WHAT) Enum.Parse(typeof(BoxLogic.WHAT), box_what_enum_string);
		List<BoxLogic> liftables = PT2.level_builder.liftable_prefab.GetSpawned<BoxLogic>();
		for (int i=0; i < liftables.Count; ++i) {
			if (liftables[i]._what == box_what) {
				curr_box_count ++;
			}
		}


		if (operation == 0) {
			return (curr_box_count == desired_box_count);
		}
		else {
			return (curr_box_count < desired_box_count);
		}
	}


	// A false child-expression will cause the containing expression to be false.
	public bool QL_EvaluateExpression(string expression) {
		// Phrases are joined by '&', each a keyword followed by comma-separated arguments. Spaces
		// are removed first, so arguments cannot contain them. Evaluation stops at the first false
		// phrase, so later phrases, including a CHANCE roll, are not evaluated. Example:
		// "SI_TRUE,IN_EDEN & OC_ABSENT,gate1" is true when IN_EDEN is set and gate1 is not
		// recorded. There is no OR between phrases, and null gives false.
		if (expression == null) {
			return false;
		}

		expression = expression.Replace(" ", string.Empty);
		string[] basic_ql_phrases = expression.Split('&');

		for (int i=0; i < basic_ql_phrases.Length; ++i) {
			bool result = this._Evaluate_QL_BasicPhrase(basic_ql_phrases[i]);
			if (!result) {
				// Each phrase is not an OR.
				return false;
			}
		}

		// If you survive the gauntlet, the expression is true.
		return true;
	}


	// Computes the total completion percentage.
	public void CalculateTotalCompletion() {
		// Stores a 0 to 100 percentage in TOTAL_PERCENT. Hearts (cap 55) and moonstones (cap 111)
		// are worth up to 33 each, stamina gems one point each up to 33, and PHALANX_3 one point.
		// Example: 20 hearts, 10 gems, 50 moonstones and no PHALANX_3 give 12 + 10 + 14.86 + 0 =
		// 36.86, stored as 36.
		int num_hearts = this._general_ints[(int)SAVE_ENUMS.HEART_RUBIES_COLLECTED];
		int num_stam = this._general_ints[(int)SAVE_ENUMS.STAMINA_GEMS_COLLECTED];
		int num_moonstones = this._general_ints[(int)SAVE_ENUMS.MOONSTONES_TOTAL];

		if (num_hearts > 55) {
			num_hearts = 55;
		}
		if (num_stam > 33) {
			num_stam = 33;
		}
		if (num_moonstones > 111) {
			num_moonstones = 111;
		}

		int num_phalanx_completed;
		if (this.GetBoolByName("PHALANX_3")) {
			num_phalanx_completed = 1;
		}
		else {
			num_phalanx_completed = 0;
		}


		// The capped counts add up to 200 only when every count is at its cap, and that case
		// stores 100 directly; otherwise the weighted sum is truncated.
		if (num_hearts + num_stam + num_moonstones + num_phalanx_completed >= 200) {
			this.SetGeneralInts(SaveFile.SAVE_ENUMS.TOTAL_PERCENT, 100);
		}
		else {
			float queer_average = 0;

			queer_average += (num_hearts / 55.0f) * 33;
			queer_average += num_stam;
			queer_average += (num_moonstones / 111.0f) * 33;
			queer_average += num_phalanx_completed;

			this.SetGeneralInts(SaveFile.SAVE_ENUMS.TOTAL_PERCENT, (int) queer_average);
		}
	}


	// The function does not support JUMP (JEQL).
	bool _Evaluate_QL_BasicPhrase(string ql_phrase) {
		// Dispatches on the first comma field and passes the rest as arguments for that keyword.
		// Unknown keywords throw with the keyword in the message, so a misspelt condition fails
		// when evaluated rather than quietly returning false.
		string[] QL_splits = ql_phrase.Split(',');

		switch (QL_splits[0]) {
		// Near-Constants.
		case "DEBUG_MODE":
			return false;

		case "IS_DEMO":
			return false;

		case "IS_NOT_DEMO":
			return true;

		case "ALWAYS_TRUE":
			return true;

		case "ALWAYS_FALSE":
			return false;

		case "CAN_COOK_EQUIPPED_ITEM": {
				ItemGridLogic.ItemOrToolDef tid_def = DB.ITEM_DEFS[this.tool_hud_ID];
				return ((tid_def.commands != null) && (tid_def.commands.IndexOf("COOK") != -1));
			}

		case "CHANCE": {
				float threshhold_val = float.Parse(QL_splits[1]);
				// Random.value lies in [0,1]: "CHANCE,0.25" is true about a quarter of the time, 0
				// is never true, and 1 is true unless the roll is exactly 1.
				return (UnityEngine.Random.value < threshhold_val);
			}

		case "ENEMY_COUNT_EQS":
			return _QL_EnemyCount(QL_splits[1], QL_splits[2], 0);

		case "ENEMY_COUNT_GT":
			return _QL_EnemyCount(QL_splits[1], QL_splits[2], 1);

		case "ENEMY_COUNT_LT":
			return _QL_EnemyCount(QL_splits[1], QL_splits[2], 2);

		case "END_DOOR_ID_EQS":
			return _QL_EndDoorIdEqs(LevelBuildLogic.door_end_id, QL_splits[1]);

		case "END_DOOR_ID_NEQS":
			return !_QL_EndDoorIdEqs(LevelBuildLogic.door_end_id, QL_splits[1]);

		case "EQUIPPED_ITEM_EQS":
			return this.tool_hud_ID == int.Parse(QL_splits[1]);

		case "EQUIPPED_BAT":
			return PT2.save_file.GetInt((int)SAVE_ENUMS.EQUIPPED_BAT) == int.Parse(QL_splits[1]);

		case "GALE_IS_HURT":
			return PT2.gale_interacter.stats.hp < PT2.gale_interacter.stats.max_hp;

		case "GALE_IS_CARRYING":
			return PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_CARRYING_LIFTABLE);

		case "GALE_IS_NOT_CARRYING":
			return !PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_CARRYING_LIFTABLE);

		case "HP_GREATER_THAN":
			// This comparison is >=, so "HP_GREATER_THAN,30" is true at exactly 30 HP.
			return PT2.gale_interacter.stats.hp >= int.Parse(QL_splits[1]);

		case "SI_TRUE":
			// The argument may be a flag name or a numeric index, as TranslateSaveIndex accepts
			// both.
			return this._booleans[this.TranslateSaveIndex(QL_splits[1])];

		case "SI_FALSE":
			return !this._booleans[this.TranslateSaveIndex(QL_splits[1])];

		case "SI_OR":
			return _QL_Handle_SI_OR(QL_splits, true);

		case "SI_OR_FALSE":
			return _QL_Handle_SI_OR(QL_splits, false);

		case "SI_COUNT":
			return _QL_Handle_SI_COUNT(QL_splits);

		case "SI_ALL_TRUE":
			return _QL_Handle_SI_ALL(QL_splits, true);

		case "SI_ALL_FALSE":
			return _QL_Handle_SI_ALL(QL_splits, false);

		case "SLOTS_MAX_GT":
			return (this.SLOTS_MAX > int.Parse(QL_splits[1]));

		// Needs to index the inventory.
		case "ITEM_HAVE":
			return _QL_HandleItemsHave(QL_splits);

		case "ITEM_HAVE_COUNT":
			return _QL_HandleItemsHaveCount(QL_splits);

		case "ITEM_DONT_HAVE":
			return _QL_HandleItemsDontHave(QL_splits);

		case "ITEM_CAN_ADD":
			return _QL_HandleItemCanAdd(QL_splits);

		case "ITEM_CANNOT_ADD":
			return !_QL_HandleItemCanAdd(QL_splits);

		case "ITEM_HAVE_SLOTS":
			// True when free counted slots, SLOTS_MAX minus SLOTS_USED, are at least the argument.
			return (PT2.save_file.SLOTS_MAX - PT2.save_file.SLOTS_USED >= int.Parse(QL_splits[1]));

		case "LIFT_SCAN":
			return _QL_LiftScan(QL_splits[1], QL_splits[2]);

		case "LIFTABLE_COUNT_EQS":
			return _QL_LiftableCount(QL_splits[1], QL_splits[2], 0);

		case "LIFTABLE_COUNT_LT":
			return _QL_LiftableCount(QL_splits[1], QL_splits[2], 1);

		case "MOONSTONES_HAVE":
			return _QL_HaveMoonstones(QL_splits);

		case "GEN_ID_EQS":
			return _QL_GenIdOp(QL_splits, 0);

		case "GEN_ID_GT":
			return _QL_GenIdOp(QL_splits, 1);

		case "!NAME_EXISTS":
			return !PT2.director.name_transform_map.ContainsKey(QL_splits[1]);

		case "NAME_EXISTS":
			return PT2.director.name_transform_map.ContainsKey(QL_splits[1]);

		case "OC_ABSENT":
			return !this.OC_Exists(QL_splits[1]);

		case "OC_PRESENT": case "OC_EXISTS":
			return this.OC_Exists(QL_splits[1]);

		case "POC_ABSENT":
			return !this.POC_Exists(QL_splits[1]);

		case "POC_PRESENT": case "POC_EXISTS":
			return this.POC_Exists(QL_splits[1]);

		case "PUZZLE_ID_EQS":
			return _QL_PuzzleIdEquals(QL_splits[1], QL_splits[2]);

		case "PUZZLE_ID_RANGE_CHK":
			return _QL_PuzzleIdRangeChk(int.Parse(QL_splits[1]), int.Parse(QL_splits[2]));

		case "MONEY_HAVE":
			return _QL_HaveMoney(QL_splits);

		case "GB_SCORE_GT":
			return PT2.game_board.ScoreGreaterThan(int.Parse(QL_splits[1]));

		case "VAR_CHECK_EQS":
			return _QL_VarCheck(QL_splits, 0);

		case "VAR_CHECK_GT":
			return _QL_VarCheck(QL_splits, 1);

		case "VAR_CHECK_LT":
			return _QL_VarCheck(QL_splits, 2);

		case "IS_SAME_HAIR":
			// A missing hair_color variable makes this false rather than comparing against 0.
			return PT2.director.var_int_map.ContainsKey("hair_color") && 
					PT2.director.var_int_map["hair_color"] == PT2.save_file.GetInt((int)SAVE_ENUMS.HAIR_COLOR);

		case "HAIR_IS":
			return _QL_CheckHair(QL_splits);

		case "FORTUNER_FINISHED":
			return _QL_FortunerFinished();

		case "WHEEL_COUNT_GT":
			return _QL_WheelCheck(QL_splits);

		// EXT_OC (XOC)
		case "XOC_PRESENT": case "XOC_EXISTS":
			return this.XOC_Exists(QL_splits[1]);

		case "XOC_ABSENT":
			return !this.XOC_Exists(QL_splits[1]);

		case "USING_KBOARD":
			return PT2.director.control.KeyboardIsPrimaryController();

		default:
			throw new Exception("QL_EvaluateExpression received an invalid/unimplemented expression: " + QL_splits[0]);
		}
	}







	public enum SAVE_DATA_TYPE {
		ITEMS,
		TOOLS
	}


	/// <summary>
	/// Each value is an index into the general ints, and the order fixes the position in the save
	/// string (field = value + 1). Inserting or reordering members shifts saved values into the
	/// wrong counters. Only 25 of the 64 general ints are named here.
	/// </summary>
	public enum SAVE_ENUMS {
		SECS_PLAYED,
		HP,
		HEART_RUBIES_COLLECTED,
		STAMINA_GEMS_COLLECTED,
		EQUIPPED_ID,
		EQUIPPED_DI,
		EQUIPPED_ARMOR,
		EQUIPPED_BAT,
		MOONSTONES_TOTAL,
		MOONSTONES_CURR,
		MONEY,
		MONEY_TOTAL,
		NUM_ITEM_SLOTS,
		REGEN_ITERATION,
		HAIR_COLOR,
		TIMES_COOKED,
		RECYCLER_GAINS,
		MAP_BATTLE_COUNT,
		EAT_COUNT,
		QUICK_HITS,
		CHARGED_HITS,
		FISH_CAUGHT,
		BOXES_BROKEN,
		PREY_HUNTED,
		TOTAL_PERCENT
	}
}
