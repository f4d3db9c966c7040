/*
 * Holds a pointer-sized signed value so a native callback can pass a CFIndex that managed code
 * reads as int or long. Only int converts into it, and equality compares the stored pointers.
 */
using System;

/// <summary>
/// CoreFoundation's CFIndex: wraps a pointer-sized index so it converts to int or long implicitly.
/// </summary>
internal struct CFIndex
{
    private IntPtr _value;

    public int AsInt => _value.ToInt32();

    public long AsLong => _value.ToInt64();

    private CFIndex(IntPtr value)
    {
        _value = value;
    }

    public static implicit operator int(CFIndex index)
    {
        // In a 64-bit process ToInt32 throws OverflowException when the value lies outside the int
        // range, so use the long conversion for large values.
        return index._value.ToInt32();
    }

    public static implicit operator CFIndex(int value)
    {
        return new CFIndex(new IntPtr(value));
    }

    public static implicit operator long(CFIndex index)
    {
        return index._value.ToInt64();
    }

    public override bool Equals(object obj)
    {
        CFIndex other;
        if (obj == null)
        {
            return false;
        }
        if (!(obj is CFIndex))
        {
            return false;
        }
        other = (CFIndex)obj;
        return _value == other._value;
    }

    public bool EqualsValue(CFIndex other)
    {
        return _value == other._value;
    }

    public override int GetHashCode()
    {
        return _value.GetHashCode();
    }
}
