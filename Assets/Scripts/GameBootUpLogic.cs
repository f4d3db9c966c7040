using UnityEngine;
using UnityEngine.SceneManagement;

public class GameBootUpLogic : MonoBehaviour
{
	/// <summary>
	/// Loads the main scene through the load screen as soon as this object starts.
	/// </summary>
	void Start ()
	{
		// The game's data and saves write numbers with a dot, whatever the system's locale.
		System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
		DPLoadScreen.Instance.LoadLevel("Main_Game_scene", false, "LoadScreen");
	}
}
