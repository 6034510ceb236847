/*
 * Compares a boolean binding value with a boolean given as parameter text, in both directions. A
 * null value converts to false.
 */
using System;
using System.Windows.Data;

namespace EvveTra.Studio.Controls.ValueConverters
{
    public class SignalSelectionMethodConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // bool.Parse accepts only true or false text, in any case, and throws otherwise.
            bool match = bool.Parse(parameter.ToString());
            if (value == null)
            {
                return false;
            }

            return (bool) value == match;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool match = bool.Parse(parameter.ToString());
            return (bool)value == match;
        }
    }
}
