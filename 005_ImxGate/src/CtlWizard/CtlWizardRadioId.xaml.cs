using System;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using ImxGate.Cls;
using UsbPod;

namespace ImxGate.CtlWizard {
  public partial class CtlWizardRadioId : UserControl {
    // Variables -----
    private Grid Parent = new Grid();

    // Wlink letters and preset radioId values
    private string[] WlinkLetter = new string[]{
      "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };
    /// <summary>
    /// This runs parallel to WlinkLetter. Item i shows letter i plus code i, and the selected combo
    /// index maps back into this array. Both arrays must keep the same length and order.
    /// </summary>
    private ushort[] WlinkCodes = new ushort[] {
        6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332,
        37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };

    // Methods -----
    /// <summary>Constructor</summary>
    /// <param name="parent">Parent control (grid)</param>
    public CtlWizardRadioId(ref Grid parent) {
      this.Parent = parent;
      InitializeComponent();
    }

    /// <summary>Control load event</summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e) {
      // Set event
      ClsApplication.Centrale.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
      ClsApplication.Centrale.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
      SetComboBox();
    }

    /// <summary>UsbPod check timer</summary>
    private void TmrCheckPod_Elapsed(object? sender, ElapsedEventArgs e) {

    }

    /// <summary>UsbPod connected callback</summary>
    private void UsbPod_UsbPodConnected(object? sender, System.EventArgs e) {

    }

    /// <summary>UsbPod disconnected callback</summary>
    private void UsbPod_UsbPodDisconnected(object? sender, System.EventArgs e) {

    }

    /// <summary>Configure combo box items</summary>
    private void SetComboBox() {
      comboBox.Items.Clear();

      // Aggiungi elementi
      for (int i = 0; i < WlinkCodes.Length; i++) {
        var comboBoxItem = new ComboBoxItem();
        comboBoxItem.Content = new Label { Content = WlinkLetter[i] + System.Convert.ToString(WlinkCodes[i]) };
        comboBox.Items.Add(comboBoxItem);
      }

      int index = -1;
      for (int i = 0; i < WlinkCodes.Length; i++) {
        // The panel's current site code is looked up among the presets. A match selects that item.
        if (WlinkCodes[i] == ClsApplication.Centrale.prog.PrgWlinkSiteCode) {
          index = i;
          break;
        }
      }

      // Se non trovato, mostra il valore come testo
      if (index != -1) {
        comboBox.SelectedIndex = index;
      } else {
        comboBox.SelectedIndex = -1;
        // A site code that is not a preset is shown as text. With nothing selected, BtNext then
        // takes the typed-value path.
        comboBox.Text = System.Convert.ToString(ClsApplication.Centrale.prog.PrgWlinkSiteCode);
      }
    }

    /// <summary>Back button click event</summary>
    private void BtPrev_Click(object sender, RoutedEventArgs e) {
      // Load previous control
      Parent.Children.RemoveAt(Parent.Children.Count - 1);
    }

    /// <summary>Next button click event</summary>
    private void BtNext_Click(object sender, RoutedEventArgs e) {
      // This default is replaced on both paths that reach the save.
      ushort value = 6795;

      // An index of -1 means the value was typed. It must lie in [1000, 65535] before it is
      // stored.
      if (comboBox.SelectedIndex == -1) {
        if (ClsApplication.CheckValueLimits(comboBox.Text, 1000, 65535)) {
          // The checked range fits in a ushort, so the conversion cannot overflow.
          value = Convert.ToUInt16(comboBox.Text);
        } else {
          ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]", false);
          return;
        }
      } else {
        value = WlinkCodes[comboBox.SelectedIndex];
      }

      // Salva radio ID (the page loads it from the panel's site code, and the devices paired
      // next use it, so the programming takes it too)
      ClsApplication.WizardConfig.radioId = value;
      ClsApplication.Centrale.prog.PrgWlinkSiteCode = value;

      // Load next control
      CtlWizardDetectors Ctl = new CtlWizardDetectors(ref Parent);
      // The next page is stacked on top. Its Back button removes the last child, which returns to
      // this page.
      Parent.Children.Add(Ctl);
    }
  }
}
