using System;
using System.Runtime.InteropServices;
using Rewired.Utils.Classes.Data;

/// <summary>
/// libc select over an fd_set: a bit array of FdSetSize descriptors held in native longs.
/// </summary>
internal static class LinuxEventReader {

    private const int FdSetSize = 1024;

    static LinuxEventReader() {
        LibcResolver.Register();
    }

    public static NativeBuffer CreateFdSet() {
        return new NativeBuffer(FdSetSize / 8);
    }

    public static void ClearFdSet(NativeBuffer fdSet) {
        IntPtr ptr = (IntPtr)fdSet;
        for (int i = 0; i < fdSet.Length; i++) {
            Marshal.WriteByte(ptr, i, 0);
        }
    }

    public static void AddToFdSet(int fd, NativeBuffer fdSet) {
        if (fd < 0 || fd >= FdSetSize) return;
        IntPtr word = (IntPtr)fdSet + (fd / HidNativeMath.BitsPerLong) * HidNativeMath.BytesPerLong;
        long bits = (long)Marshal.ReadIntPtr(word);
        bits |= 1L << (fd % HidNativeMath.BitsPerLong);
        Marshal.WriteIntPtr(word, (IntPtr)bits);
    }

    public static bool IsInFdSet(int fd, NativeBuffer fdSet) {
        if (fd < 0 || fd >= FdSetSize) return false;
        return HidNativeMath.IsBitSet(fd, (IntPtr)fdSet);
    }

    /// <summary>
    /// Returns the number of ready descriptors, 0 on timeout, or -1 on error. The sets are
    /// rewritten to hold only the ready descriptors.
    /// </summary>
    public static int Select(int nfds, IntPtr readFds, IntPtr writeFds, IntPtr exceptFds, IntPtr timeout) {
        return select(nfds, readFds, writeFds, exceptFds, timeout);
    }

    [DllImport(LibcResolver.LibraryName, SetLastError = true)]
    private static extern int select(int nfds, IntPtr readFds, IntPtr writeFds, IntPtr exceptFds, IntPtr timeout);
}

/// <summary>
/// struct timeval: seconds and microseconds, each a native long.
/// </summary>
internal static class TimeValue {

    public static class Layout {
        public static readonly int Size = 2 * IntPtr.Size;
    }
}
