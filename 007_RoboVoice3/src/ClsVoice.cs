using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Speech.Synthesis;
using System.Threading.Tasks;

namespace RoboVoice3
{
    /// <summary>
    /// Sintesi vocale per l'agente
    /// </summary>
    public static class ClsVoice
    {
        /// <summary>
        /// Tipo di voce
        /// </summary>
        public static VoiceGender VoiceType = VoiceGender.Female;

        /// <summary>
        /// Nome della voce:
        /// prende il sopravvento su VoiceType
        /// </summary>
        public static string VoiceName = "";


        // Se è occupato
        private static bool _isbusy = false;


        /// <summary>
        /// Disponibilità a parlare fino a che non conclude il brano 
        /// o viene annullato
        /// </summary>
        public static bool IsBusy
        {
            get { return _isbusy; }
        }


        /// <summary>
        /// Restituisce un array con tutte le voci di questo PC
        /// </summary>
        /// <returns></returns>
        public static async Task<List<string>> GetElencoVoci()
        {
            var lst = new List<string>();

            await Task.Run(async () =>
            {
                try
                {
                    var syn = new SpeechSynthesizer();
                    var voices = syn.GetInstalledVoices();
                    foreach (var v in voices)
                    {
                        lst.Add(v.VoiceInfo.Name);
                    }
                }
                catch (Exception)
                {
                    // Any failure returns an empty list, never a partial one.
                    lst.Clear();
                }
            });

            return lst;
        }


        /// <summary>
        /// Generare un buffer audio da un testo di frase singola,
        /// sintetizzando una parola alla volta
        /// </summary>
        /// <param name="phrase"></param>
        /// <returns></returns>
        public async static Task<byte[]?> GenerateAudioFromStringAsync(string phrase)
        {
            byte[]? fBuffer = null;

            // IsBusy stays true until the whole phrase has been processed.
            _isbusy = true;

            await Task.Run(async () =>
            {
                SpeechSynthesizer? synth = new();
                try
                {
                synth.SetOutputToDefaultAudioDevice();

                // A non-empty VoiceName takes precedence over VoiceType.
                if (VoiceName != "")
                {
                    synth.SelectVoice(VoiceName);
                }
                else
                {
                    synth.SelectVoiceByHints(VoiceType);
                }

                    //Split per parola
                    var ss = phrase.Trim().Split(" ");

                    MemoryStream[] pStreams = new MemoryStream[ss.Length];
                    int cntStreams = 0;

                    foreach (var s in ss)
                    {
                        MemoryStream pThisStream = new();

                        // Each word gets its own stream as 16 kHz, 8-bit, mono. GetAudioStream2
                        // relies on one byte per sample.
                        synth.SetOutputToAudioStream(pThisStream, new System.Speech.AudioFormat.SpeechAudioFormatInfo(
                            16000,
                            System.Speech.AudioFormat.AudioBitsPerSample.Eight,
                            System.Speech.AudioFormat.AudioChannel.Mono));

                        synth.Speak(s);

                        //does block thread in console application
                        while (synth.State == SynthesizerState.Speaking) { }

                        pStreams[cntStreams++] = pThisStream;
                        // MemoryStream.ToArray still works after disposal, so GetAudioStream2 can
                        // read this buffer later.
                        await pThisStream.DisposeAsync();
                    }

                    // Detaches the synthesizer from the last word's stream.
                    synth.SetOutputToNull();

                    fBuffer = GetAudioStream2(pStreams);
                }
                catch (Exception)
                {
                    // Any failure while building audio returns null instead of a partial buffer.
                    fBuffer = null;

                    synth.Pause();
                    synth.SpeakAsyncCancelAll();
                    synth.Dispose();
                }
            });

            _isbusy = false;


            return fBuffer;
        }


