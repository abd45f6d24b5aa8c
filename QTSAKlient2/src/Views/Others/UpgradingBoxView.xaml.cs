/*
 * Code-behind for the upgrading box window. It creates its view model with a reference to the
 * window, uses it as DataContext, forwards closing to it, and lets the user drag the window by a
 * dock panel, restoring it from maximized first.
 */
using System.Windows;
using System.Windows.Input;
using QTSAKlient2.ViewModels.Others;

namespace QTSAKlient2.Views.Others
{
    /// <summary>
    /// Interaction logic for UpgradingBoxView.xaml
    /// </summary>
    public partial class UpgradingBoxView : Window
    {
        private UpgradingBoxViewModel _vmUpgradingBox;
        public UpgradingBoxView(Window owner)
        {
            _vmUpgradingBox = new UpgradingBoxViewModel(this);
            DataContext = _vmUpgradingBox;
            Owner = owner;
            InitializeComponent();
        }


        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Runs after the base has raised Closing, and runs even if a handler has set e.Cancel.
            _vmUpgradingBox.OnClosing();
        }

        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                // Restores the window and places it so the cursor keeps its relative horizontal
                // position. For example, a click at 960 in a 1920-wide panel gives an offset of
                // 0.5; with a new width of 800 and the cursor at 960, Left becomes 560.
                if (win.WindowState == WindowState.Maximized)
                {
                    FrameworkElement dock = sender as FrameworkElement;
                    double oldWidth, newWidth, newOffset;
                    Point screenPos = dock.PointToScreen(new Point(0, 0));
                    Point mousePos = e.GetPosition(dock);
                    oldWidth = dock.ActualWidth;
                    win.WindowState = WindowState.Normal;
                    newWidth = dock.ActualWidth; // Read new width
                    newOffset = (mousePos.X / oldWidth); // Calculate position constant

                    win.Top = 0;
                    win.Left = System.Windows.Forms.Cursor.Position.X - (newWidth * newOffset);
                }
                // Valid here because this handler runs only while the left button is down.
                win.DragMove();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
