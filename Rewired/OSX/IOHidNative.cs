/*
 * Declares IOKit HID entry points against the framework binary at a fixed path, the callback
 * delegate types and enums passed across that boundary, and a few helpers that read and write
 * device properties as CoreFoundation numbers. Each property helper checks that the handle is a
 * HID device and that the property is a CFNumber before converting it through a short-lived
 * unmanaged buffer. SetDeviceIntegerProperty and GetDeviceIntegerProperty form a pair: one stores
 * a pointer-sized integer on a device under the DeviceQueueRef key and the other reads it back.
 * Both pick 64-bit or 32-bit storage from MacHidDeviceManager.Is64Bit, so a value written in one
 * width must be read in the same width. GetElementCookie uses the same flag to choose between two
 * bindings of one native function.
 */
using System;
using System.Runtime.InteropServices;

using Rewired;

using CFTypeRef = System.IntPtr;
using CFNumberRef = System.IntPtr;
using CFAllocatorRef = System.IntPtr;
using CFRunLoopRef = System.IntPtr;
using CFStringRef = System.IntPtr;
using CFDictionaryRef = System.IntPtr;
using CFSetRef = System.IntPtr;
using CFNumberType = System.UInt32;
using CFStringEncoding = System.UInt32;

using SInt32 = System.Int32;
using SInt64 = System.Int64;
using UInt32 = System.UInt32;
using UInt64 = System.UInt64;
using IOHIDDeviceRef = System.IntPtr;
using IOHIDElementRef = System.IntPtr;
using IOHIDManagerRef = System.IntPtr;
using CFArrayRef = System.IntPtr;
using IOOptionBits = System.UInt32;

using IOHIDValueRef = System.IntPtr;
using IOHIDQueueRef = System.IntPtr;

/// <summary>
/// Holds no state; every member is a constant, an enum, a delegate type, a native import or a
/// static helper, so calls from any thread reach the native functions directly.
/// </summary>
internal static class IOHidNative { 

    /// <summary>
    /// Zero option bits, for use as the options argument of the Create, Open and Close imports when
    /// no flag such as HidOptions.SeizeDevice is wanted.
    /// </summary>
    public const uint DefaultOptions = 0u;
    /// <summary>
    /// Property key under which SetDeviceIntegerProperty stores and GetDeviceIntegerProperty reads
    /// a pointer-sized value on a device; both build their CFString key from this one constant, so
    /// they always agree.
    /// </summary>
    public const string DeviceQueueRef = "DeviceQueueRef";
    /// <summary>
    /// Absolute path to the framework binary, shared by every DllImport below, so the loader
    /// resolves IOKit without a search.
    /// </summary>
    private const string IOKITDLL = "/System/Library/Frameworks/IOKit.framework/IOKit";

    #region Enums and Callback Types

    /// <summary>
    /// HID option bits.
    /// </summary>
    public enum HidOptions : uint {
        /// <summary>
        /// Open the device exclusively.
        /// </summary>
        SeizeDevice = 1u
    }

    /// <summary>
    /// Device removal callback.
    /// </summary>
    /// <param name="context">Context passed to the HID Manager unregistration function.</param>
    /// <param name="result">Completion result for this asynchronous operation.</param>
    /// <param name="sender">The HID manager instance.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RemovalCallback(IntPtr context, Int32 result, IntPtr sender);

    /// <summary>
    /// Device matching callback.
    /// </summary>
    /// <param name="context">Context passed to the HID Manager registration function.</param>
    /// <param name="result">Completion result for this asynchronous operation.</param>
    /// <param name="sender">The HID manager instance.</param>
    /// <param name="device">IOHIDDeviceRef object</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DeviceMatchingCallback(IntPtr context, Int32 result, IntPtr sender, IntPtr device);

