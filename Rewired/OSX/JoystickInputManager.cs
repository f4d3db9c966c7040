/*
 * Runs native HID joysticks on macOS for the input system. Device-thread callbacks queue element
 * changes under a lock, and each Update drains that queue into the matching JoystickController,
 * polls every controller and ends its frame. Attach and detach callbacks flag a rescan, which
 * rebuilds the controller list, gives each controller ids by matching earlier controllers and
 * stored records, and raises disconnect then connect events. Initialize must run before Update,
 * since it creates the device manager, the queue and the record store.
 */
using Rewired;
using Rewired.Utils.Classes.Utility;

using System;
using System.Collections.Generic;

#pragma warning disable 0618

internal partial class JoystickInputManager : Rewired.PlatformInputManager {
	public const bool DisabledFeatureFlag = false;
	public const bool EnabledFeatureFlag = true;

	private const Rewired.InputSource NativeInputSource = (Rewired.InputSource)3;

	private Rewired.Data.ConfigVars _configVars;
	private MacHidDeviceManager _deviceManager;
	private int _joystickCount;
	/// <summary>
	/// Controllers sorted by input manager id after each rebuild; only the first _joystickCount
	/// entries are read.
	/// </summary>
	private List<JoystickController> _joysticks;
	/// <summary>
	/// Records of controllers seen so far, kept across rebuilds so a returning device gets its
	/// earlier ids.
	/// </summary>
	private ControllerStore _controllerStore;
	/// <summary>
	/// Set by attach or detach; the next Update rescans devices.
	/// </summary>
	private bool _updateControllersOnNextUpdate;
	private Action<int, ControllerDataUpdater> _inputUpdateDelegate;
	/// <summary>
	/// Filled on the device thread and drained on the update thread; access is guarded by
	/// pendingUpdatesLock.
	/// </summary>
	private Queue<PendingUpdate> _pendingUpdates;
	/// <summary>
	/// While false, element events are dropped, so nothing queues during a device change until the
	/// rescan completes.
	/// </summary>
	private bool _joysticksReady;

	private Rewired.PlatformInputManager _primary;

	private Rewired.OSX.SystemSleepHelper _systemSleepHelper;

	// Thread Safety
	private readonly object pendingUpdatesLock = new object();

	private Func<BridgedControllerHWInfo, Rewired.HardwareJoystickMap_InputManager> _getHardwareJoystickMap_InputManager;
	/// <summary>
	/// Supplies Rewired ids for controllers that match nothing seen before.
	/// </summary>
	private Func<int> _getNewJoystickId;

	public JoystickInputManager(
		Rewired.Data.ConfigVars configVars,
		Func<BridgedControllerHWInfo, Rewired.HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager,
		Func<int> getNewJoystickId
		) {

		_configVars = configVars;
		_getHardwareJoystickMap_InputManager = getHardwareJoystickMap_InputManager;
		_getNewJoystickId = getNewJoystickId;

		_primary = this;

		// Cached once so GetInputDataUpdateDelegate returns the same delegate instance each time.
		_inputUpdateDelegate = UpdateControllerData;

		_joysticks = new List<JoystickController>();

		_systemSleepHelper = new Rewired.OSX.SystemSleepHelper();
	}

	// PUBLIC

	[CustomObfuscation(rename = false)]
	public override int deviceCount {
		get { return _joystickCount; }
	}

	[CustomObfuscation(rename = false)]
	public override Rewired.PlatformInputManager primaryInputManager {
		get { return _primary; }
	}

	[CustomObfuscation(rename = false)]
	public override Rewired.Interfaces.IInputSource inputSource {
		get { return null; } 
	}

	[CustomObfuscation(rename = false)]
	public override Rewired.InputSource inputSourceType {
		get { return NativeInputSource; }
	}

	[CustomObfuscation(rename = false)]
	public override void Initialize() {
		_controllerStore = new ControllerStore();
		_pendingUpdates = new Queue<PendingUpdate>(24);
		// The device manager's callbacks run on the device thread: element changes are queued, and
		// attach or detach flags a rescan.
		_deviceManager = new MacHidDeviceManager(
			true,
			_configVars.GetPlatformVar_useEnhancedDeviceSupport(),
			new ElementChangedCallback(OnElementChanged),
			new AttachedCallback(OnDeviceAttached),
			new DetachedCallback(OnDeviceDetached)
		);

		// Focus loss can clear the queue; OnDestroy removes this handler.
		ReInput.ApplicationFocusChangedEvent += OnApplicationFocusChanged;
	}

