/*
 * Kinds of literal value a constant expression can hold; Unknown is the default.
 */
namespace EvsaVex.Core.Expressive.Expressions
{
    internal enum ConstantValueExpressionType
    {
        Unknown,
        Integer,
        String,
        DateTime,
        Float,
        Boolean,
        Null,
        Double,
        Decimal,
        Long
    }
}
