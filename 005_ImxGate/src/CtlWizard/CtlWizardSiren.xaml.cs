/*
 * Wizard page that pairs Wlink sirens through the USB pod's fast-sync and records each one in a
 * free siren slot of the panel programming. A fast-sync click compares the paired count with
 * WizardConfig.numSiren, starts a siren fast-sync on the wizard's radio ID and returns. The pod
 * then raises FastSyncCompleted or FastSyncError. The completed handler stores the reported
 * address and type, asks for a name on the UI thread and updates the counter shown as
 * "paired/expected".
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ImxGate.Cls;

using UsbPod;

using static ImxGate.Cls.ClsApplication;
using static UsbPod.ClsUsbPod;

namespace ImxGate.CtlWizard {
  public partial class CtlWizardSiren : UserControl {
    // Variables -----
    /// <summary>Parent control (grid)</summary>
    private Grid Parent = new Grid();
    /// <summary>
    /// Number of sirens stored while this page is shown, compared with numSiren before each
    /// fast-sync.
    /// </summary>
    private int SirenNum = 0;

    // Methods -----
    /// <summary>Constructor</summary>
    /// <param name="parent">Parent control (grid)</param>
    public CtlWizardSiren(ref Grid parent) {
      this.Parent = parent;
      InitializeComponent();
    }

    /// <summary>Control load event</summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e) {
      // Set event
      ClsApplication.Centrale.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
      ClsApplication.Centrale.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;

      ClsApplication.Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
      ClsApplication.Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;

      // Set title
      LbDetectorNum.Content = SirenNum.ToString() + "/" + ClsApplication.WizardConfig.numSiren.ToString();
    }

    /// <summary>UsbPod connected callback</summary>
    private void UsbPod_UsbPodConnected(object? sender, System.EventArgs e) {

    }

    /// <summary>UsbPod disconnected callback</summary>
    private void UsbPod_UsbPodDisconnected(object? sender, System.EventArgs e) {

    }

    /// <summary>Back button click event</summary>
    private void BtPrev_Click(object sender, RoutedEventArgs e) {
      // The fast-sync handlers are detached before the page leaves, so a later pod event does not
      // update this page.
      ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
      ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
      // Load previous control
      Parent.Children.RemoveAt(Parent.Children.Count - 1);
    }

    /// <summary>Next button click event</summary>
    private void BtNext_Click(object sender, RoutedEventArgs e) {
      ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
      ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
      // Load next control
      CtlWizardTerminali Ctl = new CtlWizardTerminali(ref Parent);
      // This page stays under the new one, and Back on that page removes the top child and shows
      // this one again.
      Parent.Children.Add(Ctl);
    }

    /// <summary>Fast sync button event</summary>
    private void BtFastSync_Click(object sender, RoutedEventArgs e) {
      // Check for enabled siren
      if (SirenNum >= ClsApplication.WizardConfig.numSiren) {
        // Example: with 1 siren paired and numSiren at 1, Yes changes the label to "1/2" and the
        // sync goes on, while No returns without starting.
        if (MessageBox.Show("Non ci sono altre sirene da sincronizzare, vuoi aggiungerne una nuova?", "", MessageBoxButton.YesNo)
            == MessageBoxResult.Yes) {
          ClsApplication.WizardConfig.numSiren++;
          LbDetectorNum.Content = SirenNum.ToString() + "/" + ClsApplication.WizardConfig.numSiren.ToString();
        } else {
          return;
        }
      }

      // Detaching first leaves one subscription per handler even after Loaded attached them, so
      // each result is handled once.
      ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
      ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
      ClsApplication.Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
      ClsApplication.Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;
      ClsApplication.ShowProgress("FastSync", "Auto apprendimento dispositivo Wlink in corso...");
      ClsApplication.Centrale.usbPod.numTxStream = 0;
      // The radio ID saved earlier in WizardConfig is narrowed to ushort. The call only starts the
      // sync, and the outcome arrives through the FastSync events.
      ClsApplication.Centrale.usbPod.FastSync((ushort)ClsApplication.WizardConfig.radioId, EnumFastSyncType.FAST_SYNC_SIREN, false);
    }

    /// <summary>UsbPod error</summary>
    private void UsbPod_FastSyncError(object? sender, EventArgs e) {
      // Without a sender there is no error code, so a generic message is shown instead of the
      // detailed one.
      if (sender == null) {
        Application.Current.Dispatcher.Invoke(() => {
          ClsApplication.HideProgress();
          ClsApplication.ShowMessage("Errore UsbPod", false);
        });
        return;
      }

      UsbPodCmdData data = (UsbPodCmdData)sender;

      // This runs on the dispatcher thread because it touches the progress window and message box,
      // whichever thread raised the event.
      Application.Current.Dispatcher.Invoke(() => {
        EnumUsbPodError error = (EnumUsbPodError)data.Error;

        ClsApplication.HideProgress();
        ClsApplication.ShowMessage("Errore FastSync: " + error.ToString(), true);
      });
    }

    /// <summary>UsbPod FastSync Completed callback</summary>
    private void UsbPod_FastSyncCompleted(object? sender, System.EventArgs e) {
      if (sender == null)
      {
        return;
      }

      // The sender carries the paired device's address and type.
      UsbPodCmdData data = (UsbPodCmdData)sender;

      // Index libero periferiche
      int index = ClsApplication.GetIndexWlinkSirenLibero();
      if (index > -1)
      {
        ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[index] = data.IdPeriferica;
        ClsApplication.Centrale.prog.PrgWlinkSireneTipo[index] = data.TipoPeriferica;
        SirenNum++;
      }


      Application.Current.Dispatcher.Invoke(() => {
        ClsApplication.HideProgress();

        // Imposta descrizione periferica
        if (index < 0) return; // nessuno slot libero
        FormsUtils.FrmInputString form = new FormsUtils.FrmInputString(ClsApplication.GetWlinkSirenName(index));
        form.ShowDialog();


        if (form.DialogResult == true) {
          string text = form.Value;
          // The description is fitted to 24 characters before it is saved.
          text = ClsApplication.AdjustStringLength(text, 24, true);
          ClsApplication.SetWlinkSirenName(index, text);
        }

        // Aggiorna titolo
        LbDetectorNum.Content = SirenNum.ToString() + "/" + ClsApplication.WizardConfig.numSiren.ToString();

        // The name is read back from the slot, so the message shows the stored text whether or not
        // the dialog was confirmed.
        string id_wlink = ClsApplication.GetWlinkSirenName(index);
        ClsApplication.ShowMessage("FastSync completato: " + id_wlink, false);
      });
    }
  }
}
