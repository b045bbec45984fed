using AudioConverter;
using AudioConverter.Lib;
using NAudio.Wave;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace AudioConverter.Tests
{
    /// <summary>
    /// Makes the input files, runs conversions to their end and reads the results.
    /// </summary>
    static class Audio
    {
        /// <summary>
        /// Each run gets its own folder under the temp path, named by a new GUID, so runs never
        /// share files. It is created once, the first time the class is used.
        /// </summary>
        static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "AudioConverter.Tests", Guid.NewGuid().ToString("N"))).FullName;

        public static string TempFile(string name)
        {
            return Path.Combine(Dir, name);
        }

        /// <summary>
        /// Writes a 16 bit WAV file whose samples the function gives by frame and channel.
        /// </summary>
        public static string Wav(string name, int rate, int channels, double seconds, Func<int, int, float> sample)
        {
            string file = TempFile(name);
            // The frame count is truncated before multiplying by channels. For example, 44100 Hz,
            // 2 channels and 1.5 s give 66150 frames, which is 132300 samples.
            var samples = new float[(int)(rate * seconds) * channels];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = sample(i / channels, i % channels);
            using (var writer = new WaveFileWriter(file, new WaveFormat(rate, 16, channels)))
                writer.WriteSamples(samples, 0, samples.Length);
            return file;
        }

        public static string Sine(string name, double seconds, int rate = 44100, int channels = 2)
        {
            // A 440 Hz tone at half scale, the same on every channel.
            return Wav(name, rate, channels, seconds, (frame, channel) => 0.5f * (float)Math.Sin(2 * Math.PI * 440 * frame / rate));
        }

        /// <summary>
        /// Reads the samples of a WAV file, interleaved.
        /// </summary>
        public static float[] Samples(string file, out WaveFormat format)
        {
            using (var reader = new WaveFileReader(file))
            {
                format = reader.WaveFormat;
                // SampleCount counts frames, so it is multiplied by the channels. Read may return
                // fewer samples, so only the read part is kept.
                var samples = new float[reader.SampleCount * format.Channels];
                int read = reader.ToSampleProvider().Read(samples, 0, samples.Length);
                return samples.Take(read).ToArray();
            }
        }

        /// <summary>
        /// Mean of the samples between two times, of a mono file.
        /// </summary>
        public static double Mean(float[] samples, int rate, double from, double to)
        {
            // from and to are in seconds. For example, 0.2 to 1.8 at 48000 skips 9600 samples and
            // averages 76800. An empty range makes Average throw.
            return samples.Skip((int)(from * rate)).Take((int)((to - from) * rate)).Average();
        }

        /// <summary>
        /// Converts the source files and waits for Done or Error; returns the error message, or null.
        /// </summary>
        public static string Convert(AudioConvert converter)
        {
            return Finish(converter, converter.Convert);
        }

        /// <summary>
        /// Calls the action (Convert, Resume or Cancel) and waits for Done, Aborted or Error; returns the error message, or null.
        /// </summary>
        public static string Finish(AudioConvert converter, Action action)
        {
            var finished = new ManualResetEventSlim();
            string error = null;
            // The handlers are added before the action runs, so an end that is raised at once is
            // not missed.
            converter.ConvertDone += (sender, e) => finished.Set();
            converter.ConvertAborted += () => finished.Set();
            // A null message becomes "", so null is returned only when no error was raised.
            converter.ConvertError += (sender, e) => { error = e.String ?? ""; finished.Set(); };
            action();
            Assert.True(finished.Wait(TimeSpan.FromMinutes(2)), "the conversion did not end");
            WaitReady(converter);
            return error;
        }

        /// <summary>
        /// Waits until the worker has seen the state Ready and ended (it polls every 50 ms).
        /// </summary>
        public static void WaitReady(AudioConvert converter)
        {
            Assert.True(SpinWait.SpinUntil(() => converter.OperationState == OperationState.Ready, 10000));
            // 150 ms is three of the worker's 50 ms polls, so it has time to leave after seeing
            // Ready.
            Thread.Sleep(150);
        }

        /// <summary>
        /// Runs ffmpeg or ffprobe and returns what it printed.
        /// </summary>
        public static string Run(string program, string arguments)
        {
            var info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            {
                // Output is read before WaitForExit, so a full pipe can't block the child while
                // the test waits for it.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        /// <summary>
        /// A stream property of the audio file, read by ffprobe.
        /// </summary>
        public static string Probe(string file, string entry)
        {
            // nw=1:nk=1 prints only the value, without section or key. Trim drops the trailing
            // newline, and the quotes keep paths with spaces whole.
            return Run("ffprobe", "-v error -select_streams a:0 -show_entries stream=" + entry + " -of default=nw=1:nk=1 \"" + file + "\"").Trim();
        }

        /// <summary>
        /// An MP3 file encoded by ffmpeg.
        /// </summary>
        public static string Mp3(string name, double seconds)
        {
            string file = TempFile(name);
            Run("ffmpeg", "-v error -y -i \"" + Sine(name + ".wav", seconds) + "\" -c:a libmp3lame -b:a 128k \"" + file + "\"");
            return file;
        }
    }
}
