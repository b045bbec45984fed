/*
 * Converts a 2 second mono 44.1 kHz sine to each ffmpeg-backed format at 128 kbps and 48 kHz, then
 * reads the codec, sample rate, channel count and bitrate back with ffprobe.
 */
using AudioConverter.Lib;
using Options.Core;
using System;
using Xunit;

namespace AudioConverter.Tests
{
    public class ConvertFfmpegTests
    {
        [Theory]
        [InlineData(Format.AAC, "result.m4a", "aac")]
        [InlineData(Format.MP3, "result.mp3", "mp3")]
        [InlineData(Format.WMA, "result.wma", "wmav2")]
        [InlineData(Format.MP2, "result.mp2", "mp2")]
        public void ConvertsThroughFfmpegEncoders(Format format, string name, string codec)
        {
            var converter = new AudioConvert { Format = format, Bitrate = Bitrate.bitrate128, Samplerate = Samplerate.fsamples48000, DestinatioFile = Audio.TempFile(name) };
            converter.SourceFiles.Add(new SourceFile(Audio.Sine(name + ".wav", 2, 44100, 1)));

            Assert.Null(Audio.Convert(converter));

            Assert.Equal(codec, Audio.Probe(converter.DestinatioFile, "codec_name"));
            Assert.Equal("48000", Audio.Probe(converter.DestinatioFile, "sample_rate"));
            // The result has two channels even though the source is mono.
            Assert.Equal("2", Audio.Probe(converter.DestinatioFile, "channels"));
            // The bitrate is checked against a range around 128000 bit/s, not the exact value.
            Assert.InRange(int.Parse(Audio.Probe(converter.DestinatioFile, "bit_rate")), 100000, 150000);
        }
    }
}
