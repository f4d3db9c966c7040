/*
 * Drives an eight-slot radial wheel of items and tools, plus a single tool HUD slot showing the
 * equipped one. Awake builds the slot and count sprites, and Start places them on a circle. Each
 * frame, Update reads the right stick and moves a highlight diamond toward the slot it points at.
 * It also grows or shrinks the wheel on a countdown and commits a stick click to the HUD. Wheel
 * contents are read from and written into arrays returned by PT2.save_file, with id 0 and data
 * index -1 marking an empty slot. The TIDAL methods parse semicolon- and comma-separated command
 * strings from item definitions.
 */
using UnityEngine;
public class ThingWheelLogic : MonoBehaviour
{
	/// <summary>
	/// Wheel scale while visible during play; MenuTransitionIn uses MENU_SCALE instead.
	/// </summary>
	private float GAMEPLAY_SCALE = 2.0f;
	private float MENU_SCALE = 1.75f;
	/// <summary>
	/// Off-screen and on-screen positions that the menu transitions tween the wheel between.
	/// </summary>
	private static Vector3 _WHEEL_TRANS_OUT_POS = new Vector3(30.0f,1.65f,10.0f);
	private static Vector3 _WHEEL_TRANS_IN_POS  = new Vector3(12.91f,1.65f,10.0f);
    private Transform _transform;
    private Transform _diamond_transform;
    private SpriteRenderer _diamond_sprite;
    private SpriteRenderer[] _wheel_sprites;
    private SpriteRenderer[] _num_sprites;
	public SpriteRenderer tool_hud_graphic;
	public SpriteRenderer tool_hud_number_graphic;
    /// <summary>
    /// Slot the stick currently points at, used only for the diamond and wobble animations; it is
    /// rewritten every frame the stick is held.
    /// </summary>
    private int _ANIMATE_stick_index;
    /// <summary>
    /// Unlike _ANIMATE_stick_index, this is written only on a commit (set_stick_index true) or by
    /// equip lookups, and -1 means no slot is reserved, which makes equip calls bail out.
    /// </summary>
    private int _right_stick_index = -1; // the stick index the player is pointing to.
	/// <summary>
	/// Countdown in seconds: above 0.2 the wheel is full size, from 0.2 to 0 it shrinks linearly,
	/// and at or below 0 its scale is zero.
	/// </summary>
	private float _active_time;
	/// <summary>
	/// Set by a right-stick click and consumed once the wheel is at full size in Update.
	/// </summary>
	private bool _intent_to_tool_hud_equip;

	void Awake() {
		_transform = transform;
		// If no child is named HighlightDiamond, the diamond fields stay unset.
		foreach(Transform child in _transform) {
			if (child.name == "HighlightDiamond") {
				_diamond_transform = child;
				_diamond_sprite = child.GetComponent<SpriteRenderer>();
			}
		}
		// Slot count is fixed at 8 here, and the 45-degree wedges and the "% 8" index math depend
		// on it.
		_wheel_sprites = new SpriteRenderer[8];
		_num_sprites = new SpriteRenderer[8];
		for(int i=0; i<_wheel_sprites.Length; i++){
			GameObject go;
			go = new GameObject("wheel_sprite");
			go.transform.parent = _transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.layer = GL.num_layer_SEPARATE_GUI;
			_wheel_sprites[i] = go.AddComponent<SpriteRenderer>();
			_wheel_sprites[i].sortingLayerID = GL.sort_layer_ui_elements;
			_wheel_sprites[i].sortingOrder = 1001;

			go = new GameObject("num_sprite");
			go.transform.parent = _wheel_sprites[i].transform;
			// The count sprite is a child of its slot icon, offset to the lower right at 0.75
			// scale, and sortingOrder 1002 keeps it drawn above the icon at 1001.
			go.transform.localPosition = new Vector3(0.4f,-0.4f, 0.0f);
			go.transform.localScale = 0.75f*Vector3.one;
			go.layer = GL.num_layer_SEPARATE_GUI;
			_num_sprites[i] = go.AddComponent<SpriteRenderer>();
			_num_sprites[i].sortingLayerID = GL.sort_layer_ui_elements;
			_num_sprites[i].sortingOrder = 1002;
		}
	}

