/*
 * Groups tokens for Expression's parser. On an opening bracket it pulls every token through the
 * matching closing bracket out of the queue, and the parser parses the inside on its own and uses
 * the result as one operand.
 */
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core.Expressive.Exceptions;
using EvsaVex.Core.Expressive.Expressions;

namespace EvsaVex.Core.Expressive.Operators
{
    /// <summary>
    ///     ( ... ): takes every token up to the matching closing bracket as one group.
    /// </summary>
    internal class ParenthesisOperator : IOperator
    {
        /// <summary>
        /// Both brackets are tags, so ) is known as an operator. Outside a captured group,
        /// ParseOperand's precedence check rejects it.
        /// </summary>
        public string[] Tags { get; } = { "(", ")" };

        /// <summary>
        /// The inner node is returned unchanged, so brackets add no node. Two expressions mean a
        /// bracket followed an operand, which is an error.
        /// </summary>
        public IExpression BuildExpression(Token previousToken, IExpression[] expressions, ExpressiveOptions options)
        {
            if (expressions.Length != 1)
                throw new ExpressiveException("Unexpected bracket.");
            return expressions[0];
        }

        public bool CanGetCaptiveTokens(Token previousToken, Token token, Queue<Token> remainingTokens)
        {
            return token.CurrentToken == "(";
        }

        public Token[] GetCaptiveTokens(Token previousToken, Token token, Queue<Token> remainingTokens)
        {
            var captive = new List<Token> { token };
            var depth = 1;
            // depth counts the open brackets. For ( a ( b ) ) it goes 1, 2, 1, 0 and stops after
            // the last ), so nested groups stay inside.
            while (depth > 0)
            {
                if (remainingTokens.Count == 0)
                    throw new ExpressiveException($"The bracket at {token.StartIndex} is not closed.");
                var next = remainingTokens.Dequeue();
                if (next.CurrentToken == "(") depth++;
                if (next.CurrentToken == ")") depth--;
                captive.Add(next);
            }

            return captive.ToArray();
        }

        public Token[] GetInnerCaptiveTokens(Token[] allCaptiveTokens)
        {
            // This drops the opening and closing brackets and leaves the inside, which is empty
            // for ().
            return allCaptiveTokens.Skip(1).Take(allCaptiveTokens.Length - 2).ToArray();
        }

        public OperatorPrecedence GetPrecedence(Token previousToken)
        {
            return OperatorPrecedence.Parenthesis;
        }
    }
}
