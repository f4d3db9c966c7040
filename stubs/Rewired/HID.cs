// Stands in for Rewired's core (outside input plug-in): its HID layer as the macOS and Linux
// back-ends call it (device drivers, report types, the special-device table) and the macOS
// keep-awake helper. The stand-in ships no device drivers and knows no special devices.
using System;

namespace Rewired.HID {
	public class HIDControllerElement {
		public byte reportId;
		public HIDInfo hidInfo;

		public struct HIDInfo {
			public ushort usagePage;
			public ushort usage;
			public int dataIndex;
			public int bitSize;
			public int logicalMin;
			public int logicalMax;
			public int physicalMin;
			public int physicalMax;
			public uint units;
			public uint unitsExp;
		}
	}

	public class HIDAxis : HIDControllerElement {
		public int rawValue;
	}

	public class HIDHat : HIDControllerElement {
		public int rawValue;
	}

	public class HIDButton : HIDControllerElement {
		public bool rawValue;
		public double timestamp;
	}

	public class HIDAccelerometer : HIDControllerElement {
	}

	public class HIDGyroscope : HIDControllerElement {
		public virtual void Update(UpdateLoopType updateLoop) {
		}
	}

	public class HIDTouchpad : HIDControllerElement {
	}

	// An output report to send to a device.
	public struct OutputReport {
		public byte reportId;
		public IntPtr buffer;
		public int reportLength;

		public bool IsValid { get { return buffer != IntPtr.Zero && reportLength > 0; } }
	}

	// Passes a driver's output reports to the device's writer.
	public class HidOutputReportHandler : IDisposable {
		private Func<OutputReport, bool> _write;

		public HidOutputReportHandler(Func<OutputReport, bool> write) {
			_write = write;
		}

		public bool WriteReport(OutputReport report) {
			Func<OutputReport, bool> write = _write;
			return write != null && write(report);
		}

		public void Dispose() {
			_write = null;
		}
	}

	// Devices that report relative axes needing conversion to absolute ones. The stand-in's table is empty.
	public static class SpecialDevices {
		public static bool IsSupportedSpecialDevice(ushort vendorId, ushort productId, string productName) {
			return false;
		}

		public static bool RequiresRelativeToAbsoluteAxisConversion(ushort vendorId, ushort productId, string productName) {
			return false;
		}

		public static float GetRelativeToAbsoluteAxisEventTimeout(ushort vendorId, ushort productId, string productName) {
			return 0f;
		}

		public static void GetRelativeAxisRanges(ushort vendorId, ushort productId, out int min, out int max, out int zero) {
			min = -1;
			max = 1;
			zero = 0;
		}
	}
}

namespace Rewired.HID.Drivers {
	// A driver that parses a device's raw reports into elements. The stand-in's registry is empty:
	// FindDriverId finds none.
	public abstract class HIDDeviceDriver : IDisposable {
		public HIDButton[] buttons = new HIDButton[0];
		public HIDAxis[] axes = new HIDAxis[0];
		public HIDHat[] hats = new HIDHat[0];
		public HIDAccelerometer[] accelerometers = new HIDAccelerometer[0];
		public HIDGyroscope[] gyroscopes = new HIDGyroscope[0];
		public HIDTouchpad[] touchpads = new HIDTouchpad[0];

		public int ButtonCount { get { return buttons.Length; } }
		public int AxisCount { get { return axes.Length; } }
		public int HatCount { get { return hats.Length; } }
		public int AccelerometerCount { get { return accelerometers.Length; } }
		public int GyroscopeCount { get { return gyroscopes.Length; } }
		public int TouchpadCount { get { return touchpads.Length; } }
		public virtual int VibrationMotorCount { get { return 0; } }

		// The driver id for a device, or -1 when no driver handles it.
		public static int FindDriverId(int vendorId, int productId) {
			return -1;
		}

		public static HIDDeviceDriver GetDriver(int driverId, InitArgs args) {
			return null;
		}

		public abstract void Update(UpdateLoopType updateLoop);
		public abstract void ParseInputReport(IntPtr report, int length, double timestamp);
		public abstract Controller.Extension CreateControllerExtension();
		public virtual void Dispose() {
		}

		public class InitArgs {
			public UpdateLoopType updateLoop;
			public DeviceConnectionType connectionType;
			public int axisMax;
			public int axisMin;
			public int hatCenteredValue;
			public int hatStep;
			public int maxInputReportSize;
			public int maxOutputReportSize;
			public Func<OutputReport, bool> writeOutputReport;
			public Func<OutputReport, bool> writeOutputReportQueued;

			public InitArgs(UpdateLoopType updateLoop, DeviceConnectionType connectionType, int axisMax, int axisMin, int hatCenteredValue, int hatStep, int maxInputReportSize, int maxOutputReportSize, Func<OutputReport, bool> writeOutputReport, Func<OutputReport, bool> writeOutputReportQueued) {
				this.updateLoop = updateLoop;
				this.connectionType = connectionType;
				this.axisMax = axisMax;
				this.axisMin = axisMin;
				this.hatCenteredValue = hatCenteredValue;
				this.hatStep = hatStep;
				this.maxInputReportSize = maxInputReportSize;
				this.maxOutputReportSize = maxOutputReportSize;
				this.writeOutputReport = writeOutputReport;
				this.writeOutputReportQueued = writeOutputReportQueued;
			}
		}
	}
}

namespace Rewired.OSX {
	// Keeps the system awake while joystick input comes in: HadInput notes input, Update each
	// frame. The stand-in only records when input was last seen.
	public class SystemSleepHelper : IDisposable {
		private bool _hadInput;
		public double lastInputTime = -1d;

		public void HadInput() {
			_hadInput = true;
		}

		public void Update() {
			if (!_hadInput) return;
			_hadInput = false;
			lastInputTime = ReInput.realTime;
		}

		public void Dispose() {
			_hadInput = false;
		}
	}
}
