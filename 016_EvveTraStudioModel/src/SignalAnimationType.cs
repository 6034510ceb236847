/*
 * Kinds of signal animation; pulse is the only value defined.
 */
namespace EvveTra.Studio.Model
{
    public enum SignalAnimationType
    {
        Pulse
    }
}
