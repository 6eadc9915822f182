/*
 * Turns a CodQuery into one EF Core query over crystals by chaining a Where clause for each filter
 * that is set, so the filters combine as AND and an unset filter adds nothing. Nothing runs here:
 * the caller gets back a composed IQueryable that is translated to SQL only when it is enumerated.
 * Text filters go through Like, which trims the text and wraps it in % wildcards, or returns null
 * so that blank text is skipped. Space-group text is first turned into an index array by
 * ComputeSpaceGroupIndices, and the rows are then matched against that array.
 */
using Brivirel.Models.COD;
using Microsoft.EntityFrameworkCore;
using Pelrenia.CIF;
using System.Linq;

namespace Brivirel.Business.Crystals
{
    public partial class CrystalsDBAccess
    {
        /// <summary>
        /// The crystals that meet every filter of the query that this database records: code, names,
        /// formula, database, reference, element count, required and excluded elements, space group,
        /// lattice and cell ranges. Text filters match anywhere in the field, without regard to case.
        /// </summary>
        private static IQueryable<DBCrystal> BuildQueryable(IQueryable<DBCrystal> q, CodQuery query)
        {
            // A null query adds no filter, so every crystal of q passes.
            if (query == null) return q;

            // The id is matched either as the row key or as the database code in text form, so Id
            // 9000 finds DBCrystalId 9000 and also DataBaseCode "9000".
            if (query.Id is int id)
                q = q.Where(x => x.DBCrystalId == id || x.DataBaseCode == id.ToString());
            // The database name is compared for equality, not through a LIKE pattern.
            if (!string.IsNullOrWhiteSpace(query.DataBase))
                q = q.Where(x => x.Database == query.DataBase);
            if (Like(query.MineralName) is { } mineral)
                q = q.Where(x => EF.Functions.Like(x.MineralName, mineral));
            if (Like(query.ChemName) is { } chemical)
                q = q.Where(x => EF.Functions.Like(x.ChemicalName, chemical));
            // Formulas are compared without their spaces, so "SiO2" finds "Si O2".
            if (Like(query.Formula?.Replace(" ", string.Empty)) is { } formula)
                q = q.Where(x => EF.Functions.Like(x.ChemicalFormula.Replace(" ", string.Empty), formula));
            // Once any reference filter is set, crystals that have no Reference row never pass it.
            if (Like(query.Title) is { } title)
                q = q.Where(x => x.Reference != null && EF.Functions.Like(x.Reference.Title, title));
            if (Like(query.Authors) is { } authors)
                q = q.Where(x => x.Reference != null && EF.Functions.Like(x.Reference.Authors, authors));
            if (Like(query.Journal) is { } journal)
                q = q.Where(x => x.Reference != null && EF.Functions.Like(x.Reference.Journal, journal));
            // Both year bounds are inclusive. YearMin 2000 with YearMax 1990 leaves no rows.
            if (query.YearMin is int yearMin)
                q = q.Where(x => x.Reference != null && x.Reference.Year >= yearMin);
            if (query.YearMax is int yearMax)
                q = q.Where(x => x.Reference != null && x.Reference.Year <= yearMax);

            // The element count is the number of DBElements rows of the crystal, and both bounds
            // are inclusive.
            if (query.NelMin is int nelMin)
                q = q.Where(x => x.DBElements.Count >= nelMin);
            if (query.NelMax is int nelMax)
                q = q.Where(x => x.DBElements.Count <= nelMax);
            // Element rows hold their symbols in upper case.
            foreach (string element in (query.ElementsMustInclude ?? []).Select(e => e.Trim().ToUpperInvariant()))
                q = q.Where(x => x.DBElements.Any(e => e.Element == element));
            // Each element adds its own clause. Required elements must therefore all be present,
            // not just any one of them, and an element that is both required and excluded leaves
            // no rows.
            foreach (string element in (query.ElementsMustExclude ?? []).Select(e => e.Trim().ToUpperInvariant()))
                q = q.Where(x => !x.DBElements.Any(e => e.Element == element));

            if (!string.IsNullOrWhiteSpace(query.SpaceGroup))
            {
                // The indices are computed once in memory, and Contains on the array becomes a
                // set-membership test in the query.
                int[] spaceGroups = ComputeSpaceGroupIndices(query.SpaceGroup);
                q = q.Where(x => x.DBCrystallographic != null && spaceGroups.Contains(x.DBCrystallographic.SpaceGroupIndex));
            }
            // A null or empty array adds no lattice filter.
            if (query.LatticeIndices is { Length: > 0 } lattices)
                q = q.Where(x => x.DBCrystallographic != null && lattices.Contains(x.DBCrystallographic.LatticeIndex));

            // Each cell bound is optional on its own and inclusive: AMin 5 with AMax 6 keeps the
            // crystals with 5 ≤ A ≤ 6.
            if (query.AMin is double aMin) q = q.Where(x => x.DBCrystallographic.A >= aMin);
            if (query.AMax is double aMax) q = q.Where(x => x.DBCrystallographic.A <= aMax);
            if (query.BMin is double bMin) q = q.Where(x => x.DBCrystallographic.B >= bMin);
            if (query.BMax is double bMax) q = q.Where(x => x.DBCrystallographic.B <= bMax);
            if (query.CMin is double cMin) q = q.Where(x => x.DBCrystallographic.C >= cMin);
            if (query.CMax is double cMax) q = q.Where(x => x.DBCrystallographic.C <= cMax);
            if (query.VolMin is double volMin) q = q.Where(x => x.DBCrystallographic.Volume >= volMin);
            if (query.VolMax is double volMax) q = q.Where(x => x.DBCrystallographic.Volume <= volMax);
            return q;
        }

        // A LIKE pattern matching the text anywhere; null when there is nothing to match.
        private static string? Like(string? text) =>
            string.IsNullOrWhiteSpace(text) ? null : "%" + text.Trim() + "%";
    }
}
