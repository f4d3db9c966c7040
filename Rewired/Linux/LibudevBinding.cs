/*
 * Binds libudev's C functions to managed delegates, once for each of three library file names.
 * Each name comes from a sealed class through the static abstract ILibudevLibrary.Name. Each such
 * class closes LibudevBinding<T>, so the library handle and every delegate field are static state
 * of that closed type, all set up by one type initializer. The non-generic LibudevBinding holds
 * the delegate types that describe the native signatures, and the generic class loads the library,
 * looks up each symbol and wraps it. Callers use the static fields, such as
 * PrimaryBinding.udev_new, and loading happens no later than the first such access.
 */
using System;
using System.Runtime.InteropServices;

// The three libudev libraries LibudevLoader probes, each bound once through LibudevBinding<T>.
internal sealed class PrimaryBinding : LibudevBinding<PrimaryBinding>, ILibudevLibrary { public static string Name => "libudev.so.1"; }
/// <summary>
/// Each binding is a separate closed generic type with its own Library and delegates, so a name
/// that fails to load leaves the other bindings untouched.
/// </summary>
internal sealed class SecondaryBinding : LibudevBinding<SecondaryBinding>, ILibudevLibrary { public static string Name => "libudev.so.0"; }
internal sealed class TertiaryBinding : LibudevBinding<TertiaryBinding>, ILibudevLibrary { public static string Name => "libudev.so"; }

internal interface ILibudevLibrary {
    /// <summary>
    /// Being static abstract, Name can be read from the type argument alone with no instance;
    /// LibudevBinding&lt;T&gt; passes it straight to NativeLibrary.Load.
    /// </summary>
    static abstract string Name { get; }
}

