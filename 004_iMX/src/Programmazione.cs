/*
 * Holds the panel's programming as typed fields and converts it to and from the fixed 16,384-byte
 * image, together with the detector, terminal and siren blocks kept beside that image. Campi lists
 * every image field once. The nested Cursore walks that list either reading each field from a
 * buffer or writing it, so ReadData and GetData share one order. Sensori plays the same role for
 * the detector block exchanged by GetDatiRadio and SetDatiRadio. The terminal and siren slots are
 * private arrays reached only through the indexed Get/Set accessors or as whole blocks. Core holds
 * one instance as prog and takes model limits such as MaxCanali and MaxUtenti from these
 * constants.
 */
using System;

namespace iMX
{
    /// <summary>
    /// Programming image of the iMX/Gate panel: one field per item, laid out in the 16,384-byte
    /// image in the order of Campi. SoloLite.Programmazione is the template; the sizes here are the
    /// iMX ones (80 channels, 16 wired lines, 32 codes, 8 groups, 6 outputs, 16 Wlink sirens and
    /// terminals). ReadData and GetData walk the same list, so an image read and written back is
    /// unchanged. The Wlink radio data (detectors, terminals, sirens) are not part of the image:
    /// they travel after it, in the programming file and in the panel transfer (GetDatiRadio).
    /// </summary>
    public class Programmazione
    {
        /// <summary>
        /// ReadData uses this as the distance offset advances, and GetData uses it as the buffer
        /// size, whatever the fields in Campi occupy. Bytes between the last field and this length
        /// are skipped on read and left zero on write.
        /// </summary>
        public const int DIMENSIONE_IMMAGINE = 16384;
        /// <summary>
        /// Every array sized from these counts feeds Campi, so changing a count moves the offset of
        /// every later field, and images written before the change no longer read back field for
        /// field. Core's MaxCanali, MaxUtenti, MaxSireneWlink and similar limits return these
        /// values directly.
        /// </summary>
        public const int NUM_CANALI = 80;
        public const int NUM_LINEE = 16;
        public const int NUM_CODICI = 32;
        public const int NUM_GRUPPI = 8;
        public const int NUM_USCITE = 6;
        public const int NUM_WLINK = 16;
        public const int NUM_SIRENE_RS = 8;
        public const int NUM_TERMINALI_RS = 16;
        public const int NUM_IPLUS = 8;

        /// <summary>Bytes of one Wlink detector programming, of one Vision and one Starlight terminal, of one siren and one ID siren.</summary>
        public const int DIM_DETECTOR = 32, DIM_VISION = 128, DIM_STARLIGHT = 1024, DIM_SIRENA = 32, DIM_SIRENA_ID = 256;

        /// <summary>
        /// The image starts here. The 48-byte system name fills bytes 0..47 and the installer name
        /// fills 48..67, so PrgCanaleIndirizzo begins at byte 68.
        /// </summary>
        public byte[] PrgNomeSistema = new byte[48];
        public byte[] PrgNomeInstallatore = new byte[20];

        // Canali
        public UInt16[] PrgCanaleIndirizzo = new UInt16[NUM_CANALI];
        /// <summary>
        /// Per-channel arrays are stored one after another, not interleaved per channel. After the
        /// 160 bytes of PrgCanaleIndirizzo (68..227), this array fills 228..307,
        /// PrgCanaleAttivazione 308..387, PrgCanaleGruppi 388..467 and PrgCanaleNome 468..3027.
        /// </summary>
        public byte[] PrgCanaleDispositivo = new byte[NUM_CANALI];
        public byte[] PrgCanaleAttivazione = new byte[NUM_CANALI];
        public byte[] PrgCanaleGruppi = new byte[NUM_CANALI];
        /// <summary>32 bytes per channel.</summary>
        public byte[] PrgCanaleNome = new byte[NUM_CANALI * 32];
        public byte[] PrgCanaleUscita = new byte[NUM_CANALI];
        public byte[] PrgCanaleUscitaTamper = new byte[NUM_CANALI];
        public byte[] PrgCanaleStato = new byte[NUM_CANALI];
        public byte[] PrgCanaleAutoesclusione = new byte[NUM_CANALI];
        /// <summary>
        /// Written with Words, so this array takes 160 bytes of the image, twice the size of the
        /// one-byte-per-channel arrays around it.
        /// </summary>
        public UInt16[] PrgCanaleInibizione = new UInt16[NUM_CANALI];
        public byte[] PrgCanaleTempoUscita = new byte[NUM_CANALI];
        public byte[] PrgCanaleTempoIngresso = new byte[NUM_CANALI];
        public byte[] PrgCanaleUscitaPreallarme = new byte[NUM_CANALI];
        public byte[] PrgCanaleUscitaCortesia = new byte[NUM_CANALI];
        public byte[] PrgCanaleAllarmeParziale = new byte[NUM_CANALI];
        public byte[] PrgCanaleUscitaParziale = new byte[NUM_CANALI];
        public byte[] PrgCanaleSupervisione = new byte[NUM_CANALI];
        public byte[] PrgCanaleAttributi = new byte[NUM_CANALI];
        public byte[] PrgCanaleAttributiExt = new byte[NUM_CANALI];
        public byte[] PrgCanaleIntegrazioneImpulsi = new byte[NUM_CANALI];
        public byte[] PrgCanaleNumeroImpulsi = new byte[NUM_CANALI];
        public UInt16[] PrgCanaleRemWlink = new UInt16[NUM_CANALI];
        public byte[] PrgChannelPortType = new byte[NUM_CANALI];
        public byte[] PrgCanaleGruppiC1 = new byte[NUM_CANALI];
        public byte[] PrgCanaleGruppiC2 = new byte[NUM_CANALI];
        /// <summary>
        /// Channel n's 16 bytes sit at 16 × n inside this field's 1,280-byte block, because Cursore
        /// stores two-dimensional arrays row by row.
        /// </summary>
        public byte[,] PrgCanaleNomeC1 = new byte[NUM_CANALI, 16];
        public byte[,] PrgCanaleNomeC2 = new byte[NUM_CANALI, 16];
        public byte[] PrgCanaleAttributiC1 = new byte[NUM_CANALI];
        public byte[] PrgCanaleAttributiC2 = new byte[NUM_CANALI];

