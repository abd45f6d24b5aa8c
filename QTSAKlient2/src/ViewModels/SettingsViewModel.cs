/*
 * Backs the settings page: on construction it copies the stored values from Manager's
 * SettingsManager into its own properties, the page edits those copies, and Save pushes them back
 * in three groups (general, TSA, ATSA) and serializes. The proxy address is stored as one string
 * but shown as separate server and port fields. Certificates for TSA and ATSA authentication are
 * picked from the current user's personal store and shown with the system certificate dialogs, and
 * two commands open the log4net file or its folder. Every command catches its own exceptions, logs
 * them and shows an error owned by the main window.
 */
using log4net;
using log4net.Appender;
using QTSAKlient2.Enums;
using QTSAKlient2.Models;
using QTSAKlient2.Properties;
using QTSAKlient2.Utils;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Input;
using System.Windows.Interop;

namespace QTSAKlient2.ViewModels
{
    /// <summary>
    /// Settings page: connection, updates, printing, and the TSA and ATSA authentication, policy,
    /// hash and server. Nothing is kept until the user saves.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Source of the owner window for every message box and dialog, and of the update check
        /// reused by CommandSearchUpdate.
        /// </summary>
        private MainWindowViewModel _vmMainWin;

        /// <summary>
        /// Working copies; they reach the stored settings only through Save.
        /// </summary>
        private X509Certificate2 _tsaAuthCert;
        private X509Certificate2 _atsaAuthCert;
        private bool _ieSettingsIsChecked;
        private bool _proxyIsChecked;

        public SettingsViewModel(MainWindowViewModel vmMainWin, SettingsStartScreenTypes startScreenType)
        {
            _vmMainWin = vmMainWin;
            // The enum value is used directly as the tab index, so its members must stay in the
            // page's tab order.
            SelectedTabIndex = (int)startScreenType;

            // No CanExecute delegates are given, so all these commands stay enabled.
            CommandSave = new CommandGeneric(Save, null);
            CommandChangeTsaAuthCert = new CommandGeneric(ChangeTsaAuthCert, null);
            CommandShowTsaAuthCert = new CommandGeneric(ShowTsaAuthCert, null);
            CommandChangeAtsaAuthCert = new CommandGeneric(ChangeAtsaAuthCert, null);
            CommandShowAtsaAuthCert = new CommandGeneric(ShowAtsaAuthCert, null);
            CommandDisplayLog = new CommandGeneric(DisplayLog, null);
            CommandOpenLogDirectory = new CommandGeneric(OpenLogDirectory, null);
            CommandSearchUpdate = new CommandGeneric(_vmMainWin.CheckForUpdate, null);

            // Runs last: its error path needs _vmMainWin, which is set first.
            LoadSettings();
        }

        #region Properties

        /// <summary>
        /// Raises no change notice; it is only set here, before any view reads it.
        /// </summary>
        public int SelectedTabIndex { get; set; }

        /// <summary>
        /// Unlike most properties here it raises PropertyChanged, so a change made in code after
        /// binding also updates the view.
        /// </summary>
        public bool IeSettingsIsChecked
        {
            get { return _ieSettingsIsChecked; }
            set { _ieSettingsIsChecked = value; OnPropertyChanged("IeSettingsIsChecked"); }
        }

        public bool ProxyIsChecked
        {
            get { return _proxyIsChecked; }
            set { _proxyIsChecked = value; OnPropertyChanged("ProxyIsChecked"); }
        }

        /// <summary>
        /// Shown separately from ProxyPort but stored as one string; LoadSettings splits it and
        /// Save joins it.
        /// </summary>
        public string ProxyServer { get; set; }

