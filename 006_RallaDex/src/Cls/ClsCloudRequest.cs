using System;
using System.Net.Http;
using System.Threading;
// Verifica la connessione fra RallaDex e cloud. Serve per testare la connessione
// con la centrale controllandone lo stato.
//
// STATI:
// 0 - Connessione fallita col Cloud1 e Cloud2.
// 1 - Connessione riuscita col Cloud1.
// 2 - Connessione riuscita col cloud2.

namespace RallaDex.Cls
{
    /// <summary>
    /// Classe per comunicare con il cloud
    /// </summary>
    public class ClsCloudRequest
    {
        // Cloud servers host names
        internal static string CLOUD1_HOSTNAME => ClsCloudSettings.Default.Relay1Host;
        internal static string CLOUD2_HOSTNAME => ClsCloudSettings.Default.Relay2Host;
        // Cloud port
        internal const int CLOUD_PORT = 1007;
        // Cloud connection responses
        internal const int CONNECTION_ACK = 0;
        internal const int CONNECTION_NAK_OUTOFTIME = 1;
        internal const int CONNECTION_NAK_SYSTEM_NOT_FOUND = 2;
        internal const int CONNECTION_NAK_NO_REGISTER = 3;
        internal const int CONNECTION_NAK_SYSTEM_BUSY = 4;
        internal const int CONNECTION_NAK_SYSTEM_SLEEP = 5;
        internal const int CONNECTION_NAK_PASSWORD_ERROR = 6;
        internal enum ConnectionAction { OK = 0, RETRY = 1, STOP = 2 }

        internal string? address;
        /// <summary>
        /// Questa classe viene utilizzata per verificare la connessione con il cloud
        /// </summary>
        /// <param name="c">Struttura contenente le informazioni della centrale da testare</param>
        public void TestCloudConnection(ref ClsZENLELIXCloudManager.structCentrale c)
        {
            // The check runs on a background thread and ConnectionChecked is raised from that
            // thread, so handlers must switch to the UI thread before touching controls. The
            // result is left in centraleSelezionata.ConnectionStatus as 0, 1 or 2, as listed in
            // the header.
            centraleSelezionata = c;
            Thread t = new Thread(CloudConnection);
            t.TrySetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        public event EventHandler? ConnectionChecked;
        public ClsZENLELIXCloudManager.structCentrale centraleSelezionata;

        private void CloudConnection()
        {
            String? id = centraleSelezionata.UID;
            String? psw = centraleSelezionata.CheckPassword;

            // Bytes 0-3 are a fixed header, 4-15 hold the UID parts and 16-41 the password.
            byte[] buffer = new byte[42];

            buffer[0] = 0x52;
            buffer[1] = 0x45;
            buffer[2] = 0x51;
            buffer[3] = 0x3A;

            String[]? parts;
            int i;
            if (id != null)
            {
                // Each dot-separated part must parse as 0-255; a part that does not, a UID with
                // more than 12 parts, a password over 26 characters or none at all ends in the
                // catch below, as status 0.
                parts = id.Split('.');
            }
            else
            {
                centraleSelezionata.ConnectionStatus = 0;
                ConnectionChecked.Invoke(this, EventArgs.Empty);
                return;
            }
            try
            {
                for (i = 0; i < parts.Length; i++)
                {
                    buffer[i + 4] = byte.Parse(parts[i]);
                }
                for (i = 0; i < psw.Length; i++)
                {
                    // The cast keeps only the low 8 bits of each character.
                    buffer[i + 16] = (byte)psw[i];
                }
                centraleSelezionata.ConnectionStatus = CheckCloud(buffer,false,false);
                ConnectionChecked.Invoke(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                socket.Disconnect();
                centraleSelezionata.ConnectionStatus = 0;
                ConnectionChecked.Invoke(this, EventArgs.Empty);
            }
        }
        internal SocketTCP socket = new SocketTCP();
        internal int port = 1000;
        internal byte[] resp = new byte[1];
        internal int lastCloud;
        /// <summary>
        /// Tries cloud 1, then cloud 2. Only a RETRY answer moves on; a failed connect, send or
        /// read returns 0 without trying the other server. The two flags limit the recursion to one
        /// call per cloud.
        /// </summary>
        internal int CheckCloud(byte[] dataToSend, bool checkedCloud1, bool checkedCloud2)
        {
            if (!checkedCloud1)
                address = CLOUD1_HOSTNAME;
            else if (!checkedCloud2)
                address = CLOUD2_HOSTNAME;
            else
                return 0;

            port = CLOUD_PORT;
            socket.setEndPoint(address,port);
            if (socket.Connect())
            {
                if (socket.Send(dataToSend))
                {
                    resp = socket.Read(false);
                    if (resp == null)
                        return 0;
                    // Only the first byte of the reply is read as the status code.
                    switch ((ConnectionAction)CheckResponseCloud(resp[0]))
                    {
                        case ConnectionAction.OK:
                            if (address == CLOUD1_HOSTNAME)
                                return 1;
                            else if (address == CLOUD2_HOSTNAME)
                                return 2;
                            break;
                        case ConnectionAction.RETRY:
                            if (address == CLOUD1_HOSTNAME)
                                checkedCloud1 = true;
                            if (address == CLOUD2_HOSTNAME)
                                checkedCloud2 = true;
                            return CheckCloud(dataToSend,checkedCloud1,checkedCloud2);
                        case ConnectionAction.STOP:
                            return 0;
                    }
                }
                else
                    return 0;
            }
            return 0;
        }
        /// <summary>
        /// Codes 1 and 2 ask for the other cloud; codes 3 to 6 and any unknown code end the check
        /// with status 0.
        /// </summary>
        internal ConnectionAction CheckResponseCloud(byte resp)
        {
            switch (resp)
            {
                case CONNECTION_ACK: // OK
                    return ConnectionAction.OK;
                case CONNECTION_NAK_OUTOFTIME: // RETRY WITH OTHER CLOUD
                    return ConnectionAction.RETRY;
                case CONNECTION_NAK_SYSTEM_NOT_FOUND: // RETRY WITH OTHER CLOUD
                    return  ConnectionAction.RETRY;
                case CONNECTION_NAK_NO_REGISTER: // STOP
                    return ConnectionAction.STOP;
                case CONNECTION_NAK_SYSTEM_BUSY: // STOP
                    return ConnectionAction.STOP;
                case CONNECTION_NAK_SYSTEM_SLEEP: // STOP
                    return ConnectionAction.STOP;
                case CONNECTION_NAK_PASSWORD_ERROR: // STOP
                    return ConnectionAction.STOP;
                default: // STOP
                    return ConnectionAction.STOP;
            }
        }
    }
}
