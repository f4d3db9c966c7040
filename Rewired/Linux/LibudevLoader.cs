/*
 * Chooses one of three udev bindings once, when the type is first used, and sends each wrapper
 * call to the chosen binding. The static constructor tries each binding by creating and releasing
 * a udev context. The first one that does not throw is stored in _libraryToUse. Every dispatcher
 * switches on that field, so the choice is fixed for the life of the process. With no binding
 * found, the wrappers return a neutral value: IntPtr.Zero, -1 or default(NativeUtf8String), and
 * void calls do nothing. FindParentWithSubsystemDevtype builds on three of these wrappers to walk
 * up a device's parent chain.
 */
#pragma warning disable 1591
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A static class has no instances, so _libraryToUse is the only state its members share. No setup
/// call is needed, because the type initializer runs before the first member is used.
/// </summary>
internal static class LibudevLoader {
    /// <summary>
    /// Being a const, this value is copied into any code that uses it when that code is compiled,
    /// for example as a marshalling attribute argument.
    /// </summary>
    public const CharSet NativeCharSet = CharSet.Unicode;
    /// <summary>
    /// Set only in the static constructor, and readonly afterwards, so all threads see the same
    /// backend. Because Unresolved is the enum's zero value, a failed probe leaves the same value
    /// that default(Backend) would give.
    /// </summary>
    static readonly Backend _libraryToUse;

    /// <summary>
    /// The runtime runs this type initializer once, before the first static member is reached. The
    /// probe order is Primary, then Tertiary, then Secondary, which differs from the enum's numeric
    /// order. For example, if the Primary call throws and the Tertiary call succeeds, _libraryToUse
    /// becomes Tertiary and every dispatcher below routes to TertiaryBinding.
    /// </summary>
    static LibudevLoader() {
        // Each probe below writes the field only after its own call has returned. If all three
        // throw, this Unresolved value is what remains.
        _libraryToUse = Backend.Unresolved;

        // The bare catch takes any exception from the Primary call, whatever its type, and hands
        // control to the next probe instead of letting the type initializer fail.
        try {
            // Success is decided by whether this call throws, not by the value it returns.
            var tempContext = PrimaryBinding.udev_new();
            // A zero context still counts as a usable binding. Only the release is skipped,
            // because there is nothing to release.
            if (tempContext != IntPtr.Zero) {
                // The probe context is released right away. It exists only to prove the library
                // loads, and callers open their own context through udev_new.
                PrimaryBinding.udev_unref(tempContext);
            }
            // Reached only if udev_new and udev_unref both returned without throwing. A zero
            // context from udev_new still reaches this line.
            _libraryToUse = Backend.Primary;
        } catch {
            // Tertiary is tried second. Its probe mirrors the Primary one: create a context,
            // release it if it is nonzero, then record the backend.
            try {
                var tempContext = TertiaryBinding.udev_new();
                if (tempContext != IntPtr.Zero) {
                    TertiaryBinding.udev_unref(tempContext);
                }
                _libraryToUse = Backend.Tertiary;
            } catch {
                // Secondary is the last fallback. It is tried only after both Primary and Tertiary
                // have thrown.
                try {
                    var tempContext = SecondaryBinding.udev_new();
                    if (tempContext != IntPtr.Zero) {
                        SecondaryBinding.udev_unref(tempContext);
                    }
                    _libraryToUse = Backend.Secondary;
                } catch {
                    // After this log line the type still initializes normally, and callers get
                    // neutral results instead of exceptions. Code that needs udev has to check for
                    // zero or -1 results to notice that no binding is loaded.
                    Rewired.Logger.Log("Libudev was not found! This is a required dependency.");
                }
            }
        }
    }

