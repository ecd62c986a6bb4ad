/*
 * Registers dice(max) and dice(max, index), which return Rnd.WholeNumber(max) + 1. With a positive
 * index the roll is stored in this instance, so dice(6, 1) gives the same number each time while
 * the prepared expression lives. An index of 0 or no index rolls anew.
 */
using System.Collections.Generic;
using EvsaVex.Core.Expressive;
using EvsaVex.Core.Expressive.Exceptions;
using EvsaVex.Core.Expressive.Expressions;
using EvsaVex.Core.Expressive.Functions;

namespace EvsaVex.Core.Calculation.Functions
{
    public class DiceFunction : IFunction
    {
        public IDictionary<string, object> Variables { get; set; }
        /// <summary>
        /// Rolls keyed by dice index; kept for the lifetime of this function instance.
        /// </summary>
        private Dictionary<int, int> _diceRolls;
        public DiceFunction()
        {
            _diceRolls = new Dictionary<int, int>();
        }

        public string Name => "dice";

        public object Evaluate(IExpression[] parameters, ExpressiveOptions options)
        {
            if (parameters.Length == 0)
                throw new ExpressiveException("Dice function one parameter for max number.");

            int maxValue;
            var ctValue = parameters[0].Evaluate(Variables);
            // Only a boxed int is accepted; a value of any other type, even a whole-valued
            // decimal, throws.
            if (ctValue is int) maxValue = (int) ctValue;
            else 
                throw new ExpressiveException("Dice function parameter 1 should be an integer.");

            int diceIndex = 0;
            if (parameters.Length > 1)
            {
                var dtValue = parameters[1].Evaluate(Variables);
                if (dtValue is int) diceIndex = (int) dtValue;
                else
                    throw new ExpressiveException("Dice function parameter 2 should be an integer.");
            }

            // Support multiple dice
            if (diceIndex > 0)
            {
                // The first call for an index rolls and stores the value; later calls return it.
                if (_diceRolls.ContainsKey(diceIndex))
                    return _diceRolls[diceIndex];

                _diceRolls[diceIndex] = Rnd.WholeNumber(maxValue)+1;
                return _diceRolls[diceIndex];
            }

            return Rnd.WholeNumber(maxValue)+1;
            
        }
    }
}
