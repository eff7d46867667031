/*
 * Adapts an execute delegate and a can-execute predicate to ICommand, passing the command
 * parameter to each of them.
 */
using System;
using System.Windows.Input;

namespace GUILib
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _executeAction;
        private readonly Func<object, bool> _canExecutePredicate;

        public DelegateCommand(Action<object> executeAction, Func<object, bool> canExecutePredicate)
        {
            _executeAction = executeAction;
            _canExecutePredicate = canExecutePredicate;
        }

        public void Execute(object parameter)
        {
            _executeAction(parameter);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecutePredicate(parameter);
        }

        /// <summary>
        /// Handlers go straight onto CommandManager.RequerySuggested, so WPF re-queries CanExecute
        /// on its own triggers; this class offers no method to raise the event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
