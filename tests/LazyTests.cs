/*
 * Checks that Lazy runs its factory only on the first read and returns the cached value on later
 * reads.
 */
using appupdatercommon.CoreLanguage.Data;
using Xunit;

namespace appupdatercommon.tests
{
    public class LazyTests
    {
        [Fact]
        public void TheFactoryRunsOnceAcrossReads()
        {
            int runs = 0;
            var lazy = new Lazy<int>(() => ++runs);

            Assert.Equal(1, lazy.Value);
            Assert.Equal(1, lazy.Value);
            Assert.Equal(1, runs);
        }
    }
}
