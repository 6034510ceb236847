namespace EvveTra.Studio.Model
{
    /// <summary>
    /// Kind of component: node, channel or whole unit.
    /// </summary>
    public enum ComponentType
    {
        NodeComponent,
        ChannelComponent,
        UnitComponent,
        // Kinds that the Studio's component editor and property ids tell apart.
        Product,
        MasterUnit,
        PMBus
    }
}
