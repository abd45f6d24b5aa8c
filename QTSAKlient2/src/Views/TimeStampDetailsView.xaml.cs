/*
 * Shows one stored time stamp. The selected request and reply pair, together with the main
 * window's view model and view, builds a TimeStampDetailsViewModel that becomes the DataContext
 * before the XAML loads.
 */
using QTSAKlient2.Models;
using QTSAKlient2.ViewModels;
using System.Windows.Controls;

namespace QTSAKlient2.Views
{
    /// <summary>
    /// Interaction logic for TimeStampDetailsView.xaml
    /// </summary>
    public partial class TimeStampDetailsView : UserControl
    {
        private TimeStampDetailsViewModel _vmTimeStampDetails;

        public TimeStampDetailsView(MainWindowViewModel vmMainWin, TimeStampReqRes selectedTimeStamp, MainWindowView mainWinView)
        {
            _vmTimeStampDetails = new TimeStampDetailsViewModel(vmMainWin, selectedTimeStamp, mainWinView);
            this.DataContext = _vmTimeStampDetails;

            InitializeComponent();
        }
    }
}
