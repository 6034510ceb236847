using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace EvveTra.Infrastructure.Http.Proxy
{
    /// <summary>
    /// The parameters of a query string, in the order added; a key may occur more than once.
    /// </summary>
    public class QueryParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _parameters = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value)
        {
            _parameters.Add(new KeyValuePair<string, object>(key, value));
        }

        /// <summary>
        /// Adds the value of a variable under the variable's own name: <c>Add(() => email)</c>
        /// adds email={value}.
        /// </summary>
        public void Add<T>(Expression<Func<T>> member)
        {
            var body = member.Body is UnaryExpression unary ? unary.Operand : member.Body;
            var name = ((MemberExpression)body).Member.Name;

            Add(name, member.Compile()());
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// key=value pairs joined by &amp;, escaped; bools as true/false, other values in the
        /// invariant culture.
        /// </summary>
        public override string ToString()
        {
            return string.Join("&", _parameters.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(Format(p.Value))}"));
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case bool b:
                    return b ? "true" : "false";
                case DateTime d:
                    return d.ToString("o", CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
