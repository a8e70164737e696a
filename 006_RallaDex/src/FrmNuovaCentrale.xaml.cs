/*
 * Creates a new programming file in the folder given by the caller. It copies the chosen type's
 * default file to the typed name, then closes. NewFilePath stays empty unless the copy succeeded,
 * so the caller can tell a created file from a closed window.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace RallaDex
{
    /// <summary>
    /// Crea una nuova programmazione nella cartella corrente: copia il file default.&lt;ext&gt;
    /// del programma scelto (lo stesso che il programma carica senza file) come &lt;nome&gt;.&lt;ext&gt;.
    /// </summary>
    public partial class FrmNuovaCentrale : Window
    {
        private string cartella;
        private string _newFilePath = "";
        public string NewFilePath { get { return _newFilePath; } }

        public FrmNuovaCentrale(string currentFolder)
        {
            InitializeComponent();
            cartella = currentFolder;
        }

        private void BtCrea_Click(object sender, RoutedEventArgs e)
        {
            // The item's Tag is the extension appended both to "default" and to the typed name.
            string ext = (string)((ComboBoxItem)CmbTipo.SelectedItem).Tag;
            string nome = TxtNome.Text.Trim();
            // Names shorter than three characters after trimming are ignored without a message.
            if (nome.Length < 3)
                return;
            // A relative path, so it resolves against the process's current directory.
            string origine = "default" + ext;
            string destinazione = System.IO.Path.Combine(cartella, nome + ext);
            if (!File.Exists(origine))
            {
                MessageBox.Show("File " + origine + " non trovato !", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // An existing file is never overwritten.
            if (File.Exists(destinazione))
            {
                MessageBox.Show("File " + destinazione + " già presente !", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            File.Copy(origine, destinazione);
            _newFilePath = destinazione;
            Close();
        }
    }
}