        // Linee filari
        public byte[] PrgLineaAttivazione = new byte[NUM_LINEE];
        public byte[] PrgLineaGruppi = new byte[NUM_LINEE];
        /// <summary>32 bytes per line.</summary>
        public byte[] PrgLineaNome = new byte[NUM_LINEE * 32];
        public byte[] PrgLineaUscita = new byte[NUM_LINEE];
        public byte[] PrgLineaStato = new byte[NUM_LINEE];
        public byte[] PrgLineaAutoesclusione = new byte[NUM_LINEE];
        public UInt16[] PrgLineaInibizione = new UInt16[NUM_LINEE];
        public byte[] PrgLineaTempoUscita = new byte[NUM_LINEE];
        public byte[] PrgLineaTempoIngresso = new byte[NUM_LINEE];
        public byte[] PrgLineaUscitaPreallarme = new byte[NUM_LINEE];
        public byte[] PrgLineaAttributi = new byte[NUM_LINEE];
        public byte[] PrgLineaAllarmeParziale = new byte[NUM_LINEE];
        public byte[] PrgLineaFlags = new byte[NUM_LINEE];
        public byte[] PrgLineaIntegrazioneImpulsi = new byte[NUM_LINEE];
        public byte[] PrgLineaNumeroImpulsi = new byte[NUM_LINEE];
        public UInt16[] PrgLineaRemWlink = new UInt16[NUM_LINEE];
        public byte[] PrgLineaTipo = new byte[NUM_LINEE];
        public byte[] PrgLineaUscitaCortesia = new byte[NUM_LINEE];
        public byte[] PrgLineaUscitaParziale = new byte[NUM_LINEE];
        public byte[] PrgLineaUscitaTamper = new byte[NUM_LINEE];
        public byte[] PrgLinePortType = new byte[NUM_LINEE];

        // Codici utente
        public UInt32[] PrgCodiceNumero = new UInt32[NUM_CODICI];
        /// <summary>16 bytes per code.</summary>
        public byte[] PrgCodiceNome = new byte[NUM_CODICI * 16];
        /// <summary>
        /// Written with Dwords like PrgCodiceNumero, so each entry takes four bytes of the image
        /// even though the constructor's default is only 3.
        /// </summary>
        public UInt32[] PrgCodiceLivelloAccesso = new UInt32[NUM_CODICI];
        public byte[] PrgCodiceAbbinamentoGruppi = new byte[NUM_CODICI];
        public byte[] PrgCodiceGruppiParziale1 = new byte[NUM_CODICI];
        public byte[] PrgCodiceGruppiParziale2 = new byte[NUM_CODICI];
        public byte[] PrgCodiceUscite = new byte[NUM_CODICI];
        public byte[] PrgCodiceUscitaTastoParziale1 = new byte[NUM_CODICI];
        public byte[] PrgCodiceUscitaTastoParziale2 = new byte[NUM_CODICI];
        public byte[] PrgCodiceGiorniBlocco = new byte[NUM_CODICI];
        public byte[] PrgCodiceGiorniPermesso = new byte[NUM_CODICI];
        /// <summary>
        /// These three are 16-bit per code; the constructor puts 65535 in both AttivoDa and AttivoA
        /// and leaves the flags at zero.
        /// </summary>
        public UInt16[] PrgCodiceFlags = new UInt16[NUM_CODICI];
        public UInt16[] PrgCodiceAttivoDa = new UInt16[NUM_CODICI];
        public UInt16[] PrgCodiceAttivoA = new UInt16[NUM_CODICI];

        // Gruppi
        /// <summary>32 bytes per group.</summary>
        public byte[] PrgNomiGruppi = new byte[NUM_GRUPPI * 32];
        public byte[] PrgAttributiGruppi = new byte[NUM_GRUPPI];
        /// <summary>16 bytes per group.</summary>
        public byte[] PrgAndGruppi = new byte[NUM_GRUPPI * 16];
        public UInt16[] PrgTempoAndGruppi = new UInt16[NUM_GRUPPI];
        public byte[] PrgMinimoAndCanaliGruppi = new byte[NUM_GRUPPI];
        public UInt16[] PrgAutoriattivazioneGruppi = new UInt16[NUM_GRUPPI];
        public byte[] PrgUsciteAllarmeGruppi = new byte[NUM_GRUPPI];
        public byte[] PrgUsciteGruppi = new byte[NUM_GRUPPI];

        // Timer e uscite
        public UInt16[] PrgEventoTimerSistema = new UInt16[56];
        /// <summary>
        /// The 56 timer slots are three parallel arrays indexed alike: a 16-bit word in
        /// PrgEventoTimerSistema, plus one byte here and one in PrgTimerOnOff.
        /// </summary>
        public byte[] PrgGruppiTimerSistema = new byte[56];
        public byte[] PrgTimerOnOff = new byte[56];
        public byte[] PrgAnticipoSegnalazioneGruppiTimer = new byte[NUM_GRUPPI];
        public byte[] PrgUsciteAnticipoTimer = new byte[NUM_GRUPPI];
        public byte[] PrgTipoOut = new byte[NUM_USCITE];
        public UInt16[] PrgTempoOut = new UInt16[NUM_USCITE];
        /// <summary>
        /// Six rows of 24 bytes, which is 144 bytes in the image, with output n's name starting 24
        /// × n bytes in.
        /// </summary>
        public byte[,] PrgOutputNames = new byte[NUM_USCITE, 24];
        /// <summary>
        /// Declaration order here has no effect on the image. Only the position of a field's call
        /// in Campi decides where its bytes land.
        /// </summary>
        public byte PrgOutputTcpDrive;
        public UInt16 PrgServiceTimeout;
        public byte PrgProveCodicePermesse;
        public byte PrgUsciteErroriCodice;
        public byte PrgUsciteTamperCentrale;

