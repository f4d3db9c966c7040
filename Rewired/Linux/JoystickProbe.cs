/*
 * Exposes a Linux evdev input device as a joystick with buttons, axes, hats and two-motor rumble.
 * Initialize queries the device's capability bitmasks through BuildElements and then indexes the
 * resulting elements by event code in lookup dictionaries. Each Update sets the update loop on
 * every button, calls ProcessInputEvents, and then sends any rumble request queued since the last
 * frame. UpdateFinished must follow Update so that per-frame button press flags are cleared.
 * Rumble setters only change magnitudes and raise vibrationPending, so at most one upload-and-play
 * happens per Update, using whichever magnitudes were set last.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Rewired.Utils.Classes.Data;

internal partial class JoystickProbe : DeviceMatcher, IDisposable, InputDevice, HardwareJoystick
{
    private const int eventBatchSize = 32;
    /// <summary>
    /// Absolute axis codes above this are never turned into axes, even though the absolute bitmask
    /// in BuildElements is sized for codes 0 to 63.
    /// </summary>
    private const int maxAbsoluteAxisCode = 46;
    private int joystickId;
    private bool elementsInitialized;
    private int joystickButtonCount;
    private int joystickNativeAxisCount;
    private int joystickHatCount;
    private int specialDataState;
    private AxisElement[] joystickAxes;
    private ButtonElement[] joystickButtons;
    private AxisAngleElement[] joystickHats;
    private NullInputElement deviceDetails;
    private Dictionary<int, AxisElement> joystickAxisLookup;
    private Dictionary<int, ButtonElement> joystickButtonLookup;
    private Dictionary<int, AxisAngleElement> joystickHatLookup;
    private bool anyActiveLatched;
    private AbsInfoBuffer absInfo;
    private NativeBuffer keyStateBuffer;
    private NativeInputDefs.input_event[] events;
    private int eventsSize;
    private int eventSize;
    private NativeBuffer eventWriteBuffer;
    private FfRumbleEffect vibrationEvent;
    /// <summary>
    /// Shared by all instances; it is read and incremented through NextJoystickId.
    /// </summary>
    private static int joystickIdCounter;
    private bool disposed;

    public bool IsReady
    {
        // True only if BuildElements got all three capability bitmasks and found at least one
        // button, axis or hat.
        get
        {
            if (!elementsInitialized) return false;
            return HasAnyElement ? true : false;
        }
    }

    public int ButtonCount { get { return joystickButtonCount; } }

    public int AxisCount { get { return joystickNativeAxisCount; } }

    public int HatCount { get { return joystickHatCount; } }

    public int SpecialDataState { get { return specialDataState; } }

    public AxisElement[] Axes { get { return joystickAxes; } }

    public ButtonElement[] Buttons { get { return joystickButtons; } }

    public AxisAngleElement[] Hats { get { return joystickHats; } }

    public NullInputElement DeviceDetails { get { return deviceDetails; } }

    public override JoystickSourceType Mapping { get { return JoystickSourceType.LinuxEvdev; } }

    /// <summary>
    /// Post-increment, so the first instance gets id 0, the next gets 1, and so on.
    /// </summary>
    private static int NextJoystickId { get { return joystickIdCounter++; } }

    public JoystickProbe(InputDeviceKey deviceInfo) : base(deviceInfo)
    {
        joystickId = NextJoystickId;
    }

    protected override void Initialize()
    {
        absInfo = new AbsInfoBuffer();
        // Key codes go up to 767, and GetKeyBit reads byte keyCode / 8, which is at most 95, so
        // this 768-byte buffer covers every code.
        keyStateBuffer = new NativeBuffer(768);
        // One slot per event read at a time, 32 in all.
        events = new NativeInputDefs.input_event[eventBatchSize];
        // This is the byte size of the whole batch, 32 times the size of one event, while
        // eventSize is the size of a single event.
        eventsSize = events.Length * Marshal.SizeOf(typeof(NativeInputDefs.input_event));
        eventSize = Marshal.SizeOf(typeof(NativeInputDefs.input_event));
        BuildElements();
        // If the capability queries failed, the element arrays are empty, so no lookups or rumble
        // buffers are created.
        if (!IsReady) return;

        if (joystickButtonCount > 0)
        {
            joystickButtonLookup = new Dictionary<int, ButtonElement>();
            for (int i = 0; i < joystickButtonCount; i++)
            {
                // Add would throw on a duplicate key, but BuildElements visits each key code at
                // most once across its three disjoint ranges.
                joystickButtonLookup.Add(joystickButtons[i].KeyCode, joystickButtons[i]);
            }
        }
        if (joystickNativeAxisCount > 0)
        {
            joystickAxisLookup = new Dictionary<int, AxisElement>();
            for (int i = 0; i < joystickNativeAxisCount; i++)
            {
                // An absolute and a relative axis can share a code (ABS_X and REL_X); the absolute
                // one, added first, keeps it.
                if (!joystickAxisLookup.ContainsKey(joystickAxes[i].KeyCode)) joystickAxisLookup.Add(joystickAxes[i].KeyCode, joystickAxes[i]);
            }
        }
        if (joystickHatCount > 0)
        {
            joystickHatLookup = new Dictionary<int, AxisAngleElement>();
            for (int i = 0; i < joystickHatCount; i++)
            {
                // Hat keys are the first codes of pairs (16, 18, 20, 22), so they never collide.
                joystickHatLookup.Add(joystickHats[i].KeyCode, joystickHats[i]);
            }
        }
        if (SupportsVibration)
        {
            vibrationEvent = new FfRumbleEffect();
            // Holds exactly one input_event, which PlayEffect fills and writes to the device.
            eventWriteBuffer = new NativeBuffer(Marshal.SizeOf(typeof(NativeInputDefs.input_event)));
        }
    }

    public override void Update(Rewired.UpdateLoopType updateLoop)
    {
        for (int i = 0; i < joystickButtonCount; i++)
        {
            // This runs before event processing, so that state changes read this frame are
            // credited to the current loop.
            joystickButtons[i].SetUpdateLoop(updateLoop);
        }
        ProcessInputEvents();
        if (vibrationPending)
        {
            ApplyVibration();
            // The flag is cleared even when ApplyVibration returns early on an inactive device, so
            // that request is not retried.
            vibrationPending = false;
        }
    }

    public override void UpdateFinished()
    {
        for (int i = 0; i < joystickButtonCount; i++)
        {
            joystickButtons[i].ClearPressedThisFrame();
        }
    }

    public override void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors)
    {
        if (motorIndex < 0) return;
        // Only motors 0 and 1 are handled below; any higher index under MotorCount just re-sends
        // the current magnitudes.
        if (motorIndex >= MotorCount) return;
        if (!SupportsVibration) return;
        if (stopOtherMotors)
        {
            vibrationEvent.WeakMagnitude = 0;
            vibrationEvent.StrongMagnitude = 0;
        }
        // The cast truncates; for example, a level of 0.5 gives 32767.5, which is stored as 32767.
        ushort level = (ushort)(Rewired.Utils.MathTools.Clamp01(motorLevel) * 65535f);
        switch (motorIndex)
        {
            case 0:
                vibrationEvent.StrongMagnitude = level;
                break;
            case 1:
                vibrationEvent.WeakMagnitude = level;
                break;
        }
        vibrationPending = true;
    }

    /// <summary>
    /// The first argument drives WeakMagnitude (motor 1) and the second drives StrongMagnitude
    /// (motor 0).
    /// </summary>
    public void SetRumble(float motor1Level, float motor0Level)
    {
        if (!SupportsVibration) return;
        vibrationEvent.StrongMagnitude = (ushort)(Rewired.Utils.MathTools.Clamp01(motor0Level) * 65535f);
        vibrationEvent.WeakMagnitude = (ushort)(Rewired.Utils.MathTools.Clamp01(motor1Level) * 65535f);
        vibrationPending = true;
    }

    public override void StopVibration()
    {
        // The zero magnitudes are only sent on the next Update, like any other rumble request.
        SetRumble(0f, 0f);
    }

    private void ApplyVibration()
    {
        // Both magnitudes stay in vibrationEvent, so the next successful Update still sends them.
        if (!IsActive) return;
        UploadEffect(vibrationEvent);
        PlayEffect(vibrationEvent);
    }

    private void UploadEffect(ff_effect effect)
    {
        if (effect == null) return;
        // Upload runs before PlayEffect, so the effect id PlayEffect reads from Id is whatever
        // the upload left there.
        HidNativeApi.IoControl(Handle, NativeInputDefs.GetUploadEffectRequest(), (IntPtr)effect);
    }

    private void PlayEffect(ff_effect effect)
    {
        // This relies on type, code and value following each other in input_event as 2, 2 and 4
        // bytes, starting at the Type offset.
        int offset = InputEventLayout.Offsets.Type;
        eventWriteBuffer.Write((ushort)21, offset); // force feedback event type
        offset += 2;
        eventWriteBuffer.Write((ushort)effect.Id, offset); // effect id
        offset += 2;
        eventWriteBuffer.Write(1, offset); // play once
        // Any timestamp bytes in the buffer are sent as they are; only type, code and value are
        // written here.
        NativeFileApi.Write(Handle, (IntPtr)eventWriteBuffer, eventWriteBuffer.Length);
    }

    public int JoystickId { get { return joystickId; } }

    public bool HasAnyElement
    {
        get
        {
            if (joystickButtonCount > 0) return true;
            if (joystickNativeAxisCount > 0) return true;
            if (joystickHatCount > 0) return true;
            return false;
        }
    }

    public Rewired.InputSource SourceKind { get { return Rewired.InputSource.Linux; } }

    /// <summary>
    /// Has any element been active? Once true, stays true.
    /// </summary>
    public bool AnyActive
    {
        get
        {
            // The latch is never reset, so after the first activity this check costs nothing.
            if (anyActiveLatched) return true;
            for (int i = 0; i < joystickNativeAxisCount; i++)
            {
                if (joystickAxes[i].WasActive)
                {
                    anyActiveLatched = true;
                    return true;
                }
            }
            for (int i = 0; i < joystickButtonCount; i++)
            {
                if (joystickButtons[i].WasActive)
                {
                    anyActiveLatched = true;
                    return true;
                }
            }
            for (int i = 0; i < joystickHatCount; i++)
            {
                if (joystickHats[i].WasActive)
                {
                    anyActiveLatched = true;
                    return true;
                }
            }
            return false;
        }
    }

    public void SetJoystickId(int id)
    {
        joystickId = id;
    }

    public float GetAxisValue(int index)
    {
        if (index < 0 || index >= joystickNativeAxisCount) return 0f;
        return joystickAxes[index].NormalizedValue;
    }

    public int GetAxisRawValue(int index)
    {
        if (index < 0 || index >= joystickNativeAxisCount) return 0;
        return joystickAxes[index].RawValue;
    }

    public bool GetButtonValue(int index)
    {
        if (index < 0 || index >= joystickButtonCount) return false;
        return joystickButtons[index].IsPressed;
    }

    public int GetHatValue(int index)
    {
        // -1 marks an invalid index, as opposed to a real angle such as 0.
        if (index < 0 || index >= joystickHatCount) return -1;
        return joystickHats[index].AngleCentidegrees;
    }

    private void BuildElements()
    {
        // Each call gives the number of native longs needed to hold bits 0 up to the given highest
        // code; the byte sizes then multiply by the long size.
        int keyLongs = HidNativeMath.LongsForBits(767);
        int absLongs = HidNativeMath.LongsForBits(63);
        int relLongs = HidNativeMath.LongsForBits(15);
        int keyBitsSize = keyLongs * HidNativeMath.BytesPerLong;
        int absBitsSize = absLongs * HidNativeMath.BytesPerLong;
        int relBitsSize = relLongs * HidNativeMath.BytesPerLong;
        IntPtr keyBits = Marshal.AllocHGlobal(keyBitsSize);
        IntPtr absBits = Marshal.AllocHGlobal(absBitsSize);
        IntPtr relBits = Marshal.AllocHGlobal(relBitsSize);
        List<AxisElement> joystickAxesList = new List<AxisElement>();
        List<ButtonElement> joystickButtonsList = new List<ButtonElement>();
        List<AxisAngleElement> joystickHatsList = new List<AxisAngleElement>();
        // This fills keyStateBuffer before the loops below, so each button starts with its current
        // pressed state.
        ReadKeyState(keyStateBuffer);
        try
        {
            // elementsInitialized is set only if all three bitmask queries succeed; otherwise the
            // arrays built after the finally block are empty.
            if (HidNativeApi.IoControl(Handle, NativeInputDefs.GetBitsRequest(EV_KEY, keyBitsSize), keyBits) >= 0
                && HidNativeApi.IoControl(Handle, NativeInputDefs.GetBitsRequest(EV_ABS, absBitsSize), absBits) >= 0
                && HidNativeApi.IoControl(Handle, NativeInputDefs.GetBitsRequest(EV_REL, relBitsSize), relBits) >= 0)
            {
                // Joystick and gamepad buttons
                for (int code = 288; code <= 767; code++)
                {
                    if (HidNativeMath.IsBitSet(code, keyBits))
                    {
                        joystickButtonsList.Add(new ButtonElement(code, GetKeyBit(code, keyStateBuffer)));
                    }
                }
                // Miscellaneous buttons
                for (int code = 256; code < 288; code++)
                {
                    if (HidNativeMath.IsBitSet(code, keyBits))
                    {
                        joystickButtonsList.Add(new ButtonElement(code, GetKeyBit(code, keyStateBuffer)));
                    }
                }
                // Keys
                for (int code = 0; code < 256; code++)
                {
                    if (HidNativeMath.IsBitSet(code, keyBits))
                    {
                        joystickButtonsList.Add(new ButtonElement(code, GetKeyBit(code, keyStateBuffer)));
                    }
                }
                // Absolute axes, skipping the hat axes
                for (int code = 0; code <= maxAbsoluteAxisCode; code++)
                {
                    if (code == 16)
                    {
                        // The loop's increment then moves code to 24, so codes 16 through 23 are
                        // left for the hat loop.
                        code = 23;
                        continue;
                    }
                    if (!HidNativeMath.IsBitSet(code, absBits)) continue;
                    // An axis whose info cannot be read is left out rather than added without a
                    // range.
                    if (!ReadAbsInfo(code, absInfo)) continue;
                    joystickAxesList.Add(AxisElement.CreateAbsolute(code, absInfo));
                }
                // Relative axes
                for (int code = 0; code <= 15; code++)
                {
                    if (HidNativeMath.IsBitSet(code, relBits))
                    {
                        joystickAxesList.Add(CreateRelativeAxis(code));
                    }
                }
                // Hats as pairs of absolute axes
                for (int code = 16; code <= 23; code += 2)
                {
                    // A hat is added when either code of the pair is set; the pairs are (16,17),
                    // (18,19), (20,21) and (22,23).
                    if (!HidNativeMath.IsBitSet(code, absBits) && !HidNativeMath.IsBitSet(code + 1, absBits)) continue;
                    if (!ReadAbsInfo(code, absInfo)) continue;
                    // xAxisInfo is built while absInfo still holds the x axis result, because the
                    // next ReadAbsInfo overwrites the shared buffer.
                    AbsoluteAxisInfo xAxisInfo = new AbsoluteAxisInfo((IntPtr)absInfo);
                    if (!ReadAbsInfo(code + 1, absInfo)) continue;
                    joystickHatsList.Add(new AxisAngleElement(code, code + 1, xAxisInfo, absInfo));
                }
                // deviceDetails exists only when relative code 0 or 1 is present, and that choice
                // sets specialDataState to 1 or 0.
                if (HidNativeMath.IsBitSet(0, relBits) || HidNativeMath.IsBitSet(1, relBits))
                {
                    deviceDetails = new NullInputElement();
                }
                elementsInitialized = true;
            }
        }
        finally
        {
            // The native bitmasks are freed here even if a query throws, and the element lists are
            // turned into arrays only afterwards.
            if (keyBits != IntPtr.Zero) { Marshal.FreeHGlobal(keyBits); }
            if (absBits != IntPtr.Zero) { Marshal.FreeHGlobal(absBits); }
            if (relBits != IntPtr.Zero) { Marshal.FreeHGlobal(relBits); }
        }
        joystickButtons = joystickButtonsList.ToArray();
        joystickAxes = joystickAxesList.ToArray();
        joystickHats = joystickHatsList.ToArray();
        joystickButtonCount = joystickButtons.Length;
        joystickNativeAxisCount = joystickAxes.Length;
        joystickHatCount = joystickHats.Length;
        specialDataState = deviceDetails == null ? 0 : 1;
    }

    private void ReadCurrentState()
    {
        // All elements polled in this pass share one timestamp.
        double time = Rewired.ReInput.realTime;
        for (int i = 0; i < joystickNativeAxisCount; i++)
        {
            // Axes whose calibration reports no range are not polled here.
            if (!joystickAxes[i].Calibration.HasRange) continue;
            if (!ReadAbsInfo(joystickAxes[i].KeyCode, absInfo)) continue;
            absInfo.Refresh();
            joystickAxes[i].SetRawValue(absInfo.Value, time);
        }
        for (int i = 0; i < joystickHatCount; i++)
        {
            if (ReadAbsInfo(joystickHats[i].KeyCode, absInfo))
            {
                absInfo.Refresh();
                joystickHats[i].SetAxisValue(absInfo.Value, 0, time);
            }
            // ReadAbsInfo has already refreshed the buffer, so the y value is read without another
            // Refresh.
            if (ReadAbsInfo(joystickHats[i].SecondaryKeyCode, absInfo))
            {
                joystickHats[i].SetAxisValue(absInfo.Value, 1, time);
            }
        }
        // Buttons take their values from one key state snapshot taken after the axes and hats have
        // been read.
        ReadKeyState(keyStateBuffer);
        for (int i = 0; i < joystickButtonCount; i++)
        {
            joystickButtons[i].SetButtonValue(GetKeyBit(joystickButtons[i].KeyCode, keyStateBuffer), time);
        }
    }

    private bool ReadAbsInfo(int axisCode, AbsInfoBuffer buffer)
    {
        int result = HidNativeApi.IoControl(Handle, NativeInputDefs.GetAbsInfoRequest(axisCode), (IntPtr)buffer);
        // Refresh runs even if the query failed, so the buffer's view may hold stale data; callers
        // check the returned flag.
        buffer.Refresh();
        return result >= 0;
    }

    private bool ReadKeyState(NativeBuffer buffer)
    {
        int result = HidNativeApi.IoControl(Handle, NativeInputDefs.GetKeyStateRequest(buffer.Length), (IntPtr)buffer);
        if (result < 0) return false;
        return true;
    }

    private int GetKeyBit(int keyCode, NativeBuffer buffer)
    {
        int byteIndex = keyCode / 8;
        int bitIndex = keyCode % 8;
        // For keyCode 289, this tests bit 1 of byte 36.
        if ((buffer[byteIndex] & 1 << bitIndex) > 0) return 1;
        return 0;
    }

    private AxisElement CreateRelativeAxis(int axisCode)
    {
        // Only special devices listed by vendor and product id get their relative axes converted
        // to calibrated absolute ones; the range check always passes for callers that use codes 0
        // to 15.
        if (Rewired.HID.SpecialDevices.RequiresRelativeToAbsoluteAxisConversion((ushort)VendorId, (ushort)ProductId, (string)null) && axisCode >= 0 && axisCode <= 15)
        {
            float eventTimeout = Rewired.HID.SpecialDevices.GetRelativeToAbsoluteAxisEventTimeout((ushort)VendorId, (ushort)ProductId, (string)null);
            int min, max, zero;
            Rewired.HID.SpecialDevices.GetRelativeAxisRanges((ushort)VendorId, (ushort)ProductId, out min, out max, out zero);
            return AxisElement.CreateRelative(axisCode, new AxisCalibration(min, max, zero, eventTimeout));
        }
        // Any other device gets a relative axis with no calibration.
        return AxisElement.CreateUncalibrated(axisCode);
    }

    ~JoystickProbe()
    {
        Dispose(false);
    }

    protected override void Dispose(bool disposing)
    {
        // The flag makes repeat calls, including the one from the finalizer, do nothing.
        if (disposed) return;
        base.Dispose(disposing);
        disposed = true;
    }

    public void GetHatDebugData(int index, out string xText, out string yText)
    {
        xText = null;
        yText = null;
        // For an invalid index, both outputs stay null.
        if (index < 0 || index >= joystickHatCount) return;
        joystickHats[index].GetValueStrings(out xText, out yText);
    }

    public static bool IsSupportedDevice(ushort vendorId, ushort productId)
    {
        // The match uses only vendor and product id, with the name passed as null.
        return Rewired.HID.SpecialDevices.IsSupportedSpecialDevice(vendorId, productId, (string)null);
    }
}
