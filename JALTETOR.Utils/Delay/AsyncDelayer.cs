/*
 * Declares an interface and a class that have no members.
 */
namespace JALTETOR.Utils.Delay
{
    public interface IAsyncDelayer
    {
    }

    public class AsyncDelayer : IAsyncDelayer
    {
    }
}
