/*
 * Tests the crystal database access against a database file in a temporary folder. Each test
 * points a new CrystalsDBAccess at a file there, stores crystals built by Crystal, then checks
 * searches and element rows, deletion, or an update. Dispose removes the folder with everything in
 * it.
 */
using Brivirel.Business.Crystals;
using Brivirel.Models.COD;
using Brivirel.Models.Crystals;
using Pelrenia.CIF;

namespace Brivirel.Tests.Business;

public sealed class MyCrystalsDbTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder and database
    /// file.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory("brivirel-mycrystals-").FullName;
    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// B is always set equal to a, so only a and c vary; each element string becomes its own
    /// DBElement.
    /// </summary>
    static DBCrystal Crystal(string mineral, string formula, int spaceGroup, double a, double c, params string[] elements) => new()
    {
        Database = "My Crystals",
        DataBaseCode = mineral,
        MineralName = mineral,
        ChemicalName = mineral,
        ChemicalFormula = formula,
        CIFFile = string.Empty,
        Observation = string.Empty,
        DBCrystallographic = new DBCrystallographic { SpaceGroupIndex = spaceGroup, A = a, B = a, C = c },
        DBElements = elements.Select(e => new DBElement { Element = e }).ToList(),
    };

    [Fact]
    public void Crystals_are_added_searched_by_formula_elements_and_cell_and_deleted()
    {
        CrystalsDBAccess db = new();
        db.SetDBFilePath(Path.Combine(folder, "mycrystals.db"));
        db.AddToDbCrystal([Crystal("Quartz", "O2 Si", 154, 4.913, 5.405, "O", "Si"), Crystal("Corundum", "Al2 O3", 167, 4.759, 12.99, "Al", "O"),
            Crystal("Halite", "Cl Na", 225, 5.640, 5.640, "Na", "Cl")]);

        // First page, up to 10 rows, sorted by name; the expected arrays below are alphabetical.
        string[] Found(CodQuery query) => db.SearchCrystalsToShowPage(query, 0, 10, CrystalSortColumn.Name, false).Select(c => c.MineralName).ToArray();
        Assert.Equal(3, db.SearchCrystalsToShowCount(new CodQuery()));
        // The query has no space, while the stored formula is "O2 Si".
        Assert.Equal(["Quartz"], Found(new CodQuery { Formula = "O2Si" }));
        Assert.Equal(["Corundum", "Quartz"], Found(new CodQuery { ElementsMustInclude = ["O"] }));
        // Corundum has O and no Si; Quartz drops out because it has Si.
        Assert.Equal(["Corundum"], Found(new CodQuery { ElementsMustInclude = ["O"], ElementsMustExclude = ["Si"] }));
        // Quartz (a 4.913, c 5.405) and Halite (a 5.640, c 5.640) pass; Corundum fails both bounds
        // (a 4.759 < 4.8, c 12.99 > 6).
        Assert.Equal(["Halite", "Quartz"], Found(new CodQuery { AMin = 4.8, CMax = 6 }));
        Assert.Single(db.GetElements(), e => e.Element == "O"); // the crystals share one row per element

        DBCrystal quartz = db.GetCrystals().Single(c => c.MineralName == "Quartz");
        db.DeleteDBCrystal(quartz);
        Assert.Equal(["Corundum", "Halite"], Found(new CodQuery()));
    }

    // A stored crystal updated from a record with no element list (null, as the add path takes it) is saved.
    [Fact]
    public void A_crystal_updated_without_an_element_list_is_saved()
    {
        CrystalsDBAccess db = new();
        db.SetDBFilePath(Path.Combine(folder, "mycrystals.db"));
        db.AddToDbCrystal([Crystal("Quartz", "O2 Si", 154, 4.913, 5.405, "O", "Si")]);

        DBCrystal quartz = Crystal("Alpha quartz", "O2 Si", 154, 4.913, 5.405);
        // Reusing the stored id makes the update target the existing row.
        quartz.DBCrystalId = db.GetCrystals().Single().DBCrystalId;
        // Replaces the empty list the helper builds with null.
        quartz.DBElements = null!;
        db.UpdateToDbCrystal(quartz);
        Assert.Equal("Alpha quartz", db.GetCrystals().Single().MineralName);
    }
}
