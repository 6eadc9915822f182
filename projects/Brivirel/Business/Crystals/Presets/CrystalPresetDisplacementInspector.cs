/*
 * Classifies which displacement data a preset's cell holds. The catalog supplies the bundled cell
 * text, the reader parses it, the tensor service computes tensors, and CrystalPresetDisplacements
 * turns both into flags. Each preset's result is cached under its key.
 */
using System.Collections.Concurrent;
using Pelrenia.CIF;
using Pelrenia.Results;

namespace Brivirel.Business.Crystals.Presets;

/// <summary>
/// <see cref="ICrystalPresetDisplacementInspector"/> over the catalog, the
/// inscription reader and the displacement-tensor service, with a
/// per-preset result cache.
/// </summary>
public sealed class CrystalPresetDisplacementInspector : ICrystalPresetDisplacementInspector {
    private readonly ICrystalPresetCatalog catalog;
    private readonly ICellInscriptionReader reader;
    private readonly IDisplacementTensorService tensors;
    /// <summary>
    /// Keyed by preset Key with ordinal comparison, so keys differing only in case are cached
    /// separately.
    /// </summary>
    private readonly ConcurrentDictionary<string, CrystalPresetDisplacement> cache
        = new(StringComparer.Ordinal);

    public CrystalPresetDisplacementInspector(
        ICrystalPresetCatalog catalog,
        ICellInscriptionReader reader,
        IDisplacementTensorService tensors) {
        ArgumentNullException.ThrowIfNull(catalog);
        ArgumentNullException.ThrowIfNull(reader);
        ArgumentNullException.ThrowIfNull(tensors);

        this.catalog = catalog;
        this.reader = reader;
        this.tensors = tensors;
    }

    public CrystalPresetDisplacement Inspect(CrystalPreset preset) {
        ArgumentNullException.ThrowIfNull(preset);
        // Compute runs only on a cache miss, and later calls with the same key reuse the stored
        // flags.
        return cache.GetOrAdd(preset.Key, _ => Compute(preset));
    }

    private CrystalPresetDisplacement Compute(CrystalPreset preset) {
        CellInscriptionResult cif = reader.Read(catalog.ReadCell(preset), null);
        // A failed parse or missing cell gives None, and that None is cached too, so the preset is
        // not reread.
        if (!cif.Success || cif.Cell is null) {
            return CrystalPresetDisplacement.None;
        }

        return CrystalPresetDisplacements.Classify(cif.Cell, tensors.Compute(cif.Cell));
    }
}
