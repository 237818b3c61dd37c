/*
 * A XAML-compiled page that passes its view model to the base page, then builds its XAML layout.
 */
using JALTETOR.Pages.Base;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.Software
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoftwarePage : BasePage
    {
        #region Public Constructors

        public SoftwarePage( SoftwarePageViewModel viewModel ) : base( viewModel )
        {
            // Runs after the base constructor has received the view model.
            InitializeComponent();
        }

        #endregion Public Constructors
    }
}
