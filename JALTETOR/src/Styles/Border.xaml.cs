/*
 * Code-behind for a XAML resource dictionary that is compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Styles ;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Border : ResourceDictionary
{
    public Border() => InitializeComponent();
}
