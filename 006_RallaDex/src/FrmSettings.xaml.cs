/*
 * Edits the application settings on its own Settings instance: it loads them on Loaded and writes
 * them on Salva. After Save it copies folder, language and theme into ClsApplication, switches the
 * message language, raises ImpostazioniModificate and closes. Closing the window any other way
 * keeps the stored values unchanged.
 */
using RallaDex.Cls;
using System.Windows;

namespace RallaDex
{
    /// <summary>
    /// Impostazioni dell'applicazione: cartella radice, lingua, tema e credenziali del cloud.
    /// Salva le impostazioni, aggiorna ClsApplication e la lingua e segnala la modifica.
    /// </summary>
    public partial class FrmSettings : Window
    {
        public event EventHandler? ImpostazioniModificate;

        private Properties.Settings set = new Properties.Settings();

        public FrmSettings()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TxtCartella.Text = set.FileRootDirectory;
            CmbLingua.SelectedIndex = set.Lingua;
            CmbTema.SelectedIndex = set.Tema;
            TxtUtente.Text = set.CloudUsername;
            TxtPassword.Password = set.CloudPassword;
        }

        private void BtCartella_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                fbd.SelectedPath = TxtCartella.Text;
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    TxtCartella.Text = fbd.SelectedPath;
            }
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // An empty folder is accepted; a non-empty one must exist.
            if (TxtCartella.Text != "" && !System.IO.Directory.Exists(TxtCartella.Text))
            {
                MessageBox.Show("Cartella inesistente", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            set.FileRootDirectory = TxtCartella.Text;
            // SelectedIndex is -1 with nothing selected; Math.Max stores 0 instead.
            set.Lingua = Math.Max(CmbLingua.SelectedIndex, 0);
            set.Tema = Math.Max(CmbTema.SelectedIndex, 0);
            set.CloudUsername = TxtUtente.Text;
            set.CloudPassword = TxtPassword.Password;
            // Saved before ClsApplication is updated and the event raised, so listeners that
            // reread settings see the new values.
            set.Save();

            ClsApplication.FileRootFolder = set.FileRootDirectory;
            ClsApplication.Language = set.Lingua;
            ClsApplication.Theme = set.Tema;
            // The stored index maps to EnumLingua, 0 to Italiano and 1 to Inglese.
            Lang.CambiaLingua((MyEnum.EnumLingua)set.Lingua);

            ImpostazioniModificate?.Invoke(this, EventArgs.Empty);
            Close();
        }
    }
}
