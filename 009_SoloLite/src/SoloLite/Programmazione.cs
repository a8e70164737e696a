/*
 * Holds a whole configuration image as public fixed-size arrays and scalar fields, and converts it
 * to and from a flat byte layout. ReadData walks a caller's buffer from a start offset and copies
 * each field in declaration order. GetData writes the same fields in the same order into a new
 * 16384-byte array, starting at index 0. Multi-byte values go through the Utils conversion helpers
 * with TypeEndian.LITTLE_ENDIAN, and the cursor advances by 2 or 4 after each one. The layout
 * spans 10200 bytes. The two methods share only the fields, so any field added, resized or
 * reordered must change in both, or every later field is read at a shifted offset.
 */
using System;
using iMX;

namespace SoloLite
{
    /// <summary>
    /// The byte position of each field comes only from the order and length of the loops in
    /// ReadData and GetData. The array lengths set here must equal the fixed loop bounds there,
    /// because the loops index these arrays directly with constant counts.
    /// </summary>
    public class Programmazione
    {
        /// <summary>
        /// Offsets in these comments count from the start of the layout: buf[offset] in ReadData
        /// and index 0 in GetData. The two leading name arrays take bytes 0 to 67.
        /// </summary>
        public byte[] PrgNomeSistema = new byte[48];
        public byte[] PrgNomeInstallatore = new byte[20];
        /// <summary>
        /// The 80-entry arrays form one block at bytes 68 to 4147, which is 80 × 51 bytes. Each
        /// array is stored as one contiguous run rather than interleaved per entry. UInt16 arrays
        /// take 160 bytes, so entry i of PrgCanaleIndirizzo sits at 68 + 2*i; entry 10 uses bytes
        /// 88 and 89.
        /// </summary>
        public UInt16[] PrgCanaleIndirizzo = new UInt16[80];
        public byte[] PrgCanaleDispositivo = new byte[80];
        public byte[] PrgCanaleAttivazione = new byte[80];
        public byte[] PrgCanaleGruppi = new byte[80];
        /// <summary>
        /// 2560 bytes is 80 × 32, so this flat array divides evenly into 80 slots of 32 bytes,
        /// starting at byte 468. Slot 2 would begin at 468 + 64 = 532. The code copies the whole
        /// run as is, without splitting, trimming or checking the slots.
        /// </summary>
        public byte[] PrgCanaleNome = new byte[2560];
        public byte[] PrgCanaleUscita = new byte[80];
        public byte[] PrgCanaleUscitaTamper = new byte[80];
        public byte[] PrgCanaleStato = new byte[80];
        public byte[] PrgCanaleAutoesclusione = new byte[80];
        /// <summary>
        /// This is the second UInt16 array of the channel block. It occupies bytes 3348 to 3507,
        /// between PrgCanaleAutoesclusione and PrgCanaleTempoUscita.
        /// </summary>
        public UInt16[] PrgCanaleInibizione = new UInt16[80];
        public byte[] PrgCanaleTempoUscita = new byte[80];
        public byte[] PrgCanaleTempoIngresso = new byte[80];
        public byte[] PrgCanaleUscitaPreallarme = new byte[80];
        public byte[] PrgCanaleUscitaCortesia = new byte[80];
        public byte[] PrgCanaleAllarmeParziale = new byte[80];
        public byte[] PrgCanaleUscitaParziale = new byte[80];
        public byte[] PrgCanaleSupervisione = new byte[80];
        public byte[] PrgCanaleAttributi = new byte[80];
        /// <summary>
        /// The four-entry arrays form a 172-byte block at bytes 4148 to 4319. PrgLineaNome's 128
        /// bytes equal 4 × 32 and start at byte 4156. PrgLineaInibizione adds 8 bytes as four
        /// UInt16 values.
        /// </summary>
        public byte[] PrgLineaAttivazione = new byte[4];
        public byte[] PrgLineaGruppi = new byte[4];
        public byte[] PrgLineaNome = new byte[128];
        public byte[] PrgLineaUscita = new byte[4];
        public byte[] PrgLineaStato = new byte[4];
        public byte[] PrgLineaAutoesclusione = new byte[4];
        public UInt16[] PrgLineaInibizione = new UInt16[4];
        public byte[] PrgLineaTempoUscita = new byte[4];
        public byte[] PrgLineaTempoIngresso = new byte[4];
        public byte[] PrgLineaUscitaPreallarme = new byte[4];
        public byte[] PrgLineaAttributi = new byte[4];
        /// <summary>
        /// The 32-entry arrays make up bytes 4320 to 5599, which is 32 × 40 bytes. The two UInt32
        /// arrays take 128 bytes each, so entry i of PrgCodiceNumero is at 4320 + 4*i.
        /// PrgCodiceNome's 512 bytes equal 32 × 16.
        /// </summary>
        public UInt32[] PrgCodiceNumero = new UInt32[32];
        public byte[] PrgCodiceNome = new byte[512];
        public UInt32[] PrgCodiceLivelloAccesso = new UInt32[32];
        public byte[] PrgCodiceAbbinamentoGruppi = new byte[32];
        public byte[] PrgCodiceGruppiParziale1 = new byte[32];
        public byte[] PrgCodiceGruppiParziale2 = new byte[32];
        public byte[] PrgCodiceUscite = new byte[32];
        public byte[] PrgCodiceUscitaTastoParziale1 = new byte[32];
        public byte[] PrgCodiceUscitaTastoParziale2 = new byte[32];
        /// <summary>
        /// The five UInt16 arrays among the 32-entry fields take 64 bytes each. PrgCodiceAttivoA is
        /// the last of them and ends the block at byte 5599.
        /// </summary>
        public UInt16[] PrgCodiceAttributiUscite = new UInt16[32];
        public byte[] PrgCodiceGiorniBlocco = new byte[32];
        public byte[] PrgCodiceGiorniPermesso = new byte[32];
        public UInt16[] PrgCodiceFlags = new UInt16[32];
        public UInt16[] PrgCodiceAttivoDa = new UInt16[32];
        public UInt16[] PrgCodiceAttivoA = new UInt16[32];
        /// <summary>
        /// The eight-entry arrays run from byte 5600 to 6047. PrgNomiGruppi is 8 × 32 bytes and
        /// PrgAndGruppi is 8 × 16. PrgTempoAndGruppi and PrgAutoriattivazioneGruppi take two bytes
        /// per entry.
        /// </summary>
        public byte[] PrgNomiGruppi = new byte[256];
        public byte[] PrgAttributiGruppi = new byte[8];
        public byte[] PrgAndGruppi = new byte[128];
        public UInt16[] PrgTempoAndGruppi = new UInt16[8];
        public byte[] PrgMinimoAndCanaliGruppi = new byte[8];
        public UInt16[] PrgAutoriattivazioneGruppi = new UInt16[8];
        public byte[] PrgUsciteAllarmeGruppi = new byte[8];
        public byte[] PrgUsciteGruppi = new byte[8];
        /// <summary>
        /// From here the scalars are serialized one at a time in declaration order, mixed with a
        /// few short arrays. The radio values start at byte 6048, and RadioDummy1 closes them at
        /// byte 6067.
        /// </summary>
        public UInt16 PrgRadioSetup;
        public UInt16 PrgRadioCommandsAddress;
        public UInt16 PrgRadioFlags;
        public byte PrgRadioUscitaSupervisioni;
        public byte PrgRadioUscitaPanico;
        public byte PrgRadioUscitaRadiocheck;
        public byte PrgRadioUscitaMascheramento;
        public byte PrgRadioUscitaCodiciFalsi;
        public byte PrgRadioUscitaVariazioneStato;
        public UInt16 PrgRadioTempoAllarmeSirene;
        public byte PrgRadioSupervisioneSirena;
        public byte PrgRadioUscitaTamperPeriferiche;
        public byte PrgRadioGruppiOnRadiopad;
        public byte PrgRadioGruppiParziale1Radiopad;
        public byte PrgRadioGruppiParziale2Radiopad;
        /// <summary>
        /// RadioDummy1 has no other use in the shown code, but it is read and written like any
        /// other byte. Removing it would move every later field one byte earlier, and buffers laid
        /// out before the change would then parse at wrong positions.
        /// </summary>
        public byte RadioDummy1;
        public byte PrgBatteryVoltage;
        public byte PrgPowerSupplyFlags;
        public byte PrgUsciteAssenzaRete;
        public byte PrgUsciteInsufBatteria;
        public byte PrgUsciteBatteriePeriferiche;
        /// <summary>
        /// PrgPowerDummy1 at byte 6073 plays the same role as RadioDummy1. It keeps
        /// PrgRitardoAssenzaRete at bytes 6074 and 6075.
        /// </summary>
        public byte PrgPowerDummy1;
        public UInt16 PrgRitardoAssenzaRete;
        /// <summary>
        /// The 56-entry timer arrays start at byte 6076. PrgEventoTimerSistema uses 112 bytes.
        /// PrgGruppiTimerSistema follows at 6188 and PrgTimerOnOff at 6244, 56 bytes each.
        /// </summary>
        public UInt16[] PrgEventoTimerSistema = new UInt16[56];
        public byte[] PrgGruppiTimerSistema = new byte[56];
        public byte[] PrgTimerOnOff = new byte[56];
        public byte[] PrgAnticipoSegnalazioneGruppiTimer = new byte[8];
        public byte[] PrgUsciteAnticipoTimer = new byte[8];
        public byte[] PrgGruppiPilota = new byte[2];
        public byte[] PrgGruppiServi = new byte[2];
        /// <summary>
        /// PrgTipoOut and PrgTempoOut both have six entries but are stored as two separate runs: 6
        /// bytes at 6320, then 12 bytes at 6326. They are not interleaved as pairs.
        /// </summary>
        public byte[] PrgTipoOut = new byte[6];
        public UInt16[] PrgTempoOut = new UInt16[6];
        public byte PrgProveCodicePermesse;
        public byte PrgUsciteErroriCodice;
        /// <summary>
        /// The communication fields start at byte 6340. PrgCommNumeriTelefonici is 160 bytes, which
        /// is 16 × 10, and the names array is 256 bytes, which is 16 × 16. Both match the 16
        /// entries of the three arrays that follow.
        /// </summary>
        public byte[] PrgCommNumeriTelefonici = new byte[160];
        public byte[] PrgCommNomiNumeriTelefonici = new byte[256];
        public byte[] PrgCommProtocolli = new byte[16];
        public byte[] PrgCommMotiviChiamata = new byte[16];
        public byte[] PrgCommGruppi = new byte[16];
        public byte[] PrgCommSmsTextBase = new byte[48];
        public byte PrgCommChiamateVocali;
        public byte PrgCommTempoTrasmissione;
        public byte PrgCommTentativiTrasmissione;
        public byte PrgCommTipoArresto;
        public UInt16 PrgCommAbilitatiSopravvivenza;
        public UInt16 PrgCommInvioSopravvivenza;
        public byte PrgCommOperatoreCredito;
        public byte PrgCommCountdownPrepagata;
        public UInt16 PrgCommFlags;
        public UInt16 PrgCommRapina;
        public byte PrgCommRapinaOut;
        public byte PrgCommGuastoOut;
        public byte PrgCommPrepayedOut;
        public byte PrgCommVolume;
        public UInt16 PrgCommAbilitatiComandiSms;
        /// <summary>
        /// This 10-byte run sits between two UInt16 values, at bytes 6872 to 6881.
        /// </summary>
        public byte[] PrgCommNumeroGestore = new byte[10];
        public UInt16 PrgCommAbilitatiGprs;
        public UInt16 PrgCommParziali;
        public UInt16 PrgCommLimitazioneChiamate;
        public byte PrgCommTempoLimitazioneChiamate;
        public byte PrgLingua;
        /// <summary>
        /// The two 32-byte arrays lie at 6890 and 6922. They are copied in full, whatever their
        /// contents.
        /// </summary>
        public byte[] PrgCommAccessPointName = new byte[32];
        public byte[] PrgCommDynaDnsService = new byte[32];
        public UInt16 PrgCommServerPort;
        public UInt16 PrgCommAbilitatiSmsCheck;
        public byte PrgCommPeriodoAccensioni;
        public byte PrgCommOraAccensioni;
        public byte PrgCommGiornoAccensioni;
        public byte PrgCommAccensioniAttesa;
        /// <summary>
        /// PrgDummy1 at byte 6962 is copied through unchanged, like the other dummy bytes, so
        /// PrgDisplayContrasto stays at byte 6963.
        /// </summary>
        public byte PrgDummy1;
        public byte PrgDisplayContrasto;
        public byte PrgAltoparlanteVolumeSirena;
        public byte PrgAltoparlanteVolumeAnnunci;
        public byte PrgAltoparlanteVolumeCortesia;
        /// <summary>
        /// PrgAltoparlanteDummy1 at byte 6967 keeps PrgAltoparlanteFlags on bytes 6968 and 6969.
        /// </summary>
        public byte PrgAltoparlanteDummy1;
        public UInt16 PrgAltoparlanteFlags;
        public UInt16 PrgAltoparlanteTempoAllarme;
        public UInt16 PrgModuliConnessi;
        /// <summary>
        /// The 15 bytes of PrgTastiIcona occupy 6974 to 6988, so PrgVariFlags lands at 6989. The
        /// layout has no padding between fields.
        /// </summary>
        public byte[] PrgTastiIcona = new byte[15];
        public byte PrgVariFlags;
        public byte[] PrgAttivazioniRapide = new byte[6];
        public byte PrgUsciteTamperCentrale;
        public byte PrgEmulazioneAllarmeGenerico;
        public byte PrgEmulazioneAllarmeIncendio;
        public byte PrgEmulazioneAllarmeMedico;
        public byte PrgEmulazioneAllarmeAllagamento;
        public byte PrgEmulazioneAllarmeGas;
        /// <summary>
        /// The Wlink fields start at byte 7002 with two UInt16 scalars. The six PrgWlinkRepeaters
        /// bytes follow at 7006.
        /// </summary>
        public UInt16 PrgWlinkSiteCode;
        public UInt16 PrgWlinkFlags;
        public byte[] PrgWlinkRepeaters = new byte[6];
        /// <summary>
        /// This [16,6] array is copied row by row, with i outer and j inner, so element [i, j] sits
        /// at 7012 + 6*i + j. For example, element [2, 3] lands at 7012 + 12 + 3 = 7027.
        /// </summary>
        public byte[,] PrgWlinkRepeaterPaths = new byte[16,6];
        /// <summary>
        /// The sixteen siren entries are stored as four separate runs, starting at bytes 7108,
        /// 7140, 7156 and 7172. The address run is 32 bytes because each UInt16 takes two.
        /// </summary>
        public UInt16[] PrgWlinkSireneIndirizzo = new UInt16[16];
        public byte[] PrgWlinkSireneTipo = new byte[16];
        public byte[] PrgWlinkSirenePaths = new byte[16];
        public byte[] PrgWlinkSireneFlags = new byte[16];
        /// <summary>
        /// The terminal entries follow the same pattern: addresses at 7188 to 7219, then type bytes
        /// at 7220 and flag bytes at 7236.
        /// </summary>
        public UInt16[] PrgWlinkTerminaliIndirizzo = new UInt16[16];
        public byte[] PrgWlinkTerminaliTipo = new byte[16];
        public byte[] PrgWlinkTerminaliFlags = new byte[16];
        /// <summary>
        /// The C1 and C2 group arrays take bytes 7252 to 7331 and 7332 to 7411.
        /// </summary>
        public byte[] PrgCanaleGruppiC1 = new byte[80];
        public byte[] PrgCanaleGruppiC2 = new byte[80];
        /// <summary>
        /// Each [80,16] name array is copied row-major, so element [i, j] of PrgCanaleNomeC1 is at
        /// 7412 + 16*i + j. For example, [3, 5] gives 7412 + 48 + 5 = 7465. PrgCanaleNomeC2 starts
        /// 1280 bytes later, at 8692.
        /// </summary>
        public byte[,] PrgCanaleNomeC1 = new byte[80,16];
        public byte[,] PrgCanaleNomeC2 = new byte[80,16];
        /// <summary>
        /// The attribute arrays lie at 9972 and 10052. They come after both name arrays, not next
        /// to their matching group arrays.
        /// </summary>
        public byte[] PrgCanaleAttributiC1 = new byte[80];
        public byte[] PrgCanaleAttributiC2 = new byte[80];
        /// <summary>
        /// PrgGruppiTerminaliWlink sits at 10132 and PrgContactIdTcp at 10148. The 16 UInt16 values
        /// of PrgTcpUdpPort take bytes 10164 to 10195.
        /// </summary>
        public byte[] PrgGruppiTerminaliWlink = new byte[16];
        public byte[] PrgContactIdTcp = new byte[16];
        public UInt16[] PrgTcpUdpPort = new UInt16[16];
        /// <summary>
        /// These two UInt16 values at 10196 and 10198 are the last fields of the layout, which
        /// therefore ends at byte 10199.
        /// </summary>
        public UInt16 PrgXapeWlinkParziale;
        public UInt16 PrgWlinkProtocol;

        

