using ImxGate.Cls;
using System.Windows;

namespace ImxGate
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Only the first argument is read; a path that does not exist leaves ApplicationFile
        /// unchanged.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e) 
        {
            // Crea la centrale e il gestore cloud prima che MainWindow li usi.
            ClsApplication.init();
            if (e.Args.Length == 0)
            {
               ClsApplication.ApplicationFile = "";
            }
            else
            {
                if (System.IO.File.Exists(e.Args[0]))
                {
                    ClsApplication.ApplicationFile = e.Args[0];
                }
            }
        }
    }
}
