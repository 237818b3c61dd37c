/*
 * Defines a menu entry view with bindable IsActive, Link (a command) and Text properties. On WPF
 * only, the constructor attaches a touch effect so that pointer hover tints the background with
 * the "White5" application resource, and leaving or cancelling clears it again.
 */
using System;
using System.Windows.Input;
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.SubNavigation.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuItemView : ContentView
    {
        public static BindableProperty IsActiveProperty =
            BindableProperty.Create(nameof(IsActive),
                typeof(bool), typeof(MenuItemView),
                defaultValue: false);

        public bool IsActive
        {
            get => (bool) GetValue(IsActiveProperty); set
            {
                // The early return skips SetValue and the explicit change notification when the
                // value is unchanged.
                if (IsActive == value) return;
                SetValue(IsActiveProperty, value);
                OnPropertyChanged(nameof(IsActive));
            }
        }


        public static BindableProperty LinkProperty =
            BindableProperty.Create(nameof(Link),
                typeof(ICommand), typeof(MenuItemView));

        public ICommand Link
        {
            get => (ICommand)GetValue(LinkProperty); set
            {
                if (Equals(Link, value)) return;
                SetValue(LinkProperty, value);
                OnPropertyChanged(nameof(Link));
            }
        }

        public static BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text),
                typeof(string), typeof(MenuItemView),
                defaultValue: string.Empty);

        public string Text
        {
            get => (string)GetValue(TextProperty); set
            {
                // Ordinal comparison, so text differing only in case counts as a change.
                if (String.Equals(Text, value, StringComparison.Ordinal)) return;
                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }
        

        public MenuItemView()
        {
            InitializeComponent();

            // Only WPF gets the touch effect; on other platforms no hover feedback is wired up.
            switch (Device.RuntimePlatform)
            {
                case Device.WPF:
                    var touchEffect = new TouchEffect { Capture = true };
                    touchEffect.TouchAction += OnTouchEffectAction;
                    MenuItemViewContainer.Effects.Add(touchEffect);
                    break;
            }
        }

        private void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            switch (args.Type)
            {
                case TouchActionType.Entered:
                    // A missing or null "White5" resource leaves the background unchanged; a
                    // resource that is not a Color makes the cast throw.
                    if (!Application.Current.Resources.TryGetValue("White5", out var color) || color == null) return;
                    BackgroundColor = (Color)color;
                    break;
                // Exited and Cancelled both reset the tint, while other touch types leave the
                // background as it is.
                case TouchActionType.Exited:
                case TouchActionType.Cancelled:
                    BackgroundColor = Color.Transparent;
                    break;
            }
        }
    }
}
