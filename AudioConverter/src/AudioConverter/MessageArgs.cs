using System;

namespace AudioConverter.Lib
{
    /// <summary>
    /// Event data of a conversion error.
    /// </summary>
    public class MessageArgs : EventArgs
    {
        /// <summary>
        /// Message of the error.
        /// </summary>
        public string String { get; set; }

        /// <summary>
        /// HResult of the error.
        /// </summary>
        public int Number { get; set; }
    }
}
