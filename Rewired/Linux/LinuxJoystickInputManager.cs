/*
 * Bridges Linux joystick input into the controller system. A Linux input source supplies hardware
 * joysticks, and each one is wrapped in a JoystickDevice that reads raw axis, button and hat
 * values through a platform hardware map into its own cached arrays. Update drives each frame: it
 * pumps the source, rebuilds the device list when a change was flagged, then polls every device;
 * UpdateControllerData later copies one device's cache into a data updater chosen by input manager
 * id. On a rebuild, devices reclaim ids from the previous list or from a JoystickRegistry of past
 * devices, and connect and disconnect events come from comparing device GUIDs. Initialize has to
 * run first when joysticks are handled, because later rebuilds use the registry and device list it
 * creates.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Rewired;
using Rewired.Interfaces;
using Rewired.Utils;

internal class LinuxJoystickInputManager : PlatformInputManager {
	private IInputSource _inputSource;
	private List<JoystickDevice> _joysticks;
	/// <summary>
	/// Number of non-null devices added by the last rebuild; the per-frame loops use it rather than
	/// the list's Count.
	/// </summary>
	private int _joystickCount;
	private JoystickRegistry _registry;
	/// <summary>
	/// Set by the device-change callbacks and consumed at the start of the next Update, so the list
	/// is rebuilt inside Update rather than inside the callback.
	/// </summary>
	private bool _devicesChanged;
	/// <summary>
	/// Created once in the constructor, so GetInputDataUpdateDelegate returns the same delegate
	/// instance on every call.
	/// </summary>
	private Action<int, ControllerDataUpdater> _updateDataDelegate;
	private PlatformInputManager _primaryInputManager;
	private readonly bool _handleJoysticks;
	private readonly bool _handleUnifiedMouse;
	private readonly bool _handleUnifiedKeyboard;
	private readonly Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> _getHardwareJoystickMap;
	private readonly Func<int> _getNewJoystickId;

	public LinuxJoystickInputManager (Rewired.Data.ConfigVars configVars, Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager, Func<int> getNewJoystickId, bool handleJoysticks, bool handleUnifiedMouse, bool handleUnifiedKeyboard, bool useCustomDrivers) {
		// If any step throws, OnDestroy releases whatever was already built before the exception
		// leaves. OnDestroy checks each field for null, so a partly built instance is handled.
		try {
			_getHardwareJoystickMap = getHardwareJoystickMap_InputManager;
			_getNewJoystickId = getNewJoystickId;
			_handleJoysticks = handleJoysticks;
			_handleUnifiedMouse = handleUnifiedMouse;
			_handleUnifiedKeyboard = handleUnifiedKeyboard;
			_primaryInputManager = this;
			_inputSource = new LinuxInputSource(configVars.updateLoop, handleJoysticks, handleUnifiedMouse, handleUnifiedKeyboard, useCustomDrivers);
			_updateDataDelegate = new Action<int, ControllerDataUpdater>(UpdateControllerData);
			// The source's change event only raises a flag through OnDeviceChanged; the device
			// list itself is rebuilt later, inside Update.
			_inputSource.DeviceChangedEvent += new Action(OnDeviceChanged);
		} catch (Exception e) {
			OnDestroy();
			throw e;
		}
	}
	
	[CustomObfuscation(rename=false)]
	public override int deviceCount {
		// Reflects the list built by the last rebuild, not the live hardware, so it lags a connect
		// until the next Update.
		get { return _joystickCount; }
	}

	[CustomObfuscation(rename=false)]
	public override PlatformInputManager primaryInputManager {
		get { return _primaryInputManager; }
	}

	[CustomObfuscation(rename=false)]
	public override IInputSource inputSource {
		get { return _inputSource; }
	}

	[CustomObfuscation(rename=false)]
	public override InputSource inputSourceType {
		get { return InputSource.Linux; }
	}

	[CustomObfuscation(rename=false)]
	public override void Initialize () {
		// Without joystick handling, no registry and no device list are ever created; Update and
		// UpdateControllerData return early for that case, so neither is touched.
		if (_handleJoysticks) {
			_registry = new JoystickRegistry();
			RefreshJoysticks();
		}
	}

	[CustomObfuscation(rename=false)]
	public override void Update (UpdateLoopType updateLoop) {
		// The source is pumped every frame, including mouse- and keyboard-only setups, which stop
		// at the next check.
		if (_inputSource != null) {
			_inputSource.Update();
		}
		if (!_handleJoysticks) return;
		// The rebuild runs before polling, so a newly found device is already read in the same
		// frame.
		if (_devicesChanged) HandleDevicesChanged();
		// UpdateDevices is called before any device is read and UpdateFinished after all reads;
		// keep polling between the two.
		if (_inputSource != null) _inputSource.UpdateDevices(updateLoop);
		UpdateJoysticks();
		if (_inputSource != null) _inputSource.UpdateFinished();
	}

	[CustomObfuscation(rename=false)]
	public override void OnDestroy () {
		// Every acquired hardware device is unacquired before the source that produced it is
		// disposed.
		if (_joysticks != null) {
			int count = _joysticks.Count;
			for (int i = 0; i < count; i++) {
				if (_joysticks[i] != null) {
					HardwareJoystick hardware = _joysticks[i].Hardware;
					if (hardware != null) {
						((InputDevice)hardware).Unacquire();
					}
				}
			}
		}
		if (_inputSource != null) {
			((IDisposable)_inputSource).Dispose();
		}
	}

	[CustomObfuscation(rename=false)]
	public override Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate () {
		return _updateDataDelegate;
	}

	[CustomObfuscation(rename=false)]
	public override void UpdateControllerData (int inputManagerId, ControllerDataUpdater data) {
		if (!_handleJoysticks) return;
		// Linear search over the current devices; the first device with a matching id fills the
		// data. If no device matches, the data object is left untouched.
		for (int i = 0; i < _joystickCount; i++) {
			if (_joysticks[i].inputManagerId != inputManagerId) continue;
			_joysticks[i].FillData(data);
			break;
		}
	}

	[CustomObfuscation(rename=false)]
	public override void SystemDeviceConnected () {
		// Flags a rebuild for the next Update, then forwards the notice to any subscribers.
		if (_handleJoysticks) _devicesChanged = true;
		if (_SystemDeviceConnectedEvent != null) _SystemDeviceConnectedEvent();
	}

	[CustomObfuscation(rename=false)]
	public override void SystemDeviceDisconnected () {
		if (_handleJoysticks) _devicesChanged = true;
		if (_SystemDeviceDisconnectedEvent != null) _SystemDeviceDisconnectedEvent();
	}

	[CustomObfuscation(rename=false)]
	public override void SetUnityJoystickId (int joystickId, int unityJoystickId) {
	}

	[CustomObfuscation(rename=false)]
	public override IUnifiedMouseSource GetUnifiedMouseSource () {
		// This manager supplies no unified mouse source; callers always get null.
		return null;
	}

	[CustomObfuscation(rename=false)]
	public override IUnifiedKeyboardSource GetUnifiedKeyboardSource () {
		return null;
	}

	private void RefreshJoysticks () {
		RefreshJoysticks(GetHardwareJoysticks());
	}
	
	/// <summary>
	/// Builds a fresh list instead of editing the old one: null hardware entries are skipped, each
	/// remaining device copies its identity from the hardware, acquires it and initializes. Ids are
	/// then assigned, an info event is raised per device, and connect and disconnect events are
	/// derived by comparing the old and new lists.
	/// </summary>
	private void RefreshJoysticks (IList<HardwareJoystick> hardwareJoysticks) {
		int hardwareCount = hardwareJoysticks.Count;
		int count = 0;
		// The previous list is kept only for id matching and for the event comparison below; its
		// device objects are not reused, but CopyFrom carries their state over.
		List<JoystickDevice> previousJoysticks = _joysticks;
		int previousCount = _joystickCount;
		_joysticks = new List<JoystickDevice>();
		for (int i = 0; i < hardwareCount; i++) {
			if (hardwareJoysticks[i] == null) continue;
			HardwareJoystick hardware = hardwareJoysticks[i];
			var joystick = new JoystickDevice(_getHardwareJoystickMap);
			joystick.Hardware = hardware;
			joystick.DeviceGuid = ((InputDevice)hardware).InstanceGuid;
			joystick.InstanceName = ((InputDevice)hardware).Name;
			joystick.ProductName = ((InputDevice)hardware).Name;
			joystick.SystemDeviceName = ((InputDevice)hardware).DisplayName;
			joystick.PidVid = ((InputDevice)hardware).Identifier;
			joystick.ProductId = ((InputDevice)hardware).ProductId;
			joystick.ProductVersion = hardware.ProductVersion;
			joystick.IsBluetoothDevice = ((InputDevice)hardware).IsBluetooth;
			joystick.SupportsVibration = ((InputDevice)hardware).SupportsVibration;
			joystick.LocalVibrationMotorCount = ((InputDevice)hardware).MotorCount;
			joystick.SourceType = ((InputDevice)hardware).Mapping;
			// The hardware joystick id becomes the sort key, so during id matching devices with
			// lower hardware ids get the first pick.
			joystick.SortOrder = hardware.JoystickId;
			joystick.HardwareAxisCount = hardware.AxisCount;
			joystick.HardwareButtonCount = hardware.ButtonCount;
			joystick.HardwareHatCount = hardware.HatCount;
			joystick.extension = ((InputDevice)hardware).ExtensionInfo;
			((InputDevice)hardware).Acquire();
			joystick.InitializeDevice();
			_joysticks.Add(joystick);
			count++;
		}
		_joystickCount = count;
		// AssignJoystickIds also re-sorts _joysticks by input manager id, so indices are only
		// meaningful after this call.
		AssignJoystickIds(previousCount, count, previousJoysticks, _joysticks);
		int k = 0;
		while (k < count) {
			// Info events are raised after ids are assigned, so listeners see the final ids.
			if (_UpdateControllerInfoEvent != null) _UpdateControllerInfoEvent(new UpdateControllerInfoEventArgs(_joysticks[k]));
			k++;
		}
		// First call reports old devices whose GUID is missing from the new list as disconnected;
		// the second reports new devices absent from the old list as connected. On the first
		// refresh the old list is null, so nothing disconnects and every device is reported as
		// connected.
		RaiseChangedJoystickEvents(previousJoysticks, _joysticks, false);
		RaiseChangedJoystickEvents(_joysticks, previousJoysticks, true);
	}

	private void UpdateJoysticks () {
		for (int i = 0; i < _joystickCount; i++) {
			var joystick = _joysticks[i];
			if (joystick != null) joystick.Update();
		}
	}

	private bool IsDeviceAttached (InputDevice device) {
		try {
			return device.IsAttached();
		} catch {
			return false;
		}
	}

	private IList<HardwareJoystick> GetHardwareJoysticks () {
		return _inputSource.GetJoysticks<HardwareJoystick>();
	}

	/// <summary>
	/// Passes run strictly in order, and each pass skips devices that already have an input manager
	/// id, so earlier passes win. The order is: previous list by GUID, previous list by identity
	/// hash, registry by GUID, registry by hash, then fresh ids for whatever is left.
	/// </summary>
	private void AssignJoystickIds (int previousCount, int count, List<JoystickDevice> previousJoysticks, List<JoystickDevice> joysticks) {
		// Previous-list matching is only attempted when both the old and the new list are
		// non-empty.
		bool hadPrevious = previousCount > 0 && count > 0;
		if (count > 0) {
			// Sorting by hardware joystick id first makes matching deterministic when two devices
			// could claim the same old identity.
			joysticks.Sort(new Comparison<JoystickDevice>(JoystickDevice.CompareBySortOrder));
		}
		if (hadPrevious) {
			MatchPreviousJoysticks(count, joysticks, previousCount, previousJoysticks, JoystickRegistry.MatchKind.ByDeviceGuid);
			MatchPreviousJoysticks(count, joysticks, previousCount, previousJoysticks, JoystickRegistry.MatchKind.ByIdentityHash);
		}
		MatchRegisteredJoysticks(count, joysticks, JoystickRegistry.MatchKind.ByDeviceGuid);
		MatchRegisteredJoysticks(count, joysticks, JoystickRegistry.MatchKind.ByIdentityHash);
		int i = 0;
		while (i < count) {
			JoystickDevice joystick = joysticks[i];
			if (joystick != null && joystick.inputManagerId < 0) {
				// Takes the lowest free id. For example, if matched devices already hold 0 and 2,
				// the first unmatched device gets 1 and the next gets 3.
				joystick.inputManagerId = GetNextFreeInputManagerId(joysticks);
				joystick.rewiredId = _getNewJoystickId();
				_registry.Register(joystick);
			}
			i++;
		}
		// The final order by input manager id is what the rest of the class sees in _joysticks.
		joysticks.Sort(new Comparison<JoystickDevice>(JoystickDevice.CompareByInputManagerId));
	}

	private void ClearDuplicateInputManagerId (List<JoystickDevice> joysticks, int skipIndex, int inputManagerId) {
		int count = joysticks.Count;
		for (int i = 0; i < count; i++) {
			if (i == skipIndex || joysticks[i] == null || joysticks[i].inputManagerId != inputManagerId) continue;
			joysticks[i].inputManagerId = -1;
		}
	}

	/// <summary>
	/// True when no non-null device in the list currently holds the given input manager id.
	/// </summary>
	private bool IsInputManagerIdFree (List<JoystickDevice> joysticks, int inputManagerId) {
		int count = joysticks.Count;
		for (int i = 0; i < count; i++) {
			if (joysticks[i] != null && joysticks[i].inputManagerId == inputManagerId) return false;
		}
		return true;
	}

	/// <summary>
	/// Returns the smallest non-negative id no device holds. The loop always ends because the list
	/// is finite, though each candidate rescans the whole list.
	/// </summary>
	private int GetNextFreeInputManagerId (List<JoystickDevice> joysticks) {
		int id = 0;
		for (;;) {
			bool used = false;
			int count = joysticks.Count;
			for (int i = 0; i < count; i++) {
				if (joysticks[i] != null && joysticks[i].inputManagerId == id) {
					used = true;
					break;
				}
			}
			if (!used) {
				return id;
			}
			id++;
		}
	}

	/// <summary>
	/// Used so the same rewired id is never handed to two devices in one rebuild. Devices not yet
	/// assigned hold -1.
	/// </summary>
	private bool IsRewiredIdInUse (List<JoystickDevice> joysticks, int rewiredId) {
		if (joysticks == null) return false;
		for (int i = 0; i < joysticks.Count; i++) {
			if (joysticks[i].rewiredId == rewiredId) return true;
		}
		return false;
	}

	private void MatchPreviousJoysticks (int count, List<JoystickDevice> joysticks, int previousCount, List<JoystickDevice> previousJoysticks, JoystickRegistry.MatchKind matchKind) {
		// GetMatchScore gives 2 for a GUID match and 1 for an identity-hash match, so the GUID
		// pass accepts only 2 while the hash pass accepts either.
		int minScore = (matchKind == JoystickRegistry.MatchKind.ByDeviceGuid) ? 2 : 1;
		for (int i = 0; i < count; i++) {
			JoystickDevice joystick = joysticks[i];
			if (joystick == null) continue;
			if (joystick.inputManagerId >= 0) continue;
			for (int k = 0; k < previousCount; k++) {
				JoystickDevice previous = previousJoysticks[k];
				// A previous device whose rewired id is already taken in this rebuild is skipped,
				// so two new devices cannot both inherit it.
				if (previous == null || IsRewiredIdInUse(joysticks, previous.rewiredId)) continue;
				if (joystick.GetMatchScore(previous) < minScore) continue;
				// CopyFrom takes over both ids and the cached input, so values carry across the
				// rebuild; the registry is then updated with the result.
				joystick.CopyFrom(previous);
				_registry.Register(joystick);
				break;
			}
		}
	}

	/// <summary>
	/// Falls back to devices remembered from earlier rebuilds. The first entry found that has a
	/// non-negative input manager id and a rewired id not already in use is accepted.
	/// </summary>
	private void MatchRegisteredJoysticks (int count, List<JoystickDevice> joysticks, JoystickRegistry.MatchKind matchKind) {
		for (int i = 0; i < count; i++) {
			JoystickDevice joystick = joysticks[i];
			if (joystick == null || joystick.inputManagerId >= 0) continue;
			JoystickRegistry.RegistryEntry match = null;
			// Register is only called after the foreach has left the iterator, because Register
			// adds and removes registry entries.
			foreach (var entry in _registry.MatchingEntries(joystick, matchKind)) {
				if (IsRewiredIdInUse(joysticks, entry.RewiredId)) continue;
				if (entry.InputManagerId < 0) continue;
				match = entry;
				break;
			}
			if (match == null) continue;
			int inputManagerId = match.InputManagerId;
			// The remembered slot may already be taken in this rebuild; the device then gets the
			// next free id and the entry is updated. For example, if the entry remembers 0 but
			// another device already holds 0, this device gets 1 and the entry now stores 1.
			if (!IsInputManagerIdFree(joysticks, inputManagerId)) {
				inputManagerId = GetNextFreeInputManagerId(joysticks);
				match.InputManagerId = inputManagerId;
			}
			joystick.rewiredId = match.RewiredId;
			joystick.inputManagerId = inputManagerId;
			_registry.Register(joystick);
		}
	}

	private void HandleDevicesChanged () {
		IList<HardwareJoystick> hardwareJoysticks = GetHardwareJoysticks();
		// The rebuild happens only when the set of GUIDs differs. The flag is cleared either way,
		// so a change notice that leaves the GUID set unchanged raises no events.
		if (HaveJoysticksChanged(hardwareJoysticks)) { RefreshJoysticks(hardwareJoysticks); }
		_devicesChanged = false;
	}

	/// <summary>
	/// Checks both directions: any hardware GUID not held by a current device, or any current
	/// device GUID no longer in the hardware list. Swapping one device for another of the same
	/// count is therefore still detected.
	/// </summary>
	private bool HaveJoysticksChanged (IList<HardwareJoystick> hardwareJoysticks) {
		int hardwareCount = hardwareJoysticks.Count;
		for (int i = 0; i < hardwareCount; i++) {
			if (hardwareJoysticks[i] == null) continue;
			if (!ContainsJoystick(((InputDevice)hardwareJoysticks[i]).InstanceGuid)) return true;
		}
		int count = _joysticks.Count;
		for (int i = 0; i < count; i++) {
			if (_joysticks[i] == null) continue;
			if (!ContainsHardwareJoystick(hardwareJoysticks, _joysticks[i].DeviceGuid)) return true;
		}
		return false;
	}

	private bool ContainsJoystick (Guid deviceGuid) {
		int count = _joysticks.Count;
		for (int i = 0; i < count; i++) {
			if (_joysticks[i] == null) continue;
			if (_joysticks[i].DeviceGuid == deviceGuid) return true;
		}
		return false;
	}

	private bool ContainsHardwareJoystick (IList<HardwareJoystick> hardwareJoysticks, Guid deviceGuid) {
		int count = hardwareJoysticks.Count;
		for (int i = 0; i < count; i++) {
			if (hardwareJoysticks[i] == null) continue;
			if (((InputDevice)hardwareJoysticks[i]).InstanceGuid == deviceGuid) return true;
		}
		return false;
	}

	/// <summary>
	/// Reports every non-null device in the first list whose GUID is absent from the other list.
	/// The connected flag selects which event is raised.
	/// </summary>
	private void RaiseChangedJoystickEvents (List<JoystickDevice> joysticks, List<JoystickDevice> otherJoysticks, bool connected) {
		if (joysticks == null) return;
		int count = (joysticks != null) ? joysticks.Count : 0;
		int otherCount = (otherJoysticks != null) ? otherJoysticks.Count : 0;
		for (int i = 0; i < count; i++) {
			JoystickDevice joystick = joysticks[i];
			if (joystick == null) continue;
			bool found = false;
			if (otherJoysticks != null) {
				for (int k = 0; k < otherCount; k++) {
					JoystickDevice other = otherJoysticks[k];
					if (other != null && joystick.DeviceGuid == other.DeviceGuid) {
						found = true;
						break;
					}
				}
			}
			if (!found) RaiseJoystickEvent(joysticks[i], connected);
		}
	}

	private void RaiseJoystickEvent (JoystickDevice joystick, bool connected) {
		if (connected) {
			if (_DeviceConnectedEvent != null) _DeviceConnectedEvent(joystick.ToBridgedController());
		} else {
			// Disconnect arguments carry only the rewired id, so the id must still be the one
			// listeners were given on connect.
			if (_DeviceDisconnectedEvent != null) _DeviceDisconnectedEvent(joystick.ToControllerDisconnectedEventArgs());
		}
	}

	private void OnDeviceChanged () {
		if (_handleJoysticks) _devicesChanged = true;
		// Every change from the source is forwarded through SystemDeviceConnected, so subscribers
		// to that event receive removals as well as additions.
		SystemDeviceConnected();
	}

	/// <summary>
	/// Wraps one hardware joystick. Its identity fields are copied in during a rebuild, a hardware
	/// map is chosen from them, and Update refreshes the cached axis and button arrays that
	/// FillData later copies out.
	/// </summary>
	private class JoystickDevice : IInputManagerJoystick, IInputManagerJoystickPublic {
		private int _rewiredId;
		private int _inputManagerId;

		[CustomObfuscation(rename=false)]
		public int rewiredId {
			get { return _rewiredId; }
			set { _rewiredId = value; }
		}

		[CustomObfuscation(rename=false)]
		public int inputManagerId {
			get { return _inputManagerId; }
			set { _inputManagerId = value; }
		}

		public Guid ControllerTypeGuid;
		public string ControllerName;

		[CustomObfuscation(rename=false)]
		public string name {
			get {
				// Falls back to the product name when the map's controller name is the literal
				// "Unknown Controller".
				return (ControllerName != "Unknown Controller") ? ControllerName : ProductName;
			}
		}

		[CustomObfuscation(rename=false)]
		public long? systemId {
			get {
				// Stays null until the device has been given an input manager id of zero or more.
				return (_inputManagerId < 0) ? new long?() : (long)_inputManagerId;
			}
		}

		[CustomObfuscation(rename=false)]
		public int unityId {
			get { return 0; }
		}

		[CustomObfuscation(rename=false)]
		public Guid instanceGuid {
			get { return DeviceGuid; }
		}

		[CustomObfuscation(rename=false)]
		public Guid persistentGuid {
			get { return instanceGuid; }
		}

		public HardwareJoystick Hardware;
		public JoystickSourceType SourceType;
		public string InstanceName;
		public string ProductName;
		public string SystemDeviceName;
		public int ProductId;
		public int ProductVersion;
		public Guid DeviceGuid;
		public Rewired.PidVid PidVid;
		/// <summary>
		/// Set by InitializeDevice from the system device name and the product GUID; it is the
		/// looser identity used when a device's GUID changes between connections.
		/// </summary>
		public Guid HardwareIdHash;
		private float[] _axisValues;
		private bool[] _buttonValues;
		public int SortOrder;
		public int AxisCount;
		public int ButtonCount;
		public int HardwareAxisCount;
		public int HardwareButtonCount;
		public int HardwareHatCount;
		public bool IsBluetoothDevice;
		public bool SupportsVibration;
		public int LocalVibrationMotorCount;
		private HardwareJoystickMap_InputManager _hardwareMap;
		private Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> _getHardwareJoystickMap;
		private bool _isUnknownController;
		private bool _hasReceivedInput;
		private Rewired.Controller.Extension _extension;
		[CustomObfuscation(rename=false)]
		public Rewired.Controller.Extension extension {
			get { return _extension; }
			set { _extension = value; }
		}

		/// <summary>
		/// The hardware call takes the motor index first and the amount second, the reverse of this
		/// method's parameters.
		/// </summary>
		[CustomObfuscation(rename=false)]
		public void SetVibration (float amount, int motorIndex) {
			((InputDevice)Hardware).SetVibration(motorIndex, amount, false);
		}

		[CustomObfuscation(rename=false)]
		public void StopVibration () {
			((InputDevice)Hardware).StopVibration();
		}

		public JoystickDevice (Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager) {
			_getHardwareJoystickMap = getHardwareJoystickMap_InputManager;
			// -1 marks both ids as unassigned; the matching passes treat any input manager id
			// below zero as still open.
			_inputManagerId = -1;
			_rewiredId = -1;
		}

		/// <summary>
		/// Button count first counts each hat as eight buttons; for example, 12 buttons and 1 hat
		/// give 20. LoadHardwareMap then replaces both counts with the map's counts when a map is
		/// found, and the arrays are sized from whichever counts result.
		/// </summary>
		public void InitializeDevice () {
			HardwareIdHash = MiscTools.CreateGuidHashSHA1(SystemDeviceName + PidVid.ToProductGuid());
			AxisCount = HardwareAxisCount;
			ButtonCount = HardwareButtonCount + (HardwareHatCount * 8);
			LoadHardwareMap();
			ControllerTypeGuid = _hardwareMap.hardwareMapIdentifier.guid;
			ControllerName = _hardwareMap.controllerName;
			// An empty type GUID marks the controller as unknown, which is what makes
			// CreateUnknownControllerHats produce hat data.
			_isUnknownController = (ControllerTypeGuid == System.Guid.Empty);
			_axisValues = new float[AxisCount];
			_buttonValues = new bool[ButtonCount];
			// The closing Update fills the arrays with current hardware state before the first
			// FillData.
			Update();
		}

		/// <summary>
		/// Only the overlapping part of each array is copied. For example, 10 old buttons and 8 new
		/// ones copy 8. A null source is ignored.
		/// </summary>
		public void CopyFrom (LinuxJoystickInputManager.JoystickDevice other) {
			if (other == null) return;
			_inputManagerId = other._inputManagerId;
			_rewiredId = other._rewiredId;
			for (int i = 0; i < Rewired.Utils.MathTools.Min(_buttonValues.Length, other._buttonValues.Length); i++) {
				_buttonValues[i] = other._buttonValues[i];
			}
			for (int i = 0; i < Rewired.Utils.MathTools.Min(_axisValues.Length, other._axisValues.Length); i++) {
				_axisValues[i] = other._axisValues[i];
			}
			_hasReceivedInput = other._hasReceivedInput;
		}
		
		[CustomObfuscation(rename=false)]
		public void Update () {
			UpdateAxes();
			UpdateButtons();
			// Latches true the first time any hardware element is active; nothing in this class
			// resets it.
			if (!_hasReceivedInput && Hardware.AnyActive) {
				_hasReceivedInput = true;
			}
		}

		[CustomObfuscation(rename=false)]
		public void FillData (Rewired.ControllerDataUpdater dataUpdater) {
			// The data object must have been sized for this device's mapped counts; any mismatch
			// throws instead of copying partial data.
			if (AxisCount != dataUpdater.axisCount || ButtonCount != dataUpdater.buttonCount) throw new Exception("This controller signature does not match the data object!");
			for (int i = 0; i < AxisCount; i++) {
				dataUpdater.axisValues[i] = _axisValues[i];
			}
			for (int i = 0; i < ButtonCount; i++) {
				dataUpdater.buttonValues[i] = _buttonValues[i];
			}
			// The flag on the data object is only ever raised here, never cleared.
			if (_hasReceivedInput && !dataUpdater.hasReceivedInput) {
				dataUpdater.hasReceivedInput = true;
			}
		}

		/// <summary>
		/// Equal rewired ids score 2 no matter what the counts are. Otherwise axis, button and hat
		/// counts must all agree; then a shared GUID scores 2, a shared identity hash scores 1, and
		/// anything else scores 0.
		/// </summary>
		public int GetMatchScore (LinuxJoystickInputManager.JoystickDevice other) {
			if (other._rewiredId == _rewiredId) return 2;
			if (HardwareAxisCount != other.HardwareAxisCount) return 0;
			if (HardwareButtonCount != other.HardwareButtonCount) return 0;
			if (HardwareHatCount != other.HardwareHatCount) return 0;
			if (other.DeviceGuid == DeviceGuid) return 2;
			if (other.HardwareIdHash == HardwareIdHash) return 1;
			return 0;
		}

		private BridgedControllerHWInfo CreateHardwareInfo () {
			var info = new BridgedControllerHWInfo();
			FillHardwareInfo(info);
			return info;
		}

		[CustomObfuscation(rename=false)]
		public BridgedController ToBridgedController () {
			var controller = new BridgedController();
			FillHardwareInfo(controller);
			return controller;
		}

		[CustomObfuscation(rename=false)]
		public ControllerDisconnectedEventArgs ToControllerDisconnectedEventArgs () {
			return new ControllerDisconnectedEventArgs(_rewiredId);
		}

		/// <summary>
		/// Values are read only when the map is for the Linux platform. Map axis i is written to
		/// cache slot i, so a map with more axes than AxisCount throws in UpdateAxis.
		/// </summary>
		private void UpdateAxes () {
			if (AxisCount <= 0) {
				return;
			}
			if (_hardwareMap.map.platform != InputPlatform.Linux) {
				return;
			}
			var linuxMap = (Rewired.Data.Mapping.HardwareJoystickMap.Platform_Linux_Base)(object)_hardwareMap.map;
			var axes = linuxMap.Axes_orig;
			if (axes == null) return;
			for (int i = 0; i < axes.Length; i++) {
				UpdateAxis(axes[i], i);
			}
		}

		/// <summary>
		/// Mirrors UpdateAxes for buttons: map button i fills cache slot i, and oversize maps
		/// throw.
		/// </summary>
		private void UpdateButtons () {
			if (ButtonCount <= 0) {
				return;
			}
			if (_hardwareMap.map.platform != InputPlatform.Linux) {
				return;
			}
			var linuxMap = (Rewired.Data.Mapping.HardwareJoystickMap.Platform_Linux_Base)(object)_hardwareMap.map;
			var buttons = linuxMap.Buttons_orig;
			if (buttons == null) return;
			for (int i = 0; i < buttons.Length; i++) {
				UpdateButton(buttons[i], i);
			}
		}

		private void UpdateAxis (Rewired.Data.Mapping.HardwareJoystickMap.Platform_Linux_Base.Axis axis, int index) {
			if (index >= AxisCount) {
				throw new Exception("Number of axes in hardware map does not match number of axes found in controller!");
			}
			_axisValues[index] = ReadAxisValue(axis);
		}

		private void UpdateButton (Rewired.Data.Mapping.HardwareJoystickMap.Platform_Linux_Base.Button button, int index) {
			if (index >= ButtonCount) {
				throw new Exception("Number of buttons in hardware map does not match number of buttons found in controller!");
			}
			_buttonValues[index] = ReadButtonValue(button);
		}

		/// <summary>
		/// Any out-of-range or negative source index reads as 0. A pressed button source gives +1
		/// or -1 according to its pole. A hat source is converted by GetHatAxisValue, clipped to
		/// the requested half range, then optionally inverted.
		/// </summary>
		private float ReadAxisValue (Rewired.Data.Mapping.HardwareJoystickMap.Platform_Linux_Base.Axis axis) {
			if (axis.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Axis) {
				int axisIndex = axis.sourceAxis;
				if (axisIndex < 0) {
					return 0f;
				}
				if (axisIndex >= HardwareAxisCount) {
					return 0f;
				}
				if (axisIndex >= 56) {
					return 0f;
				}
				return Hardware.GetAxisValue(axisIndex);
			}
			if (axis.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Button) {
				int buttonIndex = axis.sourceButton;
				if (buttonIndex < 0) {
					return 0f;
				}
				if (buttonIndex >= HardwareButtonCount) {
					return 0f;
				}
				if (buttonIndex >= 256) {
					return 0f;
				}
				bool pressed = Hardware.GetButtonValue(buttonIndex);
				if (!pressed) {
					return 0f;
				}
				return (axis.buttonAxisContribution == Pole.Positive) ? 1f : (-1f);
			}
			if (axis.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Hat) {
				int hatIndex = axis.sourceHat;
				if (hatIndex < 0) {
					return 0f;
				}
				if (hatIndex >= HardwareHatCount) {
					return 0f;
				}
				if (hatIndex >= 4) {
					return 0f;
				}
				int hatValue = Hardware.GetHatValue(hatIndex);
				// A negative hat value reads as centered and yields 0.
				if (hatValue < 0) {
					return 0f;
				}
				float value;
				if (axis.sourceHatDirection == Rewired.Data.Mapping.AxisDirection.Cw) {
					value = GetHatAxisValue(hatValue, Rewired.Data.Mapping.AxisDirection.Cw);
				} else {
					value = GetHatAxisValue(hatValue, Rewired.Data.Mapping.AxisDirection.Ccw);
				}
				// Positive range keeps only values of zero or more and the other partial range
				// keeps only values of zero or less. For example, a Cw hat at 27000 gives -1,
				// which a Positive range turns into 0.
				if (axis.sourceHatRange != AxisRange.Full) {
					if (axis.sourceHatRange == AxisRange.Positive) {
						if (value < 0f) {
							return 0f;
						}
					} else {
						if (value > 0f) {
							return 0f;
						}
					}
				}
				return (!axis.invert) ? value : (value * -1f);
			}
			return 0f;
		}

		/// <summary>
		/// Button sources support an ignore list (any pressed listed button forces false) and a
		/// combination mode (true only when every listed button is pressed and the list is
		/// non-empty). Otherwise a single bounds-checked button is read. Axis and hat sources are
		/// handled below.
		/// </summary>
		private bool ReadButtonValue (Rewired.Data.Mapping.HardwareJoystickMap.Platform_Linux_Base.Button button) {
			if (button.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Button) {
				if (button.ignoreIfButtonsActive) {
					for (int i = 0; i < button.ignoreIfButtonsActiveButtons.Length; i++) {
						if (Hardware.GetButtonValue(button.ignoreIfButtonsActiveButtons[i])) return false;
					}
				}
				if (button.requireMultipleButtons) {
					bool anyRequired = false;
					for (int i = 0; i < button.requiredButtons.Length; i++) {
						if (!Hardware.GetButtonValue(button.requiredButtons[i])) return false;
						anyRequired = true;
					}
					if (anyRequired) {
						return true;
					}
					return false;
				} else {
					int buttonIndex = button.sourceButton;
					if (buttonIndex < 0) return false;
					if (buttonIndex >= HardwareButtonCount) return false;
					if (buttonIndex >= 256) return false;
					return Hardware.GetButtonValue(buttonIndex);
				}
			} else {
				if (button.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Axis) {
					int axisIndex = button.sourceAxis;
					if (axisIndex < 0) return false;
					if (axisIndex >= HardwareAxisCount) return false;
					if (axisIndex >= 56) return false;
					float value = Hardware.GetAxisValue(axisIndex);
					// The value must exceed the dead zone in magnitude and lie on the configured
					// pole. For example, with a dead zone of 0.5 a value of -0.7 is pressed for a
					// negative pole but not for a positive one.
					if (MathTools.Abs(value) <= button.axisDeadZone) return false;
					if (button.sourceAxisPole != Pole.Positive) {
						if (value > 0f) return false;
					} else {
						if (value < 0f) return false;
					}
					return true;
				} else {
					if (button.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Hat) {
						int hatIndex = button.sourceHat;
						if (hatIndex < 0) return false;
						if (hatIndex >= HardwareHatCount) return false;
						if (hatIndex >= 4) return false;
						var direction = button.sourceHatDirection;
						// The eight directions map to indices 0 to 7, running clockwise from Up;
						// IsHatDirectionActive turns the index into a center value.
						switch (direction) {
							case Rewired.Data.Mapping.HatDirection.Up: {
								return IsHatDirectionActive(Hardware.GetHatValue(hatIndex), 0, button.sourceHatType);
							}
							case Rewired.Data.Mapping.HatDirection.UpRight: {
								return IsHatDirectionActive(Hardware.GetHatValue(hatIndex), 1, button.sourceHatType);
							}
							case Rewired.Data.Mapping.HatDirection.Right: {
								return IsHatDirectionActive(Hardware.GetHatValue(hatIndex), 2, button.sourceHatType);
							}
							case Rewired.Data.Mapping.HatDirection.DownRight: {
								return IsHatDirectionActive(Hardware.GetHatValue(hatIndex), 3, button.sourceHatType);
							}
							case Rewired.Data.Mapping.HatDirection.Down: {
								return IsHatDirectionActive(Hardware.GetHatValue(hatIndex), 4, button.sourceHatType);
							}
							case Rewired.Data.Mapping.HatDirection.DownLeft: {
								return IsHatDirectionActive(Hardware.GetHatValue(hatIndex), 5, button.sourceHatType);
							}
							case Rewired.Data.Mapping.HatDirection.Left: {
								return IsHatDirectionActive(Hardware.GetHatValue(hatIndex), 6, button.sourceHatType);
							}
							case Rewired.Data.Mapping.HatDirection.UpLeft: {
								return IsHatDirectionActive(Hardware.GetHatValue(hatIndex), 7, button.sourceHatType);
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The center is 4500 times the direction index. A diagonal-type check is true only when
		/// the value equals the center exactly. Otherwise the value must lie strictly within 9000
		/// of the center; for Right (center 9000) that means 0 &lt; value &lt; 18000.
		/// </summary>
		private bool IsHatDirectionActive (int hatValue, int direction, Rewired.Data.Mapping.HatType hatType) {
			if (hatValue < 0) {
				return false;
			}
			if (_hardwareMap.isUnknownController) {
				// For unknown controllers the helper may reject the direction outright, and it
				// receives the hat type by reference, so the type used below can change.
				if (!InputTools.HandleForced4WayHatsOnUnknownControllers(direction, ref hatType)) {
					return false;
				}
			}
			int step = 4500;
			int center = step * direction;
			if (hatType == Rewired.Data.Mapping.HatType.Diagonal && hatValue != center) {
				return false;
			}
			int wrapThreshold;
			int halfRange;
			if (hatType == Rewired.Data.Mapping.HatType.Diagonal) {
				wrapThreshold = 31500;
				halfRange = step * 1;
			} else {
				wrapThreshold = 27000;
				halfRange = step * 2;
			}
			// Only Up wraps: values above the threshold are shifted down by 36000, so 31500
			// becomes -4500 and counts as near center 0.
			if (direction == 0 && hatValue > wrapThreshold) {
				hatValue -= 36000;
			}
			if (hatValue >= center + halfRange) {
				return false;
			}
			if (hatValue <= center - halfRange) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Cw (and any direction other than Ccw) gives 1 for values between 0 and 18000, -1 above
		/// 18000, and 0 at exactly 0 or 18000. Ccw gives 1 below 9000 or above 27000, -1 between
		/// 9000 and 27000, and 0 at exactly 9000 or 27000.
		/// </summary>
		private float GetHatAxisValue (int hatValue, Rewired.Data.Mapping.AxisDirection direction) {
			if (hatValue < 0) {
				return 0f;
			}
			if (direction == Rewired.Data.Mapping.AxisDirection.Ccw) {
				if (hatValue > 27000) {
					return 1f;
				}
				if (hatValue >= 9000) {
					if (hatValue < 27000 && hatValue > 9000) {
						return -1f;
					}
					return 0f;
				}
				return 1f;
			}
			if (hatValue > 0 && hatValue < 18000) {
				return 1f;
			}
			if (hatValue > 18000) {
				return -1f;
			}
			return 0f;
		}

		private ControlDeviceType GetDeviceType (JoystickSourceType sourceType) {
			if (sourceType == JoystickSourceType.GamepadSource) return ControlDeviceType.Gamepad;
			// The enum's default value maps to a generic joystick; unlisted source types fall
			// through to Other.
			if (sourceType == default(JoystickSourceType)) return ControlDeviceType.Joystick;
			if (sourceType == JoystickSourceType.WheelSource) return ControlDeviceType.Wheel;
			if (sourceType == JoystickSourceType.JoystickSource) return ControlDeviceType.Stick;
			return ControlDeviceType.Other;
		}

		/// <summary>
		/// The lookup receives hardware info built from this device, so Hardware and the identity
		/// fields must be set beforehand. When no map is found, the error is logged and the counts
		/// set by InitializeDevice stay in place.
		/// </summary>
		private void LoadHardwareMap () {
			_hardwareMap = _getHardwareJoystickMap(CreateHardwareInfo());
			if (_hardwareMap == null) {
				Logger.LogError("Default hardware map not found!");
				return;
			}
			if (_hardwareMap.useSystemName && !string.IsNullOrEmpty(SystemDeviceName)) {
				// Runs of whitespace collapse to single spaces and the ends are trimmed; for
				// example, "  Pad   Two " becomes "Pad Two". An all-blank name leaves the map's
				// name unchanged.
				string systemName = Regex.Replace(SystemDeviceName, @"\s+", " ");
				systemName = systemName.Trim();
				if (!string.IsNullOrEmpty(systemName)) {
					_hardwareMap.controllerName = systemName;
				}
			}
			AxisCount = _hardwareMap.axisCount;
			ButtonCount = _hardwareMap.buttonCount;
		}

		private string GetHardwareIdentifier () {
			// Platform, source kind, product name, product id and product GUID are concatenated
			// without separators before the helper formats the string.
			return InputTools.FormatHardwareIdentifierString(string.Format("{0}{1}{2}{3}{4}", Rewired.ReInput.currentPlatform.ToString(), Hardware.SourceKind, ProductName, ProductId, PidVid.ToProductGuid()));
		}

		private void FillHardwareInfo (BridgedControllerHWInfo info) {
			info.inputManagerSource = InputSource.Linux;
			info.inputSource = Hardware.SourceKind;
			info.deviceType = GetDeviceType(SourceType);
			info.hardwareIdentifier = GetHardwareIdentifier();
			info.hardwareAxisCount = HardwareAxisCount;
			info.hardwareButtonCount = HardwareButtonCount;
			info.hardwareHatCount = HardwareHatCount;
			info.hw_productName = ProductName;
			info.hw_deviceGuid = DeviceGuid;
			info.hw_productId = ProductId;
			info.hw_pidVid = PidVid;
			info.hw_isBluetoothDevice = IsBluetoothDevice;
			// The Bluetooth device name and the system device name both receive the same system
			// device name.
			info.hw_bluetoothDeviceName = SystemDeviceName;
			info.hw_systemDeviceName = SystemDeviceName;
			info.hw_supportsVibration = SupportsVibration;
			info.hw_localVibrationMotorCount = LocalVibrationMotorCount;
		}

		/// <summary>
		/// Fills the shared hardware fields first, then adds the map, the mapped counts and the
		/// unknown-controller hats used by connect events.
		/// </summary>
		private void FillHardwareInfo (BridgedController controller) {
			FillHardwareInfo((BridgedControllerHWInfo)controller);
			controller.sourceJoystick = this;
			controller.gameHardwareMap = _hardwareMap.ToGameHardwareControllerMap();
			controller.instanceName = InstanceName;
			controller.productName = ProductName;
			controller.axisCount = AxisCount;
			controller.buttonCount = ButtonCount;
			controller.unknownControllerHats = CreateUnknownControllerHats();
			controller.controllerTypeGuid = ControllerTypeGuid;
			controller.controllerExtension = extension;
		}

		private void ClearValues () {
			for (int i = 0; i < ButtonCount; i++) {
				_buttonValues[i] = false;
			}
			for (int i = 0; i < AxisCount; i++) {
				_axisValues[i] = 0f;
			}
		}

		/// <summary>
		/// Returns null for known controllers. For unknown ones it returns two hats, each built
		/// from eight consecutive button indices: hat 0 uses 128 to 135 and hat 1 uses 136 to 143.
		/// </summary>
		private Rewired.UnknownControllerHat[] CreateUnknownControllerHats () {
			if (!_isUnknownController) {
				return null;
			}
			var hats = new Rewired.UnknownControllerHat[2];
			for (int i = 0; i < 2; i++) {
				int firstButton = 128 + (i * 8);
				var buttons = new int[8];
				buttons[0] = firstButton;
				buttons[1] = firstButton + 1;
				buttons[2] = firstButton + 2;
				buttons[3] = firstButton + 3;
				buttons[4] = firstButton + 4;
				buttons[5] = firstButton + 5;
				buttons[6] = firstButton + 6;
				buttons[7] = firstButton + 7;
				var hatButtons = new UnknownControllerHat.HatButtons(buttons);
				hats[i] = new UnknownControllerHat(hatButtons);
			}
			return hats;
		}

		/// <summary>
		/// Used with List.Sort, which is not stable, so devices with equal keys may change relative
		/// order.
		/// </summary>
		public static int CompareByInputManagerId (LinuxJoystickInputManager.JoystickDevice a, LinuxJoystickInputManager.JoystickDevice b) {
			if (a._inputManagerId < b._inputManagerId) return -1;
			if (a._inputManagerId > b._inputManagerId) return 1;
			return 0;
		}

		public static int CompareBySortOrder (LinuxJoystickInputManager.JoystickDevice a, LinuxJoystickInputManager.JoystickDevice b) {
			if (a.SortOrder < b.SortOrder) return -1;
			if (a.SortOrder > b.SortOrder) return 1;
			return 0;
		}
	}

	/// <summary>
	/// Remembers the ids of devices seen in earlier rebuilds, so a reconnected device can get its
	/// ids back even when it is missing from the previous list. Entries are removed only as
	/// duplicates, never on disconnect.
	/// </summary>
	private class JoystickRegistry {
		private List<RegistryEntry> _entries;

		public JoystickRegistry () {
			_entries = new List<RegistryEntry>();
		}

		/// <summary>
		/// Updates the first entry that matches by GUID (or by equal rewired id) in place, or
		/// appends a new one. Any other entry sharing the rewired id or GUID is then dropped, so
		/// each of those keys appears at most once.
		/// </summary>
		public void Register (JoystickDevice joystick) {
			if (joystick == null) return;
			int count = _entries.Count;
			for (int i = 0; i < count; i++) {
				if (_entries[i].Matches(joystick, MatchKind.ByDeviceGuid)) {
					_entries[i].RewiredId = joystick.rewiredId;
					_entries[i].DeviceGuid = joystick.DeviceGuid;
					_entries[i].IdentityHash = joystick.HardwareIdHash;
					_entries[i].InputManagerId = joystick.inputManagerId;
					_entries[i].AxisCount = joystick.HardwareAxisCount;
					_entries[i].ButtonCount = joystick.HardwareButtonCount;
					_entries[i].HatCount = joystick.HardwareHatCount;
					RemoveDuplicates(joystick.rewiredId, joystick.DeviceGuid, i);
					return;
				}
			}
			var entries = _entries;
			var entry = new RegistryEntry();
			entry.RewiredId = joystick.rewiredId;
			entry.DeviceGuid = joystick.DeviceGuid;
			entry.IdentityHash = joystick.HardwareIdHash;
			entry.InputManagerId = joystick.inputManagerId;
			entry.AxisCount = joystick.HardwareAxisCount;
			entry.ButtonCount = joystick.HardwareButtonCount;
			entry.HatCount = joystick.HardwareHatCount;
			entries.Add(entry);
			RemoveDuplicates(joystick.rewiredId, joystick.DeviceGuid, _entries.Count - 1);
		}

		public bool ContainsMatch (LinuxJoystickInputManager.JoystickDevice joystick, MatchKind matchKind) {
			int count = _entries.Count;
			for (int i = 0; i < count; i++) {
				if (_entries[i].Matches(joystick, matchKind)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A lazy enumeration over the entries; the entry count is read when iteration starts.
		/// </summary>
		public IEnumerable<RegistryEntry> MatchingEntries (LinuxJoystickInputManager.JoystickDevice joystick, MatchKind matchKind) {
			int count = _entries.Count;
			for (int i = 0; i < count; i++) {
				if (_entries[i].Matches(joystick, matchKind)) {
					yield return _entries[i];
				}
			}
		}

		private void RemoveDuplicates (int rewiredId, Guid deviceGuid, int keepIndex) {
			// Walking backwards means each RemoveAt shifts only entries already visited, so
			// keepIndex still points at the kept entry when the loop reaches it.
			for (int i = _entries.Count - 1; i >= 0; i--) {
				if (i == keepIndex) continue;
				if (_entries[i].RewiredId == rewiredId || _entries[i].DeviceGuid == deviceGuid) {
					_entries.RemoveAt(i);
				}
			}
		}

		public class RegistryEntry {
			public int RewiredId;
			public Guid DeviceGuid;
			public Guid IdentityHash;
			public int InputManagerId;
			public int AxisCount;
			public int ButtonCount;
			public int HatCount;

			public bool Matches (LinuxJoystickInputManager.JoystickDevice joystick, LinuxJoystickInputManager.JoystickRegistry.MatchKind matchKind) {
				// Equal rewired ids match under either kind, even with different counts. Otherwise
				// all three counts must agree before the kind-specific key is compared, and any
				// other kind throws.
				if (joystick.rewiredId == RewiredId) return true;
				if (AxisCount != joystick.HardwareAxisCount) return false;
				if (ButtonCount != joystick.HardwareButtonCount) return false;
				if (HatCount != joystick.HardwareHatCount) return false;
				if (matchKind == MatchKind.ByDeviceGuid) {
					return DeviceGuid == joystick.DeviceGuid;
				}
				if (matchKind == MatchKind.ByIdentityHash) {
					return IdentityHash == joystick.HardwareIdHash;
				}
				throw new ArgumentOutOfRangeException("matchKind");
			}
		}

		public enum MatchKind {
			ByDeviceGuid = 0,
			ByIdentityHash = 1
		}
	}

}
