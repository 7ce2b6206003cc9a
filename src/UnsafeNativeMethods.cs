/*
 * Asks Windows for details of the system OEM code page through GetCPInfoExW. A failed call becomes
 * an InvalidOperationException that carries the Win32 error code.
 */
using System;
using System.Runtime.InteropServices;
namespace SourceBuilderTool {
    public static class UnsafeNativeMethods {
        /// <summary>
        /// The Windows CP_OEMCP value, which requests the system OEM code page rather than a
        /// specific numbered one.
        /// </summary>
        const int CP_OEMCP = 1;

        [DllImport("kernel32.dll", EntryPoint = "GetCPInfoExW", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern int GetCPInfoExW(int CodePage, int dwFlags, out CPINFOEXW lpCPInfoEx);

        public static CPINFOEXW GetCPInfoExWSafe() {
            CPINFOEXW cpinfoEx = new CPINFOEXW();
            if (UnsafeNativeMethods.GetCPInfoExW(CP_OEMCP, 0, out cpinfoEx) == 0)
                throw new InvalidOperationException("The GetCPInfoEx function returns error code " + Marshal.GetLastWin32Error());
            else
                return cpinfoEx;
        }
        /// <summary>
        /// Field order and fixed array sizes follow the native CPINFOEXW layout, so the marshaler
        /// can fill this struct directly from the call.
        /// </summary>
        public struct CPINFOEXW {
            public int MaxCharSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] DefaultChar;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] LeadByte;
            public short UnicodeDefaultChar;
            public int CodePage;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
            public short[] CodePageName;
        }
    }
}
