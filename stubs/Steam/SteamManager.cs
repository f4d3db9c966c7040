// Stand-in for the game's Steam wrapper (SteamManager). Nothing is sent anywhere: the UI language
// comes from the STEAM_UI_LANGUAGE environment variable (a Steam language code such as "german"
// or "schinese"; unset means English), and unlocked achievements are only recorded in memory.
using System;
using System.Collections.Generic;

public static class SteamManager
{
	private static readonly List<int> _unlocked_achievements = new List<int>();

	public static void UnlockAchievement(int achievement_id)
	{
		if (!_unlocked_achievements.Contains(achievement_id)) _unlocked_achievements.Add(achievement_id);
	}

	/// <summary>The UI language as the game names it (ENGLISH, FRENCH, CHINESE, ...).</summary>
	public static string GetUILanguage()
	{
		string steam_language = Environment.GetEnvironmentVariable("STEAM_UI_LANGUAGE");
		if (string.IsNullOrEmpty(steam_language)) return "ENGLISH";
		switch (steam_language.Trim().ToLowerInvariant())
		{
			case "schinese":
			case "tchinese": return "CHINESE";
			case "brazilian": return "PORTUGUESE";
			case "latam": return "SPANISH";
			default: return steam_language.Trim().ToUpperInvariant();
		}
	}
}
