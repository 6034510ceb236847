/*
 * One-way converter that shows the ConstraintType of a NumericTypeViewModel; converting back is
 * not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Controls.ValueConverters
{
    public class ConstraintTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other value, null included, makes the as-cast yield null, so the next line
            // throws.
            var property = value as NumericTypeViewModel;

            return property.ConstraintType;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
