/*
 * Window that shows the version number of the running application, written into a label once the
 * window has loaded.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ImxGate
{
    /// <summary>
    /// Logica di interazione per FrmPatchNotes.xaml
    /// </summary>
    public partial class FrmPatchNotes : Window
    {
        public FrmPatchNotes()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            
            LbVers.Content = "v. " + version.ToString();
        }
    }
}
