/*
 * Backs the list of previously issued time stamps, showing the manager's TimeStamps collection and
 * opening the details view whenever an entry is selected. Its commands open a time stamp file from
 * disk for verification, remove the selected entry from the stored history, or switch the left
 * menu back to the main menu. Deleting reselects the first remaining entry, and through the
 * SelectedTs setter this also opens that entry's details.
 */
using log4net;
using QTSAKlient2.Models;
using QTSAKlient2.Properties;
using QTSAKlient2.Utils;
using QTSAKlient2.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace QTSAKlient2.ViewModels
{
    public class HistoryOfIssuedTsViewModel : BaseViewModel
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private MainWindowViewModel _vmMainWin;

        private ObservableCollection<TimeStampReqRes> _timeStampsHistory;

        /// <summary>
        /// Holds the object returned by the manager's TimeStamps at construction, and is set only
        /// there.
        /// </summary>
        public ObservableCollection<TimeStampReqRes> TimeStampsHistory
        {
            get { return _timeStampsHistory; }
            set { _timeStampsHistory = value; OnPropertyChanged("TimeStampsHistory"); }
        }
        private TimeStampReqRes _selectedTs;

        public TimeStampReqRes SelectedTs
        {
            get { return _selectedTs; }
            set
            {
                _selectedTs = value;
                OnPropertyChanged("SelectedTs");

                // Every selection of an entry opens the details view; a cleared selection, e.g.
                // when the selected entry is deleted, opens nothing.
                if (value == null) return;
                _vmMainWin.CurrentUserControl = new Views.TimeStampDetailsView(_vmMainWin, value, _vmMainWin._mainWinView);
                _vmMainWin.ChangeCurrentUserControlTitle(Resources.HistoryOfIssuedTs_TsDetails + " " + value.TimeStampFileName);
            }
        }
        public ICommand CommandOpenExistingTimeStamp { get; set; }
        public ICommand CommandDeleteTimeStampFromList { get; set; }
        public ICommand CommandGoBack { get; set; }

        public HistoryOfIssuedTsViewModel(MainWindowViewModel vmMainWin)
        {
            _vmMainWin = vmMainWin;
            TimeStampsHistory = Manager.Instance.TimeStampsManager.TimeStamps;

            CommandOpenExistingTimeStamp = new CommandGeneric(OpenExistingTimeStamp, null);
            CommandDeleteTimeStampFromList = new CommandGeneric(DeleteTimeStampFromList, null);
            CommandGoBack = new CommandGeneric(GoBack, null);

        }
        public void OpenExistingTimeStamp()
        {
            try
            {
                using (System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog())
                {
                    // Offers .tsr and .tst files first, then all files. An empty result, as after
                    // cancelling, opens nothing.
                    string filePath = QTSAKlient2.Utils.Dialogs.GetFilePathFromOpenFileDialog(Resources.MainWindowVM_PickTsFile, Resources.MainWindowVM_QualifiedTs + "|*.tsr;*.tst|" + Resources.CreateTsVM_Allfiles + "|*.*");
                    if (!string.IsNullOrWhiteSpace(filePath))
                    {
                        var FI = new System.IO.FileInfo(filePath);
                        // The full path is passed so that the verification view gets an absolute
                        // path even if the dialog returned a relative one.
                        _vmMainWin.CurrentUserControl = new VerifyTimeStampView(_vmMainWin, FI.FullName);


                    }
                }
            }
            catch (Exception exc)
            {
                log.Error("Error while opening existing time stamp - " + exc.ToString());
                Messages.MsgError(Resources.MainWindowVM_ErrorWhileOpeningExistingTs + " - " + exc.Message, _vmMainWin._mainWinView);

            }
        }
        /// <summary>
        /// Does nothing when no entry is selected.
        /// </summary>
        public void DeleteTimeStampFromList()
        {
            try
            {
                if(SelectedTs != null)
                {
                    
                    Manager.Instance.TimeStampsManager.DeleteOneTimeStamp(SelectedTs);
                    // Selects the first remaining entry, if any is left.
                    if (TimeStampsHistory.Count > 0) SelectedTs = TimeStampsHistory.First();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error while deleting selected time stamp from list - " + ex.ToString());
                // Unlike the other commands, this one logs and rethrows instead of showing a
                // message.
                throw;
            }
        }
        public void GoBack()
        {
            try
            {
                // Only the left menu changes; the current content view stays as it is.
                _vmMainWin.LeftMenuUserControl = new MainMenuView(_vmMainWin, _vmMainWin._mainWinView);
            }
            catch (Exception ex)
            {
                log.Error("Error while displayng main menu. - " + ex.Message);
                Messages.MsgError(Resources.HistoryOfTsVM_CantDisplayMainMenu, _vmMainWin._mainWinView);
            }
        }
    }
}
