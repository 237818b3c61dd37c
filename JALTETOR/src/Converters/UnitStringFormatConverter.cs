using System;
using System.Globalization;
using Xamarin.Forms;

namespace JALTETOR.Converters
{
    /// <summary>
    /// Shows a unit after a name, e.g. "mm" as " [mm]"; no unit gives an empty text.
    /// </summary>
    public class UnitStringFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => string.IsNullOrWhiteSpace(value as string) ? string.Empty : $" [{value}]";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
