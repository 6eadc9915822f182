using System;
using BaseLibrary.Numbers;
using Pelrenia.Math;
using Pelrenia.Results.Microstructure;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// The house (Jarvinen) cell of a grain's declared or refined lattice, in Angstrom, for the suite scene.
/// </summary>
internal static class SuiteSceneCell
{
  /// <summary>
  /// The house (Jarvinen) cell of a parallelepiped, in Angstrom, the setting taken from its lattice name
  /// (<see cref="MicrostructureCrystalFrame.JarvinenCode"/>). A lattice with a non-positive length or a non-finite
  /// value draws the zero cell.
  /// </summary>
  internal static CrystalCell ForLattice(double a, double b, double c, double alpha, double beta, double gamma,
    string latticeName)
  {
    // Order matters: positions 0 to 2 are lengths, 3 to 5 are angles, as IsUsable and AllRight
    // read them.
    var lattice6 = new[] { a, b, c, alpha, beta, gamma };

    // An unusable lattice never reaches JarvinenCode or Metric; it gets an all-zero cell instead.
    return !IsUsable(lattice6)
      ? FromBasis(lattice6, new double[3, 3])
      : FromBasis(lattice6, HouseBasis(lattice6, MicrostructureCrystalFrame.JarvinenCode(lattice6, latticeName)));
  }

  /// <summary>
  /// The house cell for a crystallographic setting code, through the Cartesian basis
  /// (<see cref="CrystallographyMethods.CartesianBasis"/>). A lattice with a non-positive length or a non-finite value
  /// draws the zero cell.
  /// </summary>
  internal static CrystalCell ForCode(double a, double b, double c, double alpha, double beta, double gamma, byte code)
  {
    var lattice6 = new[] { a, b, c, alpha, beta, gamma };
    return IsUsable(lattice6) ? FromBasis(lattice6, HouseBasis(lattice6, code)) : FromBasis(lattice6, new double[3, 3]);
  }

  /// <summary>
  /// The cell's own Cartesian basis (<see cref="CrystallographyMethods.CartesianBasis"/>) for a setting code, for the
  /// meshed grains of the suite scene to draw. Null for a lattice with a non-positive length or a non-finite value.
  /// </summary>
  internal static double[,]? BasisForCode(double a, double b, double c, double alpha, double beta, double gamma,
    byte code) => IsUsable(new[] { a, b, c, alpha, beta, gamma }) ? HouseBasis([a, b, c, alpha, beta, gamma], code) : null;

  // A code of 0 on a cell whose angles are all right is drawn with code 2.
  static double[,] HouseBasis(double[] lattice6, byte code) => CrystallographyMethods.CartesianBasis(
    CrystallographyMethods.Metric(lattice6[0], lattice6[1], lattice6[2], lattice6[3], lattice6[4], lattice6[5]),
    code == 0 && AllRight(lattice6) ? (byte)2 : code);

  // An unset cell draws the zero cell by not drawing: the scene's gate on a usable lattice, one reading.
  static bool IsUsable(double[] lattice6) => lattice6[0] > 0
    && lattice6[1] > 0
    && lattice6[2] > 0
    && Array.TrueForAll(lattice6, double.IsFinite);

  /// <summary>
  /// Exact equality is used, so 89.9999 does not count as a right angle and code 0 is kept.
  /// </summary>
  static bool AllRight(double[] lattice6) => lattice6[3] == 90 && lattice6[4] == 90 && lattice6[5] == 90;

  /// <summary>
  /// IsUsable is checked again here, so any path with a bad lattice draws zeros whatever matrix is
  /// passed.
  /// </summary>
  static CrystalCell FromBasis(double[] lattice6, double[,] m) => !IsUsable(lattice6)
    ? CrystalCell.FromBasis(stackalloc double[] { 0, 0, 0, 0, 0, 0, 0, 0, 0 })
    : CrystalCell.FromBasis(stackalloc double[]
    {
      m[0, 0], m[1, 0], m[2, 0],
      m[0, 1], m[1, 1], m[2, 1],
      m[0, 2], m[1, 2], m[2, 2],
    });
}
