internal sealed partial class AxisNamedDevice {
    /// <summary>
    /// The HID usage name of the driver's axis, e.g. "X" or "Rz"; empty for an out-of-range index.
    /// </summary>
    public string GetAxisName(int index) {
        if (index < 0 || index >= axisCount || axes[index] == null) return string.Empty;
        return HidUsageNames.Instance.GetUsageName(axes[index].UsagePage, axes[index].Usage);
    }
}
