using System;
namespace AudioConverter.Core
{
    static class Helpers
    {
        // Position must be divisible by blockalign so get "safe" bytes to read/write
        public static int AlignBytes(int bytes, int blockalign)
        {
            // Lets say Blockalign = 3, and bytes was 20
            // bytes % blockalign = 2
            // Subtract 2 from bytes & return
            return bytes - bytes % blockalign;
        }
        /// <summary>
        /// Builds a PCM format. Block align is channels times whole bytes per sample, so 2 channels
        /// at 16 bits give 4, and 44100 Hz then gives 176400 average bytes per second.
        /// </summary>
        public static WinAPI_WinMM.WaveFormatEx CreateWFX(int samplerate, short channels, short bitspersample)
        {

            var wfx = new WinAPI_WinMM.WaveFormatEx();

            wfx.wFormatTag = WinAPI_WinMM.WAVE_FORMAT_PCM;
            wfx.nChannels = channels;
            wfx.nSamplesPerSec = samplerate;
            wfx.wBitsPerSample = bitspersample;
            wfx.nBlockAlign = Convert.ToInt16(channels * (bitspersample / 8));
            wfx.nAvgBytesPerSec = samplerate * wfx.nBlockAlign;
            return wfx;

        }
    }
}
