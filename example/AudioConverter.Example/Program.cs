/*
 * Converts one audio file from the command line and reports on it along the way. Main opens the
 * source, prints its properties and tags, then sets the format and destination and queues the
 * source before starting the conversion. It blocks on a single event that either the done or the
 * error handler signals. After a successful run it waits for the converter to return to Ready,
 * then writes tags into the destination for formats other than WAV and ACM.
 */
using AudioConverter.Lib;
using Options.Core;
using System;
using System.IO;
using System.Threading;

namespace AudioConverter.Example
{
    /// <summary>
    /// Opens a source file, prints its properties and converts it: source destination format.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("Usage: AudioConverter.Example <source> <destination> <AAC|ACM|APE|MP2|MP3|OGG|WAV|WMA>");
                // Exit codes are 2 for wrong usage, 1 when opening or converting fails, and 0 on
                // success.
                return 2;
            }

            var converter = new AudioConvert();
            var finished = new ManualResetEvent(false);
            // The error handler sets this before it signals the event, and it is read only after
            // WaitOne returns, so the failure is seen.
            bool failed = false;
            converter.ConvertProgress += (sender, e) => Console.WriteLine("Progress: " + e.Number + "%");
            converter.ConvertDone += (sender, e) => { Console.WriteLine("Done"); finished.Set(); };
            converter.ConvertError += (sender, e) => { Console.WriteLine("Error: " + e.String); failed = true; finished.Set(); };

            if (!converter.Open(args[0]))
                return 1;
            Console.WriteLine("Length: " + converter.FileProperties.Length);
            Console.WriteLine("Samplerate: " + converter.FileProperties.WaveFormat.SampleRate);
            Console.WriteLine("Bits: " + converter.FileProperties.WaveFormat.BitsPerSample);
            Console.WriteLine("Channels: " + converter.FileProperties.WaveFormat.Channels);
            Console.WriteLine("Title: " + converter.TagTitle);
            Console.WriteLine("Artists: " + string.Join(", ", converter.TagArtists));

            converter.Format = converter.GetEnumValue<Format>(args[2]);
            converter.DestinatioFile = args[1];
            converter.SourceFiles.Add(new SourceFile(args[0]));
            converter.Convert();
            finished.WaitOne();
            if (failed)
                return 1;

            // The worker ends once it sees the state Ready, which it polls every 50 ms
            while (converter.OperationState != OperationState.Ready)
                Thread.Sleep(50);
            // Waiting longer than one 50 ms poll lets the worker see Ready before the tags are
            // written to the destination.
            Thread.Sleep(100);

            if (converter.Format != Format.WAV && converter.Format != Format.ACM)
            {
                // An empty or null title falls back to the source's name without extension, so
                // "song.flac" gives "song".
                if (string.IsNullOrEmpty(converter.TagTitle))
                    converter.TagTitle = Path.GetFileNameWithoutExtension(args[0]);
                converter.SetID3Tags(args[1]);
                Console.WriteLine("Title tag written: " + converter.TagTitle);
            }
            return 0;
        }
    }
}
