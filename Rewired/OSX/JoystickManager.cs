internal sealed partial class JoystickManager : System.IDisposable, IJoystickElementListener {
    private HidJoystick[] _joysticks;
    private int _joystickCount;
    private readonly bool _useCustomDrivers;
    private ElementChangedCallback _elementChangedCallback;
    private AttachedCallback _attachedCallback;
    private DetachedCallback _detachedCallback;
    private bool _disposed;
    public HidJoystick[] Joysticks => _joysticks;
    public int JoystickCount => _joystickCount;
    public JoystickManager(bool useCustomDrivers, ElementChangedCallback joystickElementChangedCallback, AttachedCallback joystickAttachedCallback, DetachedCallback joystickDetachedCallback) {
        _useCustomDrivers = useCustomDrivers;
        _elementChangedCallback = joystickElementChangedCallback;
        _attachedCallback = joystickAttachedCallback;
        _detachedCallback = joystickDetachedCallback;
    }
    /// <summary>
    /// Rebuilds the published joystick set from the devices currently connected. Joysticks seen for
    /// the first time get this manager as their listener and start listening. Previous joysticks
    /// that are no longer found are disposed. Any exception is logged and swallowed, and the array
    /// published before the call then stays in place.
    /// </summary>
    public void RefreshJoysticks() {
        try {
            System.Collections.Generic.List<HidJoystick> found = CreateJoystickList();
            // On the first refresh `_joysticks` is still null, so an empty array stands in and
            // every found joystick counts as new.
            HidJoystick[] previous = _joysticks ?? new HidJoystick[0];
            System.Collections.Generic.List<HidJoystick> current = new System.Collections.Generic.List<HidJoystick>();
            foreach (HidJoystick joystick in found) {
                current.Add(joystick);
                bool isNew = true;
                for (int p = 0; p < previous.Length; p++) {
                    // Reference comparison works because `CreateJoystickList` hands back the
                    // existing instance for a device whose InstanceGuid is already known. A kept
                    // joystick is therefore not registered or started a second time.
                    if (previous[p] == joystick) {
                        isNew = false;
                        break;
                    }
                }
                if (isNew) {
                    // Registering before `StartListening` routes every element change through the
                    // `ElementValueChanged_*` methods below into `_elementChangedCallback`.
                    joystick.SetElementChangedDelegate(this);
                    joystick.StartListening();
                }
            }
            // Second pass: any previous joystick missing from `current` is disposed here. Null
            // entries are skipped.
            for (int p = 0; p < previous.Length; p = p + 1) {
                HidJoystick old = previous[p];
                if (old == null) {
                    continue;
                }
                bool stillPresent = false;
                foreach (HidJoystick joystick in current) {
                    if (joystick == old) {
                        stillPresent = true;
                        break;
                    }
                }
                if (stillPresent) {
                    continue;
                }
                old.Dispose();
            }
            // Sorting by HidJoystick.CompareDevices keeps the published array in a stable order
            // from one refresh to the next.
            current.Sort(HidJoystick.CompareDevices);
            SetJoysticks(current.ToArray());
        } catch (System.Exception) {
            Rewired.Logger.LogError("Encountered an exception during joystick refresh!");
        }
    }
    /// <summary>
    /// Polls each published joystick. It is bounded by `_joystickCount`, which is 0 after
    /// `ClearJoysticks`, so the loop never touches a null `_joysticks`.
    /// </summary>
    public void UpdateJoystickValues() {
        for (int i = 0; i < _joystickCount; i = i + 1) {
            HidJoystick joystick = _joysticks[i];
            if (joystick == null) {
                continue;
            }
            joystick.UpdateValueOfAllElements();
        }
    }
    /// <summary>
    /// The callbacks take no arguments. A null callback makes the call a no-op.
    /// </summary>
    public void NotifyAttached() {
        if (_attachedCallback != null) {
            _attachedCallback();
        }
    }
    public void NotifyDetached() {
        if (_detachedCallback != null) {
            _detachedCallback();
        }
    }
    /// <summary>
    /// Each `ElementValueChanged_*` method forwards with a fixed kind code: X axis 0, Y axis 1,
    /// other axis 2, POV 3, button 4. X and Y always pass index 0.
    /// </summary>
    public void ElementValueChanged_XAxis(InputController controller, int elementId, int value) {
        if (_elementChangedCallback != null) {
            _elementChangedCallback(controller, 0, elementId, 0, value);
        }
    }
    public void ElementValueChanged_YAxis(InputController controller, int elementId, int value) {
        if (_elementChangedCallback != null) {
            _elementChangedCallback(controller, 1, elementId, 0, value);
        }
    }
    public void ElementValueChanged_OtherAxis(InputController controller, int elementId, int index, int value) {
        if (_elementChangedCallback != null) {
            _elementChangedCallback(controller, 2, elementId, index, value);
        }
    }
    public void ElementValueChanged_Pov(InputController controller, int elementId, int index, int value) {
        if (_elementChangedCallback != null) {
            _elementChangedCallback(controller, 3, elementId, index, value);
        }
    }
    /// <summary>
    /// Buttons have no element id here, so 0 is passed and the button number travels in the index
    /// argument.
    /// </summary>
    public void ElementValueChanged_Button(InputController controller, int index, int value) {
        if (_elementChangedCallback != null) {
            _elementChangedCallback(controller, 4, 0, index, value);
        }
    }
    /// <summary>
    /// Builds the joystick list for one refresh. A device whose InstanceGuid matches an already
    /// published joystick reuses that joystick, and the freshly opened HidDevice is disposed. A
    /// device that `CreateJoystick` rejects is disposed as well.
    /// </summary>
    private System.Collections.Generic.List<HidJoystick> CreateJoystickList() {
        System.Collections.Generic.List<HidDevice> devices = FindDevices();
        System.Collections.Generic.List<HidJoystick> joysticks = new System.Collections.Generic.List<HidJoystick>();
        // Walking backwards lets `RemoveAt(i)` drop the current entry without shifting entries not
        // yet visited.
        for (int i = devices.Count - 1; i >= 0; i--) {
            HidDevice device = devices[i];
            if (device == null) {
                continue;
            }
            int existingIndex = IndexOfDevice(_joysticks, device.InstanceGuid);
            if (existingIndex >= 0) {
                device.Dispose();
                devices.RemoveAt(i);
                joysticks.Add(_joysticks[existingIndex]);
                continue;
            }
            // On success the device is not disposed, because the new joystick is built on it.
            HidJoystick joystick = CreateJoystick(device);
            if (joystick != null) {
                joysticks.Add(joystick);
                continue;
            }
            device.Dispose();
            devices.RemoveAt(i);
        }
        joysticks.Sort(HidJoystick.CompareDevices);
        return joysticks;
    }
    /// <summary>
    /// Queries the HID Generic Desktop usages Joystick (4), Game Pad (5) and Multi-axis Controller
    /// (8). It removes duplicates across those queries, then merges the non-null results into one
    /// list sorted by `HidDevice.CompareDevices`.
    /// </summary>
    private System.Collections.Generic.List<HidDevice> FindDevices() {
        // `AddDevicesForService` checks vendor and product ids against `DeviceIgnoreList`, so the
        // list is initialized before any query.
        DeviceIgnoreList.Initialize();
        System.Collections.Generic.List<HidDevice> joysticks = GetDevices(1u, 4u, false);
        System.Collections.Generic.List<HidDevice> gamepads = GetDevices(1u, 5u, false);
        System.Collections.Generic.List<HidDevice> multiAxis = GetDevices(1u, 8u, false);
        // One key list is shared by all three calls. A logical device reported under several
        // usages is therefore kept only in the first list that holds it, in the order joystick,
        // gamepad, multi-axis.
        System.Collections.Generic.List<JoystickManager.DeviceKey> keys = new System.Collections.Generic.List<JoystickManager.DeviceKey>();
        RemoveDuplicateDevices(joysticks, keys);
        RemoveDuplicateDevices(gamepads, keys);
        RemoveDuplicateDevices(multiAxis, keys);
        System.Collections.Generic.List<HidDevice> result = new System.Collections.Generic.List<HidDevice>(joysticks.Count + gamepads.Count + multiAxis.Count);
        for (int i = 0; i < joysticks.Count; i = i + 1) {
            if (joysticks[i] != null) {
                result.Add(joysticks[i]);
            }
        }
        for (int i = 0; i < gamepads.Count; i = i + 1) {
            if (gamepads[i] != null) {
                result.Add(gamepads[i]);
            }
        }
        for (int i = 0; i < multiAxis.Count; i = i + 1) {
            if (multiAxis[i] != null) {
                result.Add(multiAxis[i]);
            }
        }
        result.Sort(HidDevice.CompareDevices);
        return result;
    }
    /// <summary>
    /// Removes and disposes any device whose (`DeviceService`, `LogicalDeviceIndex`) pair is
    /// already in `keys`, and records the key of each device it keeps. Because the walk runs
    /// backwards, duplicates inside one list keep the entry with the highest index.
    /// </summary>
    private static void RemoveDuplicateDevices(System.Collections.Generic.List<HidDevice> devices, System.Collections.Generic.List<JoystickManager.DeviceKey> keys) {
        System.Predicate<JoystickManager.DeviceKey> match = null;
        JoystickManager.DeviceListHolder holder = new JoystickManager.DeviceListHolder();
        holder.Devices = devices;
        JoystickManager.DeviceMatcher matcher = new JoystickManager.DeviceMatcher();
        matcher.holder = holder;
        // The loop variable lives on `matcher`, so the single predicate always compares against
        // the entry at the current index.
        for (matcher.index = holder.Devices.Count - 1; matcher.index >= 0; matcher.index--) {
            if (holder.Devices[matcher.index] == null) {
                continue;
            }
            // The delegate is created lazily once and reused for every index, since it reads
            // `matcher.index` at call time.
            if ((object)match == null) {
                match = new System.Predicate<JoystickManager.DeviceKey>(matcher.MatchesDeviceKey);
            }
            if (keys.FindIndex(match) >= 0) {
                holder.Devices[matcher.index].Dispose();
                holder.Devices.RemoveAt(matcher.index);
                continue;
            }
            keys.Add(new JoystickManager.DeviceKey(holder.Devices[matcher.index].DeviceService, holder.Devices[matcher.index].LogicalDeviceIndex));
        }
    }
    /// <summary>
    /// Enumerates IOKit services matching the dictionary and collects logical HID devices for the
    /// given usage. A zero iterator means nothing matched, and an empty list is returned.
    /// </summary>
    private System.Collections.Generic.List<HidDevice> GetMatchingDevices(System.IntPtr matchingDictionary, uint usagePage, uint usage, bool skipWithoutLocation) {
        uint iterator = 0u;
        System.Collections.Generic.List<HidDevice> devices = new System.Collections.Generic.List<HidDevice>();
        try {
            IoKitNative.IOServiceGetMatchingServices(0u, matchingDictionary, out iterator);
            if (iterator == 0u) {
                return new System.Collections.Generic.List<HidDevice>();
            }
            uint service;
            while ((service = IoKitNative.IOIteratorNext(iterator)) != 0u) {
                // A failure on one service is swallowed, so the remaining services are still
                // enumerated.
                try {
                    AddDevicesForService(service, usagePage, usage, skipWithoutLocation, devices);
                } catch {
                }
                // Each service handle is released after use, including when `AddDevicesForService`
                // threw.
                IoKitNative.IOObjectRelease(service);
            }
            devices.Sort(HidDevice.CompareDevices);
        } finally {
            if (iterator != 0u) {
                IoKitNative.IOObjectRelease(iterator);
            }
        }
        return devices;
    }
    /// <summary>
    /// Opens the whole device (logical index -1) only to inspect its elements. For every element
    /// whose usage page and usage match, it opens a separate logical device at that element index.
    /// Only logical devices that report elements are added to `results`.
    /// </summary>
    private void AddDevicesForService(uint service, uint usagePage, uint usage, bool skipWithoutLocation, System.Collections.Generic.List<HidDevice> results) {
        if (results == null) {
            results = new System.Collections.Generic.List<HidDevice>();
        }
        HidDevice device = HidDevice.Create(service, -1);
        if (device == null) {
            return;
        }
        try {
            // The location check and the ignore-list check apply only to devices whose
            // `ControllerType` is 0.
            if (device.ControllerType == 0) {
                if (skipWithoutLocation && device.LocationId == 0L) {
                    return;
                }
                if (DeviceIgnoreList.IsDeviceIgnored((ushort)device.VendorId, (ushort)device.ProductId)) {
                    return;
                }
            }
            bool hasElements = false;
            System.Collections.Generic.List<HidDevice> logicalDevices = new System.Collections.Generic.List<HidDevice>();
            for (int i = 0; i < device.ElementCount; i++) {
                HidElement element = device.Elements[i];
                if (element.Usage.UsagePage != usagePage || element.Usage.UsageId != usage) {
                    continue;
                }
                HidDevice logicalDevice = HidDevice.Create(service, i);
                if (logicalDevice == null) {
                    continue;
                }
                logicalDevices.Add(logicalDevice);
                hasElements |= logicalDevice.HasElements;
            }
            // If no logical device has elements, every one of them is disposed and nothing is
            // added.
            if (!hasElements) {
                foreach (HidDevice logicalDevice in logicalDevices) {
                    logicalDevice.Dispose();
                }
                return;
            }
            foreach (HidDevice logicalDevice in logicalDevices) {
                if (logicalDevice.HasElements) {
                    results.Add(logicalDevice);
                    continue;
                }
                logicalDevice.Dispose();
            }
        } finally {
            // The whole-device handle is disposed in every case. The logical devices added to
            // `results` are separate HidDevice instances created from the same service.
            device.Dispose();
        }
    }
    /// <summary>
    /// Chooses the joystick implementation. With custom drivers off, only devices on usage page 1
    /// with a joystick usage pass, and they go to `DefaultJoystickFactory`. With custom drivers on,
    /// a driver found by vendor and product id yields an `AxisNamedDevice` in raw-report mode. If
    /// no driver is found, a non-joystick device returns null. An exception anywhere in the driver
    /// path falls through to the default path below.
    /// </summary>
    private HidJoystick CreateJoystick(HidDevice device) {
        if (device == null) {
            return null;
        }
        bool isJoystick = device.PrimaryUsagePage == 1 && HidUsageFilter.GenericDesktop.IsJoystick(device.PrimaryUsage);
        if (!isJoystick && !_useCustomDrivers) {
            return null;
        }
        try {
            if (_useCustomDrivers) {
                int driverId = Rewired.HID.Drivers.HIDDeviceDriver.FindDriverId(device.VendorId, device.ProductId);
                if (driverId >= 0) {
                    Rewired.HID.HidOutputReportHandler reportHandler = new Rewired.HID.HidOutputReportHandler(device.WriteOutputReport);
                    // The device is switched to raw reports before the driver is built, because
                    // the driver reads and writes reports directly.
                    device.Mode = HidDevice.DeviceMode.RawReports;
                    Rewired.HID.Drivers.HIDDeviceDriver driver = Rewired.HID.Drivers.HIDDeviceDriver.GetDriver(driverId, new Rewired.HID.Drivers.HIDDeviceDriver.InitArgs(Rewired.ReInput.configVars.updateLoop, device.ConnectionType, 65535, -65535, -1, 4500, device.MaxInputReportSize, device.MaxOutputReportSize, device.WriteOutputReport, reportHandler.WriteReport));
                    if (driver != null) {
                        AxisNamedDevice joystick = AxisNamedDevice.Create(device, driver, reportHandler);
                        if (joystick == null) {
                            // The throw is caught below, which sends the device to the default
                            // path.
                            throw new System.Exception();
                        }
                        return joystick;
                    }
                }
                if (!isJoystick) {
                    return null;
                }
            }
        } catch {
        }
        // Restores event mode, because the driver path may already have switched the device to raw
        // reports before failing.
        if (device.Mode != HidDevice.DeviceMode.InputEvents) {
            device.Mode = HidDevice.DeviceMode.InputEvents;
        }
        return DefaultJoystickFactory.Create(device);
    }
    /// <summary>
    /// `_joystickCount` is derived from the new array's length, so the two fields change together.
    /// Passing the same array reference changes nothing.
    /// </summary>
    private void SetJoysticks(HidJoystick[] joysticks) {
        if (_joysticks == joysticks) {
            return;
        }
        _joysticks = joysticks;
        _joystickCount = Joysticks.Length;
    }
    /// <summary>
    /// Finds a controller by reference among the published joysticks. Returns -1 when there is no
    /// array or no match.
    /// </summary>
    private int IndexOfJoystick(InputController controller) {
        if (_joysticks == null) {
            return -1;
        }
        for (int i = 0; i < _joystickCount; i++) {
            if (_joysticks[i] == controller) {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Returns the first non-null joystick with the given InstanceGuid, or -1 for a null array or
    /// no match.
    /// </summary>
    private int IndexOfDevice(HidJoystick[] joysticks, System.Guid instanceGuid) {
        if (joysticks == null) {
            return -1;
        }
        for (int i = 0; i < joysticks.Length; i++) {
            if (joysticks[i] == null) {
                continue;
            }
            if (joysticks[i].InstanceGuid == instanceGuid) {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Clearing first disposes every joystick and nulls `_joysticks`. The refresh that follows then
    /// finds no existing match and creates all joysticks anew.
    /// </summary>
    private void ResetJoysticks() {
        ClearJoysticks();
        RefreshJoysticks();
    }
    private void ClearJoysticks() {
        for (int i = 0; i < _joystickCount; i++) {
            if (_joysticks[i] != null) {
                _joysticks[i].Dispose();
            }
        }
        _joysticks = null;
        _joystickCount = 0;
    }
    /// <summary>
    /// The finalizer passes false, so it only marks the object disposed and never touches the
    /// joysticks.
    /// </summary>
    ~JoystickManager() {
        Dispose(false);
    }
    public void Dispose() {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Repeated calls return at once, so the joysticks are disposed only on the first call with
    /// `disposing` true.
    /// </summary>
    private void Dispose(bool disposing) {
        if (_disposed) {
            return;
        }
        if (disposing) {
            ClearJoysticks();
        }
        _disposed = true;
    }
    /// <summary>
    /// Identifies a logical device by its IOKit service handle plus the element index it was opened
    /// on. `RemoveDuplicateDevices` compares these keys.
    /// </summary>
    private struct DeviceKey {
        public uint DeviceService;
        public int LogicalDeviceIndex;
        public DeviceKey(uint deviceSvc, int logicalDeviceIndex) {
            DeviceService = deviceSvc;
            LogicalDeviceIndex = logicalDeviceIndex;
        }
    }
    private sealed class DeviceListHolder {
        public System.Collections.Generic.List<HidDevice> Devices;
        public DeviceListHolder() {
        }
    }
    /// <summary>
    /// Holds the list and the index the duplicate predicate reads. `RemoveDuplicateDevices` changes
    /// `index` between calls to `keys.FindIndex`.
    /// </summary>
    private sealed class DeviceMatcher {
        public JoystickManager.DeviceListHolder holder;
        public int index;
        public DeviceMatcher() {
        }
        public bool MatchesDeviceKey(JoystickManager.DeviceKey key) {
            return key.DeviceService == holder.Devices[index].DeviceService && key.LogicalDeviceIndex == holder.Devices[index].LogicalDeviceIndex;
        }
    }
}
