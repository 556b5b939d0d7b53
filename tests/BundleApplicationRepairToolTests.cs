using System;
using System.IO;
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
        private readonly string configHome = Path.Combine(Path.GetTempPath(), "appupdatercommon.tests." + Guid.NewGuid().ToString("N"));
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
            long before = DateTime.UtcNow.ToUnixTimestampSeconds();

            manager.WriteMetadata(true);
            manager.WriteMetadata(false);

            UpdateAttemptElement attempt = UpdateMetadataFileHelper.GetMostRecentUpdateAttempt();
            Assert.StartsWith(configHome, UpdateMetadataFileHelper.MetadataFilePath);
            Assert.False(attempt.Visible);
            long timestamp = long.Parse(attempt.UtcTimestamp);
            Assert.InRange(timestamp, before, DateTime.UtcNow.ToUnixTimestampSeconds());
        }

        [Fact]
        public void GetMostRecentUpdateAttemptGivesNullWithoutAnAttempt()
        {
            Assert.Null(UpdateMetadataFileHelper.GetMostRecentUpdateAttempt());

            Directory.CreateDirectory(UpdateMetadataFileHelper.BartAppDataDir);
            File.WriteAllText(UpdateMetadataFileHelper.MetadataFilePath, "<UpdateAttempts />");
            Assert.Null(UpdateMetadataFileHelper.GetMostRecentUpdateAttempt());
        }
    }
}
