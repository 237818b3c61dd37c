using System.ComponentModel;
using JALTETOR.Utils.Screen;
using Xamarin.Forms;

namespace JALTETOR.Utils.Xamarin.Screen
{
    /// <summary>
    /// A phone counts as a small screen.
    /// </summary>
    public class ScreenProperties : IScreenProperties
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsSmallScreenSize => Device.Idiom == TargetIdiom.Phone;
    }
}