        // Alimentazione
        public byte PrgUsciteAssenzaRete;
        public byte PrgUsciteInsufBatteria;
        public byte PrgUsciteBatteriePeriferiche;
        /// <summary>
        /// One of the few 16-bit scalars in this section, so it takes two bytes, low byte first,
        /// right after the three one-byte output fields.
        /// </summary>
        public UInt16 PrgRitardoAssenzaRete;

        // Comunicatore
        /// <summary>16 numbers of 10 bytes, 16 names of 16 bytes.</summary>
        public byte[] PrgCommNumeriTelefonici = new byte[160];
        public byte[] PrgCommNomiNumeriTelefonici = new byte[256];
        public byte[] PrgCommProtocolli = new byte[16];
        public byte[] PrgCommMotiviChiamata = new byte[16];
        public byte[] PrgCommGruppi = new byte[16];
        public byte[] PrgCommPrioritaChiamata = new byte[16];
        public byte[] PrgCommSmsTextBase = new byte[48];
        public byte PrgCommChiamateVocali;
        public byte PrgCommTempoTrasmissione;
        public byte PrgCommTentativiTrasmissione;
        public byte PrgCommTipoArresto;
        public UInt16 PrgCommAbilitatiSopravvivenza;
        public UInt16 PrgCommInvioSopravvivenza;
        public UInt16 PrgCommAbilitatiRingSopravvivenza;
        public UInt16 PrgCommInvioRingSopravvivenza;
        public byte PrgCommOperatoreCredito;
        public byte PrgCommCountdownPrepagata;
        public UInt16 PrgCommFlags;
        public UInt16 PrgCommFlags2;
        public UInt16 PrgCommRapina;
        public byte PrgCommRapinaOut;
        public byte PrgCommGuastoOut;
        public byte PrgCommPrepayedOut;
        public byte PrgCommVolume;
        public UInt16 PrgCommAbilitatiComandiSms;
        public byte[] PrgCommNumeroGestore = new byte[10];
        public UInt16 PrgCommAbilitatiGprs;
        public UInt16 PrgCommAbilitatiAppCloud;
        public UInt16 PrgCommParziali;
        public UInt16 PrgCommLimitazioneChiamate;
        public byte PrgCommTempoLimitazioneChiamate;
        /// <summary>
        /// In the image this byte sits between PrgCommTempoLimitazioneChiamate and
        /// PrgCommAccessPointName, because that is where Campi handles it.
        /// </summary>
        public byte PrgLingua;
        public byte[] PrgCommAccessPointName = new byte[32];
        public byte[] PrgCommDynaDnsService = new byte[32];
        public UInt16 PrgCommAbilitatiSmsCheck;
        public byte PrgCommNumeroCentralino;
        public byte PrgCommRing;
        public byte PrgAttesaRisposta;
        public byte PrgGsmLteMode;
        public byte[] PrgSimPin = new byte[4];
        public byte[] PrgContactId = new byte[4];
        /// <summary>
        /// A fixed 16-byte array copied verbatim by Bytes, with no conversion; the same holds for
        /// PrgSimPin and PrgContactId.
        /// </summary>
        public byte[] PrgContactIdTcp = new byte[16];
        public byte GprsCloudKeepAlive;
        public byte LanCloudKeepAlive;

        // Display, altoparlante, varie
        public byte PrgDisplayContrasto;
        public byte PrgAltoparlanteVolumeSirena;
        public byte PrgAltoparlanteVolumeAnnunci;
        public UInt16 PrgAltoparlanteFlags;
        public UInt16 PrgAltoparlanteTempoAllarme;
        public byte[] PrgTastiIcona = new byte[15];
        public UInt16 PrgVariFlags;
        public UInt16 PrgVariFlags2;

        // Wlink
        public UInt16 PrgWlinkSiteCode;
        public UInt16 PrgWlinkProtocol;
        /// <summary>
        /// Core's MaxExtenderWlink returns GetLength(1) of this array, which is 6. Widening the
        /// second dimension therefore changes that limit and also grows the image by 16 bytes per
        /// added column.
        /// </summary>
        public byte[,] PrgWlinkRepeaterPaths = new byte[NUM_WLINK, 6];
        public UInt16[] PrgWlinkSireneIndirizzo = new UInt16[NUM_WLINK];
        public byte[] PrgWlinkSireneTipo = new byte[NUM_WLINK];
        public byte[] PrgWlinkSirenePaths = new byte[NUM_WLINK];
        public byte[] PrgWlinkSireneFlags = new byte[NUM_WLINK];
        /// <summary>
        /// Sixteen names of 24 bytes each, 384 bytes in all; PrgWlinkTerminalNames has the same
        /// shape.
        /// </summary>
        public byte[,] PrgWlinkSirenNames = new byte[NUM_WLINK, 24];
        public UInt16[] PrgWlinkTerminaliIndirizzo = new UInt16[NUM_WLINK];
        public byte[] PrgWlinkTerminaliTipo = new byte[NUM_WLINK];
        public byte[] PrgWlinkTerminaliFlags = new byte[NUM_WLINK];
        public byte[] PrgGruppiTerminaliWlink = new byte[NUM_WLINK];
        public byte[,] PrgWlinkTerminalNames = new byte[NUM_WLINK, 24];
        public UInt16 PrgXapeWlinkParziale;
        /// <summary>
        /// A 32-bit value written with Dword, unlike the 16-bit PrgXapeWlinkParziale before it, so
        /// the two take 2 and 4 bytes respectively.
        /// </summary>
        public UInt32 PrgXapeParziale;
        public UInt32 PrgBeepTerminali;
        public UInt16[] PrgRemWlinkIndirizzo = new UInt16[NUM_WLINK];
        public byte[] PrgRemWlinkOut = new byte[NUM_WLINK];
        public byte[] PrgRemWlinkPaths = new byte[NUM_WLINK];
        public byte[] PrgRemWlinkTipo = new byte[NUM_WLINK];
        public UInt16[] PrgAllarmeGruppiRemWlink = new UInt16[NUM_WLINK];
        public UInt16[] PrgStatoGruppiRemWlink = new UInt16[NUM_WLINK];

