/*
 * Registers the launcher as a daily Windows scheduled task by running schtasks. A nonzero exit
 * code becomes an InvalidOperationException.
 */
using System;
using System.Diagnostics;

namespace appupdatercommon.utilities.BundleApplicationRepairTool
{
    public class BundleApplicationRepairToolScheduledTask
    {
        private const string TaskName = "MelvaTo\\BundleApplicationRepairTool";

        /// <summary>
        /// Creates, or replaces, the scheduled task that runs the launcher daily.
        /// </summary>
        public static void CreateTask()
        {
            // /F overwrites an existing task of the same name, and the escaped quotes inside /TR
            // keep a launcher path with spaces as one command. With UseShellExecute false,
            // schtasks is found through PATH, which the tests use to put a stub first.
            ProcessStartInfo startInfo = new ProcessStartInfo("schtasks",
                string.Format("/Create /F /TN \"{0}\" /TR \"\\\"{1}\\\"\" /SC DAILY", TaskName, BundleApplicationRepairToolManager.AuLauncherExecutableFilePath))
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (Process process = Process.Start(startInfo))
            {
                // ExitCode can be read only after the process has exited.
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("schtasks exited with code " + process.ExitCode);
                }
            }
        }
    }
}
