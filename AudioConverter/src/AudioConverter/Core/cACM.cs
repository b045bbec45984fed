/*
 * Lists the Windows Audio Compression Manager (msacm32) codecs into a static tree and a tag-name
 * dictionary, picks out the raw WAVEFORMATEX bytes of one named format, and can show the ACM
 * format-choice dialog. ACMEnumCodecs and GetWFX call acmDriverEnum, which calls
 * acmDriverEnumCallback once per driver. That callback opens the driver and runs acmFormatTagEnum
 * into acmFormatTagEnumCallback, which in turn runs acmFormatEnum into acmFormatEnumCallback for
 * each tag. All state is static, and the callbacks find the slot being filled through codecs.count
 * and TagCount, so enumerations must not overlap. The g_ wave fields must be set before
 * enumerating, because they build the source format that the formats are matched against.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

namespace AudioConverter.Core
{
    internal class cACM
    {
        #region Var Declared

        /// <summary>
        /// Default flags for acmFormatEnum. CONVERT lists only the formats the driver can convert
        /// the supplied source format into.
        /// </summary>
        private static ACM_FORMATENUMF l_ACMFormat = ACM_FORMATENUMF.ACM_FORMATENUMF_CONVERT;

        /// <summary>
        /// Driver tree being built. drivers always has one spare slot past count, and index count
        /// is the slot the callbacks are filling.
        /// </summary>
        public static ACM_Codecs codecs;
        /// <summary>
        /// Bytes of the found or chosen format, one byte longer than the format itself; the last
        /// byte stays zero.
        /// </summary>
        public static byte[] g_Bytes;
        /// <summary>
        /// Format byte count, written by every format callback and by SelectFormat.
        /// </summary>
        public static int g_lSize;

        /// <summary>
        /// Tag name GetWFX searches for. ACMEnumCodecs does not reset it, so it still applies to
        /// later enumerations.
        /// </summary>
        private static string g_sTag;
        private static string g_sFormat;

        /// <summary>
        /// Source format fields read by acmFormatTagEnumCallback. Set these before enumerating.
        /// </summary>
        public static int g_nSamplesPerSec;
        public static short g_nChannels;
        public static int g_wBitsPerSample;
        public static int g_wFormatTag;
        public static int g_nBlockAlign;
        public static int g_nAvgBytesPerSec;

        public static int g_eTagMode;

        /// <summary>
        /// 128 KiB buffer given to the format dialog, so that any selected format with its extra
        /// bytes fits.
        /// </summary>
        private const int WFXSize = 128 * 1024;

        public static string g_sRetNameTag;
        public static int g_lRetTag;
        public static bool g_bFound;

        public WinAPI_WinMM.WaveFormatEx g_wfxOut;

        /// <summary>
        /// Source format template, refilled from the g_ fields for every format tag.
        /// </summary>
        private static WAVEFORMATEX l_udtWFX = new WAVEFORMATEX();
        #endregion

        #region Api Declared

        [DllImport("msacm32", EntryPoint = "acmStreamPrepareHeader")]
        private static extern int acmStreamPrepareHeader(int has, ref ACMSTREAMHEADER pash, int fdwPrepare);

        [DllImport("msacm32", EntryPoint = "acmStreamUnprepareHeader")]
        private static extern int acmStreamUnprepareHeader(int has, ref ACMSTREAMHEADER pash, int fdwUnprepare);

        [DllImport("msacm32", EntryPoint = "acmStreamOpen")]
        private static extern int acmStreamOpen(ref int phas, int had, ref long pwfxSrc, ref long pwfxDst, int pwfltr, int dwCallback, int dwInstance, int fdwOpen);

        [DllImport("msacm32", EntryPoint = "acmStreamSize")]
        private static extern int acmStreamSize(int has, int cbInput, ref int pdwOutputBytes, int fdwSize);

        [DllImport("msacm32", EntryPoint = "acmStreamConvert")]
        private static extern int acmStreamConvert(int has, ref ACMSTREAMHEADER pash, int fdwConvert);

        [DllImport("msacm32.dll", EntryPoint = "acmStreamReset")]
        private static extern int acmStreamReset(int has, int fdwReset);

        [DllImport("msacm32", EntryPoint = "acmStreamClose")]
        private static extern int acmStreamClose(int has, int fdwClose);

        [DllImport("msacm32", EntryPoint = "acmMetrics")]
        private static extern int acmMetrics(IntPtr hao, short uMetric, ref long pMetric);

        /// <summary>
        /// The delegate must stay reachable while the call runs. The callers keep it in a local for
        /// the length of this synchronous call.
        /// </summary>
        [DllImport("msacm32", EntryPoint = "acmDriverEnum")]
        private static extern int acmDriverEnum(cbdel_acmDriverEnumCallback fnCallback, IntPtr dwInstance, int fdwEnum);

        [DllImport("msacm32", EntryPoint = "acmDriverDetails")]
        private static extern int acmDriverDetails(IntPtr hadid, ref TACMDRIVERDETAILS padd, int fdwDetails);

        [DllImport("msacm32", EntryPoint = "acmDriverOpen")]
        private static extern int acmDriverOpen(ref IntPtr phad, IntPtr hadid, int fdwOpen);

        [DllImport("msacm32", EntryPoint = "acmDriverClose")]
        private static extern int acmDriverClose(IntPtr had, int fdwClose);

        [DllImport("msacm32", EntryPoint = "acmFormatEnum")]
        private static extern int acmFormatEnum(IntPtr had, ref TACMFORMATDETAILS pafd, cbdel_acmFormatEnumCallback fnCallback, IntPtr dwInstance, ACM_FORMATENUMF fdwEnum);

        [DllImport("msacm32", EntryPoint = "acmFormatTagDetails")]
        private static extern int acmFormatTagDetails(int had, ref TACMFORMATTAGDETAILS paftd, int fdwDetails);

        [DllImport("msacm32.dll", EntryPoint = "acmFormatDetails")]
        private static extern int acmFormatDetails(int had, ref TACMFORMATDETAILS pafd, int fdwDetails);

        [DllImport("msacm32.dll", EntryPoint = "acmFormatTagEnum")]
        private static extern int acmFormatTagEnum(IntPtr had, ref TACMFORMATTAGDETAILS pafd, cbdel_acmFormatTagEnumCallback fnCallback, IntPtr dwInstance, int fdwEnum);

        /// <summary>
        /// Returns 0 when the user confirms a format. SelectFormat treats any other value as
        /// failure or cancel.
        /// </summary>
        [DllImport("msacm32", EntryPoint = "acmFormatChoose")]
        public static extern int acmFormatChoose(ref TACMFORMATCHOOSE pfmtc);

        #endregion


        #region Codecs Enumeration

        /// <summary>
        /// Maps each format tag name to the format names listed under it. Drivers with the same tag
        /// name add to one list.
        /// </summary>
        public static Dictionary<string, List<string>> acmTags = new Dictionary<string, List<string>>();
        /// <summary>
        /// Changes the flags acmFormatTagEnumCallback passes to acmFormatEnum. SelectFormat always
        /// uses CONVERT.
        /// </summary>
        public static ACM_FORMATENUMF ACMFormat
        {
            get { return l_ACMFormat; }
            set { l_ACMFormat = value; }
        }

        /// <summary>
        /// Rebuilds the tree and returns true only when enumeration succeeds and a format matching
        /// both names was seen; g_Bytes then holds its bytes. acmTags is not cleared here, so each
        /// call appends the format names again.
        /// </summary>
        public static bool GetWFX(string sTag, string sFormat)
        {
            // One empty slot with count 0, so the first driver fills index 0.
            codecs.drivers = new ACM_Driver[1];
            codecs.count = 0;
            g_sTag = sTag;
            g_sFormat = sFormat;
            // Cleared so that the first match wins and later matches do not overwrite g_Bytes.
            g_bFound = false;
            var DriverEnum = new cbdel_acmDriverEnumCallback(acmDriverEnumCallback);
            // acmDriverEnum returns 0 (MMSYSERR_NOERROR) on success.
            if (acmDriverEnum(DriverEnum, IntPtr.Zero, 0) == 0 && g_bFound)
                return true;
            return false;
        }
        /// <summary>
        /// Clears acmTags and rebuilds the tree. g_bFound is not reset, so after a successful
        /// GetWFX the g_Bytes found then stay unchanged.
        /// </summary>
        public static bool ACMEnumCodecs()
        {
            acmTags.Clear();
            var DriverEnum = new cbdel_acmDriverEnumCallback(acmDriverEnumCallback);
            codecs.drivers = new ACM_Driver[1];
            codecs.count = 0;
            if (acmDriverEnum(DriverEnum, IntPtr.Zero, 0) == 0)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Runs once per driver. It fills slot codecs.count, then grows the array so a fresh spare
        /// slot exists. Returning 1 keeps ACM enumerating.
        /// </summary>
        public static int acmDriverEnumCallback(IntPtr haid, IntPtr dwInstance, int fdwSupport)
        {
            IntPtr had = IntPtr.Zero;
            TACMDRIVERDETAILS add = new TACMDRIVERDETAILS();
            TACMFORMATTAGDETAILS atfd = new TACMFORMATTAGDETAILS();
            var TagEnum = new cbdel_acmFormatTagEnumCallback(acmFormatTagEnumCallback);
            add.cbStruct = Marshal.SizeOf(add) + 1;
            // Details are stored only on success. count still advances below, so a slot can keep
            // empty details.
            if (acmDriverDetails(haid, ref add, 0) == 0)
            {
                codecs.drivers[codecs.count].haid = haid;
                codecs.drivers[codecs.count].detail = add;
            }
            // The tag and format enumerations need an open driver handle. The handle is stored in
            // the slot because acmFormatTagEnumCallback reads it from there.
            if (acmDriverOpen(ref had, haid, 0) == 0)
            {
                codecs.drivers[codecs.count].handle = had;
                atfd.cbStruct = Marshal.SizeOf(atfd);
                int ret = acmFormatTagEnum(had, ref atfd, TagEnum, IntPtr.Zero, 0);
                codecs.drivers[codecs.count].TagCount = Convert.ToInt16(codecs.drivers[codecs.count].TagCount + 1);
                // Closed once its tags are listed, so the handle kept in the slot is no longer
                // usable afterward.
                acmDriverClose(had, 0);
            }
            // Growth keeps drivers.Length equal to count + 1. For example, count goes from 0 to 1,
            // a new array of length 2 is made, and Math.Min(2, 1) = 1 element is copied.
            codecs.count = Convert.ToInt16(codecs.count + 1);
            var oldDrivers = codecs.drivers;
            codecs.drivers = new ACM_Driver[codecs.count + 1];
            if (oldDrivers != null)
                Array.Copy(oldDrivers, codecs.drivers, Math.Min(codecs.count + 1, oldDrivers.Length));
            return 1;
        }
        /// <summary>
        /// Typed wrapper over Marshal.PtrToStructure.
        /// </summary>
        public static T PtrToStructure<T>(IntPtr pointer)
        {
            return (T)Marshal.PtrToStructure(pointer, typeof(T));
        }

        /// <summary>
        /// Runs once per format. dwInstance carries the tag value passed by
        /// acmFormatTagEnumCallback, so formats of other tags are skipped. Returning 1 continues
        /// enumeration.
        /// </summary>
        public static int acmFormatEnumCallback(IntPtr had, ref TACMFORMATDETAILS pafd, IntPtr dwInstance, int fdwSupport)
        {
            if (pafd.getFormatDetails().FormatTag != dwInstance.ToInt32())
                return 1;
            // Ref locals write straight into the array elements. Copies of these structs would
            // lose every change.
            ref var driver = ref codecs.drivers[codecs.count];
            // This element exists because acmFormatTagEnumCallback sized Tags to TagCount + 1
            // before enumerating.
            ref var tag = ref driver.Tags[driver.TagCount];
            var oldFormats = tag.formats;
            // Same growth pattern as the drivers: formats stays one slot longer than formatcount.
            tag.formats = new ACM_Format[tag.formatcount + 1];
            if (oldFormats != null)
                Array.Copy(oldFormats, tag.formats, Math.Min(tag.formatcount + 1, oldFormats.Length));
            tag.formats[tag.formatcount].detail = pafd;
            // Keyed by tag name. The same format name can be added more than once if tags share a
            // name.
            if (!acmTags.ContainsKey(tag.detail.szFormatTag))
                acmTags.Add(tag.detail.szFormatTag, new List<string>());
            acmTags[tag.detail.szFormatTag].Add(pafd.szFormat);

            // A match needs non-empty search keys, equal tag and format names, and no earlier
            // match.
            if (g_sTag != "" & g_sFormat != "" && tag.detail.szFormatTag == g_sTag & !g_bFound && pafd.szFormat == g_sFormat)
            {
                g_Bytes = new byte[pafd.cbwfx + 1];
                // pafd.pwfx is the buffer acmFormatTagEnumCallback allocates and frees after
                // enumeration, so the bytes must be copied now.
                Marshal.Copy(pafd.pwfx, g_Bytes, 0, pafd.cbwfx);
                g_bFound = true;
            }
            ref var format = ref tag.formats[tag.formatcount];
            format.detail = pafd;
            format.detail.szFormat = pafd.szFormat;
            g_lSize = pafd.cbwfx;
            // Each format keeps its own copy of the bytes in the tree. The wfx field is not filled
            // here.
            format.g_Bytes = new byte[pafd.cbwfx + 1];
            Marshal.Copy(pafd.pwfx, format.g_Bytes, 0, pafd.cbwfx);
            tag.formatcount = Convert.ToInt16(tag.formatcount + 1);
            return 1;
        }
        /// <summary>
        /// Runs once per format tag of the open driver. It adds a Tags slot, builds a PCM source
        /// format from the g_ fields, sizes a buffer with acmMetrics, and lists that tag's formats
        /// through acmFormatEnumCallback.
        /// </summary>
        public static int acmFormatTagEnumCallback(IntPtr haid, ref TACMFORMATTAGDETAILS pafd, IntPtr dwInstance, int fdwSupport)
        {
            TACMFORMATDETAILS afd = new TACMFORMATDETAILS();
            long pMetric = 0;
            var oldTags = codecs.drivers[codecs.count].Tags;
            codecs.drivers[codecs.count].Tags = new ACM_FormatTag[codecs.drivers[codecs.count].TagCount + 1];
            if (oldTags != null)
                Array.Copy(oldTags, codecs.drivers[codecs.count].Tags, Math.Min(codecs.drivers[codecs.count].TagCount + 1, oldTags.Length));
            codecs.drivers[codecs.count].Tags[codecs.drivers[codecs.count].TagCount].detail = pafd;
            l_udtWFX.wFormatTag = Convert.ToInt16(g_wFormatTag);
            l_udtWFX.nSamplesPerSec = g_nSamplesPerSec;
            l_udtWFX.nChannels = g_nChannels;
            l_udtWFX.wBitsPerSample = Convert.ToInt16(g_wBitsPerSample);
            // Bytes per sample frame. For 2 channels at 16 bits this is 2 * 2.0 = 4; for 8-bit
            // mono it is 1.
            l_udtWFX.nBlockAlign = Convert.ToInt16(l_udtWFX.nChannels * (l_udtWFX.wBitsPerSample / 8.0D));
            // For example, 44100 * 4 = 176400 bytes per second.
            l_udtWFX.nAvgBytesPerSec = l_udtWFX.nSamplesPerSec * l_udtWFX.nBlockAlign;
            // ACM_METRIC_MAX_SIZE_FORMAT gives the largest format size this driver uses, so the
            // buffer can hold any format ACM writes into it.
            int ret = acmMetrics(codecs.drivers[codecs.count].handle, Convert.ToInt16(ACM_METRICS.ACM_METRIC_MAX_SIZE_FORMAT), ref pMetric);
            IntPtr wfx = Marshal.AllocHGlobal(Convert.ToInt32(pMetric + 1L));
            // Places the source format in the buffer. With the CONVERT flag, ACM reads this as the
            // format to convert from.
            Marshal.StructureToPtr(l_udtWFX, wfx, false);
            afd.cbStruct = Marshal.SizeOf(afd);
            afd.dwFormatTag = WinAPI_WinMM.WAVE_FORMAT_PCM;
            afd.cbwfx = Convert.ToInt32(pMetric);
            afd.fdwSupport = 0;
            afd.pwfx = wfx;
            var FormatEnum = new cbdel_acmFormatEnumCallback(acmFormatEnumCallback);
            // Passing the tag value as dwInstance lets acmFormatEnumCallback filter by tag.
            ret = acmFormatEnum(codecs.drivers[codecs.count].handle, ref afd, FormatEnum, (IntPtr)pafd.dwFormatTag, ACMFormat);
            // Freed after acmFormatEnum returns. The format callback has already copied what it
            // needs, and any FormatHandle taken from pafd.pwfx now points to released memory.
            Marshal.FreeHGlobal(wfx);
            // Returning 0 stops the tag enumeration for this driver, and TagCount is not advanced
            // for this tag.
            if (ret != (int)MMSYS_ERRORS.MMSYSERR_NOERROR)
                return 0;
            // After this, Tags.Length equals TagCount, and the next tag call grows the array by
            // one.
            codecs.drivers[codecs.count].TagCount = Convert.ToInt16(codecs.drivers[codecs.count].TagCount + 1);
            return 1;
        }
        /// <summary>
        /// Shows the ACM format dialog seeded with a PCM format and limited to formats convertible
        /// from it. On confirm, the chosen format's bytes go to g_Bytes and g_lSize and the method
        /// returns 0; otherwise it returns -1. Zero arguments become 44100 Hz, 2 channels and 16
        /// bits.
        /// </summary>
        public static int SelectFormat(int samplerate, short channels, short bitspersample, int hwndOwner = 0, string Title = "WAV Format")
        {
            MMWAVEFORMATEX wfx = new MMWAVEFORMATEX();
            TACMFORMATCHOOSE formatChoose = new TACMFORMATCHOOSE();
            byte[] wfxBuffer = new byte[WFXSize];
            if (samplerate == 0)
                samplerate = 44100;
            if (channels == 0)
                channels = 2;
            if (bitspersample == 0)
                bitspersample = 16;
            wfx.nSamplesPerSec = samplerate;
            wfx.nChannels = channels;
            wfx.wBitsPerSample = bitspersample;
            wfx.wFormatTag = WinAPI_WinMM.WAVE_FORMAT_PCM;
            wfx.nBlockAlign = Convert.ToInt16(wfx.nChannels * (wfx.wBitsPerSample / 8.0D));
            wfx.nAvgBytesPerSec = wfx.nSamplesPerSec * wfx.nBlockAlign;
            // pwfxEnum holds only the header, because it just limits the list. pwfx gets the full
            // WFXSize, since it receives the chosen format, and cbwfx tells ACM its size.
            IntPtr pwfxEnum = Marshal.AllocHGlobal(Marshal.SizeOf(wfx));
            IntPtr pwfx = Marshal.AllocHGlobal(WFXSize);
            Marshal.StructureToPtr(wfx, pwfxEnum, false);
            // The PCM format also serves as the dialog's initial selection.
            Marshal.StructureToPtr(wfx, pwfx, false);
            formatChoose.cbStruct = Marshal.SizeOf(formatChoose);
            // 0 means the dialog has no owner window.
            formatChoose.hwndOwner = hwndOwner;
            formatChoose.pwfx = pwfx;
            formatChoose.cbwfx = WFXSize;
            formatChoose.pwfxEnum = pwfxEnum;
            formatChoose.fdwEnum = ACM_FORMATENUMF.ACM_FORMATENUMF_CONVERT;
            formatChoose.pszTitle = Title;
            int result = acmFormatChoose(ref formatChoose);
            // The chosen format (WAVEFORMATEX and its cbSize extra bytes) is the one the ACM encoder takes, as GetWFX keeps it
            if (result == 0)
            {
                Marshal.Copy(pwfx, wfxBuffer, 0, WFXSize);
                // cbSize sits at byte offset 16, after 2+2+4+4+2+2 bytes. The total is the 18-byte
                // header plus cbSize; for example, PCM with cbSize 0 gives 18.
                g_lSize = 18 + BitConverter.ToUInt16(wfxBuffer, 16);
                g_Bytes = new byte[g_lSize + 1];
                Array.Copy(wfxBuffer, g_Bytes, g_lSize);
            }
            // Both buffers are freed whether or not a format was chosen.
            Marshal.FreeHGlobal(pwfxEnum);
            Marshal.FreeHGlobal(pwfx);
            if (result == 0)
                return 0;
            return -1;
        }
        #endregion

        #region Defined Structs

        public struct FormatTagDetails
        {
            public int FormatTagIndex;
            public int FormatTag;
            public int FormatSize;
            public int Support;
            public int StandardFormats;
            public string FormatTagName;

            public string Initialize()
            {
                return FormatTagName;
            }
        }

        /// <summary>
        /// Mirrors ACMFORMATTAGDETAILS. Callers set cbStruct before ACM fills the rest.
        /// </summary>
        public struct TACMFORMATTAGDETAILS
        {
            public int cbStruct;
            public int dwFormatTagIndex;
            public int dwFormatTag;
            public int cbFormatSize;
            public int fdwSupport;
            public int cStandardFormats;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
            public string szFormatTag;

            /// <summary>
            /// Copies the raw fields into the plain FormatTagDetails struct.
            /// </summary>
            public FormatTagDetails getFormatTagDetails()
            {
                FormatTagDetails FormatTagDetails = new FormatTagDetails();
                FormatTagDetails.FormatTagIndex = dwFormatTagIndex;
                FormatTagDetails.FormatTag = dwFormatTag;
                FormatTagDetails.FormatSize = cbFormatSize;
                FormatTagDetails.Support = fdwSupport;
                FormatTagDetails.StandardFormats = cStandardFormats;
                FormatTagDetails.FormatTagName = szFormatTag;
                return FormatTagDetails;
            }

            public int Initialize()
            {
                return 0;
            }

        }
        [StructLayout(LayoutKind.Sequential)]
        public class jstruct
        {
            public short a;
            public short b;
            public int c;
            public int d;
            public short e;
            public short f;
        }
        /// <summary>
        /// Pack = 1 places hicon directly after the int fields, with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TACMDRIVERDETAILS
        {
            public int cbStruct;
            public int fccType;
            public int fccComp;
            public short wMid;
            public short wPid;
            public int vdwACM;
            public int vdwDriver;
            public int fdwSupport;
            public int cFormatTags;
            public int cFilterTags;
            public IntPtr hicon;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szShortName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szLongName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szCopyright;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szLicensing;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string szFeatures;

            /// <summary>
            /// Copies the raw fields into DriverDetails. vdwACM is not copied, so Acm stays 0.
            /// </summary>
            public DriverDetails Initialize()
            {
                DriverDetails DriverDetails = new DriverDetails();
                DriverDetails.Driver = vdwDriver;
                DriverDetails.Support = fdwSupport;
                DriverDetails.FormatTags = cFormatTags;
                DriverDetails.FilterTags = cFilterTags;
                DriverDetails.Icon = hicon;
                DriverDetails.ShortName = szShortName;
                DriverDetails.LongName = szLongName;
                DriverDetails.Copyright = szCopyright;
                DriverDetails.Licensing = szLicensing;
                DriverDetails.Features = szFeatures;
                return DriverDetails;
            }
        }
        public struct FormatDetails
        {
            public int FormatIndex;
            public int FormatTag;
            public int Support;
            public IntPtr FormatHandle;
            public string FormatName;

            public string Initialize()
            {
                return FormatName;
            }
        }

        /// <summary>
        /// Mirrors ACMFORMATDETAILS. pwfx points to a caller-owned buffer of cbwfx bytes that ACM
        /// fills with the format.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TACMFORMATDETAILS
        {
            public int cbStruct;
            public int dwFormatIndex;
            public int dwFormatTag;
            public int fdwSupport;
            public IntPtr pwfx;
            public int cbwfx;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64 * 2)]
            public string szFormat;

            public string getFormat()
            {
                return szFormat;
            }

            /// <summary>
            /// FormatHandle copies the pwfx pointer and is valid only while that buffer is
            /// allocated.
            /// </summary>
            public FormatDetails getFormatDetails()
            {
                FormatDetails FormatDetails = new FormatDetails();
                FormatDetails.FormatIndex = dwFormatIndex;
                FormatDetails.FormatTag = dwFormatTag;
                FormatDetails.Support = fdwSupport;
                FormatDetails.FormatHandle = pwfx;
                FormatDetails.FormatName = szFormat;
                return FormatDetails;
            }

            public int Initialize() { return 0; }
        }

        /// <summary>
        /// dwReservedDriver is null until Initialize gives it 10 ints.
        /// </summary>
        public struct ACMSTREAMHEADER
        {
            public int cbStruct;
            public int fdwStatus;
            public int dwUser;
            public int pbSrc;
            public int cbSrcLength;
            public int cbSrcLengthUsed;
            public int dwSrcUser;
            public int pbDst;
            public int cbDstLength;
            public int cbDstLengthUsed;
            public int dwDstUser;
            public int[] dwReservedDriver;

            public void Initialize()
            {
                dwReservedDriver = new int[10];
            }
        }

        /// <summary>
        /// xBytes stays null until Initialize gives it 12 bytes.
        /// </summary>
        public struct WAVEFORMATEX
        {
            public short wFormatTag;
            public short nChannels;
            public int nSamplesPerSec;
            public int nAvgBytesPerSec;
            public short nBlockAlign;
            public short wBitsPerSample;
            public short cbSize;
            public byte[] xBytes;

            public void Initialize()
            {
                xBytes = new byte[12];
            }
        }

        /// <summary>
        /// During enumeration, detail and g_Bytes are filled; wfx gets 100 bytes only through
        /// Initialize.
        /// </summary>
        public struct ACM_Format
        {
            public TACMFORMATDETAILS detail;
            public byte[] wfx;
            public byte[] g_Bytes;
            public void Initialize()
            {
                detail.Initialize();
                wfx = new byte[100];
            }
        }

        /// <summary>
        /// While its formats are being listed, formats.Length is formatcount + 1.
        /// </summary>
        public struct ACM_FormatTag
        {
            public TACMFORMATTAGDETAILS detail;
            public ACM_Format[] formats;
            public short formatcount;
            public void Initialize()
            {
                detail.Initialize();
            }
        }

        /// <summary>
        /// handle is closed once the driver's tags are listed; haid and detail stay as reported.
        /// </summary>
        public struct ACM_Driver
        {
            public IntPtr haid;
            public IntPtr handle;
            public TACMDRIVERDETAILS detail;
            public ACM_FormatTag[] Tags;
            public short TagCount;
            public void Initialize()
            {
                detail.Initialize();
            }
        }

        private enum ACM_CALLBACKS
        {
            CALLBACK_NULL = 0x00000000,
            CALLBACK_EVENT = 0x00050000,
            CALLBACK_WINDOW = 0x00010000,
            CALLBACK_THREAD = 0x00020000,
            CALLBACK_TYPEMASK = 0x00070000,
            CALLBACK_FUNCTION = 0x00030000
        }

        /// <summary>
        /// drivers.Length is count + 1 during and after enumeration.
        /// </summary>
        public struct ACM_Codecs
        {
            public ACM_Driver[] drivers;
            public short count;
        }
        private enum ACM_DRIVERDETAILS
        {
            ACMDRIVERDETAILS_SUPPORTF_ASYNC = 0x00000010,
            ACMDRIVERDETAILS_SUPPORTF_CODEC = 1,
            ACMDRIVERDETAILS_SUPPORTF_LOCAL = unchecked((int)0x40000000),
            ACMDRIVERDETAILS_SUPPORTF_FILTER = 0x00000004,
            ACMDRIVERDETAILS_SUPPORTF_HARDWARE = 0x00000008,
            ACMDRIVERDETAILS_SUPPORTF_CONVERTER = 0x00000002
        }
        private enum ACM_ERRORS
        {
            ACMERR_BUSY = 513,
            ACMERR_CANCELED = 515,
            ACMERR_UNPREPARED = 514,
            ACMERR_NOTPOSSIBLE = 512
        }
        private enum ACM_FCCTYPE
        {
            ACMDRIVERDETAILS_FCCTYPE_AUDIOCODEC = 0x61756463,
            ACMDRIVERDETAILS_FCCCOMP_UNDEFINED = 0
        }
        /// <summary>
        /// Flag values that can be combined; ACMFormat and SelectFormat pass them to ACM.
        /// </summary>
        public enum ACM_FORMATENUMF
        {
            ACM_FORMATENUMF_ALL = 0x00000000,
            ACM_FORMATENUMF_WFORMATTAG = 0x00010000,
            ACM_FORMATENUMF_NCHANNELS = 0x00020000,
            ACM_FORMATENUMF_NSAMPLESPERSEC = 0x00040000,
            ACM_FORMATENUMF_WBITSPERSAMPLE = 0x00080000,
            ACM_FORMATENUMF_CONVERT = 0x00100000,
            ACM_FORMATENUMF_SUGGEST = 0x00200000,
            ACM_FORMATENUMF_HARDWARE = 0x00400000,
            ACM_FORMATENUMF_INPUT = 0x00800000,
            ACM_FORMATENUMF_OUTPUT = 0x01000000
        }
        private enum ACM_FORMATTAGDETAILS
        {
            ACM_FORMATTAGDETAILSF_INDEX = 0x00000000,
            ACM_FORMATTAGDETAILSF_FORMATTAG = 0x00000001,
            ACM_FORMATTAGDETAILSF_LARGESTSIZE = 0x00000002,
            ACM_FORMATTAGDETAILSF_QUERYMASK = 0x0000000F
        }
        private enum ACM_METRICS
        {
            ACM_METRIC_COUNT_DRIVERS = 1,
            ACM_METRIC_COUNT_CODECS,
            ACM_METRIC_COUNT_CONVERTERS,
            ACM_METRIC_COUNT_FILTERS,
            ACM_METRIC_COUNT_DISABLED,
            ACM_METRIC_COUNT_HARDWARE,
            ACM_METRIC_COUNT_LOCAL_DRIVERS = 20,
            ACM_METRIC_COUNT_LOCAL_CODECS,
            ACM_METRIC_COUNT_LOCAL_CONVERTERS,
            ACM_METRIC_COUNT_LOCAL_FILTERS,
            ACM_METRIC_COUNT_LOCAL_DISABLED,
            ACM_METRIC_HARDWARE_WAVE_INPUT = 30,
            ACM_METRIC_HARDWARE_WAVE_OUTPUT,
            ACM_METRIC_MAX_SIZE_FORMAT = 50,
            ACM_METRIC_MAX_SIZE_FILTER,
            ACM_METRIC_DRIVER_SUPPORT = 100,
            ACM_METRIC_DRIVER_PRIORITY
        }
        private enum ACM_STATUS
        {
            MM_STREAM_OPEN = 980,
            MM_STREAM_CLOSE = 981,
            MM_STREAM_DONE = 982,
            MM_STREAM_ERROR = 983
        }
        private enum ACM_STREAMCONVERTF
        {
            ACM_STREAMCONVERTF_BLOCKALIGN = 0x00000004,
            ACM_STREAMCONVERTF_START = 0x00000010,
            ACM_STREAMCONVERTF_END = 0x00000020
        }
        private enum ACM_STREAMHEADER_STATUSF
        {
            ACMSTREAMHEADER_STATUSF_DONE = unchecked(0x00010000),
            ACMSTREAMHEADER_STATUSF_PREPARED = unchecked(0x00020000),
            ACMSTREAMHEADER_STATUSF_INQUEUE = unchecked(0x00100000)
        }
        private enum ACM_STREAMOPENF
        {
            ACM_STREAMOPENF_QUERY = 0x00000001,
            ACM_STREAMOPENF_ASYNC = 0x00000002,
            ACM_STREAMOPENF_NONREALTIME = 0x00000004
        }
        private enum ACM_STREAMSIZEF
        {
            ACM_STREAMSIZEF_DESTINATION = 0x00000001,
            ACM_STREAMSIZEF_SOURCE = 0x00000000,
            ACM_STREAMSIZEF_QUERYMASK = 0x0000000F
        }
        private enum ACM_WAVE_FORMAT
        {
            WAVE_FORMAT_UNKNOWN = 0x0000,
            WAVE_FORMAT_PCM = 0x0001,
            WAVE_FORMAT_MPEGLAYER3 = 0x0055
        }
        public struct DriverDetails
        {
            public int Acm;
            public int Driver;
            public int Support;
            public int FormatTags;
            public int FilterTags;
            public IntPtr Icon;
            public string ShortName;
            public string LongName;
            public string Copyright;
            public string Licensing;
            public string Features;
        }
        /// <summary>
        /// Values run up from 0 in declaration order, so MMSYSERR_NOERROR is 0.
        /// </summary>
        private enum MMSYS_ERRORS
        {
            MMSYSERR_NOERROR = 0,
            MMSYSERR_ERROR,
            MMSYSERR_BADDEVICEID,
            MMSYSERR_NOTENABLED,
            MMSYSERR_ALLOCATED,
            MMSYSERR_INVALHANDLE,
            MMSYSERR_NODRIVER,
            MMSYSERR_NOMEM,
            MMSYSERR_NOTSUPPORTED,
            MMSYSERR_BADERRNUM,
            MMSYSERR_INVALFLAG,
            MMSYSERR_INVALPARAM,
            MMSYSERR_HANDLEBUSY,
            MMSYSERR_INVALIDALIAS,
            MMSYSERR_BADDB,
            MMSYSERR_KEYNOTFOUND,
            MMSYSERR_READERROR,
            MMSYSERR_WRITEERROR,
            MMSYSERR_DELETEERROR,
            MMSYSERR_VALNOTFOUND,
            MMSYSERR_NODRIVERCB
        }
        /// <summary>
        /// Header without extra bytes; cbSize stays 0 unless set.
        /// </summary>
        public struct MMWAVEFORMATEX
        {
            public short wFormatTag;
            public short nChannels;
            public int nSamplesPerSec;
            public int nAvgBytesPerSec;
            public short nBlockAlign;
            public short wBitsPerSample;
            public short cbSize;
        }
        /// <summary>
        /// Mirrors ACMFORMATCHOOSE. pwfx and cbwfx receive the choice, while fdwEnum with pwfxEnum
        /// limit the list.
        /// </summary>
        public struct TACMFORMATCHOOSE
        {
            public int cbStruct;
            public int fdwStyle;
            public int hwndOwner;
            public IntPtr pwfx;
            public int cbwfx;
            public string pszTitle;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
            public string szFormatTag;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64 * 2)]
            public string szFormat;

            public string pszName;
            public int cchName;
            public ACM_FORMATENUMF fdwEnum;
            public IntPtr pwfxEnum;
            public int hInstance;
            public string pszTemplateName;
            public int lCustData;
            public int pfnHook;
        }

        public struct bstruct
        {
            public short a;
            public short b;
            public int c;
            public int d;
            public short e;
            public short f;
        }

        /// <summary>
        /// The three callback signatures return nonzero to continue enumeration and 0 to stop it.
        /// </summary>
        private delegate int cbdel_acmDriverEnumCallback(IntPtr haid, IntPtr dwInstance, int fdwSupport);

        private delegate int cbdel_acmFormatEnumCallback(IntPtr had, ref TACMFORMATDETAILS pafd, IntPtr dwInstance, int fdwSupport);

        private delegate int cbdel_acmFormatTagEnumCallback(IntPtr haid, ref TACMFORMATTAGDETAILS pafd, IntPtr dwInstance, int fdwSupport);
        #endregion

    }
}
