/*
 * Runs RoboVoice3's jobs in the same order the program runs them: opening the bundled database,
 * loading and saving every list, reading a programming file, speaking phrases into CSW audio, and
 * packing or unpacking a .csiaud package. ClsApplication holds static state, so the constructor
 * resets its paths and its Core for each test. ApriModello copies the database to a temporary
 * folder and loads it, Carica loads every list, and Salva writes them back and closes the
 * connection. NewFolder records each folder it makes so that Dispose can delete it with everything
 * written beside it. The CSW checks read a 69-byte header of 30 word lengths, followed by the
 * samples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using iMX;
using RoboVoice3;
using Xunit;

namespace Tests.RoboVoice3
{
    /// <summary>
    /// RoboVoice3's jobs through its own classes, in the order MainWindow runs them, on a copy of
    /// the Rbv.zenlelix the build makes from 007_RoboVoice3/data/Rbv.sql; the speech through the
    /// espeak-ng stand-in. ClsApplication is static, so the tests run one at a time.
    /// </summary>
    public class RoboVoiceTests : IDisposable
    {
        /// <summary>
        /// Holds the parent of each folder NewFolder creates, so the package written beside that
        /// folder is removed as well.
        /// </summary>
        private readonly List<string> cartelle = new List<string>();

        public RoboVoiceTests()
        {
            // The database ships in the test output folder; ApriModello copies it from here so
            // tests never change the original.
            ClsApplication.DbPath = AppDomain.CurrentDomain.BaseDirectory;
            ClsApplication.TempDataFolderPath = NewFolder();
            ClsApplication.pImx = new Core();
            // The speech tests rely on this voice being set before GenerateAudioFromStringAsync
            // runs.
            ClsVoice.VoiceName = "Italian";
        }

        private string NewFolder()
        {
            // As in the program, the package is written beside this folder.
            string path = Path.Combine(Path.GetTempPath(), "rbv-" + Guid.NewGuid().ToString("N"), "RobovoiceExport");
            // The parent folder, not the folder itself, is recorded for deletion, so the packages
            // written next to it go too.
            Directory.CreateDirectory(path);
            cartelle.Add(Path.GetDirectoryName(path));
            return path;
        }

        public void Dispose()
        {
            foreach (string cartella in cartelle)
                Directory.Delete(cartella, true);
        }

        /// <summary>MainWindow.InitRobovoiceValues.</summary>
        private static async Task Carica()
        {
            // Only this load's result goes unchecked; every other loader must return true.
            await ClsApplication.CaricaConfigDatabase();
            Assert.True(await ClsApplication.CaricaCanaliDaDatabase());
            Assert.True(await ClsApplication.CaricaGruppiDaDatabase());
            Assert.True(await ClsApplication.CaricaLineeDaDatabase());
            Assert.True(await ClsApplication.CaricaSireneDaDatabase());
            Assert.True(await ClsApplication.CaricaSireneWlinkDaDatabase());
            Assert.True(await ClsApplication.CaricaUtentiDaDatabase());
            Assert.True(await ClsApplication.CaricaEspansioniDaDatabase());
            // The language name selects which rows the system and vocabulary lists are read from.
            Assert.True(await ClsApplication.CaricaSistemaDaDatabase("Italiano"));
            Assert.True(await ClsApplication.CaricaVocaboliDaDatabase("Italiano"));
        }

        /// <summary>MainWindow's start with a programming file or none: the bundled database, copied.</summary>
        private static async Task ApriModello()
        {
            // The copy comes before InitSql so the connection opens the temporary copy.
            ClsApplication.CopyDbToTemp();
            ClsApplication.InitSql(ClsApplication.TempDataFolderPath);
            await Carica();
        }

        /// <summary>The writes of MainWindow.BtSaveArchive_Click, then the close before packing.</summary>
        private static async Task Salva()
        {
            // These are the save button's writes, in the order it makes them.
            await ClsApplication.AggiornaCanaliDatabase();
            await ClsApplication.AggiornaLineeDatabase();
            await ClsApplication.AggiornaGruppiDatabase();
            await ClsApplication.AggiornaUtentiDatabase();
            await ClsApplication.AggiornaSireneDatabase();
            await ClsApplication.AggiornaSireneWlinkDatabase();
            await ClsApplication.AggiornaEspansioniDatabase();
            await ClsApplication.AggiornaVocaboliDatabase("Italiano");
            await ClsApplication.AggiornaSistemaDatabase();
            await ClsApplication.SalvaConfigCentrale();
            // Calls CloseConnection until the state reads Closed, so the database file is closed
            // before the folder is zipped or deleted.
            while (ClsApplication.sql.State != System.Data.ConnectionState.Closed)
                ClsApplication.sql.CloseConnection();
        }

        // A name is NUL-padded to its slot, as the programs write it (a free code's slot already
        // holds "Utente n").
        private static void Nome(byte[] buffer, int slot, int size, string name)
        {
            // Pads to the full slot size before copying, so any text already in the slot is
            // overwritten; with slot 3 and size 32 the bytes land at offsets 96 to 127.
            Encoding.ASCII.GetBytes(name.PadRight(size, '\0')).CopyTo(buffer, slot * size);
        }

        private static void Nome(byte[,] buffer, int row, string name)
        {
            // Writes only the name's bytes from column 0 and leaves the rest of the row as it was.
            byte[] b = Encoding.ASCII.GetBytes(name);
            for (int i = 0; i < b.Length; i++)
                buffer[row, i] = b[i];
        }

        [Fact]
        public async Task ProgrammingFileNamesFillTheListsOfItsModel()
        {
            Core panel = new Core();
            // The device id selects the panel model, and the model sets the list sizes checked
            // below.
            panel.head.IdDispositivo = 2;
            Nome(panel.prog.PrgLineaNome, 3, 32, "Cucina");
            Nome(panel.prog.PrgCanaleNome, 79, 32, "Garage");
            Nome(panel.prog.PrgCodiceNome, 1, 16, "Mario");
            Nome(panel.prog.PrgNomiGruppi, 7, 32, "Notte");
            Nome(panel.prog.PrgRsSirenNames, 0, "Sirena scale");
            Nome(panel.prog.PrgWlinkSirenNames, 15, "Sirena giardino");
            Nome(panel.prog.PrgIplusNames, 2, "Cantina");
            Nome(panel.prog.PrgNomeSistema, 0, 48, "Villa");
            string file = Path.Combine(ClsApplication.TempDataFolderPath, "Casa.imx");
            // The file is written into the temporary folder, so Dispose removes it.
            File.WriteAllBytes(file, panel.WriteProgrammingToFile());

            await ApriModello();
            await ClsApplication.CaricaProgrammazioneCentrale(file);
            // Loading the file alone is not enough: the parse copies its names into the ClsTesti
            // lists.
            Assert.True(await ClsApplication.ParseImxProgrammingToLists());

            Assert.Equal("Cucina", ClsTesti.Linee[3].TestoProg);
            Assert.Equal("Garage", ClsTesti.Canali[79].TestoProg);
            Assert.Equal("Mario", ClsTesti.Utenti[1].TestoProg);
            Assert.Equal("Notte", ClsTesti.Gruppi[7].TestoProg);
            Assert.Equal("Sirena scale", ClsTesti.Sirene[0].TestoProg);
            Assert.Equal("Sirena giardino", ClsTesti.SireneWlink[15].TestoProg);
            Assert.Equal("Cantina", ClsTesti.Espansioni[2].TestoProg);
            // The system name in slot 0 of PrgNomeSistema shows up at index 1 of Sistema, with its
            // padding NULs still attached.
            Assert.Equal("Villa", ClsTesti.Sistema[1].TestoProg.TrimEnd('\0'));
            // File names count from one and use two digits, so index 3 is LIN04 and index 0 is
            // LIN01.
            Assert.Equal("LIN04", ClsTesti.Linee[3].NomeFile);
            Assert.Equal(new[] { 16, 80, 32, 8, 8, 16, 8 }, new[] { ClsTesti.Linee.Count, ClsTesti.Canali.Count, ClsTesti.Utenti.Count, ClsTesti.Gruppi.Count, ClsTesti.Sirene.Count, ClsTesti.SireneWlink.Count, ClsTesti.Espansioni.Count });

            // A Lite panel has 4 wired lines and no RS-485 bus: the lists shrink to its model.
            panel.head.IdDispositivo = 35;
            File.WriteAllBytes(file, panel.WriteProgrammingToFile());
            // The lists are reloaded from the database before the second parse, so their sizes
            // come from the new model and not from the earlier run.
            await Carica();
            await ClsApplication.CaricaProgrammazioneCentrale(file);
            Assert.True(await ClsApplication.ParseImxProgrammingToLists());
            // With device id 35 the lists hold 4 lines, 80 channels, no RS-485 sirens, 16 Wlink
            // sirens and no expansions.
            Assert.Equal(new[] { 4, 80, 0, 16, 0 }, new[] { ClsTesti.Linee.Count, ClsTesti.Canali.Count, ClsTesti.Sirene.Count, ClsTesti.SireneWlink.Count, ClsTesti.Espansioni.Count });
            Assert.Equal("Cucina", ClsTesti.Linee[3].TestoProg);
        }

        [Fact]
        public async Task PhraseIsSpokenWordByWordIntoACswFile()
        {
            // Two words, so two of the thirty length slots are in use.
            byte[] csw = await ClsVoice.GenerateAudioFromStringAsync("Linea cucina");

            Assert.Equal("CSIWAVE", Encoding.ASCII.GetString(csw, 0, 7));
            Assert.Equal(1, csw[7]);
            Assert.Equal(2, csw[8]);
            // Each length is a little-endian 16-bit value at offset 9 + 2i; for example, bytes
            // 0x40 and 0x06 give 1600.
            int[] len = Enumerable.Range(0, 30).Select(i => csw[9 + 2 * i] | csw[10 + 2 * i] << 8).ToArray();
            // Each word is real speech: more than a tenth of a second at 16 kHz, one byte a sample.
            Assert.All(len.Take(2), l => Assert.InRange(l, 1600, 24000));
            // Length slots without a word stay zero.
            Assert.All(len.Skip(2), l => Assert.Equal(0, l));
            // The file holds the 69-byte header, then both words' samples, then one byte more.
            Assert.Equal(69 + len[0] + len[1] + 1, csw.Length);
            // No sample reaches 0 or 255.
            Assert.DoesNotContain(csw.Skip(69), b => b == 0 || b == 255);
            // Silence (128) is trimmed from each word's ends.
            Assert.NotEqual(128, csw[69]);
            // This byte is the last sample of the second word.
            Assert.NotEqual(128, csw[69 + len[0] + len[1] - 1]);
            // Two spaces in a row do not lose the phrase.
            Assert.NotNull(await ClsVoice.GenerateAudioFromStringAsync("Linea  cucina"));
        }

        [Fact]
        public async Task LongPhraseKeepsThirtyWords()
        {
            // Thirty-two words are asked for, but the count byte stops at 30.
            byte[] csw = await ClsVoice.GenerateAudioFromStringAsync(string.Join(" ", Enumerable.Repeat("no", 32)));

            Assert.Equal(30, csw[8]);
            int total = Enumerable.Range(0, 30).Sum(i => csw[9 + 2 * i] | csw[10 + 2 * i] << 8);
            // The size matches the sum of the 30 lengths, so no samples from the two dropped words
            // were written.
            Assert.Equal(69 + total + 1, csw.Length);
        }

        [Fact]
        public async Task EditsOfEveryListAreSavedAndReadBack()
        {
            await ApriModello();
            ClsTesti.Canali[5].TestoProg = "Porta d'ingresso";
            ClsTesti.Linee[0].TestoProg = "Finestra";
            ClsTesti.Utenti[2].TestoProg = "Anna";
            ClsTesti.Gruppi[1].TestoProg = "Giorno";
            ClsTesti.Sirene[0].TestoProg = "Sirena interna";
            ClsTesti.SireneWlink[3].TestoProg = "Sirena esterna";
            ClsTesti.Espansioni[0].TestoProg = "Soffitta";
            ClsTesti.Vocaboli[0].TestoProg = "allerta";
            ClsTesti.Sistema[0].TestoProg = "Rossi impianti\0\0";
            // Changing the device id tests that the panel type is saved along with the lists.
            ClsApplication.pImx.head.IdDispositivo = 35;
            await Salva();

            // A fresh Core proves that the device id read back came from the database and not from
            // the old object.
            ClsApplication.pImx = new Core();
            await Carica();
            Assert.Equal(35, ClsApplication.pImx.head.IdDispositivo);
            Assert.Equal("Porta d'ingresso", ClsTesti.Canali[5].TestoProg);
            Assert.Equal("Finestra", ClsTesti.Linee[0].TestoProg);
            Assert.Equal("Anna", ClsTesti.Utenti[2].TestoProg);
            Assert.Equal("Giorno", ClsTesti.Gruppi[1].TestoProg);
            Assert.Equal("Sirena interna", ClsTesti.Sirene[0].TestoProg);
            Assert.Equal("Sirena esterna", ClsTesti.SireneWlink[3].TestoProg);
            Assert.Equal("Soffitta", ClsTesti.Espansioni[0].TestoProg);
            Assert.Equal("allerta", ClsTesti.Vocaboli[0].TestoProg);
            Assert.Equal("Rossi impianti", ClsTesti.Sistema[0].TestoProg);
            // Entries that were never edited read back as null, not as empty strings.
            Assert.Null(ClsTesti.Sistema[4].TestoProg);
            Assert.Null(ClsTesti.Linee[1].TestoProg);
        }

        [Fact]
        public async Task PackageIsWrittenAndReadBackWithItsDatabaseAndAudio()
        {
            await ApriModello();
            ClsTesti.Linee[0].TestoProg = "Cancello";
            byte[] audio = await ClsVoice.GenerateAudioFromStringAsync(ClsTesti.Linee[0].TestoProg);
            await File.WriteAllBytesAsync(Path.Combine(ClsApplication.TempDataFolderPath, ClsTesti.Linee[0].NomeFile + ".csw"), audio);
            await Salva();
            // The package is written beside the folder, and the returned path is used to open it.
            string package = await ClsZipHandler.CompressFolderAsync(ClsApplication.TempDataFolderPath, "New.csiaud");

            // Opening the package: MainWindow's start with a .CSIAUD argument.
            ClsApplication.TempDataFolderPath = NewFolder();
            await ClsZipHandler.DecompressAsync(package, ClsApplication.TempDataFolderPath);
            ClsApplication.DbPath = ClsApplication.TempDataFolderPath;
            // InitSql without an argument opens the database at DbPath, which now points at the
            // extracted copy.
            ClsApplication.InitSql();
            ClsApplication.pImx = new Core();
            await Carica();
            // The adaptation runs after loading; for the bundled model the line count stays at 16.
            await ClsApplication.AdattaDatabaseToTipoCentrale();

            Assert.Equal(audio, File.ReadAllBytes(Path.Combine(ClsApplication.TempDataFolderPath, "LIN01.csw")));
            Assert.Equal("Cancello", ClsTesti.Linee[0].TestoProg);
            Assert.Equal(16, ClsTesti.Linee.Count);
        }

        // Zip tools write a folder as an entry of its own before its files.
        [Fact]
        public async Task PackageWithFolderEntriesIsExtracted()
        {
            // Created beside the temporary folder so that Dispose deletes it.
            string package = Path.Combine(Path.GetDirectoryName(ClsApplication.TempDataFolderPath), "Zip.csiaud");
            using (ZipArchive archive = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                // The trailing slash makes this a folder entry with no data.
                archive.CreateEntry("Audio/");
                using Stream entry = archive.CreateEntry("Audio/LIN01.csw").Open();
                entry.Write(new byte[] { 1, 2, 3 });
            }
            string folder = NewFolder();
            await ClsZipHandler.DecompressAsync(package, folder);
            // The folder entry does not stop the file inside it from being extracted with its
            // bytes intact.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "Audio", "LIN01.csw")));
            // A package that is not there is an error, not an empty extraction.
            await Assert.ThrowsAsync<FileNotFoundException>(() => ClsZipHandler.DecompressAsync(Path.Combine(folder, "Nessuno.csiaud"), NewFolder()));
        }
    }
}
