/*
 * Registers cap(value, max) with exactly two arguments. Both are converted to decimal and the
 * smaller is returned, so cap(12, 10) gives 10 and cap(7, 10) gives 7.
 */
using System;
using EvsaVex.Core.Expressive;
using EvsaVex.Core.Expressive.Expressions;
using EvsaVex.Core.Expressive.Functions;

namespace EvsaVex.Core.Calculation.Functions
{
    public class CapFunction : FunctionBase
    {
        public override string Name => "cap";

        public override object Evaluate(IExpression[] parameters, ExpressiveOptions options)
        {
            ValidateParameterCount(parameters, 2, 2);

            var value = Convert.ToDecimal(parameters[0].Evaluate(Variables));
            var max = Convert.ToDecimal(parameters[1].Evaluate(Variables));

            if (value > max)
                return max;

            return value;
        }
    }
}
