/*
 * A WPF dialog that edits one of eight groups in the shared programming object Centrale.prog, with
 * the group chosen by the index C. LoadDataFromProgramming copies that group's values into the
 * controls: name, output masks, remote outputs, reactivation time, attribute bits, AND time,
 * minimum AND count and its 16-slot AND block. Changing the group combo reloads the controls for
 * the new index. The output pickers, the AND checkbox and the add/delete AND buttons write into
 * the programming arrays as soon as they are used. Name, times, attributes and minimum count are
 * written only by DatiCorretti on Save, and Cancel leaves the immediate writes in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ImxGate.FormProgrammazioni
{
    /// <summary>
    /// Logica di interazione per FrmGruppo.xaml
    /// </summary>
    public partial class FrmGruppo : Window
    {
        #region "Classi"

        /// <summary>
        /// One row of the AND grid: indexArray is the byte position in PrgAndGruppi, Numero the
        /// 1-based slot within the group, IndexLinea the zero-based line or channel index decoded
        /// from the slot byte, and NomeLinea its display name.
        /// </summary>
        public class ClsLineaAnd
        {
            public int indexArray { get; set; }
            public int Numero { get; set; }
            public int IndexLinea { get; set; }
            public string NomeLinea { get; set; }

            public ClsLineaAnd()
            {
            }

        }

        #endregion

        #region "Variabili Globali"

        /// <summary>
        /// Stays false until Window_Loaded has filled and positioned ComboGruppo, so the selection
        /// changes raised during that setup do not trigger a reload.
        /// </summary>
        private bool FormLoaded;

        /// <summary>
        /// Zero-based group being edited, matching ComboGruppo.SelectedIndex; it indexes every
        /// per-group array and sets the base of the group's AND block.
        /// </summary>
        public int C = 0;
        private byte TempDeviceSelected;

        /// <summary>
        /// Holds only the non-empty AND slots of the current group; it is replaced by a new list on
        /// every load.
        /// </summary>
        List<ClsLineaAnd> ListLinee = new List<ClsLineaAnd>();
        #endregion


        public FrmGruppo(int IndexGruppo=0)
        {
            InitializeComponent();
            // IndexGruppo is not range-checked here; an index outside the arrays surfaces as the
            // exception logged by LoadDataFromProgramming.
            C = IndexGruppo;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            ImxGate.Cls.ClsLiveHelp.AddHelpEventMouseUp(this);

            // Data is loaded before the combo is filled, so SetForm below sees the AND checkbox
            // state of the loaded group.
            LoadDataFromProgramming();

            ComboGruppo.Items.Clear();
            // The combo shows numbers 1 to 8 while its SelectedIndex stays zero-based, so group
            // index 0 appears as "1".
            for (int i = 0; i < 8; i++)
            {
                ComboGruppo.Items.Add(i + 1);
            }
            ComboGruppo.SelectedIndex = C;

            SetForm();
            FormLoaded = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Removes the live-help handler that Window_Loaded registered on this window.
            ImxGate.Cls.ClsLiveHelp.RemoveHelpEventMouseUp(this);
        }

        private void LoadDataFromProgramming()
        {
            try
            {
                ComboGruppo.SelectedIndex = C;
                TxtNomeGruppo.Text = ImxGate.Cls.ClsApplication.GetGroupName(C);
                TxtUsciteAllarme.Text = ImxGate.Cls.ClsApplication.GetUsciteString(ImxGate.Cls.ClsApplication.Centrale.prog.PrgUsciteAllarmeGruppi[C]);
                TxtUsciteStato.Text = ImxGate.Cls.ClsApplication.GetUsciteString(ImxGate.Cls.ClsApplication.Centrale.prog.PrgUsciteGruppi[C]);

                TxtRemAllarme.Text = ImxGate.Cls.ClsApplication.GetUsciteRemString(ImxGate.Cls.ClsApplication.Centrale.prog.PrgAllarmeGruppiRemWlink[C]);
                TxtRemStato.Text = ImxGate.Cls.ClsApplication.GetUsciteRemString(ImxGate.Cls.ClsApplication.Centrale.prog.PrgStatoGruppiRemWlink[C]);


                TxtAutoRiattivazione.Text = Convert.ToString(ImxGate.Cls.ClsApplication.Centrale.prog.PrgAutoriattivazioneGruppi[C]);
                // Attribute bit 1 (value 2) is the inversion flag and bit 0 (value 1) is the AND
                // function; DatiCorretti writes the same layout back.
                ChkInversione.IsChecked = ((ImxGate.Cls.ClsApplication.Centrale.prog.PrgAttributiGruppi[C] & 2) != 0);
                ChkFunzioneAND.IsChecked = ((ImxGate.Cls.ClsApplication.Centrale.prog.PrgAttributiGruppi[C] & 1) != 0);
                TxtTempoAND.Text = Convert.ToString(ImxGate.Cls.ClsApplication.Centrale.prog.PrgTempoAndGruppi[C]);
                // The stored minimum maps to combo index value minus 2, so a stored 2 selects the
                // first item; DatiCorretti adds the 2 back.
                ComboMinimoAnd.SelectedIndex = ImxGate.Cls.ClsApplication.Centrale.prog.PrgMinimoAndCanaliGruppi[C] - 2;

                ListLinee = new List<ClsLineaAnd>();
                // Each group owns 16 consecutive bytes in PrgAndGruppi, for example group index 2
                // uses bytes 32 to 47.
                int ArrayOffSet = (C * 16);
                for (int i = 0; i < 16; i++)
                {
                    byte LinAnd = ImxGate.Cls.ClsApplication.Centrale.prog.PrgAndGruppi[i + ArrayOffSet];
                    // A zero byte marks an empty slot and gets no row, so Numero values can skip
                    // numbers, for example 1, 3 and 4.
                    if (LinAnd != 0)
                    {
                        ClsLineaAnd newLinea = new ClsLineaAnd();
                        newLinea.Numero = (i) + 1;
                        newLinea.NomeLinea = "";
                        newLinea.IndexLinea =0;
                        newLinea.indexArray = ArrayOffSet + i;
                        // Slot bytes hold index plus one, with the high bit marking a channel: 133
                        // (0x85) decodes to channel index 4, and 5 decodes to line index 4.
                        if ((LinAnd & 128) != 0)
                        {
                            newLinea.NomeLinea = ImxGate.Cls.ClsApplication.GetChannelName((LinAnd - 1)-128);
                            newLinea.IndexLinea  = ((LinAnd - 1) - 128);
                        }
                        else
                        {
                            newLinea.NomeLinea = ImxGate.Cls.ClsApplication.GetLineaName(LinAnd - 1);
                            newLinea.IndexLinea = (LinAnd - 1);
                        }
                        ListLinee.Add(newLinea);
                    }
                }
                // A fresh list is assigned each time, so switching groups or adding and deleting
                // slots shows the rebuilt rows.
                GridLineeAnd.ItemsSource = ListLinee;
                GridLineeAnd.DataContext = ListLinee;

                GridLineeAnd.Items.Refresh();

            }
            catch (System.Exception er)
            {
                // On any exception the group index and message are logged, and controls set before
                // the failure keep their new values.
                ImxGate.Cls.ClsApplication.SaveLogsFile("Gruppi", "LoadDataFromProgramming", Convert.ToString(C), er.Message, false);
            }
        }

        private void SetForm()
        {
            // Easy mode narrows the window to 360 and hides every AND control; otherwise the
            // window is 800 wide and they are shown.
            if (Cls.ClsApplication.EASY_MODE)
            {
                this.Width = 360;
                GridLineeAnd.Visibility = Visibility.Hidden;
                BtAddAnd.Visibility = Visibility.Hidden;
                BtDeleteAnd.Visibility = Visibility.Hidden;
                LbTempoAnd.Visibility = Visibility.Hidden;
                TxtTempoAND.Visibility = Visibility.Hidden;
                LbFunzioneAND.Visibility = Visibility.Hidden;
                ChkFunzioneAND.Visibility = Visibility.Hidden;
                LbMinimoAnd.Visibility = Visibility.Hidden;
                ComboMinimoAnd.Visibility = Visibility.Hidden;

            }
            else
            {
                this.Width = 800;
                GridLineeAnd.Visibility = Visibility.Visible;
                BtAddAnd.Visibility = Visibility.Visible;
                BtDeleteAnd.Visibility = Visibility.Visible;

                LbTempoAnd.Visibility = Visibility.Visible;
                TxtTempoAND.Visibility = Visibility.Visible;
                LbFunzioneAND.Visibility = Visibility.Visible;
                ChkFunzioneAND.Visibility = Visibility.Visible;
                LbMinimoAnd.Visibility = Visibility.Visible;
                ComboMinimoAnd.Visibility = Visibility.Visible;
            }

            // Only the AND details follow the checkbox; ChkFunzioneAND itself stays enabled so the
            // function can always be toggled back on.
            GridLineeAnd.IsEnabled = (ChkFunzioneAND.IsChecked == true);
            BtAddAnd.IsEnabled = (ChkFunzioneAND.IsChecked == true);
            BtDeleteAnd.IsEnabled = (ChkFunzioneAND.IsChecked == true);

            LbTempoAnd.IsEnabled = (ChkFunzioneAND.IsChecked == true);
            TxtTempoAND.IsEnabled = (ChkFunzioneAND.IsChecked == true);

            LbMinimoAnd.IsEnabled = (ChkFunzioneAND.IsChecked == true);
            ComboMinimoAnd.IsEnabled = (ChkFunzioneAND.IsChecked == true);

        }

        private void ComboCanale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (!FormLoaded)
            {
                return;
            }
            // An index of -1 means no group is selected, and loading would index the arrays with
            // -1.
            if (ComboGruppo.SelectedIndex == -1)
            {
                return;
            }
            // Edits made in text fields of the previous group and not saved are overwritten by
            // this reload.
            C = ComboGruppo.SelectedIndex;
            LoadDataFromProgramming();
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // The dialog stays open when validation fails; DatiCorretti has already stored the
            // fields checked before the failing one.
            if (!DatiCorretti()) return;
            DialogResult = true;
            Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }


        /// <summary>
        /// Validates and stores fields in order, stopping at the first invalid one: with a valid
        /// name and reactivation text "70000", the name is stored, the error is shown and false is
        /// returned. The name goes through CheckStringLength with 32 and 1 and is stored via
        /// AdjustStringLength with 32; both times must lie in 0 to 65535 so that the UInt16
        /// conversion cannot overflow.
        /// </summary>
        private bool DatiCorretti()
        {
            if(Cls.ClsApplication.CheckStringLength(TxtNomeGruppo.Text,32,1))
            {
                Cls.ClsApplication.SetGroupName(C, Cls.ClsApplication.AdjustStringLength(TxtNomeGruppo.Text, 32, true));
            }
            else
            {
                ImxGate.Cls.ClsApplication.ShowMessage("Nome gruppo non valido", false);
                return false;
            }

            if (Cls.ClsApplication.CheckValueLimits(TxtAutoRiattivazione.Text, 0, 65535))
            {
                ImxGate.Cls.ClsApplication.Centrale.prog.PrgAutoriattivazioneGruppi[C] = Convert.ToUInt16(TxtAutoRiattivazione.Text);
            }
            else
            {
                ImxGate.Cls.ClsApplication.ShowMessage("Tempo autoriattivazione non valido", false);
                return false;
            }


            if (Cls.ClsApplication.CheckValueLimits(TxtTempoAND.Text, 0, 65535))
            {
                ImxGate.Cls.ClsApplication.Centrale.prog.PrgTempoAndGruppi[C] = Convert.ToUInt16(TxtTempoAND.Text);
            }
            else
            {
                ImxGate.Cls.ClsApplication.ShowMessage("Tempo AND non valido", false);
                return false;
            }

            // The byte is rebuilt from the two checkboxes only, so any other bit previously in
            // PrgAttributiGruppi[C] is cleared on save.
            byte Attributi = 0;
            if (ChkInversione.IsChecked== true)
            {
                 Attributi = (byte)(Attributi | 0b010);
            }
            if (ChkFunzioneAND.IsChecked == true)
            {
                Attributi = (byte)(Attributi | 0b001);
            }
            ImxGate.Cls.ClsApplication.Centrale.prog.PrgAttributiGruppi[C] = Attributi;
            // With no item selected, SelectedIndex is -1 and the stored minimum becomes 1.
            ImxGate.Cls.ClsApplication.Centrale.prog.PrgMinimoAndCanaliGruppi[C] =Convert.ToByte(ComboMinimoAnd.SelectedIndex+2);
            return true;
        }

        private void TxtUsciteAllarme_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The picker starts from the current mask; on OK the new mask is stored at once,
            // independent of Save.
            ImxGate.FormsUtils.FrmSelezioneUscite x = new ImxGate.FormsUtils.FrmSelezioneUscite(ImxGate.Cls.ClsApplication.Centrale.prog.PrgUsciteAllarmeGruppi[C]);
            x.ShowDialog();
            if (x.DialogResult == true)
            {
                ImxGate.Cls.ClsApplication.Centrale.prog.PrgUsciteAllarmeGruppi[C] = x.Output;
                TxtUsciteAllarme.Text = ImxGate.Cls.ClsApplication.GetUsciteString(x.Output);
            }
        }

        private void TxtUsciteStato_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ImxGate.FormsUtils.FrmSelezioneUscite x = new ImxGate.FormsUtils.FrmSelezioneUscite(ImxGate.Cls.ClsApplication.Centrale.prog.PrgUsciteGruppi[C]);
            x.ShowDialog();
            if (x.DialogResult == true)
            {
                ImxGate.Cls.ClsApplication.Centrale.prog.PrgUsciteGruppi[C] = x.Output;
                TxtUsciteStato.Text = ImxGate.Cls.ClsApplication.GetUsciteString(x.Output);
            }
        }

        private void ChkFunzioneAND_Checked(object sender, RoutedEventArgs e)
        {
            // The AND bit is set immediately in the programming so the array matches the checkbox
            // before any Save.
            ImxGate.Cls.ClsApplication.Centrale.prog.PrgAttributiGruppi[C] = (byte)(ImxGate.Cls.ClsApplication.Centrale.prog.PrgAttributiGruppi[C] | 1);
            SetForm();
        }

        private void ChkFunzioneAND_Unchecked(object sender, RoutedEventArgs e)
        {
            // The bit is cleared only when it is set, because XOR alone would turn it on if it
            // were already clear.
            if ((ImxGate.Cls.ClsApplication.Centrale.prog.PrgAttributiGruppi[C] & 1) != 0)
            {
                ImxGate.Cls.ClsApplication.Centrale.prog.PrgAttributiGruppi[C] ^= 1;
            }
            SetForm();
        }

        private void BtDeleteAnd_Click(object sender, RoutedEventArgs e)
        {
            if (GridLineeAnd.SelectedItem == null)
            {
                return;
            }
            ClsLineaAnd Key = (ClsLineaAnd)(GridLineeAnd.SelectedItem);
            // Zeroing the byte marks the slot empty; the reload drops its row, and the other slots
            // keep their positions and numbers.
            ImxGate.Cls.ClsApplication.Centrale.prog.PrgAndGruppi[Key.indexArray] = 0;
            LoadDataFromProgramming();
        }

        private void BtAddAnd_Click(object sender, RoutedEventArgs e)
        {
            ImxGate.FormsUtils.FrmSelezioneLineaCanale x = new ImxGate.FormsUtils.FrmSelezioneLineaCanale();
            x.ShowDialog();
            if (x.DialogResult == true)
            {
                // A free slot index of -1 means all 16 slots of the group are used, and the add
                // then does nothing, with no message.
                int IndexInput = ImxGate.Cls.ClsApplication.GetIndexAndLibero(C);
                // The duplicate check runs before the write, so the same line or channel cannot
                // occupy two slots of the group.
                if (ImxGate.Cls.ClsApplication.GetLineaAndPresente(C, x.Value.AndValue))
                {
                    ImxGate.Cls.ClsApplication.ShowMessage("Linea o Canali già presente!", true);
                    return;
                }
                if (IndexInput != -1)
                {
                    // AndValue is stored as-is, so it must follow the slot encoding decoded in
                    // LoadDataFromProgramming.
                    ImxGate.Cls.ClsApplication.Centrale.prog.PrgAndGruppi[IndexInput] = x.Value.AndValue;
                    LoadDataFromProgramming();
                }
            }
        }

    
    

    private void TxtRemAllarme_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Same pattern as the output pickers, applied to the remote alarm mask and shown through
        // GetUsciteRemString.
        ImxGate.FormsUtils.FrmSelezioneUsciteRemWlink x = new ImxGate.FormsUtils.FrmSelezioneUsciteRemWlink(ImxGate.Cls.ClsApplication.Centrale.prog.PrgAllarmeGruppiRemWlink[C]);
        x.ShowDialog();
        if (x.DialogResult == true)
        {
            ImxGate.Cls.ClsApplication.Centrale.prog.PrgAllarmeGruppiRemWlink[C] = x.Output;
                TxtRemAllarme.Text= ImxGate.Cls.ClsApplication.GetUsciteRemString(x.Output);
        }

    }

    private void TxtRemStato_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Same immediate-write pattern for the remote state mask of group C.
        ImxGate.FormsUtils.FrmSelezioneUsciteRemWlink x = new ImxGate.FormsUtils.FrmSelezioneUsciteRemWlink(ImxGate.Cls.ClsApplication.Centrale.prog.PrgStatoGruppiRemWlink[C]);
        x.ShowDialog();
        if (x.DialogResult == true)
        {
            ImxGate.Cls.ClsApplication.Centrale.prog.PrgStatoGruppiRemWlink[C] = x.Output;
                TxtRemStato.Text = ImxGate.Cls.ClsApplication.GetUsciteRemString(x.Output);
        }

    }
}
}
