/*
 * A dropdown entry view that exposes bindable Text and Action (an ICommand) properties. On WPF
 * only, a touch effect on its label highlights the background while the pointer is over it.
 * OnTouchEffectAction drives the colour changes: it reads the White5 application resource on entry
 * and clears to transparent on exit or cancel.
 */
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.Header.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DropdownItemView : ContentView
    {
        /// <summary>
        /// No default value is given, so Action stays null until it is set or bound.
        /// </summary>
        public static BindableProperty ActionProperty = BindableProperty.Create(
            nameof(Action),
            typeof(System.Windows.Input.ICommand),
            typeof(DropdownItemView),
            defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(DropdownItemView),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.OneWay);

        public DropdownItemView()
        {
            InitializeComponent();

            // Hover highlighting is wired only for WPF; on other platforms the label gets no
            // effect and this code never changes the background.
            if (Device.RuntimePlatform == Device.WPF)
            {
                var effect = new TouchEffect { Capture = true };
                effect.TouchAction += OnTouchEffectAction;

                DropdownItemViewLabel.Effects.Add(effect);
            }
        }

        public System.Windows.Input.ICommand Action
        {
            get => (System.Windows.Input.ICommand)GetValue(ActionProperty);
            set
            {
                // Returning on an equal value avoids a redundant set and a duplicate
                // property-changed notification.
                if (Equals(Action, value))
                    return;
                SetValue(ActionProperty, value);
                OnPropertyChanged(nameof(Action));
            }
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                if (string.Equals(Text, value, System.StringComparison.Ordinal))
                    return;
                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }

        void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            switch (args.Type)
            {
                case TouchActionType.Entered:
                    // If the resource is missing or null, the background stays as it was; a value
                    // that is not a Color would throw on the cast.
                    if (Application.Current.Resources.TryGetValue("White5", out var res) && res != null) {
                        BackgroundColor = (Color)res;
                    }
                    break;
                // Leaving (or a cancelled touch) resets to transparent; every other touch type leaves
                // the current background.
                case TouchActionType.Exited:
                case TouchActionType.Cancelled:
                    BackgroundColor = Color.Transparent;
                    break;
            }
        }
    }
}
