using BaseLibrary.Math;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// One surface tab's render-independent input for <see cref="Results3DSurfaceBuilder"/>: the
/// spherical sample grid and its resolution, plus the optional height direction and the levels
/// with their colours used to colour the surface.
/// </summary>
internal sealed record Surface3DInput(
    PointSpherical[][] Grid,
    int N,
    System.Nullable<Point3D> Normal,
    System.Collections.Generic.IReadOnlyList<double> Levels,
    System.Collections.Generic.IReadOnlyList<string> LevelColorsHex);
