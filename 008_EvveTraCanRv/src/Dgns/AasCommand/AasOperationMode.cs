namespace EvveTra.Can.Rv.Dgns.AasCommand
{
    /// <summary>
    /// Off is 0 and On is 1.
    /// </summary>
    public enum AasOperationMode : byte
    {
        Off,
        On
    }
}
