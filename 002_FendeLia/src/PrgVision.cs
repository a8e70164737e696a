/*
 * Holds a Vision programming block as typed fields and converts it to and from a fixed 128-byte
 * image. The constructor either sets factory defaults or passes a supplied image to
 * SetProgramming. GetProgramming writes the fields back in exactly the order SetProgramming reads
 * them, so the two methods must be edited together to keep every offset aligned. Multi-byte values
 * are stored big-endian, high byte first. The Icone and Settori arrays are allocated once in the
 * constructor, and SetProgramming overwrites them in place.
 */
namespace FendeLia
{
    public class PrgVision
    {
        /// <summary>
        /// Single-bit masks from 0x01 to 0x80; CORTESIA reuses 0x0001, the same value as TAMPER_ON.
        /// </summary>
        public enum enumVisionFlags : int
        {
            TAMPER_ON = 0x0001,
            PROXY_ON = 0x0002,
            THERMOPOINT_ON = 0x0004,
            LED_STATE_ON = 0x0008,
            LED_SECTOR_ALARM = 0x0010,
            FIRST_KEY_FOR_LEDS = 0x0020,
            KEYBOARD_LOCK = 0x0040,
            POWER_OFF_LED = 0x0080,          // Stato del led power off (1 = sempre acceso)
            CORTESIA = 0x0001
        }

        /// <summary>
        /// Icon codes stored one per byte in Icone1, Icone2 and Icone3; the constructor's defaults
        /// are drawn from these values.
        /// </summary>
        public enum enumVisionIcone : int
        {
            NESSUNA_ICONA = 0,
            ICONA_AIUTO = 1,
            ICONA_ILLUMINAZIONE = 2,
            ICONA_IRRIGAZIONE = 3,
            ICONA_MEMO = 4,
            ICONA_OROLOGIO = 5,
            ICONA_RISCALDAMENTO = 6,
            ICONA_SETUP = 7,
            ICONA_TIMER = 8,
            ICONA_TACITAZIONE = 9,
            ICONA_SBLOCCO = 10,
            ICONA_RETURN = 11,
            ICONA_ACQUA = 12,
            ICONA_ALLARME = 13,
            ICONA_FUOCO = 14,
            ICONA_GAS = 15,
            ICONA_MEDICO = 16,
            ICONA_PISTOLA = 17,
            ICONA_DIURNO_1 = 18,
            ICONA_DIURNO_2 = 19,
            ICONA_DIURNO_3 = 20,
            ICONA_NOTTURNO_1 = 21,
            ICONA_NOTTURNO_2 = 22,
            ICONA_NOTTURNO_3 = 23,
            ICONA_ESCLUSIONE = 24,          //appare un piccolo allarme
            ICONA_BLOCCO = 25,          //usata come icona di blocco	
            ICONA_GSM = 26,          //appare un cellulare con le antennine...
            ICONA_ONOFF = 27,          //va a capo a chiavi il menù
            ICONA_TENDE_TAPPARELLE = 28,          //un orologio rotondo
            ICONA_MISURA_POTENZA = 29,          //un telaietto con piccole linee dentro. c’e’ anche una punta all’interno per indirizzare il puntatore casualmente
            ICONA_CAMPANELLO = 30,          //un simbolo genericissimo di allarme (triangolo con punto esclamativo)
        }

        public byte Address { get; set; } // 4-0xFF
        public byte Emulazione { get; set; } // bit6=1(line 64);  bit7=1(thermopoint);  bit&0x0F=numero linee; sono incompatibili tra loro riguardo ai led; 
        public byte LuminositaDisplay { get; set; } // unused
        public byte TempoDisplay { get; set; } // in secondi	 			:= 20 sec.
        public byte ContinuaDisplay { get; set; }
        public byte TempoLampade { get; set; } //in secondi			   	:= 10 sec.
        public byte TempoBeep { get; set; } // in decimi di secondo  			:= 2 decimi di sec.
        public byte IntensitaBeep { get; set; } // alto o basso
        public byte TipoBeep { get; set; } // continuo o intermittente
        public byte TempoAntirimbalzo { get; set; } // X decimi
        /// <summary>
        /// Built from enumVisionFlags bits and stored as one byte at offset 10 of the image.
        /// </summary>
        public byte Flags1 { get; set; }
        public byte Out1 { get; set; } // impulsiva o monostabile  : monostabile bit 6 = 1; bit3, bit2 uscita 2; bit1,bit0 uscita 1;
        public byte Out2 { get; set; } // stile - periodo lampeggio  := 0

