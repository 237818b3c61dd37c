using System;
using Xamarin.Forms;

namespace JALTETOR.Utils.Xamarin.Threading.MainThreadNS
{
    public interface IBeginInvokeOnMainThreadService
    {
        void BeginInvokeOnMainThread(Action action);
    }

    public class BeginInvokeOnMainThreadService : IBeginInvokeOnMainThreadService
    {
        public void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
    }
}
