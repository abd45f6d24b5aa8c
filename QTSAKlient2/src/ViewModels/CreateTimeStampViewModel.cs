/*
 * Drives the screen that requests a time stamp for one local file from either the TSA or the ATSA
 * service, whichever mode the main window view model has selected. Construction fills the hash
 * algorithm list, the policy text and the nonce default from the stored settings for that mode.
 * CreateTimeStamp then hashes the file, optionally draws a nonce, and sends the request through
 * BouncyCastleTSProvider using the authentication type chosen in the settings. A granted response
 * is written next to the source file as a .tsr file, every non-null result is added to the stored
 * history, and the main window switches to the details view of the new entry. Errors in both
 * command handlers are caught and shown in message boxes.
 */
using log4net;
using Org.BouncyCastle.Asn1;
using QTSAKlient2.Communication;
using QTSAKlient2.Models;
using QTSAKlient2.Properties;
using QTSAKlient2.Utils;
using QTSAKlient2.Views;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Windows.Input;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using static System.Net.Mime.MediaTypeNames;
using System.Security.Policy;
using Org.BouncyCastle.Asn1.X509;
using System.Collections.ObjectModel;
using System.Windows;
using QTSAKlient2.Enums;

namespace QTSAKlient2.ViewModels
{
    public class CreateTimeStampViewModel : BaseViewModel
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Supplies the TSA/ATSA mode flags, which are read both at construction and on each
        /// request, and receives the navigation calls made after a result.
        /// </summary>
        private MainWindowViewModel _vmMainWin;
        private Views.MainWindowView _mainWinView;

        /// <summary>
        /// Per-window copies of the configured hash algorithms for the current mode.
        /// CreateTimeStamp takes the last item that has IsChecked set, and that item's Name must be
        /// SHA-1, SHA-256 or SHA-512.
        /// </summary>
        public ObservableCollection<QTSAKlient2.Models.ShaAlgorithmType> ShaAlogirthms { get; set; }

        private string _sourceFilePath;
        public string SourceFilePath
        {
            get { return _sourceFilePath; }
            set { _sourceFilePath = value; OnPropertyChanged("SourceFilePath"); }
        }
        private bool _nonceYesIsChecked;
        /// <summary>
        /// Only this flag is read when a request is built: true adds a random nonce and false sends
        /// none. NonceNoIsChecked is not read by the request code; InitSettings sets it true as the
        /// default.
        /// </summary>
        public bool NonceYesIsChecked
        {
            get { return _nonceYesIsChecked; }
            set
            {
                _nonceYesIsChecked = value;
                OnPropertyChanged("NonceYesIsChecked");
            }
        }

        private bool _nonceNoIsChecked;
        public bool NonceNoIsChecked
        {
            get { return _nonceNoIsChecked; }
            set
            {
                _nonceNoIsChecked = value;
                OnPropertyChanged("NonceNoIsChecked");
            }
        }
        private bool _manualOidPoliticIsChecked;
        /// <summary>
        /// Checking copies the policy from TsaSettings.Politics, even in ATSA mode, and enables
        /// manual editing. Unchecking disables editing and always ends with ManualOidPolitic null,
        /// because the clear runs after the copy.
        /// </summary>
        public bool ManualOidPoliticIsChecked
        {
            get { return _manualOidPoliticIsChecked; }
            set
            {
                _manualOidPoliticIsChecked = value;
                ManualOidPoliticIsEnabled = value;
                if (value == true || !string.IsNullOrWhiteSpace(Manager.Instance.SettingsManager.Settings.TsaSettings.Politics))
                {
                    ManualOidPolitic = Manager.Instance.SettingsManager.Settings.TsaSettings.Politics;
                }
                if (value == false) { ManualOidPolitic = null; }
               
                OnPropertyChanged("ManualOidPoliticIsChecked");
            }
        }
        private string _manualOidPolitic;
        /// <summary>
        /// Passed unchanged to every provider call as the requested policy; null means no manual
        /// policy.
        /// </summary>
        public string ManualOidPolitic
        {
            get { return _manualOidPolitic; }
            set { _manualOidPolitic = value; OnPropertyChanged("ManualOidPolitic"); }
        }
        private bool _manualOidPoliticIsEnabled;
        public bool ManualOidPoliticIsEnabled
        {
            get { return _manualOidPoliticIsEnabled; }
            set { _manualOidPoliticIsEnabled = value; OnPropertyChanged("ManualOidPoliticIsEnabled"); }
        }
        public string WindowTitle { get; set; }

