using System;
using System.Linq;
using Pelrenia.Objects.Crystallography;

namespace Pelrenia.CIF
{
    /// <summary>
    /// Provides extension methods for comparing and constructing cartegory objects.
    /// </summary>
    public static class DBCrystalMethods
    {
        /// <summary>
        /// Determines whether two atoms are equal within an acetable tolerance limit ratio = 0.001.
        /// </summary>
        /// <param name="atomA">The first atom to compare.</param>
        /// <param name="atomInfoB">The second atom to compare.</param>
        /// <returns>
        /// <see langword="true"/> if both atoms are equal within the specified tollerance; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool IsEqual(this DBAtom atomA, DBAtom atomInfoB)
        {
            // Element types are compared without regard to case, so "fe" matches "Fe".
            if (atomA.Type.ToUpperInvariant() != atomInfoB.Type.ToUpperInvariant()) return false;
            // The tolerance is relative to atomA's value, so the comparison is not symmetric. For
            // example, X = 0.5 allows a difference of up to 0.0005. When atomA.X is 0 the quotient
            // is infinite or NaN. A NaN result is never greater than 0.001, so the check passes.
            if (System.Math.Abs((atomA.X - atomInfoB.X) / atomA.X) > 0.001) return false;
            if (System.Math.Abs((atomA.Y - atomInfoB.Y) / atomA.Y) > 0.001) return false;
            if (System.Math.Abs((atomA.Z - atomInfoB.Z) / atomA.Z) > 0.001) return false;
            // The same relative 0.001 test applied to occupancy. With Occ = 1.0, values from 0.999
            // to 1.001 are accepted.
            if (System.Math.Abs((atomA.Occ - atomInfoB.Occ) / atomA.Occ) > 0.001) return false;
            if (System.Math.Abs((atomA.Uiso - atomInfoB.Uiso) / atomA.Uiso) > 0.001) return false;
            
            // Atoms only match if both are anisotropic or both are not. HasUanis looks only at
            // U11, U22 and U33.
            if (atomA.HasUanis != atomInfoB.HasUanis) return false;
            if (atomA.HasUanis && atomInfoB.HasUanis)
            {
                // Uij values use an absolute tolerance, not a relative one, so U values near zero
                // still compare in a meaningful way.
                if (!UijClose(atomA.U11, atomInfoB.U11) ||
                    !UijClose(atomA.U22, atomInfoB.U22) ||
                    !UijClose(atomA.U33, atomInfoB.U33) ||
                    !UijClose(atomA.U12, atomInfoB.U12) ||
                    !UijClose(atomA.U13, atomInfoB.U13) ||
                    !UijClose(atomA.U23, atomInfoB.U23)) return false;
            }

            return true;
        }

        /// <summary>
        /// Tries to compare two Uij values, that can be <see langword="null"/>.
        /// </summary>
        /// <param name="a">The first Uij value to compare.</param>
        /// <param name="b">The second Uij value to compare.</param>
        /// <returns>
        /// <see langword="true"/> if both atoms are equal within the specified tollerance; otherwise, <see langword="false"/>.
        /// </returns>
        private static bool UijClose(double? a, double? b)
        {
            // A null value counts as 0, so null and 0.0000005 are treated as close. The bound is
            // strict: a difference of exactly 1e-6 fails.
            return System.Math.Abs((a ?? 0.0) - (b ?? 0.0)) < 1e-6;
        }
        
