using QTSAKlient2.Properties;

namespace QTSAKlient2.ViewModels
{
    /// <summary>
    /// View model of the about page: the program's version and the links it offers.
    /// </summary>
    public class AboutViewModel : BaseViewModel
    {
        public string AppVersion => Utils.AppVersion.getCurrentVersion().ToString();

        public string CertificatePoliciesUrl => Resources.AboutVM_CertificatePoliciesUrl;

        public string QualifiedTsUrl => Resources.AboutVM_QualifiedTSUrl;

        public string TsaCertificatesUrl => Resources.AboutVM_TsaCertificatesUrl;
    }
}
