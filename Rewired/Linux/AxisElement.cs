/// <summary>
/// Holds one axis whose value is absolute with a calibrated range, relative with optional
/// calibration, or raw, and normalizes it on read. The factory methods pick the private constructor
/// and set the relative flag; SetRawValue and AddValue store each value with its timestamp, which
/// NormalizedValue uses to time out relative input.
/// </summary>
internal class AxisElement : KeyBindingBase
{
    public readonly AbsoluteAxisCalibration Calibration;
    private readonly AxisCalibration relativeCalibration;
    private bool isRelative;
    private double lastValueTime;
    public bool IsRelative
    {
        get
        {
            return isRelative;
        }
        set
        {
            isRelative = value;
        }
    }
    public float NormalizedValue
    {
        get
        {
            if (Calibration.HasRange)
            {
                // The calibrated center reads as exactly 0 rather than whatever the rescale from
                // Min..Max to -1..1 would give for it.
                if (rawValue == Calibration.Zero)
                {
                    return 0f;
                }
                return Rewired.Utils.MathTools.ValueInNewRange(rawValue, Calibration.Min, Calibration.Max, -1f, 1f);
            }
            if (isRelative)
            {
                // A relative axis with a positive timeout and no value for longer than that falls
                // back to the calibration's Zero; the getter writes this into rawValue itself.
                if (relativeCalibration != null && relativeCalibration.Timeout > 0f && Rewired.ReInput.realTime > lastValueTime + relativeCalibration.Timeout)
                {
                    rawValue = (relativeCalibration == null) ? 0 : relativeCalibration.Zero;
                }
                if (relativeCalibration != null)
                {
                    return Rewired.Utils.MathTools.ValueInNewRange(rawValue, relativeCalibration.Minimum, relativeCalibration.Maximum, -1f, 1f);
                }
                // Without calibration the raw count is returned unscaled.
                return rawValue;
            }
            else
            {
                return rawValue;
            }
        }
    }
    private AxisElement(int keyCode, AxisCalibration relInfo = null) : base(keyCode)
    {
        Calibration = AbsoluteAxisCalibration.CreateEmpty();
        relativeCalibration = relInfo;
        SetRawValue(0, Rewired.ReInput.realTime);
    }
    private AxisElement(int keyCode, AbsoluteAxisInfo absInfo) : base(keyCode)
    {
        Calibration = absInfo;
        SetRawValue(absInfo.Value, Rewired.ReInput.realTime);
    }
    public void SetRawValue(int value, double time)
    {
        rawValue = value;
        lastValueTime = time;
        // wasActive latches once any non-zero value arrives and is never cleared here.
        if (!wasActive && value != 0)
        {
            wasActive = true;
        }
    }
    public void AddValue(int delta, double time)
    {
        // Relative motion accumulates onto the current value and refreshes its timestamp.
        SetRawValue(rawValue + delta, time);
    }
    public static AxisElement CreateUncalibrated(int keyCode)
    {
        // The cast picks the AxisCalibration constructor, since a bare null would match both
        // overloads.
        return new AxisElement(keyCode, (AxisCalibration)null);
    }
    public static AxisElement CreateRelative(int keyCode, AxisCalibration calibration)
    {
        AxisElement element = new AxisElement(keyCode, calibration);
        element.isRelative = true;
        return element;
    }
    public static AxisElement CreateAbsolute(int keyCode, AbsoluteAxisInfo absInfo)
    {
        return new AxisElement(keyCode, absInfo);
    }
}
