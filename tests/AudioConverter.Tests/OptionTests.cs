/*
 * Checks the option lists and their text: the descriptions each list returns, GetEnumValue in both
 * directions, the type converters on the enum properties, the toolbox bitmap and the ffmpeg format
 * list. The lists hold descriptions such as "44100", not member names.
 */
using AudioConverter.Lib;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Xunit;

namespace AudioConverter.Tests
{
    public class OptionTests
    {
        [Fact]
        public void OptionListsHoldTheDescriptions()
        {
            var converter = new AudioConvert();

            Assert.Equal(new[] { "AAC", "ACM", "APE", "MP2", "MP3", "OGG", "WAV", "WMA" }, converter.GetFormats());
            // 18 bitrates in all, and the first five are checked in order.
            Assert.Equal(18, converter.GetBitrates().Count);
            Assert.Equal(new[] { "8", "16", "24", "32", "40" }, converter.GetBitrates().Take(5));
            Assert.Equal(new[] { "8000", "11025", "22050", "44100", "48000" }, converter.GetSamplerates());
            Assert.Equal(new[] { "8", "16", "24", "32" }, converter.GetBits());
            Assert.Equal(new[] { "1", "2" }, converter.GetChannels());
            Assert.Equal(new[] { "LocalCodecs", "FFMpeg" }, converter.GetDecoderModes());
        }

        [Fact]
        public void GetEnumValueGoesBothWays()
        {
            var converter = new AudioConvert();

            Assert.Equal("192", converter.GetEnumValue(Bitrate.bitrate192));
            // A value with no enum member gives null.
            Assert.Null(converter.GetEnumValue((Bitrate)7));
            // The lowercase "ogg" still matches OGG.
            Assert.Equal(Format.OGG, converter.GetEnumValue<Format>("ogg"));
            // A name that is not in the list gives AAC.
            Assert.Equal(Format.AAC, converter.GetEnumValue<Format>("flac"));
        }

        [Fact]
        public void PropertyConverterShowsAndTakesDescriptions()
        {
            var converter = new AudioConvert();
            // The converter is looked up through TypeDescriptor, the way a property grid finds it.
            var bitrate = TypeDescriptor.GetProperties(converter)["Bitrate"].Converter;

            Assert.IsType<EnumDescriptionConverter>(bitrate);
            // The display text is the description, not the member name: bitrate48 shows as "40",
            // and "40" reads back as bitrate48.
            Assert.Equal("40", bitrate.ConvertToString(Bitrate.bitrate48));
            Assert.Equal(Bitrate.bitrate48, bitrate.ConvertFromString("40"));
            // The same holds for Samplerate, where "11025" gives bsamples11025.
            Assert.Equal(Samplerate.bsamples11025, TypeDescriptor.GetProperties(converter)["Samplerate"].Converter.ConvertFromString("11025"));
        }

        [Fact]
        public void ToolboxBitmapIsInTheLibrary()
        {
            var attribute = (ToolboxBitmapAttribute)TypeDescriptor.GetAttributes(typeof(AudioConvert))[typeof(ToolboxBitmapAttribute)];

            // The image is loaded through the AudioConvert type and is 16 by 16.
            Assert.Equal(new Size(16, 16), attribute.GetImage(typeof(AudioConvert)).Size);
        }

        [Fact]
        public void GetFFMpegFormatsReturnsTheList()
        {
            var formats = new AudioConvert().GetFFMpegFormats<FFMpegFormats>().Formats;

            // Exactly one format is named mp3; Extensions is a comma-separated list.
            var mp3 = Assert.Single(formats, format => format.Name == "mp3");
            Assert.Equal("MP3 (MPEG audio layer 3)", mp3.LongName);
            Assert.Contains(formats, format => format.Extensions.Split(',').Contains("wma"));
        }
    }
}
