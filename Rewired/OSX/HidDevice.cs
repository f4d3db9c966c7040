/*
 * Wraps one macOS IOKit HID service. Construction retains the service, creates an IOHIDDevice
 * reference, and reads its property dictionary and element tree. It also renames some virtual pads
 * and derives a product GUID and a per-instance GUID; Create turns any construction failure into
 * null. StartListening opens the device and branches on Mode. InputEvents schedules an HidQueue
 * whose values raise InputReportReceived. RawReports starts an HidInputReader whose reports go to
 * the driver and then raise Changed. StopListening and Dispose undo these steps, and Dispose also
 * releases the native references.
 */
using System;
using System.Collections.Generic;

using Rewired;
using Rewired.HID;
using Rewired.HID.Drivers;
using Rewired.Utils;

/// <summary>
/// An HID device.
/// </summary>
internal sealed class HidDevice : IDisposable, IDeviceInfo {
	/// <summary>
	/// Timeout handed to HidQueue.Create when the input queue is built in _StartInputQueue.
	/// </summary>
	private const uint kTimeout = 10;
	/// <summary>
	/// Fallback used by MaxInputReportSize when the device property is zero or negative.
	/// </summary>
	private const int kDefaultMaxInputReportSize = 512;
	private const int kDefaultMaxOutputReportSize = 512;

	// IO Object
	private uint _ioObject;
	/// <summary>
	/// Set right after IOObjectRetain, so Dispose releases the service only when this instance
	/// retained it.
	/// </summary>
	private bool _isIoObjectRetained;
	/// <summary>
	/// Reference from IOHIDDeviceCreate; every native call in this class goes through it, and
	/// Dispose releases it with CFRelease.
	/// </summary>
	private nint _deviceRef; // device object reference

	// Device info
	private Dictionary<string, object> _deviceProperties;

	// Open variables
	private nint _runLoop;
	/// <summary>
	/// Built in _ReadDeviceInfo from the PrimaryUsagePage and PrimaryUsage properties.
	/// </summary>
	private HidUsage _deviceUsage;

	// Lists
	private List<HidElement> _allElements;
	/// <summary>
	/// Flat map from cookie to element that includes nested children, so GetElement finds elements
	/// at any depth.
	/// </summary>
	private Dictionary<uint, HidElement> _allElementsDict;

	/// <summary>
	/// When true, StartListening passes option 1 to _Open instead of 0.
	/// </summary>
	private bool _isDeferred;
	private HidQueue _inputQueue;
	private int _retryCount;
	private readonly int _logicaDeviceIndex;
	private int _elementCount;
	/// <summary>
	/// Set by SetElements; when non-null, RefreshElements adds these to the queue instead of the
	/// full element list.
	/// </summary>
	private List<HidElement> _pendingElements;
	private DeviceMode _mode;
	private bool _isOpen;
	private bool _isListening;
	private DeviceConnectionType _connectionType;
	private readonly Guid _productGuid;
	private readonly Guid _instanceGuid;
	private HIDDeviceDriver _driver;
	private Controller.Extension _extension;
	private HidInputReader _inputReader;
	private HidOutputReportHandler _outputReportHandler;
	private ControllerKind _controllerType;
	private bool _isDisposed;
	/// <summary>
	/// Stays -1 unless the constructor recognises a numbered Steam pad name.
	/// </summary>
	private int _slotNumber = -1;

	/// <summary>
	/// Raised with the queue itself whenever the queue reports an available value.
	/// </summary>
	public event Action<HidQueue> InputReportReceived;
	/// <summary>
	/// Raised after each raw input report has been passed to the driver.
	/// </summary>
	public event Action Changed;

