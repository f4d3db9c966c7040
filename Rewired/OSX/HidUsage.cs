/// <summary>
/// Immutable pair of HID usage page and usage id with display helpers. Names come from
/// HidUsageNames, and DisplayText shows both numbers in uppercase hex, e.g. page 1, id 48 gives
/// "name (0x1 : 0x30)". Matches requires both parts to be equal.
/// </summary>
internal sealed class HidUsage {
    private ushort _usagePage;
    private ushort _usageId;

    public static HidUsage Create(ushort usagePage, ushort usageId) {
        return new HidUsage(usagePage, usageId);
    }

    public HidUsage(ushort usagePage, ushort usageId) {
        _usagePage = usagePage;
        _usageId = usageId;
    }
    public ushort UsagePage => _usagePage;
    public ushort UsageId => _usageId;
    public string UsageName => HidUsageNames.Instance.GetUsageName(_usagePage, _usageId);
    public string DisplayText => string.Format("{0} (0x{1:X} : 0x{2:X})", UsageName, _usagePage, _usageId);
    public string Label { get { return string.Format("HID Usage: {0}", UsageName); } }

    public bool Matches(ushort usagePage, ushort usageId) {
        return _usagePage == usagePage && _usageId == usageId;
    }
}
