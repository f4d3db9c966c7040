/*
 * Pairs a native handle with a string name, and implicit conversions let one value pass where a
 * pointer or a string is expected.
 */
using System;

internal struct HandleName
{
    private IntPtr _handle;

    private string _name;

    public IntPtr Handle => _handle;

    public string Name => _name;

    public HandleName(IntPtr handle, string csString)
    {
        _handle = handle;
        _name = csString;
    }

    public static implicit operator IntPtr(HandleName obj)
    {
        return obj._handle;
    }

    public static implicit operator string(HandleName obj)
    {
        return obj._name;
    }
}
