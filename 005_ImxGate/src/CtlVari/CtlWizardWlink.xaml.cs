/*
 * This control is one step of a setup wizard; it edits the system name, the installer name, six
 * device and user counts, and two yes/no radio choices. When it loads, it fills the two name boxes
 * from the central unit's programming data in ClsApplication.Centrale.prog. The plus and minus
 * buttons step each count by one and keep it within that field's limit. Next runs DatiCorretti,
 * which writes the names back to the programming data and the counts and choices into the shared
 * ClsApplication.WizardConfig. It then adds the following step to the same parent grid. Close only
 * raises CloseWizard.
 */
using HandyControl.Controls;
using iMX;
using ImxGate.Cls;
using ImxGate.CtlWizard;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using TextBox = HandyControl.Controls.TextBox;

namespace ImxGate.CtlVari
{
    /// <summary>
    /// Logica di interazione per CtlWizardWlink.xaml
    /// </summary>
    public partial class CtlWizardWlink : UserControl
    {

        /// <summary>
        /// The constructor overwrites this with the caller's grid. Every later wizard step is added
        /// to this grid's Children.
        /// </summary>
        private Grid Parent = new Grid();
        public event EventHandler CloseWizard;

        /// <summary>
        /// Parent ends up referring to the same Grid object the caller holds. The next step gets it
        /// the same way, so all steps share one container.
        /// </summary>
        public CtlWizardWlink(ref Grid parent)
        {
            Parent = parent;
            InitializeComponent();
        }

        /// <summary>
        /// The names are re-read on every Loaded event, so the boxes show whatever the programming
        /// data holds at that moment.
        /// </summary>
        private void CtlWizardWlink1_Loaded(object sender, RoutedEventArgs e)
        {
            CaricaDatiProgrammazione();
        }

        /// <summary>
        /// The byte arrays become text, then Trim runs, then NUL characters are removed. Because
        /// Trim runs first, spaces that sit before trailing NUL bytes survive: "AB  \0\0" becomes
        /// "AB  ".
        /// </summary>
        private void CaricaDatiProgrammazione()
        {
            TxtNomeSistema.Text = Utils.BytesToString(ClsApplication.Centrale.prog.PrgNomeSistema).Trim().Replace("\0", "");
            TxtNomeInstallatore.Text = Utils.BytesToString(ClsApplication.Centrale.prog.PrgNomeInstallatore).Trim().Replace("\0", "");
        }

        /// <summary>
        /// Validation writes values into shared state as it goes, so a failure partway leaves the
        /// earlier fields already stored. On failure this control stays visible. On success the new
        /// step is added after it in Parent and this control is not removed.
        /// </summary>
        private void BtNext_Click(object sender, RoutedEventArgs e)
        {
            //salvare in memoria i dati del wizard
            if (!DatiCorretti())
                return;

            // Parent is passed on by ref so the next step can add its own successor to the same
            // grid.
            CtlWizardRadioId NewCtl = new CtlWizardRadioId(ref Parent);
            Parent.Children.Add(NewCtl);
        }

        /// <summary>
        /// This is internal, so code outside the class in the same assembly can also end the
        /// wizard.
        /// </summary>
        internal void BtCloseWizard_Click(object sender, RoutedEventArgs e)
        {
            //avvisa il form padre (gridWizord su frmMain) che il wizard può essere chiuso
            CloseWizard(this, EventArgs.Empty);
        }


        /// <summary>
        /// Fields are checked in a fixed order, and the first invalid one shows its message and
        /// returns false. The two names are checked with CheckStringLength against 48 and 20 with a
        /// second bound of 1. They are resized with AdjustStringLength and stored as ASCII bytes,
        /// so any non-ASCII character becomes '?'. Each count must pass CheckValueLimits with lower
        /// bound 0 before Convert.ToInt32 parses it.
        /// </summary>
        private Boolean DatiCorretti()
        {
            //nome dell'impianto
            if (ClsApplication.CheckStringLength(TxtNomeSistema.Text, 48, 1))
                ClsApplication.Centrale.prog.PrgNomeSistema = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(TxtNomeSistema.Text, 48, true));
            else
            {
                ClsApplication.ShowMessage("Nome sistema non valido", true);
                return false;
            }

