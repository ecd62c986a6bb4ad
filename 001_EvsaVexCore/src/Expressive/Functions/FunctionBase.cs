using System.Collections.Generic;
using EvsaVex.Core.Expressive.Exceptions;
using EvsaVex.Core.Expressive.Expressions;

namespace EvsaVex.Core.Expressive.Functions
{
    /// <summary>
    ///     Base for functions that only need the variable table and a parameter count check.
    /// </summary>
    public abstract class FunctionBase : IFunction
    {
        public IDictionary<string, object> Variables { get; set; }

        public abstract string Name { get; }

        public abstract object Evaluate(IExpression[] parameters, ExpressiveOptions options);

        /// <summary>
        ///     Throws unless there are between minimum and expected parameters; a negative
        ///     expected means no upper limit.
        /// </summary>
        protected void ValidateParameterCount(IExpression[] parameters, int expected, int minimum)
        {
            if (expected >= 0 && parameters.Length > expected)
                throw new ExpressiveException($"{Name}() takes at most {expected} parameter(s).");
            if (parameters.Length < minimum)
                throw new ExpressiveException($"{Name}() takes at least {minimum} parameter(s).");
        }
    }
}
