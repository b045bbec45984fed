// Stand-in for CSCore (not served by any registry here): the sources and the conversion chain that
// AudioConverter calls. Every stage keeps the time of its source, so a position set or read at the end
// of a chain is the position in the source file. Resampling is handed on to NAudio.Core.
using System;
using NAudio.Wave.SampleProviders;

namespace CSCore
{
    public interface IAudioSource : IDisposable
    {
        bool CanSeek { get; }

        WaveFormat WaveFormat { get; }

        /// <summary>
        /// Position in bytes (wave sources) or in samples (sample sources).
        /// </summary>
        long Position { get; set; }

        long Length { get; }
    }

    public interface IWaveSource : IAudioSource
    {
        int Read(byte[] buffer, int offset, int count);
    }

    public interface ISampleSource : IAudioSource
    {
        int Read(float[] buffer, int offset, int count);
    }

    public static class Extensions
    {
        public static IWaveSource ChangeSampleRate(this IWaveSource source, int sampleRate)
        {
            if (source.WaveFormat.SampleRate == sampleRate)
                return source;
            // In this stub a differing rate goes through NAudio's WDL resampler and always yields
            // 32 bit IEEE float. CSCore's ChangeSampleRate instead wraps the source in a DMO
            // resampler, which is a Windows component.
            return new ResamplerSource(source.ToSampleSource(), sampleRate).ToWaveSource(32);
        }

        public static ISampleSource ToSampleSource(this IWaveSource source)
        {
            return new WaveToSampleSource(source);
        }

        public static IWaveSource ToWaveSource(this ISampleSource source)
        {
            return source.ToWaveSource(16);
        }

        /// <param name="bits">8, 16 or 24 for PCM, 32 for IEEE float.</param>
        public static IWaveSource ToWaveSource(this ISampleSource source, int bits)
        {
            return new SampleToWaveSource(source, bits);
        }

        public static IWaveSource ToStereo(this IWaveSource source)
        {
            return source.ToChannels(2);
        }

        public static IWaveSource ToMono(this IWaveSource source)
        {
            return source.ToChannels(1);
        }

        static IWaveSource ToChannels(this IWaveSource source, int channels)
        {
            if (source.WaveFormat.Channels == channels)
                return source;
            return new ChannelSource(source.ToSampleSource(), channels).ToWaveSource(source.WaveFormat.BitsPerSample);
        }

        public static TimeSpan GetLength(this IAudioSource source)
        {
            return ToTime(source, source.Length);
        }

        public static TimeSpan GetPosition(this IAudioSource source)
        {
            return ToTime(source, source.Position);
        }

        public static void SetPosition(this IAudioSource source, TimeSpan position)
        {
            source.Position = position.Ticks * source.WaveFormat.SampleRate / TimeSpan.TicksPerSecond * FrameSize(source);
        }

        static TimeSpan ToTime(IAudioSource source, long units)
        {
            return TimeSpan.FromTicks(units / FrameSize(source) * TimeSpan.TicksPerSecond / source.WaveFormat.SampleRate);
        }

        /// <summary>
        /// Units (bytes or samples) of one sample frame of all channels.
        /// </summary>
        internal static int FrameSize(IAudioSource source)
        {
            return source is ISampleSource ? source.WaveFormat.Channels : source.WaveFormat.BlockAlign;
        }
    }

    /// <summary>
    /// A stage of the chain over one source: its length and position follow the source's in time.
    /// </summary>
    abstract class ChainSource<TSource> : IAudioSource where TSource : IAudioSource
    {
        protected readonly TSource m_source;

        protected ChainSource(TSource source)
        {
            m_source = source;
        }

        public abstract WaveFormat WaveFormat { get; }

        public bool CanSeek { get { return m_source.CanSeek; } }

        public long Length { get { return Convert(m_source.Length, m_source, this); } }

        public virtual long Position
        {
            get { return Convert(m_source.Position, m_source, this); }
            set { m_source.Position = Convert(value, this, m_source); }
        }

        static long Convert(long units, IAudioSource from, IAudioSource to)
        {
            return units / Extensions.FrameSize(from) * to.WaveFormat.SampleRate / from.WaveFormat.SampleRate * Extensions.FrameSize(to);
        }

        /// <summary>
        /// Reads from the source until count units are read or the source ends.
        /// </summary>
        protected static int ReadFully<T>(Func<T[], int, int, int> read, T[] buffer, int count)
        {
            int total = 0, read_now;
            while (total < count && (read_now = read(buffer, total, count - total)) > 0)
                total += read_now;
            return total;
        }

        public void Dispose()
        {
            m_source.Dispose();
        }
    }

    /// <summary>
    /// Decodes the PCM (8, 16, 24, 32 bit) or IEEE float samples of a wave source.
    /// </summary>
    class WaveToSampleSource : ChainSource<IWaveSource>, ISampleSource
    {
        readonly WaveFormat m_format;
        byte[] m_bytes = new byte[0];

        public WaveToSampleSource(IWaveSource source) : base(source)
        {
            m_format = new WaveFormat(source.WaveFormat.SampleRate, 32, source.WaveFormat.Channels, AudioEncoding.IeeeFloat, 0);
        }

        public override WaveFormat WaveFormat { get { return m_format; } }

