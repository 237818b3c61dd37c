using System;
using System.Globalization;
using JALTETOR.Model.Models;
using Xamarin.Forms;

namespace JALTETOR.Converters
{
    /// <summary>
    /// Gives the status image of a device, e.g. "status_warning.png" for DeviceStatus.Warning.
    /// </summary>
    public class DeviceStatusToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is DeviceStatus status ? ImageSource.FromFile($"status_{status.ToString().ToLower()}.png") : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
