/*
 * Menu entry view whose XAML content is built by InitializeComponent, exposing an icon string and
 * an active flag as bindable properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.MainNavigation.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MenuItemView : ContentView
    {

        /// <summary>
        /// Defaults to an empty string and binds two-way unless a binding states its own mode.
        /// </summary>
        public static BindableProperty IconProperty =
                BindableProperty.Create("Icon", typeof(string), typeof(MenuItemView), string.Empty, BindingMode.TwoWay);

        public static BindableProperty IsActiveProperty =
                BindableProperty.Create("IsActive", typeof(bool), typeof(MenuItemView), false, BindingMode.TwoWay);

        public MenuItemView()
        {
            InitializeComponent();
        }

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set
            {
                // Bindings write through SetValue directly, so this guard and the notification
                // below run only when code assigns the property.
                if (Icon == value)
                    return;

                SetValue(IconProperty, value);
                OnPropertyChanged(nameof(Icon));
            }
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set
            {
                // Unchanged values return early, so repeating the same flag raises no
                // notification.
                if (IsActive == value)
                    return;

                SetValue(IsActiveProperty, value);
                OnPropertyChanged(nameof(IsActive));
            }
        }
    }
}