	////////////////////////////////////////
	// CONSTRUCTORS AND INITIALIZERS
	////////////////////////////////////////
	private HidDevice(uint deviceService, int logicalDeviceIndex) {
		// Assigned before the try so that Dispose, called from the catch, can release a service
		// that was already retained.
		_ioObject = deviceService;
		_logicaDeviceIndex = logicalDeviceIndex;
		try {
			// Retain the service so it isn't destroyed
			IoKitNative.IOObjectRetain(deviceService);
			_isIoObjectRetained = true;

			// Create the device object
			_deviceRef = IOHidNative.IOHIDDeviceCreate(CoreFoundationNative.kCFAllocatorDefault, deviceService);
			// Throwing here routes to the catch, which disposes partial state and rethrows.
			if(_deviceRef == System.IntPtr.Zero) throw new Exception();
			// Read device info
			if(!_ReadDeviceInfo()) throw new Exception();
			// Reads Transport from the properties, so it must run after _ReadDeviceInfo.
			_SetDeviceConnectionType();
		} catch {
			// Clean up
			Logger.LogWarning("Error creating HID device!");
			Dispose();
			throw; // rethrow the exception
		}

		_isDeferred = false;
		_inputQueue = null;
		_retryCount = 0;

		// A device with LocationID 0, vendor 1118, product 654 and manufacturer "Microsoft" is
		// checked for a numbered pad name. For example, "GamePad-3" gives a prefix length of 8,
		// parses "3", sets slot 3, and rewrites Product to "Steam Controller 3".
		if(LocationId == 0L && VendorId == 1118 && ProductId == 654 && string.Equals(ManufacturerName, "Microsoft", StringComparison.OrdinalIgnoreCase)) {
			ControllerKind kind = ControllerKind.None;
			int prefixLength = 0;
			if(ProductName.StartsWith("GamePad-", StringComparison.OrdinalIgnoreCase)) {
				kind = ControllerKind.SteamController;
				prefixLength = "GamePad-".Length;
			} else if(ProductName.StartsWith("StreamingGamePad-", StringComparison.OrdinalIgnoreCase)) {
				kind = ControllerKind.SteamControllerStreaming;
				prefixLength = "StreamingGamePad-".Length;
			}
			int devNum;
			// If the suffix does not parse, the slot stays -1, the kind stays None, and no
			// properties change.
			if(kind != ControllerKind.None && Int32.TryParse(ProductName.Substring(prefixLength), out devNum)) {
				_slotNumber = devNum;
				_controllerType = kind;

				// Stored as long because VendorId and ProductId read long values back from the
				// dictionary. The GUIDs below therefore use the rewritten values.
				_deviceProperties["Product"] = "Steam Controller " + devNum;
				_deviceProperties["VendorID"] = 0x28DEL;
				_deviceProperties["ProductID"] = 0x11FCL;
				_deviceProperties["Manufacturer"] = "Valve Corporation";
			}
		}

		// Create the product guid
		_productGuid = MiscTools.CreateHIDProductGuid(VendorId, ProductId);

		// Create the device guid
		string manufacturer = ManufacturerName ?? string.Empty;
		string productName = ProductName ?? string.Empty;
		string serialNumber = SerialNumber ?? string.Empty;
		string transport = Transport ?? string.Empty;
		// The logical index is part of the hash, so two logical devices on one service with
		// otherwise identical properties get different instance GUIDs. Null strings are replaced
		// with empty strings first.
		_instanceGuid = MiscTools.CreateGuidHashSHA1(manufacturer + productName + VendorId + ProductId + serialNumber + VersionNumber.ToString() + transport + logicalDeviceIndex);
	}

	/// <summary>
	/// Passes false, so the finalizer only marks the object disposed; native references are
	/// released only through Dispose().
	/// </summary>
	~HidDevice() {
		Dispose(false);
	}

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Repeated calls return here, so native references are never released twice.
	/// </summary>
	private void Dispose(bool disposing) {
		if(_isDisposed) return;

		if(disposing) {
			// Dispose driver since device is disposing
			if(_driver != null) _driver.Dispose();
			if(_outputReportHandler != null) _outputReportHandler.Dispose();

			// Runs before CFRelease because StopListening closes the device through _deviceRef.
			StopListening();

			if(_deviceRef != System.IntPtr.Zero) {
				// Free the device object reference
				CoreFoundationNative.CFRelease(_deviceRef);
				_deviceRef = System.IntPtr.Zero;
			}

			if(_ioObject != 0 && _isIoObjectRetained) {
				// Free the device object service
				IoKitNative.IOObjectRelease(_ioObject);
				_ioObject = 0;
			}

			if(_runLoop != System.IntPtr.Zero) {
				// Free the retained run loop
				CoreFoundationNative.CFRelease(_runLoop);
				_runLoop = System.IntPtr.Zero;
			}

			_deviceProperties = null;
		}

		_isDisposed = true;
	}

	/// <summary>
	/// Callers must check for null; the exception from the constructor is swallowed here.
	/// </summary>
	public static HidDevice Create(uint deviceService, int logicalDeviceIndex) {
		try {
			return new HidDevice(deviceService, logicalDeviceIndex);
		} catch {
			return null;
		}
	}

