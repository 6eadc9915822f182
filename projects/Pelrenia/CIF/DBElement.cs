using System.Collections.Generic;

namespace Pelrenia.CIF
{
    /// <summary>
    /// Represents a chemical element associated with a crystal entry in the CIF database.
    /// </summary>
    public class DBElement
    {
        /// <summary>
        /// Gets or sets the unique identifier of the element entry.
        /// </summary>
        public int DBElementId { get; set; }

        /// <summary>
        /// Gets or sets the list of crystal entries in which this element is present.
        /// </summary>
        public List<DBCrystal> DBCrystals { get; set; }

        /// <summary>
        /// Gets or sets the chemical symbol of the element.
        /// </summary>
        public string Element { get; set; }
    }
}
