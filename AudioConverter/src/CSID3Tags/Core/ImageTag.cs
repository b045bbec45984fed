/*
 * Holds one picture for the tags together with its MIME type, description and TagLib picture type.
 */
using System.Drawing;

namespace CSID3Tags.Core
{
    /// <summary>
    /// A picture of the tags.
    /// </summary>
    public class ImageTag
    {
        public Image Image { get; set; }

        public string Mine_Type { get; set; }

        public string Description { get; set; }

        public TagLib.PictureType Type { get; set; }

        public ImageTag(Image image, string mine_type, string description, TagLib.PictureType type)
        {
            Image = image;
            Mine_Type = mine_type;
            Description = description;
            Type = type;
        }

        /// <summary>
        /// Casts the ImageType to the TagLib.PictureType that has the same numeric value.
        /// </summary>
        public ImageTag(Image image, string mine_type, string description, ImageType type) : this(image, mine_type, description, (TagLib.PictureType)type)
        {
        }
    }
}
