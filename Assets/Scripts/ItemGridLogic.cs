using UnityEngine;
using TMPro;

public class ItemGridLogic : MonoBehaviour
{
  /// <summary>Intended use is fetch def data from DB</summary>
  public struct ItemOrToolDef
  {
    public int graphic_id;
    public string item_name, flavor_text;
    public ITEM_CLASS classification;
    public string commands; // command string
    public int hold_limit;
    public int price;

    public string Get_EFFECTs()
    {
      // A null commands string throws here; defs reaching this method must carry a commands
      // string, even an empty one.
      string[] mini_split = commands.Split(';');
      for (int i = 0; i < mini_split.Length; i++)
        if (mini_split[i].IndexOf("EFFECT") != -1)
          return mini_split[i].Substring(7);
      // Returns null when no ';'-separated entry contains "EFFECT"; a caller that passes this
      // result on must accept null.
      return null;
    }

    public string GetPrettyPrint()
    {
      // A def with a null name is treated as an unused entry rather than formatted.
      return (item_name == null) ? "EMPTY ENTRY" : ("GRAPHIC: " + graphic_id + " / NAME: " + item_name + " / DESC: " + flavor_text);
    }
  }

  /// <summary>Intended use is fetch def data from DB</summary>
  public struct BadgeDef
  {
    public int graphic_id;
    public string badge_name, desc; // TRANSLATE/LANG stuff
    public string commands; // TIDAL text formatters (for badges only right now)
    public string QL_condition;

    public string GetPrettyPrint()
    {
      return (badge_name == null) ? "EMPTY ENTRY" : ("GRAPHIC: " + graphic_id + " / NAME: " + badge_name + " / DESC: " + desc);
    }
  }

  private enum CURSOR_MOVE_OP
  {
    MOVE_TO_LT_MOST_OF_PANE
    , MOVE_TO_RT_MOST_OF_PANE
    , MOVE_UP_WITHOUT_WRAP
    , MOVE_DOWN_WITHOUT_WRAP
    , OUT_OF_BOUNDS_CHECK
  };

  public struct DataLogDef
  {
    public int data_log_id;
    public string short_desc, long_desc; // for menu and interact_data
    public string picture_to_load;
  }

  public struct ShopItemDef
  {
    public int item_id;
    public string vendor_desc; // for shop menu
    public string costs; // pipe-delimited costs
  }

  public enum ITEM_CLASS
  {
    ITEM // consumable; will not be equipable on the wheel
    , TOOL // non-consumable; will be equipable on the wheel
    , STATUS
  };

  public MenuLogic.MENU_TYPE current_menu_type;
  private System.Action StateFn;

  /// <summary>
  /// Must equal _L_PANE_MAX_ITEMS + _R_PANE_MAX_ITEMS for every menu type, or
  /// _RetrieveDataAndLoadGraphics throws. For example 64+20, 36+48 and 33+51 all give 84.
  /// </summary>
  private const int MAX_ITEM_SPRITES = 20+64; // 20 for Gale's items, 64 for real items
  /// <summary>
  /// 44 number sprites cover only the first 44 left-pane slots. Slots at index 44 or above never
  /// get an amount number, and the swap wobble code bounds-checks against this value.
  /// </summary>
  private const int MAX_NUMBER_SPRITES = 11*4; // up to 9 of each Item can be held, so up to 11 rows for L pane (4 items per row)
  public TextMeshPro _text; // for the actual item name, flavortext, trigger config, badge config, etc
  private TextMeshPro _capacity_text;
  private TextMeshPro _max_hp_text; // status must override
  public TextMeshPro _menu_name_text;
  public TextMeshPro _left_trigger_text;
  public TextMeshPro _right_trigger_text;

  private Transform _transform; // the object representing the grid
  private Transform _real_cursor_transform, _shadow_cursor_transform;
  private SpriteRenderer _cursor_sprite; // used for real cursor
  private Transform _left_pane, _right_pane; // each pane represents an inventory -- player's current items, or the items that the shopkeep wants for each trade
  private Vector3 _left_pane_anchor, _right_pane_anchor; // note: this is the current, fixed positions to which comprise a menu's anchor point; it's only recalculated when menu state is changed
  private Vector3 _ideal_left_pane_pos, _ideal_right_pane_pos; // handles dynamic scroll within a single pane only, by making it cover all items w/o modifying menu state; intended for status page only atm
  private Transform _effects_transform;
  private TextMeshPro _effect_texts;

  #region SpriteRenderer Containers
  private SpriteRenderer[] _item_sprites; // the master container which comprises _left_pane_sprites and _right_pane_sprites (when both panes are composed of items promisable to Gale)
  private SpriteRenderer[] _left_pane_sprites, _right_pane_sprites;

  private bool _both_panes_in_action;
  #endregion

  #region Cursor & Pane State
  private bool _cursor_in_left_pane = true;
  private int _other_pane_saved_position;
  private int _cursor_index;
  private float _cursor_low_limit_y, _cursor_high_limit_y;
  private float _dx_between_items, _dy_between_items; // used for programmatic alignment of _item_sprites to pane space
  // Pane constraints
  private int _L_PANE_MAX_ITEMS, _L_PANE_ROW_WIDTH; // in this setup, both panes have the same max items
  private int _L_EFFECTIVE_ITEM_LIMIT, _L_EFFECTIVE_ROW_LIMIT; // effective limits change depending on how many items are held up to L_PANE_MAX_ITEMS
  private int _right_pane_data_offset;
  private int _R_PANE_MAX_ITEMS, _R_PANE_ROW_WIDTH; // in this setup, both panes have the same max items
  private int _R_EFFECTIVE_ITEM_LIMIT, _R_EFFECTIVE_ROW_LIMIT; // effective limits change depending on how many items are held up to L_PANE_MAX_ITEMS
  // user item swapping
  private bool _swap_anim_in_progress;
  private bool _in_swap_mode; // using save file data to keep track of which item is currently shopping
  private int _swap_index; // used for the swap action, where the player wants to swap item/tool positions; this is _cursor_index=0 upon initial swap request...?
  private Vector3 _first_item_start_pos, _second_item_start_pos;
  private Transform _swap_first_item, _swap_second_item; // used to store transform refs to _item_sprites
  private bool _swap_num_slots_unchanged; // used to know if the second item should sway (if there's some sort of "swap unchanged") as well or not
  #endregion

  #region Misc
  private float _anim_timer;
  private int[] _highlighted_items;
  private int _highlighted_items_counter;
  private float _misc_timer;
  private int _misc_counter;
  #endregion
  #region Badges
  public SpriteRenderer art_bg, art_unlock;
  #endregion

  // Trigger-based
  private bool _intent_to_wheel_equip;

  // Speech-based
  public float bart_talk_timer;

  #region MonoBehaviour functions
  private void Awake()
  {
    _transform = transform;
    foreach (Transform child in _transform)
      if (child.name == "RealCursor")
        _real_cursor_transform = child;
      else if (child.name == "ShadowCursor")
      {
        _shadow_cursor_transform = child;
        _cursor_sprite = child.GetComponent<SpriteRenderer>();
      }
      else if (child.name == "LeftPane")
        _left_pane = child;
      else if (child.name == "RightPane")
        _right_pane = child;

    foreach (Transform _sibling in _transform.parent)
      if (_sibling.name == "Text")
      {
        _text = _sibling.GetComponent<TextMeshPro>();
        _effects_transform = _sibling.GetChild(0);
        _effect_texts = _effects_transform.GetComponentInChildren<TextMeshPro>();
      }
      else if (_sibling.name == "CapacityText")
        _capacity_text = _sibling.GetComponent<TextMeshPro>();
      else if (_sibling.name == "MaxHpText")
        _max_hp_text = _sibling.GetComponent<TextMeshPro>();
      else if (_sibling.name == "MenuName")
        _menu_name_text = _sibling.GetComponent<TextMeshPro>();
      else if (_sibling.name == "LeftTrigger")
        _left_trigger_text = _sibling.GetComponent<TextMeshPro>();
      else if (_sibling.name == "RightTrigger")
        _right_trigger_text = _sibling.GetComponent<TextMeshPro>();
    _text.text = "";

    _item_sprites = new SpriteRenderer[MAX_ITEM_SPRITES];

    _left_pane_sprites = new SpriteRenderer[MAX_ITEM_SPRITES];
    _right_pane_sprites = new SpriteRenderer[MAX_ITEM_SPRITES];
    _highlighted_items = new int[MAX_ITEM_SPRITES];

    _number_sprites = new SpriteRenderer[MAX_NUMBER_SPRITES];

    _highlighted_items_counter = 0;
    for (int i = 0; i < MAX_ITEM_SPRITES; i++)
    {
      GameObject instance = new GameObject("item_sprite");
      instance.transform.parent = _transform; // parent is always the item grid
      instance.transform.localScale = Vector3.one;
      instance.layer = GL.num_layer_SEPARATE_GUI;
      _item_sprites[i] = instance.AddComponent<SpriteRenderer>();
      _item_sprites[i].sortingLayerID = GL.sort_layer_ui_elements;
      _item_sprites[i].sortingOrder = 100;
    }
    Vector3 do_once = 0.6f * Vector3.one;
    for (int i = 0; i < MAX_NUMBER_SPRITES; i++)
    {
      GameObject instance = new GameObject("num_sprite");
      instance.transform.parent = _transform;
      instance.transform.localScale = do_once;
      instance.layer = GL.num_layer_SEPARATE_GUI;
      _number_sprites[i] = instance.AddComponent<SpriteRenderer>();
      _number_sprites[i].sortingLayerID = GL.sort_layer_ui_elements;
      _number_sprites[i].sortingOrder = 101;
    }

    _capacity_text.transform.localPosition = _CAPACITY_OUT_POS;
    _max_hp_text.transform.localPosition = _MAXHP_OUT_POS;

    _num_sprite_offset = new Vector3(0f, -0.6f, 0f);
  }

  private Vector3 _num_sprite_offset;

