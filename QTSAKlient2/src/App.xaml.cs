using System.Windows;
using QTSAKlient2.Models;
using QTSAKlient2.Views;

namespace QTSAKlient2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            log4net.Config.XmlConfigurator.Configure();
            // Loads settings and history before the first view reads them.
            Manager.Instance.GetInstance();
            MainWindow = new MainWindowView();
            MainWindow.Show();
        }
    }
}
