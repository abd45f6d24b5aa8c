namespace QTSAKlient2.Models
{
    /// <summary>
    /// Set of settings
    /// </summary>
    public class SettingsModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsModel()
        {
            // Every part is created up front, so loading code can set fields without null checks.
            GeneralSettings = new GeneralSettingsModel();
            TsaSettings = new TsaSettingsModel();
            // TSA and ATSA share one model type and differ only by element-name prefix in the
            // file.
            AtsaSettings = new TsaSettingsModel();
        }

        /// <summary>
        /// General settings
        /// </summary>
        public GeneralSettingsModel GeneralSettings { get; set; }
        /// <summary>
        /// TSA settings
        /// </summary>
        public TsaSettingsModel TsaSettings { get; set; }
        /// <summary>
        /// ATSA settings
        /// </summary>
        public TsaSettingsModel AtsaSettings { get; set; }
        /// <summary>
        /// App mode TSA ?
        /// </summary>
        public bool TsaMode { get; set; }
        /// <summary>
        /// App node ATSA ?
        /// </summary>
        public bool AtsaMode { get; set; }
    }
}
