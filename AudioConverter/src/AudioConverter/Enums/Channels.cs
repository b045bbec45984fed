/*
 * Channel counts; each value and Description equal the count.
 */
using System.ComponentModel;

namespace AudioConverter
{
    public enum Channels
    {
        [Description("1")]
        channels1 = 1,
        [Description("2")]
        channels2 = 2,
    }
}
