/*
 * Plain holder of public fields that ICAUpgrade.LoadConfiguration hands to the update engine; it
 * has no logic or defaults of its own.
 */
namespace ICAUpgradeWrapper
{
    /// <summary>
    /// Configuration handed to the update engine by <see cref="ICAUpgrade.LoadConfiguration"/>.
    /// </summary>
    public class ICAUpgradeConfig
    {
        public enum ICAUpgrLanguage
        {
            /// <summary>
            /// The only member, so it is also the default value of lang.
            /// </summary>
            ICAUpgradeLang_CZ
        }

        public string address;
        public string distroID;
        public string clientApp;
        public string agentName;
        public int[] version;
        public string programPath;
        public string downloadPath;
        public string dllPath;
        public string relaxNGPath;
        public ICAUpgrLanguage lang;
        public string logFilename;
        public string executeFilename;
    }
}
