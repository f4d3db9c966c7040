/*
 * Opens an input device node, reads its force-feedback capability bits into the key's
 * ForceFeedback state, and tries to reopen it exclusively before handing off to the subclass's
 * Initialize. Handle and accessState are the shared state, and only TryAcquire and TryRelease
 * change them. A handle of -1 means no node is open. Derived classes supply the mapping, the
 * per-frame update and vibration, and use Handle and IsActive to reach the open node. Dispose or
 * the finalizer closes the node once.
 */
using System;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;
using Rewired.Data;

internal abstract class DeviceMatcher : IDisposable, InputDevice {

	private const int CapabilityBitCount = 127;
	private readonly InputDeviceKey deviceInfo;

	/// <summary>
	/// Kept paired with handle: TryRelease resets it to Released whenever the node is closed.
	/// </summary>
	private AccessState accessState = AccessState.Released;
	protected bool vibrationPending;
	private bool disposed;

	public abstract JoystickSourceType Mapping { get; }
	protected abstract void Initialize();
	public abstract void Update(Rewired.UpdateLoopType updateLoop);
	public abstract void UpdateFinished();
	public abstract void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors);
	public abstract void StopVibration();

	/// <summary>
	/// -1 is the no-node sentinel; any failed Open also leaves a negative value here.
	/// </summary>
	protected bool HasHandle { get { return handle >= 0; } }
	protected int Handle { get { return handle; } }
	/// <summary>
	/// False for a node opened under Released, as InitializeDevice's first open does, even though
	/// HasHandle is then true.
	/// </summary>
	protected bool IsActive { get { return HasHandle && (accessState == AccessState.Exclusive || accessState == AccessState.Shared); } }

	public string DisplayName { get { return deviceInfo.ProductName; } }
	private int handle = -1;

	/// <summary>
	/// The constructor does device I/O, and the abstract Initialize runs from here, before any
	/// derived constructor body.
	/// </summary>
	public DeviceMatcher(InputDeviceKey deviceInfo) {
		if (deviceInfo == null) {
			throw new ArgumentNullException("deviceInfo");
		}
		this.deviceInfo = deviceInfo;
		InitializeDevice();
	}

	public InputDeviceKey Info { get { return deviceInfo; } }
	public string Name { get { return deviceInfo.ProductName; } }
	public string UsbProduct { get { return deviceInfo.UsbProduct; } }
	public string Manufacturer { get { return deviceInfo.Manufacturer; } }
	public int VendorId { get { return deviceInfo.VendorId; } }
	public int ProductId { get { return deviceInfo.ProductId; } }
	public Rewired.PidVid Identifier { get { return deviceInfo.DeviceIdentifier; } }
	public Guid InstanceGuid { get { return deviceInfo.HashGuid; } }
	public bool IsBluetooth { get { return deviceInfo.IsBluetooth; } }
	public Rewired.HID.Drivers.HIDDeviceDriver HidDriver { get { return null; } }
	public Rewired.Controller.Extension ExtensionInfo { get { return null; } }
	public bool SupportsVibration { get { return deviceInfo.ForceFeedback.FfRumble; } }
	/// <summary>
	/// Follows FfRumble from the capability read: 2 motors when it is set, otherwise 0.
	/// </summary>
	public int MotorCount { get { return SupportsVibration ? 2 : 0; } }

	public void RefreshIdentity(InputDevice device) {
	}

	public void Acquire() {
	}

	public void Unacquire() {
	}

	public bool IsAttached() {
		return HasHandle;
	}

	/// <summary>
	/// A null key yields false rather than throwing.
	/// </summary>
	public bool Matches(InputDeviceKey other) {
		if (other == null) {
			return false;
		}
		return deviceInfo.IsSameAs(other);
	}

	/// <summary>
	/// Asking for the current state reuses the open node. Asking for a different state closes it
	/// first, and if that close fails, the old handle stays and the call returns false.
	/// </summary>
	protected bool TryAcquire(AccessState state) {
		if (HasHandle) {
			if (accessState == state) {
				return true;
			}
			if (!TryRelease()) {
				return false;
			}
		}
		handle = NativeInterop.Open(deviceInfo.DevNode, ToOpenFlags(state), 0);
		if (handle < 0) {
			return false;
		}
		NativeInterop.SetFileFlags(handle, 4, 4000);
		accessState = state;
		return true;
	}

	protected bool TryRelease() {
		if (!HasHandle) {
			return true;
		}
		// A failed close leaves handle and state untouched, so a later call can retry.
		if (NativeInterop.Close(handle) < 0) {
			return false;
		}
		handle = -1;
		accessState = AccessState.Released;
		return true;
	}

	private void InitializeDevice() {
		// The first open is under Released, only to query capabilities. If it fails, Initialize is
		// never called and the device stays without a handle.
		if (!TryAcquire(AccessState.Released)) {
			return;
		}
		if (ReadCapabilities(deviceInfo.ForceFeedback)) {
			// The exclusive reopen is tried only after a successful capability read. If it fails,
			// the node is reopened under Released so a handle remains.
			if (!TryAcquire(AccessState.Exclusive)) {
				TryAcquire(AccessState.Released);
			}
		}
		Initialize();
	}

	private bool ReadCapabilities(ControllerState controllerState) {
		if (!HasHandle) {
			return false;
		}
		// For example, with 64 bits per long this gives 1 + 127 / 64 = 2 longs, so bitCount is
		// 128.
		int longCount = 1 + CapabilityBitCount / HidNativeMath.BitsPerLong;
		int bitCount = longCount * HidNativeMath.BitsPerLong;
		// Holds longCount native longs: 8 bytes each on 64-bit, 4 otherwise.
		NativeBuffer nativeBuffer = new NativeBuffer(longCount * (SystemInfo.is64Bit ? 8 : 4));

		if (HidNativeApi.Ioctl(Handle, NativeInputDefs.EvIocGBit(21, bitCount), nativeBuffer) < 0) {
			return false;
		}
		controllerState.FfSine = HidNativeMath.TestBit(90, nativeBuffer);
		controllerState.FfConstant = HidNativeMath.TestBit(82, nativeBuffer);
		controllerState.FfSquare = HidNativeMath.TestBit(88, nativeBuffer);
		controllerState.FfTriangle = HidNativeMath.TestBit(89, nativeBuffer);
		controllerState.FfSawUp = HidNativeMath.TestBit(91, nativeBuffer);
		controllerState.FfSawDown = HidNativeMath.TestBit(92, nativeBuffer);
		controllerState.FfRamp = HidNativeMath.TestBit(87, nativeBuffer);
		controllerState.FfSpring = HidNativeMath.TestBit(83, nativeBuffer);
		controllerState.FfFriction = HidNativeMath.TestBit(84, nativeBuffer);
		controllerState.FfDamper = HidNativeMath.TestBit(85, nativeBuffer);
		controllerState.FfInertia = HidNativeMath.TestBit(86, nativeBuffer);
		controllerState.FfCustom = HidNativeMath.TestBit(93, nativeBuffer);
		controllerState.FfGain = HidNativeMath.TestBit(96, nativeBuffer);

		controllerState.FfAutocenter = HidNativeMath.TestBit(97, nativeBuffer);
		controllerState.FfRumble = HidNativeMath.TestBit(80, nativeBuffer);
		long effectCount;
		HidNativeApi.Ioctl(Handle, NativeInputDefs.EvIocGEffects(), out effectCount);
		// The effect count is narrowed from long to int.
		controllerState.MaxEffects = (int)effectCount;

		return true;
	}

	private int ToOpenFlags(AccessState state) {
		switch (state) {
		case AccessState.Released:
			return 0;
		case AccessState.Shared:
			return 1;
		case AccessState.Exclusive:
			return 2;
		}
		// Only the three declared states map to flags; any other value throws.
		throw new ArgumentOutOfRangeException("state");
	}

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	~DeviceMatcher() {
		Dispose(false);
	}

	protected virtual void Dispose(bool disposing) {
		if (disposed) {
			return;
		}
		// disposed is set even if the close fails, so repeated Dispose calls never retry the
		// close.
		TryRelease();
		disposed = true;
	}

	protected enum AccessState {
		Released = 0,
		Shared = 1,
		Exclusive = 2
	}

}
