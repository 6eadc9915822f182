/*
 * Declares one method that derives an EsdCorrection from x, observed and calculated arrays, with
 * the errors array optional and null by default.
 */
namespace Pelrenia.Analysis;

public interface IEsdCorrection
{
    EsdCorrection FromResiduals(double[] x, double[] observed, double[] calculated, double[]? errors = null);
}
