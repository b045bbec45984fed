/*
 * Encodes PCM audio into an Ogg Vorbis file by calling native libogg and libvorbis functions
 * through WinAPI_Vorbis. Init opens the output file and allocates fixed-size unmanaged blocks for
 * the native state. It then sets up either managed-bitrate or quality-based encoding, adds
 * selected tags and writes the three header packets. Each Encode call splits interleaved float
 * samples into per-channel planes inside the encoder's analysis buffer. ProcessAudio then turns
 * finished blocks into packets, and WriteStream writes the completed pages to the file. Close
 * marks end of stream, drains the last packets, clears the native state and frees the blocks; Init
 * calls Close first, so one instance can encode several files in turn.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
namespace AudioConverter.Core
{
    /// <summary>
    /// Holds one encoding session at a time; everything between Init and Close lives in the native
    /// blocks and in m_FileOut.
    /// </summary>
    class EncoderOGG : AudioEncoder
    {
        /// <summary>
        /// Every native struct gets one block of this size instead of its exact layout, so a block
        /// only has to be at least as large as the libogg or libvorbis struct placed in it.
        /// </summary>
        const long STRUCT_SIZE = 65536; // External structs are up to 64k

        /// <summary>
        /// Quality is read only in Quality mode and the three bitrates only in Bitrate mode, in
        /// bits per second; Init's switch on m_udeMode picks which set is used.
        /// </summary>
        float m_sngQuality;
        int m_intBitrateNom;
        int m_intBitrateMin;
        int m_intBitrateMax;
        /// <summary>
        /// Native state blocks: m_os goes to the ogg_stream calls, m_op receives packets from
        /// vorbis_bitrate_flushpacket, m_vc goes to the comment calls, m_vi to the info and encode
        /// setup calls, m_vd to the analysis calls and m_vb to the block calls.
        /// </summary>
        IntPtr m_os;
        IntPtr m_og;
        IntPtr m_op;
        IntPtr m_vc;
        IntPtr m_vi;
        IntPtr m_vd;
        IntPtr m_vb;

        /// <summary>
        /// Non-null only while a session is open; Close treats null as nothing to finish.
        /// </summary>
        FileStream m_FileOut;

        /// <summary>
        /// Set by Init only after every setup step succeeds and reset to 0 by Close; both Encode
        /// overloads divide by m_intEncChannels, so they must follow a successful Init.
        /// </summary>
        int m_intEncChannels;
        int m_intEncSamplerate;

        OggEncoderMode m_udeMode;
        private const int READ = 1024;
        public enum OggEncoderMode
        {
            /// <summary>
            /// Average bitrate mode is used
            /// </summary>
            Bitrate,

            /// <summary>
            /// Per-file quality mode is used
            /// </summary>
            Quality
        }

        public OggEncoderMode Mode
        {
            get { return m_udeMode; }
            set { m_udeMode = value; }
        }

        public float Quality
        {
            get { return m_sngQuality; }
            set
            {
                // Clamps to the -0.1 to 1 range later passed to vorbis_encode_init_vbr; for
                // example 1.5 is stored as 1 and -0.5 as -0.1.
                if (value < -.1d) value = -.1f;
                if (value > 1) value = 1;

                m_sngQuality = value;
            }
        }

        public int BitrateMin
        {
            get { return m_intBitrateMin; }
            set { m_intBitrateMin = value; }
        }

        public int BitrateMax
        {
            get { return m_intBitrateMax; }
            set { m_intBitrateMax = value; }
        }

        public int BitrateNominal
        {
            get { return m_intBitrateNom; }
            set { m_intBitrateNom = value; }
        }

        public string ConfigString
        {
            get
            {
                // Space-separated fields in the order max, min, nominal, quality, mode; the
                // defaults give "OGGCFG -1 -1 192000 0.4 Bitrate", and the quality uses the
                // current culture's number format, as Convert.ToSingle in the setter does.
                return "OGGCFG " +
                       m_intBitrateMax.ToString() + " " +
                       m_intBitrateMin.ToString() + " " +
                       m_intBitrateNom.ToString() + " " +
                       m_sngQuality.ToString() + " " +
                       m_udeMode.ToString();
            }

            set
            {
                if (value.IndexOf(' ') < 1) System.Diagnostics.Debugger.Break();

                // Expects the getter's layout, with token 0 as the OGGCFG marker and tokens 1 to 5
                // in the same order; fewer than six tokens makes the indexing throw, and an
                // unknown mode name makes Enum.Parse throw.
                var parameters = value.Split(' ');

                if (parameters[0] != "OGGCFG") System.Diagnostics.Debugger.Break();

                m_intBitrateMax = Convert.ToInt32(parameters[1]);
                m_intBitrateMin = Convert.ToInt32(parameters[2]);
                m_intBitrateNom = Convert.ToInt32(parameters[3]);
                m_sngQuality = Convert.ToSingle(parameters[4]);
                m_udeMode = (OggEncoderMode)Enum.Parse(typeof(OggEncoderMode), parameters[5]);
            }
        }

        public string[] Extensions
        {
            get { return new string[] { "ogg" }; }
        }

        public int OptimalBufferSize
        {
            // 8192 bytes, which the byte overload of Encode reads as 2048 floats, or 1024 stereo
            // frames.
            get { return 0x2000; }
        }

        public EncoderOGG()
        {
            // The defaults select average-bitrate encoding at 192000 bit/s with no hard limits;
            // the 0.4 quality applies only after Mode is switched to Quality.
            m_intBitrateMax = -1; // -1 to disable, >0 to use specified
            m_intBitrateMin = -1; // -1 to disable, >0 to use specified
            m_intBitrateNom = 192000;

            m_sngQuality = 0.4f;
            m_udeMode = OggEncoderMode.Bitrate;
        }

        public bool Init(int samplerate, short bits, short channels, string file, System.Collections.Generic.List<TagItem> tags)
        {
            System.Console.WriteLine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\Plugins");
            // Points the native DLL search at the Plugins folder beside the entry assembly, so the
            // Vorbis libraries can be loaded from there by the WinAPI_Vorbis calls that follow.
            WinAPI_Vorbis.SetDllDirectory(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\Plugins");

            // Finishes and releases any session that is still open; with none open, Close returns
            // false and changes nothing.
            Close();

            // channels must be 1 or 2
            if (channels > 2 || channels < 1) return false;
            // A rate of zero or less and an empty path are rejected before any file or memory is
            // touched; a null path fails later, in the FileStream constructor.
            if (samplerate < 1) return false;
            if (file == "") return false;

            // OK - file
            m_FileOut = new FileStream(file, FileMode.Create);
            // Channels - 1+ & Samplerate - 0-44100

            // External structs allocated
            var og = Marshal.AllocHGlobal(new IntPtr(STRUCT_SIZE));
            // og, op and vc are scratch blocks that receive only the three header packets; every
            // exit path of Init frees them.
            var op = Marshal.AllocHGlobal(new IntPtr(STRUCT_SIZE));
            var vc = Marshal.AllocHGlobal(new IntPtr(STRUCT_SIZE));
            // Allocates the session blocks; each failing step below releases them through
            // FreeStructs.
            AllocStructs();

            // vorbis_info_init must run before either setup call writes the encoding parameters
            // into m_vi.
            WinAPI_Vorbis.vorbis_info_init(m_vi);

            int ret;
            switch (m_udeMode)
            {
                case OggEncoderMode.Bitrate:
                    // Managed setup takes the maximum, nominal and minimum rates in that order;
                    // with the -1 defaults, no hard maximum or minimum is set.
                    ret = WinAPI_Vorbis.vorbis_encode_setup_managed(m_vi, channels, samplerate, m_intBitrateMax,
                        m_intBitrateNom, m_intBitrateMin);
                    if (ret >= 0)
                    {
                        // A null argument to RATEMANAGE2_SET turns bitrate management off, leaving
                        // VBR aimed at the nominal rate; setup_init then completes the
                        // configuration. Each step runs only if the previous one returned a
                        // non-negative value.
                        ret = WinAPI_Vorbis.vorbis_encode_ctl(m_vi, (int)WinAPI_Vorbis.vorbis_enc_setup_cmds.OV_ECTL_RATEMANAGE2_SET, IntPtr.Zero);
                        if (ret >= 0)
                            ret = WinAPI_Vorbis.vorbis_encode_setup_init(m_vi);

                    }

                    break;
                case OggEncoderMode.Quality:
                    // Quality mode hands m_sngQuality straight to libvorbis, with no bitrate
                    // targets.
                    ret = WinAPI_Vorbis.vorbis_encode_init_vbr(m_vi, channels, samplerate, m_sngQuality);
                    break;
                default:
                    // Reached only by an out-of-range enum value, which is treated like a setup
                    // failure.
                    ret = -1;
                    break;
            }

            // Any negative result from the setup chain lands here; the file created above is
            // closed but stays on disk, empty.
            if (ret < 0)
            {
                // To clean up
                m_FileOut.Close();
                m_FileOut = null;
                FreeStructs();
                Marshal.FreeHGlobal(og);
                Marshal.FreeHGlobal(vc);
                Marshal.FreeHGlobal(op);
                return false;
            }

            WinAPI_Vorbis.vorbis_comment_init(m_vc);


            if (tags != null)
            {
                foreach (TagItem tg in tags)
                {
                    // Names are matched against this list case-insensitively, but the original
                    // Name is written, so "Artist" stays "Artist". Other names, including the
                    // Comments and Track items that ReadID3v1 builds, are skipped, and a null Name
                    // throws at ToLower.
                    switch (tg.Name.ToLower())
                    {
                        case "artist":
                        case "comment":
                        case "genre":
                        case "year":
                        case "album":
                        case "title":
                        case "tracknumber":
                            WinAPI_Vorbis.vorbis_comment_add_tag(m_vc, tg.Name, tg.Value);
                            break;
                    }

                }
            }

            // The analysis state is built from the finished info, and the block is then attached
            // to that state, so these two calls must run in this order.
            if (WinAPI_Vorbis.vorbis_analysis_init(m_vd, m_vi) != 0)
            {
                m_FileOut.Close();
                m_FileOut = null;
                FreeStructs();
                Marshal.FreeHGlobal(og);
                Marshal.FreeHGlobal(vc);
                Marshal.FreeHGlobal(op);
                return false;
            }

            if (WinAPI_Vorbis.vorbis_block_init(m_vd, m_vb) != 0)
            {
                m_FileOut.Close();
                m_FileOut = null;
                FreeStructs();
                Marshal.FreeHGlobal(og);
                Marshal.FreeHGlobal(vc);
                Marshal.FreeHGlobal(op);
                return false;
            }
            
            // Random serial number for the single logical Ogg stream in the file.
            int serial = new Random().Next();

            if (WinAPI_Vorbis.ogg_stream_init(m_os, serial) != 0)
            {
                m_FileOut.Close();
                m_FileOut = null;
                FreeStructs();
                Marshal.FreeHGlobal(og);
                Marshal.FreeHGlobal(vc);
                Marshal.FreeHGlobal(op);
                return false;
            }

            // headerout fills og, op and vc with the identification, comment and codebook headers,
            // which enter the stream in that order, ahead of any audio packet.
            WinAPI_Vorbis.vorbis_analysis_headerout(m_vd, m_vc, og, op, vc);
            WinAPI_Vorbis.ogg_stream_packetin(m_os, og);
            WinAPI_Vorbis.ogg_stream_packetin(m_os, op);
            WinAPI_Vorbis.ogg_stream_packetin(m_os, vc);

            // Flushing forces the headers onto their own pages even though those pages are not
            // full, so the audio starts on a fresh page.
            if (!WriteStream(true))
            {
                // Error, close file
                m_FileOut.Close();
                m_FileOut = null;
                FreeStructs();
                Marshal.FreeHGlobal(og);
                Marshal.FreeHGlobal(vc);
                Marshal.FreeHGlobal(op);
                return false;
            }

            // Recorded only now, after every setup step has succeeded.
            m_intEncChannels = channels;
            m_intEncSamplerate = samplerate;

            // The stream now holds its own copies of the header packets, so the scratch blocks can
            // be released.
            Marshal.FreeHGlobal(og);
            Marshal.FreeHGlobal(vc);
            Marshal.FreeHGlobal(op);

            return true;
        }

        /// <summary>
        /// Reads the bytes as interleaved 32-bit floats in machine byte order, so buffer_len is
        /// expected to be a multiple of 4; for example, 16 bytes give 4 floats, which is 2 stereo
        /// frames.
        /// </summary>
        public bool Encode(byte[] buffer_samples, int buffer_len, ref int buffer_used)
        {

            // buffer_samples  is currently an array of bytes, which we need to convert to samples
            var float_buffer = new float[buffer_len / 4];
            // This is more like VB's memcopy
            Buffer.BlockCopy(buffer_samples, 0, float_buffer, 0, buffer_len);

            buffer_used = 0;

            int floats = float_buffer.Length;

            // We need to re-pack these into an array "data" 
            // data(0)(0)  .... data(0)(floats / 2)   -> Channel 1 
            // data(1)(0)  .... data(1)(floats / 2)   -> Channel 2 


            var data = new float[floats];
            var buffer_p = new IntPtr[m_intEncChannels];


            // Asks for room for floats / channels frames per channel; the returned pointer leads
            // to an array of per-channel float pointers, which is copied into buffer_p.
            var buffer = WinAPI_Vorbis.vorbis_analysis_buffer(m_vd, floats / m_intEncChannels);
            Marshal.Copy(buffer, buffer_p, 0, m_intEncChannels);


            if (m_intEncChannels == 2)
            {
                int j = 0;
                // Splits interleaved frames into channel planes: for 6 floats laid out L0 R0 L1 R1
                // L2 R2, the first loop fills data[0..2] with L0 L1 L2 and the second fills
                // data[3..5] with R0 R1 R2.
                for (int i = 0; i < floats / 2; i++)
                {
                    data[i] = float_buffer[j];
                    j += 2;
                }

                j = 1;
                for (int i = floats / 2; i < floats; i++)
                {
                    data[i] = float_buffer[j];
                    j += 2;
                }
            }
            else
            {
                for (int i = 0; i < floats; i++)
                    data[i] = float_buffer[i];
            }

            // We then need to write carefully to the float[][] that is in the vorbis_encode_info that is part of vorbis_block


            if (m_intEncChannels == 2)
            {
                // The left half goes to channel 0's plane and the right half to channel 1's, each
                // floats / 2 values long.
                Marshal.Copy(data, 0, buffer_p[0], floats / 2);
                Marshal.Copy(data, floats / 2, buffer_p[1], floats / 2);
            }
            else
                Marshal.Copy(data, 0, buffer_p[0], floats);

            // Reports how many frames per channel were written, so that ProcessAudio can encode
            // every block that is now full; the whole buffer is then reported as used and true is
            // returned.
            WinAPI_Vorbis.vorbis_analysis_wrote(m_vd, floats / m_intEncChannels);

            ProcessAudio();
            buffer_used = buffer_len;
            return true;
        }

        /// <summary>
        /// Follows the same path as the byte overload, but the samples are already floats and
        /// buffer_len counts floats, not bytes.
        /// </summary>
        public bool Encode(float[] buffer_samples, int buffer_len, ref int buffer_used)
        {
            buffer_used = 0;
            int floats = buffer_len;

            // We need to re-pack these into an array "data" 
            // data(0)(0)  .... data(0)(floats / 2)   -> Channel 1 
            // data(1)(0)  .... data(1)(floats / 2)   -> Channel 2 


            var data = new float[floats];
            var buffer_p = new IntPtr[m_intEncChannels];


            var buffer = WinAPI_Vorbis.vorbis_analysis_buffer(m_vd, floats / m_intEncChannels);
            Marshal.Copy(buffer, buffer_p, 0, m_intEncChannels);

            if (m_intEncChannels == 2)
            {
                int j = 0;
                for (int i = 0; i < floats / 2; i++)
                {
                    data[i] = buffer_samples[j];
                    j += 2;
                }

                j = 1;
                for (int i = floats / 2; i < floats; i++)
                {
                    data[i] = buffer_samples[j];
                    j += 2;
                }
            }
            else
            {
                for (int i = 0; i < floats; i++)
                    data[i] = buffer_samples[i];
            }

            // We then need to write carefully to the float[][] that is in the vorbis_encode_info that is part of vorbis_block

            if (m_intEncChannels == 2)
            {
                Marshal.Copy(data, 0, buffer_p[0], floats / 2);
                Marshal.Copy(data, floats / 2, buffer_p[1], floats / 2);
            }
            else
                Marshal.Copy(data, 0, buffer_p[0], floats);

            WinAPI_Vorbis.vorbis_analysis_wrote(m_vd, floats / m_intEncChannels);

            ProcessAudio();
            buffer_used = buffer_len;
            return true;
        }

        public bool Close()
        {
            // Returns false only when no session is open.
            if (m_FileOut == null) return false;

            /* make the last block with the last bit set to 1 */
            WinAPI_Vorbis.vorbis_analysis_wrote(m_vd, 0);
            // Drains the last packets into pages before the native state is torn down; the clear
            // calls below run in the reverse of the order in which Init set things up.
            ProcessAudio();

            // Finished!

            WinAPI_Vorbis.ogg_stream_clear(m_os);
            WinAPI_Vorbis.vorbis_block_clear(m_vb);
            WinAPI_Vorbis.vorbis_dsp_clear(m_vd);
            WinAPI_Vorbis.vorbis_comment_clear(m_vc);
            WinAPI_Vorbis.vorbis_info_clear(m_vi);
            m_FileOut.Close();
            m_FileOut = null;

            FreeStructs();


            // Returns the format fields to their state before Init.
            m_intEncSamplerate = 0;
            m_intEncChannels = 0;
            return true;
        }

        /// <summary>
        /// Writes each ready page as its header bytes followed by its body bytes. With flush set,
        /// ogg_stream_flush emits pages even when they are not full; otherwise ogg_stream_pageout
        /// emits only pages that libogg considers complete. Returns true once no page is left, or
        /// false on a negative result.
        /// </summary>
        private bool WriteStream(bool flush)
        {
            // One managed page is reused for every call; its header and body pointers refer to
            // libogg's buffers, so the bytes are copied out before the next call.
            var page = new WinAPI_Vorbis.ogg_page();

            while (true)
            {
                int result;
                if (flush)
                    result = WinAPI_Vorbis.ogg_stream_flush(m_os, page);
                else
                    result = WinAPI_Vorbis.ogg_stream_pageout(m_os, page);

                if (result == 0)
                    break;

                if (result < 0)
                    // Internal error;
                    return false;
                // Write the bytes to the file
                byte[] bytes = new byte[page.header_len];
                Marshal.Copy(page.pHeader, bytes, 0, page.header_len);
                m_FileOut.Write(bytes, 0, page.header_len);
                bytes = new byte[page.body_len];
                Marshal.Copy(page.pBody, bytes, 0, page.body_len);
                m_FileOut.Write(bytes, 0, page.body_len);
            }
            return true;
        }

        private bool ProcessAudio()
        {
            // blockout returns 1 while a full block is ready. Each block is analysed, handed to
            // the bitrate manager, and every packet it releases is added to the stream and written
            // out as pages. The null packet argument to vorbis_analysis leaves packet output to
            // the bitrate calls.
            while (WinAPI_Vorbis.vorbis_analysis_blockout(m_vd, m_vb) == 1)
            {

                int result = WinAPI_Vorbis.vorbis_analysis(m_vb, IntPtr.Zero);
                if (result < 0)
                    return false; // error

                result = WinAPI_Vorbis.vorbis_bitrate_addblock(m_vb);
                if (result < 0)
                    return false; // internal error
                while (true)
                {
                    // Returns a positive value while a packet is available in m_op; zero or less
                    // ends the inner loop.
                    result = WinAPI_Vorbis.vorbis_bitrate_flushpacket(m_vd, m_op);
                    if(result <= 0)
                        break;

                    WinAPI_Vorbis.ogg_stream_packetin(m_os, m_op);

                    // handles pages etc
                    if (!WriteStream(false))
                        return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Gives each session pointer a fresh STRUCT_SIZE block; AllocHGlobal does not zero memory,
        /// so each block depends on its native init call before use.
        /// </summary>
        void AllocStructs()
        {
            // One-time allocation of memory
            m_og = Marshal.AllocHGlobal(new IntPtr(STRUCT_SIZE));
            m_op = Marshal.AllocHGlobal(new IntPtr(STRUCT_SIZE));

            m_os = Marshal.AllocHGlobal(new IntPtr(STRUCT_SIZE));
            m_vb = Marshal.AllocHGlobal(new IntPtr(STRUCT_SIZE));
            m_vc = Marshal.AllocHGlobal(new IntPtr(STRUCT_SIZE));
            m_vd = Marshal.AllocHGlobal(new IntPtr(STRUCT_SIZE));
            m_vi = Marshal.AllocHGlobal(new IntPtr(STRUCT_SIZE));
        }

        /// <summary>
        /// Called by Close and by each failing step of Init after AllocStructs.
        /// </summary>
        void FreeStructs()
        {
            // Crappy workaround, usually gives a memory protection exception
            // but only way to free up the memory allocated otherwise it'll just
            // keep growing till it breaks
            try
            {
                Marshal.FreeHGlobal(m_os);
                Marshal.FreeHGlobal(m_og);
                Marshal.FreeHGlobal(m_op);
                Marshal.FreeHGlobal(m_vc);
                Marshal.FreeHGlobal(m_vi);
                Marshal.FreeHGlobal(m_vd);
                Marshal.FreeHGlobal(m_vb);
            }
            catch (Exception)
            {
            }
        }
    }
}
