/*
 * Bitrate choices with integer values from 8 to 320 in eighteen steps. Each member's Description
 * holds the same number as text, so a list built from Descriptions agrees with the integer values.
 * Casting gives the number directly, e.g. (int)Bitrate.bitrate128 is 128.
 */
using System.ComponentModel;

namespace AudioConverter
{
    public enum Bitrate
    {
        [Description("8")]
        bitrate8 = 8,
        [Description("16")]
        bitrate16 = 16,
        [Description("24")]
        bitrate24 = 24,
        [Description("32")]
        bitrate32 = 32,
        [Description("40")]
        bitrate48 = 40,
        [Description("56")]
        bitrate56 = 56,
        [Description("64")]
        bitrate64 = 64,
        [Description("80")]
        bitrate80 = 80,
        [Description("96")]
        bitrate96 = 96,
        [Description("112")]
        bitrate112 = 112,
        [Description("128")]
        bitrate128 = 128,
        [Description("144")]
        bitrate144 = 144,
        [Description("160")]
        bitrate160 = 160,
        [Description("176")]
        bitrate176 = 176,
        [Description("192")]
        bitrate192 = 192,
        [Description("224")]
        bitrate224 = 224,
        [Description("256")]
        bitrate256 = 256,
        [Description("320")]
        bitrate320 = 320,
    }
}