        // Periferiche RS-485 e I-plus
        public byte[] PrgGruppiTerminali = new byte[NUM_TERMINALI_RS];
        /// <summary>
        /// Sixteen rows of 24 bytes (384 bytes). PrgRsSirenNames and PrgIplusNames use the same row
        /// size with 8 rows each.
        /// </summary>
        public byte[,] PrgTerminalNames = new byte[NUM_TERMINALI_RS, 24];
        public byte[] PrgRsSirenGroups = new byte[NUM_SIRENE_RS];
        public byte[,] PrgRsSirenNames = new byte[NUM_SIRENE_RS, 24];
        /// <summary>
        /// Eight rows of 10 bytes, so unit n's ten bytes start at 10 × n within this field.
        /// </summary>
        public byte[,] PrgIplusLineaTipo = new byte[NUM_IPLUS, 10];
        public byte[,] PrgIplusNames = new byte[NUM_IPLUS, 24];

        // Rete
        public byte[] PrgTcpIpAddress = new byte[4];
        public byte[] PrgTcpIpSubNetMask = new byte[4];
        public byte[] PrgTcpIpDefaultGateway = new byte[4];
        public byte[] PrgTcpIpPrimaryDns = new byte[4];
        public byte[] PrgTcpIpSecondaryDns = new byte[4];
        public UInt16 PrgTcpIpFlags;
        public byte[] PrgTcpIpHostName = new byte[32];
        public UInt16 PrgTcpIpServerPort;
        /// <summary>
        /// Signed, but stored through a byte cast in Campi: -1 is written as 0xFF and reads back as
        /// -1.
        /// </summary>
        public sbyte PrgGmtTime;
        public byte[] PrgNtpServer = new byte[64];
        public byte[] PrgMlogicServer = new byte[64];
        public UInt16 PrgMlogicPort;
        public byte[] PrgSmtpServer = new byte[64];
        public UInt16 PrgSmtpPort;
        public byte[] PrgSmtpUser = new byte[64];
        public byte[] PrgSmtpPassword = new byte[32];
        public byte[] PrgSmtpSender = new byte[64];
        /// <summary>
        /// Eight rows of 64 bytes, 512 bytes of the image, followed by the eight-byte
        /// PrgSmtpMotiviInvio.
        /// </summary>
        public byte[,] PrgSmtpEmails = new byte[8, 64];
        public byte[] PrgSmtpMotiviInvio = new byte[8];
        public byte[] PrgWiFiSsid = new byte[32];
        public byte[] PrgWiFiPw = new byte[64];
        public byte[] PrgZenlelixApAddress = new byte[4];
        public byte PrgZenlelixApChannel;
        public byte[] PrgZenlelixWiFiSsid = new byte[32];
        public byte[] PrgZenlelixWiFiPw = new byte[64];
        public UInt32 PrgLancom_flags;
        public UInt16 PrgLancom_periodic_test;
        /// <summary>
        /// Each PrgLancom array indexed by server has four entries; the server names take 4 × 64 =
        /// 256 bytes.
        /// </summary>
        public byte[,] PrgLancom_server = new byte[4, 64];
        public UInt16[] PrgLancom_port = new UInt16[4];
        public byte[] PrgLancom_protocol = new byte[4];
        public byte[,] PrgLancom_id_contact = new byte[4, 6];
        public UInt32[] PrgLancom_server_flags = new UInt32[4];
        public UInt32[] PrgLancom_events = new UInt32[4];

        // Dati radio Wlink, fuori dall'immagine
        /// <summary>32 bytes per detector.</summary>
        public byte[] PrgWlinkDetectors = new byte[NUM_CANALI * DIM_DETECTOR];
        /// <summary>
        /// This array and the three around it are absent from Campi and travel only through
        /// Sensori, in the order programming, state, working hours, battery bits. The battery
        /// array's size NUM_CANALI / 8 is an integer division, exact for 80 channels (10 bytes).
        /// </summary>
        public byte[] StateWlinkDetectors = new byte[NUM_CANALI];
        /// <summary>4 bytes per detector, little-endian: hours in the low 24 bits, battery % in the high byte.</summary>
        public byte[] WorkinghoursWlinkDetectors = new byte[NUM_CANALI * 4];
        /// <summary>One bit per detector.</summary>
        public byte[] BatteryStateWlinkDetectors = new byte[NUM_CANALI / 8];
        /// <summary>One 1024-byte slot per RS terminal; a Vision terminal uses its first 128 bytes.</summary>
        byte[] terminali = new byte[NUM_TERMINALI_RS * DIM_STARLIGHT];
        /// <summary>One 256-byte slot per RS siren; a plain siren uses its first 32 bytes.</summary>
        byte[] sirene = new byte[NUM_SIRENE_RS * DIM_SIRENA_ID];

        /*************************************/
        /* FUNZIONI                          */
        /*************************************/

        /// <summary>
        /// An empty programming: every user code slot free (0xFFFFFFFF, with the values that
        /// ImxGate's CtlPrgUtenti.ResetDefault writes for a freed slot) and every timer event free
        /// (0xFFFF).
        /// </summary>
        public Programmazione()
        {
            // Every code slot gets the same defaults. Fields not set in this loop, such as
            // PrgCodiceGruppiParziale2, PrgCodiceUscite, PrgCodiceGiorniBlocco and PrgCodiceFlags,
            // stay zero.
            for (int i = 0; i < NUM_CODICI; i++)
            {
                PrgCodiceNumero[i] = 0xFFFFFFFF;
                // The ASCII name for slot i goes to i × 16. User 12 is "Utente 12", nine bytes
                // written from byte 176. CopyTo writes only the string's bytes, so the rest of the
                // 16-byte slot keeps its zeros.
                System.Text.Encoding.ASCII.GetBytes("Utente " + (i + 1)).CopyTo(PrgCodiceNome, i * 16);
                PrgCodiceLivelloAccesso[i] = 3;
                PrgCodiceAbbinamentoGruppi[i] = 3;
                // All eight bits set.
                PrgCodiceGiorniPermesso[i] = 0b11111111;
                PrgCodiceAttivoDa[i] = 65535;
                PrgCodiceAttivoA[i] = 65535;
                PrgCodiceGruppiParziale1[i] = 1;
            }
            // Fills all 56 timer events.
            Array.Fill(PrgEventoTimerSistema, (UInt16)0xFFFF);
        }

