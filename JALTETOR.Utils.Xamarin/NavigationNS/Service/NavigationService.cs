/*
 * An empty service interface and an empty class implementing it.
 */
namespace JALTETOR.Utils.Xamarin.NavigationNS.Service
{
    public interface INavigationService
    {
    }

    public class NavigationService : INavigationService
    {
    }
}
