using System;

namespace EvveTra.Infrastructure.Exceptions
{
    public static class ThrowExtensions
    {
        /// <summary>Returns the value, or throws when it is null.</summary>
        public static T ThrowIfNull<T>(this T value, string message = null) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(null, message ?? $"A value of type {typeof(T).Name} is missing.");
            }
            return value;
        }

        /// <summary>Returns the nullable, or throws when it has no value.</summary>
        public static T? ThrowIfHasNoValue<T>(this T? value, string message = null) where T : struct
        {
            if (!value.HasValue)
            {
                throw new InvalidOperationException(message ?? $"A value of type {typeof(T).Name} is missing.");
            }
            return value;
        }
    }
}
