/*
 * Two values telling whether a signal is an input or output.
 */
namespace EvveTra.Studio.Model
{
    public enum SignalType
    {
        Input,
        Output
    }
}
