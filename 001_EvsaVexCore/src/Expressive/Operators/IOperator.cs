/*
 * Contract for a parser operator. Tags gives the text forms it matches. The captive-token methods
 * decide which following tokens it takes from the queue and return them. BuildExpression turns
 * operands into a node, and precedence may depend on the previous token.
 */
using System.Collections.Generic;
using EvsaVex.Core.Expressive.Expressions;

namespace EvsaVex.Core.Expressive.Operators
{
    internal interface IOperator
    {
        string[] Tags { get; }

        IExpression BuildExpression(Token previousToken, IExpression[] expressions, ExpressiveOptions options);

        bool CanGetCaptiveTokens(Token previousToken, Token token, Queue<Token> remainingTokens);

        Token[] GetCaptiveTokens(Token previousToken, Token token, Queue<Token> remainingTokens);

        Token[] GetInnerCaptiveTokens(Token[] allCaptiveTokens);

        OperatorPrecedence GetPrecedence(Token previousToken);
    }
}
