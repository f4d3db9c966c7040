/// <summary>
/// Describes one absolute axis's reported range, fuzz, flat and resolution, and derives Zero, the
/// raw value treated as the axis's center. Instances come from Create, from CreateEmpty with
/// HasRange false and every number zero, or by implicit conversion from an AbsoluteAxisInfo, which
/// maps null to null.
/// </summary>
internal class AbsoluteAxisCalibration
{
    public readonly bool HasRange;
    public readonly int Min;
    public readonly int Max;
    public int Fuzz;
    public int Flat;
    public readonly int Resolution;
    public readonly int Zero;
    public static AbsoluteAxisCalibration Create(int min, int max, int fuzz, int flat, int resolution)
    {
        return new AbsoluteAxisCalibration(min, max, fuzz, flat, resolution);
    }
    public static AbsoluteAxisCalibration CreateEmpty()
    {
        return new AbsoluteAxisCalibration();
    }
    private AbsoluteAxisCalibration()
    {
        HasRange = default(bool);
    }
    private AbsoluteAxisCalibration(int min, int max, int fuzz, int flat, int resolution)
    {
        HasRange = true;
        Min = min;
        Max = max;
        Fuzz = fuzz;
        Flat = flat;
        Resolution = resolution;
        // An empty or inverted range is replaced by -32768..32767 only to compute Zero; Min and
        // Max already keep the values passed in.
        if (min >= max)
        {
            min = -32768;
            max = 32767;
        }
        // A range spanning zero centers at max + 1 + min, so -32768..32767 gives 0 and -100..200
        // gives 101.
        if (min < 0 && max > 0)
        {
            Zero = max + 1 + min;
            return;
        }
        // A non-negative range centers at half of max + 1, so 0..255 gives 128.
        if (min < max && max > 0)
        {
            Zero = max + 1 >> 1;
            return;
        }
        // Only ranges whose max is at or below zero reach here.
        Zero = 0;
    }
    public override string ToString()
    {
        if (HasRange)
        {
            return string.Concat(new object[]
            {
                "isAbsolute: ",
                HasRange,
                " Min: ",
                Min,
                " Max: ",
                Max,
                " Zero: ",
                Zero,
                " Fuzz: ",
                Fuzz,
                " Flat: ",
                Flat,
                " Res: ",
                Resolution
            });
        }
        return "isAbsolute: " + HasRange;
    }
    public static implicit operator AbsoluteAxisCalibration(AbsoluteAxisInfo source)
    {
        if (source == null)
        {
            return null;
        }
        return AbsoluteAxisCalibration.Create(source.Minimum, source.Maximum, source.Fuzz, source.Flat, source.Resolution);
    }
}
