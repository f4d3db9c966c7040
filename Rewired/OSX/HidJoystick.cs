using System;
using Rewired;

/// <summary>
/// Base of the joystick wrappers. Holds one HidDevice, forwards its identity, listening and
/// per-frame updates, and disposes it with the wrapper. Subclasses add the element layout and
/// vibration.
/// </summary>
internal abstract class HidJoystick : IDisposable, IDeviceInfo, InputController {
	private HidDevice _hidDevice;
	private bool _isDisposed;

	protected HidJoystick(HidDevice hidDevice) {
		if(hidDevice == null) throw new ArgumentNullException("hidDevice");
		_hidDevice = hidDevice;
	}

	~HidJoystick() {
		Dispose(false);
	}

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// The wrapped device is released only on an explicit Dispose.
	/// </summary>
	protected virtual void Dispose(bool disposing) {
		if(_isDisposed) return;
		if(disposing && _hidDevice != null) _hidDevice.Dispose();
		_isDisposed = true;
	}

	public HidDevice HidDeviceHandle { get { return _hidDevice; } }

	// Identity
	public string ProductName { get { return _hidDevice.ProductName; } }
	public string Manufacturer { get { return _hidDevice.ManufacturerName; } }
	public string SerialNumber { get { return _hidDevice.SerialNumber; } }
	public int VendorId { get { return _hidDevice.VendorId; } }
	public int ProductId { get { return _hidDevice.ProductId; } }
	public long Version { get { return _hidDevice.VersionNumber; } }
	public long LongId { get { return _hidDevice.LocationId; } }
	public int SystemId { get { return (int)_hidDevice.LocationId; } }
	public Guid InstanceGuid { get { return _hidDevice.InstanceGuid; } }
	public string HardwareIdentifier { get { return string.Format("VID_{0:X4}&PID_{1:X4}", VendorId, ProductId); } }
	public Controller.Extension Extension { get { return _hidDevice.ControllerExtension; } }
	public bool IsConnected { get { return !_isDisposed; } }
	public virtual bool IsEnabled { get { return !_isDisposed; } }
	public virtual bool HasElements { get { return !_isDisposed && _hidDevice.HasElements; } }

	// Kind and counts
	public abstract JoystickType Type { get; }
	public abstract InputSource Source { get; }
	public abstract int ButtonCount { get; }
	/// <summary>
	/// Axis values across all sticks. DefaultJoystickFactory declares its own AxisCount for its
	/// stick count, so its total arrives through TotalAxisValueCount.
	/// </summary>
	public virtual int AxisCount { get { return TotalAxisValueCount; } }
	public virtual int TotalAxisValueCount { get { return 0; } }
	public virtual int HatCount { get { return 0; } }
	public virtual bool SupportsVibration { get { return false; } }
	public virtual int VibrationMotorCount { get { return 0; } }

	/// <summary>
	/// Strict matching asks for the same device instance; otherwise the same model is enough.
	/// </summary>
	public virtual bool Matches(HidJoystick device, bool strict) {
		if(device == null) return false;
		if(ReferenceEquals(device, this)) return true;
		if(device.Type != Type || device.VendorId != VendorId || device.ProductId != ProductId) return false;
		return !strict || device.InstanceGuid == InstanceGuid;
	}

	public abstract void SetElementChangedDelegate(IJoystickElementListener listener);

	public virtual void UpdateValueOfAllElements() {
	}

	public virtual bool IsButtonPressureSensitive(int index) {
		return false;
	}

	public void Update() {
		Update(ReInput.currentUpdateLoop);
	}

	public virtual void Update(UpdateLoopType updateLoop) {
		_hidDevice.Update(updateLoop);
	}

	public virtual void UpdateFinished() {
		_hidDevice.UpdateFinished();
	}

	public void StartListening() {
		_hidDevice.StartListening();
	}

	public abstract void SetVibration(int motorIndex, float strength, bool stopOtherMotors);

	public abstract void StopVibration();

	public static int CompareDevices(HidJoystick a, HidJoystick b) {
		return HidDevice.CompareDevices(a._hidDevice, b._hidDevice);
	}
}

/// <summary>
/// Default: generic HID joystick grouped into sticks. AxisNamed: a device read through a Rewired
/// HID driver.
/// </summary>
internal enum JoystickType : int {
	Default = 0,
	AxisNamed = 1,
}
