/*
 * Decides whether a HID device should be skipped, by vendor and product ID, using two environment
 * variables that are read once on first use. SDL_GAMECONTROLLER_IGNORE_DEVICES fills an exclusion
 * list and SDL_GAMECONTROLLER_IGNORE_DEVICES_EXCEPT fills an inclusion list. When the inclusion
 * list has any entries it wins: only listed devices and Valve-vendor devices pass, and the
 * exclusion list is not consulted. Each entry is a comma-separated vendor-then-product pair of
 * four hex digits each.
 */
using System;
using System.Collections.Generic;
using Rewired;

internal static class DeviceIgnoreList {
    private static readonly List<PidVid> ignoreList = new List<PidVid>();

    private static readonly List<PidVid> inclusionList = new List<PidVid>();

    private const string steamApi = "libsteam_api";

    private const ushort VENDOR_VALVE = 0x28de;

    private static bool _initialized;

    private static bool _initStarted;

    /// <summary>
    /// _initStarted is set first so the IsInitialized check inside LoadEnvVariables does not start
    /// the load again, and _initialized is already true then so that check lets parsing proceed.
    /// </summary>
    private static bool IsInitialized {
        get {
            if (!_initStarted) {
                _initStarted = true;
                _initialized = true;
                LoadIgnoreEnvironment();
            }
            return _initialized;
        }
    }

    /// <summary>
    /// Forces the one-time environment load now rather than on the first IsDeviceIgnored call.
    /// </summary>
    internal static void Initialize() {
        _ = IsInitialized;
    }

    internal static bool IsDeviceIgnored(ushort vendorId, ushort productId) {
        if (!IsInitialized) {
            return false;
        }

        // If the inclusion list contains some controllers, is the given
        // controller in there?
        int names = inclusionList.Count;
        if (names > 0) {
            if (IsValveController(vendorId)) {
                // Never ignore Valve Steam Controllers.
                return false;
            }

            // Check if the inclusion list contains the polled device. If it
            // does, the device is NOT ignored.
            for (int i = 0; i < names; ++i) {
                PidVid pidVid = inclusionList[i];
                if (pidVid.productId == productId && pidVid.vendorId == vendorId) {
                    return false;
                }
            }
            // The inclusion list is in force and this device is not in it, so it is ignored.
            return true;
        }

        // Check if the exclusion list contains the polled device. If it does,
        // it is ignored.
        int size = ignoreList.Count;
        for (int i = 0; i < size; ++i) {
            PidVid pidVid = ignoreList[i];
            if (pidVid.productId == productId && pidVid.vendorId == vendorId) {
                return true;
            }
        }

        return false;
    }

    internal static void LoadIgnoreEnvironment() {
        LoadEnvVariables(
            Environment.GetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES"),
            ignoreList);
        LoadEnvVariables(
            Environment.GetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES_EXCEPT"),
            inclusionList);
    }

    private static void LoadEnvVariables(string variables, List<PidVid> list) {
        if (!IsInitialized) {
            return;
        }

        // Clearing first means a repeated load replaces the list instead of appending duplicates.
        list.Clear();
        if (string.IsNullOrEmpty(variables)) {
            return;
        }

        string[] names = variables.Split(',');
        if (names.Length == 0) {
            return;
        }

        for (int j = 0; j < names.Length; ++j) {
            var name = names[j];
            // Strips "0x" prefixes, then every non-hex character, so "0x1234/0xabcd" becomes
            // "1234abcd".
            name = System.Text.RegularExpressions.Regex.Replace(name, @"0x", "");
            name = System.Text.RegularExpressions.Regex.Replace(name, @"[^a-fA-F0-9]", "");

            // Every VID and PID must be 16 bit long, 4 hex digits.
            if (string.IsNullOrEmpty(name) || name.Length != 8) {
                continue;
            }

            // Parse the entry of the pair VID/PID.
            PidVid pidVid;
            try {
                // The last four digits are the product ID and the first four the vendor ID, so
                // "1234abcd" gives vendor 0x1234 and product 0xABCD.
                var productId = ushort.Parse(name.Substring(4, 4), System.Globalization.NumberStyles.HexNumber);
                var vendorId = ushort.Parse(name.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
                pidVid = new PidVid(productId, vendorId);
            } catch (Exception) {
                continue;
            }

            list.Add(pidVid);
        }
    }

    private static bool IsValveController(ushort vendorId) { return vendorId == VENDOR_VALVE; }

    /// <summary>
    /// Calls to this method are removed at compile time unless DEBUG_THIS is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_THIS")]
    private static void DebugLog(object content) {
        Logger.Log(content, true);
    }
}
