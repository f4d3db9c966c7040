// The macOS HID joystick back-end (Rewired/OSX) run as the Rewired stand-in drives it (REWIRED_PLATFORM=osx),
// on the IOKit/CoreFoundation/ForceFeedback stand-in libfakemac.so (stubs/native/fakemac), whose
// control API plays the OS: it plugs fake devices in and out and moves their elements. The host
// turns the run loop each frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// Putting these tests in the Engine collection makes xUnit run them one at a time with the other
/// engine tests, since each one resets and steps the same static engine and the same fake OS.
/// </summary>
[Collection("Engine")]
public class MacHidTests : IDisposable {
	/// <summary>
	/// Bindings to libfakemac's control API: fakemac_device_create returns a uint service handle,
	/// and each later call names its element by the cookie it was given when added.
	/// </summary>
	private static class FakeMac {
		[DllImport("fakemac")] public static extern uint fakemac_device_create(string product, string manufacturer, string serial, string transport, long vendorId, long productId, long version, long locationId, long usagePage, long usage, string ioClass, int ffAxes);
		[DllImport("fakemac")] public static extern int fakemac_device_add_element(uint service, uint parentCookie, uint cookie, uint type, uint usagePage, uint usage, uint reportSize, long min, long max, string name);
		[DllImport("fakemac")] public static extern void fakemac_attach(uint service);
		[DllImport("fakemac")] public static extern void fakemac_detach(uint service);
		[DllImport("fakemac")] public static extern int fakemac_set_value(uint service, uint cookie, long value);
		[DllImport("fakemac")] public static extern int fakemac_escape_count(uint service);
		[DllImport("fakemac")] public static extern int fakemac_escape_get(uint service, int index, out uint command, out uint inSize, byte[] bytes);
		[DllImport("fakemac")] public static extern void fakemac_reset();
	}

	// Element cookies of the fake game pad.
	private const uint PadCollection = 1, AxisX = 2, AxisY = 3, Hat = 4, Button1 = 5;
	/// <summary>
	/// Matches the "Ignored Pad" (vendor 0xbeef, product 0x0001) in PadOnTheSdlIgnoreListIsLeftOut;
	/// the "Kept Pad" there differs only in its product 0x0002.
	/// </summary>
	private const string IgnoredVidPid = "0xbeef/0x0001";
	private readonly string _persistentPath;

	/// <summary>
	/// A static constructor runs before the first test instance is built, so the variable is
	/// already set when the list is read; setting it in the per-test constructor could come after
	/// that read.
	/// </summary>
	static MacHidTests() {
		// SDL's ignore list is read once, at the first scan.
		Environment.SetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES", IgnoredVidPid);
	}

	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets its own temporary
	/// persistent-data folder and starts with no fake devices and a fresh engine.
	/// </summary>
	public MacHidTests() {
		// The input map that ships with the game (Assets/Rewired/input_map.csv).
		Application.dataPath = Path.Combine(RepoRoot(), "Assets");
		_persistentPath = Path.Combine(Path.GetTempPath(), "machid-" + Guid.NewGuid().ToString("N"));
		Application.persistentDataPath = _persistentPath;
		Environment.SetEnvironmentVariable("REWIRED_PLATFORM", "osx");
		FakeMac.fakemac_reset();
		Engine.Reset();
	}

	/// <summary>
	/// Undoes the constructor, so the next test, or another class in the collection, does not
	/// inherit this test's platform setting or fake devices.
	/// </summary>
	public void Dispose() {
		Engine.Reset();
		FakeMac.fakemac_reset();
		Environment.SetEnvironmentVariable("REWIRED_PLATFORM", null);
		if (Directory.Exists(_persistentPath)) Directory.Delete(_persistentPath, true);
	}

	/// <summary>
	/// Walks up from the test binary's folder until it finds one holding Game.csproj; returns null
	/// if none is found.
	/// </summary>
	private static string RepoRoot() {
		string dir = AppContext.BaseDirectory;
		while (dir != null && !File.Exists(Path.Combine(dir, "Game.csproj"))) dir = Path.GetDirectoryName(dir);
		return dir;
	}

