namespace EvveTra.Infrastructure.Cloud.Common
{
    /// <summary>The program's cloud settings: its own environment, the environment of the services it calls, and its client.</summary>
    public class Settings
    {
        public TargetEnvironment TargetEnvironment { get; set; }

        public TargetEnvironment ExternalTargetEnvironment { get; set; }

        public string System { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }
    }
}
