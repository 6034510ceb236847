/*
 * Extension that reads IDataObject data keyed by typeof(T). It returns false with default(T) when
 * that format is absent.
 */
using System.Windows;

namespace EvveTra.Studio.HelpClasses
{
    public static class DataObjectHelper
    {
        public static bool TryGetData<T>(this IDataObject dataObject, out T item)
        {
            item = default(T);
            if (!dataObject.GetDataPresent(typeof(T)))
                return false;
            item = (T)dataObject.GetData(typeof(T));
            return true;
        }
    }
}