	[CustomObfuscation(rename = false)]
	public override void Update(UpdateLoopType currentUpdateLoop) {
		// Order matters: a pending rescan runs first so the controller list is current before
		// queued events are matched, the update loop is set on each controller before queued
		// values are applied, and FinishFrame clears frame flags only after UpdateJoysticks has
		// produced this frame's values.
		if(_updateControllersOnNextUpdate) {
			CheckForDeviceChanges();
		}

		_deviceManager.Update();

		for(int i = 0; i < _joystickCount; i++) {
			var joystick = _joysticks[i];
			if(joystick == null) continue;
			joystick.SetUpdateLoop(currentUpdateLoop);
		}

		ProcessPendingUpdates();
		UpdateJoysticks();

		for(int i = 0; i < _joystickCount; i++) {
			var joystick = _joysticks[i];
			if(joystick == null) continue;
			joystick.FinishFrame();
		}

		_systemSleepHelper.Update();
	}

	[CustomObfuscation(rename = false)]
	public override void OnDestroy() {
		if(_deviceManager != null) {
			_deviceManager.Dispose();
			_deviceManager = null;
		}

		if(_systemSleepHelper != null) {
			_systemSleepHelper.Dispose();
			_systemSleepHelper = null;
		}

		ReInput.ApplicationFocusChangedEvent -= OnApplicationFocusChanged;
	}

	#region Interface Members
	[CustomObfuscation(rename = false)]
	public override Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate() {
		return _inputUpdateDelegate;
	}

	[CustomObfuscation(rename = false)]
	public override void UpdateControllerData(int inputManagerId, ControllerDataUpdater data) {
		for(int i = 0; i < _joystickCount; i++) {
			if(_joysticks[i].inputManagerId != inputManagerId) continue;

			_joysticks[i].FillData(data);

			return;
		}

		Rewired.Logger.LogError("Invalid joystick Id " + inputManagerId + "!");
	}

	[CustomObfuscation(rename = false)]
	public override void SystemDeviceConnected() {
		// Only flags the rescan; the list is rebuilt on the next Update.
		_updateControllersOnNextUpdate = true;
		_joysticksReady = false;
		if(_SystemDeviceConnectedEvent != null) _SystemDeviceConnectedEvent();
	}

	[CustomObfuscation(rename = false)]
	public override void SystemDeviceDisconnected() {
		_updateControllersOnNextUpdate = true;
		_joysticksReady = false;
		if(_SystemDeviceDisconnectedEvent != null) _SystemDeviceDisconnectedEvent();
	}

	[CustomObfuscation(rename = false)]
	public override void SetUnityJoystickId(int joystickId, int unityJoystickId) {
	}

	[CustomObfuscation(rename = false)]
	public override Rewired.Interfaces.IUnifiedMouseSource GetUnifiedMouseSource() {
		return null;
	}

	[CustomObfuscation(rename = false)]
	public override Rewired.Interfaces.IUnifiedKeyboardSource GetUnifiedKeyboardSource() {
		return null;
	}
	#endregion

	#region Private Functions

