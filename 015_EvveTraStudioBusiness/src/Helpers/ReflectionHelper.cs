/*
 * Instantiates the one type named typeName in T's assembly; Single throws if none or several
 * match.
 */
using System;
using System.Linq;

namespace EvveTra.Studio.Business.Helpers
{
    public static class ReflectionHelper
    {
        public static T CreateInstance<T>(string typeName)
        {
            var type = typeof(T).Assembly.GetTypes().Single(x => x.Name == typeName);
            return (T)Activator.CreateInstance(type);
        }
    }
}
