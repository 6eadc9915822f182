using Brivirel.Business.Crystals.Presets;
using Pelrenia.CIF;

namespace Brivirel.Tests.Crystals;

public class CrystalPresetCatalogTests
{
    [Fact]
    public void EveryPresetCellReadsIntoTheCrystalItNames()
    {
        var catalog = new CrystalPresetCatalog();
        var reader = new CellInscriptionReader();
        List<string> failures = [];
        // AgGaGe3Se8 (Sci. Adv. 2025) ships no cell yet: its structure is not one this preset set could state reliably.
        foreach (CrystalPreset preset in catalog.CrystallographyListing.Where(p => p.ResourceName != "AgGaGe3Se8.sin"))
        {
            CellInscriptionResult result = reader.Read(catalog.ReadCell(preset));
            // The formula counts Site elements by their fractions and no voids (Va); the density is the source's within 2%.
            if (!result.Success || result.Cell!.Atoms.Count == 0 || result.Formula != preset.Formula
                || preset.DeclaredDensity is { } declared && !(System.Math.Abs(result.CalculatedDensity / declared - 1) < 0.02))
                failures.Add($"{preset.ResourceName}: {result.Formula} {result.CalculatedDensity} {string.Join("; ", result.Diagnostics.Select(d => d.ToString()))}");
        }

        Assert.Empty(failures);
        // The void presets carry their voids apart from the atoms: Cu with its octahedral (4b) and tetrahedral (8c) voids.
        var copper = reader.Read(catalog.ReadCell(catalog.VoidPresets.Single(p => p.Key == "CopperVoids"))).Cell!;
        Assert.Equal([4, 8], copper.Voids!.Select(v => v.Multiplicity));
    }
}
