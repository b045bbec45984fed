using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace CSID3Tags.Core
{
    public static class Core
    {
        /// <summary>
        /// Gets the MIME type of the image's format.
        /// </summary>
        public static string GetMineType(Image image)
        {
            // First throws InvalidOperationException when no installed decoder matches the image's
            // RawFormat.
            return ImageCodecInfo.GetImageDecoders().First(codec => codec.FormatID == image.RawFormat.Guid).MimeType;
        }
    }
}
