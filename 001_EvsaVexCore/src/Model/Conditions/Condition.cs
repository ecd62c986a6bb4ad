/*
 * Provides the base for conditions evaluated against the game, plus two comparison helpers used by
 * ItemCondition and similar checks. The helpers apply a ConditionOperator to strings or to
 * integers, and return false for any operator they do not handle.
 */
using System;
using EvsaVex.Core.Calculation;

namespace EvsaVex.Core.Model.Conditions
{
    public abstract class Condition
    {
        public abstract bool Evaluate(Game game);
    }

    public static class ConditionExtensions
    {
        /// <summary>
        /// Comparison is ordinal and case-insensitive, so ordering follows character codes, not
        /// numeric value. For example, "10" counts as less than "9", and "Hall" equals "hall".
        /// </summary>
        public static bool Compare(string left, string right, ConditionOperator op)
        {
            switch (op)
            {
                case ConditionOperator.Equal:
                    return left.Equals(right, StringComparison.OrdinalIgnoreCase);
                case ConditionOperator.NotEqual:
                    return !left.Equals(right, StringComparison.OrdinalIgnoreCase);
                case ConditionOperator.GreaterThan:
                    return String.Compare(left, right, StringComparison.OrdinalIgnoreCase) > 0;
                case ConditionOperator.GreaterThanOrEqual:
                    return String.Compare(left, right, StringComparison.OrdinalIgnoreCase) >= 0;
                case ConditionOperator.LessThan:
                    return String.Compare(left, right, StringComparison.OrdinalIgnoreCase) < 0;
                case ConditionOperator.LessThanOrEqual:
                    return String.Compare(left, right, StringComparison.OrdinalIgnoreCase) <= 0;
            }

            // Reached only for an operator value not covered above.
            return false;
        }

        /// <summary>
        /// The integer counterpart, with plain numeric ordering; an unhandled operator again gives
        /// false.
        /// </summary>
        public static bool Compare(int left, int right, ConditionOperator op)
        {
            switch (op)
            {
                case ConditionOperator.Equal:
                    return left == right;
                case ConditionOperator.NotEqual:
                    return left != right;
                case ConditionOperator.GreaterThan:
                    return left > right;
                case ConditionOperator.GreaterThanOrEqual:
                    return left >= right;
                case ConditionOperator.LessThan:
                    return left < right;
                case ConditionOperator.LessThanOrEqual:
                    return left <= right;
            }

            return false;
        }
    }
}
