// Stand-in for CSCore.MediaFoundation (not served by any registry here): encodes through Debian's
// ffmpeg, run as a process, into the container that the destination's file name names.
using System;
using CSCore.Ffmpeg;

namespace CSCore.MediaFoundation
{
    public class MediaFoundationEncoder : IDisposable
    {
        readonly FfmpegProcess m_ffmpeg;

        /// <param name="sourceFormat">Format of the data given to Write.</param>
        /// <param name="fileName">Destination file; its extension names the container.</param>
        /// <param name="encoder">Name of the ffmpeg audio encoder.</param>
        /// <param name="bitrate">Bitrate in kilobits per second.</param>
        public MediaFoundationEncoder(WaveFormat sourceFormat, string fileName, string encoder, int bitrate)
        {
            m_ffmpeg = new FfmpegProcess("-f " + FfmpegProcess.RawFormat(sourceFormat) + " -ar " + sourceFormat.SampleRate + " -ac " + sourceFormat.Channels
                + " -i pipe:0 -c:a " + encoder + " -b:a " + bitrate + "k " + FfmpegProcess.Quote(fileName));
        }

        public static MediaFoundationEncoder CreateAACEncoder(WaveFormat sourceFormat, string fileName, int bitrate)
        {
            return new MediaFoundationEncoder(sourceFormat, fileName, "aac", bitrate);
        }

        public static MediaFoundationEncoder CreateMP3Encoder(WaveFormat sourceFormat, string fileName, int bitrate)
        {
            return new MediaFoundationEncoder(sourceFormat, fileName, "libmp3lame", bitrate);
        }

        public static MediaFoundationEncoder CreateWMAEncoder(WaveFormat sourceFormat, string fileName, int bitrate)
        {
            return new MediaFoundationEncoder(sourceFormat, fileName, "wmav2", bitrate);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            m_ffmpeg.Input.Write(buffer, offset, count);
        }

        /// <summary>
        /// Finishes the file; throws when ffmpeg failed.
        /// </summary>
        public void Dispose()
        {
            m_ffmpeg.Finish();
        }
    }
}
