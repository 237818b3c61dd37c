/*
 * On WPF only, attaches a touch effect to the container and turns its pointer events into the view
 * model's IsHovered flag; other platforms register no handler. Entering sets the flag, exiting or
 * cancelling clears it, and release toggles it, while a locked App leaves it unchanged.
 */
using TouchTracking.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.MainNavigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainNavigationView : ContentView
    {
        public MainNavigationView()
        {
            InitializeComponent();

            switch (Device.RuntimePlatform)
            {
                case Device.WPF:
                    var touchEffect = new TouchEffect
                    {
                        Capture = true
                    };
                    touchEffect.TouchAction += OnTouchEffectAction;
                    MainNavigationViewContainer.Effects.Add(touchEffect);
                    break;
            }
        }

        void OnTouchEffectAction(object sender, TouchTracking.TouchActionEventArgs args)
        {
            // The lock check runs before any event type is examined, so while locked, hover state
            // stays frozen at its last value.
            if ((BindingContext as MainNavigationViewModel).App.IsLocked) return;

            switch (args.Type)
            {
                case TouchTracking.TouchActionType.Entered:
                    if (BindingContext is MainNavigationViewModel model)
                    {
                        model.IsHovered = true;
                    }
                    break;
                case TouchTracking.TouchActionType.Exited:
                case TouchTracking.TouchActionType.Cancelled:
                    if (BindingContext is MainNavigationViewModel model1)
                    {
                        model1.IsHovered = false;
                    }
                    break;
                case TouchTracking.TouchActionType.Released:
                    if (BindingContext is MainNavigationViewModel model2)
                    {
                        // Release flips the flag rather than setting it, so a click after Entered
                        // set it true leaves it false.
                        model2.IsHovered = !model2.IsHovered;
                    }
                    break;
            }
        }
    }
}
