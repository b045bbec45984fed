/*
 * Four converter states; Waiting is zero, so it is the default value.
 */
namespace AudioConverterClient.Utility
{
    public enum ConverterState
    {
        Waiting = 0,
        Start,
        Converting,
        Completed
    }
}
