/*
 * Handles + and - for Expression's parser. It decides from the token before it whether it adds or
 * subtracts two operands or signs one.
 */
using System.Collections.Generic;
using EvsaVex.Core.Expressive.Expressions;

namespace EvsaVex.Core.Expressive.Operators
{
    /// <summary>
    ///     + and -: binary after an operand, unary (e.g. -(x)) anywhere else.
    /// </summary>
    internal class SignOperator : IOperator
    {
        private readonly bool _minus;

        internal SignOperator(bool minus)
        {
            _minus = minus;
            Tags = new[] { minus ? "-" : "+" };
        }

        public string[] Tags { get; }

        public IExpression BuildExpression(Token previousToken, IExpression[] expressions, ExpressiveOptions options)
        {
            // One operand gives a unary sign node and two give Add or Subtract. The count follows
            // from the precedence chosen in GetPrecedence.
            if (expressions.Length == 1)
                return new UnaryExpression(_minus ? UnaryExpressionType.Minus : UnaryExpressionType.Plus, expressions[0]);
            return new BinaryExpression(_minus ? BinaryExpressionType.Subtract : BinaryExpressionType.Add, expressions[0], expressions[1], options);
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

        public OperatorPrecedence GetPrecedence(Token previousToken)
        {
            // A missing previous token, or one that does not end an operand, makes the sign Unary.
            // In 2 - 1 the 2 ends an operand, so the rank is Additive. At the start of the text,
            // or in 2 * -1, the rank is Unary.
            return previousToken != null && previousToken.EndsOperand ? OperatorPrecedence.Additive : OperatorPrecedence.Unary;
        }
    }
}
