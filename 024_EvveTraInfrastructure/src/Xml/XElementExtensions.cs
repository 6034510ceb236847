using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Semver;

namespace EvveTra.Infrastructure.Xml
{
    public static class XElementExtensions
    {
        /// <summary>The attribute converted to T; default(T) when it is missing or empty.</summary>
        public static T GetAttributeValue<T>(this XElement element, string name)
        {
            return GetAttributeValue(element, name, default(T));
        }

        /// <summary>The attribute converted to T; defaultValue when it is missing or empty.</summary>
        public static T GetAttributeValue<T>(this XElement element, string name, T defaultValue)
        {
            var text = element.Attribute(name)?.Value;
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
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (type == typeof(string)) return (T)(object)text;
                if (type.IsEnum) return (T)Enum.Parse(type, text);
                if (type == typeof(Guid)) return (T)(object)Guid.Parse(text);
                if (type == typeof(Version)) return (T)(object)Version.Parse(text);
                if (type == typeof(SemVersion)) return (T)(object)SemVersion.Parse(text, SemVersionStyles.Any);
                if (type == typeof(DateTime)) return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                if (typeof(IConvertible).IsAssignableFrom(type)) return (T)System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                var converter = TypeDescriptor.GetConverter(type);
                if (converter.CanConvertFrom(typeof(string)))
                {
                    return (T)converter.ConvertFromInvariantString(text);
                }
                // Types with a static Parse(string, ...) whose other parameters are optional.
                var parse = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Where(m => m.Name == "Parse" && m.ReturnType == type)
                    .Select(m => new { m, p = m.GetParameters() })
                    .Where(x => x.p.Length > 0 && x.p[0].ParameterType == typeof(string) && x.p.Skip(1).All(p => p.IsOptional))
                    .OrderBy(x => x.p.Length)
                    .FirstOrDefault();
                if (parse != null)
                {
                    var args = new object[parse.p.Length];
                    args[0] = text;
                    for (var i = 1; i < args.Length; i++) args[i] = Type.Missing;
                    return (T)parse.m.Invoke(null, args);
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException || e is TargetInvocationException)
            {
                throw new FormatException($"The attribute \"{name}\" of <{element.Name}> holds \"{text}\", which is not a {type.Name}.", e);
            }
            throw new NotSupportedException($"Attributes of type {type.Name} cannot be read.");
        }
    }
}