        /// <summary>
        /// Fills the fields from the image at buf[offset]; offset ends past the image. A buffer
        /// shorter than the image throws, with the fields before the failure already changed.
        /// </summary>
        public void ReadData(byte[] buf, ref int offset)
        {
            // The cursor starts at the caller's offset in read mode. Arrays are filled in place,
            // so references to them held elsewhere see the new values.
            Cursore c = new Cursore(buf, offset, false);
            Campi(c);
            // Offset advances by the full image size, not by the bytes Campi consumed, so anything
            // read next from the same buffer starts exactly 16,384 bytes after the old offset.
            offset += DIMENSIONE_IMMAGINE;
        }

        /// <summary>
        /// Writes every field into a new 16,384-byte image in the order ReadData reads them; the
        /// bytes past the last field stay zero.
        /// </summary>
        public byte[] GetData()
        {
            // A freshly allocated array is all zeros, which is why the padding after the last
            // field comes out zero.
            byte[] buf = new byte[DIMENSIONE_IMMAGINE];
            Campi(new Cursore(buf, 0, true));
            return buf;
        }

        /// <summary>
        /// The radio data kept beside the image, as three blocks: the Wlink detectors (programming,
        /// state, working hours, low batteries), the RS terminal slots, the RS siren slots.
        /// </summary>
        internal byte[][] GetDatiRadio()
        {
            // With 80 channels this is 2,560 + 80 + 320 + 10 = 2,970 bytes.
            byte[] sensori = new byte[PrgWlinkDetectors.Length + StateWlinkDetectors.Length + WorkinghoursWlinkDetectors.Length + BatteryStateWlinkDetectors.Length];
            // Sensori in write mode lays the four arrays out in the same order SetDatiRadio reads
            // them back.
            Sensori(new Cursore(sensori, 0, true));
            // The terminal and siren blocks are copies, so editing the returned arrays does not
            // alter the stored slots.
            return new byte[][] { sensori, (byte[])terminali.Clone(), (byte[])sirene.Clone() };
        }

        /// <summary>Inverse of GetDatiRadio.</summary>
        internal void SetDatiRadio(byte[] sensori, byte[] terminali, byte[] sirene)
        {
            // The sensori buffer must hold at least 2,970 bytes. If it is shorter, a copy throws
            // partway through, and the detector arrays read before that point are already
            // overwritten.
            Sensori(new Cursore(sensori, 0, false));
            // The this. qualifiers are needed because the parameters shadow the fields. Exactly
            // 16,384 bytes are copied into the existing array; a longer source's extra bytes are
            // ignored and a shorter one throws.
            Array.Copy(terminali, this.terminali, this.terminali.Length);
            // Copies exactly 2,048 bytes, the eight 256-byte siren slots, under the same length
            // rule as the terminal block.
            Array.Copy(sirene, this.sirene, this.sirene.Length);
        }

        /// <summary>
        /// One list serves both directions, which keeps GetDatiRadio and SetDatiRadio in agreement
        /// on order and sizes.
        /// </summary>
        void Sensori(Cursore c)
        {
            c.Bytes(PrgWlinkDetectors);
            c.Bytes(StateWlinkDetectors);
            c.Bytes(WorkinghoursWlinkDetectors);
            c.Bytes(BatteryStateWlinkDetectors);
        }

        /// <summary>
        /// Vision and Starlight programming share one 1,024-byte slot per terminal; index 3 starts
        /// at byte 3,072. The Vision getter returns only the first 128 bytes of that slot.
        /// </summary>
        public byte[] GetVisionProgramming(int index) { return Blocco(terminali, index * DIM_STARLIGHT, DIM_VISION); }
        /// <summary>
        /// Copies at most 128 bytes. Shorter data leaves the rest of those 128 bytes as they were,
        /// and bytes 128..1023 of the slot are never touched.
        /// </summary>
        public void SetVisionProgramming(int index, byte[] data) { Array.Copy(data, 0, terminali, index * DIM_STARLIGHT, Math.Min(data.Length, DIM_VISION)); }
        public byte[] GetStarlightProgramming(int index) { return Blocco(terminali, index * DIM_STARLIGHT, DIM_STARLIGHT); }
        public void SetStarlightProgramming(int index, byte[] data) { Array.Copy(data, 0, terminali, index * DIM_STARLIGHT, Math.Min(data.Length, DIM_STARLIGHT)); }
        /// <summary>
        /// Siren slots are 256 bytes apart, so index 2 starts at byte 512, and a plain siren reads
        /// only the first 32 bytes there.
        /// </summary>
        public byte[] GetSirenProgramming(int index) { return Blocco(sirene, index * DIM_SIRENA_ID, DIM_SIRENA); }
        public void SetSirenProgramming(int index, byte[] data) { Array.Copy(data, 0, sirene, index * DIM_SIRENA_ID, Math.Min(data.Length, DIM_SIRENA)); }
        public byte[] GetSirenProgrammingID(int index) { return Blocco(sirene, index * DIM_SIRENA_ID, DIM_SIRENA_ID); }
        public void SetSirenProgrammingID(int index, byte[] data) { Array.Copy(data, 0, sirene, index * DIM_SIRENA_ID, Math.Min(data.Length, DIM_SIRENA_ID)); }
        /// <summary>
        /// Detector slots are 32 bytes apart, so index 5 covers bytes 160..191 of
        /// PrgWlinkDetectors.
        /// </summary>
        public byte[] GetWlinkDetectorProgramming(int index) { return Blocco(PrgWlinkDetectors, index * DIM_DETECTOR, DIM_DETECTOR); }
        public void SetWlinkDetectorProgramming(int index, byte[] data) { Array.Copy(data, 0, PrgWlinkDetectors, index * DIM_DETECTOR, Math.Min(data.Length, DIM_DETECTOR)); }
        /// <summary>
        /// Reads bytes 4 × index onward; index 2 reads bytes 8..11. All 32 bits are returned, so
        /// the caller must mask off the high byte. For example, bytes 10 00 00 50 give 0x50000010:
        /// 16 hours in the low 24 bits and 0x50 (80) in the high byte.
        /// </summary>
        public uint GetWlinkDetectorWorkingHours(int index) { return Utils.BytesToUInt32(WorkinghoursWlinkDetectors, index * 4, TypeEndian.LITTLE_ENDIAN); }

