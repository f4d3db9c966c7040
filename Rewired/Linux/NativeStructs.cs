using System;
using System.Runtime.InteropServices;
using System.Text;
using Rewired.Utils.Classes.Data;

#region Native plug-in

// Native plug-in structs and definitions

internal class AxisCalibration {
    public int Zero;
    public float Timeout;
    /// <summary>
    /// Minimum and Maximum both start at Int32.MinValue, so an unset calibration has a zero-width
    /// range that users of it must handle.
    /// </summary>
    public int Minimum = Int32.MinValue;
    public int Maximum = Int32.MinValue;

    public AxisCalibration() { }

    public AxisCalibration(int minimum, int maximum, int zero, float timeout) {
        Minimum = minimum;
        Maximum = maximum;
        Zero = zero;
        Timeout = timeout;
    }
}

internal class AbsoluteAxisInfo {

    /// <summary>
    /// Six 4-byte ints; the offsets in ReadFromNative must stay in this field order and add up to
    /// this size.
    /// </summary>
    public const int Size = 24;

    public int Value;
    public int Minimum;
    public int Maximum;
    public int Fuzz;
    public int Flat;
    public int Resolution;

    public AbsoluteAxisInfo() { }

    public AbsoluteAxisInfo(int value, int minimum, int maximum, int fuzz, int flat, int resolution) {
        this.Value = value;
        this.Minimum = minimum;
        this.Maximum = maximum;
        this.Fuzz = fuzz;
        this.Flat = flat;
        this.Resolution = resolution;
    }

    public AbsoluteAxisInfo(IntPtr ptr) {
        ReadFromNative(ptr);
    }

    public void ReadFromNative(IntPtr ptr) {
        this.Value = Marshal.ReadInt32(ptr);
        this.Minimum = Marshal.ReadInt32(ptr, 4);
        this.Maximum = Marshal.ReadInt32(ptr, 8);
        this.Fuzz = Marshal.ReadInt32(ptr, 12);
        this.Flat = Marshal.ReadInt32(ptr, 16);
        this.Resolution = Marshal.ReadInt32(ptr, 20);
    }

    public static AbsoluteAxisInfo FromNative(IntPtr ptr) {
        return new AbsoluteAxisInfo(ptr);
    }

    /// <summary>
    /// Copies the six fields into a new managed object, so it keeps no link to the source struct.
    /// </summary>
    public static implicit operator AbsoluteAxisInfo(NativeInputDefs.input_absinfo absInfo) {
        return new AbsoluteAxisInfo(
            absInfo.Value,
            absInfo.Minimum,
            absInfo.Maximum,
            absInfo.Fuzz,
            absInfo.Flat,
            absInfo.Resolution
        );
    }
}

internal class AbsInfoBuffer {
    private AbsoluteAxisInfo _absInfo;
    private IntPtr _pointer;

    public AbsoluteAxisInfo AbsInfo {
        get { return _absInfo; }
    }

    public IntPtr Pointer {
        get { return _pointer; }
    }

    public int Value {
        get { return _absInfo.Value; }
    }

    public int Minimum {
        get { return _absInfo.Minimum; }
    }

    public int Maximum {
        get { return _absInfo.Maximum; }
    }

    public int Flat {
        get { return _absInfo.Flat; }
    }

    public int Fuzz {
        get { return _absInfo.Fuzz; }
    }

    public int Resolution {
        get { return _absInfo.Resolution; }
    }

    public AbsInfoBuffer() {
        // AllocHGlobal does not zero memory, so reading through Refresh before native code has
        // filled the block returns arbitrary values.
        _pointer = Marshal.AllocHGlobal(AbsoluteAxisInfo.Size);
        _absInfo = new AbsoluteAxisInfo();
    }

    /// <summary>
    /// The block is released only by the finalizer, so native code must not keep this pointer
    /// beyond the lifetime of the managed object.
    /// </summary>
    ~AbsInfoBuffer() {
        if (_pointer != IntPtr.Zero) {
            Marshal.FreeHGlobal(_pointer);
        }
    }

    /// <summary>
    /// Copies the native block into the managed fields; the properties go stale until this is
    /// called again after each native write.
    /// </summary>
    public void Refresh() {
        _absInfo.ReadFromNative(_pointer);
    }

    public static implicit operator IntPtr(AbsInfoBuffer obj) {
        // A null buffer converts to a null pointer rather than throwing.
        if (obj == null) return IntPtr.Zero;
        return obj.Pointer;
    }

    public static implicit operator AbsoluteAxisInfo(AbsInfoBuffer obj) {
        if (obj == null) return null;
        // This returns the shared instance, not a copy, so any later Refresh changes values the
        // caller already holds.
        return obj._absInfo;
    }
}

internal struct DeviceMatchRule {

    public string Node;

    public string SubSystem;

    public string DevType;

    public string Action;

    public DeviceMatchRule(string node, string subSystem, string devType, string action) {
        this.Node = node;
        this.SubSystem = subSystem;
        this.DevType = devType;
        this.Action = action;
    }
}

internal class ff_effect : NativeBuffer {

    /// <summary>
    /// Each field is 2 bytes wide, so the offsets run 0, 2, 4 and so on up to 14; PaddingOffset has
    /// no property here and serves as the base for the rumble fields.
    /// </summary>
    public const int TypeOffset = 0; // ushort
    public const int IdOffset = TypeOffset + 2; // short
    public const int DirectionOffset = IdOffset + 2; // ushort
    public const int TriggerButtonOffset = DirectionOffset + 2; // ushort
    public const int TriggerIntervalOffset = TriggerButtonOffset + 2; // ushort
    public const int ReplayLengthOffset = TriggerIntervalOffset + 2; // ushort
    public const int ReplayDelayOffset = ReplayLengthOffset + 2; // ushort
    public const int PaddingOffset = ReplayDelayOffset + 2;

