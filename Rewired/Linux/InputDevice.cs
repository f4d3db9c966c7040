using System;

/// <summary>
/// A device found by InputManager_Linux, as the input source and LinuxJoystickInputManager see it.
/// </summary>
internal interface InputDevice : IDisposable {
	Guid InstanceGuid { get; }
	string Name { get; }
	string DisplayName { get; }
	Rewired.PidVid Identifier { get; }
	int ProductId { get; }
	bool IsBluetooth { get; }
	bool SupportsVibration { get; }
	int MotorCount { get; }
	JoystickSourceType Mapping { get; }
	Rewired.Controller.Extension ExtensionInfo { get; }
	void Acquire();
	void Unacquire();
	bool IsAttached();
	void Update(Rewired.UpdateLoopType updateLoop);
	void UpdateFinished();
	void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors);
	void StopVibration();
}

/// <summary>
/// The joystick side of a device: element counts and values.
/// </summary>
internal interface HardwareJoystick {
	int JoystickId { get; }
	int AxisCount { get; }
	int ButtonCount { get; }
	int HatCount { get; }
	int ProductVersion { get; }
	bool AnyActive { get; }
	Rewired.InputSource SourceKind { get; }
	float GetAxisValue(int index);
	bool GetButtonValue(int index);
	int GetHatValue(int index);
}

internal enum JoystickSourceType {
	Unknown = 0,
	GamepadSource = 1,
	WheelSource = 2,
	JoystickSource = 3,
	LinuxEvdev = 4
}
