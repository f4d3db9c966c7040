/// <summary>
/// Sorts HID usages into axes, hats and buttons.
/// </summary>
internal static class HidUsageFilter {
	private const ushort PageGenericDesktop = 0x01;
	private const ushort PageSimulation = 0x02;
	private const ushort PageButton = 0x09;

	/// <summary>
	/// Pages whose elements go into sticks; everything else can only be a button.
	/// </summary>
	public static bool IsSupportedUsagePage(ushort usagePage) {
		return usagePage == PageGenericDesktop || usagePage == PageSimulation;
	}

	/// <summary>
	/// Hat switch, Generic Desktop 0x39.
	/// </summary>
	public static bool IsPov(ushort usagePage, ushort usage) {
		return usagePage == PageGenericDesktop && usage == 0x39;
	}

	public static bool IsButtonUsage(ushort usagePage, ushort usage) {
		return usagePage == PageButton;
	}

	/// <summary>
	/// Axes whose range is fixed up when the device reports a degenerate one: X to Wheel
	/// (0x30-0x38) and the simulation controls (accelerator, brake, steering...).
	/// </summary>
	public static bool IsExplicitRangeUsage(ushort usagePage, ushort usage) {
		if(usagePage == PageGenericDesktop) return usage >= 0x30 && usage <= 0x38;
		if(usagePage == PageSimulation) return usage >= 0xBA && usage <= 0xC8;
		return false;
	}

	/// <summary>
	/// Multi-bit buttons carry a pressure.
	/// </summary>
	public static bool IsSpecialRangeUsage(ushort usagePage, ushort usage) {
		return usagePage == PageButton;
	}

	/// <summary>
	/// True for axes that rest at zero and only go one way (pressure buttons, accelerator, brake).
	/// </summary>
	public static bool GetCalibration(ushort usagePage, ushort usage) {
		if(usagePage == PageButton) return true;
		return usagePage == PageSimulation && (usage == 0xC4 || usage == 0xC5);
	}

	public static class GenericDesktop {
		/// <summary>
		/// Joystick (4), Game Pad (5) and Multi-axis Controller (8).
		/// </summary>
		public static bool IsJoystick(ushort usage) {
			return usage == 0x04 || usage == 0x05 || usage == 0x08;
		}
	}
}
