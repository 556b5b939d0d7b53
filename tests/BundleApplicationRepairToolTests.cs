/*
 * Tests that BundleApplicationRepairToolManager writes update attempts that
 * UpdateMetadataFileHelper reads back, and that it creates the launcher's scheduled task. Each
 * test points XDG_CONFIG_HOME at a new temporary folder in the constructor, so every test starts
 * with no metadata file. Dispose restores the earlier value and deletes the folder along with
 * everything written into it.
 */
using System;
using System.IO;
using System.Linq;
using appupdatercommon.CoreLanguage.TypeExtensions;
using appupdatercommon.utilities.BundleApplicationRepairTool;
using Xunit;

namespace appupdatercommon.tests
{
    /// <summary>
    /// Mono's ApplicationData folder follows XDG_CONFIG_HOME, so each test gets its own.
    /// </summary>
    public class BundleApplicationRepairToolTests : IDisposable
    {
        /// <summary>
        /// The GUID-named folder keeps test instances from sharing metadata.
        /// </summary>
        private readonly string configHome = Path.Combine(Path.GetTempPath(), "appupdatercommon.tests." + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved so that Dispose can put back the value the process had, even when that value is
        /// null.
        /// </summary>
        private readonly string previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public BundleApplicationRepairToolTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfigHome);
            if (Directory.Exists(configHome))
            {
                Directory.Delete(configHome, true);
            }
        }

        [Fact]
        public void GetMostRecentUpdateAttemptReturnsTheLaterOfTwoWritten()
        {
            var manager = new BundleApplicationRepairToolManager();
            // Taken before writing, so the stored timestamp must fall between this value and the
            // time taken after reading; both ends are truncated to whole seconds.
            long before = DateTime.UtcNow.ToUnixTimestampSeconds();

            manager.WriteMetadata(true);
            // The second write is the most recent one, so the attempt read back must have Visible
            // false.
            manager.WriteMetadata(false);

            UpdateAttemptElement attempt = UpdateMetadataFileHelper.GetMostRecentUpdateAttempt();
            // Confirms that the metadata path follows the redirected config folder.
            Assert.StartsWith(configHome, UpdateMetadataFileHelper.MetadataFilePath);
            Assert.False(attempt.Visible);
            // UtcTimestamp is stored as text holding Unix seconds.
            long timestamp = long.Parse(attempt.UtcTimestamp);
            Assert.InRange(timestamp, before, DateTime.UtcNow.ToUnixTimestampSeconds());
        }

        [Fact]
        public void GetMostRecentUpdateAttemptGivesNullWithoutAnAttempt()
        {
            // A fresh config folder has no metadata file, which gives null.
            Assert.Null(UpdateMetadataFileHelper.GetMostRecentUpdateAttempt());

            Directory.CreateDirectory(UpdateMetadataFileHelper.BartAppDataDir);
            // A file whose root element holds no attempts also gives null.
            File.WriteAllText(UpdateMetadataFileHelper.MetadataFilePath, "<UpdateAttempts />");
            Assert.Null(UpdateMetadataFileHelper.GetMostRecentUpdateAttempt());
        }

        [Fact]
        public void CreateBartLauncherScheduledTaskRecordsTheLauncherDaily()
        {
            // The stubs folder sits four levels above the test output folder; placed ahead of
            // PATH, its schtasks is found before the real one.
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + path);
            // The stub writes the task it receives into this folder, which lies inside configHome
            // so that Dispose removes it.
            Environment.SetEnvironmentVariable("SCHTASKS_DIR", Path.Combine(configHome, "schtasks"));
            try
            {
                new BundleApplicationRepairToolManager().CreateBartLauncherScheduledTask();
            }
            finally
            {
                // Restored in finally, so PATH is the same for later tests even if the call
                // throws.
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("SCHTASKS_DIR", null);
            }

            // Single fails unless exactly one task file was written.
            string task = File.ReadAllText(Directory.GetFiles(Path.Combine(configHome, "schtasks")).Single());
            Assert.Contains(BundleApplicationRepairToolManager.AuLauncherExecutableFilePath, task);
            Assert.Contains("DAILY", task);
        }
    }
}
