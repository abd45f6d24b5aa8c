/*
 * Drives the ICAUpgrade wrapper against update answers written as file URLs in a temporary folder,
 * so no server is needed. Each test gets its own folder: the constructor adds a package file and a
 * download subfolder, and Dispose deletes the whole folder. Check makes the set-up calls in the
 * order Init needs, log level, then configuration, then Init, and then asks for an update.
 */
using ICAUpgradeWrapper;
using System;
using System.IO;
using Xunit;

namespace QTSAKlient2.Tests
{
    public class UpgradeTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "QTSAKlient2.Tests." + Guid.NewGuid().ToString("N"));

        public UpgradeTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "download"));
            File.WriteAllText(Path.Combine(_folder, "QTSAKlient2Setup.msi"), "package");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private ICAUpgradeConfig Config(string newestVersion)
        {
            string answer = Path.Combine(_folder, "answer.txt");
            // The package line holds an absolute file URL, so resolving it against the answer's
            // address leaves it unchanged.
            File.WriteAllText(answer, newestVersion + "\n" + new Uri(Path.Combine(_folder, "QTSAKlient2Setup.msi")).AbsoluteUri + "\n");
            return new ICAUpgradeConfig
            {
                address = new Uri(answer).AbsoluteUri,
                version = new[] { 2, 0, 0, 0 },
                downloadPath = Path.Combine(_folder, "download"),
                logFilename = Path.Combine(_folder, "ICA_Upgrade.log"),
                lang = ICAUpgradeConfig.ICAUpgrLanguage.ICAUpgradeLang_CZ
            };
        }

        private static int Check(ICAUpgrade upgrade, ICAUpgradeConfig config, out bool isUpdateAvailable)
        {
            Assert.Equal(0, upgrade.SetLogLevel(ICAUpgrade.ICAUpgrLogLevel.ICAupgrLogDbg));
            Assert.Equal(0, upgrade.LoadConfiguration(config));
            Assert.Equal(0, upgrade.Init());
            isUpdateAvailable = false;
            return upgrade.CheckForUpdate(ref isUpdateAvailable);
        }

        [Fact]
        public void NewerVersionIsFoundAndDownloaded()
        {
            using (ICAUpgrade upgrade = new ICAUpgrade())
            {
                Assert.Equal(0, Check(upgrade, Config("2.0.1.0"), out bool isUpdateAvailable));
                Assert.True(isUpdateAvailable);

                Assert.Equal(0, upgrade.DownloadUpdates());
                // The package must be copied into the download folder under its own file name.
                Assert.Equal("package", File.ReadAllText(Path.Combine(_folder, "download", "QTSAKlient2Setup.msi")));
            }
        }

        [Fact]
        public void OlderVersionIsNoUpdateAndAnUnreachableServerFails()
        {
            using (ICAUpgrade upgrade = new ICAUpgrade())
            {
                Assert.Equal(0, Check(upgrade, Config("1.9.9.9"), out bool isUpdateAvailable));
                Assert.False(isUpdateAvailable);

                ICAUpgradeConfig unreachable = Config("2.0.1.0");
                // This file does not exist, so reading the answer fails and CheckForUpdate returns
                // nonzero. Check sets the flag to false before the call, so the flag staying false
                // shows the failed check did not set it.
                unreachable.address = new Uri(Path.Combine(_folder, "missing.txt")).AbsoluteUri;
                Assert.NotEqual(0, Check(upgrade, unreachable, out isUpdateAvailable));
                Assert.False(isUpdateAvailable);
            }
        }
    }
}
