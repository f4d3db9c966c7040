using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Rewired.Utils.Classes.Data;

/// <summary>
/// libc file calls used on the evdev device nodes: open, fcntl and close.
/// </summary>
internal static class NativeInterop {

    static NativeInterop() {
        LibcResolver.Register();
    }

    public static int Open(string path, int flags, int mode) {
        return open(path, flags, mode);
    }

    /// <summary>
    /// fcntl with an int argument, e.g. command 4 (F_SETFL) and the new file status flags.
    /// </summary>
    public static int SetFileFlags(int fd, int command, int flags) {
        return fcntl(fd, command, flags);
    }

    public static int Close(int fd) {
        return close(fd);
    }

    [DllImport(LibcResolver.LibraryName, SetLastError = true)]
    private static extern int open([MarshalAs(UnmanagedType.LPUTF8Str)] string path, int flags, int mode);

    [DllImport(LibcResolver.LibraryName, SetLastError = true)]
    private static extern int fcntl(int fd, int command, int arg);

    [DllImport(LibcResolver.LibraryName, SetLastError = true)]
    private static extern int close(int fd);
}

/// <summary>
/// libc ioctl, for the evdev requests built by NativeInputDefs.
/// </summary>
internal static class HidNativeApi {

    static HidNativeApi() {
        LibcResolver.Register();
    }

    public static int IoControl(int fd, ulong request, IntPtr data) {
        return ioctl(fd, (UIntPtr)request, data);
    }

    public static int Ioctl(int fd, ulong request, NativeBuffer buffer) {
        return ioctl(fd, (UIntPtr)request, (IntPtr)buffer);
    }

    /// <summary>
    /// For requests that fill a single int, such as EVIOCGEFFECTS.
    /// </summary>
    public static int Ioctl(int fd, ulong request, out long value) {
        int result = 0;
        int ret = ioctl(fd, (UIntPtr)request, ref result);
        value = result;
        return ret;
    }

    [DllImport(LibcResolver.LibraryName, SetLastError = true)]
    private static extern int ioctl(int fd, UIntPtr request, IntPtr data);

    [DllImport(LibcResolver.LibraryName, SetLastError = true)]
    private static extern int ioctl(int fd, UIntPtr request, ref int data);
}

/// <summary>
/// libc read and write on an open device node. Both return the byte count, or -1 (for example
/// with EAGAIN when a non-blocking read finds nothing).
/// </summary>
internal static class NativeFileApi {

    static NativeFileApi() {
        LibcResolver.Register();
    }

    public static int Write(int fd, IntPtr buffer, int length) {
        return (int)write(fd, buffer, (IntPtr)length);
    }

    public static int Read(int fd, IntPtr buffer, int length) {
        return (int)read(fd, buffer, (IntPtr)length);
    }

    [DllImport(LibcResolver.LibraryName, SetLastError = true)]
    private static extern IntPtr write(int fd, IntPtr buffer, IntPtr count);

    [DllImport(LibcResolver.LibraryName, SetLastError = true)]
    private static extern IntPtr read(int fd, IntPtr buffer, IntPtr count);
}

/// <summary>
/// "libc" is looked up in the process's global symbol scope, as a C program's own calls are, so a
/// preloaded library that wraps these calls sees them too. Other libraries load as usual.
/// </summary>
internal static class LibcResolver {

    public const string LibraryName = "libc";

    private static readonly object s_lock = new object();
    private static bool s_registered;

    public static void Register() {
        lock (s_lock) {
            if (s_registered) return;
            s_registered = true;
            try {
                NativeLibrary.SetDllImportResolver(typeof(LibcResolver).Assembly, Resolve);
            } catch (InvalidOperationException) {
                // Another resolver is already set for this assembly; "libc" then loads by name.
            }
        }
    }

    private static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath) {
        if (libraryName != LibraryName) return IntPtr.Zero;
        return NativeLibrary.GetMainProgramHandle();
    }
}
