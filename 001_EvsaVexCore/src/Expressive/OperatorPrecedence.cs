namespace EvsaVex.Core.Expressive
{
    /// <summary>
    ///     Lowest binding first; a higher value binds tighter.
    /// </summary>
    internal enum OperatorPrecedence
    {
        Or,
        And,
        Not,
        Equality,
        Relational,
        Additive,
        Multiplicative,
        Unary,
        Parenthesis
    }
}
