/*
 * Turns player 0's Rewired input into public per-frame flags and axis values that other game code
 * polls, and builds on-screen prompts for whatever is bound to an action. Awake must run first,
 * because it fetches the player and attaches joysticks; every other member reads that player. Each
 * Update overwrites the fields, then derives extra state from them: D-pad overrides of the move
 * axes, repeating directional pulses, number-key tool selection and item-wheel cycling. The prompt
 * methods look up the last active controller's maps, swap element names through a remap table, and
 * wrap the result in rich-text tags. The mouse-tracking methods keep the last accepted cursor
 * position and publish an angle in the range 0 to 360.
 */
using Rewired;
using Rewired.UI.ControlMapper;
using Rewired.InputMapper;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;

/// <summary>
/// The public fields hold only this frame's state. Update rewrites them every frame, so a value set
/// by other code lasts until the next Update.
/// </summary>
public class ControlAdapter : MonoBehaviour {

	public ControlMapper control_mapper;

	/// <summary>
	/// Each _PRESSED flag comes from GetButtonDown, so it is true only in the frame the press
	/// begins. Each _HELD flag comes from GetButton and stays true for as long as the button is
	/// down.
	/// </summary>
	public bool JUMP_PRESSED;
	public bool JUMP_HELD;
	public bool CONFIRM_PRESSED;
	public bool CANCEL_PRESSED;
	public bool OPTIONS_MENU_DOWN;
	public bool OPTIONS_MENU_UP;
	public bool ATTACK_PRESSED;
	public bool ATTACK_HELD;
	public bool TOOL_PRESSED;
	public bool TOOL_HELD;
	public bool ALT_TOOL_PRESSED;
	public bool ALT_TOOL_HELD;
	public bool START_PRESSED;	
	public bool SELECT_PRESSED;	
	/// <summary>
	/// Move axes run from -1 to 1. After Update they are snapped to ±1 beyond 0.9, and set to ±1
	/// whenever a D-pad direction is held.
	/// </summary>
	public float LEFT_RIGHT_AXIS;
	public float UP_DOWN_AXIS;
	/// <summary>
	/// These start from the quick-select axes, but each number-key selection overwrites them with a
	/// unit direction.
	/// </summary>
	public float TOOL_AXIS_LR;
	public float TOOL_AXIS_UD;
	public bool RIGHT_STICK_CLICK; // ToolQuickSetActivate
	DIRECTION _last_DPAD_dir = DIRECTION.NONE;

	public bool DPAD_U_PRESSED;
	public bool DPAD_D_PRESSED;
	public bool DPAD_L_PRESSED;
	public bool DPAD_R_PRESSED;
	/// <summary>
	/// True when any of the eight D-pad pressed or held flags below is set.
	/// </summary>
	public bool DPAD_HAS_INPUT;
	public bool DPAD_U_HELD;
	public bool DPAD_D_HELD;
	public bool DPAD_L_HELD;
	public bool DPAD_R_HELD;
	
	// NUM_PAD ABILITIES
	bool _INTENT_SET_TOOL_BY_NUM;
	/// <summary>
	/// The slot, from 1 to 8, whose direction is written to the tool axes while the number-key
	/// intent is pending.
	/// </summary>
	int _TOOL_SET_BY_NUMS_lead_entry;
	/// <summary>
	/// Indexed by slot number. Each entry holds the Time.time of that slot's last press, or 0 once
	/// _PerformNumPadEquip has consumed it.
	/// </summary>
	float[] _NUM_TIMERS = new float[10];

	public bool SPRINT_HELD;
	public bool SPRINT_PRESSED;
	public bool CAM_PRESSED;
	public bool CROUCH_PRESSED;
	public bool CROUCH_HELD;	
	public bool GRAB_PRESSED;
	public bool GRAB_HELD;

	public bool NEXT_ITEM;
	public bool PREV_ITEM;
	public bool UP_PRESSED;

	/// <summary>
	/// Counts FixedUpdate steps since Sprint last went down, so it is measured in physics steps and
	/// not in rendered frames. It starts at 1000 so that no press counts as recent at startup.
	/// Example: Update sees the press and sets it to 0, and three physics steps later it reads 3.
	/// </summary>
	public int num_frames_since_last_SPRINT_PRESSED = 1000;

	Player player;
	CharacterController cc;

	// NICE KEYWORDS:  Directional Pad  Left Right Up Down Arrow 
	public static Regex _sprite_regex = new Regex(@"<sprite=(\d+)>");
	/// <summary>
	/// Keys are element identifier names as the binding maps report them. Each value is shown in
	/// their place, either a sprite tag or a short label. Any name missing from the table is shown
	/// unchanged.
	/// </summary>
	Dictionary<string, string> _binding_remap = new Dictionary<string, string>() {
		{ "D-Pad Left", "<sprite=26>" },
		{ "D-Pad Right", "<sprite=27>" },
		{ "D-Pad Up", "<sprite=28>" },
		{ "D-Pad Down", "<sprite=29>" },
		{ "Left Arrow", "<sprite=26>" },
		{ "Right Arrow", "<sprite=27>" },
		{ "Up Arrow", "<sprite=28>" },
		{ "Down Arrow", "<sprite=29>"},
		
		{ "Square", "<sprite=45>" },
		{ "Circle", "<sprite=44>" },
		{ "Cross", "<sprite=43>" },
		{ "Triangle", "<sprite=49>" },
		{ "Left Mouse Button", "LMB"},
		{ "Right Mouse Button", "RMB"},
		{ "Left Shoulder", "LB" },
		{ "Right Shoulder", "RB" },
		{ "Left Trigger", "LT" },
		{ "Right Trigger", "RT" },
};
	
	// DPAD / ARROW DIRECTIONAL PULSING
	public bool PULSE_UP;
	/// <summary>
	/// Like key repeat, each pulse flag is true only in a frame where a held stick direction fires
	/// a repeat. They are computed in _HandleDirectionalPulseLogic.
	/// </summary>
	public bool PULSE_DOWN;
	public bool PULSE_LEFT;
	public bool PULSE_RIGHT;