            //installatore
            if (ClsApplication.CheckStringLength(TxtNomeInstallatore.Text, 20, 1))
                ClsApplication.Centrale.prog.PrgNomeInstallatore = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(TxtNomeInstallatore.Text, 20, true));
            else
            {
                ClsApplication.ShowMessage("Nome installatore non valido", true);
                return false;
            }

            //numero rivelatori
            if (!ClsApplication.CheckValueLimits(TxtNumRivelatori.Text, 0, ClsApplication.Centrale.MaxCanali))
            {
                ClsApplication.ShowMessage("Numero rivelatori non valido", true);
                return false;
            }
            // This parse relies on CheckValueLimits having accepted the text. Without that check,
            // Convert.ToInt32 could throw on non-numeric input.
            ClsApplication.WizardConfig.numDetector = Convert.ToInt32(TxtNumRivelatori.Text);

            //numero sirene
            if (!ClsApplication.CheckValueLimits(TxtNumSirene.Text, 0, ClsApplication.Centrale.MaxSireneWlink))
            {
                ClsApplication.ShowMessage("Numero sirene non valido", true);
                return false;
            }
            ClsApplication.WizardConfig.numSiren = Convert.ToInt32(TxtNumSirene.Text);

            //numero terminali
            if (!ClsApplication.CheckValueLimits(TxtNumTerminali.Text, 0, ClsApplication.Centrale.MaxTerminaliWlink))
            {
                ClsApplication.ShowMessage("Numero terminali non valido", true);
                return false;
            }
            ClsApplication.WizardConfig.numTerminal = Convert.ToInt32(TxtNumTerminali.Text);

            //numero utenti
            if (!ClsApplication.CheckValueLimits(TxtNumCodici.Text, 0, ClsApplication.Centrale.MaxUtenti))
            {
                ClsApplication.ShowMessage("Numero utenti non valido", true);
                return false;
            }
            // Codes, crypto and proxy are each capped at MaxUtenti on their own. The combined
            // limit is checked after all three are stored.
            ClsApplication.WizardConfig.numCodes = Convert.ToInt32(TxtNumCodici.Text);

            //numero crypto
            if (!ClsApplication.CheckValueLimits(TxtNumCrypto.Text, 0, ClsApplication.Centrale.MaxUtenti))
            {
                ClsApplication.ShowMessage("Numero crypto non valido", true);
                return false;
            }
            ClsApplication.WizardConfig.numCrypto = Convert.ToInt32(TxtNumCrypto.Text);

            //numero proxy
            if (!ClsApplication.CheckValueLimits(TxtNumProxy.Text, 0, ClsApplication.Centrale.MaxUtenti))
            {
                ClsApplication.ShowMessage("Numero proxy non valido", true);
                return false;
            }
            ClsApplication.WizardConfig.numProxy = Convert.ToInt32(TxtNumProxy.Text);


            //il numero totale di User/crypto/prxy non deve superare il massimo
            if ((ClsApplication.WizardConfig.numCodes + ClsApplication.WizardConfig.numCrypto + ClsApplication.WizardConfig.numProxy) > ClsApplication.Centrale.MaxUtenti)
            {
                // The three counts share one pool. For example, with a maximum of 50, entering 20
                // codes, 20 crypto and 15 proxy passes each single check, but the sum of 55 is
                // rejected here. The three counts are already in WizardConfig when this returns
                // false. This message passes false as its second argument, unlike the earlier
                // ones.
                ClsApplication.ShowMessage("Il numero massimo di utenti/proxy/crypto è " + ClsApplication.Centrale.MaxUtenti.ToString(), false);
                return false;
            }


            // IsChecked is a nullable bool, so both unchecked and indeterminate become false.
            ClsApplication.WizardConfig.prgWifi = RbWifiYes.IsChecked == true ? true : false;

            ClsApplication.WizardConfig.prgCommunicator = RbCellularYes.IsChecked == true ? true : false;

