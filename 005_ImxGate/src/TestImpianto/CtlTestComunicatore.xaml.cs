/*
 * Displays the SIM and communicator status of the shared central unit and lets the operator queue
 * commands to it. On load the control subscribes to five central-unit events and then queues the
 * initial state request. The state events all end in AggiornaDatiUI, which reads
 * ClsApplication.Centrale.temp.SimState and head. The handlers move their UI work onto the
 * dispatcher thread. The buttons only queue numbered commands through AddCommand, and their
 * results come back through the same events, which are detached again on unload.
 */
using System;
using System.Windows.Media.Imaging;
using iMX;
using iMX.CustomArgs;
using ImxGate.Cls;
using Application = System.Windows.Application;
using CheckBox = System.Windows.Controls.CheckBox;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace ImxGate.TestImpianto;

public partial class CtlTestComunicatore
{
    /// <summary>
    /// Set to true once the Loaded handler has subscribed, loaded data and is about to queue its
    /// first command.
    /// </summary>
    bool FormLoaded;

    public CtlTestComunicatore()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Handlers are attached before InviaComandi queues the state request, so the reply event has a
    /// subscriber when it is raised.
    /// </summary>
    private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        ClsApplication.Centrale.SimStateRequestEvent += Centrale_SimStateRequestEvent;
        ClsApplication.Centrale.SimTimeoutCommandEvent += Centrale_SimTimeoutCommandEvent;
        ClsApplication.Centrale.SimNewStateRequestEvent += Centrale_SimNewStateRequestEvent;
        ClsApplication.Centrale.CommunicatorCallCommandEvent += Centrale_CommunicatorCallCommandEvent;
        ClsApplication.Centrale.ErrorEvent += Centrale_ErrorEvent;

        CaricaDatiCentrale();

        FormLoaded = true;

