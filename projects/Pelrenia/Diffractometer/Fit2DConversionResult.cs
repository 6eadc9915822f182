#nullable enable

namespace Pelrenia.Diffractometer;

/// <summary>
/// Result of a conversion to Fit2D geometry: the converted
/// <see cref="Fit2DGeometry"/> together with the residual sample rotation that Fit2D does not represent.
/// </summary>
/// <param name="Geometry">The Fit2D geometry.</param>
/// <param name="UnrepresentedRot3Deg">The residual sample rotation in degrees that the Fit2D geometry
/// does not represent. This is a diagnostic-only field; a consumer that needs the full sample orientation
/// must recompute it from the original rotations.</param>
public sealed record Fit2DConversionResult(
  Fit2DGeometry Geometry,
  double UnrepresentedRot3Deg)
{
}