	DIRECTION _prev_pulse_dir = DIRECTION.NONE;
	/// <summary>
	/// Unscaled seconds the current direction has been held, minus the thresholds already spent on
	/// pulses.
	/// </summary>
	float _pulse_time_held = 0;
	public bool PULSE_HAS_INPUT;
	/// <summary>
	/// Pulses fired since the direction last changed. This count decides the wait before the next
	/// pulse.
	/// </summary>
	int _consecutive_pulses;
	float _slow_down_speed = 8;

	// CONTROLLER HOT SWAPPING / RE-MAPPING
	ConflictFoundEventData conflictData;

	// FILTER DEBUG STUFF OUT: 	
	public bool debug_display_messages_allowed = true;

	/// <summary>
	/// The previous and current positions accepted by the mouse trackers. Moves shorter than one
	/// pixel from the current one are ignored.
	/// </summary>
	GameObject fps_display_obj;
	Vector3 _prev_mouse_position = new Vector3(0,0,0);
	Vector3 _curr_mouse_position = new Vector3(0,0,0);
	/// <summary>
	/// Angle in degrees, normalised to the range 0 to 360, from whichever tracker last detected
	/// movement.
	/// </summary>
	public float mouse_angle = 0; // Updated iff _TrackMouseForCrossBow

	/// <summary>
	/// Takes Rewired player 0, listens for later connections, then attaches every joystick already
	/// present. Passing true to AddController also removes that joystick from any other player.
	/// </summary>
	void Awake () {
		player = ReInput.players.GetPlayer(0);
		cc = GetComponent<CharacterController>();

		ReInput.ControllerConnectedEvent += OnControllerConnected;
    	foreach (var controller in ReInput.controllers.Joysticks) {
    	    player.controllers.AddController(controller, true);
    	}
	}

	/// <summary>
	/// Joysticks that connect after Awake go to player 0 the same way. Keyboard and mouse
	/// connections are left alone.
	/// </summary>
	void OnControllerConnected(ControllerStatusChangedEventArgs args) {
    	// Ignore if the controller that connected is a Keyboard or Mouse
    	if(args.controllerType != ControllerType.Joystick) return;

    	// Get the Joystick that was connected and assign it to the Player
		Joystick controller = ReInput.controllers.GetJoystick(args.controllerId);
		player.controllers.AddController(controller, true);
	}

	/// <summary>
	/// Builds a prompt for one controller type. For Keyboard, the mouse's binding is tried first
	/// and wins if it exists; otherwise the last active controller of the given type is searched.
	/// Only enabled maps are searched. The name passes through _binding_remap and is wrapped in a
	/// colour tag between sprites 41 and 42, prefixed with 48 for Joystick or 47 otherwise, unless
	/// exclude_controller_img drops that prefix. Example: Keyboard with Attack on the left mouse
	/// button gives
	/// "&lt;sprite=47&gt;&lt;sprite=41&gt;&lt;#fffffe&gt;LMB&lt;/color&gt;&lt;sprite=42&gt;".
	/// </summary>
	public string ReadKeyBindingByType(ControllerType control_type, string action_name, 
			bool exclude_controller_img=false) {
		string ret_value=null; //Action Element Map 
		if (control_type == ControllerType.Keyboard) { // Check Mouse First 
			var mouse_controller = player.controllers.GetLastActiveController(ControllerType.Mouse);
			if (mouse_controller != null) {
				ActionElementMap actionElementMap = player.controllers.maps.
					GetFirstElementMapWithAction(mouse_controller.type, mouse_controller.id, action_name, true);
				if (actionElementMap != null) ret_value = actionElementMap.elementIdentifierName; 
			}
		}
		if (ret_value == null) { 
			Controller curr_controller = player.controllers.GetLastActiveController(control_type);	
			// Both failure paths return the translated message as it is, with no remap and no tag
			// wrapping.
			if (curr_controller == null) return DB.TRANSLATE_map["__OPT_rebind_msg5"]; 
			// Unknown controller... Perhaps not yet played any input into it this run!!!
			ActionElementMap actionElementMap = player.controllers.maps.
				GetFirstElementMapWithAction(curr_controller.type, curr_controller.id, action_name, true);
			if (actionElementMap == null) return DB.TRANSLATE_map["__OPT_rebind_msg6"]; 
			// Empty-handed...  No bind found!!! 
			ret_value = actionElementMap.elementIdentifierName; 
		}
		// Applies to mouse and keyboard names alike, so "Left Arrow" and "D-Pad Left" both end up
		// as the same sprite tag.
		if (_binding_remap.ContainsKey(ret_value)) ret_value= _binding_remap[ret_value]; 
		if (exclude_controller_img) return "<sprite=41>"+"<#fffffe>"+ret_value+"</color>"+"<sprite=42>"; 
		if (control_type == ControllerType.Joystick) {
			return "<sprite=48>"+"<sprite=41>"+"<#fffffe>"+ret_value+"</color>"+"<sprite=42>"; 
		} else {
			return "<sprite=47>"+"<sprite=41>"+"<#fffffe>"+ret_value+"</color>"+"<sprite=42>"; 
		} 
	} 

	/// <summary>
	/// Any request that is not for a joystick checks the keyboard. A controller only counts once it
	/// has been active during this run.
	/// </summary>
	public bool controller_exists(bool for_joystick) {
		var curr_controller = player.controllers.GetLastActiveController(for_joystick? ControllerType.Joystick : ControllerType.Keyboard);	
		return curr_controller != null; 
	} 

	/// <summary>
	/// Returns false until some controller has been used, then true when the last one used was
	/// keyboard or mouse.
	/// </summary>
	public bool KeyboardIsPrimaryController() {
		var last_controller = player.controllers.GetLastActiveController(); 
		if (last_controller == null) return false; 
		return last_controller.type == ControllerType.Keyboard || last_controller.type == ControllerType.Mouse; 
	} 