  /// <summary>Right now, "summoning" = fade in</summary>
  public void Summon(MenuLogic.MENU_TYPE menu_type, MenuLogic.SUMMON_STYLE summon_style)
  {
    if (_in_swap_mode)
      _CancelSwap();

    _cursor_in_left_pane = true;
    _cursor_index = 0;
    if (summon_style == MenuLogic.SUMMON_STYLE.FROM_NOTHING)
    {
      _ideal_left_pane_pos = _left_pane_anchor = new Vector3(-6.9f, 2.6f, 0f);
      _ideal_right_pane_pos = _right_pane_anchor = new Vector3(-0.4f, 2.6f, 0f);

      _transform.localPosition = _GRID_TRANS_OUT_POS;
      _text.transform.localPosition = _TEXT_TRANS_OUT_POS;
      _menu_name_text.transform.localPosition = _MENU_NAME_OUT_POS;
      // Estimated time lets these tweens run while timeScale is 0 during the pause.
      LeanTween.value(gameObject, _TransitionInTween, 0f, 1f, MenuLogic.ANIM_STANDARD_TIME).setUseEstimatedTime(true).setEase(LeanTweenType.easeOutQuad).setOnComplete(_SummonComplete);

      if (PT2.director.control.KeyboardIsPrimaryController())
      {
        _left_trigger_text.text = PT2.director.control.ReadMostFittingKeyBinding("PrevItem", true);
        _right_trigger_text.text = PT2.director.control.ReadMostFittingKeyBinding("NextItem", true);
      }
      else
      {
        _left_trigger_text.text = PT2.director.control.ReadMostFittingKeyBinding("Camera", true);
        _right_trigger_text.text = PT2.director.control.ReadMostFittingKeyBinding("Grab", true);
      }

      _SetMaxHp(); // the menu will be reloaded if it's already open, so there's a good chance that the player has untracked treasure
      _max_hp_text.transform.localPosition = _MAXHP_OUT_POS;
      LeanTween.moveLocal(_max_hp_text.gameObject, _MAXHP_IN_POS, MenuLogic.ANIM_STANDARD_TIME).setUseEstimatedTime(true).setEase(LeanTweenType.easeOutQuad).setDelay(MenuLogic.ANIM_STANDARD_TIME);
    }
    else // SUMMON_STYLE.MENU_SWITCH
    {
      LeanTween.value(gameObject, _TransitionOutTween, 0f, 1f, MenuLogic.ANIM_STANDARD_TIME).setUseEstimatedTime(true).setEase(LeanTweenType.easeInQuad);
      LeanTween.value(gameObject, _TransitionInTween, 0f, 1f, MenuLogic.ANIM_STANDARD_TIME).setUseEstimatedTime(true).setEase(LeanTweenType.easeOutQuad).setDelay(MenuLogic.ANIM_STANDARD_TIME);
    }

    if (menu_type == MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS)
    {
      _Grid_TurnOffNumbers();
      // Numbers stay hidden until the slide-in finishes, then appear.
      LeanTween.delayedCall(MenuLogic.ANIM_STANDARD_TIME, _Grid_TurnOnNumbers).setUseEstimatedTime(true);

      PT2.thing_wheel.MenuTransitionIn(MenuLogic.ANIM_STANDARD_TIME);
      UpdateSlotsText();
      _capacity_text.transform.localPosition = _CAPACITY_OUT_POS;
      LeanTween.moveLocal(_capacity_text.gameObject, _CAPACITY_IN_POS, MenuLogic.ANIM_STANDARD_TIME).setUseEstimatedTime(true).setEase(LeanTweenType.easeOutQuad).setDelay(MenuLogic.ANIM_STANDARD_TIME);
    }
    else
    {
      _Grid_TurnOffNumbers();
      PT2.thing_wheel.MenuTransitionOut(MenuLogic.ANIM_STANDARD_TIME);
      LeanTween.moveLocal(_capacity_text.gameObject, _CAPACITY_OUT_POS, MenuLogic.ANIM_STANDARD_TIME).setUseEstimatedTime(true).setEase(LeanTweenType.easeInQuad);
    }
  }

  private void _SummonComplete()
  {
    _cursor_index = 0;
    _cursor_in_left_pane = true;
    _SetCursorPosition(true);
  }

  public void Dismiss()
  {
    LeanTween.value(gameObject, _DismissTween, 0f, 1f, MenuLogic.ANIM_STANDARD_TIME).setUseEstimatedTime(true);
    // Resets the pulsing wheel slot to full brightness so it is not left dim after the menu
    // closes.
    PT2.thing_wheel.HighlightWheelSprite(_wheel_highlight_index, 1f, true); // on exit, this could have hightlighted an item...
    if (current_menu_type == MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS)
      PT2.thing_wheel.MenuTransitionOut(MenuLogic.ANIM_STANDARD_TIME);
    current_menu_type = MenuLogic.MENU_TYPE.NONE;

    if (PT2.sub_commands.IsActive())
      PT2.sub_commands.Dismiss();
  }
  #endregion

  #region Tweens
  private void _TransitionOutTween(float time_in_tween)
  {
    _transform.localPosition = Vector3.Lerp(_GRID_TRANS_IN_POS, _GRID_TRANS_OUT_POS, time_in_tween);
    _text.transform.localPosition = Vector3.Lerp(_TEXT_TRANS_IN_POS, _TEXT_TRANS_OUT_POS, time_in_tween);
    _menu_name_text.transform.localPosition = Vector3.Lerp(_MENU_NAME_IN_POS, _MENU_NAME_OUT_POS, time_in_tween);
    _menu_name_text.alpha = 1f - time_in_tween;
  }

  private void _TransitionInTween(float time_in_tween)
  {
    _transform.localPosition = Vector3.Lerp(_GRID_TRANS_OUT_POS, _GRID_TRANS_IN_POS, time_in_tween);
    _text.transform.localPosition = Vector3.Lerp(_TEXT_TRANS_OUT_POS, _TEXT_TRANS_IN_POS, time_in_tween);
    _menu_name_text.transform.localPosition = Vector3.Lerp(_MENU_NAME_OUT_POS, _MENU_NAME_IN_POS, time_in_tween);
    _menu_name_text.alpha = time_in_tween;
  }

  private void _DismissTween(float time_in_tween)
  {
    _transform.localPosition = Vector3.Lerp(_GRID_TRANS_IN_POS, _GRID_TRANS_OUT_POS, time_in_tween);
    _text.transform.localPosition = Vector3.Lerp(_TEXT_TRANS_IN_POS, _TEXT_TRANS_OUT_POS, time_in_tween);
    _capacity_text.transform.localPosition = Vector3.Lerp(_CAPACITY_IN_POS, _CAPACITY_OUT_POS, time_in_tween);
    _max_hp_text.transform.localPosition = Vector3.Lerp(_MAXHP_IN_POS, _MAXHP_OUT_POS, time_in_tween);
    _menu_name_text.transform.localPosition = Vector3.Lerp(_MENU_NAME_IN_POS, _MENU_NAME_OUT_POS, time_in_tween);
    // Alpha starts at 0.9 and reaches 0 at 90% of the tween; the trigger labels follow the same
    // value.
    _menu_name_text.alpha = Mathf.Max(0.9f - time_in_tween, 0f); // reduce the amount of black bits
    _left_trigger_text.alpha = _right_trigger_text.alpha = _menu_name_text.alpha;
  }
  #endregion

  /// <summary> The use of a text mesh is only for alignments and misc scaling purposes, otherwise its hard to align text with items</summary>
  private void _SetMaxHp()
  {
    int max_value = 30 + 4 * PT2.save_file.GetInt(2);
    if (max_value > 250)
      max_value = 250;
    _max_hp_text.text = max_value.ToString();
  }

