namespace EvsaVex.Core.Model
{
    /// <summary>
    /// A stat instance with a fixed value
    /// </summary>
    public class FixedStat
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FixedStat"/> class.
        /// </summary>
        /// <param name="current">The current value.</param>
        public FixedStat(double current)
        {
            // The value never changes on its own; only the setter alters it.
            this.Current = current;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedStat"/> class.
        /// </summary>
        public FixedStat()
        {
        }

        /// <summary>
        /// Gets or sets the current value.
        /// </summary>
        /// <value>
        /// The current value.
        /// </value>
        public double Current { get; set; }

    }
}
