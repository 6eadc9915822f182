/*
 * Copies crystal entity graphs field by field and reconciles key-based collections in an Entity
 * Framework context. DeepClone builds a detached copy through CopyFromWithoutElements, which hands
 * off to the reference, crystallographic and reflection copiers, and the crystallographic copier
 * in turn copies the atoms. The list copiers reuse target entries by position, append new rows
 * when the target is shorter and trim any surplus, so a target list keeps its own instance.
 * ApplySavedComputedValues moves only the id, volume and density from a saved copy back onto a
 * live one. TryUpdateManyToMany uses ExceptByKey to stage removals and additions by key, without
 * saving them.
 */
using Microsoft.EntityFrameworkCore;
using Pelrenia.CIF;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Brivirel.Business.Crystals
{
    public static class DBCrystalsMethods
    {
        /// <summary>
        /// Trimming annotation placed on T in TryUpdateManyToMany, so that the constructors,
        /// fields, properties and interfaces of entity types reached through db.Set&lt;T&gt;() are
        /// kept when the app is trimmed.
        /// </summary>
        private const DynamicallyAccessedMemberTypes EntityMembers =
            DynamicallyAccessedMemberTypes.PublicConstructors |
            DynamicallyAccessedMemberTypes.NonPublicConstructors |
            DynamicallyAccessedMemberTypes.PublicFields |
            DynamicallyAccessedMemberTypes.NonPublicFields |
            DynamicallyAccessedMemberTypes.PublicProperties |
            DynamicallyAccessedMemberTypes.NonPublicProperties |
            DynamicallyAccessedMemberTypes.Interfaces;

        /// <summary>
        /// Creates a detached copy of <paramref name="source"/>: the scalars, reference,
        /// crystallographic data with its atoms and the reflections (via
        /// <see cref="CopyFromWithoutElements"/>), plus the database id, the id dictionary and a
        /// fresh list of copied element rows.
        /// </summary>
        /// <returns>The detached clone.</returns>
        public static DBCrystal DeepClone(this DBCrystal source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var clone = new DBCrystal();
            // Copies everything except the id, the id dictionary and the element rows, which are
            // set right after.
            CopyFromWithoutElements(clone, source);
            clone.DBCrystalId = source.DBCrystalId;
            clone.IDDictionary = source.IDDictionary;

            // When the source has no element rows (null or empty), the clone keeps whatever
            // element list a new DBCrystal starts with.
            if (source.DBElements is not null && source.DBElements.Count > 0)
            {
                // The clone gets its own list of new element objects, so it shares no element
                // instances with the source.
                clone.DBElements = new List<DBElement>(source.DBElements.Count);
                foreach (var el in source.DBElements)
                {
                    // Null entries are dropped, so the clone's element list can be shorter than
                    // the source's.
                    if (el is null) continue;
                    clone.DBElements.Add(new DBElement
                    {
                        DBElementId = el.DBElementId,
                        Element = el.Element,
                    });
                }
            }

            return clone;
        }

        /// <summary>
        /// Writes the values of the saved baseline that the save computed onto the live graph:
        /// the generated database id and the crystallographic volume and density. Every other
        /// user field is preserved.
        /// </summary>
        public static void ApplySavedComputedValues(DBCrystal live, DBCrystal savedClone)
        {
            if (live is null)
            {
                throw new ArgumentNullException(nameof(live));
            }

            if (savedClone is null)
            {
                throw new ArgumentNullException(nameof(savedClone));
            }

            if (ReferenceEquals(live, savedClone))
            {
                return;
            }

            if (live.DBCrystalId != savedClone.DBCrystalId)
            {
                live.DBCrystalId = savedClone.DBCrystalId;
            }

            // If either side has no crystallographic record, volume and density are left as they
            // are and no record is created.
            if (live.DBCrystallographic is not null && savedClone.DBCrystallographic is not null)
            {
                live.DBCrystallographic.Volume = savedClone.DBCrystallographic.Volume;
                live.DBCrystallographic.Density = savedClone.DBCrystallographic.Density;
            }
        }

        /// <summary>
        /// Overwrites copyTo's scalar fields, reference, crystallographic data with atoms, and
        /// reflections from copyFrom, and leaves copyTo's database id, IDDictionary and element
        /// rows untouched. Nested objects already on copyTo are reused and filled in place. A null
        /// nested object on copyFrom sets the matching one on copyTo to null.
        /// </summary>
        public static void CopyFromWithoutElements(DBCrystal copyTo, DBCrystal copyFrom)
        {
            if (copyTo is null)
            {
                throw new ArgumentNullException(nameof(copyTo));
            }

            if (copyFrom is null)
            {
                throw new ArgumentNullException(nameof(copyFrom));
            }

            // Copying an object onto itself is a no-op.
            if (ReferenceEquals(copyTo, copyFrom))
            {
                return;
            }

            copyTo.Database = copyFrom.Database;
            copyTo.DataBaseCode = copyFrom.DataBaseCode;
            copyTo.MineralName = copyFrom.MineralName;
            copyTo.ChemicalName = copyFrom.ChemicalName;
            copyTo.ChemicalFormula = copyFrom.ChemicalFormula;
            copyTo.F2Max = copyFrom.F2Max;
            copyTo.CIFFile = copyFrom.CIFFile;
            copyTo.Observation = copyFrom.Observation;
            copyTo.DBIncluded = copyFrom.DBIncluded;
            copyTo.DBUpdated = copyFrom.DBUpdated;

            if (copyFrom.Reference is null)
            {
                copyTo.Reference = null;
            }
            else
            {
                // The ??= reuses copyTo's existing reference object and creates one only when it
                // is absent, so copyTo keeps the same instance.
                CopyFrom(copyTo.Reference ??= new DBReference(), copyFrom.Reference);
            }

            if (copyFrom.DBCrystallographic is null)
            {
                copyTo.DBCrystallographic = null;
            }
            else
            {
                CopyFrom(copyTo.DBCrystallographic ??= new DBCrystallographic(), copyFrom.DBCrystallographic);
            }

            CopyReflections(copyTo, copyFrom);
        }

        /// <summary>
        /// Synchronises the reflection list by position. Example: with 5 target rows and 3 source
        /// rows, rows 0-2 are overwritten and RemoveRange(3, 2) drops the last two. With 2 target
        /// rows and 4 source rows, rows 2 and 3 are appended as new objects and then filled.
        /// </summary>
        private static void CopyReflections(DBCrystal copyTo, DBCrystal copyFrom)
        {
            var copyFromReflectionsCount = copyFrom.DBReflections?.Count ?? 0;
            if (copyFromReflectionsCount == 0)
            {
                // A null or empty source empties the target list, but a null target list stays
                // null.
                copyTo.DBReflections?.Clear();
                return;
            }

            copyTo.DBReflections ??= new List<DBReflection>();
            for (var i = 0; i < copyFromReflectionsCount; i++)
            {
                if (copyTo.DBReflections.Count <= i)
                {
                    // Grow the target list to match the source
                    copyTo.DBReflections.Add(new DBReflection());
                }

                // The ??= puts a new row into a null slot of the target before copying into it.
                CopyFrom(copyTo.DBReflections[i] ??= new DBReflection(), copyFrom.DBReflections[i]);
            }

            if (copyTo.DBReflections.Count > copyFromReflectionsCount)
            {
                copyTo.DBReflections.RemoveRange(copyFromReflectionsCount, copyTo.DBReflections.Count - copyFromReflectionsCount);
            }
        }

        /// <summary>
        /// A null target throws, while a null source is a no-op that leaves copyTo's values in
        /// place. The same rule holds for the other CopyFrom overloads.
        /// </summary>
        public static void CopyFrom(DBReflection copyTo, DBReflection copyFrom)
        {
            if (copyTo is null)
            {
                throw new ArgumentNullException(nameof(copyTo));
            }

            if (copyFrom is null)
            {
                return;
            }

            copyTo.H = copyFrom.H;
            copyTo.K = copyFrom.K;
            copyTo.L = copyFrom.L;
            copyTo.D = copyFrom.D;
            copyTo.Intensity = copyFrom.Intensity;
        }

        public static void CopyFrom(DBReference copyTo, DBReference copyFrom)
        {
            if (copyTo is null)
            {
                throw new ArgumentNullException(nameof(copyTo));
            }

            if (copyFrom is null)
            {
                return;
            }

            copyTo.Title = copyFrom.Title;
            copyTo.Authors = copyFrom.Authors;
            copyTo.Journal = copyFrom.Journal;
            copyTo.Volume = copyFrom.Volume;
            copyTo.Year = copyFrom.Year;
            copyTo.PageStart = copyFrom.PageStart;
        }

        /// <summary>
        /// Copies every cell and site field, including Volume and Density, and then synchronises
        /// the atom list.
        /// </summary>
        public static void CopyFrom(DBCrystallographic copyTo, DBCrystallographic copyFrom)
        {
            if (copyTo is null)
            {
                throw new ArgumentNullException(nameof(copyTo));
            }

            if (copyFrom is null)
            {
                return;
            }

            copyTo.SpaceGroupIndex = copyFrom.SpaceGroupIndex;
            copyTo.LatticeIndex = copyFrom.LatticeIndex;
            copyTo.A = copyFrom.A;
            copyTo.B = copyFrom.B;
            copyTo.C = copyFrom.C;
            copyTo.Alpha = copyFrom.Alpha;
            copyTo.Beta = copyFrom.Beta;
            copyTo.Gamma = copyFrom.Gamma;
            copyTo.Z = copyFrom.Z;
            copyTo.Volume = copyFrom.Volume;
            copyTo.Density = copyFrom.Density;
            copyTo.Mu = copyFrom.Mu;
            CopyAtoms(copyTo, copyFrom);
        }

        /// <summary>
        /// Uses the same positional reuse, growth and trimming as CopyReflections, applied to the
        /// atoms.
        /// </summary>
        private static void CopyAtoms(DBCrystallographic copyTo, DBCrystallographic copyFrom)
        {
            var copyFromAtomsCount = copyFrom.DBAtoms?.Count ?? 0;
            if (copyFromAtomsCount == 0)
            {
                copyTo.DBAtoms?.Clear();
                return;
            }

            copyTo.DBAtoms ??= new List<DBAtom>();
            for (var i = 0; i < copyFromAtomsCount; i++)
            {
                if (copyTo.DBAtoms.Count <= i)
                {
                    copyTo.DBAtoms.Add(new DBAtom());
                }

                CopyFrom(copyTo.DBAtoms[i] ??= new DBAtom(), copyFrom.DBAtoms[i]);
            }

            if (copyTo.DBAtoms.Count > copyFromAtomsCount)
            {
                copyTo.DBAtoms.RemoveRange(copyFromAtomsCount, copyTo.DBAtoms.Count - copyFromAtomsCount);
            }
        }

        public static void CopyFrom(DBAtom copyTo, DBAtom copyFrom)
        {
            if (copyTo is null)
            {
                throw new ArgumentNullException(nameof(copyTo));
            }

            if (copyFrom is null)
            {
                return;
            }

            copyTo.Label = copyFrom.Label;
            copyTo.Multiplicity = copyFrom.Multiplicity;
            copyTo.Wyckoff = copyFrom.Wyckoff;
            copyTo.Type = copyFrom.Type;
            copyTo.X = copyFrom.X;
            copyTo.Y = copyFrom.Y;
            copyTo.Z = copyFrom.Z;
            copyTo.Occ = copyFrom.Occ;
            copyTo.Uiso = copyFrom.Uiso;
            // Per-atom anisotropic ADPs (CIF U11..U23).
            copyTo.U11 = copyFrom.U11;
            copyTo.U22 = copyFrom.U22;
            copyTo.U33 = copyFrom.U33;
            copyTo.U12 = copyFrom.U12;
            copyTo.U13 = copyFrom.U13;
            copyTo.U23 = copyFrom.U23;
        }

        /// <summary>
        /// Stages, without saving, the difference by key between the current and new items.
        /// Example: with current keys {1, 2} and new keys {2, 3}, the item with key 1 is removed
        /// and the item with key 3 is added. Key 2 is left alone even if its other fields differ.
        /// The caller must save the context for these changes to reach the database.
        /// </summary>
        public static void TryUpdateManyToMany<[DynamicallyAccessedMembers(EntityMembers)] T, TKey>(this DbContext db, IEnumerable<T> currentItems, IEnumerable<T> newItems, Func<T, TKey> getKey) where T : class
        {
            if (db is null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (currentItems is null)
            {
                throw new ArgumentNullException(nameof(currentItems));
            }

            if (newItems is null)
            {
                throw new ArgumentNullException(nameof(newItems));
            }

            if (getKey is null)
            {
                throw new ArgumentNullException(nameof(getKey));
            }

            // Sequences that are not already collections are materialised, because each one is
            // enumerated twice below: once as the items and once as the key set.
            var current = currentItems as ICollection<T> ?? currentItems.ToArray();
            var updated = newItems as ICollection<T> ?? newItems.ToArray();

            // ToArray runs the lazy ExceptByKey now, before the context's sets are changed.
            var toRemove = current.ExceptByKey(updated, getKey).ToArray();
            var toAdd = updated.ExceptByKey(current, getKey).ToArray();

            if (toRemove.Length > 0)
            {
                db.Set<T>().RemoveRange(toRemove);
            }

            if (toAdd.Length > 0)
            {
                db.Set<T>().AddRange(toAdd);
            }
        }

        /// <summary>
        /// Yields the items whose key is not among other's keys. Duplicate items in items are all
        /// yielded, while other's keys are deduplicated in a HashSet. Because this is an iterator,
        /// the argument checks and the building of the key set happen on first enumeration, not at
        /// call time.
        /// </summary>
        public static IEnumerable<T> ExceptByKey<T, TKey>(this IEnumerable<T> items, IEnumerable<T> other, Func<T, TKey> getKeyFunc)
        {
            if (items is null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (other is null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            if (getKeyFunc is null)
            {
                throw new ArgumentNullException(nameof(getKeyFunc));
            }

            var otherKeys = new HashSet<TKey>(other.Select(getKeyFunc));

            foreach (var item in items)
            {
                if (!otherKeys.Contains(getKeyFunc(item)))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Forwards to ExceptByKey with the same arguments and behaviour.
        /// </summary>
        public static IEnumerable<T> Except<T, TKey>(this IEnumerable<T> items, IEnumerable<T> other, Func<T, TKey> getKeyFunc)
        {
            return ExceptByKey(items, other, getKeyFunc);
        }
    }
}
