/*
 * Calls a registered function as one node of the tree and passes it the argument nodes
 * unevaluated, so the function decides which of them to evaluate and when.
 */
using System.Collections.Generic;
using EvsaVex.Core.Expressive.Functions;

namespace EvsaVex.Core.Expressive.Expressions
{
    /// <summary>
    ///     name(args): hands the unevaluated arguments to a registered function.
    /// </summary>
    internal class FunctionExpression : IExpression
    {
        private readonly IFunction _function;
        private readonly IExpression[] _parameters;
        private readonly ExpressiveOptions _options;

        internal FunctionExpression(IFunction function, IExpression[] parameters, ExpressiveOptions options)
        {
            _function = function;
            _parameters = parameters;
            _options = options;
        }

        public object Evaluate(IDictionary<string, object> variables)
        {
            // The table is stored on the function object before each call, and one object serves
            // every call of that name in the tree.
            _function.Variables = variables;
            return _function.Evaluate(_parameters, _options);
        }
    }
}
