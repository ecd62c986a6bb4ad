/*
 * Turns a CalculationExpression into a yes/no test.
 */
using EvsaVex.Core.Calculation;
namespace EvsaVex.Core.Model.Conditions
{
    public class ExpressionCondition
    {
        public CalculationExpression Expression { get; set; }
        
        public ExpressionCondition() {}

        public ExpressionCondition(string expression)
        {
            Expression = new CalculationExpression(expression);
        }

        public bool Evaluate(Game game, string parentId)
        {
            // A missing or empty expression always passes.
            if (Expression == null || Expression.Expression == string.Empty) return true;

            var result = Expression.Evaluate(game, parentId);

            // Only a bool result counts. A number such as 1 or a string "true" yields false.
            if (result is bool b)
            {
                return b;
            }
            
            // Treat anything else as false
            return false;
        }
    }
}
