using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Rewired;
using UnityEngine;
using Xunit;

// The Linux joystick back-end (Rewired/Linux) as the Rewired stand-in starts it, against a fake evdev gamepad
// that umockdev puts in /sys and /dev (test data in LinuxJoystick/). The test process must run under
// umockdev's preload with DOTNET_EnableDiagnostics=0, e.g.
//   DOTNET_EnableDiagnostics=0 umockdev-wrapper dotnet test --no-build tests/Game.Tests

[CollectionDefinition("LinuxJoystick", DisableParallelization = true)]
public class LinuxJoystickCollection {
}

/// <summary>
/// The collection turns off parallel runs because these tests change environment variables and the
/// static Application paths, which every test in the process shares.
/// </summary>
[Collection("LinuxJoystick")]
public class LinuxJoystickTests : IDisposable {
	private readonly IntPtr _testbed;
	private readonly string _persistentPath;
	/// <summary>
	/// Field initializers run before the constructor body, so the caller's REWIRED_PLATFORM and the
	/// game's two paths are captured before the constructor overwrites them.
	/// </summary>
	private readonly string _platform = Environment.GetEnvironmentVariable("REWIRED_PLATFORM");
	private readonly string _dataPath = Application.dataPath;
	private readonly string _gamePersistentDataPath = Application.persistentDataPath;

	public LinuxJoystickTests() {
		string preload = Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "";
		// Without umockdev's preload, the fake /sys and /dev of the test bed are not what the
		// process sees.
		Assert.True(preload.Contains("umockdev"), "run the tests under umockdev-wrapper with DOTNET_EnableDiagnostics=0");
		Environment.SetEnvironmentVariable("REWIRED_PLATFORM", "linux");
		// The stand-in core looks for the platform input manager in the loaded assemblies; in the
		// game's process the game's own assembly is always loaded.
		Assert.NotNull(typeof(ControlAdapter).Assembly);
		Engine.Reset();
		// The game's input map, with no saved one.
		Application.dataPath = Path.Combine(DataDir(), "..", "..", "..", "Assets");
		// A new 32-digit hex name per test instance; the directory is only created later by tests
		// that need it, which is why Dispose checks that it exists.
		_persistentPath = Path.Combine(Path.GetTempPath(), "linuxjoystick-" + Guid.NewGuid().ToString("N"));
		Application.persistentDataPath = _persistentPath;
		_testbed = Umockdev.umockdev_testbed_new();
	}

	public void Dispose() {
		Engine.Reset();
		Umockdev.g_object_unref(_testbed);
		Environment.SetEnvironmentVariable("REWIRED_PLATFORM", _platform);
		Application.dataPath = _dataPath;
		Application.persistentDataPath = _gamePersistentDataPath;
		// Deleted recursively, together with any patched ioctl file or key script written into it.
		if (Directory.Exists(_persistentPath)) Directory.Delete(_persistentPath, true);
	}

	[Fact]
	public void DiscoversTheGamepadWithItsElements() {
		// Pad 7 appears as /sys/devices/virtual/input/input7 with the node /dev/input/event7.
		AddGamepad(7);
		IList<Joystick> joysticks = ReInput.controllers.Joysticks;
		Assert.Single(joysticks);
		Joystick pad = joysticks[0];
		Assert.Equal("Test Gamepad", pad.name);
		Assert.Equal(6, pad.axisCount);
		// 11 buttons, then the hat as four direction buttons.
		Assert.Equal(11 + 4, pad.buttonCount);
		// The id is kept so the test can check that three more frames still map it to the same
		// Joystick object.
		int id = pad.id;
		Engine.Run(3);
		Assert.Same(pad, ReInput.controllers.GetJoystick(id));
		// Its vendor and product ids (1234:5678) are read: SDL's ignore list leaves it out.
		Engine.Reset();
		// The core starts again after the Reset, this time with the pad's vendor and product ids
		// on SDL's ignore list.
		Environment.SetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES", "0x1234/0x5678");
		try {
			Assert.Empty(ReInput.controllers.Joysticks);
		} finally {
			// Cleared in finally so a failed assertion cannot hide the pad from later tests.
			Environment.SetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES", null);
		}
	}

