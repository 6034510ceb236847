/*
 * Three values naming whether a channel is input, output or both.
 */
namespace EvveTra.Studio.Model
{
    public enum ChannelDirection
    {
        Input,
        Output,
        Both
    }
}
