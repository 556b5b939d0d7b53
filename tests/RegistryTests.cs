/*
 * Tests RegistryWriter and RegistryReader against the current user's registry, under a key named
 * with a new GUID for each test instance; Dispose deletes that key and its subkeys. The tests
 * expect Registry.RegistryProvider to be unset. When a provider is set, RegistryReader.Open
 * returns a reader without checking that the key exists.
 */
using System;
using appupdatercommon.utilities;
using Xunit;

namespace appupdatercommon.tests
{
    public class RegistryTests : IDisposable
    {
        private readonly string keyPath = "Software\\appupdatercommon.tests." + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // With false, a key that was already deleted or never created does not cause an
            // exception.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
        }

        [Fact]
        public void WriterCreatesTheKeyAndTheReaderReadsItsValuesBack()
        {
            using (RegistryWriter writer = RegistryWriter.Open(Hive.CurrentUser, keyPath))
            {
                // KeyCreated is true only when Open had to create the key, as the second Open
                // below shows.
                Assert.True(writer.KeyCreated);
                Assert.True(writer.Write("Channel", "stable"));
                Assert.True(writer.Write("Attempts", 3));

                using (RegistryReader reader = writer.OpenReaderHere())
                {
                    // The explicit type argument is needed because a null default leaves nothing
                    // to infer T from.
                    Assert.Equal("stable", reader.Read<string>("Channel", null));
                    Assert.Equal(3, reader.Read("Attempts", 0));
                    Assert.Equal("none", reader.Read("Missing", "none"));
                }
            }

            using (RegistryWriter again = RegistryWriter.Open(Hive.CurrentUser, keyPath))
            {
                Assert.False(again.KeyCreated);
            }
        }

        [Fact]
        public void DeletesRemoveWhatTheyNameAndPassOverMissingNames()
        {
            // Opening a writer creates the Sub key, which DeleteKey removes below.
            RegistryWriter.Open(Hive.CurrentUser, keyPath + "\\Sub").Dispose();

            using (RegistryWriter writer = RegistryWriter.Open(Hive.CurrentUser, keyPath))
            {
                writer.Write("Channel", "stable");

                writer.DeleteValue("Channel");
                // Deleting a value or key that does not exist passes without throwing.
                writer.DeleteValue("NotThere");
                writer.DeleteKey("Sub");
                writer.DeleteKey("NotThere");

                using (RegistryReader reader = writer.OpenReaderHere())
                {
                    Assert.Equal("gone", reader.Read("Channel", "gone"));
                }
                Assert.Null(writer.OpenReaderHere("Sub"));

                writer.DeleteSelf();
                Assert.True(writer.HasDeletedSelf);
                // After DeleteSelf, writes fail and return false.
                Assert.False(writer.Write("Channel", "stable"));
            }

            // Open returns null once the key no longer exists.
            Assert.Null(RegistryReader.Open(Hive.CurrentUser, keyPath));
        }
    }
}
