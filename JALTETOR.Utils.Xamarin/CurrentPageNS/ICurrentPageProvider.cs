/*
 * An empty provider interface, and one that sets the current content page.
 */
using Xamarin.Forms;

namespace JALTETOR.Utils.Xamarin.CurrentPageNS
{
    public interface ICurrentPageProvider
    {
    }

    public interface IMutableCurrentPageProvider
    {
        void SetCurrentContentPage(ContentPage page);
    }
}
