using log4net;
using System;

namespace QTSAKlient2.Models
{
    /// <summary>
    /// General settings for QTSAKlient2 (Same for TSA and ATSA operation)
    /// </summary>
    public class GeneralSettingsModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GeneralSettingsModel()
        {
            // Defaults used when the settings file is missing or leaves an element out: system
            // proxy settings on, explicit proxy off, update checks on.
            IeSettingsIsChecked = true;
            ProxyIsChecked = false;
            ProxyServer = null;
            UserName = null;
            Password = null;
            AutomaticUpdateIsChecked = true;
            // Null here marks a first run, since no earlier version has been recorded.
            LastOpenedVersion = null;
            PrintWithoutPreview = false;
            SaveAlsoSourceFile = false;
        }

        /// <summary>
        /// IE settings is select ?
        /// </summary>
        public Boolean IeSettingsIsChecked { get; set; }
        /// <summary>
        /// Proxy is selected (<see cref="ProxyServer"/> must be filled)
        /// </summary>
        public Boolean ProxyIsChecked { get; set; }
        /// <summary>
        /// IP or DNS of proxy server (if <see cref="ProxyIsChecked"/> ) 
        /// </summary>
        public String ProxyServer { get; set; }
        /// <summary>
        /// User name for proxy server (if <see cref="ProxyIsChecked"/> )
        /// </summary>
        public String UserName { get; set; }
        /// <summary>
        /// Password for proxy server (if <see cref="ProxyIsChecked"/> )
        /// </summary>
        public String Password { get; set; }
        /// <summary>
        /// Check update on every application start ?
        /// </summary>
        public Boolean AutomaticUpdateIsChecked { get; set; }
        /// <summary>
        /// Last opened version (for detection of first run of new version)
        /// </summary>
        public String LastOpenedVersion { get; set; }
        /// <summary>
        /// Just print file and dont see preview
        /// </summary>
        public Boolean PrintWithoutPreview { get; set; }
        /// <summary>
        /// while verify file save also source file
        /// </summary>
        public Boolean SaveAlsoSourceFile { get; set; }
    }
}
