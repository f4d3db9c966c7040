// Stand-in for Unity's legacy GUIText component (a text label; nothing is drawn). Global, as the Mac back-end names it without `using UnityEngine`.
public class GUIText : UnityEngine.Behaviour
{
	public string text { get; set; } = "";
}
