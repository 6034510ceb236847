/*
 * Turns a color string into a brush through WPF's BrushConverter, returning black when the string
 * is null or empty.
 */
using System.Windows.Media;

namespace EvveTra.Studio.HelpClasses
{
    public static class ColorHelper
    {
        public static Brush GetColor(string colorString)
        {
            if (string.IsNullOrEmpty(colorString))
                return Brushes.Black;
            return new BrushConverter().ConvertFromString(colorString) as SolidColorBrush;
        }
    }
}
