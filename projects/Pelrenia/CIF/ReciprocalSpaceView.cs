using System.Collections.Generic;

namespace Pelrenia.CIF;

/// <summary>The reciprocal lattice view, one point per reflection.</summary>
public sealed record ReciprocalSpaceView(
    IReadOnlyList<CellDiagnostic> Diagnostics,
    double Lambda,
    double EwaldRadius,
    double DStarMax,
    ReciprocalPoint? Selected,
    IReadOnlyList<ReciprocalPoint> Points)
{
    /// <summary>True when the view completed without any diagnostics.</summary>
    public bool Success => Diagnostics.Count == 0;
}

/// <summary>One reflection in reciprocal space: its hkl, position, d*, F², multiplicity and status.</summary>
public sealed record ReciprocalPoint(int H, int K, int L, double X, double Y, double Z, double DStar, double F2, int Multiplicity, ReflectionStatus Status);
