using System.Runtime.InteropServices;

namespace AudioConverter.Core
{
    internal static class WinAPI_WinMM
    {
        #region Structures
        [StructLayout(LayoutKind.Sequential)]
        public class MMIOINFO
        {
            public int dwFlags;
            public int fccIOProc;
            public int pIOProc;
            public int wErrorRet;
            public int htask;
            public int cchBuffer;
            public int pchBuffer;
            public int pchNext;
            public int pchEndRead;
            public int pchEndWrite;
            public int lBufOffset;
            public int lDiskOffset;
            public int[] adwInfo = new int[5];
            public int dwReserved1;
            public int dwReserved2;
            public int hmmio;
        }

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
        public static extern int mmioClose(int hMmio, int uFlags);
        [DllImport("winmm", CharSet = CharSet.Ansi)]
        public static extern int mmioDescend(int hMmio, [MarshalAs(UnmanagedType.LPStruct)] MMCKINFO lpck, [MarshalAs(UnmanagedType.LPStruct)] MMCKINFO lpckParent, int uFlags);
        [DllImport("winmm", EntryPoint = "mmioDescend", CharSet = CharSet.Ansi)]
        public static extern int mmioDescendParent(int hMmio, [MarshalAs(UnmanagedType.LPStruct)] MMCKINFO lpck, int x, int uFlags);
        [DllImport("winmm", CharSet = CharSet.Ansi)]
        public static extern int mmioOpen(string szFileName, [MarshalAs(UnmanagedType.LPStruct)] MMIOINFO lpmmioinfo, int dwOpenFlags);
        [DllImport("winmm", CharSet = CharSet.Ansi)]
        public static extern int mmioSeek(int hMmio, int lOffset, int lOrigin);
        [DllImport("winmm", CharSet = CharSet.Ansi)]
        public static extern int mmioStringToFOURCC(string sz, int uFlags);
        #endregion
    }
}
