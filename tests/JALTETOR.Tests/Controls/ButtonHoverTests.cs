/*
 * Checks that each button type changes its look when the WPF touch effect reports the pointer
 * entering and leaving it, run inside the hosted app on its main thread. Point drives the button's
 * TouchEffect directly, so no real mouse is needed. Resource reads the expected colors from the
 * app's resource dictionary.
 */
using System.Linq;
using JALTETOR.Controls.Buttons.BackButton;
using JALTETOR.Controls.Buttons.CloseButton;
using JALTETOR.Controls.Buttons.MainButtons;
using JALTETOR.Tests.App;
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;
using Xunit;

namespace JALTETOR.Tests.Controls
{
    /// <summary>
    /// The buttons' hover look on the app's WPF head (the headless host's platform): the mouse pointer enters a button
    /// (Entered) and leaves it (Exited), as the WPF touch effect reports it.
    /// </summary>
    public class ButtonHoverTests : HostedAppTest
    {
        /// <summary>
        /// Returns default(Color) when the key is absent, so a missing resource makes the
        /// comparison fail instead of throwing.
        /// </summary>
        private static Color Resource(string key) => Application.Current.Resources.TryGetValue(key, out var color) ? (Color)color : default;

        /// <summary>
        /// Single throws unless exactly one TouchEffect is attached to the view, so the test also
        /// fails if the effect is missing or attached twice.
        /// </summary>
        private static void Point(View hovered, TouchActionType type) =>
            hovered.Effects.OfType<TouchEffect>().Single().OnTouchAction(hovered, new TouchActionEventArgs(type));

        [Fact]
        public void LeavingAButtonClearsItsHoverLook()
        {
            Host.RunOnMainThread(() =>
            {
                // ToList takes one snapshot of the page's view tree, so the three button lookups
                // below search the same views.
                var views = Descendants(Host.CurrentPage).ToList();
                var back = views.OfType<BackButtonView>().First();
                // The pointer event goes to the named inner view, yet the color is checked on the
                // outer button view.
                Point(back.FindByName<View>("BackButtonViewContainer"), TouchActionType.Entered);
                Assert.Equal(Resource("White5"), back.BackgroundColor);
                Point(back.FindByName<View>("BackButtonViewContainer"), TouchActionType.Exited);
                Assert.Equal(Color.Transparent, back.BackgroundColor);

                var close = views.OfType<CloseButtonView>().First();
                Point(close.FindByName<View>("CloseButtonViewLabel"), TouchActionType.Entered);
                Assert.Equal(Resource("White5"), close.BackgroundColor);
                Point(close.FindByName<View>("CloseButtonViewLabel"), TouchActionType.Exited);
                Assert.Equal(Color.Transparent, close.BackgroundColor);

                // Only an inactive icon button is taken, and for it the hover change is checked on
                // the label's text color rather than on a background.
                var icon = views.OfType<IconButtonView>().First(button => !button.IsActive);
                Point(icon.FindByName<View>("InnerBorder"), TouchActionType.Entered);
                Assert.Equal(Resource("Black"), icon.FindByName<Label>("TextLabel").TextColor);
                Point(icon.FindByName<View>("InnerBorder"), TouchActionType.Exited);
                Assert.Equal(Resource("White87"), icon.FindByName<Label>("TextLabel").TextColor);
            });
        }
    }
}
