/*
 * A Xamarin.Forms view that exposes a bindable command property and, on WPF only, attaches a touch
 * effect to its label so the view's background lights up while a pointer is over it and clears
 * when the pointer leaves or the touch is cancelled. The background color comes from an
 * application resource looked up on each touch entry.
 */
using System.Windows.Input;
using TouchTracking;
using TouchTracking.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace JALTETOR.Controls.Buttons.CloseButton
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloseButtonView : ContentView
    {
        /// <summary>
        /// Registered without a default value or change callback, so Action reads null until a
        /// binding or setter supplies a command.
        /// </summary>
        public static BindableProperty ActionProperty = BindableProperty.Create(

            nameof(Action),

            typeof(ICommand),

            typeof(CloseButtonView)

        );

        public CloseButtonView ( )
        {
            InitializeComponent();

            // Other platforms get no touch effect here, so they show no hover highlight from this
            // code.
            switch ( Device.RuntimePlatform )
            {
                case Device.WPF:

                    var touch = new TouchEffect { Capture = true };

                    touch.TouchAction += OnTouchEffectAction;

                    CloseButtonViewLabel.Effects.Add(touch);

                    break;
            }
        }

        public ICommand Action
        {
            get => (ICommand)GetValue(ActionProperty);
            set
            {
                // Assigning the same command again returns early, raising no property-change
                // notification.
                if ( Equals(Action, value) )
                {
                    return;
                }

                SetValue(ActionProperty, value);
                OnPropertyChanged();
            }
        }

        void OnTouchEffectAction ( object sender, TouchActionEventArgs args )
        {
            // Only Entered, Exited and Cancelled change the background; every other touch type
            // leaves it as it is.
            switch ( args.Type )
            {
                case TouchActionType.Entered:

                    // If "White5" is missing from the application resources, the handler returns
                    // and the background stays as it was.
                    Application.Current.Resources.TryGetValue("White5", out var color);

                    if ( color == null )
                    {
                        return;
                    }

                    // The cast assumes the resource is a Color; any other type throws here.
                    BackgroundColor = (Color)color;

                    break;

                case TouchActionType.Exited:
                case TouchActionType.Cancelled:

                    // Resets to Transparent rather than to any background set before Entered.
                    BackgroundColor = Color.Transparent;

                    break;
            }
        }
    }

}
