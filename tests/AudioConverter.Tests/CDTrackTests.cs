/*
 * Builds a raw disc image and a .cda file whose sector range points into it, then checks that
 * AudioConvert opens that track with the right length and format and converts it to mono WAV, both
 * whole and cut. MakeTrack has to run before Open or Convert, because it sets the environment
 * variable that names the image.
 */
using AudioConverter.Lib;
using NAudio.Wave;
using Options.Core;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace AudioConverter.Tests
{
    public class CDTrackTests
    {
        /// <summary>
        /// Bytes per sector: 588 stereo 16-bit frames of 4 bytes each, so 375 sectors hold 375 *
        /// 588 = 220500 frames, which is 5 seconds at 44100 Hz.
        /// </summary>
        const int SECTOR = 2352;

        /// <summary>
        /// A disc image whose track 2 starts at sector 300 and lasts 5 seconds (375 sectors), its
        /// samples 0.1 in the first second, 0.2 in the second and so on; and the .cda file of that track.
        /// </summary>
        static string MakeTrack()
        {
            string image = Audio.TempFile("disc.bin");
            using (var writer = new BinaryWriter(File.Create(image)))
            {
                // Zeroed sectors 0 to 299 put the first byte of track 2 at 300 * 2352.
                writer.Write(new byte[300 * SECTOR]);
                for (int frame = 0; frame < 5 * 44100; frame++)
                {
                    // frame / 44100 is integer division, so frames 0 to 44099 get 0.1, the next
                    // second gets 0.2, and so on up to 0.5, scaled to the 16-bit range.
                    short sample = (short)(0.1 * (1 + frame / 44100) * 32767);
                    writer.Write(sample);
                    writer.Write(sample);
                }
            }
            // The tests count on the converter reading the track's sectors from the file this
            // variable names.
            Environment.SetEnvironmentVariable("AUDIOCONVERTER_CD_IMAGE", image);

            string cda = Audio.TempFile("Track02.cda");
            using (var writer = new BinaryWriter(File.Create(cda)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36);
                writer.Write(Encoding.ASCII.GetBytes("CDDAfmt "));
                writer.Write(24);
                writer.Write((short)1);
                writer.Write((short)2);
                writer.Write(0x12345678);
                // Start sector and length in sectors, matching the layout written into the image
                // above.
                writer.Write(300);
                writer.Write(375);
                writer.Write(0x00020400);
                writer.Write(0x00000500);
            }
            return cda;
        }

        [Fact]
        public void OpensTrack()
        {
            var converter = new AudioConvert();

            Assert.True(converter.Open(MakeTrack()));

            // 375 sectors of 588 frames give exactly 5 seconds.
            Assert.Equal(TimeSpan.FromSeconds(5), converter.FileProperties.Length);
            var format = converter.FileProperties.WaveFormat;
            Assert.Equal(new[] { 44100, 16, 2 }, new[] { format.SampleRate, format.BitsPerSample, format.Channels });
        }

        [Fact]
        public void ConvertsWholeAndCutTrackToWav()
        {
            string cda = MakeTrack();
            // Both channels hold the same value, so mixing down to mono keeps the per-second
            // levels.
            var converter = new AudioConvert { Format = Format.WAV, Channels = Channels.channels1, DestinatioFile = Audio.TempFile("track.wav") };
            converter.SourceFiles.Add(new SourceFile(cda));
            // The cut from 3 s to 4 s covers the span that holds 0.4.
            converter.SourceFiles.Add(new SourceFile(cda, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(4)));
            int progress = 0;
            converter.ConvertProgress += (sender, e) => progress = Math.Max(progress, e.Number);

            Assert.Null(Audio.Convert(converter));

            WaveFormat format;
            float[] samples = Audio.Samples(converter.DestinatioFile, out format);
            // The whole track (5 s) plus the cut (1 s) give 6 seconds.
            Assert.Equal(6.0, samples.Length / 44100.0, 2);
            Assert.Equal(0.1, Audio.Mean(samples, 44100, 0, 1), 2);
            // Seconds 4 to 5 are the last second of the whole track (0.5); seconds 5 to 6 are the
            // cut (0.4).
            Assert.Equal(0.5, Audio.Mean(samples, 44100, 4, 5), 2);
            Assert.Equal(0.4, Audio.Mean(samples, 44100, 5, 6), 2);
            // Only the largest value is kept, so the assertion needs just a final report of 100.
            Assert.Equal(100, progress);
        }
    }
}
