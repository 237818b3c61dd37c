/*
 * Provides a back-button view with a bindable command (Link) and caption (Text), intended to be
 * bound from XAML. On WPF only, the constructor attaches a touch effect to the container, and its
 * handler gives hover feedback. Entering the view sets the background from the application
 * resource "White5", and exiting or cancelling restores transparency.
 */
using System;
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.Buttons.BackButton
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackButtonView : ContentView
    {
        /// <summary>
        /// Backing store for Link; it defaults to null and binds one-way, so the view reads the
        /// command but never pushes one back to its source.
        /// </summary>
        public static BindableProperty LinkProperty = BindableProperty.Create(
            propertyName: "Link",
            returnType: typeof(System.Windows.Input.ICommand),
            declaringType: typeof(BackButtonView),
            defaultValue: default(System.Windows.Input.ICommand),
            defaultBindingMode: BindingMode.OneWay);

        public System.Windows.Input.ICommand Link
        {
            get { return (System.Windows.Input.ICommand)GetValue(LinkProperty); }
            set
            {
                // Assigning the same command again (by object.Equals) returns early, so no
                // SetValue call and no explicit "Link" notification are made.
                if (object.Equals(Link, value))
                    return;

                SetValue(LinkProperty, value);
                OnPropertyChanged("Link");
            }
        }

        public static BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(BackButtonView),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.OneWay);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                // Ordinal comparison, so "Back" to "back" counts as a change while an identical
                // string is skipped.
                if (string.Equals(Text, value, StringComparison.Ordinal))
                    return;

                SetValue(TextProperty, value);
                OnPropertyChanged("Text");
            }
        }

        public BackButtonView()
        {
            InitializeComponent();

            // Only WPF gets the touch effect; on every other platform this constructor adds no
            // hover handling.
            switch (Device.RuntimePlatform)
            {
                case Device.WPF:
                    var effect = new TouchEffect
                    {
                        Capture = true
                    };

                    effect.TouchAction += OnTouchEffectAction;
                    BackButtonViewContainer.Effects.Add(effect);
                    break;
            }
        }

        private void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            switch (args.Type)
            {
                case TouchActionType.Entered:
                    // If "White5" is missing from the application resources, the background is
                    // left as it was; a non-Color value there would make the cast fail.
                    Application.Current.Resources.TryGetValue("White5", out object backgroundColor);
                    if (backgroundColor != null)
                    {
                        BackgroundColor = (Color)backgroundColor;
                    }
                    break;
                // The pointer leaving (or a cancelled touch) resets the background to Transparent.
                case TouchActionType.Exited:
                case TouchActionType.Cancelled:
                    BackgroundColor = Color.Transparent;
                    break;
            }
        }
    }
}
