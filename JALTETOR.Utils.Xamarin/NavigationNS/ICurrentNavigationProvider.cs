/*
 * An empty interface that IXamarinFormsAppState also implements.
 */
namespace JALTETOR.Utils.Xamarin.NavigationNS
{
    public interface ICurrentNavigationProvider
    {
    }
}
