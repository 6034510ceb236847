using System;

namespace EvveTra.Infrastructure.Abstractions
{
    /// <summary>
    /// The clock that timeouts are measured against. It reads the system clock unless another
    /// source is set.
    /// </summary>
    public static class SystemTime
    {
        private static Func<DateTime> _utcNow = () => DateTime.UtcNow;

        public static DateTime UtcNow => _utcNow();

        public static DateTime Now => _utcNow().ToLocalTime();

        /// <summary>Sets the source of the UTC time; null goes back to the system clock.</summary>
        public static void SetUtcNow(Func<DateTime> utcNow)
        {
            _utcNow = utcNow ?? (() => DateTime.UtcNow);
        }
    }
}
