/*
 * Tests AppVersion parsing and part-by-part ordering, the current version against
 * SystemUtils.AppVersion, and the last opened version kept in the fresh profile's general
 * settings.
 */
using QTSAKlient2.Utils;
using System;
using Xunit;

namespace QTSAKlient2.Tests
{
    public class VersionTests
    {
        [Fact]
        public void VersionsParseAndOrderByEachPart()
        {
            Assert.Equal("2.10.3.4", new AppVersion("2.10.3.4").ToString());
            Assert.True(new AppVersion("1.9.9.9") < new AppVersion("2.0.0.0"));
            // The third parts compare 10 above 9, so parts are compared as numbers, not as text.
            Assert.True(new AppVersion("2.0.10.0") > new AppVersion("2.0.9.9"));
            Assert.True(new AppVersion("2.0.0.1") > new AppVersion("2.0.0.0"));
            Assert.False(new AppVersion("2.0.0.0") < new AppVersion("2.0.0.0"));
            Assert.True(new AppVersion("2.0.0.0") <= new AppVersion("2.0.0.0"));
            // A version with only two parts must throw.
            Assert.ThrowsAny<Exception>(() => new AppVersion("2.0"));
        }

        [Fact]
        public void CurrentVersionIsTheConfiguredOneAndMatchesTheFileVersion()
        {
            AppVersion current = AppVersion.getCurrentVersion();

            Assert.NotEqual(new AppVersion(), current);
            Assert.Equal(new AppVersion(SystemUtils.AppVersion), current);
        }

        [Fact]
        public void LastOpenedVersionIsKeptInTheSettings()
        {
            var manager = Profile.Fresh();
            // On a fresh profile the last opened version reads as the default AppVersion.
            Assert.Equal(new AppVersion(), AppVersion.getLastOpenedVersion());

            AppVersion.setLastOpenedVersion(new AppVersion("2.1.0.3"));

            Assert.Equal("2.1.0.3", manager.SettingsManager.Settings.GeneralSettings.LastOpenedVersion);
            Assert.Equal(new AppVersion("2.1.0.3"), AppVersion.getLastOpenedVersion());
        }
    }
}
