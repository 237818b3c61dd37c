/*
 * Turns a bound string into true when it has at least one character; ConvertBack returns its input
 * unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JALTETOR.Controls.Converters
{
    class IsTextInsertedInEntryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var entry = (Entry)parameter;
            // On WPF, an Entry parameter whose Text is empty makes the result true whatever the
            // bound value is.
            if (Device.RuntimePlatform == Device.WPF && entry.Text == "")
            {
                return true;
            }
            return value is string text && text.Length > 0;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