	/// <summary>
	/// Rebuilds the controller list from the current device list: a new controller is made for
	/// every device, ids and state carry over from matching old controllers or stored records, and
	/// events report the difference.
	/// </summary>
	private void UpdateControllers(List<HidJoystick> list) {
		var oldJoysticks = _joysticks;
		int oldCount = _joystickCount;

		_joysticks = new List<JoystickController>();
		_joystickCount = list.Count;

		// Pull out the devices that are no longer connected
		var disconnectedJoysticks = new List<JoystickController>();
		// Disconnected old controllers are removed from the old list first, so only live ones can
		// pass ids and state to the new controllers; they are reported as disconnected below.
		for(int i = oldCount - 1; i >= 0; i--) {
			if(oldJoysticks[i] == null || oldJoysticks[i].isConnected) continue;
			disconnectedJoysticks.Add(oldJoysticks[i]);
			oldJoysticks.RemoveAt(i);
		}

		oldCount = oldJoysticks != null ? oldJoysticks.Count : 0;

		for(int i = 0; i < _joystickCount; i++) {
			// Every controller gets the sleep helper's HadInput as its wake callback.
			var joystick = new JoystickController(list[i], i, _getHardwareJoystickMap_InputManager, _systemSleepHelper.HadInput);
			_joysticks.Add(joystick);
		}

		AssignJoystickIds(oldCount, _joystickCount, oldJoysticks, _joysticks);

		for(int i = 0; i < _joystickCount; i++) {
			if(_UpdateControllerInfoEvent == null) continue;
			_UpdateControllerInfoEvent(new UpdateControllerInfoEventArgs(_joysticks[i]));
		}

		var connectedList = new List<JoystickController>();
		var disconnectedList = new List<JoystickController>();
		disconnectedList.AddRange(disconnectedJoysticks);

		// New devices that were not present before
		for(int i = 0; i < _joystickCount; i++) {
			// A new controller counts as connected only if no remaining old controller strictly
			// matches its device, so a device that stayed plugged in raises no event.
			bool found = false;
			for(int j = 0; j < oldCount; j++) {
				if(!_joysticks[i].NativeJoystick.Matches(oldJoysticks[j].NativeJoystick, true)) continue;
				found = true;
				break;
			}
			if(found) continue;
			connectedList.Add(_joysticks[i]);
		}

		// Old devices that are no longer present
		for(int i = 0; i < oldCount; i++) {
			bool found = false;
			for(int j = 0; j < _joystickCount; j++) {
				if(!oldJoysticks[i].NativeJoystick.Matches(_joysticks[j].NativeJoystick, true)) continue;
				found = true;
				break;
			}
			if(found) continue;
			disconnectedList.Add(oldJoysticks[i]);
		}

		// Disconnects are sent before connects.
		for(int i = 0; i < disconnectedList.Count; i++) {
			SendDeviceChangedEvent(disconnectedList[i], false);
		}

		for(int i = 0; i < connectedList.Count; i++) {
			SendDeviceChangedEvent(connectedList[i], true);
		}

		_joysticksReady = true;
	}

	/// <summary>
	/// Applies queued events under the lock; each is matched to a controller by reference to its
	/// native device, events for devices no longer listed are dropped, and every event is returned
	/// to the pool.
	/// </summary>
	private void ProcessPendingUpdates() {
		lock(pendingUpdatesLock) {
			while(_pendingUpdates.Count > 0) {
				var update = _pendingUpdates.Dequeue();

				for(int i = 0; i < _joystickCount; i++) {
					// The object casts force a reference comparison.
					if((object)_joysticks[i].NativeJoystick != (object)update.SourceEvent) continue;

					_joysticks[i].SetAxisValue((StickComponent)update.ComponentType, update.ComponentIndex, update.ExtraIndex, update.Value, update.Timestamp);

					break;
				}

				PendingUpdate.Release(update);
			}
		}
	}

	private void UpdateJoysticks() {
		for(int i = 0; i < _joystickCount; i++) {
			if(_joysticks[i] == null) continue;
			_joysticks[i].Update();
		}
	}

	private List<HidJoystick> GetDeviceList() {
		// Refreshes the device manager before copying its devices into a new list.
		_deviceManager.UpdateAndGetDeviceCount();
		return new List<HidJoystick>(_deviceManager.GetDevices());
	}

