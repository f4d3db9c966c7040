/*
 * Drives one constant-force effect from per-motor strengths. SetVibration only records clamped
 * strengths; CreateConstantForceEffect, run on commit, frees any old effect, builds a new one from
 * motor 0's strength, then downloads and starts it. StopVibration zeroes strengths, then stops and
 * frees the effect. The helpers swallow exceptions, report success only for a Code0 status, and
 * share the _ffEffect handle.
 */
using System;
using Rewired.Utils;

using UInt32 = System.UInt32;

internal partial class ForceFeedbackJoystick {

    /// <summary>
    /// Out-of-range indexes and devices without force feedback are ignored silently; with
    /// stopOthers every other motor drops to zero first.
    /// </summary>
    public void SetVibration(int motorIndex, float value, bool stopOthers) {
        if(motorIndex < 0) return;

        if(motorIndex >= _motorCount) {
            return;
        }

        if(!IsFFCapable) return;

        if(stopOthers) {
            Array.Clear(_motorStrengths, 0, _motorStrengths.Length);
        }
        // Values are clamped to 0..1, so 1.4 is stored as 1 and -0.2 as 0.
        _motorStrengths[motorIndex] = MathTools.Clamp01(value);
        NewEffectNoStart = true;

    }

    public void StopVibration() {
        if(!IsFFCapable || _motorCount == 0) return;
        Array.Clear(_motorStrengths, 0, _motorStrengths.Length);
        TryStopFF();
        ReleaseAllFFDevice();

    }

    void CreateConstantForceEffect() {
        if(IsFFCapable && _motorCount > 0) {
            ReleaseAllFFDevice();
            EffectParams constantForceStruct = new EffectParams();
            constantForceStruct.size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(constantForceStruct);
            constantForceStruct.duration = uint.MaxValue;

            ForceData constantForce = new ForceData();
            // Only motor 0 drives the effect: a strength of 0.75 becomes magnitude 7500, and the
            // clamp keeps the result within 0..10000.
            constantForce.magnitude = (int)(_motorStrengths[0] * 10000f);
            constantForce.magnitude = MathTools.Clamp(constantForce.magnitude, 0, 10000);

            // The boxed force data is pinned so the native call gets a fixed address; the handle
            // is freed in finally whatever the outcome.
            var gchandle = System.Runtime.InteropServices.GCHandle.Alloc(constantForce, System.Runtime.InteropServices.GCHandleType.Pinned);
            constantForceStruct.data = gchandle.AddrOfPinnedObject();

            try {
                // A nonzero status or a null handle is turned into an exception, so the catch
                // releases the effect and returns before download and start.
                if(NativeFfApi.FFDeviceCreateEffect(_deviceReference, EffectKind.ConstantForce, ref constantForceStruct, ref _ffEffect) != 0 || _ffEffect == IntPtr.Zero) {
                    throw new Exception();
                }

            } catch { ReleaseAllFFDevice(); return; } finally {
                GC.KeepAlive(gchandle);
                gchandle.Free();
            }
            TryDownloadFFEffect();
            TryStartFF(1, StartFlags.None);


        }
    }

    bool TryStartFF(UInt32 iterations, StartFlags flags) {
        if(!IsFFCapable || !FFEffectLoaded) return false;
        try {
            return NativeFfApi.FFEffectStart(_ffEffect, iterations, flags) == StatusCode.Code0;
        } catch { }
        return false;
    }

    bool TryStopFF() {
        if(!IsFFCapable || !FFEffectLoaded) return false;
        try {
            return NativeFfApi.FFEffectStop(_ffEffect) == StatusCode.Code0;
        } catch { }
        return false;
    }

    bool UnloadFFEffect() {
        if(!IsFFCapable || !FFEffectLoaded) return false;
        try {
            return NativeFfApi.FFEffectUnload(_ffEffect) == StatusCode.Code0;
        } catch { }
        return false;
    }

    bool TryDownloadFFEffect() {
        if(!IsFFCapable || !FFEffectLoaded) return false;
        try {
            return NativeFfApi.FFEffectDownload(_ffEffect) == StatusCode.Code0;
        } catch { }
        return false;
    }

    bool ReleaseAllFFDevice() {
        if(!IsFFCapable || !FFEffectLoaded) return false;
        UnloadFFEffect();
        try {
            // The finally clears the handle even if release throws, and only a Code0 release
            // status yields true.
            try {
                return NativeFfApi.FFDeviceReleaseEffect(_deviceReference, _ffEffect) == StatusCode.Code0;
            } catch { }
        } finally {
            _ffEffect = IntPtr.Zero;
        }
        return false;
    }
}
