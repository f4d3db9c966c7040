/*
 * Watches the macOS IOKit HID manager for joysticks, gamepads and multi-axis controllers and hands
 * the devices to a JoystickManager. The constructor registers the instance with
 * ObjectInstanceTracker, keeps the returned id, builds the JoystickManager and then calls
 * Initialize. Initialize passes that id to native code as the callback context, schedules the
 * manager on the constructing thread's run loop and opens it. Static attach and remove callbacks
 * turn the context back into the instance and notify its JoystickManager. Callers poll the device
 * count, device list and element values, and Dispose unregisters the instance, disposes the
 * JoystickManager and tears down the native objects.
 */
using Rewired.Utils;
using Rewired.Utils.Attributes;
using System;
using System.Runtime.InteropServices;

internal sealed class MacHidDeviceManager : IDisposable
{
    // Fields
    private static bool isUpdateAsync;
    private bool initialized;
    private JoystickManager joystickManager;
    private bool useCustomDrivers;
    /// <summary>
    /// Key into ObjectInstanceTracker and the only link the static native callbacks have back to
    /// this object, because it travels through native code as the context pointer.
    /// </summary>
    private readonly uint instanceId;
    private IntPtr hidManager = IntPtr.Zero;
    /// <summary>
    /// Both delegates are kept in fields because native code holds only a function pointer made
    /// from them, and that pointer must stay valid for as long as the callbacks are registered.
    /// </summary>
    private DeviceMatchedCallback deviceMatchedCallback;
    /// <summary>
    /// Retained in Initialize and released in Destroy, so it holds its own reference to the run
    /// loop.
    /// </summary>
    private IntPtr runLoop = IntPtr.Zero;
    private DeviceRemovedCallback deviceRemovedCallback;
    private bool disposed;

    // Properties
    public static bool UpdateAsync
    {
        get
        {
            return isUpdateAsync;
        }
    }

    /// <summary>
    /// True when pointers are 8 bytes, that is, when the process is 64-bit.
    /// </summary>
    public static bool Is64Bit
    {
        get
        {
            return (IntPtr.Size == 8);
        }
    }

    [MonoPInvokeCallback(typeof(DeviceMatchedCallback))]
    private static void OnDeviceMatched(IntPtr inContext, int inResult, IntPtr inSender, IntPtr inIOHIDDeviceRef)
    {
        MacHidDeviceManager target;
        // The context is the instanceId passed in Initialize; once the instance is unregistered
        // the lookup fails and the callback does nothing. The device reference is not used; the
        // callback only signals the JoystickManager.
        if (Rewired.Utils.Classes.Utility.ObjectInstanceTracker.Default.TryGetInstance<MacHidDeviceManager>((uint) inContext.ToInt32(), out target))
        {
            target.joystickManager.NotifyAttached();
        }
    }

    [MonoPInvokeCallback(typeof(DeviceRemovedCallback))]
    private static void OnDeviceRemoved(IntPtr inContext, int inResult, IntPtr inSender, IntPtr inIOHIDDeviceRef)
    {
        MacHidDeviceManager target;
        if (Rewired.Utils.Classes.Utility.ObjectInstanceTracker.Default.TryGetInstance<MacHidDeviceManager>((uint) inContext.ToInt32(), out target))
        {
            target.joystickManager.NotifyDetached();
        }
    }

    // Methods
    public MacHidDeviceManager(bool updateAsync, bool useCustomDrivers, ElementChangedCallback elementChangedCallback, AttachedCallback attachedCallback, DetachedCallback detachedCallback)
    {
        this.instanceId = Rewired.Utils.Classes.Utility.ObjectInstanceTracker.Default.Register(this);
        this.useCustomDrivers = useCustomDrivers;
        // Sets the shared static, not a per-instance value.
        isUpdateAsync = updateAsync;
        this.joystickManager = new JoystickManager(this.useCustomDrivers, elementChangedCallback, attachedCallback, detachedCallback);
        // Runs after joystickManager is assigned, because the callbacks it registers dereference
        // target.joystickManager.
        this.Initialize();
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        // The tracker entry is removed only on an explicit Dispose. The JoystickManager and the
        // native HID objects are released on both the Dispose path and the finalizer path.
        if (disposing)
        {
            Rewired.Utils.Classes.Utility.ObjectInstanceTracker.Default.Unregister(this.instanceId);
        }
        if (this.joystickManager != null)
        {
            this.joystickManager.Dispose();
            this.joystickManager = null;
        }
        this.Destroy();
        this.disposed = true;
    }

