/*
 * A Xamarin.Forms view showing an icon label and a text label inside a border, with bindable
 * Action, Icon, IsActive and Text properties. Changing IsActive repaints the view: true gives
 * "Black" text on a transparent border, and false gives "White87" text on a "Black" background,
 * with both colours read from application resources. On WPF, a touch effect on the inner border
 * also gives hover feedback by applying the active colours on enter and the inactive ones on exit
 * or cancel, but only while the view is not active.
 */
using System;
using System.Windows.Input;
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.Buttons.MainButtons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IconButtonView : ContentView
    {
        /// <summary>
        /// Stored as a bindable ICommand with a null default and no change callback.
        /// </summary>
        public static BindableProperty ActionProperty = BindableProperty.Create(
            nameof(Action),
            typeof(ICommand), typeof(IconButtonView), null,
            propertyChanged: null);

        public static BindableProperty IconProperty = BindableProperty.Create(
            nameof(Icon),
            typeof(string), typeof(IconButtonView), string.Empty,
            propertyChanged: null);

        /// <summary>
        /// Only this property has a change callback, so only IsActive drives the colours.
        /// </summary>
        public static BindableProperty IsActiveProperty = BindableProperty.Create(
            nameof(IsActive),
            typeof(bool), typeof(IconButtonView), false,
            propertyChanged: OnIsActiveChanged);

        public static BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string), typeof(IconButtonView), string.Empty,
            propertyChanged: null);

        public IconButtonView()
        {
            InitializeComponent();

            // The switch has a single case, so on every other platform no touch effect is attached
            // and colours change only through IsActive.
            switch (Device.RuntimePlatform)
            {
                case Device.WPF:
                    TouchEffect touchEffect = new TouchEffect {Capture = true};
                    touchEffect.TouchAction += OnTouchEffectAction;
                    InnerBorder.Effects.Add(touchEffect);
                    break;
            }
        }

        public ICommand Action
        {
            get => (ICommand) GetValue(ActionProperty);
            set
            {
                // The early return means OnPropertyChanged is raised only when the value actually
                // differs.
                if (Equals(Action, value)) return;
                SetValue(ActionProperty, value);
                OnPropertyChanged();
            }
        }

        public string Icon
        {
            get => (string) GetValue(IconProperty);
            set
            {
                // The comparison is ordinal, so null and empty strings count as different values.
                if (string.Equals(Icon, value, StringComparison.Ordinal)) return;
                SetValue(IconProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsActive
        {
            get => (bool) GetValue(IsActiveProperty);
            set
            {
                if (IsActive == value) return;
                SetValue(IsActiveProperty, value);
                OnPropertyChanged();
            }
        }

        public string Text
        {
            get => (string) GetValue(TextProperty);
            set
            {
                if (string.Equals(Text, value, StringComparison.Ordinal)) return;
                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }

        private static void OnIsActiveChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The cast of bindable is valid because the property is registered with IconButtonView
            // as its declaring type.
            if ((bool) newValue)
            {
                ((IconButtonView) bindable).SetActiveColors();
            }
            else
            {
                ((IconButtonView) bindable).SetInactiveColors();
            }
        }

        void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            // While active, pointer events are ignored so hover colours never overwrite the active
            // look. Only Entered, Exited and Cancelled are handled; all other touch types leave
            // colours as they are.
            if (IsActive) return;
            switch (args.Type)
            {
                case TouchActionType.Entered:
                    SetActiveColors();
                    break;
                case TouchActionType.Exited:
                case TouchActionType.Cancelled:
                    SetInactiveColors();
                    break;
            }
        }

        void SetActiveColors()
        {
            // TryGetValue leaves color null when the key is absent, so a missing "Black" resource
            // leaves all colours unchanged.
            Application.Current.Resources.TryGetValue("Black", out var color);
            if (color == null) return;

            // The resource must be a Color, or this cast throws.
            IconLabel.TextColor = (Color) color;
            TextLabel.TextColor = (Color) color;
            InnerBorder.BackgroundColor = Color.Transparent;
        }

        void SetInactiveColors()
        {
            // Both keys must resolve before anything is assigned, so a missing key never leaves
            // the view half repainted.
            Application.Current.Resources.TryGetValue("White87", out var white);
            Application.Current.Resources.TryGetValue("Black", out var black);
            if (white == null || black == null) return;
            InnerBorder.BackgroundColor = (Color) black;
            IconLabel.TextColor = (Color) white;
            TextLabel.TextColor = (Color) white;
        }
    }
}
