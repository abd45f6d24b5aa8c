/*
 * Window whose PrintPreviewViewModel is built from the main window's view model and this window.
 * The model is set as DataContext, and Owner is set, before InitializeComponent, so the XAML
 * bindings find the model from the start.
 */
using System.Windows;
using QTSAKlient2.ViewModels;
using QTSAKlient2.ViewModels.Others;

namespace QTSAKlient2.Views.Others
{
    /// <summary>
    /// Interaction logic for PrintPreviewView.xaml
    /// </summary>
    public partial class PrintPreviewView : Window
    {
        private PrintPreviewViewModel _vmPrintPreview;

        public PrintPreviewView(MainWindowView owner, MainWindowViewModel vmMainWin)
        {
            _vmPrintPreview = new PrintPreviewViewModel(vmMainWin, this);
            DataContext = _vmPrintPreview;
            Owner = owner;
            InitializeComponent();
        }
    }
}