        InviaComandi();
    }

    /// <summary>
    /// Detaches exactly the handlers added in UserControl_Loaded, so the shared Centrale stops
    /// calling into, and referencing, a control that is no longer shown.
    /// </summary>
    private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
    {
        ClsApplication.Centrale.SimStateRequestEvent -= Centrale_SimStateRequestEvent;
        ClsApplication.Centrale.SimTimeoutCommandEvent -= Centrale_SimTimeoutCommandEvent;
        ClsApplication.Centrale.SimNewStateRequestEvent -= Centrale_SimNewStateRequestEvent;
        ClsApplication.Centrale.CommunicatorCallCommandEvent -= Centrale_CommunicatorCallCommandEvent;
        ClsApplication.Centrale.ErrorEvent -= Centrale_ErrorEvent;
    }

    /// <summary>
    /// Dispatcher.Invoke blocks the raising thread until the progress overlay opened by
    /// BtNewState_Click is hidden.
    /// </summary>
    private void Centrale_ErrorEvent(object sender, EventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            ClsApplication.HideProgress();
        });

        var args = (ErrorArgs)e;
    }

    /// <summary>
    /// Both state events delegate to AggiornaDatiUI, which does its own marshalling to the UI
    /// thread.
    /// </summary>
    private void Centrale_SimStateRequestEvent(object? sender, EventArgs e)
    {
        AggiornaDatiUI();
    }

    private void Centrale_SimNewStateRequestEvent(object? sender, EventArgs e)
    {
        AggiornaDatiUI();
    }

    /// <summary>
    /// The countdown label here is PrgCommCountdownPrepagata times ten (3 shows "30"), while
    /// AggiornaDatiUI writes SimState.CountdownSimPrepagata to the same label, so it shows
    /// whichever event fired last.
    /// </summary>
    private void Centrale_SimTimeoutCommandEvent(object? sender, EventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            ClsApplication.ShowTimedCheck(1.5f);
            LbCountDown.Content = Convert.ToString(ClsApplication.Centrale.temp.PrgCommCountdownPrepagata * 10);
        });
    }

    private void Centrale_CommunicatorCallCommandEvent(object? sender, EventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            ClsApplication.ShowMessage("Richiesta inviata", false);
        });
    }

    private void CaricaDatiCentrale()
    {
    }

    private void InviaComandi()
    {
        ClsApplication.Centrale.AddCommand(20);                     //richiesta stato SIM
    }

    /// <summary>
    /// All reads and control updates run inside a synchronous Dispatcher.Invoke, because the
    /// central-unit events can be raised off the UI thread.
    /// </summary>
    private void AggiornaDatiUI()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            ClsApplication.HideProgress();

            // Only bit 0x80 of InstalledOptions is tested: 0xC1 gives true, 0x41 gives false.
            var OptComunicatore = (ClsApplication.Centrale.head.InstalledOptions & 0x80) != 0;

            // The combined case must be tested first; Multiconnect alone enables the UI regardless
            // of the option bit, whereas Telcom counts only when the bit is set.
            if (ClsApplication.Centrale.HaMulticonnect && ClsApplication.Centrale.HaTelcom && OptComunicatore)
            {
                this.LbTipoComunicatore.Content = "Tipo: MULTICONNECT + TELCOM";
                this.BtCall.IsEnabled = true;
                this.ChkSms.IsEnabled = true;
                this.ChkTelcomCall.IsEnabled = true;
            }
            else if (ClsApplication.Centrale.HaMulticonnect)
            {
                this.LbTipoComunicatore.Content = "Tipo: MULTICONNECT";
                this.BtCall.IsEnabled = true;
                this.ChkSms.IsEnabled = true;
                this.ChkTelcomCall.IsEnabled = false;
            }
            else if (ClsApplication.Centrale.HaTelcom && OptComunicatore)
            {
                this.LbTipoComunicatore.Content = "Tipo: TELCOM";
                this.BtCall.IsEnabled = true;
                this.ChkSms.IsEnabled = false;
                this.ChkTelcomCall.IsEnabled = true;
            }
            else
            {
                this.LbTipoComunicatore.Content = "Tipo: NON TROVATO";
                this.BtCall.IsEnabled = false;
                this.ChkSms.IsEnabled = false;
                this.ChkTelcomCall.IsEnabled = false;
            }

            var OperatorTag = ClsApplication.Centrale.temp.SimState.GsmOperator;
            // Any GsmOperator value above 2 shows "Sconosciuto".
            switch(OperatorTag)
            {
                case 0:
                    this.LbRoaming.Content = "Nessun operatore";
                    break;
                case 1:
                    this.LbRoaming.Content = "Standard";
                    break;
                case 2:
                    this.LbRoaming.Content = "Roaming";
                    break;
                default:
                    this.LbRoaming.Content = "Sconosciuto";
                    break;
            }

            var SignalInfo = ClsApplication.Centrale.temp.SimState.GsmAccessTechnology;
            // There is no default branch, so a value outside 0–4 leaves LbSignalType with its
            // previous text.
            switch (SignalInfo)
            {
                case 0:
                    this.LbSignalType.Content = "-";
                    break;
                case 1:
                    this.LbSignalType.Content = "GSM";
                    break;
                case 2:
                    this.LbSignalType.Content = "2G";
                    break;
                case 3:
                    this.LbSignalType.Content = "3G";
                    break;
                case 4:
                    this.LbSignalType.Content = "4G";
                    break;
            }

            var SignalPower = ClsApplication.Centrale.temp.SimState.GsmSignal;

            // BitmapImage.EndInit fails if no source was set, so the null check below maps any
            // SignalPower outside 0–5 to the empty-signal image.
            BitmapImage bi3 = new();
            bi3.BeginInit();

            if (SignalPower == 0)
                bi3.UriSource = new Uri("/Img/w_power_0.png", UriKind.RelativeOrAbsolute);

            if (SignalPower == 1)
                bi3.UriSource = new Uri("/Img/w_power_1.png", UriKind.RelativeOrAbsolute);

            if (SignalPower == 2)
                bi3.UriSource = new Uri("/Img/w_power_2.png", UriKind.RelativeOrAbsolute);

            if (SignalPower == 3)
                bi3.UriSource = new Uri("/Img/w_power_3.png", UriKind.RelativeOrAbsolute);

            if (SignalPower == 4)
                bi3.UriSource = new Uri("/Img/w_power_4.png", UriKind.RelativeOrAbsolute);

            if (SignalPower == 5)
                bi3.UriSource = new Uri("/Img/w_power_5.png", UriKind.RelativeOrAbsolute);

            if (bi3.UriSource == null)
                bi3.UriSource = new Uri("/Img/w_power_0.png", UriKind.RelativeOrAbsolute);

            bi3.EndInit();
            ImgSignalPower.Source = bi3;

            // LastCreditString is shown as text via Utils.BytesToString.
            var res2 = Utils.BytesToString(ClsApplication.Centrale.temp.SimState.LastCreditString);
            this.LbCreditString.Content = res2;

            this.LbGiorni.Content = Convert.ToString(ClsApplication.Centrale.temp.SimState.TimeoutSimPrepagata);
            this.LbCountDown.Content = Convert.ToString(ClsApplication.Centrale.temp.SimState.CountdownSimPrepagata);

            // A null MobileNetworkCode is looked up as "-" so the label still goes through
            // GetStringOperatore.
            if (ClsApplication.Centrale.temp.SimState.MobileNetworkCode != null)
            {
                var opera = System.Text.Encoding.ASCII.GetString(ClsApplication.Centrale.temp.SimState.MobileNetworkCode);
                this.LbOperatore.Content = ClsApplication.GetStringOperatore(opera).Trim();
            }
            else
            {
                this.LbOperatore.Content = ClsApplication.GetStringOperatore("-").Trim();
            }
        });
    }

    private void BtResetGiorni_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        //Reset countdown sim
        ClsApplication.Centrale.AddCommand(22);
    }

    private void BtNewState_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // The progress overlay opened here is closed by AggiornaDatiUI when the new state arrives,
        // or by the error handler.
        ClsApplication.ShowProgress("Comunicatore", "Richiesta nuovo stato in corso...");
        ClsApplication.Centrale.AddCommand(21);
    }

    private void BtCall_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Without Telcom the call always goes via Multiconnect; with Telcom, an unchecked or
        // indeterminate ChkTelcomCall also means Multiconnect.
        if (ClsApplication.Centrale.HaTelcom)
            InviaChiamataDiTest(ChkTelcomCall.IsChecked != true, ChkSms.IsChecked == true, TxtNumero.Text);
        else
            InviaChiamataDiTest(true, ChkSms.IsChecked == true, TxtNumero.Text);
    }

    /// <summary>
    /// Builds a 22-byte payload: byte 0 selects the channel, byte 1 the SMS flag, bytes 2–21 the
    /// number padded to 20 characters.
    /// </summary>
    void InviaChiamataDiTest(bool IsMulticonnect, bool SendSms, string NumPhone)
    {
        // The length check reads TxtNumero.Text directly; a number under 10 characters after
        // trimming, such as "12345", returns without queuing anything.
        if (TxtNumero.Text.Trim().Length < 10)
            return;

        byte[] data = new byte[22];

        if (IsMulticonnect)
            data[0] = 0x00; //multiconnect
        else
            data[0] = 0x01; //telcom

        if (SendSms)
            data[1] = 0x01;
        else
            data[1] = 0x00;

        byte[] bytes = new byte[20];
        // The preallocated array is replaced, so the copy loop relies on StringToBytes returning
        // at least 20 bytes for the adjusted string.
        bytes = Utils.StringToBytes(ClsApplication.AdjustStringLength(NumPhone, 20, true));

        for (int i = 0; i < 20; i++)
            data[i + 2] = bytes[i];

        // Command 31 carries the payload; its confirmation arrives through
        // CommunicatorCallCommandEvent.
        ClsApplication.Centrale.AddCommand(31, data);
    }
}
