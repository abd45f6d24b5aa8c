namespace QTSAKlient2.Models
{
	using QTSAKlient2.Utils;
	using System.Security.Cryptography.X509Certificates;

	/// <summary>
	/// Class for managing setting of TSA
	/// </summary>
	public class TsaSettingsModel
	{

		public TsaSettingsModel()
		{

			// IP authentication starts selected.
			AuthIpIsChecked = true;
			AuthCertIsChecked = false;
			AuthLoginDataIsChecked = false;
			AuthCert = null;
			LoginName = null;
			LoginPassword = null;
			Politics = null;
			// The default is a display string from the resources, not a HashAlgorithm value, so
			// anything compared against it must use the same resource text.
			MessageImprintType = Properties.Resources.ShaAlgorithmDescription_Sha256;
			SelectedTimeStampServer = null;
		}

		/// <summary>
		/// Authenticate using certificate
		/// </summary>
		public bool AuthCertIsChecked { get; set; }

		/// <summary>
		/// Authenticate using IP address
		/// </summary>
		public bool AuthIpIsChecked { get; set; }

		/// <summary>
		/// Authenticate using login name and password
		/// </summary>
		public bool AuthLoginDataIsChecked { get; set; }

		/// <summary>
		/// Certificate for authentification
		/// </summary>
		public X509Certificate2 AuthCert { get; set; }

		/// <summary>
		/// Login name for authentification
		/// </summary>
		public string LoginName { get; set; }

		/// <summary>
		/// Login password for authentification
		/// </summary>
		public string LoginPassword { get; set; }

		/// <summary>
		/// Politice package of certificate which is used for creating time stamp
		/// </summary>
		public string Politics { get; set; }


		/// <summary>
		/// Encryption type for hashing by algorithm sha 256, 384 or 512
		/// Contains also message imprint for request
		/// </summary>
		public string MessageImprintType { get; set; }

		/// <summary>
		/// Selected time stamp server from combobox, contains url address of server as string
		/// </summary>
		public string SelectedTimeStampServer { get; set; }



	}
}