        //dal 20 i valori non sono piu' presenti sul dip
        public byte InizializzazioneEseguita { get; set; }
        public byte Text { get; set; } // linee in modo tx (solo emulazione 1-7)
        public byte VolumeLogos { get; set; } // := 4
        public byte Lingua { get; set; } // := 0
        public byte AggiungiGradi { get; set; } // := 0
        public byte SottraiGradi { get; set; } // := 0
        public byte AddressThermopoint { get; set; } // := 0
        public byte Contrasto { get; set; } // da 0 a 28, 14 centrale ... := 12 ;
        /// <summary>
        /// Two bytes at offsets 21–22, high byte first.
        /// </summary>
        public ushort ProgramCode { get; set; } // { parametro di carattere generale, non legato al collegamento in uso}   := 1234;
        /// <summary>
        /// Five icon codes at offsets 23–27; both copy loops index 0..4, so assigning a shorter
        /// array makes them throw.
        /// </summary>
        public byte[] Icone1 { get; set; } // {Icone Dip Blu}					;
        /// <summary>
        /// Four bytes at offsets 28–31, big-endian.
        /// </summary>
        public uint Settori { get; set; } // settori su cui inserzionare, od esclusi...
        /// <summary>
        /// Three big-endian 32-bit values at offsets 32–43; SettoriNotte follows at 44–55.
        /// </summary>
        public uint[] SettoriGiorno { get; set; } // settori su cui inserzionare, od esclusi...
        public uint[] SettoriNotte { get; set; } // settori su cui inserzionare, od esclusi...
        public byte AlarmSirene { get; set; } // := 0;
        public byte AlarmIncendio { get; set; } // := 0;
        public byte AlarmGas { get; set; } // := 0;
        public byte AlarmAllagamento { get; set; } // := 0;
        public byte AlarmMedico { get; set; } // := 0;
        public byte AlarmRapina { get; set; } // := 0;
        /// <summary>
        /// Offsets 62–66.
        /// </summary>
        public byte[] Icone2 { get; set; } // {Icone Dip Giallo}				;
        /// <summary>
        /// Offsets 67–71.
        /// </summary>
        public byte[] Icone3 { get; set; } // {Icone Left Display};
        /// <summary>
        /// Offset 72.
        /// </summary>
        public byte Flags2 { get; set; }
        /// <summary>
        /// Offsets 73–127; these bytes pass through unchanged and bring the image to exactly 128
        /// bytes.
        /// </summary>
        public byte[] free { get; set; } // 0 35 - 90 per icone left display

