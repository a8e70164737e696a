using ZXing;
using ZXing.Rendering;

namespace RallaDex.Cls
{
    public static partial class ClsApplication
    {
        /// <summary>
        /// The QR code of the text as 32-bit BGRA pixels, 512 by 512.
        /// </summary>
        public static PixelData GeneraQRCodePixel(string Testo)
        {
            BarcodeWriterPixelData barcodeWriter = new BarcodeWriterPixelData();
            barcodeWriter.Format = BarcodeFormat.QR_CODE;
            // The bitmap is always 512 by 512 pixels, whatever the text length.
            barcodeWriter.Options.Height = 512;
            barcodeWriter.Options.Width = 512;
            return barcodeWriter.Write(Testo);
        }
    }
}
