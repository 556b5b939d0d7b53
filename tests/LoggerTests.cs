/*
 * Checks that a Logger set to INFO writes ERROR and INFO lines into a file named after the logger,
 * inside its folder, and drops DEBUG lines. Each call's return value reports whether the line was
 * written.
 */
using System;
using System.IO;
using appupdatercommon.helpers;
using Xunit;

namespace appupdatercommon.tests
{
    public class LoggerTests
    {
        /// <summary>
        /// The subclass fixes the logger name "app", the INFO level and the folder.
        /// </summary>
        private class AppLogger : Logger
        {
            public AppLogger(string logFolder) : base("app", logFolder, ErrorLevel.INFO, false)
            {
            }
        }

        [Fact]
        public void LinesAtOrUnderTheLevelReachTheLogInsideTheFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "appupdatercommon.tests." + Guid.NewGuid().ToString("N"));
            try
            {
                using (var logger = new AppLogger(folder))
                {
                    Assert.True(logger.Error("download failed"));
                    Assert.True(logger.Info("update found"));
                    // DEBUG compares greater than INFO in ErrorLevel, so the line is dropped and
                    // Debug returns false.
                    Assert.False(logger.Debug("response headers"));
                }

                // Read after the using block, once the logger has been disposed; the test never
                // creates the folder, so the logger creates it.
                string log = File.ReadAllText(Path.Combine(folder, "app.log"));
                Assert.Contains("app - ERROR -- download failed", log);
                Assert.Contains("app - INFO -- update found", log);
                Assert.DoesNotContain("response headers", log);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
