/*
 * Checks the kernel32-named wrappers on a system that provides libc.so.6. Loading an existing
 * library or export gives a nonzero handle and a missing one gives zero. SetErrorMode returns the
 * mode that was in effect before the call.
 */
using System;
using appupdatercommon.native.kernel32;
using Xunit;

namespace appupdatercommon.tests
{
    public class NativeMethodsTests
    {
        [Fact]
        public void LoadLibraryAndGetProcAddressFindWhatExists()
        {
            IntPtr libc = NativeMethods.LoadLibrary("libc.so.6");

            Assert.NotEqual(IntPtr.Zero, libc);
            Assert.NotEqual(IntPtr.Zero, NativeMethods.GetProcAddress(libc, "getpid"));
            Assert.Equal(IntPtr.Zero, NativeMethods.GetProcAddress(libc, "no_such_export"));
            Assert.Equal(IntPtr.Zero, NativeMethods.LoadLibrary("libno_such_library.so"));
        }

        [Fact]
        public void SetErrorModeReturnsThePreviousModeAndGetErrorModeReadsTheNewOne()
        {
            uint previous = NativeMethods.GetErrorMode();

            Assert.Equal(previous, NativeMethods.SetErrorMode(NativeMethods.SEM_FAILCRITICALERRORS));
            Assert.Equal(NativeMethods.SEM_FAILCRITICALERRORS, NativeMethods.GetErrorMode());

            // Puts the earlier mode back so that other tests start from it.
            NativeMethods.SetErrorMode(previous);
        }
    }
}