	/// <summary>
	/// Looks up all three device types, then picks one from the overall last active controller. A
	/// joystick always gives the joystick result, even when that is a failure message. Otherwise
	/// the mouse result is used unless it equals one of the two failure messages, in which case the
	/// keyboard result is used. Example: last input from the keyboard, with Attack bound to the
	/// left mouse button and a key, gives "LMB". Unlike ReadKeyBindingByType, a failure message
	/// that gets selected is still remapped and wrapped.
	/// </summary>
	public string ReadMostFittingKeyBinding(string action_name, bool exclude_controller_img=false) {
		string ret_value_by_mouse= _ReadBackKeyBinding_ByController(ControllerType.Mouse, action_name); 
		string ret_value_by_key= _ReadBackKeyBinding_ByController(ControllerType.Keyboard, action_name); 
		string ret_value_by_joy= _ReadBackKeyBinding_ByController(ControllerType.Joystick, action_name); 

		Controller last_controller= player.controllers.GetLastActiveController(); 
		if (last_controller == null) return DB.TRANSLATE_map["__OPT_rebind_msg5"]; 
		// Unknown controller... Perhaps not yet played any input into it this run!!!

		string ret_value; 
		if (last_controller.type == ControllerType.Joystick) {
			ret_value = ret_value_by_joy; // Must be Joy to Exist!
		} else {
			// Failure is spotted by comparing text with the translated messages. This relies on no
			// element name matching them.
			if (ret_value_by_mouse == DB.TRANSLATE_map["__OPT_rebind_msg5"] || 
				ret_value_by_mouse == DB.TRANSLATE_map["__OPT_rebind_msg6"]) {
				// Only if we are forced without both specific controller mentions; 
				ret_value = ret_value_by_key; 
			} else {
				ret_value = ret_value_by_mouse; // Mouse binds are given the higher-priority. 
			}
		}	
		if (_binding_remap.ContainsKey(ret_value)) ret_value= _binding_remap[ret_value]; 
		if (exclude_controller_img) return "<sprite=41>"+"<#fffffe>"+ret_value+"</color>"+"<sprite=42>"; 
		if (last_controller.type == ControllerType.Joystick) {
			return "<sprite=48>"+"<sprite=41>"+"<#fffffe>"+ret_value+"</color>"+"<sprite=42>"; 
		} else {
			return "<sprite=47>"+"<sprite=41>"+"<#fffffe>"+ret_value+"</color>"+"<sprite=42>"; 
		} 
	} 

	/// <summary>
	/// Returns the element name bound to the action on the last active controller of this type. It
	/// returns one of two translated messages when no such controller has been active or no enabled
	/// map binds the action.
	/// </summary>
	string _ReadBackKeyBinding_ByController(ControllerType control_type, string action_name) {
		Controller curr_controller = player.controllers.GetLastActiveController(control_type);	
		if (curr_controller == null) return DB.TRANSLATE_map["__OPT_rebind_msg5"]; 
		// Unknown controller... Perhaps not yet played any input into it this run!!!
		ActionElementMap actionElementMap = player.controllers.maps.
			GetFirstElementMapWithAction(curr_controller.type, curr_controller.id, action_name, true);
		if (actionElementMap == null) return DB.TRANSLATE_map["__OPT_rebind_msg6"]; 
		// Empty-handed...  No bind found!!! 
		return actionElementMap.elementIdentifierName; 
	} 

	public string ParseControlPrompts(string text) {
		if (text.IndexOf('@') == -1) return text; // No @-symbols --- skip it!!! 
		string[] listOfText = text.Split(' ');
		for(int i = 0; i < listOfText.Length; i++) {
			if(listOfText[i].IndexOf('@') != -1) {
				string directive;
				bool exclude_playstation = false; 
				if (listOfText[i][1] == '@') {
					directive = listOfText[i].Substring(2); // Skipping @@-symbol 
				} else if(listOfText[i][1] == '-') {
					exclude_playstation = true; 
					directive = listOfText[i].Substring(2); // Skipping @--symbol 
				} else {
					directive = listOfText[i].Substring(1); // Remove the first @-symbol 
				}
				listOfText[i] = ReadMostFittingKeyBinding(directive, exclude_playstation); 
			}
		}
	  // Joining with single spaces restores the original spacing, because Split keeps an empty
	  // entry for each extra space.
	  return string.Join(" ", listOfText); 
	} 

	/// <summary>
	/// Regex.Replace calls RegexReadTerm once for each sprite tag. The replacement text is not
	/// scanned again, so sprite tags inside the returned prompts are left as they are.
	/// </summary>
	public string ReplaceControlPromptsFromSwitch (string text) {
		string text_clone = string.Copy(text); 
		text_clone = _sprite_regex.Replace(text_clone, RegexReadTerm); 
		return text_clone;	
	}
	
	/// <summary>
	/// The sprite index selects the action whose prompt replaces the tag, always without the device
	/// sprite. Index 0 switches between ConfirmTalk and Attack on the director's use_alt_binding
	/// flag. Indices not listed come back unchanged.
	/// </summary>
	string RegexReadTerm(Match m) {
		string term_w_sprite = m.Groups[0].Value; // e.g. <sprite=5>
		switch (term_w_sprite) {
			case "<sprite=0>": 
				if (PT2.director.use_alt_binding)
					return ReadMostFittingKeyBinding("ConfirmTalk", true); // alt talk 
				else 
					return ReadMostFittingKeyBinding("Attack", true);
			case "<sprite=1>":
				return ReadMostFittingKeyBinding("Jump", true);
			case "<sprite=2>":
				return ReadMostFittingKeyBinding("Alt Tool", true);
			case "<sprite=3>":
				return ReadMostFittingKeyBinding("Tool", true);
			case "<sprite=4>":
				return ReadMostFittingKeyBinding("Camera", true);
			case "<sprite=5>":
				return ReadMostFittingKeyBinding("Grab", true);
			case "<sprite=10>": // Weird Mobile Directive 
				return ReadMostFittingKeyBinding("Inventory", true);
			case "<sprite=11>":
				return ReadMostFittingKeyBinding("Options", true);
			case "<sprite=13>":
				return ReadMostFittingKeyBinding("Sprint", true);
			case "<sprite=14>":
				return ReadMostFittingKeyBinding("Crouch", true);
		}
		return term_w_sprite; // Unchangeable term 
	}

