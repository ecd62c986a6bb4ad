using System.Collections.Generic;

namespace EvsaVex.Core.Expressive.Expressions
{
    /// <summary>
    ///     Expression Interace
    /// </summary>
    public interface IExpression
    {
        /// <summary>
        ///     Evaluates the expression.
        /// </summary>
        /// <param name="variables">Variables</param>
        /// <returns>Dynamic type that has been evaluated. </returns>
        object Evaluate(IDictionary<string, object> variables);
    }
}