	/// <summary>
	/// Orders by LocationId, then LogicalDeviceIndex, then, when either device is a Steam kind, by
	/// kind and slot.
	/// </summary>
	public static int CompareDevices(HidDevice a, HidDevice b) {
		if(a.LocationId > b.LocationId) return 1;
		if(a.LocationId < b.LocationId) return -1;
		if(a.LogicalDeviceIndex > b.LogicalDeviceIndex) return 1;
		if(a.LogicalDeviceIndex < b.LogicalDeviceIndex) return -1;
		if(a.ControllerType != ControllerKind.None || b.ControllerType != ControllerKind.None) {
			if(a.ControllerType == b.ControllerType) {
				// Within one kind, a slotted device sorts first. For example, slot 2 against slot
				// -1 returns -1; two slots of -1 compare as 0.
				if(a.SlotNumber >= 0 && b.SlotNumber < 0) return -1;
				if(b.SlotNumber >= 0 && a.SlotNumber < 0) return 1;
				return a.SlotNumber.CompareTo(b.SlotNumber);
			}
			// A Steam device comes before an ordinary one; different Steam kinds compare by kind.
			if(b.ControllerType == ControllerKind.None) return -1;
			if(a.ControllerType == ControllerKind.None) return 1;
			return a.ControllerType.CompareTo(b.ControllerType);
		}
		// Ordinary devices with the same location and index compare as equal.
		return 0;
	}

	// Properties
	public DeviceMode Mode { get { return _mode; } set { if(_mode == value) return; if(_isListening || _isOpen) { Logger.LogWarning("Mode cannot be changed while device is open!"); return; } _mode = value; } }
	public int ElementCount { get { return _elementCount; } }
	public int LogicalDeviceIndex { get { return _logicaDeviceIndex; } }
	public Dictionary<string, object> Properties { get { return _deviceProperties; } }
	/// <summary>
	/// The stored long is cast to int; a zero or negative result falls back to 512.
	/// </summary>
	public int MaxInputReportSize { get { int returnValue = (int)CollectionTools.GetDictionaryValueSafe<long>(_deviceProperties, "MaxInputReportSize"); return returnValue > 0 ? returnValue : kDefaultMaxInputReportSize; } }
	public int MaxOutputReportSize { get { int returnValue = (int)CollectionTools.GetDictionaryValueSafe<long>(_deviceProperties, "MaxOutputReportSize"); return returnValue > 0 ? returnValue : kDefaultMaxOutputReportSize; } }
	public List<HidElement> Elements { get { return _allElements; } }
	/// <summary>
	/// Searches the cookie map, so nested child elements are found too.
	/// </summary>
	public HidElement GetElement(uint cookie) { return CollectionTools.GetDictionaryValueSafe<uint, HidElement>(_allElementsDict, cookie); }
	public HidUsage DeviceUsage { get { return _deviceUsage; } }
	public HidQueue InputLoop { get { return _inputQueue; } }
	/// <summary>
	/// Reports false once disposed, even though the element list is still held.
	/// </summary>
	public bool HasElements { get { if(_isDisposed) return false; if(_allElements == null || _allElements.Count == 0) return false; return true; } }
	public nint DeviceRef { get { return _deviceRef; } }
	public bool IsDeferred { get { return _isDeferred; } set { _isDeferred = value; } }
	public bool IsListening { get { return _isListening; } }
	public int RetryCount { get { return _retryCount; } set { _retryCount = value; } }
	public ControllerKind ControllerType { get { return _controllerType; } }
	public int SlotNumber { get { return _slotNumber; } }

