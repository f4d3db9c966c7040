/*
 * Models the input elements of a HID report: a base holding report ID, usage page, usage, data
 * position and bit size, plus axis, raw and hat-switch subclasses. Each subclass keeps the latest
 * undecoded report value in RawValue and converts it in its Value getter, while Clear resets
 * RawValue to the element's resting value. Axis elements repair bad logical ranges, sign-extend
 * two's-complement data and remap to a fixed physical range; hat switches turn a position index
 * into hundredths of a degree.
 */
using Rewired.HID;
using Rewired.Utils;

internal abstract class HidElementBase {
    public readonly byte ReportId;
    public readonly ushort UsagePage;
    public readonly ushort Usage;
    public readonly int DataIndex;
    public readonly int BitSize;

    public HidElementBase(byte reportId, ushort usagePage, ushort usage, int dataIndex, int bitSize) {
        this.ReportId = reportId;
        this.UsagePage = usagePage;
        this.Usage = usage;
        this.DataIndex = dataIndex;
        this.BitSize = bitSize;
    }

    public abstract void Clear();
}

internal class HidAxisElement : HidElementBase { // Generic Element
    public readonly bool IsSigned;
    public readonly int LogicalMin;
    public readonly int LogicalMax;
    public readonly int DefaultValue;
    public readonly int PhysicalMin;
    public readonly int PhysicalMax;
    public readonly int NullValue;
    public readonly uint Units;
    public readonly uint UnitsExponent;
    public readonly int ReportIndex;
    public uint RawValue; // value

    public virtual int Value {
        get {
            int value = (int)RawValue;
            // Sign-extends two's-complement data: for 8 bits, 0xFF is 255, above the maximum
            // positive value 127, so adding the mask -256 gives -1.
            if (IsSigned && _negativeSignBit && value > _maxPositiveValue) {
                value += negativeSignBitMask;
            }
            // The resting value reads as 0; anything else is scaled, e.g. -1 over logical
            // -128..127 to physical -65535..65535 gives (127 * 131070 / 255) - 65535 = -257.
            if (value == DefaultValue) return NullValue;
            return (int)Remap((float)value, (float)LogicalMin, (float)LogicalMax, (float)PhysicalMin, (float)PhysicalMax);
        }
    }

    private int negativeSignBitMask;
    private int _maxPositiveValue;
    private bool _negativeSignBit;

    public HidAxisElement(byte reportId, ushort usagePage, ushort usage, int dataIndex, int bitSize, int logicalMin, int logicalMax, int physicalMin, int physicalMax, uint units, uint unitsExp, int reportIndex, bool isAxisButton) : base (reportId, usagePage, usage, dataIndex, bitSize) {
        this.LogicalMin = logicalMin;
        this.LogicalMax = logicalMax;
        this.Units = units;
        this.UnitsExponent = unitsExp;
        this.ReportIndex = reportIndex;

        // The element counts as signed when either logical bound is negative.
        this.IsSigned = logicalMin < 0 || logicalMax < 0;

        // An inverted or too narrow logical range is replaced with one derived from bitSize: 8
        // unsigned bits give 0..255 resting at 128, 8 signed bits give -128..127 resting at 0.
        if (logicalMin > logicalMax || (logicalMax - logicalMin) < 2) {
            if (logicalMin == 0 && logicalMax < 0 && physicalMin == 0 && physicalMax < 0) { // Non-compliant device. Device returns 0-(2^n)-1 for LogicalMin/Max instead of 2's complement values. This is remedied by setting PhysicalMin to 0 and PhysicalMax to a negative number. Reset sign flag.
                this.IsSigned = false;
            }
            if (bitSize > 1 && bitSize < 32) {
                int bitsizeval = 1 << bitSize;
                if (this.IsSigned) {
                    this.DefaultValue = 0;
                    this.LogicalMin = (bitsizeval >> 1) * -1;
                    this.LogicalMax = (bitsizeval >> 1) - 1;
                } else {
                    this.DefaultValue = bitsizeval >> 1;
                    this.LogicalMin = 0;
                    this.LogicalMax = bitsizeval - 1;
                }
            } else {
                // A bit size of 0 or 1, or 32 and above, falls back to a 16-bit range.
                if (this.IsSigned) {
                    this.DefaultValue = 0;
                    this.LogicalMin = -32768;
                    this.LogicalMax = 32767;
                } else {
                    this.DefaultValue = 32768;
                    this.LogicalMin = 0;
                    this.LogicalMax = 65535;
                }
            }
        } else {
            // A valid range rests at half its span, e.g. 0..255 gives 127.
            this.DefaultValue = (LogicalMax - LogicalMin) / 2;
        }
        this.NullValue = 0;
        // The physical range is always set to -65535..65535; the physicalMin and physicalMax
        // arguments only feed the non-compliant-device check above.
        this.PhysicalMin = -65535;
        this.PhysicalMax = 65535;

        if (this.IsSigned) {
            SetNegativeSignBit(bitSize);
            // Uses the constructor arguments, not the repaired fields, so -128..127 rests at 127 +
            // 1 - 128 = 0.
            this.DefaultValue = logicalMax + 1 + logicalMin;
        }

        // Axis buttons rest at 0 and map onto 0..65535 only.
        if (isAxisButton) {
            this.LogicalMin = 0;
            this.DefaultValue = 0;
            this.PhysicalMin = 0;
        }

        // RawValue starts at the resting value so Value reads 0 until a report arrives.
        Clear();
    }

