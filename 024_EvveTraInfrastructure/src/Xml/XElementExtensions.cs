using System;
using System.Globalization;
using System.Xml.Linq;
using Semver;

namespace EvveTra.Infrastructure.Xml
{
    public static class XElementExtensions
    {
        /// <summary>The attribute converted to T; default(T) when it is missing or empty.</summary>
        public static T GetAttributeValue<T>(this XElement element, string name)
        {
            // An attribute that is present but empty also gives default(T), as in the overload
            // below.
            return GetAttributeValue(element, name, default(T));
        }

        /// <summary>The attribute converted to T; defaultValue when it is missing or empty.</summary>
        public static T GetAttributeValue<T>(this XElement element, string name, T defaultValue)
        {
            var text = element.Attribute(name)?.Value;
            // An empty attribute counts as missing, so attr="" gives defaultValue rather than a
            // conversion error.
            return string.IsNullOrEmpty(text) ? defaultValue : Convert<T>(text, element, name);
        }

        /// <summary>
        /// The attribute converted to T. An optional attribute that is missing or empty gives
        /// default(T); a missing one that is not optional throws.
        /// </summary>
        public static T GetAttributeValue<T>(this XElement element, string name, bool optional)
        {
            var text = element.Attribute(name)?.Value;
            if (string.IsNullOrEmpty(text))
            {
                // Only an absent attribute throws; one that is present but empty gives default(T)
                // even when it is not optional.
                if (!optional && text == null)
                {
                    throw new FormatException($"The element <{element.Name}> has no attribute \"{name}\".");
                }
                return default(T);
            }
            return Convert<T>(text, element, name);
        }

        private static T Convert<T>(string text, XElement element, string name)
        {
            // Nullable types are unwrapped, so int? reads "5" as 5, just as int does.
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                // string, enums and DateTime also implement IConvertible, so these checks must
                // stay ahead of the general ChangeType case.
                if (type == typeof(string)) return (T)(object)text;
                // Enum.Parse is case-sensitive here. It also accepts numeric text and
                // comma-separated names of flags.
                if (type.IsEnum) return (T)Enum.Parse(type, text);
                if (type == typeof(Guid)) return (T)(object)Guid.Parse(text);
                if (type == typeof(Version)) return (T)(object)Version.Parse(text);
                if (type == typeof(SemVersion)) return (T)(object)SemVersion.Parse(text, SemVersionStyles.Any);
                // RoundtripKind keeps the zone: a trailing Z gives Kind Utc, an offset gives
                // Local, and no zone gives Unspecified.
                if (type == typeof(DateTime)) return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                // The invariant culture makes "1.5" read as 1.5 on every machine, whatever its
                // number format.
                if (typeof(IConvertible).IsAssignableFrom(type)) return (T)System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
            {
                // Parse failures are rethrown as one FormatException that names the element, the
                // attribute and its text. The original error is kept as InnerException.
                throw new FormatException($"The attribute \"{name}\" of <{element.Name}> holds \"{text}\", which is not a {type.Name}.", e);
            }
            // Types outside the list above end here, outside the try, so this exception is never
            // rewrapped.
            throw new NotSupportedException($"Attributes of type {type.Name} cannot be read.");
        }
    }
}
