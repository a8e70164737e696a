using System.Windows;

namespace TorvaVo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Empty body: this handler adds no work of its own at startup.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }
    }
}
