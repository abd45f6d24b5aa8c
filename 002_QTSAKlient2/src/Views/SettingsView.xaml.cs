using QTSAKlient2.Enums;
using QTSAKlient2.ViewModels;
using System.Diagnostics;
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
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