    /// <summary>
    /// HID  value callback
    /// </summary>
    /// <param name="context">Context passed to the HID Manager registration function.</param>
    /// <param name="result">Completion result for this asynchronous operation.</param>
    /// <param name="sender">The HID manager instance.</param>
    /// <param name="value">IOHIDValueRef object</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void InputValueCallback(IntPtr context, Int32 result, IntPtr sender, IntPtr value);

    /// <summary>
    /// HID setting multiple values callback
    /// </summary>
    /// <param name="context">Client-defined context specified in IOHIDDeviceSetValueMultipleWithCallback.</param>
    /// <param name="result">Result of the set operation</param>
    /// <param name="sender">The IOHIDDeviceRef for which the set operation was performed.</param>
    /// <param name="multiple">CFDictionaryRef attempted to be set.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void MultipleValueCallback(IntPtr context, Int32 result, IntPtr sender, IntPtr multiple);

    /// <summary>
    /// HID  report callback
    /// </summary>
    /// <param name="context">Context passed to the IOHIDDeviceSetReportWithCallback function.</param>
    /// <param name="result">Completion result for this asynchronous operation.</param>
    /// <param name="sender">The HID device instance.</param>
    /// <param name="type">The report type.</param>
    /// <param name="reportID">The report ID.</param>
    /// <param name="report">The report data.</param>
    /// <param name="reportLength">The length of the report.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void InputReportCallback(IntPtr context, Int32 result, IntPtr sender, HidTypes.ReportKind type, UInt32 reportID, IntPtr report, CFIndex reportLength);

    /// <summary>
    /// On / off state.
    /// </summary>
    public enum OnOffState : uint {
        /// <summary>
        /// These enum values travel to native code as plain integers, so renumbering them changes
        /// what the native side receives.
        /// </summary>
        Off = 0u,
        On = 1u
    }

    /// <summary>
    /// IOHIDElementCollectionType is used to describe the collection grouping of a particular IOHIDElementType.Collection element.
    /// </summary>
    internal enum ElementCollectionType : int {
        /// <summary>
        /// Indicates a physical object such as a finger to measure angles.
        /// </summary>
        Physical = 0,
        /// <summary>
        /// Indicates a related group of data such as a mouse position.
        /// </summary>
        Application = 1,
        /// <summary>
        /// Indicates a group of logically related objects.
        /// </summary>
        Logical = 2,
        /// <summary>
        /// Indicates a report collection.
        /// </summary>
        Report = 3,
        /// <summary>
        /// Indicates a set of named usage values.
        /// </summary>
        NamedArray = 4,
        /// <summary>
        /// Indicates a set of associated usages.
        /// </summary>
        UsageSwitch = 5,
        /// <summary>
        /// Indicates a container which holds mutually exclusive usage values.
        /// </summary>
        UsageModifier = 6
    }

    /// <summary>
    /// Enabled / disabled mode.
    /// </summary>
    public enum ToggleMode : uint {
        /// <summary>
        /// Passed unchanged as a native unsigned integer, like OnOffState.
        /// </summary>
        Disabled = 0u,
        Enabled = 1u
    }

    #endregion

    /// <summary>
    /// Compared with CFGetTypeID in the Try helpers below to confirm that a handle really is an
    /// IOHIDDevice before it is queried.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDDeviceGetTypeID();

    /// <summary>
    /// The service argument is a 32-bit registry port number; the returned device comes from a
    /// Create function, so the caller owns it and must release it with CFRelease.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFTypeRef IOHIDDeviceCreate(CFAllocatorRef allocator, UInt32 service);

    /// <summary>
    /// Returns an IOReturn status where 0 means success; passing HidOptions.SeizeDevice as options
    /// asks for exclusive access.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDDeviceOpen(IOHIDDeviceRef device, UInt32 options);

    /// <summary>
    /// Counterpart of IOHIDDeviceOpen; also returns an IOReturn status that is 0 on success.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDDeviceClose(IOHIDDeviceRef device, UInt32 options);

