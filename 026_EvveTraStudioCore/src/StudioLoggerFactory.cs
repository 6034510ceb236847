using EvveTra.Infrastructure.Logging;
using Microsoft.Extensions.Logging;

namespace EvveTra.Studio.Core
{
    /// <summary>
    /// The Studio's name for DefaultLoggerFactory: its loggers come from the factory that the
    /// program hands DefaultLoggerFactory at start.
    /// </summary>
    public static class StudioLoggerFactory
    {
        public static ILogger CreateLogger<T>()
        {
            return DefaultLoggerFactory.CreateLogger<T>();
        }
    }
}