            return true;
        }

        /// <summary>
        /// Every minus and plus handler below follows one pattern. If the box holds text that fails
        /// the range check, it is reset to "0" and the click does nothing else. Otherwise the value
        /// moves one step, with a floor of 0 for minus.
        /// </summary>
        private void BtRemoveRivelatori_Click(object sender, RoutedEventArgs e)
        {
            // Num starts at 0 so that invalid text is replaced with "0".
            int Num = 0;
            if (!ClsApplication.CheckValueLimits(TxtNumRivelatori.Text, 0, ClsApplication.Centrale.MaxCanali))
            {
                TxtNumRivelatori.Text = Convert.ToString(Num);
                return;
            }
            Num = Convert.ToInt32(TxtNumRivelatori.Text);
            // At 0 the box is left unchanged rather than going to -1.
            if (Num > 0)
            {
                Num--;
                TxtNumRivelatori.Text = Convert.ToString(Num);
            }
        }

        /// <summary>
        /// The ceiling is MaxCanali. For example, if MaxCanali is 64, a box at 63 becomes 64 and a
        /// box at 64 stays at 64.
        /// </summary>
        private void BtAddRivelatori_Click(object sender, RoutedEventArgs e)
        {
            int Num = 0;
            if (!ClsApplication.CheckValueLimits(TxtNumRivelatori.Text, 0, ClsApplication.Centrale.MaxCanali))
            {
                TxtNumRivelatori.Text = Convert.ToString(Num);
                return;
            }
            Num = Convert.ToInt32(TxtNumRivelatori.Text);
            if (Num < ClsApplication.Centrale.MaxCanali)
            {
                Num++;
                TxtNumRivelatori.Text = Convert.ToString(Num);
            }
        }

        /// <summary>
        /// Siren counts follow the same floor-at-0 rule, and their range check uses MaxSireneWlink.
        /// </summary>
        private void BtRemoveSirene_Click(object sender, RoutedEventArgs e)
        {
            int Num = 0;
            if (!ClsApplication.CheckValueLimits(TxtNumSirene.Text, 0, ClsApplication.Centrale.MaxSireneWlink))
            {
                TxtNumSirene.Text = Convert.ToString(Num);
                return;
            }
            Num = Convert.ToInt32(TxtNumSirene.Text);
            if (Num > 0)
            {
                Num--;
                TxtNumSirene.Text = Convert.ToString(Num);
            }
        }

        /// <summary>
        /// This stops at MaxSireneWlink, the same limit DatiCorretti uses for sirens.
        /// </summary>
        private void BtAddSirene_Click(object sender, RoutedEventArgs e)
        {
            int Num = 0;
            if (!ClsApplication.CheckValueLimits(TxtNumSirene.Text, 0, ClsApplication.Centrale.MaxSireneWlink))
            {
                TxtNumSirene.Text = Convert.ToString(Num);
                return;
            }
            Num = Convert.ToInt32(TxtNumSirene.Text);
            if (Num < ClsApplication.Centrale.MaxSireneWlink)
            {
                Num++;
                TxtNumSirene.Text = Convert.ToString(Num);
            }
        }

        /// <summary>
        /// Terminal counts are checked against MaxTerminaliWlink and never go below 0.
        /// </summary>
        private void BtRemoveTerminali_Click(object sender, RoutedEventArgs e)
        {
            int Num = 0;
            if (!ClsApplication.CheckValueLimits(TxtNumTerminali.Text, 0, ClsApplication.Centrale.MaxTerminaliWlink))
            {
                TxtNumTerminali.Text = Convert.ToString(Num);
                return;
            }
            Num = Convert.ToInt32(TxtNumTerminali.Text);
            if (Num > 0)
            {
                Num--;
                TxtNumTerminali.Text = Convert.ToString(Num);
            }
        }

        /// <summary>
        /// This stops at MaxTerminaliWlink, so a count reached with this button always passes the
        /// matching check in DatiCorretti.
        /// </summary>
        private void BtAddTerminali_Click(object sender, RoutedEventArgs e)
        {
            int Num = 0;
            if (!ClsApplication.CheckValueLimits(TxtNumTerminali.Text, 0, ClsApplication.Centrale.MaxTerminaliWlink))
            {
                TxtNumTerminali.Text = Convert.ToString(Num);
                return;
            }
            Num = Convert.ToInt32(TxtNumTerminali.Text);
            if (Num < ClsApplication.Centrale.MaxTerminaliWlink)
            {
                Num++;
                TxtNumTerminali.Text = Convert.ToString(Num);
            }
        }

        /// <summary>
        /// This steps the user code count, the one stored as numCodes, down to a floor of 0.
        /// </summary>
        private void BtRemoveUtenti_Click(object sender, RoutedEventArgs e)
        {
            int Num = 0;
            if (!ClsApplication.CheckValueLimits(TxtNumCodici.Text, 0, ClsApplication.Centrale.MaxUtenti))
            {
                TxtNumCodici.Text = Convert.ToString(Num);
                return;
            }
            Num = Convert.ToInt32(TxtNumCodici.Text);
            if (Num > 0)
            {
                Num--;
                TxtNumCodici.Text = Convert.ToString(Num);
            }
        }

        /// <summary>
        /// This caps the code count alone at MaxUtenti. The buttons can still produce totals above
        /// the shared limit, which only Next rejects.
        /// </summary>
        private void BtAddUtenti_Click(object sender, RoutedEventArgs e)
        {
            int Num = 0;
            if (!ClsApplication.CheckValueLimits(TxtNumCodici.Text, 0, ClsApplication.Centrale.MaxUtenti))
            {
                TxtNumCodici.Text = Convert.ToString(Num);
                return;
            }
            Num = Convert.ToInt32(TxtNumCodici.Text);
            if (Num < ClsApplication.Centrale.MaxUtenti)
            {
                Num++;
                TxtNumCodici.Text = Convert.ToString(Num);
            }
        }

        /// <summary>
        /// The proxy count uses the same MaxUtenti range check as user codes and stops at 0.
        /// </summary>
        private void BtRemoveProxy_Click(object sender, RoutedEventArgs e)
        {
            int Num = 0;
            if (!ClsApplication.CheckValueLimits(TxtNumProxy.Text, 0, ClsApplication.Centrale.MaxUtenti))
            {
                TxtNumProxy.Text = Convert.ToString(Num);
                return;
            }
            Num = Convert.ToInt32(TxtNumProxy.Text);
            if (Num > 0)
            {
                Num--;
                TxtNumProxy.Text = Convert.ToString(Num);
            }
        }

        /// <summary>
        /// This caps proxy at MaxUtenti on its own, regardless of the code and crypto counts.
        /// </summary>
        private void BtAddProxy_Click(object sender, RoutedEventArgs e)
        {
            int Num = 0;
            if (!ClsApplication.CheckValueLimits(TxtNumProxy.Text, 0, ClsApplication.Centrale.MaxUtenti))
            {
                TxtNumProxy.Text = Convert.ToString(Num);
                return;
            }
            Num = Convert.ToInt32(TxtNumProxy.Text);
            if (Num < ClsApplication.Centrale.MaxUtenti)
            {
                Num++;
                TxtNumProxy.Text = Convert.ToString(Num);
            }
        }

        /// <summary>
        /// The crypto count follows the same floor rule, checked against MaxUtenti.
        /// </summary>
        private void BtRemoveCrypto_Click(object sender, RoutedEventArgs e)
        {
            int Num = 0;
            if (!ClsApplication.CheckValueLimits(TxtNumCrypto.Text, 0, ClsApplication.Centrale.MaxUtenti))
            {
                TxtNumCrypto.Text = Convert.ToString(Num);
                return;
            }
            Num = Convert.ToInt32(TxtNumCrypto.Text);
            if (Num > 0)
            {
                Num--;
                TxtNumCrypto.Text = Convert.ToString(Num);
            }
        }

        /// <summary>
        /// This caps crypto at MaxUtenti individually. For example, with a limit of 50 and 50 codes
        /// already set, crypto can still be raised here, but Next will refuse the total.
        /// </summary>
        private void BtAddCrypto_Click(object sender, RoutedEventArgs e)
        {
            int Num = 0;
            if (!ClsApplication.CheckValueLimits(TxtNumCrypto.Text, 0, ClsApplication.Centrale.MaxUtenti))
            {
                TxtNumCrypto.Text = Convert.ToString(Num);
                return;
            }
            Num = Convert.ToInt32(TxtNumCrypto.Text);
            if (Num < ClsApplication.Centrale.MaxUtenti)
            {
                Num++;
                TxtNumCrypto.Text = Convert.ToString(Num);
            }
        }
    }
}
