/*
 * Converts GDI+ images into WPF bitmaps, turns QR pixel data into a WPF bitmap, and keeps app-wide
 * settings as static fields.
 */
using ZXing;
using ZXing.QrCode;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace RallaDex.Cls
{
    public static partial class ClsApplication
    {
        public static string? FileRootFolder;
        public static int Language;
        public static int Theme;

        public static BitmapImage? ConvertImage(System.Drawing.Image myImg)
        {
            if (myImg == null)
                return null;

            System.Drawing.Image img = myImg;
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            MemoryStream ms = new MemoryStream();

            img.Save(ms, ImageFormat.Png);
            // Save leaves the position at the end; rewinding lets EndInit decode from the first
            // byte.
            ms.Seek(0, SeekOrigin.Begin);
            image.StreamSource = ms;
            image.EndInit();
            return image;
        }
        public static BitmapSource? GeneraQRCode(string Testo)
        {
            ZXing.Rendering.PixelData px = GeneraQRCodePixel(Testo);
            // Bgra32 uses four bytes per pixel, so a 100-pixel-wide code has a 400-byte stride.
            return BitmapSource.Create(px.Width, px.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, px.Pixels, px.Width * 4);
        }
    }
}
