using System;
using System.Globalization;
using Xamarin.Forms;

namespace JALTETOR.Converters
{
    /// <summary>
    /// Turns an image file name into an image source: the parameter when it names a file,
    /// otherwise the bound value. No name gives no image.
    /// </summary>
    public class ImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fileName = parameter as string ?? value as string;
            return string.IsNullOrEmpty(fileName) ? null : ImageSource.FromFile(fileName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