	/// <summary>
	/// Swaps the item grid's font, then logs the current controller's Jump and Attack element names
	/// and the keyboard and joystick bindings for ConfirmTalk.
	/// </summary>
	public void RaldavexControllerReadTest() {
		PT2.menu.item_grid._text.font = Resources.Load<TMPro.TMP_FontAsset>("FontAssets/rainyhearts_SDF"); 
		bool use_this = true; 
		if (use_this) {
			Controller curr_controller = player.controllers.GetLastActiveController();	
			string key_shortcut = player.controllers.maps.
				GetFirstElementMapWithAction(curr_controller.type, curr_controller.id, "Jump", true).elementIdentifierName;
			string attack_shortcut = player.controllers.maps.
				GetFirstElementMapWithAction(curr_controller.type, curr_controller.id, "Attack", true).elementIdentifierName; 
			
			Debug.Log("<color=#00ffff>Curr Controller : " + curr_controller.name + 
				" / JUMP is : " + key_shortcut + " / ATTACK is : " + attack_shortcut + "</color>"); 
			
			Controller keyboard_controller = player.controllers.GetLastActiveController(ControllerType.Keyboard);	
			string keyboard_shortcut = player.controllers.maps.
				GetFirstElementMapWithAction(keyboard_controller.type, keyboard_controller.id, "ConfirmTalk", true).elementIdentifierName;
			Debug.Log("Keyboard TALK : " + keyboard_shortcut); 
			
			Controller joystick_controller = player.controllers.GetLastActiveController(ControllerType.Joystick);	
			string joystick_shortcut = player.controllers.maps.
				GetFirstElementMapWithAction(joystick_controller.type, joystick_controller.id, "ConfirmTalk", true).elementIdentifierName;
			Debug.Log("Joystick TALK : " + joystick_shortcut); 
		}
	}

	public void RaldavexRemappingTest() {

	}

	/// <summary>
	/// Logs the descriptive name, action id, element name, element id and text form of an element
	/// that was just mapped.
	/// </summary>
	void OnInputMapped (InputMappedEventData data) { 
		Debug.Log("<color=#00ffff>Mapped QQQ </color>! "+data.ToString()); 
		Debug.Log("         data.actionElementMap.actionDescriptiveName : " + data.actionElementMap.actionDescriptiveName); 
		Debug.Log("         data.actionElementMap.actionId : " + data.actionElementMap.actionId); 
		Debug.Log("         data.actionElementMap.elementIdentifierName : " + data.actionElementMap.elementIdentifierName); 
		Debug.Log("         data.actionElementMap.elementIdentifierId : " + data.actionElementMap.elementIdentifierId); 
		Debug.Log("         data.actionElementMap.ToString : " + data.actionElementMap.ToString()); 
	} 

	/// <summary>
	/// Keeps the event in conflictData and answers it at once. A protected binding cancels the new
	/// mapping, and any other conflict is answered with Replace, which takes the input away from
	/// the existing binding.
	/// </summary>
	void OnConflictFound (ConflictFoundEventData data) { 
		Debug.Log("<color=#ff0000>Remap CONFLICT!!</color> "+data.ToString()); 
		// Store for later...? 
		conflictData = data; 
		if (data.isProtected) {
			// Reject Mapping!!! 
			conflictData.responseCallback(ConflictResponse.Cancel); 
		} else {
			// Accept Conflict!!! 
			Debug.Log("<color=#00ff00>Remapping was allowed... you lost an input!!</color>"); 
			conflictData.responseCallback(ConflictResponse.Replace); 
		}
	} 

	/// <summary>
	/// Runs once per physics step, so the sprint counter rises at the fixed timestep rate whatever
	/// the frame rate.
	/// </summary>
	private void FixedUpdate() {
		// Frame increment 
		++num_frames_since_last_SPRINT_PRESSED; 
	}

