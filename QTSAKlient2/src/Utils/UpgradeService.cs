/*
 * Runs the application's self-update through the ICAUpgrade wrapper. The constructor reads the
 * client name, version, distro id and server URL from Files\Config.xml, and UpgradeInit turns them
 * into an ICAUpgradeConfig and initializes the wrapper before any check. When an update is
 * available, ProcessUpgrade downloads it on a BackgroundWorker while a progress window is shown,
 * and the completion handler then installs it and shuts the application down. When no update is
 * available, it shows the release notes added since the last opened version. InterruptUpgrading
 * sets a shared flag that makes the completion handler skip the install.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml;
using log4net;
using QTSAKlient2.Models;
using QTSAKlient2.Properties;
using QTSAKlient2.Views.Others;

using ICAUpgradeWrapper;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace QTSAKlient2.Utils
{
    public class UpgradeService
    {        
        #region <<---===   HARDCODED SERVER URLs   ===--->>
        private const string _upgradeAddress_Development = "http://dev.updates.example/cgi-bin/upgradeapp.cgi";
        private const string _upgradeAddress_Test = "http://test.updates.example/cgi-bin/upgradeapp.cgi";
        private const string _upgradeAddress_Product = "http://updates.example/cgi-bin/upgradeapp.cgi";
        #endregion <<---===   HARDCODED SERVER URLs   ===--->>

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region <<---===   Properties   ===--->>
        /// <summary>
        /// Created once in the constructor and reused by every init, check, download and install
        /// call on this instance.
        /// </summary>
        private readonly ICAUpgrade _icaUpgradeWrapper;    // Upgrade service class
        /// <summary>
        /// Replaced by a fresh instance on each LaunchUpdateDownloadThread call, so
        /// InterruptUpgrading cancels whichever download was started last.
        /// </summary>
        private BackgroundWorker _worker = new BackgroundWorker();
        /// <summary>
        /// Set by InterruptUpgrading, then read and reset by OnThreadComplete.
        /// </summary>
        private bool _upgadeCancelled;
        #endregion <<---===   Properties   ===--->>        

        #region <<---===   Constructors   ===--->>
        /// <summary>
        /// Settings are read before the wrapper exists. GetConfigSettings catches its own errors
        /// and only shows a message, so construction succeeds even without a config file, leaving
        /// the settings null.
        /// </summary>
        public UpgradeService()
        {
            Log.Debug("Creating UpgradeService instance.");
            GetConfigSettings();
            _icaUpgradeWrapper = new ICAUpgrade();
        }
        #endregion <<---===   Constructors   ===--->>

        #region <<---===   Properties   ===--->>
        private UpgradingBoxView UpgradingBox { get; set; }

        /// <summary>
        /// This and the next two properties are filled from the Config.xml elements
        /// ICAUpgradeServer, Version, DistroId and ClientApp, and stay null when an element is
        /// absent.
        /// </summary>
        private string ServerUrl { get; set; }

        private string VersionOfApp { get; set; }

        private string ClientApp { get; set; }

        private string DistroId { get; set; }

        private string AgentName { get { return "ICA_UPGRADE"; } }

        /// <summary>
        /// Raised when the download worker finishes, before the cancel check, so subscribers hear
        /// about both cancelled and completed downloads.
        /// </summary>
        public event AppVersion.ChangedEventHandler UpgradeCompleted;
        #endregion <<---===   Properties   ===--->>


        #region <<---===   Public methods   ===--->>
        public void ProcessUpgrade(Window mainWindow)
        {
            Log.Info("Starting application update check.");
            try
            {
                // Throws when any wrapper step fails; the catch below only logs it, so the user
                // sees nothing in that case.
                UpgradeInit();
                if (Manager.Instance.IsUpdateAvailable)
                {
                    // The worker is started before the progress window is created and shown; the
                    // completion handler does not close that window.
                    LaunchUpdateDownloadThread();
                    UpgradingBox = new UpgradingBoxView(mainWindow);
                    UpgradingBox.Show();
                }
                else
                {
                    ShowUpgradeInfo(mainWindow);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to upgrade application.", ex);
            }
        }

        /// <summary>
        /// Reinitializes the wrapper on every call. A non-zero wrapper code is only logged, and the
        /// returned flag is whatever the wrapper left in it; any exception yields false.
        /// </summary>
        public bool IsUpgradeAvailable()
        {
            try
            {
                Log.Info("Looking for available upgrade.");
                UpgradeInit();
                int result = 0;
                bool isUpdateAvailable = false;
                result = _icaUpgradeWrapper.CheckForUpdate(ref isUpdateAvailable);
                if (result != 0) Log.ErrorFormat("Failed to check for update. ICAUpgr error code: {0}", result);
                return isUpdateAvailable;
            }
            catch (Exception ex)
            {
                Log.Error("Error while asking if any upgrade is available - " + ex.Message);
                return false;
            }
        }

        public void ShowUpgradeInfo(Window mainWindow)
        {
            Log.Info("ShowUpgradeInfo attempt");
            var dataContext = Application.Current.MainWindow.DataContext;

            AppVersion currentVersion = AppVersion.getCurrentVersion();
            AppVersion openedVersion = AppVersion.getLastOpenedVersion();
            Log.Info(string.Format("Current version of file is {0}, last open version is {1}", currentVersion, openedVersion));
            try
            {                
                // With no Versions.xml, no dialog appears, but the current version is still
                // recorded as last opened below.
                if (System.IO.File.Exists(SystemUtils.AssemblyDirectory + "\\Versions.xml"))
                {
                    ObservableCollection<UpgradeEntry> versionNews = new ObservableCollection<UpgradeEntry>();

                    XmlDocument infoXml = new XmlDocument();
                    infoXml.Load(System.IO.Path.Combine(SystemUtils.AssemblyDirectory,"Versions.xml"));

                    // Expects version elements under a QTSAKlient2UpgradeInfo root, each with the
                    // version string as its first attribute. Each version has language children
                    // whose first attribute is a culture name, and each language has items whose
                    // first attribute is the entry type and whose text is the note.
                    XmlNodeList versions = infoXml.SelectNodes("//QTSAKlient2UpgradeInfo/version");
                    foreach (XmlElement version in versions) 
                    {
                        AppVersion thisVersion = new AppVersion(version.Attributes[0].Value);
                        if ((openedVersion < thisVersion) && (thisVersion <= currentVersion))
                        {
                            Log.Info(string.Format("Found new version {0} in versions.xml to be noticed to user", thisVersion));

                            foreach (XmlNode langVersion in version.ChildNodes)
                            {
                                // Only the cs-CZ notes are collected; other languages are skipped.
                                if (langVersion.Attributes[0].Value == "cs-CZ")
                                {
                                    foreach (XmlNode item in langVersion.ChildNodes)
                                    {
                                        string type = item.Attributes[0].Value;
                                        string text = item.InnerText;

                                        versionNews.Add(new UpgradeEntry(type, text));
                                    }
                                }
                            }
                        }
                    }
                    if (versionNews.Count > 0)
                    {                        
                        UpgradeInfoView informationBox = new UpgradeInfoView(mainWindow, versionNews);
                        informationBox.ShowDialog();
                    }
                }                
                // Recording the version makes each note appear only once. Because this sits inside
                // the try, an exception while loading notes skips it, so the notes are offered
                // again on the next start.
                AppVersion.setLastOpenedVersion(currentVersion);
            }
            catch (Exception ex)
            {
                Messages.MsgError(Resources.UpgradeService_CantViewNewsFromUpdate + " - " + ex.Message, mainWindow);
                Log.Error("Error while viewing new update info - " + ex.ToString());
            }
        }

        /// <summary>
        /// The flag makes OnThreadComplete skip installing even if the wrapper download itself does
        /// not stop on CancelAsync.
        /// </summary>
        public void InterruptUpgrading()
        {
            Log.Info("Interrupting application update process.");
            _upgadeCancelled = true;
            _worker.CancelAsync();
        }

        #endregion <<---===   Public methods   ===--->>

        #region <<---===   Private methods   ===--->>
        /// <summary>
        /// Builds the wrapper configuration from the settings, then calls SetLogLevel,
        /// LoadConfiguration and Init in that order. Each non-zero code is logged and thrown as an
        /// ApplicationException, which stops the sequence.
        /// </summary>
        private void UpgradeInit()
        {
            Log.Debug("Initializing application update.");
            int result = 0;
            ICAUpgradeConfig config = new ICAUpgradeConfig();
            // Used only for the file version in the debug log below.
            FileVersionInfo Fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            // Server URL part
            config.address = ServerUrl;
                
            // DistroID part
            config.distroID = DistroId;

            // Client app name part
            config.clientApp = ClientApp;

            // AgentName part
            config.agentName = AgentName;

            // version part
            string[] versionToInt = VersionOfApp.Split('.');
            if (versionToInt.Length != 4) throw new Exception("Wrong version format");
            int[] version = new int[4];
            for (int i = 0; i < versionToInt.Length; i++)
            {
                version[i] = int.Parse(versionToInt[i]);
            }
            config.version = version;
            
            // Program path        
            config.programPath = SystemUtils.AssemblyDirectory;

            // Download path
            string downloadPath = SystemUtils.UserLocalAppDirectory + @"\UpdateDownload\";
            // CreateDirectory does nothing when the folder already exists, so repeated inits are
            // harmless.
            Directory.CreateDirectory(downloadPath);
            config.downloadPath = downloadPath;

            // DLL path part
            config.dllPath = SystemUtils.AssemblyDirectory;

            // Schemes path part
            config.relaxNGPath = SystemUtils.AssemblyDirectory + "RelaxNG";

            // Language part
            config.lang = ICAUpgradeConfig.ICAUpgrLanguage.ICAUpgradeLang_CZ;

            // Logfile path part
            config.logFilename = SystemUtils.UserLocalAppDirectory + @"\ICA_Upgrade.log";

            // This will set the executable to be called after update            
            config.executeFilename = SystemUtils.ExecutePath;

            ICAUpgrade.ICAUpgrLogLevel level = ICAUpgrade.ICAUpgrLogLevel.ICAupgrLogDbg;
            Log.Debug(
                            "\n\taddress = " + config.address +
                    "\n\tagentName = " + config.agentName +
                            "\n\tclientApp = " + config.clientApp +
                            "\n\tdistroID = " + config.distroID +
                            "\n\tprogramPath = " + config.programPath +
                            "\n\tdownloadPath = " + config.downloadPath +
                            "\n\tdllPath = " + config.dllPath +
                            "\n\trelaxNGPath = " + config.relaxNGPath +
                            "\n\tlang = " + config.lang.ToString() +
                            "\n\tlogFilename = " + config.logFilename +
                    "\n\texecuteFilename = " + config.executeFilename +
                    "\n\tversion = " + Fvi.FileVersion + 
                    "\n\tlogLevel = " + level.ToString()                    
                    );

            // The log level is set before the configuration is loaded, and Init comes last.
            result = _icaUpgradeWrapper.SetLogLevel(level);
            if (result != 0)
            {
                Log.ErrorFormat("Failed to set log level. ICAUpgr error code: {0}", result);
                throw new ApplicationException();
            }

            result = _icaUpgradeWrapper.LoadConfiguration(config);
            if (result != 0)
            {
                Log.ErrorFormat("Failed to load configuration level. ICAUpgr error code: {0}", result);
                throw new ApplicationException();
            }

            result = _icaUpgradeWrapper.Init();
            if (result != 0)
            {
                Log.ErrorFormat("Failed to initialize ICAUpgr. ICAUpgr error code: {0}", result);
                throw new ApplicationException();
            }            
        }

        /// <summary>
        /// A new worker is created each time, so the DoWork and completion handlers are attached
        /// once to that instance and do not pile up across launches.
        /// </summary>
        private void LaunchUpdateDownloadThread()
        {
            Log.Debug("Launching download thread.");
            _worker = new BackgroundWorker();
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += UpdateAsyncThread;
            _worker.RunWorkerCompleted += OnThreadComplete;
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread; the DownloadUpdates return value is ignored, and an exception
        /// thrown here reaches OnThreadComplete as e.Error.
        /// </summary>
        private void UpdateAsyncThread(object sender, DoWorkEventArgs doWorkArgument)
        {
            Log.Info("Upgrade download thread started.");
            _icaUpgradeWrapper.DownloadUpdates();
            Log.Info("Upgrade download thread finished.");
        }

        /// <summary>
        /// The BackgroundWorker raises this on the synchronization context that called
        /// RunWorkerAsync, which lets it shut down the WPF application.
        /// </summary>
        private void OnThreadComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            Log.Info("Upgrade preparation complete. Doing upgrade.");
            if (UpgradeCompleted != null) UpgradeCompleted();
            // When the download was interrupted, the install is skipped and the flag is cleared so
            // the next run can install.
            if (!_upgadeCancelled)
            {
                try
                {
                    // A failed download is not installed.
                    if (e.Error != null) throw new ApplicationException("Update download failed.", e.Error);
                    // Codes above 8000 count as failure; any code of 8000 or below proceeds to
                    // shut down.
                    int result = _icaUpgradeWrapper.DoUpdate();
                    if (result > 8000)
                    {
                        Log.ErrorFormat("Failed to do upgrade. ICAUpgr error code: {0}", result);
                        throw new ApplicationException();
                    }
                    Application.Current.Shutdown();
                }
                catch (Exception ex)
                {
                    Log.Error("Error while installing update - " + ex.ToString());                    
                }
            }
            else _upgadeCancelled = false;            
        }

        /// <summary>
        /// Reads only the four known child elements of the config root and ignores the others. A
        /// missing file, or any load error, ends in an error box owned by the main window and
        /// leaves the settings unset.
        /// </summary>
        private void GetConfigSettings()
        {
            try
            {
                if (System.IO.File.Exists(SystemUtils.AssemblyDirectory + @"\Files\Config.xml"))
                {                    
                    XmlDocument document = new XmlDocument();
                    document.Load(SystemUtils.AssemblyDirectory + @"\Files\Config.xml");
                    // If the root element is absent, SelectSingleNode returns null and the loop
                    // throws; that exception lands in the same catch below.
                    XmlNode XmlClientApp = document.SelectSingleNode("/QTSAKlient2Config");
                    foreach (XmlNode node in XmlClientApp.ChildNodes)
                    {
                        switch (node.Name)
                        {
                            case "ClientApp": ClientApp = node.InnerText; break;
                            case "Version": VersionOfApp = node.InnerText; break;
                            case "DistroId": DistroId = node.InnerText; break;
                            case "ICAUpgradeServer": ServerUrl = node.InnerText; break;
                        }
                    }
                }
                else
                {
                    throw new Exception(Resources.UpgradeService_ConfigFileNotExist);
                }
            }
            catch (Exception ex)
            {
                Messages.MsgError(Resources.UpgradeService_CantInicializeUpgradeService + " - " + ex.Message + ". " + Resources.UpgradeService_CantInicializeUpgradeService2, Application.Current.MainWindow);
            }
        }
        #endregion <<---===   Private methods   ===--->>
    }
}
