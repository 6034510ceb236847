using System;
using System.Collections.Generic;

namespace EvveTra.Studio.Core
{
    /// <summary>An equality comparer made of two functions.</summary>
    public class GenericComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;
        private readonly Func<T, int> _hashCode;

        /// <summary>
        /// The two functions must agree: values that equals calls equal need the same hashCode, or
        /// dictionaries and Distinct miss matches.
        /// </summary>
        public GenericComparer(Func<T, T, bool> equals, Func<T, int> hashCode)
        {
            _equals = equals;
            _hashCode = hashCode;
        }

        public bool Equals(T x, T y)
        {
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return _hashCode(obj);
        }
    }
}
