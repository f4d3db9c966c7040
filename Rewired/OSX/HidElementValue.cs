/*
 * Holds a native HID value reference, caches its element's cookie on Attach and releases the
 * reference through CFRelease. Native failures yield 0 or IntPtr.Zero instead of exceptions.
 */
using System;

internal struct HidElementValue
{
	private IntPtr valueRef;
	private uint cookie;

	public void Attach(IntPtr value)
	{
		valueRef = value;
		cookie = 0u;
		if (valueRef == IntPtr.Zero)
		{
			return;
		}
		IntPtr element = ElementRef;
		if (element != IntPtr.Zero)
		{
			try
			{
				cookie = IOHidNative.GetElementCookie(element);
			}
			catch
			{
			}
		}
	}

	public void Release()
	{
		if (valueRef != IntPtr.Zero)
		{
			try
			{
				CoreFoundationNative.CFRelease(valueRef);
			}
			catch
			{
			}
			// Clearing the pointer makes a second Release on this copy do nothing.
			valueRef = IntPtr.Zero;
		}
	}

	public uint Cookie
	{
		get { return cookie; }
	}

	public int IntegerValue
	{
		get
		{
			try
			{
				return (int)IOHidNative.IOHIDValueGetIntegerValue(valueRef);
			}
			catch { return 0; }
		}
	}

	public IntPtr ElementRef
	{
		get
		{
			try { return IOHidNative.IOHIDValueGetElement(valueRef); } catch { return IntPtr.Zero; }
		}
	}
}
