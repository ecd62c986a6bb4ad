/*
 * Evaluates one two-operand node of the tree, always evaluating the left side first. and/or
 * short-circuit, the comparisons go through Compare, which returns null for values it cannot
 * compare, and arithmetic is handed to Numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using EvsaVex.Core.Expressive.Exceptions;
using EvsaVex.Core.Expressive.Helpers;

namespace EvsaVex.Core.Expressive.Expressions
{
    /// <summary>
    ///     Two operands and an operator. And and Or evaluate the right side only when needed.
    /// </summary>
    internal class BinaryExpression : IExpression
    {
        private readonly BinaryExpressionType _type;
        private readonly IExpression _left;
        private readonly IExpression _right;
        private readonly ExpressiveOptions _options;

        internal BinaryExpression(BinaryExpressionType type, IExpression left, IExpression right, ExpressiveOptions options)
        {
            _type = type;
            _left = left;
            _right = right;
            _options = options;
        }

        public object Evaluate(IDictionary<string, object> variables)
        {
            var left = _left.Evaluate(variables);
            switch (_type)
            {
                case BinaryExpressionType.And:
                    // false and [x] never reads [x], so a missing variable there raises no error.
                    return ToBoolean(left) && ToBoolean(_right.Evaluate(variables));
                case BinaryExpressionType.Or:
                    return ToBoolean(left) || ToBoolean(_right.Evaluate(variables));
            }

            var right = _right.Evaluate(variables);
            switch (_type)
            {
                // Compare returns an int?, and a null result makes = and every ordering test false
                // but != true. For example, 'abc' = true is false and 'abc' != true is true.
                case BinaryExpressionType.Equal:
                    return Compare(left, right) == 0;
                case BinaryExpressionType.NotEqual:
                    return Compare(left, right) != 0;
                case BinaryExpressionType.LessThan:
                    return Compare(left, right) < 0;
                case BinaryExpressionType.LessThanOrEqual:
                    return Compare(left, right) <= 0;
                case BinaryExpressionType.GreaterThan:
                    return Compare(left, right) > 0;
                case BinaryExpressionType.GreaterThanOrEqual:
                    return Compare(left, right) >= 0;
                case BinaryExpressionType.Add:
                    return Numbers.Add(left, right);
                case BinaryExpressionType.Subtract:
                    return Numbers.Subtract(left, right);
                case BinaryExpressionType.Multiply:
                    return Numbers.Multiply(left, right);
                case BinaryExpressionType.Divide:
                    return Numbers.Divide(left, right);
                case BinaryExpressionType.Modulus:
                    return Numbers.Modulus(left, right);
            }

            throw new ExpressiveException($"The operator {_type} is not supported.");
        }

        private static bool ToBoolean(object value)
        {
            // null counts as false. Other values go through Convert.ToBoolean, so 0 is false and
            // any other number is true, while text must read true or false in any case or the
            // conversion throws FormatException.
            return value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///     Numbers compare by value across types, text (also against a number that it does not
        ///     read as) by its letters; null when the two can't be compared.
        /// </summary>
        private int? Compare(object left, object right)
        {
            // Two nulls are equal; null against a value has no order.
            if (left == null || right == null)
                return left == right ? 0 : null;

            var x = Numbers.ToNumber(left);
            var y = Numbers.ToNumber(right);
            // Text that reads as a number compares by value against an actual number, so '10' = 10
            // is true. Two texts still compare by their letters, so '10' < '9' is true.
            if (x != null && y != null && !(left is string && right is string))
            {
                // A double on either side makes the comparison use doubles. Otherwise int, long
                // and decimal all fit decimal, so 1 = 1.0 is true.
                if (x is double || y is double)
                    return Convert.ToDouble(x, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(y, CultureInfo.InvariantCulture));
                return Convert.ToDecimal(x, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(y, CultureInfo.InvariantCulture));
            }

            // A bool only matches a value whose text reads as a boolean. true = 'True' is true,
            // while true = 1 gives null.
            if (left is bool || right is bool)
            {
                if (bool.TryParse(Convert.ToString(left, CultureInfo.InvariantCulture), out var a) &&
                    bool.TryParse(Convert.ToString(right, CultureInfo.InvariantCulture), out var b))
                    return a.CompareTo(b);
                return null;
            }

            // Everything else compares by its invariant text, ordinally, with case ignored only
            // under ExpressiveOptions.IgnoreCase.
            var comparison = _options.HasFlag(ExpressiveOptions.IgnoreCase) ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return string.Compare(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture), comparison);
        }
    }
}
