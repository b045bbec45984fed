// Stand-in for CSCore (not served by any registry here): the codec factory and the WAV reader and
// writer, handed on to NAudio.Core. Every other file is decoded by Debian's ffmpeg (see Ffmpeg.cs).
using System;
using System.IO;
using CSCore.Ffmpeg;

namespace CSCore.Codecs
{
    public class CodecFactory
    {
        public static CodecFactory Instance { get; } = new CodecFactory();

        /// <summary>
        /// Opens a decoder for the file; throws when the file can't be decoded.
        /// </summary>
        public IWaveSource GetCodec(string fileName)
        {
            if (string.Equals(Path.GetExtension(fileName), ".wav", StringComparison.OrdinalIgnoreCase))
            {
                var reader = new NAudio.Wave.WaveFileReader(fileName);
                if (reader.WaveFormat.Encoding != NAudio.Wave.WaveFormatEncoding.Pcm && reader.WaveFormat.Encoding != NAudio.Wave.WaveFormatEncoding.IeeeFloat
                    && reader.WaveFormat.Encoding != NAudio.Wave.WaveFormatEncoding.Extensible)
                {
                    reader.Dispose();
                    return new FfmpegDecoder(fileName);
                }
                return new WAV.WaveFileSource(reader);
            }
            return new FfmpegDecoder(fileName);
        }
    }
}

namespace CSCore.Codecs.WAV
{
    /// <summary>
    /// A PCM or IEEE float WAV file read by NAudio.
    /// </summary>
    class WaveFileSource : IWaveSource
    {
        readonly NAudio.Wave.WaveFileReader m_reader;
        readonly WaveFormat m_format;

        public WaveFileSource(NAudio.Wave.WaveFileReader reader)
        {
            m_reader = reader;
            NAudio.Wave.WaveFormat format = reader.WaveFormat;
            m_format = new WaveFormat(format.SampleRate, format.BitsPerSample, format.Channels,
                format.Encoding == NAudio.Wave.WaveFormatEncoding.IeeeFloat || (format.Encoding == NAudio.Wave.WaveFormatEncoding.Extensible && IsFloatSubFormat(format)) ? AudioEncoding.IeeeFloat : AudioEncoding.Pcm, format.ExtraSize);
        }

        /// <summary>
        /// The sub format of an extensible format starts at byte 6 of its extra data with the format tag (3 for IEEE float).
        /// </summary>
        static bool IsFloatSubFormat(NAudio.Wave.WaveFormat format)
        {
            var extra = format as NAudio.Wave.WaveFormatExtraData;
            return extra != null && extra.ExtraSize >= 22 && extra.ExtraData[6] == (byte)AudioEncoding.IeeeFloat;
        }

        public bool CanSeek { get { return true; } }

        public WaveFormat WaveFormat { get { return m_format; } }

        public long Position
        {
            get { return m_reader.Position; }
            set { m_reader.Position = Math.Min(value - value % m_format.BlockAlign, m_reader.Length); }
        }

        public long Length { get { return m_reader.Length; } }

        public int Read(byte[] buffer, int offset, int count)
        {
            return m_reader.Read(buffer, offset, count);
        }

        public void Dispose()
        {
            m_reader.Dispose();
        }
    }

    /// <summary>
    /// Writes a WAV file through NAudio.
    /// </summary>
    public class WaveWriter : IDisposable
    {
        readonly NAudio.Wave.WaveFileWriter m_writer;

        public WaveWriter(string fileName, WaveFormat format)
        {
            m_writer = new NAudio.Wave.WaveFileWriter(fileName, format.WaveFormatTag == AudioEncoding.IeeeFloat
                ? NAudio.Wave.WaveFormat.CreateIeeeFloatWaveFormat(format.SampleRate, format.Channels)
                : new NAudio.Wave.WaveFormat(format.SampleRate, format.BitsPerSample, format.Channels));
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            m_writer.Write(buffer, offset, count);
        }

        public void Dispose()
        {
            m_writer.Dispose();
        }
    }
}
