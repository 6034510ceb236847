namespace EvveTra.Can.Rv.Dgns.AasCommand
{
    /// <summary>
    /// Members count up from 0, so Error is 14 and NA is 15, which fits in four bits.
    /// </summary>
    public enum AasMode : byte
    {
        Normal,
        Fly,
        Reset,
        Unknown_3,
        Unknown_4,
        Unknown_5,
        Unknown_6,
        Unknown_7,
        Unknown_8,
        Unknown_9,
        Unknown_10,
        Unknown_11,
        Unknown_12,
        Unknown_13,
        Error,
        NA
    }
}
