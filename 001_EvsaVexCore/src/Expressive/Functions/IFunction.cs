using System.Collections.Generic;
using EvsaVex.Core.Expressive.Expressions;

namespace EvsaVex.Core.Expressive.Functions
{
    /// <summary>
    ///     Function Interface
    /// </summary>
    public interface IFunction
    {
        /// <summary>
        ///     Var table
        /// </summary>
        IDictionary<string, object> Variables { get; set; }

        /// <summary>
        ///     Name of the function
        /// </summary>
        string Name { get; }

        /// <summary>
        ///     Evaluates a function.
        /// </summary>
        /// <param name="parameters">
        ///     Function parameters as <see cref="IExpression" /> tree
        /// </param>
        /// <param name="options">Expression options</param>
        /// <returns>Dynamic type that has been evaluated.</returns>
        object Evaluate(IExpression[] parameters, ExpressiveOptions options);
    }
}
