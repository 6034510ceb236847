using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace EvveTra.Infrastructure.Logging
{
    /// <summary>
    /// Gives library code its logger. The program hands it its logger factory at start; until
    /// then the loggers write nowhere.
    /// </summary>
    public static class DefaultLoggerFactory
    {
        public static ILoggerFactory Factory { get; set; } = NullLoggerFactory.Instance;

        public static ILogger CreateLogger<T>()
        {
            return Factory.CreateLogger<T>();
        }
    }
}
