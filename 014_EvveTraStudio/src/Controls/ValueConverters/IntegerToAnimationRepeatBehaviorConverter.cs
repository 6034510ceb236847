/*
 * Turns an integer binding value into an animation repeat behavior: 0 means repeat forever, and
 * any other value is used as the iteration count. As a markup extension it can be used inline in
 * XAML.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace EvveTra.Studio.Controls.ValueConverters
{
    public class IntegerToAnimationRepeatBehaviorConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new IntegerToAnimationRepeatBehaviorConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var repeats = (int) value;

            if (repeats == 0)
                return RepeatBehavior.Forever;

            return new RepeatBehavior(repeats);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion works in one direction only.
            throw new NotSupportedException();
        }
    }
}
