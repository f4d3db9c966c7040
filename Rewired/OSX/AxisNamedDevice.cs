internal sealed partial class AxisNamedDevice : HidJoystick, System.IDisposable, IDeviceInfo, InputController {
    #region State

    private IJoystickElementListener elementChangedDelegate;
    /// <summary>
    /// Holds button state for each update loop and also serves as the lock object for every button
    /// read and write in this class.
    /// </summary>
    private Rewired.ButtonLoopSet buttonValues;
    private HidAxisElement[] axes;
    private HidHatSwitchElement[] hats;
    /// <summary>
    /// Hat values in their converted form; -1 is the value each entry starts with and what
    /// GetHatValue returns for an out-of-range index.
    /// </summary>
    private int[] hatValues;
    private Rewired.HID.HIDAccelerometer[] accelerometers;
    private Rewired.HID.HIDGyroscope[] gyroscopes;
    private Rewired.HID.HIDTouchpad[] touchpads;
    /// <summary>
    /// The counts are copied from the driver once in Initialize and then bound every index check
    /// and update loop in this class.
    /// </summary>
    private int buttonCount;
    private int axisCount;
    private int hatCount;
    private int accelerometerCount;
    private int gyroscopeCount;
    private int touchpadCount;
    private bool disposed;

    #endregion

    #region Private Constructors

    /// <summary>
    /// Any failure here, including a null driver, is logged, followed by Dispose, and then rethrown
    /// so that Create can turn it into a null result.
    /// </summary>
    private AxisNamedDevice(HidDevice hidDevice, Rewired.HID.Drivers.HIDDeviceDriver driver, Rewired.HID.HidOutputReportHandler hidOutputReportHandler) : base(hidDevice) {
        try {
            if (driver == null) throw new System.ArgumentNullException("driver");

            // The driver must be attached before Initialize, because Initialize reads all counts
            // and element descriptions from HidDeviceHandle.Driver; the Changed subscription comes
            // last so OnDeviceChanged never runs against unallocated arrays.
            hidDevice.SetDriver(hidOutputReportHandler, driver);

            // Initialize data
            Initialize();

            // Subscribe to input event
            hidDevice.Changed += OnDeviceChanged;

        } catch {

            // Error creating device

            Rewired.Logger.LogWarning("Error creating Custom HID joystick!");
            // Dispose sets the disposed flag, so a partly built instance reports IsEnabled as
            // false.
            Dispose();
            throw;
        }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Unlike GetButtonValue, this reads the current loop's values without taking the buttonValues
    /// lock.
    /// </summary>
    public bool[] ButtonStates { get { return buttonValues.Current.effectiveValue; } }
    public int[] HatValues { get { return hatValues; } }
    #endregion

    #region IHidJoystick Properties

    /// <summary>
    /// Sensors and touchpads are not counted, so a device with only motion sensors reports no
    /// elements.
    /// </summary>
    public bool HasElements {
        get {
            return buttonCount > 0 || axisCount > 0 || hatCount > 0;
        }
    }

    #endregion

    #region IHidJoystick Methods

    /// <summary>
    /// Indexes outside 0..buttonCount-1 read as not pressed rather than throwing.
    /// </summary>
    public bool GetButtonValue(int index) {
        if (index < 0 || index >= buttonCount) return false;
        lock (buttonValues) {
            return buttonValues.Current.effectiveValue[index];
        }
    }

    /// <summary>
    /// Axes keep their raw value, and scaling happens here on each read through NormalizeAxisValue.
    /// </summary>
    public float GetAxisValue(int index) {
        if (index < 0 || index >= axisCount) return 0f;
        lock (axes) {
            return NormalizeAxisValue(axes[index].Value);
        }
    }

    public float GetAxisRawValue(int index) {
        if (index < 0 || index >= axisCount) return 0f;
        lock (axes) {
            return axes[index].Value;
        }
    }

    /// <summary>
    /// An out-of-range index returns -1, the same value an untouched hat holds after Initialize.
    /// </summary>
    public int GetHatValue(int index) {
        if (index < 0 || index >= hatCount) return -1;
        lock (hatValues) {
            return hatValues[index];
        }
    }

    #endregion

    #region Device Properties

    public override bool IsEnabled { get { return base.IsEnabled && !disposed; } }

    #endregion

    #region Device Methods

    /// <summary>
    /// Beyond the base checks, a match only requires that the other device is also an
    /// AxisNamedDevice.
    /// </summary>
    public override bool Matches(HidJoystick device, bool strict) {
        if (!base.Matches(device, strict)) return false;
        AxisNamedDevice preInstantiatedDevice = device as AxisNamedDevice;
        if (preInstantiatedDevice == null) return false;
        return true; // default match since not much is different in a pre-instantiated device that doesn't already include the custom Matches override
    }

    public override void SetElementChangedDelegate(IJoystickElementListener listener) {
        elementChangedDelegate = listener;
    }

    /// <summary>
    /// Every index, valid or not, reports a digital button.
    /// </summary>
    public override bool IsButtonPressureSensitive(int index) {
        if (index < 0 || index >= buttonCount) return false;
        return false;
    }

    /// <summary>
    /// Switching the button set to the current loop under the lock decides which loop's slot later
    /// SetValue calls in UpdateButtons write into; gyroscopes get the same loop notification.
    /// </summary>
    public override void Update(Rewired.UpdateLoopType updateLoop) {
        base.Update(updateLoop);
        lock (buttonValues) {
            buttonValues.SetUpdateLoop(updateLoop);
        }
        for (int i = 0; i < gyroscopeCount; i++) {
            gyroscopes[i].Update(updateLoop);
        }
    }

    /// <summary>
    /// Once the frame ends, the per-frame button flag is cleared in the current loop's set, under
    /// the same lock the update path uses.
    /// </summary>
    public override void UpdateFinished() {
        base.UpdateFinished();
        lock (buttonValues) {
            buttonValues.Current.ClearWasTrueThisFrame();
        }
    }

    #endregion

    #region Joystick Properties

    public override JoystickType Type { get { return JoystickType.AxisNamed; } }
    public override Rewired.InputSource Source { get { return Rewired.InputSource.HID; } }
    public override int ButtonCount { get { return buttonCount; } }
    public override int AxisCount { get { return axisCount; } }
    public override int HatCount { get { return hatCount; } }
    public override bool SupportsVibration { get { return HidDeviceHandle.Driver.VibrationMotorCount > 0; } }
    public override int VibrationMotorCount { get { return HidDeviceHandle.Driver.VibrationMotorCount; } }

    #endregion

    #region Joystick Methods

    public override void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors) {
        /* Not supported in O/S driver */
    }

    public override void StopVibration() {
        /* Not supported in O/S driver */
    }
    #endregion


    #region Private Methods

    /// <summary>
    /// Divides the magnitude by 65535, reapplies the sign, and clamps to -1..1; for example 32768
    /// gives about 0.50001, -65535 gives -1, and 70000 gives 1.0679 before it is clamped to 1.
    /// </summary>
    private float NormalizeAxisValue(int value) {
        if (value == 0) return 0f;
        return Rewired.Utils.MathTools.Clamp(Rewired.Utils.MathTools.Abs(value) / (float)65535 * Rewired.Utils.MathTools.Sign(value), -1.0f, 1.0f);
    }

    /// <summary>
    /// Reads the driver's counts and element descriptions once; later updates index these arrays
    /// with the same counts.
    /// </summary>
    private void Initialize() {

        // Allocate arrays
        this.buttonCount = HidDeviceHandle.Driver.ButtonCount;
        this.axisCount = HidDeviceHandle.Driver.AxisCount;
        this.hatCount = HidDeviceHandle.Driver.HatCount;
        this.accelerometerCount = HidDeviceHandle.Driver.AccelerometerCount;
        this.gyroscopeCount = HidDeviceHandle.Driver.GyroscopeCount;
        this.touchpadCount = HidDeviceHandle.Driver.TouchpadCount;
        buttonValues = new Rewired.ButtonLoopSet(Rewired.ReInput.configVars.updateLoop, buttonCount);
        axes = new HidAxisElement[axisCount];
        hats = new HidHatSwitchElement[hatCount];
        hatValues = new int[hatCount];
        // Hats start at -1 until the first device change fills in real values.
        Rewired.Utils.ArrayTools.Fill<int>(hatValues, -1);
        // These arrays are the driver's own array objects, not new allocations, so the sensor
        // objects are shared with the driver.
        accelerometers = HidDeviceHandle.Driver.accelerometers;
        gyroscopes = HidDeviceHandle.Driver.gyroscopes;
        touchpads = HidDeviceHandle.Driver.touchpads;

        // Save controller element info
        for (int i = 0; i < axisCount; i++) {
            axes[i] = CreateAxisElement(HidDeviceHandle.Driver.axes[i]);
        }
        for (int i = 0; i < hatCount; i++) {
            hats[i] = CreateHatElement(HidDeviceHandle.Driver.hats[i]);
        }
        // Don't need button info at this time because it doesn't convey unique axis assignment info,
        // only generic button assignments.
    }

    /// <summary>
    /// For each button, copies the raw value and timestamp from the driver into the set for
    /// whichever loop Update last selected.
    /// </summary>
    private void UpdateButtons() {
        if (buttonCount == 0) return;
        lock (buttonValues) {
            Rewired.HID.HIDButton[] items = HidDeviceHandle.Driver.buttons;
            for (int i = 0; i < buttonCount; i++) {
                buttonValues.SetValue(i, items[i].rawValue, items[i].timestamp);
            }
        }
    }

    private void UpdateHats() {
        if (hatCount == 0) return;
        lock (hatValues) {
            for (int i = 0; i < hatCount; i++) {
                // Setting RawValue lets the hat element convert the driver's raw reading, and the
                // converted Value is then cached in hatValues for lock-protected reads.
                hats[i].RawValue = (uint)(HidDeviceHandle.Driver.hats[i].rawValue);
                hatValues[i] = hats[i].Value;
            }
        }
    }

    private void UpdateAxes() {

        // Copy axis values to data array
        if (axisCount == 0) return;
        lock (axes) {
            for (int i = 0; i < axisCount; i++) {
                // Only the raw value is stored; GetAxisRawValue returns it as is, and GetAxisValue
                // normalizes it.
                axes[i].RawValue = (uint)(HidDeviceHandle.Driver.axes[i].rawValue);
            }
        }
    }

    /// <summary>
    /// Builds the element from the driver axis's HID report description, with a calibration looked
    /// up by usage page and usage; a null axis yields null.
    /// </summary>
    private HidAxisElement CreateAxisElement(Rewired.HID.HIDAxis axis) {
        if (axis == null) return null;
        return new HidAxisElement(
            axis.reportId,
            axis.hidInfo.usagePage,
            axis.hidInfo.usage,
            axis.hidInfo.dataIndex,
            axis.hidInfo.bitSize,
            axis.hidInfo.logicalMin,
            axis.hidInfo.logicalMax,
            axis.hidInfo.physicalMin,
            axis.hidInfo.physicalMax,
            axis.hidInfo.units,
            axis.hidInfo.unitsExp,
            0,
            HidUsageFilter.GetCalibration(axis.hidInfo.usagePage, axis.hidInfo.usage) // calibration
        );
    }

    /// <summary>
    /// Mirrors CreateAxisElement but passes no calibration.
    /// </summary>
    private HidHatSwitchElement CreateHatElement(Rewired.HID.HIDHat hat) {
        if (hat == null) return null;
        return new HidHatSwitchElement(
            hat.reportId,
            hat.hidInfo.usagePage,
            hat.hidInfo.usage,
            hat.hidInfo.dataIndex,
            hat.hidInfo.bitSize,
            hat.hidInfo.logicalMin,
            hat.hidInfo.logicalMax,
            hat.hidInfo.physicalMin,
            hat.hidInfo.physicalMax,
            hat.hidInfo.units,
            hat.hidInfo.unitsExp,
            0
            // no calibration available for POV hat
        );
    }

    #endregion

    #region Events

    /// <summary>
    /// Runs on every Changed event from the HID device; buttons, axes and hats each take a separate
    /// lock, so a reader running between these calls can see buttons already updated while hats
    /// still hold the previous values.
    /// </summary>
    private void OnDeviceChanged() {

        // Update input values
        UpdateButtons(); // Update all of the buttons
        UpdateAxes(); // Update all of the axes
        UpdateHats(); // Update all of the hats
    }
    #endregion

    #region Dispose

    /// <summary>
    /// The finalizer goes through the same guarded Dispose path, passing false.
    /// </summary>
    ~AxisNamedDevice() {
        Dispose(false);
    }

    protected override void Dispose(bool disposing) {
        // Setting the flag before calling the base keeps repeated or re-entrant calls from running
        // the base dispose twice.
        if (disposed) return; // already disposed
        disposed = true; // set this first to make sure this method doesn't get called again

        base.Dispose(disposing);
    }
    #endregion

    /// <summary>
    /// Returns null on null arguments or on any exception from the constructor, so callers check
    /// for null instead of catching.
    /// </summary>
    public static AxisNamedDevice Create(HidDevice hidDevice, Rewired.HID.Drivers.HIDDeviceDriver driver, Rewired.HID.HidOutputReportHandler hidOutputReportHandler) {
        if (hidDevice == null || driver == null) return null;
        try {
            return new AxisNamedDevice(hidDevice, driver, hidOutputReportHandler); // constructor throws an exception if an error occurs
        } catch {
            // failed to create
            return null;
        }
    }
}
