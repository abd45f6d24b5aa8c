/*
 * Shows the verification screen, either empty or with a time-stamp file already given. Each
 * constructor creates its view model and sets it as DataContext before InitializeComponent, so the
 * bindings see it.
 */
using QTSAKlient2.ViewModels;
using System.Windows.Controls;

namespace QTSAKlient2.Views
{
    /// <summary>
    /// Interaction logic for VerifyTimeStampView.xaml
    /// </summary>
    public partial class VerifyTimeStampView : UserControl
    {
        private VerifyTimeStampViewModel _vmVerifyTs;

        public VerifyTimeStampView(MainWindowViewModel vmMainWin)
        {
            _vmVerifyTs = new VerifyTimeStampViewModel(vmMainWin);
            this.DataContext = _vmVerifyTs;

            InitializeComponent();
        }

        /// <summary>
        /// Passes timeStampFile on to the view model so the screen opens with that file already
        /// chosen.
        /// </summary>
        public VerifyTimeStampView(MainWindowViewModel vmMainWin, string timeStampFile)
        {
            _vmVerifyTs = new VerifyTimeStampViewModel(vmMainWin, timeStampFile);
            this.DataContext = _vmVerifyTs;

            InitializeComponent();
        }
    }
}
