/*
 * Negates a bound boolean in both binding directions, so ConvertBack undoes Convert and a view can
 * show or edit the opposite of a flag.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JALTETOR.Controls.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
          => InverseBool(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) 
            => InverseBool(value);


        /// <summary>
        /// Non-bool input, null included, throws ArgumentException instead of falling back to a
        /// default.
        /// </summary>
        private bool InverseBool(object value)
        {
            if (value is bool)
                return !(bool)value;
            else
                throw new ArgumentException("Value is not a valid boolean", nameof(value));
        }
    }
}
