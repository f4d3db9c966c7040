using System;

internal partial class ForceFeedbackJoystick {
    // The constant-force effect object; zero while none is loaded.
    private IntPtr _ffEffect;

    // One strength per motor, held in the base's value buffer.
    private int _motorCount { get { return MotorCount; } }
    private float[] _motorStrengths { get { return valueBuffer; } }
    private IntPtr _deviceReference { get { return deviceHandle; } }
    private bool IsFFCapable { get { return HasDeviceHandle; } }
    private bool FFEffectLoaded { get { return _ffEffect != IntPtr.Zero; } }
    // A new effect is built on the next Update.
    private bool NewEffectNoStart { get { return isDirty; } set { isDirty = value; } }
}