  /// <summary>Implementation note: decisions regarding Unity programmatic alignment must be performed in here.</summary>
  /// <param name="menu_type">Determines the number of panes, as well as the type of data we retrieve from SaveFile</param>
  /// <param name="extra_data">How we pass in additional information when opening the menu, i.e. when a shopkeeper asks Gale for data.</param>
  public void SetAttributes(MenuLogic.MENU_TYPE menu_type, string extra_data = null, bool force_work = false)
  {
    // Reapplying the same menu type is skipped unless force_work is set. Without that flag, cached
    // pane limits and graphics are not rebuilt after the save data changes.
    if (!force_work && menu_type == current_menu_type)
      return;
    current_menu_type = menu_type;

    Vector3 right_margin = new Vector3(1.2f * 10f, 0f, 0f);
    switch (current_menu_type)
    {
      case MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS:
        _menu_name_text.text = DB.TRANSLATE_map["INV_ITEMS"];
        _left_trigger_text.alpha = _right_trigger_text.alpha = 1f;
        _both_panes_in_action = true;
        _other_pane_saved_position = 0;
        _ideal_left_pane_pos = _left_pane_anchor = new Vector3(-6.9f, 2.6f, 0f);
        _ideal_right_pane_pos = _right_pane_anchor = new Vector3(-0.4f, 2.6f, 0f);
        // cursor effective-boundary parameters
        _cursor_low_limit_y = 0f;
        _cursor_high_limit_y = 2.15f;

        _L_PANE_MAX_ITEMS = 64;
        _R_PANE_MAX_ITEMS = 20;
        _L_PANE_ROW_WIDTH = 4; // artificial limit to ensure we don't reach a "7x7"; max of "-A 4" for Unity Editor
        _R_PANE_ROW_WIDTH = 2; // artificial limit to ensure we don't reach a "7x7"; max of "-A 4" for Unity Editor

        _L_EFFECTIVE_ITEM_LIMIT = _DetectEffectiveItemLimit(PT2.save_file.FetchData(current_menu_type, true));
        _R_EFFECTIVE_ITEM_LIMIT = _DetectEffectiveItemLimit(PT2.save_file.FetchData(current_menu_type, false));
        _right_pane_data_offset = 0;
        // Each pane keeps at least two rows of cursor space even when nearly empty: 8 cells on the
        // left (4 wide) and 4 on the right (2 wide).
        int minimum_ct_L = 2 * _L_PANE_ROW_WIDTH, minimum_ct_R = 2 * _R_PANE_ROW_WIDTH;
        if (_L_EFFECTIVE_ITEM_LIMIT < minimum_ct_L)
          _L_EFFECTIVE_ITEM_LIMIT = minimum_ct_L;
        if (_R_EFFECTIVE_ITEM_LIMIT < minimum_ct_R)
          _R_EFFECTIVE_ITEM_LIMIT = minimum_ct_R;
        // The row count rounds up, so 9 occupied cells in a 4-wide pane give 3 rows, the last row
        // holding one cell.
        _L_EFFECTIVE_ROW_LIMIT = Mathf.CeilToInt((float)_L_EFFECTIVE_ITEM_LIMIT / _L_PANE_ROW_WIDTH);
        _R_EFFECTIVE_ROW_LIMIT = Mathf.CeilToInt((float)_R_EFFECTIVE_ITEM_LIMIT / _R_PANE_ROW_WIDTH);

        _dx_between_items = 1.5f;
        _dy_between_items = 1.5f;
        StateFn = null;
        break;

      case MenuLogic.MENU_TYPE.P1_STATUS:
        _menu_name_text.text = DB.TRANSLATE_map["INV_QUEST"];
        _left_trigger_text.alpha = 1f;
        _right_trigger_text.alpha = 0f;
        _both_panes_in_action = false;
        _other_pane_saved_position = 0;
        _ideal_left_pane_pos = _left_pane_anchor = new Vector3(-8.28f, 2.71f, 0f);
        // A single-pane menu parks the right pane 12 units off to the side, out of the way of the
        // left pane.
        _right_pane_anchor = _ideal_right_pane_pos = right_margin; // this should not be used, but is needed for init purposes
                                                                   // cursor effective-boundary parameters
        _cursor_low_limit_y = -5f;
        _cursor_high_limit_y = 5f;

        _L_PANE_MAX_ITEMS = 12 * 3;
        _R_PANE_MAX_ITEMS = 12 * 4;
        _L_PANE_ROW_WIDTH = 12; // this is for our first row, which holds CASH, GUN, and CART
        // The effective limits here equal the pane maxima, so every cell can take the cursor
        // regardless of data.
        _L_EFFECTIVE_ITEM_LIMIT = 12 * 3; // this is purely a function of min rows;
        _L_EFFECTIVE_ROW_LIMIT = 3;
        _right_pane_data_offset = 0;
        _dx_between_items = 1.49f;
        _dy_between_items = 1.98f;
        StateFn = null;
        break;

      case MenuLogic.MENU_TYPE.P1_BADGES:
        _menu_name_text.text = DB.TRANSLATE_map["INV_BADGE"];
        _left_trigger_text.alpha = 0f;
        _right_trigger_text.alpha = 1f;
        _both_panes_in_action = false;
        _other_pane_saved_position = 0;
        _ideal_left_pane_pos = _left_pane_anchor = new Vector3(-7.77f, 2.6f, 0f);
        _right_pane_anchor = _ideal_right_pane_pos = right_margin; // this should not be used, but is needed for init purposes
                                                                   // cursor effective-boundary parameters
        _cursor_low_limit_y = -5f;
        _cursor_high_limit_y = 5f;

        _L_PANE_MAX_ITEMS = 11 * 3;
        _R_PANE_MAX_ITEMS = 17 * 3;
        _L_PANE_ROW_WIDTH = 11; // this is for our first row, which holds CASH, GUN, and CART
        _L_EFFECTIVE_ITEM_LIMIT = 11 * 3; // this is purely a function of min rows;
        // With 11 cells per row, badges use indices 0-32, which matches the 33-badge cutoff in
        // _STATE_BadgeCheck.
        _L_EFFECTIVE_ROW_LIMIT = 3;
        _right_pane_data_offset = 0;
        _dx_between_items = 1.5675f;
        _dy_between_items = 1.82f;
        // Starting at -1 lets the first increment in _STATE_BadgeCheck land on badge 0.
        StateFn = _STATE_BadgeCheck;
        // Re-arms the staggered scan that reveals newly qualifying badges, one every 0.05s.
        _misc_counter = -1;
        break;
    }
    // Panes snap to the anchor here; Update then eases them toward the ideal positions from this
    // starting point.
    _left_pane.localPosition = _left_pane_anchor;
    _right_pane.localPosition = _right_pane_anchor;

    _RetrieveDataAndLoadGraphics(extra_data);
  }

  #region GUI Core Updaters
  private void _RetrieveDataAndLoadGraphics(string extra_data)
  {
    // sanity check: can we use one container and split accordingly for both panes?
    if (_L_PANE_MAX_ITEMS + _R_PANE_MAX_ITEMS != MAX_ITEM_SPRITES)
      throw new System.Exception("All Item Sprite indices must be used up!");

    int[] data = PT2.save_file.FetchData(current_menu_type, true, extra_data);
    // Each left-pane item sprite sits at (dx*col, -dy*row). With a row width of 4 and a spacing of
    // 1.5, index 9 is at row 2, column 1, which is (1.5, -3.0).
    for (int i = 0; i < _L_PANE_MAX_ITEMS; i++)
    {
      _left_pane_sprites[i] = _item_sprites[i];
      _left_pane_sprites[i].transform.parent = _left_pane;
      int row_num = i / _L_PANE_ROW_WIDTH;
      int col_num = i % _L_PANE_ROW_WIDTH;
      _left_pane_sprites[i].transform.localPosition = new Vector3(_dx_between_items * col_num, -_dy_between_items * row_num, 0f);

      // set sprite, loading from DB (or, if special case, from PT2 in general)
      int item_shop_badge_or_data_ID = (data == null) ? i : data[i];
      _AssignGraphicFromDef(_left_pane_sprites[i], current_menu_type, item_shop_badge_or_data_ID);
    }

    if (_both_panes_in_action)
    {
      int[] data_R = PT2.save_file.FetchData(current_menu_type, false, extra_data);
      for (int i = 0; i < _R_PANE_MAX_ITEMS; i++)
      {
        // think about this: we have L_PANE_MAX_ITEMS (here: 64) that we iterate BEFORE we iterate R_PANE_MAX_ITEMS (20);
        //   therefore, indices are 'offset' by the iterations we've run for the previous group
        _right_pane_sprites[i] = _item_sprites[_L_PANE_MAX_ITEMS + i];
        _right_pane_sprites[i].transform.parent = _right_pane;
        int row_num = i / _R_PANE_ROW_WIDTH;
        int col_num = i % _R_PANE_ROW_WIDTH;
        _right_pane_sprites[i].transform.localPosition = new Vector3(_dx_between_items * col_num, -_dy_between_items * row_num, 0f);

        // set sprite, loading from DB (or, if special case, from PT2 in general)
        int item_shop_badge_or_data_ID = (data_R == null) ? i + _right_pane_data_offset : data_R[i + _right_pane_data_offset];
        _AssignGraphicFromDef(_right_pane_sprites[i], current_menu_type, item_shop_badge_or_data_ID);
      }
    }

    _SetCursorPosition(true);
  }

  public void HandleSwap()
  {
    if (current_menu_type != MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS)
    {
      PT2.sound_g.PlayGlobalCommonSfx(123, 1f, 1f, 2);
      return;
    }

    var pane = (_cursor_in_left_pane) ? _left_pane_sprites : _right_pane_sprites;
    // The first press marks the source cell, and the second press on a different cell performs the
    // swap. Pressing the same cell again cancels.
    if (!_in_swap_mode)
    {
      _in_swap_mode = true;
      _swap_index = _cursor_index;
      PT2.sound_g.PlayGlobalCommonSfx(122, 1f, 1f, 2);
    }
    else
    {
      _in_swap_mode = false;
      if (_swap_index == _cursor_index)
      {
        _CancelSwap();
        return;
      }

      _swap_first_item = pane[_swap_index].transform;
      _swap_second_item = pane[_cursor_index].transform;
      _first_item_start_pos = _swap_first_item.localPosition;
      _second_item_start_pos = _swap_second_item.localPosition;
      _swap_first_item.localEulerAngles = Vector3.zero;
      // Number sprites exist only for the first MAX_NUMBER_SPRITES cells, so the reset is guarded.
      if (_swap_index < MAX_NUMBER_SPRITES)
        _number_sprites[_swap_index].transform.localEulerAngles = Vector3.zero;
      // this moves from user-selected _swap_index to _cursor_index
      LeanTween.value(gameObject, _SwapTween, 0f, 1f, 0.125f).setUseEstimatedTime(true).setOnComplete(_SwapTweenComplete).setEase(LeanTweenType.easeOutQuad);
      _swap_anim_in_progress = true;
      PT2.sound_g.PlayGlobalCommonSfx(125, 1f, 1f, 2);
      PT2.menu.FreezeForAnimations(0.15f);
      if (current_menu_type == MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS)
      {
        SaveFile.SAVE_DATA_TYPE save_data_type = (_cursor_in_left_pane) ? SaveFile.SAVE_DATA_TYPE.ITEMS : SaveFile.SAVE_DATA_TYPE.TOOLS;
        // The save-file swap returns whether the slot counts stayed the same. When they did, the
        // second item also animates back the other way.
        _swap_num_slots_unchanged = PT2.save_file.SwapItemOrTools(save_data_type, _cursor_index, _swap_index);
      }
    }
  }

  private void _SwapTween(float time_in_tween)
  {
    _swap_first_item.localPosition = Vector3.Lerp(_first_item_start_pos, _second_item_start_pos, time_in_tween);
    if (_swap_num_slots_unchanged)
      _swap_second_item.localPosition = Vector3.Lerp(_second_item_start_pos, _first_item_start_pos, time_in_tween);
  }

  private void _SwapTweenComplete()
  {
    _swap_anim_in_progress = false;
    // Positions are restored and the sprites traded instead. The transforms stay on their cells
    // while the displayed pictures swap.
    _swap_first_item.localPosition = _first_item_start_pos;
    _swap_second_item.localPosition = _second_item_start_pos;

    // okay so this is a bit confusing when you'll just write down code in non-code pseudocode, but this is physically (not logically) impossible
    PT2.juicer.J_TimeFree_ScaleSineWobble(_swap_first_item, Vector3.one, 0.25f, 0.15f, 2, 0, true, LeanTweenType.linear); // technically, the item just moved to the second slot
    PT2.juicer.J_TimeFree_ScaleSineWobble(_swap_second_item, Vector3.one, 0.25f, 0.15f, 2, 0, true, LeanTweenType.linear);//  (such that we LOGICALLY swapped a,b tools w/ b,a tools)
    SpriteRenderer a = _swap_first_item.GetComponent<SpriteRenderer>();
    SpriteRenderer b = _swap_second_item.GetComponent<SpriteRenderer>();
    Sprite temp = a.sprite;
    a.sprite = b.sprite;
    b.sprite = temp;

    if (_cursor_in_left_pane)
    {
      _Grid_TurnOffNumbers();
      _Grid_TurnOnNumbers();
      // Only the left pane shows numbers, so only it needs the full rebuild.
      _RetrieveDataAndLoadGraphics(null); // reload graphics -- this also has the effect of throwing away leftover, undone tweens from earlier tweening tasks (i.e. a recent split)
    }
  }

