// Stands in for Rewired's core (outside input plug-in): the game's input configuration, i.e. which
// keyboard key and which joystick element drive each action. It ships with the game as a plain
// CSV file, <dataPath>/Rewired/input_map.csv; a saved copy under persistentDataPath wins over it.
//   action,controller,element,pole
//   Jump,keyboard,Space,+
//   Move Vertically,joystick,Axis 2,-
// controller: keyboard or joystick. element: a UnityEngine.KeyCode name, or the name of a joystick
// element (a joystick with no known map names them Axis N, Button N, D-Pad Up/Right/Down/Left,
// Hat N Up/Right/Down/Left). pole: + or -.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Rewired {
	internal sealed class InputMap {
		public const string Header = "action,controller,element,pole";

		public readonly List<ActionElementMap> Maps = new List<ActionElementMap>();
		private readonly List<string> _actions = new List<string>();

		public static string DefaultPath {
			get { return Path.Combine(Application.dataPath, "Rewired", "input_map.csv"); }
		}

		public static string SavedPath {
			get { return Path.Combine(Application.persistentDataPath, "Rewired", "input_map.csv"); }
		}

		// The saved map when there is one, else the one shipped with the game.
		public static InputMap Load() {
			string path = File.Exists(SavedPath) ? SavedPath : DefaultPath;
			var map = new InputMap();
			if (!File.Exists(path)) {
				Logger.LogError("Rewired: no input map at " + path);
				return map;
			}
			string[] lines = File.ReadAllLines(path);
			for (int i = 0; i < lines.Length; i++) {
				string line = lines[i].Trim();
				if (line.Length == 0 || line.StartsWith("#") || line == Header) continue;
				string[] cells = line.Split(',');
				if (cells.Length != 4) {
					Logger.LogError("Rewired: bad line " + (i + 1) + " in " + path + ": " + line);
					continue;
				}
				ControllerType type;
				string controller = cells[1].Trim();
				if (controller == "keyboard") type = ControllerType.Keyboard;
				else if (controller == "joystick") type = ControllerType.Joystick;
				else {
					Logger.LogError("Rewired: unknown controller '" + controller + "' on line " + (i + 1) + " in " + path);
					continue;
				}
				Pole pole = cells[3].Trim() == "-" ? Pole.Negative : Pole.Positive;
				map.Add(cells[0].Trim(), type, cells[2].Trim(), pole);
			}
			return map;
		}

		public void Save() {
			var sb = new StringBuilder();
			sb.Append(Header).Append('\n');
			foreach (ActionElementMap map in Maps) {
				sb.Append(map.actionDescriptiveName).Append(',')
					.Append(map.controllerType == ControllerType.Keyboard ? "keyboard" : "joystick").Append(',')
					.Append(map.element).Append(',')
					.Append(map.axisContribution == Pole.Negative ? "-" : "+").Append('\n');
			}
			Directory.CreateDirectory(Path.GetDirectoryName(SavedPath));
			File.WriteAllText(SavedPath, sb.ToString());
		}

		public ActionElementMap Add(string action, ControllerType type, string element, Pole pole) {
			var map = new ActionElementMap();
			map.actionDescriptiveName = action;
			map.actionId = GetActionId(action, true);
			map.controllerType = type;
			map.axisContribution = pole;
			SetElement(map, element);
			if (type == ControllerType.Keyboard && map.keyCode == KeyCode.None) {
				Logger.LogError("Rewired: unknown key '" + element + "' for action " + action);
				return null;
			}
			Maps.Add(map);
			return map;
		}

		public static void SetElement(ActionElementMap map, string element) {
			map.element = element;
			KeyCode key = KeyCode.None;
			if (map.controllerType == ControllerType.Keyboard) Enum.TryParse<KeyCode>(element, out key);
			map.keyCode = key;
		}

		public int GetActionId(string action, bool add) {
			int id = _actions.IndexOf(action);
			if (id < 0 && add) {
				_actions.Add(action);
				id = _actions.Count - 1;
			}
			return id;
		}

		public int ActionCount { get { return _actions.Count; } }
	}
}
