using System;
using System.Runtime.InteropServices;

/// <summary>
/// Binds LibudevLoader's calls to libudev.so.0. String arguments are passed as UTF-8. A missing library
/// throws on the first call, which is how LibudevLoader's probe moves on to the next binding.
/// </summary>
internal static class SecondaryBinding {
    private const string LibraryName = "libudev.so.0";

    // Called by the part
    [DllImport(LibraryName, EntryPoint = "udev_unref")] public static extern void CloseLibrary(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_new")] public static extern IntPtr OpenLibrary();
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_unref")] public static extern void ReleaseDevice(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_new")] public static extern IntPtr GetDeviceNode(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_add_match_subsystem")] public static extern int ApplyDeviceProperty(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_add_match_sysname")] public static extern int EnableDeviceFilter(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_scan_devices")] public static extern int GetDeviceNumber(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_get_list_entry")] public static extern IntPtr GetDeviceDriver(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_unref")] public static extern void FreeDeviceHandle(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_new_from_syspath")] public static extern IntPtr OpenDeviceByName(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_parent")] public static extern IntPtr GetNextListEntry(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_subsystem")] public static extern NativeUtf8String GetEntryName(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_devtype")] public static extern NativeUtf8String GetEntryValue(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_syspath")] public static extern NativeUtf8String GetEntryLink(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_sysname")] public static extern NativeUtf8String GetParentEntry(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_sysnum")] public static extern NativeUtf8String GetChildEntry(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_devnode")] public static extern NativeUtf8String GetSiblingEntry(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_is_initialized")] public static extern int GetEntryFlags(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_devlinks_list_entry")] public static extern IntPtr GetEntryHandle(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_properties_list_entry")] public static extern IntPtr GetFirstEntry(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_tags_list_entry")] public static extern IntPtr GetLastEntry(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_property_value")] public static extern NativeUtf8String FindEntryByKey(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_action")] public static extern NativeUtf8String GetEntryData(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_sysattr_value")] public static extern NativeUtf8String FindEntryData(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_sysattr_list_entry")] public static extern IntPtr GetEntryNext(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_list_entry_get_next")] public static extern IntPtr GetEntryOwner(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_list_entry_get_name")] public static extern NativeUtf8String GetEntryAttribute(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_list_entry_get_value")] public static extern NativeUtf8String GetEntryProperty(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_monitor_new_from_netlink")] public static extern IntPtr OpenEntryByName(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(LibraryName, EntryPoint = "udev_monitor_enable_receiving")] public static extern int GetEntryState(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_monitor_get_fd")] public static extern int GetEntryCount(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_monitor_receive_device")] public static extern IntPtr GetEntryBuffer(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_monitor_filter_add_match_subsystem_devtype")] public static extern int MatchEntry(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);

    // Forwarded by LibudevLoader but not called by the part; each is bound to the libudev call of the same shape
    [DllImport(LibraryName, EntryPoint = "udev_ref")] public static extern IntPtr ResolveSymbol(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_get_log_priority")] public static extern int GetStatusCode(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_set_log_priority")] public static extern void SetStatusCode(IntPtr handle, int value);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_devpath")] public static extern NativeUtf8String GetListEntry(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_driver")] public static extern NativeUtf8String GetDeviceEntry(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_devpath")] public static extern NativeUtf8String GetDeviceSummary(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_get_userdata")] public static extern IntPtr GetRawHandle(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_set_userdata")] public static extern void SetHandleTarget(IntPtr handle, IntPtr target);
    [DllImport(LibraryName, EntryPoint = "udev_device_ref")] public static extern IntPtr GetNextDevice(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_udev")] public static extern IntPtr GetParentDevice(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_add_nomatch_subsystem")] public static extern int GetDeviceProperty(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(LibraryName, EntryPoint = "udev_device_set_sysattr_value")] public static extern int SetDeviceAttribute(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_add_match_sysattr")] public static extern int MatchDeviceAttribute(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_add_match_property")] public static extern int AddDeviceFilter(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_add_match_tag")] public static extern int RemoveDeviceFilter(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_add_match_parent")] public static extern int CompareDeviceHandles(IntPtr handle, IntPtr other);
    [DllImport(LibraryName, EntryPoint = "udev_queue_get_udev_is_active")] public static extern int GetDeviceFlags(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_add_syspath")] public static extern int ApplyDeviceFilter(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(LibraryName, EntryPoint = "udev_queue_get_queue_is_empty")] public static extern int GetDeviceMinor(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_new_from_environment")] public static extern IntPtr GetDeviceSubsystem(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_current_tags_list_entry")] public static extern IntPtr GetDeviceList(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_new_from_devnum")] public static extern IntPtr LookupDeviceChar(IntPtr handle, char type, IntPtr number);
    [DllImport(LibraryName, EntryPoint = "udev_device_new_from_subsystem_sysname")] public static extern IntPtr OpenMonitorFilter(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);
    [DllImport(LibraryName, EntryPoint = "udev_monitor_ref")] public static extern IntPtr GetMonitorHandle(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_list_entry_get_value")] public static extern NativeUtf8String GetEntryTarget(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_get_driver")] public static extern NativeUtf8String GetEntryDetail(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_monitor_get_udev")] public static extern IntPtr GetEntryPointer(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_ref")] public static extern IntPtr GetEntryPrevious(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_get_udev")] public static extern IntPtr GetEntryParent(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_scan_subsystems")] public static extern int GetEntryIndex(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_list_entry_get_by_name")] public static extern IntPtr FindEntryHandle(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(LibraryName, EntryPoint = "udev_monitor_unref")] public static extern IntPtr GetEntryLinkHandle(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_queue_unref")] public static extern void ReleaseEntry(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_queue_new")] public static extern IntPtr GetEntryTag(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_device_new_from_device_id")] public static extern IntPtr LookupEntryByName(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(LibraryName, EntryPoint = "udev_monitor_set_receive_buffer_size")] public static extern int SetEntryState(IntPtr handle, int value);
    [DllImport(LibraryName, EntryPoint = "udev_monitor_filter_add_match_tag")] public static extern int TestEntry(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(LibraryName, EntryPoint = "udev_monitor_filter_update")] public static extern int GetEntryLength(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_monitor_filter_remove")] public static extern int GetEntryError(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_queue_ref")] public static extern IntPtr GetEntryContext(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_queue_flush")] public static extern void ResetEntry(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_queue_get_udev")] public static extern IntPtr GetEntryRoot(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_queue_get_queued_list_entry")] public static extern IntPtr GetEntryBase(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_queue_get_fd")] public static extern int GetEntryPriority(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_queue_flush")] public static extern int GetEntryRank(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_enumerate_add_match_parent")] public static extern int CompareEntries(IntPtr handle, IntPtr other);
    [DllImport(LibraryName, EntryPoint = "udev_util_encode_string")] public static extern int CopyEntry(IntPtr handle, IntPtr source, IntPtr target);
    [DllImport(LibraryName, EntryPoint = "udev_hwdb_new")] public static extern IntPtr GetEntryTargetHandle(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_hwdb_ref")] public static extern IntPtr GetEntryFilter(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_hwdb_unref")] public static extern IntPtr GetEntryMonitor(IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "udev_util_encode_string")] public static extern int SendEntryMessage([MarshalAs(UnmanagedType.LPUTF8Str)] string message, IntPtr handle, IntPtr data);
}
