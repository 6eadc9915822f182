using System;

namespace Pelrenia.CIF
{
    /// <summary>
    /// Represents an entry in the crystal list for terminal formatting.
    /// </summary>
    public struct DBCrystalToShowInList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DBCrystalToShowInList"/> struct.
        /// </summary>
        /// <param name="dBCrystalId">The crystal identifier.</param>
        /// <param name="database">The source database name.</param>
        /// <param name="code">The database code.</param>
        /// <param name="dBIncluded">The inclusion date.</param>
        /// <param name="spaceGroupIndex">The space group index.</param>
        /// <param name="latticeIndex">The lattice index.</param>
        /// <param name="chemicalFormula">The chemical formula.</param>
        /// <param name="chemicalName">The chemical name.</param>
        /// <param name="mineralName">The mineral name.</param>
        public DBCrystalToShowInList(int dBCrystalId, string database, string code, DateOnly dBIncluded, int spaceGroupIndex,
                                    int latticeIndex, string chemicalFormula, string chemicalName, string mineralName)
        {
            // A struct constructor has to assign every auto-property before it returns, so all
            // nine are set here.
            DBCrystalId = dBCrystalId;
            Database = database;
            // The database code is stored as Code, matching DataBaseCode on DBCrystal.
            Code = code;
            // The inclusion date is copied as given. DateOnly is a value type, so it can never be
            // null.
            DBIncluded = dBIncluded;
            // This row keeps the space group and lattice as indices, not as text. The default of
            // -1 on DBCrystallographic passes through unchanged.
            SpaceGroupIndex = spaceGroupIndex;
            LatticeIndex = latticeIndex;
            // Formula, chemical name and mineral name may each be null, because the source
            // properties are optional.
            ChemicalFormula = chemicalFormula;
            ChemicalName = chemicalName;
            MineralName = mineralName;
        }

        /// <summary>
        /// Gets or sets the crystal identifier.
        /// </summary>
        public int DBCrystalId { get; set; }
        /// <summary>
        /// Gets or sets the source database name.
        /// </summary>
        public string Database { get; set; }
        /// <summary>
        /// Gets or sets the database code.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Gets or sets the inclusion date.
        /// </summary>
        public DateOnly DBIncluded { get; set; }
        /// <summary>
        /// Gets or sets the space group index.
        /// </summary>
        public int SpaceGroupIndex { get; set; }
        /// <summary>
        /// Gets or sets the lattice index.
        /// </summary>
        public int LatticeIndex { get; set; }
        /// <summary>
        /// Gets or sets the chemical formula.
        /// </summary>
        public string ChemicalFormula { get; set; }
        /// <summary>
        /// Gets or sets the chemical name.
        /// </summary>
        public string ChemicalName { get; set; }
        /// <summary>
        /// Gets or sets the mineral name.
        /// </summary>
        public string MineralName { get; set; }
    }
}
