using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace EvveTra.Studio.Controls.ValueConverters
{
    public class BitmapToImageSourceConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-Bitmap value throws, so the binding source must always supply a Bitmap.
            if (!(value is Bitmap bitmap))
                throw new ApplicationException($"value was not of type Bitmap. Actual type: {value.GetType().Name}");

            // An empty source rectangle means the whole bitmap is copied.
            return Imaging.CreateBitmapSourceFromHBitmap(bitmap.GetHbitmap(), IntPtr.Zero, new Int32Rect(0, 0, 0, 0), BitmapSizeOptions.FromEmptyOptions());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; binding back throws.
            throw new NotImplementedException();
        }
    }
}
