/*
 * Lets the user pick a saved time stamp file and the file it stamps, then builds a TimeStampReqRes
 * from them and shows it in a details view. The stamp is parsed with BouncyCastle first as a full
 * time stamp response and, failing that, as a bare CMS token, and the form that matched is
 * recorded as the file type. Input checks and every failure end in a message box owned by the main
 * window, and the outer catch logs anything unexpected. The history is changed only when the user
 * asks for it.
 */
using log4net;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using QTSAKlient2.Models;
using QTSAKlient2.Properties;
using QTSAKlient2.Utils;
using QTSAKlient2.Views;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Input;

namespace QTSAKlient2.ViewModels
{
    /// <summary>
    /// Reads an existing time stamp response or token with its source file, optionally adds it to
    /// the history, and opens its details, which verify it.
    /// </summary>
    public class VerifyTimeStampViewModel : BaseViewModel
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private MainWindowViewModel _vmMainWin;

        private string _timeStampFilePath;
        private string _sourceFilePath;
        private bool _addToHistoryIsChecked;

        public VerifyTimeStampViewModel(MainWindowViewModel vmMainWin) : this(vmMainWin, null)
        {
        }

        public VerifyTimeStampViewModel(MainWindowViewModel vmMainWin, string timeStampFile)
        {
            _vmMainWin = vmMainWin;
            // A caller can preset the stamp file; null leaves it empty for the user to pick.
            TimeStampFilePath = timeStampFile;

            CommandChooseTimeStampFile = new CommandGeneric(ChooseTimeStampFile, null);
            CommandChooseSourceFile = new CommandGeneric(ChooseSourceFile, null);
            CommandVerify = new CommandGeneric(Verify, null);
        }

        public string TimeStampFilePath
        {
            get { return _timeStampFilePath; }
            set { _timeStampFilePath = value; OnPropertyChanged("TimeStampFilePath"); }
        }

        public string SourceFilePath
        {
            get { return _sourceFilePath; }
            set { _sourceFilePath = value; OnPropertyChanged("SourceFilePath"); }
        }

        public bool AddToHistoryIsChecked
        {
            get { return _addToHistoryIsChecked; }
            set { _addToHistoryIsChecked = value; OnPropertyChanged("AddToHistoryIsChecked"); }
        }

        public ICommand CommandChooseTimeStampFile { get; set; }

        public ICommand CommandChooseSourceFile { get; set; }

        public ICommand CommandVerify { get; set; }

        public void ChooseTimeStampFile()
        {
            try
            {
                // Filter entries are label|pattern pairs: the first lists .tsr and .tst files, the
                // second any file.
                string filePath = Dialogs.GetFilePathFromOpenFileDialog(Resources.VerifyTsVM_ChooseTsFile, Resources.MainWindowVM_QualifiedTs + "|*.tsr;*.tst|" + Resources.CreateTsVM_Allfiles + "|*.*");
                // A null or blank result keeps the previous path.
                if (!string.IsNullOrWhiteSpace(filePath))
                    TimeStampFilePath = filePath;
            }
            catch (Exception ex)
            {
                log.Error("Error while choosing time stamp file - " + ex.ToString());
                Messages.MsgError(Resources.VerifyTsVM_ErrorWhileSettingTsFile + " - " + ex.Message, _vmMainWin._mainWinView);
            }
        }

        public void ChooseSourceFile()
        {
            try
            {
                string filePath = Dialogs.GetFilePathFromOpenFileDialog(Resources.VerifyTsVM_ChooseSourceFile, Resources.CreateTsVM_Allfiles + "|*.*");
                if (!string.IsNullOrWhiteSpace(filePath))
                    SourceFilePath = filePath;
            }
            catch (Exception ex)
            {
                log.Error("Error while choosing source file - " + ex.ToString());
                Messages.MsgError(Resources.VerifyTsVM_ErrorWhileSettingSourceFile + " - " + ex.Message, _vmMainWin._mainWinView);
            }
        }