    /// <summary>
    /// Follows the CoreFoundation Get rule: the result is not owned by the caller and must not be
    /// released, and it is zero when the device has no such property, which the Try helpers test
    /// for.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFTypeRef IOHIDDeviceGetProperty(IOHIDDeviceRef device, CFStringRef key);

    /// <summary>
    /// The bool result reports whether the device accepted the property; the Set helpers below
    /// ignore it.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDDeviceSetProperty(IOHIDDeviceRef device, CFStringRef key, CFTypeRef property);

    /// <summary>
    /// Copy rule: the returned array is owned by the caller and must be released; a zero matching
    /// dictionary matches every element.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFArrayRef IOHIDDeviceCopyMatchingElements(IOHIDDeviceRef device, CFDictionaryRef matching, UInt32 options);

    /// <summary>
    /// Callbacks registered on a device are delivered only while it is scheduled on a run loop that
    /// is running.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDDeviceScheduleWithRunLoop(IOHIDDeviceRef device, CFRunLoopRef runLoop, CFStringRef runLoopMode);

    /// <summary>
    /// Needs the same run loop and mode that were given to IOHIDDeviceScheduleWithRunLoop.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDDeviceUnscheduleFromRunLoop(IOHIDDeviceRef device, CFRunLoopRef runLoop, CFStringRef runLoopMode);

    /// <summary>
    /// The delegate is marshalled as a native function pointer that native code keeps, so the
    /// caller must hold a reference to the delegate for as long as it is registered; otherwise the
    /// garbage collector can reclaim it and the next callback jumps into freed code.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDDeviceRegisterRemovalCallback(IOHIDDeviceRef device, RemovalCallback callback, IntPtr context);

    /// <summary>
    /// Same lifetime rule as the removal callback: keep the delegate reachable while it stays
    /// registered.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDDeviceRegisterInputValueCallback(IOHIDDeviceRef device, InputValueCallback callback, IntPtr context);