    /// <summary>
    /// Forwards the handle unchanged to the chosen binding. IntPtr.Zero comes back when no backend
    /// was resolved.
    /// </summary>
    public static IntPtr ResolveSymbol(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.ResolveSymbol(handle);
            case Backend.Secondary:
                return SecondaryBinding.ResolveSymbol(handle);
            case Backend.Tertiary:
                return TertiaryBinding.ResolveSymbol(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Releases a context obtained from udev_new through the same backend. With no backend loaded
    /// this does nothing, which matches udev_new returning zero in that case.
    /// </summary>
    public static void udev_unref(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                PrimaryBinding.udev_unref(handle);
                break;
            case Backend.Secondary:
                SecondaryBinding.udev_unref(handle);
                break;
            case Backend.Tertiary:
                TertiaryBinding.udev_unref(handle);
                break;
        }
    }

    /// <summary>
    /// IntPtr.Zero comes from both a failed native create and a missing backend. A single zero
    /// check by the caller therefore covers both.
    /// </summary>
    public static IntPtr udev_new() {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_new();
            case Backend.Secondary:
                return SecondaryBinding.udev_new();
            case Backend.Tertiary:
                return TertiaryBinding.udev_new();
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// An int result is passed through from the binding, and -1 comes back when no backend is
    /// loaded. A backend that itself returns -1 looks the same to the caller.
    /// </summary>
    public static int GetStatusCode(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetStatusCode(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetStatusCode(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetStatusCode(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// When no backend was resolved the value is dropped and nothing is written.
    /// </summary>
    public static void SetStatusCode(IntPtr handle, int value) {
        switch (_libraryToUse) {
            case Backend.Primary:
                PrimaryBinding.SetStatusCode(handle, value);
                break;
            case Backend.Secondary:
                SecondaryBinding.SetStatusCode(handle, value);
                break;
            case Backend.Tertiary:
                TertiaryBinding.SetStatusCode(handle, value);
                break;
        }
    }

    /// <summary>
    /// default(NativeUtf8String) is the neutral string result. FindParentWithSubsystemDevtypeInternal
    /// casts such values to string and treats a null or empty result as "skip this entry".
    /// </summary>
    public static NativeUtf8String GetListEntry(IntPtr handle) {
        // _libraryToUse never changes after the static constructor, so repeated calls go to the
        // same binding.
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetListEntry(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetListEntry(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetListEntry(handle);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// Returns default(NativeUtf8String) when no backend was resolved, the same neutral string
    /// result as the other string-returning wrappers.
    /// </summary>
    public static NativeUtf8String GetDeviceEntry(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetDeviceEntry(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetDeviceEntry(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetDeviceEntry(handle);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// Forwards to the binding chosen at start-up and falls back to default(NativeUtf8String) when
    /// none was resolved.
    /// </summary>
    public static NativeUtf8String GetDeviceSummary(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetDeviceSummary(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetDeviceSummary(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetDeviceSummary(handle);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// Returns the backend's pointer result, or IntPtr.Zero when no backend is loaded.
    /// </summary>
    public static IntPtr GetRawHandle(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetRawHandle(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetRawHandle(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetRawHandle(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Both pointers are passed through unchanged. No binding call is made when the backend is
    /// unresolved.
    /// </summary>
    public static void SetHandleTarget(IntPtr handle, IntPtr target) {
        switch (_libraryToUse) {
            case Backend.Primary:
                PrimaryBinding.SetHandleTarget(handle, target);
                break;
            case Backend.Secondary:
                SecondaryBinding.SetHandleTarget(handle, target);
                break;
            case Backend.Tertiary:
                TertiaryBinding.SetHandleTarget(handle, target);
                break;
        }
    }

    /// <summary>
    /// IntPtr.Zero is the fallback. A loop that stops on zero therefore ends at once when no
    /// backend is loaded.
    /// </summary>
    public static IntPtr GetNextDevice(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetNextDevice(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetNextDevice(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetNextDevice(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Releases an enumerator made by udev_enumerate_new. When no backend is loaded there is
    /// nothing to release, because udev_enumerate_new returned zero.
    /// </summary>
    public static void udev_enumerate_unref(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                PrimaryBinding.udev_enumerate_unref(handle);
                break;
            case Backend.Secondary:
                SecondaryBinding.udev_enumerate_unref(handle);
                break;
            case Backend.Tertiary:
                TertiaryBinding.udev_enumerate_unref(handle);
                break;
        }
    }

    /// <summary>
    /// A separate dispatcher from udev_device_get_parent. The parent walk in
    /// FindParentWithSubsystemDevtypeInternal calls udev_device_get_parent, not this one.
    /// </summary>
    public static IntPtr GetParentDevice(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetParentDevice(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetParentDevice(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetParentDevice(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The handle is a udev context from udev_new. The enumerator returned here is released with
    /// udev_enumerate_unref, and it is IntPtr.Zero when no backend is loaded.
    /// </summary>
    public static IntPtr udev_enumerate_new(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_enumerate_new(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_enumerate_new(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_enumerate_new(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// libudev reports failure with a negative result, so the -1 fallback also reads as failure to
    /// a caller checking for values below zero.
    /// </summary>
    public static int udev_enumerate_add_match_subsystem(IntPtr handle, string name) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_enumerate_add_match_subsystem(handle, name);
            case Backend.Secondary:
                return SecondaryBinding.udev_enumerate_add_match_subsystem(handle, name);
            case Backend.Tertiary:
                return TertiaryBinding.udev_enumerate_add_match_subsystem(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// The name string goes to the binding as given. The result is -1 when no backend is resolved.
    /// </summary>
    public static int GetDeviceProperty(IntPtr handle, string name) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetDeviceProperty(handle, name);
            case Backend.Secondary:
                return SecondaryBinding.GetDeviceProperty(handle, name);
            case Backend.Tertiary:
                return TertiaryBinding.GetDeviceProperty(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Both strings are passed in the order name, then value. Without a backend the call returns -1
    /// and touches nothing native.
    /// </summary>
    public static int SetDeviceAttribute(IntPtr handle, string name, string value) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.SetDeviceAttribute(handle, name, value);
            case Backend.Secondary:
                return SecondaryBinding.SetDeviceAttribute(handle, name, value);
            case Backend.Tertiary:
                return TertiaryBinding.SetDeviceAttribute(handle, name, value);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Same argument order as SetDeviceAttribute. The fallback result is -1.
    /// </summary>
    public static int MatchDeviceAttribute(IntPtr handle, string name, string value) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.MatchDeviceAttribute(handle, name, value);
            case Backend.Secondary:
                return SecondaryBinding.MatchDeviceAttribute(handle, name, value);
            case Backend.Tertiary:
                return TertiaryBinding.MatchDeviceAttribute(handle, name, value);
            default:
                return -1;
        }
    }

    /// <summary>
    /// The name and value are forwarded unchanged. The fallback result is -1.
    /// </summary>
    public static int AddDeviceFilter(IntPtr handle, string name, string value) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.AddDeviceFilter(handle, name, value);
            case Backend.Secondary:
                return SecondaryBinding.AddDeviceFilter(handle, name, value);
            case Backend.Tertiary:
                return TertiaryBinding.AddDeviceFilter(handle, name, value);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Takes only a name, with no value. The fallback result is -1.
    /// </summary>
    public static int RemoveDeviceFilter(IntPtr handle, string name) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.RemoveDeviceFilter(handle, name);
            case Backend.Secondary:
                return SecondaryBinding.RemoveDeviceFilter(handle, name);
            case Backend.Tertiary:
                return TertiaryBinding.RemoveDeviceFilter(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Both handles go to the binding in the order given. With no backend the result is -1 whatever
    /// the two arguments are.
    /// </summary>
    public static int CompareDeviceHandles(IntPtr handle, IntPtr other) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.CompareDeviceHandles(handle, other);
            case Backend.Secondary:
                return SecondaryBinding.CompareDeviceHandles(handle, other);
            case Backend.Tertiary:
                return TertiaryBinding.CompareDeviceHandles(handle, other);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Passes the backend's int through unchanged, or -1 without a backend.
    /// </summary>
    public static int GetDeviceFlags(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetDeviceFlags(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetDeviceFlags(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetDeviceFlags(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Adds a sysname match to an enumerator before scanning. Negative results, including the -1
    /// fallback, mean the match was not added.
    /// </summary>
    public static int udev_enumerate_add_match_sysname(IntPtr handle, string name) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_enumerate_add_match_sysname(handle, name);
            case Backend.Secondary:
                return SecondaryBinding.udev_enumerate_add_match_sysname(handle, name);
            case Backend.Tertiary:
                return TertiaryBinding.udev_enumerate_add_match_sysname(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// The name is forwarded as given. The fallback result is -1.
    /// </summary>
    public static int ApplyDeviceFilter(IntPtr handle, string name) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.ApplyDeviceFilter(handle, name);
            case Backend.Secondary:
                return SecondaryBinding.ApplyDeviceFilter(handle, name);
            case Backend.Tertiary:
                return TertiaryBinding.ApplyDeviceFilter(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// In libudev this runs after the add_match calls and before udev_enumerate_get_list_entry;
    /// matches added after the scan do not change the list already built. -1 comes back without a
    /// backend.
    /// </summary>
    public static int udev_enumerate_scan_devices(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_enumerate_scan_devices(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_enumerate_scan_devices(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_enumerate_scan_devices(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Passes the backend's int result through, with -1 as the fallback.
    /// </summary>
    public static int GetDeviceMinor(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetDeviceMinor(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetDeviceMinor(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetDeviceMinor(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Returns the head of the scanned list, to be walked with udev_list_entry_get_next until it
    /// returns zero. With no backend the head is zero, so such a walk runs no iterations.
    /// </summary>
    public static IntPtr udev_enumerate_get_list_entry(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_enumerate_get_list_entry(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_enumerate_get_list_entry(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_enumerate_get_list_entry(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Returns a raw pointer, unlike udev_device_get_subsystem, which returns a NativeUtf8String.
    /// The parent walk uses the NativeUtf8String form so it can cast the result to string.
    /// </summary>
    public static IntPtr GetDeviceSubsystem(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetDeviceSubsystem(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetDeviceSubsystem(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetDeviceSubsystem(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Releases a device reference taken through the same backend, such as one from
    /// udev_device_new_from_syspath or udev_monitor_receive_device.
    /// </summary>
    public static void udev_device_unref(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                PrimaryBinding.udev_device_unref(handle);
                break;
            case Backend.Secondary:
                SecondaryBinding.udev_device_unref(handle);
                break;
            case Backend.Tertiary:
                TertiaryBinding.udev_device_unref(handle);
                break;
        }
    }

    /// <summary>
    /// Pointer result from the binding, or IntPtr.Zero when unresolved.
    /// </summary>
    public static IntPtr GetDeviceList(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetDeviceList(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetDeviceList(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetDeviceList(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The name is a sysfs path, such as a name read from an enumeration list entry. A zero result
    /// means the device could not be created or that no backend is loaded.
    /// </summary>
    public static IntPtr udev_device_new_from_syspath(IntPtr handle, string name) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_new_from_syspath(handle, name);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_new_from_syspath(handle, name);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_new_from_syspath(handle, name);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The char and the IntPtr number go to the binding unchanged. IntPtr.Zero comes back without a
    /// backend.
    /// </summary>
    public static IntPtr LookupDeviceChar(IntPtr handle, char type, IntPtr number) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.LookupDeviceChar(handle, type, number);
            case Backend.Secondary:
                return SecondaryBinding.LookupDeviceChar(handle, type, number);
            case Backend.Tertiary:
                return TertiaryBinding.LookupDeviceChar(handle, type, number);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Forwards the two strings in the order name, then value, and returns the binding's pointer,
    /// or IntPtr.Zero when unresolved.
    /// </summary>
    public static IntPtr OpenMonitorFilter(IntPtr handle, string name, string value) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.OpenMonitorFilter(handle, name, value);
            case Backend.Secondary:
                return SecondaryBinding.OpenMonitorFilter(handle, name, value);
            case Backend.Tertiary:
                return TertiaryBinding.OpenMonitorFilter(handle, name, value);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Returns the backend's pointer, or IntPtr.Zero when no backend is loaded.
    /// </summary>
    public static IntPtr GetMonitorHandle(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetMonitorHandle(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetMonitorHandle(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetMonitorHandle(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The step function of the parent walk. Each call moves one level up, and the zero it returns
    /// at the top of the chain ends that loop. In libudev the returned parent belongs to its child,
    /// so it is not released on its own.
    /// </summary>
    public static IntPtr udev_device_get_parent(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_parent(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_parent(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_parent(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Adds no checks of its own. The ArgumentNullException for a blank subsystem is thrown before
    /// the internal method's try block, so it reaches this method's caller.
    /// </summary>
    public static IntPtr FindParentWithSubsystemDevtype(IntPtr device, string subsystem, string devtype) {
        return FindParentWithSubsystemDevtypeInternal(device, subsystem, devtype);
    }

    /// <summary>
    /// Walks up from device and returns the first parent whose subsystem equals subsystem, ignoring
    /// case. If devtype is non-empty, the parent's devtype must also equal it, ignoring case. Returns
    /// IntPtr.Zero if nothing matches, if device is zero, or if the walk fails.
    /// </summary>
    private static IntPtr FindParentWithSubsystemDevtypeInternal(IntPtr device, string subsystem, string devtype) {
        // A zero start device returns zero without calling the backend. Because of this, the
        // Unresolved case never reaches the walk through this path.
        if (device == IntPtr.Zero) {
            return IntPtr.Zero;
        }
        // A null or empty subsystem throws instead of matching everything. The exception's text goes
        // in as the parameter name, because this single-string constructor treats its argument that
        // way.
        if (string.IsNullOrEmpty(subsystem)) {
            throw new ArgumentNullException("subsystem cannot be blank.");
        }
        // This outer try also covers the loop condition, which the inner try does not. An
        // exception from udev_device_get_parent therefore ends the whole walk and falls through to
        // the zero return below.
        try {
            // The search starts at device but never tests device itself. The first device examined
            // is its parent.
            IntPtr parent = device;
            // The loop ends when the backend returns zero. With no backend loaded,
            // udev_device_get_parent always returns zero, so the loop body never runs.
            while ((parent = udev_device_get_parent(parent)) != IntPtr.Zero) {
                // Any failure while reading one parent is swallowed, and the walk moves on to the
                // next parent. One unreadable parent therefore does not abort the search.
                try {
                    // The cast relies on NativeUtf8String converting to string. Null or empty
                    // subsystems are skipped rather than compared.
                    string parentSubsystem = (string)udev_device_get_subsystem(parent);
                    if (string.IsNullOrEmpty(parentSubsystem)) {
                        // continue goes back to the loop condition, which fetches the next parent,
                        // so a skipped parent never stops the walk.
                        continue;
                    }
                    // The comparison is ordinal and ignores case. For example, a subsystem of "INPUT"
                    // matches a parent whose subsystem is "input".
                    if (!subsystem.Equals(parentSubsystem, StringComparison.OrdinalIgnoreCase)) {
                        continue;
                    }
                    // With no devtype given, the first parent whose subsystem matches is returned,
                    // whatever its devtype.
                    if (string.IsNullOrEmpty(devtype)) {
                        return parent;
                    }
                    // The parent's devtype is read only after the subsystem has matched, so a
                    // non-matching parent costs one native read, not two.
                    string parentDevtype = (string)udev_device_get_devtype(parent);
                    // A null parentDevtype simply fails the Equals test. The walk then goes on to the
                    // next parent.
                    if (devtype.Equals(parentDevtype, StringComparison.OrdinalIgnoreCase)) {
                        // Example: from a device whose parents are A (subsystem "usb", devtype
                        // "usb_interface") and then B ("usb", "usb_device"), a search for "usb"
                        // and "usb_device" rejects A on devtype and returns B. With an empty
                        // devtype, A would be returned.
                        return parent;
                    }
                } catch {
                }
            }
        } catch {
        }
        // Reached when the chain runs out, or after an exception from a parent lookup. It is also
        // reached when an exception inside the loop body is followed by no further match.
        return IntPtr.Zero;
    }

    /// <summary>
    /// Falls back to default(NativeUtf8String), the same neutral string result as the other string
    /// wrappers.
    /// </summary>
    public static NativeUtf8String GetEntryTarget(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryTarget(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryTarget(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryTarget(handle);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// The parent walk casts this result to string. There, a null or empty value makes the parent
    /// be skipped rather than compared.
    /// </summary>
    public static NativeUtf8String udev_device_get_subsystem(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_subsystem(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_subsystem(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_subsystem(handle);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// Called by the parent walk only when a devtype was requested and the subsystem has already
    /// matched.
    /// </summary>
    public static NativeUtf8String udev_device_get_devtype(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_devtype(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_devtype(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_devtype(handle);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// Returns the device's sysfs path through the chosen binding. This is the kind of string
    /// udev_device_new_from_syspath accepts.
    /// </summary>
    public static NativeUtf8String udev_device_get_syspath(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_syspath(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_syspath(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_syspath(handle);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// Forwards to the chosen binding. The fallback is default(NativeUtf8String).
    /// </summary>
    public static NativeUtf8String udev_device_get_sysname(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_sysname(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_sysname(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_sysname(handle);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// The backend's string result is passed through, or default(NativeUtf8String) when none is
    /// loaded.
    /// </summary>
    public static NativeUtf8String udev_device_get_sysnum(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_sysnum(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_sysnum(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_sysnum(handle);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// Returns the device node path, if any, through the chosen binding. Without a backend the
    /// result is default(NativeUtf8String).
    /// </summary>
    public static NativeUtf8String udev_device_get_devnode(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_devnode(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_devnode(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_devnode(handle);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// libudev returns 1 for initialized and 0 for not yet initialized. The -1 fallback lies
    /// outside both values, so it also shows that no backend was found.
    /// </summary>
    public static int udev_device_get_is_initialized(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_is_initialized(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_is_initialized(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_is_initialized(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// List head for the device's link names. Walk it with udev_list_entry_get_next and read each
    /// name with udev_list_entry_get_name.
    /// </summary>
    public static IntPtr udev_device_get_devlinks_list_entry(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_devlinks_list_entry(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_devlinks_list_entry(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_devlinks_list_entry(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The walk in FindParentWithSubsystemDevtypeInternal skips the device it starts from, so a search
    /// meant to include that device must start from a child of it.
    /// </summary>
    public static IntPtr udev_device_get_properties_list_entry(IntPtr handle) {
        // Returns the head of the property list. Each entry carries a name and a value, read with
        // udev_list_entry_get_name and udev_list_entry_get_value.
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_properties_list_entry(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_properties_list_entry(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_properties_list_entry(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Head of the tag list, walked like the other list heads. IntPtr.Zero comes back when no
    /// backend is loaded.
    /// </summary>
    public static IntPtr udev_device_get_tags_list_entry(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_tags_list_entry(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_tags_list_entry(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_tags_list_entry(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The name is the property key. A missing key, or a missing backend, gives a result that
    /// converts to null or empty.
    /// </summary>
    public static NativeUtf8String udev_device_get_property_value(IntPtr handle, string name) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_property_value(handle, name);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_property_value(handle, name);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_property_value(handle, name);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// String result from the binding, or default(NativeUtf8String) when unresolved.
    /// </summary>
    public static NativeUtf8String GetEntryDetail(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryDetail(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryDetail(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryDetail(handle);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// Pointer result passed through, with IntPtr.Zero as the fallback.
    /// </summary>
    public static IntPtr GetEntryPointer(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryPointer(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryPointer(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryPointer(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Meaningful for devices taken from udev_monitor_receive_device. Without a backend it returns
    /// default(NativeUtf8String).
    /// </summary>
    public static NativeUtf8String udev_device_get_action(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_action(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_action(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_action(handle);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// Reads one sysfs attribute by name. The fallback is default(NativeUtf8String), the same
    /// neutral value as a missing attribute would give a string check.
    /// </summary>
    public static NativeUtf8String udev_device_get_sysattr_value(IntPtr handle, string name) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_sysattr_value(handle, name);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_sysattr_value(handle, name);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_sysattr_value(handle, name);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// List head of the attribute names, walked with udev_list_entry_get_next. It is zero when no
    /// backend is loaded.
    /// </summary>
    public static IntPtr udev_device_get_sysattr_list_entry(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_device_get_sysattr_list_entry(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_device_get_sysattr_list_entry(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_device_get_sysattr_list_entry(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The backend's pointer is returned unchanged, or IntPtr.Zero without a backend.
    /// </summary>
    public static IntPtr GetEntryPrevious(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryPrevious(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryPrevious(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryPrevious(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Forwards the handle and returns the binding's pointer, or IntPtr.Zero.
    /// </summary>
    public static IntPtr GetEntryParent(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryParent(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryParent(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryParent(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The int comes back from the binding, and -1 comes back when no backend is set.
    /// </summary>
    public static int GetEntryIndex(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryIndex(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryIndex(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryIndex(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Returns the entry after the given one, and zero after the last. With no backend it returns
    /// zero at once, so a walk stops after the entry it already has.
    /// </summary>
    public static IntPtr udev_list_entry_get_next(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_list_entry_get_next(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_list_entry_get_next(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_list_entry_get_next(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The name goes to the binding unchanged. The result is IntPtr.Zero when no backend is
    /// resolved.
    /// </summary>
    public static IntPtr FindEntryHandle(IntPtr handle, string name) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.FindEntryHandle(handle, name);
            case Backend.Secondary:
                return SecondaryBinding.FindEntryHandle(handle, name);
            case Backend.Tertiary:
                return TertiaryBinding.FindEntryHandle(handle, name);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Reads an entry's name. For enumeration lists this is a syspath, and for property lists it is
    /// the property key.
    /// </summary>
    public static NativeUtf8String udev_list_entry_get_name(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_list_entry_get_name(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_list_entry_get_name(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_list_entry_get_name(handle);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// Reads the value paired with an entry's name. In property lists this is the property value,
    /// and it may be empty for other list kinds.
    /// </summary>
    public static NativeUtf8String udev_list_entry_get_value(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_list_entry_get_value(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_list_entry_get_value(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_list_entry_get_value(handle);
            default:
                return default(NativeUtf8String);
        }
    }

    /// <summary>
    /// Pointer result from the chosen binding, with IntPtr.Zero as the fallback.
    /// </summary>
    public static IntPtr GetEntryLinkHandle(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryLinkHandle(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryLinkHandle(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryLinkHandle(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Void call. Nothing happens when no backend was found.
    /// </summary>
    public static void ReleaseEntry(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                PrimaryBinding.ReleaseEntry(handle);
                break;
            case Backend.Secondary:
                SecondaryBinding.ReleaseEntry(handle);
                break;
            case Backend.Tertiary:
                TertiaryBinding.ReleaseEntry(handle);
                break;
        }
    }

    /// <summary>
    /// Returns the binding's pointer for the entry, or IntPtr.Zero.
    /// </summary>
    public static IntPtr GetEntryTag(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryTag(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryTag(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryTag(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// In libudev the name selects the event source, usually "udev" or "kernel". A zero result
    /// means the monitor could not be created or that no backend is loaded.
    /// </summary>
    public static IntPtr udev_monitor_new_from_netlink(IntPtr handle, string name) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_monitor_new_from_netlink(handle, name);
            case Backend.Secondary:
                return SecondaryBinding.udev_monitor_new_from_netlink(handle, name);
            case Backend.Tertiary:
                return TertiaryBinding.udev_monitor_new_from_netlink(handle, name);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The name is forwarded as given. IntPtr.Zero comes back without a backend.
    /// </summary>
    public static IntPtr LookupEntryByName(IntPtr handle, string name) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.LookupEntryByName(handle, name);
            case Backend.Secondary:
                return SecondaryBinding.LookupEntryByName(handle, name);
            case Backend.Tertiary:
                return TertiaryBinding.LookupEntryByName(handle, name);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// libudev installs the filters added with udev_monitor_filter_add_match_subsystem_devtype when
    /// this call binds the monitor, so those filters are added first.
    /// </summary>
    public static int udev_monitor_enable_receiving(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_monitor_enable_receiving(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_monitor_enable_receiving(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_monitor_enable_receiving(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Forwards the int value and returns the binding's int, or -1 with no backend.
    /// </summary>
    public static int SetEntryState(IntPtr handle, int value) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.SetEntryState(handle, value);
            case Backend.Secondary:
                return SecondaryBinding.SetEntryState(handle, value);
            case Backend.Tertiary:
                return TertiaryBinding.SetEntryState(handle, value);
            default:
                return -1;
        }
    }

    /// <summary>
    /// -1 is also the usual invalid file descriptor, so code that waits on the descriptor gets an
    /// invalid value instead of a real socket when no backend is loaded.
    /// </summary>
    public static int udev_monitor_get_fd(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_monitor_get_fd(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_monitor_get_fd(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_monitor_get_fd(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Returns one pending device event, or zero when none is available or no backend is loaded. A
    /// nonzero device is released with udev_device_unref.
    /// </summary>
    public static IntPtr udev_monitor_receive_device(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_monitor_receive_device(handle);
            case Backend.Secondary:
                return SecondaryBinding.udev_monitor_receive_device(handle);
            case Backend.Tertiary:
                return TertiaryBinding.udev_monitor_receive_device(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The name is the subsystem and the value is the devtype. In libudev a null devtype matches
    /// any devtype within the subsystem.
    /// </summary>
    public static int udev_monitor_filter_add_match_subsystem_devtype(IntPtr handle, string name, string value) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.udev_monitor_filter_add_match_subsystem_devtype(handle, name, value);
            case Backend.Secondary:
                return SecondaryBinding.udev_monitor_filter_add_match_subsystem_devtype(handle, name, value);
            case Backend.Tertiary:
                return TertiaryBinding.udev_monitor_filter_add_match_subsystem_devtype(handle, name, value);
            default:
                return -1;
        }
    }

    /// <summary>
    /// The name goes to the binding unchanged, and the result is -1 without a backend.
    /// </summary>
    public static int TestEntry(IntPtr handle, string name) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.TestEntry(handle, name);
            case Backend.Secondary:
                return SecondaryBinding.TestEntry(handle, name);
            case Backend.Tertiary:
                return TertiaryBinding.TestEntry(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// A caller using this result as a length must handle -1, which is what comes back when no
    /// backend was resolved.
    /// </summary>
    public static int GetEntryLength(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryLength(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryLength(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryLength(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Passes the binding's int through, with -1 as the fallback.
    /// </summary>
    public static int GetEntryError(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryError(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryError(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryError(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Pointer result, or IntPtr.Zero when no backend is loaded.
    /// </summary>
    public static IntPtr GetEntryContext(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryContext(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryContext(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryContext(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Void call that does nothing when the backend is unresolved.
    /// </summary>
    public static void ResetEntry(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                PrimaryBinding.ResetEntry(handle);
                break;
            case Backend.Secondary:
                SecondaryBinding.ResetEntry(handle);
                break;
            case Backend.Tertiary:
                TertiaryBinding.ResetEntry(handle);
                break;
        }
    }

    /// <summary>
    /// Returns the backend's pointer unchanged, or IntPtr.Zero.
    /// </summary>
    public static IntPtr GetEntryRoot(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryRoot(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryRoot(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryRoot(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Forwarded like the other pointer getters, with IntPtr.Zero as the fallback.
    /// </summary>
    public static IntPtr GetEntryBase(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryBase(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryBase(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryBase(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// int result from the binding, or -1.
    /// </summary>
    public static int GetEntryPriority(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryPriority(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryPriority(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryPriority(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Same pattern as GetEntryPriority: the backend's int, or -1 when unresolved.
    /// </summary>
    public static int GetEntryRank(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryRank(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryRank(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryRank(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Both handles are forwarded in the order given. The result is -1 without a backend, whatever
    /// the two arguments are.
    /// </summary>
    public static int CompareEntries(IntPtr handle, IntPtr other) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.CompareEntries(handle, other);
            case Backend.Secondary:
                return SecondaryBinding.CompareEntries(handle, other);
            case Backend.Tertiary:
                return TertiaryBinding.CompareEntries(handle, other);
            default:
                return -1;
        }
    }

    /// <summary>
    /// The three pointers keep the order handle, source, target when passed to the binding. The
    /// result is -1 when no backend is loaded.
    /// </summary>
    public static int CopyEntry(IntPtr handle, IntPtr source, IntPtr target) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.CopyEntry(handle, source, target);
            case Backend.Secondary:
                return SecondaryBinding.CopyEntry(handle, source, target);
            case Backend.Tertiary:
                return TertiaryBinding.CopyEntry(handle, source, target);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Pointer result passed through, with IntPtr.Zero as the fallback.
    /// </summary>
    public static IntPtr GetEntryTargetHandle(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryTargetHandle(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryTargetHandle(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryTargetHandle(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Returns the binding's pointer, or IntPtr.Zero with no backend.
    /// </summary>
    public static IntPtr GetEntryFilter(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryFilter(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryFilter(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryFilter(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Forwards to the chosen binding. The fallback is IntPtr.Zero.
    /// </summary>
    public static IntPtr GetEntryMonitor(IntPtr handle) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.GetEntryMonitor(handle);
            case Backend.Secondary:
                return SecondaryBinding.GetEntryMonitor(handle);
            case Backend.Tertiary:
                return TertiaryBinding.GetEntryMonitor(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The string comes first here, before the handle, unlike the other wrappers. The arguments
    /// reach the binding in this same order, and -1 is returned without a backend.
    /// </summary>
    public static int SendEntryMessage(string message, IntPtr handle, IntPtr data) {
        switch (_libraryToUse) {
            case Backend.Primary:
                return PrimaryBinding.SendEntryMessage(message, handle, data);
            case Backend.Secondary:
                return SecondaryBinding.SendEntryMessage(message, handle, data);
            case Backend.Tertiary:
                return TertiaryBinding.SendEntryMessage(message, handle, data);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Unresolved is 0, so an unassigned Backend value means no binding. The numbers 1 to 3 only
    /// label the bindings and do not give the probe order, which is Primary, Tertiary, Secondary.
    /// </summary>
    private enum Backend : int {
        Unresolved = 0,
        Primary = 1,
        Secondary = 2,
        Tertiary = 3
    }
}
