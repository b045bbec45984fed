/*
 * Runs WAV conversions end to end: joining and cutting sources at a chosen format, the order and
 * values of events when a queued synchronization context holds them back, 8 and 32 bit output, a
 * missing source, and pause, resume and cancel on a long conversion. Most tests go through
 * Audio.Convert or Audio.Finish, which wait for the end event and then for the Ready state, so the
 * worker has stopped before the file is read.
 */
using AudioConverter.Lib;
using NAudio.Wave;
using Options.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace AudioConverter.Tests
{
    public class ConvertWavTests
    {
        [Fact]
        public void JoinsSourcesEachCutAtTheChosenFormat()
        {
            // A: stereo, left 0.6 and right 0.2; B: mono, 0.1 in its first second, 0.2 in the second, 0.3 in the third
            string a = Audio.Wav("a.wav", 44100, 2, 2, (frame, channel) => channel == 0 ? 0.6f : 0.2f);
            // frame / 22050 is integer division, giving 0.1, 0.2 and 0.3 for seconds one, two and
            // three.
            string b = Audio.Wav("b.wav", 22050, 1, 3, (frame, channel) => 0.1f * (1 + frame / 22050));
            // Mixing A down to mono averages its channels: (0.6 + 0.2) / 2 = 0.4.
            var converter = new AudioConvert { Format = Format.WAV, Samplerate = Samplerate.fsamples48000, Bits = Bits.bits24, Channels = Channels.channels1, DestinatioFile = Audio.TempFile("joined.wav") };
            converter.SourceFiles.Add(new SourceFile(a));
            // Only seconds 1 to 3 of B are used, holding 0.2 and then 0.3.
            converter.SourceFiles.Add(new SourceFile(b, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3)));
            int progress = 0;
            converter.ConvertProgress += (sender, e) => progress = Math.Max(progress, e.Number);

            Assert.Null(Audio.Convert(converter));

            WaveFormat format;
            float[] samples = Audio.Samples(converter.DestinatioFile, out format);
            Assert.Equal(new[] { 48000, 24, 1 }, new[] { format.SampleRate, format.BitsPerSample, format.Channels });
            // 2 s of A plus 2 s of B give 4 s.
            Assert.InRange(samples.Length / 48000.0, 3.95, 4.05);
            // Each window keeps 0.2 s away from a join or a step between seconds, where resampling
            // blends neighbouring values.
            Assert.InRange(Audio.Mean(samples, 48000, 0.2, 1.8), 0.39, 0.41);
            Assert.InRange(Audio.Mean(samples, 48000, 2.2, 2.8), 0.19, 0.21);
            Assert.InRange(Audio.Mean(samples, 48000, 3.2, 3.8), 0.29, 0.31);
            Assert.Equal(100, progress);
        }

        /// <summary>
        /// Holds what the worker posts until the test runs it, as a busy UI thread does.
        /// </summary>
        class QueuedContext : SynchronizationContext
        {
            /// <summary>
            /// Posted callbacks wait here until the test takes them; Post never runs them itself.
            /// </summary>
            public readonly BlockingCollection<Action> Posted = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // The state is captured in the closure so the callback runs later with the
                // argument it was posted with.
                Posted.Add(() => d(state));
            }
        }

        [Fact]
        public void EventsCarryTheStateOfTheirReport()
        {
            var converter = new AudioConvert { Format = Format.WAV, DestinatioFile = Audio.TempFile("events.wav") };
            converter.SourceFiles.Add(new SourceFile(Audio.Sine("events-source.wav", 3)));
            int starts = 0, dones = 0;
            var progress = new List<int>();
            converter.ConvertStart += (sender, e) => starts++;
            converter.ConvertProgress += (sender, e) => progress.Add(e.Number);
            converter.ConvertDone += (sender, e) => dones++;
            var context = new QueuedContext();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            // The worker posts its events to the context that is current when Convert is called,
            // so the context is set before the call and restored right after it.
            try { converter.Convert(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }

            // The start report is handled once the worker has gone on to post its progress
            Action handler = context.Posted.Take();
            // Waits until the worker has posted something after the start report, so the start
            // handler runs late.
            Assert.True(SpinWait.SpinUntil(() => context.Posted.Count > 0, 30000));
            // do-while runs the start handler first, then keeps running queued handlers until the
            // converter is Ready or nothing arrives for 30 s.
            do
                handler();
            while (converter.OperationState != OperationState.Ready && context.Posted.TryTake(out handler, 30000));

            Assert.Equal(1, starts);
            Assert.Equal(1, dones);
            // Three reports of 33, 66 and 100, then 100 again, arrive in order with their own
            // values even though every handler ran late.
            Assert.Equal(new[] { 33, 66, 100, 100 }, progress);
            // Lets the worker finish before the test ends.
            Audio.WaitReady(converter);
        }

        [Theory]
        [InlineData(Bits.bits8, "Pcm")]
        [InlineData(Bits.bits32, "IeeeFloat")]
        public void ConvertsToEachBitDepth(Bits bits, string encoding)
        {
            // The bit depth goes into the file name, so each case writes its own file.
            var converter = new AudioConvert { Format = Format.WAV, Bits = bits, DestinatioFile = Audio.TempFile(bits + ".wav") };
            converter.SourceFiles.Add(new SourceFile(Audio.Wav(bits + "-source.wav", 44100, 2, 1, (frame, channel) => 0.25f)));

            Assert.Null(Audio.Convert(converter));

            WaveFormat format;
            float[] samples = Audio.Samples(converter.DestinatioFile, out format);
            // (int)bits is compared with the depth, so the enum values are 8 and 32.
            Assert.Equal((int)bits, format.BitsPerSample);
            // 8 bit output stays Pcm, while 32 bit output is written as IeeeFloat.
            Assert.Equal(encoding, format.Encoding.ToString());
            // Rate 88200 over one second takes one second of interleaved stereo; 0.25 has to
            // survive both depths to within 0.01.
            Assert.Equal(0.25, Audio.Mean(samples, 88200, 0, 1), 2);
        }

        [Fact]
        public void MissingSourceRaisesConvertError()
        {
            var converter = new AudioConvert { Format = Format.WAV, DestinatioFile = Audio.TempFile("missing-result.wav") };
            converter.SourceFiles.Add(new SourceFile(Audio.TempFile("missing.wav")));

            // The error message names the missing file.
            Assert.Contains("missing.wav", Audio.Convert(converter));
        }

        /// <summary>
        /// A 300 s, 8 kHz mono source resampled to 48 kHz keeps the worker busy long enough to
        /// pause or cancel it. The method returns once the first progress has been reported.
        /// </summary>
        static AudioConvert StartLongConversion(string name)
        {
            var converter = new AudioConvert { Format = Format.WAV, Samplerate = Samplerate.fsamples48000, DestinatioFile = Audio.TempFile(name + ".wav") };
            converter.SourceFiles.Add(new SourceFile(Audio.Sine(name + "-source.wav", 300, 8000, 1)));
            converter.Convert();
            Assert.True(SpinWait.SpinUntil(() => converter.PercentArgs.Number > 0, 30000));
            return converter;
        }

        [Fact]
        public void PauseHoldsTheConversionAndResumeEndsIt()
        {
            var converter = StartLongConversion("paused");
            converter.Pause();
            Assert.True(SpinWait.SpinUntil(() => converter.OperationState == OperationState.Paused, 10000));
            // While paused the output does not grow, so its length stays the same over 300 ms.
            long length = new FileInfo(converter.DestinatioFile).Length;
            Thread.Sleep(300);
            Assert.Equal(length, new FileInfo(converter.DestinatioFile).Length);

            Assert.Null(Audio.Finish(converter, converter.Resume));
            WaveFormat format;
            // After Resume all 300 s are written; 96000 is 48000 Hz times two channels.
            Assert.InRange(Audio.Samples(converter.DestinatioFile, out format).Length / 96000.0, 299.9, 300.1);
        }

        [Fact]
        public void CancelEndsTheConversionEarly()
        {
            var converter = StartLongConversion("cancelled");
            // Cancel ends through ConvertAborted, which sets no error, and leaves a readable WAV
            // file.
            Assert.Null(Audio.Finish(converter, converter.Cancel));
            WaveFormat format;
            // Between 1 and 299 seconds: some audio was written, but not all of it.
            Assert.InRange(Audio.Samples(converter.DestinatioFile, out format).Length / 96000.0, 1, 299);
        }
    }
}