        /// <summary>
        /// Returns a new array, so changing the result never writes back into the slot. A start or
        /// length past the end of src makes Array.Copy throw.
        /// </summary>
        static byte[] Blocco(byte[] src, int start, int len)
        {
            byte[] res = new byte[len];
            Array.Copy(src, start, res, 0, len);
            return res;
        }

        /// <summary>
        /// The image layout: each field once, in image order. Multi-byte values are little-endian;
        /// two-dimensional arrays are stored row by row.
        /// </summary>
        void Campi(Cursore c)
        {
            // Each call consumes its field's exact size at the cursor's current position.
            // Inserting, removing or reordering a call shifts every later field.
            c.Bytes(PrgNomeSistema);
            c.Bytes(PrgNomeInstallatore);

            // Channel n's address is at 68 + 2n. Channel 5 uses bytes 78..79, low byte first.
            c.Words(PrgCanaleIndirizzo);
            c.Bytes(PrgCanaleDispositivo);
            c.Bytes(PrgCanaleAttivazione);
            c.Bytes(PrgCanaleGruppi);
            c.Bytes(PrgCanaleNome);
            c.Bytes(PrgCanaleUscita);
            c.Bytes(PrgCanaleUscitaTamper);
            c.Bytes(PrgCanaleStato);
            c.Bytes(PrgCanaleAutoesclusione);
            c.Words(PrgCanaleInibizione);
            c.Bytes(PrgCanaleTempoUscita);
            c.Bytes(PrgCanaleTempoIngresso);
            c.Bytes(PrgCanaleUscitaPreallarme);
            c.Bytes(PrgCanaleUscitaCortesia);
            c.Bytes(PrgCanaleAllarmeParziale);
            c.Bytes(PrgCanaleUscitaParziale);
            c.Bytes(PrgCanaleSupervisione);
            c.Bytes(PrgCanaleAttributi);
            c.Bytes(PrgCanaleAttributiExt);
            c.Bytes(PrgCanaleIntegrazioneImpulsi);
            c.Bytes(PrgCanaleNumeroImpulsi);
            c.Words(PrgCanaleRemWlink);
            c.Bytes(PrgChannelPortType);
            c.Bytes(PrgCanaleGruppiC1);
            c.Bytes(PrgCanaleGruppiC2);
            // Each of these two goes element by element through Byte, 80 × 16 = 1,280 bytes
            // apiece.
            c.Bytes(PrgCanaleNomeC1);
            c.Bytes(PrgCanaleNomeC2);
            c.Bytes(PrgCanaleAttributiC1);
            c.Bytes(PrgCanaleAttributiC2);

            c.Bytes(PrgLineaAttivazione);
            c.Bytes(PrgLineaGruppi);
            c.Bytes(PrgLineaNome);
            c.Bytes(PrgLineaUscita);
            c.Bytes(PrgLineaStato);
            c.Bytes(PrgLineaAutoesclusione);
            c.Words(PrgLineaInibizione);
            c.Bytes(PrgLineaTempoUscita);
            c.Bytes(PrgLineaTempoIngresso);
            c.Bytes(PrgLineaUscitaPreallarme);
            c.Bytes(PrgLineaAttributi);
            c.Bytes(PrgLineaAllarmeParziale);
            c.Bytes(PrgLineaFlags);
            c.Bytes(PrgLineaIntegrazioneImpulsi);
            c.Bytes(PrgLineaNumeroImpulsi);
            c.Words(PrgLineaRemWlink);
            c.Bytes(PrgLineaTipo);
            c.Bytes(PrgLineaUscitaCortesia);
            c.Bytes(PrgLineaUscitaParziale);
            c.Bytes(PrgLineaUscitaTamper);
            c.Bytes(PrgLinePortType);

            // Thirty-two 4-byte codes, 128 bytes.
            c.Dwords(PrgCodiceNumero);
            c.Bytes(PrgCodiceNome);
            c.Dwords(PrgCodiceLivelloAccesso);
            c.Bytes(PrgCodiceAbbinamentoGruppi);
            c.Bytes(PrgCodiceGruppiParziale1);
            c.Bytes(PrgCodiceGruppiParziale2);
            c.Bytes(PrgCodiceUscite);
            c.Bytes(PrgCodiceUscitaTastoParziale1);
            c.Bytes(PrgCodiceUscitaTastoParziale2);
            c.Bytes(PrgCodiceGiorniBlocco);
            c.Bytes(PrgCodiceGiorniPermesso);
            c.Words(PrgCodiceFlags);
            c.Words(PrgCodiceAttivoDa);
            c.Words(PrgCodiceAttivoA);

            c.Bytes(PrgNomiGruppi);
            c.Bytes(PrgAttributiGruppi);
            c.Bytes(PrgAndGruppi);
            c.Words(PrgTempoAndGruppi);
            c.Bytes(PrgMinimoAndCanaliGruppi);
            c.Words(PrgAutoriattivazioneGruppi);
            c.Bytes(PrgUsciteAllarmeGruppi);
            c.Bytes(PrgUsciteGruppi);

            // 56 × 2 = 112 bytes, followed by the two 56-byte timer arrays.
            c.Words(PrgEventoTimerSistema);
            c.Bytes(PrgGruppiTimerSistema);
            c.Bytes(PrgTimerOnOff);
            c.Bytes(PrgAnticipoSegnalazioneGruppiTimer);
            c.Bytes(PrgUsciteAnticipoTimer);
            c.Bytes(PrgTipoOut);
            c.Words(PrgTempoOut);
            c.Bytes(PrgOutputNames);
            // The value is passed in and assigned back. In write mode the cursor returns it
            // unchanged; in read mode it returns the byte from the buffer. This is how one line
            // serves both directions.
            PrgOutputTcpDrive = c.Byte(PrgOutputTcpDrive);
            PrgServiceTimeout = c.Word(PrgServiceTimeout);
            PrgProveCodicePermesse = c.Byte(PrgProveCodicePermesse);
            PrgUsciteErroriCodice = c.Byte(PrgUsciteErroriCodice);
            PrgUsciteTamperCentrale = c.Byte(PrgUsciteTamperCentrale);

            PrgUsciteAssenzaRete = c.Byte(PrgUsciteAssenzaRete);
            PrgUsciteInsufBatteria = c.Byte(PrgUsciteInsufBatteria);
            PrgUsciteBatteriePeriferiche = c.Byte(PrgUsciteBatteriePeriferiche);
            PrgRitardoAssenzaRete = c.Word(PrgRitardoAssenzaRete);

            c.Bytes(PrgCommNumeriTelefonici);
            c.Bytes(PrgCommNomiNumeriTelefonici);
            c.Bytes(PrgCommProtocolli);
            c.Bytes(PrgCommMotiviChiamata);
            c.Bytes(PrgCommGruppi);
            c.Bytes(PrgCommPrioritaChiamata);
            c.Bytes(PrgCommSmsTextBase);
            PrgCommChiamateVocali = c.Byte(PrgCommChiamateVocali);
            PrgCommTempoTrasmissione = c.Byte(PrgCommTempoTrasmissione);
            PrgCommTentativiTrasmissione = c.Byte(PrgCommTentativiTrasmissione);
            PrgCommTipoArresto = c.Byte(PrgCommTipoArresto);
            PrgCommAbilitatiSopravvivenza = c.Word(PrgCommAbilitatiSopravvivenza);
            PrgCommInvioSopravvivenza = c.Word(PrgCommInvioSopravvivenza);
            PrgCommAbilitatiRingSopravvivenza = c.Word(PrgCommAbilitatiRingSopravvivenza);
            PrgCommInvioRingSopravvivenza = c.Word(PrgCommInvioRingSopravvivenza);
            PrgCommOperatoreCredito = c.Byte(PrgCommOperatoreCredito);
            PrgCommCountdownPrepagata = c.Byte(PrgCommCountdownPrepagata);
            PrgCommFlags = c.Word(PrgCommFlags);
            PrgCommFlags2 = c.Word(PrgCommFlags2);
            PrgCommRapina = c.Word(PrgCommRapina);
            PrgCommRapinaOut = c.Byte(PrgCommRapinaOut);
            PrgCommGuastoOut = c.Byte(PrgCommGuastoOut);
            PrgCommPrepayedOut = c.Byte(PrgCommPrepayedOut);
            PrgCommVolume = c.Byte(PrgCommVolume);
            PrgCommAbilitatiComandiSms = c.Word(PrgCommAbilitatiComandiSms);
            c.Bytes(PrgCommNumeroGestore);
            PrgCommAbilitatiGprs = c.Word(PrgCommAbilitatiGprs);
            PrgCommAbilitatiAppCloud = c.Word(PrgCommAbilitatiAppCloud);
            PrgCommParziali = c.Word(PrgCommParziali);
            PrgCommLimitazioneChiamate = c.Word(PrgCommLimitazioneChiamate);
            PrgCommTempoLimitazioneChiamate = c.Byte(PrgCommTempoLimitazioneChiamate);
            PrgLingua = c.Byte(PrgLingua);
            c.Bytes(PrgCommAccessPointName);
            c.Bytes(PrgCommDynaDnsService);
            PrgCommAbilitatiSmsCheck = c.Word(PrgCommAbilitatiSmsCheck);
            PrgCommNumeroCentralino = c.Byte(PrgCommNumeroCentralino);
            PrgCommRing = c.Byte(PrgCommRing);
            PrgAttesaRisposta = c.Byte(PrgAttesaRisposta);
            PrgGsmLteMode = c.Byte(PrgGsmLteMode);
            c.Bytes(PrgSimPin);
            c.Bytes(PrgContactId);
            c.Bytes(PrgContactIdTcp);
            GprsCloudKeepAlive = c.Byte(GprsCloudKeepAlive);
            LanCloudKeepAlive = c.Byte(LanCloudKeepAlive);

            PrgDisplayContrasto = c.Byte(PrgDisplayContrasto);
            PrgAltoparlanteVolumeSirena = c.Byte(PrgAltoparlanteVolumeSirena);
            PrgAltoparlanteVolumeAnnunci = c.Byte(PrgAltoparlanteVolumeAnnunci);
            PrgAltoparlanteFlags = c.Word(PrgAltoparlanteFlags);
            PrgAltoparlanteTempoAllarme = c.Word(PrgAltoparlanteTempoAllarme);
            c.Bytes(PrgTastiIcona);
            PrgVariFlags = c.Word(PrgVariFlags);
            PrgVariFlags2 = c.Word(PrgVariFlags2);

            PrgWlinkSiteCode = c.Word(PrgWlinkSiteCode);
            PrgWlinkProtocol = c.Word(PrgWlinkProtocol);
            // Sixteen rows of six bytes, 96 bytes, written row by row.
            c.Bytes(PrgWlinkRepeaterPaths);
            c.Words(PrgWlinkSireneIndirizzo);
            c.Bytes(PrgWlinkSireneTipo);
            c.Bytes(PrgWlinkSirenePaths);
            c.Bytes(PrgWlinkSireneFlags);
            c.Bytes(PrgWlinkSirenNames);
            c.Words(PrgWlinkTerminaliIndirizzo);
            c.Bytes(PrgWlinkTerminaliTipo);
            c.Bytes(PrgWlinkTerminaliFlags);
            c.Bytes(PrgGruppiTerminaliWlink);
            c.Bytes(PrgWlinkTerminalNames);
            PrgXapeWlinkParziale = c.Word(PrgXapeWlinkParziale);
            PrgXapeParziale = c.Dword(PrgXapeParziale);
            PrgBeepTerminali = c.Dword(PrgBeepTerminali);
            c.Words(PrgRemWlinkIndirizzo);
            c.Bytes(PrgRemWlinkOut);
            c.Bytes(PrgRemWlinkPaths);
            c.Bytes(PrgRemWlinkTipo);
            c.Words(PrgAllarmeGruppiRemWlink);
            c.Words(PrgStatoGruppiRemWlink);

            c.Bytes(PrgGruppiTerminali);
            c.Bytes(PrgTerminalNames);
            c.Bytes(PrgRsSirenGroups);
            c.Bytes(PrgRsSirenNames);
            c.Bytes(PrgIplusLineaTipo);
            c.Bytes(PrgIplusNames);

            c.Bytes(PrgTcpIpAddress);
            c.Bytes(PrgTcpIpSubNetMask);
            c.Bytes(PrgTcpIpDefaultGateway);
            c.Bytes(PrgTcpIpPrimaryDns);
            c.Bytes(PrgTcpIpSecondaryDns);
            PrgTcpIpFlags = c.Word(PrgTcpIpFlags);
            c.Bytes(PrgTcpIpHostName);
            PrgTcpIpServerPort = c.Word(PrgTcpIpServerPort);
            // The sbyte goes through byte both ways, so its bit pattern is kept: -1 is stored as
            // 0xFF.
            PrgGmtTime = (sbyte)c.Byte((byte)PrgGmtTime);
            c.Bytes(PrgNtpServer);
            c.Bytes(PrgMlogicServer);
            PrgMlogicPort = c.Word(PrgMlogicPort);
            c.Bytes(PrgSmtpServer);
            PrgSmtpPort = c.Word(PrgSmtpPort);
            c.Bytes(PrgSmtpUser);
            c.Bytes(PrgSmtpPassword);
            c.Bytes(PrgSmtpSender);
            // Eight 64-byte rows, 512 bytes.
            c.Bytes(PrgSmtpEmails);
            c.Bytes(PrgSmtpMotiviInvio);
            c.Bytes(PrgWiFiSsid);
            c.Bytes(PrgWiFiPw);
            c.Bytes(PrgZenlelixApAddress);
            PrgZenlelixApChannel = c.Byte(PrgZenlelixApChannel);
            c.Bytes(PrgZenlelixWiFiSsid);
            c.Bytes(PrgZenlelixWiFiPw);
            PrgLancom_flags = c.Dword(PrgLancom_flags);
            PrgLancom_periodic_test = c.Word(PrgLancom_periodic_test);
            c.Bytes(PrgLancom_server);
            c.Words(PrgLancom_port);
            c.Bytes(PrgLancom_protocol);
            c.Bytes(PrgLancom_id_contact);
            c.Dwords(PrgLancom_server_flags);
            // The last field of the image. Whatever remains up to 16,384 bytes is padding, which
            // ReadData skips and GetData leaves zero.
            c.Dwords(PrgLancom_events);
        }

