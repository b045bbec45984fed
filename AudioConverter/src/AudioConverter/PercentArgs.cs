using System;

namespace AudioConverter.Lib
{
    /// <summary>
    /// Event data of the conversion progress.
    /// </summary>
    public class PercentArgs : EventArgs
    {
        /// <summary>
        /// Progress of the conversion in percent.
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Index of the source file that is converted.
        /// </summary>
        public int Track { get; set; }

        /// <summary>
        /// A copy of the progress as it is now, for a report that is handled later.
        /// </summary>
        public PercentArgs Copy()
        {
            // A shallow copy is enough because both fields are ints, so later changes to this
            // instance never reach the copy.
            return (PercentArgs)MemberwiseClone();
        }
    }
}