    public override void Clear() {
        RawValue = (uint)DefaultValue;
    }

    private static float Remap(float value, float fromMin, float fromMax, float toMin, float toMax) {
        float result;
        float fromSpan = fromMax - fromMin;
        // A zero-width source range returns toMin instead of dividing by zero.
        if (!MathTools.Approximately(fromSpan, 0f)) {
            float toSpan = toMax - toMin;
            result = (value - fromMin) * toSpan / fromSpan + toMin;
        } else {
            result = toMin;
        }
        return result;
    }

    private static int Remap(int value, int fromMin, int fromMax, int toMin, int toMax) {
        long result;
        int fromSpan = fromMax - fromMin;
        if (fromSpan == 0) {
            result = toMin;
        } else {
            int toSpan = toMax - toMin;
            // The long product keeps (value - fromMin) * toSpan from overflowing int before the
            // division.
            result = ((long)(value - fromMin) * toSpan) / fromSpan + toMin;
        }
        return (int)result;
    }

    private void SetNegativeSignBit(int bitSize) {
        // Outside 1..31 bits the fields keep their defaults, so _negativeSignBit stays false and
        // Value does no sign extension.
        if (bitSize > 0 && bitSize < 32) {
            int range = 1 << bitSize;
            int half = range >> 1;
            _maxPositiveValue = half - 1;
            negativeSignBitMask = range * -1;
            _negativeSignBit = true;
        }
    }
}

/// <summary>
/// Reports RawValue unchanged, with no sign extension, resting-value check or remapping; the
/// all-zero base arguments give an unsigned 0..65535 range, so Clear sets RawValue to 32768.
/// </summary>
internal class HidRawElement : HidAxisElement {

    public override int Value {
        get {
            return (int)RawValue;
        }
    }

    public HidRawElement(HIDControllerElement.HIDInfo hidInfo) : base(0, hidInfo.usagePage, hidInfo.usage, 0, 0, 0, 0, 0, 0, 0u, 0u, 0, false) {}
}

internal class HidHatSwitchElement : HidElementBase { // Hat switch
    public readonly int LogicalMin;
    public readonly int LogicalMax;
    public readonly int DefaultValue;
    public readonly int PhysicalMin;
    public readonly int PhysicalMax;
    public readonly int NullValue;
    public readonly uint Units;
    public readonly uint UnitsExponent;
    public readonly int ReportIndex;

    private readonly int _step;

    public uint RawValue;

    public int Value { // real value
        get {
            if (RawValue < LogicalMin) return -1;
            if (RawValue > LogicalMax) return -1;
            // Each step of _step raw units is 4500, i.e. 45 degrees in hundredths: over 0..7, raw
            // 2 gives 9000.
            int r = (int)(((RawValue - LogicalMin) / _step) * 4500);
            // A full turn wraps to 0, e.g. raw 8 over 0..8 gives 36000.
            if (r >= 36000) return 0;
            return r;
        }
    }

    public HidHatSwitchElement(byte reportId, ushort usagePage, ushort usage, int dataIndex, int bitSize, int logicalMin, int logicalMax, int physicalMin, int physicalMax, uint units, uint unitsExp, int reportIndex) : base (reportId, usagePage, usage, dataIndex, bitSize) {
        this.LogicalMin = logicalMin;
        this.LogicalMax = logicalMax;
        this.Units = units;
        this.UnitsExponent = unitsExp;
        this.ReportIndex = reportIndex;
        // The resting value lies one past the logical range, below it if possible and otherwise
        // above it: 0..7 rests at 8, which Value reports as -1.
        this.DefaultValue = logicalMin - 1;
        if (this.DefaultValue < 0) this.DefaultValue = logicalMax + 1;
        this.NullValue = -1;
        int range = (logicalMax - logicalMin) + 1;
        // The range is split into eight directions, at least one unit each: 0..71 gives range 72
        // and step 9.
        _step = MathTools.Clamp(range / 8, 1, int.MaxValue);
        Clear();
    }

    public override void Clear() {
        RawValue = (uint)DefaultValue;
    }
}
