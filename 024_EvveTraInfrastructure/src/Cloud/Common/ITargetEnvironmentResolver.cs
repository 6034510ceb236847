namespace EvveTra.Infrastructure.Cloud.Common
{
    /// <summary>
    /// Gives the TargetEnvironment in effect. Implementations decide how it is found.
    /// </summary>
    public interface ITargetEnvironmentResolver
    {
        TargetEnvironment TargetEnvironment { get; }
    }
}
