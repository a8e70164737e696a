// Stand-in for System.Speech.AudioFormat (System.Speech runs on Windows only): the audio format
// that RoboVoice3 asks of the synthesizer's stream output.
namespace System.Speech.AudioFormat
{
    public enum AudioBitsPerSample
    {
        Eight = 8,
        Sixteen = 16
    }

    public enum AudioChannel
    {
        Mono = 1,
        Stereo = 2
    }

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
