namespace ImxGate.Cls
{
    /// <summary>
    /// Comando snapshot delle telecamere e suoi sottotipi (primo byte dei dati del comando).
    /// Il codice del comando è quello che iMX.Core tratta come richiesta snapshot.
    /// </summary>
    public static class DefClsCentrale
    {
        public enum COMMAND : byte
        {
            SNAPSHOT = 0x50,
        }

        public enum SNAPSHOT_COMMAND_TYPE : byte
        {
            NONE,
            NUMERO,
            NOMI,
            IMAGE,
            NEW,
            ASK_NEW,
        }
    }
}
