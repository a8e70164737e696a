namespace iMX.Constants
{
    /// <summary>
    /// Icon codes of the display keys, as stored in Programmazione.PrgTastiIcona (one byte per
    /// key). The values follow the order of the icon list of the display page, NONE first.
    /// </summary>
    public enum EnumIcoDisplay : byte
    {
        NONE,
        MEMO,
        TDATE,
        SETUP,
        TIMER,
        TACITAZIONE,
        ALLAGAMENTO,
        ALLARME,
        INCENDIO,
        GAS,
        MEDICO,
        RAPINA,
        INSGIORNO1,
        INSGIORNO2,
        INSGIORNO3,
        INSNOTTE1,
        INSNOTTE2,
        INSNOTTE3,
        ESCLUSIONE,
        BLOCCO,
        GSM,
        CORTESIA
    }
}
