/*
 * Shows a searchable grid of device types and returns the one the user picks as an enumPeriferiche
 * value. Window_Loaded fills Periferiche once, TxtSearch_TextChanged narrows it into FilterList,
 * which feeds the grid, and BtSelezione_Click copies the selected row's Tipo into the public
 * Periferica field before closing. Each row is a clsTipoPeriferica wrapper whose properties supply
 * the name and two images the grid binds to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using ImxGate.Cls;
using static ImxGate.Cls.ClsApplication;

namespace ImxGate.FormsUtils
{
    public partial class FrmSelezionePeriferica : Window
    {

        /// <summary>
        /// Wraps one enum value for display, deriving every shown property from Tipo on each read.
        /// </summary>
        internal class clsTipoPeriferica
        {
            public clsTipoPeriferica(enumPeriferiche tipo)
            {
                Tipo = tipo;
            }
            public String Nome
            {
                get 
                {
                    // Underscores become spaces, so MISTRAL_WLINK_DT shows as "MISTRAL WLINK DT",
                    // and searches match against this spaced form.
                    return Tipo.ToString().Replace("_", " "); 
                }
            }
            public enumPeriferiche Tipo{get;set;}
            public BitmapImage ImgPeriferica
            {
                get {
                    return ClsApplication.ImmaginePeriferica((int)Tipo);
                }
            }
            public BitmapImage ImgTipoDispositivo
            {
                get
                {
                    // A new BitmapImage is built on every read, choosing the radio or RS icon from
                    // DetectorIsRadio applied to the enum value cast to byte.
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();

                    if(ClsApplication.DetectorIsRadio((byte)Tipo))
                        image.UriSource = new Uri("/Img/ball_device_radio.png", UriKind.RelativeOrAbsolute);
                    else
                        image.UriSource = new Uri("/Img/ball_device_rs.png", UriKind.RelativeOrAbsolute);
                    image.EndInit();
                    return image;
                }
            }
        }

        /// <summary>
        /// Full list of selectable types, filled once when the window loads.
        /// </summary>
        private List<clsTipoPeriferica> Periferiche = new List<clsTipoPeriferica>();

        /// <summary>
        /// Either the same List instance as Periferiche when the search box is empty, or a new
        /// filtered copy.
        /// </summary>
        private List<clsTipoPeriferica> FilterList = new List<clsTipoPeriferica>();

        /// <summary>
        /// Result read by the caller after the dialog closes; set to NON_REGISTRATO when confirmed
        /// with no row selected.
        /// </summary>
        public enumPeriferiche Periferica;
        public FrmSelezionePeriferica()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Filtering is case-insensitive because both sides are upper-cased, e.g. typing "wlink dt"
        /// matches "MISTRAL WLINK DT" and "GHIBLI WLINK DT AMK", while "wlink_dt" matches nothing,
        /// since names hold spaces.
        /// </summary>
        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(this.TxtSearch.Text == "")
            {
                FilterList = Periferiche;
            }
            else
            {
                FilterList = Periferiche.FindAll(c => c.Nome.ToUpper().Contains(this.TxtSearch.Text.ToUpper()));
            }

            this.Grid.ItemsSource = FilterList;
            // A plain List raises no change notifications, so Refresh makes the grid re-read the
            // items, including when the same instance is assigned again.
            this.Grid.Items.Refresh();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The list order here, wireless types first and RS types after, is the order rows
            // appear in the grid.
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.MISTRAL_WLINK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.MISTRAL_WLINK_DT));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.MISTRAL_WLINK_DT_AMK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.MISTRAL_WLINK_PIR_AMK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.GHIBLI_WLINK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.GHIBLI_WLINK_DT));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.GHIBLI_WLINK_DT_AMK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.GHIBLI_WLINK_PIR_AMK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.ORION_WLINK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.ORION_WLINK_DT));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.VEGA_WLINK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.VEGA_DUAL_WLINK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.SENTINEL_WLINK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.SENTINEL_I_WLINK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.SIRIO_WLINK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.FULLDOOR));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.MINIDOOR));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.SENSE));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.NEMO_WLINK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.BORA_WLINK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.UNIGUARD));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.MICRODOOR));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.MICRODOOR_SX));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.GUARDIAN_WLINK));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.GUARDIAN_WLINK_WA));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.GUARDIAN_OBS_WLINK_ID));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.GEMINI_WLINK));

            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.MISTRAL_RS));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.GHIBLI_RS));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.VEGA_RS));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.SIRIO_RS));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.SENTINEL_RS));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.SENTINEL_IRS));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.BORA_RS));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.INNOVA_RS));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.INNOVA_RS_HID));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.INNOVA_OUTDOOR_RS_WA));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.INNOVA_OUTDOOR_RS_ST));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.INNOVA_OUTDOOR_RS_OWA));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.INNOVA_OUTDOOR_RS_OST));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.GEMINI_RS));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.GUARDIAN_RS));
            Periferiche.Add(new clsTipoPeriferica(enumPeriferiche.GUARDIAN_RS_WA));
            
            // The grid starts bound to the whole list, so the filter handler can swap ItemsSource
            // later.
            FilterList = Periferiche;
            this.Grid.DataContext = FilterList;
            this.Grid.ItemsSource = FilterList;
        }

        private void BtSelezione_Click(object sender, RoutedEventArgs e)
        {


            if (this.Grid.SelectedItem != null)
            {
                clsTipoPeriferica Tipo = (clsTipoPeriferica)this.Grid.SelectedItem;
                Periferica = Tipo.Tipo;
                // Setting DialogResult needs the window to be opened with ShowDialog; otherwise
                // WPF throws.
                DialogResult = true;
            }
            else
            {
                this.Periferica = ImxGate.Cls.ClsApplication.enumPeriferiche.NON_REGISTRATO;
                DialogResult = false;
            }
            Close();
        }

        


    }
}