	/// <summary>
	/// When the mod menu or the console is open, this returns before anything is read, so every
	/// field keeps its value from the last frame that ran.
	/// </summary>
	void Update () {
		if (Phoenotopia.ModSupport.ModManagerDetector.IsModManagerMenuOpen) return; // Skip input detections. 
		if (ConsoleToggler.consoleEnabled) return; // Skip input detections. 
		
		JUMP_PRESSED = player.GetButtonDown("Jump");
		JUMP_HELD = player.GetButton("Jump");
		
		TOOL_PRESSED = player.GetButtonDown("Tool");
		TOOL_HELD = player.GetButton("Tool");
		ALT_TOOL_PRESSED = player.GetButtonDown("Alt Tool");
		ALT_TOOL_HELD = player.GetButton("Alt Tool");

		// Return and Escape are read straight from Unity's Input, so they confirm and cancel
		// whatever the Rewired maps say.
		CONFIRM_PRESSED = player.GetButtonDown("ConfirmTalk") || Input.GetKeyDown(KeyCode.Return);
		CANCEL_PRESSED = player.GetButtonDown("CancelBack") || Input.GetKeyDown(KeyCode.Escape);

		// Read only from the physical arrow keys, not from any Rewired action.
		OPTIONS_MENU_DOWN = Input.GetKeyDown(KeyCode.DownArrow); 
		OPTIONS_MENU_UP = Input.GetKeyDown(KeyCode.UpArrow); 

		ATTACK_PRESSED = player.GetButtonDown("Attack");
		ATTACK_HELD = player.GetButton("Attack");

		NEXT_ITEM = player.GetButtonDown("NextItem");
		PREV_ITEM = player.GetButtonDown("PrevItem");

		GRAB_PRESSED = player.GetButtonDown("Grab");
		GRAB_HELD = player.GetButton("Grab");

		CROUCH_PRESSED = player.GetButtonDown("Crouch");
		CROUCH_HELD = player.GetButton("Crouch");

		CAM_PRESSED = player.GetButtonDown("Camera");

		SPRINT_PRESSED = player.GetButtonDown("Sprint");
		SPRINT_HELD = player.GetButton("Sprint");		
		// The counter restarts here, in the same frame as the press, and FixedUpdate counts up
		// from 0.
		if (SPRINT_PRESSED) num_frames_since_last_SPRINT_PRESSED = 0; 

		START_PRESSED = player.GetButtonDown("Inventory");
		SELECT_PRESSED = player.GetButtonDown("Options");
		LEFT_RIGHT_AXIS = player.GetAxis("Move Horizontally");
		UP_DOWN_AXIS = player.GetAxis("Move Vertically");		
		TOOL_AXIS_LR = player.GetAxis("ToolQuickSelectX");		
		TOOL_AXIS_UD = player.GetAxis("ToolQuickSelectY"); 
		RIGHT_STICK_CLICK = player.GetButtonDown("Tool Quick Set"); 
		
		// for N64 overrides 
		if (LEFT_RIGHT_AXIS > 0.9f) LEFT_RIGHT_AXIS = 1;
		if (LEFT_RIGHT_AXIS < -0.9f) LEFT_RIGHT_AXIS = -1;
		if (UP_DOWN_AXIS > 0.9f) UP_DOWN_AXIS = 1;
		if (UP_DOWN_AXIS < -0.9f) UP_DOWN_AXIS = -1;

		DPAD_L_PRESSED = player.GetButtonDown("DpadLeft");
		DPAD_L_HELD = player.GetButton("DpadLeft");
		DPAD_R_PRESSED = player.GetButtonDown("DpadRight");
		DPAD_R_HELD = player.GetButton("DpadRight");
		DPAD_U_PRESSED = player.GetButtonDown("DpadUp");
		DPAD_U_HELD = player.GetButton("DpadUp");
		DPAD_D_PRESSED = player.GetButtonDown("DpadDown");
		DPAD_D_HELD = player.GetButton("DpadDown");
		DPAD_HAS_INPUT = DPAD_D_PRESSED || DPAD_U_PRESSED || DPAD_L_PRESSED || DPAD_R_PRESSED || 
						 DPAD_D_HELD    || DPAD_U_HELD    || DPAD_L_HELD    || DPAD_R_HELD; 
		// Pulses are worked out from the stick axes before the D-pad overrides below are applied,
		// so a held D-pad feeds pulses only through the move axes Rewired reports.
		_HandleDirectionalPulseLogic(); 

		// Held D-pad directions force full axis values. If both directions on an axis are held,
		// the later line wins, so right beats left and down beats up.
		if (DPAD_L_HELD) LEFT_RIGHT_AXIS = -1.0f; 
		if (DPAD_R_HELD) LEFT_RIGHT_AXIS = 1.0f; 
		if (DPAD_U_HELD) UP_DOWN_AXIS = 1.0f; 
		if (DPAD_D_HELD) UP_DOWN_AXIS = -1.0f; 

		// Each press records its slot as the leader, stamps its time, points the tool axes that
		// way and raises the pending intent.
		if (player.GetButtonDown("GearRing1")) _NumberPressed_ToolSet(1, true); 
		if (player.GetButtonDown("GearRing2")) _NumberPressed_ToolSet(2, true); 
		if (player.GetButtonDown("GearRing3")) _NumberPressed_ToolSet(3, true); 
		if (player.GetButtonDown("GearRing4")) _NumberPressed_ToolSet(4, true); 
		if (player.GetButtonDown("GearRing5")) _NumberPressed_ToolSet(5, true); 
		if (player.GetButtonDown("GearRing6")) _NumberPressed_ToolSet(6, true); 
		if (player.GetButtonDown("GearRing7")) _NumberPressed_ToolSet(7, true); 
		if (player.GetButtonDown("GearRing8")) _NumberPressed_ToolSet(8, true); 

		// Cycling is blocked while paused, during directed scenes, while cooking, or when the
		// director forbids pausing. If both buttons go down in the same frame, next wins.
		if (NEXT_ITEM || PREV_ITEM) {
			bool is_good_time_to_cycle_item = !PT2.game_paused && !PT2.director.is_directing && 
				!PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COOKING) && PT2.director.CanPlayerPause(); 
			if (is_good_time_to_cycle_item) {
				if (NEXT_ITEM) _CycleNextItem(go_clockwise: true); 
				else		   _CycleNextItem(go_clockwise: false); 
			} 
		} 