	/// <summary>
	/// Gives ids in passes, each touching only controllers still at -1: strict matches to old
	/// controllers, looser matches to old controllers, stored records at Basic then Extended level,
	/// and finally fresh ids. Controllers are sorted by hardware index first so the passes run in
	/// device order, and by input manager id at the end.
	/// </summary>
	private void AssignJoystickIds(int oldCount, int newCount, List<JoystickController> oldJoysticks, List<JoystickController> newJoysticks) {
		if(newCount > 0) newJoysticks.Sort(JoystickController.CompareByHardwareIndex);

		bool hasPreviousJoysticks = oldCount > 0 && newCount > 0;

		// Carry over ids from the joysticks that were connected before
		if(hasPreviousJoysticks) {
			MatchToPreviousJoysticks(newCount, newJoysticks, oldCount, oldJoysticks, ControllerStore.MatchLevel.Basic);
			MatchToPreviousJoysticks(newCount, newJoysticks, oldCount, oldJoysticks, ControllerStore.MatchLevel.Extended);
		}

		// Restore ids from devices seen earlier
		MatchToStoredRecords(newCount, newJoysticks, ControllerStore.MatchLevel.Basic);
		MatchToStoredRecords(newCount, newJoysticks, ControllerStore.MatchLevel.Extended);

		// Everything left is new
		for(int i = 0; i < newCount; i++) {
			var joystick = newJoysticks[i];
			if(joystick == null) continue;
			if(joystick.inputManagerId >= 0) continue;

			// A new controller gets the lowest free input manager id and a new Rewired id from the
			// injected source, and is recorded in the store.
			joystick.inputManagerId = FindInputManagerId(newJoysticks);
			joystick.rewiredId = _getNewJoystickId();
			_controllerStore.AddRecord(joystick);
		}

		newJoysticks.Sort(JoystickController.CompareByInputManagerId);
	}

	private bool IsInputManagerIdAvailable(List<JoystickController> list, int inputManagerId) {
		int count = list.Count;
		for(int i = 0; i < count; i++) {
			if(list[i] == null) continue;
			if(list[i].inputManagerId == inputManagerId) return false;
		}

		return true;
	}

	/// <summary>
	/// Finds the lowest input manager id not used by any joystick in the list.
	/// </summary>
	/// <param name="joystickList"></param>
	private int FindInputManagerId(List<JoystickController> joystickList) {
		// Counts up from 0 until no controller uses the value: with ids 0, 1 and 3 in use it
		// returns 2.
		int rewiredId = 0;
		int list_count = joystickList.Count;
		while(true) {
			bool found_rewiredId = false;
			for(int i = 0; i < list_count; i++) {
				if(joystickList[i] == null) continue;

				if(joystickList[i].inputManagerId == rewiredId) {
					found_rewiredId = true;
					break;
				}
			}
			if(!found_rewiredId) return rewiredId;
			rewiredId++;
		}
	}

	/// <summary>
	/// Used to skip candidates whose Rewired id a new controller already holds, so no two
	/// controllers end up with the same one.
	/// </summary>
	private bool HasJoystickRewiredId(List<JoystickController> list, int rewiredId) {
		if(list == null) return false;
		for(int i = 0; i < list.Count; i++) {
			if(list[i].rewiredId == rewiredId) return true;
		}

		return false;
	}

	private void MatchToPreviousJoysticks(int newCount, List<JoystickController> newJoysticks, int oldCount, List<JoystickController> oldJoysticks, ControllerStore.MatchLevel level) {
		// Basic uses strict native matching and Extended non-strict; since MatchesJoystick returns
		// only 0 or 2, either required score is met by any match. The first matching old
		// controller gives its ids and state, and the store record is refreshed.
		int requiredScore = level == ControllerStore.MatchLevel.Basic ? 2 : 1;
		bool strict = level == ControllerStore.MatchLevel.Basic;

		for(int i = 0; i < newCount; i++) {
			var joystick = newJoysticks[i];
			if(joystick == null) continue;
			if(joystick.inputManagerId >= 0) continue;

			for(int j = 0; j < oldCount; j++) {
				var oldJoystick = oldJoysticks[j];
				if(oldJoystick == null) continue;
				if(HasJoystickRewiredId(newJoysticks, oldJoystick.rewiredId)) continue;
				if(joystick.MatchesJoystick(oldJoystick, strict) < requiredScore) continue;

				joystick.CopyStateFrom(oldJoystick);
				_controllerStore.UpdateRecord(joystick);
				break;
			}
		}
	}

