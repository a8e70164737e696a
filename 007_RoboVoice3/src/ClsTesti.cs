/*
 * Groups text records into ten shared static lists, one per category, each starting empty;
 * ClsTesto is the record type these lists hold, and its two-argument constructor fills in the id,
 * a number one higher and the text.
 */
using System.Collections.Generic;

namespace RoboVoice3;
public class ClsTesto
{
    public int IdRecord { get; set; }
    public int Numero { get; set; }
    public string? Testo { get; set; }
    public string? NomeFile { get; set; }
    public string? TestoProg { get; set; }
    public int Tipo { get; set; }
    public bool Wlink { get; set; }
    public string? Descrizione { get; set; }

    public ClsTesto() { }

    /// <summary>
    /// Leaves NomeFile, TestoProg and Descrizione null, Tipo 0 and Wlink false.
    /// </summary>
    public ClsTesto(int Id, string Stringa)
    {
        IdRecord  = Id;
        // Numero is one more than the id, so Id 0 gives Numero 1.
        Numero    = Id + 1;
        Testo     = Stringa;
    }
}

public static class ClsTesti
{
    /// <summary>
    /// The field is not readonly, so a caller can replace the whole list as well as change its
    /// contents.
    /// </summary>
    public static List<ClsTesto> Canali
        = new List<ClsTesto>();

    public static List<ClsTesto> Espansioni
        = new List<ClsTesto>();

    public static List<ClsTesto> Gruppi
        = new List<ClsTesto>();

    public static List<ClsTesto> Linee
        = new List<ClsTesto>();

    public static List<ClsTesto> PorteIO
        = new List<ClsTesto>();

    public static List<ClsTesto> Sirene
        = new List<ClsTesto>();

    public static List<ClsTesto> SireneWlink
        = new List<ClsTesto>();

    public static List<ClsTesto> Sistema
        = new List<ClsTesto>();

    public static List<ClsTesto> Utenti
        = new List<ClsTesto>();

    public static List<ClsTesto> Vocaboli
        = new List<ClsTesto>();
}