        /// <summary>
        /// The arrays are allocated first on both paths because SetProgramming writes into them
        /// instead of replacing them. A supplied image must hold at least 128 bytes.
        /// </summary>
        public PrgVision(byte[]? program = null)
        {
            Icone1 = new byte[5];
            Icone2 = new byte[5];
            Icone3 = new byte[5];
            SettoriGiorno = new uint[3];
            SettoriNotte = new uint[3];
            free = new byte[55];

            if (program != null)
            {
                SetProgramming(program);
            }
            else
            {
                // Address is not assigned on this path, so it keeps the byte default of 0.
                Emulazione = 0xFF;
                LuminositaDisplay = 1;
                TempoDisplay = 20;
                ContinuaDisplay = 0;
                TempoLampade = 10;
                TempoBeep = 2;
                IntensitaBeep = 1;
                TipoBeep = 1;
                TempoAntirimbalzo = 2;
                // 0x01 | 0x20 = 0x21.
                Flags1 = (byte)(enumVisionFlags.TAMPER_ON | enumVisionFlags.FIRST_KEY_FOR_LEDS);
                Out1 = 0;
                Out2 = 0;
                InizializzazioneEseguita = 0xAA;
                Text = 70;
                VolumeLogos = 4;
                Lingua = 0;
                AggiungiGradi = 0;
                SottraiGradi = 0;
                AddressThermopoint = 0;
                Contrasto = 12;
                // 1234 is 0x04D2, which GetProgramming writes as 0x04 followed by 0xD2.
                ProgramCode = 1234;
                // Default codes are 18, 19, 21 and 22 for the first four slots and 9 for the last.
                Icone1[0] = (byte)enumVisionIcone.ICONA_DIURNO_1;
                Icone1[1] = (byte)enumVisionIcone.ICONA_DIURNO_2;
                Icone1[2] = (byte)enumVisionIcone.ICONA_NOTTURNO_1;
                Icone1[3] = (byte)enumVisionIcone.ICONA_NOTTURNO_2;
                Icone1[4] = (byte)enumVisionIcone.ICONA_TACITAZIONE;
                Settori = 0;
                SettoriGiorno[0] = 0;
                SettoriGiorno[1] = 0;
                SettoriGiorno[2] = 0;
                SettoriNotte[0] = 0;
                SettoriNotte[1] = 0;
                SettoriNotte[2] = 0;
                AlarmSirene = 0;
                AlarmIncendio = 0;
                AlarmGas = 0;
                AlarmAllagamento = 0;
                AlarmMedico = 0;
                AlarmRapina = 0;
                Icone2[0] = (byte)enumVisionIcone.ICONA_FUOCO;
                Icone2[1] = (byte)enumVisionIcone.ICONA_GAS;
                Icone2[2] = (byte)enumVisionIcone.ICONA_ACQUA;
                Icone2[3] = (byte)enumVisionIcone.ICONA_MEDICO;
                Icone2[4] = (byte)enumVisionIcone.ICONA_ALLARME;
                Icone3[0] = (byte)enumVisionIcone.ICONA_SETUP;
                Icone3[1] = (byte)enumVisionIcone.NESSUNA_ICONA;
                Icone3[2] = (byte)enumVisionIcone.NESSUNA_ICONA;
                Icone3[3] = (byte)enumVisionIcone.NESSUNA_ICONA;
                Icone3[4] = (byte)enumVisionIcone.NESSUNA_ICONA;
                Flags2 = 0;
            }
        }

        /// <summary>
        /// Reads the fields in order through a running index i. The input needs at least 128 bytes;
        /// a shorter one raises IndexOutOfRangeException partway through, after the earlier fields
        /// have already been overwritten. Bytes beyond index 127 are ignored.
        /// </summary>
        public void SetProgramming(byte[] prg)
        {
            int i = 0;

            Address= prg[i++];
            Emulazione= prg[i++];
            LuminositaDisplay= prg[i++];
            TempoDisplay= prg[i++];
            ContinuaDisplay= prg[i++];
            TempoLampade= prg[i++];
            TempoBeep= prg[i++];
            IntensitaBeep= prg[i++];
            TipoBeep= prg[i++];
            TempoAntirimbalzo= prg[i++];
            Flags1= prg[i++];
            Out1= prg[i++];
            Out2= prg[i++];
            InizializzazioneEseguita= prg[i++];
            Text= prg[i++];
            VolumeLogos= prg[i++];
            Lingua= prg[i++];
            AggiungiGradi= prg[i++];
            SottraiGradi= prg[i++];
            AddressThermopoint= prg[i++];
            Contrasto= prg[i++];
            // C# evaluates operands left to right, so the first byte read becomes the high byte:
            // 0x04 followed by 0xD2 gives 0x04D2 = 1234.
            ProgramCode= (ushort)((prg[i++] << 8) | prg[i++]);

            for (int j = 0; j < 5; j++)
                Icone1[j]= prg[i++];
            
		    // Big-endian 32-bit read. The shifts produce an int, and in the default unchecked
		    // context the cast to uint keeps its bit pattern, so 0x80 00 00 01 gives 0x80000001.
		    Settori = (uint)((prg[i++] << 24) | (prg[i++] << 16) | (prg[i++] << 8) | prg[i++]);
            
            // Each entry takes four bytes, so this loop advances i by 12.
            for (int j = 0; j < 3; j++)
			    SettoriGiorno[j] = (uint)((prg[i++] << 24) | (prg[i++] << 16) | (prg[i++] << 8) | prg[i++]);
			
            for (int j = 0; j < 3; j++)
                SettoriNotte[j] = (uint)((prg[i++] << 24) | (prg[i++] << 16) | (prg[i++] << 8) | prg[i++]);

            AlarmSirene= prg[i++];
            AlarmIncendio= prg[i++];
            AlarmGas= prg[i++];
            AlarmAllagamento= prg[i++];
            AlarmMedico= prg[i++];
            AlarmRapina= prg[i++];

            for (int j = 0; j < 5; j++)
                Icone2[j]= prg[i++];

            for (int j = 0; j < 5; j++)
                Icone3[j]= prg[i++];

            Flags2= prg[i++];

            // After these 55 bytes, i ends at 128.
            for (int j = 0; j < 55; j++)
                free[j]= prg[i++];
        }

