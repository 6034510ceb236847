namespace EvveTra.Studio.Services
{
    /// <summary>
    /// The outcome reported after a node sync.
    /// </summary>
    public enum NodeChangedAction
    {
        Synced,
        SyncFailed
    }
}
