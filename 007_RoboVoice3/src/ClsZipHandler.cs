using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace RoboVoice3
{
    public static class ClsZipHandler
    {
        /// <summary>
        /// Holds CompressionLevel.Optimal, the enum's zero value, until Compression is set.
        /// </summary>
        private static CompressionLevel _compression;
        public static CompressionLevel Compression { set { _compression = value; } }

        /// <summary>
        /// Comprime l'intera cartella
        /// </summary>
        /// <param name="inputFolderPath"></param>
        /// <param name="outputFilePath"></param>
        private static void CompressFolder(string inputFolderPath, string outputFilePath)
        {
            // ZipArchiveMode.Create needs a new file, so any earlier archive is removed first.
            if (File.Exists(outputFilePath))
            {
                File.Delete(outputFilePath);
            }
            using var archive = ZipFile.Open(outputFilePath, ZipArchiveMode.Create);
            foreach (var filePath in Directory.GetFiles(inputFolderPath, "*", SearchOption.AllDirectories))
            {
                // Relative names keep the subfolder layout inside the archive.
                var entry = archive.CreateEntry(
                    Path.GetRelativePath(inputFolderPath, filePath), _compression);
                using var entryStream = entry.Open();
                using var fileStream = File.OpenRead(filePath);
                fileStream.CopyTo(entryStream);
            }
        }
        public async static Task<string> CompressFolderAsync(string inputFolderPath, string outputFileName)
        {
            // The archive goes next to the folder: "C:\data\logs" gives "C:\data". A trailing
            // separator is trimmed first, so GetDirectoryName does not return the folder itself.
            var path = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(inputFolderPath));
            var outputFilePath = Path.Combine(path, outputFileName);
            if (File.Exists(outputFilePath))
            {
                File.Delete(outputFilePath);
            }
            // outputFilePath already includes the parent folder.
            using var archive = ZipFile.Open(outputFilePath, ZipArchiveMode.Create);
            foreach (var filePath in Directory.GetFiles(inputFolderPath, "*", SearchOption.AllDirectories))
            {
                var entry = archive.CreateEntry(
                    Path.GetRelativePath(inputFolderPath, filePath), _compression);
                using var entryStream = entry.Open();
                using var fileStream = File.OpenRead(filePath);
                await fileStream.CopyToAsync(entryStream);
            }
            return outputFilePath;
        }

        /// <summary>
        /// Comprime un file in un archivio
        /// </summary>
        /// <param name="inputFilePath"></param>
        /// <param name="ArchivePath"></param>
        public static void CompressSingleToArchive(string inputFilePath, string ArchivePath)
        {
            // Update mode creates the archive if it is missing. An existing entry with the same
            // name is not replaced; a second one is added.
            using var archive = ZipFile.Open(ArchivePath, ZipArchiveMode.Update);
            var entry = archive.CreateEntry(Path.GetFileName(inputFilePath), _compression);
            using var entryStream = entry.Open();
            using var fileStream = File.OpenRead(inputFilePath);
            fileStream.CopyTo(entryStream);
        }
        
        
        /// <summary>
        /// Decomprime un intero archivio
        /// </summary>
        /// <param name="inputFilePath"></param>
        /// <param name="outputFolderPath"></param>
        private static void Decompress(string inputFilePath, string outputFolderPath)
        {
            using var archive = ZipFile.OpenRead(inputFilePath);
            foreach (var entry in archive.Entries)
            {
                var filePath = GetEntryPath(outputFolderPath, entry.FullName);
                if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                }
                // Directory entries have no file name; their folder is created above.
                if (entry.Name.Length == 0) continue;
                using var entryStream = entry.Open();
                using var outputStream = File.Create(filePath);
                entryStream.CopyTo(outputStream);
            }
        }

        /// <summary>
        /// Percorso di destinazione di un elemento dell'archivio,
        /// contenuto nella cartella di destinazione
        /// </summary>
        /// <param name="outputFolderPath"></param>
        /// <param name="entryName"></param>
        /// <returns></returns>
        private static string GetEntryPath(string outputFolderPath, string entryName)
        {
            // Both paths are made absolute. An empty destination means the current directory.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(outputFolderPath) ? "." : outputFolderPath);
            // The trailing separator is needed so that "C:\out" does not accept "C:\outside\x",
            // whose text also starts with "C:\out".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar))
                basePath += Path.DirectorySeparatorChar;
            var filePath = Path.GetFullPath(Path.Combine(basePath, entryName));
            // Rejects entry names such as "..\x", or rooted names, that resolve outside the
            // destination. The comparison ignores case.
            if (!filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new IOException("L'elemento dell'archivio è fuori dalla cartella di destinazione: " + entryName);
            return filePath;
        }
        public async static Task DecompressAsync(string inputFilePath, string outputFolderPath)
        {
            // Any failure, a rejected entry path included, reaches the caller. Entries already
            // extracted stay on disk.
            if (!Directory.Exists(outputFolderPath))
                Directory.CreateDirectory(outputFolderPath);
            
            using var archive = ZipFile.OpenRead(inputFilePath);
            foreach (var entry in archive.Entries)
            {
                var filePath = GetEntryPath(outputFolderPath, entry.FullName);
                if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                }
                // Directory entries have no file name; their folder is created above.
                if (entry.Name.Length == 0) continue;
                using var entryStream = entry.Open();
                using var outputStream = File.Create(filePath);
               await entryStream.CopyToAsync(outputStream);
            }
        }
        
    }
}
