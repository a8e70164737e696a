using FendeLia;

namespace ImxGate.Cls
{
    /// <summary>
    /// Pairs a Starlight icon value with an image path and a description, all set by the
    /// constructor.
    /// </summary>
    public class ClsIconaStarlight
    {
        /// <summary>
        /// Tasselli speciali della griglia icone: vuoto (nessuna icona) e "aggiungi" (un codice che
        /// nessuna icona usa).
        /// </summary>
        public static class eTipoPulsante
        {
            public const PrgStarlight.enumIconeStarlight Empty = PrgStarlight.enumIconeStarlight.NESSUNA_ICONA;
            public const PrgStarlight.enumIconeStarlight Add = (PrgStarlight.enumIconeStarlight)0xFF;
        }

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
