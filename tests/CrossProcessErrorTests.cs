/*
 * Checks that CrossProcessError parses the strings it produces back into their type and parameter.
 * Text that fits none of its formats maps to UnrecognizedError with a null parameter.
 */
using appupdatercommon.utilities;
using Xunit;

namespace appupdatercommon.tests
{
    public class CrossProcessErrorTests
    {
        [Fact]
        public void ParseErrorStringGivesBackTheTypeAndItsParameter()
        {
            string error = CrossProcessError.GetErrorString(CrossProcessError.ErrorType.SettingNotSupported, "proxy");

            string parameter;
            Assert.Equal(CrossProcessError.ErrorType.SettingNotSupported, CrossProcessError.ParseErrorString(error, out parameter));
            Assert.Equal("proxy", parameter);
        }

        [Fact]
        public void TextThatMatchesNoFormatIsUnrecognizedError()
        {
            string parameter;
            // Even text that begins with Error: is unrecognized unless it follows a format that
            // GetErrorString produces.
            Assert.Equal(CrossProcessError.ErrorType.UnrecognizedError, CrossProcessError.ParseErrorString("Error:  disk is full", out parameter));
            Assert.Null(parameter);
        }
    }
}
