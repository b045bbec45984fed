/*
 * Declares the native entry points of the Vorbis encoder, the Ogg packet framer and the vorbisfile
 * decoder, all called with the C calling convention. Native state objects (info, comment, DSP,
 * block, packet, Ogg stream, decoder) are passed as IntPtr, so the caller owns unmanaged memory
 * for each one, must run the matching init function before use, and must run the clear function
 * afterwards. Encoding goes through info setup, then analysis and block init, then header packets
 * into the Ogg stream. It then loops over buffer, wrote, blockout, analysis and bitrate flush,
 * taking finished pages from pageout.
 */
using System;
using System.Runtime.InteropServices;

namespace AudioConverter.Core
{
    internal static class WinAPI_Vorbis
    {
        private const string VORBIS_DLL = "vorbis.dll";
        private const string OGG_DLL="ogg.dll";
        private const string VF_DLL="vorbisfile.dll";

        #region Init Library

        /// <summary>
        /// DllImport loads each library on its first call, so this search path must be set before
        /// any Vorbis, Ogg or vorbisfile function is used; false means it failed, and
        /// Marshal.GetLastWin32Error gives the reason.
        /// </summary>
        [DllImport("kernel32",SetLastError=true)]
        public static extern bool SetDllDirectory(string lpPathName);

        #endregion

        #region Structures

        /// <summary>
        /// Fields follow the native info structure's order (version, channels, rate, the three
        /// bitrate bounds and window), so the memory returned by ov_info can be copied into it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class vorbis_info
        {
            public int version,
                Channels,
                rate,
                bitrate_upper,
                bitrate_nominal,
                bitrate_lower,
                bitrate_window,
                codec_setup;

            public vorbis_info()
            {
            }
        }

        /// <summary>
        /// Filled by ogg_stream_pageout or ogg_stream_flush: a finished page is header_len bytes at
        /// pHeader followed by body_len bytes at pBody, and both point into stream-owned memory
        /// that the next call on that stream may reuse, so write them out first.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ogg_page
        {
            public System.IntPtr pHeader;
            public int header_len;
            public System.IntPtr pBody;
            public int body_len;

            public ogg_page()
            {
            }
        }

        /// <summary>
        /// Values for ov_read's bigendianp argument.
        /// </summary>
        public enum byte_packing
        {
            little_endian = 0x00,
            big_endian = 0x01
        }

        /// <summary>
        /// Values for ov_read's wordsize argument, counted in bytes per sample.
        /// </summary>
        public enum word_size
        {
            eight_bit = 1,
            sixteen_bit = 2
        }

        /// <summary>
        /// Request codes for vorbis_encode_ctl; they take effect only between
        /// vorbis_encode_setup_managed or vorbis_encode_setup_vbr and vorbis_encode_setup_init.
        /// </summary>
        public enum vorbis_enc_setup_cmds : int
        {
            OV_ECTL_RATEMANAGE_GET = 0x10,
            OV_ECTL_RATEMANAGE_SET = 0x11,
            OV_ECTL_RATEMANAGE_AVG = 0x12,
            OV_ECTL_RATEMANAGE_HARD = 0x13,
            OV_ECTL_RATEMANAGE2_GET = 0x14,
            OV_ECTL_RATEMANAGE2_SET = 0x15,

            OV_ECTL_LOWPASS_GET = 0x20,
            OV_ECTL_LOWPASS_SET = 0x21,

            OV_ECTL_IBLOCK_GET = 0x30,
            OV_ECTL_IBLOCK_SET = 0x31
        }

        #endregion

        #region Import Library
        #region Vorbis VcEdit
        /// <summary>
        /// Returns the count-th value (counting from zero) of the named tag, or a null pointer when
        /// there is no such entry.
        /// </summary>
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr vorbis_comment_query(IntPtr vorbiscomment,
            [MarshalAs(UnmanagedType.LPStr)] string TagName, int count);

        #endregion

