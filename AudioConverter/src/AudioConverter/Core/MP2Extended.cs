using CSCore;
using CSCore.MediaFoundation;

namespace AudioConverter.Core
{
    /// <summary>
    /// Creates the MP2 (MPEG-1 Layer II) encoder beside the AAC, MP3 and WMA encoders of MediaFoundationEncoder.
    /// </summary>
    static class MP2Extended
    {
        /// <summary>
        /// The encoder writes to file at the given bitrate from audio in sourceFormat.
        /// </summary>
        public static MediaFoundationEncoder CreateMP2Encoder(WaveFormat sourceFormat, string file, int bitrate)
        {
            return new MediaFoundationEncoder(sourceFormat, file, "mp2", bitrate);
        }
    }
}
