using System;
using Solo.Cls;
using Xunit;

namespace Tests.Solo
{
    // The rules of Solo's ClsApplication that the pages and dialogs rest on, on the Solo Lite
    // programming of ClsApplication.Centrale (one fresh core per test).
    public class ClsApplicationTests
    {
        public ClsApplicationTests()
        {
            ClsApplication.Centrale = new SoloLite.Core();
        }

        // The Comunicatore page and the phone dialog store numbers as packed digits in 10-byte slots.
        [Theory]
        [InlineData("0123456789", "0123456789")]
        [InlineData("+39 333", "")]          // a non-digit ends the number: "+" is the first character
        [InlineData("0123-456", "0123")]
        [InlineData("IP 192.168.001.010", "IP 192.168.001.010")]
        [InlineData("", "-")]                // empty is stored as a free slot
        [InlineData("12345678901234567890123", "12345678901234567890")]
        public void NumeroTelefonico_StoredAndReadBack(string typed, string shown)
        {
            ClsApplication.SetNumeroTelefonico(15, typed);
            Assert.Equal(shown, ClsApplication.GetNumeroTelefonico(15));
        }

        [Fact]
        public void NumeroTelefonicoLibero_IsTheFirstEmptySlot()
        {
            for (int i = 0; i < 16; i++)
                ClsApplication.SetNumeroTelefonico(i, "0612345");
            Assert.Equal(-1, ClsApplication.GetNumeroTelefonicoLibero());
            ClsApplication.SetNumeroTelefonico(7, "");
            Assert.Equal(7, ClsApplication.GetNumeroTelefonicoLibero());
        }

        // The Codici page types codes as digits; a free slot is 0xFFFFFFFF and a code is refused
        // when another slot holds it.
        [Fact]
        public void Codici_DigitsPackedAsTheyAreShown_AndDuplicatesFound()
        {
            Assert.Equal(0xFF123456u, ClsApplication.GetCodiceFromString("123456"));
            Assert.Equal("123456", ClsApplication.GetStringFromCodice(0xFF123456));
            Assert.Equal("-", ClsApplication.GetStringFromCodice(ClsApplication.GetCodiceFromString("")));
            Assert.False(ClsApplication.CodicePresente(0xFF123456));
            ClsApplication.Centrale.prog.PrgCodiceNumero[31] = ClsApplication.GetCodiceFromString("123456");
            Assert.True(ClsApplication.CodicePresente(0xFF123456));
        }

        [Fact]
        public void GruppiEUscite_ShowOneCharacterABit()
        {
            Assert.Equal("-23-----", ClsApplication.GetGruppiString(0x06));
            Assert.Equal("12345678", ClsApplication.GetGruppiString(0xFF));
            Assert.Equal("I-1-----", ClsApplication.GetUsciteString(0x05));
            Assert.Equal("-E----56", ClsApplication.GetUsciteString(0xC2));
            Assert.Equal("A-C---", ClsApplication.GetMotiviChiamata(0x05));
            // The communicator grid shows the protocol as the phone dialog stores it.
            Assert.Equal("TCP-UDP", ClsApplication.GetProtocolloChiamata(1));
        }

        // Names are stored in fixed slots: padded with NULs, cut one short of the slot to keep a
        // terminator.
        [Fact]
        public void Nomi_FixedLengthSlots()
        {
            Assert.Equal("Ingresso" + new string('\0', 24), ClsApplication.AdjustStringLength("Ingresso", 32));
            Assert.Equal(new string('x', 15) + "\0", ClsApplication.AdjustStringLength(new string('x', 40), 16));
            ClsApplication.SetChannelName(79, ClsApplication.AdjustStringLength("Finestra bagno", 32));
            Assert.Equal("Finestra bagno", ClsApplication.GetChannelName(79).Replace("\0", ""));
            ClsApplication.SetLineName(3, ClsApplication.AdjustStringLength("Porta", 32));
            Assert.Equal("Porta", ClsApplication.GetLineaName(3));
            // Solo Lite has four wired lines: an index past them is shown as a number.
            Assert.Equal("4", ClsApplication.GetLineaName(4));
        }

        [Theory]
        [InlineData("0", 0, 255, true)]
        [InlineData("255", 0, 255, true)]
        [InlineData("256", 0, 255, false)]
        [InlineData("12.5", 0, 255, false)]
        [InlineData("abc", 0, 255, false)]
        [InlineData("", 0, 255, false)]
        public void CheckValueLimits_BoundsInclusive_TextMustBeAnInteger(string text, int min, int max, bool ok)
        {
            Assert.Equal(ok, ClsApplication.CheckValueLimits(text, min, max));
        }

        // "Aggiungi" on the pages opens the first free slot, or nothing when all are taken.
        [Fact]
        public void PostiLiberi_FirstFreeSlotOrMinusOne()
        {
            Assert.Equal(0, ClsApplication.GetIndexCanaleLibero());
            for (int i = 0; i < 80; i++)
                ClsApplication.Centrale.prog.PrgCanaleDispositivo[i] = 13;
            Assert.Equal(-1, ClsApplication.GetIndexCanaleLibero());
            Assert.Equal(80, ClsApplication.GetNumCanaliOccupati());

            for (int i = 0; i < 4; i++)
                ClsApplication.Centrale.prog.PrgLineaGruppi[i] = 1;
            Assert.Equal(-1, ClsApplication.GetIndexLineaLibero());
            ClsApplication.Centrale.prog.PrgLineaGruppi[2] = 0;
            Assert.Equal(2, ClsApplication.GetIndexLineaLibero());

            ClsApplication.Centrale.prog.PrgWlinkSireneTipo[0] = 12;
            Assert.Equal(1, ClsApplication.GetIndexWlinkSirenLibero());
            Assert.Equal(1, ClsApplication.GetNumSireneWlink());
        }

        // The event memory window shows each record through the decoder and filters on its family.
        [Fact]
        public void Eventi_DecodedWithNamesAndFamily()
        {
            ClsApplication.SetChannelName(4, ClsApplication.AdjustStringLength("Garage", 32));
            ClsApplication.EventParseStruct e = ClsApplication.setSoloLiteEventStringWithEventCode(4, 4);
            Assert.Equal("Allarme canale:Garage", e.eventString.Replace("\0", ""));
            Assert.Equal(ClsApplication.EVT_ALARM, e.EvtFamiliy);

            // A detail outside the table it indexes shows "-".
            Assert.Equal("Allarme canale:-", ClsApplication.setSoloLiteEventStringWithEventCode(4, 200).eventString);
            Assert.Equal(ClsApplication.EVT_TECHNICALS, ClsApplication.setSoloLiteEventStringWithEventCode(18, 125).EvtFamiliy);
            Assert.Equal("Power up sistema", ClsApplication.setSoloLiteEventStringWithEventCode(66, 1).eventString);

            ClsApplication.EventParseStruct ignoto = ClsApplication.setSoloLiteEventStringWithEventCode(250, 3);
            Assert.Equal(0, ignoto.EvtFamiliy);
            Assert.Contains("250", ignoto.eventString);
        }

        [Theory]
        [InlineData(0u, "Lunedì 00:00")]
        [InlineData(2000u, "Martedì 09:20")]
        [InlineData(10079u, "Domenica 23:59")]
        public void Timer_MinutesOfTheWeekShownAsDayAndTime(uint minuti, string testo)
        {
            Assert.Equal(testo, ClsApplication.ConvertiMinutiSettimanaliInStringaGiornoOra(minuti));
        }
    }
}