        public int Read(float[] buffer, int offset, int count)
        {
            WaveFormat format = m_source.WaveFormat;
            int bytes = format.BytesPerSample;
            count -= count % format.Channels;
            if (m_bytes.Length < count * bytes)
                m_bytes = new byte[count * bytes];
            int read = ReadFully<byte>(m_source.Read, m_bytes, count * bytes) / format.BlockAlign * format.Channels;
            for (int i = 0; i < read; i++)
            {
                int p = i * bytes;
                switch (bytes)
                {
                    case 1: buffer[offset + i] = (m_bytes[p] - 128) / 128f; break;
                    case 2: buffer[offset + i] = BitConverter.ToInt16(m_bytes, p) / 32768f; break;
                    case 3: buffer[offset + i] = ((m_bytes[p] << 8 | m_bytes[p + 1] << 16 | m_bytes[p + 2] << 24) >> 8) / 8388608f; break;
                    default:
                        buffer[offset + i] = format.WaveFormatTag == AudioEncoding.IeeeFloat ? BitConverter.ToSingle(m_bytes, p) : BitConverter.ToInt32(m_bytes, p) / 2147483648f;
                        break;
                }
            }
            return read;
        }
    }

    /// <summary>
    /// Encodes samples as 8, 16 or 24 bit PCM, or as 32 bit IEEE float.
    /// </summary>
    class SampleToWaveSource : ChainSource<ISampleSource>, IWaveSource
    {
        readonly WaveFormat m_format;
        float[] m_samples = new float[0];

        public SampleToWaveSource(ISampleSource source, int bits) : base(source)
        {
            m_format = new WaveFormat(source.WaveFormat.SampleRate, bits, source.WaveFormat.Channels, bits == 32 ? AudioEncoding.IeeeFloat : AudioEncoding.Pcm, 0);
        }

        public override WaveFormat WaveFormat { get { return m_format; } }

        public int Read(byte[] buffer, int offset, int count)
        {
            int bytes = m_format.BytesPerSample;
            int count_samples = count / m_format.BlockAlign * m_format.Channels;
            if (m_samples.Length < count_samples)
                m_samples = new float[count_samples];
            int read = ReadFully<float>(m_source.Read, m_samples, count_samples);
            for (int i = 0; i < read; i++)
            {
                float sample = Math.Max(-1f, Math.Min(1f, m_samples[i]));
                int p = offset + i * bytes;
                if (bytes == 4)
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(m_samples[i]), 0, buffer, p, 4);
                    continue;
                }
                int value = bytes == 1 ? (int)Math.Round(sample * 127f) + 128 : (int)Math.Round(sample * ((1 << (bytes * 8 - 1)) - 1));
                for (int b = 0; b < bytes; b++)
                    buffer[p + b] = (byte)(value >> (8 * b));
            }
            return read * bytes;
        }
    }

    /// <summary>
    /// Resamples a sample source through NAudio's WDL resampler.
    /// </summary>
    class ResamplerSource : ChainSource<ISampleSource>, ISampleSource, NAudio.Wave.ISampleProvider
    {
        readonly WaveFormat m_format;
        WdlResamplingSampleProvider m_resampler;

        public ResamplerSource(ISampleSource source, int sampleRate) : base(source)
        {
            m_format = new WaveFormat(sampleRate, 32, source.WaveFormat.Channels, AudioEncoding.IeeeFloat, 0);
            m_resampler = new WdlResamplingSampleProvider(this, sampleRate);
        }

        public override WaveFormat WaveFormat { get { return m_format; } }

        public override long Position
        {
            get { return base.Position; }
            set
            {
                base.Position = value;
                m_resampler = new WdlResamplingSampleProvider(this, m_format.SampleRate);
            }
        }

        public int Read(float[] buffer, int offset, int count)
        {
            return m_resampler.Read(buffer, offset, count - count % m_format.Channels);
        }

        NAudio.Wave.WaveFormat NAudio.Wave.ISampleProvider.WaveFormat
        {
            get { return NAudio.Wave.WaveFormat.CreateIeeeFloatWaveFormat(m_source.WaveFormat.SampleRate, m_source.WaveFormat.Channels); }
        }

        int NAudio.Wave.ISampleProvider.Read(float[] buffer, int offset, int count)
        {
            return m_source.Read(buffer, offset, count);
        }
    }

    /// <summary>
    /// Mixes the channels of a sample source down to mono, or spreads them to more channels.
    /// </summary>
    class ChannelSource : ChainSource<ISampleSource>, ISampleSource
    {
        readonly WaveFormat m_format;
        float[] m_samples = new float[0];

        public ChannelSource(ISampleSource source, int channels) : base(source)
        {
            m_format = new WaveFormat(source.WaveFormat.SampleRate, 32, channels, AudioEncoding.IeeeFloat, 0);
        }

        public override WaveFormat WaveFormat { get { return m_format; } }

        public int Read(float[] buffer, int offset, int count)
        {
            int channels_in = m_source.WaveFormat.Channels, channels_out = m_format.Channels;
            int frames = count / channels_out;
            if (m_samples.Length < frames * channels_in)
                m_samples = new float[frames * channels_in];
            frames = ReadFully<float>(m_source.Read, m_samples, frames * channels_in) / channels_in;
            for (int f = 0; f < frames; f++)
            {
                for (int c = 0; c < channels_out; c++)
                {
                    float sample = 0f;
                    if (channels_out == 1)
                    {
                        for (int i = 0; i < channels_in; i++)
                            sample += m_samples[f * channels_in + i] / channels_in;
                    }
                    else
                        sample = m_samples[f * channels_in + c % channels_in];
                    buffer[offset + f * channels_out + c] = sample;
                }
            }
            return frames * channels_out;
        }
    }
}
