/*
 * Declares kernel32 imports for loading a native library, finding an exported function by name,
 * and reading or changing the process error mode, plus the flag values that SetErrorMode takes.
 */
using System;
using System.Runtime.InteropServices;

namespace appupdatercommon.native.kernel32
{
    public class NativeMethods
    {
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr LoadLibrary(string libraryName);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr GetProcAddress(IntPtr hModule,
                                                   [MarshalAs(UnmanagedType.LPStr)] string procedureName);

        [DllImport("kernel32")]
        public static extern uint GetErrorMode();

        [DllImport("kernel32")]
        public static extern uint SetErrorMode(uint uMode);

        /// <summary>
        /// These flags combine with bitwise OR, so 0x0001 | 0x8000 gives 0x8001.
        /// </summary>
        public static uint SYSTEM_DEFAULT = 0x0000;
        public static uint SEM_FAILCRITICALERRORS = 0x0001;
        public static uint SEM_NOALIGNMENTFAULTEXCEPT = 0x0004;
        public static uint SEM_NOGPFAULTERRORBOX = 0x0002;
        public static uint SEM_NOOPENFILEERRORBOX = 0x8000;
    }
}
