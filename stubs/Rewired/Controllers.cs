// Stands in for Rewired's core (outside input plug-in): controllers (keyboard, mouse, joysticks),
// the controller event args and the element maps that bind an action to a controller element.
using System;
using Rewired.Interfaces;
using UnityEngine;

namespace Rewired {
	public abstract class Controller {
		public int id { get; internal set; }
		public string name { get; internal set; }
		public ControllerType type { get; private set; }

		protected Controller(int id, string name, ControllerType type) {
			this.id = id;
			this.name = name;
			this.type = type;
		}

		// Reports whether any element is in use this frame.
		internal abstract bool IsActive();

		// Extra features of some controller kinds (touchpads, lights and the like).
		public abstract class Extension {
		}
	}

	public sealed class Keyboard : Controller {
		internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard) {
		}

		public bool GetKeyDown(KeyCode key) { return UnityEngine.Input.GetKeyDown(key); }

		internal override bool IsActive() {
			foreach (ActionElementMap map in ReInput.Map.Maps) {
				if (map.controllerType == ControllerType.Keyboard && UnityEngine.Input.GetKey(map.keyCode)) return true;
			}
			return false;
		}
	}

	public sealed class Mouse : Controller {
		internal Mouse() : base(0, "Mouse", ControllerType.Mouse) {
		}

		internal override bool IsActive() {
			return UnityEngine.Input.GetMouseButton(0) || UnityEngine.Input.GetMouseButton(1) || UnityEngine.Input.GetMouseButton(2);
		}
	}

	// A joystick reported by a platform back-end. Its values are what the back-end filled in the
	// last frame; element names come from its hardware map.
	public sealed class Joystick : Controller {
		internal IInputManagerJoystick sourceJoystick;
		internal readonly ControllerDataUpdater data;
		internal readonly string[] axisNames;
		internal readonly string[] buttonNames;
		private float[] _axisRest;

		internal Joystick(BridgedController bridged) : base(bridged.sourceJoystick.rewiredId, bridged.sourceJoystick.name, ControllerType.Joystick) {
			sourceJoystick = bridged.sourceJoystick;
			data = new ControllerDataUpdater(bridged.axisCount, bridged.buttonCount);
			GameHardwareControllerMap map = bridged.gameHardwareMap;
			axisNames = map != null && map.axisNames != null ? map.axisNames : new string[0];
			buttonNames = map != null && map.buttonNames != null ? map.buttonNames : new string[0];
		}

		public int axisCount { get { return data.axisCount; } }
		public int buttonCount { get { return data.buttonCount; } }

		public float GetAxis(int index) {
			if (index < 0 || index >= data.axisCount) return 0f;
			return data.axisValues[index];
		}

		public bool GetButton(int index) {
			if (index < 0 || index >= data.buttonCount) return false;
			return data.buttonValues[index];
		}

		// Sets a motor's level (0 to 1); the back-end sends it to the device.
		public void SetVibration(int motorIndex, float motorLevel) {
			sourceJoystick.SetVibration(motorLevel, motorIndex);
		}

		// The value of the element with this name toward pole; 0 when there is no such element.
		internal float GetElementValue(string elementName, Pole pole) {
			float sign = pole == Pole.Positive ? 1f : -1f;
			int index = Array.IndexOf(buttonNames, elementName);
			if (index >= 0) return GetButton(index) ? sign : 0f;
			index = Array.IndexOf(axisNames, elementName);
			if (index < 0) return 0f;
			float value = GetAxis(index);
			if (Math.Abs(value) < ReInput.AxisDeadZone) return 0f;
			return value * sign;
		}

		// Called after the back-end filled data for this frame.
		internal void OnDataFilled() {
			if (_axisRest == null) _axisRest = (float[])data.axisValues.Clone();
		}

		// An axis counts as used once it moves well away from where it rested when first read
		// (triggers rest at one end).
		internal override bool IsActive() {
			for (int i = 0; i < data.buttonCount; i++) {
				if (data.buttonValues[i]) return true;
			}
			if (_axisRest == null) return false;
			for (int i = 0; i < data.axisCount; i++) {
				if (Math.Abs(data.axisValues[i] - _axisRest[i]) > 0.5f) return true;
			}
			return false;
		}

		// The name and pole of an element that has just been moved from its rest, or null.
		internal string FindMovedElement(bool[] heldAtStart, out Pole pole) {
			pole = Pole.Positive;
			for (int i = 0; i < data.buttonCount && i < buttonNames.Length; i++) {
				if (data.buttonValues[i] && !heldAtStart[i]) return buttonNames[i];
			}
			if (_axisRest == null) return null;
			for (int i = 0; i < data.axisCount && i < axisNames.Length; i++) {
				float moved = data.axisValues[i] - _axisRest[i];
				if (Math.Abs(moved) <= 0.7f) continue;
				pole = moved > 0f ? Pole.Positive : Pole.Negative;
				return axisNames[i];
			}
			return null;
		}
	}

	public class ControllerStatusChangedEventArgs : EventArgs {
		public readonly string name;
		public readonly int controllerId;
		public readonly ControllerType controllerType;

		public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType) {
			this.name = name;
			this.controllerId = controllerId;
			this.controllerType = controllerType;
		}
	}

	// Binds one action to one element of one kind of controller, toward a pole. A key or button
	// gives 1 toward the pole; an axis gives its value, negated for the negative pole.
	public class ActionElementMap {
		public int actionId { get; internal set; }
		public string actionDescriptiveName { get; internal set; }
		public ControllerType controllerType { get; internal set; }
		public Pole axisContribution { get; internal set; }
		// The key, or the joystick element's name.
		internal string element;
		internal KeyCode keyCode;

		// The key code, or the element's index on the joysticks that have it (-1 when none has).
		public int elementIdentifierId {
			get {
				if (controllerType == ControllerType.Keyboard) return (int)keyCode;
				foreach (Joystick joystick in ReInput.controllers.Joysticks) {
					int index = Array.IndexOf(joystick.buttonNames, element);
					if (index < 0) index = Array.IndexOf(joystick.axisNames, element);
					if (index >= 0) return index;
				}
				return -1;
			}
		}

		public string elementIdentifierName {
			get { return ElementName(); }
		}

		// The value this element gives on the controller now.
		internal float GetValue(Controller controller) {
			if (controller.type != controllerType) return 0f;
			float sign = axisContribution == Pole.Positive ? 1f : -1f;
			if (controllerType == ControllerType.Keyboard) return UnityEngine.Input.GetKey(keyCode) ? sign : 0f;
			Joystick joystick = controller as Joystick;
			return joystick != null ? joystick.GetElementValue(element, axisContribution) : 0f;
		}

		// Keyboard keys read as Unity names them, with spaces between words (LeftArrow: Left Arrow;
		// Alpha1: 1).
		private string ElementName() {
			if (controllerType != ControllerType.Keyboard) return element;
			string name = keyCode.ToString();
			if (name.StartsWith("Alpha") && name.Length == 6) return name.Substring(5);
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < name.Length; i++) {
				if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1])) sb.Append(' ');
				sb.Append(name[i]);
			}
			return sb.ToString();
		}

		public override string ToString() {
			return "ActionElementMap: action = " + actionDescriptiveName + ", controller = " + controllerType + ", element = " + elementIdentifierName + ", pole = " + axisContribution;
		}
	}
}

// The game imports this namespace (controller extensions) but takes nothing from it; a namespace
// exists in a library only through a type.
namespace Rewired.ControllerExtensions {
	internal static class NamespaceMarker {
	}
}
