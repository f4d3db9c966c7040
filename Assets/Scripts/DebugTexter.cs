/*
 * Shows debug messages as on-screen text in the TextMeshProUGUI on the same object. Two static
 * queues hold each message and its expiry time, and they must stay aligned index for index.
 * _ReconstructText joins the queued messages into the mesh text, and _RenderDebugTexts removes the
 * oldest one once Time.time passes its expiry. Awake must run before any static call that touches
 * _text_mesh. Log only forwards to Unity's console.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using TMPro;
using System.Text;

public class DebugTexter : MonoBehaviour
{
  // Class Definition -------------------------------------------------------------

  // Member Data --------------------------------------------------------------
  static DebugTexter _this;
  RectTransform _rect_transform;
  static TextMeshProUGUI _text_mesh;
  /// <summary>
  /// Parallel to _text_messages; each time belongs to the message at the same queue position, so
  /// both queues are always changed together.
  /// </summary>
  static Queue<float> _text_expiration_times = new Queue<float>();
  static Queue<string> _text_messages = new Queue<string>();
  static float default_msg_duration = 7f;

  // Unity Functions ----------------------------------------------------------
  void Awake()
  {
    
    _this = this;
    _text_mesh = GetComponent<TextMeshProUGUI>();
    _text_mesh.text = string.Empty;
    _rect_transform = GetComponent<RectTransform>();
    // Sized once in Awake to the screen size in pixels; later resolution changes are not followed.
    _rect_transform.sizeDelta = new Vector2(Screen.width, Screen.height);
  }// Awake()

  void Update()
  {
    
  }// Update

  public static void LogStackTrace(string header_msg, int num_frames=8, 
    string headline_color="fuchsia", string stacktrace_color="lime")
  {
    StackTrace st = new StackTrace(true);
    // Clamps to the frames actually available, e.g. 5 frames on the stack with num_frames 8 prints
    // 5.
    int num_frames_to_print = Mathf.Min(st.FrameCount, num_frames);
    string text = "\n";

    for(int i = 0; i < num_frames_to_print; i++)
    {
      text += string.Format(
        "<color="+stacktrace_color+">Frame {0}: {1}", i, st.GetFrame(i).ToString()) 
        + "</color>\n";
    }//for
  }// LogStackTrace

  static void _RenderDebugTexts()
  {
    if(_text_expiration_times.Count == 0)
      return;
    
    // Only the front entry is checked, so one message goes per call, and a front message with a
    // later expiry holds back those behind it.
    if(Time.time < _text_expiration_times.Peek())
      return;

    _text_expiration_times.Dequeue();
    _text_messages.Dequeue();

    // When the last message expires the mesh text is emptied.
    _ReconstructText();
  }// _RenderDebugTexts()

  public static void Clear()
  {
    _text_expiration_times.Clear();
    _text_messages.Clear();
    // Set directly, since with empty queues a rebuild would also give an empty string.
    _text_mesh.text = string.Empty;
  }//Clear()

  static void _PruneOutAllCopies(string msg_to_prune)
  {
    int count = _text_messages.Count;
    // Loops over the original count so each entry is visited once; kept entries are re-enqueued
    // and end in their old order, e.g. [a,b,a] pruned of a gives [b].
    for(int i = 0; i < count; i++)
    {
      if(_text_messages.Count > 0)
      {
        string msg = _text_messages.Dequeue();
        float timestamp = _text_expiration_times.Dequeue();

        if(msg != msg_to_prune)
        {
          _text_messages.Enqueue(msg);
          _text_expiration_times.Enqueue(timestamp);
        }//if
      }//if
    }//for
  }//_PruneOutAllCopies

  public static void Log(string exp)
  {
    UnityEngine.Debug.Log(exp);
  }// Log()

  public static void Inform(string msg, 
                            string hex_color = "ffffff",
                            bool ignore_duplicates = false,
                            bool ignore_director_mandate = false,
                            float msg_duration = -1f,
                            int filter_code = 0)
  {
    // filter_code 1 throws; every other value returns without showing anything.
    if(filter_code == 1) throw new System.Exception(
      "Clean up these stray Inform calls!"
    );
    else if(filter_code != 0) return;
    
    return;
  }//Inform

  static void _ReconstructText()
  {
    StringBuilder sb = new StringBuilder();

    foreach(string str in _text_messages)
    {
      sb.Append(str);
      // Every message gets a trailing newline, so a non-empty result ends with one.
      sb.Append("\n");
    }//foreach

    _text_mesh.text = sb.ToString();
  }// _ReconstructText
  // Class Definition ---------------------------------------------------------
}// DebugTexter
