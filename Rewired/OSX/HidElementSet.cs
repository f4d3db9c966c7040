/*
 * Sorts HID elements into at most one X axis, at most one Y axis, a list of further axes and a
 * list of POVs, and hands them back in that fixed order. TryAddElement is the only way elements
 * get in; it turns an element away only when its usage page is unsupported, and otherwise always
 * stores it somewhere. The count, lookup and Describe members all read the same four fields.
 * ReleaseReferences, which the finalizer also runs, drops all four references.
 */
using System.Collections.Generic;

internal sealed class HidElementSet {
    private HidElement xAxis; // x axis
    private HidElement yAxis; // y axis
    /// <summary>
    /// Holds ranged elements that did not become the first X or first Y, plus elements that are
    /// neither ranged nor POV.
    /// </summary>
    private List<HidElement> otherAxes; // other axes
    private List<HidElement> povs; // list of povs

    public HidElementSet() {
        xAxis = null;
        yAxis = null;
        otherAxes = new List<HidElement>();
        povs = new List<HidElement>();
    }

    ~HidElementSet() { ReleaseReferences(); }

    public void ReleaseReferences() {
        xAxis = null;
        yAxis = null;
        otherAxes = null;
        povs = null;
    }

    /// <summary>
    /// Returns false only for an unsupported usage page; every other element is stored and true is
    /// returned.
    /// </summary>
    public bool TryAddElement(HidElement element) {
        HidUsage usage = element.Usage;

        if(!HidUsageFilter.IsSupportedUsagePage(usage.UsagePage)) return false;
        ushort usagePage = usage.UsagePage;
        ushort usageId = usage.UsageId;

        bool added = false;

        // A ranged element is always treated as an axis, even if its usage would also match a POV.
        if(element.HasExplicitRange) { // Should consider axes as axes first
            if(usagePage == 1) { // Generic Desktop
                if(usageId == 48) { // x axis
                    if(xAxis == null) {
                        xAxis = element;
                        added = true;
                    }
                } else if(usageId == 49) { // y axis
                    if(yAxis == null) {
                        yAxis = element;
                        added = true;
                    }
                }
            }

            // A second X element (page 1, id 48) that arrives after xAxis is set leaves added
            // false, so it falls through to otherAxes.
            if(added) return true;

            otherAxes.Add(element);
            return true;
        }

        // Only reached for elements without an explicit range.
        if(HidUsageFilter.IsPov(usagePage, usageId)) { // pov
            povs.Add(element);
            return true;
        }

        // other axis
        otherAxes.Add(element);
        return true;
    }

    /// <summary>
    /// Builds a new list on each call, in the order X, Y, other axes, POVs.
    /// </summary>
    public List<HidElement> GetAllElements() {
        List<HidElement> elements = new List<HidElement>();

        // Add X Axis
        if(xAxis != null) {
            elements.Add(xAxis);
        }

        // Add Y Axis
        if(yAxis != null) {
            elements.Add(yAxis);
        }

        // Add other axes
        for(int i = 0; i < otherAxes.Count; i++) {
            elements.Add(otherAxes[i]);
        }

        // add povs
        for(int i = 0; i < povs.Count; i++) {
            elements.Add(povs[i]);
        }

        return elements;
    }

    // Properties

    public HidElement XAxis { get { return xAxis; } }
    public HidElement YAxis { get { return yAxis; } }
    public int OtherAxisCount { get { return otherAxes.Count; } }
    public HidElement GetOtherAxis(int index) { return otherAxes[index]; }
    public int AxisCount {
        get {
            // Example: X set, Y unset and three other axes gives 3 + 1 + 0 = 4; POVs are not
            // counted.
            return (otherAxes.Count + (xAxis == null ? 0 : 1)) + (yAxis == null ? 0 : 1);
        }
    }
    public int PovCount { get { return povs.Count; } }
    public HidElement GetPov(int index) { return povs[index]; }
    public bool HasElements {
        get {
            if(xAxis != null) return true;
            if(yAxis != null) return true;
            if(otherAxes.Count > 0) return true;
            if(povs.Count > 0) return true;
            return false;
        }
    }
    /// <summary>
    /// Prints each element's usage page and id in decimal and lowercase hex, e.g. 48 (0x30); null
    /// list entries are skipped but still use up their index number.
    /// </summary>
    public string Describe() {
        string s = "";

        if(xAxis != null) {
            s = s + "    X Axis:\n" +
                "        usagePage = " + xAxis.Usage.UsagePage + " (0x" + xAxis.Usage.UsagePage.ToString("x") + ")\n" +
                "        usage = " + xAxis.Usage.UsageId + " (0x" + xAxis.Usage.UsageId.ToString("x") + ")\n";
        }
        if(yAxis != null) {
            s = s + "    Y Axis:\n" +
                "        usagePage = " + yAxis.Usage.UsagePage + " (0x" + yAxis.Usage.UsagePage.ToString("x") + ")\n" +
                "        usage = " + yAxis.Usage.UsageId + " (0x" + yAxis.Usage.UsageId.ToString("x") + ")\n";
        }
        for(int i = 0; i < otherAxes.Count; i++) {
            HidElement elementRef = otherAxes[i];
            if(elementRef == null) continue;
            s = s + "    Other Axis " + i + ":\n" +
                "        usagePage = " + elementRef.Usage.UsagePage + " (0x" + elementRef.Usage.UsagePage.ToString("x") + ")\n" +
                "        usage = " + elementRef.Usage.UsageId + " (0x" + elementRef.Usage.UsageId.ToString("x") + ")\n";
        }
        for(int i = 0; i < povs.Count; i++) {
            HidElement elementRef = povs[i];
            if(elementRef == null) continue;
            s = s + "    POV " + i + ":\n" +
                "        usagePage = " + elementRef.Usage.UsagePage + " (0x" + elementRef.Usage.UsagePage.ToString("x") + ")\n" +
                "        usage = " + elementRef.Usage.UsageId + " (0x" + elementRef.Usage.UsageId.ToString("x") + ")\n";
        }
        return s;
    }
}
