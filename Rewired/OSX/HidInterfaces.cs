/// <summary>
/// A joystick that element values come from.
/// </summary>
internal interface InputController {
}

/// <summary>
/// A device that carries identity information.
/// </summary>
internal interface IDeviceInfo {
}

/// <summary>
/// Receives element values. Axes are scaled to -65536..65536, hats are in hundredths of a degree
/// (-1 when centred), buttons are 0/1 or a pressure on 0..65536.
/// </summary>
internal interface IJoystickElementListener {
	void ElementValueChanged_XAxis(InputController controller, int elementId, int value);
	void ElementValueChanged_YAxis(InputController controller, int elementId, int value);
	void ElementValueChanged_OtherAxis(InputController controller, int elementId, int index, int value);
	void ElementValueChanged_Pov(InputController controller, int elementId, int index, int value);
	void ElementValueChanged_Button(InputController controller, int index, int value);
}

internal interface IForceFeedback {
	void SetVibration(int motorIndex, float strength, bool stopOtherMotors);
	void StopVibration();
}

/// <summary>
/// type: 0 X axis, 1 Y axis, 2 other axis, 3 hat, 4 button.
/// </summary>
internal delegate void ElementChangedCallback(InputController source, int type, int index, int extra, int value);

internal delegate void AttachedCallback();

internal delegate void DetachedCallback();