        /*************************************/
        /* FUNZIONI                          */
        /*************************************/

        public bool ReadData(byte[] buf, int offset = 0)
        {
            // idx is the only read cursor. It starts at offset, and each copy moves it by the size
            // of the value read, so after a full read it equals offset + 10200.
            int idx = offset;

            // Nothing checks buf's length beforehand. A buffer shorter than offset + 10200, a
            // negative offset or a null buf makes an array access throw, and the catch turns that
            // into false. Bytes after offset + 10200 are ignored.
            try
            {
                // These byte arrays are filled one element at a time with a post-increment, so the
                // cursor stays correct however many of these loops run in a row.
                for (int i = 0; i < 48; i++) PrgNomeSistema[i] = buf[idx++];
                for (int i = 0; i < 20; i++) PrgNomeInstallatore[i] = buf[idx++];

                // Utils.BytesToUInt16 receives idx by value and cannot move it, so the loop body
                // adds 2 itself. Dropping that step would make every later field read overlapping
                // bytes.
                for (int i = 0; i < 80; i++) { PrgCanaleIndirizzo[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
                for (int i = 0; i < 80; i++) PrgCanaleDispositivo[i] = buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleAttivazione[i] = buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleGruppi[i] = buf[idx++];
                // This is a single 2560-byte copy starting at offset + 468.
                for (int i = 0; i < 2560; i++) PrgCanaleNome[i] = buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleUscita[i] = buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleUscitaTamper[i] = buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleStato[i] = buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleAutoesclusione[i] = buf[idx++];
                for (int i = 0; i < 80; i++) { PrgCanaleInibizione[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
                for (int i = 0; i < 80; i++) PrgCanaleTempoUscita[i] = buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleTempoIngresso[i] = buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleUscitaPreallarme[i] = buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleUscitaCortesia[i] = buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleAllarmeParziale[i] = buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleUscitaParziale[i] = buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleSupervisione[i] = buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleAttributi[i] = buf[idx++];

                // The four-entry block starts here at offset + 4148.
                for (int i = 0; i < 4; i++) PrgLineaAttivazione[i] = buf[idx++];
                for (int i = 0; i < 4; i++) PrgLineaGruppi[i] = buf[idx++];
                for (int i = 0; i < 128; i++) PrgLineaNome[i] = buf[idx++];
                for (int i = 0; i < 4; i++) PrgLineaUscita[i] = buf[idx++];
                for (int i = 0; i < 4; i++) PrgLineaStato[i] = buf[idx++];
                for (int i = 0; i < 4; i++) PrgLineaAutoesclusione[i] = buf[idx++];
                // PrgLineaInibizione is the only UInt16 run in the four-entry block, taking 8
                // bytes from offset + 4296.
                for (int i = 0; i < 4; i++) { PrgLineaInibizione[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
                for (int i = 0; i < 4; i++) PrgLineaTempoUscita[i] = buf[idx++];
                for (int i = 0; i < 4; i++) PrgLineaTempoIngresso[i] = buf[idx++];
                for (int i = 0; i < 4; i++) PrgLineaUscitaPreallarme[i] = buf[idx++];
                for (int i = 0; i < 4; i++) PrgLineaAttributi[i] = buf[idx++];

                // UInt32 values advance the cursor by 4 each. PrgCodiceNumero starts at offset +
                // 4320, so entry 1 is read from offset + 4324.
                for (int i = 0; i < 32; i++) { PrgCodiceNumero[i] = Utils.BytesToUInt32(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 4; }
                for (int i = 0; i < 512; i++) PrgCodiceNome[i] = buf[idx++];
                for (int i = 0; i < 32; i++) { PrgCodiceLivelloAccesso[i] = Utils.BytesToUInt32(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 4; }
                for (int i = 0; i < 32; i++) PrgCodiceAbbinamentoGruppi[i] = buf[idx++];
                for (int i = 0; i < 32; i++) PrgCodiceGruppiParziale1[i] = buf[idx++];
                for (int i = 0; i < 32; i++) PrgCodiceGruppiParziale2[i] = buf[idx++];
                for (int i = 0; i < 32; i++) PrgCodiceUscite[i] = buf[idx++];
                for (int i = 0; i < 32; i++) PrgCodiceUscitaTastoParziale1[i] = buf[idx++];
                for (int i = 0; i < 32; i++) PrgCodiceUscitaTastoParziale2[i] = buf[idx++];
                // PrgCodiceAttributiUscite, PrgCodiceFlags, PrgCodiceAttivoDa and PrgCodiceAttivoA
                // are UInt16 runs. They must keep the 2-byte step, or the eight-entry block that
                // follows would start at the wrong place.
                for (int i = 0; i < 32; i++) { PrgCodiceAttributiUscite[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
                for (int i = 0; i < 32; i++) PrgCodiceGiorniBlocco[i] = buf[idx++];
                for (int i = 0; i < 32; i++) PrgCodiceGiorniPermesso[i] = buf[idx++];
                for (int i = 0; i < 32; i++) { PrgCodiceFlags[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
                for (int i = 0; i < 32; i++) { PrgCodiceAttivoDa[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
                for (int i = 0; i < 32; i++) { PrgCodiceAttivoA[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }

                // The eight-entry block starts at offset + 5600.
                for (int i = 0; i < 256; i++) PrgNomiGruppi[i] = buf[idx++];
                for (int i = 0; i < 8; i++) PrgAttributiGruppi[i] = buf[idx++];
                for (int i = 0; i < 128; i++) PrgAndGruppi[i] = buf[idx++];
                for (int i = 0; i < 8; i++) { PrgTempoAndGruppi[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
                for (int i = 0; i < 8; i++) PrgMinimoAndCanaliGruppi[i] = buf[idx++];
                for (int i = 0; i < 8; i++) { PrgAutoriattivazioneGruppi[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
                for (int i = 0; i < 8; i++) PrgUsciteAllarmeGruppi[i] = buf[idx++];
                for (int i = 0; i < 8; i++) PrgUsciteGruppi[i] = buf[idx++];

                // The radio scalars start at offset + 6048. The three leading UInt16 values take
                // six bytes.
                PrgRadioSetup = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgRadioCommandsAddress = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgRadioFlags = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgRadioUscitaSupervisioni = (byte)buf[idx++];
                PrgRadioUscitaPanico = (byte)buf[idx++];
                PrgRadioUscitaRadiocheck = (byte)buf[idx++];
                PrgRadioUscitaMascheramento = (byte)buf[idx++];
                PrgRadioUscitaCodiciFalsi = (byte)buf[idx++];
                PrgRadioUscitaVariazioneStato = (byte)buf[idx++];
                PrgRadioTempoAllarmeSirene = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgRadioSupervisioneSirena = (byte)buf[idx++];
                PrgRadioUscitaTamperPeriferiche = (byte)buf[idx++];
                PrgRadioGruppiOnRadiopad = (byte)buf[idx++];
                PrgRadioGruppiParziale1Radiopad = (byte)buf[idx++];
                PrgRadioGruppiParziale2Radiopad = (byte)buf[idx++];
                // RadioDummy1 is still read so the cursor passes over its byte. Removing the line
                // without adding idx++ would shift every later field.
                RadioDummy1 = buf[idx++];
                PrgBatteryVoltage = (byte)buf[idx++];
                PrgPowerSupplyFlags = (byte)buf[idx++];
                PrgUsciteAssenzaRete = (byte)buf[idx++];
                PrgUsciteInsufBatteria = (byte)buf[idx++];
                PrgUsciteBatteriePeriferiche = (byte)buf[idx++];
                // PrgPowerDummy1 is read at offset + 6073 for the same reason.
                PrgPowerDummy1 = buf[idx++];
                // Here idx += 2 sits on its own line instead of after the call, and it is still
                // required before the timer loops.
                PrgRitardoAssenzaRete = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN);
                idx += 2;
                // The timer arrays start at offset + 6076.
                for (int i = 0; i < 56; i++) { PrgEventoTimerSistema[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
                for (int i = 0; i < 56; i++) PrgGruppiTimerSistema[i] = (byte)buf[idx++];
                for (int i = 0; i < 56; i++) PrgTimerOnOff[i] = (byte)buf[idx++];
                for (int i = 0; i < 8; i++) PrgAnticipoSegnalazioneGruppiTimer[i] = (byte)buf[idx++];
                for (int i = 0; i < 8; i++) PrgUsciteAnticipoTimer[i] = (byte)buf[idx++];
                for (int i = 0; i < 2; i++) PrgGruppiPilota[i] = (byte)buf[idx++];
                for (int i = 0; i < 2; i++) PrgGruppiServi[i] = (byte)buf[idx++];
                for (int i = 0; i < 6; i++) PrgTipoOut[i] = (byte)buf[idx++];
                for (int i = 0; i < 6; i++) { PrgTempoOut[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
                // These two single bytes at offset + 6338 and offset + 6339 close the block before
                // the communication fields.
                PrgProveCodicePermesse = (byte)buf[idx++];
                PrgUsciteErroriCodice = (byte)buf[idx++];

                // The communication fields start at offset + 6340.
                for (int i = 0; i < 160; i++) PrgCommNumeriTelefonici[i] = (byte)buf[idx++];
                for (int i = 0; i < 256; i++) PrgCommNomiNumeriTelefonici[i] = (byte)buf[idx++];
                for (int i = 0; i < 16; i++) PrgCommProtocolli[i] = (byte)buf[idx++];
                for (int i = 0; i < 16; i++) PrgCommMotiviChiamata[i] = (byte)buf[idx++];
                for (int i = 0; i < 16; i++) PrgCommGruppi[i] = (byte)buf[idx++];
                for (int i = 0; i < 48; i++) PrgCommSmsTextBase[i] = (byte)buf[idx++];
                PrgCommChiamateVocali = (byte)buf[idx++];
                PrgCommTempoTrasmissione = (byte)buf[idx++];
                PrgCommTentativiTrasmissione = (byte)buf[idx++];
                PrgCommTipoArresto = (byte)buf[idx++];
                PrgCommAbilitatiSopravvivenza = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgCommInvioSopravvivenza = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgCommOperatoreCredito = (byte)buf[idx++];
                PrgCommCountdownPrepagata = (byte)buf[idx++];
                PrgCommFlags = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgCommRapina = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgCommRapinaOut = (byte)buf[idx++];
                PrgCommGuastoOut = (byte)buf[idx++];
                PrgCommPrepayedOut = (byte)buf[idx++];
                PrgCommVolume = (byte)buf[idx++];
                PrgCommAbilitatiComandiSms = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                // PrgCommNumeroGestore is read as a 10-byte run at offset + 6872.
                for (int i = 0; i < 10; i++) PrgCommNumeroGestore[i] = (byte)buf[idx++];
                PrgCommAbilitatiGprs = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgCommParziali = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgCommLimitazioneChiamate = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgCommTempoLimitazioneChiamate = (byte)buf[idx++];
                PrgLingua = (byte)buf[idx++];
                // The two 32-byte arrays are read at offset + 6890 and offset + 6922.
                for (int i = 0; i < 32; i++) PrgCommAccessPointName[i] = (byte)buf[idx++];
                for (int i = 0; i < 32; i++) PrgCommDynaDnsService[i] = (byte)buf[idx++];
                PrgCommServerPort = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgCommAbilitatiSmsCheck = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgCommPeriodoAccensioni = (byte)buf[idx++];
                PrgCommOraAccensioni = (byte)buf[idx++];
                PrgCommGiornoAccensioni = (byte)buf[idx++];
                PrgCommAccensioniAttesa = (byte)buf[idx++];
                // The dummy byte at offset + 6962 is consumed so the display and speaker fields
                // keep their positions.
                PrgDummy1 = (byte)buf[idx++];
                PrgDisplayContrasto = (byte)buf[idx++];
                PrgAltoparlanteVolumeSirena = (byte)buf[idx++];
                PrgAltoparlanteVolumeAnnunci = (byte)buf[idx++];
                PrgAltoparlanteVolumeCortesia = (byte)buf[idx++];
                PrgAltoparlanteDummy1 = (byte)buf[idx++];
                PrgAltoparlanteFlags = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgAltoparlanteTempoAllarme = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgModuliConnessi = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                // The 15 bytes of PrgTastiIcona are read from offset + 6974.
                for (int i = 0; i < 15; i++) PrgTastiIcona[i] = (byte)buf[idx++];
                PrgVariFlags = (byte)buf[idx++];
                for (int i = 0; i < 6; i++) PrgAttivazioniRapide[i] = (byte)buf[idx++];
                PrgUsciteTamperCentrale = (byte)buf[idx++];
                PrgEmulazioneAllarmeGenerico = (byte)buf[idx++];
                PrgEmulazioneAllarmeIncendio = (byte)buf[idx++];
                PrgEmulazioneAllarmeMedico = (byte)buf[idx++];
                PrgEmulazioneAllarmeAllagamento = (byte)buf[idx++];
                PrgEmulazioneAllarmeGas = (byte)buf[idx++];
                // The Wlink fields start at offset + 7002.
                PrgWlinkSiteCode = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                PrgWlinkFlags = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                for (int i = 0; i < 6; i++) PrgWlinkRepeaters[i] = (byte)buf[idx++];
                // The loop nesting, with i outer and j inner, must match the nesting in GetData,
                // or the rows of PrgWlinkRepeaterPaths would come back transposed in order.
                for (int i = 0; i < 16; i++)
                    for (int j = 0; j < 6; j++) PrgWlinkRepeaterPaths[i, j] = (byte)buf[idx++];
                for (int i = 0; i < 16; i++) { PrgWlinkSireneIndirizzo[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
                for (int i = 0; i < 16; i++) PrgWlinkSireneTipo[i] = (byte)buf[idx++];
                for (int i = 0; i < 16; i++) PrgWlinkSirenePaths[i] = (byte)buf[idx++];
                for (int i = 0; i < 16; i++) PrgWlinkSireneFlags[i] = (byte)buf[idx++];
                for (int i = 0; i < 16; i++) { PrgWlinkTerminaliIndirizzo[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
                for (int i = 0; i < 16; i++) PrgWlinkTerminaliTipo[i] = (byte)buf[idx++];
                for (int i = 0; i < 16; i++) PrgWlinkTerminaliFlags[i] = (byte)buf[idx++];
                // The C1 and C2 group arrays are read at offset + 7252 and offset + 7332.
                for (int i = 0; i < 80; i++) PrgCanaleGruppiC1[i] = (byte)buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleGruppiC2[i] = (byte)buf[idx++];
                // PrgCanaleNomeC1 takes 1280 bytes from offset + 7412, filled row by row.
                // PrgCanaleNomeC2 follows at offset + 8692 with the same nesting.
                for (int i = 0; i < 80; i++)
                    for (int j = 0; j < 16; j++) PrgCanaleNomeC1[i, j] = (byte)buf[idx++];
                for (int i = 0; i < 80; i++)
                    for (int j = 0; j < 16; j++) PrgCanaleNomeC2[i, j] = (byte)buf[idx++];
                // The attribute arrays are read at offset + 9972 and offset + 10052.
                for (int i = 0; i < 80; i++) PrgCanaleAttributiC1[i] = (byte)buf[idx++];
                for (int i = 0; i < 80; i++) PrgCanaleAttributiC2[i] = (byte)buf[idx++];
                for (int i = 0; i < 16; i++) PrgGruppiTerminaliWlink[i] = (byte)buf[idx++];
                for (int i = 0; i < 16; i++) PrgContactIdTcp[i] = (byte)buf[idx++];
                // PrgTcpUdpPort is read as 16 UInt16 values from offset + 10164.
                for (int i = 0; i < 16; i++) { PrgTcpUdpPort[i] = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2; }
                PrgXapeWlinkParziale = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;
                // This last read consumes the bytes at offset + 10198 and offset + 10199.
                PrgWlinkProtocol = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN); idx += 2;

            } catch (Exception)
            {
                // Fields filled before the failing access keep their new values, and the rest keep
                // their old ones. A false result can therefore leave the object partly updated,
                // and it does not say where the read stopped.
                return false;
            }
            // true means all 10200 bytes were copied. No value is range-checked.
            return true;
        }

        /// <summary>
        /// GetData builds a new array on each call and fills it from index 0. It has no offset
        /// parameter and no try block, so an exception thrown here, for instance from a public
        /// array replaced by a shorter one, reaches the caller.
        /// </summary>
        public byte[] GetData()
        {
            // 16384 exceeds the 10200 bytes written, so indexes 10200 to 16383 keep the zero value
            // that new arrays start with.
            byte[] buf = new byte[16384];
            int idx = 0;

            for (int i = 0; i < 48; i++) buf[idx++] = PrgNomeSistema[i];
            for (int i = 0; i < 20; i++) buf[idx++] = PrgNomeInstallatore[i];

            // Utils.UInt16ToBytes is given buf by ref and idx by value, and the cursor is moved by
            // 2 after each call, mirroring ReadData.
            for (int i = 0; i < 80; i++) { Utils.UInt16ToBytes(ref buf, idx, PrgCanaleIndirizzo[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleDispositivo[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleAttivazione[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleGruppi[i];
            // The 2560-byte PrgCanaleNome is written as one run at index 468, matching the read.
            for (int i = 0; i < 2560; i++) buf[idx++] = PrgCanaleNome[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleUscita[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleUscitaTamper[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleStato[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleAutoesclusione[i];
            for (int i = 0; i < 80; i++) { Utils.UInt16ToBytes(ref buf, idx, PrgCanaleInibizione[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleTempoUscita[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleTempoIngresso[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleUscitaPreallarme[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleUscitaCortesia[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleAllarmeParziale[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleUscitaParziale[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleSupervisione[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleAttributi[i];

            // The four-entry block is written from index 4148.
            for (int i = 0; i < 4; i++) buf[idx++] = PrgLineaAttivazione[i];
            for (int i = 0; i < 4; i++) buf[idx++] = PrgLineaGruppi[i];
            for (int i = 0; i < 128; i++) buf[idx++] = PrgLineaNome[i];
            for (int i = 0; i < 4; i++) buf[idx++] = PrgLineaUscita[i];
            for (int i = 0; i < 4; i++) buf[idx++] = PrgLineaStato[i];
            for (int i = 0; i < 4; i++) buf[idx++] = PrgLineaAutoesclusione[i];
            for (int i = 0; i < 4; i++) { Utils.UInt16ToBytes(ref buf, idx, PrgLineaInibizione[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 4; i++) buf[idx++] = PrgLineaTempoUscita[i];
            for (int i = 0; i < 4; i++) buf[idx++] = PrgLineaTempoIngresso[i];
            for (int i = 0; i < 4; i++) buf[idx++] = PrgLineaUscitaPreallarme[i];
            for (int i = 0; i < 4; i++) buf[idx++] = PrgLineaAttributi[i];

            // UInt32 values are written with a 4-byte step, starting at index 4320.
            for (int i = 0; i < 32; i++) { Utils.UInt32ToBytes(ref buf, idx, PrgCodiceNumero[i], TypeEndian.LITTLE_ENDIAN); idx += 4; }
            for (int i = 0; i < 512; i++) buf[idx++] = PrgCodiceNome[i];
            for (int i = 0; i < 32; i++) { Utils.UInt32ToBytes(ref buf, idx, PrgCodiceLivelloAccesso[i], TypeEndian.LITTLE_ENDIAN); idx += 4; }
            for (int i = 0; i < 32; i++) buf[idx++] = PrgCodiceAbbinamentoGruppi[i];
            for (int i = 0; i < 32; i++) buf[idx++] = PrgCodiceGruppiParziale1[i];
            for (int i = 0; i < 32; i++) buf[idx++] = PrgCodiceGruppiParziale2[i];
            for (int i = 0; i < 32; i++) buf[idx++] = PrgCodiceUscite[i];
            for (int i = 0; i < 32; i++) buf[idx++] = PrgCodiceUscitaTastoParziale1[i];
            for (int i = 0; i < 32; i++) buf[idx++] = PrgCodiceUscitaTastoParziale2[i];
            for (int i = 0; i < 32; i++) { Utils.UInt16ToBytes(ref buf, idx, PrgCodiceAttributiUscite[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 32; i++) buf[idx++] = PrgCodiceGiorniBlocco[i];
            for (int i = 0; i < 32; i++) buf[idx++] = PrgCodiceGiorniPermesso[i];
            for (int i = 0; i < 32; i++) { Utils.UInt16ToBytes(ref buf, idx, PrgCodiceFlags[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 32; i++) { Utils.UInt16ToBytes(ref buf, idx, PrgCodiceAttivoDa[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 32; i++) { Utils.UInt16ToBytes(ref buf, idx, PrgCodiceAttivoA[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }

            // The eight-entry block is written from index 5600.
            for (int i = 0; i < 256; i++) buf[idx++] = PrgNomiGruppi[i];
            for (int i = 0; i < 8; i++) buf[idx++] = PrgAttributiGruppi[i];
            for (int i = 0; i < 128; i++) buf[idx++] = PrgAndGruppi[i];
            for (int i = 0; i < 8; i++) { Utils.UInt16ToBytes(ref buf, idx, PrgTempoAndGruppi[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 8; i++) buf[idx++] = PrgMinimoAndCanaliGruppi[i];
            for (int i = 0; i < 8; i++) { Utils.UInt16ToBytes(ref buf, idx, PrgAutoriattivazioneGruppi[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 8; i++) buf[idx++] = PrgUsciteAllarmeGruppi[i];
            for (int i = 0; i < 8; i++) buf[idx++] = PrgUsciteGruppi[i];

            // The radio scalars are written from index 6048.
            Utils.UInt16ToBytes(ref buf, idx, PrgRadioSetup, TypeEndian.LITTLE_ENDIAN); idx += 2;
            Utils.UInt16ToBytes(ref buf, idx, PrgRadioCommandsAddress, TypeEndian.LITTLE_ENDIAN); idx += 2;
            Utils.UInt16ToBytes(ref buf, idx, PrgRadioFlags, TypeEndian.LITTLE_ENDIAN); idx += 2;
            buf[idx++] = PrgRadioUscitaSupervisioni;
            buf[idx++] = PrgRadioUscitaPanico;
            buf[idx++] = PrgRadioUscitaRadiocheck;
            buf[idx++] = PrgRadioUscitaMascheramento;
            buf[idx++] = PrgRadioUscitaCodiciFalsi;
            buf[idx++] = PrgRadioUscitaVariazioneStato;
            Utils.UInt16ToBytes(ref buf, idx, PrgRadioTempoAllarmeSirene, TypeEndian.LITTLE_ENDIAN); idx += 2;
            buf[idx++] = PrgRadioSupervisioneSirena;
            buf[idx++] = PrgRadioUscitaTamperPeriferiche;
            buf[idx++] = PrgRadioGruppiOnRadiopad;
            buf[idx++] = PrgRadioGruppiParziale1Radiopad;
            buf[idx++] = PrgRadioGruppiParziale2Radiopad;
            // RadioDummy1 is written back at index 6067, so a buffer produced here keeps every
            // later field where ReadData expects it.
            buf[idx++] = RadioDummy1;
            buf[idx++] = PrgBatteryVoltage;
            buf[idx++] = PrgPowerSupplyFlags;
            buf[idx++] = PrgUsciteAssenzaRete;
            buf[idx++] = PrgUsciteInsufBatteria;
            buf[idx++] = PrgUsciteBatteriePeriferiche;
            buf[idx++] = PrgPowerDummy1;
            // PrgRitardoAssenzaRete is written to indexes 6074 and 6075, after PrgPowerDummy1 at
            // 6073.
            Utils.UInt16ToBytes(ref buf, idx, PrgRitardoAssenzaRete, TypeEndian.LITTLE_ENDIAN); idx += 2;
            // The timer arrays are written from index 6076.
            for (int i = 0; i < 56; i++) { Utils.UInt16ToBytes(ref buf, idx, PrgEventoTimerSistema[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 56; i++) buf[idx++] = PrgGruppiTimerSistema[i];
            for (int i = 0; i < 56; i++) buf[idx++] = PrgTimerOnOff[i];
            for (int i = 0; i < 8; i++) buf[idx++] = PrgAnticipoSegnalazioneGruppiTimer[i];
            for (int i = 0; i < 8; i++) buf[idx++] = PrgUsciteAnticipoTimer[i];
            for (int i = 0; i < 2; i++) buf[idx++] = PrgGruppiPilota[i];
            for (int i = 0; i < 2; i++) buf[idx++] = PrgGruppiServi[i];
            for (int i = 0; i < 6; i++) buf[idx++] = PrgTipoOut[i];
            for (int i = 0; i < 6; i++) { Utils.UInt16ToBytes(ref buf, idx, PrgTempoOut[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            buf[idx++] = PrgProveCodicePermesse;
            buf[idx++] = PrgUsciteErroriCodice;

            // The communication fields are written from index 6340.
            for (int i = 0; i < 160; i++) buf[idx++] = PrgCommNumeriTelefonici[i];
            for (int i = 0; i < 256; i++) buf[idx++] = PrgCommNomiNumeriTelefonici[i];
            for (int i = 0; i < 16; i++) buf[idx++] = PrgCommProtocolli[i];
            for (int i = 0; i < 16; i++) buf[idx++] = PrgCommMotiviChiamata[i];
            for (int i = 0; i < 16; i++) buf[idx++] = PrgCommGruppi[i];
            for (int i = 0; i < 48; i++) buf[idx++] = PrgCommSmsTextBase[i];
            buf[idx++] = PrgCommChiamateVocali;
            buf[idx++] = PrgCommTempoTrasmissione;
            buf[idx++] = PrgCommTentativiTrasmissione;
            buf[idx++] = PrgCommTipoArresto;
            Utils.UInt16ToBytes(ref buf, idx, PrgCommAbilitatiSopravvivenza, TypeEndian.LITTLE_ENDIAN); idx += 2;
            Utils.UInt16ToBytes(ref buf, idx, PrgCommInvioSopravvivenza, TypeEndian.LITTLE_ENDIAN); idx += 2;
            buf[idx++] = PrgCommOperatoreCredito;
            buf[idx++] = PrgCommCountdownPrepagata;
            Utils.UInt16ToBytes(ref buf, idx, PrgCommFlags, TypeEndian.LITTLE_ENDIAN); idx += 2;
            Utils.UInt16ToBytes(ref buf, idx, PrgCommRapina, TypeEndian.LITTLE_ENDIAN); idx += 2;
            buf[idx++] = PrgCommRapinaOut;
            buf[idx++] = PrgCommGuastoOut;
            buf[idx++] = PrgCommPrepayedOut;
            buf[idx++] = PrgCommVolume;
            Utils.UInt16ToBytes(ref buf, idx, PrgCommAbilitatiComandiSms, TypeEndian.LITTLE_ENDIAN); idx += 2;
            for (int i = 0; i < 10; i++) buf[idx++] = PrgCommNumeroGestore[i];
            Utils.UInt16ToBytes(ref buf, idx, PrgCommAbilitatiGprs, TypeEndian.LITTLE_ENDIAN); idx += 2;
            Utils.UInt16ToBytes(ref buf, idx, PrgCommParziali, TypeEndian.LITTLE_ENDIAN); idx += 2;
            Utils.UInt16ToBytes(ref buf, idx, PrgCommLimitazioneChiamate, TypeEndian.LITTLE_ENDIAN); idx += 2;
            buf[idx++] = PrgCommTempoLimitazioneChiamate;
            buf[idx++] = PrgLingua;
            for (int i = 0; i < 32; i++) buf[idx++] = PrgCommAccessPointName[i];
            for (int i = 0; i < 32; i++) buf[idx++] = PrgCommDynaDnsService[i];
            Utils.UInt16ToBytes(ref buf, idx, PrgCommServerPort, TypeEndian.LITTLE_ENDIAN); idx += 2;
            Utils.UInt16ToBytes(ref buf, idx, PrgCommAbilitatiSmsCheck, TypeEndian.LITTLE_ENDIAN); idx += 2;
            buf[idx++] = PrgCommPeriodoAccensioni;
            buf[idx++] = PrgCommOraAccensioni;
            buf[idx++] = PrgCommGiornoAccensioni;
            buf[idx++] = PrgCommAccensioniAttesa;
            // PrgDummy1 is written at index 6962, as ReadData expects.
            buf[idx++] = PrgDummy1;
            buf[idx++] = PrgDisplayContrasto;
            buf[idx++] = PrgAltoparlanteVolumeSirena;
            buf[idx++] = PrgAltoparlanteVolumeAnnunci;
            buf[idx++] = PrgAltoparlanteVolumeCortesia;
            // PrgAltoparlanteDummy1 is written at index 6967.
            buf[idx++] = PrgAltoparlanteDummy1;
            Utils.UInt16ToBytes(ref buf, idx, PrgAltoparlanteFlags, TypeEndian.LITTLE_ENDIAN); idx += 2;
            Utils.UInt16ToBytes(ref buf, idx, PrgAltoparlanteTempoAllarme, TypeEndian.LITTLE_ENDIAN); idx += 2;
            Utils.UInt16ToBytes(ref buf, idx, PrgModuliConnessi, TypeEndian.LITTLE_ENDIAN); idx += 2;
            for (int i = 0; i < 15; i++) buf[idx++] = (byte)PrgTastiIcona[i];
            buf[idx++] = PrgVariFlags;
            for (int i = 0; i < 6; i++) buf[idx++] = PrgAttivazioniRapide[i];
            buf[idx++] = PrgUsciteTamperCentrale;
            buf[idx++] = PrgEmulazioneAllarmeGenerico;
            buf[idx++] = PrgEmulazioneAllarmeIncendio;
            buf[idx++] = PrgEmulazioneAllarmeMedico;
            buf[idx++] = PrgEmulazioneAllarmeAllagamento;
            buf[idx++] = PrgEmulazioneAllarmeGas;
            // The Wlink fields are written from index 7002.
            Utils.UInt16ToBytes(ref buf, idx, PrgWlinkSiteCode, TypeEndian.LITTLE_ENDIAN); idx += 2;
            Utils.UInt16ToBytes(ref buf, idx, PrgWlinkFlags, TypeEndian.LITTLE_ENDIAN); idx += 2;
            for (int i = 0; i < 6; i++) buf[idx++] = PrgWlinkRepeaters[i];
            // The row-major nesting here matches ReadData, so element [i, j] goes to 7012 + 6*i +
            // j.
            for (int i = 0; i < 16; i++)
                for (int j = 0; j < 6; j++) buf[idx++] = PrgWlinkRepeaterPaths[i, j];
            for (int i = 0; i < 16; i++) { Utils.UInt16ToBytes(ref buf, idx, PrgWlinkSireneIndirizzo[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 16; i++) buf[idx++] = PrgWlinkSireneTipo[i];
            for (int i = 0; i < 16; i++) buf[idx++] = PrgWlinkSirenePaths[i];
            for (int i = 0; i < 16; i++) buf[idx++] = PrgWlinkSireneFlags[i];
            for (int i = 0; i < 16; i++) { Utils.UInt16ToBytes(ref buf, idx, PrgWlinkTerminaliIndirizzo[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            for (int i = 0; i < 16; i++) buf[idx++] = PrgWlinkTerminaliTipo[i];
            for (int i = 0; i < 16; i++) buf[idx++] = PrgWlinkTerminaliFlags[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleGruppiC1[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleGruppiC2[i];
            // PrgCanaleNomeC1 is written row by row from index 7412, and PrgCanaleNomeC2 follows
            // at 8692.
            for (int i = 0; i < 80; i++)
                for (int j = 0; j < 16; j++) buf[idx++] = PrgCanaleNomeC1[i, j];
            for (int i = 0; i < 80; i++)
                for (int j = 0; j < 16; j++) buf[idx++] = PrgCanaleNomeC2[i, j];
            // The attribute arrays are written at indexes 9972 and 10052.
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleAttributiC1[i];
            for (int i = 0; i < 80; i++) buf[idx++] = PrgCanaleAttributiC2[i];
            for (int i = 0; i < 16; i++) buf[idx++] = PrgGruppiTerminaliWlink[i];
            for (int i = 0; i < 16; i++) buf[idx++] = PrgContactIdTcp[i];
            // The 16 UInt16 port values take indexes 10164 to 10195.
            for (int i = 0; i < 16; i++) { Utils.UInt16ToBytes(ref buf, idx, PrgTcpUdpPort[i], TypeEndian.LITTLE_ENDIAN); idx += 2; }
            Utils.UInt16ToBytes(ref buf, idx, PrgXapeWlinkParziale, TypeEndian.LITTLE_ENDIAN); idx += 2;
            // This write fills indexes 10198 and 10199, leaving idx at 10200. Nothing reads idx
            // afterwards.
            Utils.UInt16ToBytes(ref buf, idx, PrgWlinkProtocol, TypeEndian.LITTLE_ENDIAN); idx += 2;

            // Calling ReadData on this array with offset 0 reads each field from the same position
            // it was written to here.
            return buf;
        }
    }

}