	// A USB game pad: one collection with X and Y (0..255), an 8-way hat and four buttons.
	private static uint CreatePad(string product, long vendorId, long productId, string ioClass = null, int ffAxes = 0) {
		// Usage page 1 with usage 5 is the HID Generic Desktop game pad. In the element calls,
		// type 513 is an IOKit collection, 3 an axis, 1 a miscellaneous input and 2 a button.
		// Usages 0x30, 0x31 and 0x39 are X, Y and the hat switch, and usage page 9 holds the
		// buttons.
		uint pad = FakeMac.fakemac_device_create(product, "Maker", "SN-" + product, "USB", vendorId, productId, 0x100, 0x14100000 + vendorId, 1, 5, ioClass, ffAxes);
		FakeMac.fakemac_device_add_element(pad, 0, PadCollection, 513, 1, 5, 0, 0, 0, null);
		FakeMac.fakemac_device_add_element(pad, PadCollection, AxisX, 3, 1, 0x30, 8, 0, 255, "X");
		FakeMac.fakemac_device_add_element(pad, PadCollection, AxisY, 3, 1, 0x31, 8, 0, 255, "Y");
		FakeMac.fakemac_device_add_element(pad, PadCollection, Hat, 1, 1, 0x39, 4, 0, 7, "Hat");
		for (uint i = 0; i < 4; i++) FakeMac.fakemac_device_add_element(pad, PadCollection, Button1 + i, 2, 9, i + 1, 1, 0, 1, null);
		// The pad starts at rest: both axes at 128, the middle of 0..255, and the hat at 8,
		// outside its 0..7 range, so no direction is pressed.
		FakeMac.fakemac_set_value(pad, AxisX, 128);
		FakeMac.fakemac_set_value(pad, AxisY, 128);
		FakeMac.fakemac_set_value(pad, Hat, 8);
		return pad;
	}

	// One frame of the game, with its turn of the OS's run loop.
	private static void Frame() {
		Engine.Step();
	}

	private static void StartInput() {
		// Touching ReInput.players brings up the input system before any pad is attached, so later
		// pads reach it as hot-plugs.
		ReInput.players.GetPlayer(0);
		Frame();
	}

	[Fact]
	public void PluggedPadIsListedOnNextUpdateAndKeepsItsIdWhenPluggedAgain() {
		StartInput();
		var connected = new List<int>();
		// Subscribed after StartInput, so the list only counts connections from here on: one per
		// attach, which gives 2 after the re-plug.
		ReInput.ControllerConnectedEvent += args => connected.Add(args.controllerId);
		uint pad = CreatePad("Hotplug Pad", 0x1234, 0x0001);

		// The pad is not listed when it is attached; it appears after the following frame's
		// update.
		FakeMac.fakemac_attach(pad);
		Frame();
		Joystick joystick = Assert.Single(ReInput.controllers.Joysticks);
		Assert.Equal("Hotplug Pad", joystick.name);
		Assert.Equal(new[] { joystick.id }, connected);

		FakeMac.fakemac_detach(pad);
		Frame();
		Assert.Empty(ReInput.controllers.Joysticks);

		FakeMac.fakemac_attach(pad);
		Frame();
		// The re-plugged pad comes back with the id it had on its first connection.
		Assert.Equal(joystick.id, Assert.Single(ReInput.controllers.Joysticks).id);
		Assert.Equal(2, connected.Count);
	}

	[Fact]
	public void AxisButtonAndHatValuesDriveTheGameControls() {
		ControlAdapter control = new GameObject("control").AddComponent<ControlAdapter>();
		uint pad = CreatePad("Input Pad", 0x1234, 0x0002);
		FakeMac.fakemac_attach(pad);
		Frame();
		Frame();
		Assert.Equal(0f, control.LEFT_RIGHT_AXIS);
		Assert.False(control.JUMP_HELD);

		// 255 is the top of X's 0..255 range, so it reads as full right (1). Button 1 maps to jump
		// in the shipped input map.
		FakeMac.fakemac_set_value(pad, AxisX, 255);
		FakeMac.fakemac_set_value(pad, Button1, 1);
		Frame();
		Assert.Equal(1f, control.LEFT_RIGHT_AXIS);
		Assert.True(control.JUMP_PRESSED);

		// Hat position 6 of 0..7 is left; 8 is centred.
		FakeMac.fakemac_set_value(pad, AxisX, 128);
		FakeMac.fakemac_set_value(pad, Button1, 0);
		// X is back at its centre, so the -1 on the left-right axis comes from the hat alone.
		FakeMac.fakemac_set_value(pad, Hat, 6);
		Frame();
		Assert.False(control.JUMP_HELD);
		Assert.True(control.DPAD_L_HELD);
		Assert.Equal(-1f, control.LEFT_RIGHT_AXIS);
	}

