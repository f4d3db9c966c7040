using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;
#pragma warning disable 1591

/// <summary>
/// Owns the udev handle, the monitor socket, a background thread that queues udev events, and the
/// device list. The monitor thread only fills eventQueue. Re-enumeration happens on whichever
/// thread calls DrainEvents.
/// </summary>
internal class InputManager_Linux : IDisposable {

	private const int SLEEP_TIMESPAN = 250; // in milliseconds
	private const string UDEV_FILTERING_KEY = "ID_INPUT_JOYSTICK";

	// thread
	private Thread thread;
	private volatile bool isStopRequested;
	private volatile IntPtr deviceMonitor;
	private volatile int deviceMonitor_fd;
	private volatile IntPtr udev;
	private volatile Queue<DeviceMatchRule> eventQueue;
	private volatile Queue<DeviceMatchRule> handledEventQueue;

	private volatile List<InputDevice> devices;

	/// <summary>
	/// Reused by every read on the monitor thread. It is cleared and refilled before each select.
	/// </summary>
	private NativeBuffer readFdSet; // persistent so we don't have to allocate it for every read call
	private NativeBuffer selectTimeout;

	public event Action DevicesChanged;

	private bool disposed;

	#region Constructors

	public InputManager_Linux() {

		this.eventQueue = new Queue<DeviceMatchRule>();
		this.handledEventQueue = new Queue<DeviceMatchRule>();
		this.devices = new List<InputDevice>();

		// Initialize udev
		try {
			this.udev = LibudevLoader.udev_new();
			// If udev cannot be opened, the constructor returns with no monitor thread and an
			// empty device list. StopThread tolerates the null thread.
			if(this.udev == IntPtr.Zero) return;
		} catch(Exception ex) { throw ex; }

		// Set up a socket for udev
		InitializeUdev(this.udev);

		// Enumerate all existing devices
		EnumerateDevices(this.udev);

		// Set up monitors for udev connect/disconnect events
		this.thread = new Thread(this.MonitorDeviceConnections);
		// The thread reads deviceMonitor and deviceMonitor_fd, so it must start only after
		// InitializeUdev has set them.
		this.thread.Start();

		while(!this.thread.IsAlive) {/*await*/};
	}

	#endregion

	/// <summary>
	/// Events are moved out under the lock so the monitor thread is blocked only briefly. Their
	/// contents are discarded: any number of events, one or many, causes exactly one re-enumeration
	/// and one DevicesChanged call.
	/// </summary>
	public void DrainEvents() {

		// Swap queues
		lock(this.eventQueue) {
			while(this.eventQueue.Count > 0) {
				this.handledEventQueue.Enqueue(this.eventQueue.Dequeue());
			}
		}

		// Handle all queued device connect/disconnect events
		bool eventReceived = false;
		while(this.handledEventQueue.Count > 0) {
			this.handledEventQueue.Dequeue();
			eventReceived = true;
		}
		// Nothing queued means no enumeration and no event.
		if(eventReceived) {
			DispatchDeviceConnectionEvent();
		}
	}

	public InputDevice[] GetDevices() {
		InputDevice[] returnDevices;
		lock(this.devices) {
			returnDevices = this.devices.ToArray();
		}
		return returnDevices;
	}

	public List<HardwareJoystick> GetJoystickDevices() {
		List<HardwareJoystick> linuxDevices = new List<HardwareJoystick>();
		lock(this.devices) {
			for(int i = 0; i < this.devices.Count; i++) {
				if(this.devices[i] is HardwareJoystick)
					linuxDevices.Add(this.devices[i] as HardwareJoystick);
			}
		}
		return linuxDevices;
	}

	private void InitializeUdev(IntPtr udev) {
		this.readFdSet = LinuxEventReader.CreateFdSet();

		this.selectTimeout = new NativeBuffer(TimeValue.Layout.Size);

		this.deviceMonitor = LibudevLoader.udev_monitor_new_from_netlink(udev, "udev");
		LibudevLoader.udev_monitor_filter_add_match_subsystem_devtype(this.deviceMonitor, "input", null);
		LibudevLoader.udev_monitor_enable_receiving(this.deviceMonitor);
		// This value is used as the monitor's file descriptor for select.
		this.deviceMonitor_fd = LibudevLoader.udev_monitor_get_fd(this.deviceMonitor);
	}

