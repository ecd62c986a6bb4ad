/*
 * Reads a bracketed variable from the table passed to Evaluate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core.Expressive.Exceptions;

namespace EvsaVex.Core.Expressive.Expressions
{
    /// <summary>
    ///     [name]: reads the evaluation variables, ignoring case.
    /// </summary>
    internal class VariableExpression : IExpression
    {
        private readonly string _name;

        internal VariableExpression(string name)
        {
            _name = name;
        }

        public object Evaluate(IDictionary<string, object> variables)
        {
            // Keys match with case ignored, and the first match in enumeration order wins. A key
            // present with a null value yields null, while a null table or a missing key throws.
            if (variables != null)
            {
                foreach (var pair in variables.Where(v => string.Equals(v.Key, _name, StringComparison.OrdinalIgnoreCase)))
                    return pair.Value;
            }

            throw new ExpressiveException($"The variable '{_name}' has no value.");
        }
    }
}
