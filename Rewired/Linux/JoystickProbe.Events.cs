using System;

internal partial class JoystickProbe
{
    private const int EV_SYN = 0;
    private const int EV_KEY = 1;
    private const int EV_REL = 2;
    private const int EV_ABS = 3;
    private const int SYN_DROPPED = 3;

    /// <summary>
    /// The id/version attribute read at enumeration, in hex. 0 when it is missing or unreadable.
    /// </summary>
    public int ProductVersion
    {
        get
        {
            try { return Convert.ToInt32(Info.Version, 16); }
            catch { return 0; }
        }
    }

    /// <summary>
    /// Reads every pending input_event from the non-blocking device node, up to 32 at a time, and
    /// hands each to the element its code belongs to. SYN_DROPPED means the kernel's buffer
    /// overflowed and events were lost, so the whole state is polled again.
    /// </summary>
    private unsafe void ProcessInputEvents()
    {
        if (!HasHandle || events == null) return;
        double time = Rewired.ReInput.realTime;
        while (true)
        {
            int bytesRead;
            fixed (NativeInputDefs.input_event* buffer = events)
            {
                bytesRead = NativeFileApi.Read(Handle, (IntPtr)buffer, eventsSize);
            }
            // -1 with EAGAIN: nothing more to read.
            if (bytesRead < eventSize) return;
            int count = bytesRead / eventSize;
            for (int i = 0; i < count; i++)
            {
                HandleInputEvent(ref events[i], time);
            }
            if (bytesRead < eventsSize) return;
        }
    }

    private void HandleInputEvent(ref NativeInputDefs.input_event inputEvent, double time)
    {
        switch (inputEvent.Type)
        {
            case EV_KEY:
            {
                ButtonElement button;
                if (joystickButtonLookup != null && joystickButtonLookup.TryGetValue(inputEvent.Code, out button))
                {
                    button.SetButtonValue(inputEvent.Value, time);
                }
                break;
            }
            case EV_ABS:
            {
                AxisElement axis;
                if (joystickAxisLookup != null && joystickAxisLookup.TryGetValue(inputEvent.Code, out axis) && axis.Calibration.HasRange)
                {
                    axis.SetRawValue(inputEvent.Value, time);
                    break;
                }
                // Hats are keyed by their x code; the y code is the one after it.
                AxisAngleElement hat;
                if (joystickHatLookup == null || inputEvent.Code < 16 || inputEvent.Code > 23) break;
                int hatAxis = (inputEvent.Code - 16) % 2;
                if (joystickHatLookup.TryGetValue(inputEvent.Code - hatAxis, out hat))
                {
                    hat.SetAxisValue(inputEvent.Value, hatAxis, time);
                }
                break;
            }
            case EV_REL:
            {
                AxisElement axis;
                // Relative and absolute axes share one lookup; only the absolute ones have a range.
                if (joystickAxisLookup == null || !joystickAxisLookup.TryGetValue(inputEvent.Code, out axis) || axis.Calibration.HasRange) break;
                // A calibrated relative axis adds up its deltas; an uncalibrated one reports the last.
                if (axis.IsRelative) axis.AddValue(inputEvent.Value, time);
                else axis.SetRawValue(inputEvent.Value, time);
                break;
            }
            case EV_SYN:
            {
                if (inputEvent.Code == SYN_DROPPED) ReadCurrentState();
                break;
            }
        }
    }
}
