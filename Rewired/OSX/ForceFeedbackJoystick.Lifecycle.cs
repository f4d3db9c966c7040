/*
 * Ties force feedback into the base device lifecycle: commit first builds and starts the
 * constant-force effect, and release first frees it.
 */
using System;

internal partial class ForceFeedbackJoystick : DeviceBase, IForceFeedback {

    public ForceFeedbackJoystick(IntPtr deviceRef, DeviceCapabilities capabilities) : base(deviceRef, capabilities) { }

    protected override void Commit() {
        CreateConstantForceEffect();
        base.Commit();
    }

    protected override bool ReleaseFFDevice() {
        ReleaseAllFFDevice();
        return base.ReleaseFFDevice();
    }
}
