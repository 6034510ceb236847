namespace EvveTra.Studio.Features.SendConfiguration
{
    /// <summary>
    /// The names are those of the status icons (information.png, warning.png, error.png).
    /// </summary>
    public enum MatchWarningLevel
    {
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// Where a unit in the matching comes from: found on the bus, or placed in the project.
    /// </summary>
    public enum UnitSourceType
    {
        System,
        Project
    }
}
