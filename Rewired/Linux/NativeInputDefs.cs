using System;
using System.Runtime.InteropServices;
using Rewired.Utils.Classes.Data;

/// <summary>
/// evdev ioctl requests and structs (linux/input.h). A request is _IOC(dir, 'E', nr, size).
/// </summary>
internal static class NativeInputDefs {

    private const uint IocWrite = 1;
    private const uint IocRead = 2;

    private static uint Request(uint direction, int number, int size) {
        return (direction << 30) | ((uint)size << 16) | ((uint)'E' << 8) | (uint)number;
    }

    /// <summary>
    /// EVIOCGBIT(ev, len): the event codes of one event type, len bytes.
    /// </summary>
    public static uint GetBitsRequest(int eventType, int length) {
        return Request(IocRead, 0x20 + eventType, length);
    }

    /// <summary>
    /// EVIOCGBIT for a bit array of bitCount bits.
    /// </summary>
    public static uint EvIocGBit(int eventType, int bitCount) {
        return GetBitsRequest(eventType, bitCount / 8);
    }

    /// <summary>
    /// EVIOCGABS(abs): a struct input_absinfo.
    /// </summary>
    public static uint GetAbsInfoRequest(int axisCode) {
        return Request(IocRead, 0x40 + axisCode, AbsoluteAxisInfo.Size);
    }

    /// <summary>
    /// EVIOCGKEY(len): the pressed state of every key, len bytes.
    /// </summary>
    public static uint GetKeyStateRequest(int length) {
        return Request(IocRead, 0x18, length);
    }

    /// <summary>
    /// EVIOCGEFFECTS: how many effects the device can hold at once.
    /// </summary>
    public static uint EvIocGEffects() {
        return Request(IocRead, 0x84, sizeof(int));
    }

    /// <summary>
    /// EVIOCSFF: uploads a struct ff_effect; the kernel writes the effect id back into it.
    /// </summary>
    public static uint GetUploadEffectRequest() {
        return Request(IocWrite, 0x80, StructSizes.Size);
    }

    /// <summary>
    /// struct input_event: a timeval, then type, code and value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct input_event {
        public IntPtr Seconds;
        public IntPtr Microseconds;
        public ushort Type;
        public ushort Code;
        public int Value;
    }

    /// <summary>
    /// struct input_absinfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct input_absinfo {
        public int Value;
        public int Minimum;
        public int Maximum;
        public int Fuzz;
        public int Flat;
        public int Resolution;
    }

    /// <summary>
    /// sizeof(struct ff_effect): its union holds a pointer, so it is 48 bytes on 64-bit and 44 on
    /// 32-bit.
    /// </summary>
    public static class StructSizes {
        public static readonly int Size = IntPtr.Size == 8 ? 48 : 44;
    }
}

/// <summary>
/// Offsets into struct input_event.
/// </summary>
internal static class InputEventLayout {

    public static class Offsets {
        public static readonly int Type = (int)Marshal.OffsetOf(typeof(NativeInputDefs.input_event), "Type");
    }
}

/// <summary>
/// Bit arrays as the kernel fills them: arrays of native longs.
/// </summary>
internal static class HidNativeMath {

    public static readonly int BytesPerLong = IntPtr.Size;
    public static readonly int BitsPerLong = IntPtr.Size * 8;

    /// <summary>
    /// Longs needed to hold bits 0 to highestBit.
    /// </summary>
    public static int LongsForBits(int highestBit) {
        return highestBit / BitsPerLong + 1;
    }

    public static bool IsBitSet(int bit, IntPtr bits) {
        long word = (long)Marshal.ReadIntPtr(bits, (bit / BitsPerLong) * BytesPerLong);
        return ((word >> (bit % BitsPerLong)) & 1) != 0;
    }

    /// <summary>
    /// A bit beyond the end of the buffer reads as clear.
    /// </summary>
    public static bool TestBit(int bit, NativeBuffer buffer) {
        if (bit < 0 || (bit / BitsPerLong + 1) * BytesPerLong > buffer.Length) return false;
        return IsBitSet(bit, (IntPtr)buffer);
    }
}

internal static class SystemInfo {

    public static bool is64Bit {
        get { return IntPtr.Size == 8; }
    }
}
