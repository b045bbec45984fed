/*
 * Holds one tag as a name/value pair; ReadID3v1 builds these, and EncoderOGG.Init writes the ones
 * whose names it accepts as Vorbis comments.
 */
namespace AudioConverter.Core
{
    class TagItem
    {
        string strTagValue;
        string strTagName;

        public string Value
        {
            get { return strTagValue; }
            set { strTagValue = value; }
        }

        public string Name
        {
            get { return strTagName; }
            set { strTagName = value; }
        }

        public TagItem()
        {
        }

        public TagItem(string TagName, string TagValue)
        {
            strTagValue = TagValue;
            strTagName = TagName;
        }
    }
}
