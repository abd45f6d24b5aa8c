/*
 * Holds the live SettingsModel and the hash-algorithm and time-stamp-server lists offered for TSA
 * and ATSA. The Set methods copy values into the model and log a one-line summary, with non-empty
 * passwords shown as "***". Nothing reaches disk until SerializeSettings writes the whole model to
 * QTSAKlient2Settings.xml in the user's local application-data folder. It uses the element names
 * that Manager.DeserializeSettings reads, so names on both sides must be changed together. Every
 * new instance reads the server lists from the ini files again.
 */
using log4net;
using QTSAKlient2.Properties;
using QTSAKlient2.Utils;
using Org.BouncyCastle.Tsp;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System;

namespace QTSAKlient2.Models
{
    /// <summary>
    /// Manager of settigns
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// A single static logger for the type. All the Set methods and SerializeSettings write
        /// through it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set of settings
        /// </summary>
        private SettingsModel _settings;
    
        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsManager()
        {
            // Starts with default settings. Manager replaces them through the Settings setter when
            // a saved file was loaded.
            _settings = new SettingsModel();
            // Manager creates several SettingsManager objects during start-up, and each one reads
            // both ini files again.
            InitCollections();
        }

        /// <summary>
        /// Settings
        /// </summary>
        public SettingsModel Settings { get => _settings; set => _settings = value; }
        /// <summary>
        /// Available TSA algorithms
        /// </summary>
        public ObservableCollection<ShaAlgorithmType> TsaShaAlogirthms { get; set; }
        /// <summary>
        /// Available TSA timestamps servers
        /// </summary>
        public ObservableCollection<TimeStampServerModel> TsaTimeStampServers { get; set; }
        /// <summary>
        /// Available ATSA algorithms
        /// </summary>
        public ObservableCollection<ShaAlgorithmType> AtsaShaAlogirthms { get; set; }
        /// <summary>
        /// Available ATSA timestamps servers
        /// </summary>
        public ObservableCollection<TimeStampServerModel> AtsaTimeStampServers { get; set; }

