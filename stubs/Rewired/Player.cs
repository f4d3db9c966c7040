// Stands in for Rewired's core (outside input plug-in): a player, whose actions are read from the
// controllers assigned to it through the input map.
using System;
using System.Collections.Generic;

namespace Rewired {
	public sealed class Player {
		public readonly int id;
		public readonly ControllerHelper controllers;
		private float[] _values = new float[0];
		private float[] _previousValues = new float[0];
		private readonly HashSet<string> _unknownActions = new HashSet<string>();

		internal Player(int id) {
			this.id = id;
			controllers = new ControllerHelper(this);
		}

		public float GetAxis(string actionName) {
			return Value(actionName, false);
		}

		public bool GetButton(string actionName) {
			return IsPressed(Value(actionName, false));
		}

		public bool GetButtonDown(string actionName) {
			return IsPressed(Value(actionName, false)) && !IsPressed(Value(actionName, true));
		}

		// True when any action, read as a button toward either pole, went down this frame.
		public bool GetAnyButtonDown() {
			ReInput.Tick();
			for (int i = 0; i < _values.Length; i++) {
				if (IsPressed(Math.Abs(_values[i])) && !IsPressed(Math.Abs(_previousValues[i]))) return true;
			}
			return false;
		}

		private static bool IsPressed(float value) {
			return value > 0.5f;
		}

		private float Value(string actionName, bool previous) {
			ReInput.Tick();
			int actionId = ReInput.Map.GetActionId(actionName, false);
			if (actionId < 0) {
				if (_unknownActions.Add(actionName)) Logger.LogWarning("Rewired: the action \"" + actionName + "\" is not in the input map.");
				return 0f;
			}
			if (actionId >= _values.Length) return 0f;
			return previous ? _previousValues[actionId] : _values[actionId];
		}

		// Once a frame: each action takes the value of its element map that is farthest from 0, over
		// the controllers assigned to this player.
		internal void Update() {
			InputMap map = ReInput.Map;
			if (_values.Length != map.ActionCount) {
				Array.Resize(ref _values, map.ActionCount);
				Array.Resize(ref _previousValues, map.ActionCount);
			}
			float[] previous = _previousValues;
			_previousValues = _values;
			_values = previous;
			Array.Clear(_values, 0, _values.Length);
			foreach (ActionElementMap element in map.Maps) {
				foreach (Controller controller in controllers.All()) {
					float value = element.GetValue(controller);
					if (Math.Abs(value) > Math.Abs(_values[element.actionId])) _values[element.actionId] = value;
				}
			}
			foreach (Controller controller in controllers.All()) {
				if (controller.IsActive()) controllers.SetActive(controller);
			}
		}

		public sealed class ControllerHelper {
			private readonly Player _player;
			private readonly List<Joystick> _joysticks = new List<Joystick>();
			private readonly Dictionary<ControllerType, Controller> _lastActiveByType = new Dictionary<ControllerType, Controller>();
			private Controller _lastActive;
			public readonly MapHelper maps;

			internal ControllerHelper(Player player) {
				_player = player;
				maps = new MapHelper(player);
			}

			public void AddController(Controller controller, bool removeFromOtherPlayers) {
				Joystick joystick = controller as Joystick;
				if (joystick == null || _joysticks.Contains(joystick)) return;
				if (removeFromOtherPlayers) {
					foreach (Player other in ReInput.players.AllPlayers) {
						if (other != _player) other.controllers.RemoveController(joystick);
					}
				}
				_joysticks.Add(joystick);
			}

			public void RemoveController(Controller controller) {
				Joystick joystick = controller as Joystick;
				if (joystick == null || !_joysticks.Remove(joystick)) return;
				if (_lastActive == joystick) _lastActive = null;
				Controller last;
				if (_lastActiveByType.TryGetValue(ControllerType.Joystick, out last) && last == joystick) _lastActiveByType.Remove(ControllerType.Joystick);
			}

			// The controller last used, or null when none has been used yet.
			public Controller GetLastActiveController() {
				ReInput.Tick();
				return _lastActive;
			}

			public Controller GetLastActiveController(ControllerType controllerType) {
				ReInput.Tick();
				Controller controller;
				return _lastActiveByType.TryGetValue(controllerType, out controller) ? controller : null;
			}

			/// <summary>
			/// Every player here reads the keyboard and the mouse, with no per-player switch; in
			/// Rewired a player reads them only when its controllers.hasKeyboard or hasMouse is
			/// set.
			/// </summary>
			internal IEnumerable<Controller> All() {
				yield return ReInput.controllers.Keyboard;
				yield return ReInput.controllers.Mouse;
				for (int i = 0; i < _joysticks.Count; i++) yield return _joysticks[i];
			}

			internal void SetActive(Controller controller) {
				_lastActive = controller;
				_lastActiveByType[controller.type] = controller;
			}

			internal bool Has(ControllerType type, int controllerId) {
				if (type != ControllerType.Joystick) return true;
				for (int i = 0; i < _joysticks.Count; i++) {
					if (_joysticks[i].id == controllerId) return true;
				}
				return false;
			}
		}

		public sealed class MapHelper {
			private readonly Player _player;

			internal MapHelper(Player player) {
				_player = player;
			}

			// The first element map binding the action on that controller, or null.
			public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, int controllerId, string actionName, bool skipDisabledMaps) {
				// skipDisabledMaps is ignored and the one shared input map is searched, whereas
				// Rewired searches this player's own maps for that controller and skips disabled
				// ones when asked.
				if (!_player.controllers.Has(controllerType, controllerId)) return null;
				foreach (ActionElementMap map in ReInput.Map.Maps) {
					if (map.controllerType == controllerType && map.actionDescriptiveName == actionName) return map;
				}
				return null;
			}
		}
	}
}
