using ZXing;
using ZXing.QrCode;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace RallaDex.Cls
{
    public static class ClsApplication
    {
        public static string? FileRootFolder;
        public static int Language;
        public static int Theme;

        /// <summary>
        /// Re-encodes the image as PNG into memory and hands that stream to the WPF decoder.
        /// </summary>
        public static BitmapImage? ConvertImage(System.Drawing.Image myImg)
        {
            if (myImg == null)
                return null;

            System.Drawing.Image img = myImg;
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            MemoryStream ms = new MemoryStream();

            img.Save(ms, ImageFormat.Png);
            // Save leaves the position at the end; without rewinding, the decoder would find no
            // data.
            ms.Seek(0, SeekOrigin.Begin);
            image.StreamSource = ms;
            image.EndInit();
            return image;
        }
        public static BitmapImage? GeneraQRCode(string Testo)
        {
            BarcodeWriter barcodeWriter = new BarcodeWriter();
            barcodeWriter.Format = BarcodeFormat.QR_CODE;
            // The bitmap is always 512 by 512 pixels, whatever the text length.
            barcodeWriter.Options.Height = 512;
            barcodeWriter.Options.Width = 512;
            return ConvertImage(barcodeWriter.Write(Testo));
        }
    }
}