        public ICommand CommandChangeSourceFile { get; set; }
        public ICommand CommandCreateTimeStamp { get; set; }

        /// <summary>
        /// _vmMainWin must be assigned before InitSettings runs, because InitSettings reads its
        /// TSA/ATSA flags.
        /// </summary>
        public CreateTimeStampViewModel(MainWindowViewModel vmMainWin, Views.MainWindowView view, string filePath)
        {
            _vmMainWin = vmMainWin;
            _mainWinView = view;
            SourceFilePath = filePath;

            InitSettings();
        }
        public void ChangeSourceFile()
        {
            ChooseFileUsingDialog();
        }
        public void CreateTimeStamp()
        {
            try
            {
                // An empty or missing path shows an error and returns before any hashing or
                // network work.
                if (string.IsNullOrWhiteSpace(SourceFilePath))
                {
                    Messages.MsgError(Resources.CreateTsVM_SourceFilePathNull, _vmMainWin._mainWinView);
                    return;
                }
                if (!File.Exists(SourceFilePath))
                {
                    Messages.MsgError(Resources.CreateTsVM_InvalidSourceFilePath, _vmMainWin._mainWinView);
                    return;
                }
                log.Info("Creating time stamp for file " + SourceFilePath);

                System.Security.Cryptography.HashAlgorithm hashProvider;
                BigInteger NonceValue = null;
                Models.ShaAlgorithmType ShaType = null;

                // Every checked item overwrites ShaType, so if several are checked the last one in
                // the list wins.
                foreach (var item in ShaAlogirthms)
                {
                    if (item.IsChecked)
                        ShaType = item;
                }

                // Any other name throws, and the catch below reports it as a time stamp creation
                // error.
                switch (ShaType.Name)
                {
                    case "SHA-1": hashProvider = SHA1.Create();
                        break;
                    case "SHA-256": hashProvider = SHA256.Create();
                        break;
                    case "SHA-512": hashProvider = SHA512.Create();
                        break;
                    default:
                        throw new Exception(Resources.CreateTsVM_UnsupportedHash);
                }

                // Hashes the whole file from the stream, giving a 20, 32 or 64 byte imprint for
                // SHA-1, SHA-256 or SHA-512.
                FileStream fs = new FileStream(SourceFilePath, FileMode.Open, FileAccess.Read);
                byte[] MessageImprint = hashProvider.ComputeHash(fs);
                fs.Dispose();
                if (NonceYesIsChecked == true)
                {
                    // Draws a random non-negative value of up to 64 bits, in the range 0 to
                    // 2^64-1. With the flag off, NonceValue stays null.
                    SecureRandom r = new SecureRandom();
                    NonceValue = new BigInteger(64, r);
                }

                var tsaProvider = new BouncyCastleTSProvider();
                TimeStampReqRes tsRes = new TimeStampReqRes();
                var settings = Manager.Instance.SettingsManager.Settings;
                // Mode is chosen first (TSA before ATSA), then the authentication type in a fixed
                // order: login data, then certificate, then IP. Only the first true flag is used;
                // with none set, an exception goes to the catch.
                if (_vmMainWin.TsaIsChecked)
                {
                    if (settings.TsaSettings.AuthLoginDataIsChecked == true)
                    {
                        tsRes = tsaProvider.RequestTimeStampLoginData(ShaType, MessageImprint, NonceValue, new TimeStampServer(settings.TsaSettings.SelectedTimeStampServer, settings.TsaSettings.LoginName, settings.TsaSettings.LoginPassword), ManualOidPolitic);
                    }
                    else if (settings.TsaSettings.AuthCertIsChecked == true)
                    {
                        // The client certificate is looked up by subject in the current user's
                        // personal store; when nothing matches, null is passed on.
                        tsRes = tsaProvider.RequestTimeStampCertificate(ShaType, MessageImprint, NonceValue,
                            settings.TsaSettings.SelectedTimeStampServer,
                            GetX509Certificate(settings.TsaSettings.AuthCert.Subject),
                            ManualOidPolitic);
                    }
                    else if (settings.TsaSettings.AuthIpIsChecked == true)
                    {
                        tsRes = tsaProvider.RequestTimeStampIp(ShaType, MessageImprint, NonceValue, settings.TsaSettings.SelectedTimeStampServer, ManualOidPolitic);
                    }
                    else
                    {
                        throw new Exception(Resources.CreateTsVM_TsaNoAuthTypeSelected);
                    }

                }
                else if (_vmMainWin.AtsaIsChecked)
                {
                    if (settings.AtsaSettings.AuthLoginDataIsChecked == true)
                    {
                        tsRes = tsaProvider.RequestTimeStampLoginData(ShaType, MessageImprint, NonceValue, new TimeStampServer(settings.AtsaSettings.SelectedTimeStampServer, settings.AtsaSettings.LoginName, settings.AtsaSettings.LoginPassword), ManualOidPolitic);
                    }
                    else if (settings.AtsaSettings.AuthCertIsChecked == true)
                    {
                        tsRes = tsaProvider.RequestTimeStampCertificate(ShaType, MessageImprint, NonceValue,
                            settings.AtsaSettings.SelectedTimeStampServer,
                            GetX509Certificate(settings.AtsaSettings.AuthCert.Subject),
                            ManualOidPolitic);
                    }
                    else if (settings.AtsaSettings.AuthIpIsChecked == true)
                    {
                        tsRes = tsaProvider.RequestTimeStampIp(ShaType, MessageImprint, NonceValue,settings.AtsaSettings.SelectedTimeStampServer, ManualOidPolitic);
                    }
                    else
                    {
                        throw new Exception(Resources.CrateTsVM_AtsaNoAuthTypeSelected);
                    }
                }
                else
                {
                    throw new Exception(Resources.CreateTsVM_UnsuportedTimeStampType);
                }

                // A null result ends the method silently: nothing is saved, shown or logged as
                // success.
                if (tsRes != null)
                {
                    if (_vmMainWin.TsaIsChecked) tsRes.TsType = TimeStampReqRes.TsTypeTsa;
                    else if (_vmMainWin.AtsaIsChecked) tsRes.TsType = TimeStampReqRes.TsTypeAtsa;

                    tsRes.SourceFilePath = SourceFilePath;

                    // Parses the raw response bytes so that the status and token can be read.
                    TimeStampResponse tsResp = new TimeStampResponse(tsRes.TimeStampResponse);

                    if (tsResp.Status == (int)TimeStampResponseStatus.Granted || tsResp.Status == (int)TimeStampResponseStatus.GrantedWithMods) //QTS or TS; 0=successfully, 1=tsResp isse but with some change (still ok)
                    {
                        // Writes the DER encoding to the source path plus .tsr; for example,
                        // C:\docs\a.pdf gives C:\docs\a.pdf.tsr. File.WriteAllBytes overwrites an
                        // existing file of that name.
                        File.WriteAllBytes(tsRes.SourceFilePath + ".tsr", tsResp.GetEncoded());
                        FileInfo tsrFile = new FileInfo(tsRes.SourceFilePath + ".tsr");
                        tsRes.TimeStampFilePath = tsrFile.FullName;
                        tsRes.TimeStampFileName = tsrFile.Name;
                        // FFF drops trailing zero digits, so 120 ms prints as .12.
                        tsRes.GenTime = tsResp.TimeStampToken.TimeStampInfo.GenTime.ToString("yyyy/MM/dd HH:mm:ss.FFF");
                        tsRes.TimeStampFileType = TimeStampReqRes.FileTypeResponse;
                    }
                    else
                    {
                        // Rejected responses write no file; the history entry points at the source
                        // file itself, and GenTime is null.
                        tsRes.TimeStampFilePath = new FileInfo(tsRes.SourceFilePath).FullName;
                        tsRes.TimeStampFileName = new FileInfo(tsRes.SourceFilePath).Name;
                        tsRes.TimeStampFileType = TimeStampReqRes.FileTypeResponse;
                        tsRes.GenTime = null;
                    }
                    // Both granted and rejected results are recorded and saved before any error is
                    // shown.
                    Manager.Instance.TimeStampsManager.AddTimeStamp(tsRes);
                    Manager.Instance.TimeStampsManager.SerializeTimeStamps();

                    if (!(tsResp.Status == (int)TimeStampResponseStatus.Granted || tsResp.Status == (int)TimeStampResponseStatus.GrantedWithMods))
                    {
                        // Shows the numeric status, its description, the server's status text and
                        // the failure info; a missing failure info is treated as 0.
                        Messages.MsgError($"{Resources.CreateTsVM_TsNotIssued_Part1}: {tsResp.Status} - {GetEnumDesrciption.GetTsrStatusString(tsResp.Status)}, {tsResp.GetStatusString()}\n" +
                            Resources.CreateTsVM_TsNotIssued_Part2 + " - " + GetEnumDesrciption.GetTsrPkiFailureInfo(tsResp.GetFailInfo()?.IntValue ?? 0), _mainWinView);
                    }

                    // Opens the details of the new entry and resets the left menu to the main
                    // menu.
                    _vmMainWin.CurrentUserControl = new TimeStampDetailsView(_vmMainWin, tsRes, _mainWinView);
                    _vmMainWin.LeftMenuUserControl = new MainMenuView(_vmMainWin, _mainWinView);
                    _vmMainWin.ChangeCurrentUserControlTitle(Resources.HistoryOfIssuedTs_TsDetails + " " + tsRes.TimeStampFileName);

                    log.Info("Time stamp for file " + SourceFilePath + " was successfully created");
                }
            }
            catch (Exception ex)
            {
                log.Error("Error while creating time stamp -  " + ex.ToString());
                // Only the inner exception is checked. An HTTP protocol error there gets an extra
                // hint and opens the settings page for the current mode: ATSA when AtsaIsChecked,
                // otherwise TSA.
                if (ex.InnerException is WebException && (ex.InnerException as WebException).Status == WebExceptionStatus.ProtocolError)
                {
                    Messages.MsgError(Resources.CreateTsVM_ErrorWhileCreatingTs + " - " + ex.Message + " " + Resources.CreateTimeStampVM_CheckAuthDataOrTsPack, _mainWinView);
                    _vmMainWin.GoUcSettingsWithStartPage(_vmMainWin.AtsaIsChecked ? SettingsStartScreenTypes.AtsaSettings : SettingsStartScreenTypes.TsaSettings);
                }
                else
                {
                    Messages.MsgError(Resources.CreateTsVM_ErrorWhileCreatingTs + " - " + ex.Message, _mainWinView);
                }

            }
        }

