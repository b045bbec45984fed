/*
 * Encodes PCM bytes into an APE file through the native MACDll functions. Init creates a
 * compressor handle and starts it on the output file with the PCM format and the chosen
 * compression level. Encode hands each buffer over whole, and Close finishes the file and destroys
 * the handle. The level can be set directly or through ConfigString, and takes effect at the next
 * Init.
 */
using System;
using System.Runtime.InteropServices;
namespace AudioConverter.Core
{
    class EncoderAPE : AudioEncoder
    {
        private const string MAC_DLL = "MACDll.dll";
        /// <summary>
        /// Passed as the total audio size, so the compressor is not told in advance how many bytes
        /// will come.
        /// </summary>
        private const int MAX_AUDIO_BYTES_UNKNOWN = -1;

        IntPtr m_hAPECompress;

        /// <summary>
        /// Read only by Init, so a change applies to the next file started.
        /// </summary>
        APE_COMPRESSION_LEVELS m_udeCompressionLevel = APE_COMPRESSION_LEVELS.COMPRESSION_LEVEL_NORMAL;

        /// <summary>
        /// Each level is handed to c_APECompress_Start as its integer, e.g. 2000 for normal.
        /// </summary>
        public enum APE_COMPRESSION_LEVELS
        {
            COMPRESSION_LEVEL_FAST = 1000,
            COMPRESSION_LEVEL_NORMAL = 2000,
            COMPRESSION_LEVEL_HIGH = 3000,
            COMPRESSION_LEVEL_EXTRA_HIGH = 4000,
            COMPRESSION_LEVEL_INSANE = 5000
        }

        #region MACDll

        [DllImport(MAC_DLL)]
        private static extern IntPtr c_APECompress_Create(ref int pErrorCode);

        [DllImport(MAC_DLL)]
        private static extern void c_APECompress_Destroy(IntPtr hAPECompress);

        [DllImport(MAC_DLL, CharSet = CharSet.Ansi)]
        private static extern int c_APECompress_Start(IntPtr hAPECompress, string pOutputFilename, WinAPI_WinMM.WaveFormatEx pwfeInput,
            int nMaxAudioBytes, int nCompressionLevel, IntPtr pHeaderData, int nHeaderBytes);

        [DllImport(MAC_DLL)]
        private static extern int c_APECompress_AddData(IntPtr hAPECompress, byte[] pData, int nBytes);

        [DllImport(MAC_DLL)]
        private static extern int c_APECompress_Finish(IntPtr hAPECompress, IntPtr pTerminatingData, int nTerminatingBytes, int nWAVTerminatingBytes);

        #endregion

        public APE_COMPRESSION_LEVELS CompressionLevel
        {
            get { return m_udeCompressionLevel; }
            set { m_udeCompressionLevel = value; }
        }

        public string ConfigString
        {
            // Stored as the level's name, e.g. "APECFG COMPRESSION_LEVEL_HIGH", which the setter
            // parses back; a name that is not in the enum makes Enum.Parse throw.
            get { return "APECFG " + m_udeCompressionLevel.ToString(); }
            set
            {
                var parameters = value.Split(' ');

                if (parameters[0] != "APECFG") System.Diagnostics.Debugger.Break();

                m_udeCompressionLevel = (APE_COMPRESSION_LEVELS)Enum.Parse(typeof(APE_COMPRESSION_LEVELS), parameters[1]);
            }
        }

        public string[] Extensions
        {
            get { return new string[] { "ape" }; }
        }

        public int OptimalBufferSize
        {
            get { return 0x2000; }
        }

        public bool Init(int samplerate, short bits, short channels, string file, System.Collections.Generic.List<TagItem> tags)
        {
            // Finishes any compressor still open before starting a new file.
            Close();

            if (file == "") return false;

            int error = 0;
            m_hAPECompress = c_APECompress_Create(ref error);
            // Only the handle is checked; the error code filled in by the create call is not read.
            if (m_hAPECompress == IntPtr.Zero) return false;

            // The tags are written on the finished file (SetID3Tags)
            if (c_APECompress_Start(m_hAPECompress, file, Helpers.CreateWFX(samplerate, channels, bits), MAX_AUDIO_BYTES_UNKNOWN,
                (int)m_udeCompressionLevel, IntPtr.Zero, 0) != 0)
            {
                // Destroyed and zeroed here so Close, which tests the handle, does not try to
                // finish a compressor that never started.
                c_APECompress_Destroy(m_hAPECompress);
                m_hAPECompress = IntPtr.Zero;
                return false;
            }

            return true;
        }

        public bool Encode(byte[] buffer_samples, int buffer_len, ref int buffer_used)
        {
            buffer_used = 0;
            // The whole buffer is passed at once, so buffer_used ends as either 0 on failure or
            // buffer_len.
            if (c_APECompress_AddData(m_hAPECompress, buffer_samples, buffer_len) != 0) return false;

            buffer_used = buffer_len;
            return true;
        }

        public bool Encode(float[] buffer_samples, int buffer_len, ref int buffer_used)
        {
            // Monkey's Audio takes PCM bytes only
            buffer_used = 0;
            return false;
        }

        public bool Close()
        {
            if (m_hAPECompress == IntPtr.Zero) return false;

            // The handle is destroyed and zeroed even when Finish fails; only the return value
            // reports the failure.
            int ret = c_APECompress_Finish(m_hAPECompress, IntPtr.Zero, 0, 0);
            c_APECompress_Destroy(m_hAPECompress);
            m_hAPECompress = IntPtr.Zero;
            return ret == 0;
        }
    }
}
