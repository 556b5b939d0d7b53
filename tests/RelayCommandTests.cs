/*
 * Checks that RelayCommand passes the Execute parameter unchanged to the action it wraps.
 */
using appupdatercommon.commands;
using Xunit;

namespace appupdatercommon.tests
{
    public class RelayCommandTests
    {
        [Fact]
        public void ExecuteRunsTheActionWithTheParameter()
        {
            object received = null;
            var command = new RelayCommand(parameter => received = parameter);

            command.Execute("check for updates");

            Assert.Equal("check for updates", received);
        }
    }
}
