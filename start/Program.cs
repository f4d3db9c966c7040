// The start: does the engine's part (Unity's) and sets the game going.
//   dotnet run --project Game.csproj -- [--keys FILE] [--frames N] [--save-dir DIR] [--scene Boot|ElementIdentifier]
// Key script (from --keys FILE, or standard input when it is redirected), one command a line, '#' starts a comment:
//   <frame> down <KeyCode>    <frame> up <KeyCode>    <frame> press <KeyCode>    <frame> dump    <frame> quit
// A command at frame N acts after N frames have run; "press" holds the key for one frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	static string _last_level;

	public static int Main(string[] args)
	{
		string keys_file = null, save_dir = Environment.GetEnvironmentVariable("GAME_SAVE_DIR"), scene = "Boot";
		int frames = -1;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--keys") keys_file = args[i + 1];
			else if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
			else if (args[i] == "--save-dir") save_dir = args[i + 1];
			else if (args[i] == "--scene") scene = args[i + 1];
			else { Console.Error.WriteLine("usage: [--keys FILE] [--frames N] [--save-dir DIR] [--scene Boot|ElementIdentifier]"); return 2; }
		}
		if (save_dir == null)
			save_dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-saves");
		string script = keys_file != null ? File.ReadAllText(keys_file) : Console.IsInputRedirected ? Console.In.ReadToEnd() : "";

		// Each command as (frame, verb, key), in frame order.
		List<(int frame, string verb, KeyCode key)> cmds = new List<(int, string, KeyCode)>();
		foreach (string raw in script.Split('\n'))
		{
			string[] w = raw.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			cmds.Add((int.Parse(w[0]), w[1], w.Length > 2 ? Enum.Parse<KeyCode>(w[2], true) : KeyCode.None));
		}
		cmds.Sort((a, b) => a.frame.CompareTo(b.frame));
		if (frames < 0) frames = cmds.Count > 0 ? cmds[cmds.Count - 1].frame : 600;

		Boot(save_dir, scene);
		List<KeyCode> release = new List<KeyCode>();
		int dumped = -1;
		for (int f = 0, c = 0; f <= frames && !Application.quitRequested; f++)
		{
			if (f > 0) Run(1);
			foreach (KeyCode k in release) Input.SetKey(k, false);
			release.Clear();
			for (; c < cmds.Count && cmds[c].frame == f; c++)
			{
				(int frame, string verb, KeyCode key) = cmds[c];
				if (verb == "down" || verb == "press") Input.SetKey(key, true);
				if (verb == "up") Input.SetKey(key, false);
				if (verb == "press") release.Add(key);
				if (verb == "dump") { Console.Out.Write(Dump()); dumped = Time.frameCount; }
				if (verb == "quit") Application.Quit();
			}
		}
		if (dumped != Time.frameCount) Console.Out.Write(Dump());
		// The engine ends as Unity's does on quit: every object destroyed, its OnDestroy run (so Rewired stops its back-end).
		Engine.Reset();
		return 0;
	}

	/// <summary>Starts the game as the player does: a fresh engine, the data and save folders, the scenes and prefabs, and the
	/// boot scene (or the one named) loaded on the first frame.</summary>
	public static void Boot(string save_dir, string scene = "Boot")
	{
		Engine.Reset();
		Application.dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? DataPath();
		Application.persistentDataPath = save_dir;
		Directory.CreateDirectory(save_dir);
		// A new process starts with the game's static caches empty; an in-process reboot clears them the same way.
		SaveFile.file_0_string_data = SaveFile.file_1_string_data = SaveFile.file_2_string_data = SaveFile.file_3_string_data = null;
		LevelBuildLogic.prefabs_in_memory.Clear();
		DB.GAME_LANGUAGE = null;
		typeof(OpeningMenuLogic).GetField("_FIRST_BOOT_UP", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);	// the title menu's first boot again
		_last_level = null;

		SceneManager.RegisterScene("Boot", () => new GameObject("GameBootUp").AddComponent<GameBootUpLogic>());
		SceneManager.RegisterScene("ElementIdentifier", () => new GameObject("Element Identifier").AddComponent<Rewired.ElementIdentifier>());
		MainScene.Register();
		Prefabs.Register();
		// Each area's prefabs: one line per start/Prefabs.<Area>.cs.
		CombatPrefabs.Register();
		WorldPrefabs.Register();
		HudPrefabs.Register();
		ItemPrefabs.Register();

		SceneManager.LoadScene(scene);
	}

	/// <summary>Runs frames, printing each level as it opens.</summary>
	public static void Run(int frames)
	{
		for (int i = 0; i < frames && !Application.quitRequested; i++)
		{
			Engine.Step();
			if (LevelBuildLogic.level_name != _last_level && PT2.level_builder != null)
			{
				_last_level = LevelBuildLogic.level_name;
				Console.Out.WriteLine("[level] " + _last_level);
			}
		}
	}

	/// <summary>Holds a key for one frame, releases it, and lets a few frames pass.</summary>
	public static void Press(KeyCode key, int frames_after = 10)
	{
		Input.SetKey(key, true);
		Run(1);
		Input.SetKey(key, false);
		Run(frames_after);
	}

	/// <summary>What is on screen and playing: the active texts with their object paths, the GUI labels and GUITexts, the audio, the sprites, lights,
	/// parallax art and camera, the level.</summary>
	public static string Dump()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("---- frame " + Time.frameCount + ", level " + (LevelBuildLogic.level_name ?? "(none)") + ", scene " + SceneManager.GetActiveScene().name);
		foreach (TMPro.TMP_Text t in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>())
			if (t.enabled && t.text.Length > 0)
				sb.AppendLine("text " + PathOf(t.transform) + " (" + t.transform.position.x.ToString("0.0", CultureInfo.InvariantCulture) + ", " + t.transform.position.y.ToString("0.0", CultureInfo.InvariantCulture) + ")"
					+ (t.alpha < 0.01f ? " hidden" : "") + ": " + t.text.Replace("\n", "\\n").Replace("\r", ""));
		foreach (string l in GUI.labels)
			sb.AppendLine("label " + l);
		foreach (GUIText g in UnityEngine.Object.FindObjectsOfType<GUIText>())
			if (g.enabled && g.text.Length > 0) sb.AppendLine("guitext " + PathOf(g.transform) + ": " + g.text.Replace("\n", "\\n"));
		foreach (AudioSource a in UnityEngine.Object.FindObjectsOfType<AudioSource>())
			if (a.isPlaying)
				sb.AppendLine("audio " + a.clip.name + " (" + PathOf(a.transform) + ", volume " + a.volume.ToString("0.00", CultureInfo.InvariantCulture) + ")");
		// What is drawn besides text: the sprites showing an image (with a tint, scale or turn they carry), the lights,
		// the parallax art and the camera.
		foreach (SpriteRenderer s in UnityEngine.Object.FindObjectsOfType<SpriteRenderer>())
			if (s.enabled && s.sprite != null && s.color.a > 0.01f && s.transform.lossyScale.x != 0f)
				sb.AppendLine("sprite " + PathOf(s.transform) + " " + Xy(s.transform.position) + ": " + s.sprite.name
					+ (s.color != Color.white ? " color " + Hex(s.color) : "") + (s.transform.lossyScale != Vector3.one ? " scale " + Xy(s.transform.lossyScale) : "")
					+ (s.transform.eulerAngles.z != 0f ? " angle " + N(s.transform.eulerAngles.z) : ""));
		foreach (Light l in UnityEngine.Object.FindObjectsOfType<Light>())
			if (l.enabled)
				sb.AppendLine("light " + PathOf(l.transform) + " " + Xy(l.transform.position) + ": " + l.type + " intensity " + N(l.intensity) + " range " + N(l.range) + " color " + Hex(l.color));
		foreach (MeshRenderer m in UnityEngine.Object.FindObjectsOfType<MeshRenderer>())
			if (m.enabled && m.sharedMaterial != null && m.sharedMaterial.mainTexture != null)
				sb.AppendLine("art " + PathOf(m.transform) + ": " + m.sharedMaterial.mainTexture.name + " offset " + Xy(m.sharedMaterial.GetTextureOffset("_MainTex")));
		foreach (tk2dCamera c in UnityEngine.Object.FindObjectsOfType<tk2dCamera>())
			sb.AppendLine("camera " + PathOf(c.transform) + " " + Xy(c.transform.position) + " zoom " + N(c.ZoomFactor) + (c.transform.eulerAngles.z != 0f ? " angle " + N(c.transform.eulerAngles.z) : ""));
		return sb.ToString();
	}

	static string N(float f) => f.ToString("0.00", CultureInfo.InvariantCulture);
	static string Xy(Vector3 v) => "(" + N(v.x) + ", " + N(v.y) + ")";
	static string Hex(Color c) => ((int)Mathf.Round(c.r * 255)).ToString("x2") + ((int)Mathf.Round(c.g * 255)).ToString("x2") + ((int)Mathf.Round(c.b * 255)).ToString("x2") + (c.a < 1f ? ((int)Mathf.Round(c.a * 255)).ToString("x2") : "");

	static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

	// <repo>/Assets, from the executable's folder or the working folder upward.
	static string DataPath()
	{
		foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			for (string dir = start; dir != null; dir = Path.GetDirectoryName(dir))
				if (Directory.Exists(Path.Combine(dir, "Assets")))
					return Path.Combine(dir, "Assets");
		return Path.Combine(Directory.GetCurrentDirectory(), "Assets");
	}
}