        public string ProxyPort { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxyPassword { get; set; }

        /// <summary>
        /// Plain auto properties: their values come from LoadSettings and go back to the settings
        /// only through Save.
        /// </summary>
        public bool AutomaticUpdateIsChecked { get; set; }

        public bool PrintWithoutPreview { get; set; }

        public bool SaveAlsoSourceFile { get; set; }

        public bool TsaAuthCertIsChecked { get; set; }

        public bool TsaAuthIpIsChecked { get; set; }

        public bool TsaAuthLoginDataIsChecked { get; set; }

        public X509Certificate2 TsaAuthCert
        {
            get { return _tsaAuthCert; }
            // Also notifies TsaAuthCertName, which is derived from the same field.
            set { _tsaAuthCert = value; OnPropertyChanged("TsaAuthCert"); OnPropertyChanged("TsaAuthCertName"); }
        }

        /// <summary>
        /// Null when no certificate is set, otherwise the common name CertificateUtils finds in it.
        /// </summary>
        public string TsaAuthCertName => _tsaAuthCert == null ? null : CertificateUtils.FindCertCommonName(_tsaAuthCert);

        public string TsaLoginName { get; set; }

        public string TsaLoginPassword { get; set; }

        public string TsaPolitics { get; set; }

        /// <summary>
        /// LoadSettings assigns SettingsManager's own collection instance here, not a copy.
        /// </summary>
        public ObservableCollection<ShaAlgorithmType> TsaShaAlgorithms { get; set; }

        public ShaAlgorithmType TsaSelectedShaAlgorithm { get; set; }

        public ObservableCollection<TimeStampServerModel> TsaTimeStampServers { get; set; }

        /// <summary>
        /// Matched to the stored server by Url in LoadSettings; stays null when the stored Url is
        /// not in the list.
        /// </summary>
        public TimeStampServerModel TsaSelectedTimeStampServer { get; set; }

        public bool AtsaAuthCertIsChecked { get; set; }

        public bool AtsaAuthIpIsChecked { get; set; }

        public bool AtsaAuthLoginDataIsChecked { get; set; }

        public X509Certificate2 AtsaAuthCert
        {
            get { return _atsaAuthCert; }
            set { _atsaAuthCert = value; OnPropertyChanged("AtsaAuthCert"); OnPropertyChanged("AtsaAuthCertName"); }
        }

        public string AtsaAuthCertName => _atsaAuthCert == null ? null : CertificateUtils.FindCertCommonName(_atsaAuthCert);

        public string AtsaLoginName { get; set; }

        public string AtsaLoginPassword { get; set; }

        public string AtsaPolitics { get; set; }

        public ObservableCollection<ShaAlgorithmType> AtsaShaAlgorithms { get; set; }

        public ShaAlgorithmType AtsaSelectedShaAlgorithm { get; set; }

        public ObservableCollection<TimeStampServerModel> AtsaTimeStampServers { get; set; }

        public TimeStampServerModel AtsaSelectedTimeStampServer { get; set; }

        public ICommand CommandSave { get; set; }

        public ICommand CommandChangeTsaAuthCert { get; set; }

        public ICommand CommandShowTsaAuthCert { get; set; }

        public ICommand CommandChangeAtsaAuthCert { get; set; }

        public ICommand CommandShowAtsaAuthCert { get; set; }

        public ICommand CommandDisplayLog { get; set; }

        public ICommand CommandOpenLogDirectory { get; set; }

        public ICommand CommandSearchUpdate { get; set; }

        #endregion Properties

        #region Commands

        public void Save()
        {
            SettingsManager settingsManager = Manager.Instance.SettingsManager;
            // Server and port are kept together as server:port, the form the TSA provider splits.
            string proxy = string.IsNullOrWhiteSpace(ProxyPort) ? ProxyServer : ProxyServer + ":" + ProxyPort;
            // For example server host with port 8080 is stored as host:8080, and an empty or blank
            // port stores just host.
            settingsManager.SetGeneralSettings(IeSettingsIsChecked, ProxyIsChecked, proxy, ProxyUserName, ProxyPassword,
                                               AutomaticUpdateIsChecked, PrintWithoutPreview, SaveAlsoSourceFile);
            // A missing SHA or server selection is stored as null through the null-conditional
            // access.
            settingsManager.SetTsaSettings(TsaAuthCertIsChecked, TsaAuthIpIsChecked, TsaAuthLoginDataIsChecked, TsaAuthCert,
                                           TsaLoginName, TsaLoginPassword, TsaPolitics, TsaSelectedShaAlgorithm?.Name, TsaSelectedTimeStampServer?.Url);
            settingsManager.SetAtsasettings(AtsaAuthCertIsChecked, AtsaAuthIpIsChecked, AtsaAuthLoginDataIsChecked, AtsaAuthCert,
                                            AtsaLoginName, AtsaLoginPassword, AtsaPolitics, AtsaSelectedShaAlgorithm?.Name, AtsaSelectedTimeStampServer?.Url);
            // Serializes only after all three groups are set, then confirms to the user.
            settingsManager.SerializeSettings();
            Messages.MsgInfo(Resources.SettingsVM_SettingsSaved, _vmMainWin._mainWinView);
        }

        public void ChangeTsaAuthCert()
        {
            try
            {
                // ChooseAuthCert returns null when the store is empty or nothing was picked; the
                // ?? keeps the previous certificate instead of clearing it.
                TsaAuthCert = ChooseAuthCert() ?? TsaAuthCert;
            }
            catch (Exception ex)
            {
                log.Error("Error while setting TSA authentication certificate - " + ex.ToString());
                // The full exception goes to the log, only its message to the user.
                Messages.MsgError(Resources.SettingsVm_ErrorWhilesettingTsaAuthCert + " - " + ex.Message, _vmMainWin._mainWinView);
            }
        }

        public void ShowTsaAuthCert()
        {
            try
            {
                // DisplayCertificate itself warns when no certificate is set.
                DisplayCertificate(TsaAuthCert);
            }
            catch (Exception ex)
            {
                log.Error("Error while showing TSA authentication certificate - " + ex.ToString());
                Messages.MsgError(Resources.SettingsVM_CantShowTsaAuthCert, _vmMainWin._mainWinView);
            }
        }

        public void ChangeAtsaAuthCert()
        {
            try
            {
                AtsaAuthCert = ChooseAuthCert() ?? AtsaAuthCert;
            }
            catch (Exception ex)
            {
                log.Error("Error while setting ATSA authentication certificate - " + ex.ToString());
                Messages.MsgError(Resources.SettingsVM_ErrorWhileSettingAtsaAuthCert + " - " + ex.Message, _vmMainWin._mainWinView);
            }
        }

        public void ShowAtsaAuthCert()
        {
            try
            {
                DisplayCertificate(AtsaAuthCert);
            }
            catch (Exception ex)
            {
                log.Error("Error while showing ATSA authentication certificate - " + ex.ToString());
                Messages.MsgError(Resources.SettingsVM_CantShowAtsaAuthCert, _vmMainWin._mainWinView);
            }
        }

        public void DisplayLog()
        {
            try
            {
                string logFile = LogFilePath();
                // Null means no file appender is configured; both that and a missing file get the
                // same not found message.
                if (logFile == null || !File.Exists(logFile))
                {
                    Messages.MsgError(Resources.SettingsVM_LoggingFileNotFound, _vmMainWin._mainWinView);
                    return;
                }
                // Process.Start with a file path opens it in the program the shell associates with
                // its extension.
                Process.Start(logFile);
            }
            catch (Exception ex)
            {
                log.Error("Error while displaying log file - " + ex.ToString());
                Messages.MsgError(Resources.SettingsVM_CantDisplayLoggingFile, _vmMainWin._mainWinView);
            }
        }

        public void OpenLogDirectory()
        {
            try
            {
                // With no file appender the path is null, Process.Start throws, and the catch
                // below reports it.
                Process.Start(Path.GetDirectoryName(LogFilePath()));
            }
            catch (Exception ex)
            {
                log.Error("Error while opening log directory - " + ex.ToString());
                Messages.MsgError(Resources.SettingsVM_CantOpenLoggingDirectory, _vmMainWin._mainWinView);
            }
        }

        #endregion Commands

        #region Private methods

        /// <summary>
        /// One try covers every field, so a failure part way leaves the later properties at their
        /// defaults and shows a single error.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                SettingsManager settingsManager = Manager.Instance.SettingsManager;
                SettingsModel settings = settingsManager.Settings;

                IeSettingsIsChecked = settings.GeneralSettings.IeSettingsIsChecked;
                ProxyIsChecked = settings.GeneralSettings.ProxyIsChecked;
                // A null stored value is treated as empty. Example: host:8080 splits into host and
                // 8080; plain host gives port null; empty gives an empty server and port null;
                // parts after a second colon are ignored.
                string[] proxy = (settings.GeneralSettings.ProxyServer ?? "").Split(':');
                ProxyServer = proxy[0];
                ProxyPort = proxy.Length > 1 ? proxy[1] : null;
                ProxyUserName = settings.GeneralSettings.UserName;
                ProxyPassword = settings.GeneralSettings.Password;
                AutomaticUpdateIsChecked = settings.GeneralSettings.AutomaticUpdateIsChecked;
                PrintWithoutPreview = settings.GeneralSettings.PrintWithoutPreview;
                SaveAlsoSourceFile = settings.GeneralSettings.SaveAlsoSourceFile;

                TsaAuthCertIsChecked = settings.TsaSettings.AuthCertIsChecked;
                TsaAuthIpIsChecked = settings.TsaSettings.AuthIpIsChecked;
                TsaAuthLoginDataIsChecked = settings.TsaSettings.AuthLoginDataIsChecked;
                // Assigned through the property setter, which also refreshes the shown certificate
                // name.
                TsaAuthCert = settings.TsaSettings.AuthCert;
                TsaLoginName = settings.TsaSettings.LoginName;
                TsaLoginPassword = settings.TsaSettings.LoginPassword;
                TsaPolitics = settings.TsaSettings.Politics;
                TsaShaAlgorithms = settingsManager.TsaShaAlogirthms;
                // Selection is found by name; a stored name not in the list leaves it null, which
                // Save then stores as null.
                TsaSelectedShaAlgorithm = TsaShaAlgorithms.FirstOrDefault(sha => sha.Name == settings.TsaSettings.MessageImprintType);
                TsaTimeStampServers = settingsManager.TsaTimeStampServers;
                TsaSelectedTimeStampServer = TsaTimeStampServers.FirstOrDefault(server => server.Url == settings.TsaSettings.SelectedTimeStampServer);

                AtsaAuthCertIsChecked = settings.AtsaSettings.AuthCertIsChecked;
                AtsaAuthIpIsChecked = settings.AtsaSettings.AuthIpIsChecked;
                AtsaAuthLoginDataIsChecked = settings.AtsaSettings.AuthLoginDataIsChecked;
                AtsaAuthCert = settings.AtsaSettings.AuthCert;
                AtsaLoginName = settings.AtsaSettings.LoginName;
                AtsaLoginPassword = settings.AtsaSettings.LoginPassword;
                AtsaPolitics = settings.AtsaSettings.Politics;
                AtsaShaAlgorithms = settingsManager.AtsaShaAlogirthms;
                AtsaSelectedShaAlgorithm = AtsaShaAlgorithms.FirstOrDefault(sha => sha.Name == settings.AtsaSettings.MessageImprintType);
                AtsaTimeStampServers = settingsManager.AtsaTimeStampServers;
                AtsaSelectedTimeStampServer = AtsaTimeStampServers.FirstOrDefault(server => server.Url == settings.AtsaSettings.SelectedTimeStampServer);
            }
            catch (Exception ex)
            {
                log.Error("Error while loading settings - " + ex.ToString());
                Messages.MsgError(Resources.SettingsVM_ErrorWhileLoadingSettings + " - " + ex.Message, _vmMainWin._mainWinView);
            }
        }

        /// <summary>
        /// Lets the user pick a certificate from the personal store; null when none was chosen.
        /// </summary>
        private X509Certificate2 ChooseAuthCert()
        {
            // Read-only access to the current user's personal store; the finally closes it on
            // every path, including the early returns.
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // An empty store warns and returns null, so the caller keeps its old certificate.
                if (store.Certificates.Count == 0)
                {
                    Messages.MsgWarning(Resources.SettingsVM_NoCertsFound, _vmMainWin._mainWinView);
                    return null;
                }
                // Single selection, with the main window's handle as parent so the dialog is owned
                // by it.
                X509Certificate2Collection chosen = X509Certificate2UI.SelectFromCollection(store.Certificates, Resources.SettingsVM_ChooseCert,
                    Resources.SettingsVM_ChooseAuthCert, X509SelectionFlag.SingleSelection, new WindowInteropHelper(_vmMainWin._mainWinView).Handle);
                if (chosen.Count == 0)
                {
                    Messages.MsgWarning(Resources.SettingsVM_NoCertChoosed, _vmMainWin._mainWinView);
                    return null;
                }
                // Only one can be chosen, so the first item is the choice.
                return chosen[0];
            }
            finally
            {
                store.Close();
            }
        }

        private void DisplayCertificate(X509Certificate2 cert)
        {
            if (cert == null)
            {
                Messages.MsgWarning(Resources.SettingsVM_NoCertChoosed, _vmMainWin._mainWinView);
                return;
            }
            // The window handle makes the main window the parent of the certificate dialog.
            X509Certificate2UI.DisplayCertificate(cert, new WindowInteropHelper(_vmMainWin._mainWinView).Handle);
        }

        /// <summary>
        /// The file that log4net's configured file appender writes.
        /// </summary>
        private static string LogFilePath()
        {
            // Takes the first FileAppender among the repository's appenders (rolling file
            // appenders derive from it), or null when there is none.
            return LogManager.GetRepository().GetAppenders().OfType<FileAppender>().Select(appender => appender.File).FirstOrDefault();
        }

        #endregion Private methods
    }
}
