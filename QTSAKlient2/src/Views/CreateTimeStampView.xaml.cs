/*
 * Shows the time-stamp creation screen for filePath. Its view model is set as DataContext before
 * InitializeComponent, so the XAML bindings resolve against it as soon as they are created.
 */
using QTSAKlient2.ViewModels;
using System.Windows.Controls;

namespace QTSAKlient2.Views
{
    /// <summary>
    /// Interaction logic for CreateTimeStampView.xaml
    /// </summary>
    public partial class CreateTimeStampView : UserControl
    {
        private CreateTimeStampViewModel _vmCreateTimeStamp;

        public CreateTimeStampView(MainWindowViewModel vmMainWin, MainWindowView mainWinView, string filePath)
        {
            _vmCreateTimeStamp = new CreateTimeStampViewModel(vmMainWin, mainWinView, filePath);
            this.DataContext = _vmCreateTimeStamp;

            InitializeComponent();
        }
    }
}
