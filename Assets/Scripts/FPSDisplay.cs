/*
 * Keeps a smoothed frame time and draws it each GUI pass as milliseconds and fps, plus a control
 * axis value, at the top centre.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;

    void Update()
    {
        // Moving average that moves 10% toward each new sample, e.g. 0.02 and a 0.01 sample give
        // 0.019.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;
 
        GUIStyle style = new GUIStyle();
 
        Rect rect = new Rect(0f, 0f, w * 0.975f, h * 0.975f);
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        style.alignment = TextAnchor.UpperCenter;
        // Below 58 fps the label turns red and larger, e.g. at 1080 px high the font is 90 instead
        // of 36.
        if(fps < 58f) {
          style.normal.textColor = Color.red;
          style.fontSize = h * 5 / 60;
        } else {
          style.normal.textColor = Color.cyan;
          style.fontSize = h * 2 / 60;
        }//if
        string text = string.Format("{0:0.0} ms [{1:0.} fps] // {2:0.000}", msec, fps,
          PT2.director.control.LEFT_RIGHT_AXIS);
        GUI.Label(rect, text, style);
    }
}
