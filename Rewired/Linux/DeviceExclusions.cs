using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Rewired;

/// <summary>
/// Controllers left out by vendor and product id, from SDL_GAMECONTROLLER_IGNORE_DEVICES and
/// SDL_GAMECONTROLLER_IGNORE_DEVICES_EXCEPT ("0xVVVV/0xPPPP" entries separated by commas). Refresh
/// reads them again, so each enumeration sees the current environment.
/// </summary>
internal static class DeviceExclusions {
	private const ushort VENDOR_VALVE = 0x28de;
	private static readonly List<PidVid> excluded = new List<PidVid>();
	private static readonly List<PidVid> included = new List<PidVid>();

	public static void Refresh() {
		lock (excluded) {
			Load(Environment.GetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES"), excluded);
			Load(Environment.GetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES_EXCEPT"), included);
		}
	}

	/// <summary>
	/// A non-empty inclusion list leaves out everything not on it, except Valve's controllers.
	/// </summary>
	public static bool IsExcluded(ushort vendorId, ushort productId) {
		lock (excluded) {
			if (included.Count > 0) {
				if (vendorId == VENDOR_VALVE) return false;
				return !Contains(included, vendorId, productId);
			}
			return Contains(excluded, vendorId, productId);
		}
	}

	private static bool Contains(List<PidVid> list, ushort vendorId, ushort productId) {
		for (int i = 0; i < list.Count; i++) {
			if (list[i].vendorId == vendorId && list[i].productId == productId) return true;
		}
		return false;
	}

	private static void Load(string value, List<PidVid> list) {
		list.Clear();
		if (string.IsNullOrEmpty(value)) return;
		string[] entries = value.Split(',');
		for (int i = 0; i < entries.Length; i++) {
			// "0x045e/0x028e" becomes "045e028e": vendor, then product.
			string entry = Regex.Replace(entries[i], "0x", "");
			entry = Regex.Replace(entry, "[^a-fA-F0-9]", "");
			if (entry.Length != 8) continue;
			ushort vendorId = ushort.Parse(entry.Substring(0, 4), NumberStyles.HexNumber);
			ushort productId = ushort.Parse(entry.Substring(4, 4), NumberStyles.HexNumber);
			list.Add(new PidVid(productId, vendorId));
		}
	}
}
