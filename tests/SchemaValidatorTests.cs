/*
 * Checks SchemaValidator against the update metadata schema. Valid XML passes with no failures,
 * XML that breaks the schema collects failures, and malformed XML sets ExceptionThrown.
 */
using appupdatercommon.utilities;
using Xunit;

namespace appupdatercommon.tests
{
    public class SchemaValidatorTests
    {
        private readonly SchemaValidator validator = new SchemaValidator();
        private readonly string schema = SignatureUtilityTests.DataFile("UpdateMetadata.xsd");

        [Fact]
        public void XmlThatFollowsTheSchemaPasses()
        {
            Assert.True(validator.Validate("<UpdateAttempts><UpdateAttempt visible=\"true\" timestamp=\"1700000000\" /></UpdateAttempts>", schema));
            Assert.Empty(validator.Failures);
        }

        [Fact]
        public void XmlThatBreaksTheSchemaFailsAndMalformedXmlSetsExceptionThrown()
        {
            Assert.False(validator.Validate("<UpdateAttempts><UpdateAttempt visible=\"maybe\" timestamp=\"1700000000\" /></UpdateAttempts>", schema));
            Assert.NotEmpty(validator.Failures);
            Assert.False(validator.ExceptionThrown);

            // The same validator was used just above, so the empty Failures shows that each
            // Validate call starts with no failures left over.
            Assert.False(validator.Validate("<UpdateAttempts>", schema));
            Assert.True(validator.ExceptionThrown);
            Assert.Empty(validator.Failures);
        }
    }
}
