// Stands in for Rewired's core (outside input plug-in): its ControlMapper screen, where the player
// binds actions to other keys and buttons, and the remapping event data. The screen is drawn as one
// text, "ControlMapper": a row for each action (toward each pole it has in the input map) with its
// keyboard and joystick elements; ">" marks the cursor's row, brackets its field, "?" a field
// waiting for its element. Its flow: Open(); the arrows (or DpadUp/Down/Left/Right) move over the
// rows and between the two fields; Return or UISubmit picks the field (as SelectAction(action,
// controller type[, pole]) does), then the next key or joystick element pressed is bound to it
// (another action bound to that element loses it). Escape or UICancel while no field is picked,
// or Close(save), closes the screen and fires onScreenClosed.
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace Rewired.UI.ControlMapper {
	public class ControlMapper : MonoBehaviour {
		public LanguageData language;

		public event Action onScreenClosed;

		private bool _isOpen;
		private string _action;
		private ControllerType _controllerType;
		private Pole _pole;
		private int _listenFromFrame;
		private int _openedFrame;
		private readonly Dictionary<Joystick, bool[]> _heldAtStart = new Dictionary<Joystick, bool[]>();
		private readonly List<(string action, Pole pole)> _rows = new List<(string, Pole)>();
		private int _row;
		private ControllerType _field;
		private TextMeshProUGUI _text;

		public void Open() {
			_isOpen = true;
			_openedFrame = Time.frameCount;
			_rows.Clear();
			foreach (ActionElementMap map in ReInput.Map.Maps) {
				if (!_rows.Contains((map.actionDescriptiveName, map.axisContribution))) _rows.Add((map.actionDescriptiveName, map.axisContribution));
			}
			_row = 0;
			_field = ControllerType.Keyboard;
			if (_text == null) {
				GameObject go = new GameObject("ControlMapper");
				go.transform.SetParent(transform, false);
				_text = go.AddComponent<TextMeshProUGUI>();
			}
			_text.gameObject.SetActive(true);
			Draw();
		}

		public void Close(bool save) {
			if (!_isOpen) return;
			_isOpen = false;
			_action = null;
			_text.gameObject.SetActive(false);
			if (save) ReInput.userDataStore.Save();
			if (onScreenClosed != null) onScreenClosed();
		}

		// Waits, from the next frame on, for the key or joystick element to bind to the action
		// toward the pole. Escape stops waiting.
		public void SelectAction(string actionName, ControllerType controllerType, Pole pole = Pole.Positive) {
			if (!_isOpen || ReInput.Map.GetActionId(actionName, false) < 0) return;
			_action = actionName;
			_controllerType = controllerType;
			_pole = pole;
			_listenFromFrame = Time.frameCount + 1;
			_heldAtStart.Clear();
			foreach (Joystick joystick in ReInput.controllers.Joysticks) _heldAtStart[joystick] = (bool[])joystick.data.buttonValues.Clone();
		}

		private void Update() {
			if (!_isOpen) return;
			if (_action == null) {
				if (Time.frameCount > _openedFrame) Navigate();
				return;
			}
			if (Time.frameCount < _listenFromFrame) return;
			if (Input.GetKeyDown(KeyCode.Escape)) {
				_action = null;
				Draw();
				return;
			}
			string element = null;
			Pole pole = _pole;
			if (_controllerType == ControllerType.Keyboard) {
				foreach (KeyCode key in Enum.GetValues(typeof(KeyCode))) {
					if (key == KeyCode.None || key >= KeyCode.Mouse0 || !Input.GetKeyDown(key)) continue;
					element = key.ToString();
					break;
				}
			} else if (_controllerType == ControllerType.Joystick) {
				ReInput.Tick();
				foreach (Joystick joystick in ReInput.controllers.Joysticks) {
					bool[] held;
					if (!_heldAtStart.TryGetValue(joystick, out held)) held = new bool[joystick.buttonCount];
					Pole moved;
					element = joystick.FindMovedElement(held, out moved);
					if (element == null) continue;
					if (Array.IndexOf(joystick.axisNames, element) >= 0) pole = moved;
					break;
				}
			}
			if (element != null) Bind(element, pole);
		}

		private void Navigate() {
			if (Input.GetKeyDown(KeyCode.Escape) || ReInput.players.GetPlayer(0).GetButtonDown("UICancel")) Close(false);
			else if (Pressed(KeyCode.UpArrow, "DpadUp")) _row = (_row + _rows.Count - 1) % _rows.Count;
			else if (Pressed(KeyCode.DownArrow, "DpadDown")) _row = (_row + 1) % _rows.Count;
			else if (Pressed(KeyCode.LeftArrow, "DpadLeft") || Pressed(KeyCode.RightArrow, "DpadRight")) _field = _field == ControllerType.Keyboard ? ControllerType.Joystick : ControllerType.Keyboard;
			else if (Pressed(KeyCode.Return, "UISubmit")) SelectAction(_rows[_row].action, _field, _rows[_row].pole);
			if (_isOpen) Draw();
		}

		private static bool Pressed(KeyCode key, string action) {
			return Input.GetKeyDown(key) || ReInput.players.GetPlayer(0).GetButtonDown(action);
		}

		private void Draw() {
			var sb = new StringBuilder();
			for (int i = 0; i < _rows.Count; i++) {
				sb.Append(i == _row ? "> " : "  ").Append(_rows[i].action).Append(_rows[i].pole == Pole.Negative ? " (-)" : "")
					.Append(": ").Append(Field(i, ControllerType.Keyboard)).Append(" | ").Append(Field(i, ControllerType.Joystick)).Append('\n');
			}
			_text.text = sb.ToString();
		}

		private string Field(int row, ControllerType type) {
			string element = "none";
			foreach (ActionElementMap map in ReInput.Map.Maps) {
				if (map.actionDescriptiveName == _rows[row].action && map.controllerType == type && map.axisContribution == _rows[row].pole) {
					element = map.element;
					break;
				}
			}
			if (row != _row || type != _field) return element;
			return "[" + (_action != null ? "?" : element) + "]";
		}

		private void Bind(string element, Pole pole) {
			InputMap map = ReInput.Map;
			string action = _action;
			_action = null;
			// Another action bound to the same element toward the same pole loses that binding.
			map.Maps.RemoveAll(other => other.controllerType == _controllerType && other.element == element && other.axisContribution == pole && other.actionDescriptiveName != action);
			ActionElementMap target = null;
			foreach (ActionElementMap existing in map.Maps) {
				if (existing.actionDescriptiveName == action && existing.controllerType == _controllerType && existing.axisContribution == pole) {
					target = existing;
					break;
				}
			}
			if (target != null) InputMap.SetElement(target, element);
			else map.Add(action, _controllerType, element, pole);
			Draw();
		}
	}

	// The screen's texts in one language (an asset loaded through Resources).
	public class LanguageData : ScriptableObject {
	}

	public enum ConflictResponse {
		Cancel = 0,
		Replace = 1
	}
}

namespace Rewired.InputMapper {
	// What an input mapper reports after it bound an element.
	public class InputMappedEventData {
		public readonly ActionElementMap actionElementMap;

		public InputMappedEventData(ActionElementMap actionElementMap) {
			this.actionElementMap = actionElementMap;
		}
	}

	// What an input mapper reports when the element to bind is taken; the listener answers through
	// responseCallback: Replace drops the other binding, Cancel binds nothing.
	public class ConflictFoundEventData {
		public readonly bool isProtected;
		public readonly Action<Rewired.UI.ControlMapper.ConflictResponse> responseCallback;

		public ConflictFoundEventData(bool isProtected, Action<Rewired.UI.ControlMapper.ConflictResponse> responseCallback) {
			this.isProtected = isProtected;
			this.responseCallback = responseCallback;
		}
	}
}
