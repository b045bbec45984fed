/*
 * Callback shapes: progress passes a percentage and a ref cancel flag the handler can set.
 */
namespace Options.Core
{
    public delegate void ProgressChangeDelegate(double Persentage, ref bool Cancel);
    public delegate void Completedelegate();
}
