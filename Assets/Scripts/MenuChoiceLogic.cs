/*
 * Builds and animates one selectable menu box with a text label, placed and skinned by its index
 * and optionally filled from a comma-separated save string. Awake caches the sprite and text
 * components, so Init must come after it; Init then sets sprite, position and label. Each frame
 * the owner can call Highlight to fade the box between idle and selected, while Disappear,
 * AnimateSwapText and SwapBoxSprite restyle it later. The private _Tween methods are LeanTween
 * callbacks that write the tweened value back into colour, alpha or visible letter count.
 */
using UnityEngine;
using TMPro;

public class MenuChoiceLogic : MonoBehaviour
{
    /// <summary>
    /// Top-left reference point; every position set in Init is an offset from it.
    /// </summary>
    static Vector3 _ANCHOR = new Vector3(-16.688f, 9.188f, 0f);

    SpriteRenderer _box_sprite;
    public TextMeshPro _text;
    string _replacement_text;
    float _alpha;
    int _my_index;

    /// <summary>
    /// Static, so every instance shares it; each Awake writes the same value again.
    /// </summary>
    static Color _unselected_color;


    public bool cleared_save_file;      //for cutscene_intro save files, specifically

    void Awake()
    {
        _box_sprite = GetComponent<SpriteRenderer>();
        _text = GetComponentInChildren<TextMeshPro>();

        _unselected_color = GL.C_HexToColor("727085", 191);

        // Starts at the idle level that Highlight(false) moves back toward.
        _alpha = 0.25f;
    }

