// Stands in for Rewired's core (outside input plug-in): hardware joystick maps, per platform,
// telling which hardware element feeds each of a controller's axes and buttons.
using Rewired.Platforms;

namespace Rewired.Data.Mapping {
	public class HardwareJoystickMap {
		public class Platform {
			public InputPlatform platform;
		}

		public class Platform_Linux_Base : Platform {
			public Axis[] Axes_orig = new Axis[0];
			public Button[] Buttons_orig = new Button[0];

			public Platform_Linux_Base() { platform = InputPlatform.Linux; }

			public class Axis {
				public HardwareElementSourceTypeWithHat sourceType;
				public int sourceAxis = -1;
				public int sourceButton = -1;
				public int sourceHat = -1;
				public Pole buttonAxisContribution;
				public AxisDirection sourceHatDirection;
				public AxisRange sourceHatRange;
				public bool invert;
			}

			public class Button {
				public HardwareElementSourceTypeWithHat sourceType;
				public bool ignoreIfButtonsActive;
				public int[] ignoreIfButtonsActiveButtons = new int[0];
				public bool requireMultipleButtons;
				public int[] requiredButtons = new int[0];
				public int sourceButton = -1;
				public int sourceAxis = -1;
				public int sourceHat = -1;
				public float axisDeadZone = 0.5f;
				public Pole sourceAxisPole;
				public HatDirection sourceHatDirection;
				public HatType sourceHatType;
			}
		}

		public class Platform_OSX_Base : Platform {
			public Axis[] Axes_orig = new Axis[0];
			public Button[] Buttons_orig = new Button[0];

			public Platform_OSX_Base() { platform = InputPlatform.OSX; }

			public class Axis {
				public HardwareElementSourceTypeWithHat sourceType;
				public OSXAxis sourceAxis;
				public int sourceStick;
				public int sourceOtherAxis = -1;
				public int sourceButton = -1;
				public int sourceHat = -1;
				public Pole buttonAxisContribution;
				public AxisDirection sourceHatDirection;
				public AxisRange sourceHatRange;
				public bool invert;
				public bool calibrateAxis;
				public float axisZero;
			}

			public class Button {
				public HardwareElementSourceTypeWithHat sourceType;
				public bool ignoreIfButtonsActive;
				public int[] ignoreIfButtonsActiveButtons = new int[0];
				public bool requireMultipleButtons;
				public int[] requiredButtons = new int[0];
				public int sourceButton = -1;
				public OSXAxis sourceAxis;
				public int sourceStick;
				public int sourceOtherAxis = -1;
				public float axisDeadZone = 0.5f;
				public Pole sourceAxisPole;
				public int sourceHat = -1;
				public HatDirection sourceHatDirection;
				public HatType sourceHatType;
			}
		}

		// Elements of a map over a driver's own element list; sourceType 0 = button, 1 = axis, 2 = hat.
		public class Platform_Custom : Platform {
			public class Element {
				public int sourceType;
				public int sourceAxis = -1;
				public int sourceButton = -1;
				public float axisDeadZone = 0.5f;
			}

			public class Axis : Element {
				public Pole buttonAxisContribution;
				public bool invert;
			}

			public class Button : Element {
				public Pole sourceAxisPole;
			}
		}

		public class Platform_InternalDriver_Base : Platform {
			public Axis[] Axes_orig = new Axis[0];
			public Button[] Buttons_orig = new Button[0];

			public Platform_InternalDriver_Base() { platform = InputPlatform.InternalDriver; }

			public class Axis : Platform_Custom.Axis {
				public int sourceHat = -1;
				public AxisDirection sourceHatDirection;
				public AxisRange sourceHatRange;
			}

			public class Button : Platform_Custom.Button {
				public int sourceHat = -1;
				public HatDirection sourceHatDirection;
				public HatType sourceHatType;
			}
		}
	}
}
