/*
 * Adapts an action that takes the command parameter, with an optional predicate, to the WPF
 * ICommand contract so bound controls can pass their CommandParameter through.
 */
using System;
using System.Windows.Input;

namespace MfaFactorManagement.Common
{
    public class SingleParamCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;
        readonly Predicate<object> targetCanExecuteMethod;
        readonly Action<object> targetExecuteMethod;

        public SingleParamCommand(Action<object> executeMethod, Predicate<object> canExecuteMethod = null)
        {
            this.targetExecuteMethod = executeMethod;
            this.targetCanExecuteMethod = canExecuteMethod;
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate means the command is always executable.
            if (this.targetCanExecuteMethod != null)
            {
                return targetCanExecuteMethod(parameter);
            }

            return true;
        }

        public void Execute(object parameter)
        {
            // A null action makes Execute do nothing, while CanExecute may still return true.
            if (this.targetExecuteMethod != null)
            {
                targetExecuteMethod(parameter);
            }
        }

        public void RaiseCanExecuteChanged()
        {
            // Raise this after the predicate's inputs change so bound controls re-query
            // CanExecute.
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }
}
