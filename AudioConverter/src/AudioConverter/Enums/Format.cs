/*
 * Audio format choices numbered 1 to 9; each Description string equals the member name, so it can
 * serve directly as display text.
 */
using System.ComponentModel;

namespace AudioConverter
{
    public enum Format
    {
        [Description("AAC")]
        AAC = 1,
        [Description("ACM")]
        ACM = 2,
        [Description("APE")]
        APE = 3,
        [Description("MP2")]
        MP2 = 4,
        [Description("MP3")]
        MP3 = 5,
        [Description("OGG")]
        OGG = 6,
        [Description("WAV")]
        WAV = 7,
        [Description("WMA")]
        WMA = 8,
        [Description("Null")]
        Null = 9
    }
}
