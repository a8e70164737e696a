/*
 * Runs one page of a setup wizard that enters user access codes by hand into free code slots of
 * the panel programming. The page sits on a shared Grid used as a page stack: Next pushes the
 * following page and Prev removes the topmost child. On load and after each stored code,
 * setFreeUserInForm refills the form for the slot GetIndexCodiceLibero reports, and
 * BtFastSync_Click validates the typed code and writes its name, access level, groups and number
 * into that slot.
 */
using ImxGate.Cls;

namespace ImxGate.CtlWizard
{
	/// <summary>
	/// Logica di interazione per CtlWizardCodici.xaml
	/// </summary>
	public partial class CtlWizardCodici : System.Windows.Controls.UserControl
	{
		private System.Windows.Controls.Grid Parent = new System.Windows.Controls.Grid();
		/// <summary>
		/// Codes stored on this page so far; it starts at zero, grows only after a code is written,
		/// and is shown as CodeNum/numCodes.
		/// </summary>
		private int CodeNum;
		public CtlWizardCodici(ref System.Windows.Controls.Grid parent)
		{
			Parent = parent;
			this.InitializeComponent();
		}
		private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			//--------------------------
			// aggiorna numero codice
			//--------------------------
			this.LbDetectorNum.Content = CodeNum.ToString() + "/" + ClsApplication.WizardConfig.numCodes.ToString();
			//--------------------------
			// aggiorna campi maschera
			//--------------------------
			setFreeUserInForm();
			//-------------------------------------------
			// Gestisci funzionalità in fase di wizard
			//-------------------------------------------
			this.BtNext.IsEnabled = true;
		}

		private void BtPrev_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Going back pops the topmost child of the shared grid, which uncovers the previous
			// wizard step.
			Parent.Children.RemoveAt(Parent.Children.Count - 1);
		}

		private void BtNext_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			CtlWizardLineeFilari newAdd = new CtlWizardLineeFilari(ref Parent);
			Parent.Children.Add(newAdd);
		}

		//-------------------------------------------
		// Apprendimento codici via form
		//-------------------------------------------
		private void setFreeUserInForm()
		{
			// A result of -1 means no free slot, so the name box is cleared, yet the access combo
			// and code box are still reset.
			int index = ClsApplication.GetIndexCodiceLibero();
			if (index != -1)
			{
				this.TxtNomeCodice.Text = ClsApplication.GetCodiceName(index); 
			}
			else
			{
				this.TxtNomeCodice.Text = ""; 
			}
			this.ComboAbilitazioniCodice.SelectedIndex = 1; // ciclico
			this.TxtCodice.Text = "";
		}
		//------------------------
		// apprendimento veloce 
		//------------------------
		private void BtFastSync_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (CodeNum >= ClsApplication.WizardConfig.numCodes)
			{
				if (System.Windows.MessageBox.Show("Non ci sono altri codici da inserire, vuoi aggiungerne uno nuovo?", "", System.Windows.MessageBoxButton.YesNo
					) == System.Windows.MessageBoxResult.Yes)
				{
					ClsApplication.WizardConfig.numCodes += 1; 
					this.LbDetectorNum.Content = CodeNum.ToString() + "/" + ClsApplication.WizardConfig.numCodes.ToString();
				}
				else
				{
					return;
				}
			}
			//--------------------------
			// Sincronizza rivelatore
			//--------------------------
			int index = ClsApplication.GetIndexCodiceLibero();
			if (index != -1)
			{
				string nameCode = ClsApplication.AdjustStringLength(this.TxtNomeCodice.Text, 16, true);
				// Starts at 3 so a selection outside 0 to 2, such as -1 when nothing is selected,
				// is stored as the Attivo level.
				uint abilitazione = 3;
				if (this.ComboAbilitazioniCodice.SelectedIndex == 0)
				{
					abilitazione = (3); // Attivo
				}
				if (this.ComboAbilitazioniCodice.SelectedIndex == 1)
				{
					abilitazione = 187; // Ciclico
				}
				if (this.ComboAbilitazioniCodice.SelectedIndex == 2)
				{
					abilitazione = 12287; // Chimera
				}
				//------------------------
				// Imposta nome codice
				//------------------------
				if (this.TxtCodice.Text.Length < 4)
				{
					ClsApplication.ShowMessage("Codice non valido", true);
					return;
				}
				if (!ClsApplication.CheckValueLimits(this.TxtCodice.Text, 0, 99999999))
				{
					ClsApplication.ShowMessage("Codice non valido", true);
					return;
				}
				uint codiceSorgente = ClsApplication.GetCodiceFromString(this.TxtCodice.Text);
				if (ClsApplication.CodicePresente(codiceSorgente))
				{
					ClsApplication.ShowMessage("Codice già utilizzato", true);
					return;
				}
				//------------------------
				// Imposta nome Codice
				//------------------------
				ClsApplication.SetCodiceName(index, nameCode);
				//----------------------
				// Imposta il Codice
				//----------------------
				ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[index] = abilitazione;
				ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[index] =7; // gruppo 1-2-3
				ClsApplication.Centrale.prog.PrgCodiceNumero[index] = codiceSorgente;
				// Clears bit 31 after the level is set; 187 or 12287 have that bit clear and pass
				// unchanged.
				ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[index] &= (uint)(0x7FFFFFFF); // reset flag RISERVATO
				//----------------------
				// Aggiorna maschera
				//----------------------
				CodeNum++;
				this.LbDetectorNum.Content = CodeNum.ToString() + "/" + ClsApplication.WizardConfig.numCodes.ToString();
				string nameDetector = ClsApplication.GetCodiceName(index);
				ClsApplication.ShowMessage("Utente inserito: " + nameDetector, false);
				setFreeUserInForm(); // imposta i dati del prossiom codice
			}
		}
	}
}
