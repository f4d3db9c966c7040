/*
 * Shows a pulsing prompt and loads the main game scene after three seconds or when Space is
 * released.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class SceneLoader : MonoBehaviour
{
    public TextMeshPro text_field;
    private float _wait_time = 0f;

    void Update()
    {
        // PingPong sends the lerp from 0 to 1 and back each two seconds, so the text fades from
        // white to clear and back.
        text_field.color = Color.Lerp(Color.white, Color.clear, Mathf.PingPong(_wait_time, 1f));
        _wait_time += Time.deltaTime;

        if (_wait_time > 3f || Input.GetKeyUp(KeyCode.Space))
        {
            LoadNewScene();
        }
    }

    void LoadNewScene()
    {
        text_field.text = "Loading...";
        SceneManager.LoadScene("Main_Game_scene");
    }
}
