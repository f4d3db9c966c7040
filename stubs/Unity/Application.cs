// Stand-in for Unity's Application, Debug, Input/KeyCode, Resources/TextAsset, SceneManagement and the script attributes, after Unity's public docs.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		// Settable stand-in paths: the start points them at the data folder (Unity layout) and a save folder.
		public static string dataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
		/// <summary>
		/// Unity's persistentDataPath is read-only and depends on the platform; here it can be set,
		/// and it starts as a folder under the system temp path.
		/// </summary>
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "persistent");
		public static int targetFrameRate { get; set; } = -1;
		/// <summary>
		/// Always false here, where Unity reports true when the code runs inside the Editor.
		/// </summary>
		public static bool isEditor => false;
		// Quit() only raises this flag; the start reads it and stops its loop.
		public static bool quitRequested { get; set; }
		/// <summary>
		/// Unlike Unity, which shuts the player down, this only raises quitRequested and ignores
		/// any exit code; the caller's loop has to stop itself.
		/// </summary>
		public static void Quit() { quitRequested = true; }
		public static void Quit(int exitCode) { quitRequested = true; }
	}

	// Log lines go to standard output.
	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Out.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { Console.Out.WriteLine("Exception: " + e); }
		/// <summary>
		/// An empty body: Unity draws the line in the Editor's Scene view, but here nothing is
		/// drawn at all.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
		KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
		Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
		RightAlt = 307, LeftAlt = 308, LeftCommand = 310, LeftWindows = 311, RightCommand = 309, RightWindows = 312,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
	}

	// Scripted input: the start/tests call SetKey/SetMouseButton/mousePosition between frames; edges are taken per frame.
	public static class Input
	{
		static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
		static HashSet<KeyCode> _now = new HashSet<KeyCode>(), _prev = new HashSet<KeyCode>();
		public static Vector3 mousePosition { get; set; }

		public static void SetKey(KeyCode key, bool down) { if (down) _held.Add(key); else _held.Remove(key); }
		internal static void NextFrame() { _prev = _now; _now = new HashSet<KeyCode>(_held); }
		internal static void Clear() { _held.Clear(); _now.Clear(); _prev.Clear(); mousePosition = Vector3.zero; }

		public static bool GetKey(KeyCode key) => _now.Contains(key);
		public static bool GetKeyDown(KeyCode key) => _now.Contains(key) && !_prev.Contains(key);
		public static bool GetKeyUp(KeyCode key) => !_now.Contains(key) && _prev.Contains(key);
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
	}

	public class TextAsset : Object
	{
		readonly byte[] _bytes;
		internal TextAsset(byte[] bytes) { _bytes = bytes; }
		public string text { get { string s = System.Text.Encoding.UTF8.GetString(_bytes); return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s; } }
		public override string ToString() => text;
	}

	// Resources.Load: text assets from <dataPath>/Resources/<path>.<ext>, prefabs from registered factories, other asset types as blank
	// placeholders named after the path. Loaded assets are cached per path and type.
	public static class Resources
	{
		static readonly string[] TextExtensions = { ".txt", ".csv", ".xml", ".tmx", ".json", ".bytes", ".html", ".htm", ".yaml", ".fnt" };
		static readonly Dictionary<string, Func<GameObject>> _prefabs = new Dictionary<string, Func<GameObject>>();
		static readonly Dictionary<(string, Type), Object> _cache = new Dictionary<(string, Type), Object>();

		public static void RegisterPrefab(string path, Func<GameObject> factory) { _prefabs[path] = factory; _cache.Remove((path, typeof(GameObject))); }
		internal static void Clear() { _prefabs.Clear(); _cache.Clear(); }

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			if (_cache.TryGetValue((path, systemTypeInstance), out Object hit) && hit) return hit;
			Object o = Make(path, systemTypeInstance);
			if (o != null) _cache[(path, systemTypeInstance)] = o;
			return o;
		}
		static Object Make(string path, Type type)
		{
			if ((type == typeof(GameObject) || type == typeof(Object)) && _prefabs.TryGetValue(path, out Func<GameObject> factory))
			{
				bool was = Engine.BuildingAsset;
				Engine.BuildingAsset = true;
				try { GameObject go = factory(); if (go != null && string.IsNullOrEmpty(go.name)) go.name = LastPart(path); return go; }
				finally { Engine.BuildingAsset = was; }
			}
			if (type == typeof(TextAsset) || type == typeof(Object))
			{
				string file = FindFile(path);
				if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = LastPart(path) };
				if (type == typeof(TextAsset)) return null;
			}
			// Unity returns null when no asset exists at the path; past this check every other
			// asset type gets a new placeholder whatever the path, so such loads never come back
			// null.
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || !typeof(Object).IsAssignableFrom(type)) return null;
			// Art and other asset types: a blank placeholder named after the path.
			Object placeholder;
			if (type == typeof(Texture2D) || type == typeof(Texture)) placeholder = new Texture2D(1, 1);
			else if (type == typeof(Sprite)) placeholder = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
			else if (type == typeof(Material)) placeholder = new Material(Shader.Find("Sprites/Default"));
			else placeholder = (Object)Activator.CreateInstance(type, true);
			placeholder.name = LastPart(path);
			return placeholder;
		}
		static string FindFile(string path)
		{
			string baseName = Path.Combine(Application.dataPath, "Resources", path);
			foreach (string ext in TextExtensions) if (File.Exists(baseName + ext)) return baseName + ext;
			return null;
		}
		static string LastPart(string path) { int i = path.LastIndexOf('/'); return i >= 0 ? path.Substring(i + 1) : path; }
		/// <summary>
		/// This only forgets the cached entries that hold this object, so the next Load of that
		/// path makes a fresh one; Unity frees the asset's memory instead.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<(string, Type), Object> kv in new List<KeyValuePair<(string, Type), Object>>(_cache))
				if (ReferenceEquals(kv.Value, assetToUnload)) _cache.Remove(kv.Key);
		}
	}

	// Attributes (no effect here beyond SerializeField, which Instantiate honours).
	[AttributeUsage(AttributeTargets.Class, Inherited = false)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1;
	}
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal string _name; internal int _index;
		public string name => _name;
	}

	// Scenes are factories the start registers by name (the build index is the registration order).
	public static class SceneManager
	{
		static readonly List<(string name, Action build)> _scenes = new List<(string, Action)>();
		static Scene _active;
		static string _pending;
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static void RegisterScene(string name, Action build)
		{
			int i = _scenes.FindIndex(s => s.name == name);
			if (i >= 0) _scenes[i] = (name, build); else _scenes.Add((name, build));
		}
		public static Scene GetActiveScene() => _active;
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (_scenes.FindIndex(s => s.name == sceneName) < 0) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered."); return; }
			// The mode is ignored: every load runs as Single and replaces the current scene, while
			// Unity's Additive mode keeps the scenes already loaded.
			_pending = sceneName;
		}

		// At the end of the frame: destroy the scene's objects (not DontDestroyOnLoad ones), then build the new scene.
		internal static void ProcessLoad()
		{
			if (_pending == null) return;
			string n = _pending; _pending = null;
			int idx = _scenes.FindIndex(s => s.name == n);
			foreach (GameObject go in new List<GameObject>(Engine.SceneObjects()))
				if (!go._destroyed && go.transform._parent == null && !go._dontDestroy) Engine.DestroyNow(go);
			_active = new Scene { _name = n, _index = idx };
			Time._levelLoadTime = Time._time;
			_scenes[idx].build();
			sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
		}
		internal static void Clear() { _scenes.Clear(); _pending = null; _active = default(Scene); sceneLoaded = null; }
	}
}
