using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RoboVoice3;
using Xunit;

namespace Tests.RoboVoice3
{
    /// <summary>
    /// RoboVoice3's jobs through its own classes: the bundled Rbv.zenlelix (made by the build) in a
    /// temp folder, a programming file written by iMX.Core, speech through the espeak-ng stand-in.
    /// The program keeps its state in statics, so these run one after the other in one class.
    /// </summary>
    public class RoboVoiceTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "robovoice-" + Guid.NewGuid().ToString("N"));

        public RoboVoiceTests()
        {
            ClsApplication.TempDataFolderPath = Path.Combine(dir, "RobovoiceExport");
            Directory.CreateDirectory(ClsApplication.TempDataFolderPath);
            ClsApplication.DbPath = AppDomain.CurrentDomain.BaseDirectory;
            ClsApplication.pImx = new global::iMX.Core();
            ClsApplication.CopyDbToTemp();
            ClsApplication.InitSql(ClsApplication.TempDataFolderPath);
        }

        public void Dispose()
        {
            ClsApplication.sql?.CloseConnection();
            Directory.Delete(dir, true);
        }

        private static async Task CaricaTutto()
        {
            await ClsApplication.CaricaConfigDatabase();
            await ClsApplication.CaricaCanaliDaDatabase();
            await ClsApplication.CaricaGruppiDaDatabase();
            await ClsApplication.CaricaLineeDaDatabase();
            await ClsApplication.CaricaSireneDaDatabase();
            await ClsApplication.CaricaSireneWlinkDaDatabase();
            await ClsApplication.CaricaUtentiDaDatabase();
            await ClsApplication.CaricaEspansioniDaDatabase();
            await ClsApplication.CaricaSistemaDaDatabase("Italiano");
            await ClsApplication.CaricaVocaboliDaDatabase("Italiano");
        }

        private static void Nome(byte[] buffer, int offset, string nome)
        {
            Encoding.ASCII.GetBytes(nome).CopyTo(buffer, offset);
        }

        private async Task<string> FileProgrammazione()
        {
            global::iMX.Core c = new global::iMX.Core();
            c.head.IdDispositivo = 2;
            Nome(c.prog.PrgLineaNome, 32 * 2, "Porta ingresso");
            Nome(c.prog.PrgCanaleNome, 32 * 5, "Finestra cucina");
            Nome(c.prog.PrgCodiceNome, 16 * 1, "Mario");
            Nome(c.prog.PrgNomiGruppi, 32 * 7, "Garage");
            Nome(c.prog.PrgNomeSistema, 0, "Villa Rossi");
            for (int i = 0; i < 5; i++)
                c.prog.PrgWlinkSirenNames[3, i] = (byte)"Retro"[i];
            string path = Path.Combine(dir, "Villa.imx");
            await File.WriteAllBytesAsync(path, c.WriteProgrammingToFile());
            return path;
        }

        [Fact]
        public async Task AProgrammingFilesNamesFillTheLists()
        {
            await CaricaTutto();
            Assert.Equal(8, ClsTesti.Espansioni.Count);
            await ClsApplication.CaricaProgrammazioneCentrale(await FileProgrammazione());
            Assert.True(await ClsApplication.ParseImxProgrammingToLists());

            Assert.Equal(ClsApplication.pImx.MaxLineeFilari, ClsTesti.Linee.Count);
            Assert.Equal(ClsApplication.pImx.MaxCanali, ClsTesti.Canali.Count);
            Assert.Equal("Porta ingresso", ClsTesti.Linee[2].TestoProg);
            Assert.Equal("L003", ClsTesti.Linee[2].NomeFile);
            Assert.Equal("Finestra cucina", ClsTesti.Canali[5].TestoProg);
            Assert.Equal("Mario", ClsTesti.Utenti[1].TestoProg);
            Assert.Equal("Garage", ClsTesti.Gruppi[7].TestoProg);
            Assert.Equal("Retro", ClsTesti.SireneWlink[3].TestoProg);
            Assert.StartsWith("Villa Rossi", ClsTesti.Sistema[1].TestoProg);
        }

        [Fact]
        public async Task APhraseIsSynthesisedWordByWordIntoACsw()
        {
            ClsVoice.VoiceName = "Italian";
            Assert.Contains("Italian", await ClsVoice.GetElencoVoci());
            byte[] csw = await ClsVoice.GenerateAudioFromStringAsync("allarme linea uno");

            Assert.Equal("CSIWAVE", Encoding.ASCII.GetString(csw, 0, 7));
            Assert.Equal(1, csw[7]);
            Assert.Equal(3, csw[8]);
            int[] lunghezze = Enumerable.Range(0, 30).Select(i => csw[9 + 2 * i] | csw[10 + 2 * i] << 8).ToArray();
            Assert.All(lunghezze.Take(3), l => Assert.InRange(l, 1000, 24000));
            Assert.All(lunghezze.Skip(3), l => Assert.Equal(0, l));
            Assert.Equal(69 + lunghezze.Sum() + 1, csw.Length);
            Assert.DoesNotContain(csw.Skip(69), b => b == 0 || b == 255);
        }

        [Fact]
        public async Task EditsAreSavedAndReadBackFromTheDatabase()
        {
            await CaricaTutto();
            ClsTesti.Linee[0].TestoProg = "Soggiorno";
            ClsTesti.SireneWlink[0].TestoProg = "Giardino";
            ClsTesti.Vocaboli[0].TestoProg = "allarme generale";
            ClsTesti.Espansioni[1].TestoProg = "Piano terra";
            ClsApplication.pImx.head.IdDispositivo = 3;
            await ClsApplication.AggiornaLineeDatabase();
            await ClsApplication.AggiornaSireneWlinkDatabase();
            await ClsApplication.AggiornaVocaboliDatabase("Italiano");
            await ClsApplication.AggiornaEspansioniDatabase();
            // Sistema rows with no text are saved too, as empty text.
            await ClsApplication.AggiornaSistemaDatabase();
            await ClsApplication.SalvaConfigCentrale();

            ClsApplication.pImx.head.IdDispositivo = 0;
            await CaricaTutto();
            Assert.Equal("Soggiorno", ClsTesti.Linee[0].TestoProg);
            Assert.Equal("Giardino", ClsTesti.SireneWlink[0].TestoProg);
            Assert.Equal("allarme generale", ClsTesti.Vocaboli[0].TestoProg);
            Assert.Equal("Piano terra", ClsTesti.Espansioni[1].TestoProg);
            Assert.Equal("", ClsTesti.Sistema[0].TestoProg);
            Assert.Equal(3, ClsApplication.pImx.head.IdDispositivo);
        }

        [Fact]
        public async Task APackageIsWrittenAndReadBackWithItsDatabaseAndAudio()
        {
            await CaricaTutto();
            ClsTesti.Canali[0].TestoProg = "Ingresso";
            await ClsApplication.AggiornaCanaliDatabase();
            byte[] audio = { 1, 2, 3, 4 };
            await File.WriteAllBytesAsync(Path.Combine(ClsApplication.TempDataFolderPath, "C001.csw"), audio);
            while (ClsApplication.sql.State != System.Data.ConnectionState.Closed)
                ClsApplication.sql.CloseConnection();
            string pacchetto = await ClsZipHandler.CompressFolderAsync(ClsApplication.TempDataFolderPath, "New.csiaud");

            string letto = Path.Combine(dir, "Letto");
            await ClsZipHandler.DecompressAsync(pacchetto, letto);
            Assert.Equal(audio, await File.ReadAllBytesAsync(Path.Combine(letto, "C001.csw")));
            ClsApplication.DbPath = letto;
            ClsApplication.InitSql();
            await CaricaTutto();
            Assert.Equal("Ingresso", ClsTesti.Canali[0].TestoProg);
        }
    }
}
