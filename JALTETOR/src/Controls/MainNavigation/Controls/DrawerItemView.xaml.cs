/*
 * A drawer entry view that exposes its icon, active flag, link command and text as one-way
 * bindable properties; each setter writes and notifies only when the value differs. On WPF only,
 * the constructor attaches a capturing touch effect to the XAML container, and its handler paints
 * a hover background from an application resource on enter and resets it to transparent on exit or
 * cancel.
 */
using System;
using System.Windows.Input;
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.MainNavigation.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DrawerItemView : ContentView
    {
        /// <summary>
        /// Defaults to an empty string rather than null, so readers of Icon see "" when nothing is
        /// bound.
        /// </summary>
        public static BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(string), typeof(DrawerItemView),
                string.Empty,
                BindingMode.OneWay);

        public static BindableProperty IsActiveProperty = BindableProperty.Create(nameof(IsActive), typeof(bool),
            typeof(DrawerItemView),
            false,
            BindingMode.OneWay);

        /// <summary>
        /// Holds a command with a null default; this code-behind only stores it and never invokes
        /// it.
        /// </summary>
        public static BindableProperty LinkProperty = BindableProperty.Create(nameof(Link), typeof(ICommand),
            typeof(DrawerItemView),
            null,
            BindingMode.OneWay);

        public static BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(DrawerItemView),
                string.Empty,
                BindingMode.OneWay);

        public DrawerItemView()
        {
            InitializeComponent();

            // Only the WPF case adds touch handling; on every other platform no effect is
            // attached.
            switch (Device.RuntimePlatform)
            {
                case Device.WPF:
                    var touchEffect = new TouchEffect
                    {
                        Capture = true
                    };
                    touchEffect.TouchAction += OnTouchEffectAction;
                    // The effect sits on the named XAML container, but the handler changes this
                    // view's own BackgroundColor.
                    DrawerItemViewContainer.Effects.Add(touchEffect);
                    break;
            }
        }

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set
            {
                // Ordinal comparison: setting "home" while it is already "home" returns early, so
                // there is no SetValue and no notification.
                if (string.Equals(Icon, value, StringComparison.Ordinal)) return;
                SetValue(IconProperty, value);
                // Raises PropertyChanged named after the calling property.
                OnPropertyChanged();
            }
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set
            {
                if (IsActive == value) return;
                SetValue(IsActiveProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand Link
        {
            get => (ICommand)GetValue(LinkProperty);
            set
            {
                // The static Equals handles null on either side.
                if (Equals(Link, value)) return;
                SetValue(LinkProperty, value);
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

        private void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            switch (args.Type)
            {
                case TouchActionType.Entered:
                    // The "White5" resource is looked up again on every enter, so later changes to
                    // it are picked up.
                    Application.Current.Resources.TryGetValue("White5", out var primaryColor);

                    // A missing key leaves the background as it was.
                    if (primaryColor == null) break;

                    // The cast throws if the resource holds something other than a Color.
                    BackgroundColor = (Color)primaryColor;

                    break;
                // Leaving (or a cancelled touch) clears the hover colour; other touch types leave it as set.
                case TouchActionType.Exited:
                case TouchActionType.Cancelled:
                    BackgroundColor = Color.Transparent;
                    break;
            }
        }
    }
}
