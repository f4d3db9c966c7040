/*
 * Drives one on-screen speech bubble from setup to hiding. SetAppearance picks the per-stage
 * callbacks for a profile, SetOwnerAndPosition places the bubble, and SetAttributes turns inline
 * <*...> commands into a queue keyed by visible-character index. Fire then starts the enter tween.
 * Update runs a stage machine (ENTERING, DISPLAYING, AWAITING_GO, EXITING) that reveals characters
 * on a timer, plays voice blips, applies each queued command when the reveal reaches its index,
 * and animates the bubble and tail, while FixedUpdate keeps the bubble inside the screen or above
 * its owner. Exit tweens out and resets size and ideal position so the same component can be
 * reused.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[DisallowMultipleComponent]
public class DialoguerLogic : MonoBehaviour
{
    public TextMeshProUGUI text_mesh_pro;
    public RectTransform text_transform;
    /// <summary>
    /// Moved, scaled, resized and rotated throughout; its position is compared with Screen.width
    /// and Screen.height, so it is treated as screen pixels.
    /// </summary>
    public RectTransform text_bubble;
    /// <summary>
    /// Rotated each displaying frame to aim at the owner, with its length taken from the
    /// bubble-to-owner distance.
    /// </summary>
    public RectTransform text_tail;

    private Image _text_bubble_img;
    private Image _text_tail_img;
    /// <summary>
    /// Parsed in Start from the game object's name.
    /// </summary>
    private int _dialoguer_index;
    /// <summary>
    /// Null means no speaker: _PointTailTowardsSpeaker returns early, Exit does not move toward
    /// anything, and mouth animation is skipped.
    /// </summary>
    public Transform owner_transform;    

    /// <summary>
    /// Start and end screen positions for the exit tween; they are equal when there is no owner, so
    /// the bubble only shrinks in place.
    /// </summary>
    private Vector3 _from_pos_lerp;
    private Vector3 _goal_pos_lerp;
    /// <summary>
    /// Current haughty tilt in degrees, eased back and forth between about -1 and 1 by
    /// _RotateTextBubbleHaughty.
    /// </summary>
    private float _rotate_box_offset;
    /// <summary>
    /// Shake state: the int cycles 0 to 5 to choose the offset, and the float is the shake
    /// amplitude in pixels.
    /// </summary>
    private int _helper_int;
    private float _helper_float;

    /// <summary>
    /// Bubble position clamped to the screen limits; the shake tween offsets from it, and the
    /// exit-complete step sets it to a fixed value.
    /// </summary>
    private Vector3 _ideal_bubble_position;

    // Regex stuff
    private const string HTML_TAGS_PATTERN = @"<(?!sprite)[^\*]*?>";
    /// <summary>
    /// Matches &lt;*...&gt; commands and also &lt;sprite...&gt; tags so sprites can be counted in
    /// the index math. Removal uses the _ORIG pattern, which only matches &lt;*...&gt;, so sprite
    /// and other markup stay in the rendered text.
    /// </summary>
    private const string FLOW_CONTROL_PATTERN = @"<((\*(.+?))|(sprite.+?))>";
    private const string FLOW_CONTROL_PATTERN_ORIG = @"<\*(.*?)>";
    /// <summary>
    /// Static, so all instances share them; whichever instance runs Start first builds them.
    /// </summary>
    public static Regex _regex_remove_html_tags;
    public static Regex _regex_remove_control_tags;
    /// <summary>
    /// While true, _RevealCharacters shows characters without waiting until a name_ed command
    /// clears it.
    /// </summary>
    private bool _revealing_name;

    public bool performing_bg_talk; // For performing a background_talk talk exchange:
                                    // This tells logic to continue to update the dialoger's position when it gameobject
                                    // walks around in the scene.
                                    // Defaults false. Set to true if you do a background_talk profile speech.

    #region DialoguerLogicEnums
    public enum STAGE { NONE, ENTERING, DISPLAYING, AWAITING_GO, EXITING };
    #endregion

    #region DialoguerLogicVariablesTimers
    /// <summary>
    /// Seconds per revealed character (0.033334 is about 30 per second). The reveal time
    /// accumulates frame time, and pause commands set it negative so the next character waits that
    /// much longer.
    /// </summary>
    float _char_reveal_interval;
    float _char_reveal_time;
    /// <summary>
    /// Bubble size at the start of the enter tween and the size it grows to, both set by the text
    /// box sizing methods.
    /// </summary>
    float _from_width;
    float _goal_width;
    float _from_height;
    float _goal_height;
    bool _is_visible;
    int _curr_visible_chars;
    /// <summary>
    /// Shared timer: FixedUpdate always adds to it, the robotic and scared tilts reset it to zero,
    /// the normal tilt feeds it into a sine, and the shake tween spends it in 0.1 steps.
    /// </summary>
    float _wait_time;
    /// <summary>
    /// Whether this profile uses the bubble and tail images; _MakeVisible ANDs them with
    /// visibility, so a cleared flag keeps that image hidden even while shown.
    /// </summary>
    bool _text_bubble_is_used;
    bool _text_tail_is_used;
    /// <summary>
    /// Padding added to the measured text size to get the bubble size.
    /// </summary>
    float _text_box_marigin_x = 80;
    float _text_box_marigin_y = 60;

    Color _text_color;
    Color _bubble_color;
    #endregion

    #region DialoguerLogicVariablesFunctionCallers
    /// <summary>
    /// Selects which of the four callbacks Update runs; NONE runs nothing.
    /// </summary>
    STAGE current_stage;
    string _appearance; // Profile

    /// <summary>
    /// Filled by SetAppearance per profile; a null callback makes that stage do nothing each frame.
    /// </summary>
    Action EnterFn;
    Action DisplayingFn;
    Action AwaitingGoFn;
    Action ExitingFn;
    #endregion

    #region DialoguerLogicVariablesOptionalLogicFnVars
    /// <summary>
    /// Seconds left before a delayed Fire proceeds and, once all text is revealed, before the
    /// bubble closes itself.
    /// </summary>
    float _delay_start_timer;
    float _auto_close_timer;

    bool _continuation;
    bool _delayed_start;
    bool _auto_close;
    bool _rotate_box_clockwise = true;
    /// <summary>
    /// Non-zero replaces the automatic width choice in the sizing methods with this text width.
    /// </summary>
    float _manual_txt_box_width;
    int DEBUG_CHAR_SND;


    string _csv_voice_class;
    float _csv_voice_pitch;
    
    string _tmx_voice_class;
    float _tmx_voice_pitch;
    #endregion

    #region DialoguerLogicVariablesOptionalLogicFlowControlVars
    /// <summary>
    /// Each entry is "index=command" or "index=command=argument", ordered by index, where index
    /// counts visible characters.
    /// </summary>
    Queue<string> _flow_control_queue = new Queue<string>();
    /// <summary>
    /// Visible-character count at which the front queue entry fires; 9999 is set whenever the queue
    /// is empty.
    /// </summary>
    int _control_flow_wake_event = 9999;
    #endregion

    // XY offsets so the speech bubble doesnt cover the character making the dialogue
    float _screen_right_x_limit;
    float _screen_left_x_limit;
    float _screen_top_y_limit;
    float _screen_bottom_y_limit;

    /// <summary>
    /// True once every character is visible and no auto close is pending; an auto-closing bubble
    /// never reports finished and instead closes itself.
    /// </summary>
    public bool is_finished
    {
        get
        {
            bool all_text_revealed = _curr_visible_chars >= text_mesh_pro.textInfo.characterCount;
            bool not_autoclosing = !_auto_close;
            return all_text_revealed && not_autoclosing;
        }
    }


    /// <summary>
    /// Builds the shared regexes if needed, caches the bubble and tail images, and starts hidden
    /// with a clear bubble and an empty tail.
    /// </summary>
    void Start()
    {
        if (_regex_remove_html_tags == null) { _regex_remove_html_tags = new Regex(HTML_TAGS_PATTERN); }
        if (_regex_remove_control_tags == null) { _regex_remove_control_tags = new Regex(FLOW_CONTROL_PATTERN_ORIG); }

        #region StartDEBUG
        
        // Placeholder text and interval; SetAttributes replaces the text and _StripOutSpecialTags
        // resets the interval before anything is shown.
        text_mesh_pro.text = "hello world!";
        _char_reveal_interval = 0.033334f;
        _text_bubble_img = text_bubble.GetComponent<Image>();
        _text_tail_img = text_tail.GetComponent<Image>();
        _text_bubble_img.color = Color.clear;
        _text_tail_img.fillAmount = 0.0f;
        // Reads the name from its tenth character on; int.Parse throws if that part is not a whole
        // number, and Substring throws if the name is shorter than nine characters.
        _dialoguer_index = int.Parse(gameObject.name.Substring(9));
        // Passes the delay guard in _MakeVisible because the delay timer is still zero here.
        _MakeVisible(false);
        #endregion
    }


    /// <summary>
    /// Nothing runs while hidden, including the delay countdown, which works because Fire makes the
    /// bubble visible before it returns for a delay.
    /// </summary>
    void Update()
    {
        if (!_is_visible) { return; }
        // Counts down a delay set by Fire; on expiry Fire runs again, and because the timer is
        // then at or below zero it goes on to size and tween in.
        if (_delayed_start)
        {
            _delay_start_timer -= Time.deltaTime;
            if (_delay_start_timer <= 0.0f)
            {
                _delayed_start = false;
                Fire();
            }
        }

        // The auto-close countdown only starts once every character is visible, so the given time
        // is measured from the end of the reveal.
        if (_auto_close && _curr_visible_chars >= text_mesh_pro.textInfo.characterCount)
        {
            _auto_close_timer -= Time.deltaTime;
            if (_auto_close_timer <= 0.0f)
            {
                _auto_close = false;
                Exit();
                current_stage = STAGE.EXITING;

                // The director is told only after Exit has started and the stage is EXITING.
                PT2.director.InformDirectorOfAutoClose(this);
            }
        }

        // ENTERING is normally moved to DISPLAYING by a tween's completion, not by a callback,
        // since every profile sets EnterFn to null.
        switch (current_stage)
        {
            case STAGE.ENTERING:
                { if (EnterFn != null) { EnterFn(); } }
                break;
            case STAGE.DISPLAYING:
                { if (DisplayingFn != null) { DisplayingFn(); } }
                break;
            case STAGE.AWAITING_GO:
                { if (AwaitingGoFn != null) { AwaitingGoFn(); } }
                break;
            case STAGE.EXITING:
                { if (ExitingFn != null) { ExitingFn(); } }
                break;
        }
    }

    /// <summary>
    /// Reveal all text at once and let the auto close timer run out immediately.
    /// </summary>
    public void ForceAutoClose()
    {
        // Only the counter moves, not maxVisibleCharacters; Update's auto-close check reads this
        // counter, so a bubble with auto close set exits on the next Update.
        _curr_visible_chars = text_mesh_pro.textInfo.characterCount;
        _auto_close_timer = 0.0f;
    }


    #region SettersFromGaleScript
    /// <summary>
    /// Setup intervals, positions, tails, bubbles, based on the
    /// dialoguer identifying which 'action' it will need to make.
    /// If we are just using a simple talk, check capabilities for
    /// whether or not we should use tilt, or static to save CPU use.
    /// </summary>
    /// <param name="profile"></param>
    public void SetAppearance(string profile)
    {
        // Resets tilt, text offset, bubble colour and tail fill so nothing from a previous line
        // carries over, and marks both images as used before the profile switch can clear them.
        _appearance = profile;

        current_stage = STAGE.NONE;
        _wait_time = 0.0f;
        text_mesh_pro.outlineWidth = 0.0f;
        text_bubble.transform.eulerAngles = Vector3.zero;
        text_transform.localPosition = Vector3.zero;
        text_transform.eulerAngles = Vector3.zero;
        _text_bubble_img.color = Color.clear;
        // Chained assignment: the image's enabled state and the used flag get the same value.
        _text_bubble_img.enabled = _text_bubble_is_used = true;
        _text_tail_img.enabled = _text_tail_is_used = true;
        _text_tail_img.fillAmount = 0.0f;

        switch (profile)
        {
            case "normal":
                EnterFn = null;
                // When this query returns true the profile takes the static callbacks, with no
                // tilt animation; otherwise it takes its animated ones.
                if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_BUBBLE_TILT))
                {
                    DisplayingFn = _DisplayingStaticFn;
                    AwaitingGoFn = _AwaitingGoStaticFn;
                }
                else
                {
                    DisplayingFn = _DisplayingNormalFn;
                    AwaitingGoFn = _AwaitingGoNormalFn;
                }
                ExitingFn = null;
                break;

            case "robotic":
                EnterFn = null;
                DisplayingFn = _DisplayingRoboticFn;
                AwaitingGoFn = _AwaitingGoStaticFn;
                ExitingFn = null;
                break;

            case "static":
                EnterFn = null;
                DisplayingFn = _DisplayingStaticFn;
                AwaitingGoFn = _AwaitingGoStaticFn;
                ExitingFn = null;
                break;

            case "sign":
                // Disables the bubble image and clears the tail flag; _text_bubble_is_used stays
                // true, so _MakeVisible(true) in Fire enables the bubble image again.
                _text_bubble_img.enabled = _text_tail_is_used = false;
                EnterFn = null;
                DisplayingFn = _DisplayingNakedFn;
                AwaitingGoFn = _AwaitingGoNakedFn;
                ExitingFn = null;
                break;

            case "scared":
                EnterFn = null;
                DisplayingFn = _DisplayingScaredFn;
                AwaitingGoFn = _AwaitingGoScaredFn;
                ExitingFn = null;
                break;

            case "haughty":
                EnterFn = null;
                if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_BUBBLE_TILT))
                {
                    DisplayingFn = _DisplayingStaticFn;
                    AwaitingGoFn = _AwaitingGoStaticFn;
                }
                else
                {
                    DisplayingFn = _DisplayingHaughtyFn;
                    AwaitingGoFn = _AwaitingGoHaughtyFn;
                }
                ExitingFn = null;
                break;

            case "map":
                // Both used flags are cleared here, so _MakeVisible keeps both images off for this
                // profile.
                text_bubble.localScale = Vector3.one;
                _text_bubble_img.enabled = _text_tail_is_used = false;
                _text_tail_img.enabled = _text_bubble_is_used = false;
                EnterFn = null;
                DisplayingFn = _DisplayingNakedFn;
                AwaitingGoFn = _AwaitingGoNakedFn;
                ExitingFn = null;
                break;

            case "naked":
                text_transform.eulerAngles = Vector3.zero;
                text_bubble.localScale = Vector3.one;
                _text_bubble_img.enabled = _text_tail_is_used = false;
                _text_tail_img.enabled = _text_bubble_is_used = false;
                EnterFn = null;
                DisplayingFn = _DisplayingNakedFn;
                AwaitingGoFn = _AwaitingGoNakedFn;
                ExitingFn = null;
                break;

            case "hyper":
                EnterFn = null;
                if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_BUBBLE_TILT))
                {
                    DisplayingFn = _DisplayingStaticFn;
                    AwaitingGoFn = _AwaitingGoStaticFn;
                }
                else
                {
                    DisplayingFn = _DisplayingNormalFn;
                    AwaitingGoFn = _AwaitingGoStaticFn;
                }
                ExitingFn = null;
                break;

            default:
                // Any profile not listed throws, so callers must pass one of these exact lowercase
                // names.
                throw new Exception("Script Actions requested a non-existant 'profile' for DIALOGUER: " + profile);
        }
    }

    /// <summary>
    /// Set the speaker and place the bubble, either at a given screen fraction,
    /// above the speaker, or at the top middle of the screen.
    /// </summary>
    /// <param name="speech_owner"></param>
    public void SetOwnerAndPosition(Transform speech_owner, float x_pos = -1, float y_pos = -1)
    {
        // Both x_pos and y_pos non-negative means an explicit screen fraction, e.g. 0.5 and 0.85
        // on 1920x1080 gives (960, 918). With an owner but no fractions the bubble goes 400 px
        // above the owner's screen point, and with neither it goes to the top middle. Only
        // owner-less placements turn off the tail.
        owner_transform = speech_owner;
        bool npc_pos_specified = owner_transform != null;
        bool middle_of_screen = x_pos >= 0 && y_pos >= 0;

        if (npc_pos_specified && middle_of_screen)
        {
            text_bubble.position = new Vector3(Screen.width * x_pos, Screen.height * y_pos, 0);
        }
        else if (middle_of_screen)
        {
            text_bubble.position = new Vector3(Screen.width * x_pos, Screen.height * y_pos, 0);
            _text_tail_img.enabled = _text_tail_is_used = false;
        }
        else if (npc_pos_specified)
        {
            Vector3 world_to_screen = PT2.unity_cam.WorldToScreenPoint(owner_transform.position);
            text_bubble.position = world_to_screen + new Vector3(0.0f, 400, 0);
        }
        else
        {
            text_bubble.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.85f, 0);
            _text_tail_img.enabled = _text_tail_is_used = false;
        }

        // Clamps to the screen first, then jumps 90% of the way to the clamped ideal so the bubble
        // starts nearly in bounds; FixedUpdate eases the rest.
        _KeepBubbleInScreenBounds();
        text_bubble.position = Vector3.Lerp(text_bubble.position, _ideal_bubble_position, 0.9f);
    }


    /// <summary>
    /// Set the text and dialoguer will calculate a replacement string
    /// that has its optional commands removed and its flow control tags
    /// attached to its current character index.
    /// Will increase or decrease its box size based total characters.
    /// New input introducer
    /// </summary>
    /// <param name="text"></param>
    public void SetAttributes(string text, bool continuation, Color text_color,
        Color bubble_color, float delay_time, float auto_close_time,
        string csv_voice_class, float csv_voice_pitch, float manual_txt_box_width = 0)
    {
        // Must run first: it clears the command queue and reset values, and the text set on the
        // next line is what Fire later measures.
        text = _StripOutSpecialTags(text);
        text_mesh_pro.text = text;
        _continuation = continuation;
        _delay_start_timer = delay_time;
        _auto_close_timer = auto_close_time;
        _csv_voice_class = csv_voice_class;
        _csv_voice_pitch = csv_voice_pitch;
        _manual_txt_box_width = manual_txt_box_width;
        
        _text_color = text_color;
        text_mesh_pro.color = text_color;
        _bubble_color = bubble_color;
        // Only the tail gets the bubble colour now; the bubble image gets it, with alpha ramped
        // up, during the enter tween.
        _text_tail_img.color = _bubble_color;
    }

    /// <summary>
    /// Take all commands between < * >, which are custom commands separated
    /// by =, attach them to the index of the character the command should interrupt,
    /// then put them into a queue in character_mesh_pro's display string that it reveals.
    /// Additionally, return the string, removing all flow control and html pertinent elements
    /// for writing in the actual character mesh pro component.
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    string _StripOutSpecialTags(string text)
    {
        // Written "\n" sequences become real new lines.
        text = text.Replace(@"\n", "\n");

        // Clears any leftover queue, wake index and rate change from the previous line before the
        // new tags are read.
        _control_flow_wake_event = 9999;
        _char_reveal_interval = 0.033334f;
        _flow_control_queue.Clear();
        // Indices are computed on text with HTML-like tags removed, because those tags take no
        // visible characters, so the indices match TMP's visible characters.
        string stripped_html = _regex_remove_html_tags.Replace(text, string.Empty);

        #region FlowControl
        int shifted_index = 0;
        // Example: "Hi<*_>th<*rate=20>ere" gives "2=_" (tag at 2, nothing shifted yet) and then
        // "4=rate=20" (tag at 8 minus the 4 characters of the first tag), which are positions in
        // the shown text "Hithere".
        for (Match m = Regex.Match(stripped_html, FLOW_CONTROL_PATTERN); m.Success; m = m.NextMatch())
        {
            string value = m.Value;
            int index = m.Index;

            // Subtracts the lengths of all earlier matched tags to turn a string position into a
            // visible-character position.
            int relative_i = index - shifted_index;

            shifted_index += value.Length;

            // A sprite tag is counted as one visible character, so it shifts later indices by its
            // length minus one and queues nothing.
            if (value.StartsWith("<sprite="))
            {
                // A sprite is shown as a single character.
                shifted_index--;
            }
            else
            {
                // Drops the leading "<*" and trailing ">", so "<*rate=20>" becomes "rate=20"
                // behind its index.
                value = relative_i + "=" + value.Substring(2, value.Length - 3);
                _flow_control_queue.Enqueue(value);
            }
        }

        // Sets the first wake index; with an empty queue it stays at 9999.
        if (_flow_control_queue.Count > 0)
        {
            string[] pair = _flow_control_queue.Peek().Split('=');
            _control_flow_wake_event = int.Parse(pair[0]);
        }
        #endregion

        // Removes only the <*...> commands from the original text, keeping HTML and sprite markup
        // for TMP to render.
        string stripped_flow_control = _regex_remove_control_tags.Replace(text, string.Empty);
        return stripped_flow_control;
    }
    #endregion

    #region BASEDialoguerCommonFunctionalities
    /// <summary>
    /// This is when the 'dialoguer' on the stack is designated as the lead role, allowing
    /// player input, and getting out of the way of the other 'dialoguers' allowing them
    /// to close or become 'replicas' which means they animate from 'leading dialoguer'
    /// to the 'talk notification button', and tap the button to close automatically.
    /// </summary>
    public void Fire()
    {
        // Cancels any tween still running on this object, such as a previous exit, so it can't
        // fight the new enter tween.
        LeanTween.cancel(this.gameObject);
        _MakeVisible(true);

        _curr_visible_chars = 0;
        text_mesh_pro.maxVisibleCharacters = _curr_visible_chars;
        // Auto close and delay are switched on only for positive times; zero or negative means
        // neither.
        if (_auto_close_timer > 0.0f) { _auto_close = true; }
        // Returns after showing the component; Update counts the delay down and calls Fire again,
        // which then gets past this line.
        if (_delay_start_timer > 0.0f) { _delayed_start = true; return; }


        // Sizing must run before the tweens because it sets the goal width and height they grow
        // toward.
        if (DB.LANG_use_asia_binding_boxes) { _SetTextBoxSizeAndAlignment_ASIA(); }
        else { _SetTextBoxSizeAndAlignment_GENERAL(); }


        current_stage = STAGE.ENTERING;
        _char_reveal_time = 0;
        float enter_speed = 0.125f;
        switch (_appearance)
        {
            case "normal":
            case "static":
            case "scared":
            case "haughty":
            case "robotic":
            case "hyper":
                {
                    // A continuation keeps the current scale and colour and only tweens size from
                    // the old box to the new over 0.25 s.
                    if (_continuation)
                    {
                        LeanTween.value(this.gameObject, _EnterBubbleNormalContTween, 0.0f, 1.0f, 
                            0.25f).setEase(LeanTweenType.easeOutCirc).setOnComplete(_EnterCompleteTween);
                    }
                    else
                    {
                        // Grows from zero scale over 0.125 s, and the tail fills over a further
                        // 0.125 s after that delay.
                        text_bubble.localScale = Vector3.zero;
                        LeanTween.value(this.gameObject, _EnterBubbleNormalTween, 0.0f, 1.0f, enter_speed).setEase(LeanTweenType.easeOutQuad).setOnComplete(_EnterCompleteTween);

                        // Tail
                        _text_tail_img.fillAmount = 0.0f;
                        LeanTween.value(this.gameObject, _EnterTailTween, 0.0f, 1.0f, enter_speed).setDelay(enter_speed);
                    }
                }
                break;

            case "sign":
                {
                    // Signs show all text at once and fade the text colour in while the bubble
                    // scales up over 0.2 s.
                    _curr_visible_chars = text_mesh_pro.textInfo.characterCount;
                    text_mesh_pro.maxVisibleCharacters = _curr_visible_chars;
                    text_mesh_pro.color = Color.clear;
                    text_bubble.localScale = Vector3.zero;
                    enter_speed = 0.2f;
                    LeanTween.value(this.gameObject, _EnterBubbleNormalTween,
                        0.0f, 1.0f, enter_speed).setEase(LeanTweenType.easeOutQuad).setOnComplete(_EnterCompleteTween);

                    LeanTween.value(this.gameObject, _EnterNakedTween,
                        0.0f, 1.0f, enter_speed).setEase(LeanTweenType.easeOutQuad);
                }
                break;

            // Like sign, but only the text fades in, since both images are off for this profile.
            case "map":
                {
                    _curr_visible_chars = text_mesh_pro.textInfo.characterCount;
                    text_mesh_pro.maxVisibleCharacters = _curr_visible_chars;
                    text_mesh_pro.color = Color.clear;
                    enter_speed = 0.2f;
                    LeanTween.value(this.gameObject, _EnterNakedTween, 0.0f, 1.0f, 
                        enter_speed).setEase(LeanTweenType.easeOutQuad).setOnComplete(_EnterCompleteTween);
                }
                break;

            case "naked":
                {
                    // No enter animation: goes straight to DISPLAYING.
                    _EnterCompleteTween();
                }
                break;
        }
    }

    /// <summary>
    /// Shows the whole line at once, drops every pending command including pauses and rate changes,
    /// and jumps to AWAITING_GO.
    /// </summary>
    public void HurryUp()
    {
        PT2.sound_g.PlayGlobalCommonSfx(97, 1.0f, 1.0f, 2);
        _curr_visible_chars = text_mesh_pro.textInfo.characterCount;
        text_mesh_pro.maxVisibleCharacters = _curr_visible_chars;

        _control_flow_wake_event = 9999;
        _char_reveal_interval = 0.033334f;
        _flow_control_queue.Clear();

        current_stage = DialoguerLogic.STAGE.AWAITING_GO;
        _AnimateSpeakersMouth(false);

        // This prevents a double input where the player might press enter to hurry the text up,
        // only to select a choice immediately and go on to the next dialogue in the stack.
        PT2.director.control.SilenceAllInputsThisFrame();
    }


    public void TweenChoiceSelection()
    {
        float wob_time = 0.5f;
        float wob_scale = 0.05f;
        // Wobbles the bubble's scale by 0.05 for 0.5 s to acknowledge a choice.
        PT2.juicer.J_ScaleSineWobble(this.text_bubble.transform, wob_time, wob_scale, 2, LeanTweenType.linear, null);
    }


    public void Exit()
    {
        // Stops background-talk tracking so FixedUpdate's screen clamping takes over again during
        // the exit.
        performing_bg_talk = false;
        _from_pos_lerp = text_bubble.position;
        _goal_pos_lerp = _from_pos_lerp;
        // Makes the delay timer non-positive so _MakeVisible(false) at exit completion isn't
        // blocked by a leftover delay.
        _delay_start_timer = -1;
        switch (_appearance)
        {
            case "normal":
            case "haughty":
            case "static":
            case "scared":
            case "robotic":
            case "hyper":
                LeanTween.value(this.gameObject, _ExitingNormalTween, 0.0f, 1.0f, 0.15f).setEase(LeanTweenType.easeInQuad).setOnComplete(_ExitingCompleteTween);
                // Bubble profiles shrink over 0.15 s while sliding toward the owner's screen
                // position.
                if (owner_transform != null) { _goal_pos_lerp = PT2.unity_cam.WorldToScreenPoint(owner_transform.position); }
                break;
            case "map":
            case "naked":
            case "sign":
                // Bubble-less profiles only fade the text out over 0.2 s.
                LeanTween.value(this.gameObject, _ExitingNakedTween, 0.0f, 1.0f, 0.2f).setEase(LeanTweenType.easeOutCirc).setOnComplete(_ExitingCompleteTween);
                break;
        }
    }
    /// <summary>
    /// Enter done: starts revealing text and tells the speaker to move its mouth.
    /// </summary>
    void _EnterCompleteTween()
    {
        current_stage = DialoguerLogic.STAGE.DISPLAYING;
        _AnimateSpeakersMouth(true);
    }
    /// <summary>
    /// Keeps the bubble at full size, colour and scale each step while the tail fill follows the
    /// tween.
    /// </summary>
    void _EnterTailTween(float time_in_tween)
    {
        _EnterBubbleNormalTween(1.0f);
        _text_tail_img.fillAmount = time_in_tween;
    }
    /// <summary>
    /// Linear size tween, e.g. from 500 to 880 wide at t = 0.5 gives 690; the tail is re-aimed
    /// because the bubble's size changed.
    /// </summary>
    void _EnterBubbleNormalContTween(float time_in_tween)
    {
        float diff_width = (_goal_width - _from_width) * time_in_tween;
        float diff_height = (_goal_height - _from_height) * time_in_tween;
        text_bubble.sizeDelta = new Vector2(_from_width + diff_width, _from_height + diff_height);
        _PointTailTowardsSpeaker();
    }
    /// <summary>
    /// Adds the alpha ramp and scale-up on top of the size tween; bubble alpha reaches the given
    /// colour's own alpha at t = 1.
    /// </summary>
    void _EnterBubbleNormalTween(float time_in_tween)
    {
        _EnterBubbleNormalContTween(time_in_tween);
        _text_bubble_img.color = new Color(_bubble_color.r,
                                           _bubble_color.g,
                                           _bubble_color.b,
                                           _bubble_color.a * time_in_tween);
        text_bubble.localScale = new Vector3(time_in_tween, time_in_tween, 1.0f);
    }
    /// <summary>
    /// Fades the text in while the bubble is held in its final state.
    /// </summary>
    void _EnterNakedTween(float time_in_tween)
    {
        _EnterBubbleNormalTween(1.0f);
        text_mesh_pro.color = new Color(_text_color.r,
                                  _text_color.g,
                                  _text_color.b,
                                  _text_color.a * time_in_tween);
    }
    /// <summary>
    /// Reveals characters and switches to AWAITING_GO once TMP's visible count covers the whole
    /// text, stopping the mouth.
    /// </summary>
    void _DisplayingStaticFn()
    {
        _RevealCharacters();
        if (text_mesh_pro.maxVisibleCharacters >= text_mesh_pro.textInfo.characterCount)
        {
            current_stage = DialoguerLogic.STAGE.AWAITING_GO;
            _AnimateSpeakersMouth(false);
        }
        _TailVaryWidthAnim();
        _PointTailTowardsSpeaker();
    }
    void _DisplayingScaredFn()
    {
        _RevealCharacters();
        _RotateTextBubbleScared();
        if (text_mesh_pro.maxVisibleCharacters >= text_mesh_pro.textInfo.characterCount)
        {
            current_stage = DialoguerLogic.STAGE.AWAITING_GO;
            _AnimateSpeakersMouth(false);
        }
        _TailVaryWidthAnim();
        _PointTailTowardsSpeaker();
    }
    void _DisplayingNormalFn()
    {
        _RevealCharacters();
        _RotateTextBubblenNormal();
        if (text_mesh_pro.maxVisibleCharacters >= text_mesh_pro.textInfo.characterCount)
        {
            current_stage = DialoguerLogic.STAGE.AWAITING_GO;
            _AnimateSpeakersMouth(false);
        }
        _TailVaryWidthAnim();
        _PointTailTowardsSpeaker();
    }
    void _DisplayingRoboticFn()
    {
        _RevealCharacters();
        _RotateTextBubbleRobotic();
        if (text_mesh_pro.maxVisibleCharacters >= text_mesh_pro.textInfo.characterCount)
        {
            current_stage = DialoguerLogic.STAGE.AWAITING_GO;
            _AnimateSpeakersMouth(false);
        }
        _TailVaryWidthAnim();
        _PointTailTowardsSpeaker();
    }
    void _DisplayingHaughtyFn()
    {
        _RevealCharacters();
        _RotateTextBubbleHaughty();
        if (text_mesh_pro.maxVisibleCharacters >= text_mesh_pro.textInfo.characterCount)
        {
            current_stage = DialoguerLogic.STAGE.AWAITING_GO;
            _AnimateSpeakersMouth(false);
        }
        _TailVaryWidthAnim();
        _PointTailTowardsSpeaker();
    }
    /// <summary>
    /// Same reveal as the other display callbacks without tilt or tail work, for the bubble-less
    /// profiles.
    /// </summary>
    void _DisplayingNakedFn()
    {
        _RevealCharacters();
        if (text_mesh_pro.maxVisibleCharacters >= text_mesh_pro.textInfo.characterCount)
        {
            current_stage = DialoguerLogic.STAGE.AWAITING_GO;
            _AnimateSpeakersMouth(false);
        }
    }
    /// <summary>
    /// After the reveal, the normal profile keeps swaying and the tail keeps tracking a moving
    /// owner.
    /// </summary>
    void _AwaitingGoNormalFn()
    {
        _RotateTextBubblenNormal();
        _PointTailTowardsSpeaker();
    }
    void _AwaitingGoStaticFn()
    {
        _PointTailTowardsSpeaker();
    }
    void _AwaitingGoScaredFn()
    {
        _RotateTextBubbleScared();
        _PointTailTowardsSpeaker();
    }
    void _AwaitingGoHaughtyFn()
    {
        _RotateTextBubbleHaughty();
        _PointTailTowardsSpeaker();
    }
    /// <summary>
    /// Nothing to animate for bubble-less profiles while waiting.
    /// </summary>
    void _AwaitingGoNakedFn()
    {
    }
    /// <summary>
    /// Hides and restores a fixed default size and ideal position, so the next Fire sizes from a
    /// known box.
    /// </summary>
    void _ExitingCompleteTween()
    {
        current_stage = DialoguerLogic.STAGE.NONE;
        _MakeVisible(false);
        text_bubble.sizeDelta = new Vector2(500, 134);

        _ideal_bubble_position = new Vector3(552, 560, 0);
    }
    /// <summary>
    /// Scale goes 1 to 0 while position slides from the captured start to the goal.
    /// </summary>
    void _ExitingNormalTween(float time_in_tween)
    {
        float rev_scale_val = 1.0f - time_in_tween;
        text_bubble.localScale = new Vector3(rev_scale_val, rev_scale_val, 1);
        text_bubble.position = Vector3.Lerp(_from_pos_lerp, _goal_pos_lerp, time_in_tween);
    }
    /// <summary>
    /// Fades text alpha from the given colour's alpha down to zero.
    /// </summary>
    void _ExitingNakedTween(float time_in_tween)
    {
        float rev_scale_val = 1.0f - time_in_tween;
        text_mesh_pro.color = new Color(_text_color.r,
                                  _text_color.g,
                                  _text_color.b,
                                  _text_color.a * rev_scale_val);
    }
    /// <summary>
    /// Refuses to hide while a delay is still counting down, so a pending delayed line stays alive.
    /// </summary>
    void _MakeVisible(bool visible)
    {
        if (!visible) 
        { 
            if (_delay_start_timer > 0) { return; }
        }

        _is_visible = visible;
        _text_bubble_img.enabled = visible && _text_bubble_is_used;
        _text_tail_img.enabled = visible && _text_tail_is_used;
        text_mesh_pro.enabled = visible;

    }
    void _TailVaryWidthAnim()
    {
    }
    /// <summary>
    /// Aims the tail from the bubble toward the owner's screen point; the +180 degrees turns the
    /// angle that Atan2 gives for the bubble-to-owner direction around by half a turn.
    /// </summary>
    void _PointTailTowardsSpeaker()
    {
        if (!_text_tail_is_used) { return; }
        if (owner_transform == null) { return; }

        Vector3 world_to_screen = PT2.unity_cam.WorldToScreenPoint(owner_transform.position);
        Vector2 direction = GL.M_Vector2MakeSum1(world_to_screen - text_bubble.position);
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        text_tail.eulerAngles = new Vector3(0.0f, 0.0f, angle + 180);
        
        // Tail length is a fraction of the bubble-to-owner distance, 1/1.5 in handheld mode and
        // 1/2.2 otherwise, and its width is the smaller of the goal width and goal height.
        float length_tail_sizeDelta = PT2.IsHandheldMode() ? Vector2.Distance(world_to_screen, text_bubble.position)/1.5f : Vector2.Distance(world_to_screen, text_bubble.position) / 2.2f;
        float width_tail_sizeDelta = Mathf.Min(_goal_height, _goal_width);
        text_tail.sizeDelta = new Vector2(length_tail_sizeDelta, width_tail_sizeDelta);
    }
    /// <summary>
    /// Picks alignment and goal size from the line count at a 500 px text width: one line is
    /// centred with width preferredWidth + 80, two or three lines give 580, and more lines widen
    /// the text area to 800 and give 880.
    /// </summary>
    void _SetTextBoxSizeAndAlignment_GENERAL()
    {
        // Restores the 500 px text width first, since a previous long line may have left it at 800
        // and the line count depends on this width.
        if (text_transform.sizeDelta.x != 500)
        {
            text_transform.sizeDelta = new Vector2(500, 800);
        }

        // Rebuilds the mesh so textInfo.lineCount and preferred sizes describe the new text, not
        // the old.
        text_mesh_pro.ForceMeshUpdate();
        _from_width = text_bubble.sizeDelta.x;
        _from_height = text_bubble.sizeDelta.y;

        if (_manual_txt_box_width != 0)
        {
            text_mesh_pro.alignment = TextAlignmentOptions.Left;
            text_transform.sizeDelta = new Vector2(_manual_txt_box_width, 800);
        }
        else if (text_mesh_pro.textInfo.lineCount == 1)
        {
            text_mesh_pro.alignment = TextAlignmentOptions.Center;
            _goal_width = text_mesh_pro.preferredWidth + _text_box_marigin_x;
        }
        else if (text_mesh_pro.textInfo.lineCount <= 3)
        {
            text_mesh_pro.alignment = TextAlignmentOptions.Left;
            _goal_width = 500 + _text_box_marigin_x;
        }
        else
        {
            text_mesh_pro.alignment = TextAlignmentOptions.Left;
            text_transform.sizeDelta = new Vector2(800,800);
            _goal_width = 800 + _text_box_marigin_x;
        }

        // Rebuilt again because the alignment or width may have changed; the height is measured
        // after that, plus 60 px margin.
        text_mesh_pro.ForceMeshUpdate();
        _goal_height = text_mesh_pro.preferredHeight + _text_box_marigin_y;
    }

    /// <summary>
    /// Same idea with a 625 px limit: text narrower than that shrinks the text area to its
    /// preferred width plus 10 px and the bubble to that width plus 80, otherwise the bubble is 705
    /// wide.
    /// </summary>
    void _SetTextBoxSizeAndAlignment_ASIA()
    {
        float max_normal_text_box_x = 625;
    
        if (text_transform.sizeDelta.x != max_normal_text_box_x)
        {
            text_transform.sizeDelta = new Vector2(max_normal_text_box_x, max_normal_text_box_x);
        }
    
        text_mesh_pro.ForceMeshUpdate();
        _from_width = text_bubble.sizeDelta.x;
        _from_height = text_bubble.sizeDelta.y;
    
        // A manual width fixes the text width and returns early, so only the height is recomputed.
        if (_manual_txt_box_width != 0)
        {
            text_mesh_pro.alignment = TextAlignmentOptions.Left;
            text_transform.sizeDelta = new Vector2(_manual_txt_box_width, max_normal_text_box_x);
            text_mesh_pro.ForceMeshUpdate();
            _goal_height = text_mesh_pro.preferredHeight + _text_box_marigin_y;
            return;
        }
        else if (text_mesh_pro.textInfo.lineCount == 1)
        {
            text_mesh_pro.alignment = TextAlignmentOptions.Center;
        }
        else
        {
            text_mesh_pro.alignment = TextAlignmentOptions.Left;
        }
    
        if (text_mesh_pro.preferredWidth < max_normal_text_box_x)
        {
            text_transform.sizeDelta = new Vector2(text_mesh_pro.preferredWidth + 10, text_mesh_pro.preferredHeight);
            _goal_width = text_mesh_pro.preferredWidth + _text_box_marigin_x;
        }
        else
        {
            _goal_width = max_normal_text_box_x + _text_box_marigin_x;
        }
    
        text_mesh_pro.ForceMeshUpdate();
        _goal_height = text_mesh_pro.preferredHeight + _text_box_marigin_y;
    }
    #endregion

    #region DialoguerLogicHelpersEffectsEtc
    /// <summary>
    /// Applies a command whose index has been reached, shows a name all at once if one is open,
    /// then adds frame time and reveals one character per full interval.
    /// </summary>
    void _RevealCharacters()
    {
        // Events are checked once per call, so several characters revealed in one frame can pass
        // an index and the event then fires on the next call.
        if (_curr_visible_chars >= _control_flow_wake_event) { _ApplyFlowControlEffect(); }

        if (text_mesh_pro.maxVisibleCharacters < text_mesh_pro.textInfo.characterCount)
        {
            // Ends only when a dequeued name_ed command clears the flag; these characters are
            // shown without voice blips.
            while (_revealing_name)
            {
                _curr_visible_chars++;
                text_mesh_pro.maxVisibleCharacters = _curr_visible_chars;
                if (_curr_visible_chars >= _control_flow_wake_event) { _ApplyFlowControlEffect(); }
            }

            // Example: with a 0.033334 s interval and a 0.1 s frame, two characters appear and
            // 0.033332 s carries over to the next frame.
            _char_reveal_time += Time.deltaTime;
            while (_char_reveal_time > _char_reveal_interval)
            {
                _char_reveal_time -= _char_reveal_interval;
                _curr_visible_chars++;
                text_mesh_pro.maxVisibleCharacters = _curr_visible_chars;
                _Vocalize();
            }
        }
    }


    /// <summary>
    /// Plays one blip for the newest visible character, skipping spaces and full stops.
    /// </summary>
    void _Vocalize()
    {
        // Guards against the counter passing the end of TMP's character info array.
        if (_curr_visible_chars-1 >= text_mesh_pro.textInfo.characterInfo.Length) { return; }
        char char_current = text_mesh_pro.textInfo.characterInfo[_curr_visible_chars-1].character;
        if (char_current == ' ') { return; }
        if (char_current == '.') { return; }

        float voice_pitch;
        string voice_class;
        // A voice class given with the text wins over the one taken from the speaker in
        // _AnimateSpeakersMouth.
        if (_csv_voice_class != null)
        {
            voice_pitch = _csv_voice_pitch;
            voice_class = _csv_voice_class;
        }
        else
        {
            voice_pitch = _tmx_voice_pitch;
            voice_class = _tmx_voice_class;
        }

        // Defaults for a class not listed below: range 1 makes the modulo 0, so every character
        // plays the same base sound.
        int current_voice_begin_index = 50;
        int current_voice_ID_range = 1;

        switch (voice_class)
        {
            case "static": PT2.sound_g.PlayGlobalVocalSfx(89); return;
            case "silence":
            case "SILENCE": return;

            case "TABOL":
            case "tabol":
            case null:
                current_voice_begin_index = 60; current_voice_ID_range = 10;
                break;
            case "MAN":
            case "man": current_voice_begin_index = 58; current_voice_ID_range = 8; break;
            
            case "WOMAN":
            case "woman":
            case "gale": current_voice_begin_index = 50; current_voice_ID_range = 8; break;
            case "ROBOT":
            case "robot": current_voice_begin_index = 70; current_voice_ID_range = 4; break;
        }
        // The character code picks a sound within the class range, e.g. 'a' (97) with the man
        // range of 8 gives 97 % 8 = 1, so index 59.
        int vocal_modulation = char_current % current_voice_ID_range;

        PT2.sound_g.PlayGlobalVocalSfx(current_voice_begin_index + vocal_modulation, voice_pitch);
    }

    /// <summary>
    /// Only acts for an owner tagged npc or for the transform returned by PT2.gale_script; each
    /// call also refreshes the speaker-derived voice class and pitch.
    /// </summary>
    void _AnimateSpeakersMouth(bool make_mouth_move)
    {
        //  Communicate mouth movement
        if (owner_transform != null)
        {
            // Assumes every npc-tagged owner has an NpcLogic component; GetComponent returns null
            // otherwise and the next line would throw.
            if (owner_transform.tag == "npc")
            {
                NpcLogic ql = owner_transform.GetComponent<NpcLogic>();
                ql.MsgFromDialoguer(make_mouth_move);

                _tmx_voice_class = ql.voice_class;
                _tmx_voice_pitch = ql.voice_pitch;
            }
            else if (owner_transform == PT2.gale_script.GetTransform())
            {
                // Fixed voice for this speaker.
                _tmx_voice_class = "woman";
                _tmx_voice_pitch = 1.05f;
            }
        }
    }
    /// <summary>
    /// The tween value is ignored: each update moves only after 0.1 s of _wait_time has built up,
    /// spending it in 0.1 steps.
    /// </summary>
    void _FlowControlShakeTween(float time_in_tween)
    {
        if (_wait_time < 0.1f) { return; }
        _wait_time -= 0.1f;

        // Cycles through six steps: +x, -x, +y, back to ideal, -y, back to ideal, each offset by
        // the amplitude.
        _helper_int = (_helper_int + 1) % 6;

        if (_helper_int == 0) { text_bubble.position = _ideal_bubble_position + new Vector3(_helper_float, 0, 0); }
        else if (_helper_int == 1) { text_bubble.position = _ideal_bubble_position + new Vector3(-_helper_float, 0, 0); }
        else if (_helper_int == 3) { text_bubble.position = _ideal_bubble_position; }
        else if (_helper_int == 2) { text_bubble.position = _ideal_bubble_position + new Vector3(0, _helper_float, 0); }
        else if (_helper_int == 4) { text_bubble.position = _ideal_bubble_position + new Vector3(0, -_helper_float, 0); }
        else if (_helper_int == 5) { text_bubble.position = _ideal_bubble_position; }
    }
    /// <summary>
    /// Dequeues the front command, runs it, and sets the next wake index from the new front, or
    /// 9999 when the queue is empty.
    /// </summary>
    void _ApplyFlowControlEffect()
    {
        string control = _flow_control_queue.Dequeue();
        string[] flow_pair = control.Split('=');

        // Index 0 holds the character index, 1 the command name and 2 the argument when present.
        switch (flow_pair[1])
        {
            // Some actions need to wait a few interrupts of this revealer.
            case "_": { _char_reveal_time = -250 * 0.001f; } break;
            // One to four underscores pause for 0.25, 0.5, 0.75 or 1 s by making the reveal time
            // negative.
            case "__": { _char_reveal_time = -500 * 0.001f; } break;
            case "___": { _char_reveal_time = -750 * 0.001f; } break;
            case "____": { _char_reveal_time = -1000 * 0.001f; } break;

            // Names are revealed all at once.
            case "name_op": { _revealing_name = true;  } break;
            // Closes a name span opened by name_op.
            case "name_ed": { _revealing_name = false; } break;

            // Some actions change the reveal rate or pause it.
            case "rate": 
                { 
                    // The argument is characters per second, read with the invariant culture, e.g.
                    // rate=20 gives an interval of 0.05 s.
                    _char_reveal_interval = 1.0f / float.Parse(flow_pair[2], CultureInfo.InvariantCulture);
                    _char_reveal_time = 0;
                } 
                break;
            case "stop":
            case "pause": 
                { 
                    // Pauses for the given number of seconds.
                    _char_reveal_time = -float.Parse(flow_pair[2], CultureInfo.InvariantCulture); 
                } 
                break;
    
            // Some actions won't ever wait
            case "wobble": 
                {
                    float wob_time = 0.5f;
                    float wob_scale = 0.1f;
                    // An optional argument "time" or "time,scale" overrides the 0.5 s and 0.1
                    // defaults; these parses use the current culture, unlike rate and pause.
                    if (flow_pair.Length > 2)
                    {
                        string[] wob_args = flow_pair[2].Split(',');
                        wob_time = float.Parse(wob_args[0]);

                        if (wob_args.Length > 1) { wob_scale = (wob_args.Length > 1) ? float.Parse(wob_args[1]) : 0.1f; }
                    }
                    PT2.juicer.J_ScaleSineWobble(this.text_bubble.transform, wob_time, wob_scale, 2, LeanTweenType.linear, null);
                }
                break;

            case "shake":
                    // <*shake = ss, ww(default_4)>
                    string[] s_array = flow_pair[2].Split(',');
                    // The argument is "time,amplitude", and the amplitude defaults to 4 px when
                    // only one value is given.
                    float time = float.Parse(s_array[0]);
                    _helper_float = s_array.Length > 1 ? float.Parse(s_array[1]) : 4; 
                    // The shake runs for a fixed 0.5 s.
                    LeanTween.value(this.gameObject, _FlowControlShakeTween, 0.0f, 1.0f, 0.5f); 
                break;
            case "GIS":
                // Passes the argument text on as it stands.
                PT2.GIS_ProcessInstructions(flow_pair[2], Vector3.zero);
                break;
        }

        // Keeps the wake index in step with the queue so the next command fires at its own
        // character.
        if (_flow_control_queue.Count > 0)
        {
            string[] pair = _flow_control_queue.Peek().Split('=');
            _control_flow_wake_event = int.Parse(pair[0]);
        }
        else
        {
            _control_flow_wake_event = 9999;
        }
    }

    /// <summary>
    /// Jumps to a random tilt from -2 to 2 degrees about every 0.4 s of _wait_time, with the text
    /// tilted 1.5 times as far.
    /// </summary>
    void _RotateTextBubbleRobotic()
    {
        if (PT2.game_paused) { return; }

        if (!_text_bubble_is_used) { return; }

        // Adds half the frame time here, while FixedUpdate keeps adding as well.
        _wait_time += 0.5f * Time.deltaTime;
        if (_wait_time < 0.4f) { return; }
        _wait_time = 0.0f;

        float r1_maxN1 = -2 + ((4) * UnityEngine.Random.value);

        text_bubble.eulerAngles = new Vector3(0, 0, r1_maxN1);
        text_transform.eulerAngles = new Vector3(0, 0, 1.5f * r1_maxN1);
    }
    /// <summary>
    /// Jitters the tilt from -1 to 1 degree every 0.05 s, with the text given the opposite angle.
    /// </summary>
    void _RotateTextBubbleScared()
    {
        if (PT2.game_paused) { return; }

        if (!_text_bubble_is_used) { return; }

        _wait_time += Time.deltaTime;
        if (_wait_time < 0.05f) { return; }
        _wait_time = 0.0f;

        float r1_maxN1 = -1 + ((2) * UnityEngine.Random.value);
        text_bubble.eulerAngles = new Vector3(0, 0, r1_maxN1);
        text_transform.eulerAngles = new Vector3(0, 0, -r1_maxN1);
    }

    /// <summary>
    /// Sways the bubble with a sine of _wait_time, which has a 2 s period and a 0.5 degree peak,
    /// and nudges the text position by 0.15 times the angle on every call.
    /// </summary>
    void _RotateTextBubblenNormal()
    {
        if(PT2.game_paused) { return; }

        if (!_text_bubble_is_used) { return; }

        float angle = 0.5f * Mathf.Sin(_wait_time * Mathf.PI);
        text_transform.localPosition += new Vector3(0, 0.15f * angle, 0);
        text_bubble.eulerAngles = new Vector3(0, 0, angle);
    }
    /// <summary>
    /// Eases the tilt toward +1 degree, then, once within 0.005, toward -1, and back again.
    /// </summary>
    void _RotateTextBubbleHaughty()
    {
        if (PT2.game_paused) { return; }

        if (!_text_bubble_is_used) { return; }

        if (_rotate_box_clockwise)
        {
            float from = 1.0f;
            float diff = _rotate_box_offset - from;
            // Moves 16 times the remaining gap per second, so each swing slows as it nears its
            // target.
            _rotate_box_offset += Time.deltaTime * (-diff * 16);
            if (Mathf.Abs(_rotate_box_offset - from) < 0.005f) { _rotate_box_clockwise = false; }
        }
        else
        {
            float from = -1.0f;
            float diff = from - _rotate_box_offset;
            _rotate_box_offset -= Time.deltaTime * (-diff * 16);
            if (Mathf.Abs(_rotate_box_offset - from) < 0.005f) { _rotate_box_clockwise = true; }
        }

        text_bubble.eulerAngles = new Vector3(0, 0, _rotate_box_offset);
        text_transform.eulerAngles = new Vector3(0, 0, -_rotate_box_offset);
    }
    #endregion

    #region DialoguerLogicLogicHelpersEffectsEtc

    /// <summary>
    /// Keep a polaroid sort of textbox screen presentation, cannot be moved offscreen by player.
    /// </summary>
    void _KeepBubbleInScreenBounds()
    {
        // Keeps the bubble centre at least scalar times its size from each screen edge, using
        // 0.725 normally and 0.46 in handheld mode.
        float scalar = 0.725f;

        if (PT2.IsHandheldMode())
            scalar = 0.46f; //Change text max distance from screen edge based on screen size

        // Example: a 580 px wide bubble with scalar 0.725 gets a left limit of 420.5 and a right
        // limit of Screen.width minus 420.5.
        _screen_left_x_limit = scalar * text_bubble.sizeDelta.x;
        _screen_right_x_limit = Screen.width - scalar * text_bubble.sizeDelta.x;
        _screen_bottom_y_limit = scalar * text_bubble.sizeDelta.y;
        _screen_top_y_limit = Screen.height - scalar * text_bubble.sizeDelta.y;

        _ideal_bubble_position = new Vector3(Mathf.Clamp(text_bubble.position.x, _screen_left_x_limit, _screen_right_x_limit)
            , Mathf.Clamp(text_bubble.position.y, _screen_bottom_y_limit, _screen_top_y_limit), 0);

        //This check allows us to interpolate TO the new position ideal position rather than snapping it to the screen
        if (text_bubble.position != _ideal_bubble_position)
        {
            _ideal_bubble_position = new Vector3(Mathf.Clamp(text_bubble.position.x, _screen_left_x_limit, _screen_right_x_limit)
            , Mathf.Clamp(text_bubble.position.y, _screen_bottom_y_limit, _screen_top_y_limit), 0);
            // The step is scaled by 0.3 twice, so each call closes 9% of the gap, e.g. 100 px off
            // moves 9 px; it snaps once the remaining gap is below about 0.033 px.
            Vector3 delta_pos = (_ideal_bubble_position - text_bubble.position) * 0.3f;

            //Only stop the lerping if the values are REALLY tiny
            if (Mathf.Abs(delta_pos.x) < 0.01f && Mathf.Abs(delta_pos.y) < 0.01f)
                text_bubble.position = _ideal_bubble_position;
            else
                text_bubble.position += delta_pos * 0.3f;
        }
    }

    /// <summary>
    /// Puts the bubble 400 px above the owner's screen point every fixed step while background talk
    /// is on, without screen clamping.
    /// </summary>
    void _KeepBubbleAboveNpc()
    {
        if (owner_transform == null) { return; }

        //Will Attempt to spawn above NPC
        text_bubble.position = PT2.unity_cam.WorldToScreenPoint(owner_transform.position) + new Vector3(0, 400, 0);
    }

    /// <summary>
    /// Follows the owner during background talk; otherwise pulls the bubble back inside the screen
    /// limits.
    /// </summary>
    void FixedUpdate()
    {
        // Runs before the visibility check, so the shared timer keeps growing while the bubble is
        // hidden.
        _wait_time += Time.deltaTime;

        if (!_is_visible) { return; }

        if (performing_bg_talk) 
        {
            _KeepBubbleAboveNpc();
        }
        else
        {
            _KeepBubbleInScreenBounds();
        }
    }

    /// <summary>
    /// Moves the bubble by the given screen-pixel offset, keeping its depth.
    /// </summary>
    void _DebugMoveTextBubble(float move_x, float move_y)
    {
        text_bubble.position = new Vector3(text_bubble.position.x + move_x, text_bubble.position.y + move_y, text_bubble.position.z);
    }

    #endregion
}
