using System;
using System.Threading.Tasks;

namespace JALTETOR.Utils.Delay
{
    public interface IAsyncDelayer
    {
        Task Delay(TimeSpan delay);
    }

    public class AsyncDelayer : IAsyncDelayer
    {
        public Task Delay(TimeSpan delay) => Task.Delay(delay);
    }
}