/// <summary>
/// The shapes of the libudev calls, named by result and arguments (H a handle, S a UTF-8 string).
/// </summary>
internal abstract class LibudevBinding {
    public delegate IntPtr Ptr();
    public delegate IntPtr PtrH(IntPtr handle);
    /// <summary>
    /// LPUTF8Str makes the marshaller copy each string argument into a null-terminated UTF-8 buffer
    /// for the call, and the buffer is released once the call returns.
    /// </summary>
    public delegate IntPtr PtrHS(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    public delegate IntPtr PtrHSS(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);
    public delegate IntPtr PtrHCharPtr(IntPtr handle, char type, IntPtr number);
    public delegate int IntH(IntPtr handle);
    public delegate int IntHInt(IntPtr handle, int value);
    public delegate int IntHPtr(IntPtr handle, IntPtr other);
    public delegate int IntHPtrPtr(IntPtr handle, IntPtr source, IntPtr target);
    public delegate int IntHS(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    public delegate int IntHSS(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);
    public delegate int IntSPtrPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string message, IntPtr handle, IntPtr data);
    /// <summary>
    /// A string result comes back as a NativeUtf8String, which only holds the returned pointer and
    /// decodes it when converted to string. A null pointer gives an empty string, so convert it
    /// while the owning handle is still alive.
    /// </summary>
    public delegate NativeUtf8String StrH(IntPtr handle);
    public delegate NativeUtf8String StrHS(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    /// <summary>
    /// The void shapes back the unref-style calls such as udev_unref and udev_device_unref, which
    /// release a handle and return nothing.
    /// </summary>
    public delegate void VoidH(IntPtr handle);
    public delegate void VoidHInt(IntPtr handle, int value);
    public delegate void VoidHPtr(IntPtr handle, IntPtr target);
}

/// <summary>
/// Binds LibudevLoader's calls to the library T names. String arguments are passed as UTF-8. A missing library
/// throws on the first call, which is how LibudevLoader's probe moves on to the next binding; a call the
/// library lacks throws when it is made.
/// </summary>
internal abstract class LibudevBinding<T> : LibudevBinding where T : ILibudevLibrary {
    /// <summary>
    /// Static field initializers run in textual order, so Library is loaded before any Bind call
    /// below reads it. If a Bind field were moved above this line, it would look its symbol up in a
    /// zero handle. A failed Load surfaces as a TypeInitializationException, and every later access
    /// to this closed type throws again.
    /// </summary>
    private static readonly IntPtr Library = NativeLibrary.Load(T.Name);

    /// <summary>
    /// With TryGetExport, a missing symbol leaves only its field null instead of failing the whole
    /// type, and invoking that field throws NullReferenceException. The type argument D fixes the
    /// native signature, and nothing checks it against the real export.
    /// </summary>
    private static D Bind<D>(string symbol) where D : Delegate {
        return NativeLibrary.TryGetExport(Library, symbol, out IntPtr address) ? Marshal.GetDelegateForFunctionPointer<D>(address) : null;
    }

    // Called by the part
    public static readonly VoidH udev_unref = Bind<VoidH>("udev_unref");
    /// <summary>
    /// The handle from udev_new is the first argument of the enumerate and monitor constructors.
    /// udev_unref above releases it.
    /// </summary>
    public static readonly Ptr udev_new = Bind<Ptr>("udev_new");
    public static readonly VoidH udev_enumerate_unref = Bind<VoidH>("udev_enumerate_unref");
    public static readonly PtrH udev_enumerate_new = Bind<PtrH>("udev_enumerate_new");
    public static readonly IntHS udev_enumerate_add_match_subsystem = Bind<IntHS>("udev_enumerate_add_match_subsystem");
    public static readonly IntHS udev_enumerate_add_match_sysname = Bind<IntHS>("udev_enumerate_add_match_sysname");
    /// <summary>
    /// scan_devices applies the match filters added before it, so the add_match calls must come
    /// first. get_list_entry then returns the first result entry, or zero when nothing matched.
    /// </summary>
    public static readonly IntH udev_enumerate_scan_devices = Bind<IntH>("udev_enumerate_scan_devices");
    public static readonly PtrH udev_enumerate_get_list_entry = Bind<PtrH>("udev_enumerate_get_list_entry");
    public static readonly VoidH udev_device_unref = Bind<VoidH>("udev_device_unref");
    /// <summary>
    /// Returns a device reference that udev_device_unref must release. The parent from get_parent
    /// belongs to that child device.
    /// </summary>
    public static readonly PtrHS udev_device_new_from_syspath = Bind<PtrHS>("udev_device_new_from_syspath");
    public static readonly PtrH udev_device_get_parent = Bind<PtrH>("udev_device_get_parent");
    public static readonly StrH udev_device_get_subsystem = Bind<StrH>("udev_device_get_subsystem");
    public static readonly StrH udev_device_get_devtype = Bind<StrH>("udev_device_get_devtype");
    public static readonly StrH udev_device_get_syspath = Bind<StrH>("udev_device_get_syspath");
    public static readonly StrH udev_device_get_sysname = Bind<StrH>("udev_device_get_sysname");
    public static readonly StrH udev_device_get_sysnum = Bind<StrH>("udev_device_get_sysnum");
    public static readonly StrH udev_device_get_devnode = Bind<StrH>("udev_device_get_devnode");
    public static readonly IntH udev_device_get_is_initialized = Bind<IntH>("udev_device_get_is_initialized");
    public static readonly PtrH udev_device_get_devlinks_list_entry = Bind<PtrH>("udev_device_get_devlinks_list_entry");
    public static readonly PtrH udev_device_get_properties_list_entry = Bind<PtrH>("udev_device_get_properties_list_entry");
    public static readonly PtrH udev_device_get_tags_list_entry = Bind<PtrH>("udev_device_get_tags_list_entry");
    /// <summary>
    /// The key is passed as a UTF-8 argument. An absent key yields a null pointer, which
    /// NativeUtf8String turns into an empty string.
    /// </summary>
    public static readonly StrHS udev_device_get_property_value = Bind<StrHS>("udev_device_get_property_value");
    public static readonly StrH udev_device_get_action = Bind<StrH>("udev_device_get_action");
    public static readonly StrHS udev_device_get_sysattr_value = Bind<StrHS>("udev_device_get_sysattr_value");
    public static readonly PtrH udev_device_get_sysattr_list_entry = Bind<PtrH>("udev_device_get_sysattr_list_entry");
    /// <summary>
    /// Lists are walked by calling get_next on the current entry until it returns zero, reading the
    /// name and value of each entry along the way.
    /// </summary>
    public static readonly PtrH udev_list_entry_get_next = Bind<PtrH>("udev_list_entry_get_next");
    public static readonly StrH udev_list_entry_get_name = Bind<StrH>("udev_list_entry_get_name");
    public static readonly StrH udev_list_entry_get_value = Bind<StrH>("udev_list_entry_get_value");
    /// <summary>
    /// The second argument names the netlink event source, for example "udev". Subsystem filters
    /// are added to the monitor before enable_receiving is called.
    /// </summary>
    public static readonly PtrHS udev_monitor_new_from_netlink = Bind<PtrHS>("udev_monitor_new_from_netlink");
    public static readonly IntH udev_monitor_enable_receiving = Bind<IntH>("udev_monitor_enable_receiving");
    /// <summary>
    /// The descriptor can be added to an fd_set for LinuxEventReader.Select. Once it reports
    /// readable, receive_device returns the next device, whose action string tells what happened to
    /// it.
    /// </summary>
    public static readonly IntH udev_monitor_get_fd = Bind<IntH>("udev_monitor_get_fd");
    public static readonly PtrH udev_monitor_receive_device = Bind<PtrH>("udev_monitor_receive_device");
    public static readonly IntHSS udev_monitor_filter_add_match_subsystem_devtype = Bind<IntHSS>("udev_monitor_filter_add_match_subsystem_devtype");

    // Forwarded by LibudevLoader but not called by the part; each is bound to the libudev call of the same shape
    public static readonly PtrH ResolveSymbol = Bind<PtrH>("udev_ref");
    public static readonly IntH GetStatusCode = Bind<IntH>("udev_get_log_priority");
    public static readonly VoidHInt SetStatusCode = Bind<VoidHInt>("udev_set_log_priority");
    public static readonly StrH GetListEntry = Bind<StrH>("udev_device_get_devpath");
    public static readonly StrH GetDeviceEntry = Bind<StrH>("udev_device_get_driver");
    public static readonly StrH GetDeviceSummary = Bind<StrH>("udev_device_get_devpath");
    public static readonly PtrH GetRawHandle = Bind<PtrH>("udev_get_userdata");
    public static readonly VoidHPtr SetHandleTarget = Bind<VoidHPtr>("udev_set_userdata");
    public static readonly PtrH GetNextDevice = Bind<PtrH>("udev_device_ref");
    public static readonly PtrH GetParentDevice = Bind<PtrH>("udev_device_get_udev");
    public static readonly IntHS GetDeviceProperty = Bind<IntHS>("udev_enumerate_add_nomatch_subsystem");
    public static readonly IntHSS SetDeviceAttribute = Bind<IntHSS>("udev_device_set_sysattr_value");
    public static readonly IntHSS MatchDeviceAttribute = Bind<IntHSS>("udev_enumerate_add_match_sysattr");
    public static readonly IntHSS AddDeviceFilter = Bind<IntHSS>("udev_enumerate_add_match_property");
    public static readonly IntHS RemoveDeviceFilter = Bind<IntHS>("udev_enumerate_add_match_tag");
    public static readonly IntHPtr CompareDeviceHandles = Bind<IntHPtr>("udev_enumerate_add_match_parent");
    public static readonly IntH GetDeviceFlags = Bind<IntH>("udev_queue_get_udev_is_active");
    public static readonly IntHS ApplyDeviceFilter = Bind<IntHS>("udev_enumerate_add_syspath");
    public static readonly IntH GetDeviceMinor = Bind<IntH>("udev_queue_get_queue_is_empty");
    public static readonly PtrH GetDeviceSubsystem = Bind<PtrH>("udev_device_new_from_environment");
    public static readonly PtrH GetDeviceList = Bind<PtrH>("udev_device_get_current_tags_list_entry");
    public static readonly PtrHCharPtr LookupDeviceChar = Bind<PtrHCharPtr>("udev_device_new_from_devnum");
    public static readonly PtrHSS OpenMonitorFilter = Bind<PtrHSS>("udev_device_new_from_subsystem_sysname");
    public static readonly PtrH GetMonitorHandle = Bind<PtrH>("udev_monitor_ref");
    public static readonly StrH GetEntryTarget = Bind<StrH>("udev_list_entry_get_value");
    public static readonly StrH GetEntryDetail = Bind<StrH>("udev_device_get_driver");
    public static readonly PtrH GetEntryPointer = Bind<PtrH>("udev_monitor_get_udev");
    public static readonly PtrH GetEntryPrevious = Bind<PtrH>("udev_enumerate_ref");
    public static readonly PtrH GetEntryParent = Bind<PtrH>("udev_enumerate_get_udev");
    public static readonly IntH GetEntryIndex = Bind<IntH>("udev_enumerate_scan_subsystems");
    public static readonly PtrHS FindEntryHandle = Bind<PtrHS>("udev_list_entry_get_by_name");
    public static readonly PtrH GetEntryLinkHandle = Bind<PtrH>("udev_monitor_unref");
    public static readonly VoidH ReleaseEntry = Bind<VoidH>("udev_queue_unref");
    public static readonly PtrH GetEntryTag = Bind<PtrH>("udev_queue_new");
    public static readonly PtrHS LookupEntryByName = Bind<PtrHS>("udev_device_new_from_device_id");
    public static readonly IntHInt SetEntryState = Bind<IntHInt>("udev_monitor_set_receive_buffer_size");
    public static readonly IntHS TestEntry = Bind<IntHS>("udev_monitor_filter_add_match_tag");
    public static readonly IntH GetEntryLength = Bind<IntH>("udev_monitor_filter_update");
    public static readonly IntH GetEntryError = Bind<IntH>("udev_monitor_filter_remove");
    public static readonly PtrH GetEntryContext = Bind<PtrH>("udev_queue_ref");
    public static readonly VoidH ResetEntry = Bind<VoidH>("udev_queue_flush");
    public static readonly PtrH GetEntryRoot = Bind<PtrH>("udev_queue_get_udev");
    public static readonly PtrH GetEntryBase = Bind<PtrH>("udev_queue_get_queued_list_entry");
    public static readonly IntH GetEntryPriority = Bind<IntH>("udev_queue_get_fd");
    public static readonly IntH GetEntryRank = Bind<IntH>("udev_queue_flush");
    public static readonly IntHPtr CompareEntries = Bind<IntHPtr>("udev_enumerate_add_match_parent");
    public static readonly IntHPtrPtr CopyEntry = Bind<IntHPtrPtr>("udev_util_encode_string");
    public static readonly PtrH GetEntryTargetHandle = Bind<PtrH>("udev_hwdb_new");
    public static readonly PtrH GetEntryFilter = Bind<PtrH>("udev_hwdb_ref");
    public static readonly PtrH GetEntryMonitor = Bind<PtrH>("udev_hwdb_unref");
    public static readonly IntSPtrPtr SendEntryMessage = Bind<IntSPtrPtr>("udev_util_encode_string");
}
