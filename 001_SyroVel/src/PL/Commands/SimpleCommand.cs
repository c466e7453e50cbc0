/*
 * Command built from two optional, replaceable delegates. Both may be null: CanExecute then
 * returns true and Execute does nothing. The CanExecuteChanged accessors discard handlers, so
 * swapping a delegate later does not notify bound controls.
 */
using System;
using System.Windows.Input;


#pragma warning disable CS0067

namespace SyroVel.PL.Commands
{
    public class SimpleCommand : ICommand
    {
        public SimpleCommand(Func<object, bool> canExecute = null, Action<object> execute = null)
        {
            this.CanExecuteDelegate = canExecute;
            this.ExecuteDelegate = execute;
        }

        /// <summary>
        /// Settable after construction; the new delegate is used on the next call.
        /// </summary>
        public Func<object, bool> CanExecuteDelegate { get; set; }

        public Action<object> ExecuteDelegate { get; set; }

        public bool CanExecute(object parameter)
        {
            if (this.CanExecuteDelegate != null)
            {
                return this.CanExecuteDelegate(parameter);
            }

            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(object parameter)
        {
            // A missing delegate makes Execute a silent no-op rather than an error.
            if (ExecuteDelegate != null)
            {
                this.ExecuteDelegate(parameter);
            }
        }
    }
}
