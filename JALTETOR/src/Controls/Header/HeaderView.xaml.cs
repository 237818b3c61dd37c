/*
 * Opens and closes the header's three dropdowns (language, notifications, user) from mouse hover
 * on WPF by flipping flags on the bound view model. The constructor attaches touch effects to
 * three trigger containers and to the right-hand container. Entering a trigger opens its dropdown
 * and closes the other two. Leaving the right-hand container closes all three. The handlers do
 * nothing until a HeaderViewModel is bound.
 */
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.Header
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderView : ContentView
    {
        /// <summary>
        /// Cached from BindingContext so handlers avoid a cast per touch event; null whenever the
        /// context is not a HeaderViewModel.
        /// </summary>
        private HeaderViewModel _viewModel;

        public HeaderView()
        {
            InitializeComponent();
            BindableLayout.SetItemTemplate(LanguageList, CreateLanguageItemTemplate());

            // Hover effects are attached only on WPF, so on other platforms this constructor
            // leaves the dropdown flags untouched.
            if (Device.RuntimePlatform == Device.WPF)
            {
                // only enable on mouse
                var showNotificationDropdownTouch = new TouchEffect { Capture = true };
                showNotificationDropdownTouch.TouchAction += ShowNotificationDropdown;
                ShowNotificationDropdownContainer.Effects.Add(showNotificationDropdownTouch);

                // only enable on mouse
                var showLanguageDropdownTouch = new TouchEffect { Capture = true };
                showLanguageDropdownTouch.TouchAction += ShowLanguageDropdown;
                ShowLanguageDropdownContainer.Effects.Add(showLanguageDropdownTouch);

                // only enable on mouse
                var showUserDropdownTouch = new TouchEffect { Capture = true };
                showUserDropdownTouch.TouchAction += ShowUserDropdown;
                ShowUserDropdownContainer.Effects.Add(showUserDropdownTouch);

                //only enable on Mouse
                var hideDropdownContainerTouch = new TouchEffect { Capture = true };
                hideDropdownContainerTouch.TouchAction += HideDropdown;
                HeaderViewRightLayoutContainer.Effects.Add(hideDropdownContainerTouch);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The as-cast gives null instead of throwing for any other context type, which
            // silently disables every handler below.
            _viewModel = BindingContext as HeaderViewModel;
        }

        private void HideDropdown(object sender, TouchActionEventArgs args)
        {
            // Leaving the right-hand container (or a cancelled touch on it) closes the dropdowns.
            // Every other action type on it is ignored.
            if (_viewModel != null && (args.Type == TouchActionType.Exited || args.Type == TouchActionType.Cancelled))
            {
                _viewModel.ShowLanguageDropdown = false;
                _viewModel.ShowNotificationDropdown = false;
                _viewModel.ShowUserDropdown = false;
            }
        }

        private void ShowLanguageDropdown(object sender, TouchActionEventArgs args)
        {
            // Only Entered opens a dropdown; Moved, Pressed and the rest are ignored.
            if (_viewModel != null && args.Type == TouchActionType.Entered)
            {
                // Setting all three flags keeps at most one dropdown open, e.g. moving from
                // notifications to language turns notifications off as language turns on.
                _viewModel.ShowLanguageDropdown = true;
                _viewModel.ShowNotificationDropdown = false;
                _viewModel.ShowUserDropdown = false;
            }
        }

        private void ShowNotificationDropdown(object sender, TouchActionEventArgs args)
        {
            if (_viewModel != null && args.Type == TouchActionType.Entered)
            {
                _viewModel.ShowLanguageDropdown = false;
                _viewModel.ShowNotificationDropdown = true;
                _viewModel.ShowUserDropdown = false;
            }
        }

        private void ShowUserDropdown(object sender, TouchActionEventArgs args)
        {
            if (_viewModel != null && args.Type == TouchActionType.Entered)
            {
                _viewModel.ShowLanguageDropdown = false;
                _viewModel.ShowNotificationDropdown = false;
                _viewModel.ShowUserDropdown = true;
            }
        }
    }
}
