/*
 * An empty service interface and an empty class implementing it.
 */
namespace JALTETOR.Utils.Xamarin.Threading.MainThreadNS
{
    public interface IBeginInvokeOnMainThreadService
    {
    }

    public class BeginInvokeOnMainThreadService : IBeginInvokeOnMainThreadService
    {
    }
}
