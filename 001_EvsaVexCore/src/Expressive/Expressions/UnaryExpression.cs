using System;
using System.Collections.Generic;
using EvsaVex.Core.Expressive.Helpers;

namespace EvsaVex.Core.Expressive.Expressions
{
    /// <summary>
    ///   Represents a unary mathematical expression, e.g. -1, +2
    /// </summary>
    internal class UnaryExpression : IExpression
    {
        private readonly IExpression _expression;
        private readonly UnaryExpressionType _expressionType;

        /// <summary>
        ///   Initialises a new instance of the <see cref="UnaryExpression" /> class.
        /// </summary>
        internal UnaryExpression(UnaryExpressionType type, IExpression expression)
        {
            _expressionType = type;
            _expression = expression;
        }

        /// <summary>
        ///   Evaluates the expression using the specified variables.
        /// </summary>
        /// <param name = "variables">The variables to use in the expression evaluation.</param>
        public object Evaluate(IDictionary<string, object> variables)
        {
            switch (_expressionType)
            {
                // Unary plus goes through Numbers.Add with zero so the operand gets the same
                // numeric handling as a binary addition.
                case UnaryExpressionType.Plus:
                    return Numbers.Add(0, _expression.Evaluate(variables));

                // Unary minus is computed as zero minus the operand.
                case UnaryExpressionType.Minus:
                    return Numbers.Subtract(0, _expression.Evaluate(variables));

                case UnaryExpressionType.Not:
                    var result = _expression.Evaluate(variables);

                    // A null operand leaves the switch and yields null instead of throwing from
                    // Convert.ToBoolean.
                    if (result == null)
                        break;

                    if (result is bool)
                        return !(bool)result;

                    // Non-bool values are converted first; strings must read "true" or "false" or
                    // Convert throws.
                    return !Convert.ToBoolean(result);
            }

            // Reached for a null operand under Not, or for any unhandled expression type.
            return null;
        }
    }
}
