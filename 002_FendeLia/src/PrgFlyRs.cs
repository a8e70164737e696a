/*
 * Holds the programming of a FlyRs device as ten 32-bit fields and converts it to and from a
 * 256-byte buffer. It matches PrgDsound field for field except that it has no Proxy, so
 * Lampeggio_stato, Led_ausiliario and Frq_flash sit four bytes earlier, at offsets 28, 32 and 36.
 * The constructor decodes any buffer that contains a non-zero byte through SetProgramming, and
 * otherwise loads defaults. SetProgramming and GetProgramming share one little-endian layout and
 * must be edited together. Exceptions in either method are appended to a log file and are not
 * passed to the caller.
 */
using System;

namespace FendeLia
{
    public class PrgFlyRs
    {
        /// <summary>
        /// This enum has the same name as the one in PrgDsound but lacks the proxy bit.
        /// TAMPER_ON_SYSTEM_ON is therefore 0x40 here instead of 0x80, and each later flag is one
        /// bit lower, so a PrgDsound Flags value means something else here.
        /// </summary>
        public enum EnumFlagsDsound
        {
            BLOCCO_SPEGNIMENTO = 0x00000001,
            LAMPEGGIO_VARIAZIONE_STATO = 0x00000002,
            TONO_VARIAZIONE_STATO = 0x00000004,
            LAMPEGGIO_MEMORIA = 0x00000008,
            ESCLUSIONE_TAMPER = 0x00000010,
            LAMPEGGIO_PERMANENTE = 0x00000020,
            TAMPER_ON_SYSTEM_ON = 0x00000040,   // devono essere attivi sia la centrale sia le periferiche sia la chiave
            LOW_VOLTAGE_ALARM = 0x00000080,
            LAMPEGGIO_STATO = 0x00000100,
            CARICA_BATTERIA_IN_ALLARME = 0x00000200,
            CONTROLLO_ASSENZA_CENTRALE = 0x00000400,
            CHECK_BATTERIA = 0x00000800
        }

        public enum EnumLED
        {
            SPENTO,
            STATO_SISTEMA,
            AVVENUTO_ALLARME,
            GUASTO_SIRENA
        }

        /// <summary>
        /// Numbering starts at 1; the default tone is WAV_1.
        /// </summary>
        public enum EnumWav
        {
            WAV_1 = 0x00000001,
            WAV_2 = 0x00000002,
            WAV_3 = 0x00000003
        }

        public PrgFlyRs(byte[]? program = null)
        {
            // Free is allocated at 212 bytes, but neither SetProgramming nor GetProgramming
            // touches it.
            Free = new byte[212];
            // Stays true unless some byte is non-zero, so null, empty and all-zero buffers select
            // the defaults.
            bool modified = true;
            if (program != null)
            {
                for (int i = 0; i < program.Length; i++)
                {
                    if (program[i] != 0) modified = false;
                }
            }
            if ((program != null) && !modified)
                SetProgramming(program);
            else
            {
                // There is no Proxy to set here, and the Rs_ fields stay 0.
                Flags = 0;
                Tempo_allarme = 180;
                Numero_allarmi = 6;
                Tono_sirena = (uint)EnumWav.WAV_1;
                Lampeggio_stato = 50;
                Led_ausiliario = (uint)EnumLED.STATO_SISTEMA;
                Frq_flash = 60;
            }
        }

        public void SetProgramming(byte[] prg)
        {
            try
            {
                int pos_prg = 0;
                // Read little-endian as in PrgDsound, so bytes B4 00 00 00 give 180. The operands
                // are evaluated left to right, so pos_prg walks the bytes in order.
                Rs_address = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Rs_baudrate = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Rs_protocol = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Flags = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Tempo_allarme = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Numero_allarmi = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Tono_sirena = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                // Offset 28: where PrgDsound reads Proxy, this class reads Lampeggio_stato.
                Lampeggio_stato = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Led_ausiliario = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                // The last field ends at byte 40; bytes beyond it are ignored.
                Frq_flash = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
            }
            catch (Exception e)
            {
                // Reached when prg is null or shorter than 40 bytes; fields already assigned keep
                // their new values.
                System.IO.File.AppendAllText("FendeLia.logs", DateTime.Now.ToString() + " - " + e.Message);
            }
        }

