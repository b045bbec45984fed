/*
 * Reads a CD audio track as 44100 Hz, 16-bit stereo PCM straight from the drive. The constructor
 * takes the track's start sector and length from the .cda file and opens the drive that holds it.
 * Read then issues raw-read requests of up to 20 sectors at the current position and copies the
 * requested part out, and Dispose closes the drive handle.
 */
using CSCore;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace AudioReader.Core
{
    /// <summary>
    /// Reads the track of a CD audio file (.cda) from the disc's drive as 44100 Hz, 16 bit, stereo PCM.
    /// </summary>
    public class AudioCDReader : IWaveSource
    {
        /// <summary>
        /// One raw audio sector holds 588 stereo frames of 4 bytes each.
        /// </summary>
        private const int RAW_SECTOR_SIZE = 2352;
        /// <summary>
        /// The raw-read request counts its disk offset in sectors of this size.
        /// </summary>
        private const int COOKED_SECTOR_SIZE = 2048;
        private const int READ_SECTORS = 20;
        private const uint IOCTL_CDROM_RAW_READ = 0x0002403E;
        private const uint GENERIC_READ = 0x80000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint OPEN_EXISTING = 3;
        private const int TRACK_MODE_CDDA = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct RAW_READ_INFO
        {
            public long DiskOffset;
            public int SectorCount;
            public int TrackMode;
        }

        #region kernel32

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes,
            uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, ref RAW_READ_INFO lpInBuffer, int nInBufferSize,
            byte[] lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        #endregion

        private IntPtr m_hDrive;
        private int m_intStartSector;
        private int m_intSectors;
        private long m_lngPosition;
        /// <summary>
        /// Holds one raw read of 20 sectors, which is 47040 bytes.
        /// </summary>
        private byte[] m_bytSectors = new byte[READ_SECTORS * RAW_SECTOR_SIZE];

        /// <param name="file">The .cda file of the track, on the disc's drive.</param>
        public AudioCDReader(string file)
        {
            // RIFF "CDDA" file: the fmt chunk holds version, track number, serial, start sector and length in sectors
            byte[] cda = File.ReadAllBytes(file);
            if (cda.Length < 36 || Encoding.ASCII.GetString(cda, 0, 4) != "RIFF" || Encoding.ASCII.GetString(cda, 8, 4) != "CDDA")
                throw new InvalidDataException("Not a CD audio track: " + file);
            // Offsets 28 and 32 hold the start sector and the sector count in the fmt chunk layout
            // described above.
            m_intStartSector = BitConverter.ToInt32(cda, 28);
            m_intSectors = BitConverter.ToInt32(cda, 32);

            // For example, D:\Track01.cda gives \\.\D:, the device path of the drive.
            string drive = @"\\.\" + Path.GetPathRoot(Path.GetFullPath(file)).TrimEnd('\\');
            m_hDrive = CreateFile(drive, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            // CreateFile reports failure with INVALID_HANDLE_VALUE (-1), not with zero.
            if (m_hDrive == new IntPtr(-1))
                throw new IOException("Cannot open the drive " + drive, Marshal.GetLastWin32Error());
        }

        public bool CanSeek { get { return true; } }

        public WaveFormat WaveFormat { get; } = new WaveFormat(44100, 16, 2, AudioEncoding.Pcm, 0);

        /// <summary>
        /// Bytes of the track: every sector yields 2352 bytes of samples.
        /// </summary>
        public long Length { get { return (long)m_intSectors * RAW_SECTOR_SIZE; } }

        public long Position
        {
            get { return m_lngPosition; }
            // Rounds down to a whole 4-byte frame and clamps the result to 0..Length; for example,
            // 10003 becomes 10000.
            set { m_lngPosition = Math.Max(0, Math.Min(value - value % WaveFormat.BlockAlign, Length)); }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count && m_lngPosition < Length)
            {
                // For example, position 50000 lies in sector 21 (21 × 2352 = 49392), 608 bytes in.
                // The read starts at that sector, and skip drops those 608 bytes.
                int sector = (int)(m_lngPosition / RAW_SECTOR_SIZE);
                var info = new RAW_READ_INFO();
                info.DiskOffset = (long)(m_intStartSector + sector) * COOKED_SECTOR_SIZE;
                // Never reads past the track's last sector.
                info.SectorCount = Math.Min(READ_SECTORS, m_intSectors - sector);
                info.TrackMode = TRACK_MODE_CDDA;

                int returned;
                if (!DeviceIoControl(m_hDrive, IOCTL_CDROM_RAW_READ, ref info, Marshal.SizeOf(info), m_bytSectors, m_bytSectors.Length, out returned, IntPtr.Zero))
                    throw new IOException("Cannot read the disc", Marshal.GetLastWin32Error());

                int skip = (int)(m_lngPosition % RAW_SECTOR_SIZE);
                int bytes = Math.Min(count - total, returned - skip);
                // Stops when the drive returned no bytes beyond the skipped part, so a short read
                // ends the loop instead of repeating it.
                if (bytes <= 0)
                    break;
                Buffer.BlockCopy(m_bytSectors, skip, buffer, offset + total, bytes);
                total += bytes;
                m_lngPosition += bytes;
            }
            return total;
        }

        public void Dispose()
        {
            // Zeroing the handle makes a second Dispose do nothing.
            if (m_hDrive != IntPtr.Zero)
                CloseHandle(m_hDrive);
            m_hDrive = IntPtr.Zero;
        }
    }
}
