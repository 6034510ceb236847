using System;
using System.Globalization;
using System.Windows.Data;

namespace EvveTra.Wpf.Controls.ValueConverters
{
    /// <summary>
    /// Shows a uint as "0x" and upper-case hex digits; back, it takes the digits with or without
    /// the prefix and throws on anything else.
    /// </summary>
    public class HexadecimalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : "0x" + System.Convert.ToUInt32(value, CultureInfo.InvariantCulture).ToString("X", CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = ((string)value).Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                text = text.Substring(2);

            return uint.Parse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }
    }
}
