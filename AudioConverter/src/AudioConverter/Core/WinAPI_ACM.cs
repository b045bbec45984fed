using System.Runtime.InteropServices;

namespace AudioConverter.Core
{
    /// <summary>
    /// P/Invoke declarations for msacm32 stream conversion and the format chooser dialog. The
    /// functions return an MMRESULT, where zero means success.
    /// </summary>
    internal static class WinAPI_ACM
    {
        #region Structures
        /// <summary>
        /// Pack = 1 removes padding between fields, so offsets follow the field sizes exactly. The
        /// IntPtr fields make the size differ between 32-bit and 64-bit processes, and cbStruct
        /// must hold the marshaled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class AcmStreamHeader
        {
            public int cbStruct;
            public int fdwStatus;
            public System.IntPtr dwUser;
            public System.IntPtr pbSrc;
            public int cbSrcLength;
            public int cbSrcLengthUsed;
            public System.IntPtr dwSrcUser;
            public System.IntPtr pbDst;
            public int cbDstLength;
            public int cbDstLengthUsed;
            public System.IntPtr dwDstUser;
            [MarshalAs(UnmanagedType.ByValArray,
                SizeConst = 15)] public int[] dwRsvdDriver; // must be initialized to 15 elements (10 on 32-bit Windows, which takes a larger header)

            public AcmStreamHeader()
            {
            }
        }

        public enum ACM_STREAMCONVERTF : int
        {
            ACM_STREAMCONVERTF_BLOCKALIGN = 0x00000004,
            ACM_STREAMCONVERTF_START = 0x00000010,
            ACM_STREAMCONVERTF_END = 0x00000020
        }

        public enum ACM_STREAMSIZEF : int
        {
            ACM_STREAMSIZEF_DESTINATION = 0x00000001,
            /// <summary>
            /// The zero flag means cbInput is the source length and the required destination length
            /// comes back through pdwOutputBytes.
            /// </summary>
            ACM_STREAMSIZEF_SOURCE = 0x00000000,
            ACM_STREAMSIZEF_QUERYMASK = 0x0000000F
        }