	public uint DeviceService { get { return _ioObject; } }
	public DeviceConnectionType ConnectionType { get { return _connectionType; } }
	/// <summary>
	/// Read from the property dictionary on every access, so it reflects the constructor's Steam
	/// rewrite.
	/// </summary>
	public string ProductName { get { string s = CollectionTools.GetDictionaryValueSafe<string>(_deviceProperties, "Product"); return StringTools.SanitizeDeviceString(s); } }
	public string ManufacturerName { get { return StringTools.SanitizeDeviceString(CollectionTools.GetDictionaryValueSafe<string>(_deviceProperties, "Manufacturer")); } }
	public int VendorId { get { return (int)CollectionTools.GetDictionaryValueSafe<long>(_deviceProperties, "VendorID"); } }
	public int ProductId { get { return (int)CollectionTools.GetDictionaryValueSafe<long>(_deviceProperties, "ProductID"); } }
	public Guid ProductGuid { get { return _productGuid; } }
	public Guid InstanceGuid { get { return _instanceGuid; } }
	public HIDDeviceDriver Driver { get { return _driver; } set { _driver = value; } }
	public Controller.Extension ControllerExtension { get { return _extension; } set { _extension = value; } }
	public long LocationId { get { return CollectionTools.GetDictionaryValueSafe<long>(_deviceProperties, "LocationID"); } }
	public string SerialNumber { get { return StringTools.SanitizeDeviceString(CollectionTools.GetDictionaryValueSafe<string>(_deviceProperties, "SerialNumber")); } }
	public string Transport { get { return StringTools.SanitizeDeviceString(CollectionTools.GetDictionaryValueSafe<string>(_deviceProperties, "Transport")); } }
	public long VersionNumber { get { return CollectionTools.GetDictionaryValueSafe<long>(_deviceProperties, "VersionNumber"); } }
	public ushort PrimaryUsagePage { get { return (ushort)CollectionTools.GetDictionaryValueSafe<long>(_deviceProperties, "PrimaryUsagePage"); } }
	public ushort PrimaryUsage { get { return (ushort)CollectionTools.GetDictionaryValueSafe<long>(_deviceProperties, "PrimaryUsage"); } }

	// Public Functions
	public int ReadElementValue(HidElement element) {
		if(element == null) return 0;
		try {
			nint valueRef;
			int status = IOHidNative.IOHIDDeviceGetValue(_deviceRef, element.ElementRef, out valueRef);
			if(status != 0 || valueRef == System.IntPtr.Zero) return 0;
			return (int)IOHidNative.IOHIDValueGetIntegerValue(valueRef);
		} catch {
			// Ignore the exception
			return 0;
		}
	}

	/// <summary>
	/// Only stores the list; it takes effect on the next RefreshElements.
	/// </summary>
	public void SetElements(List<HidElement> elements) {
		_pendingElements = elements;
	}

	public void RefreshElements() {
		// Does nothing unless updates are asynchronous and a queue currently exists.
		if(!MacHidDeviceManager.UpdateAsync) return;
		if(_inputQueue == null) return;
		if(_pendingElements != null) _inputQueue.AddElements(_pendingElements);
		else _inputQueue.AddElements(Elements, true);
	}

	/// <summary>
	/// driver must be non-null, because its controller extension is created here.
	/// </summary>
	public void SetDriver(HidOutputReportHandler reportHandler, HIDDeviceDriver driver) {
		_outputReportHandler = reportHandler;
		_driver = driver;
		_extension = driver.CreateControllerExtension();
	}

	/// <summary>
	/// Writes an output report to the device.
	/// </summary>
	/// <param name="report">The report object.</param>
	public bool WriteOutputReport(OutputReport report) {
		if(_mode != DeviceMode.RawReports) {
			Logger.LogWarning("Cannot write output report in the current device mode.");
			return false;
		}

		// Force open
		bool openedHere = false;
		if(!_isOpen) {
			if(Open()) openedHere = true;
			// Open failed, so nothing is written.
			if(!_isOpen) return false;
		}
		bool result = _WriteOutputReport_Internal(ref report);
		if(openedHere) Close();
		return result;
	}

	/// <summary>
	/// Gets a description of the device's properties.
	/// </summary>
	/// <returns>The properties.</returns>
	public string DescribeDevice() {
		string devicePropertyString = "";
		devicePropertyString = devicePropertyString + "Device Primary Usage Page = " + DeviceUsage.UsagePage + " (0x" + DeviceUsage.UsagePage.ToString("x") + ")\n";
		devicePropertyString = devicePropertyString + "Device Primary Usage = " + DeviceUsage.UsageId + " (0x" + DeviceUsage.UsageId.ToString("x") + ")\n";
		devicePropertyString = devicePropertyString + "Device Ref = " + _deviceRef + "\n";
		devicePropertyString = devicePropertyString + "Device Service = " + _ioObject + "\n";
		devicePropertyString = devicePropertyString + "Logical Device Number = " + _logicaDeviceIndex + "\n";
		return devicePropertyString;
	}

	public void Update() {
		Update(ReInput.currentUpdateLoop);
	}

	/// <summary>
	/// The driver updates before the input reader is polled.
	/// </summary>
	public void Update(UpdateLoopType updateLoop) {
		if(_driver != null) _driver.Update(updateLoop);
		if(_inputReader != null) _inputReader.Update();
	}

	public void UpdateFinished() {
	}

