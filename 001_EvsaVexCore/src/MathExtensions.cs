/*
 * Clamps doubles from above or below and converts doubles to decimal.
 */
using System;

namespace EvsaVex.Core
{
    public static class MathExtensions
    {
        public static double Cap(this double num, double max)
        {
            return num <= max ? num : max;
        }

        public static double LowerCap(this double num, double min)
        {
            return num >= min ? num : min;
        }

        /// <summary>
        /// Rounds to four places first, so 0.123456 becomes 0.1235m.
        /// </summary>
        public static decimal ToDecimal(this double d)
        {
            return Convert.ToDecimal(Math.Round(d, 4));
        }
    }
}
