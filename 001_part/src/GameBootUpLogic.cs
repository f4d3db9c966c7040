using UnityEngine;
using UnityEngine.SceneManagement;

public class GameBootUpLogic : MonoBehaviour
{
	/// <summary>
	/// Loads the main scene through the load screen as soon as this object starts.
	/// </summary>
	void Start ()
	{
		DPLoadScreen.Instance.LoadLevel("Main_Game_scene", false, "LoadScreen");
	}
}
