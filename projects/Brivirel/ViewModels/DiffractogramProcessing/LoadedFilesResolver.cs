using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>Reconcilia a tabela do usuário com um lote recém-resolvido. Caminho ausente cria
/// item novo com a próxima cor da paleta; caminho repetido com os mesmos dados conserva o item;
/// com dados diferentes, o item é substituído mantendo cor e seleção. A conservação é por
/// caminho, não por índice.</summary>
internal static class LoadedFilesResolver
{
    internal static Reconciliation Reconcile(
        IEnumerable<DiffractogramProcessingFileViewModel> previous,
        IReadOnlyList<(string FilePath, string DisplayPath, double[] X, double[] Y)> raw,
        Func<SKColor> nextColor)
    {
        // Paths are compared case-insensitively, so "A.xy" and "a.xy" count as the same file; with
        // duplicates in previous, the last one wins.
        var previousByPath = new Dictionary<string, DiffractogramProcessingFileViewModel>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in previous)
        {
            previousByPath[item.FilePath] = item;
        }

        var replacedAny = false;
        var result = new List<DiffractogramProcessingFileViewModel>(raw.Count);
        foreach (var entry in raw)
        {
            var (filePath, displayPath, x, y) = entry;
            // A path not seen before gets a fresh palette colour; nextColor is called only here,
            // so kept and replaced items do not advance the palette. The items' FilePath is the
            // entry's second element (the first is their DisplayName), so the look-up is by it.
            if (!previousByPath.TryGetValue(displayPath, out var existing))
            {
                result.Add(new DiffractogramProcessingFileViewModel(filePath, displayPath, x, y, nextColor()));
                continue;
            }
            // Identical samples keep the same instance, preserving all its state, not just colour
            // and selection.
            if (HasSameRawData(existing, x, y))
            {
                result.Add(existing);
                continue;
            }
            // Changed data builds a new item but carries over colour and selection so reloading
            // does not reshuffle the display.
            var replacement = new DiffractogramProcessingFileViewModel(filePath, displayPath, x, y, existing.Color)
            {
                IsSelected = existing.IsSelected,
            };
            result.Add(replacement);
            replacedAny = true;
        }
        // Output follows the order of raw; previous items whose path is absent from raw are
        // dropped.
        return new Reconciliation(result, replacedAny);
    }

    /// <summary>
    /// Exact element-wise comparison; arrays of different length are never equal, and no tolerance
    /// applies to floating values.
    /// </summary>
    internal static bool HasSameRawData(DiffractogramProcessingFileViewModel item, double[] x, double[] y) =>
        item.X.AsSpan().SequenceEqual(x) && item.Y.AsSpan().SequenceEqual(y);

    /// <summary><see cref="ReplacedAny"/> diz apenas que houve pelo menos uma substituição.</summary>
    internal readonly record struct Reconciliation(
        IReadOnlyList<DiffractogramProcessingFileViewModel> Items,
        bool ReplacedAny);
}
