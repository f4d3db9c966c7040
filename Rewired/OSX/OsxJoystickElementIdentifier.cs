/*
 * Shows live diagnostic text in a GUIText for macOS HID game controllers: each device's identity,
 * its element counts and the current axis, hat and button values of one selected device.
 * Initialize must run first, because it creates the HID manager whose callbacks feed everything
 * else. The attach and detach callbacks only set a dirty flag, and the next Update polls the
 * manager and rebuilds the list of JoystickInfo caches. Element-change callbacks write raw values
 * into the matching cache, and each Update rebuilds the whole text from those caches, with the +
 * and - keys choosing which device is shown.
 */
using Rewired;
using Rewired.Interfaces;
using Rewired.Internal;
using Rewired.Utils;
using System;
using System.Collections.Generic;
using KeyCode = UnityEngine.KeyCode;


internal sealed class OsxJoystickElementIdentifier : IElementIdentifierTool
{
    /// <summary>
    /// Stores the output target and creates the HID manager with the three callbacks bound to this
    /// instance, so _joystick stays null until this runs, and Update and polling depend on it.
    /// </summary>
    public void Initialize(GUIText guiText)
    {
        _guiText = guiText;

        // Initialize OS-specific functions
        _joystick = new MacHidDeviceManager(
            true, true,
            new ElementChangedCallback(OnElementChanged),
            new AttachedCallback(OnDeviceAttached),
            new DetachedCallback(OnDeviceDetached)
        );
    }

    public void Start()
    {
    }

