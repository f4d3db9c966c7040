using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Engine")]
public class ZzDlgDebugTmp : StartRun
{
	readonly ITestOutputHelper o;
	public ZzDlgDebugTmp(ITestOutputHelper output) : base(output) { o = output; }
	void Show(string tag)
	{
		foreach (DialoguerLogic d in UnityEngine.Object.FindObjectsOfType<DialoguerLogic>())
			if (d.text_mesh_pro.enabled)
				System.Console.WriteLine(tag + " " + d.name + " max=" + d.text_mesh_pro.maxVisibleCharacters + " cc=" + d.text_mesh_pro.textInfo.characterCount + " fin=" + d.is_finished + " text=[" + d.text_mesh_pro.text.Replace("\n","\\n") + "]");
	}
	[Fact]
	public void Dbg()
	{
		OpenSlot(NewGame("test_dialogue"));
		Program.Run(60);
		Program.Press(KeyCode.Z, 60);
		Program.Press(KeyCode.Z, 60);
		Program.Press(KeyCode.Z, 0);
		for (int i = 0; i < 90; i++) { Program.Run(1); if (i % 5 == 0) Show("f" + i); }
		Program.Press(KeyCode.DownArrow, 10); Show("down1");
		Program.Press(KeyCode.DownArrow, 10); Show("down2");
	}
}
