// The jobs a player does from the program's own start: boot to the title, and the title menu, driven by scripted keys
// and read back from the screen dump.
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Boots the program into this test's own save folder and drives the title screen with key presses,
/// checking the screen dump and the files written to disk. The first test checks the logo frame,
/// then the title prompt. The second walks one continuous route through copy, erase, credits,
/// options and language, so each step starts wherever the previous one left the cursor and screen.
/// Keys gives each press 15 frames, and CreditsY reads the credits text's height from a dump.
/// </summary>
[Collection("Engine")]
public class StartTests : StartRun {
	/// <summary>
	/// The variable is process-wide, so Dispose clears it again after the base teardown.
	/// </summary>
	public StartTests() {
		Environment.SetEnvironmentVariable("REWIRED_PLATFORM", "none");
	}

	public override void Dispose() {
		base.Dispose();
		Environment.SetEnvironmentVariable("REWIRED_PLATFORM", null);
	}

	[Fact]
	public void BootShowsTheCompanyLogoThenTheTitleWithItsPrompt() {
		Program.Boot(save_dir);
		Program.Run(30);
		string logo = Program.Dump();
		// At frame 30 the start level and the logo sound are up, but no info text has appeared
		// yet.
		Assert.Contains("level game_start", logo);
		Assert.Contains("audio company_sfx_logo", logo);
		Assert.DoesNotContain("InfoText", logo);

		Program.Run(200);
		string title = Program.Dump();
		// The optional " hidden" lets the check pass whichever state the prompt is in at frame
		// 230.
		Assert.Matches(@"InfoText \(-16.7, 16.2\)( hidden)?: Press", title);
		Assert.Contains("audio title_screen", title);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void TheTitleMenuCopiesErasesScrollsCreditsOpensOptionsAndSwitchesLanguage() {
		Program.Boot(save_dir);
		Program.Run(250);
		Program.Press(KeyCode.Z);
		string select = Program.Dump();
		Assert.Contains("InfoText (-16.7, 12.3): Select a file", select);
		// The save folder starts empty, so every listed slot reads New Game, and four of them are
		// expected.
		Assert.Equal(4, Regex.Matches(select, "New Game").Count);

		Keys(KeyCode.UpArrow, KeyCode.Z, KeyCode.DownArrow, KeyCode.Z, KeyCode.DownArrow, KeyCode.Z, KeyCode.RightArrow, KeyCode.Z);
		Assert.Contains("File copied.", Program.Dump());
		Program.Run(130);

		string slot = Path.Combine(save_dir, "file_0_save.dat");
		// The slot file is deleted first, so its existence after the erase shows that erasing
		// writes the file anew.
		File.Delete(slot);
		Keys(KeyCode.UpArrow, KeyCode.RightArrow, KeyCode.Z, KeyCode.DownArrow, KeyCode.Z, KeyCode.RightArrow, KeyCode.Z);
		Assert.Contains("File erased.", Program.Dump());
		Assert.True(File.Exists(slot));
		Program.Run(130);

		Keys(KeyCode.UpArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.Z);
		Program.Run(60);
		float y1 = CreditsY(Program.Dump());
		Program.Run(240);
		// Over 240 more frames the credits text's y must grow, showing it scrolls.
		Assert.True(CreditsY(Program.Dump()) > y1);
		Program.Press(KeyCode.Tab);

		Keys(KeyCode.LeftArrow, KeyCode.Z);
		Assert.Contains("OptionsText (0.0, 0.0): OPTIONS", Program.Dump());
		Program.Press(KeyCode.X, 30);
		Assert.DoesNotContain("OptionsText", Program.Dump());

		Keys(KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.Z);
		Assert.Contains("Choose a language", Program.Dump());
		Keys(KeyCode.DownArrow, KeyCode.Z);
		Program.Run(100);
		Assert.Contains("Choisissez un fichier", Program.Dump());
		// The language choice is written to the settings file as well as shown on screen.
		Assert.Contains("LANGUAGE:FRENCH", File.ReadAllText(Path.Combine(save_dir, "settings_save.dat")));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	private static void Keys(params KeyCode[] keys) {
		foreach (KeyCode k in keys) Program.Press(k, 15);
	}

	private static float CreditsY(string dump) {
		Match m = Regex.Match(dump, @"CreditsText \([-0-9.]+, ([-0-9.]+)\): ");
		Assert.True(m.Success, dump);
		// Invariant culture makes the dot in the dump parse the same under any locale.
		return float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
	}
}
