/*
 * Checks OGG and APE output: joining sources of different rates and channel counts into Vorbis,
 * encoding APE at a lower rate, tagging the results, and the error raised when an encoder cannot
 * start. Tags are written by SetID3Tags only after Convert has finished, and TagLib then reads the
 * file back.
 */
using AudioConverter.Lib;
using Options.Core;
using Xunit;

namespace AudioConverter.Tests
{
    public class ConvertOggApeTests
    {
        [Fact]
        public void ConvertsJoinedSourcesToOgg()
        {
            var converter = new AudioConvert { Format = Format.OGG, Bitrate = Bitrate.bitrate96, Channels = Channels.channels1, DestinatioFile = Audio.TempFile("joined.ogg") };
            converter.SourceFiles.Add(new SourceFile(Audio.Sine("ogg-a.wav", 2)));
            // This source differs in both rate and channel count; 2 s plus 1.5 s give the 3.5
            // second result checked below.
            converter.SourceFiles.Add(new SourceFile(Audio.Sine("ogg-b.wav", 1.5, 22050, 1)));

            Assert.Null(Audio.Convert(converter));
            // The title is set on the converter and written into the finished file by SetID3Tags.
            converter.TagTitle = "Joined";
            converter.SetID3Tags(converter.DestinatioFile);

            using (var result = TagLib.File.Create(converter.DestinatioFile))
            {
                Assert.IsType<TagLib.Ogg.File>(result);
                Assert.Equal(1, result.Properties.AudioChannels);
                Assert.InRange(result.Properties.Duration.TotalSeconds, 3.45, 3.55);
                Assert.Equal("Joined", result.Tag.Title);
            }
            Assert.Equal("vorbis", Audio.Probe(converter.DestinatioFile, "codec_name"));
        }

        [Theory]
        [InlineData(Format.OGG, Bitrate.bitrate8, "refused.ogg")]
        [InlineData(Format.APE, Bitrate.bitrate192, "missing/refused.ape")]
        public void EncoderThatCannotStartRaisesConvertError(Format format, Bitrate bitrate, string destination)
        {
            // Vorbis has no setup for 8 kbps at 44.1 kHz; Monkey's Audio can't create a file in a missing folder
            var converter = new AudioConvert { Format = format, Bitrate = bitrate, DestinatioFile = Audio.TempFile(destination) };
            // The format name goes into the source file's name, so the two cases use different
            // files.
            converter.SourceFiles.Add(new SourceFile(Audio.Sine(format + "-refused.wav", 1)));

            // Both failures arrive as the same ConvertError message, which Audio.Convert returns;
            // nothing is thrown from Convert.
            Assert.Equal("The encoder could not be initialized.", Audio.Convert(converter));
        }

        [Fact]
        public void ConvertsToApe()
        {
            // csamples22050 selects 22050 Hz, and decoding runs in FFMpeg mode.
            var converter = new AudioConvert { Format = Format.APE, DecodeMode = DecodeMode.FFMpeg, Samplerate = Samplerate.csamples22050, DestinatioFile = Audio.TempFile("result.ape") };
            converter.SourceFiles.Add(new SourceFile(Audio.Sine("ape.wav", 2.5)));

            Assert.Null(Audio.Convert(converter));
            converter.TagTitle = "Monkey";
            converter.SetID3Tags(converter.DestinatioFile);

            using (var result = TagLib.File.Create(converter.DestinatioFile))
            {
                Assert.IsType<TagLib.Ape.File>(result);
                Assert.Equal(22050, result.Properties.AudioSampleRate);
                // No channel or bit setting is given, and the result is stereo 16-bit like the
                // source.
                Assert.Equal(2, result.Properties.AudioChannels);
                Assert.Equal(16, result.Properties.BitsPerSample);
                // The full 2.5 seconds remain after resampling to 22050 Hz.
                Assert.InRange(result.Properties.Duration.TotalSeconds, 2.45, 2.55);
                Assert.Equal("Monkey", result.Tag.Title);
            }
        }
    }
}