    /// <summary>
    /// Needs Awake to have run, and the prefab's sprite must be non-null for the size copy below;
    /// an index above 18 keeps the prefab sprite and position but still gets centred text.
    /// </summary>
    public void Init(int my_index, Transform the_parent, string save_data_string, TMP_FontAsset font_asset)
    {
        _my_index = my_index;
        if (the_parent != null)
            transform.parent = the_parent;
        if (font_asset != null)
            _text.font = font_asset;

        _text.rectTransform.sizeDelta = _box_sprite.sprite.bounds.size;
        transform.localScale = Vector3.one;

        // Reset here so an object that is initialised again does not keep the cleared flag from an
        // earlier save string.
        cleared_save_file = false;

        if (my_index < 4)
        {
            _box_sprite.sprite = PT2.sprite_lib.hud_sprites[67];
            // Indices 0 to 3 stack as rows 2.188 apart, for example index 2 gives y = 9.188 -
            // 4.376 = 4.812.
            transform.localPosition = new Vector3(_ANCHOR.x, _ANCHOR.y - 2.188f * my_index, 0);
            _text.rectTransform.localPosition = new Vector3(2.5f, 0, 0);
        }
        else
        {
            if (my_index == 4)
            {
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[69];
                transform.localPosition = new Vector3(_ANCHOR.x - 5.512f, _ANCHOR.y - 8.313f, 0);
                _text.text = "";
            }
            else if (my_index == 5)
            {
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[70];
                transform.localPosition = new Vector3(_ANCHOR.x - 3.262f, _ANCHOR.y - 8.313f, 0);
                _text.text = "";
            }
            else if (my_index == 6)
            {
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[68];
                transform.localPosition = new Vector3(_ANCHOR.x + 2.188f, _ANCHOR.y - 8.363f, 0);
                _text.text = DB.TRANSLATE_map["OP_MENU_CREDITS"];
            }
            else if (my_index == 7)
            {
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[68];
                transform.localPosition = new Vector3(_ANCHOR.x - 5.0f, _ANCHOR.y - 8.952f, 0);
                _text.text = DB.TRANSLATE_map["OP_MENU_CANCEL"];
            }
            else if (my_index == 8)
            {
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[68];
                transform.localPosition = new Vector3(_ANCHOR.x + 1.5f, _ANCHOR.y - 8.752f, 0);
                _text.text = DB.TRANSLATE_map["OP_MENU_CONFIRM"];
            }
            else if (my_index == 9)
            {
                //trusty
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[71];
                transform.localPosition = new Vector3(_ANCHOR.x - 1.012f, _ANCHOR.y - 8.313f, 0);
                _text.text = "";
            }
            else if (my_index == 10)
            {
                //cruddy
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[73];
                transform.localPosition = new Vector3(_ANCHOR.x + 5.388f, _ANCHOR.y - 8.313f, 0);
                _text.text = "";
            }
            else if (my_index == 11)
            {
                //original
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[85];
                transform.localPosition = _SetButtonPos(0, 0);
                _text.text = "";
            }
            else if (my_index == 12)
            {
                //originalshiny
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[86];
                transform.localPosition = _SetButtonPos(0, 1);
                _text.text = "";
            }
            else if (my_index == 13)
            {
                //classic
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[87];
                transform.localPosition = _SetButtonPos(0, 2);
                _text.text = "";
            }
            else if (my_index == 14)
            {
                //classicshiny
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[88];
                transform.localPosition = _SetButtonPos(0, 3);
                _text.text = "";
            }
            else if (my_index == 15)
            {
                //digital
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[89];
                transform.localPosition = _SetButtonPos(1, 2);
                _text.text = "";
            }
            else if (my_index == 16)
            {
                //digitalshiny
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[90];
                transform.localPosition = _SetButtonPos(1, 3);
                _text.text = "";
            }
            else if (my_index == 17)
            {
                //fugitive
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[91];
                transform.localPosition = _SetButtonPos(1, 0);
                _text.text = "";
            }
            else if (my_index == 18)
            {
                //fugitiveshiny
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[92];
                transform.localPosition = _SetButtonPos(1, 1);
                _text.text = "";
            }

            _text.rectTransform.localPosition = Vector2.zero;
            _text.alignment = TextAlignmentOptions.Center;
        }

        // Field 0 is a key looked up in TRANSLATE_map, falling back to "UNKNOWN", and field 1 is
        // whole seconds played.
        if (save_data_string != null)
        {
            string[] split = save_data_string.Split(new char[] { ',' });

            string mystery_map_name = DB.TRANSLATE_map.ContainsKey(split[0]) ? DB.TRANSLATE_map[split[0]] : "UNKNOWN";
            string mystery_time = ParseTimePlayed(int.Parse(split[1]));

            if (split[0] == "cutscene_intro")
                _text.text = DB.TRANSLATE_map[split[0]] + System.Environment.NewLine + "<sprite=15>";
            else
                _text.text = mystery_map_name + "\n<#7bb4c8>" + mystery_time + "</color>";


            // Needs at least 279 fields and a field 278 of three or more characters; a '1' at its
            // third character swaps in sprite 72.
            cleared_save_file = (split[278][2] == '1');      //this is pretty janky, but the save file has this info
            if (cleared_save_file)
                _box_sprite.sprite = PT2.sprite_lib.hud_sprites[72];
        }
    }

    /// <summary>
    /// Lays buttons on a grid 6 units per column and 2.25 per row, for example (1, 3) gives x =
    /// -16.688 - 2.25 + 6 = -12.938 and y = 9.188 - 6.75 = 2.438.
    /// </summary>
    public Vector3 _SetButtonPos(float column, float row)
    {
        return new Vector3(_ANCHOR.x - 2.25f + (column * 6), _ANCHOR.y - 2.25f * row, 0);
    }

    /// <summary>
    /// Meant to be called every frame, since each call moves alpha by at most 2 per second, so
    /// going from 0.25 to 1 takes 0.375 seconds.
    /// </summary>
    public void Highlight(bool increase)
    {
        if (increase)
            _alpha = Mathf.MoveTowards(_alpha, 1, 2 * Time.deltaTime);
        else
            _alpha = Mathf.MoveTowards(_alpha, 0.25f, 2 * Time.deltaTime);

        _text.alpha = _alpha;
        // Maps alpha 0.25 to 1 onto 0 to 1 for the colour blend, so 0.625 gives 0.5; after
        // Disappear alpha is 0, the result is negative and is clamped to 0.
        float box_sin = (_alpha - 0.25f) / 0.75f;
        if (box_sin < 0)
            box_sin = 0;
        _box_sprite.color = Color.Lerp(_unselected_color, Color.white, box_sin);
    }