	/// <summary>
	/// Uses udev to list and iterate over udev devices in the /sys/class/input directory,
	/// and collects every hid device where a joystick node was
	/// found in its sys devices tree.
	/// </summary>
	private void EnumerateDevices(IntPtr udev) {

		DeviceExclusions.Refresh();

		IntPtr devicesPtr = IntPtr.Zero;
		List<InputDeviceKey> deviceInfoList = new List<InputDeviceKey>();

		try {

			// Enumerate all of the devices in /sys/class/input
			devicesPtr = LibudevLoader.udev_enumerate_new(udev);
			LibudevLoader.udev_enumerate_add_match_subsystem(devicesPtr, "input");
			LibudevLoader.udev_enumerate_add_match_sysname(devicesPtr, "event*"); // Controller devices are denoted as event* vs. mouse or mice
			LibudevLoader.udev_enumerate_scan_devices(devicesPtr);

			IntPtr thisPtr = LibudevLoader.udev_enumerate_get_list_entry(devicesPtr);
			while(true) {
				if(thisPtr == IntPtr.Zero) break;

				string thisPath = (string)LibudevLoader.udev_list_entry_get_name(thisPtr);
				IntPtr thisDevicePtr = LibudevLoader.udev_device_new_from_syspath(udev, thisPath);
				if(thisDevicePtr != IntPtr.Zero) {
					IntPtr inputPtr = LibudevLoader.udev_device_get_parent(thisDevicePtr);

					// Controllers are "joystick" devices accessed via /dev/input/jsX. Therefore, the device node should be
					// included in our device's sysfs tree.
					if(inputPtr != IntPtr.Zero && LibudevLoader.udev_device_get_sysname(inputPtr).ToString().StartsWith("input") && DeviceHasJSNode(inputPtr)) {

						// Device is valid, so package it up
						InputDeviceKey deviceInfo = new InputDeviceKey();

						IntPtr busDevice = LibudevLoader.FindParentWithSubsystemDevtype(thisDevicePtr, "bluetooth", "link");
						// A bluetooth parent node marks the device as bluetooth, and that node is
						// reused below for the address.
						deviceInfo.IsBluetooth = busDevice != IntPtr.Zero;
						deviceInfo.InputSysPath = (string)LibudevLoader.udev_device_get_syspath(inputPtr);


						// Things get a little complicated here.
						// Basically, we travel down the device's sysfs tree to find device attributes we need,
						// since udev devices don't really so much have them on their own. Bluetooth has a separate
						// tree from USB or serial or whatever else, so we need to make sure we look at everything.

						// Device name is in the "input" type node
						deviceInfo.ProductName = StringTools.SanitizeDeviceString((string)LibudevLoader.udev_device_get_sysattr_value(inputPtr, "name"));

						// VendorID and ProductID are in hex form.
						try { deviceInfo.VendorId = Convert.ToInt32((string)LibudevLoader.udev_device_get_sysattr_value(inputPtr, "id/vendor"), 16); } catch { }
						try { deviceInfo.ProductId = Convert.ToInt32((string)LibudevLoader.udev_device_get_sysattr_value(inputPtr, "id/product"), 16); } catch { }

						// Some controllers must be filtered out by vid/pid
						if(!DeviceExclusions.IsExcluded((ushort)deviceInfo.VendorId, (ushort)deviceInfo.ProductId)) {

							// Add device to tentative enumerated list
							deviceInfoList.Add(deviceInfo);

							// These will only be in the input node. If we need more specific IDs we will need to check
							// other nodes for them.
							deviceInfo.BusType = (string)LibudevLoader.udev_device_get_sysattr_value(inputPtr, "id/bustype");
							deviceInfo.Version = (string)LibudevLoader.udev_device_get_sysattr_value(inputPtr, "id/version");

							// Attributes for making device IDs...
							// Bluetooth devices have their links/address attributes in the "bluetooth" type node
							if(deviceInfo.IsBluetooth) {
								deviceInfo.BluetoothAddress = (string)LibudevLoader.udev_device_get_sysattr_value(busDevice, "address");
								// Bluetooth has no USB node to read a product from, so the product
								// name stands in for it.
								deviceInfo.UsbProduct = deviceInfo.ProductName;
							// USB devices have those attributes in the "usb" type node
							} else {
								IntPtr deviceUSB = LibudevLoader.FindParentWithSubsystemDevtype(thisDevicePtr, "usb", "usb_device");
								if(deviceUSB != IntPtr.Zero) {
									deviceInfo.Manufacturer = StringTools.SanitizeDeviceString((string)LibudevLoader.udev_device_get_sysattr_value(deviceUSB, "manufacturer"));
									deviceInfo.UsbProduct = StringTools.SanitizeDeviceString((string)LibudevLoader.udev_device_get_sysattr_value(deviceUSB, "product"));
									deviceInfo.SerialNumber = StringTools.SanitizeDeviceString((string)LibudevLoader.udev_device_get_sysattr_value(deviceUSB, "serial"));
								} else {
									// Neither a bluetooth nor a USB parent was found, so the same
									// product-name fallback is used.
									deviceInfo.UsbProduct = deviceInfo.ProductName;
								}
							}

							// Attributes for tracking capabilities
							deviceInfo.Details.CapsAbs = (string)LibudevLoader.udev_device_get_sysattr_value(inputPtr, "capabilities/abs");
							deviceInfo.Details.CapsEv = (string)LibudevLoader.udev_device_get_sysattr_value(inputPtr, "capabilities/ev");
							deviceInfo.Details.CapsFf = (string)LibudevLoader.udev_device_get_sysattr_value(inputPtr, "capabilities/ff");
							deviceInfo.Details.CapsKey = (string)LibudevLoader.udev_device_get_sysattr_value(inputPtr, "capabilities/key");
							deviceInfo.Details.CapsLed = (string)LibudevLoader.udev_device_get_sysattr_value(inputPtr, "capabilities/led");
							deviceInfo.Details.CapsMsc = (string)LibudevLoader.udev_device_get_sysattr_value(inputPtr, "capabilities/msc");
							deviceInfo.Details.CapsRel = (string)LibudevLoader.udev_device_get_sysattr_value(inputPtr, "capabilities/rel");
							deviceInfo.Details.CapsSnd = (string)LibudevLoader.udev_device_get_sysattr_value(inputPtr, "capabilities/snd");
							deviceInfo.Details.CapsSw = (string)LibudevLoader.udev_device_get_sysattr_value(inputPtr, "capabilities/sw");

							// Extra info
							deviceInfo.SysPath = (string)LibudevLoader.udev_device_get_syspath(thisDevicePtr);
							deviceInfo.SysName = (string)LibudevLoader.udev_device_get_sysname(thisDevicePtr);
							deviceInfo.SysNum = (string)LibudevLoader.udev_device_get_sysnum(thisDevicePtr);
							deviceInfo.Signature = (string)LibudevLoader.udev_device_get_devnode(thisDevicePtr);
							deviceInfo.DevNode = (string)LibudevLoader.udev_device_get_devnode(thisDevicePtr);
							deviceInfo.DevType = (string)LibudevLoader.udev_device_get_devtype(thisDevicePtr);
							deviceInfo.IsInitialized = LibudevLoader.udev_device_get_is_initialized(thisDevicePtr) == 1;
							deviceInfo.BuildIdentifiers();
						}
					}
					// Freed on every iteration, whether or not the device was accepted, so no
					// handle outlives the loop body.
					LibudevLoader.udev_device_unref(thisDevicePtr);
				}

				// Advances to the next list entry. Zero ends the loop.
				thisPtr = LibudevLoader.udev_list_entry_get_next(thisPtr);
			}
		} catch { }
		finally {
			// Runs even when an exception inside the loop was swallowed, so the enumerator is
			// always released. The devices found up to that point are still applied.
			if(devicesPtr != IntPtr.Zero) {
				LibudevLoader.udev_enumerate_unref(devicesPtr);
			}
		}
		AppendAndPruneDevices(deviceInfoList);
	}

