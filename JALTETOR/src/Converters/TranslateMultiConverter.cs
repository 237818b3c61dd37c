using System;
using System.Globalization;
using JALTETOR.Helper;
using Xamarin.Forms;

namespace JALTETOR.Converters
{
    /// <summary>
    /// values[0] is the key, the other values only trigger a new translation (e.g. the
    /// LocalizationTrigger of TranslateManager). Parameter "u" gives the text in upper case.
    /// </summary>
    public class TranslateMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var text = TranslateManager.Instance[values?.Length > 0 ? values[0] as string : null];
            return StringCaseConverter.ToCase(text, parameter);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
