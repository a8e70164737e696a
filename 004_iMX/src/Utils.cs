using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using System.Diagnostics;
using System.Windows;

/// <summary>
/// Insieme di metodi di utilità per vari scopi
/// </summary>
namespace iMX
{
    /// <summary>
    /// Static helpers that write and read 16- and 32-bit integers and ASCII text at a given offset
    /// in a byte buffer, in either byte order. They also classify model codes from enumPeriferiche.
    /// Most methods catch every exception, print its message to the debug output, and return a
    /// default value instead of throwing.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Converte un valore short in byte 
        /// </summary>
        /// <param name="value">short da convertire</param>
        /// <param name="type">Ordinamento dei byte da convertire</param>
        public static void Int16ToBytes(ref byte[] buf, int index, Int16 value, TypeEndian type = TypeEndian.LITTLE_ENDIAN)
        {
            // If buf is null, or index leaves fewer than 2 bytes, CopyTo throws. The exception is
            // caught here and only logged, so the caller gets no error and buf keeps its old
            // contents at that position.
            try
            {
                // The bytes are built in a scratch array first and then copied in one step.
                // Because CopyTo checks the bounds before it writes anything, a bad index never
                // leaves half a value in buf.
                byte[] ret = new byte[2];
                // Example: -2 (0xFFFE) becomes FE FF in little endian and FF FE in big endian.
                // Masking the widened int keeps only the two low bytes, so the sign extension has
                // no effect.
                if (type == TypeEndian.LITTLE_ENDIAN)
                {
                    ret[1] = (byte)((value & 0x0000FF00) >> 8);  // High order byte.
                    ret[0] = (byte)(value & 0x000000FF);         // Low order byte.
                }                                      
                else
                {
                    ret[0] = (byte)((value & 0x0000FF00) >> 8);  // High order byte.
                    ret[1] = (byte)(value & 0x000000FF);         // Low order byte.
                }
                // buf is passed by ref but is never reassigned here. The bytes land in the
                // caller's existing array.
                ret.CopyTo(buf, index);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Converte un valore ushort in byte 
        /// </summary>
        /// <param name="value">ushort da convertire</param>
        /// <param name="type">Ordinamento dei byte da convertire</param>
        public static void UInt16ToBytes(ref byte[] buf, int index, UInt16 value, TypeEndian type = TypeEndian.LITTLE_ENDIAN)
        {
            // Same contract as the Int16 overload. A failed copy is only logged and leaves buf
            // unchanged.
            try
            {
                byte[] ret = new byte[2];
                // Example: 0x1234 becomes 34 12 in little endian and 12 34 in big endian.
                if (type == TypeEndian.LITTLE_ENDIAN)
                {
                    ret[1] = (byte)((value & 0x0000FF00) >> 8);  // High order byte.
                    ret[0] = (byte)(value & 0x000000FF);         // Low order byte.
                }
                else
                {
                    ret[0] = (byte)((value & 0x0000FF00) >> 8);  // High order byte.
                    ret[1] = (byte)(value & 0x000000FF);         // Low order byte.
                }
                ret.CopyTo(buf, index);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Converte un valore ushort in byte 
        /// </summary>
        /// <param name="value">ushort da convertire</param>
        /// <param name="type">Ordinamento dei byte da convertire</param>
        public static byte[] UInt16ToBytes(UInt16 value, TypeEndian type = TypeEndian.LITTLE_ENDIAN)
        {
            // The array is allocated before the try, so the method always returns 2 bytes.
            byte[] ret = new byte[2];
            try
            {
                if (type == TypeEndian.LITTLE_ENDIAN)
                {
                    ret[1] = (byte)((value & 0x0000FF00) >> 8);  // High order byte.
                    ret[0] = (byte)(value & 0x000000FF);         // Low order byte.
                }
                else
                {
                    ret[0] = (byte)((value & 0x0000FF00) >> 8);  // High order byte.
                    ret[1] = (byte)(value & 0x000000FF);         // Low order byte.
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Converte un valore int in byte 
        /// </summary>
        /// <param name="value">int da convertire</param>
        /// <param name="type">Ordinamento dei byte da convertire</param>
        public static void Int32ToBytes(ref byte[] buf, int index, Int32 value, TypeEndian type = TypeEndian.LITTLE_ENDIAN)
        {
            // A buffer shorter than index + 4 is caught and logged, and nothing is written.
            try
            {
                byte[] ret = new byte[4];
                if (type == TypeEndian.LITTLE_ENDIAN)
                {
                    // Here the int is combined with the uint mask 0xFF000000, so it is widened to
                    // long. A negative value still yields its top byte correctly, for example -1
                    // gives FF FF FF FF.
                    ret[3] = (byte)((value & 0xFF000000) >> 24);  
                    ret[2] = (byte)((value & 0x00FF0000) >> 16);  
                    ret[1] = (byte)((value & 0x0000FF00) >> 8);   
                    ret[0] = (byte)(value & 0x000000FF);          
                }
                else
                {
                    ret[0] = (byte)((value & 0xFF000000) >> 24); 
                    ret[1] = (byte)((value & 0x00FF0000) >> 16);  
                    ret[2] = (byte)((value & 0x0000FF00) >> 8);   
                    ret[3] = (byte)(value & 0x000000FF);         
                }
                ret.CopyTo(buf, index);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Converte un valore int in un array di byte
        /// </summary>
        /// <param name="value">valore numerico da convertire</param>
        /// <param name="type">Ordinamento dei byte da convertire</param>
        public static void UInt32ToBytes(ref byte[] buf, int index, UInt32 value, TypeEndian type = TypeEndian.LITTLE_ENDIAN)
        {
            // Same layout as Int32ToBytes for an unsigned value. A failed copy is only logged and
            // leaves buf unchanged.
            try
            {
                byte[] ret = new byte[4];
                if (type == TypeEndian.LITTLE_ENDIAN)
                {
                    // Example: 0x12345678 becomes 78 56 34 12 in little endian and 12 34 56 78 in
                    // big endian.
                    ret[3] = (byte)((value & 0xFF000000) >> 24);
                    ret[2] = (byte)((value & 0x00FF0000) >> 16);
                    ret[1] = (byte)((value & 0x0000FF00) >> 8);
                    ret[0] = (byte)(value & 0x000000FF);
                }
                else
                {
                    ret[0] = (byte)((value & 0xFF000000) >> 24);
                    ret[1] = (byte)((value & 0x00FF0000) >> 16);
                    ret[2] = (byte)((value & 0x0000FF00) >> 8);
                    ret[3] = (byte)(value & 0x000000FF);
                }
                ret.CopyTo(buf, index);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Converte un valore int in un array di byte
        /// </summary>
        /// <param name="value">valore numerico da convertire</param>
        /// <param name="type">Ordinamento dei byte da convertire</param>
        public static byte[] UInt32ToBytes(UInt32 value, TypeEndian type = TypeEndian.LITTLE_ENDIAN)
        {
            // The method always returns a 4-byte array. The try block cannot see an out-of-range
            // index, because the array size is fixed.
            byte[] ret = new byte[4];
            try
            {
                if (type == TypeEndian.LITTLE_ENDIAN)
                {
                    ret[3] = (byte)((value & 0xFF000000) >> 24);  // High order byte.
                    ret[2] = (byte)((value & 0x00FF0000) >> 16);  // Higher order byte.
                    ret[1] = (byte)((value & 0x0000FF00) >> 8);   // Low order byte.
                    ret[0] = (byte)(value & 0x000000FF);          // Lower order byte.
                }
                else
                {
                    ret[0] = (byte)((value & 0xFF000000) >> 24);  // High order byte.
                    ret[1] = (byte)((value & 0x00FF0000) >> 16);  // Higher order byte.
                    ret[2] = (byte)((value & 0x0000FF00) >> 8);   // Low order byte.
                    ret[3] = (byte)(value & 0x000000FF);          // Lower order byte.
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Converte un valore int in byte 
        /// </summary>
        /// <param name="value">int da convertire</param>
        /// <param name="type">Ordinamento dei byte da convertire</param>
        public static byte[] UInt32ToBytesV2(UInt32 value, TypeEndian type = TypeEndian.LITTLE_ENDIAN)
        {
            // This gives the same result as UInt32ToBytes, but the test is on BIG_ENDIAN, so any
            // value other than BIG_ENDIAN takes the little-endian branch.
            byte[] ret = new byte[4];

            // hiHI is the most significant byte and loLO is the least significant. For 0x12345678
            // that is hiHI = 0x12, loHI = 0x34, hiLO = 0x56 and loLO = 0x78.
            Byte hiHI = (Byte)((value & 0xFF000000) >> 24);
            Byte loHI = (Byte)((value & 0x00FF0000) >> 16);
            Byte hiLO = (Byte)((value & 0x0000FF00) >> 8);
            Byte loLO = (Byte)(value & 0x000000FF);

            try
            {
                if (type == TypeEndian.BIG_ENDIAN)
                {
                    ret[3] = loLO;
                    ret[2] = hiLO;
                    ret[1] = loHI;
                    ret[0] = hiHI;
                }
                else
                {
                    ret[0] = loLO;
                    ret[1] = hiLO;
                    ret[2] = loHI;
                    ret[3] = hiHI;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Converte una stringa in un array
        /// </summary>
        /// <param name="buf">Array predisposto in cui copiare i dati</param>
        /// <param name="index">valore dell'indice</param>
        /// <param name="str">stringa da convertire</param>
        public static void StringToBytes(ref byte[] buf, int index, string str)
        {
            // This call has no try block, so a null str, a null buf, or too little room after
            // index throws to the caller. Characters outside ASCII are written as '?'. The string
            // is copied at its full length, with no terminator and no padding.
            System.Text.Encoding.ASCII.GetBytes(str).CopyTo(buf, index);
        }

        /// <summary>
        /// Converte una stringa in un array di byte
        /// </summary>
        /// <returns>array di byte</returns>
        /// <param name="str">stringa da convertire</param>
        public static byte[] StringToBytes(string str)
        {
            // Each character gives exactly one byte, and non-ASCII characters become '?'.
            return System.Text.Encoding.ASCII.GetBytes(str);
        }

        /// <summary>
        /// Converte un array di dati short
        /// </summary>
        /// <returns>valore short convertito</returns>
        /// <param name="buf">array di dati da convertire</param>
        /// <param name="index">posizione all' interno dell' array dai cui convertire</param>
        /// <param name="type">Ordinamento dei byte da convertire</param>
        public static Int16 BytesToInt16(byte[] buf, int index, TypeEndian type = TypeEndian.LITTLE_ENDIAN)
        {
            // Reads buf[index] and buf[index + 1]. Out-of-range reads are caught and return 0,
            // which cannot be told apart from a stored zero.
            try
            {
                // The bytes are promoted to int for the shift and then narrowed back. Example: FF
                // 7F in little endian gives 0x7FFF = 32767, and FF FF gives -1.
                if (type == TypeEndian.BIG_ENDIAN)
                    return (Int16)((Int16)buf[index + 1] | ((Int16)buf[index] << 8));
                else
                    return (Int16)((Int16)buf[index] | ((Int16)buf[index + 1] << 8));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Converte un array di dati short
        /// </summary>
        /// <returns>valore short convertito</returns>
        /// <param name="buf">array di dati da convertire</param>
        /// <param name="index">posizione all' interno dell' array dai cui convertire</param>
        /// <param name="type">Ordinamento dei byte da convertire</param>
        public static UInt16 BytesToUInt16(byte[] buf, int index, TypeEndian type = TypeEndian.LITTLE_ENDIAN)
        {
            // Same as BytesToInt16 but unsigned. Example: 34 12 in little endian gives 0x1234 =
            // 4660. An error also returns 0 here.
            try
            {
                if (type == TypeEndian.BIG_ENDIAN)
                    return (UInt16)((UInt16)buf[index + 1] | ((UInt16)buf[index] << 8));
                else
                    return (UInt16)((UInt16)buf[index] | ((UInt16)buf[index + 1] << 8));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Converte un array di dati Int
        /// </summary>
        /// <returns>valore Int convertito</returns>
        /// <param name="buf">data array to convert</param>
        /// <param name="index">Index position inside the array from wich start to c0nvert</param>
        /// <param name="type">Ordine dei bytes dell' array</param>
        public static Int32 BytesToInt32(byte[] buf, int index, TypeEndian type = TypeEndian.LITTLE_ENDIAN)
        {
            // Needs 4 bytes from index onward, otherwise it returns 0. Example: 78 56 34 12 in
            // little endian gives 0x12345678.
            try
            {
                if (type == TypeEndian.BIG_ENDIAN)
                {
                    // When the first byte is 0x80 or more, the shift by 24 sets the sign bit, so
                    // the result is negative.
                    return ((Int32)buf[index + 3]) |
                           ((Int32)buf[index + 2] << 8) |
                           ((Int32)buf[index + 1] << 16) |
                           ((Int32)buf[index] << 24);
                }
                else
                {
                    return ((Int32)buf[index]) |
                          ((Int32)buf[index + 1] << 8) |
                          ((Int32)buf[index + 2] << 16) |
                          ((Int32)buf[index + 3] << 24);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Converte un array di dati int
        /// </summary>
        /// <returns>valore int convertito</returns>
        /// <param name="buf">array di dati da convertire</param>
        /// <param name="index">posizione all' interno dell' array dai cui convertire</param>
        /// <param name="type">Ordinamento dei byte da convertire</param>
        public static UInt32 BytesToUInt32(byte[] buf, int index, TypeEndian type = TypeEndian.LITTLE_ENDIAN)
        {
            // Needs 4 bytes from index onward, otherwise it returns 0. A value of 0 is therefore
            // ambiguous.
            try
            {
                if (type == TypeEndian.BIG_ENDIAN)
                {
                    // Example: 12 34 56 78 in big endian gives 0x12345678 = 305419896.
                    return (UInt32)buf[index + 3] |
                           ((UInt32)buf[index + 2] << 8) |
                           ((UInt32)buf[index + 1] << 16) |
                           ((UInt32)buf[index] << 24);
                }
                else
                {
                    return (UInt32)buf[index] |
                          ((UInt32)buf[index + 1] << 8) |
                          ((UInt32)buf[index + 2] << 16) |
                          ((UInt32)buf[index + 3] << 24);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Converte un array di byte in una stringa
        /// </summary>
        /// <returns>Stringa convertita</returns>
        /// <param name="buf">array di byte</param>
        /// <param name="index">Indice in cui iniziare la lettura</param>
        /// <param name="length">Lunghezza in byte</param>
        public static string BytesToString(byte[] buf, int index, int length)
        {
            // Bytes above 0x7F decode to '?'. Zero bytes stay in the result as '\0' characters and
            // are not trimmed.
            try
            {
                ASCIIEncoding enc = new ASCIIEncoding();
                return enc.GetString(buf, index, length);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                // An invalid range or a null buffer returns an empty string, the same as a zero
                // length would.
                return "";
            }
        }

        /// <summary>
        /// Converte un array di byte in una stringa
        /// </summary>
        /// <returns>Stringa convertita</returns>
        /// <param name="buf">array di byte</param>
        public static string BytesToString(byte[] buf)
        {
            try
            {
                // Decodes the whole buffer. A null buf is caught and gives "".
                int length = buf.Length;
                ASCIIEncoding enc = new ASCIIEncoding();
                return enc.GetString(buf, 0, length);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Verifica se il codice corrisponde ad un rilevatore
        /// </summary>
        /// <returns> true se è un rilevatore</returns>
        /// <param name="ByteDevice">codice del dispositivo</param>
        public static bool DeviceIsDetector(byte ByteDevice)
        {
            // Returns true only for the wireless detector models listed here. Any other byte,
            // including codes that are not in the enum, returns false.
            bool ret = false;

            // Casting to the enum never throws, so values that are not defined simply fall to
            // default.
            switch ((enumPeriferiche)ByteDevice)
            {
                case enumPeriferiche.TWINGUARD:
                case enumPeriferiche.MISTRAL_WLINK:
                case enumPeriferiche.MISTRAL_WLINK_DT:
                case enumPeriferiche.GHIBLI_WLINK:
                case enumPeriferiche.GHIBLI_WLINK_DT:
                case enumPeriferiche.ORION_WLINK:
                case enumPeriferiche.ORION_WLINK_DT:
                case enumPeriferiche.SIRIO_WLINK:
                case enumPeriferiche.VEGA_DUAL_WLINK:
                case enumPeriferiche.MISTRAL_WLINK_PIR_AMK:
                case enumPeriferiche.MISTRAL_WLINK_DT_AMK:
                case enumPeriferiche.GHIBLI_WLINK_PIR_AMK:
                case enumPeriferiche.GHIBLI_WLINK_DT_AMK:
                case enumPeriferiche.UNIGUARD:
                case enumPeriferiche.FULLDOOR:
                case enumPeriferiche.MICRODOOR:
                case enumPeriferiche.MICRODOOR_SX:
                case enumPeriferiche.SENTINEL_WLINK:
                case enumPeriferiche.MINIDOOR:
                case enumPeriferiche.SENSE:
                case enumPeriferiche.NEMO_WLINK:
                case enumPeriferiche.SENTINEL_I_WLINK:
                case enumPeriferiche.VEGA_WLINK:
                case enumPeriferiche.OBSERVER_WLINK:
                case enumPeriferiche.OBSERVER_DUAL_WLINK:
                case enumPeriferiche.BORA_WLINK:
                case enumPeriferiche.BORA_DUAL_WLINK:
                case enumPeriferiche.GEMINI_WLINK:
                case enumPeriferiche.GUARDIAN_WLINK:
                case enumPeriferiche.GUARDIAN_OBS_WLINK_ID:
                    ret = true;
                    break;
                default:
                    // Logs every code that is not a detector, which helps spot new models missing
                    // from this list.
                    System.Diagnostics.Debug.Print("DEVICE: " + ByteDevice.ToString());
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Verifica se il device corrisponde ad una porta
        /// </summary>
        /// <returns>true se è una porta</returns>
        /// <param name="deviceID">Device identifier</param>
        public static bool DeviceIsGate(byte deviceID)
        {
            // The raw numbers are the codes of GATE_X1 (121), GATE_X2 (123) and GATE_X1_ML (149)
            // in enumPeriferiche.
            if (deviceID == 121) return true;                   // Gate X1 WLINK
            else if (deviceID == 123) return true;              // Gate X2 WLINK
            else if (deviceID == 149) return true;              // Gate X1 ML WLINK
            else return false;
        }

        /// <summary>
        /// Restituisce il tipo di dispositivo
        /// </summary>
        /// <returns>La tipologia di device</returns>
        /// <param name="modello">modello</param>
        public static EnumTipoDevice TipoCentrale(int modello)
        {
            // Any int is accepted, including values above 255. Codes that are not listed below
            // return ALTRO.
            enumPeriferiche tipoModello = (enumPeriferiche)modello;
            switch (tipoModello)
            {
                case enumPeriferiche.IMX:
                case enumPeriferiche.IMX_PRO:
                case enumPeriferiche.IMX_LITE:
                case enumPeriferiche.IMX_M:
                case enumPeriferiche.IMX_LITE_PLUS:
                case enumPeriferiche.IMX_LITE_PLUS_DISPLAY:
                case enumPeriferiche.IMX_PRO_MS:
                    return EnumTipoDevice.IMX;
                case enumPeriferiche.INFINITE_CP24:
                case enumPeriferiche.INFINITE_CP128:
                case enumPeriferiche.INFINITE_CP3000:
                    return EnumTipoDevice.INFINITE;
                // Only GATE_X1 and GATE_X2 map to GATE here. GATE_X1_ML, which DeviceIsGate does
                // accept, returns ALTRO.
                case enumPeriferiche.GATE_X1:
                case enumPeriferiche.GATE_X2:
                    return EnumTipoDevice.GATE;
            }
            return EnumTipoDevice.ALTRO;
        }

        /// <summary>
        /// Restituisce la tipologia del rilevatore
        /// </summary>
        /// <param name="ByteDevice">codice di tipologia</param>
        public static EnumTipologiaSensore TipoDetector(byte ByteDevice)
        {
            // The groups here are the same models that DeviceIsDetector accepts, so any code it
            // accepts gets a specific group below.
            switch ((enumPeriferiche)ByteDevice)
            {
                case enumPeriferiche.TWINGUARD:
                case enumPeriferiche.VEGA_DUAL_WLINK:
                case enumPeriferiche.UNIGUARD:
                case enumPeriferiche.FULLDOOR:
                case enumPeriferiche.MICRODOOR:
                case enumPeriferiche.MICRODOOR_SX:
                case enumPeriferiche.MINIDOOR:
                case enumPeriferiche.SENSE:
                    return EnumTipologiaSensore.PERIMETRO;

                case enumPeriferiche.MISTRAL_WLINK:
                case enumPeriferiche.MISTRAL_WLINK_DT:
                case enumPeriferiche.GHIBLI_WLINK:
                case enumPeriferiche.GHIBLI_WLINK_DT:
                case enumPeriferiche.ORION_WLINK:
                case enumPeriferiche.ORION_WLINK_DT:
                case enumPeriferiche.MISTRAL_WLINK_PIR_AMK:
                case enumPeriferiche.MISTRAL_WLINK_DT_AMK:
                case enumPeriferiche.GHIBLI_WLINK_PIR_AMK:
                case enumPeriferiche.GHIBLI_WLINK_DT_AMK:
                case enumPeriferiche.NEMO_WLINK:
                case enumPeriferiche.OBSERVER_WLINK:
                case enumPeriferiche.OBSERVER_DUAL_WLINK:
                case enumPeriferiche.BORA_WLINK:
                case enumPeriferiche.BORA_DUAL_WLINK:
                    return EnumTipologiaSensore.INTERNO;

                case enumPeriferiche.SIRIO_WLINK:
                case enumPeriferiche.SENTINEL_WLINK:
                case enumPeriferiche.SENTINEL_I_WLINK:
                case enumPeriferiche.VEGA_WLINK:
                case enumPeriferiche.GEMINI_WLINK:
                case enumPeriferiche.GUARDIAN_OBS_WLINK_ID:
                case enumPeriferiche.GUARDIAN_WLINK:
                    return EnumTipologiaSensore.ESTERNO;

                // An unknown or non-detector code is reported as INTERNO, not as an error. Call
                // DeviceIsDetector first to tell the two cases apart.
                default:
                    System.Diagnostics.Debug.Print("DEVICE: " + ByteDevice.ToString());
                    return EnumTipologiaSensore.INTERNO;
            }
        }

        /// <summary>
        /// Tipologia del dispositivo
        /// </summary>
        public enum EnumTipoDevice
        {
            /// <summary>
            /// XPANEL takes the implicit value 0 and is never returned by TipoCentrale.
            /// </summary>
            XPANEL,
            IMX,
            INFINITE,
            GATE,
            /// <summary>
            /// ALTRO is pinned to 255 so that it stays clear of the values 0 to 3 used by the other
            /// members.
            /// </summary>
            ALTRO = 255
        }

        /// <summary>
        /// Tipologia del sensore
        /// </summary>
        public enum EnumTipologiaSensore
        {
            PERIMETRO,
            INTERNO,
            ESTERNO
        }

        /// <summary>
        /// These are model codes as carried in one byte. The numbering has gaps, for example 117,
        /// 118, 120, 127, 130–142, 148 and 150–250, and casting an unlisted value does not fail.
        /// </summary>
        public enum enumPeriferiche
        {
            /// <summary>
            /// 0 stands for a slot with no registered device.
            /// </summary>
            NON_REGISTRATO = 0,
            SOLO_LITE = 1,
            IMX = 2,
            TWINGUARD = 3,
            WLINK_EXTENDER = 4,
            MISTRAL_WLINK = 5,
            MISTRAL_WLINK_DT = 6,
            GHIBLI_WLINK = 7,
            GHIBLI_WLINK_DT = 8,
            ORION_WLINK = 9,
            ORION_WLINK_DT = 10,
            CRYPTO_TWIN_WLINK = 11,
            SIRIO_WLINK = 12,
            EVO_WLINK = 13,
            USBPOD = 14,
            MISTRAL = 15,
            GHIBLI = 16,
            VISION_WLINK = 17,
            VEGA = 18,
            VEGA_DUAL_WLINK = 19,
            MISTRAL_WLINK_PIR_AMK = 20,
            MISTRAL_WLINK_DT_AMK = 21,
            GHIBLI_WLINK_PIR_AMK = 22,
            GHIBLI_WLINK_DT_AMK = 23,
            UNIGUARD = 24,
            WLINK_ADAPTER = 25,
            ORION = 26,
            FULLDOOR = 27,
            MISTRAL_AMK = 28,
            MISTRAL_E = 29,
            GHIBLI_E = 30,
            MISTRAL_EDAC = 31,
            GHIBLI_EDAC = 32,
            WLINK_BRIDGE = 33,
            WLINK_RXM = 34,
            IMX_LITE = 35,
            VOX_WLINK = 36,
            SIRIO_DAC = 37,
            SENTINEL_WLINK = 38,
            APE_WLINK = 39,
            SENTINEL_DAC = 40,
            VEGA_RS = 41,
            APE_WLINK_PROXY = 42,
            MINIDOOR = 43,
            SIRIO = 44,
            SENTINEL = 45,
            IPLUS = 46,
            IPLUS_POWER = 47,
            SENSE = 48,
            INFOCEL_PLUS = 49,
            INFINITE_CP24 = 50,
            INFOCEL_PLUS_INFINITE = 51,
            OBSERVER_WLINK = 52,
            OBSERVER_DUAL_WLINK = 53,
            IPLUS_BOX = 54,
            ICONNECT = 55,
            MISTRAL_RS = 56,
            MISTRAL_RS_AMK = 57,
            SIRIO_RS = 58,
            SENTINEL_RS = 59,
            IMX_PRO = 60,
            NEMO_WLINK = 61,
            STARLIGHT = 62,
            INFINITE_CP3000 = 63,
            IPLUS_LAN = 64,
            GHIBLI_RS = 65,
            IMX_M = 66,
            IMX_LITE_PLUS = 67,
            IMX_LITE_PLUS_DISPLAY = 68,
            WIFI_BRIDGE = 69,
            IPLUS_BOX_DIN = 70,
            IPLUS_HID = 71,
            LANBUS = 72,
            MULTISENSOR = 73,
            REM_2M = 74,
            REM_2M_WLINK = 75,
            REM_1L = 76,
            ACCESS = 77,
            ACCESS_CODE = 78,
            OBSERVER = 79,
            OBSERVER_AMK = 80,
            IPLUS_OUT_DIN = 81,
            REM_6R = 82,
            IPLUS_OUT = 83,
            INFINITE_CP128 = 84,
            CLIMASET = 85,
            REM_6R_WLINK = 86,
            MULTISENSOR_HPA = 87,
            STARLIGHT_XL = 88,
            SENTINEL_IRS = 89,
            SENTINEL_I_WLINK = 90,
            SENTINEL_I = 91,
            VEGA_WLINK = 92,
            DSOUND = 93,
            INNOVA_OUTDOOR_RS_WA = 94,
            INNOVA_OUTDOOR_RS_ST = 95,
            INNOVA_OUTDOOR_RS_OWA = 96,
            INNOVA_OUTDOOR_RS_OST = 97,
            INNOVA_OUTDOOR_WA = 98,
            INNOVA_OUTDOOR_ST = 99,
            OBSERVER_DUAL_WLINK_AMK = 100,
            MICRODOOR = 101,
            RSBLOCK = 102,
            EVO_DRS = 103,
            INFRACOM = 104,
            HOSPI = 105,
            IPLUS_OCR_DIN = 106,
            IMX_PRO_MS = 107,
            INNOVA = 108,
            INNOVA_RS = 109,
            INNOVA_HID = 110,
            INNOVA_RS_HID = 111,
            BORA = 112,
            BORA_RS = 113,
            FLY = 114,
            FLY_RS = 115,
            BORA_WLINK = 116,
            MISTRAL_DRS = 119,
            GATE_X1 = 121,
            MICRODOOR_SX = 122,
            GATE_X2 = 123,
            FLY_WLINK = 124,
            BEEP_WLINK = 125,
            BORA_DUAL_WLINK = 126,
            GEMINI_RS = 128,
            GEMINI_WLINK = 129,
            GUARDIAN = 143,
            GUARDIAN_RS = 144,
            GUARDIAN_WLINK = 145,
            GUARDIAN_OBS_WLINK_ID = 146,
            GUARDIAN_OBS_ID = 147,
            GATE_X1_ML = 149,
            TABLET = 251
        }
    }
}
