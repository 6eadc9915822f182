/*
 * Holds one prepared setup's source, axial, attenuation and thickness values, and computes a
 * detector point for given two-theta and omega angles.
 */
namespace Pelrenia.Diffractometer
{
    /// <summary>Calculates detector points for one prepared setup.</summary>
    internal interface IPointCalculator
    {
        SourceResult Source { get; }
        AxialResult Axial { get; }
        double? MuPerMm { get; }
        double? ThicknessMm { get; }
        DiffractometerPointResult Calculate(double twoThetaDeg, double omegaDeg);
    }
}
