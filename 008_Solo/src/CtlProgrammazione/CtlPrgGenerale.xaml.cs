/*
 * Shows and edits the general programming settings of the central unit held in
 * ClsApplication.Centrale. CaricaDatiUI fills read-only labels from ClsApplication getters and
 * shows or hides cards and grids from the unit's capability flags. CaricaDatiProgrammazione copies
 * the system name, installer name and language from Centrale.prog into the editable fields.
 * DatiCorretti writes those fields back. Both the Loaded handler and ReloadData run SetForm,
 * CaricaDatiUI, then CaricaDatiProgrammazione, while ReloadVistaCentrale refreshes only the
 * hardware view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Solo.Cls;
using iMX;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgGenerale.xaml
    /// </summary>
    public partial class CtlPrgGenerale : UserControl
    {
        bool formLoaded = false;

        public event EventHandler? CentraleCambiata;

        public CtlPrgGenerale()
        {
            InitializeComponent();
        }

        #region Metodi publici

        /// <summary>
        /// WPF can raise Loaded again each time the control re-enters the visual tree, and each
        /// time the fields are reloaded from Centrale.prog.
        /// </summary>
        private void CtlProgGenerale_Loaded(object sender, RoutedEventArgs e)
        {
            SetForm();
            CaricaDatiUI();
            CaricaDatiProgrammazione();
            formLoaded = true;
        }

        private void CtlProgGenerale_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public void ReloadData()
        {
            SetForm();
            CaricaDatiUI();
            CaricaDatiProgrammazione();
        }

        /// <summary>
        /// Skips CaricaDatiProgrammazione, so text the user has typed into the name fields is kept
        /// when only the unit's hardware view changes.
        /// </summary>
        public void ReloadVistaCentrale()
        {
            SetForm();
            CaricaDatiUI();
        }

        #endregion

        #region Metodi Privati

        private void SetForm()
        {
        }

        private void CaricaDatiProgrammazione()
        {
            // Dispatcher.Invoke runs the block synchronously on the UI thread, so this method can
            // be called from a background thread and still touch the controls.
            Application.Current.Dispatcher.Invoke(
            new Action(() =>
            {
                try
                {
                    // Nulls are removed after Trim, so Trim only strips whitespace at the outer
                    // ends. For example, "ABC  \0\0" becomes "ABC  ".
                    this.TxtNomeSistema.Text = Utils.BytesToString(ClsApplication.Centrale.prog.PrgNomeSistema).Trim().Replace("\0", "");
                    this.TxtNomeInstallatore.Text = Utils.BytesToString(ClsApplication.Centrale.prog.PrgNomeInstallatore).Trim().Replace("\0", "");
                    // The stored byte is used directly as the combo index, so the combo items must
                    // be in the same order as the language codes.
                    this.ComboLingua.SelectedIndex = (int)ClsApplication.Centrale.prog.PrgLingua;
                }
                catch (Exception ex)
                {
                    // Only the message is logged. Fields assigned before the failure keep their
                    // new values, and the later ones keep their old values.
                    ClsApplication.SaveLogsFile("CtlPrgGenerale", "CaricaDatiProgrammazione", "-", ex.Message);
                }
            }));
        }

        private void CaricaDatiUI()
        {
            Application.Current.Dispatcher.Invoke(
            new Action(() =>
            {
                try
                {
                    this.LbSlot1.Content = ClsApplication.GetRfPortSlot1();
                    this.LbSlot2.Content = ClsApplication.GetRfPortSlot2();
                    this.LbMulticonnect.Content = ClsApplication.GetMulticonnectPresente();
                    this.LbCanali.Content = ClsApplication.GetNumCanaliOccupati();
                    this.LbSireneWlink.Content = ClsApplication.GetNumSireneWlink();
                    this.LbTerminaliWlink.Content = ClsApplication.GetNumTerminaliWlink();
                    this.TxtVersioneFirmware.Text = ClsApplication.GetFwVersion();
                    this.TxtUID.Text = ClsApplication.GetUidString();

                    // A maximum of 0 hides the grid entirely instead of showing an empty count.
                    if (ClsApplication.Centrale.MaxTerminaliWlink > 0)
                        this.GridTerminaliWlink.Visibility = Visibility.Visible;
                    else
                        this.GridTerminaliWlink.Visibility = Visibility.Collapsed;

                    if (ClsApplication.Centrale.MaxSireneWlink > 0)
                        this.GridSireneWlink.Visibility = Visibility.Visible;
                    else
                        this.GridSireneWlink.Visibility = Visibility.Collapsed;

                    if (ClsApplication.Centrale.HaMulticonnect)
                        this.CardMulticonnect.Visibility = Visibility.Visible;
                    else
                        this.CardMulticonnect.Visibility = Visibility.Collapsed;

                    if (ClsApplication.Centrale.HaRFPortSlot1)
                        this.CardSlot1.Visibility = Visibility.Visible;
                    else
                        this.CardSlot1.Visibility = Visibility.Collapsed;

                    if (ClsApplication.Centrale.HaRFPortSlot2)
                        this.CardSlot2.Visibility = Visibility.Visible;
                    else
                        this.CardSlot2.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    ClsApplication.SaveLogsFile("CtlPrgGenerale", "CaricaDatiUI", "-", ex.Message);
                }
            }));
        }
        /// <summary>
        /// Validating also writes the names into Centrale.prog. It stops at the first invalid name,
        /// so the system name may already be stored when the installer name is rejected. The
        /// language is written last.
        /// </summary>
        public bool DatiCorretti()
        {
            // The same limit of 48 is passed to both the check and the adjustment. Encoding.ASCII
            // turns any non-ASCII character into '?'.
            if (ClsApplication.CheckStringLength(this.TxtNomeSistema.Text, 48, 1))
            {
                ClsApplication.Centrale.prog.PrgNomeSistema = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(this.TxtNomeSistema.Text, 48, true));
            }
            else
            {
                ClsApplication.ShowMessage("Nome sistema non valido", true);
                return false;
            }

            if (ClsApplication.CheckStringLength(this.TxtNomeInstallatore.Text, 20, 1))
            {
                ClsApplication.Centrale.prog.PrgNomeInstallatore = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(this.TxtNomeInstallatore.Text, 20, true));
            }
            else
            {
                ClsApplication.ShowMessage("Nome installatore non valido", true);
                return false;
            }
            // With no selection the index is -1, so PrgLingua keeps its previous value and the
            // method still returns true.
            if (this.ComboLingua.SelectedIndex >= 0)
                ClsApplication.Centrale.prog.PrgLingua = (byte)this.ComboLingua.SelectedIndex;
            return true;
        }
        #endregion
    }
}
