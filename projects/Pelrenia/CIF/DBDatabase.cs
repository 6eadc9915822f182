using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Pelrenia.CIF
{
    /// <summary>
    /// Represents a crystallographic source database in the CIF database (e.g. AMCSD, COD).
    /// </summary>
    public class DBDatabase
    {
        /// <summary>
        /// Gets or sets the unique identifier of the database.
        /// </summary>
        public int DBDatabaseId { get; set; }

        /// <summary>
        /// Gets or sets the list of crystal entries belonging to this database.
        /// </summary>
        public List<DBCrystal> DBCrystals { get; set; }

        /// <summary>
        /// Gets or sets the name of the database (e.g. "AMCSD", "COD").
        /// </summary>
        public string Database { get; set; }
    }
}
