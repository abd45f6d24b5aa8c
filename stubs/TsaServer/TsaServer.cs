// Stand-in for an RFC 3161 time stamp server (TSA or ATSA), for local runs and tests only: it
// signs with a key and a self-signed certificate made at start and answers over plain HTTP.
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace TsaServer
{
    public class TsaServer
    {
        public const string DefaultPolicy = "1.3.6.1.4.1.99999.1.1";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _expectedAuthorization;
        private readonly TimeStampResponseGenerator _responseGenerator;
        private BigInteger _serialNumber = BigInteger.Zero;

        public TsaServer(int port, string user = null, string password = null)
        {
            _listener.Prefixes.Add("http://localhost:" + port + "/");
            if (user != null)
                _expectedAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));

            RsaKeyPairGenerator keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair keyPair = keyGenerator.GenerateKeyPair();

            X509Name name = new X509Name("CN=TSA stand-in, O=QTSAKlient2 tests");
            X509V3CertificateGenerator certificateGenerator = new X509V3CertificateGenerator();
            certificateGenerator.SetSerialNumber(BigInteger.One);
            certificateGenerator.SetIssuerDN(name);
            certificateGenerator.SetSubjectDN(name);
            certificateGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificateGenerator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certificateGenerator.SetPublicKey(keyPair.Public);
            certificateGenerator.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.IdKPTimeStamping));
            X509Certificate certificate = certificateGenerator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private));

            TimeStampTokenGenerator tokenGenerator = new TimeStampTokenGenerator(keyPair.Private, certificate, TspAlgorithms.Sha256, DefaultPolicy);
            tokenGenerator.SetCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new ArrayList { certificate })));
            tokenGenerator.SetAccuracyMillis(500);
            _responseGenerator = new TimeStampResponseGenerator(tokenGenerator, new ArrayList { TspAlgorithms.Sha1, TspAlgorithms.Sha256, TspAlgorithms.Sha512 });
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            using (HttpListenerResponse response = context.Response)
            {
                HttpListenerRequest request = context.Request;
                if (_expectedAuthorization != null && request.Headers["Authorization"] != _expectedAuthorization)
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"TSA\"");
                    return;
                }
                if (request.HttpMethod != "POST" || request.ContentType != "application/timestamp-query")
                {
                    response.StatusCode = 400;
                    return;
                }

                byte[] answer;
                try
                {
                    TimeStampRequest tsRequest = new TimeStampRequest(request.InputStream);
                    lock (_responseGenerator)
                    {
                        // The counter starts again at zero on each start, so serial numbers repeat
                        // across runs, while RFC 3161 requires a TSA's serial numbers to be unique
                        // for every token it issues.
                        _serialNumber = _serialNumber.Add(BigInteger.One);
                        answer = _responseGenerator.Generate(tsRequest, _serialNumber, DateTime.UtcNow).GetEncoded();
                    }
                }
                catch (Exception ex)
                {
                    // A query that does not parse gets a bare 400 with no body here.
                    Console.Error.WriteLine("Bad request: " + ex.Message);
                    response.StatusCode = 400;
                    return;
                }
                response.ContentType = "application/timestamp-reply";
                response.ContentLength64 = answer.Length;
                response.OutputStream.Write(answer, 0, answer.Length);
            }
        }

        /// <summary>
        /// TsaServer [port [user password]]
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8318;
            TsaServer server = new TsaServer(port, args.Length > 2 ? args[1] : null, args.Length > 2 ? args[2] : null);
            server.Start();
            Console.WriteLine("TSA stand-in listening on http://localhost:" + port + "/ - press Enter to stop.");
            Console.ReadLine();
            server.Stop();
        }
    }
}
