/*
 * Gives WPF windows a help mode. AddHelpEventMouseUp walks a visual tree and hooks right-click and
 * tooltip handlers on every Control, and RemoveHelpEventMouseUp unhooks them. While the static
 * HelpMode is true, a right-click or an opening tooltip on a control with a non-null Tag calls
 * ShowManuale with that tag. If the local help folder is missing, ShowManuale offers to download
 * and unpack a zip. Otherwise it opens a single shared FrmWebManual window at the anchor named by
 * the tag, or reuses it.
 */
using ImxGate.Cls;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using static System.Net.Mime.MediaTypeNames;

namespace ImxGate.Cls
{
    public static class ClsLiveHelp
    {
        /// <summary>
        /// Both handlers read this flag on every event, so switching it turns help on or off
        /// without walking the tree again.
        /// </summary>
        public static bool HelpMode = false;

        /// <summary>
        /// The tag is appended as a fragment. For example, Tag "login" loads
        /// "omniahelp.html#login".
        /// </summary>
        public static string documentName = "omniahelp.html";

        /// <summary>
        /// Holds one manual window across calls, so an open one is reused instead of being
        /// duplicated.
        /// </summary>
        public static FrmWebManual frmManuale;

        public static void AddHelpEventMouseUp(DependencyObject control)
        {
            // Only Controls receive handlers, but the walk continues through every element.
            // Calling this twice on the same tree subscribes each handler twice, and each Remove
            // call takes away one subscription.
            Control chi = control as Control;
            if (chi != null)
            {
                chi.MouseUp += HelpEvent_MouseUp;
                chi.ToolTipOpening += C_ToolTipOpening;
            }
            // Only elements present in the visual tree at call time are reached, so controls
            // templated or added later get no handlers.
            int childrenCount = VisualTreeHelper.GetChildrenCount(control);
            for (int i = 0; i < childrenCount; i++)
            {
                AddHelpEventMouseUp(VisualTreeHelper.GetChild(control, i));
            }
        }

        public static void RemoveHelpEventMouseUp(DependencyObject control)
        {
            Control chi = control as Control;
            if (chi != null)
            {
                chi.MouseUp -= HelpEvent_MouseUp;
                chi.ToolTipOpening -= C_ToolTipOpening;
            }
            int childrenCount = VisualTreeHelper.GetChildrenCount(control);
            for (int i = 0; i < childrenCount; i++)
            {
                RemoveHelpEventMouseUp(VisualTreeHelper.GetChild(control, i));
            }
        }

        private static void HelpEvent_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (HelpMode != false)
            {
                // Handled is set only when the control has a tag, so right-clicks on untagged
                // controls keep their normal behaviour.
                if (e.ChangedButton == MouseButton.Right)
                {
                    string tag = (string)((Control)sender).Tag;
                    if (tag == null)
                    {
                        return;
                    }
                    e.Handled = true;
                    ShowManuale(tag);
                }
            }
        }

        private static void C_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (HelpMode != false)
            {
                // Handled is set before the tag check, so in help mode every tooltip is cancelled,
                // including those on untagged controls.
                e.Handled = true;
                string tag = (string)((Control)sender).Tag;
                if (tag == null)
                {
                    return;
                }
                ShowManuale(tag);
            }
        }

        /// <summary>
        /// Callers cannot await this async void method. When the help folder is missing, the call
        /// only prepares the files and opens no window, so the user must ask again.
        /// </summary>
        public static async void ShowManuale(string Tag)
        {
            // The zip is extracted into the doc path itself. This check passes on later calls only
            // if the archive contains a "document" folder.
            if (!Directory.Exists(Path.Combine(ClsApplication.ApplicationDocFilePath, "document")))
            {
                try
                {
                    // A download is offered only when the zip is absent. An existing zip is simply
                    // extracted again.
                    if (!File.Exists(Path.Combine(ClsApplication.ApplicationDocFilePath, "OMN_document.zip")))
                    {
                        if (MessageBox.Show("File Helper mancante, scaricare?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            ClsApplication.ShowProgress("File help", "Download documento in help in corso...");
                            try
                            {
                                await DownloadFile("https://downloads.example/openfile/OMN_document.zip", ClsApplication.ApplicationDocFilePath, "OMN_document.zip");
                            }
                            finally
                            {
                                // Hiding in finally closes the progress view even when the
                                // download throws.
                                ClsApplication.HideProgress();
                            }
                        }
                        else return;
                    }
                    // If the server answered with an error status, no zip was written and opening
                    // it here fails, which leads to the catch below.
                    ClsZipHandler.Decompress(Path.Combine(ClsApplication.ApplicationDocFilePath, "OMN_document.zip"), ClsApplication.ApplicationDocFilePath);
                    ClsApplication.ShowMessage("File Help pronto.", false);
                }
                catch (Exception ex)
                {
                    ClsApplication.ShowMessage("Errore download file help", false);
                }
                
            }
            else if (frmManuale == null)
            {
                frmManuale = new FrmWebManual();
                frmManuale.LoadUrl(documentName + "#" + Tag);
                // ShowDialog is modal, so this line returns only after the manual window closes.
                frmManuale.ShowDialog();
            }
            else
            {
                // IsOpen false means the earlier window was closed, so a new one replaces it.
                if (frmManuale.IsOpen == false)
                {
                    frmManuale = new FrmWebManual();
                    frmManuale.LoadUrl(documentName + "#" + Tag);
                    frmManuale.ShowDialog();
                }
                else
                {
                    frmManuale.LoadUrl(documentName + "#" + Tag);
                    frmManuale.Focus();
                }
            }
        }

        private static async Task DownloadFile(string url, string pathToSave, string fileName)
        {
            var fileContent = await GetUrlContent(url);
            if (fileContent != null)
            {
                if (!Directory.Exists(pathToSave)) Directory.CreateDirectory(pathToSave);
                // The file is written only when content came back. A non-success status leaves
                // nothing on disk.
                await File.WriteAllBytesAsync(pathToSave + "/" + fileName, fileContent);
            }
        }

        private static async Task<byte[]> GetUrlContent(string url)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                using (var result = await client.GetAsync(url))
                {
                    // A non-success status gives null, while network failures throw out of this
                    // method.
                    return result.IsSuccessStatusCode ? await result.Content.ReadAsByteArrayAsync() : null;
                }
            }
        }
    }
}
