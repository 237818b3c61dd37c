/*
 * Code-behind for a compiled XAML resource dictionary; its constructor loads the resources
 * declared in the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Styles ;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ButtonGroups : ResourceDictionary
{
    public ButtonGroups() => InitializeComponent();
}
