// Stand-in for CSCore (not served by any registry here): only the members that AudioConverter calls.
namespace CSCore
{
    /// <summary>
    /// Encoding of the samples of a wave format.
    /// </summary>
    public enum AudioEncoding : short
    {
        Pcm = 1,
        IeeeFloat = 3
    }

    /// <summary>
    /// Format of a wave stream: samplerate, bit depth, channels and encoding.
    /// </summary>
    public class WaveFormat
    {
        public WaveFormat(int sampleRate, int bits, int channels, AudioEncoding encoding, int extraSize)
        {
            SampleRate = sampleRate;
            BitsPerSample = bits;
            Channels = channels;
            WaveFormatTag = encoding;
            ExtraSize = extraSize;
        }

        public int SampleRate { get; private set; }

        public int BitsPerSample { get; private set; }

        public int Channels { get; private set; }

        public AudioEncoding WaveFormatTag { get; private set; }

        public int ExtraSize { get; private set; }

        public int BytesPerSample { get { return BitsPerSample / 8; } }

        public int BlockAlign { get { return BytesPerSample * Channels; } }

        public int BytesPerBlock { get { return BlockAlign; } }

        public int BytesPerSecond { get { return BlockAlign * SampleRate; } }
    }
}