    public void Disappear(bool instantly)
    {
        if (instantly)
        {
            _box_sprite.color = Color.clear;
            _text.alpha = 0;
        }
        else
            LeanTween.value(gameObject, _TweenDisappear, _text.alpha, 0, 0.25f).setEase(LeanTweenType.easeOutQuad).setUseEstimatedTime(true);

        // Set at once even while the fade still runs, so a later Highlight starts from zero.
        _alpha = 0.0f;
    }

    /// <summary>
    /// Uses the same two sprites Init chooses for a row box and for a cleared save.
    /// </summary>
    public void SwapBoxSprite(bool is_golden)
    {
        cleared_save_file = is_golden;
        _box_sprite.sprite = PT2.sprite_lib.hud_sprites[is_golden ? 72 : 67];
    }


    void _TweenDisappear(float time_in_tween)
    {
        // Writes white with the tweened alpha, not the unselected colour.
        _box_sprite.color = new Color(1, 1, 1, time_in_tween);
        _text.alpha = time_in_tween;
    }

    public void AnimateSwapText(string new_text)
    {
        // Kept in a field because _TweenSwapText runs later as the completion callback; a second
        // call before then replaces it.
        _replacement_text = new_text;

        PT2.juicer.J_RotateSineWobble(_box_sprite.transform, 1, 5, 2, true, LeanTweenType.easeOutQuad, null);
        // Hides letters over 0.5 seconds, swaps the text, then reveals it again after a 0.25
        // second delay.
        LeanTween.value(gameObject, _TweenVisibleLetters, 1.0f, 0, 0.5f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(_TweenSwapText);
    }
    void _TweenVisibleLetters(float tween_val)
    {
        // Rounds up so that any value above zero keeps at least one letter visible, for example
        // 0.3 of 20 characters shows 6.
        _text.maxVisibleCharacters = (int)Mathf.Ceil(tween_val * _text.textInfo.characterCount);
    }
    void _TweenSwapText()
    {
        _text.text = _replacement_text;
        LeanTween.value(gameObject, _TweenVisibleLetters, 0, 1.0f, 0.5f).setEase(LeanTweenType.easeInOutQuad).setDelay(0.25f);
    }

    //HOURS:MINUTES:SECONDS  (i.e. OSTOWN)  04:42:38
    //MINUTES:SECONDS       (i.e. Backlot)  04:52
    public static string ParseTimePlayed(int num_secs, bool use_short_format = false)
    {
        // A zero total uses literal zeros, so the format string receives no padded text.
        if (num_secs == 0)
        {
            if (use_short_format && num_secs < 3600)
                return string.Format(DB.TRANSLATE_map["OP_SAVE_FILE_TIME_SHORT"], 0, 0);
            return string.Format(DB.TRANSLATE_map["OP_SAVE_FILE_TIME"], 0, 0, 0);
        }

        // For example 16958 seconds gives 4 hours, 42 minutes and 38 seconds.
        int num_hours = num_secs / 3600;
        int num_mins = (num_secs % 3600) / 60;
        int num_sex = num_secs % 60;

        // The short format is used only below one hour, for example 292 seconds gives minutes "04"
        // and seconds "52".
        if (use_short_format && num_secs < 3600)
            return string.Format(DB.TRANSLATE_map["OP_SAVE_FILE_TIME_SHORT"], num_mins.ToString("00"), num_sex.ToString("00"));
        return string.Format(DB.TRANSLATE_map["OP_SAVE_FILE_TIME"], num_hours, num_mins.ToString("00"), num_sex.ToString("00"));
    }
}
