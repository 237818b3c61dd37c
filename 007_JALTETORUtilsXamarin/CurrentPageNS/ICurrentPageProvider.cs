using Xamarin.Forms;

namespace JALTETOR.Utils.Xamarin.CurrentPageNS
{
    public interface ICurrentPageProvider
    {
        /// <summary>The content page shown last, or null before any has appeared.</summary>
        ContentPage CurrentContentPage { get; }
    }

    public interface IMutableCurrentPageProvider
    {
        void SetCurrentContentPage(ContentPage page);
    }
}
