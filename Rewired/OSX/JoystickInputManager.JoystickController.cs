/*
 * Wraps one native HID joystick and turns its raw reports into the axis and button arrays the
 * input system reads. Element events arrive through SetAxisValue, which stores stick axes, hats
 * and hardware buttons, while joysticks of the AxisNamed type are instead polled during Update.
 * Update then runs each entry of the hardware map over that raw state to produce AxisValues and
 * HardwareButtons, and FillData copies those into a ControllerDataUpdater. The hardware map is
 * looked up once in the constructor and sets the mapped axis and button counts, and FinishFrame or
 * ClearFrameFlags clear per-frame button flags after an update.
 */
using Rewired;
using Rewired.Data.Mapping;
using Rewired.Platforms;
using Rewired.Utils;
using System;

partial class JoystickInputManager {

	/// <summary>
	/// Most members that touch the device first check isConnected, so after Dispose or a device
	/// loss they return defaults or do nothing.
	/// </summary>
	private class JoystickController : IDisposable, Rewired.Interfaces.IInputManagerJoystick, Rewired.Interfaces.IInputManagerJoystickPublic {

		/// <summary>
		/// Smallest change in a mapped axis value, on the -1 to 1 scale, that counts as movement
		/// for waking the system: a step from 0.30 to 0.305 is ignored, a step from 0.30 to 0.32 is
		/// not.
		/// </summary>
		private const float MIN_AXIS_MOVEMENT_THRESHOLD = 0.01f;

		/// <summary>
		/// Compared against the hardware map's platform to choose which element layout UpdateAxes
		/// and UpdateButtons read.
		/// </summary>
		private const InputPlatform PlatformOSX = (InputPlatform)7;
		private const InputPlatform PlatformInternalDriver = (InputPlatform)34;

		/// <summary>
		/// Source kinds of a map element; the driver path compares the same numbers 0, 1 and 2
		/// directly against Platform_Custom.Element.sourceType.
		/// </summary>
		private const HardwareElementSourceTypeWithHat SourceButton = (HardwareElementSourceTypeWithHat)0;
		private const HardwareElementSourceTypeWithHat SourceAxis = (HardwareElementSourceTypeWithHat)1;
		private const HardwareElementSourceTypeWithHat SourceHat = (HardwareElementSourceTypeWithHat)2;

		/// <summary>
		/// Which stick axis a map element reads: None yields zero, X and Y read the stick's primary
		/// axes, and Other reads an entry of OtherAxes by index.
		/// </summary>
		private const OSXAxis OSXAxisNone = (OSXAxis)0;
		private const OSXAxis OSXAxisX = (OSXAxis)1;
		private const OSXAxis OSXAxisY = (OSXAxis)2;
		private const OSXAxis OSXAxisOther = (OSXAxis)3;

		/// <summary>
		/// Selects which hat component ConvertHatToAxis returns.
		/// </summary>
		private const AxisDirection HatAxisVertical = (AxisDirection)0;
		private const AxisDirection HatAxisHorizontal = (AxisDirection)1;

		/// <summary>
		/// With this hat type a hat button is only on when the hat reports exactly its direction
		/// angle; any other type accepts a wider arc.
		/// </summary>
		private const HatType HatTypeExact = (HatType)1;

		/// <summary>
		/// Hat directions as the map stores them; they are not in clockwise order, so the button
		/// readers remap them to clockwise steps of 45 degrees before comparing angles.
		/// </summary>
		private const HatDirection HatUp = (HatDirection)0;
		private const HatDirection HatRight = (HatDirection)1;
		private const HatDirection HatDown = (HatDirection)2;
		private const HatDirection HatLeft = (HatDirection)3;
		private const HatDirection HatUpRight = (HatDirection)4;
		private const HatDirection HatDownRight = (HatDirection)5;
		private const HatDirection HatDownLeft = (HatDirection)6;
		private const HatDirection HatUpLeft = (HatDirection)7;

		/// <summary>
		/// Device type written into every bridged hardware info.
		/// </summary>
		private const ControlDeviceType JoystickDeviceType = (ControlDeviceType)2;

		/// <summary>
		/// Ids start at -1, meaning unassigned; the manager's id assignment sets them or copies
		/// them from a matching previous controller.
		/// </summary>
		private int _rewiredId;
		private int _inputManagerId;
		private int _systemId;

		public readonly int HardwareIndex;
		public Guid ControllerGuid;
		public string ControllerName;
		public readonly HidJoystick NativeJoystick;
		/// <summary>
		/// Number of sticks, taken from the Default factory; zero for other joystick types, so
		/// their Sticks array is empty.
		/// </summary>
		public readonly int StickCount;
		/// <summary>
		/// AxisCount and ButtonCount start as the device's counts and are replaced by the hardware
		/// map's counts when a map is found; the Hardware counts keep the device values.
		/// </summary>
		public int AxisCount;
		public int ButtonCount;
		public readonly int HardwareAxisCount;
		public readonly int HardwareButtonCount;
		public readonly int HardwareHatCount;
		/// <summary>
		/// Raw axis values polled from an AxisNamed device; empty for the Default type, whose axes
		/// live in Sticks.
		/// </summary>
		public readonly float[] hardwareAxisValues;
		/// <summary>
		/// Polled hat angles for AxisNamed devices, read by the driver path; a negative value means
		/// no direction.
		/// </summary>
		public readonly int[] HatValues;
		/// <summary>
		/// Per-hardware-button state, indexed by device button index and written from events or
		/// polling.
		/// </summary>
		public readonly ButtonData[] Buttons;
		public readonly StickData[] Sticks;
		/// <summary>
		/// Output of each mapped button, produced by UpdateButtons and read by FillData.
		/// </summary>
		public readonly HardwareButtonData[] HardwareButtons;
		/// <summary>
		/// Mapped axis outputs on the -1 to 1 scale.
		/// </summary>
		public readonly float[] AxisValues;
		/// <summary>
		/// Latches true per mapped axis after its first non-zero value; nothing in this class sets
		/// it back to false.
		/// </summary>
		private readonly bool[] evaluatedAxesHasBeenPressed;
		/// <summary>
		/// Hardware map found at construction; null when the lookup fails, in which case UpdateAxes
		/// and UpdateButtons do nothing.
		/// </summary>
		private Rewired.HardwareJoystickMap_InputManager _platformGameJoystickMap;
		private Func<BridgedControllerHWInfo, Rewired.HardwareJoystickMap_InputManager> _getHardwareJoystickMap_InputManager;
		/// <summary>
		/// Called at most once per frame, when a mapped axis moves or a mapped button changes
		/// pressed state.
		/// </summary>
		private readonly Action _wakeSystemDelegate;
		private bool _isUnknownController;
		private bool _hasReceivedInput;
		/// <summary>
		/// Frame number of the last wake call, used to limit waking to one call per frame.
		/// </summary>
		private uint _lastWakeFrame;
		private bool disposed;

		#region Properties

		[CustomObfuscation(rename = false)]
		public int rewiredId {
			get { return _rewiredId; }
			set { _rewiredId = value; }
		}

