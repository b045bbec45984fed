/*
 * Sample rates in hertz; each member's numeric value equals its Description string, so either one
 * gives the rate, e.g. 44100.
 */
using System.ComponentModel;

namespace AudioConverter
{
    public enum Samplerate
    {
        [Description("8000")]
        asamples8000 = 8000,
        [Description("11025")]
        bsamples11025 = 11025,
        [Description("22050")]
        csamples22050 = 22050,
        [Description("44100")]
        esamples44100 = 44100,
        [Description("48000")]
        fsamples48000 = 48000,
    }
}
