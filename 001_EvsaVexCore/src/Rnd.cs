/*
 * Draws bounded random numbers from one shared Random instance.
 */
using System;

namespace EvsaVex.Core
{
    public static class Rnd
    {
        private static Random _rnd = new Random();

        public static int WholeNumber(int max)
        {
            return _rnd.Next(max);
        }

        /// <summary>
        /// max is rounded first, so 4.6 yields 0 through 4.
        /// </summary>
        public static double WholeNumber(double max)
        {
            return _rnd.Next((int)Math.Round(max));
        }

        public static double Double(double max)
        {
            return _rnd.NextDouble() * max;
        }

        public static decimal Decimal(decimal max)
        {
            // Yields max times a fraction rounded to four places.
            return Convert.ToDecimal(Math.Round(_rnd.NextDouble(), 4)) * max;
        }
    }
}
