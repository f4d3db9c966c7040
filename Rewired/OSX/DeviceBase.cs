using System;
using UnityEngine;
using Rewired;

/// <summary>
/// Base for a force-feedback device: it owns a native device handle, buffers one value per motor
/// and releases the handle once on dispose or finalization.
/// </summary>
internal abstract class DeviceBase : IDisposable, IPollableDevice {
	protected IntPtr deviceHandle = IntPtr.Zero;
	protected DeviceCapabilities capabilities; // device capabilities
	protected IntPtr contextHandle = IntPtr.Zero;
	protected float[] valueBuffer; // element values
	protected bool isDirty; // element values have changed since last Update()
	bool disposed; // Dispose called

	protected bool HasDeviceHandle {
		get { return deviceHandle != IntPtr.Zero; }
	}

	protected bool HasContextHandle {
		get { return contextHandle != IntPtr.Zero; }
	}

	public int MotorCount {
		get { return (int)capabilities.numFfAxes; }
	}		

	public DeviceBase(IntPtr deviceRef, DeviceCapabilities capabilities) {
		deviceHandle = deviceRef;
		this.capabilities = capabilities;
		// Sized by the force-feedback axis count, so each motor gets one buffered value.
		valueBuffer = new float[(int)capabilities.numFfAxes];
	}

	public virtual void Update() {
		// Commit runs only when values were marked dirty since the last Update.
		if(isDirty) Commit();			
	}

	protected virtual void Commit() {
		isDirty = false;
	}		

	protected virtual bool ReleaseFFDevice() {
		try {
			// True only when the native call returns Code0; an exception falls through and returns
			// false.
			return NativeFfApi.FFReleaseDevice(deviceHandle) == StatusCode.Code0;
		} catch {} finally {
			// The handle is cleared whether the release succeeded, failed or threw.
			deviceHandle = IntPtr.Zero;
		}
		return false;
	}

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	~DeviceBase() {
		Dispose(false);
	}

	protected virtual void Dispose(bool disposing) {
		// Later Dispose calls, or the finalizer after Dispose, do nothing.
		if(disposed) return;
		ReleaseFFDevice();
		disposed = true;
	}
}
