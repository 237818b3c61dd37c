/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
namespace JALTETOR.Controls.IdentificationTags
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IdentificationTagsView : ContentView
    {
        public IdentificationTagsView()
        {
            // Builds the elements declared in the paired XAML; without this call the view stays
            // empty.
            this.InitializeComponent();
        }
    }
}
