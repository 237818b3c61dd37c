// Stand-in for Xamarin.Forms.Platform.WPF.FormsApplicationPage (package Xamarin.Forms.Platform.WPF,
// not served here): the WPF window that hosts a Forms application. Compile-only stand-in, not run.
using System.Windows;

namespace Xamarin.Forms.Platform.WPF
{
    public class FormsApplicationPage : Window
    {
        public void LoadApplication(Application application)
        {
        }
    }
}
