/*
 * A Xamarin.Forms card control that exposes a title, description, icon, image and command as
 * bindable properties and, on WPF only, highlights its background while the pointer is over it.
 * Each property getter reads the bindable store. Each setter returns early when the value is
 * unchanged, otherwise stores it and raises a change notification. The constructor attaches a
 * touch effect to a box view, and that effect's events drive the background color changes in
 * OnTouchEffectAction.
 */
using System;
using System.Windows.Input;
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.Dashboard.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTaskView
    {
        /// <summary>
        /// The string properties (Description, Icon, Image, Title) default to an empty string
        /// rather than null, so a fresh control reads "" until a value is set.
        /// </summary>
        public static BindableProperty DescriptionProperty = BindableProperty.Create(
                                                                                     nameof(Description),
                                                                                     typeof(string),
                                                                                     typeof(MainTaskView),
                                                                                     string.Empty);

        public static BindableProperty IconProperty = BindableProperty.Create(nameof(Icon),
                                                                              typeof(string),
                                                                              typeof(MainTaskView),
                                                                              string.Empty);

        public static BindableProperty ImageProperty = BindableProperty.Create(nameof(Image),
                                                                                typeof(string),
                                                                                typeof(MainTaskView),
                                                                                string.Empty);

        /// <summary>
        /// Link holds a command and defaults to null, so nothing is set until a command is
        /// supplied.
        /// </summary>
        public static BindableProperty LinkProperty = BindableProperty.Create(nameof(Link),
                                                                              typeof(ICommand),
                                                                              typeof(MainTaskView),
                                                                              null);

        public static BindableProperty TitleProperty = BindableProperty.Create(nameof(Title),
                                                                               typeof(string),
                                                                               typeof(MainTaskView),
                                                                               string.Empty);

        public MainTaskView()
        {
            InitializeComponent();

            // Only the WPF case does anything here. On every other platform no touch effect is
            // attached, so the background never changes on hover.
            switch (Device.RuntimePlatform)
            {
                case Device.WPF:
                    var touchEffect = new TouchEffect { Capture = true };
                    // The handler is subscribed before the effect is added, so no touch event
                    // raised after attachment can be missed.
                    touchEffect.TouchAction += OnTouchEffectAction;
                    MainTaskViewBoxView.Effects.Add(touchEffect);
                    break;
            }
        }
        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set
            {
                // Ordinal comparison means strings differing only by case or culture count as
                // changes. An equal value, including null against null, returns before any
                // notification is raised.
                if (string.Equals(Description, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(DescriptionProperty, value);
                OnPropertyChanged(nameof(Description));
            }
        }

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set
            {
                if (string.Equals(Icon, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(IconProperty, value);
                OnPropertyChanged(nameof(Icon));
            }
        }

        public string Image
        {
            get => (string)GetValue(ImageProperty);
            set
            {
                if (string.Equals(Image, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(ImageProperty, value);
                OnPropertyChanged(nameof(Image));
            }
        }

        public ICommand Link
        {
            get => (ICommand)GetValue(LinkProperty);
            set
            {
                // Uses object.Equals, so two null commands compare equal, and otherwise the
                // command's own Equals, usually reference identity, decides.
                if (Equals(Link, value))
                {
                    return;
                }

                SetValue(LinkProperty, value);
                OnPropertyChanged(nameof(Link));
            }
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                if (string.Equals(Title, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(TitleProperty, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        private void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            switch (args.Type)
            {
                case TouchActionType.Entered:
                    // Only application-level resources are searched. If the key is absent, color
                    // stays null and the background is left unchanged.
                    Application.Current.Resources.TryGetValue("White5", out var color);

                    if (color == null)
                    {
                        break;
                    }

                    // The cast assumes the resource is a Color. Any other type stored under that
                    // key throws InvalidCastException.
                    BackgroundColor = (Color)color;
                    break;

                // Exited and Cancelled both reset to transparent, so an interrupted hover does not
                // leave the highlight on. Other touch types fall through with no effect.
                case TouchActionType.Exited:
                case TouchActionType.Cancelled:
                    BackgroundColor = Color.Transparent;
                    break;
            }
        }
    }
}
