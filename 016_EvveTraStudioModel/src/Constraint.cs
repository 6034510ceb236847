/*
 * Names a constraint kind: none, an interval, or a set.
 */
namespace EvveTra.Studio.Model
{
    public enum Constraint
    {
        None,
        Interval,
        Set
    }
}
