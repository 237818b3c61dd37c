using System.Threading.Tasks;
using JALTETOR.Utils.Xamarin.NavigationNS;
using Xamarin.Forms;

namespace JALTETOR.Utils.Xamarin.NavigationNS.Service
{
    public interface INavigationService
    {
        Task PushAsync(Page page);
        Task PopAsync();
    }

    /// <summary>
    /// Navigates on the navigation of the current page.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private readonly ICurrentNavigationProvider _currentNavigationProvider;

        public NavigationService(ICurrentNavigationProvider currentNavigationProvider)
        {
            _currentNavigationProvider = currentNavigationProvider;
        }

        public Task PushAsync(Page page) => _currentNavigationProvider.CurrentNavigation.PushAsync(page);

        public Task PopAsync() => _currentNavigationProvider.CurrentNavigation.PopAsync();
    }
}
