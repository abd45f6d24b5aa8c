/*
 * Message box window: the view model gets the title, text, box type and this window, the caller's
 * window becomes its owner, and the OK button closes it.
 */
using System.Windows;
using QTSAKlient2.Enums;
using QTSAKlient2.ViewModels.Others;

namespace QTSAKlient2.Views.Others
{
    /// <summary>
    /// Interaction logic for MyMessageBoxView.xaml
    /// </summary>
    public partial class MyMessageBoxView : Window
    {
        private MyMessageBoxViewModel _vmMyMessageBox;

        public MyMessageBoxView(Window owner, string title, string text, MessageBoxTypes messageBoxType)
        {
            _vmMyMessageBox = new MyMessageBoxViewModel(title, text, messageBoxType, this);
            DataContext = _vmMyMessageBox;
            Owner = owner;
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult.
            Close();
        }
    }
}
