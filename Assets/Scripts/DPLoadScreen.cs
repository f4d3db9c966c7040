using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene loader that shows a load-screen scene first. The load screen is shown for at least one
/// frame, then the wanted scene replaces it. Lives on its own object that survives scene loads.
/// </summary>
public class DPLoadScreen : MonoBehaviour
{
    private static DPLoadScreen _instance;

    public static DPLoadScreen Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject obj = new GameObject("DPLoadScreen");
                DontDestroyOnLoad(obj);
                _instance = obj.AddComponent<DPLoadScreen>();
            }
            return _instance;
        }
    }

    private string _pending_scene;
    private bool _load_screen_built;

    public void LoadLevel(string scene_name, bool skip_load_screen, string load_screen_scene)
    {
        if (skip_load_screen)
        {
            _pending_scene = null;
            SceneManager.LoadScene(scene_name);
            return;
        }
        // The load screen is built at the end of this frame; Update loads the wanted scene on a
        // later frame.
        _pending_scene = scene_name;
        _load_screen_built = false;
        SceneManager.LoadScene(load_screen_scene);
    }

    void Update()
    {
        if (_pending_scene != null)
        {
            // Skip the frame the request was made in, so the load screen is up for a frame.
            if (!_load_screen_built)
            {
                _load_screen_built = true;
                return;
            }
            string scene_name = _pending_scene;
            _pending_scene = null;
            SceneManager.LoadScene(scene_name);
        }
    }
}
