/*
 * Declares the multimedia file I/O calls and structures used to walk a RIFF file. mmioOpen returns
 * a handle, mmioDescend finds chunks by FOURCC code and fills MMCKINFO with size and data offset,
 * mmioSeek moves within the file, and mmioClose releases the handle. WaveFormatEx holds the wave
 * format chunk's fields.
 */
using System.Runtime.InteropServices;

namespace AudioConverter.Core
{
    internal static class WinAPI_WinMM
    {
        #region Structures
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class MMIOINFO
        {
            public int dwFlags;
            public int fccIOProc;
            public System.IntPtr pIOProc;
            public int wErrorRet;
            public System.IntPtr htask;
            public int cchBuffer;
            public System.IntPtr pchBuffer;
            public System.IntPtr pchNext;
            public System.IntPtr pchEndRead;
            public System.IntPtr pchEndWrite;
            public int lBufOffset;
            public int lDiskOffset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public int[] adwInfo = new int[3];
            public int dwReserved1;
            public int dwReserved2;
            public System.IntPtr hmmio;
        }

        /// <summary>
        /// ckid and fccType hold FOURCC codes from mmioStringToFOURCC; after a descend, ckSize is
        /// the data length and dwDataOffset the file position of the chunk's data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MMCKINFO
        {
            public int ckid;
            public int ckSize;
            public int fccType;
            public int dwDataOffset;
            public int dwFlags;
        }
        #region WAV structures
        /// <summary>
        /// nBlockAlign is nChannels × wBitsPerSample / 8, and nAvgBytesPerSec is nSamplesPerSec ×
        /// nBlockAlign, e.g. 16-bit stereo at 44100 Hz gives 4 and 176400.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class WaveFormatEx
        {
            public short wFormatTag;
            public short nChannels;
            public int nSamplesPerSec;
            public int nAvgBytesPerSec;
            public short nBlockAlign;
            public short wBitsPerSample;
            public short cbSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class ChunkInfo
        {
            public int start, length;
        }
        #endregion

        #endregion

        #region Constants
        /// <summary>
        /// MMIO_FINDRIFF matches a RIFF chunk by fccType, MMIO_FINDCHUNK matches any chunk by ckid,
        /// and SEEK_CUR makes mmioSeek offsets relative to the current position.
        /// </summary>
        public const int MMIO_READ = 0x00000000,
            MMIO_FINDCHUNK = 0x0010,
            MMIO_FINDRIFF = 0x0020,
            SEEK_CUR = 1;
        #endregion

        #region Constants
        public const int WAVE_FORMAT_PCM = 1;
        #endregion

        #region Import

        [DllImport("winmm")]
        public static extern int mmioClose(System.IntPtr hMmio, int uFlags);
        [DllImport("winmm", CharSet = CharSet.Ansi)]
        public static extern int mmioDescend(System.IntPtr hMmio, [MarshalAs(UnmanagedType.LPStruct)] MMCKINFO lpck, [MarshalAs(UnmanagedType.LPStruct)] MMCKINFO lpckParent, int uFlags);
        /// <summary>
        /// Same native function with the parent passed as a raw pointer, so IntPtr.Zero searches
        /// from the current file position with no parent chunk.
        /// </summary>
        [DllImport("winmm", EntryPoint = "mmioDescend", CharSet = CharSet.Ansi)]
        public static extern int mmioDescendParent(System.IntPtr hMmio, [MarshalAs(UnmanagedType.LPStruct)] MMCKINFO lpck, System.IntPtr x, int uFlags);
        [DllImport("winmm", CharSet = CharSet.Ansi)]
        public static extern System.IntPtr mmioOpen(string szFileName, [MarshalAs(UnmanagedType.LPStruct)] MMIOINFO lpmmioinfo, int dwOpenFlags);
        [DllImport("winmm", CharSet = CharSet.Ansi)]
        public static extern int mmioSeek(System.IntPtr hMmio, int lOffset, int lOrigin);
        [DllImport("winmm", CharSet = CharSet.Ansi)]
        public static extern int mmioStringToFOURCC(string sz, int uFlags);
        #endregion
    }
}
