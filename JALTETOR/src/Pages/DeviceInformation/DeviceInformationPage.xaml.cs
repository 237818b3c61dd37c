/*
 * Adds a new identification tags view to its container whenever the page appears and removes it
 * when the page disappears, so each visit builds the view afresh.
 */
using JALTETOR.Controls.IdentificationTags;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.DeviceInformation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInformationPage
    {
        public DeviceInformationPage(DeviceInformationPageViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var control = new IdentificationTagsView();
            // The path resolves against the page's BindingContext, so the control gets the tags
            // child view model.
            control.SetBinding(BindingContextProperty, nameof(DeviceInformationPageViewModel.IdentificationTagsViewModel));
            IdentificationTagsViewContainer.Children.Add(control);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removal is by position: index 1 is expected to hold the control added in
            // OnAppearing.
            IdentificationTagsViewContainer.Children.RemoveAt(1);
        }
    }
}
