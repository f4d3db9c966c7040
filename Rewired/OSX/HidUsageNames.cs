/*
 * Maps HID usage page and usage numbers to readable names through a lazily built singleton. The
 * lookup holds one page, Generic Desktop (Id 1), whose dictionary covers selected usage codes;
 * GetUsageName scans the pages for a matching Id and falls back to numeric text when no name is
 * found.
 */
using System;
using System.Collections.Generic;

internal sealed class HidUsageNames {
	static HidUsageNames() {}
	static HidUsageNames _instance;


	/// <summary>
	/// Built on first access from LoadUsagePages; later reads return the same object.
	/// </summary>
	public static HidUsageNames Instance { get { if(_instance == null) { var lookup = LoadUsagePages(); _instance = new HidUsageNames(lookup); } return _instance; } }
	public HidUsageNames(UsagePage[] lookupTables) {
		this.lookupTables = lookupTables;
	}

	/// <summary>
	/// The first page with a matching Id decides: a known usage returns its name, an unknown one
	/// its decimal text (page 1, usage 0x50 gives "80"); with no matching page the usage is shown
	/// as lowercase hex, so page 9 usage 0x3A gives "Unknown usage: 0x3a".
	/// </summary>
	public string GetUsageName(uint usagePage, uint usage) {
		for(int i = 0; i < lookupTables.Length; i++) {
			if(lookupTables[i].Id == usagePage) {
				string result;
				if(lookupTables[i].Usages.TryGetValue(usage, out result)) {
					return lookupTables[i].Usages[usage];
				} else {
					return usage.ToString();
				}
			}
		}
		return "Unknown usage: 0x" + usage.ToString("x");
	}

	static UsagePage[] LoadUsagePages() {
		UsagePage genericDesktop;
	
		var tables = new UsagePage[1];
	
		tables[0] = genericDesktop = new UsagePage();
		genericDesktop.Id = 0x1;
		genericDesktop.Name = "Generic Desktop";
	
		Dictionary<uint, string> pageLookup;
		// Dictionary.Add throws on a repeated key, so each usage code here must appear only once.
		genericDesktop.Usages = pageLookup = new System.Collections.Generic.Dictionary<uint, string>();
	
		pageLookup.Add(0x0, "Undefined");
		pageLookup.Add(0x1, "Pointer");
		pageLookup.Add(0x2, "Mouse");
		pageLookup.Add(0x3, "Reserved");
		pageLookup.Add(0x4, "Joystick");
		pageLookup.Add(0x5, "Game Pad");
		pageLookup.Add(0x6, "Keyboard");
		pageLookup.Add(0x7, "Keypad");
		pageLookup.Add(0x8, "Multi-axis Controller");
	
		pageLookup.Add(0x30, "X");
		pageLookup.Add(0x31, "Y");
		pageLookup.Add(0x32, "Z");
		pageLookup.Add(0x33, "Rx");
		pageLookup.Add(0x34, "Ry");
		pageLookup.Add(0x35, "Rz");
		pageLookup.Add(0x36, "Slider");
		pageLookup.Add(0x37, "Dial");
		pageLookup.Add(0x38, "Wheel");
		pageLookup.Add(0x39, "Hat Switch");
		pageLookup.Add(0x3A, "Counted Buffer");
		pageLookup.Add(0x3B, "Byte Count");
		pageLookup.Add(0x3C, "Motion Wakeup");
		pageLookup.Add(0x40, "Vx");
		pageLookup.Add(0x41, "Vy");
		pageLookup.Add(0x42, "Vz");
		pageLookup.Add(0x43, "Vbrx");
		pageLookup.Add(0x44, "Vbry");
		pageLookup.Add(0x45, "Vbrz");
		pageLookup.Add(0x46, "Vno");
	
		pageLookup.Add(0x80, "System Control");
		pageLookup.Add(0x81, "System Power Down");
		pageLookup.Add(0x82, "System Sleep");
		pageLookup.Add(0x83, "System Wake Up");
		pageLookup.Add(0x84, "System Context Menu");
		pageLookup.Add(0x85, "System Main Menu");
		pageLookup.Add(0x86, "System App Menu");
		pageLookup.Add(0x87, "System Menu Help");
		pageLookup.Add(0x88, "System Menu Exit");
		pageLookup.Add(0x89, "System Menu Select");
		pageLookup.Add(0x8A, "System Menu Right");
		pageLookup.Add(0x8B, "System Menu Left");
		pageLookup.Add(0x8C, "System Menu Up");
		pageLookup.Add(0x8D, "System Menu Down");
	
		pageLookup.Add(0x90, "D-pad Up");
		pageLookup.Add(0x91, "D-pad Down");
		pageLookup.Add(0x92, "D-pad Right");
		pageLookup.Add(0x93, "D-pad Left");
	
		return tables;
	}

	UsagePage[] lookupTables;
}

/// <summary>
/// Id is matched against the requested page; Name is not read by the lookup.
/// </summary>
internal class UsagePage {
	public uint Id;
	public string Name;
	public System.Collections.Generic.Dictionary<uint, string> Usages;
}
