using System;
using System.Runtime.InteropServices;

/// <summary>
/// An owned CFString made from a managed string; the handle and the text are kept together as a
/// HandleName. Dispose releases the native string.
/// </summary>
internal sealed class CfString : IDisposable {
	private HandleName _handleName;

	public CfString(string text) {
		_handleName = new HandleName(CoreFoundationNative.CFStringCreateWithCString(CoreFoundationNative.kCFAllocatorDefault, text, CoreFoundationNative.kCFStringEncodingUTF8), text);
	}

	~CfString() {
		Dispose();
	}

	public IntPtr reference { get { return _handleName; } }

	public string Text { get { return _handleName; } }

	public static explicit operator nint(CfString s) {
		return s.reference;
	}

	public void Dispose() {
		IntPtr handle = _handleName;
		_handleName = new HandleName(IntPtr.Zero, _handleName);
		if(handle != IntPtr.Zero) CoreFoundationNative.CFRelease(handle);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Copies a CFString's text out as UTF-8; a zero handle gives null.
	/// </summary>
	public static string ToManagedString(IntPtr cfString) {
		if(cfString == IntPtr.Zero) return null;
		long size = (long)CoreFoundationNative.CFStringGetMaximumSizeForEncoding(CoreFoundationNative.CFStringGetLength(cfString), CoreFoundationNative.kCFStringEncodingUTF8) + 1;
		IntPtr buffer = Marshal.AllocHGlobal((int)size);
		try {
			if(!CoreFoundationNative.CFStringGetCString(cfString, buffer, (int)size, CoreFoundationNative.kCFStringEncodingUTF8)) return null;
			return Marshal.PtrToStringUTF8(buffer);
		} finally {
			Marshal.FreeHGlobal(buffer);
		}
	}

	public static int GetTypeID() {
		return CoreFoundationNative.CFStringGetTypeID();
	}
}
