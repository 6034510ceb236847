namespace EvveTra.Studio.ViewModels.Print
{
    /// <summary>The attachments that can be printed after the schemas.</summary>
    public enum TypeOfSchemaAttachment
    {
        GeneralProjectInformation,
        UnitAndChannelSettings,
        ComponentSettings
    }
}
