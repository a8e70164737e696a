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
            // What already sits beside the CHM, the CHM itself included, is not decompiled output.
            string[] presenti = Directory.GetFiles(Path.GetDirectoryName(inputFilePath));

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
                if (Array.IndexOf(presenti, sourceFilePath) >= 0) continue;
                string fileName = Path.GetFileName(sourceFilePath);
                string destFilePath = Path.Combine(outputFolder, fileName);
                // Only the new files directly in the input file's folder are moved, and each
                // replaces a file of the same name left in the output folder by an earlier run.
                File.Move(sourceFilePath, destFilePath, true);
            }
        }

    }
}