    ~MacHidDeviceManager()
    {
        this.Dispose(false);
    }

    public int UpdateAndGetDeviceCount()
    {
        this.joystickManager.RefreshJoysticks();
        return this.GetDeviceCount();
    }

    public int GetDeviceCount()
    {
        // Null after Dispose, so the count falls back to 0.
        if (this.joystickManager == null)
        {
            return 0;
        }
        return this.joystickManager.JoystickCount;
    }

    public HidJoystick[] GetDevices()
    {
        // Callers always get an array, empty when the JoystickManager has none.
        return (this.joystickManager.Joysticks ?? new HidJoystick[0]);
    }

    public void UpdateIfNotAsync()
    {
        // With updateAsync true this does nothing, and callers must call Update directly if they
        // want fresh values.
        if (!UpdateAsync)
        {
            this.Update();
        }
    }

    public void Update()
    {
        this.joystickManager.UpdateJoystickValues();
    }

    private void Initialize()
    {
        if (this.initialized)
        {
            return;
        }
        this.hidManager = IOHidNative.IOHIDManagerCreate(CoreFoundationNative.kCFAllocatorDefault, 0u);
        // An array made with the CFType callbacks retains each appended dictionary, so releasing
        // the dictionary right after appending leaves the array as its only owner.
        IntPtr matchingArray = CoreFoundationNative.CFArrayCreateMutable(CoreFoundationNative.kCFAllocatorDefault, 0, CoreFoundationNative.kCFTypeArrayCallBacks);
        if (matchingArray != IntPtr.Zero)
        {
            // A failed dictionary is only logged; the matching list then lacks that device type
            // and setup goes on.
            IntPtr dictionary = this.CreateMatchingDictionary(1u, 4u);
            if (dictionary != IntPtr.Zero)
            {
                CoreFoundationNative.CFArrayAppendValue(matchingArray, dictionary);
                CoreFoundationNative.CFRelease(dictionary);
            }
            else
            {
                Rewired.Logger.LogError("Failed to create joystick dictionary.");
            }

            dictionary = this.CreateMatchingDictionary(1u, 5u);
            if (dictionary != IntPtr.Zero)
            {
                CoreFoundationNative.CFArrayAppendValue(matchingArray, dictionary);
                CoreFoundationNative.CFRelease(dictionary);
            }
            else
            {
                Rewired.Logger.LogError("Failed to create gamepad dictionary.");
            }

            dictionary = this.CreateMatchingDictionary(1u, 8u);
            if (dictionary != IntPtr.Zero)
            {
                CoreFoundationNative.CFArrayAppendValue(matchingArray, dictionary);
                CoreFoundationNative.CFRelease(dictionary);
            }
            else
            {
                Rewired.Logger.LogError("Failed to create multi-axis controller dictionary.");
            }
            GC.KeepAlive(dictionary);
        }
        else
        {
            Rewired.Logger.LogError("Failed to create array.");
        }

        IOHidNative.IOHIDManagerSetDeviceMatchingMultiple(this.hidManager, matchingArray);
        GC.KeepAlive(matchingArray);
        // The manager keeps what it needs from the matching array, so this reference can be
        // dropped here.
        CoreFoundationNative.CFRelease(matchingArray);

        this.deviceMatchedCallback = new DeviceMatchedCallback(OnDeviceMatched);
        this.deviceRemovedCallback = new DeviceRemovedCallback(OnDeviceRemoved);
        // The instanceId travels as a pointer-sized integer and is converted back with ToInt32 in
        // the static callbacks.
        IOHidNative.IOHIDManagerRegisterDeviceMatchingCallback(this.hidManager, Marshal.GetFunctionPointerForDelegate(this.deviceMatchedCallback), new IntPtr((int) this.instanceId));
        IOHidNative.IOHIDManagerRegisterDeviceRemovalCallback(this.hidManager, Marshal.GetFunctionPointerForDelegate(this.deviceRemovedCallback), new IntPtr((int) this.instanceId));
        // CFRunLoopGetCurrent does not hand over ownership, so the run loop is retained here.
        // Callbacks are then delivered on the thread that constructed this object.
        this.runLoop = CoreFoundationNative.CFRetain(CoreFoundationNative.CFRunLoopGetCurrent());
        IOHidNative.IOHIDManagerScheduleWithRunLoop(this.hidManager, this.runLoop, CoreFoundationNative.kCFRunLoopDefaultMode);
        // Opened only after matching, callbacks and scheduling are set up, so device events are
        // routed from the start.
        IOHidNative.IOHIDManagerOpen(this.hidManager, 0u);
        this.initialized = true;
    }