        /// <summary>
        /// Walks a buffer field by field, either reading each field from it or writing it there,
        /// so ReadData and GetData share one list and cannot drift apart.
        /// </summary>
        sealed class Cursore
        {
            /// <summary>
            /// Not readonly, because Utils.UInt16ToBytes and UInt32ToBytes take the buffer by ref.
            /// </summary>
            byte[] buf;
            /// <summary>
            /// Fixed when the cursor is created: true writes fields into buf, false reads them from
            /// it. No call switches direction.
            /// </summary>
            readonly bool scrivi;
            /// <summary>
            /// Position of the next byte. Every call advances it by the field's size in either
            /// mode, which keeps the read and write walks aligned.
            /// </summary>
            int idx;

            public Cursore(byte[] buf, int idx, bool scrivi)
            {
                this.buf = buf;
                this.idx = idx;
                this.scrivi = scrivi;
            }

            public byte Byte(byte v)
            {
                // In read mode the argument is ignored and the buffer byte is returned instead.
                if (scrivi) buf[idx] = v; else v = buf[idx];
                idx++;
                return v;
            }

            public UInt16 Word(UInt16 v)
            {
                // Little-endian both ways: 0x1234 is written as 0x34 then 0x12, and those two
                // bytes read back as 0x1234.
                if (scrivi) Utils.UInt16ToBytes(ref buf, idx, v, TypeEndian.LITTLE_ENDIAN); else v = Utils.BytesToUInt16(buf, idx, TypeEndian.LITTLE_ENDIAN);
                idx += 2;
                return v;
            }

