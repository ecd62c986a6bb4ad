/*
 * Turns an expression text into a tree of IExpression nodes and evaluates that tree against a
 * table of variables. Tokenise splits the text with one regex. Parse then works through the tokens
 * by precedence: ParseOperation handles chains of operators, ParseOperand handles single values,
 * bracket groups, unary signs and not, ParseFunction handles calls, and ParseValue handles
 * literals and variables. Each operator object in the shared tables supplies its own precedence
 * and builds its own node. The tree is built on the first Evaluate and cached in _compiled, and
 * functions are looked up while parsing, so they must be registered before that first call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using EvsaVex.Core.Expressive.Exceptions;
using EvsaVex.Core.Expressive.Expressions;
using EvsaVex.Core.Expressive.Functions;
using EvsaVex.Core.Expressive.Operators;

namespace EvsaVex.Core.Expressive
{
    /// <summary>
    ///     Parses an expression text on first evaluation and evaluates it against a variable table.
    ///     Understands and/or/not (&amp;&amp; || !), = == != &lt;&gt; &lt; &lt;= &gt; &gt;=, + - * / %,
    ///     brackets, 'text' (with '' for an apostrophe), true/false, numbers, [variable], @id, #tag and calls of registered
    ///     functions.
    /// </summary>
    public class Expression
    {
        /// <summary>
        /// At each position the alternatives are tried in order: whitespace, quoted text with ''
        /// kept inside, [variable], @ or # ids, numbers with an optional fraction, and words. The
        /// two-character operators come before the single characters, so &lt;= is one token and not
        /// &lt; followed by =. No alternative can match an empty string, so each match moves the
        /// tokeniser forward.
        /// </summary>
        private static readonly Regex TokenRx = new Regex(
            @"\s+|'(?:[^']|'')*'|\[[^\]]*\]|[@#][a-zæøåA-ZÆØÅ0-9._]+|\d+(\.\d+)?|[a-zæøåA-ZÆØÅ_][a-zæøåA-ZÆØÅ0-9._]*|&&|\|\||==|!=|<>|<=|>=|[=<>+\-*/%!(),]",
            RegexOptions.Compiled);

        /// <summary>
        /// The + and - operators come from the two SignOperator entries, which act as add and
        /// subtract after an operand and as a sign elsewhere.
        /// </summary>
        private static readonly IOperator[] Operators =
        {
            new BinaryOperator(BinaryExpressionType.Or, OperatorPrecedence.Or, "or", "||"),
            new BinaryOperator(BinaryExpressionType.And, OperatorPrecedence.And, "and", "&&"),
            new BinaryOperator(BinaryExpressionType.Equal, OperatorPrecedence.Equality, "=", "=="),
            new BinaryOperator(BinaryExpressionType.NotEqual, OperatorPrecedence.Equality, "!=", "<>"),
            new BinaryOperator(BinaryExpressionType.LessThan, OperatorPrecedence.Relational, "<"),
            new BinaryOperator(BinaryExpressionType.LessThanOrEqual, OperatorPrecedence.Relational, "<="),
            new BinaryOperator(BinaryExpressionType.GreaterThan, OperatorPrecedence.Relational, ">"),
            new BinaryOperator(BinaryExpressionType.GreaterThanOrEqual, OperatorPrecedence.Relational, ">="),
            new BinaryOperator(BinaryExpressionType.Multiply, OperatorPrecedence.Multiplicative, "*"),
            new BinaryOperator(BinaryExpressionType.Divide, OperatorPrecedence.Multiplicative, "/"),
            new BinaryOperator(BinaryExpressionType.Modulus, OperatorPrecedence.Multiplicative, "%"),
            new SignOperator(false),
            new SignOperator(true),
            new NotOperator(),
            new ParenthesisOperator()
        };

        /// <summary>
        /// Every tag maps to its operator with case ignored, so AND and Or work as well as and. A
        /// tag listed twice would make ToDictionary throw while the type initialises.
        /// </summary>
        private static readonly Dictionary<string, IOperator> OperatorsByTag = Operators
            .SelectMany(o => o.Tags.Select(t => new KeyValuePair<string, IOperator>(t, o)))
            .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);

        private readonly string _expression;
        private readonly ExpressiveOptions _options;
        /// <summary>
        /// The function registry is keyed by name with case ignored.
        /// </summary>
        private readonly Dictionary<string, IFunction> _functions = new Dictionary<string, IFunction>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// This stays null until a parse succeeds. A parse that throws leaves it null, so the next
        /// Evaluate parses again.
        /// </summary>
        private IExpression _compiled;

        public Expression(string expression, ExpressiveOptions options)
        {
            _expression = expression;
            _options = options;
        }

        public void RegisterFunction(IFunction function)
        {
            // Registering a name that already exists, in any letter case, replaces the earlier
            // function.
            _functions[function.Name] = function;
        }

        public object Evaluate(IDictionary<string, object> variables)
        {
            // Parsing here rather than in the constructor means a syntax error surfaces on the
            // first Evaluate. Functions registered after the tree is built do not reach it,
            // because the tree keeps the instances it found while parsing.
            if (_compiled == null)
                _compiled = Parse(Tokenise(_expression));
            return _compiled.Evaluate(variables);
        }

        private static Token[] Tokenise(string text)
        {
            var tokens = new List<Token>();
            var index = 0;
            while (index < text.Length)
            {
                // Match finds the next match at or after index. A match that starts later means
                // the character at index fits no alternative, for example a lone & or $.
                var match = TokenRx.Match(text, index);
                if (!match.Success || match.Index != index)
                    throw new ExpressiveException($"Unexpected character '{text[index]}' at {index}.");
                // Whitespace is consumed but not kept, so spacing never reaches the parser.
                // StartIndex keeps the offset into the original text for use in error messages.
                if (!string.IsNullOrWhiteSpace(match.Value))
                    tokens.Add(new Token(match.Value, index));
                index += match.Length;
            }

            return tokens.ToArray();
        }

        private IExpression Parse(Token[] tokens)
        {
            if (tokens.Length == 0)
                throw new ExpressiveException("An empty expression has no value.");
            var queue = new Queue<Token>(tokens);
            Token previous = null;
            // previous tracks the last consumed token, so SignOperator can tell a binary minus
            // from a unary one. It starts as null, which makes a leading sign unary.
            var expression = ParseOperation(queue, ref previous, 0);
            if (queue.Count > 0)
                throw new ExpressiveException($"Unexpected '{queue.Peek().CurrentToken}' at {queue.Peek().StartIndex}.");
            return expression;
        }

        /// <summary>
        ///     Reads an operand, then every operator binding at least as tight as minimum with the
        ///     operand to its right.
        /// </summary>
        private IExpression ParseOperation(Queue<Token> queue, ref Token previous, int minimum)
        {
            var left = ParseOperand(queue, ref previous);
            while (queue.Count > 0)
            {
                var token = queue.Peek();
                // This throws when a non-operator follows an operand, such as the second value in
                // 1 2 or a comma outside a function call.
                if (!OperatorsByTag.TryGetValue(token.CurrentToken, out var op))
                    throw new ExpressiveException($"Unexpected '{token.CurrentToken}' at {token.StartIndex}.");
                // The precedence is asked with the token before the operator, which is the end of
                // the left operand, so + and - report Additive here.
                var precedence = (int)op.GetPrecedence(previous);
                // A looser operator belongs to an outer call. For 1 + 2 * 3, the outer call reads
                // 1 and +, then the inner call with minimum 6 reads 2 and takes * (rank 6), giving
                // 1 + (2 * 3).
                if (precedence < minimum)
                    break;

                queue.Dequeue();
                // before keeps the token left of the operator for BuildExpression. previous
                // becomes the operator itself, so a sign right after it, as in 2 * -3, reads as
                // unary.
                var before = previous;
                previous = token;
                // Using the operator's precedence + 1 as the minimum makes operators of equal rank
                // group to the left. In 1 - 2 - 3 the inner call stops at the second -, giving (1
                // - 2) - 3.
                var right = ParseOperation(queue, ref previous, precedence + 1);
                left = op.BuildExpression(before, new[] { left, right }, _options);
            }

            return left;
        }

        private IExpression ParseOperand(Queue<Token> queue, ref Token previous)
        {
            // This is reached when an operator has no right side, as in 1 +.
            if (queue.Count == 0)
                throw new ExpressiveException("The expression ends where a value was expected.");
            var token = queue.Dequeue();
            var text = token.CurrentToken;
            var before = previous;
            previous = token;

            if (OperatorsByTag.TryGetValue(text, out var op))
            {
                // Only an opening bracket captures tokens. The whole group up to its matching
                // bracket is taken from the queue and parsed on its own, so () with nothing inside
                // throws the empty-expression error.
                if (op.CanGetCaptiveTokens(before, token, queue))
                {
                    var captive = op.GetCaptiveTokens(before, token, queue);
                    // previous becomes the closing bracket, which ends an operand, so a sign after
                    // (a) reads as binary.
                    previous = captive.Last();
                    return op.BuildExpression(before, new[] { Parse(op.GetInnerCaptiveTokens(captive)) }, _options);
                }

                var precedence = op.GetPrecedence(before);
                // Only a unary sign or not may start an operand, so * 3, a stray ) or a leading
                // and are rejected here.
                if (precedence != OperatorPrecedence.Unary && precedence != OperatorPrecedence.Not)
                    throw new ExpressiveException($"Unexpected '{text}' at {token.StartIndex}.");
                // The operand is read with its minimum set to the operator's own rank. For a sign
                // (Unary), operators after the operand rank lower, so -2 * 3 is (-2) * 3. For not,
                // comparisons and arithmetic join the operand but and/or end it.
                return op.BuildExpression(before, new[] { ParseOperation(queue, ref previous, (int)precedence) }, _options);
            }

            // A word directly followed by ( is a function call, and the word must start with a
            // letter. The words and, or and not never get here because they are operator tags.
            if (queue.Count > 0 && queue.Peek().CurrentToken == "(" && char.IsLetter(text[0]))
                return ParseFunction(token, queue, ref previous);

            return ParseValue(token);
        }

        private IExpression ParseFunction(Token name, Queue<Token> queue, ref Token previous)
        {
            if (!_functions.TryGetValue(name.CurrentToken, out var function))
                throw new ExpressiveException($"The function '{name.CurrentToken}' is not known.");

            var brackets = OperatorsByTag["("];
            // This consumes the ( and every token up to its matching ), and throws if the bracket
            // is never closed.
            var captive = brackets.GetCaptiveTokens(name, queue.Dequeue(), queue);
            previous = captive.Last();

            var parameters = new List<IExpression>();
            var argument = new List<Token>();
            // depth counts brackets inside the argument list, so only top-level commas split
            // arguments. A comma inside quoted text belongs to one string token and never splits.
            var depth = 0;
            foreach (var token in brackets.GetInnerCaptiveTokens(captive))
            {
                if (token.CurrentToken == "(") depth++;
                if (token.CurrentToken == ")") depth--;
                // For max(1, (2 + 3)), the inner tokens split into 1 and (2 + 3), and each
                // argument is parsed on its own. An empty argument, as in f(1,,2), throws the
                // empty-expression error.
                if (depth == 0 && token.CurrentToken == ",")
                {
                    parameters.Add(Parse(argument.ToArray()));
                    argument.Clear();
                    continue;
                }

                argument.Add(token);
            }

            // The last argument is added unless the list was empty. f() gets no parameters, while
            // f(1,) has a comma, so it parses the empty tail and throws.
            if (argument.Count > 0 || parameters.Count > 0)
                parameters.Add(Parse(argument.ToArray()));
            return new FunctionExpression(function, parameters.ToArray(), _options);
        }

        private static IExpression ParseValue(Token token)
        {
            var text = token.CurrentToken;
            // The first character selects the kind of literal. The tokeniser only yields quoted or
            // bracketed tokens that have both delimiters, so Substring(1, Length - 2) removes
            // exactly those delimiters.
            switch (text[0])
            {
                case '\'':
                    // 'it''s' becomes it's.
                    return new ConstantValueExpression(ConstantValueExpressionType.String, text.Substring(1, text.Length - 2).Replace("''", "'"));
                case '[':
                    // The name is kept as written; VariableExpression matches it with case
                    // ignored.
                    return new VariableExpression(text.Substring(1, text.Length - 2));
                case '@':
                case '#':
                    // @ and # tokens stay as text with their prefix, so #tag evaluates to the
                    // string #tag.
                    return new ConstantValueExpression(ConstantValueExpressionType.String, text);
            }

            if (char.IsDigit(text[0]))
            {
                // The narrowest type that holds the number is used: 42 is an int, 3000000000 is a
                // long, and 1.5 or a whole number beyond long is a decimal. A number too large for
                // decimal makes decimal.Parse throw its own OverflowException rather than an
                // ExpressiveException.
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var whole))
                    return new ConstantValueExpression(ConstantValueExpressionType.Integer, whole);
                if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var large))
                    return new ConstantValueExpression(ConstantValueExpressionType.Long, large);
                return new ConstantValueExpression(ConstantValueExpressionType.Decimal, decimal.Parse(text, CultureInfo.InvariantCulture));
            }

            // true and false are accepted in any letter case, since bool.TryParse ignores case.
            if (bool.TryParse(text, out var flag))
                return new ConstantValueExpression(ConstantValueExpressionType.Boolean, flag);

            // A bare word such as abc lands here, because variables must be written in brackets.
            throw new ExpressiveException($"Unexpected '{text}' at {token.StartIndex}.");
        }
    }
}
