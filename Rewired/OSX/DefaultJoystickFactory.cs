/*
 * Wraps a HID device as a joystick. Construction picks one top-level Generic Desktop joystick,
 * gamepad or multi-axis collection and walks its element tree into stick sets plus one
 * usage-sorted button list. It registers all of those elements with the device handle and
 * subscribes to its input reports. Each incoming report value is matched by cookie against the
 * sticks' X, Y, other axes and POVs, then against the buttons; it is scaled and forwarded to the
 * element listener, and UpdateValueOfAllElements sends a full snapshot the same way. For
 * controllers that conform to an XBox 360 IOKit class, a native force-feedback device supplies
 * vibration and is serviced on each Update.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Instances are built only through Create, because the constructor is private and throws on a
/// device with no usable collection.
/// </summary>
internal sealed class DefaultJoystickFactory : HidJoystick, System.IDisposable, IDeviceInfo, InputController {
    /// <summary>
    /// Holds one set per nesting level of the chosen collection where TryAddElement accepted at
    /// least one element; the list index is the stick index passed to the listener.
    /// </summary>
    private List<HidElementSet> elementSets;
    /// <summary>
    /// Button elements from every nesting level, sorted in the constructor; a button's position
    /// here is the button index reported to the listener.
    /// </summary>
    private List<HidElement> buttons;
    /// <summary>
    /// Each inner list holds one top-level collection element, and
    /// HidDeviceHandle.LogicalDeviceIndex selects which of them this joystick exposes.
    /// </summary>
    private List<List<HidElement>> logicalDevices;
    /// <summary>
    /// Null until SetElementChangedDelegate is called, yet OnInputReport and
    /// UpdateValueOfAllElements call it without a null check, so it must be set before either runs.
    /// </summary>
    private IJoystickElementListener elementListener;
    /// <summary>
    /// Stays null unless InitializeForceFeedback recognized a supported controller.
    /// </summary>
    private IPollableDevice forceFeedback;
    /// <summary>
    /// Makes Dispose(bool) do its work once and makes HasElements report false afterward.
    /// </summary>
    private bool disposed;

    private DefaultJoystickFactory(HidDevice hidDevice) : base(hidDevice) {
        try {
            buttons = new List<HidElement>();
            elementSets = new List<HidElementSet>();

            logicalDevices = new List<List<HidElement>>();
            // Must run before the index check below, which depends on how many collections were
            // found.
            GroupLogicalDevices();

            int logicalDeviceCount = logicalDevices.Count;
            if(logicalDeviceCount == 0) throw new System.Exception();
            // An index past the collections found is rejected, not clamped.
            if(HidDeviceHandle.LogicalDeviceIndex >= logicalDeviceCount) throw new System.ArgumentOutOfRangeException("logicalDeviceNumber");

            CreateElements(logicalDevices[HidDeviceHandle.LogicalDeviceIndex]);
            // Sorting by CompareUsage gives button indices an order that does not depend on the
            // order in which the device listed its elements.
            buttons.Sort(HidElement.CompareUsage);

            // Assemble the list of elements
            var elements = GetAllElements();
            // The handle receives every stick set's elements first, then the sorted buttons.
            HidDeviceHandle.SetElements(elements);

            // Set up input report callback
            HidDeviceHandle.InputReportReceived += OnInputReport;
        } catch {
            // Disposing the partly built object and rethrowing lets Create turn the failure into a
            // null result.
            Rewired.Logger.LogWarning("Error creating HID joystick!");
            Dispose();
            throw;
        }

        elementListener = null;

        // Initialize force feedback
        InitializeForceFeedback();
    }

    /// <summary>
    /// Counts the top-level joystick, gamepad or multi-axis collections found, and gives 1 for a
    /// device whose element list is empty.
    /// </summary>
    public int CollectionCount {
        get {
            return logicalDevices.Count;
        }
    }

    public List<HidElement> ButtonElements {
        get {
            return buttons;
        }
    }

    /// <summary>
    /// Counts stick sets, not individual axes; TotalAxisValueCount gives the axis total.
    /// </summary>
    public int AxisCount {
        get {
            return elementSets.Count;
        }
    }

    public HidElementSet GetAxis(int index) {
        // An out-of-range index returns null instead of throwing.
        if(index < 0 || index >= elementSets.Count) return null;
        return elementSets[index];
    }

    public void OnHidReport(HidQueue r) {
    }

    // Group logical devices from list into individual lists
    private void GroupLogicalDevices() {
        // Keeps only Generic Desktop (page 1) elements with usage 4, 5 or 8 (joystick, gamepad,
        // multi-axis controller), each as its own list. An empty element list is itself added, so
        // the constructor's zero-count check passes and CreateElements returns at once.
        List<HidElement> elements = HidDeviceHandle.Elements;
        if(elements.Count == 0) {
            logicalDevices.Add(elements);
            return;
        }

        for(int i = 0; i < elements.Count; i++) {
            // Find index
            HidElement e = elements[i];
            uint usagePage = e.Usage.UsagePage;
            uint usage = e.Usage.UsageId;
            if(usagePage != 1) continue;
            if(usage != 4u &&
                usage != 5u &&
                usage != 8u) continue;

            // Add new index
            logicalDevices.Add(new List<HidElement> { e });
        }
    }

    // Create elements from HIDElement list
    private void CreateElements(List<HidElement> elements) {
        // Each call fills its own HidElementSet, so every nesting level that contributes an
        // accepted element becomes a separate stick, while buttons from all levels share one list.
        // For example, a gamepad collection whose two child collections each hold X and Y yields
        // two sticks, and the outer levels add none.
        if(elements.Count == 0) return;
        HidElementSet axis = new HidElementSet();
        bool added = false;
        for(int i = 0; i < elements.Count; i++) {
            // Get Element
            HidElement element = elements[i];
            uint usagePage = element.Usage.UsagePage;
            uint usage = element.Usage.UsageId;

            // Process stick group
            List<HidElement> stickGroup = element.Children;
            // An element with children is treated only as a container: its children are processed
            // recursively, and the element itself is never added as an axis or button.
            if(stickGroup.Count > 0) {
                CreateElements(stickGroup);
                continue;
            }

            // Add the Element
            if(usagePage == 1 && usage == 1) {
                // Generic Desktop Pointer (usage 1) leaf elements go to ProcessCollection and are
                // added neither to the set nor to the button list.
                ProcessCollection(stickGroup);
            } else if(axis.TryAddElement(element)) {
                added = true;
            } else if(HidUsageFilter.IsButtonUsage((ushort)usagePage, (ushort)usage)) {
                // Other axis
                buttons.Add(element);
            }
        }

        // Sets with no accepted element are dropped, so AxisCount counts only sticks that hold
        // something.
        if(added) {
            elementSets.Add(axis);
        }
    }

    private void ProcessCollection(List<HidElement> elements) {
        for(int i = 0; i < elements.Count; i++) {
            HidElement element = elements[i];
        }
    }

    // Initializes force feedback
    private void InitializeForceFeedback() {
        // Vibration is enabled only when the device reports force feedback, opens as an FF device,
        // returns capabilities, conforms to one of the two XBox 360 IOKit classes and reports a
        // nonzero FF axis count; every other outcome leaves forceFeedback null.
        bool error = false;
        IntPtr ffDeviceRef = IntPtr.Zero;

        try {
            // Check if device supports force feedback
            if(NativeFfApi.FFIsForceFeedback(HidDeviceHandle.DeviceService) != FfResult.Ok) return;

            // Create an FF device interface for this device
            if(NativeFfApi.FFCreateDevice(HidDeviceHandle.DeviceService, ref ffDeviceRef) != FfResult.Ok) {
                error = true;
            } else {
                // A success code with a zero handle is turned into an exception, which the catch
                // below converts into the error path.
                if(ffDeviceRef == IntPtr.Zero) throw new System.Exception("ffDeviceRef was null!");

                // Get the force feedback capabilities of the device
                DeviceCapabilities ffCapabilities;
                if(NativeFfApi.FFDeviceGetForceFeedbackCapabilities(ffDeviceRef, out ffCapabilities) != FfResult.Ok) {
                    error = true;
                } else if(IoKitNative.IOObjectConformsTo(HidDeviceHandle.DeviceService, "Xbox360ControllerClass") ||
                    IoKitNative.IOObjectConformsTo(HidDeviceHandle.DeviceService, "Wireless360Controller")) {
                    // Check if the device is an XBox 360 compatible controller with a valid motor count
                    if(ffCapabilities.numFfAxes == 0) {
                        Rewired.Logger.LogWarning("Detected a force-feedback capable XBox-compatible gamepad with an invalid motor count. Vibration will be disabled. Make you have installed the latest version of 360Controller driver.");
                        error = true;
                    } else {
                        // Create the force feedback handler
                        forceFeedback = new NativeRumbleDevice(ffDeviceRef, ffCapabilities);
                    }
                } else {
                    // Only XBox-compatible gamepads are supported
                    error = true;
                }
            }
        } catch(System.Exception) {
            error = true;
        }

        // On error, a created handler is disposed; otherwise the reference obtained from
        // FFCreateDevice is released directly, and exceptions from that release are swallowed.
        if(error) {
            if(forceFeedback != null) {
                forceFeedback.Dispose();
                forceFeedback = null;
                return;
            }

            if(ffDeviceRef != IntPtr.Zero) {
                try {
                    NativeFfApi.FFReleaseDevice(ffDeviceRef);
                } catch { } finally {
                    ffDeviceRef = IntPtr.Zero;
                }
            }
            return;
        }
    }

    /// <summary>
    /// Maps the value returned by ToUnsigned linearly from MinValue..MaxValue onto -65536..65536,
    /// or onto 0..65536 when onOff is set. Example with Min 0, Max 255 and onOff false, for a value
    /// ToUnsigned leaves at 128: 128 * 131072 / 255 = 65793, and minus 65536 gives 257; 0 gives
    /// -65536 and 255 gives 65536. MaxValue must differ from MinValue because their difference is
    /// the divisor.
    /// </summary>
    private Int32 ScaleValue(HidElement element, Int32 value, bool onOff) {
        value = element.ToUnsigned(value);

        int lowerBound;
        int upperBound;
        if(onOff) {
            lowerBound = 0;
            upperBound = 65536;
        } else {
            lowerBound = -65536;
            upperBound = 65536;
        }

        // Holds the full output span, 131072 or 65536.
        Int32 logicalMidpoint = upperBound - lowerBound;
        Int64 physicalMidpoint = element.MaxValue - element.MinValue;

        return (Int32)((value - element.MinValue) * logicalMidpoint / physicalMidpoint) + lowerBound;
    }

    /// <summary>
    /// Returns the direction in hundredths of a degree, with 36000 as a full turn, or -1 for a
    /// value outside Min..Max. Example: Min 0 and Max 7 give steps of 36000 / 8 = 4500, so raw 2
    /// yields 9000 (90 degrees) and raw 8 yields -1. The step uses integer division, so 7 positions
    /// give 5142 per step.
    /// </summary>
    private Int32 PovValueToAngle(HidElement element, Int32 value) {
        Int32 max = (int)element.MaxValue;
        Int32 min = (int)element.MinValue;
        
        if(value < min || value > max) return -1;
        return ((36000 / (max - min + 1)) * (value - min));
    }

    /// <summary>
    /// Each Find method searches linearly by cookie and returns the first match. OnInputReport
    /// tries them in the order X, Y, other axes, POVs, so a cookie is reported only under the first
    /// kind that matches. Here the first out value is the index of the stick set.
    /// </summary>
    private bool FindXAxis(out int buttonIndex, out HidElement element, uint cookie) {
        buttonIndex = 0;
        element = null;

        // Search axis types
        for(int i = 0; i < elementSets.Count; i++) {
            // Search main axis
            HidElement e = elementSets[i].XAxis;
            if(e != null && e.Cookie == cookie) {
                buttonIndex = i;
                element = e;
                return true;
            }
        }

        return false;
    }

    private bool FindYAxis(out int axisIndex, out HidElement element, uint cookie) {
        axisIndex = 0;
        element = null;

        // Search axis types
        for(int i = 0; i < elementSets.Count; i++) {
            // Search main axis
            HidElement e = elementSets[i].YAxis;
            if(e != null && e.Cookie == cookie) {
                axisIndex = i;
                element = e;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns both the set index and the position within that set's other axes, matching the two
    /// indices of ElementValueChanged_OtherAxis.
    /// </summary>
    private bool FindOtherAxis(out int axisIndex, out int buttonIndex, out HidElement element, uint cookie) {
        axisIndex = 0;
        buttonIndex = 0;
        element = null;

        // Search axis types
        for(int i = 0; i < elementSets.Count; i++) {
            for(int j = 0; j < elementSets[i].OtherAxisCount; j++) {
                HidElement e = elementSets[i].GetOtherAxis(j);
                if(e != null && e.Cookie == cookie) {
                    axisIndex = i;
                    buttonIndex = j;
                    element = e;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// POV indices restart at zero in each set, matching the stick and hat arguments of
    /// ElementValueChanged_Pov.
    /// </summary>
    private bool FindPov(out int axisIndex, out int povIndex, out HidElement element, uint cookie) {
        axisIndex = 0;
        povIndex = 0;
        element = null;

        // Search axis types
        for(int i = 0; i < elementSets.Count; i++) {
            HidElementSet axis = elementSets[i];
            for(int j = 0; j < axis.PovCount; j++) {
                // Search other axis
                HidElement e = axis.GetPov(j);
                if(e != null && e.Cookie == cookie) {
                    axisIndex = i;
                    povIndex = j;
                    element = e;
                    return true;
                }
            }
        }
        return false;
    }

    private List<HidElement> GetAllElements() {
        // Each set's elements come first in set order, followed by the sorted buttons; the
        // constructor hands this list to HidDeviceHandle.SetElements.
        List<HidElement> elements = new List<HidElement>();
        for(int i = 0; i < elementSets.Count; i++) {
            elements.AddRange(elementSets[i].GetAllElements());
        }

        // Include all other axes and buttons
        elements.AddRange(buttons);

        return elements;
    }

    private string DescribeJoystick() {
        // Builds a multi-line text dump: the device description, each stick's own description,
        // then each button's usage page, usage (decimal and hex) and cookie.
        string r = HidDeviceHandle != null ? HidDeviceHandle.DescribeDevice() : string.Empty;
        r += "Stick Count = " + AxisCount + "\n";
        for(int i = 0; i < elementSets.Count; i++) {
            r += "Stick " + i + ":\n";
            r += elementSets[i].Describe();
        }
        r += "Button Count = " + ButtonCount + "\n";
        for(int i = 0; i < buttons.Count; i++) {
            r += "Button " + i + "\n    usagePage = " + buttons[i].Usage.UsagePage + " (0x" + buttons[i].Usage.UsagePage.ToString("x") + ")\n" +
                "    usage = " + buttons[i].Usage.UsageId + " (0x" + buttons[i].Usage.UsageId.ToString("x") + ")\n" +
                "    cookie = " + buttons[i].Cookie + "\n";
        }
        return r;
    }

    public override bool HasElements {
        get {
            // True only when the base reports elements, the object is not disposed, and at least
            // one set has elements or one button entry is non-null; Create discards joysticks for
            // which this is false.
            if(!base.HasElements) return false;
            if(disposed) return false;

            // Test stick validity
            if(elementSets != null) {
                for(int i = 0; i < elementSets.Count; i++) {
                    if(elementSets[i] != null && elementSets[i].HasElements) return true;
                }
            }

            // Test button validity
            if(buttons != null) {
                for(int i = 0; i < buttons.Count; i++) {
                    if(buttons[i] != null) return true;
                }
            }
            return false;
        }
    }

    public override bool Matches(HidJoystick d, bool forControllerCreation) {
        // A match needs the base match, the same concrete type and the same number of stick sets;
        // button counts are not compared.
        if(!base.Matches(d, forControllerCreation)) return false;
        DefaultJoystickFactory device = d as DefaultJoystickFactory;
        if(device == null) return false;
        if(AxisCount != device.AxisCount) return false;
        return true;
    }

    public override void SetElementChangedDelegate(IJoystickElementListener e) {
        elementListener = e;
    }

    /// <summary>
    /// Sends a full snapshot through the listener, buttons first and then each set's X, Y, other
    /// axes and POVs. Buttons get the raw read value, while OnInputReport maps them to 0 or 1 or to
    /// a scaled range. Axes and POVs are scaled as in OnInputReport.
    /// </summary>
    public override void UpdateValueOfAllElements() {
        //button updates
        for(int i = 0; i < buttons.Count; i++) {
            HidElement element = buttons[i];
            Int32 value = HidDeviceHandle.ReadElementValue(element);

            elementListener.ElementValueChanged_Button(this, i, value);
        }

        for(int i = 0; i < elementSets.Count; i++) {
            HidElementSet axis = elementSets[i];

            //main axis element update
            if(axis.XAxis != null) {
                HidElement element = axis.XAxis;
                elementListener.ElementValueChanged_XAxis(this, i, ScaleValue(element, HidDeviceHandle.ReadElementValue(element), false));
            }

            // Second main axis element update
            if(axis.YAxis != null) {
                HidElement element = axis.YAxis;
                elementListener.ElementValueChanged_YAxis(this, i, ScaleValue(element, HidDeviceHandle.ReadElementValue(element), false));
            }

            //other axis element updates
            for(int j = 0; j < axis.OtherAxisCount; j++) {
                HidElement element = axis.GetOtherAxis(j);
                elementListener.ElementValueChanged_OtherAxis(this, i, j, ScaleValue(element, HidDeviceHandle.ReadElementValue(element), false));
            }

            //pov axis element updates
            for(int j = 0; j < axis.PovCount; j++) {
                HidElement element = axis.GetPov(j);
                elementListener.ElementValueChanged_Pov(this, i, j, PovValueToAngle(element, HidDeviceHandle.ReadElementValue(element)));
            }
        }
    }

    public override bool IsButtonPressureSensitive(int index) {
        if(index < 0 || index >= ButtonCount) return false;
        // IsSpecialRange marks the buttons that OnInputReport scales to 0..65536 instead of
        // reporting 0 or 1.
        return ButtonElements[index].IsSpecialRange;
    }

    public override void Update(Rewired.UpdateLoopType updateLoop) {
        base.Update(updateLoop);
        // Force feedback is serviced after the base update on every call, and only when a handler
        // exists.
        if(forceFeedback != null) forceFeedback.Update();
    }

    public override JoystickType Type { get { return JoystickType.Default; } }
    public override Rewired.InputSource Source { get { return Rewired.InputSource.HID; } }

    public override int ButtonCount { get { return buttons.Count; } }

    public override int TotalAxisValueCount {
        get {
            // Adds up each set's own AxisCount and skips null entries.
            int count = 0;
            for(int i = 0; i < AxisCount; i++) {
                HidElementSet stick = elementSets[i];
                if(stick == null) continue;
                count += stick.AxisCount;
            }
            return count;
        }
    }
    public override int HatCount {
        get {
            int count = 0;
            for(int i = 0; i < AxisCount; i++) {
                HidElementSet stick = elementSets[i];
                if(stick == null) continue;
                count += stick.PovCount;
            }
            return count;
        }
    }

    /// <summary>
    /// The motor count comes from any handler, while SupportsVibration and the two vibration calls
    /// also require it to be an IForceFeedback.
    /// </summary>
    public override int VibrationMotorCount { get { if(forceFeedback == null) return 0; return forceFeedback.MotorCount; } }
    public override bool SupportsVibration { get { return forceFeedback is IForceFeedback; } }
    public override void SetVibration(int motorIndex, float strength, bool autoStop) {
        if(!SupportsVibration) return;
        (forceFeedback as IForceFeedback).SetVibration(motorIndex, strength, autoStop);
    }    // set vibration
    public override void StopVibration() {
        if(!SupportsVibration) return;
        (forceFeedback as IForceFeedback).StopVibration();
    } // stop vibration

    private void OnInputReport(HidQueue reportDescriptor) {
        // Drains every value in the queue and dispatches each by cookie; a cookie that matches no
        // stick element and no button is ignored.
        if(reportDescriptor == null) return;

        HidElementValue vp = new HidElementValue();
        while(reportDescriptor.TryGetNextValue(ref vp)) {
            uint cookie = vp.Cookie;
            Int32 value = vp.IntegerValue;

            // Search axes
            int axisIndex;
            int otherAxisIndex;
            int povIndex;
            HidElement e;
            // Axis values are scaled to -65536..65536 and POV values converted to hundredths of a
            // degree before the listener sees them.
            if(FindXAxis(out axisIndex, out e, cookie)) {
                Int32 axisVal = ScaleValue(e, value, false);
                elementListener.ElementValueChanged_XAxis(this, axisIndex, axisVal);
            } else if(FindYAxis(out axisIndex, out e, cookie)) {
                Int32 axisVal = ScaleValue(e, value, false);
                elementListener.ElementValueChanged_YAxis(this, axisIndex, axisVal);
            } else if(FindOtherAxis(out axisIndex, out otherAxisIndex, out e, cookie)) {
                // Search other axes
                Int32 axisVal = ScaleValue(e, value, false);
                elementListener.ElementValueChanged_OtherAxis(this, axisIndex, otherAxisIndex, axisVal);
            } else if(FindPov(out axisIndex, out povIndex, out e, cookie)) {
                // Search pov axes
                Int32 axisVal = PovValueToAngle(e, value);
                elementListener.ElementValueChanged_Pov(this, axisIndex, povIndex, axisVal);
            } else {
                // Search for button
                for(int i = 0; i < buttons.Count; i++) {
                    HidElement element = buttons[i];
                    if(cookie != element.Cookie) continue;
                    // Pressure-sensitive buttons keep their magnitude, e.g. Min 0, Max 255 and raw
                    // 255 give 255 * 65536 / 255 = 65536. Ordinary buttons collapse any positive
                    // value to 1 and anything else to 0.
                    if(element.IsSpecialRange) {
                        elementListener.ElementValueChanged_Button(this, i, ScaleValue(element, value, true));
                    } else {
                        elementListener.ElementValueChanged_Button(this, i, value > 0 ? 1 : 0);
                    }
                    // Stops at the first button with this cookie.
                    break;
                }
            }

            // Runs on every pass of the loop, whether or not the cookie matched.
            vp.Release();
        }
    }

    ~DefaultJoystickFactory() {
        // The finalizer path skips unsubscribing and list cleanup and only marks the object
        // disposed before calling the base.
        Dispose(false);
    }

    protected override void Dispose(bool disposing) {
        // The disposed flag makes repeated calls return at once.
        if(disposed) return; // called multiple times
        if(disposing) {
            if(HidDeviceHandle != null) {
                // Detaching stops the device handle from calling OnInputReport on a disposed
                // object.
                HidDeviceHandle.InputReportReceived -= OnInputReport;
            }

            // After this, members that read these lists, such as ButtonCount, must not be used;
            // HasElements returns false through the disposed flag instead.
            logicalDevices = null;
            elementSets = null;
            buttons = null;

            if(forceFeedback != null) {
                forceFeedback.Dispose();
            }
        }

        disposed = true;
        base.Dispose(disposing);
    }

    public static DefaultJoystickFactory Create(HidDevice device) {
        // Returns null instead of throwing: for a null device, for any exception from the
        // constructor, and for a joystick without usable elements, which is disposed first.
        if(device == null) return null;
        try {
            DefaultJoystickFactory joystick = new DefaultJoystickFactory(device);
            if(!joystick.HasElements) {
                joystick.Dispose();
                return null;
            }
            return joystick;
        } catch {
            return null;
        }
    }
}
