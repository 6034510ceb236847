namespace EvveTra.Studio.Core.EventAggregator
{
    /// <summary>The names are also the keys of their texts in the Studio's status bar resources.</summary>
    public enum Severity
    {
        Info,
        Warning,
        Error,
        Critical
    }
}
