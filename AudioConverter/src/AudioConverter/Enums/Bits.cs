/*
 * Sample bit depths; each member's value and Description give the same number.
 */
using System.ComponentModel;

namespace AudioConverter
{
    public enum Bits
    {
        [Description("8")]
        bits8 = 8,
        [Description("16")]
        bits16 = 16,
        [Description("24")]
        bits24 = 24,
        [Description("32")]
        bits32 = 32
    }
}
