// The save jobs, each from the program's start with scripted keys: a new game, loading a slot file
// written beforehand, saving at a save point, game over and reload, the options/pause menu.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SaveJobsTests : StartRun
{
	void Boot()
	{
		Program.Boot(save_dir);
		Program.Run(30);
	}

	static OpeningMenuLogic Title => UnityEngine.Object.FindObjectOfType<OpeningMenuLogic>();

	// From the logo to the file list, by confirm presses.
	static void ToFileSelect()
	{
		for (int i = 0; i < 20 && Title.info_text.text != DB.TRANSLATE_map["OP_SELECT"]; i++) Program.Press(KeyCode.Z, 30);
		Assert.Equal(DB.TRANSLATE_map["OP_SELECT"], Title.info_text.text);
	}

	// Picks the slot, confirms it, and waits for its level to open.
	static void PlaySlot(int slot)
	{
		for (int i = 0; i < slot; i++) Program.Press(KeyCode.DownArrow, 10);
		Program.Press(KeyCode.Z, 30);
		Program.Press(KeyCode.Z, 30);
		for (int i = 0; i < 400 && LevelBuildLogic.level_name == "game_start"; i++) Program.Run(1);
		Program.Run(60);
	}

	[Fact]
	public void AnEmptySlotStartsANewGameInTheIntro()
	{
		Boot();
		ToFileSelect();
		PlaySlot(0);

		Assert.Equal("cutscene_intro", LevelBuildLogic.level_name);
		Assert.Equal(30, PT2.gale_interacter.stats.hp);
		Assert.Equal(8, PT2.save_file.SLOTS_MAX);
		Assert.Equal(10.9f, PT2.hud_heart.transform.localPosition.y, 2);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void TheIntroChoiceSetsTheDifficultyAndSavesItsFlags()
	{
		Boot();
		ToFileSelect();
		PlaySlot(0);
		Program.Run(240);
		Assert.False(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_ENERGY));

		// Easy, Standard, Hard: Standard turns instant eating and attack stamina on, energy off.
		Program.Press(KeyCode.DownArrow, 10);
		Program.Press(KeyCode.Z, 60);
		Assert.True(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_INSTANT_EAT));
		Assert.True(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_ATTACK_STAMINA));
		Assert.False(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_ENERGY));
		string saved = null;
		new SaveDataHandler().load(ref saved, "file_0");
		string bools = saved.Split(',')[278];
		Assert.Equal("1000001100000", bools.Substring(988, 13));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	static string OptionsText => PT2.director.options_text.text;

	[Fact]
	public void EscapePausesIntoOptionsAndTheVolumesAreSavedForTheNextStart()
	{
		OpenSlot(NewGame("test_save"), 60);

		Program.Press(KeyCode.Escape, 10);
		Assert.Equal(0f, Time.timeScale);
		Assert.StartsWith("OPTIONS", OptionsText);
		// Volume is the fifth entry; in it, the sound effects then the music.
		for (int i = 0; i < 4; i++) Program.Press(KeyCode.DownArrow, 5);
		Program.Press(KeyCode.Z, 10);
		Program.Press(KeyCode.LeftArrow, 5);
		Program.Press(KeyCode.DownArrow, 5);
		Program.Press(KeyCode.RightArrow, 5);
		Program.Press(KeyCode.RightArrow, 5);
		Program.Press(KeyCode.X, 120);
		Assert.Equal(0f, Time.timeScale);
		string settings = null;
		Assert.True(new SaveDataHandler().load(ref settings, "settings"));
		Assert.Equal("LANGUAGE:ENGLISH;BGM:0.800;SFX:0.950", settings);
		Program.Press(KeyCode.Escape, 10);
		Assert.Equal(1f, Time.timeScale);

		// A new process starts with the default volumes and reads the saved ones.
		MusicPlayerLogic.ALL_BGM_VOL = 0.7f;
		SoundGenerator.ALL_SFX_VOL = 1f;
		Boot();
		Assert.Equal(0.8f, MusicPlayerLogic.ALL_BGM_VOL, 3);
		Assert.Equal(0.95f, SoundGenerator.ALL_SFX_VOL, 3);
		MusicPlayerLogic.ALL_BGM_VOL = 0.7f;
		SoundGenerator.ALL_SFX_VOL = 1f;
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void AccessibilityTogglesAreAppliedAndSavedThenQuitGoesToTheTitle()
	{
		OpenSlot(NewGame("test_save"), 60);

		Program.Press(KeyCode.Escape, 10);
		// Accessibility is the third entry; its first two toggles: slow messages, no screen shake.
		for (int i = 0; i < 2; i++) Program.Press(KeyCode.DownArrow, 5);
		Program.Press(KeyCode.Z, 10);
		Program.Press(KeyCode.Z, 10);
		Program.Press(KeyCode.DownArrow, 5);
		Program.Press(KeyCode.Z, 10);
		Assert.True(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_MESSAGE));
		Assert.True(PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ACCESS_SCREEN_SHAKE));
		Program.Press(KeyCode.X, 120);
		string saved = null;
		new SaveDataHandler().load(ref saved, "file_0");
		Assert.Equal("011", saved.Split(',')[278].Substring(988, 3));

		// Quit to Title is the sixth entry of the main list; its confirm is the second choice.
		Assert.StartsWith("OPTIONS", OptionsText);
		for (int i = 0; i < 5; i++) Program.Press(KeyCode.DownArrow, 5);
		Program.Press(KeyCode.Z, 10);
		Program.Press(KeyCode.DownArrow, 5);
		Program.Press(KeyCode.Z, 60);
		Assert.Equal("game_start", LevelBuildLogic.level_name);
		Assert.Equal(1f, Time.timeScale);
		Assert.NotNull(Title);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void ScreenOptionsSetFullscreenResolutionAndLighting()
	{
		OpenSlot(NewGame("test_save"), 60);

		// Screen is the fourth entry: fullscreen, 720, 900, 1080, 1440, lighting off.
		Program.Press(KeyCode.Escape, 10);
		for (int i = 0; i < 3; i++) Program.Press(KeyCode.DownArrow, 5);
		Program.Press(KeyCode.Z, 10);
		Program.Press(KeyCode.Z, 10);
		Assert.True(Screen.fullScreen);
		Program.Press(KeyCode.DownArrow, 5);
		Program.Press(KeyCode.Z, 10);
		Assert.Equal(1280, Screen.width);
		Assert.Contains("Keep this resolution?", OptionsText);
		// Keep is the second choice of the countdown screen.
		Program.Press(KeyCode.DownArrow, 5);
		Program.Press(KeyCode.Z, 10);
		Assert.StartsWith("OPTIONS", OptionsText);
		Assert.Equal(720, Screen.height);
		// 900 left unanswered: after the ten seconds the kept size comes back and the options list returns.
		for (int i = 0; i < 3; i++) Program.Press(KeyCode.DownArrow, 5);
		Program.Press(KeyCode.Z, 10);
		for (int i = 0; i < 2; i++) Program.Press(KeyCode.DownArrow, 5);
		Program.Press(KeyCode.Z, 10);
		Assert.Equal(1600, Screen.width);
		Program.Run(660);
		Assert.Equal(1280, Screen.width);
		Assert.StartsWith("OPTIONS", OptionsText);

		for (int i = 0; i < 3; i++) Program.Press(KeyCode.DownArrow, 5);
		Program.Press(KeyCode.Z, 10);
		for (int i = 0; i < 5; i++) Program.Press(KeyCode.DownArrow, 5);
		Program.Press(KeyCode.Z, 10);
		Assert.True(PT2.level_builder.OPT_LIGHTING_DISABLED);
		Assert.True(PT2.save_file.GetBoolByName("OPT_LIGHTS_DISABLED"));
		// Cancel backs out to the main list, and from there resumes.
		Program.Press(KeyCode.Escape, 10);
		Program.Press(KeyCode.Escape, 10);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	// How high the player gets while the key is held for a third of a second.
	static float JumpHeight(KeyCode key)
	{
		float y0 = PT2.gale_script.GetTransform().position.y;
		float top = y0;
		Input.SetKey(key, true);
		for (int i = 0; i < 20; i++) { Program.Run(1); top = Math.Max(top, PT2.gale_script.GetTransform().position.y); }
		Input.SetKey(key, false);
		Program.Run(90);
		return top - y0;
	}

	[Fact]
	public void RebindingJumpInTheControlMapperIsKeptForTheNextStart()
	{
		OpenSlot(NewGame("test_save"), 60);
		Assert.True(JumpHeight(KeyCode.Space) > 1f);

		// Rebind Controls is the second entry; confirm opens the mapper, its cursor on Jump's keyboard field: confirm picks it,
		// K binds it.
		Program.Press(KeyCode.Escape, 10);
		Program.Press(KeyCode.DownArrow, 5);
		Program.Press(KeyCode.Z, 10);
		Assert.Contains("OptionsText (0.0, 0.0): Rebind Controls\\nPress confirm", Dump());
		Program.Press(KeyCode.Z, 10);
		Program.Press(KeyCode.Z, 10);
		Assert.Contains("ControlMapper (0.0, 0.0): > Jump: [?] | Button 1\\n", Dump());
		Program.Press(KeyCode.K, 10);
		Program.Press(KeyCode.Escape, 10);
		Assert.Contains("OptionsText (0.0, 0.0): Rebind Controls\\nPress each once", Dump());
		// The check that the new controls work: each direction and confirm once.
		foreach (KeyCode key in new[] { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.Z })
			Program.Press(key, 10);
		Program.Run(200);
		Assert.StartsWith("OPTIONS", OptionsText);
		// View Controls, the first entry, shows the new key; cancel returns, cancel again resumes.
		Program.Press(KeyCode.Z, 10);
		Console.WriteLine(OptionsText);
		Assert.Contains("Jump: <sprite=47><sprite=41><#fffffe>K</color>", OptionsText);
		Assert.Contains("OptionsText (0.0, 50.0): Controls\\n", Dump());
		Program.Press(KeyCode.Escape, 10);
		Program.Press(KeyCode.Escape, 30);
		Assert.Equal(1f, Time.timeScale);
		Assert.DoesNotContain("OptionsText", Dump());
		Assert.True(JumpHeight(KeyCode.K) > 1f);
		Assert.Equal(0f, JumpHeight(KeyCode.Space), 2);

		Boot();
		ToFileSelect();
		PlaySlot(0);
		Program.Run(60);
		Assert.True(JumpHeight(KeyCode.K) > 1f);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void ExitToDesktopEndsTheProgram()
	{
		// The game kills its own process, so this runs the start as a program with a key script.
		WriteSlot(0, NewGame("test_save"));
		string keys = Path.Combine(save_dir, "keys.txt");
		File.WriteAllText(keys, "60 press Z\n100 press Z\n140 press Z\n170 press Z\n200 press Z\n500 press Escape\n"
			+ "510 press DownArrow\n520 press DownArrow\n530 press DownArrow\n540 press DownArrow\n550 press DownArrow\n560 press DownArrow\n"
			+ "570 press Z\n580 dump\n590 press DownArrow\n600 press Z\n900 dump\n");
		System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo(
			Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
		{
			RedirectStandardOutput = true,
			UseShellExecute = false,
		};
		foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Game.dll"), "--keys", keys, "--save-dir", save_dir })
			start.ArgumentList.Add(arg);
		using System.Diagnostics.Process game = System.Diagnostics.Process.Start(start);
		string output = game.StandardOutput.ReadToEnd();
		Assert.True(game.WaitForExit(60000));
		Console.WriteLine(output);

		Assert.Contains("Quit?", output);
		Assert.Contains("---- frame 580", output);
		Assert.DoesNotContain("---- frame 900", output);
		Assert.NotEqual(0, game.ExitCode);
	}

	[Fact]
	public void AMissingSlotFileIsWrittenNewAndACutShortOneThrowsAsTheCodeSays()
	{
		// Slots 1 and 2 have no file; slot 3's file is cut short.
		WriteSlot(2, NewGame("test_save"));
		string cut = Path.Combine(save_dir, "file_2_save.dat");
		byte[] whole = File.ReadAllBytes(cut);
		File.WriteAllBytes(cut, whole[..(whole.Length / 2)]);

		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { Boot(); Program.Run(60); }
		finally { Console.SetOut(console); }

		// A missing slot is written as a new game; the cut-short one makes the deserializer throw, which the loading code
		// leaves uncaught: the engine logs it and runs on, and the file stays as it was.
		string created = null;
		Assert.True(new SaveDataHandler().load(ref created, "file_1"));
		Assert.Equal(new SaveFile()._NS_CreateEmptySaveString(), created);
		Assert.Contains("Exception: System.Runtime.Serialization.SerializationException", log.ToString());
		Assert.Equal(whole[..(whole.Length / 2)], File.ReadAllBytes(cut));
		Assert.False(File.Exists(Path.Combine(save_dir, "file_3_save.dat")));
		Assert.Equal("game_start", LevelBuildLogic.level_name);
	}

	[Fact]
	public void ASlotFileLoadsItsLevelHpMoneyAndInventory()
	{
		// Slot 2: level, 1:02:05 played, HP 22 of 30 + 4 * 2, 345 money, item 20 x1 and item 21 x1.
		WriteSlot(1, NewGame("test_save", (1, "3725"), (2, "22"), (3, "2"), (11, "345"), (85, "20"), (86, "21"), (149, "1"), (150, "1")));
		Boot();
		ToFileSelect();
		Assert.Equal("Save Test\n<#7bb4c8>1:02:05</color>", Title.menu_choices[1]._text.text);
		PlaySlot(1);

		Assert.Equal("test_save", LevelBuildLogic.level_name);
		Assert.Equal(22, PT2.gale_interacter.stats.hp);
		Assert.Equal(38, PT2.gale_interacter.stats.max_hp);
		Assert.Equal(345, PT2.save_file.GetInt((int)SaveFile.SAVE_ENUMS.MONEY));
		int[] items = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, true);
		Assert.Equal(new[] { 20, 21, 0 }, items[..3]);
		Assert.Equal(2, PT2.save_file.SLOTS_USED);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void TalkingToTheSavePointWritesTheSlotThatLoadsBackTheSame()
	{
		// HP 5 of 30: the save circle under the player heals it to half, 15, before the save.
		WriteSlot(0, NewGame("test_save", (2, "5"), (11, "70"), (85, "20"), (149, "1")));
		Boot();
		ToFileSelect();
		PlaySlot(0);
		Assert.Equal(15, PT2.gale_interacter.stats.hp);
		string before = SaveFile.file_0_string_data;

		Program.Press(KeyCode.Z, 90);
		string screen = Program.Dump();
		Console.WriteLine(screen);
		Assert.Contains("Your progress has been saved.", screen);
		string written = null;
		Assert.True(new SaveDataHandler().load(ref written, "file_0"));
		Assert.NotEqual(before, written);
		string[] fields = written.Split(',');
		Assert.Equal(280, fields.Length);
		Assert.Equal("test_save", fields[0]);
		Assert.Equal("15", fields[2]);

		Boot();
		ToFileSelect();
		PlaySlot(0);
		Assert.Equal("test_save", LevelBuildLogic.level_name);
		Assert.Equal(15, PT2.gale_interacter.stats.hp);
		Assert.Equal(70, PT2.save_file.GetInt((int)SaveFile.SAVE_ENUMS.MONEY));
		Assert.Equal(20, PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, true)[0]);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void DyingGoesToLimboAndContinueReloadsTheLastSave()
	{
		// HP 2, 40 money; the spike a few steps right of the door takes 2.
		WriteSlot(0, NewGame("test_death", (2, "2"), (11, "40")));
		Boot();
		ToFileSelect();
		PlaySlot(0);

		Input.SetKey(KeyCode.RightArrow, true);
		for (int i = 0; i < 300 && PT2.gale_interacter.stats.hp > 0; i++) Program.Run(1);
		Input.SetKey(KeyCode.RightArrow, false);
		Assert.Equal(0, PT2.gale_interacter.stats.hp);
		for (int i = 0; i < 300 && LevelBuildLogic.level_name != "limbo"; i++) Program.Run(1);
		Assert.Equal("limbo", LevelBuildLogic.level_name);
		Program.Run(120);
		string screen = Program.Dump();
		Console.WriteLine(screen);
		Assert.Contains("Continue from the last save?", screen);
		// The game-over screen refills the hearts; the reload brings back the saved 2.
		Assert.Equal(30, PT2.gale_interacter.stats.hp);

		// The death script asks; confirm picks Continue.
		Program.Press(KeyCode.Z, 60);
		Program.Press(KeyCode.Z, 60);
		for (int i = 0; i < 300 && LevelBuildLogic.level_name != "test_death"; i++) Program.Run(1);
		Program.Run(120);
		Assert.Equal("test_death", LevelBuildLogic.level_name);
		Assert.Equal(2, PT2.gale_interacter.stats.hp);
		Assert.Equal(40, PT2.save_file.GetInt((int)SaveFile.SAVE_ENUMS.MONEY));
		Assert.Equal(0, Engine.ExceptionCount);
	}
}
