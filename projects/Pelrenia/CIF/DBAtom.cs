using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Pelrenia.CIF
{
    /// <summary>
    /// Represents an atom entry in the CIF database.
    /// </summary>
    public class DBAtom
    {
        /// <summary>
        /// Gets or sets the unique identifier of the atom.
        /// </summary>
        public int DBAtomId { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the crystallographic data block to which the atom belongs.
        /// </summary>
        public int DBCrystallographicId { get; set; }

        /// <summary>
        /// Gets or sets the crystallographic data block associated with this atom.
        /// </summary>
        public DBCrystallographic DBCrystallographic { get; set; }

        /// <summary>
        /// Gets or sets the label of the atom.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the multiplicity of the atom (number of equivalent positions).
        /// </summary>
        public int Multiplicity { get; set; }

        /// <summary>
        /// Gets or sets the Wyckoff position letter.
        /// </summary>
        public char Wyckoff { get; set; }

        /// <summary>
        /// Gets or sets the chemical type of the atom.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Raw coordinate text, kept beside the parsed X value. These are public fields rather than
        /// properties, so an entity mapper that maps properties by convention will not persist
        /// them.
        /// </summary>
        public string Xstr;
        /// <summary>
        /// Raw text of the y coordinate, paired with Y; a public field like Xstr, so it is not
        /// stored with the mapped properties.
        /// </summary>
        public string Ystr;
        /// <summary>
        /// Raw text of the z coordinate, paired with Z; a public field like Xstr, so it is not
        /// stored with the mapped properties.
        /// </summary>
        public string Zstr;

        /// <summary>
        /// Gets or sets the x coordinate.
        /// </summary>
        public double X { get; set; }
        /// <summary>
        /// Gets or sets the y coordinate.
        /// </summary>
        public double Y { get; set; }
        /// <summary>
        /// Gets or sets the z coordinate.
        /// </summary>
        public double Z { get; set; }

        /// <summary>
        /// Gets or sets the occupancy of the atom.
        /// </summary>
        public double Occ { get; set; }

        /// <summary>
        /// Gets or sets the isotropic thermal factor (Uiso).
        /// </summary>
        public double Uiso { get; set; }

        /// <summary>
        /// Gets or sets the anisotropic thermal parameter U11, or <see langword="null"/> if not present.
        /// </summary>
        public double? U11 { get; set; }
        /// <summary>
        /// Gets or sets the anisotropic thermal parameter U22, or <see langword="null"/> if not present.
        /// </summary>
        public double? U22 { get; set; }
        /// <summary>
        /// Gets or sets the anisotropic thermal parameter U33, or <see langword="null"/> if not present.
        /// </summary>
        public double? U33 { get; set; }
        /// <summary>
        /// Gets or sets the anisotropic thermal parameter U12, or <see langword="null"/> if not present.
        /// </summary>
        public double? U12 { get; set; }
        /// <summary>
        /// Gets or sets the anisotropic thermal parameter U13, or <see langword="null"/> if not present.
        /// </summary>
        public double? U13 { get; set; }
        /// <summary>
        /// Gets or sets the anisotropic thermal parameter U23, or <see langword="null"/> if not present.
        /// </summary>
        public double? U23 { get; set; }

        /// <summary>
        /// Gets a value indicating whether anisotropic thermal parameters are available.
        /// </summary>
        [NotMapped]
        public bool HasUanis => U11 != null && U22 != null && U33 != null;

        /// <summary>
        /// Gets or sets a value indicating whether the occupancy entry is missing from the source CIF.
        /// Not persisted in the database.
        /// </summary>
        [NotMapped]
        public bool OccNotInCif { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the isotropic thermal factor is missing from the source CIF.
        /// Not persisted in the database.
        /// </summary>
        [NotMapped]
        public bool UisoNotInCif { get; set; }
    }
}