        public byte[] GetProgramming()
        {
            // Bytes 40 to 255 remain zero.
            byte[] prg = new byte[256];
            try
            {
                int pos_prg = 0;
                prg[pos_prg++] = (byte)(Rs_address & 0xff);
                prg[pos_prg++] = (byte)((Rs_address >> 8) & 0xff);
                prg[pos_prg++] = (byte)((Rs_address >> 16) & 0xff);
                prg[pos_prg++] = (byte)((Rs_address >> 24) & 0xff);
                prg[pos_prg++] = (byte)(Rs_baudrate & 0xff);
                prg[pos_prg++] = (byte)((Rs_baudrate >> 8) & 0xff);
                prg[pos_prg++] = (byte)((Rs_baudrate >> 16) & 0xff);
                prg[pos_prg++] = (byte)((Rs_baudrate >> 24) & 0xff);
                prg[pos_prg++] = (byte)(Rs_protocol & 0xff);
                prg[pos_prg++] = (byte)((Rs_protocol >> 8) & 0xff);
                prg[pos_prg++] = (byte)((Rs_protocol >> 16) & 0xff);
                prg[pos_prg++] = (byte)((Rs_protocol >> 24) & 0xff);
                prg[pos_prg++] = (byte)(Flags & 0xff);
                prg[pos_prg++] = (byte)((Flags >> 8) & 0xff);
                prg[pos_prg++] = (byte)((Flags >> 16) & 0xff);
                prg[pos_prg++] = (byte)((Flags >> 24) & 0xff);
                prg[pos_prg++] = (byte)(Tempo_allarme & 0xff);
                prg[pos_prg++] = (byte)((Tempo_allarme >> 8) & 0xff);
                prg[pos_prg++] = (byte)((Tempo_allarme >> 16) & 0xff);
                prg[pos_prg++] = (byte)((Tempo_allarme >> 24) & 0xff);
                prg[pos_prg++] = (byte)(Numero_allarmi & 0xff);
                prg[pos_prg++] = (byte)((Numero_allarmi >> 8) & 0xff);
                prg[pos_prg++] = (byte)((Numero_allarmi >> 16) & 0xff);
                prg[pos_prg++] = (byte)((Numero_allarmi >> 24) & 0xff);
                prg[pos_prg++] = (byte)(Tono_sirena & 0xff);
                prg[pos_prg++] = (byte)((Tono_sirena >> 8) & 0xff);
                prg[pos_prg++] = (byte)((Tono_sirena >> 16) & 0xff);
                prg[pos_prg++] = (byte)((Tono_sirena >> 24) & 0xff);
                // With no Proxy bytes, Lampeggio_stato lands at offsets 28 to 31, the same order
                // SetProgramming reads.
                prg[pos_prg++] = (byte)(Lampeggio_stato & 0xff);
                prg[pos_prg++] = (byte)((Lampeggio_stato >> 8) & 0xff);
                prg[pos_prg++] = (byte)((Lampeggio_stato >> 16) & 0xff);
                prg[pos_prg++] = (byte)((Lampeggio_stato >> 24) & 0xff);
                prg[pos_prg++] = (byte)(Led_ausiliario & 0xff);
                prg[pos_prg++] = (byte)((Led_ausiliario >> 8) & 0xff);
                prg[pos_prg++] = (byte)((Led_ausiliario >> 16) & 0xff);
                prg[pos_prg++] = (byte)((Led_ausiliario >> 24) & 0xff);
                prg[pos_prg++] = (byte)(Frq_flash & 0xff);
                prg[pos_prg++] = (byte)((Frq_flash >> 8) & 0xff);
                prg[pos_prg++] = (byte)((Frq_flash >> 16) & 0xff);
                prg[pos_prg++] = (byte)((Frq_flash >> 24) & 0xff);
            }
            catch (Exception e)
            {
                System.IO.File.AppendAllText("FendeLia.logs", DateTime.Now.ToString() + " - " + e.Message);
            }
            // Returned even after a logged exception.
            return prg;
        }

        public uint Rs_address { get; set; }
        public uint Rs_baudrate { get; set; }
        public uint Rs_protocol { get; set; }
        public uint Flags { get; set; }
        public uint Tempo_allarme { get; set; }				// secondi [0-600] (0 per disabilitare)
        public uint Numero_allarmi { get; set; }			// n.riattivazioni allarme [0-6] (0 per disabilitare)
        public uint Tono_sirena { get; set; }
        public uint Lampeggio_stato { get; set; }			// secondi [0-240] (0 per disabilitare)
        public uint Led_ausiliario { get; set; }
        public uint Frq_flash { get; set; }					// in Khz
        public byte[] Free { get; set; }
    }
}
