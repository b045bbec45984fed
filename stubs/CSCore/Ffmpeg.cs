// Stand-in for CSCore.Ffmpeg (not served by any registry here): decodes through Debian's ffmpeg, run
// as a process, into a temporary WAV file that is then read like any other.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using CSCore.Codecs.WAV;

namespace CSCore.Ffmpeg
{
    public class FfmpegDecoder : IWaveSource
    {
        readonly string m_tempFile = Path.GetTempFileName();
        readonly IWaveSource m_source;

        /// <summary>
        /// Decodes the file; throws when ffmpeg can't decode it.
        /// </summary>
        public FfmpegDecoder(string fileName)
        {
            try
            {
                new FfmpegProcess("-i " + FfmpegProcess.Quote(fileName) + " -vn -c:a pcm_s16le -f wav " + FfmpegProcess.Quote(m_tempFile)).Finish();
                m_source = new WaveFileSource(new NAudio.Wave.WaveFileReader(m_tempFile));
            }
            catch
            {
                File.Delete(m_tempFile);
                throw;
            }
        }

        public bool CanSeek { get { return true; } }

        public WaveFormat WaveFormat { get { return m_source.WaveFormat; } }

        public long Position
        {
            get { return m_source.Position; }
            set { m_source.Position = value; }
        }

        public long Length { get { return m_source.Length; } }

        public int Read(byte[] buffer, int offset, int count)
        {
            return m_source.Read(buffer, offset, count);
        }

        public void Dispose()
        {
            m_source.Dispose();
            File.Delete(m_tempFile);
        }
    }

    /// <summary>
    /// Debian's ffmpeg run as a process, fed through its standard input.
    /// </summary>
    class FfmpegProcess
    {
        readonly Process m_process;
        readonly StringBuilder m_errors = new StringBuilder();

        public FfmpegProcess(string arguments)
        {
            m_process = new Process();
            m_process.StartInfo = new ProcessStartInfo("ffmpeg", "-hide_banner -nostats -v error -y " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            m_process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (m_errors) m_errors.AppendLine(e.Data); };
            m_process.Start();
            m_process.BeginErrorReadLine();
        }

        public Stream Input { get { return m_process.StandardInput.BaseStream; } }

        /// <summary>
        /// Ends the input and waits for ffmpeg; throws when it failed.
        /// </summary>
        public void Finish()
        {
            try
            {
                m_process.StandardInput.Close();
            }
            catch (IOException)
            {
            }
            m_process.WaitForExit();
            int exitCode = m_process.ExitCode;
            m_process.Dispose();
            if (exitCode != 0)
                lock (m_errors) throw new InvalidDataException("ffmpeg failed: " + m_errors.ToString().Trim());
        }

        public static string Quote(string path)
        {
            return "\"" + path + "\"";
        }

        /// <summary>
        /// ffmpeg's name of the raw sample format of a wave format.
        /// </summary>
        public static string RawFormat(WaveFormat format)
        {
            if (format.WaveFormatTag == AudioEncoding.IeeeFloat)
                return "f32le";
            return format.BitsPerSample == 8 ? "u8" : "s" + format.BitsPerSample + "le";
        }
    }
}
