/*
 * Offers a searchable grid from which the user picks one wired line or one channel. Window_Loaded
 * builds a single list with every line followed by every channel, each shown by its stored name.
 * The search box narrows the grid to entries whose name contains the typed text, ignoring case.
 * The select button copies the highlighted entry into Value and closes with DialogResult true, or
 * false when nothing is highlighted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Resources;

using ImxGate.Cls;


namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmSelezioneLineaCanale.xaml
    /// </summary>
    public partial class FrmSelezioneLineaCanale : Window
    {
        /// <summary>
        /// Stays null unless the dialog closes with DialogResult true.
        /// </summary>
        public clsLineaAnd Value;

        List<clsLineaAnd> Periferiche = new List<clsLineaAnd>();
        /// <summary>
        /// Starts as the very same list object as Periferiche; each search replaces it with a new
        /// list returned by FindAll.
        /// </summary>
        List<clsLineaAnd> FilterList = new List<clsLineaAnd>();
        public FrmSelezioneLineaCanale()
        {
            InitializeComponent();
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty search text matches every name, since any string contains the empty string.
            FilterList = Periferiche.FindAll(delegate (clsLineaAnd c) { return c.Nome.ToUpper().Contains(TxtSearch.Text.ToUpper()); });

            Grid.ItemsSource = FilterList;
            ((CollectionView)Grid.Items).Refresh();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            for (int i = 0; i < ClsApplication.Centrale.MaxLineeFilari; i++)
            {
                clsLineaAnd cs = new clsLineaAnd();
                cs.Index=i;
                cs.Numero = i+1;
                // Lines and channels share the same numbering, so the high bit tells them apart:
                // line index 0 gets 0x01, while channel index 2 gets 3 | 0x80 = 0x83.
                cs.AndValue = (byte)(i + 1);
                // Whitespace at both ends is trimmed and every NUL character is removed before the
                // name is shown and searched.
                cs.Nome = ClsApplication.GetLineaName(i).Trim().Replace("\0", "");
                Periferiche.Add(cs);
            }

            for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
            {
                clsLineaAnd cs = new clsLineaAnd();
                cs.Index=i;
                cs.Numero = i+1;
                cs.AndValue = (byte)(i + 1 | 0x80);
                cs.Nome = ClsApplication.GetChannelName(i).Trim().Replace("\0", "");
                Periferiche.Add(cs);
            }

            FilterList = Periferiche;

            Grid.DataContext = FilterList;
            Grid.ItemsSource = FilterList;

        }


        private void BtSelezione_Click(object sender, RoutedEventArgs e)
        {

            if (Grid.SelectedItem != null)
            {
                clsLineaAnd c = (clsLineaAnd)Grid.SelectedItem;
                Value = c;
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }
            this.Close();
        }


        

        public class clsLineaAnd
        {

        
            public int Numero { get; set; }
            public int Index { get; set; }
            public string Nome { get; set; }
            public byte AndValue { get; set; }

        }
    }
}
