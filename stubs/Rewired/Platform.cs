// Stands in for Rewired's core (outside input plug-in): the types it shares with its platform
// input managers (the back-ends that find joysticks and read them).
using System;
using Rewired.Interfaces;

namespace Rewired {
	// Base of a platform back-end. The core constructs one, calls Initialize, then Update every
	// frame, and listens to the delegate fields below.
	public abstract partial class PlatformInputManager {
		protected internal Action<BridgedController> _DeviceConnectedEvent;
		protected internal Action<ControllerDisconnectedEventArgs> _DeviceDisconnectedEvent;
		protected internal Action _SystemDeviceConnectedEvent;
		protected internal Action _SystemDeviceDisconnectedEvent;
		protected internal Action<UpdateControllerInfoEventArgs> _UpdateControllerInfoEvent;

		public abstract int deviceCount { get; }
		public abstract PlatformInputManager primaryInputManager { get; }
		public abstract IInputSource inputSource { get; }
		public abstract InputSource inputSourceType { get; }
		public abstract void Initialize();
		public abstract void Update(UpdateLoopType updateLoop);
		public abstract void OnDestroy();
		public abstract Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate();
		public abstract void UpdateControllerData(int inputManagerId, ControllerDataUpdater data);
		public abstract void SystemDeviceConnected();
		public abstract void SystemDeviceDisconnected();
		public abstract void SetUnityJoystickId(int joystickId, int unityJoystickId);
		public abstract IUnifiedMouseSource GetUnifiedMouseSource();
		public abstract IUnifiedKeyboardSource GetUnifiedKeyboardSource();
	}

	// The values a back-end fills for one joystick each frame.
	public class ControllerDataUpdater {
		public int axisCount;
		public int buttonCount;
		public float[] axisValues;
		public bool[] axisHasBeenPressedOSXLinux;
		public bool[] buttonValues;
		public float[] buttonPressureValues;
		public bool hasReceivedInput;

		public ControllerDataUpdater(int axisCount, int buttonCount) {
			this.axisCount = axisCount;
			this.buttonCount = buttonCount;
			axisValues = new float[axisCount];
			axisHasBeenPressedOSXLinux = new bool[axisCount];
			buttonValues = new bool[buttonCount];
			buttonPressureValues = new float[buttonCount];
		}
	}

	// What a back-end knows of a device's hardware; the core picks a hardware map from it.
	public class BridgedControllerHWInfo {
		public InputSource inputManagerSource;
		public InputSource inputSource;
		public ControlDeviceType deviceType;
		public string hardwareIdentifier;
		public int hardwareAxisCount;
		public int hardwareButtonCount;
		public int hardwareHatCount;
		public string hw_productName;
		public string hw_manufacturer;
		public string hw_serialNumber;
		public Guid hw_deviceGuid;
		public int hw_productId;
		public int hw_vendorId;
		public int hw_version;
		public PidVid hw_pidVid;
		public bool hw_isBluetoothDevice;
		public string hw_bluetoothDeviceName;
		public string hw_systemDeviceName;
		public bool hw_supportsVibration;
		public int hw_localVibrationMotorCount;
	}

	// A connected device as a back-end hands it to the core.
	public class BridgedController : BridgedControllerHWInfo {
		public IInputManagerJoystick sourceJoystick;
		public GameHardwareControllerMap gameHardwareMap;
		public string instanceName;
		public string productName;
		public bool isXInputDevice;
		public int axisCount;
		public int buttonCount;
		public bool[] isButtonPressureSensitive;
		public UnknownControllerHat[] unknownControllerHats;
		public Guid controllerTypeGuid;
		public Controller.Extension controllerExtension;
	}

	public class ControllerDisconnectedEventArgs {
		public readonly int joystickId;
		public ControllerDisconnectedEventArgs(int joystickId) { this.joystickId = joystickId; }
	}

	public class UpdateControllerInfoEventArgs {
		public readonly IInputManagerJoystick sourceJoystick;
		public UpdateControllerInfoEventArgs(IInputManagerJoystick sourceJoystick) { this.sourceJoystick = sourceJoystick; }
	}

	public struct PidVid {
		public ushort productId;
		public ushort vendorId;

		public PidVid(ushort productId, ushort vendorId) {
			this.productId = productId;
			this.vendorId = vendorId;
		}

		public Guid ToProductGuid() {
			return Utils.MiscTools.CreateHIDProductGuid(vendorId, productId);
		}
	}

	// The eight buttons standing for the directions of one hat of an unknown controller.
	public class UnknownControllerHat {
		public readonly HatButtons buttons;
		public UnknownControllerHat(HatButtons buttons) { this.buttons = buttons; }

		public class HatButtons {
			public readonly int[] buttonIds;
			public HatButtons(int[] buttonIds) {
				if (buttonIds == null || buttonIds.Length != 8) throw new ArgumentException("8 button ids are needed", "buttonIds");
				this.buttonIds = buttonIds;
			}
		}
	}

	public class HardwareMapIdentifier {
		public Guid guid;
	}

