/// <summary>
/// Tracks a pair of absolute axes as one X/Y direction and turns it into a compass-style angle. The
/// constructor zeroes both axes, then opens a one-second window in unscaled time during which
/// SetAxisValue drops every value; the first call after the window ends clears the flag for good.
/// </summary>
internal class AxisAngleElement : KeyBindingBase
{
    public readonly int SecondaryKeyCode;
    private int yValue;
    private AbsoluteAxisCalibration calibrationX;
    private AbsoluteAxisCalibration calibrationY;
    private double ignoreUntilTime;
    private bool isIgnoringInitialValues;
    public int XValue
    {
        get
        {
            return rawValue;
        }
    }
    public int YValue
    {
        get
        {
            return yValue;
        }
    }
    public void GetValueStrings(out string xText, out string yText)
    {
        xText = " Value: " + rawValue + " " + calibrationX;
        yText = " Value: " + yValue + " " + calibrationY;
    }
    public int AngleCentidegrees
    {
        get
        {
            int degrees;
            // Both axes at rest give no direction, reported as -1.
            if (rawValue == 0 && yValue == 0)
            {
                return -1;
            }
            // Y is negated so negative Y points to 0 degrees and positive X to 90: x 100, y 0
            // gives 9000, while x -100, y 0 gives -90, then 270, then 27000; the int cast drops
            // fractions before scaling to centidegrees.
            degrees = (int)(System.Math.Atan2(rawValue, yValue * -1f) * 180.0 / System.Math.PI);
            if (degrees < 0)
            {
                degrees += 360;
            }
            return degrees * 100;
        }
    }
    public AxisAngleElement(int keyCodeX, int keyCodeY, AbsoluteAxisInfo absInfoX, AbsoluteAxisInfo absInfoY) : base(keyCodeX)
    {
        SecondaryKeyCode = keyCodeY;
        calibrationX = absInfoX;
        calibrationY = absInfoY;
        // These zeroing calls run before the ignore flag is set, so they are not dropped.
        double time = Rewired.ReInput.realTime;
        SetAxisValue(0, 0, time);
        SetAxisValue(0, 1, time);
        ignoreUntilTime = Rewired.ReInput.time.unscaledTime + 1.0;
        isIgnoringInitialValues = true;
    }
    public void SetAxisValue(int value, int axis, double time)
    {
        if (isIgnoringInitialValues)
        {
            if (Rewired.ReInput.time.unscaledTime > ignoreUntilTime)
            {
                isIgnoringInitialValues = false;
            }
            else
            {
                return;
            }
        }
        if (!wasActive && value != 0)
        {
            wasActive = true;
        }
        // An axis of 0 is X, and any other value is Y.
        if (axis == 0)
        {
            rawValue = value;
            return;
        }
        yValue = value;
    }
}
