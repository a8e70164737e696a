using TorvaVo.Cls;
using Xunit;
using static TorvaVo.Cls.ClsApplication;

namespace Tests.TorvaVo
{
    // The rules the peripheral windows rest on: how a group mask is shown, which options a
    // device type offers, which panel hides the RS-485 row, and how typed values are checked.
    public class ClsApplicationRulesTests
    {
        // Groups 1..8 are bits 1..8 (FrmSelezioneGruppi sets them so); bit 0 is not a group.
        [Fact]
        public void GroupString_ShowsBitsOneToEightAsGroupsOneToEight()
        {
            Assert.Equal("1-3-----", ClsApplication.GetGruppiString(0x0A));
            Assert.Equal("--------", ClsApplication.GetGruppiString(0x01));
            Assert.Equal("12345678", ClsApplication.GetGruppiString(0x1FE));
        }

        [Fact]
        public void DeviceTypeChecks_OfferEachOptionOnlyToTheModelsThatHaveIt()
        {
            Assert.True(ClsApplication.DetectorHasMems((byte)enumPeriferiche.MINIDOOR));
            Assert.False(ClsApplication.DetectorHasAntimask((byte)enumPeriferiche.MINIDOOR));
            Assert.True(ClsApplication.DetectorHasC1C2((byte)enumPeriferiche.RSBLOCK));
            Assert.False(ClsApplication.DetectorHasC1C2((byte)enumPeriferiche.MINIDOOR));
            Assert.True(ClsApplication.DetectorHasVibro((byte)enumPeriferiche.SIRIO_WLINK));
            Assert.True(ClsApplication.DetectorHasCamera((byte)enumPeriferiche.INNOVA_OUTDOOR_RS_OST));
            Assert.False(ClsApplication.DetectorHasCamera((byte)enumPeriferiche.INNOVA_OUTDOOR_RS_ST));
        }

        // FrmSceltaPeriferica hides the RS-485 row for Gate panels only.
        [Fact]
        public void PanelFamily_GateModelsAreGateAndUnknownIdsAreOther()
        {
            Assert.Equal(EnumTipoDevice.GATE, ClsApplication.TipoCentrale((int)enumPeriferiche.GATE_X1_ML));
            Assert.Equal(EnumTipoDevice.IMX, ClsApplication.TipoCentrale((int)enumPeriferiche.IMX_PRO));
            Assert.Equal(EnumTipoDevice.ALTRO, ClsApplication.TipoCentrale(250));
        }

        [Fact]
        public void TypedValues_FirmwareCodeAndLimitsFollowTheirRules()
        {
            Assert.False(ClsApplication.IsFirmwareUpdated(2, 10, 3, 0));
            Assert.True(ClsApplication.IsFirmwareUpdated(3, 0, 3, 0));
            // The Innova's BLE code: digits fill nibbles from the right, the rest stays F.
            Assert.Equal(0xFFFF1234u, ClsApplication.GetCodiceFromString("12a34"));
            // The dongle's system id typed by hand must be a number in 1000..65535.
            Assert.True(ClsApplication.CheckValueLimits("1000", 1000, 65535));
            Assert.False(ClsApplication.CheckValueLimits("999", 1000, 65535));
            Assert.False(ClsApplication.CheckValueLimits("12ab", 1000, 65535));
            // A decimal or an over-long number is refused, not thrown.
            Assert.False(ClsApplication.CheckValueLimits("1.5", 0, 100));
            Assert.False(ClsApplication.CheckValueLimits("99999999999", 1000, 65535));
        }
    }
}
