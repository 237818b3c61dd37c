using Xamarin.Forms;

namespace JALTETOR.Utils.Xamarin.NavigationNS
{
    public interface ICurrentNavigationProvider
    {
        /// <summary>The navigation of the current content page, or null before any has appeared.</summary>
        INavigation CurrentNavigation { get; }
    }
}
