/*
 * Computes, for one reflection, the gradient of the squared structure factor magnitude with
 * respect to each site's fractional coordinates. The per-position contributions are summed into
 * the total F, and TryLocate matches each contribution to a site and symmetry image. Each
 * contribution's term is accumulated through that image's rotation. Each site's raw gradient is
 * then constrained by its freedom projector and the inverse metric, and mapped onto every symmetry
 * image of the site.
 */
using Pelrenia.Crystallography;
using Pelrenia.Math;

namespace Pelrenia.CIF;

/// <summary>
/// Derives gradients of squared structure factor magnitudes with respect to fractional site coordinates.
/// </summary>
public sealed class StructureFactorSensitivity : IStructureFactorSensitivity
{
  private readonly IStructureEditor editor;
  private const double SamePointTolerance = 1e-6;

  /// <summary>
  /// Creates a structure factor sensitivity evaluator.
  /// </summary>
  public StructureFactorSensitivity(IStructureEditor? editor = null)
  {
    this.editor = editor ?? new StructureEditor();
  }

  /// <summary>
  /// Converts an explanation for one reflection into symmetry equivalent fractional gradients.
  /// </summary>
  public IReadOnlyList<SiteGradient> FromExplanation(StructureModel model,
    ReflectionExplanation explanation)
  {
    // A failed explanation yields an empty list, not zero gradients.
    if (!explanation.Success)
      return [];

    IReadOnlyList<SymmetryOperation> group = SpaceGroupOperations.FromSpaceGroup(
      Symbols.SpaceGroups[model.SpaceGroupIndex]).Operations;
    SiteFreedom[] freedoms = [.. Enumerable.Range(0, model.Sites.Count).Select(s =>
      editor.GetSiteFreedom(model, s))];
    // With F = Re + i·Im, each contribution's derivative gives 4π(Im·Re_c − Re·Im_c)·h, which is
    // the scalar below.
    double reTotal = explanation.Contributions.Sum(c => c.Re);
    double imTotal = explanation.Contributions.Sum(c => c.Im);
    double[] hkl = [explanation.H, explanation.K, explanation.L];
    double[][] gradients = new double[model.Sites.Count][];
    for (int i = 0; i < gradients.Length; i++)
      gradients[i] = new double[3];

    foreach (PositionContribution contribution in explanation.Contributions)
    {
      // Contributions that match no site image add nothing.
      if (!TryLocate(model, freedoms, contribution, out int site, out int image))
        continue;
      double scalar = 4.0 * System.Math.PI *
        (imTotal * contribution.Re - reTotal * contribution.Im);
      // An image position is R·x + t, so the chain rule turns h into Rᵀ·h, read here from the
      // rotation's columns.
      double[,] rotation = LatticeGeometry.ToDouble(group[freedoms[site].Images[image]
        .OperationIndex].GetRotation());
      for (int row = 0; row < 3; row++)
        gradients[site][row] += scalar * (rotation[0, row] * hkl[0] +
          rotation[1, row] * hkl[1] + rotation[2, row] * hkl[2]);
    }

    // P·G⁻¹·Pᵀ·g weights the gradient by the inverse metric and keeps it in the directions the
    // site's projector allows.
    double[,] inverseMetric = LatticeGeometry.Inverse(model.Lattice.MetricArray());
    List<SiteGradient> result = new(model.Sites.Count);
    for (int site = 0; site < model.Sites.Count; site++)
    {
      double[,] projector = freedoms[site].Projector;
      double[] asymmetricUnitGradient = LatticeGeometry.Multiply(projector,
        LatticeGeometry.Multiply(inverseMetric, LatticeGeometry.Multiply(
          LatticeGeometry.Transpose(projector), gradients[site])));
      IReadOnlyList<double[]> equivalent = [.. freedoms[site].Images.Select(i =>
        LatticeGeometry.Multiply(LatticeGeometry.ToDouble(group[i.OperationIndex].GetRotation()),
        asymmetricUnitGradient))];
      result.Add(new SiteGradient(site, asymmetricUnitGradient, equivalent));
    }
    return result;
  }

  private static bool TryLocate(StructureModel model, SiteFreedom[] freedoms,
    PositionContribution contribution, out int site, out int image)
  {
    // The first site whose occupants include the element and which has a matching image wins.
    for (site = 0; site < model.Sites.Count; site++)
    {
      if (!model.Sites[site].Occupants.Any(o => string.Equals(o.Element,
        contribution.Element, StringComparison.OrdinalIgnoreCase)))
        continue;
      IReadOnlyList<SiteImage> images = freedoms[site].Images;
      for (image = 0; image < images.Count; image++)
      {
        if (Same(images[image].X, contribution.X) && Same(images[image].Y,
          contribution.Y) && Same(images[image].Z, contribution.Z))
          return true;
      }
    }
    site = image = -1;
    return false;
  }

  /// <summary>
  /// Equality holds modulo whole lattice translations: for 0.9999995 against 0.0, the difference
  /// minus Round(1) is −5e-7, under tolerance.
  /// </summary>
  private static bool Same(double a, double b) =>
    System.Math.Abs(a - b - System.Math.Round(a - b)) < SamePointTolerance;
}
