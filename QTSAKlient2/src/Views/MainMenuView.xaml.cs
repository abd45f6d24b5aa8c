/*
 * Shows the main menu. A MainMenuViewModel built from the main window's view model and view
 * becomes the DataContext before InitializeComponent.
 */
using QTSAKlient2.ViewModels;
using System.Windows.Controls;

namespace QTSAKlient2.Views
{
    /// <summary>
    /// Interaction logic for MainMenuView.xaml
    /// </summary>
    public partial class MainMenuView : UserControl
    {
        private MainMenuViewModel _vmMainMenu;

        public MainMenuView(MainWindowViewModel vmMainWin, MainWindowView mainWinView)
        {
            _vmMainMenu = new MainMenuViewModel(vmMainWin, mainWinView);
            this.DataContext = _vmMainMenu;

            InitializeComponent();
        }
    }
}
