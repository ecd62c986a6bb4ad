/*
 * The parser entry for not and !, which wraps the single operand Expression reads after it in a
 * Not UnaryExpression.
 */
using System.Collections.Generic;
using EvsaVex.Core.Expressive.Exceptions;
using EvsaVex.Core.Expressive.Expressions;

namespace EvsaVex.Core.Expressive.Operators
{
    /// <summary>
    ///     not and !: negates everything up to the next and/or, so not [a] = 1 is not ([a] = 1).
    /// </summary>
    internal class NotOperator : IOperator
    {
        public string[] Tags { get; } = { "not", "!" };

        public IExpression BuildExpression(Token previousToken, IExpression[] expressions, ExpressiveOptions options)
        {
            // After an operand, not is taken as a binary operator and receives two values, which
            // this check rejects.
            if (expressions.Length != 1)
                throw new ExpressiveException("'not' takes one value.");
            return new UnaryExpression(UnaryExpressionType.Not, expressions[0]);
        }

        public bool CanGetCaptiveTokens(Token previousToken, Token token, Queue<Token> remainingTokens)
        {
            return false;
        }

        public Token[] GetCaptiveTokens(Token previousToken, Token token, Queue<Token> remainingTokens)
        {
            return new[] { token };
        }

        public Token[] GetInnerCaptiveTokens(Token[] allCaptiveTokens)
        {
            return new Token[0];
        }

        /// <summary>
        /// Not ranks between And and Equality. ParseOperand reads the negated operand with this
        /// rank as its minimum, so comparisons and arithmetic join it and and/or end it.
        /// </summary>
        public OperatorPrecedence GetPrecedence(Token previousToken)
        {
            return OperatorPrecedence.Not;
        }
    }
}