	/// <summary>
	/// Add enumerated devices to the current devices list, and drops any devices not in the enumerated list.
	/// </summary>
	private void AppendAndPruneDevices(List<InputDeviceKey> deviceInfoList) {
		// A fresh list is built so that devices missing from this enumeration are dropped. Devices
		// that match an existing entry keep their existing instance and its state.
		List<InputDevice> newList = new List<InputDevice>();
		lock(this.devices) {
			for(int i = 0; i < deviceInfoList.Count; i++) {
				if(deviceInfoList[i] == null) continue;
				DeviceMatcher existingDevice = GetDeviceFromList(this.devices, deviceInfoList[i]);
				if(existingDevice != null) newList.Add((InputDevice)existingDevice);
				else {
					JoystickProbe newDevice = new JoystickProbe(deviceInfoList[i]);
					// A probe that fails validation is disposed here and never reaches the list.
					if(!newDevice.IsReady) {
						newDevice.Dispose();
						continue;
					}
					newList.Add((InputDevice)newDevice);
				}
			}
			// The list is cleared and refilled inside the same lock, so GetDevices and
			// GetJoystickDevices never observe a partly rebuilt list.
			this.devices.Clear();

			for(int i = 0; i < newList.Count; i++) {
				this.devices.Add(newList[i]);
			}
		}
	}

