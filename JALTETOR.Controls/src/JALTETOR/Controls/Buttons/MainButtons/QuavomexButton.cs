/*
 * A Button subclass adding a bindable StyleKey string whose setter ignores assignments equal to
 * the current value.
 */
using System;

using Xamarin.Forms;


namespace JALTETOR.Controls.Buttons.MainButtons
{

    public class QuavomexButton : Button
    {
        public static readonly BindableProperty StyleKeyProperty = BindableProperty.Create(
            nameof(StyleKey),
            typeof(string),
            typeof(QuavomexButton)
        );

        public string StyleKey
        {
            get => (string)GetValue(StyleKeyProperty);
            set
            {
                // Ordinal comparison is case-sensitive: changing "Primary" to "primary" still
                // calls SetValue.
                if (string.Equals(StyleKey, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(StyleKeyProperty, value);
                OnPropertyChanged();
            }
        }

    }

}