            public UInt32 Dword(UInt32 v)
            {
                // Same as Word but four bytes: 0x12345678 is stored as 78 56 34 12.
                if (scrivi) Utils.UInt32ToBytes(ref buf, idx, v, TypeEndian.LITTLE_ENDIAN); else v = Utils.BytesToUInt32(buf, idx, TypeEndian.LITTLE_ENDIAN);
                idx += 4;
                return v;
            }

            public void Bytes(byte[] a)
            {
                // Copies exactly a.Length bytes. In read mode it fills the caller's array in place
                // and never allocates a new one, so the field keeps its identity.
                if (scrivi) Array.Copy(a, 0, buf, idx, a.Length); else Array.Copy(buf, idx, a, 0, a.Length);
                idx += a.Length;
            }

            public void Bytes(byte[,] a)
            {
                // Row 0's columns come first, then row 1. Because this goes through Byte, a read
                // writes each element back into the array and a write stores each one and leaves
                // it unchanged.
                for (int i = 0; i < a.GetLength(0); i++)
                    for (int j = 0; j < a.GetLength(1); j++)
                        a[i, j] = Byte(a[i, j]);
            }

            public void Words(UInt16[] a)
            {
                // Each element is replaced by Word's result, which is the buffer value when
                // reading and the same value when writing.
                for (int i = 0; i < a.Length; i++) a[i] = Word(a[i]);
            }

            public void Dwords(UInt32[] a)
            {
                // Same pattern with four bytes per element.
                for (int i = 0; i < a.Length; i++) a[i] = Dword(a[i]);
            }
        }
    }
}
