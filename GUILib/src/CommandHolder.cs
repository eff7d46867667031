/*
 * Caches one ICommand per property name taken from a lambda such as () => SaveCommand. A command
 * property's getter can therefore call GetOrCreateCommand on every read and still get back the
 * same DelegateCommand.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq.Expressions;

namespace GUILib
{
    public class CommandHolder
    {
        public ICommand GetOrCreateCommand<T>(Expression<Func<T>> commandNameExpression, Action<object> executeCommandAction, Func<bool> canExecutePredicate)
        {
            // Wraps the parameterless predicate so that it ignores the command parameter.
            return GetOrCreateCommand(commandNameExpression, (parameter) => executeCommandAction(parameter), (parameter) => canExecutePredicate());
        }
        public ICommand GetOrCreateCommand<T>(Expression<Func<T>> commandNameExpression, Action<object> executeCommandAction, Func<object, bool> canExecutePredicate)
        {
            var name = commandNameExpression.GetPropertyName();

            // The first call for a name wins, and later calls with different delegates still
            // return that first command.
            if (!_commands.ContainsKey(name))
            {
                var command = new DelegateCommand(executeCommandAction, canExecutePredicate);
                _commands.Add(name, command);
            }

            return _commands[name];
        }

        private Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();
    }
}
