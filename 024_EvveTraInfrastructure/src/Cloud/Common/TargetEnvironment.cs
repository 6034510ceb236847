namespace EvveTra.Infrastructure.Cloud.Common
{
    /// <summary>
    /// The cloud environment that the clients talk to, or the mode that the Studio runs in.
    /// The names are the configuration vocabulary (key "TargetEnvironment", parsed case-sensitively).
    /// </summary>
    public enum TargetEnvironment
    {
        Local,
        Localhost,
        Development,
        Dev,
        Test,
        Staging,
        PreProduction,
        Production,
        Live,
        Flashing,
        CommandLine
    }
}