        /// <summary>
        /// Init collections
        /// </summary>
        private void InitCollections()
        {
            // Both algorithms start unchecked. The OIDs come from BouncyCastle's TspAlgorithms
            // constants, so each entry pairs a resource description with a standard digest OID.
            TsaShaAlogirthms = new ObservableCollection<ShaAlgorithmType>
            {
                new ShaAlgorithmType(Resources.ShaAlgorithmDescription_Sha256, TspAlgorithms.Sha256, false),
                new ShaAlgorithmType(Resources.ShaAlgorithmDescription_Sha512, TspAlgorithms.Sha512, false)
            };
            // The server list is created even when the ini file is missing, so it is empty rather
            // than null.
            TsaTimeStampServers = new ObservableCollection<TimeStampServerModel>();
            //TSA servers from file
            if (File.Exists(SystemUtils.AssemblyDirectory + @"\Files\" + @"TSA_urls.ini"))
            {
                // ReadAllLines can throw, for example if the file is locked. The exception is not
                // caught in this constructor and goes to whoever creates the manager.
                string[] tsaFile = File.ReadAllLines(SystemUtils.AssemblyDirectory + @"\Files\" + @"TSA_urls.ini");
                foreach (string tsa in tsaFile)
                {
                    string[] nameUrl = tsa.Split(',');
                    if (nameUrl.Length == 2)
                    {
                        TsaTimeStampServers.Add(new TimeStampServerModel(nameUrl[0], nameUrl[1]));
                    }
                }
            }


            // Same two algorithms as for TSA, but as separate objects, so checking one in the ATSA
            // list does not change the TSA list.
            AtsaShaAlogirthms = new ObservableCollection<ShaAlgorithmType>
            {
                new ShaAlgorithmType(Resources.ShaAlgorithmDescription_Sha256, TspAlgorithms.Sha256, false),
                new ShaAlgorithmType(Resources.ShaAlgorithmDescription_Sha512, TspAlgorithms.Sha512, false)
            };
            AtsaTimeStampServers = new ObservableCollection<TimeStampServerModel>();
            //ATSA servers from file
            if (File.Exists(SystemUtils.AssemblyDirectory + @"\Files\" + @"ATSA_urls.ini"))
            {
                // The ATSA list follows the same "name,url" rules as the TSA file above.
                string[] tsaFile = File.ReadAllLines(SystemUtils.AssemblyDirectory + @"\Files\" + @"ATSA_urls.ini");
                foreach (string tsa in tsaFile)
                {
                    string[] nameUrl = tsa.Split(',');
                    if (nameUrl.Length == 2)
                    {
                        AtsaTimeStampServers.Add(new TimeStampServerModel(nameUrl[0], nameUrl[1]));
                    }
                }
            }
        }

        /// <summary>
        /// Sets general settings
        /// </summary>
        /// <param name="ieSettingsIsChecked"></param>
        /// <param name="proxyIsChecked"></param>
        /// <param name="proxyServer"></param>
        /// <param name="UserName"></param>
        /// <param name="password"></param>
        /// <param name="automaticUpdateIsChecked"></param>
        /// <param name="printWithoutPreview"></param>
        /// <param name="saveAlsoSourceFile"></param>
        public void SetGeneralSettings(bool ieSettingsIsChecked, bool proxyIsChecked,
                                       string proxyServer, string UserName, string password, bool automaticUpdateIsChecked, bool printWithoutPreview, bool saveAlsoSourceFile)
        {
            // Overwrites every general field except LastOpenedVersion. The change lives only in
            // memory until SerializeSettings is called.
            _settings.GeneralSettings.IeSettingsIsChecked= ieSettingsIsChecked;
            _settings.GeneralSettings.ProxyIsChecked = proxyIsChecked;
            _settings.GeneralSettings.ProxyServer = proxyServer;
            _settings.GeneralSettings.UserName = UserName;
            _settings.GeneralSettings.Password = password;
            _settings.GeneralSettings.AutomaticUpdateIsChecked = automaticUpdateIsChecked;
            _settings.GeneralSettings.PrintWithoutPreview = printWithoutPreview;
            _settings.GeneralSettings.SaveAlsoSourceFile = saveAlsoSourceFile;

            // In C#, += on a null string treats null as empty. So when neither IE settings nor
            // proxy is chosen, the message starts with "; Username for proxy server".
            string logString = null;
            if(ieSettingsIsChecked)
            {
                // IE settings take priority in the log when both flags are true.
                logString+="Internet connection = Internet Explorer settings";
            }
            else if(proxyIsChecked)
            {
                logString+="Internet connection = using proxy server";
            }
            // The proxy server address is not logged, the user name is logged as is, and a
            // non-empty password appears only as "***".
            logString += "; Username for proxy server = " + UserName + "; Password for proxy server = " + (string.IsNullOrEmpty(password) ? "" : "***");
            // PrintWithoutPreview and SaveAlsoSourceFile are stored but are not part of the log
            // line.
            logString += "; Automatic updates set to = " + automaticUpdateIsChecked.ToString();
            log.Info("General settings set to: " + logString);
        }

        /// <summary>
        /// Sets TSA settings
        /// </summary>
        /// <param name="tsaAuthCertIsChecked"></param>
        /// <param name="tsaIpIsChecked"></param>
        /// <param name="tsaAuthLoginDataIsChecked"></param>
        /// <param name="tsaAuthCert"></param>
        /// <param name="tsaLoginName"></param>
        /// <param name="tsaLoginPassword"></param>
        /// <param name="tsaPolitics"></param>
        /// <param name="selectedMessageImprintType"></param>
        /// <param name="tsaSelectedTimeStampServer"></param>
        public void SetTsaSettings(bool tsaAuthCertIsChecked, bool tsaIpIsChecked, bool tsaAuthLoginDataIsChecked,
                                   X509Certificate2 tsaAuthCert, string tsaLoginName,
                                   string tsaLoginPassword, string tsaPolitics, string selectedMessageImprintType,
                                   string tsaSelectedTimeStampServer)
        {
            // The certificate object is stored by reference, so the caller's instance becomes the
            // one that is later saved.
            _settings.TsaSettings.AuthCertIsChecked = tsaAuthCertIsChecked;
            _settings.TsaSettings.AuthIpIsChecked = tsaIpIsChecked;
            _settings.TsaSettings.AuthLoginDataIsChecked= tsaAuthLoginDataIsChecked;
            _settings.TsaSettings.AuthCert = tsaAuthCert;
            _settings.TsaSettings.LoginName = tsaLoginName;
            _settings.TsaSettings.LoginPassword = tsaLoginPassword;
            _settings.TsaSettings.Politics = tsaPolitics;
            _settings.TsaSettings.MessageImprintType = selectedMessageImprintType;
            _settings.TsaSettings.SelectedTimeStampServer = tsaSelectedTimeStampServer;

            string logString = null;
            // Only the first checked method is named, in the order certificate, login data, IP.
            // For example, certificate and IP both checked logs only "certificate".
            if (tsaAuthCertIsChecked)
            {
                logString += "Tsa authentication - certificate";
            }
            else if (tsaAuthLoginDataIsChecked)
            {
                logString += "Tsa authentication - login data";
            }
            else if (tsaIpIsChecked)
            {
                logString += "Tsa authentication - anonymous using IP";
            }

            // Only the subject of the certificate is logged.
            if (tsaAuthCert != null)
            {
                logString += "; Auth cert set to " + tsaAuthCert.Subject;
            }
            // The login name is logged as is, and a non-empty password appears as "***".
            logString += "; Login data for tsa - " + tsaLoginName + ":" + (string.IsNullOrEmpty(tsaLoginPassword) ? "" : "***") +
                         "; TSA politics - " + tsaPolitics + "; Selected hash alg - " + selectedMessageImprintType;
            // A null server is left out of the log; an empty string is still logged.
            if (tsaSelectedTimeStampServer != null)
            {
                logString += "; Selected time stamp server - " + tsaSelectedTimeStampServer;
            }

            log.Info("TSA settings set to - " + logString);
        }

        /// <summary>
        /// Sets ATSA settings
        /// </summary>
        /// <param name="atsaAuthCertIsChecked"></param>
        /// <param name="atsaIpIsChecked"></param>
        /// <param name="atsaAuthLoginDataIsChecked"></param>
        /// <param name="atsaAuthCert"></param>
        /// <param name="atsaLoginName"></param>
        /// <param name="atsaLoginPassword"></param>
        /// <param name="atsaPolitics"></param>
        /// <param name="selectedMessageImprintType"></param>
        /// <param name="atsaSelectedTimeStampServer"></param>
        public void SetAtsasettings(bool atsaAuthCertIsChecked, bool atsaIpIsChecked, bool atsaAuthLoginDataIsChecked,
                                   X509Certificate2 atsaAuthCert, string atsaLoginName,
                                   string atsaLoginPassword, string atsaPolitics, string selectedMessageImprintType,
                                   string atsaSelectedTimeStampServer)
        {
            // Same as SetTsaSettings but writes the AtsaSettings object.
            _settings.AtsaSettings.AuthCertIsChecked = atsaAuthCertIsChecked;
            _settings.AtsaSettings.AuthIpIsChecked = atsaIpIsChecked;
            _settings.AtsaSettings.AuthLoginDataIsChecked = atsaAuthLoginDataIsChecked;
            _settings.AtsaSettings.AuthCert = atsaAuthCert;
            _settings.AtsaSettings.LoginName = atsaLoginName;
            _settings.AtsaSettings.LoginPassword = atsaLoginPassword;
            _settings.AtsaSettings.Politics = atsaPolitics;
            _settings.AtsaSettings.MessageImprintType = selectedMessageImprintType;
            _settings.AtsaSettings.SelectedTimeStampServer = atsaSelectedTimeStampServer;

            string logString = null;
            if (atsaAuthCertIsChecked)
            {
                // The detail text reads "Tsa authentication" here as well. Only the "ATSA
                // settings" prefix in the final log line shows which section was set.
                logString += "Tsa authentication - certificate";
            }
            else if (atsaAuthLoginDataIsChecked)
            {
                logString += "Tsa authentication - login data";
            }
            else if (atsaIpIsChecked)
            {
                logString += "Tsa authentication - anonymous using IP";
            }

            if (atsaAuthCert != null)
            {
                logString += "; Auth cert set to " + atsaAuthCert.Subject;
            }
            logString += "; Login data for tsa - " + atsaLoginName + ":" + (string.IsNullOrEmpty(atsaLoginPassword) ? "" : "***") +
                         "; TSA politics - " + atsaPolitics + "; Selected hash alg - " + selectedMessageImprintType;
            if (atsaSelectedTimeStampServer != null)
            {
                logString += "; Selected time stamp server - " + atsaSelectedTimeStampServer;
            }
            log.Info("ATSA settings set to - " + logString);
        }

        /// <summary>
        /// Sets mode to TSA
        /// </summary>
        /// <param name="value"></param>
        public void SetTsaMode(bool value)
        {
            // Sets only TsaMode and leaves AtsaMode alone, so callers must set both flags. The log
            // line is written even when value is false.
            _settings.TsaMode = value;
            log.Info("App mode set to TSA");
        }

        /// <summary>
        /// Sets mode to ATSA
        /// </summary>
        /// <param name="value"></param>
        public void SetAtsaMode(bool value)
        {
            // Only TsaMode decides what SerializeSettings writes, so this flag has no effect on
            // the saved mode.
            _settings.AtsaMode = value;
            log.Info("App mode set to ATSA");
        }
        /// <summary>
        /// Serialize settings for saving state to file
        /// </summary>
        public void SerializeSettings()
        {
            // A single try covers building and saving the document. On failure the error is logged
            // and the method returns normally, so the caller cannot tell whether the file was
            // written.
            try
            {
                log.Info("Start serializing settings");
                XmlDocument settingsDocument = new XmlDocument();

                XmlDeclaration xmldecl;
                // Declares UTF-8 to match the encoding XmlDocument.Load detects when the file is
                // read back.
                xmldecl = settingsDocument.CreateXmlDeclaration("1.0", "utf-8", null);

                settingsDocument.AppendChild(xmldecl);
                XmlElement rootSettingsNode = settingsDocument.CreateElement("QtsaKlientSettings");

                //Mode
                XmlNode modeNode = settingsDocument.CreateElement("Mode");
                // If TsaMode is false the file says "ATSA", even when AtsaMode is also false.
                // DeserializeSettings then sets AtsaMode to true.
                if (_settings.TsaMode)
                {
                    modeNode.InnerText = "TSA";
                }
                else
                {
                    modeNode.InnerText = "ATSA";
                }
                rootSettingsNode.AppendChild(modeNode);


                //General
                XmlNode generalNode = settingsDocument.CreateElement("GeneralSettings");

                XmlNode ieSettingsCheck = settingsDocument.CreateElement("IeSettingsIsChecked");
                // bool.ToString writes "True" or "False", which matches the reader's exact
                // comparison with "True".
                ieSettingsCheck.InnerText = _settings.GeneralSettings.IeSettingsIsChecked.ToString();
                generalNode.AppendChild(ieSettingsCheck);

                XmlNode proxySettingsCheck = settingsDocument.CreateElement("ProxyIsChecked");
                proxySettingsCheck.InnerText = _settings.GeneralSettings.ProxyIsChecked.ToString();
                generalNode.AppendChild(proxySettingsCheck);


                XmlNode proxyServer = settingsDocument.CreateElement("ProxyServer");
                // A null value leaves an empty element. It reads back as an empty string, not
                // null.
                proxyServer.InnerText = _settings.GeneralSettings.ProxyServer;
                generalNode.AppendChild(proxyServer);

                XmlNode loginName = settingsDocument.CreateElement("UserName");
                loginName.InnerText = _settings.GeneralSettings.UserName;
                generalNode.AppendChild(loginName);


                XmlNode password = settingsDocument.CreateElement("Password");
                if(_settings.GeneralSettings.Password!=null)
                {
                    // Encrypted for the current Windows user, then Base64; an empty password
                    // writes an empty element, which loads back as null.
                    password.InnerText = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(_settings.GeneralSettings.Password), null, DataProtectionScope.CurrentUser));
                }
                generalNode.AppendChild(password);

                XmlNode automaticUpdate = settingsDocument.CreateElement("AutomaticUpdate");
                automaticUpdate.InnerText = _settings.GeneralSettings.AutomaticUpdateIsChecked.ToString();
                generalNode.AppendChild(automaticUpdate);

                XmlNode lastOpenedVersion = settingsDocument.CreateElement("LastOpenedVersion");
                lastOpenedVersion.InnerText = _settings.GeneralSettings.LastOpenedVersion;
                generalNode.AppendChild(lastOpenedVersion);

                XmlNode printWithoutPreview = settingsDocument.CreateElement("PrintWithoutPreview");
                printWithoutPreview.InnerText = _settings.GeneralSettings.PrintWithoutPreview.ToString();
                generalNode.AppendChild(printWithoutPreview);

                XmlNode saveAlsoSourceFile = settingsDocument.CreateElement("SaveAlsoSourceFile");
                saveAlsoSourceFile.InnerText = _settings.GeneralSettings.SaveAlsoSourceFile.ToString();
                generalNode.AppendChild(saveAlsoSourceFile);


 

                rootSettingsNode.AppendChild(generalNode);


                //TSA settings
                XmlNode tsaNode = settingsDocument.CreateElement("TsaSettings");


                XmlNode authCertCheck = settingsDocument.CreateElement("TsaAuthCertIsChecked");
                authCertCheck.InnerText = _settings.TsaSettings.AuthCertIsChecked.ToString();
                tsaNode.AppendChild(authCertCheck);

                XmlNode authIpCheck = settingsDocument.CreateElement("TsaAuthIpIsChecked");
                authIpCheck.InnerText = _settings.TsaSettings.AuthIpIsChecked.ToString();
                tsaNode.AppendChild(authIpCheck);

                XmlNode authLoginDataCheck = settingsDocument.CreateElement("TsaAuthLoginDataIsChecked");
                authLoginDataCheck.InnerText = _settings.TsaSettings.AuthLoginDataIsChecked.ToString();
                tsaNode.AppendChild(authLoginDataCheck);


                XmlNode cert = settingsDocument.CreateElement("TsaAuthCert");
                if(_settings.TsaSettings.AuthCert!=null)
                {
                    // RawData is the encoded certificate only, so any private key attached to the
                    // certificate is not saved.
                    cert.InnerText = Convert.ToBase64String(_settings.TsaSettings.AuthCert.RawData);
                }
                tsaNode.AppendChild(cert);

                XmlNode tsaLoginName = settingsDocument.CreateElement("TsaLoginName");
                tsaLoginName.InnerText = _settings.TsaSettings.LoginName;
                tsaNode.AppendChild(tsaLoginName);

                XmlNode tsaLoginPassword = settingsDocument.CreateElement("TsaLoginPassword");
                if(_settings.TsaSettings.LoginPassword!=null)
                {
                    // Encrypted with the same current-user scope that ReadPassword uses to
                    // decrypt. A different Windows user cannot decrypt it.
                    tsaLoginPassword.InnerText = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(_settings.TsaSettings.LoginPassword), null, DataProtectionScope.CurrentUser));
                }
                tsaNode.AppendChild(tsaLoginPassword);

                XmlNode politics = settingsDocument.CreateElement("TsaPolitics");
                politics.InnerText = _settings.TsaSettings.Politics;
                tsaNode.AppendChild(politics);

                XmlNode messageImprintType = settingsDocument.CreateElement("TsaMessageImprintType");
                messageImprintType.InnerText = _settings.TsaSettings.MessageImprintType;
                tsaNode.AppendChild(messageImprintType);

                XmlNode tsaSelectedTimeStampServer = settingsDocument.CreateElement("TsaSelectedTimeStampServer");
                tsaSelectedTimeStampServer.InnerText = _settings.TsaSettings.SelectedTimeStampServer;
                tsaNode.AppendChild(tsaSelectedTimeStampServer);


                rootSettingsNode.AppendChild(tsaNode);


                //ATSA Settings
                XmlNode atsaNode = settingsDocument.CreateElement("AtsaSettings");


                // The TSA element variables are reused here. Each variable gets a new element with
                // an Atsa name before it is appended, so the TSA elements are unaffected.
                authCertCheck = settingsDocument.CreateElement("AtsaAuthCertIsChecked");
                authCertCheck.InnerText = _settings.AtsaSettings.AuthCertIsChecked.ToString();
                atsaNode.AppendChild(authCertCheck);

                authIpCheck = settingsDocument.CreateElement("AtsaAuthIpIsChecked");
                authIpCheck.InnerText = _settings.AtsaSettings.AuthIpIsChecked.ToString();
                atsaNode.AppendChild(authIpCheck);

                authLoginDataCheck = settingsDocument.CreateElement("AtsaAuthLoginDataIsChecked");
                authLoginDataCheck.InnerText = _settings.AtsaSettings.AuthLoginDataIsChecked.ToString();
                atsaNode.AppendChild(authLoginDataCheck);


                // Must stay "AtsaCert" to match the reader in Manager.DeserializeSettings.
                cert = settingsDocument.CreateElement("AtsaCert");
                if (_settings.AtsaSettings.AuthCert != null)
                {
                    cert.InnerText = Convert.ToBase64String(_settings.AtsaSettings.AuthCert.RawData);
                }
                atsaNode.AppendChild(cert);

                XmlNode atsaLoginName = settingsDocument.CreateElement("AtsaLoginName");
                atsaLoginName.InnerText = _settings.AtsaSettings.LoginName;
                atsaNode.AppendChild(atsaLoginName);

                XmlNode atsaLoginPassword = settingsDocument.CreateElement("AtsaLoginPassword");
                if (_settings.AtsaSettings.LoginPassword != null)
                {
                    atsaLoginPassword.InnerText = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(_settings.AtsaSettings.LoginPassword), null, DataProtectionScope.CurrentUser));
                }
                atsaNode.AppendChild(atsaLoginPassword);

                politics = settingsDocument.CreateElement("AtsaPolitics");
                politics.InnerText = _settings.AtsaSettings.Politics;
                atsaNode.AppendChild(politics);

                messageImprintType = settingsDocument.CreateElement("AtsaMessageImprintType");
                messageImprintType.InnerText = _settings.AtsaSettings.MessageImprintType;
                atsaNode.AppendChild(messageImprintType);

                XmlNode atsaSelectedTimeStampServer = settingsDocument.CreateElement("AtsaSelectedTimeStampServer");
                atsaSelectedTimeStampServer.InnerText = _settings.AtsaSettings.SelectedTimeStampServer;
                atsaNode.AppendChild(atsaSelectedTimeStampServer);


                rootSettingsNode.AppendChild(atsaNode);



                // The root is attached after all of its children have been built. Appending it any
                // earlier would not change the output.
                settingsDocument.AppendChild(rootSettingsNode);

                // Overwrites the previous file completely. Reading UserLocalAppDirectory creates
                // the folder if it does not exist.
                settingsDocument.Save(SystemUtils.UserLocalAppDirectory + @"\" + @"QTSAKlient2Settings.xml");
                log.Info("Settings data successfully serialized");
            }
            catch (Exception ex)
            {
                // The in-memory settings stay as they are, so a later call can try to save again.
                log.Error("Settings serialization failed - " + ex.ToString());
            }
        }
    }
}
