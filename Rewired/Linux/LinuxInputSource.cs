using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Interfaces;

/// <summary>
/// The input source LinuxJoystickInputManager plugs in. It owns the InputManager_Linux that finds
/// the devices, pumps its hot-plug queue and the devices once per frame, and passes its
/// DevicesChanged on as DeviceChangedEvent. Linux has no unified mouse or keyboard source, so only
/// joysticks are handled.
/// </summary>
internal class LinuxInputSource : IInputSource, IDisposable {
	private InputManager_Linux _manager;
	private bool _disposed;

	public event Action DeviceChangedEvent;

	public LinuxInputSource (UpdateLoopType updateLoop, bool handleJoysticks, bool handleUnifiedMouse, bool handleUnifiedKeyboard, bool useCustomDrivers) {
		if (!handleJoysticks) return;
		_manager = new InputManager_Linux();
		_manager.DevicesChanged += OnDevicesChanged;
	}

	/// <summary>
	/// Hot-plug events queued by the monitor thread are handled here, so DeviceChangedEvent is
	/// raised on the caller's thread.
	/// </summary>
	public void Update () {
		if (_manager != null) _manager.DrainEvents();
	}

	public void UpdateDevices (UpdateLoopType updateLoop) {
		if (_manager == null) return;
		InputDevice[] devices = _manager.GetDevices();
		for (int i = 0; i < devices.Length; i++) {
			if (devices[i] != null) devices[i].Update(updateLoop);
		}
	}

	public void UpdateFinished () {
		if (_manager == null) return;
		InputDevice[] devices = _manager.GetDevices();
		for (int i = 0; i < devices.Length; i++) {
			if (devices[i] != null) devices[i].UpdateFinished();
		}
	}

	public IList<T> GetJoysticks<T> () {
		List<T> joysticks = new List<T>();
		if (_manager == null) return joysticks;
		List<HardwareJoystick> devices = _manager.GetJoystickDevices();
		for (int i = 0; i < devices.Count; i++) {
			if (devices[i] is T) joysticks.Add((T)devices[i]);
		}
		return joysticks;
	}

	public void Dispose () {
		if (_disposed) return;
		_disposed = true;
		if (_manager != null) {
			_manager.DevicesChanged -= OnDevicesChanged;
			_manager.Dispose();
			_manager = null;
		}
	}

	private void OnDevicesChanged () {
		if (DeviceChangedEvent != null) DeviceChangedEvent();
	}
}