    public void Update()
    {
        // The text is rebuilt from scratch every frame and pushed to the GUI at once, so the
        // header alone is shown when the early return below fires because there are no devices.
        _text = "OSX Joystick Element Identifier" + "\n\n";
        _guiText.text = _text;

        if (_deviceListDirty)
        {
            // The rebuild is deferred to here from the attach and detach callbacks, and the
            // selection goes back to the first device because the new list can be shorter or
            // ordered differently.
            PollControllers();
            _deviceListDirty = false;
            _currentJoystickIndex = 0;
        }

        // Change monitored joystick
        if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Equals) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Plus) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.KeypadPlus))
        {
            // The index is moved freely here and only brought into range after the device count is
            // known below.
            _currentJoystickIndex++;
        }
        if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.KeypadMinus) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Minus))
        {
            _currentJoystickIndex--;
        }

        // A null list, before the first poll, counts as zero devices.
        var count = (_joysticks != null) ? _joysticks.Count : 0;
        if (count == 0)
        {
            return;
        }

        // Select joystick to monitor
        if (_currentJoystickIndex >= 0)
        {
            if (_currentJoystickIndex >= count)
            {
                _currentJoystickIndex = 0;
            }
        }
        else
        {
            _currentJoystickIndex = (count - 1);
        }

        _text = _text + count + " connected devices:\n";
        for (var i = 0; i < count; i++)
        {
            _text += _joysticks[i].Joystick.ProductName + "\n";
        }
        _text += "\n";

        // The index is in range from here on, so indexing the cache list cannot fail.
        var cs = _joysticks[_currentJoystickIndex];
        var device = cs.Joystick;
        _text = _text + "Current OSX device " + _currentJoystickIndex + ": " + device.ProductName + "\n";
        _text += "(Press + or - to change monitored device id.)" + "\n\n";

        PrintValue("Product Name", device.ProductName);
        PrintValue("Manufacturer", device.Manufacturer);
        PrintValue("Vendor Id", device.VendorId);
        PrintValue("Product Id", device.ProductId);
        PrintValue("Serial Number", device.SerialNumber);
        _text += "\n";

        if (device.Type == JoystickType.Default)
        {
            // Reads AxisCount through the DefaultJoystickFactory cast; JoystickInfo sizes its
            // Sticks array from the same value.
            PrintValue("Stick Count", ((DefaultJoystickFactory) device).AxisCount);
        }

        PrintValue("Axis Count", device.AxisCount);
        PrintValue("Button Count", device.ButtonCount);
        PrintValue("Hat Count", device.HatCount);
        _text += "\n";

        if (device.Type == JoystickType.Default)
        {
            // Uses the same expression as JoystickInfo.StickCount, so j stays within the bounds of
            // cs.Sticks.
            var stickCount = ((DefaultJoystickFactory) device).AxisCount;

            for (var j = 0; j < stickCount; j++)
            {
                var stick = cs.Sticks[j];

                var prefix = "Stick " + j;
                var tagPref = prefix + " Axis ";

                // Axes
                PrintValue(tagPref + "X:", stick.XValue);
                PrintValue(tagPref + "Y:", stick.YValue);

                for (var i = 0; i < stick.OtherAxisCount; i++)
                {
                    PrintValue(tagPref + "Other " + i, stick.OtherAxisValues[i]);
                }

                // Hats
                tagPref = prefix + "Hat ";
                for (var i = 0; i < stick.ButtonCount; i++)
                {
                    // Unset entries show as -1, the value StickState starts every entry with.
                    PrintValue(tagPref + i, stick.ButtonMappings[i]);
                }
            }
        }

        // Axis-named devices are read directly from the device object instead of from the cached
        // StickState values.
        if (device.Type == JoystickType.AxisNamed)
        {
            var namedDevice = (AxisNamedDevice) device;

            // Axes
            for (var i = 0; i < device.AxisCount; i++)
            {
                PrintValue(" Axis " + i + ":", namedDevice.GetAxisValue(i) + " (" + namedDevice.GetAxisName(i) + ")");
            }

            // Hats
            for (var i = 0; i < device.HatCount; i++)
            {
                PrintValue(" Hat " + i + ":", namedDevice.GetHatValue(i));
            }
        }

        // Buttons
        var buttonText = "";
        // Builds a comma-separated list, for example "0, 3: 0.50" when button 0 is pressed and
        // button 3 is a pressure-sensitive button at half pressure.
        for (var i = 0; i < cs.ButtonCount; i++)
        {
            var button = cs.Buttons[i];

            // Check pressure sensitivity
            if (button.IsPressureSensitive)
            {
                var pressure = button.Pressure;

                if (pressure != 0.0f)
                {
                    // Only print comma if set
                    if (buttonText != "")
                    {
                        buttonText += ", ";
                    }
                    buttonText = buttonText + i + ": " + pressure.ToString("f2");
                }
                // Pressure-sensitive buttons are listed only through their pressure and skip the
                // IsPressed branch, so they never appear twice.
                continue;
            }

            if (button.IsPressed)
            {
                if (buttonText != "")
                {
                    buttonText += ", ";
                }
                buttonText += i;
            }
        }
        PrintValue("Buttons ", buttonText);

        _guiText.text = _text;
    }

    /// <summary>
    /// Appends one "label = value" line to _text, so PrintValue("Vendor Id", 42) adds "Vendor Id =
    /// 42", and a null value prints as NULL instead of throwing on ToString.
    /// </summary>
    private void PrintValue(string label, object value)
    {
        if (value == null)
        {
            value = "NULL";
        }
        _text += label + " = " + value.ToString() + '\n';
    }

    /// <summary>
    /// Clears the field after disposing, so a second call does nothing.
    /// </summary>
    public void OnDestroy()
    {
        if (_joystick != null)
        {
            _joystick.Dispose();
            _joystick = null;
        }
    }

    #region -----

    private void PollControllers()
    {
        JoyPollAndCreate(DoPollForControllers());
    }

    /// <summary>
    /// Replaces the whole cache list with new JoystickInfo objects, so values cached earlier are
    /// dropped and fill in again only as element-change callbacks arrive; each device found is also
    /// logged.
    /// </summary>
    private void JoyPollAndCreate(List<HidJoystick> inList)
    {
        // Reset list
        _joysticks = new List<JoystickInfo>();

        // Add joysticks
        for (int i = 0; i < inList.Count; i++)
        {
            _joysticks.Add(new JoystickInfo(inList[i]));

            var msg = "Found joystick! :\n";
            msg += "ProductName: \"" + inList[i].ProductName + "\"\n";
            msg += "Manufacturer: \"" + inList[i].Manufacturer + "\"";
            Logger.Log(msg);
        }
    }

    private List<HidJoystick> DoPollForControllers()
    {
        // Its returned count is discarded; the call is made before GetDevices, and the result is
        // copied into a new list.
        _joystick.UpdateAndGetDeviceCount();
        return new List<HidJoystick>(_joystick.GetDevices());
    }

    /// <summary>
    /// Both attach and detach only set this flag, so a burst of events leads to a single rebuild on
    /// the next Update.
    /// </summary>
    public void MarkRefreshPending()
    {
        _deviceListDirty = true;
    }

    public void MarkRefreshPendingOnRemoval()
    {
        _deviceListDirty = true;
    }

    /// <summary>
    /// Finds the cache whose Joystick is the same object as the reporting device and forwards the
    /// raw element type, indices and value to it; events that arrive before the first poll, or for
    /// devices not in the list, are ignored.
    /// </summary>
    private void OnElementChanged(InputController device, int elementType, int stickIndex, int elementIndex, int value)
    {
        if (device == null || _joysticks == null)
        {
            return;
        }

        for (var i = 0; i < _joysticks.Count; i++)
        {
            if (ReferenceEquals(_joysticks[i].Joystick, device))
            {
                // The int element type is cast straight to ElementKind, so it relies on the enum's
                // numeric values; an invalid type or index throws from SetElementValue.
                _joysticks[i].SetElementValue((ElementKind) elementType, stickIndex, elementIndex, value);
            }
        }
    }

    private void OnDeviceAttached()
    {
        MarkRefreshPending();
    }

    private void OnDeviceDetached()
    {
        MarkRefreshPendingOnRemoval();
    }

    // Platform-specific
    private MacHidDeviceManager _joystick;
    private GUIText _guiText;

    // Current joystick
    private List<OsxJoystickElementIdentifier.JoystickInfo> _joysticks;
    private string _text;

    private int _currentJoystickIndex;
    private bool _deviceListDirty;

    /// <summary>
    /// Class stores values acquired from the joystick.
    /// </summary>
    private class JoystickInfo
    {
        // Cached buttons
        public readonly ButtonState[] Buttons;

        // Number of sticks
        public readonly int StickCount;

        public int AxisCount;
        public int HatCount;
        public int ButtonCount;
        public int ElementSlotCount;
        public int RemainingAxes;
        public int RemainingButtons;
        public int RemainingHats;

        public int LastStickIndex;
        public int LastButtonIndex;

        // Underlying device
        public readonly HidJoystick Joystick;

        // Cached sticks
        public readonly StickState[] Sticks;

        /// <summary>
        /// Caches the element state of a device.
        /// </summary>
        /// <param name="joy">Joystick platform object.</param>
        public JoystickInfo(HidJoystick joy)
        {
            Joystick = joy;

            // Only Default-type devices get sticks; for other types StickCount is 0 and Sticks
            // stays null.
            StickCount = (joy.Type == JoystickType.Default) ? ((DefaultJoystickFactory) joy).AxisCount : 0;

            AxisCount = joy.AxisCount;
            HatCount = joy.HatCount;
            ButtonCount = joy.ButtonCount;
            // The Remaining counters start equal to the totals.
            RemainingAxes = AxisCount;
            RemainingButtons = ButtonCount;
            RemainingHats = HatCount;

            // Both Last indices start at -1.
            LastStickIndex = -1;
            LastButtonIndex = -1;

            // For example, 12 buttons and 2 hats give 12 + 16 = 28 slots.
            ElementSlotCount = ButtonCount + (HatCount * 8);

            // Cache sticks in arrays
            if (StickCount > 0)
            {
                if (joy.Type == JoystickType.Default)
                {
                    Sticks = new StickState[StickCount];
                    for (var i = 0; i < StickCount; i++)
                    {
                        Sticks[i] = new StickState(((DefaultJoystickFactory) joy).GetAxis(i));
                    }
                }
            }

            // Cache buttons
            if (ButtonCount > 0)
            {
                Buttons = new ButtonState[ButtonCount];
                for (var i = 0; i < ButtonCount; i++)
                {
                    // Pressure sensitivity is fixed per button when it is cached, and it decides
                    // how RawValue is turned into Pressure and IsPressed.
                    Buttons[i] = new ButtonState(joy.IsButtonPressureSensitive(i));
                }
            }
        }


        public void SetElementValue(ElementKind elementType, int stickIndex, int index, int value)
        {
            // Buttons do not belong to a stick, so they are stored before the stick index is
            // checked.
            if (elementType == ElementKind.Button)
            {
                SetButtonValue(index, value);
                return;
            }

            // Every other element must arrive with a valid stick index.
            if (stickIndex < 0 || stickIndex >= StickCount)
            {
                throw new System.ArgumentOutOfRangeException("stickIndex");
            }

            var stick = Sticks[stickIndex];

            if (elementType == ElementKind.XAxis)
            {
                if (stick.HasXAxis == false)
                {
                    throw new Exception("Stick " + stickIndex + " has no X-Axis but a value was assigned to it!");
                }
                stick.XValue = value;
                return;
            }

            if (elementType == ElementKind.YAxis)
            {
                if (stick.HasYAxis == false)
                {
                    throw new Exception("Stick " + stickIndex + " has no Y-Axis but a value was assigned to it!");
                }
                stick.YValue = value;
                return;
            }

            if (elementType == ElementKind.OtherAxis)
            {
                stick.SetOtherAxisValue(index, value);
                return;
            }

            // Hat values are kept in the stick's ButtonMappings array, which is sized from the
            // stick's POV count.
            if (elementType == ElementKind.Hat)
            {
                stick.SetButtonMapping(index, value);
                return;
            }

            throw new System.ArgumentOutOfRangeException("elementType");
        }

        /// <summary>
        /// Range-checks against ButtonCount; when ButtonCount is 0 every index fails here, before
        /// the null Buttons array is touched.
        /// </summary>
        private void SetButtonValue(int index, int value)
        {
            if (index < 0 || index >= ButtonCount)
            {
                throw new System.ArgumentOutOfRangeException("index");
            }

            Buttons[index].RawValue = value;
        }

        /// <summary>
        /// Returns a cached stick
        /// </summary>
        private StickState GetStick(int index)
        {
            // Stick index out of range
            if (index < 0 || index >= StickCount)
            {
                return null;
            }

            if (index >= 4)
            {
                return null;
            }

            return Sticks[index];
        }

        public class StickState
        {
            public readonly bool HasXAxis;
            public readonly bool HasYAxis;

            public readonly int OtherAxisCount;
            public readonly int ButtonCount;

            public int XValue;
            public int YValue;
            public readonly int[] OtherAxisValues;
            public readonly int[] ButtonMappings;

            /// <summary>
            /// Records which axes exist and how many other axes and POVs the stick has; the arrays
            /// are created only when their count is positive, so they stay null for a count of 0.
            /// </summary>
            public StickState(HidElementSet stick)
            {
                this.HasXAxis = (stick.XAxis == null) ? false : true;
                this.HasYAxis = (stick.YAxis == null) ? false : true;
                this.OtherAxisCount = stick.OtherAxisCount;
                // ButtonCount here counts POV hats, not buttons.
                this.ButtonCount = stick.PovCount;

                if (OtherAxisCount > 0)
                {
                    this.OtherAxisValues = new int[this.OtherAxisCount];
                }

                if (ButtonCount > 0)
                {
                    this.ButtonMappings = new int[this.ButtonCount];
                    for (var i = 0; i < ButtonCount; i++)
                    {
                        // Starts each hat at -1, so a hat that has never reported shows -1 rather
                        // than 0.
                        ButtonMappings[i] = -1;
                    }
                }
            }

            /// <summary>
            /// The bounds check also covers a null OtherAxisValues, because OtherAxisCount is 0
            /// then.
            /// </summary>
            public void SetOtherAxisValue(int index, int value)
            {
                if (index < 0 || index >= OtherAxisCount)
                {
                    throw new System.ArgumentOutOfRangeException("index");
                }

                OtherAxisValues[index] = value;
            }

            public void SetButtonMapping(int index, int value)
            {
                if (index < 0 || index >= ButtonCount)
                {
                    throw new System.ArgumentOutOfRangeException("index");
                }

                ButtonMappings[index] = value;
            }
        }

        /// <summary>
        /// Cached Button or Key
        /// </summary>
        public class ButtonState
        {
            /// <summary>
            /// Can this cached button report pressure?
            /// </summary>
            public readonly bool IsPressureSensitive;

            /// <summary>
            /// Normalized button value on the interval [0.0, 1.0]
            /// </summary>
            public float Pressure;

            /// <summary>
            /// Button is on or off
            /// </summary>
            public bool IsPressed;

            /// <summary>
            /// Raw button value; 65536 maps to full pressure.
            /// </summary>
            private int _rawValue;
            public int RawValue
            {
                get
                {
                    return _rawValue;
                }
                set
                {
                    // The raw value is stored as given, while Pressure and IsPressed are derived
                    // from it.
                    _rawValue = value;

                    if (IsPressureSensitive == true)
                    {
                        // Zero and negative values count as released, with pressure 0.
                        if (value <= 0)
                        {
                            Pressure = 0.0f;
                            IsPressed = false;
                            return;
                        }

                        // For example, 32768 gives 0.5, and 70000 gives about 1.07, which is
                        // clamped to 1.0.
                        Pressure = MathTools.Clamp((value / 65536.0f), 0f, 1f);
                        IsPressed = true;
                        return;
                    }

                    // Buttons without pressure sensitivity report only full or zero pressure,
                    // following whether the raw value is positive.
                    IsPressed = (value > 0) ? true : false;
                    Pressure = (IsPressed == true) ? 1.0f : 0.0f;
                }
            }

            public ButtonState(bool isPressureSensitive)
            {
                IsPressureSensitive = isPressureSensitive;
            }

            /// <summary>
            /// Copies the state fields but not IsPressureSensitive, which is readonly; a null
            /// source leaves this button unchanged.
            /// </summary>
            public void CopyFrom(ButtonState other)
            {
                if (other == null)
                {
                    return;
                }

                this.Pressure = other.Pressure;
                this.IsPressed = other.IsPressed;
                this._rawValue = other._rawValue;
            }
        }
    }

    /// <summary>
    /// The numeric values must match the element type ints passed to OnElementChanged, because it
    /// casts them directly to this enum.
    /// </summary>
    private enum ElementKind
    {
        XAxis = 0,
        YAxis = 1,
        OtherAxis = 2,
        Hat = 3,
        Button = 4
    }

    #endregion
}
