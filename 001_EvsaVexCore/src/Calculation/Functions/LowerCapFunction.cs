/*
 * Registers lowercap(value, min) with exactly two arguments. Both are converted to decimal and the
 * larger is returned, so lowercap(-3, 0) gives 0 and lowercap(4, 0) gives 4.
 */
using System;
using EvsaVex.Core.Expressive;
using EvsaVex.Core.Expressive.Expressions;
using EvsaVex.Core.Expressive.Functions;

namespace EvsaVex.Core.Calculation.Functions
{
    public class LowerCapFunction : FunctionBase
    {
        public override string Name => "lowercap";

        public override object Evaluate(IExpression[] parameters, ExpressiveOptions options)
        {
            ValidateParameterCount(parameters, 2, 2);

            var value = Convert.ToDecimal(parameters[0].Evaluate(Variables));
            var min = Convert.ToDecimal(parameters[1].Evaluate(Variables));

            if (value < min)
                return min;

            return value;
        }
    }
}
