/*
 * Ordered key and value pairs used to show a parameter group's decoded fields as text.
 */
using System.Collections.Generic;

namespace EvveTra.Can.Messaging
{
    public interface IKeyValueCollection : IEnumerable<PropertyData>
    {
        void Add(string key, string value);
        void Add(IEnumerable<PropertyData> collection);
    }
}
