/*
 * Two decoding choices, numbered 1 and 2; Descriptions repeat member names.
 */
using System.ComponentModel;

namespace AudioConverter
{
    public enum DecodeMode
    {
        [Description("LocalCodecs")]
        LocalCodecs = 1,
        [Description("FFMpeg")]
        FFMpeg = 2,
    }
}