	[Fact]
	public void StickAndButtonOnTheDeviceDriveTheGamesActions() {
		AddGamepad(7);
		ControlAdapter control = new GameObject("control").AddComponent<ControlAdapter>();
		// One step lets the core read the scripted events before the values are checked.
		Engine.Step();
		// The event script pushes ABS_X to 24000 (of -32768..32767) and presses BTN_SOUTH: the
		// joystick's Axis 1 and Button 1, which the game's map binds to Move Horizontally and Jump.
		Joystick pad = ReInput.controllers.Joysticks[0];
		// Worked through: (24000 + 32768) / 65535 = 0.86622, times 2 minus 1 gives 0.73245,
		// checked to 3 decimals.
		Assert.Equal((24000f + 32768f) / 65535f * 2f - 1f, pad.GetAxis(0), 3);
		Assert.True(pad.GetButton(0));
		Assert.True(control.JUMP_PRESSED);
		Assert.True(control.JUMP_HELD);
		Assert.Equal(pad.GetAxis(0), control.LEFT_RIGHT_AXIS, 3);
	}

	[Fact]
	public void ARelativeXAxisBesideTheStickKeepsThePadAndItsStick() {
		// The pad also reports REL_X, code 0 as the stick's ABS_X: both axes come up, the stick still moves.
		AddGamepad(7, relX: true);
		Joystick pad = Assert.Single(ReInput.controllers.Joysticks);
		// Six absolute axes plus REL_X.
		Assert.Equal(7, pad.axisCount);
		Engine.Step();
		Assert.Equal((24000f + 32768f) / 65535f * 2f - 1f, pad.GetAxis(0), 3);
	}

	[Fact]
	public void HotPlugRaisesConnectAndDisconnectAndKeepsTheId() {
		Assert.Empty(ReInput.controllers.Joysticks);
		var connected = new List<int>();
		// The handler stays subscribed, so connected receives the id of every connect.
		ReInput.ControllerConnectedEvent += e => connected.Add(e.controllerId);

		AddGamepad(7);
		// The uevent is what the core's udev monitor sees; adding the device alone does not tell
		// it.
		Umockdev.umockdev_testbed_uevent(_testbed, "/sys/devices/virtual/input/input7/event7", "add");
		RunUntil(() => connected.Count == 1);
		int id = connected[0];

		Umockdev.umockdev_testbed_uevent(_testbed, "/sys/devices/virtual/input/input7/event7", "remove");
		// The uevent comes first, then the sysfs entry is taken away.
		Umockdev.umockdev_testbed_remove_device(_testbed, "/sys/devices/virtual/input/input7");
		// The disconnect takes the joystick out of Rewired's list.
		RunUntil(() => ReInput.controllers.Joysticks.Count == 0);

		// Plugged in again it gets a new event node, as on a real machine, and keeps its id.
		AddGamepad(8);
		// With number 8 the node is event8 with minor 72, a device the core has not seen before.
		Umockdev.umockdev_testbed_uevent(_testbed, "/sys/devices/virtual/input/input8/event8", "add");
		RunUntil(() => connected.Count == 2);
		Assert.Equal(id, connected[1]);
		Assert.Equal(id, ReInput.controllers.Joysticks[0].id);
	}

	[Fact]
	public void SetVibrationUploadsAnFFRumbleEffectAndPlaysIt() {
		// Unscripted: no ioctl answers or events are loaded, so FakeEvdev can attach its own
		// handler to the node.
		AddGamepad(7, false);
		FakeEvdev.Attach(_testbed, "/dev/input/event7", Path.Combine(DataDir(), "gamepad.ioctl"));
		Joystick pad = ReInput.controllers.Joysticks[0];
		// Motor 0 is the strong one: 0.5 × 65535 truncates to 32767, and 0.25 on motor 1 gives the
		// weak 16383.
		pad.SetVibration(0, 0.5f);
		pad.SetVibration(1, 0.25f);
		Engine.Step();
		// ioctl(EVIOCSFF) got a struct ff_effect: FF_RUMBLE, id -1 (new), strong and weak magnitude.
		byte[] effect = FakeEvdev.UploadedEffect;
		Assert.NotNull(effect);
		// In struct ff_effect the type (0x50, FF_RUMBLE) sits at 0 and the id at 2. The effect
		// union starts at 16, which puts the strong magnitude there and the weak one at 18.
		Assert.Equal(0x50, BitConverter.ToUInt16(effect, 0));
		Assert.Equal(-1, BitConverter.ToInt16(effect, 2));
		Assert.Equal(32767, BitConverter.ToUInt16(effect, 16));
		Assert.Equal(16383, BitConverter.ToUInt16(effect, 18));
		// Then write() of a struct input_event plays the id the upload returned: EV_FF, id, 1.
		byte[] play = Assert.Single(FakeEvdev.Writes);
		// A 64-bit struct input_event is a 16-byte timeval, then type (21, EV_FF) at 16, code (the
		// effect id) at 18 and value at 20.
		Assert.Equal(24, play.Length);
		Assert.Equal(21, BitConverter.ToUInt16(play, 16));
		Assert.Equal(FakeEvdev.EffectId, BitConverter.ToInt16(play, 18));
		Assert.Equal(1, BitConverter.ToInt32(play, 20));
	}

