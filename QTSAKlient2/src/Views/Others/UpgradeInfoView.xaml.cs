/*
 * Owned window that shows the upgrade entries through an UpgradeInfoViewModel, which is set as
 * DataContext before InitializeComponent. Its close button handler only closes the window.
 */
using System.Collections.ObjectModel;
using System.Windows;
using QTSAKlient2.Models;
using QTSAKlient2.ViewModels.Others;

namespace QTSAKlient2.Views.Others
{
    /// <summary>
    /// Interaction logic for UpgradeInfoView.xaml
    /// </summary>
    public partial class UpgradeInfoView : Window
    {
        public UpgradeInfoView(Window owner, ObservableCollection<UpgradeEntry> upgradeInfo)
        {
            DataContext = new UpgradeInfoViewModel(upgradeInfo);
            Owner = owner;
            InitializeComponent();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
