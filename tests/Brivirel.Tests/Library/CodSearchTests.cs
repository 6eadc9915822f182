using Brivirel.Business.COD;
using Brivirel.Models.COD;
using Brivirel.ViewModels.Tools.Crystallography;

namespace Brivirel.Tests.Library;

/// <summary>Library > COD: searches against a small cod.db the test writes.</summary>
public sealed class CodSearchTests : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory("brivirel-cod-").FullName;
    public void Dispose() { Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools(); Directory.Delete(folder, true); }

    // The schema EF creates holds the text and blob columns NOT NULL: the rows fill them empty.
    static CodEntry[] Filled(params CodEntry[] entries)
    {
        foreach (var p in typeof(CodEntry).GetProperties().Where(p => p.CanWrite && (p.PropertyType == typeof(string) || p.PropertyType == typeof(byte[]))))
            foreach (CodEntry e in entries.Where(e => p.GetValue(e) == null))
                p.SetValue(e, p.PropertyType == typeof(string) ? "" : Array.Empty<byte>());
        return entries;
    }

    [Fact]
    public async Task Search_filters_by_formula_elements_and_retraction_and_search_match_ranks_by_keys()
    {
        string path = Path.Combine(folder, "cod.db");
        CodDbAccess cod = new();
        cod.SetDbFilePath(path);
        Assert.Null(await cod.GetByIdAsync(1)); // no database yet: none is made by asking
        Assert.False(File.Exists(path));
        using (CodDbContext db = new(path))
        {
            // Fe is Z 26 (bit 25), O is Z 8 (bit 7), Si is Z 14 (bit 13).
            db.Data.AddRange(Filled(
                new CodEntry { File = 1, Formula = "Fe2 O3", FormulaCanonical = "Fe2O3", Mineral = "Hematite", ElementsMask = (1L << 25) | (1L << 7), CellLengthA = 5.03 },
                new CodEntry { File = 2, Formula = "O2 Si", FormulaCanonical = "O2Si", Mineral = "Quartz", ElementsMask = (1L << 13) | (1L << 7), CellLengthA = 4.91 },
                new CodEntry { File = 3, Formula = "Fe2 O3", FormulaCanonical = "Fe2O3", Mineral = "Old hematite", ElementsMask = (1L << 25) | (1L << 7), Status = "retracted" }));
            db.PeakIndex.AddRange(new CodPeakIndex { CodEntryFile = 1, DKey = 100 }, new CodPeakIndex { CodEntryFile = 1, DKey = 200 },
                new CodPeakIndex { CodEntryFile = 2, DKey = 101 }, new CodPeakIndex { CodEntryFile = 2, DKey = 500 });
            db.SaveChanges();
        }

        Assert.Equal([1], (await cod.SearchAsync(new CodQuery { Formula = "O3Fe2" })).Select(e => e.File));
        Assert.Equal([1, 3], (await cod.SearchAsync(new CodQuery { Formula = "Fe2O3", ExcludeRetracted = false })).Select(e => e.File));
        Assert.Equal([2], (await cod.SearchAsync(new CodQuery { ElementsMustInclude = ["O"], ElementsMustExclude = ["Fe"] })).Select(e => e.File));
        Assert.Equal(1, await cod.SearchCountAsync(new CodQuery { MineralName = "quartz", AMax = 5 }));

        // Key 100 within 1 hits both; 200 only hematite: hematite ranks first, one match needs both keys.
        Assert.Equal([1, 2], (await cod.SearchMatchCandidatesAsync(new CodQuery(), [100, 200], 1, 1, 10)).Select(e => e.File));
        Assert.Equal([1], (await cod.SearchMatchCandidatesAsync(new CodQuery(), [100, 200], 1, 2, 10)).Select(e => e.File));
        Assert.False(cod.IsBusy);
    }

    // The crystallography tool's search tries the text as a formula too; one with no element matches nothing.
    [Fact]
    public async Task Crystallography_tool_search_with_text_that_is_no_formula_finds_nothing()
    {
        CodDbAccess cod = new();
        cod.SetDbFilePath(Path.Combine(folder, "cod.db"));
        using (CodDbContext db = new(Path.Combine(folder, "cod.db")))
        {
            db.Data.AddRange(Filled(new CodEntry { File = 1, Formula = "Al2 O3", FormulaCanonical = "Al2O3", Mineral = "Corundum" }));
            db.SaveChanges();
        }
        CrystalEntrySources sources = new(cod: cod);

        Assert.Empty(await sources.SearchAsync(CrystalSourceKind.Cod, "Zzqx"));
        Assert.Single(await sources.SearchAsync(CrystalSourceKind.Cod, "Al2 O3"));
    }
}