	[Fact]
	public void StartsAndStopsCleanlyWithNoDevice() {
		Assert.Empty(ReInput.controllers.Joysticks);
		Engine.Run(5);
		Assert.Empty(ReInput.controllers.Joysticks);
		// udev was opened and its monitor thread runs; stopping joins it.
		var monitor = (Thread)Field(FindInputManagerLinux(), "thread");
		Assert.True(monitor.IsAlive);
		Engine.Reset();
		Assert.False(monitor.IsAlive);
	}

	[Fact]
	public void TheStartReadsThePadThroughTheOsBackEndByDefaultAndExitsAtItsEnd() {
		// The start as a program, with no REWIRED_PLATFORM, seeing this test bed's gamepad (its Button 1 held).
		AddGamepad(7);
		Directory.CreateDirectory(_persistentPath);
		string keys = Path.Combine(_persistentPath, "keys.txt");
		// The key script is written into the save directory and handed to the game with --keys.
		File.WriteAllText(keys, "250 dump\n");
		// The dotnet host path comes from the test run when it is set; otherwise dotnet is looked
		// up on PATH.
		var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true };
		foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Game.dll"), "--keys", keys, "--save-dir", _persistentPath }) start.ArgumentList.Add(arg);
		// With the variable gone, the start has to pick its back-end by itself.
		start.Environment.Remove("REWIRED_PLATFORM");
		// UMOCKDEV_DIR points the child's inherited umockdev preload at this test bed's root, so
		// the child sees the same pad.
		start.Environment["UMOCKDEV_DIR"] = Marshal.PtrToStringUTF8(Umockdev.umockdev_testbed_get_root_dir(_testbed));
		using Process game = Process.Start(start);
		// Standard output is drained while the test waits, so the child cannot stall on a full
		// pipe.
		Task<string> output = game.StandardOutput.ReadToEndAsync();
		bool exited = game.WaitForExit(30000);
		// Kill(true) also ends the child's own children before the assertion fails.
		if (!exited) game.Kill(true);
		Assert.True(exited, "the start did not end");
		Assert.Equal(0, game.ExitCode);
		// The title's prompt names a joystick button: the game reads the pad.
		Assert.Contains("InfoText (-16.7, 16.2): Press <sprite=48><sprite=41><#fffffe>Button 3", output.Result);
	}

	private void AddGamepad(int number, bool scripted = true, bool relX = false) {
		string dir = DataDir();
		// The template's placeholders take the pad's number and evdev minor 64 + number, so pad 7
		// gets minor 71.
		string device = File.ReadAllText(Path.Combine(dir, "gamepad.umockdev")).Replace("@N@", number.ToString()).Replace("@MINOR@", (64 + number).ToString());
		string node = "/dev/input/event" + number;
		string ioctl = Path.Combine(dir, "gamepad.ioctl");
		if (relX) {
			// EV_REL and REL_X set in the sysfs description and in the EVIOCGBIT answers.
			device = device.Replace("ev=20000b", "ev=20000f").Replace("rel=0", "rel=1");
			Directory.CreateDirectory(_persistentPath);
			// The patched ioctl answers go to the temp directory, so the shared test data stays as
			// it is.
			ioctl = Path.Combine(_persistentPath, "gamepad.ioctl");
			File.WriteAllText(ioctl, File.ReadAllText(Path.Combine(dir, "gamepad.ioctl")).Replace("EVIOCGBIT(0) 8 0B", "EVIOCGBIT(0) 8 0F").Replace("EVIOCGBIT(2) 8 00", "EVIOCGBIT(2) 8 01"));
		}
		// The umockdev calls return a gboolean, which is nonzero on success.
		Assert.True(Umockdev.umockdev_testbed_add_from_string(_testbed, device, IntPtr.Zero) != 0);
		if (!scripted) return;
		Assert.True(Umockdev.umockdev_testbed_load_ioctl(_testbed, node, ioctl, IntPtr.Zero) != 0);
		Assert.True(Umockdev.umockdev_testbed_load_evemu_events(_testbed, node, Path.Combine(dir, "gamepad.events"), IntPtr.Zero) != 0);
	}

	// The monitor thread looks for udev events every 250 ms.
	private static void RunUntil(Func<bool> done) {
		// The deadline is 10 seconds; each pass steps the engine and sleeps 20 ms so the 250 ms
		// monitor has time to act.
		DateTime end = DateTime.UtcNow.AddSeconds(10);
		while (!done()) {
			Assert.True(DateTime.UtcNow < end, "timed out");
			Engine.Step();
			Thread.Sleep(20);
		}
	}

	// The InputManager_Linux the running core holds, found through the core's fields.
	private static object FindInputManagerLinux() {
		// A breadth-first walk over the object graph, starting at every static field of ReInput.
		var pending = new Queue<object>();
		// Seen compares by reference, so cycles in the graph end the walk instead of looping.
		var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
		foreach (FieldInfo field in typeof(ReInput).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
			pending.Enqueue(field.GetValue(null));
		}
		while (pending.Count > 0) {
			object obj = pending.Dequeue();
			// Strings, delegates, primitives, nulls and objects already visited are skipped.
			if (obj == null || obj is string || obj is Delegate || obj.GetType().IsPrimitive || !seen.Add(obj)) continue;
			if (obj.GetType().Name == "InputManager_Linux") return obj;
			// Collections are expanded into their elements, and their own fields are not followed.
			if (obj is System.Collections.IEnumerable items) {
				foreach (object item in items) pending.Enqueue(item);
				continue;
			}
			for (Type type = obj.GetType(); type != null; type = type.BaseType) {
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Value-type fields are not followed, so references held inside structs are
					// never reached.
					if (!field.FieldType.IsValueType) pending.Enqueue(field.GetValue(obj));
				}
			}
		}
		// Reached when no object in the graph has that type name, for example when the core did
		// not start the Linux back-end.
		throw new InvalidOperationException("no InputManager_Linux is running");
	}

	private static object Field(object obj, string name) {
		// GetField does not return private fields declared in base classes, so each base type is
		// searched in turn.
		for (Type type = obj.GetType(); type != null; type = type.BaseType) {
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (field != null) return field.GetValue(obj);
		}
		throw new MissingFieldException(obj.GetType().Name, name);
	}

	private static string DataDir([CallerFilePath] string path = "") {
		// CallerFilePath is filled in at compile time with this source file's path, so the data is
		// found beside the source and not in the build output.
		return Path.Combine(Path.GetDirectoryName(path), "LinuxJoystick");
	}

	// umockdev has no EVIOCSFF, so for the rumble test the device's ioctls, reads and writes are
	// answered here through umockdev's ioctl handler: the ioctls from gamepad.ioctl, EVIOCSFF by
	// keeping the effect and giving it an id, reads with no event, writes kept.
	private static unsafe class FakeEvdev {
		/// <summary>
		/// Written into the uploaded effect as the id the caller gets back.
		/// </summary>
		public const short EffectId = 3;
		public static byte[] UploadedEffect;
		public static List<byte[]> Writes = new List<byte[]>();
		/// <summary>
		/// Keyed by the full ioctl request number; Results holds the return value recorded for the
		/// same request.
		/// </summary>
		private static readonly Dictionary<ulong, byte[]> Answers = new Dictionary<ulong, byte[]>();
		private static readonly Dictionary<ulong, int> Results = new Dictionary<ulong, int>();
		// UMockdevIoctlData: a GObject, then guint8* data and gint data_len.
		private static readonly int DataOffset = IntPtr.Size == 8 ? 24 : 12;

		private static ulong Request(uint dir, int nr, int size) {
			// This is Linux's _IOC layout, with dir in bits 30–31, size in 16–29, type 'E' in 8–15
			// and nr in 0–7. For example, Request(2, 0x20, 8), which is EVIOCGBIT(0) of 8 bytes,
			// gives 0x80084520.
			return (dir << 30) | ((uint)size << 16) | ((uint)'E' << 8) | (uint)nr;
		}

		public static void Attach(IntPtr testbed, string node, string ioctlFile) {
			// All static state is reset, so each Attach starts with no effect, no writes and only
			// this file's answers.
			UploadedEffect = null;
			Writes = new List<byte[]>();
			Answers.Clear();
			Results.Clear();
			foreach (string line in File.ReadAllLines(ioctlFile)) {
				string[] cells = line.Split(' ');
				// Only lines of the form name result hex are used, and lines starting with @ are
				// skipped.
				if (cells.Length != 3 || line.StartsWith("@")) continue;
				byte[] data = Convert.FromHexString(cells[2]);
				string name = cells[0];
				// "EVIOCGBIT(2)" gives 2, and names with no parentheses give 0.
				int arg = name.Contains("(") ? int.Parse(name.Substring(name.IndexOf('(') + 1).TrimEnd(')')) : 0;
				ulong request;
				// Only these four request kinds are built; any other name in the file is skipped.
				if (name.StartsWith("EVIOCGBIT(")) request = Request(2, 0x20 + arg, data.Length);
				else if (name.StartsWith("EVIOCGABS(")) request = Request(2, 0x40 + arg, data.Length);
				else if (name.StartsWith("EVIOCGKEY(")) request = Request(2, 0x18, data.Length);
				else if (name == "EVIOCGEFFECTS") request = Request(2, 0x84, data.Length);
				else continue;
				Answers[request] = data;
				Results[request] = int.Parse(cells[1]);
			}
			IntPtr handler = Umockdev.umockdev_ioctl_base_new();
			// Each callback is passed to GObject's signal as a native function pointer to an
			// UnmanagedCallersOnly method.
			Umockdev.g_signal_connect_data(handler, "handle-ioctl", (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, int>)&OnIoctl, IntPtr.Zero, IntPtr.Zero, 0);
			Umockdev.g_signal_connect_data(handler, "handle-read", (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, int>)&OnRead, IntPtr.Zero, IntPtr.Zero, 0);
			Umockdev.g_signal_connect_data(handler, "handle-write", (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, int>)&OnWrite, IntPtr.Zero, IntPtr.Zero, 0);
			Assert.True(Umockdev.umockdev_testbed_attach_ioctl(testbed, node, handler, IntPtr.Zero) != 0);
		}

		[UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
		private static int OnIoctl(IntPtr handler, IntPtr client, IntPtr userData) {
			ulong request = (ulong)Umockdev.umockdev_ioctl_client_get_request(client);
			IntPtr arg = Umockdev.umockdev_ioctl_client_get_arg(client);
			byte[] answer;
			// Request(1, 0x80, 48) is EVIOCSFF: a write of a 48-byte struct ff_effect.
			if (request == Request(1, 0x80, 48)) {
				IntPtr effect = Marshal.ReadIntPtr(Umockdev.umockdev_ioctl_data_resolve(arg, UIntPtr.Zero, (UIntPtr)48, IntPtr.Zero), DataOffset);
				var bytes = new byte[48];
				Marshal.Copy(effect, bytes, 0, bytes.Length);
				UploadedEffect = bytes;
				// The id is stored into the caller's own struct, which is how the back-end learns
				// the id it later plays.
				Marshal.WriteInt16(effect, 2, EffectId);
				Umockdev.umockdev_ioctl_client_complete(client, IntPtr.Zero, 0);
			} else if (Answers.TryGetValue(request, out answer)) {
				IntPtr data = Marshal.ReadIntPtr(Umockdev.umockdev_ioctl_data_resolve(arg, UIntPtr.Zero, (UIntPtr)answer.Length, IntPtr.Zero), DataOffset);
				Marshal.Copy(answer, 0, data, answer.Length);
				// The recorded result from the ioctl file is returned after the answer bytes are
				// copied into the caller's buffer.
				Umockdev.umockdev_ioctl_client_complete(client, (IntPtr)Results[request], 0);
			} else {
				// Any request not known here fails with ENOTTY (25).
				Umockdev.umockdev_ioctl_client_complete(client, (IntPtr)(-1), 25); // ENOTTY
			}
			// Stopping the emission and returning 1 mark the call as handled.
			Umockdev.g_signal_stop_emission_by_name(handler, "handle-ioctl");
			return 1;
		}

		[UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
		private static int OnRead(IntPtr handler, IntPtr client, IntPtr userData) {
			// Every read fails with EAGAIN (11), so the pad never delivers an event.
			Umockdev.umockdev_ioctl_client_complete(client, (IntPtr)(-1), 11); // EAGAIN: no events
			Umockdev.g_signal_stop_emission_by_name(handler, "handle-read");
			return 1;
		}

		[UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
		private static int OnWrite(IntPtr handler, IntPtr client, IntPtr userData) {
			IntPtr arg = Umockdev.umockdev_ioctl_client_get_arg(client);
			int length = Marshal.ReadInt32(arg, DataOffset + IntPtr.Size);
			var bytes = new byte[length];
			Marshal.Copy(Marshal.ReadIntPtr(arg, DataOffset), bytes, 0, length);
			// Each write's bytes are kept in order, with a lock on the list.
			lock (Writes) Writes.Add(bytes);
			// The full length is reported as written.
			Umockdev.umockdev_ioctl_client_complete(client, (IntPtr)length, 0);
			Umockdev.g_signal_stop_emission_by_name(handler, "handle-write");
			return 1;
		}
	}

	private static class Umockdev {
		/// <summary>
		/// Loaded by soname, so the tests need umockdev and GObject installed.
		/// </summary>
		private const string Lib = "libumockdev.so.0";
		private const string GObject = "libgobject-2.0.so.0";

		[DllImport(Lib)] public static extern IntPtr umockdev_testbed_new();
		[DllImport(Lib)] public static extern IntPtr umockdev_testbed_get_root_dir(IntPtr testbed);
		[DllImport(Lib)] public static extern int umockdev_testbed_add_from_string(IntPtr testbed, [MarshalAs(UnmanagedType.LPUTF8Str)] string data, IntPtr error);
		[DllImport(Lib)] public static extern int umockdev_testbed_load_ioctl(IntPtr testbed, [MarshalAs(UnmanagedType.LPUTF8Str)] string dev, [MarshalAs(UnmanagedType.LPUTF8Str)] string file, IntPtr error);
		[DllImport(Lib)] public static extern int umockdev_testbed_load_evemu_events(IntPtr testbed, [MarshalAs(UnmanagedType.LPUTF8Str)] string dev, [MarshalAs(UnmanagedType.LPUTF8Str)] string file, IntPtr error);
		[DllImport(Lib)] public static extern void umockdev_testbed_uevent(IntPtr testbed, [MarshalAs(UnmanagedType.LPUTF8Str)] string devpath, [MarshalAs(UnmanagedType.LPUTF8Str)] string action);
		[DllImport(Lib)] public static extern void umockdev_testbed_remove_device(IntPtr testbed, [MarshalAs(UnmanagedType.LPUTF8Str)] string syspath);
		[DllImport(Lib)] public static extern IntPtr umockdev_ioctl_base_new();
		[DllImport(Lib)] public static extern int umockdev_testbed_attach_ioctl(IntPtr testbed, [MarshalAs(UnmanagedType.LPUTF8Str)] string dev, IntPtr handler, IntPtr error);
		[DllImport(Lib)] public static extern UIntPtr umockdev_ioctl_client_get_request(IntPtr client);
		[DllImport(Lib)] public static extern IntPtr umockdev_ioctl_client_get_arg(IntPtr client);
		[DllImport(Lib)] public static extern IntPtr umockdev_ioctl_data_resolve(IntPtr data, UIntPtr offset, UIntPtr length, IntPtr error);
		[DllImport(Lib)] public static extern void umockdev_ioctl_client_complete(IntPtr client, IntPtr result, int errno);
		[DllImport(GObject)] public static extern void g_object_unref(IntPtr obj);
		[DllImport(GObject)] public static extern UIntPtr g_signal_connect_data(IntPtr instance, [MarshalAs(UnmanagedType.LPUTF8Str)] string signal, IntPtr handler, IntPtr data, IntPtr destroyData, int flags);
		[DllImport(GObject)] public static extern void g_signal_stop_emission_by_name(IntPtr instance, [MarshalAs(UnmanagedType.LPUTF8Str)] string signal);
	}
}
