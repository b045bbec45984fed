/*
 * Encodes PCM into a WAV file through the Windows Audio Compression Manager, with the target
 * format taken as raw bytes from cACM.g_Bytes. Init opens an ACM stream from a PCM source format
 * to that format and writes a RIFF header whose sizes are zero. Each Encode call converts source
 * blocks through ConvertStream, which appends the converted bytes to the file and keeps the source
 * bytes that were not consumed in m_bytRest for the next call. Close flushes that rest, closes the
 * stream, patches both size fields and frees the unmanaged format buffers, so the calls must come
 * as Init, Encode any number of times, then Close.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
namespace AudioConverter.Core
{
    class EncoderACM : AudioEncoder
    {
        private const int ACM_STREAMOPENF_NONREALTIME = 0x00000004;

        /// <summary>
        /// Handle of the open ACM stream; Close sets it back to zero.
        /// </summary>
        IntPtr m_hStream;
        IntPtr m_pwfxSrc;
        IntPtr m_pwfxDst;
        int m_intSrcBlockAlign;
        /// <summary>
        /// File position just past the data chunk's size field; that size field sits 4 bytes before
        /// it.
        /// </summary>
        long m_lngDataStart;
        /// <summary>
        /// Source bytes the last conversion did not consume; they are put in front of the next
        /// input.
        /// </summary>
        byte[] m_bytRest = new byte[0];

        BinaryWriter m_FileOut;

        public string ConfigString
        {
            get { return "ACMCFG " + (cACM.g_Bytes == null ? "" : Convert.ToBase64String(cACM.g_Bytes)); }
            set
            {
                var parameters = value.Split(' ');

                if (parameters[0] != "ACMCFG") System.Diagnostics.Debugger.Break();

                cACM.g_Bytes = Convert.FromBase64String(parameters[1]);
            }
        }

        public string[] Extensions
        {
            get { return new string[] { "wav" }; }
        }

        public int OptimalBufferSize
        {
            get { return 0x2000; }
        }

        public bool Init(int samplerate, short bits, short channels, string file, System.Collections.Generic.List<TagItem> tags)
        {
            // Finishes any file still open, so one encoder can be reused for several files.
            Close();

            // The chosen ACM format is in cACM.g_Bytes (cACM.GetWFX), followed by one spare byte
            if (cACM.g_Bytes == null || file == "") return false;
            int fmtSize = cACM.g_Bytes.Length - 1;

            var wfxSrc = Helpers.CreateWFX(samplerate, channels, bits);
            // Kept for the alignment in Encode and as the smallest size asked of acmStreamSize.
            m_intSrcBlockAlign = wfxSrc.nBlockAlign;
            m_pwfxSrc = Marshal.AllocHGlobal(Marshal.SizeOf(wfxSrc));
            Marshal.StructureToPtr(wfxSrc, m_pwfxSrc, false);
            m_pwfxDst = Marshal.AllocHGlobal(fmtSize);
            Marshal.Copy(cACM.g_Bytes, 0, m_pwfxDst, fmtSize);

            if (WinAPI_ACM.acmStreamOpen(ref m_hStream, IntPtr.Zero, m_pwfxSrc, m_pwfxDst, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ACM_STREAMOPENF_NONREALTIME) != 0)
            {
                // The format buffers are freed here because Close returns early while no file is
                // open, and m_FileOut is not set yet.
                FreeFormats();
                return false;
            }

            // RIFF WAVE file whose fmt chunk is the ACM format; the sizes are written on Close
            m_FileOut = new BinaryWriter(new FileStream(file, FileMode.Create));
            m_FileOut.Write(Encoding.ASCII.GetBytes("RIFF"));
            m_FileOut.Write(0);
            m_FileOut.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            m_FileOut.Write(fmtSize);
            m_FileOut.Write(cACM.g_Bytes, 0, fmtSize);
            m_FileOut.Write(Encoding.ASCII.GetBytes("data"));
            m_FileOut.Write(0);
            // With a 20-byte format the header is 48 bytes, so the data starts at 48 and its size
            // field is at 44.
            m_lngDataStart = m_FileOut.BaseStream.Position;
            m_bytRest = new byte[0];

            return true;
        }

        public bool Encode(byte[] buffer_samples, int buffer_len, ref int buffer_used)
        {
            // Only the count that AlignBytes gives for the source block size is taken from the
            // input, and the caller sees that count in buffer_used.
            buffer_used = Helpers.AlignBytes(buffer_len, m_intSrcBlockAlign);

            // The bytes the last conversion left over come first
            var data = new byte[m_bytRest.Length + buffer_used];
            Buffer.BlockCopy(m_bytRest, 0, data, 0, m_bytRest.Length);
            Buffer.BlockCopy(buffer_samples, 0, data, m_bytRest.Length, buffer_used);

            // BLOCKALIGN makes ACM convert whole blocks only, so a tail smaller than a block stays
            // in m_bytRest.
            return ConvertStream(data, (int)WinAPI_ACM.ACM_STREAMCONVERTF.ACM_STREAMCONVERTF_BLOCKALIGN);
        }

        public bool Encode(float[] buffer_samples, int buffer_len, ref int buffer_used)
        {
            // ACM converts PCM bytes only
            buffer_used = 0;
            return false;
        }

        public bool Close()
        {
            if (m_FileOut == null) return false;

            // END flushes the remaining source bytes together with whatever the codec still holds.
            ConvertStream(m_bytRest, (int)WinAPI_ACM.ACM_STREAMCONVERTF.ACM_STREAMCONVERTF_END);
            WinAPI_ACM.acmStreamClose(m_hStream, 0);
            m_hStream = IntPtr.Zero;

            long end = m_FileOut.BaseStream.Position;
            m_FileOut.Seek(4, SeekOrigin.Begin);
            // The RIFF size counts everything after its own 8-byte header. For example, an end of
            // 1048 with the data starting at 48 gives 1040 here and 1000 for the data chunk below.
            m_FileOut.Write((int)(end - 8));
            m_FileOut.Seek((int)m_lngDataStart - 4, SeekOrigin.Begin);
            m_FileOut.Write((int)(end - m_lngDataStart));
            m_FileOut.Close();
            m_FileOut = null;

            FreeFormats();
            return true;
        }

        private bool ConvertStream(byte[] data, int flags)
        {
            int dstLength = 0;
            // Asks how many output bytes the input can produce. The block size is the floor so
            // that the empty rest at Close still gets a usable output buffer.
            if (WinAPI_ACM.acmStreamSize(m_hStream, Math.Max(data.Length, m_intSrcBlockAlign), ref dstLength, (int)WinAPI_ACM.ACM_STREAMSIZEF.ACM_STREAMSIZEF_SOURCE) != 0)
                return false;

            // At least one byte is allocated so the source pointer is valid even for empty data.
            IntPtr src = Marshal.AllocHGlobal(Math.Max(data.Length, 1));
            IntPtr dst = Marshal.AllocHGlobal(dstLength);
            Marshal.Copy(data, 0, src, data.Length);

            var ash = new WinAPI_ACM.AcmStreamHeader();
            ash.cbStruct = Marshal.SizeOf(ash);
            ash.pbSrc = src;
            ash.cbSrcLength = data.Length;
            ash.pbDst = dst;
            ash.cbDstLength = dstLength;
            ash.dwRsvdDriver = new int[15];
            // The header goes to unmanaged memory because the same pointer is passed to prepare,
            // convert and unprepare.
            IntPtr pAsh = Marshal.AllocHGlobal(ash.cbStruct);
            Marshal.StructureToPtr(ash, pAsh, false);

            bool ret = WinAPI_ACM.acmStreamPrepareHeader(m_hStream, pAsh, 0) == 0 && WinAPI_ACM.acmStreamConvert(m_hStream, pAsh, flags) == 0;
            if (ret)
            {
                // Reads back the lengths the driver filled in. cbDstLengthUsed bytes are written,
                // and the data beyond cbSrcLengthUsed becomes the new rest; for example, 10000
                // bytes in with 9216 used leaves 784.
                Marshal.PtrToStructure(pAsh, ash);
                var converted = new byte[ash.cbDstLengthUsed];
                Marshal.Copy(dst, converted, 0, converted.Length);
                m_FileOut.Write(converted);

                m_bytRest = new byte[data.Length - ash.cbSrcLengthUsed];
                Buffer.BlockCopy(data, ash.cbSrcLengthUsed, m_bytRest, 0, m_bytRest.Length);
            }
            // Unprepare and the frees run whether or not the conversion succeeded; on failure
            // m_bytRest is left as it was.
            WinAPI_ACM.acmStreamUnprepareHeader(m_hStream, pAsh, 0);

            Marshal.FreeHGlobal(pAsh);
            Marshal.FreeHGlobal(dst);
            Marshal.FreeHGlobal(src);
            return ret;
        }

        void FreeFormats()
        {
            Marshal.FreeHGlobal(m_pwfxSrc);
            Marshal.FreeHGlobal(m_pwfxDst);
            // Zeroed so a later call frees nothing twice; FreeHGlobal does nothing for a zero
            // pointer.
            m_pwfxSrc = IntPtr.Zero;
            m_pwfxDst = IntPtr.Zero;
        }
    }
}
