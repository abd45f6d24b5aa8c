using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using QTSAKlient2.Communication;
using QTSAKlient2.Models;
using QTSAKlient2.Properties;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Xunit;

namespace QTSAKlient2.Tests
{
    public class CreateTimeStampTests
    {
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static ShaAlgorithmType Sha256Entry(Manager manager)
        {
            // Returns the algorithm list entry whose Name equals the configured TSA message
            // imprint type. First throws when no entry matches.
            return manager.SettingsManager.TsaShaAlogirthms.First(sha => sha.Name == manager.SettingsManager.Settings.TsaSettings.MessageImprintType);
        }

        [Fact]
        public void StampForAFileIsGrantedWithItsHashAndNonce()
        {
            Manager manager = Profile.Fresh();
            manager.SettingsManager.SetTsaMode(true);
            manager.SettingsManager.Settings.TsaSettings.AuthIpIsChecked = true;
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "document to stamp");
            byte[] hash;
            using (FileStream stream = File.OpenRead(file))
                hash = SHA256.Create().ComputeHash(stream);
            // The nonce 4711 must come back unchanged in the token's TimeStampInfo, which shows
            // that the request carried it.
            BigInteger nonce = BigInteger.ValueOf(4711);
            int port = FreePort();
            TsaServer.TsaServer server = new TsaServer.TsaServer(port);
            server.Start();
            try
            {
                // No policy is passed, so the token is expected to carry the server's
                // DefaultPolicy, as asserted below.
                TimeStampReqRes result = new BouncyCastleTSProvider().RequestTimeStampIp(Sha256Entry(manager), hash, nonce, "http://localhost:" + port + "/", null);

                // Status 0 means granted. The token must hold the SHA-256 digest of the file's
                // bytes, and the request bytes kept in the result must carry the same digest.
                TimeStampResponse response = new TimeStampResponse(result.TimeStampResponse);
                Assert.Equal(0, response.Status);
                Assert.Equal(hash, response.TimeStampToken.TimeStampInfo.GetMessageImprintDigest());
                Assert.Equal(nonce, response.TimeStampToken.TimeStampInfo.Nonce);
                Assert.Equal(TsaServer.TsaServer.DefaultPolicy, response.TimeStampToken.TimeStampInfo.Policy);
                Assert.Equal(new TimeStampRequest(result.TimeStampRequest).GetMessageImprintDigest(), hash);
            }
            finally
            {
                server.Stop();
                File.Delete(file);
            }
        }

        [Fact]
        public void WrongLoginPasswordFailsAsAProtocolError()
        {
            Manager manager = Profile.Fresh();
            TsaSettingsModel tsa = manager.SettingsManager.Settings.TsaSettings;
            manager.SettingsManager.SetTsaMode(true);
            tsa.AuthLoginDataIsChecked = true;
            tsa.LoginName = "user";
            tsa.LoginPassword = "secret";
            byte[] hash = SHA256.Create().ComputeHash(new byte[] { 1, 2, 3 });
            int port = FreePort();
            string url = "http://localhost:" + port + "/";
            TsaServer.TsaServer server = new TsaServer.TsaServer(port, "user", "secret");
            server.Start();
            try
            {
                BouncyCastleTSProvider provider = new BouncyCastleTSProvider();
                TimeStampReqRes granted = provider.RequestTimeStampLoginData(Sha256Entry(manager), hash, null, new TimeStampServer(url, tsa.LoginName, tsa.LoginPassword), "1.2.3.4");
                Assert.Equal("1.2.3.4", new TimeStampResponse(granted.TimeStampResponse).TimeStampToken.TimeStampInfo.Policy);

                // TimeStampServer is built anew from tsa on each call, so the next request sends
                // the wrong password and the server answers 401.
                tsa.LoginPassword = "wrong";
                Exception ex = Assert.ThrowsAny<Exception>(() => provider.RequestTimeStampLoginData(Sha256Entry(manager), hash, null, new TimeStampServer(url, tsa.LoginName, tsa.LoginPassword), null));
                // The provider throws its own exception and keeps the WebException as the inner
                // one. Its ProtocolError status shows that an HTTP error response came back rather
                // than a connection failure.
                WebException webException = Assert.IsType<WebException>(ex.InnerException);
                Assert.Equal(WebExceptionStatus.ProtocolError, webException.Status);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void BadRequestsEndInTheirOwnMessage()
        {
            Manager manager = Profile.Fresh();
            GeneralSettingsModel general = manager.SettingsManager.Settings.GeneralSettings;
            BouncyCastleTSProvider provider = new BouncyCastleTSProvider();
            byte[] hash = SHA256.Create().ComputeHash(new byte[] { 1 });

            // No server listens on port 1, so each check here must fail with the provider's own
            // message rather than by connecting. A 20-byte hash does not fit the selected
            // algorithm, so the message must equal the hash length error.
            Exception ex = Assert.ThrowsAny<Exception>(() => provider.RequestTimeStampIp(Sha256Entry(manager), new byte[20], null, "http://localhost:1/", null));
            Assert.Equal(Resources.TspProvider_HashLengthError, ex.Message);

            // IE settings are off and a manual proxy is given as a bare host name. Contains is
            // used because the thrown message may wrap the resource text.
            general.IeSettingsIsChecked = false;
            general.ProxyIsChecked = true;
            general.ProxyServer = "proxy.example";
            ex = Assert.ThrowsAny<Exception>(() => provider.RequestTimeStampIp(Sha256Entry(manager), hash, null, "http://localhost:1/", null));
            Assert.Contains(Resources.TspProvider_ProxyServerBadForm, ex.Message);

            // With neither IE settings nor a manual proxy chosen, the provider reports that no
            // connection method is set.
            general.ProxyIsChecked = false;
            ex = Assert.ThrowsAny<Exception>(() => provider.RequestTimeStampIp(Sha256Entry(manager), hash, null, "http://localhost:1/", null));
            Assert.Contains(Resources.TspProvider_NoInternetConnMethod, ex.Message);
        }
    }
}
