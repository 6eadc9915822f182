/*
 * Immutable records carry a run history map: cut and Chi2 tick markers plus a container with its
 * lists, sizes and plot bounds.
 */
using System;
using System.Collections.Generic;
using Brivirel.Models.Results;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// A cut at horizontal position X between two run numbers; positional record, so equal fields
/// compare equal.
/// </summary>
public sealed record RunHistoryMapCut(
    double X,
    int FromNumber,
    int ToNumber,
    bool OnCurrentPath);

public sealed record RunHistoryMapTick(
    double Y,
    double Chi2);

/// <summary>
/// Internal, so only code in this assembly can build or read the map.
/// </summary>
internal sealed record RunHistoryMap(
    IReadOnlyList<RunHistoryMapPoint> Points,
    IReadOnlyList<RunHistoryMapLink> Links,
    IReadOnlyList<RunHistoryMapBranch> Branches,
    IReadOnlyList<RunHistoryMapCut> Cuts,
    IReadOnlyList<RunHistoryMapTick> Chi2Ticks,
    double Width,
    double Height,
    double? NotAvailableY,
    double PlotTop,
    double PlotBottom,
    int LaneCount)
{
    /// <summary>
    /// One shared instance with no items, zero sizes and null NotAvailableY.
    /// </summary>
    public static RunHistoryMap Empty { get; } = new(
        Array.Empty<RunHistoryMapPoint>(),
        Array.Empty<RunHistoryMapLink>(),
        Array.Empty<RunHistoryMapBranch>(),
        Array.Empty<RunHistoryMapCut>(),
        Array.Empty<RunHistoryMapTick>(),
        0,
        0,
        null,
        0,
        0,
        0);
}
