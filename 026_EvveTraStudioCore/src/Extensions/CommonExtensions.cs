using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EvveTra.Studio.Core.Extensions
{
    public static class CommonExtensions
    {
        /// <summary>
        /// Being an extension method, this can be called on a null reference; it does nothing then.
        /// </summary>
        public static void DisposeIfNotNull(this IDisposable disposable)
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            // Any() starts the enumeration, so a lazy or one-shot sequence has its first element
            // consumed.
            return source == null || !source.Any();
        }

        /// <summary>The text of the value's [Description], else its name.</summary>
        public static string GetDescription(this Enum value)
        {
            // A value that is no single defined member (combined flags, an undefined number) has
            // no field, so its ToString text is returned.
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
