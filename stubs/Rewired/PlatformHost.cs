// Stands in for Rewired's core (outside input plug-in): its host side for the platform input
// managers. It builds the manager for the OS it runs on (LinuxJoystickInputManager on Linux,
// JoystickInputManager on macOS; the environment variable REWIRED_PLATFORM=linux|osx|none
// chooses another), initializes and updates it, turns the devices it reports into Joysticks and
// gives each device a hardware map: a generic one (element i -> axis/button i), as no device is
// known to the stand-in. With the macOS back-end it turns the main thread's run loop once a frame
// before the manager updates, as the player on macOS does. Also the element identifier's host
// component.
using System;
using System.Collections.Generic;
using System.Reflection;
using Rewired.Data.Mapping;
using Rewired.Platforms;

namespace Rewired {
	internal sealed class PlatformHost {
		private PlatformInputManager _manager;
		private Action<int, ControllerDataUpdater> _updateData;
		private int _nextJoystickId;
		private bool _turnRunLoop;

		private static List<Joystick> Joysticks { get { return ReInput.controllers.joysticks; } }

		// linux, osx or none: REWIRED_PLATFORM, else the OS the program runs on.
		internal static string ChosenPlatform {
			get {
				string platform = Environment.GetEnvironmentVariable("REWIRED_PLATFORM");
				return string.IsNullOrEmpty(platform) ? (OperatingSystem.IsLinux() ? "linux" : (OperatingSystem.IsMacOS() ? "osx" : "none")) : platform;
			}
		}

		public void Start() {
			string platform = ChosenPlatform;
			string typeName;
			if (platform == "linux") typeName = "LinuxJoystickInputManager";
			else if (platform == "osx") typeName = "JoystickInputManager";
			else return;
			_turnRunLoop = platform == "osx";
			Type type = FindType(typeName, typeof(PlatformInputManager));
			if (type == null) {
				Logger.LogWarning("Rewired: no platform input manager " + typeName + " is loaded; joysticks are not read.");
				return;
			}
			try {
				_manager = Construct(type);
				_manager._DeviceConnectedEvent += OnDeviceConnected;
				_manager._DeviceDisconnectedEvent += OnDeviceDisconnected;
				_manager._UpdateControllerInfoEvent += OnUpdateControllerInfo;
				_manager.Initialize();
				_updateData = _manager.GetInputDataUpdateDelegate();
			} catch (Exception e) {
				if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				Logger.LogError("Rewired: the platform input manager " + typeName + " could not start; joysticks are not read. " + e);
				Destroy();
			}
		}

		public void Update() {
			if (_manager == null) return;
			try {
				if (_turnRunLoop) OSX.OsxFrameworks.TurnRunLoop();
				_manager.Update(UpdateLoopType.Update);
			} catch (Exception e) {
				Logger.LogError("Rewired: " + e);
			}
			List<Joystick> joysticks = Joysticks;
			for (int i = 0; i < joysticks.Count; i++) {
				Joystick joystick = joysticks[i];
				if (_updateData != null) {
					try {
						_updateData(joystick.sourceJoystick.inputManagerId, joystick.data);
					} catch (Exception e) {
						Logger.LogError("Rewired: " + e);
					}
				}
				joystick.OnDataFilled();
			}
		}

		public void Destroy() {
			PlatformInputManager manager = _manager;
			_manager = null;
			_updateData = null;
			if (manager == null) return;
			try {
				manager.OnDestroy();
			} catch (Exception e) {
				Logger.LogError("Rewired: " + e);
			}
		}

		internal static Type FindType(string typeName, Type baseType) {
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				Type type = assembly.GetType(typeName, false);
				if (type != null && baseType.IsAssignableFrom(type)) return type;
			}
			return null;
		}

		// Both managers take (ConfigVars, getMap, getNewJoystickId); the Linux one also takes
		// handleJoysticks, handleUnifiedMouse, handleUnifiedKeyboard and useCustomDrivers.
		private PlatformInputManager Construct(Type type) {
			foreach (ConstructorInfo ctor in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				ParameterInfo[] parameters = ctor.GetParameters();
				if (parameters.Length < 3 || parameters[0].ParameterType != typeof(Data.ConfigVars)) continue;
				var args = new object[parameters.Length];
				args[0] = ReInput.configVars;
				args[1] = new Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager>(GetHardwareMap);
				args[2] = new Func<int>(GetNewJoystickId);
				for (int i = 3; i < parameters.Length; i++) args[i] = i == 3;
				return (PlatformInputManager)ctor.Invoke(args);
			}
			throw new MissingMethodException(type.Name, ".ctor(ConfigVars, Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager>, Func<int>, ...)");
		}

