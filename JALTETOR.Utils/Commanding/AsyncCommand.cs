using System;
using System.Threading.Tasks;
using JALTETOR.Utils.UnitNS;

namespace JALTETOR.Utils.Commanding
{
    /// <summary>
    /// Command over an async execute that takes no parameter.
    /// </summary>
    public class AsyncCommand : AsyncCommand<object>, IAsyncCommand
    {
        public AsyncCommand(Func<Task<Unit>> execute, Func<bool> canExecute = null)
            : base(execute == null ? throw new ArgumentNullException(nameof(execute)) : _ => execute(), canExecute)
        {
        }
    }

    /// <summary>
    /// Command over an async execute that takes a parameter of type T. Exceptions go to onException
    /// when given; otherwise they are rethrown on the calling context.
    /// </summary>
    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        private readonly Func<T, Task<Unit>> _execute;
        private readonly Func<bool> _canExecute;
        private readonly Action<Exception> _onException;

        public AsyncCommand(Func<T, Task<Unit>> execute, Func<bool> canExecute = null, Action<Exception> onException = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
            _onException = onException;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

        public async void Execute(object parameter)
        {
            try
            {
                await _execute(parameter is T t ? t : default);
            }
            catch (Exception e) when (_onException != null)
            {
                _onException(e);
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
