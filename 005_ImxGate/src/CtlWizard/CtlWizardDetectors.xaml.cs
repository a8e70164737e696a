/*
 * Wizard page that learns wireless detectors one at a time through the USB pod's FastSync and
 * stores each one on the first free channel of Centrale.prog. The Loaded handler subscribes to the
 * pod's events and shows a learned/expected counter. The FastSync button starts a learn, and the
 * completion or error handler closes the progress display. Prev and Next detach the FastSync
 * handlers before popping this page off the shared Grid or pushing the siren page onto it.
 */
using ImxGate.Cls;
using ImxGate.FormsUtils;
using System;
using System.Windows;
using System.Windows.Controls;
using static ImxGate.Cls.ClsApplication;

namespace ImxGate.CtlWizard
{
    /// <summary>
    /// Logica di interazione per CtlWizardDetectors.xaml
    /// </summary>
    public partial class CtlWizardDetectors : UserControl
    {
        /// <summary>
        /// Host Grid whose children form the wizard's page stack; the constructor replaces this
        /// placeholder with the caller's Grid.
        /// </summary>
        private Grid Parent = new ();
        /// <summary>
        /// Counts detectors learned on this page, rising only when a learned detector got a free
        /// channel.
        /// </summary>
        private int DetectorNum;

        public CtlWizardDetectors (ref Grid parent)
        {
            Parent = parent;
            InitializeComponent();
        }

        private void UserControl_Loaded (object sender, RoutedEventArgs e)
        {

            Centrale.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            Centrale.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;

            Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
            Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;
            LbDetectorNum.Content = DetectorNum.ToString () + "/" + WizardConfig.numDetector.ToString ();
        }

        private void UsbPod_UsbPodConnected (object? sender, EventArgs e)
        {

        }

        private void UsbPod_UsbPodDisconnected (object? sender, EventArgs e)
        {
        }

        private void BtPrev_Click (object sender, RoutedEventArgs e)
        {
            Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
            // The last child is this page, so removing it shows the previous page again.
            Parent.Children.RemoveAt (Parent.Children.Count - 1);
        }

        private void BtNext_Click (object sender, RoutedEventArgs e)
        {
            Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
            var ctl = new CtlWizardSiren (ref Parent);
            Parent.Children.Add (ctl);
        }

        private void BtFastSync_Click (object sender, RoutedEventArgs e)
        {
            // Once the expected count is reached, for example 3/3, Yes raises the target to 3/4
            // and goes on with the learn, while No stops here.
            if(DetectorNum >= WizardConfig.numDetector)
            {
                if (MessageBox.Show ("Non ci sono altri rilevatori da sincronizzare, vuoi aggiungerne uno nuovo?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    WizardConfig.numDetector++;
                    LbDetectorNum.Content = DetectorNum.ToString () + "/" + WizardConfig.numDetector.ToString ();
                }
                else
                 return;
            }

            // Detaching before attaching keeps repeated clicks from stacking extra subscriptions
            // of the same handlers.
            Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
            Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
            Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;
            ShowProgress ("FastSync", "Auto apprendimento dispositivo Wlink in corso...");
            Centrale.usbPod.numTxStream = 0;
            // Starts a detector FastSync on the configured radio id narrowed to ushort; the
            // outcome arrives through the completion or error event.
            Centrale.usbPod.FastSync ((ushort)WizardConfig.radioId, UsbPod.ClsUsbPod.EnumFastSyncType.FAST_SYNC_DETECTOR, false);
        }

        private void UsbPod_FastSyncError (object? sender, EventArgs e)
        {
            // A null sender carries no error code, so only a generic message is shown; otherwise
            // the sender's Error field is cast to the pod's error enum and its name is displayed.
            if (sender == null)
            {
                // Dispatcher.Invoke runs the progress and message calls on the UI thread, whatever
                // thread raised the event.
                Application.Current.Dispatcher.Invoke (() =>
                {
                    ImxGate.Cls.ClsApplication.HideProgress ();
                    ImxGate.Cls.ClsApplication.ShowMessage ("Errore UsbPod", false);
                });
            }
            else
            {
                UsbPod.ClsUsbPod.UsbPodCmdData data = (UsbPod.ClsUsbPod.UsbPodCmdData)sender;
                Application.Current.Dispatcher.Invoke (() =>
                {
                    UsbPod.ClsUsbPod.EnumUsbPodError err = (UsbPod.ClsUsbPod.EnumUsbPodError)data.Error;
                    ImxGate.Cls.ClsApplication.HideProgress ();
                    ImxGate.Cls.ClsApplication.ShowMessage ("Errore FastSync: " + err.ToString (), true);
                });
            }
        }

        private void UsbPod_FastSyncCompleted (object? sender, EventArgs e)
        {
            if (sender == null)
                return;
            UsbPod.ClsUsbPod.UsbPodCmdData data = (UsbPod.ClsUsbPod.UsbPodCmdData)sender;

            //Carica il detector sul primo canale libero
            var ChFree = GetIndexCanaleLibero ();
            // A negative index means no channel is free; nothing is stored and the counter stays
            // unchanged.
            if (ChFree > -1)
            {
                Centrale.prog.PrgCanaleDispositivo[ChFree] = data.TipoPeriferica;
                Centrale.prog.PrgCanaleIndirizzo[ChFree] = data.IdPeriferica;

                // The channel group follows the detector kind: external gets 1, internal 2, any
                // other kind 4.
                var Type = iMX.Utils.TipoDetector (data.TipoPeriferica);
                if (Type == iMX.Utils.EnumTipologiaSensore.ESTERNO)
                    Centrale.prog.PrgCanaleGruppi[ChFree] = 1;
                else if (Type == iMX.Utils.EnumTipologiaSensore.INTERNO)
                    Centrale.prog.PrgCanaleGruppi[ChFree] = 2;
                else
                    Centrale.prog.PrgCanaleGruppi[ChFree] = 4;
                DetectorNum++;
            }

            Application.Current.Dispatcher.Invoke (() =>
            {
                ImxGate.Cls.ClsApplication.HideProgress ();
                if (ChFree < 0) return; // nessuno slot libero
                // The naming dialog opens with the channel's current name; an accepted value goes
                // through AdjustStringLength with 32 before it is stored.
                var fr = new FrmInputString (GetChannelName (ChFree));
                fr.ShowDialog ();
                if (fr.DialogResult == true)
                {
                    var ss = fr.Value;
                    ss = ImxGate.Cls.ClsApplication.AdjustStringLength (ss, 32, true);
                    ImxGate.Cls.ClsApplication.SetChannelName (ChFree, ss);
                }

                LbDetectorNum.Content = DetectorNum.ToString () + "/" + WizardConfig.numDetector.ToString ();
                // Read back after the optional rename, so the message shows the name actually
                // stored.
                string? str = GetChannelName (ChFree);
                ImxGate.Cls.ClsApplication.ShowMessage ("FastSync completato: " + str, false);
            });

        }
    }
}
