/*
 * Lets the user pick a mobile APN from a fixed table of operators and their access point names.
 * Window_Loaded pairs the two arrays by position into ClsApn rows for the grid. The search box
 * keeps rows whose APN or operator contains the typed text, regardless of case. The select button
 * returns the highlighted row in Value with DialogResult true, or false when none is highlighted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmSelezioneAPN.xaml
    /// </summary>
    public partial class FrmSelezioneAPN : Window
    {
        public ClsApn Value;


        /// <summary>
        /// Must stay aligned with Apn: entry i of each array forms one row, and Window_Loaded
        /// indexes Apn up to this array's length, so Apn needs at least as many entries.
        /// </summary>
        private string[] operatori = new string[] { "Tim", "Vodafone", "Wind", "Iliad", "Postemobile", "Tiscali", "Fastweb", "CoopVoce", "Kena", "Ho Mobile", "Very Mobile" };
        private string[] Apn= new string[] { "ibox.tim.it", "mobile.vodafone.it", "internet.it","iliad", "web.postemobile.it", "tiscalimobileinternet", "apn.fastweb.it", "internet.coopvoce.it","web.kenamobile.it", "web.ho-mobile.it", "internet.it"};
        private List<ClsApn> ListApn=new List<ClsApn>();

        private List<ClsApn> FilterList = new List<ClsApn>();

        public FrmSelezioneAPN()
        {
            InitializeComponent();
        }

     
        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The two tests are joined with a non-short-circuit OR, so both are evaluated, and a
            // match on either keeps the row.
            FilterList = ListApn.FindAll(delegate (ClsApn c) { return  c.ApnString.ToUpper().Contains(TxtSearch.Text.ToUpper()) | c.Operatore.ToUpper().Contains(TxtSearch.Text.ToUpper()); });

            Grid.ItemsSource = FilterList;
            ((CollectionView)Grid.Items).Refresh();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // The list is rebuilt here rather than appended to, so the grid holds exactly one row
            // per operator.
            ListApn = new List<ClsApn>();

            for (int i = 0; i < operatori.Length; i++)
            {
                ClsApn c = new ClsApn();
                c.Operatore = operatori[i];
                c.ApnString=Apn[i];
                ListApn.Add(c);
            }

            FilterList = ListApn;

            Grid.DataContext = FilterList;
            Grid.ItemsSource = FilterList;

        }


        private void BtSelezione_Click(object sender, RoutedEventArgs e)
        {

            if (Grid.SelectedItem != null)
            {
                ClsApn c = (ClsApn)Grid.SelectedItem;
                Value = c;
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }
            this.Close();
        }



        public class ClsApn
        {
            public string Operatore { get; set; }
      
            public string ApnString { get; set; }
      
        }
        
    }
}
