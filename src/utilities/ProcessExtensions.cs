/*
 * Gets a process's parent id by calling NtQueryInformationProcess with class 0, the
 * basic-information query, into a struct matching its native layout.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace appupdatercommon.utilities
{
	public static class ProcessExtensions
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct ProcessBasicInformation
		{
			internal nint Reserved1;
			internal nint PebBaseAddress;
			internal nint Reserved2_0;
			internal nint Reserved2_1;
			internal nint UniqueProcessId;
			internal nint InheritedFromUniqueProcessId;
		}


		[DllImport("ntdll.dll")]
		private static extern int NtQueryInformationProcess(
			nint processHandle, int processInformationClass,
			ref ProcessBasicInformation processInformation,
			int processInformationLength, out int returnLength);


		public static int? GetParentId(this Process process)
		{
			var pbi = new ProcessBasicInformation();
			// Reading process.Handle needs access to the process, and a non-zero NTSTATUS is
			// returned as null rather than thrown.
			int status = NtQueryInformationProcess(process.Handle, 0, ref pbi, Marshal.SizeOf(pbi), out int _);
			if (status != 0)
			{
				return null;
			}

			// The id is narrowed to int.
			return ((System.IntPtr)pbi.InheritedFromUniqueProcessId).ToInt32();
		}
	}
}
