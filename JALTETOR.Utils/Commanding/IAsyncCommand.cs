/*
 * Command interfaces; the parameterless one can tell bindings to re-query CanExecute.
 */
using System.Windows.Input;

namespace JALTETOR.Utils.Commanding
{
    public interface IAsyncCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }

    public interface IAsyncCommand<T> : ICommand
    {
    }
}