        /// <summary>
        /// Comprime uno stream in una sequenza da max 30 stringhe di 24000 bytes
        /// </summary>
        /// <param name="AudioStreams"></param>
        /// <returns></returns>
        private static byte[] GetAudioStream2(MemoryStream[] AudioStreams)
        {
            // Cap per segment. At 16000 one-byte samples per second this is 1.5 s of audio per
            // word, and it keeps each length inside its 2-byte slot.
            const int nMaxLen = 24000;
            const int nMaxSegments = 30;
            // The header is 9 fixed bytes plus a 2-byte length slot for each of the 30 possible
            // segments: 9 + 30 * 2 = 69. Audio therefore always starts at 69, even when there are
            // fewer words.
            const int nStartAddr = 69;

            // Words past the 30th are dropped.
            int nSegments = (byte)Math.Min(AudioStreams.Count(), nMaxSegments);

            var refbytes = new List<Array>();
            for (var i = 0; i <= nSegments - 1; i++)
            {
                // Each word loses its leading and trailing 128 bytes, which are the silence level
                // of unsigned 8-bit audio.
                refbytes.Add(StreamsCleaner(AudioStreams[i]));
            }

            //Conto tutti i buffer
            var nLen = 0; //Somma dei buffer dei nSegments streams
            for (var i = 0; i <= nSegments - 1; i++)
            {
                nLen += refbytes[i].Length;
            }

            // Sized for the untruncated total plus one byte. Where a segment is cut to 24000
            // bytes, the unwritten tail stays 0 until the pass below replaces it.
            var buf = new byte[nStartAddr + nLen + 1];
            buf[0] = (byte)Microsoft.VisualBasic.Strings.Asc("C");
            buf[1] = (byte)Microsoft.VisualBasic.Strings.Asc("S");
            buf[2] = (byte)Microsoft.VisualBasic.Strings.Asc("I");
            buf[3] = (byte)Microsoft.VisualBasic.Strings.Asc("W");
            buf[4] = (byte)Microsoft.VisualBasic.Strings.Asc("A");
            buf[5] = (byte)Microsoft.VisualBasic.Strings.Asc("V");
            buf[6] = (byte)Microsoft.VisualBasic.Strings.Asc("E");
            // Bytes 0-6 hold the ASCII tag, byte 7 is 1 and byte 8 is the segment count.
            buf[7] = 1;
            buf[8] = (byte)nSegments;
            var nAddr = 0;

            for (var i = 0; i <= nSegments - 1; i++)
            {
                // Slot i sits at 9 + 2i, so the third word's length is at bytes 13-14, low byte
                // first.
                nAddr = 9 + i * 2;
                String2Bytes(Num2Word((ushort)Math.Min(refbytes[i].Length, nMaxLen), true)).CopyTo(buf, nAddr);
            }

            nAddr = nStartAddr;

            for (var i = 0; i <= nSegments - 1; i++)
            {
                if (refbytes[i].Length > nMaxLen)
                {
                    var refSource = new byte[refbytes[i].Length + 1];
                    refbytes[i].CopyTo(refSource, 0);
                    var refSourceArray = refSource;
                    refSource = new byte[nMaxLen];

                    if (refSourceArray != null)
                    {
                        Array.Copy(refSourceArray, refSource, Math.Min(nMaxLen, refSourceArray.Length));
                    }

                    refSource.CopyTo(buf, nAddr);
                    // Advances by exactly nMaxLen, so the next segment follows the truncated one.
                    nAddr += refSource.Count();
                }
                else
                {
                    refbytes[i].CopyTo(buf, nAddr);
                    nAddr += refbytes[i].Length;
                }
            }

            try
            {
                // Replaces every 0 and 255 in the audio with the byte before it, so the payload
                // never holds these two values. Starting at 69 leaves the header unchanged, and
                // the first audio byte copies header byte 68.
                for (var i = nStartAddr; i <= buf.Length - 1; i++)
                {
                    if (buf[i] == 255 | buf[i] == 0)
                        buf[i] = buf[i - 1];
                }
            }
            catch (ArgumentException)
            {
            }

            return buf;
        }


        /// <summary>
        /// All'interno di un buffer audio
        /// toglie i valori 128 all'inizio e alla fine 
        /// e restituisce il buffer ridotto
        /// </summary>
        /// <param name="AudioStream">Buffer dello stream in ingresso</param>
        static byte[] StreamsCleaner(MemoryStream AudioStream)
        {
            // Toglie tutti i bytes pari a 128 dall'inizio
            IEnumerable<byte> trimmedLeading = AudioStream.ToArray().SkipWhile(Sample => Sample == 128);
            // Toglie tutti i bytes pari a 128 dalla fine
            IEnumerable<byte> trimmedTrailing = trimmedLeading.Reverse().SkipWhile(Sample => Sample == 128);
            //Creo un array della lunghezza dello stream in uscita trimmato
            var refSource = new byte[trimmedTrailing.Count()];
            //Copio l'array invertito sul nuovo array
            Array.ConstrainedCopy(trimmedTrailing.Reverse().ToArray(), 0, refSource, 0, trimmedTrailing.Count());

            return refSource;
        }


        /// <summary>
        /// Array di 2 bytes da un unsigned ushort 16 bit
        /// href="https://riptutorial.com/csharp/example/18632/convert-ushort-to-array-of-bytes" />
        /// </summary>
        /// <param name="Value">Numero da convertire</param>
        /// <returns></returns>
        private static string Num2Word(ushort Value, bool littleEndian = true)
        {
            var outval = "";
            // Example: 24000 is 0x5DC0, giving val1 0x5D and val2 0xC0. Little-endian order yields
            // char 0xC0, then 0x5D.
            var val1 = (byte)((Value & 0xFF00) >> 8);
            var val2 = (byte)(Value & 0xFF);

            if (littleEndian)
            {
                outval = (((char)val2).ToString() + ((char)val1).ToString());
            }
            else
            {
                outval = (((char)val1).ToString() + ((char)val2).ToString());
            }

            return outval;
        }


        private static byte[] String2Bytes(string Str)
        {
            // Latin-1 maps each char 0-255 to the same byte value, so a Num2Word string becomes
            // exactly two bytes.
            return System.Text.Encoding.Latin1.GetBytes(Str);
        }


        /// <summary>
        /// Pronunciare una frase mentre viene formata
        /// </summary>
        /// <param name="phrase">Frase su di una riga</param>
        /// <returns></returns>
        public async static Task SpeakAudioFromStringAsync(string phrase)
        {
            _isbusy = true;

            await Task.Run(async () =>
            {
                SpeechSynthesizer? synth = new();
                try
                {
                synth.SetOutputToDefaultAudioDevice();

                if (VoiceName != "")
                {
                    synth.SelectVoice(VoiceName);
                }
                else
                {
                    synth.SelectVoiceByHints(VoiceType);
                }

                    MemoryStream pThisStream = new();

                    synth.SetOutputToDefaultAudioDevice();
                    synth.Speak(phrase);

                    while (synth.State == SynthesizerState.Speaking) { };

                    await pThisStream.DisposeAsync();
                    synth.SetOutputToNull();
                }
                catch (Exception)
                {
                    synth.Pause();
                    synth.SpeakAsyncCancelAll();
                    synth.Dispose();
                }
            });

            _isbusy = false;
        }


    }
}
