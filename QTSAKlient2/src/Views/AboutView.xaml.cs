/*
 * Code-behind of the about page: it sets a new AboutViewModel as data context before building the
 * XAML and opens clicked hyperlinks outside the app.
 */
using QTSAKlient2.ViewModels;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace QTSAKlient2.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            this.DataContext = new AboutViewModel();

            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            // Marked handled so the control does not also try to navigate.
            e.Handled = true;
        }
    }
}
