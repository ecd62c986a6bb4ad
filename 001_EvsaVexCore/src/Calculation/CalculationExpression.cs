/*
 * Evaluates a game condition or calculation string. PrepareExpression runs on first use, or on
 * every call once the text contained {token} placeholders. It rewrites the text: semicolons become
 * commas, {name} becomes the game variable's string value, bare names get brackets, and bracketed
 * names become gamevariable('name') calls, except firsttime and invisible. It then registers the
 * game-aware functions on a new Expressive.Expression. Evaluate runs that expression against a
 * variable table holding sceneid, firsttime and invisible unless the caller passes one.
 * EvaluateAsDecimal turns the result into a decimal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EvsaVex.Core.Calculation.Functions;
using EvsaVex.Core.Expressive;
using EvsaVex.Core.Expressive.Exceptions;
using EvsaVex.Core.Model;

namespace EvsaVex.Core.Calculation
{
    public class CalculationExpression
    {
        public string Expression { get; set; }

        public CalculationExpression(string expression)
        {
            Expression = expression;
            _innerExpression = null;
            _innerExpressionString = null;
        }

        public object Evaluate(Game game, string parentId = null, Dictionary<string, object> variables = null)
        {
            // An empty or null expression gives true without anything being prepared.
            if (string.IsNullOrEmpty(Expression)) return true;
            // The prepared expression is cached, but text that held {tokens} is prepared again on
            // every call so the substituted variable values are current.
            if (_innerExpression == null || _hasTokens) PrepareExpression(game);

            // The default table is built only when no dictionary is passed; a supplied dictionary
            // is used as is, with none of these defaults added.
            if (variables == null)
            {
                variables = new Dictionary<string, object>();
                variables.Add("sceneid", game?.CurrentScene.Id);
                // firsttime is added only when a parentId is given. It is true when the flag named
                // FirstTimeFlagPrefix + scene id + "." + parentId is not set.
                if (parentId != null)
                    variables.Add("firsttime",
                        !game.Variables.GetAsBool(Constants.FirstTimeFlagPrefix + game?.CurrentScene.Id + "." + parentId));
                variables.Add("invisible", false);
            }

            try
            {
                // Any exception is written to the console with the prepared text and becomes null,
                // which EvaluateAsDecimal turns into 0.
                return _innerExpression.Evaluate(variables);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Expression error: " + ex.Message + " for expression '" + _innerExpressionString + "'.");
                return null;
            }
        }

        /// <summary>
        /// Parsed expression with this game's functions registered; it is replaced each time
        /// PrepareExpression runs and is left out of JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        private Expressive.Expression _innerExpression;

        /// <summary>
        /// Rewritten text from the latest preparation, as handed to the parser.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string LastProcessedExpression { get; set; }

        /// <summary>
        /// Set once a {token} has been seen and never cleared, so every later Evaluate prepares
        /// again.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        private bool _hasTokens;

        [Newtonsoft.Json.JsonIgnore]
        private string _innerExpressionString;

        /// <summary>
        /// Matches {name} where the name has no braces or caret; the name is captured as group
        /// "token".
        /// </summary>
        private static readonly Regex TokenRx = new Regex(@"{(?<token>[^{^}]+)}", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);

        private void PrepareExpression(Game game)
        {
            // Lets function arguments be separated by semicolons as well as commas.
            var expr = Expression.Replace(";", ",");

            if (TokenRx.IsMatch(expr))
            {
                // Resolve tokens
                expr = TokenRx.Replace(expr, match =>
                {
                    var token = match.Groups["token"].Value;
                    // The whole {token} is replaced by the variable's value as a string.
                    return game.Variables.GetAsString(token);
                });
                _hasTokens = true;
            }

            // The order matters: bare names must get brackets first so the next step can turn
            // "gold > 5" into "[gold] > 5" and then "gamevariable('gold') > 5".
            expr = EncloseVariableTokens(expr);
            expr = VariableInConditionRx.Replace(expr, @"gamevariable('$1')");
            // These two are put back as bracket variables so they read from the evaluation table
            // and not from game variables.
            expr = expr.ReplaceCaseInsensitive("gamevariable('firsttime')", "[firsttime]")
                .ReplaceCaseInsensitive("gamevariable('invisible')", "[invisible]");

            LastProcessedExpression = expr;
            _innerExpressionString = expr;

            _innerExpression = new Expression(expr, ExpressiveOptions.IgnoreCase);
            // A new DiceFunction is made on each preparation, so its remembered rolls last only as
            // long as this prepared expression.
            _innerExpression.RegisterFunction(new GameVariableFunction(game));
            _innerExpression.RegisterFunction(new ItemAtLocationFunction(game));
            _innerExpression.RegisterFunction(new ItemHasTagFunction(game));
            _innerExpression.RegisterFunction(new ItemCountFunction(game));
            _innerExpression.RegisterFunction(new DiceFunction());
            _innerExpression.RegisterFunction(new RollFunction(game));
            _innerExpression.RegisterFunction(new ModifiersFunction(game));
            _innerExpression.RegisterFunction(new LowerCapFunction());
            _innerExpression.RegisterFunction(new CapFunction());
            _innerExpression.RegisterFunction(new HasContentPackFunction(game));
        }

        /// <summary>
        /// A bracketed name of letters (including æ, ø, å), digits, dots or underscores; $1 is the
        /// name without brackets.
        /// </summary>
        private static readonly Regex VariableInConditionRx = new Regex(@"\[([a-zæøåA-ZÆØÅ0-9._]+)\]");

        /// <summary>
        /// Doubles are rounded to 4 places, e.g. 1/3 gives 0.3333. true is 1, false is 0, and null,
        /// strings and other types give 0.
        /// </summary>
        public decimal EvaluateAsDecimal(Game game, string parentId = null, Dictionary<string, object> variables = null)
        {
            var retValue = Evaluate(game, parentId, variables);
            if (retValue is decimal) return (decimal) retValue;
            if (retValue is double)
            {
                // Math.Round with the default midpoint-to-even rule to 4 places, so 2.00005 gives
                // 2.0000.
                return Convert.ToDecimal(Math.Round((double)retValue, 4));
            }

            if (retValue is int) return Convert.ToDecimal(retValue);
            if (retValue is long) return Convert.ToDecimal(retValue);
            if (retValue is bool) return (bool) retValue ? decimal.One : decimal.Zero;

            return decimal.Zero;
        }

        /// <summary>
        /// Inspects the input string and wraps a varible token with '[' ']' if no others are there already.
        /// </summary>
        private string EncloseVariableTokens(string input)
        {
            // Scans one character at a time. Quoted text is copied up to its closing quote, names
            // marked with @ or # are copied up to a non-name character, and other names are
            // gathered in tb.
            var nameStartRx = new Regex(@"[a-zæøåA-ZÆØÅ_]+");
            var nameCharRx = new Regex(@"[a-zæøåA-ZÆØÅ._0-9]+");
            var markerRx = new Regex(@"[@#']+");

            // Operator words that must stay without brackets; they are matched in lower case.
            var keywords = new List<string>() {"and", "or", "not", "true", "false"};
            var sb = new System.Text.StringBuilder();
            var tb = new System.Text.StringBuilder();

            var idx = 0;
            var inString = false;
            var inId = false;

            while (idx < input.Length)
            {
                if (inString)
                {
                    if (input[idx] == '\'')
                        inString = false;
                    sb.Append(input[idx]);
                    idx++;
                    continue;
                }

                if (inId)
                {
                    if (!nameCharRx.IsMatch(input[idx].ToString()))
                        inId = false;
                    sb.Append(input[idx]);
                    idx++;
                    continue;
                }

                if (tb.Length == 0)
                {
                    // A name already in brackets is copied as it is, brackets included.
                    if (input[idx] == '[')
                    {
                        // An unclosed [ copies the rest of the input unchanged.
                        var close = input.IndexOf(']', idx);
                        var end = close < 0 ? input.Length : close + 1;
                        sb.Append(input, idx, end - idx);
                        idx = end;
                        continue;
                    }

                    // A quote starts a string; @ or # starts a marked name that is copied without
                    // brackets.
                    if (markerRx.IsMatch(input[idx].ToString()))
                    {
                        if (input[idx] == '\'')
                            inString = true;
                        else
                            inId = true;
                        sb.Append(input[idx]);
                        idx++;
                        continue;
                    }

                    // Characters that cannot start a name, such as digits, spaces and operators,
                    // are copied as they are, so "5" stays "5".
                    if (!nameStartRx.IsMatch(input[idx].ToString()))
                    {
                        sb.Append(input[idx]);
                        idx++;
                        continue;
                    }

                    tb.Append(input[idx]);
                    idx++;
                    continue;
                }

                // The ending character is not consumed here; the next pass copies it with tb
                // empty. A name directly followed by "(" is a function call and stays bare, so
                // "dice(6)" is unchanged.
                if (!nameCharRx.IsMatch(input[idx].ToString()))
                {
                    if (input[idx] == '(' || keywords.Contains(tb.ToString().ToLowerInvariant()))
                        sb.Append(tb);
                    else sb.Append("[" + tb + "]");
                    tb.Clear();
                }
                else
                {
                    tb.Append(input[idx]);
                    idx++;
                }
            }

            // A name that runs to the end of the input is flushed here; keywords stay bare and any
            // other name gets brackets.
            if (tb.Length > 0)
            {
                if (keywords.Contains(tb.ToString().ToLowerInvariant())) 
                    sb.Append(tb);
                else sb.Append("[" + tb + "]");
            }

            return sb.ToString();
        }
    }
}
