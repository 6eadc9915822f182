using System.Numerics;

namespace Viewer3D;

/// <summary>A label of the axes frame in world space: a tick number or an axis title.</summary>
public readonly record struct AxesFrameLabel(Vector3 Position, string Text, int Axis, bool IsTitle);

/// <summary>The axes frame: cube box edges, tick marks, number and axis labels, in world space.</summary>
public sealed record AxesFrameLayout(
    AxesFrameLimits Limits,
    IReadOnlyList<(int Axis, int Side)> BackFaces,
    IReadOnlyList<(int Side1, int Side2)?> TickEdges,
    IReadOnlyList<AxesFrameSegment> Back,
    IReadOnlyList<AxesFrameSegment> Front,
    IReadOnlyList<AxesFrameLabel> Labels,
    string? Title);
