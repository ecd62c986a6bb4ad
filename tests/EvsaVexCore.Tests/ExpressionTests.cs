/*
 * Tests the expression evaluator on its own. Each case builds an Expression with
 * ExpressiveOptions.IgnoreCase, evaluates it against a variable dictionary and compares the boxed
 * result, so the value and its numeric type must both match.
 */
using System.Collections.Generic;
using EvsaVex.Core.Expressive;
using EvsaVex.Core.Expressive.Exceptions;
using Xunit;

namespace EvsaVexCore.Tests
{
    public class ExpressionTests
    {
        private static object Eval(string text, Dictionary<string, object> vars = null)
        {
            // A null vars becomes an empty dictionary, so any bracketed variable has nothing to
            // resolve against.
            return new Expression(text, ExpressiveOptions.IgnoreCase).Evaluate(vars ?? new Dictionary<string, object>());
        }

        [Theory]
        [InlineData("1 + 2 * 3", 7)]
        [InlineData("(1 + 2) * 3", 9)]
        [InlineData("-(2 + 1) + 10", 7)]
        [InlineData("7 % 4 - 1", 2)]
        [InlineData("10 - 2 - 3", 5)]
        public void IntegerArithmeticKeepsPrecedenceAndStaysInt(string text, int expected)
        {
            // expected is an int and the result is an object, so the comparison is made as object
            // and a long or decimal 7 would fail. 10 - 2 - 3 must give 5, which needs
            // left-to-right grouping; right grouping would give 11.
            Assert.Equal(expected, Eval(text));
        }

        [Fact]
        public void NumbersMixAcrossTypes()
        {
            Assert.Equal(1.0 / 3, Eval("1/3"));
            Assert.Equal(4.0m, Eval("1.5 + 2.5"));
            // The key is "A" but the text says [a], so IgnoreCase must match them. A long variable
            // plus int 2 is expected to stay long.
            Assert.Equal(7L, Eval("[a] + 2", new Dictionary<string, object> { { "A", 5L } }));
            Assert.Equal(true, Eval("[a] = 5", new Dictionary<string, object> { { "a", 5.0m } }));
            Assert.Equal(true, Eval("[a] > 2.5 and [a] < 3", new Dictionary<string, object> { { "a", 2.75 } }));
        }

        [Theory]
        [InlineData("true and not false", true)]
        [InlineData("false || !false && false", false)]
        [InlineData("not 1 = 2", true)]
        [InlineData("'Cave' == 'cave'", true)]
        [InlineData("@cave <> '@CAVE'", false)]
        [InlineData("3 >= 3 and 2 <= 1 or 4 != 5", true)]
        public void LogicAndComparisons(string text, bool expected)
        {
            Assert.Equal(expected, Eval(text));
        }

        [Fact]
        public void FunctionsGetUnevaluatedArgumentsAndTheVariables()
        {
            var expression = new Expression("twice(1 + [n]) + twice(twice(1))", ExpressiveOptions.IgnoreCase);
            expression.RegisterFunction(new Twice());
            // With n = 1, twice(1 + [n]) gives 2 * 2 = 4, and twice(twice(1)) gives twice(2) = 4,
            // for a total of 8.
            Assert.Equal(8, expression.Evaluate(new Dictionary<string, object> { { "n", 1 } }));
        }

        [Theory]
        [InlineData("1 +")]
        [InlineData("(1 + 2")]
        [InlineData("unknown(1)")]
        [InlineData("[missing] = 1")]
        [InlineData("1 $ 2")]
        [InlineData("7 / 0")]
        public void BrokenExpressionsThrow(string text)
        {
            // Assert.Throws accepts only ExpressiveException itself, not a subtype, and division
            // by zero must throw it too.
            Assert.Throws<ExpressiveException>(() => Eval(text));
        }

        private class Twice : EvsaVex.Core.Expressive.Functions.FunctionBase
        {
            public override string Name => "twice";

            public override object Evaluate(EvsaVex.Core.Expressive.Expressions.IExpression[] parameters, ExpressiveOptions options)
            {
                ValidateParameterCount(parameters, 1, 1);
                // The argument is evaluated only here, against the function's Variables, and the
                // cast requires that result to be a boxed int.
                return (int)parameters[0].Evaluate(Variables) * 2;
            }
        }
    }
}
