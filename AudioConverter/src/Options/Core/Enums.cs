/*
 * Internal choices for the audio capture source and the graph display mode; each Description
 * string gives the display name.
 */
using System.ComponentModel;

namespace Options.Core
{
    internal enum CaptureMode
    {
        [Description("WasapiCapture")]
        WasapiCapture = 1,
        [Description("WasapiLoopbackCapture")]
        WasapiLoopbackCapture = 2,
        [Description("LineIn")]
        LineIn = 3,
    }

    internal enum GraphMode
    {
        [Description("Spectrum")]
        ModeSpectrum = 1,
        [Description("3D")]
        Mode3D = 2,
    }
}