	[Fact]
	public void ButtonOfAPadWithNoSticksDrivesTheGameControls() {
		ControlAdapter control = new GameObject("control").AddComponent<ControlAdapter>();
		// Built by hand with only the collection and one button, with no axes and no hat.
		uint pad = FakeMac.fakemac_device_create("Button Pad", "Maker", "SN-Button Pad", "USB", 0x1234, 0x0004, 0x100, 0x14101234, 1, 5, null, 0);
		FakeMac.fakemac_device_add_element(pad, 0, PadCollection, 513, 1, 5, 0, 0, 0, null);
		FakeMac.fakemac_device_add_element(pad, PadCollection, Button1, 2, 9, 1, 1, 0, 1, null);
		FakeMac.fakemac_attach(pad);
		Frame();
		Frame();

		FakeMac.fakemac_set_value(pad, Button1, 1);
		Frame();
		Assert.True(control.JUMP_PRESSED);
	}

	[Fact]
	public void VibrationReachesAnXbox360DriverPadThroughItsEscape() {
		StartInput();
		// The driver class name and the two force-feedback axes give the pad two motors.
		uint pad = CreatePad("Rumble Pad", 0x045e, 0x028e, "Xbox360ControllerClass", 2);
		FakeMac.fakemac_attach(pad);
		Frame();
		Joystick joystick = Assert.Single(ReInput.controllers.Joysticks);

		// Levels are scaled to a byte: motor 0 at 1 gives 255, and motor 1 at 0.5 gives 127.5,
		// which truncates to the 127 checked below.
		joystick.SetVibration(0, 1f);
		joystick.SetVibration(1, 0.5f);
		Frame();

		// The levels go out from the device's worker thread: a flush escape (command 2) carrying
		// the large and the small motor's level.
		bool found = false;
		// Polls up to 200 times at 10 ms, about two seconds, because the escape is sent from a
		// worker thread rather than within the frame.
		for (int wait = 0; wait < 200 && !found; wait++) {
			for (int i = 0; i < FakeMac.fakemac_escape_count(pad) && !found; i++) {
				var bytes = new byte[2];
				FakeMac.fakemac_escape_get(pad, i, out uint command, out uint inSize, bytes);
				found = command == 2 && bytes[0] == 255 && bytes[1] == 127;
			}
			if (!found) Thread.Sleep(10);
		}
		Assert.True(found);
	}

	[Fact]
	public void PadOnTheSdlIgnoreListIsLeftOut() {
		StartInput();
		uint ignored = CreatePad("Ignored Pad", 0xbeef, 0x0001);
		uint kept = CreatePad("Kept Pad", 0xbeef, 0x0002);
		FakeMac.fakemac_attach(ignored);
		FakeMac.fakemac_attach(kept);
		Frame();
		Assert.Equal("Kept Pad", Assert.Single(ReInput.controllers.Joysticks).name);
	}

	[Fact]
	public void ElementIdentifierShowsThePadAndItsLiveValues() {
		uint pad = CreatePad("Shown Pad", 0x1234, 0x0003);
		FakeMac.fakemac_attach(pad);
		// The pad is attached before the scene boots, so the identifier finds it as device 0.
		Program.Boot(_persistentPath, "ElementIdentifier");
		Program.Run(3);
		Assert.Contains("Current OSX device 0: Shown Pad", Program.Dump());

		FakeMac.fakemac_set_value(pad, AxisX, 255);
		FakeMac.fakemac_set_value(pad, Button1, 1);
		Program.Run(1);
		string dump = Program.Dump();
		Assert.Contains("Stick 0 Axis X: = 65536", dump);
		Assert.Contains("Buttons  = 0", dump);
	}
}