    private void Destroy()
    {
        if (!this.initialized)
        {
            return;
        }
        // Teardown reverses Initialize: close, clear both callbacks so native code stops calling
        // into managed delegates, unschedule, then release the retained run loop and the manager.
        IOHidNative.IOHIDManagerClose(this.hidManager, 0u);
        IOHidNative.IOHIDManagerRegisterDeviceMatchingCallback(this.hidManager, IntPtr.Zero, IntPtr.Zero);
        IOHidNative.IOHIDManagerRegisterDeviceRemovalCallback(this.hidManager, IntPtr.Zero, IntPtr.Zero);
        IOHidNative.IOHIDManagerUnscheduleFromRunLoop(this.hidManager, this.runLoop, CoreFoundationNative.kCFRunLoopDefaultMode);
        CoreFoundationNative.CFRelease(this.runLoop);
        CoreFoundationNative.CFRelease(this.hidManager);
        this.hidManager = IntPtr.Zero;
        this.initialized = false;
    }

    private IntPtr CreateMatchingDictionary(uint usagePage, uint usage)
    {
        // The caller owns the returned dictionary and must release it. It is IntPtr.Zero on
        // failure.
        IntPtr dictionary = CoreFoundationNative.CFDictionaryCreateMutable(CoreFoundationNative.kCFAllocatorDefault, 0, CoreFoundationNative.kCFTypeDictionaryKeyCallBacks, CoreFoundationNative.kCFTypeDictionaryValueCallBacks);
        // The values are pinned so their addresses can be passed to CFNumberCreate, which reads
        // them while the handles are still held; they are freed only after the numbers are
        // created.
        GCHandle usagePageHandle = GCHandle.Alloc(usagePage, GCHandleType.Pinned);
        GCHandle usageHandle = GCHandle.Alloc(usage, GCHandleType.Pinned);
        IntPtr usagePagePtr = usagePageHandle.AddrOfPinnedObject();
        IntPtr usagePtr = usageHandle.AddrOfPinnedObject();

        if (dictionary == IntPtr.Zero)
        {
            Rewired.Logger.LogError("CFDictionaryCreateMutable failed.");
        }
        else if (usagePage > 0)
        {
            IntPtr usagePageNumber = CoreFoundationNative.CFNumberCreate(CoreFoundationNative.kCFAllocatorDefault, 9, usagePagePtr);
            if (usagePageNumber != IntPtr.Zero)
            {
                CoreFoundationNative.CFDictionarySetValue(dictionary, (IntPtr) HidTypes.DeviceUsagePageKey, usagePageNumber);
                // The dictionary's CFType value callbacks retain the number, so this release
                // leaves the dictionary as its only owner.
                CoreFoundationNative.CFRelease(usagePageNumber);
                if (usage > 0)
                {
                    IntPtr usageNumber = CoreFoundationNative.CFNumberCreate(CoreFoundationNative.kCFAllocatorDefault, 9, usagePtr);
                    if (usageNumber != IntPtr.Zero)
                    {
                        CoreFoundationNative.CFDictionarySetValue(dictionary, (IntPtr) HidTypes.DeviceUsageKey, usageNumber);
                        CoreFoundationNative.CFRelease(usageNumber);
                    }
                    else
                    {
                        Rewired.Logger.LogError("CFNumberCreate(usage) failed.");
                    }
                }
            }
            else
            {
                Rewired.Logger.LogError("CFNumberCreate(usage page) failed.");
            }
        }

        usagePageHandle.Free();
        usageHandle.Free();
        GC.KeepAlive(usagePagePtr);
        GC.KeepAlive(usagePtr);
        return dictionary;
    }

    // Nested Types
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void DeviceMatchedCallback(IntPtr inContext, int inResult, IntPtr inSender, IntPtr inIOHIDDeviceRef);

    /// <summary>
    /// Cdecl signature matching the native device callbacks that receive context, result, sender
    /// and device reference.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void DeviceRemovedCallback(IntPtr inContext, int inResult, IntPtr inSender, IntPtr inIOHIDDeviceRef);
}
