/*
 * Keeps one tags view attached to the page's container only while the page is shown, binding its
 * context to the page view model's tags view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using JALTETOR.Pages.Base;

namespace JALTETOR.Pages.Identification
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IdentificationPage : BasePage
    {
        #region Fields

        /// <summary>
        /// Created once, so the same view instance is reused on every appearance.
        /// </summary>
        private Controls.IdentificationTags.IdentificationTagsView _identificationTagsView = new Controls.IdentificationTags.IdentificationTagsView();

        #endregion

        #region Constructors

        public IdentificationPage(IdentificationPageViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        #endregion

        #region Overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set again on each appearance, before the view joins the container.
            _identificationTagsView.SetBinding(BindingContextProperty, nameof(IdentificationPageViewModel.IdentificationTagsViewModel));
            IdentificationTagsViewContainer.Children.Add(_identificationTagsView);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the add in OnAppearing.
            IdentificationTagsViewContainer.Children.Remove(_identificationTagsView);
        }

        #endregion
    }
}
