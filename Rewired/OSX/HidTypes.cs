/// <summary>
/// IOHIDReportType, IOHIDElementType and the device matching keys.
/// </summary>
internal static class HidTypes {
	public enum ReportKind : int {
		Input = 0,
		Output = 1,
		Feature = 2,
	}

	public enum ElementType : int {
		InputMisc = 1,
		InputButton = 2,
		InputAxis = 3,
		InputScanCodes = 4,
		Output = 129,
		Feature = 257,
		Collection = 513,
	}

	/// <summary>
	/// Created once when the class initializes and held in static fields;
	/// JoystickManager.SetMatchingNumber passes their handles as keys of the IOKit matching
	/// dictionary.
	/// </summary>
	public static readonly CfString DeviceUsagePageKey = new CfString("DeviceUsagePage");
	public static readonly CfString DeviceUsageKey = new CfString("DeviceUsage");
}
