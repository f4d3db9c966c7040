/*
 * Builds and plays an animated end-credits sequence from rows of a CSV file. Each row has "left",
 * "mid" and "right" cells. A row whose left cell starts with "TITLE" opens a page: it gives the
 * title, the slide layout and any extra display time. The rows after it become the page's column
 * text, or four captioned pictures. Initialize must run first. An "auto_play" message then lets
 * Update alternate between building a page, holding it on screen, and animating it out. Every
 * layout shares the same five text meshes and four child sprites, which are reset before each
 * page.
 */
using System;
using System.Text;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class EndCreditsLogic : MonoBehaviour, IMessageInterface
{
    /// <summary>
    /// Paired start and end positions for the tweens, local to the parent set in Initialize. For
    /// example, the title slides down from y 15 to y 11, and the triple-column left text moves 20
    /// units right, from x -40.25 to -20.25.
    /// </summary>
    private Vector3 _TITLE_START_POS = new Vector3(-15.35f, 15f, 0f);
    private Vector3 _TITLE_END_POS = new Vector3(-15.35f, 11f, 0f);
    private Vector3 _MIDDLE_START_POS = new Vector3(-15.35f, -15f, 0f);
    private Vector3 _MIDDLE_START_LEFT_POS = new Vector3(-55.35f, 9.5f, 0f);
    private Vector3 _MIDDLE_START_RIGHT_POS = new Vector3(25.35f, 9.5f, 0f);
    private Vector3 _MIDDLE_END_POS = new Vector3(-15.35f, 8.5f, 0f);
    private Vector3 _TRIPLE_COL_R_STRT_POS = new Vector3(9.5f, 9.5f, 0f);
    private Vector3 _TRIPLE_COL_R_END_POS = new Vector3(-10.5f, 9.5f, 0f);
    private Vector3 _TRIPLE_COL_L_STRT_POS = new Vector3(-40.25f, 9.5f, 0f);
    private Vector3 _TRIPLE_COL_L_END_POS = new Vector3(-20.25f, 9.5f, 0f);
    private Vector3 _TRIPLE_COL_M_END_POS = new Vector3(-15.35f, 9.5f, 0f);
    private Vector3 _MIDDLE_MASH_START_LEFT = new Vector3(-55.35f, 10.5f, 0f);
    private Vector3 _MIDDLE_MASH_START_RIGHT = new Vector3(25.35f, 10.5f, 0f);
    private Vector3 _MIDDLE_MASH_L_END_POS = new Vector3(-31.5f, 10.5f, 0f);
    private Vector3 _MIDDLE_MASH_R_END_POS = new Vector3(.5f, 10.5f, 0f);
    /// <summary>
    /// Final text anchors for the four picture slots. They alternate left and right and step down
    /// 4.5 units each.
    /// </summary>
    private Vector3 _PICTURE_POS_1 = new Vector3(-24.5f, 6f, 0f);
    private Vector3 _PICTURE_POS_2 = new Vector3(-5f, 1.5f, 0f);
    private Vector3 _PICTURE_POS_3 = new Vector3(-24.5f, -3f, 0f);
    private Vector3 _PICTURE_POS_4 = new Vector3(-5f, -7.5f, 0f);

    /// <summary>
    /// Sprite local position used as the base for pic_offset. It is captured from the first sprite
    /// while still zero.
    /// </summary>
    private Vector3 _DEFAULT_SPRITE_LOC_POS = Vector3.zero;

    public TextMeshPro text_title;
    public TextMeshPro text1;
    public TextMeshPro text2;
    public TextMeshPro text3;
    public TextMeshPro text4;

    private SpriteRenderer _sprite1;
    private SpriteRenderer _sprite2;
    private SpriteRenderer _sprite3;
    private SpriteRenderer _sprite4;

    /// <summary>
    /// The parsed rows. _data_curr_index points at the TITLE row of the page being built.
    /// </summary>
    private List<Dictionary<string, string>> data;
    private int _data_curr_index;
    /// <summary>
    /// Raw title of the current page, before "***" is turned into line breaks.
    /// </summary>
    private string _previous_title;
    /// <summary>
    /// When true, the title is not reset, faded or moved, so a title shared by consecutive pages
    /// stays on screen.
    /// </summary>
    private bool _keep_title;

    public Sprite[] enemy_sprites;

    /// <summary>
    /// Two-phase timer for Update. True means the page is animating out and the next one is due;
    /// false means a page is being held.
    /// </summary>
    private bool _transitioning_slides;
    private float _wait_time;
    float _NEXT_SLIDE_TIME;

    public void Initialize()
    {
        // Each row becomes a dictionary keyed by column name. All later code reads the "left",
        // "mid" and "right" keys.
        data = CSVReader.Read("Data/Phoenotopia 2 - Spread Sheets - End Credits File");
        _data_curr_index = 0;
        _keep_title = false;
        _previous_title = "AlexSample";
        // Every localPosition below is relative to PT2.gui_camera's transform.
        transform.parent = PT2.gui_camera.transform;
        transform.localPosition = new Vector3(0f, 0f, 5f);

        // Get references.
        _sprite1 = text1.GetComponentInChildren< SpriteRenderer >();
        _sprite2 = text2.GetComponentInChildren< SpriteRenderer >();
        _sprite3 = text3.GetComponentInChildren< SpriteRenderer >();
        _sprite4 = text4.GetComponentInChildren< SpriteRenderer >();
        // The zero check means a second Initialize on the same instance keeps the first captured
        // value, not a position that pic_offset has since moved.
        if (_DEFAULT_SPRITE_LOC_POS == Vector3.zero)
        {
            _DEFAULT_SPRITE_LOC_POS = _sprite1.transform.localPosition;
        }

        _ResetTextPositions(SLIDE_TYPE.TRIPLE_COLUMN);

        // Update stays off until the "auto_play" message. With _transitioning_slides true and a
        // wait of 0, the first enabled frame builds page one.
        enabled = false;
        _wait_time = 0f;
        _transitioning_slides = true;
    }

    /// <summary>
    /// Puts the text meshes at their off-screen start positions and makes everything transparent,
    /// so _AnimateTextIn can slide and fade them in. text2 and text4 are not moved for splice or
    /// mash layouts, because those layouts leave them empty.
    /// </summary>
    void _ResetTextPositions(SLIDE_TYPE slide_type)
    {
        // Everything is animated in anyway later.
        _TweenTextAlphas(0f);

        // Always null out the sprite renderers.
        _sprite1.sprite = PT2.sprite_lib.all_item_sprites[0];
        _sprite2.sprite = PT2.sprite_lib.all_item_sprites[0];
        _sprite3.sprite = PT2.sprite_lib.all_item_sprites[0];
        _sprite4.sprite = PT2.sprite_lib.all_item_sprites[0];

        if (slide_type == SLIDE_TYPE.TRIPLE_COLUMN)
        {
            if (!_keep_title)
            {
                text_title.transform.localPosition = _TITLE_START_POS;
            }

            text1.transform.localPosition = _TRIPLE_COL_L_STRT_POS;
            text2.transform.localPosition = _MIDDLE_START_POS;
            text3.transform.localPosition = _TRIPLE_COL_R_STRT_POS;
        }
        else if (slide_type == SLIDE_TYPE.LEFT_RIGHT_SPLICE)
        {
            if (!_keep_title)
            {
                text_title.transform.localPosition = _TITLE_START_POS;
            }

            text1.transform.localPosition = _MIDDLE_START_LEFT_POS;
            text3.transform.localPosition = _MIDDLE_START_RIGHT_POS;
        }
        else if (slide_type == SLIDE_TYPE.MIDDLE_MASH)
        {
            if (!_keep_title)
            {
                text_title.transform.localPosition = _TITLE_START_POS;
            }

            text1.transform.localPosition = _MIDDLE_MASH_START_LEFT;
            text3.transform.localPosition = _MIDDLE_MASH_START_RIGHT;
        }
        else if (slide_type == SLIDE_TYPE.PICTURES)
        {
            // Do nothing - this is taken care of elsewhere with no tweening.
        }
    }

    public void InformEvent(int event_id)
    {
        // Plays the same sound whatever event_id is.
        PT2.sound_g.PlayCommonSfx(150, transform.position);
    }

    public void InformStringEvent(string message)
    {
        if (message == "auto_play")
        {
            enabled = true;
        }
        if (message == "start")
        {
            _ConstructNextCreditsPage();
        }
        if (message == "out")
        {
            _AnimateTextOut();
        }
    }

    /// <summary>
    /// Reads the TITLE row at _data_curr_index. The title is the text after the first ':', and the
    /// slide type is the first comma-separated item of the mid cell. The chosen parser then
    /// advances _data_curr_index to the next page.
    /// </summary>
    public void _ConstructNextCreditsPage()
    {
        Dictionary< string, string > current_page = data[_data_curr_index];
        string[] title_str = current_page[ "left" ].Split(':');
        text_title.text = "<#ffff00>" + title_str[1].Replace("***", "\n") + "</color>";
        _previous_title = title_str[1];
        string[] slide_type_and_args = current_page[ "mid" ].Split(',');
        string slide_type = slide_type_and_args[0];
        string additional_delay = current_page["right"];
        // Hold time is 3.5 seconds plus the right cell. For example, "1.5" keeps the page up for 5
        // seconds before the out animation.
        _NEXT_SLIDE_TIME = 3.5f + (string.IsNullOrEmpty(additional_delay) ? 0f : float.Parse(additional_delay));

        if (slide_type == "triple_column")
        {
            _ParseTripleColumn();
        }
        else if (slide_type == "left_right_splice")
        {
            _ParseLeftRightSplice();
        }
        else if (slide_type == "pictures")
        {
            _ParsePictures();
        }
        else if (slide_type == "middle_mash")
        {
            _ParseMiddleMash();
        }
        else if (slide_type == "END_FILE")
        {
            // END_FILE finishes the sequence: it saves, starts the end-art command, stops this
            // object's tweens and recycles the object.
            PT2.save_file.EndGameSave();
            PT2.director.StartCommand(DB.GetLine("SHOW_END_ARTS"));
            LeanTween.cancel(gameObject);
            gameObject.Recycle();
        }
        else
        {
            // Any other slide name stops the credits with an exception.
            throw new System.Exception("Unrecognized SLIDE type : " + slide_type);
        }
    }

    /// <summary>
    /// Each layout moves its meshes to their end positions over 1 second with an ease-out. Alpha
    /// fades in over 0.5 seconds, and _SetKeepTitleVar runs when the fade finishes.
    /// </summary>
    void _AnimateTextIn(SLIDE_TYPE slide_type)
    {
        if (slide_type == SLIDE_TYPE.TRIPLE_COLUMN)
        {
            if (!_keep_title)
            {
                LeanTween.moveLocal(text_title.gameObject,_TITLE_END_POS,1f).setEase(LeanTweenType.easeOutExpo);
            }

            LeanTween.moveLocal(text1.gameObject,_TRIPLE_COL_L_END_POS,1f).setEase(LeanTweenType.easeOutExpo);
            LeanTween.moveLocal(text2.gameObject,_TRIPLE_COL_M_END_POS,1f).setEase(LeanTweenType.easeOutExpo);
            LeanTween.moveLocal(text3.gameObject,_TRIPLE_COL_R_END_POS,1f).setEase(LeanTweenType.easeOutExpo);
            LeanTween.value(gameObject,_TweenTextAlphas,0f,1f,0.5f).setOnComplete(_SetKeepTitleVar);
        }
        else if (slide_type == SLIDE_TYPE.LEFT_RIGHT_SPLICE)
        {
            if (!_keep_title)
            {
                LeanTween.moveLocal(text_title.gameObject,_TITLE_END_POS,1f).setEase(LeanTweenType.easeOutExpo);
            }

            // Both columns end at the same centred point. Each row adds a line to both, so
            // left-only and right-only rows interleave into one column.
            LeanTween.moveLocal(text1.gameObject,_MIDDLE_END_POS,1f).setEase(LeanTweenType.easeOutExpo);
            LeanTween.moveLocal(text3.gameObject,_MIDDLE_END_POS,1f).setEase(LeanTweenType.easeOutExpo);
            LeanTween.value(gameObject,_TweenTextAlphas,0f,1f,0.5f).setOnComplete(_SetKeepTitleVar);
        }
        else if (slide_type == SLIDE_TYPE.MIDDLE_MASH)
        {
            if (!_keep_title)
            {
                LeanTween.moveLocal(text_title.gameObject,_TITLE_END_POS,1f).setEase(LeanTweenType.easeOutExpo);
            }

            // text1 is right-aligned and text3 left-aligned, so the two columns meet near the
            // centre.
            LeanTween.moveLocal(text1.gameObject,_MIDDLE_MASH_L_END_POS,1f).setEase(LeanTweenType.easeOutExpo);
            LeanTween.moveLocal(text3.gameObject,_MIDDLE_MASH_R_END_POS,1f).setEase(LeanTweenType.easeOutExpo);
            LeanTween.value(gameObject,_TweenTextAlphas,0f,1f,0.5f).setOnComplete(_SetKeepTitleVar);
        }
        else if (slide_type == SLIDE_TYPE.PICTURES)
        {
            if (!_keep_title)
            {
                LeanTween.moveLocal(text_title.gameObject,_TITLE_END_POS,1f).setEase(LeanTweenType.easeOutExpo);
            }

            LeanTween.value(gameObject,_TweenTextAlphas,0f,1f,0.5f).setOnComplete(_SetKeepTitleVar);
        }
    }

    /// <summary>
    /// Runs after the parser has moved _data_curr_index to the next TITLE row, so it compares the
    /// next page's title with the current one. For example, two pages both titled "Music" set it
    /// true, and the next out and in animations leave the title in place.
    /// </summary>
    void _SetKeepTitleVar()
    {
        Dictionary< string, string > current_page = data[_data_curr_index];
        string[] title_str = current_page[ "left" ].Split(':');
        _keep_title = _previous_title.Equals(title_str[1]);
    }

    /// <summary>
    /// Every visible mesh rises 20 units over 0.75 seconds while alpha fades over 0.65 seconds.
    /// Update waits 0.76 seconds before building the next page.
    /// </summary>
    void _AnimateTextOut()
    {
        Vector3 offset = new Vector3(0f,20f,0f);
        if (!_keep_title)
        {
            LeanTween.moveLocal(text_title.gameObject,text_title.transform.localPosition + offset,0.75f).setEase(LeanTweenType.easeInExpo);
        }
        
        LeanTween.moveLocal(text1.gameObject,text1.transform.localPosition + offset,0.75f).setEase(LeanTweenType.easeInExpo);
        LeanTween.moveLocal(text2.gameObject,text2.transform.localPosition + offset,0.75f).setEase(LeanTweenType.easeInExpo);
        LeanTween.moveLocal(text3.gameObject,text3.transform.localPosition + offset,0.75f).setEase(LeanTweenType.easeInExpo);
        LeanTween.moveLocal(text4.gameObject,text4.transform.localPosition + offset,0.75f).setEase(LeanTweenType.easeInExpo);
        LeanTween.value(gameObject,_TweenTextAlphas,1f,0f,0.65f);
    }

    /// <summary>
    /// Called every frame by the LeanTween value tweens with 0 to 1, and directly with 0 on reset.
    /// Sprite alpha is changed while red, green and blue are kept, so per-picture tints survive the
    /// fade.
    /// </summary>
    void _TweenTextAlphas(float percent)
    {
        if (!_keep_title)
        {
            text_title.alpha = percent;
        }
        text1.alpha = percent;
        text2.alpha = percent;
        text3.alpha = percent;
        text4.alpha = percent;

        Color c = new Color(1f,1f,1f,percent);
        _sprite1.color = new Color(_sprite1.color.r,_sprite1.color.g,_sprite1.color.b,percent);
        _sprite2.color = new Color(_sprite2.color.r,_sprite2.color.g,_sprite2.color.b,percent);
        _sprite3.color = new Color(_sprite3.color.r,_sprite3.color.g,_sprite3.color.b,percent);
        _sprite4.color = new Color(_sprite4.color.r,_sprite4.color.g,_sprite4.color.b,percent);
    }

    void _ParseTripleColumn()
    {
        _ResetTextPositions(SLIDE_TYPE.TRIPLE_COLUMN);

        StringBuilder left_section = new StringBuilder();
        StringBuilder mid_section = new StringBuilder();
        StringBuilder right_section = new StringBuilder();
        // Collects rows until the next TITLE row and leaves _data_curr_index there. Every row adds
        // a newline to each column, even when the cell is empty, so the three columns stay
        // line-aligned. For example, rows ("Art","","") and ("","Sketches","") give left "Art\n\n"
        // and mid "\nSketches\n".
        for (int x = _data_curr_index + 1; x < data.Count; x++)
        {
            Dictionary< string, string > current_page = data[ x ];
            string data_left = current_page[ "left" ];
            if (!string.IsNullOrEmpty(data_left))
            {
                if (data_left.StartsWith("TITLE"))
                {
                    _data_curr_index = x;
                    break;
                }
                else
                {
                    left_section.Append(data_left);
                }
            }
            left_section.Append("\n");

            string data_mid = current_page[ "mid" ];
            if (!string.IsNullOrEmpty(data_mid))
            {
                mid_section.Append(data_mid);
            }
            mid_section.Append("\n");

            string data_right = current_page[ "right" ];
            if (!string.IsNullOrEmpty(data_right))
            {
                right_section.Append(data_right);
            }
            right_section.Append("\n");
        }
        text1.alignment = TextAlignmentOptions.TopLeft;
        text2.alignment = TextAlignmentOptions.Top;
        text3.alignment = TextAlignmentOptions.TopRight;
        text1.text = left_section.ToString();
        text2.text = mid_section.ToString();
        text3.text = right_section.ToString();
        text4.text = string.Empty;
        _AnimateTextIn(SLIDE_TYPE.TRIPLE_COLUMN);
    }

    void _ParseMiddleMash()
    {
        _ResetTextPositions(SLIDE_TYPE.MIDDLE_MASH);

        StringBuilder left_section = new StringBuilder();
        StringBuilder right_section = new StringBuilder();
        // Same row walk as the triple column, but the mid cell is ignored.
        for (int x = _data_curr_index + 1; x < data.Count; x++)
        {
            Dictionary< string, string > current_page = data[ x ];
            string data_left = current_page[ "left" ];
            if (!string.IsNullOrEmpty(data_left))
            {
                if (data_left.StartsWith("TITLE"))
                {
                    _data_curr_index = x;
                    break;
                }
                else
                {
                    left_section.Append(data_left);
                }
            }
            left_section.Append("\n");

            string data_right = current_page[ "right" ];
            if (!string.IsNullOrEmpty(data_right))
            {
                right_section.Append(data_right);
            }
            right_section.Append("\n");
        }
        text1.alignment = TextAlignmentOptions.TopRight;
        text3.alignment = TextAlignmentOptions.TopLeft;
        text1.text = left_section.ToString();
        text2.text = string.Empty;
        text3.text = right_section.ToString();
        text4.text = string.Empty;
        _AnimateTextIn(SLIDE_TYPE.MIDDLE_MASH);
    }

    /// <summary>
    /// Reads exactly the four rows after the TITLE row. The left cell is a sprite index, the mid
    /// cell a caption and the right cell comma-separated options. An empty left cell clears that
    /// slot.
    /// </summary>
    void _ParsePictures()
    {
        for (int x = 1; x < 5; x++)
        {
            Dictionary< string, string > current_page = data[ _data_curr_index + x ];
            string data_left = current_page[ "left" ];
            bool forcibly_null = false;
            if (string.IsNullOrEmpty(data_left))
            {
                forcibly_null = true;
            }
            string data_mid = current_page[ "mid" ];

            // Only the fourth caption is treated as a format string. If it holds '{', the score is
            // inserted and the flyer animation starts.
            if (x == 4)
            {
                if (data_mid.IndexOf('{') != -1)
                {
                    PT2.save_file.CalculateTotalCompletion();
                    data_mid = _FormatText(data_mid);

                    _AnimateGale();
                }
            }

            string[] extra_args = current_page[ "right" ].Split(',');
            if (x == 1)
            {
                _SetPictureAttributes(forcibly_null, _PICTURE_POS_1, -20f, _sprite1, text1, data_left, data_mid, extra_args, 0f);
            }
            else if (x == 2)
            {
                // Slots alternate a -20 and +20 starting x offset. Their tween lengths are 1.0,
                // 1.1, 1.2 and 1.3 seconds, so the captions arrive one after another.
                _SetPictureAttributes(forcibly_null, _PICTURE_POS_2, 20f, _sprite2, text2, data_left, data_mid, extra_args, 0.1f);
            }
            else if (x == 3)
            {
                _SetPictureAttributes(forcibly_null, _PICTURE_POS_3, -20f, _sprite3, text3, data_left, data_mid, extra_args, 0.2f);
            }
            else
            {
                _SetPictureAttributes(forcibly_null, _PICTURE_POS_4, 20f, _sprite4, text4, data_left, data_mid, extra_args, 0.3f);
            }
        }
        _AnimateTextIn(SLIDE_TYPE.PICTURES);
        // Skips the TITLE row plus the four picture rows, landing on the next page's TITLE row.
        _data_curr_index += 5;
    }

    void _SetPictureAttributes(bool null_everything, Vector3 tween_end_pos, float initial_text_offset_x, SpriteRenderer sprite, TextMeshPro text_mesh, string sprite_index_string, string text_to_display, string[] extra_args, float anim_time_offset)
    {
        if (null_everything)
        {
            sprite.sprite = PT2.sprite_lib.all_item_sprites[0];
            text_mesh.text = string.Empty;
            return;
        }

        // The left cell must parse as an integer index into enemy_sprites.
        int sprite_index = int.Parse(sprite_index_string);
        sprite.sprite = enemy_sprites[sprite_index];
        // For this one sprite index, the tint depends on a save flag: white when it is set, black
        // otherwise.
        if (sprite_index == 52)
        {
            sprite.color = PT2.save_file.GetBoolByName("PHALANX_2") ? Color.white : Color.black;
        }
        else
        {
            sprite.color = Color.white;
        }
        text_mesh.alignment = TextAlignmentOptions.Top;
        text_mesh.text = text_to_display.Replace("***", "\n");
        
        // Scale, position and rotation are reset before the options, because options change the
        // sprite's transform directly.
        sprite.transform.localScale = Vector3.one;
        sprite.transform.localPosition = _DEFAULT_SPRITE_LOC_POS;
        sprite.transform.localEulerAngles = Vector3.zero;
        float text_local_pos_offset_x = 0f;
        float text_local_pos_offset_y = 0f;
        // Options are read left to right, and some consume the items after them. Examples are
        // "flipped", "scale,2", "angle,45", "pic_offset,1,-2", "offset,0,3" and "color,<hex>". For
        // example, "flipped,scale,1.5" gives a local scale of (-1.5, 1.5, 1.5). Any unknown word
        // throws.
        for (int n = 0; n < extra_args.Length; n++)
        {
            if (string.IsNullOrEmpty(extra_args[n]))
            {
                continue;
            }
            else if (extra_args[n] == "flipped")
            {
                sprite.transform.localScale = new Vector3(-sprite.transform.localScale.x, sprite.transform.localScale.y, 1f);
            }
            else if (extra_args[n] == "scale")
            {
                n++;
                sprite.transform.localScale *=  float.Parse(extra_args[n]);
            }
            else if (extra_args[n] == "angle")
            {
                n++;
                sprite.transform.localEulerAngles = new Vector3(0f, 0f, float.Parse(extra_args[n]));
            }
            else if (extra_args[n] == "pic_offset")
            {
                float xx = float.Parse(extra_args[n+1]);
                float yy = float.Parse(extra_args[n+2]);
                sprite.transform.localPosition = new Vector3(_DEFAULT_SPRITE_LOC_POS.x + xx, _DEFAULT_SPRITE_LOC_POS.y + yy, 0f);
                n += 2;
            }
            else if (extra_args[n] == "offset")
            {
                text_local_pos_offset_x = float.Parse(extra_args[n+1]);
                text_local_pos_offset_y = float.Parse(extra_args[n+2]);
                n += 2;
            }
            else if (extra_args[n] == "color")
            {
                sprite.color = GL.C_HexToColor(extra_args[n+1], 255);
                n++;
            }
            else
            {
                throw new Exception("Unrecognized argument requested of PICTURE type slide : " + extra_args[n]);
            }
        }
        // Alpha is zeroed after any tint, so the shared fade-in brings the sprite up from
        // invisible.
        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0f);

        // The text starts 20 units to the side of its slot, plus any offset, and slides to the
        // slot. For example, slot 2 with no offset moves from (15, 1.5) to (-5, 1.5).
        text_mesh.transform.localPosition = new Vector3(tween_end_pos.x + initial_text_offset_x + text_local_pos_offset_x, tween_end_pos.y + text_local_pos_offset_y, 0f);
        LeanTween.moveLocal(text_mesh.gameObject,new Vector3(tween_end_pos.x + text_local_pos_offset_x,tween_end_pos.y + text_local_pos_offset_y,0f), 1f + anim_time_offset).setEase(LeanTweenType.easeOutExpo);
    }

    void _ParseLeftRightSplice()
    {
        _ResetTextPositions(SLIDE_TYPE.LEFT_RIGHT_SPLICE);

        StringBuilder left_section = new StringBuilder();
        StringBuilder right_section = new StringBuilder();
        for (int x = _data_curr_index + 1; x < data.Count; x++)
        {
            Dictionary< string, string > current_page = data[ x ];
            string data_left = current_page[ "left" ];
            if (!string.IsNullOrEmpty(data_left))
            {
                if (data_left.StartsWith("TITLE"))
                {
                    _data_curr_index = x;
                    break;
                }
                else
                {
                    left_section.Append(data_left);
                }
            }
            left_section.Append("\n");

            string data_right = current_page[ "right" ];
            if (!string.IsNullOrEmpty(data_right))
            {
                right_section.Append(data_right);
            }
            right_section.Append("\n");
        }
        text1.alignment = text3.alignment = TextAlignmentOptions.Top;
        text1.text = left_section.ToString();
        text2.text = string.Empty;
        text3.text = right_section.ToString();
        text4.text = string.Empty;
        _AnimateTextIn(SLIDE_TYPE.LEFT_RIGHT_SPLICE);
    }
    
    private enum SLIDE_TYPE : int
    {
        LEFT_RIGHT_SPLICE = 0,
        TRIPLE_COLUMN     = 1,
        MIDDLE_MASH       = 2,
        PICTURES          = 3,
    }

    string _FormatText(string text_to_format)
    {
        // The score is shown in three ways. At 100 or more it is a green "100" and fireworks are
        // queued. At 0 it is a red "00". Otherwise it is two digits, so 7 becomes "07".
        int permanent_score = PT2.save_file.GetInt(24);
        string coorded_score;
        if (permanent_score >= 100) 
        {  
            coorded_score = "<#00ff00>100</color>";

            // Firework FX!
            PT2.GIS_ProcessInstructions("DELAY,1.5|uncommon_sfx,art_unlocked|DELAY,3.5|c_part,SPARK_RAYS,pos$tmx(138/3),intensity$2,color$ffff00|c_part,P1_CLOUD,pos$tmx(138/3),intensity$1,deviation$vec3(1/1/1),color$ffffff|uncommon_sfx,fire_fish_burst,pitch$1.2", Vector3.one);
            PT2.GIS_ProcessInstructions("DELAY,4.25|c_part,SPARK_RAYS,pos$tmx(155/5),intensity$2,color$ffff00|c_part,P1_CLOUD,pos$tmx(155/5),intensity$1,deviation$vec3(1/1/1),color$ffffff|uncommon_sfx,fire_fish_burst,pitch$1.1", Vector3.one);
            PT2.GIS_ProcessInstructions("DELAY,4.75|c_part,SPARK_RAYS,pos$tmx(135/11),intensity$2,color$ffff00|c_part,P1_CLOUD,pos$tmx(135/11),intensity$1,deviation$vec3(1/1/1),color$ffffff|uncommon_sfx,fire_fish_burst,pitch$1.3", Vector3.one);
            PT2.GIS_ProcessInstructions("DELAY,5.15|c_part,SPARK_RAYS,pos$tmx(153/13),intensity$2,color$ffff00|c_part,P1_CLOUD,pos$tmx(153/11),intensity$1,deviation$vec3(1/1/1),color$ffffff|uncommon_sfx,fire_fish_burst,pitch$1.2", Vector3.one);
        }
        else if (permanent_score == 0)
        {
            coorded_score = "<#ff0000>00</color>";
        }
        else
        {
            coorded_score = permanent_score.ToString("00");
        }

        // We only have one format argument, the score graphic.
        return string.Format(text_to_format, coorded_score);
    }

    void _AnimateGale()
    {
        // The volume call runs before the lookups, so it happens even when the flyer is missing.
        PT2.sound_g.AdjustMusicVolume(null, 0f, 0.5f, false, true);
        if (!PT2.director.name_transform_map.ContainsKey("gail_flyer2"))
        {
            return;
        }
        Transform gale_flyer = PT2.director.name_transform_map["gail_flyer2"];
        AnimatedTileLogic gale_anim = gale_flyer.GetComponent<AnimatedTileLogic>();
        if (gale_anim == null)
        {
            return;
        }

        // The flyer is placed at world position (165, 122), given a floating effect, and eased
        // left to x 145 over 3 seconds.
        gale_flyer.position = new Vector3(165f,122f,0f);
        gale_anim.ApplyAdditionalEffects("float,-0.25,0.25,2");

        LeanTween.moveX(gale_flyer.gameObject,145f,3f).setEase(LeanTweenType.easeOutExpo);
    }

    void Update()
    {
        // The wait counts down every frame in both phases. Building a page starts its hold time;
        // animating out starts a 0.76-second gap before the next page.
        _wait_time -= Time.deltaTime;
        if (_transitioning_slides)
        {
            if (_wait_time <= 0f)
            {
                _ConstructNextCreditsPage();
                _transitioning_slides = false;
                _wait_time = _NEXT_SLIDE_TIME;
            }
        }
        else
        {
            if (_wait_time <= 0f)
            {
                _AnimateTextOut();
                _transitioning_slides = true;
                _wait_time = 0.65f + 0.11f;
            }
        }
    }
}
