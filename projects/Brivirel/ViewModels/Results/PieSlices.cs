using System;
using System.Collections.Generic;
using Brivirel.ViewModels.Works;

namespace Brivirel.ViewModels.Results;

/// <summary>Labeled slices for a <see cref="SpinningChartViewModel"/> pie.</summary>
internal sealed record PieSlices(IReadOnlyList<string> Labels, IReadOnlyList<double> Values)
{
    /// <summary>No slices; the pie is omitted for the current selection.</summary>
    public static PieSlices Empty { get; } = new(Array.Empty<string>(), Array.Empty<double>());
}
