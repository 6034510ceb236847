/*
 * Converts a List<byte> to comma-separated text and back, and can be written directly in XAML
 * because it is also a markup extension.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace EvveTra.Studio.Controls.ValueConverters
{
    public class ByteListToStringConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Each XAML use gets its own new converter instance.
            return new ByteListToStringConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bytes = (List<byte>)value;

            // Example: [1, 20, 255] becomes "1, 20, 255", and an empty list becomes an empty
            // string.
            return string.Join(", ", bytes.Select(b => b.ToString()).ToArray());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var lIntString = (string)value;

            // Only an exact ", " separates values, so "1,2" stays one entry and byte.Parse throws,
            // as it does for values above 255; an empty string gives an empty list.
            return lIntString.Split(new string[] { ", " }, System.StringSplitOptions.RemoveEmptyEntries).Select(bs=> byte.Parse(bs)).ToList();
        }
    }
}
