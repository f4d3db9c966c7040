// Stands in for Rewired's core (outside input plug-in): the enums its callers use.
using System;

namespace Rewired {
	// Which update loops input is evaluated in (flags).
	[Flags]
	public enum UpdateLoopType {
		Update = 1,
		FixedUpdate = 2,
		OnGUI = 4
	}

	public enum ControllerType {
		Keyboard = 0,
		Mouse = 1,
		Joystick = 2,
		Custom = 3
	}

	// The back-end a controller comes from.
	public enum InputSource {
		Unknown = 0,
		OSX = 3,
		Linux = 7,
		HID = 9
	}

	// The platform a hardware map is written for.
	public enum InputPlatform {
		Unknown = 0,
		OSX = 7,
		Linux = 8,
		InternalDriver = 34
	}

	// The platform the program runs on.
	public enum Platform {
		Unknown = 0,
		Windows = 1,
		OSX = 2,
		Linux = 3
	}

	public enum ControlDeviceType {
		Unknown = 0,
		Gamepad = 1,
		Joystick = 2,
		Wheel = 3,
		Stick = 4,
		Other = 5
	}

	public enum Pole {
		Positive = 0,
		Negative = 1
	}

	public enum AxisRange {
		Full = 0,
		Positive = 1,
		Negative = 2
	}
}

namespace Rewired.Data.Mapping {
	public enum HardwareElementSourceTypeWithHat {
		Button = 0,
		Axis = 1,
		Hat = 2
	}

	// Which axis of a hat feeds an axis: Ccw is the vertical one, Cw the horizontal one.
	public enum AxisDirection {
		Ccw = 0,
		Cw = 1
	}

	// Clockwise from up: the four main directions first, then the diagonals.
	public enum HatDirection {
		Up = 0,
		Right = 1,
		Down = 2,
		Left = 3,
		UpRight = 4,
		DownRight = 5,
		DownLeft = 6,
		UpLeft = 7
	}

	// Range: a direction is active within 90 degrees of its centre; Diagonal: only at its exact angle.
	public enum HatType {
		Range = 0,
		Diagonal = 1
	}
}

namespace Rewired.Platforms {
	public enum OSXAxis {
		None = 0,
		X = 1,
		Y = 2,
		Other = 3
	}
}

namespace Rewired.HID {
	public enum DeviceConnectionType {
		Other = 0,
		USB = 1,
		Bluetooth = 2
	}

	public enum ControllerKind {
		None = 0,
		SteamController = 1,
		SteamControllerStreaming = 2
	}
}
