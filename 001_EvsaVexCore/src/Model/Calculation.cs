/*
 * Pairs an identifier with an expression string; it holds no evaluation logic.
 */
namespace EvsaVex.Core.Model
{
    public class Calculation
    {
        public string Id { get; set; }
        public string Expression { get; set; }
    }
}
