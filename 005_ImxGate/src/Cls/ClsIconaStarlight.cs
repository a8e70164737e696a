using FendeLia;

namespace ImxGate.Cls
{
    /// <summary>
    /// Pairs a Starlight icon value with an image path and a description, all set by the
    /// constructor.
    /// </summary>
    public class ClsIconaStarlight
    {
        public PrgStarlight.enumIconeStarlight icona { get; set; }

        public string ImgPath { get; set; }

        public string Descrizione { get; set; } = null!;

        public ClsIconaStarlight(PrgStarlight.enumIconeStarlight icona,string imgPath,string descrizione)
        {
            this.icona = icona;
            this.ImgPath = imgPath;
            this.Descrizione = descrizione;
        }
    }
}
