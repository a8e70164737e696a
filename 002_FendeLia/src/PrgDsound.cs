/*
 * Holds the programming of a Dsound device as eleven 32-bit fields and converts it to and from a
 * 256-byte buffer. The constructor decodes a supplied buffer through SetProgramming, or loads
 * fixed defaults when the buffer is null, empty or all zero. SetProgramming and GetProgramming
 * share one layout: each field is four little-endian bytes, at offsets 0, 4 and so on up to 40, in
 * declaration order. Both methods must therefore be changed together whenever a field is added or
 * moved. Exceptions in either method are appended to a log file and are not passed to the caller.
 */
using System;

namespace FendeLia
{
    public class PrgDsound
    {
        /// <summary>
        /// Bit masks combined into Flags, for example LAMPEGGIO_MEMORIA | ESCLUSIONE_TAMPER = 0x18.
        /// From 0x40 upward the bits differ from the PrgFlyRs enum of the same name, because this
        /// one has PROXY_ON_SYSTEM_ON at 0x40, so a Flags value can't be copied between the two
        /// classes.
        /// </summary>
        public enum EnumFlagsDsound
        {
            BLOCCO_SPEGNIMENTO = 0x00000001,
            LAMPEGGIO_VARIAZIONE_STATO = 0x00000002,
            TONO_VARIAZIONE_STATO = 0x00000004,
            LAMPEGGIO_MEMORIA = 0x00000008,
            ESCLUSIONE_TAMPER = 0x00000010,
            LAMPEGGIO_PERMANENTE = 0x00000020,
            PROXY_ON_SYSTEM_ON = 0x00000040,    // devono essere attivi sia la centrale sia le periferiche sia la chiave
            TAMPER_ON_SYSTEM_ON = 0x00000080,   // devono essere attivi sia la centrale sia le periferiche sia la chiave
            LOW_VOLTAGE_ALARM = 0x00000100,
            LAMPEGGIO_STATO = 0x00000200,
            CARICA_BATTERIA_IN_ALLARME = 0x00000400,
            CONTROLLO_ASSENZA_CENTRALE = 0x00000800,
            CHECK_BATTERIA = 0x00001000
        }

        /// <summary>
        /// Values stored in Led_ausiliario; SPENTO is 0 and the default is STATO_SISTEMA (1).
        /// </summary>
        public enum EnumLED
        {
            SPENTO,
            STATO_SISTEMA,
            AVVENUTO_ALLARME,
            GUASTO_SIRENA
        }

        /// <summary>
        /// Values stored in Proxy, 0 to 3; the default is ASSENTE (0).
        /// </summary>
        public enum EnumProxy
        {
            ASSENTE,
            BASSA_SENSIBILITA,
            MEDIA_SENSIBILITA,
            ALTA_SENSIBILITA
        }

        /// <summary>
        /// Values stored in Tono_sirena; numbering starts at 1, so a zero Tono_sirena matches no
        /// member.
        /// </summary>
        public enum EnumWav
        {
            WAV_1 = 0x00000001,
            WAV_2 = 0x00000002,
            WAV_3 = 0x00000003
        }

        //**************************************************************************
        // METHODS AND FUNCTIONS
        //**************************************************************************
        public PrgDsound(byte[]? program = null)
        {
            // Free is allocated even when a buffer is decoded. The 44 encoded bytes plus these 212
            // add up to the 256 bytes of GetProgramming, but neither method reads or writes Free.
            Free = new byte[212];
            // modified starts true and stays true unless some byte of program is non-zero, so
            // null, an empty array and an all-zero array all lead to the defaults below.
            bool modified = true;
            if (program != null)
            {
                for (int i = 0; i < program.Length; i++)
                {
                    if (program[i] != 0) modified = false;
                }
            }
            // A buffer with at least one non-zero byte is decoded as it is, and none of its values
            // are range-checked.
            if ((program != null) && !modified)
                SetProgramming(program);
            else
            {
                // The defaults leave the three Rs_ fields at 0. Tempo_allarme 180 and
                // Lampeggio_stato 50 fall inside the ranges noted on their properties, and
                // Numero_allarmi 6 is the top of its range.
                Flags = 0;
                Tempo_allarme = 180;
                Numero_allarmi = 6;
                Tono_sirena = (uint)EnumWav.WAV_1;
                Proxy = (uint)EnumProxy.ASSENTE;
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
                // Each field is read little-endian, because << binds tighter than | and the
                // operands are evaluated left to right, so the first byte is the lowest; for
                // example, bytes B4 00 00 00 give 180. A top byte of 0x80 or more makes the int
                // negative, and in the default unchecked context the cast to uint keeps the bit
                // pattern.
                Rs_address = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Rs_baudrate = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Rs_protocol = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Flags = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Tempo_allarme = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Numero_allarmi = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Tono_sirena = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Proxy = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Lampeggio_stato = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                Led_ausiliario = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
                // Frq_flash is the eleventh field and ends at byte 44; any later bytes of prg are
                // ignored.
                Frq_flash = (uint)(prg[pos_prg++] | prg[pos_prg++] << 8 | prg[pos_prg++] << 16 | prg[pos_prg++] << 24);
            }
            catch (Exception e)
            {
                // A null prg, or one shorter than 44 bytes, throws and lands here. Fields assigned
                // before the failing read keep their new values, and the rest keep their old ones.
                // The message is appended with a timestamp to FendeLia.logs in the current
                // directory.
                System.IO.File.AppendAllText("FendeLia.logs", DateTime.Now.ToString() + " - " + e.Message);
            }
        }

        public byte[] GetProgramming()
        {
            // Bytes 44 to 255 stay zero, because only the eleven fields are written.
            byte[] prg = new byte[256];
            try
            {
                int pos_prg = 0;
                // Each field is split low byte first, mirroring SetProgramming, so
                // SetProgramming(GetProgramming()) restores every field except Free.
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
                prg[pos_prg++] = (byte)(Proxy & 0xff);
                prg[pos_prg++] = (byte)((Proxy >> 8) & 0xff);
                prg[pos_prg++] = (byte)((Proxy >> 16) & 0xff);
                prg[pos_prg++] = (byte)((Proxy >> 24) & 0xff);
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
                // Any exception is logged, and the buffer is still returned as filled so far.
                System.IO.File.AppendAllText("FendeLia.logs", DateTime.Now.ToString() + " - " + e.Message);
            }
            return prg;
        }

        //**************************************************************************
        // PROPERTIES
        //**************************************************************************
        public uint Rs_address { get; set; }
        public uint Rs_baudrate { get; set; }
        public uint Rs_protocol { get; set; }
        public uint Flags { get; set; }
        public uint Tempo_allarme { get; set; }				// secondi [0-600] (0 per disabilitare)
        public uint Numero_allarmi { get; set; }			// n.riattivazioni allarme [0-6] (0 per disabilitare)
        public uint Tono_sirena { get; set; }
        public uint Proxy { get; set; }
        public uint Lampeggio_stato { get; set; }			// secondi [0-240] (0 per disabilitare)
        public uint Led_ausiliario { get; set; }
        public uint Frq_flash { get; set; }					// in Khz
        /// <summary>
        /// Public and settable, but not part of the encoded layout.
        /// </summary>
        public byte[] Free { get; set; }
    }
}