		private int GetNewJoystickId() {
			return _nextJoystickId++;
		}

		private void OnDeviceConnected(BridgedController controller) {
			if (controller == null || controller.sourceJoystick == null) return;
			var joystick = new Joystick(controller);
			RemoveJoystick(joystick.id);
			Joysticks.Add(joystick);
			ReInput.RaiseControllerConnected(joystick);
		}

		private void OnDeviceDisconnected(ControllerDisconnectedEventArgs args) {
			RemoveJoystick(args.joystickId);
		}

		// After a back-end rescans, its joystick objects and their ids may be new ones.
		private void OnUpdateControllerInfo(UpdateControllerInfoEventArgs args) {
			if (args.sourceJoystick == null) return;
			Joystick joystick = ReInput.controllers.GetJoystick(args.sourceJoystick.rewiredId);
			if (joystick == null) return;
			joystick.sourceJoystick = args.sourceJoystick;
			joystick.name = args.sourceJoystick.name;
		}

		private static void RemoveJoystick(int joystickId) {
			Joystick joystick = ReInput.controllers.GetJoystick(joystickId);
			if (joystick == null) return;
			Joysticks.Remove(joystick);
			foreach (Player player in ReInput.players.AllPlayers) player.controllers.RemoveController(joystick);
		}

		// Never null: a generic map over the device's own elements. Axes 0..n-1 are the hardware axes,
		// then come the hardware buttons, then four buttons (up, right, down, left) per hat.
		internal static HardwareJoystickMap_InputManager GetHardwareMap(BridgedControllerHWInfo info) {
			int axisCount = Math.Max(0, info.hardwareAxisCount);
			int buttonCount = Math.Max(0, info.hardwareButtonCount);
			int hatCount = Math.Max(0, Math.Min(info.hardwareHatCount, 4));
			HatDirection[] directions = { HatDirection.Up, HatDirection.Right, HatDirection.Down, HatDirection.Left };
			string[] directionNames = { "Up", "Right", "Down", "Left" };

			var map = new HardwareJoystickMap_InputManager();
			map.controllerName = "Unknown Controller";
			map.useSystemName = true;
			map.isUnknownController = true;
			map.axisCount = axisCount;
			map.buttonCount = buttonCount + hatCount * 4;
			map.axisNames = new string[map.axisCount];
			map.buttonNames = new string[map.buttonCount];
			for (int i = 0; i < axisCount; i++) map.axisNames[i] = "Axis " + (i + 1);
			for (int i = 0; i < buttonCount; i++) map.buttonNames[i] = "Button " + (i + 1);
			for (int h = 0; h < hatCount; h++) {
				for (int d = 0; d < 4; d++) map.buttonNames[buttonCount + h * 4 + d] = (h == 0 ? "D-Pad " : "Hat " + (h + 1) + " ") + directionNames[d];
			}

			if (info.inputManagerSource == InputSource.Linux) {
				var linux = new HardwareJoystickMap.Platform_Linux_Base();
				linux.Axes_orig = new HardwareJoystickMap.Platform_Linux_Base.Axis[axisCount];
				for (int i = 0; i < axisCount; i++) {
					linux.Axes_orig[i] = new HardwareJoystickMap.Platform_Linux_Base.Axis { sourceType = HardwareElementSourceTypeWithHat.Axis, sourceAxis = i };
				}
				linux.Buttons_orig = new HardwareJoystickMap.Platform_Linux_Base.Button[map.buttonCount];
				for (int i = 0; i < buttonCount; i++) {
					linux.Buttons_orig[i] = new HardwareJoystickMap.Platform_Linux_Base.Button { sourceType = HardwareElementSourceTypeWithHat.Button, sourceButton = i };
				}
				for (int h = 0; h < hatCount; h++) {
					for (int d = 0; d < 4; d++) {
						linux.Buttons_orig[buttonCount + h * 4 + d] = new HardwareJoystickMap.Platform_Linux_Base.Button { sourceType = HardwareElementSourceTypeWithHat.Hat, sourceHat = h, sourceHatDirection = directions[d], sourceHatType = HatType.Range };
					}
				}
				map.map = linux;
			} else if (info.inputSource == InputSource.HID && HID.Drivers.HIDDeviceDriver.FindDriverId(info.hw_vendorId, info.hw_productId) >= 0) {
				var driver = new HardwareJoystickMap.Platform_InternalDriver_Base();
				driver.Axes_orig = new HardwareJoystickMap.Platform_InternalDriver_Base.Axis[axisCount];
				for (int i = 0; i < axisCount; i++) {
					driver.Axes_orig[i] = new HardwareJoystickMap.Platform_InternalDriver_Base.Axis { sourceType = 1, sourceAxis = i };
				}
				driver.Buttons_orig = new HardwareJoystickMap.Platform_InternalDriver_Base.Button[map.buttonCount];
				for (int i = 0; i < buttonCount; i++) {
					driver.Buttons_orig[i] = new HardwareJoystickMap.Platform_InternalDriver_Base.Button { sourceType = 0, sourceButton = i };
				}
				for (int h = 0; h < hatCount; h++) {
					for (int d = 0; d < 4; d++) {
						driver.Buttons_orig[buttonCount + h * 4 + d] = new HardwareJoystickMap.Platform_InternalDriver_Base.Button { sourceType = 2, sourceHat = h, sourceHatDirection = directions[d], sourceHatType = HatType.Range };
					}
				}
				map.map = driver;
			} else {
				// macOS: all axes and hats are read from the device's first stick: axis 0 is its X,
				// axis 1 its Y, the rest its other axes.
				var osx = new HardwareJoystickMap.Platform_OSX_Base();
				osx.Axes_orig = new HardwareJoystickMap.Platform_OSX_Base.Axis[axisCount];
				for (int i = 0; i < axisCount; i++) {
					var axis = new HardwareJoystickMap.Platform_OSX_Base.Axis { sourceType = HardwareElementSourceTypeWithHat.Axis, sourceStick = 0 };
					axis.sourceAxis = i == 0 ? OSXAxis.X : (i == 1 ? OSXAxis.Y : OSXAxis.Other);
					axis.sourceOtherAxis = i - 2;
					osx.Axes_orig[i] = axis;
				}
				osx.Buttons_orig = new HardwareJoystickMap.Platform_OSX_Base.Button[map.buttonCount];
				for (int i = 0; i < buttonCount; i++) {
					osx.Buttons_orig[i] = new HardwareJoystickMap.Platform_OSX_Base.Button { sourceType = HardwareElementSourceTypeWithHat.Button, sourceButton = i };
				}
				for (int h = 0; h < hatCount; h++) {
					for (int d = 0; d < 4; d++) {
						osx.Buttons_orig[buttonCount + h * 4 + d] = new HardwareJoystickMap.Platform_OSX_Base.Button { sourceType = HardwareElementSourceTypeWithHat.Hat, sourceStick = 0, sourceHat = h, sourceHatDirection = directions[d], sourceHatType = HatType.Range };
					}
				}
				map.map = osx;
			}
			return map;
		}
	}

	// The element identifier: shows the platform's devices and their live element values in a
	// GUIText through the platform's tool (only macOS has one), which it starts, updates each frame
	// after the input and ends with itself.
	public sealed class ElementIdentifier : UnityEngine.MonoBehaviour {
		private Internal.IElementIdentifierTool _tool;

		private void Awake() {
			Type type = PlatformHost.ChosenPlatform == "osx" ? PlatformHost.FindType("OsxJoystickElementIdentifier", typeof(Internal.IElementIdentifierTool)) : null;
			if (type == null) {
				Logger.LogWarning("Rewired: no element identifier for the platform " + PlatformHost.ChosenPlatform + ".");
				return;
			}
			var tool = (Internal.IElementIdentifierTool)Activator.CreateInstance(type, true);
			tool.Initialize(gameObject.AddComponent<GUIText>());
			_tool = tool;
		}

		private void Start() {
			if (_tool != null) _tool.Start();
		}

		private void Update() {
			if (_tool == null) return;
			ReInput.Tick();
			_tool.Update();
		}

		private void OnDestroy() {
			if (_tool != null) _tool.OnDestroy();
		}
	}
}
