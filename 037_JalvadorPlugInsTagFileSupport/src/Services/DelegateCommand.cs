/*
 * Provides two ICommand implementations that store a delegate and run it from Execute. The generic
 * one passes the command parameter cast to T, and the other ignores the parameter. CanExecute
 * returns a flag fixed at construction, true unless the two-argument constructor passes false,
 * whatever parameter is given.
 */
using System;
using System.Windows.Input;

namespace Jalvador.PlugIns.TagFileSupport.Services
{
    public class DelegateCommand<T> : ICommand
    {
        public event EventHandler CanExecuteChanged;

        private Action<T> _executeAction;
        /// <summary>
        /// Default true, so commands built with the one-argument constructor are always executable.
        /// </summary>
        private bool _canExecute = true;

        public DelegateCommand(Action<T> action)
        {
            _executeAction = action;
        }

        public DelegateCommand(Action<T> action, bool canExecute)
        {
            _executeAction = action;
            _canExecute = canExecute;
        }

        private void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        public void Execute(object parameter)
        {
            // A parameter that is not a T makes the cast throw before the action runs. When the
            // stored action is null, nothing is invoked.
            _executeAction?.Invoke((T)parameter);
        }
    }

    public class DelegateCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        private Action _executeAction;
        private bool _canExecute = true;

        public DelegateCommand(Action action)
        {
            _executeAction = action;
        }

        public DelegateCommand(Action action, bool canExecute)
        {
            _executeAction = action;
            _canExecute = canExecute;
        }

        private void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        public void Execute(object parameter)
        {
            // The parameter is not used; only the stored action runs, if it is not null.
            _executeAction?.Invoke();
        }
    }
}
