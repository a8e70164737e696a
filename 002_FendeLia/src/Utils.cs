using System;

namespace FendeLia;

// Inserisco in questa classe la raccolta di funzioni di utilità generico
// Per evitare duplicazioni dentro ogni classe devono essere tutte statiche e pubbliche per utilizzare

internal static class Utils
{
    // Funzioni di aggiunta dati a messaggi che richiedono valori a 16/32 bit
    // In questo modo non devo gestire i dati con la sequenza l-h
    // ma posso gestire i campi come fossero byte
    public static void AddU32ToBuffer(ref byte[] prg, ref int p, uint value)
    {
        // Writes four bytes low first and moves p by 4; the caller must leave room, or it throws
        // after a partial write.
        prg[p++] = (byte)(value & 0xff);
        prg[p++] = (byte)((value >> 8) & 0xff);
        prg[p++] = (byte)((value >> 16) & 0xff);
        prg[p++] = (byte)((value >> 24) & 0xff);
    }
    // FUnzione inversa: ricostruisce da una sequenza ordinata di 8 bit un valore a 32 bit
    public static uint GetU32FromBuffer(ref byte[] prg, ref int p)
    {
        // Operands are evaluated left to right, so the bytes are read in order, low first.
        return (uint)(prg[p++] | (prg[p++] << 8) | (prg[p++] << 16) | (prg[p++] << 24));
    }
    /// <summary>The float value</summary>
    public static float BytesToFloat(ref byte[] prg, ref int p)
    {
        // The four bytes are passed on in buffer order, so the result matches FloatToBytes only on
        // a little-endian machine.
        var bytes = new byte[]{
            prg[p++], 
            prg[p++], 
            prg[p++], 
            prg[p++]
        };
        return BitConverter.ToSingle(bytes);
    }

    // Nonostante sia un tipo DWORD, tratto in float per mantenere la compatibilità con versione precedente de sw
    public static void FloatToBytes(ref byte[] prg, ref int p, float value)
    {
        // Raw IEEE 754 bits are stored, so NaN and infinities pass through unchanged.
        var a = BitConverter.SingleToUInt32Bits(value);
        prg[p++] = (byte)(a & 0xff);
        prg[p++] = (byte)((a >> 8) & 0xff);
        prg[p++] = (byte)((a >> 16) & 0xff);
        prg[p++] = (byte)((a >> 24) & 0xff);
    }
}
