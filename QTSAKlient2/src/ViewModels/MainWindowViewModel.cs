/*
 * Drives the main window: it holds the current page, its title and the left menu, while the TSA
 * and ATSA mode flags live in Manager's shared SettingsManager. Navigation methods replace
 * CurrentUserControl with a newly built view and set the matching title. Child views receive this
 * object, and their view models use it to reach the window and to switch pages. The update command
 * either installs an update already flagged on Manager or asks the UpgradeService first.
 */
using log4net;
using QTSAKlient2.Enums;
using QTSAKlient2.Models;
using QTSAKlient2.Properties;
using QTSAKlient2.Utils;
using QTSAKlient2.Views;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;

namespace QTSAKlient2.ViewModels
{
    /// <summary>
    /// View model of the main window: the mode, the left menu, the current page and its title.
    /// </summary>
    public class MainWindowViewModel : BaseViewModel
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Public so child view models can use the window as the owner of their message boxes and
        /// dialogs.
        /// </summary>
        public MainWindowView _mainWinView;

        private UserControl _currentUserControl;
        private UserControl _leftMenuUserControl;
        private string _currentUserControlTitle;

        public MainWindowViewModel(MainWindowView mainWinView)
        {
            _mainWinView = mainWinView;

            // Neither mode is set on a first start; TSA is then the default.
            if (!TsaIsChecked && !AtsaIsChecked)
            {
                // The setter writes through to SettingsManager, so this default also lands in the
                // shared settings.
                TsaIsChecked = true;
            }

            CommandGoSettings = new CommandGeneric(GoUcSettings, null);
            CommandGoAbout = new CommandGeneric(GoUcAbout, null);
            CommandUpdate = new CommandGeneric(CheckForUpdate, null);

            // Both the menu and the starting About page are in place before the window sets this
            // object as its DataContext.
            LeftMenuUserControl = new MainMenuView(this, _mainWinView);
            GoUcAbout();
        }

        /// <summary>
        /// No backing field: the mode is read from and written to the shared settings, and the
        /// setter raises the change itself.
        /// </summary>
        public bool TsaIsChecked
        {
            get { return Manager.Instance.SettingsManager.Settings.TsaMode; }
            set { Manager.Instance.SettingsManager.SetTsaMode(value); OnPropertyChanged("TsaIsChecked"); }
        }

        public bool AtsaIsChecked
        {
            get { return Manager.Instance.SettingsManager.Settings.AtsaMode; }
            set { Manager.Instance.SettingsManager.SetAtsaMode(value); OnPropertyChanged("AtsaIsChecked"); }
        }

        public UserControl CurrentUserControl
        {
            get { return _currentUserControl; }
            set { _currentUserControl = value; OnPropertyChanged("CurrentUserControl"); }
        }

        public UserControl LeftMenuUserControl
        {
            get { return _leftMenuUserControl; }
            set { _leftMenuUserControl = value; OnPropertyChanged("LeftMenuUserControl"); }
        }

        public string CurrentUserControlTitle
        {
            get { return _currentUserControlTitle; }
            set { _currentUserControlTitle = value; OnPropertyChanged("CurrentUserControlTitle"); }
        }

        public ICommand CommandGoSettings { get; set; }

        public ICommand CommandGoAbout { get; set; }

        public ICommand CommandUpdate { get; set; }

        public void ChangeCurrentUserControlTitle(string title)
        {
            CurrentUserControlTitle = title;
        }

        public void GoUcSettings()
        {
            GoUcSettingsWithStartPage(SettingsStartScreenTypes.BasicSettings);
        }

        /// <summary>
        /// Each call builds a new SettingsView rather than reusing the current one.
        /// </summary>
        public void GoUcSettingsWithStartPage(SettingsStartScreenTypes startScreenType)
        {
            CurrentUserControl = new SettingsView(this, startScreenType);
            ChangeCurrentUserControlTitle(Resources.MainWindowVM_AppSettingsTitle);
        }

        public void GoUcAbout()
        {
            CurrentUserControl = new AboutView();
            ChangeCurrentUserControlTitle(Resources.MainWindowV_AboutApp);
        }

        /// <summary>
        /// Installs a known update, or checks for one now and offers it.
        /// </summary>
        public void CheckForUpdate()
        {
            // An update already flagged on Manager is installed at once, without a new check or a
            // confirmation.
            if (Manager.Instance.IsUpdateAvailable)
            {
                Manager.Instance.UpgradeService.ProcessUpgrade(_mainWinView);
                return;
            }

            // Otherwise the service is asked now and the answer is stored on Manager, so when it
            // was true the next call takes the shortcut above.
            Manager.Instance.IsUpdateAvailable = Manager.Instance.UpgradeService.IsUpgradeAvailable();
            log.Info("Update available: " + Manager.Instance.IsUpdateAvailable);
            if (Manager.Instance.IsUpdateAvailable)
            {
                // Installs only when the user confirms with OK; Cancel leaves the flag set for
                // later.
                if (Messages.MsgOkCancel(Resources.MainWindowVM_UpdateFound, _mainWinView))
                {
                    Manager.Instance.UpgradeService.ProcessUpgrade(_mainWinView);
                }
            }
            else
            {
                Messages.MsgInfo(Resources.MainWindowVM_UpdateNotFound, _mainWinView);
            }
        }
    }
}
