using System;

namespace FendeLia;

// Definizioni per gestire la programmazione di lettore Vision
public class PrgWlinkVision
{
    // Definizioni flag di configurazione
    // Utilizzati in fase di lettura/scrittura della configurazione
    // Per evitare problemi nel caso in cui cambi l'ordine dei
    // campi all'interno della memoria utilizza masche di bit
    public enum EnumFlags
    {
        SOLO_STANDALONE_MODE = 0x0001,
        USE_PROXY_READER = 0x0002,
        TAMPER_EXCLUSION = 0x0004,
        PROVA_CONNESSIONE_DIRETTA = 0x0008
    }

    public ushort IdSistema { get; set; }
    public ushort IdPeriferica { get; set; }
    public byte[] Routers1 { get; set; }
    public byte[] Routers2 { get; set; }
    public byte[] Routers3 { get; set; }
    public byte[] Routers4 { get; set; }
    public ushort Flags { get; set; }
    public byte Volume { get; set; }
    public byte Contrasto { get; set; }
    public byte[] Icone1 { get; set; }
    public byte[] Icone2 { get; set; }
    public byte Personalizzazione { get; set; }

    /// <summary>
    /// Backing buffer that GetProgramming writes into and returns, so bytes past the known fields
    /// keep the values they were given.
    /// </summary>
    byte[] buf;
    // Contruttore: se passato un buffer lo utilizzo per impostare la programmazione dell'oggetto, altrimenti uso valori di default
    public PrgWlinkVision(byte[]? prg = null)
    {
        Routers1 = new byte[6];
        Routers2 = new byte[6];
        Routers3 = new byte[6];
        Routers4 = new byte[6];
        Icone1 = new byte[5];
        Icone2 = new byte[5];
        if (prg != null)  // buffer di programmazione passato in ingresso
        {
            // The caller's array is kept, not copied: later GetProgramming calls overwrite it in
            // place.
            buf = prg;
            SetProgramming(prg);
        }
        else
        {
            // Alloco un buffer di 1024 byte
            buf = new byte[1024];
            IdSistema = 6795;
            IdPeriferica = 512;
            for (var i = 0; i < 6; i++)
                Routers1[i] = 0;
            for (var i = 0; i < 6; i++)
                Routers2[i] = 0;
            for (var i = 0; i < 6; i++)
                Routers3[i] = 0;
            for (var i = 0; i < 6; i++)
                Routers4[i] = 0;
            Flags = 0;
            Volume = 2;
            Contrasto = 8;
            Icone1[0] = 18; Icone1[1] = 19; Icone1[2] = 21; Icone1[3] = 22; Icone1[4] = 9;
            Icone2[0] = 14; Icone2[1] = 15; Icone2[2] = 12; Icone2[3] = 16; Icone2[4] = 13;
        }
    }
    /// <summary>
    /// Needs at least 51 bytes: 4 id bytes, 24 router bytes, 2 flag bytes, volume, contrast, 10
    /// icon bytes and Personalizzazione.
    /// </summary>
    public void SetProgramming(byte[] prg)
    {
        // Popolo le variabili in base agli elementi ricevuti in ingresso
        int pos = 0;
        IdSistema = (ushort)((prg[pos++]) | (prg[pos++] << 8));
        IdPeriferica = (ushort)((prg[pos++]) | (prg[pos++] << 8));
        for (var i = 0; i < 6; i++)
            Routers1[i] = prg[pos++];
        for (var i = 0; i < 6; i++)
            Routers2[i] = prg[pos++];
        for (var i = 0; i < 6; i++)
            Routers3[i] = prg[pos++];
        for (var i = 0; i < 6; i++)
            Routers4[i] = prg[pos++];
        Flags = (ushort)((prg[pos++]) | (prg[pos++] << 8));
        Volume = prg[pos++];
        Contrasto = prg[pos++];
        for (var i = 0; i < 5; i++)
            Icone1[i] = prg[pos++];
        for (var i = 0; i < 5; i++)
            Icone2[i] = prg[pos++];
        Personalizzazione = prg[pos++];
    }
    /// <summary>
    /// IsLan has no effect here; the same layout is always written.
    /// </summary>
    public byte[] GetProgramming(bool IsLan = false)
    {
        int pos = 0;
        // Every call returns the same array instance, so a result held by a caller changes on the
        // next call.
        byte[] ret = buf;  // porto il buffer in un'altra variabile
        ret[pos++] = (byte)(IdSistema & 0xff);
        ret[pos++] = (byte)(IdSistema >> 8);
        ret[pos++] = (byte)(IdPeriferica & 0xff);
        ret[pos++] = (byte)(IdPeriferica >> 8);
        for (var i = 0; i < 6; i++)
            ret[pos++] = Routers1[i];
        for (var i = 0; i < 6; i++)
            ret[pos++] = Routers2[i];
        for (var i = 0; i < 6; i++)
            ret[pos++] = Routers3[i];
        for (var i = 0; i < 6; i++)
            ret[pos++] = Routers4[i];
        ret[pos++] = (byte)(Flags & 0xff);
        ret[pos++] = (byte)(Flags >> 8);
        ret[pos++] = Volume;
        ret[pos++] = Contrasto;
        for (var i = 0; i < 5; i++)
            ret[pos++] = Icone1[i];
        for (var i = 0; i < 5; i++)
            ret[pos++] = Icone2[i];
        ret[pos++] = Personalizzazione;
        return ret;
    }
}
