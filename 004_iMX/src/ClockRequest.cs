/*
 * Groups seven byte-sized clock fields into one plain value-type struct.
 */
namespace iMX
{
    public struct ClockRequest
    {
        public byte ore;
        public byte minuti;
        public byte secondi;
        public byte giorno_settimanale;
        public byte giorno_del_mese;
        public byte mese;
        public byte anno;
    }
}
