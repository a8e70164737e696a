/*
 * Renders the text to a 512×512 BGRA32 pixel buffer with GeneraQRCodePixel, decodes it with ZXing
 * and checks that the same text comes back as a QR code.
 */
using RallaDex.Cls;
using Xunit;
using ZXing;

namespace Tests.RallaDex
{
    public class QrCodeTests
    {
        [Fact]
        public void TheQrCodeHoldsThePanelText()
        {
            string testo = "UID:10.0.0.1NAM:CasaPSW:segretaKEY:abc";
            var px = ClsApplication.GeneraQRCodePixel(testo);
            Assert.Equal(512, px.Width);
            Assert.Equal(512, px.Height);
            Result letto = new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(px.Pixels, px.Width, px.Height, RGBLuminanceSource.BitmapFormat.BGRA32));
            Assert.Equal(testo, letto.Text);
            Assert.Equal(BarcodeFormat.QR_CODE, letto.BarcodeFormat);
        }
    }
}
