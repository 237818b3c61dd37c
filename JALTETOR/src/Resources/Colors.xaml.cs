using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Resources
{
    /// <summary>
    /// Contains the application-wide color definitions. Use identifiers as mnemonic names without including the color mixture or brightness. For example, use 'Error' instead of 'BrightRed'.
    /// The color definitions of each identifier are chosen based on the description in the identifiers name.
    /// </summary>
    /// <remarks>
    /// The list of identifiers should be kept as minimal as possible.
    /// </remarks>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Colors : ResourceDictionary
    {
        public Colors()
        {
            // Loads the colors declared in Colors.xaml into this dictionary. Without this call, no
            // key from the markup can be found.
            InitializeComponent();
        }
    }
}
