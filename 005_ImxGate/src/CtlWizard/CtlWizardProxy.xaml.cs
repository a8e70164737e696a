/*
 * Wizard page that learns proxy keys through the USB pod and writes each one into a free
 * access-code slot of the panel programming. A fast-sync click compares the learned count with the
 * configured count, starts a proxy read and returns. The pod then raises a completed or error
 * event, and the completed handler stores the read UID, asks for a name on the UI thread and
 * refreshes the counter. Handlers are attached on load and detached before the page is left
 * through Back or Next, so the pod's shared events stop reaching this page once it is left.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ImxGate.Cls;

using UsbPod;

using static ImxGate.Cls.ClsApplication;
using static UsbPod.ClsUsbPod;

namespace ImxGate.CtlWizard {
  public partial class CtlWizardProxy : UserControl {
    // Variables -----
    /// <summary>Parent control (grid)</summary>
    private Grid Parent = new Grid();
    /// <summary>
    /// Number of proxies stored while this page is shown, displayed against WizardConfig.numProxy
    /// as "learned/expected".
    /// </summary>
    private int ProxyNum = 0;

    // Methods -----
    /// <summary>Constructor</summary>
    /// <param name="parent">Parent control (grid)</param>
    public CtlWizardProxy(ref Grid parent) {
      // This is the grid every wizard page stacks into, so adding or removing its last child moves
      // between pages.
      this.Parent = parent;
      InitializeComponent();
    }

    /// <summary>Control load event</summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e) {
      // Set event
      ClsApplication.Centrale.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
      ClsApplication.Centrale.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;

      ClsApplication.Centrale.usbPod.UsbPodProxyCompleted += UsbPod_UsbPodProxyCompleted;
      ClsApplication.Centrale.usbPod.UsbPodProxyError += UsbPod_UsbPodProxyError;

      // Set title
      LbDetectorNum.Content = ProxyNum.ToString() + "/" + ClsApplication.WizardConfig.numProxy.ToString();
    }

    /// <summary>UsbPod connected callback</summary>
    private void UsbPod_UsbPodConnected(object? sender, System.EventArgs e) {

    }

    /// <summary>UsbPod disconnected callback</summary>
    private void UsbPod_UsbPodDisconnected(object? sender, System.EventArgs e) {

    }

    /// <summary>Back button click event</summary>
    private void BtPrev_Click(object sender, RoutedEventArgs e) {
      // Remove event
      ClsApplication.Centrale.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
      ClsApplication.Centrale.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
      ClsApplication.Centrale.usbPod.UsbPodProxyError -= UsbPod_UsbPodProxyError;
      ClsApplication.Centrale.usbPod.UsbPodProxyCompleted -= UsbPod_UsbPodProxyCompleted;

      // Load previous control
      Parent.Children.RemoveAt(Parent.Children.Count - 1);
    }

    /// <summary>Next button click event</summary>
    private void BtNext_Click(object sender, RoutedEventArgs e) {
      // Remove event
      ClsApplication.Centrale.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
      ClsApplication.Centrale.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
      ClsApplication.Centrale.usbPod.UsbPodProxyError -= UsbPod_UsbPodProxyError;
      ClsApplication.Centrale.usbPod.UsbPodProxyCompleted -= UsbPod_UsbPodProxyCompleted;

      // Load next control
      CtlWizardWifi Ctl = new CtlWizardWifi(ref Parent);
      // The new page goes on top of this one, and this page stays in the grid; removing the top
      // child shows it again.
      Parent.Children.Add(Ctl);
    }

    /// <summary>Fast sync button event</summary>
    private void BtFastSync_Click(object sender, RoutedEventArgs e) {
      // Check for enabled detector
      if (ProxyNum >= ClsApplication.WizardConfig.numProxy) {
        // Example: with 2 proxies learned and numProxy at 2, the prompt appears; Yes raises
        // numProxy to 3 and the label reads "2/3", while No leaves without reading.
        if (MessageBox.Show("Non ci sono altre chivi proxy da sincronizzare, vuoi aggiungerne una nuova?", "", MessageBoxButton.YesNo)
            == MessageBoxResult.Yes) {
          ClsApplication.WizardConfig.numProxy++;
          LbDetectorNum.Content = ProxyNum.ToString() + "/" + ClsApplication.WizardConfig.numProxy.ToString();
        } else {
          return;
        }
      }

      // Leggi proxy
      ClsApplication.ShowProgress("FastSync", "Lettura proxy in corso...");
      // Removing each handler before adding it keeps exactly one subscription, even though Loaded
      // already attached them, so one read never runs a handler twice.
      ClsApplication.Centrale.usbPod.UsbPodProxyCompleted -= UsbPod_UsbPodProxyCompleted;
      ClsApplication.Centrale.usbPod.UsbPodProxyCompleted += UsbPod_UsbPodProxyCompleted;
      ClsApplication.Centrale.usbPod.UsbPodProxyError -= UsbPod_UsbPodProxyError;
      ClsApplication.Centrale.usbPod.UsbPodProxyError += UsbPod_UsbPodProxyError;
      // The call returns before the read finishes, and the result arrives later through
      // UsbPodProxyCompleted or UsbPodProxyError.
      ClsApplication.Centrale.usbPod.LetturaProxy();
    }

    /// <summary>UsbPod error</summary>
    private void UsbPod_UsbPodProxyError(object? sender, EventArgs e) {
      // A null sender carries no error code, so only a generic message is shown.
      if (sender == null) {
        Application.Current.Dispatcher.Invoke(() => {
          ClsApplication.HideProgress();
          ClsApplication.ShowMessage("Errore UsbPod", false);
        });
        return;
      }

      UsbPodCmdData data = (UsbPodCmdData)sender;

      // The progress window and message box are UI elements, so this work runs on the dispatcher
      // thread whichever thread raised the event.
      Application.Current.Dispatcher.Invoke(() => {
        EnumUsbPodError error = (EnumUsbPodError)data.Error;

        ClsApplication.HideProgress();
        ClsApplication.ShowMessage("Errore lettura proxy, riprovare \n(" + error.ToString() + ")", true);
      });
    }

    /// <summary>UsbPod Proxy Completed callback</summary>
    private void UsbPod_UsbPodProxyCompleted(object? sender, System.EventArgs e) {
      if (sender == null) {
        return;
      }

      // The UID is taken from the pod's stored data, not from the event sender.
      uint uidProxy = ClsApplication.Centrale.usbPod.UsbPodData.ProxyRead;

      // Index libero chiavi proxy
      int index = ClsApplication.GetIndexCodiceLibero();
      // GetIndexCodiceLibero gives -1 when no slot is free; then nothing is stored and ProxyNum
      // stays unchanged.
      if (index > -1) {
        ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[index] = (uint)0xbb; // Tag proxy
        ClsApplication.Centrale.prog.PrgCodiceNumero[index] = uidProxy;
        // Traced: 0xbb masked with 0x00ffffff stays 0xbb, and setting the top bit gives 0x800000BB
        // as the stored access level.
        ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[index] &= 0x00ffffffu;
        ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[index] |= 0x80000000u;
        ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[index] = 3;
        ProxyNum++;
      }


      Application.Current.Dispatcher.Invoke(() => {
        ClsApplication.HideProgress();

        // Imposta nome proxy
        if (index < 0) return; // nessuno slot libero
        // The dialog opens with the slot's current name, and cancelling keeps that name.
        FormsUtils.FrmInputString form = new FormsUtils.FrmInputString(ClsApplication.GetCodiceName(index));
        form.ShowDialog();


        if (form.DialogResult == true) {
          string text = form.Value;
          // The name is fitted to 16 characters before it is saved.
          text = ClsApplication.AdjustStringLength(text, 16, true);
          ClsApplication.SetCodiceName(index, text);
        }

        // Aggiorna titolo
        LbDetectorNum.Content = ProxyNum.ToString() + "/" + ClsApplication.WizardConfig.numProxy.ToString();

        string name = ClsApplication.GetCodiceName(index);
        ClsApplication.ShowMessage("FastSync completato: " + name, false);
      });
    }
  }
}
