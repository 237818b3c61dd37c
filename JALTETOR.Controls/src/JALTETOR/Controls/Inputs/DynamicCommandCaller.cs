/*
 * Resolves an ICommand and its parameter only when Call runs, so later changes to either are
 * picked up, and passes the parameter through an optional converter first.
 */
using System;
using System.Windows.Input;

namespace JALTETOR.Controls.Inputs
{
    internal class DynamicCommandCaller
    {
        private readonly Func<ICommand> _commandProvider;
        private readonly Func<object> _parameterProvider;
        private readonly Func<object, object> _parameterConvertor;

        public DynamicCommandCaller(Func<ICommand> commandProvider, Func<object> parameterProvider, Func<object, object> parameterConvertor = null)
        {
            _commandProvider = commandProvider;
            _parameterProvider = parameterProvider;
            _parameterConvertor = parameterConvertor;
        }

        public void Call()
        {
            var command = _commandProvider.Invoke();
            var parameter = _parameterProvider.Invoke();
            if (_parameterConvertor != null) parameter = _parameterConvertor.Invoke(parameter);

            // Execute runs only if a command was returned and CanExecute accepts the same
            // converted parameter; a null command does nothing.
            if (command?.CanExecute(parameter) ?? false) command?.Execute(parameter);
        }
    }
}