	/// <summary>
	/// Reads pending udev monitor events and queues them.
	/// </summary>
	private void AddToDeviceEventQueue(int dev_node_fd, IntPtr monitor) {

		IntPtr device;
		DeviceMatchRule eventInfo;

		// The queue lock is held for the whole read loop. DrainEvents therefore waits while a
		// burst of events is being read, and never sees a half-filled batch.
		lock(this.eventQueue) {

			LinuxEventReader.ClearFdSet(this.readFdSet);
			LinuxEventReader.AddToFdSet(dev_node_fd, this.readFdSet);

			// Poll the monitor socket with select so the read does not block.
			while(LinuxEventReader.Select(dev_node_fd + 1, (IntPtr)this.readFdSet, IntPtr.Zero, IntPtr.Zero, (IntPtr)this.selectTimeout) >= 0) {
				// select returned without the monitor descriptor being readable, meaning no event
				// is waiting, so stop reading.
				if(!LinuxEventReader.IsInFdSet(dev_node_fd, this.readFdSet)) break;

				device = LibudevLoader.udev_monitor_receive_device(monitor);
				if(device == IntPtr.Zero) break;

				eventInfo = new DeviceMatchRule(
					(string)LibudevLoader.udev_device_get_devnode(device),
					(string)LibudevLoader.udev_device_get_subsystem(device),
					(string)LibudevLoader.udev_device_get_devtype(device),
					(string)LibudevLoader.udev_device_get_action(device)
				);
				this.eventQueue.Enqueue(eventInfo);
				LibudevLoader.udev_device_unref(device);
			}
		}
	}

	#region Event Dispatch

	private void DispatchDeviceConnectionEvent() {
		// The device list is rebuilt before listeners run, so handlers see the current state.
		// Handlers run on the caller's thread, not the monitor thread.
		EnumerateDevices(this.udev); // updates devices to match current connected state
		if(this.DevicesChanged != null) {
			this.DevicesChanged();
		}
	}

	#endregion Event Dispatch


	#region Utilities

	/// <summary>
	/// Returns the device in the list that matches the device info.
	/// </summary>
	private DeviceMatcher GetDeviceFromList(List<InputDevice> deviceList, InputDeviceKey deviceInfo) {
		if(deviceList == null) return null;
		if(deviceInfo == null) return null;

		for(int i = 0; i < deviceList.Count; i++) {
			DeviceMatcher device = deviceList[i] as DeviceMatcher;
			if(device == null) continue;
			if(!device.Matches(deviceInfo)) continue;
			return device;
		}
		return null;
	}

	/// <summary>
	/// Returns true if the device's subtree contains a JS node or the device is a known joystick.
	/// </summary>
	private static bool DeviceHasJSNode(IntPtr devicePtr) {
		if(IsScanJoystickNode(devicePtr)) return true; // Check the udev joystick property
		string jsStr;
		int p = 0;
		while(true) {
			// Probes js0 through js31, which is 32 attempts, before falling back to the vid/pid
			// check.
			if(p > 31) break;
			// js0-js31 can denote a joystick index
			jsStr = (string)LibudevLoader.udev_device_get_sysattr_value(devicePtr, "js" + p + "/dev");
			if(!string.IsNullOrEmpty(jsStr)) return true;
			p++;
		}
		// Fall back to identifying known joysticks by vid/pid.
		ushort vid, pid;
		// Missing or non-hex IDs throw here, and that case is treated as "not a joystick".
		try {
			vid = (ushort)Convert.ToInt32((string)LibudevLoader.udev_device_get_sysattr_value(devicePtr, "id/vendor"), 16);
			pid = (ushort)Convert.ToInt32((string)LibudevLoader.udev_device_get_sysattr_value(devicePtr, "id/product"), 16);
			return JoystickProbe.IsSupportedDevice(vid, pid);
		} catch {
			return false;
		}
	}

