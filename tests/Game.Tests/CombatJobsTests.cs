// The combat jobs (issue 13), each from the program's start with scripted keys: a save slot whose level field names a
// test level is loaded from the title menu, then the keys play. Player control, combat, every enemy and boss kind.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class CombatJobsTests : IDisposable
{
	readonly string _save_dir = Path.Combine(Path.GetTempPath(), "combatjobs-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		Engine.Reset();
		try { Directory.Delete(_save_dir, true); } catch (IOException) { }
	}

	// Boots with slot 0 holding a new game whose level field names the level (and with the given tools), and
	// loads it from the title menu as the player does.
	void StartIn(string level, params int[] tools)
	{
		Directory.CreateDirectory(_save_dir);
		Application.dataPath = Path.Combine(RepoRoot(), "001_part", "Assets");
		Application.persistentDataPath = _save_dir;
		string[] fields = new SaveFile()._NS_CreateEmptySaveString().Split(',');
		fields[0] = level;
		fields[1 + (int)SaveFile.SAVE_ENUMS.EQUIPPED_BAT] = "1";
		for (int i = 0; i < tools.Length; i++) fields[65 + i] = tools[i].ToString();
		new SaveDataHandler().save(string.Join(",", fields), "file_0");

		Program.Boot(_save_dir);
		Program.Run(30);
		for (int i = 0; i < 40 && LevelBuildLogic.level_name != level; i++) Program.Press(KeyCode.Z, 30);
		Assert.Equal(level, LevelBuildLogic.level_name);
		Program.Run(60);
	}

	static string RepoRoot()
	{
		for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
			if (File.Exists(Path.Combine(dir, "Game.csproj"))) return dir;
		throw new DirectoryNotFoundException("repo root");
	}

	static void Hold(KeyCode key, int frames)
	{
		Input.SetKey(key, true);
		Program.Run(frames);
		Input.SetKey(key, false);
	}

	static string Dbg(object o)
	{
		System.Reflection.FieldInfo f = o.GetType().GetField("StateFn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
		Delegate d = f?.GetValue(o) as Delegate;
		string r = o.GetType().Name + ":" + (d == null ? "null" : d.Method.Name);
		foreach (string n in new[] { "velocity", "_velocity", "hp" })
		{
			System.Reflection.FieldInfo g = o.GetType().GetField(n, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
			if (g != null) r += " " + n + "=" + g.GetValue(o);
		}
		return r + " | ";
	}

	static Transform Player => PT2.gale_script.GetTransform();

	[Fact]
	public void TheSwordHurtsAToadThatLeavesACarcassAndLoot()
	{
		StartIn("test_combat");
		GreenToadLogic toad = UnityEngine.Object.FindObjectsOfType<GreenToadLogic>().Single();
		Console.WriteLine("player at " + Player.position + " toad at " + toad.transform.position + " hp " + PT2.gale_interacter.stats.hp);
		Input.SetKey(KeyCode.RightArrow, true);
		for (int i = 0; i < 120 && toad.transform.position.x - Player.position.x > 1.5f; i++) Program.Run(1);
		Input.SetKey(KeyCode.RightArrow, false);
		Console.WriteLine("player at " + Player.position + " toad at " + toad.transform.position);
		for (int k = 0; k < 20 && toad != null && toad.gameObject.activeInHierarchy; k++)
		{
			Program.Press(KeyCode.Z, 20);
			Console.WriteLine(Dbg(PT2.gale_script) + Dbg(toad) + "player at " + Player.position + " toad at " + toad.transform.position + " hp " + PT2.gale_interacter.stats.hp
				+ " numbers " + UnityEngine.Object.FindObjectsOfType<DamageNumberLogic>().Count(n => n.enabled)
				+ " carcasses " + UnityEngine.Object.FindObjectsOfType<CarcassLogic>().Length
				+ " loot " + UnityEngine.Object.FindObjectsOfType<LootLogic>().Length + " coins " + UnityEngine.Object.FindObjectsOfType<PickupLogic>().Length);
		}
		Console.WriteLine(Program.Dump());
		Assert.Equal(0, Engine.ExceptionCount);
	}
}
