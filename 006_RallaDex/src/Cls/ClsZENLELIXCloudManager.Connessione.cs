using System;
using System.Collections.Generic;

namespace RallaDex.Cls
{
    /// <summary>
    /// Verifica di raggiungibilità delle centrali attraverso i relay (solo RallaDex).
    /// </summary>
    public partial class ClsZENLELIXCloudManager
    {
        private ClsCloudRequest cloudRequest;
        private List<structCentrale> centraliInVerifica;
        private int indiceVerifica;

        /// <summary>
        /// Checks, one at a time, each panel of mCentrali still to check (state 3), writes its
        /// state (0, 1, 2) back into the list and raises StatoConnessione with MyArgs for it.
        /// </summary>
        public void AvviaCheckConnessione()
        {
            centraliInVerifica = mCentrali;
            indiceVerifica = -1;
            cloudRequest = null;
            VerificaProssima();
        }

        private void VerificaProssima()
        {
            for (indiceVerifica++; indiceVerifica < centraliInVerifica.Count; indiceVerifica++)
            {
                structCentrale c = centraliInVerifica[indiceVerifica];
                if (c.ConnectionStatus == 3 && !c.CheckDone)
                {
                    cloudRequest = new ClsCloudRequest();
                    cloudRequest.ConnectionChecked += CloudRequest_ConnectionChecked;
                    cloudRequest.TestCloudConnection(ref c);
                    return;
                }
            }
        }

        private void CloudRequest_ConnectionChecked(object sender, EventArgs e)
        {
            // A check begun before the last AvviaCheckConnessione is dropped: that call checks its
            // list anew.
            if (sender != cloudRequest)
                return;
            structCentrale c = ((ClsCloudRequest)sender).centraleSelezionata;
            c.CheckDone = true;
            centraliInVerifica[indiceVerifica] = c;
            StatoConnessione?.Invoke(this, new MyArgs() { Nome = c.Nome, UID = c.UID, Stato = c.ConnectionStatus });
            VerificaProssima();
        }
    }
}