  private void _CancelSwap()
  {
    PT2.sound_g.PlayGlobalCommonSfx(123, 1f, 1f, 2);
    _in_swap_mode = false;
    var pane = (_cursor_in_left_pane) ? _left_pane_sprites : _right_pane_sprites;
    pane[_swap_index].transform.localEulerAngles = Vector3.zero;
    if (_swap_index < MAX_NUMBER_SPRITES)
    {
      _number_sprites[_swap_index].transform.localEulerAngles = Vector3.zero;
      _number_sprites[_swap_index].transform.localPosition = _num_sprite_offset;
    }
    PT2.juicer.J_TimeFree_ScaleSineWobble(pane[_swap_index].transform, Vector3.one, 0.125f, 0.15f, 1, 0, true, LeanTweenType.linear);
  }
  #endregion

  public void HandleConfirm()
  {
    switch (current_menu_type)
    {
      case MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS:
      case MenuLogic.MENU_TYPE.P1_STATUS:
        if (current_menu_type == MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS && _in_swap_mode)
        {
          if (_in_swap_mode)
            HandleSwap();
          return;
        }
        int[] data_L = PT2.save_file.FetchData(current_menu_type, _cursor_in_left_pane);
        int item_shop_badge_or_data_ID = data_L[_cursor_index];
        PT2.sub_commands.HandleConfirmPress(_real_cursor_transform.position, DB.ITEM_DEFS[item_shop_badge_or_data_ID], _cursor_index);
        break;

      case MenuLogic.MENU_TYPE.P1_BADGES:
        _CheckIfBadgeEarned();
        break;

      default:
        if (_in_swap_mode)
        {
          HandleSwap();
          return;
        }
        break;
    }
  }

  public void CheckForEquipRequest()
  {
    bool wheel_equip = !PT2.director.control.IsControlStickDeadZone(0.4f);
    PT2.thing_wheel.MoveDiamondFromMenu(wheel_equip);
    _intent_to_wheel_equip = PT2.director.control.RIGHT_STICK_CLICK;
    // The stick must be outside the 0.4 dead zone and clicked in the same frame.
    if (wheel_equip && _intent_to_wheel_equip)
    {
      _intent_to_wheel_equip = false;
      PT2.thing_wheel.MoveDiamondFromMenu(wheel_equip, true);

      int[] data_L = PT2.save_file.FetchData(current_menu_type, _cursor_in_left_pane);
      int item_shop_badge_or_data_ID = data_L[_cursor_index];
      // The cell is captured before the wheel event, which this comment says can move
      // _cursor_index.
      int i = _cursor_index; // we need to save this ref because we'll move the reference to latest _cursor_index
      var flash_sprite = (_cursor_in_left_pane) ? _left_pane_sprites[_cursor_index] : _right_pane_sprites[_cursor_index];
      PT2.juicer.J_TimeFree_ScaleSineWobble(flash_sprite.transform, Vector3.one, 0.25f, 0.15f, 2, 0, true, LeanTweenType.linear);
      PT2.thing_wheel.HandleEquipOnWheelEvent(item_shop_badge_or_data_ID, i, false);
      PT2.thing_wheel.JuiceTweenDiamond(false);

      _FindWheelIndexToHighlight();
    }
  }

  #region SubCommand
  public void FromSubCommands_Equip()
  {
    int[] data_L = PT2.save_file.FetchData(current_menu_type, _cursor_in_left_pane);
    int item_shop_badge_or_data_ID = data_L[_cursor_index];
    int i = _cursor_index;
    PT2.thing_wheel.HandleEquipOnToolHudEvent(false, item_shop_badge_or_data_ID, i, false);
  }

  public void FromSubCommands_EatInMenu()
  {
    int[] data_L = PT2.save_file.FetchData(current_menu_type, _cursor_in_left_pane);
    int[] amt_held_L = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS, _cursor_in_left_pane);

    int item_shop_badge_or_data_ID = data_L[_cursor_index];
    ItemOrToolDef item_def = DB.ITEM_DEFS[item_shop_badge_or_data_ID];
    PT2.gale_interacter.Apply_TIDAL_effects(item_def.Get_EFFECTs(), false); // this will include validation logic, generate particles, and also, in the wheel impl, play SFX

