namespace EvveTra.Studio.Model
{
    /// <summary>
    /// Kind of component: node, channel or whole unit.
    /// </summary>
    public enum ComponentType
    {
        NodeComponent,
        ChannelComponent,
        UnitComponent
    }
}
