/*
 * Registers hascontentpack(id) with exactly one argument. Its value is turned into a string and
 * passed to Game.HasPurchasedContent, and that result is returned unchanged.
 */
using EvsaVex.Core.Expressive;
using EvsaVex.Core.Expressive.Expressions;
using EvsaVex.Core.Expressive.Functions;
using EvsaVex.Core.Model;

namespace EvsaVex.Core.Calculation.Functions
{
    public class HasContentPackFunction : FunctionBase
    {
        private readonly Game _game;

        public HasContentPackFunction(Game game)
        {
            _game = game;
        }

        public override string Name => "hascontentpack";
        public override object Evaluate(IExpression[] parameters, ExpressiveOptions options)
        {

            ValidateParameterCount(parameters, 1, 1);
            var itemId = parameters[0].Evaluate(Variables).ToString();
            
            return _game.HasPurchasedContent(itemId);
        }
    }
}
