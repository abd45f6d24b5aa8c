/*
 * Shows the settings screen, opened at the section chosen by startScreenType and backed by a
 * SettingsViewModel. The three password boxes are synced with the view model by hand, and
 * hyperlinks open outside the application.
 */
using QTSAKlient2.Enums;
using QTSAKlient2.ViewModels;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace QTSAKlient2.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        private SettingsViewModel _settingsVm;

        public SettingsView(MainWindowViewModel vmMainWin, SettingsStartScreenTypes startScreenType)
        {
            _settingsVm = new SettingsViewModel(vmMainWin, startScreenType);
            this.DataContext = _settingsVm;

            InitializeComponent();

            // A PasswordBox can't be bound, so the passwords are copied in and out here.
            ProxyPasswordBox.Password = _settingsVm.ProxyPassword ?? "";
            TsaLoginPasswordBox.Password = _settingsVm.TsaLoginPassword ?? "";
            AtsaLoginPasswordBox.Password = _settingsVm.AtsaLoginPassword ?? "";
        }

        /// <summary>
        /// One handler serves all three boxes and chooses the view model property by which box
        /// raised the event; any other sender is ignored.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender == ProxyPasswordBox) _settingsVm.ProxyPassword = ProxyPasswordBox.Password;
            else if (sender == TsaLoginPasswordBox) _settingsVm.TsaLoginPassword = TsaLoginPasswordBox.Password;
            else if (sender == AtsaLoginPasswordBox) _settingsVm.AtsaLoginPassword = AtsaLoginPasswordBox.Password;
        }

        /// <summary>
        /// Passes the link's URI to the shell, which opens it in its default program. The event is
        /// marked handled so the hosting frame does not navigate itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
