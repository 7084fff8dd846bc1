/*
 * Checks that SelfUpdater.IsNewer is true only for a parsable version above the assembly's own,
 * and false for an equal, lower, unparsable or null entry.
 */
using Xunit;

namespace StardevLauncher.Tests
{
    public class SelfUpdaterTests
    {
        [Fact]
        public void OnlyAHigherParsableVersionIsNewer()
        {
            // The assembly is built as 1.0.0.
            Assert.True(SelfUpdater.IsNewer(new LauncherInfo { Version = "1.0.1" }));
            Assert.False(SelfUpdater.IsNewer(new LauncherInfo { Version = "1.0.0" }));
            Assert.False(SelfUpdater.IsNewer(new LauncherInfo { Version = "0.9.9" }));
            Assert.False(SelfUpdater.IsNewer(new LauncherInfo { Version = "yeni" }));
            Assert.False(SelfUpdater.IsNewer(null));
        }
    }
}
