using System;

namespace Options.Core
{
    /// <summary>
    /// A source file to convert, cut by From and To.
    /// </summary>
    public class SourceFile
    {
        /// <summary>
        /// Path and filename of the source file.
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// Start of the part to convert.
        /// </summary>
        public TimeSpan From { get; set; }

        /// <summary>
        /// End of the part to convert; zero means to the end of the file.
        /// </summary>
        public TimeSpan To { get; set; }

        /// <summary>
        /// With both bounds zero, the part runs from the start of the file to its end.
        /// </summary>
        public SourceFile(string file) : this(file, TimeSpan.Zero, TimeSpan.Zero)
        {
        }

        /// <summary>
        /// Values are stored as given. Nothing checks that from lies before to, or that either is
        /// non-negative.
        /// </summary>
        public SourceFile(string file, TimeSpan from, TimeSpan to)
        {
            File = file;
            From = from;
            To = to;
        }
    }
}
