using System;

namespace EvsaVex.Core.Expressive
{
    /// <summary>
    ///     Options specifying the behaviour of an <see cref="Expression" />.
    /// </summary>
    [Flags]
    public enum ExpressiveOptions
    {
        /// <summary>
        ///     No special options.
        /// </summary>
        None = 1,

        /// <summary>
        ///     Ignore case sensitivity.
        /// </summary>
        IgnoreCase = 1 << 1,

        /// <summary>
        ///     Disables caching of <see cref="Expression" />.
        /// </summary>
        NoCache = 1 << 2,

        /// <summary>
        ///     Rounds away from zero default is towards zero
        /// </summary>
        RoundAwayFromZero = 1 << 3,

        /// <summary>
        /// All covers the three behaviour flags; None is the value 1, not zero, and is left out of
        /// All.
        /// </summary>
        All = IgnoreCase | NoCache | RoundAwayFromZero
    }
}