	public void StartListening() {
		if(_isListening) return;
		// When deferred, _Open receives option 1; otherwise it receives 0.
		uint options = _isDeferred ? 1u : 0u;
		// On a failed open, _isListening stays false, so a later call tries again.
		if(!_Open(options)) {
			Logger.LogError("Error opening HID device! This device will not function.");
			return;
		}
		// The start helpers are called while _isListening is still false, which their early-return
		// guards require.
		switch(_mode) {
			case DeviceMode.InputEvents:
				_StartInputQueue();
				break;
			case DeviceMode.RawReports:
				_StartInputReader();
				break;
		}
		// Set once the open succeeded, whether or not the mode-specific start produced a queue or
		// reader.
		_isListening = true;
	}

	public void StopListening() {
		if(!_isListening) return;
		// The stop helpers return early unless _isListening is true, so they run before it is
		// cleared below.
		switch(_mode) {
			case DeviceMode.InputEvents:
				_StopInputQueue();
				break;
			case DeviceMode.RawReports:
				_StopInputReader();
				break;
		}
		Close();
		_isListening = false;
	}

	////////////////////////////////////////
	// PRIVATE
	////////////////////////////////////////

	private bool _ReadDeviceInfo() {
		try {
			// Get device info
			_deviceProperties = new Dictionary<string, object>();
			// Fills the dictionary that backs all property getters; the getters read it live
			// rather than caching.
			HidPropertyReader.ReadDeviceProperties(_deviceRef, _deviceProperties);

			// Construct elements
			nint elementArrayRef = IOHidNative.IOHIDDeviceCopyMatchingElements(_deviceRef, IntPtr.Zero, 0u);
			// Rejects a null result or anything that is not a CFArray, which makes the constructor
			// fail.
			if(elementArrayRef == System.IntPtr.Zero || (int)CoreFoundationNative.CFGetTypeID(elementArrayRef) != CoreFoundationTypes.CFArrayGetTypeID()) throw new Exception("Error creating all device elements array!");
			CFIndex count = CoreFoundationNative.CFArrayGetCount(elementArrayRef);
			nint[] elements = new nint[(int)count];
			// Copies the element references into a managed array before the CFArray is released.
			for(int i = 0; i < (int)count; i++) {
				elements[i] = CoreFoundationNative.CFArrayGetValueAtIndex(elementArrayRef, i);
			}
			CoreFoundationNative.CFRelease(elementArrayRef);
			List<object> elementList = HidPropertyReader.ReadElementProperties(elements, true);
			if(elementList == null) throw new Exception("No elements found in device.");
			_allElements = HidElement.FromDictionaries(elementList);
			_elementCount = _allElements.Count;

			// Set primary usage info
			ushort dUsagePage = (ushort)(long)_deviceProperties["PrimaryUsagePage"];
			ushort dUsage = (ushort)(long)_deviceProperties["PrimaryUsage"];
			_deviceUsage = new HidUsage(dUsagePage, dUsage);

			_allElementsDict = new Dictionary<uint, HidElement>();
			_SetupAllElementsDictionary(_allElements);

		} catch(Exception ex) {
			string s = "An exception was thrown while trying to communicate with HID devices.\n";
			s += "If this is a Mac App Store application, you must request the correct entitlements to allow the application to communicate with HID devices. See Troubleshooting in the documentation for more information.\n\n";
			s += ex;
			Logger.LogError(s);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Recurses into children so every nested element is keyed by cookie; a repeated cookie
	/// overwrites the earlier entry.
	/// </summary>
	private void _SetupAllElementsDictionary(List<HidElement> elements) {
		for(int i = 0; i < elements.Count; i++) {
			HidElement element = elements[i];
			_allElementsDict[element.Cookie] = element;
			List<HidElement> children = element.Children;
			if(children != null) _SetupAllElementsDictionary(children);
		}
	}

	/// <summary>
	/// Compares without regard to case: "USB" maps to USB, "Bluetooth" or "BluetoothLowEnergy" maps
	/// to Bluetooth, and anything else maps to Other.
	/// </summary>
	private void _SetDeviceConnectionType() {
		string transport = Transport;
		if(transport.Equals("USB", StringComparison.OrdinalIgnoreCase)) {
			_connectionType = DeviceConnectionType.USB;
		} else if(transport.Equals("Bluetooth", StringComparison.OrdinalIgnoreCase) || transport.Equals("BluetoothLowEnergy", StringComparison.OrdinalIgnoreCase)) {
			_connectionType = DeviceConnectionType.Bluetooth;
		} else {
			_connectionType = DeviceConnectionType.Other;
		}
	}

	private bool Open() {
		return _Open(0);
	}

	private bool _Open(uint options) {
		// Already open counts as success, so nested calls from WriteOutputReport do not reopen the
		// device.
		if(_isOpen) return true;
		try {
			int result = IOHidNative.IOHIDDeviceOpen(_deviceRef, 0u);
			if(result != 0) return false;
			_isOpen = true;
			return true;
		} catch {
			return false;
		}
	}

	private void Close() {
		if(!_isOpen) return;
		try {
			// Closes only if _deviceRef still has the IOHIDDevice type ID. Exceptions are
			// swallowed and _isOpen is cleared either way.
			if((int)IOHidNative.IOHIDDeviceGetTypeID() == (int)CoreFoundationNative.CFGetTypeID(_deviceRef)) {
				IOHidNative.IOHIDDeviceClose(_deviceRef, 0u);
			}
		} catch {
			// Do nothing
		}
		_isOpen = false;
	}

	/// <summary>
	/// Repeats the validity, mode and open checks; any non-zero status from IOHIDDeviceSetReport
	/// returns false.
	/// </summary>
	private bool _WriteOutputReport_Internal(ref OutputReport report) {
		if(!report.IsValid) return false;
		if(_mode != DeviceMode.RawReports) return false;
		if(!_isOpen) return false;
		try {
			int result = IOHidNative.IOHIDDeviceSetReport(_deviceRef, HidTypes.ReportKind.Output, report.reportId, report.buffer, report.reportLength);
			return result == 0;
		} catch {
			return false;
		}
	}

	private void _StartInputQueue() {
		if(_isListening) return;
		// Queues are used only in asynchronous update mode; otherwise no queue is created.
		if(!MacHidDeviceManager.UpdateAsync) return;
		_inputQueue = _CreateQueue(kTimeout);
		if(_inputQueue == null) {
			// If the queue cannot be created, the device opened by StartListening is closed again.
			Close();
			return;
		}
		// The handler is set and elements are added before scheduling, so values delivered by the
		// run loop reach _OnQueueValueAvailable.
		_inputQueue.SetValueAvailableHandler(_OnQueueValueAvailable);
		RefreshElements();
		_inputQueue.ScheduleOnCurrentRunLoop();
	}

	private void _StopInputQueue() {
		if(!_isListening) return;
		if(MacHidDeviceManager.UpdateAsync && _inputQueue != null) {
			_inputQueue.Dispose();
			_inputQueue = null;
		}
	}

	private void _StartInputReader() {
		if(_isListening) return;
		// A reader is created once, with a buffer sized from MaxInputReportSize. If creation or
		// Start throws, the method returns quietly and the device stays open.
		if(_inputReader == null) {
			try {
				_inputReader = new HidInputReader(_deviceRef, MaxInputReportSize);
			} catch {
				return;
			}
		}
		try {
			_inputReader.Start();
		} catch {
			return;
		}
		// Subscribed only after Start succeeded.
		_inputReader.InputReport += new HidInputReader.InputReportHandler(_OnInputReport);
		_isListening = true;
	}

	/// <summary>
	/// Stops, unsubscribes and disposes in turn, ignoring errors, then clears the reader so the
	/// next start builds a new one.
	/// </summary>
	private void _StopInputReader() {
		if(!_isListening) return;
		if(_inputReader == null) return;
		try {
			_inputReader.Stop();
		} catch {
			// do nothing
		}
		_inputReader.InputReport -= new HidInputReader.InputReportHandler(_OnInputReport);
		try {
			_inputReader.Dispose();
		} catch {
			// do nothing
		}
		_inputReader = null;
		_isListening = false;
	}

	private HidQueue _CreateQueue(uint timeout) {
		return HidQueue.Create(_deviceRef, timeout);
	}

	private void _OnQueueValueAvailable(HidQueue queue) {
		if(InputReportReceived != null) InputReportReceived(queue);
	}

	/// <summary>
	/// The driver parses the report before Changed fires, so handlers see the updated state.
	/// </summary>
	private void _OnInputReport(uint reportId, nint reportRef, int reportLength, double timestamp) {
		// Parse the input report data
		if(_driver != null) _driver.ParseInputReport(reportRef, reportLength, timestamp);
		// invoke the event
		if(Changed != null) Changed();
	}

	/// <summary>
	/// InputEvents delivers per-element values through a queue. RawReports delivers whole input
	/// reports and is the only mode that permits output writes.
	/// </summary>
	public enum DeviceMode : int {
		InputEvents = 0,
		RawReports = 1,
	}
}
