namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// Where one step of an action on a unit stands; the names are the keys of ActionStepRes.
    /// </summary>
    public enum ActionStepStatus
    {
        Queued,
        InProgress,
        Completed,
        Failed
    }

    public enum ActionStepStatusImageType
    {
        Static,
        Animated
    }
}
