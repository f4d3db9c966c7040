// Stands in for macOS's system frameworks (IOKit, CoreFoundation, ForceFeedback) that Rewired's
// macOS back-end calls: off macOS their paths load the C stand-in libfakemac.so
// (stubs/native/fakemac), found through the FAKEMAC_LIB variable, beside the program, or in the
// source tree above it. Installed when this library loads; on macOS the real frameworks load
// first and this is never asked. Also the turn of the main thread's run loop that a macOS player
// makes each frame.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace Rewired.OSX {
	public static class OsxFrameworks {
		public const string ControlLibrary = "fakemac";
		private const string FrameworksPath = "/System/Library/Frameworks/";
		private const string CoreFoundation = FrameworksPath + "CoreFoundation.framework/CoreFoundation";
		private static IntPtr _library, _defaultMode;
		private static int _turns;

		[DllImport(CoreFoundation)]
		private static extern int CFRunLoopRunInMode(IntPtr mode, double seconds, byte returnAfterSourceHandled);

		// Turns the calling thread's run loop in the default mode, without waiting, once for each
		// frame since the last call: a macOS player turns its main thread's every frame from the
		// first, so the frames before the input started get their turns now. The HID callbacks
		// scheduled on it fire in it.
		internal static void TurnRunLoop() {
			if (_defaultMode == IntPtr.Zero) _defaultMode = Marshal.ReadIntPtr(NativeLibrary.GetExport(NativeLibrary.Load(CoreFoundation, typeof(OsxFrameworks).Assembly, null), "kCFRunLoopDefaultMode"));
			do CFRunLoopRunInMode(_defaultMode, 0, 1); while (++_turns < UnityEngine.Time.frameCount);
		}

		[ModuleInitializer]
		internal static void Install() {
			// Asked only for libraries the default search did not find, by DllImport and by
			// NativeLibrary.Load(name, assembly, path) alike, so the functions and the data symbols
			// come from one loaded library.
			AssemblyLoadContext.Default.ResolvingUnmanagedDll += Resolve;
		}

		private static IntPtr Resolve(Assembly assembly, string name) {
			if (!name.StartsWith(FrameworksPath, StringComparison.Ordinal) && name != ControlLibrary) return IntPtr.Zero;
			if (_library != IntPtr.Zero) return _library;
			string path = FindLibrary();
			if (path == null) return IntPtr.Zero;
			_library = NativeLibrary.Load(path);
			return _library;
		}

		private static string FindLibrary() {
			string path = Environment.GetEnvironmentVariable("FAKEMAC_LIB");
			if (!string.IsNullOrEmpty(path) && File.Exists(path)) return path;
			path = Path.Combine(AppContext.BaseDirectory, "libfakemac.so");
			if (File.Exists(path)) return path;
			for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent) {
				path = Path.Combine(dir.FullName, "stubs", "native", "fakemac", "libfakemac.so");
				if (File.Exists(path)) return path;
			}
			return null;
		}
	}
}
