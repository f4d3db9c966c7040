// Stands in for Rewired's core (outside input plug-in): its ControlMapper screen, where the player
// binds actions to other keys and buttons, and the remapping event data. The screen has no
// drawing; its flow is: Open(), SelectAction(action, controller type[, pole]) as if the player
// picked that action's field, then the next key or joystick element pressed is bound to it
// (another action bound to that element loses it). Escape or UICancel while no field is
// picked, or Close(save), closes the screen and fires onScreenClosed.
using System;
using System.Collections.Generic;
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

		public void Open() {
			_isOpen = true;
			_openedFrame = Time.frameCount;
		}

		public void Close(bool save) {
			if (!_isOpen) return;
			_isOpen = false;
			_action = null;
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
				if (Time.frameCount > _openedFrame && (Input.GetKeyDown(KeyCode.Escape) || ReInput.players.GetPlayer(0).GetButtonDown("UICancel"))) Close(false);
				return;
			}
			if (Time.frameCount < _listenFromFrame) return;
			if (Input.GetKeyDown(KeyCode.Escape)) {
				_action = null;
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