    void Start() {
		int[] wheel_ids = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS);
        // Assumes the saved wheel array holds at most 8 entries, one per created sprite.
        for( int i = 0; i < wheel_ids.Length; i++ ) {
			int id = wheel_ids[i];
			ItemGridLogic.ItemOrToolDef itd = DB.ITEM_DEFS[id];
            // Slot i sits on a radius-3 circle at 180 - 45*i degrees, for example slot 2 at 90 and
            // slot 4 at 0.
            _wheel_sprites[i].transform.localPosition = GL.M_GetPointOnCircle(Vector3.zero, 3.0f, 180.0f - (i*45.0f));
        }
	}

	public bool IsVisible() {
		// A zero scale is how Update hides the wheel, so it doubles as the visibility test.
		return _transform.localScale != Vector3.zero;
	}

    void Update() {
        // Returning before the decrement freezes the countdown while a menu is open, and
        // MenuTransitionIn's position and scale are not overridden.
        if( PT2.menu.is_active ) {return;}
		_active_time -=  Time.deltaTime;

		// True only when no direction sequence is running, Gale is not cooking, and the director
		// allows pausing.
		bool wasnt_a_management_button_press = !PT2.director.is_directing
			                                && !PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COOKING)
											&& PT2.director.CanPlayerPause();
		// Stick input counts only outside a 0.4 dead zone.
		bool has_intent_to_change_wheel = !PT2.director.control.IsControlStickDeadZone(0.4f, false)
										  && wasnt_a_management_button_press;
		if (PT2.game_paused && PT2.director._is_SELECT_PAUSE) {
			return;
		}
		if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_FISHING_FIGHTING)) {
			has_intent_to_change_wheel = false;
		}

		if (has_intent_to_change_wheel) {
			if (wasnt_a_management_button_press
				&& PT2.director.control.RIGHT_STICK_CLICK) {
				_intent_to_tool_hud_equip = true;
			}
			// Holding the stick keeps refilling the countdown to 0.5, so the full-size branch
			// below runs in this same frame and can apply a click at once.
			_active_time = 0.5f;
			_DetectRightStickAndWriteToIndex(false);
			_Animate_Diamond(false, true);
			_Animate_Sprites(false, false, 0.2f, 1.0f);
		}
		else {
			_Animate_Diamond(true, true);
		}

		// Any offset left by the menu transitions is snapped back to the gameplay position.
		if (_transform.localPosition.x != 0.0f) {
			_transform.localPosition = new Vector3(0.0f,0.0f,10.0f);
		}
		if (_active_time <= 0.2f) {
			if (_active_time <= 0.0f) {
				if (_transform.localScale.x != 0.0f) {
					_transform.localScale = Vector3.zero;
				}
			}
			else {
				// Linear shrink, for example _active_time 0.1 gives (0.1/0.2)*2.0 = 1.0.
				_transform.localScale = (_active_time/0.2f)*GAMEPLAY_SCALE*Vector3.one;
			}
		}
		else {
			if (_transform.localScale.x != GAMEPLAY_SCALE) {
				_transform.localScale = GAMEPLAY_SCALE*Vector3.one;
			}
			if (_intent_to_tool_hud_equip) {
				_intent_to_tool_hud_equip = false;
				// Commits the stick direction into _right_stick_index before equipping that slot
				// to the HUD.
				_DetectRightStickAndWriteToIndex(true);
				HandleEquipOnToolHudEvent(true);
				JuiceTweenDiamond(true);
			}
		}
    }
	/// <summary>
	/// Spins the given slot 360 degrees, fades it from black to white, and keeps the wheel up for
	/// 1.0 s: 0.8 s at full size, then 0.2 s shrinking.
	/// </summary>
	public void ShowRingForNextPrevCommand(int thing_index) {
		PT2.juicer.J_RotateTween(_wheel_sprites[thing_index].transform,360.0f,Vector3.zero,0.25f,LeanTweenType.easeOutCirc, null, true);
		PT2.juicer.J_TimeFree_ColorLerp(_wheel_sprites[thing_index],false,Color.black,Color.white,0.25f,0.0f,LeanTweenType.easeInQuad,null);
		_active_time = 1.0f;
	}
	/// <summary>
	/// Flashes the diamond from blue to white and turns it 90 degrees, and can also wobble the slot
	/// under the diamond.
	/// </summary>
	public void JuiceTweenDiamond(bool tween_item_sprite = false) {
		PT2.juicer.J_TimeFree_ColorLerp(_diamond_sprite,false,GL.C_HexToColor("529CF2"),Color.white,0.25f,0.0f,LeanTweenType.easeInQuad,null);
		PT2.juicer.J_RotateTween(_diamond_transform,90.0f,Vector3.zero,0.125f,LeanTweenType.easeInQuad, null, false);
		if (tween_item_sprite) {
			PT2.juicer.J_TimeFree_ScaleSineWobble(_wheel_sprites[_ANIMATE_stick_index].transform,
			                                      Vector3.one,0.25f,0.15f,2,0,true);
		}
	}
	/// <summary>
	/// From the stick, copies the reserved slot's id and data index into the HUD. Otherwise it
	/// takes the given values and searches the wheel for the same pair, so _right_stick_index ends
	/// up on that slot or at -1 when the item isn't on the wheel.
	/// </summary>
	public void HandleEquipOnToolHudEvent(bool from_right_stick,int item_tool_id = -1,int data_index = -1,bool suppress_sfx = false) {
		int[] wheel_ids = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS);
		int[] wheel_dis = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS);
		if (from_right_stick) {
			if (_right_stick_index < 0) {
				return;
			}
			PT2.save_file.tool_hud_ID = wheel_ids[_right_stick_index];
			PT2.save_file.tool_hud_DI = wheel_dis[_right_stick_index];
		}
		else {
			PT2.save_file.tool_hud_ID = item_tool_id;
			PT2.save_file.tool_hud_DI = data_index;
			_right_stick_index = -1;
			for( int i = 0; i < wheel_dis.Length; i++ ) {
				if (wheel_ids[i] == item_tool_id
					&& wheel_dis[i] == data_index) {
					_right_stick_index = i;
					break;
				}
			}
		}
		UpdateToolHudGraphics(true,false,suppress_sfx);
	}
	
	/// <summary>
	/// Refreshes the HUD icon and count. Id 0 means an empty hand, so swapping to it shrinks the
	/// icon and any other id grows it with the new sprite.
	/// </summary>
	public void UpdateToolHudGraphics(bool swapping_equip = false, bool item_depleted = false, bool suppress_sfx = false) {
		ItemGridLogic.ItemOrToolDef itd = DB.ITEM_DEFS[PT2.save_file.tool_hud_ID];
		bool scale_up = false;
		bool scale_down = false;

		if (swapping_equip) {
			if (PT2.save_file.tool_hud_ID == 0) {
				scale_down = true;
			}
			else {
				scale_up = true;
				tool_hud_graphic.sprite = PT2.sprite_lib.all_item_sprites[itd.graphic_id];
			}

			if (!suppress_sfx) {
				PT2.sound_g.PlayGlobalCommonSfx(128,1.0f,1.0f,2);
			}
		}
		
		//
		// update the number overlay if applicable
		//
		int count;
		// Only classification 0 (pocket items) shows a count, and empty hands never do.
		if (itd.classification != 0) {
			count = 0;
		}
		else if (PT2.save_file.tool_hud_ID == 0) {
			count = 0;
		}
		else {
			int[] item_counts = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS);
			count = item_counts[PT2.save_file.tool_hud_DI];
		}
		if (count > 1) {
			if (!tool_hud_number_graphic.enabled) {
				// The wobble plays only when the number first appears, not on every count change.
				PT2.juicer.J_ScaleSineWobbleAdvanced(tool_hud_number_graphic.transform,0.75f*Vector3.one,0.25f,0.15f,1,0);
			}
			tool_hud_number_graphic.enabled = true;
			if (count > 9) {
				count = 9;
			}
			// Counts are capped at 9, and count+5 picks the digit sprite, for example a count of 3
			// uses hud_sprites[8] and 12 uses hud_sprites[14].
			tool_hud_number_graphic.sprite = PT2.sprite_lib.hud_sprites[count+5];
		}
		else {
			tool_hud_number_graphic.enabled = false;
		}

		//
		// did we just break a tool or pocket item?
		//
		bool modding_active_item = PT2.save_file.tool_hud_DI == PT2.save_file.gales_using_item_DI
								   && PT2.save_file.tool_hud_ID == PT2.save_file.gales_using_item_ID;
		bool emptying_hand = PT2.save_file.tool_hud_DI == -1
							 && PT2.save_file.tool_hud_ID == 0;
		if (item_depleted) {
			if (modding_active_item || emptying_hand) {
				scale_down = true;
			}
		}

		//
		// do we need to populate the tool/hud and scale it up?
		//
		if (scale_up) {
			// Starting from zero scale makes the icon grow to 0.9 over 0.125 s with a wobble.
			// setUseEstimatedTime keeps the tween independent of Time.timeScale.
			tool_hud_graphic.transform.localScale = Vector3.zero;
			float SCALE = 0.9f;
			LeanTween.scale(tool_hud_graphic.gameObject,SCALE*Vector3.one,0.125f).setUseEstimatedTime(true);
			PT2.juicer.J_TimeFree_ScaleSineWobble(tool_hud_graphic.transform,SCALE*Vector3.one,0.125f,0.15f,1,0,true,LeanTweenType.linear,null,0.0f,0.125f);
		}

		//
		// do we need to de-populate the current thing in the HUD?
		//
		if (scale_down) {
			LeanTween.scale(tool_hud_graphic.gameObject,Vector3.zero,0.125f).setUseEstimatedTime(true);
		}

	}
	/// <summary>
	/// Menu-side counterpart of the stick handling in Update, letting a menu drive the diamond and
	/// optionally commit the slot.
	/// </summary>
	public void MoveDiamondFromMenu(bool right_stick_active, bool set_stick_index = false) {
		if (right_stick_active) {
			_DetectRightStickAndWriteToIndex(set_stick_index);
			_Animate_Diamond(false, true);
			_Animate_Sprites(false, false, 0.2f, 1.0f);
		}
		else {
			_Animate_Diamond(true, true);
		}
	}
	void _DetectRightStickAndWriteToIndex(bool set_stick_index) {
		float angle_in_radians;
		// Atan2 gives -180 to 180 degrees, and adding 180 maps it to 0 to 360.
		angle_in_radians = Mathf.Atan2(PT2.director.control.TOOL_AXIS_UD,PT2.director.control.TOOL_AXIS_LR);
		float angle_in_degs = (angle_in_radians*Mathf.Rad2Deg) + 180.0f;
		float pie_wedge = 45.0f;
		if (set_stick_index) {
			// Adding half a wedge centers each 45-degree wedge on its slot angle. For example, 180
			// gives floor(202.5/45) = 4, and 360 gives 8, which "% 8" folds back to 0.
			_right_stick_index = Mathf.FloorToInt((angle_in_degs + pie_wedge/2.0f)/pie_wedge);
			_right_stick_index = _right_stick_index % 8;
		}
		else {
			_ANIMATE_stick_index = Mathf.FloorToInt((angle_in_degs + pie_wedge/2.0f)/pie_wedge);
			_ANIMATE_stick_index = _ANIMATE_stick_index % 8;
		}
	}
	/// <summary>
	/// Swaps a cooked result into the reserved slot only if that slot still holds the pre-cook id
	/// at the same data index, and it does so without sound.
	/// </summary>
	public void CookingEquipOnWheel(int old_item_b4_cooked, int new_item_after_cooked, int data_index) {
		int[] wheel_ids = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS);
		int[] wheel_dis = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS);
		if (_right_stick_index < 0) {
			return;
		}
		if (wheel_ids[_right_stick_index] != old_item_b4_cooked) {
			return;
		}
		if (wheel_dis[_right_stick_index] != data_index) {
			return;
		}
		PT2.thing_wheel.HandleEquipOnWheelEvent(new_item_after_cooked,data_index,true);
	}
	/// <summary>
	/// A GIS_rewrite_wheel_index other than -1 overrides the reserved slot before writing.
	/// </summary>
	public void HandleEquipOnWheelEvent(int item_or_tool_id, int data_index, bool suppress_sfx = false, int GIS_rewrite_wheel_index = -1) {
		//
		// an item has been equipped on the wheel, write the id and data index
		//
		if (GIS_rewrite_wheel_index != -1) {
			_right_stick_index = GIS_rewrite_wheel_index;
		}
		ItemGridLogic.ItemOrToolDef itd = DB.ITEM_DEFS[item_or_tool_id];
		int[] wheel_ids = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS);
		int[] wheel_dis = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS);
		//
		// does this already exist on the wheel?
		// we remove it if so
		//
		for( int i = 0; i < 8; i++ ) {
			if (item_or_tool_id == wheel_ids[i]
				&& data_index == wheel_dis[i]) {
				_RemoveEntryFromWheel(i);
			}
		}

		//
		// has something already been reserved by pointing to the wheel?
		// if not bail out
		//
		if (_right_stick_index < 0) {
			return;
		}
		//
		// we're good.
		//
		wheel_ids[_right_stick_index] = item_or_tool_id;
		wheel_dis[_right_stick_index] = data_index;
		_wheel_sprites[_right_stick_index].sprite = PT2.sprite_lib.all_item_sprites[itd.graphic_id];
		PT2.juicer.J_TimeFree_ScaleSineWobble (_wheel_sprites[_right_stick_index].transform,
		                                       Vector3.one,0.25f,0.15f,2,0,true);
		_wheel_sprites[_right_stick_index].color = Color.white;
		//
		// if it's a pocket item, populate the count next to it
		//
		if (itd.classification == 0) {
			int[] item_counts = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS);
			// The count is looked up by data index, and the digit sprite follows the same
			// 5+min(T,9) mapping as the HUD.
			int T = item_counts[data_index];
			if (T > 1) {
				_num_sprites[_right_stick_index].enabled = true;
				_num_sprites[_right_stick_index].sprite  = PT2.sprite_lib.hud_sprites[5+Mathf.Min(T,9)];
			}
			else {
				_num_sprites[_right_stick_index].enabled = false;
			}
		}
		else {
			_num_sprites[_right_stick_index].enabled = false;
		}
		if (!suppress_sfx) {
			PT2.sound_g.PlayGlobalCommonSfx(128,1.0f,1.0f,2);
		}
	}
	void _RemoveEntryFromWheel(int index_to_remove) {
		int[] wheel_ids = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS);
		int[] wheel_dis = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS);
		// Id 0 and data index -1 are the empty-slot values that the other methods test for.
		wheel_ids[index_to_remove] = 0;
		wheel_dis[index_to_remove] = -1;
		_wheel_sprites[index_to_remove].sprite = PT2.sprite_lib.all_item_sprites[0];
		_wheel_sprites[index_to_remove].color = Color.white;
		_num_sprites[index_to_remove].enabled = false;
	}
	void _Animate_Sprites(bool animate_scale, bool animate_alpha, float highlighted_alpha = 0.2f, float ignored_alpha = 1.0f) {
		if (animate_scale) {
			for( int i = 0; i < 8; i++ ) {
				// Eases each slot 10% of the way per call toward 1.5 for the reserved slot and 1.0
				// for the others, for example 1.0 then 1.05.
				float scale = i == _right_stick_index ? 1.5f : 1.0f;
				float delta = scale - _wheel_sprites[i].transform.localScale.x;
				float eo    = _wheel_sprites[i].transform.localScale.x + delta*0.1f;
				_wheel_sprites[i].transform.localScale = eo*Vector3.one;
			}
		}

		if (animate_alpha) {
			for( int i = 0; i < 8; i++ ) {
				// Alpha eases the same way, and the color is forced to white with only alpha
				// varying.
				float target_alpha = (i == _right_stick_index) ? highlighted_alpha : ignored_alpha;
				float delta = target_alpha - _wheel_sprites[i].color.a;
				float eo    = _wheel_sprites[i].color.a + delta*0.1f;
				_wheel_sprites[i].color = new Color(1.0f,1.0f,1.0f,eo);
			}
		}
	}
	void _Animate_Diamond(bool default_towards_center = true, bool expand_at_edges = false) {
		Vector3 delta;
		if (default_towards_center) {
			// The diamond moves 35% of the remaining distance per call, toward the center or
			// toward the slot under the stick.
			delta = Vector3.zero - _diamond_transform.localPosition;
		}
		else {
			delta = _wheel_sprites[_ANIMATE_stick_index].transform.localPosition - _diamond_transform.localPosition;
		}

		_diamond_transform.localPosition = _diamond_transform.localPosition + delta*0.35f;

		if (expand_at_edges) {
			float dist_to_center = Vector3.Distance(Vector3.zero,_diamond_transform.localPosition);
			// Beyond 1.5 units from the center (slots sit at 3), the diamond eases toward scale
			// 1.5, and near the center toward 0.5.
			float target_scale = dist_to_center > 1.5 ? 1.5f : 0.5f;
			float delta_scale = target_scale - _diamond_transform.localScale.x;
			float eo    = _diamond_transform.localScale.x + delta_scale*0.1f;
			_diamond_transform.localScale = eo*Vector3.one;
		}
		else {
			_diamond_transform.localScale = 1.5f*Vector3.one;
		}
	}

	public void MenuTransitionIn(float transition_time) {
		// Starts off screen to the right at menu scale, and resets slot scale and color so the
		// menu shows the wheel plainly.
		_transform.localScale = new Vector3(MENU_SCALE,MENU_SCALE,1.0f);
		_transform.localPosition = new Vector3(30.0f, 2.5f, 10.0f);
		for( int i = 0; i < 8; i++ ) {
			_wheel_sprites[i].transform.localScale = Vector3.one;
			_wheel_sprites[i].color = Color.white;
		}
        // The move is delayed by transition_time, so it starts after an equal wait.
        LeanTween.moveLocal(this.gameObject, _WHEEL_TRANS_IN_POS, transition_time).setUseEstimatedTime(true).setEase(LeanTweenType.easeOutQuad).setDelay(transition_time);
	}

    public void MenuTransitionOut(float transition_time) {
        LeanTween.moveLocal(this.gameObject, _WHEEL_TRANS_OUT_POS, transition_time).setUseEstimatedTime(true).setEase(LeanTweenType.easeInQuad);
    }

	/// <summary>
	/// Fills "{0}" in item text from the first command that starts with FORMAT. Text with no '{' is
	/// returned unchanged before the "***" to newline swap.
	/// </summary>
	public string TIDAL_ApplyFormatsToText(string potential_string_to_format, string TIDAL_commands) {
		if (string.IsNullOrEmpty(potential_string_to_format)) {
			return string.Empty;
		}
		//
		// early out, no formatting required.
		//
		if (potential_string_to_format.IndexOf('{') == -1) {
			return potential_string_to_format;
		}
		//
		// replace our secret code with the enter key
		//
		potential_string_to_format = potential_string_to_format.Replace("***","\n");
		//
		// parse the TIDAL COMMANDS string that compiled earlier
		//
		string[] commands = TIDAL_commands.Split(';');
		foreach( string com in commands ) {
			if (!com.StartsWith("FORMAT")) {continue;}
			string[] sub_coms = com.Split(',');
			if (sub_coms[0] == "FORMAT") {
				// FORMAT,n inserts save integer n.
				int save_index = int.Parse(sub_coms[1]);
				int global_int = PT2.save_file.GetInt(save_index);
				return System.String.Format(potential_string_to_format, global_int);
			}
			else if (sub_coms[0] == "FORMAT_SUM") {
				// FORMAT_SUM counts how many listed save flags are true, for example three flags
				// with two set gives 2.
				int SUM = 0;
				for( int i = 1; i < sub_coms.Length; i++ ) {
					SUM += (PT2.save_file.GetBool(PT2.save_file.TranslateSaveIndex(sub_coms[i])) ? 1 : 0);
				}
				return System.String.Format(potential_string_to_format, SUM);
			}
			else if (sub_coms[0] == "FORMAT_GET") {
				int T = 0;
				// FORMAT_GET inserts SLOTS_MAX for both SLOTS_MAX and PLACE_HOLDER, and 0 for any
				// other key.
				if (sub_coms[1] == "SLOTS_MAX") {
					T = PT2.save_file.SLOTS_MAX;
				}
				else if (sub_coms[1] == "PLACE_HOLDER") {
					T = PT2.save_file.SLOTS_MAX;
				}
				return System.String.Format(potential_string_to_format, T);
			}
			// Any other FORMAT-prefixed command leaves the text unformatted.
			return potential_string_to_format;
		}
		// Reached only when no command starts with FORMAT.
		throw new System.Exception("Item Definition that requests a format, but has no FORMAT command!");
	}
	public void TIDAL_ParseAndPerformCommand(bool is_y_button) {
		// Parses the equipped HUD item's command string and hands the result to Gale. With no
		// commands, nothing happens.
		ItemGridLogic.ItemOrToolDef itd = DB.ITEM_DEFS[PT2.save_file.tool_hud_ID];
		if (string.IsNullOrEmpty(itd.commands)) {
			return;
		}
		string[] commands = itd.commands.Split(';');
		// Defaults used when no matching ACT entry exists: command CANCEL, range 1, timer 0.
		string command_to_find = "CANCEL";
		int button_range = 1;
		float timer = 0.0f;
		string properties = null;
		string effects = null;
		float offset_x = 0.0f;
		float offset_y = 0.0f;
		float angle = 0.0f;
		foreach( string _com in commands ) {
			string[] _commands = _com.Split(',');
			switch (_commands[0]) {
			// ACT1 applies to the Y button and ACT2 to the other button, and a later matching
			// entry overwrites an earlier one. For example, "ACT1,SWING,2" with Y gives SWING and
			// range 2.
			case "ACT1":
				if (is_y_button) {
					command_to_find = _commands[1];
				}
				if (is_y_button && _commands.Length > 2) {
					button_range = System.Int32.Parse(_commands[2]);
				}
				break;
			case "ACT2":
				if (!is_y_button) {
					command_to_find = _commands[1];
				}
				if (!is_y_button && _commands.Length > 2) {
					button_range = System.Int32.Parse(_commands[2]);
				}
				break;
			case "TIME":
				timer = float.Parse(_commands[1]);
				break;
			case "PROPERTIES":
				properties = _commands[1];
				break;
			case "EFFECTS":
				effects = _commands[1];
				break;
			case "PALETTE":
				// Palette changes are applied immediately while parsing, before the action is
				// sent.
				PT2.gale_script.ChangeColorsOnly((GALE_PALETTLE_INDEX)System.Enum.Parse(typeof(GALE_PALETTLE_INDEX),_commands[1]),_commands[2]);
				break;
			case "TRANSFORMS":
				// TRANSFORMS takes name/value pairs after the keyword, and unknown names are
				// skipped.
				for( int i = 1; i < _commands.Length; i += 2 ) {
					if (_commands[i] == "angle") {
						angle = float.Parse(_commands[i+1]);
					}
					else if (_commands[i] == "offset_x") {
						offset_x = float.Parse(_commands[i+1]);
					}
					else if (_commands[i] == "offset_y") {
						offset_y = float.Parse(_commands[i+1]);
					}
				}
				break;
			}
		}
		//
		// tell gale to perform this command
		//
		PT2.gale_script.TIDAL_PerformAction(PT2.save_file.tool_hud_ID, PT2.save_file.tool_hud_DI,
		                                    command_to_find, button_range,
		                                    itd.graphic_id, timer, properties, effects);
	}
	/// <summary>
	/// Rebuilds all eight slot icons and counts from saved data, with id 0 getting sprite 0 and no
	/// count.
	/// </summary>
	public void UpdateWheelGraphics() {
		int[] item_counts  = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS);
		int[] wheel_ids = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS);
		int[] wheel_dis = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS);
		//
		// update wheel
		//
		for( int i = 0; i < 8; i++ ) {
			if (wheel_ids[i] == 0) {
				_wheel_sprites[i].sprite = PT2.sprite_lib.all_item_sprites[0];
				_num_sprites[i].enabled = false;
			}
			else {
				ItemGridLogic.ItemOrToolDef itd = DB.ITEM_DEFS[wheel_ids[i]];
				_wheel_sprites[i].sprite = PT2.sprite_lib.all_item_sprites[itd.graphic_id];
				if (itd.classification != 0) {
					_num_sprites[i].enabled = false;
				}
				else {
					int T = item_counts[wheel_dis[i]];
					if (T > 1) {
						_num_sprites[i].enabled = true;
						_num_sprites[i].sprite  = PT2.sprite_lib.hud_sprites[5+Mathf.Min(T,9)];
					}
					else {
						_num_sprites[i].enabled = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets only alpha, leaving the slot tint white, for one slot or for all when set_all is true.
	/// </summary>
	public void HighlightWheelSprite(int index,float alpha, bool set_all = false) {
		if (set_all) {
			for( int i = 0; i < _wheel_sprites.Length; i++ ) {
				_wheel_sprites[i].color = new Color(1.0f,1.0f,1.0f,alpha);
			}
		}
		else {
			_wheel_sprites[index].color = new Color(1.0f,1.0f,1.0f,alpha);
		}
	}

	/// <summary>
	/// Moves the HUD graphic's parent between y 10.9 and y 20.0 at fixed x and z.
	/// </summary>
	public void ToolHudOnScreen(bool is_on_screen) {
		if (is_on_screen) {
			tool_hud_graphic.transform.parent.localPosition = new Vector3(-17.7f,10.9f,10.0f);
		}
		else {
			tool_hud_graphic.transform.parent.localPosition = new Vector3(-17.7f,20.0f,10.0f);
		}
	}
}
