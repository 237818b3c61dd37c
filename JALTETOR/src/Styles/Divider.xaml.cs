/*
 * Loads the divider resources its XAML defines when it is created.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Styles ;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Divider : ResourceDictionary
{
    public Divider() => InitializeComponent();
}
