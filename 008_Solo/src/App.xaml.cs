using Solo.Cls;
using System.Windows;

namespace Solo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Only the first argument is read (RallaDex starts "Solo.exe file.slt"); a path that does
        /// not exist leaves ApplicationFile empty.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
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