	/// <summary>
	/// For each controller without ids, takes a stored record's ids; if another controller already
	/// has the record's input manager id, the lowest free id is used instead and written back to
	/// the record.
	/// </summary>
	private void MatchToStoredRecords(int count, List<JoystickController> joysticks, ControllerStore.MatchLevel level) {
		for(int i = 0; i < count; i++) {
			var joystick = joysticks[i];
			if(joystick == null) continue;
			if(joystick.inputManagerId >= 0) continue;

			var record = FindStoredRecord(joystick, joysticks, level);
			if(record == null) continue;

			int inputManagerId = record.InputManagerId;
			if(inputManagerId < 0) continue;

			if(!IsInputManagerIdAvailable(joysticks, inputManagerId)) {
				inputManagerId = FindInputManagerId(joysticks);
				record.InputManagerId = inputManagerId;
			}

			joystick.inputManagerId = inputManagerId;
			joystick.rewiredId = record.RewiredId;
			_controllerStore.UpdateRecord(joystick);
		}
	}

	/// <summary>
	/// Returns the first record with an assigned input manager id that matches non-strictly and
	/// whose Rewired id no controller in the list holds.
	/// </summary>
	private ControllerStore.ControllerRecord FindStoredRecord(JoystickController joystick, List<JoystickController> joysticks, ControllerStore.MatchLevel level) {
		var records = _controllerStore.Records;
		for(int i = 0; i < records.Count; i++) {
			if(records[i].InputManagerId < 0) continue;
			if(!records[i].Matches(joystick, level, false)) continue;
			if(HasJoystickRewiredId(joysticks, records[i].RewiredId)) continue;
			return records[i];
		}

		return null;
	}

	/// <summary>
	/// Rebuilds only when the device set differs, but always clears the rescan flag and reopens the
	/// queue.
	/// </summary>
	private void CheckForDeviceChanges() {
		var list = GetDeviceList();

		if(HaveDevicesChanged(list)) {
			UpdateControllers(list);
		}

		_updateControllersOnNextUpdate = false;
		_joysticksReady = true;
	}

	/// <summary>
	/// Reports a change if any controller is disconnected, any device has no strictly matching
	/// controller, or any controller has no strictly matching device.
	/// </summary>
	private bool HaveDevicesChanged(List<HidJoystick> list) {
		for(int i = 0; i < _joystickCount; i++) {
			if(_joysticks[i] != null && !_joysticks[i].isConnected) return true;
		}

		int count = list.Count;

		for(int i = 0; i < count; i++) {
			bool found = false;
			for(int j = 0; j < _joystickCount; j++) {
				if(!list[i].Matches(_joysticks[j].NativeJoystick, true)) continue;
				found = true;
				break;
			}
			if(!found) return true;
		}

		for(int i = 0; i < _joystickCount; i++) {
			if(_joysticks[i] == null) continue;
			bool found = false;
			for(int j = 0; j < count; j++) {
				if(!_joysticks[i].NativeJoystick.Matches(list[j], true)) continue;
				found = true;
				break;
			}
			if(!found) return true;
		}

		return false;
	}

	private void SendDeviceChangedEvent(JoystickController joystick, bool connected) {
		// A connected device is sent as a full bridged controller; a disconnected one only by its
		// Rewired id.
		if(connected) {
			if(_DeviceConnectedEvent != null) _DeviceConnectedEvent(joystick.ToBridgedController());
			return;
		}

		if(_DeviceDisconnectedEvent != null) _DeviceDisconnectedEvent(joystick.ToControllerDisconnectedEventArgs());
	}

	#endregion

	#region Queue Functions

	// Called from the device thread
	private void OnElementChanged(InputController source, int componentType, int componentIndex, int extraIndex, int value) {
		// Events are dropped before the list is ready, for a null source, or when joystick input
		// is not allowed and the application does not run in the background; the timestamp is
		// taken at enqueue time.
		if(!_joysticksReady) return;
		if(source == null) return;
		if(!ReInput.applicationRunInBackground && !ReInput.IsInputAllowed(ControllerType.Joystick)) return;

		lock(pendingUpdatesLock) {
			_pendingUpdates.Enqueue(PendingUpdate.Create(source, componentType, componentIndex, extraIndex, value, ReInput.realTime));
		}
	}

	private void OnDeviceAttached() {
		// Queued events belong to the list about to be rebuilt, so they are discarded before the
		// rescan is flagged.
		ClearPendingUpdates();
		SystemDeviceConnected();
	}

