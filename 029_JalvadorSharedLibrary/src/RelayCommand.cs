/*
 * Wraps a delegate as a WPF ICommand. Execute hands the parameter straight to the action, and
 * CanExecute asks the optional predicate. Change notification is not raised by the command itself
 * but comes from CommandManager.RequerySuggested.
 */
#region

using System;
using System.Windows.Input;

#endregion

namespace Jalvador.SharedLibrary
{
    public class RelayCommand : ICommand
    {
        #region Fields

        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Commands built this way have no predicate, so they are always executable.
        /// </summary>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }


        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // The action is required; the predicate may be null.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            // A null predicate means the command is always enabled.
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Handlers join the global CommandManager event, so WPF re-queries CanExecute whenever it
        /// suggests a requery; this class never raises the event on its own.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
        #endregion
    }
}
