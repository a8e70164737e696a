namespace ImxGate.Cls
{
    /// <summary>
    /// Codici funzione dei comandi alla centrale che la pagina Generale invia per nome; sono gli
    /// stessi che MainWindow invia come numeri (0x02 lettura programmazione, 0x2F ricerca periferiche).
    /// </summary>
    public static class ClsZenlelixFunctions
    {
        public enum EZenlelixFunction : byte
        {
            CSIFUNC_PROG_READ = 0x02,
            CSIFUNC_FIND_DEVICE = 0x2F,
        }
    }
}
