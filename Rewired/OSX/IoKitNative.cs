using System;
using System.Runtime.InteropServices;

/// <summary>
/// IOKit registry calls: service matching, iteration and object retain/release. Objects are mach
/// port names (uint).
/// </summary>
internal static class IoKitNative {
	private const string IOKITDLL = "/System/Library/Frameworks/IOKit.framework/IOKit";

	/// <summary>
	/// Returns a matching dictionary for the class; IOServiceGetMatchingServices consumes it.
	/// </summary>
	[DllImport(IOKITDLL)]
	public static extern IntPtr IOServiceMatching(string className);

	[DllImport(IOKITDLL)]
	public static extern int IOServiceGetMatchingServices(uint masterPort, IntPtr matching, out uint iterator);

	[DllImport(IOKITDLL)]
	public static extern uint IOIteratorNext(uint iterator);

	[DllImport(IOKITDLL)]
	public static extern int IOObjectRetain(uint ioObject);

	[DllImport(IOKITDLL)]
	public static extern int IOObjectRelease(uint ioObject);

	[DllImport(IOKITDLL)]
	public static extern bool IOObjectConformsTo(uint ioObject, string className);
}
