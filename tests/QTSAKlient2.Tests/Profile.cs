using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using QTSAKlient2.Models;
using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Xunit;

// The tests share Manager's singleton and the profile files, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QTSAKlient2.Tests
{
    /// <summary>
    /// Reaches Manager without its public constructor, whose UpgradeService needs WPF: the private
    /// Manager(bool) becomes the singleton, and the private LoadProfile reads the saved files back.
    /// </summary>
    internal static class Profile
    {
        public static Manager Fresh()
        {
            Manager manager = (Manager)Activator.CreateInstance(typeof(Manager), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { true }, null);
            manager.TimeStampsManager = new TimeStampsManager();
            typeof(Manager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, manager);
            return manager;
        }

        public static Manager Reload()
        {
            return (Manager)typeof(Manager).GetMethod("LoadProfile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Manager.Instance, null);
        }

        public static X509Certificate2 Certificate(string subject)
        {
            RsaKeyPairGenerator keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair keyPair = keyGenerator.GenerateKeyPair();
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(new X509Name(subject));
            generator.SetSubjectDN(new X509Name(subject));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(keyPair.Public);
            return new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private)).GetEncoded());
        }
    }
}
