/*
 * Wraps two delegates as a WPF command whose parameter is cast to T before use. The
 * CanExecuteChanged accessors discard handlers, so bound controls never get a change signal and
 * the enabled state is not re-queried.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;


#pragma warning disable CS0067

namespace SyroVel.PL.Commands
{
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public RelayCommand(Action<T> execute) : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

#region ICommand Members

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled. The cast throws if the parameter is
            // not a T, including null when T is a value type.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(object parameter)
        {
            // Casts the same way as CanExecute; a null execute delegate throws here.
            _execute((T)parameter);
        }

#endregion ICommand Members
    }
}
