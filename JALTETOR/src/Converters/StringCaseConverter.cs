using System;
using System.Globalization;
using Xamarin.Forms;

namespace JALTETOR.Converters
{
    /// <summary>
    /// Parameter "u" gives the text in upper case; anything else leaves it.
    /// </summary>
    public class StringCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => ToCase(value as string, parameter);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();

        internal static string ToCase(string text, object parameter)
            => parameter as string == "u" ? text?.ToUpper() : text;
    }
}