    public ushort Type {
        get { return ReadUShort(TypeOffset); }
        set { this.Write(value, TypeOffset); }
    }

    public short Id {
        get { return ReadShort(IdOffset); }
        set { this.Write(value, IdOffset); }
    }

    public ushort Direction {
        get { return ReadUShort(DirectionOffset); }
        set { this.Write(value, DirectionOffset); }
    }

    public ushort TriggerButton {
        get { return ReadUShort(TriggerButtonOffset); }
        set { this.Write(value, TriggerButtonOffset); }
    }

    public ushort TriggerInterval {
        get { return ReadUShort(TriggerIntervalOffset); }
        set { this.Write(value, TriggerIntervalOffset); }
    }

    public ushort ReplayLength {
        get { return ReadUShort(ReplayLengthOffset); }
        set { this.Write(value, ReplayLengthOffset); }
    }

    public ushort ReplayDelay {
        get { return ReadUShort(ReplayDelayOffset); }
        set { this.Write(value, ReplayDelayOffset); }
    }

    public ff_effect() : base(NativeInputDefs.StructSizes.Size) {

    }
}

internal class FfRumbleEffect : ff_effect {
    /// <summary>
    /// These continue the layout at 16 and 18, so the buffer size passed to the base must be large
    /// enough to hold them.
    /// </summary>
    public const int StrongMagnitudeOffset = PaddingOffset + 2; // ushort
    public const int WeakMagnitudeOffset = StrongMagnitudeOffset + 2; // ushort

    public ushort WeakMagnitude {
        get { return ReadUShort(WeakMagnitudeOffset); }
        set { this.Write(value, WeakMagnitudeOffset); }
    }

    public ushort StrongMagnitude {
        get { return ReadUShort(StrongMagnitudeOffset); }
        set { this.Write(value, StrongMagnitudeOffset); }
    }

    public FfRumbleEffect() : base() {
        // The header words are set on construction, so every rumble effect starts with these
        // values before SetMagnitudes runs.
        Type = 80;
        Id = -1;
    }

    /// <summary>
    /// WeakMagnitude is written before StrongMagnitude; the two arguments are also taken in that
    /// order, not in offset order.
    /// </summary>
    public void SetMagnitudes(ushort weakMagnitude, ushort strongMagnitude) {
        this.WeakMagnitude = weakMagnitude;
        this.StrongMagnitude = strongMagnitude;
    }
}

internal class ControllerState {
    public int MaxEffects;
    public bool FfSine;
    public bool FfConstant;
    public bool FfSquare;
    public bool FfTriangle;
    public bool FfSawUp;
    public bool FfSawDown;
    public bool FfRamp;
    public bool FfSpring;
    public bool FfFriction;
    public bool FfDamper;
    public bool FfInertia;
    public bool FfCustom;
    public bool FfGain;
    public bool FfAutocenter;
    public bool FfRumble;
}

// Reads a null-terminated UTF-8 string from native memory on demand.
internal struct NativeUtf8String {

    // initial buffer size used for parsing strings into managed context
    private const int InitialBufferSize = 255;
    // buffer grow rate if buffer size has been exceeded
    private const int BufferGrowStep = 100;

    // buffer used for bulk copies from native memory
    private static byte[] s_buffer;

    // lock object for buffer
    private static object s_lock;

    // pointer to memory region we read from
    private unsafe void* _pointer;

    static NativeUtf8String() {
        s_lock = new object();
        s_buffer = new byte[InitialBufferSize];
    }

    // pointer constructor
    public unsafe NativeUtf8String(void* ptr) {
        this._pointer = ptr;
    }

    // implicit pointer constructor
    public static unsafe implicit operator NativeUtf8String(void* ptr) {
        return new NativeUtf8String(ptr);
    }

    // implicit string cast operator
    public static implicit operator string(NativeUtf8String value) {
        return value.ToString();
    }

    // lazy convert when accessing this struct as a string
    public override unsafe string ToString() {
        // A default-constructed struct has a null pointer and converts to an empty string rather
        // than throwing.
        if (_pointer == null) return string.Empty;
        return PtrToString(_pointer);
    }

    private static unsafe string PtrToString(void* c) {
        if (c == null) return string.Empty;
        // read until end-of-string char
        byte* cPtr = (byte*)c;
        int length = 0;
        // The scan has no upper bound, so the pointer must reference a zero-terminated byte
        // sequence or the loop reads past the allocation.
        while (true) {
            if (cPtr[length] == 0)
                break;
            length++;
        }
        // check if there is a string to convert at all
        if (length == 0)
            return string.Empty;
        // The static buffer is shared by every instance, so both the copy and the decode stay
        // inside the lock; decoding after release could read bytes another thread has already
        // overwritten.
        lock (s_lock) {
            // create more buffer size if needed
            if (s_buffer.Length < (length)) GrowBuffer(length);
            // bulk-copy these bytes
            Marshal.Copy((IntPtr)c, s_buffer, 0, length);
            // convert and return
            return Encoding.UTF8.GetString(s_buffer, 0, length);
        }
    }

    // grow buffer to fit size
    private static void GrowBuffer(int length) {
        int newSize = s_buffer.Length;
        // The buffer grows in fixed steps from its current size, e.g. a 300-byte string with a
        // 255-byte buffer gives 355. It never shrinks, so one long string keeps the larger array
        // for the process lifetime.
        while (newSize < length) {
            newSize += BufferGrowStep;
        }
        // The old contents are dropped; this is harmless only because the copy that follows
        // rewrites the whole range in use.
        s_buffer = new byte[newSize];
    }
}

#endregion
