using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CloudStub;
using RallaDex.Cls;
using Xunit;

namespace Tests.RallaDex
{
    public class UpgradeTests : IDisposable
    {
        private readonly CloudServer cloud = new CloudServer("<API_PASSWORD>");
        private readonly string dir = Path.Combine(Path.GetTempPath(), "upgrade-" + Guid.NewGuid().ToString("N"));
        private readonly ClsUpgradeManager manager = new ClsUpgradeManager();

        public UpgradeTests()
        {
            Directory.CreateDirectory(dir);
            // An installed program with file version 1.0.0.0.
            File.Copy(typeof(CloudServer).Assembly.Location, Path.Combine(dir, "Programma.dll"));
            manager.CartellaInstallazione = dir;
            manager.CartellaDownload = Path.Combine(dir, "download");
            // Settings.Default is shared by the whole process, so every manager then uses this
            // server's URL.
            global::RallaDex.Properties.Settings.Default.UrlAggiornamenti = cloud.Url + "update/";
        }

        public void Dispose()
        {
            cloud.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Stands for the window's thread: what it is handed runs with it as the current context.
        /// </summary>
        private sealed class ThreadFinestra : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                // Each posted callback runs on a pool thread with this context installed, so a
                // handler can compare SynchronizationContext.Current with it.
                ThreadPool.QueueUserWorkItem(_ => { SetSynchronizationContext(this); d(state); });
            }
        }

        /// <summary>
        /// The version info is asked for on the window's thread and must come back on it, since
        /// MainWindow opens FrmAggiornamenti from UpgradeInfoObtained.
        /// </summary>
        private async Task LeggiVersioni()
        {
            TaskCompletionSource tcs = new TaskCompletionSource();
            ThreadFinestra finestra = new ThreadFinestra();
            manager.UpgradeInfoObtained += (s, e) => { if (SynchronizationContext.Current == finestra) tcs.TrySetResult(); else tcs.TrySetException(new Exception("UpgradeInfoObtained off the window's thread")); };
            manager.UpgradeInfoError += (s, e) => tcs.TrySetException(new Exception("UpgradeInfoError"));
            SynchronizationContext prima = SynchronizationContext.Current;
            // The context is installed only around GetVersionInfo, where the manager can pick it
            // up, and is then restored so the test's own thread is unchanged.
            SynchronizationContext.SetSynchronizationContext(finestra);
            manager.GetVersionInfo();
            SynchronizationContext.SetSynchronizationContext(prima);
            // The 20-second limit makes a missing event fail the test rather than hang it.
            await tcs.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        [Fact]
        public async Task ANewerVersionIsDownloadedAndReplacesTheInstalledFile()
        {
            // Seed 1 makes the 200000 bytes the same on every run.
            byte[] nuovo = new byte[200000];
            new Random(1).NextBytes(nuovo);
            cloud.Aggiornamento.Add(new CloudServer.FileAggiornamento() { Nome = "Programma.dll", Versione = "1.2.0.0", Dati = nuovo });
            await LeggiVersioni();
            Assert.True(manager.NewVersionAvailable());

            TaskCompletionSource fatto = new TaskCompletionSource();
            double percentuale = 0;
            // Only the last reported percentage is kept, and it must reach 100.
            manager.DownloadProgress += (s, e) => percentuale = manager.DownloadingPercentage;
            manager.UpgradeDownloaded += (s, e) => fatto.TrySetResult();
            manager.DownloadUpgrade();
            await fatto.Task.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal(100, percentuale);
            Assert.Equal("Programma.dll", manager.DownloadingFileName);

            manager.ReplaceDownloadedBinaries();
            Assert.Equal(nuovo, File.ReadAllBytes(Path.Combine(dir, "Programma.dll")));
            // The replaced file is kept beside the new one with .old appended.
            Assert.True(File.Exists(Path.Combine(dir, "Programma.dll.old")));
        }

        [Fact]
        public async Task TheSameVersionIsNoUpdate()
        {
            // The same version as the installed file means no update.
            cloud.Aggiornamento.Add(new CloudServer.FileAggiornamento() { Nome = "Programma.dll", Versione = "1.0.0.0", Dati = new byte[1] });
            await LeggiVersioni();
            Assert.False(manager.NewVersionAvailable());
        }
    }
}
