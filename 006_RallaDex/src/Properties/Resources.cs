/*
 * Serves a fixed set of PNG pictures from the application's own resources under /Img/ as
 * System.Drawing bitmaps. Each property passes its own name to Immagine, which opens the resource
 * through a WPF pack URI and decodes it. Nothing is cached, so every read of a property decodes a
 * new Bitmap that the caller owns.
 */
using System.Windows;

namespace RallaDex.Properties
{
    /// <summary>
    /// Immagini dei riquadri, lette dalle risorse /Img/&lt;nome&gt;.png del programma.
    /// </summary>
    internal static class Resources
    {
        private static System.Drawing.Bitmap Immagine(string nome)
        {
            // The resource stream is left open because GDI+ needs a bitmap's source stream for as
            // long as the bitmap exists.
            return new System.Drawing.Bitmap(Application.GetResourceStream(new Uri("pack://application:,,,/Img/" + nome + ".png")).Stream);
        }

        internal static System.Drawing.Bitmap icons8_folder_120px_1 { get { return Immagine("icons8_folder_120px_1"); } }
        internal static System.Drawing.Bitmap Infinite_toon_256 { get { return Immagine("Infinite_toon_256"); } }
        internal static System.Drawing.Bitmap iMX_Plus_toon_256 { get { return Immagine("iMX_Plus_toon_256"); } }
        internal static System.Drawing.Bitmap Gate_toon_256 { get { return Immagine("Gate_toon_256"); } }
        internal static System.Drawing.Bitmap Solo_toon_256 { get { return Immagine("Solo_toon_256"); } }
        internal static System.Drawing.Bitmap WlinkBridge_toon_256 { get { return Immagine("WlinkBridge_toon_256"); } }
        internal static System.Drawing.Bitmap icons8_volume_medio_100 { get { return Immagine("icons8_volume_medio_100"); } }
        internal static System.Drawing.Bitmap icons8_video_100 { get { return Immagine("icons8_video_100"); } }
        internal static System.Drawing.Bitmap icons8_move_to_folder_96 { get { return Immagine("icons8_move_to_folder_96"); } }
    }
}