	// A hardware map as the core gives it to a back-end: which hardware element feeds each of the
	// controller's axes and buttons (map), and their names.
	public class HardwareJoystickMap_InputManager {
		public HardwareMapIdentifier hardwareMapIdentifier = new HardwareMapIdentifier();
		public string controllerName;
		public bool useSystemName;
		public bool isUnknownController;
		public int axisCount;
		public int buttonCount;
		public Data.Mapping.HardwareJoystickMap.Platform map;
		public string[] axisNames = new string[0];
		public string[] buttonNames = new string[0];

		public GameHardwareControllerMap ToGameHardwareControllerMap() {
			var gameMap = new GameHardwareControllerMap();
			gameMap.controllerName = controllerName;
			gameMap.axisNames = axisNames;
			gameMap.buttonNames = buttonNames;
			return gameMap;
		}
	}

	// The names of a controller's elements, as the game sees them.
	public class GameHardwareControllerMap {
		public string controllerName;
		public string[] axisNames;
		public string[] buttonNames;
	}

	// Button states for each update loop in use, so a press seen in one loop is not lost to
	// another. Current is the set of the loop now running.
	public class ButtonLoopSet {
		private readonly Set[] _sets;
		private readonly UpdateLoopType[] _loops;
		private int _current;

		public ButtonLoopSet(UpdateLoopType updateLoops, int count) {
			int n = 0;
			foreach (UpdateLoopType loop in Enum.GetValues(typeof(UpdateLoopType))) {
				if ((updateLoops & loop) != 0) n++;
			}
			if (n == 0) {
				updateLoops = UpdateLoopType.Update;
				n = 1;
			}
			_sets = new Set[n];
			_loops = new UpdateLoopType[n];
			int i = 0;
			foreach (UpdateLoopType loop in Enum.GetValues(typeof(UpdateLoopType))) {
				if ((updateLoops & loop) == 0) continue;
				_loops[i] = loop;
				_sets[i] = new Set(count);
				i++;
			}
		}

		public Set Current { get { return _sets[_current]; } }
		public int Count { get { return _sets.Length; } }
		public Set this[int index] { get { return _sets[index]; } }

		public void SetUpdateLoop(UpdateLoopType updateLoop) {
			for (int i = 0; i < _loops.Length; i++) {
				if (_loops[i] != updateLoop) continue;
				_current = i;
				return;
			}
		}

		// Sets the value in every loop's set.
		public void SetValue(int index, bool value, double timestamp) {
			for (int i = 0; i < _sets.Length; i++) _sets[i].SetValue(index, value);
		}

		public class Set {
			private readonly bool[] _value;
			private readonly bool[] _wasTrueThisFrame;
			// A button that went down and up again within one frame still reads pressed for that frame.
			public readonly bool[] effectiveValue;

			public Set(int count) {
				_value = new bool[count];
				_wasTrueThisFrame = new bool[count];
				effectiveValue = new bool[count];
			}

			public void SetValue(int index, bool value) {
				_value[index] = value;
				if (value) _wasTrueThisFrame[index] = true;
				effectiveValue[index] = value || _wasTrueThisFrame[index];
			}

			public void ClearWasTrueThisFrame() {
				for (int i = 0; i < _value.Length; i++) {
					_wasTrueThisFrame[i] = false;
					effectiveValue[i] = _value[i];
				}
			}
		}
	}

	public static class InputTools {
		// On an unknown controller a hat is read as 4-way: the main directions take their whole
		// half-plane and the diagonals fire only at their exact angle. Returns whether the
		// direction is read at all.
		public static bool HandleForced4WayHatsOnUnknownControllers(int direction, ref Data.Mapping.HatType hatType) {
			if (direction < 0 || direction > 7) return false;
			bool diagonal = (direction % 2) == 1;
			hatType = diagonal ? Data.Mapping.HatType.Diagonal : Data.Mapping.HatType.Range;
			return true;
		}

		// Keeps letters, digits and a few separators, so the result can serve as a key.
		public static string FormatHardwareIdentifierString(string value) {
			if (value == null) return string.Empty;
			var sb = new System.Text.StringBuilder(value.Length);
			foreach (char c in value) {
				if (char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.') sb.Append(c);
			}
			return sb.ToString();
		}
	}

	public static class Logger {
		public static void Log(object message) { UnityEngine.Debug.Log(message); }
		public static void Log(object message, bool requiredThreadSafety) { UnityEngine.Debug.Log(message); }
		public static void LogWarning(object message) { UnityEngine.Debug.LogWarning(message); }
		public static void LogError(object message) { UnityEngine.Debug.LogError(message); }
	}
}

namespace Rewired.Data {
	// The core's settings that the back-ends read.
	public class ConfigVars {
		public UpdateLoopType updateLoop = UpdateLoopType.Update;
		public bool useEnhancedDeviceSupport;

		public bool GetPlatformVar_useEnhancedDeviceSupport() { return useEnhancedDeviceSupport; }
	}
}

// Tells the plug-in's name obfuscator what to leave alone.
[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
public sealed class CustomObfuscationAttribute : Attribute {
	public bool rename = true;
}
