/*
 * Untyped version of the generic relay command: the parameter is passed through as object.
 * Subscriptions to CanExecuteChanged are dropped, so the enabled state is never re-queried after
 * the change event.
 */
using System;
using System.Windows.Input;


#pragma warning disable CS0067

namespace SyroVel.PL.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate means the command is always enabled.
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(object parameter)
        {
            // No null check, so the execute delegate must be supplied at construction.
            _execute(parameter);
        }
    }
}