	private void OnDeviceDetached() {
		ClearPendingUpdates();
		SystemDeviceDisconnected();
	}

	private void ClearPendingUpdates() {
		lock(pendingUpdatesLock) {
			while(_pendingUpdates.Count > 0) {
				PendingUpdate.Release(_pendingUpdates.Dequeue());
			}
		}
	}
	#endregion

	private void OnApplicationFocusChanged(bool appHasFocus) {
		if(!appHasFocus && !ReInput.applicationRunInBackground && !ReInput.IsInputAllowed(ControllerType.Joystick)) {
			// Losing application focus and background input not allowed.
			lock(pendingUpdatesLock) {
				// ClearPendingUpdates takes the same lock again; C# locks are re-entrant for the
				// owning thread, so this does not block.
				ClearPendingUpdates();
			}
		}
	}

	/// <summary>
	/// Keeps one record per Rewired id, holding the ids and device facts used to recognise a
	/// controller later.
	/// </summary>
	private class ControllerStore {

		public List<ControllerRecord> Records;

		public ControllerStore() {
			Records = new List<ControllerRecord>();
		}

		/// <summary>
		/// Overwrites the record that strictly matches, which is the one with the same Rewired id,
		/// or adds a new record if none does.
		/// </summary>
		public void UpdateRecord(JoystickController joystick) {
			if(joystick == null) return;

			int count = Records.Count;
			for(int i = 0; i < count; i++) {
				if(!Records[i].Matches(joystick, MatchLevel.Basic, true)) continue;

				var record = Records[i];
				record.RewiredId = joystick.rewiredId;
				record.InputManagerId = joystick.inputManagerId;
				record.StickCount = joystick.StickCount;
				record.AxisCount = joystick.HardwareAxisCount;
				record.ButtonCount = joystick.HardwareButtonCount;
				record.HatCount = joystick.HardwareHatCount;
				record.ProductName = joystick.NativeJoystick.ProductName;
				record.Manufacturer = joystick.NativeJoystick.Manufacturer;
				record.SerialNumber = joystick.NativeJoystick.SerialNumber;
				record.VendorId = joystick.NativeJoystick.VendorId;
				record.ProductId = joystick.NativeJoystick.ProductId;
				record.HwVersion = joystick.NativeJoystick.Version;
				record.HwLongId = joystick.NativeJoystick.LongId;
				record.LocalMotorCount = joystick.NativeJoystick.VibrationMotorCount;
				RemoveDuplicates(joystick.rewiredId, i);
				return;
			}

			AddRecord(joystick);
		}

		public void AddRecord(JoystickController joystick) {
			var records = Records;
			var record = new ControllerRecord();
			record.RewiredId = joystick.rewiredId;
			record.InputManagerId = joystick.inputManagerId;
			record.StickCount = joystick.StickCount;
			record.AxisCount = joystick.HardwareAxisCount;
			record.ButtonCount = joystick.HardwareButtonCount;
			record.HatCount = joystick.HardwareHatCount;
			record.ProductName = joystick.NativeJoystick.ProductName;
			record.Manufacturer = joystick.NativeJoystick.Manufacturer;
			record.SerialNumber = joystick.NativeJoystick.SerialNumber;
			record.VendorId = joystick.NativeJoystick.VendorId;
			record.ProductId = joystick.NativeJoystick.ProductId;
			record.HwVersion = joystick.NativeJoystick.Version;
			record.HwLongId = joystick.NativeJoystick.LongId;
			record.LocalMotorCount = joystick.NativeJoystick.VibrationMotorCount;
			records.Add(record);
			// Keeps only the new record for this Rewired id.
			RemoveDuplicates(joystick.rewiredId, Records.Count - 1);
		}

