/*
 * Declares the CoreFoundation reference-counting calls: CFRetain adds a reference to a
 * CoreFoundation object and CFRelease drops one.
 */
using System;
using System.Runtime.InteropServices;

internal static partial class CoreFoundationNative
{
    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
    internal static extern void CFRelease(IntPtr cf);
    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
    internal static extern IntPtr CFRetain(IntPtr cf);
}
