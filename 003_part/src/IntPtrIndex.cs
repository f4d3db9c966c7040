using System;

/// <summary>
/// Wraps a pointer-sized index so it converts to int or long implicitly.
/// </summary>
internal struct IntPtrIndex
{
    private IntPtr _value;

    /// <summary>
    /// ToInt32 throws on a 64-bit value outside int range, e.g. 2^31; AsLong never does.
    /// </summary>
    public int AsInt => _value.ToInt32();

    public long AsLong => _value.ToInt64();

    private IntPtrIndex(IntPtr value)
    {
        _value = value;
    }

    public static implicit operator int(IntPtrIndex index)
    {
        return index._value.ToInt32();
    }

    public static implicit operator IntPtrIndex(int value)
    {
        return new IntPtrIndex(new IntPtr(value));
    }

    public static implicit operator long(IntPtrIndex index)
    {
        return index._value.ToInt64();
    }

    public override bool Equals(object obj)
    {
        IntPtrIndex other;
        if (obj == null)
        {
            return false;
        }
        if (!(obj is IntPtrIndex))
        {
            return false;
        }
        other = (IntPtrIndex)obj;
        // Equality compares only the wrapped pointer value.
        return _value == other._value;
    }

    public bool EqualsValue(IntPtrIndex other)
    {
        return _value == other._value;
    }

    public override int GetHashCode()
    {
        return _value.GetHashCode();
    }
}
