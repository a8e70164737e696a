// Stand-in for System.Speech (Windows only): the SpeechSynthesizer members RoboVoice3 calls. The
// synthesis is handed on to Debian's espeak-ng (installed by .ci/run): the installed voices are
// espeak-ng's, Speak to the default device plays the text, and Speak to an audio stream writes the
// words as raw PCM in the format asked for (espeak-ng's WAV resampled and converted).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Speech.AudioFormat;

namespace System.Speech.AudioFormat
{
    public enum AudioBitsPerSample { Eight = 8, Sixteen = 16 }

    public enum AudioChannel { Mono = 1, Stereo = 2 }

    public class SpeechAudioFormatInfo
    {
        public SpeechAudioFormatInfo(int samplesPerSecond, AudioBitsPerSample bitsPerSample, AudioChannel channel)
        {
            SamplesPerSecond = samplesPerSecond;
            BitsPerSample = (int)bitsPerSample;
            ChannelCount = (int)channel;
        }

        public int SamplesPerSecond { get; }
        public int BitsPerSample { get; }
        public int ChannelCount { get; }
    }
}

namespace System.Speech.Synthesis
{
    public enum VoiceGender { NotSet, Male, Female, Neutral }

    public enum SynthesizerState { Ready, Speaking, Paused }

    public class VoiceInfo
    {
        internal VoiceInfo(string name, string language) { Name = name; Language = language; }
        public string Name { get; }
        internal string Language { get; }
    }

    public class InstalledVoice
    {
        internal InstalledVoice(VoiceInfo info) { VoiceInfo = info; }
        public VoiceInfo VoiceInfo { get; }
    }

    public sealed class SpeechSynthesizer : IDisposable
    {
        private string voce = "it";
        private Stream uscita;
        private SpeechAudioFormatInfo formato;
        private bool altoparlante;

        public SynthesizerState State { get; private set; } = SynthesizerState.Ready;

        /// <summary>espeak-ng's voices: the VoiceName column of "espeak-ng --voices".</summary>
        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            List<InstalledVoice> voci = new List<InstalledVoice>();
            string[] righe = Esegui("--voices", null).Split('\n');
            for (int i = 1; i < righe.Length; i++)
            {
                string[] c = righe[i].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (c.Length >= 4)
                    voci.Add(new InstalledVoice(new VoiceInfo(c[3], c[1])));
            }
            return voci.AsReadOnly();
        }

        public void SelectVoice(string name)
        {
            InstalledVoice v = GetInstalledVoices().FirstOrDefault(x => x.VoiceInfo.Name == name);
            if (v == null)
                throw new ArgumentException("Voice not found: " + name);
            voce = v.VoiceInfo.Language;
        }

        public void SelectVoiceByHints(VoiceGender gender)
        {
            voce = "it" + (gender == VoiceGender.Female ? "+f3" : gender == VoiceGender.Male ? "+m3" : "");
        }

        public void SetOutputToDefaultAudioDevice() { uscita = null; altoparlante = true; }

        public void SetOutputToNull() { uscita = null; altoparlante = false; }

        public void SetOutputToAudioStream(Stream audioDestination, SpeechAudioFormatInfo formatInfo)
        {
            uscita = audioDestination;
            formato = formatInfo;
            altoparlante = false;
        }

        public void Speak(string textToSpeak)
        {
            State = SynthesizerState.Speaking;
            try
            {
                if (uscita != null)
                {
                    byte[] pcm = Converti(EseguiBinario(new[] { "-v", voce, "--stdout", textToSpeak }), formato);
                    uscita.Write(pcm, 0, pcm.Length);
                }
                else if (altoparlante)
                {
                    Esegui(null, new[] { "-v", voce, textToSpeak });
                }
            }
            finally
            {
                State = SynthesizerState.Ready;
            }
        }

        public void Pause() { }

        public void SpeakAsyncCancelAll() { }

        public void Dispose() { }

        private static string Esegui(string arg, string[] args)
        {
            Process p = Avvia(arg != null ? new[] { arg } : args);
            string testo = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return testo;
        }

        private static byte[] EseguiBinario(string[] args)
        {
            Process p = Avvia(args);
            MemoryStream ms = new MemoryStream();
            p.StandardOutput.BaseStream.CopyTo(ms);
            p.WaitForExit();
            if (p.ExitCode != 0)
                throw new InvalidOperationException("espeak-ng: " + p.StandardError.ReadToEnd());
            return ms.ToArray();
        }

        private static Process Avvia(string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("espeak-ng") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (string a in args)
                psi.ArgumentList.Add(a);
            return Process.Start(psi);
        }

        /// <summary>
        /// espeak-ng's WAV (16-bit mono, its own rate) to raw PCM in the asked format: linear
        /// resampling, then 8-bit unsigned or 16-bit signed samples, repeated per channel.
        /// </summary>
        private static byte[] Converti(byte[] wav, SpeechAudioFormatInfo f)
        {
            int rate = BitConverter.ToInt32(wav, 24);
            int data = 12;
            while (data + 8 <= wav.Length && !(wav[data] == 'd' && wav[data + 1] == 'a' && wav[data + 2] == 't' && wav[data + 3] == 'a'))
                data += 8 + BitConverter.ToInt32(wav, data + 4);
            data += 8;
            int n = (wav.Length - data) / 2;
            int m = (int)((long)n * f.SamplesPerSecond / rate);
            MemoryStream ms = new MemoryStream();
            for (int i = 0; i < m; i++)
            {
                double pos = (double)i * rate / f.SamplesPerSecond;
                int j = (int)pos;
                short a = BitConverter.ToInt16(wav, data + 2 * j);
                short b = j + 1 < n ? BitConverter.ToInt16(wav, data + 2 * (j + 1)) : a;
                short s = (short)(a + (b - a) * (pos - j));
                for (int c = 0; c < f.ChannelCount; c++)
                {
                    if (f.BitsPerSample == 8)
                        ms.WriteByte((byte)((s >> 8) + 128));
                    else
                    {
                        ms.WriteByte((byte)s);
                        ms.WriteByte((byte)(s >> 8));
                    }
                }
            }
            return ms.ToArray();
        }
    }
}
