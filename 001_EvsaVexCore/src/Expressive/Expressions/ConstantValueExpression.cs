/*
 * Holds a literal parsed from the text, with its kind in Type, and returns that same value on
 * every evaluation without looking at the variables.
 */
using System.Collections.Generic;

namespace EvsaVex.Core.Expressive.Expressions
{
    /// <summary>
    ///     A literal: number, text or boolean.
    /// </summary>
    internal class ConstantValueExpression : IExpression
    {
        private readonly object _value;

        internal ConstantValueExpressionType Type { get; }

        internal ConstantValueExpression(ConstantValueExpressionType type, object value)
        {
            Type = type;
            _value = value;
        }

        public object Evaluate(IDictionary<string, object> variables)
        {
            return _value;
        }
    }
}
