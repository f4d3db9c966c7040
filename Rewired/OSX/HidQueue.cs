/*
 * Wraps an IOKit HID queue bound to one device and delivers its input values to managed code. The
 * constructor registers the instance with ObjectInstanceTracker, and the returned id is passed as
 * the native callback context so the static OnValueAvailable can find the instance and call its
 * handler. Callers add elements, set a handler and schedule on a run loop, then read values with
 * TryGetNextValue. An explicit Dispose unschedules, releases the native queue and unregisters the
 * id; the finalizer path releases nothing native.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Rewired;
using Rewired.Utils;
using Rewired.Utils.Attributes;
using Rewired.Utils.Classes.Utility;

internal sealed class HidQueue : IDisposable {
    private IntPtr queueRef; // (IOHIDQueueRef)
    private IntPtr runLoop; // the registered runloop
    private bool isScheduled;
    private Action<HidQueue> valueAvailableHandler;
    /// <summary>
    /// Key into ObjectInstanceTracker, passed to native code as the callback context.
    /// </summary>
    private readonly uint instanceId;

    private HidQueue.ValueAvailableCallback callbackDelegate; // store a ref to prevent the gc collecting it before we're done with it
    private bool disposed; // has been disposed?

    // constructor -------------------------------------

    private HidQueue(IntPtr hidDeviceRef, uint size) {
        // Registration comes first; the catch below calls Dispose, which unregisters this id.
        instanceId = ObjectInstanceTracker.Default.Register(this);

        try {
            if(hidDeviceRef == IntPtr.Zero) throw new ArgumentNullException("hidDeviceRef");

            queueRef = IOHidNative.IOHIDQueueCreate(CoreFoundationNative.kCFAllocatorDefault, hidDeviceRef, (int)size, 0u);
            if(queueRef != IntPtr.Zero) IOHidNative.IOHIDDeviceSetInputValueMatchingMultiple(hidDeviceRef, queueRef);
        } catch {
            // On failure this logs, tears down whatever was created and rethrows; Create catches
            // the exception and returns null.
            Logger.LogWarning("Error creating HID queue!");
            Dispose();
            throw;
        }
    }

    // public ----------------------------------

    public bool IsRunning { get { return isScheduled; } } // is the queue currently scheduled on a run loop

    // add an element to the event queue that will be enqueued
    public void AddElement(HidElement element) { 
        // Null elements and elements without a native ref are ignored, and native errors are
        // swallowed.
        if(element == null) return;
        if(element.ElementRef == IntPtr.Zero) return;
        try {
            IOHidNative.IOHIDQueueAddElement(queueRef, element.ElementRef);
        } catch {
        }
    }

    public void AddElements(List<HidElement> elements) {
        AddElements(elements, false);
    }

    public void AddElements(List<HidElement> elements, bool includeChildren) {
        // add the elements to the event queue that will be enqueued
        if(elements == null) return;
        for(int i = 0; i < elements.Count; i++) {
            HidElement elementRef = elements[i];
            AddElement(elementRef);
            // Children go through the one-argument overload, so only one level below each listed
            // element is included.
            if(includeChildren) AddElements(elementRef.Children);
        }
    }

    public void SetValueAvailableHandler(Action<HidQueue> handler) {
        valueAvailableHandler = handler;
    }

    public void ScheduleOnCurrentRunLoop() {
        // use the current runloop
        try {
            ScheduleOnRunLoop(CoreFoundationNative.CFRunLoopGetCurrent());
        } catch {
        }
    }

    public void ScheduleOnRunLoop(IntPtr runLoop) {
        // schedule the queue on the supplied runloop

        if(isScheduled) return;

        try {

            // The run loop stays retained while the queue is scheduled; Unschedule releases it.
            this.runLoop = CoreFoundationNative.CFRetain(runLoop);

        } catch {
            return;
        }

        // Created once and kept in a field, so the function pointer given to native code stays
        // valid across reschedules.
        if(callbackDelegate == null) callbackDelegate = OnValueAvailable;

        // Order is register callback, schedule, start; isScheduled is set only if all three
        // succeed, otherwise the retained run loop is released.
        try {

            // register the value callback
            IOHidNative.IOHIDQueueRegisterValueAvailableCallback(queueRef, Marshal.GetFunctionPointerForDelegate(callbackDelegate), new IntPtr((int)instanceId));

            // schedule
            IOHidNative.IOHIDQueueScheduleWithRunLoop(queueRef, this.runLoop, CoreFoundationNative.kCFRunLoopDefaultMode);

            // start
            IOHidNative.IOHIDQueueStart(queueRef);

        } catch {
            if(this.runLoop != IntPtr.Zero) CoreFoundationNative.CFRelease(this.runLoop);
            return;
        }

        isScheduled = true;
    }

    public void Unschedule() {
        // unschedule the queue from the runloop

        if(!isScheduled) return;
        try {
            // Reverses scheduling: detach from the run loop, stop delivery, then drop the retain
            // taken in ScheduleOnRunLoop.
            IOHidNative.IOHIDQueueUnscheduleFromRunLoop(queueRef, runLoop, CoreFoundationNative.kCFRunLoopDefaultMode);
            IOHidNative.IOHIDQueueStop(queueRef);
            CoreFoundationNative.CFRelease(runLoop);
        } catch {
        }

        // Cleared even if the native calls threw, so a later ScheduleOnRunLoop is not blocked by
        // the isScheduled check.
        runLoop = IntPtr.Zero;
        isScheduled = false;
    }

    public bool TryGetNextValue(ref HidElementValue value) {
        IntPtr valueRef;
        try {

            // A zero timeout makes this a non-blocking poll; a zero result means no value is
            // waiting.
            valueRef = IOHidNative.IOHIDQueueCopyNextValueWithTimeout(queueRef, 0.0);

        } catch {
            return false;
        }

        if(valueRef == IntPtr.Zero) return false;
        // The copied native value is handed to the caller's HidElementValue.
        value.Attach(valueRef);

        return true;
    }

    // static  -------------------------------------------

    // a monopinvokecallback is required for calling back from native code on some platforms/runtimes
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ValueAvailableCallback(IntPtr context, int result, IntPtr sender);

    [MonoPInvokeCallback(typeof(ValueAvailableCallback))]
    private static void OnValueAvailable(IntPtr context, int result, IntPtr sender) {
        HidQueue queue;
        // An id that is no longer registered, for example after Dispose, makes the callback do
        // nothing.
        if(ObjectInstanceTracker.Default.TryGetInstance((uint)context.ToInt32(), out queue)) queue.valueAvailableHandler(queue);
    }

    // dispose -------------------------------------------

    ~HidQueue() { Dispose(false); }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing) {
        if(disposed) return;
        // Only an explicit Dispose touches native state and the tracker; a finalizer run just
        // marks the object disposed.
        if(disposing) {

            // unschedule
            Unschedule();

            // release native object
            if(queueRef != IntPtr.Zero) CoreFoundationNative.CFRelease(queueRef);
            queueRef = IntPtr.Zero;

            ObjectInstanceTracker.Default.Unregister(instanceId);

        }

        disposed = true;
    }

    public static HidQueue Create(IntPtr hidDeviceRef, uint size) {
        // Returns null instead of throwing, both for a zero device ref and for any constructor
        // failure.
        if(hidDeviceRef == IntPtr.Zero) return null;
        try {
            return new HidQueue(hidDeviceRef, size);
        } catch {
        }
        return null;
    }
}
