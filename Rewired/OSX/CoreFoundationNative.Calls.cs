/*
 * Binds the CoreFoundation functions the HID code calls and exposes the framework's exported
 * constants through one lazily loaded handle to the same library. Callers get allocator, run-loop
 * mode and callback-table values from the properties and pass them to the creation calls.
 * CFNumbers are read back through the NumberGet helpers, which copy the value out via a scratch
 * unmanaged buffer. The library handle is shared static state: the first property read loads it,
 * and every later export lookup reuses it.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The CoreFoundation calls and constants the HID layer uses. The constants are data symbols of
/// the framework, read from the same loaded library the calls go to.
/// </summary>
internal static partial class CoreFoundationNative {
	/// <summary>
	/// An absolute framework path, used both by every DllImport and by GetExport, so calls and
	/// constant reads go to one image.
	/// </summary>
	private const string CFDLL = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

	// CFNumberType values
	public const int kCFNumberSInt32Type = 3;
	public const int kCFNumberSInt64Type = 4;
	// CFStringEncoding
	public const uint kCFStringEncodingUTF8 = 0x08000100u;

	private static IntPtr _library;

	private static IntPtr GetExport(string name) {
		// The library is loaded on the first export lookup and cached. NativeLibrary.Load throws
		// if the framework cannot be loaded, and GetExport throws if the symbol is absent, rather
		// than returning zero.
		if(_library == IntPtr.Zero) _library = NativeLibrary.Load(CFDLL, typeof(CoreFoundationNative).Assembly, null);
		return NativeLibrary.GetExport(_library, name);
	}

	/// <summary>
	/// Value of kCFAllocatorDefault.
	/// </summary>
	public static IntPtr kCFAllocatorDefault { get { return Marshal.ReadIntPtr(GetExport("kCFAllocatorDefault")); } }
	/// <summary>
	/// Value of kCFRunLoopDefaultMode.
	/// </summary>
	public static IntPtr kCFRunLoopDefaultMode { get { return Marshal.ReadIntPtr(GetExport("kCFRunLoopDefaultMode")); } }
	/// <summary>
	/// Address of kCFTypeArrayCallBacks; the callback structs are passed by address.
	/// </summary>
	public static IntPtr kCFTypeArrayCallBacks { get { return GetExport("kCFTypeArrayCallBacks"); } }
	public static IntPtr kCFTypeDictionaryKeyCallBacks { get { return GetExport("kCFTypeDictionaryKeyCallBacks"); } }
	public static IntPtr kCFTypeDictionaryValueCallBacks { get { return GetExport("kCFTypeDictionaryValueCallBacks"); } }

	[DllImport(CFDLL)]
	public static extern CFIndex CFGetTypeID(IntPtr cf);
	[DllImport(CFDLL)]
	public static extern IntPtr CFRunLoopGetCurrent();

	[DllImport(CFDLL)]
	public static extern IntPtr CFArrayCreateMutable(IntPtr allocator, CFIndex capacity, IntPtr callBacks);
	[DllImport(CFDLL)]
	public static extern CFIndex CFArrayGetTypeID();
	[DllImport(CFDLL)]
	public static extern void CFArrayAppendValue(IntPtr array, IntPtr value);
	[DllImport(CFDLL)]
	public static extern CFIndex CFArrayGetCount(IntPtr array);
	[DllImport(CFDLL)]
	public static extern IntPtr CFArrayGetValueAtIndex(IntPtr array, CFIndex index);

	[DllImport(CFDLL)]
	public static extern IntPtr CFDictionaryCreateMutable(IntPtr allocator, CFIndex capacity, IntPtr keyCallBacks, IntPtr valueCallBacks);
	[DllImport(CFDLL)]
	public static extern void CFDictionarySetValue(IntPtr dictionary, IntPtr key, IntPtr value);
	[DllImport(CFDLL)]
	public static extern IntPtr CFDictionaryGetValue(IntPtr dictionary, IntPtr key);
	[DllImport(CFDLL)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool CFDictionaryContainsKey(IntPtr dictionary, IntPtr key);

	[DllImport(CFDLL)]
	public static extern IntPtr CFNumberCreate(IntPtr allocator, CFIndex numberType, IntPtr valuePtr);
	[DllImport(CFDLL)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool CFNumberGetValue(IntPtr number, CFIndex numberType, IntPtr valuePtr);
	[DllImport(CFDLL)]
	public static extern CFIndex CFNumberGetByteSize(IntPtr number);
	[DllImport(CFDLL)]
	public static extern CFIndex CFNumberGetTypeID();
	[DllImport(CFDLL)]
	public static extern CFIndex CFBooleanGetTypeID();

	/// <summary>
	/// The text goes in as a null-terminated UTF-8 copy made for the call. The returned string
	/// belongs to the caller and is given back with CFRelease, as CfString.Dispose does.
	/// </summary>
	[DllImport(CFDLL)]
	public static extern IntPtr CFStringCreateWithCString(IntPtr allocator, [MarshalAs(UnmanagedType.LPUTF8Str)] string text, uint encoding);
	[DllImport(CFDLL)]
	public static extern CFIndex CFStringGetLength(IntPtr text);
	/// <summary>
	/// Gives a worst-case byte count, not the exact length; CfString.ToManagedString adds one to it
	/// for the terminator.
	/// </summary>
	[DllImport(CFDLL)]
	public static extern CFIndex CFStringGetMaximumSizeForEncoding(CFIndex length, uint encoding);
	[DllImport(CFDLL)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool CFStringGetCString(IntPtr text, IntPtr buffer, CFIndex bufferSize, uint encoding);
	[DllImport(CFDLL)]
	public static extern CFIndex CFStringGetTypeID();

	[DllImport(CFDLL)]
	public static extern IntPtr CFUUIDGetConstantUUIDWithBytes(IntPtr allocator, byte b0, byte b1, byte b2, byte b3, byte b4, byte b5, byte b6, byte b7, byte b8, byte b9, byte b10, byte b11, byte b12, byte b13, byte b14, byte b15);

	public static uint NumberGetUInt32(IntPtr number) {
		// Reinterprets the signed result bit for bit, so -1 comes back as 4294967295.
		return (uint)NumberGetInt32(number);
	}

	public static int NumberGetInt32(IntPtr number) {
		// Eight bytes fit either number width, and zeroing them first means any bytes the call
		// leaves unwritten read as zero.
		IntPtr buffer = Marshal.AllocHGlobal(8);
		try {
			Marshal.WriteInt64(buffer, 0L);
			// Asks CoreFoundation to convert whatever width the CFNumber stores to SInt32; only
			// the low four bytes are read back.
			CFNumberGetValue(number, kCFNumberSInt32Type, buffer);
			return Marshal.ReadInt32(buffer);
		} finally {
			Marshal.FreeHGlobal(buffer);
		}
	}

	public static long NumberGetInt64(IntPtr number) {
		IntPtr buffer = Marshal.AllocHGlobal(8);
		try {
			Marshal.WriteInt64(buffer, 0L);
			CFNumberGetValue(number, kCFNumberSInt64Type, buffer);
			return Marshal.ReadInt64(buffer);
		} finally {
			Marshal.FreeHGlobal(buffer);
		}
	}
}

/// <summary>
/// Type ids as int, for comparing with a narrowed CFGetTypeID.
/// </summary>
internal static class CoreFoundationTypes {
	public static int CFArrayGetTypeID() {
		return CoreFoundationNative.CFArrayGetTypeID();
	}
}
