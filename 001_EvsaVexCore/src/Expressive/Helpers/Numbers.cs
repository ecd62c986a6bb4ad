using System;
using System.Globalization;

namespace EvsaVex.Core.Expressive.Helpers
{
    /// <summary>
    ///     Arithmetic across int, long, decimal and double. Whole numbers stay whole (int, or long
    ///     when a long takes part or the result outgrows int), a decimal makes the result decimal and
    ///     a double makes it double. Text that reads as a number counts as that number.
    /// </summary>
    internal static class Numbers
    {
        internal static object Add(object a, object b)
        {
            if ((a is string || b is string) && !(IsNumber(a) && IsNumber(b)))
                return string.Concat(a, b);
            return Apply(a, b, (x, y) => x + y, (x, y) => x + y, (x, y) => x + y);
        }

        internal static object Subtract(object a, object b)
        {
            return Apply(a, b, (x, y) => x - y, (x, y) => x - y, (x, y) => x - y);
        }

        internal static object Multiply(object a, object b)
        {
            return Apply(a, b, (x, y) => x * y, (x, y) => x * y, (x, y) => x * y);
        }

        /// <summary>
        ///     Two whole numbers divide as doubles, so 1 / 3 is a fraction. A zero divisor is an
        ///     expression error.
        /// </summary>
        internal static object Divide(object a, object b)
        {
            var divisor = ToNumber(b);
            if (divisor != null && Convert.ToDouble(divisor, CultureInfo.InvariantCulture) == 0)
                throw new Exceptions.ExpressiveException("Division by zero.");
            return Apply(a, b, null, (x, y) => x / y, (x, y) => x / y);
        }

        internal static object Modulus(object a, object b)
        {
            return Apply(a, b, (x, y) => x % y, (x, y) => x % y, (x, y) => x % y);
        }

        internal static bool IsNumber(object value)
        {
            return ToNumber(value) != null;
        }

        /// <summary>
        ///     The value as int, long, decimal or double, or null when it is no number.
        /// </summary>
        internal static object ToNumber(object value)
        {
            switch (value)
            {
                case int _:
                case long _:
                case decimal _:
                case double _:
                    return value;
                case string s:
                    if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)) return i;
                    if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
                    if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var d)) return d;
                    return null;
                default:
                    return null;
            }
        }

        private static object Apply(object a, object b, Func<long, long, long> whole, Func<decimal, decimal, decimal> fraction, Func<double, double, double> real)
        {
            var x = ToNumber(a);
            var y = ToNumber(b);
            if (x == null || y == null)
                throw new Exceptions.ExpressiveException($"Cannot calculate with '{a}' and '{b}'.");

            if (x is double || y is double || (whole == null && !(x is decimal) && !(y is decimal)))
                return real(Convert.ToDouble(x, CultureInfo.InvariantCulture), Convert.ToDouble(y, CultureInfo.InvariantCulture));
            if (x is decimal || y is decimal)
                return fraction(Convert.ToDecimal(x, CultureInfo.InvariantCulture), Convert.ToDecimal(y, CultureInfo.InvariantCulture));

            var result = whole(Convert.ToInt64(x), Convert.ToInt64(y));
            if (x is long || y is long || result > int.MaxValue || result < int.MinValue)
                return result;
            return (int)result;
        }
    }
}
