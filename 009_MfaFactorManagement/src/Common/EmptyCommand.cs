/*
 * Adapts a parameterless action, with an optional predicate, to the WPF ICommand contract so a
 * view model can bind it to buttons.
 */
using System;
using System.Windows.Input;

namespace MfaFactorManagement.Common
{
    public class EmptyCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;
        readonly Predicate<object> targetCanExecuteMethod;
        readonly Action targetExecuteMethod;

        public EmptyCommand(Action executeMethod, Predicate<object> canExecuteMethod = null)
        {
            this.targetExecuteMethod = executeMethod;
            this.targetCanExecuteMethod = canExecuteMethod;
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always executable; with one, the command
            // parameter goes to the predicate even though Execute ignores it.
            if (this.targetCanExecuteMethod != null)
            {
                return targetCanExecuteMethod(parameter);
            }

            return true;
        }

        public void Execute(object parameter)
        {
            if (this.targetExecuteMethod != null)
            {
                targetExecuteMethod();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            // Bound controls re-query CanExecute when this event fires, so callers raise it after
            // the predicate's inputs change.
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }
}
