/*
 * Shows an HTML manual page in the Browser1 control of a WPF window. LoadUrl builds the page
 * address under the application doc folder and navigates to it. IsOpen becomes true on Loaded and
 * false on Unloaded.
 */
using System;
using System.Windows;
using System.IO;
using System.Windows.Controls;

using ImxGate.Cls;
using HandyControl.Tools.Extension;

namespace ImxGate
{
    public partial class FrmWebManual : Window
    {
        #region PROPERTY...
        public bool IsOpen { get; set; }

        #endregion
        private Uri _uri;


        public FrmWebManual()
        {      
            InitializeComponent();
        }



        /// <summary> Carica il manuale </summary>
        public void LoadUrl(string url)
        {
            try
            {
                // Passa come parametro una stringa Html es: index.html
                Uri baseUri = new(Path.Combine(ClsApplication.ApplicationDocFilePath, "document\\"), UriKind.RelativeOrAbsolute);
                Uri relativeUri = new(Path.Combine("html", url), UriKind.RelativeOrAbsolute);
                // The base ends in a separator, so the relative part is appended rather than
                // replacing "document". For example, index.html resolves to
                // …\document\html\index.html.
                _uri = new(baseUri, relativeUri);

                // Any failure in building or navigating is caught below and shown as a message
                // box.
                Browser1.Navigate(_uri);

            }
            catch (Exception e)
            { MessageBox.Show(e.Message); }

            return;
        }

        #region EVENTI...
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.IsOpen = true;
            // The window is also kept above other windows once loaded.
            this.Topmost = true;
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            this.IsOpen = false;
        }
        #endregion

    }
}
