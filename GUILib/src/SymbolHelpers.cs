/*
 * Gets the member name from a lambda such as () => Foo, whose body must be a member access.
 */
using System;
using System.Linq.Expressions;

namespace GUILib
{
    public static class SymbolHelpers
    {
        public static string GetPropertyName<T>(this Expression<Func<T>> propertyExpression)
        {
            var memberExpression = (propertyExpression.Body as MemberExpression);
            return memberExpression.Member.Name;
        }
    }
}
