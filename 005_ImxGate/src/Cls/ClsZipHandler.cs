using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace ImxGate.Cls
{
    public static class ClsZipHandler
    {
        /// <summary>
        /// Top-level files only, stored uncompressed under their bare names. Create mode throws if
        /// outputFilePath already exists.
        /// </summary>
        public static void CompressFolder(string inputFolderPath, string outputFilePath)
        {
            using (var archive = ZipFile.Open(outputFilePath, ZipArchiveMode.Create))
            {
                foreach (var filePath in Directory.GetFiles(inputFolderPath))
                {
                    // Crea una nuova entry nel file ZIP
                    var entry = archive.CreateEntry(Path.GetFileName(filePath), CompressionLevel.NoCompression);

                    // Scrittura del file sorgente nella entry del file ZIP
                    using (var entryStream = entry.Open())
                    using (var fileStream = File.OpenRead(filePath))
                    {
                        fileStream.CopyTo(entryStream);
                    }
                }
            }

        }

        /// <summary>
        /// Same rules as CompressFolder; returns outputFilePath so a caller can chain on it.
        /// </summary>
        public static async Task<string> CompressFolderAsync(string inputFolderPath, string outputFilePath)
        {
            using (var archive = ZipFile.Open(outputFilePath, ZipArchiveMode.Create))
            {
                foreach (var filePath in Directory.GetFiles(inputFolderPath))
                {
                    // Crea una nuova entry nel file ZIP
                    var entry = archive.CreateEntry(Path.GetFileName(filePath), CompressionLevel.NoCompression);

                    // Scrittura del file sorgente nella entry del file ZIP
                    using (var entryStream = entry.Open())
                    using (var fileStream = File.OpenRead(filePath))
                    {
                        await fileStream.CopyToAsync(entryStream);
                    }
                }
            }
            return outputFilePath;
        }

        /// <summary>
        /// Update mode opens or creates the archive; a name already in it gets a second entry
        /// rather than being replaced.
        /// </summary>
        public static void CompressSingle(string inputFilePath, string outputFilePath)
        {
            using (var archive = ZipFile.Open(outputFilePath, ZipArchiveMode.Update))
            {
                // Crea una nuova entry nel file ZIP
                var entry = archive.CreateEntry(Path.GetFileName(inputFilePath), CompressionLevel.NoCompression);

                // Scrittura del file sorgente nella entry del file ZIP
                using (var entryStream = entry.Open())
                using (var fileStream = File.OpenRead(inputFilePath))
                {
                    fileStream.CopyTo(entryStream);
                }
            }
        }

        public static void Decompress(string inputFilePath, string outputFolderPath)
        {
            // Decomprimi il file ZIP
            using (var archive = ZipFile.OpenRead(inputFilePath))
            {
                // A null or empty output means the current directory. The trailing separator keeps
                // the prefix check from accepting a sibling such as "docs2" for base "docs".
                string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(outputFolderPath) ? "." : outputFolderPath);
                if (!baseFolder.EndsWith(Path.DirectorySeparatorChar))
                {
                    baseFolder += Path.DirectorySeparatorChar;
                }

                // Estrai tutti i file nella cartella di output
                foreach (var entry in archive.Entries)
                {
                    // Costruisci il percorso di destinazione per ciascun file estratto
                    string destinationPath = Path.GetFullPath(Path.Combine(baseFolder, entry.FullName));
                    // Entries that resolve outside the base folder, such as "../x", are skipped
                    // without notice.
                    if (!destinationPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Controlla se la directory di destinazione esiste, altrimenti creala
                    if (!Directory.Exists(Path.GetDirectoryName(destinationPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                    }

                    // Estrai il file dal file ZIP e copialo nella directory di destinazione
                    try { 
                        using (var entryStream = entry.Open())
                        using (var fileStream = File.Create(destinationPath))
                        {
                            entryStream.CopyTo(fileStream);
                        }
                    }
                    catch(Exception ex) { }
                   
                }
            }
        }

    }

}
