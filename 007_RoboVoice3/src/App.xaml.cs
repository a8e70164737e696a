/*
 * Sorts the program's first command-line argument into a start type and records it with its path
 * in ClsApplication's static fields, for later code to read. An argument naming a file that does
 * not exist changes nothing, so both fields keep their initial values (empty path, null type).
 */
using System;
using System.Windows;
using System.IO;


namespace RoboVoice3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Only the first argument is examined, and only when that file exists on disk.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0)
            {
                var PathApri = e.Args[0];
                if (File.Exists(PathApri))
                {
                    // ToUpper makes the extension test case-insensitive, so "show.csiaud" and
                    // "SHOW.CSIAUD" both match.
                    if (PathApri.ToUpper().EndsWith(".CSIAUD"))
                    {
                        ClsApplication.StartFileType = ClsApplication.START_TYPE_CSIAUD;
                        ClsApplication.StartFilePath = PathApri;
                    }
                    else if (Path.GetFileName(PathApri).ToUpper() == "RBV.ZENLELIX")
                    {
                        ClsApplication.StartFileType = ClsApplication.START_TYPE_RBV;
                        ClsApplication.StartFilePath = PathApri;
                    }
                    else
                    {
                        // Any other existing file is treated as a panel programming file; its
                        // content is not checked here.
                        ClsApplication.StartFileType = ClsApplication.START_TYPE_PROGRAMMING;
                        ClsApplication.StartFilePath = PathApri;
                    }
                }
            }
            else
            {
                // Assigned explicitly when there are no arguments, which gives the same values as
                // the field initializers.
                ClsApplication.StartFilePath = "";
                ClsApplication.StartFileType = ClsApplication.START_TYPE_NULL;
            }
        }    
    }
}
