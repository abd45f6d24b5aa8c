/*
 * Round-trip tests for the saved profile. Settings and time stamp history are written through
 * SettingsManager and TimeStampsManager, then read back with Profile.Reload, which runs Manager's
 * private LoadProfile on the current singleton. Two tests also edit the saved XML: one writes a
 * password in the older Base64 form, the other a mode value that is not exactly TSA. Other tests
 * read the server and algorithm lists that a new SettingsManager loads, and call Manager's private
 * update completion handler by reflection. All of them share the one settings file in the user's
 * local app folder, so they only work when run one at a time.
 */
using QTSAKlient2.Models;
using QTSAKlient2.Utils;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;
using System.Reflection;
using Xunit;

namespace QTSAKlient2.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// The file that SerializeSettings writes and LoadProfile reads. The tests read it and
        /// rewrite it directly.
        /// </summary>
        private static string SettingsFile => Path.Combine(SystemUtils.UserLocalAppDirectory, "QTSAKlient2Settings.xml");

        [Fact]
        public void SavedSettingsAndModeReadBackEqual()
        {
            SettingsManager settingsManager = Profile.Fresh().SettingsManager;
            X509Certificate2 cert = Profile.Certificate("CN=Client, O=Tests");
            // As the asserts below read them back, these arguments are: IE settings off; manual
            // proxy on, with its server, user and password; automatic updates off; and two options
            // on that come back as PrintWithoutPreview and SaveAlsoSourceFile.
            settingsManager.SetGeneralSettings(false, true, "proxy.example:3128", "proxyUser", "proxyPass", false, true, true);
            // The first flag comes back as AuthCertIsChecked, along with the generated
            // certificate. In the ATSA call below, the third flag comes back as
            // AuthLoginDataIsChecked, and the null certificate stays null.
            settingsManager.SetTsaSettings(true, false, false, cert, "tsaUser", "tsaPass", "1.2.3.4", "SHA-512", "http://localhost:8318/");
            settingsManager.SetAtsasettings(false, false, true, null, "atsaUser", "atsaPass", "1.2.3.5", "SHA-256", "http://localhost:8319/");
            settingsManager.SetTsaMode(false);
            settingsManager.SetAtsaMode(true);
            settingsManager.Settings.GeneralSettings.LastOpenedVersion = "2.0.0.0";
            settingsManager.SerializeSettings();

            // No password is kept in the file in a form that reads back without the user's key.
            string saved = File.ReadAllText(SettingsFile);
            // Each password must appear neither as plain text nor as plain Base64 of its UTF-8
            // bytes. Plain Base64 is the older stored form that the end of this test writes back.
            foreach (string secret in new[] { "proxyPass", "tsaPass", "atsaPass" })
            {
                Assert.DoesNotContain(secret, saved);
                Assert.DoesNotContain(Convert.ToBase64String(Encoding.UTF8.GetBytes(secret)), saved);
            }

            // Reload runs LoadProfile on the singleton, and the settings are taken from the
            // Manager it returns, so these values come from the file.
            SettingsModel loaded = Profile.Reload().SettingsManager.Settings;

            Assert.True(loaded.AtsaMode);
            Assert.False(loaded.TsaMode);
            Assert.False(loaded.GeneralSettings.IeSettingsIsChecked);
            Assert.True(loaded.GeneralSettings.ProxyIsChecked);
            Assert.Equal("proxy.example:3128", loaded.GeneralSettings.ProxyServer);
            Assert.Equal("proxyUser", loaded.GeneralSettings.UserName);
            Assert.Equal("proxyPass", loaded.GeneralSettings.Password);
            Assert.False(loaded.GeneralSettings.AutomaticUpdateIsChecked);
            Assert.True(loaded.GeneralSettings.PrintWithoutPreview);
            Assert.True(loaded.GeneralSettings.SaveAlsoSourceFile);
            Assert.Equal("2.0.0.0", loaded.GeneralSettings.LastOpenedVersion);
            Assert.True(loaded.TsaSettings.AuthCertIsChecked);
            // The certificate is compared by its raw DER bytes, because the reloaded
            // X509Certificate2 is a different object.
            Assert.Equal(cert.RawData, loaded.TsaSettings.AuthCert.RawData);
            Assert.Equal("tsaPass", loaded.TsaSettings.LoginPassword);
            Assert.Equal("1.2.3.4", loaded.TsaSettings.Politics);
            Assert.Equal("SHA-512", loaded.TsaSettings.MessageImprintType);
            Assert.Equal("http://localhost:8318/", loaded.TsaSettings.SelectedTimeStampServer);
            Assert.True(loaded.AtsaSettings.AuthLoginDataIsChecked);
            Assert.Null(loaded.AtsaSettings.AuthCert);
            Assert.Equal("atsaUser", loaded.AtsaSettings.LoginName);
            Assert.Equal("atsaPass", loaded.AtsaSettings.LoginPassword);
            Assert.Equal("1.2.3.5", loaded.AtsaSettings.Politics);
            Assert.Equal("SHA-256", loaded.AtsaSettings.MessageImprintType);
            Assert.Equal("http://localhost:8319/", loaded.AtsaSettings.SelectedTimeStampServer);

            // A file saved before the passwords were encrypted still reads.
            string oldPassword = Convert.ToBase64String(Encoding.UTF8.GetBytes("oldPass"));
            // The pattern matches only elements named exactly Password, because it needs '<'
            // directly before the name; the general proxy password is read from such an element.
            // Each match gets Base64 of "oldPass" in plain UTF-8, which must still load as the
            // plain password.
            File.WriteAllText(SettingsFile, Regex.Replace(saved, "<Password>[^<]*</Password>", "<Password>" + oldPassword + "</Password>"));
            Assert.Equal("oldPass", Profile.Reload().SettingsManager.Settings.GeneralSettings.Password);
        }

        [Fact]
        public void ModeOtherThanTsaReadsAsAtsa()
        {
            SettingsManager settingsManager = Profile.Fresh().SettingsManager;
            settingsManager.SetTsaMode(true);
            settingsManager.SerializeSettings();
            // The Replace below assumes that a file saved in TSA mode holds exactly
            // <Mode>TSA</Mode>.
            Assert.True(Profile.Reload().SettingsManager.Settings.TsaMode);

            // Lowercase tsa does not match TSA exactly, and the asserts expect ATSA mode. Any
            // stored mode other than TSA therefore loads as ATSA.
            File.WriteAllText(SettingsFile, File.ReadAllText(SettingsFile).Replace("<Mode>TSA</Mode>", "<Mode>tsa</Mode>"));
            SettingsModel loaded = Profile.Reload().SettingsManager.Settings;
            Assert.True(loaded.AtsaMode);
            Assert.False(loaded.TsaMode);
        }

        [Fact]
        public void SavedHistoryReadsBackInOrder()
        {
            TimeStampsManager timeStamps = Profile.Fresh().TimeStampsManager;
            // The first entry has both request and response bytes, and a generation time with a
            // fraction of a second. The second entry has no request, to show that a missing
            // request loads back as null.
            timeStamps.AddTimeStamp(new TimeStampReqRes
            {
                SourceFilePath = "first.pdf", TimeStampFilePath = "first.pdf.tsr", TimeStampFileName = "first.pdf.tsr",
                TimeStampFileType = TimeStampReqRes.FileTypeResponse, TsType = TimeStampReqRes.TsTypeTsa,
                GenTime = "2026/12/14 10:00:00.5", TimeStampRequest = new byte[] { 1, 2 }, TimeStampResponse = new byte[] { 3, 4 }
            });
            timeStamps.AddTimeStamp(new TimeStampReqRes
            {
                SourceFilePath = "second.pdf", TimeStampFilePath = "second.pdf.tst", TimeStampFileName = "second.pdf.tst",
                TimeStampFileType = TimeStampReqRes.FileTypeToken, TsType = TimeStampReqRes.TsTypeUndefined,
                TimeStampResponse = new byte[] { 5 }
            });
            timeStamps.SerializeTimeStamps();

            var loaded = Profile.Reload().TimeStampsManager.TimeStamps;

            Assert.Equal(2, loaded.Count);
            Assert.Equal("first.pdf", loaded[0].SourceFilePath);
            Assert.Equal("first.pdf.tsr", loaded[0].TimeStampFileName);
            Assert.Equal(TimeStampReqRes.FileTypeResponse, loaded[0].TimeStampFileType);
            Assert.Equal(TimeStampReqRes.TsTypeTsa, loaded[0].TsType);
            Assert.Equal("2026/12/14 10:00:00.5", loaded[0].GenTime);
            // Assert.Equal compares byte arrays element by element, so these checks compare
            // content, not references.
            Assert.Equal(new byte[] { 1, 2 }, loaded[0].TimeStampRequest);
            Assert.Equal(new byte[] { 3, 4 }, loaded[0].TimeStampResponse);
            Assert.Equal("second.pdf.tst", loaded[1].TimeStampFilePath);
            Assert.Equal(TimeStampReqRes.FileTypeToken, loaded[1].TimeStampFileType);
            Assert.Null(loaded[1].TimeStampRequest);
            Assert.Equal(new byte[] { 5 }, loaded[1].TimeStampResponse);
        }

        [Fact]
        public void ServerListsComeFromTheProgramFiles()
        {
            SettingsManager settingsManager = new SettingsManager();

            TimeStampServerModel tsa = Assert.Single(settingsManager.TsaTimeStampServers);
            Assert.Equal("http://localhost:8318/", tsa.Url);
            TimeStampServerModel atsa = Assert.Single(settingsManager.AtsaTimeStampServers);
            Assert.Equal("http://localhost:8318/", atsa.Url);
            Assert.Equal(new[] { "SHA-256", "SHA-512" }, new[] { settingsManager.TsaShaAlogirthms[0].Name, settingsManager.TsaShaAlogirthms[1].Name });
        }

        [Fact]
        public void CheckWithAutomaticUpdatesOffEndsWithNoUpdate()
        {
            Manager manager = Profile.Fresh();
            // Set to true first, so the assert shows that the handler cleared it.
            manager.IsUpdateAvailable = true;

            // The background check leaves Result null when automatic updates are off.
            typeof(Manager).GetMethod("AutomaticUpdate_RunWorkerCompleted", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(manager, new object[] { null, new RunWorkerCompletedEventArgs(null, null, false) });

            Assert.False(manager.IsUpdateAvailable);
        }
    }
}