        /// <summary>
        /// Creates the commands and fills the algorithm list, the window title and the policy from
        /// the settings of the current mode. With neither mode checked, the list stays empty and
        /// the title stays null.
        /// </summary>
        private void InitSettings()
        {
            CommandChangeSourceFile = new CommandGeneric(ChangeSourceFile, null);
            CommandCreateTimeStamp = new CommandGeneric(CreateTimeStamp, null);

            ShaAlogirthms = new ObservableCollection<Models.ShaAlgorithmType>();

            if (_vmMainWin.TsaIsChecked) //tsa
            {
                WindowTitle = Resources.CreateTsVM_WindowTitleTsa;

                if (!string.IsNullOrWhiteSpace(Manager.Instance.SettingsManager.Settings.TsaSettings.Politics))
                {
                    // The setter copies the TSA policy first, so the next line is what gives ATSA
                    // mode its own policy.
                    ManualOidPoliticIsChecked = true;
                    ManualOidPolitic = Manager.Instance.SettingsManager.Settings.TsaSettings.Politics;
                }

                // New ShaAlgorithmType objects are built from each configured entry, keeping its
                // IsChecked state.
                foreach (var sha in Manager.Instance.SettingsManager.TsaShaAlogirthms)
                {
                    ShaAlogirthms.Add(new Models.ShaAlgorithmType(sha.Name, sha.Oid, sha.IsChecked));
                }

                foreach (var item in ShaAlogirthms)
                {
                    // Also checks the item whose name matches the stored message imprint type;
                    // flags copied above are not cleared.
                    if (item.Name == Manager.Instance.SettingsManager.Settings.TsaSettings.MessageImprintType)
                        item.IsChecked = true;
                }
            }
            else if (_vmMainWin.AtsaIsChecked) //atsa
            {
                WindowTitle = Resources.CreateTsVM_WindowtitleAtsa;

                if (!string.IsNullOrWhiteSpace(Manager.Instance.SettingsManager.Settings.AtsaSettings.Politics))
                {
                    ManualOidPoliticIsChecked = true;
                    ManualOidPolitic = Manager.Instance.SettingsManager.Settings.AtsaSettings.Politics;
                }

                foreach (var sha in Manager.Instance.SettingsManager.AtsaShaAlogirthms)
                {
                    ShaAlogirthms.Add(new Models.ShaAlgorithmType(sha.Name, sha.Oid, sha.IsChecked));
                }

                foreach (var item in ShaAlogirthms)
                {
                    if (item.Name == Manager.Instance.SettingsManager.Settings.AtsaSettings.MessageImprintType)
                        item.IsChecked = true;
                }
            }

            NonceNoIsChecked = true;
        }

