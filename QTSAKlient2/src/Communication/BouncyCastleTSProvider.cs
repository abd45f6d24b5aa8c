/*
 * Obtains RFC 3161 time stamps over HTTP and checks each reply. Each public Request method first
 * checks the digest length against its algorithm. It then builds a request that asks for the
 * signer certificate and lets CreateHttpWebRequest apply proxy and authentication from the shared
 * settings. It posts the bytes through WriteRequestToStream and parses the reply in
 * CommunicateWithServer. ValidateToken then matches the reply to the request, and for granted
 * replies ValidateSignature checks the signature; only then are the encoded request and reply
 * returned.
 */
using log4net;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using QTSAKlient2.Enums;
using QTSAKlient2.Models;
using QTSAKlient2.Properties;
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace QTSAKlient2.Communication
{
    /// <summary>
    /// Plain holder for a token and values taken from it; it has public fields only and no logic.
    /// </summary>
    public class TSAProviderResponse
    {
        public byte[] TsToken;
        public byte[] Nonce;
        public DateTime GenTime;
        public byte[] TimeStampSerialNumber;
        public byte[] SignedHash;
    }

    public class BouncyCastleTSProvider
    {
        private TspValidationException TokenValidationException { get; set; }
        /// <summary>
        /// ValidateSignature stores the caught failure here just before rethrowing it; a later
        /// successful call does not clear it.
        /// </summary>
        private TspValidationException SignatureValidationException { get; set; }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Of the server object only Url is read; credentials, client certificate and proxy come
        /// from the settings through CreateHttpWebRequest. hashData must already be the digest, for
        /// example exactly 32 bytes for SHA-256. An algorithm name HashLength does not know throws
        /// before any network traffic.
        /// </summary>
        public TimeStampReqRes RequestTimeStampLoginData(ShaAlgorithmType hashAlgorithm, byte[] hashData, BigInteger nonce, TimeStampServer server, string oidPolicy)
        {
            try
            {
                if (hashData == null)
                    throw new Exception(Resources.TspProvider_HashDataEmpty);
                if (server == null)
                    throw new Exception(Resources.TspProvider_NoUrl);
                if (hashData.Length != this.HashLength(hashAlgorithm.Name))
                    throw new Exception(Resources.TspProvider_HashLengthError);

                // Build TimeStamp request
                TimeStampRequest tsr = BuildTimeStampRequest(hashAlgorithm.Oid, hashData, nonce, oidPolicy);

                try
                {
                    // The request is fully configured before WriteRequestToStream opens the body,
                    // because HttpWebRequest headers and proxy cannot change once the request
                    // stream has been taken.
                    HttpWebRequest httpReq = CreateHttpWebRequest(server.Url);

                    WriteRequestToStream(httpReq, tsr.GetEncoded(), server.Url);

                    // Get TimeStampResponse
                    TimeStampResponse tsResponse = CommunicateWithServer(httpReq);

                    // Validate Tst response
                    ValidateToken(tsr, tsResponse);

                    // A rejection reply carries no token to verify, so it skips this step and is
                    // returned encoded just like a granted one.
                    if (tsResponse.Status == (int)TimeStampResponseStatus.Granted || tsResponse.Status == (int)TimeStampResponseStatus.GrantedWithMods)
                    {
                        // Validate signature
                        ValidateSignature(tsResponse);
                    }
                    return new TimeStampReqRes() { TimeStampRequest = tsr.GetEncoded(), TimeStampResponse = tsResponse.GetEncoded() };
                }
                catch (WebException httpEx)
                {
                    // Only a WebException becomes the localized communication message, with the
                    // original kept as inner exception; validation and hash-check failures pass
                    // through unchanged. Failures in WriteRequestToStream also arrive here, since
                    // it rethrows them as WebException.
                    log.Error("Communication with server ends up with exception - " + httpEx.ToString());
                    throw new Exception(Resources.TspProvider_CommWithServerFailed + " - " + httpEx.Message, httpEx);
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Runs the same sequence as RequestTimeStampLoginData, but takes the URL directly and
        /// builds the request inline. The client certificate on the connection is whichever one
        /// CreateHttpWebRequest reads from the settings.
        /// </summary>
        public TimeStampReqRes RequestTimeStampCertificate(ShaAlgorithmType hashAlgorithm, byte[] hashData, BigInteger nonce, string serverUrl, System.Security.Cryptography.X509Certificates.X509Certificate authCert, string oidPolicy)
        {
            try
            {
                if (hashData == null)
                    throw new Exception(Resources.TspProvider_HashDataEmpty);
                if (serverUrl == null)
                    throw new Exception(Resources.TspProvider_NoUrl);
                if (hashData.Length != this.HashLength(hashAlgorithm.Name))
                    throw new Exception(Resources.TspProvider_HashLengthError);

                // Build TimeStampReqMessage
                TimeStampRequestGenerator tsrGen = new TimeStampRequestGenerator();
                // Asks the server to embed its signing certificate in the token; ValidateSignature
                // can only find the signer there.
                tsrGen.SetCertReq(true);

                if (oidPolicy != null)
                {
                    tsrGen.SetReqPolicy(oidPolicy);
                }

                TimeStampRequest tsr = tsrGen.Generate(hashAlgorithm.Oid, hashData, nonce);

                try
                {
                    HttpWebRequest httpReq = CreateHttpWebRequest(serverUrl);

                    WriteRequestToStream(httpReq, tsr.GetEncoded(), serverUrl);

                    // Get TimeStampResponse
                    TimeStampResponse tsResponse = CommunicateWithServer(httpReq);

                    // Validate Tst response
                    ValidateToken(tsr, tsResponse);

                    if (tsResponse.Status == (int)TimeStampResponseStatus.Granted || tsResponse.Status == (int)TimeStampResponseStatus.GrantedWithMods)
                    {
                        // Validate signature
                        ValidateSignature(tsResponse);
                    }

                    TimeStampReqRes timeStampReqRes = new TimeStampReqRes();
                    timeStampReqRes.TimeStampRequest = tsr.GetEncoded();
                    timeStampReqRes.TimeStampResponse = tsResponse.GetEncoded();

                    return timeStampReqRes;
                }
                catch (WebException httpEx)
                {
                    log.Error("Communication with server ends up with exception - " + httpEx.ToString());
                    // Unlike the login variant, only the message is carried over; the WebException
                    // is not attached as inner exception.
                    throw new Exception(Resources.TspProvider_CommWithServerFailed + " - " + httpEx.Message);
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Runs the same sequence again; CreateHttpWebRequest still decides authentication from the
        /// settings and adds nothing when only IP authentication is checked.
        /// </summary>
        public TimeStampReqRes RequestTimeStampIp(ShaAlgorithmType hashAlgorithm, byte[] hashData, BigInteger nonce, string serverUrl, string oidPolicy)
        {
            try
            {
                if (hashData == null)
                    throw new Exception(Resources.TspProvider_HashDataEmpty);
                if (serverUrl == null)
                    throw new Exception(Resources.TspProvider_NoUrl);
                if (hashData.Length != this.HashLength(hashAlgorithm.Name))
                    throw new Exception(Resources.TspProvider_HashLengthError);

                // Build TimeStampReqMessage
                TimeStampRequestGenerator tsrGen = new TimeStampRequestGenerator();
                tsrGen.SetCertReq(true);

                if (oidPolicy != null)
                {
                    tsrGen.SetReqPolicy(oidPolicy);
                }

                TimeStampRequest tsr = tsrGen.Generate(hashAlgorithm.Oid, hashData, nonce);

                try
                {
                    HttpWebRequest httpReq = CreateHttpWebRequest(serverUrl);

                    WriteRequestToStream(httpReq, tsr.GetEncoded(), serverUrl);

                    // Get TimeStampResponse
                    TimeStampResponse tsResponse = CommunicateWithServer(httpReq);

                    // Validate Tst response
                    ValidateToken(tsr, tsResponse);

                    if (tsResponse.Status == (int)TimeStampResponseStatus.Granted || tsResponse.Status == (int)TimeStampResponseStatus.GrantedWithMods)
                    {
                        // Validate signature
                        ValidateSignature(tsResponse);
                    }

                    TimeStampReqRes timeStampReqRes = new TimeStampReqRes();

                    timeStampReqRes.TimeStampRequest = tsr.GetEncoded();
                    timeStampReqRes.TimeStampResponse = tsResponse.GetEncoded();

                    return timeStampReqRes;
                }
                catch (Exception httpEx)
                {
                    // This handler catches every exception. A failed ValidateToken or
                    // ValidateSignature, or a malformed proxy setting, therefore also reaches the
                    // caller as the communication-failed message with the cause's text appended.
                    log.Error("Communication with server ends up with exception - " + httpEx.ToString());
                    throw new Exception(Resources.TspProvider_CommWithServerFailed + " - " + httpEx.Message);
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Turns on the certificate request, adds the policy OID only when one is given, and
        /// includes the nonce that ValidateToken later requires the reply to echo.
        /// </summary>
        private TimeStampRequest BuildTimeStampRequest(string hashAlgorithmOid, byte[] hashData, BigInteger nonce, string oidPolicy)
        {
            TimeStampRequestGenerator tsReqGen = new TimeStampRequestGenerator();
            tsReqGen.SetCertReq(true);

            if (oidPolicy != null)
            {
                tsReqGen.SetReqPolicy(oidPolicy);
            }

            return tsReqGen.Generate(hashAlgorithmOid, hashData, nonce);
        }


        /// <summary>
        /// Uses the server's own user name and password as credentials, whereas
        /// CreateHttpWebRequest takes them from the settings; it sets no proxy.
        /// </summary>
        private HttpWebRequest BuildHttpRequest(TimeStampServer server)
        {
            HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(server.Url);
            httpReq.Credentials = new NetworkCredential(server.User, server.Password);
            httpReq.Method = "POST";
            httpReq.ContentType = "application/timestamp-query";
            return httpReq;
        }

        /// <summary>
        /// ContentLength is set before the stream is opened and equals the number of bytes written.
        /// </summary>
        private void WriteRequestToStream(HttpWebRequest httpReq, byte[] reqData, string serverUrl)
        {
            try
            {
                httpReq.ContentLength = reqData.Length;
                Stream reqStream = httpReq.GetRequestStream();
                reqStream.Write(reqData, 0, reqData.Length);
                reqStream.Close();
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreachable host, is rethrown as a WebException naming
                // the server URL. The callers' WebException handlers then report it as a
                // communication failure.
                throw new WebException(ex.Message + " " + Resources.TspProvider_ServerAddress + " - " + serverUrl);
            }
        }

        /// <summary>
        /// GetResponse throws a WebException for HTTP error statuses, so only a successful HTTP
        /// reply is parsed. The TimeStampResponse is read from the stream before the using blocks
        /// close it, and a body that is not a valid reply throws here.
        /// </summary>
        private TimeStampResponse CommunicateWithServer(HttpWebRequest httpReq)
        {
            using (HttpWebResponse httpResp = (HttpWebResponse)httpReq.GetResponse())
            {
                using (Stream respStream = new BufferedStream(httpResp.GetResponseStream()))
                {
                    return new TimeStampResponse(respStream);
                }
            }
        }

        /// <summary>
        /// Checks the reply against the request, including the message imprint and the nonce. A
        /// mismatch is logged together with the reply, and the same exception is rethrown.
        /// </summary>
        private void ValidateToken(TimeStampRequest request, TimeStampResponse response)
        {
            try
            {
                response.Validate(request);
                log.Debug("Token validated.");
            }
            catch (TspValidationException tspValidationException)
            {
                log.Error(String.Format("TSP token is invalid {0} {1}", tspValidationException.Message, response));
                throw tspValidationException;
            }
        }

        private void ValidateSignature(TimeStampResponse response)
        {
            // The signer ID names the issuer and serial number of the signing certificate and is
            // used to pick that certificate out of those embedded in the token.
            SignerID signer = response.TimeStampToken.SignerID;
            CmsSignedData cms = response.TimeStampToken.ToCmsSignedData();
            var allCerts = response.TimeStampToken.GetCertificates("collection");
            ICollection matches = allCerts.GetMatches(signer);
            // Exactly one match is required. Zero matches means no signer certificate was
            // included, and several would leave the choice ambiguous; both cases throw before any
            // signature check.
            if (matches.Count != 1)
            {
                log.Error(String.Format("Cannot find unique certificate in the token. Count is {0} should be 1.", matches.Count));
                throw new Exception(Resources.TspProvider_CertNotFoundInToken);
            }
            IEnumerator enumerator = matches.GetEnumerator();
            enumerator.MoveNext();
            var cert = (Org.BouncyCastle.X509.X509Certificate)enumerator.Current;

            try
            {
                log.Debug(String.Format("Validating token signature using X509 subj='{0}' sn={1}", cert.SubjectDN, cert.SerialNumber));
                response.TimeStampToken.Validate(cert);
                log.Debug("Token signature validated.");
            }
            catch (TspValidationException ex)
            {
                this.SignatureValidationException = ex;
                log.Error(String.Format("TSP token signature is invalid {0} {1}", ex.Message, response));
                throw;
            }
        }

        /// <summary>
        /// Maps an algorithm name to its digest size in bytes; for example SHA-1 has 160 bits,
        /// which is 20 bytes. The match is exact and case-sensitive, so "SHA256" or "sha-256"
        /// throws the unsupported-hash error.
        /// </summary>
        private int HashLength(string hashAlgorithm)
        {
            switch (hashAlgorithm)
            {
                case "SHA-1":
                    return 20;
                case "SHA-256":
                    return 32;
                case "SHA-512":
                    return 64;
                default:
                    throw new Exception(Resources.TspProvider_UnsupportedHash);
            }
        }

        /// <summary>
        /// Reads the settings at call time, so every request reflects the current proxy and
        /// authentication choices.
        /// </summary>
        private HttpWebRequest CreateHttpWebRequest(string serverUrl)
        {
            SettingsModel settings = Manager.Instance.SettingsManager.Settings;
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(serverUrl);
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/timestamp-query";

            // When the system proxy settings are chosen, the request keeps its default proxy.
            // Otherwise an explicit proxy is required, and having neither option checked throws.
            if (!settings.GeneralSettings.IeSettingsIsChecked)
            {
                // proxy server is not in ie settings
                if (settings.GeneralSettings.ProxyIsChecked)
                {
                    // Prepare credentials for proxy
                    NetworkCredential myNetworkCredential = new NetworkCredential();
                    myNetworkCredential.UserName = settings.GeneralSettings.UserName;
                    myNetworkCredential.Password = settings.GeneralSettings.Password;

                    // Prepare proxy
                    string[] proxyData = settings.GeneralSettings.ProxyServer.Split(':');
                    // ProxyServer must be in host:port form: "host:8080" splits into exactly two
                    // parts. A value with no colon, or with extra colons such as an IPv6 literal,
                    // throws. A non-numeric port makes int.Parse throw a FormatException.
                    if (proxyData.Length != 2)
                    {
                        throw new Exception(Resources.TspProvider_ProxyServerBadForm);
                    }

                    WebProxy proxy = new WebProxy(proxyData[0], int.Parse(proxyData[1]));
                    proxy.Credentials = myNetworkCredential;
                    proxy.BypassProxyOnLocal = false;

                    // Add proxy
                    httpWebRequest.Proxy = proxy;
                    httpWebRequest.PreAuthenticate = true;
                }
                else
                {
                    throw new Exception(Resources.TspProvider_NoInternetConnMethod);
                }
            }

            // TSA server selected
            if (settings.TsaMode)
            {
                // TSA mode wins if both modes are set. Within a mode, login data takes precedence
                // over a client certificate, and IP authentication adds nothing; if none of the
                // three is checked, the call throws.
                if (settings.TsaSettings.AuthLoginDataIsChecked)
                {
                    httpWebRequest.Credentials = new NetworkCredential(settings.TsaSettings.LoginName, settings.TsaSettings.LoginPassword);
                }
                else if (settings.TsaSettings.AuthCertIsChecked)
                {
                    httpWebRequest.ClientCertificates.Add(settings.TsaSettings.AuthCert);
                }
                else if(!settings.TsaSettings.AuthIpIsChecked)
                {
                    throw new Exception(Resources.TspProvider_TsaNoModeSelected);
                }                
            }
            // ATSA server selected
            else if(settings.AtsaMode)
            {
                if (settings.AtsaSettings.AuthLoginDataIsChecked)
                {
                    httpWebRequest.Credentials = new NetworkCredential(settings.AtsaSettings.LoginName, settings.AtsaSettings.LoginPassword);
                }
                else if (settings.AtsaSettings.AuthCertIsChecked)
                {
                    httpWebRequest.ClientCertificates.Add(settings.AtsaSettings.AuthCert);
                }
                else if(!settings.AtsaSettings.AuthIpIsChecked)
                {
                    throw new Exception(Resources.TspProvider_AtsaNoModeselected);
                }
            }

            // With neither mode set, the request is sent without credentials or a client
            // certificate.
            return httpWebRequest;
        }
    }


}
