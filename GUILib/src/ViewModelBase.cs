/*
 * A base view model that raises PropertyChanged either from a string name or from a lambda, and
 * gives subclasses a command cache per instance.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace GUILib
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        private CommandHolder _commandHolder = new CommandHolder();

        #region Property changed support
        public event PropertyChangedEventHandler PropertyChanged;

        protected void InvokePropertyChanged(PropertyChangedEventArgs e)
        {
            // The null-conditional call does nothing when no one has subscribed.
            this.PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The lambda body must be a member access such as () =&gt; Title, and the name is
        /// extracted the same way as in SymbolHelpers.GetPropertyName.
        /// </summary>
        protected void InvokePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var memberExpression = (propertyExpression.Body as MemberExpression);
            var propertyName = memberExpression.Member.Name;
            InvokePropertyChanged(new PropertyChangedEventArgs(propertyName));

        }

        /// <summary>
        /// Raises the event from a plain string name, for callers that don't pass a lambda.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        /// <summary>
        /// Holds commands for this targeted viewmodel.
        /// </summary>
        protected CommandHolder Commands => _commandHolder ?? (_commandHolder = new CommandHolder());
    }
}
