/*
 * Gathers every program.imx and program.ifp file under a chosen folder and copies them into an
 * Import folder under the application's file root. Scanning fills the two path arrays on a worker
 * thread and shows their counts. Importing then copies whatever the last successful scan stored,
 * renaming each file after its parent folders. Both steps disable the two buttons while they run.
 */
using ClsHttpClient;
using Newtonsoft.Json;
using RallaDex.Cls;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace RallaDex
{
    /// <summary>
    /// Logica di interazione per FrmImport.xaml
    /// </summary>
    public partial class FrmImport : Window
    {

        /// <summary>
        /// These start empty, so starting an import before any successful scan copies nothing and
        /// still reports completion.
        /// </summary>
        string[] imxProg = { };
        string[] ifpProg = { };
        /// <summary>
        /// Copied from the checkbox on the UI thread, because the worker thread that uses it must
        /// not touch WPF controls.
        /// </summary>
        private bool CreateFolders = false;

        public FrmImport()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If this fixed folder exists, it is pre-filled and scanned as soon as the window
            // opens.
            string defaultPath = @"C:\Contoso\MyTool\Sistemi";

            if(System.IO.Directory.Exists(defaultPath))
            {
                TxtOriginFolder.Text = defaultPath;
                scanDirectory();
            }
        }

        private async void BtSelectFolder_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                fbd.RootFolder = Environment.SpecialFolder.Desktop;
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();

                // The folder is created only when the dialog was confirmed and the chosen path
                // does not exist yet.
                if (result == System.Windows.Forms.DialogResult.OK && !(System.IO.Directory.Exists(fbd.SelectedPath)))
                {
                    System.IO.Directory.CreateDirectory(fbd.SelectedPath);
                }

                // A cancelled dialog can leave a path that does not exist, in which case
                // scanDirectory skips the search and the old counts stay.
                TxtOriginFolder.Text = fbd.SelectedPath;
            }

            scanDirectory();
        }

        /// <summary>
        /// Buttons stay disabled during the scan. On failure the counts and both lists keep their
        /// old values and the error is shown.
        /// </summary>
        private async void scanDirectory()
        {
            EnableForm(false);

            // For a missing folder the counts are left unchanged and only the buttons are
            // re-enabled.
            if (System.IO.Directory.Exists(TxtOriginFolder.Text)) {
                Boolean success = await CercaProgrammazioniAsync(TxtOriginFolder.Text);

                if(success)
                {
                    LbIfpCount.Content = this.ifpProg.Length;
                    LbiMXCount.Content = this.imxProg.Length;
                }
            }

            EnableForm(true);
        }

        private async Task<Boolean> CercaProgrammazioniAsync(string rootFolder)
        {
            try
            {
                string[] imx = null, ifp = null;
                // The recursive searches run on the thread pool to keep the UI responsive, and an
                // exception there is re-thrown at the await into the catch below.
                await Task.Run(() =>
                {
                    imx = System.IO.Directory.GetFiles(rootFolder, "program.imx", System.IO.SearchOption.AllDirectories);
                    ifp = System.IO.Directory.GetFiles(rootFolder, "program.ifp", System.IO.SearchOption.AllDirectories);
                });

                // Both arrays are replaced only after both searches succeed, so a failure keeps
                // the previous scan intact.
                this.imxProg = imx;
                this.ifpProg = ifp;
                return true;
            }
            catch (Exception ex) {
                // The continuation after the await runs on the UI thread, so the message box can
                // be shown here.
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        private async void BtStartImport_Click(object sender, RoutedEventArgs e)
        {
            string destinationPath = System.IO.Path.Combine(ClsApplication.FileRootFolder, "Import");
            
            // The Import folder is created on first use.
            if(!System.IO.Directory.Exists(destinationPath)) System.IO.Directory.CreateDirectory(destinationPath);
            CreateFolders = ChkFolderCreate.IsChecked == true;
            EnableForm(false);

            // On an error the form stays open and the completion message is not shown.
            Boolean success = await ImportaProgrammazioniAsync(destinationPath);

            EnableForm(true);

            if (!success)
            {
                MessageBox.Show("errore durante la copia dei file!");
                return;
            }

            MessageBox.Show("copia dei file completata!");
            this.Close();
        }

        private async Task<Boolean> ImportaProgrammazioniAsync(string destinationPath)
        {
            string prog;

            try
            {
                await Task.Run(() =>
                {
                    foreach (string file in this.imxProg)
                    {
                        // Copia i file con nome equivalente alla cartella che li contiene (destinazione tutti i file insieme)
                        System.IO.FileInfo fileinfo = new System.IO.FileInfo(file);

                        // The name comes from the two folders above the file:
                        // ...\Centrale1\Prog2\program.imx becomes "Centrale1 - Prog2.imx", or
                        // "Centrale1\Prog2.imx" when folders are created.
                        prog = fileinfo.Directory.Name + ".imx";
                        string centrale = fileinfo.Directory.Parent.Name;

                        // Se devo generare la directory, ne salvo il nome
                        if(CreateFolders)
                        {
                            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(destinationPath, centrale));
                            prog = System.IO.Path.Combine(centrale, prog);
                        }
                        else
                        {
                            prog = centrale + " - " + prog;
                        }
                        

                        //Controlla se il file non è già presente
                        Boolean copyfile = true;
                        // An existing destination file is never overwritten, so running the import
                        // again copies only files that are new.
                        if (System.IO.File.Exists(System.IO.Path.Combine(destinationPath, prog)))
                        {
                            copyfile = false;
                        }

                        if (copyfile)
                        {
                            System.IO.File.Copy(fileinfo.FullName, System.IO.Path.Combine(destinationPath, prog));
                        }
                    }

                    // Same naming and skip rule as the .imx loop, with the .ifp extension.
                    foreach (string file in this.ifpProg)
                    {
                        // Copia i file con nome equivalente alla cartella che li contiene (destinazione tutti i file insieme)
                        System.IO.FileInfo fileinfo = new System.IO.FileInfo(file);

                        prog = fileinfo.Directory.Name + ".ifp";
                        string centrale = fileinfo.Directory.Parent.Name;

                        // Se devo generare la directory, ne salvo il nome
                        if (CreateFolders)
                        {
                            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(destinationPath, centrale));
                            prog = System.IO.Path.Combine(centrale, prog);
                        }
                        else
                        {
                            prog = centrale + " - " + prog;
                        }


                        //Controlla se il file non è già presente
                        Boolean copyfile = true;
                        if (System.IO.File.Exists(System.IO.Path.Combine(destinationPath, prog)))
                        {
                            copyfile = false;
                        }

                        if (copyfile)
                        {
                            System.IO.File.Copy(fileinfo.FullName, System.IO.Path.Combine(destinationPath, prog));
                        }
                    }
                });

                // True only if every copy succeeded. An exception stops the loop midway, and files
                // already copied remain in place.
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private void EnableForm(Boolean Enable)
        {
            // Only the two buttons are toggled; the folder text and the checkbox stay editable
            // during the work.
            BtStartImport.IsEnabled = Enable;
            BtSelectFolder.IsEnabled = Enable;
        }
    }
}
