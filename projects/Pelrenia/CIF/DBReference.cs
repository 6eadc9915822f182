namespace Pelrenia.CIF
{
    /// <summary>
    /// Represents a literature reference for a crystal entry in the CIF database.
    /// </summary>
    public class DBReference
    {
        /// <summary>
        /// Gets or sets the unique identifier of the reference.
        /// </summary>
        public int DBReferenceId { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the crystal to which this reference belongs.
        /// </summary>
        public int DBCrystalId { get; set; }

        /// <summary>
        /// Gets or sets the crystal to which this reference belongs.
        /// </summary>
        public DBCrystal DBCrystal { get; set; }

        /// <summary>
        /// Gets or sets the journal in which the reference was published.
        /// </summary>
        public string Journal { get; set; }

        /// <summary>
        /// Gets or sets the title of the publication.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the names of the authors.
        /// </summary>
        public string Authors { get; set; }

        /// <summary>
        /// Gets or sets the publication year.
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// Gets or sets the journal volume number.
        /// </summary>
        public int Volume { get; set; }

        /// <summary>
        /// Gets or sets the starting page number.
        /// </summary>
        public int PageStart { get; set; }
    }
}
