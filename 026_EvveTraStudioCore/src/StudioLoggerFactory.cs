using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace EvveTra.Studio.Core
{
    /// <summary>
    /// Gives the Studio's classes their logger. The program hands it its logger factory at start;
    /// until then the loggers write nowhere.
    /// </summary>
    public static class StudioLoggerFactory
    {
        public static ILoggerFactory Factory { get; set; } = NullLoggerFactory.Instance;

        public static ILogger CreateLogger<T>()
        {
            return Factory.CreateLogger<T>();
        }
    }
}