        /// <summary>
        /// ANSI form of the chooser structure. Strings marshal as single-byte text, and the two
        /// fixed-size fields take their lengths from the constants below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AcmFormatChooseA
        {
            public int cbStruct;
            public int fdwStyle;
            public System.IntPtr hwndOwner;
            public System.IntPtr pWfx;
            public int cbWfx;
            [MarshalAs(UnmanagedType.LPStr)] public string pszTitle;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ACMFORMATTAGDETAILS_FORMATTAG_CHARS)] public string szFormatTag;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ACMFORMATDETAILS_FORMAT_CHARS)] public string szFormat;
            [MarshalAs(UnmanagedType.LPStr)] public string pszName;
            public int cchName;
            public int fdwEnum;
            public System.IntPtr pWfxEnum;
            public int hInstance;
            [MarshalAs(UnmanagedType.LPStr)] public string pszTemplateName;
            public int lCustData;
            public System.IntPtr pfnHook;

            public AcmFormatChooseA()
            {
            }
        }

        public const int ACMFORMATDETAILS_FORMAT_CHARS = 128;
        public const int ACMFORMATTAGDETAILS_FORMATTAG_CHARS = 48,
            ACM_FORMATENUMF_CONVERT = 0x00100000,

            MM_ACM_FORMATCHOOSE = 0x00008000,
            FORMATCHOOSE_MESSAGE = 0,
            FORMATCHOOSE_FORMATTAG_VERIFY = 0,
            FORMATCHOOSE_FORMAT_VERIFY = 1,
            FORMATCHOOSE_CUSTOM_VERIFY = 2,

            ACMFORMATCHOOSE_STYLEF_SHOWHELP = 0x00000004,
            ACMFORMATCHOOSE_STYLEF_ENABLEHOOK = 0x00000008,
            ACMFORMATCHOOSE_STYLEF_ENABLETEMPLATE = 0x00000010,
            ACMFORMATCHOOSE_STYLEF_ENABLETEMPLATEHANDLE = 0x00000020,
            ACMFORMATCHOOSE_STYLEF_INITTOWFXSTRUCT = 0x00000040,
            ACMFORMATCHOOSE_STYLEF_CONTEXTHELP = 0x00000080;
        #endregion

        #region Stream management

        [DllImport("msacm32")]
        public static extern int acmStreamSize(
            System.IntPtr has, /// <summary>Handle to the ACM stream</summary>
            int cbInput, /// <summary>Length, in bytes, of the source buffer of the conversion</summary>
            ref int pdwOutputBytes, /// <summary>Address where the acmStreamSize function returns the length,
            /// in bytes, required for the destination buffer in a conversion</summary>
            int fdwSize /// <summary>One of ACM_STREAMCONVERTF</summary>
            );

        [DllImport("msacm32")]
        public static extern int acmStreamPrepareHeader(
            System.IntPtr has, /// <summary>Handle to the ACM stream</summary>
            System.IntPtr pAsh, /// <summary>Address of an AcmStreamHeader</summary>
            int dwPreprare /// <summary>Must be zero (0)</summary>
            );

        [DllImport("msacm32")]
        public static extern int acmStreamUnprepareHeader(
            System.IntPtr has, /// <summary>Handle to the ACM stream</summary>
            System.IntPtr pAsh, /// <summary>Address of an AcmStreamHeader</summary>
            int fdwUnprepare /// <summary>Must be zero (0)</summary>
            );

        /// <summary>
        /// The format arguments are raw pointers, so the caller allocates and fills the
        /// WAVEFORMATEX memory. On a zero result the stream handle comes back through pHas.
        /// </summary>
        [DllImport("msacm32")]
        public static extern int acmStreamOpen(
            ref System.IntPtr pHas, /// <summary>Target handle to ACM stream</summary>
            System.IntPtr had, /// <summary>Source handle to ACM stream, if NULL enumerates all</summary>
            /// converters
            System.IntPtr pwfxSrc, /// <summary>Source waveformatex, not NULL</summary>
            System.IntPtr pwfxDst, /// <summary>Destination format or NULL if destination
            /// is known</summary>
            System.IntPtr pwfltr, /// <summary>Null-destination</summary>
            System.IntPtr dwCallback, /// <summary>Call back. Null if not required</summary>
            System.IntPtr dwInstance, /// <summary>Instance data to pass to the streams owner</summary>
            int fdwOpen /// <summary>One of the ACM_STREAMOPEN_ enumerations</summary>
            );

        /// <summary>
        /// The header must be prepared on the same stream before this call and unprepared before
        /// its buffers are freed.
        /// </summary>
        [DllImport("msacm32")]
        public static extern int acmStreamConvert(
            System.IntPtr has, /// <summary>Handle to the ACM stream</summary>
            System.IntPtr pAsh, /// <summary>Address of the AcmStreamHeader</summary>
            int fdwConvert /// <summary>Combination of ACM_STREAMCONVERTF_ enumerations</summary>
            );

        [DllImport("msacm32")]
        public static extern int acmStreamReset(
            System.IntPtr has, /// <summary>Handle to the ACM stream</summary>
            int fdwReset /// <summary>Must be 0</summary>
            );

        [DllImport("msacm32")]
        public static extern int acmStreamClose(
            System.IntPtr has, /// <summary>Handle to the ACM stream</summary>
            int fdwClose /// <summary>Must be 0</summary>
            );

        #endregion

        #region System support

        /// <summary>
        /// A zero result means a format was chosen and written to the memory at pWfx. cbWfx must
        /// give that buffer's size.
        /// </summary>
        [DllImport("msacm32")]
        public static extern int acmFormatChoose([MarshalAs(UnmanagedType.LPStruct)] AcmFormatChooseA pfmtc);

        #endregion
    }
}
