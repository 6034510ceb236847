namespace EvveTra.Studio.Services
{
    /// <summary>
    /// How opening a cloud project settles a local copy that differs from the cloud one.
    /// </summary>
    public enum ConcurrencyResolution
    {
        None,
        DiscardRemoteChanges,
        DiscardLocalChanges
    }
}
