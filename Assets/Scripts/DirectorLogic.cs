/*
 * Runs scripted dialogue and the pause, options and inventory-toggle menus from one component. A
 * script line is an entry of DB.lines split on CSV_SEPERATOR into a semicolon-separated command
 * string and display text. _ProcessTextAndCodes executes those commands left to right, spawns
 * pooled script actions into a blocking or a non-blocking array, and shows the text on one of
 * three rotating dialoguers. Outside choice mode, Update waits until the main dialoguer and all
 * blocking actions are done, then follows goto_id to the next line, or stops directing when it is
 * 0. The same Update drives time tracking and the options menu, a state machine that runs
 * _ControlFn each frame when it is set and reads plain menu input when it is null; language font
 * swapping and difficulty presets share the control adapter and global state.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Rewired;

/// <summary>
/// Only one DirectorLogic may sit on a GameObject; Awake fetches the ControlAdapter on that same
/// object with GetComponent, so the two are expected side by side.
/// </summary>
[DisallowMultipleComponent]
public class DirectorLogic : MonoBehaviour 
{
  /// <summary>
  /// Keyed by the names that commands such as OWNER, MOVE_NPC, ANIMATE and BG_TALK carry; the
  /// indexer throws KeyNotFoundException for an unregistered name. Start and CleanNameTransformMap
  /// keep the "gale" entry present.
  /// </summary>
  public Dictionary<string,Transform> name_transform_map = new Dictionary<string,Transform>();
  public Dictionary<string,int> var_int_map = new Dictionary<string,int>();
  /// <summary>
  /// Incremented once per FixedUpdate, so it counts fixed physics steps rather than rendered frames
  /// or seconds.
  /// </summary>
  public int global_timer = 0;

  private enum GAME_STATE
  {
    PLAYER_CONTROLLED,
    NPC_TALKING
  }
  /// <summary>
  /// Unscaled seconds gathered by _TimeTrackingDuties; reset to zero whenever it reaches one
  /// second, so the save-time check runs about once per real second even while timeScale is 0.
  /// </summary>
  private float _sleep_counter = 0f;
  #region Script Action Metadata
    /// <summary>
    /// Fetched in Awake from the same GameObject; every input read in this class, for dialogue and
    /// for the menus, goes through it.
    /// </summary>
    public ControlAdapter control = null;
    /// <summary>
    /// Unscaled seconds spent on a saving screen; set to 0 just before _ControlFn is pointed at
    /// _Options_SavingAccessibilitySettings or _Options_SavingVolumeSettings, which leave after 1.5
    /// s.
    /// </summary>
    private float _wait_time = 0f;
    public string[] locations;
    /// <summary>
    /// Each DB.lines entry is split on this; element 0 is the command string and element 1 the
    /// text. An entry lacking the separator gives a one-element array, and reading element 1 then
    /// throws IndexOutOfRangeException.
    /// </summary>
    public string[] CSV_SEPERATOR = new string[]{ "||||" };
    public DialoguerLogic dialoguer0;
    public DialoguerLogic dialoguer1;
    public DialoguerLogic dialoguer2;
    /// <summary>
    /// Filled from the three inspector fields in Awake; _GetNewDialoguer rotates through it by
    /// index.
    /// </summary>
    private DialoguerLogic[] dialoguers = new DialoguerLogic[3];
    /// <summary>
    /// The dialoguer carrying the main script line. Null means no main bubble:
    /// DialoguersAreInOperation reports false and _CurrDialoguerIsFinished treats it as finished,
    /// so Update can advance.
    /// </summary>
    private DialoguerLogic curr_dialoguer = null;
    /// <summary>
    /// Starts at -1 so the first _GetNewDialoguer call advances to slot 0.
    /// </summary>
    private int dialoguer_index = -1;
    /// <summary>
    /// Bubbles opened by SPAWN; they live outside curr_dialoguer and are exited together by
    /// _CloseChildren when the main line finishes. With two slots, a third SPAWN before they close
    /// indexes past the array and throws.
    /// </summary>
    private DialoguerLogic[] _child_processes = new DialoguerLogic[2];
    private int _child_count = 0;

    /// <summary>
    /// _num_choices is the option count and _choice_index the highlighted option, wrapped into 0 to
    /// _num_choices-1 by Update.
    /// </summary>
    private int _num_choices = 0;
    private int _choice_index = 0;
    private bool _in_CHOICE_mode = false;
    private readonly string[] CHOICE_SEPARATOR = new string[]{ "||" };
    /// <summary>
    /// Parallel to the options: entry i is the line id for option i. Ten slots, so a CHOICE with
    /// more than ten targets throws IndexOutOfRangeException while filling it.
    /// </summary>
    private int[] _choice_goto_array = new int[10];
    /// <summary>
    /// Replaced by the split of the CHOICE text: element 0 is the prompt, elements 1 onward the
    /// option labels.
    /// </summary>
    private string[] _choice_string_array = new string[10];

    /// <summary>
    /// When true, Update tries to advance every frame without waiting for a confirm press; set for
    /// lines with no text, for a blocking BG_TALK, and when a finished bubble is closed while
    /// blocking actions still run.
    /// </summary>
    private bool _in_ACTIONS_mode = false;
    /// <summary>
    /// Gate for all script progression in Update; StartCommand and DIRECT_PLAYER raise it, while
    /// reaching goto_id 0 or InformDirectorOfFinishedOperation(true) lowers it.
    /// </summary>
    public bool is_directing = false;
    /// <summary>
    /// One-shot request treated like a confirm press by Update, which clears it on use;
    /// StartCommand also clears it.
    /// </summary>
    public bool HACK_ME_OUT = false;
    /// <summary>
    /// Value inserted by a REPLACE_TEXT_* command; kept so _RenderChoicesText can format the prompt
    /// again on each redraw. Reset to null at the start of every _ProcessTextAndCodes call.
    /// </summary>
    private string _replacement_text = null;
    /// <summary>
    /// Line id to run once the current line and blocking actions finish; 0 means the script ends.
    /// Set by GO, GOIF_LATE, JUMP_AT_END, a chosen option and BranchLine.
    /// </summary>
    public int goto_id = 0;
    /// <summary>
    /// While true, a confirm or cancel press hurries the typing or closes a finished bubble early;
    /// AUTO_CLOSE, DELAY, AUTO_LOCK and SPAWN turn it off for the line.
    /// </summary>
    public bool allow_player_interrupt = false;

    /// <summary>
    /// Twenty slots; Update follows goto_id only when _BlockingActionsAreDone finds every occupied
    /// slot finished or at its last action.
    /// </summary>
    private IScriptAction[] _blocking_actions = new IScriptAction[20];
    public SA_MoveNpcLogic sa_movenpc_prefab;

    /// <summary>
    /// Twenty slots whose indices are written into ON_DONE entries, so an action must stay in the
    /// same slot until AlertNonBlockingActionFinished or CLEAR_SA recycles it.
    /// </summary>
    private IScriptAction[] _non_blocking_actions = new IScriptAction[20];
    /// <summary>
    /// Each entry has the form "slot,slot,...,lineId": the non-blocking slots to wait for, then the
    /// line id to run once all of them are finished.
    /// </summary>
    private string[] _queued_actions = new string[10];

    //When a SA_MOVE_NPC is added to the director, we circumvent its animator.
    #pragma warning disable 0108,0114
    public SA_SystemLogic sa_systems_prefab;
    #pragma warning restore 0108,0114

    /// <summary>
    /// Awake calls CreatePool on each of these prefabs; the handlers take instances with Spawn and
    /// give them back with RecycleMe.
    /// </summary>
    public SA_BgTalkLogic sa_bgtalk_prefab;
    public SA_ControlCameraLogic sa_control_camera_prefab;
    public SA_AnimateLogic sa_animator_prefab;

    //Variable Fun-Flags:
    public bool use_alt_binding = false;
    /// <summary>
    /// Raised by any accessibility toggle; decides whether leaving the accessibility page saves
    /// first, and whether SELECT routes through that return.
    /// </summary>
    private bool _accessibility_dirty_bit = false;
    /// <summary>
    /// Current options-menu state. When non-null, _OptionsMenuMainLoop calls it each frame instead
    /// of reading menu input; the state methods move the machine by assigning a new delegate or
    /// null.
    /// </summary>
    private Action _ControlFn = null;
    /// <summary>
    /// Builder for a queued entry. ON_DONE sets it empty, each later non-blocking action appends
    /// "slot,", and DO appends the line id and queues it; for example, two actions landing in slots
    /// 3 and 4 followed by DO,345 build "3,4,345".
    /// </summary>
    private string _on_done_do_string = null;
  #endregion
  
  #region Script Action Parse
  /// <summary>
  /// Runs one script line. Commands execute in order, so earlier ones shape later ones; GOIF_FAST,
  /// JUMP_TO and CLOSE_ALL_DIALOGUE recurse into another line and return, dropping this line's
  /// remaining commands and text. After the loop, the owner and reuse rules pick a dialoguer and
  /// the text is fired. speaker is the default owner, use_old_dialoguer asks to keep the current
  /// bubble, new_child_process opens a separate SPAWN bubble, and non_block keeps goto_id and
  /// routes actions to the non-blocking array.
  /// </summary>
  private void _ProcessTextAndCodes(
    string text, 
    string all_code_string, 
    Transform speaker, 
    bool use_old_dialoguer = false,
    bool new_child_process = false,
    bool non_block = false)
  {
    // Child lines keep whatever the caller set; SPAWN has just turned interrupts off, so its
    // spawned text does not turn them back on.
    if(!new_child_process)
      allow_player_interrupt = true;
    
    // Side branches (RUN_SEPARATE and ON_DONE lines) keep the main script's pending goto_id; a
    // normal line starts at 0, meaning end, unless a jump command sets it.
    if(!non_block)
      goto_id = 0;
    _in_CHOICE_mode = false;
    _replacement_text = null;

    //collect dialog style commands
    var SET = false;
    var profile = "normal";
    // Passed unchanged to SetOwnerAndPosition when no POS command appears.
    var POS_x = -1f;
    var POS_y = -1f;
    // autoclose_time comes from DELAY or AUTO_LOCK and autoclose_seconds from AUTO_CLOSE; both go
    // to SetAttributes.
    var autoclose_time = 0f;
    var autoclose_seconds = 0f;
    string voice = null;
    var pitch = 1f;
    var text_pitch = 0f;
    Transform owner = null;
    var text_color = Color.white;
    var bubble_color = Color.black;

    //Split all code commands, and sub divide them.
    var split_codes = all_code_string.Split(';');

    //ACTUAL SCRIPT ACTIONS TO PROCESS
    bool process_delayed_goto = false;
    // process_delayed_goto is set by GOIF_LATE and JUMP_AT_END, and a GO after either of them
    // throws. enforce_delay is raised by DELAY and AUTO_LOCK, so an AUTO_LOCK can detect an
    // earlier DELAY in the same line.
    bool enforce_delay = false;
    use_alt_binding = false;
    // Only text with a sprite tag is rewritten by control.ReplaceControlPromptsFromSwitch. The
    // ALT_BINDING flag is read from the whole command string here, which is why the ALT_BINDING
    // case in the switch does nothing; for other text use_alt_binding stays false.
    if(!string.IsNullOrEmpty(text) && text.IndexOf("<sprite=") != -1)
    {
      use_alt_binding = all_code_string.IndexOf("ALT_BINDING") != -1;
      text = control.ReplaceControlPromptsFromSwitch(text);
    }
    foreach(var code in split_codes)
    {
      // Arguments are comma-separated and untrimmed, so " GO" with a leading space would not
      // match. Conditional commands read their expression from the raw code after '|', so commas
      // inside the expression survive.
      var code_args = code.Split(',');
      switch(code_args[0])
      {
        case "GO":
          if(process_delayed_goto)
            throw new Exception("'GO' Script Action instruction must occur before 'GOIF_LATE'!");
        	// The jump is taken once this line and the blocking actions finish.
        	goto_id = DB.GetLine(code_args[1]);
        	break;
        case "GOIF_FAST":
        case "GOIF_LATE":
          // Evaluate qualification expression at the END of the text. 
          // This can result in a line of text not having to be displayed twice.
          int sep_index = code.IndexOf('|');
          // Format is "GOIF_FAST,label|expr" or "GOIF_LATE,label|expr".
          string expr = code.Substring(sep_index + 1);
          if(PT2.save_file.QL_EvaluateExpression(expr))
          {
            // The offset 10 is the length of "GOIF_FAST," or "GOIF_LATE,". Example:
            // "GOIF_LATE,farewell|x" has '|' at 18, so Substring(10, 8) yields "farewell".
            int true_goto_id = DB.GetLine(code.Substring(10, sep_index - 10));
            if(code_args[0] == "GOIF_LATE")
            {
              // Deferred: the current text still shows and the jump happens when it finishes; the
              // flag also makes a later GO throw.
              process_delayed_goto = true;
              goto_id = true_goto_id;
            }
            else
            {
              // Immediate: the target line is processed in place of this one, reusing the bubble,
              // so its text is shown without this line's text appearing first.
              string conditional_line = DB.lines[true_goto_id];
              string[] data_split = conditional_line.Split(CSV_SEPERATOR, StringSplitOptions.None);
              _ProcessTextAndCodes(data_split[1], data_split[0], speaker, true, false, false);
              return; //Bypass actions from THIS text.
            }
          }
          break;
        case "JUMP_TO":
          // Immediately change path of execution if evaluation is true/false. '
          // This can cut out whole chunks of dialogue in one operation.
          sep_index = code.IndexOf('|');
          expr = code.Substring(sep_index + 1);
          // Format "JUMP_TO,label,IF_TRUE|expr"; code_args[2] then reads "IF_TRUE|expr", which
          // StartsWith still matches. Any other third argument makes the jump happen when the
          // expression is false.
          if(PT2.save_file.QL_EvaluateExpression(expr) == code_args[2].StartsWith("IF_TRUE"))
          {
            int true_goto_id = DB.GetLine(code_args[1]);
            string conditional_line = DB.lines[true_goto_id];
            string[] data_split = conditional_line.Split(CSV_SEPERATOR, StringSplitOptions.None);
            // A target line with no text must advance without a confirm press.
            _in_ACTIONS_mode = string.IsNullOrEmpty(data_split[1]);
            _ProcessTextAndCodes(data_split[1], data_split[0], speaker, true, false, false);
            return; //Bypass actions from THIS text.
          }
          break;
        case "JUMP_AT_END":
          // Evaluate qualification expression at the END of the text.
          // This can result in a line of text not having to be displayed twice.
          sep_index = code.IndexOf('|');
          expr = code.Substring(sep_index + 1);
          // Same condition rule as JUMP_TO, but deferred like GOIF_LATE.
          if(PT2.save_file.QL_EvaluateExpression(expr) == code_args[2].StartsWith("IF_TRUE"))
          {
            process_delayed_goto = true;
            goto_id = DB.GetLine(code_args[1]);
          }
          break;
        case "ANIMATE":
          _HandleSA_Animate(code_args, non_block);
          break;

        case "CUTSCENE_START":
          // CUTSCENE_START and CUTSCENE_END take the index into
          // PT2.level_builder.parallax_scrollers as their first argument.
          _HandleSA_Art(code_args, true);
          break;

        case "CUTSCENE_END":
          _HandleSA_Art(code_args, false);
          break;

        case "AUTO_CLOSE":
        	allow_player_interrupt = false;
        	// Turns off player interrupts and passes the seconds to SetAttributes as
        	// autoclose_seconds.
        	autoclose_seconds = float.Parse(code_args[1]);
        	break;

        case "AUTO_LOCK":
          // Use this keyword instead of 'DELAY' if you don't want
          // It to count as an act/server data progressor action.

          // Auto actions are good for cutscenes or spectating
          // some in-game action. When you don't want the user
          // to mess up an extremely cool moment.

          // Example: An NPC is shooting a cool boss fight out of screen.
          // It will take 15 seconds to shoot. any accidental input could
          // forward the dialogue in a bad way. Use AUTO_LOCK to set time,
          // and then disable ALL inputs on that frame.
          if(new_child_process)
          {
            throw new Exception("A child process can not be 'AUTO_LOCKED' " +
              "since child processes cannot listen for player input");
          }
          if(enforce_delay)
          {
            throw new Exception("Can't do a 'DELAY' and an 'AUTO_LOCK' together " +
              "in the same line. They conflict and overwrite eachother. Just use DELAY in this case.");
          }
          allow_player_interrupt = false;
          // AUTO_LOCK sets a 0.001 autoclose_time with interrupts off, unlike AUTO_CLOSE, which
          // uses autoclose_seconds.
          autoclose_time = 0.001f;
          enforce_delay = true;
          break;

        case "CHOICE":// Player Input CHOICE MODE
          // Text format is "prompt||option1||option2" with code "CHOICE,labelA,labelB", and the
          // counts must match. Example: "Go?||Yes||No" splits into 3 pieces and "CHOICE,a,b" into
          // 3 args, so both give 2 options.
          _choice_string_array = text.Split(CHOICE_SEPARATOR, StringSplitOptions.None);
          _num_choices = code_args.Length - 1;
          if(_num_choices != _choice_string_array.Length-1)
          {
            throw new Exception("Dialogue CHOICE error : Number of GOTO branches must match " +
              "number of dialogue choices");
          }

          for (int counter = 0; counter < _num_choices; counter++)
          {
            _choice_goto_array[counter] = DB.GetLine(code_args[counter+1]);
          }

          _choice_index = 0;
          // The displayed text is replaced by the rendered menu with option 0 highlighted.
          text = _RenderChoicesText();
          _in_CHOICE_mode = true;
          // Choices default to gale as owner unless an OWNER command came earlier in the line.
          if(!SET)
          {
          	owner = PT2.gale_script.GetTransform();
          }
          break;

        case "CLEAR_SA":
          _HandleSA_Clear(code_args);
          break;

        case "CLOSE_ALL_DIALOGUE":
          // Needs a label argument: after every bubble exits, that line is processed in place of
          // this one. It asks to reuse the bubble, but curr_dialoguer is now null, so the owner
          // rules fall back to a new one.
          CloseAllDialoguers();

          //Allow this operation to end by GOIF_FAST'ing to another text.
          int close_goto_id = DB.GetLine(code_args[1]);
          string[] close_data_split = DB.lines[close_goto_id].Split(CSV_SEPERATOR, StringSplitOptions.None);
          _ProcessTextAndCodes(close_data_split[1], close_data_split[0], speaker, true, false, false);
          return;

        case "COLOR_BUBBLE":
          if(code_args.Length > 2)
          {
            throw new Exception("'COLOR_BUBBLE' expects only one argument. " +
                  "Check semicolon is used to end statement.");
          }
          bubble_color = PT2.GIS_ParseColor(code_args[1]);
          break;

        case "COLOR_TEXT":
          if (code_args.Length > 2)
          {
            throw new Exception("'COLOR_TEXT' expects only one argument. " +
                  "Check semicolon is used to end statement.");
          }
          text_color = PT2.GIS_ParseColor(code_args[1]);
          break;

        case "DELAY":
        	// Interrupts are turned off, the seconds go to SetAttributes as autoclose_time, and
        	// enforce_delay lets a later AUTO_LOCK in the line throw.
        	allow_player_interrupt = false;
          autoclose_time = float.Parse(code_args[1]);
          enforce_delay = true;
          break;

        case "DIRECT_PLAYER":
          // Raises is_directing even when StartCommand was called with take_control_away false.
          is_directing = true;
          break;

        case "FLIP_NPC":
          _HandleSA_FlipNpc(code_args, non_block);
          break;

        case "GIS":
          // Substring(4) strips "GIS," and passes the rest, commas included, as one instruction
          // string.
          PT2.GIS_ProcessInstructions(code.Substring(4), Vector3.zero);
          break;

        case "GROUND_NPC":
          _HandleSA_Ground(code_args, non_block);
          break;

        case "JUMP_NPC":
          _HandleSA_JumpNpc(code_args, non_block);
          break;

        case "MOVE_CAMERA":
          _HandleSA_MoveCamera(code_args, non_block);
          break;

        case "MOVE_NPC":
          _HandleSA_MoveNpc(code_args, non_block);
          break;

        // "gale" makes gale the owner, "new" closes the current bubble and forces a fresh one,
        // "none" clears the speaker, and any other value is looked up in name_transform_map.
        case "OWNER":
          if(code_args[1] == "gale")
          {
            owner = PT2.gale_script.GetTransform();
          }
          else if(code_args[1] == "new")
          {
            if(curr_dialoguer != null)
            {
              curr_dialoguer.Exit();
            }
            curr_dialoguer = null;
            use_old_dialoguer = false;
          }
          else if(code_args[1] == "none")
          {
            speaker = null;
          }
          else
          {
            owner = name_transform_map[code_args[1]];
          }
          // Every OWNER form marks the owner as set, so a later CHOICE keeps it instead of
          // defaulting to gale.
          SET = true;
          break;
        case "POS":
          POS_x = float.Parse(code_args[1]);
          POS_y = float.Parse(code_args[2]);
          break;
        case "PROFILE":
          profile = code_args[1];
          break;

        case "SHORT_HOP":
          _HandleSA_ShortHop(code_args, non_block);
          break;

        case "SHORT_WALK":
          _HandleSA_ShortWalk(code_args, non_block);
          break;

        case "SHORT_RUN":
          // SHORT_RUN shares the SHORT_WALK path and only swaps in the run animation.
          _HandleSA_ShortWalk(code_args, non_block, true);
          break;

        case "TXT_BOX_WIDTH":
          // Stored in text_pitch and passed as the last argument of SetAttributes.
          text_pitch = float.Parse(code_args[1]);
          break;

        case "VOICE":
          // An optional second argument sets the pitch; the default is 1.
          voice = code_args[1];
          if(code_args.Length > 2)
          {
            pitch = float.Parse(code_args[2]);
          }
          break;

        case "WAIT":
          _HandleSA_Wait(code_args, non_block, false);
          break;

        case "AUTO_CAM_WAIT":
          // Same as WAIT, with the auto-cam flag passed to InitializeWaitTimer.
          _HandleSA_Wait(code_args, non_block, true);
          break;

        case "BG_TALK":
          // The text goes to the background talk action on its own dialoguer; clearing it here
          // skips the main display step below.
          _HandleSA_BgTalk(code_args, text, non_block);
          text = null; //Prevent dialoguer from spearating over text for now.
          _in_ACTIONS_mode = !non_block; // When it times out, it should go to the next.
          break;

        case "ON_DONE":
          // non_block is forced true for the rest of the line, so every following action lands in
          // the non-blocking array and records its slot until DO queues the entry.
          _on_done_do_string = string.Empty;
          non_block = true; //Force block on 
          break;

        case "DO":
          // DO's argument must be a numeric line id, since AlertNonBlockingActionFinished
          // int.Parses the last field and indexes DB.lines with it.
          _on_done_do_string += code_args[1];
          _AddOnDoneStringToQueue();
          break;

        #region Can Branch Special
        // Must bookend branches with their save and load...

        case "RUN_SEPARATE":
          // The side line runs with non_block true: it keeps goto_id, sends its actions to the
          // non-blocking array, and any text in it replaces the current bubble. goto_id is saved
          // and restored around the call because the side line's own jump commands would otherwise
          // overwrite the main script's next line.
          int remember_goto_id = goto_id;
          int _goto_id = DB.GetLine(code_args[1]);
          string sep_data_string = DB.lines[_goto_id];
          string[] sep_data_split = sep_data_string.Split(CSV_SEPERATOR, StringSplitOptions.None);
          _ProcessTextAndCodes(
            sep_data_split[1], 
            sep_data_split[0], 
            null,
            false,
            false,
            true);
          goto_id = remember_goto_id;
          break;

        case "SPAWN":
          int remember_goto_id_2 = goto_id;
          allow_player_interrupt = false;
          // SPAWN's argument is parsed directly as a numeric line id, not looked up by label.
          int spawn_goto_id = int.Parse(code_args[1]);
          string _data_string = DB.lines[spawn_goto_id];
          string[] _data_split = _data_string.Split(CSV_SEPERATOR, StringSplitOptions.None);
          // The child line opens its own bubble in the child slots; since it is not a side branch
          // it resets goto_id to 0, so the saved value is restored afterwards.
          _ProcessTextAndCodes(
            _data_split[1],
            _data_split[0],
            null,
            false,
            true,
            false);
          goto_id = remember_goto_id_2;
          break;

        case "REPLACE_TEXT_EQUIPPED_ITEM":
          // The text is used as a format string with the item name as {0}; any other brace in it
          // makes string.Format throw FormatException.
          _replacement_text = DB.ITEM_DEFS[PT2.save_file.tool_hud_ID].item_name;
          text = string.Format(text, _replacement_text);
          break;

        case "REPLACE_TEXT_PLACE":
          // Level names without a translation entry insert "unknown".
          if(DB.TRANSLATE_map.ContainsKey(LevelBuildLogic.level_name))
          {
            _replacement_text = DB.TRANSLATE_map[LevelBuildLogic.level_name];
          }
          else
          {
            _replacement_text = "unknown";
          }
          text = string.Format(text, _replacement_text);
          break;
        #endregion

        case "ALT_BINDING":
          break;

        default:
          // Empty commands from ";;" or a trailing ';' are skipped; anything else that is unknown
          // throws.
          if(code_args[0] != string.Empty)
          {
            throw new Exception("Unrecognized Script Action command found: " + string.Join(",", code_args));
          }
        	break;
      }
    }//End of code parsing loop.

    //Boundary constraint on dialogue owner.... +++++++++++++++++++++++++++++++++++++++++++++++++
    if(use_old_dialoguer)
    {
      // Reuse decision: no current bubble means a new one; an OWNER naming someone other than the
      // current bubble's owner means a new bubble for that owner; the same owner, or no OWNER,
      // keeps the bubble. Callers that did not ask for reuse get a new bubble when text is shown.
      if(curr_dialoguer == null )
      {
        use_old_dialoguer = false;
      }
      else // THIS IS THE IMPORTANT PART?
      {
        Transform curr_owner = curr_dialoguer.owner_transform;
        if( owner != null )
        {
          if( owner == curr_owner )
          {
            use_old_dialoguer = true;
          }
          else if(owner != curr_owner)
          {
            use_old_dialoguer = false;
            speaker = owner;
          }
        }
        else // owner is unset, so we stick with what we have.
        {
          use_old_dialoguer = true;
        }
      }
    }
    else
    {
      use_old_dialoguer = false;
    }

    // OWNER overrides the speaker passed in, whichever branch ran above.
    if(owner != null)
    { 
      speaker = owner;
    }
    
    //Output text through the DIALOGUER Fx!

    // DIRECTOR LOGIC NEW DIALOGUER___________________________________________________
    if( ! String.IsNullOrEmpty(text) )
    {
      // Lines with empty text, such as pure action lines or BG_TALK, show nothing and leave
      // existing bubbles untouched.
      bool dialoguer_usage_designated = false;
      DialoguerLogic collected_dialoguer = null;

      if(new_child_process)
      {
        // Child bubbles are tracked only in _child_processes, never as curr_dialoguer, so they do
        // not take part in the advance checks.
        collected_dialoguer = _GetNewDialoguer();
        collected_dialoguer.SetAppearance(profile);
        collected_dialoguer.SetOwnerAndPosition(speaker,POS_x,POS_y);
        dialoguer_usage_designated = true;
        _AddChildProcess(collected_dialoguer);
      }
      else if(use_old_dialoguer == false)
      {
        // The old main bubble is exited before the next one from the rotation takes its place.
        if(curr_dialoguer != null)
        {
          curr_dialoguer.Exit();
        }
        curr_dialoguer = _GetNewDialoguer();
        collected_dialoguer = curr_dialoguer;
        curr_dialoguer.SetAppearance(profile);
        collected_dialoguer.SetOwnerAndPosition(speaker,POS_x,POS_y);
        dialoguer_usage_designated = true;
      }
      else //use old dialoguer takes curr dialoguer.
      {
        // A reused bubble keeps its appearance; PROFILE is applied only to new ones, while owner
        // and position are set again below.
        collected_dialoguer = curr_dialoguer;
      }

      if(!dialoguer_usage_designated)
      {
        collected_dialoguer.SetOwnerAndPosition(speaker,POS_x,POS_y);
      }

      collected_dialoguer.SetAttributes(text, use_old_dialoguer, text_color, 
        bubble_color, autoclose_time, autoclose_seconds, voice, pitch, text_pitch);

      //Finally move the chosen dialoguer to top of screen display priority
      collected_dialoguer.text_bubble.transform.SetAsLastSibling();
      collected_dialoguer.Fire();
    }
    return;
  }//End of _ProcessTextAndCodes()
  #endregion
  
  /// <summary>
  /// Runs before any script can start: activates the three dialoguer objects, builds the rotation
  /// array and creates every action pool, since the handlers Spawn from these pools.
  /// </summary>
  private void Awake()
  {
    _ControlFn = null;
    dialoguer0.gameObject.SetActive(true);
    dialoguer1.gameObject.SetActive(true);
    dialoguer2.gameObject.SetActive(true);
    dialoguers[0] = dialoguer0;
    dialoguers[1] = dialoguer1;
    dialoguers[2] = dialoguer2;
    control = GetComponent<ControlAdapter>();
    is_directing = false;

    sa_movenpc_prefab.CreatePool();
    sa_systems_prefab.CreatePool();
    sa_bgtalk_prefab.CreatePool();
    sa_control_camera_prefab.CreatePool();
    sa_animator_prefab.CreatePool();
  }//End of Awake()
  
  private void Start()
  {
    // CleanNameTransformMap restores this same entry after clearing.
    name_transform_map["gale"] = PT2.gale_script.GetTransform();
  }

  #region Interface Controls
  /// <summary>
  /// Starts a script at a DB.lines id. take_control_away false leaves is_directing off, so Update
  /// will not advance the script unless a DIRECT_PLAYER command raises it. An empty text half puts
  /// the director in actions mode, so the line advances without a confirm press.
  /// </summary>
  public void StartCommand(int speech_id, Transform npc_transform = null, bool take_control_away=true)
  {
    HACK_ME_OUT = false;
    is_directing = take_control_away;

    string full_string = DB.lines[speech_id];
    string[] data_split = full_string.Split(CSV_SEPERATOR, StringSplitOptions.None);
    string codes = data_split[0];
    string text = data_split[1];
    if(String.IsNullOrEmpty(text))
    {
      _in_ACTIONS_mode = true;
    }
    _ProcessTextAndCodes(text, codes, npc_transform);
  }
  public void CleanNameTransformMap()
  {
    // Drops every registered name and puts gale back, since several commands look gale up by name.
    name_transform_map.Clear();
    name_transform_map["gale"] = PT2.gale_script.GetTransform();
  }
  public void ClearVariableIntegerMap()
  {
    var_int_map.Clear();
  }
  public void InformDirectorOfFinishedOperation(bool is_finished)
  {
    // true stops directing; false resumes it.
    is_directing = ! is_finished;
  }
  public void ForceActionsModeOff(){ _in_ACTIONS_mode = false; }
  #endregion Interface Controls

  public bool DialoguersAreInOperation()
  {
    // Checks only the main bubble; child and background bubbles are not counted.
    return curr_dialoguer != null;
  }

  void FixedUpdate(){ global_timer++; }
  /// <summary>
  /// Once per unscaled second, compares realtimeSinceStartup with the previous check. A gap of more
  /// than 9 s is added to SaveFile.time_file_was_loaded, and since the quit page shows
  /// realtimeSinceStartup minus that value, the gap drops out of the play time shown. Example: a 30
  /// s stall moves the load time forward by 30 s.
  /// </summary>
  private void _TimeTrackingDuties()
  {
    _sleep_counter += Time.unscaledDeltaTime;
    if(_sleep_counter >= 1.0f)
    {
      _sleep_counter = 0f;
      float _time = Time.realtimeSinceStartup;
      float time_change = _time - SaveFile.time_on_file_previous;
      if(time_change > 9f) // If frames were missed....
      {
        SaveFile.time_file_was_loaded += Mathf.Abs(time_change);
      }
      SaveFile.time_on_file_previous = _time;
    }
  }

  /// <summary>
  /// Order matters: time tracking and the pause menus run every frame, while script progression
  /// runs only while directing and not waiting on the choice tween. The camera zoom at the end is
  /// reached only when neither early return fires.
  /// </summary>
  private void Update()
  {
    // After QuitToDesktop, nothing else runs while the delayed exit is pending.
    if(_EXIT_COMMENCE)
    {
      return;
    }

    //Extra gauge keeper information that relies on stuff being loaded
    _TimeTrackingDuties();

    //Evaluations on time scale and option logic...
    _OtherDirectorDuties();

    //Continuing to check for DIALOGUER DIRECTING MODE
    if(! is_directing)
      return;

    // Set while the confirmed choice tween plays; _ProceedWithPlayerChoice clears it.
    if(_suspend_logic_for_FX)
      return;

    if(_in_CHOICE_mode)
    {
      // Up and down first hurry the typing; only a fully shown menu moves the highlight.
      bool dialoguer_is_finished = _CurrDialoguerIsFinished();
      if(allow_player_interrupt || dialoguer_is_finished)
      {
        
        if(control.PULSE_UP || control.DPAD_U_PRESSED)
        {
          if(dialoguer_is_finished == false)
          {
            curr_dialoguer.HurryUp();
          }
          else
          {
            PT2.sound_g.PlayGlobalCommonSfx(98, 1.0f, 1.0f, 2);
            // Wraps upward: with 3 options, index 0 goes to (0 + 3 - 1) % 3 = 2.
            _choice_index = (_choice_index + _num_choices - 1) % _num_choices;
            // Written straight into the text mesh, with the tags matched by
            // DialoguerLogic._regex_remove_control_tags removed.
            curr_dialoguer.text_mesh_pro.text = _StripOutSpecialTags(_RenderChoicesText());
          }
        }
        else if (control.PULSE_DOWN || control.DPAD_D_PRESSED)
        {
          if(dialoguer_is_finished == false)
          {
            curr_dialoguer.HurryUp();
          }
          else
          {
            PT2.sound_g.PlayGlobalCommonSfx(98, 1.0f, 1.0f, 2);
            // Wraps downward: with 3 options, index 2 goes to (2 + 1) % 3 = 0.
            _choice_index = (_choice_index + 1) % _num_choices;
            curr_dialoguer.text_mesh_pro.text = _StripOutSpecialTags(_RenderChoicesText());
          }
        }
        else if (control.CONFIRM_PRESSED || control.CANCEL_PRESSED)
        {
          // Only confirm on a finished menu picks an option; cancel, or confirm during typing,
          // hurries the text. The pick waits 0.65 s for the selection tween, with Update's
          // directing logic suspended.
          if(_CurrDialoguerIsFinished() && control.CONFIRM_PRESSED)
          {
            PT2.sound_g.PlayGlobalCommonSfx(99, 1.0f, 1.0f, 2);
            curr_dialoguer.TweenChoiceSelection();
            _suspend_logic_for_FX = true;
            LeanTween.delayedCall(0.65f, _ProceedWithPlayerChoice);
          }
          else
          {
            curr_dialoguer.HurryUp();
          }
        }
      }
    }
    else if(_in_ACTIONS_mode || control.CONFIRM_PRESSED || control.CANCEL_PRESSED || HACK_ME_OUT)
    {
      // This branch runs every frame in actions mode, and otherwise only on confirm, cancel or
      // HACK_ME_OUT.
      HACK_ME_OUT = false;
      bool dialoguer_is_finished = _CurrDialoguerIsFinished();
      // _BlockingActionsAreDone also recycles finished actions and completes last-action ones, so
      // it is called once here before any branch is chosen.
      bool actions_finished = _BlockingActionsAreDone();

      // Both are done: children close, and goto_id either ends the script or selects the next
      // line.
      if(dialoguer_is_finished && actions_finished)
      {
        _in_ACTIONS_mode = false;
        if(_child_count > 0)
        {
          _CloseChildren();
        }
        if(DialoguersAreInOperation())
        {
          PT2.sound_g.PlayGlobalCommonSfx(96, 1.0f, 1.0f, 2);
        }

        if(goto_id == 0)
        {
          _CloseCurrDialoguer();
          // The press that ended the script is silenced for this frame, and directing stops.
          control.SilenceAllInputsThisFrame();
          is_directing = false;
        }
        else
        {
          string data_string = DB.lines[goto_id];
          string[] data_split = data_string.Split(CSV_SEPERATOR, StringSplitOptions.None);

          //No dialogue, BUT, script actions queued, so we don't close dialoguer
          if(string.IsNullOrEmpty(data_split[1]))
          {
            // The next line holds only actions: the bubble closes and actions mode keeps the
            // script moving without a press.
            _CloseCurrDialoguer();
            _in_ACTIONS_mode = true;
            _ProcessTextAndCodes(data_split[1], data_split[0], null, false, false, false);
          }
          else if(curr_dialoguer != null)
          {
            // The next line continues in the same bubble and with the same owner, unless its own
            // OWNER says otherwise.
            _ProcessTextAndCodes(data_split[1], data_split[0], 
              curr_dialoguer.owner_transform, true, false, false);
          }
          else
          {
            _ProcessTextAndCodes(data_split[1], data_split[0], null, false, false, false);
          }
        }
      }//End of dialoguer finished or forced with confirm button press.
      else if(allow_player_interrupt)
      {
        // An early press while not done hurries unfinished typing; if the text is done but
        // blocking actions still run, the bubble closes and actions mode advances once they
        // finish.
        if(curr_dialoguer != null)
        {
          if(! dialoguer_is_finished)
          {
            curr_dialoguer.HurryUp();
          }
          else if(dialoguer_is_finished && !actions_finished)
          {
            _CloseCurrDialoguer();
            _in_ACTIONS_mode = true;
          }
        }
      }
      else
      {
        // If not allowed and uninterrupted, then ignore for now.
      }
    }

    

    if(control.CAM_PRESSED)
      PT2.camera_control.ZoomSimple();
  }//End of Update()

  /// <summary>
  /// LeanTween callback after the choice tween. It reads curr_dialoguer's owner, so the main bubble
  /// must still exist 0.65 s after the confirm. Directing logic resumes only after the chosen line
  /// has been set up.
  /// </summary>
  private void _ProceedWithPlayerChoice()
  {
    goto_id = _choice_goto_array[_choice_index];
    string data_string = DB.lines[goto_id];
    string[] data_split = data_string.Split(CSV_SEPERATOR, StringSplitOptions.None);
    _ProcessTextAndCodes(data_split[1], data_split[0], 
      curr_dialoguer.owner_transform, true);
    _suspend_logic_for_FX = false;
  }

  private bool _suspend_logic_for_FX = false;
  private float _ESC_ENTER_pressed_time = 0f;
  public bool _is_SELECT_PAUSE = false;
  public bool action_pause_in_effect = false;
  private float _pause_time = 0f;
  private bool _player_can_pause = true;
  /// <summary>
  /// Freezes time for a short hitch. A new request never shortens one already running: 0.034 s
  /// followed by 0.1 s leaves 0.1 s. _OtherDirectorDuties counts it down in unscaled time and
  /// restores timeScale to 1.
  /// </summary>
  public void ActionPause(float time_to_pause=0.034f)
  {
    action_pause_in_effect = true;
    Time.timeScale = 0f;
    if(_pause_time < time_to_pause)
    {
      _pause_time = time_to_pause;
    }
  }
  /// <summary>
  /// setUseEstimatedTime(true) lets the delay pass while timeScale is 0. Overlapping calls do not
  /// extend each other: the earliest scheduled callback re-enables pausing, and it also undoes any
  /// SetAllowPause(false) made in the meantime.
  /// </summary>
  public void DisallowPausingAndMenus(float lock_out_duration)
  {
    _player_can_pause = false;
    LeanTween.delayedCall(lock_out_duration, _ReEnablePausingAndMenus).setUseEstimatedTime(true);
  }

  public void SetAllowPause(bool player_can_pause)
  {
    _player_can_pause = player_can_pause;
  }

  public bool CanPlayerPause()
  {
    return _player_can_pause;
  }

  private void _ReEnablePausingAndMenus()
  {
    _player_can_pause = true;
  }

  #region Dialoguer Management
  /// <summary>
  /// For a bubble that closed itself; only the main bubble matters. Unlike Update, blocking actions
  /// are not checked here, and curr_dialoguer is cleared before the next line runs, so that line
  /// opens a fresh bubble with no speaker when it has text, unless it names an OWNER.
  /// </summary>
  public void InformDirectorOfAutoClose(DialoguerLogic closed_dialoguer)
  {
    if(curr_dialoguer != null && closed_dialoguer == curr_dialoguer)
    {
      if(_child_count > 0)
      {
        _CloseChildren();
      }

      if(goto_id == 0)
      {
        curr_dialoguer = null;
        is_directing = false;
        _in_ACTIONS_mode = false;
      }
      else
      {
        string data_string = DB.lines[goto_id];
        string[] data_split = data_string.Split(CSV_SEPERATOR, StringSplitOptions.None);
        curr_dialoguer = null;
        _ProcessTextAndCodes(data_split[1], data_split[0], null, false, false, false);
      }
    }
  }

  /// <summary>
  /// Builds the prompt, then one indented line per option: the selected option gets the pointer
  /// sprite, the highlight color and italics, and the rest get a grey color. Escaped "\n" sequences
  /// from the data become real newlines as the last step.
  /// </summary>
  private string _RenderChoicesText()
  {
    string choice_indent = "\n    ";
    string prompt = _choice_string_array[0];
    if(_replacement_text != null)
    {
      prompt = string.Format(prompt, _replacement_text);
    }

    StringBuilder sb = new StringBuilder(prompt);
    for(int counter = 0; counter < _num_choices; counter++)
    {
      sb.Append(choice_indent);
      sb.Append(_choice_index == counter ? "<#00ffff><sprite=12><i>" : "<#555555>");
      sb.Append(_choice_string_array[counter + 1]);
      sb.Append(_choice_index == counter ? "</i></color>" : "</color>");
    }
    sb.Replace("\\n", "\n");
    return sb.ToString();
  }

  private static string _StripOutSpecialTags(string text)
  {
    return DialoguerLogic._regex_remove_control_tags.Replace(text, string.Empty);
  }

  private DialoguerLogic _GetNewDialoguer()
  {
    // Round robin that skips bubbles busy with background talk. Example: from index 0 the search
    // starts at 1; if 1 is busy and 2 is free, 2 is used. With all three busy, the first candidate
    // is returned anyway.
    dialoguer_index = (dialoguer_index + 1) % 3;
    for(int counter = 0; counter < 3; counter++)
    {
      bool is_busy = dialoguers[(dialoguer_index + counter) % 3].performing_bg_talk;
      if(!is_busy)
      {
        dialoguer_index = (dialoguer_index + counter) % 3;
        return dialoguers[dialoguer_index];
      }
    }
    return dialoguers[dialoguer_index];
  }

  private void _AddChildProcess(DialoguerLogic dialoguer)
  {
    _child_processes[_child_count] = dialoguer;
    _child_count++;
  }

  private void _CloseChildren()
  {
    // Scans every slot instead of relying on _child_count, exiting and clearing each live child.
    for(int counter = 0; counter < _child_processes.Length; counter++)
    {
      if(_child_processes[counter] != null)
      {
        _child_processes[counter].Exit();
        _child_processes[counter] = null;
      }
    }
    _child_count = 0;
  }

  private void _CloseCurrDialoguer()
  {
    if(curr_dialoguer != null)
    {
      curr_dialoguer.Exit();
      curr_dialoguer = null;
    }
  }

  /// <summary>
  /// References are dropped first, then every active bubble exits, including those doing background
  /// talk.
  /// </summary>
  public void CloseAllDialoguers()
  {
    curr_dialoguer = null;
    for(int counter = 0; counter < _child_processes.Length; counter++)
    {
      _child_processes[counter] = null;
    }
    _child_count = 0;

    if(dialoguer0.isActiveAndEnabled)
    {
      dialoguer0.Exit();
    }
    if(dialoguer1.isActiveAndEnabled)
    {
      dialoguer1.Exit();
    }
    if(dialoguer2.isActiveAndEnabled)
    {
      dialoguer2.Exit();
    }
  }

  private bool _CurrDialoguerIsFinished()
  {
    // No main bubble counts as finished, so advancing is not held up.
    if(curr_dialoguer == null)
    {
      return true;
    }
    return curr_dialoguer.is_finished;
  }
  #endregion

  #region Script Action Handlers
  /// <summary>
  /// Pass one recycles finished actions and returns false at the first one still running; slots
  /// already recycled stay empty. If none is running, pass two runs the last instruction of every
  /// remaining last-action entry and recycles it, so last-action steps fire together once all
  /// blocking actions reach that point. An empty array returns true.
  /// </summary>
  private bool _BlockingActionsAreDone()
  {
    int last_action_count = 0;
    for(int counter = 0; counter < _blocking_actions.Length; counter++)
    {
      if(_blocking_actions[counter] != null)
      {
        ScriptActionStatus status = _blocking_actions[counter].GetStatus();
        if(status == ScriptActionStatus.FINISHED)
        {
          _blocking_actions[counter].RecycleMe();
          _blocking_actions[counter] = null;
        }
        else if(status == ScriptActionStatus.LAST_ACTION)
        {
          last_action_count++;
        }
        else
        {
          return false;
        }
      }
    }

    if(last_action_count > 0)
    {
      for(int counter = 0; counter < _blocking_actions.Length; counter++)
      {
        if(_blocking_actions[counter] != null)
        {
          _blocking_actions[counter].ExecuteLastInstruction();
          _blocking_actions[counter].RecycleMe();
          _blocking_actions[counter] = null;
        }
      }
    }
    return true;
  }

  /// <summary>
  /// Lets a last-action entry finish early when its own subject reports it is done. Casting both
  /// sides to object forces a reference comparison, bypassing any overloaded equality.
  /// </summary>
  public void BroadcastToPendingBlockingActions(IScriptActionMoveable _finished_sa_moveable)
  {
    for(int counter = 0; counter < _blocking_actions.Length; counter++)
    {
      if(_blocking_actions[counter] == null)
        continue;

      if(_blocking_actions[counter].GetStatus() != ScriptActionStatus.LAST_ACTION)
        continue;

      if((object)_finished_sa_moveable != (object)_blocking_actions[counter].Get_SA_Subject())
        continue;

      _blocking_actions[counter].ExecuteLastInstruction();
      _blocking_actions[counter].RecycleMe();
      _blocking_actions[counter] = null;
    }
  }

  /// <summary>
  /// Only a built entry is queued; a null or empty builder is reset to null, after which later
  /// non-blocking actions no longer record their slots.
  /// </summary>
  private void _AddOnDoneStringToQueue()
  {
    if(string.IsNullOrEmpty(_on_done_do_string))
    {
      _on_done_do_string = null;
      return;
    }

    for(int counter = 0; counter < _queued_actions.Length; counter++)
    {
      if(_queued_actions[counter] == null)
      {
        _queued_actions[counter] = _on_done_do_string;
        _on_done_do_string = null;
      }
    }
  }

  /// <summary>
  /// Takes the first free slot. While an ON_DONE entry is being built, non-blocking slots are
  /// appended: with slots 0 and 1 taken, the action goes to 2 and "2," is added. A full array
  /// throws.
  /// </summary>
  private void _AddScriptAction(IScriptAction script_action, bool non_block)
  {
    IScriptAction[] action_queue = non_block ? _non_blocking_actions : _blocking_actions;
    for(int counter = 0; counter < action_queue.Length; counter++)
    {
      if(action_queue[counter] == null)
      {
        action_queue[counter] = script_action;
        if(non_block && _on_done_do_string != null)
        {
          _on_done_do_string = _on_done_do_string + counter + ",";
        }
        return;
      }
    }

    if(non_block)
    {
      throw new Exception("Exceeded Limit of 20 Script Actions in NON-Blocking Actions Queue");
    }
    throw new Exception("Exceeded Limit of 20 Script Actions in Blocking Actions Queue");
  }

  /// <summary>
  /// Format "ANIMATE,name,first=second,face=left,spd=1.5", where the third field holds one
  /// animation or two joined by '='. Unknown face values keep AUTO, and unknown attributes throw.
  /// The subject is the IScriptActionMoveable component on the named transform, and the as-cast
  /// gives null if there is none.
  /// </summary>
  private void _HandleSA_Animate(string[] command_args, bool non_block)
  {
    string npc_name = command_args[1];
    IScriptActionMoveable subject = name_transform_map[npc_name].GetComponent(typeof(IScriptActionMoveable)) as IScriptActionMoveable;
    string[] anim_split = command_args[2].Split('=');
    string first_anim = anim_split[0];
    string second_anim = anim_split.Length > 1 ? anim_split[1] : null;
    FACING_BEHAVIOR facing = FACING_BEHAVIOR.AUTO;
    float speed = 1f;

    if(command_args.Length >= 4)
    {
      for(int counter = 3; counter < command_args.Length; counter++)
      {
        string[] attribute = command_args[counter].Split('=');
        switch(attribute[0])
        {
          case "face":
            if(attribute[1] == "left")
            {
              facing = FACING_BEHAVIOR.FACE_LEFT;
            }
            else if(attribute[1] == "right")
            {
              facing = FACING_BEHAVIOR.FACE_RIGHT;
            }
            else if(attribute[1] == "none")
            {
              facing = FACING_BEHAVIOR.NONE;
            }
            break;
          case "spd":
            speed = float.Parse(attribute[1]);
            break;
          default:
            throw new Exception("Unrecognized attribute for 'ANIMATE' command! Culprit: " + attribute[0]);
        }
      }
    }

    SA_AnimateLogic animate_action = sa_animator_prefab.Spawn();
    animate_action.Initialize_OneTwoStepAnimationSA(non_block, subject, first_anim, second_anim, facing, speed);
    _AddScriptAction(animate_action, non_block);
  }

  private void _HandleSA_Art(string[] command_args, bool start)
  {
    // The first argument indexes the level's parallax scrollers; a start passes all arguments on
    // to LoadCutscene.
    ParallaxScroller scroller = PT2.level_builder.parallax_scrollers[int.Parse(command_args[1])];
    if(start)
    {
      scroller.LoadCutscene(command_args);
    }
    else
    {
      scroller.EndCutscene();
    }
  }

  /// <summary>
  /// No argument or "all" clears both arrays, "block" clears only blocking and "nonblock" only
  /// non-blocking. Clearing non-blocking also drops every queued ON_DONE entry, since the slots
  /// they wait on no longer hold those actions.
  /// </summary>
  private void _HandleSA_Clear(string[] command_args)
  {
    bool clear_blocking = true;
    bool clear_non_blocking = true;
    if(command_args.Length > 1)
    {
      if(command_args[1] == "block")
      {
        clear_non_blocking = false;
      }
      else if(command_args[1] == "nonblock")
      {
        clear_blocking = false;
      }
      else if(command_args[1] != "all")
      {
        throw new Exception("SCRIPT ACTION 'SA_CLEAR' received unrecognized argument : " + command_args[1]);
      }
    }

    if(clear_non_blocking)
    {
      for(int counter = 0; counter < _non_blocking_actions.Length; counter++)
      {
        if(_non_blocking_actions[counter] == null)
          continue;
        _non_blocking_actions[counter].RecycleMe();
        _non_blocking_actions[counter] = null;
      }
      for(int counter = 0; counter < _queued_actions.Length; counter++)
      {
        _queued_actions[counter] = null;
      }
    }

    if(clear_blocking)
    {
      for(int counter = 0; counter < _blocking_actions.Length; counter++)
      {
        if(_blocking_actions[counter] == null)
          continue;
        _blocking_actions[counter].RecycleMe();
        _blocking_actions[counter] = null;
      }
    }
  }

  /// <summary>
  /// Three forms: a lone short instruction; "left" or "right" with a count and a time; or any list
  /// joined back with commas. Example: "FLIP_NPC,name,right,3,0.2" builds
  /// "right=0.2,left=0.2,right=0.2". "left" alone is 4 characters, so the count form is chosen only
  /// when its extra arguments are present.
  /// </summary>
  private void _HandleSA_FlipNpc(string[] command_args, bool non_block)
  {
    string npc_name = command_args[1];
    IScriptActionMoveable subject = name_transform_map[npc_name].GetComponent(typeof(IScriptActionMoveable)) as IScriptActionMoveable;
    string flip_instructions;
    // A lone instruction of five characters or fewer passes through unchanged.
    if(command_args[2].Length <= 5 && command_args.Length == 3)
    {
      flip_instructions = command_args[2];
    }
    else if(command_args[2] == "left" || command_args[2] == "right")
    {
      bool face_left = command_args[2] == "left";
      int flip_count = int.Parse(command_args[3]);
      float flip_time = float.Parse(command_args[4]);
      string[] flips = new string[flip_count];
      for(int counter = 0; counter < flip_count; counter++)
      {
        flips[counter] = (face_left ? "left" : "right") + "=" + flip_time;
        face_left = !face_left;
      }
      flip_instructions = string.Join(",", flips);
    }
    else
    {
      flip_instructions = string.Join(",", command_args, 2, command_args.Length - 2);
    }

    SA_AnimateLogic flip_action = sa_animator_prefab.Spawn();
    flip_action.Initialize_FlipAnimationSA(non_block, subject, flip_instructions);
    _AddScriptAction(flip_action, non_block);
  }

  /// <summary>
  /// Defaults keep the NPC at its current x, with speed 4, time -1 and sync on. "x=gale" reads
  /// gale's position when the command is parsed, not when the move runs. Returns the target so
  /// SHORT_WALK can choose a facing.
  /// </summary>
  private float _HandleSA_MoveNpc(string[] command_args, bool non_block)
  {
    string npc_name = command_args[1];
    IScriptActionMoveable subject = name_transform_map[npc_name].GetComponent(typeof(IScriptActionMoveable)) as IScriptActionMoveable;
    float target_x = subject.SA_GetTransform().position.x;
    float speed = 4f;
    float time = -1f;
    bool sync = true;

    for(int counter = 2; counter < command_args.Length; counter++)
    {
      string[] arg = command_args[counter].Split('=');
      switch(arg[0])
      {
        case "x":
          if(arg[1] == "gale")
          {
            target_x = PT2.gale_script.GetTransform().position.x;
          }
          else
          {
            target_x = float.Parse(arg[1]);
          }
          break;
        case "spd":
          speed = float.Parse(arg[1]);
          break;
        case "t":
          time = float.Parse(arg[1]);
          break;
        case "no_sync":
          sync = false;
          break;
        default:
          throw new Exception("Unrecognized arg for SA MOVE NPC command! Culprit: " + arg[0]);
      }
    }

    SA_MoveNpcLogic move_action = sa_movenpc_prefab.Spawn();
    move_action.Initialize_SimpleWalk(non_block, subject, target_x, speed, time, sync);
    _AddScriptAction(move_action, non_block);
    return target_x;
  }

  /// <summary>
  /// Rewrites the command name to MOVE_NPC and queues the move, then an animation facing the
  /// target: left if the NPC is to the right of it, otherwise right, including at an equal x. The
  /// animation is walk or run followed by idle.
  /// </summary>
  private void _HandleSA_ShortWalk(string[] command_args, bool non_block, bool is_run = false)
  {
    command_args[0] = "MOVE_NPC";
    string facing;
    float target_x = _HandleSA_MoveNpc(command_args, non_block);
    Transform npc_transform = name_transform_map[command_args[1]];
    if(npc_transform.position.x > target_x)
    {
      facing = "face=left";
    }
    else
    {
      facing = "face=right";
    }

    string[] animate_args = new string[]{ "ANIMATE", command_args[1], is_run ? "run=idle" : "walk=idle", facing };
    _HandleSA_Animate(animate_args, non_block);
  }

  /// <summary>
  /// Defaults aim 5 units straight up from the current position, with rise 0, speed 4, time -1, one
  /// jump, sync on and no delay.
  /// </summary>
  private void _HandleSA_JumpNpc(string[] command_args, bool non_block)
  {
    string npc_name = command_args[1];
    IScriptActionMoveable subject = name_transform_map[npc_name].GetComponent(typeof(IScriptActionMoveable)) as IScriptActionMoveable;
    Transform subject_transform = subject.SA_GetTransform();
    float target_x = subject_transform.position.x;
    float target_y = subject_transform.position.y + 5f;
    float speed = 4f;
    float rise = 0f;
    float time = -1f;
    bool sync = true;

    for(int counter = 2; counter < command_args.Length; counter++)
    {
      string[] arg = command_args[counter].Split('=');
      switch(arg[0])
      {
        case "x":
          target_x = float.Parse(arg[1]);
          break;
        case "y":
          target_y = float.Parse(arg[1]);
          break;
        case "rise":
          rise = float.Parse(arg[1]);
          break;
        case "t":
          time = float.Parse(arg[1]);
          break;
        case "spd":
          speed = float.Parse(arg[1]);
          break;
        case "no_sync":
          sync = false;
          break;
        default:
          throw new Exception("Unrecognized arg for SA JUMP NPC command! Culprit: " + arg[0]);
      }
    }

    SA_MoveNpcLogic jump_action = sa_movenpc_prefab.Spawn();
    jump_action.Initialize_JumpNpc(non_block, subject, target_x, target_y, rise, speed, time, 1, sync, 0f);
    _AddScriptAction(jump_action, non_block);
  }

  /// <summary>
  /// Defaults hop in place once, with rise 0.25, time 0.25, no delay and sync off. The x argument
  /// is wrapped as shown and parsed by PT2.GIS_ParseVec, and only its x is used; y and speed are
  /// passed as 0.
  /// </summary>
  private void _HandleSA_ShortHop(string[] command_args, bool non_block)
  {
    string npc_name = command_args[1];
    IScriptActionMoveable subject = name_transform_map[npc_name].GetComponent(typeof(IScriptActionMoveable)) as IScriptActionMoveable;
    float target_x = subject.SA_GetTransform().position.x;
    float rise = 0.25f;
    float time = 0.25f;
    float delay = 0f;
    int times = 1;
    bool sync = false;

    for(int counter = 2; counter < command_args.Length; counter++)
    {
      string[] arg = command_args[counter].Split('=');
      switch(arg[0])
      {
        case "rise":
          rise = float.Parse(arg[1]);
          break;
        case "x":
          target_x = PT2.GIS_ParseVec("tmx(" + arg[1] + "/0)").x;
          break;
        case "t":
          time = float.Parse(arg[1]);
          break;
        case "times":
          times = int.Parse(arg[1]);
          break;
        case "delay":
          delay = float.Parse(arg[1]);
          break;
        default:
          throw new Exception("Unrecognized arg for SA SHORT HOP command! Culprit: " + arg[0]);
      }
    }

    SA_MoveNpcLogic hop_action = sa_movenpc_prefab.Spawn();
    hop_action.Initialize_JumpNpc(non_block, subject, target_x, 0f, rise, 0f, time, times, sync, delay);
    _AddScriptAction(hop_action, non_block);
  }

  /// <summary>
  /// Defaults are gravity -25 and a terminal vertical speed of -35; sync is always on, with no
  /// argument to change it.
  /// </summary>
  private void _HandleSA_Ground(string[] command_args, bool non_block)
  {
    string npc_name = command_args[1];
    IScriptActionMoveable subject = name_transform_map[npc_name].GetComponent(typeof(IScriptActionMoveable)) as IScriptActionMoveable;
    float terminal_vy = -35f;
    float gravity = -25f;
    bool sync = true;

    for(int counter = 2; counter < command_args.Length; counter++)
    {
      string[] arg = command_args[counter].Split('=');
      switch(arg[0])
      {
        case "terminal_vy":
          terminal_vy = float.Parse(arg[1]);
          break;
        case "gravity":
          gravity = float.Parse(arg[1]);
          break;
        default:
          throw new Exception("Unrecognized arg for SA GROUND command! Culprit: " + arg[0]);
      }
    }

    SA_MoveNpcLogic ground_action = sa_movenpc_prefab.Spawn();
    ground_action.Initialize_GroundNpc(non_block, subject, gravity, terminal_vy, sync);
    _AddScriptAction(ground_action, non_block);
  }

  /// <summary>
  /// Arguments start at index 1 because there is no subject. Defaults move to point (0,0) over 1 s
  /// with tween 1. Tween names map linear to 0, easeOutQuad to 1 and easeInOutCirc to 2; other
  /// names keep the earlier value. A name or npc argument switches to following that transform, and
  /// then x, y, t and tween are ignored.
  /// </summary>
  private void _HandleSA_MoveCamera(string[] command_args, bool non_block)
  {
    float target_x = 0f;
    float target_y = 0f;
    float time = 1f;
    int tween_type = 1;
    Transform follow_target = null;

    for(int counter = 1; counter < command_args.Length; counter++)
    {
      string[] arg = command_args[counter].Split('=');
      switch(arg[0])
      {
        case "x":
          target_x = float.Parse(arg[1]);
          break;
        case "y":
          target_y = float.Parse(arg[1]);
          break;
        case "t":
          time = float.Parse(arg[1]);
          break;
        case "tween":
          if(arg[1] == "linear")
          {
            tween_type = 0;
          }
          else if(arg[1] == "easeOutQuad")
          {
            tween_type = 1;
          }
          else if(arg[1] == "easeInOutCirc")
          {
            tween_type = 2;
          }
          break;
        case "name":
        case "npc":
          if(arg[1] == "gale")
          {
            follow_target = PT2.gale_script.GetTransform();
          }
          else
          {
            follow_target = name_transform_map[arg[1]];
          }
          break;
        default:
          throw new Exception("Unrecognized arg for SA MOVE CAMERA command! Culprit: " + arg[0]);
      }
    }

    SA_ControlCameraLogic camera_action = sa_control_camera_prefab.Spawn();
    if(follow_target == null)
    {
      camera_action.Initialize_MoveToPoint(target_x, target_y, time, tween_type, non_block);
    }
    else
    {
      camera_action.Initialize_FollowNpc(follow_target, false);
    }
    _AddScriptAction(camera_action, non_block);
  }

  public void ForceAutoClose()
  {
    // Needs a main bubble; with curr_dialoguer null this throws NullReferenceException.
    curr_dialoguer.ForceAutoClose();
  }

  /// <summary>
  /// Reports the first camera action in the non-blocking array; blocking camera moves are not seen,
  /// and 0 is returned when none exists.
  /// </summary>
  public float CheckMoveCamPercentage()
  {
    for(int counter = 0; counter < _non_blocking_actions.Length; counter++)
    {
      IScriptAction action = _non_blocking_actions[counter];
      if(action == null)
        continue;

      if(action is SA_ControlCameraLogic)
      {
        SA_ControlCameraLogic camera_action = (SA_ControlCameraLogic)action;
        return camera_action.PercentDone();
      }
    }
    return 0f;
  }

  private void _HandleSA_Wait(string[] command_args, bool non_block, bool is_hacky_auto_cam = false)
  {
    // The first argument is the wait in seconds.
    float wait_time = float.Parse(command_args[1]);
    SA_SystemLogic wait_action = sa_systems_prefab.Spawn();
    wait_action.InitializeWaitTimer(non_block, wait_time, is_hacky_auto_cam);
    _AddScriptAction(wait_action, non_block);
  }

  /// <summary>
  /// Options sit in one comma field separated by '|', e.g.
  /// "BG_TALK,owner=name|time=3|voice=v|pitch=1.2". Defaults are 2 s, profile "normal" and no
  /// owner. Taking a dialoguer here advances the rotation, so the next main bubble gets a different
  /// one.
  /// </summary>
  private void _HandleSA_BgTalk(string[] command_args, string text, bool non_block)
  {
    string[] talk_args = command_args[1].Split('|');
    string voice = null;
    float pitch = 1f;
    Transform owner = null;
    float time = 2f;
    string profile = "normal";

    foreach(string talk_arg in talk_args)
    {
      string[] arg = talk_arg.Split('=');
      switch(arg[0])
      {
        case "owner":
          string owner_name = arg[1];
          if(owner_name == "gale")
          {
            owner = PT2.gale_script.GetTransform();
          }
          else
          {
            owner = name_transform_map[owner_name];
          }
          break;
        case "time":
          time = float.Parse(arg[1]);
          break;
        case "profile":
          profile = arg[1];
          break;
        case "voice":
          voice = arg[1];
          break;
        case "pitch":
          pitch = float.Parse(arg[1]);
          break;
        default:
          throw new Exception("Unrecognized arg for SA BG TALK command! Culprit: " + arg[0]);
      }
    }

    SA_BgTalkLogic bg_talk_action = sa_bgtalk_prefab.Spawn();
    bg_talk_action.Initialize(_GetNewDialoguer(), text, owner, profile, time, non_block, voice, pitch);
    _AddScriptAction(bg_talk_action, non_block);
  }

  public void AlertNonBlockingActionFinished()
  {
    bool[] finished_slots = new bool[_non_blocking_actions.Length];
    for(int counter = 0; counter < _non_blocking_actions.Length; counter++)
    {
      if(_non_blocking_actions[counter] != null 
      && _non_blocking_actions[counter].GetStatus() == ScriptActionStatus.FINISHED)
      {
        finished_slots[counter] = true;
      }
    }

    bool[] awaited_slots = new bool[_non_blocking_actions.Length];
    for(int counter = 0; counter < _queued_actions.Length; counter++)
    {
      string queued_action = _queued_actions[counter];
      if(queued_action == null)
        continue;

      bool all_finished = true;
      string[] queued_split = queued_action.Split(',');
      // The last field is the line id, so only the first Length-1 fields are slots.
      for(int index = 0; index < queued_split.Length - 1; index++)
      {
        int slot = int.Parse(queued_split[index]);
        awaited_slots[slot] = true;
        if(!finished_slots[slot])
        {
          all_finished = false;
        }
      }

      if(!all_finished)
        continue;

      for(int index = 0; index < queued_split.Length - 1; index++)
      {
        int slot = int.Parse(queued_split[index]);
        _non_blocking_actions[slot].RecycleMe();
        _non_blocking_actions[slot] = null;
      }

      int line_id = int.Parse(queued_split[queued_split.Length - 1]);
      string[] data_split = DB.lines[line_id].Split(CSV_SEPERATOR, StringSplitOptions.None);
      _ProcessTextAndCodes(data_split[1], data_split[0], null, false, false, true);
      _queued_actions[counter] = null;
      return;
    }

    for(int counter = 0; counter < awaited_slots.Length; counter++)
    {
      if(finished_slots[counter] && !awaited_slots[counter])
      {
        _non_blocking_actions[counter].RecycleMe();
        _non_blocking_actions[counter] = null;
      }
    }
  }

  public void InfoDump()
  {
    // Only clears the DebugTexter output.
    DebugTexter.Clear();
  }

  /// <summary>
  /// Stops the walk animation on every move action that GetSpawned returns from the move-action
  /// pool.
  /// </summary>
  public void HaltAllMoveNpcWalkAnimations()
  {
    List<SA_MoveNpcLogic> spawned_move_actions = PT2.director.sa_movenpc_prefab.GetSpawned();
    foreach(SA_MoveNpcLogic move_action in spawned_move_actions)
    {
      move_action.HaltWalkAnimation();
    }
  }
  #endregion

  //____OTHER_DIRECTOR_DUTIES______________________________________________________________
  private string[] _curr_options_arr = null; //Call me FX
  /// <summary>
  /// Raised by any volume change; leaving the volume page then saves the settings first.
  /// </summary>
  private bool _volume_dirty_bit = false;
  public TextMeshProUGUI options_text;
  /// <summary>
  /// The highlighted row and the first selectable row of the current page; navigation wraps between
  /// the top index and Length-2.
  /// </summary>
  private int _curr_options_index = 0;
  private int _curr_options_top_index = 0;
  /// <summary>
  /// Whole seconds of play shown on the quit page.
  /// </summary>
  private int _quit_seconds_display = 0;
  /// <summary>
  /// Set by input handling; _OptionsMenuMainLoop redraws at most once per frame and clears it.
  /// </summary>
  private bool _rerender_options = true;


  /// <summary>
  /// Chooses the desktop exit over the title screen when the quit page is confirmed.
  /// </summary>
  private bool _exit_to_desktop = false;
  /// <summary>
  /// Set when the opening menu summons the options; smart returns then hand control back to it
  /// instead of going to the main page.
  /// </summary>
  private OpeningMenuLogic _op_menu = null;
  public OpeningMenuLogic current_opening_menu;

  /// <summary>
  /// Rebind test progress: each of the four directions and confirm must be pressed once.
  /// </summary>
  private bool _screen_lock_left = false;
  private bool _screen_lock_right = false;
  private bool _screen_lock_up = false;
  private bool _screen_lock_down = false;
  private bool _screen_lock_confirm = false;
  /// <summary>
  /// Accumulates unscaled time so countdown screens redraw every 0.1 s.
  /// </summary>
  private float _fx_timer = 0f;
  /// <summary>
  /// Shared timer: counts up to 25 s in the rebind test and to 1.5 s in its closing steps, and
  /// counts down from 10.1 s on the resolution confirm page.
  /// </summary>
  private float _rebind_timer = 0f;
  /// <summary>
  /// Window size before the last resolution change, used by revert.
  /// </summary>
  private int _PREV_SCREEN_WIDTH = 0;
  private int _PREV_SCREEN_HEIGHT = 0;
  //All Action Lists Options_______________________________________
  private string[] _options_arr_main = new string[]{"OPT_MAIN", "_OPT_VIEWCONTROL", "_OPT_REBIND_control", "_OPT_ACCESS", "_OPT_SCREEN", "_OPT_VOLUME", "_OPT_QUIT", "_OPT_EXIT", "_OPT_RESUME", "_OPT_back"};
  /// <summary>
  /// Ends with the same item twice, so cancel does what choosing the bottom row does; other pages
  /// use the same pattern.
  /// </summary>
  private string[] _options_OP_menu = new string[]{"OPT_MAIN", "_OPT_VIEWCONTROL", "_OPT_REBIND_control", "_OPT_SCREEN", "_OPT_VOLUME", "_OPT_exit3", "_OPT_OP_MENU", "_OPT_OP_MENU"};
  /// <summary>
  /// Top index 2: row 1 is information and row 2 is the only selectable row.
  /// </summary>
  private string[] _options_rebind_message1 = new string[]
  {
    "__OPT_rebind_msg1", //Title
    "__OPT_rebind_msg2", //2-6 Rebind Prompt info
    "__OPT_rebind_msg3", //7
    "__OPT_rebind_msg3"  //8
  };
  /// <summary>
  /// Shown after the control mapper closes; rendering its second row draws the input test screen.
  /// </summary>
  private string[] _options_rebind_message2 = new string[]
  {
    "__OPT_rebind_msg1", //Title
    "__OPT_rebind_msg4", //2-12 Various start conditions met	DRAW CONTROLLER HERE+++++++
    "__OPT_rebind_msg3", //7
    "__OPT_rebind_msg3"  //8
  };
  private string[] _options_arr_control = new string[]
  {
    "__OPT_CONTROL_text1",
    "__OPT_CONTROL_text2",
    "__OPT_smart_return",
    "__OPT_smart_return"
  };
  /// <summary>
  /// With top index 1, entries 1 to 7 are selectable; cancel returns.
  /// </summary>
  private string[] _options_arr_screen = new string[] 
  {
    "_OPT_SCREEN",
    "__OPT_togglefullscreen",
    "__OPT_set720", 
    "__OPT_set900", 
    "__OPT_set1080",  
    "__OPT_set1440", 
    "__OPT_ACCESS_LIGHTING",
    "__OPT_smart_return",
    "__OPT_smart_return"
  };
  /// <summary>
  /// Top index 2 makes row 1 the countdown and rows 2 and 3 revert and confirm; cancel reverts.
  /// </summary>
  private string[] _options_arr_screen_res_confirm = new string[]
  {
    "__OPT_res_lock", 
    "__OPT_res_lock2",
    "__OPT_res_revert",
    "__OPT_res_confirm",
    "__OPT_res_revert"
  };
  /// <summary>
  /// Row 1 shows the play time, rows 2 and 3 cancel or confirm, and cancel goes back.
  /// </summary>
  private string[] _options_arr_quit = new string[]
  {
    "__OPT_QUIT_text1",
    "__OPT_QUIT_text2",
    "__OPT_QUIT_cancel",
    "__OPT_QUIT_confirm",
    "__OPT_QUIT_back"
  };
  /// <summary>
  /// Rows 1 and 2 are adjusted with left and right; default and return follow.
  /// </summary>
  private string[] _options_arr_vol = new string[]
  {
    "_OPT_VOLUME",
    "__OPT_VOLUME_SFX",
    "__OPT_VOLUME_BGM",
    "__OPT_VOLUME_default",
    "__OPT_VOLUME_return",
    "__OPT_VOLUME_return",
  };
  /// <summary>
  /// Top index 2: rows 2 to 13 are toggles, each sending its accessibility command.
  /// </summary>
  private string[] _options_access = new string[]
  {
    "__OPT_ACCESS_text1",
    "__OPT_ACCESS_text2",
    "__OPT_ACCESS_msg",
    "__OPT_ACCESS_shake",
    "__OPT_ACCESS_bubble",
    "__OPT_ACCESS_fish",
    "__OPT_ACCESS_cook",
    "__OPT_ACCESS_typeB",
    "__OPT_ACCESS_no_dmg_deg",
    "__OPT_ACCESS_atk",
    "__OPT_ACCESS_energy",
    "__OPT_ACCESS_food",
    "__OPT_ACCESS_combo",
    "__OPT_ACCESS_return",
    "__OPT_ACCESS_return"
  };
  /// <summary>
  /// Placeholder page shown while the control mapper is open; only its title is rendered.
  /// </summary>
  private string[] _options_nothing_arr = new string[]
  {
    "_OPT_nothing",
    "_OPT_nothing",
  };

  // ENTRY POINT +_+
  private void _OtherDirectorDuties()
  {
    // ESC key is registered as Cancel in rewired/rig. However, it might be
    // useful to have another trigger unbindable by the basic method of Controller FUx.

    bool force_start_command_from_esc_key = false;
    // Escape opens the options like SELECT when the game is not paused. CANCEL_PRESSED is cleared
    // so the same press is not also read as cancel, and the timestamp lets the menu ignore cancel
    // for 0.1 s.
    if(control.InputGetKeyDown(KeyCode.Escape) && (!PT2.game_paused))
    {
      _ESC_ENTER_pressed_time = Time.unscaledTime;
      force_start_command_from_esc_key = true;
      control.CANCEL_PRESSED = false;
    }

    //Reset Time if SELECT pressed
    if(control.SELECT_PRESSED || control.START_PRESSED)
    {
      // Zeroing the hitch timer ends any action pause this frame, before the menus below set
      // timeScale to 0, so the countdown cannot later restore timeScale to 1 under an open menu.
      _pause_time = 0f;
    }
    //Pause Action Duties
    if(action_pause_in_effect)
    {
      // Unscaled time keeps counting while timeScale is 0.
      _pause_time -= Time.unscaledDeltaTime; // Using the unscaled version.
      if(_pause_time <= 0f)
      {
        Time.timeScale = 1f;
        action_pause_in_effect = false;
      }
    }

    //Options Menu FSM Switchboard+++++++++++++++++++++++++++++++++++++++++++++
    if(PT2.game_paused && _is_SELECT_PAUSE)
    {
      // The options loop runs before the SELECT toggle, so in the frame SELECT closes the menu the
      // loop still runs once.
      _OptionsMenuMainLoop();
    }

    if(control.SELECT_PRESSED || force_start_command_from_esc_key)
    {
      if(force_start_command_from_esc_key)
      {
        control.CANCEL_PRESSED = false;
      }

      // Refused with a sound during a level load, within 1 s of a level loading, while
      // PT2.director reports an action pause, with the inventory open, or while pausing is locked.
      if(PT2.level_load_in_progress 
      || (Time.time - LevelBuildLogic.time_level_loaded) < 1f
      || PT2.director.action_pause_in_effect
      || PT2.menu.is_active
      || _player_can_pause == false )
      {
        PT2.sound_g.PlayGlobalCommonSfx(20);
        return;
      }

      if(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COOKING))
      {
        PT2.sound_g.PlayGlobalCommonSfx(20);
        return;
      }

      if(PT2.game_paused)
      {
        // A pause opened by START belongs to the inventory menu, so SELECT leaves it alone.
        if( ! _is_SELECT_PAUSE)
        {
          return;
        }

        // Leaving the accessibility or volume page with unsaved changes runs that page's return,
        // which saves, instead of closing; while a saving screen is running, SELECT is ignored.
        if(_curr_options_arr == _options_access && _accessibility_dirty_bit)
        {
          if(_ControlFn == _Options_SavingAccessibilitySettings)
          {
            return;
          }
          else
          {
            _OptionsExecuteCmd("__OPT_ACCESS_return");
            return;
          }
        }
        else if(_curr_options_arr == _options_arr_vol && _volume_dirty_bit)
        {
          if(_ControlFn == _Options_SavingVolumeSettings)
          {
            return;
          }
          else
          {
            _OptionsExecuteCmd("__OPT_VOLUME_return");
            return;
          }
        }
        else
        {
          // Only the rebind intro state can be abandoned by SELECT; any other running state blocks
          // closing.
          if(_ControlFn == _ControlRebindTransIn)
          {
            _ControlFn = null;
          }
          else if(_ControlFn != null)
          {
            return;
          }
          PT2.tv_hud.AppearPauseScreen(false, true, 0.7f);
          PT2.sound_g.PauseAllSounds(false);
          Time.timeScale = 1f;
        }
      }
      else
      {
        // The options cannot open while PT2.director is directing.
        if(PT2.director.is_directing)
        {
          PT2.sound_g.PlayGlobalCommonSfx(20);
          return;
        }

        PT2.tv_hud.AppearPauseScreen(true, true, 0.7f);
        _OptionsExecuteCmd("OPT_MAIN");
        _OptionsExecuteCmd("OPT_MAIN");
        PT2.sound_g.PauseAllSounds(true);
        Time.timeScale = 0f;
        _is_SELECT_PAUSE = true;
      }
      // Follows timeScale, so it is true after opening and false after closing.
      PT2.game_paused = Time.timeScale == 0f;
    }//End of SELECT_PRESSED

    // START toggles the inventory menu with the same kinds of guards, and is refused while a
    // SELECT pause is open.
    if(control.START_PRESSED)
    {
      if(PT2.level_load_in_progress || (Time.time - LevelBuildLogic.time_level_loaded) < 1f)
      {
        PT2.sound_g.PlayGlobalCommonSfx(20);
        return;
      }

      if(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IS_COOKING))
      {
        PT2.sound_g.PlayGlobalCommonSfx(20);
        return;
      }

      if(PT2.game_paused  && _is_SELECT_PAUSE)
      {
        PT2.sound_g.PlayGlobalCommonSfx(20);
        return;
      }

      if(_player_can_pause == false)
      {
        PT2.sound_g.PlayGlobalCommonSfx(20);
        return;
      }

      if(PT2.menu.is_active)
      {
        // While item_grid.bart_talk_timer is positive, START does nothing.
        if(PT2.menu.item_grid.bart_talk_timer > 0f)
        {
          return;
        }

        Time.timeScale = 1f;
        PT2.tv_hud.TvHudMaster_FadeIn(0.125f);
        PT2.menu.Dismiss();
        PT2.sound_g.PauseAllSounds(false);
      }
      else
      {
        if(PT2.director.is_directing)
        {
          PT2.sound_g.PlayGlobalCommonSfx(20);
          return;
        }

        Time.timeScale = 0f;
        PT2.tv_hud.TvHudMaster_FadeOut(0.125f);
        PT2.menu.TurnOn();
        PT2.sound_g.PauseAllSounds(true);
        // Marks this pause as not owned by the options menu.
        _is_SELECT_PAUSE = false;
      }
      PT2.game_paused = Time.timeScale == 0f;
   
    }//End of START_PRESSED

  }//End of OtherDirectorDuties()
  
  //OP MENU STUFF 
  public void FROM_OP_MENU_summon(OpeningMenuLogic opm)
  {
    // Options opened from the opening menu: the menu is remembered so smart returns go back to it,
    // and it must call FROM_OP_MENU_update each frame, since Update runs the loop only during a
    // SELECT pause.
    _op_menu = opm;
    PT2.tv_hud.AppearPauseScreen(true, true, 0.7f);
    _OptionsExecuteCmd("OPT_OP_MENU");
  }

  public void FROM_OP_MENU_update()
  {
    _OptionsMenuMainLoop();
  }
  //OP MENU STUFF // END

  private void _OptionsMenuMainLoop()
  {
    // A running state takes over input entirely; plain navigation resumes only when the state sets
    // _ControlFn to null.
    if(_ControlFn == null)
    {
      _Options_QueryUserInput();
    }
    else
    {
      _ControlFn();
    }

    // Redraws at most once per frame, after input or a state has changed the page.
    if(_rerender_options)
    {
      _Options_RenderText();
      _rerender_options = false;
    }
  }//End of OptionsMenuMainLoop

  #region U: Options Menu FSM______________________________________
  /// <summary>
  /// Handles one input per frame in priority order: confirm, cancel, down, up, then volume left or
  /// right. Navigation wraps inside the selectable range. Example on the main page (length 10, top
  /// index 1): down from 8 gives 9, which is not below 9, so it wraps to 1; up from 1 wraps to 8.
  /// </summary>
  private void _Options_QueryUserInput()
  {
    if(control.CONFIRM_PRESSED)
    {
      control.SilenceAllInputsThisFrame();
      _OptionsExecuteCmd(_curr_options_arr[_curr_options_index]);
      _rerender_options = true;
    }
    else if(control.CANCEL_PRESSED && (Time.unscaledTime - _ESC_ENTER_pressed_time) > 0.1f)
    {
      // Cancel is ignored for 0.1 s after Escape opened the menu, so the opening press does not
      // also close it.
      control.SilenceAllInputsThisFrame();
      _OptionsExecuteCmd(_curr_options_arr[_curr_options_arr.Length-1]);
    }
    else if (control.DPAD_D_PRESSED || control.PULSE_DOWN || control.OPTIONS_MENU_DOWN)
    {
      control.SilenceAllInputsThisFrame();
      PT2.sound_g.PlayGlobalCommonSfx(124, 1.0f, 1.25f, 1);
      _curr_options_index += 1;
      if(_curr_options_index >= _curr_options_arr.Length-1)
      {
        _curr_options_index = _curr_options_top_index;
      }
      _rerender_options = true;
    }
    else if(control.DPAD_U_PRESSED || control.PULSE_UP || control.OPTIONS_MENU_UP)
    {
      control.SilenceAllInputsThisFrame();
      PT2.sound_g.PlayGlobalCommonSfx(124, 1.0f, 1.25f, 1);
      _curr_options_index -= 1;
      if(_curr_options_index < _curr_options_top_index)
      {
        _curr_options_index = _curr_options_arr.Length-2;
      }
      _rerender_options = true;
    }
    else if(_curr_options_arr == _options_arr_vol)
    {
      // Steps of 0.05. BGM below 0.01 jumps straight to 0.05 when raised; afterwards BGM is
      // clamped to 0.0009 through 1 and SFX to 0 through 1. Other rows return without a sound or
      // redraw.
      if(control.DPAD_L_PRESSED || control.DPAD_R_PRESSED || control.PULSE_LEFT || control.PULSE_RIGHT)
      {
        if(_curr_options_index == 1) //SFX FX
        {
          _volume_dirty_bit = true;
          if(control.DPAD_L_PRESSED ||control.PULSE_LEFT)
          {
            SoundGenerator.ALL_SFX_VOL -= 0.05f;
          }
          else
          {
            SoundGenerator.ALL_SFX_VOL += 0.05f;
          }
        }
        else if(_curr_options_index == 2) // BGM
        {
          _volume_dirty_bit = true;
          if(control.DPAD_L_PRESSED || control.PULSE_LEFT)
          {
            MusicPlayerLogic.ALL_BGM_VOL -= 0.05f;
          }
          else if(MusicPlayerLogic.ALL_BGM_VOL < 0.01f)
          {
            MusicPlayerLogic.ALL_BGM_VOL = 0.05f;
          }
          else
          {
            MusicPlayerLogic.ALL_BGM_VOL += 0.05f;
          }
          PT2.sound_g.BGM_Changed();
        }
        else
        {
          return;
        }
        
        PT2.sound_g.PlayGlobalCommonSfx(124, 1.0f, 1.25f, 1);
        _rerender_options = true;
        MusicPlayerLogic.ALL_BGM_VOL = Mathf.Clamp(MusicPlayerLogic.ALL_BGM_VOL, 0.0009f, 1.0f);
        SoundGenerator.ALL_SFX_VOL = Mathf.Clamp(SoundGenerator.ALL_SFX_VOL, 0f, 1f);
      }
    }
  }
  // META FSM Controls..+++++++++++++++++++++++++++++++++++
  private void _OptionsExecuteCmd(string cmd_option)
  {
    // Dispatches a menu key. Page keys set the array and both indexes; OPT_MAIN, OPT_OP_MENU and
    // "nothing" also render at once, since they are called outside the input loop. Unknown keys do
    // nothing.
    if(cmd_option == "OPT_OP_MENU")
    {
      _curr_options_arr = _options_OP_menu;
      _curr_options_top_index = _curr_options_index = 1;
      _Options_RenderText();
    }
    else if(cmd_option == "OPT_MAIN")
    {
      _curr_options_arr = _options_arr_main;
      _curr_options_top_index = _curr_options_index = 1;
      _Options_RenderText();
    }
    else if(cmd_option == "_OPT_QUIT" || cmd_option == "_OPT_EXIT")
    {
      _exit_to_desktop = (cmd_option == "_OPT_EXIT");
      PT2.sound_g.PlayGlobalCommonSfx(122, 1.0f, 1.25f, 1);
      _curr_options_arr = _options_arr_quit;
      _curr_options_top_index = _curr_options_index = 2;
      // Play time is realtimeSinceStartup minus the file load time, truncated, less 2 s and
      // floored at 0. Example: 3600.9 s since load gives 3600 - 2 = 3598.
      _quit_seconds_display = ((int)(Time.realtimeSinceStartup - SaveFile.time_file_was_loaded)) - 2;
      if(_quit_seconds_display < 0)
      {
        _quit_seconds_display = 0;
      }
    }
    else if(cmd_option == "_OPT_VIEWCONTROL")
    {
      PT2.sound_g.PlayGlobalCommonSfx(122, 1.0f, 1.25f, 1);
      _curr_options_arr = _options_arr_control;
      _curr_options_top_index = _curr_options_index = 2;
    }
    else if(cmd_option == "_OPT_ACCESS")
    {
      // Cleared on entry so only changes made during this visit trigger a save.
      _accessibility_dirty_bit = false;
      PT2.sound_g.PlayGlobalCommonSfx(122, 1.0f, 1.25f, 1);
      _curr_options_arr = _options_access;
      _curr_options_top_index = _curr_options_index = 2;
    }
    else if(cmd_option == "__OPT_ACCESS_food")
    {
      _accessibility_dirty_bit = true;
      PT2.gale_script.SendGaleCommand(GALE_CMD.ACCESS_INSTANT_EAT, 0f);
    }
    else if(cmd_option == "__OPT_ACCESS_typeB")
    {
      _accessibility_dirty_bit = true;
      PT2.gale_script.SendGaleCommand(GALE_CMD.ACCESS_TYPE_B_CHARGE, 0f);
    }
    else if(cmd_option == "__OPT_ACCESS_no_dmg_deg")
    {
      _accessibility_dirty_bit = true;
      PT2.gale_script.SendGaleCommand(GALE_CMD.ACCESS_NO_DMG_DEGRADE, 0f);
    }
    else if(cmd_option == "__OPT_ACCESS_atk")
    {
      _accessibility_dirty_bit = true;
      PT2.gale_script.SendGaleCommand(GALE_CMD.ACCESS_ATK_STAMINA, 0f);
    }
    else if(cmd_option == "__OPT_ACCESS_energy")
    {
      _accessibility_dirty_bit = true;
      PT2.gale_script.SendGaleCommand(GALE_CMD.ACCESS_ENERGY, 0f);
    }
    else if(cmd_option == "__OPT_ACCESS_combo")
    {
      _accessibility_dirty_bit = true;
      PT2.gale_script.SendGaleCommand(GALE_CMD.ACCESS_COMBO_GUARD, 0f);
    }
    else if(cmd_option == "__OPT_ACCESS_cook")
    {
      _accessibility_dirty_bit = true;
      PT2.gale_script.SendGaleCommand(GALE_CMD.ACCESS_COOKING_HALF, 0f);
    }
    else if(cmd_option == "__OPT_ACCESS_fish")
    {
      _accessibility_dirty_bit = true;
      PT2.gale_script.SendGaleCommand(GALE_CMD.ACCESS_FISHING_NORM, 0f);
    }
    else if(cmd_option == "__OPT_ACCESS_bubble")
    {
      _accessibility_dirty_bit = true;
      PT2.gale_script.SendGaleCommand(GALE_CMD.ACCESS_BUBBLE_TILT, 0f);
    }
    else if(cmd_option == "__OPT_ACCESS_shake")
    {
      _accessibility_dirty_bit = true;
      PT2.gale_script.SendGaleCommand(GALE_CMD.ACCESS_SCREEN_SHAKE, 0f);
    }
    else if(cmd_option == "__OPT_ACCESS_msg")
    {
      _accessibility_dirty_bit = true;
      PT2.gale_script.SendGaleCommand(GALE_CMD.ACCESS_MESSAGE, 0f);
    }
    else if(cmd_option == "__OPT_ACCESS_return")
    {
      PT2.sound_g.PlayGlobalCommonSfx(123, 1.0f, 1.25f, 1);
      // Unchanged settings return at once; changed ones are saved, and the saving screen runs for
      // 1.5 s through _ControlFn.
      if(!_accessibility_dirty_bit)
      {
        _OptionsExecuteCmd("OPT_MAIN");
      }
      else
      {
        PT2.save_file.AccessibilitySave();
        _wait_time = 0f;
        _ControlFn = _Options_SavingAccessibilitySettings;
      }
    }
    else if(cmd_option == "__OPT_ACCESS_LIGHTING")
    {
      // Toggles lighting by passing the negation of the current disabled flag.
      PT2.level_builder.VideoSettings_Set("lighting_effects", ! PT2.level_builder.OPT_LIGHTING_DISABLED);
    }
    else if(cmd_option == "__OPT_VOLUME_return")
    {
      PT2.sound_g.PlayGlobalCommonSfx(123, 1.0f, 1.25f, 1);

      // Same save-or-return rule as accessibility, but it returns through smart return so the
      // opening menu gets control back when it is present.
      if(!_volume_dirty_bit)
      {
        _OptionsExecuteCmd("__OPT_smart_return");
      }
      else
      {
        PT2.save_file.SettingsSave();
        _wait_time = 0f;
        _ControlFn = _Options_SavingVolumeSettings;
      }
    }
    else if(cmd_option == "_OPT_SCREEN")
    {
      PT2.sound_g.PlayGlobalCommonSfx(122, 1.0f, 1.25f, 1);
      _curr_options_arr = _options_arr_screen;
      _curr_options_top_index = _curr_options_index = 1;
    }
    else if(cmd_option == "__OPT_togglefullscreen")
    {
      Screen.fullScreen = !Screen.fullScreen;
      // The sound follows the new fullscreen state.
      PT2.sound_g.PlayGlobalCommonSfx(Screen.fullScreen ? 12 : 13, 1.0f, 1.25f, 1);
    }
    else if(cmd_option == "__OPT_set720")
    {
      SetScreenResolution(1280, 720);
    }
    else if(cmd_option == "__OPT_set900")
    {
      SetScreenResolution(1600, 900);
    }
    else if(cmd_option == "__OPT_set1080")
    {
      SetScreenResolution(1920, 1080);
    }
    else if(cmd_option == "__OPT_set1440")
    {
      SetScreenResolution(2560, 1440);
    }
    else if(cmd_option == "__OPT_res_revert")
    {
      Debug.Log("Reverted Screen resolution!");
      // Restores the size stored by SetScreenResolution and stops the countdown state before
      // returning.
      Screen.SetResolution(_PREV_SCREEN_WIDTH, _PREV_SCREEN_HEIGHT, Screen.fullScreen);
      _ControlFn = null;
      PT2.sound_g.PlayGlobalCommonSfx(123, 1.0f, 1.25f, 1);
      _OptionsExecuteCmd("__OPT_smart_return");
    }
    else if(cmd_option == "__OPT_res_confirm")
    {
      Debug.Log("Advanced Screen resolution!");
      PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_advance", 1.0f, 1.0f, 2, false);
      _ControlFn = null;
      _OptionsExecuteCmd("__OPT_smart_return");
    }
    
    else if(cmd_option == "__OPT_QUIT_cancel" || cmd_option == "__OPT_CONTROL_return")
    {
      PT2.sound_g.PlayGlobalCommonSfx(123, 1.0f, 1.25f, 1);
      _OptionsExecuteCmd("OPT_MAIN");
    }
    else if(cmd_option == "__OPT_QUIT_confirm")
    {
      // _exit_to_desktop, set when the quit page opened, picks the destination.
      if(_exit_to_desktop)
      {
        QuitToDesktop();
      }
      else
      {
        QuitToTitleScreen();
      }
    }
    else if(cmd_option == "__OPT_VOLUME_SFX" 
    || cmd_option == "__OPT_VOLUME_BGM")
    {
      PT2.sound_g.PlayGlobalCommonSfx(125, 1.0f, 1.25f, 1);
    }
    else if(cmd_option == "__OPT_QUIT_back")
    {
      _OptionsExecuteCmd("OPT_MAIN");
      PT2.sound_g.PlayGlobalCommonSfx(123, 1.0f, 1.25f, 1);
    }
    else if(cmd_option == "__OPT_smart_return")
    {
      // Inside the pause menu this returns to the main page; from the opening menu it hands
      // control back.
      if(_op_menu == null)
      {
        if(_curr_options_arr == _options_arr_screen)
        {
          PT2.sound_g.PlayGlobalCommonSfx(123, 1.0f, 1.25f, 1);
        }
        _OptionsExecuteCmd("OPT_MAIN"); //goes back to options menu
      }
      else
      {
        _op_menu.DoThing(0); // Zero means take us out!
      }
    }
    else if(cmd_option == "_OPT_VOLUME")
    {
      Debug.Log("Entered VOLUME settings");
      // Cleared on entry so only changes made during this visit trigger a save.
      _volume_dirty_bit = false;
      PT2.sound_g.PlayGlobalCommonSfx(122, 1.0f, 1.25f, 1);
      _curr_options_arr = _options_arr_vol;
      _curr_options_top_index = _curr_options_index = 1;
    }
    else if(cmd_option == "__OPT_VOLUME_default")
    {
      // Defaults are 1 for effects and 0.7 for music, marked dirty so leaving the page saves them.
      SoundGenerator.ALL_SFX_VOL = 1f;
      MusicPlayerLogic.ALL_BGM_VOL = 0.7f;
      _volume_dirty_bit = true;
      PT2.sound_g.PlayGlobalCommonSfx(122, 1.0f, 1.25f, 1);
      PT2.sound_g.BGM_Changed();
    }
    else if(cmd_option == "_OPT_RESUME" || cmd_option == "_OPT_back")
    {
      PT2.tv_hud.AppearPauseScreen(false, true, 0.7f);
      PT2.sound_g.PauseAllSounds(false);
      Time.timeScale = 1f;
      PT2.game_paused = false;
    }
    else if(cmd_option == "_OPT_OP_MENU")
    {
      PT2.tv_hud.AppearPauseScreen(false, true, 0.7f);
      _op_menu.DesummonedOptions();
    }
    else if(cmd_option == "nothing")
    {
      _curr_options_arr = _options_nothing_arr;
      _curr_options_top_index = _curr_options_index = 1;
      _Options_RenderText();
    }
    
    else if(cmd_option == "_OPT_REBIND_control")
    {
      PT2.sound_g.PlayGlobalCommonSfx(122, 1.0f, 1.25f, 1);
      // Opens the rebind intro page and its state, which waits for a button to open the control
      // mapper or to go back.
      _curr_options_arr = _options_rebind_message1;
      _curr_options_top_index = _curr_options_index = 2;
      PT2.tv_hud.AppearPauseScreen(true, false, 0.85f);
      _ControlFn = _ControlRebindTransIn;
    }
    else if(cmd_option == "_OPT_exit3")
    {
      QuitToDesktop();
    }
  }

  /// <summary>
  /// Builds the page text. Information rows below the top index use translated text, and special
  /// rows are formatted or drawn by helpers; rendering the controls-view row or the
  /// resolution-countdown row also installs the matching _ControlFn, so opening those pages starts
  /// their states. Selectable rows are highlighted or greyed.
  /// </summary>
  private void _Options_RenderText()
  {
    if(_curr_options_arr[0] == "_OPT_VOLUME")
    {
      _Options_RenderSoundAdjust();
      return;
    }

    //Other Wise do regular stuff...
    options_text.lineSpacing = 0f;
    options_text.rectTransform.localPosition = Vector3.zero;
    // The title comes from DB.TRANSLATE_map; a key missing from it throws KeyNotFoundException.
    StringBuilder sb = new StringBuilder(DB.TRANSLATE_map[_curr_options_arr[0]] + Environment.NewLine);
    for(int counter = 1; counter < _curr_options_arr.Length - 1; counter++)
    {
      if(counter < _curr_options_top_index)
      {
        if(_curr_options_arr[counter] == "__OPT_QUIT_text2")
        {
          // The play time is inserted as {0}, formatted by MenuChoiceLogic.ParseTimePlayed.
          sb.Append(string.Format("<#d2d2d2><size=-13>" + DB.TRANSLATE_map[_curr_options_arr[counter]], 
            MenuChoiceLogic.ParseTimePlayed(_quit_seconds_display, true)) + "</size></color>" + Environment.NewLine);
        }
        else if(_curr_options_arr[counter] == "__OPT_CONTROL_text2")
        {
          _ControlFn = _ControlState_ViewControls;
          #pragma warning disable 0168
          PT2.tv_hud.AppearPauseScreen(true, false, 0.85f);
          _Control_View(sb);
          #pragma warning restore 0168
          // The controls view is drawn with extra line spacing and raised by 50 units.
          options_text.lineSpacing = 20f;
          options_text.rectTransform.localPosition = new Vector3(0f, 50f, 0f);
        }
        else if(_curr_options_arr[counter] == "__OPT_ACCESS_text2")
        {
          sb.Append(string.Format(DB.TRANSLATE_map[_curr_options_arr[counter]], Environment.NewLine));
        }
        else if(_curr_options_arr[counter] == "__OPT_rebind_msg2")
        {
          sb.Append(string.Format(DB.TRANSLATE_map[_curr_options_arr[counter]], Environment.NewLine));
        }
        else if(_curr_options_arr[counter] == "__OPT_rebind_msg4")
        {
          _ControlRebind_AddScreenLockProgress(false, false, false, false, false, "25.0");
        }
        else if(_curr_options_arr[counter] == "__OPT_res_lock2")
        {
          _ControlFn = _ControlState_ScreenResLock;
          #pragma warning disable 0168
          _RenderScreenResLockTimer(sb);
          #pragma warning restore 0168
        }
        else
        {
          sb.Append(DB.TRANSLATE_map[_curr_options_arr[counter]] + Environment.NewLine);
        }
        
      }
      else if(counter == _curr_options_index)
      {
        sb.Append("    <size=-8><sprite=12></size><#00ffff>" + 
          DB.GetMenuString(_curr_options_arr[counter]) + Environment.NewLine + "</color>");
      }
      else
      {
        sb.Append("    <#949494>" + 
          DB.GetMenuString(_curr_options_arr[counter]) + Environment.NewLine + "</color>");
      }
    }
    options_text.text = sb.ToString();
  }

  /// <summary>
  /// Volume page layout: the title, a divider, and for the two volume rows a bar from
  /// _GetSoundAdjustBar after the label.
  /// </summary>
  private void _Options_RenderSoundAdjust()
  {
    StringBuilder sb = new StringBuilder(DB.TRANSLATE_map[_curr_options_arr[0]] + Environment.NewLine 
      + "----------------------\n\n");

    for(int counter = 1; counter < _curr_options_arr.Length - 1; counter++)
    {
      if(counter == _curr_options_index)
      {
        string highlighter = "\n    <size=-8><sprite=12></size><#00ffff>";
        if(_curr_options_arr[counter] == "__OPT_VOLUME_SFX")
        {
          sb.Append(highlighter + DB.TRANSLATE_map[_curr_options_arr[counter]] + _GetSoundAdjustBar(false));
        }
        else if(_curr_options_arr[counter] == "__OPT_VOLUME_BGM")
        {
          sb.Append(highlighter + DB.TRANSLATE_map[_curr_options_arr[counter]] + _GetSoundAdjustBar(true));
        }
        else
        {
          sb.Append(highlighter + 
            DB.GetMenuString(_curr_options_arr[counter]) + Environment.NewLine + "</color>");
        }
      }      
      else // No higlight
      {
        if(_curr_options_arr[counter] == "__OPT_VOLUME_SFX")
        {
          sb.Append("\n    <#949494>" + DB.TRANSLATE_map[_curr_options_arr[counter]] + _GetSoundAdjustBar(false));
        }
        else if(_curr_options_arr[counter] == "__OPT_VOLUME_BGM")
        {
          sb.Append("\n    <#949494>" + DB.TRANSLATE_map[_curr_options_arr[counter]] + _GetSoundAdjustBar(true));
        }
        else
        {
          sb.Append("\n    <#949494>" + 
            DB.GetMenuString(_curr_options_arr[counter]) + Environment.NewLine + "</color>");
        }
      }
    }
    options_text.text = sb.ToString();
  }

  private string _GetSoundAdjustBar(bool for_music)
  {
    if(for_music)
    {
      return _ConstructSoundAdjustBar(MusicPlayerLogic.ALL_BGM_VOL) + 
        Environment.NewLine + Environment.NewLine;
    }
    else
    {
      return _ConstructSoundAdjustBar(SoundGenerator.ALL_SFX_VOL) + 
        Environment.NewLine + Environment.NewLine;
    }
  }
  /// <summary>
  /// Draws a 20-dash track with a '|' marker at percent/5. Example: 0.7 gives 70, so 14 dashes,
  /// '|', 6 dashes and "70". Values below 0.01 show as 0, which covers the BGM floor of 0.0009, and
  /// D2 pads single digits, so 5 shows as "05".
  /// </summary>
  private string _ConstructSoundAdjustBar(float value)
  {
    if(value < 0.01f)
    {
      value = 0f;
    }
    int percent_value = Mathf.RoundToInt(100f * value);
    StringBuilder sb = new StringBuilder(" : |");
    sb.Append('-', (percent_value / 5));
      sb.Append('|');
    sb.Append('-', 20 - (percent_value / 5));
    sb.Append("| : " + percent_value.ToString("D2"));
    return sb.ToString();
  }

  /// <summary>
  /// Overwrites the page text each frame until 1.5 unscaled seconds pass, then returns to the main
  /// page.
  /// </summary>
  private void _Options_SavingAccessibilitySettings()
  {
    _wait_time += Time.unscaledDeltaTime;
    options_text.text = DB.TRANSLATE_map["__OPT_ACCESS_saving"];
    if(_wait_time > 1.50f)
    {
      _ControlFn = null;
      _OptionsExecuteCmd("OPT_MAIN");
    }
  }
  /// <summary>
  /// Same as the accessibility saving screen, but it returns through smart return.
  /// </summary>
  private void _Options_SavingVolumeSettings()
  {
    _wait_time += Time.unscaledDeltaTime;
    options_text.text = DB.TRANSLATE_map["__OPT_VOLUME_saving"];
    if(_wait_time > 1.50f)
    {
      _ControlFn = null;
      _OptionsExecuteCmd("__OPT_smart_return");
    }
  }

  #endregion

  /// <summary>
  /// Picks a random uncollected item of the category and sets goto_id to the line found by that
  /// name, or to the category's FINISHED label when all are collected. Only goto_id changes, so the
  /// jump happens when the current line finishes. Any other category throws.
  /// </summary>
  public void BranchLine(string item_we_seek) // a script action requested this function
  {
    string random_choice;
    if(item_we_seek == "moon")
    {
      int moon_start = PT2.save_file.TranslateSaveIndex("MOON_FIELD_1"); //HINT, skipping forest till short rule is made
      int moon_end = PT2.save_file.TranslateSaveIndex("MOON_FINAL");
      random_choice = _GetRandomUncollectedLootName(moon_start, moon_end);
      if(random_choice == null)
      {
        random_choice = "MOON_FINISHED";
      }
    }
    else if(item_we_seek == "heart")
    {
      int heart_start = PT2.save_file.TranslateSaveIndex("HEART_PANSELO_1");
      int heart_end = PT2.save_file.TranslateSaveIndex("HEART_EX_VAULT");
      random_choice = _GetRandomUncollectedLootName(heart_start, heart_end);
      if(random_choice == null)
      {
        random_choice = "HEART_FINISHED";
      }
    }
    else if(item_we_seek == "oxy")
    {
      int oxy_start = PT2.save_file.TranslateSaveIndex("OXY_FOREST_1");
      int oxy_end = PT2.save_file.TranslateSaveIndex("OXY_EX_VAULT");
      random_choice = _GetRandomUncollectedLootName(oxy_start, oxy_end);
      if(random_choice == null)
      {
        random_choice = "OXY_FINISHED";
      }
    }
    else
    {
      throw new Exception("GIS 'BRANCH_LINE' requested a category of item that does not exist! " +
        "Culprit: " + item_we_seek);
    }

    goto_id = DB.GetLine(random_choice);
  }
  /// <summary>
  /// Scans the save bools in the inclusive range; each unset one adds the name at the same index of
  /// _fortune_map. Returns null when none remain.
  /// </summary>
  private string _GetRandomUncollectedLootName(int start_bool_index, int end_bool_index)
  {
    List<string> valid_choices = new List<string>();
    for(int counter = start_bool_index; counter <= end_bool_index; counter++)
    {
      bool loot_owned = PT2.save_file.GetBool(counter);
      if(!loot_owned)
      {
        valid_choices.Add(PT2.save_file._fortune_map[counter]);
      }
    }

    if(valid_choices.Count == 0)
    {
      return null;
    }

    int pick = Mathf.FloorToInt(UnityEngine.Random.value * (valid_choices.Count));
    return valid_choices[pick];
  }

  //_DIRECTOR_QUIT_BACK/EXIT
  public void QuitToTitleScreen()
  {
    // Pause state and time scale are reset first so the title level loads running; fishing,
    // cooking and HUD sounds are stopped before the level change.
    _is_SELECT_PAUSE = false;
    PT2.game_paused = false;
    PT2.tv_hud.AppearPauseScreen(false, true, 0.7f);
    PT2.sound_g.PauseAllSounds(false);
    Time.timeScale = 1f;

    PT2.fishing_game.ForceQuit();
    PT2.gale_script.SendGaleCommand(GALE_CMD.INTERRUPT_QUIT_COOKING, 0f);
    PT2.hud_heart.ForceCancelBlareSfx();
    PT2.hud_money.ForceSilent();

    PT2.level_builder.OpenLevel("game_start");
  }

  private bool _EXIT_COMMENCE = false;
  /// <summary>
  /// Sets _EXIT_COMMENCE so Update stops doing anything, then exits after 0.5 s; estimated time
  /// lets the delay pass while the menu holds timeScale at 0.
  /// </summary>
  public void QuitToDesktop()
  {
    _EXIT_COMMENCE = true;
    PT2.sound_g.PlayGlobalCommonSfx(24, 1.0f, 1.0f, 2);
    LeanTween.delayedCall(0.5f, _ReallyExitToDesktop)
      .setUseEstimatedTime(true);
  }
  private void _ReallyExitToDesktop()
  {
    // Application.Quit has no effect in the editor, so the flag is cleared to let the play session
    // continue.
    if(Application.isEditor)
    {
      _EXIT_COMMENCE = false;
      Application.Quit();
    }
    else
    {
      // Outside the editor the process is terminated directly.
      System.Diagnostics.Process.GetCurrentProcess().Kill();
    }
  }

  // Control Rebind methods
  private void _ControlRebind_ClosedControlMapper()
  {
    // Runs when the control mapper closes, and unsubscribes itself so each opening gets one
    // callback. The input test page starts with all flags and timers reset, and clearing
    // CONFIRM_PRESSED plus setting the timestamp keep the closing press from counting as the
    // confirm test.
    PT2.sound_g.PlayGlobalCommonSfx(122, 1.0f, 1.25f, 1);
    control.control_mapper.onScreenClosed -= _ControlRebind_ClosedControlMapper;
    _curr_options_arr = _options_rebind_message2;
    _curr_options_top_index = _curr_options_index = 2;
    _Options_RenderText();
    _screen_lock_left = false;
    _screen_lock_right = false;
    _screen_lock_up = false;
    _screen_lock_down = false;
    _screen_lock_confirm = false;
    _rebind_timer = 0f;
    _fx_timer = 0f;
    PT2.tv_hud.AppearPauseScreen(true, false, 0.85f);
    control.CONFIRM_PRESSED = false;
    _ESC_ENTER_pressed_time = Time.unscaledTime;
    _ControlFn = _ControlState_RIP1;
    if(_op_menu != null)
    {
      _op_menu.DoThing(2);
    }
  }
  /// <summary>
  /// Opens the Rewired control mapper, blanks the options page and idles in _ControlState_RIP0
  /// until the closed event moves the machine on.
  /// </summary>
  private void _ControlRebind_OpenControlMapper()
  {
    PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_advance", 1.0f, 1.0f, 2, false);
    control.control_mapper.Open();
    _OptionsExecuteCmd("nothing");
    control.control_mapper.onScreenClosed += _ControlRebind_ClosedControlMapper;
    _ControlFn = _ControlState_RIP0;
    PT2.tv_hud.AppearPauseScreen(true, false, 1.0f);
    if(_op_menu != null)
    {
      _op_menu.DoThing(1);
    }
  }
  /// <summary>
  /// Draws the whole input test screen into options_text: the title, then each test with its
  /// keyboard and joystick bindings and its passed or pending status, then the time left. With
  /// finished set, only the completion message is shown.
  /// </summary>
  private void _ControlRebind_AddScreenLockProgress(
    bool left_pass, 
    bool right_pass,
    bool up_pass,
    bool down_pass,
    bool confirm_pass,
    string time_left,
    bool finished = false)
  {
    StringBuilder sb = new StringBuilder(DB.TRANSLATE_map[_curr_options_arr[0]] + Environment.NewLine);
    if(finished)
    {
      sb.Append(string.Format(DB.TRANSLATE_map["__OPT_rebind_msg9"], Environment.NewLine));
      options_text.text = sb.ToString();
      return;
    }

    string button11 = control.ReadKeyBindingByType(ControllerType.Joystick, "DpadLeft", false);
    string button12 = control.ReadKeyBindingByType(ControllerType.Keyboard, "DpadLeft", false);
    string left_status = left_pass ? DB.TRANSLATE_map["__OPT_rebind_msg8"] : DB.TRANSLATE_map["__OPT_rebind_msg7"];

    string button21 = control.ReadKeyBindingByType(ControllerType.Joystick, "DpadRight", false);
    string button22 = control.ReadKeyBindingByType(ControllerType.Keyboard, "DpadRight", false);
    string right_status = right_pass ? DB.TRANSLATE_map["__OPT_rebind_msg8"] : DB.TRANSLATE_map["__OPT_rebind_msg7"];

    string button31 = control.ReadKeyBindingByType(ControllerType.Joystick, "DpadUp", false);
    string button32 = control.ReadKeyBindingByType(ControllerType.Keyboard, "DpadUp", false);
    string up_status = up_pass ? DB.TRANSLATE_map["__OPT_rebind_msg8"] : DB.TRANSLATE_map["__OPT_rebind_msg7"];

    string button41 = control.ReadKeyBindingByType(ControllerType.Joystick, "DpadDown", false);
    string button42 = control.ReadKeyBindingByType(ControllerType.Keyboard, "DpadDown", false);
    string down_status = down_pass ? DB.TRANSLATE_map["__OPT_rebind_msg8"] : DB.TRANSLATE_map["__OPT_rebind_msg7"];

    string button51 = control.ReadKeyBindingByType(ControllerType.Joystick, "ConfirmTalk", false);
    string button52 = control.ReadKeyBindingByType(ControllerType.Keyboard, "ConfirmTalk", false);
    string confirm_status = confirm_pass ? DB.TRANSLATE_map["__OPT_rebind_msg8"] : DB.TRANSLATE_map["__OPT_rebind_msg7"];

    string no = DB.TRANSLATE_map["__OPT_rebind_msg7"];

    sb.Append(string.Format(DB.TRANSLATE_map["__OPT_rebind_msg4"],
      Environment.NewLine, // 0
      button12, button11, //1-3. web A: _DATA_BINDING_Dpad_horizontal_Left
      left_status, //4, C# Enumeration for progress of tracking if Left Connected or no
      button22, button21, //5-7. NEXT-Right: _DATA_BINDING_Dpad_horizontal_Right
      right_status, //8, c# enum for prog right
      button32, button31, //9-11. Up: _DATA_BINDING_Dpad_Verticle_Up
      up_status, //12
      button42, button41, //13-15
      down_status, //16,
      button52, button51, // 17-19
      confirm_status, //20
      time_left
    ));// 21, "Expires in Seconds."
    options_text.text = sb.ToString();
  }

  /// <summary>
  /// Fills the translated template with the keyboard and joystick binding for every action, plus
  /// whether each kind of device is connected, and writes the result to options_text.
  /// </summary>
  private void _Control_View(StringBuilder sb)
  {
    // controller_exists(true) feeds the joystick text and controller_exists(false) the keyboard
    // text.
    string gearring_joy = control.controller_exists(true) ? DB.TRANSLATE_map["__OPT_gearring_joy"] : DB.TRANSLATE_map["__OPT_rebind_msg5"];
    string gearring_key = control.controller_exists(false) ? DB.TRANSLATE_map["__OPT_gearring_key"] : DB.TRANSLATE_map["__OPT_rebind_msg5"];

    sb.Append(string.Format(DB.TRANSLATE_map["__OPT_CONTROL_text2"],
      Environment.NewLine,
      "\n<size=+8> </size>",
      control.ReadKeyBindingByType(ControllerType.Keyboard, "ConfirmTalk", false), control.ReadKeyBindingByType(ControllerType.Joystick, "ConfirmTalk", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "CancelBack", false), control.ReadKeyBindingByType(ControllerType.Joystick, "CancelBack", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "Attack", false), control.ReadKeyBindingByType(ControllerType.Joystick, "Attack", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "Jump", false), control.ReadKeyBindingByType(ControllerType.Joystick, "Jump", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "Tool", false), control.ReadKeyBindingByType(ControllerType.Joystick, "Tool", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "Alt Tool", false), control.ReadKeyBindingByType(ControllerType.Joystick, "Alt Tool", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "Sprint", false),control.ReadKeyBindingByType(ControllerType.Joystick, "Sprint", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "Crouch", false), control.ReadKeyBindingByType(ControllerType.Joystick, "Crouch", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "Camera", false), control.ReadKeyBindingByType(ControllerType.Joystick, "Camera", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "Grab", false), control.ReadKeyBindingByType(ControllerType.Joystick, "Grab", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "Inventory", false), control.ReadKeyBindingByType(ControllerType.Joystick, "Inventory", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "Options", false), control.ReadKeyBindingByType(ControllerType.Joystick, "Options", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "DpadLeft", false), control.ReadKeyBindingByType(ControllerType.Joystick, "DpadLeft", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "DpadRight", false), control.ReadKeyBindingByType(ControllerType.Joystick, "DpadRight", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "DpadUp", false), control.ReadKeyBindingByType(ControllerType.Joystick, "DpadUp", false),
      control.ReadKeyBindingByType(ControllerType.Keyboard, "DpadDown", false), control.ReadKeyBindingByType(ControllerType.Joystick, "DpadDown", false),
      gearring_key,
      gearring_joy)); // End 50
    options_text.text = sb.ToString();
  }
  
  // REBIND FSM METHODS +++++++++++++++++
  private void _ControlRebindTransIn()
  {
    // Intro state: button checks 0 or 2 open the mapper, and check 1 returns to the previous page.
    if(control.OneTimeButtonCheck(0) || control.OneTimeButtonCheck(2))
    {
      _ControlRebind_OpenControlMapper();
    }

    if(control.OneTimeButtonCheck(1))
    {
      _ControlFn = null;
      PT2.tv_hud.AppearPauseScreen(true, false, 0.7f);
      PT2.sound_g.PlayGlobalCommonSfx(123, 1.0f, 1.25f, 1);
      _OptionsExecuteCmd("__OPT_smart_return");
    }
  }

  /// <summary>
  /// Idle while the mapper is open; its closed event moves the machine on.
  /// </summary>
  private void _ControlState_RIP0(){ }

  private void _ControlState_RIP1()
  {
    // Input test: one input is read per frame, and each direction and confirm counts once. Confirm
    // counts only 0.1 s after the mapper closed. A new pass redraws and returns at once, so the
    // all-passed check runs on the following frame; otherwise redraws are throttled to every 0.1
    // s.
    bool play_sound = false;
    if(control.DPAD_U_PRESSED)
    {
      if(_screen_lock_up == false)
      {
        _screen_lock_up = true;
        play_sound = true;
      }
    }
    else if(control.DPAD_D_PRESSED)
    {
      if(_screen_lock_down == false)
      {
        _screen_lock_down = true;
        play_sound = true;
      }
    }
    else if(control.DPAD_L_PRESSED)
    {
      if(_screen_lock_left == false)
      {
        _screen_lock_left = true;
        play_sound = true;
      }
    }
    else if(control.DPAD_R_PRESSED)
    {
      if(_screen_lock_right == false)
      {
        _screen_lock_right = true;
        play_sound = true;
      }
    }
    else if(control.CANCEL_PRESSED)
    {
      // Cancel returns before the timer advances, so that frame does not count toward the 25 s.
      PT2.sound_g.PlayGlobalCommonSfx(97, 1.0f, 1.0f, 2);
      return;
    }
    else if(control.CONFIRM_PRESSED)
    {
      if( (Time.unscaledTime - _ESC_ENTER_pressed_time) > 0.1f)
      {
        if(_screen_lock_confirm == false)
        {
          _screen_lock_confirm = true;
          play_sound = true;
        }
      }
    }

    _rebind_timer += Time.unscaledDeltaTime;
    string time_left = (25.0f - _rebind_timer).ToString("0.0");

    if(play_sound)
    {
      PT2.sound_g.PlayGlobalCommonSfx(124, 1.0f, 1.0f, 2);
      _ControlRebind_AddScreenLockProgress(_screen_lock_left, 
        _screen_lock_right,
        _screen_lock_up,
        _screen_lock_down,
        _screen_lock_confirm,
        time_left);
      return;
    }
    else
    {
      _fx_timer += Time.unscaledDeltaTime;
      if(_fx_timer > 0.1f)
      {
        _ControlRebind_AddScreenLockProgress(_screen_lock_left, 
          _screen_lock_right,
          _screen_lock_up,
          _screen_lock_down,
          _screen_lock_confirm,
          time_left);
        _fx_timer = _fx_timer - 0.1f;
      }
    }

    // All five have passed: move on to the closing steps.
    if(_screen_lock_confirm && _screen_lock_left && _screen_lock_right && _screen_lock_up && _screen_lock_down)
    {
      PT2.sound_g.PlayGlobalCommonSfx(126, 1.0f, 1.0f, 2);
      _rebind_timer = 0f;
      _ControlFn = _ControlState_RIP2;
      if(_op_menu != null)
      {
        _op_menu.DoThing(3);
      }
      return;
    }

    if(control.OneTimeButtonCheck(1))
    {
      // Pushing the timer past 25 s makes the check below reopen the mapper this frame.
      _rebind_timer = 25.01f; // Despite wait... I bet this will be useful later...
    }

    // Timing out without passing sends the player back to the mapper.
    if(_rebind_timer > 25.0f)
    {
      _ControlRebind_OpenControlMapper();
      return;
    }
  }

  /// <summary>
  /// After 1.5 s, shows the done message and saves the bindings through Rewired's user data store.
  /// </summary>
  private void _ControlState_RIP2()
  {
    _rebind_timer += Time.unscaledDeltaTime;
    if(_rebind_timer > 1.50f)
    {
      if(_op_menu != null)
      {
        PT2.tv_hud.AppearPauseScreen(true, false, 0.7f);
      }
      _rebind_timer = 0f;
      PT2.sound_g.PlayGlobalCommonSfx(124, 1.0f, 1.0f, 2);
      _ControlRebind_AddScreenLockProgress(false, false, false, false, false, null, true);
      _ControlFn = _ControlState_RIP3;
      ReInput.userDataStore.Save();
    }
  }

  private void _ControlState_RIP3()
  {
    // After another 1.5 s, returns to the main page or hands control back to the opening menu.
    _rebind_timer += Time.unscaledDeltaTime;
    if(_rebind_timer > 1.50f)
    {
      _rebind_timer = 0f;
      _ControlFn = null;
      PT2.tv_hud.AppearPauseScreen(true, false, 0.7f);
      PT2.sound_g.PlayGlobalUncommonSfx("intro_menu_advance", 1.0f, 1.0f, 2, false);
      if(_op_menu != null)
      {
        PT2.tv_hud.AppearPauseScreen(false, false, 0.7f);
        _op_menu.DoThing(4);
      }
      else
      {
        _OptionsExecuteCmd("OPT_MAIN");
      }
    }
  }

  // View Key Bindings Method
  private void _ControlState_ViewControls()
  {
    // OneTimeButtonCheck(4) only forces a redraw. Confirm runs the selected row and cancel the
    // last one; if both come in one frame, both run, confirm first.
    if(control.OneTimeButtonCheck(4))
    {
      _rerender_options = true;
    }

    bool decision_is_made = false;
    if(control.CONFIRM_PRESSED)
    {
      control.SilenceAllInputsThisFrame();
      _OptionsExecuteCmd(_curr_options_arr[_curr_options_index]);
      decision_is_made = true;
    }
    if(control.CANCEL_PRESSED)
    {
      control.SilenceAllInputsThisFrame();
      _OptionsExecuteCmd(_curr_options_arr[_curr_options_arr.Length-1]);
      decision_is_made = true;
    }
    
    if(decision_is_made)
    {
      _ControlFn = null;
      PT2.tv_hud.AppearPauseScreen(true, false, 0.7f);
      if(_op_menu == null)
      {
        PT2.sound_g.PlayGlobalCommonSfx(123, 1.0f, 1.25f, 1);
      }
    }
  }

  /// <summary>
  /// Countdown page: ordinary navigation still works through _Options_QueryUserInput, the timer
  /// counts down in unscaled time, and the page redraws every 0.1 s so the remaining time updates.
  /// </summary>
  private void _ControlState_ScreenResLock()
  {
    // Left unanswered until the countdown runs out, the resolution reverts as "Revert" does.
    if(_rebind_timer <= 0f)
    {
      _OptionsExecuteCmd("__OPT_res_revert");
      return;
    }
    _Options_QueryUserInput();
    _rebind_timer -= Time.unscaledDeltaTime;
    _fx_timer += Time.unscaledDeltaTime;
    if(_fx_timer > 0.1f)
    {
      _rerender_options = true;
      _fx_timer = _fx_timer - 0.1f;
    }
  }

  /// <summary>
  /// Fills the template with a line break and the remaining time to one decimal place.
  /// </summary>
  private void _RenderScreenResLockTimer(StringBuilder sb)
  {
    sb.Append(string.Format(DB.TRANSLATE_map["__OPT_res_lock2"], Environment.NewLine,
      _rebind_timer.ToString("0.0")));
  }

  /// <summary>
  /// Refuses sizes wider or taller than the last entry of Screen.resolutions. Otherwise it stores
  /// the current size for revert, applies the new one and opens the confirm page with a 10.1 s
  /// countdown. Example: with a 1920x1080 last entry, 2560x1440 is refused.
  /// </summary>
  private void SetScreenResolution(int new_width, int new_height)
  {
    int default_choice_index = Screen.resolutions.Length-1;
    int prev_width = Screen.resolutions[default_choice_index].width;
    int prev_height = Screen.resolutions[default_choice_index].height;

    if(new_width > prev_width || new_height > prev_height)
    {
      PT2.sound_g.PlayGlobalCommonSfx(97, 1.0f, 1.0f, 2);
      return;
    }

    _PREV_SCREEN_WIDTH = Screen.width;
    _PREV_SCREEN_HEIGHT = Screen.height;
    Screen.SetResolution(new_width, new_height, Screen.fullScreen);
    PT2.sound_g.PlayGlobalCommonSfx(122, 1.0f, 1.25f, 1);
    _curr_options_arr = _options_arr_screen_res_confirm;
    _curr_options_top_index = _curr_options_index = 2;
    _fx_timer = 0f;
    _rebind_timer = 10.1f;
  }
  #region Central Language Feature
  /// <summary>
  /// Returns the primary or secondary font for DB.GAME_LANGUAGE, loaded from Resources by path;
  /// unlisted languages get the default pair, and a missing asset gives null.
  /// </summary>
  public TMP_FontAsset RetrieveFontAsset(bool get_primary)
  {
    if(DB.GAME_LANGUAGE == "RUSSIAN")
    {
      if(get_primary)
      {
        return (TMP_FontAsset) Resources.Load("Text/RU_Pixel_Phoeno_SDF",typeof(TMP_FontAsset));
      }
      return (TMP_FontAsset) Resources.Load("Text/RU_Pixel_Phoeno_SDF2", typeof(TMP_FontAsset));
    }

    if(DB.GAME_LANGUAGE == "FRENCH")
    {
      if(get_primary)
      {
        return (TMP_FontAsset) Resources.Load("Text/EXT_PixelOperator SDF", typeof(TMP_FontAsset));
      }
      return (TMP_FontAsset) Resources.Load("Text/EXT_PixelOperator-Bold SDF", typeof(TMP_FontAsset));
    }

    if(DB.GAME_LANGUAGE == "PORTUGUESE")
    {
      if(get_primary)
      {
        return (TMP_FontAsset) Resources.Load("Text/EXT_PixelOperator SDF", typeof(TMP_FontAsset));
      }
      return (TMP_FontAsset) Resources.Load("Text/EXT_PixelOperator-Bold SDF", typeof(TMP_FontAsset));
    }

    if(DB.GAME_LANGUAGE == "SPANISH")
    {
      if(get_primary)
      {
        return (TMP_FontAsset) Resources.Load("Text/EXT_PixelOperator SDF", typeof(TMP_FontAsset));
      }
      return (TMP_FontAsset) Resources.Load("Text/EXT_PixelOperator-Bold SDF", typeof(TMP_FontAsset));
    }

    if(DB.GAME_LANGUAGE == "GERMAN")
    {
      if(get_primary)
      {
        return (TMP_FontAsset) Resources.Load("Text/EXT_PixelOperator SDF", typeof(TMP_FontAsset));
      }
      return (TMP_FontAsset) Resources.Load("Text/EXT_PixelOperator-Bold SDF", typeof(TMP_FontAsset));
    }

    if(DB.GAME_LANGUAGE == "JAPANESE")
    {
      if(get_primary)
      {
        return (TMP_FontAsset) Resources.Load("Text/JF-Dot-MPlus12 SDF", typeof(TMP_FontAsset));
      }
      return (TMP_FontAsset) Resources.Load("Text/JF-Dot-MPlus12 SDF Second", typeof(TMP_FontAsset));
    }

    if(DB.GAME_LANGUAGE == "CHINESE")
    {
      if(get_primary)
      {
        return (TMP_FontAsset) Resources.Load("Text/Unifont_SimplilifedChinese SDF", typeof(TMP_FontAsset));
      }
      return (TMP_FontAsset) Resources.Load("Text/Unifont_SimplilifedChinese SDF Second", typeof(TMP_FontAsset));
    }
    // Default for ENGLISH
    if(get_primary)
    {
      return (TMP_FontAsset) Resources.Load("Text/Arcadepix Plus 5 SDF", typeof(TMP_FontAsset));
    }
    return (TMP_FontAsset) Resources.Load("Text/REGUPIX_B SDF", typeof(TMP_FontAsset));
  }

  /// <summary>
  /// Sets the per-language item-name markup, subcommand prefix and binding-box flag, and loads the
  /// matching ControlMapper language data. Japanese and Chinese use larger sizes and the box flag;
  /// only Japanese sets a subcommand prefix.
  /// </summary>
  public void SetFontAssociatedParameters()
  {
    if(DB.GAME_LANGUAGE == "FRENCH")
    {
      DB.LANG_use_asia_binding_boxes = false;
      DB.LANG_item_name_prefix = "<b><size=15><#ffffff>";
      DB.LANG_item_name_suffix = "</color></size></b>\n<#d7d7d7><size=+2><sprite=15></size>";
      DB.LANG_subcommand_prefix = string.Empty;
      control.control_mapper.language = (Rewired.UI.ControlMapper.LanguageData) Resources.Load("Text/ControlMappingsFrench", typeof(Rewired.UI.ControlMapper.LanguageData));
    }
    else if(DB.GAME_LANGUAGE == "RUSSIAN")
    {
      DB.LANG_use_asia_binding_boxes = false;
      DB.LANG_item_name_prefix = "<b><size=15><#ffffff>";
      DB.LANG_item_name_suffix = "</color></size></b>\n<#d7d7d7><size=+2><sprite=15></size>";
      DB.LANG_subcommand_prefix = string.Empty;
      control.control_mapper.language = (Rewired.UI.ControlMapper.LanguageData) Resources.Load("Text/ControlMappingsRussian", typeof(Rewired.UI.ControlMapper.LanguageData));
    }
    else if(DB.GAME_LANGUAGE == "SPANISH")
    {
      DB.LANG_use_asia_binding_boxes = false;
      DB.LANG_item_name_prefix = "<b><size=15><#ffffff>";
      DB.LANG_item_name_suffix = "</color></size></b>\n<#d7d7d7><size=+2><sprite=15></size>";
      DB.LANG_subcommand_prefix = string.Empty;
      control.control_mapper.language = (Rewired.UI.ControlMapper.LanguageData) Resources.Load("Text/ControlMappingsSpanish", typeof(Rewired.UI.ControlMapper.LanguageData));
    }
    else if(DB.GAME_LANGUAGE == "PORTUGUESE")
    {
      DB.LANG_use_asia_binding_boxes = false;
      DB.LANG_item_name_prefix = "<b><size=15><#ffffff>";
      DB.LANG_item_name_suffix = "</color></size></b>\n<#d7d7d7><size=+2><sprite=15></size>";
      DB.LANG_subcommand_prefix = string.Empty;
      control.control_mapper.language = (Rewired.UI.ControlMapper.LanguageData) Resources.Load("Text/ControlMappingsPortuguese", typeof(Rewired.UI.ControlMapper.LanguageData));
    }
    else if(DB.GAME_LANGUAGE == "GERMAN")
    {
      DB.LANG_use_asia_binding_boxes = false;
      DB.LANG_item_name_prefix = "<b><size=15><#ffffff>";
      DB.LANG_item_name_suffix = "</color></size></b>\n<#d7d7d7><size=+2><sprite=15></size>";
      DB.LANG_subcommand_prefix = string.Empty;
      control.control_mapper.language = (Rewired.UI.ControlMapper.LanguageData) Resources.Load("Text/ControlMappingsGerman", typeof(Rewired.UI.ControlMapper.LanguageData));
    }
    else if(DB.GAME_LANGUAGE == "JAPANESE")
    {
      DB.LANG_use_asia_binding_boxes = true;
      DB.LANG_item_name_prefix = "<b><size=17><#ffffff>"; 
      DB.LANG_item_name_suffix = "</color></size></b>\n<#d7d7d7><size=+8><sprite=15></size><size=16>";
      DB.LANG_subcommand_prefix = "<size=+4>";
      control.control_mapper.language = (Rewired.UI.ControlMapper.LanguageData) Resources.Load("Text/ControlMappingsJapanese", typeof(Rewired.UI.ControlMapper.LanguageData));
    }
    else if(DB.GAME_LANGUAGE == "CHINESE")
    {
      DB.LANG_use_asia_binding_boxes = true;
      DB.LANG_item_name_prefix = "<b><size=17><#ffffff>"; 
      DB.LANG_item_name_suffix = "</color></size></b>\n<#d7d7d7><size=+8><sprite=15></size><size=16>";
      DB.LANG_subcommand_prefix = string.Empty;
      control.control_mapper.language = (Rewired.UI.ControlMapper.LanguageData) Resources.Load("Text/ControlMappingsChinese", typeof(Rewired.UI.ControlMapper.LanguageData));
    }
    // Default for English
    else
    {
      DB.LANG_use_asia_binding_boxes = false;
      DB.LANG_item_name_prefix = "<b><size=15><#ffffff>"; 
      DB.LANG_item_name_suffix = "</color></size></b>\n<#d7d7d7><size=+4><sprite=15></size>";
      DB.LANG_subcommand_prefix = string.Empty;
      control.control_mapper.language = (Rewired.UI.ControlMapper.LanguageData) Resources.Load("Text/ControlMappingsEnglish", typeof(Rewired.UI.ControlMapper.LanguageData));
    }
  }

  /// <summary>
  /// Saves the settings before reloading game data, then swaps the fonts.
  /// </summary>
  public void ChangeLang()
  {
    PT2.save_file.SettingsSave();
    DB.ReloadGameData();
    SwapAllFonts();
  }

  /// <summary>
  /// Applies both fonts to the opening menu when present, the message texts, all three dialoguers,
  /// the inventory and subcommand texts, the options text and the map name. Opening-menu file slots
  /// 0 to 3 get their save summaries again, and slots 6 to 8 get none.
  /// </summary>
  public void SwapAllFonts()
  {
    TMP_FontAsset _primary = RetrieveFontAsset(true);
    TMP_FontAsset _secondary = RetrieveFontAsset(false);
    // Opening Menu
    if(current_opening_menu != null)
    {
      current_opening_menu.info_text.font = _secondary;
      current_opening_menu.info_text.text = DB.TRANSLATE_map["OP_SELECT"];
      current_opening_menu.menu_choices[0].Init(0, null, SaveFile.file_0_string_data, _secondary);
      current_opening_menu.menu_choices[1].Init(1, null, SaveFile.file_1_string_data, _secondary);
      current_opening_menu.menu_choices[2].Init(2, null, SaveFile.file_2_string_data, _secondary);
      current_opening_menu.menu_choices[3].Init(3, null, SaveFile.file_3_string_data, _secondary);

      current_opening_menu.menu_choices[6].Init(6, null, null, _secondary);
      current_opening_menu.menu_choices[7].Init(7, null, null, _secondary);
      current_opening_menu.menu_choices[8].Init(8, null, null, _secondary);
    }

    // Tv Hud
    for(int counter = 0; counter < 3; counter++)
    {
      PT2.display_messages._msg_texts[counter].font = _primary;
    }

    // Three Dialogues
    dialoguer0.text_mesh_pro.font = _primary;
    dialoguer1.text_mesh_pro.font = _primary;
    dialoguer2.text_mesh_pro.font = _primary;

    // Inventory Menu
    PT2.menu.item_grid._menu_name_text.font = _secondary;
    PT2.menu.item_grid._text.font = _primary;
    PT2.sub_commands._text.font = _primary;

    //Options Menu
    options_text.font = _secondary;

    //Pause Map Name
    PT2.map_name._map_name_text.font = _primary;
  }
  #endregion

  /// <summary>
  /// Level 1 turns on all six accessibility helpers; 2 leaves no-damage-degrade and combo guard
  /// off; 3 keeps only instant eat and attack stamina; 4 keeps only instant eat; any other value
  /// turns all of them off and also clears the ACTIVATED_ACCESS save flag. The settings are saved
  /// at the end.
  /// </summary>
  public void IntroSetDifficultyLevel(int difficulity_level)
  {
    if(difficulity_level == 1) // EASY
    {
      _SetAccessOn(true, GALE_QUERY_STATUS.ACCESS_INSTANT_EAT, GALE_CMD.ACCESS_INSTANT_EAT);
      _SetAccessOn(true, GALE_QUERY_STATUS.ACCESS_ATTACK_STAMINA, GALE_CMD.ACCESS_ATK_STAMINA);
      _SetAccessOn(true, GALE_QUERY_STATUS.ACCESS_ENERGY, GALE_CMD.ACCESS_ENERGY);
      _SetAccessOn(true, GALE_QUERY_STATUS.ACCESS_NO_DMG_DEGRADE, GALE_CMD.ACCESS_NO_DMG_DEGRADE);
      _SetAccessOn(true, GALE_QUERY_STATUS.ACCESS_COMBO_GUARD, GALE_CMD.ACCESS_COMBO_GUARD);
      _SetAccessOn(true, GALE_QUERY_STATUS.ACCESS_MESSAGE, GALE_CMD.ACCESS_MESSAGE);
    }
    else if(difficulity_level == 2) // BEGINNER
    {
      _SetAccessOn(true, GALE_QUERY_STATUS.ACCESS_INSTANT_EAT, GALE_CMD.ACCESS_INSTANT_EAT);
      _SetAccessOn(true, GALE_QUERY_STATUS.ACCESS_ATTACK_STAMINA, GALE_CMD.ACCESS_ATK_STAMINA);
      _SetAccessOn(true, GALE_QUERY_STATUS.ACCESS_ENERGY, GALE_CMD.ACCESS_ENERGY);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_NO_DMG_DEGRADE, GALE_CMD.ACCESS_NO_DMG_DEGRADE);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_COMBO_GUARD, GALE_CMD.ACCESS_COMBO_GUARD);
      _SetAccessOn(true, GALE_QUERY_STATUS.ACCESS_MESSAGE, GALE_CMD.ACCESS_MESSAGE);
    }
    else if(difficulity_level == 3) // STANDARD
    {
      _SetAccessOn(true, GALE_QUERY_STATUS.ACCESS_INSTANT_EAT, GALE_CMD.ACCESS_INSTANT_EAT);
      _SetAccessOn(true, GALE_QUERY_STATUS.ACCESS_ATTACK_STAMINA, GALE_CMD.ACCESS_ATK_STAMINA);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_ENERGY, GALE_CMD.ACCESS_ENERGY);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_NO_DMG_DEGRADE, GALE_CMD.ACCESS_NO_DMG_DEGRADE);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_COMBO_GUARD, GALE_CMD.ACCESS_COMBO_GUARD);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_MESSAGE, GALE_CMD.ACCESS_MESSAGE);
    }
    else if(difficulity_level == 4) // HARD
    {
      _SetAccessOn(true, GALE_QUERY_STATUS.ACCESS_INSTANT_EAT, GALE_CMD.ACCESS_INSTANT_EAT);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_ATTACK_STAMINA, GALE_CMD.ACCESS_ATK_STAMINA);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_ENERGY, GALE_CMD.ACCESS_ENERGY);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_NO_DMG_DEGRADE, GALE_CMD.ACCESS_NO_DMG_DEGRADE);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_COMBO_GUARD, GALE_CMD.ACCESS_COMBO_GUARD);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_MESSAGE, GALE_CMD.ACCESS_MESSAGE);
    }
    else // IRONMAN
    {
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_INSTANT_EAT, GALE_CMD.ACCESS_INSTANT_EAT);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_ATTACK_STAMINA, GALE_CMD.ACCESS_ATK_STAMINA);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_ENERGY, GALE_CMD.ACCESS_ENERGY);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_NO_DMG_DEGRADE, GALE_CMD.ACCESS_NO_DMG_DEGRADE);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_COMBO_GUARD, GALE_CMD.ACCESS_COMBO_GUARD);
      _SetAccessOn(false, GALE_QUERY_STATUS.ACCESS_MESSAGE, GALE_CMD.ACCESS_MESSAGE);
      PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("ACTIVATED_ACCESS"), false);
    }
    PT2.save_file.AccessibilitySave();
  }

  /// <summary>
  /// The same command is sent to turn a helper on or off, so the current state is queried first and
  /// the command is sent only when it differs.
  /// </summary>
  private void _SetAccessOn(bool turn_on, GALE_QUERY_STATUS status, GALE_CMD access_cmd)
  {
    if(turn_on && !PT2.gale_script.QueryStatus(status))
    {
      PT2.gale_script.SendGaleCommand(access_cmd, 0f);
    }
    else if(!turn_on && PT2.gale_script.QueryStatus(status))
    {
      PT2.gale_script.SendGaleCommand(access_cmd, 0f);
    }
  }
}
