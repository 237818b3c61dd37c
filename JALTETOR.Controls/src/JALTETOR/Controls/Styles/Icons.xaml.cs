using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.Styles
{
    // With a class, the dictionary is compiled and its own Source= merges resolve beside it;
    // loaded from XAML at run time they would not.
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Icons : ResourceDictionary
    {
        public Icons()
        {
            InitializeComponent();
        }
    }
}
