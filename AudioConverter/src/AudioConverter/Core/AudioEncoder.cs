/*
 * Encoder contract: Init takes sample rate, bit depth, channels, output file and tags; Encode
 * takes float or byte buffers with buffer_used passed by reference.
 */
using System.Collections.Generic;

namespace AudioConverter.Core
{
    interface AudioEncoder
    {
        string[] Extensions { get; }
        bool Init(int samplerate, short bits, short channels, string file,List<TagItem> tags);
        bool Encode(float[] buffer_samples, int buffer_len, ref int buffer_used);
        bool Encode(byte[] buffer_samples, int buffer_len, ref int buffer_used);
        bool Close();
        int OptimalBufferSize { get; }
        string ConfigString { get; set; }
    }
}