        /// <summary>
        /// Determines whether two crystal are equal within an acetable tolerance limit ratio = 0.001 for the cell parameters
        /// and all atoms match the <see cref="IsEqual(DBAtom, DBAtom)"/>.
        /// </summary>
        /// <param name="crystalA">The first crystal to compare.</param>
        /// <param name="crystalB">The second crystal to compare.</param>
        /// <returns>
        /// <see langword="true"/> if both crystals are equal within the specified tollerance; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool IsEqual(this DBCrystallographic crystalA, DBCrystallographic crystalB)
        {
            bool result = true;
            // This also makes two null references compare as equal. If only one of them is null,
            // the crystals are not equal.
            if (crystalA == crystalB) return true;
            if (crystalA == null || crystalB == null) return false;
            // test space group - quick
            if (crystalA.SpaceGroupIndex != crystalB.SpaceGroupIndex) return false;
            // test cell constants
            if (crystalA.Lattice == null && crystalB.Lattice != null) return false;
            // If both Lattice arrays are null, neither null check returns, and the loop is
            // skipped.
            if (crystalA.Lattice != null && crystalB.Lattice == null) return false;
            // The loop uses A's length to index B's array, so both arrays must be at least that
            // long.
            for(int i = 0; crystalA.Lattice != null && i < crystalA.Lattice.Length; i++)
            {
                // The tolerance is relative to A's value; at a = 10 Å, a difference of up to 0.01
                // Å is allowed. Angles use the same ratio.
                if (System.Math.Abs((crystalA.Lattice[i] - crystalB.Lattice[i]) / crystalA.Lattice[i]) > 0.001) return false;
            }
            // test positions
            if (crystalA.DBAtoms == null && crystalB.DBAtoms != null) return false;
            if (crystalA.DBAtoms != null && crystalB.DBAtoms == null) return false;
            // With no atom lists on either side, the crystals count as equal based on space group
            // and cell alone.
            if (crystalA.DBAtoms == null && crystalB.DBAtoms == null) return true;
            if (crystalA.DBAtoms.Count != crystalB.DBAtoms.Count) return false;
            // Each atom of A must match some atom of B, in any order. B's atoms can be matched
            // more than once, so equal counts do not ensure a one-to-one pairing. The search is
            // O(n²).
            for(int i = 0; i < crystalA.DBAtoms.Count; i++)
            {
                bool found = false;
                for(int j = 0; j < crystalB.DBAtoms.Count; j++)
                {
                    if (IsEqual(crystalA.DBAtoms[i], crystalB.DBAtoms[j]))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) return false;
            }
            return result;
            
        }    

        /// <summary>
        /// Converts a <see cref="ReflectionHKL"/> to a <see cref="DBReflection"/>.
        /// </summary>
        /// <param name="reflection">The reflection to convert.</param>
        /// <param name="maxInt">To normalize to the largest FHKL.</param>
        /// <returns>
        /// A new <see cref="DBReflection"/> containing the reflection information.
        /// </returns>
        public static DBReflection ReflectionFromCell(this ReflectionHKL reflection, double maxInt)
        {
            // maxInt is expected to be the largest F2, which gives intensities in the range 0 to
            // 1. When maxInt is 0, the division yields Infinity or NaN instead of throwing.
            DBReflection result = new DBReflection()
            {
                D = reflection.D,
                H = reflection.H,
                K = reflection.K,
                L = reflection.L,
                Intensity = reflection.F2 / maxInt
            };
            return result;
        }

        /// <summary>
        /// Determines whether a crystal contains all the data needed to be shown:
        /// a reference with its author list, an element list, the atoms of the
        /// crystallographic data block, and the reflections.
        /// </summary>
        /// <param name="crystal">The crystal entry to evaluate.</param>
        /// <returns>
        /// <see langword="true"/> if the entry is complete enough to show;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        public static bool IsCompleteToShow(this DBCrystal crystal)
        {
            // Empty lists are accepted. Only null, meaning the data was never loaded or set, makes
            // an entry incomplete.
            if (crystal == null) return false;

            // Published record with recorded authors (drop anonymous entries).
            if (crystal.Reference == null || crystal.Reference.Authors == null) return false;

            // Chemical information and lattice / structural attributes.
            if (crystal.DBElements == null) return false;
            // Only DBAtoms is required. The lattice and space group values are not checked here.
            if (crystal.DBCrystallographic == null || crystal.DBCrystallographic.DBAtoms == null) return false;

            // Indexed reflections for the powder diagram.
            if (crystal.DBReflections == null) return false;

            return true;
        }

        /// <summary>
        /// Copies every field of the crystal into <paramref name="target"/>: the record, its
        /// reference and crystallographic data, and its element and reflection lists (as new lists).
        /// </summary>
        public static void CopyTo(this DBCrystal source, DBCrystal target)
        {
            target.IDDictionary = source.IDDictionary;
            target.DBCrystalId = source.DBCrystalId;
            target.Database = source.Database;
            target.DataBaseCode = source.DataBaseCode;
            target.Reference = source.Reference;
            target.DBCrystallographic = source.DBCrystallographic;
            target.DBElements = source.DBElements is null ? null : new List<DBElement>(source.DBElements);
            target.DBReflections = source.DBReflections is null ? null : new List<DBReflection>(source.DBReflections);
            target.MineralName = source.MineralName;
            target.ChemicalName = source.ChemicalName;
            target.ChemicalFormula = source.ChemicalFormula;
            target.F2Max = source.F2Max;
            target.CIFFile = source.CIFFile;
            target.Observation = source.Observation;
            target.DBIncluded = source.DBIncluded;
            target.DBUpdated = source.DBUpdated;
        }
    }
}
