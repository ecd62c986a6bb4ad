/*
 * Binary operator kinds an expression node can carry: logical, comparison, arithmetic, bitwise,
 * shift and null coalescing. Unknown is the default, 0.
 */
namespace EvsaVex.Core.Expressive.Expressions
{
    internal enum BinaryExpressionType
    {
        Unknown,
        And,
        Or,
        NotEqual,
        LessThanOrEqual,
        GreaterThanOrEqual,
        LessThan,
        GreaterThan,
        Equal,
        Subtract,
        Add,
        Modulus,
        Divide,
        Multiply,
        BitwiseOr,
        BitwiseAnd,
        BitwiseXOr,
        LeftShift,
        RightShift,
        NullCoalescing
    }
}
