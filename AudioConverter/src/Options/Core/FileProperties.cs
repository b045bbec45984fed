using System;

namespace Options.Core
{
    /// <summary>
    /// Properties of an opened source file.
    /// </summary>
    public class FileProperties
    {
        /// <summary>
        /// Length of the source file.
        /// </summary>
        public TimeSpan Length { get; set; }

        /// <summary>
        /// Wave format of the source file.
        /// </summary>
        public WaveFormatProperties WaveFormat { get; } = new WaveFormatProperties();
    }

    /// <summary>
    /// Wave format of an opened source file.
    /// </summary>
    public class WaveFormatProperties
    {
        /// <summary>
        /// The setters check nothing. For PCM the values agree as BytesPerSecond = SampleRate ×
        /// BlockAlign, e.g. 44100 × 4 = 176400.
        /// </summary>
        public string Format { get; set; }
        public int BitsPerSample { get; set; }
        public int BlockAlign { get; set; }
        public int BytesPerBlock { get; set; }
        public int BytesPerSample { get; set; }
        public int BytesPerSecond { get; set; }
        public int Channels { get; set; }
        public int ExtraSize { get; set; }
        public int SampleRate { get; set; }
    }
}
