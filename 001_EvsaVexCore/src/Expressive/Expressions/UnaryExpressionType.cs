/*
 * The three prefix operators; Minus is the default value.
 */
namespace EvsaVex.Core.Expressive.Expressions
{
    internal enum UnaryExpressionType
    {
        Minus,
        Not,
        Plus,
    }
}
