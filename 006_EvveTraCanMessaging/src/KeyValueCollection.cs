/*
 * List-backed IKeyValueCollection: entries keep insertion order, and duplicate keys are kept
 * rather than merged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Can.Messaging
{
    public class KeyValueCollection : IKeyValueCollection
    {
        private readonly List<PropertyData> _values = new List<PropertyData>();
        
        public void Add(string key, string value)
        {
            _values.Add(new PropertyData(key, value));
        }

        public void Add(IEnumerable<PropertyData> collection)
        {
            // A null collection makes AddRange throw ArgumentNullException.
            _values.AddRange(collection);
        }

        /// <summary>
        /// Both enumerators walk the same list, so adding entries while enumerating throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _values.AsEnumerable().GetEnumerator();
        }

        IEnumerator<PropertyData> IEnumerable<PropertyData>.GetEnumerator()
        {
            return _values.AsEnumerable().GetEnumerator();
        }
    }
}
