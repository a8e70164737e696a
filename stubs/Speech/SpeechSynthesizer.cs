// Stand-in for System.Speech.Synthesis (System.Speech runs on Windows only): the SpeechSynthesizer
// members RoboVoice3 calls. The speech itself is made by Debian's espeak-ng (`espeak-ng --voices`
// lists the voices; `--stdin --stdout` speaks a text into a WAV). To a stream, the WAV's samples
// are converted to the format the caller asks for and written raw, with no header, as
// SetOutputToAudioStream does; to the default device, espeak-ng plays the text itself.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Speech.AudioFormat;

namespace System.Speech.Synthesis
{
    public enum VoiceGender
    {
        NotSet,
        Male,
        Female,
        Neutral
    }

    public enum SynthesizerState
    {
        Ready,
        Speaking,
        Paused
    }

    public class VoiceInfo
    {
        internal VoiceInfo(string name, string language, VoiceGender gender)
        {
            Name = name;
            Language = language;
            Gender = gender;
        }

        public string Name { get; }
        public VoiceGender Gender { get; }
        /// <summary>The espeak-ng voice (-v) that speaks for this one.</summary>
        internal string Language { get; }
    }

    public class InstalledVoice
    {
        internal InstalledVoice(VoiceInfo voiceInfo)
        {
            VoiceInfo = voiceInfo;
        }

        public VoiceInfo VoiceInfo { get; }
    }

    public sealed class SpeechSynthesizer : IDisposable
    {
        private const string ESPEAK = "espeak-ng";

        // No voice chosen: espeak-ng speaks with its default voice.
        private VoiceInfo voice;
        // Output: null = discarded, stream == null and toDevice = the default audio device.
        private bool toDevice;
        private Stream stream;
        private SpeechAudioFormatInfo format;

        public SynthesizerState State { get; private set; } = SynthesizerState.Ready;

        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            // espeak-ng --voices: "Pty Language Age/Gender VoiceName File Other Languages", one voice a line.
            List<InstalledVoice> voices = new List<InstalledVoice>();
            string[] lines = Run(new[] { "--voices" }, null).Split('\n');
            for (int i = 1; i < lines.Length; i++)
            {
                string[] f = lines[i].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (f.Length < 4)
                    continue;
                VoiceGender gender = f[2].EndsWith("/F") ? VoiceGender.Female : f[2].EndsWith("/M") ? VoiceGender.Male : VoiceGender.NotSet;
                voices.Add(new InstalledVoice(new VoiceInfo(f[3], f[1], gender)));
            }
            return voices.AsReadOnly();
        }

        public void SelectVoice(string name)
        {
            foreach (InstalledVoice v in GetInstalledVoices())
            {
                if (v.VoiceInfo.Name == name)
                {
                    voice = v.VoiceInfo;
                    return;
                }
            }
            throw new ArgumentException("Cannot set voice. No matching voice is installed or the voice was disabled.", "name");
        }

        /// <summary>The first voice of that gender; with none, the voice stays as it is.</summary>
        public void SelectVoiceByHints(VoiceGender gender)
        {
            foreach (InstalledVoice v in GetInstalledVoices())
            {
                if (v.VoiceInfo.Gender == gender)
                {
                    voice = v.VoiceInfo;
                    return;
                }
            }
        }

        public void SetOutputToDefaultAudioDevice()
        {
            toDevice = true;
            stream = null;
        }

        public void SetOutputToAudioStream(Stream audioDestination, SpeechAudioFormatInfo formatInfo)
        {
            toDevice = false;
            stream = audioDestination;
            format = formatInfo;
        }

        public void SetOutputToNull()
        {
            toDevice = false;
            stream = null;
        }

        public void Speak(string textToSpeak)
        {
            List<string> args = new List<string>();
            if (voice != null)
                args.AddRange(new[] { "-v", voice.Language });
            args.Add("--stdin");
            State = SynthesizerState.Speaking;
            try
            {
                if (toDevice)
                {
                    Run(args, textToSpeak);
                }
                else if (stream != null)
                {
                    args.Add("--stdout");
                    WriteConverted(RunBytes(args, textToSpeak));
                }
            }
            finally
            {
                State = SynthesizerState.Ready;
            }
        }

        public void Pause()
        {
            State = SynthesizerState.Paused;
        }

        /// <summary>Speak runs to its end before it returns, so no speech is ever queued to cancel.</summary>
        public void SpeakAsyncCancelAll()
        {
        }

        public void Dispose()
        {
            stream = null;
        }

        /// <summary>
        /// Takes the 16-bit PCM of espeak-ng's WAV (its "fmt " and "data" chunks; piped, the data
        /// size is not filled in, so the data runs to the end) and writes it to the stream at the
        /// asked rate (linear interpolation), sample size (8 bits unsigned or 16 bits signed,
        /// little-endian) and channel count.
        /// </summary>
        private void WriteConverted(byte[] wav)
        {
            int rate = 0, channels = 1, pos = 12, data = wav.Length;
            while (pos + 8 <= wav.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, pos, 4);
                int size = BitConverter.ToInt32(wav, pos + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(wav, pos + 10);
                    rate = BitConverter.ToInt32(wav, pos + 12);
                }
                else if (id == "data")
                {
                    data = pos + 8;
                    break;
                }
                pos += 8 + size;
            }
            int count = (wav.Length - data) / (2 * channels);
            if (rate == 0 || count == 0)
                return;
            int outCount = (int)((long)count * format.SamplesPerSecond / rate);
            BinaryWriter w = new BinaryWriter(stream);
            for (int i = 0; i < outCount; i++)
            {
                double p = (double)i * rate / format.SamplesPerSecond;
                int a = (int)p;
                int b = Math.Min(a + 1, count - 1);
                short s = (short)Math.Round(Sample(wav, data, channels, a) * (1 - (p - a)) + Sample(wav, data, channels, b) * (p - a));
                for (int c = 0; c < format.ChannelCount; c++)
                {
                    if (format.BitsPerSample == 8)
                        w.Write((byte)((s >> 8) + 128));
                    else
                        w.Write(s);
                }
            }
            w.Flush();
        }

        private static short Sample(byte[] wav, int data, int channels, int index)
        {
            return BitConverter.ToInt16(wav, data + index * 2 * channels);
        }

        private static string Run(IEnumerable<string> args, string input)
        {
            return System.Text.Encoding.UTF8.GetString(RunBytes(args, input));
        }

        private static byte[] RunBytes(IEnumerable<string> args, string input)
        {
            ProcessStartInfo psi = new ProcessStartInfo(ESPEAK) { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string a in args)
                psi.ArgumentList.Add(a);
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Write(input ?? "");
                p.StandardInput.Close();
                MemoryStream output = new MemoryStream();
                p.StandardOutput.BaseStream.CopyTo(output);
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(ESPEAK + " ended with code " + p.ExitCode);
                return output.ToArray();
            }
        }
    }
}
