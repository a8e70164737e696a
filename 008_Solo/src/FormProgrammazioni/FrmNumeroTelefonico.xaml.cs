/*
 * La finestra mi fornisce la parametrizzazione del numero telefonico su cui è stato premuto
 * il pulsante di configurazione.
 * Per questa sezione Da segnalare solo il modo con il quale leggo e salvo le parametrizzazioni.
 * Dato che conosco l'indice del BIT relativo alla parametrizzazione uso la tecnica del MASK.
 */
using Solo.Cls;
using Solo.FormsUtils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Solo.FormProgrammazioni
{
    public partial class FrmNumeroTelefonico : Window
    {
        bool FormLoaded = false;
        /// <summary>
        /// Zero-based contact index (0..15). The contact combo changes it, and it selects both
        /// array entries and the bit used in the ushort masks.
        /// </summary>
        public int N = 0;
        /// <summary>
        /// Last confirmed group selection for contact N, written to the programming only on save.
        /// </summary>
        byte? GruppiSelezionati = null;

        // -----------------------------------------------------------------------------------
        // COSTRUTTORE --> IndexNumero = indice (0,1,...) NUMERO TELEFONICO
        // -----------------------------------------------------------------------------------
        public FrmNumeroTelefonico(int IndexNumero = 0)
        {            
            InitializeComponent();
            N = IndexNumero;            

        }

        // -----------------------------------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads with the N from the constructor before the combo is filled. FormLoaded is
            // still false, so setting SelectedIndex below does not trigger a second load.
            LoadDataFromProgramming();
            ComboUtente.Items.Clear();
            // Sixteen contacts, shown one-based: index k is number k+1. This matches the 16 bits
            // of the ushort enable masks.
            for (int k = 0; k < 16; k++)
            {
                ComboUtente.Items.Add(k + 1);
            }
            ComboUtente.SelectedIndex = N;

            // Set last so selection changes made during setup are ignored by
            // ComboCanale_SelectionChanged.
            FormLoaded = true;
        }

        // -----------------------------------------------------------------------------------
        // Carico i dati dalla parametrizzazione della centrale
        // -----------------------------------------------------------------------------------
        private void LoadDataFromProgramming()
        {
            GruppiSelezionati = null;
            // An exception stops loading at that field and is only logged. Later controls keep
            // what they showed before.
            try
            {
                // Strips NUL padding from the stored name.
                TxtNome.Text = ClsApplication.GetNomeNumeroTelefonico(N).Trim().Replace("\0", "");
                TxtNumero.Text = ClsApplication.GetNumeroTelefonico(N);
                TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgCommGruppi[N]);                
                ComboProtocollo.SelectedIndex = ClsApplication.Centrale.prog.PrgCommProtocolli[N];
                // Call reasons share one byte: bit0 alarms, bit1 technical, bit2 system state,
                // bit3 robbery. The same layout is used when saving.
                ChkMtvAllarmi.IsChecked = (ClsApplication.Centrale.prog.PrgCommMotiviChiamata[N] & 1)!=0;
                ChkMtvTecnici.IsChecked = (ClsApplication.Centrale.prog.PrgCommMotiviChiamata[N] & 2) != 0;
                ChkMtvStatoSistema.IsChecked=(ClsApplication.Centrale.prog.PrgCommMotiviChiamata[N] & 4)!=0;
                ChkMtvRapina.IsChecked = (ClsApplication.Centrale.prog.PrgCommMotiviChiamata[N] & 8) != 0;

                // Each enable field holds one bit per contact. 2^N is the mask, e.g. N=3 gives 8.
                ChkAbiParziale.IsChecked = (ClsApplication.Centrale.prog.PrgCommParziali & (ushort)Math.Pow(2, N)) != 0;
                ChkAbiLimitazione.IsChecked = (ClsApplication.Centrale.prog.PrgCommLimitazioneChiamate & (ushort)Math.Pow(2, N)) != 0;
                ChkAbiRapina.IsChecked = (ClsApplication.Centrale.prog.PrgCommRapina & (ushort)Math.Pow(2, N)) != 0;
                ChkAbiComandiSms.IsChecked = (ClsApplication.Centrale.prog.PrgCommAbilitatiComandiSms & (ushort)Math.Pow(2, N)) != 0;
                ChkAbiCheckSms.IsChecked = (ClsApplication.Centrale.prog.PrgCommAbilitatiSmsCheck & (ushort)Math.Pow(2, N)) != 0;
                ChkAbiSopravvivenza.IsChecked = (ClsApplication.Centrale.prog.PrgCommAbilitatiSopravvivenza & (ushort)Math.Pow(2, N)) != 0;
                ChkAbiGprs.IsChecked = (ClsApplication.Centrale.prog.PrgCommAbilitatiGprs & (ushort)Math.Pow(2, N)) != 0;
                TxtPorta.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgTcpUdpPort[N]);
                       

            }
            catch (Exception ex)
            {
                ClsApplication.SaveLogsFile(nameof(FrmNumeroTelefonico), nameof(LoadDataFromProgramming), "-", ex.Message);
            }
        }



        // -----------------------------------------------------------------------------------
        // Selezione del canale telefonico
        // -----------------------------------------------------------------------------------
        private void ComboCanale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormLoaded) return;
            if (ComboUtente.SelectedIndex == -1) return;
            // Switching contact reloads from the stored programming, so unsaved edits to the
            // previous contact are dropped, groups picked but not yet saved included.
            N = ComboUtente.SelectedIndex;
            LoadDataFromProgramming();
        }


        // -----------------------------------------------------------------------------------
        // Salvataggio e uscita
        // -----------------------------------------------------------------------------------
        private void BtSalvaCanale_Click(object sender, RoutedEventArgs e)
        {
            // DatiCorretti writes to the programming as it goes. Returning false keeps the dialog
            // open.
            if (!DatiCorretti()) return;
            DialogResult = true;
            Close();

        }


        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            // Cancel does not undo fields written by a save attempt that failed.
            DialogResult = false;
            Close();
        }




        // -----------------------------------------------------------------------------------
        // Controllo dati e salvataggio in parametrizzazione
        // -----------------------------------------------------------------------------------
        private bool DatiCorretti()
        {

            // Memorizzo nome del numero telefonico e numero di telefono (salvataggio in parametrizzazione)
            ClsApplication.SetNomeNumeroTelefonico(N, TxtNome.Text);
            // Name, number, groups, protocol and call reasons are stored before the port is checked. They
            // stay written even if the port check rejects the save.
            ClsApplication.SetNumeroTelefonico(N, TxtNumero.Text);
            if (GruppiSelezionati != null)
            {
                ClsApplication.Centrale.prog.PrgCommGruppi[N] = GruppiSelezionati.Value;
            }



            // Protocollo utilizzato per chiamare - 0-Hinet, 1-TCP-UDP
            ClsApplication.Centrale.prog.PrgCommProtocolli[N] = (byte)ComboProtocollo.SelectedIndex;

            // Motivi dififerenti di chiamata AL NUMERO TELEFONICO
            // Lo memorizzo di seguito in UN BYTE
            // bit0 --> Chiamata per allarmi
            // bit1 --> Chiamata per allarmi tecnici
            // bit2 --> Chiamata per variazione stato sistema
            // bit3 --> Chiamata per rapina
            byte MotiviChiamata = 0;
            // Only true sets a bit. An indeterminate (null) state counts as unchecked.
            if (ChkMtvAllarmi.IsChecked == true) MotiviChiamata |= 1;
            if (ChkMtvTecnici.IsChecked == true) MotiviChiamata |= 2;
            if (ChkMtvStatoSistema.IsChecked == true) MotiviChiamata |= 4;
            if (ChkMtvRapina.IsChecked == true) MotiviChiamata |= 8;

            ClsApplication.Centrale.prog.PrgCommMotiviChiamata[N] = MotiviChiamata;


            // Check Porta TCP - UDP
            if (!ClsApplication.CheckValueLimits(TxtPorta.Text, 80, 65535))
            {
                // Accepted range is 80..65535. The port is converted only after this check passes.
                ClsApplication.ShowMessage("Porta TCP-UDP non valida [80 - 65535]", true);
                return (false);
            }
            else ClsApplication.Centrale.prog.PrgTcpUdpPort[N] = Convert.ToUInt16(TxtPorta.Text);


            // Abilitazione parziali
            ushort Linea = (ushort)Math.Pow(2, N);
            // XOR toggles, so clearing only when the bit is set leaves other contacts' bits
            // untouched. Example: mask 4 on 0b0101 gives 0b0001. The same pattern repeats for each
            // field below.
            if (ChkAbiParziale.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommParziali |= (ushort)Linea;
            }
            else if ((ClsApplication.Centrale.prog.PrgCommParziali & Linea) != 0)
                ClsApplication.Centrale.prog.PrgCommParziali ^= (ushort)Linea;


            // Abilitazione limitazioni
            if (ChkAbiLimitazione.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommLimitazioneChiamate |= (ushort)Linea;
            }
            else if ((ClsApplication.Centrale.prog.PrgCommLimitazioneChiamate & Linea) != 0)
                ClsApplication.Centrale.prog.PrgCommLimitazioneChiamate ^= (ushort)Linea;

            // Rapina
            if (ChkAbiRapina.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommRapina |= (ushort)Linea;
            }
            else if ((ClsApplication.Centrale.prog.PrgCommRapina & Linea) != 0)
                ClsApplication.Centrale.prog.PrgCommRapina ^= (ushort)Linea;

            // Comandi SMS
            if (ChkAbiComandiSms.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommAbilitatiComandiSms |= (ushort)Linea;
            }
            else if ((ClsApplication.Centrale.prog.PrgCommAbilitatiComandiSms & Linea) != 0)
                ClsApplication.Centrale.prog.PrgCommAbilitatiComandiSms ^= (ushort)Linea;


            // SMS check
            if (ChkAbiCheckSms.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommAbilitatiSmsCheck |= (ushort)Linea;
            }
            else if ((ClsApplication.Centrale.prog.PrgCommAbilitatiSmsCheck & Linea) != 0)
                ClsApplication.Centrale.prog.PrgCommAbilitatiSmsCheck ^= (ushort)Linea;


            // Sopravvivenza
            if (ChkAbiSopravvivenza.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommAbilitatiSopravvivenza |= (ushort)Linea;
            }
            else if ((ClsApplication.Centrale.prog.PrgCommAbilitatiSopravvivenza & Linea) != 0)
                ClsApplication.Centrale.prog.PrgCommAbilitatiSopravvivenza ^= (ushort)Linea;


            // GPRS
            if (ChkAbiGprs.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommAbilitatiGprs |= (ushort)Linea;
            }
            else if ((ClsApplication.Centrale.prog.PrgCommAbilitatiGprs & Linea) != 0)
                ClsApplication.Centrale.prog.PrgCommAbilitatiGprs ^= (ushort)Linea;
            return true;

        }

        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneGruppi frm = new FrmSelezioneGruppi(GruppiSelezionati ?? ClsApplication.Centrale.prog.PrgCommGruppi[N]);
            frm.ShowDialog();
            // On confirm, groups are held and written to the programming only on Save.
            if (frm.DialogResult == true)
            {
                GruppiSelezionati = frm.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(frm.Gruppi);
            }


        }
    }
}
