using System.IO;

namespace AudioConverter.Properties
{
    /// <summary>
    /// Resources of the library.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The FFmpeg formats list (Formats.xml), deserialized into FFMpegFormats.
        /// </summary>
        internal static string Formats
        {
            get
            {
                // The name must match namespace, folder and file name, or the stream is null and
                // StreamReader throws. Each get reads the resource again.
                using (var reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream("AudioConverter.Properties.Formats.xml")))
                    return reader.ReadToEnd();
            }
        }
    }
}
