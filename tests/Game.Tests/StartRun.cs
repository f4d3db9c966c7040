// What the tests run from the program's start share: a save folder of their own, a slot written as the game writes it,
// the start booted and the title menu confirmed until the slot's level is open, and the engine reset after.
using System;
using System.IO;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public abstract class StartRun : IDisposable
{
	protected readonly string save_dir;
	readonly ITestOutputHelper _out;

	protected StartRun(ITestOutputHelper output = null)
	{
		save_dir = Path.Combine(Path.GetTempPath(), GetType().Name.ToLowerInvariant() + "-" + Guid.NewGuid().ToString("N"));
		_out = output;
	}

	public virtual void Dispose()
	{
		Engine.Reset();
		try { Directory.Delete(save_dir, true); } catch (IOException) { }
	}

	/// <summary>A new game's save string (SaveFile's own) whose level field names the level, with the given fields changed.</summary>
	protected static string NewGame(string level, params (int field, string value)[] set)
	{
		string[] fields = new SaveFile()._NS_CreateEmptySaveString().Split(',');
		fields[0] = level;
		foreach ((int field, string value) in set) fields[field] = value;
		return string.Join(",", fields);
	}

	/// <summary>Writes the save string to the slot as the game stores it, in the test's save folder.</summary>
	protected void WriteSlot(int slot, string save)
	{
		Directory.CreateDirectory(save_dir);
		Application.persistentDataPath = save_dir;
		new SaveDataHandler().save(save, "file_" + slot);
	}

	/// <summary>Writes slot 0, boots the start and confirms the title menu (title, slot, "Play this file?") until the
	/// slot's level is open, then runs the frames after.</summary>
	protected void OpenSlot(string save, int frames_after = 0)
	{
		string level = save.Substring(0, save.IndexOf(','));
		WriteSlot(0, save);
		Program.Boot(save_dir);
		Program.Run(30);
		for (int i = 0; i < 40 && LevelBuildLogic.level_name != level; i++)
		{
			Program.Press(KeyCode.Z, 0);
			for (int f = 0; f < 30 && LevelBuildLogic.level_name != level; f++) Program.Run(1);
		}
		Assert.Equal(level, LevelBuildLogic.level_name);
		Program.Run(frames_after);
	}

	protected static Transform Player => PT2.gale_script.GetTransform();

	protected static void Hold(KeyCode key, int frames)
	{
		Input.SetKey(key, true);
		Program.Run(frames);
		Input.SetKey(key, false);
	}

	/// <summary>The screen dump, also written to the test's output.</summary>
	protected string Dump()
	{
		string d = Program.Dump();
		_out?.WriteLine(d);
		return d;
	}
}
