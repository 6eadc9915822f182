using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Brivirel.Models.COD;

namespace Brivirel.Business.COD
{
    public partial class CodDbAccess
    {
        /// <summary>
        /// The entries that meet every filter the query sets: id, names, formula (canonical form),
        /// space group, reference, temperature (diffraction side first), element count, required and
        /// excluded elements (bit masks), lattice, cell ranges, method, database and retraction.
        /// Text filters match anywhere in the field, without regard to case. EF sends every value
        /// as a parameter.
        /// </summary>
        private static IQueryable<CodEntry> BuildQueryable(IQueryable<CodEntry> q, CodQuery query)
        {
            if (query.Id is int id) q = q.Where(e => e.File == id);
            // A formula with no known element (Canonical gives null) matches nothing.
            if (!string.IsNullOrWhiteSpace(query.Formula))
                q = Canonical(query.Formula) is { } formula ? q.Where(e => e.FormulaCanonical == formula) : q.Where(e => false);
            if (Like(query.MineralName) is { } mineral) q = q.Where(e => EF.Functions.Like(e.Mineral, mineral));
            if (Like(query.ChemName) is { } chem) q = q.Where(e => EF.Functions.Like(e.ChemName, chem));
            if (!string.IsNullOrWhiteSpace(query.SpaceGroup))
            {
                string sg = query.SpaceGroup.Trim();
                q = q.Where(e => e.Sg == sg);
            }
            if (Like(query.Title) is { } title) q = q.Where(e => EF.Functions.Like(e.Title, title));
            if (Like(query.Doi) is { } doi) q = q.Where(e => EF.Functions.Like(e.Doi, doi));
            if (Like(query.Authors) is { } authors) q = q.Where(e => EF.Functions.Like(e.Authors, authors));
            if (Like(query.Journal) is { } journal) q = q.Where(e => EF.Functions.Like(e.Journal, journal));
            if (Like(query.Method) is { } method) q = q.Where(e => EF.Functions.Like(e.Method, method));
            if (!string.IsNullOrWhiteSpace(query.DataBase)) q = q.Where(e => e.DataBase == query.DataBase);
            if (query.YearMin is int yearMin) q = q.Where(e => e.Year >= yearMin);
            if (query.YearMax is int yearMax) q = q.Where(e => e.Year <= yearMax);
            if (query.TempMin is float tMin) q = q.Where(e => (e.DiffrTemp ?? e.CellTemp) >= tMin);
            if (query.TempMax is float tMax) q = q.Where(e => (e.DiffrTemp ?? e.CellTemp) <= tMax);
            if (query.NelMin is int nelMin) q = q.Where(e => e.NelCount >= nelMin);
            if (query.NelMax is int nelMax) q = q.Where(e => e.NelCount <= nelMax);

            var (in1, in2) = ComputeElementsMask(query.ElementsMustInclude ?? []);
            if (in1 != 0) q = q.Where(e => (e.ElementsMask & in1) == in1);
            if (in2 != 0) q = q.Where(e => (e.ElementsMask2 & in2) == in2);
            var (out1, out2) = ComputeElementsMask(query.ElementsMustExclude ?? []);
            if (out1 != 0) q = q.Where(e => (e.ElementsMask & out1) == 0);
            if (out2 != 0) q = q.Where(e => (e.ElementsMask2 & out2) == 0);

            if (query.LatticeIndices is { Length: > 0 } lattices) q = q.Where(e => lattices.Contains(e.LatticeIndex));
            if (query.AMin is double aMin) q = q.Where(e => e.CellLengthA >= aMin);
            if (query.AMax is double aMax) q = q.Where(e => e.CellLengthA <= aMax);
            if (query.BMin is double bMin) q = q.Where(e => e.CellLengthB >= bMin);
            if (query.BMax is double bMax) q = q.Where(e => e.CellLengthB <= bMax);
            if (query.CMin is double cMin) q = q.Where(e => e.CellLengthC >= cMin);
            if (query.CMax is double cMax) q = q.Where(e => e.CellLengthC <= cMax);
            if (query.VolMin is double volMin) q = q.Where(e => e.Vol >= volMin);
            if (query.VolMax is double volMax) q = q.Where(e => e.Vol <= volMax);
            // COD marks a withdrawn entry with the status "retracted".
            if (query.ExcludeRetracted) q = q.Where(e => e.Status == null || e.Status != "retracted");
            return q;
        }

        // A LIKE pattern matching the text anywhere; null when there is nothing to match.
        private static string? Like(string? text) =>
            string.IsNullOrWhiteSpace(text) ? null : "%" + text.Trim() + "%";

        private static string? Canonical(string? formula) => FormulaCanonicalizer.Canonicalize(formula);

        /// <summary>
        /// The entries of the filter whose peak index holds at least <paramref name="minMatches"/> of the
        /// strong d keys (each within <paramref name="dKeyTolerance"/>), most matched keys first, at
        /// most <paramref name="maxCandidates"/>.
        /// </summary>
        private async Task<CodEntry[]> SearchMatchCandidatesCoreAsync(
            CodQuery baseFilter, IReadOnlyList<int> strongDKeys, int dKeyTolerance, int minMatches, int maxCandidates, CancellationToken ct)
        {
            int tolerance = System.Math.Max(0, dKeyTolerance);
            int[] keys = strongDKeys.Distinct().ToArray();
            int[] wanted = keys.SelectMany(k => Enumerable.Range(k - tolerance, 2 * tolerance + 1)).Distinct().ToArray();
            if (wanted.Length == 0) return Array.Empty<CodEntry>();

            await using var db = OpenContext();
            IQueryable<int> filtered = BuildQueryable(db.Data.AsNoTracking(), baseFilter).Select(e => e.File);
            var hits = await db.PeakIndex.AsNoTracking()
                .Where(p => wanted.Contains(p.DKey) && filtered.Contains(p.CodEntryFile))
                .Select(p => new { p.CodEntryFile, p.DKey })
                .ToListAsync(ct).ConfigureAwait(false);

            // Each strong key counts once per entry, however many of its lines fall within tolerance.
            int[] files = hits.GroupBy(h => h.CodEntryFile)
                .Select(g => (File: g.Key, Matches: keys.Count(k => g.Any(h => System.Math.Abs(h.DKey - k) <= tolerance))))
                .Where(x => x.Matches >= minMatches)
                .OrderByDescending(x => x.Matches).ThenBy(x => x.File)
                .Take(maxCandidates)
                .Select(x => x.File)
                .ToArray();
            if (files.Length == 0) return Array.Empty<CodEntry>();

            CodEntry[] entries = await db.Data.AsNoTracking().Where(e => files.Contains(e.File)).ToArrayAsync(ct).ConfigureAwait(false);
            Array.Sort(entries, (x, y) => Array.IndexOf(files, x.File).CompareTo(Array.IndexOf(files, y.File)));
            return WithPeakFormat(db, entries);
        }
    }
}