		[CustomObfuscation(rename = false)]
		public int inputManagerId {
			get { return _inputManagerId; }
			set { _inputManagerId = value; }
		}

		[CustomObfuscation(rename = false)]
		public string name {
			// Falls back to the native product name when the controller name is the generic
			// unknown label.
			get { return (ControllerName != "Unknown Controller") ? ControllerName : NativeJoystick.ProductName; }
		}

		[CustomObfuscation(rename = false)]
		public long? systemId {
			get { return new long?(_systemId); }
		}

		[CustomObfuscation(rename = false)]
		public int unityId {
			// No Unity joystick id applies here, so this is always 0.
			get { return 0; }
		}

		[CustomObfuscation(rename = false)]
		public Guid instanceGuid {
			get {
				// Returns Guid.Empty when disconnected or disposed; persistentGuid returns the
				// same value.
				if(!isConnected) return Guid.Empty;
				return NativeJoystick.InstanceGuid;
			}
		}

		[CustomObfuscation(rename = false)]
		public Guid persistentGuid {
			get { return instanceGuid; }
		}

		[CustomObfuscation(rename = false)]
		public Controller.Extension extension {
			get {
				if(!isConnected) return null;
				return NativeJoystick.Extension;
			}
		}

		public bool isConnected {
			// False after Dispose, when no native joystick is set, or when the device reports
			// itself gone.
			get { return !disposed && NativeJoystick != null && NativeJoystick.IsConnected; }
		}

		#endregion

		#region Public Functions

		[CustomObfuscation(rename = false)]
		public void SetVibration(float amount, int motorIndex) {
			if(!isConnected) return;
			if(NativeJoystick == null) return;
			if(!NativeJoystick.SupportsVibration) return;
			NativeJoystick.SetVibration(motorIndex, amount, false);
		}

		[CustomObfuscation(rename = false)]
		public void StopVibration() {
			if(!isConnected) return;
			if(NativeJoystick == null) return;
			if(!NativeJoystick.SupportsVibration) return;
			NativeJoystick.StopVibration();
		}

		#endregion

		#region Construction/Deconstruction

		/// <summary>
		/// Field order matters: NativeJoystick and the hardware counts must be set before
		/// UpdatePlatformGameJoystickMap, because the map lookup builds hardware info from them,
		/// and the map must be known before the arrays sized by AxisCount and ButtonCount and
		/// before CreateHardwareButtonInfo and InitAxisProcessing, which read it.
		/// </summary>
		public JoystickController(
				HidJoystick joystick,
				int hardwareIndex,
				Func<BridgedControllerHWInfo, Rewired.HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager,
				Action wakeSystemDelegate
			) {

			NativeJoystick = joystick;
			_getHardwareJoystickMap_InputManager = getHardwareJoystickMap_InputManager;
			_wakeSystemDelegate = wakeSystemDelegate;

			StickCount = joystick.Type == JoystickType.Default ? (joystick as DefaultJoystickFactory).AxisCount : 0;

			AxisCount = joystick.AxisCount;
			ButtonCount = joystick.ButtonCount;
			HardwareAxisCount = AxisCount;
			HardwareButtonCount = ButtonCount;
			HardwareHatCount = joystick.HatCount;

			_inputManagerId = -1;
			_rewiredId = -1;
			_systemId = joystick.SystemId;

			HardwareIndex = hardwareIndex;

			UpdatePlatformGameJoystickMap();

			ControllerGuid = _platformGameJoystickMap != null ? _platformGameJoystickMap.hardwareMapIdentifier.guid : Guid.Empty; // Hardware Map's GUID is the type GUID
			ControllerName = _platformGameJoystickMap != null ? _platformGameJoystickMap.controllerName : joystick.ProductName;
			// A controller with no map GUID is treated as unknown, which makes
			// CreateUnknownControllerHatMap produce its hat layout.
			_isUnknownController = ControllerGuid == Guid.Empty;

			Sticks = new StickData[StickCount];

			switch(joystick.Type) {
				case JoystickType.Default:
					for(int i = 0; i < StickCount; i++) {
						Sticks[i] = new StickData((joystick as DefaultJoystickFactory).GetAxis(i));
					}

					// Default joysticks report axes per stick through events, so the polled arrays
					// stay empty.
					hardwareAxisValues = new float[0];
					HatValues = new int[0];

					ArrayTools.Fill<float>(hardwareAxisValues, -1f);
					break;

				case JoystickType.AxisNamed:
					// AxisNamed devices are polled each frame by UpdateInputState into these
					// arrays.
					hardwareAxisValues = new float[HardwareAxisCount];
					HatValues = new int[HardwareHatCount];
					break;

				default:
					// Any other joystick type is rejected, so the readonly arrays are set on every
					// constructed object.
					throw new NotSupportedException();
			}

			// Buttons is sized by the device's button count, while HardwareButtons, AxisValues and
			// the pressed flags use the mapped counts; a device with 20 buttons mapped to 16 gets
			// 20 Buttons and 16 HardwareButtons.
			Buttons = CreateButtonInfo(HardwareButtonCount);
			HardwareButtons = CreateHardwareButtonInfo(ButtonCount);
			AxisValues = new float[AxisCount];
			evaluatedAxesHasBeenPressed = new bool[AxisCount];

			InitAxisProcessing();
		}

		~JoystickController() {
			DisposeResources(false);
		}

