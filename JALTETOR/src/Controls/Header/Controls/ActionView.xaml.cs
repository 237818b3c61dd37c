/*
 * A header action element that exposes its command, command parameter, icon, text and active flag
 * as bindable properties. Each setter returns early on an unchanged value, else stores it and
 * raises a change notification. HasText is a plain flag that TextProperty's callback recomputes
 * whenever Text changes. On WPF only, a touch effect on the container switches the background
 * between a resource colour on pointer enter and transparent on exit.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TouchTracking;
using TouchTracking.Forms;

namespace JALTETOR.Controls.Header.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionView : ContentView
    {
        public ActionView()
        {
            InitializeComponent();

            // Hover tracking is wired up only on WPF; on other platforms no touch effect is added
            // and the background is never changed here.
            if (Device.RuntimePlatform == Device.WPF)
            {
                var touchEffect = new TouchEffect { Capture = true };
                touchEffect.TouchAction += OnTouchEffectAction;
                ActionViewContainer.Effects.Add(touchEffect);
            }
        }

        public ICommand Action
        {
            get => (ICommand)GetValue(ActionProperty);
            set
            {
                // An unchanged value returns before SetValue, so bindings see no change
                // notification for it.
                if (Equals(Action, value)) return;

                SetValue(ActionProperty, value);
                OnPropertyChanged();
            }
        }

        public object ActionParameter
        {
            get => GetValue(ActionParameterProperty);
            set
            {
                if (Equals(ActionParameter, value)) return;

                SetValue(ActionParameterProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not a bindable property; only TextProperty's callback keeps it in step with Text, and it
        /// starts false to match Text's empty default.
        /// </summary>
        private bool _hasText = false;

        public bool HasText
        {
            get => _hasText;
            set
            {
                if (_hasText == value) return;

                _hasText = value;
                OnPropertyChanged();
            }
        }

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set
            {
                // Ordinal comparison is case-sensitive, so changing "home" to "Home" still counts
                // as a change and is stored.
                if (string.Equals(Icon, value, StringComparison.Ordinal)) return;

                SetValue(IconProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set
            {
                if (IsActive == value)
                    return;

                SetValue(IsActiveProperty, value);
                OnPropertyChanged();
            }
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                if (string.Equals(Text, value, StringComparison.Ordinal)) return;

                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty ActionProperty = BindableProperty.Create(nameof(Action), typeof(ICommand),
            typeof(ActionView), null, BindingMode.TwoWay, propertyChanged: null);

        public static BindableProperty ActionParameterProperty = BindableProperty.Create(nameof(ActionParameter), typeof(object),
            typeof(ActionView), null, BindingMode.TwoWay, propertyChanged: null);

        public static BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string),
            typeof(ActionView), string.Empty, BindingMode.TwoWay, propertyChanged: null);

        public static BindableProperty IsActiveProperty = BindableProperty.Create(nameof(IsActive), typeof(bool),
            typeof(ActionView), false, BindingMode.TwoWay, propertyChanged: null);

        /// <summary>
        /// Null and empty both mean no text: setting Text to "" gives HasText false, while "Save"
        /// gives true.
        /// </summary>
        public static BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string),
            typeof(ActionView), string.Empty, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue)
                => ((ActionView)bindable).HasText = !string.IsNullOrEmpty(newValue as string));

        /// <summary>
        /// Only Entered, Exited and Cancelled are handled; any other touch type falls through the
        /// switch and leaves the background as it is.
        /// </summary>
        private void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            switch (args.Type)
            {
                case TouchActionType.Entered:

                    // The resource is looked up again on every enter; if "White5" is missing, the
                    // break leaves the current background untouched.
                    Application.Current.Resources.TryGetValue("White5", out var bgColor);

                    if (bgColor is null)
                        break;

                    // The cast expects the resource to be a Color; a resource of another type
                    // would throw here.
                    BackgroundColor = (Color)bgColor;

                    break;

                // Leaving (or a cancelled touch) clears the hover colour.
                case TouchActionType.Exited:
                case TouchActionType.Cancelled:

                    BackgroundColor = Color.Transparent;

                    break;
            }
        }
    }
}
