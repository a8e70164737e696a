/*
 * Holds the data of one radio peripheral as plain settable properties: its function kind,
 * position, address, name, serial code, synchro value, info and programming bytes, and radio id.
 * Nothing is initialised, so both arrays start null.
 */
using FendeLia;

namespace TorvaVo.Cls
{
    public class ClsInfoPeriferica
    {

        /// <summary>
        /// Members after SIRENA_WLINK take the implicit values 1, 2 and 3 in order, so inserting or
        /// reordering members renumbers the later ones.
        /// </summary>
        public enum EnumTipoFunzioneRadio
        {
            SIRENA_WLINK = 0,
            TERMINALE_WLINK,
            DOMOTICO_WLINK,
            UTENTE_WLINK,
        }

        public EnumTipoFunzioneRadio TipoPeriferica { get; set; }
        public int index { get; set; }
        /// <summary>
        /// Address in decimale
        /// </summary>
        public ushort Address { get; set; }
        public string Nome { get; set; }
        public int DeviceType { get; set; }
        /// <summary>
        /// Serial su 24le e 32bit dipende dal dispositivo
        /// </summary>
        public uint Codice { get; set; }
        public uint SynchroValue { get; set; }
        public byte[] DeviceInfo { get; set; }
        public byte[] Programming { get; set; }
        public ushort RadioIdInUse { get; set; }
        public bool IsNewDevice { get; set; }

    }

}
