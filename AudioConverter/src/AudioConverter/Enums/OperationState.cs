/*
 * Run states numbered from 1; each Description repeats the member name.
 */
using System.ComponentModel;

namespace AudioConverter
{
    public enum OperationState
    {
        [Description("Ready")]
        Ready=1,
        [Description("Running")]
        Running=2,
        [Description("Paused")]
        Paused=3,
    }
}
