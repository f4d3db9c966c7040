// Stands in for Rewired's core (outside input plug-in): the interfaces between the core and its
// platform back-ends, and the element-identifier tool interface.
using System;
using System.Collections.Generic;

namespace Rewired.Interfaces {
	// A back-end's own device layer.
	public interface IInputSource {
		event Action DeviceChangedEvent;
		void Update();
		void UpdateDevices(UpdateLoopType updateLoop);
		void UpdateFinished();
		IList<T> GetJoysticks<T>();
	}

	public interface IUnifiedMouseSource {
	}

	public interface IUnifiedKeyboardSource {
	}

	// What the core reads of a back-end's joystick.
	public interface IInputManagerJoystickPublic {
		string name { get; }
	}

	// A back-end's joystick as the core drives it.
	public interface IInputManagerJoystick : IInputManagerJoystickPublic {
		int rewiredId { get; set; }
		int inputManagerId { get; set; }
		void SetVibration(float amount, int motorIndex);
		void Update();
	}
}

namespace Rewired.Internal {
	// A debug tool that shows a platform's devices and their live element values on screen.
	public interface IElementIdentifierTool {
		void Initialize(GUIText guiText);
		void Start();
		void Update();
		void OnDestroy();
	}
}