		public void Dispose() {
			DisposeResources(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only marks the object disposed; from then on isConnected is false and the guarded
		/// members stop working. Repeated calls do nothing.
		/// </summary>
		protected virtual void DisposeResources(bool disposing) {
			if(this.disposed) return;
			this.disposed = true;
		}

		#endregion

		#region Internal Functions

		/// <summary>
		/// Returns 2 when the two share a Rewired id or their native devices match, otherwise 0,
		/// and 0 whenever this controller is disconnected; the caller compares the score with 2 or
		/// 1, so any match passes either level.
		/// </summary>
		public int MatchesJoystick(JoystickController source, bool strict) {
			if(!isConnected) return 0;
			if(source._rewiredId == _rewiredId || source.NativeJoystick.Matches(NativeJoystick, strict)) return 2;
			return 0;
		}

		/// <summary>
		/// Entry point for queued element events: components map to the stick's X, Y, other axes or
		/// hats, and the int value is stored raw with its timestamp; conversion to floats happens
		/// later in UpdateAxes.
		/// </summary>
		public void SetAxisValue(StickComponent component, int stickIndex, int elementIndex, int value, double timestamp) {
			if(!isConnected) return;

			// Buttons do not belong to a stick, so they are stored before the stick index is checked.
			if(component == StickComponent.Button) {
				SetButtonValue(elementIndex, value, timestamp);
				return;
			}

			// A stick index out of range throws rather than being ignored.
			if(stickIndex < 0 || stickIndex >= StickCount) throw new ArgumentOutOfRangeException("stickIndex");

			var stick = Sticks[stickIndex];

			switch(component) {
				case StickComponent.PrimaryX:
					if(!stick.HasXAxis) throw new Exception("Stick " + stickIndex + " has no X-Axis but a value was assigned to it!");
					stick.XAxis = new TimedAxisValue(value, timestamp);
					return;

				case StickComponent.PrimaryY:
					if(!stick.HasYAxis) throw new Exception("Stick " + stickIndex + " has no Y-Axis but a value was assigned to it!");
					stick.YAxis = new TimedAxisValue(value, timestamp);
					return;

				case StickComponent.OtherAxis:
					stick.SetOtherAxisValue(elementIndex, value, timestamp);
					return;

				case StickComponent.Hat:
					stick.SetHatValue(elementIndex, value, timestamp);
					return;

				default:
					throw new ArgumentOutOfRangeException("component");
			}
		}

		// Sets a button value
		private void SetButtonValue(int hardwareButtonIndex, int value, double timestamp) {
			if(!isConnected) return;

			// Validated against the device's button count, not the mapped count.
			if(hardwareButtonIndex < 0 || hardwareButtonIndex >= HardwareButtonCount) throw new ArgumentOutOfRangeException("hardwareButtonIndex");

			// Passes true so the pressed flag is stored with its timestamp through the loop set
			// rather than directly on the current loop.
			Buttons[hardwareButtonIndex].SetButtonValue(value, timestamp, true);
		}

		/// <summary>
		/// Takes over ids and input state from the controller that represented the same device
		/// before the list was rebuilt, so the device keeps its ids and current values. Does
		/// nothing if this controller is disconnected or external is null.
		/// </summary>
		public void CopyStateFrom(JoystickController external) {
			if(!isConnected) return;
			if(external == null) return;

			int i;

			// Ids come over first so the new controller takes the old one's place in id lookups.
			this._inputManagerId = external._inputManagerId;
			this._rewiredId = external._rewiredId;

			// Use minimum count to guarantee array indices exist on both inputs
			for(i = 0; i < MathTools.Min(this.Buttons.Length, external.Buttons.Length); i++) {
				this.Buttons[i].CopyFrom(external.Buttons[i]);
			}

			// Each array copies only the shared prefix: with 12 entries here and 10 in external,
			// entries 10 and 11 keep their own values.
			for(i = 0; i < MathTools.Min(this.Sticks.Length, external.Sticks.Length); i++) {
				this.Sticks[i].CopyFrom(external.Sticks[i]);
			}

			for(i = 0; i < MathTools.Min(this.hardwareAxisValues.Length, external.hardwareAxisValues.Length); i++) {
				this.hardwareAxisValues[i] = external.hardwareAxisValues[i];
			}

			for(i = 0; i < MathTools.Min(this.HatValues.Length, external.HatValues.Length); i++) {
				this.HatValues[i] = external.HatValues[i];
			}

			for(i = 0; i < MathTools.Min(this.HardwareButtons.Length, external.HardwareButtons.Length); i++) {
				this.HardwareButtons[i].CopyFrom(external.HardwareButtons[i]);
			}

			for(i = 0; i < MathTools.Min(this.AxisValues.Length, external.AxisValues.Length); i++) {
				this.AxisValues[i] = external.AxisValues[i];
			}

			for(i = 0; i < MathTools.Min(this.evaluatedAxesHasBeenPressed.Length, external.evaluatedAxesHasBeenPressed.Length); i++) {
				this.evaluatedAxesHasBeenPressed[i] = external.evaluatedAxesHasBeenPressed[i];
			}

			this._hasReceivedInput = external._hasReceivedInput;
		}

		/// <summary>
		/// Moves each hardware button's loop set to the given update loop; the manager calls this
		/// every update before queued events are applied.
		/// </summary>
		public void SetUpdateLoop(UpdateLoopType currentUpdateLoop) {
			if(!isConnected) return;

			for(int i = 0; i < HardwareButtonCount; i++) {
				if(Buttons[i] == null) continue;
				Buttons[i].SetUpdateLoop(currentUpdateLoop);
			}
		}

		[CustomObfuscation(rename = false)]
		public void Update() {
			if(!isConnected) return;

			NativeJoystick.Update();

			if(NativeJoystick.Type == JoystickType.AxisNamed) {
				UpdateInputState();
			}

			UpdateAxes();
			UpdateButtons();
		}

		/// <summary>
		/// Notifies the native device and clears the was-true-this-frame flag on each button's
		/// current loop only; ClearFrameFlags clears it on every loop.
		/// </summary>
		public void FinishFrame() {
			if(!isConnected) return;

			NativeJoystick.UpdateFinished();

			for(int i = 0; i < HardwareButtonCount; i++) {
				if(Buttons[i] == null) continue;
				Buttons[i].ResetFrameFlags();
			}
		}

		public void ClearFrameFlags() {
			for(int i = 0; i < HardwareButtonCount; i++) {
				if(Buttons[i] == null) continue;
				Buttons[i].ClearFrameFlags();
			}
		}

		#endregion

		#region Interfaces

		[CustomObfuscation(rename = false)]
		public void FillData(ControllerDataUpdater dataUpdater) {
			if(!isConnected) return;
			if(AxisCount != dataUpdater.axisCount || ButtonCount != dataUpdater.buttonCount) throw new Exception("This controller signature does not match the data object!");

			for(int i = 0; i < AxisCount; i++) {
				dataUpdater.axisValues[i] = AxisValues[i];
				dataUpdater.axisHasBeenPressedOSXLinux[i] = evaluatedAxesHasBeenPressed[i];
			}

			for(int i = 0; i < ButtonCount; i++) {
				if(HardwareButtons[i].IsPressureSensitive) {
					dataUpdater.buttonPressureValues[i] = HardwareButtons[i].CurrentValue;
				} else {
					dataUpdater.buttonValues[i] = HardwareButtons[i].CurrentValue > 0f;
				}
			}

			if(_hasReceivedInput && !dataUpdater.hasReceivedInput) dataUpdater.hasReceivedInput = true;
		}

		#endregion

		#region Public Functions

		/// <summary>
		/// Returns null when disconnected; the constructor calls this for the map lookup, which is
		/// why NativeJoystick must be set first.
		/// </summary>
		public BridgedControllerHWInfo CreateHwInfo() {
			if(!isConnected) return null;

			var info = new BridgedControllerHWInfo();
			CopyControllerInfoToBridgedData(info);
			return info;
		}

		[CustomObfuscation(rename = false)]
		public BridgedController ToBridgedController() {
			if(!isConnected) return null;

			var controller = new BridgedController();
			CopyControllerInfoToBridgedData(controller);
			return controller;
		}

		[CustomObfuscation(rename = false)]
		public ControllerDisconnectedEventArgs ToControllerDisconnectedEventArgs() {
			return new ControllerDisconnectedEventArgs(_rewiredId);
		}

		#endregion

		#region Private Functions

		#region Update Axes

		/// <summary>
		/// For each axis entry in the hardware map, reads its source from the raw state, stores the
		/// -1 to 1 result in AxisValues at the same index and wakes the system if it moved. A map
		/// with more axes than AxisCount throws; one with fewer leaves the remaining values
		/// untouched. Platforms other than the two handled throw.
		/// </summary>
		private void UpdateAxes() {
			if(AxisCount <= 0 || _platformGameJoystickMap == null) return;

			var platform = _platformGameJoystickMap.map.platform;

			if(platform == PlatformOSX) {
				var axes = ((HardwareJoystickMap.Platform_OSX_Base)_platformGameJoystickMap.map).Axes_orig;
				if(axes == null) return;

				for(int i = 0; i < axes.Length; i++) {
					if(i >= AxisCount) throw new Exception("Number of axes in hardware map does not match number of axes found in controller!");

					float value = GetAxisValue(axes[i]);

					// Waking happens at most once per frame: after the first call _lastWakeFrame
					// equals the current frame and later axes and buttons skip the check. A move
					// from 0.00 to 0.02 wakes, one from 0.00 to 0.005 does not.
					if(_lastWakeFrame != ReInput.absFrame && HasAxisChanged(AxisValues[i], value)) {
						if(_wakeSystemDelegate != null) _wakeSystemDelegate();
						_lastWakeFrame = ReInput.absFrame;
					}

					AxisValues[i] = value;

					// Both flags latch on the first non-zero value and are not set back here.
					if(!evaluatedAxesHasBeenPressed[i] && value != 0f) evaluatedAxesHasBeenPressed[i] = true;
					if(!_hasReceivedInput && value != 0f) _hasReceivedInput = true;
				}
			} else if(platform == PlatformInternalDriver) {
				// The driver path reads the polled hardwareAxisValues, Buttons and HatValues
				// instead of stick data.
				var axes = ((HardwareJoystickMap.Platform_InternalDriver_Base)_platformGameJoystickMap.map).Axes_orig;
				if(axes == null) return;

				for(int i = 0; i < axes.Length; i++) {
					if(i >= AxisCount) throw new Exception("Number of axes in hardware map does not match number of axes found in controller!");

					float value = GetDriverAxisValue(axes[i]);

					if(_lastWakeFrame != ReInput.absFrame && HasAxisChanged(AxisValues[i], value)) {
						if(_wakeSystemDelegate != null) _wakeSystemDelegate();
						_lastWakeFrame = ReInput.absFrame;
					}

					AxisValues[i] = value;

					if(!evaluatedAxesHasBeenPressed[i] && value != 0f) evaluatedAxesHasBeenPressed[i] = true;
					if(!_hasReceivedInput && value != 0f) _hasReceivedInput = true;
				}
			} else {
				throw new ArgumentNullException();
			}
		}

		/// <summary>
		/// Resolves one OSX map axis to a stick axis scaled to -1 to 1, a button's value negated
		/// for a negative contribution (a half-pressed pressure button on the negative pole gives
		/// -0.5), or one component of a hat. A null entry or an unknown source type gives 0.
		/// </summary>
		private float GetAxisValue(HardwareJoystickMap.Platform_OSX_Base.Axis axis) {
			if(axis == null) return 0f;

			if(axis.sourceType == SourceAxis) {
				if(axis.sourceAxis == OSXAxisNone) return 0f;
				var stick = GetStick(axis.sourceStick);
				if(stick == null) return 0f;
				return GetStickAxisValue(stick, axis.sourceAxis, axis.sourceOtherAxis);
			}

			if(axis.sourceType == SourceButton) {
				int button = axis.sourceButton;
				// Button indices must be below the device button count and below 128.
				if(button < 0 || button >= HardwareButtonCount || button >= 128) return 0f;

				float value = Buttons[button].CurrentValue;
				if(MathTools.Approximately(value, 0f)) return 0f;
				if(axis.buttonAxisContribution == Pole.Negative) value *= -1f;
				return value;
			}

			if(axis.sourceType == SourceHat) {
				var stick = GetStick(axis.sourceStick);
				if(stick == null) return 0f;

				int hat = axis.sourceHat;
				// Hat indices must be below the stick's hat count and below 4; a negative hat
				// value means centred and gives 0.
				if(hat < 0 || hat >= stick.HatCount || hat >= 4) return 0f;

				int hatValue = stick.HatData[hat].Value;
				if(hatValue < 0) return 0f;

				float value;
				if(axis.sourceHatDirection == HatAxisHorizontal) value = ConvertHatToAxis(hatValue, HatAxisHorizontal);
				else value = ConvertHatToAxis(hatValue, HatAxisVertical);

				// Positive drops negative results, Full keeps everything, and any other range
				// keeps only zero or negative results; inversion is applied after this filter.
				if(axis.sourceHatRange == AxisRange.Positive) {
					if(value < 0f) return 0f;
				} else if(axis.sourceHatRange != AxisRange.Full) {
					if(value > 0f) return 0f;
				}

				if(axis.invert) value *= -1f;
				return value;
			}

			return 0f;
		}

		/// <summary>
		/// The OSX axis kind selects the primary X, the primary Y or an indexed other axis;
		/// other-axis indices must be below the stick's count and below 14.
		/// </summary>
		private float GetStickAxisValue(StickData stick, OSXAxis axis, int otherAxisIndex) {
			if(stick == null) return 0f;

			switch(axis) {
				case OSXAxisX:
					return NW_AxisToFloat(stick.XAxis.Value);
				case OSXAxisY:
					return NW_AxisToFloat(stick.YAxis.Value);
				case OSXAxisOther:
					if(otherAxisIndex < 0 || otherAxisIndex >= stick.OtherAxisCount) return 0f;
					if(otherAxisIndex >= 14) return 0f;
					return NW_AxisToFloat(stick.OtherAxes[otherAxisIndex].Value);
			}

			return 0f;
		}

		/// <summary>
		/// Driver-map variant: the entry is read through Platform_Custom types, where sourceType 1,
		/// 0 and 2 mean axis, button and hat as in the Source constants. Axes read polled raw
		/// values with an index below 56, buttons give plus or minus 1 while pressed with an index
		/// below 256, and hats use the polled HatValues with the same range and invert rules as the
		/// OSX path.
		/// </summary>
		private float GetDriverAxisValue(HardwareJoystickMap.Platform_InternalDriver_Base.Axis axis) {
			var element = (HardwareJoystickMap.Platform_Custom.Element)axis;

			if(element.sourceType == 1) {
				int axisIndex = element.sourceAxis;
				if(axisIndex < 0 || axisIndex >= HardwareAxisCount || axisIndex >= 56) return 0f;
				return GetDriverAxisValue(axisIndex);
			}

			if(element.sourceType == 0) {
				int button = element.sourceButton;
				if(button < 0 || button >= HardwareButtonCount || button >= 256) return 0f;
				if(!Buttons[button].IsPressed) return 0f;
				// Any contribution other than Positive produces -1.
				return ((HardwareJoystickMap.Platform_Custom.Axis)axis).buttonAxisContribution != Pole.Positive ? -1f : 1f;
			}

			if(element.sourceType == 2) {
				int hat = axis.sourceHat;
				if(hat < 0 || hat >= HardwareHatCount || hat >= 4) return 0f;

				int hatValue = HatValues[hat];
				if(hatValue < 0) return 0f;

				float value;
				if(axis.sourceHatDirection == HatAxisHorizontal) value = ConvertHatToAxis(hatValue, HatAxisHorizontal);
				else value = ConvertHatToAxis(hatValue, HatAxisVertical);

				if(axis.sourceHatRange == AxisRange.Positive) {
					if(value < 0f) return 0f;
				} else if(axis.sourceHatRange != AxisRange.Full) {
					if(value > 0f) return 0f;
				}

				if(((HardwareJoystickMap.Platform_Custom.Axis)axis).invert) value *= -1f;
				return value;
			}

			return 0f;
		}

		/// <summary>
		/// Out-of-range indices read as 0.
		/// </summary>
		private float GetDriverAxisValue(int index) {
			if(index < 0 || index >= HardwareAxisCount) return 0f;
			return hardwareAxisValues[index];
		}

		private static bool HasAxisChanged(float oldValue, float newValue) {
			return MathTools.Abs(newValue - oldValue) >= MIN_AXIS_MOVEMENT_THRESHOLD;
		}

		#endregion

		#region Update Buttons

		/// <summary>
		/// Mirrors UpdateAxes for buttons: each map button entry yields a value in HardwareButtons
		/// at the same index, and more entries than ButtonCount throws.
		/// </summary>
		private void UpdateButtons() {
			if(ButtonCount <= 0 || _platformGameJoystickMap == null) return;

			var platform = _platformGameJoystickMap.map.platform;

			if(platform == PlatformOSX) {
				var buttons = ((HardwareJoystickMap.Platform_OSX_Base)_platformGameJoystickMap.map).Buttons_orig;
				if(buttons == null) return;

				for(int i = 0; i < buttons.Length; i++) {
					if(i >= ButtonCount) throw new Exception("Number of buttons in hardware map does not match number of buttons found in controller!");

					float value = GetButtonValue(buttons[i]);

					// Only a change in pressed state wakes the system; a pressure change from 0.3
					// to 0.6 does not, while 0 to 0.3 does.
					if(_lastWakeFrame != ReInput.absFrame && (HardwareButtons[i].CurrentValue > 0f) != (value > 0f)) {
						if(_wakeSystemDelegate != null) _wakeSystemDelegate();
						_lastWakeFrame = ReInput.absFrame;
					}

					HardwareButtons[i].CurrentValue = value;

					if(!_hasReceivedInput && HardwareButtons[i].CurrentValue > 0f) _hasReceivedInput = true;
				}
			} else if(platform == PlatformInternalDriver) {
				var buttons = ((HardwareJoystickMap.Platform_InternalDriver_Base)_platformGameJoystickMap.map).Buttons_orig;
				if(buttons == null) return;

				for(int i = 0; i < buttons.Length; i++) {
					if(i >= ButtonCount) throw new Exception("Number of buttons in hardware map does not match number of buttons found in controller!");

					// Driver buttons are binary, so the stored value is 0 or 1.
					float value = GetDriverButtonValue(buttons[i]) ? 1f : 0f;

					if(_lastWakeFrame != ReInput.absFrame && (HardwareButtons[i].CurrentValue > 0f) != (value > 0f)) {
						if(_wakeSystemDelegate != null) _wakeSystemDelegate();
						_lastWakeFrame = ReInput.absFrame;
					}

					HardwareButtons[i].CurrentValue = value;

					if(!_hasReceivedInput && HardwareButtons[i].CurrentValue > 0f) _hasReceivedInput = true;
				}
			} else {
				throw new ArgumentNullException();
			}
		}

		/// <summary>
		/// Resolves one OSX map button: 0 or 1 for axis, hat and combination sources, or the source
		/// button's CurrentValue, which may be fractional for a pressure-sensitive button.
		/// </summary>
		private float GetButtonValue(HardwareJoystickMap.Platform_OSX_Base.Button button) {
			if(button == null) return 0f;

			if(button.sourceType == SourceButton) {
				// Handle buttons that are ignored while other buttons are held
				if(button.ignoreIfButtonsActive) {
					for(int i = 0; i < button.ignoreIfButtonsActiveButtons.Length; i++) {
						if(Buttons[button.ignoreIfButtonsActiveButtons[i]].IsPressed) return 0f;
					}
				}

				// A combination reports 1 only when every required button is pressed; an empty
				// list reports 0 because allPressed never becomes true.
				if(button.requireMultipleButtons) {
					bool allPressed = false;
					for(int i = 0; i < button.requiredButtons.Length; i++) {
						if(!Buttons[button.requiredButtons[i]].IsPressed) return 0f;
						allPressed = true;
					}
					return allPressed ? 1f : 0f;
				}

				int sourceButton = button.sourceButton;
				// Same bounds as the axis path: below the device button count and below 128.
				if(sourceButton < 0 || sourceButton >= HardwareButtonCount || sourceButton >= 128) return 0f;
				return Buttons[sourceButton].CurrentValue;
			}

			if(button.sourceType == SourceAxis) {
				if(button.sourceAxis == OSXAxisNone) return 0f;

				var stick = GetStick(button.sourceStick);
				if(stick == null) return 0f;

				float value = GetStickAxisValue(stick, button.sourceAxis, button.sourceOtherAxis);

				// The dead zone is inclusive: with axisDeadZone 0.2 a value of exactly 0.2 is off,
				// and -0.5 is on only for a pole other than Positive.
				if(MathTools.Abs(value) <= button.axisDeadZone) return 0f;
				if(button.sourceAxisPole == Pole.Positive) {
					if(value < 0f) return 0f;
				} else {
					if(value > 0f) return 0f;
				}
				return 1f;
			}

			if(button.sourceType == SourceHat) {
				var stick = GetStick(button.sourceStick);
				if(stick == null) return 0f;

				int hat = button.sourceHat;
				if(hat < 0 || hat >= stick.HatCount || hat >= 4) return 0f;

				int hatValue = stick.HatData[hat].Value;

				// The switch turns the map's direction into a clockwise step count from up, and
				// the compared angle is 4500 times that step, so UpRight is step 1 at 4500 and
				// Left is step 6 at 27000.
				switch(button.sourceHatDirection) {
					case HatUp:
						return GetHatButtonValue(hatValue, 0, button.sourceHatType);
					case HatUpRight:
						return GetHatButtonValue(hatValue, 1, button.sourceHatType);
					case HatRight:
						return GetHatButtonValue(hatValue, 2, button.sourceHatType);
					case HatDownRight:
						return GetHatButtonValue(hatValue, 3, button.sourceHatType);
					case HatDown:
						return GetHatButtonValue(hatValue, 4, button.sourceHatType);
					case HatDownLeft:
						return GetHatButtonValue(hatValue, 5, button.sourceHatType);
					case HatLeft:
						return GetHatButtonValue(hatValue, 6, button.sourceHatType);
					case HatUpLeft:
						return GetHatButtonValue(hatValue, 7, button.sourceHatType);
				}
			}

			return 0f;
		}

		/// <summary>
		/// Driver variant returning a press state; axis and hat sources use the polled raw arrays,
		/// and unlike GetHatButtonValue no unknown-controller adjustment is applied.
		/// </summary>
		private bool GetDriverButtonValue(HardwareJoystickMap.Platform_InternalDriver_Base.Button button) {
			var element = (HardwareJoystickMap.Platform_Custom.Element)button;

			if(element.sourceType == 0) {
				int sourceButton = element.sourceButton;
				if(sourceButton < 0 || sourceButton >= HardwareButtonCount || sourceButton >= 256) return false;
				return Buttons[sourceButton].IsPressed;
			}

			if(element.sourceType == 1) {
				int axisIndex = element.sourceAxis;
				if(axisIndex < 0 || axisIndex >= HardwareAxisCount || axisIndex >= 56) return false;

				float value = GetDriverAxisValue(axisIndex);
				if(MathTools.Abs(value) <= element.axisDeadZone) return false;
				if(((HardwareJoystickMap.Platform_Custom.Button)button).sourceAxisPole == Pole.Positive) {
					if(value < 0f) return false;
				} else if(value > 0f) {
					return false;
				}
				return true;
			}

			if(element.sourceType == 2) {
				int hat = button.sourceHat;
				if(hat < 0 || hat >= HardwareHatCount || hat >= 4) return false;

				switch(button.sourceHatDirection) {
					case HatUp:
						return CheckIfHatIsWithinCritera(HatValues[hat], 0, button.sourceHatType);
					case HatUpRight:
						return CheckIfHatIsWithinCritera(HatValues[hat], 1, button.sourceHatType);
					case HatRight:
						return CheckIfHatIsWithinCritera(HatValues[hat], 2, button.sourceHatType);
					case HatDownRight:
						return CheckIfHatIsWithinCritera(HatValues[hat], 3, button.sourceHatType);
					case HatDown:
						return CheckIfHatIsWithinCritera(HatValues[hat], 4, button.sourceHatType);
					case HatDownLeft:
						return CheckIfHatIsWithinCritera(HatValues[hat], 5, button.sourceHatType);
					case HatLeft:
						return CheckIfHatIsWithinCritera(HatValues[hat], 6, button.sourceHatType);
					case HatUpLeft:
						return CheckIfHatIsWithinCritera(HatValues[hat], 7, button.sourceHatType);
				}
			}

			return false;
		}

		#endregion

		#region Hat Conversion

		/// <summary>
		/// Returns 1 when hatValue, in hundredths of a degree, lies in the arc for the given
		/// clockwise step. The exact type requires the angle to equal step times 4500; other types
		/// accept any angle strictly within 9000 of it, so step 2 at 9000 accepts 1 to 17999 and
		/// rejects 0 and 18000.
		/// </summary>
		private float GetHatButtonValue(int hatValue, int direction, HatType hatType) {
			if(hatValue < 0) return 0.0f;

			// Fix for 8-way controllers treated as 4-way controllers
			if(_platformGameJoystickMap.isUnknownController && !InputTools.HandleForced4WayHatsOnUnknownControllers(direction, ref hatType)) return 0f;

			// For step 0, angles above the wrap threshold are moved down by 36000, so for a
			// non-exact hat 31500 becomes -4500 and counts as up while 27000 does not.
			int value_up_right = 4500;
			int value = value_up_right * direction;

			// An exact-type hat at its exact angle then also passes the range test below.
			if(hatType == HatTypeExact && hatValue != value) return 0.0f;

			int wrapThreshold;
			int tolerance;
			if(hatType == HatTypeExact) {
				wrapThreshold = 31500;
				tolerance = 4500;
			} else {
				wrapThreshold = 27000;
				tolerance = 9000;
			}

			if(direction == 0 && hatValue > wrapThreshold) hatValue -= 36000;

			if(hatValue >= value + tolerance || hatValue <= value - tolerance) return 0.0f;

			return 1.0f;
		}

		/// <summary>
		/// Boolean twin of GetHatButtonValue with the same arcs, used by the driver path.
		/// </summary>
		private bool CheckIfHatIsWithinCritera(int hatValue, int direction, HatType hatType) {
			if(hatValue < 0) return false;

			int value_up_right = 4500;
			int value = value_up_right * direction;

			if(hatType == HatTypeExact && hatValue != value) return false;

			int wrapThreshold;
			int tolerance;
			if(hatType == HatTypeExact) {
				wrapThreshold = 31500;
				tolerance = 4500;
			} else {
				wrapThreshold = 27000;
				tolerance = 9000;
			}

			if(direction == 0 && hatValue > wrapThreshold) hatValue -= 36000;

			return hatValue < value + tolerance && hatValue > value - tolerance;
		}

		/// <summary>
		/// Converts a hat angle (hundredths of a degree) to a -1.0 to 1.0 value on one axis of the hat.
		/// </summary>
		private float ConvertHatToAxis(int hatValue, AxisDirection direction) {
			// Vertical: angles below 9000 or above 27000 give 1, angles strictly between give -1,
			// and exactly 9000 or 27000 give 0. Horizontal: strictly between 0 and 18000 gives 1,
			// above 18000 gives -1, and 0 or 18000 give 0. For 13500 the vertical result is -1 and
			// the horizontal 1.
			if(hatValue < 0) return 0.0f;

			if(direction == HatAxisVertical) {
				if(hatValue > 27000) return 1.0f;
				if(hatValue >= 9000) {
					if(hatValue < 27000 && hatValue > 9000) return -1.0f;
					return 0.0f;
				}
				return 1.0f;
			}

			if(hatValue > 0 && hatValue < 18000) return 1.0f;
			if(hatValue > 18000) return -1.0f;
			return 0.0f;
		}

		#endregion

		#region Axis Convert

		/// <summary>
		/// Converts an Int32 axis correctly to a -1.0 to 1.0f float axis taking polarity into account.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private float NW_AxisToFloat(int value) {
			// Scales by 65536 and clamps: 32768 gives 0.5 and -70000 gives -1.
			if(value == 0) return 0.0f;
			return MathTools.Clamp(MathTools.Abs(value) / 65536f * MathTools.Sign(value), -1f, 1f);
		}

		#endregion

		/// <summary>
		/// Returns null for indices outside Sticks or at 4 and above, which callers turn into 0 or
		/// off.
		/// </summary>
		private StickData GetStick(int index) {
			if(index < 0 || index >= StickCount || index >= 4) return null;
			return Sticks[index];
		}

		/// <summary>
		/// When initializing, create the info structures for each hardware button.
		/// </summary>
		/// <param name="buttonCount"></param>
		/// <returns></returns>
		private ButtonData[] CreateButtonInfo(int buttonCount) {
			var info = new ButtonData[buttonCount];
			for(int i = 0; i < buttonCount; i++) {
				// Pressure sensitivity is asked of the device per hardware button index.
				info[i] = new ButtonData(NativeJoystick.IsButtonPressureSensitive(i));
			}
			return info;
		}

		/// <summary>
		/// A mapped button is pressure-sensitive only when its map entry is a single plain hardware
		/// button that the device reports as pressure-sensitive; without an OSX map every entry is
		/// binary.
		/// </summary>
		private HardwareButtonData[] CreateHardwareButtonInfo(int buttonCount) {
			var info = new HardwareButtonData[buttonCount];
			var map = _platformGameJoystickMap != null ? _platformGameJoystickMap.map as HardwareJoystickMap.Platform_OSX_Base : null;

			if(map == null) {
				for(int i = 0; i < buttonCount; i++) {
					info[i] = new HardwareButtonData(false);
				}
				return info;
			}

			for(int i = 0; i < buttonCount; i++) {
				var button = map.Buttons_orig[i];
				bool isPressureSensitive = false;
				if(button != null &&
					button.sourceType == SourceButton &&
					!button.requireMultipleButtons &&
					button.sourceButton >= 0 &&
					button.sourceButton < HardwareButtonCount) {
					isPressureSensitive = NativeJoystick.IsButtonPressureSensitive(button.sourceButton);
				}
				info[i] = new HardwareButtonData(isPressureSensitive);
			}

			return info;
		}

		/// <summary>
		/// Sets the starting values of calibrated stick axes from the hardware map.
		/// </summary>
		private void InitAxisProcessing() {
			// Only OSX maps are handled. For each calibrated stick axis the map's zero point is
			// stored as a raw int, so axisZero 0.5 becomes 32768, which NW_AxisToFloat turns back
			// into 0.5 until the first real event arrives.
			if(AxisCount <= 0) return;
			if(_platformGameJoystickMap == null || _platformGameJoystickMap.map.platform != PlatformOSX) return;

			var list = ((HardwareJoystickMap.Platform_OSX_Base)_platformGameJoystickMap.map).Axes_orig;
			if(list == null) return;

			for(int i = 0; i < list.Length; i++) {
				var axis = list[i];
				if(axis.sourceType != SourceAxis || !axis.calibrateAxis) continue;

				var stick = GetStick(axis.sourceStick);
				if(stick == null) continue;

				float zero = axis.axisZero;
				int value = (int)(zero * 65536f);
				double time = ReInput.realTime;

				switch(axis.sourceAxis) {
					case OSXAxisX:
						stick.XAxis = new TimedAxisValue(value, time);
						break;
					case OSXAxisY:
						stick.YAxis = new TimedAxisValue(value, time);
						break;
					case OSXAxisOther:
						// Inside the switch, continue skips to the next map axis.
						if(axis.sourceOtherAxis < 0 || axis.sourceOtherAxis >= stick.OtherAxisCount) continue;
						stick.OtherAxes[axis.sourceOtherAxis] = new TimedAxisValue(value, time);
						break;
				}
			}
		}

		/// <summary>
		/// Asks the injected lookup for a map using this device's hardware info; on failure it logs
		/// and leaves the device counts in place.
		/// </summary>
		private void UpdatePlatformGameJoystickMap() {
			_platformGameJoystickMap = _getHardwareJoystickMap_InputManager(CreateHwInfo());
			if(_platformGameJoystickMap == null) {
				Rewired.Logger.LogError("Default hardware map not found!");
				return;
			}
			AxisCount = _platformGameJoystickMap.axisCount;
			ButtonCount = _platformGameJoystickMap.buttonCount;
		}

		/// <summary>
		/// Fills only hardware facts; the BridgedController overload adds map and mapped-count data
		/// on top.
		/// </summary>
		private void CopyControllerInfoToBridgedData(BridgedControllerHWInfo data) {
			data.inputManagerSource = NativeJoystick.Source;
			data.inputSource = data.inputManagerSource;
			data.deviceType = JoystickDeviceType;
			data.hardwareIdentifier = NativeJoystick.HardwareIdentifier;
			data.hardwareAxisCount = HardwareAxisCount;
			data.hardwareButtonCount = HardwareButtonCount;
			data.hardwareHatCount = HardwareHatCount;
			data.hw_productName = NativeJoystick.ProductName;
			data.hw_productId = NativeJoystick.ProductId;
			data.hw_manufacturer = NativeJoystick.Manufacturer;
			data.hw_serialNumber = NativeJoystick.SerialNumber;
			data.hw_vendorId = NativeJoystick.VendorId;
			data.hw_version = (int)NativeJoystick.Version;
			data.hw_supportsVibration = NativeJoystick.SupportsVibration;
			data.hw_localVibrationMotorCount = (NativeJoystick != null) ? NativeJoystick.VibrationMotorCount : 0;
		}

		private void CopyControllerInfoToBridgedData(BridgedController data) {
			CopyControllerInfoToBridgedData((BridgedControllerHWInfo)data);
			data.sourceJoystick = this;
			data.gameHardwareMap = _platformGameJoystickMap != null ? _platformGameJoystickMap.ToGameHardwareControllerMap() : null;
			data.instanceName = NativeJoystick.ProductName;
			data.productName = NativeJoystick.ProductName;
			data.isXInputDevice = false;
			data.axisCount = AxisCount;
			data.buttonCount = ButtonCount;
			data.isButtonPressureSensitive = new bool[ButtonCount];
			for(int i = 0; i < ButtonCount; i++) {
				data.isButtonPressureSensitive[i] = HardwareButtons[i].IsPressureSensitive;
			}
			data.unknownControllerHats = CreateUnknownControllerHatMap();
			data.controllerTypeGuid = ControllerGuid;
			data.controllerExtension = extension;
		}

		/// <summary>
		/// For unknown controllers, describes 16 hats of 8 consecutive button indices each,
		/// starting at 128: hat 0 uses 128 to 135 and hat 15 uses 248 to 255.
		/// </summary>
		private UnknownControllerHat[] CreateUnknownControllerHatMap() {
			if(!_isUnknownController) return null;
			var arr = new UnknownControllerHat[16];
			for(int i = 0; i < 16; i++) {
				int hatOffset = 128 + (i * 8);
				var buttonIndices = new int[8];
				buttonIndices[0] = hatOffset;
				buttonIndices[1] = hatOffset + 1;
				buttonIndices[2] = hatOffset + 2;
				buttonIndices[3] = hatOffset + 3;
				buttonIndices[4] = hatOffset + 4;
				buttonIndices[5] = hatOffset + 5;
				buttonIndices[6] = hatOffset + 6;
				buttonIndices[7] = hatOffset + 7;
				var hatButtons = new UnknownControllerHat.HatButtons(buttonIndices);
				arr[i] = new UnknownControllerHat(hatButtons);
			}
			return arr;
		}

		/// <summary>
		/// Polls an AxisNamed device into the raw arrays; buttons are written without a timestamp,
		/// directly into the current loop's state.
		/// </summary>
		private void UpdateInputState() {
			var device = NativeJoystick as AxisNamedDevice;
			if(device == null) return;

			for(int i = 0; i < HardwareAxisCount; i++) {
				hardwareAxisValues[i] = device.GetAxisValue(i);
			}

			for(int i = 0; i < HardwareButtonCount; i++) {
				Buttons[i].SetButtonValue(device.GetButtonValue(i) ? 1 : 0, 0d, false);
			}

			for(int i = 0; i < HatValues.Length; i++) {
				HatValues[i] = device.GetHatValue(i);
			}
		}

		#endregion

		/// <summary>
		/// Comparisons for List.Sort; the manager sorts by hardware index before assigning ids and
		/// by input manager id afterwards.
		/// </summary>
		public static int CompareByInputManagerId(JoystickController a, JoystickController b) {
			if(a._inputManagerId < b._inputManagerId) return -1;
			if(a._inputManagerId > b._inputManagerId) return 1;
			return 0;
		}

		public static int CompareByHardwareIndex(JoystickController a, JoystickController b) {
			if(a.HardwareIndex < b.HardwareIndex) return -1;
			if(a.HardwareIndex > b.HardwareIndex) return 1;
			return 0;
		}

		/// <summary>
		/// Raw event state for one stick; values keep the device's integer scale until UpdateAxes
		/// converts them.
		/// </summary>
		public class StickData {
			public readonly bool HasXAxis;
			public readonly bool HasYAxis;
			public readonly int OtherAxisCount;
			public readonly int HatCount;
			public TimedAxisValue XAxis;
			public TimedAxisValue YAxis;
			public readonly TimedAxisValue[] OtherAxes;
			public readonly TimedAxisSnapshot[] HatData;

			public StickData(HidElementSet stick) {
				HasXAxis = stick.XAxis != null;
				HasYAxis = stick.YAxis != null;
				OtherAxisCount = stick.OtherAxisCount;
				HatCount = stick.PovCount;

				if(OtherAxisCount > 0) {
					// OtherAxes stays null when the stick has none, and the range check in
					// SetOtherAxisValue keeps it from being indexed.
					OtherAxes = new TimedAxisValue[OtherAxisCount];
				}

				if(HatCount <= 0) return;

				HatData = new TimedAxisSnapshot[HatCount];
				for(int i = 0; i < HatCount; i++) {
					// Hats start at -1 so an unreported hat reads as centred: every hat reader in
					// this class returns 0 or false for negative values.
					HatData[i].Value = -1;
				}
			}

			public void SetOtherAxisValue(int index, int value, double timestamp) {
				if(index < 0 || index >= OtherAxisCount) throw new ArgumentOutOfRangeException("index");
				OtherAxes[index].Value = value;
				OtherAxes[index].Timestamp = timestamp;
			}

			public void SetHatValue(int index, int value, double timestamp) {
				if(index < 0 || index >= HatCount) throw new ArgumentOutOfRangeException("index");
				HatData[index].Value = value;
				HatData[index].Timestamp = timestamp;
			}

			/// <summary>
			/// Copies the primary axes, then other axes and hats over their shared length when both
			/// sides have them.
			/// </summary>
			public void CopyFrom(StickData source) {
				if(source == null) return;

				XAxis = source.XAxis;
				YAxis = source.YAxis;

				if(OtherAxes != null && source.OtherAxes != null) {
					for(int i = 0; i < MathTools.Min(OtherAxes.Length, source.OtherAxes.Length); i++) {
						OtherAxes[i] = source.OtherAxes[i];
					}
				}

				if(HatData == null || source.HatData == null) return;

				for(int i = 0; i < MathTools.Min(HatData.Length, source.HatData.Length); i++) {
					HatData[i] = source.HatData[i];
				}
			}
		}

		/// <summary>
		/// Per-hardware-button state: a raw value, a pressure value, and a loop set holding the
		/// pressed flag per update loop.
		/// </summary>
		public class ButtonData {
			public readonly bool IsPressureSensitive;
			private int _rawValue;
			public float PressureValue;
			private ButtonLoopSet _loopSet;

			public int RawValue {
				get { return _rawValue; }
			}

			/// <summary>
			/// Pressure-sensitive buttons return their 0 to 1 pressure; others return 1 or 0 from
			/// the current loop's effective pressed flag.
			/// </summary>
			public float CurrentValue {
				get {
					if(IsPressureSensitive) return PressureValue;
					return _loopSet.Current.effectiveValue[0] ? 1f : 0f;
				}
			}

			public bool IsPressed {
				get { return _loopSet.Current.effectiveValue[0]; }
			}

			public ButtonData(bool isPressureSensitive) {
				IsPressureSensitive = isPressureSensitive;
				_loopSet = new ButtonLoopSet(ReInput.configVars.updateLoop, 1);
			}

			/// <summary>
			/// Pressure-sensitive values are scaled by 65536 and clamped, so 32768 gives 0.5, and
			/// any positive value counts as pressed; other buttons are pressed for any positive
			/// value. With useTimestamp the flag goes through the loop set, otherwise it is set on
			/// the current loop only.
			/// </summary>
			public void SetButtonValue(int value, double timestamp, bool useTimestamp) {
				_rawValue = value;

				bool pressed;
				if(IsPressureSensitive) {
					if(value > 0) {
						PressureValue = MathTools.Clamp(value / 65536f, 0f, 1f);
						pressed = true;
					} else {
						PressureValue = 0f;
						pressed = false;
					}
				} else {
					pressed = value > 0;
					PressureValue = pressed ? 1f : 0f;
				}

				if(useTimestamp) _loopSet.SetValue(0, pressed, timestamp);
				else _loopSet.Current.SetValue(0, pressed);
			}

			public void CopyFrom(ButtonData source) {
				if(source == null) return;
				_rawValue = source._rawValue;
				PressureValue = source.PressureValue;
				_loopSet = source._loopSet;
			}

			public void SetUpdateLoop(UpdateLoopType updateLoop) {
				_loopSet.SetUpdateLoop(updateLoop);
			}

			public void ResetFrameFlags() {
				_loopSet.Current.ClearWasTrueThisFrame();
			}

			public void ClearFrameFlags() {
				for(int i = 0; i < _loopSet.Count; i++) {
					_loopSet[i].ClearWasTrueThisFrame();
				}
			}
		}

		/// <summary>
		/// Output of one mapped button; CurrentValue is 0 or 1, or a pressure for a
		/// pressure-sensitive map entry.
		/// </summary>
		public class HardwareButtonData {
			public float CurrentValue;
			public readonly bool IsPressureSensitive;

			public HardwareButtonData(bool isPressureSensitive) {
				IsPressureSensitive = isPressureSensitive;
			}

			/// <summary>
			/// Copies only the value; pressure sensitivity stays as this object's own map decided.
			/// </summary>
			public void CopyFrom(HardwareButtonData source) {
				if(source == null) return;
				CurrentValue = source.CurrentValue;
			}
		}

		public struct TimedAxisValue {
			public int Value;
			public double Timestamp;

			public TimedAxisValue(int value, double timestamp) {
				Value = value;
				Timestamp = timestamp;
			}
		}

		public struct TimedAxisSnapshot {
			public int Value;
			public double Timestamp;

			public TimedAxisSnapshot(int value, double timestamp) {
				Value = value;
				Timestamp = timestamp;
			}
		}
	}
}
