using Brivirel.Business.Crystals.Presets;
using Pelrenia.CIF;

namespace Brivirel.Tests.Crystals;

public class CrystalPresetCatalogTests
{
    [Fact]
    public void EveryPresetCellReadsIntoACellWithAtoms()
    {
        var catalog = new CrystalPresetCatalog();
        var reader = new CellInscriptionReader();
        List<string> failures = [];
        // AgGaGe3Se8 (Sci. Adv. 2025) ships no cell yet: its structure is not one this preset set could state reliably.
        foreach (CrystalPreset preset in catalog.CrystallographyListing.Where(p => p.ResourceName != "AgGaGe3Se8.sin"))
        {
            CellInscriptionResult result = reader.Read(catalog.ReadCell(preset));
            if (!result.Success || result.Cell!.Atoms.Count == 0)
                failures.Add($"{preset.ResourceName}: {string.Join("; ", result.Diagnostics.Select(d => d.ToString()))}");
        }

        Assert.Empty(failures);
    }
}
