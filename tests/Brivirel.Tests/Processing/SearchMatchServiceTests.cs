/*
 * Writes a three-entry COD SQLite database of cubic d-spacing lists, then searches it with peaks
 * computed from the Fe lines. The Fe entry must rank first.
 */
using Brivirel.Business.COD;
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Models.COD;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Tests.Processing;

// Search-match phase identification: SearchMatchService over a small COD database the test writes.
public sealed class SearchMatchServiceTests : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory("brivirel-sm-").FullName;
    /// <summary>
    /// ClearAllPools releases pooled SQLite connections before the folder, which holds the database
    /// file, is deleted.
    /// </summary>
    public void Dispose() { Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools(); Directory.Delete(folder, true); }

    // Cubic d-spacings a/√(h²+k²+l²) of the allowed reflections, intensity falling with the index.
    static CodPeak[] Lines(double a, int[] sums) => sums.Select((s, i) => new CodPeak((float)(a / Math.Sqrt(s)), 100f / (1 + i))).ToArray();

    /// <summary>
    /// Every writable string or byte-array property still null is set to empty, so no such column
    /// is stored as null.
    /// </summary>
    static CodEntry Entry(int file, string formula, CodPeak[] peaks)
    {
        var e = new CodEntry { File = file, Formula = formula, FormulaCanonical = formula, Peaks = CodPeakPacking.Pack(peaks)!, PeakFormatVersion = CodPeakPacking.CurrentFormatVersion };
        foreach (var p in typeof(CodEntry).GetProperties().Where(p => p.CanWrite && (p.PropertyType == typeof(string) || p.PropertyType == typeof(byte[])) && p.GetValue(e) == null))
            p.SetValue(e, p.PropertyType == typeof(string) ? "" : Array.Empty<byte>());
        return e;
    }

    [Fact]
    public async Task The_phase_whose_lines_match_the_peaks_ranks_first()
    {
        // These are h²+k²+l² values: for bcc, h+k+l is even; for fcc, the indices are all even or
        // all odd.
        int[] bcc = [2, 4, 6, 8, 10, 12], fcc = [3, 4, 8, 11, 12, 16];
        string path = Path.Combine(folder, "cod.db");
        using (CodDbContext db = new(path))
        {
            // Cu and Al are fcc with different cells, and Fe, with file number 2, is bcc.
            db.Data.AddRange(Entry(1, "Cu", Lines(3.615, fcc)), Entry(2, "Fe", Lines(2.8665, bcc)), Entry(3, "Al", Lines(4.0495, fcc)));
            db.SaveChanges();
        }
        var cod = new CodDbAccess();
        cod.SetDbFilePath(path);

        const double lambda = 1.5406;
        // Bragg's law gives 2θ = 2·asin(λ/2d), plus a 0.01° offset; for d = 2.8665/√2 ≈ 2.027 that
        // is about 44.67°. Lines with λ/2d > 1 give NaN and are dropped.
        var peaks = Lines(2.8665, bcc).Select(p => (2 * Math.Asin(lambda / (2 * p.D)) * 180 / Math.PI + 0.01, (double)p.Intensity)).Where(p => !double.IsNaN(p.Item1)).ToList();
        var found = await new SearchMatchService(cod).SearchAsync(new SearchMatchRequest
        {
            ExperimentalPeaks = peaks, Lambda = lambda, TwoThetaMin = 20, TwoThetaMax = 140, SearchMyCrystals = false,
        }, TestContext.Current.CancellationToken);

        // The Fe entry, file 2, must come first.
        Assert.Equal(2, found[0].EntryId);
    }
}
