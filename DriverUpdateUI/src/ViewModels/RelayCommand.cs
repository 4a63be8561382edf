/*
 * Adapts an Action<object> and an optional Predicate<object> to ICommand. The constructor rejects
 * a null action, CanExecute returns true when no predicate was given, and Execute passes the
 * parameter to the action. CanExecuteChanged is routed to CommandManager.RequerySuggested, so WPF
 * asks CanExecute again whenever the command manager suggests a requery; the command never raises
 * the event itself.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace DriverUpdateUI.ViewModels
{
    public class RelayCommand : ICommand
    {
        #region Fields

        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;

        #endregion // Fields

        #region Constructors

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion // Constructors

        #region ICommand Members

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        #endregion // ICommand Members
    }
}
