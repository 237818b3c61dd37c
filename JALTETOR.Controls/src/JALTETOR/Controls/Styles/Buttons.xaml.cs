/*
 * Backs a compiled XAML resource dictionary whose constructor loads its declared resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Buttons : ResourceDictionary
    {
        public Buttons()
        {
            InitializeComponent();
        }
    }
}
