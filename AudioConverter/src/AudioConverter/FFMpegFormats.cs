using System.Collections.Generic;
using System.Xml.Serialization;

namespace AudioConverter.Lib
{
    /// <summary>
    /// The FFmpeg formats list that GetFFMpegFormats returns.
    /// </summary>
    public class FFMpegFormats
    {
        /// <summary>
        /// Each item is a &lt;Format&gt; element directly under the root, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement("Format")]
        public List<FFMpegFormat> Formats { get; set; } = new List<FFMpegFormat>();
    }

    /// <summary>
    /// A format of FFmpeg: its name, long name and file extensions.
    /// </summary>
    public class FFMpegFormat
    {
        /// <summary>
        /// Read from attributes of the &lt;Format&gt; element, not from child elements.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string LongName { get; set; }

        [XmlAttribute]
        public string Extensions { get; set; }
    }
}
