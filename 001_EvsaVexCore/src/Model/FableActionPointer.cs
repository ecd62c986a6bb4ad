namespace EvsaVex.Core.Model
{
    /// <summary>
    /// Refers to an action by id and an index.
    /// </summary>
    public class FableActionPointer
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FableActionPointer"/> class.
        /// </summary>
        public FableActionPointer()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FableActionPointer"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="index">The index.</param>
        public FableActionPointer(string id, int index)
        {
            this.Id = id;
            this.Index = index;
        }
    }
}