		// While the intent is pending, the leader's direction is written over the quick-select
		// axes every frame. When _PerformNumPadEquip reports every stamped button released, the
		// intent is cleared and RIGHT_STICK_CLICK is raised as if Tool Quick Set were pressed.
		// _PerformNumPadEquip may change the leader before that happens.
		if (_INTENT_SET_TOOL_BY_NUM) {
			_NumberPressed_ToolSet(_TOOL_SET_BY_NUMS_lead_entry, false); 
			if (_PerformNumPadEquip()) {
				_NumberPressed_ToolSet(_TOOL_SET_BY_NUMS_lead_entry, true); 
				_INTENT_SET_TOOL_BY_NUM = false; 
				RIGHT_STICK_CLICK = true; 
			} 
		} 
	}

	/// <summary>
	/// Slots 1 to 8 map to eight unit directions, going from down through right, up and left, with
	/// 8 being down-left. Any other number leaves the axes alone. With record_new_leader, it also
	/// stores the slot as leader, stamps its time and marks the intent pending.
	/// </summary>
	void _NumberPressed_ToolSet(int num_pressed, bool record_new_leader) {
		if (record_new_leader) {
			_INTENT_SET_TOOL_BY_NUM = true; 
			_TOOL_SET_BY_NUMS_lead_entry = num_pressed; 
			_NUM_TIMERS[num_pressed] = Time.time; 
		} 
		switch (num_pressed) {
			case 1: // Down 
				TOOL_AXIS_LR = 0.0f; TOOL_AXIS_UD = -1.0f; 
				break; 
			case 2: // Down-Right
				TOOL_AXIS_LR = 1.0f; TOOL_AXIS_UD = -1.0f; 
				break; 
			case 3: // Right 
				TOOL_AXIS_LR = 1.0f; TOOL_AXIS_UD = 0.0f; 
				break; 
			case 4: // Up-Right 
				TOOL_AXIS_LR = 1.0f; TOOL_AXIS_UD = 1.0f; 
				break; 
			case 5: // Up
				TOOL_AXIS_LR = 0.0f; TOOL_AXIS_UD = 1.0f; 
				break; 
			case 6: // Up-Left
				TOOL_AXIS_LR = -1.0f; TOOL_AXIS_UD = 1.0f; 
				break; 
			case 7: // Left 
				TOOL_AXIS_LR = -1.0f; TOOL_AXIS_UD = 0.0f; 
				break; 
			case 8: 
				TOOL_AXIS_LR = -1.0f; TOOL_AXIS_UD = -1.0f; 
				break; 
		}
	}

	/// <summary>
	/// Needs at least one wheel slot with an id above 0; if there is none, it plays a sound and
	/// stops. It then finds the slot matching both the equipped id and its di value and steps from
	/// there. If no slot matches, the search starts as if index 2 were current, so clockwise
	/// cycling checks index 3 first.
	/// </summary>
	void _CycleNextItem(bool go_clockwise) {
		int[] ids = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS); 
		int[] dis = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS); 
		int curr_id = PT2.save_file.tool_hud_ID; 
		int curr_di = PT2.save_file.tool_hud_DI; 
		bool has_nontrivial_item_cached = false; 
		for (int i = 0; i < ids.Length; ++i) {
			if (ids[i] > 0) has_nontrivial_item_cached = true; 
		} 
		if (!has_nontrivial_item_cached) {
			// Hack-ey reference to an empty tool hud sfx!!! 
			PT2.sound_g.PlayGlobalCommonSfx(97, 1.0f, 1.0f, 2);
			return; // No tool has been equipped ever!!! 
		} 
		for (int i = 0; i < ids.Length; ++i) {
			if (ids[i] == curr_id && dis[i] == curr_di) {
				// found current weapon equipped!!! Step over once to find another weapon... maybe you gonna find it?!!
				_LoopOnceAndEquipToToolHud(i, go_clockwise); 
				return; 
			} 
		}
		_LoopOnceAndEquipToToolHud(2, go_clockwise); 
	}

	/// <summary>
	/// Tries up to eight steps around an eight-slot ring, wrapping by 8, and equips the first slot
	/// whose id is above 0. The eighth step lands back on start_index, so the current item is
	/// re-equipped when it is the only one. Example: start 6 going clockwise checks 7, 0, 1 … 6. If
	/// no slot qualifies, nothing changes. start_index must be in 0 to 7.
	/// </summary>
	void _LoopOnceAndEquipToToolHud(int start_index, bool go_clockwise) {
		int[] ids = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS); 
		int[] dis = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS); 
		for (int i = 0; i < 8; ++i) {
			int next_index; 
			if (go_clockwise) {
				next_index = start_index + i + 1; 
				if (next_index > 7) next_index -= 8; 
			} else {
				next_index = start_index - i - 1; 
				if (next_index < 0) next_index += 8; 
			} 
			if (ids[next_index] > 0) {
				// Found new weapon!!! Swap to it and end the loop; 
				PT2.thing_wheel.HandleEquipOnToolHudEvent(false, ids[next_index], dis[next_index], false); 
				PT2.thing_wheel.ShowRingForNextPrevCommand(next_index); 
				return; 
			}
		} 
	}

	/// <summary>
	/// Stamps are Time.time values or 0, so a value above 0.1 marks a pending press. The first pass
	/// takes each pending slot whose button is now released, makes it leader, marks ready and
	/// clears it. The second pass makes the latest stamp that is still pending the leader and
	/// withholds readiness. Example: press 3 at 5.0 s and 4 at 5.2 s, then release 3; 4 becomes
	/// leader and the result is false. Releasing 4 then returns true with 4 as leader.
	/// </summary>
	private bool _PerformNumPadEquip() {
		float THRESHOLD = 0.1f; 
		bool update_ready_to_execute = false; 
		for (int i = 1; i < 9; ++i) {
			if (_NUM_TIMERS[i] > THRESHOLD && !player.GetButton("GearRing"+i)) { 
				_TOOL_SET_BY_NUMS_lead_entry = i; 
				update_ready_to_execute = true; 
				_NUM_TIMERS[i] = 0; 
			} 
		}
		THRESHOLD = 0.1f; 
		for (int i = 1; i < 9; ++i) {
			if (_NUM_TIMERS[i] > THRESHOLD) {
				THRESHOLD = _NUM_TIMERS[i]; 
				_TOOL_SET_BY_NUMS_lead_entry = i; 
				update_ready_to_execute = false; // Block the execution until all buttons are released!
			} 
		}
		return update_ready_to_execute; 
	}

	/// <summary>
	/// Clears every pulse flag, and resets all pulse state when both stick axes are under 0.75.
	/// Otherwise the larger axis picks the direction, and a tie goes to vertical. Unscaled time is
	/// used, so pulses still fire when timeScale is 0. The first pulse needs more than 0.05 s, the
	/// next three 0.25 s each, and the rest 0.1 s. At a steady 60 fps that is about five frames,
	/// then about 15 frames three times, then about every 6 frames.
	/// </summary>
	void _HandleDirectionalPulseLogic() {
		PULSE_HAS_INPUT = PULSE_UP = PULSE_DOWN = PULSE_LEFT = PULSE_RIGHT = false;
		if (IsControlStickDeadZone(0.75f)) {
			// PULSE off entirely 
			_pulse_time_held = 0; _consecutive_pulses = 0; 
			_prev_pulse_dir = DIRECTION.NONE; 
			return; 
		}  
		DIRECTION curr_dir;
		if (Mathf.Abs(LEFT_RIGHT_AXIS) > Mathf.Abs(UP_DOWN_AXIS)) {
			curr_dir = (LEFT_RIGHT_AXIS > 0)? DIRECTION.RIGHT : DIRECTION.LEFT; 
		} else {
			curr_dir = (UP_DOWN_AXIS > 0)? DIRECTION.UP : DIRECTION.DOWN; 
		}
		// A new direction restarts the timer from 0 without adding this frame's time, so a change
		// never fires in the frame it happens.
		if (_prev_pulse_dir == curr_dir) {
			// Same direction held again 
			_pulse_time_held += Time.unscaledDeltaTime; 
		} else {
			// Different direction!!! Direction changed 
			_pulse_time_held = 0; _consecutive_pulses = 0; 
		}
		_prev_pulse_dir = curr_dir; 
		// THRESHOLD TIME  + UPDATES 
		float THRESHOLD_TIME; 
		if (_consecutive_pulses == 0) THRESHOLD_TIME = 0.05f; 
		else if (_consecutive_pulses < 4) THRESHOLD_TIME = 0.25f; 
		else THRESHOLD_TIME = 0.1f; 
		// PULSE WAVE START!! 
		if (_pulse_time_held > THRESHOLD_TIME) {
			if (_prev_pulse_dir == DIRECTION.RIGHT) PULSE_RIGHT = true;
			else if (_prev_pulse_dir == DIRECTION.UP) PULSE_UP = true; 
			else if (_prev_pulse_dir == DIRECTION.LEFT) PULSE_LEFT = true;
			else if (_prev_pulse_dir == DIRECTION.DOWN) PULSE_DOWN = true; 
			++_consecutive_pulses; 
			// Taking off only the threshold carries the leftover time to the next pulse, and at
			// most one pulse fires per frame.
			_pulse_time_held -= THRESHOLD_TIME; 
		}
		PULSE_HAS_INPUT = PULSE_DOWN || PULSE_UP || PULSE_LEFT || PULSE_RIGHT; 
	}

	/// <summary>
	/// Sets the direction to none, so the next held frame counts as a change and waits the full
	/// first threshold.
	/// </summary>
	public void ResetPulseChecking() {
		_pulse_time_held = 0; _consecutive_pulses = 0; 
		_prev_pulse_dir = DIRECTION.NONE; 
	} 

	/// <summary>
	/// Only while Sprint and Crouch are held: D-pad right sets timeScale to 1, left sets it to 0,
	/// up doubles it and down halves it. Doubling from 0 keeps it at 0.
	/// </summary>
	void _DebugTimeAbility() {
		if (!(SPRINT_HELD && CROUCH_HELD)) return; 
		if (DPAD_R_PRESSED) {
			if (Time.timeScale != 1.0f) {
				Time.timeScale = 1.0f; // regular 
				print("NEW TIME: = " + Time.timeScale);
			}
		} else if (DPAD_L_PRESSED) {
			if (Time.timeScale != 0.0f) {
				Time.timeScale = 0.0f; // paused 
				print("NEW TIME: = " + Time.timeScale);
			}
		} else if (DPAD_U_PRESSED) {
			Time.timeScale *= 2.0f;  // speedup 
			print("NEW TIME: = " + Time.timeScale);
		} else if (DPAD_D_PRESSED) {
			Time.timeScale /= 2.0f; // slowdown
			print("NEW TIME: = " + Time.timeScale);
		}
	} 

	/// <summary>
	/// Crouch with Alt Tool clears the debug text, and Crouch with Attack toggles
	/// debug_display_messages_allowed. While paused, Camera with the stick past 0.05 moves the
	/// character by 0.05 times the axes. Crouch with the stick past 0.2 moves it by 0.5 times the
	/// axes, and each D-pad press moves it 5 units. Tool and Jump spawn objects 2 units above it.
	/// </summary>
	void _DebugPowers() {
		// DEBUG STOP REGION 
		if (CROUCH_HELD && ALT_TOOL_PRESSED) DebugTexter.Clear(); // HARD RESET!! IF NEEDED!!! 
		if (CROUCH_HELD && ATTACK_PRESSED) debug_display_messages_allowed = !debug_display_messages_allowed; 
		if (PT2.game_paused && CAM_PRESSED && !IsControlStickDeadZone(0.05f)) {
			PT2.gale_script.GetTransform().position += 0.05f * new Vector3(LEFT_RIGHT_AXIS, UP_DOWN_AXIS, 0);
		} 
		if (PT2.game_paused && CROUCH_HELD) {
			if (!IsControlStickDeadZone(0.2f)) {
				PT2.gale_script.GetTransform().position += 0.5f * new Vector3(LEFT_RIGHT_AXIS, UP_DOWN_AXIS, 0);
			}
			if (DPAD_D_PRESSED) PT2.gale_script.GetTransform().position += new Vector3(0, -5,0);
			if (DPAD_U_PRESSED) PT2.gale_script.GetTransform().position += new Vector3(0,  5,0);
			if (DPAD_L_PRESSED) PT2.gale_script.GetTransform().position += new Vector3(-5,0,0);
			if (DPAD_R_PRESSED) PT2.gale_script.GetTransform().position += new Vector3( 5,0,0);	
			if (TOOL_PRESSED) PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_WOOD_S, 
				PT2.gale_script.GetTransform().position + new Vector3(0, 2,0)); 
			if (JUMP_PRESSED) PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.TEST_BATTERY, 
				PT2.gale_script.GetTransform().position + new Vector3(0, 2,0)); 
			if (ALT_TOOL_PRESSED) PT2.gale_script.DebugCommand(7);
		}
	}

	/// <summary>
	/// Only while Sprint and Crouch are held. Grab or Camera loads a test level and returns at
	/// once. Attack sends a music instruction, Alt Tool sets hp to max_hp, and Jump sets hp to
	/// max_hp / 2, each followed by a heart HUD refresh.
	/// </summary>
	void _DebugMasterAbilities() {
		if (!(SPRINT_HELD && CROUCH_HELD)) return; 

		if (GRAB_PRESSED) { PT2.LoadLevel("test_room_multi", 0, Vector3.zero, false); return; }  // G for Grab test Map!!! 
		if (CAM_PRESSED) { PT2.LoadLevel("test_fps", 0, Vector3.zero, false); return; } // C for Camera test Map!!! 

		if (CAM_PRESSED) {
			if (PT2.gui_camera.orthographicSize < 6) PT2.gui_camera.orthographicSize = 12; 
			else /*	     					      */PT2.gui_camera.orthographicSize = 1; 
		} 
		if (ATTACK_PRESSED) PT2.GIS_ProcessInstructions("music_adjust,all,vol$0,rate$10", Vector3.zero); 
		if (ALT_TOOL_PRESSED) { // Heal 
			PT2.gale_interacter.stats.hp = PT2.gale_interacter.stats.max_hp;
			PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp); 
		} 
		if (JUMP_PRESSED) { // Hurt (and Frame Balancing)
			PT2.gale_interacter.stats.hp = PT2.gale_interacter.stats.max_hp / 2;
			PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp); 
		} 
	}
	
	/// <summary>
	/// Only while L is held: keys 1 and 2 send debug commands 0 and 1, and keys 3 and 4 switch the
	/// lighting mode to DIFFUSE or UNLIT with a white colour.
	/// </summary>
	void _DebugLights() {
		if (! InputGetKey(KeyCode.L)) return;
		if (InputGetKeyDown(KeyCode.Alpha1)) { 
			PT2.gale_script.DebugCommand(0); // Increase Brigthness
		} else if (InputGetKeyDown(KeyCode.Alpha2)) { 
			PT2.gale_script.DebugCommand(1); // Decrease Brigthness
		} else if (InputGetKeyDown(KeyCode.Alpha3)) {
			PT2.light_eng.SetLighting(RenderSettings.ambientLight, Color.white, LightEngine.LIGHTING.DIFFUSE, 0, false); 
		} else if (InputGetKeyDown(KeyCode.Alpha4)) {
			PT2.light_eng.SetLighting(RenderSettings.ambientLight, Color.white, LightEngine.LIGHTING.UNLIT, 0, false); 
		}
	}

	/// <summary>
	/// Check 0 is UI submit, 1 is UI cancel, 2 is the left mouse button, and 4 is any button on the
	/// player. Any other number, 3 included, returns false.
	/// </summary>
	public bool OneTimeButtonCheck(int check_num) {
		if (check_num == 0) return player.GetButtonDown("UISubmit");
		if (check_num == 1) return player.GetButtonDown("UICancel");
		if (check_num == 2) return Input.GetMouseButtonDown(0); 
		if (check_num == 4) return player.GetAnyButtonDown(); 
		return false; 
	}

	/// <summary>
	/// True while either the gameplay confirm action or the UI submit action is held.
	/// </summary>
	public bool DEPREC_confirm_held_ultra() {
		return player.GetButton("ConfirmTalk") || player.GetButton("UISubmit"); 
	}

	public bool DEPREC_cancel_held_ultra() {
		return player.GetButton("CancelBack") || player.GetButton("UICancel"); 
	}

	/// <summary>
	/// Both axes must be strictly under the cut-off, judged on the fields as last written,
	/// including snapping and D-pad overrides. Example: with a cut-off of 0.2, (0.1, 0.3) is not
	/// inside the dead zone.
	/// </summary>
	public bool IsControlStickDeadZone(float cut_off = 0.2f, bool left_stick=true) {
		if (left_stick) {
			return Mathf.Abs(UP_DOWN_AXIS) < cut_off && Mathf.Abs(LEFT_RIGHT_AXIS) < cut_off;
		} else {
			return Mathf.Abs(TOOL_AXIS_UD) < cut_off && Mathf.Abs(TOOL_AXIS_LR) < cut_off;
		}
	}

	/// <summary>
	/// Checks one axis only. The two flags choose the stick, move or tool, and the axis, horizontal
	/// or vertical.
	/// </summary>
	public bool IsControlStickDeadZoneAxis(float cut_off = 0.2f, bool left_stick = true, bool left_right_axis = true) {
		if (left_stick && left_right_axis) return Mathf.Abs(LEFT_RIGHT_AXIS) < cut_off;
		else if (left_stick) return Mathf.Abs(UP_DOWN_AXIS) < cut_off; 
		else if (left_right_axis) return Mathf.Abs(TOOL_AXIS_LR) < cut_off;
		else /*		*/ 		  return Mathf.Abs(TOOL_AXIS_UD) < cut_off;
	}

	public bool InputGetKeyDown(KeyCode xx) {
		return Input.GetKeyDown(xx); 
	}

	public bool InputGetKey(KeyCode xx) {
		return Input.GetKey(xx); 
	}

	/// <summary>
	/// Clears the button flags for the rest of this frame only, since the next Update reads them
	/// again. Axes, pulse flags, NEXT_ITEM, PREV_ITEM, UP_PRESSED and RIGHT_STICK_CLICK keep their
	/// values.
	/// </summary>
	public void SilenceAllInputsThisFrame() {
		JUMP_PRESSED = false;
		JUMP_HELD = false;
		CONFIRM_PRESSED = false;
		CANCEL_PRESSED = false;

		OPTIONS_MENU_DOWN = false;
		OPTIONS_MENU_UP = false;

		ATTACK_PRESSED = false;
		ATTACK_HELD = false;

		TOOL_PRESSED = false;
		TOOL_HELD = false;
		ALT_TOOL_PRESSED = false;
		ALT_TOOL_HELD = false;

		START_PRESSED = false;
		SELECT_PRESSED = false;
		
		DPAD_U_PRESSED = false; 	DPAD_D_PRESSED = false; 	DPAD_L_PRESSED = false; 	DPAD_R_PRESSED = false;
		DPAD_HAS_INPUT = false; 
		DPAD_U_HELD = false; 		DPAD_D_HELD = false; 		DPAD_L_HELD = false; 		DPAD_R_HELD = false;  

		SPRINT_HELD = false;
		SPRINT_PRESSED = false;
		CAM_PRESSED = false;
		CROUCH_PRESSED = false;
		CROUCH_HELD = false;	
		GRAB_PRESSED = false;
		GRAB_HELD = false;			
	} 

	/// <summary>
	/// Sets both stored positions to the cursor, so a tracker then returns false until the mouse
	/// moves at least one pixel.
	/// </summary>
	public void ResetMouse() {
		_prev_mouse_position = _curr_mouse_position = Input.mousePosition; 
	}
	
	/// <summary>
	/// Converts the cursor to world space with the main camera and takes the angle of its offset
	/// from the character; assigning to Vector2 drops z. C# % keeps the sign, so -30 stays -30 and
	/// then becomes 330.
	/// </summary>
	public bool TrackMouseForCrossBow() {  // Returns true if a change can be detected. 
		if (Vector3.Distance(Input.mousePosition, _curr_mouse_position) < 1.0f) {
			// Skip this check!!! 
			return false; 
		} 
		_prev_mouse_position = _curr_mouse_position; 
		_curr_mouse_position = Input.mousePosition; 

		Vector2 mouse_vector = Camera.main.ScreenToWorldPoint(Input.mousePosition) - PT2.gale_script.GetTransform().position; 
		mouse_angle = GL.M_Vector2ToAngle(mouse_vector); 
		mouse_angle = mouse_angle % 360; 
		if (mouse_angle < 0) mouse_angle += 360; 
		return true; 
	} 
	
	// fishing has a different angular model 
	public bool TrackMouseForFishing() {  // Returns true if a change can be detected. 
		if (Vector3.Distance(Input.mousePosition, _curr_mouse_position) < 1.0f) {
			// Skip this check!!! 
			return false; 
		} 
		_prev_mouse_position = _curr_mouse_position; 
		_curr_mouse_position = Input.mousePosition; 

        Vector2 base_vector = new Vector2(0.21245f*Screen.width, 0.55534f*Screen.height);
		Vector2 mouse_vector = new Vector2(Input.mousePosition.x - base_vector.x, Input.mousePosition.y - base_vector.y);
		mouse_angle = GL.M_Vector2ToAngle(mouse_vector); 
		mouse_angle = mouse_angle % 360; 
		if (mouse_angle < 0) mouse_angle += 360; 
		return true; 
	} 

}
