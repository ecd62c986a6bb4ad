using System;

namespace EvsaVex.Core.Expressive.Exceptions
{
    /// <summary>
    ///     Raised when an expression cannot be parsed or evaluated.
    /// </summary>
    public class ExpressiveException : Exception
    {
        public ExpressiveException(string message) : base(message)
        {
        }
    }
}
