using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Pelrenia.CIF
{
    /// <summary>
    /// Represents the crystallographic data block of a crystal entry in the CIF database.
    /// </summary>
    public class DBCrystallographic
    {
        /// <summary>
        /// Gets or sets the unique identifier of the crystallographic data block.
        /// </summary>
        public int DBCrystallographicId { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the crystal to which this data block belongs.
        /// </summary>
        public int DBCrystalId { get; set; }

        /// <summary>
        /// Gets or sets the space group index.
        /// </summary>
        public int SpaceGroupIndex { get; set; } = -1;

        /// <summary>
        /// Gets or sets the lattice index.
        /// </summary>
        public int LatticeIndex { get; set; } = -1;

        /// <summary>
        /// Backing store for A, B, C, Alpha, Beta and Gamma, in that order of index. It is a public
        /// field, so the mapper persists the six properties and not the array. Replacing the array
        /// with a shorter one breaks those accessors, and IsEqual loops over its full length.
        /// </summary>
        [NotMapped]
        public double[] Lattice = new double[6];

        /// <summary>
        /// Gets or sets the crystal to which this data block belongs.
        /// </summary>
        public DBCrystal DBCrystal { get; set; }

        /// <summary>
        /// Gets or sets the a-axis length of the unit cell (Å).
        /// </summary>
        public double A 
        { 
            // Index 0 of Lattice holds the cell length a.
            get
            {
                return Lattice[0];
            }
            set
            {
                Lattice[0] = value;
            }
        
        }

        /// <summary>
        /// Gets or sets the b-axis length of the unit cell (Å).
        /// </summary>
        public double B 
        { 
            get
            {
                return Lattice[1];
            }
            // Index 1 of Lattice holds the cell length b.
            set
            {
                Lattice[1] = value;
            }
        }

        /// <summary>
        /// Gets or sets the c-axis length of the unit cell (Å).
        /// </summary>
        public double C 
        { 
            get
            {
                return Lattice[2];
            }
            // Index 2 of Lattice holds the cell length c.
            set
            {
                Lattice[2] = value;
            }
        }

        /// <summary>
        /// Gets or sets the α-angle of the unit cell (degrees).
        /// </summary>
        public double Alpha 
        { 
            get
            {
                return Lattice[3];
            }
            // Index 3 of Lattice holds the α angle; indices 3 to 5 are angles, not lengths.
            set
            {
                Lattice[3] = value;
            }
        }

        /// <summary>
        /// Gets or sets the β-angle of the unit cell (degrees).
        /// </summary>
        public double Beta 
        { 
            get
            {
                return Lattice[4];
            }
            // Index 4 of Lattice holds the β angle.
            set
            {
                Lattice[4] = value;
            }
        }

        /// <summary>
        /// Gets or sets the γ-angle of the unit cell (degrees).
        /// </summary>
        public double Gamma 
        { 
            get
            {
                return Lattice[5];
            }
            // Index 5 of Lattice holds the γ angle.
            set
            {
                Lattice[5] = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the unit cell volume (Å³).
        /// </summary>
        public double Volume { get; set; }

        /// <summary>
        /// Gets or sets the calculated density of the crystal.
        /// </summary>
        public double Density { get; set; }

        /// <summary>
        /// Gets or sets the linear absorption coefficient (μ).
        /// </summary>
        public double Mu { get; set; }

        /// <summary>
        /// Gets or sets the number of formula units per unit cell.
        /// </summary>
        public int Z { get; set; }

        /// <summary>
        /// Gets or sets the list of atoms in the crystal.
        /// </summary>
        public List<DBAtom> DBAtoms { get; set; }

        /// <summary>
        /// Gets or sets the list of rigid bodies refined in the source structure. Not persisted
        /// in the database (transient parsing data, analogous to <see cref="DBAtom.OccNotInCif"/>).
        /// </summary>
        [NotMapped]
        public List<DBRigidBody> RigidBodies { get; set; }
    }
}
