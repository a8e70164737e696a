using System;
using System.IO;
using System.Runtime.InteropServices;
using static System.Net.Mime.MediaTypeNames;

namespace ImxGate.Cls
{
    public static class CHMDecompiler
    {
        [DllImport("hhctrl.ocx", EntryPoint = "HtmlHelpA", CharSet = CharSet.Ansi)]
        private static extern int HtmlHelp(int hwndCaller, string pszFile, int uCommand, int dwData);

        public static void Decompile(string inputFilePath, string outputFolderPath)
        {
            // Decompile the CHM file
            if (HtmlHelp(0, inputFilePath, 0x0006, 0) == 0)
            {
                // A zero return from HtmlHelp aborts before any folder is created or file is
                // moved.
                throw new Exception("Failed to decompile CHM file");
            }

            // Create the output folder if it doesn't exist
            string outputFolder = outputFolderPath;
            if (!Directory.Exists(outputFolder))
            {
                Directory.CreateDirectory(outputFolder);
            }

            // Move the decompiled files to the output folder
            foreach (string sourceFilePath in Directory.GetFiles(Path.GetDirectoryName(inputFilePath)))
            {
                string fileName = Path.GetFileName(sourceFilePath);
                string destFilePath = Path.Combine(outputFolder, fileName);
                // Only files directly in the input file's folder are moved, the input file
                // included, and File.Move throws if a file of the same name already exists in
                // the output folder.
                File.Move(sourceFilePath, destFilePath);
            }
        }

    }
}
