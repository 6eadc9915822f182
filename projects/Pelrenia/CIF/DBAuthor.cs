namespace Pelrenia.CIF
{
    /// <summary>
    /// Represents an author entry in the CIF database.
    /// </summary>
    public class DBAuthor
    {
        /// <summary>
        /// Gets or sets the unique identifier of the author.
        /// </summary>
        public int DBAuthorId { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the reference to which the author belongs.
        /// </summary>
        public int DBReferenceId { get; set; }

        /// <summary>
        /// Gets or sets the reference associated with this author.
        /// </summary>
        public DBReference DBReference { get; set; }

        /// <summary>
        /// Gets or sets the name of the author.
        /// </summary>
        public string Author { get; set; }
    }
}