        #region VorbisFile
        /// <summary>
        /// link -1 selects the comments of the current logical bitstream.
        /// </summary>
        [DllImport(VF_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ov_comment(IntPtr ovf_struct, int link);
        [DllImport(VF_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ov_time_seek(IntPtr ovf_struct, double seconds);
        /// <summary>
        /// pcmChannels receives a pointer to one float array per channel; the return is samples per
        /// channel, 0 at end of stream, negative on error.
        /// </summary>
        [DllImport(VF_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ov_read_float(IntPtr ovf_struct, ref IntPtr pcmChannels, int samples, ref int bitstream);
        /// <summary>
        /// length counts bytes, not array elements: a short[] of 4096 elements is passed as 8192;
        /// sgned 1 asks for signed samples, and the return is bytes written.
        /// </summary>
        [DllImport(VF_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ov_read(IntPtr ovf_struct,
            [MarshalAs(UnmanagedType.LPArray)] short[] buffer, int length, byte_packing bigendianp, word_size wordsize, int sgned, ref int bitstream);
        /// <summary>
        /// Passing -1 as i totals every logical bitstream; C# long matches the native 64-bit
        /// return.
        /// </summary>
        [DllImport(VF_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern long ov_pcm_total(IntPtr ovf_struct, int i);
        [DllImport(VF_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern double ov_time_total(IntPtr ovf_struct, int i);
        [DllImport(VF_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ov_info(IntPtr ovf_struct, int link);
        /// <summary>
        /// hFile must be a C runtime FILE pointer; initial and ibytes describe data already read
        /// from it, normally 0 and 0. A nonzero return means ovf_struct was not set up and must not
        /// be used.
        /// </summary>
        [DllImport(VF_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ov_open(IntPtr hFile, IntPtr ovf_struct, int initial, int ibytes);
        /// <summary>
        /// Releases decoder state and, for a file opened with ov_open, closes that file.
        /// </summary>
        [DllImport(VF_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ov_clear(IntPtr ovf_struct);
        #endregion

        #region Vorbis
        /// <summary>
        /// Must run on the info memory before either encode setup call.
        /// </summary>
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_info_init(IntPtr VorbisInfo);
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_comment_init(IntPtr VorbisComment);
        /// <summary>
        /// base_quality runs from -0.1 to 1.0; a return of 0 means the info structure is ready.
        /// </summary>
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_encode_init_vbr(IntPtr VorbisInfo, int channels, int samplerate, float base_quality);
        /// <summary>
        /// Bitrates are in bits per second, so 128 kbps is passed as 128000; -1 leaves a bound
        /// unset.
        /// </summary>
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_encode_init(IntPtr VorbisInfo, int channels, int samplerate, int max_bitrate,
            int nom_bitrate, int min_bitrate);
        /// <summary>
        /// Runs only after encode setup succeeds; vorbis_block_init then builds the block from this
        /// DSP state.
        /// </summary>
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_analysis_init(IntPtr VorbisDSP, IntPtr VorbisInfo);
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_block_init(IntPtr VorbisDSP, IntPtr VorbisBlock);
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_block_clear(IntPtr VorbisBlock);
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_dsp_clear(IntPtr VorbisDSP);
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_comment_clear(IntPtr VorbisComment);
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_info_clear(IntPtr VorbisInfo);
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_comment_add_tag(IntPtr VorbisComment,
            [MarshalAs(UnmanagedType.LPStr)] string Tag,
            [MarshalAs(UnmanagedType.LPStr)] string TagValue);
        /// <summary>
        /// Returns one float buffer per channel with room for VorbisSamples samples each; samples
        /// go in scaled to the range -1 to 1.
        /// </summary>
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr vorbis_analysis_buffer(IntPtr VorbisDSP, int VorbisSamples);
        /// <summary>
        /// Reports how many samples per channel were filled; passing 0 marks end of input so the
        /// encoder drains its last blocks.
        /// </summary>
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_analysis_wrote(IntPtr VorbisDSP, int VorbisSamples);
        /// <summary>
        /// Produces the three header packets, which go into ogg_stream_packetin in order and are
        /// flushed before any audio so audio starts on a new page.
        /// </summary>
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_analysis_headerout(IntPtr VorbisDSP, IntPtr VorbisComment, IntPtr header,
            IntPtr header_comm,
            IntPtr header_code);
        /// <summary>
        /// Returns 1 while a block is ready; each block goes through vorbis_analysis with a null
        /// packet, then vorbis_bitrate_addblock, then vorbis_bitrate_flushpacket repeated until it
        /// returns 0.
        /// </summary>
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_analysis_blockout(IntPtr VorbisDSP, IntPtr VorbisBlock);
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_analysis(IntPtr VorbisBlock, IntPtr packet);
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_bitrate_addblock(IntPtr VorbisBlock);
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_bitrate_flushpacket(IntPtr VorbisDSP, IntPtr packet);
        #endregion

        #region OGG
        /// <summary>
        /// serial is written into every page header of this logical stream.
        /// </summary>
        [DllImport(OGG_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_init(IntPtr OggStream, int serial);
        [DllImport(OGG_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ogg_stream_clear(IntPtr OggStream);
        [DllImport(OGG_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_packetin(IntPtr OggStream, IntPtr packet);
        /// <summary>
        /// Forces out a page even if it is not full; returns nonzero while a page was produced, so
        /// it is called in a loop until 0.
        /// </summary>
        [DllImport(OGG_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_flush(IntPtr OggStream,
            [MarshalAs(UnmanagedType.LPStruct)] ogg_page page);
        /// <summary>
        /// Returns a page only once enough data has built up, otherwise 0; after the end-of-stream
        /// packet, loop until 0 to collect the last page.
        /// </summary>
        [DllImport(OGG_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_pageout(IntPtr OggStream,
            [MarshalAs(UnmanagedType.LPStruct)] ogg_page page);
        #endregion

        #region V 1.2
        /// <summary>
        /// arg points to unmanaged memory that holds the request's input or receives its result,
        /// depending on the request code.
        /// </summary>
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_encode_ctl(IntPtr VorbisInfo, int request, IntPtr arg);
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_encode_setup_init(IntPtr VorbisInfo);
        /// <summary>
        /// These setup calls only configure the info structure; vorbis_encode_setup_init must
        /// follow before vorbis_analysis_init.
        /// </summary>
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_encode_setup_managed(IntPtr VorbisInfo, int channels, int samplerate, int max_bitrate,
            int nom_bitrate, int min_bitrate);
        [DllImport(VORBIS_DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_encode_setup_vbr(IntPtr VorbisInfo, int channels, int samplerate, float base_quality);
        #endregion
        #endregion
    }
}
