/*
 * Builds one shared manager that, on first access, loads the user's settings and time-stamp
 * history from XML files in the user's local application-data folder and keeps them next to an
 * upgrade service. Loading goes through LoadProfile, which calls DeserializeSettings and
 * DeserializeTimeStampsHistory; each of these returns null for a missing or unreadable file, and
 * the constructor then puts fresh managers in their place, so both managers are non-null once
 * construction ends. ReadPassword reverses the encryption done in
 * SettingsManager.SerializeSettings. A background update check reads the loaded settings and
 * stores its outcome in IsUpdateAvailable.
 */
using log4net;
using QTSAKlient2.Utils;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace QTSAKlient2.Models
{
    /// <summary>
    /// QTSAKlient manager
    /// </summary>
    public sealed class Manager
    {
        /// <summary>
        /// One logger for the type, shared by all instances, including the temporary instance that
        /// LoadProfile builds.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Instance of manager
        /// </summary>
        private static volatile Manager _instance;

        /// <summary>
        /// Is update available ?
        /// </summary>
        private bool _isUpdateAvailable;

        /// <summary>
        /// Private constructor
        /// </summary>
        private Manager()
        {
            // This SettingsManager is replaced in both branches below. UpgradeService is set only
            // here and is not taken from the loaded profile.
            SettingsManager = new SettingsManager();
            UpgradeService = new UpgradeService();
            // LoadProfile runs on this instance before the singleton field is assigned, so nothing
            // it calls may read Manager.Instance.
            Manager man = LoadProfile();
            // man is null only when LoadProfile's own try fails. A missing or unreadable file
            // instead gives a non-null man with a null member, and the ?? fallbacks below handle
            // that.
            if (man == null)
            {
                SettingsManager = new SettingsManager();
                TimeStampsManager = new TimeStampsManager();
            }
            else
            {
                // Example: with no QTSAKlient2Settings.xml, DeserializeSettings returns null and a
                // default SettingsManager is used, with IE settings on, automatic update on, and
                // no proxy or passwords.
                SettingsManager = man.SettingsManager ?? new SettingsManager();
                TimeStampsManager = man.TimeStampsManager ?? new TimeStampsManager();
            }
        }

        /// <summary>
        /// Private constructor used for creating empty manager for deserialize
        /// </summary>
        /// <param name="forDeserialize"></param>
        private Manager(bool forDeserialize)
        {
            // Builds a temporary holder for LoadProfile without loading files and without touching
            // the singleton. Its SettingsManager is overwritten by the object initializer in
            // LoadProfile.
            SettingsManager = new SettingsManager();
        }

        //Instance
        private static object _syncRoot = new Object();

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static Manager Instance
        {
            get
            {
                // The null check is repeated inside the lock, so two threads arriving together
                // build only one Manager.
                if (_instance == null)
                {
                    // _syncRoot is private and static, so only this getter takes the lock.
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new Manager();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Manager of settings
        /// </summary>
        public SettingsManager SettingsManager { get; set; }
        /// <summary>
        /// Manager of time stamps
        /// </summary>
        public TimeStampsManager TimeStampsManager { get; set; }
        /// <summary>
        /// Service for upgrade
        /// </summary>
        public UpgradeService UpgradeService { get; set; }

        /// <summary>
        /// Update available ?
        /// </summary>
        public bool IsUpdateAvailable
        {
            get
            {
                // A plain field with no change notification; readers see the value only when they
                // read it after the background check completes.
                return _isUpdateAvailable;
            }
            set
            {
                _isUpdateAvailable = value;
            }
        }

        /// <summary>
        /// Checks for update in the background when automatic updates are on
        /// </summary>
        public void StartAutomaticUpdateCheck()
        {
            // The worker is not stored. Each call starts a separate check, and the last one to
            // complete sets IsUpdateAvailable.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += AutomaticUpdate_DoWork;
            worker.RunWorkerCompleted += AutomaticUpdate_RunWorkerCompleted;
            // DoWork runs on a thread-pool thread. BackgroundWorker raises RunWorkerCompleted
            // through the synchronization context captured here, which is the UI thread when this
            // is called from the UI.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// After check for update done
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutomaticUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reading e.Result when e.Error is set would throw, so Result is read only in this
            // branch. An exception from IsUpgradeAvailable arrives here as e.Error and leaves
            // IsUpdateAvailable unchanged.
            if (e.Error == null)
            {
                // Result is left null when automatic updates are off.
                IsUpdateAvailable = (e.Result as bool?) == true;
            }
            else
            {
                // A failed check is only logged; the user is not told.
                log.Error("Error while asking for new update is available - " + e.Error.ToString());
            }
        }

        /// <summary>
        /// After check for update start
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutomaticUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            // GetInstance only writes a debug line. The Manager.Instance access is what makes sure
            // the singleton exists.
            Manager.Instance.GetInstance();
            // Reads the loaded settings from the worker thread, so a change to this flag after the
            // check has started has no effect on that check.
            if (Manager.Instance.SettingsManager.Settings.GeneralSettings.AutomaticUpdateIsChecked)
            {
                //Check if new update is available
                e.Result = Manager.Instance.UpgradeService.IsUpgradeAvailable();
            }
        }

        /// <summary>
        /// A password is stored encrypted for the current Windows user and Base64-encoded; one
        /// that does not decrypt was saved as plain Base64 before, and reads as such.
        /// </summary>
        private static string ReadPassword(string stored)
        {
            // Text that is not valid Base64 throws FormatException here. It is not caught in this
            // method, so DeserializeSettings discards the whole settings file and defaults are
            // used.
            byte[] bytes = Convert.FromBase64String(stored);
            try
            {
                // bytes is replaced only when Unprotect succeeds. A CryptographicException, for
                // example from data protected under a different Windows user, leaves the raw
                // decoded Base64 bytes in place.
                bytes = ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
            }
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Deserialize profile from files
        /// </summary>
        private Manager LoadProfile()
        {
            // DeserializeSettings and DeserializeTimeStampsHistory catch their own exceptions and
            // return null, so this catch sees only failures while the holder instance is built.
            // Those include reading the server ini files in a new SettingsManager.
            try
            {
                //Settings
                SettingsManager setMan = DeserializeSettings();
                //Time stamps
                TimeStampsManager timeMan = DeserializeTimeStampsHistory();

                // Either member may be null here, and the calling constructor replaces a null
                // member with a fresh manager.
                return new Manager(true) { SettingsManager = setMan, TimeStampsManager = timeMan };
            }
            catch (Exception ex)
            {
                log.Error("Error while icializing manager - " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Just to make sure that first instance was created
        /// </summary>
        /// <returns></returns>
        public void GetInstance()
        {
            log.Debug("Manager instance created");
        }

        /// <summary>
        /// Loads settings data
        /// </summary>
        private SettingsManager DeserializeSettings()
        {
            try
            {
                // Reading UserLocalAppDirectory creates the folder if it is missing, so the
                // File.Exists check below only fails for the file itself.
                String settingsFilePath = SystemUtils.UserLocalAppDirectory + @"\" + @"QTSAKlient2Settings.xml";
                // A missing file returns null without logging anything. That is the normal case on
                // first run.
                if (File.Exists(settingsFilePath))
                {
                    SettingsModel set = new SettingsModel();

                    XmlDocument settingsDoc = new XmlDocument();
                    settingsDoc.Load(settingsFilePath);


                    //Mode
                    XmlNode modeNode = settingsDoc.SelectSingleNode(@"/QtsaKlientSettings/Mode");
                    // A missing Mode element makes modeNode null and throws, which discards all
                    // settings. Any text other than "TSA", including "ATSA" or an empty value,
                    // selects ATSA mode.
                    if (modeNode.InnerText == "TSA")
                    {
                        set.TsaMode = true;
                        set.AtsaMode = false;
                    }
                    else
                    {
                        set.AtsaMode = true;
                        set.TsaMode = false;
                    }


                    //General settings
                    foreach (XmlNode xmlNode in settingsDoc.SelectSingleNode(@"/QtsaKlientSettings/GeneralSettings").ChildNodes)
                    {
                        switch (xmlNode.Name)
                        {
                            case "IeSettingsIsChecked":
                                // The text must be exactly "True", which is what bool.ToString
                                // writes in SerializeSettings. "true" or "1" reads as false.
                                set.GeneralSettings.IeSettingsIsChecked = xmlNode.InnerText == "True";
                                break;
                            case "ProxyIsChecked":
                                set.GeneralSettings.ProxyIsChecked = xmlNode.InnerText == "True";
                                break;
                            case "ProxyServer":
                                // An empty element reads back as an empty string, not null, so
                                // code testing for null sees a value after a save and load.
                                set.GeneralSettings.ProxyServer = xmlNode.InnerText;
                                break;
                            case "UserName":
                                set.GeneralSettings.UserName = xmlNode.InnerText;
                                break;
                            case "Password":
                                // A blank element leaves Password at its null default instead of
                                // decoding an empty string.
                                if(string.IsNullOrWhiteSpace(xmlNode.InnerText))
                                {
                                    break;
                                }
                                // It round-trips with the encryption in SerializeSettings.
                                set.GeneralSettings.Password = ReadPassword(xmlNode.InnerText);
                                break;
                            case "AutomaticUpdate":
                                set.GeneralSettings.AutomaticUpdateIsChecked = xmlNode.InnerText == "True";
                                break;
                            case "LastOpenedVersion":
                                set.GeneralSettings.LastOpenedVersion = xmlNode.InnerText;
                                break;
                            case "PrintWithoutPreview":
                                set.GeneralSettings.PrintWithoutPreview = xmlNode.InnerText == "True";
                                break;
                            case "SaveAlsoSourceFile":
                                set.GeneralSettings.SaveAlsoSourceFile = xmlNode.InnerText == "True";
                                break;
                            default:
                                break;
                        }
                    }


                    //Tsa settings
                    foreach (XmlNode xmlNode in
                        settingsDoc.SelectSingleNode(@"/QtsaKlientSettings/TsaSettings").ChildNodes)
                    {
                        // This switch has no default branch. Names it does not list are skipped,
                        // just as in the general section.
                        switch (xmlNode.Name)
                        {
                            case "TsaAuthCertIsChecked":
                                set.TsaSettings.AuthCertIsChecked = xmlNode.InnerText == "True";
                                break;
                            case "TsaAuthIpIsChecked":
                                set.TsaSettings.AuthIpIsChecked = xmlNode.InnerText == "True";
                                break;
                            case "TsaAuthLoginDataIsChecked":
                                set.TsaSettings.AuthLoginDataIsChecked = xmlNode.InnerText == "True";
                                break;
                            case "TsaAuthCert":
                                if (string.IsNullOrWhiteSpace(xmlNode.InnerText))
                                {
                                    break;
                                }
                                // Only the raw certificate bytes are stored, so a certificate
                                // loaded here has no private key attached. Text that is not Base64
                                // or not a certificate throws and discards all settings.
                                set.TsaSettings.AuthCert = new X509Certificate2(Convert.FromBase64String(xmlNode.InnerText));
                                break;
                            case "TsaLoginName":
                                set.TsaSettings.LoginName = xmlNode.InnerText;
                                break;
                            case "TsaLoginPassword":
                                if (string.IsNullOrWhiteSpace(xmlNode.InnerText))
                                {
                                    break;
                                }
                                // Decoded the same way as the general proxy password.
                                set.TsaSettings.LoginPassword = ReadPassword(xmlNode.InnerText);
                                break;
                            case "TsaPolitics":
                                set.TsaSettings.Politics = xmlNode.InnerText;
                                break;
                            case "TsaSelectedTimeStampServer":
                                set.TsaSettings.SelectedTimeStampServer = xmlNode.InnerText;
                                break;
                            case "TsaMessageImprintType":
                                set.TsaSettings.MessageImprintType = xmlNode.InnerText;
                                break;

                        }
                    }

                    //Atsa settings
                    foreach (XmlNode xmlNode in
                        settingsDoc.SelectSingleNode(@"/QtsaKlientSettings/AtsaSettings").ChildNodes)
                    {
                        switch (xmlNode.Name)
                        {
                            case "AtsaAuthCertIsChecked":
                                set.AtsaSettings.AuthCertIsChecked = xmlNode.InnerText == "True";
                                break;
                            case "AtsaAuthIpIsChecked":
                                set.AtsaSettings.AuthIpIsChecked = xmlNode.InnerText == "True";
                                break;
                            case "AtsaAuthLoginDataIsChecked":
                                set.AtsaSettings.AuthLoginDataIsChecked = xmlNode.InnerText == "True";
                                break;
                            // The element is "AtsaCert", not "AtsaAuthCert". It must keep the same
                            // name as the element SerializeSettings writes, or the ATSA
                            // certificate is silently skipped.
                            case "AtsaCert":
                                if (string.IsNullOrWhiteSpace(xmlNode.InnerText))
                                {
                                    break;
                                }
                                set.AtsaSettings.AuthCert = new X509Certificate2(Convert.FromBase64String(xmlNode.InnerText));
                                break;
                            case "AtsaLoginName":
                                set.AtsaSettings.LoginName = xmlNode.InnerText;
                                break;
                            case "AtsaLoginPassword":
                                if (string.IsNullOrWhiteSpace(xmlNode.InnerText))
                                {
                                    break;
                                }
                                set.AtsaSettings.LoginPassword = ReadPassword(xmlNode.InnerText);
                                break;
                            case "AtsaPolitics":
                                set.AtsaSettings.Politics = xmlNode.InnerText;
                                break;
                            case "AtsaSelectedTimeStampServer":
                                set.AtsaSettings.SelectedTimeStampServer = xmlNode.InnerText;
                                break;
                            case "AtsaMessageImprintType":
                                set.AtsaSettings.MessageImprintType = xmlNode.InnerText;
                                break;

                        }
                    }

                    // This constructor reads the ini server lists again before the parsed model
                    // replaces its default Settings.
                    return new SettingsManager { Settings = set };
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any failure in any section drops the whole file. The caller then starts with
                // default settings, and the next SerializeSettings call overwrites the file.
                log.Error("Error while deserializing settings data - " + ex.ToString());
            }
            return null;

        }

        /// <summary>
        /// Loads time stamps history
        /// </summary>
        private TimeStampsManager DeserializeTimeStampsHistory()
        {
            try
            {
                //Load from file
                if (File.Exists(SystemUtils.UserLocalAppDirectory + @"\" + @"TimeStampsHistory.xml"))
                {
                    TimeStampsManager timeManager = new TimeStampsManager();
                    XmlDocument timeDoc = new XmlDocument();
                    timeDoc.Load(SystemUtils.UserLocalAppDirectory + @"\" + @"TimeStampsHistory.xml");

                    // A missing TimeStamps root makes SelectSingleNode return null and throws,
                    // which discards the whole history. Each child of the root becomes one entry,
                    // in file order.
                    foreach (XmlNode timeNode in timeDoc.SelectSingleNode("/TimeStamps").ChildNodes)
                    {
                        // Fields whose element is missing stay null. GenTime is kept as the stored
                        // text and not parsed.
                        TimeStampReqRes timeStampReqRes = new TimeStampReqRes();

                        foreach (XmlNode xmlNode in timeNode.ChildNodes)
                        {
                            switch (xmlNode.Name)
                            {
                                case "SourceFilePath":
                                    timeStampReqRes.SourceFilePath = xmlNode.InnerText;
                                    break;
                                case "GenTime":
                                    timeStampReqRes.GenTime = xmlNode.InnerText;
                                    break;
                                case "TimeStampFilePath":
                                    timeStampReqRes.TimeStampFilePath = xmlNode.InnerText;
                                    break;
                                case "TimeStampFileName":
                                    timeStampReqRes.TimeStampFileName = xmlNode.InnerText;
                                    break;
                                case "TimeStampFileType":
                                    timeStampReqRes.TimeStampFileType = xmlNode.InnerText;
                                    break;
                                case "TimeStampRequest":
                                    if (string.IsNullOrWhiteSpace(xmlNode.InnerText))
                                    {
                                        // A blank element gives a null array, the same as a
                                        // missing element, and not an empty array.
                                        timeStampReqRes.TimeStampRequest = null;
                                        break;
                                    }
                                    // Malformed Base64 in any one entry throws FormatException and
                                    // drops every entry, not only the bad one.
                                    timeStampReqRes.TimeStampRequest = Convert.FromBase64String(xmlNode.InnerText);
                                    break;
                                case "TimeStampResponse":
                                    if (string.IsNullOrWhiteSpace(xmlNode.InnerText))
                                    {
                                        timeStampReqRes.TimeStampResponse = null;
                                        break;
                                    }
                                    timeStampReqRes.TimeStampResponse = Convert.FromBase64String(xmlNode.InnerText);
                                    break;
                                case "TsType":
                                    timeStampReqRes.TsType = xmlNode.InnerText;
                                    break;
                            }
                        }

                        // Entries are handed over one by one in the order they appear in the file.
                        timeManager.AddTimeStamp(timeStampReqRes);
                    }
                    return timeManager;
                }
                return null;
            }
            catch (Exception ex)
            {
                log.Error("Error while deserializing time stamp history - " + ex.ToString());
            }
            return null;
        }
    }
}
