/*
 * Returns a certificate's subject common name, or null when there is none. BouncyCastle parses the
 * raw subject name into parallel lists of attribute OIDs and values. ConvertOid turns each OID
 * into its short label, and the first pair labelled CN supplies the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;

namespace QTSAKlient2.Utils
{
	public static class CertificateUtils
	{
		public static string FindCertCommonName(X509Certificate2 cert)
		{
			// The OID list and the value list share indexes, so index i of one belongs to index i
			// of the other.
			var x509Name = X509Name.GetInstance(cert.SubjectName.RawData);
			var oids = x509Name.GetOidList();
			var values = x509Name.GetValueList();
			ICollection<System.Tuple<string, string>> oidValuePair = new List<System.Tuple<string, string>>();

			for (int i = 0; i < oids.Count; i++)
			{
				oidValuePair.Add(ConvertOid(oids[i].ToString(), values[i].ToString()));
			}

			if (oidValuePair == null)
				return null;

			// If the subject holds more than one CN, the first in encoded order is returned.
			var tuple = oidValuePair.FirstOrDefault(t => t.Item1 == "CN");
			return tuple == null ? null : tuple.Item2;
		}

		/// <summary>
		/// Maps X.500 attribute type OIDs under 2.5.4 to short labels. Unlisted OIDs get an empty
		/// label, so they stay in the list but never match "CN".
		/// </summary>
		private static System.Tuple<string, string> ConvertOid(string oid, string value)
		{
			switch (oid)
			{
				case "2.5.4.3":
					return new System.Tuple<string, string>("CN", value);
				case "2.5.4.4":
					return new System.Tuple<string, string>("SN", value);
				case "2.5.4.5":
					return new System.Tuple<string, string>("serialNumber", value);
				case "2.5.4.6":
					return new System.Tuple<string, string>("C", value);
				case "2.5.4.7":
					return new System.Tuple<string, string>("L", value);
				case "2.5.4.8":
					return new System.Tuple<string, string>("ST", value);
				case "2.5.4.9":
					return new System.Tuple<string, string>("streetAddress", value);
				case "2.5.4.10":
					return new System.Tuple<string, string>("O", value);
				case "2.5.4.11":
					return new System.Tuple<string, string>("OU", value);
				case "2.5.4.12":
					return new System.Tuple<string, string>("T", value);
				case "2.5.4.17":
					return new System.Tuple<string, string>("postalCode", value);
				case "2.5.4.42":
					return new System.Tuple<string, string>("GN", value);
				case "2.5.4.43":
					return new System.Tuple<string, string>("initials", value);
				case "2.5.4.44":
					return new System.Tuple<string, string>("generation", value);
				case "2.5.4.97":
					return new System.Tuple<string, string>("organizationIdentifier", value);
				default:
					return new System.Tuple<string, string>("", value);
			}
		}
	}
}
