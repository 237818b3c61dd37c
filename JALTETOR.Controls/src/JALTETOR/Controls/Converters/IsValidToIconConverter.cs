/*
 * Maps a nullable validation flag to an icon: true gives Icons.Check, false gives Icons.XCircle,
 * and null gives no icon; ConvertBack passes values through.
 */
using JALTETOR.Resources;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JALTETOR.Controls.Converters
{
    public class IsValidToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast accepts a bool or null; any other value type throws InvalidCastException
            // here.
            var isValid = (bool?)value;
            if (isValid == null)
            {
                return null;
            }
            else
            {
                switch (isValid)
                {
                    case true: return Icons.Check;
                    case false: return Icons.XCircle;
                    default: return null;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