    /// <summary>
    /// The report buffer must be unmanaged memory of reportLength bytes that stays valid while the
    /// callback is registered, because native code writes incoming reports into it.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDDeviceRegisterInputReportCallback(
            IOHIDDeviceRef device,    // IOHIDDeviceRef for the HID device
            IntPtr report,                      // Place to set a pointer to a report
            CFIndex reportLength,               // Initially stores the size of 'report'
            InputReportCallback callback,       // The function to call back when report received
            IntPtr context
        );

    /// <summary>
    /// Restricts which elements raise the input value callback to those described by the matching
    /// dictionary.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDDeviceSetInputValueMatching(IOHIDDeviceRef device, CFDictionaryRef matching);

    /// <summary>
    /// Like IOHIDDeviceSetInputValueMatching, but takes an array of matching dictionaries, any of
    /// which may match.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDDeviceSetInputValueMatchingMultiple(IOHIDDeviceRef device, CFArrayRef multiple);

    /// <summary>
    /// Synchronous write of one element value; returns an IOReturn status, 0 on success.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDDeviceSetValue(IOHIDDeviceRef device, IOHIDElementRef element, IOHIDValueRef value);

    /// <summary>
    /// The dictionary maps elements to the values to write in one call.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDDeviceSetValueMultiple(IOHIDDeviceRef device, CFDictionaryRef multiple);

    /// <summary>
    /// Asynchronous form; timeout is in seconds and the callback uses the InputValueCallback
    /// signature, so its delegate must stay reachable until it fires.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDDeviceSetValueWithCallback(IOHIDDeviceRef device, IOHIDElementRef element, IOHIDValueRef value, double timeout, InputValueCallback callback, IntPtr context);

    /// <summary>
    /// Asynchronous multiple-value write; the delegate passed as callback must outlive the
    /// operation.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDDeviceSetValueMultipleWithCallback(IOHIDDeviceRef device, CFDictionaryRef multiple, double timeout, MultipleValueCallback callback, IntPtr context);

    /// <summary>
    /// The value returned through pValue follows the Get rule and is not owned by the caller.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDDeviceGetValue(IOHIDDeviceRef device, IOHIDElementRef element, out IOHIDValueRef pValue);

    /// <summary>
    /// Copy rule: the dictionary returned through pMultiple is owned by the caller and must be
    /// released.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDDeviceCopyValueMultiple(IOHIDDeviceRef device, CFArrayRef elements, out CFDictionaryRef pMultiple);

    /// <summary>
    /// Asynchronous read; timeout is in seconds, and the delegate must be kept alive until the
    /// callback runs.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDDeviceGetValueWithCallback(IOHIDDeviceRef device, IOHIDElementRef element, out IOHIDValueRef pValue, double timeout, InputValueCallback callback, IntPtr context);

    /// <summary>
    /// Asynchronous multi-element read with a caller-owned result dictionary, as in
    /// IOHIDDeviceCopyValueMultiple.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDDeviceCopyValueMultipleWithCallback(IOHIDDeviceRef device, CFArrayRef elements, out CFDictionaryRef pMultiple, double timeout, MultipleValueCallback callback, IntPtr context);

    /// <summary>
    /// report points to reportLength bytes of unmanaged memory holding the outgoing report.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDDeviceSetReport(IOHIDDeviceRef device, HidTypes.ReportKind reportType, CFIndex reportID, IntPtr report, CFIndex reportLength);

    /// <summary>
    /// Asynchronous SetReport; the report buffer and the callback delegate must both stay valid
    /// until completion.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDDeviceSetReportWithCallback(IOHIDDeviceRef device, HidTypes.ReportKind reportType, CFIndex reportID, IntPtr report, CFIndex reportLength, double timeout, InputReportCallback callback, IntPtr context);

    /// <summary>
    /// report points to an unmanaged buffer that receives the report; pReportLength carries the
    /// length back to the caller.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDDeviceGetReport(IOHIDDeviceRef device, HidTypes.ReportKind reportType, CFIndex reportID, IntPtr report, out CFIndex pReportLength);


    /// <summary>
    /// Asynchronous GetReport with the same buffer and delegate lifetime needs as the SetReport
    /// form.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDDeviceGetReportWithCallback(IOHIDDeviceRef device, HidTypes.ReportKind reportType, CFIndex reportID, IntPtr report, out CFIndex pReportLength, double timeout, InputReportCallback callback, IntPtr context);

    /// <summary>
    /// Type ID for checking with CFGetTypeID that a handle is an IOHIDElement.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDElementGetTypeID();

    /// <summary>
    /// Create rule: the new element is owned by the caller.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern IOHIDElementRef IOHIDElementCreateWithDictionary(CFAllocatorRef allocator, CFDictionaryRef dictionary);

    /// <summary>
    /// Get rule: the returned device is not owned by the caller.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern IOHIDDeviceRef IOHIDElementGetDevice(IOHIDElementRef element);

    /// <summary>
    /// Get rule; returns zero for an element with no parent.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern IOHIDElementRef IOHIDElementGetParent(IOHIDElementRef element);

    /// <summary>
    /// Get rule: the children array belongs to the element and must not be released.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFArrayRef IOHIDElementGetChildren(IOHIDElementRef element);

    /// <summary>
    /// Attaches toAttach to element; IOHIDElementDetach reverses it.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDElementAttach(IOHIDElementRef element, IOHIDElementRef toAttach);

    /// <summary>
    /// Removes an attachment made with IOHIDElementAttach.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDElementDetach(IOHIDElementRef element, IOHIDElementRef toDetach);

    /// <summary>
    /// Copy rule: the result is owned by the caller and must be released.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern IOHIDElementRef IOHIDElementCopyAttached(IOHIDElementRef element);

    /// <summary>
    /// First of two private bindings of the same native export, chosen through EntryPoint; this one
    /// reads the return as a pointer-sized value, and GetElementCookie decides which binding to
    /// call.
    /// </summary>
    [DllImport(IOKITDLL, EntryPoint = "IOHIDElementGetCookie", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr IOHIDElementGetCookiePtr(IntPtr element);

    /// <summary>
    /// Second binding of the same export, reading the return as a 32-bit unsigned value.
    /// </summary>
    [DllImport(IOKITDLL, EntryPoint = "IOHIDElementGetCookie", CallingConvention = CallingConvention.Cdecl)]
    static extern UInt32 IOHIDElementGetCookieUInt32(IntPtr element);

    /// <summary>
    /// The returned enum is marshalled by value, so HidTypes.ElementType must match the native
    /// return width.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern HidTypes.ElementType IOHIDElementGetType(IOHIDElementRef element);

    /// <summary>
    /// Meaningful for Collection-type elements; the int-backed enum above receives the raw native
    /// value.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern ElementCollectionType IOHIDElementGetCollectionType(IOHIDElementRef element);

    /// <summary>
    /// Usage page and usage together identify what an element represents.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern UInt32 IOHIDElementGetUsagePage(IOHIDElementRef element);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern UInt32 IOHIDElementGetUsage(IOHIDElementRef element);

    /// <summary>
    /// This and the following bool imports are per-element flags read straight from the element
    /// with no further processing.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementIsVirtual(IOHIDElementRef element);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementIsRelative(IOHIDElementRef element);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementIsWrapping(IOHIDElementRef element);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementIsArray(IOHIDElementRef element);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementIsNonLinear(IOHIDElementRef element);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementHasPreferredState(IOHIDElementRef element);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementHasNullState(IOHIDElementRef element);

    /// <summary>
    /// Get rule; the returned CFString is not owned by the caller.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFStringRef IOHIDElementGetName(IOHIDElementRef element);

    /// <summary>
    /// Report ID, report size and report count describe where the element sits in the device's
    /// reports.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern UInt32 IOHIDElementGetReportID(IOHIDElementRef element);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern UInt32 IOHIDElementGetReportSize(IOHIDElementRef element);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern UInt32 IOHIDElementGetReportCount(IOHIDElementRef element);

    /// <summary>
    /// Unit and unit exponent describe the physical unit of the element's values.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern UInt32 IOHIDElementGetUnit(IOHIDElementRef element);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern UInt32 IOHIDElementGetUnitExponent(IOHIDElementRef element);

    /// <summary>
    /// The logical range is the span of raw values the element reports; the physical range that
    /// follows gives the same span in physical units.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDElementGetLogicalMin(IOHIDElementRef element);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDElementGetLogicalMax(IOHIDElementRef element);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDElementGetPhysicalMin(IOHIDElementRef element);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDElementGetPhysicalMax(IOHIDElementRef element);

    /// <summary>
    /// Get rule, like IOHIDDeviceGetProperty; zero when the key is absent.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFTypeRef IOHIDElementGetProperty(IOHIDElementRef element, CFStringRef key);

    /// <summary>
    /// Stores a property on the element object; the bool result reports success.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementSetProperty(IOHIDElementRef element, CFStringRef key, CFTypeRef property);

    /// <summary>
    /// Type ID for checking that a handle is an IOHIDManager.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDManagerGetTypeID();

    /// <summary>
    /// Create rule: the manager is owned by the caller.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern IOHIDManagerRef IOHIDManagerCreate(CFAllocatorRef allocator, UInt32 options);

    /// <summary>
    /// A zero matching dictionary makes the manager match every HID device.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDManagerSetDeviceMatching(IOHIDManagerRef manager, CFDictionaryRef matching);

    /// <summary>
    /// Takes an array of matching dictionaries; a device matching any of them is included.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDManagerSetDeviceMatchingMultiple(IOHIDManagerRef manager, CFArrayRef multiple);

    /// <summary>
    /// Unlike the device registration imports, callback is a raw function pointer, for example from
    /// Marshal.GetFunctionPointerForDelegate, and the caller must keep the source delegate
    /// reachable while it is registered.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDManagerRegisterDeviceMatchingCallback(IOHIDManagerRef manager, IntPtr callback, IntPtr context);

    /// <summary>
    /// Same raw function pointer convention and delegate lifetime rule as the matching callback.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDManagerRegisterDeviceRemovalCallback(IOHIDManagerRef maanger, IntPtr callback, IntPtr context);

    /// <summary>
    /// Matching and removal callbacks fire only while the manager is scheduled on a running run
    /// loop.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDManagerScheduleWithRunLoop(IOHIDManagerRef manager, CFRunLoopRef runLoop, CFStringRef runLoopMode);

    /// <summary>
    /// Needs the run loop and mode used when scheduling.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDManagerUnscheduleFromRunLoop(IOHIDManagerRef manager, CFRunLoopRef runLoop, CFStringRef runLoopMode);

    /// <summary>
    /// Returns an IOReturn status, 0 on success.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDManagerOpen(IOHIDManagerRef manager, UInt32 options);

    /// <summary>
    /// Returns an IOReturn status, 0 on success.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern Int32 IOHIDManagerClose(IOHIDManagerRef manager, UInt32 options);

    /// <summary>
    /// Copy rule: the set is owned by the caller and must be released; it may be zero when nothing
    /// matches.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFSetRef IOHIDManagerCopyDevices(IOHIDManagerRef manager);

    /// <summary>
    /// Type ID for checking that a handle is an IOHIDQueue.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDQueueGetTypeID();

    /// <summary>
    /// depth is the number of values the queue can hold; the queue is owned by the caller.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern IOHIDQueueRef IOHIDQueueCreate(CFAllocatorRef allocator, IOHIDDeviceRef device, CFIndex depth, UInt32 options);

    /// <summary>
    /// callback is a raw function pointer, so the delegate behind it must stay reachable while
    /// registered.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDQueueRegisterValueAvailableCallback(IOHIDQueueRef queue, IntPtr callback, IntPtr context);

    /// <summary>
    /// The queue delivers values only between IOHIDQueueStart and IOHIDQueueStop, and only for
    /// elements added with IOHIDQueueAddElement.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDQueueStart(IOHIDQueueRef queue);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDQueueStop(IOHIDQueueRef queue);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDQueueScheduleWithRunLoop(IOHIDQueueRef queue, CFRunLoopRef runLoop, CFStringRef runLoopMode);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDQueueUnscheduleFromRunLoop(IOHIDQueueRef queue, CFRunLoopRef runLoop, CFStringRef runLoopMode);

    /// <summary>
    /// Copy rule: each returned value is owned by the caller; the result is zero when the queue is
    /// empty.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern IOHIDValueRef IOHIDQueueCopyNextValue(IOHIDQueueRef queue);

    /// <summary>
    /// Waits up to timeout seconds for a value before returning zero.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern IOHIDValueRef IOHIDQueueCopyNextValueWithTimeout(IOHIDQueueRef queue, double timeout);

    /// <summary>
    /// Only elements added here produce values in the queue.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDQueueAddElement(IOHIDQueueRef queue, IOHIDElementRef element);

    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDQueueRemoveElement(IOHIDQueueRef queue, IOHIDElementRef element);

    /// <summary>
    /// Gives the value as an integer; IOHIDValueGetLength and IOHIDValueGetBytePtr give its raw
    /// bytes.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDValueGetIntegerValue(IOHIDValueRef value);

    /// <summary>
    /// Get rule: the element is not owned by the caller.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern IOHIDElementRef IOHIDValueGetElement(IOHIDValueRef value);

    /// <summary>
    /// Length in bytes of the data that IOHIDValueGetBytePtr points to.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDValueGetLength(IOHIDValueRef value);

    /// <summary>
    /// The pointer is only valid while the value object is alive.
    /// </summary>
    [DllImport(IOKITDLL, CallingConvention = CallingConvention.Cdecl)]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDValueGetBytePtr(IOHIDValueRef value);

    // IOHIDDevice.h

    public static bool TryGetDeviceUInt32Property(IntPtr device, IntPtr key, out uint value) {
        // Reads a device property as a 32-bit number; every early exit returns false with value
        // left at 0, otherwise the result of CFNumberGetValue is returned.
        var result = false;
        value = 0;
        if(device == IntPtr.Zero) return false;
        // Guards against calling device functions on a handle of another CoreFoundation type.
        if((int)IOHIDDeviceGetTypeID() != (int)CoreFoundationNative.CFGetTypeID(device)) return false;
        IntPtr number = IOHIDDeviceGetProperty(device, key);
        // Zero means the device has no property under this key.
        if(number == IntPtr.Zero) return false;
        // A property that exists but is not a CFNumber, for example a string, is rejected rather
        // than converted.
        if((int)CoreFoundationNative.CFNumberGetTypeID() != (int)CoreFoundationNative.CFGetTypeID(number)) return false;

        // CFNumberGetValue writes through a pointer, so a 4-byte unmanaged buffer receives the
        // SInt32.
        IntPtr pNum = Marshal.AllocHGlobal(4);
        // The result says whether CFNumberGetValue reported success; the buffer is read either
        // way. For example, a stored SInt32 of -1 comes back through the uint cast as 4294967295.
        result = CoreFoundationNative.CFNumberGetValue(number, CoreFoundationNative.kCFNumberSInt32Type, pNum);
        value = (uint)Marshal.ReadInt32(pNum);
        // Freed right after reading, since nothing keeps the buffer pointer.
        Marshal.FreeHGlobal(pNum);
        return result;
    }

    /// <summary>
    /// 64-bit counterpart of TryGetDeviceUInt32Property; it checks the type and property the same
    /// way but folds the property checks into one condition, so a missing or non-number property
    /// simply leaves result false and value 0.
    /// </summary>
    public static bool TryGetDeviceInt64Property(IntPtr device, IntPtr key, out long value) {
        var result = false;
        value = 0;
        if(device == IntPtr.Zero) return false;
        if((int)IOHIDDeviceGetTypeID() != (int)CoreFoundationNative.CFGetTypeID(device)) return false;
        IntPtr number = IOHIDDeviceGetProperty(device, key);
        if(number != IntPtr.Zero && (int)CoreFoundationNative.CFNumberGetTypeID() == (int)CoreFoundationNative.CFGetTypeID(number)) {
            // An 8-byte buffer receives the SInt64 conversion.
            IntPtr pNum = Marshal.AllocHGlobal(8);
            result = CoreFoundationNative.CFNumberGetValue(number, CoreFoundationNative.kCFNumberSInt64Type, pNum);
            value = Marshal.ReadInt64(pNum);
            Marshal.FreeHGlobal(pNum);
        }
        return result;
    }

    /// <summary>
    /// Wraps value in a new SInt32 CFNumber and sets it on the device. The bits are kept as they
    /// are, so 4294967295 is stored as -1 and TryGetDeviceUInt32Property returns it as 4294967295
    /// again.
    /// </summary>
    public static void SetDeviceUInt32Property(IntPtr device, IntPtr key, uint value) {
        IntPtr number;
        IntPtr valPtr = Marshal.AllocHGlobal(4);
        // BitConverter uses the machine's byte order, which matches how CFNumberCreate reads the
        // integer from native memory.
        Marshal.Copy(BitConverter.GetBytes(value), 0, valPtr, 4);
        number = CoreFoundationNative.CFNumberCreate(CoreFoundationNative.kCFAllocatorDefault, CoreFoundationNative.kCFNumberSInt32Type, valPtr);
        // CFNumberCreate has already read the value, so the buffer can be freed before the number
        // is used.
        Marshal.FreeHGlobal(valPtr);

        // A failed CFNumberCreate returns zero, and the property is then left unchanged with no
        // error reported.
        if(number != IntPtr.Zero) {
            IOHIDDeviceSetProperty(device, key, number);
            // The number came from a Create function and is owned here, so it is released once it
            // has been handed to the device.
            CoreFoundationNative.CFRelease(number);
        }
    }

    /// <summary>
    /// 64-bit counterpart of SetDeviceUInt32Property: an 8-byte buffer and an SInt64 CFNumber, with
    /// the same release sequence.
    /// </summary>
    public static void SetDeviceInt64Property(IntPtr device, IntPtr key, long value) {
        IntPtr number;
        IntPtr valPtr = Marshal.AllocHGlobal(8);
        Marshal.Copy(BitConverter.GetBytes(value), 0, valPtr, 8);
        number = CoreFoundationNative.CFNumberCreate(CoreFoundationNative.kCFAllocatorDefault, CoreFoundationNative.kCFNumberSInt64Type, valPtr);
        Marshal.FreeHGlobal(valPtr);

        if(number != IntPtr.Zero) {
            IOHIDDeviceSetProperty(device, key, number);
            CoreFoundationNative.CFRelease(number);
        }
    }

    /// <summary>
    /// Stores a pointer-sized integer on the device under the DeviceQueueRef key, as SInt64 when
    /// Is64Bit is true and as SInt32 otherwise. On the 32-bit path, value 0x7FFF1234 becomes Int32
    /// 2147422772 and then uint with the same bits, so GetDeviceIntegerProperty restores it
    /// exactly.
    /// </summary>
    public static void SetDeviceIntegerProperty(IntPtr device, IntPtr value) {
        // A fresh CFString key is made for each call and disposed before returning.
        var key = new CfString(DeviceQueueRef);

        if(MacHidDeviceManager.Is64Bit) {
            SetDeviceInt64Property(device, key.reference, (long)value);
        } else {
            SetDeviceUInt32Property(device, key.reference, (uint)(Int32)value);
        }
        // Keeps the wrapper reachable until the native calls that used key.reference have
        // finished, so it cannot be collected while its string is in use.
        GC.KeepAlive(key);
        key.Dispose(); key = null;
    }

    // IOHIDElement.h

    public static ElementCookie GetElementCookie(IntPtr element) {
        // Reads the element cookie through one of the two bindings of IOHIDElementGetCookie,
        // chosen by Is64Bit, and wraps the result in an ElementCookie.
        if(MacHidDeviceManager.Is64Bit){
            return new ElementCookie(IOHIDElementGetCookieUInt32(element));
        } else {
            return new ElementCookie(IOHIDElementGetCookiePtr(element));
        }
    }

    /// <summary>
    /// Reads back the value stored by SetDeviceIntegerProperty using the same width rule. The
    /// helpers' success flags are ignored, so a missing property, a failed conversion and a stored
    /// zero all return IntPtr.Zero.
    /// </summary>
    public static IntPtr GetDeviceIntegerProperty(IntPtr device) {
        long result = 0;
        var key = new CfString(DeviceQueueRef);
        if(MacHidDeviceManager.Is64Bit){
            // On failure the out parameter is 0, so result stays 0.
            TryGetDeviceInt64Property(device, key.reference, out result);
        } else {
            UInt32 value;
            TryGetDeviceUInt32Property(device, key.reference, out value);
            // The uint is reinterpreted as Int32 and sign-extended into the long. For example,
            // stored bits 0x80000000 give -2147483648.
            result = (Int32)value;
        }
        // As in SetDeviceIntegerProperty, the key wrapper must outlive the native property read.
        GC.KeepAlive(key);
        key.Dispose(); key = null;
        // The 32-bit branch produces a value within Int32 range, which new IntPtr(long) accepts
        // whatever the process width.
        return new IntPtr(result);
    }
}
