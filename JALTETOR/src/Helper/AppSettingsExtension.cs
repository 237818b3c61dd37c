using System;
using Microsoft.Extensions.Configuration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Helper
{
    /// <summary>
    /// {helper:AppSettings DeveloperMode} gives the boolean setting of that name from the app's
    /// configuration; false when it is missing.
    /// </summary>
    [ContentProperty(nameof(Name))]
    public class AppSettingsExtension : IMarkupExtension<bool>
    {
        /// <summary>
        /// The app's configuration, set by the start once it has been built.
        /// </summary>
        public static IConfiguration Configuration { get; set; }

        public string Name { get; set; }

        public bool ProvideValue(IServiceProvider serviceProvider)
        {
            return bool.TryParse(Configuration?[Name], out var value) && value;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