		public bool HasMatch(JoystickController joystick, MatchLevel level) {
			int count = Records.Count;
			for(int i = 0; i < count; i++) {
				if(Records[i].Matches(joystick, level, false)) return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first record that matches non-strictly at the given level, or null.
		/// </summary>
		public ControllerRecord FindMatch(JoystickController joystick, MatchLevel level) {
			int count = Records.Count;
			for(int i = 0; i < count; i++) {
				if(Records[i].Matches(joystick, level, false)) return Records[i];
			}
			return null;
		}

		/// <summary>
		/// Walks backwards so removals never shift indices still to be visited, and keepIndex is
		/// passed before any lower record is removed.
		/// </summary>
		private void RemoveDuplicates(int rewiredId, int keepIndex) {
			for(int i = Records.Count - 1; i >= 0; i--) {
				if(i == keepIndex) continue;
				if(Records[i].RewiredId != rewiredId) continue;
				Records.RemoveAt(i);
			}
		}

		public class ControllerRecord {
			public int RewiredId;
			public int InputManagerId;
			public int StickCount;
			public int AxisCount;
			public int ButtonCount;
			public int HatCount;
			public string ProductName;
			public string Manufacturer;
			public string SerialNumber;
			public int VendorId;
			public int ProductId;
			public long HwVersion;
			public long HwLongId;
			public int LocalMotorCount;

			/// <summary>
			/// A record with the same Rewired id always matches and strict mode stops there.
			/// Otherwise stick, axis, button, hat and motor counts must agree, then vendor,
			/// product, version, name and manufacturer, with Basic also requiring the same serial
			/// number.
			/// </summary>
			public bool Matches(JoystickController joystick, MatchLevel level, bool strict) {
				if(joystick.rewiredId == RewiredId) return true;
				if(strict) return false;

				if(StickCount != joystick.StickCount) return false;
				if(ButtonCount != joystick.HardwareButtonCount) return false;
				if(AxisCount != joystick.HardwareAxisCount) return false;
				if(HatCount != joystick.HardwareHatCount) return false;

				var device = joystick.NativeJoystick;
				if(LocalMotorCount != device.VibrationMotorCount) return false;

				switch(level) {
					case MatchLevel.Basic:
						if(VendorId != device.VendorId) return false;
						if(ProductId != device.ProductId) return false;
						if(HwVersion != device.Version) return false;
						if(SerialNumber != device.SerialNumber) return false;
						if(ProductName != device.ProductName) return false;
						if(Manufacturer != device.Manufacturer) return false;
						return true;

					case MatchLevel.Extended:
						if(VendorId != device.VendorId) return false;
						if(ProductId != device.ProductId) return false;
						if(HwVersion != device.Version) return false;
						if(ProductName != device.ProductName) return false;
						if(Manufacturer != device.Manufacturer) return false;
						return true;

					default:
						throw new ArgumentOutOfRangeException("level");
				}
			}
		}

		public enum MatchLevel : int {
			Basic = 0,
			Extended = 1,
		}
	}

	/// <summary>
	/// Pooled record of one element change; Create takes from the pool and Release returns to it,
	/// so an update must not be used after Release.
	/// </summary>
	private class PendingUpdate {
		private const int PoolCapacity = 24;

		public InputController SourceEvent;
		public int ComponentType;
		public int ComponentIndex;
		public int ExtraIndex;
		public int Value;
		public double Timestamp;

		private static ObjectPool<PendingUpdate> _pool;

		private PendingUpdate() {
		}

		static PendingUpdate() {
			_pool = new ObjectPool<PendingUpdate>(PoolCapacity, () => new PendingUpdate(), null);
		}

		public static PendingUpdate Create(InputController sourceEvent, int componentType, int componentIndex, int extraIndex, int value, double timestamp) {
			var update = _pool.Get();
			update.SourceEvent = sourceEvent;
			update.ComponentType = componentType;
			update.ComponentIndex = componentIndex;
			update.ExtraIndex = extraIndex;
			update.Value = value;
			update.Timestamp = timestamp;
			return update;
		}

		public static void Release(PendingUpdate update) {
			if(update == null) return;
			_pool.Return(update);
		}
	}

	/// <summary>
	/// Meaning of the componentType int sent by the device thread; ProcessPendingUpdates casts it
	/// to this enum.
	/// </summary>
	private enum StickComponent : int {
		PrimaryX = 0,
		PrimaryY = 1,
		OtherAxis = 2,
		Hat = 3,
		Button = 4,
	}
}

#pragma warning restore 0618
