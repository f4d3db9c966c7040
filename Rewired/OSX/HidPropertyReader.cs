using System;
using System.Collections.Generic;

/// <summary>
/// Reads device and element properties into dictionaries keyed by the IOKit property names.
/// Strings come back as string, device numbers as long, element numbers as uint (Min and Max as
/// long), flags as bool, and each element's children under "Elements".
/// </summary>
internal static class HidPropertyReader {
	private static readonly string[] DeviceStringKeys = { "Product", "Manufacturer", "SerialNumber", "Transport" };
	private static readonly string[] DeviceNumberKeys = { "VendorID", "ProductID", "LocationID", "VersionNumber", "PrimaryUsagePage", "PrimaryUsage", "MaxInputReportSize", "MaxOutputReportSize" };

	/// <summary>
	/// Properties the device does not have are left out.
	/// </summary>
	public static void ReadDeviceProperties(IntPtr device, Dictionary<string, object> properties) {
		for(int i = 0; i < DeviceStringKeys.Length; i++) {
			IntPtr value = GetDeviceProperty(device, DeviceStringKeys[i]);
			if(value != IntPtr.Zero) properties[DeviceStringKeys[i]] = CoreFoundationValues.StringValue(value);
		}
		for(int i = 0; i < DeviceNumberKeys.Length; i++) {
			IntPtr value = GetDeviceProperty(device, DeviceNumberKeys[i]);
			if(value != IntPtr.Zero) properties[DeviceNumberKeys[i]] = CoreFoundationValues.NumberAsInt64(value);
		}
	}

	/// <summary>
	/// With topLevelOnly, elements that have a parent are skipped; they are read as children of
	/// their parent instead.
	/// </summary>
	public static List<object> ReadElementProperties(IntPtr[] elements, bool topLevelOnly) {
		if(elements == null) return null;
		List<object> list = new List<object>();
		for(int i = 0; i < elements.Length; i++) {
			IntPtr element = elements[i];
			if(element == IntPtr.Zero) continue;
			if(topLevelOnly && IOHidNative.IOHIDElementGetParent(element) != IntPtr.Zero) continue;
			list.Add(ReadElement(element));
		}
		return list;
	}

	private static Dictionary<string, object> ReadElement(IntPtr element) {
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["ElementCookie"] = (uint)IOHidNative.GetElementCookie(element);
		properties["UsagePage"] = IOHidNative.IOHIDElementGetUsagePage(element);
		properties["Usage"] = IOHidNative.IOHIDElementGetUsage(element);
		properties["ReportSize"] = IOHidNative.IOHIDElementGetReportSize(element);
		properties["Min"] = (long)IOHidNative.IOHIDElementGetLogicalMin(element);
		properties["Max"] = (long)IOHidNative.IOHIDElementGetLogicalMax(element);
		properties["Name"] = CoreFoundationValues.StringValue(IOHidNative.IOHIDElementGetName(element));
		properties["IsArray"] = IOHidNative.IOHIDElementIsArray(element);
		properties["IsRelative"] = IOHidNative.IOHIDElementIsRelative(element);
		properties["IsWrapping"] = IOHidNative.IOHIDElementIsWrapping(element);
		properties["HasPreferredState"] = IOHidNative.IOHIDElementHasPreferredState(element);
		properties["HasNullState"] = IOHidNative.IOHIDElementHasNullState(element);
		properties[HidElement.ElementRefKey] = element;
		IntPtr[] children = CoreFoundationValues.ToHandleArray(IOHidNative.IOHIDElementGetChildren(element));
		if(children != null && children.Length > 0) properties["Elements"] = ReadElementProperties(children, false);
		return properties;
	}

	private static IntPtr GetDeviceProperty(IntPtr device, string key) {
		using(CfString cfKey = new CfString(key)) {
			return IOHidNative.IOHIDDeviceGetProperty(device, cfKey.reference);
		}
	}
}