        private void ChooseFileUsingDialog()
        {
            try
            {
                using (OpenFileDialog ofd = new OpenFileDialog())
                {
                    ofd.Title = Resources.CreateTsVM_ChooseFile;
                    // Offers PDF, text/Word/RTF and all-files filters. Cancelling leaves
                    // SourceFilePath unchanged.
                    ofd.Filter = Resources.CreateTsVM_PdfFile + "|*.pdf|" + Resources.CreateTsVM_Textfiles + "|*.txt;*.docx;*.doc;*.rtf|" + Resources.CreateTsVM_Allfiles + "|*.*";
                    ofd.Multiselect = false;

                    if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        SourceFilePath = ofd.FileName;
                    }
                }
            }
            catch (Exception exc)
            {
                Messages.MsgError(exc.Message, _mainWinView);
            }
        }
        
        /// <summary>
        /// Opens the current user's personal store read-only and returns the first certificate
        /// whose subject matches, or null when there is none.
        /// </summary>
        private X509Certificate GetX509Certificate(string subject)
        {
            X509Store certStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            certStore.Open(OpenFlags.ReadOnly);

            foreach (X509Certificate2 cert in certStore.Certificates)
            {
                // This is an exact string comparison of the full subject name, so any difference
                // in the text fails to match.
                if (cert.Subject == subject)
                {
                    // Returns a new certificate object built from the raw DER bytes of the match.
                    return new X509Certificate(cert.RawData);
                }
            }
            return null;    
        }

    }
}
