// The end credits, sound, HUD and debug jobs from the program's start: each test writes save slot 0 naming its test level, boots the start,
// loads the slot from the title with scripted keys and plays the job, reading it back from the screen dump.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Engine")]
public class HudJobsTests : StartRun {
	public HudJobsTests(ITestOutputHelper output) : base(output) { }

	/// <summary>Opens the level from slot 0 holding a new game with the given fields, then waits out the fade.</summary>
	void StartIn(string level, params (int field, string value)[] set) {
		OpenSlot(NewGame(level, set), 60);
	}

	// End credits: the level's p_end_credits object gets "auto_play" from a trigger, shows its pages from the
	// end-credits sheet, then writes the end-game save and runs SHOW_END_ARTS, whose script returns to the title.
	[Fact]
	public void EndCreditsRollWriteTheEndGameSaveAndReturnToTheTitle() {
		StartIn("test_credits");
		Program.Run(90);
		string first = Dump();
		Assert.Contains("EndCredits(Clone)/Title (-15.4, 11.0): <#ffff00>The Team</color>", first);
		Assert.Contains("EndCredits(Clone)/Text2 (-15.4, 9.5): Director\\nBen", first);
		Program.Run(240);
		string second = Dump();
		Assert.Contains("Title (-15.4, 11.0): <#ffff00>Thanks\\nFor Playing</color>", second);
		Assert.Contains("Text1 (-15.4, 8.5): Testers", second);

		Program.Run(420);
		Assert.Equal("game_start", LevelBuildLogic.level_name);
		Assert.DoesNotContain("EndCredits", Dump());
		string saved = null;
		Assert.True(new SaveDataHandler().load(ref saved, "file_0"));
		Assert.StartsWith("0011", saved.Split(',')[278]);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	// Sound: the level's music plays; the jump and the landing play their sound effects; walking through the
	// door into the next level changes the music.
	[Fact]
	public void MusicFollowsTheLevelAndTheGamePlaysSoundEffects() {
		StartIn("test_sound");
		Assert.Contains("audio sound_theme (LevelBuilder/MusicPlayer", Dump());
		Program.Press(KeyCode.Space, 2);
		Assert.Contains("audio 18 (LevelBuilder/GlobalChannel1, volume 1.00)", Dump());
		Program.Run(30);
		string landed = Dump();
		Assert.Contains("audio 50 (LevelBuilder/GlobalChannel1, volume 0.45)", landed);
		Assert.DoesNotContain("audio 18 ", landed);

		Hold(KeyCode.RightArrow, 120);
		Program.Run(120);
		string next = Dump();
		Assert.Contains("level test_build2", next);
		Assert.Contains("audio build2_theme (LevelBuilder/MusicPlayer", next);
		Assert.DoesNotContain("sound_theme", next);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	// HUD and effects, walking right through test_hud. On arrival the level's lighting (sun, bulb, spotlight),
	// parallax art, snow emitter, animated tile and AONC are up, and the first trigger's GIS has run: the money HUD,
	// the GameBoard score and timer, a display message, spark particles and a symbol; the tutorial trigger shows
	// its text on the map-name HUD. Sprinting drains the stamina bar into the second trigger: a hit (heart HUD,
	// damage number, red haze), a camera shake and zoom, the sun dimmed, a juice wobble and burst light, an animated
	// tile colour effect. The tool key lights the lamp; eating an apple from the wheel shows the GaleTimer and heals;
	// the door at the end pans the camera away.
	[Fact]
	public void HudAndEffectsShowInTheirLevel() {
		// The lamp (item 43) on the tool hud; an apple (item 100) in the first item slot and on the wheel's slot 3.
		StartIn("test_hud", (5, "43"), (6, "0"), (65, "43"), (85, "100"), (149, "2"), (215, "100"), (223, "0"));
		string arrived = Dump();
		Assert.Contains("HeartHud/HPDisplay (-20.0, 10.9): 30", arrived);
		Assert.Contains("MoneyHud/NewGetText (18.4, 10.3): +40", arrived);
		Assert.Contains("DisplayMessages/MessageNode/Text (-21.5, 8.0): A sign of things to come!", arrived);
		Assert.Contains("GameBoard/Score/Text (0.0, -1.0): 25", arrived);
		Assert.Matches(@"GameBoard/Timer/Text \(0.0, 3.0\): 00:2[89]:\d\d", arrived);
		Assert.Contains("text MapDisplay/MapName (8.0, 15.0): Walk right to test the effects", arrived);
		Assert.Contains("sprite DamageNumber(Clone)/Left Graphic (6.00, 12.79): hud_26", arrived);
		Assert.True(Regex.Matches(arrived, @"sprite CustomParticle\(Clone\)/Graphic .*: particle_").Count > 5, arrived);
		string tile = Regex.Match(arrived, @"sprite AnimatedTile\(Clone\)/Graphic \(18.00, [0-9.]+\): item_5").Value;
		Assert.NotEqual("", tile);
		Assert.Contains("sprite AONC(Clone)/AnimatedTile(Clone)/Graphic (20.00, 8.81): p1_tile_3", arrived);
		Assert.Contains("light Sun (0.00, 0.00): Directional intensity 0.60", arrived);
		Assert.Contains("light LightUnit(Clone) (10.00, 14.50): Point intensity 1.50 range 8.00 color ffaa00", arrived);
		Assert.Contains("light LightUnit(Clone) (25.00, 14.50): Spot intensity 2.50 range 20.00 color ffffff", arrived);
		Assert.Contains("camera MainCam (13.72, 8.22) zoom 2.81", arrived);
		string sky = Regex.Match(arrived, @"art MainCam/Parallax0: hud_sky offset .*").Value;
		Assert.NotEqual("", sky);
		Program.Run(30);
		string later = Dump();
		Assert.Contains("MoneyHud/AmountDisplay (19.1, 10.7): 0040", later);
		Assert.Matches(@"sprite AnimatedTile\(Clone\)/Graphic \(18.00, [0-9.]+\): item_5", later);
		Assert.DoesNotContain(tile, later);
		Assert.DoesNotContain(sky, later);

		Input.SetKey(KeyCode.LeftShift, true);
		Input.SetKey(KeyCode.RightArrow, true);
		Program.Run(60);
		Input.SetKey(KeyCode.LeftShift, false);
		Input.SetKey(KeyCode.RightArrow, false);
		Program.Run(2);
		string hit = Dump();
		Assert.Contains("HeartHud/HPDisplay (-20.0, 10.9): 28", hit);
		Assert.Matches(@"StaminaHud/StaminaBar \(-18.00, 9.90\):  color 5ec74a scale \([34]\.", hit);
		Assert.Matches(@"sprite DamageNumber\(Clone\)/Left Graphic .*: hud_7 color ff0000", hit);
		Assert.Matches(@"sprite GuiCamera/ScreenCovers/Haze .* color ff0000", hit);
		Assert.Contains("light Sun (0.00, 0.00): Directional intensity 0.20", hit);
		Assert.Matches(@"light LightUnit\(Clone\) \(14.00, 11.00\): Point .* color ff0000", hit);
		Assert.Matches(@"sprite AnimatedTile\(Clone\)/Graphic .*: item_5 color [0-9a-f]{6} scale \(1\.[0-9]+, 0\.", hit);
		Assert.Contains("zoom 2.25", hit);
		System.Collections.Generic.HashSet<string> shaking = new System.Collections.Generic.HashSet<string>();
		for (int i = 0; i < 20; i++) { Program.Run(1); shaking.Add(Regex.Match(Program.Dump(), "camera .*").Value); }
		Program.Run(60);
		string still = Regex.Match(Program.Dump(), "camera .*").Value;
		Program.Run(1);
		Assert.Equal(still, Regex.Match(Program.Dump(), "camera .*").Value);
		Assert.True(shaking.Count > 2, string.Join("; ", shaking));

		Program.Press(KeyCode.X, 20);
		Assert.Matches(@"light Gale/Lamp/LampLight .*: Point intensity 1.00 range [0-9.]+ color ffcdff", Dump());
		Program.Run(60);
		Program.Press(KeyCode.Alpha1, 30);
		Program.Press(KeyCode.X, 20);
		string eating = Dump();
		Assert.Matches(@"sprite Gale/GaleTimer .*: gale_timer color ffffff[0-9a-f]{2}", eating);
		Assert.Contains("HeartHud/HPDisplay (-20.0, 10.9): 28", eating);
		Program.Run(100);
		string fed = Dump();
		Assert.Contains("HeartHud/HPDisplay (-20.0, 10.9): 30", fed);
		Assert.DoesNotContain("GaleTimer", fed);

		// Walking right, the camera follows to the level's edge (x 21.97); the door then pans it on past the edge.
		Input.SetKey(KeyCode.RightArrow, true);
		bool at_edge = false;
		float furthest = 0f;
		for (int i = 0; i < 400 && LevelBuildLogic.level_name == "test_hud"; i++) {
			Program.Run(1);
			Match cam = Regex.Match(Program.Dump(), @"camera MainCam \(([-0-9.]+),");
			at_edge |= cam.Groups[1].Value == "21.97";
			if (LevelBuildLogic.level_name == "test_hud") furthest = Math.Max(furthest, float.Parse(cam.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture));
		}
		Input.SetKey(KeyCode.RightArrow, false);
		Assert.True(at_edge);
		Assert.True(furthest > 25f, furthest.ToString());
		Program.Run(60);
		Assert.Equal("test_build2", LevelBuildLogic.level_name);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	// On a system whose locale writes a decimal comma, the level's numbers, written with a dot, are read as written:
	// the sun's intensity 0.6, the animated tile floating from 0.25 below to 0.25 above its place.
	[Fact]
	public void ALevelsDecimalsReadAsWrittenUnderACommaLocale() {
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		StartIn("test_hud");
		Assert.Contains("light Sun (0.00, 0.00): Directional intensity 0.60", Dump());
		float low = float.MaxValue, high = float.MinValue;
		for (int i = 0; i < 120; i++) {
			Program.Run(1);
			float y = float.Parse(Regex.Match(Program.Dump(), @"sprite AnimatedTile\(Clone\)/Graphic \(18.00, ([-0-9.]+)\)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
			low = Math.Min(low, y);
			high = Math.Max(high, y);
		}
		Assert.InRange(high - low, 0.4f, 0.5f);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	// Debug tools, walking right through test_debug (new game with the weapon): the sword hits the level's
	// "tester" object (TesterLogic: its hit GIS, then its chain of juice effects on its sprite); GIS INIT_GALE
	// re-initialises the player (hp 50 starts at half, items, coins, slots); GOD_MODE makes a hit harmless and the
	// second GOD_MODE undoes it; MARK_ALL_SAVE / CLEAR_ALL_SAVE set and clear every save flag, which the next
	// command's condition reads; an unknown GIS command goes to DebugTexter.Inform and stops its script, as the
	// code says, with the game running on.
	[Fact]
	public void DebugCommandsAndTheTesterObjectWork() {
		StartIn("test_debug", (1 + (int)SaveFile.SAVE_ENUMS.EQUIPPED_BAT, "1"));
		WalkTo(6.9f);
		Program.Press(KeyCode.Z, 20);
		string hit = Dump();
		Assert.Matches(@"text GuiCamera/DisplayMessages/MessageNode/Text .*: The tester was hit!", hit);
		Assert.Contains("audio 28 (LevelBuilder/PositionalSfx", hit);
		Assert.Matches(@"sprite Tester\(Clone\)/Graphic \(8.00, 8.50\): tester color ffffff[0-9a-e][0-9a-f]", hit);
		Program.Run(55);
		Assert.Contains("sprite Tester(Clone)/Graphic (8.00, 8.50): tester color ff0000", Dump());

		WalkTo(12f);
		string init = Dump();
		Assert.Contains("HeartHud/HPDisplay (-20.0, 10.9): 25", init);
		Program.Run(200);
		Assert.Contains("MoneyHud/AmountDisplay (19.1, 10.7): 0099", Dump());
		Assert.Equal(12, PT2.save_file.SLOTS_MAX);

		WalkTo(15.5f);
		string god = Dump();
		Assert.Contains("audio 162 ", god);
		Assert.Contains("HeartHud/HPDisplay (-20.0, 10.9): 25", god);
		WalkTo(19.5f);
		string mortal = Dump();
		Assert.Contains("audio 163 ", mortal);
		Assert.Contains("HeartHud/HPDisplay (-20.0, 10.9): 23", mortal);

		WalkTo(22.5f);
		Assert.Matches(@"text GuiCamera/DisplayMessages/MessageNode\S*/Text .*: Every flag is marked\.", Dump());
		WalkTo(25.5f);
		Assert.Matches(@"text GuiCamera/DisplayMessages/MessageNode\S*/Text .*: Every flag is cleared\.", Dump());
		Assert.Equal(0, Engine.ExceptionCount);
		WalkTo(28.5f);
		Assert.Matches(@"GameBoard/Score/Text \(.*\): 1\r?\n", Dump());
		Assert.NotEqual(0, Engine.ExceptionCount);
		Program.Press(KeyCode.Space, 2);
		Assert.Contains("audio 18 ", Dump());
	}

	// A health upgrade (GIS apply_upgrade,HEALTH_UPGRADE, from a trigger in test_upgrade) with the maximum already at
	// its cap of 250 (55 heart rubies) keeps the maximum at 250 and fills health, 200 before, up to it.
	[Fact]
	public void AHealthUpgradeAtTheCapFillsHealthToTheCap() {
		StartIn("test_upgrade", (1 + (int)SaveFile.SAVE_ENUMS.HP, "200"), (1 + (int)SaveFile.SAVE_ENUMS.HEART_RUBIES_COLLECTED, "55"));
		WalkTo(8.5f);
		Program.Run(30);
		Assert.Equal((250, 250), (PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp));
		Assert.Contains("HeartHud/HPDisplay (-20.0, 10.9): 250", Dump());
		Assert.Equal(0, Engine.ExceptionCount);
	}

	static void WalkTo(float x) {
		Input.SetKey(KeyCode.RightArrow, true);
		for (int i = 0; i < 300 && PT2.gale_script.GetTransform().position.x < x; i++) Program.Run(1);
		Input.SetKey(KeyCode.RightArrow, false);
		Program.Run(10);
	}
}