        public void Verify()
        {
            try
            {
                // Checks run in order: stamp path set, stamp file exists, source path set, source
                // file exists; the first failure shows its own message and stops.
                if (string.IsNullOrWhiteSpace(TimeStampFilePath))
                {
                    Messages.MsgError(Resources.VerifyTsVM_TsFileNotInserted, _vmMainWin._mainWinView);
                    return;
                }
                if (!File.Exists(TimeStampFilePath))
                {
                    Messages.MsgError(Resources.VerifyTsVM_TsFileBadPath, _vmMainWin._mainWinView);
                    return;
                }
                if (string.IsNullOrWhiteSpace(SourceFilePath))
                {
                    Messages.MsgError(Resources.VerifyTsVM_SourceFileNotInserted, _vmMainWin._mainWinView);
                    return;
                }
                if (!File.Exists(SourceFilePath))
                {
                    Messages.MsgError(Resources.VerifyTsVM_SourceFileBadPath, _vmMainWin._mainWinView);
                    return;
                }
                log.Info("Verifying time stamp " + TimeStampFilePath + " of file " + SourceFilePath);

                // FileInfo supplies both the full path and the bare file name stored below.
                FileInfo tsFile = new FileInfo(TimeStampFilePath);
                // The whole file is read into TimeStampResponse even when it holds only a token,
                // and nothing here sets TsType beyond undefined.
                TimeStampReqRes timeStamp = new TimeStampReqRes
                {
                    SourceFilePath = SourceFilePath,
                    TimeStampFilePath = tsFile.FullName,
                    TimeStampFileName = tsFile.Name,
                    TimeStampResponse = File.ReadAllBytes(tsFile.FullName),
                    TsType = TimeStampReqRes.TsTypeUndefined
                };

                // Declared outside the tries so the token from either attempt reaches the GenTime
                // step, where the format's / and : follow the current culture's separators and FFF
                // drops trailing zeros of the fraction.
                TimeStampToken tsToken;
                try
                {
                    // First try: a complete time stamp response; any parse exception falls through
                    // to the token attempt.
                    tsToken = new TimeStampResponse(timeStamp.TimeStampResponse).TimeStampToken;
                    timeStamp.TimeStampFileType = TimeStampReqRes.FileTypeResponse;
                }
                catch (Exception)
                {
                    try
                    {
                        // Second try: the bytes as CMS signed data wrapped as a token; the file
                        // type records which form matched.
                        tsToken = new TimeStampToken(new CmsSignedData(timeStamp.TimeStampResponse));
                        timeStamp.TimeStampFileType = TimeStampReqRes.FileTypeToken;
                    }
                    catch (Exception ex)
                    {
                        // Neither form parsed: only the inner exception's message is logged and
                        // the user is told the file is no time stamp.
                        log.Error("File " + TimeStampFilePath + " is no time stamp - " + ex.Message);
                        Messages.MsgError(Resources.VerifyTsVM_NotTsFile + " " + tsFile.Name + " " + Resources.VerifyTsVM_NotTsFile2, _vmMainWin._mainWinView);
                        return;
                    }
                }
                // A rejected response carries no token and so no GenTime.
                if (tsToken != null)
                    timeStamp.GenTime = tsToken.TimeStampInfo.GenTime.ToString("yyyy/MM/dd HH:mm:ss.FFF");

                // Added and serialized at once, only when the box is checked.
                if (AddToHistoryIsChecked)
                {
                    Manager.Instance.TimeStampsManager.AddTimeStamp(timeStamp);
                    Manager.Instance.TimeStampsManager.SerializeTimeStamps();
                }

                // Switches the main window's page and title; the details view gets both the main
                // view model and the window.
                _vmMainWin.CurrentUserControl = new TimeStampDetailsView(_vmMainWin, timeStamp, _vmMainWin._mainWinView);
                _vmMainWin.ChangeCurrentUserControlTitle(Resources.HistoryOfIssuedTs_TsDetails + " " + timeStamp.TimeStampFileName);
            }
            catch (Exception ex)
            {
                // Catches read errors and anything else thrown above, such as a failing history
                // save.
                log.Error("Error while verifying time stamp - " + ex.ToString());
                Messages.MsgError(Resources.VerifyTsVM_VerifyError + " - " + ex.Message, _vmMainWin._mainWinView);
            }
        }
    }
}
