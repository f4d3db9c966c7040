internal sealed partial class JoystickManager {
    /// <summary>
    /// Finds the HID devices that carry the usage (for example page 1, usage 5 for game pads) and
    /// returns one HidDevice per matching collection.
    /// </summary>
    private System.Collections.Generic.List<HidDevice> GetDevices(uint usagePage, uint usage, bool skipWithoutLocation) {
        System.IntPtr matching = IoKitNative.IOServiceMatching("IOHIDDevice");
        if (matching == System.IntPtr.Zero) {
            return new System.Collections.Generic.List<HidDevice>();
        }
        SetMatchingNumber(matching, HidTypes.DeviceUsagePageKey, usagePage);
        SetMatchingNumber(matching, HidTypes.DeviceUsageKey, usage);
        // IOServiceGetMatchingServices consumes the dictionary, so it is not released here.
        return GetMatchingDevices(matching, usagePage, usage, skipWithoutLocation);
    }
    private static unsafe void SetMatchingNumber(System.IntPtr dictionary, CfString key, uint value) {
        int number = (int)value;
        // Type 9 is kCFNumberIntType; the dictionary keeps its own reference to the number.
        System.IntPtr numberRef = CoreFoundationNative.CFNumberCreate(CoreFoundationNative.kCFAllocatorDefault, 9, (System.IntPtr)(&number));
        if (numberRef == System.IntPtr.Zero) {
            return;
        }
        CoreFoundationNative.CFDictionarySetValue(dictionary, (System.IntPtr)key, numberRef);
        CoreFoundationNative.CFRelease(numberRef);
    }
}