    bool wheel_update_needed = false;
    bool tool_hud_update_needed = false;
    bool gui_update_needed = false;
    // The count drops before the empty check, so eating the last unit makes reset_item true.
    amt_held_L[_cursor_index]--; // we ate the item; therefore, the amt_held has dropped by one
    bool reset_item = amt_held_L[_cursor_index] <= 0;
    if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_EATING))
      if (PT2.save_file.gales_using_item_ID == item_shop_badge_or_data_ID && PT2.save_file.gales_using_item_DI == _cursor_index)
        PT2.gale_script.SendGaleCommand(GALE_CMD.RESET, 0f); // needed if we were already using this item when we eat it
    if (reset_item)
    {
      data_L[_cursor_index] = 0;
      amt_held_L[_cursor_index] = 0;
    }

    // when the last unit of an item that takes up a slot is eaten, the slot is freed
    if (reset_item)
    {
      // Items whose commands contain FREE never took a slot, so emptying them does not free one.
      bool is_free_item = (item_def.commands.IndexOf("FREE") != -1);
      if (!is_free_item)
      {
        PT2.save_file.SLOTS_USED--;
        gui_update_needed = true;
      }
    }

    // we are mindful of the items (but not hud tools, we will check them below) equipped to the thing wheel
    int[] data_wheel_ID = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS, false);
    int[] data_wheel_DI = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS, false);
    // The wheel has 8 slots; an emptied stack is unequipped by setting id 0 and DI -1.
    for (int i = 0; i < 8; i++)
      if (item_shop_badge_or_data_ID == data_wheel_ID[i] && _cursor_index == data_wheel_DI[i])
      {
        wheel_update_needed = true;
        if (reset_item)
        {
          data_wheel_ID[i] = 0;
          data_wheel_DI[i] = -1;
        }
        break;
      }

    // update the tool hud
    if (item_shop_badge_or_data_ID == PT2.save_file.tool_hud_ID && _cursor_index == PT2.save_file.tool_hud_DI)
    {
      tool_hud_update_needed = true;
      if (reset_item)
      {
        PT2.save_file.tool_hud_ID = 0;
        PT2.save_file.tool_hud_DI = -1;
      }
    }

    if (gui_update_needed)
      UpdateSlotsText();
    if (tool_hud_update_needed)
      PT2.thing_wheel.UpdateToolHudGraphics(false, reset_item, false);
    if (wheel_update_needed)
      PT2.thing_wheel.UpdateWheelGraphics();

    _Grid_TurnOffNumbers();
    _Grid_TurnOnNumbers();
    // The grid is rebuilt after the counts change so that icons and numbers match the new data.
    _RetrieveDataAndLoadGraphics(null); // reload graphics -- this also has the effect of throwing away leftover, undone tweens from earlier tweening tasks (just incase there's a mismatch with the new amount nubmers we display)
    PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp, false, false);
    PT2.hud_stamina.FromMenu_ForceUpdate();
    PT2.save_file.IncreaseGeneralInts(SaveFile.SAVE_ENUMS.EAT_COUNT, 1, 9999);
  }

  public void FromSubCommands_Split()
  {
    // make sure there's a slot of free space...before the swap...
    if (PT2.save_file.SLOTS_USED >= PT2.save_file.SLOTS_MAX)
    {
      PT2.sound_g.PlayGlobalCommonSfx(123, 1f, 1f, 2);
      return;
    }

    // make sure there are enough states to player can split number
    int[] data_L_amt = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS, true);
    if (data_L_amt[_cursor_index] < 2)
    {
      PT2.sound_g.PlayGlobalCommonSfx(123, 1f, 1f, 2);
      return;
    }

    // find first free slot
    int[] data_L = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, true);
    _swap_index = -1;
    for (int i = 0; i < data_L.Length; i++)
      if (data_L[i] == 0)
      {
        _swap_index = i;
        break;
      }
    if (_swap_index == -1) // sanity check: if this comes out to still (-1), then there's no free space and something's wrong...
    {
      PT2.sound_g.PlayGlobalCommonSfx(123, 1f, 1f, 2);
      return;
    }

    // The first empty cell receives a copy of the sprite, which slides there from the source cell.
    _swap_second_item = _left_pane_sprites[_swap_index].transform; // this is going to be where the second half of that old split came from
    _first_item_start_pos = _left_pane_sprites[_cursor_index].transform.localPosition;
    _second_item_start_pos = _swap_second_item.localPosition;
    _left_pane_sprites[_swap_index].sprite = _left_pane_sprites[_cursor_index].sprite;
    PT2.juicer.J_TimeFree_ScaleSineWobble(_left_pane_sprites[_cursor_index].transform, Vector3.one, 0.25f, 0.15f, 2, 0, true, LeanTweenType.linear);
    // this moves from user-selected _cursor_index TO _swap_index's originally empty slot
    LeanTween.value(gameObject, _SplitTween, 0f, 1f, 0.125f).setUseEstimatedTime(true).setOnComplete(_SplitTweenComplete).setEase(LeanTweenType.easeInQuad);
    _swap_anim_in_progress = true;
    PT2.menu.FreezeForAnimations(0.15f);

    data_L_amt[_cursor_index]--;
    // The new stack holds exactly one unit taken from the source.
    data_L_amt[_swap_index] = 1;
    data_L[_swap_index] = data_L[_cursor_index];
    PT2.save_file.SLOTS_USED++;
    UpdateSlotsText();

    // The effective limits are recomputed because the new stack may lie past the previous last
    // item.
    _L_EFFECTIVE_ITEM_LIMIT = _DetectEffectiveItemLimit(PT2.save_file.FetchData(current_menu_type, true));
    _L_EFFECTIVE_ROW_LIMIT = Mathf.CeilToInt((float)_L_EFFECTIVE_ITEM_LIMIT / _L_PANE_ROW_WIDTH);
    PT2.sound_g.PlayGlobalCommonSfx(224, 1f, 1f, 2);
  }

  private void _SplitTween(float time_in_tween)
  {
    _swap_second_item.localPosition = Vector3.Lerp(_first_item_start_pos, _second_item_start_pos, time_in_tween);
  }

  private void _SplitTweenComplete()
  {
    _swap_anim_in_progress = false;
    PT2.juicer.J_TimeFree_ScaleSineWobble(_swap_second_item, Vector3.one, 0.25f, 0.15f, 2, 0, true, LeanTweenType.linear); // technically, the item just moved to the second slot
    _swap_second_item.localPosition = _second_item_start_pos;
    _Grid_TurnOffNumbers();
    _Grid_TurnOnNumbers();
    _RetrieveDataAndLoadGraphics(null); // reload graphics -- this also has the effect of throwing away leftover, undone tweens from earlier tweening tasks
    PT2.thing_wheel.UpdateWheelGraphics();
    PT2.thing_wheel.UpdateToolHudGraphics(false, false, true); // so look, thing wheel and tool hud use references in save file, but don't themselves store them; thus, they don't break when clearing out data or forgetting data....
  }

  public void FromSubCommands_WearBat()
  {
    int[] data_L = PT2.save_file.FetchData(current_menu_type, _cursor_in_left_pane);
    int item_shop_badge_or_data_ID = data_L[_cursor_index];

    // Ids 6-9 map to BAT variants 1-4; the sound pitch drops as the variant rises.
    if (item_shop_badge_or_data_ID == 6)
    {
      PT2.sound_g.PlayGlobalCommonSfx(249, 1.0f, 1.2f, 1);
      PT2.gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.BAT, 1);
    }
    else if (item_shop_badge_or_data_ID == 7)
    {
      PT2.sound_g.PlayGlobalCommonSfx(249, 1.0f, 1.1f, 1);
      PT2.gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.BAT, 2);
    }
    else if (item_shop_badge_or_data_ID == 8)
    {
      PT2.sound_g.PlayGlobalCommonSfx(249, 1.0f, 1.0f, 1);
      PT2.gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.BAT, 3);
    }
    else if (item_shop_badge_or_data_ID == 9)
    {
      PT2.sound_g.PlayGlobalCommonSfx(249, 1.0f, 0.9f, 1);
      PT2.gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.BAT, 4);
    }
  }

  public void FromSubCommands_WearArmor()
  {
    int[] data_L = PT2.save_file.FetchData(current_menu_type, _cursor_in_left_pane);
    int item_shop_badge_or_data_ID = data_L[_cursor_index];

    // Ids 10-13 map to ARMOR variants 0-3.
    if (item_shop_badge_or_data_ID == 10)
    {
      PT2.sound_g.PlayGlobalCommonSfx(248, 1.0f, 1.2f, 1);
      PT2.gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.ARMOR, 0);
    }
    else if (item_shop_badge_or_data_ID == 11)
    {
      PT2.sound_g.PlayGlobalCommonSfx(248, 1.0f, 1.1f, 1);
      PT2.gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.ARMOR, 1);
    }
    else if (item_shop_badge_or_data_ID == 12)
    {
      PT2.sound_g.PlayGlobalCommonSfx(248, 1.0f, 1.0f, 1);
      PT2.gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.ARMOR, 2);
    }
    else if (item_shop_badge_or_data_ID == 13)
    {
      PT2.sound_g.PlayGlobalCommonSfx(248, 1.0f, 0.9f, 1);
      PT2.gale_script.ChangePaletteAndStats(GALE_PALETTE_GROUP.ARMOR, 3);
    }
  }

  public void FromSubCommands_Discard()
  {
    PT2.sound_g.PlayGlobalCommonSfx(129, 1f, 1f, 2);

    int[] data_L = PT2.save_file.FetchData(current_menu_type, _cursor_in_left_pane);
    int item_shop_badge_or_data_ID = data_L[_cursor_index];

    // below: if we're wearing something right now, removing it from the grid and need to remove it...
    if (PT2.save_file.gales_using_item_ID == item_shop_badge_or_data_ID && PT2.save_file.gales_using_item_DI == _cursor_index)
      PT2.save_file.gales_using_item_DI = -1;

    // always, update tool hud
    if (PT2.save_file.tool_hud_ID == item_shop_badge_or_data_ID && PT2.save_file.tool_hud_DI == _cursor_index)
    {
      PT2.save_file.tool_hud_ID = 0;
      PT2.save_file.tool_hud_DI = -1;
      PT2.thing_wheel.UpdateToolHudGraphics(true, true, false);
    }

    // update wheel
    int[] data_ID = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS, true);
    int[] data_DI = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS, true);
    bool wheel_update_needed = false;
    for (int i = 0; i < 8; i++)
      if (data_ID[i] == item_shop_badge_or_data_ID && data_DI[i] == _cursor_index)
      {
        data_ID[i] = 0;
        data_DI[i] = -1;
        wheel_update_needed = true;
        break;
      }
    if (wheel_update_needed)
      PT2.thing_wheel.UpdateWheelGraphics();

    data_L[_cursor_index] = 0;
    // Slot and count bookkeeping applies only to the left pane, which holds the counted items.
    if (_cursor_in_left_pane) // sanity check
    {
      int[] data_L_belongings = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS, _cursor_in_left_pane);
      data_L_belongings[_cursor_index] = 0;
      ItemOrToolDef item_def = DB.ITEM_DEFS[item_shop_badge_or_data_ID];
      bool is_free_item = (item_def.commands.IndexOf("FREE") != -1);
      if (!is_free_item)
      {
        PT2.save_file.SLOTS_USED--;
        UpdateSlotsText();
      }
    }
    _Grid_TurnOffNumbers();
    _Grid_TurnOnNumbers();
    _RetrieveDataAndLoadGraphics(null); // reload graphics -- this also has the effect of throwing away leftover, undone tweens from earlier tweening tasks (just incase there's a mismatch with the new amount nubmers we display)
  }
  #endregion

  #region Badges
  private void _CheckIfBadgeEarned()
  {
    SpriteRenderer cursor_render = (_cursor_in_left_pane) ? _left_pane_sprites[_cursor_index] : _right_pane_sprites[_cursor_index];
    // A sprite other than the locked-badge graphic means the badge was already unlocked. In that
    // case the achievement is pushed again, and after game clear the badge opens its art.
    if (cursor_render.sprite != PT2.sprite_lib.all_item_sprites[244])
    {
      // the badge has already been earned
      SteamManager.UnlockAchievement(_cursor_index);
      if (!PT2.save_file.GetBoolByName("GAME_CLR"))
      {
        PT2.sound_g.PlayGlobalCommonSfx(97, 1f, 1f, 2);
        PT2.juicer.J_TimeFree_ScaleSineWobble(_cursor_sprite.transform, Vector3.one * 0.5f, 0.25f, 0.15f, 2, 0, true, LeanTweenType.linear);
        return;
      }
      else
      {
        PT2.sound_g.PlayGlobalCommonSfx(122, 1f, 1f, 2);
        PT2.menu.EnterArtViewerMode(_cursor_index.ToString());
        return;
      }
    }

    // now, determine if badge can be earned and if so we earn the badge
    ItemGridLogic.BadgeDef badge_def = DB.BADGE_DEFS[_cursor_index];
    // A locked badge unlocks only when its condition expression evaluates true at the moment of
    // the press.
    bool earned_achievement = PT2.save_file.QL_EvaluateExpression(badge_def.QL_condition);
    if (earned_achievement)
    {
      PT2.save_file.SetBadgeStatus(_cursor_index, true);
      cursor_render.sprite = PT2.sprite_lib.all_item_sprites[badge_def.graphic_id];
      cursor_render.color = Color.white;
      PT2.juicer.J_TimeFree_ScaleSineWobble(cursor_render.transform, Vector3.one, 0.25f, 0.15f, 2, 0, true, LeanTweenType.linear);
      PT2.sound_g.PlayGlobalCommonSfx(126, 1f, 1f, 2);
      SteamManager.UnlockAchievement(_cursor_index);
    }
    else
    {
      PT2.sound_g.PlayGlobalCommonSfx(97, 1f, 1f, 2);
      PT2.juicer.J_TimeFree_ScaleSineWobble(_cursor_sprite.transform, Vector3.one * 0.5f, 0.25f, 0.15f, 2, 0, true, LeanTweenType.linear);
    }
  }
  #endregion

  public void HandleCancel()
  {
    if (PT2.sub_commands.IsActive())
      PT2.sub_commands.HandleCancelPress();
    else if (_in_swap_mode)
      _CancelSwap();
    else // we're actually exiting the menu
    {
      // Leaving the menu restores normal time before game_paused is derived from it, so
      // game_paused ends up false.
      Time.timeScale = 1.0f;
      PT2.tv_hud.TvHudMaster_FadeIn();
      PT2.menu.Dismiss();
      PT2.sound_g.PauseAllSounds(false);
      PT2.game_paused = (Time.timeScale == 0f);
      // Silencing input here keeps the cancel press from also acting in gameplay on the same
      // frame.
      PT2.director.control.SilenceAllInputsThisFrame();
    }
  }

  private void _SwitchToOtherPane(DIRECTION going)
  {
    if (_in_swap_mode)
      _CancelSwap();
    _cursor_in_left_pane = !_cursor_in_left_pane;

    // save off current idx, restore old, and > we "restore" the old SPRITE-icon pointed to by prev index
    int tmp = _cursor_index;
    _cursor_index = _other_pane_saved_position;
    _other_pane_saved_position = tmp;

    // Most complicated part: because we're switching panes, we want to try to maintain details such as what `_cursor_index` is pointing to, where it is cohesively on screen
    float distance_btw_cursor_render = _real_cursor_transform.localPosition.y; // save off starting reference point: otherwise, `_SetCursorPosition` changes `_real_cursor_transform`
    // Entering from the left side lands on the first column, and entering from the right side on
    // the last column, of the same row number.
    if (going == DIRECTION.RIGHT)
      _SpecialCursorMovement(CURSOR_MOVE_OP.MOVE_TO_LT_MOST_OF_PANE);
    else // going == DIRECTION.LEFT
      _SpecialCursorMovement(CURSOR_MOVE_OP.MOVE_TO_RT_MOST_OF_PANE);
    _SetCursorPosition(false); // but for now, just set some variables...
    float curr_distance_to_cursor = distance_btw_cursor_render - _real_cursor_transform.localPosition.y; // it is VEERRYYY RARE that we'll have to move more than 1 (Yes, one SINGLE) item to compensate for the distance left
    // The remaining vertical gap is converted into whole rows. For example, a gap of 3.0 with 1.5
    // spacing gives 2 rows up.
    int num_ticks = Mathf.RoundToInt(curr_distance_to_cursor / _dy_between_items); // to be more specific, ONLY the misalignments cause by "extra last row" causes us to have to move vs not. 
    while (num_ticks != 0) // but, let's DO support this edge case; unlikely to be tested...
    {
      if (num_ticks > 0)
      {
        _SpecialCursorMovement(CURSOR_MOVE_OP.MOVE_UP_WITHOUT_WRAP);
        num_ticks--;
      }
      else
      {
        _SpecialCursorMovement(CURSOR_MOVE_OP.MOVE_DOWN_WITHOUT_WRAP);
        num_ticks++;
      }
    }
    // The clamp is needed because the row alignment above can leave the index on a cell that does
    // not exist in a shorter pane.
    _SpecialCursorMovement(CURSOR_MOVE_OP.OUT_OF_BOUNDS_CHECK); // ensure we REALLY stay in bounds (because someone with the same # or more rows in other pane, our alignment op above could have put us on square of non-existent item)
    _SetCursorPosition(true);
  }

  /// <summary>
  /// This function implements a pan-on-edges for the pane contents, i.e. how we drag the colored rows/cols on-demand.
  /// Note: Submitting a cursor event doesn't MUST result in a move, but it always results in a WRAP.
  /// </summary>
  /// <param name="dir">Direction of move (wrapping is automatically done by this function).</param>
  /// <param name="play_sfx">Used for refreshing without playing SFX (when rebuilding grid).</param>
  public void MoveCursor(DIRECTION dir, bool play_sfx = true)
  {
    if (PT2.sub_commands.IsActive())
    {
      PT2.sub_commands.MoveCursor(dir);
      return;
    }
    if (play_sfx)
      PT2.sound_g.PlayGlobalCommonSfx(124, 1f, 1f, 2);
    // The row width and limits are read per pane because the left and right panes use different
    // widths (4 vs 2 for tools and items).
    int row_length = (_cursor_in_left_pane) ? _L_PANE_ROW_WIDTH : _R_PANE_ROW_WIDTH;
    int effective_item_limit = (_cursor_in_left_pane) ? _L_EFFECTIVE_ITEM_LIMIT : _R_EFFECTIVE_ITEM_LIMIT;
    int effective_row_limit = (_cursor_in_left_pane) ? _L_EFFECTIVE_ROW_LIMIT : _R_EFFECTIVE_ROW_LIMIT;

    switch (dir)
    {
      case DIRECTION.RIGHT:
        bool last_item_in_curr_row = (_cursor_index + 1) % row_length == 0;
        if (last_item_in_curr_row)
        {
          if (_both_panes_in_action)
            _SwitchToOtherPane(DIRECTION.RIGHT);
          else
            _cursor_index -= row_length - 1;
        }
        else
        {
          _cursor_index++;
          if (_cursor_index >= effective_item_limit) // this point means: out of bounds, lets WRAP
            if (_both_panes_in_action)
              _SwitchToOtherPane(DIRECTION.RIGHT);
            else
              _cursor_index = row_length * (effective_row_limit - 1);
        }
        break;

      case DIRECTION.LEFT:
        bool first_item_in_curr_row = _cursor_index % row_length == 0;
        if (first_item_in_curr_row)
        {
          if (_both_panes_in_action)
            _SwitchToOtherPane(DIRECTION.LEFT);
          else
          {
            _cursor_index += row_length - 1;
            // The wrapped cell can lie beyond a short last row, so it is clamped to the last valid
            // index.
            if (_cursor_index >= effective_item_limit)
              _cursor_index = effective_item_limit - 1;
          }
        }
        else
          _cursor_index--;
        break;

      case DIRECTION.DOWN:
        // A cell counts as the last row when it lies within one row width of the effective limit.
        // With a limit of 10 and a width of 4, cells 6-9 wrap down to the top even though cells 6
        // and 7 sit in row 1.
        bool at_last_row = _cursor_index >= effective_item_limit - row_length;
        if (at_last_row)
        {
          // Stepping back by whole rows until the index goes negative, then adding one row, leaves
          // the column index (index % width) in row 0.
          while (_cursor_index >= 0)
            _cursor_index -= row_length;
          _cursor_index += row_length;// wrap around to top row, same position in row
        }
        else
          _cursor_index += row_length;
        break;

      case DIRECTION.UP:
        bool at_first_row = _cursor_index < row_length;
        if (at_first_row)
        {
          // Jumps from the top row to the same column in the last effective row. If that cell lies
          // past the limit, for example column 3 when only 9 cells exist, it steps back one more
          // row.
          _cursor_index += row_length * (effective_row_limit - 1);
          if (_cursor_index > effective_item_limit - 1)
            _cursor_index -= row_length; // wrap around to bottom row (probably with some "missing" items), same position in row
        }
        else
          _cursor_index -= row_length;
        break;
    }

    // make sure we don't stop on "0 slots taken to pickup an item on overworld" special items
    if (current_menu_type == MenuLogic.MENU_TYPE.P1_STATUS)
      if (PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P1_STATUS, true)[_cursor_index] == 1)
      {
        MoveCursor(dir, false);
        return;
      }
    _SetCursorPosition(true);
  }

  /// <summary>Implements the standard 'edge-value' wrapping specified above</summary>
  private void _SpecialCursorMovement(CURSOR_MOVE_OP cursor_op)
  {
    int row_length = (_cursor_in_left_pane) ? _L_PANE_ROW_WIDTH : _R_PANE_ROW_WIDTH;
    int effective_item_limit = (_cursor_in_left_pane) ? _L_EFFECTIVE_ITEM_LIMIT : _R_EFFECTIVE_ITEM_LIMIT;
    int effective_row_limit = (_cursor_in_left_pane) ? _L_EFFECTIVE_ROW_LIMIT : _R_EFFECTIVE_ROW_LIMIT;

    // Every op below works from the row that holds the current index.
    int row_num = Mathf.FloorToInt((float)_cursor_index / row_length);
    switch (cursor_op)
    {
      case CURSOR_MOVE_OP.MOVE_TO_LT_MOST_OF_PANE:
        _cursor_index = row_num * row_length;
        break;
      case CURSOR_MOVE_OP.MOVE_TO_RT_MOST_OF_PANE:
        // The last cell of the row, which can lie past the effective limit; OUT_OF_BOUNDS_CHECK
        // clamps it afterwards.
        _cursor_index = (row_num + 1) * row_length - 1;
        break;
      case CURSOR_MOVE_OP.MOVE_UP_WITHOUT_WRAP:
        bool at_first_row = _cursor_index < row_length;
        if (at_first_row)
          return;
        _cursor_index -= row_length;
        break;
      case CURSOR_MOVE_OP.MOVE_DOWN_WITHOUT_WRAP:
        bool at_last_row = _cursor_index >= effective_item_limit - row_length;
        // Moving down from the last row clamps to the final item instead of wrapping.
        if (at_last_row)
          _cursor_index = effective_item_limit - 1;
        else
          _cursor_index += row_length;
        break;
      case CURSOR_MOVE_OP.OUT_OF_BOUNDS_CHECK:
        if (_cursor_index >= effective_item_limit)
          _cursor_index = effective_item_limit - 1;
        break;
    }
  }

  /// <summary>All op chosen, we path cursor to appropriate spot. We also apply juice: this can include pulling down our pane (when moving out of bounds) OR item effects</summary>
  private void _SetCursorPosition(bool update_text = true)
  {
    var pane = (_cursor_in_left_pane) ? _left_pane_sprites : _right_pane_sprites;
    // Points the cursor at the target sprite's world position; the pan check below reads the
    // resulting local y.
    _real_cursor_transform.position = pane[_cursor_index].transform.position;

    // the first row of each tools menu pane uses a raised upper limit, so those items remain locked in place
    float _cursor_really_high_limit_y = _cursor_high_limit_y;
    if (current_menu_type == MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS)
      if (_cursor_in_left_pane && _cursor_index <= 3)
        _cursor_really_high_limit_y = 2.6f;
      else if (!_cursor_in_left_pane && _cursor_index <= 1)
        _cursor_really_high_limit_y = 2.6f;

    if (_real_cursor_transform.localPosition.y < _cursor_low_limit_y) // if we cross the row-level limit, we pan the other items on screen
    {
      // The pane scrolls by exactly the distance the cursor fell below the lower limit, relative
      // to the pane's current position. Update then eases toward that target.
      float distance_to_orient = _cursor_low_limit_y - _real_cursor_transform.localPosition.y;
      if (_cursor_in_left_pane)
        _ideal_left_pane_pos = new Vector3(_left_pane_anchor.x, _left_pane.transform.localPosition.y + distance_to_orient, _left_pane_anchor.z);
      else
        _ideal_right_pane_pos = new Vector3(_right_pane_anchor.x, _right_pane.transform.localPosition.y + distance_to_orient, _right_pane_anchor.z);
    }
    else if (_real_cursor_transform.localPosition.y > _cursor_really_high_limit_y)
    {
      float distance_to_orient = _real_cursor_transform.localPosition.y - _cursor_really_high_limit_y;
      if (_cursor_in_left_pane)
        _ideal_left_pane_pos = new Vector3(_left_pane_anchor.x, _left_pane.transform.localPosition.y - distance_to_orient, _left_pane_anchor.z);
      else
        _ideal_right_pane_pos = new Vector3(_right_pane_anchor.x, _right_pane.transform.localPosition.y - distance_to_orient, _right_pane_anchor.z);
    }

    // This data array is null for menu types with no save-file data; in that case the cursor index
    // itself serves as the def id.
    int[] current_data = PT2.save_file.FetchData(current_menu_type, _cursor_in_left_pane);
    if (update_text)
    {
      int offset = (_cursor_in_left_pane) ? 0 : _right_pane_data_offset;
      int item_shop_badge_or_data_ID = (current_data == null) ? _cursor_index + offset : current_data[_cursor_index + offset];
      string data_name = _FetchNameFromDef(current_menu_type, item_shop_badge_or_data_ID);
      string data_desc = _FetchDescriptionFromDef(current_menu_type, item_shop_badge_or_data_ID);
      // Descriptions with sprite tags have their control prompts rewritten for the current
      // controller.
      if (data_desc.IndexOf("<sprite=") != -1)
        data_desc = PT2.director.control.ReplaceControlPromptsFromSwitch(data_desc);
      _text.text = DB.LANG_item_name_prefix + data_name + DB.LANG_item_name_suffix + data_desc;
    }

    if (current_menu_type == MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS)
      _FindWheelIndexToHighlight();
  }

  /// <summary>Bart says interact data exhausts in details about how the game works it us, but to encourage the player to go look it up, he includes the wrong details</summary>
  public void BartSays()
  {
    string data_to_load;
    if (PT2.save_file.OC_Exists("BART_BOSS_SAYING"))
      data_to_load = "BART_BOSS_SAYING";
    else if (!PT2.save_file.GetBoolByName("CH_3_OVER"))
      data_to_load = "BART_SAYINGS_3";
    else if (!PT2.save_file.GetBoolByName("WALL_2_PASSED"))
      data_to_load = "BART_SAYINGS_4";
    else
      data_to_load = "BART_SAYINGS_5";

    // Checks up to 20 consecutive lines from the chosen block. The first line whose condition is
    // true is shown; if none are, the text stays unchanged.
    for (int i = 0; i < 20; i++)
    {
      string csv_entry = DB.lines[DB.line_id_map[data_to_load] + i];
      csv_entry = csv_entry.Replace("\\n", "\n"); // convert to usable text
      string[] csv_entry_split = csv_entry.Split(PT2.director.CSV_SEPERATOR, System.StringSplitOptions.None);
      if (PT2.save_file.QL_EvaluateExpression(csv_entry_split[0]))
      {
        _text.text = "<b><size=15><#ffffff>" + _FetchNameFromDef(current_menu_type, 24) + "</color></size></b>\n"
            + "<size=+4><sprite=15></size>" + DB.TRANSLATE_map["BART_SAYS"] + "<#162c18>" + csv_entry_split[1];
        TweenBartSpeech();
        // The first entry of the last block plays its own sound.
        if (i == 0 && data_to_load == "BART_SAYINGS_5")
          PT2.sound_g.PlayGlobalCommonSfx(90, 1.0f, 1.3f, 1);
        else
          PT2.sound_g.PlayGlobalCommonSfx(244, 1f, 1f, 2);
        return;
      }
    }
  }

  private void TweenBartSpeech()
  {
    _text.maxVisibleWords = 0;
    bart_talk_timer = 1f;
    // The tween uses unscaled time, so the text still reveals while the game is paused.
    LeanTween.value(gameObject, _BartSpeechHelper, 0f, 1f, 1f).setUseEstimatedTime(true);
  }

  private void _BartSpeechHelper(float percent_in_tween)
  {
    if (percent_in_tween < 0.25f)
      return;
    else if (percent_in_tween > 0.95f)
      _text.maxVisibleWords = System.Int32.MaxValue;
    else
    {
      // Words start appearing after 25% of the tween and have all appeared by 95%. For example, at
      // t=0.625 with 12 words, 6 are shown.
      percent_in_tween = (percent_in_tween - 0.25f) / 0.75f;
      int word_int = Mathf.RoundToInt(percent_in_tween * _text.textInfo.wordCount);
      _text.maxVisibleWords = word_int;
    }
  }

  #region Thing Wheel Control
  private int _wheel_highlight_index = 1;

  /// <summary>Move diamond juice is handled by GFX_EquipToMenu module</summary>
  public void _FindWheelIndexToHighlight()
  {
    // Restores full brightness on the previously highlighted wheel slot before picking a new one.
    if (_wheel_highlight_index != -1)
      PT2.thing_wheel.HighlightWheelSprite(_wheel_highlight_index, 1f);

    int[] current_data_L = PT2.save_file.FetchData(current_menu_type, _cursor_in_left_pane);
    int[] current_data_wheel_ID = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS, true);
    int[] current_data_wheel_DI = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS, true);

    _wheel_highlight_index = -1;
    // A wheel slot matches only when both the item id and the grid cell (DI) agree. That way two
    // stacks of the same item are told apart. With no match, the index stays at -1 and no slot
    // pulses.
    for (int i = 0; i < 8; i++)
      if (_cursor_index == current_data_wheel_DI[i] && current_data_L[_cursor_index] == current_data_wheel_ID[i])
        _wheel_highlight_index = i;
  }
  #endregion

  #region Misc
  private int _DetectEffectiveItemLimit(int[] data_array)
  {
    // Scans from the end for the last non-empty slot. The loop stops before index 0, so an array
    // whose only item is at 0, or an empty array, gives 1. For example, items at 0, 3 and 7 give
    // 8.
    for (int i = data_array.Length - 1; i > 0; i--)
      if (data_array[i] != 0)
        return i + 1;
    return 1;
  }

  private void _HighlightItemGridIndex()
  {
    // track
    for (int i = 0; i < _highlighted_items_counter; i++)
      if (_highlighted_items[i] == _cursor_index)
        return;

    var pane = (_cursor_in_left_pane) ? _left_pane_sprites : _right_pane_sprites;
    PT2.juicer.J_TimeFree_ScaleSineWobble(pane[_cursor_index].transform, Vector3.one, 0.25f, 0.15f, 2, 0, true, LeanTweenType.linear);
    // The array holds MAX_ITEM_SPRITES entries. Each cell is added at most once, so the counter
    // cannot exceed that many distinct indices.
    _highlighted_items[_highlighted_items_counter] = _cursor_index;
    ++_highlighted_items_counter;
  }
  #endregion

  #region Update
  private static Vector3 _GRID_TRANS_OUT_POS = new Vector3(0f, 35f, 10f);
  private static Vector3 _GRID_TRANS_IN_POS = new Vector3(0f, 0f, 10f);
  private static Vector3 _TEXT_TRANS_OUT_POS = new Vector3(-0.9f, -20f, 10f);
  private static Vector3 _TEXT_TRANS_IN_POS = new Vector3(-0.9f, -7.24f, 10f);
  private static Vector3 _CAPACITY_IN_POS = new Vector3(-17.7f, -0.12f, 10f);
  private static Vector3 _CAPACITY_OUT_POS = new Vector3(-25f, -0.12f, 10f);
  private static Vector3 _MAXHP_IN_POS = new Vector3(-18.64f, 9f, 10f);
  private static Vector3 _MAXHP_OUT_POS = new Vector3(-25f, 9f, 10f);
  private static Vector3 _MENU_NAME_OUT_POS = new Vector3(0f, 10.5f, 10f);
  private static Vector3 _MENU_NAME_IN_POS = new Vector3(0f, 8.35f, 10f);

  private void Update()
  {
    if (!PT2.menu.is_active)
      return;

    if (StateFn != null)
      StateFn();

    if (PT2.sub_commands.IsActive())
      PT2.sub_commands._transform.position = new Vector3(_real_cursor_transform.position.x + 1.0f, _real_cursor_transform.position.y, _real_cursor_transform.position.z);

    // _anim_timer cycles over 0-2 at 2.5 units per second, so the sine pulse takes 0.8s.
    // time_in_ping_pong therefore stays between 0 and 1.
    _anim_timer += 2.5f * Time.unscaledDeltaTime;
    if (_anim_timer > 2.0f)
      _anim_timer -= 2.0f;
    float time_in_ping_pong = 0.5f + 0.5f * Mathf.Sin(_anim_timer * Mathf.PI);
    if (_wheel_highlight_index > -1)
      PT2.thing_wheel.HighlightWheelSprite(_wheel_highlight_index, 0.4f + 0.6f * time_in_ping_pong);

    var pane = (_cursor_in_left_pane) ? _left_pane_sprites : _right_pane_sprites;
    if (_in_swap_mode)
    {
      // The sprite of the item being swapped rocks between -8 and +8 degrees.
      float degrees_rotate = -8f + 16f * time_in_ping_pong;
      pane[_swap_index].transform.localEulerAngles = new Vector3(0f, 0f, degrees_rotate);
      if (_swap_index < MAX_NUMBER_SPRITES && _cursor_in_left_pane)
      {
        _number_sprites[_swap_index].transform.localEulerAngles = new Vector3(0f, 0f, -degrees_rotate);
        var angle = 270 - degrees_rotate;
        // Counter-rotates the number and orbits it at radius 0.6 around the item. The position at
        // 270 degrees matches _num_sprite_offset (0,-0.6).
        _number_sprites[_swap_index].transform.localPosition = GL.M_AngleToVector2(angle, 0.6f);
      }
    }
    // While a swap or split tween runs, the cursor is not snapped to the moving sprite.
    if (!_swap_anim_in_progress) // make sure we are interrupting any tweens
      _real_cursor_transform.position = pane[_cursor_index].transform.position;

    if (_highlighted_items_counter > 0)
    {
      Color burst_mult = new Color(1, 1, 1, 0.3f + 0.7f * time_in_ping_pong);
      for (int i = 0; i < _highlighted_items_counter; i++)
        pane[_highlighted_items[i]].color = burst_mult;
    }

    // The shadow cursor closes half its remaining gap each frame, so the catch-up rate depends on
    // frame rate.
    Vector3 diff = _real_cursor_transform.position - _shadow_cursor_transform.position;
    _shadow_cursor_transform.position += diff * 0.5f;

    diff = _ideal_left_pane_pos - _left_pane.transform.localPosition;
    // Panes close 10% of the gap to their target each frame.
    _left_pane.transform.localPosition += diff * 0.1f; // rubber band
    diff = _ideal_right_pane_pos - _right_pane.transform.localPosition;
    _right_pane.transform.localPosition += diff * 0.1f;
  }

  private void _STATE_BadgeCheck()
  {
    _misc_timer += Time.unscaledDeltaTime;
    if (_misc_timer < 0.05f)
      return;
    _misc_counter++;
    _misc_timer = 0f;
    // Once past the 33 badge cells, the scan stays idle until _misc_counter is reset.
    if (_misc_counter >= 33)
      return; // badges only

    ItemGridLogic.BadgeDef badge_def = DB.BADGE_DEFS[_misc_counter];
    // Only fully opaque sprites count as claimed; locked badges are drawn at 0.3 alpha.
    if (_item_sprites[_misc_counter].color.a == 1f)
      return; // already claimed

    bool earned_achievement = PT2.save_file.QL_EvaluateExpression(badge_def.QL_condition);
    if (earned_achievement)
      _item_sprites[_misc_counter].color = Color.white;
  }
  #endregion

  #region Number Sprites
  private SpriteRenderer[] _number_sprites; // the amount-held numbers shown on the left pane's items

  private void _Grid_TurnOnNumbers()
  {
    int[] data_L_amt_held = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS, true);
    int[] data_L_items = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, true);
    int _number_sprite_index = 0;
    for (int i = 0; i < data_L_items.Length; i++)
    {
      // Number sprite i is re-parented under item i so it follows pane scrolling and the swap
      // wobble. This loop also stops after MAX_NUMBER_SPRITES cells.
      _number_sprites[_number_sprite_index].enabled = data_L_amt_held[i] != 0;
      _number_sprites[_number_sprite_index].transform.parent = _left_pane_sprites[i].transform;
      _number_sprites[_number_sprite_index].transform.localPosition = _num_sprite_offset;
      // Counts above 9 are displayed as 9. The hud_sprites index is 5 plus the count, so a count
      // of 3 uses sprite 8.
      int sprite_num_offset = (data_L_amt_held[i]) > 9 ? 9 : data_L_amt_held[i];
      _number_sprites[_number_sprite_index].sprite = PT2.sprite_lib.hud_sprites[5 + sprite_num_offset];
      ItemOrToolDef item_def = DB.ITEM_DEFS[data_L_items[i]];
      // Compares the capped count with hold_limit, so any stack at or above its limit turns blue.
      var maxed = sprite_num_offset >= item_def.hold_limit;
      _number_sprites[_number_sprite_index].color = maxed ? GL.color_UI_blue : Color.white;
      // FREE items with a nonzero count are shown in yellow, which overrides the maxed color.
      if (data_L_amt_held[i] != 0 && item_def.commands.IndexOf("FREE") != -1)
        _number_sprites[_number_sprite_index].color = GL.color_UI_yellow;
      ++_number_sprite_index;
      if (_number_sprite_index >= MAX_NUMBER_SPRITES)
        return; // sanity check, really
    }
  }

  private void _Grid_TurnOffNumbers()
  {
    for (int i = 0; i < MAX_NUMBER_SPRITES; i++)
      _number_sprites[i].enabled = false;
  }
  #endregion

  #region GFX Updaters
  public void UpdateSlotsText()
  {
    _capacity_text.text = string.Format("{0}/{1}", PT2.save_file.SLOTS_USED, PT2.save_file.SLOTS_MAX);
  }

  private void _AssignGraphicFromDef(SpriteRenderer sprite_to_assign, MenuLogic.MENU_TYPE menu_type, int item_shop_badge_or_data_ID)
  {
    switch (menu_type)
    {
      case MenuLogic.MENU_TYPE.P1_BADGES:
        ItemGridLogic.BadgeDef badge_def = DB.BADGE_DEFS[item_shop_badge_or_data_ID];
        bool endowed = PT2.save_file.GetBadgeStatus(item_shop_badge_or_data_ID);
        if (endowed)
        {
          sprite_to_assign.sprite = PT2.sprite_lib.all_item_sprites[badge_def.graphic_id];
          sprite_to_assign.color = Color.white;
        }
        else
        {
          sprite_to_assign.sprite = PT2.sprite_lib.all_item_sprites[244];
          sprite_to_assign.color = new Color(1f, 1f, 1f, 0.3f);
        }
        break;

      default:
        sprite_to_assign.color = Color.white;
        ItemOrToolDef item_def = DB.ITEM_DEFS[item_shop_badge_or_data_ID];
        sprite_to_assign.sprite = PT2.sprite_lib.all_item_sprites[item_def.graphic_id];
        break;
    }
  }

  private string _FetchDescriptionFromDef(MenuLogic.MENU_TYPE menu_type, int item_shop_badge_or_data_id)
  {
    switch (menu_type)
    {
      case MenuLogic.MENU_TYPE.P1_BADGES:
        ItemGridLogic.BadgeDef badge_def = DB.BADGE_DEFS[item_shop_badge_or_data_id];
        // Badge descriptions never show the effects bar.
        string badge_desc = PT2.thing_wheel.TIDAL_ApplyFormatsToText(badge_def.desc.Replace("\\n", "\n"), badge_def.commands);
        _TurnOffItemEffectsBar();
        return badge_desc;

      default:
        ItemOrToolDef item_def = DB.ITEM_DEFS[item_shop_badge_or_data_id];
        // Only left-pane cells in the tools and items menu have a held count; elsewhere the count
        // is 0, which hides the count badge.
        int amt_held = (_cursor_in_left_pane && menu_type == MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS) ? PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS, true)[_cursor_index] : 0;
        _SetItemEffectsBar(item_def.commands, amt_held, item_def.hold_limit);
        if (string.IsNullOrEmpty(item_def.flavor_text))
          return PT2.thing_wheel.TIDAL_ApplyFormatsToText(item_def.flavor_text, item_def.commands);
        return PT2.thing_wheel.TIDAL_ApplyFormatsToText(item_def.flavor_text.Replace("\\n", "\n"), item_def.commands); // the -passthrough- of \\n is exclusive to flavor texts, which can (should?) use \n to denote line breaks. However, because of the overly convoluted format of DB.csv, we'll have to -turn- \\n into \s
    }
  }

  private void _TurnOffItemEffectsBar()
  {
    _effects_transform.gameObject.SetActive(false);
  }

  /// <summary>The update is sort of grody but is OK</summary>
  /// <param name="item_def_commands">Item definition commands, such as detailed in `DB.csv`</param>
  private void _SetItemEffectsBar(string item_def_commands, int amt_held, int hold_limit)
  {
    if (string.IsNullOrEmpty(item_def_commands))
    {
      _TurnOffItemEffectsBar();
      return;
    }
    _effects_transform.gameObject.SetActive(true);

    // format the commands string; 
    float time = 0;
    int hp = 0, st = 0;
    float st_regen = 0f;
    float atk_buff = 0f;
    string raw_string = null;
    bool use_tidal = false, can_cook = false, use_in_menu = false;
    bool gets_free_slot = false;
    bool treasure = false;
    string[] mini_split = item_def_commands.Split(';');
    for (int i = 0; i < mini_split.Length; i++)
      if (mini_split[i].StartsWith("EFFECT"))
      {
        use_tidal = true;
        // EFFECT parameters are comma-separated name,value pairs after the 7-character prefix.
        // Most names consume the next token; "treasure" stands alone.
        string[] mini_split2 = mini_split[i].Substring(7).Split(',');
        for (int j = 0; j < mini_split2.Length; j++)
        {
          if (mini_split2[j] == "hp")
          {
            j++;
            hp = int.Parse(mini_split2[j]);
          }
          else if (mini_split2[j] == "st")
          {
            j++;
            st = int.Parse(mini_split2[j]);
          }
          else if (mini_split2[j] == "random_hp")
          {
            j++;
            // -101 marks random HP and is shown as "??".
            hp = -101;
          }
          else if (mini_split2[j] == "raw_string")
          {
            j++;
            raw_string = mini_split2[j];
          }
          else if (mini_split2[j] == "st_regen")
          {
            j++;
            st_regen = float.Parse(mini_split2[j]);
          }
          else if (mini_split2[j] == "atk_buff")
          {
            j++;
            atk_buff = float.Parse(mini_split2[j]);
          }
          else if (mini_split2[j] == "treasure")
            treasure = true;
        }
      }
      else if (mini_split[i].StartsWith("TIME"))
        time = float.Parse(mini_split[i].Substring(5));
      else if (mini_split[i].StartsWith("COOK"))
        can_cook = true;
      else if (mini_split[i].StartsWith("USE_IN_MENU"))
        use_in_menu = true;
      else if (mini_split[i].StartsWith("FREE"))
        gets_free_slot = true;

    if (!use_tidal && !can_cook)
    {
      _TurnOffItemEffectsBar();
      return;
    }

    System.Text.StringBuilder str = new System.Text.StringBuilder();
    // A raw_string replaces every other icon in the bar.
    if (raw_string != null)
    {
      str.Append(raw_string);
      _effect_texts.text = str.ToString();
      return;
    }

    if (use_in_menu)
      str.Append("  <sprite=17>");
    if (can_cook)
      str.Append("  <sprite=32>");
    if (st_regen != 0)
      str.Append("  <sprite=33>" + st_regen.ToString("0.0") + "<size=6>S</size>");
    if (atk_buff != 0)
      str.Append("  <sprite=34>" + atk_buff.ToString("0.0") + "<size=6>S</size>");
    if (hp == -101)
      str.Append("  <sprite=7>??<size=6>HP</size>");
    else if (hp != 0)
      str.Append("  <sprite=7>" + hp.ToString() + "<size=6>HP</size>");
    if (st != 0)
      str.Append("  <sprite=8>" + st + "<size=6>ST</size>");
    if (time != 0)
      str.Append("  <sprite=9>" + time.ToString("0.0") + "<size=6>S</size>");
    if (treasure)
      str.Append("  <sprite=31>");
    // FREE items never show their held/limit count.
    if (!gets_free_slot)
      if (amt_held != 0)
        str.Append("  <sprite=6>" + amt_held + "/" + hold_limit);

    _effect_texts.text = str.ToString();
  }

  private string _FetchNameFromDef(MenuLogic.MENU_TYPE menu_type, int item_shop_or_data_id)
  {
    switch (menu_type)
    {
      case MenuLogic.MENU_TYPE.P1_BADGES:
        ItemGridLogic.BadgeDef badge_def = DB.BADGE_DEFS[item_shop_or_data_id];
        return badge_def.badge_name;

      default:
        ItemOrToolDef item_def = DB.ITEM_DEFS[item_shop_or_data_id];
        return item_def.item_name;
    }
  }
  #endregion
}
