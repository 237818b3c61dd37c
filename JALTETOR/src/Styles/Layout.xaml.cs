/*
 * Loads the layout resources its XAML defines when it is created.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Styles ;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Layout : ResourceDictionary
{
    public Layout() => InitializeComponent();
}