	private static bool IsScanJoystickNode(IntPtr devicePtr) {
		string value = (string)LibudevLoader.udev_device_get_property_value(devicePtr, UDEV_FILTERING_KEY);
		if(string.IsNullOrEmpty(value)) return false;
		int i;
		// A property value such as "1" counts as a joystick. Empty, non-numeric or zero values do
		// not.
		if(!int.TryParse(value, out i)) return false;
		return i > 0;
	}

	/// <summary>
	/// Prints out all properties of a udev device
	/// </summary>
	private static void LogDeviceProperties(IntPtr device) {
		IntPtr entry = LibudevLoader.udev_device_get_properties_list_entry(device);
		while(true) {
			if(entry == IntPtr.Zero) break;
			string name = (string)LibudevLoader.udev_list_entry_get_name(entry);
			string value = (string)LibudevLoader.udev_list_entry_get_value(entry);
			Rewired.Logger.Log("Property Name = " + name + " Value = " + value);
			entry = LibudevLoader.udev_list_entry_get_next(entry);
		}
	}

	/// <summary>
	/// Prints out all tags from udev_device_get_tags_list_entry
	/// </summary>
	private static void LogTags(IntPtr device) {
		IntPtr entry = LibudevLoader.udev_device_get_tags_list_entry(device);
		while(true) {
			if(entry == IntPtr.Zero) break;
			string name = (string)LibudevLoader.udev_list_entry_get_name(entry);
			Rewired.Logger.Log("Tag Name = " + name);
			entry = LibudevLoader.udev_list_entry_get_next(entry);
		}
	}

	/// <summary>
	/// Prints out all sysattrs from udev_device_get_sysattr_list_entry
	/// </summary>
	private static void LogSysattrs(IntPtr device) {
		IntPtr entry = LibudevLoader.udev_device_get_sysattr_list_entry(device);
		while(true) {
			if(entry == IntPtr.Zero) break;
			string name = (string)LibudevLoader.udev_list_entry_get_name(entry);
			Rewired.Logger.Log("Sysattr = " + name);
			entry = LibudevLoader.udev_list_entry_get_next(entry);
		}
	}

	private static void LogDevlinks(IntPtr device) {

		IntPtr entry = LibudevLoader.udev_device_get_devlinks_list_entry(device);
		while(true) {
			if(entry == IntPtr.Zero) break;
			string name = (string)LibudevLoader.udev_list_entry_get_name(entry);
			Rewired.Logger.Log("Devlink = " + name);
			entry = LibudevLoader.udev_list_entry_get_next(entry);
		}
	}

	#endregion Utilities

	#region Unused

	private void Deny(DeviceMatchRule eventInfo) {
	}
	#endregion Unused

	private void MonitorDeviceConnections() {
		// Each pass polls and then sleeps 250 ms. A stop request can therefore take about one
		// sleep plus one select timeout to be noticed.
		while(!this.isStopRequested) {
			AddToDeviceEventQueue(this.deviceMonitor_fd, this.deviceMonitor);
			Thread.Sleep(SLEEP_TIMESPAN);
		}
	}

	private void StopThread(bool wait) {
		if(this.thread == null) return;
		// Volatile, so the monitor thread sees the flag on its next loop check.
		this.isStopRequested = true;
		if(wait) {
			if(this.thread.IsAlive) {
				this.thread.Join();
			}
		}
	}

	#region IDisposable Support

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	~InputManager_Linux() {
		Dispose(false);
	}

	protected virtual void Dispose(bool disposing) {
		// Guards against a second Dispose, or the finalizer running after Dispose, releasing udev
		// twice.
		if(this.disposed) return;

		// Devices are managed objects and are disposed only on the explicit Dispose path, not from
		// the finalizer.
		if(disposing) {
			int index = 0;
			while(true) {
				if(index >= this.devices.Count) break;
				if(this.devices[index] != null)
					this.devices[index].Dispose();
				index++;
			}
			this.devices.Clear();
		}

		// The thread is joined before the udev handle is closed, so the monitor thread is no
		// longer reading from it when it is released.
		StopThread(true);

		if(this.udev != IntPtr.Zero) {
			LibudevLoader.udev_unref(this.udev);
		}
		this.disposed = true;
	}

	#endregion IDisposable Support
}
