/*
 * Shows the issued time stamps. A HistoryOfIssuedTsViewModel is built from the main window view
 * model and set as DataContext before the XAML loads.
 */
using QTSAKlient2.Models;
using QTSAKlient2.ViewModels;
using System.Windows.Controls;

namespace QTSAKlient2.Views
{
    /// <summary>
    /// Interaction logic for HistoryOfIssuedTsView.xaml
    /// </summary>
    public partial class HistoryOfIssuedTsView : UserControl
    {
        private HistoryOfIssuedTsViewModel _vmHistory;

        public HistoryOfIssuedTsView(MainWindowViewModel vmMainWin)
        {
            _vmHistory = new HistoryOfIssuedTsViewModel(vmMainWin);
            this.DataContext = _vmHistory;

            InitializeComponent();
        }
    }
}
