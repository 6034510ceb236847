/*
 * How often an animation repeats: once, several times, until status changes.
 */
namespace EvveTra.Studio.Model
{
    public enum SignalAnimationRepetitionType
    {
        OneTime,
        MultipleTimes,
        UntilStatusChange
    }
}
