/*
 * A WPF dialog for entering a name, optionally pre-filled. A name ending in a recognized extension
 * is edited without it, and Testo adds the extension back. Save closes the dialog with
 * DialogResult true only for names longer than two trimmed characters.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RallaDex
{
    /// <summary>
    /// Logica di interazione per FrmNuovaCartella.xaml
    /// </summary>
    public partial class FrmNuovaCartella : Window
    {
        private bool _IsNew = true;
        private string _ext = "";
        /// <summary>
        /// Returns the untrimmed box text plus the extension removed in the constructor.
        /// </summary>
        public string Testo { get { return TxtDirectoryName.Text + _ext; } }
        public FrmNuovaCartella(bool IsNew = true)
        {
            InitializeComponent();
            _IsNew = IsNew;
        }
        public FrmNuovaCartella(string testo, bool IsNew = true)
        {
            InitializeComponent();
            // Matching ignores case, but the extension keeps its case: "map.Imx" gives _ext ".Imx"
            // and box text "map".
            if (testo.ToUpper().EndsWith(".IFP") || testo.ToUpper().EndsWith(".IMX") || testo.ToUpper().EndsWith(".GTE") || testo.ToUpper().EndsWith(".CSIAUD") || testo.ToUpper().EndsWith(".CSIMAP"))
            {
                _ext = testo.Substring(testo.LastIndexOf("."));
                testo = testo.Substring(0, testo.LastIndexOf("."));
            }
            _IsNew = IsNew;
            TxtDirectoryName.Text = testo;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Cls.Lang.LinguaModificata += Lang_LinguaModificata;
            ImpostaMessaggi();
        }
        private void Lang_LinguaModificata(object sender, EventArgs e)
        {
            Console.WriteLine(Cls.Lang.LinguaCorrente);
            ImpostaMessaggi();
        }
        private void ImpostaMessaggi()
        {
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // For example, "ab " trims to length 2, so DialogResult is false.
            if (TxtDirectoryName.Text.Trim().Length > 2)
            {
                DialogResult = true;
            }else
            {
                DialogResult = false;
            }
            Close();
        }
    }
}
