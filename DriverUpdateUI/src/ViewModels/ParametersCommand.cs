/*
 * Wraps a Func<T, K> as a WPF command: it is enabled only while Function is set, Execute casts the
 * parameter to T and drops the result, and CanExecuteChanged follows
 * CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;

namespace DriverUpdateUI.ViewModels
{
    public class ParametersCommand<T, K> : ICommand
    {
        public Func<T, K> Function { get; set; }

        public bool CanExecute(object parameter)
        {
            return Function != null;
        }

        public void Execute(object parameter)
        {
            if (Function != null)
            {

                Function.Invoke((T)parameter);
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
