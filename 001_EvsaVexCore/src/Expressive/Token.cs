namespace EvsaVex.Core.Expressive
{
    /// <summary>
    ///     One piece of the expression text and where it starts.
    /// </summary>
    internal class Token
    {
        internal string CurrentToken { get; }

        internal int StartIndex { get; }

        internal Token(string currentToken, int startIndex)
        {
            CurrentToken = currentToken;
            StartIndex = startIndex;
        }

        /// <summary>
        ///     True for a value or a closing bracket; an operator that follows it is binary.
        /// </summary>
        internal bool EndsOperand
        {
            get
            {
                var first = CurrentToken[0];
                if (char.IsLetter(first) || first == '_')
                {
                    var word = CurrentToken.ToLowerInvariant();
                    return word != "and" && word != "or" && word != "not";
                }

                return char.IsDigit(first) || "')]@#".IndexOf(first) >= 0;
            }
        }
    }
}
