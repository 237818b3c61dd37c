/*
 * A Xamarin.Forms view that exposes bindable Title, Description, Icon and Link values for its XAML
 * markup, and adds a hover highlight when running on WPF. Each wrapper setter ignores a value
 * equal to the current one, then writes the bindable property and raises a change notification.
 * The constructor must call InitializeComponent before it attaches the touch effect, because the
 * XAML creates SubTaskViewContainer. Touch events then switch the view's own background between a
 * resource colour and Transparent.
 */
using JALTETOR.Pages.Dashboard.Controls;
using System;
using System.ComponentModel;
using System.Windows.Input;
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.Dashboard.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubTaskView : ContentView
    {
        /// <summary>
        /// With the empty-string default, an unbound Description reads "" rather than null.
        /// </summary>
        public static BindableProperty DescriptionProperty =
            BindableProperty.Create(nameof(Description),
                                    typeof(string),
                                    typeof(SubTaskView),
                                    string.Empty);

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }

            set
            {
                // The comparison is ordinal, so "Done" and "done" count as different, while
                // setting identical text writes nothing and raises no notification.
                if (string.Equals(Description, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(DescriptionProperty, value);
                OnPropertyChanged(nameof(Description));
            }
        }

        public static BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon),
                                    typeof(string),
                                    typeof(SubTaskView),
                                    string.Empty);

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }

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

        /// <summary>
        /// The default is null, and nothing in this class executes the command.
        /// </summary>
        public static BindableProperty LinkProperty =
            BindableProperty.Create(nameof(Link),
                                    typeof(ICommand),
                                    typeof(SubTaskView),
                                    null);

        public ICommand Link
        {
            get { return (ICommand)GetValue(LinkProperty); }

            set
            {
                // Unless the command overrides Equals, this compares references, so only assigning
                // the same instance is skipped.
                if (object.Equals(Link, value))
                {
                    return;
                }

                SetValue(LinkProperty, value);
                OnPropertyChanged(nameof(Link));
            }
        }

        public static BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title),
                                    typeof(string),
                                    typeof(SubTaskView),
                                    string.Empty);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }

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

        public SubTaskView()
        {
            InitializeComponent();

            // Only WPF gets the effect; on other platforms this code adds no hover handling.
            switch (Device.RuntimePlatform)
            {
                case Device.WPF:
                    var pTapEffect = new TouchEffect()
                    {
                        Capture = true
                    };
                    pTapEffect.TouchAction += OnTouchEffectAction;

                    // The effect sits on the inner container, but the handler changes the
                    // BackgroundColor of the whole SubTaskView.
                    SubTaskViewContainer.Effects.Add(pTapEffect);

                    break;
            }
        }

        private void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            // Any other action type, such as a press or release, leaves the background unchanged.
            switch (args.Type)
            {
                case TouchActionType.Entered:
                    // The lookup covers only application-level resources; if "White5" is missing,
                    // backgroundColor stays null and the background is left as it was.
                    Application.Current.Resources.TryGetValue("White5", out var backgroundColor);
                    if (backgroundColor is not null)
                    {
                        // The cast assumes the resource is a Color, so a value of any other type
                        // would throw InvalidCastException.
                        BackgroundColor = (Color)backgroundColor;
                    }

                    break;

                // Leaving (or a cancelled touch) clears the view background back to Transparent.
                case TouchActionType.Exited:
                case TouchActionType.Cancelled:

                    BackgroundColor = Color.Transparent;
                    break;
            }
        }
    }
}
