// Stand-in for Rg.Plugins.Popup.Pages.PopupPage (package Rg.Plugins.Popup, not served here):
// a page shown as a popup over the current page.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}
