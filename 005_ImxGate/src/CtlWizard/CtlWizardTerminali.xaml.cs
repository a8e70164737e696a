/*
 * A wizard page that learns Wlink terminals one at a time through the UsbPod FastSync command and
 * counts them against the configured terminal total. Pages stack in a shared parent Grid: Prev
 * removes the top child and Next pushes the codes page, and both first detach the FastSync
 * handlers so this page stops reacting. Each FastSync press reattaches the handlers and starts a
 * sync. The completion event stores the terminal's address and type in the first free slot, then
 * on the UI thread asks for a name and updates the counter label.
 */
using ImxGate.Cls;
using System;
using System.Windows;
using System.Windows.Controls;
using UsbPod;

namespace ImxGate.CtlWizard
{
    /// <summary>
    /// Interaction logic for CtlWizardTerminali.xaml
    /// </summary>
    public partial class CtlWizardTerminali : UserControl
    {
        /// <summary>
        /// Shared with the other wizard pages; the constructor replaces this initial grid with the
        /// one passed in.
        /// </summary>
        Grid Parent = new Grid();
        /// <summary>
        /// Terminals learned on this page; it starts at zero for each new page instance.
        /// </summary>
        int TerminalNum = 0;

        public CtlWizardTerminali(ref Grid parent)
        {
            Parent = parent;

            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //collego gli eventi di usbpod
            ClsApplication.Centrale.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            ClsApplication.Centrale.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            ClsApplication.Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;

            // Shows learned over expected terminals, e.g. 0/3 when three terminals are configured.
            LbDetectorNum.Content = TerminalNum.ToString() + "/" + ClsApplication.WizardConfig.numTerminal.ToString();
        }

        private void UsbPod_UsbPodConnected(object? sender, EventArgs e)
        {
            //unused
        }

        private void UsbPod_UsbPodDisconnected(object? sender, EventArgs e)
        {
            //unused
        }

        private void BtPrev_Click(object sender, RoutedEventArgs e)
        {
            //sgancio i nevnti
            ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;

            // Pops the last child of the shared grid, which is this page when it was the last one
            // pushed.
            Parent.Children.RemoveAt(Parent.Children.Count - 1);
        }

        private void BtNext_Click(object sender, RoutedEventArgs e)
        {
            // Creo la pagina successiva

            //sgancio i nevnti
            ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;

            CtlWizardCodici ctlLayoutCodici = new CtlWizardCodici(ref Parent);
            Parent.Children.Add(ctlLayoutCodici);
        }

        private void BtFastSync_Click(object sender, RoutedEventArgs e)
        {
            //se il numero di wlink sincronizzati è uguale al numero da sincronizzare
            if (TerminalNum >= ClsApplication.WizardConfig.numTerminal)
            {
                // Once the count is reached, e.g. 3/3, Yes raises the total to 4 so one more
                // terminal can be learned, and No leaves without syncing.
                if (System.Windows.MessageBox.Show("Non ci sono altri terminali da sincronizzare, vuoi aggiungerne uno nuovo?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ClsApplication.WizardConfig.numTerminal++;
                    LbDetectorNum.Content = TerminalNum.ToString() + "/" + ClsApplication.WizardConfig.numTerminal.ToString();
                }
                else return;
            }

            // riaggancio gli eventi (la pagina puo' essere tornata visibile senza un nuovo Loaded)
            ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
            // Removing before adding leaves exactly one subscription to each event, so a single
            // completion is not handled twice.
            ClsApplication.Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;

            ClsApplication.ShowProgress("FastSync", "Auto apprendimento dispositivo Wlink in corso...");
            ClsApplication.Centrale.usbPod.numTxStream = 0;
            // The radio id from the wizard config is narrowed to ushort, and the outcome is
            // reported through FastSyncCompleted or FastSyncError.
            ClsApplication.Centrale.usbPod.FastSync((ushort)ClsApplication.WizardConfig.radioId, ClsUsbPod.EnumFastSyncType.FAST_SYNC_TERMINAL, false);
        }

        private void UsbPod_FastSyncError(object? sender, EventArgs e)
        {
            // A null sender carries no error detail, so a generic message is shown. UI work goes
            // through the Dispatcher because the event may arrive off the UI thread.
            if (sender == null) { Application.Current.Dispatcher.Invoke(() => { ClsApplication.HideProgress(); ClsApplication.ShowMessage("Errore UsbPod", false); }); return; }
                


            var data = (UsbPod.ClsUsbPod.UsbPodCmdData)sender;

            Application.Current.Dispatcher.Invoke(() => {
            // The raw code is cast to EnumUsbPodError so the message shows its name, or the bare
            // number if it has no named member.
            var error = (UsbPod.ClsUsbPod.EnumUsbPodError)data.Error;

            ClsApplication.HideProgress();
            ClsApplication.ShowMessage("Errore FastSync: " + error.ToString(), true);
                
                }); 

        }

        private void UsbPod_FastSyncCompleted(object? sender, EventArgs e)
        {
            if (sender == null) { return; }

            UsbPod.ClsUsbPod.UsbPodCmdData data = (UsbPod.ClsUsbPod.UsbPodCmdData)sender;
            // A value of -1 means no free slot: nothing is stored, the count stays the same, and
            // the dispatched block only hides the progress.
            int deviceIndex = ClsApplication.GetIndexWlinkTerminalLibero();

            // sync completato
            if (deviceIndex > -1)
            {
                // These writes and the increment run on the event's thread, before the dispatched
                // UI work.
                ClsApplication.Centrale.prog.PrgWlinkTerminaliIndirizzo[deviceIndex] = data.IdPeriferica;
                ClsApplication.Centrale.prog.PrgWlinkTerminaliTipo[deviceIndex] = data.TipoPeriferica;
                TerminalNum += 1;
            }
            Application.Current.Dispatcher.Invoke(() => {
                    ClsApplication.HideProgress();

                    // Faccio scegliere il TAG del terminale
                    if (deviceIndex < 0) return; // nessuno slot libero
                    // The dialog opens with the slot's current name, and cancelling keeps that
                    // name.
                    FormsUtils.FrmInputString popup = new FormsUtils.FrmInputString(ClsApplication.GetWlinkTerminalName(deviceIndex));
                    popup.ShowDialog();
                    if (popup.DialogResult == true)
                    {
                        string value = popup.Value;
                        
                        // adatto la stringa al formato corretto, questo tronca o riempie con spazi la stringa per farla entrare nei 24 caratteri
                        value = ClsApplication.AdjustStringLength(value, 24, true);     
                        
                        // salvo il nome del terminale
                        ClsApplication.SetWlinkTerminalName(deviceIndex, value);
                    }

                    // aggiorno la label
                    LbDetectorNum.Content = TerminalNum.ToString() + "/" + ClsApplication.WizardConfig.numTerminal.ToString();

                    // Read back after saving, so it shows the padded new name, or the unchanged
                    // name after a cancel.
                    string text = ClsApplication.GetWlinkTerminalName(deviceIndex);
                    ClsApplication.ShowMessage("FastSync completato: " + text, false);

                });
        }


    }
}
