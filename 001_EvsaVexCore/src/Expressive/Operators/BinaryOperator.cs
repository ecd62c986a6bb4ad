/*
 * Describes one two-operand operator for Expression's parser: its tags, a fixed precedence, and
 * the BinaryExpression of its type that it builds from the left and right nodes.
 */
using System.Collections.Generic;
using EvsaVex.Core.Expressive.Exceptions;
using EvsaVex.Core.Expressive.Expressions;

namespace EvsaVex.Core.Expressive.Operators
{
    /// <summary>
    ///     An operator that stands between two operands, e.g. and, =, &lt;=, *.
    /// </summary>
    internal class BinaryOperator : IOperator
    {
        private readonly BinaryExpressionType _type;
        private readonly OperatorPrecedence _precedence;

        internal BinaryOperator(BinaryExpressionType type, OperatorPrecedence precedence, params string[] tags)
        {
            _type = type;
            _precedence = precedence;
            Tags = tags;
        }

        public string[] Tags { get; }

        public IExpression BuildExpression(Token previousToken, IExpression[] expressions, ExpressiveOptions options)
        {
            // Any count other than two is rejected, and the message names the first tag, for
            // example 'or' for both or and ||.
            if (expressions.Length != 2)
                throw new ExpressiveException($"'{Tags[0]}' needs a value on each side.");
            return new BinaryExpression(_type, expressions[0], expressions[1], options);
        }

        /// <summary>
        /// A binary operator never captures tokens. Where a value belongs, it falls through to
        /// ParseOperand's precedence check and is rejected there.
        /// </summary>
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
        /// The rank is the same whatever precedes the operator, unlike SignOperator.
        /// </summary>
        public OperatorPrecedence GetPrecedence(Token previousToken)
        {
            return _precedence;
        }
    }
}
