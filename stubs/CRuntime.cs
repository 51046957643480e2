// Stand-in for the C runtime and the C++ library.
using System;
using System.Runtime.InteropServices;

internal static unsafe partial class Module1 {
    public static void adb(SByte* buffer) {
        Marshal.FreeHGlobal(new IntPtr(buffer));
    }

    public static void adh(std.NativeCopyHelper* target, std.NativeCopyHelper* source) {
        *target = *source;
    }

    public static void zh(std.NativeMoveHelper* target, std.NativeMoveHelper* source) {
        *target = *source;
    }
}
