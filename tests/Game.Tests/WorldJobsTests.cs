// The world jobs from the program's start: a save slot names a test level, the title menu is confirmed with
// scripted keys, and the level's dialogue, scripts, build, puzzles and world objects run through the game's code.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class WorldJobsTests : IDisposable
{
	private readonly string _saves;

	public WorldJobsTests()
	{
		_saves = Path.Combine(Path.GetTempPath(), "worldjobs-" + Guid.NewGuid().ToString("N"));
	}

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(_saves)) Directory.Delete(_saves, true);
	}

	/// <summary>
	/// Writes slot 0 as a new game whose level field is the given level, starts the program and confirms the
	/// title menu until that level is open.
	/// </summary>
	private void StartInLevel(string level)
	{
		Directory.CreateDirectory(_saves);
		Application.dataPath = Path.Combine(RepoRoot(), "001_part", "Assets");
		Application.persistentDataPath = _saves;
		string[] fields = new SaveFile()._NS_CreateEmptySaveString().Split(',');
		fields[0] = level;
		new SaveDataHandler().save(string.Join(",", fields), "file_0");

		Program.Boot(_saves);
		Program.Run(30);
		for (int i = 0; i < 40 && LevelBuildLogic.level_name != level; i++)
		{
			Program.Press(KeyCode.Z, 30);
		}
		Assert.Equal(level, LevelBuildLogic.level_name);
		// The fade back from black.
		Program.Run(60);
	}

	[Fact]
	public void DialogueRunsFromAnNpcThroughAChoice()
	{
		StartInLevel("test_dialogue");
		Console.WriteLine(Program.Dump());
		Transform npc = PT2.director.name_transform_map["tnpc"];
		Console.WriteLine("gale " + PT2.gale_script.GetTransform().position + " npc " + npc.position + " a_obj " + PT2.gale_interacter._a_interact_object);
		for (int i = 0; i < 12; i++)
		{
			Program.Press(i == 6 ? KeyCode.DownArrow : KeyCode.Z, 0);
			for (int k = 0; k < 6; k++)
			{
				Program.Run(10);
				string t = "";
				foreach (TMPro.TMP_Text x in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>()) if (x.enabled && x.text.Length > 0 && x.transform.parent.parent.name.StartsWith("Dialoguer")) t += x.transform.parent.parent.name + ":" + x.text.Replace("\n", "/") + " | ";
				string v = ""; foreach (var kv in PT2.director.var_int_map) v += kv.Key + "=" + kv.Value + " ";
				Console.WriteLine("p" + i + "." + k + " npc " + npc.position.x.ToString("0.00") + " cam " + PT2.camera_control.transform.position + " goto " + PT2.director.goto_id + " dir " + PT2.director.is_directing + " vars " + v + " :: " + t);
			}
		}
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void DevLevels()
	{
		Directory.CreateDirectory(_saves);
		Program.Boot(_saves);
		Program.Run(30);
		foreach (string lv in new[] { "test_build", "test_build2", "test_dialogue", "test_gis", "test_puzzle", "test_world" })
		{
			Console.WriteLine("==== " + lv + " exceptions so far " + Engine.ExceptionCount);
			try { PT2.GIS_ProcessInstructions("change_scene," + lv + ",9000"); } catch (Exception e) { Console.WriteLine("THROWN " + e); }
			Program.Run(120);
			Console.WriteLine(Program.Dump());
		}
	}

	private static string RepoRoot()
	{
		for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
			if (File.Exists(Path.Combine(dir, "Game.csproj")))
				return dir;
		throw new DirectoryNotFoundException("repo root");
	}
}