	    /// <summary>
	    /// Allocates a new 128-byte array on each call and fills every byte of it; the caller
	    /// receives its own array.
	    /// </summary>
	    public byte[] GetProgramming()
        {
            int i = 0;
            byte[] prg= new byte[128];

            prg[i++] = Address;
            prg[i++] = Emulazione;
            prg[i++] = LuminositaDisplay;
            prg[i++] = TempoDisplay;
            prg[i++] = ContinuaDisplay;
            prg[i++] = TempoLampade;
            prg[i++] = TempoBeep;
            prg[i++] = IntensitaBeep;
            prg[i++] = TipoBeep;
            prg[i++] = TempoAntirimbalzo;
            prg[i++] = Flags1;
            prg[i++] = Out1;
            prg[i++] = Out2;
            prg[i++] = InizializzazioneEseguita;
            prg[i++] = Text;
            prg[i++] = VolumeLogos;
            prg[i++] = Lingua;
            prg[i++] = AggiungiGradi;
            prg[i++] = SottraiGradi;
            prg[i++] = AddressThermopoint;
            prg[i++] = Contrasto;
            // High byte first, which matches the read in SetProgramming.
            prg[i++] = (byte)(ProgramCode >> 8);
            prg[i++] = (byte)(ProgramCode & 0xFF);

            for (int j = 0; j < 5; j++)
                prg[i++] = Icone1[j];
            
		    // Casting to byte keeps only the low 8 bits of each shift, so >> 24 yields the top
		    // byte.
		    prg[i++] = (byte)(Settori >> 24);
		    prg[i++] = (byte)(Settori >> 16);
		    prg[i++] = (byte)(Settori >> 8);
		    prg[i++] = (byte)(Settori & 0xFF);
            
            for (int j = 0; j < 3; j++)
            {
			    prg[i++] = (byte)(SettoriGiorno[j] >> 24);
			    prg[i++] = (byte)(SettoriGiorno[j] >> 16);
			    prg[i++] = (byte)(SettoriGiorno[j] >> 8);
			    prg[i++] = (byte)(SettoriGiorno[j] & 0xFF);
			}
			
            for (int j = 0; j < 3; j++)
            {
                prg[i++] = (byte)(SettoriNotte[j] >> 24);
                prg[i++] = (byte)(SettoriNotte[j] >> 16);
                prg[i++] = (byte)(SettoriNotte[j] >> 8);
                prg[i++] = (byte)(SettoriNotte[j] & 0xFF);
            }

            prg[i++] = AlarmSirene;
            prg[i++] = AlarmIncendio;
            prg[i++] = AlarmGas;
            prg[i++] = AlarmAllagamento;
            prg[i++] = AlarmMedico;
            prg[i++] = AlarmRapina;

            for (int j = 0; j < 5; j++)
                prg[i++] = Icone2[j];

            for (int j = 0; j < 5; j++)
                prg[i++] = Icone3[j];

            prg[i++] = Flags2;

            // The last write lands at index 127, so the array is exactly full.
            for (int j = 0; j < 55; j++)
                prg[i++] = free[j];

            return prg;
        }
    }
}
