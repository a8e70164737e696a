/*
 * Drives ClsZENLELIXCloudManager and ClsCloudRequest against a local CloudServer and two
 * RelayServer instances. The constructor points the shared ClsCloudSettings.Default at them and
 * seeds users, panels and relay registrations. Each test logs in first, then runs the manager's
 * jobs: listing panels, checking them through the relays, registering and deleting. The manager
 * reports every job through an event, so each call is preceded by an Evento subscription. A job
 * that never answers then fails the test after a timeout instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CloudStub;
using RallaDex.Cls;
using Xunit;

namespace Tests.RallaDex
{
    /// <summary>
    /// The cloud jobs of RallaDex through ClsZENLELIXCloudManager and ClsCloudRequest, against the
    /// cloud stand-in on 127.0.0.1 and two relay stand-ins on 127.0.0.2 and 127.0.0.3.
    /// </summary>
    public class CloudTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own servers and
        /// manager and sees only the data seeded below.
        /// </summary>
        private readonly CloudServer cloud = new CloudServer("<API_PASSWORD>");
        private readonly RelayServer relay1 = new RelayServer(IPAddress.Parse("127.0.0.2"));
        private readonly RelayServer relay2 = new RelayServer(IPAddress.Parse("127.0.0.3"));
        private readonly ClsZENLELIXCloudManager manager = new ClsZENLELIXCloudManager();

        public CloudTests()
        {
            // The settings object is shared between instances, so each test sets it again here;
            // the HTTP-error test changes this URL and puts it back.
            ClsCloudSettings.Default.UrlCloud = cloud.Url + "cloud/";
            ClsCloudSettings.Default.Relay1Host = "127.0.0.2";
            ClsCloudSettings.Default.Relay2Host = "127.0.0.3";
            // User 42 owns panels 1 to 4; panel 9 has no owner and is used for registration, and
            // panel 8 belongs to user 7, so deleting it must be refused.
            cloud.Utenti.Add(new CloudServer.Utente() { Id = 42, Username = "mario", Password = "pw" });
            cloud.Centrali.Add(new CloudServer.Centrale() { Id = 1, IdUtente = 42, Nome = "Casa", UID = "10.0.0.1", CheckPassword = "uno", Type = 3, Online = true, LastConnect = new DateTime(2026, 1, 2, 10, 0, 0) });
            cloud.Centrali.Add(new CloudServer.Centrale() { Id = 2, IdUtente = 42, Nome = "Ufficio", UID = "10.0.0.2", CheckPassword = "due", Type = 3, Online = true });
            cloud.Centrali.Add(new CloudServer.Centrale() { Id = 3, IdUtente = 42, Nome = "Garage", UID = "10.0.0.3", CheckPassword = "tre", Type = 3, Online = true });
            cloud.Centrali.Add(new CloudServer.Centrale() { Id = 4, IdUtente = 42, Nome = "Cantina", UID = "10.0.0.4", CheckPassword = "quattro", Type = 5 });
            cloud.Centrali.Add(new CloudServer.Centrale() { Id = 9, Nome = "", UID = "10.0.0.9", CheckPassword = "nove" });
            cloud.Centrali.Add(new CloudServer.Centrale() { Id = 8, IdUtente = 7, Nome = "Altrui", UID = "10.0.0.8" });
            // Casa waits on the first relay with its right password, Ufficio only on the second,
            // and Garage on the first with a password the cloud does not hold.
            relay1.Connessi.Add(new RelayServer.Pannello() { UID = "10.0.0.1", CheckPassword = "uno", Stato = 0 });
            relay2.Connessi.Add(new RelayServer.Pannello() { UID = "10.0.0.2", CheckPassword = "due", Stato = 0 });
            relay1.Connessi.Add(new RelayServer.Pannello() { UID = "10.0.0.3", CheckPassword = "sbagliata", Stato = 0 });
        }

        /// <summary>
        /// Each test builds its own servers, so each instance disposes of the three it made.
        /// </summary>
        public void Dispose()
        {
            cloud.Dispose();
            relay1.Dispose();
            relay2.Dispose();
        }

        /// <summary>
        /// Takes a subscribe callback because an event cannot be passed as a value; the first raise
        /// completes the task, TrySetResult ignores later raises, and WaitAsync throws
        /// TimeoutException after 20 seconds.
        /// </summary>
        private static Task Evento(Action<EventHandler> aggiungi)
        {
            TaskCompletionSource tcs = new TaskCompletionSource();
            aggiungi((s, e) => tcs.TrySetResult());
            return tcs.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        private async Task Login(string user, string pwd)
        {
            // Subscribes to both outcomes before calling LoginToCloud, so an answer that comes
            // back quickly is not missed; WhenAny finishes on whichever event fires first.
            Task fatto = Task.WhenAny(Evento(h => manager.LoginResult += h), Evento(h => manager.LoginError += h));
            manager.LoginToCloud(user, pwd);
            await fatto;
        }

        [Fact]
        public async Task LoginListsThePanelsAndChecksEachThroughTheRelays()
        {
            await Login("mario", "pw");
            // 42 is the Id of the seeded user, so the manager took its UserID from the login
            // reply.
            Assert.Equal(42, manager.UserID);

            Task lista = Evento(h => manager.CentraliResult += h);
            manager.ListaCentrali();
            await lista;
            // Panels 9 and 8 are missing because user 42 does not own them; the others keep the
            // order they were seeded in.
            Assert.Equal(new[] { "Casa", "Ufficio", "Garage", "Cantina" }, manager.mCentrali.Select(c => c.Nome));
            // Before any check, the three panels seeded as Online show 3 and Cantina, which is
            // not, shows 0.
            Assert.Equal(new[] { 3, 3, 3, 0 }, manager.mCentrali.Select(c => c.ConnectionStatus));
            Assert.Equal(new DateTime(2026, 1, 2, 11, 0, 0), manager.mCentrali[0].LastConnect);
            Assert.Equal(5u, manager.mCentrali[3].Type);

            List<ClsZENLELIXCloudManager.MyArgs> stati = new List<ClsZENLELIXCloudManager.MyArgs>();
            TaskCompletionSource tre = new TaskCompletionSource();
            // The handler locks the list because the checks may report from different threads;
            // three events are awaited, one for each online panel.
            manager.StatoConnessione += (s, e) => { lock (stati) { stati.Add((ClsZENLELIXCloudManager.MyArgs)e); if (stati.Count == 3) tre.TrySetResult(); } };
            manager.AvviaCheckConnessione();
            await tre.Task.WaitAsync(TimeSpan.FromSeconds(30));

            // Casa answers on relay 1, Ufficio only on relay 2, Garage's password is refused.
            Assert.Equal(new[] { "10.0.0.1:1", "10.0.0.2:2", "10.0.0.3:0" }, stati.Select(a => a.UID + ":" + a.Stato));
            // Status 1 means the first relay answered, 2 the second, and 0 a refused password;
            // Cantina keeps 0 and CheckDone false because it is never checked.
            Assert.Equal(new[] { 1, 2, 0, 0 }, manager.mCentrali.Select(c => c.ConnectionStatus));
            Assert.Equal(new[] { true, true, true, false }, manager.mCentrali.Select(c => c.CheckDone));
        }

        [Fact]
        public async Task ACheckStartedAgainWhileTheFirstRunsChecksEachPanelOnce()
        {
            await Login("mario", "pw");
            Task lista = Evento(h => manager.CentraliResult += h);
            manager.ListaCentrali();
            await lista;

            List<string> stati = new List<string>();
            TaskCompletionSource tre = new TaskCompletionSource();
            manager.StatoConnessione += (s, e) => { lock (stati) { stati.Add(((ClsZENLELIXCloudManager.MyArgs)e).UID); if (stati.Count == 3) tre.TrySetResult(); } };
            // As when the list comes again (Aggiorna, a panel deleted) before the first check ends.
            manager.AvviaCheckConnessione();
            // The second start comes before the first check has finished.
            manager.AvviaCheckConnessione();
            await tre.Task.WaitAsync(TimeSpan.FromSeconds(30));
            // The extra half second gives a duplicate report time to arrive, so the exact
            // three-item list shows that each panel was reported once.
            await Task.Delay(500);
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2", "10.0.0.3" }, stati);
            Assert.Equal(new[] { 1, 2, 0, 0 }, manager.mCentrali.Select(c => c.ConnectionStatus));
        }

        // The check of one panel, as the manager starts it, with a UID part that is no number and
        // with no check password.
        [Fact]
        public async Task APanelThatCannotBeAskedForIsReportedUnreachable()
        {
            // Two cases: a UID with a part that is not a number, and a null check password.
            foreach (string?[] centrale in new[] { new[] { "10.0.x.1", "uno" }, new[] { "10.0.0.1", null } })
            {
                ClsCloudRequest request = new ClsCloudRequest();
                Task fatto = Evento(h => request.ConnectionChecked += h);
                // Starting at 3 shows that the request lowers the status to 0; the result is read
                // from request.centraleSelezionata rather than from c.
                var c = new ClsZENLELIXCloudManager.structCentrale() { UID = centrale[0], CheckPassword = centrale[1], ConnectionStatus = 3 };
                request.TestCloudConnection(ref c);
                await fatto;
                Assert.Equal(0, request.centraleSelezionata.ConnectionStatus);
            }
        }

        [Fact]
        public async Task ARefusedLoginRaisesLoginError()
        {
            bool errore = false;
            // This handler is added before Login runs, so it sees the error event that Login waits
            // for.
            manager.LoginError += (s, e) => errore = true;
            await Login("mario", "sbagliata");
            Assert.True(errore);
            // A refused login leaves UserID at 0.
            Assert.Equal(0, manager.UserID);
            // Another error code (here an empty password) is no user id either.
            errore = false;
            await Login("mario", "");
            Assert.True(errore);
            Assert.Equal(0, manager.UserID);
        }

        [Fact]
        public async Task UidInfoThenAddPanelRegistersItOnceAndDeleteRemovesIt()
        {
            await Login("mario", "pw");
            Task info = Evento(h => manager.StatoUidInfo += h);
            // Panel 9 is seeded with no owner, so the cloud reports it as registrable.
            manager.StatoRegistrazioneUID("10.0.0.9");
            await info;
            Assert.Equal(1, manager.UidInfo.StatoRegistrazione);
            Assert.Equal(9, manager.UidInfo.IdImpianto);
            // The cloud hands back the panel's stored check password together with its id.
            Assert.Equal("nove", manager.UidInfo.CheckPassword);

            // The Id comes from the UID query, so the add refers to the record the cloud already
            // holds.
            var nuova = new ClsZENLELIXCloudManager.structCentrale() { UID = "10.0.0.9", Nome = "Negozio", Type = 3, Id = (uint)manager.UidInfo.IdImpianto };
            Task aggiunta = Evento(h => manager.CentraleAggiunta += h);
            manager.AddCentrale("mario", "pw", nuova);
            await aggiunta;
            Assert.True(manager.CentraleAggiuntaOk);
            Assert.Equal("Negozio", cloud.Centrali.Single(c => c.UID == "10.0.0.9").Nome);

            aggiunta = Evento(h => manager.CentraleAggiunta += h);
            // Adding the same panel again is refused because it now has an owner.
            manager.AddCentrale("mario", "pw", nuova);
            await aggiunta;
            Assert.False(manager.CentraleAggiuntaOk);

            Task cancellata = Evento(h => manager.CentraleCancellata += h);
            manager.CancellaCentrale("10.0.0.9");
            await cancellata;
            Assert.True(manager.CentraleCancellataOk);
            // Deleting clears the owner but keeps the record, which is why Single still finds it.
            Assert.Equal(0, cloud.Centrali.Single(c => c.UID == "10.0.0.9").IdUtente);
            cancellata = Evento(h => manager.CentraleCancellata += h);
            // Panel 8 belongs to user 7, so the logged-in user cannot delete it.
            manager.CancellaCentrale("10.0.0.8");
            await cancellata;
            Assert.False(manager.CentraleCancellataOk);
        }

        [Fact]
        public async Task AnHttpErrorRaisesRequestErrorAndFreesTheManager()
        {
            // No handler answers under this path, so the request fails with an HTTP error.
            ClsCloudSettings.Default.UrlCloud = cloud.Url + "nessuno/";
            Task errore = Evento(h => manager.RequestError += h);
            manager.LoginToCloud("mario", "pw");
            await errore;
            ClsCloudSettings.Default.UrlCloud = cloud.Url + "cloud/";
            // A login after the error succeeds, so the failed request did not leave the manager
            // busy.
            await Login("mario", "pw");
            Assert.Equal(42, manager.UserID);
        }
    }
}
