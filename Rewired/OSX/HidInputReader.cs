/*
 * Receives HID input reports for one native device through an IOKit callback on the run loop of
 * the thread that calls Start, and raises them as a managed event with a timestamp. Start keeps a
 * report buffer and a delegate, registers the callback with this reader's tracker id as context,
 * and then schedules the device. Stop undoes these steps in reverse order. The static callback
 * finds the reader again through ObjectInstanceTracker by that id, so the reader must stay
 * registered while callbacks can arrive.
 */
using Rewired;
using Rewired.Utils.Attributes;
using Rewired.Utils.Classes.Data;
using Rewired.Utils.Classes.Utility;
using System;

internal sealed class HidInputReader : IDisposable
{
    public delegate void InputReportHandler(uint reportId, IntPtr report, int reportLength, double timestamp);

    private readonly IntPtr _deviceRef;

    private readonly int _maxInputReportSize;

    private readonly uint _instanceId;

    private IntPtr _runLoop;

    private NativeBuffer _reportBuffer;

    /// <summary>
    /// Kept in a field so the delegate passed to native code is not garbage collected while the
    /// callback is registered.
    /// </summary>
    private IOHidNative.InputReportCallback _callback;

    private bool _running;

    private bool _disposed;

    public event InputReportHandler InputReport;

    public HidInputReader(IntPtr deviceRef, int maxInputReportSize)
    {
        _deviceRef = deviceRef;
        _maxInputReportSize = maxInputReportSize;
        // This id becomes the native callback context, which lets the static OnInputReport find
        // this instance again.
        _instanceId = ObjectInstanceTracker.Default.Register(this);
    }

    public void Update()
    {
    }

    public void Start()
    {
        if (_deviceRef == IntPtr.Zero)
        {
            return;
        }
        if (_running)
        {
            return;
        }
        try
        {
            // CreateBuffers reuses an existing buffer and delegate, so calling Start again after a
            // failed step does not allocate them a second time.
            if (!CreateBuffers())
            {
                return;
            }
            if (!RegisterCallback())
            {
                return;
            }
            if (!ScheduleWithRunLoop())
            {
                return;
            }
        }
        catch (Exception)
        {
            return;
        }
        _running = true;
    }

    public void Stop()
    {
        if (_deviceRef == IntPtr.Zero)
        {
            return;
        }
        if (!_running)
        {
            return;
        }
        try
        {
            // Unscheduling first stops delivery on the run loop before the callback is cleared and
            // the buffer is freed.
            UnscheduleFromRunLoop();
            UnregisterCallback();
            DestroyBuffers();
        }
        catch (Exception)
        {
        }
        _running = false;
    }

    private bool CreateBuffers()
    {
        try
        {
            if (_reportBuffer == null)
            {
                _reportBuffer = new NativeBuffer(_maxInputReportSize);
            }
            if (_callback == null)
            {
                _callback = OnInputReport;
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private bool DestroyBuffers()
    {
        try
        {
            if (_reportBuffer != null)
            {
                _reportBuffer.Dispose();
                _reportBuffer = null;
            }
            if (_callback != null)
            {
                _callback = null;
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private bool RegisterCallback()
    {
        try
        {
            // Native code writes each report into this buffer, so it must stay allocated while
            // registered. The id round-trips through int: for example, id 3 becomes context 3, and
            // OnInputReport turns it back into 3u.
            IOHidNative.IOHIDDeviceRegisterInputReportCallback(_deviceRef, (IntPtr)_reportBuffer, _reportBuffer.Length, _callback, new IntPtr((int)_instanceId));
            return true;
        }
        catch
        {
            return false;
        }
    }

    private bool UnregisterCallback()
    {
        try
        {
            // A null callback with a zero buffer and length clears this device's registration.
            IOHidNative.IOHIDDeviceRegisterInputReportCallback(_deviceRef, IntPtr.Zero, 0, null, IntPtr.Zero);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private bool ScheduleWithRunLoop()
    {
        if (_deviceRef == IntPtr.Zero)
        {
            return false;
        }
        IntPtr intPtr;
        try
        {
            // Reports arrive on the calling thread, and only while its run loop runs.
            intPtr = CoreFoundationNative.CFRunLoopGetCurrent();
        }
        catch
        {
            return false;
        }
        try
        {
            // Retained so the reference stays valid until UnscheduleFromRunLoop releases it.
            _runLoop = CoreFoundationNative.CFRetain(intPtr);
        }
        catch
        {
            return false;
        }
        try
        {
            IOHidNative.IOHIDDeviceScheduleWithRunLoop(_deviceRef, _runLoop, CoreFoundationNative.kCFRunLoopDefaultMode);
        }
        catch
        {
            if (_runLoop != IntPtr.Zero)
            {
                CoreFoundationNative.CFRelease(_runLoop);
            }
            return false;
        }
        return true;
    }

    private bool UnscheduleFromRunLoop()
    {
        if (_deviceRef == IntPtr.Zero)
        {
            return false;
        }
        if (_runLoop == IntPtr.Zero)
        {
            return false;
        }
        try
        {
            // Uses the same run loop and mode as scheduling, so the device is removed from that
            // registration.
            IOHidNative.IOHIDDeviceUnscheduleFromRunLoop(_deviceRef, _runLoop, CoreFoundationNative.kCFRunLoopDefaultMode);
        }
        catch
        {
            return false;
        }
        try
        {
            CoreFoundationNative.CFRelease(_runLoop);
        }
        catch
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Static because native code holds no managed reference, and the attribute marks it as a
    /// native callback target.
    /// </summary>
    [MonoPInvokeCallback(typeof(IOHidNative.InputReportCallback))]
    private static void OnInputReport(IntPtr context, int result, IntPtr sender, HidTypes.ReportKind type, uint reportId, IntPtr report, CFIndex reportLength)
    {
        HidInputReader instance;
        InputReportHandler handler;
        // A nonzero IOReturn, an empty or null report, or any kind other than Input is dropped
        // before any lookup.
        if (result != 0)
        {
            return;
        }
        if ((int)reportLength <= 0)
        {
            return;
        }
        if (report == IntPtr.Zero)
        {
            return;
        }
        if (type != HidTypes.ReportKind.Input)
        {
            return;
        }
        // Fails once Dispose has unregistered the id, so callbacks that arrive late are ignored.
        if (!ObjectInstanceTracker.Default.TryGetInstance((uint)context.ToInt32(), out instance))
        {
            return;
        }
        // Copied to a local so an unsubscription after the null check cannot cause a null call.
        handler = instance.InputReport;
        if (handler == null)
        {
            return;
        }
        // The report points into the shared buffer, which the next report overwrites, so handlers
        // should copy the bytes they need.
        handler(reportId, report, (int)reportLength, ReInput.realTime);
    }

    ~HidInputReader()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }
        // The finalizer path skips Stop and tracker unregistration and only sets the flag.
        if (disposing)
        {
            Stop();
            ObjectInstanceTracker.Default.Unregister(_instanceId);
        }
        _disposed = true;
    }
}
