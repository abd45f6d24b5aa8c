/*
 * Code-behind of the main window: it creates its view model with itself as owner before building
 * the XAML, starts the update work once loaded, and serializes settings and history when closed.
 */
using QTSAKlient2.Models;
using QTSAKlient2.ViewModels;
using System;
using System.Windows;

namespace QTSAKlient2.Views
{
    /// <summary>
    /// Interaction logic for MainWindowView.xaml
    /// </summary>
    public partial class MainWindowView : Window
    {
        private MainWindowViewModel _vmMainWin;

        public MainWindowView()
        {
            _vmMainWin = new MainWindowViewModel(this);
            this.DataContext = _vmMainWin;

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded, so the window already exists as owner for the upgrade info shown
            // next.
            Manager.Instance.StartAutomaticUpdateCheck();
            Manager.Instance.UpgradeService.ShowUpgradeInfo(this);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Manager.Instance.SettingsManager.SerializeSettings();
            Manager.Instance.TimeStampsManager.SerializeTimeStamps();
        }
    }
}
